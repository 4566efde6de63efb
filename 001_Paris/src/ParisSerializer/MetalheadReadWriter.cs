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
    using System.Collections.Generic;
    using System.IO;


    public class MetalheadReadWriter : BossHenchmanReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Metalhead";
        }

        public override int VERSION => 1068434531;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Metalhead();
            }

            base.Read(reader, ref obj);
            Metalhead real = (Metalhead)obj;

            // The three vectors are two singles each, X then Y, so this block is always 24 bytes.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {


                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.ExtendedPunchTopLeft = new Vector2(temp_X, temp_Y);
                }




                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.ExtendedPunchTopRight = new Vector2(temp_X, temp_Y);
                }




                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.MissileRainPosition = new Vector2(temp_X, temp_Y);
                }




            }
            // This test is separate from the one above, not an else branch: under All scope both
            // blocks are read one after the other.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {




                real.ExtendedPunchRadius = reader.ReadSingle();




                // Max is stored before Min; since both are plain Int32 values, swapping these two
                // reads would silently exchange the limits.
                real.MissileRainCountMax = reader.ReadInt32();




                real.MissileRainCountMin = reader.ReadInt32();




                real.MissileRainFrequency = reader.ReadSingle();




                real.MissileRainShootDustFXPath = reader.ReadString();




                real.MissileShieldFXPath = reader.ReadString();




                real.MissileShieldRadius = reader.ReadSingle();



                {
                    // The content manager decodes the next object from the stream, and the cast to
                    // Impulse throws if it is of another type.
                    real.SavateKickAnticHorizontalImpulse = (Impulse)BinaryContentManager.Singleton.Read(reader);
                }


                real.SavateKickAnticVerticalSpeed = reader.ReadSingle();


                {
                    real.SavateKickHorizontalImpulse = (Impulse)BinaryContentManager.Singleton.Read(reader);
                }


                real.SavateKickVerticalSpeed = reader.ReadSingle();


            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Metalhead real = (Metalhead)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {



                writer.Write(real.ExtendedPunchTopLeft.X);
                writer.Write(real.ExtendedPunchTopLeft.Y);



                writer.Write(real.ExtendedPunchTopRight.X);
                writer.Write(real.ExtendedPunchTopRight.Y);



                writer.Write(real.MissileRainPosition.X);
                writer.Write(real.MissileRainPosition.Y);



            }
            // Must mirror the Read block exactly: each null path becomes "" and still costs a
            // 1-byte length prefix, which keeps later fields at the offsets Read expects.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                writer.Write(real.ExtendedPunchRadius);



                writer.Write(real.MissileRainCountMax);



                writer.Write(real.MissileRainCountMin);



                writer.Write(real.MissileRainFrequency);



                // Null FX paths are written as "", so they come back as empty strings.
                writer.Write(real.MissileRainShootDustFXPath == null ? "" : real.MissileRainShootDustFXPath);



                writer.Write(real.MissileShieldFXPath == null ? "" : real.MissileShieldFXPath);



                writer.Write(real.MissileShieldRadius);



                BinaryContentManager.Singleton.Save(writer, real.SavateKickAnticHorizontalImpulse, null);



                writer.Write(real.SavateKickAnticVerticalSpeed);



                BinaryContentManager.Singleton.Save(writer, real.SavateKickHorizontalImpulse, null);



                writer.Write(real.SavateKickVerticalSpeed);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Metalhead real = (Metalhead)obj;

            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(MetalheadReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
