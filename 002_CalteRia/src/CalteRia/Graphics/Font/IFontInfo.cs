/*
 * Contract for a font loaded from a file that then draws and measures text by font index and
 * controller, with fill and outline colors, scale and draw priority.
 */
using Microsoft.Xna.Framework;
using CalteRia.Controller;

namespace CalteRia.Graphics.Font;

public interface IFontInfo
{
	int BaseLine { get; }
	int HeightFromBaseLine { get; }
	int Spacing { get; }

	public bool Load(string filename, bool multipleFrames = false);

	public void DrawText(
		Vector2 pos, int fontIndex, BaseController controller, string text,
		Color color, Color outline, float scale, float priority
	);

	/// <summary>
	/// This overload measures only the part of the text bounded by start and end.
	/// </summary>
	public Vector2 MeasureString(int fontIndex, BaseController controller, string text, int start, int end);
	public Vector2 MeasureString(int fontIndex, BaseController controller, string text);

	public bool ContainsChar(char c);

	public bool Loaded { get; }
	float LoadingProgress { get; }
}
