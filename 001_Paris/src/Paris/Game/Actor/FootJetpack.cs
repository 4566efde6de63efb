/*
 * A flying enemy that hovers above the ground, circles a point while idle, drifts off-angle while
 * seeking and swoops at the target in a diving attack. Gravity is off and the Position setter
 * keeps Z at or above FlyHeight until the enemy is KO. During the default attack, Z is held
 * between AttackFlyHeight and FlyHeight instead. The dive is timed by three calls: StartAttack
 * sets the loop length, the "StartAttackDrop" animation message sets the dive velocity, and
 * recovery removes the horizontal limit. Once KO, gravity is restored and the body falls, plays
 * "Death" on landing and despawns.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Types;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using System;
using System.ComponentModel;
using System.Linq;
using static Paris.Game.Actor.EnemySpawn;
using static Paris.System.FSM.FSM;

using FSMState = Paris.System.FSM.FSM.State;
using Range = CalteRia.Types.Range;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Paris.Game.Actor
{
public class FootJetpack : EnemySpawn
{
	public enum FootJetpackState
	{
		/// <summary>
		/// Used as the byte state ID when SelectDefaultAttackState switches to the turn-around
		/// state; Custom follows as 41.
		/// </summary>
		TurnAroundAndAttack = 40,
		Custom,
	}

	protected const string CATEGORY_CLASS_FOOT_JETPACK = "Class - Jetpack";

	/// <summary>
	/// Amplitude and rate of the idle bob applied in Tick: Z offset = sin(t × 5) × 8, so ±8 units
	/// with a period of about 1.26 s.
	/// </summary>
	protected const float HOVER_INTENSITY_FACTOR = 8;
	protected const float HOVER_SPEED_FACTOR = 5;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Height to fly from the ground.")]
	public int FlyHeight { get; set; } = 88;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Height to fly from the ground.")]
	public int AttackFlyHeight { get; set; } = 64;
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Speed during the attack")]
	public float AttackSpeedX { get; set; } = 150f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Deceleration rate during the attack")]
	public float AttackDecelerationX { get; set; } = 10f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Speed to dive down in Z.")]
	public int AttackStartSpeedZ { get; set; } = -120;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Speed to rise up in Z.")]
	public int AttackMaxSpeedZ { get; set; } = 300;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Acceleration in Z from start speed to max speed.")]
	public int AttackAccelerationZ { get; set; } = 200;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Range from the foot jetpack for the attack to trigger")]
	public int AttackTriggerRange { get; set; } = 172;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Number of attacks to perform.")]
	public int AttackShotCount { get; set; } = 5;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("Randomness to apply to the movement seeking angle")]
	public Range SeekMovementAngleSpread { get; set; } = new Range(0f, 15f);

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("")]
	public float IdleOrbitAngularSpeed { get; set; } = 150;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("")]
	public float IdleOrbitMaxRadius { get; set; } = 20;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category(CATEGORY_CLASS_FOOT_JETPACK)]
	[Description("")]
	public float IdleOrbitRadiusGrowthSpeed { get; set; } = 50;

	/// <summary>
	/// Attack trigger area, AttackTriggerRange wide and FlyHeight tall, rebuilt on each Reset and
	/// handed to the base as the current attack reach.
	/// </summary>
	Rectangle _reach;
	/// <summary>
	/// Random angle in radians, chosen each time seeking starts, that is added to the heading
	/// toward the seek destination.
	/// </summary>
	float _seekAngleOffset;
	/// <summary>
	/// Forces StartIdleMovement to rebuild the orbit even if the enemy has not moved; it is set by
	/// Reset and on leaving the seeking and knockdown-fall states.
	/// </summary>
	bool _shouldResetIdleOrbit;

	/// <summary>
	/// Centre of the idle orbit; the orbit is rebuilt whenever the enemy starts idling away from
	/// it.
	/// </summary>
	Vector2 _idleOrigin;
	/// <summary>
	/// Orbit direction; it flips on each orbit rebuild and whenever idle movement hits the
	/// playfield on X or Y.
	/// </summary>
	bool _idleOrbitDirection;
	float _idleOrbitAngle;
	float _idleOrbitRadius;
	float _hoverTimer;
	/// <summary>
	/// Set by the Position setter when a knockdown fall reaches FlyHeight while moving down;
	/// StateKnockdownFall reads it to end the hurt.
	/// </summary>
	bool _isKnockdownFallDone;
	bool _previousTurnDirection;


	public override Vector3 Position
	{
		get => base.Position;
		set
		{
			// While KO the height is left free so the body can fall to the ground.
			if (IsKO)
			{
				base.Position = value;
			}
			else if (CurrentAttack == _defaultAttack)
			{
				// During the dive Z is clamped between 64 and 88 by default, so the swoop neither
				// sinks below attack height nor climbs above cruise height.
				base.Position = value.WithZ(value.Z.Clamp(AttackFlyHeight, FlyHeight));
			}
			else if (IsInStateKnockdown)
			{
				// Only a downward crossing counts, so rising through FlyHeight after the hit does
				// not end the fall early.
				if (value.Z <= FlyHeight && BodyComponent.Displacement.Speed.Z < 0)
				{
					_isKnockdownFallDone = true;
				}
				base.Position = value.WithZ(Math.Max(value.Z, FlyHeight));
			}
			else
			{
				base.Position = value.WithZ(Math.Max(value.Z, FlyHeight));
			}
		}
	}
	public override bool UseAttackReachFurthestInsideCombatBounds => true;

	protected override bool CanFall => false;

	protected override bool CanStepJump => false;
	/// <summary>
	/// Zero gravity while alive keeps the body at its flying height; StateFall and StateKO write
	/// the game's gravity into Z directly.
	/// </summary>
	public override float GravityAcceleration => IsKO ? base.GravityAcceleration : 0;
	public override float GravityMaxSpeed => IsKO ? base.GravityMaxSpeed : 0;
	protected override bool CanFaceTarget => false;

	public override bool IgnorePathFindingHeight => true;
	public override bool CanApplyTougherEnemiesMaxHPScale => false;

	public FootJetpack() : base()
	{
		CanBeGrabbed = false;
		CanGrab = false;
		IsFlying = true;
	}

	public override void Init()
	{
		base.Init();
		if (ContextManager.Singleton.EditorMode)
		{
			PlayAnimation(GetIdleAnim());
		}
		else
		{
			// Outside the editor the dive attack is looked up by name; later code compares
			// CurrentAttack against this reference to detect it.
			_defaultAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootJetpackAttack");
		}
	}

	protected override void AddStates()
	{
		base.AddStates();
		_fsm.AddState(new FSMState(StateTurnAroundAndAttack));
	}

	public override void Reset()
	{
		// Orbit and hover state is cleared before base.Reset. The body flags are set after it, and
		// only when a BodyComponent exists.
		_shouldResetIdleOrbit = true;
		_idleOrigin = Vector2.Zero;
		_idleOrbitDirection = false;
		_idleOrbitAngle = 0;
		_idleOrbitRadius = 0;
		_hoverTimer = 0;
		_isKnockdownFallDone = false;

		base.Reset();
		if (BodyComponent != null)
		{
			BodyComponent.CollideWithBoundaryY = false;
			BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
		}
		// With the defaults this is a 172 × 88 box.
		_reach = new Rectangle(0, 0, AttackTriggerRange, FlyHeight);
		_currentAttackReach = _reach;
		_previousTurnDirection = HorizontalFlipped;
	}

	public override void Uninit()
	{
		base.Uninit();
	}

	public override void RenderDebug()
	{
		base.RenderDebug();
		// The box is shifted up by the current Z so it is drawn at the flying height rather than
		// on the ground.
		Renderer.Singleton.DrawRectangle(_reach.OffsetExt(this).OffsetExt(0, -(int)Position.Z), Color.BlueViolet, 0);
	}

	public override void Render()
	{
		base.Render();
	}

	public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
	{
		base.AnimationMessageReceived(animator, messageName);
		if (messageName == "StartAttackDrop")
		{
			// Starts the dive at 150 in the facing direction with Z speed -120, so the enemy first
			// drops. Z then accelerates at 200 toward +300 so it climbs back up, while X is
			// decelerated by 10.
			BodyComponent.Displacement.Speed = new Vector3(AttackSpeedX * HorizontalValue, 0, AttackStartSpeedZ);
			BodyComponent.Displacement.Acceleration = new Vector3(AttackDecelerationX, 0, AttackAccelerationZ);
			BodyComponent.Displacement.MaxSpeed = new Vector3(AttackSpeedX * HorizontalValue, 0, AttackMaxSpeedZ);
		}
	}

	protected override void SelectDefaultAttackState()
	{
		if (IsFacing(Target))
		{
			// Facing the target: use the normal attack selection; otherwise turn first through the
			// custom state.
			base.SelectDefaultAttackState();
		}
		else
		{
			_fsm.ChangeState((byte)FootJetpackState.TurnAroundAndAttack);
		}
	}

	protected override void StartAttack(AttackStats attack, HomingDataType dataType = HomingDataType.Normal, bool checkHoming = true)
	{
		base.StartAttack(attack, dataType, checkHoming);
		if (attack == _defaultAttack)
		{
			// The loop lasts long enough for AttackShotCount plays of the loop animation; for
			// example, a 0.4 s loop × 5 gives 2 s.
			_attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(CurrentAttack.AnimLoop)) * AttackShotCount;
		}
	}

	protected override void OnAttackAnticEnd()
	{
		base.OnAttackAnticEnd();
	}

	protected override void OnAttackRecoveryStart()
	{
		base.OnAttackRecoveryStart();
		if (CurrentAttack == _defaultAttack)
		{
			// Multiplying by UnitZ zeroes the X and Y speed caps and keeps only Z, so the
			// horizontal swoop stops while the vertical recovery continues.
			BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
		}
	}

	protected override void StartIdleMovement()
	{
		BodyComponent.Displacement.ResetSpeed();
		// A new orbit starts at a random angle with radius 0, so idling starts from the current
		// spot instead of snapping onto a circle.
		if (_idleOrigin != Position2D || _shouldResetIdleOrbit)
        {
			_idleOrigin = Position2D;
			_idleOrbitAngle = (float)(ParisMath.GetRandom() * Math.PI * 2);
			_idleOrbitRadius = 0;
			_idleOrbitDirection = !_idleOrbitDirection;
			_shouldResetIdleOrbit = false;
		}
	}

	protected override void TickIdleMovement(float deltaTime)
	{
		// A state change this frame skips the orbit update, so the new state's movement is not
		// overwritten.
		if (_fsm.HasChanged)
		{
			return;
		}
		// The radius grows 50/s up to 20, which it reaches after 0.4 s; at 150°/s one full circle
		// takes 2.4 s.
		_idleOrbitRadius = Math.Min(_idleOrbitRadius + IdleOrbitRadiusGrowthSpeed * deltaTime, IdleOrbitMaxRadius);
		_idleOrbitAngle += ParisMath.DegreeToRadian(IdleOrbitAngularSpeed) * (_idleOrbitDirection ? -1 : 1) * deltaTime;

		Vector2 targetPos = _idleOrigin + ParisMath.Vector2FromAngle(_idleOrbitAngle) * _idleOrbitRadius;
		Vector3 targetPos3D = new Vector3(targetPos.X, targetPos.Y, Position.Z);

		Vector3 movement = targetPos3D - Position;
		BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
		// Speed is set to cover the whole gap to the orbit point in one tick; a zero deltaTime
		// gives zero speed instead of dividing by zero.
		BodyComponent.Displacement.Speed = deltaTime > 0 ? movement / deltaTime : Vector3.Zero;
		BodyComponent.Displacement.Acceleration = deltaTime > 0 ? movement.Abs() / deltaTime : Vector3.Zero;

		if (BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.HasCollidedWithPlayfieldOnY)
		{
			_idleOrbitDirection = !_idleOrbitDirection;
		}
	}

	protected override void StopIdleMovement()
	{
		BodyComponent.Displacement.ResetSpeed();
	}

	protected override Vector2 HandleSeekMovement(float deltaTime)
	{
		if (_seekDestination.HasValue && !IsTurningAround && CanMove)
		{
			var vec = _seekDestination.Value - Position2D;
			// A zero vector has no angle, so 0 is used; the random seek offset is then added to
			// that angle.
			var angle = vec != Vector2.Zero ? ParisMath.Angle(vec) : 0;
			var finalAngle = angle + _seekAngleOffset;
			var finalVector = ParisMath.Vector2FromAngle(finalAngle);
			MoveInDirection(finalVector, WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor, ShouldFaceSeekMovement && TurnAnim.IsEmpty);

			if (ShouldFaceSeekMovement && !TurnAnim.IsEmpty)
			{
				// With a turn animation, the enemy turns toward the sign of its X speed cap
				// instead of letting MoveInDirection flip it.
				if (BodyComponent.Displacement.MaxSpeed.X != 0)
				{
					int sign = Math.Sign(BodyComponent.Displacement.MaxSpeed.X);
					if (sign != HorizontalValue)
					{
						TurnToFacePosition(Position + Vector3.UnitX * sign);
						SetAnimationSpeed(1);
					}
				}
			}
			// Returns the offset direction actually used, or zero when there is no destination or
			// it cannot move.
			return finalVector;
		}
		return Vector2.Zero;
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		
		if (!IsKO && !IsInStateKnockdown)
		{
			// The timer only advances while the bob is shown, so the bob resumes from the same
			// phase after a knockdown.
			AnimationOffset = Vector3.UnitZ * (float)(Math.Sin(_hoverTimer * HOVER_SPEED_FACTOR) * HOVER_INTENSITY_FACTOR);
			_hoverTimer += deltaTime;
		}
		_previousTurnDirection = HorizontalFlipped;
	}

	protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
	{
		Projectile proj = base.ShootProjectileAttack(attack);
		if (proj != null)
		{
			// The projectile inherits the enemy's velocity, so shots fired mid-dive carry its
			// motion.
			proj.BodyComponent.Displacement.Speed += BodyComponent.Displacement.Speed;
		}
		return proj;
	}

	protected override void StateAttackDefault(StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case StateStep.Constructor:
				// Playfield collision is on only for the dive and seeking, and each state removes
				// it in its destructor.
				BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;
				break;
			case StateStep.Tick:
				if (BodyComponent.CameraCollision.X != 0)
				{
					// Touching the camera edge on X ends the attack, and return skips the base
					// tick for that frame.
					OnAttackEnd();
					return;
				}
				break;
			case StateStep.Destructor:
				BodyComponent.CollisionMask &= ~CollisionFlag.PLAYFIELD;
				break;
		}
		base.StateAttackDefault(stateStep, deltaTime);
	}

	protected void StateTurnAroundAndAttack(StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case StateStep.Constructor:
				TurnToFace(Target);
				break;
			case StateStep.Tick:
				if (!IsTurningAround)
				{
					// The turn is awaited here, and then attack selection runs again, now taking
					// the base path if the target is faced.
					SelectDefaultAttackState();
				}
				break;
		}
	}

	protected override void StateSeeking(StateStep stateStep, float deltaTime)
	{
		base.StateSeeking(stateStep, deltaTime);
		switch (stateStep)
		{
			case StateStep.Constructor:
				// Picks 0–15 degrees by default and gives it a random sign, so the approach veers
				// to either side by up to 15°.
				float offsetRad = ParisMath.DegreeToRadian(SeekMovementAngleSpread.GetRandomFloat());
				int sign = ParisMath.GetRandom() < 0.5 ? -1 : 1;
				_seekAngleOffset = offsetRad * sign;
				BodyComponent.Displacement.ResetSpeed();
				if (!IsTurningAround)
				{
					PlayAnimation(GetIdleAnim());
				}
				BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;
				break;
			case StateStep.Destructor:
				BodyComponent.Displacement.ResetSpeed();
				_shouldResetIdleOrbit = true;
				BodyComponent.CollisionMask &= ~CollisionFlag.PLAYFIELD;
				break;
		}
	}

	protected override void StateKnockdownFall(StateStep stateStep, float deltaTime)
	{
		base.StateKnockdownFall(stateStep, deltaTime);
		switch (stateStep)
		{
			case StateStep.Constructor:
				_isKnockdownFallDone = false;
				if (IsDead)
				{
					// A dead enemy shows its KO animation while falling back to hover height.
					PlayAnimation(KOAnim.ID);
				}
				break;
			case StateStep.Tick:
				if (_isKnockdownFallDone)
				{
					OnHurtEnd();
				}
				break;
			case StateStep.Destructor:
				_shouldResetIdleOrbit = true;
				break;
		}
	}

	protected override void StateFall(StateStep stateStep, float deltaTime)
	{
		base.StateFall(stateStep, deltaTime);
		switch (stateStep)
		{
			case StateStep.Constructor:
				// Gravity is written into Z here because the GravityAcceleration override returns
				// 0 unless KO.
				BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GameSettings.Singleton.GravityAcceleration);
				BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithZ(GameSettings.Singleton.GravityMaxSpeed);
				break;
		}
	}

	protected override void StateKO(StateStep stateStep, float deltaTime)
	{
		// The base tick is skipped so the landing and despawn rules below drive the KO tick.
		if (stateStep != StateStep.Tick)
		{
			base.StateKO(stateStep, deltaTime);
		}
		switch (stateStep)
		{
			case StateStep.Constructor:
				BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GameSettings.Singleton.GravityAcceleration);
				BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithZ(GameSettings.Singleton.GravityMaxSpeed);
				if (CanBeExplodingEnemy && (CustomGameConfig.Singleton.IsActive(CustomGameSetting.ExplodingEnemies) 
					|| (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.ModifierProfile.IsActive(CustomGameSetting.ExplodingEnemies))))
				{
					// When exploding enemies are active in the custom config or the survival
					// modifiers, a blast projectile is spawned at the body and thrown with no
					// velocity.
					Projectile blastProj = (Projectile)GameObjectPoolManager.Singleton.SpawnObject(_explodingEnemyBlastAttack.ProjectilePath, Position, false, false, true);
					blastProj.Throw(this, _explodingEnemyBlastAttack, Vector3.Zero, Vector3.Zero, Vector3.Zero);
					blastProj.LocallyControlled = true;
				}
				break;
			case StateStep.Tick:
				// "Death" starts once the body lands. The enemy despawns when "Death" finishes, or
				// when it is off screen with Z below 0.
				if (IsOnGround && Animator.CurrentAnimationName != "Death")
				{
					PlayAnimation("Death");
				}
				else if (Animator.Finished && Animator.CurrentAnimationName == "Death" || (!IsVisibleOnScreen && Position.Z < 0))
				{
					Despawn();
				}
				break;

		}
	}
}
}
