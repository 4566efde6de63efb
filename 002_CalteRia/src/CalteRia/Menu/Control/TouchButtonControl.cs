/*
 * Menu button that draws a texture, a text label or nothing, and in Render saves the drawn area as
 * its touch rectangle. Tick passes that rectangle and the stored press state to TouchZone.Tick,
 * then on a state change plays the skim sound for BeingPressed, or the trigger sound and
 * PressCallback for JustTriggered. Input therefore uses the rectangle from the previous Render,
 * and the rectangle stays zero-sized until the first visible Render.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics.Font;
using CalteRia.Graphics;
using System;
using System.ComponentModel;
using CalteRia.Audio;
using CalteRia.System.Localisation;
using static CalteRia.Graphics.Renderer;

namespace CalteRia.Menu.Control
{
    public class TouchButtonControl : MenuObject
    {
        /// <summary>
        /// Loaded by the path property setters, not at render time.
        /// </summary>
        Texture2D _texture;
        Texture2D _texturePressed;

        string _path = "";
        string _pathPressed = "";

        /// <summary>
        /// Written only in Render; while the button is hidden it keeps its last value.
        /// </summary>
        Rectangle _selectionRect;

        public delegate void OnPressCallback(TouchButtonControl touchButton);

        /// <summary>
        /// Press state carried between ticks through TouchZone.Tick.
        /// </summary>
        TouchZone.PressState _state = TouchZone.PressState.Idle;

        #region Properties

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Scale factor")]
        public float Scale { get; set; } = 1f;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Color")]
        public Color TextureColor { get; set; } = Color.White;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Draw textString with this font.")]
        public FontID TextFont { get; set; } = new FontID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Offset of drop shadow. (0,0 to have none")]
        public Vector2 DropShadowOffset { get; set; } = new Vector2(0f, 1f);
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Affects rendering of textString")]
        public TextCase Case { get; set; } = TextCase.Normal;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Outline color.")]
        public Color OutlineColor { get; set; } = Color.Black;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Text color.")]
        public Color TextColor { get; set; } = Color.White;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Text to draw.")]
        public LocID Text { get; set; } = new LocID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Alignement of textString.")]
        public Alignment TextAlignment { get; set; } = Alignment.Left;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Sound effect played when the button is triggered")]
        public SoundID SoundTrigger { get; set; } = new SoundID("Menus\\MainMenu_Confirm");
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Should a sound effect be played when the button is triggered")]
        public bool SoundTriggerQuiet { get; set; } = false;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Sound effect played when the button is skimmed")]
        public SoundID SoundSkim { get; set; } = new SoundID("Menus\\MainMenu_Move");
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Should a sound effect be played when the button is skimmed")]
        public bool SoundSkimQuiet { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Should this button be dimmed (rather than hidden) when it's not interactable")]
        public bool DimWhenNotInteractable { get; set; } = false;

        /// <summary>
        /// Plain field, not exposed with the instance attributes the properties above carry.
        /// </summary>
        public bool Interactable = true;

        #endregion

        #region Paths

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background texture file path")]
        public string BackgroundTexturePath
        {
            get { return _path; }
            // Loading is skipped while serializing or for an empty path; an empty path leaves any
            // earlier loaded texture in place.
            set
            {
                _path = value;
                if (!string.IsNullOrEmpty(_path) && !ContextManager.Singleton.Serializing)
                {
                    _texture = ContextManager.Singleton.LoadContent<Texture2D>(_path);
                }
            }
        }

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background (pressed) texture file path")]
        public string BackgroundPressedTexturePath
        {
            get { return _pathPressed; }
            // Same rules as the normal background path.
            set
            {
                _pathPressed = value;
                if (!string.IsNullOrEmpty(_pathPressed) && !ContextManager.Singleton.Serializing)
                {
                    _texturePressed = ContextManager.Singleton.LoadContent<Texture2D>(_pathPressed);
                }
            }
        }

        #endregion

        #region State Getters
        /// <summary>
        /// JustTriggered lasts one tick, because TouchZone.Tick turns it into Idle or JustPressed
        /// on the next call.
        /// </summary>
        public bool IsBeingPressed { get { return _state == TouchZone.PressState.BeingPressed; } }
        public bool IsJustTriggered { get { return _state == TouchZone.PressState.JustTriggered; } }
        #endregion

        #region Size

        /// <summary>
        /// Used as the touch size only when there is neither a texture nor text.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Width of the button if no texture/should hide.")]
        public float DefaultWidth { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Height of the button if no texture/should hide.")]
        public float DefaultHeight { get; set; }

        #endregion

        public OnPressCallback PressCallback { get; set; }

        /// <summary>
        /// Press handling is skipped entirely while not interactable or hidden, so the stored state
        /// stays frozen until the button is usable again.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Input should be ignored when button isn't interactable
            if (!Interactable || !Visible)
                return;

            // Button tick

            var old = _state;
            _state = TouchZone.Tick(GetSelectionZone(), _state);
            // Sounds and the callback fire only on transitions. Idle to JustPressed is silent; the
            // skim sound plays when entering BeingPressed, which includes sliding back into the
            // zone from DepressedExclusiveInput.
            if (old != _state)
            {
                switch (_state)
                {
                    case TouchZone.PressState.BeingPressed:
                        if (!SoundSkimQuiet)
                            AudioManager.Singleton.PlaySound(SoundSkim);
                        break;
                    case TouchZone.PressState.JustTriggered:
                        if (!SoundTriggerQuiet)
                            AudioManager.Singleton.PlaySound(SoundTrigger);
                        if (PressCallback != null)
                            PressCallback(this);
                        break;
                }
            }
        }

        /// <summary>
        /// Drawing also refreshes the touch rectangle. A non-interactable button is skipped unless
        /// DimWhenNotInteractable is set, in which case it draws at half color.
        /// </summary>
        public override void Render()
        {
            if (!Visible || (!Interactable && !DimWhenNotInteractable))
                return;

            base.Render();

            Renderer renderer = Renderer.Singleton;
            float priority = GetRenderPriority();

            if (_texture != null)
            {
                // The pressed texture is shown while pressed if one exists; otherwise the normal
                // texture is drawn at 75% color.
                bool pressedTexture = IsBeingPressed && _texturePressed != null;

                Color color = TextureColor;

                if (IsBeingPressed && !pressedTexture)
                    color = color * 0.75f;

                Vector2 dimensions = new Vector2(_texture.Width, _texture.Height) * Scale;
                Vector2 pos = Position2D;

                // Color × float scales all four channels, alpha included, so dimming also makes
                // the button half transparent.
                if (!Interactable)
                    color = color * 0.5f;

                renderer.DrawTexture(
                    pressedTexture ? _texturePressed : _texture,
                    Vector2.Zero, Vector2.Zero,
                    pos, dimensions, 0f, Vector2.Zero, SpriteEffects.None,
                    color, priority);

                // The touch area is exactly the scaled texture bounds at the button position.
                _selectionRect.X = (int)Position2D.X;
                _selectionRect.Y = (int)Position2D.Y;
                _selectionRect.Width = (int)dimensions.X;
                _selectionRect.Height = (int)dimensions.Y;
            }
            else if (!Text.IsEmpty)
            {
                // The text gets the same 75% pressed and 50% non-interactable dimming as the
                // texture.
                Color color = IsBeingPressed ? TextColor * 0.75f : TextColor;
                if (!Interactable)
                    color = color * 0.5f;

                int fontIndex = TextFont.GetFontIndex();
                string renderString = Text.GetString();
                switch (Case)
                {
                    case TextCase.Lowercase: renderString = renderString.ToLower(); break;
                    case TextCase.Uppercase: renderString = renderString.ToUpper(); break;
                }
                Vector2 pos = Position2D;

                renderer.DrawTextAlignedDropShadow(
                    fontIndex, pos, DropShadowOffset,
                    renderString,
                    color,
                    OutlineColor, Color.Black,
                    TextAlignment, Scale, priority);

                // The hit box is built from the scaled text size, extended upward from the
                // position by one line height and shifted left by the alignment. Example: centered
                // text 100 wide starts 50 left of the position.
                Vector2 measure = renderer.MeasureString(fontIndex, renderString);
                measure *= Scale;
                pos.Y -= measure.Y;
                switch (TextAlignment)
                {
                    case Alignment.Centered: pos.X -= measure.X / 2f; break;
                    case Alignment.Right: pos.X -= measure.X; break;
                }

                Rectangle textRect = new Rectangle((int)pos.X, (int)pos.Y + 2, (int)measure.X, (int)measure.Y);
                Rectangle dropShadowTextRect = new Rectangle((int)(textRect.X + DropShadowOffset.X), (int)(textRect.Y + DropShadowOffset.Y), (int)measure.X, (int)measure.Y);

                // The touch area is the union of the text box and its shadow copy, so a (0, 1)
                // shadow adds one pixel of height.
                _selectionRect.X = Math.Min(textRect.Left, dropShadowTextRect.Left);
                _selectionRect.Y = Math.Min(textRect.Top, dropShadowTextRect.Top);
                _selectionRect.Width = Math.Max(textRect.Right, dropShadowTextRect.Right) - _selectionRect.X;
                _selectionRect.Height = Math.Max(textRect.Bottom, dropShadowTextRect.Bottom) - _selectionRect.Y;
            }
            else
            {
                // Without texture or text the button is an invisible touch area of DefaultWidth ×
                // DefaultHeight.
                _selectionRect.X = (int)Position2D.X;
                _selectionRect.Y = (int)Position2D.Y;
                _selectionRect.Width = (int)DefaultWidth;
                _selectionRect.Height = (int)DefaultHeight;
            }
        }

        public override Rectangle GetSelectionZone()
        {
            return _selectionRect;
        }
    }
}
