/*
 * Adds text fill and outline colors and the texture size to shader data.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Shaders;

// Font Rendering
public interface IFontShaderData : IShaderData
{
	Color TextColor { get; set; }
	Color TextOutline { get; set; }
	Vector2 TextureSize { get; set; }
}
