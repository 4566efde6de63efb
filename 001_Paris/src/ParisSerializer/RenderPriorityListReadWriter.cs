/*
 * Stores a RenderPriorityList as an Int32 item count followed by each item, saved through
 * BinaryContentManager.Singleton, which serializes the nested RenderPriorityInfo objects. Read
 * reads the count and then that many items, appending them to Items.
 */
using CalteRia.Data;
using CalteRia;

namespace ParisSerializer
{
	public class RenderPriorityListReadWriter : BinaryReadWriter
	{
		public override string LinkedClass() { return typeof(RenderPriorityList).FullName; }
		public override int VERSION { get { return 532209237; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new RenderPriorityList();
			base.Read(reader, ref obj);
			RenderPriorityList render_priority_list = obj as RenderPriorityList;
			int count1 = reader.ReadInt32();
			for (int i = 0; i < count1; i++)
			{
				// An item of some other type comes back null from the as cast and is still added
				// to the list.
				var v_65 = CalteRia.BinaryContentManager.Singleton.Read(reader) as CalteRia.Data.RenderPriorityInfo;
				render_priority_list.Items.Add(v_65);
			}
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			RenderPriorityList render_priority_list = obj as RenderPriorityList;
			// The count is written before the loop so Read knows how many nested items follow. An
			// empty list writes just 0.
			writer.Write(render_priority_list.Items.Count);
			for(int i = 0; i < render_priority_list.Items.Count; i++)
			{
				CalteRia.BinaryContentManager.Singleton.Save(writer, render_priority_list.Items[i]);
			}
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			RenderPriorityList render_priority_list = obj as RenderPriorityList;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(RenderPriorityListReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
