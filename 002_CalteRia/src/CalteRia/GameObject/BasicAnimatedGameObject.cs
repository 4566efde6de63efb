/*
 * Wraps an AnimatedObject2d so a scene object can be placed, configured and drawn as a sprite
 * animation. Most instance properties store their value in a field and push it straight into the
 * Animator. Reset replays every stored setting onto the animator, so each restart begins from the
 * editor values. Tick advances the animator and then a colour fade between AnimationColor and
 * TriggeredColor, driven by StartTriggeredFade and StopTriggeredFade messages. Render and
 * RenderFlat each draw in one case, chosen by scene and orientation, and shift Position by a
 * camera parallax offset only for the draw call.
 */
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.System.Attributes;
using System.ComponentModel;
using CalteRia.Context;
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Scene;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using Paris;

namespace CalteRia.GameObject
{
    [DirectInstance]
    public class BasicAnimatedGameObject : GameObject2d, IAnimatedGameObject
    {
        /// <summary>
        /// Created with the object, so setters that use Animator can run before Init; Init and the
        /// AnimationSet setter load its data.
        /// </summary>
        private AnimatedObject2d _animatedObject = new AnimatedObject2d();
        private float _rotation;
        private string _animationSet;
        private Color _animColor = Color.White;
        private int _frame = 0;
        private bool _horizontalFlip = false;
        private bool _verticalFlip = false;
        private bool _startVisible = true;
        /// <summary>
        /// Both ID fields get Animator as their Source in Init and again whenever AnimationSet
        /// changes.
        /// </summary>
        private AnimationID _animation = new AnimationID();
        private PaletteID _palette = new PaletteID();
        private int _shaderPaletteIndex = 1;

        /// <summary>
        /// Time left in the running fade, counted down in UpdateFade, and zero when no fade runs.
        /// Its full length is StartTriggeredFadeDuration while fading out toward TriggeredColor and
        /// StopTriggeredFadeDuration while fading back in.
        /// </summary>
        private float _fadeDuration = 0;
        /// <summary>
        /// FadingOut moves toward TriggeredColor and ends in FadedOut; FadingIn returns to
        /// _animColor and ends in FadedIn.
        /// </summary>
        private FadeState _currentFadeState = FadeState.FadedIn;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is the animation translucent and should be rendered in a seperate pass")]
        public bool Translucent { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Color to fade to on trigger.")]
        public Color TriggeredColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Orientation to draw the animator.")]
        public RenderOrientation3D AnimatorOrientation { get; set; } = RenderOrientation3D.Upright;

        /// <summary>
        /// Per-axis factor applied to the object's distance from the camera centre when drawing;
        /// zero means no offset.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Speed to follow camera")]
        public Vector2 ParallaxSpeed { get; set; } = Vector2.Zero;
        public BasicAnimatedGameObject()
        {
            // Defaults on, so outside the editor Reset replaces InitialFrame with a random frame
            // unless an instance turns this off.
            UseRandomFrame = true;
            ClassRenderPriority.ID = "BasicAnimatedGameObject";
        }

        /// <summary>
        /// Also true while the animator colour has any transparency, for example mid-fade toward a
        /// TriggeredColor whose alpha is below 255.
        /// </summary>
        public override bool IsTranslucent => Translucent || !(Animator.AnimColor.A == 255);

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation Set")]
        public virtual string AnimationSet
        {
            get
            {
                return _animationSet;
            }
            set
            {
                // Changing the set reloads the animator at once and rebinds the animation and
                // palette IDs to it, the same steps Init runs.
                _animationSet = value;
                Animator.AnimationSetPath = _animationSet;
                Animator.Init();

                _animation.Source = Animator;
                _palette.Source = Animator;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation color")]
        public Color AnimationColor
        {
            get
            {
                return _animColor;
            }
            set
            {
                _animColor = value;
                if (Animator != null)
                    Animator.AnimColor = _animColor;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Shader palette index")]
        public int ShaderPaletteIndex 
        {
            get => _shaderPaletteIndex;
            set 
            { 
                _shaderPaletteIndex = value;

                if (Animator != null)
                {
                    // Clamping to the animator's texture ID range happens only for edits in the
                    // editor; values set while serializing or at runtime are stored as given.
                    // Example: with range 1 to 4, a value of 7 stores 4.
                    if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
                    {
                        if (value < Animator.AnimationTextureIDMin)
                            _shaderPaletteIndex = Animator.AnimationTextureIDMin;
                        else if (value > Animator.AnimationTextureIDMax)
                            _shaderPaletteIndex = Animator.AnimationTextureIDMax;
                    }
                    // Reapplies the palette; a valid CurrentPalette still takes precedence over
                    // this index.
                    ResetPalette();
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation to play")]
        public AnimationID CurrentAnimation
        {
            get
            {
                return _animation;
            }
            set
            {
                _animation = value;
                // Takes effect on the animator at once; Reset reapplies it, but only when the ID
                // is not empty.
                Animator.CurrentAnimationID = _animation.GetAnimID();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Palette to use")]
        public PaletteID CurrentPalette
        {
            get
            {
                return _palette;
            }
            set
            {
                _palette = value;
                ResetPalette();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Flip animation horizontally")]
        public bool HorizontalFlip
        {
            get
            {
                return _horizontalFlip;
            }
            set
            {
                _horizontalFlip = value;
                // HorizontalFlip is the stored setting and HorizontalFlipped the live state.
                // Writing through the override keeps the base value and the animator in step, and
                // Reset restores the live state from this setting.
                HorizontalFlipped = value;
            }
        }

        public override bool HorizontalFlipped
        {
            get
            {
                return base.HorizontalFlipped;
            }
            set
            {
                base.HorizontalFlipped = value;
                Animator.HorizontalFlipped = value;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Flip animation vertically")]
        public bool VerticalFlip
        {
            get
            {
                return _verticalFlip;
            }
            set
            {
                _verticalFlip = value;
                Animator.VerticalFlipped = value;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Rotation in degrees")]
        public float Rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                _rotation = value;
                // Stored in degrees for editing and handed to the animator in radians; Reset
                // converts it again.
                Animator.Rotation = ParisMath.DegreeToRadian(value);
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Initial animation frame")]
        public int InitialFrame
        {
            get
            {
                return _frame;
            }
            set
            {
                _frame = value;
                Animator.CurrentFrameID = value;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Use a random frame instead of InitialFrame?")]
        public bool UseRandomFrame { get; set; }

        public override Vector3 Position
        { 
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                // Ties the animator's draw position to the object, which Render and RenderFlat
                // rely on when they shift Position for a moment.
                Animator.SetPosition(value);
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Use a random frame instead of InitialFrame?")]
        public bool StartVisible { get { return _startVisible; } set { _startVisible = value; } }
        public AnimatedObject2d Animator { get { return _animatedObject; } }


        public override bool IsVisibleOnScreen 
        {
            get
            {
                return base.IsVisibleOnScreen;
            }
            protected set 
            { 
                base.IsVisibleOnScreen = value;
                // Both on-screen flags are mirrored into the animator, so it shares the object's
                // state.
                Animator.IsVisibleOnScreen = value;
            }
        }

        public override bool IsAudibleOnScreen
        {
            get
            {
                return base.IsAudibleOnScreen;
            }
            protected set 
            { 
                base.IsAudibleOnScreen = value;
                Animator.IsAudibleOnScreen = value;
            }
        }

        public override void Init()
        {
            // Loads the animation set, forwards animator messages to AnimationMessageReceived and
            // binds the ID fields. A new subscription is added on every call.
            base.Init();
            Animator.AnimationSetPath = AnimationSet;
            Animator.Init();
            Animator.AnimMessageTriggered += (object sender, AnimMessageEventArgs e) => AnimationMessageReceived(Animator, e.Message);

            _animation.Source = Animator;
            _palette.Source = Animator;
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            // Fade messages are linked only when the two colours differ, so objects whose colours
            // match never receive them.
            if (AnimationColor != TriggeredColor)
            { 
                LinkMessage((int)MessageType.StartTriggeredFade);
                LinkMessage((int)MessageType.StopTriggeredFade);
            }
        }
        public override void Reset()
        {
            base.Reset();

            // Any fade in progress is dropped, and the animator colour snaps back to
            // AnimationColor.
            _fadeDuration = 0;
            _currentFadeState = FadeState.FadedIn;

            Animator.Reset();
            Animator.AnimColor = _animColor;

            // In the editor the animator's visibility is left as it is; elsewhere it shows only if
            // the object is both StartActive and StartVisible.
            bool animVisible = StartActive && StartVisible;
            if(!ContextManager.Singleton.EditorMode)
                Animator.Visible = animVisible;
            // The animation is set before the palette and frame, so the random frame below is
            // drawn from this animation's frame count.
            if (!_animation.IsEmpty)
                Animator.CurrentAnimationID = _animation.GetAnimID();
            ResetPalette();
            Animator.CurrentFrameID = InitialFrame;
            HorizontalFlipped = HorizontalFlip;
            Animator.VerticalFlipped = VerticalFlip;
            Animator.Rotation = ParisMath.DegreeToRadian(Rotation);

            if (!ContextManager.Singleton.EditorMode)
            {
                Animator.Visible = animVisible;
                // Picks a frame with ParisMath.GetRandom between 0 and the frame count minus one,
                // overriding the InitialFrame set above.
                if (UseRandomFrame)
                    Animator.CurrentFrameID = ParisMath.GetRandom(0, Animator.CurrentAnimationFrameCount - 1);
            }
        }

        private void ResetPalette()
        {
            // A valid palette ID wins. Otherwise ShaderPaletteIndex is used, but only when the
            // loaded animation data has an indexed shader; if neither holds, the texture ID is
            // left unchanged.
            if (_palette.IsValid)
                Animator.CurrentAnimationTextureID = _palette.GetPaletteID();
            else if(Animator.AnimationData != null && Animator.AnimationData.HasIndexedShader)
                Animator.CurrentAnimationTextureID = ShaderPaletteIndex;
                
        }

        public override void Uninit()
        {
            // The animator is torn down before the base object.
            Animator.Uninit();
            base.Uninit();
        }

        public override Rectangle GetVisibilityZone()
        {
            return Animator.GetCurrentFrameRect(true);
        }

        public override void Tick(float deltaTime)
        {
            Animator.Tick(deltaTime);
            base.Tick(deltaTime);

            // Runs after the animator's tick, so while a fade runs its colour is the last
            // AnimColor written this frame.
            UpdateFade(deltaTime);
        }

        private void UpdateFade(float deltaTime)
        {
            // Runs only while time remains, so a settled state keeps the last colour written.
            if (_fadeDuration > 0)
            {
                _fadeDuration -= deltaTime;

                float fadeDuration = 0;
                Color startColor;
                Color endColor;
                FadeState endState = _currentFadeState;

                if (_currentFadeState == FadeState.FadingIn)
                {
                    fadeDuration = EngineSettings.Singleton.StopTriggeredFadeDuration;
                    startColor = TriggeredColor;
                    endColor = _animColor;
                    endState = FadeState.FadedIn;
                }
                else // if fade out
                {
                    fadeDuration = EngineSettings.Singleton.StartTriggeredFadeDuration;
                    startColor = _animColor;
                    endColor = TriggeredColor;
                    endState = FadeState.FadedOut;
                }
              
                // Progress is the elapsed share of the full fade length. Example:
                // StartTriggeredFadeDuration 2 with 0.5 left gives 1 - 0.25 = 0.75, so the colour
                // is three quarters of the way from _animColor to TriggeredColor.
                float progress = ParisMath.Clamp(1 - (_fadeDuration / fadeDuration), 0, 1);

                Color newColor = ParisMath.Lerp(startColor, endColor, progress);
                Animator.AnimColor = newColor;

                // On reaching zero the timer is clamped and the end state stored, so the next
                // message starts from the settled state.
                if (_fadeDuration <= 0)
                {
                    _fadeDuration = 0;
                    _currentFadeState = endState;
                }
            }
        }

        private Vector2 GetParallaxOffset()
        {
            Vector2 parallaxOffset = Vector2.Zero;
            // The offset is (object - camera centre) * ParallaxSpeed per axis. Example: object at
            // (100, 0), camera centre (40, 0) and speed (0.5, 0) give (30, 0). An active scene is
            // needed whenever the speed is non-zero.
            if (ParallaxSpeed != Vector2.Zero)
            {
                Scene2d s = Scene2d.Active;
                Vector2 camPos = s.CurrentCamera.CenterPos;
                Vector2 objPos = Position2D;
                Vector2 posDiff = objPos - camPos;
                parallaxOffset = posDiff * ParallaxSpeed;
            }

            return parallaxOffset;
        }
        public override void RenderFlat()
        {
            // Draws here only in a 3D scene with Flat orientation. Render covers Upright animators
            // and non-3D scenes, so an animator with either orientation is drawn in just one pass.
            if (Animator.Visible && Scene != null && Scene.Is3D && AnimatorOrientation == RenderOrientation3D.Flat)
            {
                // needed to render 3D game objects as 2D animation
                Vector3 prevPos = this.Position;
      
                // Position is shifted through its override so the animator draws at the parallax
                // spot, then restored so the offset never builds up.
                Position += ParisMath.ToVector3(GetParallaxOffset());
                Animator.Render(GetRenderFlatPriority());
                Position = prevPos;
            }
            base.RenderFlat();
        }


        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            switch ((MessageType)messageType)
            {
                case MessageType.StartTriggeredFade:
                    {
                        // Ignored when the object is already at the triggered colour or heading to
                        // it.
                        if (_currentFadeState == FadeState.FadedOut || _currentFadeState == FadeState.FadingOut)
                            return;

                        // If a fade-in is still running, factor is the share of it already done,
                        // so the reversal takes only as long as the way back needs. Example:
                        // StopTriggeredFadeDuration 1 with 0.25 left and
                        // StartTriggeredFadeDuration 2 give factor 0.75 and a 1.5 second fade-out.
                        // Its progress starts at 0.25, matching the colour already shown.
                        float factor = 1;
                        if (_fadeDuration != 0)
                        {
                            factor = 1 - ParisMath.Clamp(_fadeDuration / EngineSettings.Singleton.StopTriggeredFadeDuration, 0, 1);
                        }

                        _fadeDuration = EngineSettings.Singleton.StartTriggeredFadeDuration * factor;
                        _currentFadeState = FadeState.FadingOut;
                    }
                    break;

                case MessageType.StopTriggeredFade:
                    {
                        // Mirrors the case above: skipped when already at or returning to
                        // AnimationColor, and shortened in proportion to any fade-out still
                        // running.
                        if (_currentFadeState == FadeState.FadedIn || _currentFadeState == FadeState.FadingIn)
                            return;

                        float factor = 1; 
                        if (_fadeDuration != 0)
                        {
                            factor = 1 - ParisMath.Clamp(_fadeDuration / EngineSettings.Singleton.StartTriggeredFadeDuration, 0, 1);
                        }

                        _fadeDuration = EngineSettings.Singleton.StopTriggeredFadeDuration * factor;
                        _currentFadeState = FadeState.FadingIn;
                    }
                    break;
            }
        }

        public override void Render()
        {
            // Covers no scene, 2D scenes and Upright animators in 3D, with the same temporary
            // parallax shift as RenderFlat.
            if (Animator.Visible && (Scene == null || !Scene.Is3D || AnimatorOrientation == RenderOrientation3D.Upright))
            {
                Vector3 prevPos = this.Position;

                Position += ParisMath.ToVector3(GetParallaxOffset());
                Animator.Render(GetRenderPriority());
                Position = prevPos;
            }

            base.Render();
        }


        public virtual void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            // Animator messages arrive here through the Init subscription and go to
            // AnimationMessageHandler; subclasses can override this to intercept them.
            AnimationMessageHandler.HandleMessage(this, animator, messageName);
        }

        /// <summary>
        /// By default, effects spawned by a child animator appear at this object's position, with
        /// link type 0.
        /// </summary>
        public virtual Vector3 GetSpawnFXPosition(AnimatedObject2d childAnimator)
        {
            return Position;
        }
        public virtual int GetSpawnFXLinkType(AnimatedObject2d childAnimator)
        {
            return 0;
        }

        public override Rectangle GetSelectionZone()
        {
            Rectangle r = Animator.GetCurrentFrameRect(true);
            // Frames two pixels wide or less get a 10 by 10 box at the same origin, so the object
            // still has an area to select.
            if (r.Width <= 2)
            {
                r.Width = 10;
                r.Height = 10;
            }
            return r;
        }
        
    }
}
