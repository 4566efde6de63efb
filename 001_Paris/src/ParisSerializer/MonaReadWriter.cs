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


    public class MonaReadWriter : PlayerReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Mona";
        }

        public override int VERSION => -1532438572;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Mona();
            }

            base.Read(reader, ref obj);
            Mona real = (Mona)obj;

            // The class block is fixed at 17 bytes: 4 for the Int32 count, 12 for the three
            // singles and 1 for the bool.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {




                real.SpecialAttackProjectileCount = reader.ReadInt32();




                real.SuperDiveKickLoopDuration = reader.ReadSingle();




                real.SuperDiveKickMoveAcceleration = reader.ReadSingle();




                real.SuperDiveKickMoveSpeed = reader.ReadSingle();




                // The bool is the last value in the block, so the next byte in the stream follows
                // directly after it.
                real.SuperDiveKickMoveSpeedOnlyOnInput = reader.ReadBoolean();




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Mona real = (Mona)obj;

            // Mirrors Read's scope test; without the same SerializingScope on both sides the 17
            // bytes are either skipped or expected where they are absent.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                writer.Write(real.SpecialAttackProjectileCount);



                writer.Write(real.SuperDiveKickLoopDuration);



                writer.Write(real.SuperDiveKickMoveAcceleration);



                writer.Write(real.SuperDiveKickMoveSpeed);



                writer.Write(real.SuperDiveKickMoveSpeedOnlyOnInput);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Mona real = (Mona)obj;

            // The base list comes first and this writer's assembly-qualified name is appended to
            // it.
            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(MonaReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
