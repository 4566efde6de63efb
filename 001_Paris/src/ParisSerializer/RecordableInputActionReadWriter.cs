/*
 * Read/writer for RecordableInputAction that adds no fields to what InputActionReadWriter writes,
 * so both share one byte layout. On Read it creates the instance when none is passed, before the
 * base reader runs. Its dependencies end with this writer's assembly-qualified name.
 */
using System.Collections.Generic;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;
using Paris.System.Input;
namespace ParisSerializer
{
    public class RecordableInputActionReadWriter : InputActionReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.System.Input.RecordableInputAction";
        }
        public override int VERSION => 999735816;
        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Created here so the base reader fills a RecordableInputAction and not some other
                // type.
                obj = new RecordableInputAction();
            }
            base.Read(reader, ref obj);
            RecordableInputAction castedobj = (RecordableInputAction)obj;

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            RecordableInputAction castedobj = (RecordableInputAction)obj;
        }
        public override List<string> GetDependencies(object obj)
        {
            RecordableInputAction castedobj = (RecordableInputAction)obj;
            List<string> types = base.GetDependencies(obj);
            types.Add(typeof(RecordableInputActionReadWriter).AssemblyQualifiedName);
            return types;
        }
    }
}
