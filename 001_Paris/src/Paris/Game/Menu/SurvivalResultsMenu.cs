/*
 * Shows the end-of-run results for survival mode and animates each player's crystal progression up
 * to the totals stored in their save. Reset fills one packed display slot per player with a
 * selected character. The Animating state then counts the displayed crystals up one step at a time
 * through UpdateProgress, and whenever a slot reaches its next power level it pauses for the
 * fade-and-effect sequence in UpdateLevelUp. Level and palette rewards become unlock banners that
 * wait in a queue until Tick finds one of the on-screen banner slots free. The host drives Skip,
 * TryAgain and Abandon and sends each one as a context message that carries its FSM state; other
 * machines replay it through ReadContextMessage, and Idle then polls the posted leaderboard scores
 * until every post has finished.
 */
using IO = System.IO;
using System;
using System.Collections.Generic;
using Xna = Microsoft.Xna.Framework;
using static Microsoft.Xna.Framework.ColorHelper;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.DLC;
using CalteRia.System.Leaderboards;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;

namespace Paris.Game.Menu
{
    /// <summary>
    /// Every control lookup in Init depends on the object names in the layout whose path is passed
    /// to the base constructor.
    /// </summary>
    internal class SurvivalResultsMenu : MenuBase
    {
        /// <summary>
        /// Each value is sent as a single byte by CreateContextMessage, so the order of these
        /// members is part of the message format shared by host and clients; a member inserted
        /// before the end changes the value of every member after it.
        /// </summary>
        enum NetworkMessages
        {
            Skip,
            TryAgain,
            Abandon,
        }

        /// <summary>
        /// Values are cast to byte and used as FSM state IDs in SetState, ChangeState and
        /// IsInState; Count is not registered as a state.
        /// </summary>
        protected enum States
        {
            Animating,
            Idle,
            Count
        }

        /// <summary>
        /// Steps of the level-up presentation run by UpdateLevelUp; the transitions in this class
        /// go from WhiteFadeIn to VFX to Done.
        /// </summary>
        protected enum LevelUpState
        {
            None,
            WhiteFadeIn,
            WhiteFadeOut,
            VFX,
            Done,
            Count
        }

        /// <summary>
        /// CRYSTAL_TICK plays at most once per counting step, however many slots gained a crystal
        /// in that step; LEVEL_GAIN plays when the level-up effect starts.
        /// </summary>
        private static readonly SoundID CRYSTAL_TICK = new SoundID("Menus\\CharacterSelection_Move");
        private static readonly SoundID LEVEL_GAIN = new SoundID("Menus\\SideMissionComplete");

        private static readonly LocID TRY_AGAIN = new LocID("mnuTryAgain");
        private static readonly LocID ABANDON = new LocID("mnuContinueAbandon");
        private static readonly LocID LEAVE = new LocID("mnuLeave");

        /// <summary>
        /// Number of banner slots on screen at once; slot i is drawn i*23 units below the
        /// template's position.
        /// </summary>
        private const int UNLOCK_BANNER_MAX = 4;
        /// <summary>
        /// Seconds for the level-up icon and bar overlay to fade from alpha 0 to 1.
        /// </summary>
        private const float LEVEL_UP_FADE_IN = 0.12f;

        private MenuTitleHeader _title;
        /// <summary>
        /// Width of slot 0's crystal count text as authored in the layout, captured in Init before
        /// any override; each count is offset by half its difference from this width.
        /// </summary>
        private float _progressionCrystalsCountDefaultTextSize;

        private MenuTextControl _resultScore;
        private MenuTextControl _resultTime;
        private GroupControl[] _progressionGroup = new GroupControl[EngineSettings.Singleton.MaxPlayers];
        private MenuTextControl[] _progressionCrystalsCount = new MenuTextControl[EngineSettings.Singleton.MaxPlayers];
        private AnimatedGaugeBar[] _progressionCrystalsBar = new AnimatedGaugeBar[EngineSettings.Singleton.MaxPlayers];
        private AnimatedObjectControl[] _progressionPlayerIcon = new AnimatedObjectControl[EngineSettings.Singleton.MaxPlayers];
        private AnimatedObjectControl[] _progressionLevelIcon = new AnimatedObjectControl[EngineSettings.Singleton.MaxPlayers];
        private MenuTextControl[] _progressionLevelValue = new MenuTextControl[EngineSettings.Singleton.MaxPlayers];
        /// <summary>
        /// The displayed arrays hold what the gauge shows right now, and the target arrays hold
        /// what the save holds; UpdateProgress moves the displayed total up to the target one
        /// crystal per step. All of them are indexed by display slot, not by player index.
        /// </summary>
        private int[] _displayedCrystalTotal = new int[EngineSettings.Singleton.MaxPlayers];
        private int[] _targetCrystalTotal = new int[EngineSettings.Singleton.MaxPlayers];
        private int[] _targetPowerLevel = new int[EngineSettings.Singleton.MaxPlayers];
        private int[] _displayedPowerLevel = new int[EngineSettings.Singleton.MaxPlayers];
        private AnimatedObjectControl[] _resultPlayerIcon = new AnimatedObjectControl[EngineSettings.Singleton.MaxPlayers];
        private FloatTextControl[] _resultPlayerScore = new FloatTextControl[EngineSettings.Singleton.MaxPlayers];
        /// <summary>
        /// One counter per crystal dimension, indexed the same way as the hero's SurvivalCrystals
        /// array.
        /// </summary>
        private MenuTextControl[] _collectionCrystalValue = new MenuTextControl[6];
        private AnimatedObjectControl[] _playerSprites = new AnimatedObjectControl[EngineSettings.Singleton.MaxPlayers];
        private AnimatedObjectControl[] _playerSpritesUnderlay = new AnimatedObjectControl[EngineSettings.Singleton.MaxPlayers];

        /// <summary>
        /// Banners on screen, top slot first; a null entry or a banner that is no longer visible
        /// counts as a free slot.
        /// </summary>
        private UnlockBanner[] _unlockBannersDisplayed = new UnlockBanner[UNLOCK_BANNER_MAX];
        /// <summary>
        /// Banners waiting for a free slot; AddUnlock and AddUnlockPalette fill it, and Tick takes
        /// at most one per frame.
        /// </summary>
        private Queue<UnlockBanner> _unlockBannerQueue = new Queue<UnlockBanner>();

        /// <summary>
        /// Template for every banner: Init removes it from the menu, and each unlock gets its own
        /// clone.
        /// </summary>
        private GroupControl _unlockBannerGroup;
        /// <summary>
        /// Shared timer. UpdateProgress counts it down between crystal steps, while the WhiteFadeIn
        /// step counts it up from 0. After a level-up the next crystal step therefore waits until
        /// it falls back to 0, which is at least LEVEL_UP_FADE_IN seconds.
        /// </summary>
        private float _timer;


        private AnimatedObjectControl _levelUpIcon, _levelUpBar, _levelUpVFX;
        /// <summary>
        /// Pending level-up presentations as (player, display slot) pairs; UpdateLevelUp plays the
        /// head of the queue, and StateAnimating removes it once Done is reported.
        /// </summary>
        private Queue<Tuple<GamePlayerInfo, int>> _levelGains = new Queue<Tuple<GamePlayerInfo, int>>();
        /// <summary>
        /// A requested step is stored in the desired field and only becomes current at the start of
        /// the next UpdateLevelUp call, which is where each step's one-time setup runs.
        /// </summary>
        private LevelUpState _levelUpStateDesired = LevelUpState.None;
        private LevelUpState _levelUpStateCurrent = LevelUpState.None;

        private TouchButtonControl _backButtonTouch;
        private TouchButtonControl _retryButtonTouch;

        public SurvivalResultsMenu() : base(MenuButtons.None, @"Menu\Project\SurvivalResults") { }

        /// <summary>
        /// Leaderboards the high score was posted to when Animating started; StateIdle polls them
        /// and sets this back to null once none is still posting. It stays null in kids mode.
        /// </summary>
        private List<Leaderboard> _leaderboards = null;

        /// <summary>
        /// Besides the base conditions, input is ignored while the multiplayer dashboard has focus
        /// or a popup is shown.
        /// </summary>
        public override bool DisableInput => base.DisableInput || GameContextManager.Singleton.MultiDash.HasFocus || ContextManager.Singleton.Popup.Visible;

        #region Override methods
        /// <summary>
        /// Looks up the controls by layout name and hooks up the touch buttons; Reset fills the
        /// controls for each showing. If a named object has another type, the cast throws.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Blocks game creation from the dashboard while this screen is up, and hides the
            // dashboard in kids mode; Uninit undoes both.
            GameContextManager.Singleton.MultiDash.DisableGameCreation = true;
            GameContextManager.Singleton.MultiDash.Visible = !GameInfo.Singleton.SurvivalInfo.KidsMode;

            ButtonDisplay.TextOutlineColor = new Xna.Color(0, 80, 208, 255);
            // Host labels; Tick swaps the labels whenever the set of active buttons changes.
            ButtonDisplay.SetLocID(MenuButtons.Accept, TRY_AGAIN);
            ButtonDisplay.SetLocID(MenuButtons.Back, ABANDON);
            ButtonDisplay.TextCase = TextCase.Uppercase;
            ButtonDisplay.Font = new FontID("NutshellNewsOutline");

            _title = (MenuTitleHeader)_menu.GetMenuObjectByName("Title");
            _title.Title = GameInfo.Singleton.SurvivalInfo.IsSuccess ? new LocID("mnuCongratulations") : new LocID("mnuTryAgain");

            _resultScore = (MenuTextControl)_menu.GetMenuObjectByName("ResultsScoreValue");
            _resultTime = (MenuTextControl)_menu.GetMenuObjectByName("ResultsTimeValue");


            // Names carry the slot index as a suffix, so slot 0 uses CrystalProgressionCount0 and
            // so on, up to MaxPlayers slots.
            for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; ++i)
            {
                _progressionGroup[i] = (GroupControl)_menu.GetMenuObjectByName("CrystalProgressionGroup" + i.ToString());
                _progressionCrystalsCount[i] = (MenuTextControl)_menu.GetMenuObjectByName("CrystalProgressionCount" + i.ToString());
                _progressionCrystalsBar[i] = (AnimatedGaugeBar)_menu.GetMenuObjectByName("CrystalProgressionGauge" + i.ToString());
                _progressionPlayerIcon[i] = (AnimatedObjectControl)_menu.GetMenuObjectByName("CrystalProgressionPlayerIcon" + i.ToString());
                _progressionLevelIcon[i] = (AnimatedObjectControl)_menu.GetMenuObjectByName("LevelIcon" + i.ToString());
                _progressionLevelValue[i] = (MenuTextControl)_menu.GetMenuObjectByName("ProgressionLevelValue" + i.ToString());
                _resultPlayerIcon[i] = (AnimatedObjectControl)_menu.GetMenuObjectByName("ResultPlayer" + i.ToString());
                _resultPlayerScore[i] = (FloatTextControl)_menu.GetMenuObjectByName("Score" + i.ToString());
                _playerSprites[i] = (AnimatedObjectControl)_menu.GetMenuObjectByName("PlayerSprite" + i.ToString());
                _playerSpritesUnderlay[i] = (AnimatedObjectControl)_menu.GetMenuObjectByName("PlayerSpriteUnderlay" + i.ToString());
            }
            // Measured before Reset overrides any count text, so it reflects the layout's own
            // text.
            _progressionCrystalsCountDefaultTextSize = _progressionCrystalsCount[0].GetSize().X;

            for (int i = 0; i < 6; ++i)
                _collectionCrystalValue[i] = (MenuTextControl)_menu.GetMenuObjectByName("CrystalCount" + i.ToString());

            _unlockBannerGroup = (GroupControl)_menu.GetMenuObjectByName("UnlockBannerGroup");

            _levelUpIcon = (AnimatedObjectControl)_menu.GetMenuObjectByName("LevelUpIcon");
            _levelUpBar = (AnimatedObjectControl)_menu.GetMenuObjectByName("LevelUpBar");
            _levelUpVFX = (AnimatedObjectControl)_menu.GetMenuObjectByName("LevelUpVFX");

            _backButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("BackButtonTouch");
            // Touch presses go through the same Cancel and Accept paths as controller buttons,
            // including their host checks.
            _backButtonTouch.PressCallback += control => { Cancel(); };

            _retryButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("RetryButtonTouch");
            _retryButtonTouch.PressCallback += control => { Accept(true); };

            // Removing the template means only its clones, which Tick adds, are drawn.
            _menu.Remove(_unlockBannerGroup);
        }

        public override void Uninit()
        {
            base.Uninit();

            // Undoes the dashboard changes made in Init.
            GameContextManager.Singleton.MultiDash.DisableGameCreation = false;
            GameContextManager.Singleton.MultiDash.Visible = false;
        }

        /// <summary>
        /// Prepares one showing: starts the results music, fills the display slots from the current
        /// players and their saves, shows this run's per-dimension gains for the local host, then
        /// starts counting in the Animating state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            AudioManager.Singleton.PlayMusic("Survival_Result", "Survival_Result_Intro", true, true, 1.0f);

            // Every slot is hidden first; only the slots filled by the player loop below are shown
            // again.
            for (int j = 0; j < EngineSettings.Singleton.MaxPlayers; j++)
            {
                _progressionGroup[j].Visible = false;
                _resultPlayerIcon[j].Visible = false;
                _playerSprites[j].Visible = false;
                _playerSpritesUnderlay[j].Visible = false;
            }

            // SurvivalSessionTime is in seconds, so 83.456 is shown as 01:23.45.
            var sessionTime = TimeSpan.FromSeconds(GameInfo.Singleton.SurvivalSessionTime);
            _resultTime.OverrideString = string.Format("{0:mm\\:ss\\.ff}", sessionTime);
            _resultScore.OverrideString = GameInfo.Singleton.SurvivalScore.ToString();


            // clear out banner in the case that we've replayed this menu from a previous playthrough
            for (int i = 0; i < _unlockBannersDisplayed.Length; ++i)
                _unlockBannersDisplayed[i] = null;
            // The queue is emptied as well, so banners from a previous showing are not displayed
            // again.
            _unlockBannerQueue.Clear();


            // Slot counter. It advances only for non-null players with a selected character, so
            // slots stay packed when the player list has gaps. A player whose character info is
            // null still uses up a slot but leaves it hidden.
            int playerVisible = 0;
            foreach (GamePlayerInfo player in PlayerManager.Singleton.Players)
            {
                if (player != null && player.SelectedCharacter != byte.MaxValue)
                {
                    var charInfo = CharacterManager.Singleton.Characters[(int)player.SelectedCharacter];
                    if (charInfo != null)
                    {
                        // Replace turns every separator into a backslash, whichever separator
                        // Path.Combine used.
                        _progressionPlayerIcon[playerVisible].AnimationPath = IO.Path.Combine(@"2d\Animations\Menu\LevelComplete", charInfo.InternalName, charInfo.InternalName).Replace("/", @"\");
                        _progressionPlayerIcon[playerVisible].StartAnim.ID = charInfo.InternalName + "portrait";
                        _progressionPlayerIcon[playerVisible].Animator.CurrentAnimationTextureID = (int)player.SelectedPalette;
                        _progressionGroup[playerVisible].Visible = true;

                        _resultPlayerIcon[playerVisible].AnimationPath = IO.Path.Combine(@"2d\Animations\Menu\LevelComplete", charInfo.InternalName, charInfo.InternalName).Replace("/", @"\");
                        _resultPlayerIcon[playerVisible].StartAnim.ID = charInfo.InternalName + "portrait";
                        _resultPlayerIcon[playerVisible].Animator.CurrentAnimationTextureID = (int)player.SelectedPalette;
                        _resultPlayerIcon[playerVisible].Visible = true;

                        _resultPlayerScore[playerVisible].Value = player.Score;

                        _playerSprites[playerVisible].AnimationPath = IO.Path.Combine(@"2d\Animations\Players\", charInfo.AnimationProjectName, charInfo.AnimationProjectName).Replace("/", @"\");
                        // Only a successful run switches the sprite to this animation; otherwise
                        // the sprite keeps its default animation.
                        if (GameInfo.Singleton.SurvivalInfo.IsSuccess)
                        {
                            _playerSprites[playerVisible].Animator.CurrentAnimationName = "Levelcompletecutsceneb";
                        }
                        _playerSprites[playerVisible].Animator.CurrentAnimationTextureID = (int)player.SelectedPalette;
                        _playerSprites[playerVisible].Visible = true;

                        // For this one animation project, an underlay sprite plays from the same
                        // file, using the current animation name with Skate appended.
                        if (charInfo.AnimationProjectName == "Mondo")
                        {
                            _playerSpritesUnderlay[playerVisible].AnimationPath = _playerSprites[playerVisible].AnimationPath;
                            _playerSpritesUnderlay[playerVisible].Animator.CurrentAnimationName = _playerSprites[playerVisible].Animator.CurrentAnimationName + "Skate";
                            _playerSpritesUnderlay[playerVisible].Visible = true;
                        }

                        _progressionLevelIcon[playerVisible].Animator.AnimColor = charInfo.MenuColor;
                    }

                    var tracker = GameInfo.Singleton.SurvivalInfo.GetCrystalTracker(player);

                    if (player.Save is SaveGame save)
                    {
                        var hero = save.Heroes[player.SelectedCharacter];
                        // Targets come from the save, and the display starts from the tracker's
                        // total, so the difference between them is what gets counted up. Without a
                        // tracker the display starts at the target and nothing is counted for this
                        // slot.
                        _targetCrystalTotal[playerVisible] = hero.GetSurvivalCrystalTotal();
                        _targetPowerLevel[playerVisible] = hero.GetSurvivalPowerLevel(_targetCrystalTotal[playerVisible]);

                        var displayCrystalTotal = tracker?.GetCrystalTotal() ?? _targetCrystalTotal[playerVisible];
                        var displayPowerLevel = hero.GetSurvivalPowerLevel(displayCrystalTotal);
                        _progressionLevelValue[playerVisible].OverrideString = displayPowerLevel.ToString();
                        // A true result gives a requirement and a crystal count for the displayed
                        // level, and their ratio fills the gauge: 30 of 50 gives 0.6. A false
                        // result is treated as the last level and shown as a full gauge with the
                        // short max label.
                        if (SaveGame.GetSurvivalPowerLevelStrictRequirements(displayPowerLevel, displayCrystalTotal, out var levelRequirement, out var crystalTotal))
                        {
                            Assert.Throw(levelRequirement >= 0, "Bad level requirement");
                            SetProgressionCrystalsCount(playerVisible, crystalTotal, levelRequirement);
                            // A duration of 0 is passed so that the starting ratio is set at once.
                            _progressionCrystalsBar[playerVisible].SetRatio((float)crystalTotal / (float)levelRequirement, 0, AnimatedGaugeBar.AnimationMethod.Linear);
                        }
                        else
                        {
                            SetProgressionCrystalsCountMax(playerVisible);
                            _progressionCrystalsBar[playerVisible].SetRatio(1, 0, AnimatedGaugeBar.AnimationMethod.Linear);
                        }

                        _displayedCrystalTotal[playerVisible] = displayCrystalTotal;
                        _displayedPowerLevel[playerVisible] = displayPowerLevel;
                    }

                    ++playerVisible;
                }
            }

            // Counters are zeroed first so they read 0 when the local host has no save or no
            // character.
            for (int i = 0; i < 6; ++i)
                _collectionCrystalValue[i].OverrideString = "0";

            // Per-dimension gains are shown for the local host player only.
            var player1 = PlayerManager.Singleton.LocalHostPlayer as GamePlayerInfo;
            Assert.Throw(player1 != null, "No LocalHostPlayer");
            {
                var tracker = GameInfo.Singleton.SurvivalInfo.GetCrystalTracker(player1);
                if (player1?.Save is SaveGame save && player1.SelectedCharacter != byte.MaxValue)
                {
                    var hero = save.Heroes[player1.SelectedCharacter];

                    int crystalTotal = hero.GetSurvivalCrystalTotal();
                    for (int i = 0; i < 6; ++i)
                    {
                        int totalDiff = 0;
                        if (tracker != null)
                            totalDiff = Math.Max(0, hero.SurvivalCrystals[i] - tracker.StartingCrystals[i]);

                        _collectionCrystalValue[i].OverrideString = totalDiff.ToString();
                    }
                }

                // Kids mode hides both crystal panels, so only the score, the time and the players
                // remain.
                if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    MenuObject crystalsCollected = _menu.GetMenuObjectByName("CrystalsCollected");
                    crystalsCollected.Visible = false;

                    MenuObject crystalProgression = _menu.GetMenuObjectByName("CrystalProgression");
                    crystalProgression.Visible = false;
                }
            }

            // Counting and the high-score post start from the Animating state.
            _fsm.SetState((byte)States.Animating);
        }

        /// <summary>
        /// Each frame this moves banners up into freed slots, ticks them and places at most one
        /// queued banner. It then picks the controlling controller and the active buttons, and
        /// updates the touch buttons.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // control the display of unlock banners
            bool readjusted = false;

            // If a banner's upper neighbour slot is empty or its banner has finished, the banner
            // starts shifting up and moves into that slot. The loop runs top-down, so each banner
            // moves at most one slot per Tick.
            for (int i = 0; i < _unlockBannersDisplayed.Length; ++i)
            {
                if ((_unlockBannersDisplayed[i]?.IsVisible ?? false) && i > 0)
                {
                    if (!(_unlockBannersDisplayed[i - 1]?.IsVisible ?? false))
                    {
                        _unlockBannersDisplayed[i].StartShiftUp();

                        _unlockBannersDisplayed[i - 1] = _unlockBannersDisplayed[i];
                        _unlockBannersDisplayed[i] = null;

                        readjusted = true;
                    }
                }
            }

            foreach (var banner in _unlockBannersDisplayed)
            {
                banner?.Tick(deltaTime);
            }

            // No banner is placed on a Tick in which any banner shifted. When every slot holds a
            // visible banner, the queue waits.
            if (!readjusted)
            {
                if (_unlockBannerQueue.Count > 0)
                {
                    for (int i = 0; i < _unlockBannersDisplayed.Length; ++i)
                    {
                        if (_unlockBannersDisplayed[i] == null || !_unlockBannersDisplayed[i].IsVisible)
                        {
                            _unlockBannersDisplayed[i] = _unlockBannerQueue.Dequeue();
                            // Slot i sits i*23 units below the template, so slot 2 is 46 units
                            // below it.
                            var unlockPosition = _unlockBannerGroup.Position.WithY(_unlockBannerGroup.Position.Y + (i * 23));
                            _unlockBannersDisplayed[i].Display(unlockPosition);
                            _menu.Add(_unlockBannersDisplayed[i].Group);

                            // after we've queued one, break
                            break;
                        }
                    }
                }
            }

            // controller on back as during accept, there maybe another player thats hosting
            var activeButtons = ActiveButtons;
            var player = PlayerManager.Singleton.LocalHostPlayer;
            // A host with a local player controls this menu and can both retry and abandon. Any
            // other machine follows the first player's controller, or the default controller when
            // there are no players, and can only leave.
            if (NetworkManagerBase.Singleton.IsHost && player != null)
            {
                Controller = (PlayerController)player.Controller;
                ActiveButtons = MenuButtons.Accept | MenuButtons.Back;
            }
            else
            {
                if (PlayerManager.Singleton.Players.Count > 0)
                {
                    Controller = (PlayerController)PlayerManager.Singleton.Players[0].Controller;
                }
                else
                {
                    Controller = MenuController.DefaultController;
                }

                ActiveButtons = MenuButtons.Back;
            }

            // Labels are set only when the button set differs from the previous frame's set, which
            // also covers the first Tick after Reset.
            if(activeButtons != ActiveButtons)
            {
                if (ActiveButtons == (MenuButtons.Accept | MenuButtons.Back))
                {
                    ButtonDisplay.SetLocID(MenuButtons.Accept, TRY_AGAIN);
                    ButtonDisplay.SetLocID(MenuButtons.Back, ABANDON);
                }
                else
                {
                    ButtonDisplay.SetLocID(MenuButtons.Back, LEAVE);
                }
            }

            // Touch buttons are shown only for a touch controller and can be pressed only while
            // input is allowed.
            bool isTouch = _menu.Controller != null && _menu.Controller.GetControllerType() == ParisInputType.Touch;
            _backButtonTouch.Interactable = isTouch && !DisableInput && !GameContextManager.Singleton.MultiDash.HasFocus;
            _backButtonTouch.Visible = isTouch;

            _retryButtonTouch.Interactable = isTouch && !DisableInput && !GameContextManager.Singleton.MultiDash.HasFocus;
            _retryButtonTouch.Visible = isTouch;

            // Retry is never pressable on a non-host, in line with Accept, which only acts on the
            // host.
            _retryButtonTouch.Interactable &= NetworkManagerBase.Singleton.IsHost;
        }

        /// <summary>
        /// Sets a string with the same number of digits but a last digit of 9, measures it, and
        /// shifts the control by half the width difference from the layout width; then it sets the
        /// real text. For 37 of 50 it measures 39/50 and shows 37/50, and for 7 of 50 it measures
        /// 9/50. The offset therefore changes only when the digit count changes.
        /// </summary>
        private void SetProgressionCrystalsCount(int index, int crystalTotal, int levelRequirement)
        {
            var hundreds = crystalTotal / 10;
            string text = crystalTotal > 9 ? $"{hundreds}9/{levelRequirement}" : $"9/{levelRequirement}";

            _progressionCrystalsCount[index].OverrideString = text;

            var progressionCrystalsCountSize = _progressionCrystalsCount[index].GetSize().X;
            var sizeDiff = _progressionCrystalsCountDefaultTextSize - progressionCrystalsCountSize;
            _progressionCrystalsCount[index].Position = _progressionCrystalsCount[index].InitialPosition - Xna.Vector3.UnitX * sizeDiff * 0.5f;

            _progressionCrystalsCount[index].OverrideString = $"{crystalTotal}/{levelRequirement}";
        }

        /// <summary>
        /// Clears the override so the localized short max text is shown, then re-centres the
        /// control on that text's width in the same way.
        /// </summary>
        private void SetProgressionCrystalsCountMax(int index)
        {
            _progressionCrystalsCount[index].OverrideString = null;
            _progressionCrystalsCount[index].Text = new LocID("mnuMaxShort");

            var progressionCrystalsCountSize = _progressionCrystalsCount[index].GetSize().X;
            var sizeDiff = _progressionCrystalsCountDefaultTextSize - progressionCrystalsCountSize;
            _progressionCrystalsCount[index].Position = _progressionCrystalsCount[index].InitialPosition - Xna.Vector3.UnitX * sizeDiff * 0.5f;
        }

        /// <summary>
        /// Starts a context message that holds only the message byte; callers append the current
        /// FSM state byte before sending it.
        /// </summary>
        private IO.BinaryWriter CreateContextMessage(NetworkMessages message)
        {
            var stream = new IO.MemoryStream();
            var writer = new IO.BinaryWriter(stream);
            writer.Write((byte)message);
            return writer;
        }

        /// <summary>
        /// Runs on the receiving side. After the base class has read its part, this reads the
        /// message byte and then the sender's FSM state byte, in the order Accept and Cancel write
        /// them.
        /// </summary>
        public override bool ReadContextMessage(IO.BinaryReader packetReader)
        {
            bool skippedBase = base.ReadContextMessage(packetReader);

            var message = (NetworkMessages)packetReader.ReadByte();

            // The receiver switches to the sender's state before acting, because Skip does nothing
            // outside Animating.
            var destState = packetReader.ReadByte();
            if (destState != _fsm.CurrentState)
            {
                _fsm.ChangeState(destState);
            }

            switch (message)
            {
                case NetworkMessages.Skip: Skip(); break;
                case NetworkMessages.TryAgain: TryAgain(); break;
                case NetworkMessages.Abandon: Abandon(); break;
            }

            return skippedBase;
        }
        #endregion

        /// <summary>
        /// The two handlers are registered in the order Animating, Idle, the same order as the
        /// States values used as byte IDs in this class.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateAnimating));
            _fsm.AddState(new FSM.State(StateIdle));
        }

        /// <summary>
        /// Only the host acts here. During Animating it skips the counting, but only once the
        /// screen has fully faded in; in any other state it restarts survival. Each action is sent
        /// to the other machines before it runs locally. Non-hosts only get the base behaviour.
        /// </summary>
        public override bool Accept(bool mouseClick)
        {
            if (NetworkManagerBase.Singleton.IsHost)
            {
                if (_fsm.IsInState((byte)States.Animating))
                {
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedIn)
                    {
                        var writer = CreateContextMessage(NetworkMessages.Skip);
                        // The state written is the one before Skip runs, so receivers are aligned
                        // to Animating and skip as well.
                        writer.Write(_fsm.CurrentState);
                        NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);

                        Skip();

                    }
                }
                else
                {
                    var writer = CreateContextMessage(NetworkMessages.TryAgain);
                    writer.Write(_fsm.CurrentState);
                    NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);

                    TryAgain();
                }
            }

            return base.Accept(mouseClick);
        }

        /// <summary>
        /// A host with a local player skips while Animating (after fade-in) or otherwise abandons,
        /// and tells the other machines either way. Any other machine abandons on its own without
        /// sending a message.
        /// </summary>
        public override bool Cancel()
        {
            var player = PlayerManager.Singleton.LocalHostPlayer;
            if (NetworkManagerBase.Singleton.IsHost && player != null)
            {
                if (_fsm.IsInState((byte)States.Animating))
                {
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedIn)
                    {
                        var writer = CreateContextMessage(NetworkMessages.Skip);
                        writer.Write(_fsm.CurrentState);
                        NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);

                        Skip();
                    }
                }
                else
                {
                    var writer = CreateContextMessage(NetworkMessages.Abandon);
                    writer.Write(_fsm.CurrentState);
                    NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);

                    Abandon();
                }
            }
            else
            {
                Abandon();
            }

            return base.Cancel();
        }

        /// <summary>
        /// Calls UpdateProgress with effects off until no slot has work left, so level gains are
        /// applied directly instead of queued; then it moves to Idle. Outside Animating it has no
        /// effect, so a repeated Skip changes nothing.
        /// </summary>
        private void Skip()
        {
            if (_fsm.IsInState((byte)States.Animating))
            {
                while (UpdateProgress(1, true));
                _fsm.ChangeState((byte)States.Idle);
            }
        }

        /// <summary>
        /// Resets the survival data, unlocks the lobby when hosting, fades the music out over 0.2
        /// seconds and fades to black into character select.
        /// </summary>
        private void TryAgain()
        {
            GameInfo.Singleton.ResetSurvival();
            if (NetworkManagerBase.Singleton.IsHost)
            {
                NetworkManagerBase.Singleton.ChangeLobbyLocked(false);
            }

            AudioManager.Singleton.StopMusic(0.2f);

            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 1.0f, Xna.Color.Black, false, true);
        }

        /// <summary>
        /// Follows the same steps as TryAgain, but also schedules a network disconnect. It then
        /// leaves to the main menu in kids mode and to the survival leaderboard otherwise.
        /// </summary>
        private void Abandon()
        {
            GameInfo.Singleton.ResetSurvival();

            if (NetworkManagerBase.Singleton.IsHost)
            {
                NetworkManagerBase.Singleton.ChangeLobbyLocked(false);
            }

            AudioManager.Singleton.StopMusic(0.2f);
            NetworkManagerBase.Singleton.DelayedDisconnect();

            if (GameInfo.Singleton.SurvivalInfo.KidsMode)
            {
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1.0f, Xna.Color.Black, false, true);
            }
            else
            {
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextSurvivalLeaderboard, 1.0f, Xna.Color.Black, false, true);
            }

            // Kids mode is cleared only after the destination has been chosen from it.
            GameInfo.Singleton.SurvivalInfo.KidsMode = false;
        }

        #region Multiplayer Sync

        /// <summary>
        /// Sync packets carry the FSM state byte before the base data, and ReadNetworkGameSync
        /// reads them in the same order.
        /// </summary>
        public override void WriteNetworkGameSync(IO.BinaryWriter packetWriter)
        {
            packetWriter.Write(_fsm.CurrentState);
            base.WriteNetworkGameSync(packetWriter);
        }
        public override bool ReadNetworkGameSync(IO.BinaryReader packetReader)
        {
            var fsmState = packetReader.ReadByte();
            // Unlike ReadContextMessage, this calls ChangeState even when the received state
            // equals the current one.
            _fsm.ChangeState(fsmState);
            return base.ReadNetworkGameSync(packetReader);
        }
        #endregion //Multiplayer

        /// <summary>
        /// Each unlock gets its own reset clone of the template group; the banner is only queued
        /// here, and Tick puts it on screen later.
        /// </summary>
        private void AddUnlock(GamePlayerInfo playerInfo, int powerLevel, LocID unlockType, LocID unlockDescription)
        {
            var banner = (GroupControl)_unlockBannerGroup.Clone();
            banner.Reset();

            var newUnlock = new UnlockBanner(banner);
            newUnlock.Setup(playerInfo, powerLevel, unlockType, unlockDescription);
            _unlockBannerQueue.Enqueue(newUnlock);
        }

        private void AddUnlockPalette(GamePlayerInfo playerInfo, int powerLevel, int palette, List<int> dimensionList, LocID unlockType, LocID unlockDescription)
        {
            var banner = (GroupControl)_unlockBannerGroup.Clone();
            banner.Reset();

            var newUnlock = new UnlockBanner(banner);
            newUnlock.SetupPalette(playerInfo, powerLevel, palette, dimensionList, unlockType, unlockDescription);
            _unlockBannerQueue.Enqueue(newUnlock);
        }

        /// <summary>
        /// Looks up the power-level entry reached at crystalCount and queues a level-up banner that
        /// names its reward. The level number shown is the entry's position in the list plus one,
        /// so the third entry is level 3. If no entry is found, no banner is queued.
        /// </summary>
        private void CheckPowerLevelRewards(GamePlayerInfo playerInfo, int crystalCount)
        {
            var stats = SurvivalPowerLevelList.Singleton.GetSurvivalPowerLevel(crystalCount);
            if (stats != null)
            {
                var powerLevel = SurvivalPowerLevelList.Singleton.Items.IndexOf(stats) + 1;
                switch (stats.Type)
                {
                    case SurvivalPowerLevelUnlockType.ExtraHP: AddUnlock(playerInfo, powerLevel, new LocID("mnuLevelUp"), new LocID("mnuPowerLevelUpHPreward")); break;
                    case SurvivalPowerLevelUnlockType.ExtraNP: AddUnlock(playerInfo, powerLevel, new LocID("mnuLevelUp"), new LocID("mnuPowerLevelUpNinjaPowerreward")); break;
                    case SurvivalPowerLevelUnlockType.ExtraLife: AddUnlock(playerInfo, powerLevel, new LocID("mnuLevelUp"), new LocID("mnuPowerLevelUpLifereward")); break;
                    case SurvivalPowerLevelUnlockType.DimensionSkip: AddUnlock(playerInfo, powerLevel, new LocID("mnuLevelUp"), new LocID("mnuDimensionSkip")); break;
                    // Palette rewards pass the entry's Amount as the palette number and no
                    // dimension list; any other type fails as unsupported.
                    case SurvivalPowerLevelUnlockType.PaletteUnlock: AddUnlockPalette(playerInfo, powerLevel, stats.Amount, null, new LocID("mnuLevelUp"), new LocID("mnuUnlockPalette")); break;
                    default: Fail.Throw("Unsupported"); break;
                }
            }
        }

        /// <summary>
        /// Queues a set-reward banner for each dimension pair completed by this run: Sewers with
        /// Master unlocks palette 1, Mutant with Technodrome palette 2, and LegendaryBoss with
        /// GhostShip palette 3. A pair counts as completed when both dimensions now have crystals
        /// and at least one had none at the start. Players without a tracker or a save get nothing.
        /// </summary>
        private void CheckPaletteRewards(GamePlayerInfo playerInfo)
        {
            var tracker = GameInfo.Singleton.SurvivalInfo.GetCrystalTracker(playerInfo);
            if (tracker == null)
                return;

            var save = playerInfo.Save as SaveGame;
            if (save == null)
                return;

            List<int> alreadyDone = new List<int>();

            var hero = save.Heroes[playerInfo.SelectedCharacter];
            for (int i = 0; i < 6; ++i)
            {
                int palette = 0;
                List<int> dimensionMask = new List<int>();

                // Inside this loop, only a dimension first gained this run whose partner was
                // already owned at the start unlocks a palette. For example, Sewers going from 0
                // to 3 while Master started at 2 gives palette 1.
                if (tracker.StartingCrystals[i] == 0 && hero.SurvivalCrystals[i] > 0)
                {
                    // Pairs are chosen by the order of the Dimension enum: indices below Mutant
                    // form the first pair, indices below LegendaryBoss the second, and the rest
                    // the third.
                    if (i < (int)Dimension.Mutant)       // first set
                    {
                        if ((i == (int)Dimension.Sewers && tracker.StartingCrystals[(int)Dimension.Master] > 0) || (i == (int)Dimension.Master && tracker.StartingCrystals[(int)Dimension.Sewers] > 0))
                        {
                            palette = 1;
                            dimensionMask.AddRange(new[] { (int)Dimension.Sewers, (int)Dimension.Master });
                        }
                    }
                    else if (i < (int)Dimension.LegendaryBoss)  // second set
                    {
                        if ((i == (int)Dimension.Mutant && tracker.StartingCrystals[(int)Dimension.Technodrome] > 0) || (i == (int)Dimension.Technodrome && tracker.StartingCrystals[(int)Dimension.Mutant] > 0))
                        {
                            palette = 2;
                            dimensionMask.AddRange(new[] { (int)Dimension.Mutant, (int)Dimension.Technodrome });
                        }
                    }
                    else                                        // third set
                    {
                        if ((i == (int)Dimension.LegendaryBoss && tracker.StartingCrystals[(int)Dimension.GhostShip] > 0) || (i == (int)Dimension.GhostShip && tracker.StartingCrystals[(int)Dimension.LegendaryBoss] > 0))
                        {
                            palette = 3;
                            dimensionMask.AddRange(new[] { (int)Dimension.LegendaryBoss, (int)Dimension.GhostShip });
                        }
                    }

                    // alreadyDone keeps a palette from being queued twice within one call.
                    if (palette > 0 && !alreadyDone.Contains(palette))
                    {
                        AddUnlockPalette(playerInfo, hero.GetCurrentSurvivalPowerLevel(), palette, dimensionMask, new LocID("mnuSetReward"), new LocID("mnuUnlockPalette"));
                        alreadyDone.Add(palette);
                    }
                }
            }

            // A pair whose two dimensions were both gained this run never passes the loop's check,
            // because each partner started at 0; these three checks cover that case.
            if (tracker.StartingCrystals[(int)Dimension.Sewers] == 0 && tracker.StartingCrystals[(int)Dimension.Master] == 0 &&
                hero.SurvivalCrystals[(int)Dimension.Sewers] > 0 && hero.SurvivalCrystals[(int)Dimension.Master] > 0 &&
                !alreadyDone.Contains(1))
            {
                AddUnlockPalette(playerInfo, hero.GetCurrentSurvivalPowerLevel(), 1, new List<int>() { (int)Dimension.Sewers, (int)Dimension.Master }, new LocID("mnuSetReward"), new LocID("mnuUnlockPalette"));
            }

            if (tracker.StartingCrystals[(int)Dimension.Mutant] == 0 && tracker.StartingCrystals[(int)Dimension.Technodrome] == 0 &&
                hero.SurvivalCrystals[(int)Dimension.Mutant] > 0 && hero.SurvivalCrystals[(int)Dimension.Technodrome] > 0 &&
                !alreadyDone.Contains(2))
            {
                AddUnlockPalette(playerInfo, hero.GetCurrentSurvivalPowerLevel(), 2, new List<int>() { (int)Dimension.Mutant, (int)Dimension.Technodrome }, new LocID("mnuSetReward"), new LocID("mnuUnlockPalette"));
            }

            if (tracker.StartingCrystals[(int)Dimension.LegendaryBoss] == 0 && tracker.StartingCrystals[(int)Dimension.GhostShip] == 0 &&
                hero.SurvivalCrystals[(int)Dimension.LegendaryBoss] > 0 && hero.SurvivalCrystals[(int)Dimension.GhostShip] > 0 &&
                !alreadyDone.Contains(3))
            {
                AddUnlockPalette(playerInfo, hero.GetCurrentSurvivalPowerLevel(), 3, new List<int>() { (int)Dimension.LegendaryBoss, (int)Dimension.GhostShip }, new LocID("mnuSetReward"), new LocID("mnuUnlockPalette"));
            }
        }

        /// <summary>
        /// Advances each slot by at most one step once _timer has run out, and returns whether any
        /// work is left; while the timer is still running it returns true and changes nothing. A
        /// slot at or past its next level requirement gets a full gauge and a level gain, applied
        /// at once when skipFX is set and queued otherwise. A slot below its target gains one
        /// crystal.
        /// </summary>
        private bool UpdateProgress(float deltaTime, bool skipFX)
        {
            _timer -= deltaTime;
            if (_timer <= 0)
            {
                bool moreUpdates = false;
                bool crystalSFX = false;

                int displayIndex = 0;
                foreach (var player in PlayerManager.Singleton.Players)
                {
                    // displayIndex advances only for players that pass this filter.
                    if (!(player is GamePlayerInfo playerInfo) || playerInfo.SelectedCharacter == byte.MaxValue || !(playerInfo.Save is SaveGame save))
                        continue;

                    int nextLevelRequirement = SurvivalPowerLevelList.Singleton.GetCrystalRequirement(_displayedPowerLevel[displayIndex]);
                    if (_displayedCrystalTotal[displayIndex] >= nextLevelRequirement)
                    {
                        // A slot already at the last level cannot gain, and because the else
                        // branch is then skipped, it stops updating.
                        if (_displayedPowerLevel[displayIndex] < SurvivalPowerLevelList.Singleton.Items.Count)
                        {
                            // The crystals spanning the current level: requirements of 50 and 80
                            // give 30, shown as 30/30 on a full gauge.
                            int previousLevelRequirement = _displayedPowerLevel[displayIndex] > 0 ? SurvivalPowerLevelList.Singleton.GetCrystalRequirement(_displayedPowerLevel[displayIndex] - 1) : 0;
                            int crystalRequirement = nextLevelRequirement - previousLevelRequirement;

                            SetProgressionCrystalsCount(displayIndex, crystalRequirement, crystalRequirement);
                            _progressionCrystalsBar[displayIndex].SetRatio(1, 0, AnimatedGaugeBar.AnimationMethod.Linear);

                            if (skipFX)
                            {
                                DoLevelGain(playerInfo, displayIndex);
                            }
                            else
                            {
                                _levelGains.Enqueue(new Tuple<GamePlayerInfo, int>(playerInfo, displayIndex));
                            }

                            // A queued gain keeps this true, so StateAnimating does not go to Idle
                            // and instead sees the queued gain.
                            moreUpdates = true;
                        }
                    }
                    else if (_displayedCrystalTotal[displayIndex] < _targetCrystalTotal[displayIndex])
                    {
                        ++_displayedCrystalTotal[displayIndex];

                        SaveGame.GetSurvivalPowerLevelStrictRequirements(_displayedPowerLevel[displayIndex], _displayedCrystalTotal[displayIndex], out var levelRequirement, out var crystalTotal);
                        Assert.Throw(levelRequirement >= 0, "Bad level requirement");
                        // A negative requirement is replaced by the crystal count, which gives a
                        // gauge ratio of 1.
                        if (levelRequirement < 0)
                            levelRequirement = crystalTotal;
                        SetProgressionCrystalsCount(displayIndex, crystalTotal, levelRequirement);

                        // Wait before the next step, also used as the gauge animation time; a
                        // speed of 20 gives 0.05 seconds per crystal.
                        _timer = 1 / GameSettings.Singleton.SurvivalResultsMenuCrystalCountSpeed;

                        // The first crystal of a level snaps the gauge from full back to empty, so
                        // it then animates upward rather than down.
                        if (crystalTotal == 1)
                        {
                            _progressionCrystalsBar[displayIndex].SetRatio(0, 0, AnimatedGaugeBar.AnimationMethod.Linear);
                        }

                        _progressionCrystalsBar[displayIndex].SetRatio((float)crystalTotal / (float)levelRequirement, _timer, AnimatedGaugeBar.AnimationMethod.Cubic);

                        crystalSFX = true;
                        moreUpdates = true;
                    }

                    ++displayIndex;
                }

                // One tick sound per step, and none while skipping.
                if (crystalSFX && !skipFX)
                {
                    AudioManager.Singleton.PlaySound(CRYSTAL_TICK);
                }

                return moreUpdates;
            }

            // While the timer is still running, this reports work left so callers keep waiting.
            return true;
        }

        /// <summary>
        /// Raises the slot's displayed level and updates its text, then queues banners for the
        /// reward at the displayed crystal total. At the last level it switches the count to the
        /// max label with a full gauge.
        /// </summary>
        private void DoLevelGain(GamePlayerInfo playerInfo, int menuItemIndex)
        {
            _displayedPowerLevel[menuItemIndex]++;
            _progressionLevelValue[menuItemIndex].OverrideString = _displayedPowerLevel[menuItemIndex].ToString();
            CheckPowerLevelRewards(playerInfo, _displayedCrystalTotal[menuItemIndex]);

            if (_displayedPowerLevel[menuItemIndex] == SurvivalPowerLevelList.Singleton.Items.Count)
            {
                SetProgressionCrystalsCountMax(menuItemIndex);
                _progressionCrystalsBar[menuItemIndex].SetRatio(1f, 0, AnimatedGaugeBar.AnimationMethod.Linear);
            }
        }

        /// <summary>
        /// Plays one level-up for a slot. WhiteFadeIn places the overlay icon and bar over the slot
        /// and fades them in over LEVEL_UP_FADE_IN seconds. VFX then hides them, plays the effect
        /// and the sound, and applies the gain through DoLevelGain. Done follows once the effect
        /// animation finishes, and the method returns true only in that state.
        /// </summary>
        private bool UpdateLevelUp(float deltaTime, GamePlayerInfo playerInfo, int menuItemIndex)
        {
            if (_levelUpStateDesired != LevelUpState.None)
            {
                // Cleanup for the step being left runs before setup for the step being entered.
                var prevLevelUpState = _levelUpStateCurrent;
                switch (prevLevelUpState)
                {
                    case LevelUpState.WhiteFadeIn:
                        _levelUpIcon.Visible = false;
                        _levelUpBar.Visible = false;
                        break;
                }

                _levelUpStateCurrent = _levelUpStateDesired;
                _levelUpStateDesired = LevelUpState.None;

                switch (_levelUpStateCurrent)
                {
                    case LevelUpState.WhiteFadeIn:
                        _levelUpIcon.Position = _progressionLevelIcon[menuItemIndex].Position;
                        _levelUpBar.Position = _progressionCrystalsBar[menuItemIndex].Position;
                        _levelUpIcon.Animator.AnimColor = _levelUpIcon.Animator.AnimColor.WithAlpha(0);
                        _levelUpBar.Animator.AnimColor = _levelUpBar.Animator.AnimColor.WithAlpha(0);
                        _levelUpIcon.Visible = true;
                        _levelUpBar.Visible = true;
                        // _timer is reused as the fade clock and counts up from 0.
                        _timer = 0;
                        break;

                    case LevelUpState.VFX:
                        _levelUpVFX.Position = _progressionLevelIcon[menuItemIndex].Position;
                        _levelUpVFX.Animator.Replay(false);
                        AudioManager.Singleton.PlaySound(LEVEL_GAIN);

                        DoLevelGain(playerInfo, menuItemIndex);
                        break;
                }
            }

            switch (_levelUpStateCurrent)
            {
                case LevelUpState.WhiteFadeIn:
                    _timer += deltaTime;
                    // After 0.06 seconds the alpha is 0.5.
                    var fadeDelta = ParisMath.Clamp(_timer / LEVEL_UP_FADE_IN, 0, 1);

                    _levelUpIcon.Animator.AnimColor = _levelUpIcon.Animator.AnimColor.WithAlpha(fadeDelta);
                    _levelUpBar.Animator.AnimColor = _levelUpBar.Animator.AnimColor.WithAlpha(fadeDelta);

                    if (fadeDelta >= 1)
                        _levelUpStateDesired = LevelUpState.VFX;
                    break;

                case LevelUpState.VFX:
                    if (_levelUpVFX.Animator.Finished)
                        _levelUpStateDesired = LevelUpState.Done;
                    break;
            }

            return _levelUpStateCurrent == LevelUpState.Done;
        }

        #region FSM States
        /// <summary>
        /// Constructor posts the high score (not in kids mode) and zeroes _timer so the first step
        /// runs at once. Tick waits for the fade-in, plays queued level gains before counting
        /// resumes, and moves to Idle once UpdateProgress reports nothing left. Destructor queues
        /// palette rewards, so they appear after counting ends, whether it finished or was skipped.
        /// </summary>
        public void StateAnimating(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (!GameInfo.Singleton.SurvivalInfo.KidsMode)
                        {
                            _leaderboards = GameInfo.Singleton.GetSurvivalLeaderboards();
                            GameInfo.Singleton.PostSurvivalHighScore(_leaderboards);
                        }
                        _timer = 0;
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        // Nothing advances until the screen has fully faded in.
                        if (ContextManager.Singleton.Fadestate != FadeState.FadedIn)
                            break;

                        // While a gain is pending, counting is paused and only the level-up
                        // sequence advances.
                        if (_levelGains.Count > 0)
                        {
                            var gain = _levelGains.Peek();
                            if (UpdateLevelUp(deltaTime, gain.Item1, gain.Item2))
                                _levelGains.Dequeue();

                            break;
                        }

                        if(!UpdateProgress(deltaTime, false))
                            _fsm.ChangeState((byte)States.Idle);
                        else
                        {
                            // UpdateProgress has just queued a gain, so the fade-in step is
                            // requested; it starts on the next Tick.
                            if(_levelGains.Count > 0)
                            {
                                _levelUpStateDesired = LevelUpState.WhiteFadeIn;
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    #region palette rewards
                    // Every player with a selected character is checked; CheckPaletteRewards
                    // itself skips players without a tracker or a save.
                    foreach (var player in PlayerManager.Singleton.Players)
                    {
                        if (player is GamePlayerInfo playerInfo && playerInfo.SelectedCharacter != byte.MaxValue)
                        {
                            CheckPaletteRewards(playerInfo);
                        }
                    }
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Only Tick does any work: it polls the leaderboards posted in Animating until none is
        /// still posting, then drops the list.
        /// </summary>
        protected virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                case FSM.StateStep.Tick:
                    if(_leaderboards != null)
                    {
                        bool done = true;
                        Leaderboard.PostResult result = Leaderboard.PostResult.None;
                        foreach(var lb in _leaderboards)
                        {
                            if (lb.PostingScore)
                                done = false;
                            else if(lb.LastPostResult != Leaderboard.PostResult.None)
                                result = lb.LastPostResult;
                        }

                        // Setting the list to null stops the polling on later Ticks.
                        if (done)
                            _leaderboards = null;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }
        #endregion
    }
}
