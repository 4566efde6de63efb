/*
 * Converts a CursorControl to and from a binary stream by extending the coloured-box read-writer.
 * The base calls handle the menu-object fields, then the colour and dimensions, and only after
 * that the blink times and offset. Cursor fields are skipped unless the scope is All or Instance.
 */
using System.Collections.Generic;
using System.IO;
using Paris;
using CalteRia;
using CalteRia.Menu;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
	public class CursorControlReadWriter : ColoredBoxControlReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(CursorControl).FullName;
		}

		public override int VERSION
		{
			get { return 942404790; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// Creating a CursorControl before calling the base stops the base from creating a
			// plain ColoredBoxControl, which would fail the cast below.
			if (obj == null) obj = new CursorControl();

			base.Read(reader, ref obj);

			CursorControl o = (CursorControl)obj;

			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				// Off time comes before on time, as in Write. Together with the offset, these
				// fields add 16 bytes after the coloured box's 20.
				o.BlinkTimeOff = (float)(reader.ReadSingle());

				o.BlinkTimeOn = (float)(reader.ReadSingle());

				float Offset_X = reader.ReadSingle();
				float Offset_Y = reader.ReadSingle();
				o.Offset = new Microsoft.Xna.Framework.Vector2(Offset_X, Offset_Y);

			}
		}

		/// <summary>
		/// The base writes the colour and dimensions first, and the cursor fields follow in Read's
		/// order.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			CursorControl o = (CursorControl) obj;

			if ( ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				writer.Write(o.BlinkTimeOff);
				writer.Write(o.BlinkTimeOn);
				writer.Write(o.Offset.X);
				writer.Write(o.Offset.Y);
			}
		}

		/// <summary>
		/// This list also holds what ColoredBoxControlReadWriter adds, followed by this class's
		/// name.
		/// </summary>
		public override List<string> GetDependencies(object obj)
		{
			CursorControl o = (CursorControl)obj;

			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(CursorControlReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
