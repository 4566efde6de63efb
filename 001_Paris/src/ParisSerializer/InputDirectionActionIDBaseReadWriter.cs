/*
 * Binary read/writer tied to InputDirectionActionIDBase by its type name. It adds no fields, so
 * reading and writing go straight to CollectionIDReadWriter. Dependency listing also defers to the
 * base and then appends this writer's assembly-qualified name.
 */
using System.Collections.Generic;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;
using Paris.System.Input;
namespace ParisSerializer
{
    public class InputDirectionActionIDBaseReadWriter : CollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.System.Input.InputDirectionActionIDBase";
        }
        public override int VERSION => 1220397042;
        /// <summary>
        /// Makes no instance when obj is null, unlike the derived readers, which create their
        /// object before calling here.
        /// </summary>
        public override void Read(BinaryReader reader, ref object obj)
        {
            base.Read(reader, ref obj);
            InputDirectionActionIDBase castedobj = (InputDirectionActionIDBase)obj;

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            InputDirectionActionIDBase castedobj = (InputDirectionActionIDBase)obj;
        }
        public override List<string> GetDependencies(object obj)
        {
            InputDirectionActionIDBase castedobj = (InputDirectionActionIDBase)obj;
            List<string> types = base.GetDependencies(obj);
            // Each level of the hierarchy adds its own name after its base's list, so the most
            // derived writer's name ends up last.
            types.Add(typeof(InputDirectionActionIDBaseReadWriter).AssemblyQualifiedName);
            return types;
        }
    }
}
