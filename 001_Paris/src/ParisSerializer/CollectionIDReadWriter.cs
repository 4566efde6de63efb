/*
 * Stores a CollectionID as one string, its ID, after the base BinaryReadWriter data.
 * GroupIDReadWriter and LanguageIDReadWriter derive from this class and call its Read and Write
 * first, so the ID handled here is also the first ID in their streams.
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
    public class CollectionIDReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.System.CollectionID";
        }

        public override int VERSION
        {
            get
            {
                return 541258669;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Only reached when the caller passes null; the derived read-writers create their
                // own type before calling in, so then this is skipped and the ID is read into
                // their instance.
                obj = new global::CalteRia.System.CollectionID();
            }
            base.Read(reader, ref obj);
            global::CalteRia.System.CollectionID myObj = (global::CalteRia.System.CollectionID)obj;
            // Reads the length-prefixed string that BinaryWriter.Write(string) produced in Write.
            myObj.ID = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.System.CollectionID myObj = (global::CalteRia.System.CollectionID)obj;
            // A null ID becomes an empty string on disk and reads back as "".
            writer.Write(myObj.ID == null ? "" : myObj.ID);
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.System.CollectionID myObj = (global::CalteRia.System.CollectionID)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(CollectionIDReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
