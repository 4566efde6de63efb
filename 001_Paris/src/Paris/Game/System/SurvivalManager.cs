/*
 * Runs survival mode as a finite-state machine keyed by SurvivalStates values cast to byte. Init
 * registers every state handler, enters Inactive, loads the current dimension and pre-fills object
 * pools. After that, Tick advances the machine each frame and Render draws it. ProcessMessage
 * turns game and network messages into state changes or updates to the shared SurvivalInfo: wave
 * start and clear, portal opening, voting and winners, pizza, perk and mutation rewards, crystal
 * meter results and game over. WriteNetworkGameSync and ReadNetworkGameSync carry a running
 * session to a joining peer. The read side parks the host's state, timer, winning portal and
 * background group in "AfterLoading" fields, and the ContextLoaded message then routes to
 * OnDimensionLoaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Scene;
using Paris.Game.Triggers;
using System.Linq;
using System.IO;
using Paris.Game.Actor;
using Paris.System.FSM;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Messaging;
using CalteRia.Menu.Control;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.HUD;

namespace Paris.Game.System
{
    public partial class SurvivalManager : ParisObject
    {
        /// <summary>
        /// State machine behind the IsIn* properties. Each state is addressed by its SurvivalStates
        /// value cast to byte, and that byte is also what gets written into the network game sync.
        /// </summary>
        private FSM _fsm = new FSM();
        /// <summary>
        /// While true, Tick returns at once, so neither the state machine nor the host-promotion
        /// check runs.
        /// </summary>
        private bool waitForReturnToMenu = false;
        /// <summary>
        /// One-shot request. Init clears it. Once the context reports FadedOut, Tick calls
        /// StartImmediatelyFadedOut with black and clears it again.
        /// </summary>
        private bool _needsToStartFadedOut;

        /// <summary>
        /// Sent to joining peers by Id, or as Guid.Empty when null. Reset clears it, but Reset
        /// leaves the sequencer below untouched.
        /// </summary>
        private CameraBlockTrigger _activeCamBlock;
        private CameraBlockSequencer _activeCamBlockSequencer;
        /// <summary>
        /// General timer for the current state. It is sent in the game sync, and the receiver
        /// stores it in _timerAfterLoading rather than here.
        /// </summary>
        private float _timer;
        /// <summary>
        /// Initial capacity is ACTIVE_PORTAL_COUNT. The actual count follows the portal-open
        /// message, which adds one entry per resolved portal Id.
        /// </summary>
        private List<SurvivalPortal> _activePortals = new List<SurvivalPortal>(ACTIVE_PORTAL_COUNT);
        private List<SurvivalRewardType> _currentRewards = new List<SurvivalRewardType>();
        /// <summary>
        /// Set from the winning dimension portal's type. It falls back to TravelDeeper when the
        /// winner message carries no SurvivalPortal.
        /// </summary>
        private SurvivalPortalType _dimensionControlPanelSelection = SurvivalPortalType.TravelDeeper;
        private float _missileAttackTimer;
        private float _missileSpawnTimer;
        private int _missileSpawnCount;
        private bool _playAltTrack;
        /// <summary>
        /// Strong wind state. Reset zeroes the direction, speed and intro timer, but leaves the
        /// cooldown and duration timers as they are.
        /// </summary>
        private float _strongWindDirection = 0;
        private float _strongWindSpeed = 0;
        private float _strongWindCooldownTimer = 0;
        private float _strongWindDurationTimer = 0;
        private float _strongWindIntroTimer = 0;

        private List<SurvivalWaveInfo> _wavesAvailable = new List<SurvivalWaveInfo>();
        private ProjectileAttackStats _missileAttack;
        private bool _isCurrentPerkDone;
        private Vector3[] _activeSpawnPositions;
        private SurvivalSpawnPortal _activeSpawnPortal;
        private float _spawnPortalTimer;
        private bool _spawnInEndedCutscene;
        private List<GameObjectGroup> _recentBackgroundGroups = new List<GameObjectGroup>();
        /// <summary>
        /// Set by the SurvivalPortalWinner message through an "as" cast, so it is null when that
        /// object is not a SurvivalPortal. Reset does not clear it.
        /// </summary>
        private SurvivalPortal _winningPortal;
        private float _winningPortalPerkRepositionY;
        private float _winningPortalPerkStartingY = 0f;
        private float _winningPortalPerkRepositionTimer = 0;
        private bool _isMultiplayerVote;
        private SurvivalWaveInfo _lastActivatedWave;
        private GameObjectGroup _activeBackgroundGroup;
        
        private bool _foregroundFadeEnabled;
        private float _foregroundFadeDelayTimer;
        private float _foregroundFadeAlphaTimer;
        /// <summary>
        /// Per-trigger camera block data for the current dimension, emptied by Reset.
        /// </summary>
        private Dictionary<CameraBlockTrigger, CameraBlockInfo> _cameraBlockInfos = new Dictionary<CameraBlockTrigger, CameraBlockInfo>();
        private int _wavesBeforeHardBattle;
        private int _wavesBeforeBossBattle;

        /// <summary>
        /// Set only by ReadNetworkGameSync. It makes ContextLoaded call OnDimensionLoaded instead
        /// of moving Loading to Syncing.
        /// </summary>
        private bool _startedFromGameSync;
        /// <summary>
        /// Byte.MaxValue marks "no state pending". ReadNetworkGameSync fills it with the host's
        /// current state byte, and Reset restores the sentinel.
        /// </summary>
        private byte _stateAfterLoading = Byte.MaxValue;
        private float _timerAfterLoading;
        private SurvivalPortal _winningPortalAfterLoading;
        private GameObjectGroup _activeBackgroundGroupAfterLoading;
        /// <summary>
        /// Host flag as of the previous Tick, or as of Reset. Comparing it with the live flag is
        /// how Tick spots the moment this peer becomes host.
        /// </summary>
        private bool _wasHost;
        private float _chanceBossBattle;
        private bool _isNewDimension;

        
        /// <summary>
        /// Initial capacity matches the chef pickup pool size of 16 that Init creates.
        /// </summary>
        private List<Pickup> _activeChefPickups = new List<Pickup>(CHEF_PICKUPS_MAX);
        /// <summary>
        /// Guids of the current wave's members. ActiveWaveMembers hands out this same set, Reset
        /// empties it, and the game sync copies it to joining peers.
        /// </summary>
        private HashSet<Guid> _activeWaveMembers = new HashSet<Guid>();
        private CutscenePlayer _spawnIntroCutscenePlayer;
        /// <summary>
        /// When a player leaves the game, that player's ID is removed from this list.
        /// </summary>
        private List<byte> _pastPlayerMutationSelectedIDs = new List<byte>();
        private List<GameObjectData> _dimensionGameObjects = new List<GameObjectData>();
        private Dictionary<Guid, GameObjectData> _dimensionGameObjectsById = new Dictionary<Guid, GameObjectData>();
        
        private Vector3 _rewardPortalMoveDestination;
        private Vector3 _rewardPortalMoveOrigin;
        private bool _hasFinishedApplyingReward;
        private int _crystalShardsRewardToSpawn;
        /// <summary>
        /// Set when portals are opened from a network message and carried in the game sync. Reset
        /// clears it.
        /// </summary>
        private bool _generatedPortals;
        /// <summary>
        /// True when the opened portals came from a cutscene. In that case they open at once
        /// without a vote.
        /// </summary>
        private bool _generatedPortalsFromCutscene = false;
        
        /// <summary>
        /// Only used as the starting capacity of _activePortals.
        /// </summary>
        private const int ACTIVE_PORTAL_COUNT = 2;
        /// <summary>
        /// Pool sizes passed to AddPool in Init for chef pickups and crystal shard pickups.
        /// </summary>
        private const int CHEF_PICKUPS_MAX = 16;
        private const int SHARD_PICKUPS_MAX = 20;
        
        /// <summary>
        /// Durations compared against timers advanced by Tick's deltaTime, so they share its units.
        /// </summary>
        private const float CELEBRATION_DURATION = 3f;
        private const float CRYSTAL_METER_CELEBRATION_DURATION = 2f;
        private const float PORTAL_RESULTS_DURATION = 1.5f;
        private const float PORTAL_RESULTS_DURATION_WITH_POPUP = 0.5f;
        private const float WINNING_PORTAL_PERK_REPOSITION_TARGET_Y = 190;
        private const int RECENT_BACKGROUND_HISTORY_MAX_SIZE = 3;
        // A leaderboard score packs the dimension count in its last three digits, so both are
        // capped to fit an int: EncodeLeaderboardScore(1234, 5) gives 1234005.
        public const int MaxDimensions = 999;
        /// <summary>
        /// int.MaxValue / 1000 is 2147483, so a clamped score times 1000 is at most 2147483000.
        /// </summary>
        public const int MaxScore = int.MaxValue / 1000;
        // Objects drawn at or below this layer belong to the foreground that fades out.
        private static readonly CalteRia.Data.RenderPriorityID FOREGROUND_LAYER_PRIORITY = new CalteRia.Data.RenderPriorityID("Foreground");
        /// <summary>
        /// Off by default. When set, it marks a requirement for a wave containing spikes.
        /// </summary>
        private bool _DEBUG_requireWaveWithSpikes = false;

        /// <summary>
        /// Run-wide survival data lives on GameInfo.Singleton. This class keeps only per-arena
        /// working state.
        /// </summary>
        private SurvivalInfo Info => GameInfo.Singleton.SurvivalInfo;
        /// <summary>
        /// Reset sets it to null.
        /// </summary>
        public byte[] SceneSyncData { get; set; }
        
        public SurvivalWaveInfo CurrentWave { get; set; }
        public SurvivalWaveInfo NextWave { get; set; }
        
        /// <summary>
        /// Returns the field itself, not a copy, so callers see and can change the live set.
        /// </summary>
        public HashSet<Guid> ActiveWaveMembers => _activeWaveMembers;
        
        /// <summary>
        /// These three properties also decide, in Tick, whether the virtual buttons are rendered.
        /// </summary>
        public bool IsInArena => _fsm.IsInState((byte)SurvivalStates.Arena);
        public bool IsInPortalRewardSelection  => _fsm.IsInState((byte)SurvivalStates.RewardPortal);
        public bool IsInDimensionControlPanel => _fsm.IsInState((byte)SurvivalStates.DimensionControlPanel);

        /// <summary>
        /// Taken from SurvivalInfo, so every reader shares one random sequence.
        /// </summary>
        public MersenneTwister WaveRandomizer => Info.WaveRandomizer;

        public bool ShouldTakeOverCamera { get { return true; } }

        /// <summary>
        /// True in any of the four game-over states, from pending through dimension collapse.
        /// </summary>
        public bool IsInGameOverState => _fsm.IsInState((byte)SurvivalStates.GameOverPending) || _fsm.IsInState((byte)SurvivalStates.GameOverMotesMoving) ||
                                         _fsm.IsInState((byte)SurvivalStates.GameOverPortalClosing) || _fsm.IsInState((byte)SurvivalStates.GameOverDimensionCollapse);

        /// <summary>
        /// Covers Celebration and every reward-portal and dimension-control-panel state.
        /// CelebrationPending and the crystal meter states are not included.
        /// </summary>
        public bool IsInVictoryState => _fsm.IsInState((byte)SurvivalStates.Celebration) || 
                                        _fsm.IsInState((byte)SurvivalStates.RewardPortal) ||
                                        _fsm.IsInState((byte)SurvivalStates.RewardPortalResultsSelection) ||
                                        _fsm.IsInState((byte)SurvivalStates.RewardPortalResultsMove) ||
                                        _fsm.IsInState((byte)SurvivalStates.RewardPortalResultsPerk) ||
                                        _fsm.IsInState((byte)SurvivalStates.RewardPortalResultsCrystalShards) ||
                                        _fsm.IsInState((byte)SurvivalStates.RewardPortalResultsClose) ||
                                        _fsm.IsInState((byte)SurvivalStates.RewardPortalResultsFadeOut) ||
                                        _fsm.IsInState((byte)SurvivalStates.DimensionControlPanel) ||
                                        _fsm.IsInState((byte)SurvivalStates.DimensionControlPanelResultsSelection) ||
                                        _fsm.IsInState((byte)SurvivalStates.DimensionControlPanelResultsMove) ||
                                        _fsm.IsInState((byte)SurvivalStates.DimensionControlPanelResultsClose) ||
                                        _fsm.IsInState((byte)SurvivalStates.DimensionControlPanelResultsFadeOut);

        /// <summary>
        /// Clamps both values, then shifts the score three decimal digits left and adds the
        /// dimension count. For example, score 5000000 with 1500 dimensions becomes 2147483 and
        /// 999. Negative inputs are not clamped.
        /// </summary>
        public static int EncodeLeaderboardScore(int score, int dimensions)
        {
            if (score > MaxScore) score = MaxScore;
            if (dimensions > MaxDimensions) dimensions = MaxDimensions;
            return (score * 1000) + dimensions;
        }
        
        /// <summary>
        /// Reverses EncodeLeaderboardScore by integer division. For example, 42017 gives a score of
        /// 42 and 17 dimensions.
        /// </summary>
        public static void DecodeLeaderboardScore(int rawScore, out int score, out int dimensions)
        {
            // Reinterpreted as unsigned before dividing, so a negative raw value decodes as a
            // large positive score rather than a negative one.
            uint raw = (uint)rawScore;
            score = (int)(raw / 1000);
            // The remainder after removing the score's thousands, which is raw modulo 1000.
            dimensions = (int)(raw - (score * 1000));
        }

        /// <summary>
        /// Order matters here. States must be registered before _fsm.Init and the first
        /// ChangeState, and Info must already hold the dimension to load.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _needsToStartFadedOut = false;
            AddStates();
            _fsm.Init();
            // Everything starts in Inactive. Message handling moves it on from there, for example
            // WaveStart or a game sync.
            _fsm.ChangeState((byte)SurvivalStates.Inactive);
            LoadDimension(Info.CurrentDimension);
            
            // Pre-creates pooled objects so pickups and effects can be taken during play. Chef and
            // shard pools use the CHEF_PICKUPS_MAX and SHARD_PICKUPS_MAX sizes.
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SurvivalChefPickup, CHEF_PICKUPS_MAX, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SurvivalCrystalShardPickup, SHARD_PICKUPS_MAX, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SurvivalStrongWindsFX, 1, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SurvivalStrongWindsIntroFX, 1, true);
            GameObjectPoolManager.Singleton.AddPool("FX\\SurvivalGameOverPlayerLightmoteTrail", 6, true);
            // Explicit cast, so an attack under this name that is not ProjectileAttackStats throws
            // here at startup.
            _missileAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("SurvivalMissileAttackProjectile");

        }
        /// <summary>
        /// Besides shutting down the state machine, it clears every open Scene2d scene.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();
            _fsm.Uninit();
            Scene2d.ClearOpenScenes();
        }

        /// <summary>
        /// Registers one handler per survival state. ChangeState and IsInState address them by
        /// SurvivalStates values cast to byte.
        /// </summary>
        private void AddStates()
        {
            _fsm.AddState(new FSM.State(StateInactive));
            _fsm.AddState(new FSM.State(StateLoading));
            _fsm.AddState(new FSM.State(StateSyncing));
            _fsm.AddState(new FSM.State(StateNewDimensionIntro));
            _fsm.AddState(new FSM.State(StatePending));
            _fsm.AddState(new FSM.State(StateSpawnIn));
            _fsm.AddState(new FSM.State(StatePreArena));
            _fsm.AddState(new FSM.State(StateArena));
            _fsm.AddState(new FSM.State(StateCelebrationPending));
            _fsm.AddState(new FSM.State(StateCelebration));
            _fsm.AddState(new FSM.State(StateRewardPortal));
            _fsm.AddState(new FSM.State(StateRewardPortalResultsSelection));
            _fsm.AddState(new FSM.State(StateRewardPortalResultsMove));
            _fsm.AddState(new FSM.State(StateRewardPortalResultsPerk));
            _fsm.AddState(new FSM.State(StateRewardPortalResultsCrystalShards));
            _fsm.AddState(new FSM.State(StateRewardPortalResultsClose));
            _fsm.AddState(new FSM.State(StateRewardPortalResultsFadeOut));
            _fsm.AddState(new FSM.State(StateCrystalMeterAcquisition));
            _fsm.AddState(new FSM.State(StateCrystalMeterRevive));
            _fsm.AddState(new FSM.State(StateCrystalMeterCelebration));
            _fsm.AddState(new FSM.State(StateDimensionControlPanel));
            _fsm.AddState(new FSM.State(StateDimensionControlPanelResultsSelection));
            _fsm.AddState(new FSM.State(StateDimensionControlPanelResultsMove));
            _fsm.AddState(new FSM.State(StateDimensionControlPanelResultsClose));
            _fsm.AddState(new FSM.State(StateDimensionControlPanelResultsFadeOut));
            _fsm.AddState(new FSM.State(StateReturnHome));
            _fsm.AddState(new FSM.State(StateTravelDeeper));
            _fsm.AddState(new FSM.State(StateGameOverPending));
            _fsm.AddState(new FSM.State(StateGameOverMotesMoving));
            _fsm.AddState(new FSM.State(StateGameOverPortalClosing));
            _fsm.AddState(new FSM.State(StateGameOverDimensionCollapse));
        }

        /// <summary>
        /// Each message type that ProcessMessage switches on is linked here. A new case there needs
        /// its type added here as well.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            LinkMessage((int)MessageType.ContextLoaded);
            LinkMessage((int)MessageType.LeaveGame);
            LinkMessage((int)MessageType.Cheat);
            LinkMessage((int)GameNetworkMessageType.SurvivalWaveStart);
            LinkMessage((int)GameNetworkMessageType.SurvivalWaveClear);
            LinkMessage((int)GameNetworkMessageType.SurvivalPortalOpen);
            LinkMessage((int)GameNetworkMessageType.SurvivalPortalWinner);
            LinkMessage((int)GameNetworkMessageType.SurvivalCrystalShardsCountChanged);
            LinkMessage((int)GameNetworkMessageType.SurvivalCrystalAcquired);
            LinkMessage((int)GameNetworkMessageType.SurvivalPartyPizza);
            LinkMessage((int)GameNetworkMessageType.SurvivalNinjaPizza);
            LinkMessage((int)GameNetworkMessageType.SurvivalPowerPizza);
            LinkMessage((int)GameNetworkMessageType.SurvivalPerk);
            LinkMessage((int)GameNetworkMessageType.SurvivalMutation);
            LinkMessage((int)GameNetworkMessageType.SurvivalModifierSet);
            LinkMessage((int)GameNetworkMessageType.SurvivalRewardPortalClose);
            LinkMessage((int)GameNetworkMessageType.PlayerRevived);
            LinkMessage((int)GameNetworkMessageType.PlayerMutationDeactivated);
            LinkMessage((int)GameNetworkMessageType.SurvivalDimensionControlPortalClose);
            LinkMessage((int)GameNetworkMessageType.SurvivalSuccess);
            LinkMessage((int)GameMessageType.CharacterAttacked);
            LinkMessage((int)GameNetworkMessageType.SurvivalStartGameOver);
            LinkMessage((int)GameNetworkMessageType.SurvivalFinishCrystalMeterAcquisition);
            LinkMessage((int)GameNetworkMessageType.SurvivalMissileSpawned);
            LinkMessage((int)GameNetworkMessageType.SurvivalDimensionControlPortalGenerate);
            LinkMessage((int)GameNetworkMessageType.SurvivalPortalStartVote);
        }

        /// <summary>
        /// Clears per-arena and per-session working state. It leaves the state machine's current
        /// state, _winningPortal, _dimensionGameObjects and the mutation ID history untouched.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _isNewDimension = false;
            CurrentWave = null;
            NextWave = null;
            _activeCamBlock = null;
            _timer = 0;
            _activePortals.Clear();
            _activeSpawnPositions = null;
            _activeBackgroundGroup = null;
            _recentBackgroundGroups.Clear();
            _foregroundFadeEnabled = false;
            _foregroundFadeDelayTimer = 0f;
            _foregroundFadeAlphaTimer = 0f;
            _wavesAvailable.Clear();
            _lastActivatedWave = null;
            _wavesBeforeHardBattle = 0;
            _wavesBeforeBossBattle = 0;
            _cameraBlockInfos.Clear();
            _startedFromGameSync = false;
            _stateAfterLoading = Byte.MaxValue;
            // Seeded with the current host flag so the next Tick does not mistake an existing host
            // for a newly promoted one.
            _wasHost = NetworkManagerBase.Singleton.IsHost;
            _strongWindDirection = 0;
            _strongWindIntroTimer = 0f;
            _strongWindSpeed = 0;
            _activeWaveMembers.Clear();
            _generatedPortals = false;
            _generatedPortalsFromCutscene = false;
            SceneSyncData = null;
        }

        /// <summary>
        /// Writes the session for a joining peer. ReadNetworkGameSync reads the same fields in
        /// exactly this order, so the two must change together. Null references go out as
        /// Guid.Empty, a null spawn-position array as a count of 0, and a missing background group
        /// as an empty string.
        /// </summary>
        public void WriteNetworkGameSync(BinaryWriter writer)
        {
            NetworkHelper.Write(writer, _activeCamBlock?.Id ?? Guid.Empty);
            NetworkHelper.Write(writer, _activeCamBlockSequencer?.Id ?? Guid.Empty);
            // Count first, then one Guid per portal. A null entry is written as Guid.Empty so the
            // count stays accurate.
            writer.Write(_activePortals.Count);
            foreach (SurvivalPortal p in _activePortals)
            {
                NetworkHelper.Write(writer, p?.Id ?? Guid.Empty);
            }
            NetworkHelper.Write(writer, _activeSpawnPortal?.Id ?? Guid.Empty);
            // Writing 0 for a null array means the reader rebuilds it as an empty array, not as
            // null.
            if (_activeSpawnPositions != null)
            {
                writer.Write(_activeSpawnPositions.Length);
                foreach (Vector3 point in _activeSpawnPositions)
                {
                    NetworkHelper.Write(writer, point);
                }
            }
            else
            {
                writer.Write(0);
            }
            writer.Write(_activeBackgroundGroup?.Name ?? "");
            writer.Write(_activeWaveMembers.Count);
            foreach (Guid id in _activeWaveMembers)
            {
                NetworkHelper.Write(writer, id);
            }
            NetworkHelper.Write(writer, _winningPortal?.Id ?? Guid.Empty);
            
            // The reader takes this back with ReadByte as the state to enter after loading,
            // followed by the timer.
            writer.Write(_fsm.CurrentState);
            writer.Write(_timer);
            writer.Write(_generatedPortals);
            writer.Write(_generatedPortalsFromCutscene);
            writer.Write(_isNewDimension);
        }
        /// <summary>
        /// Mirrors WriteNetworkGameSync field by field. Ids are resolved through the active scene's
        /// registry, so that scene must already hold the host's objects. It always returns true.
        /// </summary>
        public bool ReadNetworkGameSync(BinaryReader reader)
        {
            // Set before anything else so that the following ContextLoaded message goes to
            // OnDimensionLoaded.
            _startedFromGameSync = true;
            Guid activeCamBlockId = NetworkHelper.ReadGuid(reader);
            _activeCamBlock = Scene2d.Active.Registry.ResolveAs<CameraBlockTrigger>(activeCamBlockId);
            
            Guid activeCamBlockSequencerId = NetworkHelper.ReadGuid(reader);
            _activeCamBlockSequencer = Scene2d.Active.Registry.ResolveAs<CameraBlockSequencer>(activeCamBlockSequencerId);
            int portalCount = reader.ReadInt32();
            _activePortals.Clear();
            // Every resolved entry is added without a null check, so the list keeps the written
            // count.
            for (int i = 0; i < portalCount; i++)
            {
                Guid id = NetworkHelper.ReadGuid(reader);
                SurvivalPortal p = Scene2d.Active.Registry.ResolveAs<SurvivalPortal>(id);
                _activePortals.Add(p);
            }
            Guid activeSpawnPortalId = NetworkHelper.ReadGuid(reader);
            _activeSpawnPortal = Scene2d.Active.Registry.ResolveAs<SurvivalSpawnPortal>(activeSpawnPortalId);
            int spawnPositionCount = reader.ReadInt32();
            List<Vector3> spawnPositions = new List<Vector3>();
            for (int i = 0; i < spawnPositionCount; i++)
            {
                Vector3 position = NetworkHelper.ReadVector3(reader);
                spawnPositions.Add(position);
            }
            // A count of 0 yields an empty array, so after a sync this field is never null.
            _activeSpawnPositions = spawnPositions.ToArray();
            string backgroundGroupName = reader.ReadString();
            // Stored in the AfterLoading field rather than _activeBackgroundGroup, as are the
            // winning portal, state and timer below.
            _activeBackgroundGroupAfterLoading =  Scene2d.Active.GetGroupByName(backgroundGroupName);
            int wavememberCount = reader.ReadInt32();
            _activeWaveMembers.Clear();
            for (int i = 0; i < wavememberCount; i++)
            {
                Guid id = NetworkHelper.ReadGuid(reader);
                _activeWaveMembers.Add(id);
            }
            
            Guid winningPortalId = NetworkHelper.ReadGuid(reader);
            _winningPortalAfterLoading = Scene2d.Active.Registry.ResolveAs<SurvivalPortal>(winningPortalId);
            
            // Overwrites the Byte.MaxValue sentinel with the host's state at the time of writing.
            _stateAfterLoading = reader.ReadByte();
            _timerAfterLoading = reader.ReadSingle();
            _generatedPortals = reader.ReadBoolean();
            _generatedPortalsFromCutscene = reader.ReadBoolean();
            _isNewDimension = reader.ReadBoolean();
            return true;
        }

        /// <summary>
        /// Runs the base handling first, then reacts to each linked message. Most cases either
        /// switch the state machine directly or record pending results on SurvivalInfo for the
        /// state handlers to act on.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            switch (messageType)
            {
                case (int)MessageType.ContextLoaded:
                    // A peer joining from a game sync finishes through OnDimensionLoaded.
                    // Otherwise a load only counts while in Loading, which then moves to Syncing.
                    if (_startedFromGameSync)
                    {
                        OnDimensionLoaded();
                    }
                    else if (_fsm.IsInState((byte)SurvivalStates.Loading))
                    {
                        _fsm.ChangeState((byte)SurvivalStates.Syncing);
                    }
                    break;
                case (int)MessageType.LeaveGame:
                    JoinLeaveGameExtraInfo joinLeaveInfo = (JoinLeaveGameExtraInfo)param;
                    // Votes are dropped only while a vote is open. The leaver's mutation ID is
                    // removed in every state.
                    if (_fsm.IsInState((byte)SurvivalStates.RewardPortal) || _fsm.IsInState((byte)SurvivalStates.DimensionControlPanel))
                    {
                        foreach (SurvivalPortal p in _activePortals)
                        {
                            p.Votes.Remove((GamePlayerInfo)joinLeaveInfo.PlayerInfo);
                        }
                    }
                    _pastPlayerMutationSelectedIDs.Remove(joinLeaveInfo.PlayerInfo.PlayerID);
                    break;
                case (int)MessageType.Cheat: 
                    if (param is CheatMessageExtraInfo cheatExtraInfo)
                    {
                        // Adding shards is host-only and ignored while Inactive. The level cheat
                        // has no such checks.
                        if (cheatExtraInfo.ID == (int)CheatType.SurvivalAddCrystalShards
                            && NetworkManagerBase.Singleton.IsHost && !_fsm.IsInState((byte)SurvivalStates.Inactive))
                        {
                            Info.AddCrystalShards(GameSettings.Singleton.SurvivalCrystalShardsMedium, false);
                        }
                        else if (cheatExtraInfo.ID == (int)CheatType.SurvivalIncrementLevel)
                        {
                            Info.IncrementLevel();
                            // The level cycles through 1 to 5. For example, incrementing from
                            // level 5 gives 6, which wraps back to 1.
                            if (Info.Level > 5)
                            {
                                Info.Level = 1;
                            }
                        }
                    }
                    break;
                case (int)GameNetworkMessageType.SurvivalWaveStart:
                {
                    // Looks the wave up by scene path and the background group by name. Spawn
                    // positions, spawn portal and the new-dimension flag are stored before
                    // StartWave so it can use them.
                    SurvivalWaveStartExtraInfo info = (SurvivalWaveStartExtraInfo)param;
                    
                    SurvivalWaveInfo wave = SurvivalWaveList.Singleton.GetWaveByScenePath(info.WaveID);
                    GameObjectGroup backgroundGroup = Scene2d.Active.GetGroupByName(info.BackgroundGroupName);
                    _activeSpawnPositions = info.SpawnPositions;
                    _activeSpawnPortal = info.SpawnPortal;
                    _isNewDimension = info.IsNewDimension;
                    
                    StartWave(wave, backgroundGroup);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalWaveClear:
                {
                    _fsm.ChangeState((byte)SurvivalStates.CelebrationPending);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalCrystalAcquired:
                {
                    _fsm.ChangeState((byte)SurvivalStates.CrystalMeterAcquisition);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalDimensionControlPortalGenerate:
                {
                    GeneratePortals(SurvivalPortalCategory.Dimension, true);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalPortalOpen:
                {
                    SurvivalPortalOpenExtraInfo portalOpenInfo = (SurvivalPortalOpenExtraInfo)param;
                    _generatedPortals = true;
                    
                    // First deactivates every SurvivalPortal in the scene, so only the portals
                    // named in the message end up active.
                    foreach (SurvivalPortal p in Scene2d.Active.GetGameObjectsOfType<SurvivalPortal>().Cast<SurvivalPortal>())
                    {
                        p.Active = false;
                    }
                    
                    _activePortals.Clear();
                    // PortalIDs, PortalTypes and RewardTypes are parallel arrays indexed together.
                    // An Id that does not resolve is skipped, so _activePortals can end up shorter
                    // than the message.
                    for (int i = 0; i < portalOpenInfo.PortalIDs.Length; i++)
                    {
                        Guid id = portalOpenInfo.PortalIDs[i];
                        SurvivalPortal portal = Scene2d.Active.Registry.ResolveAs<SurvivalPortal>(id);
                        if (portal != null)
                        {
                            portal.Reset();
                            portal.PortalType = portalOpenInfo.PortalTypes[i];
                            portal.RewardType = portalOpenInfo.RewardTypes[i];
                            _activePortals.Add(portal);
                        }
                    }
                    
                    // Portals from a cutscene open immediately and show on the HUD without a vote.
                    // Otherwise a vote starts for the message's category.
                    if (portalOpenInfo.FromCutscene)
                    {
                        foreach (SurvivalPortal p in _activePortals)
                        {
                            p.Open(false, false);
                        }
                        _generatedPortalsFromCutscene = true;
                        MainHUD hud = Scene2d.Active.HUD as MainHUD;
                        hud.ToggleDimensionalPortals(true);
                    }
                    else
                    {
                        StartPortalVote(portalOpenInfo.Category);
                    }
                    
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalPortalStartVote:
                {
                    SurvivalPortalStartVoteExtraInfo portalStartVoteInfo = (SurvivalPortalStartVoteExtraInfo)param;
                    StartPortalVote(portalStartVoteInfo.Category);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalPortalWinner:
                {
                    SurvivalPortalWinnerExtraInfo info = (SurvivalPortalWinnerExtraInfo)param;
                    _winningPortal = info.GameObject as SurvivalPortal;
                    // A reward winner leads into the reward results sequence, and a dimension
                    // winner into the control panel results.
                    switch (info.Category)
                    {
                        case SurvivalPortalCategory.Reward:
                            _fsm.ChangeState((byte)SurvivalStates.RewardPortalResultsSelection);
                            break;
                        case SurvivalPortalCategory.Dimension:
                            _dimensionControlPanelSelection = _winningPortal?.PortalType ?? SurvivalPortalType.TravelDeeper;
                            _fsm.ChangeState((byte)SurvivalStates.DimensionControlPanelResultsSelection);
                            break;
                    }
                    
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalCrystalShardsCountChanged:
                {
                    // The low byte is the count (0 to 255) and the next byte is 1 to set each
                    // player's count. For example, 263 (0x0107) calls SetCrystalShardCountEach(7).
                    int encoded = ((IntNetworkMessageExtraInfo)param).Value;
                    int count = (byte)(encoded & 0xFF);
                    bool shouldSetCountEach = ((byte)(encoded >> 8 & 0xFF)) == 1;
                    if (shouldSetCountEach)
                    {
                        Info.SetCrystalShardCountEach(count);
                    }
                    else
                    {
                        Info.CrystalShardCount = count;
                    }
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalPartyPizza: {
                    // Fully heals each living player, playing the pizza sound once per healed
                    // player, then stamps the time on SurvivalInfo.
                    foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>())
                    {
                        if (!player.IsDead)
                        {
                            player.SurvivalFullHeal();
                            AudioManager.Singleton.PlaySound(new SoundID("Object_PartyPizza"), -1);
                        }
                    }
                    Info.StampLastArenaPartyPizza();
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalNinjaPizza:
                {
                    Info.PendingNinjaPizza = true;
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalPowerPizza: {
                    Info.PendingPowerPizza = true;
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalPerk: {
                    // The value is a Player.StatusEffectTypes number and also the key for its perk
                    // duration.
                    int encoded = ((IntNetworkMessageExtraInfo)param).Value; 
                    Info.StampPerk(encoded);
                    // For UltraRad, the list is rebuilt from the players alive right now, so dead
                    // players are left out.
                    if (encoded == (int)Player.StatusEffectTypes.UltraRad)
                    {
                        Info.PlayerIDUltraRadActive.Clear();
                        foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>())
                        {
                            if (!player.IsDead)
                            {
                                Info.PlayerIDUltraRadActive.Add(player.GamePInfo.PlayerID);
                            }
                        }
                    }
                    // Broadcast to all listeners so the perk reward, with its duration, can be
                    // shown.
                    SendMessageAll((int)GameMessageType.SurvivalShowPerkReward, new SurvivalPerkRewardMessageExtraInfo((Player.StatusEffectTypes)encoded, Info.GetPerkDuration(encoded)));
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalMutation: {
                    // The low byte is the mutation index and the next byte the player ID. For
                    // example, 770 (0x0302) is index 2 for player 3.
                    int encoded = ((IntNetworkMessageExtraInfo)param).Value; 
                    Info.PendingMutationMutationIndex = (byte)(encoded & 0xFF);
                    Info.PendingMutationPlayerID = (byte)(encoded >> 8 & 0xFF);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalModifierSet: {
                    int encoded = ((IntNetworkMessageExtraInfo)param).Value; 
                    Info.SetActiveModifier((SurvivalInfo.ArenaModifier)encoded);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalRewardPortalClose: {
                    _fsm.ChangeState((byte)SurvivalStates.RewardPortalResultsClose);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalDimensionControlPortalClose: {
                    _fsm.ChangeState((byte)SurvivalStates.DimensionControlPanelResultsClose);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalMissileSpawned:
                    // The host already spawned the missile itself, so only clients build it from
                    // the network data, with no owning object.
                    if (!NetworkManagerBase.Singleton.IsHost)
                    {
                        Projectile.SpawnFromNetwork((GameObject2d)null, (ProjectileSpawnedExtraInfo)param);
                    }
                    break;
                case (int)GameNetworkMessageType.PlayerRevived:
                case (int)GameNetworkMessageType.PlayerMutationDeactivated:
                    // Perks are reapplied to the sender. A sender that is not a Player is passed
                    // as null.
                    Info.ReapplyPerksTo(sender as Player);
                    break;
                case (int)GameNetworkMessageType.SurvivalSuccess:
                {
                    // A value of 0 sets IsSuccess true, and any other value sets it false.
                    bool readyThisCheckpoint = ((IntNetworkMessageExtraInfo)param).Value == 0;
                    Info.IsSuccess = readyThisCheckpoint;
                    break;
                }
                case (int)GameMessageType.CharacterAttacked:
                {
                    // Kill handling runs only on the host. The checks pass only killing blows
                    // whose victim is an Enemy.
                    if (!NetworkManagerBase.Singleton.IsHost || param == null)
                    {
                        break;
                    }
                    AttackResultExtraInfo dataInfo = (AttackResultExtraInfo)param;
                    if (!dataInfo.KillingBlow || !(dataInfo.Result.Victim is Enemy))
                    {
                        break;
                    }
                    OnEnemyKO(dataInfo.Result.Victim as Enemy);
                    break; 
                }
                case (int)GameNetworkMessageType.SurvivalStartGameOver:
                {
                    _fsm.ChangeState((byte)SurvivalStates.GameOverPending);
                    break;
                }
                case (int)GameNetworkMessageType.SurvivalFinishCrystalMeterAcquisition:
                {
                    // A value of 1 means a revive. Otherwise kids mode returns home and normal
                    // mode celebrates.
                    bool isRevive = ((IntNetworkMessageExtraInfo)param).Value == 1;
                    if (isRevive)
                    {
                        _fsm.ChangeState((byte)SurvivalStates.CrystalMeterRevive);
                    }
                    else if (Info.KidsMode)
                    {
                        RequestReturnHome();
                    }
                    else
                    {
                        _fsm.ChangeState((byte)SurvivalStates.CrystalMeterCelebration);
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Once per frame: optional early exit, one-shot fade fix, state machine tick, virtual
        /// button visibility, then the host-promotion check.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (waitForReturnToMenu)
            {
                return;
            }

            if (_needsToStartFadedOut && ContextManager.Singleton.Fadestate == FadeState.FadedOut)
            {
                ContextManager.Singleton.StartImmediatelyFadedOut(Color.Black);
                _needsToStartFadedOut = false;
            }
            _fsm.Tick(deltaTime);
            // Virtual buttons show only in the arena and in the two portal-voting states.
            GameContextManager.Singleton.VirtualButtonRender.ShouldRender = IsInArena || IsInPortalRewardSelection || IsInDimensionControlPanel;

            // Fires only on the frame this peer goes from client to host, so CheckShouldLockLobby
            // runs once per promotion.
            if (!_wasHost && NetworkManagerBase.Singleton.IsHost)
            {
                Info.CheckShouldLockLobby();
            }
            _wasHost = NetworkManagerBase.Singleton.IsHost;
        }

        /// <summary>
        /// Draws the current state first, so the kids mode label is drawn on top of it.
        /// </summary>
        public void Render()
        {
            _fsm.Render();

            if (GameInfo.Singleton.SurvivalInfo.KidsMode)
            {
                Renderer.Singleton.DrawText(0, new Vector2(8, 255), "Kids Mode", Color.LightGreen, Color.Black);
            }
        }
    }
}
