/*
 * Runs a henchman boss that waits in a Birth state, then alternates roaming with a Burp projectile
 * attack. Reset forces Birth outside the editor. Birth's destructor computes max HP once, revives
 * the boss and, in Survival with a boss bar, announces it to the HUD. Roaming fires Burp whenever
 * _burpDelayTimer runs out, and a grudge reaction hops toward the target carrying the Burp action.
 * Tokka's spinning shell heals instead of hurting. DisableVRDeath switches KO and death staggering
 * back to base behaviour.
 */
using System.ComponentModel;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.System.Networking;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    public class Rahzar : BossHenchman
    {
        #region Actions, States and Messages

        protected enum RahzarState
        {
            /// <summary>
            /// Both states continue from BossHenchmanState.Custom.
            /// </summary>
            Birth = BossHenchmanState.Custom,
            Burp = BossHenchmanState.Custom + 1,

            /// <summary>
            /// DO NOT USE THIS STATE.
            /// </summary>
            Custom = BossHenchmanState.Custom + 2
        }

        private enum RahzarAction
        {
            /// <summary>
            /// Burp and Start share the first value past BossHenchmanAction.End, so Burp is this
            /// class's only action, handled in StartAction.
            /// </summary>
            Burp = BossHenchmanAction.End,

            Start = BossHenchmanAction.End,
            End = BossHenchmanAction.End + 1
        }

        #endregion

        /// <summary>
        /// Reload value for _burpDelayTimer after each roaming burp.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_CHARGE)]
        [DescriptionAttribute("Time Rahzar should be roaming before using the Burp attack.")]
        public float RoamTimeBeforeBurp { get; set; } = 3;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_CHARGE)]
        [DescriptionAttribute("Time Rahzar should be roaming before using the Burp attack.")]
        public float DownDuration { get; set; } = 3;

        /// <summary>
        /// When set, StateKO runs only the base handler and BossDeathStateStaggering defers to the
        /// base class.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS)]
        [DescriptionAttribute("Should this disable the VR death?")]
        public bool DisableVRDeath { get; set; }

        /// <summary>
        /// Reset sets it to 0, so the first authoritative roaming tick after a reset burps at once
        /// (0 - deltaTime &lt; 0).
        /// </summary>
        private float _burpDelayTimer;

        private EnemyAttackStats _burpAttack;

        protected override byte KnockdownKOState => (byte)EnemyState.KO;

        /// <summary>
        /// True while in knockdown state.
        /// </summary>
        public override bool IsInStateKnockdown => false;

        /// <summary>
        /// True if the music should change when Rahzar is dead.
        /// </summary>
        protected override bool ShouldChangeMusic => false;

        /// <summary>
        /// Counted as a boss death only in Survival mode.
        /// </summary>
        public override bool IsBossDeathCounted => GameInfo.Singleton.GameMode == GameMode.Survival;

        /// <summary>
        /// Not cleared by Reset, so ComputeBossMaxHP runs only on the first exit from Birth for
        /// this instance.
        /// </summary>
        private bool _hasComputedMaxHP;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Rahzar()
        {
            // Grudge reactions never turn into the super special attack.
            CanDoSuperSpecialAttackAsGrudgeReaction = false;
        }

        public override void Init()
        {
            base.Init();

            if (!ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RahzarKick");
                _burpAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RahzarBurp");
            }
        }

        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateBirth));
            _fsm.AddState(new FSM.State(StateBurp));
        }

        public override void Reset()
        {
            base.Reset();

            _burpDelayTimer = 0f;

            // HACK: For some reason the PoolManager does not call Enter for the first state, even when Start is called - not sure why
            if (!ContextManager.Singleton.EditorMode)
            {
                _fsm.SetState((byte)RahzarState.Birth);
            }
        }

        protected override void StartPostGrudgeReaction()
        {
            // The hop goes to the charge-attack position and carries the Burp action.
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            // Move it towards its target for a bit
            StartHop((byte)RahzarAction.Burp, GetChargeAttackPosition(true));
        }

        protected override void SelectSpecial()
        {
            // A special means roaming, and the roaming tick fires the Burp on its timer.
            _fsm.ChangeState((byte)BossHenchmanState.Roaming);

            _currentPattern = BossHenchmanPattern.Roam;
        }

        protected override void StartAction(byte action)
        {
            if (!HasAuthority)
            {
                return;
            }

            // The slot is released for every action, including those passed to the base class.
            ReleaseCurrentSlot();

            if (action == (byte)RahzarAction.Burp)
            {
                _fsm.ChangeState((byte)RahzarState.Burp);
                return;
            }

            base.StartAction(action);
        }

        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            // A damage hit from TokkaSpinningShell adds its damage to HP, cancels death, forces
            // Hurt and skips the base processing.
            if (attackResult.DamageInfo is DamageInfoEx damageInfo && damageInfo.Attack.Name == "TokkaSpinningShell")
            {
                HP += (int)damageInfo.Damage; // Make tokka rolling not tickle scary old rahzar
                attackResult.VictimHasJustDied = false; // Don't die from it, inflate his ego instead

                _fsm.ChangeState((byte)EnemyState.Hurt);

                return;
            }

            base.ProcessAttackResult(attackResult, processType);
        }

        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            // The shoot animation message fires the Burp projectile only on the authoritative
            // instance; every other message goes to the base class.
            if (messageName == ANIMATION_MESSAGE_SHOOT)
            {
                if (HasAuthority)
                {
                    ShootProjectileAttack(_burpAttack.ProjectileAttack, 0);
                }
            }
            else
            {
                base.AnimationMessageReceived(animator, messageName);
            }
        }

        protected void StateBirth(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Survival starts in idle instead of the intro; either way the boss cannot be
                    // hurt until Birth ends.
                    if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        PlayAnimation(IdleAnim.ID, false, 1);
                    } else
                    {
                        PlayAnimation("Intro", false, 1f);
                    }

                    CanBeHurt = false;
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Tick:
                    if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        // Replays idle whenever an animation finishes so it keeps looping during
                        // the Survival wait.
                        if (Animator.Finished && Animator.CurrentAnimationName != IdleAnim.ID)
                        {
                            PlayAnimation(IdleAnim.ID, false, 1);
                        }

                        // Only the host decides when Birth ends in Survival.
                        if (!NetworkManager.Singleton.IsHost)
                        {
                            break;
                        }

                        // Get out of this state when the arena is closed
                        if (ContextManager.Singleton.CurrentContext is SurvivalContext context && context.Manager.IsInArena)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    } else
                    {
                        // Outside Survival, Birth ends when the intro animation finishes.
                        if (!Animator.Finished)
                        {
                            break;
                        }

                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    if (!_hasComputedMaxHP)
                    {
                        // Computed before Revive so the revive can use the final maximum.
                        ComputeBossMaxHP();
                        _hasComputedMaxHP = true;
                    }

                    Revive();

                    // Announces the boss bar to the HUD only in Survival, and only from the
                    // authoritative instance.
                    if (GameInfo.Singleton.GameMode == GameMode.Survival && HasAuthority && HasBossBar)
                    {
                        MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.BossHUD, new BossHUDMessageExtraInfo(BossMessageType.Started, HUDName, HPRatio, (byte)Rank));
                    }

                    CanBeHurt = true;
                    break;
            }
        }

        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            // Base roaming runs first, so a state change it makes this frame is seen through
            // _fsm.HasChanged.
            base.StateRoaming(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Tick:
                    // The timer counts down only on authoritative roaming ticks with no state
                    // change. With the default 3, after a burp it must drop below 0 across roaming
                    // ticks before the next Burp starts.
                    if (_fsm.HasChanged || !HasAuthority || (_burpDelayTimer -= deltaTime) >= 0)
                    {
                        break;
                    }

                    _burpDelayTimer = RoamTimeBeforeBurp;
                    StartAction((byte)RahzarAction.Burp);
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    // We want to be hurt when losing poise
                    HasArmor = false;
                    break;
            }
        }

        public void StateBurp(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // The loop timer takes the length of the burp's loop animation.
                        CurrentEnemyAttack = _burpAttack;
                        _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_burpAttack.AnimLoop));
                        // Reapplied every tick, so becoming enraged mid-burp speeds the animation
                        // at once; the destructor restores 1.
                        SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        SetAnimationSpeed(1f);
                        StopAction();
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
                    }
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
        {
            // Base KO runs first; the voice line and deactivation below are skipped when
            // DisableVRDeath is set.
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
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Tick:
                    if (!Animator.Finished)
                    {
                        break;
                    }

                    // Reset sends the FSM back to Birth outside the editor before the boss is
                    // deactivated and the post-death wait starts.
                    Reset();

                    Active = false;

                    _bossDeathWaitTimer = PostDeathWaitDuration;
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        protected override void BossDeathStateStaggering(FSM.StateStep stateStep, float deltaTime)
        {
            if (DisableVRDeath)
            {
                base.BossDeathStateStaggering(stateStep, deltaTime);
                return;
            }

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Tick:
                    // Skips staggering and goes straight to Falling on the first tick.
                    _bossDeathFSM.ChangeState((byte)BossDeathState.Falling);
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }
    }
}
