/*
 * Tinted flash for palette-indexed sprites. Besides mode and colour, it passes the sprite's
 * palette texture and current palette row, so the shader can resolve indexed pixels before
 * tinting. Outside editor mode, Init takes the shared shader from GameContextManager and creates
 * its own data object. In editor mode both stay null, so BeginRender always returns false.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
    public class IndexedTintedFlashFX : TintedFlashFX
    {
        private IndexedTintedFlashShader _shader = null;
        private IndexedTintedFlashShaderData _shaderData = null;

        public override void Init()
        {
            if (!ContextManager.Singleton.EditorMode)
            {
                _shader = GameContextManager.Singleton.IndexedTintedFlashShader;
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
            // The base class decides the colour and mode for the current moment; a null colour
            // means this frame is drawn untinted.
            GetCurrentShaderParameters(out color, out mode);

            // When this returns true, the shader is on the renderer's stack and must be popped;
            // TintedFlashFX.Render does that through EndRender.
            if (_active && color != null && _shader != null)
            {
                _shaderData.FlashMode = mode;
                _shaderData.FlashColor = (Color)color;

                // The palette row comes from the animation's current texture ID, so the flash
                // follows palette swaps on the sprite.
                _shaderData.PaletteTexture = anim.AnimationData.PaletteTexture;
                _shaderData.PaletteID = anim.CurrentAnimationTextureID;
                Renderer.Singleton.Push(_shader, _shaderData);

                return true;
            }

            return false;
        }
    }
}
