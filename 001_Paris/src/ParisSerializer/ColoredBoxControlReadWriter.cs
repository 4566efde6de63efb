/*
 * Converts a ColoredBoxControl to and from a binary stream. The menu-object base fields come
 * first, then a colour and a rectangle, and these two are present only when the scope is All or
 * Instance. CursorControlReadWriter derives from this class, so its stream starts with this
 * layout.
 */
using System.Collections.Generic;
using System.IO;
using Paris;
using CalteRia;
using CalteRia.Menu;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
	public class ColoredBoxControlReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(ColoredBoxControl).FullName;
		}

		public override int VERSION
		{
			get { return 497439635; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// The control is created only when none is passed in. A derived read-writer can supply
			// its own instance, which this method then fills.
			if (obj == null) obj = new ColoredBoxControl();

			base.Read(reader, ref obj);

			ColoredBoxControl o = (ColoredBoxControl)obj;

			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
// The colour is four bytes in R, G, B, A order. With the 16-byte rectangle after it, this class
// adds 20 bytes to the base data.
byte Color_R = reader.ReadByte();
byte Color_G = reader.ReadByte();
byte Color_B = reader.ReadByte();
byte Color_A = reader.ReadByte();
			o.Color = new Microsoft.Xna.Framework.Color(Color_R, Color_G, Color_B, Color_A);

			// Dimensions is read as X, Y, Width, Height, the same order Write uses.
			int Dimensions_X = reader.ReadInt32();
			int Dimensions_Y = reader.ReadInt32();
			int Dimensions_Width = reader.ReadInt32();
			int Dimensions_Height = reader.ReadInt32();
			o.Dimensions = new Microsoft.Xna.Framework.Rectangle(Dimensions_X, Dimensions_Y, Dimensions_Width, Dimensions_Height);

			}
		}

		/// <summary>
		/// Writes the base data and then, for All or Instance scope, the colour channels followed
		/// by the rectangle. This mirrors Read.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			ColoredBoxControl o = (ColoredBoxControl) obj;

			if ( ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				writer.Write(o.Color.R);
				writer.Write(o.Color.G);
				writer.Write(o.Color.B);
				writer.Write(o.Color.A);
				writer.Write(o.Dimensions.X);
				writer.Write(o.Dimensions.Y);
				writer.Write(o.Dimensions.Width);
				writer.Write(o.Dimensions.Height);
			}
		}

		/// <summary>
		/// Appends this read-writer's assembly-qualified name to the base dependencies.
		/// </summary>
		public override List<string> GetDependencies(object obj)
		{
			ColoredBoxControl o = (ColoredBoxControl)obj;

			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(ColoredBoxControlReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
