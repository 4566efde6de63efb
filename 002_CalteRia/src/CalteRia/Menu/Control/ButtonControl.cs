/*
 * Draws a prompt made of the controller button glyphs for a menu action, followed by a text label.
 * The label comes from OverrideString when it is non-empty and otherwise from the localized Text.
 * DisplayText then applies Case and caches the result. Render uses GetWidth for alignment and
 * resolves the buttons for the current controller, falling back to the default one. It draws an
 * optional shadow, then the text, then the button combo lined up vertically against the text. The
 * union of text and combo becomes the selection zone. On a touch controller the control hides
 * itself instead.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Font;
using CalteRia.Graphics;
using Paris.System.Input;
using Microsoft.Xna.Framework.Input;
using System.ComponentModel;
using CalteRia.Data;
using CalteRia.System.Localisation;
using CalteRia.System;
using CalteRia.Controller;
using Paris.System.Utilities;

namespace CalteRia.Menu.Control
{
    public class ButtonControl : MenuObject
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Draw text with this font.")]
        public FontID TextFont { get; set; } = new FontID();
        /// <summary>
        /// A zero vector turns off the shadow pass in Render.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Offset of drop shadow. (0,0 to have none")]
        public Vector2 DropShadowOffset { get; set; } = new Vector2(0, 1.0f);
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Color of the inner portion of the drop shadow.")]
        public Color DropShadowColor { get; set; } = Color.Black;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Color of the outline portion of the drop shadow.")]
        public Color DropShadowOutlineColor { get; set; } = Color.Transparent;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Outline color.")]
        public Color OutlineColor { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Button to display.")]
        public MenuAction Action { get; set; } = MenuAction.Accept;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Affects rendering of text")]
        public TextCase Case { get; set; } = TextCase.Normal;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Text color.")]
        public Color TextColor { get; set; } = Color.White;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Text to draw.")]
        public LocID Text { get; set; } = new LocID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Alignement of text.")]
        public Renderer.Alignment Alignement { get; set; } = Renderer.Alignment.Left;
        /// <summary>
        /// Written only by Render, so GetSelectionZone returns an empty rectangle until the first
        /// visible draw.
        /// </summary>
        Rectangle _selectionRect = new Rectangle();
        /// <summary>
        /// GetWidth adds this to the measured width, while Render places the text directly after
        /// the button combo.
        /// </summary>
        public const int BUTTON_TEXT_OFFSET = 2;
        /// <summary>
        /// A reused buffer that GetDefaultButtonsForAction fills, shared by Render and GetWidth.
        /// </summary>
        List<int> _tempButtonList = new();
        string _overrideString = "";

        /// <summary>
        /// The cache is valid only while it is non-empty and matches both the Case and the
        /// Text.Index that produced it.
        /// </summary>
        TextCase _cacheCase = TextCase.Normal;
        int _cacheId = -1;
        string _displayTextCache = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Overriding text. If not empty, will be used instead of localized Text.")]
        public string OverrideString
        {
            get => _overrideString;
            set
            {
                // OverrideString is not part of the cache key, so the cache is cleared here when
                // the value actually changes.
                if (_overrideString != value)
                {
                    _displayTextCache = "";
                    _overrideString = value;
                }
            }
        }

        public string RawDisplayText
        {
            get => !string.IsNullOrEmpty(OverrideString) ? OverrideString : Text.GetString();
        }

        public string DisplayText
        {
            get
            {
                // An empty result is never treated as a hit, so an empty label is rebuilt on every
                // call.
                if (!string.IsNullOrEmpty(_displayTextCache) && _cacheId == Text.Index && _cacheCase == Case)
                    return _displayTextCache;

                _displayTextCache = RawDisplayText;
                // A null raw string is returned as null and leaves the cache null, so the next
                // call recomputes it.
                if (_displayTextCache == null)
                    return null;

                switch (Case)
                {
                    case TextCase.Lowercase:
                        // Strings containing a special code path are refused for case changes
                        // through Assert.Throw, not converted.
                        Assert.Throw(!GameFont.ContainsSpecialCodePath(_displayTextCache), "String with special code + TextCase.Lowercase not supported.");
                        _displayTextCache = _displayTextCache.ToLower();
                        break;
                    case TextCase.Uppercase:
                        Assert.Throw(!GameFont.ContainsSpecialCodePath(_displayTextCache), "String with special code + TextCase.Uppercase not supported.");
                        _displayTextCache = _displayTextCache.ToUpper();
                        break;
                }
                // The key is stored after conversion, so later calls with the same Case and
                // Text.Index return the converted string.
                _cacheCase = Case;
                _cacheId = Text.Index;
                return _displayTextCache;
            }
        }

        public override void OnLanguageChanged()
        {
            base.OnLanguageChanged();
            // A new language keeps the same Text.Index but changes the string, so the cache must
            // be dropped.
            _displayTextCache = "";
        }

        public override void Render()
        {
            base.Render();
            Renderer renderer = Renderer.Singleton;
            // The full width, buttons included, drives the alignment. Centered with width 45
            // shifts left by (int)45 / 2 = 22, and Right shifts by the full 45.
            float width = GetWidth();
            Vector2 pos = Position2D;
            EngineSettings settings = EngineSettings.Singleton;
            Vector2 displayOffset = settings.ButtonDisplayTextOffset;
            switch (Alignement)
            {
                case Renderer.Alignment.Centered:
                    pos.X -= (int)width / 2;
                    break;
                case Renderer.Alignment.Right:
                    pos.X -= width;
                    break;
                default:
                    break;
            }
            MenuController currentController = renderer.ButtonRender.CurrentController;
            // With a touch controller nothing is drawn and Visible is set to false. Nothing in
            // this method sets it back.
            if (currentController != null && currentController.GetControllerType() == ParisInputType.Touch)
            {
                Visible = false;
            }
            else
            {
                GamePadButtonType button;
                // Without a current controller, both the controller and the action ID come from
                // MenuController.DefaultController. This fills button and _tempButtonList.
                BaseController.GetDefaultButtonsForAction(currentController == null ? MenuController.DefaultController : currentController, 
                    currentController != null ? currentController.GetActionIDFromMenuAction(Action) : MenuController.DefaultController.GetActionIDFromMenuAction(Action),
                    out button, _tempButtonList);
                Vector2 buttonSize = renderer.ButtonRender.MeasureButtonCombo(button, _tempButtonList, TextFont.GetFontIndex());
                // The combo keeps the left edge, and the text starts after the combo width.
                Vector2 buttonPos = pos;
                pos.X += buttonSize.X;
                Vector2 offset = Vector2.Zero;
                string s = DisplayText;
                Vector2 stringSize = renderer.MeasureString(TextFont.GetFontIndex(), s);
                if (DropShadowOffset != Vector2.Zero)
                {
                    // The forced text colour is cleared so the shadow takes DropShadowColor. Both
                    // it and the icon flag are restored after the shadow pass.
                    Color? previousTextColor = renderer.ForcedTextColor;
                    renderer.ForcedTextColor = null;
                    // Keep button icons out of the shadow text.
                    bool backIconRender = GameFont.DisableIconRendering;
                    GameFont.DisableIconRendering = true;
                    renderer.DrawTextAligned(TextFont.GetFontIndex(), pos + DropShadowOffset + displayOffset, s, DropShadowColor, DropShadowOutlineColor, Renderer.Alignment.Left, 1.0f, GetRenderPriority());
                    renderer.ForcedTextColor = previousTextColor;
                    GameFont.DisableIconRendering = backIconRender;
                }
                renderer.DrawTextAligned(TextFont.GetFontIndex(), pos + displayOffset, s, TextColor, OutlineColor, Renderer.Alignment.Left, 1.0f, GetRenderPriority());
                // Half the height difference between text and combo, rounded up, is subtracted
                // from the combo's Y. Text 16 high and combo 11 high give ceil(2.5) = 3, so the
                // combo is drawn 3 pixels higher.
                offset = new Vector2(0, (float)global::System.Math.Ceiling((stringSize.Y - buttonSize.Y) / 2f));
                Rectangle buttonComboRect = renderer.ButtonRender.RenderButtonCombo(button, _tempButtonList, TextFont.GetFontIndex(), buttonPos - offset, Renderer.Alignment.Left, TextColor, GetRenderPriority());

                _selectionRect.X = (int)pos.X;
                // The text rectangle sits above pos.Y by the text height, and is then merged with
                // the rectangle the combo returned.
                _selectionRect.Y = (int)(pos.Y - stringSize.Y);
                _selectionRect.Width = (int)stringSize.X;
                _selectionRect.Height = (int)stringSize.Y;
                _selectionRect = Rectangle.Union(_selectionRect, buttonComboRect);
            }
        }

        /// <summary>
        /// Adds the text width, skipped for an empty label, to the combo width and
        /// BUTTON_TEXT_OFFSET. It resolves the buttons again and overwrites _tempButtonList.
        /// </summary>
        public float GetWidth()
        {
            float width = 0;
            if (DisplayText.Length > 0)
                width = Renderer.Singleton.MeasureString(TextFont.GetFontIndex(), DisplayText).X;

            MenuController currentController = Renderer.Singleton.ButtonRender.CurrentController;
            GamePadButtonType button;
            BaseController.GetDefaultButtonsForAction(currentController == null ? MenuController.DefaultController : currentController,
                currentController != null ? currentController.GetActionIDFromMenuAction(Action) : MenuController.DefaultController.GetActionIDFromMenuAction(Action), out button, _tempButtonList);
            
            width += Renderer.Singleton.ButtonRender.MeasureButtonCombo(button, _tempButtonList, TextFont.GetFontIndex()).X + BUTTON_TEXT_OFFSET;
            return width;
        }

        /// <summary>
        /// Returns the rectangle recorded by the last Render, so it can lag behind changes made
        /// since then.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            return _selectionRect;
        }
    }
}
