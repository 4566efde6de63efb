/*
 * Converts a CarouselControl to and from a binary stream. Read and Write each let the MenuObject
 * read-writer handle its part first, then handle the carousel's own fields in one fixed order. The
 * two methods must list those fields identically, because the stream holds no field names and one
 * missing or moved value misaligns everything after it. Both skip the carousel fields unless the
 * shared ParisObject.SerializingScope is All or Instance, so reading and writing stay in step for
 * other scopes. Animations, sound and fonts pass through the shared BinaryContentManager, while
 * plain values are written one by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using static CalteRia.Graphics.Renderer;
using CalteRia.Menu;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
	public class CarouselControlReadWriter : MenuObjectReadWriter
	{
		/// <summary>
		/// Returns the full type name of CarouselControl, which ties this read-writer to that
		/// class.
		/// </summary>
		public override string LinkedClass()
		{
			return typeof(CarouselControl).FullName;
		}

		/// <summary>
		/// A fixed constant; nothing in this class computes it from the field list.
		/// </summary>
		public override int VERSION
		{
			get { return 4884553; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A new control is made only when the caller passes none. A derived read-writer can
			// pass its own instance and have these fields filled on it.
			if (obj == null) obj = new CarouselControl();

			// Base fields come first in the stream, because Write also calls the base before
			// writing any carousel field.
			base.Read(reader, ref obj);

			CarouselControl o = (CarouselControl)obj;

			// Carousel fields exist in the stream only for these two scopes. For any other scope
			// Write emitted none of them, so nothing is read here.
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				// Write stores a null path as an empty string, so a null path comes back as ""
				// rather than null.
				o.BackgroundAnimPath = (string)(reader.ReadString());

				// Asset IDs are read through the shared content manager in the order they were
				// saved, selected before unselected, and cast to AnimationID.
				o.BackgroundSelectedAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
				o.BackgroundUnselectedAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
				// A rectangle is four Int32 values in the order X, Y, Width, Height, which is 16
				// bytes.
				int CarouselBounds_X = reader.ReadInt32();
				int CarouselBounds_Y = reader.ReadInt32();
				int CarouselBounds_Width = reader.ReadInt32();
				int CarouselBounds_Height = reader.ReadInt32();
				o.CarouselBounds = new Microsoft.Xna.Framework.Rectangle(CarouselBounds_X, CarouselBounds_Y, CarouselBounds_Width, CarouselBounds_Height);

				o.CarouselItemThreshold = (int)(reader.ReadInt32());

				o.CarouselPartsShownMinimum = (int)(reader.ReadInt32());

				// A vector is two floats, X then Y, which is 8 bytes.
				float DistanceBetweenParts_X = reader.ReadSingle();
				float DistanceBetweenParts_Y = reader.ReadSingle();
				o.DistanceBetweenParts = new Microsoft.Xna.Framework.Vector2(DistanceBetweenParts_X, DistanceBetweenParts_Y);

				o.DrawOverlayTextWhenUnselected = (bool)(reader.ReadBoolean());

				o.HideOverlayBackground = (bool)(reader.ReadBoolean());

				o.IsHorizontal = (bool)(reader.ReadBoolean());

				o.MovementSpeed = (float)(reader.ReadSingle());

				// MoveSound sits between MovementSpeed and NumberOfItemsToSimulate both here and
				// in Write. Moving it on only one side shifts every later field.
				o.MoveSound = (SoundID)BinaryContentManager.Singleton.Read(reader);
				o.NumberOfItemsToSimulate = (int)(reader.ReadInt32());

				o.OverlayAnimPath = (string)(reader.ReadString());

				float OverlayOffset_X = reader.ReadSingle();
				float OverlayOffset_Y = reader.ReadSingle();
				o.OverlayOffset = new Microsoft.Xna.Framework.Vector2(OverlayOffset_X, OverlayOffset_Y);

// Each colour is four bytes in R, G, B, A order. The eight colours in this method take 32 bytes in
// all.
byte OverlayOutlineTextColor1_R = reader.ReadByte();
byte OverlayOutlineTextColor1_G = reader.ReadByte();
byte OverlayOutlineTextColor1_B = reader.ReadByte();
byte OverlayOutlineTextColor1_A = reader.ReadByte();
			o.OverlayOutlineTextColor1 = new Microsoft.Xna.Framework.Color(OverlayOutlineTextColor1_R, OverlayOutlineTextColor1_G, OverlayOutlineTextColor1_B, OverlayOutlineTextColor1_A);

byte OverlayOutlineTextColor2_R = reader.ReadByte();
byte OverlayOutlineTextColor2_G = reader.ReadByte();
byte OverlayOutlineTextColor2_B = reader.ReadByte();
byte OverlayOutlineTextColor2_A = reader.ReadByte();
			o.OverlayOutlineTextColor2 = new Microsoft.Xna.Framework.Color(OverlayOutlineTextColor2_R, OverlayOutlineTextColor2_G, OverlayOutlineTextColor2_B, OverlayOutlineTextColor2_A);

byte OverlayOutlineTextUnselectedColor1_R = reader.ReadByte();
byte OverlayOutlineTextUnselectedColor1_G = reader.ReadByte();
byte OverlayOutlineTextUnselectedColor1_B = reader.ReadByte();
byte OverlayOutlineTextUnselectedColor1_A = reader.ReadByte();
			o.OverlayOutlineTextUnselectedColor1 = new Microsoft.Xna.Framework.Color(OverlayOutlineTextUnselectedColor1_R, OverlayOutlineTextUnselectedColor1_G, OverlayOutlineTextUnselectedColor1_B, OverlayOutlineTextUnselectedColor1_A);

byte OverlayOutlineTextUnselectedColor2_R = reader.ReadByte();
byte OverlayOutlineTextUnselectedColor2_G = reader.ReadByte();
byte OverlayOutlineTextUnselectedColor2_B = reader.ReadByte();
byte OverlayOutlineTextUnselectedColor2_A = reader.ReadByte();
			o.OverlayOutlineTextUnselectedColor2 = new Microsoft.Xna.Framework.Color(OverlayOutlineTextUnselectedColor2_R, OverlayOutlineTextUnselectedColor2_G, OverlayOutlineTextUnselectedColor2_B, OverlayOutlineTextUnselectedColor2_A);

			// Enums are stored as their Int32 value and cast back directly. Renumbering Alignment
			// or TextCase members therefore changes how existing data is read.
			o.OverlayText1Alignement = (CalteRia.Graphics.Renderer.Alignment)(int)(reader.ReadInt32());

			o.OverlayText2Alignement = (CalteRia.Graphics.Renderer.Alignment)(int)(reader.ReadInt32());

			o.OverlayTextCase1 = (CalteRia.Menu.TextCase)(int)(reader.ReadInt32());

			o.OverlayTextCase2 = (CalteRia.Menu.TextCase)(int)(reader.ReadInt32());

byte OverlayTextColor1_R = reader.ReadByte();
byte OverlayTextColor1_G = reader.ReadByte();
byte OverlayTextColor1_B = reader.ReadByte();
byte OverlayTextColor1_A = reader.ReadByte();
			o.OverlayTextColor1 = new Microsoft.Xna.Framework.Color(OverlayTextColor1_R, OverlayTextColor1_G, OverlayTextColor1_B, OverlayTextColor1_A);

byte OverlayTextColor2_R = reader.ReadByte();
byte OverlayTextColor2_G = reader.ReadByte();
byte OverlayTextColor2_B = reader.ReadByte();
byte OverlayTextColor2_A = reader.ReadByte();
			o.OverlayTextColor2 = new Microsoft.Xna.Framework.Color(OverlayTextColor2_R, OverlayTextColor2_G, OverlayTextColor2_B, OverlayTextColor2_A);

			// Font 1 is read before font 2, matching the order of the Save calls.
			o.OverlayTextFont1 = (FontID)BinaryContentManager.Singleton.Read(reader);
			o.OverlayTextFont2 = (FontID)BinaryContentManager.Singleton.Read(reader);
			float OverlayTextOffset1_X = reader.ReadSingle();
			float OverlayTextOffset1_Y = reader.ReadSingle();
			o.OverlayTextOffset1 = new Microsoft.Xna.Framework.Vector2(OverlayTextOffset1_X, OverlayTextOffset1_Y);

			float OverlayTextOffset2_X = reader.ReadSingle();
			float OverlayTextOffset2_Y = reader.ReadSingle();
			o.OverlayTextOffset2 = new Microsoft.Xna.Framework.Vector2(OverlayTextOffset2_X, OverlayTextOffset2_Y);

byte OverlayTextUnselectedColor1_R = reader.ReadByte();
byte OverlayTextUnselectedColor1_G = reader.ReadByte();
byte OverlayTextUnselectedColor1_B = reader.ReadByte();
byte OverlayTextUnselectedColor1_A = reader.ReadByte();
			o.OverlayTextUnselectedColor1 = new Microsoft.Xna.Framework.Color(OverlayTextUnselectedColor1_R, OverlayTextUnselectedColor1_G, OverlayTextUnselectedColor1_B, OverlayTextUnselectedColor1_A);

byte OverlayTextUnselectedColor2_R = reader.ReadByte();
byte OverlayTextUnselectedColor2_G = reader.ReadByte();
byte OverlayTextUnselectedColor2_B = reader.ReadByte();
byte OverlayTextUnselectedColor2_A = reader.ReadByte();
			o.OverlayTextUnselectedColor2 = new Microsoft.Xna.Framework.Color(OverlayTextUnselectedColor2_R, OverlayTextUnselectedColor2_G, OverlayTextUnselectedColor2_B, OverlayTextUnselectedColor2_A);

			// This is the last carousel field, matching the final write.
			o.OverlayUseAnchor = (bool)(reader.ReadBoolean());

			}
		}

		/// <summary>
		/// Writes the base data first. Then, only for All or Instance scope, it writes the carousel
		/// fields in exactly the order Read consumes them. writeType is passed only to the base.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);

			// The cast throws InvalidCastException when obj is not a CarouselControl.
			CarouselControl o = (CarouselControl) obj;

			if ( ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance )
			{
				// BinaryWriter.Write(string) throws on null, so a null path is written as an empty
				// string. That empty string is a single zero length byte.
				writer.Write(o.BackgroundAnimPath == null ? "" : o.BackgroundAnimPath);

				// Each asset field is saved with a null Type argument, the same call form used for
				// every asset in this method.
				BinaryContentManager.Singleton.Save(writer, o.BackgroundSelectedAnim, (Type)null);
				BinaryContentManager.Singleton.Save(writer, o.BackgroundUnselectedAnim, (Type)null);
				// Written as X, Y, Width, Height to match the four ReadInt32 calls.
				writer.Write(o.CarouselBounds.X);
				writer.Write(o.CarouselBounds.Y);
				writer.Write(o.CarouselBounds.Width);
				writer.Write(o.CarouselBounds.Height);
				writer.Write(o.CarouselItemThreshold);
				writer.Write(o.CarouselPartsShownMinimum);
				writer.Write(o.DistanceBetweenParts.X);
				writer.Write(o.DistanceBetweenParts.Y);
				writer.Write(o.DrawOverlayTextWhenUnselected);
				writer.Write(o.HideOverlayBackground);
				writer.Write(o.IsHorizontal);
				writer.Write(o.MovementSpeed);
				BinaryContentManager.Singleton.Save(writer, o.MoveSound, (Type)null);
				writer.Write(o.NumberOfItemsToSimulate);
				writer.Write(o.OverlayAnimPath == null ? "" : o.OverlayAnimPath);
				writer.Write(o.OverlayOffset.X);
				writer.Write(o.OverlayOffset.Y);
				// Colour channels are bytes, so each call writes one byte, in the R, G, B, A order
				// that Read expects.
				writer.Write(o.OverlayOutlineTextColor1.R);
				writer.Write(o.OverlayOutlineTextColor1.G);
				writer.Write(o.OverlayOutlineTextColor1.B);
				writer.Write(o.OverlayOutlineTextColor1.A);
				writer.Write(o.OverlayOutlineTextColor2.R);
				writer.Write(o.OverlayOutlineTextColor2.G);
				writer.Write(o.OverlayOutlineTextColor2.B);
				writer.Write(o.OverlayOutlineTextColor2.A);
				writer.Write(o.OverlayOutlineTextUnselectedColor1.R);
				writer.Write(o.OverlayOutlineTextUnselectedColor1.G);
				writer.Write(o.OverlayOutlineTextUnselectedColor1.B);
				writer.Write(o.OverlayOutlineTextUnselectedColor1.A);
				writer.Write(o.OverlayOutlineTextUnselectedColor2.R);
				writer.Write(o.OverlayOutlineTextUnselectedColor2.G);
				writer.Write(o.OverlayOutlineTextUnselectedColor2.B);
				writer.Write(o.OverlayOutlineTextUnselectedColor2.A);
				// The enums are cast to int so they are written as Int32, which is what ReadInt32
				// consumes.
				writer.Write((int)o.OverlayText1Alignement);
				writer.Write((int)o.OverlayText2Alignement);
				writer.Write((int)o.OverlayTextCase1);
				writer.Write((int)o.OverlayTextCase2);
				writer.Write(o.OverlayTextColor1.R);
				writer.Write(o.OverlayTextColor1.G);
				writer.Write(o.OverlayTextColor1.B);
				writer.Write(o.OverlayTextColor1.A);
				writer.Write(o.OverlayTextColor2.R);
				writer.Write(o.OverlayTextColor2.G);
				writer.Write(o.OverlayTextColor2.B);
				writer.Write(o.OverlayTextColor2.A);
				BinaryContentManager.Singleton.Save(writer, o.OverlayTextFont1, (Type)null);
				BinaryContentManager.Singleton.Save(writer, o.OverlayTextFont2, (Type)null);
				writer.Write(o.OverlayTextOffset1.X);
				writer.Write(o.OverlayTextOffset1.Y);
				writer.Write(o.OverlayTextOffset2.X);
				writer.Write(o.OverlayTextOffset2.Y);
				writer.Write(o.OverlayTextUnselectedColor1.R);
				writer.Write(o.OverlayTextUnselectedColor1.G);
				writer.Write(o.OverlayTextUnselectedColor1.B);
				writer.Write(o.OverlayTextUnselectedColor1.A);
				writer.Write(o.OverlayTextUnselectedColor2.R);
				writer.Write(o.OverlayTextUnselectedColor2.G);
				writer.Write(o.OverlayTextUnselectedColor2.B);
				writer.Write(o.OverlayTextUnselectedColor2.A);
				// This must remain the final write, paired with the last read of OverlayUseAnchor.
				writer.Write(o.OverlayUseAnchor);

			}
		}

		/// <summary>
		/// Adds three entries to the base list: this read-writer's assembly-qualified name and the
		/// two enum types whose Int32 values appear in the stream.
		/// </summary>
		public override List<string> GetDependencies(object obj)
		{
			CarouselControl o = (CarouselControl)obj;

			// The base entries come first, and this method only appends to them.
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(CarouselControlReadWriter).AssemblyQualifiedName);
			dependencies.Add(typeof (CalteRia.Graphics.Renderer.Alignment).AssemblyQualifiedName);
			dependencies.Add(typeof (CalteRia.Menu.TextCase).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
