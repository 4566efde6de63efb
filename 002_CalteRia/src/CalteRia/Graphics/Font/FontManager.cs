using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using Paris.System.Helper;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalteRia.Graphics.Font
{
    /// <summary>
    /// Holds loaded fonts by index and by name. It loads the font list one step per LoadFonts call,
    /// so a loading screen can show LoadingProgress.
    /// </summary>
    public class FontManager
    {
        private List<IFontInfo> _fonts = [];
        private Dictionary<string,int> _fontIndexesByName = [];
        private Dictionary<string, Texture2D> _icons = [];
        private Queue<string> _fontsToLoad = null;
        /// <summary>
        /// Stays -1 until InitFonts runs.
        /// </summary>
        private int _totalFontsToLoadCount = -1;
        IFontInfo _currentLoadingFont = null; // if not null, then a font is currently loading
        private string _currentLoadingFontPath = null;

        public float LoadingProgress { get; private set; } = 0.0f;
        public const float LOAD_FONT_LIST_PROGRESS = 0.05f; // Loading font list progress is taking 5% of the total loading progress

        public int FontCount { get => _fonts.Count; }
        public IEnumerable<string> FontNames { get => _fontIndexesByName.Keys; }

        /// <summary>
        /// Only queues the paths. Nothing loads until LoadFonts is called repeatedly.
        /// </summary>
        public void InitFonts(string filename)
        {
            FontList fonts = ContextManager.Singleton.LoadContent<FontList>(filename);
            List<string> filepaths = fonts.Items.Select(x => x.Path).ToList();

            _totalFontsToLoadCount = filepaths.Count;

            _fontsToLoad = new Queue<string>(filepaths);

            // font list has been loaded, loading progress is 5%
            LoadingProgress = LOAD_FONT_LIST_PROGRESS;
        }

        /// <summary>
        /// Each icon path is loaded once and kept for the lifetime of the manager.
        /// </summary>
        public Texture2D GetIcon(string path)
        {
            string normalizedPath = path;
            if(!_icons.ContainsKey(path))
            {
                Texture2D icon = ContextManager.Singleton.LoadContent<Texture2D>(path);
                _icons.Add(normalizedPath, icon);
            }
            return _icons[path];
        }

        /// <summary>
        /// Call once per frame until it returns true. Each call does one of three things: start the
        /// next font (loading nothing yet), advance the current font by one step, or finish it.
        /// </summary>
        public bool LoadFonts()
        {
            // no more fonts to load!
            if ((_fontsToLoad == null || _fontsToLoad.Count == 0) && _currentLoadingFont == null)
                return true;

            // no more font is loading, let's create one to load with the next dequeued filename
            if (_currentLoadingFont == null)
            {
                _currentLoadingFontPath = _fontsToLoad.Dequeue();
                // create sprite and game fonts all the same and let LoadFont method cast the appropriate font with appropriate info
                string ext = Path.GetExtension(_currentLoadingFontPath).ToLower();
                // Only ".spritefont" picks SpriteFontInfo. Every other extension, .json included,
                // gets a GameFontInfo.
                switch (ext)
                {
                    case ".spritefont":
                        _currentLoadingFont = new SpriteFontInfo();
                        break;
                    default:
                        _currentLoadingFont = new GameFontInfo();
                        break;
                }
                //Trim the extension and the settings part for json settings file if any
                _currentLoadingFontPath = PathManager.RemoveFileExtension(_currentLoadingFontPath);

                // loading progress for this font is 0%, but we nonetheless compute again the total font loading progress now that a new font is queued
                ComputeLoadingProgress();

                return false;
            }
            // make sure the incoming font is OK
            else if (LoadFont(_currentLoadingFont, _currentLoadingFontPath, true))
            {
                // new font has been loaded completely, add it to the vector and let current loading font be null for next font to be loaded
                AddFont(_currentLoadingFont, _currentLoadingFontPath);
                _currentLoadingFont = null;

                // new font has been loaded, recompute loading progress
                ComputeLoadingProgress();

                // Returns true on the same call that finishes the last queued font, with no extra
                // call needed.
                return _fontsToLoad.Count == 0;
            }
            // font is not loaded completely yet, compute total loading progress
            else
            {
                ComputeLoadingProgress();
                return false;
            }
        }

        private bool LoadFont(IFontInfo font, string path, bool multipleFrames = false)
        {
            return font.Load(path, multipleFrames);
        }

        /// <summary>
        /// The font is appended before its name is registered. A second font with the same name
        /// makes Dictionary.Add throw, and the font is left in _fonts without a name.
        /// </summary>
        private int AddFont(IFontInfo font, string path)
        {
            _fonts.Add(font);

            path = PathManager.NormalizePath(path.Replace("\\", "/"));
            string fontName = PathManager.GetFilename(path, true);

            int settingsIndex = fontName.LastIndexOf("Settings");
            if (settingsIndex >= 0)
            {
                fontName = fontName.Remove(settingsIndex);
            }
            _fontIndexesByName.Add(fontName, _fonts.Count-1);

            return _fonts.Count - 1;
        }

        /// <summary>
        /// Loads in a single call, bypassing the queue and LoadingProgress.
        /// </summary>
        public int AddSpriteFont(string path)
        {
            SpriteFontInfo font = new SpriteFontInfo();
            LoadFont(font, path);
            return AddFont(font, path);
        }

        public int AddGameFont(string path)
        {
            GameFontInfo font = new GameFontInfo();
            LoadFont(font, path);
            return AddFont(font, path);
        }

        public void DrawText(Vector2 pos, int fontIndex, global::CalteRia.Controller.BaseController controller, string text, Color color, Color outline, float scale, float priority)
        {
            if (text == null)
                return;

            GetFontInfo(fontIndex).DrawText(pos,  fontIndex, controller, text, color, outline, scale, priority);
        }

        public Vector2 MeasureString(int fontIndex, global::CalteRia.Controller.BaseController controller, string text, int start, int end)
        {
            return string.IsNullOrEmpty(text) 
                ? Vector2.Zero 
                : GetFontInfo(fontIndex).MeasureString(fontIndex, controller, text, start, end);
        }

        public Vector2 MeasureString(int fontIndex, global::CalteRia.Controller.BaseController controller, string text)
        {
            return string.IsNullOrEmpty(text)
                ? Vector2.Zero
                : GetFontInfo(fontIndex).MeasureString(fontIndex, controller, text);
        }

        public IFontInfo GetFontInfo(int fontIndex)
        {
            // Only the upper bound is asserted. A negative index fails in the list indexer
            // instead.
            Assert.Throw(fontIndex < _fonts.Count, "Invalid font");
            return _fonts[fontIndex];
        }


        /// <summary>
        /// Unknown names fall back to font 0, the same default FontID uses for an empty ID.
        /// </summary>
        public int GetFontIndex(string fontName)
        {
            if (_fontIndexesByName.TryGetValue(fontName, out int fontIndex))
            {
                return fontIndex;
            }
            return 0;
        }

        public bool FontContainsChar(int fontIndex, char c)
        {
            return GetFontInfo(fontIndex).ContainsChar(c);
        }


        /// <summary>
        /// Out-of-range indexes give false instead of throwing, unlike GetFontInfo.
        /// </summary>
        public bool IsFontLoaded(int fontIndex)
        {
            return _fonts != null && _fonts.Count > fontIndex && _fonts[fontIndex].Loaded;
        }

        public void ComputeLoadingProgress()
        {
            LoadingProgress = LOAD_FONT_LIST_PROGRESS;   // start with a loading progress of LOAD_FONT_LIST_PROGRESS, the percentage for just loading the list
            // Example: 4 fonts give 0.95 / 4 = 0.2375 per font. With 2 still queued and the
            // current font half done, progress is 0.05 + (4 - 2 - 1) * 0.2375 + 0.5 * 0.2375 =
            // 0.40625. The -1 is there because the font being loaded has already left the queue.
            float percentagePerFont = 1.0f / _totalFontsToLoadCount * (1.0f - LOAD_FONT_LIST_PROGRESS);
            // each full loaded font are worth percentagePerFont, the last one being loaded is already worth a loading progress of percentagePerFont 
            // multiplied by its internal resources (here textures) loading progress
            LoadingProgress += (_totalFontsToLoadCount - _fontsToLoad.Count - 1) * percentagePerFont;
            // Once the last font finishes (queue empty, nothing current), this reaches 0.05 + 3 *
            // 0.2375 + 0.2375 = 1.0.
            LoadingProgress += _currentLoadingFont == null ? percentagePerFont : _currentLoadingFont.LoadingProgress * percentagePerFont;
        }
    }
}
