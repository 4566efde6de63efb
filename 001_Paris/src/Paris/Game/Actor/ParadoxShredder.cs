/*
 * Runs a boss that chains a standard attack into a three-hit combo, opens with a grudge attack
 * when the target is already in reach, and teleports between bursts of close-range attacks. The
 * grudge, proximity, counter-on-hurt and burst-interrupt reactions all go through
 * SelectCloseRangeAttack. It either spends the teleport counter on a random teleport or starts the
 * standard attack or grudge combo through StartAction. OnAttackOutcome sets _comboAttackHitTarget
 * when a combo attack deals damage, OnAttackEnd reads it to move to the next combo state, and each
 * combo state's constructor clears it again. Burst projectiles get a rift animation variant that
 * avoids repeating the previous one.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
    public class ParadoxShredder : SuperShredder
    {
        #region Actions and States

        /// <summary>
        /// Category under which the teleport tuning properties are grouped.
        /// </summary>
        protected const string CATEGORY_CLASS_BOSS_TELEPORT = "Class - Boss - Teleport";

        /// <summary>
        /// Loaded in Init outside editor mode, and compared by reference in OnAttackOutcome to tell
        /// combo hits apart from projectile hits.
        /// </summary>
        private EnemyAttackStats _comboAttack1Grudge;
        private EnemyAttackStats _comboAttack2;
        private EnemyAttackStats _comboAttack3;

        private int _mutagenDefectStandardAttackCounter = 0;
        /// <summary>
        /// Starts at 0 and only this class writes it, so the first SelectCloseRangeAttack teleports
        /// unless a teleport-out has already refilled it.
        /// </summary>
        private int _teleportStandardAttackCounter = 0;

        /// <summary>
        /// If true, the combo attack hit the target, so we may continue the combo when it is finished.
        /// </summary>
        private bool _comboAttackHitTarget;

        /// <summary>
        /// Values continue after SuperShredderState.Custom so they never overlap the base
        /// states.
        /// </summary>
        protected enum ParadoxShredderState
        {
            /// <summary>
            /// Grudge opener, entered only through StartAction with SuperShredderAction.End;
            /// OnAttackEnd does not chain from it.
            /// </summary>
            ComboAttack1Grudge = SuperShredderState.Custom + 0,
            /// <summary>
            /// Reached from StandardAttack when the standard attack dealt damage.
            /// </summary>
            ComboAttack2 = SuperShredderState.Custom + 1,
            /// <summary>
            /// Last stage; OnAttackEnd never chains past it, so the combo ends here.
            /// </summary>
            ComboAttack3 = SuperShredderState.Custom + 2,

            LethalRift = SuperShredderState.Custom + 3,

            /// <summary>
            /// DO NOT USE THIS STATE.
            /// </summary>
            Custom = SuperShredderState.Custom + 4
        }

        #endregion

        #region Properties

        /// <summary>
        /// Rolled with GetRandomInt in Reset and each time the MutagenDefect state is entered.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_MUTAGEN_DEFECT)]
        [DescriptionAttribute("Number of standard attacks before doing a Mutagen Blast instead")]
        public Range MutagenDefectStandardAttackCountRequirement { get; set; } = new Range(2, 5);

        /// <summary>
        /// Rolled into _teleportStandardAttackCounter each time the teleport-out state starts,
        /// giving the number of close-range attacks before the next teleport.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_TELEPORT)]
        [DescriptionAttribute("Number of standard attacks before doing a random teleport instead")]
        public Range TeleportStandardAttackCountRequirement { get; set; } = new Range(2, 5);

        /// <summary>
        /// Compared against ParisMath.GetRandom(), so the default 0.7 sends about 70% of teleports
        /// into Burst (the rift) as the follow-up.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_TELEPORT)]
        [DescriptionAttribute("Chance of doing rift attack after teleport")]
        public float TeleportBurstAttackChance { get; set; } = 0.7f;

        public override bool IsParadox => true;

        public override bool CanShadowLink => false;

        public override bool CanShadowCounter => false;

        public override bool CanBeStunned => false;

        /// <summary>
        /// Invincible only while the MutagenDefect state is active.
        /// </summary>
        public override bool HasMutagenInvincibility => _fsm.IsInState((byte)SuperShredderState.MutagenDefect);

        /// <summary>
        /// Matches the two cases where OnAttackEnd chains to another combo stage: StandardAttack or
        /// ComboAttack2 with a landed hit.
        /// </summary>
        protected override bool IsNextStateAnAttackState => (_fsm.IsInState((byte)BossHenchmanState.StandardAttack) || _fsm.IsInState((byte)ParadoxShredderState.ComboAttack2)) && _comboAttackHitTarget;

        protected override bool AllowOutroInSurvival => true;

        #endregion

        /// <summary>
        /// Rift animation names; SpawnBurstAttack picks an index, and SetupBurstProjectile maps the
        /// projectile's Userdata back to a name.
        /// </summary>
        private string[] LETHAL_RIFT_PROJECTILE_VARIANTS = {
            "AstralBebop",
            "AstralGroundchuck",
            "AstralMetalhead",
            "AstralRatking",
            "AstralRocksteady",
            "AstralSlash",
            "AstralTokka"
        };

        /// <summary>
        /// Null until the first rift projectile is set up, so the first variant roll is always
        /// accepted.
        /// </summary>
        private string _previousLethalRiftProjectileAnim;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParadoxShredder()
        {
            // Tuning defaults for inherited roaming and super special settings, set before any
            // editor or class property values apply.
            RoamMaxDurationNormal = 0f;
            RoamMaxDurationEnraged = 0f;
            RoamAttackCountBeforeSpecial = 0;
            SuperSpecialAttackRequirement = 0;
            SuperSpecialAttackNormalRequirement = 2;

            // A 160 by 96 zone spanning -80..80 horizontally and -48..48 vertically around the
            // boss.
            ProximityReactionZone = new Rectangle(-80, -48, 160, 96);

            BurstWavesToSpawn = new Range(3, 5);
        }

        public override void Init()
        {
            base.Init();

            // The combo attack fields stay unset in editor mode.
            if (!ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ParadoxShredderStandardAttack");
                _comboAttack1Grudge = (EnemyAttackStats)AttackList.Singleton.GetAttack("ParadoxShredderStandardAttackGrudge");
                _comboAttack2 = (EnemyAttackStats)AttackList.Singleton.GetAttack("ParadoxShredderStandardAttack2");
                _comboAttack3 = (EnemyAttackStats)AttackList.Singleton.GetAttack("ParadoxShredderStandardAttack3");
                _fireTrailAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("ParadoxShredderFireTrailProjectile");
                _burstAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("ParadoxShredderBurstProjectile");
            }
        }

        public override void Reset()
        {
            base.Reset();

            // Rolls the mutagen counter again on every reset.
            _mutagenDefectStandardAttackCounter = MutagenDefectStandardAttackCountRequirement.GetRandomInt();
        }

        protected override void AddStates()
        {
            base.AddStates();

            // Handlers for the combo states that StartAction and OnAttackEnd switch to;
            // StandardAttack keeps its inherited registration with the overridden handler.
            _fsm.AddState(new FSM.State(StateComboAttack1Grudge));
            _fsm.AddState(new FSM.State(StateComboAttack2));
            _fsm.AddState(new FSM.State(StateComboAttack3));
        }


        protected override void OnMutagenDefectEnd()
        {
            // Only the authoritative instance starts the teleport.
            if (!HasAuthority)
            {
                return;
            }

            // 0xFF (no follow-up) is passed as the post-teleport action here, so Mutagen never
            // rolls for a rift.
            StartTeleportToRandomPosition(0xFF);
        }

        protected override void StartCounterOnHurt()
        {
            // A counter on hurt always takes the grudge path, or teleports if the teleport counter
            // is spent.
            SelectCloseRangeAttack(true);
        }

        /// <summary>
        /// Each call either teleports, spending the whole counter, or uses up one close-range
        /// attack. forGrudge starts the grudge combo (SuperShredderAction.End) instead of the
        /// standard attack.
        /// </summary>
        protected void SelectCloseRangeAttack(bool forGrudge)
        {
            // Counter spent: teleport without decrementing, and let StateTeleportOut refill it.
            // With the 0.7 default, a roll of 0.5 follows up with Burst and a roll of 0.8 passes
            // 0xFF. Example: a refill of 3 gives three attacks (3→2, 2→1, 1→0), and the fourth
            // call teleports.
            if (_teleportStandardAttackCounter <= 0)
            {
                StartTeleportToRandomPosition(ParisMath.GetRandom() < TeleportBurstAttackChance ? (byte)SuperShredderAction.Burst : (byte)0xFF);
                return;
            } else
            {
                _teleportStandardAttackCounter--;
            }

            Player target = Target;
            // For a non-grudge request, the standard attack's reach is placed at the boss position
            // and inflated by 8, 8. If either combat-ring attack slot or the target itself is
            // inside it, the grudge combo is used instead.
            if (target != null && !forGrudge)
            {
                Rectangle attackReachBox = GetAttackReach(_standardAttack).OffsetExt(Position2D).InflateExt(8, 8);
                if (attackReachBox.Contains(Target.CombatRing.AttackSlotLeft.GetPosition(this, attackReachBox.X)) || attackReachBox.Contains(Target.CombatRing.AttackSlotRight.GetPosition(this, attackReachBox.X)) || attackReachBox.Contains(Target.Position2D))
                {
                    forGrudge = true;
                }
            }

            StartAction(forGrudge ? (byte)SuperShredderAction.End : (byte)BossHenchmanAction.StandardAttack);
        }

        /// <summary>
        /// The one action this boss adds, numbered right after SuperShredder's (End): the grudge
        /// variant opens the combo with its own first stage.
        /// </summary>
        protected override void StartAction(byte action)
        {
            // Every action except End goes to the base class; End starts the grudge combo.
            if (action != (byte)SuperShredderAction.End)
            {
                base.StartAction(action);
                return;
            }

            // Non-authoritative instances leave the state alone and wait for the authoritative
            // one.
            if (!HasAuthority)
                return;

            // Frees the held attack slot before switching straight into the grudge state.
            ReleaseCurrentSlot();
            _fsm.ChangeState((byte)ParadoxShredderState.ComboAttack1Grudge);
        }

        protected override void StartGrudgeReaction()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            OnStartedGrudgeReaction();

            // Refreshes the target before the attack; forGrudge is true, so the reach check is
            // skipped.
            UpdateTarget();

            SelectCloseRangeAttack(true);
        }

        protected override void StartProximityReaction()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            OnStartedProximityReaction();

            // Chooses one of the players gathered in the proximity list as the forced target.
            // Passing false lets the reach check upgrade the attack to the grudge combo.
            SetTarget(_proximityNearbyPlayers[ParisMath.GetRandom(0, _proximityNearbyPlayers.Count - 1)], true);

            SelectCloseRangeAttack(false);
        }

        protected override void StartSuperSpecial()
        {
            // The super special is always the Mutagen Defect action.
            StartAction((byte)SuperShredderAction.MutagenDefect);

        }

        #region Common Callback

        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            if (HasAuthority)
            {
                // Only hits that deal damage with one of the four combo attacks count. Fire trail
                // and burst projectile hits never set the flag.
                if (attackResult.DidDamage)
                {
                    var attack = CurrentAttack;
                    if (attack == _standardAttack || attack == _comboAttack1Grudge || attack == _comboAttack2 || attack == _comboAttack3)
                    {
                        _comboAttackHitTarget = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the current attack animation is over.
        /// </summary>
        protected override void OnAttackEnd()
        {
            // Standard attack hit → ComboAttack2; ComboAttack2 hit → ComboAttack3. A miss, the
            // grudge opener or ComboAttack3 falls through to the base handling.
            if (HasAuthority && _comboAttackHitTarget)
            {
                if (_fsm.IsInState((byte)BossHenchmanState.StandardAttack))
                {
                    _fsm.ChangeState((byte)ParadoxShredderState.ComboAttack2);
                    return;
                } else if (_fsm.IsInState((byte)ParadoxShredderState.ComboAttack2))
                {
                    _fsm.ChangeState((byte)ParadoxShredderState.ComboAttack3);
                    return;
                }
            }

            base.OnAttackEnd();
        }

        #endregion

        private int SelectLethalRiftProjectileVariantIndex()
        {
            // At most 30 rolls are made. If every roll matches the previous name (compared
            // case-insensitively), the last roll is returned even though it repeats.
            int tries = 30;
            int index = 0;
            string variant = "";

            do
            {
                index = ParisMath.GetRandom(0, LETHAL_RIFT_PROJECTILE_VARIANTS.Length - 1);
                variant = LETHAL_RIFT_PROJECTILE_VARIANTS[index];
            } while (--tries > 0 && string.Equals(variant, _previousLethalRiftProjectileAnim, StringComparison.InvariantCultureIgnoreCase));

            return index;
        }

        protected override void SpawnBurstAttack()
        {
            var position = this.Position;
            var target = FindRandomTarget(false);
            // Aims at a random target, or at zero if it stands on the boss position. With no
            // target, a random angle across HalfTau * 2 (a full turn) is used.
            var direction = target != null ? ParisMath.NormalizedOrZero(target.Position2D - Position2D).ToVector3() : ParisMath.Vector3FromAngle((float)ParisMath.GetRandom() * ParisMath.HalfTau * 2);

            // The chosen index is passed to Projectile.Spawn, and SetupBurstProjectile turns the
            // projectile's Userdata back into an animation name.
            int variant = SelectLethalRiftProjectileVariantIndex();

            var projectile = Projectile.Spawn(this, _burstAttack, position, direction, null, variant);
            SetupBurstProjectile(projectile);
        }

        protected override void SetupBurstProjectile(Projectile projectile)
        {
            // Lethal Rift does funny stuff with texture variants
            string variant = LETHAL_RIFT_PROJECTILE_VARIANTS[Math.Max(projectile.Userdata, 0) % LETHAL_RIFT_PROJECTILE_VARIANTS.Length];
            // Negative Userdata clamps to 0 and larger values wrap. For example, -1 gives index 0
            // (AstralBebop) and 9 gives 9 % 7 = 2 (AstralMetalhead).
            projectile.Animator.CurrentAnimationName = variant;

            // Remembered so the next SelectLethalRiftProjectileVariantIndex call rerolls this
            // name.
            _previousLethalRiftProjectileAnim = projectile.Animator.CurrentAnimationName;
        }

        protected override void OnBurstInterrupt()
        {
            if (!HasAuthority)
            {
                return;
            }

            // An interrupted burst resumes with the grudge path or a teleport.
            SelectCloseRangeAttack(true);
        }

        #region States

        /// <summary>
        /// Mutagen state -- performs Mutagen attack.
        /// </summary>
        /// <param name="stateStep"></param>
        /// <param name="deltaTime"></param>
        public override void StateMutagenDefect(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                // Rerolled each time Mutagen Defect starts.
                _mutagenDefectStandardAttackCounter = MutagenDefectStandardAttackCountRequirement.GetRandomInt();
            }

            base.StateMutagenDefect(stateStep, deltaTime);
        }

        public override void StateTeleportOut(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                // Refilled on every teleport-out, including those from OnMutagenDefectEnd.
                _teleportStandardAttackCounter = TeleportStandardAttackCountRequirement.GetRandomInt();
            }

            base.StateTeleportOut(stateStep, deltaTime);
        }

        private void BaseStateComboAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Shared by all four combo stages; each stage restarts the state timer.
                    _roamer.AttackReady = false;
                    _stateTimeElapsed = 0;

                    // Cleared on every stage entry, so each stage must land its own hit for
                    // OnAttackEnd to chain onward.
                    _comboAttackHitTarget = false;
                    break;
                case FSM.StateStep.Tick:
                    _stateTimeElapsed += deltaTime;
                    break;
                case FSM.StateStep.Destructor:
                    // StopAction is skipped when moving into another combo stage, so the action
                    // spans the whole combo and stops only when the combo is left.
                    if (_fsm.NextState != (byte)BossHenchmanState.StandardAttack && _fsm.NextState != (byte)ParadoxShredderState.ComboAttack1Grudge && _fsm.NextState != (byte)ParadoxShredderState.ComboAttack2 && _fsm.NextState != (byte)ParadoxShredderState.ComboAttack3)
                    {
                        StopAction();
                    }
                    break;
            }

            // Runs after the combo bookkeeping, so the base attack logic sees the CurrentAttack
            // set by the calling state.
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// StandardAttack state -- performs StandardAttack.
        /// </summary>
        /// <param name="stateStep"></param>
        /// <param name="deltaTime"></param>
        protected override void StateStandardAttack(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                // Set before BaseStateComboAttack so the shared attack logic uses this stage's
                // attack; the other three stages do the same.
                CurrentAttack = _standardAttack;
            }

            BaseStateComboAttack(stateStep, deltaTime);
        }

        protected void StateComboAttack1Grudge(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                CurrentAttack = _comboAttack1Grudge;
            }

            BaseStateComboAttack(stateStep, deltaTime);
        }

        protected void StateComboAttack2(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                CurrentAttack = _comboAttack2;
            }

            BaseStateComboAttack(stateStep, deltaTime);
        }

        protected void StateComboAttack3(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                CurrentAttack = _comboAttack3;
            }

            BaseStateComboAttack(stateStep, deltaTime);
        }

        protected override void BossDeathStateStaggering(FSM.StateStep stateStep, float deltaTime)
        {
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

        /// <summary>
        /// Seconds left before the survival outro stops waiting and forces the boss out of the
        /// wave.
        /// </summary>
        protected float _survivalOutroFailsafeTimer;

        protected override void StateOutro(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateOutro(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Armed after base.StateOutro has handled its constructor.
                    _survivalOutroFailsafeTimer = 15;
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Tick:
                    _survivalOutroFailsafeTimer -= deltaTime;
                    // After 15 seconds of outro with the boss still active in the wave, it leaves
                    // the wave and plays the down animation once. Clearing IsActiveInWave stops
                    // this from repeating.
                    if (_survivalOutroFailsafeTimer <= 0 && IsActiveInWave)
                    {
                        IsActiveInWave = false;

                        PlayAnimation(DownAnim.ID, false, 1f);
                    }
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        #endregion
    }
}
