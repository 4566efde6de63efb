/*
 * Drives a two-boss henchman fight on the authoritative copy through a state machine that cycles
 * between a roam pattern, special attacks and a super special. Grudge reactions (after enough
 * damaging hits) and proximity reactions (players standing too close) interrupt the roam. Tick
 * counts down the reaction, taunt and grudge timers. SelectAttack and TryStartAttack choose what
 * to do for the current pattern, and StartAction moves the FSM into StandardAttack, Hop then
 * Charge, or Taunt. Each attack state's exit calls StopAction, which advances the counters and
 * picks the next pattern. Hops follow a spline tween whose end point is written to the network
 * packet, so replicas replay the same hop.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.Types;
using Paris.Game.Actor.Movement;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Concrete bosses fill in SelectSpecial, StartSuperSpecial and the team-assist hooks; the base
    /// versions do nothing or report unavailable, so a derived class that leaves them alone simply
    /// falls back to roaming.
    /// </summary>
    public abstract class BossHenchman : Boss
    {
        // constants
        protected const float GRUDGE_ATTACK_COOLDOWN = 0.3f;
        /// <summary>
        /// A hop whose start and end are at least 240 units apart counts as far. Its duration is
        /// scaled by 1.25 and its arc height by 1.5.
        /// </summary>
        protected const float FAR_HOP_DISTANCE = 240f;
        /// <summary>
        /// Kept squared so IsFarHop can compare against DistanceSquared without taking a square
        /// root.
        /// </summary>
        protected const float FAR_HOP_DISTANCE_SQUARED = FAR_HOP_DISTANCE * FAR_HOP_DISTANCE;
        /// <summary>
        /// Example: a 0.5 s far hop lasts 0.625 s when not enraged.
        /// </summary>
        protected const float FAR_HOP_DURATION_SCALE_FACTOR = 1.25f;
        /// <summary>
        /// Example: the default HopIntensity of 300 becomes 450 for a far hop.
        /// </summary>
        protected const float FAR_HOP_INTENSITY_SCALE_FACTOR = 1.5f;

        /// <summary>
        /// GetChargeAttackSide switches to the opposite charge side when the target stands within
        /// this many horizontal units of the side first chosen.
        /// </summary>
        protected const int CHARGE_SPOT_REQUIRED_PLAYER_DISTANCE_FROM_CORNER = 96;

        /// <summary>
        /// Editor grouping labels reused by the Category attributes below, so that related
        /// properties appear together.
        /// </summary>
        protected const string CATEGORY_CLASS_BOSS_GRUDGE_REACTION = "Class - Boss - Grudge Reaction";
        protected const string CATEGORY_CLASS_BOSS_PROXIMITY_REACTION = "Class - Boss - Proximity Reaction";
        protected const string CATEGORY_CLASS_BOSS_ROAM = "Class - Boss - Roam";
        protected const string CATEGORY_CLASS_BOSS_CHARGE = "Class - Boss - Charge";
        protected const string CATEGORY_INSTANCE_BOSS_CHARGE = "Instance - Boss - Charge";

        // enums
        public enum BossHenchmanAction : int
        {
            /// <summary>
            /// Actions are stored in byte fields such as _specialCurrent and _hopNextAction. None
            /// (0) means no action has been chosen.
            /// </summary>
            None = 0,
            /// <summary>
            /// Start aliases Taunt (value 1). Together with End it brackets the defined actions,
            /// and End is one past StandardAttack.
            /// </summary>
            Start = Taunt,

            Taunt = 1,
            Charge = 2,
            StandardAttack = 3,

            End = 4
        }

        /// <summary>
        /// High-level phase tracked in _currentPattern. ChangePattern switches it, StopAction
        /// advances it and TryStartAttack/SelectAttack branch on it.
        /// </summary>
        protected enum BossHenchmanPattern : int
        {
            Roam = 0,
            SpecialAttack = 1,
            SuperSpecialAttack = 2,
            /// <summary>
            /// Count equals the number of patterns defined above it.
            /// </summary>
            Count = 3
        }

        /// <summary>
        /// The FSM receives these as bytes alongside EnemyState values such as Idle, Hurt and
        /// KnockdownFall, so the numbers must stay distinct from those.
        /// </summary>
        protected enum BossHenchmanState : int
        {
            Roaming = 20,
            Taunt = 21,

            Hop = 22,
            StandardAttack = 23,
            Charge = 24,
            ChargeBounce = 25,
            ChargeBackfire = 26,
            FriendlyFire = 27,

            Custom = 28,
        }

        // properties
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Delay (in sec) before the boss can request another special action.")]
        public DifficultyFloat SpecialActionRepeatCooldown { get; set; } = new(1f, 0.5f, .3f);

        /// <summary>
        /// Read by ApplyInterruptedAttackCooldown, which only ever lowers the running attack
        /// cooldown through Math.Min. Example: a pending 1.2 s cooldown at the first difficulty
        /// becomes 0.5 s, while a pending 0.2 s is left alone.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Reduced delay (in sec) before the boss can request another action, if they get interrupted.")]
        public DifficultyFloat ActionInterruptCooldown { get; set; } = new(.5f, .3f, .15f);

        // Hops
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Intensity of the hop.")]
        public float HopIntensity { get; set; } = 300;

        /// <summary>
        /// Combined with the enrage factor and the far-hop scale in GetEffectiveHopDuration.
        /// Example: with EnragedMovementSpeedFactor 2 and a far hop, 0.5 / 2 * 1.25 = 0.3125 s.
        /// HopIntensity above is only scaled by the far factor.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration for hops to take.")]
        public float HopDuration { get; set; } = .5f;

        // counters
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration for boss to remember to taunt. If too long, skip taunting.")]
        public float TauntRememberDuration { get; set; } = 2;

        /// <summary>
        /// Loaded into _tauntCooldownTimer each time StateTaunt exits, whether the taunt finished
        /// or was interrupted.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration before another taunt can be performed, after a taunt is finished/interrupted.")]
        public float TauntCooldown { get; set; } = 3f;

        /// <summary>
        /// After a projectile fired by a different Boss damages this one, ApplyAttack returns
        /// Unaffected for further projectiles from other bosses until this many seconds have run
        /// down in Tick. Projectiles from this boss itself and ordinary player attacks are not
        /// blocked.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration to be invulnerable to friendly fire projectile damage after it hits.")]
        public float FriendlyDamageInvulnerabilityDuration { get; set; } = 3;

        /// <summary>
        /// Added to the roamer's timer on each friendly-fire hit, which brings IsRoamTimedOut
        /// closer. Example: timer 7 with a 10 s limit becomes 7.5, leaving 2.5 s before a special.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration to be reduce down roam duration when hit by friendly fire.")]
        public float FriendlyDamageRoamTimeReduction { get; set; } = 0.5f;

        /// <summary>
        /// IsRoamTimedOut fires once the roamer timer reaches the current limit. A value of 0 or
        /// less disables the timeout entirely.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("Max duration to roam before doing a special")]
        public float RoamMaxDurationNormal { get; set; } = 10f;

        /// <summary>
        /// Used in place of the normal limit while IsEnraged, so an enraged boss reaches its
        /// special sooner with the defaults (5 s against 10 s).
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("Max duration to roam before doing a special")]
        public float RoamMaxDurationEnraged { get; set; } = 5f;

        /// <summary>
        /// This delay and the two below are handed to _roamer.Setup in Init, and again every editor
        /// render while the object is selected. Changing them at runtime has no effect until Setup
        /// runs again.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("Delay before retargetting roaming for another player.")]
        public float RoamRetargetPlayerDelay { get; set; } = 2f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("Delay before retargetting roaming wait slot on the same player.")]
        public float RoamRetargetSlotDelay { get; set; } = 5f;

        /// <summary>
        /// The wait-slot position is sampled at retarget time, so a player moving between retargets
        /// is followed with up to this much lag.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("Delay before retargetting the position to move (always gets the position of the wait slot at the time it retargets).")]
        public float RoamRetargetPositionDelay { get; set; } = 2f;

        /// <summary>
        /// Passed to the roamer in the same Setup call as the delays above.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("Should the boss always face the target player when it is roaming")]
        public bool ShouldFacePlayerWhileRoaming { get; set; } = false;

        /// <summary>
        /// Checked in StopAction while roaming: after this many finished roam actions the pattern
        /// moves to SpecialAttack and the count resets. With the default 1, the first standard
        /// attack or taunt that ends triggers a special. 0 disables this check, so
        /// SuperSpecialAttackNormalRequirement is consulted instead.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("0 = no special")]
        public int RoamAttackCountBeforeSpecial { get; set; } = 1;

        /// <summary>
        /// Relative to AttackPositionCenter, not to the boss. Example: the default
        /// (-60,-60,180,180) around a centre of (400,200) becomes the world rectangle
        /// (340,140,180,180).
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROAM)]
        [Description("Random area wander when no target is found")]
        public Rectangle RoamPacingArea { get; set; } = new Rectangle(-60, -60, 180, 180);

        //Since we don't know how CutScene will lay out the two bosses, these get manually assigned from the Level using the Editor
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - Boss")]
        [Description("Position to attack from.")]
        public Vector2 AttackPositionTopLeft { get; set; }
        /// <summary>
        /// Together with the other three corners this forms the quadrilateral used for charge
        /// spots, hop fallbacks and the pacing-area centre. A corner left at (0,0) is reported by
        /// GetEditorMissingSetup and tints the boss red in the editor.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - Boss")]
        [Description("Position to attack from.")]
        public Vector2 AttackPositionTopRight { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - Boss")]
        [Description("Position to attack from.")]
        public Vector2 AttackPositionBottomLeft { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - Boss")]
        [Description("Position to attack from.")]
        public Vector2 AttackPositionBottomRight { get; set; }

        /// <summary>
        /// Read through RoamHurtReactionHitCountCurrent. IsGrudgeReactionAvailable needs
        /// _grudgeHitReceivedCount to reach this value while _grudgeTimer is still positive and the
        /// reaction cooldown has expired.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_GRUDGE_REACTION)]
        [Description("Number of received hits to hold a grudge and do grenade or kick reaction (non-enraged)")]
        public MultiplayerInt GrudgeHitCountNormal { get; set; } = new MultiplayerInt([ 4, 3, 3, 2, 2, 2 ]);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_GRUDGE_REACTION)]
        [Description("Number of received hits to hold a grudge and do grenade or kick reaction (enraged)")]
        public MultiplayerInt GrudgeHitCountEnraged { get; set; } = new MultiplayerInt([ 2, 2, 2, 1, 1, 1 ]);

        /// <summary>
        /// Compared against the total player count, not against the players who actually hit the
        /// boss. With the default 2, any session of two or more players qualifies.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_GRUDGE_REACTION)]
        [Description("Minimum number of players required to do SuperSpecial Attack as the grudge reaction. Otherwise, Standard Attack.")]
        public int GrudgeReactionSuperSpecialMinPlayers { get; set; } = 2;

        /// <summary>
        /// Each damaging hit resets _grudgeTimer to this duration. Tick pauses the countdown during
        /// StandardAttack, KnockdownFall and Hurt, so time spent being hit does not use up the
        /// grudge.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_GRUDGE_REACTION)]
        [Description("How long to hold a grudge and remember to do the hurt reaction (non-enraged)")]
        public MultiplayerFloat GrudgeRememberDurationNormal { get; set; } = new MultiplayerFloat([ 5, 5, 5, 4, 4, 4 ]);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_GRUDGE_REACTION)]
        [Description("How long to hold a grudge and remember to do the hurt reaction (enraged)")]
        public MultiplayerFloat GrudgeRememberDurationEnraged { get; set; } = new MultiplayerFloat([ 4, 4, 4, 3, 3, 3 ]);

        /// <summary>
        /// Offset by the boss position each frame in DetectPlayersInProximity. The default is a
        /// 128x128 box centred on the boss.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_PROXIMITY_REACTION)]
        [Description("Zone where the player is consisdered in proximity of the boss.")]
        public Rectangle ProximityReactionZone { get; set; } = new Rectangle(-64, -64, 2 * 64, 2 * 64);

        /// <summary>
        /// UpdateProximity accumulates time while any player is inside the zone, and the reaction
        /// arms only once the total strictly exceeds this value.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_PROXIMITY_REACTION)]
        [Description("Delay before the proximity reaction activates")]
        public float ProximityReactionActivateDelay { get; set; } = .24f;

        /// <summary>
        /// The zone must stay empty for this long before the armed reaction and its activation
        /// timer are cleared. A brief step out does not reset progress.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_PROXIMITY_REACTION)]
        [Description("Delay before the proximity reaction clears")]
        public float ProximityClearDelay { get; set; } = 1f;

        /// <summary>
        /// Shared by grudge and proximity reactions. Starting either one sets the cooldown, and
        /// returning to the Roam pattern clears it to 0.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_PROXIMITY_REACTION)]
        [Description("Cooldown for reactions (Grudge and Proximity)")]
        public float ReactionCooldown { get; set; } = 3f;

        /// <summary>
        /// StateChargeBounce leaves the recovery animation only after this much time in it and once
        /// the animation has finished. GetCurrentActionTimeEstimate also adds it to its charge
        /// estimates.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_CHARGE)]
        [Description("Recovery time after the charge is ended.")]
        public float ChargeRecoveryLoopDuration { get; set; } = 1.5f;

        /// <summary>
        /// Applied in OnAttackAnticEnd. Example: 45 degrees limits a right-facing charge to angles
        /// within about 0.785 rad of straight ahead.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_CHARGE)]
        [Description("Maximum diagonal charge angle from straight-ahead, in degrees.")]
        public float ChargeMaxAngle { get; set; } = 45;

        /// <summary>
        /// Fixed length of StateChargeBackfire before the boss returns to Idle, and that state's
        /// time estimate.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_CHARGE)]
        [Description("Duration to be stunned when a charge mis-fires and hits a teammate.")]
        public float ChargeBackfireStunDuration { get; set; } = 2;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Weight of choosing Blast relative to the others special choices.")]
        public int SpecialBlastRandomWeight { get; set; } = 1;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Weight of choosing Charge relative to the others special choices.")]
        public int SpecialChargeRandomWeight { get; set; } = 1;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Maximum number of times getting the same special")]
        public int SpecialMaxRandomDuplicates { get; set; } = 1;

        /// <summary>
        /// Picked by SpecialAttackRepeatCountCurrent when not enraged. StopAction repeats the same
        /// special until _specialAttackRepeatCounter reaches it, and only then counts one completed
        /// special.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Number of repeats for special attacks when a random special is performed (the special attack counter only increments by 1 for the full set of repetition)")]
        public int SpecialAttackRepeatCountNormal { get; set; } = 1;

        /// <summary>
        /// Switches live with IsEnraged, so a boss that enrages mid-set uses the enraged count for
        /// the rest of that set.
        /// </summary>
        public int SpecialAttackRepeatCountCurrent =>
            IsEnraged
                ? SpecialAttackRepeatCountEnraged
                : SpecialAttackRepeatCountNormal;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Number of repeats for special attacks when a random special is performed (the special attack counter only increments by 1 for the full set of repetition)")]
        public int SpecialAttackRepeatCountEnraged { get; set; } = 2;

        /// <summary>
        /// When non-zero, RollSuperSpecialAttackRequirementRandom fills a shuffled list with every
        /// integer from Min through Min + Spread. Each entry is used as the requirement for one
        /// super special, in turn, before a fresh shuffle.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Range-based. Number of special attacks required to trigger the the super special move. Will use all values to create a random sequence. Empty (0,0) = system inactive.")]
        public Range SuperSpecialAttackRequirementRandom { get; set; }

        /// <summary>
        /// Used only while the random list is empty, which includes every time
        /// SuperSpecialAttackRequirementRandom is Range.Zero.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Number of special attacks required to trigger the the super special move. 0 = no super special")]
        public int SuperSpecialAttackRequirement { get; set; } = 2;

        /// <summary>
        /// Only consulted in StopAction when RoamAttackCountBeforeSpecial is 0 or not yet reached,
        /// because that check comes first.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Number of normal attacks required to trigger the the super special move. 0 = no super special")]
        public int SuperSpecialAttackNormalRequirement { get; set; } = 0;

        /// <summary>
        /// StartGrudgeReaction launches the super special instead of a standard attack when this is
        /// set and IsGrudgeAgainstMultiplePlayers holds.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("")]
        public bool CanDoSuperSpecialAttackAsGrudgeReaction { get; set; } = true;

        /// <summary>
        /// Checked by StartPostGrudgeReaction after the grudge attack ends, with the same
        /// player-count condition.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("")]
        public bool CanDoSuperSpecialAttackAsPostGrudgeReaction { get; set; } = false;

        /// <summary>
        /// When false, a post-grudge reaction that finds the boss already in the SuperSpecialAttack
        /// pattern does nothing instead of switching to a special.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("")]
        public bool CanPostGrudgeSpecialOverrideSuperSpecial { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration to wait for partner when team attacks are initiated. Will also compare this to the time estimate for the partner to finish their action, to see if it could be possible before deciding.")]
        public float TeamUpWaitForPartnerDuration { get; set; } = 0.6f;

        /// <summary>
        /// The Source of this and the two animation IDs below is bound to the Animator in Init, so
        /// they resolve only after Init has run.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID TauntAnim { get; set; } = new AnimationID("Taunt");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID ChargeRecoveryAnim { get; set; } = new AnimationID("ChargeRecovery");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID ChargeImpactAnim { get; set; } = new AnimationID("ChargeImpact");

        /// <summary>
        /// Played once in the ChargeBounce constructor when a charge hits a wall or the camera
        /// edge.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Sound")]
        [Description("")]
        public SoundID ChargeImpactSound { get; set; } = new();

        //main info about the attack.
        protected EnemyAttackStats _chargeAttack;
        /// <summary>
        /// _chargeAttack is recognised by reference in OnAttackAnticEnd, so CurrentEnemyAttack must
        /// hold this exact instance for the charge steering to run. _standardAttack also supplies
        /// the attack reach and the standard-attack time estimate.
        /// </summary>
        protected EnemyAttackStats _standardAttack;

        /// <summary>
        /// Scratch list refilled by GetRandomSlot on each call and cleared when roaming ends, so no
        /// list is allocated per selection.
        /// </summary>
        protected List<CombatRingSlot> _slotChoices = [];

        //hops
        protected BossHenchmanPattern _currentPattern = BossHenchmanPattern.Roam;
        /// <summary>
        /// Holds the hop curve (start, end, control point) and its progress. StateHop copies its
        /// position to the boss each tick, and its CurveEnd is what gets replicated.
        /// </summary>
        protected SplinePositionTween _hopTween = new();
        /// <summary>
        /// Records whether the last authoritative hop was given an explicit 3D destination or a
        /// floor-snapped 2D one.
        /// </summary>
        protected bool _isHop3D = false;
        /// <summary>
        /// Action to perform when the hop lands. OnHopEnd only acts specially on Charge; any other
        /// value goes to Idle.
        /// </summary>
        protected byte _hopNextAction = 0;
        /// <summary>
        /// Cleared in the Hop constructor and set by StopHop, so the landing sound, dust and
        /// collision changes happen once per hop even though StopHop is also called from the state
        /// destructor.
        /// </summary>
        protected bool _hopFinished = false;

        //detect grudge
        protected int _grudgeHitReceivedCount = 0;
        /// <summary>
        /// Counts down in Tick and may go negative. Only the &gt; 0 test in
        /// IsGrudgeReactionAvailable matters, and OnStartedGrudgeReaction sets it to exactly 0.
        /// </summary>
        protected float _grudgeTimer = 0;
        /// <summary>
        /// Set when a grudge reaction starts and written to each packet. OnAttackEnd uses it to
        /// chain StartPostGrudgeReaction, and the Charge action uses it to avoid a corner near the
        /// target.
        /// </summary>
        protected bool _grudgeReactionActive = false; // indicates we replicaded it to remote

        /// <summary>
        /// Previous frame's grudge availability; Tick sends the BossGrudgeReactionAvailable message
        /// only when the value changes.
        /// </summary>
        private bool _lastIsGrudgeReactionAvailable = false;
        /// <summary>
        /// Gates both reactions until it drops to 0 or below. Tick decrements it and
        /// ChangePattern(Roam) zeroes it.
        /// </summary>
        protected float _reactionCooldownTimer = 0;

        //detect proximity
        protected float _proximityActivateTimer = 0;
        /// <summary>
        /// Time the zone has been empty; reaching ProximityClearDelay disarms the reaction.
        /// </summary>
        protected float _proximityClearTimer = 0;
        /// <summary>
        /// Armed by UpdateProximity. IsProximityReactionAvailable also needs a nearby player this
        /// frame and an expired reaction cooldown.
        /// </summary>
        protected bool _proximityReactionReady = false;
        /// <summary>
        /// Rebuilt every authoritative Tick (outside Hurt, Knockdown and KO) by
        /// DetectPlayersInProximity. StartProximityReaction picks its target from it.
        /// </summary>
        protected List<Player> _proximityNearbyPlayers = [];

        //detect taunt
        protected float _tauntCooldownTimer = 0;
        /// <summary>
        /// While positive, HandleTaunt starts a taunt from Idle or Roaming. Any damaging hit sets
        /// it to 0, and so does the end of a taunt.
        /// </summary>
        protected float _tauntReadyTimer = 0;

        /// <summary>
        /// Runs down on every copy in Tick, not only on the authority, because ApplyAttack consults
        /// it locally.
        /// </summary>
        private float _friendlyDamageInvulnerabilityTimer = 0;

        //charge
        protected bool _chargePreventUpdateTarget = false;

        //team combo up
        protected bool _teamUpPreparing = false;
        /// <summary>
        /// After ResetTeamUp this field and the other byte team-up fields hold byte.MaxValue,
        /// meaning "no state/action". UpdateTeamUp skips the ChangeState call for them.
        /// </summary>
        protected byte _teamUpLeaderState;
        /// <summary>
        /// Partner asked to assist. A null partner can never succeed, so the request can only end
        /// by timing out.
        /// </summary>
        protected BossHenchman _teamUpAssistant = null;
        protected byte _teamUpAssistAction = (byte) BossHenchmanAction.None;
        /// <summary>
        /// Seconds left for the partner to become available; decremented once per UpdateTeamUp
        /// call.
        /// </summary>
        protected float _teamUpWaitTimer = 0;
        protected byte _teamUpLeaderFallbackState;

        //attack patterns
        protected int _standardAttackCount = 0;
        /// <summary>
        /// Specials finished since the last super special; compared against
        /// SuperSpecialAttackRequirementCurrent in StopAction.
        /// </summary>
        protected int _specialAttacksCompleted = 0;
        /// <summary>
        /// Runs of the current special within one set. ChangePattern resets it only when
        /// SpecialAttack is entered from another pattern.
        /// </summary>
        protected int _specialAttackRepeatCounter = 0;
        /// <summary>
        /// Shuffled queue of super-special requirements. Index 0 is the current requirement, and it
        /// is removed each time a super special is triggered.
        /// </summary>
        protected List<int> _superSpecialAttackRequirementRandomValues = [];
        protected byte _specialCurrent = (byte) BossHenchmanAction.None;
        protected byte _specialRandomPrevious = (byte) BossHenchmanAction.None;
        /// <summary>
        /// Incremented by SelectAttack when SelectSpecial returns the same action as last time and
        /// zeroed otherwise, so derived SelectSpecial code can cap repeats.
        /// </summary>
        protected int _specialRandomDuplicateCounter = 0;

        /// <summary>
        /// Reset by the Taunt, StandardAttack, Charge and charge-recovery constructors and read by
        /// GetCurrentActionTimeEstimate to subtract time already spent.
        /// </summary>
        protected float _stateTimeElapsed = 0;

        //replicate hop
        protected bool _replicateHop = false;
        /// <summary>
        /// Remote copies' view of grudge availability, taken from the BossGrudgeReactionAvailable
        /// message; IsGrudgeReactionAvailable returns it when this copy lacks authority.
        /// </summary>
        protected bool _replicatedIsGrudgeReactionAvailable = false;

        /// <summary>
        /// Makes ShouldUpdateNetwork return true until the next packet is written, at which point
        /// WritePacketInternal clears it.
        /// </summary>
        protected bool _forceUpdateNetwork = false;

        //roaming system
        protected LargeRoamer _roamer;

        //DefaultProjectileObjectsToIgnore
        protected GameObject2d[] _projectileIgnoreSelf;

        /// <summary>
        /// Replicas never enter Hop through a replicated state change. Hops arrive only through the
        /// hop flag in ReadPacketInternal, which starts the tween with the destination before
        /// changing state.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState) =>
            newState != (byte) BossHenchmanState.Hop && base.CanNetworkChangeToState(newState);

        /// <summary>
        /// Defaults suited to a heavy boss: it can be juggled at most once, does not bounce on
        /// knockdown and cannot be grabbed.
        /// </summary>
        public BossHenchman() : base()
        {
            MaxHP = 32;
            JuggleHitLimit = 1;

            KnockdownThreshold = 6;
            KnockdownPostRecoveryIgnoreDuration = 3;
            CanKnockdownBounce = false;

            CanBeGrabbed = false;
        }

        // accessors
        public Vector2 AttackPositionCenter
        {
            // Averages the two top corners and the two bottom corners separately, then averages
            // those results. This equals the mean of all four corners. Example: TL(100,50),
            // TR(300,50), BL(80,200), BR(320,200) give X (200+200)/2 = 200 and Y (50+200)/2 = 125.
            get
            {
                float pos1 = (AttackPositionTopLeft.X + AttackPositionTopRight.X) / 2;
                float pos2 = (AttackPositionBottomLeft.X + AttackPositionBottomRight.X) / 2;

                float pos3 = ((AttackPositionTopLeft.Y) + (AttackPositionTopRight.Y)) / 2;
                float pos4 = ((AttackPositionBottomLeft.Y) + (AttackPositionBottomRight.Y)) / 2;

                float posX = (pos1 + pos2) / 2;
                float posY = (pos3 + pos4) / 2;

                Vector2 center = new Vector2(posX, posY);

                return center;
            }
        }

        public float RoamMaxDurationCurrent => IsEnraged ? RoamMaxDurationEnraged : RoamMaxDurationNormal;

        /// <summary>
        /// Used as the grudge hit threshold whether or not the boss is roaming; it switches with
        /// enrage.
        /// </summary>
        public int RoamHurtReactionHitCountCurrent => IsEnraged ? GrudgeHitCountEnraged.Get() : GrudgeHitCountNormal.Get();

        /// <summary>
        /// Reads the head of the shuffled list when the random system is active, otherwise the
        /// fixed SuperSpecialAttackRequirement.
        /// </summary>
        public int SuperSpecialAttackRequirementCurrent => _superSpecialAttackRequirementRandomValues.Count > 0 ? _superSpecialAttackRequirementRandomValues[0] : SuperSpecialAttackRequirement;

        /// <summary>
        /// Null outside the Hop state and also after StopHop has run for the landing, so callers
        /// only get the end point while the boss is still in the air.
        /// </summary>
        public Vector3? HopDestination => !_fsm.IsInState((byte) BossHenchmanState.Hop) || _hopFinished ? null : _hopTween.CurveEnd;

        /// <summary>
        /// Derived classes can return false to have OnHurtEnd skip the grudge/idle handling and
        /// fall through to the base behaviour.
        /// </summary>
        protected virtual bool CanGrudgeOnHurtEnd => true;

        /// <summary>
        /// When true, StartAction's standard attack may start from outside attack range while
        /// _grudgeTimer is exactly 0, as OnStartedGrudgeReaction leaves it.
        /// </summary>
        protected virtual bool DoGrudgeEvenIfNotInRange => false;
        public bool IsInChargeAttack => _fsm.IsInState((byte) BossHenchmanState.Charge);
        protected virtual bool IsInRoamingState => _fsm.IsInState((byte) BossHenchmanState.Roaming);
        /// <summary>
        /// A non-positive limit never times out; otherwise the roam ends once the roamer timer
        /// reaches the limit.
        /// </summary>
        protected virtual bool IsRoamTimedOut => RoamMaxDurationCurrent > 0 && _roamer.Timer >= RoamMaxDurationCurrent;
        /// <summary>
        /// On the authority, the grudge fires once enough damaging hits have landed while the
        /// grudge is remembered and reactions are off cooldown. Replicas return the replicated flag
        /// so armour and freeze checks agree across the network.
        /// </summary>
        protected virtual bool IsGrudgeReactionAvailable => HasAuthority
            ? _grudgeHitReceivedCount >= RoamHurtReactionHitCountCurrent && _grudgeTimer > 0 && _reactionCooldownTimer <= 0
            : _replicatedIsGrudgeReactionAvailable;

        /// <summary>
        /// Local only: replicas never fill _proximityNearbyPlayers (UpdateProximity runs only with
        /// authority), so this stays false there.
        /// </summary>
        protected virtual bool IsProximityReactionAvailable => _proximityReactionReady && _proximityNearbyPlayers.Count > 0 && _reactionCooldownTimer <= 0;

        /// <summary>
        /// The attack cooldown is held still for the whole charge, including the wall bounce, and
        /// resumes afterwards.
        /// </summary>
        protected override bool CanProcessAttackCooldown => !_fsm.IsInState((byte) BossHenchmanState.Charge) && !_fsm.IsInState((byte) BossHenchmanState.ChargeBounce);

        /// <summary>
        /// A boss with a pending grudge reaction cannot be frozen, on top of whatever the base
        /// class forbids.
        /// </summary>
        protected override bool CanBeFrozen => base.CanBeFrozen && !IsGrudgeReactionAvailable;

        /// <summary>
        /// Counts every player in PlayerManager, not just the ones who hit the boss.
        /// </summary>
        protected bool IsGrudgeAgainstMultiplePlayers => PlayerManager.Singleton.Players.Count >= GrudgeReactionSuperSpecialMinPlayers;

        /// <summary>
        /// A pending hop forces a packet so replicas receive the hop destination. The assertion
        /// checks that the hop flag is only ever set on a copy that can replicate.
        /// </summary>
        public override bool ShouldUpdateNetwork
        {
            get
            {
                if (_replicateHop)
                    Assert.Throw(CanReplicate, "Has replicateHop + Role " + Role);
                return _replicateHop || _forceUpdateNetwork || base.ShouldUpdateNetwork;
            }
        }

        /// <summary>
        /// Replaced in Reset by an array containing only this boss, so projectiles spawned with
        /// default ignores skip their owner.
        /// </summary>
        public override GameObject2d[] DefaultProjectileObjectsToIgnore => _projectileIgnoreSelf;

        // methods
        public override void Init()
        {
            // The base class runs first so the Animator exists before the animation IDs are bound
            // to it. The roamer is created here, and its pacing area is anchored to the attack
            // centre as it stands at Init time.
            base.Init();

            TauntAnim.Source = Animator;
            ChargeRecoveryAnim.Source = Animator;
            ChargeImpactAnim.Source = Animator;

            _roamer = new(this);
            _roamer.Setup(RoamRetargetPlayerDelay, RoamRetargetSlotDelay, RoamRetargetPositionDelay, ShouldFacePlayerWhileRoaming, RoamPacingArea.OffsetExt(AttackPositionCenter));
        }

        protected override void AddStates()
        {
            // The base states are registered first; the boss states are added alongside them under
            // their BossHenchmanState byte values.
            base.AddStates();

            _fsm.AddState(new FSM.State(StateRoaming));
            _fsm.AddState(new FSM.State(StateTaunt));

            _fsm.AddState(new FSM.State(StateHop));

            _fsm.AddState(new FSM.State(StateStandardAttack));
            _fsm.AddState(new FSM.State(StateCharge));
            _fsm.AddState(new FSM.State(StateChargeBounce));
            _fsm.AddState(new FSM.State(StateChargeBackfire));
            _fsm.AddState(new FSM.State(StateFriendlyFire));
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            // Subscribes to the attack request plus the two boss network messages handled in
            // ProcessMessage.
            LinkMessage((int)MessageType.GameObject_TryAttack);
            LinkMessage((int)global::Paris.Game.GameNetworkMessageType.BossHenchmanCharge);
            LinkMessage((int)global::Paris.Game.GameNetworkMessageType.BossGrudgeReactionAvailable);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            // The base handles the message first. Both boss messages are applied only when
            // RemoteRole is Authority, that is on a replica receiving the authority's decision.
            base.ProcessMessage(sender, messageType, param);
            switch (messageType)
            {
                case (int)global::Paris.Game.GameNetworkMessageType.BossHenchmanCharge:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        Vector2NetworkMessageExtraInfo p = (Vector2NetworkMessageExtraInfo) param;
                        // Copies the authority's charge velocity, and sets MaxSpeed equal to it so
                        // the replica moves at the same constant speed.
                        BodyComponent.Displacement.Speed = p.Value.ToVector3();
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed;
                    }
                    break;
                case (int)global::Paris.Game.GameNetworkMessageType.BossGrudgeReactionAvailable:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        IntNetworkMessageExtraInfo p = (IntNetworkMessageExtraInfo) param;
                        // Encoding matches Tick: 0 is sent when the reaction is available and 1
                        // when it is not.
                        _replicatedIsGrudgeReactionAvailable = p.Value == 0;
                    }
                    break;

                default:
                    break;
            }
        }

        public override void Reset()
        {
            // Returns every pattern, reaction, taunt, special and network counter to its starting
            // value. The roamer and the team-up state are reset too, and the super-special queue
            // is rolled again, so a reused boss starts its cycle from scratch.
            base.Reset();

            _currentPattern = BossHenchmanPattern.Roam;
            // The attack reach is reset to the standard attack's reach, the same value StartAction
            // uses before approaching a slot.
            _currentAttackReach = GetAttackReach(_standardAttack);

            _grudgeReactionActive = false;
            _lastIsGrudgeReactionAvailable = false;
            _grudgeHitReceivedCount = 0;

            _reactionCooldownTimer = 0;

            _proximityActivateTimer = 0;
            _proximityClearTimer = 0;
            _proximityReactionReady = false;
            _proximityNearbyPlayers.Clear();

            _tauntCooldownTimer = 0;
            _tauntReadyTimer = 0;

            _friendlyDamageInvulnerabilityTimer = 0;

            _grudgeTimer = 0;

            _specialAttacksCompleted = 0;
            _specialAttackRepeatCounter = 0;
            _specialCurrent = (byte) BossHenchmanAction.None;
            _specialRandomPrevious = (byte) BossHenchmanAction.None;
            _specialRandomDuplicateCounter = 0;

            _standardAttackCount = 0;

            _replicateHop = false;
            _replicatedIsGrudgeReactionAvailable = false;
            _forceUpdateNetwork = false;

            _roamer.Reset();
            // The roamer may take both attack and wait slots on the target's combat ring.
            _roamer.SlotsToAcquire = CombatRingSlotType.Attack | CombatRingSlotType.Wait;

            _projectileIgnoreSelf = [this];

            ResetTeamUp();

            RollSuperSpecialAttackRequirementRandom();
        }

        /// <summary>
        /// Example with Min 2 and Spread 2: the list becomes a shuffle of 2,3,4. When
        /// valueCannotBeFirst is given, the list is reshuffled until its head differs, so the same
        /// requirement is not used twice in a row across rolls. The failsafe allows seven shuffles,
        /// after which the last one is kept even if its head matches.
        /// </summary>
        void RollSuperSpecialAttackRequirementRandom(int? valueCannotBeFirst = null)
        {
            if (SuperSpecialAttackRequirementRandom == Range.Zero)
                return;

            // A 0 at the head of the list would fail StopAction's "requirement > 0" test and never
            // be consumed, so minimums below 1 are rejected.
            if (SuperSpecialAttackRequirementRandom.Min < 1)
            {
                Fail.Throw("Bad value for SuperSpecialAttackRequirementRandom.Min");
                return;
            }

            int spread = (int) SuperSpecialAttackRequirementRandom.Spread + 1;
            // A spread of 1 means Min equals Max. That gives a one-value list that could never
            // satisfy valueCannotBeFirst, so it is refused.
            if (spread < 2)
            {
                Fail.Throw("Bad values for SuperSpecialAttackRequirementRandom");
                return;
            }

            int failsafe = 8;
            do
            {
                if (--failsafe <= 0)
                    break;

                _superSpecialAttackRequirementRandomValues.Clear();
                for (int i = 0; i < spread; ++i)
                {
                    _superSpecialAttackRequirementRandomValues.Add(i + (int) SuperSpecialAttackRequirementRandom.Min);
                }
                _superSpecialAttackRequirementRandomValues.Shuffle(ParisMath.DefaultRandomizer);
            } while (valueCannotBeFirst.HasValue && valueCannotBeFirst.Value == _superSpecialAttackRequirementRandomValues.First());
        }

        protected override bool AcceptReplicatedAttack(AttackResultEx attackResult, bool killingBlow)
        {
            // While armoured, non-lethal hits and blocks coming from a replicated attack are
            // recorded as Armored before the base applies them. Killing blows pass through
            // unchanged.
            if (!killingBlow && (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit || attackResult.Result == (int)AttackResultTypeEx.Blocked) && IsCurrentlyArmored)
            {
                attackResult.Result = (int)AttackResultTypeEx.Armored;
            }
            return base.AcceptReplicatedAttack(attackResult, killingBlow);
        }

        /// <summary>
        /// Reports the first attack corner still at (0,0), checked in the order TL, TR, BL, BR, or
        /// null when all four are set; a corner truly placed at the origin is also reported.
        /// </summary>
        protected virtual string GetEditorMissingSetup()
        {
            if (AttackPositionTopLeft == Vector2.Zero)
                return nameof(AttackPositionTopLeft);
            if (AttackPositionTopRight == Vector2.Zero)
                return nameof(AttackPositionTopRight);
            if (AttackPositionBottomLeft == Vector2.Zero)
                return nameof(AttackPositionBottomLeft);
            if (AttackPositionBottomRight == Vector2.Zero)
                return nameof(AttackPositionBottomRight);

            return null;
        }

        public override CollisionFlag GetAttackBoxDefaultType()
        {
            // During a charge the attack boxes use the PLAYER collision flag in place of the base
            // default.
            if (IsInChargeAttack)
                return CollisionFlag.PLAYER | CollisionFlag.PLAYER | CollisionFlag.PLAYER;

            return base.GetAttackBoxDefaultType();
        }

        public override void Render()
        {
            // The tint is swapped in only for the base render call and the previous colour is
            // restored straight after, so the red warning never sticks.
            Color? colorOverride = null;
            if (ContextManager.Singleton.EditorMode && GetEditorMissingSetup() != null)
            {
                colorOverride = Animator.AnimColor;
                Animator.AnimColor = Color.Red;
            }
            base.Render();
            if (ContextManager.Singleton.EditorMode && colorOverride.HasValue)
                Animator.AnimColor = colorOverride.Value;
        }

        public override void RenderDebug()
        {
            base.RenderDebug();

            // Draws the roaming zone, the attack quadrilateral and, when set, the current seek
            // destination.
            _roamer.RenderRoamingZone();
            RenderAttackZone();

            if (_seekDestination.HasValue)
                Renderer.Singleton.DrawDot(_seekDestination.Value, Color.Red, 0);
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            string missing = GetEditorMissingSetup();
            if (missing != null)
                Renderer.Singleton.DrawTextAligned(0, Position2D, "Missing setup for " + missing, Color.Yellow, Color.Black, Renderer.Alignment.Centered);

            if (Selected)
            {
                // Re-runs Setup every editor frame while selected, so edited roam values and
                // corner positions show up at once in the drawn zone.
                _roamer.Setup(RoamRetargetPlayerDelay, RoamRetargetSlotDelay, RoamRetargetPositionDelay, ShouldFacePlayerWhileRoaming, RoamPacingArea.OffsetExt(AttackPositionCenter));
                _roamer.RenderRoamingZone();
                RenderAttackZone();
                Renderer.Singleton.DrawRectangle(ProximityReactionZone.OffsetExt(Position), Color.MediumPurple, 0, false);
            }
        }

        void RenderAttackZone()
        {
            // Each corner is lifted to the playfield height at that point, clamped to at least 0,
            // before being projected to 2D for drawing.
            Vector3 tl = new(AttackPositionTopLeft, Math.Max((short) 0, Scene2d.Active.Playfield.GetHeightAtPos(AttackPositionTopLeft, true).Height));
            Vector3 tr = new(AttackPositionTopRight, Math.Max((short) 0, Scene2d.Active.Playfield.GetHeightAtPos(AttackPositionTopRight, true).Height));
            Vector3 bl = new(AttackPositionBottomLeft, Math.Max((short) 0, Scene2d.Active.Playfield.GetHeightAtPos(AttackPositionBottomLeft, true).Height));
            Vector3 br = new(AttackPositionBottomRight, Math.Max((short) 0, Scene2d.Active.Playfield.GetHeightAtPos(AttackPositionBottomRight, true).Height));
            Vector3 center = new(AttackPositionCenter, Math.Max((short) 0, Scene2d.Active.Playfield.GetHeightAtPos(AttackPositionCenter, true).Height));
            Renderer.Singleton.DrawLine(tl.To2D(), tr.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawLine(tl.To2D(), bl.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawLine(tr.To2D(), br.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawLine(bl.To2D(), br.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawDot(tl.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawDot(tr.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawDot(bl.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawDot(br.To2D(), Color.Cyan, 0);
            Renderer.Singleton.DrawDot(center.To2D(), Color.Magenta, 0);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Runs on every copy, unlike the timers below, which only the authority updates.
            if (_friendlyDamageInvulnerabilityTimer > 0)
                _friendlyDamageInvulnerabilityTimer -= deltaTime;

            if (HasAuthority && !IsInStateKO)
            {
                // Proximity is not tracked while being hit or knocked down, but the timers keep
                // their values, so detection resumes where it left off.
                if (!IsInStateHurt && !IsInStateKnockdown)
                    UpdateProximity(deltaTime);

                // The roam timer only advances while the Roam pattern is current, so time spent in
                // specials does not count towards the next timeout.
                if (_currentPattern == BossHenchmanPattern.Roam) // only count if focused on roaming 
                    _roamer.UpdateTimer(deltaTime);

                //reactions
                _reactionCooldownTimer -= deltaTime;

                _tauntReadyTimer -= deltaTime;
                _tauntCooldownTimer -= deltaTime;

                // The grudge countdown is paused while attacking, falling from a knockdown or in
                // hurt, so a grudge cannot expire during those states.
                if (!_fsm.IsInState((byte)BossHenchmanState.StandardAttack) && !_fsm.IsInState((byte)EnemyState.KnockdownFall) && !_fsm.IsInState((byte)EnemyState.Hurt))
                    _grudgeTimer -= deltaTime;

                // Edge-triggered: the message is sent only on a change of availability, and only
                // when Role is exactly Authority.
                if (_lastIsGrudgeReactionAvailable != IsGrudgeReactionAvailable && Role == NetworkRole.Authority)
                {
                    SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.BossGrudgeReactionAvailable, new IntNetworkMessageExtraInfo(IsGrudgeReactionAvailable ? 0 : 1));
                }
                _lastIsGrudgeReactionAvailable = IsGrudgeReactionAvailable;
            }
        }

        //attack pattern system driven by the boss

        protected virtual void ChangePattern(BossHenchmanPattern pattern)
        {
            // Only the authority changes patterns; replicas follow through the replicated states
            // instead.
            if (!HasAuthority)
                return;

            // hasChanged stops re-entering SpecialAttack from itself from wiping the repeat count.
            var hasChanged = _currentPattern != pattern;
            _currentPattern = pattern;
            switch (pattern)
            {
                case BossHenchmanPattern.Roam:
                    // Entering Roam clears the reaction cooldown, makes the roamer ready to start
                    // again, and drops any team-up still being prepared.
                    _reactionCooldownTimer = 0;
                    _roamer.PreStart();
                    _teamUpPreparing = false;
                    break;

                case BossHenchmanPattern.SpecialAttack:
                    if (hasChanged)
                        _specialAttackRepeatCounter = 0;
                    // Clearing the current special makes the next SelectAttack call choose a new
                    // one through SelectSpecial.
                    _specialCurrent = (byte) BossHenchmanAction.None;
                    break;

                case BossHenchmanPattern.SuperSpecialAttack:
                    break;
            }
        }

        protected override void OnIntroDone()
        {
            base.OnIntroDone();

            // The fight proper starts in the Roam pattern once the intro has played.
            ChangePattern(BossHenchmanPattern.Roam);
        }

        protected override bool TryStartAttack(bool isPriorityRequest)
        {
            // When roaming, a new action starts only if the roamer is not already committed to an
            // attack and the roam has timed out or a reaction is ready. Special and super-special
            // patterns always accept.
            if (!IsReadyToAttack)
                return false;

            switch (_currentPattern)
            {
                case BossHenchmanPattern.Roam:
                    return !_roamer.AttackReady && (IsRoamTimedOut || IsGrudgeReactionAvailable || IsProximityReactionAvailable);
                case BossHenchmanPattern.SpecialAttack:
                    return true;
                case BossHenchmanPattern.SuperSpecialAttack:
                    return true;

                default:
                    return false;
            }
        }

        //start the next attack
        protected override void SelectAttack()
        {
            // Does nothing when CanDoBehavior refuses. Otherwise it acts on the pattern that
            // TryStartAttack has just approved.
            if (!CanDoBehavior())
                return;

            switch (_currentPattern)
            {
                case BossHenchmanPattern.Roam:
                    // Proximity is checked before grudge, so a player standing next to the boss is
                    // dealt with first even when a grudge is also pending.
                    if (IsProximityReactionAvailable)
                    {
                        // a player is a little too close for comfort. kick/call out to the player!
                        StartProximityReaction();
                        break;
                    }

                    if (IsGrudgeReactionAvailable)
                    {
                        StartGrudgeReaction();
                        break;
                    }
                    break;

                case BossHenchmanPattern.SpecialAttack:
                    // A new special is chosen only when none is in progress, so repeats keep the
                    // same action. Example: Charge, then Charge again, sets the duplicate counter
                    // to 1; a different special resets it to 0.
                    if (_specialCurrent == (byte) BossHenchmanAction.None)
                    {
                        SelectSpecial();
                        if (_specialRandomPrevious == _specialCurrent)
                            _specialRandomDuplicateCounter++;
                        else
                            _specialRandomDuplicateCounter = 0;
                        _specialRandomPrevious = _specialCurrent;
                    }
                    StartSpecial();
                    break;

                case BossHenchmanPattern.SuperSpecialAttack:
                    StartSuperSpecial();
                    break;
            }
        }

        protected void OnStartedProximityReaction()
        {
            // Arms the shared reaction cooldown and forces a packet out so replicas see the
            // reaction promptly.
            _reactionCooldownTimer = ReactionCooldown;
            _forcePacketReplication = true;
        }


        protected virtual void StartProximityReaction()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            OnStartedProximityReaction();

            // Targets one of the players currently inside the zone; the list is non-empty here
            // because IsProximityReactionAvailable requires it.
            SetTarget(_proximityNearbyPlayers[ParisMath.GetRandom(0, _proximityNearbyPlayers.Count - 1)], true);
            StartAction((byte) BossHenchmanAction.StandardAttack);
        }

        /// <summary>
        /// A pending grudge also makes the boss armoured, so it stops flinching once it has decided
        /// to retaliate.
        /// </summary>
        public override bool IsCurrentlyArmored => base.IsCurrentlyArmored || IsGrudgeReactionAvailable;

        protected void OnStartedGrudgeReaction()
        {
            // Clearing the hit count and timer makes IsGrudgeReactionAvailable false at once, and
            // the cooldown stops it from re-arming for ReactionCooldown seconds.
            _grudgeReactionActive = true;

            _reactionCooldownTimer = ReactionCooldown;

            _grudgeHitReceivedCount = 0;
            _grudgeTimer = 0;
            _forcePacketReplication = true;
        }

        protected virtual void StartGrudgeReaction()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            OnStartedGrudgeReaction();

            // With enough players, and when allowed, the grudge becomes a super special; otherwise
            // it is a standard attack marked by _grudgeReactionActive.
            if (IsGrudgeAgainstMultiplePlayers && CanDoSuperSpecialAttackAsGrudgeReaction)
            {
                StartSuperSpecial();
                return;
            }

            StartAction((byte) BossHenchmanAction.StandardAttack);
        }

        /// <summary>
        /// Called from OnAttackEnd once the grudge attack finishes. It either launches a super
        /// special or forces a fresh special through ChangePattern, SelectSpecial and StartSpecial.
        /// </summary>
        protected virtual void StartPostGrudgeReaction()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            if (IsGrudgeAgainstMultiplePlayers && CanDoSuperSpecialAttackAsPostGrudgeReaction)
            {
                StartSuperSpecial();
                return;
            }
            else
            {
                // An ongoing super-special pattern is only replaced when
                // CanPostGrudgeSpecialOverrideSuperSpecial allows it.
                if (_currentPattern != BossHenchmanPattern.SuperSpecialAttack || CanPostGrudgeSpecialOverrideSuperSpecial)
                {
                    ChangePattern(BossHenchmanPattern.SpecialAttack);
                    SelectSpecial();
                    StartSpecial();
                }
            }
        }

        /// <summary>
        /// Derived classes set _specialCurrent here. If it is left at None, StartSpecial returns
        /// the boss to roaming.
        /// </summary>
        protected virtual void SelectSpecial() { }
        protected virtual void StartSpecial()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            // Each start of a special counts towards the repeat set checked in StopAction.
            if (_specialCurrent != (byte) BossHenchmanAction.None)
            {
                StartAction(_specialCurrent);
                _specialAttackRepeatCounter++;
            }
            else
                ChangePattern(BossHenchmanPattern.Roam);
        }

        protected virtual void StartSuperSpecial() { }

        public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
        {
            // Only projectiles owned by another Boss are filtered, and only while the
            // friendly-fire invulnerability window is open.
            if ((attacker is Projectile pro) && pro.Owner is Boss && pro.Owner != this)
            {
                if (_friendlyDamageInvulnerabilityTimer > 0)
                    return AttackResult.Unaffected;
            }
            AttackResult result = base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);

            return result;
        }

        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            base.ProcessAttackResult(attackResult, processType);
            // Friendly-fire damage opens the invulnerability window and shortens the remaining
            // roam time.
            if (attackResult.DidDamage)
            {
                if (attackResult.Instigator is Projectile p && p.Owner is Boss && p.Owner != this)
                {
                    _friendlyDamageInvulnerabilityTimer = FriendlyDamageInvulnerabilityDuration;
                    _roamer.Timer += FriendlyDamageRoamTimeReduction;
                }
            }

            // Every damaging hit on the authority counts towards the grudge, cancels any pending
            // taunt, and restarts the grudge countdown for the current enrage state.
            if (HasAuthority && attackResult.DidDamage)
            {
                _grudgeHitReceivedCount++;

                //refresh/start countdown
                _tauntReadyTimer = 0; // forget about taunting

                _grudgeTimer = IsEnraged ? GrudgeRememberDurationEnraged.Get() : GrudgeRememberDurationNormal.Get();
            }
        }

        protected override void OnAttackAnticEnd()
        {
            // Steering runs only for the charge attack, at the moment its anticipation ends, and
            // only on the authority; replicas receive the velocity through the BossHenchmanCharge
            // message.
            if (ReferenceEquals(CurrentEnemyAttack, _chargeAttack))
            {
                // Charge Attack

                if (HasAuthority)
                {
                    // if locked onto the player, charge towards the player, but do not allow a charge direction outside of the angle range.
                    TurnToFace(Target);

                    // Without a target, or when standing exactly on it, the boss charges straight
                    // along its facing (unit X mirrored by facing).
                    Vector2 chargeDirection = Target != null && Target.Position2D != Position2D ? Vector2.Normalize(Target.Position2D - this.Position2D) : ParisMath.InvertFacing(Vector2.UnitX, IsFacingRight);
                    float chargeAngle = chargeDirection.Angle();
                    float chargeMaxAngleRad = ParisMath.DegreeToRadian(ChargeMaxAngle);
                    // Angles are compared in the 0 to 2 pi range. Facing right with 45 degrees
                    // (0.785 rad), a direction of 1.2 rad is clamped to 0.785 and one of 5.0 rad
                    // to 5.498 (2 pi - 0.785). Facing left, the angle is clamped to [2.356, 3.927]
                    // around pi.
                    if (IsFacingRight)
                    {
                        if (chargeAngle > chargeMaxAngleRad && chargeAngle < MathHelper.Pi)
                            // Clamp to the upper-right limit
                            chargeAngle = chargeMaxAngleRad;
                        else if (chargeAngle < (MathHelper.TwoPi - chargeMaxAngleRad) && chargeAngle > MathHelper.Pi)
                            // Clamp to the lower-right limit
                            chargeAngle = (MathHelper.TwoPi - chargeMaxAngleRad);
                    }
                    else
                    {
                        chargeAngle = ParisMath.Clamp(chargeAngle, MathHelper.Pi - chargeMaxAngleRad, MathHelper.Pi + chargeMaxAngleRad);
                    }
                    chargeDirection = ParisMath.Vector2FromAngle(chargeAngle);

                    // Velocity is the attack's displacement speed, scaled by the enrage factor,
                    // along the clamped direction. MaxSpeed is set equal so the charge runs at
                    // constant speed until something stops it.
                    BodyComponent.Displacement.Speed = (CurrentEnemyAttack.Displacement.Speed * (IsEnraged ? EnragedMovementSpeedFactor : 1)) * chargeDirection.ToVector3();
                    BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed;
                    SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.BossHenchmanCharge, new Vector2NetworkMessageExtraInfo(BodyComponent.Displacement.Speed.ToVector2()));
                }
            }
            base.OnAttackAnticEnd();
        }

        // Gets called both when attacking has ended naturally (OnStateAttackEnd) and by animation end (StateAttack's AnimationEnd).
        protected override void OnAttackEnd()
        {
            // Skipped on replicas and when the state already changed this frame, so the end logic
            // cannot override a transition made elsewhere.
            if (HasAuthority && !_fsm.HasChanged)
            {
                base.OnAttackEnd();

                if (_grudgeReactionActive)
                {
                    // A short fixed cooldown is applied before the follow-up, then the grudge flag
                    // is cleared so the follow-up does not chain again.
                    _attackCooldownTimer = GRUDGE_ATTACK_COOLDOWN;
                    StartPostGrudgeReaction();
                    _grudgeReactionActive = false;
                }
            }
        }

        protected void ApplyInterruptedAttackCooldown()
        {
            // The cooldown is only ever shortened, to the difficulty's interrupt value, so an
            // interrupted boss can act again sooner.
            _attackCooldownTimer = Math.Min(_attackCooldownTimer, ActionInterruptCooldown.Get(GameInfo.Singleton.DifficultySetting));
        }

        protected override void OnHurtEnd()
        {
            // The interrupted special is dropped. A pending grudge is started right away,
            // otherwise the boss returns to Idle; the interrupt cooldown applies in both cases,
            // and the base hurt-end handling is skipped.
            if (HasAuthority)
            {
                // clear action if doing one
                _specialCurrent = (byte) BossHenchmanAction.None;

                if (CanGrudgeOnHurtEnd)
                {
                    if (IsGrudgeReactionAvailable)
                    {
                        _roamer.AttackReady = false;
                        StartGrudgeReaction();
                    }
                    else
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    ApplyInterruptedAttackCooldown();
                    return;
                }
            }
            base.OnHurtEnd();
        }

        protected CombatRingSlot GetRandomSlot(IEnumerable<CombatRingSlot> slots)
        {
            // Returns null on replicas, without a target, or when IsSlotValid rejects every slot;
            // otherwise one valid slot chosen at random.
            if (HasAuthority && Target != null)
            {
                _slotChoices.Clear();
                foreach (var slot in slots)
                    if (IsSlotValid(slot))
                        _slotChoices.Add(slot);

                if (_slotChoices.Count <= 0)
                    return null;

                return _slotChoices[ParisMath.GetRandom(0, _slotChoices.Count - 1)];
            }

            return null;
        }

        protected void DetectPlayersInProximity()
        {
            _proximityNearbyPlayers.Clear();

            Rectangle zone = ProximityReactionZone.OffsetExt(Position);

            foreach (IPlayer player in this.Scene.Players.Values)
            {
                Player p = (Player) player;
                // Dead, knocked-out and off-screen players are ignored. The rest are tested by
                // their body collision box against the zone.
                if (!p.IsDead && !p.IsInStateKO && p.IsVisibleOnScreen)
                {
                    if (p.BodyComponent.GetCollisionAtWorldPos().Intersects(zone))
                        _proximityNearbyPlayers.Add(p);
                }
            }
        }

        protected void UpdateProximity(float deltaTime)
        {
            DetectPlayersInProximity();

            // Example with the default 0.24 s delay at 60 fps: the reaction arms on the 15th
            // consecutive frame with a player inside, and after a player leaves it stays armed for
            // 1 s.
            if (_proximityNearbyPlayers.Count > 0)
            {
                _proximityActivateTimer += deltaTime;
                _proximityClearTimer = 0;

                if (_proximityActivateTimer > ProximityReactionActivateDelay)
                {
                    // activate the proximity reaction / kick / yell at players
                    _proximityReactionReady = true;
                }
            }
            else
            {
                _proximityClearTimer += deltaTime;
                if (_proximityClearTimer >= ProximityClearDelay)
                {
                    _proximityActivateTimer = 0;
                    _proximityReactionReady = false;
                }
            }
        }

        protected virtual void StartAction(byte action)
        {
            if (!HasAuthority)
                return;

            // The current combat-ring slot is released before every action, including the ones
            // that return without doing anything.
            ReleaseCurrentSlot();

            switch (action)
            {
                default:
                    return;

                case (byte) BossHenchmanAction.StandardAttack:
                    {
                        UpdateTarget();

                        // When the roamer is already committed, or there is no target, the attack
                        // starts at once. Otherwise the closest attack slot is claimed and the
                        // boss either attacks from it or roams towards it.
                        if (!_roamer.AttackReady && Target != null)
                        {
                            // GetClosestSlot may find nothing, so the CombatRingSlot check below
                            // guards against a null slot.
                            AcquireSlot(GetClosestSlot(Target.CombatRing.GetSlotsOfType(CombatRingSlotType.Attack)));

                            //used to force recalculating RoamingTargetPosition
                            _roamer.ResetRoamingTargetPosition();

                            _currentAttackReach = GetAttackReach(_standardAttack);
                            _roamer.AttackReady = true;

                            // When the claimed slot is already within attack range the attack
                            // starts now. Otherwise the Roaming tick starts it later, once
                            // _roamer.AttackReady is set and the slot is in range.
                            if (Target != null && CombatRingSlot != null && IsTargetInAttackRange(CombatRingSlot.GetPosition(this).ToVector2()))
                            {
                                _fsm.ChangeState((byte) BossHenchmanState.StandardAttack);
                            }
                            else if (DoGrudgeEvenIfNotInRange && _grudgeTimer == 0)
                            {
                                _fsm.ChangeState((byte) BossHenchmanState.StandardAttack);
                            }
                            else if (!IsInRoamingState)
                            {
                                _fsm.ChangeState((byte) BossHenchmanState.Roaming);
                            }
                        }
                        else
                        {
                            // no slots available or no target, treat as a success
                            _fsm.ChangeState((byte) BossHenchmanState.StandardAttack);
                        }
                        return;
                    }

                case (byte) BossHenchmanAction.Charge:
                    {
                        // select a point ready to charge according to the area of the boss.
                        UpdateTarget();
                        // Charges start with a hop to a charge spot. A grudge-triggered charge
                        // avoids a side where the target would box the boss in.
                        StartHopToCharge(_grudgeReactionActive);
                        return;
                    }

                case (byte) BossHenchmanAction.Taunt:
                    {
                        _fsm.ChangeState((byte) BossHenchmanState.Taunt);
                        break;
                    }
            }
        }

        protected virtual void StopAction()
        {
            if (!HasAuthority)
                return;

            // The normal attack cooldown is skipped while a grudge is pending, so the grudge
            // reaction is not delayed.
            if (!IsGrudgeReactionAvailable)
                ApplyNormalAttackCooldown();

            switch (_currentPattern)
            {
                default:
                    return;

                case BossHenchmanPattern.Roam:

                    // Any action that ends while roaming counts here, a finished taunt included.
                    _standardAttackCount++;

                    if (_standardAttackCount >= RoamAttackCountBeforeSpecial && RoamAttackCountBeforeSpecial > 0)
                    {
                        ChangePattern(BossHenchmanPattern.SpecialAttack);
                        _standardAttackCount = 0;
                    }
                    else if (_standardAttackCount >= SuperSpecialAttackNormalRequirement && SuperSpecialAttackNormalRequirement > 0)
                    {
                        ChangePattern(BossHenchmanPattern.SuperSpecialAttack);
                        _standardAttackCount = 0;
                    }
                    else
                        ChangePattern(BossHenchmanPattern.Roam);
                    break;

                case BossHenchmanPattern.SpecialAttack:

                    // The set repeats while runs remain and no grudge is pending; _specialCurrent
                    // is kept, so the same special restarts after the repeat cooldown.
                    if (_specialAttackRepeatCounter < SpecialAttackRepeatCountCurrent && SpecialAttackRepeatCountCurrent > 0 && !IsGrudgeReactionAvailable)
                    {
                        _attackCooldownTimer = SpecialActionRepeatCooldown.Get(GameInfo.Singleton.DifficultySetting); // repeat cooldown
                    }
                    else
                    {
                        _specialCurrent = (byte) BossHenchmanAction.None;
                        _specialAttackRepeatCounter = 0;

                        _specialAttacksCompleted++;

                        // Example with the queue [3,2]: after 3 completed specials the super
                        // special fires and the queue becomes [2]; after 2 more the queue empties
                        // and is rerolled so that 2 cannot come first.
                        int superSpecialRequirement = SuperSpecialAttackRequirementCurrent;

                        if (_specialAttacksCompleted >= superSpecialRequirement && superSpecialRequirement > 0)
                        {
                            if (_superSpecialAttackRequirementRandomValues.Count > 0)
                            {
                                _superSpecialAttackRequirementRandomValues.RemoveAt(0);
                                if (_superSpecialAttackRequirementRandomValues.Count == 0)
                                    RollSuperSpecialAttackRequirementRandom(superSpecialRequirement);
                            }

                            _specialAttacksCompleted = 0;
                            ChangePattern(BossHenchmanPattern.SuperSpecialAttack);
                        }
                        else
                        {
                            ChangePattern(BossHenchmanPattern.Roam);
                        }
                    }
                    break;

                case BossHenchmanPattern.SuperSpecialAttack:
                    ChangePattern(BossHenchmanPattern.Roam);
                    break;
            }
        }

        /// <summary>
        /// The 3D overload also counts height difference towards the far-hop threshold.
        /// </summary>
        protected bool IsFarHop(Vector2 position, Vector2 dest) => Vector2.DistanceSquared(position, dest) >= FAR_HOP_DISTANCE_SQUARED;
        protected bool IsFarHop(Vector3 position, Vector3 dest) => Vector3.DistanceSquared(position, dest) >= FAR_HOP_DISTANCE_SQUARED;
        /// <summary>
        /// The enrage factor is floored at 0.01 so the division can never be by zero or a negative
        /// number.
        /// </summary>
        protected float GetEffectiveHopDuration(bool far) => (IsEnraged ? (HopDuration / Math.Max(EnragedMovementSpeedFactor, 0.01f)) : HopDuration) * (far ? FAR_HOP_DURATION_SCALE_FACTOR : 1);
        protected float GetEffectiveHopIntensity(bool far) => HopIntensity * (far ? FAR_HOP_INTENSITY_SCALE_FACTOR : 1);

        private Vector3 FindValidHopDestination(Vector2 dest)
        {
            // Falls back to the raw destination at height 0 only when the loop ends through the
            // height test; both failure paths return the current position instead.
            Vector3 adjustedDest = dest.ToVector3();

            HeightmapInfo heightmapInfo = HeightmapInfo.Empty;
            var failsafe = 50;
            var safeZoneCenter = AttackPositionCenter;
            // Each failed probe steps 8 units per axis towards the attack centre. Example: dest
            // (500,100) with centre (300,200) probes (492,108), then (484,116), and so on, for at
            // most 50 probes.
            var adjustment = new Vector2(Math.Sign(safeZoneCenter.X - dest.X), Math.Sign(safeZoneCenter.Y - dest.Y));
            do
            {
                heightmapInfo = RigidBody.FindFloorHeight3D(CollisionBox, dest);
                // A probe is accepted only when it has a floor flag and a real height (not
                // short.MaxValue); the hop then lands at that floor height.
                if ((heightmapInfo.Flag & PlayfieldFlag.FLOOR) != 0 && heightmapInfo.Height < short.MaxValue)
                {
                    adjustedDest = dest.ToVector3().WithZ(heightmapInfo.Height);
                    break;
                }

                dest += (adjustment * 8f);

                if (dest.Y < Math.Min(AttackPositionTopLeft.Y, AttackPositionTopRight.Y) && dest.Y > Math.Max(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y))
                {
                    Fail.Throw("Failed to find a valid hop dest (center).");
                    adjustedDest = Position;
                    break;
                }
            } while (--failsafe > 0);

            if (failsafe <= 0)
            {
                Fail.Throw("Failed to find a valid hop dest (failsafe).");
                adjustedDest = Position;
            }

            return adjustedDest;
        }

        protected void StartHop(byte nextAction, Vector2 dest)
        {
            _isHop3D = false;
            Vector3 adjustedDest = FindValidHopDestination(dest);
            bool far = IsFarHop(this.Position, adjustedDest);
            // The middle control point sits over the destination with Z reduced by the hop
            // intensity from the start height. Example: start Z 0 and intensity 300 give a control
            // Z of -300, or -450 for a far hop.
            _hopTween.Start(Position, adjustedDest, new Vector3(adjustedDest.X, adjustedDest.Y, this.Position.Z - GetEffectiveHopIntensity(far)), GetEffectiveHopDuration(far));

            StartHop(nextAction);
        }

        protected void StartHop(byte nextAction, Vector3 dest)
        {
            _isHop3D = true;
            bool far = IsFarHop(this.Position, dest);
            // For an explicit 3D destination the arc is measured from the larger of the start and
            // end Z values.
            _hopTween.Start(Position, dest, new Vector3(dest.X, dest.Y, Math.Max(Position.Z, dest.Z) - GetEffectiveHopIntensity(far)), GetEffectiveHopDuration(far));

            StartHop(nextAction);
        }

        private void StartHop(byte nextAction)
        {
            // Marks the hop for replication so the next packet carries its end point. Replicas
            // must use StartHopRemote, which neither sets this flag nor records a next action.
            Assert.Throw(HasAuthority, "Non-authoritative boss calling StartHop; see StartHopRemote.");
            _hopNextAction = nextAction;
            _replicateHop = true;
            _fsm.ChangeState((byte) BossHenchmanState.Hop);
        }

        protected void StartHopRemote(Vector2 dest)
        {
            // The replica recomputes the curve from its own position; it snaps the destination to
            // a floor in the 2D overload only.
            Vector3 adjustedDest = FindValidHopDestination(dest);
            bool far = IsFarHop(this.Position, adjustedDest);
            _hopTween.Start(Position, adjustedDest, new Vector3(adjustedDest.X, adjustedDest.Y, this.Position.Z - GetEffectiveHopIntensity(far)), GetEffectiveHopDuration(far));

            _fsm.ChangeState((byte) BossHenchmanState.Hop);
        }

        protected void StartHopRemote(Vector3 dest)
        {
            bool far = IsFarHop(this.Position, dest);
            _hopTween.Start(Position, dest, new Vector3(dest.X, dest.Y, Math.Max(Position.Z, dest.Z) - GetEffectiveHopIntensity(far)), GetEffectiveHopDuration(far));

            _fsm.ChangeState((byte) BossHenchmanState.Hop);
        }

        protected void StartHopToCharge(bool preventCorneringByPlayer)
        {
            Vector2 attackSpot = GetChargeAttackPosition(preventCorneringByPlayer);

            // When the charge spot is within 32 units, the hop is skipped and OnHopEnd is run
            // directly to begin the charge.
            if (Vector2.Distance(attackSpot, Position2D) <= 32)
            {
                _hopNextAction = (byte) BossHenchmanAction.Charge;
                OnHopEnd();
            }
            else
            {
                StartHop((byte) BossHenchmanAction.Charge, attackSpot);
            }
        }

        protected virtual void StopHop()
        {
            // Landing restores pushback and playfield collision, stops horizontal X motion, and
            // invalidates the rigid body so collision is recomputed from the new position.
            if (!_hopFinished)
            {
                AudioManager.Singleton.PlaySound(LandSound);

                _pushback.CanBePushedBack = true;
                _pushback.CanPushbackBeMirrored = true;

                BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;

                BodyComponent.Displacement.Enabled = true;
                BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(0);
                BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(0);
                Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);
                SpawnDustFX(
                    "Dustjumplanding",
                    "DustjumplandingBigcharacters",
                    -0.1f,
                    true);


                _hopFinished = true;
            }
        }

        protected virtual void OnHopEnd()
        {
            // A charge starts only on the authority. Other actions return to Idle unless something
            // already changed state this frame.
            switch (_hopNextAction)
            {
                case (byte) BossHenchmanAction.Charge:
                    if (HasAuthority)
                    {
                        _fsm.ChangeState((byte) BossHenchmanState.Charge);
                    }
                    break;

                default:
                    if (!_fsm.HasChanged)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
            }
        }

        // choose left or right
        protected virtual bool GetChargeAttackSide(float attackSideLeft, float attackSideRight, bool preventCorneringByPlayer)
        {
            // Picks the side whose X is closer. Example: boss at X 250, left 100, right 500 gives
            // left (150 against 250); with a target at X 150, within 96 of the left side, it
            // switches to the right.
            Vector3 pos = Position;

            bool leftIsCloser = Math.Abs(pos.X - attackSideLeft) < Math.Abs(pos.X - attackSideRight);

            if (preventCorneringByPlayer && Target != null)
            {
                float attackPositinX = leftIsCloser ? attackSideLeft : attackSideRight;
                if ((Math.Abs(attackPositinX - Target.Position.X) < CHARGE_SPOT_REQUIRED_PLAYER_DISTANCE_FROM_CORNER))
                {
                    leftIsCloser = !leftIsCloser; // pick opposite side
                }
            }
            return leftIsCloser;
        }


        protected Vector2 GetChargeAttackPosition(bool preventCorneringByPlayer)
        {
            Vector3 pos = Position;

            // Charge row height follows the target's Y, clamped between the highest top corner and
            // the lowest bottom corner.
            float attackSpotY = ParisMath.Clamp(Target != null ? Target.Position.Y : pos.Y, Math.Min(AttackPositionTopLeft.Y, AttackPositionTopRight.Y), Math.Max(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y));

            // Each side is interpolated along its own edge; the Max(...,1) keeps the divisor
            // positive when a bottom corner is not below its top. Example: TL(100,50), BL(80,250)
            // and Y 150 give t 0.5, so left X = 90.
            float normalizedAttackSpotY = ParisMath.Clamp((attackSpotY - AttackPositionTopLeft.Y) / Math.Max(AttackPositionBottomLeft.Y - AttackPositionTopLeft.Y, 1), 0, 1);
            float normalizedAttackSpotY2 = ParisMath.Clamp((attackSpotY - AttackPositionTopRight.Y) / Math.Max(AttackPositionBottomRight.Y - AttackPositionTopRight.Y, 1), 0, 1);

            float attackSideLeft = MathHelper.Lerp(AttackPositionTopLeft.X, AttackPositionBottomLeft.X, normalizedAttackSpotY);
            float attackSideRight = MathHelper.Lerp(AttackPositionTopRight.X, AttackPositionBottomRight.X, normalizedAttackSpotY2);

            bool useLeft = GetChargeAttackSide(attackSideLeft, attackSideRight, preventCorneringByPlayer);

            return new Vector2((useLeft ? attackSideLeft : attackSideRight), attackSpotY);
        }

        protected virtual void OnChargeHitWall()
        {
            // On the authority a wall hit turns the charge into a bounce; StateCharge calls this
            // only during the Delivery phase.
            if (HasAuthority)
                _fsm.ChangeState((byte) BossHenchmanState.ChargeBounce);
        }

        public virtual void StartChargeBackfire()
        {
            // Public so outside code can stun the boss when its charge lands on a teammate; only
            // the authority acts on it.
            if (HasAuthority)
                _fsm.ChangeState((byte) BossHenchmanState.ChargeBackfire);
        }

        public virtual float GetCurrentActionTimeEstimate()
        {
            // Returns the seconds probably left in the current action, 0 when the boss is free
            // (Roaming, Idle), and float.MaxValue for any other state. Example: anims of 0.8 s and
            // 0.4 s, a loop timer of 0.5 s and 0.6 s elapsed leave 1.1 s.
            byte state = _fsm.CurrentState;
            switch (state)
            {
                case (byte) BossHenchmanState.StandardAttack:
                    // taking more than this + provided threshold is unlikely
                    float standardAttackDur =
                        (string.IsNullOrEmpty(_standardAttack.Anim) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_standardAttack.Anim)))
                        + (_attackLoopTimer ?? 0)
                        + (string.IsNullOrEmpty(_standardAttack.AnimRecovery) ? 0 : Animator.GetAnimationDuration(Animator.GetAnimationByName(_standardAttack.AnimRecovery)));
                    return Math.Max(standardAttackDur - _stateTimeElapsed, 0);

                case (byte) BossHenchmanState.Taunt:
                    float tauntDur = TauntAnim.IsEmpty ? 0 : Animator.GetAnimationDuration(TauntAnim.GetAnimID());
                    return Math.Max(tauntDur - _stateTimeElapsed, 0);

                case (byte) BossHenchmanState.Charge:
                    // taking more than this + provided threshold is unlikely
                    return Math.Max(3.5f + ChargeRecoveryLoopDuration - _stateTimeElapsed, 0);

                case (byte) BossHenchmanState.ChargeBounce:
                    // taking more than this + provided threshold is unlikely
                    return Math.Max(1 + ChargeRecoveryLoopDuration - _stateTimeElapsed, 0);

                case (byte) BossHenchmanState.ChargeBackfire:
                    // taking more than this + provided threshold is unlikely
                    return Math.Max(ChargeBackfireStunDuration - _stateTimeElapsed, 0);

                case (byte) BossHenchmanState.Roaming:
                    // unknown
                    return 0;

                case (byte)EnemyState.Idle:
                    return 0;

                default:
                    return float.MaxValue;
            }
        }

        void ResetTeamUp()
        {
            _teamUpPreparing = false;
            // byte.MaxValue is the "none" marker that UpdateTeamUp tests before changing state.
            _teamUpLeaderState = byte.MaxValue;
            _teamUpAssistant = null;
            _teamUpAssistAction = byte.MaxValue;
            _teamUpWaitTimer = 0;
            _teamUpLeaderFallbackState = byte.MaxValue;
        }

        protected void StartTeamUpRequest(byte leaderState, BossHenchman assistant, byte assistAction, float waitDuration, byte leaderFallbackState)
        {
            // Only records the request; UpdateTeamUp, called from Idle and Roaming ticks, resolves
            // it.
            if (!HasAuthority)
                return;

            _teamUpPreparing = true;
            _teamUpLeaderState = leaderState;
            _teamUpAssistant = assistant;
            _teamUpAssistAction = assistAction;
            _teamUpWaitTimer = waitDuration;
            _teamUpLeaderFallbackState = leaderFallbackState;
        }

        // only call this if teamup system is running, it returns true if it is occupied running.
        protected bool UpdateTeamUp(float deltaTime)
        {
            Assert.Throw(HasAuthority, "Non-authoritative UpdateTeamUp.");

            // Returns true only on the frame the request resolves, either way: success moves to
            // the leader state and starts the partner's assist, while a timeout moves to the
            // fallback state. While still waiting it returns false.
            if (_teamUpPreparing)
            {
                _teamUpWaitTimer -= deltaTime;

                if (_teamUpAssistant != null && _teamUpAssistant.IsAvailableForTeamAssist(_teamUpAssistAction))
                {
                    // request succeeded

                    if (_teamUpLeaderState != byte.MaxValue)
                        _fsm.ChangeState(_teamUpLeaderState);
                    _teamUpAssistant.StartTeamAssist(_teamUpAssistAction);
                    _teamUpPreparing = false;
                    return true;
                }
                else if (_teamUpWaitTimer <= 0)
                {
                    // request failed

                    if (_teamUpLeaderFallbackState != byte.MaxValue)
                        _fsm.ChangeState(_teamUpLeaderFallbackState);
                    _teamUpPreparing = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// By default no boss ever accepts an assist, so requests to it can only time out.
        /// </summary>
        public virtual bool IsAvailableForTeamAssist(byte action) => false;

        public virtual void StartTeamAssist(byte action) { }

        protected bool HandleTaunt()
        {
            // Taunts are started only by the authority, while the ready timer is positive.
            if (HasAuthority && _tauntReadyTimer > 0)
            {
                StartAction((byte) BossHenchmanAction.Taunt);
                return true;
            }
            return false;
        }

        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            // The field order here must match ReadPacketInternal exactly: grudge flag, hop flag,
            // optional hop end, then the base data.
            packetWriter.Write(_grudgeReactionActive);

            // A hop is sent only while its tween is still running. The flags are cleared after
            // writing, so each hop goes out in one packet.
            bool replicateHop = !_hopTween.Finished && _replicateHop;
            packetWriter.Write(replicateHop);
            if (replicateHop)
            {
                NetworkHelper.Write(packetWriter, _hopTween.CurveEnd);
            }
            _replicateHop = false;
            _forceUpdateNetwork = false;

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            _grudgeReactionActive = packetReader.ReadBoolean();

            bool replicateHop = packetReader.ReadBoolean();
            if (replicateHop)
            {
                Vector3 dest = NetworkHelper.ReadVector3(packetReader);
                // The replica starts its own hop from its current position to the received end
                // point.
                StartHopRemote(dest);
            }

            base.ReadPacketInternal(packetReader, forGameSync);
        }


        #region Debug

        public override void LogDump()
        {
            base.LogDump();
        }

        #endregion


        #region States

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (!IsTurningAround)
                    {
                        // The idle animation is restarted when its name or enraged play speed is
                        // off, unless the boss is mid-turn.
                        if (Animator.CurrentAnimationName != GetIdleAnim() || (IsEnraged && Animator.PlaySpeed != EnragedMovementSpeedFactor))
                        {
                            PlayAnimation(GetIdleAnim(), false, IsEnraged ? EnragedMovementSpeedFactor : 1);
                        }
                    }
                    if (HasAuthority)
                    {
                        // On the authority, Idle is a pass-through while roaming; otherwise a
                        // pending taunt comes first, then team-up resolution.
                        if (_currentPattern == BossHenchmanPattern.Roam)
                        {
                            _fsm.ChangeState((byte) BossHenchmanState.Roaming);
                            return;
                        }

                        if (HandleTaunt())
                            return;

                        // if someone's still teaming up, a new action cannot be requested.
                        if (UpdateTeamUp(deltaTime))
                            return;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // Leaving Idle restores normal animation speed in case enrage had raised it.
                    SetAnimationSpeed(1);
                    break;

                default:
                    break;
            }

            base.StateIdle(stateStep, deltaTime);
        }

        protected virtual void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _roamer.StartRoaming();
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);
                    break;

                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        // A roam timeout switches the pattern to SpecialAttack; the checks below
                        // then run in order: grudge, taunt, team-up and TryStartAttack.
                        if (IsRoamTimedOut && _currentPattern == BossHenchmanPattern.Roam)
                        {
                            // special attack during roaming as priority over grudge reaction or proximity reaction
                            ChangePattern(BossHenchmanPattern.SpecialAttack);
                        }

                        if (IsGrudgeReactionAvailable)
                        {
                            StartGrudgeReaction();
                            break;
                        }

                        if (HandleTaunt())
                            return;

                        // someone's still teaming up
                        if (UpdateTeamUp(deltaTime))
                            return;

                        if (TryStartAttack(false))
                        {
                            SelectAttack();
                            return;
                        }

                        // Once the roamer is committed and the claimed slot is within attack
                        // range, seeking stops and the standard attack begins.
                        if (_roamer.AttackReady && Target != null && CombatRingSlot != null && IsTargetInAttackRange(CombatRingSlot.GetPosition(this).ToVector2()))
                        {
                            SetSeekDestination(null);
                            _fsm.ChangeState((byte) BossHenchmanState.StandardAttack);
                            break;
                        }
                    }

                    // Both walk speed and acceleration are scaled by the enrage factor and the
                    // current movement factor.
                    _roamer.UpdateRoaming(deltaTime, WalkSpeed * (IsEnraged ? EnragedMovementSpeedFactor : 1) * CurrentMovementSpeedFactor, WalkAcceleration * (IsEnraged ? EnragedMovementSpeedFactor : 1) * CurrentMovementSpeedFactor);

                    if (_seekDestination.HasValue)
                    {
                        if (IsEnraged)
                            SetAnimationSpeed(Animator.PlaySpeed * EnragedMovementSpeedFactor);

                        if (Target != null)
                        {
                            float seekTargetDistSqr = Vector2.DistanceSquared(Position2D, Target.Position2D);

                            // A negative AlwaysFaceTargetDist means always face the target while
                            // seeking; otherwise only within that distance.
                            if (AlwaysFaceTargetDist < 0 || seekTargetDistSqr < _alwaysFaceTargetDistSqr)
                            {
                                TryTurnToFace(Target);
                                break;
                            }
                        }
                    }
                    else
                    {
                        SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);
                    }
                    break;


                case FSM.StateStep.Destructor:
                    // Leaving Roaming stops the roamer and empties the slot scratch list.
                    _roamer.StopRoaming();
                    _slotChoices.Clear();
                    break;
            }
        }

        protected virtual void StateTaunt(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Horizontal motion is cleared and only gravity is kept, so the boss taunts in
                    // place.
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                    BodyComponent.Displacement.Speed = new Vector3(0, 0, GravityMaxSpeed);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

                    PlayAnimation(TauntAnim.ID, false, 1f);
                    _stateTimeElapsed = 0;
                    break;

                case FSM.StateStep.Tick:

                    _stateTimeElapsed += deltaTime;

                    // The taunt ends when its animation finishes; on the authority a pending
                    // grudge cuts it short.
                    if (Animator.Finished) // exit taunt
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                        break;
                    }

                    // interrupt taunt
                    if (HasAuthority && IsGrudgeReactionAvailable)
                    {
                        StartGrudgeReaction();
                        break;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // StopAction counts the taunt as a finished action, then the taunt cooldown is
                    // started and any pending taunt request is forgotten.
                    StopAction();

                    _tauntCooldownTimer = TauntCooldown;
                    _tauntReadyTimer = 0;
                    break;
            }
        }

        protected virtual void StateHop(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // During a hop the boss cannot be pushed or moved by client attacks, and it is
                    // armoured until the state exits.
                    CanBeMovedByClientAttack = false;

                    _pushback.CanBePushedBack = false;
                    _pushback.CanPushbackBeMirrored = false;

                    _hopFinished = false;

                    _localTimer = 0;

                    // The boss turns towards the landing spot only for hops that move more than 32
                    // units horizontally.
                    if (MathF.Abs(_hopTween.CurveStart.X - _hopTween.CurveEnd.X) > 32)
                    {
                        HorizontalFlipped = ParisMath.GetFlipToTarget(_hopTween.CurveStart, _hopTween.CurveEnd);
                    }

                    // Tick tells the wind-up apart by the animation name and holds the tween while
                    // it plays; if both names were equal the tween would never advance.
                    Assert.Throw(GetJumpAnticAnim() != GetJumpUpAnim(), "[{0}] Animations for JumpAntic and JumpUp ({1}) cannot be the same for Hop to work.", Name, GetJumpAnticAnim());
                    if (Animator.HasAnimationByName(GetJumpAnticAnim()))
                    {
                        PlayAnimation(GetJumpAnticAnim(), false);
                    }
                    else
                    {
                        if (!IsFlying)
                        {
                            FX jumpdustVFX = (FX) GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + .1f, Position.Z));
                            jumpdustVFX.PlayAnimation("DustJump", false);
                            jumpdustVFX.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;
                        }
                        PlayAnimation(GetJumpUpAnim());
                    }
                    HasArmor = true;
                    break;

                case FSM.StateStep.Tick:
                    // After the tween ends, a land animation is played if the boss has one
                    // (StopHop runs first) and OnHopEnd runs while it is current; without one,
                    // OnHopEnd runs immediately.
                    if (_hopTween.Finished)
                    {
                        string landAnim = GetLandAnim();
                        if (Animator.CurrentAnimationName == landAnim)
                        {
                            OnHopEnd();
                        }
                        else if (Animator.HasAnimationByName(landAnim))
                        {
                            StopHop();
                            PlayAnimation(landAnim, false);
                        }
                        else
                        {
                            OnHopEnd();
                        }
                    }
                    else
                    {
                        if (Animator.CurrentAnimationName != GetJumpAnticAnim())
                        {
                            _hopTween.Tick(deltaTime);
                        }

                        // Past the midpoint of the tween the rising animation gives way to the
                        // peak, or to the fall when there is no peak animation.
                        if (_hopTween.Progress >= .5f && Animator.CurrentAnimationName == GetJumpUpAnim())
                        {
                            if (Animator.HasAnimationByName(GetJumpPeakAnim()))
                            {
                                PlayAnimation(GetJumpPeakAnim(), false);
                            }
                            else if (Animator.HasAnimationByName(GetJumpFallAnim()))
                            {
                                PlayAnimation(GetJumpFallAnim(), false);
                            }
                        }
                        else if (Animator.Finished)
                        {
                            if (Animator.CurrentAnimationName == GetJumpAnticAnim())
                            {
                                //new jump up animation
                                PlayAnimation(GetJumpUpAnim(), false);

                                if (!IsFlying)
                                {
                                    //dust jump vfx
                                    FX jumpdustVFX = (FX) GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + .1f, Position.Z));
                                    jumpdustVFX.PlayAnimation("DustJump", false);
                                    jumpdustVFX.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;
                                }
                            }
                            else if (Animator.CurrentAnimationName == GetJumpPeakAnim())
                            {
                                // trigger jump fall animation
                                PlayAnimation(GetJumpFallAnim(), false);
                            }
                        }
                        // The boss position is taken from the tween every tick, so physics does
                        // not move it during the hop.
                        Position = _hopTween.Position;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    HasArmor = false;
                    CanBeMovedByClientAttack = true;
                    // StopHop is guarded by _hopFinished, so calling it here does nothing if the
                    // landing already ran it.
                    StopHop();
                    break;
            }
        }

        protected virtual void StateStandardAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Armour is granted only for grudge-triggered standard attacks.
                    if (_grudgeReactionActive)
                    {
                        HasArmor = true;
                    }
                    CurrentEnemyAttack = _standardAttack;
                    _stateTimeElapsed = 0;
                    _roamer.AttackReady = false;
                    break;

                case FSM.StateStep.Tick:
                    _stateTimeElapsed += deltaTime;
                    break;

                case FSM.StateStep.Destructor:
                    // StopAction runs on every exit, interrupted or not, so the pattern always
                    // advances.
                    StopAction();
                    HasArmor = false;
                    break;
            }

            // The base attack logic runs after this switch, so its constructor already sees
            // CurrentEnemyAttack set.
            BaseStateAttack(stateStep, deltaTime);
        }

        protected virtual void StateCharge(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                // The horizontal parts of acceleration and speed are zeroed; OnAttackAnticEnd sets
                // the charge velocity later. Playfield collision is turned on so wall hits
                // register.
                case FSM.StateStep.Constructor:
                    CanBeMovedByClientAttack = false;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;

                    CanFriendlyFire = true;
                    CurrentEnemyAttack = _chargeAttack;

                    // When the flag is set, the target is refreshed once here and the flag is
                    // cleared.
                    if (_chargePreventUpdateTarget)
                    {
                        UpdateTarget();
                        _chargePreventUpdateTarget = false;
                    }

                    if (HasAuthority)
                        TurnToFace(Target);

                    _attackLoopTimer = null;
                    BodyComponent.Displacement.Acceleration *= Vector3.UnitZ;
                    BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;

                    _stateTimeElapsed = 0;

                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);
                    break;

                case FSM.StateStep.Tick:

                    _stateTimeElapsed += deltaTime;

                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);

                    if (HasAuthority)
                    {
                        // A wall or camera-edge collision only counts during the Delivery phase,
                        // so wind-up and recovery cannot trigger a bounce.
                        if (BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.CameraCollision.X != 0)
                        {
                            if (_currentAttackState == AttackStates.Delivery)
                            {
                                OnChargeHitWall();
                                return;
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                    CanBeMovedByClientAttack = true;
                    CanFriendlyFire = false;

                    SetAnimationSpeed(1);

                    // StopAction is skipped when the boss goes on to ChargeBounce, whose own exit
                    // calls it, so each charge advances the pattern once.
                    if (_fsm.NextState != (byte) BossHenchmanState.ChargeBounce)
                        StopAction();
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        // play collision anim for falling into a wall, and followed by an anim loop, and wait a set time to expire before returning to idle.

        protected void StateChargeBounce(FSM.StateStep stateStep, float deltaTime)
        {
            // The boss faces based on which side of the attack centre it is on and is knocked back
            // along that facing. Camera shake, sound and a wall spark at the leading edge of its
            // body box mark the impact.
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    HorizontalFlipped = Position.X < AttackPositionCenter.X;
                    BodyComponent.Displacement.Speed = new Vector3(GroundHorizontalBounce.Speed * (-HorizontalValue), 0, GroundVerticalBounce.Speed);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(GroundHorizontalBounce.Deceleration, 0, GravityAcceleration);

                    PlayAnimation(ChargeImpactAnim.ID);

                    AudioManager.Singleton.PlaySound(ChargeImpactSound);

                    Scene.ApplyGeneralCameraShake(new Vector2(3, 3), .15f);

                    Rectangle bodyBoundingBox = BodyComponent.GetCollisionAtWorldPos();
                    FX impactFx = (FX) GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitVFXPath, new Vector3(IsFacingRight ? bodyBoundingBox.Right : bodyBoundingBox.Left, Position.Y - 0.1f, Position.Z + HitSparkWallOffsetZ));
                    impactFx.PlayAnimation("Hitsparkwall");
                    impactFx.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;

                    _stateTimeElapsed = 0;
                    _localTimer = 0;
                    break;

                case FSM.StateStep.Tick:

                    _stateTimeElapsed += deltaTime;

                    // The recovery animation starts once the boss lands; the state exits when the
                    // loop time has passed and the animation has finished.
                    if (OnGround && Animator.CurrentAnimationName != ChargeRecoveryAnim.ID)
                    {
                        Assert.Throw(ChargeRecoveryAnim.IsValid, "Boss " + Name + " in ChargeBounce state bu has ChargeRecoveryAnim is not valid.");
                        PlayAnimation(ChargeRecoveryAnim.ID);
                    }


                    if (Animator.CurrentAnimationName == ChargeRecoveryAnim.ID)
                    {
                        _localTimer += deltaTime;

                        if (_localTimer >= ChargeRecoveryLoopDuration && Animator.Finished)
                            _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;

                case FSM.StateStep.Destructor:
                    StopAction();
                    break;
            }
        }

        protected void StateChargeBackfire(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                // Horizontal speed is cut and only gravity kept; the recovery animation plays for
                // a fixed stun of ChargeBackfireStunDuration before Idle.
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);

                    _stateTimeElapsed = 0;
                    _localTimer = 0;

                    PlayAnimation(ChargeRecoveryAnim.ID);
                    break;

                case FSM.StateStep.Tick:

                    _stateTimeElapsed += deltaTime;

                    _localTimer += deltaTime;

                    if (_localTimer >= ChargeBackfireStunDuration)
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    break;
            }
        }

        protected void StateFriendlyFire(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                // This state sets no animation itself; it returns to Idle when whatever is playing
                // finishes, and StopAction runs on exit.
                case FSM.StateStep.Tick:
                    if (Animator.Finished)
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    break;

                case FSM.StateStep.Destructor:
                    StopAction();
                    break;
            }
        }

        #endregion
    }
}
