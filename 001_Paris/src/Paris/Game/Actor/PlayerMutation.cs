/*
 * Gives a player character a separate mutation form with its own animator, shadow, flash effect,
 * outline rendering and a small sub-state machine, all kept in step with the owner's position,
 * facing and main state. Create picks the class from the info's internal name. Setup stores the
 * owner, Init loads content and resolves attacks by name, and Activate and Deactivate both go
 * through Reset. The owner drives PreTick, Tick, PostTick, Render and the OnState handlers, and
 * StartAttack moves the sub-state machine into counter or dive-kick behaviour. The packet methods
 * serialise this state inside a length-prefixed block that a reader can always skip.
 */
using Engine = CalteRia;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.Utilities;
using System;
using System.IO;
using Animations = CalteRia.Graphics.Animations;
using FSM = Paris.System.FSM;

namespace Paris.Game.Actor
{
    /**
     * @class PlayerMutation
     * Holds the mutation-specific logic for a player character.
     * Mutations store their own animatedobject, FSM, and player outline data, but
     * is a component of a PlayerCharacter instance. PlayerCharacter will call
     * mutation methods protected Entities as necessary.
     */
    public class PlayerMutation
    {
        #region Substates
        /// <summary>
        /// These values are cast to byte and passed to the sub-state FSM. AddSubStates registers
        /// the handlers in this same order, starting with Inactive, so a new value here needs a
        /// matching AddState call in the same position. Count has no handler.
        /// </summary>
        public enum PlayerMutationSubState
        {
            Inactive = 0,
            SpecialCounterCharging,
            SpecialCounterAttack,
            DiveKick,
            Count
        }
        #endregion

        #region Fields
        /// <summary>
        /// The animator, shadow and sub-state FSM are built with the instance, so they exist before
        /// Init. They are not usable until Init has run, which sets the animation set path and
        /// initialises each of them.
        /// </summary>
        protected Animations.AnimatedObject2d _animator = new Animations.AnimatedObject2d();
        protected Effects.ShadowRenderer _shadow = new Effects.ShadowRenderer();
        protected FSM.FSM _subStateFSM = new FSM.FSM();

        /// <summary>
        /// Stays null until Init creates it. Uninit and Reset dereference it without a check, so
        /// both need Init to have run first; Render does check for null.
        /// </summary>
        protected Effects.TintedFlashFX _tintedFlashFX;
        /// <summary>
        /// Set true only by Activate and false by Reset. ReadPacketInternal also overwrites it, so
        /// on a remote copy it follows the sender.
        /// </summary>
        public bool _isApplied = false;

        /// <summary>
        /// Each attack is resolved by name in Init. It stays null in editor mode, or when its name
        /// in Info is empty, so callers must handle a null attack.
        /// </summary>
        protected PlayerAttackStats _standardAttack;
        protected PlayerAttackStats _standardMovingAttack;
        protected PlayerAttackStats _standardAirAttack;
        protected PlayerAttackStats _sprintAttack;
        protected PlayerAttackStats _heavySwingAttack;
        protected PlayerAttackStats _heavySwingAttackCharged;
        protected PlayerAttackStats _specialAttack;
        protected PlayerAttackStats _diveAttack;

        /// <summary>
        /// Cleared when the hit-wall state starts. It becomes true on a later tick once the owner
        /// is grounded and any recovery animation has finished.
        /// </summary>
        protected bool _hitWallComplete = false;
        /// <summary>
        /// True from the start of the pose state until the pose animation finishes or the state
        /// ends.
        /// </summary>
        protected bool _poseActive = false;
        /// <summary>
        /// Phase input for the sprint hover sine. It restarts at zero each time sprint begins and
        /// grows only while hovering is enabled.
        /// </summary>
        float _hoverTimer;

        /// <summary>
        /// Set by StartAttack and cleared by StopAttack. SetupCurrentAttack compares it by
        /// reference with the special and dive attacks to choose a sub-state.
        /// </summary>
        protected PlayerAttackStats _currentAttack;
        /// <summary>
        /// Set by BeforeHurt when a hit lands during counter charging. The charging sub-state reads
        /// it on each tick to unleash the held attack, and its constructor clears it.
        /// </summary>
        protected bool _counterReactionShouldActivate;
        /// <summary>
        /// Set by StartSpecialCounterAttack just before the special restarts. SetupCurrentAttack
        /// consumes it to enter the counter-attack sub-state instead of charging again.
        /// </summary>
        protected bool _counterReactionActivated;
        /// <summary>
        /// Counts up while counter charging goes without a hit. It is compared against
        /// Info.SpecialCounterTimeoutTimeLimit.
        /// </summary>
        protected float _counterChargeTimeoutTimer;

        /// <summary>
        /// A dive-kick countdown that starts at 2 seconds and ends the move when it reaches zero.
        /// It is also sent in packets, so remote copies share it.
        /// </summary>
        protected float _localTimer;
        /// <summary>
        /// Counts up from zero while the dive kick runs. Landing only ends the move once this
        /// reaches Info.DiveKickMinDuration.
        /// </summary>
        protected float _diveKickTimer;

        /// <summary>
        /// Created in Init only outside editor mode, so Render reaches it through a
        /// null-conditional call.
        /// </summary>
        protected Effects.OutlineShaderData _outlineShaderData;
        /// <summary>
        /// Grows with every Tick and is zeroed in Reset. Render uses it as the phase of the pulsing
        /// outline colour.
        /// </summary>
        protected float _outlineGlowTimer;
        /// <summary>
        /// Created in Setup only when the outline trail setting is on. Reset and Tick dereference
        /// it whenever that setting is on, so the setting must not be switched on after Setup.
        /// </summary>
        protected Effects.MotionTrail _outlineMotionTrail;
        /// <summary>
        /// Created in Init, outside editor mode, when the trail setting is on. Reset attaches it to
        /// the trail as the trail's filter.
        /// </summary>
        protected Effects.OutlineMotionTrailFilter _outlineMotionTrailFilter;
        #endregion

        #region Constructor
        /// <summary>
        /// Sets up the initial data for the player mutation
        /// </summary>
        public PlayerMutation()
        {
        }
        #endregion

        /// <summary>
        /// Assigned by Setup. Most members dereference it directly, and only Render checks it for
        /// null, so Setup must run before Init, Reset or Tick.
        /// </summary>
        public Player Owner { get; set; }
        /// <summary>
        /// Assigned by Create. Init reads the animation path and attack names from it, and the
        /// state handlers read animation names and tuning values.
        /// </summary>
        public Data.PlayerMutationInfo Info { get; set; }

        public Animations.AnimatedObject2d Animator
        {
            get { return _animator; }
        }

        public bool IsApplied { get { return _isApplied; } }
        public PlayerAttackStats StandardAttack { get { return _standardAttack; } }
        public PlayerAttackStats StandardMovingAttack { get { return _standardMovingAttack; } }
        public PlayerAttackStats StandardAirAttack { get { return _standardAirAttack; } }
        public PlayerAttackStats SprintAttack { get { return _sprintAttack; } }
        public PlayerAttackStats HeavySwingAttack { get { return _heavySwingAttack; } }
        public PlayerAttackStats HeavySwingAttackCharged { get { return _heavySwingAttackCharged; } }
        public PlayerAttackStats SpecialAttack { get { return _specialAttack; } }
        public PlayerAttackStats DiveAttack { get { return _diveAttack; } }
        public PlayerAttackStats CurrentAttack { get { return _currentAttack; } }
        public bool IsHitWallComplete { get { return _hitWallComplete; } }
        public bool IsPoseActive { get { return _poseActive; } }

        /// <summary>
        /// Read when the pose state starts. It is cleared when that state ends and by Reset, so it
        /// has to be assigned again before each pose.
        /// </summary>
        public string PoseAnimation { get; set; } = null;
        /// <summary>
        /// The special meter value. Tick raises it and caps it at GameSettings MaxNP. Reset sets it
        /// to half of MaxNP, so a MaxNP of 100 gives 50.
        /// </summary>
        public float SpecialRechargeTimer { get; set; } = 0;
        public Effects.TintedFlashFX TintedFlashEffect { get { return _tintedFlashFX; } }

        public bool IsCounterReactionActivated { get { return _counterReactionActivated; } }
        /// <summary>
        /// True only while the sub-state FSM is in DiveKick, which SetupCurrentAttack enters for
        /// the dive attack on the authoritative side.
        /// </summary>
        public bool IsInDiveKick { get { return _subStateFSM.IsInState((byte)PlayerMutationSubState.DiveKick); } }

        #region Logic
        /**
         * Creates a new Mutation instance of the specified info.
         */
        public static PlayerMutation Create(Data.PlayerMutationInfo info)
        {
            // The match on the internal name is exact and case-sensitive. Two names map to
            // dedicated subclasses, and any other name, including an empty one, falls back to the
            // base class with no extra behaviour.
            switch (info.InternalName)
            {
                case "Rocksteady":
                    return new RocksteadyMutation() { Info = info };
                case "Bebop":
                    return new BebopMutation() { Info = info };
                default:
                    return new PlayerMutation() { Info = info };
            }
        }

        /**
         * Set up mutation instance after creation, before initializing
         */
        public void Setup(Player owner)
        {
            // This must run before Init and Reset, because both read Owner.
            Owner = owner;
            if (GameSettings.Singleton.MutationOutlineTrailEnabled)
            {
                // Built here, ahead of Init, so that Reset can configure it. Without it, Reset and
                // Tick would dereference null while the setting is on.
                _outlineMotionTrail = new Effects.MotionTrail(3, 0.02f, 2);
            }
        }

        /*
         * Initializes all mutation elements and loads content
        */
        public virtual void Init()
        {

            // The path has to be assigned before the animator's Init so that the right animation
            // set is loaded.
            _animator.AnimationSetPath = Info.AnimationSetPath;
            _animator.Init();
            // Every animation message from this animator goes through the virtual
            // AnimationMessageReceived, so subclasses can react to messages before they reach the
            // owner.
            _animator.AnimMessageTriggered += (sender, e) => {
                AnimationMessageReceived(this.Animator, e.Message);
            };

            // The shadow follows this animator rather than the owner's. RenderShadow still takes
            // its position and floor height from the owner's shadow.
            _shadow.ShadowSource = Animator;
            _shadow.Init();

            // The flash effect is created in every mode, but its Init only runs outside editor
            // mode, a few lines below.
            _tintedFlashFX = new Effects.StandardTintedFlashFX();

            // In editor mode no attacks are looked up and the outline data is not created. The
            // attack fields stay null and Render skips the outline pass.
            if (!ContextManager.Singleton.EditorMode)
            {
                // The cast with as gives null both when the name is not found and when the attack
                // is not a PlayerAttackStats, so either case leaves the field null.
                _standardAttack = AttackList.Singleton.GetAttack(Info.StandardAttackName) as PlayerAttackStats;
                _standardMovingAttack = AttackList.Singleton.GetAttack(Info.StandardMovingAttackName) as PlayerAttackStats;
                _standardAirAttack = AttackList.Singleton.GetAttack(Info.StandardAirAttackName) as PlayerAttackStats;
                _sprintAttack = AttackList.Singleton.GetAttack(Info.SprintAttackName) as PlayerAttackStats;
                _heavySwingAttack = AttackList.Singleton.GetAttack(Info.HeavySwingAttackName) as PlayerAttackStats;
                _heavySwingAttackCharged = AttackList.Singleton.GetAttack(Info.HeavySwingAttackChargedName) as PlayerAttackStats;
                _specialAttack = AttackList.Singleton.GetAttack(Info.SpecialAttackName) as PlayerAttackStats;
                _diveAttack = AttackList.Singleton.GetAttack(Info.DiveAttack) as PlayerAttackStats;
                // Each check accepts an empty name, which leaves that attack null, or a lookup
                // that succeeded. A non-empty name that does not resolve to a player attack fails
                // the check.
                Assert.Throw(String.IsNullOrEmpty(Info.StandardAttackName) || _standardAttack != null, $"Invalid StandardAttack attack name: {Info.StandardAttackName}");
                Assert.Throw(String.IsNullOrEmpty(Info.StandardMovingAttackName) || _standardMovingAttack != null, $"Invalid StandardMovingAttackName attack name: {Info.StandardMovingAttackName}");
                Assert.Throw(String.IsNullOrEmpty(Info.SprintAttackName) || _sprintAttack != null, $"Invalid SprintAttack attack name: {Info.SprintAttackName}");
                Assert.Throw(String.IsNullOrEmpty(Info.HeavySwingAttackName) || _heavySwingAttack != null, $"Invalid HeavySwingAttack attack name: {Info.HeavySwingAttackName}");
                Assert.Throw(String.IsNullOrEmpty(Info.HeavySwingAttackChargedName) || _heavySwingAttackCharged != null, $"Invalid HeavySwingAttackCharged attack name: {Info.HeavySwingAttackChargedName}");
                Assert.Throw(String.IsNullOrEmpty(Info.SpecialAttackName) || _specialAttack != null, $"Invalid SpecialAttack name: {Info.SpecialAttackName}");
                Assert.Throw(String.IsNullOrEmpty(Info.DiveAttack) || _diveAttack != null, $"Invalid DiveAttack name: {Info.DiveAttack}");

                _tintedFlashFX.Init();

                // The data comes from the shared outline shader. Render hands it to that shader
                // along with this animator's frame.
                _outlineShaderData = GameContextManager.Singleton.OutlineShader.CreateData();
                if (GameSettings.Singleton.MutationOutlineTrailEnabled)
                {
                    // The filter wraps the same shared outline shader, and Reset attaches it to
                    // the motion trail.
                    _outlineMotionTrailFilter = new Effects.OutlineMotionTrailFilter(GameContextManager.Singleton.OutlineShader);
                }
            }
            // The FSM is initialised before AddSubStates runs, so the states are added to a ready
            // machine. Subclasses that override AddSubStates keep that order.
            _subStateFSM.Init();
            AddSubStates();
        }

        /// <summary>
        /// Releases the animator, shadow, flash effect and FSM. The flash effect's Uninit needs the
        /// instance created in Init, so Init must have run first.
        /// </summary>
        public virtual void Uninit()
        {
            _animator.Uninit();
            _shadow.Uninit();
            _tintedFlashFX.Uninit();
            _subStateFSM.Uninit();
        }

        /// <summary>
        /// Registers the handlers in enum order so that the byte values in PlayerMutationSubState
        /// select the matching handler. Overrides can add more states.
        /// </summary>
        protected virtual void AddSubStates()
        {
            _subStateFSM.AddState(new FSM.FSM.State(SubStateInactive));
            _subStateFSM.AddState(new FSM.FSM.State(SubStateSpecialCounterCharging));
            _subStateFSM.AddState(new FSM.FSM.State(SubStateSpecialCounterAttack));
            _subStateFSM.AddState(new FSM.FSM.State(SubStateDiveKick));
        }

        /**
         * Initialize all mutation elements for level/character start. Called when a mutation
         * is not active. 
         */
        public virtual void Reset()
        {
            // Returns the mutation to a hidden, unapplied form that is placed on the owner. It
            // copies the owner's facing, position, shadow type and shadow visibility.
            _animator.Reset();
            _animator.HorizontalFlipped = Owner.HorizontalFlipped;
            _animator.SetPosition(Owner.Position);
            _animator.Visible = false;

            _shadow.ShadowType = Owner.ClassShadowType;
            _shadow.Reset();
            ToggleShadow(Owner.HasShadow);
            _tintedFlashFX.Reset();

            // Forces the sub-state back to Inactive, so any counter or dive-kick sub-state left
            // from before stops here.
            _subStateFSM.SetState((byte)PlayerMutationSubState.Inactive);

            // Pose data is cleared along with the applied flag, so a pose that was under way does
            // not carry over.
            _isApplied = false;

            _hitWallComplete = false;
            _poseActive = false;
            PoseAnimation = null;

            _outlineGlowTimer = 0;
            // When the trail setting is on, the trail is reset and pointed back at this animator
            // and its filter, so it follows the mutation again from the new position.
            if (GameSettings.Singleton.MutationOutlineTrailEnabled)
            {
                _outlineMotionTrail.Reset();
                _outlineMotionTrail.Following = true;
                _outlineMotionTrail.Target = _animator;
                _outlineMotionTrail.Filter = _outlineMotionTrailFilter;
            }
            // Recharge special meter to half on activation
            SpecialRechargeTimer = GameSettings.Singleton.MaxNP / 2;
        }

        /**
         * Sets up initial values and rendering data. Called when a mutation is applied to a character,
         * or if the owner dies and the level is restarted
         */
        public void Activate()
        {
            // Reset runs first and leaves the mutation hidden, unapplied and Inactive. The lines
            // after it then show the animator, set it to the Idle animation and mark the mutation
            // as applied.
            Reset();
            _animator.Visible = true;
            _animator.CurrentAnimationName = "Idle";

            _isApplied = true;
            // The counter flags and timeout are cleared only here. Reset does not touch them, so
            // Deactivate leaves their last values in place.
            _counterReactionShouldActivate = false;
            _counterReactionActivated = false;
            _counterChargeTimeoutTimer = 0;
        }

        /**
         * Destroys any per-mutation objects and reverts any state to neutral. 
         */
        public void Deactivate()
        {
            // The same neutral reset as Activate uses, without showing the animator or setting the
            // applied flag. The mutation ends up hidden and unapplied.
            Reset();
        }

        /// <summary>
        /// ReadPacketInternal asks this before applying a received sub-state outside a full game
        /// sync. The base class accepts every state, and subclasses can refuse some.
        /// </summary>
        public virtual bool CanNetworkChangeToSubState(byte newState)
        {
            return true;
        }

        public static void WriteMutationPacket(PlayerMutation mutation, BinaryWriter packetWriter, bool forGameSync)
        {
            // Writes a 4-byte size placeholder, then the payload, then seeks back to fill in the
            // real size, which counts the size field itself. A null mutation gives 4 + 1 = 5
            // bytes, and the value written is 5. The stream must support seeking.
            var messageBegin = packetWriter.BaseStream.Position;
            int headerSize = 0;
            packetWriter.Write(headerSize);
            // The presence flag lets the reader tell an absent mutation apart from a present but
            // unapplied one.
            packetWriter.Write(mutation != null);
            mutation?.WritePacketInternal(packetWriter, forGameSync);
            var messageEnd = packetWriter.BaseStream.Position;
            headerSize = (int)(messageEnd - messageBegin);
            packetWriter.BaseStream.Position = messageBegin;
            packetWriter.Write(headerSize);
            // Seeks back to the end so that the next write follows the whole block.
            packetWriter.BaseStream.Position = messageEnd;
        }

        protected virtual void WritePacketInternal(
            BinaryWriter packetWriter,
            bool forGameSync)
        {
            // The field order and conditions here must match ReadPacketInternal exactly. Nothing
            // past the applied flag is written for an unapplied mutation.
            packetWriter.Write(_isApplied);
            if (_isApplied)
            {
                _animator.WritePacket(packetWriter);
                packetWriter.Write(_hitWallComplete);
                packetWriter.Write(_poseActive);
                if (_poseActive)
                    packetWriter.Write(PoseAnimation ?? "");
                packetWriter.Write(SpecialRechargeTimer);
                packetWriter.Write(_counterReactionShouldActivate);
                packetWriter.Write(_counterReactionActivated);
                packetWriter.Write(_counterChargeTimeoutTimer);
                packetWriter.Write(_localTimer);
                // The sub-state is sent on a full game sync or when the FSM reports a change,
                // which keeps ordinary updates smaller.
                var writeSubState = forGameSync || _subStateFSM.HasChanged;
                packetWriter.Write(writeSubState);
                if (writeSubState)
                {
                    packetWriter.Write(_subStateFSM.CurrentState);

                    _subStateFSM.CanChangeBetweenTicks = false;
                }
            }
        }

        /// <summary>
        /// Returns false when the packet says a mutation exists but the local one is null. In that
        /// case it returns before seeking, so the stream is left just after the presence flag.
        /// </summary>
        public static bool ReadMutationPacket(PlayerMutation mutation, BinaryReader packetReader, bool forGameSync)
        {
            var messageBegin = packetReader.BaseStream.Position;
            var headerSize = packetReader.ReadInt32();

            bool hasMutation = packetReader.ReadBoolean();
            if (hasMutation)
            {
                if (mutation == null)
                    return false;
                mutation.ReadPacketInternal(packetReader, forGameSync);
            }

            // Seeks from the block start by the stored size, which includes the size field itself.
            // Any bytes a reader left unread, such as extra subclass data, are skipped, and the
            // next block starts in the right place.
            packetReader.BaseStream.Position = messageBegin + headerSize;
            return true;
        }

        protected virtual void ReadPacketInternal(
            BinaryReader packetReader,
            bool forGameSync)
        {
            // An unapplied mutation reads no more fields, which matches the writer. The other
            // fields keep their local values.
            _isApplied = packetReader.ReadBoolean();
            if (_isApplied)
            {
                _animator.ReadPacket(packetReader, false);
                _hitWallComplete = packetReader.ReadBoolean();
                _poseActive = packetReader.ReadBoolean();
                // When the pose is inactive, PoseAnimation keeps whatever value it had locally.
                if (_poseActive)
                    PoseAnimation = packetReader.ReadString();
                SpecialRechargeTimer = packetReader.ReadSingle();
                _counterReactionShouldActivate = packetReader.ReadBoolean();
                _counterReactionActivated = packetReader.ReadBoolean();
                _counterChargeTimeoutTimer = packetReader.ReadSingle();
                _localTimer = packetReader.ReadSingle();
                var readSubState = packetReader.ReadBoolean();
                if (readSubState)
                {
                    byte subState = packetReader.ReadByte();
                    // A full game sync always applies the received sub-state. Otherwise the
                    // virtual CanNetworkChangeToSubState can refuse it, and the local sub-state is
                    // kept.
                    if (forGameSync || CanNetworkChangeToSubState(subState))
                        _subStateFSM.ChangeState(subState);
                }
            }
        }

        public void PreTick()
        {
            // Only the sub-state FSM has a pre-tick step. The owner is expected to call this
            // before Tick.
            _subStateFSM.PreTick();
        }

        /*
         * Tick all mutation elements
         */
        public virtual void Tick(float deltaTime)
        {
            // The animator and shadow advance before the sub-state FSM ticks, so sub-state logic
            // sees this frame's animation state.
            Animator.Tick(deltaTime);
            _shadow.Tick(deltaTime);

            _subStateFSM.Tick(deltaTime);

            _tintedFlashFX.Tick(deltaTime);

            // Regenerate ninja power automatically
            if (CanRechargeSpecialAttack())
            {
                // Either the owner's status effect or the cheat fills the meter to MaxNP every
                // tick for as long as recharging is allowed.
                if (Owner.HasStatusEffect(Player.StatusEffectTypes.InfiniteNinjaPower) || CheatManager.Singleton.IsActive((int)global::Paris.CheatType.InfiniteNinjaPower))
                {
                    SpecialRechargeTimer = GameSettings.Singleton.MaxNP;
                }
                else
                {
                    // Example: a meter at 40 with deltaTime 0.5 and a recharge speed of 10 becomes
                    // 45. A value past MaxNP is clamped to MaxNP.
                    SpecialRechargeTimer = Math.Min(SpecialRechargeTimer + deltaTime * Info.SpecialAttackRechargeSpeed, GameSettings.Singleton.MaxNP);
                }
            }

            // Update the glow timer
            _outlineGlowTimer += deltaTime;
            // The trail exists only when this setting was on at Setup, so the check guards the
            // call.
            if (GameSettings.Singleton.MutationOutlineTrailEnabled)
            {
                _outlineMotionTrail.Tick(deltaTime);
            }
        }

        public virtual void PostTick(float deltaTime)
        {
            // Only the sub-state FSM has a post-tick step. The dive kick's landing and finish
            // checks run there.
            _subStateFSM.PostTick(deltaTime);
        }

        /// <summary>
        /// Draws the outline trail first, then the mutation sprite, then an outline-shaded second
        /// copy, and finally any flash. All of them use the owner's render priority, so they sort
        /// together.
        /// </summary>
        public virtual void Render()
        {
            // Without an owner or its character info there is no colour or position to draw with,
            // so nothing is drawn.
            if (Owner == null || Owner.CharacterInfo == null)
            {
                return;
            }
            Engine.Graphics.Renderer renderer = Engine.Graphics.Renderer.Singleton;
            Animations.AnimatedObject2d animator = Animator;
            float renderpriority = Owner.GetRenderPriority();


            // Draw the mutation outline
            if (GameSettings.Singleton.MutationOutlineTrailEnabled && _outlineMotionTrailFilter != null)
            {
                // The trail fades from the character's menu colour to a version at 70% brightness
                // with full alpha and a hue 40 degrees higher.
                _outlineMotionTrailFilter.FillColorStart = Owner.CharacterInfo.MenuColor;
                _outlineMotionTrailFilter.FillColorEnd = (Owner.CharacterInfo.MenuColor * 0.7f).WithAlpha(1.0f).WithHue(Owner.CharacterInfo.MenuColor.GetHue() + 40);
                _outlineMotionTrail?.Render(renderpriority);
            }
            
            // Facing and position are copied from the owner on every draw. The position includes
            // AnimationOffset, so the sprint hover shows in the sprite.
            animator.HorizontalFlipped = Owner.HorizontalFlipped;
            animator.SetPosition(Owner.Position + Owner.AnimationOffset);
            animator.Render(renderpriority);

            if (!ContextManager.Singleton.EditorMode)
            {
                // The sine is in the range -1 to 1, so t is in the range 0 to 1 with a period of
                // 2π/3, about 2.1 seconds. At a timer of 0, t is 0.5.
                float t = (float)(Math.Sin(_outlineGlowTimer * 3) + 1.0f) / 2.0f;
                // The fill colour pulses between 150% and 65% of the menu colour, always at full
                // alpha.
                Microsoft.Xna.Framework.Color fillColor = ParisMath.Lerp((Owner.CharacterInfo.MenuColor * 1.5f).WithAlpha(1.0f), (Owner.CharacterInfo.MenuColor * 0.65f).WithAlpha(1.0f), t);

                _outlineShaderData?.SetupForAnimator(animator, fillColor);
                // The renderer pushes its current state again, changing only the shader to the
                // outline shader with this mutation's data. The Pop below must pair with this
                // push.
                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport,
                    renderer.CurrentScale, renderer.CurrentDepthEnabled, renderer.CurrentRenderTarget, renderer.CurrentProjection,
                    GameContextManager.Singleton.OutlineShader, _outlineShaderData);
                // The palette shader is turned off only for the outline draw and turned back on
                // right after, so the normal draw keeps its palette.
                animator.AnimationData.IsShaderPaletteEnabled = false;
                // Draws the same animation, frame, texture and flip with a white tint, so the
                // outline shader alone decides the colours.
                animator.Render(animator.Position2D, renderpriority, animator.CurrentAnimationID, animator.CurrentFrameID, animator.CurrentAnimationTextureID,
                    animator.HorizontalFlipped, animator.VerticalFlipped, Color.White);
                animator.AnimationData.IsShaderPaletteEnabled = true;
                renderer.Pop();
            }

            // Draw any tinted flash effect
            if (_tintedFlashFX != null && _tintedFlashFX.Active)
            {
                // The flash is drawn over the mutation's animator, after both sprite passes.
                _tintedFlashFX.Render(animator, renderpriority);
            }
        }
    

        public void ToggleShadow(bool value)
        {
            // Only the visible flag changes. RenderShadow still runs and leaves the hiding to the
            // shadow renderer.
            _shadow.Visible = value;
        }

        /**
         * Render shadows for this mutation
         */
        public virtual void RenderShadow()
        {
            // The shadow uses the owner's flat render priority and copies the position and floor
            // height from the owner's shadow each time it is drawn.
            float renderpriority = Owner.GetRenderFlatPriority();
            _shadow.ObjectPosition = Owner.Shadow.ObjectPosition;
            _shadow.FloorHeight = Owner.Shadow.FloorHeight;
            _shadow.Render(renderpriority);
        }

        /**
         * Handle relevant animation messages (from mutation animators, typically)
         * This will also trigger base animation messages, too.
         */
        public virtual void AnimationMessageReceived(Engine.Graphics.Animations.AnimatedObject2d animator, string messageName)
        {
            // The engine's shared message handler runs first, with the owner as target, and then
            // the owner's own handler sees the same message from the mutation's animator.
            Engine.GameObject.AnimationMessageHandler.HandleMessage(this.Owner, animator, messageName);
            Owner.AnimationMessageReceived(animator, messageName);
        }

        public int GetAttackBoxCount()
        {
            // Hit and hurt boxes come from the mutation's animator, so they follow the mutation's
            // current frame rather than the owner's.
            return Animator.GetAttackBoxCount();
        }
        public Rectangle GetAttackBox(int index, bool global = true)
        {
            return Animator.GetAttackBox(index, global);
        }

        public int GetVulnerabilityBoxCount()
        {
            return Animator.GetVulnerabilityBoxCount();
        }
        public Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            return Animator.GetVulnerabilityBox(index, global);
        }

        /**
         * Given the 0-based index of a projectile anchor in the current animation/frame, this returns
         * the global position where the projectile 
         */
        public virtual Vector3? GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0)
        {
            // The base class gives no spawn position. ShootProjectileAttack asks the owner for
            // positions instead of calling this method.
            return null;
        }

        /**
         * Given the current overall direction this player is facing, determines the appropriate trajectory 3D vector for a spawned projectile
         */
        public virtual Vector3? GetProjectileSpawnDirection(ProjectileAttackStats attack)
        {
            // The base class gives no direction. Overrides return a trajectory, and null means
            // none.
            return null;
        }

        /**
         * Emits a projectile from where this player is currently. Returns true if a projectile was fired, false otherwise. 
         * This can be overrideen per player mutation for unique behavior. 
         */
        public virtual bool ShootProjectileAttack(ProjectileAttackStats attack)
        {
            // Uses anchor 0 and the owner's direction, and always reports success because the
            // spawn result is not checked.
            Vector3 spawnPosition = Owner.GetProjectileSpawnPosition(attack, 0);
            Vector3 spawnDirection = Owner.GetProjectileSpawnDirection(attack);
            Projectile.Spawn(Owner, attack, spawnPosition, spawnDirection, Owner.DefaultProjectileObjectsToIgnore);

            return true;
        }

        /**
         * Start attacking a mutation attack
         */
        public void StartAttack(PlayerAttackStats attack)
        {
            // The attack is stored before setup runs, so SetupCurrentAttack and its overrides can
            // read it.
            _currentAttack = attack;
            SetupCurrentAttack();
        }
        protected virtual void SetupCurrentAttack()
        {
            if (_currentAttack != null)
            {
                // Standard attack finishers have a chance to play a voice over
                Info.StandardAttackFinisherVOChance = 0.1f;
                // Finishers are recognised by attack name, for both the standing and the moving
                // finisher.
                if(_currentAttack.Name == Info.StandardAttackFinisherName || _currentAttack.Name == Info.StandardMovingAttackFinisherName)
                {
                    if(ParisMath.GetRandom() < Info.StandardAttackFinisherVOChance)
                    {
                        Engine.Audio.AudioManager.Singleton.PlaySound(Info.ComboFinisherSound);
                    }
                }

                // Only the side with authority changes the sub-state here. Other copies receive it
                // through ReadPacketInternal.
                if (Owner.HasAuthority)
                {
                    // On the first special the mutation enters counter charging.
                    // StartSpecialCounterAttack sets the activated flag before starting the
                    // special again, so that second start enters the counter attack and clears the
                    // flag.
                    if (_currentAttack == _specialAttack && Info.SpecialIsCounter)
                    {
                        if (_counterReactionActivated)
                        {
                            _counterReactionActivated = false;
                            _subStateFSM.ChangeState((byte)PlayerMutationSubState.SpecialCounterAttack);
                        }
                        else
                        {
                            _subStateFSM.ChangeState((byte)PlayerMutationSubState.SpecialCounterCharging);
                        }
                    }
                    else if (_currentAttack == _diveAttack)
                    {
                        _subStateFSM.ChangeState((byte)PlayerMutationSubState.DiveKick);
                    }
                }
            }
        }

        public void StopAttack()
        {
            // Cleanup runs while _currentAttack is still set, so overrides of CleanupCurrentAttack
            // can inspect the attack that is ending.
            CleanupCurrentAttack();
            _currentAttack = null;
        }
        protected virtual void CleanupCurrentAttack()
        {
            if (!_subStateFSM.IsInState((byte)PlayerMutationSubState.Inactive))
            {
                // FSM doesn't automatically exit out of a state change, so we must do this manually
                _subStateFSM.ChangeState((byte)PlayerMutationSubState.Inactive);
            }
        }

        /// <summary>
        /// Returns false to refuse a hit. While counter charging on the authoritative side, it
        /// marks the counter to fire and makes the owner unhurtable. The charging state's
        /// destructor makes the owner hurtable again.
        /// </summary>
        public virtual bool BeforeHurt(Game.Damage.DamageInfoEx damageInfoEx)
        {
            if (Owner.HasAuthority)
            {
                // Activate counter attack reaction
                if (_subStateFSM.IsInState((byte)PlayerMutationSubState.SpecialCounterCharging))
                {
                    _counterReactionShouldActivate = true;
                    // General invulnerability logic will deny us the hit, but we want special to know about it above
                    Owner.CanBeHurt = false;
                    return false;
                }
            }

            return true;
        }

        public virtual bool CanRechargeSpecialAttack()
        {
            // Compares by reference. The meter stops recharging while the owner's current attack
            // is this mutation's special.
            return (Owner.CurrentAttack != _specialAttack);
        }

        public virtual void StartSpecialCounterAttack()
        {
            // The flag must be set before the attack starts, because SetupCurrentAttack reads it
            // to pick the counter-attack sub-state.
            _counterReactionActivated = true;
            Owner.StartMutationAttack(_specialAttack);
        }

        /**
         * Called after a dive attack has bounced. Plays the bounce animation (if any)
         * and applies the bounce impulse and acceleration to the owner.
         */
        public void OnDiveBounce()
        {
            // Without a bounce animation the current animation keeps playing.
            if (!String.IsNullOrEmpty(Info.DiveBounceAnimation))
            {
                Animator.CurrentAnimationName = Info.DiveBounceAnimation;
            }
            // Horizontal speed is kept, Y is zeroed and Z takes the bounce impulse. Then the Z cap
            // and the Z acceleration are set so the owner arcs back down.
            Owner.BodyComponent.Displacement.Speed = new Vector3(Owner.BodyComponent.Displacement.Speed.X, 0, Info.DiveKickBounceImpulse);
            Owner.BodyComponent.Displacement.MaxSpeed = Owner.BodyComponent.Displacement.Speed.WithZ(Owner.GravityMaxSpeed);
            Owner.BodyComponent.Displacement.Acceleration = Owner.BodyComponent.Displacement.Acceleration.WithZ(Info.DiveKickBounceAccel);
        }

        public void LogDump()
        {
        }

        #endregion

        #region State Handlers

        public virtual void OnStateIdle(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // On entry the idle animation plays only if no landing animation is
                    // unfinished, and only if Idle is set and not already playing. This lets a
                    // landing animation finish first.
                    if((String.IsNullOrEmpty(Info.LandAnimation) || Animator.CurrentAnimationName != Info.LandAnimation || Animator.Finished) &&
                        (!String.IsNullOrEmpty(Info.IdleAnimation) && Animator.CurrentAnimationName != Info.IdleAnimation))
                        Animator.CurrentAnimationName = Info.IdleAnimation;
                    break;
                case FSM.FSM.StateStep.Tick:
                    // Once a landing animation finishes during idle, the handler switches to Idle.
                    if (!String.IsNullOrEmpty(Info.LandAnimation) && Animator.CurrentAnimationName == Info.LandAnimation && Animator.Finished)
                    {
                        Animator.CurrentAnimationName = Info.IdleAnimation;
                    }
                    break;
            }
        }

        public virtual void OnStateWalk(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // On a vehicle, walking shows the idle animation.
                    if (Owner.VehicleType != VehicleType.None)
                    {
                        if (Animator.CurrentAnimationName != Info.IdleAnimation)
                        {
                            Animator.CurrentAnimationName = Info.IdleAnimation;
                        }
                    }
                    else
                    {
                        Animator.CurrentAnimationName = Info.WalkAnimation;
                    }
                    break;
            }
        }

        public virtual void OnStateSprint(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    Animator.CurrentAnimationName = Info.SprintAnimation;
                    // With a sprint attack set, sprinting becomes an attack. The owner's base
                    // attack logic runs on every step of the state after the switch below.
                    if (SprintAttack != null)
                    {
                        Owner.CurrentPlayerAttack = SprintAttack;
                    }
                    if (Info.SprintCanHover)
                    {
                        // The hover offset is applied as soon as the state starts, so the first
                        // frame is already lifted.
                        Owner.AnimationOffset = Info.SprintHoverOffset;
                    }
                    _hoverTimer = 0;
                    break;
                case FSM.FSM.StateStep.Tick:
                    if (Info.SprintCanHover)
                    {
                        // The extra lift is ((sin + 1) / 2) × intensity along Z, in the range 0 to
                        // intensity. At a timer of 0 it is half the intensity above
                        // SprintHoverOffset.
                        Owner.AnimationOffset = Info.SprintHoverOffset + (float)((Math.Sin(_hoverTimer * Info.SprintHoverSpeed) + 1) / 2) * Info.SprintHoverIntensity * Vector3.UnitZ;
                        _hoverTimer += deltaTime;
                    }
                    break;
                case FSM.FSM.StateStep.Destructor:
                    // Clears the hover lift when the state ends, so other states start without an
                    // offset.
                    Owner.AnimationOffset = Vector3.Zero;
                    break;
            }

            if (SprintAttack != null)
            {
                Owner.BaseStateAttack(stateStep, deltaTime, true);
            }
        }

        public virtual void OnStateHitWall(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // Bounces off the wall with the horizontal bounce speed opposite in sign to
                    // HorizontalValue and the vertical bounce speed upward. The bounce then
                    // decelerates and falls under gravity.
                    Owner.BodyComponent.Displacement.Speed = new Vector3(Owner.GroundHorizontalBounce.Speed * -Owner.HorizontalValue, 0, Owner.GroundVerticalBounce.Speed);
                    Owner.BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, Owner.GravityMaxSpeed);
                    Owner.BodyComponent.Displacement.Acceleration = new Vector3(Owner.GroundHorizontalBounce.Deceleration, 0, Owner.GravityAcceleration);

                    if (!String.IsNullOrEmpty(Info.SprintAnimation))
                    {
                        if (Animator.CurrentAnimationName != Info.HitWallAnimation)
                        {
                            Animator.CurrentAnimationName = Info.HitWallAnimation;
                        }
                    }

                    if (SprintAttack != null)
                    {
                        // The shake and hit spark only happen when the mutation has a sprint
                        // attack.
                        Owner.Scene.ApplyGeneralCameraShake(new Vector2(3, 3), 0.15f, global::Paris.System.Input.RumbleLevel.Light, global::Paris.System.Input.ParisInputType.All, 0);

                        Rectangle collisionRect = Owner.BodyComponent.GetCollisionAtWorldPos();
                        // The spark is placed on the collision box edge the owner faces, a little
                        // in front in Y. It is flipped to match the X direction of the bounce.
                        var hitsparkWall = (Engine.Effects.FX)Engine.Scene.GameObjectPoolManager.Singleton.SpawnObject(
                            GameSettings.Singleton.HitVFXPath,
                            new Vector3(Owner.IsFacingRight ? collisionRect.Right : collisionRect.Left, Owner.Position.Y - 0.1f, Owner.Position.Z + Owner.HitSparkWallOffsetZ));
                        hitsparkWall.PlayAnimation("Hitsparkwall");
                        hitsparkWall.HorizontalFlipped = Owner.BodyComponent.Displacement.Speed.X < 0;
                    }

                    _hitWallComplete = false;
                    break;
                case FSM.FSM.StateStep.Tick:
                        // Completion needs the owner on the ground. With a recovery animation it
                        // then waits for that animation to finish; without one it completes at
                        // once.
                        if (Owner.OnGround)
                        {
                        if (!String.IsNullOrEmpty(Info.HitWallRecoveryAnimation))
                        {
                            if (Animator.CurrentAnimationName != Info.HitWallRecoveryAnimation)
                            {
                                Animator.CurrentAnimationName = Info.HitWallRecoveryAnimation;
                            }
                            if (Animator.Finished)
                            {
                                _hitWallComplete = true;
                            }
                        }
                        else
                        {
                            _hitWallComplete = true;
                        }
                    }
                    break;
            }
        }

        public virtual void OnStateJump(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // The jump animation is set without checking for empty, unlike fall and land.
                    Animator.CurrentAnimationName = Info.JumpAnimation;
                    break;
            }
        }

        public virtual void OnStateFall(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    if (!String.IsNullOrEmpty(Info.FallAnimation) && Animator.CurrentAnimationName != Info.FallAnimation)
                    {
                        Animator.CurrentAnimationName = Info.FallAnimation;
                    }
                    break;
            }
        }

        public virtual void OnStateLand(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    if (!String.IsNullOrEmpty(Info.LandAnimation) && Animator.CurrentAnimationName != Info.LandAnimation)
                    {
                        Animator.CurrentAnimationName = Info.LandAnimation;
                    }
                    break;
            }
        }

        public void OnStateHurt(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // With no hurt animation configured, the mutation shows its idle animation.
                    if (!String.IsNullOrEmpty(Info.HurtAnimation) && Animator.CurrentAnimationName != Info.HurtAnimation)
                    {
                        Animator.CurrentAnimationName = Info.HurtAnimation;
                    }
                    else
                    {
                        Animator.CurrentAnimationName = Info.IdleAnimation;
                    }
                    break;
            }
        }

        public void OnStateRevive(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // Both revive states simply make sure the idle animation is playing.
                    if (Animator.CurrentAnimationName != Info.IdleAnimation)
                    {
                        Animator.CurrentAnimationName = Info.IdleAnimation;
                    }
                    break;
            }
        }

        public void OnStateReviveRecovery(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    if (Animator.CurrentAnimationName != Info.IdleAnimation)
                    {
                        Animator.CurrentAnimationName = Info.IdleAnimation;
                    }
                    break;
            }
        }

        public void OnStateKnockdownFall(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // The ascending animation starts on entry. The descending one follows later,
                    // based on the owner's own knockdown animation.
                    if (!String.IsNullOrEmpty(Info.KnockdownAscendingAnimation) && Animator.CurrentAnimationName != Info.KnockdownAscendingAnimation)
                    {
                        Animator.CurrentAnimationName = Info.KnockdownAscendingAnimation;
                    }
                    break;
                case FSM.FSM.StateStep.Tick:
                    // The switch happens once the owner stops rising, and only while the owner's
                    // animator is on KnockdownFall, so the mutation follows the owner's animation.
                    if (Owner.BodyComponent.Displacement.Speed.Z <= 0 && Owner.Animator.CurrentAnimationName == "KnockdownFall")
                    {
                        if (!String.IsNullOrEmpty(Info.KnockdownDescendingAnimation) && Animator.CurrentAnimationName != Info.KnockdownDescendingAnimation)
                        {
                            Animator.CurrentAnimationName = Info.KnockdownDescendingAnimation;
                        }
                    }
                    break;
            }
        }

        public void OnStateGetUp(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // Picks the down or get-up animation by checking which knockdown animation the
                    // owner is playing.
                    if (Owner.Animator.CurrentAnimationName == "KnockdownDown")
                    {
                        if (!String.IsNullOrEmpty(Info.DownAnimation) && Animator.CurrentAnimationName != Info.DownAnimation)
                        {
                            Animator.CurrentAnimationName = Info.DownAnimation;
                        }
                    }
                    else if (Owner.Animator.CurrentAnimationName == "KnockdownGetup")
                    {
                        if (!String.IsNullOrEmpty(Info.GetUpAnimation) && Animator.CurrentAnimationName != Info.GetUpAnimation)
                        {
                            Animator.CurrentAnimationName = Info.GetUpAnimation;
                        }
                    }
                    break;
                case FSM.FSM.StateStep.Tick:
                    // The tick catches the owner moving from KnockdownDown to KnockdownGetup after
                    // the state has started.
                    if (Owner.Animator.CurrentAnimationName == "KnockdownGetup")
                    {
                        if (!String.IsNullOrEmpty(Info.GetUpAnimation) && Animator.CurrentAnimationName != Info.GetUpAnimation)
                        {
                            Animator.CurrentAnimationName = Info.GetUpAnimation;
                        }
                    }
                    break;
            }
        }

        public virtual void OnStateAttack(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // The owner's chosen attack is started on entry and stopped on exit, so the
                    // sub-state machine follows the attack's lifetime.
                    StartAttack(Owner.CurrentPlayerAttack);
                    break;
                case FSM.FSM.StateStep.Destructor:
                    StopAttack();
                    break;
            }
        }

        public virtual void OnStateHeavySwingCharging(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            // Empty hooks for subclasses.
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    break;
                case FSM.FSM.StateStep.Tick:
                    break;
                case FSM.FSM.StateStep.Destructor:
                    break;
            }
        }

        public virtual void OnStateHeavySwingAttack(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    if (Info.HeavySwingLungeEnabled)
                    {
                        // With lunging enabled, the X acceleration becomes the lunge deceleration
                        // and the X speed becomes the lunge speed times HorizontalValue, while Z
                        // keeps its values.
                        Owner.BodyComponent.Displacement.Acceleration = (Vector3.UnitX * Info.HeavySwingLungeDeceleration).WithZ(Owner.BodyComponent.Displacement.Acceleration.Z);
                        Owner.BodyComponent.Displacement.Speed = ((Vector3.UnitX * Info.HeavySwingLungeSpeed) * Owner.HorizontalValue).WithZ(Owner.BodyComponent.Displacement.Speed.Z);
                        // Multiplying by UnitZ zeroes the X and Y caps, so (5, 3, 8) becomes (0,
                        // 0, 8).
                        Owner.BodyComponent.Displacement.MaxSpeed = Owner.BodyComponent.Displacement.MaxSpeed * Vector3.UnitZ;
                    }
                    break;
                case FSM.FSM.StateStep.Tick:
                    break;
                case FSM.FSM.StateStep.Destructor:
                    break;
            }
        }

        public virtual void OnStatePose(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    _poseActive = true;
                    // With no pose animation set, the current animation keeps playing and the pose
                    // stays active until that animation finishes.
                    if (!String.IsNullOrEmpty(PoseAnimation))
                    {
                        Animator.CurrentAnimationName = PoseAnimation;
                    }
                    break;
                case FSM.FSM.StateStep.Tick:
                    if (Animator.Finished)
                    {
                        _poseActive = false;
                    }
                    break;
                case FSM.FSM.StateStep.Destructor:
                    _poseActive = false;
                    PoseAnimation = null;
                    break;
            }
        }

        public virtual void OnStateCelebration(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    if (!String.IsNullOrEmpty(Info.CelebrationAnimation))
                    {
                        Animator.CurrentAnimationName = Info.CelebrationAnimation;
                    }
                    else
                    {
                        Animator.CurrentAnimationName = Info.IdleAnimation;
                    }
                    break;
                case FSM.FSM.StateStep.Tick:
                    // The return to idle happens only when the info asks for it. Otherwise the
                    // last frame holds.
                    if (Animator.Finished && Info.CelebrationReturnToIdle)
                    {
                        if (Animator.CurrentAnimationName != Info.IdleAnimation)
                        {
                            Animator.CurrentAnimationName = Info.IdleAnimation;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Sub States
        protected void SubStateInactive(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            // Does nothing. This is the resting state used by Reset and CleanupCurrentAttack.
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    break;
                case FSM.FSM.StateStep.Tick:
                    break;
                case FSM.FSM.StateStep.Destructor:
                    break;
            }
        }

        /// <summary>
        /// The shared heavy-swing charging logic runs first on every step, as a special with a 0 charging duration and no charged attack. The
        /// counter-specific steps below then run on top of it.
        /// </summary>
        protected void SubStateSpecialCounterCharging(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            // The shared charging logic runs first on every step. On entry, the counter fields
            // below are therefore reset after it has run.
            Owner.BaseStateHeavySwingCharging(stateStep, deltaTime, true, "HeavySwing", SpecialAttack, Info.SpecialCounterChargingAnimation, 0f, null);
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // Clears the timeout and the pending reaction, holds the attack without a
                    // manual release, and advertises a counter threat with the special's damage
                    // cut to an int, or 0 if there is no special.
                    _counterChargeTimeoutTimer = 0;
                    Owner.HeldAttackNoManualRelease = true;
                    _counterReactionShouldActivate = false;
                    Owner.CounterThreatActive = true;
                    Owner.CounterThreatTimer = 0;
                    Owner.CounterThreatDamageHint = (int)(SpecialAttack?.Damage ?? 0);
                    break;
                case FSM.FSM.StateStep.Tick:
                    // All of this runs only on the authoritative side and while the owner has an
                    // attack.
                    if (Owner.HasAuthority && Owner.CurrentAttack != null)
                    {
                        if (_counterReactionShouldActivate)
                        {
                            // With authority, if the "counter" button gets mashed enough, release the charge early
                            Owner.HeldAttackShouldUnleash = true;
                            // The threat is dropped and the held button is forced released, so the
                            // charge ends after the hit is caught.
                            Owner.CounterThreatActive = false;
                            Owner.AttackButtonForceReleaseHold = true;
                        }
                        else
                        {
                            // Example: with a limit of 1.5 and a deltaTime of 0.016, the timeout
                            // fires on about the 94th tick without a hit. A limit of 0 or less
                            // turns the timeout off.
                            Owner.CounterThreatTimer += deltaTime;
                            _counterChargeTimeoutTimer += deltaTime;
                            if(Info.SpecialCounterTimeoutTimeLimit > 0 && _counterChargeTimeoutTimer >= Info.SpecialCounterTimeoutTimeLimit)
                            {
                                // Times out if player doesn't press attack within time window
                                Owner.AttackButtonForceReleaseHold = true;
                                Owner.StartMutationPose(Info.SpecialCounterChargeTimeoutAnimation);
                            }
                        }
                    }
                    break;
                case FSM.FSM.StateStep.Destructor:
                    // Restores hurtability, which BeforeHurt took away, whichever way charging
                    // ends.
                    Owner.CounterThreatActive = false;
                    Owner.CanBeHurt = true;
                    break;
            }
        }

        protected void SubStateSpecialCounterAttack(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // The owner cannot be hurt for the whole counter attack, and the destructor
                    // restores this.
                    Owner.CanBeHurt = false;
                    break;
                case FSM.FSM.StateStep.Destructor:
                    Owner.CanBeHurt = true;
                    break;
            }
        }

        protected void SubStateDiveKick(FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.FSM.StateStep.Constructor:
                    // With NoDive set, the kick moves only horizontally under normal gravity.
                    // Otherwise it starts with the dive's initial vertical speed and falls under
                    // dive-kick gravity. In both cases the X speed is the attack's displacement
                    // speed times HorizontalValue.
                    if (Info.DiveKickNoDive)
                    {
                        Owner.BodyComponent.Displacement.Speed = new Vector3(Owner.CurrentPlayerAttack.Displacement.Speed * Owner.HorizontalValue, 0, 0);
                        Owner.BodyComponent.Displacement.MaxSpeed = Owner.BodyComponent.Displacement.Speed.WithZ(Owner.GravityMaxSpeed);
                        Owner.BodyComponent.Displacement.Acceleration = Owner.BodyComponent.Displacement.Acceleration.WithZ(Owner.GravityAcceleration);
                    }
                    else
                    {
                        Owner.BodyComponent.Displacement.Speed = new Vector3(Owner.CurrentPlayerAttack.Displacement.Speed * Owner.HorizontalValue, 0, GameSettings.Singleton.DiveKickInitialVerticalSpeed);
                        Owner.BodyComponent.Displacement.MaxSpeed = Owner.BodyComponent.Displacement.Speed.WithZ(Owner.GravityMaxSpeed);
                        Owner.BodyComponent.Displacement.Acceleration = Owner.BodyComponent.Displacement.Acceleration.WithZ(Owner.DiveKickGravity);
                    }

                    // The move is limited to 2 seconds, and the minimum-duration timer starts at
                    // zero.
                    _localTimer = 2.0f;
                    _diveKickTimer = 0;
                    break;
                case FSM.FSM.StateStep.Tick:
                    _localTimer -= deltaTime;
                    _diveKickTimer += deltaTime;

                    // Any X collision with the camera bounds or the playfield sets the X speed cap
                    // to zero, so the owner does not push into the wall.
                    if(Owner.BodyComponent.CameraCollision.X != 0 || Owner.BodyComponent.PlayfieldCollision.X != 0)
                    {
                        Owner.BodyComponent.Displacement.MaxSpeed = Owner.BodyComponent.Displacement.MaxSpeed.WithX(0);
                    }

                    // Check for bounce - do not allow as soon as dive kick animation starts
                    if (Owner.IsOnGround && _diveKickTimer >= Info.DiveKickMinDuration || _localTimer <= 0)
                    {
                        return;
                    }

                    // A bounce needs all of these: the owner falling, damage and movement
                    // authority, a hit from attack box 0, bouncing allowed, the attack held for at
                    // least 0.15 seconds, and a horizontal direction held.
                    var hitDamageInfo = Owner.GetAttackBoxDamageInfo(0) as global::Paris.Game.Damage.DamageInfoEx;
                    if (
                       Owner.BodyComponent.Displacement.Speed.Z < 0 && 
                       Owner.HasDamageAuthority &&
                       hitDamageInfo != null &&
                       hitDamageInfo.HasHit &&
                       !Info.DiveKickNoBounce &&
                       Owner.HasAuthority &&
                       Owner.AttackButtonHoldTimer >= 0.15f &&
                       Owner.GetDirection().X != 0
                       )
                    {
                        // The button is released and the attack refreshed so it can hit again. The
                        // bounce itself goes through the PlayerDiveKickBounce message sent to the
                        // owner rather than being applied here.
                        Owner.AttackButtonForceReleaseHold = true;
                        hitDamageInfo.RefreshAttack(false);
                        Engine.Messaging.MessageSystem.Singleton.SendMessageTo(Owner, Owner, (int)GameNetworkMessageType.PlayerDiveKickBounce, null, false, false);
                    }

                    break;
                case FSM.FSM.StateStep.PostTick:

                    // Perform a standard landing feedback if nothing was hit (or bouncing is disabled)
                    global::Paris.Game.Damage.DamageInfoEx damageInfo = Owner.GetAttackBoxDamageInfo(0) as global::Paris.Game.Damage.DamageInfoEx;
                    // HasHit that is null or false both count as no hit.
                    if (damageInfo?.HasHit != true || Info.DiveKickNoBounce)
                    {
                        // When the heavy-attack check passes, a dust puff is spawned unless the
                        // owner is on a vehicle. The break then skips the finish check for this
                        // tick.
                        if (Owner.CheckHeavyAttack(deltaTime))
                        {
                            if (Owner.VehicleType == VehicleType.None)
                            {
                                var landingVfx = (Engine.Effects.FX)Engine.Scene.GameObjectPoolManager.Singleton.SpawnObject(
                                    GameSettings.Singleton.EnvironmentalVFXPath,
                                    new Vector3(Owner.Position.X, Owner.Position.Y - 0.1f, Owner.Position.Z));
                                landingVfx.PlayAnimation("DustJumpLanding");
                                landingVfx.HorizontalFlipped = Owner.HorizontalFlipped;
                            }
                            break;
                        }
                    }

                    // Finish the move once landed (or stuck against the playfield) after the minimum duration, or when timed out
                    bool canFinishAttack =
                        ((Owner.IsOnGround || Owner.BodyComponent.HasCollidedWithPlayfieldOnZ) && _diveKickTimer >= Info.DiveKickMinDuration) ||
                        (_localTimer <= 0);

                    // Example: with a minimum duration of 0.3, a landing at 0.2 seconds keeps the
                    // move going, while a landing at 0.35 seconds or the 2-second countdown ending
                    // finishes it.
                    if (canFinishAttack)
                    {
                        // The attack is put into recovery and marked as not interrupted before the
                        // next state is chosen.
                        Owner.CurrentAttackState = Character.AttackStates.Recovery;
                        Owner.WasStateInterrupted = false;

                        // Direction input is only read with authority. Elsewhere it counts as not
                        // held, so no sprint starts.
                        bool directionalHeld = false;
                        if (Owner.HasAuthority)
                        {
                            directionalHeld = Owner.GetDirection() != Vector2.Zero;
                        }

                        // A sprint is tried first. If none starts, the idle input check runs with
                        // whether the mutation's animation has finished.
                        if (!Owner.DoSprintCheck(directionalHeld))
                        {
                            Owner.CheckIdleInputs(deltaTime, Animator.Finished);
                        }
                    }
                    break;
                case FSM.FSM.StateStep.Destructor:
                    // Restore deceleration regardless of why we are ending
                    Owner.BodyComponent.Displacement.MaxSpeed = Owner.BodyComponent.Displacement.MaxSpeed.WithZ(Owner.GravityMaxSpeed);
                    // Gravity is restored because NoDive and non-NoDive entries leave different Z
                    // values, and a bounce changes them too.
                    Owner.BodyComponent.Displacement.Acceleration = Owner.BodyComponent.Displacement.Acceleration.WithZ(Owner.GravityAcceleration);
                    break;
            }
        }
        #endregion
    }
}
