/*
 * Copies a Paris.Game.Actor.Laser to and from a binary stream after StaticHazardReadWriter has
 * handled the inherited fields. There are no instance-scope fields. BeamAngle and BeamRadius are
 * read and written only when SerializingScope is All or Class, as two floats in that order.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class LaserReadWriter : StaticHazardReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.Laser"; }
	public override int VERSION => 590405013;

	public override void Read(BinaryReader reader, ref object obj)
	{
		// A null obj gets a fresh Laser before the base class reads into it.
		if (obj == null)
		{
			obj = new Paris.Game.Actor.Laser();
		}
		base.Read(reader, ref obj);
		Paris.Game.Actor.Laser target = (Paris.Game.Actor.Laser)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			target.BeamAngle = reader.ReadSingle();
			target.BeamRadius = reader.ReadSingle();
		}
	}

	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.Laser target = (Paris.Game.Actor.Laser)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			writer.Write(target.BeamAngle);
			writer.Write(target.BeamRadius);
		}
	}

	/// <summary>
	/// Adds this writer's assembly-qualified type name to the list built by the base class.
	/// </summary>
	public override List<string> GetDependencies(object obj)
	{
		Paris.Game.Actor.Laser target = (Paris.Game.Actor.Laser)obj;
		List<string> dependencies = base.GetDependencies(obj);
		dependencies.Add(typeof(LaserReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
