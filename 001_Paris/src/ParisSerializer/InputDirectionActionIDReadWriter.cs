/*
 * Read/writer for InputDirectionActionID that creates the object when the caller passes none and
 * then lets the InputDirectionActionIDBase reader fill it. It writes no extra fields, so its byte
 * layout matches the base layout. Its dependencies list this writer's name after the names from
 * the base chain.
 */
using System.Collections.Generic;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;
using Paris.System.Input;
namespace ParisSerializer
{
    public class InputDirectionActionIDReadWriter : InputDirectionActionIDBaseReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.System.Input.InputDirectionActionID";
        }
        public override int VERSION => 1524603673;
        public override void Read(BinaryReader reader, ref object obj)
        {
            // The instance is created before base.Read, so the base reader fills an
            // InputDirectionActionID and makes none itself.
            if (obj == null)
            {
                obj = new InputDirectionActionID();
            }
            base.Read(reader, ref obj);
            InputDirectionActionID castedobj = (InputDirectionActionID)obj;

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            InputDirectionActionID castedobj = (InputDirectionActionID)obj;
        }
        public override List<string> GetDependencies(object obj)
        {
            InputDirectionActionID castedobj = (InputDirectionActionID)obj;
            List<string> types = base.GetDependencies(obj);
            // Appended after the base names, keeping the most-derived-last order.
            types.Add(typeof(InputDirectionActionIDReadWriter).AssemblyQualifiedName);
            return types;
        }
    }
}
