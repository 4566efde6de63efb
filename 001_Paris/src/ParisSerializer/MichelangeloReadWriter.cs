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


    public class MichelangeloReadWriter : PlayerReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Michelangelo";
        }

        public override int VERSION => 1116588532;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Michelangelo();
            }

            base.Read(reader, ref obj);
            Michelangelo real = (Michelangelo)obj;

            // The block has no strings or content-manager objects, so its size is fixed: 7 floats
            // plus 3 vectors of 2 singles each make 13 singles, 13 × 4 = 52 bytes.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {




                real.SuperFlyingKickClimbHeight = reader.ReadSingle();




                real.SuperFlyingKickClimbHorizontalSpeed = reader.ReadSingle();




                real.SuperFlyingKickClimbVerticalSpeed = reader.ReadSingle();




                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    // Each vector is rebuilt from two separately read singles, X first, matching
                    // the X-then-Y writes in Write.
                    real.SuperFlyingKickEnemyOffset = new Vector2(temp_X, temp_Y);
                }




                real.SuperFlyingKickFinisherFreezeDuration = reader.ReadSingle();




                real.SuperFlyingKickFinisherShakeDuration = reader.ReadSingle();




                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    // Shake intensities are vectors, not single floats, so they take 8 bytes each;
                    // reading one as a float would misalign every following field.
                    real.SuperFlyingKickFinisherShakeIntensity = new Vector2(temp_X, temp_Y);
                }




                real.SuperFlyingKickHitDelay = reader.ReadSingle();




                real.SuperFlyingKickSmallHitShakeDuration = reader.ReadSingle();




                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.SuperFlyingKickSmallHitShakeIntensity = new Vector2(temp_X, temp_Y);
                }




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Michelangelo real = (Michelangelo)obj;

            // Same scope test as Read; if the two disagree, Read either skips these 52 bytes while
            // they are present or reads them when they are absent.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                writer.Write(real.SuperFlyingKickClimbHeight);



                writer.Write(real.SuperFlyingKickClimbHorizontalSpeed);



                writer.Write(real.SuperFlyingKickClimbVerticalSpeed);



                writer.Write(real.SuperFlyingKickEnemyOffset.X);
                writer.Write(real.SuperFlyingKickEnemyOffset.Y);



                writer.Write(real.SuperFlyingKickFinisherFreezeDuration);



                writer.Write(real.SuperFlyingKickFinisherShakeDuration);



                writer.Write(real.SuperFlyingKickFinisherShakeIntensity.X);
                writer.Write(real.SuperFlyingKickFinisherShakeIntensity.Y);



                writer.Write(real.SuperFlyingKickHitDelay);



                writer.Write(real.SuperFlyingKickSmallHitShakeDuration);



                writer.Write(real.SuperFlyingKickSmallHitShakeIntensity.X);
                writer.Write(real.SuperFlyingKickSmallHitShakeIntensity.Y);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Michelangelo real = (Michelangelo)obj;

            // This writer's name is appended after the base list, so callers get the base
            // dependencies first.
            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(MichelangeloReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
