/*
 * Stores an input action ID as one string, the ID held through CollectionID, after the
 * CollectionID read-writer's own data.
 */
using Paris.System.Input;
using CalteRia.System;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class InputActionIDBaseReadWriter : CollectionIDReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.InputActionIDBase";
		}
		public override int VERSION => 541258669;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			// Does not create obj; InputActionIDReadWriter creates an InputActionID before it
			// reaches this call.
			base.Read(reader, ref obj);
			
			Paris.System.Input.InputActionIDBase objWeKnow = (Paris.System.Input.InputActionIDBase)obj;
			((CollectionID)objWeKnow).ID = reader.ReadString();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.InputActionIDBase objWeKnow = (Paris.System.Input.InputActionIDBase)obj;
			// A null ID is written as "", so it comes back as an empty string.
			writer.Write(((CollectionID)objWeKnow).ID ?? "");
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.InputActionIDBase objWeKnow = (Paris.System.Input.InputActionIDBase)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(InputActionIDBaseReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
