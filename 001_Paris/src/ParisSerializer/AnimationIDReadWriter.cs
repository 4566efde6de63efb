/*
 * Serializes an AnimationID by running the read-writers it inherits from first, then reading or
 * writing one ID string, with a null ID written as an empty string.
 */
using CalteRia;
using CalteRia.System;
using CalteRia.Graphics.Animations;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class AnimationIDReadWriter : BaseAnimationCollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Animations.AnimationID";
        }

        public override int VERSION { get { return 541258669; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new AnimationID(); }
            // The base read runs first on the same instance, so bytes written by the inherited
            // read-writers are consumed before the ID string read next.
            base.Read(reader, ref obj);

            AnimationID data = (AnimationID)obj;
            ((CollectionID)data).ID = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            AnimationID data = (AnimationID)obj;
            writer.Write(((CollectionID)data).ID??"");
        }

        public override List<string> GetDependencies(object obj)
        {
            AnimationID data = (AnimationID)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(AnimationIDReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
