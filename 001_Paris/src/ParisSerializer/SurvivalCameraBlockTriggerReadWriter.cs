/*
 * Extends the camera block trigger format with one float, CameraBounceFactor. It is written after
 * everything CameraBlockTriggerReadWriter writes, and only when the scope is Instance or All. With
 * scope All the float therefore comes after the ClassZone rectangle, not right after the base's
 * instance block.
 */
using CalteRia;
using Paris.Game.Triggers;
using System.Collections.Generic;
using System.IO;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class SurvivalCameraBlockTriggerReadWriter : CameraBlockTriggerReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.Game.Triggers.SurvivalCameraBlockTrigger";
		}
		public override int VERSION => -184532271;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			// Creating the survival trigger before base.Read stops CameraBlockTriggerReadWriter
			// from creating a plain CameraBlockTrigger, which the cast below would reject.
			if(obj == null) obj = new Paris.Game.Triggers.SurvivalCameraBlockTrigger();
			
			base.Read(reader, ref obj);
			
			Paris.Game.Triggers.SurvivalCameraBlockTrigger objWeKnow = (Paris.Game.Triggers.SurvivalCameraBlockTrigger)obj;
			
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				objWeKnow.CameraBounceFactor = reader.ReadSingle();
			}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.Game.Triggers.SurvivalCameraBlockTrigger objWeKnow = (Paris.Game.Triggers.SurvivalCameraBlockTrigger)obj;
			
			// This check must match the one in Read, or the 4-byte float is written but never
			// read, or read when it was never written.
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				writer.Write(objWeKnow.CameraBounceFactor);
			}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Triggers.SurvivalCameraBlockTrigger objWeKnow = (Paris.Game.Triggers.SurvivalCameraBlockTrigger)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(SurvivalCameraBlockTriggerReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
