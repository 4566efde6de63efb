/*
 * Converts a GroupControl to and from a binary stream. It adds no fields of its own, so its stream
 * holds only what the MenuObject read-writer reads and writes.
 */
using System.Collections.Generic;
using System.IO;
using Paris;
using CalteRia;
using CalteRia.Menu;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
	public class GroupControlReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(GroupControl).FullName;
		}

		public override int VERSION
		{
			get { return -741678863; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// The control is created when none is passed, and then the base fills all of its data.
			if (obj == null) obj = new GroupControl();

			base.Read(reader, ref obj);

			GroupControl o = (GroupControl)obj;

		}

		/// <summary>
		/// Only the base writes anything, whatever the serializing scope.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			GroupControl o = (GroupControl) obj;
		}

		/// <summary>
		/// Adds this read-writer's name to the base list.
		/// </summary>
		public override List<string> GetDependencies(object obj)
		{
			GroupControl o = (GroupControl)obj;

			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(GroupControlReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
