/*
 * Font shader with a second colour and a gradient position: the data adds TextColor2, GradientY
 * and Smooth, and the shader sends them to same-named effect parameters after the base font
 * parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public class GradientFontShaderData : FontShaderData<GradientFontShaderData>
    {
        public Color TextColor2 { get; set; } = Color.White;
        public float GradientY { get; set; } = 3;
        /// <summary>
        /// A field, not a property, read from engine settings each time a data object is
        /// constructed, so EngineSettings.Singleton must already exist at that point.
        /// </summary>
        public bool Smooth = Data.EngineSettings.Singleton.DefaultFontGradientSmooth;
    }
    public class GradientFontShader : FontShader<GradientFontShader, GradientFontShaderData>
    {
        EffectParameter _textColor2Param;
        EffectParameter _gradientYParam;
        EffectParameter _smoothParam;
        public GradientFontShader(string path) : base(path)
        {

        }

        public override void Load()
        {
            base.Load();

            _textColor2Param = _effect.FindParameter("TextColor2");
            _gradientYParam = _effect.FindParameter("GradientY");
            _smoothParam = _effect.FindParameter("Smooth");
        }
        public override void ApplyData(Renderer renderer, GradientFontShaderData data)
        {
            base.ApplyData(renderer, data);

            _textColor2Param?.SetValue(data.TextColor2.ToVector4());
            _gradientYParam?.SetValue(data.GradientY);
            // Smooth goes to the effect as 1f or 0f, and is skipped when the effect lacks that
            // parameter.
            _smoothParam?.SetValue(data.Smooth ? 1f : 0f);
        }
    }
}
