/*
 * Runs a cutscene loaded from a content path as a scene object, through a three-state machine:
 * Idle, Playing and Finished. Reset either starts it at once or leaves it in Idle. Idle starts it
 * when this side may start and audio is ready, or on a client after a five-second fail-safe.
 * Entering Playing starts the cutscene, Playing ticks and renders it until it reports done, and
 * entering Finished flags a network sync. Over the network the host is the authority: it writes
 * the state and, while playing, the cutscene data. Clients apply the state and fast-forward when
 * it ends. Wave completion stays blocked until Finished.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.System.Networking;
using System.ComponentModel;
using System.IO;
using CalteRia.Graphics;
using Paris.System.FSM;
using CalteRia.Data;
using System.Linq.Expressions;
using CalteRia.System.Helper;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    public class CutscenePlayer : GameObject2d, ICameraBlockWaveObject, IGameObject, ICutsceneController
    {
        /// <summary>
        /// Byte-backed, so each state is cast to byte for the FSM and written as a single byte in
        /// packets.
        /// </summary>
        enum States : byte
        {
            Idle,
            Playing,
            Finished,
        }

        private Cutscene _cutscene;
        public Cutscene Cutscene { get { return _cutscene; } }

        private string _cutscenePath;
        /// <summary>
        /// The states are added in Init. Tick, Render and the packet code all read its current
        /// state.
        /// </summary>
        private FSM _fsm = new FSM();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Should the game send a Cutscene Lock message to the player/other objects, or just play on its own?")]
        public bool CanSendCutsceneLock { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Does the cutscene takeover the camera")]
        public bool TakeoverCamera { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Fade out level music.")]
        public bool FadeOutMusicOnStart { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Rendered as overlay.")]
        public bool RenderedAsOverlay { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Host sends cutscene end.")]
        public bool HostSendCutsceneEnd { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Does the cutscene prevents KO players from going GameOver?")]
        public bool IsPausingPlayerKO { get; set; } = false;

        public bool NetworkHostSynched { get; set; } = true;
        /// <summary>
        /// Static, so it applies to every cutscene player. When true and the scene has a non-zero
        /// forced spawn position, Reset deactivates the player.
        /// </summary>
        public static bool ForceSpawnPositionShouldSkipCutscene { get; set; } = true;
        public bool StartOnReset { get; set; } = false;
        /// <summary>
        /// Lets a non-authority instance start from Idle by itself, and also allows Reset to call
        /// Start on such an instance.
        /// </summary>
        public bool CanStartWithoutAuthority { get; set; } = false;
        /// <summary>
        /// When true, the fade rectangle starts at (0,0) instead of following the scene camera.
        /// </summary>
        public bool IgnoreSceneCamera { get; set; } = true;
        /// <summary>
        /// Holds the seconds a client waits in Idle before starting on its own. It is armed only in
        /// Idle's constructor and cleared on Reset.
        /// </summary>
        private float _clientFailSafeTimer = 0.0f;

        [CutscenePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Cutscene Data")]
        public string CutscenePath
        {
            get { return _cutscenePath; }
            set
            {
                // The value is normalised by the helper before it is stored. A null or empty
                // result leaves any previously loaded cutscene in place.
                _cutscenePath = Helpers.ValidatePath(value);
                if (!string.IsNullOrEmpty(_cutscenePath))
                {
                    _cutscene = ContextManager.Singleton.LoadContent<Cutscene>(_cutscenePath);

                    if(_cutscene != null)
                    {
                        // Gives the loaded cutscene a back-reference to this player.
                        _cutscene.SetCutscenePlayer(this);
                    }
                }
            }
        }

        public float RenderPriority { get; set; }

        public float Time { get; set; }

        public Color BackgroundColor { get; set; }
        public ColorFadeFX FadeFX { get; private set; }

        public CutscenePlayer()
        {
            FadeFX = new ColorFadeFX() { Priority = 0.0f };
            BackgroundColor = Color.Black;
        }

        /// <summary>
        /// Requires a loaded cutscene. It walks actions in order and returns true when an easing
        /// translation or teleport action targets a cast whose object is a GameCamera2d. The scan
        /// stops at the first blocking action, but that action is checked for a camera move before
        /// the blocking test.
        /// </summary>
        public bool MovesCameraOnStart
        {
            get
            {
                foreach (var cs in _cutscene.Actions())
                {
                    if (cs is EasingTranslationAction || cs is global::CalteRia.Cutscenes.TeleportCutsceneAction)
                    {
                        if (_cutscene.GetCastInstance(cs.Cast) is GameObjectCutsceneCast c && c.GameObject != null && c.GameObject is GameCamera2d)
                            return true;
                    }

                    if (cs.IsBlocking)
                        return false;
                }

                return false;
            }
        }

        public override NetworkRole Role
        {
            get
            {
                // The host owns the object and every other peer simulates it.
                return global::CalteRia.System.Networking.NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy;
            }
        }

        public override NetworkRole RemoteRole
        {
            get
            {
                // When connected, the remote role is the opposite of the local one. Otherwise the
                // base value applies.
                if (global::CalteRia.System.Networking.NetworkManagerBase.Singleton.IsConnected)
                    return global::CalteRia.System.Networking.NetworkManagerBase.Singleton.IsHost ? NetworkRole.SimulatedProxy : NetworkRole.Authority;
                return base.RemoteRole;
            }
        }

        public override bool ShouldGameSync => true;
        public override bool SendReliable => true;
        public override bool NeedsVisibilityCheck => false;

        public bool CanBlockCameraWhenInactive => false;

        /// <summary>
        /// Stays true in Idle as well as Playing, so an unstarted cutscene also holds up the wave.
        /// </summary>
        public bool IsBlockingWaveCompletion => !_fsm.IsInState((byte)States.Finished);

        public bool IsDone { get { return _fsm.IsInState((byte)States.Finished); } }
        /// <summary>
        /// The FSM can still be in Playing for one tick after the cutscene reports done. This
        /// property already returns false in that window.
        /// </summary>
        public bool IsPlaying { get { return _fsm.IsInState((byte)States.Playing) && !Cutscene.IsDone; } }

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Does nothing without a cutscene. Only the first music action found is preloaded.
        /// Entering Playing is what starts the cutscene, in that state's constructor.
        /// </summary>
        public void Start()
        {
            // Preload stuff
            if (_cutscene != null)
            {
                ForceNetworkSync = HasAuthority && NetworkHostSynched; // NetworkHostSynched is only coherent when authority; since Start can be called by Proxies, this ensures sync only when it should be

                foreach(var cs in _cutscene.Actions())
                {
                    if(cs is PlayMusicCutsceneAction p)
                    {
                        p.PreloadMusic();
                        break;
                    }
                }

                _fsm.ChangeState((byte)States.Playing);
            }
        }

        /// <summary>
        /// Replaces the cutscene and sets its back-reference without calling Init or changing the
        /// FSM state.
        /// </summary>
        public void SetCutScene(Cutscene cs)
        {
            _cutscene = cs;
            _cutscene.SetCutscenePlayer(this);
        }

        /// <summary>
        /// Starts the cutscene directly with a null argument, then requests the Playing state.
        /// </summary>
        public void Run()
        {
            if (_cutscene != null)
            {
                Cutscene.Start(null, true);
                _fsm.ChangeState((byte)States.Playing);
            }
        }

        public void Continue(int chapter, int action)
        {
            if (_cutscene != null)
            {
                // Resumes from the given chapter and action index rather than from the beginning.
                Cutscene.Continue(chapter, action, null, true);
                _fsm.ChangeState((byte)States.Playing);
            }
        }

        public void Stop(bool fastForwardThroughCutscene = false)
        {
            // Passes int.MaxValue as the fast-forward target so no action index is out of reach.
            if (fastForwardThroughCutscene)
                _cutscene.FastForwardTo(int.MaxValue);

            BackgroundColor = Color.Black;
            _fsm.ChangeState((byte)States.Finished);
        }

        public override void Init()
        {
            base.Init();

            // The states are added in enum order: Idle, Playing, Finished.
            _fsm.Init();
            _fsm.AddState(StateIdle);
            _fsm.AddState(StatePlaying);
            _fsm.AddState(StateFinished);

            if (Cutscene != null)
            {
                Cutscene.Init();
            }
            Time = 0;
        }

        public override void Uninit()
        {
            base.Uninit();

            _fsm.Uninit();
            if (Cutscene != null)
            {
                Cutscene.Uninit();
            }
        }

        /// <summary>
        /// Applies only outside the editor, with an active scene, to a player that starts active,
        /// and only when no forced spawn position is set and locking is allowed.
        /// </summary>
        void ApplyLockIfLevelStartCutscene()
        {
            if (!ContextManager.Singleton.EditorMode && Scene2d.Active != null && StartActive)
            {
                if (Scene2d.ForcedSpawnPos == Vector3.Zero)
                    if (CanSendCutsceneLock)
                        Scene2d.Active.RequestSpawnerDisabled(this);
            }
        }

        public override void Reset()
        {
            // Runs before the skip check below, so it uses the StartActive value from before this
            // reset.
            ApplyLockIfLevelStartCutscene();

            _clientFailSafeTimer = 0.0f;
            base.Reset();

            FadeFX.Reset();
            if (Cutscene != null)
            {
                // The flag is copied on every reset, so a changed instance property reaches the
                // cutscene.
                Cutscene.CanSendCutsceneLock = CanSendCutsceneLock;
                Cutscene.Reset();
            }

            Time = 0;

            // Skips the cutscene when a forced spawn position is set (and the static flag allows
            // it) or when level-start cutscenes are disabled. The object is deactivated in both
            // cases.
            if ((ForceSpawnPositionShouldSkipCutscene && Scene2d.ForcedSpawnPos != Vector3.Zero) || GameInfoBase.Singleton.IsLevelStartCutsceneDisabled)
            {
                StartActive = false;
                Active = false;
            }

            // Otherwise the player waits in Idle, whose constructor arms the client fail-safe
            // timer.
            if (StartOnReset && (HasAuthority || CanStartWithoutAuthority) && StartActive)
            {
                Start();
            } else
            {
                _fsm.SetState((byte)States.Idle);
            }
        }

        public void ResetCast(CutsceneCast cast)
        {
            if (Cutscene != null)
            {
                Cutscene.ResetCast(cast);
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _fsm.Tick(deltaTime);
            // The FSM ticks before the fade, so a state entered this frame can start a fade that
            // advances in the same tick.
            FadeFX.Tick(deltaTime);
        }

        public override void Render()
        {
            base.Render();
            _fsm.Render();

            Vector2 camPos = Vector2.Zero;
            // For example, with the camera at (100,50) and a 320x180 resolution, the fade covers
            // (100,50) to (420,230).
            if (!IgnoreSceneCamera && Scene2d.Active != null && Scene2d.Active.CurrentCamera != null)
            {
                camPos = Scene2d.Active.CurrentCamera.Position2D;
            }

            FadeFX.Render(camPos, camPos + EngineSettings.Singleton.GameResolution);
        }

        public override void RenderOverlay()
        {
            base.RenderOverlay();
            if (RenderedAsOverlay)
            {
                // Overlay drawing happens only while Playing and uses the active scene's camera
                // position as the origin.
                if (Cutscene != null && _fsm.IsInState((byte)States.Playing))
                    Cutscene.Render(Scene2d.Active.CurrentCamera.Position, RenderPriority);
            }
        }

        public override void RenderEditor()
        {
            if (Cutscene != null)
            {
                // In the editor, the cutscene is drawn at the object's position. Without one, a
                // half-transparent cyan box marks the selection zone.
                Cutscene.Render(Position, RenderPriority);
            }
            else
            {
                Renderer.Singleton.DrawBox(GetSelectionZone(), ColorHelper.WithAlpha(Color.DarkCyan, 0.5f));
            }

            base.RenderEditor();
        }

        public override void RenderDebug()
        {
            base.RenderDebug();
        }

        public override string GetEditorTexture()
        {
            return "Editor\\Objects\\clapperboard";
        }

        public override Rectangle GetSelectionZone()
        {
            // A 64x64 square centred on the object's position.
            Rectangle r = new Rectangle((int)Position.X - 32, (int)Position.Y - 32, 64, 64);
            return r;
        }

        /// <summary>
        /// Writes, in order: a bool, the state byte if that bool is true, a bool, the cutscene data
        /// if that bool is true, then the base payload. ReadPacket consumes the same layout.
        /// </summary>
        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // A game sync always carries the state. Other packets carry it only when the FSM has
            // changed.
            bool hasState = forGameSync || _fsm.HasChanged;

            packetWriter.Write(hasState);
            if (hasState)
            {
                packetWriter.Write(_fsm.CurrentState);
            }

            // Cutscene data is included only while Playing.
            bool hasCutsceneData = _fsm.CurrentState == (byte)States.Playing;

            packetWriter.Write(hasCutsceneData);
            if (hasCutsceneData)
                _cutscene.WritePacket(packetWriter);

            base.WritePacket(packetWriter, forGameSync);
        }

        /// <summary>
        /// The requested state is not examined. Once Finished, only a game sync can move the player
        /// to another state.
        /// </summary>
        public bool CanNetworkChangeToState(byte newState, bool forGameSync)
        {
            if (_fsm.IsInState((byte)States.Finished) && !forGameSync)
                return false;

            return true;
        }

        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            // Captured before the new state is applied, so a Playing-to-Finished change within
            // this packet can be detected below.
            bool playing = IsPlaying;

            bool hasState = packetReader.ReadBoolean();
            if(hasState)
            {
                byte newState = packetReader.ReadByte();
                bool shouldChange = CanNetworkChangeToState(newState, forGameSync);

                // Applied only when the remote side is the authority, the state differs, and the
                // guard allows the change.
                if (RemoteRole == NetworkRole.Authority && _fsm.CurrentState != newState && shouldChange)
                    _fsm.ChangeState(newState);
            }

            // If the cutscene was playing here, or this is a full sync, and it is now Finished,
            // the remaining actions are fast-forwarded. StateFinished ignores this re-entry
            // because the previous state is already Finished.
            if ((playing || forGameSync) && IsDone)
                Stop(true);

            bool hasCutscene = packetReader.ReadBoolean();
            // The cutscene payload is read after Stop, so its data lands on the fast-forwarded
            // cutscene.
            if (hasCutscene)
                _cutscene.ReadPacket(packetReader);

            return base.ReadPacket(packetReader, forGameSync);
        }

        private void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Only clients that cannot start on their own get the five-second
                        // fail-safe.
                        if (!HasAuthority && !CanStartWithoutAuthority)
                            _clientFailSafeTimer = 5.0f;
                        break;
                    }

                case FSM.StateStep.Tick:
                    {
                        // Treats audio as ready when the audio manager is initialised or sound is
                        // disabled.
                        bool audioInit = AudioManager.Singleton.IsInitialized || AudioManager.NoSound;

                        if ((HasAuthority || CanStartWithoutAuthority) && audioInit)
                        {
                            Time = 0;
                            Start();
                        }
                        else if(audioInit && _clientFailSafeTimer > 0.0f)
                        {
                            _clientFailSafeTimer -= deltaTime;
                            if(_clientFailSafeTimer <= 0.0f)
                            {
                                Time = 0;
                                Start();
                            }
                        }

                        break;
                    }
            }
        }

        private void StatePlaying(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (Cutscene != null)
                        {
                            // Outside the editor, the cutscene is started with this player as its
                            // controller. In the editor it is only rendered.
                            if (!ContextManager.Singleton.EditorMode)
                                Cutscene.Start(this, true);
                        }

                        BackgroundColor = Color.Black;
                        Time = 0;
                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        if (Cutscene != null)
                        {
                            // On the tick the cutscene reports done, the player moves to Finished
                            // and skips that tick's update and time advance.
                            if (Cutscene.IsDone)
                            {
                                _fsm.ChangeState((byte)States.Finished);
                                break;
                            }

                            Cutscene.Tick(deltaTime);
                        }
                        Time += deltaTime;
                        break;
                    }
                case FSM.StateStep.Render:
                    {
                        if (Cutscene != null)
                        {
                            // The full-screen background box is drawn only in a cutscene context,
                            // before the cutscene, so it sits behind it.
                            if(ContextManager.Singleton.CurrentContext is CutsceneContext)
                            {
                                Renderer.Singleton.DrawBox(new Rectangle(0, 0, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y), BackgroundColor);
                            }
                            // Overlay players draw in RenderOverlay instead.
                            if (!RenderedAsOverlay)
                                Cutscene.Render(Position, RenderPriority);
                        }
                        break;
                    }
            }
        }

        private void StateFinished(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Re-entering Finished, for example through Stop from ReadPacket, does not
                        // raise a second sync request.
                        if(_fsm.PreviousState != (byte)States.Finished)
                            ForceNetworkSync = HasAuthority && NetworkHostSynched && HostSendCutsceneEnd;
                        break;
                    }
            }
        }
    }
}
