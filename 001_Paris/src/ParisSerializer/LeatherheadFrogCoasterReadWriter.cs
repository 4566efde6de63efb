/*
 * Copies a Paris.Game.Actor.LeatherheadFrogCoaster to and from a binary stream after
 * Actor2dReadWriter has handled the inherited fields. ThrowHeightOffset is the only instance-scope
 * field. The class block holds a counted list of drop objects, animation IDs through
 * BinaryContentManager, three Vector3s and a Range. Composite values are broken into their float
 * parts on write and rebuilt in the same order on read.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class LeatherheadFrogCoasterReadWriter : Actor2dReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.LeatherheadFrogCoaster"; }
	public override int VERSION => 277910620;

	public override void Read(BinaryReader reader, ref object obj)
	{
		if (obj == null)
		{
			// A null obj gets a new LeatherheadFrogCoaster before the base class reads into it.
			obj = new Paris.Game.Actor.LeatherheadFrogCoaster();
		}
		base.Read(reader, ref obj);
		Paris.Game.Actor.LeatherheadFrogCoaster target = (Paris.Game.Actor.LeatherheadFrogCoaster)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			target.ThrowHeightOffset = reader.ReadInt32();
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			{
				// The Drops list is stored as an int32 count followed by that many entries. For
				// example, Write with two drops emits 2 and then two saved entries, and this loop
				// reads exactly two. A count of 0 reads nothing further.
				int __len = reader.ReadInt32();
				for (int i = 0; i < __len; i++)
				{
					// Each entry comes back through BinaryContentManager and is cast to
					// LeatherheadFrogCoasterDrop, then appended to target.Drops in stream order,
					// the same index order Write used.
					Paris.Game.Actor.LeatherheadFrogCoasterDrop item = (Paris.Game.Actor.LeatherheadFrogCoasterDrop)CalteRia.BinaryContentManager.Singleton.Read(reader);
					target.Drops.Add(item);
				}
			}
			target.IdleAnim = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.MoveAcceleration = reader.ReadSingle();
			target.MoveMaxSpeed = reader.ReadSingle();
			target.MoveStartSpeed = reader.ReadSingle();
			target.PostThrowAnim = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.PreThrowAnim = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			// Vector3 values are stored as three floats, X, Y then Z, and rebuilt here.
			// ThrowMaxSpeed and ThrowSpeed below follow the same pattern.
			float ThrowAccelerationX = reader.ReadSingle();
			float ThrowAccelerationY = reader.ReadSingle();
			float ThrowAccelerationZ = reader.ReadSingle();
			target.ThrowAcceleration = new Microsoft.Xna.Framework.Vector3(ThrowAccelerationX, ThrowAccelerationY, ThrowAccelerationZ);
			target.ThrowAnim = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			float ThrowMaxSpeedX = reader.ReadSingle();
			float ThrowMaxSpeedY = reader.ReadSingle();
			float ThrowMaxSpeedZ = reader.ReadSingle();
			target.ThrowMaxSpeed = new Microsoft.Xna.Framework.Vector3(ThrowMaxSpeedX, ThrowMaxSpeedY, ThrowMaxSpeedZ);
			float ThrowSpeedX = reader.ReadSingle();
			float ThrowSpeedY = reader.ReadSingle();
			float ThrowSpeedZ = reader.ReadSingle();
			target.ThrowSpeed = new Microsoft.Xna.Framework.Vector3(ThrowSpeedX, ThrowSpeedY, ThrowSpeedZ);
			// WaitDuration is stored as Min then Max and rebuilt as a Range.
			float __WaitDuration_Min = reader.ReadSingle();
			float __WaitDuration_Max = reader.ReadSingle();
			target.WaitDuration = new CalteRia.Types.Range(__WaitDuration_Min, __WaitDuration_Max);
		}
	}

	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.LeatherheadFrogCoaster target = (Paris.Game.Actor.LeatherheadFrogCoaster)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			writer.Write(target.ThrowHeightOffset);
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			// The count is written before the entries so Read knows how many Read calls to make.
			writer.Write(target.Drops.Count);
			for (int i = 0; i < target.Drops.Count; i++)
			{
				CalteRia.BinaryContentManager.Singleton.Save(writer, target.Drops[i], null);
			}
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.IdleAnim, null);
			writer.Write(target.MoveAcceleration);
			writer.Write(target.MoveMaxSpeed);
			writer.Write(target.MoveStartSpeed);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.PostThrowAnim, null);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.PreThrowAnim, null);
			writer.Write(target.ThrowAcceleration.X);
			writer.Write(target.ThrowAcceleration.Y);
			writer.Write(target.ThrowAcceleration.Z);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.ThrowAnim, null);
			writer.Write(target.ThrowMaxSpeed.X);
			writer.Write(target.ThrowMaxSpeed.Y);
			writer.Write(target.ThrowMaxSpeed.Z);
			writer.Write(target.ThrowSpeed.X);
			writer.Write(target.ThrowSpeed.Y);
			writer.Write(target.ThrowSpeed.Z);
			writer.Write(target.WaitDuration.Min);
			writer.Write(target.WaitDuration.Max);
		}
	}

	public override List<string> GetDependencies(object obj)
	{
		// Returns the base dependencies plus this writer's assembly-qualified name.
		Paris.Game.Actor.LeatherheadFrogCoaster target = (Paris.Game.Actor.LeatherheadFrogCoaster)obj;
		List<string> dependencies = base.GetDependencies(obj);
		dependencies.Add(typeof(LeatherheadFrogCoasterReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
