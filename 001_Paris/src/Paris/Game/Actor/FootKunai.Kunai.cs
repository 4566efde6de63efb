/*
 * Adds a three-kunai spread throw to a Foot enemy alongside its inherited melee attacks. Init
 * fetches the attack stats by name, and Reset and StopAttack choose the next default attack: the
 * throw first, then a weighted random pick, decided only where HasAuthority is true.
 * SelectDefaultAttackState sends a chosen throw into the JumpAttack state, and DoRunInJumpThrow
 * enters RunInJumpThrow, which places the enemy just off screen and launches a jump to a landing
 * point inside it. Both jump states share _localTimer, which delays the throw animation, and
 * _isWaitingForCollisionUpdate, which holds off the landing check for one tick.
 * ShootProjectileAttack fires the spread, and StateJumpToPosition adds the throw to the base jump
 * for the KunaiJumpToPositionThrow strategy.
 */
#region Namespace/using directives
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Context;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using System.ComponentModel;
#endregion

namespace Paris.Game.Actor
{
    /// <summary>
    /// Foot Kunai class.
    /// </summary>
    public class FootKunai : FootBasic
	{
        #region Protected constant values
        /// <summary>
        /// Property-grid category names used by the Category attributes below, one for class-scope
        /// kunai settings and one for instance-scope ones.
        /// </summary>
        protected const string CATEGORY_CLASS_KUNAI = "Class - Kunai";
        protected const string CATEGORY_INSTANCE_KUNAI = "Instance - Kunai";
        #endregion

		#region Protected members
        /// <summary>
        /// ShootProjectileAttack indexes KUNAI_THROW_ANGLE from 0 to this count minus one, so the
        /// array needs at least this many entries.
        /// </summary>
        protected const int KUNAI_THROW_COUNT = 3;

        /// <summary>
        /// Launch angles in degrees, one per kunai; entry i is also paired with projectile
        /// animation suffix i + 1.
        /// </summary>
        protected readonly float[] KUNAI_THROW_ANGLE = {80F, 63F, 45F };

        /// <summary>
        /// Filled by Init outside editor mode; in the editor it stays unset, so the kunai
        /// comparisons in Reset and SelectDefaultAttackState never match a real attack.
        /// </summary>
        protected EnemyAttackStats _kunaiThrowAttack;
        #endregion

        #region Public enums
        /// <summary>
        /// State IDs passed to _fsm.ChangeState as bytes: JumpAttack is 40 and RunInJumpThrow
        /// follows as 41.
        /// </summary>
        public enum FootKunaiState
        {
            JumpAttack = 40,
            RunInJumpThrow,
        }
        #endregion

        #region Public properties        
        /// <summary>
        /// Time between the start of the jump and playing the kunai throw attack animation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KUNAI)]
        [Description("Time between the start of the jump and playing the kunai throw attack animation.")]
		public float KunaiThrowAttackDelayAfterJump { get; set; } = 0.15f;

        /// <summary>
        /// Time between the start of the Run In Jump and playing the kunai throw attack animation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KUNAI)]
        [Description("Time between the start of the Run In Jump and playing the kunai throw attack animation.")]
        public float KunaiThrowAttackDelayAfterRunInJump { get; set; } = 0F;

        /// <summary>
        /// Time between the start of the KunaiJumpToPositionThrow and playing the kunai throw attack animation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_KUNAI)]
        [Description("Time between the start of the KunaiJumpToPositionThrow and playing the kunai throw attack animation.")]
        public float KunaiThrowAttackDelayAfterJumpToPosition { get; set; } = 0F;

        /// <summary>
        /// Weight of the Kunai Throw attack when selecting the next attack to do.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_AI)]
        [Description("Weight of the Kunai Throw attack when selecting the next attack to do.")]
        public int WeightThrow { get; set; } = 1;

        /// <summary>
        /// When using the Run In Jump Throw spawn strategy, the distance from the edge of the screen the enemy will land inside the screen.
        /// See also RunInJumpThrowDistanceInstance.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KUNAI)]
        [Description("When using the Run In Jump Throw spawn strategy, the distance from the edge of the screen the enemy will land inside the screen. See also RunInJumpThrowDistanceInstance.")]
        public float RunInJumpThrowDistance { get; set; } = 145F;

        /// <summary>
        /// Instance-specific value for RunInJumpThrowDistance.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_CLASS_KUNAI)]
        [Description("Instance-specific value for RunInJumpThrowDistance.")]
        public float RunInJumpThrowDistanceInstance { get; set; } = 0F;

        /// <summary>
        /// Horizontal & Vertical distance-to-time ratio for jump throw's jump.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KUNAI)]
        [Description("Horizontal & Vertical distance-to-time ratio for jump throw's jump.")]
        public Vector2 JumpThrowDistanceToTimeRatio { get; set; } = new Vector2(200F, 450F);

        /// <summary>
        /// The prefix of the animation to look for in the projectile. Example: Kunai -> Kunai01, Kunai02, Kunai03
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KUNAI)]
        [Description("The prefix of the animation to look for in the projectile. Example: Kunai -> Kunai01, Kunai02, Kunai03")]
        public string ProjectileAnimPrefix { get; set; } = "Kunai";
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FootKunai() : base()
		{
            MaxHP = 4;
		}
        #endregion

        #region Methods        
        /// <see cref="GameObject.Init"/>.
        public override void Init()
		{
            base.Init();
            // Attack lookups by name run only outside editor mode; in the editor these fields keep
            // whatever base.Init left in them.
            if (!ContextManager.Singleton.EditorMode)
            {
                _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttack");
                _attack2 = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttack2");
                _attackFinisher = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttackFinisher");
                _kunaiThrowAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootKunaiThrow");
            }
        }

        /// <see cref="GameObject.Reset"/>.
        public override void Reset()
        {
            base.Reset();

            // Reach always comes from the melee attack, even when the throw is the default.
            _currentAttackReach = GetAttackReach(_meleeAttack);

            // Only the authoritative instance opens with the throw. Other instances start from
            // melee, and the default there is cosmetic.
            if (HasAuthority)
            {
                _defaultAttack = _kunaiThrowAttack; // Do kunai attack first
            }
            else
            {
                _defaultAttack = _meleeAttack; // not server: default of this attack is melee (cosmetic-only)                
            }
        }


        protected override void AddStates()
        {
            // Base states are registered first, then the two kunai states.
            base.AddStates();

            _fsm.AddState(new FSM.State(StateJumpAttack));
            _fsm.AddState(new FSM.State(StateRunInJumpThrow));
        }

        protected override void StopAttack(bool isContinuingAttack = false)
        {
            base.StopAttack(isContinuingAttack);

            // The weighted pick runs after every stopped attack, but only with authority.
            // Non-authoritative instances keep the melee default set in Reset.
            if (HasAuthority) // not server: melee/kunai selection doesn't happen (cosmetic only)
            {
                float totalWeightAttack = WeightAttack + WeightThrow;
                // Example: WeightAttack 2 and WeightThrow 1 give a total of 3, so the throw is
                // chosen when the random value is below 1/3. If both weights are 0, the total
                // check fails and melee is always chosen.
                bool throwAttack = totalWeightAttack > 0F && ParisMath.GetRandom() < WeightThrow / totalWeightAttack;
                _defaultAttack = throwAttack ? _kunaiThrowAttack : _meleeAttack;
            }
        }

        protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
        {
            // The kite attack spawns a single projectile at Position aimed straight along +Z and
            // returns it. Every other attack fires the spread and returns null, so callers get no
            // projectile reference for it.
            if (attack == _kiteAttack)
            {
                Projectile projectile;
                projectile = Projectile.Spawn(this, attack, Position, new Vector3(0, 0, 1), null, 0, false);
                return projectile;
            }
            else
            {
                for (int i = 0; i < KUNAI_THROW_COUNT; ++i)
                {
                    // Example: 80 degrees is converted to radians and then to a 2D unit vector,
                    // lifted to 3D, and mirrored by InvertFacing according to IsFacingRight.
                    Vector2 direction = ParisMath.Vector2FromAngle(ParisMath.DegreeToRadian(KUNAI_THROW_ANGLE[i]));
                    Vector3 directionResult = ParisMath.InvertFacing(ParisMath.To3D(direction), IsFacingRight);
                    var projectile = Projectile.Spawn(this, attack, GetProjectileSpawnPosition(attack), directionResult);
                    // With the default prefix, i = 0 plays "Kunai01", then "Kunai02" and
                    // "Kunai03".
                    projectile.PlayAnimation(ProjectileAnimPrefix + "0" + (i + 1).ToString(), false, 1.0f);
                }
                return null;
            }
        }

        protected override void SelectDefaultAttackState()
        {
            // The throw jump needs the enemy fully on screen. A kunai default chosen while off
            // screen falls through to the base selection.
            if( _defaultAttack == _kunaiThrowAttack &&
                IsFullyOnScreen )
            {
                _fsm.ChangeState((byte)FootKunaiState.JumpAttack);
            }
            else
            {
                base.SelectDefaultAttackState();
            }
        }

        /// <summary>
        /// Starts a jump toward the jump target.
        /// </summary>
        public void DoRunInJumpThrow()
        {
            // The body is enabled before the state change, because the state's Constructor writes
            // speed and acceleration into BodyComponent.
            BodyComponent.Enabled = true;
            _fsm.ChangeState((byte)FootKunaiState.RunInJumpThrow);
        }

        protected void StateJumpAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _kunaiThrowAttack;

                    // Horizontal speed is the jump impulse scaled by the negated HorizontalValue,
                    // and vertical (Z) speed is JumpVerticalSpeed. MaxSpeed keeps those X/Y values
                    // but caps Z at GravityMaxSpeed.
                    BodyComponent.Displacement.Speed = new Vector3(JumpHorizontalImpulse.Speed * -HorizontalValue, 0F, JumpVerticalSpeed);
                    BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ(BodyComponent.Displacement.Speed, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, JumpGravityAcceleration);
                    PlayAnimation("JumpUp");
                    // The throw animation starts once this delay runs out, 0.15 s by default.
                    _localTimer = KunaiThrowAttackDelayAfterJump;
                    // The first Tick returns before the landing check and skips BaseStateAttack
                    // for that frame. This gives collision one update after takeoff, so IsOnGround
                    // does not end the state at once on the pre-jump contact.
                    _isWaitingForCollisionUpdate = true;
                    // CAMERA collision is on for the whole jump. The Destructor removes it again
                    // except in Survival mode.
                    BodyComponent.CollisionMask |= (CollisionFlag)CollisionFlag.CAMERA;
                    break;
                case FSM.StateStep.Tick:
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0F)
                    {
                        // The JumpUp check makes the attack animation start only once, even though
                        // the timer stays at or below zero on later ticks.
                        if (Animator.CurrentAnimationName == "JumpUp")
                        {
                            PlayAnimation(CurrentAttack.Anim);
                        }
                    }
                    if (_isWaitingForCollisionUpdate == true)
                    {
                        _isWaitingForCollisionUpdate = false;
                        return;
                    }
                    else
                    {
                        // The attack animation finishing leads to JumpFall; touching ground ends
                        // the state into Idle with landing dust.
                        if (Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim)
                        {
                            PlayAnimation("JumpFall");
                        }
                        else if (IsOnGround == true)
                        {
                            SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters");
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
					if (GameInfo.Singleton.GameMode != GameMode.Survival)
					{
						BodyComponent.CollisionMask &= ~(CollisionFlag)CollisionFlag.CAMERA;
					}
                    break;
            }

            // Runs for Constructor, Destructor and every Tick except the early-return one.
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// State, the enemy is in: while jump toward the jump target.
        /// </summary>
        /// <param name="stateStep">Current state step.</param>
        /// <param name="deltaTime">Time passed since the previous frame (in seconds).</param>
        protected void StateRunInJumpThrow(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _kunaiThrowAttack;

                    // Starts from rest under plain gravity. A successful jump computation below
                    // overwrites all three values.
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

                    // Every strategy except KiteIn computes a jump here. KiteIn skips the jump and
                    // only waits to throw.
                    if (Strategy != EnemySpawn.SpawnStrategy.KiteIn)
                    {
                        Vector3? SpawnTarget = null;

                        var thisCamera = Scene.CurrentCamera;
                        // Without a camera there is no screen zone to aim at, so the attack ends
                        // right away.
                        if (thisCamera is null)
                        {
                            OnAttackEnd();
                            break;
                        }

                        var zone = thisCamera.GetScreenZone();
                        // The enemy is moved 80 units past the screen edge behind its facing: the
                        // left edge when facing right, the right edge otherwise.
                        Position = ParisMath.WithX(Position, IsFacingRight ? zone.Left - 80F : zone.Right + 80F);
                        // A positive instance distance overrides the class value; zero or below
                        // falls back to RunInJumpThrowDistance.
                        var distance = RunInJumpThrowDistanceInstance > 0 ? RunInJumpThrowDistanceInstance : RunInJumpThrowDistance;
                        // Example: zone.Left = 0, facing right and distance 145 put the start at X
                        // = -80 and the target at X = 145, a 225-unit jump.
                        SpawnTarget = ParisMath.WithX(Position, IsFacingRight ? zone.Left + distance : zone.Right - distance);

                        PlayAnimation("JumpUp");
                        _localTimer = KunaiThrowAttackDelayAfterRunInJump;

                        // SpawnTarget copies the new Position except for X, so deltaTarget has
                        // zero Y and Z here. zDis is then 0, and time reduces to xDis / ratio.X.
                        var deltaTarget = (Vector3)SpawnTarget - Position;
                        var dir2 = ParisMath.NormalizedOrZero(ParisMath.ToVector2(deltaTarget));
                        // This is the length in the X/Y plane and is never negative.
                        var xDis = ParisMath.ToVector2(deltaTarget).Length();
                        var zDis = deltaTarget.Z;
                        var distance3D = (float)Math.Sqrt(xDis * xDis + zDis * zDis);
                        // Near-zero horizontal distance skips the launch and reaches OnAttackEnd
                        // below.
                        if (Math.Abs(xDis) > 0.01F)
                        {
                            var diagonalAngle = (float)Math.Atan(zDis / xDis);
                            // Example: xDis 225 with the default ratio X of 200 gives time = 1.125
                            // s and speedX = 200.
                            var time = Math.Abs(xDis * Math.Cos(diagonalAngle)) / JumpThrowDistanceToTimeRatio.X + Math.Abs(zDis * Math.Sin(diagonalAngle)) / JumpThrowDistanceToTimeRatio.Y;
                            if (time > 0)
                            {
                                var speedX = xDis / (float)time;
                                // This launch speed lets gravity land the jump at height offset
                                // zDis after the flight time. The clamp then keeps it between
                                // ratio.Y / 1.5 and ratio.Y * 2, which is 300 to 900 for the
                                // default 450.
                                var speedZ = -(zDis - (GravityAcceleration * 0.5F) * (float)time * (float)time) / (float)time;
                                speedZ = ParisMath.Clamp(speedZ, JumpThrowDistanceToTimeRatio.Y / 1.5F, JumpThrowDistanceToTimeRatio.Y * 2F);
                                BodyComponent.Displacement.Speed = new Vector3(dir2 * speedX, speedZ);
                                // Horizontal speed is capped at its launch value, and vertical
                                // speed at GravityMaxSpeed.
                                BodyComponent.Displacement.MaxSpeed = new Vector3(dir2 * speedX, GravityMaxSpeed);
                                BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);

                                // Takeoff dust is spawned from the environmental VFX pool slightly
                                // behind in Y and mirrored to match the enemy.
                                FX dust = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1F, Position.Z));
                                dust.PlayAnimation("DustJump");
                                dust.HorizontalFlipped = this.HorizontalFlipped;
                                // A successful launch breaks out here. Only failed cases fall
                                // through to OnAttackEnd.
                                break;
                            }
                        }
                        OnAttackEnd();
                    }
                    else
                    {
                        // For KiteIn the throw is not delayed. CAMERA collision is added only if
                        // it is missing and the enemy is already fully on screen.
                        _localTimer = 0F;
                        _isWaitingForCollisionUpdate = true;
                        if ((BodyComponent.CollisionMask & CollisionFlag.CAMERA) == 0 && IsFullyOnScreen)
                        {
                            BodyComponent.CollisionMask |= (CollisionFlag)CollisionFlag.CAMERA;
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    // CAMERA collision is added only once the enemy is fully on screen, which lets
                    // it cross the screen edge from its off-screen start.
                    if ((BodyComponent.CollisionMask & CollisionFlag.CAMERA) == 0 && IsFullyOnScreen)
                    {
                        BodyComponent.CollisionMask |= (CollisionFlag)CollisionFlag.CAMERA;
                    }
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0F)
                    {
                        // For KiteIn the throw may also start from the "Kitedetach" animation.
                        if (Animator.CurrentAnimationName == "JumpUp" ||
                            (Strategy == EnemySpawn.SpawnStrategy.KiteIn && Animator.CurrentAnimationName == "Kitedetach"))
                        {
                            PlayAnimation(CurrentAttack.Anim);
                        }
                    }

                    UpdateAttack(deltaTime, HomingDataType.Normal);

                    // Unlike JumpAttack, the first Tick does not return early. It only skips the
                    // landing check, so the timer and UpdateAttack still run.
                    if (_isWaitingForCollisionUpdate == true)
                    {
                        _isWaitingForCollisionUpdate = false;
                    }
                    else
                    {
						if (Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim)
						{
							PlayAnimation("JumpFall");
						}
						else if (IsOnGround == true)
						{
							SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters");
							_fsm.ChangeState((byte)EnemyState.Idle);
						}
					}
                    break;
                case FSM.StateStep.Destructor:
                    // StopAttack passes on whether the next state is an attack. The override above
                    // then re-rolls the default attack when this instance has authority.
                    StopAttack(IsNextStateAnAttackState);
                    // Outside Survival, CAMERA collision is cleared on exit; in Survival it is
                    // forced on.
                    if(GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        BodyComponent.CollisionMask &= ~(CollisionFlag)CollisionFlag.CAMERA;
                    }
					else if(GameInfo.Singleton.GameMode == GameMode.Survival)
					{
						BodyComponent.CollisionMask |= (CollisionFlag)CollisionFlag.CAMERA;
					}
					break;
            }
        }

        protected override void StateJumpToPosition(FSM.StateStep stateStep, float deltaTime)
        {
            // The base jump runs first for every step, and the throw is layered on top only for
            // the KunaiJumpToPositionThrow strategy.
            base.StateJumpToPosition(stateStep, deltaTime);
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (Strategy == EnemySpawn.SpawnStrategy.KunaiJumpToPositionThrow)
                    {
                        CurrentEnemyAttack = _kunaiThrowAttack;
                        // The throw animation waits for this delay, 0 by default, after the jump
                        // starts.
                        _localTimer = KunaiThrowAttackDelayAfterJumpToPosition;
                    }
                    break;
                case FSM.StateStep.Tick:
                    if (Strategy == EnemySpawn.SpawnStrategy.KunaiJumpToPositionThrow)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0f)
                        {
                            // Like the other jump states, the attack animation only replaces the
                            // jump-up animation, so it starts once.
                            if (Animator.CurrentAnimationName == JumpUpAnim.ID)
                            {
                                PlayAnimation(CurrentAttack.Anim);
                            }
                        }

                        UpdateAttack(deltaTime, HomingDataType.Normal);

                        if (Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim)
                        {
                            PlayAnimation(JumpFallAnim.ID);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    if (Strategy == EnemySpawn.SpawnStrategy.KunaiJumpToPositionThrow)
                    {
                        // StopAttack(false) treats the attack as not continuing, and the
                        // authoritative instance re-rolls its default attack.
                        StopAttack(false);
                    }
                    break;
            }
        }
        #endregion
    }
}
