/*
 * Wraps an XNA SpriteFont behind IFontInfo, loading it in one step and drawing or measuring text
 * through the framework's SpriteBatch and SpriteFont.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Controller;

namespace CalteRia.Graphics.Font
{
    public class SpriteFontInfo : IFontInfo
    {
        public int BaseLine { get { return 0; } }

        public int HeightFromBaseLine { get { return _heightFromBaseLine; } }

        /// <summary>
        /// The SpriteFont's float spacing is truncated to int, so 1.7 becomes 1.
        /// </summary>
        public int Spacing { get { return (int)_spriteFont.Spacing; } }

        public bool Loaded { get; private set; } = false;

        public float LoadingProgress { get; private set; } = 0f;

        public bool Load(string filename, bool multipleFrames = false)
        {
            // Sprite fonts load in a single call, so Loaded and full progress are set at once and
            // multipleFrames is ignored.
            _spriteFont = ContextManager.Singleton.LoadContent<SpriteFont>(filename);
            Loaded = true;
            LoadingProgress = 1f;
            return true;
        }

        /// <summary>
        /// Only position, color, scale and priority are used; fontIndex, controller and outline
        /// have no effect here, and text is drawn unrotated from its top-left origin.
        /// </summary>
        public void DrawText(Vector2 pos, int fontIndex, BaseController controller, string text, Color color, Color outline, float scale, float priority)
        {
            if (_spriteFont != null)
            {
                Renderer.Singleton.SpriteBatch.DrawString(_spriteFont,
                text,
                pos,
                color,
                0f,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                priority);
            }
        }

        public Vector2 MeasureString(int fontIndex, BaseController controller, string text, int start, int end)
        {
            if (_spriteFont != null)
            {
                // Measuring the whole string skips the Substring copy; otherwise end is exclusive,
                // so start 2 and end 5 measure the three characters at indices 2 to 4.
                if (start == 0 && end == text.Length)
                {
                    return _spriteFont.MeasureString(text);
                }
                else
                {
                    return _spriteFont.MeasureString(text.Substring(start, end - start));
                }

            }
            return Vector2.Zero;
        }

        public Vector2 MeasureString(int fontIndex, BaseController controller, string text)
        {
            if (_spriteFont != null)
            {
                return _spriteFont.MeasureString(text);
            }
            return Vector2.Zero;
        }

        public bool ContainsChar(char c)
        {
            return _spriteFont.Characters.Contains(c);
        }

        private SpriteFont _spriteFont = null;
        private int _heightFromBaseLine = 0;
    }
}
