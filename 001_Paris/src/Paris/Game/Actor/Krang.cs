/*
 * Krang is a boss enemy built on BossHenchman with two extra moves: a rocket punch special, and a
 * split-up super special in which it separates from a torso object found in the scene by name. The
 * legs roam for a set time, then walk back to the center attack position and fuse with the torso
 * again. Control flows from ChangePattern, which filters patterns while split, through
 * StartSpecial or StartSuperSpecial, which start a hop, to OnHopEnd, which switches the FSM. The
 * states then run SplitUpStart, SplitUpRoam, FusionGoToPosition, FusionWait and Fusion, and return
 * to Idle. The shared _hasSplitUp flag redirects idle, roaming, animation names and grudge
 * reactions while the legs are apart, and most transitions run only where HasAuthority is true.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.System;
using Paris.Game.Combat;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class Krang : BossHenchman
{
    protected const string CATEGORY_KRANG_ROCKETPUNCH = "Krang - Rocket Punch";
    protected const string CATEGORY_KRANG_SPLITUP = "Krang - Split Up";

    /// <summary>
    /// Loaded in Init only outside editor mode, so it stays null in the editor; StateRocketPunch
    /// reads it without a null check.
    /// </summary>
    private EnemyAttackStats _rocketPunchAttack = null;
    /// <summary>
    /// Set in StartHopToRocketPunch to the hop target and read by StateRocketPunch to decide which
    /// way Krang faces.
    /// </summary>
    private Vector2 _rocketPunchStartPosition = Vector2.Zero;

    /// <summary>
    /// Resolved by name in Reset outside editor mode; the as-cast yields null if the object is not
    /// a KrangTorso. The split and fusion states call it directly, so it must be resolved before
    /// they run.
    /// </summary>
    private KrangTorso _torso;
    
    /// <summary>
    /// True from entering SplitUpRoam until the Fusion constructor. It switches the idle, walk and
    /// kick animations, blocks both special patterns and disables grudge reactions.
    /// </summary>
    private bool _hasSplitUp = false;
    /// <summary>
    /// Seconds left before fusion may start; armed from SplitUpRoamDuration when the split
    /// animation ends and decremented only in SplitUpRoam.
    /// </summary>
    private float _splitUpRoamTimer = 0.0f;
    
    /// <summary>
    /// Armed to 2 seconds when KO begins; on the authority, reaching zero sends one gauge-hide
    /// message.
    /// </summary>
    private float _hideGaugeTimer = 0.0f;

    /// <summary>
    /// Passed to GetChargeAttackPosition when choosing where to hop before a rocket punch.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [global::System.ComponentModel.Category("Krang - Rocket Punch")]
    [global::System.ComponentModel.Description("")]
    public bool RocketPunchHopNearPlayer { get; set; } = false;

    /// <summary>
    /// Scene object name looked up in Reset to find the torso.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [global::System.ComponentModel.Category("Instance")]
    [global::System.ComponentModel.Description("Name of the owner object")]
    public string TorsoObjectName { get; set; } = "KrangTorso";

    /// <summary>
    /// Minimum roam time in seconds before fusing; fusion also waits for the torso to report ready,
    /// so the real time can be longer.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [global::System.ComponentModel.Category("Krang - Split Up")]
    [global::System.ComponentModel.Description("")]
    public float SplitUpRoamDuration { get; set; } = 5.0f;
    
    /// <summary>
    /// Grudge on hurt end is available only while fused.
    /// </summary>
    protected override bool CanGrudgeOnHurtEnd { get { return !_hasSplitUp; } }
    protected override bool IsGrudgeReactionAvailable { get { return base.IsGrudgeReactionAvailable && !_hasSplitUp; } }
    protected override bool ShouldChangeMusic { get { return false; } }

    public Krang()
        : base()
    {
        RoamMaxDurationNormal = 3.0f;
        RoamMaxDurationEnraged = 3.0f;
        // Tuning for the base boss: the super special may run as a post-grudge reaction but not as
        // a grudge reaction.
        SuperSpecialAttackRequirement = 0;
        SuperSpecialAttackNormalRequirement = 2;
        RoamAttackCountBeforeSpecial = 0;
        CanDoSuperSpecialAttackAsGrudgeReaction = false;
        CanDoSuperSpecialAttackAsPostGrudgeReaction = true;
    }

    public override void Init()
    {
        base.Init();

        // Attack lookups are skipped in editor mode; the explicit cast throws if the list returns
        // an attack of another type.
        if (!ContextManager.Singleton.EditorMode)
        {
            // Find the attack description from the attack list
            _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("KrangStrongKick");
            _rocketPunchAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("KrangRocketPunch");
        }
    }
    
    public override void Uninit()
    {
        base.Uninit();
    }

    protected override void AddStates()
    {
        base.AddStates();

        // Adds the rocket punch state and the five split and fusion states, each handled through
        // Constructor, Tick and Destructor steps.
        _fsm.AddState(new FSM.State(StateRocketPunch));
        _fsm.AddState(new FSM.State(StateSplitUpStart));
        _fsm.AddState(new FSM.State(StateSplitUpRoam));
        _fsm.AddState(new FSM.State(StateFusionGoToPosition));
        _fsm.AddState(new FSM.State(StateFusionWait));
        _fsm.AddState(new FSM.State(StateFusion));
    }

    public override void Reset()
    {
        base.Reset();

        if (!ContextManager.Singleton.EditorMode)
        {
            // Looked up again on every reset, so a torso replaced in the scene is picked up.
            _torso =  Scene.GetGameObject2dByName(TorsoObjectName) as KrangTorso;
        }

        // A reset boss starts fused even if it was reset mid-split.
        _hasSplitUp = false;
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
    }

    protected override void ChangePattern(BossHenchmanPattern pattern)
    {
        // Only the authority changes pattern; other peers return without change.
        if (!HasAuthority)
        {
            return;
        }
        
        // While split, both special patterns are rejected, leaving the legs to roam and use
        // standard attacks.
        if (pattern == BossHenchmanPattern.SpecialAttack && _hasSplitUp)
        {
            return;
        }
        
        if (pattern == BossHenchmanPattern.SuperSpecialAttack && _hasSplitUp)
        {
            return;
        }

        if (pattern == BossHenchmanPattern.SpecialAttack && _currentPattern == BossHenchmanPattern.SuperSpecialAttack)
        {
            // We don't want to go to the "special attack" pattern if we already started the "super special attack" pattern.
            return;
        }

        base.ChangePattern(pattern);
    }

    protected override void SelectSpecial()
    {
        // Rocket punch is picked only in the SpecialAttack pattern; otherwise _specialCurrent is
        // left as it was.
        if (_currentPattern == BossHenchmanPattern.SpecialAttack)
        {
            _specialCurrent = (byte)KrangAction.RocketPunch;
        }
    }

    protected override void StartSpecial()
    {
        // The base special start runs only in the SpecialAttack pattern, so it never fires during
        // the super special.
        if (_currentPattern == BossHenchmanPattern.SpecialAttack)
        {
            base.StartSpecial();
        }
    }

    protected override void StartSuperSpecial()
    {
        // Always hops to the center position; OnHopEnd then enters SplitUpStart because SplitUp is
        // the next action.
        StartHop((byte)KrangAction.SplitUp, AttackPositionCenter);
    }

    protected override void StartAction(byte action)
    {
        if (!HasAuthority)
        {
            return;
        }
        
        // The current ring slot is released before any action, including actions passed to the
        // base.
        ReleaseCurrentSlot();
        
        switch ((KrangAction)action)
        {
            case KrangAction.RocketPunch:
                StartHopToRocketPunch();
                break;
            case KrangAction.SplitUp:
                // Reaching SplitUp through StartAction enters the split state directly, without
                // the hop used by StartSuperSpecial.
                _fsm.ChangeState((byte)KrangState.SplitUpStart);
                break;
            default:
                base.StartAction(action);
                break;
        }
    }

    private void StartHopToRocketPunch()
    {
        if (!HasAuthority)
        {
            return;
        }

        Vector2 newAttackPosition = GetChargeAttackPosition(RocketPunchHopNearPlayer);
        // Stored so StateRocketPunch can tell whether the punch starts from a right-hand attack
        // position.
        _rocketPunchStartPosition = newAttackPosition;

        StartHop((byte)KrangAction.RocketPunch, newAttackPosition);
    }

    protected override void OnHopEnd()
    {
        // _hopNextAction holds the action given to StartHop; actions not listed here change no
        // state before the base handler runs.
        switch ((KrangAction)_hopNextAction)
        {
            case KrangAction.RocketPunch:
                if (HasAuthority)
                {
                    _fsm.ChangeState((byte)KrangState.RocketPunch);
                }
                break;
            case KrangAction.SplitUp:
                if (HasAuthority)
                {
                    _fsm.ChangeState((byte)KrangState.SplitUpStart);
                }
                break;
        }
        
        base.OnHopEnd();
    }

    public override string GetIdleAnim()
    {
        if (_hasSplitUp)
        {
            // While split, the legs use their own idle and walk animations instead of the normal
            // ones.
            return "Splitidle";
        }
        
        return IdleAnim.ID;
    }

    protected override string GetWalkAnim()
    {
        if (_hasSplitUp)
        {
            return "Splitwalk";
        }
        
        return base.GetWalkAnim();
    }
    
    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                // On the authority, idling in the Roam pattern while split redirects to the legs'
                // roam state instead of the base idle logic.
                if (HasAuthority && _currentPattern == BossHenchmanPattern.Roam && _hasSplitUp)
                {
                    _fsm.ChangeState((byte)KrangState.SplitUpRoam);
                }
                else
                {
                    base.StateIdle(stateStep, deltaTime);
                }
                break;
            default:
                base.StateIdle(stateStep, deltaTime);
                break;
        }
    }
    
    protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                // Unlike idle, this redirect does not check authority, so every peer leaves base
                // roaming while split.
                if (_hasSplitUp)
                {
                    _fsm.ChangeState((byte)KrangState.SplitUpRoam);
                }
                else
                {
                    base.StateRoaming(stateStep, deltaTime);
                }
                break;
            default:
                base.StateRoaming(stateStep, deltaTime);
                break;
        }
    }
    
    protected override void StateStandardAttack(FSM.StateStep stateStep, float deltaTime)
    {
        // The base runs first, so the Splitkick animation replaces whatever animation the base
        // started.
        base.StateStandardAttack(stateStep, deltaTime);
        
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                if (_hasSplitUp)
                {
                    PlayAnimation("Splitkick");
                }
                break;
            case FSM.StateStep.Tick:
                // While split, the attack ends when its animator finishes; the interrupted flag is
                // cleared first so OnAttackEnd treats it as completed.
                if (_hasSplitUp && CurrentAttack != null)
                {
                    AnimatedObject2d currentAnimator = GetAttackAnimator(CurrentAttack);
            
                    if (currentAnimator.Finished)
                    {
                        _wasStateInterrupted = false;
                        OnAttackEnd();
                    }   
                }
                break;
        }
    }

    protected void StateRocketPunch(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _rocketPunchAttack;
                // The loop timer lasts one full play of the attack's loop animation.
                _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_rocketPunchAttack.AnimLoop));

                if (HasAuthority)
                {
                    // Faces flipped when the start X is within 32 units of either right-hand
                    // attack position. For example, a start X of 900 with top-right X at 910 gives
                    // a difference of 10, which is under 32, so Krang is flipped.
                    HorizontalFlipped = Math.Abs(_rocketPunchStartPosition.X - AttackPositionTopRight.X) < 32 || Math.Abs(_rocketPunchStartPosition.X - AttackPositionBottomRight.X) < 32;
                }
                
                // Enraged bosses play the punch faster by the enraged movement factor.
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
                break;
            case FSM.StateStep.Destructor:
                // Speed is restored before StopAction so the next state starts at normal speed.
                SetAnimationSpeed(1.0f);
                StopAction();
                break;
        }

        // Shared attack handling runs after this class's setup on every step, including
        // Destructor.
        BaseStateAttack(stateStep, deltaTime);
    }

    protected void StateSplitUpStart(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                ReleaseCurrentSlot();
                
                BodyComponent.Displacement.ResetSpeed();
                // The split animation does not loop, so Animator.Finished can end the state.
                PlayAnimation("Splitup", false);
                
                // We can't be hurt right after beginning the pattern.
                CanBeHurt = false;
                break;
            case FSM.StateStep.Tick:
                if (HasAuthority && Animator.Finished)
                {
                    // When the split animation ends, the torso separates and the roam timer is
                    // armed before the switch to roaming.
                    _torso.StartSplitUp();
                    _splitUpRoamTimer = SplitUpRoamDuration;
                    
                    _fsm.ChangeState((byte)KrangState.SplitUpRoam);
                }
                break;
            case FSM.StateStep.Destructor:
                CanBeHurt = true;
                break;
        }
    }

    protected void StateSplitUpRoam(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // The flag is set here, not in SplitUpStart, so the split animation plays while
                // the normal anims still apply.
                _hasSplitUp = true;
                // The legs can't be hurt while roaming; this state's destructor doesn't restore
                // it.
                CanBeHurt = false;
                PlayAnimation("Splitlegs");
                
                ChangePattern(BossHenchmanPattern.Roam);
                ReleaseCurrentSlot();
                
                // While split, the roamer takes Grab and Wait slots; the destructor puts back
                // Attack and Wait.
                _roamer.SlotsToAcquire = CombatRingSlotType.Grab | CombatRingSlotType.Wait;
                _roamer.StartRoaming();
                _roamer.AttackReady = true;
                
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
                break;
            case FSM.StateStep.Tick:
                if (HasAuthority)
                {
                    // A KO while split still goes through fusion first; StateFusion then sends
                    // Krang to knockdown once its animation ends.
                    if (IsKO)
                    {
                        _fsm.ChangeState((byte)KrangState.FusionGoToPosition);
                        return;
                    }
                    else
                    {
                        _splitUpRoamTimer -= deltaTime;
                        // Both conditions must hold; if the torso isn't ready, the timer keeps
                        // falling below zero and the check repeats every tick.
                        if (_splitUpRoamTimer <= 0.0f && _torso.IsReadyToFuseBackTogether)
                        {
                            _fsm.ChangeState((byte)KrangState.FusionGoToPosition);
                            return;
                        }
                        else 
                        {
                            // A selected attack takes priority; otherwise a standard attack starts
                            // when the target is in range of the held ring slot.
                            if (TryStartAttack(false))
                            {
                                SelectAttack();
                                return;
                            }
                            else if (IsReadyToAttack && Target != null && CombatRingSlot != null && IsTargetInAttackRange(CombatRingSlot.GetPosition(this).ToVector2()))
                            {
                                // Seeking is cleared so the standard attack doesn't keep walking.
                                SetSeekDestination(null);
                                _fsm.ChangeState((byte)BossHenchmanState.StandardAttack);
                                return;
                            }
                        }
                    }
                }
                
                // Speed and acceleration are scaled by both factors. For example, WalkSpeed 100,
                // enraged factor 1.5 and current factor 1 give 150.
                _roamer.UpdateRoaming(deltaTime, WalkSpeed * (IsEnraged ? EnragedMovementSpeedFactor : 1.0f) * CurrentMovementSpeedFactor, 
                    WalkAcceleration * (IsEnraged ? EnragedMovementSpeedFactor : 1.0f) * CurrentMovementSpeedFactor);
                _roamer.AttackReady = true;
                    
                if (_seekDestination.HasValue)
                {
                    if (IsEnraged)
                    {
                        SetAnimationSpeed(Animator.PlaySpeed * EnragedMovementSpeedFactor);
                    }

                    // Face the target when it is within the always-face distance.
                    if (Target != null)
                    {
                        // Squared distance is compared with _alwaysFaceTargetDistSqr, avoiding a
                        // square root; a negative AlwaysFaceTargetDist means always face.
                        float distanceBetweenSenderAndTarget = Vector2.DistanceSquared(Position2D, Target.Position2D);
                        if (AlwaysFaceTargetDist < 0 || distanceBetweenSenderAndTarget < _alwaysFaceTargetDistSqr)
                        {
                            Face(Target);
                        }
                    }
                }
                else
                {
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1.0f);
                }
                break;
            case FSM.StateStep.Destructor:
                _roamer.SlotsToAcquire = CombatRingSlotType.Attack | CombatRingSlotType.Wait;
                _roamer.StopRoaming();
                break;
        }
    }

    protected void StateFusionGoToPosition(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // The torso heads to its fusion spot while the legs seek the center attack
                // position.
                _torso.GoToFusionPosition();
                SetSeekDestination(AttackPositionCenter, false);
                break;
            case FSM.StateStep.Tick:
                if (SeekDestination.HasValue)
                {
                    // NormalizedOrZero gives a zero direction when already on the destination, so
                    // no movement is produced.
                    Vector2 direction = (SeekDestination.Value - Position2D).NormalizedOrZero();
                    WalkInDirection(direction, WalkSpeed, WalkAcceleration, TurnAnim.IsEmpty);
                }

                if (HasReachedSeekDestination)
                {
                    if (HasAuthority)
                    {
                        // Only the authority moves on to waiting; remote peers stay here until
                        // replicated state changes them.
                        _fsm.ChangeState((byte)KrangState.FusionWait);
                    }
                    else
                    {
                        // On remote players, we must also reset the Z speed.
                        BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                        BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                        BodyComponent.Displacement.Acceleration *= Vector3.UnitZ;
                        
                        // Clearing the seek destination stops the walking branch above on later
                        // ticks.
                        SetSeekDestination(null);
                    }
                }
                break;
        }
    }

    protected void StateFusionWait(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                StartIdleMovement();

                // Make sure we are perfectly on top of Krang torso (on collide position).
                if (SeekDestination.HasValue)
                {
                    // Snaps onto the seek destination keeping the current height; the destructor
                    // clears the destination afterwards.
                    Position = new Vector3(SeekDestination.Value, Position.Z);
                }

                PlayAnimation(GetIdleAnim(), false);
                break;
            case FSM.StateStep.Tick:
                // Not gated on authority, so every peer advances as soon as the torso reports
                // ready.
                if (_torso.IsReadyForFusion)
                {
                    _fsm.ChangeState((byte)KrangState.Fusion);
                }
                break;
            case FSM.StateStep.Destructor:
                SetSeekDestination(null);
                break;
        }
    }

    protected void StateFusion(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _torso.DoFusion();
                
                PlayAnimation("Tremorfusion");

                // Cleared as fusion begins, so idle and walk choose the normal animations again
                // from here on.
                _hasSplitUp = false;
                
                // We can't be hurt right after beginning the pattern.
                CanBeHurt = false;
                break;
            case FSM.StateStep.Tick:
                if (Animator.Finished)
                {
                    if (IsKO)
                    {
                        // Force a packet to be sent as soon as possible
                        _forcePacketReplication = true;
                        // Forces quick replication so peers see the knockdown promptly.
                        _fsm.ChangeState(KnockdownKOState);
                    }
                    else
                    {
                        ChangePattern(BossHenchmanPattern.Roam);
                        // The standard attack count restarts after fusion before returning to idle
                        // in the Roam pattern.
                        _standardAttackCount = 0;
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                CanBeHurt = true;
                break;
        }
    }
    
    protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
    {
        // The base KO handling runs first; the torso is hidden when KO starts.
        base.StateKO(stateStep, deltaTime);
        
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Set off the gauge
                _hideGaugeTimer = 2.0f;
                
                // Hide the torso
                _torso.Active = false;
                break;
            case FSM.StateStep.Tick:
                // Set off the gauge
                if (HasAuthority && _hideGaugeTimer > 0.0f)
                {
                    // One-shot countdown: from 2.0 it drops each tick, and once at or below zero
                    // the greater-than-zero check stops further messages.
                    _hideGaugeTimer -= deltaTime;
                    if (_hideGaugeTimer <= 0.0f)
                    {
                        MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.BossHUD, new BossHUDMessageExtraInfo(
                            BossMessageType.GaugeHide, HUDName, HPRatio, 0));
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Cast to byte for StartHop and StartAction; a byte not matching these values goes to the base
    /// StartAction.
    /// </summary>
    private enum KrangAction
    {
        StrongKick = 4,
        RocketPunch = 5,
        SplitUp = 6,
    }

    /// <summary>
    /// Cast to byte for _fsm.ChangeState in this class's own transitions to the states added in
    /// AddStates.
    /// </summary>
    private enum KrangState
    {
        RocketPunch = 28,
        SplitUpStart = 29,
        SplitUpRoam = 30,
        FusionGoToPosition = 31,
        FusionWait = 32,
        Fusion = 33,
    }
}
