/*
 * Saves a FontList as an Int32 count followed by each item passed to
 * BinaryContentManager.Singleton, and reads it back the same way. The Items list is reached by
 * casting the object to EditorList<FontListItem>.
 */
using CalteRia;
using CalteRia.Data;
using CalteRia.Graphics.Font;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class FontListReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Font.FontList";
        }

        public override int VERSION { get { return 532209237; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new FontList(); }
            base.Read(reader, ref obj);

            FontList data = (FontList)obj;
            int count1_ = reader.ReadInt32();
            for(int i1_ = 0; i1_ < count1_; i1_++)
            {
                // Items are appended, so a passed-in FontList that already has entries keeps them.
                // The cast throws InvalidCastException if the manager returns something other than
                // a FontListItem.
                FontListItem value1_ = (FontListItem)BinaryContentManager.Singleton.Read( reader);
                ((EditorList<FontListItem>)data).Items.Add(value1_);
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            FontList data = (FontList)obj;
            writer.Write(((EditorList<FontListItem>)data).Items.Count);
            for(int i1_ = 0; i1_ < ((EditorList<FontListItem>)data).Items.Count; i1_++)
            {
                // Each item goes through the manager rather than being written inline, so its
                // bytes are whatever the manager's Save emits for it.
                BinaryContentManager.Singleton.Save( writer, ((EditorList<FontListItem>)data).Items[i1_]);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            FontList data = (FontList)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(FontListReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
