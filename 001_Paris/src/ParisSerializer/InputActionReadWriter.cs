/*
 * Adds a count-prefixed list of InputData entries to the base input-action format, and saves and
 * loads each entry through BinaryContentManager.
 */
using CalteRia;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class InputActionReadWriter : BaseInputActionReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.InputAction";
		}
		public override int VERSION => -32437913;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			// Created here because BaseInputActionReadWriter never allocates;
			// HeldInputActionReadWriter creates its own subtype first, so this line does nothing
			// for it.
			if(obj == null) obj = new Paris.System.Input.InputAction();
			
			base.Read(reader, ref obj);
			
			Paris.System.Input.InputAction objWeKnow = (Paris.System.Input.InputAction)obj;
			{
				// A count of zero or less reads no entries. Entries are appended to JsonInputs,
				// which must already exist.
				var count = reader.ReadInt32();
				for(int i = 0; i < count; i++) {
					var itemInstance = (InputData)BinaryContentManager.Singleton.Read(reader);
					objWeKnow.JsonInputs.Add(itemInstance);
				}
			}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.InputAction objWeKnow = (Paris.System.Input.InputAction)obj;
			writer.Write(objWeKnow.JsonInputs.Count);
			for(int i0 = 0; i0 < objWeKnow.JsonInputs.Count; i0++) {
				BinaryContentManager.Singleton.Save(writer, objWeKnow.JsonInputs[i0]);
			}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.InputAction objWeKnow = (Paris.System.Input.InputAction)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(InputActionReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
