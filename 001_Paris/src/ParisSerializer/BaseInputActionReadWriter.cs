/*
 * Reads and writes the action type and name shared by input actions, after whatever the base
 * read-writer handles. Read and Write use one field order: the action type as an Int32, then the
 * name as a string.
 */
using CalteRia;
using Paris.System.Input;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class BaseInputActionReadWriter : BinaryReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.BaseInputAction";
		}
		public override int VERSION => -596921782;
		
		/// <summary>
		/// Never allocates obj, so a derived reader or the caller must create it first, as
		/// InputActionReadWriter does before calling base.Read.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj)
		{
			base.Read(reader, ref obj);
			
			Paris.System.Input.BaseInputAction objWeKnow = (Paris.System.Input.BaseInputAction)obj;
			objWeKnow.ActionType = (ActionType)reader.ReadInt32();
			objWeKnow.Name = reader.ReadString();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.BaseInputAction objWeKnow = (Paris.System.Input.BaseInputAction)obj;
			writer.Write((int)objWeKnow.ActionType);
			// A null name is stored as "", so it reads back as an empty string rather than null.
			writer.Write(objWeKnow.Name ?? "");
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.BaseInputAction objWeKnow = (Paris.System.Input.BaseInputAction)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(BaseInputActionReadWriter).AssemblyQualifiedName);
			dependencies.Add(typeof(Paris.System.Input.ActionType).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
