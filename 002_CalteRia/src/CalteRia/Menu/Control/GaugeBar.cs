/*
 * Draws a horizontal fill bar over an optional background texture, filled to a ratio supplied by
 * the caller. SetRatio either sets the ratio immediately or starts an animation toward it. Tick
 * then eases from the start value to the target along a cubic ease-in curve. Render sizes the bar
 * to BarRegion.Width times the current ratio and draws either the bar texture or a flat BarColor
 * box. Setting a texture path loads the texture through the context manager, except while that
 * manager is serializing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using System;
using System.ComponentModel;
using Paris;

namespace CalteRia.Menu.Control
{
    public class GaugeBar : MenuObject
    {
        /// <summary>
        /// The three values start at 1, so a new gauge shows full until SetRatio is called.
        /// _previousValue is the start point of the current animation.
        /// </summary>
        private float _currentValue = 1f;
        private float _previousValue = 1f;
        private float _targetValue = 1f;
        private float _animationTimer = 0f;
        private float _animationDuration = 0f;

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Texture file path for the background.")]
        public string BackgroundPath { 
            get => _backgroundPath;
            set
            {
                _backgroundPath = value;
                // Loading is skipped while serializing, so deserialising a path only stores the
                // string.
                if (!string.IsNullOrEmpty(_backgroundPath) && !ContextManager.Singleton.Serializing)
                {
                    _backgroundTexture = ContextManager.Singleton.LoadContent<Texture2D>(_backgroundPath);
                }
            }
        }
        private string _backgroundPath = "";
        private Texture2D _backgroundTexture = null;

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Texture file path for the bar. If BarRegion is empty when this is set, its Width & Height will be set to this texture's Width & Height.")]
        public string BarPath
        {
            get => _barPath;
            set
            {
                _barPath = value;
                if (!string.IsNullOrEmpty(_barPath) && !ContextManager.Singleton.Serializing)
                {
                    _barTexture = ContextManager.Singleton.LoadContent<Texture2D>(_barPath);

                    // Auto-sizing happens only when the region is still empty. Assigning BarPath
                    // after a non-empty BarRegion keeps that region, while assigning BarRegion
                    // afterward overrides the texture-derived size.
                    if (_barRegion.IsEmpty)
                        _barRegion = new Rectangle(0, 0, _barTexture.Width, _barTexture.Height);
                }
            }
        }
        private string _barPath = "";
        private Texture2D _barTexture = null;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Bar region. X & Y act as render position offsets from the Background. Width is the max width of the bar.")]
        public Rectangle BarRegion
        {
            get => _barRegion;
            set
            {
                _barRegion = value;
            }
        }
        private Rectangle _barRegion = new();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Bar color if no texture is set.")]
        public Color BarColor { get; set; } = Color.Red;

        public override Rectangle GetSelectionZone()
        {
            // Unlike the text controls, this zone starts at Position and extends downward. It
            // defaults to 10x10 when there is no background texture.
            return new((int)Position.X, (int)Position.Y, _backgroundTexture == null ? 10 : _backgroundTexture.Width,
                _backgroundTexture == null ? 10 : _backgroundTexture.Height);
        }

        public override void Reset()
        {
            base.Reset();//very important!
            // Reset stops any running animation but leaves the current value where it was.
            _animationDuration = 0f;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (_animationDuration > 0)
            {
                _animationTimer += deltaTime;
                // Cubing the linear progress makes the bar start slowly and then speed up. Halfway
                // through the duration, progress 0.5 becomes 0.125, so the bar has covered one
                // eighth of the distance.
                var amount = ParisMath.Clamp(_animationTimer / _animationDuration, 0f, 1f);
                amount = amount * amount * amount;
                if (amount >= 1f)
                {
                    // On completion, all three values are set to the target, so the next animated
                    // SetRatio starts from this point.
                    _previousValue = _currentValue = _targetValue;
                }
                else
                {
                    _currentValue = ParisMath.Lerp(_previousValue, _targetValue, amount);
                }
            }
        }

        public void SetRatio(float ratio, float animate = 0f)
        {
            // An animate value of 0 jumps straight to the ratio. Any other value is used as the
            // animation's duration in seconds, measured against the deltaTime sums in Tick.
            if (animate == 0f)
            {
                _previousValue = _currentValue = _targetValue = ratio;
            }
            else
            {
                if (_targetValue != ratio)
                {
                    // A new start point is taken only when no animation is in progress, meaning
                    // current equals target. While an animation is running, the earlier start
                    // point is kept. The same ratio as the current target is ignored.
                    if (_currentValue == _targetValue)
                    {
                        _previousValue = _currentValue;
                    }
                    _targetValue = ratio;
                    _animationDuration = animate;
                    _animationTimer = 0f;
                }

            }
        }

        public override void Render()
        {
            base.Render();
            var renderer = Renderer.Singleton;

            if (_backgroundTexture != null)
                renderer.DrawTexture(_backgroundTexture, Vector2.Zero, Vector2.Zero, Position2D, Vector2.Zero, Color.White, GetRenderPriority());

            // The ratio multiplies the full region width and is rounded up. A width of 50 at ratio
            // 0.31 gives 15.5, which becomes 16 px, and ratio 0 gives 0 px. Nothing here clamps
            // the ratio.
            Vector2 barWidth = new Vector2((float)Math.Ceiling(_barRegion.Width * _currentValue), (float)_barRegion.Height);
            if (_barTexture != null)
            {
                // The bar is drawn at BarRegion's X and Y, taken as an offset from the control's
                // position.
                renderer.DrawTexture(_barTexture, Vector2.Zero, barWidth, Position2D + new Vector2(_barRegion.X, _barRegion.Y), barWidth, Color.White, GetRenderPriority());
            }
            else
            {
                var pos = (Position2D + new Vector2(_barRegion.X, _barRegion.Y));
                // The box position is rounded to whole pixels so the untextured bar lands on
                // integer coordinates.
                renderer.DrawBox(new Rectangle((int)Math.Round(pos.X), (int)Math.Round(pos.Y), (int)barWidth.X, (int)barWidth.Y), BarColor, GetRenderPriority());
            }
        }
    }
}
