/*
 * Draws the on-screen touch controls, the action buttons and the direction pad, each centered in
 * its input rectangle. Init loads a normal and a pressed texture per button, one texture per stick
 * state and a glow texture, and creates a full-screen render target. Tick moves a shared fade
 * value towards full while ShouldRender is set and back towards zero otherwise, and Render
 * multiplies every colour by it. TickInput caches per-button availability and drives the
 * special-attack glow. Render uses those cached flags to grey out buttons and to decide whether to
 * draw the glow.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Actor;
using Paris.System.Input;
using System;
using System.Collections.Generic;

namespace Paris.Game
{
    public class VirtualButtonRenderer
    {
        /// <summary>
        /// Largest relative change for which a button's scale is rounded to a whole number, here 10
        /// percent.
        /// </summary>
        public static readonly float PixelPerfectScaleSnappiness = 0.1f;
        
        /// <summary>
        /// Each path names the normal texture. ButtonTextures loads the pressed texture from the
        /// same path with "P" appended.
        /// </summary>
        private static readonly Dictionary<ParisVirtualButton, string> BUTTON_PATHS = new()
        {
            { ParisVirtualButton.JumpAttack, @"HUD\Mobile\Action36\JumpAttack" },
            { ParisVirtualButton.Jump, @"HUD\Mobile\Action36\Jump" },
            { ParisVirtualButton.Attack, @"HUD\Mobile\Action50\Attack"},
            { ParisVirtualButton.SpecialAttack, @"HUD\Mobile\Action36\Special" },
            { ParisVirtualButton.Backflip, @"HUD\Mobile\Action36\Backflip" },
            { ParisVirtualButton.CheerUpRevive, @"HUD\Mobile\Action36\Cheer" },
            { ParisVirtualButton.Taunt, @"HUD\Mobile\Action36\Taunt" }
        };
        /// <summary>
        /// One d-pad texture per stick direction, chosen in Render from the virtual stick's current
        /// state.
        /// </summary>
        private static readonly Dictionary<VirtualStick.StickState, string> STICK_PATHS = new()
        {
            { VirtualStick.StickState.Idle, @"HUD\Mobile\Dpad\DP1" },
            { VirtualStick.StickState.Left, @"HUD\Mobile\Dpad\DP6" },
            { VirtualStick.StickState.LeftTop, @"HUD\Mobile\Dpad\DP7" },
            { VirtualStick.StickState.Top, @"HUD\Mobile\Dpad\DP8" },
            { VirtualStick.StickState.TopRight, @"HUD\Mobile\Dpad\DP9" },
            { VirtualStick.StickState.Right, @"HUD\Mobile\Dpad\DP2" },
            { VirtualStick.StickState.RightBottom, @"HUD\Mobile\Dpad\DP3" },
            { VirtualStick.StickState.Bottom, @"HUD\Mobile\Dpad\DP4" },
            { VirtualStick.StickState.BottomLeft, @"HUD\Mobile\Dpad\DP5" }
        };

        public RenderTarget2D Target { get; private set; }
        public Viewport Viewport { get; private set; }
        public Matrix Projection { get; private set; } = Matrix.Identity;
        /// <summary>
        /// Set once anything is drawn; nothing in this class clears it.
        /// </summary>
        public bool HasRender { get; set; } = false;
        public bool ShouldRender { get; set; } = false;
        /// <summary>
        /// Can briefly exceed 1 or drop below 0 for one tick, since Tick clamps only on the tick
        /// after the bound is crossed.
        /// </summary>
        public float FadeInPercent => _fadeInCurrentTime / FADE_IN_TIME;
        /// <summary>
        /// The cheer-up/revive button appears only in a connected session with more than one
        /// player.
        /// </summary>
        public bool ShouldDisplayCheerUpReviveButton => NetworkManagerBase.Singleton.IsConnected && PlayerManager.Singleton.GetPlayerCount() > 1;

        private Dictionary<ParisVirtualButton, ButtonTextures> _buttons;
        private Dictionary<VirtualStick.StickState, Texture2D> _sticks;
        private Texture2D _specialAttackGlowTexture;
        private bool _animateGlow = false;
        private bool _didAlreadyGlow = false;
        private bool _oldShouldGlow = false;
        private bool _isSpecialAvailable;
        private bool _isTauntAvailable;
        private bool _isJumpAttackAvailable;
        private bool _isBackflipAvailable;
        private bool _canCheerUpRevive;
        /// <summary>
        /// Length in seconds of the glow animation that starts when the special attack becomes
        /// available.
        /// </summary>
        private float _totalGlowTime = 3f;
        private float _glowAnimationTime;
        /// <summary>
        /// Seconds into the fade, between 0 and FADE_IN_TIME once clamped.
        /// </summary>
        private float _fadeInCurrentTime = 0;
        private const float FADE_IN_TIME = 0.75f;
        

        public void Init()
        {
            _buttons = new(BUTTON_PATHS.Count);
            foreach (var kvp in BUTTON_PATHS)
            {
                _buttons.Add(kvp.Key, new ButtonTextures(kvp.Value));
            }

            _sticks = new(STICK_PATHS.Count);
            foreach (var kvp in STICK_PATHS)
            {
                Texture2D texture = null;
                // An empty path leaves a null texture, which the drawing helpers skip.
                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    texture = ContextManager.Singleton.LoadContent<Texture2D>(kvp.Value);
                }
                _sticks.Add(kvp.Key, texture);
            }

            _specialAttackGlowTexture = ContextManager.Singleton.LoadContent<Texture2D>(@"HUD\Mobile\Action36\Glow");
            
            var renderer = Renderer.Singleton;
            // PreserveContents keeps the target's contents between uses. Its size, viewport and
            // projection all follow the renderer's full-screen values.
            Target = new RenderTarget2D(renderer.GraphicsDevice,
                renderer.FullScreenViewport.Width, renderer.FullScreenViewport.Height,
                false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            Viewport = renderer.FullScreenViewport;
            Projection = renderer.FullScreenProjection;
        }

        public void Tick(float deltaTime)
        {
            if (ShouldRender)
            {
                // Example: at 0.7 seconds with a 0.1 second step the value reaches 0.8, and the
                // next tick clamps it to 0.75.
                if (_fadeInCurrentTime < FADE_IN_TIME)
                {
                    _fadeInCurrentTime += deltaTime;
                    return;
                }
                _fadeInCurrentTime = FADE_IN_TIME;
                return;
            }

            // Fading out works the same way in reverse, down to 0.
            if (_fadeInCurrentTime > 0f)
            {
                _fadeInCurrentTime -= deltaTime;
                return;
            }
            _fadeInCurrentTime = 0f;
        }

        /// <summary>
        /// The availability flags are refreshed only when this is called with the special attack
        /// input, which updates all of them at once. The cheer-up flag is updated only for its own
        /// input, and only while that button is shown.
        /// </summary>
        public void TickInput(float deltaTime, InputData input)
        {
            ParisVirtualButton identifier = (ParisVirtualButton)input.InputID;
            if (identifier == ParisVirtualButton.SpecialAttack)
            {
                Player player = (Player)Scene2d.Active.GetPlayer(PlayerManager.Singleton.LocalHostPlayer);
                bool isSpecialAvailable = player != null && player.CanUseNinjaPower();
                bool isTauntAvailable = player != null && (player.CanUseTaunt || player.CanUseRadicalMode) && !player.IsMutationApplied;
                bool isJumpAttackAvailable = player != null && !player.IsMutationApplied;
                bool isBackflipAvailable = player != null && !player.IsMutationApplied;

                // The glow plays once per availability period: after it starts, _didAlreadyGlow
                // blocks it until the special attack becomes unavailable again.
                bool shouldGlow = (!_didAlreadyGlow && isSpecialAvailable);
                if (_didAlreadyGlow)
                {
                    if (!isSpecialAvailable)
                    {
                        _didAlreadyGlow = false;
                    }
                }

                // A rising edge of shouldGlow restarts the glow timer. The following call sees
                // shouldGlow false, so _oldShouldGlow drops back and a later availability period
                // can trigger the glow again.
                if (!_oldShouldGlow && shouldGlow)
                {
                    _animateGlow = true;
                    _glowAnimationTime = 0f;
                    _didAlreadyGlow = true;
                }
                
                if (_animateGlow)
                {
                    _glowAnimationTime += deltaTime;
                    // Ends after _totalGlowTime seconds, 3 by default.
                    if (_glowAnimationTime > _totalGlowTime)
                    {
                        _animateGlow = false;
                    }
                }
                _oldShouldGlow = shouldGlow;


                _isSpecialAvailable = isSpecialAvailable;
                _isTauntAvailable = isTauntAvailable;
                _isJumpAttackAvailable = isJumpAttackAvailable;
                _isBackflipAvailable = isBackflipAvailable;
            }
            else if (identifier == ParisVirtualButton.CheerUpRevive && ShouldDisplayCheerUpReviveButton)
            {
                PlayerInfo player = PlayerManager.Singleton.LocalHostPlayer;
                if (player != null)
                {
                    var playerObject = (Player)Scene2d.Active.GetPlayer(player);
                    if (playerObject != null)
                    {
                        // Revive counts even while a mutation is applied; cheering up does not.
                        _canCheerUpRevive = (!playerObject.IsMutationApplied && playerObject.CanCheerUpNearbyPlayer()) || playerObject.CanReviveNearbyPlayer();
                    }
                    else
                    {
                        // With no player object in the scene the button is disabled. A null
                        // PlayerInfo leaves the previous value in place.
                        _canCheerUpRevive = false;
                    }
                }
            }
        }

        public void Render(InputData inputData, float priority = 0f)
        {
            // Nothing is drawn unless the controls are switched on, the current controller is
            // touch or absent, and the scene is neither paused nor showing the completion HUD.
            if (!ShouldRender)
                return;

            var renderer = Renderer.Singleton;
            var controller = renderer.ButtonRender.CurrentController;
            if (controller != null && controller.GetControllerType() != ParisInputType.Touch)
                return;

            if (ContextManager.Singleton.IsCurrentScenePaused || ContextManager.Singleton.CompletionHUDRendered)
                return;

            ParisVirtualButton identifier =  (ParisVirtualButton)inputData.InputID;

            //Do not render digital input hud elements
            if (identifier == ParisVirtualButton.DPadUp || 
                identifier == ParisVirtualButton.DPadDown ||
                identifier == ParisVirtualButton.DPadLeft ||
                identifier == ParisVirtualButton.DPadRight ||
                identifier == ParisVirtualButton.StickUp ||
                identifier == ParisVirtualButton.StickDown ||
                identifier == ParisVirtualButton.StickLeft ||
                identifier == ParisVirtualButton.StickRight)
                return;

            // DPad and Stick share the stick textures, while the individual direction inputs above
            // get no image of their own.
            if (identifier == ParisVirtualButton.DPad)
                identifier = ParisVirtualButton.Stick;

            float fadeInValue = _fadeInCurrentTime / FADE_IN_TIME;
            if (identifier == ParisVirtualButton.Stick)
            {
                var virtualStick = InputManagerBase.Singleton.VirtualStick;
                // The texture follows the stick's current state and is drawn at 85 percent
                // opacity, then scaled by the fade value.
                Texture2D texture = _sticks[virtualStick.State];
                Color stickColorTint = new Color(1f, 1f, 1f, 0.85f);
                float stickScale = GetPixelArtTextureScale(inputData, texture);
                RenderPixelArtTexture(inputData, renderer, texture, stickColorTint * fadeInValue, priority, stickScale);

                return;
            }

            if (identifier == ParisVirtualButton.CheerUpRevive && !ShouldDisplayCheerUpReviveButton)
            {
                return;
            }

            // From here on the identifier must be a key of BUTTON_PATHS, since the texture lookup
            // indexes the dictionary directly.
            bool isPressed = InputManagerBase.Singleton.IsPressedVirtualInput(identifier, inputData.VirtualRectangle);

            var textures = _buttons[identifier];
            Texture2D background = isPressed ? textures.BackgroundPressed : textures.Background;
            Color colour = new Color(1, 1, 1, 0.75f);
            // Unavailable actions are drawn in half-transparent gray instead of the 75 percent
            // white tint.
            if ((identifier == ParisVirtualButton.SpecialAttack && !_isSpecialAvailable) ||
                (identifier == ParisVirtualButton.Taunt && !_isTauntAvailable) ||
                (identifier == ParisVirtualButton.CheerUpRevive && !_canCheerUpRevive) ||
                (identifier == ParisVirtualButton.Backflip && !_isBackflipAvailable) ||
                (identifier == ParisVirtualButton.JumpAttack && !_isJumpAttackAvailable))
            {
                colour = Color.Gray * 0.5f;
            }
            float scale = GetPixelArtTextureScale(inputData, background);

            if (identifier == ParisVirtualButton.SpecialAttack && _animateGlow && _isSpecialAvailable)
            {
                // Alpha is |cos(t·π/2)|, which is 1 at t = 0, 0 at 1 second, 1 at 2 and 0 at 3, so
                // the glow pulses during its 3 seconds. It is issued before the button background.
                float glowAlpha = (float)Math.Abs(Math.Cos(_glowAnimationTime * (Math.PI / 2.0)));
                RenderPixelArtTexture(inputData, renderer, _specialAttackGlowTexture, new Color(1f, 0f, 0f, glowAlpha) * fadeInValue, priority, scale);
            }
            RenderPixelArtTexture(inputData, renderer, background, colour * fadeInValue, priority, scale);
            
        }
        
        /// <summary>
        /// Scales by width only, then snaps to the nearest whole multiple when that is within
        /// PixelPerfectScaleSnappiness. Example: a 100 wide rectangle and a 36 wide texture give
        /// 2.78, and rounding to 3 changes it by 8 percent, so 3 is used. A 90 wide rectangle gives
        /// 2.5, Math.Round returns 2 because ties go to even, and that is 20 percent off, so 2.5
        /// stays.
        /// </summary>
        private float GetPixelArtTextureScale(InputData inputData, Texture2D texture)
        {
            // Without a texture the scale does not matter, since RenderPixelArtTexture skips null
            // textures.
            if (texture == null)
            {
                return 1f;
            }
            
            var size = new Vector2(texture.Width, texture.Height);
            var buttonRectangle = inputData.VirtualRectangle;
            float scaleX = buttonRectangle.Size.X / size.X;
            float snappedScaleX = (float)Math.Round(scaleX);
            float invNormalizedScale = snappedScaleX / scaleX;
            if (Math.Abs(1f - invNormalizedScale) <= PixelPerfectScaleSnappiness)
            {
                scaleX = snappedScaleX;
            }

            return scaleX;
        }

        private void RenderPixelArtTexture(InputData inputData, Renderer renderer, Texture2D texture, Color color, float priority, float scale)
        {
            if (texture == null)
            {
                return;
            }
            
            // Centers the scaled texture in the rectangle, truncating the position to whole
            // pixels.
            var position = new Vector2(
                (int)(inputData.VirtualRectangle.Center.X - (texture.Width * scale) * 0.5f),
                (int)(inputData.VirtualRectangle.Center.Y - (texture.Height * scale) * 0.5f)
            );
            
            renderer.DrawTexture(
                texture: texture,
                sourceRect: new Rectangle(0, 0, texture.Width, texture.Height),
                destTopLeftCorner: position,
                origin: Vector2.Zero,
                rotation: 0f,
                scale: scale,
                effects: SpriteEffects.None,
                color: color,
                priority: priority);
            
            HasRender = true;
        }

        /// <summary>
        /// Normal and pressed textures for one button. Load returns null for an empty path.
        /// </summary>
        private class ButtonTextures
        {
            public Texture2D Background { get; private set; }
            public Texture2D BackgroundPressed { get; private set; }

            public ButtonTextures(string backgroundPath)
            {
                Background = Load(backgroundPath);
                BackgroundPressed = Load(backgroundPath + "P");
            }

            private Texture2D Load(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                return ContextManager.Singleton.LoadContent<Texture2D>(path);
            }
        }
    }
}
