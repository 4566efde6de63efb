namespace CalteRia.Graphics.Shaders;

// Font Rendering
/// <summary>
/// A shader for text. Its data is an IFontShaderData, which carries the text and outline colours.
/// </summary>
public interface IFontShader : IShader
{
}
