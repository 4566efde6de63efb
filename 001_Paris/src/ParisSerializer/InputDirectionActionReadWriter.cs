/*
 * Writes an InputDirectionAction as the BaseInputActionReadWriter fields, then an Int32 count,
 * then that many strings for Actions. Read must take the fields back in the same order Write
 * produced them. Null entries are written as empty strings, so they come back empty rather than
 * null.
 */
using System.Collections.Generic;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;
using Paris.System.Input;
namespace ParisSerializer
{
    public class InputDirectionActionReadWriter : BaseInputActionReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.System.Input.InputDirectionAction";
        }
        public override int VERSION => -1490897468;
        public override void Read(BinaryReader reader, ref object obj)
        {
            // Creates the object only when none is supplied, so a subclass reader that passes its
            // own instance keeps its type.
            if (obj == null)
            {
                obj = new InputDirectionAction();
            }
            base.Read(reader, ref obj);
            InputDirectionAction castedobj = (InputDirectionAction)obj;
		    // The count is read after the base fields: a count of 2 gives a two-element array and
		    // two ReadString calls, and 0 gives an empty array.
		    int count = reader.ReadInt32();
		    castedobj.Actions = new string[count];
		    for (int i = 0; i < count; i++)
		    {
			    string actions = reader.ReadString();
			    castedobj.Actions[i] =  actions;
		    }
        }

        public override void Write(BinaryWriter writer,object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            InputDirectionAction castedobj = (InputDirectionAction)obj;
		    // The length goes before the strings so Read can size the array; a null Actions array
		    // throws here.
		    writer.Write(castedobj.Actions.Length);
		    for (int i = 0; i < castedobj.Actions.Length; i++)
		    {
			    // Null entries are swapped for empty strings because BinaryWriter.Write(string)
			    // throws on null.
			    writer.Write(castedobj.Actions[i]==null?"":castedobj.Actions[i]);
		    }
        }
        public override List<string> GetDependencies(object obj)
        {
            InputDirectionAction castedobj = (InputDirectionAction)obj;
            List<string> types = base.GetDependencies(obj);
            types.Add(typeof(InputDirectionActionReadWriter).AssemblyQualifiedName);
            return types;
        }
    }
}
