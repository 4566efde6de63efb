/*
 * Drives a boss enemy built on BossHenchman that adds its own actions and FSM states: a laser
 * blast of several aimed shots, a stampede of spawned charging Triceraton actors, a horn poke, a
 * turn delay and an EnforcerShield that blocks frontal hits. Tick runs the timers that tie these
 * together. A damage counter and window make a safety reaction available, a respawn countdown sets
 * _canSpawnShield while no shield is up, and UpdateStampede releases one spawn per delay until the
 * shuffled flag list is used up. TryStartAttack and SelectAttack check the safety reaction, the
 * shield-break reaction and shield creation before falling back to the base roaming choice, and
 * StartAction maps each action onto its state. On the authority, hits are counted, shot directions
 * chosen and stampede spawns made. Other copies replay spawns from ActorSpawned messages and shots
 * from the direction carried in the packet.
 */
using Engine = CalteRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics.Animations;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System.Helper;
using CalteRia.Types;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    public class Zorax : BossHenchman
    {
        #region Action and State enums

        /// <summary>
        /// Category names used by the editor property grid to group the laser blast and stampede
        /// tuning properties.
        /// </summary>
        protected const string CATEGORY_CLASS_BOSS_LASER_BLAST = "Class - Boss - Laser Blast";
        protected const string CATEGORY_CLASS_BOSS_STAMPEDE = "Class - Boss - Stampede";

        /// <summary>
        /// Horizontal gap to the target below which idle, roaming and shielded turning never start
        /// a turn, so a target standing almost straight above or below the boss cannot make it flip
        /// back and forth.
        /// </summary>
        protected const float MIN_DISTANCE_BEFORE_FACE_CHANGE = 8;

        /// <summary>
        /// While the hold timer runs, Tick reapplies a camera shake every 0.08 seconds, each shake
        /// lasting one interval so they chain without gaps.
        /// </summary>
        private const float STAMPEDE_SHAKE_INTERVAL = 0.08f;
        /// <summary>
        /// Every spawn resets the hold timer to this value, so shaking goes on until 1.25 seconds
        /// after the last Triceraton appears.
        /// </summary>
        private const float STAMPEDE_SHAKE_HOLD_DURATION = 1.25f;

        /// <summary>
        /// Raw parent FSM state values: 0 is the state that laser recovery, stampede, shield
        /// creation and turn waiting return to.
        /// </summary>
        private const byte IDLE_STATE = 0;
        /// <summary>
        /// While the FSM is in state 18, Tick does not count down the shield respawn timer.
        /// </summary>
        private const byte SHIELD_RESPAWN_BLOCKING_STATE = 18;

        private static readonly Vector2 STAMPEDE_SHAKE_INTENSITY = new Vector2(3, 3);
        /// <summary>
        /// Count serves as the "no shot yet" value set by Reset and as the loop bound when listing
        /// all directions; ReadPacketInternal reduces received bytes modulo 6, so Count never
        /// arrives from the network.
        /// </summary>
        private enum LaserBlastDirection
        {
            Right = 0, DownRight = 1, UpRight = 2, Left = 3, DownLeft = 4, UpLeft = 5, Count = 6
        }

        // this enum replaces normal enemy actions (beginning of the action enum in the parent FSM)
        private enum ZoraxAction
        {
            LaserBlast = 4,
            Stampede = 5,
            SafetyReaction = 6,

            /// <summary>
            /// Start and End reuse the values of LaserBlast and SafetyReaction and mark the
            /// inclusive range 4 to 6 of actions handled here.
            /// </summary>
            Start = 4,
            End = 6,
        }

        // this enum replaces normal enemy states (beginning of the state enum in the parent FSM)
        private enum ZoraxState
        {
            /// <summary>
            /// AddStates registers the handlers in the same order as these values, from
            /// LaserBlastAntic through WaitToTurn, after the base states; Custom follows the last
            /// one.
            /// </summary>
            LaserBlastAntic = 28,
            LaserBlastShoot = 29,
            LaserBlastRecovery = 30,

            Stampede = 31,

            SpawnShield = 32,

            PokeAttack = 33,

            WaitToTurn = 34,

            Custom = 35
        }

        #endregion

        /// <summary>
        /// Fetched by name in Init; SetupHornsAlwaysHurt builds damage infos from them on the
        /// damage authority.
        /// </summary>
        protected global::Paris.Game.System.EnemyAttackStats _pokeTriggerAttack;
        protected global::Paris.Game.System.EnemyAttackStats _pokeAttack;
        

        /// <summary>
        /// Laser blast state: _laserBlastShotDirection is the shot being fired and the value sent
        /// in packets.
        /// </summary>
        private global::Paris.Game.System.EnemyAttackStats _laserBlastAttack;
        private LaserBlastDirection _laserBlastShotDirection;
        /// <summary>
        /// Candidate directions, rebuilt by PopulateLaserBlastDirectionChoices for every shot after
        /// the first; may hold duplicates when two players lie in the same direction.
        /// </summary>
        private List<LaserBlastDirection> _laserBlastDirectionChoices = new List<LaserBlastDirection>();
        /// <summary>
        /// Holds at most the two latest shots, because StateLaserBlastShoot trims it below three
        /// after adding, so the next random shot avoids repeating either of them.
        /// </summary>
        private List<LaserBlastDirection> _laserBlastDirectionHistory = new List<LaserBlastDirection>();
        /// <summary>
        /// Count of shots already finished in the current blast; 0 marks the first shot, which aims
        /// straight at the target.
        /// </summary>
        private int _laserBlastCurrentIndex;
        /// <summary>
        /// Raised when the authority picks a direction and cleared once WritePacketInternal has
        /// sent it, so each shot is replicated once.
        /// </summary>
        private bool _replicateLaserBlast;

        /// <summary>
        /// Passed to the shield's Setup together with ShieldHP in Init, so changes take effect only
        /// on the next Init.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Render position offset for the shield.")]
        public Vector3 ShieldOffset { get; set; } = new Vector3(0, 0, 16);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("")]
        public int ShieldHP { get; set; } = 8;

        /// <summary>
        /// Loaded into _localTimer when WaitToTurn starts; the boss turns only after it runs out.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Time to wait when the Zorax wants to turn around and face its target.")]
        public float WaitToTurnDuration { get; set; } = 1;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Distance at which the Zorax will position itself to shoot at the player.")]
        public float ShieldShootDistance { get; set; } = 144;

        /// <summary>
        /// Reset loads this into the respawn countdown, so the first shield can appear only once
        /// this much time has passed outside state 18 with no shield up.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration until next shield can be made when broken.")]
        public float ShieldRespawnInitial { get; set; } = 10;

        /// <summary>
        /// When HurtShield reports true during a block, the countdown restarts at a random value in
        /// this range, for example somewhere between 15 and 20 seconds.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration until next shield can be made when broken.")]
        public CalteRia.Types.Range ShieldRespawnDuration { get; set; } = new CalteRia.Types.Range(15, 20);

        /// <summary>
        /// Owned by this actor: Init, Uninit, Reset, Tick, Render, pausing, visibility and packets
        /// are all forwarded to it.
        /// </summary>
        protected EnforcerShield _shield = new EnforcerShield();
        /// <summary>
        /// Latched true by Tick when the respawn countdown runs out; cleared on entering
        /// SpawnShield or by StopAction.
        /// </summary>
        protected bool _canSpawnShield;
        /// <summary>
        /// When set, SelectAttack switches to the special pattern and SelectSpecial turns it into a
        /// stampede, clearing the flag.
        /// </summary>
        protected bool _hasShieldBreakReaction;
        /// <summary>
        /// Counts down only on the authority, while no shield is active and the FSM is outside
        /// state 18.
        /// </summary>
        protected float _shieldRespawnTimer;

        /// <summary>
        /// Each damaging hit counts toward this total and restarts the SafetyDetectionDuration
        /// window; with 10 and 3 seconds, ten hits each landing within 3 seconds of the previous
        /// one make the safety reaction available.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Damage before doing the safety reaction")]
        public int SafetyDetectionHitCount { get; set; } = 10;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Duration to monitor boss safety against spammed attacks.")]
        public float SafetyDetectionDuration { get; set; } = 3;

        /// <summary>
        /// Loaded into _safetyCooldownTimer by DoneSafetyReaction; no new safety reaction is
        /// available until it drops to zero.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Cooldown before another safety reaction can be done.")]
        public float SafetyCooldownDuration { get; set; } = 10;

        /// <summary>
        /// Chance that StartSafetyReaction uses the super special pattern, which stampedes only if
        /// the stampede delay allows, instead of the special pattern.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Chance of stampede when safety reaction.")]
        public float SafetyStampedeChance { get; set; } = 0.5f;

        /// <summary>
        /// Used only when a grudge or proximity reaction is also available: a random roll below
        /// this value lets the safety reaction win.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("Chance of picking the safety reaction over a grudge.")]
        public float SafetyVsGrudgePriorityChance { get; set; } = 0.8f;

        /// <summary>
        /// Safety state: hits counted in the current window, the window's remaining time, the
        /// cooldown after a reaction and whether one is running.
        /// </summary>
        private int _safetyHitCount;
        private float _safetyDetectionTimer;
        private float _safetyCooldownTimer;
        public bool _safetyReactionActive;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_LASER_BLAST)]
        [Description("Number of shots to fire during the laser blast (normal)")]
        public int LaserBlastShotCountNormal { get; set; } = 3;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_LASER_BLAST)]
        [Description("Number of shots to fire during the laser blast (enraged)")]
        public int LaserBlastShotCountEnraged { get; set; } = 6;

        /// <summary>
        /// OnAttackEnd compares the finished shot count against this to choose between another shot
        /// and recovery.
        /// </summary>
        public int LaserBlastShotCountCurrent
        {
            get { return IsEnraged ? LaserBlastShotCountEnraged : LaserBlastShotCountNormal; }
        }

        /// <summary>
        /// StartStampede draws the number of Triceraton spawns from this range; Init sizes the pool
        /// at twice the maximum, 20 for the default.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_STAMPEDE)]
        [Description("Number of enemies to spawn during Stampede")]
        public CalteRia.Types.Range StampedeSpawnCount { get; set; } = new CalteRia.Types.Range(8f, 10f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_STAMPEDE)]
        [Description("Delay between each spawned enemy.")]
        public float StampedeSpawnDelayNormal { get; set; } = 1.2f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_STAMPEDE)]
        [Description("Delay between each spawned enemy.")]
        public float StampedeSpawnDelayEnraged { get; set; } = 0.7f;

        /// <summary>
        /// Pause between consecutive stampede spawns, shorter while enraged.
        /// </summary>
        public float StampedeSpawnDelayCurrent
        {
            get { return IsEnraged ? StampedeSpawnDelayEnraged : StampedeSpawnDelayNormal; }
        }

        /// <summary>
        /// One value per difficulty setting; StartSuperSpecial allows a new stampede only once
        /// _lastStampedeTimer exceeds the value for the current setting.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_STAMPEDE)]
        [Description("Minimum delay between the end of a stampede and the start of another.")]
        public DifficultyFloat StampedeDelay { get; set; } = new DifficultyFloat(8, 6, 4);

        /// <summary>
        /// Pool key for the stampede spawns; SpawnTriceraton casts whatever it spawns to
        /// Triceraton.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [ActorPath]
        [Category(CATEGORY_CLASS_BOSS_STAMPEDE)]
        [Description("Enemy type to spawn for the Stampede")]
        public string StampedePath { get; set; } = "";

        /// <summary>
        /// Number of spawns flagged as active encounters, capped at the drawn spawn count.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOSS_STAMPEDE)]
        [Description("Get number of stampede enemies to spawn.")]
        public CalteRia.Types.Range StampedeActiveEncounterCount { get; set; } = new CalteRia.Types.Range(1, 3);

        /// <summary>
        /// One flag per planned spawn, shuffled so the active ones land at random positions in the
        /// sequence.
        /// </summary>
        private List<bool> _stampedeActiveEncounterFlags = new List<bool>();
        private bool _stampedeActive;
        /// <summary>
        /// Next entry in the flag list to spawn; the stampede ends once it reaches the list's
        /// length.
        /// </summary>
        private int _stampedeSpawnIndex;
        private float _stampedeSpawnTimer;
        /// <summary>
        /// Sign used to place spawns one game resolution width to one side of the camera centre and
        /// to set which way they face.
        /// </summary>
        private float _stampedeDirection;
        /// <summary>
        /// Shake timers: the interval timer paces individual shakes, the hold timer keeps shaking
        /// going after each spawn.
        /// </summary>
        private float _stampedeShakeIntervalTimer;
        private float _stampedeShakeHoldTimer;
        /// <summary>
        /// -1 while no stampede has finished or one is running; otherwise seconds since the last
        /// stampede ended, compared against StampedeDelay.
        /// </summary>
        private float _lastStampedeTimer;
        /// <summary>
        /// Cleared and refilled with living players each time a spawn is placed.
        /// </summary>
        private List<Player> _tempTargetList = new List<Player>();

        /// <summary>
        /// Init creates a pool of three for this effect when the path is set; OnAttackOutcome
        /// spawns it on a poke hit.
        /// </summary>
        [ActorPath("FX", typeof(FX))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Boss")]
        [Description("")]
        public string PokeFXPath { get; set; } = "";

        /// <summary>
        /// True while a grudge reaction has paused the laser blast; makes StopAction keep the blast
        /// open and OnAttackEnd resume shooting.
        /// </summary>
        public bool _laserBlastInterruptedByGrudge;

        #region Animations

        /// <summary>
        /// Init binds the antic and recovery animations to this actor's Animator; the three shot
        /// animations are read only by ID in GetAttackAnimations.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID LaserBlastGunAnticAnim { get; set; } = new AnimationID("Gunantic");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID LaserBlastGunRecoveryAnim { get; set; } = new AnimationID("Gunrecovery");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID LaserBlastGunShotDiagonalDownAnim { get; set; } = new AnimationID("Gundown");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID LaserBlastGunShotForwardAnim { get; set; } = new AnimationID("Gunhoriz");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID LaserBlastGunShotDiagonalUpAnim { get; set; } = new AnimationID("Gunup");

        #endregion

        /// <summary>
        /// Sets base tuning: the proximity zone spans x from -80 to 80 and y from -48 to 48, and at
        /// most two stampede spawns may be active summons at once.
        /// </summary>
        public Zorax()
        {
            ShouldFacePlayerWhileRoaming = true;
            AttackReachExtensionX = 8;
            ProximityReactionZone = new Rectangle(-80, -48, 160, 96);
            CanDoSuperSpecialAttackAsGrudgeReaction = false;
            SummonMaxCount = 2;
        }

        /// <summary>
        /// The poke is exempt from the attack token, so a jump onto the horns is answered even
        /// without one.
        /// </summary>
        protected override bool NeedsTokenToAttack
        {
            get { return base.NeedsTokenToAttack && !_fsm.IsInState((byte)ZoraxState.PokeAttack); }
        }

        #region Overrides

        protected override bool CanWallSplat => false;

        /// <summary>
        /// While shielded, hits do not turn the boss toward the attacker, so the shielded front
        /// stays where it was.
        /// </summary>
        public override bool FaceInstigatorOnHit
        {
            get { return !_shield.ShieldActive; }
        }

        /// <summary>
        /// Requires a target; with the shield up, only a grounded target counts, so a jumping
        /// player cannot make the shielded boss turn.
        /// </summary>
        protected bool CanFaceTarget
        {
            get { return (Target != null) && (!_shield.ShieldActive || Target.IsOnGround); }
        }

        protected override bool ShouldFaceTargetOnIdle
        {
            get
            {
                return false; // roam behavior and roaming state will take care of it
            }
        }

        public bool IsShieldActive
        {
            get { return _shield.ShieldActive; }
        }

        /// <summary>
        /// Needs all four: no reaction running, enough hits counted, the detection window still
        /// open and the cooldown used up.
        /// </summary>
        protected bool IsSafetyReactionAvailable
        {
            get
            {
                return !_safetyReactionActive && _safetyHitCount >= SafetyDetectionHitCount && _safetyDetectionTimer > 0 && _safetyCooldownTimer <= 0;
            }
        }

        /// <summary>
        /// Pausing also freezes the shield's animation so it stays in step with the body.
        /// </summary>
        public override bool Paused
        {
            get
            {
                return base.Paused;
            }
            set
            {
                base.Paused = value;
                _shield.AnimationPaused = value;
            }
        }

        /// <summary>
        /// Mirrors visibility onto the shield so it is culled along with the body.
        /// </summary>
        public override bool IsVisibleOnScreen
        {
            get { return base.IsVisibleOnScreen; }
            protected set
            {
                base.IsVisibleOnScreen = value;
                _shield.IsVisibleOnScreen = value;
            }
        }

        /// <summary>
        /// The shield is set up after the base Init, using the HP and offset properties as they
        /// stand then.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _shield.Init();
            _shield.Setup(this, ShieldHP, ShieldOffset);

            LaserBlastGunAnticAnim.Source = Animator;
            LaserBlastGunRecoveryAnim.Source = Animator;

            // Attacks and pools are loaded only outside the editor; SetupHornsAlwaysHurt in Reset
            // relies on the poke attacks fetched here.
            if (!ContextManager.Singleton.EditorMode)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ZoraxPunch");
                _laserBlastAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ZoraxLaserBlast");
                _pokeTriggerAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ZoraxPokeTrigger");
                _pokeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("ZoraxPoke");

                if (!string.IsNullOrEmpty(PokeFXPath))
                    GameObjectPoolManager.Singleton.AddPool(PokeFXPath, 3);

                if (!string.IsNullOrEmpty(StampedePath))
                    GameObjectPoolManager.Singleton.AddPool(StampedePath, (int)StampedeSpawnCount.Max * 2);
            }
        }

        /// <summary>
        /// Shuts the shield down before the base, reversing the Init order.
        /// </summary>
        public override void Uninit()
        {
            _shield.Uninit();
            base.Uninit();
        }

        /// <summary>
        /// Returns every laser, shield, stampede and safety field to its start value;
        /// _lastStampedeTimer at -1 lets the first super special stampede without waiting for
        /// StampedeDelay.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _laserBlastShotDirection = LaserBlastDirection.Count;
            _laserBlastCurrentIndex = 0;
            _laserBlastDirectionChoices.Clear();
            _laserBlastDirectionHistory.Clear();
            _laserBlastInterruptedByGrudge = false;
            _replicateLaserBlast = false;
            _shield.Reset();
            _canSpawnShield = false;
            _hasShieldBreakReaction = false;
            _shieldRespawnTimer = ShieldRespawnInitial;
            _stampedeActive = false;
            _stampedeActiveEncounterFlags.Clear();
            _stampedeSpawnIndex = 0;
            _stampedeSpawnTimer = 0;
            _stampedeDirection = 0;
            _stampedeShakeIntervalTimer = 0;
            _stampedeShakeHoldTimer = 0;
            _tempTargetList.Clear();
            _safetyDetectionTimer = 0;
            _safetyCooldownTimer = 0;
            _safetyHitCount = 0;
            _safetyReactionActive = false;
            _lastStampedeTimer = -1;

            // Guarded like Init, since the poke attacks exist only outside the editor.
            if (!ContextManager.Singleton.EditorMode)
            {
                SetupHornsAlwaysHurt();
            }
        }

        /// <summary>
        /// Adds the handlers in the same order as the ZoraxState values, after the base states.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateLaserBlastAntic));
            _fsm.AddState(new FSM.State(StateLaserBlastShoot));
            _fsm.AddState(new FSM.State(StateLaserBlastRecovery));
            _fsm.AddState(new FSM.State(StateStampede));
            _fsm.AddState(new FSM.State(StateSpawnShield));
            _fsm.AddState(new FSM.State(StatePokeAttack));
            _fsm.AddState(new FSM.State(StateWaitToTurn));
        }

        /// <summary>
        /// Builds the poke trigger and poke damage infos once, and only on the damage authority.
        /// </summary>
        private void SetupHornsAlwaysHurt()
        {
            if (HasDamageAuthority)
            {
                _currentPokeTriggerDamageInfo = _pokeTriggerAttack.GenerateDamageInfo(this);
                _currentPokeAttackDamageInfo = _pokeAttack.GenerateDamageInfo(this);
            }
        }

        /// <summary>
        /// Every damaging hit counted on the authority adds one to the safety count and reopens the
        /// detection window at its full length.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            base.ProcessAttackResult(attackResult, processType);

            if (HasAuthority && attackResult.DidDamage)
            {
                _safetyHitCount++;
                _safetyDetectionTimer = SafetyDetectionDuration;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (HasAuthority)
            {
                // The cooldown keeps falling below zero; availability only checks that it is at
                // most zero.
                _safetyCooldownTimer -= deltaTime;

                if (_safetyDetectionTimer > 0)
                {
                    _safetyDetectionTimer -= deltaTime;

                    // When the window runs out the count is cleared, so hits spaced further apart
                    // than SafetyDetectionDuration never add up.
                    if (_safetyDetectionTimer <= 0)
                    {
                        _safetyHitCount = 0;
                    }
                }
            }

            _shield.Tick(deltaTime);

            // A shield left up when the boss dies is destroyed here.
            if (IsDead && _shield.ShieldActive && !_shield.IsDead)
            {
                _shield.DestroyShield();
            }

            // The countdown only latches the flag; the shield itself is made later, when
            // SelectAttack moves to SpawnShield.
            if (HasAuthority && !_fsm.IsInState(SHIELD_RESPAWN_BLOCKING_STATE) && !_shield.ShieldActive)
            {
                _shieldRespawnTimer -= deltaTime;

                if (_shieldRespawnTimer <= 0)
                {
                    _canSpawnShield = true;
                }
            }

            // Shake pacing: the first tick after a spawn shakes at once because the interval timer
            // is already at or below zero.
            if (_stampedeShakeHoldTimer > 0)
            {
                _stampedeShakeHoldTimer -= deltaTime;
                _stampedeShakeIntervalTimer -= deltaTime;

                if (_stampedeShakeIntervalTimer <= 0)
                {
                    Scene2d.Active.ApplyGeneralCameraShake(STAMPEDE_SHAKE_INTENSITY, STAMPEDE_SHAKE_INTERVAL, global::Paris.System.Input.RumbleLevel.None, global::Paris.System.Input.ParisInputType.All);
                    _stampedeShakeIntervalTimer = STAMPEDE_SHAKE_INTERVAL;
                }
            }

            // Runs every tick whatever the FSM state, so spawns keep coming after the Stampede
            // state has gone back to idle.
            UpdateStampede(deltaTime);

            // Only counts up after a stampede has ended; -1 leaves it frozen.
            if (_lastStampedeTimer >= 0)
            {
                _lastStampedeTimer += deltaTime;
            }
        }

        public override void Render()
        {
            base.Render();

            // The shield draws after the body, using the same render priority.
            _shield.Render(this.GetRenderPriority());
        }

        /// <summary>
        /// Widens the visibility box by the shield's current frame so the boss is not culled while
        /// only its shield is in view.
        /// </summary>
        public override Microsoft.Xna.Framework.Rectangle GetVisibilityZone()
        {
            Microsoft.Xna.Framework.Rectangle vizBox = base.GetVisibilityZone();

            if (_shield.ShieldActive)
            {
                vizBox = Microsoft.Xna.Framework.Rectangle.Union(vizBox, _shield.ShieldAnimator.GetCurrentFrameRect());
            }

            return vizBox;
        }

        /// <summary>
        /// Body boxes come first, then the shield's boxes, which only count while the shield is
        /// active.
        /// </summary>
        public override int GetVulnerabilityBoxCount()
        {
            int boxCount = base.GetVulnerabilityBoxCount();

            if (_shield.ShieldActive)
            {
                boxCount += _shield.GetVulnerabilityBoxCount();
            }

            return boxCount;
        }

        /// <summary>
        /// Maps indexes past the body boxes onto the shield: with 3 body boxes, index 4 asks the
        /// shield for its box 1. Past the body with no shield, an empty rectangle is returned.
        /// </summary>
        public override Microsoft.Xna.Framework.Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            if (index < base.GetVulnerabilityBoxCount())
            {
                return base.GetVulnerabilityBox(index, global);
            }
            else
            {
                if (_shield.ShieldActive)
                {
                    return _shield.GetVulnerabilityBox(index - base.GetVulnerabilityBoxCount(), global);
                }
            }

            return Microsoft.Xna.Framework.Rectangle.Empty;
        }

        /// <summary>
        /// Same index mapping as GetVulnerabilityBox; returns an empty name when the index is past
        /// the body and there is no shield.
        /// </summary>
        public override string GetVulnerabilityBoxName(int index)
        {
            if (index < base.GetVulnerabilityBoxCount())
            {
                return base.GetVulnerabilityBoxName(index);
            }
            else
            {
                if (_shield.ShieldActive)
                {
                    return _shield.GetVulnerabilityBoxName(index - base.GetVulnerabilityBoxCount());
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Ignored hits, hits without extended damage info or an attacker, or hits while no living
        /// shield is up go straight to the base.
        /// </summary>
        public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
        {
            if (ShouldIgnoreAttack(dmg))
            {
                return AttackResult.Unaffected;
            }

            // Modify collision results if attacked against shield
            DamageInfoEx dmgEx = dmg as DamageInfoEx;

            if (dmgEx != null && attacker != null && _shield.ShieldActive && !_shield.IsDead)
            {
                // A shield breaker destroys the shield and then falls through to the base, so the
                // same hit still lands on the body.
                if (dmgEx.IsShieldBreaker)
                {
                    _shield.DestroyShield();
                }
                else
                {
                    // The hit is blocked only when the attacker is on the side the boss faces;
                    // hits from behind reach the base.
                    if (ParisMath.GetFlipToTarget(Position, attacker.Position) == HorizontalFlipped)
                    {
                        // attack hit the shield
                        Rectangle vulnBox = GetVulnerabilityBox(vulnerabilityBoxIndex);
                        AttackResultEx result = CreateDefaultAttackResult(attacker, attackBoxIndex, dmgEx, vulnerabilityBoxIndex);

                        // Records the hit and attacker itself, since the base ApplyAttack is
                        // skipped for a blocked hit.
                        AddHitToProcessed(dmg);
                        LastAttacker = attacker;
                        BlockIncomingAttack(dmgEx, result);

                        return result;
                    }
                }
            }

            return base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
        }

        /// <summary>
        /// Damages the shield with the blocked attack; when HurtShield returns true the respawn
        /// countdown restarts from a random ShieldRespawnDuration.
        /// </summary>
        public override void OnAttackBlock(DamageInfoEx attackInfo, AttackResult attackResult)
        {
            base.OnAttackBlock(attackInfo, attackResult);

            if (_shield.HurtShield(attackInfo))
            {
                _shieldRespawnTimer = ShieldRespawnDuration.GetRandomFloat();
            }
        }

        /// <summary>
        /// A pending shield-break reaction becomes a stampede unless one is already running; every
        /// other special is a laser blast.
        /// </summary>
        protected override void SelectSpecial()
        {
            if (_hasShieldBreakReaction && !_stampedeActive)
            {
                _hasShieldBreakReaction = false;
                _specialCurrent = (byte)ZoraxAction.Stampede;
            }
            else
            {
                _specialCurrent = (byte)ZoraxAction.LaserBlast;
            }
        }

        /// <summary>
        /// Stampedes if none is running and either none has finished yet or more than StampedeDelay
        /// has passed since the last; for a delay of 6, a stampede ending at time 0 allows the next
        /// only after 6 seconds. Otherwise it fires a laser blast.
        /// </summary>
        protected override void StartSuperSpecial()
        {
            if ((!_stampedeActive) && ((_lastStampedeTimer < 0) || (_lastStampedeTimer > StampedeDelay.Get(GameInfo.Singleton.DifficultySetting))))
            {
                StartAction((byte)ZoraxAction.Stampede);
            }
            else
            {
                StartAction((byte)ZoraxAction.LaserBlast);
            }
        }

        /// <summary>
        /// While roaming, a pending shield, shield-break or safety reaction lets an attack start
        /// even when the roamer is not ready, so SelectAttack gets to run it.
        /// </summary>
        protected override bool TryStartAttack(bool isPriorityRequest)
        {
            if (_currentPattern == BossHenchmanPattern.Roam)
            {
                if (!_roamer.AttackReady && (_canSpawnShield || _hasShieldBreakReaction || IsSafetyReactionAvailable))
                {
                    // attack roaming behavior is not ready, attempt to start other attacks
                    return true;
                }
            }
            else
            {
                // if low on health and not in boss pattern, safety comes before acquiring priority
                if (IsSafetyReactionAvailable)
                    return true;
            }

            return base.TryStartAttack(isPriorityRequest);
        }

        /// <summary>
        /// While roaming, checks in order the safety reaction, the shield-break reaction and shield
        /// creation, then leaves the choice to the base.
        /// </summary>
        protected override void SelectAttack()
        {
            if (!CanDoBehavior())
            {
                return;
            }

            if (_currentPattern == BossHenchmanPattern.Roam)
            {
                // With a grudge or proximity reaction also available, a roll below
                // SafetyVsGrudgePriorityChance picks safety; otherwise the base gets its turn.
                if (IsSafetyReactionAvailable && (!(IsGrudgeReactionAvailable || IsProximityReactionAvailable) || ParisMath.GetRandom() < SafetyVsGrudgePriorityChance))
                {
                    StartAction((byte)ZoraxAction.SafetyReaction);
                    return;
                }

                if (_hasShieldBreakReaction && !_stampedeActive)
                {
                    ChangePattern(BossHenchman.BossHenchmanPattern.SpecialAttack);
                    StartSpecial();
                    return;
                }

                if (_canSpawnShield)
                {
                    _fsm.ChangeState((byte)ZoraxState.SpawnShield);
                    return;
                }

                // in all other cases, let roaming controller dictate attacks
            }

            base.SelectAttack();
        }

        /// <summary>
        /// Only the authority starts actions, and the current slot is released before any of them
        /// begins.
        /// </summary>
        protected override void StartAction(byte action)
        {
            if (!HasAuthority)
            {
                return;
            }

            ReleaseCurrentSlot();

            switch (action)
            {
                case (byte)ZoraxAction.SafetyReaction:
                    // The safety reaction hops to the charge attack position first; OnHopEnd then
                    // starts it.
                    var hopTarget = GetChargeAttackPosition(true);
                    StartHop((byte)ZoraxAction.SafetyReaction, hopTarget);
                    return;
                case (byte)ZoraxAction.LaserBlast:
                    _fsm.ChangeState((byte)ZoraxState.LaserBlastAntic);
                    return;
                case (byte)ZoraxAction.Stampede:
                    _fsm.ChangeState((byte)ZoraxState.Stampede);
                    return;
            }

            base.StartAction(action);
        }

        /// <summary>
        /// Starts the safety reaction only when the finished hop was queued for it, before the base
        /// handles the hop end.
        /// </summary>
        protected override void OnHopEnd()
        {
            if (HasAuthority && _hopNextAction == (byte)ZoraxAction.SafetyReaction)
            {
                StartSafetyReaction();
            }

            base.OnHopEnd();
        }

        /// <summary>
        /// Faces the middle of the attack area, then picks a stampede through the super special
        /// pattern or a laser blast through the special pattern.
        /// </summary>
        private void StartSafetyReaction()
        {
            HorizontalFlipped = AttackPositionCenter.X < Position.X;

            _safetyReactionActive = true;

            if (!_stampedeActive && ParisMath.GetRandom() < SafetyStampedeChance)
            {
                ChangePattern(BossHenchman.BossHenchmanPattern.SuperSpecialAttack);
                StartSuperSpecial();
            }
            else
            {
                ChangePattern(BossHenchman.BossHenchmanPattern.SpecialAttack);
                StartSpecial();
            }
        }

        /// <summary>
        /// Ends a safety reaction: the count and window are cleared and the cooldown starts.
        /// </summary>
        private void DoneSafetyReaction()
        {
            _safetyHitCount = 0;
            _safetyDetectionTimer = 0;
            _safetyCooldownTimer = SafetyCooldownDuration;
            _safetyReactionActive = false;
        }

        /// <summary>
        /// Order matters: a pending shield request is pushed back first, then an interrupted laser
        /// blast skips both ending steps so the blast stays open while the grudge reaction runs.
        /// </summary>
        protected override void StopAction()
        {
            if (!HasAuthority)
            {
                return;
            }

            if (_canSpawnShield)
            {
                // A shield was wanted but could not be created during this action; delay the next attempt.
                _canSpawnShield = false;
                _shieldRespawnTimer = GRUDGE_ATTACK_COOLDOWN;
            }

            if (_laserBlastInterruptedByGrudge)
            {
                return;
            }

            // A safety reaction ends through DoneSafetyReaction instead of the base StopAction.
            if (_safetyReactionActive)
            {
                DoneSafetyReaction();
            }
            else
            {
                base.StopAction();
            }
        }

        /// <summary>
        /// On the authority, the end of a grudge reaction that paused the blast sets the attack
        /// cooldown and goes back to shooting.
        /// </summary>
        protected override void OnAttackEnd()
        {
            if (HasAuthority)
            {
                // a grudge reaction that interrupted the laser blast has ended, resume shooting
                if (_grudgeReactionActive && _laserBlastInterruptedByGrudge)
                {
                    _attackCooldownTimer = GRUDGE_ATTACK_COOLDOWN;
                    _laserBlastInterruptedByGrudge = false;
                    _grudgeReactionActive = false;
                    _fsm.ChangeState((byte)ZoraxState.LaserBlastShoot);
                    return;
                }

                // Zorax does laser blast for 3 or 6 shots.
                // The grudge reaction during a ZoraxAction.LaserBlast will interrupt it until the grudge reaction is done.
                if (CurrentEnemyAttack == _laserBlastAttack)
                {
                    // With 3 shots, finishing shots one and two gives an index of 1 and 2, below
                    // 3, so another shot follows; after the third the index is 3 and recovery
                    // starts.
                    _laserBlastCurrentIndex++;

                    if (_laserBlastCurrentIndex < LaserBlastShotCountCurrent)
                    {
                        // A grudge reaction interrupts between shots only when one is available
                        // and players are nearby.
                        if (IsGrudgeReactionAvailable && _proximityNearbyPlayers.Count > 0)
                        {
                            _laserBlastInterruptedByGrudge = true;
                            StartGrudgeReaction();
                        }
                        else
                        {
                            _fsm.ChangeState((byte)ZoraxState.LaserBlastShoot);
                        }
                    }
                    else
                    {
                        _fsm.ChangeState((byte)ZoraxState.LaserBlastRecovery);
                    }

                    return;
                }
            }

            base.OnAttackEnd();
        }

        /// <summary>
        /// While shielded, a turn toward Target goes through WaitToTurn instead of turning at once;
        /// it is skipped for a target within MIN_DISTANCE_BEFORE_FACE_CHANGE horizontally, or for
        /// one that is airborne.
        /// </summary>
        public override void TryTurnToFace(GameObject2d target)
        {
            if (_shield.ShieldActive)
            {
                if (CanFaceTarget)
                {
                    if (Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE)
                    {
                        var newFlippedStatus = ParisMath.GetFlipToTarget(Position, Target.Position);

                        if (newFlippedStatus != HorizontalFlipped)
                        {
                            _fsm.ChangeState((byte)ZoraxState.WaitToTurn);
                            return;
                        }
                    }
                }
            }
            else
            {
                base.TryTurnToFace(target);
            }
        }

        /// <summary>
        /// The "Stampede" animation message can start the stampede before the animation ends; the
        /// guard keeps StateStampede's own start from running it twice.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            if (messageName == "Stampede" && !_stampedeActive)
            {
                StartStampede();
            }
        }

        /// <summary>
        /// Ends any stampede, starts the delay count from 0 and kills every Triceraton in the
        /// scene, including ones this boss did not spawn.
        /// </summary>
        protected override void CleanupSpawnedObjects(bool kill)
        {
            base.CleanupSpawnedObjects(kill);

            _stampedeActive = false;
            _lastStampedeTimer = 0;

            foreach (Triceraton spawn in Scene2d.Active.GetGameObjectsOfType<Triceraton>())
            {
                spawn.Kill();
            }
        }

        #endregion

        #region Stampede

        /// <summary>
        /// Builds the spawn plan: with 9 spawns and 2 active encounters the list is two true flags
        /// and seven false, then shuffled. The first spawn follows on the next UpdateStampede
        /// because the spawn timer is 0.
        /// </summary>
        private void StartStampede()
        {
            if (!HasAuthority)
            {
                return;
            }

            if (_stampedeActive)
            {
                return;
            }

            _stampedeActiveEncounterFlags.Clear();

            int stampedeSpawnCnt = StampedeSpawnCount.GetRandomInt();
            int stampedeActiveCnt = Math.Min(StampedeActiveEncounterCount.GetRandomInt(), stampedeSpawnCnt);

            for (int i = 0; i < stampedeActiveCnt; i++)
            {
                _stampedeActiveEncounterFlags.Add(true);
            }

            for (int i = stampedeActiveCnt; i < stampedeSpawnCnt; i++)
            {
                _stampedeActiveEncounterFlags.Add(false);
            }

            Helpers.Shuffle(_stampedeActiveEncounterFlags, ParisMath.DefaultRandomizer);
            _stampedeActive = true;
            _stampedeSpawnIndex = 0;
            _stampedeSpawnTimer = 0;
            // Spawns come from the side opposite the sign of HorizontalValue; _lastStampedeTimer
            // stays at -1 while the stampede runs.
            _stampedeDirection = -HorizontalValue;
            _lastStampedeTimer = -1;
        }

        /// <summary>
        /// Places one spawn each time the timer runs out until every planned entry is used.
        /// </summary>
        private void UpdateStampede(float deltaTime)
        {
            if (!HasAuthority || !_stampedeActive)
            {
                return;
            }

            _stampedeSpawnTimer -= deltaTime;

            if (_stampedeSpawnTimer <= 0 && _stampedeSpawnIndex < _stampedeActiveEncounterFlags.Count)
            {
                GameCamera2d camera = Scene2d.Active.CurrentCamera;

                _tempTargetList.Clear();
                foreach (var p in Scene2d.Active.Players.Values)
                {
                    var player = (Player)p;

                    if (player != null && player.Active && !player.IsKO)
                    {
                        _tempTargetList.Add(player);
                    }
                }

                Vector3 spawnPosition;
                float attackAreaTop = Math.Min(AttackPositionTopLeft.Y, AttackPositionTopRight.Y);
                float attackAreaBottom = Math.Max(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y);

                // Spawns 0, 3, 6 and so on pick a random living player and use that player's Y
                // plus or minus 16, clamped to the attack area; the others use a random Y inside
                // the attack area.
                if ((_stampedeSpawnIndex % 3) == 0 && _tempTargetList.Count > 0)
                {
                    Player targetPlayer = _tempTargetList[ParisMath.GetRandom(0, _tempTargetList.Count - 1)];

                    spawnPosition = new Vector3(
                        camera.CenterPos.X + _stampedeDirection * EngineSettings.Singleton.GameResolution.X,
                        ParisMath.Clamp(targetPlayer.Position.Y + ParisMath.GetRandom(-16, 16),
                            attackAreaTop,
                            attackAreaBottom),
                        Position.Z
                    );
                }
                else
                {
                    spawnPosition = new Vector3(
                        camera.CenterPos.X + _stampedeDirection * EngineSettings.Singleton.GameResolution.X,
                        ParisMath.GetRandom(attackAreaTop, attackAreaBottom),
                        Position.Z
                    );
                }

                // A flagged spawn becomes an active encounter only while fewer than SummonMaxCount
                // summons are active; otherwise it runs as a plain charge.
                bool isActive = _activeSummons.Count < SummonMaxCount && _stampedeActiveEncounterFlags[_stampedeSpawnIndex];

                SpawnTriceraton(Guid.Empty, spawnPosition, (_stampedeDirection > 0), isActive);

                _stampedeSpawnIndex++;

                // After the last spawn the stampede ends and the delay count toward the next one
                // starts from 0.
                if (_stampedeSpawnIndex < _stampedeActiveEncounterFlags.Count)
                {
                    _stampedeSpawnTimer = StampedeSpawnDelayCurrent;
                }
                else
                {
                    _stampedeActive = false;
                    _lastStampedeTimer = 0;
                }
            }
        }

        /// <summary>
        /// On a copy whose remote role is the authority, replays the spawn with the same ID, turned
        /// the same way and with the same active flag.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            if (messageType == (int)GameNetworkMessageType.ActorSpawned && RemoteRole == Engine.NetworkRole.Authority)
            {
                ActorSpawnedExtraInfo info = (ActorSpawnedExtraInfo)param;
                SpawnTriceraton(info.ID, info.Position, (info.Direction.X < 0), info.Userdata == 1);
            }
        }

        /// <summary>
        /// Shared by the authority and the replicas; the spawn starts a full game resolution width
        /// from the camera centre, and X boundary collision is turned off for it.
        /// </summary>
        private void SpawnTriceraton(Guid forceGuid, Vector3 spawnPosition, bool direction, bool isActiveEncounter)
        {
            Triceraton spawn = (Triceraton)GameObjectPoolManager.Singleton.SpawnObject(StampedePath, spawnPosition, forceGuid);
            spawn.BodyComponent.CollideWithBoundaryX = false;
            spawn.Creator = this;
            spawn.HorizontalFlipped = direction;

            // Only the authority broadcasts the spawn, sending its facing as UnitX times
            // HorizontalValue and the active flag as 1 or 0.
            if (Role == Engine.NetworkRole.Authority)
            {
                SendMessage(this, (int)GameNetworkMessageType.ActorSpawned,
                    new ActorSpawnedExtraInfo(spawn.Id, spawn.Position, Vector3.UnitX * spawn.HorizontalValue, isActiveEncounter ? 1 : 0), true, true);
            }

            spawn.StampedeCharge(isActiveEncounter);

            // Active encounters count against SummonMaxCount; every spawn restarts the shake hold.
            if (isActiveEncounter)
            {
                _activeSummons.Add(spawn);
            }

            _stampedeShakeHoldTimer = STAMPEDE_SHAKE_HOLD_DURATION;
        }

        #endregion

        /// <summary>
        /// Replicas enter LaserBlastShoot only from ReadPacketInternal, which has the shot
        /// direction, so a plain network state change to it is refused.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            // leave LaserBlastStateShoot by networking control
            if (newState == (byte)ZoraxState.LaserBlastShoot)
            {
                return false;
            }

            return base.CanNetworkChangeToState(newState);
        }

        /// <summary>
        /// Write order must match ReadPacketInternal: shield data, the replication flag, the
        /// direction byte when flagged, then the base data.
        /// </summary>
        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            _shield.WritePacket(packetWriter, forGameSync);

            packetWriter.Write(_replicateLaserBlast);

            if (_replicateLaserBlast)
            {
                packetWriter.Write((byte)_laserBlastShotDirection);
                _replicateLaserBlast = false;
            }

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            _shield.ReadPacket(packetReader, forGameSync);

            bool replicateLaserBlast = packetReader.ReadBoolean();

            if (replicateLaserBlast)
            {
                // Modulo 6 keeps the value within Right through UpLeft, so a bad byte can never
                // yield Count; the shot state then plays on this copy.
                _laserBlastShotDirection = (LaserBlastDirection)(packetReader.ReadByte() % 6);
                _fsm.ChangeState((byte)ZoraxState.LaserBlastShoot);
            }

            base.ReadPacketInternal(packetReader, forGameSync);
        }

        /// <summary>
        /// Returns true when the boss is farther from the left side than from the right: at X 100
        /// with sides 0 and 300, 100 is not greater than 200, so the result is false.
        /// </summary>
        protected override bool GetChargeAttackSide(float attackSideLeft, float attackSideRight, bool preventCorneringByPlayer)
        {
            var pos = Position;

            bool result = Math.Abs(pos.X - attackSideLeft) > Math.Abs(pos.X - attackSideRight);

            return result;
        }

        /// <summary>
        /// Unnormalized vectors with positive Y meaning down; Right and Count both give (1, 0).
        /// </summary>
        private Vector2 GetLaserBlastDirectionVector(LaserBlastDirection dir)
        {
            switch (dir)
            {
                case LaserBlastDirection.DownRight: return new Vector2(1f,  1f);
                case LaserBlastDirection.UpRight:   return new Vector2(1f, -1f);
                case LaserBlastDirection.DownLeft:  return new Vector2(-1f, 1f);
                case LaserBlastDirection.UpLeft:    return new Vector2(-1f,-1f);
                case LaserBlastDirection.Left:      return new Vector2(-1f, 0f);
                default:                            return new Vector2(1f,  0f);
            }
        }

        /// <summary>
        /// Normalizes the angle of the offset to the player into 0 to 2π; positive angles below π
        /// count as downward. For positive X, an angle of 40° gives DownRight, 10° gives Right and
        /// 300° gives UpRight.
        /// </summary>
        private LaserBlastDirection GetLaserBlastDirectionToPlayer(Player player)
        {
            var a = ParisMath.NormalizedOrZero(player.Position2D - Position2D);
            float angle = ParisMath.Angle(a);

            if (angle < 0)
                angle += 2 * MathHelper.Pi;

            float diagStartAngle = ParisMath.DegreeToRadian(22.5f);
            if (a.X > 0)
            {
                if (angle > diagStartAngle && angle < MathHelper.Pi)
                    return LaserBlastDirection.DownRight;
                else if (angle < (MathHelper.Pi * 2 - diagStartAngle) && angle > MathHelper.Pi)
                    return LaserBlastDirection.UpRight;
                else
                    return LaserBlastDirection.Right;
            }
            else if (a.X < 0)
            {
                // For negative X the straight band is 157.5° to 202.5°: 120° gives DownLeft and
                // 250° gives UpLeft.
                if (angle < (MathHelper.Pi - diagStartAngle))
                    return LaserBlastDirection.DownLeft;
                else if (angle > (MathHelper.Pi + diagStartAngle))
                    return LaserBlastDirection.UpLeft;
                else
                    return LaserBlastDirection.Left;
            }
            else // Zero
            {
                // A zero X, including a player straight above or below, shoots the way the boss
                // already faces.
                if (!IsFacingRight)
                    return LaserBlastDirection.Left;
                else
                    return LaserBlastDirection.Right;
            }
        }

        /// <summary>
        /// Left-pointing shots flip the sprite; the other directions face right.
        /// </summary>
        private bool GetLaserBlastFlip(LaserBlastDirection dir)
        {
            switch (dir)
            {
                case LaserBlastDirection.DownLeft:
                case LaserBlastDirection.Left:
                case LaserBlastDirection.UpLeft:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Up and down diagonals each share one animation for both sides, relying on the flip;
        /// straight shots use the forward animation.
        /// </summary>
        private AnimationID GetLaserBlastAnimation(LaserBlastDirection dir)
        {
            switch (dir)
            {
                case LaserBlastDirection.DownRight:
                case LaserBlastDirection.DownLeft:
                    return LaserBlastGunShotDiagonalDownAnim;
                case LaserBlastDirection.UpRight:
                case LaserBlastDirection.UpLeft:
                    return LaserBlastGunShotDiagonalUpAnim;
                default:
                    return LaserBlastGunShotForwardAnim;
            }
        }

        /// <summary>
        /// Diagonal vectors are normalized, so (1, 1) becomes about (0.707, 0.707) before being
        /// widened to a Vector3.
        /// </summary>
        public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
        {
            if (attack == _laserBlastAttack.ProjectileAttack)
            {
                var result = ParisMath.ToVector3(ParisMath.NormalizedOrZero(GetLaserBlastDirectionVector(_laserBlastShotDirection)));

                return result;
            }

            return base.GetProjectileSpawnDirection(attack);
        }

        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            // If Zorax ends up jumping on a player, he turns around and floats above the player until the player moves away.
            if (attackResult != null && attackResult.Victim != null && attackResult.Result == (int)AttackResultTypeEx.PokeTriggered)
            {
                // A poke trigger on a jumping character only counts while idle or roaming; a
                // player victim also becomes the target and is faced.
                if (_fsm.IsInState(IDLE_STATE) || IsInRoamingState)
                {
                    var victimChar = attackResult.Victim as Character;

                    if (victimChar != null && victimChar.IsJumping)
                    {
                        if (attackResult.Victim is Player)
                        {
                            SetTarget(attackResult.Victim as Player, true);
                            Face(Target);
                        }

                        _fsm.ChangeState((byte)ZoraxState.PokeAttack);
                    }
                }
            }

            // On a poke hit, the effect is placed inside the shifted overlap: with Overlap Y 40,
            // Height 10 and a larger Y of 120, the rectangle's Y becomes 70. A random point in it
            // sets the effect's X and Z, with the Y just below 120.
            if (attackResult != null && attackResult.Victim != null && attackResult.Result == (int)AttackResultTypeEx.PokeHurt)
            {
                float attackPosZ = Math.Max(attackResult.Victim.Position.Y, Position.Y);
                var attackSize = attackResult.Overlap;
                attackSize.Y = (int)attackPosZ - (attackSize.Y + attackSize.Height);
                var randomVoidPos = ParisMath.GetRandom(attackSize);
                var fxSpawnPos = new Vector3(randomVoidPos.X, attackPosZ + 0.1f, randomVoidPos.Y - 0.1f);
                
                FX hitEffect = (FX)GameObjectPoolManager.Singleton.SpawnObject(PokeFXPath, fxSpawnPos);
                hitEffect.HorizontalFlipped = HorizontalFlipped;
            }
        }

        /// <summary>
        /// A laser shot uses one shot animation chosen by direction, with no loop or recovery part,
        /// since LaserBlastRecovery plays its own recovery.
        /// </summary>
        public override void GetAttackAnimations(AttackStats attack, out string attackAnim, out string attackAnimLoop, out string attackAnimRecovery)
        {
            if (attack == _laserBlastAttack)
            {
                attackAnim = GetLaserBlastAnimation(_laserBlastShotDirection).ID;
                attackAnimLoop = "";
                attackAnimRecovery = "";
            }
            else
            {
                base.GetAttackAnimations(attack, out attackAnim, out attackAnimLoop, out attackAnimRecovery);
            }
        }

        /// <summary>
        /// Lists the direction toward every living active player, then drops recent shots; two
        /// players in the same direction add it twice, doubling its odds.
        /// </summary>
        private void PopulateLaserBlastDirectionChoices()
        {
            _laserBlastDirectionChoices.Clear();

            foreach (var p in Scene2d.Active.Players.Values)
            {
                var player = (Player)p;

                if (player != null && player.Active && !player.IsDead)
                {
                    _laserBlastDirectionChoices.Add(GetLaserBlastDirectionToPlayer(player));
                }
            }

            ExcludeChoicesByHistory();

            // Fallback when every player direction was excluded: only directions that do not point
            // toward an attack area edge the boss is close to are kept.
            while (_laserBlastDirectionChoices.Count == 0)
            {
                // Force a direction choice if there are none possible

                // Fallback on using attack area bounds
                float attackAreaLeft = Math.Min(AttackPositionTopLeft.X, AttackPositionBottomLeft.X);
                float attackAreaRight = Math.Min(AttackPositionTopRight.X, AttackPositionBottomRight.X);
                float attackAreaTop = Math.Min(AttackPositionTopLeft.Y, AttackPositionTopRight.Y);
                float attackAreaBottom = Math.Max(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y);

                // Near means within 80 units of the left or right edge, or within 52 of the top or
                // bottom edge.
                bool restrictionLeft = Position.X <= (attackAreaLeft + 80);
                bool restrictionRight = Position.X >= (attackAreaRight - 80);
                bool restrictionUp = Position.Y <= (attackAreaTop + 52);
                bool restrictionDown = Position.Y >= (attackAreaBottom - 52);

                // Near the left and top edges, Left, UpLeft, DownLeft and UpRight are dropped,
                // leaving Right and DownRight.
                for (int i = (int)LaserBlastDirection.Right; i < (int)LaserBlastDirection.Count; i++)
                {
                    var laserDir = GetLaserBlastDirectionVector((LaserBlastDirection)i);

                    if (
                        !(laserDir.X < 0 && restrictionLeft) &&
                        !(laserDir.X > 0 && restrictionRight) &&
                        !(laserDir.Y < 0 && restrictionUp) &&
                        !(laserDir.Y > 0 && restrictionDown)
                       )
                    {
                        _laserBlastDirectionChoices.Add((LaserBlastDirection)i);
                    }
                }

                // Exclude the last shot again, if it fails, we will add the last shot.
                ExcludeChoicesByHistory();

                // When history still empties the list, the oldest history entry is forgiven and
                // the fallback runs again.
                if (_laserBlastDirectionChoices.Count == 0 && _laserBlastDirectionHistory.Count > 0)
                {
                    // Forgive the choice history, in restrictive arenas the shot history combined
                    // with the area restrictions could otherwise prevent Zorax from targeting
                    _laserBlastDirectionHistory.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Removes every copy of each recent direction, since the list may hold duplicates.
        /// </summary>
        private void ExcludeChoicesByHistory()
        {
            foreach (var histDir in _laserBlastDirectionHistory)
            {
                while (_laserBlastDirectionChoices.Contains(histDir))
                {
                    _laserBlastDirectionChoices.Remove(histDir);
                }
            }
        }

        /// <summary>
        /// A target that has crossed to the other side by at least MIN_DISTANCE_BEFORE_FACE_CHANGE
        /// sends the boss to WaitToTurn, and the base idle tick is skipped for that frame.
        /// </summary>
        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (CanFaceTarget && Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE)
                    {
                        var newFlippedStatus = ParisMath.GetFlipToTarget(Position, Target.Position);

                        if (newFlippedStatus != HorizontalFlipped)
                        {
                            _fsm.ChangeState((byte)ZoraxState.WaitToTurn);
                            return;
                        }
                    }
                    break;
            }

            base.StateIdle(stateStep, deltaTime);
        }

        /// <summary>
        /// Same turn check as StateIdle, applied while roaming before the base roaming tick.
        /// </summary>
        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (CanFaceTarget && Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE)
                    {
                        var newFlippedStatus = ParisMath.GetFlipToTarget(Position, Target.Position);

                        if (newFlippedStatus != HorizontalFlipped)
                        {
                            _fsm.ChangeState((byte)ZoraxState.WaitToTurn);
                            return;
                        }
                    }
                    break;
            }

            base.StateRoaming(stateStep, deltaTime);
        }

        /// <summary>
        /// Stops X and Y movement while keeping Z, since XNA multiplies vectors component by
        /// component; also resets the shot count and history for a fresh blast and turns on armor.
        /// </summary>
        private void StateLaserBlastAntic(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    UpdateTarget();
                    Face(Target);
                    PlayAnimation(LaserBlastGunAnticAnim.ID, false);
                    BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);
                    _laserBlastCurrentIndex = 0;
                    _laserBlastDirectionHistory.Clear();
                    _laserBlastDirectionChoices.Clear();
                    HasArmor = true;

                    break;
                case FSM.StateStep.Tick:
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);

                    if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)ZoraxState.LaserBlastShoot);
                    }
                    break;
                // Leaving for Shoot or Recovery keeps the blast running; any other next state ends
                // the action.
                case FSM.StateStep.Destructor:
                    SetAnimationSpeed(1);
                    // normally, we'd end the attack when stopping this state, however for this, we want the state to stop by skipping it to shooting state
                    if (_fsm.NextState != (byte)ZoraxState.LaserBlastRecovery && _fsm.NextState != (byte)ZoraxState.LaserBlastShoot)
                    {
                        // in case of death or other state changes, end the attack
                        StopAction();
                    }
                    HasArmor = false;
                    break;
            }
        }

        /// <summary>
        /// Only the authority picks the direction; every copy then sets the flip from it, and
        /// BaseStateAttack runs after the switch with CurrentEnemyAttack already set to the laser.
        /// </summary>
        private void StateLaserBlastShoot(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:

                    CurrentEnemyAttack = _laserBlastAttack;

                    // choose any direction that is not NONE (first) or the last direction chosen (all shots after the first shot)
                    if (HasAuthority)
                    {
                        if (_laserBlastCurrentIndex == 0 && Target != null)
                        {
                            // If this is the first shot, just direct it towards the target
                            _laserBlastShotDirection = GetLaserBlastDirectionToPlayer(Target);
                        }
                        else
                        {
                            PopulateLaserBlastDirectionChoices();
                            _laserBlastShotDirection = _laserBlastDirectionChoices[ParisMath.GetRandom(0, _laserBlastDirectionChoices.Count - 1)];
                        }

                        _laserBlastDirectionHistory.Add(_laserBlastShotDirection);

                        // Trims history to at most two entries, the current shot and the one
                        // before it.
                        while (_laserBlastDirectionHistory.Count >= 3)
                        {
                            _laserBlastDirectionHistory.RemoveAt(0);
                        }

                        _replicateLaserBlast = true;
                    }

                    // set correct directionality for this shot
                    HorizontalFlipped = GetLaserBlastFlip(_laserBlastShotDirection);

                    // The animation runs faster while enraged or while a grudge reaction is
                    // available.
                    SetAnimationSpeed((IsEnraged || IsGrudgeReactionAvailable) ? EnragedMovementSpeedFactor : 1);
                    HasArmor = true;

                    break;
                case FSM.StateStep.Tick:
                    SetAnimationSpeed((IsEnraged || IsGrudgeReactionAvailable) ? EnragedMovementSpeedFactor : 1);

                    break;
                // Same rule as the antic: moving to another shot or to recovery keeps the blast
                // open.
                case FSM.StateStep.Destructor:
                    SetAnimationSpeed(1);

                    // normally, we'd end the attack when stopping this state, however for this, we want the state to stop by skipping it to shooting state
                    if (_fsm.NextState != (byte)ZoraxState.LaserBlastRecovery && _fsm.NextState != (byte)ZoraxState.LaserBlastShoot)
                    {
                        // in case of death or other state changes, end the attack
                        StopAction();
                    }
                    HasArmor = false;

                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// After the recovery animation, chains into a pending safety reaction or returns to idle;
        /// leaving this state always ends the action.
        /// </summary>
        private void StateLaserBlastRecovery(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    SetAnimationSpeed((IsEnraged || IsGrudgeReactionAvailable) ? EnragedMovementSpeedFactor : 1);
                    PlayAnimation(LaserBlastGunRecoveryAnim.ID, false);
                    HasArmor = true;
                    break;
                case FSM.StateStep.Tick:
                    SetAnimationSpeed((IsEnraged || IsGrudgeReactionAvailable) ? EnragedMovementSpeedFactor : 1);

                    if (Animator.Finished)
                    {
                        if (IsSafetyReactionAvailable)
                        {
                            StartAction((byte)ZoraxAction.SafetyReaction);
                        }
                        else
                        {
                            _fsm.ChangeState(IDLE_STATE);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    SetAnimationSpeed(1);
                    StopAction();
                    HasArmor = false;
                    break;
            }
        }

        /// <summary>
        /// Holds position with armor while the stampede animation plays; the flag list and index
        /// are reset here before StartStampede rebuilds them.
        /// </summary>
        private void StateStampede(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    HasArmor = true;
                    BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    PlayAnimation("Stampede", false);
                    _stampedeActiveEncounterFlags.Clear();
                    _stampedeSpawnIndex = 0;
                    SetAnimationSpeed((IsEnraged || IsGrudgeReactionAvailable) ? EnragedMovementSpeedFactor : 1);
                    break;
                case FSM.StateStep.Tick:
                    SetAnimationSpeed((IsEnraged || IsGrudgeReactionAvailable) ? EnragedMovementSpeedFactor : 1);

                    // Starts the stampede here if the animation message did not; spawning then
                    // goes on in UpdateStampede after this state exits.
                    if (Animator.Finished && HasAuthority)
                    {
                        if (!_stampedeActive)
                        {
                            StartStampede();
                        }

                        if (IsSafetyReactionAvailable)
                        {
                            StartAction((byte)ZoraxAction.SafetyReaction);
                        }
                        else
                        {
                            _fsm.ChangeState(IDLE_STATE);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    HasArmor = false;
                    SetAnimationSpeed(1);
                    StopAction();
                    break;
            }
        }

        /// <summary>
        /// Creates the shield at the start of the animation and clears the request, so the respawn
        /// countdown pauses while the shield is up.
        /// </summary>
        private void StateSpawnShield(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    UpdateTarget();
                    Face(Target);
                    PlayAnimation("Shieldcreate", false);
                    _shield.CreateShield();
                    _canSpawnShield = false;
                    break;
                case FSM.StateStep.Tick:

                    if (HasAuthority && Animator.Finished)
                    {
                        // Make sure we don't try to use an attack too soon after creating a shield
                        _safetyCooldownTimer = Math.Max(_safetyCooldownTimer, GRUDGE_ATTACK_COOLDOWN);
                        _fsm.ChangeState(IDLE_STATE);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    SetAnimationSpeed(1);
                    break;
            }
        }

        /// <summary>
        /// Sets the poke as the current attack and refreshes its damage info on each entry before
        /// the shared attack state runs.
        /// </summary>
        private void StatePokeAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _pokeAttack;
                    _currentPokeAttackDamageInfo.RefreshAttack(false);
                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Holds the idle animation for WaitToTurnDuration before turning. With 1 second, a target
        /// that crosses back within 0.4 seconds sends the authority to idle without a turn; once a
        /// turn has finished and the target is on the faced side, it also returns to idle. Losing
        /// the target returns to idle at once.
        /// </summary>
        protected void StateWaitToTurn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                    PlayAnimation(GetIdleAnim(), false);
                    _localTimer = WaitToTurnDuration;
                    break;
                case FSM.StateStep.Tick:
                    if (Target == null)
                    {
                        _fsm.ChangeState(IDLE_STATE);
                        break;
                    }
                    else
                    {
                        bool timerDone = false;
                        bool targetNewDir = ParisMath.GetFlipToTarget(Position, Target.Position);

                        _localTimer -= deltaTime;

                        if (_localTimer <= 0)
                        {
                            timerDone = true;
                        }

                        if (timerDone && targetNewDir != HorizontalFlipped)
                        {
                            TurnToFacePosition(Target.Position);
                            SetAnimationSpeed(1);
                        }
                        else if (HasAuthority && !IsTurningAround && targetNewDir == HorizontalFlipped)
                        {
                            _fsm.ChangeState(IDLE_STATE);
                        }
                    }

                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }
    }
}
