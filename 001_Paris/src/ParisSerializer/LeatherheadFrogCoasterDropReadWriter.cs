/*
 * Copies a Paris.Game.Actor.LeatherheadFrogCoasterDrop directly on CalteRia.BinaryReadWriter.
 * There are no scope checks, so HealthRatioRequirement (float), LoopCountRequirement (int) and
 * Path (string) are always read and written, in that order, whatever SerializingScope is.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class LeatherheadFrogCoasterDropReadWriter : CalteRia.BinaryReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.LeatherheadFrogCoasterDrop"; }
	public override int VERSION => -735597692;

	public override void Read(BinaryReader reader, ref object obj)
	{
		if (obj == null)
		{
			// A fresh LeatherheadFrogCoasterDrop is created when no object is supplied.
			obj = new Paris.Game.Actor.LeatherheadFrogCoasterDrop();
		}
		base.Read(reader, ref obj);
		Paris.Game.Actor.LeatherheadFrogCoasterDrop target = (Paris.Game.Actor.LeatherheadFrogCoasterDrop)obj;
		target.HealthRatioRequirement = reader.ReadSingle();
		target.LoopCountRequirement = reader.ReadInt32();
		target.Path = reader.ReadString();
	}

	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.LeatherheadFrogCoasterDrop target = (Paris.Game.Actor.LeatherheadFrogCoasterDrop)obj;
		writer.Write(target.HealthRatioRequirement);
		writer.Write(target.LoopCountRequirement);
		// A null Path is written as an empty string, since BinaryWriter.Write(string) rejects
		// null.
		writer.Write((target.Path == null) ? "" : target.Path);
	}

	public override List<string> GetDependencies(object obj)
	{
		Paris.Game.Actor.LeatherheadFrogCoasterDrop target = (Paris.Game.Actor.LeatherheadFrogCoasterDrop)obj;
		List<string> dependencies = base.GetDependencies(obj);
		// Extends the base dependency list with this writer's type name.
		dependencies.Add(typeof(LeatherheadFrogCoasterDropReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
