using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using Microsoft.Xna.Framework;

namespace Paris.Game.Effects;

/// <summary>
/// Per-draw values read by OutlineShader.ApplyData. TextureSize defaults to zero, and ApplyData
/// divides by the size, so set it before drawing.
/// </summary>
public class OutlineShaderData : ShaderData<OutlineShaderData>
{
    /// <summary>
    /// The color of the outline to draw.
    /// </summary>
    public Color OutlineColor { get; set; } = new(1f, 0f, 0f, 1f);

    /// <summary>
    /// The size of the texture to apply the shader to.
    /// </summary>
    public Vector2 TextureSize { get; set; } = Vector2.Zero;

    /// <summary>
    /// Whether the texture should be horizontally flipped when rendered.
    /// </summary>
    public bool HorizontalFlipped { get; set; }

    /// <summary>
    /// Whether the texture should be vertically flipped when rendered.
    /// </summary>
    public bool VerticalFlipped { get; set; }

    /// <summary>
    /// The rectangle indicating the region rendered from the texture.
    /// </summary>
    public Rectangle FrameRect { get; set; } = Rectangle.Empty;

    /// <summary>
    /// Whether to have an outline around all neighbors, or just orthogonal ones.
    /// </summary>
    public bool Is8Way { get; set; } = false;

    /// <summary>
    /// Initializes the shader data using values from the provided
    /// animator.
    /// </summary>
    public void SetupForAnimator(AnimatedObject2d anim, Color outlineColor)
    {
        OutlineColor = outlineColor;
        HorizontalFlipped = anim.HorizontalFlipped;
        VerticalFlipped = anim.VerticalFlipped;
        // This is the whole texture size, not the frame size, because FrameRect is measured in
        // texture pixels.
        TextureSize = new Vector2(anim.Texture.Width, anim.Texture.Height);
        FrameRect = anim.CurrentFrame.Rect;
        // This is reset so reused data does not keep an earlier 8-way setting.
        Is8Way = false;
    }
}
