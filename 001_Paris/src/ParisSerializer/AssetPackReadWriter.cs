/*
 * Serializes an AssetPack after the base data as the unlisted flag, a count-prefixed list of
 * items, two language IDs and a source path, in that order. The items and both LanguageID values
 * are not encoded here: each is handed to BinaryContentManager.Singleton, whose Save writes it and
 * whose Read rebuilds it, so their byte layout is decided by that manager. Read and Write walk the
 * same sequence, and any field added to one must be added to the other at the same position.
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
    public class AssetPackReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.System.AssetPacks.AssetPack";
        }

        public override int VERSION
        {
            get
            {
                return -1043437973;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Creating the AssetPack here, before base.Read, gives the base an instance to
                // work on instead of null.
                obj = new global::CalteRia.System.AssetPacks.AssetPack();
            }
            base.Read(reader, ref obj);
            global::CalteRia.System.AssetPacks.AssetPack myObj = (global::CalteRia.System.AssetPacks.AssetPack)obj;
            myObj.IsUnlisted = reader.ReadBoolean();
            {
                // The Int32 count written before the items drives this loop; a count of 0 reads no
                // items. Items are appended to the existing list, so reading into an AssetPack
                // that already has items adds to them.
                int Items_Count = reader.ReadInt32();
                for (int Items_i = 0; Items_i < Items_Count; Items_i++)
                {
                    // Each item's bytes are read by the content manager, and the result has to be
                    // an AssetPackItem for this cast to succeed.
                    global::CalteRia.System.AssetPacks.AssetPackItem Items_value = (global::CalteRia.System.AssetPacks.AssetPackItem)CalteRia.BinaryContentManager.Singleton.Read(reader);
                    myObj.Items.Add(Items_value);
                }
            }
            // These two reads match the two Save calls for Language and Language2 in Write, in the
            // same order.
            myObj.Language = (global::CalteRia.System.Localisation.LanguageID)CalteRia.BinaryContentManager.Singleton.Read(reader);
            myObj.Language2 = (global::CalteRia.System.Localisation.LanguageID)CalteRia.BinaryContentManager.Singleton.Read(reader);
            myObj.SourcePath = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.System.AssetPacks.AssetPack myObj = (global::CalteRia.System.AssetPacks.AssetPack)obj;
            writer.Write(myObj.IsUnlisted);
            // For example, a pack with three items writes the Int32 3 followed by three Save
            // calls, which is what the loop in Read expects.
            writer.Write(myObj.Items.Count);
            for (int i = 0; i < myObj.Items.Count; i++)
            {
                CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.Items[i]);
            }
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.Language);
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.Language2);
            // A null SourcePath is written as an empty string and comes back as "".
            writer.Write(myObj.SourcePath == null ? "" : myObj.SourcePath);
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.System.AssetPacks.AssetPack myObj = (global::CalteRia.System.AssetPacks.AssetPack)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(AssetPackReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
