/*
 * Read/writer for RecordableHeldInputAction that writes nothing beyond HeldInputActionReadWriter's
 * fields, so its stream layout is the held action's layout. On Read it creates the instance when
 * none is given and then lets the base fill it. Its dependencies list this writer's
 * assembly-qualified name after the base's names.
 */
using System.Collections.Generic;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;
using Paris.System.Input;
namespace ParisSerializer
{
    public class RecordableHeldInputActionReadWriter : HeldInputActionReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.System.Input.RecordableHeldInputAction";
        }
        public override int VERSION => 112193884;
        public override void Read(BinaryReader reader, ref object obj)
        {
            // Runs before base.Read so the base reader gets a RecordableHeldInputAction to fill.
            if (obj == null)
            {
                obj = new RecordableHeldInputAction();
            }
            base.Read(reader, ref obj);
            RecordableHeldInputAction castedobj = (RecordableHeldInputAction)obj;

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            RecordableHeldInputAction castedobj = (RecordableHeldInputAction)obj;
        }
        public override List<string> GetDependencies(object obj)
        {
            RecordableHeldInputAction castedobj = (RecordableHeldInputAction)obj;
            List<string> types = base.GetDependencies(obj);
            types.Add(typeof(RecordableHeldInputActionReadWriter).AssemblyQualifiedName);
            return types;
        }
    }
}
