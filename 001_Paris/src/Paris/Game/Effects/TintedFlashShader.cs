/*
 * Wraps the plain tinted flash effect. Load looks up the FlashMode and FlashColor parameters by
 * name, and ApplyData writes the mode scaled by one half and the colour as an RGBA vector.
 * Parameters the effect lacks are skipped by the null-conditional calls.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
    public class TintedFlashShader : Shader<TintedFlashShader, TintedFlashShaderData>
    {
        private EffectParameter _flashModeParam = null;
        private EffectParameter _flashColorParam = null;


        public TintedFlashShader(string path) : base(path)
        {
        }

        public override void Load()
        {
            base.Load();

            _flashModeParam = _effect.FindParameter("FlashMode");
            _flashColorParam = _effect.FindParameter("FlashColor");
        }

        public override void ApplyData(Renderer renderer, TintedFlashShaderData data)
        {
            base.ApplyData(renderer, data);

            _flashModeParam?.SetValue((float)data.FlashMode / 2f);
            _flashColorParam?.SetValue(data.FlashColor.ToVector4());
        }
    }
}
