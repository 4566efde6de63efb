/*
 * Wraps the indexed flash effect. Load must run before ApplyData, because Load looks up the four
 * effect parameters by name. A parameter the effect lacks stays null, and the null-conditional
 * calls then skip it.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;
using System;

namespace Paris.Game.Effects
{
    public class IndexedTintedFlashShader : Shader<IndexedTintedFlashShader, IndexedTintedFlashShaderData>
    {
        private EffectParameter _flashModeParam = null;
        private EffectParameter _flashColorParam = null;
        private EffectParameter _paletteTextureParam = null;
        private EffectParameter _paletteIDParam = null;


        public IndexedTintedFlashShader(string path) : base(path)
        {
        }

        public override void Load()
        {
            base.Load();

            _flashModeParam = _effect.FindParameter("FlashMode");
            _flashColorParam = _effect.FindParameter("FlashColor");
            _paletteTextureParam = _effect.FindParameter("PaletteTex");
            _paletteIDParam = _effect.FindParameter("PaletteID");
        }

        public override void ApplyData(Renderer renderer, IndexedTintedFlashShaderData data)
        {
            base.ApplyData(renderer, data);

            // Scales the mode enum into a float for the effect: an enum value of 1 becomes 0.5 and
            // a value of 2 becomes 1.0.
            _flashModeParam?.SetValue((float)data.FlashMode / 2f);
            _flashColorParam?.SetValue(data.FlashColor.ToVector4());

            var paletteIndex = data.PaletteID;
            var paletteTexture = data.PaletteTexture;
            // A missing palette only writes the palette ID to the console, and drawing continues.
            if (paletteTexture == null)
            {
                Console.WriteLine("paletteID {0}", paletteIndex);
            }
            _paletteTextureParam?.SetValue(paletteTexture);
            // Without a texture there is no height to divide by, so the PaletteID parameter keeps
            // its previous value.
            if (paletteTexture != null)
            {
                // Converts the row index into a texture coordinate at the centre of that row. For
                // example, row 3 of a 16-row palette gives (3 + 0.5) / 16 = 0.21875.
                var paletteIDU = (paletteIndex + 0.5f) / paletteTexture.Height;
                _paletteIDParam?.SetValue(paletteIDU);
            }
        }
    }
}
