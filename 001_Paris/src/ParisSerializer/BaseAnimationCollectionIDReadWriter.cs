/*
 * Handles BaseAnimationCollectionID in the middle of a chain: CollectionIDReadWriter runs first,
 * then this class adds one ID string. The animation, texture and palette ID read-writers derive
 * from it and add their own data after its part.
 */
using CalteRia;
using CalteRia.System;
using CalteRia.Graphics.Animations;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class BaseAnimationCollectionIDReadWriter : CollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Animations.BaseAnimationCollectionID";
        }

        public override int VERSION { get { return 541258669; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // obj is created here only when the caller passes null. When a derived read-writer
            // calls in, obj already holds the derived instance, so no base object replaces it.
            if (obj == null) { obj = new BaseAnimationCollectionID(); }
            base.Read(reader, ref obj);

            BaseAnimationCollectionID data = (BaseAnimationCollectionID)obj;
            ((CollectionID)data).ID = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            BaseAnimationCollectionID data = (BaseAnimationCollectionID)obj;
            writer.Write(((CollectionID)data).ID??"");
        }

        public override List<string> GetDependencies(object obj)
        {
            BaseAnimationCollectionID data = (BaseAnimationCollectionID)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(BaseAnimationCollectionIDReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
