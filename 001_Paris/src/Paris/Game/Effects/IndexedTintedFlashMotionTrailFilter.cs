using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects;

/// <summary>
/// A <see cref="IMotionTrailFilter"/> that renders a tinted version of the target
/// using the indexed tinted flash shader.
/// </summary>
public class IndexedTintedFlashMotionTrailFilter : IMotionTrailFilter
{
    private IndexedTintedFlashShader _shader;
    private IndexedTintedFlashShaderData _shaderData;

    /// <summary>
    /// The indexed tinted flash shader.
    /// </summary>
    public IShader Shader => _shader;

    /// <summary>
    /// The shader data for the indexed tinted flash shader.
    /// </summary>
    public IShaderData ShaderData => _shaderData;

    /// <summary>
    /// The colors to use when flashing the target.
    /// </summary>
    public List<Color> FlashColors { get; set; }

    /// <summary>
    /// The hue to use instead of the hue from <see cref="IndexedTintedFlashShaderData.FlashColor"/>,
    /// or null for no override.
    /// </summary>
    public int? HueOverride { get; set; } = null;

    private TintedFlashMode FlashMode { get; set; }

    public IndexedTintedFlashMotionTrailFilter(IndexedTintedFlashShader shader)
    {
        _shader = shader;
        _shaderData = shader.CreateData();

        FlashMode = TintedFlashMode.Trail;
        FlashColors = new List<Color>
        {
            Color.Red
        };
    }

    /// <summary>
    /// White leaves each copy's colour unchanged, so the flash tint comes only from the shader data
    /// set in UpdateShader.
    /// </summary>
    public Color GetColor(MotionTrail trail, int index, int count)
    {
        return Color.White;
    }

    public void UpdateShader(Renderer renderer, MotionTrail trail, MotionTrailItem item, int index, int count)
    {
        var colors = FlashColors;
        // With no colours the shader data is left as the previous copy or the defaults set it.
        if (colors is null || colors.Count == 0)
        {
            return;
        }

        // Index 0 takes the last colour and the highest index takes the first. With 2 colours and
        // count 4: index 0 gives 0 and colour 1; index 3 gives 0.75 * 2 = 1.5, truncated to 1, and
        // colour 0.
        var percent = (float)index / count;
        var colorIndex = colors.Count - 1 - (int)ParisMath.Clamp(percent * colors.Count, 0f, colors.Count - 1);
        var color = colors[colorIndex];

        if (HueOverride is not null)
        {
            color = color.WithHue(HueOverride.Value);
        }

        _shaderData.FlashColor = color;
        _shaderData.FlashMode = FlashMode;
        // The palette texture and ID come from the target, so the flash uses the same palette
        // lookup as the live sprite.
        _shaderData.PaletteTexture = trail.Target.AnimationData.PaletteTexture;
        _shaderData.PaletteID = trail.Target.CurrentAnimationTextureID;
    }
}
