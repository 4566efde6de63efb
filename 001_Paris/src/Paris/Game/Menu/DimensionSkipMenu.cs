/*
 * Runs the host-side picker for the survival starting level, or in kids mode the starting
 * dimension, shown over character select. Show stores the upper bound and switches the state
 * machine to Visible, whose constructor resets the choice to level 1 or dimension 0. Up and down
 * presses then step the shared SurvivalInfo value within its bounds, refresh the label through
 * UpdateLevel, and report the new value to the owning CharacterSelect. Only the network host
 * changes the value or drives the menu. While Visible, each tick chains the portal animations and
 * picks a palette from the chosen level.
 */
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Paris.Game.Menu
{
    /// <summary>
    /// Menu owned by a CharacterSelect; it passes MenuActionX and the DimensionSkip layout path to
    /// the base menu.
    /// </summary>
    internal class DimensionSkipMenu : MenuBase
    {
        /// <summary>
        /// AddStates registers StateVisible and then StateHidden, in the same order as these
        /// values; each value is cast to byte for _fsm.
        /// </summary>
        protected enum States
        {
            Visible = 0,
            Hidden = 1,
            Count = 2
        }

        /// <summary>
        /// Told of every value change made by PressedUp and PressedDown.
        /// </summary>
        private CharacterSelect _owner;
        private MenuTextControl _level;
        private AnimatedObjectControl _portalBG;
        private AnimatedObjectControl _portalBGOverlay;
        private TouchButtonControl _arrowUpTouch;
        private TouchButtonControl _arrowDownTouch;
        private TouchButtonControl _acceptTouch;
        /// <summary>
        /// Upper bound given to Show, used as the cap for both SkipToLevel and GoToDimensionIndex.
        /// </summary>
        private int _maxLevel;
        /// <summary>
        /// SkipToLevel as it was before the latest change, or null after Reset; UpdateLevel
        /// compares it with the current value to decide on the colour shift and the select sound.
        /// </summary>
        private int? _prevLevel;
        public bool Hidden => _fsm.IsInState((byte)States.Hidden);
        /// <summary>
        /// Input is also blocked while the multi-dash has focus or a popup is visible.
        /// </summary>
        public override bool DisableInput => base.DisableInput || GameContextManager.Singleton.MultiDash.HasFocus || ContextManager.Singleton.Popup.Visible;
        public DimensionSkipMenu(CharacterSelect owner)
            : base(MenuButtons.MenuActionX, "Menu\\Project\\DimensionSkip")
        {
            _owner = owner;
        }

        public override void Init()
        {
            base.Init();
            base.ButtonDisplay.TextOutlineColor = new global::Microsoft.Xna.Framework.Color(0, 80, 208, 255);
			_level = _menu.GetMenuObjectByName("Level") as MenuTextControl;
			_portalBG = _menu.GetMenuObjectByName("PortalBG") as AnimatedObjectControl;
            // In kids mode both portal animations are stopped, so the background stays still.
            if (GameInfo.Singleton.SurvivalInfo.KidsMode)
            {
                _portalBG.Stop();
            }

            _portalBGOverlay = _menu.GetMenuObjectByName("PortalBGOverlay") as AnimatedObjectControl;
            if (GameInfo.Singleton.SurvivalInfo.KidsMode)
            {
                _portalBGOverlay.Stop();
            }

            base.ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
            base.ButtonDisplay.Icons.Init();
            base.ButtonDisplay.SetIcon(MenuButtons.MenuActionX, "BackWhite");
            base.ButtonDisplay.TextCase = TextCase.Uppercase;
            base.ButtonDisplay.Font = new FontID("NutshellNewsOutline");
            _arrowUpTouch = _menu.GetMenuObjectByName("ArrowUpTouchZone") as TouchButtonControl;
			TouchButtonControl arrowUpTouch = _arrowUpTouch;
			// The handler is appended to any existing callback with Delegate.Combine rather than
			// replacing it, and it calls the same method the controller path uses.
			arrowUpTouch.PressCallback = (TouchButtonControl.OnPressCallback)global::System.Delegate.Combine(arrowUpTouch.PressCallback, (TouchButtonControl.OnPressCallback)delegate
			{
				PressedUp();
			});
			_arrowDownTouch = _menu.GetMenuObjectByName("ArrowDownTouchZone") as TouchButtonControl;
			TouchButtonControl arrowDownTouch = _arrowDownTouch;
			arrowDownTouch.PressCallback = (TouchButtonControl.OnPressCallback)global::System.Delegate.Combine(arrowDownTouch.PressCallback, (TouchButtonControl.OnPressCallback)delegate
			{
				PressedDown();
			});
			_acceptTouch = (_menu.GetMenuObjectByName("AcceptTouch") as TouchButtonControl);
			TouchButtonControl acceptTouch = _acceptTouch;
			acceptTouch.PressCallback = (TouchButtonControl.OnPressCallback)global::System.Delegate.Combine(acceptTouch.PressCallback, (TouchButtonControl.OnPressCallback)delegate
			{
				Accept(mouseClick: true);
			});
            // The menu starts hidden and becomes visible only through Show.
            _fsm.SetState((byte)States.Hidden);
        }

        public override void Reset()
        {
            base.Reset();
            // With _prevLevel null, the next UpdateLevel skips the colour shift because there is
            // no earlier value to compare.
            _prevLevel = null;
            _fsm.SetState((byte)States.Hidden);
        }

        public override void Uninit()
        {
            base.Uninit();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // Peers that are not the host get no input: accept touch is disabled, no buttons are
            // active and no controller is set.
            if (!NetworkManagerBase.Singleton.IsHost)
            {
                _acceptTouch.Interactable = false;
                ActiveButtons = MenuButtons.None;
                base.Controller = null;
                return;
            }

            PlayerInfo localHostPlayer = PlayerManager.Singleton.LocalHostPlayer;
            if (localHostPlayer != null)
            {
                base.Controller = (PlayerController)localHostPlayer.Controller;
                ActiveButtons = MenuButtons.Accept;
                // The touch zones are shown only when the host player's controller reports touch
                // input; a null controller compares unequal to Touch, so they are hidden.
                bool touchInput = _arrowDownTouch.Visible = (_arrowUpTouch.Visible = (_acceptTouch.Visible = ((BaseController)base.Controller)?.GetControllerType() == ParisInputType.Touch));
                _acceptTouch.Interactable = touchInput;
            }
            else
            {
                ActiveButtons = MenuButtons.None;
                base.Controller = null;
            }
        }

        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateVisible));
            _fsm.AddState(new FSM.State(StateHidden));
        }

        public void Show(int maxLevel)
        {
            _maxLevel = maxLevel;
            AudioManager.Singleton.PlayMusic("MISC_Turtle_Lair_Loop", "MISC_Turtle_Lair_Intro", true, true, 1f);
            // ChangeState runs the Visible constructor, which resets the chosen value and
            // refreshes the label.
            _fsm.ChangeState((byte)States.Visible);
        }

        /// <summary>
        /// Saves the old SkipToLevel in _prevLevel so a later UpdateLevel can compare; this method
        /// does not refresh the label itself.
        /// </summary>
        public void SetReplicatedSkipToLevel(int val)
        {
            _prevLevel = GameInfo.Singleton.SurvivalInfo.SkipToLevel;
            GameInfo.Singleton.SurvivalInfo.SkipToLevel = val;
        }

        public override bool Accept(bool mouseClick)
        {
            // Only the host plays the confirm sound, stops the music and hides the menu;
            // base.Accept runs on every peer either way.
            if (NetworkManagerBase.Singleton.IsHost)
            {
                AudioManager.Singleton.PlaySound(MenuSounds.Confirm);
                AudioManager.Singleton.StopMusic(0.2f);
                _fsm.ChangeState((byte)States.Hidden);
            }

            return base.Accept(mouseClick);
        }

        public override void MenuActionX()
        {
            base.MenuActionX();
        }

        public override void PressedUp()
        {
            if (NetworkManagerBase.Singleton.IsHost)
            {
                // _prevLevel records SkipToLevel even in kids mode, where the dimension index
                // changes instead.
                _prevLevel = GameInfo.Singleton.SurvivalInfo.SkipToLevel;
                if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex = GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex + 1;
                    // The value is clamped at _maxLevel: with _maxLevel 5 and a value of 5,
                    // pressing up gives 6, which is set back to 5.
                    if (GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex > _maxLevel)
                    {
                        GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex = _maxLevel;
                    }
                }
                else
                {
                    GameInfo.Singleton.SurvivalInfo.SkipToLevel = GameInfo.Singleton.SurvivalInfo.SkipToLevel + 1;
                    if (GameInfo.Singleton.SurvivalInfo.SkipToLevel > _maxLevel)
                    {
                        GameInfo.Singleton.SurvivalInfo.SkipToLevel = _maxLevel;
                    }
                }

                UpdateLevel();
                if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    // The new value is passed to the owner as a byte.
                    _owner.OnDimensionSkipLevelChanged((byte)GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex);
                }
                else
                {
                    _owner.OnDimensionSkipLevelChanged((byte)GameInfo.Singleton.SurvivalInfo.SkipToLevel);
                }
            }
        }

        public override void PressedDown()
        {
            if (NetworkManagerBase.Singleton.IsHost)
            {
                _prevLevel = GameInfo.Singleton.SurvivalInfo.SkipToLevel;
                if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex = GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex - 1;
                    // The dimension index has a floor of 0 and the level a floor of 1: at level 1,
                    // pressing down gives 0, which is set back to 1.
                    if (GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex < 0)
                    {
                        GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex = 0;
                    }
                }
                else
                {
                    GameInfo.Singleton.SurvivalInfo.SkipToLevel = GameInfo.Singleton.SurvivalInfo.SkipToLevel - 1;
                    if (GameInfo.Singleton.SurvivalInfo.SkipToLevel < 1)
                    {
                        GameInfo.Singleton.SurvivalInfo.SkipToLevel = 1;
                    }
                }

                UpdateLevel();
                if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    _owner.OnDimensionSkipLevelChanged((byte)GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex);
                }
                else
                {
                    _owner.OnDimensionSkipLevelChanged((byte)GameInfo.Singleton.SurvivalInfo.SkipToLevel);
                }
            }
        }

        public void UpdateLevel()
        {
            // OverrideString is cleared first so the localized Text shows in kids mode; the other
            // branches set it again.
            _level.OverrideString = null;
            if (GameInfo.Singleton.SurvivalInfo.KidsMode)
            {
                // The label key is "mnuDimension" followed by the name of the dimension entry at
                // GoToDimensionIndex.
                _level.Text =  new LocID("mnuDimension" + SurvivalDimensionList.Singleton.Items[(int)GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex].Name);
            }
            else if (GameInfo.Singleton.SurvivalInfo.SkipToLevel == GameSettings.Singleton.SurvivalDimensionSkipLevelMax)
            {
                // At the configured maximum the label gets a plus sign, so a maximum of 10 shows
                // as "10+".
                _level.OverrideString = GameSettings.Singleton.SurvivalDimensionSkipLevelMax + "+";
            }
            else
            {
                _level.OverrideString = GameInfo.Singleton.SurvivalInfo.SkipToLevel.ToString();
            }

            // The colour shift plays only outside kids mode, and only when both values exist and
            // differ.
            if (!GameInfo.Singleton.SurvivalInfo.KidsMode && _prevLevel.HasValue && GameInfo.Singleton.SurvivalInfo.SkipToLevel.HasValue && _prevLevel.Value != GameInfo.Singleton.SurvivalInfo.SkipToLevel)
            {
                _portalBG.PlayAnimation("Colorshift1");
            }

            // The select sound plays whenever the values differ; a null _prevLevel against a set
            // level counts as a difference.
            if (_prevLevel != GameInfo.Singleton.SurvivalInfo.SkipToLevel)
            {
                AudioManager.Singleton.PlaySound(MenuSounds.Select);
            }
        }

        public void StateHidden(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Hiding clears the active buttons.
                    ActiveButtons = MenuButtons.None;
                    break;
                case FSM.StateStep.Tick:
                case FSM.StateStep.Destructor:
                case FSM.StateStep.PostTick:
                case FSM.StateStep.Render:
                    break;
            }
        }

        protected virtual void StateVisible(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The value from before the reset is recorded so UpdateLevel can compare
                    // against it.
                    _prevLevel = GameInfo.Singleton.SurvivalInfo.SkipToLevel;
                    if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                    {
                        GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex = 0;
                    }
                    else
                    {
                        GameInfo.Singleton.SurvivalInfo.SkipToLevel = 1;
                    }

                    UpdateLevel();
                    break;
                case FSM.StateStep.Tick:
                    // Waits until the current portal animation finishes before starting the next
                    // one.
                    if (!_portalBG.Finished)
                    {
                        return;
                    }

                    if (_portalBG.Animator.CurrentAnimationName == "Colorshift1")
                    {
                        // Palette by level: levels 1–2 use palette 1 with the overlay stopped,
                        // levels 3–4 use palette 2 with the Moderate overlay, and any other level
                        // uses palette 3 with the Hard overlay; level 4, for example, gives
                        // palette 2.
                        switch (GameInfo.Singleton.SurvivalInfo.SkipToLevel)
                        {
                            case 1:
                            case 2:
                                _portalBG.Palette = 1;
                                _portalBGOverlay.Stop();
                                break;
                            case 3:
                            case 4:
                                _portalBG.Palette = 2;
                                _portalBGOverlay.Palette = _portalBG.Palette;
                                _portalBGOverlay.PlayAnimation("Moderate");
                                break;
                            default:
                                _portalBG.Palette = 3;
                                _portalBGOverlay.Palette = _portalBG.Palette;
                                _portalBGOverlay.PlayAnimation("Hard");
                                break;
                        }

                        // Once the palette is set, the next portal animation starts.
                        _portalBG.PlayAnimation("colorshift2");
                    }
                    else if (_portalBG.Animator.CurrentAnimationName == "Colorshift2")
                    {
                        // When this animation has finished, the portal settles on Idle.
                        _portalBG.PlayAnimation("Idle");
                    }

                    break;
                case FSM.StateStep.Destructor:
                    // Leaving Visible clears the menu focus.
                    _menu.Focus = null;
                    break;
                case FSM.StateStep.PostTick:
                case FSM.StateStep.Render:
                    break;
            }
        }
    }
}
