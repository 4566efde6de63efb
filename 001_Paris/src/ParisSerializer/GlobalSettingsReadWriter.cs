/*
 * Serves as the base reader-writer for settings types. It adds no fields of its own; it only
 * passes through to BinaryReadWriter and appends its own name to the dependency list.
 */
using CalteRia.Data;
using CalteRia;

namespace ParisSerializer
{
	public class GlobalSettingsReadWriter : BinaryReadWriter
	{
		public override string LinkedClass() { return typeof(GlobalSettings).FullName; }
		public override int VERSION { get { return 1313894524; } }

		/// <summary>
		/// Creates no instance when obj is null, so derived readers such as
		/// EngineSettingsReadWriter make the object before calling in.
		/// </summary>
		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			base.Read(reader, ref obj);
			GlobalSettings global_settings = obj as GlobalSettings;
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			GlobalSettings global_settings = obj as GlobalSettings;
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			GlobalSettings global_settings = obj as GlobalSettings;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(GlobalSettingsReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
