/*
 * Per-draw values for the indexed flash shader: the flash mode, a colour that defaults to opaque
 * red, a palette texture that defaults to null, and a palette row that defaults to 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics.Shaders;

namespace Paris.Game.Effects
{
    public class IndexedTintedFlashShaderData : ShaderData<TintedFlashShaderData>
    {
        public TintedFlashMode FlashMode { get; set; }
        public Color FlashColor { get; set; } = new Color(1f, 0, 0, 1f);
        public Texture2D PaletteTexture { get; set; } = null;
        public int PaletteID { get; set; } = 1;
    }
}
