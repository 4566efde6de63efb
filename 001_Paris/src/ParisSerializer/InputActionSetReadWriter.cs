/*
 * Serializes an input action set in three parts, always in this order: the count-prefixed
 * JsonActions list, the count-prefixed JsonDirectionActions list, then the Name string. Both lists
 * go item by item through BinaryContentManager. Read must follow this exact order, because each
 * count tells the reader where the next part begins.
 */
using CalteRia;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class InputActionSetReadWriter : BinaryReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.InputActionSet";
		}
		public override int VERSION => 1572226451;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.System.Input.InputActionSet();
			
			base.Read(reader, ref obj);
			
			Paris.System.Input.InputActionSet objWeKnow = (Paris.System.Input.InputActionSet)obj;
			{
				var count = reader.ReadInt32();
				for(int i = 0; i < count; i++) {
					var itemInstance = (InputAction)BinaryContentManager.Singleton.Read(reader);
					objWeKnow.JsonActions.Add(itemInstance);
				}
			}
			{
				// Direction actions are cast to InputDirectionAction. A set with no actions and no
				// direction actions writes two zero counts followed by the name.
				var count = reader.ReadInt32();
				for(int i = 0; i < count; i++) {
					var itemInstance = (InputDirectionAction)BinaryContentManager.Singleton.Read(reader);
					objWeKnow.JsonDirectionActions.Add(itemInstance);
				}
			}
			objWeKnow.Name = reader.ReadString();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.InputActionSet objWeKnow = (Paris.System.Input.InputActionSet)obj;
			writer.Write(objWeKnow.JsonActions.Count);
			for(int i0 = 0; i0 < objWeKnow.JsonActions.Count; i0++) {
				BinaryContentManager.Singleton.Save(writer, objWeKnow.JsonActions[i0]);
			}
			writer.Write(objWeKnow.JsonDirectionActions.Count);
			for(int i0 = 0; i0 < objWeKnow.JsonDirectionActions.Count; i0++) {
				BinaryContentManager.Singleton.Save(writer, objWeKnow.JsonDirectionActions[i0]);
			}
			// A null name is written as "", so it reads back empty.
			writer.Write(objWeKnow.Name ?? "");
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.InputActionSet objWeKnow = (Paris.System.Input.InputActionSet)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(InputActionSetReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
