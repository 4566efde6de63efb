namespace ParisSerializer
{
    using Microsoft.Xna.Framework;
    using Paris;
    using CalteRia;
    using CalteRia.Game;
    using CalteRia.Game.Data;
    using CalteRia.Graphics;
    using CalteRia.Graphics.Animations;
    using Paris.Game.Actor;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;


    public class MotherMouserReadWriter : MouserReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.MotherMouser";
        }

        public override int VERSION => -1165821840;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new MotherMouser();
            }

            base.Read(reader, ref obj);
            MotherMouser real = (MotherMouser)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {


                {
                    float temp_Min = reader.ReadSingle();
                    float temp_Max = reader.ReadSingle();
                    // Min is read before Max, matching Write; two singles, 8 bytes.
                    real.MouserSpawnDelay = new global::CalteRia.Types.Range(temp_Min, temp_Max);
                }




                {
                    // Six consecutive Int32 values, 24 bytes, where the first one read becomes
                    // array element 0; round-tripping relies on Get(1) through Get(6) in Write
                    // returning elements 0 through 5 in that order.
                    int temp_13 = reader.ReadInt32();
                    int temp_14 = reader.ReadInt32();
                    int temp_15 = reader.ReadInt32();
                    int temp_16 = reader.ReadInt32();
                    int temp_17 = reader.ReadInt32();
                    int temp_18 = reader.ReadInt32();
                    real.MouserSpawnMaxInstances = new MultiplayerInt(new int[] { temp_13, temp_14, temp_15, temp_16, temp_17, temp_18 });
                }




                real.MouserSpawnPath = reader.ReadString();




                {
                    int temp_19 = reader.ReadInt32();
                    int temp_20 = reader.ReadInt32();
                    int temp_21 = reader.ReadInt32();
                    int temp_22 = reader.ReadInt32();
                    int temp_23 = reader.ReadInt32();
                    int temp_24 = reader.ReadInt32();
                    real.MousersToSpawn = new MultiplayerInt(new int[] { temp_19, temp_20, temp_21, temp_22, temp_23, temp_24 });
                }




                // The block totals 8 + 24 + 24 + 4 = 60 bytes plus the path string, which needs at
                // least one length byte: 61 bytes when the path is empty.
                real.SurvivalLifetimeSpawnMaxInstances = reader.ReadInt32();




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            MotherMouser real = (MotherMouser)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                writer.Write(real.MouserSpawnDelay.Min);
                writer.Write(real.MouserSpawnDelay.Max);



                // The loop runs from 1 to 6 inclusive, six writes, matching the six ReadInt32
                // calls in Read.
                for (int i = 1; i <= 6; i++)
                {
                    writer.Write(real.MouserSpawnMaxInstances.Get(i));
                }


                // A null path is written as "", so Read gets back an empty string.
                writer.Write(real.MouserSpawnPath == null ? "" : real.MouserSpawnPath);



                for (int i = 1; i <= 6; i++)
                {
                    writer.Write(real.MousersToSpawn.Get(i));
                }


                writer.Write(real.SurvivalLifetimeSpawnMaxInstances);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            MotherMouser real = (MotherMouser)obj;

            List<string> result = base.GetDependencies(obj);
            // This writer's name goes after the base list's entries.
            result.Add(typeof(MotherMouserReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
