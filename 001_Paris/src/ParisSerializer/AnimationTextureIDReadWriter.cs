/*
 * Reads and writes an AnimationTextureID as the data handled by the inherited read-writers
 * followed by a single ID string. Write turns a null ID into "", so it reads back as empty.
 */
using CalteRia;
using CalteRia.System;
using CalteRia.Graphics.Animations;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class AnimationTextureIDReadWriter : BaseAnimationCollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Animations.AnimationTextureID";
        }

        public override int VERSION { get { return 541258669; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new AnimationTextureID(); }
            base.Read(reader, ref obj);

            AnimationTextureID data = (AnimationTextureID)obj;
            ((CollectionID)data).ID = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            AnimationTextureID data = (AnimationTextureID)obj;
            // The string is written after base.Write, matching Read, where the base call comes
            // before ReadString. Swapping either order would misalign every field that follows.
            writer.Write(((CollectionID)data).ID??"");
        }

        public override List<string> GetDependencies(object obj)
        {
            AnimationTextureID data = (AnimationTextureID)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(AnimationTextureIDReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
