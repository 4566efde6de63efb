/*
 * Stores an Impulse as two floats, Deceleration then Speed, after whatever BinaryReadWriter
 * writes. Read creates the Impulse when obj is null and must consume the floats in this same
 * order.
 */
using CalteRia.Game.Data;
using CalteRia;

namespace ParisSerializer
{
	public class ImpulseReadWriter : BinaryReadWriter
	{
		public override string LinkedClass() { return typeof(Impulse).FullName; }
		public override int VERSION { get { return 1572653048; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new Impulse();
			base.Read(reader, ref obj);
			Impulse impulse = obj as Impulse;
			// Both values are four-byte floats, so swapping these two reads would silently
			// exchange them.
			impulse.Deceleration = reader.ReadSingle();
			impulse.Speed = reader.ReadSingle();
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			Impulse impulse = obj as Impulse;
			writer.Write(impulse.Deceleration);
			writer.Write(impulse.Speed);
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			Impulse impulse = obj as Impulse;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(ImpulseReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
