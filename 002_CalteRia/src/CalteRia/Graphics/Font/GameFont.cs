/*
 * Draws and measures text with a bitmap font: Glyphs maps characters to atlas rectangles, and Init
 * loads the atlas textures, either all at once or one per call. Render walks the string once,
 * breaking lines on '\n' and handling bracketed codes: [action=Name] draws the button combo bound
 * to an input action, [color=#..] and [/color] switch the color, [icon=Path] draws a cached
 * texture, and "[[" gives a literal '['. MeasureString walks the same codes to size the text. The
 * static Find*Code parsers return the distance to a code's closing ']', or -1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.System;
using Paris.System;
using Paris.System.Helper;
using Paris.System.Input;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Paris;

namespace CalteRia.Graphics.Font
{
    [ParisSerializable]
    [XmlInclude(typeof(Vector3))]
    [XmlInclude(typeof(Rectangle))]
    [XmlInclude(typeof(List<Vector2>))]
    [XmlInclude(typeof(List<Vector3>))]
    [XmlInclude(typeof(List<Rectangle>))]
    public class GameFont
    {
        /// <summary>
        /// Atlas textures, indexed by the texture IDs stored in Glyphs; Init appends them in ID
        /// order starting at 0, so a texture's list position equals its ID.
        /// </summary>
        private List<Texture2D> _textures = new List<Texture2D>();
        /// <summary>
        /// Scratch list that GetDefaultButtonsForAction fills for each [action=] code; Render and
        /// MeasureString share it instead of allocating one per code.
        /// </summary>
        private List<int> _tempButtonList = new List<int>();
        /// <summary>
        /// Static, so it applies to every GameFont; when set, icons are not drawn but still advance
        /// the pen by their width, which keeps the layout unchanged.
        /// </summary>
        static public bool DisableIconRendering { get; set; } = false;
        /// <summary>
        /// Base name of the atlas textures; the texture ID is appended before path normalization,
        /// so ID 2 loads TextureFilename + "2".
        /// </summary>
        public string TextureFilename { get; set; } = "";
        /// <summary>
        /// Keyed by the UTF-16 code unit of the character, as read from the string by int c =
        /// text[i].
        /// </summary>
        public Dictionary<int, FontGlyphInfo> Glyphs { get; set; } = [];
        public int CharacterSpacing { get; set; } = 0;
        /// <summary>
        /// Pixel advance for a space or a non-breaking space; Render multiplies it by scale while
        /// MeasureString uses it as is, and no CharacterSpacing is added after it.
        /// </summary>
        public int SpaceSize { get; set; } = 4;
        public int FontSize { get; set; } = 8;

        /// <summary>
        /// Fraction of the atlas textures loaded so far, from 0 to 1, set by Init.
        /// </summary>
        public float LoadingProgress { get; private set; } = 0.0f;


        /// <summary>
        /// -1 means the glyph scan has not run yet. Afterwards it holds the highest texture ID any
        /// glyph references, not a count, so Init loads _textureCount + 1 textures. If Glyphs is
        /// empty it stays -1, and the scan repeats on the next call.
        /// </summary>
        private int _textureCount = -1;
        /// <summary>
        /// Next texture ID to load in one-per-call mode; the value persists between Init calls.
        /// </summary>
        private int _currentTextureLoadingIndex = 0;
        /// <summary>
        /// Returns true once every texture is loaded. With multipleFrames, each call loads one
        /// texture: if the highest ID is 2, three calls set LoadingProgress to 1/3, 2/3 and 1, and
        /// only the third returns true. Otherwise all textures load in one call. An
        /// OutlineTextureID of -1 never raises the maximum, because the scan starts at -1.
        /// </summary>
        public bool Init(bool multipleFrames)
        {
            if(_textureCount == -1)
            {
                foreach (var pair in Glyphs.Values)
                {
                    _textureCount = Math.Max(_textureCount, pair.MainTextureID);
                    _textureCount = Math.Max(_textureCount, pair.OutlineTextureID);
                    _textureCount = Math.Max(_textureCount, pair.ShaderTextureID);
                }

                _currentTextureLoadingIndex = 0;
            }

            if(multipleFrames)
            {
                // Without a ContextManager nothing is added, but the index still advances, so
                // loading still finishes and progress reaches 1.
                if(ContextManager.Singleton != null)
                    _textures.Add(ContextManager.Singleton.LoadContent<Texture2D>(PathManager.NormalizePath(TextureFilename + _currentTextureLoadingIndex.ToString())));
                ++_currentTextureLoadingIndex;
                LoadingProgress = (float)_currentTextureLoadingIndex / (float)(_textureCount + 1);
                return _currentTextureLoadingIndex >= _textureCount + 1;
            }
            else
            {
                // Restarts at ID 0 so the single-call path loads the full set, whatever the
                // one-per-call path did before.
                _currentTextureLoadingIndex = 0;
                for (; _currentTextureLoadingIndex < _textureCount + 1; ++_currentTextureLoadingIndex)
                {
                    if (ContextManager.Singleton != null)
                        _textures.Add(ContextManager.Singleton.LoadContent<Texture2D>(PathManager.NormalizePath(TextureFilename + _currentTextureLoadingIndex.ToString())));
                }
                LoadingProgress = 1.0f;
            }
            return true;
        }

        /// <summary>
        /// Static cache shared by all fonts, so each action name gets one InputActionID object that
        /// repeated codes reuse.
        /// </summary>
        static private Dictionary<string, InputActionID> _inputActionList = [];
        static private InputActionID GetActionID(string name)
        {
            if (!_inputActionList.ContainsKey(name))
                _inputActionList.Add(name, new InputActionID(name));
            return _inputActionList[name];
        }


        /*
         * Color Notation: [color=#PPRRGGBB][/Color]
         * PP = Alpha channel (00-FF)
         * RR = Red channel (00-FF)
         * GG = Green channel (00-FF)
         * BB = Blue channel (00-FF)
         * 
         */

        public void Render(Vector2 pos, int fontIndex, global::CalteRia.Controller.BaseController controller, string text, 
            Color color, Color outline, float scale, float priority)
        {
            if (_textures == null)
                return;
            // Pen position: X grows with each glyph, button or icon, and a newline moves Y down
            // and resets X to pos.X.
            Vector2 curPos = pos;
            // Current glyph color, changed by color codes; the color parameter stays the target
            // that [/color] returns to.
            Color textColor = color;
            Renderer renderer = Renderer.Singleton;
            global::CalteRia.Graphics.Shaders.IFontShader fontShader = null;
            global::CalteRia.Graphics.Shaders.IFontShaderData fontShaderData = null;
            // A shader is used only when both the shader and its data are set. The data then
            // receives both colors and the size of texture 0, and a render state with that shader
            // is pushed for the whole string and popped at the end.
            if (renderer.CurrentFontShader != null && renderer.CurrentFontShaderData != null)
            {
                fontShader = renderer.CurrentFontShader;
                fontShaderData = renderer.CurrentFontShaderData;
                fontShaderData.TextColor = color;
                fontShaderData.TextOutline = outline;
                fontShaderData.TextureSize = new Vector2(_textures[0].Width, _textures[0].Height);
                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, fontShader, fontShaderData);
            }
            for (int i=0; i<text.Length; ++i)
            {
                int c = text[i];
                if (c == '\n')
                {
                    // Line height is the measured height of "A" in this font, so every line moves
                    // down by the same amount whatever glyphs it holds.
                    Vector2 mappedCharSize = renderer.MeasureString(fontIndex, "A");
                    curPos.Y += mappedCharSize.Y;
                    curPos.X = pos.X;
                    continue;
                }
                // Codes are tried in the order action, color, icon; each handler moves i to the
                // code's closing ']' so the loop increment steps past it.
                if (c == '[')
                {
                    // [action=Action]
                    {
                        string actionName;
                        int actionCodeSize = FindActionCode(i, text, out actionName);
                        if (actionCodeSize >= 0)
                        {
                            // Button images are drawn without the font shader: a state with no
                            // shader is pushed here and popped once the button is drawn.
                            if (fontShader != null)
                            {
                                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, null);
                            }
                            // Render the button image
                            // Find the button image associated to that action
                            InputActionID actionID = GetActionID(actionName);
                            GamePadButtonType buttonType;


                            // When no controller is given, bindings come from
                            // MenuController.DefaultController.
                            Controller.BaseController controllerToUse = controller != null ? controller : global::CalteRia.Controller.MenuController.DefaultController;
                            global::CalteRia.Controller.BaseController.GetDefaultButtonsForAction(controllerToUse, actionID, out buttonType, _tempButtonList);

                            // Get the size of the button image
                            Vector2 buttonSize = renderer.ButtonRender.MeasureButtonCombo(buttonType, _tempButtonList, fontIndex);
                            Vector2 mappedCharSize = renderer.MeasureString(fontIndex, "A");
                            // offset.Y is half the height difference, truncated, minus one: with
                            // "A" 10 pixels high and a combo 14 high, offset.Y is -3 and the combo
                            // is drawn 3 pixels below curPos.
                            Vector2 offset = new Vector2(0, (int)((mappedCharSize.Y - buttonSize.Y) / 2) - 1);
                            // With a text color of exactly black the combo is not drawn, yet its
                            // width is still added to the pen.
                            if (color != Color.Black)
                                renderer.ButtonRender.RenderButtonCombo(buttonType, _tempButtonList, fontIndex, curPos - offset, Renderer.Alignment.Left, color, priority, false);

                            i += actionCodeSize;
                            curPos.X += buttonSize.X;
                            if (fontShader != null)
                            {
                                renderer.Pop();
                            }
                            continue;
                        }
                    }
                    // [/color]
                    {
                        Color newColor = Color.White;
                        // The original color parameter is passed as the previous color, so
                        // [/color] returns to the caller's color rather than to an enclosing code,
                        // and a six-digit code keeps that color's alpha.
                        int colorCodeSize = FindColorCode(i, text, color, out newColor);
                        if (colorCodeSize >= 0)
                        {
                            // While the renderer forces a text color, color codes are consumed but
                            // change nothing.
                            if (!renderer.ForcedTextColor.HasValue)
                            {
                                textColor = newColor;
                                renderer.LastDrawTextColor = textColor;
                                // With a shader active, the new color goes into the shader data,
                                // and the shader state is popped and pushed again so the following
                                // glyphs use it.
                                if (fontShader != null)
                                {
                                    fontShaderData.TextColor = textColor;
                                    fontShader.ApplyData(renderer, fontShaderData);
                                    renderer.Pop();
                                    renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, fontShader, fontShaderData);
                                }
                            }
                            i += colorCodeSize;
                            continue;
                        }




                    }
                    // [icon=Filename]
                    {
                        string filename = "";
                        int iconCodeSize = FindIconCode(i, text, out filename);
                        if (iconCodeSize >= 0)
                        {
                            // FontManager.GetIcon loads the texture on first use and caches it by
                            // path.
                            Texture2D texture = Renderer.Singleton.FontManager.GetIcon(filename);
                            
                            Vector2 mappedCharSize = renderer.MeasureString(fontIndex, "A");
                            // With "A" 10 pixels high and a 16-pixel icon, offset.Y is 16 + (-3) +
                            // 1 = 14, so the icon is drawn at curPos moved up by 14.
                            Vector2 offset = new Vector2(0, texture.Height + (int)((mappedCharSize.Y - texture.Height) / 2) + 1);

                            if(!DisableIconRendering)
                                renderer.DrawTexture(texture, Vector2.Zero, Vector2.Zero, curPos - offset, Vector2.Zero, Color.White, priority);

                            
                            i += iconCodeSize;
                            curPos.X += texture.Width;
                            continue;
                        }
                    }

                    // No code matched: "[[" is drawn as one '[' by skipping to the second bracket,
                    // while a lone '[' falls through and is drawn as a glyph if the font has one.
                    if (i + 1 < text.Length)
                    {
                        if(text[i+1] == '[')
                        {
                            ++i;
                            c = text[i];
                        }

                    }

                }
                if (c == ' ' || c == 160) // 160 is the non-breaking space
                {
                    // Spaces never draw and get no CharacterSpacing or Kerning.
                    curPos.X += SpaceSize * scale;
                }
                else
                {
                    // Code points 12540 (U+30FC) and 8211 (U+2013, en dash) fall back to '-' when
                    // the font lacks them.
                    if((c == 12540 || c == 8211) && !Glyphs.ContainsKey(c))
                        c = '-';


                    if (c == 183 && !Glyphs.ContainsKey(c)) // if middle dot, alternate with Katakana middle dot if necessary
                        c = 12539;

                    // Characters missing from Glyphs are skipped with no advance.
                    if (Glyphs.ContainsKey(c))
                    {
                        var character = Glyphs[c];

                        Vector2 vecOffsetY = new Vector2(0, character.OffsetY * scale);

                        if (fontShader == null)
                        {
                            // The outline is drawn only when the glyph has an outline texture and
                            // the outline color is not fully transparent. It is drawn before the
                            // main glyph, so the glyph sits on top.
                            if (character.OutlineTextureID >= 0 && outline.A > 0)
                            {
                                Rectangle outlineRect = character.OutlineZone;
                                Vector2 addOutlineOffset = Vector2.Zero;
                                // For a translucent outline after a non-space character, the
                                // outline's leftmost source column is dropped and the draw moves
                                // one pixel right, so the remaining pixels stay where they were.
                                if(outline.A < 255 && i > 0 && text[i-1] != ' ')
                                {
                                    outlineRect.X++;
                                    outlineRect.Width--;
                                    addOutlineOffset.X++;
                                }
                                renderer.DrawTexture(_textures[character.OutlineTextureID], outlineRect, curPos + vecOffsetY + addOutlineOffset, Vector2.Zero, 0, scale, SpriteEffects.None, outline, priority);
                            }
                            renderer.DrawTexture(_textures[character.MainTextureID], character.Zone, curPos + vecOffsetY, Vector2.Zero, 0, scale, SpriteEffects.None, textColor, priority);
                        }
                        else
                        {
                            // Shader path: one white draw from the shader texture; the shader
                            // applies the text and outline colors from its data.
                            renderer.DrawTexture(_textures[character.ShaderTextureID], character.ShaderZone, curPos + vecOffsetY, Vector2.Zero, 0, scale, SpriteEffects.None, Color.White, priority);
                        }
                        // The advance always uses Zone.Width, even for the shader draw; spacing
                        // and kerning are added unless this is the last character of the whole
                        // string.
                        curPos.X += character.Zone.Width * scale;
                        if (i < text.Length - 1)
                            curPos.X += (CharacterSpacing + character.Kerning) * scale;
                    }
                }
            }

            // Pops the shader state pushed before the loop.
            if (fontShader != null)
            {
                renderer.Pop();
            }
        }

        /// <summary>
        /// Measures text[start..end), with end exclusive, in unscaled pixels. Width is the widest
        /// line, including button and icon widths. Each newline adds the height of "A", and a glyph
        /// raises the height only when its Zone.Height exceeds the running total. For "AB\nCD" with
        /// 10-pixel glyphs, the height becomes 10, then 20 after the newline, and C and D leave it
        /// at 20.
        /// </summary>
        public Vector2 MeasureString(int fontIndex, global::CalteRia.Controller.BaseController controller, string text, int start, int end)
        {
            Renderer renderer = Renderer.Singleton;
            Vector2 measure = Vector2.Zero;
            float maxWidth = 0.0f;
            for(int i=start; i< end; ++i)
            {
                int c = text[i];
                if (c == '\n')
                {
                    Vector2 mappedCharSize = renderer.MeasureString(fontIndex, "A");
                    measure.Y += mappedCharSize.Y;
                    // End of line: keep the widest line so far and measure the next one from zero.
                    measure.X = Math.Max(measure.X, maxWidth);
                    maxWidth = 0;
                    continue;
                }
                if (c == '[')
                {
                    // [action=Action]
                    {
                        string actionName;
                        int actionCodeSize = FindActionCode(i, text, out actionName);
                        if(actionCodeSize >= 0)
                        {
                            // Find the button image associated to that action
                            InputActionID actionID = GetActionID(actionName);
                            GamePadButtonType buttonType;

                            global::CalteRia.Controller.BaseController controllerToUse = controller != null ? controller : global::CalteRia.Controller.MenuController.DefaultController;
                            global::CalteRia.Controller.BaseController.GetDefaultButtonsForAction(controllerToUse, actionID, out buttonType, _tempButtonList);

                            // Get the size of the button image
                            Vector2 buttonSize = renderer.ButtonRender.MeasureButtonCombo(buttonType, _tempButtonList, fontIndex);

                            i += actionCodeSize;
                            maxWidth += buttonSize.X;
                            continue;
                        }
                    }
                    // [/color]
                    {
                        Color color = Color.White;
                        // Color codes are skipped and take no width.
                        int colorCodeSize = FindColorCode(i, text, Color.White, out color);
                        if (colorCodeSize >= 0)
                        {
                            i += colorCodeSize;
                            continue;
                        }
                    }
                    {
                        string filename = "";
                        int iconCodeSize = FindIconCode(i, text, out filename);
                        if (iconCodeSize >= 0)
                        {
                            Texture2D texture = Renderer.Singleton.FontManager.GetIcon(filename);
                            i += iconCodeSize;
                            maxWidth += texture.Width;
                            continue;
                        }
                    }
                    // Same "[[" handling as Render.
                    if (i + 1 < text.Length)
                    {

                        if(text[i+1] == '[')
                        {
                            ++i;
                            c = text[i];
                        }
                    }

                }
                if (c == ' ' || c == 160) // 160 is the non-breaking space
                {
                    maxWidth += SpaceSize;
                }
                else
                {
                    if ((c == 12540 || c == 8211) && !Glyphs.ContainsKey(c))
                        c = '-';

                    if (Glyphs.ContainsKey(c))
                    {
                        var character = Glyphs[c];
                        maxWidth += character.Zone.Width;
                        if(character.Zone.Height > measure.Y)
                        {
                            measure.Y = character.Zone.Height;
                        }
                        // The test uses text.Length rather than end, so the glyph at end - 1 still
                        // gets spacing when the string continues past end.
                        if (i < text.Length - 1)
                            maxWidth += CharacterSpacing + character.Kerning;
                    }
                }
            }
            measure.X = Math.Max(measure.X, maxWidth);

            return measure;
        }

        /// <summary>
        /// True when some '[' is followed by "icon=", in any case, with at least one more character
        /// after it; the closing ']' is not checked.
        /// </summary>
        public static bool ContainsSpecialCodePath(string text)
        {
            for (int i = 0; i < text.Length; ++i)
            {
                int c = text[i];
                if (c == '[')
                {
                    // [icon=Path\\Filename]
                    if (text.Length > i + 6 && text.Substring(i + 1, 5).Equals("icon=", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Returns the full length of the bracketed code at offset, brackets included, or 0 when
        /// offset is not on '[' or no ']' follows. "[icon=x]" at 0 gives 8, one more than the
        /// Find*Code helpers return for the same code.
        /// </summary>
        public static int GetSpecialCodeLength(int offset, string text)
        {
            int length = 0;
            if(offset < text.Length)
            {
                if (text[offset] == '[')
                {
                    offset++;
                    length++;
                    while (offset < text.Length)
                    {
                        if (text[offset] == ']')
                        {
                            break;
                        }

                        offset++;
                        length++;
                    }
                    if (offset < text.Length)
                    {
                        if (text[offset] == ']')
                        {
                            offset++;
                            length++;
                            return length;
                        }
                    }
                }
            }
            return 0;


        }
        /// <summary>
        /// Returns the distance from start to the closing ']' and the text between "icon=" and that
        /// bracket: "[icon=ab]" gives 8 and "ab". Returns -1 with an empty name when there is no
        /// icon code or no ']'. start must be a valid index, since text[start] is read before any
        /// range check.
        /// </summary>
        public static int FindIconCode(int start, string text, out string icon)
        {
            icon = "";
            int i = start;

            if (text[i] == '[')
            {
                // [icon=Path\\Filename]
                if (text.Length > i + 6 && text.Substring(i + 1, 5).Equals("icon=", StringComparison.OrdinalIgnoreCase))
                {
                    i += 6;

                    int iconStart = i;
                    while (text.Length > i)
                    {
                        if (text[i] == ']')
                        {
                            icon = text.Substring(iconStart, i - iconStart);
                            return i - start;
                        }
                        i++;
                    }
                }
            }
            return -1;
        }



        // [action=Action]   <= Action, for example, InputAction.DefaultActionX of the control item used by the game option menu
        public static int FindActionCode(int start, string text, out string action)
        {
            action = "";
            int i = start;

            if (text.Length > 0)
            {
                if (i < text.Length && text[i] == '[')
                {
                    // [action=Action]
                    if (text.Length > i + 8 && text.Substring(i + 1, 7).Equals("action=", StringComparison.OrdinalIgnoreCase))
                    {
                        i += 8;
                        int actionStart = i;
                        while (text.Length > i)
                        {
                            if (text[i] == ']')
                            {
                                action = text.Substring(actionStart, i - actionStart);
                                return i - start;
                            }
                            i++;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Parses "[color=#" followed by either eight hex digits, alpha first, or six, chosen by
        /// where ']' sits, and returns the distance to that ']': 16 or 14. The six-digit form keeps
        /// previousColor's alpha. "[/color]" returns 7 and previousColor. With no match, color is
        /// previousColor and the result is -1.
        /// </summary>
        public static int FindColorCode(int start, string text, Color previousColor, out Color color)
        {
            color = previousColor;
            int i = start;

            // [color=#PPRRGGBB] or [color=#RRGGBB]
            if (text[i] == '[' && text.Length > i + 8 && text.Substring(i + 1, 7).Equals("color=#", StringComparison.OrdinalIgnoreCase))
            {
                i += 8;
                bool hasAlpha = text.Length > i + 8 && text[i + 8] == ']';
                if (hasAlpha || (text.Length > i + 6 && text[i + 6] == ']'))
                {
                    if (hasAlpha)
                    {
                        // Each channel is two hex digits, high digit first: "80" gives (8 << 4) +
                        // 0 = 128.
                        color.A = (byte)((ParisMath.HexToByte(text[i]) << 4) + ParisMath.HexToByte(text[i + 1]));
                        i += 2;
                    }
                    color.R = (byte)((ParisMath.HexToByte(text[i]) << 4) + ParisMath.HexToByte(text[i + 1]));
                    i += 2;
                    color.G = (byte)((ParisMath.HexToByte(text[i]) << 4) + ParisMath.HexToByte(text[i + 1]));
                    i += 2;
                    color.B = (byte)((ParisMath.HexToByte(text[i]) << 4) + ParisMath.HexToByte(text[i + 1]));
                    i += 2;
                    return i - start;
                }
            }
            else if (text.Length > i + 7 && text.Substring(i + 1, 7).Equals("/color]", StringComparison.OrdinalIgnoreCase))
            {
                // [/color]
                color = previousColor;
                return 7;
            }
            return -1;
        }

        /// <summary>
        /// Returns the color left by the last color code in the text, or null when there is none.
        /// Each parse starts from white, so "[color=#FF0000]ab" gives opaque red, and a trailing
        /// [/color] gives white.
        /// </summary>
        static public Color? EndLineColor(string text)
        {
            Color? color = null;
            for (int i = 0; i < text.Length; ++i)
            {
                Color newColor = Color.White;
                int len = FindColorCode(i, text, Color.White, out newColor);
                if (len >= 0)
                {
                    color = newColor;
                    i += len;
                }
            }
            return color;
        }
    }
}
