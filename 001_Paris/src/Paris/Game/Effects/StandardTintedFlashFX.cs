/*
 * Tinted flash for ordinary sprites, which passes only mode and colour to the shared
 * TintedFlashShader. Init takes that shader from GameContextManager outside editor mode. If Init
 * has not run, or ran in editor mode, BeginRender finds no shader and returns false. A true result
 * means the shader was pushed and EndRender must pop it.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
    public class StandardTintedFlashFX : TintedFlashFX
    {
        private TintedFlashShader _shader = null;
        private TintedFlashShaderData _shaderData = null;

        public override void Init()
        {
            if (!ContextManager.Singleton.EditorMode)
            {
                _shader = GameContextManager.Singleton.TintedFlashShader;
                _shaderData = _shader.CreateData();
            }
        }

        public override void Uninit()
        {
            _shader = null;
            _shaderData = null;
        }


        public override bool BeginRender(AnimatedObject2d anim)
        {
            Color? color;
            TintedFlashMode mode;
            GetCurrentShaderParameters(out color, out mode);

            // Returns false when the flash is inactive, when the colour is hidden at this moment
            // in a blink cycle, or when no shader was loaded.
            if (_active && color != null && _shader != null)
            {
                _shaderData.FlashMode = mode;
                _shaderData.FlashColor = (Color)color;
                Renderer.Singleton.Push(_shader, _shaderData);

                return true;
            }

            return false;
        }
    }
}
