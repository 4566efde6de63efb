/*
 * Converts a GaugeBar to and from a binary stream. The menu-object base fields come first. Then,
 * for All or Instance scope, the background path, bar colour, bar path and bar region follow, with
 * Read consuming them in the order Write produced them.
 */
using System.Collections.Generic;
using System.IO;
using Paris;
using CalteRia;
using CalteRia.Menu;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
	public class GaugeBarReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(GaugeBar).FullName;
		}

		public override int VERSION
		{
			get { return -739874373; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A GaugeBar is created only when the caller passes none, so a supplied instance is
			// filled in place.
			if (obj == null) obj = new GaugeBar();

			base.Read(reader, ref obj);

			GaugeBar o = (GaugeBar)obj;

			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				// A null path was written as "", so it comes back as an empty string.
				o.BackgroundPath = (string)(reader.ReadString());

// The bar colour is four bytes in R, G, B, A order.
byte BarColor_R = reader.ReadByte();
byte BarColor_G = reader.ReadByte();
byte BarColor_B = reader.ReadByte();
byte BarColor_A = reader.ReadByte();
			o.BarColor = new Microsoft.Xna.Framework.Color(BarColor_R, BarColor_G, BarColor_B, BarColor_A);

			o.BarPath = (string)(reader.ReadString());

			// The region is four Int32 values, X, Y, Width, Height, which is 16 bytes.
			int BarRegion_X = reader.ReadInt32();
			int BarRegion_Y = reader.ReadInt32();
			int BarRegion_Width = reader.ReadInt32();
			int BarRegion_Height = reader.ReadInt32();
			o.BarRegion = new Microsoft.Xna.Framework.Rectangle(BarRegion_X, BarRegion_Y, BarRegion_Width, BarRegion_Height);

			}
		}

		/// <summary>
		/// Writes the base data, then the gauge fields for All or Instance scope, in Read's order.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			GaugeBar o = (GaugeBar) obj;

			if ( ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				// Null paths become "" because BinaryWriter.Write(string) throws on null.
				writer.Write(o.BackgroundPath == null ? "" : o.BackgroundPath);
				writer.Write(o.BarColor.R);
				writer.Write(o.BarColor.G);
				writer.Write(o.BarColor.B);
				writer.Write(o.BarColor.A);
				writer.Write(o.BarPath == null ? "" : o.BarPath);
				writer.Write(o.BarRegion.X);
				writer.Write(o.BarRegion.Y);
				writer.Write(o.BarRegion.Width);
				writer.Write(o.BarRegion.Height);
			}
		}

		public override List<string> GetDependencies(object obj)
		{
			GaugeBar o = (GaugeBar)obj;

			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(GaugeBarReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
