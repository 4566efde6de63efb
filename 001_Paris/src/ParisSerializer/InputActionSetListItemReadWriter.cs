/*
 * Serializes one entry of an input action set list, which holds only its Path string, after the
 * base read-writer's data.
 */
using CalteRia;
using Paris.System.Input;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class InputActionSetListItemReadWriter : BinaryReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.InputActionSetListItem";
		}
		public override int VERSION => -1494959252;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.System.Input.InputActionSetListItem();
			
			base.Read(reader, ref obj);
			
			Paris.System.Input.InputActionSetListItem objWeKnow = (Paris.System.Input.InputActionSetListItem)obj;
			objWeKnow.Path = reader.ReadString();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.InputActionSetListItem objWeKnow = (Paris.System.Input.InputActionSetListItem)obj;
			// A null Path becomes "", so an item saved without a path reads back with an empty
			// one, not null.
			writer.Write(objWeKnow.Path ?? "");
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.InputActionSetListItem objWeKnow = (Paris.System.Input.InputActionSetListItem)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(InputActionSetListItemReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
