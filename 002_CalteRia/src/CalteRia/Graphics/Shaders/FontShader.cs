/*
 * Base layer for text shaders: FontShaderData adds a fill colour, an outline colour and a texture
 * size. FontShader resolves their effect parameters after the base Load and sets them after the
 * base ApplyData. The gradient, inner glow and inner outline shaders extend both the data and the
 * shader in the same way.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Graphics.Shaders;

namespace CalteRia.Graphics.Shaders
{
    public abstract class FontShaderData<TFontShaderData> : ShaderData<TFontShaderData>, IFontShaderData
        where TFontShaderData : IFontShaderData, new()
    {
        public Color TextColor { get; set; } = Color.White;
        public Color TextOutline { get; set; } = Color.Black;
        /// <summary>
        /// Stays at zero until a caller sets it, and is passed to the effect unchanged as a
        /// Vector2.
        /// </summary>
        public Vector2 TextureSize { get; set; } = Vector2.Zero;
    }

    public abstract class FontShader<TFontShader, TFontShaderData> : Shader<TFontShader, TFontShaderData>, IFontShader
        where TFontShader : IFontShader
        where TFontShaderData : IFontShaderData, new()
    {
        EffectParameter _textColorParam;
        EffectParameter _textOutlineParam;
        EffectParameter _textureSizeParam;
        public FontShader(string path) : base(path)
        {

        }
        public override void Load()
        {
            base.Load();

            _textColorParam = _effect.FindParameter("TextColor");
            _textOutlineParam = _effect.FindParameter("TextOutline");
            _textureSizeParam = _effect.FindParameter("TextureSize");
        }
        public override void ApplyData(Renderer renderer, TFontShaderData data)
        {
            base.ApplyData(renderer, data);

            // Color.ToVector4 maps each byte channel to the range 0..1; for example, Color.Black
            // becomes (0, 0, 0, 1).
            _textColorParam?.SetValue(data.TextColor.ToVector4());
            _textOutlineParam?.SetValue(data.TextOutline.ToVector4());
            _textureSizeParam?.SetValue(data.TextureSize);
        }
    }
}
