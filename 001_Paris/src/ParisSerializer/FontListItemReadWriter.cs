/*
 * Stores a FontListItem as whatever the base read-writer handles, followed by its Path string.
 */
using CalteRia;
using CalteRia.Graphics.Font;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class FontListItemReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Font.FontListItem";
        }

        public override int VERSION { get { return -1494959252; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new FontListItem(); }
            base.Read(reader, ref obj);

            FontListItem data = (FontListItem)obj;
            data.Path = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            FontListItem data = (FontListItem)obj;
            // A null Path is written as an empty string, so Read returns "" for it. Code that
            // checks Path for null after loading will not see null.
            writer.Write(data.Path??"");
        }

        public override List<string> GetDependencies(object obj)
        {
            FontListItem data = (FontListItem)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(FontListItemReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
