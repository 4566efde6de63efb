/*
 * Runs the Dirtbag boss henchman and its two special actions: dig-n-poke, where it burrows, steers
 * underground toward its target and pokes up several times before resurfacing, and blinding flash,
 * a looped attack that can be paired with a Groundchuck partner. Grudge reactions and
 * SelectSpecial pick an action code, StartAction turns it into a state change, and the state
 * handlers chain DigStart, DigBurrowing, DigAttack and DigEnd. OnAttackEnd counts pokes to decide
 * between another burrow and resurfacing. Destructors check the next state so the shadow stays
 * hidden and the action stays open while the dig chain continues. GetCurrentActionTimeEstimate
 * reports the remaining time of the current action to team-up logic.
 */
namespace Paris.Game.Actor;

using global::System;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Linq;
using Microsoft.Xna.Framework;
using global::CalteRia;
using global::CalteRia.Context;
using global::CalteRia.Damage;
using global::CalteRia.Graphics;
using global::CalteRia.Graphics.Animations;
using global::CalteRia.Scene;
using global::CalteRia.Types;
using global::Paris.System;
using global::Paris.System.FSM;
using global::Paris.System.Utilities;
using global::Paris.Game.System;
using Range = global::CalteRia.Types.Range;

public class Dirtbag : BossHenchman
{
    /// <summary>
    /// Action codes passed as bytes to StartAction; DigNPoke is 4 and BlindingFlash is 5, Start
    /// equals 4 and End is one past the last action, so it is 6.
    /// </summary>
    public enum DirtbagAction
    {
        DigNPoke = 4,
        BlindingFlash,

        Start = DigNPoke,
        End = BlindingFlash + 1
    }

    /// <summary>
    /// State IDs cast to byte for _fsm; numbering runs DigStart 28, DigBurrowing 29, DigAttack 30,
    /// DigEnd 31, BlindingFlash 32, Custom 33.
    /// </summary>
    private enum DirtbagState
    {
        DigStart = 28,
        DigBurrowing,
        DigAttack,
        DigEnd,
        BlindingFlash,
        Custom
    }

    /// <summary>
    /// Looked up in Init only outside editor mode; OnAttackEnd compares the ending attack against
    /// this reference to recognise that a poke finished.
    /// </summary>
    EnemyAttackStats _pokeAttack;
    EnemyAttackStats _blindingFlashAttack;

    /// <summary>
    /// Seconds left before the burrow picks a new target; redrawn from DigNPokeBurrowRetargetDelay
    /// on each burrow start and each retarget.
    /// </summary>
    float _digNPokeRetargetDelay;
    /// <summary>
    /// Time spent in the current burrow leg; reset by every DigBurrowing constructor, so
    /// DigNPokeDuration limits each leg between pokes.
    /// </summary>
    float _digNPokeTimer;
    /// <summary>
    /// Pokes delivered in this dig-n-poke; zeroed in DigStart, raised in OnAttackEnd, and zero
    /// selects the large hole trap when burrowing.
    /// </summary>
    int _digNPokeAttackCount;
    Vector2 _digNPokeTargetDirection;
    /// <summary>
    /// Set in Reset to the first Groundchuck in the active scene, or null when there is none, which
    /// disables the flash team-up.
    /// </summary>
    Groundchuck _groundchuck;

    protected const string CATEGORY_CLASS_BOSS_DIG_N_POKE = "Class - Boss - Din N Poke";
    protected const string CATEGORY_CLASS_BOSS_BLINDING_FLASH = "Class - Boss - Blinding Flash";

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_ANIMATION)]
    public AnimationID DigStartAnim { get; set; } = new AnimationID();
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_ANIMATION)]
    public AnimationID DigBurrowedAnim { get; set; } = new AnimationID();
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_ANIMATION)]
    public AnimationID DigEndAnim { get; set; } = new AnimationID();

    /// <summary>
    /// Seconds between burrow retargets; a random value in this range is drawn each time.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public Range DigNPokeBurrowRetargetDelay { get; set; } = new(2f, 3f);
    /// <summary>
    /// Seconds a single burrow leg may last before it resurfaces through DigEnd.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public float DigNPokeDuration { get; set; } = 5.0F;
    /// <summary>
    /// Magnitude of the burrow velocity; the steering direction is scaled by this value.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public float DigNPokeBurrowMoveSpeed { get; set; } = 120.0F;
    /// <summary>
    /// Lerp factor per second; at 3.5 and a 1/60 s frame, each tick moves the heading about 5.8%
    /// toward the target direction.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public float DigNPokeBurrowTurnSpeed { get; set; } = 3.5f;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE), Description("Number of times to repeat the atttack during the dig-n-poke attack.")]
    public int DigNPokeRepeatCount { get; set; } = 3;
    /// <summary>
    /// Distance from the target at which burrowing switches to the poke attack.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public float DigNPokeAttackRadius { get; set; } = 16.0F;
    /// <summary>
    /// Pooled hazard spawned when the first burrow leg starts; later legs use the small variant.
    /// Init creates a pool of 5 for each path.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public string DigNPokeHoleTrapPath { get; set; }
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public string DigNPokeHoleTrapSmallPath { get; set; }
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_DIG_N_POKE)]
    public Vector2 DigNPokeHoleTrapSpawnOffset { get; set; } = new Vector2(0, 8);

    /// <summary>
    /// Length of the flash loop in seconds, rounded up to whole loops of the loop animation in
    /// StateBlindingFlash.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_BLINDING_FLASH), Description("Duration of the blinding flash (normal)")]
    public int BlindingFlashDurationNormal { get; set; } = 2;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_BLINDING_FLASH), Description("Duration of the blinding flash (enraged)")]
    public int BlindingFlashDurationEnraged { get; set; } = 3;
    /// <summary>
    /// Read when each flash starts, so becoming enraged mid-fight affects the next flash.
    /// </summary>
    public int BlindingFlashDurationCurrent => IsEnraged ? BlindingFlashDurationEnraged : BlindingFlashDurationNormal;
    /// <summary>
    /// Probability compared against ParisMath.GetRandom; 0.5 sends about half of multi-player
    /// grudge reactions to the flash.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_BOSS_BLINDING_FLASH), Description("Chance of blinding flash for grudge reaction when multiplayer")]
    public float BlindingFlashMultiplayerGrudgeChance { get; set; } = 0.5F;

    /// <summary>
    /// StartSuperSpecial in this class only returns to roaming and idle.
    /// </summary>
    public Dirtbag()
    {
        SuperSpecialAttackRequirement = 0;
    }

    public override void Init()
    {
        base.Init();

        // Binds the animation IDs to this actor's Animator so IsEmpty, ID and GetAnimID resolve
        // against it.
        DigStartAnim.Source = Animator;
        DigBurrowedAnim.Source = Animator;
        DigEndAnim.Source = Animator;

        // In editor mode the attacks stay null and no pools are created, so the dig and flash
        // states can't run there.
        if (!ContextManager.Singleton.EditorMode)
        {
            _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("DirtbagShovelSlap");
            _pokeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("DirtbagPoke");
            _blindingFlashAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("DirtbagBlindingFlash");
            GameObjectPoolManager.Singleton.AddPool(DigNPokeHoleTrapPath, 5);
            GameObjectPoolManager.Singleton.AddPool(DigNPokeHoleTrapSmallPath, 5);
        }
    }

    protected override void AddStates()
    {
        // Base states are registered first; the five Dirtbag states are added afterwards under
        // their own IDs.
        base.AddStates();

        _fsm.AddState(new FSM.State(StateDigStart));
        _fsm.AddState(new FSM.State(StateDigBurrowing));
        _fsm.AddState(new FSM.State(StateDigAttack));
        _fsm.AddState(new FSM.State(StateDigEnd));
        _fsm.AddState(new FSM.State(StateBlindingFlash));
    }

    public override void Reset()
    {
        base.Reset();
        // Find Groundchuck for partner assistance
        _groundchuck = (Groundchuck)Scene2d.Active.GetGameObjectsOfType<Groundchuck>().FirstOrDefault();
    }

    protected override void StartGrudgeReaction()
    {
        Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

        OnStartedGrudgeReaction();

        // Against a single player, or when the roll fails, the reaction is always dig-n-poke.
        if (IsGrudgeAgainstMultiplePlayers && ParisMath.GetRandom() < BlindingFlashMultiplayerGrudgeChance)
        {
            // In multiplayer against multiple players, there's a higher chance of Dirtbag doing a blinding flash.
            StartAction((byte)DirtbagAction.BlindingFlash);
        }
        else
        {
            StartAction((byte)DirtbagAction.DigNPoke);
        }
    }

    protected override void SelectSpecial()
    {
        // While a grudge reaction is active the special is fixed to dig-n-poke.
        if (_grudgeReactionActive)
        {
            _specialCurrent = (byte)DirtbagAction.DigNPoke;
        }
        else
        {
            // Query for next special action via synced randomization
            double rand = ParisMath.GetRandom();
            int totalRandomWeight = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
            // Math.Max guards against zero total weight; with both weights 0 the chance is 0 and
            // dig-n-poke is picked. With blast weight 1 and charge weight 3, the chance is 0.25.
            float normalizedBlastSpecialChance = (float)SpecialBlastRandomWeight / Math.Max(totalRandomWeight, 1);

            _specialCurrent = rand < normalizedBlastSpecialChance ? (byte)DirtbagAction.BlindingFlash : (byte)DirtbagAction.DigNPoke;

            // Once the same special has repeated SpecialMaxRandomDuplicates times, the pick is
            // flipped to the other one.
            if (_specialRandomPrevious == _specialCurrent && _specialRandomDuplicateCounter >= SpecialMaxRandomDuplicates)
            {
                _specialCurrent = _specialCurrent == (byte)DirtbagAction.DigNPoke ? (byte)DirtbagAction.BlindingFlash : (byte)DirtbagAction.DigNPoke;
            }
        }
    }

    protected override void StartSuperSpecial()
    {
        // No dedicated super special; Dirtbag goes back to roaming and idles.
        ChangePattern(BossHenchmanPattern.Roam);
        _fsm.ChangeState((byte)EnemyState.Idle);
    }

    protected override void StartAction(byte action)
    {
        // Only the authoritative instance starts actions.
        if (!HasAuthority)
        {
            return;
        }
        else
        {
            // Runs before every branch, including the base fallback.
            ReleaseCurrentSlot();

            switch (action)
            {
                case (byte)DirtbagAction.DigNPoke:
                    // Start special action with hop in order to break out of current position (if grudge reaction active), or
                    // start digging right away.
                    if (_grudgeReactionActive)
                    {
                        // A grudge reaction hops away from its current spot first; other cases
                        // start digging at once.
                        StartHop((byte)DirtbagAction.DigNPoke, GetChargeAttackPosition(true));
                        _grudgeReactionActive = false; // End grudge reaction now (even though charge isn't final action on hop complete)
                    }
                    else
                        _fsm.ChangeState((byte)DirtbagState.DigStart);
                    break;
                case (byte)DirtbagAction.BlindingFlash:
                    // If Groundchuck will take more than TeamUpWaitForPartnerDuration to perform its current action, execute right away.
                    // Otherwise, request Groundchuck to back up blinding flash action to speed up execution.
                    if (_groundchuck != null &&
                        _groundchuck.GetCurrentActionTimeEstimate() < TeamUpWaitForPartnerDuration)
                    {
                        // Taken only when the partner exists and its estimate is under
                        // TeamUpWaitForPartnerDuration; with a 2 s wait, an estimate of 1.5 s
                        // gives a team-up, while 3 s or no partner gives an immediate flash.
                        StartTeamUpRequest((byte)DirtbagState.BlindingFlash, _groundchuck, (byte)Groundchuck.GroundchuckAction.RocketHorn, TeamUpWaitForPartnerDuration, (byte)DirtbagState.BlindingFlash);
                    }
                    else
                    {
                        _fsm.ChangeState((byte)DirtbagState.BlindingFlash);
                    }
                    break;
                default:
                    // Any other action code goes to the base handling.
                    base.StartAction(action);
                    break;
            }
        }
    }

    protected override void OnAttackEnd()
    {
        // An authoritative poke ending does not reach base.OnAttackEnd; with DigNPokeRepeatCount
        // 3, counts 1 and 2 return to burrowing and 3 resurfaces.
        if (HasAuthority && CurrentEnemyAttack == _pokeAttack)
        {
            _digNPokeAttackCount++;
            if (_digNPokeAttackCount >= DigNPokeRepeatCount)
                _fsm.ChangeState((byte)DirtbagState.DigEnd);
            else
                _fsm.ChangeState((byte)DirtbagState.DigBurrowing);
        }
        else
            base.OnAttackEnd();
    }

    Vector2 GetBurrowDirection()
    {
        // If there is no target or it stands on the same spot, a random heading is returned, so
        // burrowing never starts with a zero direction.
        if (Target != null && Target.Position2D != Position2D)
            return ParisMath.NormalizedOrZero(Target.Position2D - Position2D);
        else
            return ParisMath.Vector2FromAngle((float)(ParisMath.GetRandom() * Math.PI * 2));
    }

    public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
    {
        // Manholes don't affect Dirtbag
        if (attacker is Manhole)
            return AttackResult.Unaffected;
        else
            return base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
    }

    /// <summary>
    /// Remaining seconds of the current action; every branch clamps at 0 so overrunning never
    /// yields a negative value.
    /// </summary>
    public override float GetCurrentActionTimeEstimate()
    {
        switch (_fsm.CurrentState)
        {
            case (byte)DirtbagState.DigStart:
                {
                    // Covers one burrow leg plus both dig animations; e.g. 5 + 0.8 start + 0.6 end
                    // = 6.4 s, minus _digNPokeTimer.
                    float duration = DigNPokeDuration
                        + ((DigStartAnim.IsEmpty == false) ? Animator.GetAnimationDuration(DigStartAnim.GetAnimID()) : 0)
                        + ((DigEndAnim.IsEmpty == false) ? Animator.GetAnimationDuration(DigEndAnim.GetAnimID()) : 0);
                    return Math.Max(duration - _digNPokeTimer, 0);
                }
            case (byte)DirtbagState.DigBurrowing:
                {
                    float duration = DigNPokeDuration + ((DigEndAnim.IsEmpty == false) ? Animator.GetAnimationDuration(DigEndAnim.GetAnimID()) : 0);
                    return Math.Max(duration - _digNPokeTimer, 0);
                }
            case (byte)DirtbagState.DigAttack:
                // Only a final poke gets a finite estimate of poke animation, loop, recovery and
                // resurfacing; otherwise more burrowing follows, so float.MaxValue is returned.
                if (_digNPokeAttackCount >= DigNPokeRepeatCount)
                {
                    var estimate = (string.IsNullOrEmpty(_pokeAttack.Anim) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_pokeAttack.Anim)))
                        + (_attackLoopTimer ?? 0)
                        + (string.IsNullOrEmpty(_pokeAttack.AnimRecovery) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_pokeAttack.AnimRecovery)))
                        + ((DigEndAnim.IsEmpty == false) ? Animator.GetAnimationDuration(DigEndAnim.GetAnimID()) : 0);

                    return Math.Max(estimate - _stateTimeElapsed, 0);
                }
                else
                    return float.MaxValue;
            case (byte)DirtbagState.DigEnd:
                return Math.Max(((DigEndAnim.IsEmpty == false) ? Animator.GetAnimationDuration(DigEndAnim.GetAnimID()) : 0) - _stateTimeElapsed, 0);
            case (byte)DirtbagState.BlindingFlash:
                {
                    // Sums the flash windup, the loop time from _attackLoopTimer and the recovery
                    // animation.
                    var estimate = (string.IsNullOrEmpty(_blindingFlashAttack.Anim) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_blindingFlashAttack.Anim)))
                        + (_attackLoopTimer ?? 0)
                        + (string.IsNullOrEmpty(_blindingFlashAttack.AnimRecovery) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_blindingFlashAttack.AnimRecovery)));

                    return Math.Max(estimate - _stateTimeElapsed, 0);
                }
            default:
                return base.GetCurrentActionTimeEstimate();
        }
    }

    public override bool IsAvailableForTeamAssist(byte action)
    {
        // When roaming or idle, a dig-n-poke assist is always accepted; other actions and states
        // fall through to the base.
        if (IsInRoamingState || _fsm.IsInState((byte)EnemyState.Idle))
        {
            // Roaming or starting -- dig-n-poke available for team assist
            if (action == (byte)DirtbagAction.DigNPoke)
                return true;
            // regular action fallthrough
        }

        return base.IsAvailableForTeamAssist(action);
    }

    public override void StartTeamAssist(byte action)
    {
        // Non-authoritative instances ignore assist requests.
        if (!HasAuthority)
            return;

        if (action == (byte)DirtbagAction.DigNPoke)
            StartAction(action);
        else
            base.StartTeamAssist(action);
    }

    public void StateDigStart(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // The shadow stays hidden for the whole dig chain and is restored by whichever
                // destructor leaves it.
                _shadow.Visible = false;

                PlayAnimation(DigStartAnim.ID);
                _digNPokeAttackCount = 0;

                HasArmor = true;
                // Clears current movement so the dig animation plays in place.
                BodyComponent.Displacement.ResetSpeed();
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);
                break;
            case FSM.StateStep.Tick:
                // Reapplied every tick so enraging mid-state speeds the animation at once.
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);

                // Only the authoritative instance advances to burrowing once the dig animation
                // finishes.
                if (HasAuthority && Animator.Finished)
                    _fsm.ChangeState((byte)DirtbagState.DigBurrowing);
                break;
            case FSM.StateStep.Destructor:
                SetAnimationSpeed(1.0F);

                // When transitioning to burrowing, don't turn visibility or action back on yet.
                if (_fsm.NextState != (byte)DirtbagState.DigBurrowing)
                {
                    StopAction();
                    _shadow.Visible = true;
                }

                // Armor is dropped here either way; burrowing turns it back on in its constructor.
                HasArmor = false;
                break;
        }
    }

    public void StateDigBurrowing(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                HasArmor = true;
                // Underground Dirtbag can't be hurt; the destructor restores it.
                CanBeHurt = false;
                UpdateTarget();
                PlayAnimation(DigBurrowedAnim.ID);

                _digNPokeRetargetDelay = DigNPokeBurrowRetargetDelay.GetRandomFloat();
                _digNPokeTimer = 0;
                _digNPokeTargetDirection = GetBurrowDirection();

                BodyComponent.Displacement.Acceleration = Vector3.Zero;
                // Velocity is set directly with zero acceleration, and MaxSpeed is set to the same
                // vector.
                BodyComponent.Displacement.Speed = ParisMath.ToVector3(_digNPokeTargetDirection * DigNPokeBurrowMoveSpeed);
                BodyComponent.Displacement.MaxSpeed = ParisMath.ToVector3(_digNPokeTargetDirection * DigNPokeBurrowMoveSpeed);
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);

                if (HasAuthority)
                {
                    // Authority-only spawn; the first leg (count 0) leaves the large hole, later
                    // legs the small one, flipped to match Dirtbag.
                    var holeTrap = (Hazard)GameObjectPoolManager.Singleton.SpawnObject(_digNPokeAttackCount == 0 ? DigNPokeHoleTrapPath : DigNPokeHoleTrapSmallPath, Position + ParisMath.ToVector3(DigNPokeHoleTrapSpawnOffset));
                    holeTrap.HorizontalFlipped = HorizontalFlipped;
                    // Zero makes the first steering tick force a network update at once.
                    _localTimer = 0;
                }

                break;
            case FSM.StateStep.Tick:
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);

                if (HasAuthority)
                {
                    // Update burrow movement
                    _digNPokeRetargetDelay -= deltaTime;
                    // When the delay expires a new target and delay are picked; otherwise an
                    // existing target is tracked every tick, while with no target the random
                    // heading is kept.
                    if (_digNPokeRetargetDelay < 0)
                    {
                        UpdateTarget();
                        _digNPokeRetargetDelay = DigNPokeBurrowRetargetDelay.GetRandomFloat();
                        _digNPokeTargetDirection = GetBurrowDirection();
                    }
                    else if (Target != null)
                        _digNPokeTargetDirection = GetBurrowDirection();

                    Vector2 previousDirection = new Vector2(BodyComponent.Displacement.Speed.X, BodyComponent.Displacement.Speed.Y);
                    Vector2 targetDirection = _digNPokeTargetDirection;
                    // Steering and the network timer are skipped if either the current velocity or
                    // the desired direction is zero.
                    if (previousDirection != Vector2.Zero && targetDirection != Vector2.Zero)
                    {
                        previousDirection.Normalize();
                        targetDirection.Normalize();
                        // Turn gradually from the current direction toward the target direction
                        Vector2 correctedDirection = Vector2.Lerp(previousDirection, targetDirection, DigNPokeBurrowTurnSpeed * deltaTime);
                        BodyComponent.Displacement.Speed = ParisMath.ToVector3(correctedDirection * DigNPokeBurrowMoveSpeed);
                        BodyComponent.Displacement.MaxSpeed = ParisMath.ToVector3(correctedDirection * DigNPokeBurrowMoveSpeed);

                        _localTimer -= deltaTime;
                        if (_localTimer < 0)
                        {
                            // Replication is forced at most every 0.5 s while steering, when
                            // CanReplicate allows.
                            _forceUpdateNetwork = CanReplicate;
                            _localTimer = 0.5f;
                        }
                    }

                    // Switch to dig attack if near target
                    if (Target != null && Vector2.Distance(Position2D, Target.Position2D) <= DigNPokeAttackRadius)
                    {
                        _fsm.ChangeState((byte)DirtbagState.DigAttack);
                        break;
                    }

                    // Exit if took too long
                    _digNPokeTimer += deltaTime;
                    // Ends only this leg; DigEnd resurfaces without another poke.
                    if (_digNPokeTimer >= DigNPokeDuration)
                    {
                        _fsm.ChangeState((byte)DirtbagState.DigEnd);
                        break;
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                HasArmor = false;
                CanBeHurt = true;
                // Stops burrow movement whatever the next state is.
                BodyComponent.Displacement.ResetSpeed();
                SetAnimationSpeed(1.0F);

                // Continuing to the poke or resurfacing keeps the shadow hidden and the action
                // open.
                if (_fsm.NextState != (byte)DirtbagState.DigAttack &&
                    _fsm.NextState != (byte)DirtbagState.DigEnd)
                {
                    StopAction();
                    _shadow.Visible = true;
                }
                break;
        }
    }

    public void StateDigAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    HasArmor = true;
                    CanBeHurt = false;
                    // Set before BaseStateAttack runs below, so the base attack logic uses the
                    // poke stats.
                    CurrentEnemyAttack = _pokeAttack;
                    UpdateTarget();
                    Face(Target);
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);
                    break;
                }
            case FSM.StateStep.Destructor:
                {
                    SetAnimationSpeed(1.0F);

                    // Returning underground or resurfacing continues the chain; any other exit
                    // ends the action.
                    if (_fsm.NextState != (byte)DirtbagState.DigBurrowing &&
                        _fsm.NextState != (byte)DirtbagState.DigEnd)
                    {
                        StopAction();
                        _shadow.Visible = true;
                    }
                    HasArmor = false;
                    CanBeHurt = true;
                    break;
                }
        }
        // Runs after Dirtbag's own handling for every step, including construction and
        // destruction.
        BaseStateAttack(stateStep, deltaTime);
    }

    public void StateDigEnd(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                HasArmor = false;

                PlayAnimation(DigEndAnim.ID);
                // Resurfaces faster when enraged or when a grudge or proximity reaction is
                // available, so the next reaction can start sooner.
                SetAnimationSpeed(IsEnraged || IsGrudgeReactionAvailable || IsProximityReactionAvailable ? EnragedMovementSpeedFactor : 1.0F);
                // Feeds the DigEnd branch of GetCurrentActionTimeEstimate.
                _stateTimeElapsed = 0;
                break;
            case FSM.StateStep.Tick:
                SetAnimationSpeed(IsEnraged || IsGrudgeReactionAvailable || IsProximityReactionAvailable ? EnragedMovementSpeedFactor : 1.0F);
                _stateTimeElapsed += deltaTime;

                // Unlike the other dig states, this transition isn't limited to the authoritative
                // instance.
                if (Animator.Finished)
                    _fsm.ChangeState((byte)EnemyState.Idle);
                break;
            case FSM.StateStep.Destructor:
                SetAnimationSpeed(1.0F);
                // The dig chain always ends here, so the shadow and action are restored
                // unconditionally.
                _shadow.Visible = true;
                StopAction();
                break;
        }
    }

    public void StateBlindingFlash(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    // Mark armor if grudge reaction occurred to block blinding flash attack effects
                    if (_grudgeReactionActive)
                    {
                        // Armor is only added for a grudge-triggered flash and is cleared in the
                        // destructor.
                        HasArmor = true;
                    }

                    // Loop the flash animation for the configured duration
                    float blindingFlashLoopDuration = Animator.GetAnimationDuration(Animator.GetAnimationByName(_blindingFlashAttack.AnimLoop));
                    int blindingFlashDurationLoopCount = BlindingFlashDurationCurrent;
                    // Rounds up to whole loops; a 2 s duration with a 0.75 s loop gives ceil(2.67)
                    // = 3 loops, so 2.25 s. A duration of 0 or less gives no loop.
                    int blindingFlashLoopCount = blindingFlashDurationLoopCount > 0 ? (int)Math.Ceiling(blindingFlashDurationLoopCount / blindingFlashLoopDuration) : 0;
                    _attackLoopTimer = blindingFlashLoopCount * blindingFlashLoopDuration;

                    // Set before BaseStateAttack below, so the base attack logic uses the flash
                    // stats and loop timer.
                    CurrentEnemyAttack = _blindingFlashAttack;
                    UpdateTarget();
                    Face(Target);
                    _stateTimeElapsed = 0;
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0F);

                    // Stop looping once the flash has hit during delivery
                    bool hit = _currentAttackDamageInfo?.HasHit ?? false;
                    // A hit during delivery zeroes the loop timer so the flash stops looping
                    // early.
                    if (_currentAttackState == AttackStates.Delivery & hit == true)
                        _attackLoopTimer = 0.0f;

                    // Feeds the BlindingFlash branch of GetCurrentActionTimeEstimate.
                    _stateTimeElapsed += deltaTime;
                    break;
                }
            case FSM.StateStep.Destructor:
                {
                    HasArmor = false;
                    SetAnimationSpeed(1.0F);
                    StopAction();
                    break;
                }
        }
        // Base attack handling runs after the flash setup for every step.
        BaseStateAttack(stateStep, deltaTime);
    }
}
