/*
 * Copies a Paris.Game.Actor.LavaPit to and from a binary stream after ManholeReadWriter has
 * handled the inherited fields. StartOpen belongs to the instance block. Animation sets, animation
 * IDs, the attack name and a spawn offset belong to the class block. SerializingScope picks which
 * blocks are present, and Read and Write must agree on it and on field order.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class LavaPitReadWriter : ManholeReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.LavaPit"; }
	public override int VERSION => -953970987;

	public override void Read(BinaryReader reader, ref object obj)
	{
		if (obj == null)
		{
			// A null obj is replaced with a new LavaPit before anything is read.
			obj = new Paris.Game.Actor.LavaPit();
		}
		base.Read(reader, ref obj);
		Paris.Game.Actor.LavaPit target = (Paris.Game.Actor.LavaPit)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			// One boolean, present only under the All or Instance scope.
			target.StartOpen = reader.ReadBoolean();
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			target.EmbersOverlayAnimationSet = reader.ReadString();
			// Animation IDs are not raw values here. They are read through the shared
			// BinaryContentManager and cast, which pairs with the Save(writer, value, null) calls
			// in Write.
			target.EmbersOverlayIdleAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.OpenAttackName = reader.ReadString();
			target.OverlayAnimationSet = reader.ReadString();
			target.OverlayIdleAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.OverlayOpeningAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.ProjectileSpawnOffsetZ = reader.ReadSingle();
		}
	}

	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.LavaPit target = (Paris.Game.Actor.LavaPit)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			writer.Write(target.StartOpen);
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			// Null strings are written as empty strings, because BinaryWriter.Write(string) throws
			// on null. After a round trip they come back as "".
			writer.Write((target.EmbersOverlayAnimationSet == null) ? "" : target.EmbersOverlayAnimationSet);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.EmbersOverlayIdleAnimation, null);
			writer.Write((target.OpenAttackName == null) ? "" : target.OpenAttackName);
			writer.Write((target.OverlayAnimationSet == null) ? "" : target.OverlayAnimationSet);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.OverlayIdleAnimation, null);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.OverlayOpeningAnimation, null);
			writer.Write(target.ProjectileSpawnOffsetZ);
		}
	}

	/// <summary>
	/// Returns the base list with this writer's assembly-qualified name added.
	/// </summary>
	public override List<string> GetDependencies(object obj)
	{
		Paris.Game.Actor.LavaPit target = (Paris.Game.Actor.LavaPit)obj;
		List<string> dependencies = base.GetDependencies(obj);
		dependencies.Add(typeof(LavaPitReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
