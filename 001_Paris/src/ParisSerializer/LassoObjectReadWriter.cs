/*
 * Serializes a Paris.Game.Actor.LassoObject with no fields of its own. Read and Write only
 * delegate to AnimatedGameObjectReadWriter, so the stream layout is exactly the base class's.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class LassoObjectReadWriter : AnimatedGameObjectReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.LassoObject"; }
	public override int VERSION => 1226097316;

	public override void Read(BinaryReader reader, ref object obj)
	{
		// Creates a LassoObject when obj is null, so the base Read fills an object of this type.
		if (obj == null)
		{
			obj = new Paris.Game.Actor.LassoObject();
		}
		base.Read(reader, ref obj);
		Paris.Game.Actor.LassoObject target = (Paris.Game.Actor.LassoObject)obj;
	}

	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.LassoObject target = (Paris.Game.Actor.LassoObject)obj;
	}

	/// <summary>
	/// Appends this writer's assembly-qualified name to the base dependencies.
	/// </summary>
	public override List<string> GetDependencies(object obj)
	{
		Paris.Game.Actor.LassoObject target = (Paris.Game.Actor.LassoObject)obj;
		List<string> dependencies = base.GetDependencies(obj);
		dependencies.Add(typeof(LassoObjectReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
