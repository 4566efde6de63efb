using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects;

/// <summary>
/// Shader that allows drawing a texture that uses palettes using
/// a flat kind of override to provide the color of each pixel, instead
/// of using the color index in the texture to find the color in the palette.
/// Useful for flat color effects, e.g. hitting an enemy.
/// </summary>
public class PaletteFlashShader : Shader<PaletteFlashShader, PaletteFlashShaderData>
{
    private EffectParameter _color0Param;
    private EffectParameter _color1Param;
    private EffectParameter _color2Param;
    private EffectParameter _color3Param;
    private EffectParameter _colorsUsedParam;

    public PaletteFlashShader(string path) : base(path)
    {
    }

    /// <summary>
    /// Parameters are looked up once after the effect loads. Any not found stay null and are
    /// skipped in ApplyData.
    /// </summary>
    public override void Load()
    {
        base.Load();
        _color0Param = _effect.FindParameter("Color0");
        _color1Param = _effect.FindParameter("Color1");
        _color2Param = _effect.FindParameter("Color2");
        _color3Param = _effect.FindParameter("Color3");
        _colorsUsedParam = _effect.FindParameter("ColorsUsed");
    }

    public override void ApplyData(Renderer renderer, PaletteFlashShaderData data)
    {
        base.ApplyData(renderer, data);
        // ToVector4 scales each 0–255 channel to the 0–1 range.
        _color0Param?.SetValue(data.Color0.ToVector4());
        _color1Param?.SetValue(data.Color1.ToVector4());
        _color2Param?.SetValue(data.Color2.ToVector4());
        _color3Param?.SetValue(data.Color3.ToVector4());
        // The count is sent as a float.
        _colorsUsedParam?.SetValue((float)data.ColorsUsed);
    }
}
