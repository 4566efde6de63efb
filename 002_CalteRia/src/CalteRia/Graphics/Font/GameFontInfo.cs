/*
 * Wraps a GameFont content asset behind IFontInfo, so callers can load, draw and measure text
 * without touching the font directly. Loading happens either in one call or over repeated calls
 * that report progress in between. Drawing and measuring forward to the GameFont, and do nothing
 * or return zero until a font has been loaded.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Controller;

namespace CalteRia.Graphics.Font
{
    public class GameFontInfo : IFontInfo
    {
        /// <summary>
        /// Share of overall progress credited to reading the content; the remaining 0.8 is scaled
        /// by the font's own initialization progress.
        /// </summary>
        public const float LOAD_GAME_FONT_PROGRESS = 0.2f;

        public GameFont Font { get { return _gameFont; } }

        /// <summary>
        /// Baseline and height above it both report the font size, so a size-24 font gives 24 for
        /// each.
        /// </summary>
        public int BaseLine { get { return _gameFont.FontSize; } }

        public int HeightFromBaseLine { get { return _gameFont.FontSize; } }

        public int Spacing { get { return _gameFont.CharacterSpacing; } }

        public bool Loaded { get; private set; } = false;

        public float LoadingProgress { get; private set; } = 0f;

        public bool Load(string filename, bool multipleFrames = false)
        {
            // Multi-frame mode expects Load to be called repeatedly until it returns true: the
            // first call only reads the content and returns false, and each later call runs Init
            // again and updates progress.
            if (multipleFrames)
            {
                // If it hasn't been loaded, load content and set progress
                if (_gameFont == null)
                {
                    _gameFont = ContextManager.Singleton.LoadContent<GameFont>(filename);
                    LoadingProgress = LOAD_GAME_FONT_PROGRESS;
                    return false;
                }
                // If it has been loaded, but not initialized, initialize
                else
                {
                    Loaded = _gameFont.Init(multipleFrames);
                    // If the font reports 0.5 progress, overall progress is 0.2 + 0.5 * 0.8 = 0.6.
                    LoadingProgress = LOAD_GAME_FONT_PROGRESS + (_gameFont.LoadingProgress * (1f - LOAD_GAME_FONT_PROGRESS));
                    return Loaded;
                }
            }
            else
            {
                _gameFont = ContextManager.Singleton.LoadContent<GameFont>(filename);
                Loaded = _gameFont.Init(multipleFrames);
                LoadingProgress = 1f;
                return true;
            }
        }

        public void DrawText(Vector2 pos, int fontIndex, BaseController controller, string text, Color color, Color outline, float scale, float priority)
        {
            if (_gameFont != null)
                _gameFont.Render(pos, fontIndex, controller, text, color, outline, scale, priority);
        }

        public Vector2 MeasureString(int fontIndex, BaseController controller, string text, int start, int end)
        {
            if (_gameFont != null && text != null)
                return _gameFont.MeasureString(fontIndex, controller, text, start, end);
            return Vector2.Zero;
        }

        public Vector2 MeasureString(int fontIndex, BaseController controller, string text)
        {
            return MeasureString(fontIndex, controller, text, 0, text.Length);
        }

        public bool ContainsChar(char c)
        {
            return _gameFont.Glyphs.ContainsKey((int)c);
        }

        private GameFont _gameFont = null;
    }
}
