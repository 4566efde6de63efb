/*
 * Holds a font for a credits cast and serializes its ID after the base cast fields; when visible,
 * Render measures a fixed capital-letter string with that font through the renderer.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;

namespace CalteRia.Cutscenes;

[DisplayName("Credits")]
public class CreditsCutsceneCast : CutsceneCast
{
	public FontID Font { get; set; } = new FontID();


	public override Vector3 Position { get; set; }

	public override bool IgnoreCutsceneSkippingOnGameSync => false;

	public Vector3 LastPosition { get; set; }

	public override void Render(Vector3 parentPosition, float renderPriority)
	{
		if (!IsVisible)
		{
			return;
		}
		Renderer singleton = Renderer.Singleton;
		singleton.MeasureString(Font.GetFontIndex(), "ABCDEFGHIKLMNOPQRSTUVWXYZ");
	}

	public override void Read(BinaryReader reader)
	{
		base.Read(reader);
		// Rebuilds the FontID from the string that Write stores from Font.ID.
		Font = new FontID(reader.ReadString());
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(Font.ID);
	}
}
