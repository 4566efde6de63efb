/*
 * Serializes a GroupID by first running CollectionIDReadWriter, which writes the ID once, then
 * writing the ID again here. The stream therefore holds two copies of the same string, and Read
 * has to consume both: the base's copy sets ID, then this class's copy overwrites it with the same
 * value.
 */
using System.IO;
using CalteRia;
using CalteRia.System.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ParisSerializer
{
    public class GroupIDReadWriter : CollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Scene.GroupID";
        }

        public override int VERSION
        {
            get
            {
                // Returns the same constant as CollectionIDReadWriter and LanguageIDReadWriter.
                return 541258669;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Created before base.Read so CollectionIDReadWriter fills this GroupID instead of
                // creating a CollectionID.
                obj = new global::CalteRia.Scene.GroupID();
            }
            base.Read(reader, ref obj);
            global::CalteRia.Scene.GroupID myObj = (global::CalteRia.Scene.GroupID)obj;
            // Second ID string; reading it keeps the stream position in step with Write, which
            // emits ID after the base already did.
            myObj.ID = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.Scene.GroupID myObj = (global::CalteRia.Scene.GroupID)obj;
            // For example, an ID of "ab" is written as "ab" by the base and "ab" again here; a
            // null ID writes "" twice.
            writer.Write(myObj.ID == null ? "" : myObj.ID);
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.Scene.GroupID myObj = (global::CalteRia.Scene.GroupID)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(GroupIDReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
