namespace CalteRia.Graphics.Shaders;

/// <summary>
/// A full-screen filter applied when the game image is copied to the display. Its data is an
/// IDisplayShaderData, which carries the resolutions and the scale.
/// </summary>
public interface IDisplayShader : IShader
{
}
