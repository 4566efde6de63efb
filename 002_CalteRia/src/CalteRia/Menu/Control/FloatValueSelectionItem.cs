/*
 * Provides a menu item that shows a label from the base text item plus a number that is drawn
 * right-aligned at ValueOffset. Left and right presses step the number by Increment and wrap
 * around at Min and Max. HandleMouseHover works out hit boxes for the two arrow textures and sets
 * hover and click flags. Tick reads those flags to fire presses, first immediately, then after an
 * initial delay, then at a faster repeat rate. Render draws the value and the arrows. It places
 * the arrows using the width of Max formatted, so they stay still while the value changes, and it
 * brightens whichever arrow is hovered.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.System.Localisation;
using System;
using Paris.System.Input;
using CalteRia.Context;
using static CalteRia.Graphics.Renderer;
using CalteRia.Types;
using Paris;

namespace CalteRia.Menu.Control
{
    public class FloatValueSelectionItem : TextSelectionItem
    {
        public float Value { get => _floatValue.Value; set => _floatValue.Value = value; }
        public string Format { get => _floatValue.Format; set => _floatValue.Format = value; }
        /// <summary>
        /// These bounds are not enforced when Value is assigned directly. Only PressedLeft and
        /// PressedRight wrap against them.
        /// </summary>
        public float Max { get; set; } = 100;
        public float Min { get; set; } = 0;
        public float Increment { get; set; } = 5;
        public Vector2 ValueOffset { get; set; } = Vector2.Zero;
        public Texture2D ArrowTexture { get; set; }
        /// <summary>
        /// Holds the number together with its format string, separate from the label text the base
        /// class renders.
        /// </summary>
        private FloatString _floatValue = new();//so this format is independent.

        public FloatValueSelectionItem(LocID locID, FontID fontID, Vector2 valueOffset,
                                        string format, Color selected, Color unselected, Color disabled)
            : base(locID, fontID, selected, unselected, disabled)
        {
            ValueOffset = valueOffset;
            _floatValue.Format = format;
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            // The value wraps to the opposite bound, not by the leftover amount. With Min 0, Max
            // 100 and Increment 5, a value of 0 gives -5, which becomes 100. A value of 3 gives
            // -2, which also becomes 100.
            float newValue = _floatValue.Value - Increment;
            if (newValue < Min)
            {
                newValue = Max;
            }
            _floatValue.Value = newValue;
            Changed = true;
        }
        public override void PressedRight()
        {
            base.PressedRight();
            // With Max 100 and Increment 5, a value of 98 gives 103, which wraps to Min (0). A
            // value of 95 gives exactly 100, which is kept.
            float newValue = _floatValue.Value + Increment;
            if (newValue > Max)
            {
                newValue = Min;
            }
            _floatValue.Value = newValue;
            Changed = true;
        }

        public override Rectangle GetSelectionZone(Vector2 pos, bool centered)
        {
            var stringSize = Renderer.Singleton.MeasureString(SelectedFont.GetFontIndex(), this.ToString());
            // When arrows are shown, the zone is widened to at least ValueOffset.X + 12. This
            // keeps the right-aligned value within the selectable area even when the label is
            // short.
            stringSize.X = Math.Max(stringSize.X, ValueOffset.X + (ShowArrows? 12 : 0));
            // Like the text controls, the rectangle's bottom edge is at the item's Y position, and
            // it extends upward by the string height.
            Rectangle rectangle = new((int)(pos.X + Position2D.X), (int)(pos.Y + Position2D.Y - stringSize.Y), (int)stringSize.X, (int)stringSize.Y);
            if (centered)
                rectangle.X -= (int)(stringSize.X / 2);
            return rectangle;
        }

        /// <summary>
        /// Hold timing in seconds. The first repeat comes 0.33 s after the initial click, and later
        /// repeats come every 0.08 s for as long as the arrow stays pressed.
        /// </summary>
        private const float MOUSE_ARROW_HOLD_REPEAT_DELAY = 0.08f;
        private const float MOUSE_ARROW_HOLD_INIT_DELAY = 0.33f;
        private float _mouseArrowHoldTimer;
        private float _arrowLeftFlash;
        private float _arrowRightFlash;
        private bool _mouseArrowHolding;

        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);
            // The flash timers count down every tick whatever the input. Render paints an arrow
            // white while its timer is positive.
            _arrowLeftFlash -= deltaTime;
            _arrowRightFlash -= deltaTime;
            if (selected && hovered)
            {
                if (MouseClickingLeftArrow)
                {
                    // The timer starts at 0, so the first tick of a click fires immediately and
                    // sets the timer to 0.33. After that it fires again at 0.33 s and then every
                    // 0.08 s. The timer is reset to the constant each time rather than adding to
                    // any leftover.
                    _mouseArrowHoldTimer -= deltaTime;
                    if (_mouseArrowHoldTimer <= 0)
                    {
                        PressedLeft();
                        if (!_mouseArrowHolding)
                            _mouseArrowHoldTimer = MOUSE_ARROW_HOLD_INIT_DELAY;
                        else
                            _mouseArrowHoldTimer = MOUSE_ARROW_HOLD_REPEAT_DELAY;
                        _mouseArrowHolding = true;
                    }
                    //pressed arrow
                }
                else if (MouseClickingRightArrow)
                {
                    _mouseArrowHoldTimer -= deltaTime;
                    if (_mouseArrowHoldTimer <= 0)
                    {
                        PressedRight();
                        if (!_mouseArrowHolding)
                            _mouseArrowHoldTimer = MOUSE_ARROW_HOLD_INIT_DELAY;
                        else
                            _mouseArrowHoldTimer = MOUSE_ARROW_HOLD_REPEAT_DELAY;
                        _mouseArrowHolding = true;
                    }
                }
                else
                {
                    // Releasing both arrows zeroes the timer, so the next click acts on its first
                    // tick again.
                    _mouseArrowHoldTimer = 0f;
                    _mouseArrowHolding = false;
                }
            }
            else
            {
                // When the item is not both selected and hovered, the mouse flags are cleared.
                // Without this, a click flag left over from HandleMouseHover would keep repeating
                // presses.
                MouseHoveringLeftArrow = MouseHoveringRightArrow = MouseClickingLeftArrow = MouseClickingRightArrow = false;
                _mouseArrowHoldTimer = 0f;
                _mouseArrowHolding = false;
            }
        }

        private bool MouseHoveringLeftArrow { get; set; }
        private bool MouseHoveringRightArrow { get; set; }
        private bool MouseClickingLeftArrow { get; set; }
        private bool MouseClickingRightArrow { get; set; }

        public override void HandleMouseHover(Vector2 mousePos, bool mouseClick, Vector2 pos, bool centered)//mouse hover & handle mouse clicks
        {
            base.HandleMouseHover(mousePos, mouseClick, pos, centered);
            // Text arrows drawn as "< >" have no hit boxes, so mouse arrow handling needs both
            // ShowArrows and a texture.
            if (!ShowArrows || ArrowTexture == null)
            {
                return;
            }
            FontID font = GetCurrentFont(false);
            Vector2 position = pos + Position2D + ValueOffset;

            // The value is right-aligned at position. Subtracting the width of Max formatted gives
            // the left edge of the widest possible value, which is the same anchor Render uses for
            // the arrows.
            Vector2 stringSize = Renderer.Singleton.MeasureString(font.GetFontIndex(), string.Format(_floatValue.Format, Max));
            position.X -= stringSize.X;
            // The left arrow sits 4 px left of that left edge and the right arrow 4 px past the
            // right edge. Both are raised by the texture height so they sit above the text
            // baseline.
            var arrowLPos = position + new Vector2(-4 - ArrowTexture.Width, -ArrowTexture.Height);
            var arrowRPos = position + new Vector2(4 + stringSize.X, -ArrowTexture.Height);

            // Each hit box is the arrow widened by 8 px toward the text. With a 10 px arrow, the
            // left box spans from 14 px left of the value's left edge to 4 px right of it, and the
            // right box mirrors this on the other side.
            Rectangle rectL = ParisMath.OffsetExt(new Rectangle(0 - 0, 0, ArrowTexture.Width + 8, ArrowTexture.Height), arrowLPos);
            Rectangle rectR = ParisMath.OffsetExt(new Rectangle(0 - 8, 0, ArrowTexture.Width + 8, ArrowTexture.Height), arrowRPos);

            // The flags are recomputed on every call, so only the mouse position and click state
            // passed in this frame count.
            MouseHoveringLeftArrow = false; MouseClickingLeftArrow = false;
            if (rectL.Contains(mousePos))
            {
                MouseHoveringLeftArrow = true;
                MouseClickingLeftArrow = mouseClick;
            }

            MouseHoveringRightArrow = false; MouseClickingRightArrow = false;
            if (rectR.Contains(mousePos))
            {
                MouseHoveringRightArrow = true;
                MouseClickingRightArrow = mouseClick;
            }
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);
            // The disabled look overrides the selected and unselected colours.
            Color color = selected ? SelectedColor : UnselectedColor;
            if (AppearDisabled) color = DisabledColor;
            string itemString = _floatValue.StringValue;
            if (ShowArrows)
            {
                if (ArrowTexture == null)
                {
                    // Without a texture, the arrows are rendered as text around the value instead.
                    itemString = string.Format("< {0} >", itemString);
                }
            }
            var renderer = Renderer.Singleton;
            var font = GetCurrentFont(selected);
            // This is the same Max-based width used in HandleMouseHover, so the drawn arrows line
            // up with their hit boxes.
            Vector2 stringSize = renderer.MeasureString(font.GetFontIndex(), string.Format(_floatValue.Format, Max));
            if (ShadowOffset != Vector2.Zero)
            {
                renderer.DrawTextAligned(font.GetFontIndex(),
                    pos + Position2D + ValueOffset + ShadowOffset, itemString, Color.Black, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority);
            }

            renderer.DrawTextAligned(font.GetFontIndex(),
                pos + Position2D + ValueOffset, itemString, color, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority);

            if (ArrowTexture != null)
            {
                Vector2 arrowPos = pos + Position2D + ValueOffset;
                arrowPos.X -= stringSize.X;

                Color colorArrowLeft = color;
                if (selected && MouseHoveringLeftArrow)
                {
                    var shapen = 0.15f;
                    // Hovering adds 0.15 × 255 = 38.25 to each channel, capped at 255 and
                    // truncated. For example, R 200 becomes 238 and R 230 becomes 255. Alpha is
                    // unchanged.
                    colorArrowLeft = new Color((int)Math.Min(colorArrowLeft.R + (255.0f * shapen), 255f),
                        (int)Math.Min(colorArrowLeft.G + (255.0f * shapen), 255f),
                        (int)Math.Min(colorArrowLeft.B + (255.0f * shapen), 255f), (int)colorArrowLeft.A);
                }
                if (_arrowLeftFlash > 0f)
                    colorArrowLeft = Color.White;

                Vector2 arrowLPos = arrowPos + new Vector2(-4 - ArrowTexture.Width, -ArrowTexture.Height);
                // A black copy is drawn at the arrow position and the coloured copy 1 px higher,
                // which gives the arrow a one-pixel shadow below it.
                renderer.DrawTexture(ArrowTexture, Vector2.Zero, Vector2.Zero, arrowLPos,
                        Vector2.Zero, Color.Black, renderPriority);
                renderer.DrawTexture(ArrowTexture, Vector2.Zero, Vector2.Zero, arrowLPos + new Vector2(0, -1),
                        Vector2.Zero,
                        colorArrowLeft, renderPriority);


                Color colorArrowRight = color;
                if (selected && MouseHoveringRightArrow)
                {
                    float shapen = 0.15f;
                    colorArrowRight = new Color((int)Math.Min(colorArrowRight.R + (255.0f * shapen), 255f),
                        (int)Math.Min(colorArrowRight.G + (255.0f * shapen), 255f),
                        (int)Math.Min(colorArrowRight.B + (255.0f * shapen), 255f), (int)colorArrowRight.A);
                }
                if (_arrowRightFlash > 0f)
                    colorArrowRight = Color.White;

                Vector2 arrowRPos = arrowPos + new Vector2(4 + stringSize.X, -ArrowTexture.Height);
                // The right arrow reuses the same texture mirrored horizontally, with the same
                // black-then-coloured shadow pair.
                renderer.DrawTexture(ArrowTexture, Vector2.Zero, Vector2.Zero, arrowRPos,
                        Vector2.Zero, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, Color.Black, renderPriority);
                renderer.DrawTexture(ArrowTexture, Vector2.Zero, Vector2.Zero, arrowRPos + new Vector2(0, -1),
                        Vector2.Zero, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally,
                        colorArrowRight, renderPriority);
            }
        }
    }
}
