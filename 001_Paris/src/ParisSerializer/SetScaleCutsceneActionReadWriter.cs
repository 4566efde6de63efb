/*
 * Converts a SetScaleCutsceneAction to and from a binary stream, adding Scale as a float after the
 * base action fields.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetScaleCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetScaleCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -1216410324;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetScaleCutsceneAction();

            // Base fields are read first, so Scale comes from the four bytes that follow them.
            base.Read(reader, ref obj);

            // Scale is stored as a raw single-precision float with no range check, so zero or
            // negative values round-trip unchanged.
            SetScaleCutsceneAction d = (SetScaleCutsceneAction)obj;

            // READ

            d.Scale = reader.ReadSingle();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // Only Scale is added after the base fields, a fixed 4 bytes.
            SetScaleCutsceneAction d = (SetScaleCutsceneAction)obj;

            // WRITE

            writer.Write(d.Scale);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base dependency list plus this read-writer's assembly-qualified name.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetScaleCutsceneAction d = (SetScaleCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetScaleCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
