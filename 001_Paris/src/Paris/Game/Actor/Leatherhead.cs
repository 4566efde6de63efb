/*
 * Runs a boss through a repeating cycle on top of the Boss state machine: a run of tail slaps, a
 * forward bite that can become a grab, and a burrow-and-jump sequence across every trap object in
 * the active scene. SelectNextAction chooses the next action from the previous one and from a
 * grudge counter fed by damaging hits. StartAction then clears that choice and switches the FSM
 * into the matching state. Attack and grab states end in Retreating or Idle, and the Idle tick
 * starts the next choice. The grudge counter and its two timers only change on the machine with
 * authority. Other machines follow through replicated FSM states, a packet field carrying the
 * current trap and repeat total, and two network messages for grab recovery and the grudge flag.
 */
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Damage;
using CalteRia.Game.Data;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Combat;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
  public class Leatherhead : Boss, ISpecialGrabInstigator, IGameObject
  {
    /// <summary>
    /// Shared Category names, so the tunables of each attack appear together in the property grid.
    /// </summary>
    private const string CATEGORY_CLASS_BOSS_TAIL_SLAP     = "Class - Boss - Tail Slap";
    private const string CATEGORY_CLASS_BOSS_WHACK_A_MOLE  = "Class - Boss - Whack A Mole";
    private const string CATEGORY_CLASS_BOSS_BIG_BITE      = "Class - Boss - Big Bite";

    /// <summary>
    /// Seconds between attempts in CheckCombatRingSlot to take a combat-ring slot. After a slot is
    /// taken, the next search, which may pick another slot, comes no sooner than this.
    /// </summary>
    private const float COMBAT_SLOT_CHECK_DELAY = 1f;

    // ================
    // Tunable Data
    // ================

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Combat")]
    [Description("Reduced delay (in sec) before the boss can request another action, if they get interrupted.")]
    public DifficultyFloat ActionInterruptCooldown { get; set; } = new DifficultyFloat(0.5f, 0.30f, 0.15f);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss")]
    [Description("Distance from Leatherhead to perform an immediate melee counter attack.")]
    public float CounterMeleeDistance { get; set; } = 120f;

    // Grudge
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss")]
    [Description("Number of received hits to hold a grudge and do grenade or kick reaction")]
    public MultiplayerInt GrudgeHitCountNormal { get; set; } = new MultiplayerInt(4, 3, 3, 2, 2, 2);

    /// <summary>
    /// Read through GrudgeHitCountCurrent. Once _grudgeHitReceivedCount reaches this value, a
    /// grudge reaction becomes available, provided the grudge timer and reaction cooldown have also
    /// run out.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss")]
    [Description("Number of received hits to hold a grudge and do grenade or kick reaction")]
    public MultiplayerInt GrudgeHitCountEnraged { get; set; } = new MultiplayerInt(2, 2, 2, 1, 1, 1);

    /// <summary>
    /// Copied into _grudgeTimer when a grudge reaction starts. Until that timer runs out, no new
    /// reaction is offered, however many hits land.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss")]
    [Description("How long to hold a grudge and remember to do the hurt reaction (non-enraged)")]
    public MultiplayerFloat GrudgeRememberDurationNormal { get; set; } = new MultiplayerFloat(5f, 5f, 5f, 4f, 4f, 4f);

    /// <summary>
    /// Enraged counterpart of the duration above, chosen in StartGrudgeReaction by IsEnraged at the
    /// moment the reaction starts.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss")]
    [Description("How long to hold a grudge and remember to do the hurt reaction (enraged)")]
    public MultiplayerFloat GrudgeRememberDurationEnraged { get; set; } = new MultiplayerFloat(4f, 4f, 4f, 3f, 3f, 3f);

    // Reaction
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss")]
    [Description("")]
    public float ReactionCooldown { get; set; } = 1f;

    // Retreating

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss")]
    [Description("Distance in pixels to step back when retreating.")]
    public float RetreatDistance { get; set; } = 120f;

    // Tail Slap

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_TAIL_SLAP)]
    [Description("Random range of times to repeat the tail slap attack")]
    public Range TailSlapCountNormal { get; set; } = new Range(1, 3);

    /// <summary>
    /// Rolled in SelectNextAction through TailSlapCountCurrent. With 3..3 every enraged run is
    /// exactly three slaps before the big bite.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_TAIL_SLAP)]
    [Description("Random range of times to repeat the tail slap attack")]
    public Range TailSlapCountEnraged { get; set; } = new Range(3, 3);

    // Big Bite

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_BIG_BITE)]
    [Description("Duration of the big bite, normally, when not grabbing yet. Player determines duration of the grab.")]
    public float BigBiteDuration { get; set; } = 0.50f;

    /// <summary>
    /// Handed to the victim's StartBigBiteGrab when the grab state begins, together with the
    /// repetition count below; the player side times the damage.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_BIG_BITE)]
    [Description("Time between doing damage to the victim of a bite grab.")]
    public float BigBiteGrabDamageDelay { get; set; } = 1.00f;

    /// <summary>
    /// With the defaults, the victim receives four damage ticks set one second apart.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_BIG_BITE)]
    [Description("How many times damage is done to the victim of a bite grab.")]
    public int BigBiteGrabDamageRepetitions { get; set; } = 4;

    /// <summary>
    /// Applied as pushback along the facing direction when the bite starts. An empty impulse skips
    /// the lunge entirely.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_BIG_BITE)]
    [Description("Impulse of the big bite when starting the attack")]
    public Impulse BigBiteImpulse { get; set; } = new Impulse(300f, 300f);

    // Whack-a-Mole

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Random chance to repeat the whack-a-mole after it has been performed")]
    public float WhackAMoleDecisionChance { get; set; } = 0.65f;

    /// <summary>
    /// Cap on identical consecutive results from CheckWhackAMoleDecision. When a streak reaches it,
    /// the result is flipped whatever the roll says.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Max number of repeated yes/no decisions before a different choice must be forced.")]
    public int WhackAMoleDecisionRepeatMax { get; set; } = 2;

    /// <summary>
    /// Used by every RunInDirection toward a trap in StateWhackAMoleStart, on the authority and on
    /// remote machines alike.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Speed when running to hole")]
    public float WhackAMoleRunToHoleSpeed { get; set; } = 350f;

    /// <summary>
    /// Acceleration paired with the speed above in the same RunInDirection calls.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Acceleration when running to hole")]
    public float WhackAMoleRunToHoleAcceleration { get; set; } = 1800f;

    /// <summary>
    /// Rolled once per sequence in StartAction into _whackAMoleRepeatTotal. The attack state ends
    /// the sequence when its jump count reaches that total.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Number of whack-a-mole attacks to perform (normal)")]
    public Range WhackAMoleAttackCountNormal { get; set; } = new Range(5, 5);

    /// <summary>
    /// Enraged range. The roll is sent to remote machines as a single byte.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Number of whack-a-mole attacks to perform (enraged)")]
    public Range WhackAMoleAttackCountEnraged { get; set; } = new Range(6, 8);

    /// <summary>
    /// Burrow time before the first jump-out of a sequence, while _whackAMoleRepeatCounter is still
    /// 0.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Duration to stay burrowed, for the first whack-a-mole attack")]
    public float WhackAMoleBurrowInitialDuration { get; set; } = 1.5f;

    /// <summary>
    /// Burrow time before each later jump-out, before division by the enraged speed factor.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Duration to stay burrowed between subsequent whack-a-mole attacks")]
    public float WhackAMoleBurrowRepeatDuration { get; set; } = 1f;

    /// <summary>
    /// Divisor for both burrow durations while enraged. Example: 1.5 s / 1.75 ≈ 0.86 s, and 1 s /
    /// 1.75 ≈ 0.57 s.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Speed up to the whack-a-mole timing")]
    public float WhackAMoleBurrowSpeedMultiplierEnraged { get; set; } = 1.75f;

    /// <summary>
    /// Upward speed set at the jump-out. Gravity then brings the boss down, and the landing ends
    /// that jump.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Impulse to release the whack-a-mole attack.")]
    public float WhackAMoleJumpImpulseZ { get; set; } = 400f;

    /// <summary>
    /// Horizontal speed of the jump-out along the direction computed in StateWhackAMoleAttack.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Impulse to release the whack-a-mole attack.")]
    public float WhackAMoleJumpSpeed { get; set; } = 120f;

    /// <summary>
    /// Horizontal acceleration for that same MoveInDirection call.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Impulse to release the whack-a-mole attack.")]
    public float WhackAMoleJumpAcceleration { get; set; } = 300f;

    /// <summary>
    /// Opening speed used while running to a trap, reapplied each tick the trap is still closed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Trap opening speed during attack.")]
    public float WhackAMoleOpenTrapSpeedOnBurrow { get; set; } = 2f;

    /// <summary>
    /// Faster opening speed used at the moment the boss teleports onto a trap to jump out.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_WHACK_A_MOLE)]
    [Description("Trap opening speed during attack.")]
    public float WhackAMoleOpenTrapSpeedOnAttack { get; set; } = 4f;

    /// <summary>
    /// Played once per jump-out, in the attack state's constructor.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Sound")]
    [Description("")]
    public SoundID WhackAMoleJumpOutSound { get; set; } = new SoundID("LeatherHead_Jump");

    /// <summary>
    /// Evaluated only when a new run is rolled, so a change of rage affects the next run and not
    /// the one in progress.
    /// </summary>
    public Range TailSlapCountCurrent
    {
      get
      {
        if (IsEnraged)
          return TailSlapCountEnraged;
        else
          return TailSlapCountNormal;
      }
    }

    /// <summary>
    /// Read once per sequence in StartAction. Entering rage mid-sequence does not change that
    /// sequence's total.
    /// </summary>
    public Range WhackAMoleAttackCountCurrent
    {
      get
      {
        if (IsEnraged)
          return WhackAMoleAttackCountEnraged;
        else
          return WhackAMoleAttackCountNormal;
      }
    }

    /// <summary>
    /// A value of 1 when not enraged leaves the tunable burrow durations unchanged.
    /// </summary>
    public float WhackAMoleBurrowSpeedFactorCurrent
    {
      get
      {
        if (IsEnraged)
          return WhackAMoleBurrowSpeedMultiplierEnraged;
        else
          return 1f;
      }
    }

    /// <summary>
    /// Keeps network updates going while a newly chosen trap is still waiting to be written.
    /// WritePacketInternal clears the flag once it has written the trap.
    /// </summary>
    public override bool ShouldUpdateNetwork => _replicateWhackAMoleTarget || base.ShouldUpdateNetwork;

    // ====================
    // State Machine Types
    // ====================

    private enum LeatherheadState
    {
      /// <summary>
      /// Values start at 20 and the rest follow in order, making BigBiteGrab 24 and
      /// BigBiteGrabRecovery 25. CanNetworkChangeToState tests that numeric range, so those two
      /// must stay adjacent.
      /// </summary>
      Seeking = 20,
      Retreating = 21,
      TailSlap,
      BigBiteAttack,
      BigBiteGrab,
      BigBiteGrabRecovery,
      WhackAMoleStart,
      WhackAMoleBurrow,
      WhackAMoleAttack,
    }
    /// <summary>
    /// Action choices kept in the three _action fields. Values are compared directly in
    /// SelectNextAction.
    /// </summary>
    private enum LeatherheadAction : int
    {
      /// <summary>
      /// Start shares the value 0 with TailSlap, so each comparison against Start is true when the
      /// previous action was a tail slap. Count, also named End, is the "no action" value.
      /// </summary>
      Start = 0,
      TailSlap = 0, BigBite, WhackAMole,
      Count,
      End = Count,
    }

    // =======================
    // Internal / Private Data
    // =======================

    private LeatherheadAction _actionPrevious = LeatherheadAction.Count;
    /// <summary>
    /// _actionNext holds a choice that SelectNextAction keeps until StartAction consumes it.
    /// _actionPrevious outlives the action and steers the next choice.
    /// </summary>
    private LeatherheadAction _actionCurrent = LeatherheadAction.Count;
    private LeatherheadAction _actionNext = LeatherheadAction.Count;

    /// <summary>
    /// Read on every IsGrudgeReactionAvailable call, so entering rage lowers the threshold
    /// immediately.
    /// </summary>
    public int GrudgeHitCountCurrent
    {
      get
      {        
        if (IsEnraged)
          return GrudgeHitCountEnraged.Get();
        else
          return GrudgeHitCountNormal.Get();
      }
    }

    /// <summary>
    /// On the authority this is true once enough damaging hits are counted and both timers are at
    /// or below zero; they may have gone negative. Other machines use the flag replicated through
    /// the BossGrudgeReactionAvailable message.
    /// </summary>
    protected bool IsGrudgeReactionAvailable
    {
      get
      {
        if (!HasAuthority)
          return _replicatedIsGrudgeReactionAvailable;
        return _grudgeHitReceivedCount >= GrudgeHitCountCurrent && _grudgeTimer <= 0 && _reactionCooldownTimer <= 0f;
      }
    }
    /// <summary>
    /// While a grudge reaction is pending, the boss reports itself as armored.
    /// </summary>
    public override bool IsCurrentlyArmored => base.IsCurrentlyArmored || IsGrudgeReactionAvailable;
    /// <summary>
    /// Freezing is also refused while a reaction is pending.
    /// </summary>
    protected override bool CanBeFrozen => base.CanBeFrozen && !IsGrudgeReactionAvailable;
    /// <summary>
    /// Set to ReactionCooldown when a reaction starts. Seeking and Retreating zero it on entry, so
    /// during those states only the grudge timer gates the next reaction.
    /// </summary>
    protected float _reactionCooldownTimer;

    /// <summary>
    /// Attack definitions fetched by name in Init. They stay null in editor mode.
    /// </summary>
    private EnemyAttackStats _tailSlapAttack;

    private EnemyAttackStats _bigBiteStartAttack;
    private EnemyAttackStats _bigBiteGrabAttack;

    private EnemyAttackStats _whackAMoleAttack;

    // Leatherhead has a way of taking on multiple, seemingly incompatible
    // directions with the same type of behavior. To accomodate for this, let's
    // track damage taken separately from the general input when achieving the
    // state transition for grudges / interrupts / reactions.
    private int _grudgeHitReceivedCount;
    /// <summary>
    /// _grudgeTimer counts down on the authority from the remember duration. _grudgeReactionActive
    /// lasts from StartGrudgeReaction to the next OnAttackEnd and gives that tail slap armor.
    /// </summary>
    private float _grudgeTimer;
    protected bool _grudgeReactionActive;
    /// <summary>
    /// Tick compares against _lastIsGrudgeReactionAvailable so it sends one message per change.
    /// Remote machines read _replicatedIsGrudgeReactionAvailable.
    /// </summary>
    private bool _lastIsGrudgeReactionAvailable;
    private bool _replicatedIsGrudgeReactionAvailable;

    /// <summary>
    /// _replicateWhackAMoleTarget is raised whenever the authority picks a trap and cleared once
    /// written to a packet. _remoteWhackAMoleTargetReceived tells the start state on a remote
    /// machine to aim at a trap that has just arrived.
    /// </summary>
    private bool _replicateWhackAMoleTarget;
    private bool _remoteWhackAMoleTargetReceived;

    /// <summary>
    /// Countdown to the next re-aim at the trap while running; it restarts at 0.6 s after each
    /// re-aim.
    /// </summary>
    private float _whackAMoleRecomputePathTimer;
    /// <summary>
    /// A value of zero forces CheckCombatRingSlot to search on its next call, as Reset and
    /// OnHurtEnd arrange.
    /// </summary>
    private float _combatRingUpdateTimer;

    /// <summary>
    /// Where the current retreat began. The direction is the negated HorizontalValue at entry, so
    /// the boss backs away from the side he faces.
    /// </summary>
    private Vector3 _retreatStartPosition;
    private float _retreatDirection;

    /// <summary>
    /// Shuffled list of every trap, walked by index in NextWhackAMoleTarget and reshuffled when the
    /// index wraps.
    /// </summary>
    private List<LeatherheadTrap> _whackAMoleTargetOrder = new List<LeatherheadTrap>();
    private int _whackAMoleTargetOrderIndex;
    /// <summary>
    /// _whackAMoleTargetCurrent is the trap being run to or jumped out of.
    /// _whackAMoleTargetBurrowInto keeps the trap just entered, so burrowing can close it after
    /// Current is cleared.
    /// </summary>
    private LeatherheadTrap _whackAMoleTargetCurrent;
    private LeatherheadTrap _whackAMoleTargetBurrowInto;
    /// <summary>
    /// _whackAMoleRepeatCounter counts jump-outs in the current sequence; the sequence ends when it
    /// reaches _whackAMoleRepeatTotal.
    /// </summary>
    private int _whackAMoleRepeatCounter;
    private int _whackAMoleRepeatTotal;
    /// <summary>
    /// Last result returned by CheckWhackAMoleDecision, against which each new roll is compared.
    /// </summary>
    private bool _whackAMoleLastDecision;
    /// <summary>
    /// Position on the previous authority tick while running to a trap, used to detect overshooting
    /// it.
    /// </summary>
    private Vector3 _whackAMolePreviousFramePosition = Vector3.Zero;
    /// <summary>
    /// Length of the current streak of identical decisions.
    /// </summary>
    private int _whackAMoleDecisionRepeats;

    /// <summary>
    /// Tail slaps left in the current run. A grudge tail slap decrements it without a new roll and
    /// can push it below zero, which every &lt;= 0 and &gt; 0 check treats as empty.
    /// </summary>
    private int _tailSlapCounter;

    /// <summary>
    /// Base combat settings: one juggle hit, a knockdown threshold of 6, 3 s of post-recovery
    /// ignoring, no knockdown bounce, and no grabs against him.
    /// </summary>
    public Leatherhead()
      : base()
    {
      JuggleHitLimit = 1;
      KnockdownThreshold = 6;
      KnockdownPostRecoveryIgnoreDuration = 3f;
      CanKnockdownBounce = false;
      CanBeGrabbed = false;
    }

    /// <summary>
    /// Attack lookups need a running game; in editor mode the four attack fields remain null.
    /// </summary>
    public override void Init()
    {
      base.Init();

      if (!ContextManager.Singleton.EditorMode)
      {
        _tailSlapAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("LeatherheadTailSlap");
        _bigBiteStartAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("LeatherheadBigBite");
        _bigBiteGrabAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("LeatherheadBigBiteGrab");
        _whackAMoleAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("LeatherheadWhackAMole");
      }
    }

    // =====
    // FSM-defined code
    // =====

    protected override void AddStates()
    {
      // Base states are registered first; each handler receives Constructor, Tick and Destructor
      // steps.
      base.AddStates();

      _fsm.AddState(new FSM.State(StateSeeking));
      _fsm.AddState(new FSM.State(StateRetreating));
      _fsm.AddState(new FSM.State(StateTailSlap));
      _fsm.AddState(new FSM.State(StateBigBiteAttack));
      _fsm.AddState(new FSM.State(StateBigBiteGrab));
      _fsm.AddState(new FSM.State(StateBigBiteGrabRecovery));
      _fsm.AddState(new FSM.State(StateWhackAMoleStart));
      _fsm.AddState(new FSM.State(StateWhackAMoleBurrow));
      _fsm.AddState(new FSM.State(StateWhackAMoleAttack));
    }

    public override void Reset()
    {
      base.Reset();

      // Restores the playfield bit in the collision mask after the base reset.
      if (BodyComponent != null)
        BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;

      _replicateWhackAMoleTarget = false;
      _remoteWhackAMoleTargetReceived = false;
      _combatRingUpdateTimer = 0f;

      // With all three set to Count, the first SelectNextAction falls through to the last branch
      // and rolls a fresh tail slap run, unless a grudge is pending.
      _actionPrevious = LeatherheadAction.Count;
      _actionCurrent = LeatherheadAction.Count;
      _actionNext = LeatherheadAction.Count;

      _retreatStartPosition = Vector3.Zero;
      _retreatDirection = 0f;

      _whackAMoleTargetOrder.Clear();
      _whackAMoleTargetOrderIndex = 0;
      _whackAMoleRepeatCounter = 0;
      _whackAMoleRepeatTotal = 0;
      _whackAMoleLastDecision = false;
      _whackAMoleDecisionRepeats = 0;

      // Traps are collected from the scene active at reset time. A scene without traps leaves the
      // list empty, and NextWhackAMoleTarget indexes it without a check.
      RepopulateWhackAMoleTargets();

      _tailSlapCounter = 0;

      _reactionCooldownTimer = 0f;
      _grudgeHitReceivedCount = 0;
      _grudgeTimer = 0f;
      _grudgeReactionActive = false;
      _lastIsGrudgeReactionAvailable = false;
      _replicatedIsGrudgeReactionAvailable = false;

      ApplyInitialAttackCooldown();
    }

    /// <summary>
    /// Only the authority may start a reaction. SelectNextAction must run before the hit count is
    /// zeroed, because its grudge branch is taken only while IsGrudgeReactionAvailable is still
    /// true.
    /// </summary>
    protected virtual void StartGrudgeReaction()
    {
      Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

      SelectNextAction();

      _reactionCooldownTimer = ReactionCooldown;

      // Reset grudge counter, assign grudge timer.
      _grudgeHitReceivedCount = 0;
      // Zeroing the count makes the reaction unavailable again until enough new hits land and this
      // timer expires.
      _grudgeTimer = IsEnraged ? GrudgeRememberDurationEnraged.Get() : GrudgeRememberDurationNormal.Get();
      _grudgeReactionActive = true;

      // Starts the chosen action right away, without walking to the combat slot first.
      StartAction(_actionNext);
    }

    /// <summary>
    /// Only checks that an attack could start; nothing starts here. The check needs a stored choice
    /// from SelectNextAction and a target.
    /// </summary>
    protected override bool TryStartAttack(bool isPriorityRequest)
    {
      if (!IsReadyToAttack)
        return false;

      return _actionNext != LeatherheadAction.Count && Target != null;
    }

    /// <summary>
    /// Chooses, or keeps, the next action and starts it immediately; StartAction clears the choice
    /// again.
    /// </summary>
    protected override void SelectAttack()
    {
      if (!CanDoBehavior())
        return;

      SelectNextAction();
      StartAction(_actionNext);
    }

    /// <summary>
    /// A stored choice survives unless a grudge reaction is pending. Outside grudges the cycle
    /// runs: a rolled run of tail slaps, a big bite, a chance roll for whack-a-mole, then a new
    /// run. Each CheckWhackAMoleDecision sits after &amp;&amp;, so it only rolls, and only advances
    /// its streak, when the earlier conditions hold.
    /// </summary>
    private void SelectNextAction()
    {
      if (_actionNext != LeatherheadAction.Count && !IsGrudgeReactionAvailable)
        return;

      // After a finished tail slap run the boss may burrow. Otherwise he tail slaps if the target
      // is in reach of the slot position, else burrows unless he just did, else tail slaps.
      if (IsGrudgeReactionAvailable)
      {
        // Returning from grudge reaction, probably because of grenade or kick.
        // Get back in the game.

        if (_actionPrevious == LeatherheadAction.Start && _tailSlapCounter <= 0 && CheckWhackAMoleDecision())
          _actionNext = LeatherheadAction.WhackAMole;
        else if ((Target != null) && (CombatRingSlot != null) && IsTargetInAttackRange(CombatRingSlot.GetPosition(this).ToVector2()))
          _actionNext = LeatherheadAction.TailSlap;
        else if (_actionPrevious != LeatherheadAction.WhackAMole && _tailSlapCounter <= 0 && CheckWhackAMoleDecision())
          _actionNext = LeatherheadAction.WhackAMole;
        else
          _actionNext = LeatherheadAction.TailSlap;
      }
      else if (_actionPrevious == LeatherheadAction.Start)
      {
        // Initial tail slap repetition count.
        _actionNext = (_tailSlapCounter > 0) ? LeatherheadAction.TailSlap : LeatherheadAction.BigBite;
      }
      else if (_actionPrevious == LeatherheadAction.BigBite && CheckWhackAMoleDecision())
      {
        // Reached after a big bite only when the roll says yes; a no falls to the else branch and
        // starts a new tail slap run.
        _actionNext = LeatherheadAction.WhackAMole;
      }
      else
      {
        // Example: a roll of 2 becomes 1 in StartAction. The next choice sees previous TailSlap
        // with 1 > 0 and slaps again, leaving 0, and the choice after that is BigBite.
        _tailSlapCounter = TailSlapCountCurrent.GetRandomInt();
        _actionNext = LeatherheadAction.TailSlap;
      }

      // Only tail slap and big bite set a reach. A whack-a-mole choice leaves _currentAttackReach
      // at its previous value.
      ApplyAttackReach(_actionNext);
    }

    /// <summary>
    /// Clearing _actionNext makes the following SelectNextAction compute a fresh choice.
    /// _actionPrevious is written at the start rather than the end, so choices made during the
    /// action already see it.
    /// </summary>
    private void StartAction(LeatherheadAction action)
    {
      _actionNext = LeatherheadAction.Count;
      _actionCurrent = action;
      _actionPrevious = action;

      switch (action)
      {
        case LeatherheadAction.TailSlap:
          // The decrement happens per slap started, grudge slaps included.
          _tailSlapCounter -= 1;
          _fsm.ChangeState((byte)LeatherheadState.TailSlap);
          break;
        case LeatherheadAction.BigBite:
          _fsm.ChangeState((byte)LeatherheadState.BigBiteAttack);
          break;
        case LeatherheadAction.WhackAMole:
          // A new burrow sequence restarts the jump count and rolls how many jump-outs it will
          // have.
          _whackAMoleRepeatCounter = 0;
          _whackAMoleRepeatTotal = WhackAMoleAttackCountCurrent.GetRandomInt();
          _fsm.ChangeState((byte)LeatherheadState.WhackAMoleStart);
          break;
      }
    }

    private void ApplyAttackReach(LeatherheadAction action)
    {
      switch (action)
      {
        case LeatherheadAction.TailSlap:
          _currentAttackReach = GetAttackReach(_tailSlapAttack);
          break;
        case LeatherheadAction.BigBite:
          _currentAttackReach = GetAttackReach(_bigBiteStartAttack);
          break;
      }
    }

    /// <summary>
    /// Called locally from OnAttackOutcome. Remote machines reach this state through
    /// ReplicateStartBigBiteGrab, because CanNetworkChangeToState refuses network changes into it.
    /// </summary>
    protected virtual void StartBigBiteGrab()
    {
      _fsm.ChangeState((byte)LeatherheadState.BigBiteGrab);
    }

    /// <summary>
    /// A hit from the bite's opening attack becomes a grab only on the machine with authority over
    /// the struck player, and only if that player can be grabbed right now.
    /// </summary>
    public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
    {
      base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

      if (attackResult != null && attackResult.Victim != null && attackResult.Result == (int)AttackResultType.Hit)
      {
        if (CurrentAttack == _bigBiteStartAttack)
        {
          if (attackResult.Victim is Player player && player.HasAuthority)
          {
            if (player.CanCurrentlyBeGrabbed)
              StartBigBiteGrab();
          }
        }
      }
    }

    /// <summary>
    /// Any attack end closes the grudge window that gives tail slaps armor.
    /// </summary>
    protected override void OnAttackEnd()
    {
      _grudgeReactionActive = false;

      if (HasAuthority)
      {
        // On the authority, the tail slap and the bite opening end with a step back instead of the
        // base handling; other attacks and non-authority machines take the base path.
        if (CurrentEnemyAttack == _tailSlapAttack ||
            CurrentEnemyAttack == _bigBiteStartAttack)
        {
          _fsm.ChangeState((byte)LeatherheadState.Retreating);
          return;
        }
      }

      base.OnAttackEnd();
    }

    /// <summary>
    /// Rolls against WhackAMoleDecisionChance but caps streaks. With a cap of 2 and the last result
    /// false, a false roll returns false with streak 1. Another false roll reaches 2 and is flipped
    /// to true with streak 1. A following true roll again reaches 2 and is flipped to false.
    /// </summary>
    public bool CheckWhackAMoleDecision()
    {
      // ParisMath.GetRandom is compared as a fraction against the chance, e.g. 0.65 for a default
      // yes rate.
      bool decision = ParisMath.GetRandom() < WhackAMoleDecisionChance;

      // The stored result is what gets returned, so a flip below also becomes the new baseline for
      // the next comparison.
      if (_whackAMoleLastDecision == decision)
      {
        _whackAMoleDecisionRepeats++;

        if (_whackAMoleDecisionRepeats >= WhackAMoleDecisionRepeatMax)
        {
          _whackAMoleDecisionRepeats = 1;
          _whackAMoleLastDecision = !decision;
        }
      }
      else
      {
        _whackAMoleDecisionRepeats = 1;
        _whackAMoleLastDecision = decision;
      }

      return _whackAMoleLastDecision;
    }

    /// <summary>
    /// Rebuilds the list from every trap in the active scene and shuffles it, restarting the walk
    /// at index 0.
    /// </summary>
    private void RepopulateWhackAMoleTargets()
    {
      _whackAMoleTargetOrder.Clear();

      foreach (GameObject2d gameObject in Scene2d.Active.GetGameObjectsOfType<LeatherheadTrap>())
      {
        _whackAMoleTargetOrder.Add((LeatherheadTrap)gameObject);
      }

      _whackAMoleTargetOrder.Shuffle(ParisMath.DefaultRandomizer);
      _whackAMoleTargetOrderIndex = 0;
    }

    /// <summary>
    /// Returns the trap at the index and advances. On wrap the list is reshuffled, and if the new
    /// first trap is the one just returned, the walk starts at index 1. Example with A, B, C: after
    /// C, a reshuffle to C, A, B yields A and then B next. No trap is returned twice in a row.
    /// </summary>
    private LeatherheadTrap NextWhackAMoleTarget()
    {
      var target = _whackAMoleTargetOrder[_whackAMoleTargetOrderIndex];

      _whackAMoleTargetOrderIndex++;

      if (_whackAMoleTargetOrderIndex >= _whackAMoleTargetOrder.Count)
      {
        _whackAMoleTargetOrder.Shuffle(ParisMath.DefaultRandomizer);
        _whackAMoleTargetOrderIndex = 0;

        // With a single trap the skip is not taken, so that one trap is returned every time.
        if (_whackAMoleTargetOrder.Count > 1 && _whackAMoleTargetOrder[0] == target)
          _whackAMoleTargetOrderIndex++;
      }

      return target;
    }

    /// <summary>
    /// Writes a presence flag, then the trap Id and the repeat total as one byte, before the base
    /// payload; ReadPacketInternal reads in the same order.
    /// </summary>
    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
      // Full game syncs always include the current trap. Ordinary updates include it only while a
      // new choice is pending.
      var hasWhackAMoleTarget = _whackAMoleTargetCurrent != null && (forGameSync || _replicateWhackAMoleTarget);
      packetWriter.Write(hasWhackAMoleTarget);

      if (hasWhackAMoleTarget)
      {
        NetworkHelper.Write(packetWriter, _whackAMoleTargetCurrent.Id);
        // The cast keeps only totals from 0 to 255 intact.
        packetWriter.Write((byte)_whackAMoleRepeatTotal);
        _replicateWhackAMoleTarget = false;
      }

      base.WritePacketInternal(packetWriter, forGameSync);
    }

    /// <summary>
    /// Resolves the trap through the active scene registry. It raises
    /// _remoteWhackAMoleTargetReceived so StateWhackAMoleStart aims at the trap on its next tick.
    /// </summary>
    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
      var hasWhackAMoleTarget = packetReader.ReadBoolean();

      if (hasWhackAMoleTarget)
      {
        var targetId = NetworkHelper.ReadGuid(packetReader);
        // The Id is looked up in the active scene's registry to find the matching trap object on
        // this machine.
        _whackAMoleTargetCurrent = Scene2d.Active.Registry.ResolveAs<LeatherheadTrap>(targetId);
        _remoteWhackAMoleTargetReceived = true;
        _whackAMoleRepeatTotal = packetReader.ReadByte();
      }

      base.ReadPacketInternal(packetReader, forGameSync);
    }

    /// <summary>
    /// Walks toward the seek destination, or runs when enraged, with both speed and acceleration
    /// scaled by CurrentMovementSpeedFactor. Returns the unit direction, or zero when not moving
    /// this tick.
    /// </summary>
    private Vector2 HandleSeekMovement(float deltaTime)
    {
      if (_seekDestination.HasValue && !IsTurningAround && CanMove)
      {
        Vector2 toSeekPosition = (_seekDestination.Value - Position2D).NormalizedOrZero();
        if (IsEnraged)
          RunInDirection(toSeekPosition, RunSpeed * CurrentMovementSpeedFactor, RunAcceleration * CurrentMovementSpeedFactor);
        else
          WalkInDirection(toSeekPosition, WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor, TurnAnim.IsEmpty);

        // The turn animation doesn't work as well when the character is
        // continuing to walk towards a non-extreme position.
        if (!TurnAnim.IsEmpty)
        {
          // When a turn animation exists, a horizontal max speed whose sign disagrees with the
          // facing triggers a turn toward a point one unit along the new direction.
          if (BodyComponent.Displacement.MaxSpeed.X != 0f)
          {
            var horizontalDirection = Math.Sign(BodyComponent.Displacement.MaxSpeed.X);
            if (horizontalDirection != HorizontalValue)
            {
              TurnToFacePosition(Position + Vector3.UnitX * horizontalDirection);
              SetAnimationSpeed(1f);
            }
          }
        }

        return toSeekPosition;
      }

      return Vector2.Zero;
    }

    // If Leatherhead has lost the combat slot to another boss or another player,
    // reacquire a slot. Uses an interval to make sure that once acquired, there's plenty
    // of time to act / do an attack before he's pre-empted.
    private bool CheckCombatRingSlot(float deltaTime)
    {
      // Returns false only when a slot was just taken. Callers here ignore the result and read
      // CombatRingSlot instead. Non-authority machines and bosses without a target never search.
      if (!HasAuthority || Target == null)
        return true;

      _combatRingUpdateTimer -= deltaTime;
      if (_combatRingUpdateTimer > 0f)
        return true;

      // Example: at 60 ticks per second and a 1 s delay, roughly one tick in sixty actually
      // searches.
      _combatRingUpdateTimer = COMBAT_SLOT_CHECK_DELAY;

      var slot = GetClosestSlot(Target.CombatRing.GetSlotsOfType(CombatRingSlotType.Attack), true);
      if (slot != null)
      {
        AcquireSlot(slot);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Advances the grudge timers and broadcasts changes of the grudge flag after the base tick.
    /// </summary>
    public override void Tick(float deltaTime)
    {
      base.Tick(deltaTime);

      if (HasAuthority && !IsInStateKO)
      {
        // Both timers keep falling past zero, since availability only tests <= 0. They pause while
        // the boss is KO.
        _reactionCooldownTimer -= deltaTime;
        _grudgeTimer -= deltaTime;
      }

      // Only the authority sends, and only on a change. A value of 0 means available and 1 means
      // not, matching the Value == 0 test in ProcessMessage.
      if (_lastIsGrudgeReactionAvailable != IsGrudgeReactionAvailable && Role == NetworkRole.Authority)
        SendMessage(this, (int)GameNetworkMessageType.BossGrudgeReactionAvailable, new IntNetworkMessageExtraInfo(IsGrudgeReactionAvailable ? 0 : 1), true, true);

      _lastIsGrudgeReactionAvailable = IsGrudgeReactionAvailable;
    }

    /// <summary>
    /// Only damaging hits processed on the authority feed the grudge counter. The end of each
    /// whack-a-mole attack zeroes it again.
    /// </summary>
    protected override void ProcessAttackResult(AttackResult attackResult, Character.AttackResultProcessType processType)
    {
      base.ProcessAttackResult(attackResult, processType);

      var didDamage = attackResult.DidDamage;

      if (HasAuthority && didDamage)
        _grudgeHitReceivedCount++;
    }

    /// <summary>
    /// Lowers the remaining cooldown to the difficulty's interrupt value and never raises it. With
    /// 2 s left and 0.5 configured the result is 0.5; with 0.2 s left it stays 0.2.
    /// </summary>
    protected void ApplyInterruptedAttackCooldown()
    {
      _attackCooldownTimer = Math.Min(_attackCooldownTimer, ActionInterruptCooldown.Get(GameInfo.Singleton.DifficultySetting));
    }

    /// <summary>
    /// On the authority the boss retargets and forces a slot search on the next check. He then
    /// starts a pending grudge reaction or goes back to Idle. Other machines take the base path and
    /// wait for replicated state.
    /// </summary>
    protected override void OnHurtEnd()
    {
      if (HasAuthority)
      {
        UpdateTarget();
        Face(Target);
        _combatRingUpdateTimer = 0f;
        ApplyInterruptedAttackCooldown();

        if (IsGrudgeReactionAvailable)
          StartGrudgeReaction();
        else
          _fsm.ChangeState((byte)EnemyState.Idle);
      }
      else
      {
        base.OnHurtEnd();
      }
    }

    // Victim is normally a Player, but allow it to be any character since Character inherits
    // the necessary components to do grab anyway.
    public void ReplicateStartSpecialGrab(Character.GrabType type, Character victim)
    {
      // Only the big bite grab can be replicated; any other grab type throws.
      if (type == Character.GrabType.BigBite)
        ReplicateStartBigBiteGrab(victim);
      else
        Fail.Throw("Unsupported grab: {0}", type);
    }

    /// <summary>
    /// Stores the victim and makes it the boss target before entering the grab state, so the
    /// state's Target-based calls reach the victim.
    /// </summary>
    protected void ReplicateStartBigBiteGrab(Character victim)
    {
      _grabTarget = victim;

      if (GameInfo.DebugEnemyCombat || GameInfoBase.DebugReplication)
        Assert.Throw(_grabTarget is Player, "BigBiteGrab needs to be a Player.");
      // The Player type is asserted only under debug flags; the cast itself always runs.
      SetTarget((Player)_grabTarget, false);

      _fsm.ChangeState((byte)LeatherheadState.BigBiteGrab);
    }

    /// <summary>
    /// Ends the grab from the victim side, and only while the grab state is active and the boss is
    /// not KO.
    /// </summary>
    public void OnSpecialGrabVictimInterrupt(Character victim)
    {
      if (victim == null)
        return;

      var playerVictim = victim as Player;
      // Proceeds when the victim is locally authoritative, is not a player, or is a player leaving
      // the game.
      if (victim.HasAuthority || playerVictim == null || playerVictim.IsLeavingGame)
      {
        if (_fsm.IsInState((byte)LeatherheadState.BigBiteGrab))
        {
          if (!IsKO)
          {
            // Clearing the flag keeps the grab state's destructor from calling
            // InterruptBigBiteGrab back on the victim.
            _wasStateInterrupted = false;
            StartGrabRecovery();
          }
        }
      }
    }

    /// <summary>
    /// With a locally authoritative target and a network connection, recovery is requested through
    /// the EnemyStopsGrabReaction message, whose ProcessMessage case switches to the recovery
    /// state. Otherwise the state changes directly.
    /// </summary>
    protected void StartGrabRecovery()
    {
      // Sync up the Player's grab recovery.
      if (Target != null && Target.HasAuthority && NetworkManagerBase.Singleton.IsConnected)
        SendMessage(this, (int)GameNetworkMessageType.EnemyStopsGrabReaction, null, true, true);
      else
        _fsm.ChangeState((byte)LeatherheadState.BigBiteGrabRecovery);
    }

    /// <summary>
    /// Registers the two message types handled in ProcessMessage below.
    /// </summary>
    protected override void AddMessageLinks()
    {
      base.AddMessageLinks();

      LinkMessage((int)GameNetworkMessageType.EnemyStopsGrabReaction);
      LinkMessage((int)GameNetworkMessageType.BossGrudgeReactionAvailable);
    }

    /// <summary>
    /// The grab-stop message always moves to recovery. The grudge message only updates the
    /// replicated flag.
    /// </summary>
    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
      base.ProcessMessage(sender, messageType, param);

      switch (messageType)
      {
        case (int)GameNetworkMessageType.EnemyStopsGrabReaction:
          _fsm.ChangeState((byte)LeatherheadState.BigBiteGrabRecovery);
          break;

        case (int)GameNetworkMessageType.BossGrudgeReactionAvailable:
          // Applied only when RemoteRole is Authority; a value of 0 maps to available.
          if (RemoteRole == NetworkRole.Authority)
          {
            var intParam = (IntNetworkMessageExtraInfo)param;
            _replicatedIsGrudgeReactionAvailable = intParam.Value == 0;
          }
          break;
      }
    }

    /// <summary>
    /// Grab (24) and grab recovery (25) cannot be set by replicated state changes. They are entered
    /// through ReplicateStartBigBiteGrab and the EnemyStopsGrabReaction message.
    /// </summary>
    public override bool CanNetworkChangeToState(byte newState)
    {
      if (newState >= (byte)LeatherheadState.BigBiteGrab && newState <= (byte)LeatherheadState.BigBiteGrabRecovery)
        return false;

      return base.CanNetworkChangeToState(newState);
    }

    /// <summary>
    /// Idle is where choices resume after every attack, retreat and hurt reaction.
    /// </summary>
    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
      base.StateIdle(stateStep, deltaTime);

      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          // Multiplying by UnitZ zeroes the horizontal max speed and keeps the vertical one.
          BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
          break;
        case FSM.StateStep.Tick:
          // Start the grudge reaction as soon as it becomes available.
          if (HasAuthority && IsGrudgeReactionAvailable)
          {
            StartGrudgeReaction();
            break;
          }

          // Waits out the attack cooldown; no slot search happens until the boss is ready.
          if (!IsReadyToAttack)
            break;

          CheckCombatRingSlot(deltaTime);

          // Without a slot there is nothing to walk to, so the boss stays idle.
          if (CombatRingSlot == null)
            break;

          // Attempt to move forward, if possible.
          SelectNextAction();

          // A burrow needs no slot position and starts at once when allowed. Any other choice
          // walks to the slot first and attacks on arrival.
          if (_actionNext == LeatherheadAction.WhackAMole)
          {
            if (!TryStartAttack(false))
              break;

            SelectAttack();
          }
          else
          {
            // The true argument marks this as a new destination for the seek that follows.
            SetSeekDestination(CombatRingSlot.GetPosition(this).ToVector2(), true);

            _fsm.ChangeState((byte)LeatherheadState.Seeking);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Walks to the combat slot, re-reading its position every tick, and attacks once there.
    /// </summary>
    private void StateSeeking(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          if (GameInfo.DebugEnemyCombat)
          {
            Assert.Throw(!HasAuthority || CombatRingSlot != null, "No combat ring to seek.");
            Assert.Throw(!HasAuthority || !(CombatRingSlot.Ring.HasToken(this)), "Token not released + Seeking");
          }

          // Clearing the reaction cooldown on entry lets a pending grudge fire during the approach
          // as soon as the hit count and grudge timer allow.
          _reactionCooldownTimer = 0f;
          break;
        case FSM.StateStep.Tick:
          // Interrupt current seek to immediately do grudge reaction.
          if (HasAuthority)
          {
            // Leaving the ground while not frozen hands control to the falling state.
            if (!IsFrozen && !OnGround)
            {
              _fsm.ChangeState((byte)EnemyState.Fall);
              break;
            }

            if (IsGrudgeReactionAvailable)
            {
              StartGrudgeReaction();
              break;
            }
            
            // A burrow choice can start mid-approach. Tail slap and bite choices keep walking.
            SelectNextAction();

            if (_actionNext == LeatherheadAction.WhackAMole)
            {
              if (TryStartAttack(false))
              {
                SelectAttack();
                break;
              }
            }

            // A lost slot sends the authority back to Idle to search again.
            CheckCombatRingSlot(deltaTime);

            if (CombatRingSlot == null)
            {
              _fsm.ChangeState((byte)EnemyState.Idle);
              break;
            }
          }
          else if (CombatRingSlot == null)
          {
            // Remote machines without a known slot skip movement this tick.
            break;
          }

          Vector2 toDestinationDir;

          if (HasAuthority)
          {
            var seekDestination = _seekDestination;
            var slotPosition = CombatRingSlot.GetPosition(this).ToVector2();
            // The second argument is true only when there was no destination yet or the slot has
            // moved.
            SetSeekDestination(slotPosition, seekDestination == null || slotPosition != seekDestination.GetValueOrDefault());

            if (GameInfo.DebugEnemyCombat)
              Assert.Throw(_seekDestination != null, "No seek position set.");
            if (_seekDestination == null)
              break;

            if (SeekDestination != null)
            {
              // After touching the playfield edge, each blocked axis of the destination is clamped
              // against the target's coordinate.
              if (BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.HasCollidedWithPlayfieldOnY)
              {
                if (Target != null)
                {
                  var adjustedSeekDestination = SeekDestination.Value;

                  if (BodyComponent.HasCollidedWithPlayfieldOnX)
                  {
                    // Positive collision takes the larger of destination and target X, negative
                    // the smaller. Example: destination 100 and target 140 with positive collision
                    // give 140.
                    adjustedSeekDestination.X = BodyComponent.PlayfieldCollision.X > 0f
                      ? Math.Max(adjustedSeekDestination.X, Target.Position.X)
                      : Math.Min(adjustedSeekDestination.X, Target.Position.X);
                  }

                  if (BodyComponent.HasCollidedWithPlayfieldOnY)
                  {
                    adjustedSeekDestination.Y = BodyComponent.PlayfieldCollision.Y > 0f
                      ? Math.Max(adjustedSeekDestination.Y, Target.Position.Y)
                      : Math.Min(adjustedSeekDestination.Y, Target.Position.Y);
                  }

                  SetSeekDestination(adjustedSeekDestination, false);
                }
              }
            }
          }

          toDestinationDir = HandleSeekMovement(deltaTime);
          if (Target != null)
          {
            var dist = Vector2.DistanceSquared(Position2D, Target.Position2D);
            // Faces the target always when AlwaysFaceTargetDist is negative. Otherwise only inside
            // that squared distance and when at least 32 px apart on X.
            if (AlwaysFaceTargetDist < 0f || (dist < _alwaysFaceTargetDistSqr &&
              Math.Abs(Target.Position.X - Position.X) >= 32f))
            {
              TurnToFace(Target);
            }
          }

          // On arrival the boss attacks if he can, else drops back to Idle.
          if (_seekDestination.HasValue && IsOnGround && HasReachedSeekDestination)
          {
            if (TryStartAttack(false))
            {
              SelectAttack();
              break;
            }

            _fsm.ChangeState((byte)EnemyState.Idle);
            break;
          }
          break;
        case FSM.StateStep.Destructor:
          // Stops walking and zeroes the horizontal max speed, so no movement carries into the
          // next state.
          StopWalk();
          BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Backs away along X by RetreatDistance after a tail slap, bite or grab recovery, then returns
    /// to Idle.
    /// </summary>
    private void StateRetreating(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          _reactionCooldownTimer = 0f;
          _retreatStartPosition = Position;
          // Example: facing right (HorizontalValue 1) gives a direction of -1.
          _retreatDirection = -HorizontalValue;
          MoveInDirection(_retreatDirection * Vector2.UnitX, RunSpeed, RunAcceleration);
          PlayAnimation("WalkBack", false, 1f);
          SetAnimationSpeed(1.5f);
          _localTimer = 0f;
          break;
        case FSM.StateStep.Tick:
          // Interrupt current retreat to immediately do grudge reaction.
          if (HasAuthority && IsGrudgeReactionAvailable)
          {
            StartGrudgeReaction();
            break;
          }

          UpdateTarget();

          _localTimer += deltaTime;

          // Overshoot is snapped exactly. Starting at X 400 with direction -1, any position past
          // 280 is set to 280.
          if (Math.Abs(Position.X - _retreatStartPosition.X) >= RetreatDistance)
          {
            Position = Position.WithX(_retreatStartPosition.X + _retreatDirection * RetreatDistance);

            // Non-authority machines snap but wait for the replicated state change.
            if (HasAuthority)
            {
              _fsm.ChangeState((byte)EnemyState.Idle);
              break;
            }
          }

          // Stop retreating once a wall or the camera edge has been hit.
          if (_localTimer >= 0.1f)
          {
            // The 0.1 s grace ignores collision flags at the very start of the retreat.
            if ((BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.CameraCollision.X != 0) && HasAuthority)
              _fsm.ChangeState((byte)EnemyState.Idle);
          }
          break;
        case FSM.StateStep.Destructor:
          StopWalk();
          BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
          break;
        default:
          break;
      }
    }

    private void StateTailSlap(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          // Ignore further grudges until after the reaction is complete.
          if (_grudgeReactionActive)
            HasArmor = true;

          // Leatherhead-specific setup runs before the shared BaseStateAttack for every step.
          CurrentEnemyAttack = _tailSlapAttack;
          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
          break;
        case FSM.StateStep.Tick:
          Face(Target);
          // Reapplied each tick, so entering rage mid-attack speeds up the animation.
          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
          break;
        case FSM.StateStep.Destructor:
          SetAnimationSpeed(1f);
          // Armor is cleared on exit whether or not the grudge set it.
          HasArmor = false;
          break;
        default:
          break;
      }

      // Called for all steps, after the switch above.
      BaseStateAttack(stateStep, deltaTime);
    }

    private void StateBigBiteAttack(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          CurrentEnemyAttack = _bigBiteStartAttack;
          // The loop lasts at least BigBiteDuration. A 0.3 s loop animation gives 0.5 s, while a
          // 0.8 s one gives 0.8 s.
          _attackLoopTimer = Math.Max(Animator.GetAnimationDuration(Animator.GetAnimationByName(_bigBiteStartAttack.AnimLoop)), BigBiteDuration);

          if (!BigBiteImpulse.IsEmpty)
          {
            // Pushes the boss forward along his facing as the bite opens.
            _pushback.InitializePushback(BigBiteImpulse, Vector3.UnitX * HorizontalValue);
            ApplyPushback(null);
          }

          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
          break;
        case FSM.StateStep.Tick:
          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
          break;
        case FSM.StateStep.Destructor:
          SetAnimationSpeed(1f);
          break;
        default:
          break;
      }

      BaseStateAttack(stateStep, deltaTime);
    }

    private void StateBigBiteGrab(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          // Only gravity remains; the zero horizontal max speed pins the boss in place during the
          // grab.
          BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
          BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
          CurrentAttack = _bigBiteGrabAttack;
          PlayAnimation(_bigBiteGrabAttack.Anim, false, 1f);

          if (GameInfo.DebugEnemyCombat)
            Assert.Throw(Target != null, "No target to bite grab.");
          // Only the machine that owns the target starts the grab on the player.
          if (Target != null && Target.HasAuthority)
            Target.StartBigBiteGrab(this, CurrentAttack, BigBiteGrabDamageDelay, BigBiteGrabDamageRepetitions);

          // Defaults to true, so any exit other than OnSpecialGrabVictimInterrupt tells a locally
          // owned victim to break out.
          _wasStateInterrupted = true;
          break;
        case FSM.StateStep.Tick:
          if (Animator.Finished && Animator.CurrentAnimationName == _bigBiteGrabAttack.Anim)
            PlayAnimation(_bigBiteGrabAttack.AnimLoop, false, 1f);

          // Reaching a grudge while holding the victim breaks the grab early.
          if (IsGrudgeReactionAvailable && Target != null)
            Target.InterruptBigBiteGrab();
          break;
        case FSM.StateStep.Destructor:
          if (_wasStateInterrupted && Target != null && Target.HasAuthority)
            Target.InterruptBigBiteGrab();

          // Whatever ended the grab, the target gets its own recovery call.
          Target?.StartGrabRecovery();
          break;
        default:
          break;
      }
    }

    private void StateBigBiteGrabRecovery(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          // Recovery plays out, then the authority steps back as after the other melee attacks.
          PlayAnimation(_bigBiteGrabAttack.AnimRecovery, false, 1f);
          break;
        case FSM.StateStep.Tick:
          if (Animator.Finished)
          {
            PlayAnimation(GetIdleAnim(), false, 1f);

            // Remote machines wait for the replicated change to Retreating.
            if (HasAuthority)
              _fsm.ChangeState((byte)LeatherheadState.Retreating);
          }
          break;
        case FSM.StateStep.Destructor:
          // The grab attack stays current through grab and recovery and is cleared only on leaving
          // recovery.
          CurrentAttack = null;
          break;
        default:
          break;
      }
    }

    private void StateWhackAMoleStart(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          if (HasAuthority)
          {
            LeatherheadTrap closestTrap = null;
            // The large starting value lets the first trap checked win unless it is farther than
            // about 1000 px.
            float closestDistSqr = 999999f;

            foreach (GameObject2d gameObject in Scene2d.Active.GetGameObjectsOfType<LeatherheadTrap>())
            {
              var trap = (LeatherheadTrap)gameObject;
              var trapDistSqr = Vector2.DistanceSquared(trap.Position2D, Position2D);

              // Using <= means that among equally distant traps, the one enumerated last wins.
              if (trapDistSqr <= closestDistSqr)
              {
                closestTrap = trap;
                closestDistSqr = trapDistSqr;
              }
            }

            if (GameInfo.DebugEnemyCombat)
              Assert.Throw(closestTrap != null, "No whack-a-mole traps found during StateWhackAMoleStart.");

            // Needs at least one trap in the scene; closestTrap stays null otherwise.
            RunInDirection((closestTrap.Position2D - Position2D).NormalizedOrZero(), WhackAMoleRunToHoleSpeed, WhackAMoleRunToHoleAcceleration);

            _whackAMoleTargetCurrent = closestTrap;
            _whackAMoleTargetBurrowInto = null;
            // Queues the chosen trap for the next packet so remote machines run to the same one.
            _replicateWhackAMoleTarget = true;
          }

          _whackAMolePreviousFramePosition = Position;
          // Armor and no pushback while running. A 5 s timeout and a 0.6 s re-aim interval follow.
          HasArmor = true;
          CanBeMovedByClientAttack = false;
          _pushback.CanBePushedBack = false;
          _localTimer = 5f;
          _whackAMoleRecomputePathTimer = 0.6f;
          break;
        case FSM.StateStep.Tick:
          _localTimer -= deltaTime;

          if (_whackAMoleTargetCurrent != null)
          {
            // A trap that has just arrived by packet gets an immediate re-aim on remote machines.
            if (_remoteWhackAMoleTargetReceived)
            {
              RunInDirection((_whackAMoleTargetCurrent.Position2D - Position2D).NormalizedOrZero(), WhackAMoleRunToHoleSpeed, WhackAMoleRunToHoleAcceleration);
              _remoteWhackAMoleTargetReceived = false;
            }

            _whackAMoleRecomputePathTimer -= deltaTime;

            if (_whackAMoleRecomputePathTimer <= 0f)
            {
              RunInDirection((_whackAMoleTargetCurrent.Position2D - Position2D).NormalizedOrZero(), WhackAMoleRunToHoleSpeed, WhackAMoleRunToHoleAcceleration);
              _whackAMoleRecomputePathTimer = 0.6f;
            }

            // Keeps opening the target trap at the slower speed on every machine.
            if (!_whackAMoleTargetCurrent.IsOpen)
              _whackAMoleTargetCurrent.Open(WhackAMoleOpenTrapSpeedOnBurrow);
          }

          if (HasAuthority)
          {
            if (GameInfo.DebugEnemyCombat)
              Assert.Throw(_whackAMoleTargetCurrent != null, "No whack-a-mole-trap assigned.");
            if (IsOnGround)
            {
              // The snap test uses squared distances. "Passed" means the squared distance grew by
              // more than 256 since the last tick; "reached" means within 16 px. Example: 40 px
              // then 45 px is 1600 to 2025, a growth of 425, so the boss snaps.
              float curDistSqr = Vector2.DistanceSquared(_whackAMoleTargetCurrent.Position2D, Position2D);
              float prevDistSqr = Vector2.DistanceSquared(_whackAMoleTargetCurrent.Position2D, _whackAMolePreviousFramePosition.ToVector2());

              // Passed the target, reached it, or ran out of time: snap onto the trap.
              if (curDistSqr > prevDistSqr + (16f * 16f) || curDistSqr <= 16 * 16 || _localTimer <= 0)
              {
                Position = _whackAMoleTargetCurrent.Position.WithZ(Scene2d.Active.Playfield.GetHeightAtPos(_whackAMoleTargetCurrent.Position2D).Height);
                BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                PlayAnimation(GetIdleAnim(), false, 1f);

                // Burrowing waits for the trap to be open. Until then the boss is snapped again
                // each tick, since his distance stays 0.
                if (_whackAMoleTargetCurrent.IsOpen)
                {
                  _fsm.ChangeState((byte)LeatherheadState.WhackAMoleBurrow);
                  break;
                }
              }
            }

            // The position is recorded after the test, so the next tick compares against this
            // tick.
            _whackAMolePreviousFramePosition = Position;
          }
          break;
        case FSM.StateStep.Destructor:
          HasArmor = false;
          CanBeMovedByClientAttack = true;
          _pushback.CanBePushedBack = true;
          StopWalk();
          BodyComponent.Displacement.Speed *= Vector3.UnitZ;
          BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
          // Hands the reached trap to the burrow state and clears Current, so burrowing picks a
          // new exit trap.
          _whackAMoleTargetBurrowInto = _whackAMoleTargetCurrent;
          _whackAMoleTargetCurrent = null;
          break;
        default:
          break;
      }
    }

    private void StateWhackAMoleBurrow(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          if (GameInfo.DebugEnemyCombat)
            Assert.Throw(_whackAMoleTargetBurrowInto != null, "_whackAMoleTargetBurrowedInto must be set before entering burrow state.");

          // Special behaviors mean that the boss should stay invulnerable
          // for the entire whack-a-mole sequence.
          HasArmor = true;
          CanBeMovedByClientAttack = false;
          PlayAnimation("EnterTrap", false, 1f);
          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);
          // The first jump-out of a sequence waits longer. Example: not enraged gives 1.5 s first
          // and 1 s later; enraged divides both by 1.75.
          _localTimer = (_whackAMoleRepeatCounter == 0) ? WhackAMoleBurrowInitialDuration : WhackAMoleBurrowRepeatDuration;

          var burrowSpeedFactor = WhackAMoleBurrowSpeedFactorCurrent;
          // A non-positive factor skips the wait entirely.
          _localTimer = burrowSpeedFactor > 0f ? _localTimer / WhackAMoleBurrowSpeedFactorCurrent : 0f;
          break;
        case FSM.StateStep.Tick:
          // When the enter animation finishes, the animation and shadow are dropped and the
          // entered trap is closed.
          if (Visible && Animator.Finished)
          {
            StopAnimation();
            HasShadow = false;
            _whackAMoleTargetBurrowInto?.Close();
          }
          else if (!Visible && HasAuthority)
          {
            // The exit trap is picked once per burrow from the shuffled order and queued for
            // replication.
            if (_whackAMoleTargetCurrent == null)
            {
              _whackAMoleTargetCurrent = NextWhackAMoleTarget();
              _replicateWhackAMoleTarget = true;
            }

            _localTimer -= deltaTime;

            if (_localTimer <= 0f)
              _fsm.ChangeState((byte)LeatherheadState.WhackAMoleAttack);
          }
          break;
        case FSM.StateStep.Destructor:
          SetAnimationSpeed(1f);
          _whackAMoleTargetBurrowInto = null;

          // The attack state restores the shadow itself, so it is kept hidden on that path.
          if (_fsm.NextState != (byte)LeatherheadState.WhackAMoleAttack)
            HasShadow = true;

          HasArmor = false;

          CanBeMovedByClientAttack = true;
          Animator.Resume();
          break;
        default:
          break;
      }
    }

    private void StateWhackAMoleAttack(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          if (GameInfo.DebugEnemyCombat)
            Assert.Throw(_whackAMoleTargetCurrent != null, "No whack-a-mole target set.");

          // The attack runs as a body attack for the whole jump and is stopped in the destructor.
          StartBodyAttack(_whackAMoleAttack);
          // Counted at each jump-out, so the landing test compares completed jumps with the total.
          _whackAMoleRepeatCounter++;

          if (_whackAMoleTargetCurrent != null)
          {
            // Teleports onto the exit trap at the playfield height there, then opens it quickly.
            TeleportTo(_whackAMoleTargetCurrent.Position.WithZ(Scene2d.Active.Playfield.GetHeightAtPos(_whackAMoleTargetCurrent.Position2D).Height));
            _whackAMoleTargetCurrent.Open(WhackAMoleOpenTrapSpeedOnAttack);
          }

          _remoteWhackAMoleTargetReceived = false;

          // Launches straight up; gravity decides when the jump lands.
          BodyComponent.Displacement.Acceleration = GravityAcceleration * Vector3.UnitZ;
          BodyComponent.Displacement.Speed = WhackAMoleJumpImpulseZ * Vector3.UnitZ;
          BodyComponent.Displacement.MaxSpeed = GravityMaxSpeed * Vector3.UnitZ;

          UpdateTarget();
          Face(Target);

          var jumpDirection = Vector2.Zero;
          var averagePlayerPosition = Vector2.Zero;
          var whackAMoleTargetCount = 0;

          foreach (GameObject2d gameObject in Scene2d.Active.GetGameObjectsOfType<LeatherheadTrap>())
          {
            // averagePlayerPosition actually accumulates trap positions, so the default jump heads
            // toward the centre of all traps.
            averagePlayerPosition += gameObject.Position2D;
            whackAMoleTargetCount++;
          }

          if (whackAMoleTargetCount > 0)
          {
            averagePlayerPosition /= (float)whackAMoleTargetCount;
            jumpDirection = ParisMath.Vector2FromAngle(Position2D.AngleTo(averagePlayerPosition));
          }

          // Within 128 px of the target, the jump aims at the midpoint between boss and target,
          // which after normalizing is simply the direction to the target.
          if (Target != null && Vector2.Distance(Position2D, Target.Position2D) < 128f)
          {
            var averageTargetPosition = (Target.Position2D + Position2D) / 2f;
            jumpDirection = (averageTargetPosition - Position2D).NormalizedOrZero();
          }

          MoveInDirection(jumpDirection, WhackAMoleJumpSpeed, WhackAMoleJumpAcceleration, true);
          PlayAnimation("HeadbuttUp", false, 1f);
          AudioManager.Singleton.PlaySound(WhackAMoleJumpOutSound);
          HasShadow = true;
          HasArmor = true;
          UpdateTarget();
          Face(Target);
          break;
        case FSM.StateStep.Tick:
          UpdateTarget();
          Face(Target);

          // Acts only on the way down.
          if (BodyComponent.Displacement.Speed.Z <= 0f)
          {
            if (BodyComponent.HasCollidedWithPlayfieldOnZ)
            {
              if (!HasAuthority)
                break;

              // Example: with a total of 6, landing after the sixth jump ends the sequence in
              // Idle; earlier landings run to the nearest trap again.
              if (_whackAMoleRepeatCounter >= _whackAMoleRepeatTotal)
              {
                SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f, true);
                _fsm.ChangeState((byte)EnemyState.Idle);
              }
              else
              {
                _fsm.ChangeState((byte)LeatherheadState.WhackAMoleStart);
              }
            }
            else if (Animator.CurrentAnimationName != "HeadbuttFall")
            {
              // The fall animation starts once per descent and closes the trap behind the boss.
              PlayAnimation("HeadbuttFall", false, 1f);
              _whackAMoleTargetCurrent?.Close();
            }
          }
          break;
        case FSM.StateStep.Destructor:
          HasShadow = true;
          // A zero cooldown lets the next action start right after the sequence.
          _attackCooldownTimer = 0f;

          if (HasAuthority)
          {
            // Hits taken during the sequence are dropped from the grudge count.
            _grudgeHitReceivedCount = 0;
            _whackAMoleTargetCurrent = null;
          }

          StopBodyAttack();
          HasArmor = false;
          break;
        default:
          break;
      }
    }
  }
}
