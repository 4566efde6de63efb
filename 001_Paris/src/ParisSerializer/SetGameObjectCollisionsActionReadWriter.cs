/*
 * Converts a SetGameObjectCollisionsAction to and from a binary stream, adding the
 * EnableCollisions flag after the base action fields.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetGameObjectCollisionsActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetGameObjectCollisionsAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 1708019905;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetGameObjectCollisionsAction();

            // The base fields are read first, so the flag is taken from where Write placed it.
            base.Read(reader, ref obj);

            // EnableCollisions follows as one byte read by ReadBoolean, where any nonzero byte
            // reads as true.
            SetGameObjectCollisionsAction d = (SetGameObjectCollisionsAction)obj;

            // READ

            d.EnableCollisions = reader.ReadBoolean();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // BinaryWriter writes the flag as a single byte, 1 for true and 0 for false.
            SetGameObjectCollisionsAction d = (SetGameObjectCollisionsAction)obj;

            // WRITE

            writer.Write(d.EnableCollisions);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base dependency list plus this read-writer's assembly-qualified name.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetGameObjectCollisionsAction d = (SetGameObjectCollisionsAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetGameObjectCollisionsActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
