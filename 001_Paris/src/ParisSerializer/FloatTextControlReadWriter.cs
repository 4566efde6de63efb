/*
 * Converts a FloatTextControl to and from a binary stream. The menu-object base data comes first.
 * Then, for All or Instance scope only, the text case, colours, offsets, format settings, scale,
 * alignment and font follow in one shared order. Read and Write must keep that order identical,
 * since the stream has no field markers. GetDependencies lists the two enums whose Int32 values
 * the stream contains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Paris;
using CalteRia;
using CalteRia.Graphics.Font;
using static CalteRia.Graphics.Renderer;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;

namespace ParisSerializer
{
	public class FloatTextControlReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(FloatTextControl).FullName;
		}

		public override int VERSION
		{
			get { return 1370853526; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A new control is made only when none is passed in, so a derived read-writer's
			// instance is filled instead of replaced.
			if (obj == null) obj = new FloatTextControl();

			base.Read(reader, ref obj);

			FloatTextControl o = (FloatTextControl)obj;

			// These fields exist only for these two scopes, and Write uses the same test.
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				// The text case is stored as an Int32 and cast back directly, so renumbering the
				// enum changes how old data is read.
				o.Case = (CalteRia.Menu.TextCase)(int)(reader.ReadInt32());

// Each colour is four bytes in R, G, B, A order. The three colours here take 12 bytes.
byte DropShadowColor_R = reader.ReadByte();
byte DropShadowColor_G = reader.ReadByte();
byte DropShadowColor_B = reader.ReadByte();
byte DropShadowColor_A = reader.ReadByte();
			o.DropShadowColor = new Microsoft.Xna.Framework.Color(DropShadowColor_R, DropShadowColor_G, DropShadowColor_B, DropShadowColor_A);

			float DropShadowOffset_X = reader.ReadSingle();
			float DropShadowOffset_Y = reader.ReadSingle();
			o.DropShadowOffset = new Microsoft.Xna.Framework.Vector2(DropShadowOffset_X, DropShadowOffset_Y);

			// FormatLocID is rebuilt from the ID string that Write stored.
			o.FormatLocID = new LocID(reader.ReadString());

			// A null FormatString was written as "", so it comes back as an empty string.
			o.FormatString = (string)(reader.ReadString());

byte OutlineColor_R = reader.ReadByte();
byte OutlineColor_G = reader.ReadByte();
byte OutlineColor_B = reader.ReadByte();
byte OutlineColor_A = reader.ReadByte();
			o.OutlineColor = new Microsoft.Xna.Framework.Color(OutlineColor_R, OutlineColor_G, OutlineColor_B, OutlineColor_A);

			o.Scale = (float)(reader.ReadSingle());

			// Alignment is an Int32 cast back to the enum, placed between Scale and TextColor as
			// in Write.
			o.TextAlignement = (CalteRia.Graphics.Renderer.Alignment)(int)(reader.ReadInt32());

byte TextColor_R = reader.ReadByte();
byte TextColor_G = reader.ReadByte();
byte TextColor_B = reader.ReadByte();
byte TextColor_A = reader.ReadByte();
			o.TextColor = new Microsoft.Xna.Framework.Color(TextColor_R, TextColor_G, TextColor_B, TextColor_A);

			// The font is read through the shared content manager, in the position Save used.
			o.TextFont = (FontID)BinaryContentManager.Singleton.Read(reader);
			float TextOffset_X = reader.ReadSingle();
			float TextOffset_Y = reader.ReadSingle();
			o.TextOffset = new Microsoft.Xna.Framework.Vector2(TextOffset_X, TextOffset_Y);

			}
		}

		/// <summary>
		/// Writes the base data, then the float-text fields in Read's order for All or Instance
		/// scope only.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			FloatTextControl o = (FloatTextControl) obj;

			if ( ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				writer.Write((int)o.Case);
				writer.Write(o.DropShadowColor.R);
				writer.Write(o.DropShadowColor.G);
				writer.Write(o.DropShadowColor.B);
				writer.Write(o.DropShadowColor.A);
				writer.Write(o.DropShadowOffset.X);
				writer.Write(o.DropShadowOffset.Y);
				// Only the ID string of FormatLocID's CollectionID conversion is written.
				writer.Write(((CalteRia.System.CollectionID)(o.FormatLocID)).ID);
				// BinaryWriter.Write(string) throws on null, hence the empty-string substitute.
				writer.Write(o.FormatString == null ? "" : o.FormatString);
				writer.Write(o.OutlineColor.R);
				writer.Write(o.OutlineColor.G);
				writer.Write(o.OutlineColor.B);
				writer.Write(o.OutlineColor.A);
				writer.Write(o.Scale);
				writer.Write((int)o.TextAlignement);
				writer.Write(o.TextColor.R);
				writer.Write(o.TextColor.G);
				writer.Write(o.TextColor.B);
				writer.Write(o.TextColor.A);
				BinaryContentManager.Singleton.Save(writer, o.TextFont, (Type)null);
				writer.Write(o.TextOffset.X);
				writer.Write(o.TextOffset.Y);
			}
		}

		/// <summary>
		/// Adds this read-writer's name, TextCase and Alignment to the base dependencies.
		/// </summary>
		public override List<string> GetDependencies(object obj)
		{
			FloatTextControl o = (FloatTextControl)obj;

			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(FloatTextControlReadWriter).AssemblyQualifiedName);
			dependencies.Add(typeof (CalteRia.Menu.TextCase).AssemblyQualifiedName);
			dependencies.Add(typeof (CalteRia.Graphics.Renderer.Alignment).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
