/*
 * Draws a localised string for a cutscene with a chosen font, alignment, scale, text colour and
 * outline colour, each passed through WithAlpha with the cast's Alpha. Nothing is drawn while
 * hidden or when TextID is empty, and DropShadow switches to a shadowed draw. Read and Write store
 * the style after the base fields, with each colour as four RGBA bytes.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.System.Localisation;
using Paris;

namespace CalteRia.Cutscenes;

[DisplayName("Text")]
public class TextCutsceneCast : CutsceneCast
{
	public FontID Font { get; set; } = new FontID();


	public LocID TextID { get; set; } = new LocID();


	public Renderer.Alignment Alignment { get; set; }

	public float Scale { get; set; }

	public Color TextColor { get; set; }

	public Color OutlineColor { get; set; }

	public override Vector3 Position { get; set; }

	public override bool IgnoreCutsceneSkippingOnGameSync => false;

	public bool DropShadow { get; set; }

	[Browsable(false)]
	[XmlIgnore]
	public SetTextCutsceneAction CurrentTextAction { get; set; }

	public TextCutsceneCast()
	{
		// Defaults are white text, black outline and scale 1, with TextID emptied so Render draws
		// nothing until a text is set.
		TextColor = Color.White;
		OutlineColor = Color.Black;
		Scale = 1f;
		TextID.Clear();
	}

	public override void Render(Vector3 parentPosition, float renderPriority)
	{
		if (!IsVisible || TextID.IsEmpty)
		{
			return;
		}
		if (DropShadow)
		{
			// Passes the offset (0,1), a black shadow colour with Alpha applied and a transparent
			// outline, so OutlineColor is used only by the plain draw below.
			Renderer.Singleton.DrawTextAlignedDropShadow(Font.GetFontIndex(), (Position + parentPosition + Offset).ToVector2(), new Vector2(0f, 1f), TextID.GetString(), TextColor.WithAlpha(Alpha), Color.Transparent, Color.Black.WithAlpha(Alpha), Alignment, Scale, renderPriority, false, 0f);
			return;
		}
		Renderer.Singleton.DrawTextAligned(Font.GetFontIndex(), (Position + parentPosition + Offset).ToVector2(), TextID.GetString(), TextColor.WithAlpha(Alpha), OutlineColor.WithAlpha(Alpha), Alignment, Scale, renderPriority, false, 0f);
	}

	public override Rectangle GetSelectionZone()
	{
		// Measures the text with the font alone and places the box at Position, without Scale,
		// Alignment, parent position or Offset.
		Vector2 textSize = Renderer.Singleton.MeasureString(Font.GetFontIndex(), TextID.GetString());
		return new Rectangle((int)Position.X, (int)Position.Y, (int)textSize.X, (int)textSize.Y);
	}

	public override void Read(BinaryReader reader)
	{
		base.Read(reader);
		// Alignment is stored as one byte, so its enum values must fit in 0 to 255.
		Alignment = (Renderer.Alignment)reader.ReadByte();
		Font = new FontID(reader.ReadString());
		Scale = reader.ReadSingle();
		TextID = new LocID(reader.ReadString());
		byte r = reader.ReadByte();
		byte g = reader.ReadByte();
		byte b = reader.ReadByte();
		byte a = reader.ReadByte();
		TextColor = new Color(r, g, b, a);
		r = reader.ReadByte();
		g = reader.ReadByte();
		b = reader.ReadByte();
		a = reader.ReadByte();
		OutlineColor = new Color(r, g, b, a);
		DropShadow = reader.ReadBoolean();
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write((byte)Alignment);
		writer.Write(Font.ID);
		writer.Write(Scale);
		writer.Write(TextID.ID);
		writer.Write(TextColor.R);
		writer.Write(TextColor.G);
		writer.Write(TextColor.B);
		writer.Write(TextColor.A);
		writer.Write(OutlineColor.R);
		writer.Write(OutlineColor.G);
		writer.Write(OutlineColor.B);
		writer.Write(OutlineColor.A);
		writer.Write(DropShadow);
	}
}
