/*
 * Serializes a camera block trigger after its GameObject2d base data, in two blocks chosen by
 * ParisObject.SerializingScope: Instance or All adds the per-instance block, and Class or All adds
 * the class zone. Read and Write run the same checks in the same order. The scope must match when
 * a stream is read and when it was written, or every later field is misread. With scope All the
 * instance block comes first and the four ClassZone ints last; with Class scope only those four
 * ints follow the base data.
 */
using CalteRia;
using Paris.Game.Triggers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using static Paris.System.Helper.PathManager;

namespace ParisSerializer
{
	public class CameraBlockTriggerReadWriter : GameObject2dReadWriter
	{
		
		public override string LinkedClass()
		{
			return "Paris.Game.Triggers.CameraBlockTrigger";
		}
		public override int VERSION => 1232178143;
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			// Creating the trigger before base.Read gives the base reader an existing object to
			// fill; SurvivalCameraBlockTriggerReadWriter creates its own subtype first, so this
			// line does nothing for it.
			if(obj == null) obj = new Paris.Game.Triggers.CameraBlockTrigger();
			
			base.Read(reader, ref obj);
			
			Paris.Game.Triggers.CameraBlockTrigger objWeKnow = (Paris.Game.Triggers.CameraBlockTrigger)obj;
			
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				// The handle is stored as its Guid's string form, which new Guid parses back to
				// the same id.
				objWeKnow.CameoToFreeHandle = new CalteRia.GameObject.GameObjectHandle(new Guid(reader.ReadString()));
				objWeKnow.DelayStart = reader.ReadSingle();
				{
					// Count-prefixed list: each item is read through BinaryContentManager and
					// appended, so a count of zero or less adds nothing, and EndOfBlockActivation
					// must already exist because it is only added to.
					var count = reader.ReadInt32();
					for(int i = 0; i < count; i++) {
						var itemInstance = (EndBlockInfo)BinaryContentManager.Singleton.Read(reader);
						objWeKnow.EndOfBlockActivation.Add(itemInstance);
					}
				}
				objWeKnow.HasSurvivalBoss = reader.ReadBoolean();
				// InstanceZone is four Int32 values in X, Y, Width, Height order, matching Write.
				var rectX = reader.ReadInt32();
				var rectY = reader.ReadInt32();
				var rectWidth = reader.ReadInt32();
				var rectHeight = reader.ReadInt32();
				objWeKnow.InstanceZone = new Rectangle(rectX, rectY, rectWidth, rectHeight);
				objWeKnow.IsManagedManually = reader.ReadBoolean();
				objWeKnow.NeverUnlockCamera = reader.ReadBoolean();
				// The enum travels as its Int32 value, and the cast does not check it against the
				// defined members.
				objWeKnow.TriggerPoint = (Paris.Game.Triggers.CameraBlockTrigger.TriggeredAt)reader.ReadInt32();
				objWeKnow.WanderScreenOffsetPositionBottom = reader.ReadSingle();
				objWeKnow.WanderScreenOffsetPositionMiddle = reader.ReadSingle();
				objWeKnow.WanderScreenOffsetPositionTop = reader.ReadSingle();
				{
					var count = reader.ReadInt32();
					for(int i = 0; i < count; i++) {
						var itemInstance = (WaveInfo)BinaryContentManager.Singleton.Read(reader);
						objWeKnow.Waves.Add(itemInstance);
					}
				}
			}
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				var classRectX = reader.ReadInt32();
				var classRectY = reader.ReadInt32();
				var classRectWidth = reader.ReadInt32();
				var classRectHeight = reader.ReadInt32();
				objWeKnow.ClassZone = new Rectangle(classRectX, classRectY, classRectWidth, classRectHeight);
			}
		}
		
		/// <summary>
		/// Write neither allocates nor null-checks: obj must be a CameraBlockTrigger whose two
		/// lists exist, since their Count is written.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			
			Paris.Game.Triggers.CameraBlockTrigger objWeKnow = (Paris.Game.Triggers.CameraBlockTrigger)obj;
			
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				writer.Write(objWeKnow.CameoToFreeHandle.Id.ToString());
				writer.Write(objWeKnow.DelayStart);
				// The count goes before the items so Read knows how many BinaryContentManager
				// reads to make.
				writer.Write(objWeKnow.EndOfBlockActivation.Count);
				for(int i0 = 0; i0 < objWeKnow.EndOfBlockActivation.Count; i0++) {
					BinaryContentManager.Singleton.Save(writer, objWeKnow.EndOfBlockActivation[i0]);
				}
				writer.Write(objWeKnow.HasSurvivalBoss);
				writer.Write(objWeKnow.InstanceZone.X);
				writer.Write(objWeKnow.InstanceZone.Y);
				writer.Write(objWeKnow.InstanceZone.Width);
				writer.Write(objWeKnow.InstanceZone.Height);
				writer.Write(objWeKnow.IsManagedManually);
				writer.Write(objWeKnow.NeverUnlockCamera);
				writer.Write((int)objWeKnow.TriggerPoint);
				writer.Write(objWeKnow.WanderScreenOffsetPositionBottom);
				writer.Write(objWeKnow.WanderScreenOffsetPositionMiddle);
				writer.Write(objWeKnow.WanderScreenOffsetPositionTop);
				writer.Write(objWeKnow.Waves.Count);
				for(int i0 = 0; i0 < objWeKnow.Waves.Count; i0++) {
					BinaryContentManager.Singleton.Save(writer, objWeKnow.Waves[i0]);
				}
			}
			if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
			{
				writer.Write(objWeKnow.ClassZone.X);
				writer.Write(objWeKnow.ClassZone.Y);
				writer.Write(objWeKnow.ClassZone.Width);
				writer.Write(objWeKnow.ClassZone.Height);
			}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Triggers.CameraBlockTrigger objWeKnow = (Paris.Game.Triggers.CameraBlockTrigger)obj;
			List<string> dependencies = base.GetDependencies(obj);
			// Adds this read-writer, and the TriggeredAt enum whose Int32 values the format
			// stores, to the base's dependency list.
			dependencies.Add(typeof(CameraBlockTriggerReadWriter).AssemblyQualifiedName);
			dependencies.Add(typeof(Paris.Game.Triggers.CameraBlockTrigger.TriggeredAt).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
