/*
 * Writes an input action set list as an Int32 item count followed by each InputActionSetListItem
 * through BinaryContentManager, after the base data. For example, a two-item list writes 2, then
 * the two items' bytes in list order.
 */
using CalteRia;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class InputActionSetListReadWriter : BinaryReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.InputActionSetList";
		}
		public override int VERSION => 532209237;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.System.Input.InputActionSetList();
			
			base.Read(reader, ref obj);
			
			Paris.System.Input.InputActionSetList objWeKnow = (Paris.System.Input.InputActionSetList)obj;
			{
				var count = reader.ReadInt32();
				for(int i = 0; i < count; i++) {
					// Each read result is cast to InputActionSetListItem, so the stream must hold
					// one here. A count of zero or less adds nothing to Items.
					var itemInstance = (InputActionSetListItem)BinaryContentManager.Singleton.Read(reader);
					objWeKnow.Items.Add(itemInstance);
				}
			}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.InputActionSetList objWeKnow = (Paris.System.Input.InputActionSetList)obj;
			writer.Write(objWeKnow.Items.Count);
			for(int i0 = 0; i0 < objWeKnow.Items.Count; i0++) {
				BinaryContentManager.Singleton.Save(writer, objWeKnow.Items[i0]);
			}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.InputActionSetList objWeKnow = (Paris.System.Input.InputActionSetList)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(InputActionSetListReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
