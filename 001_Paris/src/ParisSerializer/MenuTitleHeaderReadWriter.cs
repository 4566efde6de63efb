/*
 * Serializes a menu title header's appearance after the MenuObject fields: alignment, two outline
 * colours, scale, two text colours, a localisation ID, a title offset, an override string and a
 * render-target flag. Read and Write handle these in one fixed order, and only when
 * ParisObject.SerializingScope is Instance or All; in any other scope the stream holds just the
 * base fields. GetDependencies also lists the Alignment enum type, whose values the stream stores
 * as integers.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class MenuTitleHeaderReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Menu.Control.MenuTitleHeader"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-2012298379); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Menu.Control.MenuTitleHeader();
			}
			base.Read(reader, ref obj);

			Paris.Game.Menu.Control.MenuTitleHeader t = (Paris.Game.Menu.Control.MenuTitleHeader)obj;
		// Write makes the same check, so both sides must run under the same scope; if they differ,
		// Read either consumes bytes belonging to the next object or leaves these fields unread.
		if(ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All)
		{
		// The enum travels as its underlying Int32, so renumbering Alignment members changes what
		// stored data decodes to.
		t.Alignment = (CalteRia.Graphics.Renderer.Alignment)reader.ReadInt32();
		// Each Color is four bytes in R, G, B, A order, matching Write.
		byte InnerOutlineColor_r = reader.ReadByte();
		byte InnerOutlineColor_g = reader.ReadByte();
		byte InnerOutlineColor_b = reader.ReadByte();
		byte InnerOutlineColor_a = reader.ReadByte();
		t.InnerOutlineColor = new Color(InnerOutlineColor_r, InnerOutlineColor_g, InnerOutlineColor_b, InnerOutlineColor_a);
		byte OuterOutlineColor_r = reader.ReadByte();
		byte OuterOutlineColor_g = reader.ReadByte();
		byte OuterOutlineColor_b = reader.ReadByte();
		byte OuterOutlineColor_a = reader.ReadByte();
		t.OuterOutlineColor = new Color(OuterOutlineColor_r, OuterOutlineColor_g, OuterOutlineColor_b, OuterOutlineColor_a);
		t.Scale = reader.ReadSingle();
		byte TextColor_r = reader.ReadByte();
		byte TextColor_g = reader.ReadByte();
		byte TextColor_b = reader.ReadByte();
		byte TextColor_a = reader.ReadByte();
		t.TextColor = new Color(TextColor_r, TextColor_g, TextColor_b, TextColor_a);
		byte TextColor2_r = reader.ReadByte();
		byte TextColor2_g = reader.ReadByte();
		byte TextColor2_b = reader.ReadByte();
		byte TextColor2_a = reader.ReadByte();
		t.TextColor2 = new Color(TextColor2_r, TextColor2_g, TextColor2_b, TextColor2_a);
		// Only the LocID's ID string is stored; reading wraps it in a new LocID.
		t.Title = new CalteRia.System.Localisation.LocID(reader.ReadString());
		float TitleOffset_X = reader.ReadSingle();
		float TitleOffset_Y = reader.ReadSingle();
		t.TitleOffset = new Vector2(TitleOffset_X, TitleOffset_Y);
		// Write stores a null TitleOverride as an empty string, so it reads back as "" rather than
		// null.
		t.TitleOverride = reader.ReadString();
		t.UseRenderTarget = reader.ReadBoolean();
		}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Menu.Control.MenuTitleHeader t = (Paris.Game.Menu.Control.MenuTitleHeader)obj;
		if(ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All)
		{
		// Fixed-size part of this block: 4 bytes alignment, 16 for four colours, 4 scale, 8 offset
		// and 1 flag, 33 bytes in all, plus two length-prefixed strings; an empty TitleOverride
		// adds one zero length byte.
		writer.Write((int)t.Alignment);
		writer.Write(t.InnerOutlineColor.R);
		writer.Write(t.InnerOutlineColor.G);
		writer.Write(t.InnerOutlineColor.B);
		writer.Write(t.InnerOutlineColor.A);
		writer.Write(t.OuterOutlineColor.R);
		writer.Write(t.OuterOutlineColor.G);
		writer.Write(t.OuterOutlineColor.B);
		writer.Write(t.OuterOutlineColor.A);
		writer.Write(t.Scale);
		writer.Write(t.TextColor.R);
		writer.Write(t.TextColor.G);
		writer.Write(t.TextColor.B);
		writer.Write(t.TextColor.A);
		writer.Write(t.TextColor2.R);
		writer.Write(t.TextColor2.G);
		writer.Write(t.TextColor2.B);
		writer.Write(t.TextColor2.A);
		writer.Write(t.Title.ID);
		writer.Write(t.TitleOffset.X);
		writer.Write(t.TitleOffset.Y);
		writer.Write(t.TitleOverride ?? "");
		writer.Write(t.UseRenderTarget);
		}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Menu.Control.MenuTitleHeader t = (Paris.Game.Menu.Control.MenuTitleHeader)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(MenuTitleHeaderReadWriter).AssemblyQualifiedName);
			// Listed because Alignment values appear in the stream.
			dependencies.Add(typeof(CalteRia.Graphics.Renderer.Alignment).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
