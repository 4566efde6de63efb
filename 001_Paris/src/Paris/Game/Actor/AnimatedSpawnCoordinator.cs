/*
 * Stages the appearance of an enemy spawner through three states: idle, pre-spawn and post-spawn.
 * Setup binds it to the owning EnemySpawn. During pre-spawn the owner's body and activity are
 * switched off while the coordinator waits for a fixed time or for its own animation to finish.
 * Post-spawn then restores the owner, plays optional animations, shakes the camera and briefly
 * freezes the owner and both animators. The FSM runs inside the PreTick, Tick and PostTick
 * overrides, and only the authority leaves pre-spawn on its own; other peers follow the state byte
 * carried in packets. Setup must run before StartSpawning or InitializeSpawning, since those paths
 * dereference the owner.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Graphics.Animations;
using CalteRia.GameObject;
using CalteRia.System.Networking;
using CalteRia.Graphics.Playfield;
using Paris.System.FSM;
using System.ComponentModel;
using System.IO;
using Input = Paris.System.Input;

namespace Paris.Game.Actor
{
    public class AnimatedSpawnCoordinator : AnimatedGameObject
    {
        /// <summary>
        /// The (int) casts of State used with this machine rely on states being added in enum
        /// order, which is the order AddStates uses.
        /// </summary>
        protected FSM _fsm = new FSM();

        /// <summary>
        /// Both owner fields stay null until Setup runs. _owner is the owner's GameObject cast to
        /// EnemySpawn.
        /// </summary>
        protected GameObjectData _ownerData;
        protected EnemySpawn _owner;

        /// <summary>
        /// Seconds left in the current timed phase: the fixed pre-spawn duration, or the post-spawn
        /// freeze. Zero means no countdown is running.
        /// </summary>
        protected float _timer = 0;

        protected Vector3 _offset = Vector3.Zero;

        protected enum State
        {
            Idle,
            PreSpawning,
            PostSpawning,
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public AnimationID IdleAnim { get; set; } = new AnimationID("");
        
        /// <summary>
        /// Any value of zero or below makes pre-spawn end when the main Animator reports Finished.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("(Optional) Fixed time duration for the Pre Spawn phase. If left to 0, will use the PreSpawn animation as duration.")]
        public float PreSpawnDuration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public AnimationID PreSpawnAnim { get; set; } = new AnimationID("");
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public AnimationID PostSpawnAnim { get; set; } = new AnimationID("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public AnimationID PostSpawnOverlayAnim { get; set; } = new AnimationID("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public Vector2 ShakeIntensity { get; set; } = new Vector2(3f, 3f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public float ShakeDuration { get; set; } = 0.25f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public float FreezeDuration { get; set; } = 0.17f;

        /// <summary>
        /// Setup adds this to the owner's position. For example, an owner at (100, 50, 0) with
        /// offset (0, -20, 0) places the coordinator at (100, 30, 0).
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animated Spawn Coordinator")]
        [Description("")]
        public Vector3 Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                if (_owner != null)
                {
                    // Force position to update using the offset
                    _owner.Position = _owner.Position;
                }
            }
        }

        // -------------------------------------------------------- //
        // Generic AnimatedSpawnCoordinator methods implementations //
        // -------------------------------------------------------- //

        protected AnimatedObject2d _overlayAnimator;

        /// <summary>
        /// Keeps the overlay's visibility in step with this object; the setter assumes Init has
        /// already created the overlay animator.
        /// </summary>
        public override bool IsVisibleOnScreen
        {
            get => base.IsVisibleOnScreen;
            protected set
            {
                base.IsVisibleOnScreen = value;
                _overlayAnimator.IsVisibleOnScreen = value;
            }
        }

        /// <summary>
        /// Returns true in both Idle and PreSpawning, so a wave waits until post-spawn has been
        /// entered.
        /// </summary>
        public bool IsBlockingWaveCompletion { get => !_fsm.IsInState((int)State.PostSpawning); }

        public override NetworkRole Role
        {
            // If spawner, always the host.
            get => NetworkManagerBase.Singleton.IsHost
                ? NetworkRole.Authority
                : base.Role;
        }

        /// <summary>
        /// Because a state change on the authority forces an update, peers receive every transition
        /// even when nothing else changed.
        /// </summary>
        public override bool ShouldUpdateNetwork
        {
            // Always update if the Playfield (i.e. a spawner) instance has authority.
            get => base.ShouldUpdateNetwork || (_fsm.HasChanged && HasAuthority);
        }

        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// States are added only on the first Init so that re-initialising does not register them
        /// twice. The FSM is initialised last, after its states exist. The overlay animator is
        /// rebuilt on every Init from the same animation set.
        /// </summary>
        public override void Init()
        {
            if (!Initialized)
                AddStates();

            base.Init();

            _overlayAnimator = new AnimatedObject2d();
            _overlayAnimator.AnimationSetPath = AnimationSet;
            _overlayAnimator.Init();

            // Set Animation sources
            IdleAnim.Source = Animator;
            // All four IDs, the overlay one included, resolve against the main Animator even
            // though the overlay one is played on the overlay animator.
            PreSpawnAnim.Source = Animator;
            PostSpawnAnim.Source = Animator;
            PostSpawnOverlayAnim.Source = Animator;

            _fsm.Init();
        }

        /// <summary>
        /// Returns to Idle and stops the overlay so no post-spawn overlay stays on screen. The
        /// null-conditional calls cover a Reset that happens before Init.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _timer = 0;
            _overlayAnimator?.Reset();
            _overlayAnimator?.Stop();
            _fsm.SetState((int)State.Idle);
        }

        /// <summary>
        /// Losing focus restarts the whole sequence from Idle.
        /// </summary>
        public override void LoseFocus()
        {
            base.LoseFocus();
            Reset();
        }

        public override void Uninit()
        {
            base.Uninit();
            _fsm.Uninit();
        }

        public override void PreTick()
        {
            base.PreTick();
            _fsm.PreTick();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // The overlay advances before the FSM, so a state change made this tick affects the
            // overlay from the next tick on.
            _overlayAnimator.Tick(deltaTime);
            _fsm.Tick(deltaTime);
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);
            _fsm.PostTick(deltaTime);
        }

        protected void AddStates()
        {
            _fsm.AddState(new FSM.State(StateIdle));
            _fsm.AddState(new FSM.State(StatePreSpawning));
            _fsm.AddState(new FSM.State(StatePostSpawning));
        }

        /// <summary>
        /// The overlay is drawn where this object's animation is, mirrored the same way. Its
        /// priority is offset by a tiny amount so the two draw in a fixed order instead of tying.
        /// </summary>
        public override void Render()
        {
            base.Render();

            if (_overlayAnimator.Visible)
            {
                _overlayAnimator.HorizontalFlipped = HorizontalFlipped;
                Vector3 pos = this.Position + this.AnimationOffset;
                _overlayAnimator.SetPosition(pos);
                float renderPriority = this.GetRenderPriority();
                _overlayAnimator.Render(renderPriority - 0.00001f);
            }
        }

        /// <summary>
        /// A null owner is ignored and the previous binding is kept. If the owner's GameObject is
        /// not an EnemySpawn, the cast throws.
        /// </summary>
        public void Setup(GameObjectData owner)
        {
            if (owner == null)
                return;

            _ownerData = owner;
            _owner = (EnemySpawn)owner.GameObject;
            Scene = _owner.Scene;
            Position = _owner.Position + Offset;
        }

        public void InitializeSpawning()
        {
            // Disable Spawner while coordinating the spawning process.
            _owner.BodyComponent.Enabled = false;
            _owner.StopAnimation();
        }

        /// <summary>
        /// Only Idle can start the sequence, so repeated calls during or after spawning do nothing.
        /// </summary>
        public void StartSpawning()
        {
            if (_fsm.IsInState((int)State.Idle))
                _fsm.ChangeState((int)State.PreSpawning);
        }

        /// <summary>
        /// Layout is one state byte, then the overlay animator's data, then the base data;
        /// WritePacket must keep the same order. The state is changed only when it differs, so the
        /// entry step is not re-run on every packet.
        /// </summary>
        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            byte state = packetReader.ReadByte();
            if (state != _fsm.CurrentState)
                _fsm.ChangeState(state);

            _overlayAnimator.ReadPacket(packetReader, false);

            return base.ReadPacket(packetReader, forGameSync);
        }

        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(_fsm.CurrentState);

            _overlayAnimator.WritePacket(packetWriter);

            base.WritePacket(packetWriter, forGameSync);
        }

        protected void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (IdleAnim.IsValid)
                        PlayAnimation(IdleAnim.ID, false);
                    break;
            }
        }

        protected void StatePreSpawning(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The entry step runs once, when the state is entered.
                    _owner.BodyComponent.Enabled = false;
                    _owner.Active = false;

                    if (PreSpawnAnim.IsValid)
                        PlayAnimation(PreSpawnAnim.ID, false);

                    _timer = 0;
                    // With PreSpawnDuration 0.5, for example, the countdown starts at 0.5 and
                    // post-spawn begins on the first tick where it reaches zero or below.
                    if (PreSpawnDuration > 0)
                    {
                        _timer = PreSpawnDuration;
                    }

                    break;

                case FSM.StateStep.Tick:
                    // Non-authority peers never leave this state themselves; ReadPacket moves them
                    // once the authority's state arrives.
                    if (HasAuthority)
                    {
                        if (PreSpawnDuration > 0)
                        {
                            _timer -= deltaTime;
                            if (_timer <= 0)
                            {
                                _fsm.ChangeState((int)State.PostSpawning);
                            }
                        }
                        else
                        {
                            // Rely on animation duration.
                            if (Animator.Finished)
                                _fsm.ChangeState((int)State.PostSpawning);
                        }
                    }
                    break;
            }
        }

        protected void StatePostSpawning(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                // Undoes the pre-spawn lockout and lets the owner's animation carry on from where
                // InitializeSpawning stopped it.
                case FSM.StateStep.Constructor:
                    _owner.Active = true;
                    _owner.KeepFromPoolRemoval = false;
                    _owner.BodyComponent.Enabled = true;
                    _owner.Animator.Resume();

                    if (PostSpawnAnim.IsValid)
                        PlayAnimation(PostSpawnAnim.ID, false);

                    if (PostSpawnOverlayAnim.IsValid)
                    {
                        // Setting the name is the only step that starts the overlay, which was
                        // stopped in Reset.
                        _overlayAnimator.CurrentAnimationName = PostSpawnOverlayAnim.ID;
                    }

                    // Screen Shake!
                    Scene.ApplyGeneralCameraShake(ShakeIntensity, ShakeDuration, Input.RumbleLevel.Big, Input.ParisInputType.All);

                    // With the default FreezeDuration of 0.17, the owner freezes and both
                    // animators pause; at 60 updates per second they resume after about eleven
                    // ticks.
                    _timer = 0;
                    // Freeze time!
                    if (FreezeDuration > 0)
                    {
                        _owner.StartFreeze(FreezeDuration);
                        _timer = FreezeDuration;

                        // Pause this object's animators until the freeze ends
                        Animator.Paused = true;
                        _overlayAnimator.Paused = true;
                    }
                    break;
                case FSM.StateStep.Tick:
                    // The countdown only runs while positive, so with no freeze this step does
                    // nothing and the state simply remains until Reset.
                    if (_timer > 0)
                    {
                        _timer -= deltaTime;
                        if (_timer <= 0)
                        {
                            // Force network sync once freeze effect has ended (i.e. when returning to normal/visible state).
                            ForceNetworkSync = HasAuthority;

                            Animator.Paused = false;
                            _overlayAnimator.Paused = false;
                        }
                    }
                    break;
            }
        }
    }
}
