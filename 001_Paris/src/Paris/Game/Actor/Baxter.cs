/*
 * Runs a flying boss henchman as a set of FSM states layered on the base henchman states. The
 * editor properties tune a normal and an enraged variant of each attack, and the private
 * properties pick one of the two by IsEnraged. In the super-special cycle, quick-fire waves sweep
 * between arena attack positions, then Mousers are summoned, and Baxter hops into a capsule, fires
 * wall lasers and leaves the capsule back to idle. Z height is not driven by gravity.
 * SetNewDesiredHeight records a target that Tick eases toward, and Tick also adds a sine hover
 * offset. Peers with authority decide state changes and randomness, and other peers follow through
 * ActorSpawned and BaxterFireLaser messages. _stateToReturnToOnHurtEnd lets a hurt reaction resume
 * the quick-fire sequence.
 */
using Range = CalteRia.Types.Range;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static Paris.System.FSM.FSM;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Boss that floats at a configured height and alternates quick-fire runs, Mouser summons and a
    /// laser sequence from inside its capsule.
    /// </summary>
    public class Baxter : BossHenchman
    {
        /// <summary>
        /// Property grid categories that separate per-class tuning from values placed on each
        /// instance.
        /// </summary>
        protected const string CATEGORY_CLASS_BAXTER = "Class - Baxter";
        protected const string CATEGORY_INSTANCE_BAXTER = "Instance - Baxter";

        /// <summary>
        /// Hover offset is sin(_hoverTimer * 5) * 8, so it swings between -8 and +8 on Z with a
        /// period of 2π / 5, about 1.26 seconds.
        /// </summary>
        protected const float HOVER_INTENSITY_FACTOR = 8.0f;
        protected const float HOVER_SPEED_FACTOR = 5.0f;

        /// <summary>
        /// Byte id passed to _fsm.ChangeState when the capsule exit finishes; it is the id
        /// StateCapsuleExit leaves to.
        /// </summary>
        private const byte STATE_IDLE = 0;

        #region Properties
        #region Editor properties

        /// <summary>
        /// Target Z for idle, roaming, quick-fire and summoning. States set it through
        /// SetNewDesiredHeight, and Tick eases Position.Z toward it.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("Height to fly from the ground.")]
        public int FlyHeight { get; set; } = 80;

        /// <summary>
        /// Lower Z used while the standard (punch gun) attack runs. StateStandardAttack's
        /// destructor eases back to FlyHeight.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public int PunchGunFlyHeight { get; set; } = 16;
     
        /// <summary>
        /// Number of lasers StateLazerFire waits to see fired before leaving for StateLazerMoveOut.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public int LaserShootCountNormal { get; set; } = 5;

        /// <summary>
        /// Number of frenzy laser requests StateLazerFrenzyFire completes before moving out; a
        /// fire-all request counts as one.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public int LaserShootCountEnraged { get; set; } = 10;

        /// <summary>
        /// Used as the divisor of (_laserShotCount + 1) % LaserShootAllFrequency, so it must be
        /// nonzero. With 5, the 5th and 10th requests fire every frenzy laser.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("After how many shots will the laser all fire at once? (Enraged mode)")]
        public int LaserShootAllFrequency { get; set; } = 5;
     
        /// <summary>
        /// Random count rolled when summoning starts. Init also sizes the Mouser pool from the
        /// larger Max of this range and the enraged one.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public Range MouserSpawnAmountNormal { get; set; } = new Range(4, 6);
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public Range MouserSpawnAmountEnraged { get; set; } = new Range(6, 10);

        /// <summary>
        /// Seconds from entering StateSpawnMousers until the first Summon animation. The timer is
        /// never refilled, so later summons follow each other as soon as idle resumes.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public float MouserSpawnDelayNormal { get; set; } = 0.5f;

        [GameObjectAttributes(
            GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public float MouserSpawnDelayEnraged { get; set; } = 0.25f;
    
        /// <summary>
        /// Pool key and template for spawned Mousers. An empty path skips pool creation in Init,
        /// and SpawnMouser then returns null.
        /// </summary>
        [ActorPath(
            "Enemy",
            typeof(Mouser))]
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public string MouserTemplatePath { get; set; } = "Enemy\\Mouser";

        /// <summary>
        /// Speed and acceleration passed to the walk/move calls in the quick-fire states, through
        /// ShootMovementSpeed and ShootMovementAcceleration.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public float ShootMovementSpeedNormal { get; set; } = 150;
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public float ShootMovementSpeedEnraged { get; set; } = 200;

        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public float ShootMovementAccelerationNormal { get; set; } = 1000;
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public float ShootMovementAccelerationEnraged { get; set; } = 1400;

        /// <summary>
        /// StateShootMove fires only while ++_shootCount &lt; ShootAmount. With 5, shots start at
        /// counts 1 to 4, so at most four per pass, and fewer if the end point is reached first.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("Number of shots to shoot during quick shot")]
        public int ShootAmount { get; set; } = 5;

        /// <summary>
        /// Number of quick-fire passes before StartSuperSpecial. With 2, StateShootWait counts 1
        /// &lt; 2 and repeats once, then at 2 it resets the count and moves on.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public int ShootWaveRepeatNormal { get; set; } = 2;
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public int ShootWaveRepeatEnraged { get; set; } = 4;

        /// <summary>
        /// Fills _localTimer on every entry into StateShootMove, so the delay is measured from the
        /// end of the previous shot.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("Time between each quick shot.")]
        public float ShootDelayNormal { get; set; } = 0.25f;
      
        /// <summary>
        /// Has no initializer and defaults to 0, so while enraged a shot starts on the first
        /// authority tick after each return to StateShootMove.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("Time between each quick shot.")]
        public float ShootDelayEnraged { get; set; }  

        /// <summary>
        /// Played at most once per Reset, on the first killing blow against a Player reported while
        /// Baxter is active and visible.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BAXTER)]
        [Description("")]
        public SoundID PlayerKOSound { get; set; } = new SoundID("VO\\Baxter\\Science");

        #endregion
        #region Instance properties

        /// <summary>
        /// Summons alternate between point A and point B. Mousers at B are spawned horizontally
        /// flipped.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_BAXTER)]
        [Description("")]
        public Vector3 MouserSpawnPointA { get; set; }
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_BAXTER)]
        [Description("")]
        public Vector3 MouserSpawnPointB { get; set; }

        /// <summary>
        /// Baxter is teleported here for the capsule and laser states, and it is also the hop
        /// target before entering.
        /// </summary>
        [GameObjectAttributes(
           GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_BAXTER)]
        [Description("")]
        public Vector3 CapsulePosition { get; set; }

        #endregion

        /// <summary>
        /// Gravity is zeroed unless KO, so Z is controlled only by the height easing in Tick.
        /// BossDeathStateStaggering sets gravity back on the displacement.
        /// </summary>
        public override float GravityAcceleration => IsKO ? base.GravityAcceleration : 0;
        public override float GravityMaxSpeed => IsKO ? base.GravityMaxSpeed : 0;

        protected override bool EquipmentRenderInFront => false;
        protected override bool DoGrudgeEvenIfNotInRange => true;

        /// <summary>
        /// Each of these re-reads IsEnraged on every access, so a switch to enraged mid-pattern
        /// affects the next value read. ShootWaveRepeat widens the int setting to float.
        /// </summary>
        private float ShootMovementSpeed => IsEnraged ? ShootMovementSpeedEnraged : ShootMovementSpeedNormal;
        private float ShootMovementAcceleration => IsEnraged ? ShootMovementAccelerationEnraged : ShootMovementAccelerationNormal;
        private float ShootWaveRepeat => IsEnraged ? ShootWaveRepeatEnraged : ShootWaveRepeatNormal;
        private float ShootDelay => IsEnraged ? ShootDelayEnraged : ShootDelayNormal;
        #endregion
        #region State properties
        /// <summary>
        /// Attack looked up by name in Init. OnAttackEnd and GetWalkAnim compare CurrentAttack
        /// against it to recognise a quick-fire shot.
        /// </summary>
        private EnemyAttackStats _shootAttack;

        /// <summary>
        /// Advances only while the hover is applied, so the bob resumes from its last phase rather
        /// than jumping.
        /// </summary>
        private float _hoverTimer;

        /// <summary>
        /// Height easing state. SetNewDesiredHeight captures start and end and zeroes the
        /// normalised progress. Tick adds deltaTime / duration each frame, and a duration of 0
        /// disables easing. At 0.5 s and 60 fps, progress grows by about 0.033 per frame and
        /// reaches 1 after 30 frames.
        /// </summary>
        private float _desiredHeightEnd;
        private float _desiredHeightStart;
        private float _desiredHeightAccumulatedTime;
        private float _desiredHeightEaseDuration;


        /// <summary>
        /// Summon bookkeeping: which point is next, the delay before the first summon, how many
        /// Mousers were spawned and how many are wanted.
        /// </summary>
        private bool _spawnMouserAtPositionA;
        private float _spawnMouserTimer;
        private int _spawnedMouserCount;
        private int _spawnMouserDesiredAmount;

        /// <summary>
        /// Normal and frenzy lasers, split in Reset by whether the object name contains "Frenzy".
        /// BaxterFireLaser indexes into these lists.
        /// </summary>
        private List<BaxterLaser> _lasers;
        private List<BaxterLaser> _lasersFrenzy;

        /// <summary>
        /// Laser the fire states wait on. Null tells the authority's next tick to request a new
        /// shot, and ProcessMessage sets it when the request arrives.
        /// </summary>
        private BaxterLaser _currentLaser;
        private int _laserShotCount;

        /// <summary>
        /// Index-aligned pairs: a start position at index i runs to the matching position at the
        /// same index, which is the opposite corner or side.
        /// </summary>
        private Vector2[] _shootDiagonalPositions = new Vector2[4];
        private Vector2[] _shootDiagonalMatchingPositions = new Vector2[4];
        private Vector2[] _shootHorizontalPositions = new Vector2[2];
        private Vector2[] _shootHorizontalMatchingPositions = new Vector2[2];

        private Vector2 _shootStartPosition;
        private Vector2 _shootEndPosition;

        /// <summary>
        /// Null lets the next QuickFire pick a layout at random. False makes the next pick
        /// diagonal, and true makes it horizontal. StopAction clears it while the pattern is
        /// SpecialAttack.
        /// </summary>
        private bool? _shootPositionDiagonal;
        private int _shootWaveCount;
        private int _shootCount;

        /// <summary>
        /// FSM state to re-enter when a hurt reaction ends without a grudge reaction. Null leaves
        /// OnHurtEnd to the base behaviour.
        /// </summary>
        private byte? _stateToReturnToOnHurtEnd;

        private bool _isPlayerKOSoundPlayed;
        #endregion

        #region Enum

        /// <summary>
        /// Action ids used by StartAction and stored as the hop follow-up action. Ids not handled
        /// in StartAction, Lazers included, go to base.StartAction.
        /// </summary>
        private enum BaxterAction : int
        {
            QuickFire = 4,
            SpawnMousers = 5,
            EnterCapsule = 6,
            Lazers = 7
        }
        /// <summary>
        /// FSM state ids, starting at 28, in the same order as the states registered in AddStates.
        /// Custom has no registered state.
        /// </summary>
        private enum BaxterState : int
        {
            ShootMoveToStart = 28,
            ShootStartWait, //29
            ShootMove,  //30
            Shoot,      //31
            ShootWait,  //32
            SpawnMousers,
            CapsuleEnter,
            LazerMoveIn,
            LazerFire,
            LazerMoveOut,
            LazerFrenzyMoveIn,
            LazerFrenzyFire,
            LazerFrenzyMoveOut,
            CapsuleExit,
            Custom
        }
        #endregion

        /// <summary>
        /// Configures Baxter as a flyer with no plain special-attack repeats and no requirement for
        /// the super special. The super special may follow a grudge reaction but not replace one.
        /// </summary>
        public Baxter() : base()
        {
            IsFlying = true;
            AlwaysFaceTargetDist = -1;
            RoamMaxDurationNormal = 3.0f;
            RoamMaxDurationEnraged = 3.0f;

            SpecialAttackRepeatCountNormal = 0;
            SpecialAttackRepeatCountEnraged = 0;
            SuperSpecialAttackRequirement = 0;
            CanDoSuperSpecialAttackAsGrudgeReaction = false;
            CanDoSuperSpecialAttackAsPostGrudgeReaction = true;
        }

        /// <summary>
        /// Loads the shield overlay and leaves it stopped until the capsule states replay it. In
        /// editor mode it only shows the idle pose and returns, so attacks, the Mouser pool and the
        /// shoot positions are not set up.
        /// </summary>
        public override void Init()
        {
            base.Init();

            _overlayAnimator.AnimationSetPath = "2d\\Animations\\Bosses\\Baxter\\Shield\\Shield";
            _overlayAnimator.Init();
            _overlayAnimator.Stop();

            if (ContextManager.Singleton.EditorMode)
            {
                PlayAnimation(GetIdleAnim());

                return;
            }

            _shootAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("BaxterShoot");
            _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("BaxterPunchGun");

            // Pool size is the larger of the two maximum summon counts; with ranges 4–6 and 6–10
            // it holds 10 Mousers.
            if (!string.IsNullOrEmpty(MouserTemplatePath))
                GameObjectPoolManager.Singleton.AddPool(MouserTemplatePath, (int)Math.Max(
                    MouserSpawnAmountNormal.Max,
                    MouserSpawnAmountEnraged.Max));

            // Diagonal runs cross the arena, so bottom-left pairs with top-right and top-left
            // pairs with bottom-right.
            _shootDiagonalPositions[0] = AttackPositionBottomLeft;
            _shootDiagonalPositions[1] = AttackPositionBottomRight;
            _shootDiagonalPositions[2] = AttackPositionTopLeft;
            _shootDiagonalPositions[3] = AttackPositionTopRight;
            _shootDiagonalMatchingPositions[0] = AttackPositionTopRight;
            _shootDiagonalMatchingPositions[1] = AttackPositionTopLeft;
            _shootDiagonalMatchingPositions[2] = AttackPositionBottomRight;
            _shootDiagonalMatchingPositions[3] = AttackPositionBottomLeft;
            
            // Horizontal runs start at the midpoint of a side. With bottom-left (100, 300) and
            // top-left (100, 200), the left start is (100, 250), and it pairs with the right-side
            // midpoint.
            _shootHorizontalPositions[0] = (AttackPositionBottomLeft + AttackPositionTopLeft) * 0.5f;
            _shootHorizontalPositions[1] = (AttackPositionBottomRight + AttackPositionTopRight) * 0.5f;
            _shootHorizontalMatchingPositions[0] = _shootHorizontalPositions[1];
            _shootHorizontalMatchingPositions[1] = _shootHorizontalPositions[0];
        }

        /// <summary>
        /// Registers the Baxter states after the base states, in the order listed in BaxterState.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateShootMoveToStart));
            _fsm.AddState(new FSM.State(StateShootStartWait));
            _fsm.AddState(new FSM.State(StateShootMove));
            _fsm.AddState(new FSM.State(StateShoot));
            _fsm.AddState(new FSM.State(StateShootWait));
            _fsm.AddState(new FSM.State(StateSpawnMousers));
            _fsm.AddState(new FSM.State(StateCapsuleEnter));
            _fsm.AddState(new FSM.State(StateLazerMoveIn));
            _fsm.AddState(new FSM.State(StateLazerFire));
            _fsm.AddState(new FSM.State(StateLazerMoveOut));
            _fsm.AddState(new FSM.State(StateLazerFrenzyMoveIn));
            _fsm.AddState(new FSM.State(StateLazerFrenzyFire));
            _fsm.AddState(new FSM.State(StateLazerFrenzyMoveOut));
            _fsm.AddState(new FSM.State(StateCapsuleExit));
        }

        /// <summary>
        /// Re-collects the scene's lasers on every Reset, hides them all and restarts hover, height
        /// target, wave count and the one-shot KO sound.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _lasers = Scene.GetGameObjectsOfType<BaxterLaser>().Cast<BaxterLaser>().ToList();
            // Names containing "Frenzy" belong only to the frenzy list. The second query below
            // keeps the complement, so each laser lands in exactly one list.
            _lasers.RemoveAll(x => x.Name.Contains("Frenzy"));

            _lasersFrenzy = Scene.GetGameObjectsOfType<BaxterLaser>().Cast<BaxterLaser>().ToList();
            _lasersFrenzy.RemoveAll(x => !x.Name.Contains("Frenzy"));

            _hoverTimer = 0.0f;

            _stateToReturnToOnHurtEnd = null;

            _desiredHeightEnd = FlyHeight;
            _desiredHeightAccumulatedTime = 0.0f;

            foreach (BaxterLaser laser in _lasers)
                laser.Hide();
            foreach (BaxterLaser laser in _lasersFrenzy)
                laser.Hide();

            _shootWaveCount = 0;

            _isPlayerKOSoundPlayed = false;
        }

        /// <summary>
        /// Runs base logic and then, while alive and not KO, applies the hover offset and the
        /// height easing.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (IsKO || !_bossDeathFSM.IsInState((byte)BossDeathState.NotDead))
                return;

            // Hover runs only when not knocked down, not attacking, and with collisions enabled.
            // Hop and capsule states clear the collision mask, so the bob stops there.
            if (!IsInStateKnockdown && CurrentAttack == null && (BodyComponent.CollisionMask & CollisionFlag.ALL) != 0)
            {
                AnimationOffset = Vector3.UnitZ * (float)Math.Sin(_hoverTimer * HOVER_SPEED_FACTOR) * HOVER_INTENSITY_FACTOR;
                _hoverTimer += deltaTime;
            }

            // Easing stops once Z equals the target or the duration is 0. Clamping progress to 1
            // holds Z exactly at the end value, so the next frame's equality check ends the
            // easing.
            if (!IsFrozen && Position.Z != _desiredHeightEnd && _desiredHeightEaseDuration > 0)
            {
                _desiredHeightAccumulatedTime += deltaTime / _desiredHeightEaseDuration;
                Position = Position.WithZ(Easing.EaseIn(_desiredHeightStart, _desiredHeightEnd, _desiredHeightAccumulatedTime.Clamp(0.0f, 1.0f), EasingType.Cubic));
            }
        }

        /// <summary>
        /// Spawns one Mouser from the pool at pos, tags it as Baxter's summon and, on the authority
        /// peer when replicate is set, broadcasts ActorSpawned. Replicas pass forceGuid so their
        /// Mouser gets the same id as the authority's.
        /// </summary>
        private Mouser SpawnMouser(Vector3 pos, bool horizontalFlipped, bool replicate, Guid? forceGuid = null)
        {
            if (!string.IsNullOrEmpty(MouserTemplatePath))
            {
                // Stops Baxter's own movement while it summons.
                BodyComponent.Displacement.ResetSpeed();

                var mouser = GameObjectPoolManager.Singleton.SpawnObject(MouserTemplatePath, pos) as Mouser;
                mouser.Trigger = EnemySpawn.SpawnTrigger.CameraView;
                mouser.Strategy = EnemySpawn.SpawnStrategy.Jump;

                if (forceGuid != null)
                    GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(MouserTemplatePath, mouser, forceGuid.Value);

                mouser.HorizontalFlipped = horizontalFlipped;

                if (HasAuthority && replicate)
                    SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, new ActorSpawnedExtraInfo(mouser.Id, mouser.Position, Vector3.UnitX * mouser.HorizontalValue), true);

                mouser.Creator = this;
                // _activeSummons is what StartSuperSpecial checks against SummonMaxCount.
                _activeSummons.Add(mouser);

                return mouser;
            }

            return null;
        }

        /// <summary>
        /// During recovery from the punch gun, multiplying by UnitZ keeps only the Z component of
        /// MaxSpeed. For example, (150, 80, 20) becomes (0, 0, 20), so Baxter cannot drift
        /// sideways.
        /// </summary>
        protected override void OnAttackRecoveryStart()
        {
            base.OnAttackRecoveryStart();

            if (CurrentAttack == _standardAttack)
                BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
        }

        /// <summary>
        /// A finished quick-fire shot goes back to StateShootMove to continue the run; other
        /// attacks end through the base class.
        /// </summary>
        protected override void OnAttackEnd()
        {
            if (CurrentAttack == _shootAttack)
                _fsm.ChangeState((byte)BaxterState.ShootMove);
            else
                base.OnAttackEnd();
        }

        /// <summary>
        /// On the authority, a hurt reaction that cannot turn into a grudge reaction resumes the
        /// stored quick-fire state. Otherwise the stored state is cleared and the base handling
        /// runs.
        /// </summary>
        protected override void OnHurtEnd()
        {
            if (HasAuthority)
            {
                if (!IsGrudgeReactionAvailable && _stateToReturnToOnHurtEnd != null)
                {
                    _fsm.ChangeState(_stateToReturnToOnHurtEnd.Value);
                    return;
                }
                _stateToReturnToOnHurtEnd = null;
            }
            base.OnHurtEnd();
        }

        /// <summary>
        /// Only zeroes the displacement speed.
        /// </summary>
        protected override void StopIdleMovement()
        {
            BodyComponent.Displacement.ResetSpeed();
        }


        /// <summary>
        /// While a quick-fire shot is active, the walk animation advances from idle to
        /// Quickfirestart and from Quickfirestart to Quickfireloop. Any other current animation
        /// falls back to the base walk animation.
        /// </summary>
        protected override string GetWalkAnim()
        {
            if (CurrentAttack == _shootAttack)
            {
                if (Animator.CurrentAnimationName == GetIdleAnim())
                    return "Quickfirestart";
                else if (Animator.CurrentAnimationName == "Quickfirestart")
                    return "Quickfireloop";
            }

            return base.GetWalkAnim();
        }

        /// <summary>
        /// Starts a 0.5 s cubic ease from the current Z to height. Tick performs the easing.
        /// </summary>
        private void SetNewDesiredHeight(float height)
        {
            _desiredHeightEnd = height;
            _desiredHeightStart = Position.Z;
            _desiredHeightAccumulatedTime = 0;
            _desiredHeightEaseDuration = 0.5f;
        }

        /// <summary>
        /// Only the SpecialAttack pattern selects QuickFire; other patterns leave _specialCurrent
        /// unchanged.
        /// </summary>
        protected override void SelectSpecial()
        {
            if (_currentPattern == BossHenchmanPattern.SpecialAttack)
                _specialCurrent = (byte)BaxterAction.QuickFire;
        }

        /// <summary>
        /// Summons Mousers while fewer than SummonMaxCount summons are active, otherwise falls back
        /// to another quick-fire run.
        /// </summary>
        protected override void StartSuperSpecial()
        {
            if (_activeSummons.Count < SummonMaxCount)
                StartAction((byte)BaxterAction.SpawnMousers);
            else
                StartAction((byte)BaxterAction.QuickFire);
        }

        /// <summary>
        /// Only the authority starts actions. Non-authority peers follow through the replicated
        /// state changes.
        /// </summary>
        protected override void StartAction(byte action)
        {
            if (!HasAuthority)
                return;

            ReleaseCurrentSlot();

            switch (action)
            {
                case (byte)BaxterAction.QuickFire:
                    float dist = float.MaxValue;
                    // && binds tighter than ||, so the diagonal layout is used when nothing was
                    // chosen yet and a coin flip is under 0.5, or when the previous run was
                    // horizontal.
                    if (!_shootPositionDiagonal.HasValue && ParisMath.GetRandom() < 0.5 || _shootPositionDiagonal.HasValue && !_shootPositionDiagonal.Value)
                    {
                        // Picks the nearest start point by squared distance, which orders points
                        // the same as true distance without a square root. dist starts at
                        // float.MaxValue, so the first point is always a candidate.
                        for (int i = 0; i < _shootDiagonalPositions.Length; i++)
                        {
                            float checkDist = Vector2.DistanceSquared(_shootDiagonalPositions[i], Position2D);
                            if (checkDist < dist)
                            {
                                dist = checkDist;
                                _shootStartPosition = _shootDiagonalPositions[i];
                                _shootEndPosition = _shootDiagonalMatchingPositions[i];
                            }
                        }
                        _shootPositionDiagonal = true;
                    }
                    else
                    {
                        for (int i = 0; i < _shootHorizontalPositions.Length; i++)
                        {
                            float checkDist = Vector2.DistanceSquared(_shootHorizontalPositions[i], Position2D);
                            if (checkDist < dist)
                            {
                                dist = checkDist;
                                _shootStartPosition = _shootHorizontalPositions[i];
                                _shootEndPosition = _shootHorizontalMatchingPositions[i];
                            }
                        }
                        _shootPositionDiagonal = false;
                    }
                    _fsm.ChangeState((byte)BaxterState.ShootMoveToStart);
                    break;
                case (byte)BaxterAction.EnterCapsule:
                    _fsm.ChangeState((byte)BaxterState.CapsuleEnter);
                    break;

                case (byte)BaxterAction.SpawnMousers:
                    _fsm.ChangeState((byte)BaxterState.SpawnMousers);
                    break;
                default:
                    base.StartAction(action);
                    break;
            }
        }

        /// <summary>
        /// Clears the quick-fire layout memory when a SpecialAttack pattern stops, then lets the
        /// base class end the action.
        /// </summary>
        protected override void StopAction()
        {
            if (!HasAuthority)
                return;

            switch (_currentPattern)
            {
                case BossHenchmanPattern.SpecialAttack:
                    _shootPositionDiagonal = null;
                    break;
                case BossHenchmanPattern.Roam:
                    break;
                case BossHenchmanPattern.SuperSpecialAttack:break;
            }

            base.StopAction();
        }

        /// <summary>
        /// A hop whose follow-up is EnterCapsule lands in StateCapsuleEnter on the authority
        /// instead of the base follow-up.
        /// </summary>
        protected override void OnHopEnd()
        {
            BaxterAction action = (BaxterAction)_hopNextAction;
            switch (action)
            {
                case BaxterAction.EnterCapsule:
                    if (HasAuthority)
                        _fsm.ChangeState((byte)BaxterState.CapsuleEnter);
                    break;

                default:
                    base.OnHopEnd();
                    break;
            }
        }

        /// <summary>
        /// Interrupting a hop toward the capsule skips the base StopHop handling.
        /// </summary>
        protected override void StopHop()
        {
            BaxterAction action = (BaxterAction)_hopNextAction;
            switch (action)
            {
                case BaxterAction.EnterCapsule:
                    break;

                default:
                    base.StopHop();
                    break;
            }
        }

        public override void RenderDebug()
        {
            base.RenderDebug();
        }

        /// <summary>
        /// When selected in the editor, draws a marker pair for each summon point: a blue dot at
        /// the playfield height under the point, a red dot at the configured point, and a beige
        /// line between them. The capsule position is drawn as a pink dot.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                short height = Scene2d.Active.Playfield.GetHeightAtPos(MouserSpawnPointA.ToVector2(), true).Height;

                Vector2 heightPoint = ParisMath.To2D(MouserSpawnPointA.WithZ(height));
                Vector2 groundPoint = ParisMath.To2D(MouserSpawnPointA);

                Renderer.Singleton.DrawLine(heightPoint, groundPoint, Color.Beige);

                Renderer.Singleton.DrawDot(heightPoint, Color.Blue);
                Renderer.Singleton.DrawDot(groundPoint, Color.Red);

                height = Scene2d.Active.Playfield.GetHeightAtPos(MouserSpawnPointB.ToVector2(), true).Height;

                heightPoint = ParisMath.To2D(MouserSpawnPointB.WithZ(height));
                groundPoint = ParisMath.To2D(MouserSpawnPointB);

                Renderer.Singleton.DrawLine(heightPoint, groundPoint, Color.Beige);

                Renderer.Singleton.DrawDot(heightPoint, Color.Blue);
                Renderer.Singleton.DrawDot(groundPoint, Color.Red);

                Renderer.Singleton.DrawDot(ParisMath.To2D(CapsulePosition), Color.Pink);
            }
        }

        /// <summary>
        /// Subscribes to attack results, for the player KO voice line, and to the replicated
        /// laser-fire command.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            LinkMessage((int)GameMessageType.CharacterAttacked);
            LinkMessage((int)GameNetworkMessageType.BaxterFireLaser);
        }

        /// <summary>
        /// The Summon animation emits a "Summon" event. On the authority, each event spawns one
        /// Mouser at the current point, then switches to the other point and counts the spawn.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            if(messageName == "Summon" && HasAuthority)
            {
                var pos = (_spawnMouserAtPositionA) ? MouserSpawnPointA : MouserSpawnPointB;
                SpawnMouser(pos, !_spawnMouserAtPositionA, true);

                _spawnMouserAtPositionA = !_spawnMouserAtPositionA;
                _spawnedMouserCount++;
            }
        }

        /// <summary>
        /// Applies replicated spawns and laser commands, and watches attack results for the KO
        /// sound.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            switch (messageType)
            {
                case (int)GameNetworkMessageType.ActorSpawned:
                    // Only applied when RemoteRole is Authority. replicate is false, so the spawn
                    // is not rebroadcast.
                    if (RemoteRole != NetworkRole.Authority)
                        break;

                    ActorSpawnedExtraInfo messageData = (ActorSpawnedExtraInfo)param;
                    SpawnMouser(messageData.Position, messageData.Direction.X < 0.0f, false, messageData.ID);
                    break;
                case (int)GameMessageType.CharacterAttacked:
                    if (_isPlayerKOSoundPlayed || !Active || !IsVisibleOnScreen || !CanUpdateSummons)
                        break;

                    AttackResultExtraInfo extraInfoAttack = (AttackResultExtraInfo)param;
                    if (extraInfoAttack.Result.Victim is Player && extraInfoAttack.KillingBlow)
                    {
                        AudioManager.Singleton.PlaySound(PlayerKOSound);
                        _isPlayerKOSoundPlayed = true;
                    }
                    break;
                // The int payload encodes the shot. int.MaxValue fires every frenzy laser and
                // tracks the first one. Values from 999000 up select a frenzy laser, so 999002
                // fires _lasersFrenzy[2]. Smaller values index the normal list. The fire states
                // wait on the _currentLaser set here.
                case (int)GameNetworkMessageType.BaxterFireLaser:
                    var extraInfo = (IntNetworkMessageExtraInfo)param;
                    if (extraInfo.Value == int.MaxValue)
                    {
                        foreach(BaxterLaser laser in _lasersFrenzy)
                            laser.Fire();

                        _currentLaser = _lasersFrenzy[0];
                    }
                    else if(extraInfo.Value >= 999_000)
                    {
                        _currentLaser = _lasersFrenzy[extraInfo.Value - 999_000];
                        _currentLaser.Fire();
                    }
                    else
                    {
                        _currentLaser = _lasers[extraInfo.Value];
                        _currentLaser.Fire();
                    }
                        

                    break;
            }
        }

        /// <summary>
        /// Puts gravity back on the displacement when staggering, because the GravityAcceleration
        /// override is 0 until KO.
        /// </summary>
        protected override void BossDeathStateStaggering(StateStep stateStep, float deltaTime)
        {
            base.BossDeathStateStaggering(stateStep, deltaTime);

            switch (stateStep)
            {
                case StateStep.Constructor:
                    BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GameSettings.Singleton.GravityAcceleration;
                    BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GameSettings.Singleton.GravityMaxSpeed;
                    break;
                case StateStep.Tick:
                case StateStep.Destructor:
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
            }
        }
        /// <summary>
        /// Returns to FlyHeight and forgets any quick-fire state to resume after hurt.
        /// </summary>
        protected override void StateIdle(StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case StateStep.Constructor:
                    SetNewDesiredHeight(FlyHeight);
                    _stateToReturnToOnHurtEnd = null;
                    break;
                case StateStep.Tick:
                case StateStep.Destructor:
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
            }
        }

        /// <summary>
        /// Keeps roaming moving: whenever no seek destination is set, the roamer picks a new
        /// target.
        /// </summary>
        protected override void StateRoaming(StateStep stateStep, float deltaTime)
        {
            base.StateRoaming(stateStep, deltaTime);

            switch (stateStep)
            {
                case StateStep.Constructor:
                    SetNewDesiredHeight(FlyHeight);
                    break;
                case StateStep.Tick:
                    if(!SeekDestination.HasValue)
                        _roamer.ResetRoamingTargetPosition();
                    break;
                case StateStep.Destructor:
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
            }
        }

        /// <summary>
        /// Descends to PunchGunFlyHeight for the punch gun, for example from 80 to 16 over 0.5 s,
        /// and eases back to FlyHeight when the attack state ends.
        /// </summary>
        protected override void StateStandardAttack(StateStep stateStep, float deltaTime)
        {
            base.StateStandardAttack(stateStep, deltaTime);

            switch (stateStep)
            {
                case StateStep.Constructor:
                    SetNewDesiredHeight(PunchGunFlyHeight);
                    _stateToReturnToOnHurtEnd = null;
                    break;
                case StateStep.Tick:
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    SetNewDesiredHeight(FlyHeight);
                    break;
            }
        }

        /// <summary>
        /// Stops the height easing so the hop controls Z, and clears the collision mask for the
        /// hop, which also suspends the hover. The destructor restores collisions.
        /// </summary>
        protected override void StateHop(StateStep stateStep, float deltaTime)
        {
            base.StateHop(stateStep, deltaTime);

            switch (stateStep)
            {
                case StateStep.Constructor:
                    _desiredHeightEaseDuration = 0;
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    _stateToReturnToOnHurtEnd = null;
                    break;
                case StateStep.Tick:
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    break;
            }
        }


        /// <summary>
        /// Flies to the chosen start point. On arrival or camera collision, the authority snaps
        /// exactly onto the point and moves on. Other peers only cancel horizontal motion and wait
        /// for the authority's state change. A hurt reaction returns here, so the approach
        /// restarts.
        /// </summary>
        protected void StateShootMoveToStart(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CanBeMovedByClientAttack = false;
                    SetNewDesiredHeight(FlyHeight);
                    if (HasAuthority)
                        SetSeekDestination(_shootStartPosition);
                    StartIdleMovement();
                    PlayAnimation(GetIdleAnim());

                    _stateToReturnToOnHurtEnd = (byte)BaxterState.ShootMoveToStart;
                    break;
                case StateStep.Tick:
                    if (SeekDestination != null)
                    {
                        Vector2 dir = ParisMath.NormalizedOrZero(SeekDestination.Value - Position2D);
                        WalkInDirection(dir, ShootMovementSpeed, ShootMovementAcceleration, TurnAnim.IsEmpty);
                    }

                    if (HasReachedSeekDestination || BodyComponent.CameraCollision != Vector3.Zero)
                    {
                        if (HasAuthority)
                        {
                            Position = new Vector3(_shootStartPosition, Position.Z);
                            _fsm.ChangeState((byte)BaxterState.ShootStartWait);
                        }
                        else
                        {
                            BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                            BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                            BodyComponent.Displacement.Acceleration *= Vector3.UnitZ;
                            SetSeekDestination(null);
                        }
                    }

                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    CanBeMovedByClientAttack = true;
                    break;
            }
        }

        /// <summary>
        /// Pauses 0.5 s at the start point facing the arena centre, and resets the per-pass shot
        /// counter used by StateShootMove.
        /// </summary>
        protected void StateShootStartWait(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CanBeMovedByClientAttack = false;
                    SetNewDesiredHeight(FlyHeight);
                    StartIdleMovement();
                    PlayAnimation(GetIdleAnim());
                    TurnToFacePosition(AttackPositionCenter.ToVector3());
                    _shootCount = 0;
                    _localTimer = 0.5f;

                    _stateToReturnToOnHurtEnd = (byte)BaxterState.ShootMove;
                    break;
                case StateStep.Tick:
                    if (Animator.Finished)
                        PlayAnimation(GetIdleAnim());

                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f && HasAuthority)
                    {
                        _fsm.ChangeState((byte)BaxterState.ShootMove);
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    CanBeMovedByClientAttack = true;
                    break;
            }
        }

        /// <summary>
        /// Moves along the run toward the end point and, on the authority, starts a shot each time
        /// the delay expires and the counter allows it. The opening animation depends on the
        /// previous state: Quickfirestart after the initial wait, Quickfireloop after returning
        /// from a shot.
        /// </summary>
        protected void StateShootMove(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CanBeMovedByClientAttack = false;
                    SetNewDesiredHeight(FlyHeight);

                    if (HasAuthority)
                        SetSeekDestination(_shootEndPosition);

                    if (_fsm.PreviousState == (byte)BaxterState.ShootStartWait)
                        PlayAnimation("Quickfirestart");
                    else
                        PlayAnimation("Quickfireloop");

                    _localTimer = ShootDelay;

                    _stateToReturnToOnHurtEnd = (byte)BaxterState.ShootMove;
                    break;
                case StateStep.Tick:
                    if (Animator.Finished)
                        if (Animator.CurrentAnimationName == "Quickfirestart")
                            PlayAnimation("Quickfireloop");

                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;
                        // Once the counter reaches ShootAmount, _localTimer stays at or below 0,
                        // so every later tick increments _shootCount again without shooting.
                        if (_localTimer <= 0.0f && ++_shootCount < ShootAmount)
                        {
                            _fsm.ChangeState((byte)BaxterState.Shoot);
                            // Leaving for StateShoot skips the movement and arrival checks for
                            // this tick.
                            break;
                        }
                    }

                    if (SeekDestination != null)
                    {
                        Vector2 dir = ParisMath.NormalizedOrZero(SeekDestination.Value - Position2D);
                        MoveInDirection(dir, ShootMovementSpeed, ShootMovementAcceleration, TurnAnim.IsEmpty);
                    }

                    // On arrival, the authority snaps onto the end point and goes to
                    // StateShootWait. Other peers cancel horizontal motion and wait, as in
                    // StateShootMoveToStart.
                    if (HasReachedSeekDestination || BodyComponent.CameraCollision != Vector3.Zero)
                    {
                        if (HasAuthority)
                        {
                            Position = new Vector3(_shootEndPosition, Position.Z);
                            _fsm.ChangeState((byte)BaxterState.ShootWait);
                        }
                        else
                        {
                            BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                            BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                            BodyComponent.Displacement.Acceleration *= Vector3.UnitZ;
                            SetSeekDestination(null);
                        }
                    }

                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    CanBeMovedByClientAttack = true;
                    CurrentAttack = null;
                    break;
            }
        }

        /// <summary>
        /// Keeps sliding toward the end point while the shoot attack plays, then runs
        /// BaseStateAttack for every step after the local setup. OnAttackEnd sends it back to
        /// StateShootMove.
        /// </summary>
        protected void StateShoot(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CanBeMovedByClientAttack = false;
                    SetNewDesiredHeight(FlyHeight);
                    if (HasAuthority)
                        SetSeekDestination(_shootEndPosition);

                    CurrentEnemyAttack = _shootAttack;

                    _stateToReturnToOnHurtEnd = (byte)BaxterState.ShootMove;
                    break;
                case StateStep.Tick:
                    if (SeekDestination == null)
                        break;
                    Vector2 dir = ParisMath.NormalizedOrZero(SeekDestination.Value - Position2D);
                    MoveInDirection(dir, ShootMovementSpeed, ShootMovementAcceleration, TurnAnim.IsEmpty);
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    CanBeMovedByClientAttack = true;
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Ends the pass: stops the action, plays Quickfireend and faces the centre. After 0.5 s
        /// the authority either starts another QuickFire wave or, once ShootWaveRepeat passes are
        /// done, resets the wave count and starts the super special.
        /// </summary>
        protected void StateShootWait(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CanBeMovedByClientAttack = false;
                    SetNewDesiredHeight(FlyHeight);
                    StopAction();

                    StartIdleMovement();
                    PlayAnimation("Quickfireend");
                    TurnToFacePosition(AttackPositionCenter.ToVector3());
                    SetSeekDestination(null, false);
                    _localTimer = 0.5f;

                    _stateToReturnToOnHurtEnd = (byte)BaxterState.ShootMove;
                    break;
                case StateStep.Tick:
                    if (Animator.Finished)
                        PlayAnimation(GetIdleAnim());

                    _localTimer -= deltaTime;
                    if (HasAuthority && _localTimer <= 0.0f)
                    {
                        if (++_shootWaveCount < ShootWaveRepeat)
                            StartAction((byte)BaxterAction.QuickFire);
                        else
                        {
                            _shootWaveCount = 0;
                            _stateToReturnToOnHurtEnd = null;

                            StartSuperSpecial();
                            break;
                        }
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    CanBeMovedByClientAttack = true;
                    break;
            }
        }

        /// <summary>
        /// Summons until the rolled count is reached, with armor on, then hops to the capsule.
        /// </summary>
        protected void StateSpawnMousers(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    SetNewDesiredHeight(FlyHeight);
                    _spawnMouserAtPositionA = ParisMath.GetRandom() < 0.5;
                    _spawnedMouserCount = 0;
                    _spawnMouserDesiredAmount = IsEnraged ? MouserSpawnAmountEnraged.GetRandomInt() : MouserSpawnAmountNormal.GetRandomInt();

                    int activeMousers = 0;
                    foreach (var go in Scene.GetGameObjectsOfType<Mouser>())
                        if (go.Active)
                            activeMousers++;

                    // Mousers already active count toward the roll. A roll of 5 with 2 active
                    // gives 3, and with 5 or more active the amount is 0 or less, so the next
                    // authority tick hops straight to the capsule.
                    _spawnMouserDesiredAmount -= activeMousers;

                    _spawnMouserTimer = IsEnraged ? MouserSpawnDelayEnraged : MouserSpawnDelayNormal;

                    StartIdleMovement();
                    PlayAnimation(GetIdleAnim());

                    HasArmor = true;
                    break;
                case StateStep.Tick:
                    if (_spawnMouserDesiredAmount <= 0 && HasAuthority)
                    {
                        StartHop((byte)BaxterAction.EnterCapsule, CapsulePosition);
                        break;
                    }

                    _spawnMouserTimer -= deltaTime;
                    // A Summon animation starts whenever the initial delay has passed and idle is
                    // playing. The actual spawn comes from its "Summon" animation event.
                    if (_spawnMouserTimer <= 0 && Animator.CurrentAnimationName == GetIdleAnim())
                        PlayAnimation("Summon");

                    if (Animator.Finished && Animator.CurrentAnimationName == "Summon")
                    {
                        PlayAnimation(GetIdleAnim());
                        if (HasAuthority && _spawnedMouserCount >= _spawnMouserDesiredAmount)
                        {
                            StartHop((byte)BaxterAction.EnterCapsule, CapsulePosition);
                            break;
                        }
                    }

                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    HasArmor = false;
                    break;
            }
        }

        /// <summary>
        /// Teleports into the capsule with easing, hover and collisions off, plays the entry
        /// animation with the shield overlay, and stays unhurtable for 1 s. Then the authority
        /// picks the frenzy or normal laser sequence by IsEnraged.
        /// </summary>
        protected void StateCapsuleEnter(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    _desiredHeightEaseDuration = 0;
                    Position = CapsulePosition;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    AnimationOffset = Vector3.Zero;
                    PlayAnimation("Cabinin");
                    _overlayAnimator.Replay(false);
                    CanBeHurt = false;
                    CanBeMovedByClientAttack = false;

                    _localTimer = 1.0f;
                    break;
                case StateStep.Tick:
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f && HasAuthority)
                    {
                        if (IsEnraged)
                            _fsm.ChangeState((byte)BaxterState.LazerFrenzyMoveIn);
                        else
                            _fsm.ChangeState((byte)BaxterState.LazerMoveIn);
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    CanBeHurt = true;
                    CanBeMovedByClientAttack = true;
                    break;
            }
        }
        /// <summary>
        /// Stays in the capsule, plays Controls while hiding the scene's BaxterControls object if
        /// there is one, resets the shot count and shows the normal lasers. After 1 s the authority
        /// starts firing.
        /// </summary>
        protected void StateLazerMoveIn(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    Position = CapsulePosition;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    AnimationOffset = Vector3.Zero;
                    if (!_overlayAnimator.Visible)
                        _overlayAnimator.Replay(false);
                    CanBeHurt = false;

                    PlayAnimation("Controls");
                    var go = Scene.GetGameObject2dByName("BaxterControls") as BasicAnimatedGameObject;
                    if (go != null)
                        go.Animator.Visible = false;

                    _laserShotCount = 0;
                    foreach (BaxterLaser laser in _lasers)
                        laser.Show();

                    _localTimer = 1f;
                    break;
                case StateStep.Tick:
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f && HasAuthority)
                    {
                        _fsm.ChangeState((byte)BaxterState.LazerFire);
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Fires one normal laser at a time. The authority requests a random index, waits for the
        /// replicated command to set _currentLaser, and counts the shot once that laser reports
        /// HasFired.
        /// </summary>
        protected void StateLazerFire(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    Position = CapsulePosition;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    AnimationOffset = Vector3.Zero;
                    if (!_overlayAnimator.Visible)
                        _overlayAnimator.Replay(false);

                    foreach (BaxterLaser laser in _lasers)
                        if (laser.IsHidden)
                            laser.Show();

                    CanBeHurt = false;
                    _currentLaser = null;
                    break;
                case StateStep.Tick:
                    if (HasAuthority)
                    {
                        if (_currentLaser == null)
                        {
                            // The break waits for ProcessMessage to fill _currentLaser before
                            // HasFired is checked.
                            SendMessage(this, (int)GameNetworkMessageType.BaxterFireLaser, new IntNetworkMessageExtraInfo(ParisMath.GetRandom(0, _lasers.Count - 1)), true);
                            break;
                        }
                        if (_currentLaser.HasFired)
                        {
                            _laserShotCount++;
                            _currentLaser = null;
                            if (_laserShotCount >= LaserShootCountNormal)
                                _fsm.ChangeState((byte)BaxterState.LazerMoveOut);
                        }
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Hides the normal lasers, stops the shield overlay once it finishes, and after 1 s leaves
        /// through StateCapsuleExit.
        /// </summary>
        protected void StateLazerMoveOut(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    Position = CapsulePosition;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    AnimationOffset = Vector3.Zero;
                    if (!_overlayAnimator.Visible)
                        _overlayAnimator.Replay(false);
                    CanBeHurt = false;

                    foreach (BaxterLaser laser in _lasers)
                        laser.Hide();

                    _localTimer = 1f;
                    break;
                case StateStep.Tick:
                    if (_overlayAnimator.Finished)
                        StopOverlayAnimation();

                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f)
                    {
                        _fsm.ChangeState((byte)BaxterState.CapsuleExit);
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    CanBeHurt = true;
                    StopOverlayAnimation();
                    break;
            }
        }

        /// <summary>
        /// Frenzy counterpart of StateLazerMoveIn; it shows the frenzy lasers instead of the normal
        /// ones.
        /// </summary>
        protected void StateLazerFrenzyMoveIn(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    Position = CapsulePosition;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    AnimationOffset = Vector3.Zero;
                    if (!_overlayAnimator.Visible)
                        _overlayAnimator.Replay(false);
                    CanBeHurt = false;

                    PlayAnimation("Controls");
                    var go = Scene.GetGameObject2dByName("BaxterControls") as BasicAnimatedGameObject;
                    if (go != null)
                        go.Animator.Visible = false;

                    _laserShotCount = 0;
                    foreach (BaxterLaser laser in _lasersFrenzy)
                        laser.Show();

                    _localTimer = 1f;
                    break;
                case StateStep.Tick:
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f && HasAuthority)
                    {
                        _fsm.ChangeState((byte)BaxterState.LazerFrenzyFire);
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Frenzy counterpart of StateLazerFire. Each request encodes either one random frenzy
        /// laser, offset by 999000, or int.MaxValue for all of them.
        /// </summary>
        protected void StateLazerFrenzyFire(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    Position = CapsulePosition;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    AnimationOffset = Vector3.Zero;
                    if (!_overlayAnimator.Visible)
                        _overlayAnimator.Replay(false);

                    foreach (BaxterLaser laser in _lasersFrenzy)
                        if (laser.IsHidden)
                            laser.Show();

                    CanBeHurt = false;
                    _currentLaser = null;
                    break;
                case StateStep.Tick:
                    if (HasAuthority)
                    {
                        if (_currentLaser == null)
                        {
                            // With a frequency of 5, the request made when _laserShotCount is 4
                            // gives (4 + 1) % 5 == 0 and fires every frenzy laser, as does the one
                            // at count 9.
                            if ((_laserShotCount + 1) % LaserShootAllFrequency == 0)
                                SendMessage(this, (int)GameNetworkMessageType.BaxterFireLaser, new IntNetworkMessageExtraInfo(int.MaxValue), true);
                            else
                                SendMessage(this, (int)GameNetworkMessageType.BaxterFireLaser, new IntNetworkMessageExtraInfo(999_000 + ParisMath.GetRandom(0, _lasersFrenzy.Count - 1)), true);
                            break;
                        }

                        if (_currentLaser.HasFired)
                        {
                            _laserShotCount++;
                            _currentLaser = null;
                            if (_laserShotCount >= LaserShootCountEnraged)
                                _fsm.ChangeState((byte)BaxterState.LazerFrenzyMoveOut);
                        }
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Hides the frenzy lasers, stops the overlay and, after 1 s on the authority, leaves
        /// through StateCapsuleExit.
        /// </summary>
        protected void StateLazerFrenzyMoveOut(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    Position = CapsulePosition;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    AnimationOffset = Vector3.Zero;
                    if (!_overlayAnimator.Visible)
                        _overlayAnimator.Replay(false);
                    CanBeHurt = false;

                    foreach (BaxterLaser laser in _lasersFrenzy)
                        laser.Hide();

                    _localTimer = 1f;
                    break;
                case StateStep.Tick:
                    if (_overlayAnimator.Finished)
                        StopOverlayAnimation();

                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f && HasAuthority)
                    {
                        _fsm.ChangeState((byte)BaxterState.CapsuleExit);
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    StopOverlayAnimation();
                    CanBeHurt = true;
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    break;
            }
        }

        /// <summary>
        /// Plays the capsule exit with only vertical max speed allowed and shows BaxterControls
        /// again. After 0.5 s it stops the action and returns to idle. The destructor restores
        /// collisions and hurtability and eases back to FlyHeight.
        /// </summary>
        protected void StateCapsuleExit(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    BodyComponent.Displacement.MaxSpeed = Vector3.UnitY * 100;
                    BodyComponent.CollisionMask &= (CollisionFlag)~(int)CollisionFlag.ALL;
                    PlayAnimation("Cabinout");

                    var go = Scene.GetGameObject2dByName("BaxterControls") as BasicAnimatedGameObject;
                    if (go != null)
                        go.Animator.Visible = true;

                    CanBeHurt = false;
                    CanBeMovedByClientAttack = false;

                    _localTimer = 0.5f;
                    break;
                case StateStep.Tick:
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f)
                    {
                        StopAction();
                        _fsm.ChangeState(STATE_IDLE);
                    }
                    break;
                case StateStep.PostTick:
                case StateStep.Render:
                    break;
                case StateStep.Destructor:
                    CanBeHurt = true;
                    CanBeMovedByClientAttack = true;
                    BodyComponent.CollisionMask |= CollisionFlag.ALL;
                    SetNewDesiredHeight(FlyHeight);
                    break;
            }
        }

    }
}
