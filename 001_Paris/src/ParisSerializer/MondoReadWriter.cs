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


    public class MondoReadWriter : PlayerReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Mondo";
        }

        public override int VERSION => 711762155;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Mondo();
            }

            base.Read(reader, ref obj);
            Mondo real = (Mondo)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                {
                    // The Impulse comes first, so its encoded size decides where every later float
                    // starts; the cast to Impulse throws if the next object in the stream is of
                    // another type.
                    real.AerialBackflipImpulse = (Impulse)BinaryContentManager.Singleton.Read(reader);
                }


                // After the Impulse the block holds 12 floats and 2 vectors, 16 singles in all, so
                // exactly 64 bytes follow the Impulse data.
                real.DiveKickBounceMovementDelay = reader.ReadSingle();




                real.DiveKickJumpHorizontalSpeed = reader.ReadSingle();




                real.DiveKickJumpVerticalSpeed = reader.ReadSingle();




                real.JumpAfterDiveKickMoveSpeed = reader.ReadSingle();




                real.NearWallOrCameraDistance = reader.ReadSingle();




                {
                    // Decelerations are vectors, X then Y, 8 bytes each.
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.SkateboardSprintDeceleration = new Vector2(temp_X, temp_Y);
                }




                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.SkateboardWalkDeceleration = new Vector2(temp_X, temp_Y);
                }




                real.SuperDiveKickInitialVerticalSpeed = reader.ReadSingle();




                real.SuperDiveKickLoopDuration = reader.ReadSingle();




                real.SuperFlyingKickAttackButtonHoldDurationMax = reader.ReadSingle();




                // WallJumpHorizontalImpulse is a plain float here, unlike AerialBackflipImpulse,
                // so it is read with ReadSingle rather than through the content manager.
                real.WallJumpHorizontalImpulse = reader.ReadSingle();




                real.WallJumpMovementDelay = reader.ReadSingle();




                real.WallJumpTransitionHorizontalOffset = reader.ReadSingle();




                real.WallJumpVerticalImpulse = reader.ReadSingle();




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Mondo real = (Mondo)obj;

            // Uses the same scope test as Read, so the Impulse and the 64 bytes after it are
            // present exactly when Read expects them.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {




                // Write counterpart of the Impulse read at the top of the block; it has to stay
                // first to match.
                BinaryContentManager.Singleton.Save(writer, real.AerialBackflipImpulse, null);



                writer.Write(real.DiveKickBounceMovementDelay);



                writer.Write(real.DiveKickJumpHorizontalSpeed);



                writer.Write(real.DiveKickJumpVerticalSpeed);



                writer.Write(real.JumpAfterDiveKickMoveSpeed);



                writer.Write(real.NearWallOrCameraDistance);



                writer.Write(real.SkateboardSprintDeceleration.X);
                writer.Write(real.SkateboardSprintDeceleration.Y);



                writer.Write(real.SkateboardWalkDeceleration.X);
                writer.Write(real.SkateboardWalkDeceleration.Y);



                writer.Write(real.SuperDiveKickInitialVerticalSpeed);



                writer.Write(real.SuperDiveKickLoopDuration);



                writer.Write(real.SuperFlyingKickAttackButtonHoldDurationMax);



                writer.Write(real.WallJumpHorizontalImpulse);



                writer.Write(real.WallJumpMovementDelay);



                writer.Write(real.WallJumpTransitionHorizontalOffset);



                writer.Write(real.WallJumpVerticalImpulse);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Mondo real = (Mondo)obj;

            // The base list comes first and this writer's assembly-qualified name is appended
            // after it.
            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(MondoReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
