/*
 * Round-trips a Leonardo through the player serializer without adding any fields of its own. Read
 * builds a Leonardo only when none is supplied and lets PlayerReadWriter fill it, Write hands
 * everything to the base, and GetDependencies appends this writer's assembly-qualified name to the
 * base list.
 */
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


    public class LeonardoReadWriter : PlayerReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Leonardo";
        }

        public override int VERSION => -1870855937;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // A caller-supplied object is reused as is; only a null gets a new Leonardo, which
                // base.Read then fills.
                obj = new Leonardo();
            }

            base.Read(reader, ref obj);
            Leonardo real = (Leonardo)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Leonardo real = (Leonardo)obj;
        }

        public override List<string> GetDependencies(object obj)
        {
            Leonardo real = (Leonardo)obj;

            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(LeonardoReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
