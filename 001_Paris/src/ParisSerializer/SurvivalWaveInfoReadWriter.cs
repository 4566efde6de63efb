/*
 * Serializes a SurvivalWaveInfo as two strings, the dimension ID and the scene path, followed by
 * the wave type as an Int32, all after the BinaryReadWriter base data. Write turns null strings
 * into empty ones, so a round trip yields "" wherever there was null.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class SurvivalWaveInfoReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.SurvivalWaveInfo";
        }

        public override int VERSION
        {
            get { return 1277164696; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.SurvivalWaveInfo();
            base.Read(reader, ref obj);

            Paris.Game.System.SurvivalWaveInfo instancedObj = (Paris.Game.System.SurvivalWaveInfo)obj;
            instancedObj.DimensionID = (string)(reader.ReadString());
            instancedObj.ScenePath = (string)(reader.ReadString());
            // The wave type is cast straight from the Int32, so numbers outside the enum's named
            // values pass through unchecked.
            instancedObj.WaveType = (Paris.Game.System.SurvivalWaveType)reader.ReadInt32();


        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.SurvivalWaveInfo instancedObj = (Paris.Game.System.SurvivalWaveInfo)obj;
            // DimensionID is written first and ScenePath second. Read depends on this order,
            // because both are strings and a swap would go unnoticed.
            writer.Write((System.String)(instancedObj.DimensionID == null ? "" : instancedObj.DimensionID));
            writer.Write((System.String)(instancedObj.ScenePath == null ? "" : instancedObj.ScenePath));
            writer.Write((System.Int32)instancedObj.WaveType);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.SurvivalWaveInfo instancedObj = (Paris.Game.System.SurvivalWaveInfo)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(SurvivalWaveInfoReadWriter).AssemblyQualifiedName);
            paths.Add(typeof(Paris.Game.System.SurvivalWaveType).AssemblyQualifiedName);
            return paths;
        }
    }
}
