/*
 * Per-draw values for the plain flash shader: a mode and a colour that defaults to opaque red.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
    public class TintedFlashShaderData : ShaderData<TintedFlashShaderData>
    {
        public TintedFlashMode FlashMode { get; set; }
        public Color FlashColor { get; set; } = new Color(1f, 0, 0, 1f);
    }
}
