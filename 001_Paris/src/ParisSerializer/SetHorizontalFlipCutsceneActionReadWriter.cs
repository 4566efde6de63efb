/*
 * Converts a SetHorizontalFlipCutsceneAction to and from a binary stream, appending the IsFlipped
 * flag after the base action fields.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetHorizontalFlipCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetHorizontalFlipCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 480822398;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetHorizontalFlipCutsceneAction();

            // Reading the base fields first keeps the flag at the offset Write gave it.
            base.Read(reader, ref obj);

            // IsFlipped is one byte read with ReadBoolean, so any nonzero byte gives true.
            SetHorizontalFlipCutsceneAction d = (SetHorizontalFlipCutsceneAction)obj;

            // READ

            d.IsFlipped = reader.ReadBoolean();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // The flag is written as a single byte, 1 for true and 0 for false, right after the
            // base fields.
            SetHorizontalFlipCutsceneAction d = (SetHorizontalFlipCutsceneAction)obj;

            // WRITE

            writer.Write(d.IsFlipped);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base dependency list plus this read-writer's assembly-qualified name.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetHorizontalFlipCutsceneAction d = (SetHorizontalFlipCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetHorizontalFlipCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
