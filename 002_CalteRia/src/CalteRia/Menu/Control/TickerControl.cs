/*
 * A horizontal news ticker that scrolls the strings in Items from right to left in one font and
 * colour. Tick moves the shared scroll position _currentPos left by Speed times deltaTime. Render
 * lays messages end to end from that position until the visible width is filled, wrapping round
 * the list. Render also drops a message that has scrolled fully off the left edge by adding its
 * width back to _currentPos and advancing _startMessage. In the editor a placeholder label is
 * repeated across the width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics.Font;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static CalteRia.Graphics.Renderer;
using CalteRia.Scene;
using CalteRia.System.Localisation;
using Paris.System.Utilities;
using System.Collections.Concurrent;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class TickerControl : MenuObject
    {

        private TextCase _textCase = TextCase.Normal;
        /// <summary>
        /// Index into Items of the first message drawn; kept in range by Tick and Render when the
        /// list shrinks or wraps.
        /// </summary>
        private int _startMessage = 0;
        /// <summary>
        /// X coordinate of the left edge of message _startMessage; it only grows back when Render
        /// retires a message.
        /// </summary>
        private float _currentPos = 0;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Offset between messages.")]
        public float OffsetBetweenMessages { get; set; } = 12.5f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scroll speed of the text.")]
        public float Speed { get; set; } = 10;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Text color.")]
        public Color TextColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Draw text with this font.")]
        public FontID TextFont { get; set; } = new();

        public List<string> Items { get; set; }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (Items != null && Items.Count > 0)
            {
                _currentPos -= deltaTime * Speed;

                // Resets the start index if Items has become shorter than the stored index.
                if (_startMessage >= Items.Count)
                    _startMessage = 0;
            }
        }

        public override void Render()
        {
            base.Render();

            if (Items != null && Items.Count > 0)
            {
                var r = Renderer.Singleton;
                // The visible width is the active scene camera's width, or the screen width when
                // no scene is active.
                float width = Scene2d.Active == null ? r.ScreenSize.X : Scene2d.Active.CurrentCamera.Size.X;

                var p = Position2D;
                // Only X is replaced; Y keeps Position2D.Y. Rounding keeps text on whole pixels
                // while scrolling.
                p.X = (float)Math.Round(_currentPos);

                int it = _startMessage;
                while (p.X < width)
                {
                    string text = Items[it];

                    if (_textCase == TextCase.Uppercase)
                    {
                        Assert.Throw(!GameFont.ContainsSpecialCodePath(text),
                       "String with special code + TextCase.Uppercase not supported.");
                        text = text.ToUpper();
                    }
                    else if (_textCase == TextCase.Lowercase)
                    {
                        Assert.Throw(!GameFont.ContainsSpecialCodePath(text),
                        "String with special code + TextCase.Lowercase not supported.");
                        text = text.ToLower();
                    }

                    float messageWidth = r.MeasureString(TextFont.GetFontIndex(), text).X + OffsetBetweenMessages;

                    // Example: a message 87.5 wide plus a 12.5 gap gives width 100. At p.X = -101
                    // it ends at -1, so it is skipped, _currentPos rises by 100 and the next
                    // message becomes the first. p.X still advances, so the next message lands at
                    // -1 and this frame's layout does not jump.
                    if (messageWidth + p.X <= 0)
                    {
                        _currentPos += messageWidth;
                        _startMessage++;
                        if (_startMessage >= Items.Count)
                            _startMessage = 0;
                    }
                    else
                        r.DrawText(TextFont.GetFontIndex(), p, text, TextColor, Color.Black, 1, GetRenderPriority());

                    p.X += messageWidth;


                    // Wraps to the first item so the list repeats for as long as there is room
                    // left on screen.
                    it++;
                    if (it >= Items.Count)
                        it = 0;
                }
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            var r = Renderer.Singleton;
            var p = Position2D;
            p.X = 0;

            float width = Scene2d.Active == null ? r.ScreenSize.X : Scene2d.Active.CurrentCamera.Size.X;

            string text = "Ticker Control";

            if (_textCase == TextCase.Uppercase)
                text = text.ToUpper();
            else if (_textCase == TextCase.Lowercase)
                text = text.ToLower();

            while (p.X < width)
            {
                r.DrawText(TextFont.GetFontIndex(), p, text, TextColor,
                    Color.Black, 1, GetRenderPriority());

                p.X += r.MeasureString(TextFont.GetFontIndex(), text).X + OffsetBetweenMessages;

            }
        }
    }
}
