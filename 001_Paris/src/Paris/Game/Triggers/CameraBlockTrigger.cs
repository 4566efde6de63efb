using CalteRia.Gameplay;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using CalteRia.System.Networking;
using CalteRia.System.Attributes;
using CalteRia.System;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Cutscenes;
using CalteRia;
using Paris.Game.Actor.Camera;
using Paris.Game.Actor.Movement;
using Paris.Game.Actor;
using Paris.Game.System;
using Paris.Game;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;
using Paris.System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Paris.Game.Triggers
{
    [DirectInstanceAttribute]
    public class CameraBlockTrigger : GameObject2d, ITrigger3DListener
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance, GameObjectAttributes.CopyPastePolicies.Excluded)]
        [CategoryAttribute("Instance - Waves"), DescriptionAttribute("Groups to spawn one by one")]
        public List<WaveInfo> Waves { get; set; } = new List<WaveInfo>();
        public List<WaveInfo> WavesFor1Player { get; set; } = new List<WaveInfo>();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance, GameObjectAttributes.CopyPastePolicies.Excluded)]
        [CategoryAttribute("Instance - Waves"), DescriptionAttribute("Activate these groups after camera block sequence")]
        public List<EndBlockInfo> EndOfBlockActivation { get; set; } = new List<EndBlockInfo>();

        [BrowsableAttribute(false), XmlIgnore]
        public WaveInfo IntroWave { get; set; }
        private bool HasIntroWave => IntroWave != null;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance"), DescriptionAttribute("Never unlock camera when done this wave?")]
        public bool NeverUnlockCamera { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance - Group Wander"), DescriptionAttribute("")]
        public float WanderScreenOffsetPositionTop { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance - Group Wander"), DescriptionAttribute("")]
        public float WanderScreenOffsetPositionMiddle { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance - Group Wander"), DescriptionAttribute("")]
        public float WanderScreenOffsetPositionBottom { get; set; }

        private static readonly float DEBUG_DRAW_Y_MARGIN = 60;
        private static readonly float DEBUG_DRAW_Y_OFFSET = 10;
        private static readonly float DEBUG_DRAW_X_MARGIN = 10;
        private static readonly Color DEBUG_DRAW_COLOR = Color.Cyan;
        private static readonly Color DEBUG_DRAW_OUTLINE_COLOR = Color.Black;

        public enum TriggeredAt
        {
            Third,
            Mid,
            IgnoreWaypoints
        }
        private enum States
        {
            Idle,
            Activating,
            Active,
            Done
        }

        private FSM _fsm = new FSM();

        private List<GameObject2d> _waveContent = new List<GameObject2d>();
        private List<GameObject2d> _gameObjectsToPostReset = new List<GameObject2d>();

        private int _currentWaveIndex;

        private float _delayNextWaveTimer;

        private bool _forceDelayNextWave;

        private float _pathPosRatio;

        private Vector2 _pathPos = Vector2.Zero;

        private WaveDifficulty _difficulty;

        private WaypointContainer _waypointContainer;

        private float _localTimer;

        private bool _isAutoScrollLevel;

        private bool _hasPlayedIntroWave;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance"), DescriptionAttribute("Triggered at mid")]
        public TriggeredAt TriggerPoint
        {
            get
            {
                return _triggerPoint;
            }
            set
            {
                _triggerPoint = value;
                // Changing the trigger point moves the path position at once, including in the
                // editor.
                UpdatePathTriggerPos();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance"), DescriptionAttribute("Delay starting a wave.")]
        public float DelayStart { get; set; }

        public List<GameObject2d> WaveContent { get { return _waveContent; } }
        public float PathMin { get; set; }
        public float PathMax { get; set; }

        public int CurrentWaveIndex { get { return _currentWaveIndex; } }

        public Rectangle ZoneAtWorldPos { get { return Zone.OffsetExt(Position); } }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance"), DescriptionAttribute("")]
        public bool IsManagedManually { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance"), DescriptionAttribute("")]
        public bool HasSurvivalBoss { get; set; }

        private TriggeredAt _triggerPoint;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Class"), DescriptionAttribute("Zone that can be triggered, for this class")]
        public Rectangle ClassZone { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance"), DescriptionAttribute("Zone that can be triggered, for this instance (has priority over ClassZone when non-empty)")]
        public Rectangle InstanceZone { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance"), DescriptionAttribute("Instanciated CameoPickup to free when waves are done")]
        public GameObjectHandle CameoToFreeHandle { get; set; } = new GameObjectHandle();

        public Rectangle Zone
        {
            get
            {
                // An empty InstanceZone falls back to ClassZone.
                var zone = InstanceZone.IsEmpty ? ClassZone : InstanceZone;
                return zone;
            }
        }

        public bool DebugDisabled { get; set; }

        public WaveInfo CurrentWave
        {
            get
            {
                // The intro wave takes precedence over the index until it has been played.
                if (HasIntroWave && !_hasPlayedIntroWave)
                {
                    return IntroWave;
                }

                // Out-of-range indexes, including -1 before the first wave and Waves.Count after
                // the last, yield null.
                if (_currentWaveIndex < 0 || _currentWaveIndex >= Waves.Count) return null;
                return Waves[_currentWaveIndex];
            }
        }

        public bool Done
        {
            get
            {
                // A block set to never unlock the camera never reports Done, even in the Done
                // state.
                return _fsm.IsInState((byte)States.Done) && !NeverUnlockCamera;
            }
        }

        public float PathPosRatio { get { return _pathPosRatio; } }

        public override bool NeedsVisibilityCheck { get { return false; } }
        private class WaveToDuplicate
        {
            public GroupID WaveGroup;
            public int SizeRequired;
        }
        private List<int> _duplicateWaveIndexes = new List<int>();

        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                this.EditorNotifyCamBlockChanged();
            }
        }


        public override Vector3 Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
            }
        }

        public override NetworkRole Role
        {
            get
            {
                if (NetworkManagerBase.Singleton.IsHost) return NetworkRole.Authority;
                return NetworkRole.SimulatedProxy;
            }
        }

        /// <summary>
        /// When connected, a client reports the remote side as Authority. So the `RemoteRole ==
        /// NetworkRole.Authority` checks in ProcessMessage act only on the client, mirroring what
        /// the host sent. Offline, the base value applies.
        /// </summary>
        public override NetworkRole RemoteRole
        {
            get
            {
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    if (!NetworkManagerBase.Singleton.IsHost) return NetworkRole.Authority;
                    return NetworkRole.SimulatedProxy;
                }

                return base.RemoteRole;
            }
        }

        public override bool ShouldGameSync { get { return true; } }

        public override bool ShouldLogCrashInfo { get { return !_fsm.IsInState((byte)States.Idle); } }

        public event EventHandler<CamBlockChangedEventArgs> EditorCamBlockChanged;

        public void OnTriggerSetup(Trigger3D trigger) { }

        public void OnTriggered(Trigger3D trigger, GameObject2d activator)
        {
            // In Survival, trigger volumes are ignored. Blocks start through TriggerBlock from
            // elsewhere or from StateIdle.
            if (GameInfo.Singleton.GameMode != GameMode.Survival)
                TriggerBlock();
        }

        public override void Init()
        {
            base.Init();

            // One-player waves are appended after Waves and then cleared, so a second Init does
            // not add them twice. Wave indexes are sent over the network, so both peers must build
            // the same order.
            foreach (var waveInfo in WavesFor1Player)
            {
                Waves.Add(waveInfo);
            }

            WavesFor1Player.Clear();

            AddStates();
            UpdatePathTriggerPos();
        }

        public override void Uninit()
        {
            base.Uninit();

            _waypointContainer = null;
            _waveContent.Clear();
            _gameObjectsToPostReset.Clear();
        }

        private void AddStates()
        {
            _fsm.AddState(new FSM.State(StateIdle));
            _fsm.AddState(new FSM.State(StateActivating));
            _fsm.AddState(new FSM.State(StateActive));
            _fsm.AddState(new FSM.State(StateDone));
        }

        public void EditorNotifyCamBlockChanged()
        {
            if (!ContextManager.Singleton.EditorMode) return;

            EditorCamBlockChanged?.Invoke(this, new CamBlockChangedEventArgs(this));
        }

        public void EndManually()
        {
            if (IsManagedManually)
            {
                _fsm.ChangeState((byte)States.Done);
            }
        }

        private void UpdatePathTriggerPos()
        {
            // Waypoint lookups need the active scene, so nothing is recomputed while serializing.
            if (ContextManager.Singleton.Serializing) return;
            if (_waypointContainer == null)
            {
                if(Scene2d.Active != null)
                    _waypointContainer = (WaypointContainer)Scene2d.Active.GetGameObjectsOfType<WaypointContainer>().FirstOrDefault();
            }

            if (_waypointContainer != null)
            {
                var strafeWhenBlocked = false;

                var ratio = 0.0f;

                var camBlockZone = ZoneAtWorldPos;
                _pathPos = _waypointContainer.GetClosestPos(camBlockZone.Center.ToVector2(), strafeWhenBlocked, out ratio);

                if (TriggerPoint == TriggeredAt.Mid)
                {
                    _pathPosRatio = ratio;
                }
                else
                {
                    // Only Mid uses the centre's ratio directly; every other TriggerPoint takes
                    // this corner-based path. Each corner whose path ratio is below the centre's
                    // replaces minPoint.
                    var minRatio = ratio;
                    var minPoint = camBlockZone.Center.ToVector2();
                    var tempRatio = 0.0f;

                    var checkPointTL = camBlockZone.TopLeft();
                    _waypointContainer.GetClosestPos(checkPointTL, strafeWhenBlocked, out tempRatio);
                    if (tempRatio < ratio)
                    {
                        minPoint = checkPointTL;
                        minRatio = tempRatio;
                    }

                    var checkPointTR = camBlockZone.TopRight();
                    _waypointContainer.GetClosestPos(checkPointTR, strafeWhenBlocked, out tempRatio);
                    if (tempRatio < ratio)
                    {
                        minPoint = checkPointTR;
                        minRatio = tempRatio;
                    }

                    var checkPointBL = camBlockZone.BottomLeft();
                    _waypointContainer.GetClosestPos(checkPointBL, strafeWhenBlocked, out tempRatio);
                    if (tempRatio < ratio)
                    {
                        minPoint = checkPointBL;
                        minRatio = tempRatio;
                    }

                    var checkPointBR = camBlockZone.BottomRight();
                    _waypointContainer.GetClosestPos(checkPointBR, strafeWhenBlocked, out tempRatio);
                    if (tempRatio < ratio)
                    {
                        minPoint = checkPointBR;
                        minRatio = tempRatio;
                    }

                    // The check point lies 66% of the way from the chosen corner to the centre.
                    // For example, corner (0,0) and centre (100,50) give (66,33), whose path ratio
                    // becomes _pathPosRatio.
                    var centerPoint = camBlockZone.Center.ToVector2() - minPoint;
                    var checkPoint = minPoint + centerPoint * 0.66f;
                    _pathPos = _waypointContainer.GetClosestPos(checkPoint, strafeWhenBlocked, out _pathPosRatio);
                }

                FindCamBlockZoneLimits();
            }
        }

        private void FindCamBlockZoneLimits()
        {
            // Starting at 1 and -1 lets the first sampled ratio replace both bounds for any ratio
            // in [-1, 1].
            this.PathMin = 1;
            this.PathMax = -1;

            var levelZone = ZoneAtWorldPos;
            // Corners are inset by half the game resolution, so they are the camera centre
            // positions that keep the screen inside the zone. For example, a 640x360 resolution
            // insets by 320 horizontally and 180 vertically.
            var gameMargin = EngineSettings.Singleton.GameResolution * 0.5f;
            var hMargin = new Vector2(gameMargin.X, gameMargin.Y);

            var topLeftInside = new Vector2(levelZone.Left + hMargin.X, levelZone.Top + hMargin.Y);
            var topRightInside = new Vector2(levelZone.Right - hMargin.X, levelZone.Top + hMargin.Y);
            var botLeftInside = new Vector2(levelZone.Left + hMargin.X, levelZone.Bottom - hMargin.Y);
            var botRightInside = new Vector2(levelZone.Right - hMargin.X, levelZone.Bottom - hMargin.Y);

            var tlt = 0.0f;
            var trt = 0.0f;
            var blt = 0.0f;
            var brt = 0.0f;

            _waypointContainer.GetClosestPos(topLeftInside, false, out tlt);
            _waypointContainer.GetClosestPos(topRightInside, false, out trt);
            _waypointContainer.GetClosestPos(botLeftInside, false, out blt);
            _waypointContainer.GetClosestPos(botRightInside, false, out brt);

            PathMin = Math.Min(PathMin, tlt);
            PathMin = Math.Min(PathMin, trt);
            PathMin = Math.Min(PathMin, blt);
            PathMin = Math.Min(PathMin, brt);

            PathMax = Math.Max(PathMax, tlt);
            PathMax = Math.Max(PathMax, trt);
            PathMax = Math.Max(PathMax, blt);
            PathMax = Math.Max(PathMax, brt);
        }

        private void HandleMultipleInstanceOfGroups()
        {
            if (ContextManager.Singleton.EditorMode)
            {
                return;
            }

            List<WaveToDuplicate> wavesToDuplicate = new List<WaveToDuplicate>();

            for (var i = 0; i < Waves.Count; i++)
            {
                if (!_duplicateWaveIndexes.Contains(i))
                {
                    for (var j = i + 1; j < Waves.Count; j++)
                    {
                        // Only the later of two waves sharing a group with overlapping difficulty
                        // is marked as a duplicate. For example, waves 0, 2 and 5 sharing a group
                        // give SizeRequired 2 and mark indexes 2 and 5. Those two are then skipped
                        // as outer entries.
                        if (Waves[i].Group.ID == Waves[j].Group.ID
                            && (Waves[i].AvailableDifficulty & Waves[j].AvailableDifficulty) != 0)
                        {
                            var wave = wavesToDuplicate.Find(x => x.WaveGroup == Waves[i].Group);
                            if (wave == null)
                            {
                                wavesToDuplicate.Add(new WaveToDuplicate()
                                {
                                    WaveGroup = Waves[i].Group,
                                    SizeRequired = 1
                                });
                            }
                            else
                            {
                                wave.SizeRequired++;
                            }

                            _duplicateWaveIndexes.Add(j);
                        }
                    }
                }
            }

            foreach (var wave in wavesToDuplicate)
            {
                // Pool size is the number of extra uses of the group beyond the scene's own
                // instance.
                GameObjectPoolManager.Singleton.AddInstancedGroupPool(wave.WaveGroup, wave.SizeRequired);
            }
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            // targeted at CameraBlock
            LinkMessage((int)global::Paris.Game.GameNetworkMessageType.WaveStarted);
            LinkMessage((int)global::Paris.Game.GameNetworkMessageType.IntroWaveStarted);
        }

        public override void Render()
        {
            base.Render();

            if (CheatManager.Singleton.GetValue((int)CheatType.CameraBlockDebug) == ((float)DebugCam.Frozen))
            {
                RenderDebug();
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            // Magenta marks a block using ClassZone; cyan marks one with its own InstanceZone.
            Color zoneColor = InstanceZone.IsEmpty ? Color.Magenta : Color.Cyan;
            if (!Selected)
            {
                Renderer.Singleton.DrawRectangle(ZoneAtWorldPos, Color.FromNonPremultiplied(zoneColor.R, zoneColor.G, zoneColor.B, 160), 0, false);
            }
            else
            {
                var r = Renderer.Singleton;

                r.DrawRectangle(ZoneAtWorldPos, zoneColor, 0, false);

                if(_waypointContainer != null)
                {
                    r.DrawDot(_pathPos, Color.Purple);
                    r.DrawText(r.DebugFontID, _pathPos, _pathPosRatio.ToString(), Color.Purple, Color.Black);
                }

                if (WanderScreenOffsetPositionTop > 0
                    || WanderScreenOffsetPositionMiddle > 0
                    || WanderScreenOffsetPositionBottom > 0)
                {
                    var r_ = ZoneAtWorldPos;
                    var lineLen = Zone.Width;

                    if (WanderScreenOffsetPositionTop > 0)
                    {
                        Renderer.Singleton.DrawLine(
                            new Vector2(r_.X, r_.Y + WanderScreenOffsetPositionTop), 
                            new Vector2(r_.X + lineLen, r_.Y + WanderScreenOffsetPositionTop), 
                            Color.Yellow);
                    }
                    if (WanderScreenOffsetPositionMiddle > 0)
                    {
                        Renderer.Singleton.DrawLine(
                            new Vector2(r_.X, r_.Y + WanderScreenOffsetPositionMiddle),
                            new Vector2(r_.X + lineLen, r_.Y + WanderScreenOffsetPositionMiddle),
                            Color.Yellow);
                    }
                    if (WanderScreenOffsetPositionBottom > 0)
                    {
                        Renderer.Singleton.DrawLine(
                            new Vector2(r_.X, r_.Y + WanderScreenOffsetPositionBottom),
                            new Vector2(r_.X + lineLen, r_.Y + WanderScreenOffsetPositionBottom),
                            Color.Yellow);
                    }
                }

                if (CameoToFreeHandle.Id != Guid.Empty)
                {
                    Renderer.Singleton.DrawLine(Position2D, ((GameObject2d)CameoToFreeHandle).Position2D, Color.Purple);
                }
            }
        }

        public override void RenderDebug()
        {
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                case (int)global::Paris.Game.GameNetworkMessageType.CameraBlockTriggerActivating:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        _fsm.ChangeState((byte)States.Activating);
                    }
                    break;
                case (int)global::Paris.Game.GameNetworkMessageType.CameraBlockTriggerDone:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        _currentWaveIndex = ((IntNetworkMessageExtraInfo)param).Value;
                        _fsm.ChangeState((byte)States.Done);
                    }
                    break;
                case (int)global::Paris.Game.GameNetworkMessageType.CameraBlockTriggerRemoteAddToWave:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        var ei = (GameObjectNetworkMessageExtraInfo)param;
                        // The message carries a pooled object spawned by the host; a missing
                        // reference is asserted and otherwise ignored.
                        Assert.Throw(ei.GameObject != null, "No matching GameObject found to add to wave.");
                        if (ei.GameObject != null)
                        {
                            _waveContent.Add(ei.GameObject);
                        }
                    }
                    break;
                case (int)global::Paris.Game.GameNetworkMessageType.WaveStarted:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        var index = ((IntNetworkMessageExtraInfo)param).Value;
                        // Only forward moves are accepted, so a repeated or late message never
                        // rewinds the wave. Index 0 is also accepted while Activating because
                        // PostReset leaves _currentWaveIndex at 0. Setting _hasPlayedIntroWave
                        // makes CurrentWave resolve to Waves[index] instead of the intro wave.
                        if (index > _currentWaveIndex || (index == 0 && _fsm.IsInState((byte)States.Activating)))
                        {
                            _hasPlayedIntroWave = true;
                            _currentWaveIndex = index;

                            var startState = InternalStartWave();
                            if (startState)
                            {
                                if (_fsm.IsInState((byte)States.Activating))
                                {
                                    _fsm.ChangeState((byte)States.Active);
                                }
                            }
                            else
                            {
                                _fsm.ChangeState((byte)States.Done);
                            }
                        }
                    }
                    break;
                case (int)global::Paris.Game.GameNetworkMessageType.IntroWaveStarted:
                    if(RemoteRole == NetworkRole.Authority)
                    {
                        _hasPlayedIntroWave = false;
                        // With no IntroWave, index -1 makes CurrentWave null, so the block goes
                        // straight to Done.
                        _currentWaveIndex = -1;
                        var startState = InternalStartWave();
                        if (startState)
                        {
                            if (_fsm.IsInState((byte)States.Activating))
                            {
                                _fsm.ChangeState((byte)States.Active);
                            }
                        }
                        else
                        {
                            _fsm.ChangeState((byte)States.Done);
                        }
                    }
                    break;
            }
        }

        public override void Reset()
        {
            base.Reset();

            if (!ContextManager.Singleton.EditorMode)
            {
                // Auto-scroll levels start waves as soon as the delay elapses, without waiting for
                // the camera to enter the zone.
                _isAutoScrollLevel = Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault() != null;
            }

            _hasPlayedIntroWave = false;

            _gameObjectsToPostReset.Clear();

            UpdatePathTriggerPos();

            HandleMultipleInstanceOfGroups();

            _fsm.SetState((byte)States.Idle);
        }

        public override void PostReset()
        {
            base.PostReset();

            _waveContent.Clear();
            // PostReset and PostRegainFocus both return to wave 0 and deactivate wave and
            // end-of-block groups.
            _currentWaveIndex = 0;

            if (!ContextManager.Singleton.EditorMode)
            {
                ResetWave(Waves);

                ToggleEndOfBlock(false);
            }
        }

        public override void PostRegainFocus()
        {
            base.PostRegainFocus();

            _waveContent.Clear();
            _currentWaveIndex = 0;

            if (!ContextManager.Singleton.EditorMode)
            {
                ResetWave(Waves);
                ToggleEndOfBlock(false);
            }
        }

        public void ToggleEndOfBlock(bool active)
        {
            var scene = Scene2d.Active;

            foreach (var endOfBlockActivateGroup in EndOfBlockActivation)
            {
                var group = endOfBlockActivateGroup.Group.GetGroup();
                foreach (var (enumGOID, groupMembership) in group.Members)
                {
                    var go = scene.GetGameObjectDataByID(enumGOID);
                    if (go != null)
                    {
                        // Members flagged StartActive stay active even when toggled off. The
                        // Activate or Deactivate message goes only to members left active.
                        go.GameObject.Active = active || endOfBlockActivateGroup.StartActive;
                        if (go.GameObject.Active)
                        {
                            if (active)
                            {
                                MessageSystem.Singleton.SendMessageTo(this, go.GameObject, (int)MessageType.Activate);
                            }
                            else
                            {
                                MessageSystem.Singleton.SendMessageTo(this, go.GameObject, (int)MessageType.Deactivate);
                            }
                        }
                    }
                }
            }
        }

        private bool HasDuplicate(int waveId, bool checkDifficultyOverlap)
        {
            var wave = Waves[waveId];

            for (var i = 0; i < Waves.Count; i++)
            {
                if (i != waveId)
                {
                    var wave_ = Waves[i];
                    if (wave_.Group.ID == wave.Group.ID)
                    {
                        if (!checkDifficultyOverlap
                            || (wave_.AvailableDifficulty & wave.AvailableDifficulty) != 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void ResetWave(List<WaveInfo> waves)
        {
            var scene = Scene2d.Active;

            var currentDifficulty = GetCurrentDifficulty();

            for (var i = 0; i < waves.Count; i++)
            {
                var wave = waves[i];

                // Only the authority clears Disabled. Clients keep the flags synced from the
                // host's packets.
                if (HasAuthority)
                {
                    wave.Disabled = false;
                }

                // A StartActive wave not available at the current difficulty is disabled. If
                // another wave uses the same group, that group is left for the other wave to set
                // up.
                if (wave.Disabled || (wave.StartActive && (wave.AvailableDifficulty & currentDifficulty) == 0))
                {
                    wave.Disabled = true;

                    if (HasDuplicate(i, false))
                    {
                        continue;
                    }
                }

                var group = wave.Group.GetGroup();
                if (group != null)
                {
                    var active = wave.StartActive && !wave.Disabled && !DebugDisabled;
                    foreach (var kv in group.Members)
                    {
                        var goData = scene.GetGameObjectDataByID(kv.Key);
                        if (goData != null)
                        {
                            goData.GameObject.Active = active;
                            goData.GameObject.StartActive = active;
                            MessageSystem.Singleton.SendMessageTo(this, goData.GameObject, (int)MessageType.Deactivate);
                        }
                    }
                }
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _fsm.Tick(deltaTime);
        }

        public void ForceStartIntroWave()
        {
            Assert.Throw(Waves.Count > 0, "No waves to force start.");

            _hasPlayedIntroWave = false;
            _currentWaveIndex = -1;

            StartWave();
        }

        private int GetNextWaveIndex()
        {
            var waveToTest = _currentWaveIndex;
            waveToTest++;

            for (; waveToTest < Waves.Count; waveToTest++)
            {
                Assert.Throw((int)_difficulty != 0, "Difficulty not set.");

                // StartActive waves are eligible at any difficulty; Disabled waves are always
                // skipped.
                if (
                    ((Waves[waveToTest].AvailableDifficulty & _difficulty) != 0 || Waves[waveToTest].StartActive)
                    && !Waves[waveToTest].Disabled)
                {
                    break;
                }
            }

            // Returns Waves.Count when no eligible wave remains, which makes CurrentWave null and
            // ends the block.
            return waveToTest;
        }

        private bool HasNextWave()
        {
            if (HasIntroWave && !_hasPlayedIntroWave)
            {
                return true;
            }

            var nextWaveIndex = GetNextWaveIndex();
            return nextWaveIndex >= 0 && nextWaveIndex < Waves.Count;
        }

        private bool StartWave()
        {
            Assert.Throw(HasAuthority, "Starting wave requires authority");

            // While the intro wave is pending, the index is not advanced, so CurrentWave returns
            // IntroWave.
            if (!HasIntroWave || _hasPlayedIntroWave)
            {
                _currentWaveIndex = GetNextWaveIndex();
            }

            var startState = InternalStartWave();

            return startState;
        }

        private void CleanupWave()
        {
            // Iterates backwards so RemoveAt does not skip entries.
            for (var i = _waveContent.Count - 1; i >= 0; i--)
            {
                var go = _waveContent[i];
                if (!ShouldCountWaveObject(go))
                {
                    _waveContent.RemoveAt(i);
                }
            }

            _forceDelayNextWave = false;
        }

        private bool ShouldWaveForceDelayNext(WaveInfo wave)
        {
            Assert.Throw(wave != null, "Bad wave data (no wave) in "+Name);
            if (wave == null)
            {
                return false;
            }

            Assert.Throw(!wave.Group.IsEmpty, $"Bad wave data (no group): wave={wave} in {Name}");
            
            if (wave.Group.IsEmpty)
            {
                return false;
            }

            var groupObject = wave.Group.GetGroup();

            Assert.Throw(groupObject != null, $"Bad wave group data: wave={wave} group={wave.Group} in {Name}");
            if (groupObject == null)
            {
                return false;
            }

            foreach (var (enumGOID, groupMembership) in groupObject.Members)
            {
                var goData = Scene2d.Active.GetGameObjectDataByID(enumGOID);
                if (goData != null && ShouldCountWaveObject(goData.GameObject))
                {
                    return false;
                }
            }

            // no ememy
            return true;
        }

        private bool InternalStartWave()
        {
            // Blockers from the previous wave that still count stay in _waveContent, so they keep
            // holding the next transition.
            CleanupWave();

            var wave = CurrentWave;
            if (wave == null)
            {
                return false;
            }

            var group = wave.Group.GetGroup();

            if (group != null)
            {
                var isIntroWave = wave == IntroWave;

                // A wave whose group already served an earlier wave in this block is listed in
                // _duplicateWaveIndexes. It cannot reuse the scene objects, so its content is
                // spawned from the instanced pool instead. The intro wave always uses the scene
                // objects.
                if (isIntroWave || !_duplicateWaveIndexes.Contains(_currentWaveIndex))
                {
                    _gameObjectsToPostReset.Clear();
                    var scene = Scene2d.Active;
                    foreach (var (enumGOID, groupMembership) in group.Members)
                    {
                        var go = scene.GetGameObjectDataByID(enumGOID);
                        if (go != null)
                        {
                            var goGo = go.GameObject;
                            _waveContent.Add(goGo);

                            // StartActive members are already live, so they only receive Activate,
                            // without being reset.
                            if (!wave.StartActive)
                            {
                                if ((goGo is CutscenePlayer) == false
                                    && (goGo is Boss) == false)
                                {
                                    // not doing it for scripted sequences nor bosses
                                    Assert.Throw(!goGo.Active, $"Wave wants to reset & activate {goGo.Name} but it is already active! Is it a member of two (or more) groups that can both be active at the same time?\n\nGroup={group.Name}\nScene={Scene.PlayfieldPath}\nCamBlock={Name}");
                                }

                                goGo.Reset();
                                goGo.Active = true;
                                _gameObjectsToPostReset.Add(goGo);
                            }

                            MessageSystem.Singleton.SendMessageTo(this, goGo, (int)MessageType.Activate);
                        }
                    }

                    // call postreset after all is initialized
                    foreach (var goGo in _gameObjectsToPostReset)
                    {
                        goGo.PostReset();
                    }

                    _gameObjectsToPostReset.Clear();

                    if (Role == NetworkRole.Authority)
                    {
                        if (isIntroWave)
                        {
                            SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.IntroWaveStarted, null, true);
                        }
                        else
                        {
                            SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.WaveStarted, new IntNetworkMessageExtraInfo(_currentWaveIndex), true);
                        }
                    }
                }
                else if (HasAuthority)
                {
                    // On the client this message runs CleanupWave, and only the host spawns pooled
                    // content. The loop below sends every entry of _waveContent, including
                    // blockers carried over from the previous wave, so the client's list matches.
                    SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.WaveStarted, new IntNetworkMessageExtraInfo(_currentWaveIndex), true);

                    var newContent = new List<GameObject2d>();
                    GameObjectPoolManager.Singleton.SpawnInstancedGroup(group, newContent, true, true);
                    _waveContent.AddRange(newContent);
                    foreach (var go in _waveContent)
                    {
                        SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.CameraBlockTriggerRemoteAddToWave, new GameObjectNetworkMessageExtraInfo(go), true);
                    }

                    foreach (var go in newContent)
                    {
                        if (!wave.StartActive)
                        {
                            go.GameObject.Active = true;
                        }

                        MessageSystem.Singleton.SendMessageTo(this, go.GameObject, (int)MessageType.Activate);
                    }
                }

                // Enemy ranks are reapplied after each Survival wave has been activated.
                if (HasAuthority && GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    var ctx = (ContextManager.Singleton.CurrentContext as SurvivalContext);
                    ctx.Manager.ApplyEnemyRanks();
                }
            }

            // setup the wait if there is

            if (wave.DelayToNextWave > 0)
            {
                // A wave with no member that counts as blocking would pass the enemy threshold at
                // once. The flag keeps StateActive waiting until DelayToNextWave runs out.
                _forceDelayNextWave = ShouldWaveForceDelayNext(wave);
                _delayNextWaveTimer = wave.DelayToNextWave;
            }

            return true;
        }

        public void AddToWave(GameObject2d obj)
        {
            _waveContent.Add(obj);

            if (HasAuthority)
            {
                SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.CameraBlockTriggerRemoteAddToWave, new GameObjectNetworkMessageExtraInfo(obj), true);
            }
        }

        public override bool EditProperty(string propertyName, Vector2 mousePos, GameObjectHandle linkedObject)
        {
            var go = (GameObject2d)linkedObject;
            if (go != null)
            {
                // Only pickups are accepted as the object to free when waves are done.
                if(go is Pickup)
                {
                    CameoToFreeHandle = linkedObject;
                    return true;
                }
            }

            return false;
        }

        public bool ShouldCountWaveObject(GameObject2d go)
        {
            if (go != null)
            {
                var waveInfo = go as ICameraBlockWaveObject;
                if (waveInfo != null)
                {
                    // Inactive objects count only when they declare they can block while inactive.
                    if (go.Active || waveInfo.CanBlockCameraWhenInactive)
                    {
                        return waveInfo.IsBlockingWaveCompletion;
                    }
                }
            }

            return false;
        }

        public static WaveDifficulty GetCurrentDifficulty()
        {
            // Note : those cameraBlock are added, to allow some enemies to appear only when number of active players are met.
            var playerCount = PlayerManager.Singleton.Players.Count;
            if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                // Survival uses the highest player count reached, so players leaving do not lower
                // the waves.
                playerCount = GameInfo.Singleton.SurvivalHighestPlayerCount;
            }

            // Player count is clamped to MaxPlayers. Zero or one player maps to One, two or three
            // to TwoOrThree, and anything higher to FourOrMore.
            switch (ParisMath.Clamp(playerCount, 0, EngineSettings.Singleton.MaxPlayers))
            {
                case 0:
                case 1:
                    return WaveDifficulty.One;
                case 2:
                case 3:
                    return WaveDifficulty.TwoOrThree;
                default:
                    return WaveDifficulty.FourOrMore;
            }
        }

        public void TriggerBlock()
        {
            // Only an idle, active block on the authority can be triggered.
            if (HasAuthority && Active && _fsm.IsInState((byte)States.Idle))
            {
                var cam = (Scene2d.Active.CurrentCamera as BeatEmUpCamera);
                if (cam == null)
                    return;

                // The block activates only if the camera accepts it. A camera already held by
                // another block can refuse.
                if (cam.TriggerCameraBlock(this))
                {
                    _fsm.ChangeState((byte)States.Activating);
                }
            }
        }

        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // ReadPacket must read these fields in the same order: state, difficulty, wave count
            // with Disabled flags, index, then the Active-only fields.
            packetWriter.Write(_fsm.CurrentState);
            packetWriter.Write((byte)_difficulty);

            packetWriter.Write(Waves.Count);
            foreach (var wave in Waves)
            {
                packetWriter.Write(wave.Disabled);
            }

            packetWriter.Write(_currentWaveIndex);

            if (_fsm.IsInState((byte)States.Active))
            {
                packetWriter.Write(_forceDelayNextWave);

                packetWriter.Write(_waveContent.Count);
                foreach (var go in _waveContent)
                {
                    NetworkHelper.WriteGORef(packetWriter, go);
                }
            }

            base.WritePacket(packetWriter, forGameSync);
        }

        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            var fsmState = (States)packetReader.ReadByte();
            // The state changes before the other fields are read, so enter handlers run on old
            // data. The difficulty read next replaces the one StateActivating computes on enter.
            _fsm.ChangeState((byte)fsmState);
            _difficulty = (WaveDifficulty)packetReader.ReadByte();

            var nbWaves = packetReader.ReadInt32();
            Assert.Throw(nbWaves == Waves.Count, "Sanity check failed.");
            for (var i = 0; i < nbWaves; i++)
            {
                var disabled = packetReader.ReadBoolean();
                // Guards against a wave count mismatch so extra flags are still consumed without
                // indexing past Waves.
                if (i < Waves.Count)
                {
                    Waves[i].Disabled = disabled;
                }
            }

            _currentWaveIndex = packetReader.ReadInt32();

            // The Active-only fields are present only when the sent state is Active, matching the
            // condition in WritePacket.
            if (fsmState == States.Active)
            {
                _forceDelayNextWave = packetReader.ReadBoolean();
                var waveContentCount = packetReader.ReadInt32();
                _waveContent.Clear();
                for (var i = 0; i < waveContentCount; i++)
                {
                    var go = NetworkHelper.ReadGORef(packetReader, null);
                    if (go != null)
                    {
                        _waveContent.Add(go);
                    }
                }
            }

            return base.ReadPacket(packetReader, forGameSync);
        }

        public override Rectangle GetSelectionZone()
        {
            var r = ZoneAtWorldPos;
            // Zones 2 units wide or less get a 10x10 box so they can still be selected in the
            // editor.
            if (r.Width <= 2)
            {
                r.Width = 10;
                r.Height = 10;
            }

            return r;
        }

        private void LogInfo(bool verbose)
        {
            if (!verbose && !ShouldLogCrashInfo)
            {
                return;
            }

            if (_fsm.IsInState((byte)States.Active))
            {
                if (_currentWaveIndex < 0 || _currentWaveIndex >= Waves.Count)
                {
                    return;
                }

                var useWaveEnemyTypeTracking = Waves[_currentWaveIndex].EnemyThresholdToNextWave > 0;
                var objectCount = 0;
                foreach (var go in _waveContent)
                {
                    if (ShouldCountWaveObject(go))
                    {
                        objectCount++;
                    }
                }
            }
        }

        public override void LogDump()
        {
            base.LogDump();

            LogInfo(true);
        }

        public override void LogCrashInfo()
        {
            base.LogCrashInfo();

            LogInfo(false);
        }

        #region FSM

        public void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (HasAuthority)
                        {
                            var checkTrigger = true;

                            if (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.ManuallyTriggerCameraBlocks)
                            {
                                checkTrigger = false;
                            }

                            if (checkTrigger)
                            {
                                var cam = (Scene2d.Active.CurrentCamera as BeatEmUpCamera);
                                // Proximity triggering only runs when the scene has no
                                // WaypointContainer. Otherwise the block is triggered through
                                // TriggerBlock, for example from OnTriggered.
                                if (cam != null && _waypointContainer == null)
                                {
                                    if (cam.CameraBlock == null || cam.CameraBlock == this)
                                    {
                                        var playerPos = cam.CenterPos;
                                        // The camera centre must be 96 units inside the zone on
                                        // each axis before the block triggers.
                                        var marginHalf = new Vector2(96, 96);
                                        var zone = ZoneAtWorldPos.InflateExt(-marginHalf);
                                        if (zone.Contains(playerPos))
                                        {
                                            TriggerBlock();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        public void StateActivating(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Difficulty is fixed when the block activates. Players joining or leaving
                    // afterwards do not change which waves play.
                    _difficulty = GetCurrentDifficulty();

                    GroupHorizontalWanderManager.WanderScreenOffsetPositionTop = this.WanderScreenOffsetPositionTop;
                    GroupHorizontalWanderManager.WanderScreenOffsetPositionMiddle = this.WanderScreenOffsetPositionMiddle;
                    GroupHorizontalWanderManager.WanderScreenOffsetPositionBottom = this.WanderScreenOffsetPositionBottom;

                    _localTimer = DelayStart;

                    if (HasAuthority)
                    {
                        // The linked pickup cannot be taken while the block runs; StateDone
                        // collects it.
                        if (CameoToFreeHandle.Id != Guid.Empty)
                        {
                            var cameoPickup = CameoToFreeHandle.Object as CameoPickup;
                            cameoPickup.PickupDisabled = true;
                        }

                        if (Role == NetworkRole.Authority)
                        {
                            SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.CameraBlockTriggerActivating, null, true); 
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if(HasAuthority)
                        {
                            // Manually managed blocks skip the zone check and go straight to
                            // Active. They end only through EndManually.
                            if (IsManagedManually)
                            {
                                _fsm.ChangeState((byte)States.Active);
                                break;
                            }

                            var cam = (Scene2d.Active.CurrentCamera as BeatEmUpCamera);
                            if(cam != null)
                            {
                                // DelayStart counts down before the zone check; StartActive and
                                // auto-scroll levels also wait for it.
                                if (_localTimer > 0)
                                {
                                    _localTimer -= deltaTime;
                                    return;
                                }

                                var playerPos = cam.CenterPos;
                                // The camera centre must sit inside the zone shrunk by half the
                                // resolution minus 24. For example, 640x360 gives a margin of
                                // 296x156, so nearly the whole screen is inside the zone.
                                // StartActive and auto-scroll levels skip this check.
                                var marginHalf = EngineSettings.Singleton.GameResolution / 2f - new Vector2(24, 24);
                                var zone = ZoneAtWorldPos.InflateExt(-marginHalf);

                                if (StartActive || _isAutoScrollLevel || zone.Contains(playerPos))
                                {
                                    Assert.Throw(_waveContent.Count <= 0, "Starting but already wave content.");

                                    // -1 makes GetNextWaveIndex start testing at wave 0.
                                    _currentWaveIndex = -1;
                                    var startState = StartWave();
                                    if (startState)
                                    {
                                        _fsm.ChangeState((byte)States.Active);
                                    }
                                    else
                                    {
                                        _fsm.ChangeState((byte)States.Done);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        public void StateActive(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    SendMessageAll((int)global::Paris.GameMessageType.CameraTriggerWaveStart);
                    break;
                case FSM.StateStep.Tick:
                    // The timer runs on every peer, but only the authority acts on it.
                    _delayNextWaveTimer -= deltaTime;

                    if (HasAuthority)
                    {
                        if (IsManagedManually)
                        {
                            break;
                        }

                        var delayToNextWaveExpired = true;
                        var wave = CurrentWave;

                        if (wave != null)
                        {
                            var enemyCount = 0;
                            foreach (var go in _waveContent)
                            {
                                if (ShouldCountWaveObject(go))
                                {
                                    enemyCount++;
                                }
                            }

                            // In Survival the last wave ignores EnemyThresholdToNextWave, so every
                            // blocker must be cleared before the block ends.
                            var isLastWave = (GameInfo.Singleton.GameMode == GameMode.Survival && !HasNextWave());

                            var threshold = isLastWave ? 0 : wave.EnemyThresholdToNextWave;

                            // The next wave starts once no more than `threshold` blockers remain
                            // and no forced delay is pending. For example, with threshold 2, three
                            // enemies keep the wave going and two let it advance. An expired
                            // DelayToNextWave timer overrides both.
                            if (enemyCount > threshold || _forceDelayNextWave)
                            {
                                delayToNextWaveExpired = false;
                            }

                            if (wave.DelayToNextWave > 0 && _delayNextWaveTimer <= 0)
                            {
                                delayToNextWaveExpired = true;
                            }
                        }

                        var cameraObject = (Scene2d.Active.CurrentCamera as BeatEmUpCamera);
                        // Progression only happens while the camera is held by this block, even
                        // after the wave conditions are met.
                        if (delayToNextWaveExpired && cameraObject != null && cameraObject.CameraBlock == this)
                        {
                            // While the CameraBlockDebug cheat is active, waves only advance
                            // through these keys. Every branch returns before the normal StartWave
                            // below, so a cleared wave waits for input.
                            if (CheatManager.Singleton.IsActive((int)CheatType.CameraBlockDebug))
                            {
                                var input = InputManagerBase.Singleton;
                                if (input.IsKeyPressed(Keys.LeftShift) || input.IsKeyPressed(Keys.RightShift))
                                {
                                    if (input.IsKeyJustPressed(Keys.Home))
                                    {
                                        _currentWaveIndex = -1;
                                        StartWave();
                                        return;
                                    }
                                }
                                if (input.IsKeyPressed(Keys.LeftShift) || input.IsKeyPressed(Keys.RightShift))
                                {
                                    if (input.IsKeyJustPressed(Keys.End))
                                    {
                                        _currentWaveIndex = Waves.Count;
                                        _fsm.ChangeState((byte)States.Done);
                                        return;
                                    }
                                }

                                // PageDown lowers the index by one and StartWave raises it again,
                                // so the current wave restarts. For example, index 3 becomes 2,
                                // then the next eligible index from 3 is picked. PageUp moves on
                                // to the next eligible wave.
                                if (input.IsKeyJustPressed(Keys.PageDown))
                                {
                                    _currentWaveIndex--;
                                    StartWave();
                                    return;
                                }
                                else if (input.IsKeyJustPressed(Keys.PageUp))
                                {
                                    StartWave();
                                    return;
                                }

                                return;
                            }

                            // Marks the intro wave as played so the next StartWave advances the
                            // index.
                            if (wave == IntroWave)
                            {
                                _hasPlayedIntroWave = true;
                            }

                            var startState = StartWave();
                            if (!startState)
                            {
                                _fsm.ChangeState((byte)States.Done);
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    SendMessageAll((int)global::Paris.Game.GameNetworkMessageType.CameraBlockEnd);
                    break;
            }
        }

        public void StateDone(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The wander offsets are shared static values; clearing them stops this
                    // block's settings from leaking into later groups.
                    GroupHorizontalWanderManager.WanderScreenOffsetPositionTop = 0;
                    GroupHorizontalWanderManager.WanderScreenOffsetPositionMiddle = 0;
                    GroupHorizontalWanderManager.WanderScreenOffsetPositionBottom = 0;

                    if (HasAuthority)
                    {
                        ToggleEndOfBlock(true);

                        if (CameoToFreeHandle.Id != Guid.Empty)
                        {
                            var cameoPickup = CameoToFreeHandle.Object as CameoPickup;
                            cameoPickup.Collect();
                        }

                        // Sending the final index lets clients move to Done through
                        // ForceStartWaveCameraBlock.
                        if(Role == NetworkRole.Authority)
                            SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.CameraBlockTriggerDone, new IntNetworkMessageExtraInfo(_currentWaveIndex), true);
                    }

                    // With NeverUnlockCamera the camera stays locked, so the music change is
                    // skipped.
                    if (!NeverUnlockCamera)
                    {
                        Scene2d.Active.PlayMusic(false);
                    }
                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        #endregion
    }
}
