/*
 * Converts a DialogControl to and from a binary stream. The menu-object base data comes first.
 * Then, for All or Instance scope only, the dialog's timing, layout, colour, text, font and sound
 * settings follow in one fixed order. That order must be the same in Read and Write. Nullable
 * strings are stored as empty strings, the text ID is stored as its ID string, and the font and
 * sound go through the shared BinaryContentManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;

namespace ParisSerializer
{
	public class DialogControlReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return typeof(DialogControl).FullName;
		}

		public override int VERSION
		{
			get { return -328454731; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A new control is made only when the caller passes none, so a derived read-writer's
			// instance is filled instead of replaced.
			if (obj == null) obj = new DialogControl();

			// Base fields precede the dialog fields in the stream, as in Write.
			base.Read(reader, ref obj);

			DialogControl o = (DialogControl)obj;

			// Dialog fields are present only for these scopes. For any other scope neither method
			// touches them.
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				o.AutoAdvanceTimer = (float)(reader.ReadSingle());

				o.AutoPadButtonLinesEnable = (bool)(reader.ReadBoolean());

				o.AutoPadButtonLinesExtraOffsetY = (float)(reader.ReadSingle());

				o.AutoPadButtonLinesExtraSizeY = (float)(reader.ReadSingle());

				float BoxSize_X = reader.ReadSingle();
				float BoxSize_Y = reader.ReadSingle();
				o.BoxSize = new Microsoft.Xna.Framework.Vector2(BoxSize_X, BoxSize_Y);

				// A null path was written as "", so it reads back as an empty string.
				o.BoxTexturePath = (string)(reader.ReadString());

				// The text case is stored as an Int32 and cast back directly.
				o.Case = (TextCase)(int)(reader.ReadInt32());

				o.CenterText = (bool)(reader.ReadBoolean());

				o.CenterTextVertical = (bool)(reader.ReadBoolean());

// Each colour is four bytes in R, G, B, A order. This method reads four colours, which is 16
// bytes.
byte DropShadowColor_R = reader.ReadByte();
byte DropShadowColor_G = reader.ReadByte();
byte DropShadowColor_B = reader.ReadByte();
byte DropShadowColor_A = reader.ReadByte();
			o.DropShadowColor = new Microsoft.Xna.Framework.Color(DropShadowColor_R, DropShadowColor_G, DropShadowColor_B, DropShadowColor_A);

			float DropShadowOffset_X = reader.ReadSingle();
			float DropShadowOffset_Y = reader.ReadSingle();
			o.DropShadowOffset = new Microsoft.Xna.Framework.Vector2(DropShadowOffset_X, DropShadowOffset_Y);

			o.FirstLineOffsetX = (float)(reader.ReadSingle());

			o.IsInteractive = (bool)(reader.ReadBoolean());

			float LineOffset_X = reader.ReadSingle();
			float LineOffset_Y = reader.ReadSingle();
			o.LineOffset = new Microsoft.Xna.Framework.Vector2(LineOffset_X, LineOffset_Y);

			o.LoopOnLastLine = (bool)(reader.ReadBoolean());

			o.MoreArrowPath = (string)(reader.ReadString());

			float MoreArrowPos_X = reader.ReadSingle();
			float MoreArrowPos_Y = reader.ReadSingle();
			o.MoreArrowPos = new Microsoft.Xna.Framework.Vector2(MoreArrowPos_X, MoreArrowPos_Y);

			float Offset_X = reader.ReadSingle();
			float Offset_Y = reader.ReadSingle();
			o.Offset = new Microsoft.Xna.Framework.Vector2(Offset_X, Offset_Y);

byte OutlineColor_R = reader.ReadByte();
byte OutlineColor_G = reader.ReadByte();
byte OutlineColor_B = reader.ReadByte();
byte OutlineColor_A = reader.ReadByte();
			o.OutlineColor = new Microsoft.Xna.Framework.Color(OutlineColor_R, OutlineColor_G, OutlineColor_B, OutlineColor_A);

			// OverrideString is written as "" when null, so a round trip turns null into an empty
			// string.
			o.OverrideString = (string)(reader.ReadString());

			// The text ID is rebuilt from the ID string that Write took from the CollectionID
			// conversion of Text.
			o.Text = new LocID(reader.ReadString());

byte TextColor_R = reader.ReadByte();
byte TextColor_G = reader.ReadByte();
byte TextColor_B = reader.ReadByte();
byte TextColor_A = reader.ReadByte();
			o.TextColor = new Microsoft.Xna.Framework.Color(TextColor_R, TextColor_G, TextColor_B, TextColor_A);

			// The font is read through the content manager, between TextColor and TextOffset, as
			// it was saved.
			o.TextFont = (FontID)BinaryContentManager.Singleton.Read(reader);
			float TextOffset_X = reader.ReadSingle();
			float TextOffset_Y = reader.ReadSingle();
			o.TextOffset = new Microsoft.Xna.Framework.Vector2(TextOffset_X, TextOffset_Y);

			// The sound is also read through the content manager, and TextSoundEnabled follows it.
			o.TextSound = (SoundID)BinaryContentManager.Singleton.Read(reader);
			o.TextSoundEnabled = (bool)(reader.ReadBoolean());

			// TextSpeed is the last dialog field in both methods.
			o.TextSpeed = (float)(reader.ReadSingle());
}
		}

		/// <summary>
		/// Writes the base data, then, for All or Instance scope, the dialog fields in Read's
		/// order.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			DialogControl o = (DialogControl) obj;

			if ( ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				writer.Write(o.AutoAdvanceTimer);
				writer.Write(o.AutoPadButtonLinesEnable);
				writer.Write(o.AutoPadButtonLinesExtraOffsetY);
				writer.Write(o.AutoPadButtonLinesExtraSizeY);
				writer.Write(o.BoxSize.X);
				writer.Write(o.BoxSize.Y);
				// BinaryWriter.Write(string) throws on null, so null paths and strings are written
				// as "". Each one takes a single length byte.
				writer.Write(o.BoxTexturePath == null ? "" : o.BoxTexturePath);
				writer.Write((int)o.Case);
				writer.Write(o.CenterText);
				writer.Write(o.CenterTextVertical);
				writer.Write(o.DropShadowColor.R);
				writer.Write(o.DropShadowColor.G);
				writer.Write(o.DropShadowColor.B);
				writer.Write(o.DropShadowColor.A);
				writer.Write(o.DropShadowOffset.X);
				writer.Write(o.DropShadowOffset.Y);
				writer.Write(o.FirstLineOffsetX);
				writer.Write(o.IsInteractive);
				writer.Write(o.LineOffset.X);
				writer.Write(o.LineOffset.Y);
				writer.Write(o.LoopOnLastLine);
				writer.Write(o.MoreArrowPath == null ? "" : o.MoreArrowPath);
				writer.Write(o.MoreArrowPos.X);
				writer.Write(o.MoreArrowPos.Y);
				writer.Write(o.Offset.X);
				writer.Write(o.Offset.Y);
				writer.Write(o.OutlineColor.R);
				writer.Write(o.OutlineColor.G);
				writer.Write(o.OutlineColor.B);
				writer.Write(o.OutlineColor.A);
				writer.Write(o.OverrideString == null ? "" : o.OverrideString);
				// Text is converted to CollectionID and only its ID string is written. Read
				// rebuilds the ID with new LocID from that string.
				writer.Write(((CalteRia.System.CollectionID)(o.Text)).ID);
				writer.Write(o.TextColor.R);
				writer.Write(o.TextColor.G);
				writer.Write(o.TextColor.B);
				writer.Write(o.TextColor.A);
				BinaryContentManager.Singleton.Save(writer, o.TextFont, (Type)null);
				writer.Write(o.TextOffset.X);
				writer.Write(o.TextOffset.Y);
				// The font and sound use the content manager's Save with a null Type, matching the
				// Read calls at the same positions.
				BinaryContentManager.Singleton.Save(writer, o.TextSound, (Type)null);
				writer.Write(o.TextSoundEnabled);
				writer.Write(o.TextSpeed);
			}
		}

		/// <summary>
		/// Appends this read-writer's name and TextCase, whose Int32 value the stream holds, to the
		/// base list.
		/// </summary>
		public override List<string> GetDependencies(object obj)
		{
			DialogControl o = (DialogControl)obj;

			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(DialogControlReadWriter).AssemblyQualifiedName);
			dependencies.Add(typeof (CalteRia.Menu.TextCase).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
