using CalteRia;
using CalteRia.System;
using CalteRia.Graphics.Animations;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    /// <summary>
    /// Palette IDs use the same layout as the other animation collection IDs: the base copies of
    /// ID, then one more.
    /// </summary>
    public class PaletteIDReadWriter : BaseAnimationCollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Animations.PaletteID";
        }

        public override int VERSION { get { return 541258669; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new PaletteID(); }
            base.Read(reader, ref obj);

            // The last ID string read wins. Every level wrote the same value.
            PaletteID data = (PaletteID)obj;
            ((CollectionID)data).ID = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            PaletteID data = (PaletteID)obj;
            writer.Write(((CollectionID)data).ID??"");
        }

        public override List<string> GetDependencies(object obj)
        {
            PaletteID data = (PaletteID)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(PaletteIDReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
