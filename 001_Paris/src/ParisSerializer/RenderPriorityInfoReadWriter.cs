/*
 * Writes a RenderPriorityInfo as Description, IsBackground and Name after the BinaryReadWriter
 * part, and reads them back in that order. Both strings go through the null-to-"" substitution, so
 * a missing description or name loads as empty. RenderPriorityListReadWriter stores its items
 * through BinaryContentManager as RenderPriorityInfo objects.
 */
using CalteRia.Data;
using CalteRia;

namespace ParisSerializer
{
	public class RenderPriorityInfoReadWriter : BinaryReadWriter
	{
		public override string LinkedClass() { return typeof(RenderPriorityInfo).FullName; }
		public override int VERSION { get { return 741059865; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new RenderPriorityInfo();
			base.Read(reader, ref obj);
			RenderPriorityInfo render_priority_info = obj as RenderPriorityInfo;
			// The bool between the two strings is a single byte. Its place must match Write, or
			// Name would be read from the wrong offset.
			render_priority_info.Description = reader.ReadString();
			render_priority_info.IsBackground = reader.ReadBoolean();
			render_priority_info.Name = reader.ReadString();
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			RenderPriorityInfo render_priority_info = obj as RenderPriorityInfo;
			writer.Write(render_priority_info.Description == null ? "" : render_priority_info.Description);
			writer.Write(render_priority_info.IsBackground);
			writer.Write(render_priority_info.Name == null ? "" : render_priority_info.Name);
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			RenderPriorityInfo render_priority_info = obj as RenderPriorityInfo;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(RenderPriorityInfoReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
