/*
 * Read-writer for InputActionID that adds no fields of its own, so its stream layout is exactly
 * that of InputActionIDBaseReadWriter. Its Read only ensures an InputActionID exists before the
 * base fills it in.
 */
using Paris.System.Input;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class InputActionIDReadWriter : InputActionIDBaseReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.InputActionID";
		}
		public override int VERSION => -1540972146;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.System.Input.InputActionID();
			
			base.Read(reader, ref obj);
			
			Paris.System.Input.InputActionID objWeKnow = (Paris.System.Input.InputActionID)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.InputActionID objWeKnow = (Paris.System.Input.InputActionID)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.InputActionID objWeKnow = (Paris.System.Input.InputActionID)obj;
			List<string> dependencies = base.GetDependencies(obj);
			// The dependency list still gains this read-writer, even though it writes nothing
			// itself.
			dependencies.Add(typeof(InputActionIDReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
