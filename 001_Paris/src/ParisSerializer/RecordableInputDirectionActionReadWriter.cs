/*
 * Read/writer for RecordableInputDirectionAction that reuses InputDirectionActionReadWriter
 * entirely: the base input action fields, then the Actions count and strings. It adds nothing to
 * the stream. On Read it only supplies the right instance type, and its dependencies list its own
 * name last.
 */
using System.Collections.Generic;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;
using Paris.System.Input;
namespace ParisSerializer
{
    public class RecordableInputDirectionActionReadWriter : InputDirectionActionReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.System.Input.RecordableInputDirectionAction";
        }
        public override int VERSION => 36859607;
        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Since obj is no longer null, InputDirectionActionReadWriter.Read skips making a
                // plain InputDirectionAction and fills this instance, Actions included.
                obj = new RecordableInputDirectionAction();
            }
            base.Read(reader, ref obj);
            RecordableInputDirectionAction castedobj = (RecordableInputDirectionAction)obj;

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            RecordableInputDirectionAction castedobj = (RecordableInputDirectionAction)obj;
        }
        public override List<string> GetDependencies(object obj)
        {
            RecordableInputDirectionAction castedobj = (RecordableInputDirectionAction)obj;
            List<string> types = base.GetDependencies(obj);
            types.Add(typeof(RecordableInputDirectionActionReadWriter).AssemblyQualifiedName);
            return types;
        }
    }
}
