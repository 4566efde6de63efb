/*
 * Runs a rat-themed boss on top of BossHenchman. A state machine adds three attacks: a charge that
 * ends in a grab, where the caught player is swung and thrown; a summon that spawns ordinary rats
 * up to a cap; and a Pied Piper stampede that sends waves of rats across the screen in one of
 * three patterns. The authoritative peer makes the choices (when to summon, which stampede
 * pattern, whom to throw at) and broadcasts them as network messages. Replicas feed those messages
 * through ProcessMessage into the same spawn and state methods with replication switched off.
 * Animation events time the throw, the summon and the grab check. Stampede rats are spawned
 * separately on each peer and are not counted against the cap.
 */
using System.IO;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Achievements;
using CalteRia.System.Networking;
using Paris.Game.Damage;
using Paris.Game.Combat;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia.System.Input;

namespace Paris.Game.Actor;

public class RatKing : BossHenchman, ISpecialGrabInstigator
{
    /// <summary>
    /// Depth margin used only by the Curve pattern: it is added to the top depth and taken off the
    /// height, so the sweep stays 20 units below the top edge while its bottom edge is unchanged.
    /// </summary>
    protected const float STAMPEDE_TOP_OFFSET = 20.0f;

    /// <summary>
    /// Values continue from BossHenchmanState.Custom and are cast to byte as FSM state indices.
    /// AddStates must register the handlers in exactly this order.
    /// </summary>
    private enum RatKingState
    {
        GrabAntic = BossHenchmanState.Custom,   // STATE INDEX
        GrabAnticRemote,                        // STATE INDEX
        GrabAnticRecovery,                      // STATE INDEX
        Grab,                                   // STATE INDEX
        GrabEnd,                                // STATE INDEX
        SpawnRat,                               // STATE INDEX
        PiedPiper,                              // STATE INDEX
        PiedPiperRecovery,                      // STATE INDEX
        Custom                                  // STATE INDEX
    }

    /// <summary>
    /// SpawnRat and Start share BossHenchmanAction.End, and PiedPiper is End + 1. End is set to End
    /// + 2 as the first free action value after these.
    /// </summary>
    private enum RatKingAction
    {
        SpawnRat = BossHenchmanAction.End,
        PiedPiper,
        Start = BossHenchmanAction.End,
        End = BossHenchmanAction.End + 2
    }

    /// <summary>
    /// Count is used as the modulus when a pattern is picked at random. A new pattern placed before
    /// Count is picked automatically, but it also needs cases in the setup and update switches.
    /// </summary>
    private enum PiedPiperPattern
    {
        Curve = 0,
        Bands = 1,
        Blocks = 2,

        Count
    }

    //Grab
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Grab"),
     Description("Range for attempting to grab player")]
    public float GrabRange { get; set; } = 100.0f;

    /// <summary>
    /// Full width of the grab cone in degrees. StateCharge and RenderDebug both use half of it on
    /// each side of the facing direction.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Grab"),
     Description("Angle ")]
    public float GrabAngle { get; set; } = 40.0f;

    /// <summary>
    /// Number of times the swing animation plays in StateGrab before GrabEnd. The value is also
    /// passed to the player in StartRatKingGrab.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Grab"),
     Description("The number of swings during swinging charge")]
    public int SwingMaxCount { get; set; } = 3;

    /// <summary>
    /// Seconds the authority waits in GrabAnticRecovery after a missed grab before it returns to
    /// roaming.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Grab"),
     Description("")]
    public float GrabRecoveryTime { get; set; } = 2.0f;

    //Throw
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Throw"),
     Description("")]
    public float ThrowRange { get; set; } = 600.0f;

    /// <summary>
    /// Full throw cone width in degrees, halved the same way as GrabAngle. Together with ThrowRange
    /// it decides whether a second player can be aimed at.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Throw"),
     Description("")]
    public float ThrowAngle { get; set; } = 60.0f;

    //Animation
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Animation"),
     Description("")]
    public AnimationID SwingAnim { get; set; } = new AnimationID("SwingingChargeGrab");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Animation"),
     Description("")]
    public AnimationID SwingEndAnim { get; set; } = new AnimationID("SwingingChargeGrabEnd");

    //Rat
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Rat"),
     ActorPath("Enemy", typeof(Mouser)), Description("")]
    public string RatTemplatePath { get; set; } = "Enemy\\Rat";

    /// <summary>
    /// Pool template for stampede rats. Init gives it a pool of 100 because each wave spawns
    /// PiedPiperRatCountPerWave rats many times a second.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Rat"),
     ActorPath("Enemy", typeof(Mouser)), Description("")]
    public string RatPiedPiperTemplatePath { get; set; } = "Enemy\\RatPiedPiper";

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Rat"),
     Description("")]
    public float RatSpawnFrequencyNormal { get; set; } = 3.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Rat"),
     Description("")]
    public float RatSpawnFrequencyEnraged { get; set; } = 2.0f;

    /// <summary>
    /// Seconds between summon attempts while roaming. Enraged switches to the shorter value.
    /// </summary>
    public float RatSpawnFrequency
    {
        get { return IsEnraged ? RatSpawnFrequencyEnraged : RatSpawnFrequencyNormal; }
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Rat"),
     Description("")]
    public float RatSpawnRecoveryTime { get; set; } = 2.0f;

    /// <summary>
    /// Cap on summoned rats checked by CanSpawnRat. Stampede rats do not count toward it.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Rat"),
     Description("")]
    public MultiplayerInt MaxRatsSpawned { get; set; } = new MultiplayerInt(3, 4, 5, 6, 7, 8);

    //Pied Piper
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Pied Piper"),
     Description("")]
    public float PiedPiperDuration { get; set; } = 5.0f;

    /// <summary>
    /// Seconds between stampede waves, and the value the spawn timer is reset to after each wave.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Pied Piper"),
     Description("")]
    public float PiedPiperSpawnFrequency { get; set; } = 0.2f;

    /// <summary>
    /// Rats per wave. SpawnPiedPiperRatsAtPos spreads them 10 depth units apart around the wave
    /// position.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Pied Piper"),
     Description("")]
    public int PiedPiperRatCountPerWave { get; set; } = 4;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Pied Piper"),
     Description("")]
    public float PiedPiperRatsSpeed { get; set; } = 2.0f;

    /// <summary>
    /// Pause before a new upward sweep in the Bands pattern. It also lengthens a Bands stampede,
    /// see StartPiedPiperStampede.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Pied Piper"),
     Description("")]
    public float PiedPiperTimeBetweenBands { get; set; } = 0.7f;

    /// <summary>
    /// Copied into _piedPiperCooldownTimer when a stampede state ends. SelectSpecial and
    /// StartGrudgeReaction refuse a new stampede while that timer is positive.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - RatKing - Pied Piper"),
     Description(
         "Mininum amount of time between ending PiedPiper and starting another Pied Piper")]
    public float PiedPiperMinTimeBetween { get; set; } = 5.0f;

    /// <summary>
    /// Per-instance spot the boss hops to and is moved onto when the stampede starts. RenderEditor
    /// shows it.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance - RatKing - Pied Pieper"),
     Description("")]
    public Vector3 PiedPiperPosition { get; set; } = Vector3.Zero;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Sound"), Description("")]
    public SoundID RatSwarmSound { get; set; } = new SoundID("");


    /// <summary>
    /// Countdown in StateRoaming until the next summon attempt, reloaded from RatSpawnFrequency.
    /// </summary>
    private float _ratSpawningTimer;

    /// <summary>
    /// _ratSpawned is set by the SpawnRat animation event. Only after that does StateSpawnRat count
    /// down _ratRecoveryTimer and leave the summon.
    /// </summary>
    private float _ratRecoveryTimer;
    private bool _ratSpawned;

    /// <summary>
    /// Countdown in GrabAnticRecovery, started from GrabRecoveryTime.
    /// </summary>
    private float _grabRecoveryTimer;

    /// <summary>
    /// _checkGrab is raised by the FinishedGrab animation event and read in the PostTick of the
    /// grab antic states. _hasGrabbedPlayer records that the grab landed, from OnAttackOutcome or
    /// ReplicateStartSpecialGrab.
    /// </summary>
    private bool _checkGrab;
    private bool _hasGrabbedPlayer;

    /// <summary>
    /// Completed swing animations in the current StateGrab.
    /// </summary>
    private int _swingCount;

    /// <summary>
    /// Guards the one-time creation of per-player owned rat pools in StateIntro. Players who join
    /// later get theirs from the JoinGame message.
    /// </summary>
    private bool _hasCreatedPlayerOwnedPools;

    /// <summary>
    /// Second player chosen as a throw target in GrabEnd, only when not connected to a network
    /// session. The ThrowPlayer event aims at this player if it is still inside the throw cone.
    /// </summary>
    private Player _playerToThrowTo;

    private EnemyAttackStats _grabAnticAttack;
    private EnemyAttackStats _grabSwingAroundAttack;



    private readonly string FluteNotesFXPath = "FX\\FluteNotes";

    /// <summary>
    /// Stampede rats currently alive. Tick removes inactive ones, and UpdatePiedPiperStampede picks
    /// a random entry as the place for an extra ordinary rat.
    /// </summary>
    private List<Rat> _piedPiperRats = new List<Rat>();

    private PiedPiperPattern _piedPiperPattern;

    /// <summary>
    /// Wave origin for the active pattern. The second position is used only by Blocks, for its
    /// lower band.
    /// </summary>
    private Vector3 _piedPiperSpawnPosition;
    private Vector3 _piedPiperSpawnPosition2;
    /// <summary>
    /// Depth range of the stampede. Top is the upper limit, and height is the span that Curve and
    /// Blocks multiply or halve.
    /// </summary>
    private float _piedPiperSpawnDepthTop;
    private float _piedPiperSpawnDepthHeight;

    /// <summary>
    /// Side the stampede enters from. Rats face the opposite way, so they run across the screen.
    /// </summary>
    private bool _piedPiperRatSpawnLeft;

    private Vector2 _piedPiperBandsPosition = Vector2.Zero;
    /// <summary>
    /// Depth distance the Bands origin climbs after each wave.
    /// </summary>
    private float _piedPiperBandsSteps = 20.0f;

    /// <summary>
    /// Blocks tuning: the offset keeps bands off the top and bottom edges, the time is how long one
    /// block of waves lasts, and the interval is the quiet gap between blocks. The flag chooses two
    /// edge bands or one middle band.
    /// </summary>
    private float _piedPiperBlocksOffset = 10.0f;
    private float _piedPiperBlocksTime = 0.5f;
    private float _piedPiperBlocksInterval = 0.5f;
    private bool _piedPiperBlocksDoubleSpawn = true;

    /// <summary>
    /// Ordinary (capped, replicated) rats the authority adds during a stampede, and the countdown
    /// to the next one.
    /// </summary>
    private int _piedPiperExtraRatCountToSpawn;
    private float _piedPiperExtraRatToSpawnTimer;


    /// <summary>
    /// Set when the hop-back position is saved. WritePacketInternal sends the position once and
    /// then clears the flag.
    /// </summary>
    private bool _replicatePiedPiperSavedPosition;
    private Vector3 _piedPiperSavedPosition;

    /// <summary>
    /// _replicateCanSpawnRat asks for a packet after a rat spawn so replicas learn the new
    /// CanSpawnRat. _replicatedCanSpawnRat is the value replicas received.
    /// </summary>
    private bool _replicateCanSpawnRat;
    private bool _replicatedCanSpawnRat;

    /// <summary>
    /// Stampede timers: the time until the next wave, the remaining stampede time on the authority,
    /// and the cooldown before another stampede, which Tick counts down.
    /// </summary>
    private float _piedPiperSpawnTimer;
    private float _piedPiperTimer;
    private float _piedPiperCooldownTimer;


    /// <summary>
    /// _piedPiperCurveTimer is the sine phase for the Curve depth. _piedPiperBlocksTimer is the
    /// time until Blocks toggles between double and single bands.
    /// </summary>
    private float _piedPiperCurveTimer;
    private float _piedPiperBlocksTimer;

    private FX _piedPiperFluteFX;



    /// <summary>
    /// The authority computes the answer live. Replicas return the last value read from a packet,
    /// because the rat count only holds on the authority.
    /// </summary>
    public bool CanSpawnRat
    {
        get
        {
            if (HasAuthority)
            {
                // Counts every Rat in the active scene whose LocallyControlled is false. Stampede
                // rats set it to true, so they are left out. Example: the cap gives 3 and 3 such
                // rats exist, so the result is false.
                int actorCount = Scene2d.Active.GetGameObjectsOfType<Rat>().Count(
                    x => (!((Rat)x).LocallyControlled));
                return (actorCount < MaxRatsSpawned.Get());
            }
            return _replicatedCanSpawnRat;
        }
    }

    /// <summary>
    /// Also asks for an update when a spawn has raised _replicateCanSpawnRat, so the changed
    /// CanSpawnRat reaches replicas promptly.
    /// </summary>
    public override bool ShouldUpdateNetwork
    {
        get
        {
            return (base.ShouldUpdateNetwork || _replicateCanSpawnRat);
        }
    }

    /// <summary>
    /// A grudge reaction is held back while any grab state runs, so it cannot cut into a grab or a
    /// swing.
    /// </summary>
    protected override bool IsGrudgeReactionAvailable
    {
        get
        {
            return (base.IsGrudgeReactionAvailable
                    && !_fsm.IsInState((byte)RatKingState.Grab)
                    && !_fsm.IsInState((byte)RatKingState.GrabAntic)
                    && !_fsm.IsInState((byte)RatKingState.GrabAnticRecovery)
                    && !_fsm.IsInState((byte)RatKingState.GrabAnticRemote)
                    && !_fsm.IsInState((byte)RatKingState.GrabEnd));
        }
    }


    public RatKing() { }



    /// <summary>
    /// Outside the editor, this fetches the attack stats used by the charge, grab and swing, and
    /// pre-creates pools: 100 stampede rats, 10 ordinary rats and 2 flute FX. Both rat pools are
    /// skipped when their template path is empty.
    /// </summary>
    public override void Init()
    {
        base.Init();

        SwingAnim.Source = Animator;
        SwingEndAnim.Source = Animator;

        if (!ContextManager.Singleton.EditorMode)
        {
            _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RatKingSpiningKick");

            _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RatKingSwingingCharge");
            _grabAnticAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RatKingGrab");

            _grabSwingAroundAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RatKingGrabSwingAroundAttack");

            if (!string.IsNullOrEmpty(RatPiedPiperTemplatePath))
            {
                GameObjectPoolManager.Singleton.AddPool(RatPiedPiperTemplatePath, 100, true);
            }

            if (!string.IsNullOrEmpty(RatTemplatePath))
            {
                GameObjectPoolManager.Singleton.AddPool(RatTemplatePath, 10, true);
            }

            GameObjectPoolManager.Singleton.AddPool(FluteNotesFXPath, 2, true);
        }
    }

    /// <summary>
    /// Removes the per-player owned rat pools made in StateIntro or on JoinGame.
    /// </summary>
    public override void Uninit()
    {
        base.Uninit();

        foreach (PlayerInfo pInfo in PlayerManager.Singleton.Players)
        {
            GameObjectPoolManager.Singleton.RemoveOwnedPool(pInfo, RatTemplatePath);
        }
    }

    /// <summary>
    /// Subscribes to the network messages that ProcessMessage handles: spawn and grab-spawn
    /// replication, throw replication, grab misses, stampede start and players joining.
    /// </summary>
    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();

        LinkMessage((int)GameNetworkMessageType.ActorSpawned);
        LinkMessage((int)GameNetworkMessageType.ActorSpawnedToGrab);
        LinkMessage((int)GameNetworkMessageType.CharacterThrown);
        LinkMessage((int)GameNetworkMessageType.GrabMiss);

        LinkMessage((int)GameNetworkMessageType.RatKingStartPiedPierStampede);

        LinkMessage((int)CalteRia.Messaging.MessageType.JoinGame);
    }

    /// <summary>
    /// Handlers must be added in the order of RatKingState, because each member's value is the
    /// index of its state.
    /// </summary>
    protected override void AddStates()
    {
        base.AddStates();

        _fsm.AddState(new FSM.State(StateGrabAntic));
        _fsm.AddState(new FSM.State(StateGrabAnticRemote));
        _fsm.AddState(new FSM.State(StateGrabAnticRecovery));
        _fsm.AddState(new FSM.State(StateGrab));
        _fsm.AddState(new FSM.State(StateGrabEnd));
        _fsm.AddState(new FSM.State(StateSpawnRat));
        _fsm.AddState(new FSM.State(StatePiedPiper));
        _fsm.AddState(new FSM.State(StatePiedPiperRecovery));
    }


    /// <summary>
    /// Clears the grab and replication flags. The zero cooldown makes a stampede possible right
    /// away.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        _checkGrab = false;
        _hasGrabbedPlayer = false;

        _replicatePiedPiperSavedPosition = false;

        _replicateCanSpawnRat = false;
        _replicatedCanSpawnRat = false;

        _piedPiperCooldownTimer = 0.0f;
    }

    /// <summary>
    /// Walks the list by index and steps back after each removal, so the element shifted into the
    /// freed slot is still checked. The cooldown keeps falling below zero, and readers only test
    /// whether it is still positive.
    /// </summary>
    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        for (int i = 0; i < _piedPiperRats.Count; ++i)
        {
            if (!(_piedPiperRats[i]).Active)
            {
                _piedPiperRats.RemoveAt(i);
                --i;
            }
        }

        _piedPiperCooldownTimer -= deltaTime;
    }

    /// <summary>
    /// Removes every Rat in the scene, stampede and summoned alike. It kills them or despawns them
    /// silently depending on kill, then lets the base clean up its own objects.
    /// </summary>
    protected override void CleanupSpawnedObjects(bool kill)
    {
        var ratList = Scene2d.Active.GetGameObjectsOfType<Rat>();
        foreach (GameObject2d ratGO in ratList)
        {
            Rat rat = (Rat)ratGO;

            if (kill)
            {
                rat.Kill();
            }
            else
            {
                rat.Despawn();
            }
        }

        base.CleanupSpawnedObjects(kill);
    }

    /// <summary>
    /// These states are refused when a network state change tries to enter them. Replicas reach
    /// them by running the same flow themselves: the GrabMiss message, the grab flag with swing
    /// counting, and the stampede message. Other states follow the base rule.
    /// </summary>
    public override bool CanNetworkChangeToState(byte newState)
    {
        switch ((RatKingState)newState)
        {
            case RatKingState.GrabAnticRecovery:
            case RatKingState.Grab:
            case RatKingState.GrabEnd:
            case RatKingState.PiedPiper:
                return false;
        }

        return base.CanNetworkChangeToState(newState);
    }

    /// <summary>
    /// Authority only. It hops into a stampede when several players hold a grudge and the cooldown
    /// has run out; otherwise it retargets and charges.
    /// </summary>
    protected override void StartGrudgeReaction()
    {
        Assert.Throw(HasAuthority, "Non-authoritative behavior change.");
        OnStartedGrudgeReaction();

        if (IsGrudgeAgainstMultiplePlayers
            && _piedPiperCooldownTimer <= 0.0f)
        {
            // The current position is stored and marked for replication, so every peer knows where
            // StatePiedPiperRecovery hops back to.
            _piedPiperSavedPosition = Position;
            _replicatePiedPiperSavedPosition = true;

            StartHop((byte)RatKingAction.PiedPiper, PiedPiperPosition);
        }
        else
        {
            UpdateTarget();
            StartAction((byte)BossHenchmanAction.Charge);
        }
    }

    /// <summary>
    /// During a grudge reaction the charge is always chosen. Otherwise the blast weight's share
    /// goes to the charge and the remaining share goes to a stampede hop.
    /// </summary>
    protected override void SelectSpecial()
    {
        if (_grudgeReactionActive)
        {
            _specialCurrent = (byte)BossHenchmanAction.Charge;
            return;
        }

        double rand = ParisMath.GetRandom();

        // Math.Max avoids division by zero when both weights are 0. Example: blast 1 and charge 3
        // give blastRat 0.25, so a roll of 0.1 picks the charge and a roll of 0.6 picks the
        // stampede, provided the cooldown is not still positive.
        int sum = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
        float blastRat = ((float)SpecialBlastRandomWeight)
                         / (float)Math.Max(sum, 1);

        if ((rand < blastRat)
            || _piedPiperCooldownTimer > 0.0f)
        {
            _specialCurrent = (byte)BossHenchmanAction.Charge;
        }
        else
        {
            // The same save-and-replicate step as in StartGrudgeReaction, before the hop to the
            // stampede position.
            _piedPiperSavedPosition = Position;
            _replicatePiedPiperSavedPosition = true;

            StartHop((byte)RatKingAction.PiedPiper,
                         ParisMath.ToVector2(PiedPiperPosition));
        }
    }

    /// <summary>
    /// No separate super special: the boss just goes back to roaming.
    /// </summary>
    protected override void StartSuperSpecial()
    {
        ChangePattern(BossHenchmanPattern.Roam);
        _fsm.ChangeState((byte)BossHenchmanState.Roaming);
    }

    /// <summary>
    /// Replicas ignore action starts, because the authority's choices arrive through messages and
    /// state replication. The current slot is released before any action.
    /// </summary>
    protected override void StartAction(byte action)
    {
        if (!HasAuthority)
        {
            return;
        }

        ReleaseCurrentSlot();

        switch ((RatKingAction)action)
        {
            case RatKingAction.SpawnRat:
                _fsm.ChangeState((byte)RatKingState.SpawnRat);
                break;

            case RatKingAction.PiedPiper:
                StartPiedPiperStampede();
                break;

            default:
                base.StartAction(action);
                break;
        }
    }


    /// <summary>
    /// During the grab windup and the charge, any extended damage is shrugged off unless it is the
    /// player sliding kick. Damage that is not a DamageInfoEx passes this check.
    /// </summary>
    protected override bool ShouldIgnoreAttack(DamageInfo dmg)
    {
        if (base.ShouldIgnoreAttack(dmg)) return true;

        DamageInfoEx dmgEx = dmg as DamageInfoEx;
        if (dmgEx != null)
        {
            if (_fsm.IsInState((byte)RatKingState.GrabAntic)
                || _fsm.IsInState((byte)BossHenchmanState.Charge))
            {
                if (dmgEx.GetAttackID()
                    != ((PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerSlidingKick")).ID)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Turns a grab hit into a held player, and makes each swing-around hit freeze both the boss
    /// and the held character.
    /// </summary>
    public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
    {
        // After the grab has landed, further outcomes from the grab attack are dropped entirely,
        // so a lingering hit box cannot start a second grab or reach the base handling.
        if (_hasGrabbedPlayer
            && CurrentAttack == _grabAnticAttack)
        {
            return;
        }

        base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

        if (attackResult != null
            && attackResult.Victim != null)
        {
            // A grab starts only on the current target, only when that player is authoritative on
            // this peer and can be taken for the big grab. The player's StartRatKingGrab is then
            // given the swing count.
            if (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit
                && CurrentAttack == _grabAnticAttack)
            {
                Player playerHit = attackResult.Victim as Player;

                if (playerHit != null
                    && playerHit == Target
                    && playerHit.HasAuthority
                    && playerHit.CanCurrentlyBeGrabbedForBigGrab)
                {
                    _hasGrabbedPlayer = true;
                    _grabTarget = playerHit;
                    playerHit.StartRatKingGrab(this, _grabAnticAttack, SwingMaxCount);
                }
            }

            // Both hits and blocks of the swing-around attack freeze the boss and the held
            // character for the hit's freeze duration.
            if ((attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit)
                || (attackResult.Result == (int)AttackResultTypeEx.Blocked))
            {
                if (CurrentAttack == _grabSwingAroundAttack)
                {
                    StartFreeze(attackResult.DamageInfo.FreezeDuration);
                    _grabTarget?.StartFreeze(attackResult.DamageInfo.FreezeDuration);

                    // The held character also takes the attack's damage directly, but only while
                    // this actor's HP is greater than that Damage value.
                    if (HP > _grabSwingAroundAttack.Damage)
                    {
                        _grabTarget?.HurtDirect((int)_grabSwingAroundAttack.Damage);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Debug view: during the charge or grab windup it draws the grab cone in red and a dot on the
    /// target; during GrabEnd it draws the throw cone in blue.
    /// </summary>
    public override void RenderDebug()
    {
        base.RenderDebug();

        if (_fsm.IsInState((byte)BossHenchmanState.Charge)
            || _fsm.IsInState((byte)RatKingState.GrabAntic))
        {
            // Grab range
            Vector2 grabCenter = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;
            // The facing unit vector is turned by plus and minus half the angle and scaled by the
            // range to get the cone's two far corners. With GrabAngle 40 the turns are +20 and -20
            // degrees.
            Vector2 range = grabCenter;
            range = ParisMath.GetRotated(range,
                ParisMath.DegreeToRadian(GrabAngle / 2.0f));
            Vector3 GrabPoint1 = new Vector3(ParisMath.To2D(Position)
                + (range * GrabRange), Position.Z);

            range = grabCenter;
            range = ParisMath.GetRotated(range,
                ParisMath.DegreeToRadian((-GrabAngle) / 2.0f));
            Vector3 GrabPoint2 = new Vector3(ParisMath.To2D(Position)
                + (range * GrabRange), Position.Z);

            Renderer.Singleton.DrawTriangle(ParisMath.To2D(Position),
                ParisMath.To2D(GrabPoint1), ParisMath.To2D(GrabPoint2),
                Color.Red, 0.0f);

            // A second triangle, from the point straight ahead at full range to the same corners,
            // closes the cone's far edge into a kite.
            Renderer.Singleton.DrawTriangle(
                ParisMath.To2D(Position) + grabCenter * GrabRange,
                ParisMath.To2D(GrabPoint1), ParisMath.To2D(GrabPoint2),
                Color.Red, 0.0f);

            Renderer.Singleton.DrawDot(Target.Position2D, Color.Red, 0.0f);
        }

        // Uses the same corner construction with ThrowRange and ThrowAngle.
        if (_fsm.IsInState((byte)RatKingState.GrabEnd))
        {
            Vector2 throwCenter = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;

            Vector2 range = throwCenter;
            range = ParisMath.GetRotated(range,
                ParisMath.DegreeToRadian(ThrowAngle / 2.0f));
            Vector3 ThrowPoint1 = new Vector3(ParisMath.To2D(Position)
                + range * ThrowRange, Position.Z);

            range = throwCenter;
            range = ParisMath.GetRotated(range,
                ParisMath.DegreeToRadian((-ThrowAngle) / 2.0f));
            Vector3 ThrowPoint2 = new Vector3(ParisMath.To2D(Position)
                + range * ThrowRange, Position.Z);

            Renderer.Singleton.DrawTriangle(ParisMath.To2D(Position),
                ParisMath.To2D(ThrowPoint1), ParisMath.To2D(ThrowPoint2),
                Color.Blue, 0.0f);
        }

    }

    /// <summary>
    /// When the hop toward the stampede position lands, only the authority starts the stampede.
    /// Replicas start it from the broadcast message.
    /// </summary>
    protected override void OnHopEnd()
    {
        base.OnHopEnd();

        switch (_hopNextAction)
        {
            case (byte)RatKingAction.PiedPiper:
                if (HasAuthority)
                {
                    StartPiedPiperStampede();
                }
                break;
        }
    }

    /// <summary>
    /// Editor aid: when the boss is selected, a cyan dot marks PiedPiperPosition, and a line leads
    /// to a black dot at that point's heightmap height. The height is used only when the tile lies
    /// inside the heightmap.
    /// </summary>
    public override void RenderEditor()
    {
        base.RenderEditor();

        if (Selected)
        {
            Vector3 target = PiedPiperPosition;
            HeightmapInfo[][] heightmap = Scene2d.Active.Playfield.Heightmap;
            Vector2 tilepos = Scene2d.Active.Playfield.CollisionLayer
                .ConvertCoordToTile(ParisMath.ToVector2(PiedPiperPosition),Vector2.Zero);
            if (heightmap != null && tilepos.X >= 0 && tilepos.Y >= 0 && tilepos.Y < heightmap.Length && tilepos.X < heightmap[0].Length)
            {
                HeightmapInfo info = heightmap[(int)tilepos.Y][(int)tilepos.X];
                target = new Vector3(PiedPiperPosition.X, PiedPiperPosition.Y, info.Height);
            }

            Renderer.Singleton.DrawLine(
                ParisMath.To2D(PiedPiperPosition),
                ParisMath.To2D(target),
                1, Color.Black, 0.0f);

            Renderer.Singleton.DrawDot(
                ParisMath.To2D(target),
                2, Color.Black, 0.0f);

            Renderer.Singleton.DrawDot(
                ParisMath.To2D(PiedPiperPosition),
                2, Color.Cyan, 0.0f);
        }
    }


    /// <summary>
    /// Animation events complete the grab, summon and grab-check steps at the exact frame the
    /// animations mark.
    /// </summary>
    public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
    {
        base.AnimationMessageReceived(animator, messageName);

        if (messageName == "ThrowPlayer")
        {
            Assert.Throw(_grabTarget != null, "No grab target for ThrowTarget.");
            // The throw runs only on the peer where the held character is authoritative. Other
            // peers get it through the CharacterThrown message.
            if (_grabTarget != null
                && _grabTarget.HasAuthority)
            {
                Vector2 direction = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;

                // By default the throw goes straight ahead. It is aimed at _playerToThrowTo only
                // if that player lies inside the throw cone, in which case the direction becomes
                // the normalised vector toward them.
                if (_playerToThrowTo != null)
                {
                    Vector2 camCenter = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;
                    bool isPlayerInCone = IsPositionInCone(_playerToThrowTo.Position2D,
                        camCenter, ThrowRange, ThrowAngle);

                    if (isPlayerInCone)
                    {
                        direction = _playerToThrowTo.Position2D - Position2D;
                        direction = ParisMath.NormalizedOrZero(direction);
                    }
                }

                ThrowTarget(direction);
            }
        }
        else if (messageName == "SpawnRat")
        {
            if (HasAuthority)
            {
                // Only the anchor's X offset matters here: delta's Y component is 0, and the Z
                // that delta shifts is replaced by the ground height straight after. The rat
                // therefore keeps the boss's depth at the anchor's X, standing on the floor.
                Vector2 anchorPosition = Position2D;
                Animator.TryGetAnchorPointByName("SpawnRatPoint", out anchorPosition);

                Vector3 delta = new Vector3(
                    (anchorPosition.X - Position.X), 0.0f,
                    -(anchorPosition.Y - Position.Y));
                Vector3 spawnPos = Position + delta;

                spawnPos = ParisMath.WithZ(spawnPos,
                    Scene2d.Active.Playfield.GetHeightAtPos(
                        ParisMath.ToVector2(spawnPos), true).Height);

                SpawnRat(spawnPos, HorizontalFlipped, true);

                // Marks the summon as done so StateSpawnRat starts its recovery countdown, and
                // asks for a packet so replicas learn the new CanSpawnRat.
                _ratSpawned = true;
                _ratRecoveryTimer = RatSpawnRecoveryTime;
                _replicateCanSpawnRat = CanReplicate;
            }
        }
        else if (messageName == "FinishedGrab")
        {
            // Read in the PostTick of GrabAntic or GrabAnticRemote to decide between hit, miss and
            // waiting.
            _checkGrab = true;
        }
    }

    /// <summary>
    /// Releases the held character along direction, starting from the ThrowPoint anchor. The
    /// RatKingThrow attack supplies the damage and the impulses.
    /// </summary>
    private void ThrowTarget(Vector2 direction)
    {
        // Cleared first, so even an early return leaves the boss no longer holding anyone.
        _hasGrabbedPlayer = false;

        Assert.Throw(_grabTarget != null, "No grab target for ThrowTarget.");
        if (_grabTarget == null)
        {
            return;
        }

        // As with the rat spawn, the anchor's screen offset maps X to X and screen Y to negative
        // height, with depth unchanged.
        Vector2 ThrowStart = _grabTarget.Position2D;
        Animator.TryGetAnchorPointByName("ThrowPoint", out ThrowStart);
        Vector3 delta = new Vector3(
            (ThrowStart.X - Position.X), 0.0f,
            -(ThrowStart.Y - Position.Y));

        string jsonID = "RatKingThrow";
        AttackStats attackStats = AttackList
            .Singleton.GetAttack(jsonID);
        DamageInfoEx damageInfo = new DamageInfoEx(this);
        damageInfo.Setup(attackStats);

        // The horizontal impulse is split between X and depth by the throw direction. Facing is
        // passed as a separate sign, so X uses the absolute value. Example: direction (0.6, 0.8)
        // and speed 10 give 6 along X and 8 in depth.
        Impulse throwSpeedX = new Impulse(attackStats.KnockdownHorizontalImpulse.Speed,
            attackStats.KnockdownHorizontalImpulse.Deceleration);
        Impulse throwSpeedZ = new Impulse(attackStats.KnockdownVerticalImpulse.Speed,
            attackStats.KnockdownVerticalImpulse.Deceleration);
        Impulse throwSpeedY = new Impulse(0, 0);

        throwSpeedY.Speed = throwSpeedX.Speed * direction.Y;
        throwSpeedY.Deceleration = throwSpeedX.Deceleration * direction.Y;
        throwSpeedX.Speed *= Math.Abs(direction.X);
        throwSpeedX.Deceleration *= Math.Abs(direction.X);

        // The vertical impulse is passed unchanged, with a scale of one. The Player-specific grab
        // end runs afterwards with the same damage info.
        _grabTarget.StartThrown(this, Position + delta,
            HorizontalFlipped ? -1 : 1, throwSpeedX, throwSpeedZ,
            Vector2.One, throwSpeedY, damageInfo);

        Player player = _grabTarget as Player;
        if (player != null)
        {
            player.EndRatKingGrab(damageInfo);
        }

        // Sent only from the peer that moved the character, so other peers replay the throw from
        // the same start point and attack.
        if (NetworkManagerBase.Singleton.IsConnected && _grabTarget.HasAuthority)
        {
            SendMessage(this, (int)GameNetworkMessageType.CharacterThrown,
                           new CharacterThrownExtraInfo(_grabTarget,
                               direction,
                               Position + delta,
                               attackStats));
        }
    }

    /// <summary>
    /// Applies messages sent by the authority (spawns, throws, grab misses, stampede start) and
    /// keeps the per-player rat pools in step with players joining and leaving.
    /// </summary>
    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        switch (messageType)
        {
            case (int)GameNetworkMessageType.ActorSpawned:
                {
                    // Only a replica, whose remote end holds authority, copies the spawn. It
                    // passes the authority's ID and replicate false, so the rat is not sent back.
                    // The direction was sent as UnitX times HorizontalValue, so negative X means
                    // flipped.
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        ActorSpawnedExtraInfo ep = (ActorSpawnedExtraInfo)param;
                        SpawnRat(ep.Position, ep.Direction.X < 0,
                                    false, ep.ID);
                    }
                    break;
                }

            case (int)GameNetworkMessageType.ActorSpawnedToGrab:
                {
                    // Rebuilds a grab rat on the other peers: it is taken from the grabbed
                    // player's owned pool with the same ID and replays the bite immediately. The
                    // local player's own peer is skipped.
                    OwnedActorSpawnedExtraInfo ep = (OwnedActorSpawnedExtraInfo)param;

                    PlayerInfo pInfo = PlayerManager.Singleton.GetPlayerByID(ep.PlayerID);
                    Assert.Throw(pInfo != null, "Could not find player info with ID={0} in ActorSpawnedToGrab.", ep.PlayerID);

                    if (pInfo != null && !pInfo.IsLocalPlayer)
                    {
                        Rat rat =
                            GameObjectPoolManager.Singleton.SpawnOwnedObject(pInfo, RatTemplatePath, ep.Position, ep.ID) as Rat;
                        if (rat != null)
                        {
                            rat.Owner = this;

                            Player player = (Player)Scene.GetPlayer(pInfo);
                            Assert.Throw(player != null, "Could not find player with ID={0} in scene in ActorSpawnedToGrab.", pInfo.PlayerID);

                            player?.ReplicateSmallBiteImmediateFromSpawn(rat);

                            _replicateCanSpawnRat = CanReplicate;
                        }
                    }
                    break;
                }

            case (int)GameNetworkMessageType.CharacterThrown:
                {
                    // The message's GameObject is the character thrown by ThrowTarget. The throw
                    // is replayed only when that character's authority is remote.
                    CharacterThrownExtraInfo ep = (CharacterThrownExtraInfo)param;
                    Character attacker = (Character)ep.GameObject;
                    Assert.Throw(attacker != null, "No character to throw.");

                    if (attacker?.RemoteRole == NetworkRole.Authority)
                    {
                        // The boss is turned to match the throw side. The thrown character gets
                        // fresh RatKingThrow damage with its own vulnerability box depth, the sent
                        // attack's impulses and an empty depth impulse.
                        HorizontalFlipped = (ep.ThrowDir.X < 0.0f);

                        if (ep.Attack != null)
                        {
                            var contextThrow = AttackList.Singleton.GetAttack("RatKingThrow");
                            var damageInfo = contextThrow.GenerateDamageInfo(attacker);
                            damageInfo.Depth = attacker.Get3DVulnerabilityBoxDepth(0);

                            attacker.StartThrown(this, ep.ThrowStart,
                                ep.ThrowDir.X, ep.Attack.KnockdownHorizontalImpulse,
                                ep.Attack.KnockdownVerticalImpulse, Vector2.One,
                                new Impulse(), damageInfo);
                        }
                    }
                    break;
                }

            // Every peer enters the miss recovery. Only the authority also resets the pattern to
            // roaming.
            case (int)GameNetworkMessageType.GrabMiss:
                {
                    if (HasAuthority)
                    {
                        ChangePattern(BossHenchmanPattern.Roam);
                    }
                    _fsm.ChangeState((byte)RatKingState.GrabAnticRecovery);
                    break;
                }

            // Replicas start the same side and pattern as the authority. Each peer then spawns its
            // own stampede rats locally.
            case (int)GameNetworkMessageType.RatKingStartPiedPierStampede:
                {
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        RatKingStartPiedPierStampedeExtraInfo spi = (RatKingStartPiedPierStampedeExtraInfo)param;
                        StartPiedPiperStampede(spi.SpawnLeft, (PiedPiperPattern)spi.Pattern);
                    }
                    break;
                }

            // The pool seed is a deterministic hash of the player ID, so every peer builds the new
            // player's owned pool the same way.
            case (int)CalteRia.Messaging.MessageType.JoinGame:
                {
                    JoinLeaveGameExtraInfo jlgei = (JoinLeaveGameExtraInfo)param;
                    GameObjectPoolManager.Singleton.AddOwnedPool(jlgei.PlayerInfo, RatTemplatePath, 10, ParisMath.GetDeterministicHashCode(jlgei.PlayerInfo.PlayerID.ToString()));
                    break;
                }
            // Drops the leaving player's pool and forgets them as a throw target, so GrabEnd
            // cannot aim at a player who is gone.
            case (int)CalteRia.Messaging.MessageType.LeaveGame:
                {
                    JoinLeaveGameExtraInfo jlgei = (JoinLeaveGameExtraInfo)param;
                    GameObjectPoolManager.Singleton.RemoveOwnedPool(jlgei.PlayerInfo, RatTemplatePath);
                    if (_playerToThrowTo == Scene.GetPlayer(jlgei.PlayerInfo))
                    {
                        _playerToThrowTo = null;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Spawns one ordinary rat owned by this boss. forceGuid lets replicas give it the authority's
    /// ID. The authority broadcasts the spawn only when replicate is true. Returns null when the
    /// template path is empty.
    /// </summary>
    private Rat SpawnRat(Vector3 pos,
                        bool horizontalFlipped, bool replicate,
                        Guid? forceGuid = null)
    {
        if (!string.IsNullOrEmpty(RatTemplatePath))
        {
            // Stops the boss's own displacement before the rat appears.
            BodyComponent.Displacement.ResetSpeed();

            GameObject2d go
                = GameObjectPoolManager.Singleton.SpawnObject(RatTemplatePath, pos);
            Rat rat = go as Rat;

            rat.Owner = this;

            if (forceGuid is { } guid)
            {
                GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(RatTemplatePath, rat, guid);
            }

            rat.HorizontalFlipped = horizontalFlipped;

            if (HasAuthority && replicate)
            {
                SendMessage(this, (int)GameNetworkMessageType.ActorSpawned,
                    new ActorSpawnedExtraInfo(
                        rat.Id, rat.Position, Vector3.UnitX * rat.HorizontalValue, 0));
            }

            return rat;
        }
        return null;
    }

    /// <summary>
    /// Called with a player authoritative on this peer. It takes a rat from that player's owned
    /// pool at the player's position, makes it bite the player at once, and tells other peers to do
    /// the same.
    /// </summary>
    public void SpawnRatToGrab(Player player)
    {
        Assert.Throw(player?.HasAuthority ?? false, "SpawnRatToGrab needs a player that has authority.");

        if (player != null
            && player.HasAuthority
            && player.PInfo != null)
        {
            GameObject2d go
                = GameObjectPoolManager.Singleton.SpawnOwnedObject(player.PInfo, RatTemplatePath, player.Position, Guid.Empty);
            Rat rat = go as Rat;

            if (rat == null)
            {
                return;
            }

            rat.Owner = this;

            rat.BiteGrabPlayer(player);

            SendMessage(this, (int)GameNetworkMessageType.ActorSpawnedToGrab,
                new OwnedActorSpawnedExtraInfo(player.PInfo.PlayerID, rat.Id, player.Position, Vector3.UnitX * HorizontalValue)
            );

            _replicateCanSpawnRat = CanReplicate;
        }
    }

    /// <summary>
    /// Authority entry point: picks a side with a coin flip and a pattern by modulo Count, then
    /// shares the general path with replicas.
    /// </summary>
    private void StartPiedPiperStampede()
    {
        Assert.Throw(HasAuthority, "Non-authoritative parameterless StartPiedPiperStampede.");
        StartPiedPiperStampede(ParisMath.GetRandom() > .5, (PiedPiperPattern)(ParisMath.GetRandomInt() % (int)PiedPiperPattern.Count));
    }

    /// <summary>
    /// Runs on the authority and on replicas. Only the authority broadcasts, rolls the extra rats
    /// and sets the duration, so only the authority's timer ends the stampede.
    /// </summary>
    private void StartPiedPiperStampede(bool spawnLeft, PiedPiperPattern pattern)
    {
        _piedPiperRatSpawnLeft = spawnLeft;
        _piedPiperPattern = pattern;

        if (HasAuthority)
        {
            SendMessage(this, (int)GameNetworkMessageType.RatKingStartPiedPierStampede,
                           new RatKingStartPiedPierStampedeExtraInfo(_piedPiperRatSpawnLeft, (byte)_piedPiperPattern));

            // One to three extra ordinary rats. The first appears after a random delay between
            // D/n/2 and D/n: with D 5 and n 2, between 1.25 and 2.5 seconds.
            _piedPiperExtraRatCountToSpawn = ParisMath.GetRandomInt() % 3 + 1;
            _piedPiperExtraRatToSpawnTimer = ParisMath.GetRandom(PiedPiperDuration / _piedPiperExtraRatCountToSpawn / 2.0f, PiedPiperDuration / _piedPiperExtraRatCountToSpawn);

            _piedPiperTimer = PiedPiperDuration;
            // Bands gets extra time for three pauses between bands. With the defaults that is (0.7
            // − 0.2) × 3 = 1.5 seconds, for 6.5 in total.
            if (_piedPiperPattern == PiedPiperPattern.Bands)
            {
                _piedPiperTimer += (PiedPiperTimeBetweenBands - PiedPiperSpawnFrequency) * 3;
            }
        }

        // The first wave is delayed by one spawn interval. Both origins are zeroed before the
        // pattern setup fills in the parts it uses.
        _piedPiperSpawnTimer = PiedPiperSpawnFrequency;
        _piedPiperSpawnPosition = Vector3.Zero;
        _piedPiperSpawnPosition2 = Vector3.Zero;

        switch (_piedPiperPattern)
        {
            case PiedPiperPattern.Curve:
                StartPiedPiperStampedeCurve();
                break;
            case PiedPiperPattern.Bands:
                StartPiedPiperStampedeBands();
                break;
            case PiedPiperPattern.Blocks:
                StartPiedPiperStampedeBlocks();
                break;
        }

        // The state is entered last, after side, pattern and origins are set, because the
        // PiedPiper state's Tick runs the update from them.
        _fsm.ChangeState((byte)RatKingState.PiedPiper);
    }

    /// <summary>
    /// Curve sets up an origin 50 units past the screen edge on the entry side, a depth range
    /// between the attack positions on that side, and a random starting phase.
    /// </summary>
    private void StartPiedPiperStampedeCurve()
    {
        GameCamera2d cam = Scene2d.Active.CurrentCamera;
        Rectangle camZone = cam.GetScreenZone();
        _piedPiperSpawnPosition.X = _piedPiperRatSpawnLeft ? cam.CenterPos.X - camZone.Width / 2 - 50 : cam.CenterPos.X + camZone.Width / 2 + 50;
        _piedPiperSpawnDepthTop = _piedPiperRatSpawnLeft ? AttackPositionTopLeft.Y : AttackPositionTopRight.Y;
        _piedPiperSpawnDepthTop += STAMPEDE_TOP_OFFSET;

        _piedPiperSpawnDepthHeight = _piedPiperRatSpawnLeft
                                   ? AttackPositionBottomLeft.Y - AttackPositionTopLeft.Y
                                   : AttackPositionBottomRight.Y - AttackPositionTopRight.Y;
        _piedPiperSpawnDepthHeight -= STAMPEDE_TOP_OFFSET;

        // Phase in [0, π/2) times a random value, so different stampedes start the sweep at
        // different depths.
        _piedPiperCurveTimer = (float)(ParisMath.GetRandom() * Math.PI / 2);
    }

    /// <summary>
    /// Bands starts at the bottom attack depth on the entry side and climbs toward the top depth.
    /// </summary>
    private void StartPiedPiperStampedeBands()
    {
        GameCamera2d cam = Scene2d.Active.CurrentCamera;
        Rectangle camZone = cam.GetScreenZone();
        _piedPiperSpawnPosition.X = _piedPiperRatSpawnLeft
                                  ? cam.CenterPos.X - camZone.Width / 2 - 50
                                  : cam.CenterPos.X + camZone.Width / 2 + 50;

        _piedPiperSpawnPosition.Y = _piedPiperRatSpawnLeft ? AttackPositionBottomLeft.Y : AttackPositionBottomRight.Y;
        _piedPiperSpawnDepthTop = _piedPiperRatSpawnLeft ? AttackPositionTopLeft.Y : AttackPositionTopRight.Y;
    }

    /// <summary>
    /// Blocks uses two origins at the same X: one 10 units below the top edge and one 10 units
    /// above the bottom edge. It starts in double-band mode.
    /// </summary>
    private void StartPiedPiperStampedeBlocks()
    {
        GameCamera2d cam = Scene2d.Active.CurrentCamera;
        Rectangle camZone = cam.GetScreenZone();

        _piedPiperSpawnPosition.X = _piedPiperSpawnPosition2.X = _piedPiperRatSpawnLeft
                                                               ? cam.CenterPos.X - camZone.Width / 2 - 50
                                                               : cam.CenterPos.X + camZone.Width / 2 + 50;

        _piedPiperSpawnDepthTop = _piedPiperRatSpawnLeft ? AttackPositionTopLeft.Y : AttackPositionTopRight.Y;
        _piedPiperSpawnDepthHeight = _piedPiperRatSpawnLeft
                                   ? AttackPositionBottomLeft.Y - AttackPositionTopLeft.Y
                                   : AttackPositionBottomRight.Y - AttackPositionTopRight.Y;

        _piedPiperSpawnPosition.Y = _piedPiperSpawnDepthTop + _piedPiperBlocksOffset;
        _piedPiperSpawnPosition2.Y = _piedPiperRatSpawnLeft
                                   ? AttackPositionBottomLeft.Y - _piedPiperBlocksOffset
                                   : AttackPositionBottomRight.Y - _piedPiperBlocksOffset;
        _piedPiperBlocksTimer = _piedPiperBlocksTime;
        _piedPiperBlocksDoubleSpawn = true;
    }


    /// <summary>
    /// On the authority, this adds the extra ordinary rats and ends the stampede when its timer
    /// runs out. On every peer it then runs the active pattern.
    /// </summary>
    private void UpdatePiedPiperStampede(float deltaTime)
    {
        if (HasAuthority)
        {
            _piedPiperExtraRatToSpawnTimer -= deltaTime;
            // An extra rat needs its delay passed, some left to add, at least one live stampede
            // rat to borrow a spot from, and room under the cap.
            if (_piedPiperExtraRatToSpawnTimer < 0 && _piedPiperExtraRatCountToSpawn > 0 && _piedPiperRats.Count > 0 && CanSpawnRat)
            {
                Vector3 ratPos = _piedPiperRats[(ParisMath.GetRandomInt()) % _piedPiperRats.Count].Position;
                ratPos = ParisMath.WithZ(ratPos, Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(ratPos), true).Height);

                // The spot is used only if it lies inside the camera bounds shrunk by 16 and 8.
                // Otherwise the timer stays expired and the next tick tries another rat.
                if (ParisMath.InflateExt(Scene.CurrentCamera.GetCollisionBounds(), -16, -8).Contains(ParisMath.To2D(ratPos)))
                {
                    var rat = SpawnRat(ratPos, _piedPiperRatSpawnLeft, true);
                    rat.RepositionOutsideWalls(null);
                    // The next delay is based on the stampede time still left, split over the rats
                    // still to come.
                    _piedPiperExtraRatToSpawnTimer = ParisMath.GetRandom(_piedPiperTimer / _piedPiperExtraRatCountToSpawn / 2.0f, _piedPiperTimer / _piedPiperExtraRatCountToSpawn);
                    _piedPiperExtraRatCountToSpawn--;
                }
            }

            // Returning after the state change skips the pattern update for a state that has just
            // been left.
            _piedPiperTimer -= deltaTime;
            if (_piedPiperTimer <= 0.0f)
            {
                _fsm.ChangeState((byte)RatKingState.PiedPiperRecovery);
                return;
            }
        }

        switch (_piedPiperPattern)
        {
            case PiedPiperPattern.Curve:
                UpdatePiedPiperStampedeCurve(deltaTime);
                break;
            case PiedPiperPattern.Bands:
                UpdatePiedPiperStampedeBands(deltaTime);
                break;
            case PiedPiperPattern.Blocks:
                UpdatePiedPiperStampedeBlocks(deltaTime);
                break;
        }
    }

    /// <summary>
    /// Curve waves follow a sine in depth, sweeping between top and bottom.
    /// </summary>
    private void UpdatePiedPiperStampedeCurve(float deltaTime)
    {
        // The phase grows 2 radians per second, so one full top-to-bottom-and-back sweep takes π
        // seconds.
        _piedPiperCurveTimer += deltaTime * 2;

        _piedPiperSpawnTimer -= deltaTime;
        if (_piedPiperSpawnTimer < 0.0f)
        {

            // Maps the sine into 0 to 1: a phase of π/2 gives 1 (bottom edge) and 3π/2 gives 0
            // (top edge).
            float depthRatio = ((float)Math.Sin(_piedPiperCurveTimer) + 1) / 2;

            _piedPiperSpawnPosition.Y = _piedPiperSpawnDepthTop + depthRatio * _piedPiperSpawnDepthHeight;
            _piedPiperSpawnPosition.Z = Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(_piedPiperSpawnPosition), true).Height;
            SpawnPiedPiperRatsAtPos(_piedPiperSpawnPosition, PiedPiperRatCountPerWave, !_piedPiperRatSpawnLeft);

            _piedPiperSpawnTimer = PiedPiperSpawnFrequency;
        }
    }

    /// <summary>
    /// Bands fires waves that climb from the bottom in fixed steps, then pauses and starts over at
    /// the bottom.
    /// </summary>
    private void UpdatePiedPiperStampedeBands(float deltaTime)
    {
        _piedPiperSpawnTimer -= deltaTime;
        if (_piedPiperSpawnTimer < 0.0f)
        {
            _piedPiperSpawnPosition.Z = Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(_piedPiperSpawnPosition), true).Height;
            SpawnPiedPiperRatsAtPos(_piedPiperSpawnPosition, PiedPiperRatCountPerWave, !_piedPiperRatSpawnLeft);

            _piedPiperSpawnPosition.Y -= _piedPiperBandsSteps;
            _piedPiperSpawnTimer = PiedPiperSpawnFrequency;

            // Example: bottom 300 and top 200 give waves at 300, 280 … 200. The next step is 180,
            // below the top, so the origin returns to 300 after a PiedPiperTimeBetweenBands pause.
            if (_piedPiperSpawnPosition.Y < _piedPiperSpawnDepthTop)
            {
                _piedPiperSpawnPosition.Y = _piedPiperRatSpawnLeft ? AttackPositionBottomLeft.Y : AttackPositionBottomRight.Y;
                _piedPiperSpawnTimer = PiedPiperTimeBetweenBands;
            }
        }
    }

    /// <summary>
    /// Blocks alternates between two edge bands (top and bottom) and one band at mid-depth, with a
    /// quiet gap between them.
    /// </summary>
    private void UpdatePiedPiperStampedeBlocks(float deltaTime)
    {
        _piedPiperSpawnTimer -= deltaTime;
        if (_piedPiperSpawnTimer < 0.0f)
        {
            _piedPiperSpawnPosition.Z = Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(_piedPiperSpawnPosition), true).Height;
            if (_piedPiperBlocksDoubleSpawn)
            {
                _piedPiperSpawnPosition2.Z = Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(_piedPiperSpawnPosition2), true).Height;
            }

            SpawnPiedPiperRatsAtPos(_piedPiperSpawnPosition, PiedPiperRatCountPerWave, !_piedPiperRatSpawnLeft);
            if (_piedPiperBlocksDoubleSpawn)
            {
                SpawnPiedPiperRatsAtPos(_piedPiperSpawnPosition2, PiedPiperRatCountPerWave, !_piedPiperRatSpawnLeft);
            }

            _piedPiperSpawnTimer = PiedPiperSpawnFrequency;
        }

        _piedPiperBlocksTimer -= deltaTime;
        // On each toggle, the first origin moves to the top edge for double mode or to mid-depth
        // for single mode. The spawn timer is set to the gap, and the block timer to gap plus
        // block time, so about 0.5 seconds of silence precedes 0.5 seconds of waves.
        if (_piedPiperBlocksTimer < 0.0f)
        {
            _piedPiperBlocksDoubleSpawn = !_piedPiperBlocksDoubleSpawn;
            if (_piedPiperBlocksDoubleSpawn)
            {
                _piedPiperSpawnPosition.Y = _piedPiperSpawnDepthTop + _piedPiperBlocksOffset;
            }
            else
            {
                _piedPiperSpawnPosition.Y = _piedPiperSpawnDepthTop + _piedPiperSpawnDepthHeight / 2;
            }

            _piedPiperSpawnTimer = _piedPiperBlocksInterval;
            _piedPiperBlocksTimer = _piedPiperBlocksInterval + _piedPiperBlocksTime;
        }
    }

    /// <summary>
    /// Spawns one wave of local-only rats at position, facing horizontalFlipped, and records them
    /// in _piedPiperRats.
    /// </summary>
    private void SpawnPiedPiperRatsAtPos(Vector3 position, int count, bool horizontalFlipped)
    {
        for (int i = 0; i < count; ++i)
        {
            GameObject2d go
                = GameObjectPoolManager.Singleton.SpawnObject(RatPiedPiperTemplatePath, position);
            Rat rat = go as Rat;

            rat.Owner = this;

            rat.HorizontalFlipped = horizontalFlipped;
            rat.SetupRatInStampede();

            // Spreads rats around the wave centre: with count 4 the depth offsets are −20, −10, 0
            // and 10. A random jitter of ±5 in X and depth is added on top.
            rat.Position += new Vector3(0.0f, (i - count / 2.0f) * 10.0f, 0.0f);
            rat.Position += new Vector3((float)ParisMath.GetRandom() * 10.0f - 5.0f, (float)ParisMath.GetRandom() * 10.0f - 5.0f, 0.0f);

            // A random start frame and a scale between 0.95 and 1.05 keep the swarm from moving in
            // lockstep.
            rat.Animator.CurrentFrameID = ParisMath.GetRandomInt() % rat.Animator.CurrentAnimation.Frames.Count;
            rat.Scale = 1.0f + ((float)ParisMath.GetRandom() - 0.5f) * 0.1f;

            // Keeps these rats out of the CanSpawnRat count. They are never replicated; each peer
            // spawns its own from the shared side and pattern.
            rat.LocallyControlled = true;

            _piedPiperRats.Add(rat);
        }
    }

    /// <summary>
    /// Starts the cooldown that SelectSpecial and StartGrudgeReaction check.
    /// </summary>
    private void StopPiedPiperStampede()
    {
        _piedPiperCooldownTimer = PiedPiperMinTimeBetween;
    }

    /// <summary>
    /// The replica side of a grab that landed elsewhere. It records the victim and resumes a boss
    /// that GrabAntic's PostTick may have paused while waiting for the outcome.
    /// </summary>
    public void ReplicateStartSpecialGrab(Character.GrabType type, Character victim)
    {
        Assert.Throw(type == Character.GrabType.RatKingSwingingCharge, "Unsupported grab type.");

        if (type == Character.GrabType.RatKingSwingingCharge)
        {
            _grabTarget = victim;
            _hasGrabbedPlayer = true;
            Paused = false;
        }
    }

    /// <summary>
    /// Acts when the victim is authoritative here, is not a player, or is a player leaving the
    /// game. A running grab, or the wait for one, then ends in roaming unless the boss is knocked
    /// out.
    /// </summary>
    public void OnSpecialGrabVictimInterrupt(Character victim)
    {
        Player player = victim as Player;

        if (victim != null
            && (victim.HasAuthority
                || player == null
                || player.IsLeavingGame)
           )
        {
            if ((_fsm.IsInState((byte)RatKingState.Grab)
                 || _fsm.IsInState((byte)RatKingState.GrabAnticRemote))
                && !IsKO)
            {
                _fsm.ChangeState((byte)BossHenchmanState.Roaming);
            }
        }
    }

    /// <summary>
    /// The field order must match ReadPacketInternal: optional saved position, CanSpawnRat, then
    /// the base data. The saved position goes out once per save.
    /// </summary>
    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
        packetWriter.Write(_replicatePiedPiperSavedPosition);
        if (_replicatePiedPiperSavedPosition)
        {
            NetworkHelper.Write(packetWriter, _piedPiperSavedPosition);
            _replicatePiedPiperSavedPosition = false;
        }

        packetWriter.Write(CanSpawnRat);
        // CanSpawnRat goes out in every packet, so the spawn flag has done its job once a packet
        // is written.
        _replicateCanSpawnRat = false;

        base.WritePacketInternal(packetWriter, forGameSync);
    }

    /// <summary>
    /// Reads the fields in the order written. The saved position is read only when its flag was
    /// set.
    /// </summary>
    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
        bool replicatedSavePosition = packetReader.ReadBoolean();
        if (replicatedSavePosition)
        {
            _piedPiperSavedPosition = NetworkHelper.ReadVector3(packetReader);
        }

        _replicatedCanSpawnRat = packetReader.ReadBoolean();

        base.ReadPacketInternal(packetReader, forGameSync);
    }


    /// <summary>
    /// When the intro ends, this creates an owned ordinary-rat pool for each present player, once.
    /// Seeds are derived from player IDs to match JoinGame.
    /// </summary>
    protected override void StateIntro(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateIntro(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Destructor:
                {
                    if (!_hasCreatedPlayerOwnedPools)
                    {
                        foreach (PlayerInfo pInfo in PlayerManager.Singleton.Players)
                        {
                            GameObjectPoolManager.Singleton.AddOwnedPool(pInfo, RatTemplatePath, 10, ParisMath.GetDeterministicHashCode(pInfo.PlayerID.ToString()));
                        }

                        _hasCreatedPlayerOwnedPools = true;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// While roaming, this counts down to the next summon and starts it when the cap allows.
    /// </summary>
    protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateRoaming(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    _ratSpawningTimer = RatSpawnFrequency;
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    // Skipped on a tick where the state has already changed, and while the cheat
                    // for ignoring special delays is active.
                    if (!_fsm.HasChanged
                        && !CheatManager.Singleton.IsActive((int)CheatType.IgnoreBossReactionDelaySpecials))
                    {
                        _ratSpawningTimer -= deltaTime;
                        // If the cap is reached the timer stays at or below zero, so a summon
                        // starts on the first tick a slot frees up.
                        if (_ratSpawningTimer <= 0.0f
                            && CanSpawnRat)
                        {
                            _ratSpawningTimer = RatSpawnFrequency;
                            StartAction((byte)RatKingAction.SpawnRat);
                        }
                    }
                    break;
                }
        }
    }


    /// <summary>
    /// Adds armor to the charge and cuts it into a grab windup when the target comes within the
    /// grab cone. The base charge runs after this switch.
    /// </summary>
    protected override void StateCharge(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    HasArmor = true;
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    // Returning here also skips base.StateCharge for this tick.
                    if (Target == null)
                    {
                        _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                        return;
                    }

                    Vector2 toPlayerPosition = Target.Position2D - Position2D;
                    // Example: GrabRange 100, facing right. A target offset (80, 20) gives a
                    // squared length of 6800, under 10000, and an angle of about 14 degrees, under
                    // 20, so it is grabbed. An offset of (60, 40) is about 34 degrees off and is
                    // not.
                    if (toPlayerPosition.LengthSquared() < GrabRange * GrabRange)
                    {
                        toPlayerPosition = ParisMath.NormalizedOrZero(toPlayerPosition);

                        if (Math.Acos(Vector2.Dot(toPlayerPosition,
                                          HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX))
                            < ParisMath.DegreeToRadian(GrabAngle / 2))
                        {
                            // Only the authority starts the windup. A replica that sees the
                            // condition falls back to roaming and waits for state replication.
                            if (HasAuthority)
                            {
                                _fsm.ChangeState((byte)RatKingState.GrabAntic);
                            }
                            else
                            {
                                _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                            }
                        }
                    }
                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    HasArmor = false;
                    break;
                }
        }

        base.StateCharge(stateStep, deltaTime);
    }

    /// <summary>
    /// Grab windup: the boss bounces with armor while the grab attack runs. When the FinishedGrab
    /// event fires, PostTick resolves hit, miss or waiting for a remote outcome.
    /// </summary>
    protected void StateGrabAntic(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    HasArmor = true;
                    CurrentEnemyAttack = _grabAnticAttack;

                    // Horizontal bounce speed is scaled by −HorizontalValue. The vertical speed
                    // comes from GroundVerticalBounce, and gravity pulls it back down with a
                    // capped fall speed.
                    BodyComponent.Displacement.Speed =
                        new Vector3(GroundHorizontalBounce.Speed * -HorizontalValue, 0, GroundVerticalBounce.Speed);

                    BodyComponent.Displacement.MaxSpeed =
                        new Vector3(0, 0, GravityMaxSpeed);

                    BodyComponent.Displacement.Acceleration =
                        new Vector3(0, 0, GravityAcceleration);

                    _checkGrab = false;
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    if (Animator.Finished
                        && _hasGrabbedPlayer)
                    {
                        _fsm.ChangeState((byte)RatKingState.Grab);
                    }
                    break;
                }

            // If the target is authoritative here, a failed grab is a definite miss. If it is
            // remote, the authority moves to GrabAnticRemote to wait. A replica without a grab
            // pauses until ReplicateStartSpecialGrab. With no target at all, it is a miss.
            case FSM.StateStep.PostTick:
                if (_checkGrab == true)
                {
                    if (Target != null)
                    {
                        if (Target.HasAuthority)
                        {
                            if (!_hasGrabbedPlayer)
                            {
                                SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
                                return;
                            }
                        }
                        else
                        {
                            if (HasAuthority)
                            {
                                _fsm.ChangeState((byte)RatKingState.GrabAnticRemote);
                                return;
                            }
                            else
                            {
                                if (!_hasGrabbedPlayer)
                                {
                                    Paused = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
                        return;
                    }

                    _checkGrab = false;
                }
                break;

            case FSM.StateStep.Destructor:
                {
                    HasArmor = false;
                    break;
                }
        }

        // The base attack step is skipped only when leaving for GrabAnticRemote. That state keeps
        // the attack running with UpdateAttack and stops it in its own destructor.
        if (stateStep != FSM.StateStep.Destructor
                || _fsm.NextState != (byte)RatKingState.GrabAnticRemote)
        {
            BaseStateAttack(stateStep, deltaTime);
        }
    }

    /// <summary>
    /// Authority wait for a remote player's grab outcome, limited to one second. Any peer moves to
    /// Grab once the grab is confirmed.
    /// </summary>
    protected void StateGrabAnticRemote(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                HasArmor = true;

                if (HasAuthority)
                {
                    Paused = true;
                    _localTimer = 1.0f;
                }

                // Forces a packet so replicas see the pause and state change promptly.
                _forcePacketReplication = true;
                break;

            case FSM.StateStep.Tick:
                UpdateAttack(deltaTime, HomingDataType.Normal);

                if (HasAuthority)
                {
                    _localTimer -= deltaTime;
                    // No target, or the one-second limit expiring, gives up the grab and returns
                    // to roaming.
                    if (Target == null
                        || (_localTimer <= 0.0f))
                    {
                        ChangePattern(BossHenchmanPattern.Roam);
                        _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                        break;
                    }
                }

                if (Animator.Finished
                    && _hasGrabbedPlayer)
                {
                    _fsm.ChangeState((byte)RatKingState.Grab);
                }
                break;

            case FSM.StateStep.PostTick:
                if (_checkGrab)
                {
                    if (Target != null)
                    {
                        if (Target.HasAuthority)
                        {
                            if (!_hasGrabbedPlayer)
                            {
                                SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
                                return;
                            }
                        }
                    }
                    else
                    {
                        SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
                        return;
                    }

                    _checkGrab = false;
                }
                break;

            // Stops the attack, telling it whether the next state is another attack, and clears
            // the grab flag.
            case FSM.StateStep.Destructor:
                HasArmor = false;
                StopAttack(IsNextStateAnAttackState);
                _hasGrabbedPlayer = false;
                break;
        }
    }

    /// <summary>
    /// Miss recovery: plays the miss animation, then idles. The authority returns to roaming after
    /// GrabRecoveryTime.
    /// </summary>
    protected void StateGrabAnticRecovery(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                PlayAnimation("Swingingchargemiss");
                _grabRecoveryTimer = GrabRecoveryTime;
                break;

            case FSM.StateStep.Tick:
                if (HasAuthority)
                {
                    _grabRecoveryTimer -= deltaTime;
                    if (_grabRecoveryTimer <= 0.0f)
                    {
                        ChangePattern(BossHenchmanPattern.Roam);
                        _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                        break;
                    }
                }
                if (Animator.Finished)
                {
                    PlayAnimation("Idle");
                }
                break;
        }
    }


    /// <summary>
    /// Swinging phase: the boss is armored against knockout, runs the swing-around attack and
    /// repeats the swing animation SwingMaxCount times.
    /// </summary>
    protected void StateGrab(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    HasArmorNoKO = true;
                    CurrentAttack = _grabSwingAroundAttack;
                    // Damage info is generated only on the peer that holds damage authority.
                    if (HasDamageAuthority)
                    {
                        _currentAttackDamageInfo = CurrentAttack.GenerateDamageInfo(this);
                    }
                    PlayAnimation(SwingAnim.ID);

                    _swingCount = 0;
                    _wasStateInterrupted = true;
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    // Each time the animation finishes counts one swing. With SwingMaxCount 3 it
                    // plays three times before GrabEnd.
                    if (Animator.Finished)
                    {
                        ++_swingCount;
                        if (_swingCount >= SwingMaxCount)
                        {
                            _fsm.ChangeState((byte)RatKingState.GrabEnd);
                            break;
                        }
                        else
                        {
                            Animator.Replay(false);
                        }
                    }
                    break;
                }

            // The held player is moved to the boss's current position every frame, so it follows
            // the swing.
            case FSM.StateStep.PostTick:
                {
                    (_grabTarget as Player)?.SetGrabReactionPosition(Position);
                    break;
                }

            case FSM.StateStep.Destructor:
                HasArmorNoKO = false;
                CurrentAttack = null;
                _currentAttackDamageInfo = null;
                _hasGrabbedPlayer = false;
                break;
        }
    }

    /// <summary>
    /// Throw phase: turns the boss toward the throw side and plays the end animation. Its
    /// ThrowPlayer event does the throw, and the attack ends when the animation finishes.
    /// </summary>
    protected void StateGrabEnd(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (HasAuthority)
                    {
                        _playerToThrowTo = null;
                        // A second player is picked as a throw target only when not connected to a
                        // network session, skipping the held player. Otherwise the throw goes
                        // toward the camera centre.
                        if (!NetworkManagerBase.Singleton.IsConnected)
                        {
                            _playerToThrowTo = GetPlayerInCone(ThrowRange, ThrowAngle, _grabTarget as Player);
                        }

                        Vector2 delta;
                        if (_playerToThrowTo == null)
                        {
                            delta = (Scene2d.Active.CurrentCamera.CenterPos - Position2D);
                        }
                        else
                        {
                            delta = ParisMath.ToVector2(
                                _playerToThrowTo.Position - Position);
                        }

                        // If the throw point is behind the boss, the boss and the held character
                        // both flip, so the throw goes toward it.
                        bool playerWantsToLook =
                            (!HorizontalFlipped && delta.X > 0.0f)
                            || (HorizontalFlipped && delta.X < 0.0f);

                        if (!playerWantsToLook)
                        {
                            HorizontalFlipped = !HorizontalFlipped;
                            _grabTarget.HorizontalFlipped = !_grabTarget.HorizontalFlipped;
                        }
                    }

                    (_grabTarget as Player)?.PreEndRatKingGrab();

                    HasArmorNoKO = true;
                    PlayAnimation(SwingEndAnim.ID);
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    // Returns the pattern to roaming and lets OnAttackEnd close the attack.
                    if (Animator.Finished)
                    {
                        ChangePattern(BossHenchmanPattern.Roam);
                        OnAttackEnd();
                    }
                    break;
                }

            case FSM.StateStep.Destructor:
                HasArmorNoKO = false;
                break;
        }
    }

    /// <summary>
    /// During hops the boss passes through other enemies. It cannot be hurt on the hop into a
    /// stampede or the hop back from it.
    /// </summary>
    protected override void StateHop(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateHop(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (_hopNextAction == (byte)RatKingAction.PiedPiper
                        || _fsm.PreviousState == (byte)RatKingState.PiedPiperRecovery)
                    {
                        CanBeHurt = false;
                    }

                    // ENEMY is removed from the collision mask for the hop and added back in the
                    // destructor. CanBeHurt is restored on every hop exit.
                    BodyComponent.CollisionMask &= ~CollisionFlag.ENEMY;
                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;

                    BodyComponent.CollisionMask |= CollisionFlag.ENEMY;
                    break;
                }
        }
    }

    /// <summary>
    /// Summon: the boss is armored while the Summon animation plays. Its SpawnRat event spawns the
    /// rat, and the authority leaves after RatSpawnRecoveryTime.
    /// </summary>
    protected void StateSpawnRat(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    HasArmor = true;
                    _ratSpawned = false;

                    PlayAnimation("Summon");
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    // The recovery countdown runs only after the event has spawned the rat, so a
                    // long animation cannot be cut short by the timer.
                    if (HasAuthority)
                    {
                        if (_ratSpawned)
                        {
                            _ratRecoveryTimer -= deltaTime;
                            if (_ratRecoveryTimer <= 0.0f)
                            {
                                _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                            }
                        }
                    }

                    // Armor ends as soon as the summon animation finishes, even though the
                    // recovery wait may continue in Idle.
                    if (Animator.Finished
                        && Animator.CurrentAnimationName == "Summon")
                    {
                        HasArmor = false;
                        PlayAnimation("Idle");
                    }
                    break;
                }

            case FSM.StateStep.Destructor:
                HasArmor = false;
                StopAction();
                break;
        }
    }

    /// <summary>
    /// Stampede: the boss is invulnerable and moved onto PiedPiperPosition. It plays the flute
    /// windup, then the loop with flute FX, and UpdatePiedPiperStampede runs every tick.
    /// </summary>
    protected void StatePiedPiper(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    CanBeHurt = false;

                    PlayAnimation("Fluteantic");
                    AudioManager.Singleton.PlaySound(RatSwarmSound);
                    // The position is set directly and the speed reset, so the boss stands exactly
                    // on the stampede spot. A forced packet sends the move.
                    Position = PiedPiperPosition;
                    BodyComponent.Displacement.ResetSpeed();
                    _forcePacketReplication = true;
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    if (Animator.Finished)
                    {
                        if (Animator.CurrentAnimationName == "Fluteantic")
                        {
                            PlayAnimation("FluteLoop");
                            _piedPiperFluteFX = GameObjectPoolManager.Singleton.SpawnObject(FluteNotesFXPath, Position) as FX;
                            _piedPiperFluteFX.PlayAnimation("Flutefx");
                            _piedPiperFluteFX.HorizontalFlipped = HorizontalFlipped;
                        }
                    }

                    UpdatePiedPiperStampede(deltaTime);
                    break;
                }

            // Restores hurtability, stops the flute FX and starts the stampede cooldown, whatever
            // caused the exit.
            case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;

                    _piedPiperFluteFX?.Stop();
                    StopPiedPiperStampede();
                    break;
                }
        }
    }

    /// <summary>
    /// After the stampede's recovery animation, the authority hops back to the saved position with
    /// no follow-up action. Replicas idle until that hop is replicated.
    /// </summary>
    protected void StatePiedPiperRecovery(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    CanBeHurt = false;

                    PlayAnimation("Fluterecovery");
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    if (Animator.Finished)
                    {
                        if (HasAuthority)
                        {
                            StartHop((byte)BossHenchmanAction.None, ParisMath.ToVector2(_piedPiperSavedPosition));
                        }
                        else
                        {
                            PlayAnimation("Idle");
                        }

                        ChangePattern(BossHenchmanPattern.Roam);
                    }
                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;
                    StopAction();
                    break;
                }
        }
    }

    /// <summary>
    /// When knocked out, unlocks an achievement for each local player whose selected character's
    /// internal name matches the one checked here.
    /// </summary>
    protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateKO(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    foreach (PlayerInfo info in PlayerManager.Singleton.Players)
                    {
                        if (info.IsLocalPlayer)
                        {
                            GamePlayerInfo gInfo = info as GamePlayerInfo;
                            if (gInfo != null)
                            {
                                if ((gInfo.SelectedCharacter <= CharacterManager.Singleton.Characters.Count)
                                    && CharacterManager.Singleton.Characters[(int)gInfo.SelectedCharacter].InternalName == "Splinter")
                                {
                                    AchievementManagerBase.Singleton.UnlockAchievement((int)global::Paris.Game.Data.AchievementID.SplinterOnSquizzedTail,
                                        gInfo.Save as StatsAchievementsSave);
                                }
                            }
                        }
                    }
                    break;
                }
        }
    }
}
