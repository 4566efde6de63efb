/*
 * Menu object that draws a single text. The text is a localized LocID unless OverrideString is
 * non-empty, optionally lower- or upper-cased, and drawn with outline, drop shadow, scale,
 * alignment and a word-wrap width. GetSize and GetSelectionZone measure the same display text that
 * Render draws, treating Position as the bottom of the text. Init can link the text to a sibling
 * touch button found by name through the parent. Render then moves the text down while that button
 * is pressed and up for multi-line text. Clone gives the copy its own font and text identifier
 * objects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;
using CalteRia.System.Input;
using System.ComponentModel;
using CalteRia.System.Localisation;
using CalteRia.Graphics.Font;
using System.Xml.Serialization;
using System;

namespace CalteRia.Menu.Control
{
    public class MenuTextControl : MenuObject
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Draw text with this font.")]
        public FontID TextFont { get; set; } = new FontID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Text to draw.")]
        public LocID Text { get; set; } = new LocID("mnuConfirm");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Keep text in safe frame.")]
        public bool KeepInSafeFrame { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Max width for word wrap.")]
        public float MaxWidth { get; set; } = 0;

        public MenuTextControl()
        {
            TextColor = Color.White;
            TextAlignement = Renderer.Alignment.Left;
            OutlineColor = Color.Transparent;
            DropShadowOffset = Vector2.Zero;
            DropShadowColor = Color.Black;
            Case = TextCase.Normal;
            OverrideString = "";
            Scale = 1.0f;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Affects rendering of text")]
        public TextCase Case { get; set; }


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Text color.")]
        public Color TextColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Outline color.")]
        public Color OutlineColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Text scale.")]
        public float Scale { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Alignement of text.")]
        public Renderer.Alignment TextAlignement { get; set; }


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Offset of drop shadow. (0,0 to have none")]
        public Vector2 DropShadowOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Drop shadow color.")]
        public Color DropShadowColor { get; set; }


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Overriding text. If not empty, will be used instead of localized Text.")]
        public string OverrideString { get; set; }


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Name of the touch button control linked to the text")]
        public string LinkedTouchButtonControl { get; set; }

        /// <summary>
        /// Resolved once in Init from LinkedTouchButtonControl. It stays null when there is no
        /// parent or no name, which turns off both render offsets.
        /// </summary>
        TouchButtonControl _linkedTouchButtonControl = null;


        /// <summary>
        /// An empty override counts as unset, so setting OverrideString to "" falls back to the
        /// localized Text.
        /// </summary>
        public string RawDisplayText { get => !string.IsNullOrEmpty(OverrideString) ? OverrideString : Text.GetString(); }
        public string DisplayText
        {
            get
            {
                string result = RawDisplayText;
                if (result == null)
                    return null;

                // Strings in which GameFont finds a special code are asserted to use
                // TextCase.Normal. The assertion runs before the case conversion.
                switch (Case)
                {
                    case TextCase.Lowercase: Paris.System.Utilities.Assert.Throw(!GameFont.ContainsSpecialCodePath(result), "String with special code + TextCase.Lowercase not supported."); return result.ToLower();
                    case TextCase.Uppercase: Paris.System.Utilities.Assert.Throw(!GameFont.ContainsSpecialCodePath(result), "String with special code + TextCase.Uppercase not supported."); return result.ToUpper();
                    default: break;
                }

                return result;
            }
        }

        public Vector2 GetSize()
        {
            // Returns zero for null text, which GetSelectionZone turns into an empty rectangle,
            // and a one-pixel placeholder when no renderer exists yet.
            string displayText = DisplayText;

            if (displayText == null)
                return Vector2.Zero;
            else
                if (Renderer.Singleton != null)
                return Renderer.Singleton.MeasureString(TextFont.GetFontIndex(), displayText) * Scale;
            else
                return Vector2.One;
        }

        public override Rectangle GetSelectionZone()
        {
            Vector2 size = GetSize();

            if (size == Vector2.Zero)
            {
                return Rectangle.Empty;
            }

            // Position is the bottom edge: with Position (100, 50) and size (40, 12) the zone
            // spans Y 38 to 50. Centered alignment moves X to 80 and Right alignment moves it to
            // 60.
            Rectangle selectionZone = new Rectangle((int)Position.X, (int)(Position.Y - size.Y), (int)size.X, (int)size.Y);

            if (TextAlignement == Renderer.Alignment.Centered)
                selectionZone.X -= (int)(size.X / 2.0f);
            else if (TextAlignement == Renderer.Alignment.Right)
                selectionZone.X -= (int)size.X;

            return selectionZone;
        }

        public override void Init()
        {
            base.Init();

            // The lookup needs the parent, so it happens in Init rather than in the constructor.
            // The named child is cast to TouchButtonControl.
            if (Parent != null && !string.IsNullOrWhiteSpace(LinkedTouchButtonControl))
            {
                _linkedTouchButtonControl = (TouchButtonControl)Parent.GetChildObject(LinkedTouchButtonControl);
            }
        }

        /// <summary>
        /// pressOffsetApplied moves pressed text 3 pixels down, and newLineOffsetApplied lifts
        /// multi-line text 6 pixels up; Render uses each only when a touch button is linked.
        /// </summary>
        Vector2 pressOffsetApplied = new Vector2(0, 3);
        Vector2 newLineOffsetApplied  = new Vector2(0, -6);

        public override void Render()
        {
            base.Render();

            Renderer renderer = Renderer.Singleton;
            string displayText = DisplayText;

            if (displayText == null)
                return;

            // The two offsets add up, so pressed multi-line text ends at (0, -3).
            Vector2 pressOffset = _linkedTouchButtonControl != null && _linkedTouchButtonControl.IsBeingPressed ? pressOffsetApplied : Vector2.Zero;
            pressOffset += _linkedTouchButtonControl != null && displayText.Contains("\n") ? newLineOffsetApplied : Vector2.Zero;

            renderer.DrawTextAlignedDropShadow(TextFont.GetFontIndex(),
                        Position2D + pressOffset,
                        DropShadowOffset,
                        displayText,
                        TextColor,
                        OutlineColor,
                        DropShadowColor,
                        TextAlignement,
                        Scale,
                        GetRenderPriority(),
                        KeepInSafeFrame,
                        MaxWidth);
        }

        public override MenuObject Clone()
        {
            // TextFont and Text are replaced with their own Clone results, giving the copy
            // separate FontID and LocID objects from this control.
            MenuTextControl c = (MenuTextControl)base.Clone();
            c.TextFont = (FontID)TextFont.Clone();
            c.Text = (LocID)Text.Clone();

            return c;
        }
    }
}
