/*
 * Adds no data of its own to the stream. Read and Write only defer to CutsceneActionReadWriter,
 * and Read creates the object when it gets null. GetDependencies still appends this
 * reader-writer's name, so the type is reported even though it contributes no fields.
 */
using CalteRia.Cutscenes;

namespace ParisSerializer
{
	public class WaitForContextLoadActionReadWriter : CutsceneActionReadWriter
	{
		public override string LinkedClass() { return typeof(WaitForContextLoadAction).FullName; }
		public override int VERSION { get { return 1245471021; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			// Creating the instance here lets the base reader fill a WaitForContextLoadAction
			// rather than a bare base object.
			if (obj == null) obj = new WaitForContextLoadAction();
			base.Read(reader, ref obj);
			WaitForContextLoadAction wait_for_context_load_action = obj as WaitForContextLoadAction;
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			WaitForContextLoadAction wait_for_context_load_action = obj as WaitForContextLoadAction;
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			WaitForContextLoadAction wait_for_context_load_action = obj as WaitForContextLoadAction;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(WaitForContextLoadActionReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
