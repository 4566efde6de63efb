/*
 * Serializes a SurvivalDimensionInfo as a flat run of values after the BinaryReadWriter base:
 * seven strings, four booleans, an Int32 dimension number, and a Range stored as its Min and Max
 * singles. Read and Write list the fields in the same order, and that shared order is the whole
 * format.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
using CalteRia.Types;
namespace ParisSerializer
{
    public class SurvivalDimensionInfoReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.SurvivalDimensionInfo";
        }

        public override int VERSION
        {
            get { return 881028227; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.SurvivalDimensionInfo();
            base.Read(reader, ref obj);

            Paris.Game.System.SurvivalDimensionInfo instancedObj = (Paris.Game.System.SurvivalDimensionInfo)obj;
            instancedObj.BaseScenePath = (string)(reader.ReadString());
            instancedObj.CanImportCommonWaves = reader.ReadBoolean();
            instancedObj.DimensionNumber = reader.ReadInt32();
            instancedObj.ForegroundVisibleBeforeIntro = reader.ReadBoolean();
            instancedObj.HasFinalBoss = reader.ReadBoolean();
            // The Range is rebuilt from two singles read Min first, then Max. Whether Min exceeds
            // Max is not checked here, so a pair such as 5 and 2 reaches the Range constructor
            // exactly as read.
            float instancedObj_LevelsAvailable_Min = reader.ReadSingle();
            float instancedObj_LevelsAvailable_Max = reader.ReadSingle();
            instancedObj.LevelsAvailable = new CalteRia.Types.Range(instancedObj_LevelsAvailable_Min, instancedObj_LevelsAvailable_Max);
            // The four music strings come in Music, MusicAlt, MusicAltIntro, MusicIntro order.
            // Swapping any two would load the wrong track names without error, since all four are
            // plain strings.
            instancedObj.Music = (string)(reader.ReadString());
            instancedObj.MusicAlt = (string)(reader.ReadString());
            instancedObj.MusicAltIntro = (string)(reader.ReadString());
            instancedObj.MusicIntro = (string)(reader.ReadString());
            instancedObj.Name = (string)(reader.ReadString());
            instancedObj.NeedsPacking = reader.ReadBoolean();
            instancedObj.NextDimension = (string)(reader.ReadString());


        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.SurvivalDimensionInfo instancedObj = (Paris.Game.System.SurvivalDimensionInfo)obj;
            // Null strings are written as empty strings throughout, so after a round trip a
            // missing NextDimension reads back as "" and not null.
            writer.Write((System.String)(instancedObj.BaseScenePath == null ? "" : instancedObj.BaseScenePath));
            writer.Write((System.Boolean)instancedObj.CanImportCommonWaves);
            writer.Write((System.Int32)instancedObj.DimensionNumber);
            writer.Write((System.Boolean)instancedObj.ForegroundVisibleBeforeIntro);
            writer.Write((System.Boolean)instancedObj.HasFinalBoss);
            // LevelsAvailable is split into Min then Max, eight bytes in all, which is the exact
            // pair Read expects.
            writer.Write((System.Single)instancedObj.LevelsAvailable.Min);
            writer.Write((System.Single)instancedObj.LevelsAvailable.Max);
            writer.Write((System.String)(instancedObj.Music == null ? "" : instancedObj.Music));
            writer.Write((System.String)(instancedObj.MusicAlt == null ? "" : instancedObj.MusicAlt));
            writer.Write((System.String)(instancedObj.MusicAltIntro == null ? "" : instancedObj.MusicAltIntro));
            writer.Write((System.String)(instancedObj.MusicIntro == null ? "" : instancedObj.MusicIntro));
            writer.Write((System.String)(instancedObj.Name == null ? "" : instancedObj.Name));
            writer.Write((System.Boolean)instancedObj.NeedsPacking);
            writer.Write((System.String)(instancedObj.NextDimension == null ? "" : instancedObj.NextDimension));

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.SurvivalDimensionInfo instancedObj = (Paris.Game.System.SurvivalDimensionInfo)obj;
            List<string> paths = base.GetDependencies(obj);
            // No enum fields are stored, so only this read-writer is added to the base's
            // dependencies.
            paths.Add(typeof(SurvivalDimensionInfoReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}
