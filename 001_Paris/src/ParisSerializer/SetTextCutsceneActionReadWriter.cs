/*
 * Converts a SetTextCutsceneAction to and from a binary stream. After the base action fields it
 * stores Duration as a float and TextID as the ID of its CollectionID form.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System.Localisation;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetTextCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetTextCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 1163334351;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetTextCutsceneAction();

            base.Read(reader, ref obj);

            SetTextCutsceneAction d = (SetTextCutsceneAction)obj;

            // READ

            d.Duration = reader.ReadSingle();
            // TextID is rebuilt by constructing a LocID from the string that follows Duration.
            d.TextID = (new LocID(reader.ReadString()));
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // Write goes base fields, Duration, then TextID, the same sequence Read uses.
            SetTextCutsceneAction d = (SetTextCutsceneAction)obj;

            // WRITE

            writer.Write(d.Duration);
            // TextID is written through its CollectionID view and Read takes it back as a string,
            // so this ID has to reach the stream as a length-prefixed string to keep the two in
            // step.
            writer.Write(((CalteRia.System.CollectionID)d.TextID).ID);
            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            SetTextCutsceneAction d = (SetTextCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetTextCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
