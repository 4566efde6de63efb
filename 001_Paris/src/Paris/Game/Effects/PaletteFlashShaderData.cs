using CalteRia.Graphics.Shaders;
using Microsoft.Xna.Framework;

namespace Paris.Game.Effects;

/// <summary>
/// Used to set the values on a <see cref="PaletteFlashShader"/>.
/// </summary>
public class PaletteFlashShaderData : ShaderData<PaletteFlashShaderData>
{
    /// <summary>
    /// The color to use when the color index 0 is used.
    /// </summary>
    public Color Color0 { get; set; } = new(0.2f, 0f, 0f, 1f);

    /// <summary>
    /// The color to use when the color index 1 is used.
    /// </summary>
    public Color Color1 { get; set; } = new(0.4f, 0f, 0f, 1f);

    /// <summary>
    /// The color to use when the color index 2 is used.
    /// </summary>
    public Color Color2 { get; set; } = new(0.8f, 0f, 0f, 1f);

    /// <summary>
    /// The color to use when the color index 3 is used.
    /// </summary>
    public Color Color3 { get; set; } = new(1f, 0f, 0f, 1f);

    /// <summary>
    /// The number of colors used. The rest will
    /// be so transparent they will not be visible.
    /// </summary>
    public int ColorsUsed { get; set; } = 4;
}
