/*
 * Runs the Tokka boss henchman on top of the BossHenchman state machine. Reset puts it into a
 * Birth state, where it cannot be hurt. It leaves Birth when its intro ends, or in Survival when
 * the host sees the arena is active; on the way out it computes max HP once and revives. While
 * roaming, an authority-side countdown starts a spinning-shell charge. The charge bounces off
 * walls and off the playfield's Y limits, and after a set time it passes through ChargeEnd back to
 * Roaming. The RahzarBurpProjectile attack is ignored during the charge and causes a timed
 * SmellyStun at other times.
 */
namespace Paris.Game.Actor
{
    using NetworkManagerBase = CalteRia.System.Networking.NetworkManagerBase;
    using CalteRia.Audio;
    using Damage;
    using Microsoft.Xna.Framework;
    using CalteRia;
    using CalteRia.Context;
    using CalteRia.Damage;
    using CalteRia.Physic;
    using CalteRia.Data;
    using CalteRia.Graphics;
    using global::Paris.System;
    using global::Paris.System.FSM;
    using global::Paris.Game.System;
    using global::System.ComponentModel;

    public class Tokka : BossHenchman
    {

        #region Nested Types

        /// <summary>
        /// These ids are cast to byte and used in the same FSM as the EnemyState and
        /// BossHenchmanState ids, so they start at 28 (Birth=28, SmellyStun=29, ChargeEnd=30,
        /// Custom=31). Moving the start value could make them clash with those ids.
        /// </summary>
        private enum TokkaState
        {
            Birth = 28,
            SmellyStun,
            ChargeEnd,
            Custom,
        }

        #endregion Nested Types

        #region Fields and Constants

        /// <summary>
        /// When true, the charge's Y max speed is negative. It is set from the attack position when
        /// the charge starts, toggled on each Y playfield collision, and read when the charge antic
        /// ends.
        /// </summary>
        private bool _chargeFaceUp;
        /// <summary>
        /// Counts down only on authority-side roaming ticks. It is refilled to
        /// RoamTimeBeforeSpinningShell on Reset and each time it triggers a charge, and it is not
        /// refilled when roaming is left by another route.
        /// </summary>
        private float _chargeDelayTimer;
        /// <summary>
        /// Seconds spent in the current charge; it is zeroed when the Charge state starts.
        /// </summary>
        private float _chargeTimer;
        /// <summary>
        /// Never cleared by Reset, so ComputeBossMaxHP runs only on the first exit from Birth, even
        /// after a KO has sent Tokka back through Birth.
        /// </summary>
        private bool _hasComputedMaxHP;
        /// <summary>
        /// Seconds of SmellyStun left; it is loaded from SmellyStunDuration on entry.
        /// </summary>
        private float _smellyStunTimer;

        #endregion Fields and Constants

        #region Constructors

        public Tokka()
        {
            CanDoSuperSpecialAttackAsGrudgeReaction = false;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// When true, StateKO does nothing after the base KO handling, and BossDeathStateStaggering
        /// runs only the base behaviour.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Should this disable the VR death?")]
        public bool DisableVRDeath { get; set; }

        /// <summary>
        /// Example: with the default of 3 and authority, roaming ticks must bring _chargeDelayTimer
        /// below zero before StartAction(Charge) fires.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss - Charge")]
        [Description("Time Tokka should be roaming before using the Spinning Shell attack")]
        public float RoamTimeBeforeSpinningShell { get; set; } = 3f;

        /// <summary>
        /// X scales the reflected X speed on a wall hit and Y scales the reflected Y speed on a
        /// playfield Y collision. With 0.35, a speed of 200 becomes -70.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss - Charge")]
        [Description("Speed factor to scale by when turning around.")]
        public Vector2 SpinningShellTurnSpeedFactor { get; set; } = new(0.35f, 0.35f);

        /// <summary>
        /// Applied as the Y max speed when the charge antic ends, signed by _chargeFaceUp: 35 when
        /// heading down, -35 when heading up.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss - Charge")]
        [Description("Speed on the Y axis during the Spinning Shell charge.")]
        public float SpinningShellSpeedY { get; set; } = 35f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss - Charge")]
        [Description("Duration of the Spinning Shell charge attack.")]
        public float SpinningShellDuration { get; set; } = 5f;

        /// <summary>
        /// Seconds StateSmellyStun lasts before it changes to Roaming.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss - Charge")]
        [Description("Duration of the Spinning Shell charge attack.")]
        public float SmellyStunDuration { get; set; } = 3f;

        protected override byte KnockdownKOState => (byte)EnemyState.KO;

        /// <summary>
        /// Always false, whatever state the FSM is in.
        /// </summary>
        public override bool IsInStateKnockdown
        {
            get
            {
                return false;
            }
        }

        protected override bool ShouldChangeMusic
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The boss death counts only in Survival mode.
        /// </summary>
        public override bool IsBossDeathCounted
        {
            get
            {
                return GameInfo.Singleton.GameMode == GameMode.Survival;
            }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// In editor mode the attack lookups are skipped, so _standardAttack and _chargeAttack keep
        /// whatever the base left in them.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (!ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TokkaSlash");
                _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TokkaSpinningShell");
            }
        }

        /// <summary>
        /// Registers handlers for Birth, SmellyStun and ChargeEnd; Custom gets no handler here.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateBirth));
             
            _fsm.AddState(new FSM.State(StateSmellyStun));
            _fsm.AddState(new FSM.State(StateChargeEnd));
        }

        /// <summary>
        /// Clears the charge and stun bookkeeping and refills the roam countdown. Outside the
        /// editor it then forces the FSM into Birth; StateKO relies on this when it calls Reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _chargeFaceUp = false;
            _chargeDelayTimer = RoamTimeBeforeSpinningShell;
            _chargeTimer = 0;
            _smellyStunTimer = 0;

            if (!ContextManager.Singleton.EditorMode)
            {
                // Start tokka in the Birth state
                _fsm.SetState((byte)TokkaState.Birth);
            }
        }


        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
        }

        /// <summary>
        /// Goes straight to Charge instead of choosing among specials, and sets the pattern to Roam
        /// for when the charge finishes.
        /// </summary>
        protected override void SelectSpecial()
        {
            _fsm.ChangeState((byte)BossHenchmanState.Charge);
            _currentPattern = BossHenchmanPattern.Roam;
        }

        /// <summary>
        /// Without authority it returns before releasing the slot. Charge is handled here by
        /// entering the Charge state, and every other action goes to the base.
        /// </summary>
        protected override void StartAction(byte action)
        {
            if (!HasAuthority)
            {
                return;
            }

            ReleaseCurrentSlot();
            if (action == (byte)BossHenchmanAction.Charge)
            {
                _fsm.ChangeState((byte)BossHenchmanState.Charge);
            }
            else
            {
                base.StartAction(action);
            }
        }

        /// <summary>
        /// Together with ProcessAttackResult, this makes the burp projectile harmless during a
        /// charge. When Tokka is not charging, the hit is not ignored and leads to SmellyStun
        /// instead.
        /// </summary>
        protected override bool ShouldIgnoreAttack(DamageInfo dmg)
        {
            DamageInfoEx damageInfoEx = dmg as DamageInfoEx;
            if (base.ShouldIgnoreAttack(dmg) ||
                (damageInfoEx != null && damageInfoEx.Attack.Name == "RahzarBurpProjectile" && _fsm.IsInState((byte)BossHenchmanState.Charge)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// During Charge, and only on the authority side, the PROJECTILE flag is added to the base
        /// attack-box flags.
        /// </summary>
        public override CollisionFlag GetAttackBoxDefaultType()
        {
            if (_fsm.IsInState((byte)BossHenchmanState.Charge) && HasAuthority)
            {
                return CollisionFlag.PROJECTILE | base.GetAttackBoxDefaultType();
            }

            return base.GetAttackBoxDefaultType();
        }

        /// <summary>
        /// The empty body means attack outcomes trigger nothing for Tokka, and the base handler is
        /// not called.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
        }

        /// <summary>
        /// A burp hit outside Charge switches to SmellyStun and skips the base result processing
        /// for that hit; all other results go to the base.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            DamageInfoEx damageInfoEx = attackResult.DamageInfo as DamageInfoEx;
            if (damageInfoEx != null && damageInfoEx.Attack.Name == "RahzarBurpProjectile" && !_fsm.IsInState((byte)BossHenchmanState.Charge))
            {
                _fsm.ChangeState((byte)TokkaState.SmellyStun);
            }
            else
            {
                base.ProcessAttackResult(attackResult, processType);
            }
        }

        /// <summary>
        /// Reverses the charge horizontally. MaxSpeed.X is negated, and Speed.X is reflected and
        /// damped: 200 with factor 0.35 becomes -70. Because the vectors are multiplied by a Z of
        /// 0, Z is zeroed in both. The network update is forced when replication is allowed, so
        /// peers see the turn.
        /// </summary>
        protected override void OnChargeHitWall()
        {
            HorizontalFlipped = !HorizontalFlipped;
            BodyComponent.Displacement.MaxSpeed *= new Vector3(-1, 1, 0);
            BodyComponent.Displacement.Speed *= new Vector3(-SpinningShellTurnSpeedFactor.X, 1, 0);
            _forceUpdateNetwork = CanReplicate;
        }

        /// <summary>
        /// Only the charge attack gets its Y max speed set here, so it travels diagonally during
        /// Delivery.
        /// </summary>
        protected override void OnAttackAnticEnd()
        {
            base.OnAttackAnticEnd();

            if (CurrentEnemyAttack == _chargeAttack)
            {
                BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithY((_chargeFaceUp ? -1 : 1) * SpinningShellSpeedY);
            }
        }

        /// <summary>
        /// Overridden as a no-op so a charge never backfires.
        /// </summary>
        public override void StartChargeBackfire()
        {
            // No Backfire.
        }

        /// <summary>
        /// Birth state: Tokka is invulnerable from entry until exit.
        /// </summary>
        protected void StateBirth(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        // In Survival Tokka idles instead of playing the intro, because leaving
                        // Birth there depends on the arena rather than on an animation.
                        PlayAnimation(IdleAnim.ID, false);
                    }
                    else
                    {
                        PlayAnimation("Intro", false);
                    }
                    CanBeHurt = false;
                    break;
                case FSM.StateStep.Tick:
                    if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        // The idle is played without looping, so it is restarted each time it
                        // finishes.
                        if (Animator.Finished && Animator.CurrentAnimationName != IdleAnim.ID)
                        {
                            PlayAnimation(IdleAnim.ID, false);
                        }
                        // In Survival only the host changes state from here, once the current
                        // context is a SurvivalContext whose manager reports being in the arena.
                        if (NetworkManagerBase.Singleton.IsHost)
                        {
                            if (ContextManager.Singleton.CurrentContext is SurvivalContext survivalContext && survivalContext.Manager.IsInArena)
                            {
                                _fsm.ChangeState((byte)EnemyState.Idle);
                            }
                        }
                    }
                    else if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // The destructor runs on every exit from Birth, so this flag keeps the max-HP
                    // computation to the first exit while Revive runs each time.
                    if (!_hasComputedMaxHP)
                    {
                        ComputeBossMaxHP();
                        _hasComputedMaxHP = true;
                    }
                    Revive();

                    if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        // In Survival the boss HUD start message is sent from here; it needs
                        // authority and a boss bar.
                        if (HasAuthority && HasBossBar)
                        {
                            global::CalteRia.Messaging.MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.BossHUD, new BossHUDMessageExtraInfo(BossMessageType.Started, HUDName, HPRatio, (byte)Rank), true, true);
                        }
                    }

                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// SmellyStun state: movement stops but the Z max speed keeps gravity. Example: with the
        /// default of 3 s at 60 ticks per second, the stun ends after about 180 ticks. StopAction
        /// runs on any exit.
        /// </summary>
        protected void StateSmellyStun(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    PlayAnimation("Smellystun", false);

                    _smellyStunTimer = SmellyStunDuration;
                    break;
                case FSM.StateStep.Tick:
                    _smellyStunTimer -= deltaTime;
                    if (_smellyStunTimer <= 0)
                    {
                        _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    StopAction();
                    break;
            }

        }

        /// <summary>
        /// The base handler runs first. The countdown is skipped when the base has already changed
        /// state on this tick, and it is skipped off the authority side.
        /// </summary>
        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateRoaming(stateStep, deltaTime);
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (!_fsm.HasChanged && HasAuthority)
                    {
                        _chargeDelayTimer -= deltaTime;

                        // The strict comparison means the timer must go below zero. Starting at 3
                        // with ticks of 0.5, it reaches 0 after 6 ticks and fires on the 7th.
                        if (_chargeDelayTimer < 0)
                        {
                            _chargeDelayTimer = RoamTimeBeforeSpinningShell;
                            StartAction((byte)BossHenchmanAction.Charge);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Armor is removed whenever roaming ends.
                    HasArmor = false;
                    break;
            }
        }

        /// <summary>
        /// Charge state: Tokka faces the attack position and is assumed interrupted until the timed
        /// end clears _wasStateInterrupted. StopAction therefore runs here only for interruptions;
        /// ChargeEnd calls it on the normal path.
        /// </summary>
        protected override void StateCharge(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateCharge(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    HorizontalFlipped = AttackPositionCenter.X < Position.X;
                    _chargeFaceUp = AttackPositionCenter.Y < Position.Y;
                    _chargeTimer = 0;

                    // Assume this gets interupted
                    _wasStateInterrupted = true;
                    break;
                case FSM.StateStep.Tick:
                    _chargeTimer += deltaTime;

                    // After the impact animation finishes, Tokka turns around and goes back to the
                    // attack's loop animation.
                    if (!ChargeImpactAnim.IsEmpty && Animator.CurrentAnimationName == ChargeImpactAnim.ID && Animator.Finished)
                    {
                        HorizontalFlipped = !HorizontalFlipped;
                        Animator.CurrentAnimationName = CurrentEnemyAttack.AnimLoop;
                    }

                    if (HasAuthority)
                    {
                        // Hitting a Y limit during Delivery flips the Y max speed and reflects and
                        // damps the Y speed. _chargeFaceUp is kept in step with the new direction.
                        if (BodyComponent.HasCollidedWithPlayfieldOnY && _currentAttackState == Character.AttackStates.Delivery)
                        {
                            BodyComponent.Displacement.MaxSpeed *= new Vector3(1, -1, 0);
                            BodyComponent.Displacement.Speed *= new Vector3(1, -SpinningShellTurnSpeedFactor.Y, 0);
                            _chargeFaceUp = !_chargeFaceUp;
                        }

                        // The charge ends only once it is in Delivery and at least
                        // SpinningShellDuration has passed; time spent in earlier attack phases
                        // still counts.
                        if (_currentAttackState == Character.AttackStates.Delivery && _chargeTimer >= SpinningShellDuration)
                        {
                            _wasStateInterrupted = false;
                            _fsm.ChangeState((byte)TokkaState.ChargeEnd);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    if (_wasStateInterrupted)
                    {
                        StopAction();
                    }
                    break;
            }
        }

        /// <summary>
        /// ChargeEnd state: it halts everything except gravity and starts attack recovery. It
        /// returns to Roaming when the end animation finishes, and StopAction runs on exit.
        /// </summary>
        protected void StateChargeEnd(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    Animator.CurrentAnimationName = "Spinningshellend";
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    OnAttackRecoveryStart();
                    break;
                case FSM.StateStep.Tick:
                    if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    StopAction();
                    break;
            }
        }

        /// <summary>
        /// The base KO handling always runs first; the rest only applies when VR death is enabled.
        /// </summary>
        protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateKO(stateStep, deltaTime);

            if (DisableVRDeath)
            {
                return;
            }

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    AudioManager.Singleton.PlaySound(KOVOSound);
                    break;
                case FSM.StateStep.Tick:
                    // When the KO animation finishes, Reset puts the FSM back into Birth and
                    // clears the timers, the actor is deactivated, and the boss-death wait is
                    // started.
                    if (Animator.Finished)
                    {
                        Reset();
                        Active = false;
                        _bossDeathWaitTimer = PostDeathWaitDuration;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        /// <summary>
        /// Without DisableVRDeath the staggering step is skipped: the first Tick moves the death
        /// FSM to Falling and the base handler is never called.
        /// </summary>
        protected override void BossDeathStateStaggering(FSM.StateStep stateStep, float deltaTime)
        {
            if (DisableVRDeath)
            {
                base.BossDeathStateStaggering(stateStep, deltaTime);
                return;
            }
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    _bossDeathFSM.ChangeState((byte)BossDeathState.Falling);
                    break;
            }
        }
        #endregion Methods
    }
}
