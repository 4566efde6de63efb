/*
 * Serializes a room exit after the trigger data, but only when ParisObject.SerializingScope is
 * Instance or All; with Class scope nothing beyond the base is read or written. The instance block
 * holds two floats, the exit steps, a stop flag, and two strings for the target entrance and scene
 * path.
 */
using CalteRia;
using Paris.Game.Triggers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using static Paris.Game.Triggers.RoomExit;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class RoomExitReadWriter : TriggerReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.Game.Triggers.RoomExit";
		}
		public override int VERSION => -2032342716;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null) obj = new Paris.Game.Triggers.RoomExit();
			
			base.Read(reader, ref obj);
			
			Paris.Game.Triggers.RoomExit objWeKnow = (Paris.Game.Triggers.RoomExit)obj;
			
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				objWeKnow.DecelerateAutoScroll = reader.ReadSingle();
				objWeKnow.RoomExitDelay = reader.ReadSingle();
				{
					// Steps are stored inline rather than through BinaryContentManager. Each step
					// holds the action as an Int32, then Height, a one-byte KeepPreviousY, Width,
					// X and Y, so it takes 21 bytes; three steps take 4 + 63 = 67 bytes with the
					// count.
					var count = reader.ReadInt32();
					for(int i = 0; i < count; i++) {
						// A new RoomExitStep is built for each entry and appended to
						// RoomExitSteps, which must already exist.
						var itemInstance = new RoomExitStep();
						itemInstance.Action = (RoomExit.ExitAction)reader.ReadInt32();
						itemInstance.Height = reader.ReadInt32();
						itemInstance.KeepPreviousY = reader.ReadBoolean();
						itemInstance.Width = reader.ReadInt32();
						itemInstance.X = reader.ReadInt32();
						itemInstance.Y = reader.ReadInt32();
						objWeKnow.RoomExitSteps.Add(itemInstance);
					}
				}
				objWeKnow.StopAutoScroll = reader.ReadBoolean();
				objWeKnow.TargetEntrance = reader.ReadString();
				objWeKnow.TargetScenePath = reader.ReadString();
			}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.Game.Triggers.RoomExit objWeKnow = (Paris.Game.Triggers.RoomExit)obj;
			
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				writer.Write(objWeKnow.DecelerateAutoScroll);
				writer.Write(objWeKnow.RoomExitDelay);
				writer.Write(objWeKnow.RoomExitSteps.Count);
				for(int i0 = 0; i0 < objWeKnow.RoomExitSteps.Count; i0++) {
					// The field order here must match the reads above exactly, since nothing marks
					// where one step ends and the next begins.
					writer.Write((int)objWeKnow.RoomExitSteps[i0].Action);
					writer.Write(objWeKnow.RoomExitSteps[i0].Height);
					writer.Write(objWeKnow.RoomExitSteps[i0].KeepPreviousY);
					writer.Write(objWeKnow.RoomExitSteps[i0].Width);
					writer.Write(objWeKnow.RoomExitSteps[i0].X);
					writer.Write(objWeKnow.RoomExitSteps[i0].Y);
				}
				writer.Write(objWeKnow.StopAutoScroll);
				// Null target names are written as "", so they read back as empty strings.
				writer.Write(objWeKnow.TargetEntrance ?? "");
				writer.Write(objWeKnow.TargetScenePath ?? "");
			}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Triggers.RoomExit objWeKnow = (Paris.Game.Triggers.RoomExit)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(RoomExitReadWriter).AssemblyQualifiedName);
			// ExitAction is listed because each step stores its Int32 value.
			dependencies.Add(typeof(Paris.Game.Triggers.RoomExit.ExitAction).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
