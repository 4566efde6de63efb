/*
 * Feeds an outline effect with per-draw values. Load looks up the effect's parameters once, and
 * ApplyData converts an OutlineShaderData from pixel units into texture UV space before setting
 * them. Load has to run before ApplyData, because the parameter fields stay null until then and
 * every SetValue call is skipped by its null-conditional.
 */
using CalteRia.Graphics.Shaders;
using CalteRia.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace Paris.Game.Effects;

/// <summary>
/// Shader that draws a solid outline around opaque parts of a texture.
/// </summary>
public class OutlineShader : Shader<OutlineShader, OutlineShaderData>
{
    /// <summary>
    /// Each handle is null when the effect has no parameter of that name, and ApplyData then leaves
    /// that value unset.
    /// </summary>
    private EffectParameter _outlineColorParam;
    private EffectParameter _pixelToUVParam;
    private EffectParameter _flipFactorParam;
    private EffectParameter _frameCenterUVParam;
    private EffectParameter _frameRectUVParam;
    private EffectParameter _is8WayParam;

    public OutlineShader(string path) : base(path)
    {
    }

    public override void Load()
    {
        base.Load();
        _outlineColorParam = _effect.FindParameter("OutlineColor");
        _pixelToUVParam = _effect.FindParameter("PixelToUV");
        _flipFactorParam = _effect.FindParameter("FlipFactor");
        _frameCenterUVParam = _effect.FindParameter("FrameCenterUV");
        _frameRectUVParam = _effect.FindParameter("FrameRectUV");
        _is8WayParam = _effect.FindParameter("Is8Way");
    }

    public override void ApplyData(Renderer renderer, OutlineShaderData data)
    {
        base.ApplyData(renderer, data);
        _outlineColorParam?.SetValue(data.OutlineColor.ToVector4());
        var size = data.TextureSize;
        // One texel in UV, with UV 0 and 1 at the texture edges. A 64-wide texture gives
        // 1/64.
        var pixel = new Microsoft.Xna.Framework.Vector2(1f / size.X, 1f / size.Y);
        _pixelToUVParam?.SetValue(pixel);
        // A sign for each axis, so a horizontally flipped frame gives (-1, 1).
        _flipFactorParam?.SetValue(new Microsoft.Xna.Framework.Vector2(data.HorizontalFlipped ? -1f : 1f,
            data.VerticalFlipped ? -1f : 1f));
        var frameRect = data.FrameRect;
        // The frame centre in UV. A frame centred at pixel (48, 16) on a 64x32 texture gives
        // (0.75, 0.5).
        var frameCenter = frameRect.Center.ToVector2() * pixel;
        // Frame edges in UV. Left 32 on a 64-wide texture gives 32 / 64 =
        // 0.5.
        var frameRectVec = new Microsoft.Xna.Framework.Vector4(frameRect.Left * pixel.X,
            frameRect.Top * pixel.Y, frameRect.Right * pixel.X, frameRect.Bottom * pixel.Y);
        _frameCenterUVParam?.SetValue(frameCenter);
        _frameRectUVParam?.SetValue(frameRectVec);
        // The flag is passed to the effect as a float, 1 or 0.
        _is8WayParam?.SetValue(data.Is8Way ? 1f : 0f);
    }
}
