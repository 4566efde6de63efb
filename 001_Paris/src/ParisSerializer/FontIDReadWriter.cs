/*
 * Serializes a FontID as the CollectionIDReadWriter data followed by one ID string, with Read and
 * Write kept in the same order.
 */
using CalteRia;
using CalteRia.System;
using CalteRia.Graphics.Font;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class FontIDReadWriter : CollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Font.FontID";
        }

        public override int VERSION { get { return 541258669; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new FontID(); }
            base.Read(reader, ref obj);

            FontID data = (FontID)obj;
            ((CollectionID)data).ID = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            FontID data = (FontID)obj;
            // A null ID is stored as "", so after a round trip the ID is an empty string and never
            // null, since ReadString does not return null.
            writer.Write(((CollectionID)data).ID??"");
        }

        public override List<string> GetDependencies(object obj)
        {
            FontID data = (FontID)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(FontIDReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
