/*
 * Drives a boss vehicle enemy that carries a separate passenger animation layer, used for the
 * passenger's attacks and taunts. The vehicle roams among points derived from
 * AttackPositionTopRight and AttackPositionBottomRight. Behavior runs on a finite-state machine.
 * Actions chosen by the authoritative peer enter through StartAction, usually pass through the
 * MoveToPosition state, and reach their attack state via DoneMoveToPosition. Passenger animation
 * messages fire projectiles, start the out-of-control slalom or launch the roll-over. Roam, slalom
 * and move-target changes are flagged, written once per change by WritePacketInternal and replayed
 * by ReadPacketInternal, so other peers steer the vehicle the same way. The intro, the
 * mid-cutscene entry and exit, and a two-stage death that drives the vehicle off screen are
 * timer-driven states of their own.
 */
using Engine = CalteRia;
using Microsoft.Xna.Framework;
using Paris.Game.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Helper;
using Paris.Game.Actor.Camera;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Helper;
using Paris.System.Input;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using static CalteRia.GameObjectAttributes;

namespace Paris.Game.Actor
{
    public class Tenderizer : BossHenchman, ICutsceneController
    {
        /// <summary>
        /// Roam points are indexed 0..3; GetTenderizerRoamPosition wraps any index with
        /// PositiveModulo, so stepping past either end loops around, for example -1 becomes 3.
        /// </summary>
        private const int TENDERIZER_ROAM_POSITION_COUNT = 4;

        /// <summary>
        /// Number of slalom points used by the out-of-control attack. Indices are wrapped to 0..4,
        /// which also lets the index be sent over the network as a single byte.
        /// </summary>
        private const int OUT_OF_CONTROL_POSITION_COUNT = 5;
        /// <summary>
        /// Vertical max speed beyond which UpdateMovementAnimation picks the upward or downward
        /// animation; anything between -15 and 15 keeps the forward animation.
        /// </summary>
        private const float MOVE_ANIM_VERTICAL_SPEED_THRESHOLD = 15f;
        /// <summary>
        /// Message names that PassengerAnimationMessageReceived compares against the messages
        /// raised by the passenger animator.
        /// </summary>
        private const string ANIMATION_MESSAGE_OUT_OF_CONTROL = "OutOfControl";

        private const string ANIMATION_MESSAGE_START_ROLL_OVER = "StartRollOver";

        protected const string CATEGORY_CLASS_BOSS_TENDERIZER_ROAM = "Class - Boss - Tenderizer Roam";
        protected const string CATEGORY_INSTANCE_BOSS_TENDERIZER_ROAM = "Instance - Boss - Tenderizer Roam";
        protected const string CATEGORY_CLASS_BOSS_DEFENSE = "Class - Boss - Defense";
        protected const string CATEGORY_CLASS_BOSS_OUT_OF_CONTROL = "Class - Boss - Out Of Control";
        protected const string CATEGORY_CLASS_BOSS_MACHINE_GUN = "Class - Boss - Machine Gun";
        protected const string CATEGORY_CLASS_BOSS_DYNAMITE = "Class - Boss - Dynamite";
        protected const string CATEGORY_CLASS_BOSS_ROLL_OVER = "Class - Boss - Roll Over";

        /// <summary>
        /// Proximity and grudge reactions are only offered while the vehicle's X lies within this
        /// distance of _roamCounterZoneX. For example, with a zone X of 400 they are allowed from X
        /// 368 to 432.
        /// </summary>
        private const float ROAM_COUNTER_ZONE_THRESHOLD = 32;

        /// <summary>
        /// These values share one switch with BossHenchmanAction.StandardAttack and Charge in
        /// StartAction, so they must not equal those values. Start and End bracket the range 4..7,
        /// with End one past RollOver.
        /// </summary>
        public enum TenderizerAction : int
        {
            OutOfControl = 4,
            MachineGun = 5,
            Dynamite = 6,
            RollOver = 7,

            Start = OutOfControl,
            End = RollOver + 1
        }

        /// <summary>
        /// Cast to byte for _fsm.ChangeState, SetState and comparisons against _fsm.NextState.
        /// Custom is one past the last state defined here.
        /// </summary>
        private enum TenderizerState : int
        {
            MoveToPosition = 28,
            OutOfControl = 29,
            MachineGun = 30,
            Dynamite = 31,
            PreRollOver = 32,
            RollOver = 33,

            MidCutsceneStart = 34,
            MidCutsceneEnd = 35,

            Custom = 36
        }

        /// <summary>
        /// Entered on _bossDeathFSM once the staggering shake has run out; see
        /// BossDeathStateStaggering.
        /// </summary>
        private enum TenderizerDeathState : int
        {
            FlyOff = 4
        }

        /// <summary>
        /// Camera shake amplitudes for the mid-cutscene variant: the light value is used for the
        /// first MID_CUTSCENE_SHAKE_LIGHT_DURATION seconds of the shake window, and the stronger
        /// value after that.
        /// </summary>
        private static readonly Vector2 MID_CUTSCENE_SHAKE_INTENSITY_LIGHT = new Vector2(3, 3);
        private static readonly Vector2 MID_CUTSCENE_SHAKE_INTENSITY = new Vector2(5, 5);
        /// <summary>
        /// The vehicle starts sliding in 1.5 s after MidCutsceneStart begins and arrives 2 s later.
        /// </summary>
        private const float MID_CUTSCENE_MOVE_IN_DELAY = 1.5f;
        private const float MID_CUTSCENE_MOVE_IN_DURATION = 2;

        /// <summary>
        /// Shake timeline on on-screen time: the shake runs from 8.4 s to 16.4 s, is light until
        /// 9.4 s, and a new pulse is applied every 0.1 s.
        /// </summary>
        private const float MID_CUTSCENE_SHAKE_DELAY = 8.4f;
        private const float MID_CUTSCENE_SHAKE_TOTAL_DURATION = 8;
        private const float MID_CUTSCENE_SHAKE_LIGHT_DURATION = 1;
        private const float MID_CUTSCENE_SHAKE_INTERVAL = 0.1f;

        /// <summary>
        /// On exit, the vehicle waits 1 s and then eases off screen over 2 s before despawning.
        /// </summary>
        private const float MID_CUTSCENE_MOVE_OUT_DELAY = 1;
        private const float MID_CUTSCENE_MOVE_OUT_DURATION = 2;

        /// <summary>
        /// The normal intro starts the slide-in 1.5 s after the state begins, so the vehicle
        /// reaches its place at 3.5 s.
        /// </summary>
        private const float BOSS_INTRO_MOVE_IN_DELAY = 1.5f;
        private const float BOSS_INTRO_MOVE_IN_DURATION = 2;

        /// <summary>
        /// Dust emitters: one pooled effect is spawned per anchor named "Spawn1" to "Spawn3" on the
        /// vehicle animation, from a pool sized for 12 instances.
        /// </summary>
        public const string PARTICLE_FX_PATH = "FX\\TenderizerDust";
        public const string PARTICLE_FX_ANCHOR_PREFIX = "Spawn";
        public const int PARTICLE_FX_SPAWNER_COUNT = 3;
        public const int PARTICLE_FX_POOL_CAPACITY = 12;

        /// <summary>
        /// Number of slalom legs before braking. With 8 legs over 5 points, the path wraps past the
        /// end of the point list.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_OUT_OF_CONTROL)]
        [Description("Number of times to repeat the out-of-control attack")]
        public int OutOfControlStepCount { get; set; } = 8;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_OUT_OF_CONTROL)]
        [Description("Max speed of the out-of-control attack")]
        public float OutOfControlSpeedMax { get; set; } = 300;

        /// <summary>
        /// Used only for the first leg, started in StartOutOfControl; every later leg uses
        /// OutOfControlAcceleration.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_OUT_OF_CONTROL)]
        [Description("Acceleration during the out-of-control attack")]
        public float OutOfControlFirstAcceleration { get; set; } = 300;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_OUT_OF_CONTROL)]
        [Description("Acceleration during the out-of-control attack")]
        public float OutOfControlAcceleration { get; set; } = 1200;

        /// <summary>
        /// Once braking starts, OutOfControlMoveToward targets a max speed of 0 using this rate.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_OUT_OF_CONTROL)]
        [Description("Deceleration as out-of-control attack is stopping")]
        public float OutOfControlDeceleration { get; set; } = 1200;

        /// <summary>
        /// The machine gun attack timer is this count multiplied by the duration of the attack's
        /// loop animation. For example, 8 loops of a 0.5 s animation give 4 s.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_MACHINE_GUN)]
        [Description("Number of loops of the machine gun animation.")]
        public int MachineGunLoopCount { get; set; } = 8;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_MACHINE_GUN)]
        [Description("Speed during the machine gun attack.")]
        public float MachineGunMoveSpeed { get; set; } = 90f;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_MACHINE_GUN)]
        [Description("Acceleration during the machine gun attack.")]
        public float MachineGunMoveAccel { get; set; } = 240f;

        /// <summary>
        /// Number of dynamite throws per dynamite action. Each throw moves to the next of three
        /// shuffled points, wrapping if the count exceeds three.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_DYNAMITE)]
        [Description("Number of dynamite sticks to throw.")]
        public int DynamiteProjectileCount { get; set; } = 3;

        /// <summary>
        /// Each reflection off a horizontal or vertical bound counts as one bounce. After this
        /// many, the roll-over returns to Idle.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROLL_OVER)]
        [Description("Number of bounces to do in their roll-over attack.")]
        public int RollOverBounceCount { get; set; } = 6;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROLL_OVER)]
        [Description("Speed of the roll-over attack")]
        public float RollOverSpeedMax { get; set; } = 250;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_ROLL_OVER)]
        [Description("Acceleration of the roll-over attack")]
        public float RollOverAcceleration { get; set; } = 400;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND)]
        [Description("")]
        public SoundID RollSound { get; set; } = new SoundID();

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND)]
        [Description("")]
        public SoundID RollOverStartSound { get; set; } = new SoundID("Tenderizer_TireScreech");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND)]
        [Description("")]
        public SoundID RollOverHitSound { get; set; } = new SoundID("Tenderizer_AttackHit");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND)]
        [Description("")]
        public SoundID RollOverAttackSoundLoop { get; set; } = new SoundID("Tenderizer_RollAttack");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND)]
        [Description("")]
        public SoundID RollOverAttackHitWallSound { get; set; } = new SoundID("Tenderizer_WallHit");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND)]
        [Description("")]
        public float RollSoundFadeInTime { get; set; } = 1;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND)]
        [Description("")]
        public float RollSoundFadeOutTime { get; set; } = 1;

        /// <summary>
        /// Applied as X and Y acceleration when arriving at a destination and during standard or
        /// dynamite attacks, so the vehicle comes to a quick stop.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_TENDERIZER_ROAM)]
        [Description("")]
        public float BrakeDeceleration { get; set; } = 1600f;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID TenderizerMoveForwardAnim { get; set; } = new AnimationID("Tt4x4movingforward");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID TenderizerMoveUpwardAnim { get; set; } = new AnimationID("Tt4x4movingupward");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID TenderizerMoveDownwardAnim { get; set; } = new AnimationID("Tt4x4movingdownward");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID TenderizerOutOfControlAnim { get; set; } = new AnimationID("Tt4x4rollover");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID PassengerOutOfControlAnticAnim { get; set; } = new AnimationID("Outofcontrolantic");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID PassengerOutOfControlActiveAnim { get; set; } = new AnimationID("Outofcontrolactive");
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID PassengerRollOverTauntAnticAnim { get; set; } = new AnimationID("Tauntantic");

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID PassengerRollOverTauntActiveAnim { get; set; } = new AnimationID("Tauntloop");

        /// <summary>
        /// Number of completed taunt-loop plays before the taunt end animation, used both in the
        /// intro and in PreRollOver. This is a plain field without the editor attributes used
        /// above.
        /// </summary>
        public int PassengerRollOverTauntActiveLoopCount = 3;

        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public AnimationID PassengerRollOverTauntEndAnim { get; set; } = new AnimationID("Tauntend");

        [ActorPath("FX", typeof(FX))]
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public string TenderizerDeathFXPath = "FX\\TenderizerDeath";

        [ActorPath("FX", typeof(FX))]
        [GameObjectAttributes(PropertyScope.Class)]
        [Category(CATEGORY_CLASS_ANIMATION)]
        [Description("")]
        public string TenderizerDeathFXPath2 = "FX\\TenderizerDeathPart2";

        /// <summary>
        /// Marks the mid-cutscene variant. On Reset it jumps to MidCutsceneStart, slides in, throws
        /// dynamite, and after the last throw slides out and despawns instead of continuing the
        /// fight.
        /// </summary>
        [GameObjectAttributes(PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_BOSS)]
        [Description("")]
        public bool IsMidCutscene { get; set; } = false;


        /// <summary>
        /// Sets the vehicle up as an armored enemy that cannot be knocked down, grabbed or used as
        /// a grab target. The proximity reaction zone is a 192×192 square centred on the actor.
        /// </summary>
        public Tenderizer() : base()
        {
            this.CanKnockdown = false;
            this.HasPermanentArmor = true;
            this.CanGrab = false;
            this.CanBeGrabbed = false;

            this.IgnoreAutoScrollWithoutVehicle = true;
            this.ReactionCooldown = 8;
            this.WalkSpeed = 90;
            this.WalkAcceleration = 150;
            this.RunSpeed = 120;
            this.RunAcceleration = 600;
            this.ProximityReactionZone = new Rectangle(-96, -96, 192, 192);
        }

        /// <summary>
        /// Second animation layer for the passenger. It is drawn at the vehicle's position, and
        /// when visible its attack boxes are appended to the vehicle's own.
        /// </summary>
        AnimatedObject2d _passengerAnimator = new AnimatedObject2d();
        protected WarningIcon _warning = new WarningIcon();
        /// <summary>
        /// Three dynamite throw points, rebuilt and shuffled by GenerateDynamitePositions at the
        /// start of each dynamite action.
        /// </summary>
        private List<Vector2> _dynamitePositions = new List<Vector2>();

        //Combat
        private EnemyAttackStats _bodyAttack;
        private EnemyAttackStats _machineGunAttack;
        private EnemyAttackStats _dynamiteAttack;
        private EnemyAttackStats _rollOverAttack;

        private CutscenePlayer _cutsceneBossBanner;

        /// <summary>
        /// Start and end of the scripted slides used by the intro and the mid-cutscene states.
        /// Position is lerped between them each tick.
        /// </summary>
        Vector3 _tempPositionStart;
        Vector3 _tempPositionEnd;
        /// <summary>
        /// Counts completed taunt-loop plays; reset by the intro and PreRollOver constructors.
        /// </summary>
        int _tempLoopCount;

        private bool _tenderizerIntroStarted;
        private float _tenderizerDeathTimer;
        private ParticleFX _tenderizerDeathFX;

        /// <summary>
        /// Current roam point and walking direction. The index is allowed to leave 0..3 and is
        /// wrapped when turned into a position.
        /// </summary>
        private int _tenderizerRoamIndex;
        private bool _tenderizerRoamReverse;

        /// <summary>
        /// The current straight-line leg. Start and end feed CheckMoveDestinationReached, and the
        /// direction is reused by the MoveToPosition constructor.
        /// </summary>
        private Vector2 _moveToPositionStart;
        private Vector2 _moveToPositionEnd;
        private Vector2 _moveToPositionDirection;
        /// <summary>
        /// Action to start once the MoveToPosition state arrives; dispatched by DoneMoveToPosition.
        /// </summary>
        private byte _moveToPositionNextAction;

        private int _dynamiteCounter;

        /// <summary>
        /// Slalom point index; it may go negative when running in reverse and is wrapped before use
        /// and before sending.
        /// </summary>
        private int _outControlPositionIndex;
        /// <summary>
        /// Slalom state: legs completed so far, whether braking has begun, and whether the slalom
        /// is still running. The OutOfControl state ends only after active is false while
        /// decelerating is still true.
        /// </summary>
        private int _outOfControlStepCounter;
        private bool _outOfControlDecelerating;
        private bool _outOfControlActive;

        private Vector2 _rollOverDirection;
        private int _rollOverBounceCount;
        private float _rollOverShakeTimer;

        private float _fadeBGTimer;

        /// <summary>
        /// Dirty flags. Each one is set when its data changes and is cleared after
        /// WritePacketInternal has written that data once.
        /// </summary>
        private bool _replicateTenderizerRoamData;
        private bool _replicateOutControlData;
        private Vector2 _moveToPosition;
        private bool _replicateMoveToPosition;

        /// <summary>
        /// Leftmost X among the four roam points, computed in Reset; it anchors the reaction zone.
        /// </summary>
        private float _roamCounterZoneX;

        /// <summary>
        /// Mid-cutscene clocks: total on-screen time since the variant began, and the countdown to
        /// the next shake pulse.
        /// </summary>
        private float _midcutsceneTimer;
        private float _midcutsceneShakeTimer;


        /// <summary>
        /// Dust effects; null means they still have to be spawned, which Tick does on its next
        /// call.
        /// </summary>
        private ParticleFX[] _particleFXInstances;

        /// <summary>
        /// Turning the actor off stops the dust emitters and drops the array, so a later Tick
        /// spawns a fresh set.
        /// </summary>
        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                base.Active = value;
                if (!value && _particleFXInstances != null)
                {
                    foreach (ParticleFX particleFX in _particleFXInstances)
                    {
                        particleFX.StopEmitters();
                    }
                    _particleFXInstances = null;

                }
            }
        }

        /// <summary>
        /// The getter is derived only from FaceRightOnStart, and the setter ignores the value it is
        /// given and reapplies that same facing. The vehicle therefore never turns around, whatever
        /// direction it moves in.
        /// </summary>
        public override bool HorizontalFlipped
        {
            get
            {
                return !FaceRightOnStart;
            }
            set
            {
                if (Animator != null)
                {
                    Animator.HorizontalFlipped = !FaceRightOnStart;
                }
            }
        }

        public bool MovesCameraOnStart => false;

        /// <summary>
        /// Auto-scroll is suspended while the vehicle is in the KO state.
        /// </summary>
        public override bool CanAutoScroll => !_fsm.IsInState((byte)EnemyState.KO) && base.CanAutoScroll;

        /// <summary>
        /// The passenger's on-screen flag is kept equal to the vehicle's whenever it is set.
        /// </summary>
        public override bool IsVisibleOnScreen
        {
            get
            {
                return base.IsVisibleOnScreen;
            }
            protected set
            {
                base.IsVisibleOnScreen = value;
                _passengerAnimator.IsVisibleOnScreen = value;
            }
        }

        /// <summary>
        /// Requests a network update while any of the three dirty flags here is pending, in
        /// addition to whatever the base class requests.
        /// </summary>
        public override bool ShouldUpdateNetwork
        {
            get
            {
                return _replicateTenderizerRoamData || _replicateOutControlData || _replicateMoveToPosition
                    || base.ShouldUpdateNetwork;
            }
        }

        /// <summary>
        /// Reactions are blocked in the mid-cutscene variant and whenever the vehicle is away from
        /// the leftmost roam column.
        /// </summary>
        protected override bool IsProximityReactionAvailable => !IsMidCutscene && Math.Abs(this.Position.X - _roamCounterZoneX) <= ROAM_COUNTER_ZONE_THRESHOLD && base.IsProximityReactionAvailable;
        protected override bool IsGrudgeReactionAvailable => !IsMidCutscene && Math.Abs(this.Position.X - _roamCounterZoneX) <= ROAM_COUNTER_ZONE_THRESHOLD && base.IsGrudgeReactionAvailable;
        /// <summary>
        /// Reports the cutscene as playing for as long as the FSM is in the intro state.
        /// </summary>
        public bool IsPlaying => _fsm.IsInState((byte)BossState.Intro);
        public bool CanSendCutsceneLock => !IsMidCutscene;
        public bool TakeoverCamera => false;
        public bool IsPausingPlayerKO => false;

        /// <summary>
        /// Points the animation IDs at the vehicle animator and builds the passenger animator from
        /// the same animation set. Attack stats are loaded only outside editor mode, so in the
        /// editor they remain null.
        /// </summary>
        public override void Init()
        {
            base.Init();

            TenderizerMoveForwardAnim.Source = this.Animator;
            TenderizerMoveUpwardAnim.Source = this.Animator;
            TenderizerMoveDownwardAnim.Source = this.Animator;
            TenderizerOutOfControlAnim.Source = this.Animator;

            PassengerOutOfControlAnticAnim.Source = this.Animator;
            PassengerOutOfControlActiveAnim.Source = this.Animator;
            PassengerRollOverTauntAnticAnim.Source = this.Animator;
            PassengerRollOverTauntActiveAnim.Source = this.Animator;
            PassengerRollOverTauntEndAnim.Source = this.Animator;

            _passengerAnimator.AnimationSetPath = AnimationSet;
            _passengerAnimator.Init();
            // Routes passenger animation messages to the shoot, out-of-control and roll-over
            // triggers.
            _passengerAnimator.AnimMessageTriggered += (sender, e) => { PassengerAnimationMessageReceived(e.Message); };

            // The boss banner cutscene is looked up by object name. If it is missing, the field is
            // null and the intro finishes as soon as the slide-in completes.
            _cutsceneBossBanner = (CutscenePlayer)Scene2d.Active.GetGameObject2dByName("CutsceneBossBanner");

            _warning.Init();

            if (!ContextManager.Singleton.EditorMode)
            {
                GameObjectPoolManager.Singleton.AddPool(PARTICLE_FX_PATH, PARTICLE_FX_POOL_CAPACITY);

                _bodyAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TenderizerBody");
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TenderizerDefense");
                _machineGunAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TenderizerMachineGun");
                _dynamiteAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TenderizerDynamite");

                _rollOverAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("TenderizerRollAttack");
                // If no dedicated roll attack exists, the roll-over falls back to the ordinary
                // body contact attack.
                if (_rollOverAttack == null)
                {
                    _rollOverAttack = _bodyAttack;
                }
            }
        }

        /// <summary>
        /// Releases the dust effects before the passenger animator. The array is cleared so a later
        /// Tick would spawn new ones.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();

            if (_particleFXInstances != null)
            {
                for (int i = 0; i < _particleFXInstances.Length; i++)
                {
                    _particleFXInstances[i].Uninit();
                }
                _particleFXInstances = null;
            }

            _passengerAnimator.Uninit();
        }

        /// <summary>
        /// Registers the extra vehicle states on the main FSM and the fly-off stage on the death
        /// FSM, after the base class has added its own.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(StateMoveToPosition);
            _fsm.AddState(StateOutOfControl);
            _fsm.AddState(StateMachineGun);
            _fsm.AddState(StateDynamite);
            _fsm.AddState(StatePreRollOver);
            _fsm.AddState(StateRollOver);
            _fsm.AddState(StateMidCutsceneStart);
            _fsm.AddState(StateMidCutsceneEnd);

            _bossDeathFSM.AddState(BossDeathStateFlyOff);
        }
        /// <summary>
        /// Restores a fresh fight state: it stops the passenger, schedules new dust effects, clears
        /// the roam and replication data, and removes the hookable flag, which only the roll-over
        /// sets.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            CanBeMovedByClientAttack = false;

            _passengerAnimator.Reset();
            _passengerAnimator.Stop();

            _particleFXInstances = null;

            _tenderizerRoamIndex = 0;
            _tenderizerRoamReverse = false;

            _replicateTenderizerRoamData = false;
            _replicateOutControlData = false;
            _replicateMoveToPosition = false;

            if (BodyComponent != null)
            {
                BodyComponent.CollisionMask &= ~CollisionFlag.HOOKABLE;
            }

            // Keeps the smallest X of the four roam points. 0 serves as the not-yet-set marker, so
            // the first point always replaces it.
            _roamCounterZoneX = 0;
            for (int i = 0; i < TENDERIZER_ROAM_POSITION_COUNT; i++)
            {
                Vector2 tenderizerRoamPosition = GetTenderizerRoamPosition(i);
                if (_roamCounterZoneX == 0 || tenderizerRoamPosition.X < _roamCounterZoneX)
                {
                    _roamCounterZoneX = tenderizerRoamPosition.X;
                }
            }

            _midcutsceneTimer = 0;
            _midcutsceneShakeTimer = 0;

            _warning.Reset();
            _warning.Visible = false;

            // The vehicle's contact damage is active from the start of the fight, not only during
            // attacks.
            StartBodyAttack(_bodyAttack);

            if (!GameContextManager.Singleton.EditorMode)
            {
                // Pools one instance each of the two death effects used by the fly-off and
                // post-wait stages.
                GameObjectPoolManager.Singleton.AddPool(TenderizerDeathFXPath, 1);
                GameObjectPoolManager.Singleton.AddPool(TenderizerDeathFXPath2, 1);

                // The mid-cutscene variant skips the normal start and goes straight into its own
                // slide-in state.
                if (IsMidCutscene)
                {
                    _fsm.SetState((byte)TenderizerState.MidCutsceneStart);
                }
            }
        }

        /// <summary>
        /// Builds three points at 25%, 50% and 75% of the way up from bottom-right to top-right,
        /// then shuffles them. For example, with the top at Y 100 and the bottom at Y 200, the
        /// points are at Y 175, 150 and 125 in random order.
        /// </summary>
        private void GenerateDynamitePositions()
        {
            _dynamitePositions.Clear();
            _dynamitePositions.Add(AttackPositionTopRight * 0.25f + AttackPositionBottomRight * 0.75f);
            _dynamitePositions.Add(AttackPositionTopRight * 0.50f + AttackPositionBottomRight * 0.50f);
            _dynamitePositions.Add(AttackPositionTopRight * 0.75f + AttackPositionBottomRight * 0.25f);

            Helpers.Shuffle(_dynamitePositions, ParisMath.DefaultRandomizer);
        }

        /// <summary>
        /// Besides advancing the passenger animation, this spawns the dust effects whenever the
        /// array is null and runs the mid-cutscene camera shake schedule.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _passengerAnimator.Tick(deltaTime);

            if (_particleFXInstances == null)
            {
                _particleFXInstances = new ParticleFX[PARTICLE_FX_SPAWNER_COUNT];

                for (int i = 0; i < _particleFXInstances.Length; i++)
                {
                    // Each effect starts at the animator's spawn position plus the offset of
                    // anchor "Spawn1" to "Spawn3". The offset is mirrored for the current facing,
                    // and a missing anchor leaves the offset at zero.
                    Vector3 spawnPosition = GetSpawnFXPosition(Animator);
                    Vector3 spawnOffset = Vector3.Zero;
                    if (Animator.TryGetAnchorPointByName(PARTICLE_FX_ANCHOR_PREFIX + (i + 1).ToString(), out Vector2 animatorSpawnOffset))
                    {
                        spawnOffset = ParisMath.InvertFacing(ParisMath.To3D(animatorSpawnOffset), !Animator.HorizontalFlipped);
                    }

                    spawnOffset.Y += MID_CUTSCENE_SHAKE_INTERVAL;

                    spawnPosition = spawnPosition + spawnOffset;

                    // The pooled effect is linked to this actor, using the same offset as its
                    // attachment offset, so it travels with the vehicle.
                    ParisObject spawned = GameObjectPoolManager.Singleton.SpawnObject(PARTICLE_FX_PATH, spawnPosition);
                    ParticleFX particleFX = (ParticleFX)spawned;

                    particleFX.LinkType = GetSpawnFXLinkType(Animator);
                    particleFX.LinkAttachmentOffset = spawnOffset;

                    particleFX.Link = this;
                    particleFX.Creator = this;
                    particleFX.HorizontalFlipped = false;

                    _particleFXInstances[i] = particleFX;
                }
            }

            // The clock only advances while the mid-cutscene vehicle is on screen, so the shake
            // schedule starts counting from when it appears.
            if (IsMidCutscene && IsVisibleOnScreen)
            {
                _midcutsceneTimer += deltaTime;

                if (_midcutsceneTimer >= MID_CUTSCENE_SHAKE_DELAY && _midcutsceneTimer < MID_CUTSCENE_SHAKE_DELAY + MID_CUTSCENE_SHAKE_TOTAL_DURATION)
                {
                    _midcutsceneShakeTimer -= deltaTime;
                    if (_midcutsceneShakeTimer <= 0)
                    {
                        // One pulse is applied per 0.1 s interval. For example, at 9.0 s of
                        // on-screen time the light amplitude is used, and at 10.0 s the stronger
                        // one.
                        Scene2d.Active.ApplyGeneralCameraShake(_midcutsceneTimer < MID_CUTSCENE_SHAKE_DELAY + MID_CUTSCENE_SHAKE_LIGHT_DURATION ?
                            MID_CUTSCENE_SHAKE_INTENSITY_LIGHT : MID_CUTSCENE_SHAKE_INTENSITY, MID_CUTSCENE_SHAKE_INTERVAL);
                        _midcutsceneShakeTimer = MID_CUTSCENE_SHAKE_INTERVAL;
                    }
                }
            }
        }

        /// <summary>
        /// The passenger is drawn after the vehicle, at the vehicle position plus AnimationOffset
        /// and with the same render priority, so the PreRollOver wobble moves both layers.
        /// </summary>
        public override void Render()
        {
            base.Render();

            // In the editor, a label marks the mid-cutscene variant.
            if (IsMidCutscene && ContextManager.Singleton.EditorMode)
            {
                Renderer.Singleton.DrawText(0, Position2D, "MidCutscene Version", Color.Yellow, Color.Black);
            }

            _passengerAnimator.SetPosition(this.Position + AnimationOffset);
            _passengerAnimator.Render(GetRenderPriority());
        }

        public override void RenderHUD()
        {
            base.RenderHUD();
            
            // The warning icon is drawn at the actor's screen position only while the actor is
            // active.
            if (Active)
            {
                _warning.RenderHUD(GetScreenPosition());
            }
        }

        /// <summary>
        /// Attack boxes are numbered with the vehicle's first and the visible passenger's after
        /// them. For example, with 2 vehicle boxes and 3 passenger boxes, indices 0–1 are the
        /// vehicle's and 2–4 map to passenger boxes 0–2.
        /// </summary>
        public override int GetAttackBoxCount()
        {
            return base.GetAttackBoxCount() + (_passengerAnimator.Visible ? _passengerAnimator.GetAttackBoxCount() : 0);
        }

        /// <summary>
        /// Indices in the passenger range are shifted down by the vehicle count; any other index
        /// goes to the base class.
        /// </summary>
        public override Rectangle GetAttackBox(int index, bool global = true)
        {
            int tenderizerAttackBoxCount = base.GetAttackBoxCount();

            if (_passengerAnimator.Visible)
            {
                int passengerAttackBoxCount = _passengerAnimator.GetAttackBoxCount();
                if (index >= tenderizerAttackBoxCount && index < tenderizerAttackBoxCount + passengerAttackBoxCount)
                {
                    return _passengerAnimator.GetAttackBox(index - tenderizerAttackBoxCount, global);
                }
            }

            return base.GetAttackBox(index, global);
        }

        /// <summary>
        /// Uses the same index split as GetAttackBox, so a box's name and its rectangle come from
        /// the same source.
        /// </summary>
        public override string GetAttackBoxName(int index)
        {
            int tenderizerAttackBoxCount = base.GetAttackBoxCount();

            if (_passengerAnimator.Visible)
            {
                int passengerAttackBoxCount = _passengerAnimator.GetAttackBoxCount();
                if (index >= tenderizerAttackBoxCount && index < tenderizerAttackBoxCount + passengerAttackBoxCount)
                {
                    return _passengerAnimator.GetAttackBoxName(index - tenderizerAttackBoxCount);
                }
            }

            return base.GetAttackBoxName(index);
        }

        /// <summary>
        /// Picks the forward, upward or downward drive animation from the current max speed, not
        /// the actual speed. It plays the animation reversed while moving right, and keeps frame
        /// progress and delay when it switches.
        /// </summary>
        private void UpdateMovementAnimation(float deltaTime)
        {
            Vector2 movementSpeed = ParisMath.ToVector2(BodyComponent.Displacement.MaxSpeed);
            int desiredAnimID = TenderizerMoveForwardAnim.GetAnimID();
            if (movementSpeed.Y < -MOVE_ANIM_VERTICAL_SPEED_THRESHOLD)
            {
                desiredAnimID = TenderizerMoveUpwardAnim.GetAnimID();
            }
            else if (movementSpeed.Y > MOVE_ANIM_VERTICAL_SPEED_THRESHOLD)
            {
                desiredAnimID = TenderizerMoveDownwardAnim.GetAnimID();
            }

            // With zero X speed the reversal requirement is ignored below, so the last direction
            // is kept.
            bool desiredReversed = movementSpeed.X > 0;

            if (Animator.CurrentAnimationID != desiredAnimID || (movementSpeed.X != 0 && Animator.IsPlayingReversed != desiredReversed))
            {
                // If the animation is playing reversed, the frame ID is converted to count from
                // the other end. With 8 frames, frame ID 5 becomes 2.
                int frame = Animator.IsPlayingReversed ? Animator.CurrentAnimationFrameCount - 1 - Animator.CurrentFrameID : Animator.CurrentFrameID;
                float delay = Animator.Delay;

                Animator.CurrentAnimationID = desiredAnimID;
                Animator.Replay();

                if (Animator.IsPlayingReversed != desiredReversed)
                {
                    Animator.PlayReversed();
                }

                // The frame and delay are restored after Replay and PlayReversed, which would
                // otherwise restart the animation.
                Animator.CurrentFrameID = frame;
                Animator.Delay = delay;
            }
        }

        /// <summary>
        /// Thrown objects never affect the vehicle; every other attack goes through the base
        /// handling.
        /// </summary>
        public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
        {
            if (attacker is Throwable)
            {
                return AttackResult.Unaffected;
            }
            return base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
        }

        /// <summary>
        /// Chooses between the machine gun and dynamite specials by weight. With a blast weight of
        /// 3 and a charge weight of 1, the machine gun has a 0.75 chance. If both weights are 0,
        /// the Math.Max guard gives a probability of 0, so dynamite is picked. A repeated pick that
        /// has reached SpecialMaxRandomDuplicates is swapped for the other special.
        /// </summary>
        protected override void SelectSpecial()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            // Determine special attack based on random numbers
            double specialTypeRandomNumber = ParisMath.GetRandom();
            int randomWeightSum = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
            float probabilitySpecialBlast = (float)SpecialBlastRandomWeight / Math.Max(randomWeightSum, 1);
            _specialCurrent = specialTypeRandomNumber < probabilitySpecialBlast ? (byte)TenderizerAction.MachineGun : (byte)TenderizerAction.Dynamite;

            if (_specialRandomPrevious == _specialCurrent && _specialRandomDuplicateCounter >= SpecialMaxRandomDuplicates)
            {
                _specialCurrent = _specialCurrent == (byte)TenderizerAction.Dynamite ? (byte)TenderizerAction.MachineGun : (byte)TenderizerAction.Dynamite; ;
            }
        }

        /// <summary>
        /// The super special is always the roll-over.
        /// </summary>
        protected override void StartSuperSpecial()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");
            StartAction((byte)TenderizerAction.RollOver);
        }

        /// <summary>
        /// Only the authoritative peer changes behavior; other peers follow through replicated
        /// data. Most actions first drive to a staging point through StartMoveToPosition, and
        /// DoneMoveToPosition then enters the attack state.
        /// </summary>
        protected override void StartAction(byte action)
        {
            if (!HasAuthority) return;

            switch (action)
            {
                case (byte)TenderizerAction.OutOfControl:
                    {
                        _fsm.ChangeState((byte)TenderizerState.OutOfControl);
                        break;
                    }
                case (byte)TenderizerAction.MachineGun:
                    {
                        // The machine gun stages at the top-right point if the vehicle is above
                        // the arena center, and at the bottom-right point otherwise.
                        Vector2 top = Position.Y < AttackPositionCenter.Y ?
                            AttackPositionTopRight :
                            AttackPositionBottomRight;

                        StartMoveToPosition((byte)TenderizerAction.MachineGun, top);
                        break;
                    }
                case (byte)TenderizerAction.Dynamite:
                    {
                        GenerateDynamitePositions();
                        _dynamiteCounter = 0;
                        // The first throw point is index 0 of the freshly shuffled list;
                        // OnAttackEnd steps through the rest.
                        StartMoveToPosition((byte)TenderizerAction.Dynamite, _dynamitePositions[0]);
                        break;
                    }
                case (byte)TenderizerAction.RollOver:
                    {
                        // The roll-over stages halfway between the top-right and bottom-right
                        // points.
                        StartMoveToPosition((byte)TenderizerAction.RollOver, (AttackPositionTopRight + AttackPositionBottomRight) / 2);
                        break;
                    }
                case (byte)BossHenchmanAction.StandardAttack:
                    if (Target != null)
                    {
                        // The standard attack keeps the current X and lines up vertically with the
                        // target. Without a target, nothing starts.
                        StartMoveToPosition((byte)BossHenchmanAction.StandardAttack, new Vector2(Position.X, Target.Position.Y));
                    }
                    break;
                // Charge is deliberately swallowed here and is not passed on to the base class.
                case (byte)BossHenchmanAction.Charge:
                    break;
                default:
                    {
                        base.StartAction(action);
                        break;
                    }
            }

        }

        /// <summary>
        /// Restores the ordinary contact attack after any action, which also ends the roll attack's
        /// body damage.
        /// </summary>
        protected override void StopAction()
        {
            base.StopAction();

            if (_bodyAttack != null)
            {
                StartBodyAttack(_bodyAttack);
            }
        }

        /// <summary>
        /// Chains follow-ups on the authoritative peer. A finished standard attack turns into the
        /// out-of-control slalom, and dynamite repeats until DynamiteProjectileCount throws are
        /// done. For example, with a count of 3, the counter reaches 1 and 2 and moves on each
        /// time, and at 3 the action stops.
        /// </summary>
        protected override void OnAttackEnd()
        {
            if (HasAuthority)
            {
                if (CurrentEnemyAttack == _standardAttack)
                {
                    StartAction((byte)TenderizerAction.OutOfControl);
                    return;
                }
                else if (CurrentEnemyAttack == _dynamiteAttack)
                {
                    _dynamiteCounter++;
                    if (_dynamiteCounter < DynamiteProjectileCount && _dynamitePositions.Count > 0)
                    {
                        // The modulo lets counts above three reuse the shuffled points in order.
                        StartMoveToPosition((byte)TenderizerAction.Dynamite, _dynamitePositions[(_dynamiteCounter) % _dynamitePositions.Count]);
                        return;
                    }

                    StopAction();

                    // The mid-cutscene variant leaves after its last throw and skips the base
                    // end-of-attack handling.
                    if (IsMidCutscene)
                    {
                        _fsm.ChangeState((byte)TenderizerState.MidCutsceneEnd);
                        return;
                    }
                }
            }
            
            base.OnAttackEnd();
        }

        /// <summary>
        /// The standard, machine gun and dynamite attacks are performed by the passenger, so their
        /// animations and attack boxes come from the passenger animator.
        /// </summary>
        protected override AnimatedObject2d GetAttackAnimator(AttackStats attack)
        {
            if (attack == _standardAttack || attack == _machineGunAttack || attack == _dynamiteAttack)
            {
                return _passengerAnimator;
            }

            return base.GetAttackAnimator(attack);
        }

        /// <summary>
        /// Attacks performed by the passenger set the animation by name on the passenger layer; all
        /// other attacks use the base animator.
        /// </summary>
        protected override void PlayAttackAnimation(AttackStats attack, string animation)
        {
            if (attack == _standardAttack || attack == _machineGunAttack || attack == _dynamiteAttack)
            {
                _passengerAnimator.CurrentAnimationName = animation;
                return;
            }

            base.PlayAttackAnimation(attack, animation);
        }

        /// <summary>
        /// Blocked outcomes are ignored. A damaging hit during the roll attack plays the impact
        /// sound. The base class is not called here.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            if (attackResult != null && attackResult.Result == (int)AttackResultTypeEx.Blocked)
            {
                return;
            }

            if (attackResult != null && attackResult.Victim != null && attackResult.DidDamage && CurrentBodyAttack == _rollOverAttack)
            {
                AudioManager.Singleton.PlaySound(RollOverHitSound, -1);
            }
        }

        /// <summary>
        /// Starts a straight leg from the current 2D position. A zero-length leg gives a zero
        /// direction.
        /// </summary>
        private void MoveToward(Vector2 targetPosition, float speedMax, float acceleration, bool flipToMovement = true)
        {
            _moveToPositionStart = Position2D;
            _moveToPositionEnd = targetPosition;
            _moveToPositionDirection = ParisMath.NormalizedOrZero(_moveToPositionEnd - _moveToPositionStart);

            MoveInDirection(_moveToPositionDirection, speedMax, acceleration, flipToMovement);
        }

        /// <summary>
        /// A leg counts as finished within 5 units of the end (25 is the squared distance), or once
        /// the position projects at or past the end of the start-to-end line. The second check
        /// catches overshoot when the vehicle passes beside the point.
        /// </summary>
        private bool CheckMoveDestinationReached()
        {
            float closenessToDestination = Vector2.DistanceSquared(Position2D, _moveToPositionEnd);
            float closenessToDestinationOnPath = ParisMath.RatioOnPath(_moveToPositionStart, _moveToPositionEnd, Position2D);

            if (closenessToDestination <= 25f || closenessToDestinationOnPath >= 1f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The leg starts at walk speed, but the MoveToPosition constructor reissues it at run
        /// speed. Other peers receive only the target and use run speed from the start.
        /// </summary>
        private void StartMoveToPosition(byte nextAction, Vector2 targetPosition)
        {
            Assert.Throw(HasAuthority, "Non-authoritative StartMoveToPosition.");
            MoveToward(targetPosition, WalkSpeed, WalkAcceleration);

            _moveToPosition = targetPosition;
            _replicateMoveToPosition = true;
            _moveToPositionNextAction = nextAction;
            _fsm.ChangeState((byte)TenderizerState.MoveToPosition);
        }

        /// <summary>
        /// Maps the pending action to its state; any other value returns to roaming.
        /// Non-authoritative peers do nothing here and wait for the state change to be replicated.
        /// </summary>
        private void DoneMoveToPosition()
        {
            if (HasAuthority)
            {
                switch (_moveToPositionNextAction)
                {
                    case (byte)BossHenchmanAction.StandardAttack:
                        {
                            _fsm.ChangeState((byte)BossHenchmanState.StandardAttack);
                            break;
                        }
                    case (byte)TenderizerAction.RollOver:
                        {
                            _fsm.ChangeState((byte)TenderizerState.PreRollOver);
                            break;
                        }
                    case (byte)TenderizerAction.MachineGun:
                        {
                            _fsm.ChangeState((byte)TenderizerState.MachineGun);
                            break;
                        }
                    case (byte)TenderizerAction.Dynamite:
                        {
                            _fsm.ChangeState((byte)TenderizerState.Dynamite);
                            break;
                        }
                    default:
                        {
                            _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Roam points in index order are: top, 60% of the way down, 40% down, and bottom. With the
        /// top at Y 100 and the bottom at Y 200, that gives Y 100, 160, 140 and 200.
        /// </summary>
        private Vector2 GetTenderizerRoamPosition(int index)
        {
            index = ParisMath.PositiveModulo(index, TENDERIZER_ROAM_POSITION_COUNT);
            switch (index)
            {
                case 0: return AttackPositionTopRight;
                case 1: return AttackPositionBottomRight * 0.6f + AttackPositionTopRight * 0.4f;
                case 2: return AttackPositionTopRight * 0.6f + AttackPositionBottomRight * 0.4f;
                default: return AttackPositionBottomRight;
            }
        }

        /// <summary>
        /// Returns the roam index nearest to the current position; on ties the lower index wins. -1
        /// marks that no distance has been recorded yet.
        /// </summary>
        private int GetClosestTenderizerRoamIndex()
        {
            int bestIndex = 0;
            float bestDistance = -1;
            
            for (int i = 0; i < TENDERIZER_ROAM_POSITION_COUNT; i++)
            {
                Vector2 position = GetTenderizerRoamPosition(i);
                float distance = Vector2.DistanceSquared(position, Position2D);
                if (bestDistance < 0 || distance < bestDistance)
                {
                    bestIndex = i;
                    bestDistance = distance;
                }
            }

            return bestIndex;
        }

        /// <summary>
        /// Remaps the index so consecutive steps alternate sides: 0→0, 1→4, 2→1, 3→3, 4→2.
        /// Positions lie on the band from 30% to 70% down, at ratio index/5. With the top at Y 100
        /// and the bottom at Y 200, steps 0–4 give Y 130, 162, 138, 154 and 146, a zigzag that
        /// narrows toward the middle.
        /// </summary>
        private Vector2 GetOutOfControlPosition(int positionIndex)
        {
            positionIndex = ParisMath.PositiveModulo(positionIndex, OUT_OF_CONTROL_POSITION_COUNT);
            positionIndex = positionIndex % 2 == 0 ? (positionIndex / 2) : OUT_OF_CONTROL_POSITION_COUNT - 1 - (positionIndex / 2);

            Vector2 from = ParisMath.Lerp(AttackPositionTopRight, AttackPositionBottomRight, 0.3);
            Vector2 to = ParisMath.Lerp(AttackPositionBottomRight, AttackPositionTopRight, 0.3);

            float ratio = ParisMath.Clamp(positionIndex / (float)OUT_OF_CONTROL_POSITION_COUNT, 0, 1);

            return ParisMath.Lerp(from, to, ratio);
        }

        /// <summary>
        /// Same nearest-point search as GetClosestTenderizerRoamIndex, but over the five slalom
        /// points.
        /// </summary>
        private int GetClosestOutOfControlPosition()
        {
            int bestIndex = 0;
            float bestDistance = -1;

            for (int i = 0; i < OUT_OF_CONTROL_POSITION_COUNT; i++)
            {
                Vector2 position = GetOutOfControlPosition(i);
                float distance = Vector2.DistanceSquared(position, Position2D);
                if (bestDistance < 0 || distance < bestDistance)
                {
                    bestIndex = i;
                    bestDistance = distance;
                }
            }

            return bestIndex;
        }

        /// <summary>
        /// Shooting and the slalom start only on the authoritative peer. The slalom cannot restart
        /// while it is running, and the roll-over message is ignored during the intro taunt, which
        /// uses the same animations.
        /// </summary>
        private void PassengerAnimationMessageReceived(string messageName)
        {
            if (messageName == ANIMATION_MESSAGE_SHOOT)
            {
                if (HasAuthority && CurrentEnemyAttack?.ProjectileAttack != null)
                {
                    ShootProjectileAttack(CurrentEnemyAttack.ProjectileAttack);
                }
            }
            else if (messageName == ANIMATION_MESSAGE_OUT_OF_CONTROL)
            {
                if (HasAuthority && !_outOfControlActive)
                {
                    StartOutOfControl();
                }
            }
            else if (messageName == ANIMATION_MESSAGE_START_ROLL_OVER)
            {
                if (!_fsm.IsInState((byte)BossState.Intro))
                {
                    if (HasAuthority)
                    {
                        _fsm.ChangeState((byte)TenderizerState.RollOver);
                    }
                }
            }
        }

        /// <summary>
        /// Machine gun and dynamite shots leave from the passenger's first anchor, or from the top
        /// of its frame if it has none. Height is expressed through Z. For example, with Y = 200, Z
        /// = 0 and an anchor Y of 150, the shot spawns at Y 216 with Z = 0 - (150 - 216) = 66.
        /// </summary>
        public override Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0)
        {
            if (attack == _machineGunAttack.ProjectileAttack || attack == _dynamiteAttack.ProjectileAttack)
            {
                Vector2 passengerAnchor = _passengerAnimator.GetAnchorPointCount() > 0 ?
                    _passengerAnimator.GetAnchorPoint(0) + new Vector2 (0, Position.Z) :
                    Position2D - (float)(_passengerAnimator.GetCurrentFrameRect().Height) * Vector2.UnitY;
                
                float spawnHeight = Position.Y + 16;

                return new Vector3(passengerAnchor.X, spawnHeight, Position.Z - (passengerAnchor.Y - spawnHeight));
            }
            return base.GetProjectileSpawnPosition(attack, anchorIndex);
        }

        /// <summary>
        /// Every projectile from this actor is aimed in the negative X direction.
        /// </summary>
        public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
        {
            return -Vector3.UnitX;
        }

        /// <summary>
        /// Dynamite is lobbed at the target's 2D position. Without a target, it aims at a point 250
        /// units away at an angle of π plus or minus up to π/8, that is, ahead and to the left.
        /// </summary>
        protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
        {
            if (attack == _dynamiteAttack.ProjectileAttack)
            {
                Vector3 spawnPosition = GetProjectileSpawnPosition(attack);
                Vector2 target = Target != null ? Target.Position2D : 
                    ParisMath.ToVector2(spawnPosition) + ParisMath.Vector2FromAngle((float)ParisMath.GetRandom() * MathHelper.Pi / 8 * (ParisMath.GetRandom() < 0.5 ? -1 : 1) + MathHelper.Pi) * 250;
                // The horizontal launch velocity is the distance to the target plus 60 units along
                // the aim direction, with the vertical part taken from attack.Speed.Z. For
                // example, a difference of (-200, 0) gives (-260, 0).
                Vector2 difference = target - ParisMath.ToVector2(spawnPosition);

                Vector2 direction = ParisMath.NormalizedOrZero(difference);
                Vector2 spawnOffset = new Vector2(60, 60);

                float speedScale = 1;

                AutoScrollController controller = (AutoScrollController)Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault();
                // While the camera auto-scrolls, its scroll speed is subtracted from the distance
                // to the target. The aim direction was already computed before this adjustment, so
                // the extra 60 units still point at the unadjusted target.
                if (controller != null && controller.CanApplyPassiveSpeed)
                {
                    Vector3 cameraScrollSpeed = controller.GetEffectiveScrollSpeed(EngineSettings.Singleton.AutoScrollAirHazardSpeedFactor);
                    difference -= ParisMath.ToVector2(cameraScrollSpeed);
                }

                return Projectile.Spawn(this, attack, spawnPosition,
                    attack.Acceleration, (ParisMath.WithZ(ParisMath.ToVector3(difference + spawnOffset * direction), attack.Speed.Z * speedScale)), new Vector3(0, 0, attack.MaxSpeed.Z));
            }
            return base.ShootProjectileAttack(attack);
        }

        /// <summary>
        /// Each slalom runs the opposite way to the previous one, because the roam direction flag
        /// is flipped. The first leg uses its own acceleration.
        /// </summary>
        private void StartOutOfControl()
        {
            Assert.Throw(HasAuthority, "Non-authoritative StartOutOfControl.");

            Animator.CurrentAnimationID = TenderizerOutOfControlAnim.GetAnimID();
            _tenderizerRoamReverse = !_tenderizerRoamReverse;
            _outOfControlStepCounter = 0;
            _outControlPositionIndex = 0;
            _outOfControlActive = true;
            _outOfControlDecelerating = false;

            _replicateOutControlData = true;

            MoveToward(GetOutOfControlPosition(_outControlPositionIndex), OutOfControlSpeedMax, OutOfControlFirstAcceleration);
        }

        /// <summary>
        /// Zeroes the X and Y max speed and keeps Z, so gravity still applies while the vehicle
        /// brakes.
        /// </summary>
        private void StartOutOfControlDecelerating()
        {
            _outOfControlDecelerating = true;
            BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
        }

        /// <summary>
        /// Aims at the current slalom point. While braking, the target speed is 0 and the
        /// deceleration rate applies.
        /// </summary>
        private void OutOfControlMoveToward()
        {
            Vector2 position = GetOutOfControlPosition(_outControlPositionIndex);
            MoveToward(position,
                _outOfControlDecelerating ? 0 : OutOfControlSpeedMax,
                _outOfControlDecelerating ? OutOfControlDeceleration : OutOfControlAcceleration);
        }

        /// <summary>
        /// On reaching a point, the vehicle snaps to that X if it is within 16 units, then turns
        /// toward the next point and counts the leg. After OutOfControlStepCount legs it starts
        /// braking. Once its planar speed is exactly zero, the slalom is marked inactive.
        /// </summary>
        private void UpdateOutOfControl(float deltaTime)
        {
            if (HasAuthority && CheckMoveDestinationReached())
            {
                if (BodyComponent.Displacement.MaxSpeed.X != 0 || BodyComponent.Displacement.Speed.X != 0)
                {
                    if (Math.Abs(Position.X - _moveToPositionEnd.X) < 16)
                    {
                        // Snapping the X and clearing the X speeds avoids drift when the next leg
                        // runs mostly vertically.
                        Position = ParisMath.WithX(Position, _moveToPositionEnd.X);
                        BodyComponent.Displacement.MaxSpeed = ParisMath.WithX(BodyComponent.Displacement.MaxSpeed, 0);
                        BodyComponent.Displacement.Speed = ParisMath.WithX(BodyComponent.Displacement.Speed, 0);
                    }
                }

                if (_tenderizerRoamReverse)
                {
                    _outControlPositionIndex--;
                }
                else
                {
                    _outControlPositionIndex++;
                }

                OutOfControlMoveToward();

                _outOfControlStepCounter++;
                _replicateOutControlData = true;
            }

            if (HasAuthority)
            {
                if (_outOfControlStepCounter >= OutOfControlStepCount && !_outOfControlDecelerating)
                {
                    StartOutOfControlDecelerating();
                }

                if (_outOfControlDecelerating && ParisMath.ToVector2(BodyComponent.Displacement.Speed) == Vector2.Zero)
                {
                    _outOfControlActive = false;
                    _replicateOutControlData = true;
                }
            }
        }

        /// <summary>
        /// For each block a flag is written, followed by the data if the flag is set. The order
        /// must match ReadPacketInternal exactly, and the base data comes last. Flags are cleared
        /// here, so each change is sent once.
        /// </summary>
        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(_replicateTenderizerRoamData);

            if (_replicateTenderizerRoamData)
            {
                packetWriter.Write(_tenderizerRoamReverse);
                packetWriter.Write(_tenderizerRoamIndex);
                _replicateTenderizerRoamData = false;
            }

            packetWriter.Write(_replicateOutControlData);

            if (_replicateOutControlData)
            {
                // The index is wrapped to 0..4 before being narrowed to a byte. The step counter
                // is also written as a single byte.
                packetWriter.Write((byte)ParisMath.PositiveModulo(_outControlPositionIndex, OUT_OF_CONTROL_POSITION_COUNT));
                packetWriter.Write((byte)_outOfControlStepCounter);
                packetWriter.Write(_outOfControlActive);
                packetWriter.Write(_outOfControlDecelerating);
                _replicateOutControlData = false;
            }

            packetWriter.Write(_replicateMoveToPosition);

            if (_replicateMoveToPosition)
            {
                NetworkHelper.Write(packetWriter, _moveToPosition);
                _replicateMoveToPosition = false;
            }

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        /// <summary>
        /// Reads the blocks in the order they were written and immediately replays the
        /// corresponding movement, so remote vehicles follow the same legs without running the
        /// decision logic.
        /// </summary>
        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            bool hasTenderizerRoamData = packetReader.ReadBoolean();

            if (hasTenderizerRoamData)
            {
                _tenderizerRoamReverse = packetReader.ReadBoolean();
                _tenderizerRoamIndex = packetReader.ReadInt32();

                MoveToward(GetTenderizerRoamPosition(_tenderizerRoamIndex), WalkSpeed, WalkAcceleration);
            }

            bool hasOutControlData = packetReader.ReadBoolean();

            if (hasOutControlData)
            {
                _outControlPositionIndex = packetReader.ReadByte();
                _outOfControlStepCounter = packetReader.ReadByte();
                _outOfControlActive = packetReader.ReadBoolean();

                bool isDecelerating = packetReader.ReadBoolean();

                // The braking setup runs only on the transition into braking, not when a later
                // packet repeats the flag.
                if (!_outOfControlDecelerating && isDecelerating)
                {
                    StartOutOfControlDecelerating();
                }
                _outOfControlDecelerating = isDecelerating;

                OutOfControlMoveToward();
            }

            bool hasMoveToPosition = packetReader.ReadBoolean();

            if (hasMoveToPosition)
            {
                _moveToPosition = NetworkHelper.ReadVector2(packetReader);

                // Uses run speed, matching the MoveToPosition state constructor on the
                // authoritative peer.
                MoveToward(_moveToPosition, RunSpeed, RunAcceleration);
            }

            base.ReadPacketInternal(packetReader, forGameSync);
        }

        /// <summary>
        /// Slides the vehicle in from one screen width to the right, darkens the background, pushes
        /// players near the right side back, then plays the passenger taunt and the boss banner.
        /// The HP floor is held at MaxHP for the whole intro and restored to 0 on exit.
        /// </summary>
        protected override void StateIntro(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        BodyComponent.Displacement.ResetSpeed();
                        _localTimer = 0f;
                        _tempLoopCount = 0;

                        _tenderizerIntroStarted = false;

                        MinHP = MaxHP;

                        if (!IsMidCutscene)
                        {
                            _tempPositionStart = Position + EngineSettings.Singleton.GameResolution.X * Vector3.UnitX;
                            _tempPositionEnd = Position;
                            Position = _tempPositionStart;

                            // The background fades over 0.5 s. The mid-cutscene variant leaves the
                            // timer and positions untouched.
                            _fadeBGTimer = 0.5f;
                        }
                        break;
                    }
                case FSM.StateStep.Tick:
                    // Setup that has to happen on the first tick rather than in the constructor:
                    // it shows the warning, sends the start message and starts the boss music.
                    if (!_tenderizerIntroStarted)
                    {
                        UpdateMovementAnimation(0);
                        _passengerAnimator.Stop();
                        _warning.PlayRight();
                        _warning.Visible = true;

                        SendMessageAll((byte)GameMessages.StartTut);

                        _tenderizerIntroStarted = true;

                        if (!IsMidCutscene)
                        {
                            AudioManager.Singleton.PlayMusic("BOSS_Main_Loop_A", "BOSS_Main_Intro");
                        }
                    }

                    if (_fadeBGTimer > 0)
                    {
                        _fadeBGTimer -= deltaTime;
                        // Darkens toward black with alpha 156. For example, with 0.25 s left, the
                        // ratio is 0.5.
                        Scene2d.Active.BackgroundAmbientColor = ParisMath.Lerp(Color.Transparent, new Color(0, 0, 0, 156), Math.Clamp(1 - (_fadeBGTimer / 0.5f), 0, 1));
                    }

                    _localTimer += deltaTime;

                    _warning.Tick(deltaTime);
                    if (_warning.Finished)
                    {
                        _warning.Visible = false;
                    }

                    // Eased slide-in ratio. For example, at 2.5 s it is sine ease-out of (2.5 -
                    // 1.5) / 2 = 0.5; it is 0 before 1.5 s and 1 from 3.5 s.
                    float moveInRatio = (float)Easing.Sine.EaseOut(Math.Clamp((_localTimer - BOSS_INTRO_MOVE_IN_DELAY) / BOSS_INTRO_MOVE_IN_DURATION, 0, 1));

                    {
                        Scene2d scene = Scene2d.Active;
                        GameCamera2d camera = scene.CurrentCamera;
                        if (camera != null)
                        {
                            // Players right of the camera center minus a quarter screen get a
                            // leftward passive speed that ramps from 0 to 500 over
                            // GRUDGE_ATTACK_COOLDOWN seconds, clearing room for the vehicle.
                            float GRUDGE_INTRO_MOVE_OUT_DELAY = GRUDGE_ATTACK_COOLDOWN;
                            foreach (IPlayer player in Scene.Players.Values)
                            {
                                Player actorPlayer = (Player)player;
                                if (actorPlayer.Position.X >= camera.CenterPos.X - EngineSettings.Singleton.GameResolution.X / 4)
                                {
                                    actorPlayer.BodyComponent.PlayfieldPassiveSpeed = Math.Clamp(_localTimer / GRUDGE_INTRO_MOVE_OUT_DELAY, 0, 1) * -500 * Vector3.UnitX;
                                }
                            }
                        }
                    }

                    Position = ParisMath.Lerp(_tempPositionStart, _tempPositionEnd, moveInRatio);

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    UpdateMovementAnimation(deltaTime);

                    // After arriving, the passenger runs the anticipation, loop and end taunt
                    // sequence. The normal variant then starts the banner, and the intro ends once
                    // the banner reports done. The mid-cutscene variant ends right after the
                    // taunt's end animation.
                    if (moveInRatio >= 1)
                    {
                        Animator.PlaySpeed = 1f;

                        if (!_passengerAnimator.Visible)
                        {
                            _passengerAnimator.CurrentAnimationID = PassengerRollOverTauntAnticAnim.GetAnimID();
                        }

                        // Without a banner object, the intro ends as soon as the vehicle has
                        // arrived.
                        if (_cutsceneBossBanner == null || (_cutsceneBossBanner.Active && _cutsceneBossBanner.IsDone))
                        {
                            OnIntroDone();
                        }
                        else if (_passengerAnimator.Finished)
                        {
                            if (_passengerAnimator.CurrentAnimationID == PassengerRollOverTauntAnticAnim.GetAnimID())
                            {
                                _passengerAnimator.CurrentAnimationID = PassengerRollOverTauntActiveAnim.GetAnimID();
                            }
                            else if (_passengerAnimator.CurrentAnimationID == PassengerRollOverTauntActiveAnim.GetAnimID())
                            {
                                _tempLoopCount++;
                                if (_tempLoopCount >= PassengerRollOverTauntActiveLoopCount)
                                {
                                    _passengerAnimator.CurrentAnimationID = PassengerRollOverTauntEndAnim.GetAnimID();
                                }
                            }
                            else if (_passengerAnimator.CurrentAnimationID == PassengerRollOverTauntEndAnim.GetAnimID())
                            {
                                if (IsMidCutscene)
                                {
                                    OnIntroDone();
                                }
                                else if (!_cutsceneBossBanner.Active)
                                {
                                    _cutsceneBossBanner.Active = true;
                                    _cutsceneBossBanner.Start();
                                }
                            }
                        }
                    }
                    else
                    {
                        // The drive animation runs at double speed while the vehicle slides in.
                        Animator.PlaySpeed = 2f;
                    }

                    break;
                case FSM.StateStep.Destructor:
                    {
                        MinHP = 0;
                        SendMessageAll((byte)GameMessages.StopTut);
                        _warning.Visible = false;
                        _passengerAnimator.Stop();
                        StopIntro();
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// First death stage: it stops the planar movement and pops the vehicle up with Z speed 120
        /// under gravity, shakes it, and removes its contact damage. When the shake time runs out,
        /// the authoritative peer moves on to FlyOff.
        /// </summary>
        protected override void BossDeathStateStaggering(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        BodyComponent.Displacement.Acceleration = new Vector3(0, 0, JumpGravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        BodyComponent.Displacement.Speed = new Vector3(0, 0, 120f);
                        UpdateMovementAnimation(0);
                        Animator.PlaySpeed = 3f;

                        _passengerAnimator.Stop();

                        BodyComponent.CollisionMask &= ~CollisionFlag.HOOKABLE;

                        StartShake(BossDeathShakeDuration, BossDeathShakeFrequency, BossDeathShakeAmplitude);

                        _bossDeathShakeTimer = BossDeathShakeDuration;

                        StopBodyAttack();
                        break;
                    }
                case FSM.StateStep.Tick:
                    _bossDeathShakeTimer -= deltaTime;

                    if (_bossDeathShakeTimer <= 0)
                    {
                        if (HasAuthority)
                        {
                            _bossDeathFSM.ChangeState((byte)TenderizerDeathState.FlyOff);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    StopShake();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Second death stage: it attaches the death effect and pushes nearby players left as in
        /// the intro. After GRUDGE_ATTACK_COOLDOWN seconds it drives right at up to 120. Once it
        /// has been off screen for 1.5 s, it moves on to PostWait.
        /// </summary>
        protected void BossDeathStateFlyOff(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _tenderizerDeathFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(TenderizerDeathFXPath, Position);
                    _tenderizerDeathFX.Link = this;
                    _tenderizerDeathFX.CanAutoScroll = false;
                    _localTimer = 0f;
                    _tenderizerDeathTimer = 0f;
                    break;
                case FSM.StateStep.Tick:
                    Scene2d scene = Scene2d.Active;
                    if (scene != null)
                    {
                        GameCamera2d camera = (GameCamera2d)scene.CurrentCamera;
                        if (camera != null)
                        {
                            float GRUDGE_INTRO_MOVE_OUT_DELAY = GRUDGE_ATTACK_COOLDOWN;
                            foreach (IPlayer player in Scene.Players.Values)
                            {
                                Player actorPlayer = (Player)player;
                                if (actorPlayer.Position.X >= camera.CenterPos.X - EngineSettings.Singleton.GameResolution.X / 4)
                                {
                                    actorPlayer.BodyComponent.PlayfieldPassiveSpeed = Math.Clamp(_localTimer / GRUDGE_INTRO_MOVE_OUT_DELAY, 0, 1) * -500 * Vector3.UnitX;
                                }
                            }
                        }
                    }
                    
                    float TENDERIZER_DEATH_MOVE_OUT_DELAY = GRUDGE_ATTACK_COOLDOWN;

                    // An X max speed of 0 marks that the drive-off has not started yet. Setting it
                    // also restarts the timer, which is then reused for the off-screen wait.
                    if (BodyComponent.Displacement.MaxSpeed.X == 0)
                    {
                        _tenderizerDeathTimer += deltaTime;
                        if (_tenderizerDeathTimer >= TENDERIZER_DEATH_MOVE_OUT_DELAY)
                        {
                            BodyComponent.Displacement.MaxSpeed = new Vector3(120, 0, GravityMaxSpeed);
                            BodyComponent.Displacement.Acceleration = new Vector3(60, 0, GravityAcceleration);
                            _tenderizerDeathTimer = 0;
                        }
                    }
                    else if (!IsVisibleOnScreen)
                    {
                        _tenderizerDeathTimer += deltaTime;
                        if (_tenderizerDeathTimer >= 1.5f)
                        {
                            if (HasAuthority)
                            {
                                _bossDeathFSM.ChangeState((byte)BossDeathState.PostWait);
                            }
                        }
                    }

                    break;
                case FSM.StateStep.Destructor:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// After the base handling, it removes the death effect and spawns the second effect one
        /// screen width right of the camera at the vehicle's Y. It also shakes the camera, freezes
        /// both animators, hides the shadow and stops the dust emitters.
        /// </summary>
        protected override void BossDeathStatePostWait(FSM.StateStep stateStep, float deltaTime)
        {
            base.BossDeathStatePostWait(stateStep, deltaTime);

            if (stateStep == FSM.StateStep.Constructor)
            {
                if (_tenderizerDeathFX != null && _tenderizerDeathFX.Active)
                {
                    _tenderizerDeathFX.Active = false;
                    _tenderizerDeathFX = null;
                }

                GameCamera2d camera = Scene2d.Active.CurrentCamera;
                if (camera != null)
                {
                    ParticleFX explosionFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(TenderizerDeathFXPath2, camera.Position + new Vector3(EngineSettings.Singleton.GameResolution.X, Position.Y, 0));
                }

                Scene2d.Active.ApplyGeneralCameraShake(new Vector2(5, 5), 1);
                
                Animator.Stop();
                _passengerAnimator.Stop();
                ToggleShadow(false);

                if (_particleFXInstances != null)
                {
                    foreach (ParticleFX particleFX in _particleFXInstances)
                    {
                        particleFX.StopEmitters();
                    }
                }
            }
        }

        /// <summary>
        /// The engine roll sound is requested on every tick here. Most other states do the same, so
        /// it keeps playing throughout the fight.
        /// </summary>
        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            if (stateStep == FSM.StateStep.Tick)
            {
                AudioManager.Singleton.PlaySound(RollSound, -1);
            }
        }

        /// <summary>
        /// Drives between the four roam points, starting at the nearest one in a random direction.
        /// On each arrival the next index is replicated. Attack checks and team-ups take priority
        /// over advancing, and a timed-out roam switches to the special attack pattern.
        /// </summary>
        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (HasAuthority)
                        {
                            _tenderizerRoamReverse = ParisMath.GetRandom() < 0.5;
                            _tenderizerRoamIndex = GetClosestTenderizerRoamIndex();

                            _replicateTenderizerRoamData = true;

                            MoveToward(GetTenderizerRoamPosition(_tenderizerRoamIndex), WalkSpeed, WalkAcceleration);
                        }

                        // The roll sound fades in only if it is not already playing.
                        SFX rollSFX = AudioManager.Singleton.GetSFX(RollSound);
                        if (rollSFX != null && !rollSFX.IsPlaying)
                        {
                            rollSFX.FadeIn(RollSoundFadeInTime);
                        }
                        break;
                    }
                case FSM.StateStep.Tick:
                    UpdateMovementAnimation(deltaTime);

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    
                    if (HasAuthority)
                    {
                        if (IsRoamTimedOut && _currentPattern == BossHenchmanPattern.Roam)
                        {
                            ChangePattern(BossHenchmanPattern.SpecialAttack);
                        }

                        // A handled team-up ends this tick before any attack or movement decision.
                        if (UpdateTeamUp(deltaTime)) return;

                        if (TryStartAttack(false))
                        {
                            SelectAttack();
                        }
                        else if (CheckMoveDestinationReached())
                        {                
                            if (_tenderizerRoamReverse)
                            {
                                _tenderizerRoamIndex--;
                            }
                            else
                            {
                                _tenderizerRoamIndex++;
                            }

                            _replicateTenderizerRoamData = true;

                            MoveToward(GetTenderizerRoamPosition(_tenderizerRoamIndex), WalkSpeed, WalkAcceleration);
                        }
                    }


                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Drives to the staging point set by StartMoveToPosition. It finishes on arrival, with
        /// braking applied, or when the vehicle can go no further: zero planar max speed, or a
        /// playfield collision pushing against the direction of travel. Either way,
        /// DoneMoveToPosition starts the queued action.
        /// </summary>
        void StateMoveToPosition(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Reissues the stored direction at run speed while keeping gravity on the Z
                    // axis.
                    MoveInDirection(_moveToPositionDirection, RunSpeed, RunAcceleration);
                    BodyComponent.Displacement.Acceleration = ParisMath.WithZ (BodyComponent.Displacement.Acceleration, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ(BodyComponent.Displacement.MaxSpeed, GravityMaxSpeed);
                    break;
                case FSM.StateStep.Tick:
                    UpdateMovementAnimation(deltaTime);

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    
                    if (CheckMoveDestinationReached())
                    {
                        BodyComponent.Displacement.Acceleration = new Vector3(BrakeDeceleration, BrakeDeceleration, GravityAcceleration);
                        DoneMoveToPosition();
                    }
                    else if (ParisMath.ToVector2(BodyComponent.Displacement.MaxSpeed) == Vector2.Zero ||
                        (BodyComponent.PlayfieldCollision.X != 0 && BodyComponent.Displacement.MaxSpeed.X != 0 && Math.Sign(BodyComponent.PlayfieldCollision.X) == -Math.Sign(BodyComponent.Displacement.MaxSpeed.X)) ||
                        (BodyComponent.PlayfieldCollision.Y != 0 && BodyComponent.Displacement.MaxSpeed.Y != 0 && Math.Sign(BodyComponent.PlayfieldCollision.Y) == -Math.Sign(BodyComponent.Displacement.MaxSpeed.Y)))
                    {
                        DoneMoveToPosition();
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Clears the planar max speed and keeps Z, so the next state starts from a
                    // stop unless it sets its own speed.
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Standard attack: the timer covers one loop of its animation and the vehicle brakes. The
        /// slalom may start during this state through the passenger message, so it is updated here
        /// too. The passenger is kept playing if the next state is OutOfControl. The base handling
        /// runs after this switch on every step.
        /// </summary>
        protected override void StateStandardAttack (FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_standardAttack.AnimLoop));
                    BodyComponent.Displacement.Acceleration = new Vector3(BrakeDeceleration, BrakeDeceleration, BodyComponent.Displacement.Acceleration.Z);
                    break;
                case FSM.StateStep.Tick:
                    AudioManager.Singleton.PlaySound(RollSound, -1);

                    if (_outOfControlActive)
                    {
                        UpdateOutOfControl(deltaTime);
                    }
                    else
                    {
                        UpdateMovementAnimation(deltaTime);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    if (_fsm.NextState != (byte)TenderizerState.OutOfControl)
                    {
                        _passengerAnimator.Stop();
                    }
                    break;
            }

            base.StateStandardAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Plays the anticipation animation, then the active animation once, then stops the
        /// passenger. It returns to Idle once the slalom is inactive while still flagged as
        /// braking. On exit it stops planar movement and ends the action.
        /// </summary>
        void StateOutOfControl(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _passengerAnimator.CurrentAnimationID = PassengerOutOfControlAnticAnim.GetAnimID();
                    break;
                case FSM.StateStep.Tick:
                    if (_passengerAnimator.Finished)
                    {
                        if (_passengerAnimator.CurrentAnimationID == PassengerOutOfControlAnticAnim.GetAnimID())
                        {
                            _passengerAnimator.CurrentAnimationID = PassengerOutOfControlActiveAnim.GetAnimID();
                        }
                        else
                        {
                            _passengerAnimator.Stop();
                        }
                    }

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    
                    if (_outOfControlActive)
                    {
                        UpdateOutOfControl(deltaTime);
                    }
                    else if (_outOfControlDecelerating)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    _passengerAnimator.Stop();
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    StopAction();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sweeps vertically while firing. If the target is inside the arena band, the vehicle
        /// heads toward the target's row; otherwise it heads toward the center. BaseStateAttack
        /// runs after the vehicle-specific handling on every step.
        /// </summary>
        void StateMachineGun(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _machineGunAttack;
                    UpdateTarget();
                    _attackLoopTimer = MachineGunLoopCount * Animator.GetAnimationDuration(Animator.GetAnimationByName(_machineGunAttack.AnimLoop));
                    Player target = Target;
                    if (target != null && target.Position.Y > AttackPositionTopRight.Y && target.Position.Y < AttackPositionBottomRight.Y)
                    {
                        MoveInDirection(Position.Y < Target.Position.Y ? Vector2.UnitY : -Vector2.UnitY, MachineGunMoveSpeed, MachineGunMoveAccel);
                    }
                    else
                    {
                        MoveInDirection(Position.Y < AttackPositionCenter.Y ? Vector2.UnitY : -Vector2.UnitY, MachineGunMoveSpeed, MachineGunMoveAccel);
                    }
                    break;
                case FSM.StateStep.Tick:
                    // Reverses at the band edges. Multiplying by -UnitY keeps only the negated Y:
                    // (x, y, z) becomes (0, -y, 0).
                    if ((Position.Y < AttackPositionTopRight.Y && BodyComponent.Displacement.MaxSpeed.Y < 0) ||
                        (Position.Y > AttackPositionBottomRight.Y && BodyComponent.Displacement.MaxSpeed.Y > 0))
                    {
                        BodyComponent.Displacement.MaxSpeed *= -Vector3.UnitY;
                    }

                    UpdateMovementAnimation(deltaTime);

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    
                    break;
                case FSM.StateStep.Destructor:
                    _passengerAnimator.Stop();
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    StopAction();
                    break;

            }

            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Brakes at the throw point and targets a player. The passenger animation is replayed only
        /// after BaseStateAttack has run its constructor step.
        /// </summary>
        void StateDynamite(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _dynamiteAttack;
                    BodyComponent.Displacement.Acceleration = new Vector3(BrakeDeceleration, BrakeDeceleration, BodyComponent.Displacement.Acceleration.Z);
                    UpdateTarget();
                    break;
                case FSM.StateStep.Tick:
                    UpdateMovementAnimation(deltaTime);
                    
                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    
                    break;
                case FSM.StateStep.Destructor:
                    _passengerAnimator.Stop();
                    break;

            }

            BaseStateAttack(stateStep, deltaTime);
            if (stateStep == FSM.StateStep.Constructor)
            {
                _passengerAnimator.Replay(false);
            }
        }

        /// <summary>
        /// Stops the planar movement and plays the taunt sequence. After the anticipation
        /// animation, the body wobbles with an offset whose angle follows the sine of the timer,
        /// and the drive animation runs at double speed. This state does not end itself: the
        /// StartRollOver passenger message switches to RollOver.
        /// </summary>
        void StatePreRollOver(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    _passengerAnimator.CurrentAnimationID = PassengerRollOverTauntAnticAnim.GetAnimID();
                    _tempLoopCount = 0;
                    this._localTimer++;
                    break;
                case FSM.StateStep.Tick:
                    if (_passengerAnimator.CurrentAnimationID != PassengerRollOverTauntAnticAnim.GetAnimID())
                    {
                        this.AnimationOffset = ParisMath.Vector3FromAngle((float)Math.Sin (this._localTimer * 30) * MathHelper.Pi);
                        Animator.PlaySpeed = 2f;
                    }
                    this._localTimer += deltaTime;
                    UpdateMovementAnimation(deltaTime);

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    
                    if (_passengerAnimator.Finished)
                    {
                        if (_passengerAnimator.CurrentAnimationID == PassengerRollOverTauntAnticAnim.GetAnimID())
                        {
                            _passengerAnimator.CurrentAnimationID = PassengerRollOverTauntActiveAnim.GetAnimID();
                        }
                        else if (_passengerAnimator.CurrentAnimationID == PassengerRollOverTauntActiveAnim.GetAnimID())
                        {
                            _tempLoopCount++;
                            if (_tempLoopCount >= PassengerRollOverTauntActiveLoopCount)
                            {
                                _passengerAnimator.CurrentAnimationID = PassengerRollOverTauntEndAnim.GetAnimID();
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    Animator.PlaySpeed = 1f;
                    this.AnimationOffset = Vector3.Zero;
                    _passengerAnimator.Stop();
                    break;

            }
        }

        /// <summary>
        /// Launches toward the target, or in a random direction without one, using the roll attack
        /// as contact damage and the hookable flag. It reflects off walls and ends in Idle after
        /// RollOverBounceCount bounces. On exit it restores the contact attack through StopAction.
        /// </summary>
        void StateRollOver(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    UpdateTarget();

                    if (Target != null)
                    {
                        _rollOverDirection = ParisMath.NormalizedOrZero(Target.Position2D - Position2D);
                    }
                    else
                    {
                        _rollOverDirection = ParisMath.Vector2FromAngle((float)(ParisMath.GetRandom() * Math.PI * 2));
                    }

                    MoveInDirection(_rollOverDirection, RollOverSpeedMax, RollOverAcceleration);

                    _rollOverBounceCount = 0;
                    StartBodyAttack(_rollOverAttack);
                    BodyComponent.CollisionMask |= CollisionFlag.HOOKABLE;
                    Animator.PlaySpeed = 2f;
                    AudioManager.Singleton.PlaySound(RollOverStartSound, -1);
                    SFX rollOverLoopSFX = AudioManager.Singleton.GetSFX(RollOverAttackSoundLoop);
                    if (rollOverLoopSFX != null && rollOverLoopSFX.IsPlaying)
                    {
                        rollOverLoopSFX.FadeIn(RollSoundFadeInTime);
                    }
                    break;
                case FSM.StateStep.Tick:
                    UpdateMovementAnimation(deltaTime);
                    AudioManager.Singleton.PlaySound(RollOverAttackSoundLoop, -1);

                    // Uses whichever of the playfield and camera collisions is larger on each
                    // axis, so the screen edges also act as walls.
                    Vector3 bounds = BodyComponent.PlayfieldCollision;

                    if (Math.Abs(bounds.X) < Math.Abs(BodyComponent.CameraCollision.X))
                    {
                        bounds.X = BodyComponent.CameraCollision.X;
                    }

                    if (Math.Abs(bounds.Y) < Math.Abs(BodyComponent.CameraCollision.Y))
                    {
                        bounds.Y = BodyComponent.CameraCollision.Y;
                    }

                    // Reflects only when the collision opposes the current speed, so a bounce is
                    // not counted again while the vehicle is still touching the wall after
                    // turning. For example, with a collision of +4 on X and an X speed of -200,
                    // the speed becomes +200.
                    if (bounds.X != 0 && BodyComponent.Displacement.Speed.X != 0 && Math.Sign(bounds.X) == -Math.Sign(BodyComponent.Displacement.Speed.X))
                    {
                        _rollOverBounceCount++;
                        BodyComponent.Displacement.Speed *= new Vector3(-1, 1, 1);
                        BodyComponent.Displacement.MaxSpeed *= new Vector3(-1, 1, 1);
                        AudioManager.Singleton.PlaySound(RollOverAttackHitWallSound, -1);
                        StartShake(0.4f, 10f, 1.5f);
                    }

                    if (bounds.Y != 0 && BodyComponent.Displacement.Speed.Y != 0 && Math.Sign(bounds.Y) == -Math.Sign(BodyComponent.Displacement.Speed.Y))
                    {
                        _rollOverBounceCount++;
                        BodyComponent.Displacement.Speed *= new Vector3(1, -1, 1);
                        BodyComponent.Displacement.MaxSpeed *= new Vector3(1, -1, 1);
                        AudioManager.Singleton.PlaySound(RollOverAttackHitWallSound, -1);
                        StartShake(0.4f, 10f, 1.5f);
                    }

                    if (_rollOverBounceCount >= RollOverBounceCount)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    Animator.PlaySpeed = 1f;
                    BodyComponent.CollisionMask &= ~CollisionFlag.HOOKABLE;
                    _passengerAnimator.Stop();
                    StopAction();
                    break;

            }
        }

        /// <summary>
        /// Keeps the roll sound going while the vehicle falls after a knockdown.
        /// </summary>
        protected override void StateKnockdownFall(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateKnockdownFall(stateStep, deltaTime);

            if (stateStep == FSM.StateStep.Tick)
            {
                AudioManager.Singleton.PlaySound(RollSound, -1);
            }
        }

        /// <summary>
        /// Fades the roll sound out on entering KO; the tick still requests it each frame.
        /// </summary>
        protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateKO(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    SFX rollSFX = AudioManager.Singleton.GetSFX(RollSound);
                    if (rollSFX != null && rollSFX.IsPlaying)
                    {
                        rollSFX.FadeOut(RollSoundFadeOutTime);
                    }
                    break;
                case FSM.StateStep.Tick:
                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    break;
                case FSM.StateStep.Destructor:

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mid-cutscene entry: the vehicle starts 0.75 screen widths to the right and eases back to
        /// its placed position. Once it has arrived, the authoritative peer starts the dynamite
        /// action, which leaves this state through StartMoveToPosition. The HP floor is raised to
        /// MaxHP here.
        /// </summary>
        void StateMidCutsceneStart(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        BodyComponent.Displacement.ResetSpeed();
                        _tempPositionStart = Position + EngineSettings.Singleton.GameResolution.X * 0.75f * Vector3.UnitX;
                        _tempPositionEnd = Position;
                        Position = _tempPositionStart;
                        _localTimer = 0;
                        UpdateMovementAnimation(0);
                        _passengerAnimator.Stop();

                        _tenderizerIntroStarted = false;

                        MinHP = MaxHP;
                        break;
                    }
                case FSM.StateStep.Tick:
                    if (!_tenderizerIntroStarted)
                    {
                        _warning.PlayRight();
                        _warning.Visible = true;
                        _tenderizerIntroStarted = true;
                    }

                    _localTimer += deltaTime;

                    _warning.Tick(deltaTime);
                    if (_warning.Finished)
                    {
                        _warning.Visible = false;
                    }

                    float moveInRatio = (float)Easing.Sine.EaseOut(Math.Clamp((_localTimer - MID_CUTSCENE_MOVE_IN_DELAY) / MID_CUTSCENE_MOVE_IN_DURATION, 0, 1));

                    Position = ParisMath.Lerp(_tempPositionStart, _tempPositionEnd, moveInRatio);

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    UpdateMovementAnimation(deltaTime);
                    
                    if (moveInRatio >= 1)
                    {
                        if (HasAuthority)
                        {
                            StartAction((byte)TenderizerAction.Dynamite);
                        }
                    }
                    else
                    {
                        Animator.PlaySpeed = 2f;
                    }

                    break;
                case FSM.StateStep.Destructor:
                    _warning.Visible = false;
                    Animator.PlaySpeed = 1f;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mid-cutscene exit: the vehicle waits 1 s, eases 0.75 screen widths to the right over 2
        /// s, and despawns once the ratio reaches 1.
        /// </summary>
        void StateMidCutsceneEnd(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        BodyComponent.Displacement.ResetSpeed();
                        _tempPositionStart = Position;
                        _tempPositionEnd = Position + EngineSettings.Singleton.GameResolution.X * 0.75f * Vector3.UnitX;
                        Position = _tempPositionStart;
                        _localTimer = 0;
                        UpdateMovementAnimation(0);
                        _passengerAnimator.Stop();

                        break;
                    }
                case FSM.StateStep.Tick:
                    _localTimer += deltaTime;

                    float moveOutRatio = (float)Easing.Sine.EaseIn(Math.Clamp((_localTimer - MID_CUTSCENE_MOVE_OUT_DELAY) / MID_CUTSCENE_MOVE_OUT_DURATION, 0, 1));

                    Position = ParisMath.Lerp(_tempPositionStart, _tempPositionEnd, moveOutRatio);

                    AudioManager.Singleton.PlaySound(RollSound, -1);
                    UpdateMovementAnimation(deltaTime);

                    if (moveOutRatio >= 1)
                    {
                        Despawn();
                    }
                    else
                    {
                        Animator.PlaySpeed = 2f;
                    }

                    break;
                case FSM.StateStep.Destructor:
                    Animator.PlaySpeed = 1f;
                    break;
                default:
                    break;
            }
        }
    }
}
