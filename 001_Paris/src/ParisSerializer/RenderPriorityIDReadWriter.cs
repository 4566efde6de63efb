/*
 * Saves a RenderPriorityID as the CollectionIDReadWriter part followed by its ID string. Read
 * builds the object if none is given, fills the base part, then reads the ID.
 */
using CalteRia.Data;
using CalteRia.System;
using CalteRia;

namespace ParisSerializer
{
	public class RenderPriorityIDReadWriter : CollectionIDReadWriter
	{
		public override string LinkedClass() { return typeof(RenderPriorityID).FullName; }
		public override int VERSION { get { return 541258669; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new RenderPriorityID();
			base.Read(reader, ref obj);
			RenderPriorityID render_priority_i_d = obj as RenderPriorityID;
			// A null ID saved by Write comes back as "", not null.
			render_priority_i_d.ID = reader.ReadString();
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			RenderPriorityID render_priority_i_d = obj as RenderPriorityID;
			writer.Write(render_priority_i_d.ID == null ? "" : render_priority_i_d.ID);
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			RenderPriorityID render_priority_i_d = obj as RenderPriorityID;
			// This type's own name is appended after whatever the base list already holds.
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(RenderPriorityIDReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
