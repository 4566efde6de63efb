/*
 * Drives the screen shown when a run ends, as a small state machine with Continue, GameOver,
 * Submitting and Error states. Reset picks the first state from the game mode and the continues
 * left. Each state's constructor and destructor show and hide its control groups, and Tick runs on
 * host and clients alike. In network play only the host takes input: it sends selection changes
 * and accepts as context messages, and ReadContextMessage replays them on clients. A full state
 * snapshot goes through WriteNetworkGameSync and ReadNetworkGameSync. Accepting leads to a stage
 * reload, a continue, score posting or a switch to another context.
 */
using CalteRia;
using Engine = CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Leaderboards;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.IO;
using Color = Microsoft.Xna.Framework.Color;

namespace Paris.Game.Menu
{
    public class GameOverMenu : MenuBase
    {
        /// <summary>
        /// Selected items use the emboss font, while unselected and disabled items share the
        /// outline font.
        /// </summary>
        public static readonly FontID MENU_SELECTED_FONT = new FontID("BigAppleEmboss");
        public static readonly FontID MENU_DISABLED_FONT = new FontID("BigAppleOutline");
        public static readonly FontID MENU_UNSELECTED_FONT = new FontID("BigAppleOutline");
        /// <summary>
        /// Items are added in the order of these values, so a Selection index compares directly
        /// against them. Reordering the names would change both the item order and the meaning of
        /// indices received over the network.
        /// </summary>
        private enum ContinueMenuItems
        {
            Continue = 0,
            Abandon,
        }
        /// <summary>
        /// The item list follows the order of these values, and AcceptGameOverSelection reads the
        /// selection index as one of them.
        /// </summary>
        private enum GameOverMenuItems
        {
            Retry = 0,
            GoToMap,
            SelectHero,
            QuitToMenu,
        }

        /// <summary>
        /// These values are in the same order as the states registered in AddStates. Cast to byte,
        /// they are the state ids passed to the FSM and written into network messages.
        /// </summary>
        private enum States
        {
            Continue = 0,
            GameOver,
            Submitting,
            Error,
        }

        GroupControl _gameoverGroup = null;
        bool _playedContinueTrack = false;
        SelectionMenuControl _gameOverMenuSelection = null;
        MenuTextControl _waitingForPlayersText = null;
        NinePatchControl _submitWindow = null;
        NinePatchControl _submittedWindow = null;
        NinePatchControl _errorWindow = null;
        DialogControl _errorMessage = null;
        GroupControl _continueGroup = null;
        FloatTextControl _remainingContinuesValue = null;
        SelectionMenuControl _continueMenuSelection = null;
        /// <summary>
        /// Boards posted to on entering Submitting, then polled in its Tick until none is still
        /// posting.
        /// </summary>
        private List<Leaderboard> _leaderboards = new List<Leaderboard>();
        /// <summary>
        /// Countdown in seconds before Submitting starts polling the leaderboards.
        /// </summary>
        float _localTimer = 0;
        /// <summary>
        /// Seconds left before the game over music plays. The GameOver and Submitting constructors
        /// set it to 0.5, and Tick counts it down.
        /// </summary>
        float _delayGameOverSound = 0.0f;
        /// <summary>
        /// Keeps the music and jingle from playing again until Reset clears it.
        /// </summary>
        private bool _playedGameOver = false;

        /// <summary>
        /// First byte of every context message this menu sends. Both kinds carry a state byte and a
        /// selection byte after it.
        /// </summary>
        private enum NetworkMessages
        {
            SelectionChange,
            Accept,
        }

        public override bool DisableInput
        {
            get
            {
                // Input is also blocked while the multiplayer dash has focus or a popup is open,
                // so menu keys don't act behind them.
                return base.DisableInput || 
                    GameContextManager.Singleton.MultiDash.HasFocus ||
                    ContextManager.Singleton.Popup.Visible;
            }
        }

        TouchButtonControl _acceptButton = null;

        public GameOverMenu() : base(MenuButtons.None, @"Menu\Project\GameOver")
        {
        }

        public override void Init()
        {
            base.Init();
            GameContextManager.Singleton.MultiDash.DisableGameCreation = true;
            GameContextManager.Singleton.MultiDash.Visible = true;

            // Controls are looked up by name in the layout loaded from the path given to the base
            // constructor. If the control found there has another type, the cast throws.
            _gameoverGroup = (GroupControl)_menu.GetMenuObjectByName("GameOverGroup");
            _gameoverGroup.Visible = false;
            _gameOverMenuSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("GameOverMenuSelection");

            _waitingForPlayersText = (MenuTextControl)_menu.GetMenuObjectByName("GameOverWaitingForPlayers");
            _waitingForPlayersText.Visible = false;

            _submitWindow = (NinePatchControl)_menu.GetMenuObjectByName("SubmittingScore");
            _submitWindow.Visible = false;
            _submittedWindow = (NinePatchControl)_menu.GetMenuObjectByName("ScoreSubmitted");
            _submittedWindow.Visible = false;

            _errorMessage = (DialogControl)_menu.GetMenuObjectByName("ErrorMessage");
            _errorWindow = (NinePatchControl)_menu.GetMenuObjectByName("ErrorWindow");
            _errorWindow.Visible = false;

            _continueGroup = (GroupControl)_menu.GetMenuObjectByName("ContinueGroup");
            _continueGroup.Visible = false;
            _remainingContinuesValue = (FloatTextControl)_menu.GetMenuObjectByName("RemainingContinues");
            // The shown count starts at the current number of continues. Accept and
            // ReadContextMessage update it whenever a continue is spent.
            _remainingContinuesValue.Value = GameInfo.Singleton.ArcadeContinuesLeft;
            _continueMenuSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("ContinueMenuSelection");
            _acceptButton = (TouchButtonControl)_menu.GetMenuObjectByName("AcceptButton");
            _acceptButton.PressCallback += Accept;

            // Enum.GetNames returns names in value order, so item k here is ContinueMenuItems
            // value k. Its text key is mnuContinue plus the name.
            foreach (string itemName in Enum.GetNames<ContinueMenuItems>())
            {
                TextSelectionItem item = new TextSelectionItem(
                    new LocID("mnuContinue" + itemName), MENU_SELECTED_FONT,
                    GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled);
                item.UnselectedFont = MENU_UNSELECTED_FONT;
                item.DisabledFont = MENU_DISABLED_FONT;
                item.OutlineSelectedColor = Color.Black;
                item.OutlineUnselectedColor = Color.Black;
                // Choosing an item goes through the same Accept path as the accept button, so host
                // messaging and continue counting still apply.
                item.SelectCallback = (selectedItem) => {
                    Accept(true);
                    return;
                };
                _continueMenuSelection.Add(item);
            }

            _buttonDisplay.Icons.AnimationSetPath = @"2d\Animations\Menu\Common\Icons\Icons";
            _buttonDisplay.Icons.Init();
            _buttonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
            _buttonDisplay.SetIcon(MenuButtons.Cancel, "BackWhite");
        }

        public override void Uninit()
        {
            base.Uninit();
            // Undoes the multiplayer dash changes made in Init.
            GameContextManager.Singleton.MultiDash.DisableGameCreation = false;
            GameContextManager.Singleton.MultiDash.Visible = false;
        }

        public override void Reset()
        {
            base.Reset();

            // Clearing these lets the game over music play again after each reset, once a state
            // constructor arms the delay.
            _delayGameOverSound = 0.0f;
            _playedGameOver = false;

            // In freeplay no continues are spent, so the count is hidden.
            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay))
            {
                _remainingContinuesValue.Visible = false;
            }

            // Arcade uses only the continue list. With continues left (say 1) the player is
            // offered Continue; at 0 it goes straight to posting the score.
            if (GameInfo.Singleton.GameMode == GameMode.Arcade)
            {
                _gameOverMenuSelection.Visible = false;
                if (GameInfo.Singleton.ArcadeContinuesLeft > 0)
                {
                    _fsm.SetState((byte)States.Continue);
                }
                else
                {
                    _fsm.SetState((byte)States.Submitting);
                }
            }
            else
            {
                // Other modes build the game over list here in value order, like the continue list
                // in Init, so Selection maps onto GameOverMenuItems.
                int index = 0;
                foreach (string itemName in Enum.GetNames<GameOverMenuItems>())
                {
                    if (itemName == nameof(GameOverMenuItems.GoToMap) &&
                        GameInfo.Singleton.GameMode == GameMode.Arcade)
                    {
                        continue;
                    }
                    TextSelectionItem item = new TextSelectionItem(
                        new LocID("mnuGameOver" + itemName), MENU_SELECTED_FONT,
                        GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled);
                    item.UnselectedFont = MENU_UNSELECTED_FONT;
                    item.DisabledFont = MENU_DISABLED_FONT;
                    item.OutlineSelectedColor = Color.Black;
                    item.OutlineUnselectedColor = Color.Black;
                    item.SelectCallback = (selectedItem) => {
                        Accept(true);
                        return;
                    };
                    _gameOverMenuSelection.Add(item);
                    index++;
                }
                _menu.Focus = _gameOverMenuSelection;
                // The cursor colour is chosen from the starting selection.
                _gameOverMenuSelection.CursorColor = GameColors.GetMenuSelectionColor(_gameOverMenuSelection.Selection);
                _fsm.SetState((byte)States.GameOver);
            }
        }

        /// <summary>
        /// Accept sets this when it spends a continue, and Tick clears it after base.Tick. So
        /// Accept spends at most one continue between two clears.
        /// </summary>
        private bool _didRemoveContinueThisTick = false;

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (_didRemoveContinueThisTick)
            {
                _didRemoveContinueThisTick = false;
            }

            // Only the host gets a controller and the menu list. Clients see a waiting text
            // instead, hidden while the multiplayer dash has focus.
            if (NetworkManager.Singleton.IsHost)
            {
                _gameOverMenuSelection.Visible = true;
                _waitingForPlayersText.Visible = false;
                PlayerInfo playerInfo = PlayerManager.Singleton.LocalHostPlayer;
                if (playerInfo != null)
                {
                    // Menu input comes from the local host player's controller. With no local host
                    // player, menu buttons are turned off.
                    Controller = playerInfo.Controller;
                    ActiveButtons = MenuButtons.Accept;
                }
                else
                {
                    ActiveButtons = MenuButtons.None;
                    Controller = null;
                }

                // Each change of the host's selection is sent as a state byte plus a selection
                // byte, so clients can mirror the cursor.
                if (_gameOverMenuSelection.HasChanged)
                {
                    BinaryWriter writer = CreateContextMessage(NetworkMessages.SelectionChange);
                    writer.Write(_fsm.CurrentState);
                    writer.Write((byte)_gameOverMenuSelection.Selection);
                    NetworkManager.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
                }
            }
            else
            {
                ActiveButtons = MenuButtons.None;
                Controller = null;
                _gameOverMenuSelection.Visible = false;
                _waitingForPlayersText.Visible = !GameContextManager.Singleton.MultiDash.HasFocus;
            }

            // One-shot countdown: on the frame it reaches zero, the game over music starts and a
            // character jingle may play.
            if (_delayGameOverSound > 0.0f && !_playedGameOver)
            {
                _delayGameOverSound -= deltaTime;
                if (_delayGameOverSound <= 0.0f)
                {
                    _playedGameOver = true;
                    AudioManager.Singleton.PlayMusic("MISC_Game_Over");

                    // Pick a random character death jingle
                    List<SoundID> deathSounds = new List<SoundID>();
                    // Only characters whose game over sound has an index above 0 are candidates.
                    // If none qualify, no jingle plays.
                    foreach (var character in CharacterManager.Singleton.Characters)
                    {
                        if (character.GameOverSound.GetIndex() > 0)
                            deathSounds.Add(character.GameOverSound);
                    }
                    if (deathSounds.Count > 0)
                    {
                        // The bounds are 0 and Count - 1, the first and last valid positions. With
                        // three candidates that is 0 and 2.
                        AudioManager.Singleton.PlaySound(deathSounds[ParisMath.GetRandom(0, deathSounds.Count - 1)]);
                    }
                }
            }

            // The accept button appears only for touch controllers, and only where accepting does
            // something: Error, GameOver, or after a score has been submitted.
            if (Controller != null && Controller.GetControllerType() == ParisInputType.Touch)
            {
                if (_fsm.CurrentState == (byte)States.Error ||
                    _fsm.CurrentState == (byte)States.GameOver ||
                    _submittedWindow.Visible)
                {
                    _acceptButton.Visible = true;
                }
                else
                {
                    _acceptButton.Visible = false;
                }
            }
            else
            {
                _acceptButton.Visible = false;
            }
        }

        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateContinue));
            _fsm.AddState(new FSM.State(StateGameOver));
            _fsm.AddState(new FSM.State(StateSubmitting));
            _fsm.AddState(new FSM.State(StateError));
        }

        private BinaryWriter CreateContextMessage(NetworkMessages message)
        {
            // The caller appends state and selection bytes, then hands the writer to PacketMan.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)message);
            return writer;
        }

        public override bool ReadContextMessage(BinaryReader packetReader)
        {
            // Layout read here: message type byte, FSM state byte, selection byte, and for an
            // Accept of Continue one more byte holding the continues left. It must match what
            // Tick, StateContinue and Accept write.
            bool result = base.ReadContextMessage(packetReader);

            NetworkMessages message = (NetworkMessages)packetReader.ReadByte();
            byte fsm = packetReader.ReadByte();
            // The client follows the host's state before applying the selection, so the selection
            // lands on the list of that state.
            if (fsm != _fsm.CurrentState)
            {
                _fsm.ChangeState(fsm);
            }
            byte selecion = packetReader.ReadByte();

            // In GameOver the byte is a game over item; in any other state it is taken as a
            // continue item.
            if (_fsm.IsInState((byte)States.GameOver))
            {
                _gameOverMenuSelection.Selection = (int)selecion;
            }
            else
            {
                _continueMenuSelection.Selection = (int)selecion;
            }

            if (message == NetworkMessages.Accept)
            {
                if (_fsm.IsInState((byte)States.GameOver))
                {
                    AcceptGameOverSelection();
                }
                else
                {
                    // The extra byte is read only when the host wrote it, that is when Continue
                    // was chosen. For example, if the host went from 2 to 1 continues, the client
                    // reads 1 and shows it.
                    if (_continueMenuSelection.Selection == (int)ContinueMenuItems.Continue)
                    {
                        GameInfo.Singleton.ArcadeContinuesLeft = packetReader.ReadByte();
                        _remainingContinuesValue.Value = GameInfo.Singleton.ArcadeContinuesLeft;
                    }
                    AcceptContinueSelection();
                }
            }

            return result;
        }

        /// <summary>
        /// Restores every game player's lives to the arcade starting count for the current
        /// difficulty.
        /// </summary>
        private void SetupContinue()
        {
            foreach (var player in PlayerManager.Singleton.Players)
            {
                if (player is GamePlayerInfo gamePlayer)
                {
                    gamePlayer.Lives = GameSettings.Singleton.ArcadeStartingLifeCount.Get(GameInfo.Singleton.DifficultySetting);
                }
            }
        }

        /// <summary>
        /// The snapshot is the state byte, then the selection of the list that state uses as a
        /// 32-bit int. ReadNetworkGameSync reads the same fields in the same order.
        /// </summary>
        public override void WriteNetworkGameSync(BinaryWriter packetWriter)
        {
            base.WriteNetworkGameSync(packetWriter);

            packetWriter.Write(_fsm.CurrentState);
            if (_fsm.CurrentState == (byte)States.Continue)
            {
                packetWriter.Write(_continueMenuSelection.Selection);
            }
            else
            {
                packetWriter.Write(_gameOverMenuSelection.Selection);
            }
        }

        public override bool ReadNetworkGameSync(BinaryReader packetReader)
        {
            bool result = base.ReadNetworkGameSync(packetReader);

            byte fsm = packetReader.ReadByte();
            // Changes state even when already in it, unlike ReadContextMessage, which changes only
            // on a difference.
            _fsm.ChangeState(fsm);
            if (fsm == (byte)States.Continue)
            {
                _continueMenuSelection.Selection = packetReader.ReadInt32();
            }
            else
            {
                _gameOverMenuSelection.Selection = packetReader.ReadInt32();
            }
            return result;
        }


        /// <summary>
        /// Handler for the touch accept button; it routes into the same path as a normal accept.
        /// </summary>
        public void Accept(TouchButtonControl control)
        {
            Accept(true);
        }

        public override bool Accept(bool mouseClick)
        {
            // In arcade, what Accept does depends on the state. In other modes only the host acts,
            // sending its selection and then applying it locally.
            if (GameInfo.Singleton.GameMode == GameMode.Arcade)
            {
                switch ((States)_fsm.CurrentState)
                {
                case States.Continue:
                    // Clients do nothing here; they act when the host's Accept message reaches
                    // ReadContextMessage.
                    if (NetworkManager.Singleton.IsHost)
                    {
                        BinaryWriter writer = CreateContextMessage(NetworkMessages.Accept);
                        writer.Write(_fsm.CurrentState);
                        writer.Write((byte)_continueMenuSelection.Selection);
                        if (_continueMenuSelection.Selection == (int)ContinueMenuItems.Continue)
                        {
                            // A continue is spent only outside freeplay, and only once until Tick
                            // clears the flag. The count after spending goes into the message, so
                            // clients take the host's value.
                            if (!CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay) &&
                                !_didRemoveContinueThisTick)
                            {
                                _didRemoveContinueThisTick = true;
                                GameInfo.Singleton.ArcadeContinuesLeft--;
                            }
                            writer.Write((byte)GameInfo.Singleton.ArcadeContinuesLeft);
                            _remainingContinuesValue.Value = GameInfo.Singleton.ArcadeContinuesLeft;
                        }
                        NetworkManager.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
                        AcceptContinueSelection();
                    }
                    break;
                case States.GameOver:
                    // In arcade the GameOver state only leads to results, whatever item is
                    // selected.
                    ExitToArcadeResults();
                    break;
                case States.Error:
                    // Accepting an error goes back to GameOver, where the next accept exits to
                    // results.
                    _fsm.ChangeState((byte)States.GameOver);
                    break;
                }
            }
            else
            {
                if (NetworkManager.Singleton.IsHost)
                {
                    BinaryWriter writer = CreateContextMessage(NetworkMessages.Accept);
                    writer.Write(_fsm.CurrentState);
                    writer.Write((byte)_gameOverMenuSelection.Selection);
                    NetworkManager.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
                    AcceptGameOverSelection();
                }
            }
            // The base accept runs in every case, after this menu's own handling.
            return base.Accept(mouseClick);
        }

        private void ExitToArcadeResults()
        {
            // A disconnect is requested first, and the main menu is told to return to its arcade
            // state.
            NetworkManager.Singleton.DelayedDisconnect();

            GameInfo.Singleton.MainMenuSaveState = (byte)MainMenu.MainMenuStates.ArcadeGame;
            // Custom games go to their own results context instead of the arcade leaderboard.
            if (GameInfo.Singleton.IsCustomGameMode)
            {
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCustomGameResults, 1.0f, Color.Black, false, true);
            }
            else
            {
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextArcadeLeaderboard, 1.0f, Color.Black, false, true);
            }
        }

        private void AcceptGameOverSelection()
        {
            switch (_gameOverMenuSelection.Selection)
            {
            // Retry in story reloads the current stage; in arcade it resets arcade progress and
            // starts from the first stage.
            case (int)GameOverMenuItems.Retry:
                if (GameInfo.Singleton.GameMode == GameMode.Story)
                {
                    StageList.Singleton.SwitchToStage(GameInfo.Singleton.CurrentStageData);
                }
                else if (GameInfo.Singleton.GameMode == GameMode.Arcade)
                {
                    GameInfo.Singleton.ResetArcade();
                    StageData stageData = StageList.Singleton.GetStageDataByName(GameSettings.Singleton.FirstStageName);
                    StageList.Singleton.SwitchToStage(stageData);
                }
                break;
            case (int)GameOverMenuItems.GoToMap:
                // The stage is cleared so the map or main menu starts without a current stage.
                GameInfo.Singleton.CurrentStageData = null;
                if (GameInfo.Singleton.GameMode == GameMode.Story)
                {
                    ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 1.0f, Color.Black, false, true);
                }
                else if (GameInfo.Singleton.GameMode == GameMode.Arcade)
                {
                    ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1.0f, Color.Black, false, true);
                    NetworkManager.Singleton.DelayedDisconnect();
                }
                break;
            case (int)GameOverMenuItems.SelectHero:
                // Hero select keeps CurrentStageData, unlike the map and quit options.
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 1.0f, Color.Black, false, true);
                break;
            case (int)GameOverMenuItems.QuitToMenu:
                GameInfo.Singleton.CurrentStageData = null;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1.0f, Color.Black, false, true);
                NetworkManager.Singleton.DelayedDisconnect();
                break;
            }
        }

        private void AcceptContinueSelection()
        {
            // Continue resets lives on every machine that reaches this point, but only the host
            // switches stage. Abandon ends a custom game with its results and otherwise goes on to
            // post scores.
            if (_continueMenuSelection.Selection == (int)ContinueMenuItems.Continue)
            {
                SetupContinue();
                if (NetworkManager.Singleton.IsHost)
                {
                    StageList.Singleton.SwitchToStage(GameInfo.Singleton.CurrentStageData);
                }
            }
            else
            {
                if (GameInfo.Singleton.IsCustomGameMode)
                {
                    ExitToArcadeResults();
                }
                else
                {
                    _fsm.ChangeState((byte)States.Submitting);
                }
            }
        }

        public override bool Cancel()
        {
            return base.Cancel();
        }

        /// <summary>
        /// Continue state: shows the continue list with focus, plays the continue music once, and
        /// has the host broadcast selection changes.
        /// </summary>
        public void StateContinue(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
            case FSM.StateStep.Constructor:
                _continueGroup.Visible = true;
                _menu.Focus = _continueMenuSelection;
                _playedContinueTrack = false;
                break;
            case FSM.StateStep.Tick:
                // Music starts only if another track is playing. Either way the flag is set, so
                // the check runs once per entry into the state.
                if (AudioManager.Singleton.CurrentMusicName != "MISC_Continue" &&
                    !_playedContinueTrack)
                {
                    AudioManager.Singleton.PlayMusic("MISC_Continue");
                    _playedContinueTrack = true;
                }
                else
                {
                    _playedContinueTrack = true;
                }
                if (!NetworkManager.Singleton.IsHost)
                {
                    _continueMenuSelection.Visible = false;
                    _waitingForPlayersText.Visible = true;
                }
                else
                {
                    _continueMenuSelection.Visible = true;
                    _waitingForPlayersText.Visible = false;
                    if (_continueMenuSelection.HasChanged)
                    {
                        BinaryWriter writer = CreateContextMessage(NetworkMessages.SelectionChange);
                        writer.Write(_fsm.CurrentState);
                        writer.Write((byte)_continueMenuSelection.Selection);
                        NetworkManager.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                _continueGroup.Visible = false;
                break;
            }
        }

        public void StateGameOver(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
            case FSM.StateStep.Constructor:
                // Arms the half-second delay before the game over music, which Tick counts down.
                _delayGameOverSound = 0.5f;
                _buttonDisplay.ActiveButtons = MenuButtons.Accept;
                _gameoverGroup.Visible = true;
                break;
            case FSM.StateStep.Destructor:
                _gameoverGroup.Visible = false;
                break;
            }
        }


        /// <summary>
        /// On entry, posts the arcade score to every leaderboard GameInfo returns and requests a
        /// delayed disconnect, then waits 3 seconds before polling.
        /// </summary>
        public void StateSubmitting(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
            case FSM.StateStep.Constructor:
                _delayGameOverSound = 0.5f;
                _gameoverGroup.Visible = true;
                _submitWindow.Visible = true;
                _leaderboards = GameInfo.Singleton.GetArcadeLeaderboards();

                GameInfo.Singleton.PostArcadeHighScore(_leaderboards);
                NetworkManager.Singleton.DelayedDisconnect();
                _localTimer = 3.0f;
                break;
            case FSM.StateStep.Tick:
                // Polling starts once the timer is below zero; with a fixed 1/60 s step that is
                // after roughly 180 ticks.
                if (_localTimer < 0.0f)
                {
                    bool allFinished = true;

                    var lastResult = LeaderboardBase.PostResult.Success;
                    // A board that is still posting keeps the state waiting. Among finished
                    // boards, the last one in list order with a non-success result decides which
                    // error is shown.
                    foreach (Leaderboard leaderboard in _leaderboards)
                    {
                        if (leaderboard.PostingScore)
                        {
                            allFinished = false;
                        }
                        else if (leaderboard.LastPostResult != LeaderboardBase.PostResult.Success)
                        {
                            lastResult = leaderboard.LastPostResult;
                        }
                    }
                    if (!allFinished)
                    {
                        return;
                    }

                    // If all boards succeeded, or the list was empty, the submitted window stays
                    // visible into GameOver, where Tick uses it to show the touch accept button.
                    if (lastResult == LeaderboardBase.PostResult.Success)
                    {
                        _submitWindow.Visible = false;
                        _submittedWindow.Visible = true;
                        _fsm.ChangeState((byte)States.GameOver);
                    }
                    else
                    {
                        // A login failure gets its own message; every other failure uses the
                        // generic post failure text.
                        if (lastResult == LeaderboardBase.PostResult.FailedLogin)
                            _errorMessage.Text = new LocID("mnuFailedToLogin");
                        else
                            _errorMessage.Text = new LocID("mnuFailedToPostScore");
                        _fsm.ChangeState((byte)States.Error);
                    }
                }
                else
                {
                    _localTimer -= deltaTime;
                }
                break;
            case FSM.StateStep.Destructor:
                // The GameOver and Error constructors set _gameoverGroup visible again.
                _gameoverGroup.Visible = false;
                _submitWindow.Visible = false;
                break;
            }
        }

        /// <summary>
        /// Error state shows the error window over the game over group, and accepting from it
        /// returns to GameOver.
        /// </summary>
        public void StateError(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
            case FSM.StateStep.Constructor:
                _gameoverGroup.Visible = true;
                _errorWindow.Visible = true;
                _buttonDisplay.ActiveButtons = MenuButtons.Accept;
                break;
            case FSM.StateStep.Destructor:
                _errorWindow.Visible = false;
                _gameoverGroup.Visible = false;
                break;
            }
        }
    }
}
