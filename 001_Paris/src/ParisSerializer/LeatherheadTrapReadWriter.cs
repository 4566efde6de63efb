/*
 * Copies a Paris.Game.Actor.LeatherheadTrap to and from a binary stream after
 * AnimatedGameObjectReadWriter has handled the inherited fields. The instance block holds
 * StartOpen. The class block holds four animation IDs: closed, closing, open and opening. Each
 * block is present only when SerializingScope is All or its own scope. Read and Write must use the
 * same scope and keep the same order for the stream to line up.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class LeatherheadTrapReadWriter : AnimatedGameObjectReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.LeatherheadTrap"; }
	public override int VERSION => 146314898;

	public override void Read(BinaryReader reader, ref object obj)
	{
		if (obj == null)
		{
			// Creates a LeatherheadTrap when the caller passes null.
			obj = new Paris.Game.Actor.LeatherheadTrap();
		}
		base.Read(reader, ref obj);
		Paris.Game.Actor.LeatherheadTrap target = (Paris.Game.Actor.LeatherheadTrap)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			// A single boolean, present only when the scope is All or Instance.
			target.StartOpen = reader.ReadBoolean();
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			// The four animation IDs are read back through BinaryContentManager in the same order
			// Write saved them: closed, closing, open, opening.
			target.ClosedAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.ClosingAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.OpenAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.OpeningAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
		}
	}

	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.LeatherheadTrap target = (Paris.Game.Actor.LeatherheadTrap)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			writer.Write(target.StartOpen);
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			// Animation IDs go out through BinaryContentManager.Save, not as raw values, matching
			// the Read calls above.
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.ClosedAnimation, null);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.ClosingAnimation, null);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.OpenAnimation, null);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.OpeningAnimation, null);
		}
	}

	public override List<string> GetDependencies(object obj)
	{
		// Returns the base list with this writer's assembly-qualified name added.
		Paris.Game.Actor.LeatherheadTrap target = (Paris.Game.Actor.LeatherheadTrap)obj;
		List<string> dependencies = base.GetDependencies(obj);
		dependencies.Add(typeof(LeatherheadTrapReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
