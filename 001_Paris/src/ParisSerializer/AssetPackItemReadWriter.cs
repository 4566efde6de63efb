/*
 * Converts an AssetPackItem to and from a binary stream as two strings, original path then
 * replacement path, after whatever the base BinaryReadWriter handles. LinkedClass names the type
 * served, VERSION returns a fixed constant, and GetDependencies adds this read-writer's
 * assembly-qualified name to the list the base returns. Read has to consume fields in exactly the
 * order Write emits them.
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
    public class AssetPackItemReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.System.AssetPacks.AssetPackItem";
        }

        public override int VERSION
        {
            get
            {
                return 4957160;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            // A null obj means the caller has no instance yet, so one is created here and handed
            // back through the ref parameter; an instance passed in is filled in place.
            if (obj == null)
            {
                obj = new global::CalteRia.System.AssetPacks.AssetPackItem();
            }
            base.Read(reader, ref obj);
            global::CalteRia.System.AssetPacks.AssetPackItem myObj = (global::CalteRia.System.AssetPacks.AssetPackItem)obj;
            // The two ReadString calls match the two string writes below, original path first.
            myObj.OriginalPath = reader.ReadString();
            myObj.ReplacementPath = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.System.AssetPacks.AssetPackItem myObj = (global::CalteRia.System.AssetPacks.AssetPackItem)obj;
            // A null path is stored as an empty string, so it reads back as "" and not as null.
            writer.Write(myObj.OriginalPath == null ? "" : myObj.OriginalPath);
            writer.Write(myObj.ReplacementPath == null ? "" : myObj.ReplacementPath);
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.System.AssetPacks.AssetPackItem myObj = (global::CalteRia.System.AssetPacks.AssetPackItem)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(AssetPackItemReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
