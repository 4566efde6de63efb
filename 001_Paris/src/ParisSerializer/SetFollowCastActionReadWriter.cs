/*
 * Converts a SetFollowCastAction to and from a binary stream, storing the FollowCast Guid as text
 * after the base action fields.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetFollowCastActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetFollowCastAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 1310957147;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetFollowCastAction();

            base.Read(reader, ref obj);

            // FollowCast is parsed with new Guid(string), which throws FormatException if the
            // stored text is not a valid GUID.
            SetFollowCastAction d = (SetFollowCastAction)obj;

            // READ

            d.FollowCast = new Guid(reader.ReadString());
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // ToString gives the 36-character hyphenated form, so the field costs 37 bytes: one
            // length-prefix byte plus 36 ASCII characters.
            SetFollowCastAction d = (SetFollowCastAction)obj;

            // WRITE

            writer.Write(d.FollowCast.ToString());
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base list with this read-writer's assembly-qualified name appended.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetFollowCastAction d = (SetFollowCastAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetFollowCastActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
