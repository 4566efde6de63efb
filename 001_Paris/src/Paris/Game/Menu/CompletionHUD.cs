/*
 * Runs the end-of-level results screen as a timed sequence on a finite state machine. The owner
 * sets CompletionInfo, calls Show, then calls Tick and Render every frame. Tick advances the
 * current state and turns any screen touch into Confirm. The sequence waits for completion data,
 * pauses, fades the background to black, flashes, and whitens the title. It then counts up time,
 * total hits, longest streak and KOs, presents an award with a camera shake, and idles until
 * confirmed. On confirm it hides the elements one at a time and fades out. Every state shares the
 * single _stateTimer field.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CalteRia;
using CalteRia.Data;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.System.FSM;
using Paris.Game.System;
using Paris.Game.Data;
using Paris.System.Utilities;
using Paris.System.Input;
using CalteRia.Audio;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Paris.Game.Menu.Control;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;

namespace Paris.Game.Menu
{
    /// <summary>
    /// Owns its own menu layout and state machine. Init must run before Reset, Show, Tick or
    /// Render, because those all use the controls and states that Init resolves and registers.
    /// </summary>
    public class CompletionHUD : ParisObject
    {
        /// <summary>
        /// Composite format strings that StateShowRewardWinner fills with the AwardType value.
        /// string.Format writes the enum member's name, so each award type gets its own
        /// localisation IDs for the title and description.
        /// </summary>
        private const string LOCID_REWARD_TEXT = "mnuCompletionScreen{0}Title";
        private const string LOCID_REWARD_DESC = "mnuCompletionScreen{0}Desc";

        /// <summary>
        /// Durations in seconds. Each state compares _stateTimer against one of these. Some states
        /// borrow another state's constant: ShowTime uses ANIM_SHOWTOTALHITS_TIME, ShowKOs uses
        /// ANIM_WAITFORTIME_TIME, ShowKOsValue uses ANIM_SHOWTOTALHITSVALUE_TIME, and ShowKOsWinner
        /// uses ANIM_SHOWLONGESTSTREAKWINNERS_TIME. Changing one constant therefore affects several
        /// states.
        /// </summary>
        private const float ANIM_FADETOBLACK_TIME = 0.24f;
        private const float ANIM_WAITFORFLASH_TIME = 1.00f;
        private const float ANIM_FLASH_TIME = 0.03f;
        private const float ANIM_TEXTFLASH_TIME = 0.06f;
        private const float ANIM_WAITFORTIME_TIME = 0.50f;
        private const float ANIM_SHOWTOTALHITS_TIME = 0.5f;
        private const float ANIM_SHOWTOTALHITSVALUE_TIME = 0.18f;
        private const float ANIM_SHOWLONGESTSTREAK_TIME = 0.5f;
        private const float ANIM_SHOWLONGESTSTREAKVALUE_TIME = 0.18f;
        private const float ANIM_SHOWLONGESTSTREAKWINNERS_TIME = 0.1f;
        private const float ANIM_SHOWSOLOREWARDTEXT_TIME = 0.2f;
        private const float ANIM_SHOWREWARDWINNER_TIME = 0.5f;
        private const float ANIM_SHOWREWARDBANNER_TIME = 0.1f;
        private const float ANIM_SHOWREWARDTEXT_TIME = 0.1f;
        private const float ANIM_SHAKECAMERA_TIME = 0.39f;
        /// <summary>
        /// Shake amplitude, applied only on the Y axis in StateScreenShake.
        /// </summary>
        private const float ANIM_SHAKE_INTENSITY = 4f;
        private const float ANIM_DISAPPEAR_TIME = 0.3f;

        //// Visuals
        private GameMenu _menu;

        /// <summary>
        /// Full-screen backdrop. Its authored alpha becomes _fadeToBlackAlpha, the target for the
        /// fade-in and the starting point for the fade-out in Disappear.
        /// </summary>
        private ColoredBoxControl _darkBG;
        private MenuTitleHeader _levelCompleteTitle;
        private MenuTextControl _totalHits;
        private FloatTextControl _totalHitsValue;
        private MenuTextControl _longestHitStreak;
        private FloatTextControl _longestHitStreakValue;

        private MenuTextControl _soloRewardText;
        private GroupControl _multiplayerReward;
        private MenuTextControl _winnerName;
        private MenuTextControl _wonTheText;
        private AnimatedObjectControl _rewardBanner;
        private MenuTextControl _rewardWinnerTitle;
        private MenuTextControl _rewardWinnerText;

        private MenuTextControl _time;
        private MenuTextControl _timeValue;

        private TouchButtonControl _continueButton;

        private MenuTextControl _totalKOs;
        private AnimatedObjectControl _totalKOWinnerStar;

        private FloatTextControl _soloKOsValue;

        private ColoredBoxControl _flashBox;

        //// Data
        public LevelCompletedExtraInfo CompletionInfo { get; set; }
        /// <summary>
        /// Elapsed seconds shown while the time line counts up. It is truncated to whole seconds
        /// during the count.
        /// </summary>
        private float _timeCounter = 0f;
        /// <summary>
        /// TotalHitCount, captured when ShowTotalHitsValue begins. If CompletionInfo is null at
        /// that point, the value from the previous showing remains.
        /// </summary>
        private float _totalHitsFloat;
        private float _longestStreakFloat;
        /// <summary>
        /// Starting scale for the shrink-to-1 animations in ShowSoloRewardText and
        /// ShowRewardBanner.
        /// </summary>
        private float _rewardTextScale;

        /// <summary>
        /// Four portrait slots shown next to the longest streak value, one per winner. They are
        /// filled from index 0 in the order of PlayerManager's player list.
        /// </summary>
        List<AnimatedObjectControl> _longestHitStreakWinners = new List<AnimatedObjectControl>();
        /// <summary>
        /// Slot index of the next winner visited by ShowLongestStreakWinner's Tick.
        /// </summary>
        int _longestStreakPlayerIndex;
        /// <summary>
        /// Number of slots filled in that state's Constructor. It is capped at the four slots
        /// available.
        /// </summary>
        int _longestStreakPlayerCount;
        /// <summary>
        /// Player slot indexes (0..MaxPlayers-1) that have a KO entry, rebuilt by ShowKOs. Position
        /// i in this list drives _kosPortrait[i] and _kosValue[i], so portraits are packed from the
        /// left rather than placed at their slot number.
        /// </summary>
        List<byte> _totalKOPlayerIDs = new List<byte>();
        /// <summary>
        /// One portrait per player slot, with _kosValue holding each portrait's "KOsValue" child at
        /// the same index.
        /// </summary>
        List<AnimatedObjectControl> _kosPortrait = new List<AnimatedObjectControl>();
        List<FloatTextControl> _kosValue = new List<FloatTextControl>();
        /// <summary>
        /// Star position relative to the first KO portrait, as authored. Adding it to the winning
        /// portrait's position moves the star there with the same spacing.
        /// </summary>
        Vector2 _koWinnerStarOffset = Vector2.Zero;

        /// <summary>
        /// False while inactive or during the pre-animation delay. In those states Render draws
        /// nothing and Confirm does nothing. WaitForCompletionMessage does count as on screen.
        /// </summary>
        public bool OnScreen { get { return !_fsm.IsInState((byte)States.InactiveIdle) && !_fsm.IsInState((byte)States.WaitForFadeOut); } }
        public bool IsDisappearing { get { return _fsm.IsInState((byte)States.Disappear); } }

        //// State
        private FSM _fsm = new FSM();
        /// <summary>
        /// Shared by every state. Most Constructors zero it and Tick adds deltaTime.
        /// WaitForCompletionMessage instead sets it to 15 and counts down.
        /// </summary>
        private float _stateTimer;
        /// <summary>
        /// Authored backdrop alpha (0-255), read once in Init.
        /// </summary>
        private int _fadeToBlackAlpha;
        /// <summary>
        /// Title colour saved by TextFlash before it is painted white, so the Tick step can blend
        /// back to it.
        /// </summary>
        private Color _levelCompleteTitleColor;

        /// <summary>
        /// Values are cast to byte for the FSM calls. AddStates registers one handler for every
        /// value before Count, in the same order.
        /// </summary>
        enum States
        {
            InactiveIdle,
            ActiveIdle,

            /// <summary>
            /// Entered by Show when CompletionInfo has not arrived yet.
            /// </summary>
            WaitForCompletionMessage,
            /// <summary>
            /// Holds for CompletionPreAnimDelay while OnScreen is false, so nothing is drawn yet.
            /// </summary>
            WaitForFadeOut,

            //// "Flash" intro
            FadeToBlack,
            WaitForFlash,
            Flash,
            TextFlash,

            WaitForTallyStart,

            ShowTime,

            ShowTotalHits,
            ShowTotalHitsValue,

            ShowLongestStreak,
            ShowLongestStreakValue,
            ShowLongestStreakWinner,

            ShowKOs,
            ShowKOsValues,
            ShowKOsWinner,

            ShowSoloRewardText,
            ShowRewardWinner,
            ShowRewardBanner,

            ScreenShake,
            ShowRewardText,

            Disappear,

            /// <summary>
            /// Marks the end of the list. No handler is registered for it.
            /// </summary>
            Count,
        };
        //// Lifecycle
        public CompletionHUD()
        {
            // Loaded here rather than in Init, so the layout exists before Init starts querying
            // it.
            _menu = ContextManager.Singleton.LoadContent<GameMenu>("Menu\\Project\\CompletionHUD");
        }

        public override void Init()
        {
            base.Init();

            // The menu and FSM are initialised before any control lookup and before states are
            // registered.
            _menu.Init();
            _fsm.Init();

            //// Visuals
            _darkBG = (ColoredBoxControl)_menu.GetMenuObjectByName("DarkBG");
            // Captured before FadeToBlack overwrites the colour. This keeps the authored darkness
            // as the fade target for every later showing.
            _fadeToBlackAlpha = _darkBG.Color.A;
            _levelCompleteTitle = (MenuTitleHeader)_menu.GetMenuObjectByName("LevelCompleteTitle");
            _totalHits = (MenuTextControl)_menu.GetMenuObjectByName("TotalHits");
            _totalHitsValue = (FloatTextControl)_menu.GetMenuObjectByName("TotalHitsValue");
            _longestHitStreak = (MenuTextControl)_menu.GetMenuObjectByName("LongestHitStreak");
            _longestHitStreakValue = (FloatTextControl)_menu.GetMenuObjectByName("LongestHitStreakValue");
            // Streak winner controls are named with a 1-based suffix, "LongestStreakWinner1" to
            // "LongestStreakWinner4".
            for (int i = 0; i < 4; ++i)
            {
                _longestHitStreakWinners.Add((AnimatedObjectControl)_menu.GetMenuObjectByName("LongestStreakWinner" + (i + 1)));
            }

            _soloRewardText = (MenuTextControl)_menu.GetMenuObjectByName("SoloRewardText");
            _multiplayerReward = (GroupControl)_menu.GetMenuObjectByName("MultiplayerReward");
            _winnerName = (MenuTextControl)_menu.GetMenuObjectByName("WinnerName");
            _wonTheText = (MenuTextControl)_menu.GetMenuObjectByName("WonTheText");
            _rewardBanner = (AnimatedObjectControl)_menu.GetMenuObjectByName("RewardBanner");
            _rewardWinnerTitle = (MenuTextControl)_menu.GetMenuObjectByName("RewardWinnerTitle");
            _rewardWinnerText = (MenuTextControl)_menu.GetMenuObjectByName("RewardWinnerText");


            _time = (MenuTextControl)_menu.GetMenuObjectByName("Time");
            _timeValue = (MenuTextControl)_menu.GetMenuObjectByName("TimeValue");

            _totalKOs = (MenuTextControl)_menu.GetMenuObjectByName("TotalKOs");
            _totalKOWinnerStar = (AnimatedObjectControl)_menu.GetMenuObjectByName("KOWinnerStar");

            _soloKOsValue = (FloatTextControl)_menu.GetMenuObjectByName("SoloKOsValue");
            // KO portraits use a 0-based suffix, from "TotalKO0" up to MaxPlayers-1. Each one is
            // hidden until ShowKOs decides which to show.
            for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; ++i)
            {
                AnimatedObjectControl kosPortrait = (AnimatedObjectControl)_menu.GetMenuObjectByName("TotalKO" + i);
                _kosPortrait.Add(kosPortrait);
                _kosValue.Add((FloatTextControl)kosPortrait.GetChildObject("KOsValue"));
                kosPortrait.Visible = false;
            }
            // Both positions are read before any state moves the portraits or the star, so the
            // offset reflects the authored layout.
            _koWinnerStarOffset = _totalKOWinnerStar.Position2D - _kosPortrait[0].Position2D;

            _flashBox = (ColoredBoxControl)_menu.GetMenuObjectByName("FlashBox");

            _continueButton = (TouchButtonControl)_menu.GetMenuObjectByName("ContinueButton");
            // A button press takes the same path as a screen tap, through Confirm. The button
            // itself stays hidden.
            _continueButton.PressCallback += ContinueButtonTouch;
            _continueButton.Visible = false;

            // Looks up TotalKO0 through TotalKO5 with a null check and hides any that exist. When
            // MaxPlayers is below six, this also hides portraits that the loop above did not
            // collect.
            for(int i = 0; i < 6; ++i)
            {
                AnimatedObjectControl kosPortrait = (AnimatedObjectControl)_menu.GetMenuObjectByName("TotalKO" + i);
                if (kosPortrait != null)
                {
                    kosPortrait.Visible = false;
                }
            }

            //// States
            AddStates();
        }

        /// <summary>
        /// Registration order follows the States enum from InactiveIdle to Disappear. Inserting a
        /// state means adding it in the same position in both places.
        /// </summary>
        private void AddStates()
        {
            _fsm.AddState(new FSM.State(StateInactiveIdle));
            _fsm.AddState(new FSM.State(StateActiveIdle));
            _fsm.AddState(new FSM.State(StateWaitForCompletionMessage));
            _fsm.AddState(new FSM.State(StateWaitForFadeOut));
            _fsm.AddState(new FSM.State(StateFadeToBlack));
            _fsm.AddState(new FSM.State(StateWaitForFlash));
            _fsm.AddState(new FSM.State(StateFlash));
            _fsm.AddState(new FSM.State(StateTextFlash));
            _fsm.AddState(new FSM.State(StateWaitForTallyStart));
            _fsm.AddState(new FSM.State(StateShowTime));
            _fsm.AddState(new FSM.State(StateShowTotalHits));
            _fsm.AddState(new FSM.State(StateShowTotalHitsValue));
            _fsm.AddState(new FSM.State(StateShowLongestStreak));
            _fsm.AddState(new FSM.State(StateShowLongestStreakValue));
            _fsm.AddState(new FSM.State(StateShowLongestStreakWinner));
            _fsm.AddState(new FSM.State(StateShowKOs));
            _fsm.AddState(new FSM.State(StateShowKOsValue));
            _fsm.AddState(new FSM.State(StateShowKOsWinner));
            _fsm.AddState(new FSM.State(StateShowSoloRewardText));
            _fsm.AddState(new FSM.State(StateShowRewardWinner));
            _fsm.AddState(new FSM.State(StateShowRewardBanner));
            _fsm.AddState(new FSM.State(StateScreenShake));
            _fsm.AddState(new FSM.State(StateShowRewardText));
            _fsm.AddState(new FSM.State(StateDisappear));
        }
        /// <summary>
        /// Hides every element the sequence reveals and returns KO values from the winner's yellow
        /// to white. It clears CompletionInfo so the next Show waits for fresh data, then parks in
        /// InactiveIdle, which also clears the button prompts.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _menu.Reset();

            _levelCompleteTitle.Visible = false;
            _totalHits.Visible = false;
            _longestHitStreak.Visible = false;
            foreach(var winner in _longestHitStreakWinners)
            {
                winner.Visible = false;
            }
            foreach(var kosPortrait in _kosPortrait)
            {
                kosPortrait.Visible = false;
            }
            foreach(var kosValue in _kosValue)
            {
                kosValue.TextColor = Color.White;
            }
            _time.Visible = false;
            _soloKOsValue.Visible = false;
            _totalKOWinnerStar.Visible = false;
            _totalKOs.Visible = false;
            _soloRewardText.Visible = false;
            _multiplayerReward.Visible = false;
            _rewardBanner.Visible = false;
            _rewardWinnerTitle.Visible = false;
            _rewardWinnerText.Visible = false;
            _flashBox.Visible = false;
            CompletionInfo = null;

            _fsm.SetState((byte)States.InactiveIdle);
        }


        /// <summary>
        /// Draws the layout, then lets the current state run its Render step. Both happen only
        /// while OnScreen is true.
        /// </summary>
        public void Render()
        {
            if (OnScreen)
            {
                _menu.Render();
                _fsm.Render();
            }
        }

        /// <summary>
        /// A touch anywhere calls Confirm every frame it occurs. Confirm ignores it while off
        /// screen or already disappearing, but a touch mid-tally jumps straight to Disappear.
        /// </summary>
        public void Tick(float deltaTime)
        {
            _fsm.Tick(deltaTime);
            if (InputManager.Singleton.DidJustTouchScreen())
            {
                Confirm();
            }
        }

        public void ContinueButtonTouch(TouchButtonControl control)
        {
            Confirm();
        }

        //// Functions
        public void Show()
        {
            // Fails the assertion only for a host with no CompletionInfo. Clients are allowed to
            // show the screen before the data arrives.
            Assert.Throw(!NetworkManager.Singleton.IsHost || CompletionInfo != null, "CompletionInfo should be set before showing CompletionHUD.");
            // Without data the screen waits for it. With data it goes directly to the
            // pre-animation delay.
            if (CompletionInfo == null)
            {
                _fsm.ChangeState((byte)States.WaitForCompletionMessage);
            }
            else
            {
                _fsm.ChangeState((byte)States.WaitForFadeOut);
            }
        }

        /// <summary>
        /// Starts the exit sequence from any on-screen state except Disappear, including during the
        /// tally.
        /// </summary>
        public void Confirm()
        {
            if (!OnScreen || _fsm.IsInState((byte)States.Disappear))
            {
                return;
            }

            // When RequestStoreReview returns true, this confirm is consumed and the HUD stays up.
            // The next confirm tries the request again.
            if (StoreReview.RequestStoreReview())
            {
                return;
            }

            _fsm.ChangeState((byte)States.Disappear);
        }

        //// States
        public void StateInactiveIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Clears the prompts when the screen goes inactive.
                    Scene2d.Active.HUD.ButtonDisplay.ActiveButtons = MenuButtons.None;
                    break;
                case FSM.StateStep.Destructor: break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick: break;
                default: return;
            }
        }

        public void StateActiveIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Only the host sees the Accept prompt. Tick reapplies it every frame, so the
                    // prompt returns if other code changes ActiveButtons.
                    Scene2d.Active.HUD.ButtonDisplay.ActiveButtons = NetworkManager.Singleton.IsHost ? MenuButtons.Accept : MenuButtons.None;
                    AudioManager.Singleton.PlaySound(AudioManager.Singleton.GetSFXIDByName("VO\\LevelComplete")); 
                    GameContextManager.Singleton.MultiDash.Visible = true;
                    // The status text beside the touch button is hidden while idling here. The
                    // Destructor turns it back on when Confirm leaves this state.
                    GameContextManager.Singleton.MultiDash.ShowDetailedStatusTextNextToTouchButton = false;
                    break;
                case FSM.StateStep.Destructor:
                    Scene2d.Active.HUD.ButtonDisplay.ActiveButtons = MenuButtons.None;
                    GameContextManager.Singleton.MultiDash.ShowDetailedStatusTextNextToTouchButton = true;
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    Scene2d.Active.HUD.ButtonDisplay.ActiveButtons = NetworkManager.Singleton.IsHost ? MenuButtons.Accept : MenuButtons.None;
                    break;
                default: return;
            }
        }

        public void StateWaitForCompletionMessage(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Gives a client 15 seconds of countdown for CompletionInfo to arrive.
                    _stateTimer = 15.0f;
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer -= deltaTime;
                    // If data arrives, the full animated sequence runs. On timeout, or immediately
                    // on a host without data, the assertion is checked and the screen jumps to
                    // ActiveIdle, skipping the tally entirely.
                    if (CompletionInfo != null)
                    {
                        _fsm.ChangeState((byte)States.WaitForFadeOut);
                    }
                    else if (_stateTimer <= 0 || NetworkManager.Singleton.IsHost)
                    {
                        Assert.Throw(CompletionInfo != null, "CompletionInfo wasn't set in a reasonable time period.");
                        _fsm.ChangeState((byte)States.ActiveIdle);
                    }
                    break;
                default: return;
            }
        }
        public void StateWaitForFadeOut(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Counts up to GameSettings' CompletionPreAnimDelay, then starts the
                    // completion music and the fade.
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer += deltaTime;
                    if (_stateTimer >= GameSettings.Singleton.CompletionPreAnimDelay)
                    {
                        // The comparison against the current track keeps already-playing
                        // completion music from restarting.
                        if (AudioManager.Singleton.CurrentMusicName != GameSettings.Singleton.CompletionMusic)
                        {
                            AudioManager.Singleton.PlayMusic(GameSettings.Singleton.CompletionMusic, true, false);
                        }
                        _fsm.ChangeState((byte)States.FadeToBlack);
                    }
                    break;
                default: return;
            }
        }
        public void StateFadeToBlack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Starts fully transparent so the fade begins from the level view.
                    _darkBG.Visible = true;
                    _stateTimer = 0;
                    _darkBG.Color = Color.Black.WithAlphaByte(0);
                    break;
                case FSM.StateStep.Tick:
                    // Alpha is computed from the timer before deltaTime is added. The ratio
                    // therefore stays between 0 and 1, and the first frame is transparent.
                    // Example: _fadeToBlackAlpha 200 at 0.12 s gives 200 * 0.5 = 100.
                    _darkBG.Color = _darkBG.Color.WithAlphaByte((int)(_fadeToBlackAlpha * (_stateTimer / ANIM_FADETOBLACK_TIME)));
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_FADETOBLACK_TIME)
                    {
                        _fsm.ChangeState((byte)States.WaitForFlash);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // The last Tick can stop short of full darkness, so the authored alpha is
                    // applied on exit.
                    _darkBG.Color = _darkBG.Color.WithAlphaByte(_fadeToBlackAlpha);
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                default: return;
            }
        }


        public void StateWaitForFlash(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer += deltaTime;

                    // Holds the dark screen for one second before the flash.
                    if (_stateTimer > ANIM_WAITFORFLASH_TIME)
                    {
                        _fsm.ChangeState((byte)States.Flash);
                    }
                    break;
                default: return;
            }
        }

        public void StateFlash(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The flash box is shown only for the 0.03 s this state lasts, and its
                    // Destructor hides it again.
                    _flashBox.Visible = true;
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:
                    _flashBox.Visible = false;
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer += deltaTime;

                    if (_stateTimer > ANIM_FLASH_TIME)
                    {
                        _fsm.ChangeState((byte)States.TextFlash);
                    }
                    break;
                default: return;
            }
        }
        public void StateTextFlash(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // The title's localised string is used as a format with the stage index.
                    // Without stage data the authored title is left as is.
                    if (GameInfo.Singleton.CurrentStageData != null)
                    {
                        _levelCompleteTitle.TitleOverride = string.Format(_levelCompleteTitle.Title.GetString(), GameInfo.Singleton.CurrentStageData.Index);
                    }
                    _levelCompleteTitle.Visible = true;
                    // The colour is saved before whitening, so the Tick blend and the Destructor
                    // can restore it.
                    _levelCompleteTitleColor = _levelCompleteTitle.TextColor;
                    _levelCompleteTitle.TextColor = Color.White;
                    _levelCompleteTitle.InnerOutlineColor = Color.White;
                    _levelCompleteTitle.OuterOutlineColor = Color.White;
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Restores the saved text colour and sets the inner outline to black. The
                    // outer outline stays white.
                    _levelCompleteTitle.TextColor = _levelCompleteTitleColor;
                    _levelCompleteTitle.InnerOutlineColor = Color.Black;
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    // Blends text and inner outline from white back to their final colours over
                    // 0.06 s. The ratio is taken before the timer advances, so it never exceeds 1.
                    _levelCompleteTitle.TextColor = Color.Lerp(Color.White, _levelCompleteTitleColor, _stateTimer / ANIM_TEXTFLASH_TIME);
                    _levelCompleteTitle.InnerOutlineColor = Color.Lerp(Color.White, Color.Black, _stateTimer / ANIM_TEXTFLASH_TIME);
                    _stateTimer += deltaTime;

                    if (_stateTimer > ANIM_TEXTFLASH_TIME)
                    {
                        _fsm.ChangeState((byte)States.WaitForTallyStart);
                    }
                    break;
                default: return;
            }
        }

        public void StateWaitForTallyStart(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:

                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer += deltaTime;
                    // Half-second pause after the title before the tally starts.
                    if (_stateTimer > ANIM_WAITFORTIME_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowTime);
                    }
                    break;
                default: return;
            }
        }
        public void StateShowTime(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Shows the time line starting at 00:00.00.
                    _time.Visible = true;
                    _timeCounter = 0;
                    TimeSpan t = TimeSpan.FromSeconds(_timeCounter);
                    // The custom format escapes the colon and dot to print
                    // minutes:seconds.hundredths. The mm specifier prints only the minutes
                    // component, so a run of an hour or more shows minutes past the hour.
                    _timeValue.OverrideString = $"{t:mm\\:ss\\.ff}";
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Writes the exact stage time, including hundredths, once counting ends. This
                    // state reads CompletionInfo without a null check.
                    TimeSpan t = TimeSpan.FromSeconds(CompletionInfo.TimeInStage);
                    _timeValue.OverrideString = $"{t:mm\\:ss\\.ff}";
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    // Scales TimeInStage by elapsed/0.5 s and truncates to whole seconds. Example:
                    // 90 s at 0.25 s elapsed gives 45, shown as "00:45.00".
                    _timeCounter = (int)(CompletionInfo.TimeInStage * (_stateTimer / ANIM_SHOWTOTALHITS_TIME));
                    TimeSpan t = TimeSpan.FromSeconds(_timeCounter);
                    _timeValue.OverrideString = $"{t:mm\\:ss\\.ff}";
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWTOTALHITS_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowTotalHits);
                    }
                    break;
                }
                default: return;
            }

        }

        public void StateShowTotalHits(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Shows only the label for half a second. The number stays hidden and zeroed
                    // until ShowTotalHitsValue.
                    _totalHitsValue.Value = 0;
                    _totalHits.Visible = true;
                    _totalHitsValue.Visible = false;
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWTOTALHITS_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowTotalHitsValue);
                    }
                    break;
                default: return;
            }
        }

        public void StateShowTotalHitsValue(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    _totalHitsValue.Visible = true;
                    // Snapshots the hit count once, when counting starts.
                    LevelCompletedExtraInfo completionInfo = CompletionInfo;
                    if (completionInfo != null)
                    {
                        _totalHitsFloat = completionInfo.TotalHitCount;
                    }
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Writes the exact final count, because the last Tick's truncated ratio can
                    // fall short.
                    _totalHitsValue.Value = _totalHitsFloat;
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    // Counts up over 0.18 s. Example: 50 hits at 0.09 s gives (int)(50 * 0.5) =
                    // 25.
                    _totalHitsValue.Value = (int)(_totalHitsFloat * (_stateTimer / ANIM_SHOWTOTALHITSVALUE_TIME));
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWTOTALHITSVALUE_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowLongestStreak);
                    }
                    break;
                }
                default: return;
            }
        }

        public void StateShowLongestStreak(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Clears winner portraits left from a previous showing before the streak line
                    // appears.
                    foreach (AnimatedObjectControl anim in _longestHitStreakWinners)
                    {
                        anim.Visible = false;
                    }
                    _longestHitStreakValue.Value = 0;
                    // Like ShowTotalHits, this shows the label first and keeps the number hidden
                    // at zero.
                    _longestHitStreak.Visible = true;
                    _longestHitStreakValue.Visible = false;
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    _totalHitsValue.Value = _totalHitsFloat;
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWLONGESTSTREAK_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowLongestStreakValue);
                    }
                    break;
                }
                default: return;
            }
        }

        public void StateShowLongestStreakValue(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    _longestHitStreakValue.Visible = true;
                    LevelCompletedExtraInfo completionInfo = CompletionInfo;
                    if (completionInfo != null)
                    {
                        // Snapshots LongestHitStreak once, when counting starts.
                        _longestStreakFloat = completionInfo.LongestHitStreak;
                    }
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Writes the exact streak, so ShowLongestStreakWinner measures the final
                    // string.
                    _longestHitStreakValue.Value = _longestStreakFloat;
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    // Same count-up as total hits over 0.18 s. Example: a streak of 12 at 0.09 s
                    // shows 6.
                    _longestHitStreakValue.Value = (int)(_longestStreakFloat * (_stateTimer / ANIM_SHOWLONGESTSTREAKVALUE_TIME));
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWLONGESTSTREAKVALUE_TIME)
                    {
                        // With exactly one player the winner portraits are skipped.
                        if (PlayerManager.Singleton.Players.Count == 1)
                        {
                            _fsm.ChangeState((byte)States.ShowKOs);
                        }
                        else
                        {
                            _fsm.ChangeState((byte)States.ShowLongestStreakWinner);
                        }
                    }
                    break;
                }
                default: return;
            }
        }

        public void StateShowLongestStreakWinner(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Fills portrait slots for each current player whose ID appears in
                    // LongestHitStreakWinners, up to four. Each slot loads that character's
                    // level-complete animation, starts its "portrait" clip and applies the
                    // player's palette. The cast to GamePlayerInfo assumes every player is one.
                    _longestStreakPlayerCount = 0;
                    for (int i = 0; i < _longestHitStreakWinners.Count; ++i)
                    {
                        _longestHitStreakWinners[i].Visible = false;
                    }
                    LevelCompletedExtraInfo completionInfo = CompletionInfo;
                    if(completionInfo != null && completionInfo.LongestHitStreakWinners != null)
                    {
                        byte roomIndex = 0;
                        foreach(var playerInfo in PlayerManager.Singleton.Players)
                        {
                            if (Array.IndexOf<byte>(completionInfo.LongestHitStreakWinners, playerInfo.PlayerID) >= 0 && _longestStreakPlayerCount < _longestHitStreakWinners.Count)
                            {
                                CharacterInfo characterInfo = CharacterManager.Singleton.GetCharacterInfo(playerInfo.PlayerID);
                                if (characterInfo != null)
                                {
                                    AnimatedObjectControl anim = _longestHitStreakWinners[_longestStreakPlayerCount++];
                                    anim.AnimationPath = Path.Combine("2d\\Animations\\Menu\\LevelComplete", characterInfo.InternalName, characterInfo.InternalName).Replace("/", "\\"); 
                                    anim.StartAnim.ID = characterInfo.InternalName + "portrait";
                                    anim.Animator.CurrentAnimationTextureID = (playerInfo as GamePlayerInfo).SelectedPalette;
                                    anim.Visible = true;
                                    
                                    // Each portrait steps leftwards from the value text. X =
                                    // valueX - textWidth - (portraitWidth - 8) * (n + 1), so
                                    // neighbours overlap by 8 pixels. Example: value at 400, text
                                    // 30 wide, portrait 40 wide gives 338 for the first and 306
                                    // for the second.
                                    float winnerWidth = Renderer.Singleton.MeasureString(_longestHitStreakValue.TextFont.GetFontIndex(), _longestHitStreakValue.StringValue).X;
                                    int portraitWidth = anim.Animator.GetCurrentFrameRect(true).Width;
                                    anim.Position = anim.Position.WithX(_longestHitStreakValue.Position.X - winnerWidth - (portraitWidth - 8) * (roomIndex + 1));
                                    // Counts only portraits actually placed. A winner with no
                                    // CharacterInfo leaves no gap.
                                    ++roomIndex;
                                }
                            }
                        }

                    }

                    _longestStreakPlayerIndex = 0;
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    _stateTimer += deltaTime;
                    // Visits one filled slot every 0.1 s and sets it visible. Subtracting the
                    // interval rather than zeroing it keeps leftover time. With n winners the
                    // state lasts about (n + 1) * 0.1 s before moving to ShowKOs.
                    if (_stateTimer > ANIM_SHOWLONGESTSTREAKWINNERS_TIME)
                    {
                        if (_longestStreakPlayerIndex < _longestStreakPlayerCount)
                        {
                            _longestHitStreakWinners[_longestStreakPlayerIndex++].Visible = true;
                            _stateTimer -= ANIM_SHOWLONGESTSTREAKWINNERS_TIME;
                        }
                        else
                        {
                            _fsm.ChangeState((byte)States.ShowKOs);
                        }
                    }
                    break;
                }
                default: return;
            }
        }

        public void StateShowKOs(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    //// Get list of players with KO counts.
                    _totalKOPlayerIDs.Clear();
                    // Collects slots whose KO count is not -1 and whose character ID is not 255.
                    // This state reads CompletionInfo without a null check.
                    for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; ++i)
                    {
                        if (CompletionInfo.TotalKOs[i] != -1 && CompletionInfo.TotalKOCharacterID[i] != 255)
                        {
                            _totalKOPlayerIDs.Add((byte)i);
                        }
                    }
                    //// Single player setup
                    _totalKOs.Visible = true;
                    _soloKOsValue.Value = 0;
                    // Zero or one KO entry uses the single centred number, and every portrait
                    // stays hidden.
                    _soloKOsValue.Visible = _totalKOPlayerIDs.Count <= 1;

                    //// Multiplayer setup
                    for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; ++i)
                    {
                        if (_soloKOsValue.Visible)
                        {
                            _kosPortrait[i].Visible = false;
                        }
                        else if (i < _totalKOPlayerIDs.Count)
                        {
                            // Portrait i shows the character of list entry i. The character is
                            // indexed directly by the stored ID. The palette falls back to 1 when
                            // that player is no longer present.
                            _kosPortrait[i].Visible = true;
                            CharacterInfo characterInfo = CharacterManager.Singleton.Characters[CompletionInfo.TotalKOCharacterID[_totalKOPlayerIDs[i]]];
                            if (characterInfo != null)
                            {
                                _kosPortrait[i].AnimationPath = Path.Combine("2d\\Animations\\Menu\\LevelComplete", characterInfo.InternalName, characterInfo.InternalName).Replace("/", "\\");
                                _kosPortrait[i].StartAnim.ID = characterInfo.InternalName + "portrait";
                                PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByID(_totalKOPlayerIDs[i]);
                                _kosPortrait[i].Animator.CurrentAnimationTextureID = playerInfo != null ? (playerInfo as GamePlayerInfo).SelectedPalette : 1;
                            }
                            // Zeroes the value before ShowKOsValue starts counting.
                            _kosValue[i].Value = 0;
                        }
                        else
                        {
                            _kosPortrait[i].Visible = false;
                        }
                    }

                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:

                    _stateTimer += deltaTime;
                    // Holds the KO line for half a second before the numbers count up.
                    if (_stateTimer > ANIM_WAITFORTIME_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowKOsValues);
                    }
                    break;
                default: return;
            }
        }
        public void StateShowKOsValue(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Writes the exact KO counts after the count-up. With no entries, both
                    // branches write nothing and the solo value stays 0.
                    if (_totalKOPlayerIDs.Count == 1)
                    {
                        _soloKOsValue.Value = CompletionInfo.TotalKOs[_totalKOPlayerIDs[0]];
                    }
                    else
                    {
                        for (int i = 0; i < _totalKOPlayerIDs.Count; ++i)
                        {
                            _kosValue[i].Value = CompletionInfo.TotalKOs[_totalKOPlayerIDs[i]];
                        }
                    }

                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    // Count-up over 0.18 s, as for total hits. One entry drives the solo number,
                    // and otherwise each portrait's value is driven. Example: 8 KOs at 0.09 s
                    // shows 4.
                    if(_totalKOPlayerIDs.Count == 1)
                    {
                        _soloKOsValue.Value = (int)(CompletionInfo.TotalKOs[_totalKOPlayerIDs[0]] * (_stateTimer / ANIM_SHOWTOTALHITSVALUE_TIME));
                    }
                    else
                    {
                        for (int i = 0; i < _totalKOPlayerIDs.Count; ++i)
                        {
                            _kosValue[i].Value = (int)(CompletionInfo.TotalKOs[_totalKOPlayerIDs[i]] * (_stateTimer / ANIM_SHOWTOTALHITSVALUE_TIME));
                        }
                    }
                    _stateTimer += deltaTime;

                    if (_stateTimer > ANIM_SHOWTOTALHITSVALUE_TIME)
                    {
                        // One or zero entries take the solo reward path. Two or more go on to
                        // highlight the KO leader.
                        if (_totalKOPlayerIDs.Count <= 1)
                        {
                            _fsm.ChangeState((byte)States.ShowSoloRewardText);
                        }
                        else
                        {
                            _fsm.ChangeState((byte)States.ShowKOsWinner);
                        }
                    }
                    break;
                }
                default: return;
            }
        }
        public void StateShowKOsWinner(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Picks the list entry with the most KOs. The strict comparison sends ties to
                    // the earliest entry.
                    byte bestIndex = 0;
                    for (int i = 1; i < _totalKOPlayerIDs.Count; ++i)
                    {
                        if(CompletionInfo.TotalKOs[_totalKOPlayerIDs[i]] > CompletionInfo.TotalKOs[_totalKOPlayerIDs[bestIndex]])
                        {
                            bestIndex = (byte)i;
                        }
                    }
                    _totalKOWinnerStar.Visible = true;
                    // Moves the star to the winner's portrait using the offset captured in Init,
                    // and colours that value yellow. Reset restores white.
                    _totalKOWinnerStar.Position2D = _kosPortrait[bestIndex].Position2D + _koWinnerStarOffset;
                    _kosValue[bestIndex].TextColor = GameColors.Yellow;

                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    _stateTimer += deltaTime;
                    // Holds for 0.1 s before the award appears.
                    if (_stateTimer > ANIM_SHOWLONGESTSTREAKWINNERS_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowRewardWinner);
                    }
                    break;
                }
                default: return;
            }
        }

        public void StateShowSoloRewardText(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _soloRewardText.Visible = true;
                    // Solo text starts at double size and shrinks to 1 over 0.2 s. Example: at 0.1
                    // s the scale is 1.5.
                    _soloRewardText.Scale = 2;
                    _rewardTextScale = _soloRewardText.Scale;
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:
                    // Pins the final scale, since the last Tick's ratio can stop below 1.
                    _soloRewardText.Scale = 1;
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _soloRewardText.Scale = MathHelper.Lerp(_rewardTextScale, 1, _stateTimer / ANIM_SHOWSOLOREWARDTEXT_TIME);
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWSOLOREWARDTEXT_TIME)
                    {
                        _fsm.ChangeState((byte)States.ScreenShake);
                    }
                    break;
                default: return;
            }
        }
        public void StateShowRewardWinner(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    LevelCompletedExtraInfo completionInfo = CompletionInfo;
                    if (completionInfo != null)
                    {
                        // The award is shown only when AwardType is not Count and the winner ID is
                        // not 255. Otherwise the state just waits out its half second with nothing
                        // new visible.
                        if (completionInfo.AwardType != AwardType.Count && completionInfo.AwardWinnerPlayerID != 255)
                        {
                            CharacterInfo characterInfo = CharacterManager.Singleton.GetCharacterInfo(completionInfo.AwardWinnerPlayerID);
                            if (characterInfo != null)
                            {
                                // When CharacterInfo is missing, the name, colours and banner tint
                                // keep their previous values.
                                _winnerName.OverrideString = characterInfo.InternalName;
                                _winnerName.TextColor = characterInfo.MenuStarAColor;
                                _rewardBanner.StartAnimColor = characterInfo.MenuColor;
                            }

                            // Places "won the" 4 pixels after the measured width of the winner's
                            // name, so it follows names of any length.
                            _wonTheText.Position = _wonTheText.Position.WithX(_winnerName.Position.X + Renderer.Singleton.MeasureString(_winnerName.TextFont.GetFontIndex(), _winnerName.OverrideString).X + 4);
                            _rewardWinnerTitle.Text = new LocID(string.Format(LOCID_REWARD_TEXT, completionInfo.AwardType));
                            _rewardWinnerText.Text = new LocID(string.Format(LOCID_REWARD_DESC, completionInfo.AwardType));

                            _multiplayerReward.Visible = true;
                            _winnerName.Visible = true;
                            _wonTheText.Visible = true;
                            // The winner's controller rumbles lightly for one second, when that
                            // player and controller still exist.
                            PlayerInfo winnerInfo = PlayerManager.Singleton.GetPlayerByID(completionInfo.AwardWinnerPlayerID);
                            if(winnerInfo != null && winnerInfo.Controller != null)
                            {
                                winnerInfo.Controller.SetRumble(RumbleLevel.Light, 1.0f);
                            }
                        }
                    }
                    _stateTimer = 0;

                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWREWARDWINNER_TIME)
                    {
                        _fsm.ChangeState((byte)States.ShowRewardBanner);
                    }
                    break;
                }
                default: return;
            }
        }
        public void StateShowRewardBanner(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Shows the award title and banner. The description waits for ShowRewardText.
                    _rewardWinnerTitle.Visible = true;
                    _rewardBanner.Visible = true;
                    // The start scale is read from the solo text's scale, and the title shrinks
                    // from it to 1 over 0.1 s.
                    _rewardTextScale = _soloRewardText.Scale;
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:
                    _rewardWinnerTitle.Scale = 1;
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _rewardWinnerTitle.Scale = MathHelper.Lerp(_rewardTextScale, 1, _stateTimer / ANIM_SHOWREWARDBANNER_TIME);
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWREWARDBANNER_TIME)
                    {
                        _fsm.ChangeState((byte)States.ScreenShake);
                    }
                    break;
                default: return;
            }
        }
        public void StateScreenShake(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Vertical-only shake lasting exactly as long as this state.
                    Scene2d.Active.CurrentCamera.ApplyCameraShake(new Vector2(0, ANIM_SHAKE_INTENSITY), ANIM_SHAKECAMERA_TIME);
                    _stateTimer = 0;
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Leaves the solo text at its resting scale after the shake.
                    _soloRewardText.Scale = 1;
                    break;
                }
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                {
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHAKECAMERA_TIME)
                    {
                        // One player ends in ActiveIdle. More players first reveal the award
                        // description. This branch uses the live player count, not the KO entry
                        // count that chose the path in ShowKOsValue.
                        if (PlayerManager.Singleton.Players.Count == 1)
                        {
                            _fsm.ChangeState((byte)States.ActiveIdle);
                        }
                        else
                        {
                            _fsm.ChangeState((byte)States.ShowRewardText);
                        }
                    }
                    break;
                }
                default: return;
            }
        }

        public void StateShowRewardText(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Reveals the award description for 0.1 s, then idles awaiting confirm.
                    _rewardWinnerText.Visible = true;
                    _stateTimer = 0;
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer += deltaTime;
                    if (_stateTimer > ANIM_SHOWREWARDTEXT_TIME)
                    {
                        _fsm.ChangeState((byte)States.ActiveIdle);
                    }
                    break;
                default: return;
            }
        }

        public void StateDisappear(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Clears prompts on entry and exit so no Accept prompt shows while hiding.
                    _stateTimer = 0;
                    Scene2d.Active.HUD.ButtonDisplay.ActiveButtons = MenuButtons.None;
                    break;
                case FSM.StateStep.Destructor:
                    Scene2d.Active.HUD.ButtonDisplay.ActiveButtons = MenuButtons.None;
                    break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
                case FSM.StateStep.Tick:
                    _stateTimer += deltaTime;
                    // Every 0.3 s hides the first still-visible item in a fixed order: title,
                    // total hits label, streak label, then the solo text (one player) or the
                    // multiplayer group (more). Each hide restarts the timer. When nothing is
                    // left, the backdrop goes transparent and the screen returns to InactiveIdle.
                    if (_stateTimer > ANIM_DISAPPEAR_TIME)
                    {
                        if (_levelCompleteTitle.Visible)
                        {
                            _levelCompleteTitle.Visible = false;
                            _stateTimer = 0;
                            break;
                        }
                        else if(_totalHits.Visible)
                        {
                            _totalHits.Visible = false;
                            _stateTimer = 0;
                            break;
                        }
                        else if(_longestHitStreak.Visible)
                        {
                            _longestHitStreak.Visible = false;
                            _stateTimer = 0;
                            break;
                        }
                        else if (PlayerManager.Singleton.Players.Count == 1 && _soloRewardText.Visible)
                        {
                            _soloRewardText.Visible = false;
                            _stateTimer = 0;
                            break;
                        }
                        else if (PlayerManager.Singleton.Players.Count > 1 && _multiplayerReward.Visible)
                        {
                            _multiplayerReward.Visible = false;
                            _stateTimer = 0;
                            break;
                        }
                        _darkBG.Color = _darkBG.Color.WithAlphaByte(0);
                        _fsm.ChangeState((byte)States.InactiveIdle);
                    }
                    else if ((PlayerManager.Singleton.Players.Count == 1 && !_soloRewardText.Visible) || (PlayerManager.Singleton.Players.Count > 1 && !_multiplayerReward.Visible))
                    {
                        _darkBG.Color = _darkBG.Color.WithAlphaByte((int)(_fadeToBlackAlpha * (1f - (_stateTimer / ANIM_FADETOBLACK_TIME))));
                    }
                    break;
                default: return;
            }
        }
    }
}
