/*
 * Converts a SetAlphaCutsceneAction to and from a binary stream, appending a single float Alpha
 * after the base action fields.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetAlphaCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetAlphaCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 1866011659;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetAlphaCutsceneAction();

            // The base fields are read first because Write emits them before Alpha.
            base.Read(reader, ref obj);

            // Alpha follows as a 4-byte single-precision float, stored as is with no clamping in
            // either direction, so values outside 0 to 1 round-trip unchanged.
            SetAlphaCutsceneAction d = (SetAlphaCutsceneAction)obj;

            // READ

            d.Alpha = reader.ReadSingle();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            SetAlphaCutsceneAction d = (SetAlphaCutsceneAction)obj;

            // WRITE

            writer.Write(d.Alpha);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base dependency list plus this read-writer's assembly-qualified name.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetAlphaCutsceneAction d = (SetAlphaCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetAlphaCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
