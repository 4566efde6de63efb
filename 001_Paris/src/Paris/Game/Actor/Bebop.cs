/*
 * A boss henchman that works in a pair with the scene's Rocksteady, choosing between a
 * hop-then-blast special and a charge, with a laser frenzy as its super special unless that is
 * disabled. StartAction routes each action. A charge becomes a team-up request when the partner
 * will be free within TeamUpWaitForPartnerDuration, a blast hops to an attack position and enters
 * the Blast state in OnHopEnd, and the frenzy enters its own state. Animation messages set the
 * frenzy shot angle before forwarding a generic shoot message, and GetProjectileSpawnDirection
 * reads that angle back. A separate charge-FX animator is ticked, rendered and sped up alongside
 * the body, and GetCurrentActionTimeEstimate lets the partner judge when Bebop will be free.
 */
using System;
using System.Linq;
using Paris.System.FSM;
using CalteRia.Graphics.Animations;
using System.ComponentModel;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Scene;
using System.Xml.Serialization;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.System.Helper;
using Paris.Game.System;
using CalteRia;
using CalteRia.Graphics;

namespace Paris.Game.Actor;

public class Bebop : BossHenchman
{
    protected const string CATEGORY_CLASS_BOSS_BLAST = "Class - Boss - Charged Blast";
    protected const string CATEGORY_CLASS_BOSS_LASER_FRENZY = "Class - Boss - Laser Frenzy";
    protected const string CATEGORY_INSTANCE_BOSS_LASER_FRENZY = "Instance - Boss - Laser Frenzy";

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_BOSS_LASER_FRENZY), Description("Disable laser frenzy attack?")]
    public bool DisableLaserFrenzy { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_LASER_FRENZY), Description("Number of waves to do of the laser frenzy (normal)")]
    public int LaserFrenzyWaveCountNormal { get; set; } = 2;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_LASER_FRENZY), Description("Number of waves to do of the laser frenzy (enraged)")]
    public int LaserFrenzyWaveCountEnraged { get; set; } = 3;

    /// <summary>
    /// Enraged bosses use the enraged count; StateLaserFrenzy multiplies the loop animation's
    /// duration by this value.
    /// </summary>
    public int LaserFrenzyWaveCountCurrent
    {
        get
        {
            if (IsEnraged)
                return LaserFrenzyWaveCountEnraged;
            return LaserFrenzyWaveCountNormal;
        }
    }

    /// <summary>
    /// Both are looked up by name in Init, and only outside editor mode.
    /// </summary>
    private EnemyAttackStats _blastAttack;
    private EnemyAttackStats _laserFrenzyAttack;

    /// <summary>
    /// Angle in radians of the next frenzy shot, written by the Shoot* animation messages and read
    /// by GetProjectileSpawnDirection.
    /// </summary>
    private float _lazerFrenzyShotDirection;

    /// <summary>
    /// Charge-effect animator drawn over Bebop at its first anchor point while visible.
    /// </summary>
    private AnimatedObject2d _blastFXAnim = new AnimatedObject2d();
    
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation"), Description("")]
    public string BlastFXAnimationSet { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation"), Description("")]
    public AnimationID BlastFXChargingAnimation { get; set; } = new AnimationID("Charging");

    public override bool IsVisibleOnScreen
    {
        get { return base.IsVisibleOnScreen; }
        protected set
        {
            base.IsVisibleOnScreen = value;
            // Keeps the FX animator's on-screen flag in step with the body's.
            _blastFXAnim.IsVisibleOnScreen = value;
        }
    }

    private enum BebopState : byte
    {
        /// <summary>
        /// Numbering starts at 28; these share the byte-keyed state machine with the inherited
        /// states.
        /// </summary>
        Blast = 28,
        LaserFrenzy,
        Custom
    }

    public enum BebopAction : byte
    {
        /// <summary>
        /// Start and Blast share the value 4, so Start marks the first Bebop action; End is 7, one
        /// past BebopRocksteadyCharge.
        /// </summary>
        Start = 4,
        Blast = 4,
        LaserFrenzy,
        BebopRocksteadyCharge,
        End
    }

    public Bebop() : base()
    {

    }

    public override void Init()
    {
        base.Init();
        
        if (!ContextManager.Singleton.EditorMode)
        {
            // Attack stats are loaded only outside the editor; the FX animator below is set up in
            // both modes.
            _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("BebopPunch");
            _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("BebopTackle");
            _blastAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("BebopBlast");
            _laserFrenzyAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("BebopLaserFrenzy");
        }

        _blastFXAnim.AnimationSetPath = BlastFXAnimationSet;
        _blastFXAnim.Init();
        // The charging animation ID takes the FX animator as its source before ShowChargeFX asks
        // for its ID.
        BlastFXChargingAnimation.Source = _blastFXAnim;
    }

    public override void Uninit()
    {
        base.Uninit();
        _blastFXAnim.Uninit();
    }

    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(new FSM.State(StateBlast));
        _fsm.AddState(new FSM.State(StateLaserFrenzy));
    }

    public override void Reset()
    {
        base.Reset();
        _blastFXAnim.Reset();
        _blastFXAnim.Stop();
        // The partner is the first Rocksteady in the active scene, or null if there is none, and
        // each partner check below tests for null.
        _rocksteady = (Rocksteady) Scene2d.Active.GetGameObjectsOfType<Rocksteady>().FirstOrDefault();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        _blastFXAnim.Tick(deltaTime);
    }

    public override void Render()
    {
        base.Render();

        if (_blastFXAnim.Visible)
        {
            // Each frame the FX is moved to the body's first anchor point and drawn after the
            // body.
            _blastFXAnim.SetPosition(Animator.GetAnchorPoint(0));
            _blastFXAnim.Render();
        }
    }

    Vector2 _blastStartPosition = Vector2.Zero;

    private Rocksteady _rocksteady;

    private bool IsChargeReady()
    {
        // A charge counts as ready unless a living partner still needs at least
        // TeamUpWaitForPartnerDuration to finish its current action; with no partner it is always
        // ready.
        if(_rocksteady != null && !_rocksteady.IsDead && _rocksteady.GetCurrentActionTimeEstimate() >= TeamUpWaitForPartnerDuration)
            return false;
        return true;
    }

    protected override void SelectSpecial()
    {
        var rand = ParisMath.GetRandom();

        var totalWeight = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
        // The blast odds are its weight over the total. Weights 3 and 1 give 0.75, so a roll under
        // 0.75 picks Blast. Clamping the divisor to 1 keeps two zero weights from dividing by
        // zero, which gives odds of 0.
        float blastChancePercent = ((float)SpecialBlastRandomWeight) / Math.Max(totalWeight, 1);

        _specialCurrent = rand < blastChancePercent ? (byte)BebopAction.Blast : (byte)BossHenchmanAction.Charge;

        // Once the same pick has repeated SpecialMaxRandomDuplicates times, the other special is
        // forced.
        if (_specialRandomPrevious == _specialCurrent && _specialRandomDuplicateCounter >= SpecialMaxRandomDuplicates)
        {
            _specialCurrent = _specialCurrent == (byte)BossHenchmanAction.Charge ? (byte)BebopAction.Blast : (byte)BossHenchmanAction.Charge;
        }

        // This check runs last, so a busy partner overrides even a forced charge and yields a
        // blast.
        if(_specialCurrent == (byte)BossHenchmanAction.Charge && !IsChargeReady())
        {
            _specialCurrent = (byte)BebopAction.Blast;
        }
    }

    protected override void StartSuperSpecial()
    {
        // With the frenzy disabled, the super special falls back to a blast.
        if (DisableLaserFrenzy)
        {
            StartAction((byte)BebopAction.Blast);
        }
        else
        {
            StartAction((byte)BebopAction.LaserFrenzy);        
        }
    }

    protected override void StartAction(byte action)
    {
        // Only the authoritative instance starts actions; other instances return before the slot
        // is released.
        if (!HasAuthority)
            return;

        // The held slot is released before every branch, including the team-up request, which
        // starts no action itself.
        ReleaseCurrentSlot();

        switch (action)
        {
            case (byte)BebopAction.BebopRocksteadyCharge:
                // The assist charge takes the partner's target when it has one, and then keeps its
                // target fixed for the charge.
                if(_rocksteady != null && _rocksteady.Target != null)
                {
                    SetTarget(_rocksteady.Target);
                }
                _chargePreventUpdateTarget = true;
                base.StartAction((byte)BossHenchmanAction.Charge);

                break;
            case (byte)BossHenchmanAction.Charge:
                // The partner is asked only when it will be free within the wait window;
                // otherwise, or with no partner, a plain charge starts.
                if (_rocksteady != null && _rocksteady.GetCurrentActionTimeEstimate() < TeamUpWaitForPartnerDuration)
                {
                    var camera = Scene2d.Active.CurrentCamera;
                    // Targets the player closest to the camera centre, falling back to the usual
                    // target update when none is found.
                    SetTarget(Enemy.FindClosestTarget(camera.CenterPos));

                    if(Target == null)
                    {
                        UpdateTarget();
                    }


                    //Request Rocksteady to do the assist, and wait for TeamUpWaitForPartnerDuration
                    StartTeamUpRequest((byte)BossHenchmanAction.None, _rocksteady, (byte)BebopAction.BebopRocksteadyCharge, TeamUpWaitForPartnerDuration, (byte)BossHenchmanAction.None);
                }
                else
                {
                    base.StartAction(action);
                }

                break;
            case (byte)BebopAction.LaserFrenzy:
                _fsm.ChangeState((byte)BebopState.LaserFrenzy);
                break;
            case (byte)BebopAction.Blast:
                StartHopToBlast();
                break;
            default:
                // Other actions, such as StandardAttack, use the base behavior.
                base.StartAction(action);
                break;
        }

    }

    public override bool IsAvailableForTeamAssist(byte action)
    {
        // An assist is always accepted while roaming or idle; otherwise the base rules decide.
        if (IsInRoamingState || _fsm.IsInState((byte)EnemyState.Idle))
            return true;

        return base.IsAvailableForTeamAssist(action);
    }

    public override float GetCurrentActionTimeEstimate()
    {
        switch (_fsm.CurrentState)
        {
            case (byte)BebopState.Blast:
                {
                    // Remaining time is the sum of the start, loop and recovery animation
                    // durations minus the time spent in the state, floored at 0. For example, 0.5
                    // + 1.0 + 0.3 = 1.8 s with 1.2 s elapsed gives 0.6 s. An empty animation name
                    // adds nothing.
                    var blastDuration = (string.IsNullOrEmpty(_blastAttack.Anim) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastAttack.Anim)))
                        + (string.IsNullOrEmpty(_blastAttack.AnimLoop) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastAttack.AnimLoop)))
                        + (string.IsNullOrEmpty(_blastAttack.AnimRecovery) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastAttack.AnimRecovery)));
                    return Math.Max(blastDuration - _stateTimeElapsed, 0);
                }                
            case (byte)BebopState.LaserFrenzy:
                {
                    // Same sum for the frenzy's animations, with the loop animation counted once.
                    var actionDuration = (string.IsNullOrEmpty(_laserFrenzyAttack.Anim) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_laserFrenzyAttack.Anim)))
                        + (string.IsNullOrEmpty(_laserFrenzyAttack.AnimLoop) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_laserFrenzyAttack.AnimLoop)))
                        + (string.IsNullOrEmpty(_laserFrenzyAttack.AnimRecovery) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_laserFrenzyAttack.AnimRecovery)));
                    return Math.Max(actionDuration - _stateTimeElapsed, 0);
                }
            default:
                return base.GetCurrentActionTimeEstimate();

        }
    }

    public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
    {
        base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);
        if(HasAuthority && attackResult.DidDamage)
        {
            // A landed punch asks the partner for a follow-up standard attack (an assist its
            // StartTeamAssist accepts), if the partner will be free in time.
            if(CurrentAttack == _standardAttack && _rocksteady != null && _rocksteady.GetCurrentActionTimeEstimate() < TeamUpWaitForPartnerDuration)
            {
                StartTeamUpRequest(255, _rocksteady, (byte)BossHenchmanAction.StandardAttack, TeamUpWaitForPartnerDuration, 255);
            } else if (IsInChargeAttack)
            {
                // When both henchmen collide mid-charge, Bebop takes its own attack's damage and
                // flags a boss HP update, and both charges backfire; the victim's backfire is also
                // started here.
                if(attackResult.Victim is BossHenchman target && target.IsInChargeAttack)
                {
                    Hurt(_currentAttackDamageInfo);
                    SendUpdateBossHPMessage = true;
                    StartChargeBackfire();
                    target.StartChargeBackfire();
                }
            }
        }
    }

    public override void StartTeamAssist(byte action)
    {
        // The partner's charge request and follow-up punch go through StartAction, which applies
        // the authority check and the team-charge targeting.
        if(action == (byte)BebopAction.BebopRocksteadyCharge || action == (byte)BossHenchmanAction.StandardAttack)
        {
            StartAction(action);
        }
        else
        {
            base.StartTeamAssist(action);
        }
    }

    protected override bool GetChargeAttackSide(float attackSideLeft, float attackSideRight, bool preventCorneringByPlayer)
    {
        if(_rocksteady != null && !_rocksteady.IsDead)
        {
            // The partner's hop destination is used while it is hopping, and its position
            // otherwise. The result is true when that point is nearer the right side; without a
            // living partner, the base rule applies.
            var pos = _rocksteady.HopDestination ?? _rocksteady.Position;
            return Math.Abs(pos.X - attackSideLeft) > Math.Abs(pos.X - attackSideRight);
        }
        else
        {
            return base.GetChargeAttackSide(attackSideLeft, attackSideRight, preventCorneringByPlayer);
        }
    }

    private void StartHopToBlast()
    {
        if (!HasAuthority)
            return;

        var targetPos = GetChargeAttackPosition(false);

        // Within 32 units there is no hop. OnHopEnd runs at once with the blast queued.
        if (Vector2.Distance(targetPos, Position2D) <= 32f)
        {
            // _blastStartPosition records where the blast begins, so StateBlast can choose the
            // facing from it.
            _blastStartPosition = Position2D;
            _hopNextAction = (byte)BebopAction.Blast;
            OnHopEnd();
        }
        else
        {
            _blastStartPosition = targetPos;
            StartHop((byte)BebopAction.Blast, targetPos);
        }
    }

    protected override void OnHopEnd()
    {
        switch (_hopNextAction)
        {
            // Only the authoritative instance enters the Blast state; base.OnHopEnd still runs for
            // every queued action.
            case (byte)BebopAction.Blast:
                if (HasAuthority)
                {
                    _fsm.ChangeState((byte)BebopState.Blast);
                }
                break;
        }
        base.OnHopEnd();
    }

    public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
    {
        switch (messageName)
        {
            case "ShootR":
                // The eight directions step by an eighth of a turn (QuarterTau times 0.5): R is 0,
                // D is a quarter turn, L a half turn, U three quarters. Each case sets the angle
                // before forwarding the generic shoot message, so the spawn direction reads the
                // new angle.
                _lazerFrenzyShotDirection = 0;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;
            case "ShootDR":
                _lazerFrenzyShotDirection = ParisMath.QuarterTau * 0.5f;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;                          
            case "ShootD":                      
                _lazerFrenzyShotDirection = ParisMath.QuarterTau * 1;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;                          
            case "ShootDL":                     
                _lazerFrenzyShotDirection = ParisMath.QuarterTau * 1.5f;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;                          
            case "ShootL":                      
                _lazerFrenzyShotDirection = ParisMath.QuarterTau * 2;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;                          
            case "ShootUL":                     
                _lazerFrenzyShotDirection = ParisMath.QuarterTau * 2.5f;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;                          
            case "ShootU":                      
                _lazerFrenzyShotDirection = ParisMath.QuarterTau * 3;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;                          
            case "ShootUR":                     
                _lazerFrenzyShotDirection = ParisMath.QuarterTau * 3.5f;
                base.AnimationMessageReceived(animator, ANIMATION_MESSAGE_SHOOT);
                break;                          
            case "ShowChargeFX":
                // The charging FX replays from the start on each message; StateBlast stops it when
                // it finishes or when the state ends.
                _blastFXAnim.CurrentAnimationID = BlastFXChargingAnimation.GetAnimID();
                _blastFXAnim.Replay(false);
                break;
            default:
                base.AnimationMessageReceived(animator, messageName);
                break;
        }
    }

    public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
    {
        if (attack == _laserFrenzyAttack.ProjectileAttack)
        {
            // A frenzy projectile's direction comes from the stored angle, adjusted by
            // InvertFacing for the current facing; other projectiles use the base direction.
            return ParisMath.InvertFacing(ParisMath.Vector3FromAngle(_lazerFrenzyShotDirection), IsFacingRight);
        }
        return base.GetProjectileSpawnDirection(attack);
    }

    public override void SetAnimationSpeed(float speed)
    {
        // The FX plays at the same speed as the body.
        _blastFXAnim.PlaySpeed = speed;
        base.SetAnimationSpeed(speed);
    }

    public void StateBlast(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _blastAttack;
                // The blast loops for one run of its loop animation.
                _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastAttack.AnimLoop));
                if (HasAuthority)
                {
                    // Face towards last destination
                    HorizontalFlipped = Math.Abs(_blastStartPosition.X - AttackPositionTopRight.X) < 32 || Math.Abs(_blastStartPosition.X - AttackPositionBottomRight.X) < 32;
                }
                // The FX starts out stopped; the ShowChargeFX animation message starts it.
                _blastFXAnim.Stop();
                _stateTimeElapsed = 0;
                break;
            case FSM.StateStep.Tick:
                _stateTimeElapsed += deltaTime;

                // A finished FX is stopped so it is no longer drawn.
                if (_blastFXAnim.Finished)
                {
                    _blastFXAnim.Stop();
                }
                break;
            case FSM.StateStep.Destructor:
                SetAnimationSpeed(1f);
                // However the state is left, the speed returns to 1 and the action ends.
                StopAction();
                _blastFXAnim.Stop();
                break;
        }
        // The shared attack handling runs after Bebop's own step, for every step.
        BaseStateAttack(stateStep, deltaTime);
    }

    public void StateLaserFrenzy(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _laserFrenzyAttack;
                // The loop time scales with the wave count: a 0.8 s loop with 3 enraged waves
                // gives 2.4 s.
                _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_laserFrenzyAttack.AnimLoop)) * LaserFrenzyWaveCountCurrent;
                UpdateTarget();
                Face(Target);
                // The speed is also reapplied on every tick, so it follows an enrage that begins
                // mid-frenzy.
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
                _stateTimeElapsed = 0;
                break;
            case FSM.StateStep.Tick:
                _stateTimeElapsed += deltaTime;
                SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
                break;
            case FSM.StateStep.Destructor:
                SetAnimationSpeed(1f);
                StopAction();
                break;
        }
        BaseStateAttack(stateStep, deltaTime);
    }
}
