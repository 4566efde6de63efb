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


    public class MetalheadMissileReadWriter : ProjectileReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.MetalheadMissile";
        }

        public override int VERSION => -115728530;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new MetalheadMissile();
            }

            // Base data precedes these fields in the stream, so the base must be read first.
            base.Read(reader, ref obj);
            MetalheadMissile real = (MetalheadMissile)obj;

            // Under Instance scope this block is skipped on both sides; otherwise it takes at
            // least 14 bytes: 1 length byte for an empty path, 1 for the bool and 4 for each of
            // the three singles.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {




                real.GroundDudPath = reader.ReadString();




                real.IsDud = reader.ReadBoolean();




                real.KnockbackSpeed = reader.ReadSingle();




                real.TimeBeforeFalling = reader.ReadSingle();




                real.TimeBeforeTargeting = reader.ReadSingle();




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            MetalheadMissile real = (MetalheadMissile)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                // A null GroundDudPath is saved as "", so reading yields an empty string rather
                // than null.
                writer.Write(real.GroundDudPath == null ? "" : real.GroundDudPath);



                writer.Write(real.IsDud);



                writer.Write(real.KnockbackSpeed);



                writer.Write(real.TimeBeforeFalling);



                writer.Write(real.TimeBeforeTargeting);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            MetalheadMissile real = (MetalheadMissile)obj;

            // The base list comes first and this writer's assembly-qualified name is appended
            // after it.
            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(MetalheadMissileReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
