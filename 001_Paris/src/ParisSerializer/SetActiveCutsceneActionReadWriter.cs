/*
 * Converts a SetActiveCutsceneAction to and from a binary stream. It defines no fields of its own,
 * so everything in the stream comes from the CutsceneActionReadWriter base, and GetDependencies
 * adds only this read-writer's name.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetActiveCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetActiveCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -1047834515;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetActiveCutsceneAction();

            // With no extra fields, this base read is all the decoding the action gets.
            base.Read(reader, ref obj);

            SetActiveCutsceneAction d = (SetActiveCutsceneAction)obj;

            // READ

            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            SetActiveCutsceneAction d = (SetActiveCutsceneAction)obj;

            // WRITE

            // ENDWRITE

        }

        /// <summary>
        /// Returns the base list with this read-writer's assembly-qualified name appended; obj must
        /// still be a SetActiveCutsceneAction or the cast throws.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetActiveCutsceneAction d = (SetActiveCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetActiveCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
