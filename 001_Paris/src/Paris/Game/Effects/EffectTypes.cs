/*
 * Motion trail filter contract, a per-frame trail snapshot, and tinted flash modes.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects;

public interface IMotionTrailFilter
{
    IShader Shader { get; }

    IShaderData ShaderData { get; }

    Color GetColor(MotionTrail trail, int index, int count);

    void UpdateShader(Renderer renderer, MotionTrail trail, MotionTrailItem item, int index, int count);
}

/// <summary>
/// This is a value type, so copying an item copies all of its fields, and edits to a copy must be
/// written back to the stored element.
/// </summary>
public struct MotionTrailItem
{
    public bool Visible;
    public Vector2 Position2D;
    public int AnimationID;
    public int FrameID;
    public bool HorizontalFlipped;
    public float Rotation;
}

public enum TintedFlashMode
{
    Flash = 0,
    Trail = 1,
    AlphaBlend = 2,
    Count = 3,
}
