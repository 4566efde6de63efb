/*
 * Draws one texture region with tint, flips, rotation, origin and optional parallax, and can fade
 * its tint between TextureColor and TriggeredColor on messages. Setting TexturePath loads the
 * texture, and Reset restores the base color and the faded-in state. The fade messages set a
 * remaining fade time and a state; UpdateFade, run from Tick, counts that time down and lerps the
 * color. Render draws with CurrentColor, which OverrideTextureColor takes priority over. The
 * visibility and selection rectangles both start at Position minus Origin.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.System.Attributes;
using Paris;

namespace CalteRia.GameObject
{
    [DirectInstance]
    public class TextureGameObject : GameObject2d
    {
        string _texturePath = "";
        ReloadableTexture _texture = null;

        Color _color = Color.White;

        /// <summary>
        /// This is the remaining time of the current fade, counting down to 0; 0 means no fade is
        /// running.
        /// </summary>
        float _fadeDuration = 0.0f;
        FadeState _currentFadeState = FadeState.FadedIn;

        public TextureGameObject() {
            ClassRenderPriority.ID = "Background";
            InstanceRenderPriority.ID = "Background";
        }

        /// <summary>
        /// Any current color that is not fully opaque counts as translucent, even when the
        /// Translucent flag is off.
        /// </summary>
        public override bool IsTranslucent => Translucent || CurrentColor.A != 255;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Is the animation translucent and should be rendered in a seperate pass")]
        public bool Translucent { get; set; } = false;

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Texture path")]
        public string TexturePath {
            get { return _texturePath; }
            set {
                _texturePath = value;
                // The texture is loaded only when ShouldLoadFile accepts the path; otherwise the
                // previously loaded texture stays in place while the path changes.
                if (ParisContentManager.ShouldLoadFile(value, ".zxnb", ".png", true)) {
                    _texture = ContextManager.Singleton.LoadContent<ReloadableTexture>(_texturePath);
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Render color tint.")]
        public Color TextureColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Color to fade to on trigger.")]
        public Color TriggeredColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Flip texture horizontally")]
        public bool HorizontalFlip { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Flip texture vertically")]
        public bool VerticalFlip { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Rotation in degrees")]
        public float Rotation { get; set; } = 0.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Position inside the texture")]
        public Vector2 CropPos { get; set; } = Vector2.Zero;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Size of the texture crop")]
        public Vector2 CropSize { get; set; } = Vector2.Zero;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Origin of the render")]
        public Vector2 Origin { get; set; } = Vector2.Zero;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Speed to follow camera")]
        public Vector2 ParallaxSpeed { get; set; } = Vector2.Zero;

        public Color? OverrideTextureColor { get; set; }
        /// <summary>
        /// The override replaces both the base color and any faded color; Reset clears it.
        /// </summary>
        public Color CurrentColor => OverrideTextureColor ?? _color;

        public override void Reset() {
            base.Reset();

            _fadeDuration = 0.0f;
            _currentFadeState = FadeState.FadedIn;
            _color = TextureColor;
            OverrideTextureColor = null;
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            // The fade messages are subscribed only when the two colors differ, since a fade
            // between equal colors would change nothing.
            if (TextureColor != TriggeredColor) {
                LinkMessage((int) MessageType.StartTriggeredFade);
                LinkMessage((int) MessageType.StopTriggeredFade);
            }
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch ((MessageType) messageType) {
                case MessageType.StartTriggeredFade: {
                        // The message is ignored while the object is already fading out or has
                        // faded out.
                        if (_currentFadeState == FadeState.FadedOut || _currentFadeState == FadeState.FadingOut) return;

                        // Interrupting a fade-in resumes from the same color. For example, with a
                        // start duration of 1 and a stop duration of 2, a fade-in with 0.5 s left
                        // gives f = 0.75, so the fade-out gets 0.75 s. UpdateFade then computes
                        // step 0.25, which is the color the fade-in had reached.
                        float f = 1.0f;
                        if (_fadeDuration != 0.0f) {
                            f = 1.0f - ParisMath.Clamp(_fadeDuration / EngineSettings.Singleton.StopTriggeredFadeDuration);
                        }
                        _fadeDuration = EngineSettings.Singleton.StartTriggeredFadeDuration * f;
                        _currentFadeState = FadeState.FadingOut;
                    }
                    break;
                case MessageType.StopTriggeredFade: {
                        // The message is ignored while the object is already fading in or has
                        // faded in; otherwise the same reversal math applies with the two
                        // durations swapped.
                        if (_currentFadeState == FadeState.FadedIn || _currentFadeState == FadeState.FadingIn) return;

                        float f = 1.0f;
                        if (_fadeDuration != 0.0f) {
                            f = 1.0f - ParisMath.Clamp(_fadeDuration / EngineSettings.Singleton.StartTriggeredFadeDuration);
                        }
                        _fadeDuration = EngineSettings.Singleton.StopTriggeredFadeDuration * f;
                        _currentFadeState = FadeState.FadingIn;
                    }
                    break;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            UpdateFade(deltaTime);
        }

        void UpdateFade(float deltaTime) {
            if (_fadeDuration > 0) {
                _fadeDuration -= deltaTime;

                float duration = 0.0f;
                Color fromColor, toColor;
                FadeState endState = _currentFadeState;
                // Fading in runs from TriggeredColor back to TextureColor over the stop duration;
                // fading out runs the other way over the start duration.
                if (_currentFadeState == FadeState.FadingIn) {
                    duration = EngineSettings.Singleton.StopTriggeredFadeDuration;
                    fromColor = TriggeredColor;
                    toColor = TextureColor;
                    endState = FadeState.FadedIn;
                }
                else {
                    duration = EngineSettings.Singleton.StartTriggeredFadeDuration;
                    fromColor = TextureColor;
                    toColor = TriggeredColor;
                    endState = FadeState.FadedOut;
                }
                
                //flip fade, if it's fading in, we start from trigger color and fade in, else start from color and fade to trigger color
                float fadeStep = ParisMath.Clamp(1.0f - _fadeDuration / duration);
                // For example, fading out with a start duration of 1 and 0.25 s left gives step
                // 0.75, which is 75% of the way from TextureColor to TriggeredColor.
                Color newColor = ParisMath.Lerp(fromColor, toColor, fadeStep);
                _color = newColor;
                
                // On the last tick the remaining time is at or below zero, which gives a step of
                // at least 1 before clamping. The state then settles at the fade's end state.
                if (_fadeDuration <= 0) {
                    _fadeDuration = 0.0f;
                    _currentFadeState = endState;
                }
            }
        }

        public override void Render()
        {
            SpriteEffects spriteEffects = SpriteEffects.None;
            if (this.HorizontalFlip)
                spriteEffects |= SpriteEffects.FlipHorizontally;
            if (this.VerticalFlip)
                spriteEffects |= SpriteEffects.FlipVertically;

            float priority = GetRenderPriority();
            if (_texture != null) {
                Vector2 parallaxOffset = Vector2.Zero;
                // The offset is the object's distance from the camera centre times ParallaxSpeed.
                // With a speed of (0.5, 0), the object and origin at x 300, and the camera centre
                // at x 100, it shifts 100 right. A zero speed skips the camera lookup entirely.
                if (ParallaxSpeed != Vector2.Zero) {
                    var scene = global::CalteRia.Scene.Scene2d.Active;
                    Vector2 cameraPosition = scene.CurrentCamera.CenterPos;
                    Vector2 thisPosition = Position2D + Origin;
                    Vector2 diff = thisPosition - cameraPosition;
                    parallaxOffset = diff * ParallaxSpeed;
                }

                Renderer.Singleton.DrawTexture(_texture.Texture, CropPos, CropSize, Position2D + parallaxOffset, CropSize, Rotation, Origin, spriteEffects, CurrentColor, priority);
            }
            base.Render();
        }

        public override void RenderEditor() {
            base.RenderEditor();

            // Editor rendering resets the color to TextureColor on each call, so tint edits show
            // up without a Reset.
            _color = TextureColor;
        }

        /// <summary>
        /// Missing texture sizes will be empty.
        /// </summary>
        public override Rectangle GetVisibilityZone() {
            // The rectangle uses the full texture size rather than the crop, placed at Position
            // minus Origin.
            var texture = _texture?.Texture;
            return texture != null ? new Rectangle((int) (Position.X - Origin.X), (int) (Position.Y - Origin.Y), texture.Width, texture.Height) : Rectangle.Empty;
        }

        public override Rectangle GetSelectionZone() {
            // A zero crop dimension falls back to the texture's own size when a texture is loaded.
            // A resulting width of 2 or less becomes a 10 by 10 box, so tiny or textureless
            // objects stay selectable.
            int selectionWidth = (int) CropSize.X;
            int selectionHeight = (int) CropSize.Y;
            if (_texture != null) {
                if (selectionWidth == 0) selectionWidth = _texture.Texture.Width;
                if (selectionHeight == 0) selectionHeight = _texture.Texture.Height;
            }
            Rectangle selectionRect = new Rectangle((int) (Position.X - Origin.X), (int) (Position.Y - Origin.Y), selectionWidth, selectionHeight);
            if (selectionRect.Width <= 2) {
                selectionRect.Width = 10;
                selectionRect.Height = 10;
            }
            return selectionRect;
        }
    }
}
