/*
 * Converts a RefreshAllPlayerCastsCutsceneAction to and from a binary stream. The action adds no
 * fields of its own, so its encoded form is exactly what the CutsceneActionReadWriter base reads
 * and writes.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class RefreshAllPlayerCastsCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.RefreshAllPlayerCastsCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -1323786051;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // When no instance is supplied a fresh action is created, so callers may pass null and
            // get a newly built object.
            if(obj == null)
                obj = new RefreshAllPlayerCastsCutsceneAction();

            base.Read(reader, ref obj);

            RefreshAllPlayerCastsCutsceneAction d = (RefreshAllPlayerCastsCutsceneAction)obj;

            // READ

            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // The cast reads no data but still throws InvalidCastException if obj is some other
            // type, after base.Write has already written its fields.
            RefreshAllPlayerCastsCutsceneAction d = (RefreshAllPlayerCastsCutsceneAction)obj;

            // WRITE

            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            RefreshAllPlayerCastsCutsceneAction d = (RefreshAllPlayerCastsCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(RefreshAllPlayerCastsCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
