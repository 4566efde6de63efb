/*
 * Converts a SetVisibilityCutsceneAction to and from a binary stream, adding the IsVisible flag
 * after the base action fields.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetVisibilityCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetVisibilityCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -1114260545;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetVisibilityCutsceneAction();

            // Base fields are consumed first so that IsVisible is read at the offset Write used.
            base.Read(reader, ref obj);

            // IsVisible is one byte read with ReadBoolean, and any nonzero byte means visible.
            SetVisibilityCutsceneAction d = (SetVisibilityCutsceneAction)obj;

            // READ

            d.IsVisible = reader.ReadBoolean();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // Write emits the flag as one byte, 1 for true and 0 for false, after the base fields.
            SetVisibilityCutsceneAction d = (SetVisibilityCutsceneAction)obj;

            // WRITE

            writer.Write(d.IsVisible);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base dependency list plus this read-writer's assembly-qualified name.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetVisibilityCutsceneAction d = (SetVisibilityCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetVisibilityCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
