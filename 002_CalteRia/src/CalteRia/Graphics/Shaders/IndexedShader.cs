/*
 * Palette-lookup shader: the data names a palette texture and a row index. ApplyData binds the
 * texture and turns the row index into a vertical texture coordinate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics.Playfield;

namespace CalteRia.Graphics.Shaders
{
    public class IndexedShaderData : ShaderData<IndexedShaderData>
    {
        public Texture2D PaletteTexture { get; set; }
        public int PaletteID { get; set; } = 0;
    }
    public class IndexedShader : Shader<IndexedShader, IndexedShaderData>
    {
        EffectParameter _paletteTextureParam;
        EffectParameter _paletteIDParam;
        public IndexedShader(string path) : base(path)
        {

        }
        public override void Load()
        {
            base.Load();

            _paletteTextureParam = _effect.FindParameter("PaletteTex");
            _paletteIDParam = _effect.FindParameter("PaletteID");
        }

        public override void ApplyData(Renderer renderer, IndexedShaderData data)
        {
            base.ApplyData(renderer, data);

            int paletteIndex = data.PaletteID;
            Texture2D paletteArray = data.PaletteTexture;

            _paletteTextureParam?.SetValue(paletteArray);

            // Half a texel is added to land on the centre of the row, then the result is
            // normalised by the texture height. For example, PaletteID 2 on a 16-pixel-high
            // palette gives (2 + 0.5) / 16 = 0.15625. This line requires PaletteTexture to be set.
            float uvPaletteIndex = (paletteIndex + 0.5f) / paletteArray.Height;

            _paletteIDParam?.SetValue(uvPaletteIndex);
        }
    }
}
