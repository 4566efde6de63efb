/*
 * Menu object that draws two text segments on one line, with the second starting just past the
 * measured width of the first. Each segment has its own font, case, colors, scale and drop shadow,
 * but both share the alignment, the safe-frame setting and the render priority. A segment's text
 * is its override string when non-empty, otherwise its localized LocID, and FirstDisplayText or
 * SecondDisplayText then applies the case conversion. GetSize and GetSelectionZone size the pair
 * for menu selection, treating Position as the bottom edge of the zone. The constructor sets every
 * color, case, scale and override default, so a new control draws white text with a transparent
 * outline and no shadow offset.
 */
using System;
using System.Linq;
using System.Text;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.System.Input;
using System.ComponentModel;
using CalteRia.System.Localisation;
using CalteRia.Graphics.Font;
using System.Xml.Serialization;

namespace CalteRia.Menu.Control
{
    public class MenuDoubleTextControl : MenuObject
    {
        /// <summary>
        /// Applies to both segments, because Render passes this same alignment to both draw calls.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Alignement of firstText.")]
        public Renderer.Alignment TextAlignement { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Draw firstText with this font.")]
        public FontID FirstTextFont { get; set; } = new FontID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Affects rendering of firstText")]
        public TextCase FirstCase { get; set; }

        /// <summary>
        /// Defaults to the mnuConfirm key, as SecondText does, so an unconfigured control shows the
        /// same localized string twice.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("FirstText to draw.")]
        public LocID FirstText { get; set; } = new LocID("mnuConfirm");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("FirstText color.")]
        public Color FirstTextColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Outline color.")]
        public Color FirstOutlineColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Keep firstText in safe frame.")]
        public bool KeepInSafeFrame { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("FirstText scale.")]
        public float FirstScale { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Offset of drop shadow. (0,0 to have none")]
        public Vector2 FirstDropShadowOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Drop shadow color.")]
        public Color FirstDropShadowColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Overriding firstText. If not empty, will be used instead of localized FirstText.")]
        public string FirstOverrideString { get; set; }

        /// <summary>
        /// An empty override counts as unset, so setting FirstOverrideString to "" falls back to
        /// the localized FirstText.
        /// </summary>
        public string FirstRawDisplayText { get => !string.IsNullOrEmpty(FirstOverrideString) ? FirstOverrideString : FirstText.GetString(); }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Draw firstText with this font.")]
        public FontID SecondTextFont { get; set; } = new FontID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Affects rendering of firstText")]
        public TextCase SecondCase { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("FirstText to draw.")]
        public LocID SecondText { get; set; } = new LocID("mnuConfirm");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("FirstText color.")]
        public Color SecondTextColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Outline color.")]
        public Color SecondOutlineColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("FirstText scale.")]
        public float SecondScale { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Offset of drop shadow. (0,0 to have none")]
        public Vector2 SecondDropShadowOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Drop shadow color.")]
        public Color SecondDropShadowColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Overriding firstText. If not empty, will be used instead of localized FirstText.")]
        public string SecondOverrideString { get; set; }

        /// <summary>
        /// Follows the same fallback rule as FirstRawDisplayText, applied to SecondOverrideString
        /// and SecondText.
        /// </summary>
        public string SecondRawDisplayText { get => !string.IsNullOrEmpty(SecondOverrideString) ? SecondOverrideString : SecondText.GetString(); }

        public MenuDoubleTextControl()
        {
            TextAlignement = Renderer.Alignment.Left;
            FirstTextColor = Color.White;
            FirstOutlineColor = Color.Transparent;
            FirstDropShadowOffset = Vector2.Zero;
            FirstDropShadowColor = Color.Black;
            FirstCase = TextCase.Normal;
            FirstOverrideString = "";
            FirstScale = 1.0f;

            SecondTextColor = Color.White;
            SecondOutlineColor = Color.Transparent;
            SecondDropShadowOffset = Vector2.Zero;
            SecondDropShadowColor = Color.Black;
            SecondCase = TextCase.Normal;
            SecondOverrideString = "";
            SecondScale = 1.0f;
        }

        /// <summary>
        /// Returns null when the raw text is null, which makes GetSize and Render skip this
        /// segment. Otherwise Lowercase and Uppercase convert the whole string, and any other case
        /// returns it unchanged.
        /// </summary>
        public string FirstDisplayText
        {
            get
            {
                string result = FirstRawDisplayText;
                if (result == null)
                    return null;

                switch (FirstCase)
                {
                    case TextCase.Lowercase: return result.ToLower();
                    case TextCase.Uppercase: return result.ToUpper();
                    default: break;
                }

                return result;
            }
        }

        /// <summary>
        /// Mirrors FirstDisplayText, using SecondRawDisplayText and SecondCase.
        /// </summary>
        public string SecondDisplayText
        {
            get
            {
                string result = SecondRawDisplayText;
                if (result == null)
                    return null;

                switch (SecondCase)
                {
                    case TextCase.Lowercase: return result.ToLower();
                    case TextCase.Uppercase: return result.ToUpper();
                    default: break;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns Vector2.One as a placeholder when no renderer exists yet. A null segment keeps a
        /// zero size, so it adds nothing to the measurement.
        /// </summary>
        public Vector2 GetSize()
        {
            Renderer renderer = Renderer.Singleton;
            if (renderer == null)
            {
                return Vector2.One;
            }

            string firstText = FirstDisplayText;
            Vector2 firstSize = Vector2.Zero;
            if (firstText != null)
            {
                firstSize = renderer.MeasureString(FirstTextFont.GetFontIndex(), firstText) * FirstScale;
            }

            // Uses only height from second text. We can consider it will fit above.
            string secondText = SecondDisplayText;
            Vector2 secondSize = Vector2.Zero;
            if (secondText != null)
            {
                secondSize = renderer.MeasureString(SecondTextFont.GetFontIndex(), secondText) * SecondScale;
            }

            // The height is the taller of the two scaled segments: a first text 12 high at scale 1
            // and a second 8 high at scale 2 give 16.
            return new Vector2(firstSize.X + firstSize.Y + 1, MathF.Max(firstSize.Y, secondSize.Y));
        }

        /// <summary>
        /// Builds a bottom-anchored rectangle. With Position (100, 50) and size (60, 16) it covers
        /// Y 34 to 50; Centered alignment moves X left by half the width (to 70) and Right
        /// alignment by all of it (to 40). An exactly zero size gives an empty rectangle.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            Vector2 size = GetSize();

            if (size == Vector2.Zero)
            {
                return Rectangle.Empty;
            }

            Rectangle selectionZone = new Rectangle((int)Position.X, (int)(Position.Y - size.Y), (int)size.X, (int)size.Y);

            if (TextAlignement == Renderer.Alignment.Centered)
                selectionZone.X -= (int)(size.X / 2.0f);
            else if (TextAlignement == Renderer.Alignment.Right)
                selectionZone.X -= (int)size.X;

            return selectionZone;
        }

        public override void Render()
        {
            base.Render();
            Renderer renderer = Renderer.Singleton;

            string firstDisplayText = FirstDisplayText;
            // firstSize stays zero when the first text is null, so the second segment then starts
            // 1 pixel right of Position2D.
            Vector2 firstSize = Vector2.Zero;
            if (firstDisplayText != null)
            {
                // Measured at FirstScale to match what the draw call renders, so the second
                // segment starts 1 pixel past the first's scaled width. For example, a first text
                // 40 wide at scale 1.5 puts the second at Position2D plus (61, 0).
                firstSize = Renderer.Singleton.MeasureString(FirstTextFont.GetFontIndex(), firstDisplayText) * FirstScale;

                renderer.DrawTextAlignedDropShadow(FirstTextFont.GetFontIndex(),
                    Position2D,
                    FirstDropShadowOffset,
                    firstDisplayText,
                    FirstTextColor,
                    FirstOutlineColor,
                    FirstDropShadowColor,
                    TextAlignement,
                    FirstScale,
                    GetRenderPriority(),
                    KeepInSafeFrame);
            }


            string secondDisplayText = SecondDisplayText;
            if (secondDisplayText != null)
            {
                // Both segments use Position2D's Y, so they differ only in X.
                renderer.DrawTextAlignedDropShadow(SecondTextFont.GetFontIndex(),
                    Position2D + new Vector2(firstSize.X + 1, 0),
                    SecondDropShadowOffset,
                    secondDisplayText,
                    SecondTextColor,
                    SecondOutlineColor,
                    SecondDropShadowColor,
                    TextAlignement,
                    SecondScale,
                    GetRenderPriority(),
                    KeepInSafeFrame);
            }
        }
    }
}
