/*
 * Drives an animated, damaging hazard with a byte-keyed state machine. It waits for a trigger,
 * idles, then runs an optional pre-attack, the attack and an optional post-attack, and finally
 * returns to idle or despawns if pooled. A second animator plays overlay animations next to each
 * state. It renders just below or above the base sprite and widens the visibility zone. The attack
 * is looked up by name in Init, and its damage info is made in Reset and given to every attack
 * box. Only the host has authority to start attacks. The FSM state is sent in packets, and clients
 * apply it by changing state. Init must run before Tick, Render or visibility changes, because it
 * creates the overlay animator.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;

using Microsoft.Xna.Framework;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Paris.Game.Actor
{
    // StaticHazard is a base class for hazard objects that rely on animations
    // to resolve their attack pattern.
    public class StaticHazard : AnimatedGameObject, ITrigger3DListener
    {
    	protected const string CATEGORY_CLASS_SOUND					= "Class - Sound";
    	protected const string CATEGORY_CLASS_VISUAL				= "Class - Visual";
    	protected const string CATEGORY_CLASS_STATICHAZARD			= "Class - Static Hazard";
    	protected const string CATEGORY_INSTANCE_STATICHAZARD		= "Intance - Static Hazard";

        /// <summary>
        /// Values are cast to byte for the FSM and for packets. AddStates registers its handlers in
        /// the same order as the first five values, and Custom comes after them.
        /// </summary>
        protected enum StaticHazardState
        {
            WaitingForTrigger,
            Idle,
            PreAttack,
            Attack,
            PostAttack,
            Custom
        }
        
        /// <summary>
        /// Name of an entry in AttackList. When it is empty no attack stats are loaded, so Reset
        /// produces no damage info.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_STATICHAZARD)]
        [Description("")]
        public string Attack { get; set; }

        protected FSM _fsm                              = new FSM();
        /// <summary>
        /// Created in Init and set to null in Uninit. Several members use it without a null check.
        /// </summary>
        protected AnimatedObject2d _overlayAnimator;
        protected AttackStats _currentAttack            = null;
        /// <summary>
        /// Shared countdown. Idle loads it with AttackDelay and Attack loads it with
        /// AttackDuration, each in its state constructor.
        /// </summary>
        protected float _timer                          = 0.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_STATICHAZARD)]
        [Description("")]
        public AttackTargetType AttackTargets { get; set; } = AttackTargetType.Players;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_STATICHAZARD)]
        [Description("")]
        public float AttackDelay { get; set; } = 3.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_STATICHAZARD)]
        [Description("Looping sound while attacking")]
        public SoundID AttackSoundLoop { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_STATICHAZARD)]
        [Description("(Optional) If > 0, the duration of the attack; else it plays & finishes the Attack animation once.")]
        public float AttackDuration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_STATICHAZARD)]
        [Description("Generate a DamageInfo right from the start.")]
        public bool AlwaysHurt { get; set; } = true;

        /// <summary>
        /// One damage info serves every attack box index. It is refreshed each time Attack is
        /// entered.
        /// </summary>
        protected DamageInfoEx _currentDamageInfo;

        protected AnimationTextureID _defaultPalette = new AnimationTextureID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Palette used for this StaticHazard")]
        public AnimationTextureID DefaultPalette
        {
            get
            {
                return _defaultPalette;
            }
            set
            {
                _defaultPalette = value;
                // The palette is applied to the base animator straight away, so changes show in
                // the editor as well.
                Animator.CurrentAnimationTextureID = value.GetTextureID();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Waiting animation")]
        public AnimationID WaitingAnimation { get; set; } = new AnimationID();

        protected AnimationID _idleAnimation        = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Active animation")]
        public AnimationID IdleAnimation
        {
            get
            {
                return _idleAnimation;
            }
            set
            {
                _idleAnimation = value;
                // Editor preview only. Selecting an idle animation shows it on the base sprite at
                // once.
                if (ContextManager.Singleton.EditorMode && !_idleAnimation.IsEmpty)
                    Animator.CurrentAnimationID = _idleAnimation.GetAnimID();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("(Optional) Pre-attack animation")]
        public AnimationID PreAttackAnimation   { get; set; } = new AnimationID();

        protected AnimationID _attackAnimation      = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Attack animation")]
        public AnimationID AttackAnimation
        {
            get
            {
                return _attackAnimation;
            }
            set
            {
                _attackAnimation = value;
                // The attack animation is previewed only when no idle animation is set, so the
                // idle preview takes priority.
                if (ContextManager.Singleton.EditorMode && IdleAnimation.IsEmpty && !_attackAnimation.IsEmpty)
                    Animator.CurrentAnimationID = _attackAnimation.GetAnimID();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("(Optional) Post-attack animation")]
        public AnimationID PostAttackAnimation  { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Idle animation overlaid over base sprite")]
        public AnimationID OverlayIdleAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Pre-attack animation overlaid over base sprite")]
        public AnimationID OverlayPreAttackAnimation  { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Attack animation overlaid over base sprite")]
        public AnimationID OverlayAttackAnimation  { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_VISUAL)]
        [Description("Post-attack animation overlaid over base sprite")]
        public AnimationID OverlayPostAttackAnimation  { get; set; } = new AnimationID();

        public override bool ShouldUpdateNetwork
        {
            get
            {
                // A state change is enough to force a network update, even if nothing else on the
                // object has changed.
                return (CanReplicate && _fsm.HasChanged) || base.ShouldUpdateNetwork;
            }
        }

        public override bool IsVisibleOnScreen
        {
            get => base.IsVisibleOnScreen;
            protected set
            {
                base.IsVisibleOnScreen = value;
                // The overlay follows the base sprite's on-screen flag, so overlay animations can
                // tell when they are off screen.
                _overlayAnimator.IsVisibleOnScreen = value;
            }
        }

        /// <summary>
        /// Subclasses override this to draw the overlay above the base sprite instead of below it.
        /// </summary>
        protected virtual bool RenderOverlayUnder => true;

        public override NetworkRole Role
        {
            get
            {
                // The host is the authority. Every client is a simulated proxy that only applies
                // states read from packets.
                if (!NetworkManagerBase.Singleton.IsHost)
                    return NetworkRole.SimulatedProxy;

                return NetworkRole.Authority;
            }
        }

        /// <summary>
        /// Called when a trigger is set up. It puts the hazard back into WaitingForTrigger.
        /// </summary>
        public void OnTriggerSetup(Trigger3D trigger)
        {
            _fsm.SetState((byte)StaticHazardState.WaitingForTrigger);
        }

        public virtual void OnTriggered(Trigger3D trigger, GameObject2d activator)
        {
            // Only a waiting hazard is woken. Activations in any other state are ignored.
            if (_fsm.IsInState((byte)StaticHazardState.WaitingForTrigger))
            {
                _fsm.ChangeState((byte)StaticHazardState.Idle);
            }
        }

        public override void Init()
        {
            // The FSM is initialised on every Init, but states are added only before the first
            // initialisation. Re-initialising therefore does not register the handlers twice.
            _fsm.Init();

            if (!Initialized)
            {
                AddStates();
            }

            base.Init();

            // The overlay uses the same animation set as the base sprite, so overlay animation
            // names resolve in that set.
            _overlayAnimator = new AnimatedObject2d();
            _overlayAnimator.AnimationSetPath = AnimationSet;
            _overlayAnimator.Init();

            // Every animation ID is resolved against the base animator, including the overlay
            // ones.
            DefaultPalette.Source = Animator;
            WaitingAnimation.Source = Animator;
            IdleAnimation.Source = Animator;
            PreAttackAnimation.Source = Animator;
            AttackAnimation.Source = Animator;
            PostAttackAnimation.Source = Animator;
            OverlayIdleAnimation.Source = Animator;
            OverlayPreAttackAnimation.Source = Animator;
            OverlayAttackAnimation.Source = Animator;
            OverlayPostAttackAnimation.Source = Animator;

            // Attack stats are skipped in the editor. In play, an unknown attack name fails the
            // assert instead of leaving the hazard harmless.
            if (!ContextManager.Singleton.EditorMode && !string.IsNullOrEmpty(Attack))
            {
                _currentAttack = AttackList.Singleton.GetAttack(Attack);
                Assert.Throw(_currentAttack != null, $"Could not find Attack named \"{Attack}\" for {GetType().FullName}!");
            }
        }

        public override void PreTick()
        {
            base.PreTick();
            _fsm.PreTick();
        }

        public override void Tick(float deltaTime)
        {
            // The overlay is advanced first, then the base object, then the current state handler.
            _overlayAnimator.Tick(deltaTime);
            base.Tick(deltaTime);
            _fsm.Tick(deltaTime);
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);
            _fsm.PostTick(deltaTime);
            // The overlay is placed after the FSM post-tick, so it follows any movement made in
            // that tick, offset the same way as the base animation.
            Vector3 overlayPos = Position + AnimationOffset;
            _overlayAnimator.SetPosition(overlayPos);
        }

        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // Packet layout is a bool flag, then the state byte only when the flag is true, then
            // the base data. ReadPacket reads the fields in the same order. A full game sync
            // always includes the state.
            bool sendStateChange = forGameSync || _fsm.HasChanged;

            packetWriter.Write(sendStateChange);

            if (sendStateChange)
            {
                packetWriter.Write(_fsm.CurrentState);
                // Once a state has been sent, the FSM is told not to change it again before the
                // next tick.
                _fsm.CanChangeBetweenTicks = false;
            }

            base.WritePacket(packetWriter, forGameSync);
        }

        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            bool stateChanged = packetReader.ReadBoolean();

            if (stateChanged)
            {
                byte state = packetReader.ReadByte();
                // ChangeState runs the state's constructor, so clients start the matching
                // animations locally.
                _fsm.ChangeState(state);
            }

            return base.ReadPacket(packetReader, forGameSync);
        }

        public override void Uninit()
        {
            // The base is torn down first. The overlay is then released and cleared.
            base.Uninit();
            _fsm.Uninit();
            _overlayAnimator?.Uninit();
            _overlayAnimator = null;
        }

        /// <summary>
        /// Virtual so subclasses can register extra handlers, such as one for Custom.
        /// </summary>
        protected virtual void AddStates()
        {
            _fsm.AddState(new FSM.State(StateWaitingForTrigger));
            _fsm.AddState(new FSM.State(StateIdle));
            _fsm.AddState(new FSM.State(StatePreAttack));
            _fsm.AddState(new FSM.State(StateAttack));
            _fsm.AddState(new FSM.State(StatePostAttack));
        }

        public override void Reset()
        {
            base.Reset();
            // Each reset makes a fresh damage info. The hit does not turn the victim to face the
            // hazard.
            if (AlwaysHurt)
            {
                _currentDamageInfo = _currentAttack?.GenerateDamageInfo(this);
            
                if (_currentDamageInfo != null)
                {
                    _currentDamageInfo.FaceInstigatorOnHit = false;
                }
            }

            // The overlay is rewound and stopped, and the hazard restarts in Idle rather than
            // waiting for a trigger.
            _overlayAnimator?.Reset();
            _overlayAnimator?.Stop();
            _fsm.SetState((byte)StaticHazardState.Idle);
        }

        public override void LoseFocus()
        {
            base.LoseFocus();
            // Losing focus puts the hazard back to its reset state.
            Reset();
        }

        public override void Render()
        {
            base.Render();
            _fsm.Render();

            if (IsVisibleOnScreen && ShouldRenderAnimator)
            {
                bool sizeVisible = Animator.VisibleAndRendered;

                if (_overlayAnimator.Visible)
                {
                    _overlayAnimator.HorizontalFlipped = HorizontalFlipped;
                    float priority = this.GetRenderPriority();
                    // The overlay is drawn a tiny step from the base priority. For example, a base
                    // priority of 5 gives 4.99999 when drawn under and 5.00001 when drawn over.
                    _overlayAnimator.Render(priority + (RenderOverlayUnder ? -0.00001f : 0.00001f));
                }
            }
        }

        public override Rectangle GetVisibilityZone()
        {
            if (_overlayAnimator.Visible)
            {
                // When the overlay is visible, its current frame is added to the visibility zone,
                // so an overlay that reaches past the base sprite still counts as on screen.
                return Rectangle.Union(base.GetVisibilityZone(), _overlayAnimator.GetCurrentFrameRect(true));
            }

            return base.GetVisibilityZone();
        }

        public override CollisionFlag GetAttackBoxDefaultType() 
            => CollisionFlag.PLAYER;

        /// <summary>
        /// The same damage info is returned for every index. It is null when no attack was
        /// generated.
        /// </summary>
        public override DamageInfo GetAttackBoxDamageInfo(int index) => _currentDamageInfo;

        public override Range Get3DAttackBoxDepth(int index)
        {
            if (_currentDamageInfo != null)
            {
                // The attack's depth range is moved to the hazard's Y, so depth is checked around
                // the hazard's own position.
                return _currentDamageInfo.Depth.Offset(Position.Y);
            }

            return base.Get3DAttackBoxDepth(index);
        }

        public void Face(GameObject2d obj)
        {
            if (obj != null)
            {
                // Does nothing when obj is null.
                HorizontalFlipped = ParisMath.GetFlipToTarget(Position, obj.Position);
            }
        }

        /// <summary>
        /// Hook for subclasses to hold back an attack. When it returns false the hazard stays in
        /// Idle, and the spent timer lets it try again on every later visible tick.
        /// </summary>
        protected virtual bool TryAttack()
        {
            return true;
        }

        protected virtual void StateWaitingForTrigger(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Falls back from the waiting animation to the idle animation. With neither
                    // set, the animation is stopped.
                    if (!WaitingAnimation.IsEmpty)
                    {
                        PlayAnimation(WaitingAnimation.ID);
                    }
                    else if (!IdleAnimation.IsEmpty)
                    {
                        PlayAnimation(IdleAnimation.ID);
                    }
                    else
                    {
                        StopAnimation();
                    }
                    break;
                }
            }
        }

        protected virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    if (!IdleAnimation.IsEmpty)
                    {
                        // An idle animation that is already playing is not restarted. In the
                        // editor, an empty idle animation leaves the preview running.
                        if (Animator.CurrentAnimationName != IdleAnimation.ID)
                            PlayAnimation(IdleAnimation.ID);
                    }
                    else if (!ContextManager.Singleton.EditorMode)
                    {
                        StopAnimation();
                    }
                    if (OverlayIdleAnimation.IsValid)
                    {
                        // An overlay already on this animation is replayed from the start rather
                        // than left where it was.
                        if (_overlayAnimator.CurrentAnimationName == OverlayIdleAnimation.ID) 
                            _overlayAnimator.Replay();
                        else 
                            _overlayAnimator.CurrentAnimationName = OverlayIdleAnimation.ID;
                    }
                    else 
                    {
                        _overlayAnimator.Stop();
                    }
                    
                    // For example, an AttackDelay of 3 at 60 ticks per second gives about 180
                    // visible ticks before an attack. Time off screen does not count.
                    _timer = AttackDelay;
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    if (IsVisibleOnScreen)
                    {
                        _timer -= deltaTime;
                        // Clients also count down, but only the authority changes state. Clients
                        // then follow from the packet.
                        if (HasAuthority && _timer <= 0.0f && TryAttack())
                        {
                            if (!PreAttackAnimation.IsEmpty && PreAttackAnimation.IsValid)
                            {
                                _fsm.ChangeState((byte)StaticHazardState.PreAttack);
                            }
                            else
                            {
                                _fsm.ChangeState((byte)StaticHazardState.Attack);
                            }
                        }
                    }
                    break;
                }
            }
           
        }

        protected void StatePreAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Played without an empty check, because Idle only enters this state when a
                    // valid pre-attack animation is set.
                    PlayAnimation(PreAttackAnimation.ID);
                    if (OverlayPreAttackAnimation.IsValid)
                    { 
                        if (_overlayAnimator.CurrentAnimationName == OverlayPreAttackAnimation.ID) 
                            _overlayAnimator.Replay();
                        else 
                            _overlayAnimator.CurrentAnimationName = OverlayPreAttackAnimation.ID;
                    }
                    else 
                    {
                        _overlayAnimator.Stop();
                    }
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    // The attack starts once the pre-attack animation has finished playing.
                    if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)StaticHazardState.Attack);
                    }
                    break;
                }
            }
           
        }

        protected virtual void StateAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    if (!AttackAnimation.IsEmpty)
                    {
                        PlayAnimation(AttackAnimation.ID);
                    }                    

                    if (OverlayAttackAnimation.IsValid) 
                    { 
                        if (_overlayAnimator.CurrentAnimationName == OverlayAttackAnimation.ID)
                            _overlayAnimator.Replay();
                        else 
                            _overlayAnimator.CurrentAnimationName = OverlayAttackAnimation.ID;
                    }

                    // The damage info is refreshed on every entry, so each attack counts as a new
                    // hit.
                    _currentDamageInfo?.RefreshAttack();
                    _timer = AttackDuration;
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    bool startPost = false;

                    // Pooled objects end their own attack even without authority. With no
                    // AttackDuration, the attack ends when the animation finishes.
                    if (HasAuthority || PoolObject)
                    {
                        if (AttackDuration > 0.0f)
                        {
                            _timer -= deltaTime;
                            if (_timer <= 0.0f)
                                startPost = true;
                        }
                        else
                        {
                            if (Animator.Finished)
                                startPost = true;
                        }
                    }
                    
                    // The loop sound is requested on every tick while the hazard is visible.
                    if (IsVisibleOnScreen)
                        AudioManager.Singleton.PlaySound(AttackSoundLoop);

                    if (startPost)
                    {
                        if (!PostAttackAnimation.IsEmpty && PostAttackAnimation.IsValid)
                        {
                            _fsm.ChangeState((byte)StaticHazardState.PostAttack);
                        }
                        else
                        {
                            // Without a post-attack animation, a pooled hazard despawns straight
                            // away, and any other hazard returns to Idle.
                            if (PoolObject)
                            {
                                this.Despawn();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)StaticHazardState.Idle);
                            }
                        }
                    }

                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // The overlay is hidden whenever Attack is left.
                    _overlayAnimator.Visible = false;
                    break;
                }
            }
        }

        protected void StatePostAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Played without an empty check, because Attack only enters this state when a
                    // valid post-attack animation is set.
                    PlayAnimation(PostAttackAnimation.ID);
                    if (OverlayPostAttackAnimation.IsValid)
                    { 
                        if (_overlayAnimator.CurrentAnimationName == OverlayPostAttackAnimation.ID) 
                            _overlayAnimator.Replay();
                        else 
                            _overlayAnimator.CurrentAnimationName = OverlayPostAttackAnimation.ID;
                    }
                    else 
                    {
                        _overlayAnimator.Stop();
                    }
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    if (Animator.Finished)
                    {
                        // The same ending rule as Attack: pooled hazards despawn and the others go
                        // back to Idle.
                        if (PoolObject)
                        {
                            this.Despawn();
                        }
                        else
                        {
                            _fsm.ChangeState((byte)StaticHazardState.Idle);
                        }
                    }
                    break;
                }
            }
        }        
    }
}
