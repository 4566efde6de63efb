/*
 * Adds two floats, InitialDelay then RepeatDelay, after everything InputActionReadWriter and its
 * bases write.
 */
using CalteRia;
using Paris.System.Input;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class HeldInputActionReadWriter : InputActionReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.HeldInputAction";
		}
		public override int VERSION => -1444254473;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			// Creating a HeldInputAction before base.Read stops InputActionReadWriter from
			// creating a plain InputAction, which the cast below could not convert.
			if(obj == null) obj = new Paris.System.Input.HeldInputAction();
			
			base.Read(reader, ref obj);
			
			Paris.System.Input.HeldInputAction objWeKnow = (Paris.System.Input.HeldInputAction)obj;
			objWeKnow.InitialDelay = reader.ReadSingle();
			objWeKnow.RepeatDelay = reader.ReadSingle();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.HeldInputAction objWeKnow = (Paris.System.Input.HeldInputAction)obj;
			// Each float is 4 bytes, so this class adds 8 bytes after the base data.
			writer.Write(objWeKnow.InitialDelay);
			writer.Write(objWeKnow.RepeatDelay);
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.HeldInputAction objWeKnow = (Paris.System.Input.HeldInputAction)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(HeldInputActionReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
