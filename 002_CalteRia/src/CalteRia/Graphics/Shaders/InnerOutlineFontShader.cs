/*
 * Font shader with a second colour and an 8-way switch: the data carries TextColor2 and Is8Way,
 * and the shader forwards them to same-named effect parameters after the base font parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public class InnerOutlineFontShaderData : FontShaderData<InnerOutlineFontShaderData>
    {
        public Color TextColor2 { get; set; } = Color.White;
        public bool Is8Way { get; set; } = false;
    }
    public class InnerOutlineFontShader : FontShader<InnerOutlineFontShader, InnerOutlineFontShaderData>
    {
        EffectParameter _textColor2Param;
        EffectParameter _is8WayParam;
        public InnerOutlineFontShader(string path) : base(path)
        {

        }
        public override void Load()
        {
            base.Load();

            _textColor2Param = _effect.FindParameter("TextColor2");
            _is8WayParam = _effect.FindParameter("Is8Way");
        }
        public override void ApplyData(Renderer renderer, InnerOutlineFontShaderData data)
        {
            base.ApplyData(renderer, data);
            
            _textColor2Param?.SetValue(data.TextColor2.ToVector4());
            // The bool goes to the effect as 1f or 0f, and is skipped when the effect has no
            // Is8Way parameter.
            _is8WayParam?.SetValue(data.Is8Way ? 1f : 0f);
        }
    }
}
