/*
 * A menu entry that shows a line of text, localised or literal, and picks its font, fill colour
 * and outline colour from three states: selected, unselected and disabled-looking.
 * GetSelectionZone measures the text to give the clickable rectangle. Render resolves the colours
 * and font, dims the text when it is both hovered and selected, draws an optional black shadow and
 * then the text, and can add a lock icon after it. Every measurement and draw goes through
 * ToString, so localisation lookup and case conversion are applied in the same way everywhere.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.Graphics.Font;
using static CalteRia.Graphics.Renderer;
using CalteRia.System.Localisation;
using Paris.System.Utilities;
using System;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class TextSelectionItem : SelectionItem
    {
        /// <summary>
        /// When this is non-empty, ToString uses its localised string and ignores Text.
        /// </summary>
        public LocID TextLocId { get; set; } = new();
        public FontID SelectedFont { get; set; } = new();
        public FontID UnselectedFont { get; set; } = new();
        public FontID DisabledFont { get; set; } = new();
        public Vector2 TextOffset { get; set; } = Vector2.Zero;
        public Color SelectedColor { get; set; } = Color.White;
        public Color UnselectedColor { get; set; } = Color.White;
        public Color DisabledColor { get; set; } = Color.White;
        public Color OutlineSelectedColor { get; set; } = Color.Transparent;
        public Color OutlineUnselectedColor { get; set; } = Color.Transparent;
        public Color OutlineDisabledColor { get; set; } = Color.Transparent;
        /// <summary>
        /// Used for drawing and hit-testing only when the caller does not ask for centring; a
        /// centred request always wins over this value.
        /// </summary>
        public Alignment Alignement { get; set; } = Alignment.Left;
        public TextCase Case { get; set; } = TextCase.Normal;
        public bool ParentHidesSelection = false;

        /// <summary>
        /// When true, Render splits the text on '\n' and lays out every line after the first
        /// relative to the first line's size.
        /// </summary>
        public bool IsMultilineCentered { get; set; } = false;

        /// <summary>
        /// One font is used for all three states; set SelectedFont, UnselectedFont or DisabledFont
        /// afterwards to vary them.
        /// </summary>
        public TextSelectionItem(string text, 
                                    FontID fontID, 
                                 Color selectedColor,
                                 Color unselectedColor,
                                 Color disabledColor,
                                 bool locked = false)
        {
            Text = text;
            SelectedFont = fontID;
            UnselectedFont = fontID;
            DisabledFont = fontID;
            SelectedColor = selectedColor;
            UnselectedColor = unselectedColor;
            DisabledColor = disabledColor;
            Locked = locked;
        }

        /// <summary>
        /// Text is left empty, so the displayed string comes from locID through ToString.
        /// </summary>
        public TextSelectionItem(LocID locID,
                                    FontID fontID,
                                 Color selectedColor,
                                 Color unselectedColor,
                                 Color disabledColor,
                                 bool locked = false) : this("", fontID, selectedColor, unselectedColor, disabledColor, locked)
        {
            TextLocId = locID;
        }

        public string Text { get; set; }
        public Texture2D LockTexture { get; set; }

        /// <summary>
        /// Returns the rectangle used for hit-testing, measured with the font for the unselected
        /// state, or the disabled font when the item appears disabled. The zone's bottom edge sits
        /// at the anchor, pos plus Position2D, and the text extends upward. TextOffset is not
        /// included here.
        /// </summary>
        public override Rectangle GetSelectionZone(Vector2 pos, bool centered)
        {
            FontID fID = GetCurrentFont(false);
            Vector2 textSize = Renderer.Singleton.MeasureString(fID.GetFontIndex(), ToString());

            Rectangle selectionZone = new Rectangle(
                (int)(pos.X + Position2D.X),
                (int)(pos.Y + Position2D.Y - textSize.Y),
                (int)textSize.X,
                (int)textSize.Y
                );
            // Example: 80x20 text at pos (100,50) with Position2D zero and centring gives X = 100
            // - 40 = 60, Y = 50 - 20 = 30, size 80x20. Right alignment would give X = 20.
            if (centered || Alignement == Alignment.Centered)
                selectionZone.X -= (int)textSize.X / 2;
            else if (Alignement == Alignment.Right)
                selectionZone.X -= (int)textSize.X;

            return selectionZone;
        }

        /// <summary>
        /// The disabled look takes priority over selection, so a disabled item never shows
        /// SelectedColor.
        /// </summary>
        public virtual Color GetCurrentColor(bool selected)
        {
            if (AppearDisabled)
            {
                return DisabledColor;
            }
            else if (selected)
            {
                return SelectedColor;
            }
            else
            {
                return UnselectedColor;
            }
        }
        public virtual Color GetCurrentOutlineColor(bool selected)
        {
            if (AppearDisabled)
            {
                return OutlineDisabledColor;
            }
            else if (selected)
            {
                return OutlineSelectedColor;
            }
            else
            {
                return OutlineUnselectedColor;
            }
        }
        /// <summary>
        /// Unlike the colour getters, selection is checked first, so an item that is selected but
        /// appears disabled keeps SelectedFont.
        /// </summary>
        public FontID GetCurrentFont(bool selected)
        {
            if (selected)
            {
                return SelectedFont;
            }
            else if (AppearDisabled)
            {
                return DisabledFont;
            }
            else
            {
                return UnselectedFont;
            }
        }
        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);

            Color color = GetCurrentColor(selected);
            Color colorBorder = GetCurrentOutlineColor(selected);
            FontID font = GetCurrentFont(selected);

            // Hovered and selected text is darkened to 90% per channel with alpha kept. For
            // example R=200 becomes 180, so the highlight dims slightly under the mouse.
            if (IsMouseOver(pos, centered) && selected)
            {
                float mul = .9f;
                color = new Color((int)Math.Max(color.R * mul, 0),
                    (int)Math.Max(color.G * mul, 0),
                    (int)Math.Max(color.B * mul, 0),
                    color.A);
            }

            Vector2 p = pos + TextOffset + Position2D;

            // All lines use the first line's measured size. Each later line is placed half of the
            // first line's width to the right and i line heights down, then drawn centred, so it
            // is centred under the first line's midpoint.
            if (IsMultilineCentered)
            {
                string[] lines = ToString().Split('\n');
                Vector2 lsize = Renderer.Singleton.MeasureString(font.GetFontIndex(),
                    lines[0]);

                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    Vector2 lp = Vector2.Zero;

                    if (i > 0)
                    {
                        lp.X = lsize.X * .5f;
                        lp.Y = lsize.Y * i;
                        // centered is a local copy of the argument. Once set here, it stays true
                        // for the rest of Render, including the lock icon position below.
                        centered = true;
                    }

                    // The shadow is drawn in black at ShadowOffset before the main text, and only
                    // when the offset is non-zero.
                    if (ShadowOffset.Length() > 0)
                        Renderer.Singleton.DrawTextAligned(font.GetFontIndex(),
                                        p + lp + ShadowOffset,
                                        line,
                                        Color.Black,
                                        Color.Transparent,
                                        centered ? Alignment.Centered : Alignement, 1, renderPriority);
                    Renderer.Singleton.DrawTextAligned(font.GetFontIndex(),
                                    p + lp,
                                    line,
                                    color,
                                    colorBorder,
                                    centered ? Alignment.Centered : Alignement, 1, renderPriority);
                }
            }
            else
            {
                if (ShadowOffset.Length() > 0)
                    Renderer.Singleton.DrawTextAligned(font.GetFontIndex(),
                                    p + ShadowOffset,
                                    ToString(),
                                    Color.Black,
                                    Color.Black,
                                    centered ? Alignment.Centered : Alignement, 1, renderPriority);
                Renderer.Singleton.DrawTextAligned(font.GetFontIndex(),
                                p,
                                ToString(),
                                color,
                                colorBorder,
                                centered ? Alignment.Centered : Alignement, 1, renderPriority);
            }

            // The lock icon needs both Locked and a LockTexture; with either missing nothing extra
            // is drawn.
            if (Locked && LockTexture != null)
            {
                Vector2 textSize = Renderer.Singleton.MeasureString(font.GetFontIndex(), ToString());

                // The icon is placed to the right of the text by the full measured width, or half
                // of it when centred, then 5 pixels further right. It is raised by its own height
                // minus 5.
                Renderer.Singleton.DrawTexture(LockTexture, 
                    Vector2.Zero, 
                    Vector2.Zero,
                    p + Vector2.UnitX * textSize * (centered ? .5f : 1) + new Vector2(5, -LockTexture.Height + 5), 
                    Vector2.Zero, 
                    Color.White,
                    renderPriority);
            }
        }

        /// <summary>
        /// Chooses the localised string when TextLocId is set, otherwise Text, then applies Case.
        /// ToLower and ToUpper use the current culture's casing rules.
        /// </summary>
        public override string ToString()
        {
            string str = TextLocId.IsEmpty ? Text : TextLocId.GetString();

            switch (Case)
            {
                case TextCase.Lowercase:
                    // Case conversion is refused through an assertion when the string contains the
                    // font's special codes, so those codes are never changed in case.
                    Assert.Throw(!GameFont.ContainsSpecialCodePath(str),
                        "String with special code + TextCase.Lowercase not supported.");
                    return str.ToLower();
                case TextCase.Uppercase:
                    Assert.Throw(!GameFont.ContainsSpecialCodePath(str),
                       "String with special code + TextCase.Uppercase not supported.");
                    return str.ToUpper();
            }
            return str;
        }
    }
}
