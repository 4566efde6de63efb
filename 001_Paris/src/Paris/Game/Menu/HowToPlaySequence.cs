/*
 * A scripted tutorial segment placed in a scene. On its first ticked frame it spawns, or takes
 * over, up to two players driven by HowToPlayPlayerController and switches on an enemy group. It
 * then plays Events one at a time, while DisplayInputs separately time button-prompt flashes on
 * the owning HowToPlay. When the events run out, each on-screen player whose character matches
 * NextSequence hops over to it, the other players leave, and live enemies jump away. Once no enemy
 * is active, HandleCleanup removes what is left and deactivates the sequence. The links and reuse
 * fields are set from outside before ticking, and Reset clears them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Effects;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Actor;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.System;
using Paris.System.Input;

namespace Paris.Game.Menu
{
    [ParisSerializable]
    public class HowToPlaySequence : GameObject2d
    {
        /// <summary>
        /// Spawned at this object's own Position unless ReusedPlayer is supplied. Its ID is also
        /// compared with the neighbouring sequences' characters to decide player handover and the
        /// resume delay.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public CharacterID PlayerCharacter { get; set; } = new CharacterID("Leo");

        /// <summary>
        /// An empty ID makes the sequence single-player: AddPlayers then sets up no second player,
        /// and RenderEditor draws no marker.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public CharacterID SecondPlayerCharacter { get; set; } = new CharacterID("");
        
        /// <summary>
        /// Used both as the spawn point for the second player and as the hop target when a previous
        /// sequence hands a player over into the second slot.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public Vector3 SecondPlayerSpawnPosition { get; set; } = Vector3.Zero;
        
        /// <summary>
        /// Outside the editor, Reset deactivates this group's members; StartWave resets and
        /// activates them and records them in _waveContent.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public GroupID EnemyGroup { get; set; } = new();
        
        /// <summary>
        /// Written to each EnemySpawn member after its Reset in StartWave, so it overrides whatever
        /// HP the reset restored.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int EnemyHP { get; set; } = 1;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool EnemyCanMove { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool EnemyCanAttack { get; set; } = false;
        
        /// <summary>
        /// Played strictly in order by UpdateEvent. An event's PlayerIndex of 0 or 1 picks whose
        /// controller it drives; any other index makes the event finish at once without acting.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public List<HowToPlayEvent> Events { get; set; } = [];
        
        /// <summary>
        /// Advanced by UpdateDiplayInput on its own clock, independent of Events, and stopped early
        /// once Skipped is set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public List<HowToPlayDisplayInput> DisplayInputs { get; set; } = [];
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int PowerLevelRequirement { get; set; } = 0;
        
        /// <summary>
        /// The panels appear one tick after the sequence starts. The HUD check in Tick runs before
        /// the first-tick setup, which itself hides the panels.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool ShowPlayerHUD { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool ConsumesNinjaPower { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool ReplenishesNinjaPower { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool RequiresFullNinjaPower { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int ConsumedHP { get; set; } = 0;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int RestoredHPToOtherPlayer { get; set; } = 0;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public LocID ControlsText { get; set; } = new();
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public LocID ExtraNoteText { get; set; } = new();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public float NoteTextDelay { get; set; } = 0.5f;
        
        /// <summary>
        /// Applied as the inverse of HowToPlayInvincibility only once the entry hop is over.
        /// SetupPlayer and HandleExit force invincibility on, so the player can be hurt only
        /// between entry and exit.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerCanBeHurt { get; set; } = false;
        
        /// <summary>
        /// This and the next two flags are copied onto the first player only, at the moment entry
        /// completes in Tick.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerHurtEscapeRoll { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerHurtWakeUpRoll { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerHurtQuickStand { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Description("Set to non-zero to prevent KO / health loss beyond the given HP value, 0 to allow all loss + KO.")]
        public int PlayerMinHP { get; set; } = 1;
        
        /// <summary>
        /// When true, SetupPlayer overrides the MaxHP fill with PlayerStartingHPValue for the first
        /// player and PlayerSecondStartingHPValue for the second. The NP settings below follow the
        /// same pattern for NPStacks.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerStartingHPEnabled { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int PlayerStartingHPValue { get; set; } = 8;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int PlayerSecondStartingHPValue { get; set; } = 8;
        
        /// <summary>
        /// Starting value only; a PlayerAttackAlwaysHitEnable event can switch it on for the first
        /// player mid-sequence.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerAlwaysHit { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerStartingNPEnabled { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int PlayerStartingNPValue { get; set; } = 3;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public int PlayerSecondStartingNPValue { get; set; } = 3;
        
        /// <summary>
        /// Passed both to the HUD character panels and to the first player when entry completes.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool PlayerRadicalMode { get; set; } = false;
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool HideInArcadeMode { get; set; } = false;
        
        /// <summary>
        /// Every group member activated by StartWave. Magnetize, exit, interrupt and the active
        /// check filter it for EnemySpawn, while cleanup deactivates all of it. Only Reset clears
        /// it.
        /// </summary>
        private List<GameObject2d> _waveContent = [];
        /// <summary>
        /// Scratch list that lets PostReset run on the members only after every member has been
        /// reset, activated and configured.
        /// </summary>
        private List<GameObject2d> _gameObjectsToPostReset = [];
        /// <summary>
        /// Reusable buffer that GetDefaultButtonsForAction fills before a button combo is flashed,
        /// so no list is allocated per press.
        /// </summary>
        private List<int> _tempButtonList = [];
        
        /// <summary>
        /// Set at the end of the first-tick setup in Tick; until then players and the wave do not
        /// exist.
        /// </summary>
        private bool _startedSequence;
        private bool _showingHUD;
        private Player _player;
        private Player _secondPlayer;
        private int _eventIndex;
        /// <summary>
        /// Grows in Tick and is zeroed only by NextEvent. The first event's time is therefore
        /// counted from sequence start, including any _sequenceDelay, while frozen frames are never
        /// counted.
        /// </summary>
        private float _eventTimer;
        private bool _eventStarted = false;
        /// <summary>
        /// Nonzero only when the sequence resumes after an interruption. UpdateEvent burns it down
        /// before touching any event.
        /// </summary>
        private float _sequenceDelay = 0f;
        /// <summary>
        /// These three flags track the entry hop and exit. Entry is requested in AddPlayers and
        /// completed in Tick once no player is hopping; exit is set by HandleExit so it runs once.
        /// </summary>
        private bool _playerEnterRequested;
        private bool _playerEnterCompleted;
        private bool _playerExitRequested;
        /// <summary>
        /// Cursor and timers for the current DisplayInputs entry, all reset together when that
        /// entry's hold ends.
        /// </summary>
        private int _displayInputIndex;
        private bool _displayInputStarted;
        private float _displayInputDelayTimer;
        private float _displayInputHoldTimer;
        private bool _displayInputDidHurtReaction;
        /// <summary>
        /// Links set from outside. HandleExit writes into NextSequence's reuse properties, and
        /// AddPlayers compares against PreviousSequence's characters.
        /// </summary>
        public HowToPlaySequence PreviousSequence { get; set; }
        public HowToPlaySequence NextSequence { get; set; }
        /// <summary>
        /// Players owned by a previous sequence. When set, AddPlayers neither spawns nor plays the
        /// entry, and Reset does not despawn the first player.
        /// </summary>
        public Player ReusedPlayer { get; set; }
        public Player ReusedSecondPlayer { get; set; }
        public HowToPlay HowToPlay { get; set; }
        /// <summary>
        /// Set by InterruptSequence. It stops event processing and the normal exit, and makes
        /// HandleCleanup remove the players unconditionally.
        /// </summary>
        public bool Interrupted { get; set; }
        public bool Skipped { get; set; }
        /// <summary>
        /// Raised for the owner to act on; this class only sets and clears them.
        /// </summary>
        public bool FlipBackRequested { get; set; }
        public bool FlipNextRequested { get; set; }
        public bool StartedFromInterruption { get; set; }
        /// <summary>
        /// Both gate the button flips and the touch flips alike.
        /// </summary>
        public bool CanFlipBack { get; set; }
        public bool CanFlipForward { get; set; } = true;
        
        public override void Init()
        {
            base.Init();
        }

        public override void Uninit()
        {
            base.Uninit();
        }
        
        /// <summary>
        /// Reset clears all per-run state. A player is despawned only when this sequence spawned it
        /// itself: a reused first player is left alone. This check must come before ReusedPlayer is
        /// cleared below.
        /// </summary>
        public override void Reset()
        {
            if (_player != null && ReusedPlayer == null)
            {
                RemovePlayers();
            }
            base.Reset();
            PreviousSequence = null;
            NextSequence = null;
            ReusedPlayer = null;
            ReusedSecondPlayer = null;
            HowToPlay = null;
            Interrupted =
                Skipped =
                    FlipBackRequested =
                        FlipNextRequested =
                            StartedFromInterruption = false;
            _player = null;
            _eventIndex = 0;
            _eventTimer = 0;
            _eventStarted = false;
            _sequenceDelay = 0;
            _startedSequence = 
                _showingHUD = 
                    _playerEnterRequested =
                        _playerEnterCompleted =
                            _playerExitRequested = false;
            _displayInputIndex = 0;
            _displayInputStarted = false;
            _displayInputDelayTimer = 0;
            _displayInputHoldTimer = 0;
            _displayInputDidHurtReaction = false;
            // Outside the editor the enemy group is hidden and marked not to start active, so
            // enemies stay out of play until StartWave. In editor mode the members keep their
            // current state.
            if (!ContextManager.Singleton.EditorMode)
            {
                ResetWave();
            }
            _waveContent.Clear();
            _gameObjectsToPostReset.Clear();
        }

        /// <summary>
        /// SpawnPlayer creates a player on the sequence's controller type. The controller type must
        /// be switched before AddPlayer, because the player added picks up
        /// HowToPlayPlayerController. It is restored to GamePlayerController right after, and
        /// SpawnerEnabled is likewise forced on only for this spawn. The spawned actor is found
        /// again through its player info.
        /// </summary>
        private Player SpawnPlayer(CharacterID characterID, Vector3 position)
        {
            PlayerManager.LocalControllerType = typeof(HowToPlayPlayerController);
            var playerInfo = (GamePlayerInfo)PlayerManager.Singleton.AddPlayer(ParisInputType.Debug, 0, false);
            playerInfo.SelectedCharacter = (byte)characterID.GetCharacterIndex();
            playerInfo.SelectedPalette = 1;
            var prevSpawnerSetting = Scene2d.Active.SpawnerEnabled;
            Scene2d.Active.SpawnerEnabled = true;
            Scene2d.Active.SpawnPlayer(playerInfo, false, position);
            Scene2d.Active.SpawnerEnabled = prevSpawnerSetting;
            PlayerManager.LocalControllerType = typeof(GamePlayerController);
            var player = (Player)Scene2d.Active.GetPlayer(playerInfo);
            return player;
        }

        /// <summary>
        /// SetupPlayer binds the scripted controller to the player, fills HP to MaxHP and then
        /// applies any starting HP or NP override. It starts the player invincible until Tick
        /// finishes entry. howToPlayerIndex matches the PlayerIndex used by Events.
        /// </summary>
        private void SetupPlayer(Player player, int howToPlayerIndex, bool horizontalFlipped, int? startingHP, int? startingNP)
        {
            var controller = (HowToPlayPlayerController)player.PInfo.Controller;
            controller.Owner = player;
            controller.HowToPlayerIndex = howToPlayerIndex;
            player.GamePInfo.StartGame();
            player.MinHP = PlayerMinHP;
            player.HP = player.MaxHP;
            player.HowToPlayActive = true;
            player.HowToPlayAlwaysHit = PlayerAlwaysHit;
            player.HowToPlayAllowBackAttacks = false;
            player.HowToPlayDisallowGrabbingEnemies = false;
            player.HowToPlayInvincibility = true;
            player.HorizontalFlipped = horizontalFlipped;
            if (startingHP.HasValue)
            {
                player.HP = startingHP.Value;
            }
            if (startingNP.HasValue)
            {
                player.GamePInfo.NPStacks = startingNP.Value;
            }
        }
        
        /// <summary>
        /// AddPlayers takes over handed-over players or spawns fresh ones, then runs SetupPlayer on
        /// both kinds, so HP and NP are reapplied even to a reused player. The first player is
        /// always made to face unflipped and the second flipped.
        /// </summary>
        private void AddPlayers()
        {
            if (ReusedPlayer != null)
            {
                _player = ReusedPlayer;
                _player.HorizontalFlipped = false;
            }
            else
            {
                _player = SpawnPlayer(PlayerCharacter, Position);
            }
            if (_player != null)
            {
                SetupPlayer(_player, 0, false, PlayerStartingHPEnabled ? PlayerStartingHPValue : null, PlayerStartingNPEnabled ? PlayerStartingNPValue : null);
            }
            if (!SecondPlayerCharacter.IsEmpty)
            {
                if (ReusedSecondPlayer != null)
                {
                    _secondPlayer = ReusedSecondPlayer;
                }
                else
                {
                    _secondPlayer = SpawnPlayer(SecondPlayerCharacter, SecondPlayerSpawnPosition);
                }
                if (_secondPlayer != null)
                {
                    SetupPlayer(_secondPlayer, 1, true, PlayerStartingHPEnabled ? PlayerSecondStartingHPValue : null, PlayerStartingNPEnabled ? PlayerSecondStartingNPValue : null);
                }
            }
            _playerEnterRequested = true;
            // When resuming after an interruption the entry animation is skipped and a short delay
            // is used instead.
            if (StartedFromInterruption)
            {
                // For example, if the previous sequence had only a first character and this one
                // adds a second, the second IDs differ and the delay is 1 second; with identical
                // characters it is 0.25 seconds.
                if (PreviousSequence != null && (PreviousSequence.PlayerCharacter.ID != PlayerCharacter.ID || PreviousSequence.SecondPlayerCharacter.ID != SecondPlayerCharacter.ID))
                {
                    _sequenceDelay = 1;
                }
                else
                {
                    _sequenceDelay = 0.25f;
                }
                StartedFromInterruption = false;
                return;
            }
            // Reused players already arrive by hop from the previous sequence, so only freshly
            // spawned players play the entry.
            if (ReusedPlayer == null)
            {
                _player.EnterHowToPlay();
            }
            if (ReusedSecondPlayer == null && _secondPlayer != null)
            {
                _secondPlayer.EnterHowToPlay();
            }
        }

        /// <summary>
        /// DespawnPlayer clears the character selection before the player is removed from both the
        /// scene and PlayerManager. The PlayerManager removal uses the ID from GamePInfo.
        /// </summary>
        private void DespawnPlayer(Player player)
        {
            var playerInfo = player.GamePInfo;
            if (playerInfo != null)
            {
                playerInfo.SelectedCharacter = GamePlayerInfo.INVALID_CHARACTER;
                playerInfo.SelectedPalette = 1;
            }
            player.ForceIdle();
            Scene2d.Active.RemovePlayer(playerInfo);
            PlayerManager.Singleton.RemovePlayer((int)playerInfo.PlayerID);
            
        }

        /// <summary>
        /// RemovePlayers expects _player to be set; the second player is optional. Both fields end
        /// null.
        /// </summary>
        private void RemovePlayers()
        {
            DespawnPlayer(_player);
            _player = null;
            if (_secondPlayer != null)
            {
                DespawnPlayer(_secondPlayer);
                _secondPlayer = null;
            }
        }

        /// <summary>
        /// Group member keys are looked up as scene object IDs; IDs with no object in the scene are
        /// skipped.
        /// </summary>
        private void ResetWave()
        {
            var scene = Scene2d.Active;
            var group = EnemyGroup.GetGroup();
            if (group != null)
            {
                foreach (var member in group.Members)
                {
                    var objData = scene.GetGameObjectDataByID(member.Key);
                    if (objData != null)
                    {
                        var gameObject = objData.GameObject;
                        gameObject.Active = false;
                        gameObject.StartActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each member is Reset before the enemy overrides are written, so the reset cannot undo
        /// them. Attack cooldowns are zeroed so enemies may act immediately. PostReset then runs in
        /// a second pass, after every member has been configured.
        /// </summary>
        private void StartWave()
        {
            var group = EnemyGroup.GetGroup();
            if (group != null)
            {
                var scene = Scene2d.Active;
                _gameObjectsToPostReset.Clear();
                foreach (var member in group.Members)
                {
                    var objData = scene.GetGameObjectDataByID(member.Key);
                    if (objData != null)
                    {
                        var gameObject = objData.GameObject;
                        gameObject.Reset();
                        gameObject.Active = true;
                        if (gameObject is EnemySpawn enemy)
                        {
                            enemy.AttackCooldownInitialOverride = 0;
                            enemy.AttackCooldownOverride = 0;
                            enemy.HowToPlayActive = true;
                            enemy.HowToPlayCanAttack = EnemyCanAttack;
                            enemy.HowToPlayCanMove = EnemyCanMove;
                            enemy.HP = EnemyHP;
                        }
                            
                        _waveContent.Add(gameObject);
                        _gameObjectsToPostReset.Add(gameObject);
                    }
                }

                foreach (var gameObject in _gameObjectsToPostReset)
                {
                    gameObject.PostReset();
                }
                _gameObjectsToPostReset.Clear();
            }
        }
        
        /// <summary>
        /// Moves to the next event with a fresh timer and marks it not yet started, so its setup
        /// branch runs on the next UpdateEvent.
        /// </summary>
        private void NextEvent()
        {
            _eventIndex++;
            _eventTimer = 0;
            _eventStarted = false;
        }

        /// <summary>
        /// UpdateEvent runs one event per call. A finished event advances, and the method calls
        /// itself with zero time so the next event is prepared the same frame. This lets chained
        /// instant events (Magnetize, AlwaysHit) all complete in one frame. A zero delta never
        /// consumes _sequenceDelay.
        /// </summary>
        private void UpdateEvent(float deltaTime)
        {
            if (_sequenceDelay > 0)
            {
                _sequenceDelay -= deltaTime;
                return;
            }
            
            if (_eventIndex >= Events.Count)
            {
                return;
            }
            
            var seqEvent = Events[_eventIndex];
            var shouldFinish = false;

            HowToPlayPlayerController playerController = null;
            switch (seqEvent.PlayerIndex)
            {
                case 0:
                    playerController = (HowToPlayPlayerController)_player.PInfo.Controller;
                    break;
                case 1:
                    playerController = (HowToPlayPlayerController)_secondPlayer.PInfo.Controller;
                    break;
                default:
                    shouldFinish = true;
                    break;
            }

            if (!shouldFinish)
            {
                switch (seqEvent.Type)
                {
                    // Input events hand the action, delay and hold time to the controller once,
                    // then wait for the controller to report Finished.
                    case HowToPlayEvent.EventType.PlayerInput:
                        if (!_eventStarted)
                        {
                            playerController.PrepareInput(seqEvent.PlayerInputAction, seqEvent.PlayerInputDelay, seqEvent.PlayerInputHoldDuration);
                            _eventStarted = true;
                        }
                        else if (playerController.Finished)
                        {
                            shouldFinish = true;
                        }
                        break;
                    // "P1" and "P2" target the sequence's own players; any other name is looked up
                    // as a scene object. The target may be null if no object matches.
                    case HowToPlayEvent.EventType.PlayerMovement:
                        if (!_eventStarted)
                        {
                            GameObject2d target = null;
                            switch (seqEvent.PlayerMovementTargetName)
                            {
                                case "P1":
                                    target = _player;
                                    break;
                                case "P2":
                                    target = _secondPlayer;
                                    break;
                                default:
                                    target = Scene2d.Active.GetGameObject2dByName(seqEvent.PlayerMovementTargetName);
                                    break;
                            }
                            playerController.PrepareMovement(target, seqEvent.PlayerMovementDelay, seqEvent.PlayerMovementStoppingDistance);
                            _eventStarted = true;
                        }
                        else if (_player.IsInStateGrab && seqEvent.PlayerMovementStopOnGrab || playerController.Finished)
                        {
                            shouldFinish = true;
                        }
                        break;
                    // A dramatic pause freezes the scene. Tick returns early during a freeze
                    // before adding to _eventTimer, so the pause does not count toward
                    // WaitDuration.
                    case HowToPlayEvent.EventType.Wait:
                        if (!_eventStarted)
                        {
                            if (seqEvent.WaitDramaticPauseDuration > 0)
                            {
                                Scene2d.Active.FreezeFrameDuration = seqEvent.WaitDramaticPauseDuration;
                            }
                            _eventStarted = true;
                        }
                        else if (seqEvent.WaitUntilHurt && _player.HowToPlayHasBeenHurt || _eventTimer >= seqEvent.WaitDuration)
                        {
                            shouldFinish = true;
                        }
                        break;
                    // Instant event: lets the first player attack enemies from behind and stops it
                    // grabbing them. Every EnemySpawn that is neither KO'd nor dead stops
                    // attacking and is magnetized.
                    case HowToPlayEvent.EventType.MagnetizeEnemies:
                        _player.HowToPlayAllowBackAttacks = true;
                        _player.HowToPlayDisallowGrabbingEnemies = true;
                        foreach (var member in _waveContent)
                        {
                            if (member is EnemySpawn enemy && enemy.IsInStateKO == false && enemy.IsDead == false)
                            {
                                enemy.HowToPlayCanAttack = false;
                                enemy.MagnetizeForHowToPlay();
                            }
                        }
                        shouldFinish = true;
                        break;
                    case HowToPlayEvent.EventType.PlayerAttackAlwaysHitEnable:
                        _player.HowToPlayAlwaysHit = true;
                        shouldFinish = true;
                        break;
                }
            }
            // The controller that ran the finished event is cleared, then ticked with zero time
            // after the next event was prepared. If the next event uses the same controller, its
            // new input takes effect this frame.
            if (shouldFinish)
            {
                playerController?.ClearInput();
                NextEvent();
                UpdateEvent(0);
                playerController?.Tick(0);
            }
        }

        /// <summary>
        /// Plays DisplayInputs one entry at a time. An entry may first wait for the first player to
        /// be hurt; a hurt that asks for a pause freezes the scene for 1 second, once per entry.
        /// After Delay, up to four action indices flash (a negative index means none) for
        /// HoldDuration, and then the next entry begins. This runs before Tick's freeze-frame
        /// check, so its timers keep advancing during freezes.
        /// </summary>
        private void UpdateDiplayInput(float deltaTime)
        {
            if (_displayInputIndex < DisplayInputs.Count && !Skipped)
            {
                var displayInput = DisplayInputs[_displayInputIndex];
                if (displayInput.WaitUntilHurt && !_displayInputDidHurtReaction)
                {
                    if (_player.HowToPlayHasBeenHurt && _player.HowToPlayHurtShouldPause)
                    {
                        _player.HowToPlayHurtDidPause = true;
                        Scene2d.Active.FreezeFrameDuration = 1;
                        _displayInputDidHurtReaction = true;
                    }
                    return;
                }
                _displayInputDelayTimer += deltaTime;
                if (_displayInputDelayTimer >= displayInput.Delay)
                {
                    if (!_displayInputStarted)
                    {
                        _displayInputStarted = true;
                        if (displayInput.DisplayedActionIndex >= 0)
                        {
                            HowToPlay.AddActionFlash(displayInput.DisplayedActionIndex, displayInput.HoldDuration);
                        }
                        if (displayInput.DisplayedActionIndex2 >= 0)
                        {
                            HowToPlay.AddActionFlash(displayInput.DisplayedActionIndex2, displayInput.HoldDuration);
                        }
                        if (displayInput.DisplayedActionIndex3 >= 0)
                        {
                            HowToPlay.AddActionFlash(displayInput.DisplayedActionIndex3, displayInput.HoldDuration);
                        }
                        if (displayInput.DisplayedActionIndex4 >= 0)
                        {
                            HowToPlay.AddActionFlash(displayInput.DisplayedActionIndex4, displayInput.HoldDuration);
                        }
                    }
                    // For example, with Delay 0.5 and HoldDuration 1.0, the flashes appear about
                    // 0.5 s after the entry begins and are removed about 1.0 s later. The hold
                    // timer starts on the frame the delay is reached.
                    _displayInputHoldTimer += deltaTime;
                    if (_displayInputHoldTimer >= displayInput.HoldDuration)
                    {
                        if (displayInput.DisplayedActionIndex >= 0)
                        {
                            HowToPlay.RemoveActionFlashes(displayInput.DisplayedActionIndex);
                        }
                        if (displayInput.DisplayedActionIndex2 >= 0)
                        {
                            HowToPlay.RemoveActionFlashes(displayInput.DisplayedActionIndex2);
                        }
                        if (displayInput.DisplayedActionIndex3 >= 0)
                        {
                            HowToPlay.RemoveActionFlashes(displayInput.DisplayedActionIndex3);
                        }
                        if (displayInput.DisplayedActionIndex4 >= 0)
                        {
                            HowToPlay.RemoveActionFlashes(displayInput.DisplayedActionIndex4);
                        }

                        _displayInputIndex++;
                        _displayInputStarted = false;
                        _displayInputDelayTimer = 0;
                        _displayInputHoldTimer = 0;
                        _displayInputDidHurtReaction = false;
                    }
                }
            }
        }

        /// <summary>
        /// Touch equivalents of the LB/RB flips, with the same gating but no button flash.
        /// </summary>
        public void TryFlipNextTouch()
        {
            if (Interrupted || !CanFlipForward)
            {
                return;
            }
            InterruptSequence();
            FlipNextRequested = true;
        }

        public void TryFlipBackTouch()
        {
            if (Interrupted || !CanFlipBack)
            {
                return;
            }
            InterruptSequence();
            FlipBackRequested = true;
        }

        /// <summary>
        /// Tick does nothing without an owning HowToPlay or while networked. Each frame runs in
        /// this order: HUD, base tick, first-tick setup, wait for entry hops, display inputs,
        /// freeze gate, flip input, events, exit, cleanup. Because of this order, display prompts
        /// still run during freeze frames, but events and flips do not.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (HowToPlay == null || NetworkManagerBase.Singleton.IsConnected)
            {
                return;
            }

            if (_startedSequence && ShowPlayerHUD && !_showingHUD)
            {
                HowToPlay.ShowCharacterPanels(_player?.GamePInfo, _secondPlayer?.GamePInfo, PlayerRadicalMode);
                _showingHUD = true;
            }
            
            base.Tick(deltaTime);

            if (!_startedSequence)
            {
                AddPlayers();
                HowToPlay.HideCharacterPanels();
                StartWave();
                _startedSequence = true;
            }

            // If spawning failed there is no player to drive, and the sequence stays idle.
            if (_player == null || _player.PInfo == null)
            {
                return;
            }

            // Settings are applied only after every entry hop, including hops from a previous
            // sequence, has landed. Until then nothing else is ticked.
            if (_playerEnterRequested && !_playerEnterCompleted)
            {
                if (_player.HowToPlayHoppingToTarget || _secondPlayer != null && _secondPlayer.HowToPlayHoppingToTarget)
                {
                    return;
                }

                _player.HowToPlayInvincibility = !PlayerCanBeHurt;
                _player.HowToPlayHasBeenHurt = false;
                _player.HowToPlayHurtReactionDelayTimer = 0;
                _player.HowToPlayHurtShouldPause = false;
                _player.HowToPlayHurtDidPause = false;
                _player.HowToPlayEscapeRollOnHit = PlayerHurtEscapeRoll;
                _player.HowToPlayWakeUpRollOnHit = PlayerHurtWakeUpRoll;
                _player.HowToPlayQuickStandOnHit = PlayerHurtQuickStand;
                _player.HowToPlayRadicalMode = PlayerRadicalMode;
                _playerEnterCompleted = true;
            }

            UpdateDiplayInput(deltaTime);

            if (Scene2d.Active.FreezeFrameDuration > 0)
            {
                return;
            }

            // Flip input is read from the first entry in PlayerManager.
            if (PlayerManager.Singleton.Players.Count > 0)
            {
                var controller = PlayerManager.Singleton.Players[0].Controller;
                if (controller != null)
                {
                    CheckSkip(controller, deltaTime);
                    CheckFlipBack(controller);
                    CheckFlipNext(controller);
                }
            }

            _eventTimer += deltaTime;

            // The return means HandleExit runs on the tick after the last event finishes, never on
            // the same one.
            if (_eventIndex < Events.Count && !Interrupted)
            {
                UpdateEvent(deltaTime);
                return;
            }
            else
            {
                if (!_playerExitRequested && !Interrupted)
                {
                    HandleExit();
                }
            }

            // Cleanup needs either an interruption or a finished exit hop (or an inactive player),
            // and then waits until every wave enemy has gone inactive, for example after jumping
            // away.
            if (_playerExitRequested && (!_player.HowToPlayHoppingToTarget || !_player.Active) || Interrupted)
            {
                if (!IsAnyEnemyActive())
                {
                    HandleCleanup();
                }
            }
        }

        /// <summary>
        /// HandleExit hands players over to NextSequence. Each active, on-screen player whose
        /// character matches the next sequence's first slot, or failing that its second slot, hops
        /// to that slot's position and becomes its reused player. For example, if this sequence's
        /// second character equals the next one's first, the second player hops to
        /// NextSequence.Position. Unmatched players leave visibly if on screen and are simply
        /// deactivated if not. Living enemies jump away.
        /// </summary>
        private void HandleExit()
        {
            _player.HowToPlayInvincibility = true;

            var usedPlayer1 = false;
            var usedPlayer2 = false;
            if (NextSequence != null)
            {
                if (_player != null && _player.Active && _player.IsVisibleOnScreen)
                {
                    if (PlayerCharacter.ID == NextSequence.PlayerCharacter.ID)
                    {
                        PreparePlayerForReuse(_player, NextSequence.Position);
                        NextSequence.ReusedPlayer = _player;
                        usedPlayer1 = true;
                    }
                    else if (PlayerCharacter.ID == NextSequence.SecondPlayerCharacter.ID)
                    {
                        PreparePlayerForReuse(_player, NextSequence.SecondPlayerSpawnPosition);
                        NextSequence.ReusedSecondPlayer = _player;
                        usedPlayer1 = true;
                    }
                }

                if (_secondPlayer != null && _secondPlayer.Active && _secondPlayer.IsVisibleOnScreen)
                {
                    if (SecondPlayerCharacter.ID == NextSequence.PlayerCharacter.ID)
                    {
                        PreparePlayerForReuse(_secondPlayer, NextSequence.Position);
                        NextSequence.ReusedPlayer = _secondPlayer;
                        usedPlayer2 = true;
                    }
                    else if (SecondPlayerCharacter.ID == NextSequence.SecondPlayerCharacter.ID)
                    {
                        PreparePlayerForReuse(_secondPlayer, NextSequence.SecondPlayerSpawnPosition);
                        NextSequence.ReusedSecondPlayer = _secondPlayer;
                        usedPlayer2 = true;
                    }
                }
            }
            
            if (!usedPlayer1 && _player != null && _player.Active)
            {
                if (_player.IsVisibleOnScreen)
                {
                    _player.ExitHowToPlay();
                }
                else
                {
                    _player.Active = false;
                }
            }

            if (!usedPlayer2 && _secondPlayer != null && _secondPlayer.Active)
            {
                if (_secondPlayer.IsVisibleOnScreen)
                {
                    _secondPlayer.ExitHowToPlay();
                }
                else
                {
                    _secondPlayer.Active = false;
                }
            }

            foreach (var member in _waveContent)
            {
                if (member is EnemySpawn enemy && enemy.IsInStateKO == false && enemy.IsDead == false)
                {
                    enemy.Despawn(EnemySpawn.DespawnStrategy.JumpAway);
                }
            }

            _playerExitRequested = true;
        }

        private void CheckSkip(MenuController controller, float deltaTime)
        {
            if (Interrupted)
            {
                return;
            }
        }

        /// <summary>
        /// On a fresh LB press this flashes a button combo for 0.08 seconds on that controller,
        /// interrupts, and raises FlipBackRequested. CheckFlipNext mirrors this for RB.
        /// </summary>
        private void CheckFlipBack(MenuController controller)
        {
            if (Interrupted || !CanFlipBack)
            {
                return;
            }
            if (controller.IsJustTriggered(controller.MenuActionLB))
            {
                BaseController.GetDefaultButtonsForAction(controller ?? MenuController.DefaultController, controller.MenuActionRB, out var lastButton, _tempButtonList);
                Renderer.Singleton.ButtonRender.FlashButtonCombo(controller.GetControllerIndex(), controller.GetButtonType(), _tempButtonList, 0.08f);
                InterruptSequence();
                FlipBackRequested = true;
            }
        }

        private void CheckFlipNext(MenuController controller)
        {
            if (Interrupted || !CanFlipForward)
            {
                return;
            }
            if (controller.IsJustTriggered(controller.MenuActionRB))
            {
                BaseController.GetDefaultButtonsForAction(controller ?? MenuController.DefaultController, controller.MenuActionLB, out var lastButton, _tempButtonList);
                Renderer.Singleton.ButtonRender.FlashButtonCombo(controller.GetControllerIndex(), controller.GetButtonType(), _tempButtonList, 0.08f);
                InterruptSequence();
                FlipNextRequested = true;
            }
        }

        /// <summary>
        /// Enemies are deactivated at once rather than sent away. IsAnyEnemyActive is then false,
        /// and cleanup can run on the next unfrozen tick.
        /// </summary>
        public void InterruptSequence()
        {
            Interrupted = true;
            HowToPlay.ClearActionFlashes();
            foreach (var member in _waveContent)
            {
                if (member is EnemySpawn enemy)
                {
                    enemy.Active = false;
                }
            }
        }

        /// <summary>
        /// The player turns to face the direction of travel only when the X positions differ.
        /// Normally the hop lasts 0.5 s with the stop target 300 units lower in Z. Within 16 units
        /// in the plane, the stop target is the target itself and the hop takes 0.25 s. For
        /// example, going from X 100 to X 110 at equal depth is a distance of 10, so it is a short
        /// hop facing unflipped.
        /// </summary>
        private void PreparePlayerForReuse(Player player, Vector3 nextPosition)
        {
            var currentPosition = player.Position;
            var hopTargetPosition = nextPosition;
            var hopStopTargetPosition = hopTargetPosition.WithZ(hopTargetPosition.Z - 300.0f);
            var hopDuration = 0.5f;
            if (currentPosition.X != hopTargetPosition.X)
            {
                player.HorizontalFlipped = hopTargetPosition.X < currentPosition.X;
            }
            if (Vector2.Distance(currentPosition.ToVector2(), hopTargetPosition.ToVector2()) < 16)
            {
                hopStopTargetPosition = hopTargetPosition;
                hopDuration = 0.25f;
            }
            player.StartHowToPlayHop(currentPosition, hopTargetPosition, hopStopTargetPosition, hopDuration, true);
        }

        /// <summary>
        /// Keeps scanning after the first hit; the result is true if any EnemySpawn in the wave is
        /// active.
        /// </summary>
        private bool IsAnyEnemyActive()
        {
            var anyEnemyActive = false;
            foreach (var member in _waveContent)
            {
                if (member is EnemySpawn enemy && enemy.Active)
                {
                    anyEnemyActive = true;
                }
            }

            return anyEnemyActive;
        }

        /// <summary>
        /// HandleCleanup removes the players unless NextSequence has taken over a player for its
        /// first slot; an interruption always removes them. &amp;&amp; binds tighter than ||, so
        /// this works as written. Projectiles, breakables and hazards anywhere in the scene are
        /// deactivated, while FX and ParticleFX are deactivated only after an interruption. The
        /// sequence then deactivates itself.
        /// </summary>
        public void HandleCleanup()
        {
            if ((_player != null && (NextSequence == null || NextSequence.ReusedPlayer == null)) || Interrupted)
            {
                RemovePlayers();
            }
            foreach (var member in _waveContent)
            {
                member.Active = false;
            }

            foreach (var gameObjectData in Scene2d.Active.GameObject2dList)
            {
                var gameObject = gameObjectData.GameObject;
                if (gameObject is FX && Interrupted || gameObject is Projectile || gameObject is Breakable || gameObject is Hazard || gameObject is ParticleFX && Interrupted)
                {
                    gameObject.Active = false;
                }
            }
            Active = false;
        }

        public override string GetEditorTexture()
        {
           return @"Editor\Objects\Zone";
        }

        public override void Render()
        {
            base.Render();
        }
        
        /// <summary>
        /// When selected, and a second character is set, marks its spawn point with a magenta dot
        /// and its ID label, offset two units along negative Y.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();
            if (Selected && SecondPlayerCharacter.IsEmpty == false)
            {
                Renderer.Singleton.DrawDot(SecondPlayerSpawnPosition.To2D(), Color.Magenta, 0f);
                Renderer.Singleton.DrawText(0, SecondPlayerSpawnPosition.To2D() - (2 * Vector2.UnitY), SecondPlayerCharacter.ID, Color.Magenta, Color.Black);
            }
        }
    }
}
