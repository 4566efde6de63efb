/*
 * Serializes a LanguageID through CollectionIDReadWriter and then writes the ID a second time, the
 * same pattern as GroupIDReadWriter. AssetPackReadWriter stores its Language and Language2 values
 * through BinaryContentManager.Singleton, and those values are read back as LanguageID. Read
 * consumes the base's ID string and then this one, in the same order as Write.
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
    public class LanguageIDReadWriter : CollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.System.Localisation.LanguageID";
        }

        public override int VERSION
        {
            get
            {
                // Same constant as CollectionIDReadWriter and GroupIDReadWriter.
                return 541258669;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Created here so the base read fills a LanguageID and the cast below succeeds.
                obj = new global::CalteRia.System.Localisation.LanguageID();
            }
            base.Read(reader, ref obj);
            global::CalteRia.System.Localisation.LanguageID myObj = (global::CalteRia.System.Localisation.LanguageID)obj;
            // Second copy of ID; it overwrites the value the base just read and keeps the reader
            // aligned with Write.
            myObj.ID = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.System.Localisation.LanguageID myObj = (global::CalteRia.System.Localisation.LanguageID)obj;
            // A null ID is written as "" by both the base and this line, so it reads back as ""
            // and not null.
            writer.Write(myObj.ID == null ? "" : myObj.ID);
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.System.Localisation.LanguageID myObj = (global::CalteRia.System.Localisation.LanguageID)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(LanguageIDReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
