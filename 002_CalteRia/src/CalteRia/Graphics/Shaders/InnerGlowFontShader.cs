/*
 * Font shader with a second colour: the data adds TextColor2, and the shader sends it as a Vector4
 * to the effect's TextColor2 parameter after the base font parameters. The value is skipped when
 * the effect lacks that parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public class InnerGlowFontShaderData : FontShaderData<InnerGlowFontShaderData>
    {
        public Color TextColor2 { get; set; } = Color.White;
    }
    public class InnerGlowFontShader : FontShader<InnerGlowFontShader, InnerGlowFontShaderData>
    {
        EffectParameter _textColor2Param;
        public InnerGlowFontShader(string path) : base(path)
        {

        }
        public override void Load()
        {
            base.Load();

            _textColor2Param = _effect.FindParameter("TextColor2");
        }
        public override void ApplyData(Renderer renderer, InnerGlowFontShaderData data)
        {
            base.ApplyData(renderer, data);
            
            _textColor2Param?.SetValue(data.TextColor2.ToVector4());
        }
    }
}
