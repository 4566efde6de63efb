using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using Microsoft.Xna.Framework;

namespace Paris.Game.Effects;

/// <summary>
/// A <see cref="IMotionTrailFilter"/> that renders a solid outline using the <see cref="OutlineShader"/>.
/// </summary>
public class OutlineMotionTrailFilter : IMotionTrailFilter
{
    /// <summary>
    /// The color to use at the start of the motion trail.
    /// </summary>
    public Color FillColorStart { get; set; } = Color.Blue;

    /// <summary>
    /// The color to use at the end of the motion trail.
    /// </summary>
    public Color FillColorEnd { get; set; } = Color.Blue;

    private OutlineShader _shader;
    private OutlineShaderData _shaderData;

    /// <summary>
    /// The shader to use.
    /// </summary>
    public IShader Shader => _shader;

    /// <summary>
    /// The shader data to use.
    /// </summary>
    public IShaderData ShaderData => _shaderData;

    public OutlineMotionTrailFilter(OutlineShader shader)
    {
        _shader = shader;
        _shaderData = shader.CreateData();
    }

    public Color GetColor(MotionTrail trail, int index, int count)
    {
        return Color.White;
    }

    public void UpdateShader(Renderer renderer, MotionTrail trail, MotionTrailItem item, int index, int count)
    {
        // Adding 1 makes the last copy reach 1 and get exactly FillColorStart. With count 4, index
        // 0 gives 0.25 and a lerp weight of 0.75 toward FillColorEnd.
        var percent = (float)(index + 1) / count;
        var color = ParisMath.Lerp(FillColorStart, FillColorEnd, 1f - percent);
        var target = trail.Target;

        _shaderData.OutlineColor = color;
        // Horizontal flip is taken from the recorded item because it can change between samples.
        // Items hold no vertical flip, so that comes from the target as it is now.
        _shaderData.HorizontalFlipped = item.HorizontalFlipped;
        _shaderData.VerticalFlipped = target.VerticalFlipped;
        _shaderData.TextureSize = new Vector2(target.Texture.Width, target.Texture.Height);
        // The frame is looked up per item because a copy may show an older frame than the target
        // does now.
        _shaderData.FrameRect = target.AnimationData.Animations[item.AnimationID].Frames[item.FrameID].Rect;
    }
}
