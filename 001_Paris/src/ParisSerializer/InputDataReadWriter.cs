/*
 * Stores one input binding as thirteen fixed-size values in a set order: combo group, deadzone,
 * default axes and buttons for the left and right Joycon, full zone, input id, X and Y position,
 * size, source and the A/B swap flag. Enums go out as Int32, so seven Int32 values, five floats
 * and one Boolean add 4*7 + 4*5 + 1 = 49 bytes after the base data. Read and Write list the fields
 * in the same order, and moving a line in one without the other shifts every later value.
 */
using CalteRia;
using Paris.System.Input;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Input.InputData;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class InputDataReadWriter : BinaryReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.System.Input.InputData";
		}
		public override int VERSION => 709244866;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.System.Input.InputData();
			
			base.Read(reader, ref obj);
			
			Paris.System.Input.InputData objWeKnow = (Paris.System.Input.InputData)obj;
			// Enum values are cast from the raw Int32 without range checks, so an unknown number
			// becomes an undefined enum value rather than an error.
			objWeKnow.ComboGroupIndex = (ComboGroup)reader.ReadInt32();
			objWeKnow.Deadzone = reader.ReadSingle();
			objWeKnow.DefaultAxisLeftJoycon = (GamepadAxis)reader.ReadInt32();
			objWeKnow.DefaultAxisRightJoycon = (GamepadAxis)reader.ReadInt32();
			objWeKnow.DefaultButtonLeftJoycon = (GamepadButton)reader.ReadInt32();
			objWeKnow.DefaultButtonRightJoycon = (GamepadButton)reader.ReadInt32();
			objWeKnow.FullZone = reader.ReadSingle();
			objWeKnow.InputID = reader.ReadInt32();
			objWeKnow.PositionX = reader.ReadSingle();
			objWeKnow.PositionY = reader.ReadSingle();
			objWeKnow.Size1080 = reader.ReadSingle();
			objWeKnow.Source = (InputSource)reader.ReadInt32();
			objWeKnow.SwapAandB = reader.ReadBoolean();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.System.Input.InputData objWeKnow = (Paris.System.Input.InputData)obj;
			writer.Write((int)objWeKnow.ComboGroupIndex);
			writer.Write(objWeKnow.Deadzone);
			writer.Write((int)objWeKnow.DefaultAxisLeftJoycon);
			writer.Write((int)objWeKnow.DefaultAxisRightJoycon);
			writer.Write((int)objWeKnow.DefaultButtonLeftJoycon);
			writer.Write((int)objWeKnow.DefaultButtonRightJoycon);
			writer.Write(objWeKnow.FullZone);
			writer.Write(objWeKnow.InputID);
			writer.Write(objWeKnow.PositionX);
			writer.Write(objWeKnow.PositionY);
			writer.Write(objWeKnow.Size1080);
			writer.Write((int)objWeKnow.Source);
			writer.Write(objWeKnow.SwapAandB);
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.System.Input.InputData objWeKnow = (Paris.System.Input.InputData)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(InputDataReadWriter).AssemblyQualifiedName);
			// Each enum type cast in Read and Write is added so the dependency list names the
			// types whose numeric values this format stores.
			dependencies.Add(typeof(Paris.System.Input.InputData.ComboGroup).AssemblyQualifiedName);
			dependencies.Add(typeof(Paris.System.Input.InputData.GamepadAxis).AssemblyQualifiedName);
			dependencies.Add(typeof(Paris.System.Input.InputData.GamepadButton).AssemblyQualifiedName);
			dependencies.Add(typeof(Paris.System.Input.InputSource).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
