/*
 * Holds the shared behaviour of every menu context: it owns an optional GameMenu loaded by name,
 * an FSM for states added by subclasses, and a ButtonDisplay of prompt icons in the bottom-right
 * corner. Each Tick runs the FSM, passes the controller to the inner menu unless input is
 * disabled, follows switches between input devices, and turns button clicks and controller actions
 * into calls to empty virtual handlers that subclasses override. Render keeps the button icons
 * matched to the local host's controller and draws the menu, the FSM and the overridable render
 * hooks. When a shader effect is present, Render also blends two render targets through an alpha
 * mask.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Paris.System.FSM;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Context;
using CalteRia.Menu.Control;
using CalteRia.System;
using Paris.System.Input;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;

namespace CalteRia.Menu
{ 
    /// <summary>
    /// Subclasses add their behaviour through AddStates and the virtual input and render hooks. The
    /// base versions do nothing.
    /// </summary>
    public class MenuBase : Context.Context
    {
        /// <summary>
        /// A transparent pixel shared by all menus, loaded only once. It stands in as the mask
        /// texture when no alpha mask is set.
        /// </summary>
        private static Texture2D _emptyPixelTxt = null;
        protected GameMenu _menu = null;
        protected FSM _fsm = new FSM();
        protected ButtonDisplay _buttonDisplay = null;
        private Effect _shaderEffect = null;
        private EffectParameter _shaderIntensityParam = null;
        private EffectParameter _shaderTimerParam = null;
        private EffectParameter _shaderMaskStrengthParam = null;
        private EffectParameter _shaderMaskInvertParam = null;
        private EffectParameter _shaderMaskTextureParam = null;
        private EffectParameter _shaderMaskPosParam = null;
        private EffectParameter _shaderMaskSizeParam = null;
        private EffectParameter _shaderColorIntensityParam = null;
        private EffectParameter _shaderGlowIntensityParam = null;

        protected SoundID ConfirmSound { get; set; } = new SoundID();
        protected SoundID CancelSound { get; set; } = new SoundID();

        /// <summary>
        /// An empty or null menu name leaves _menu null; the ?. calls further down allow for that.
        /// </summary>
        public MenuBase(MenuButtons activeButtons, string menu)
        {
            if (!String.IsNullOrEmpty(menu)) _menu = ContextManager.Singleton.LoadContent<GameMenu>(menu);

            if (_emptyPixelTxt == null) _emptyPixelTxt = ContextManager.Singleton.LoadContent<Texture2D>("Global\\transparentpixel", true);

            // The button display is anchored 9 pixels in from the bottom-right corner of the game
            // resolution.
            _buttonDisplay = new ButtonDisplay(EngineSettings.Singleton.GameResolution + new Vector2(-9f, -9f), TextCase.Normal);
            _buttonDisplay.ActiveButtons = activeButtons;

            RenderProjection = Matrix.Identity;

            // SecondaryTarget is static and created only once, at the game resolution, then reused
            // by every later menu instance.
            if (SecondaryTarget == null) SecondaryTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y);
        }

        public virtual bool IsPopupMenu => false;  

        public static RenderTarget2D RenderTarget { get; private set; }
        public Viewport RenderViewport { get; private set; }
        public Matrix RenderProjection { get; private set; }

        public static RenderTarget2D SecondaryTarget { get; private set; }

        protected virtual MenuButtons ActiveButtons { get { return _buttonDisplay.ActiveButtons; } set { _buttonDisplay.ActiveButtons = value; } }
        /// <summary>
        /// The controller whose actions drive this menu. ResetController sets it to player 0's
        /// controller.
        /// </summary>
        public MenuController Controller { get; protected set; } = null;
        protected ButtonDisplay ButtonDisplay { get => _buttonDisplay; }
        /// <summary>
        /// When true, Tick stops handling input, takes the controller away from the inner menu and
        /// resets the controller each tick, and Render hides the button display.
        /// </summary>
        public virtual bool DisableInput { get; set; } = false;

        /// <summary>
        /// When AlphaMaskTexture is null the mask strength is set to 0. AlphaMaskSampleRegion is in
        /// the mask texture's pixels.
        /// </summary>
        public Texture2D AlphaMaskTexture { get; set; } = null;
        public Rectangle AlphaMaskSampleRegion { get; set; } = new Rectangle();
        public bool AlphaMaskInvert { get; set; } = false;
        public bool DisableButtonFlashing { get; set; } = false;

        /// <summary>
        /// The order matters: the controller is chosen before the FSM and inner menu start, and
        /// AddStates runs last so new states find the menu and button display already set up.
        /// </summary>
        public override void Init()
        {
            base.Init();

            ResetController();

            _fsm.Init();

            _menu?.Init();

            if (_buttonDisplay != null)
            {
                _buttonDisplay.SetLocID(MenuButtons.Accept, new System.Localisation.LocID("mnuConfirm"));
                _buttonDisplay.SetLocID(MenuButtons.Cancel, new System.Localisation.LocID("mnuBack"));
                _buttonDisplay.SetLocID(MenuButtons.Back, new System.Localisation.LocID("mnuHelp"));
                _buttonDisplay.RefreshLayout();
            }

            UpdateActiveShader();

            AddStates();
        }

        public override void Reset()
        {
            base.Reset();

            _menu?.Reset();

            DisableInput = false;
        }

        protected virtual void AddStates()
        {
        }

        public override void Uninit()
        {
            base.Uninit();

            _fsm.Uninit();
            _menu?.Uninit();
            // The menu is dropped after Uninit, so any later Tick or Render skips it through the
            // null checks.
            _menu = null;
        }

        public override void Tick(float deltaTime)
        {
            // PreTick runs before the base context ticks and Tick runs after it, which brackets
            // the context's own update.
            _fsm.PreTick();

            base.Tick(deltaTime);

            _fsm.Tick(deltaTime);
            _buttonDisplay.Tick(deltaTime);

            if (_menu != null)
            {
                // Disabling input detaches the controller from the inner menu. Re-enabling gives
                // it the current Controller, which also picks up a controller changed by
                // ResetController.
                if (DisableInput && _menu.Controller != null) _menu.Controller = null;
                else if (!DisableInput && _menu.Controller != Controller) _menu.Controller = Controller;

                _menu.Tick(deltaTime);
            }

            // Input is handled only when a controller exists, input is enabled, and the FSM did
            // not change state this tick. Otherwise the controller is reset instead.
            if (Controller != null && !DisableInput && !_fsm.HasChanged)
            {
                // if input type changed then refresh control player controller
                // as long as we aren't already using touch screen keyboard
                ulong deviceID;
                ParisInputType currInput = InputManagerBase.Singleton.SomeonePressedSomething(true, true, out deviceID);
                // A controller of Keyboard type is switched to Touch on every such tick, for both
                // player 0 and the menu controller, whatever input was just pressed.
                if (Controller.GetControllerType() == ParisInputType.Keyboard)
                {
                    // we are using touch screen keyboard right now? then reassign player controllers
                    if (PlayerManager.Singleton.Players.Count > 0 && PlayerManager.Singleton.Players[0] != null) // check if there are players
                    {
                        PlayerManager.Singleton.Players[0].Reassign(ParisInputType.Touch, deviceID);
                    }
                    // update menu controller
                    if (Controller != null)
                    {
                        Controller.SetInputType(ParisInputType.Touch, deviceID);
                    }
                }
                // catch input type change
                else if (currInput != ParisInputType.None)
                {
                    // The glyph type now on screen comes from the renderer's current controller,
                    // with XBOX used when there is none.
                    GamePadButtonType currController = (GamePadButtonType)(Renderer.Singleton.ButtonRender.CurrentController != null ? (int)Renderer.Singleton.ButtonRender.CurrentController.GetButtonType() : (int)GamePadButtonType.XBOX);
                    GamePadButtonType currInputController = InputManagerBase.Singleton.GetButtonType(currInput);
                    // Players are reassigned only when the new input would show different button
                    // glyphs, so repeated presses on the same kind of device do not rebuild the
                    // layout.
                    if (currController != currInputController)
                    {
                        // reassign player controllers (so that keyboards will now act like controllers i.e. they will now be able to press controller icons)
                        if (PlayerManager.Singleton.Players.Count > 0 && PlayerManager.Singleton.Players[0] != null) // check if there are players
                        {
                            PlayerManager.Singleton.Players[0].Reassign(currInput, deviceID);
                        }
                        // update menu controller
                        if (Controller != null)
                        {
                            Controller.SetInputType(currInput, deviceID);
                        }
                        // refresh button display
                        Renderer.Singleton.ButtonRender.CurrentController = Controller;
                        _buttonDisplay.RefreshLayout();
                    }
                }

                // single out mouse clicks on UI buttons
                bool mouseAccepted = false;
                if (!Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
                {
                    // A mouse click counts only when the Accept button was clicked and the left
                    // button was just released. When the mouse is disabled or absent this stays
                    // false.
                    mouseAccepted = _buttonDisplay.JustClickedButton == MenuButtons.Accept && InputManagerBase.Singleton.IsMouseButtonJustReleased(ParisMouseButton.Left);
                    if (mouseAccepted) Accept(true);
                }

                // handle menu moving
                Vector2 res = Controller.GetDirection(Controller.MenuMove, true);
                // A positive Y means up. Vertical and horizontal moves are checked separately, so
                // a diagonal triggers one of each in the same tick.
                if (res.Y > 0)      PressedUp();
                else if (res.Y < 0) PressedDown();
                if (res.X < 0)      PressedLeft();
                else if (res.X > 0) PressedRight();

                // handle other inputs
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionX || Controller.IsJustTriggered(Controller.MenuActionX)) MenuActionX();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionY || Controller.IsJustTriggered(Controller.MenuActionY)) MenuActionY();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionLB || Controller.IsJustTriggered(Controller.MenuActionLB)) MenuActionLB();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionRB || Controller.IsJustTriggered(Controller.MenuActionRB)) MenuActionRB();
                // A mouse accept already handled above is not sent a second time through the
                // controller path.
                if (!mouseAccepted && (_buttonDisplay.JustClickedButton == MenuButtons.Accept || Controller.IsJustTriggered(Controller.MenuAccept)))
                {
                    Accept(false);
                }
                // The cancel sound plays only when Cancel returns true, which the base version
                // never does.
                if (_buttonDisplay.JustClickedButton == MenuButtons.Cancel || Controller.IsJustTriggered(Controller.MenuCancel) || InputManagerBase.Singleton.JustPressedBackHardware)
                {
                    if (Cancel())
                    {
                        AudioManager.Singleton.PlaySound(CancelSound, -1);
                    }
                }
                // The LB and RB actions also page the menu. A clicked on-screen LB or RB button
                // runs only MenuActionLB or MenuActionRB, not the paging.
                if (Controller.IsJustTriggered(Controller.MenuActionLB)) MenuPageLeft();
                if (Controller.IsJustTriggered(Controller.MenuActionRB)) MenuPageRight();

                if (_buttonDisplay.JustClickedButton == MenuButtons.Back || Controller.IsJustTriggered(Controller.MenuBack)) MenuActionBack();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuPause || Controller.IsJustTriggered(Controller.MenuPause)) MenuActionPause();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuStart || Controller.IsJustTriggered(Controller.MenuStart)) MenuActionStart();
            }
            else
            {
                // Runs on every tick that skips input, so Controller keeps following player 0.
                ResetController();
            }
        }

        public override void RegainFocus()
        {
            base.RegainFocus();

            InputActionManager.Singleton.GetActionSet("Menu").Reset();
        }

        /// <summary>
        /// With no players, Controller and the button display keep their previous controller. Every
        /// player's controller is still switched to the "Menu" action set.
        /// </summary>
        public void ResetController()
        {
            if (PlayerManager.Singleton.Players.Count > 0)
            {
                // Player 0's controller is cast to PlayerController, so it must be of that type.
                Controller = (PlayerController)PlayerManager.Singleton.Players[0].Controller;
                _buttonDisplay.CurrentController = Controller;
            }

            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
                player.Controller.ActiveSet = "Menu";
        }

        public void UpdateActiveShader()
        {
            Renderer renderer = Renderer.Singleton;
        }

        /// <summary>
        /// Button flashing is switched off only for the duration of this render and turned back on
        /// at the end.
        /// </summary>
        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;

            renderer.ButtonRender.DisableButtonFlashRendering = DisableButtonFlashing;

            base.Render();

            // update controller based on current button icons
            bool lastWasController = true;
            if (Controller != null)
            {
                // The glyph type is recorded before the renderer's controller is replaced, so the
                // layout is rebuilt only when the host's controller shows different icons.
                GamePadButtonType currController = (GamePadButtonType)(renderer.ButtonRender.CurrentController != null ? (int)renderer.ButtonRender.CurrentController.GetButtonType() : (int)GamePadButtonType.XBOX);
                if (PlayerManager.Singleton.LocalHostPlayer != null && PlayerManager.Singleton.LocalHostPlayer.Controller != null)
                {
                    renderer.ButtonRender.CurrentController = PlayerManager.Singleton.LocalHostPlayer.Controller;
                }
                if (_buttonDisplay != null)
                {
                    _buttonDisplay.CurrentController = renderer.ButtonRender.CurrentController;
                    GamePadButtonType newController = (GamePadButtonType)(renderer.ButtonRender.CurrentController != null ? (int)renderer.ButtonRender.CurrentController.GetButtonType() : (int)GamePadButtonType.XBOX);
                    if (currController != newController) _buttonDisplay.RefreshLayout();
                }
            }
            else
            {
                renderer.ButtonRender.CurrentController = MenuController.DefaultController;
                if (_buttonDisplay != null) _buttonDisplay.CurrentController = MenuController.DefaultController;
            }

            // menu contents
            _menu?.Render();
            _fsm.Render();

            RenderAboveMenu();

            // check if controller was used
            lastWasController = true;
            if (Controller != null) lastWasController = InputManagerBase.IsInputTypeController(Controller.GetControllerType());

            RenderBelowButtonDisplay();

            if (_buttonDisplay != null)
            {
                // The button display is hidden while another popup is visible, unless this menu is
                // a popup itself, and also while input is disabled.
                if ((IsPopupMenu || !ContextManager.Singleton.Popup.Visible) && !DisableInput) _buttonDisplay.Render();
            }

            // The masked composite: the secondary view is drawn into SecondaryTarget, then
            // RenderTarget and SecondaryTarget are each drawn full-screen through the same effect.
            if (_shaderEffect != null)
            {
                RenderAboveButtonDisplay();

                renderer.Push(true, Vector2.Zero, RenderViewport, 1f, false, SecondaryTarget, RenderProjection);

                RenderSecondaryView();

                renderer.Pop();

                // The shared pixel keeps the effect from ever receiving a null texture; mask
                // strength 0 then switches masking off.
                Texture2D maskTexture = AlphaMaskTexture == null ? _emptyPixelTxt : AlphaMaskTexture;

                _shaderTimerParam.SetValue(0f);
                _shaderIntensityParam.SetValue(0f);
                _shaderColorIntensityParam.SetValue(0f);
                _shaderGlowIntensityParam.SetValue(0f);
                _shaderMaskTextureParam.SetValue(maskTexture);
                _shaderMaskStrengthParam.SetValue(AlphaMaskTexture != null ? 1f : 0f);
                _shaderMaskInvertParam.SetValue(AlphaMaskInvert ? 1f : 0f);
                _shaderEffect.Parameters["DiffuseColor"].SetValue(new Vector4(Color.White.ToVector3(), 1f));
                _shaderEffect.Parameters["MaskPos"].SetValue(new Vector2(0f, 0f));
                _shaderEffect.Parameters["MaskSize"].SetValue(new Vector2(0f, 0f));
                // The sample region is converted to 0–1 texture coordinates. X = 64 on a
                // 256-pixel-wide mask gives 0.25.
                _shaderMaskPosParam.SetValue(new Vector2((float)AlphaMaskSampleRegion.X/maskTexture.Width, (float)AlphaMaskSampleRegion.Y/maskTexture.Height));
                _shaderMaskSizeParam.SetValue(new Vector2((float)AlphaMaskSampleRegion.Width/maskTexture.Width, (float)AlphaMaskSampleRegion.Height/maskTexture.Height));

                renderer.Push(true, Vector2.Zero, Renderer.INVALID_VIEWPORT, 1f, false, _shaderEffect);
                renderer.DrawTexture(RenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, new Vector2(renderer.ScreenSize.X, renderer.ScreenSize.Y), Color.White);
                renderer.Pop();

                // The second pass uses the opposite invert setting, so with a mask present the
                // secondary view fills the areas the first pass masked out.
                _shaderMaskInvertParam.SetValue(!AlphaMaskInvert ? 1f : 0f);
                _shaderGlowIntensityParam.SetValue(0f);

                renderer.Push(false, Vector2.Zero, Renderer.INVALID_VIEWPORT, 1f, false, _shaderEffect);
                renderer.DrawTexture(SecondaryTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, new Vector2(renderer.ScreenSize.X, renderer.ScreenSize.Y), Color.White);
                renderer.Pop();
            }

            // Always reset afterwards so the flashing setting does not carry over to other
            // renders.
            renderer.ButtonRender.DisableButtonFlashRendering = false;
        }

        // called at the beginning of secondary render target
        // useful for any alpha masked menus under which there
        // is some rendering
        public virtual void RenderSecondaryView()
        {
        }

        // called after the menu is rendered; this is useful for any
        // secondary menus above it to be rendered (usually with some transparency)
        public virtual void RenderAboveMenu()
        {
        }

        // called after RenderAboveMenu and before the button display is rendered
        public virtual void RenderBelowButtonDisplay()
        {
        }

        /// <summary>
        /// Called inside the shader path only, just before the secondary render target is filled.
        /// </summary>
        public virtual void RenderAboveButtonDisplay()
        {
        }

        public virtual void PressedUp()
        {
        }

        public virtual void PressedDown()
        {
        }

        public virtual void PressedLeft()
        {
        }

        public virtual void PressedRight()
        {
        }

        public virtual void MenuActionX()
        {
        }

        public virtual void MenuActionY()
        {
        }

        public virtual void MenuActionLB()
        {
        }

        public virtual void MenuActionRB()
        {
        }

        public virtual void MenuPageLeft()
        {
        }

        public virtual void MenuPageRight()
        {
        }

        public virtual void SeekToCategory(int i)
        {
        }

        public virtual void MenuActionBack()
        {
        }

        public virtual void MenuActionPause()
        {
        }

        public virtual void MenuActionStart()
        {
        }

        /// <summary>
        /// Receives whether a mouse click caused the accept. The base version does nothing, and
        /// Tick ignores the result.
        /// </summary>
        public virtual bool Accept(bool mouseClick)
        {
            return false;
        }

        /// <summary>
        /// Returning true makes Tick play CancelSound. The base version returns false, so it stays
        /// silent.
        /// </summary>
        public virtual bool Cancel()
        {
            return false;
        }

        public virtual void ResetOptions()
        {
        }
    }
}
