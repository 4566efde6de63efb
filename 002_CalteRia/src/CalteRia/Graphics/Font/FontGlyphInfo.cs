/*
 * Per-glyph layout data for GameFont: source rectangles in the main, outline and shader textures,
 * the texture index each one uses, a vertical draw offset, and kerning added to the glyph's
 * advance.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Font
{
    public class FontGlyphInfo
    {
        public FontGlyphInfo() {}

        public FontGlyphInfo(Rectangle zone, Rectangle outlineZone, Rectangle shaderZone, int offsetY)
        {
            Zone = zone;
            OutlineZone = outlineZone;
            ShaderZone = shaderZone;
            OffsetY = offsetY;
        }


        public Rectangle Zone { get; set; }
        public Rectangle OutlineZone { get; set; }

        public Rectangle ShaderZone { get; set; }
        public int Kerning { get; set; } = 0;

        public int MainTextureID { get; set; } = 0;
        public int ShaderTextureID { get; set; } = 0;
        /// <summary>
        /// A negative value means the glyph has no outline, and GameFont.Render then skips the
        /// outline pass.
        /// </summary>
        public int OutlineTextureID { get; set; } = -1;
        public int OffsetY { get; set; }
    }
}
