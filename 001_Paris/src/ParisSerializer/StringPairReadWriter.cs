/*
 * Stores a StringPair as StringA then StringB, each a length-prefixed string, after the
 * BinaryReadWriter part. Read creates the pair when obj is null.
 */
using CalteRia.Game.Data;
using CalteRia;

namespace ParisSerializer
{
	public class StringPairReadWriter : BinaryReadWriter
	{
		public override string LinkedClass() { return typeof(StringPair).FullName; }
		public override int VERSION { get { return -143744630; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new StringPair();
			base.Read(reader, ref obj);
			StringPair string_pair = obj as StringPair;
			// Order matters here: both values are plain strings, so reading B first would swap
			// them without any error.
			string_pair.StringA = reader.ReadString();
			string_pair.StringB = reader.ReadString();
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			StringPair string_pair = obj as StringPair;
			// A null in either string becomes "", so the pair ("x", null) saves and reloads as
			// ("x", "").
			writer.Write(string_pair.StringA == null ? "" : string_pair.StringA);
			writer.Write(string_pair.StringB == null ? "" : string_pair.StringB);
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			StringPair string_pair = obj as StringPair;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(StringPairReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
