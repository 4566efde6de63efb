/*
 * Resolves a character's attack and vulnerability boxes, runs its melee attacks and settles
 * incoming hits. Box queries put the character's own animator boxes first and then the visible
 * equipment animator's boxes, and each query maps indexes past the base count into the equipment
 * animator. StartAttack plays the opening animation, builds the damage info and may lock a homing
 * target. UpdateAttack then steps the animations from antic to loop to recovery, and StopAttack
 * clears that state. Incoming hits pass through ShouldIgnoreAttack and the shield-box filtering
 * before ApplyAttack or ApplyAttackDirect decides whether they block, hurt, slip or poke-trigger.
 */
using Syriren.Combat;
using System;
using Range = CalteRia.Types.Range;
using System.Collections.Generic;
using System.Linq;
using Paris.Combat;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor;

public abstract partial class Character : Actor2d, CalteRia.Scene.IAutoScrollObject, IHealthStat, IDamageTaker, IFreezable, IPushback, IShakable, IGameObject
{
	public override Range Get3DAttackBoxDepth(int index)
	{
		// Each named box takes its depth from its own damage info, offset by the character's Y. A
		// box with no active damage info falls back to the base depth, and any unrecognised name
		// uses the general attack damage info.
		string attackBoxName = GetAttackBoxName(index);
		if (attackBoxName == ATTACK_BOX_NAME_BODY)
		{
			return _currentBodyAttackDamageInfo?.Depth.Offset(base.Position.Y) ?? base.Get3DAttackBoxDepth(index);
		}
		if (attackBoxName == ATTACK_BOX_NAME_POKE_TRIGGER)
		{
			return _currentPokeTriggerDamageInfo?.Depth.Offset(base.Position.Y) ?? base.Get3DAttackBoxDepth(index);
		}
		if (attackBoxName == ATTACK_BOX_NAME_POKE)
		{
			return _currentPokeAttackDamageInfo?.Depth.Offset(base.Position.Y) ?? base.Get3DAttackBoxDepth(index);
		}
		return _currentAttackDamageInfo?.Depth.Offset(base.Position.Y) ?? base.Get3DAttackBoxDepth(index);
	}

	public override Range Get3DVulnerabilityBoxDepth(int index)
	{
		// The fixed vulnerability depth is shifted by Y so that it lines up with the attack
		// depths, which are offset the same way.
		return VulnerabilityBoxDepth.Offset(base.Position.Y);
	}

	public override void PlayAnimation(string animation, bool keepFrame = false, float speed = 1f)
	{
		// When flipped, a "flip"-suffixed variant is used if the animator has one. For example,
		// "punch" becomes "punchflip" only when that animation exists, and otherwise the plain
		// name is kept.
		if (base.HorizontalFlipped)
		{
			string flippedAnimation = animation + "flip";
			if (base.Animator.HasAnimationByName(flippedAnimation))
			{
				animation = flippedAnimation;
			}
		}
		base.PlayAnimation(animation, keepFrame, speed);
		if (_equipmentAnimator != null)
		{
			// The lambda captures the reassigned variable, so the equipment pair is looked up by
			// the flip-substituted name. Matching ignores case.
			StringPair stringPair = EquipmentAnimationPairs.Find((StringPair x) => x.StringA.Equals(animation, StringComparison.OrdinalIgnoreCase));
			if (stringPair != null && stringPair.IsValid)
			{
				PlayEquipmentAnimation(stringPair.StringB, keepFrame, speed);
			}
			else
			{
				// With no valid pair, the equipment animation is stopped so that it doesn't keep
				// playing a sequence that belongs to the previous body animation.
				StopEquipmentAnimation();
			}
		}
	}

	public override void StopAnimation()
	{
		base.StopAnimation();
		StopOverlayAnimation();
		StopEquipmentAnimation();
	}

	public override void ResumeAnimation()
	{
		base.ResumeAnimation();
		ResumeOverlayAnimation();
		ResumeEquipmentAnimation();
	}

	public virtual void SetAnimationSpeed(float speed)
	{
		base.Animator.PlaySpeed = speed;
		if (_overlayAnimator != null)
		{
			_overlayAnimator.PlaySpeed = speed;
		}
		if (_equipmentAnimator != null)
		{
			_equipmentAnimator.PlaySpeed = speed;
		}
		// Components get the same speed so that everything drawn with the character stays in step
		// with its main animator.
		foreach (CharacterComponent component in _components)
		{
			component.AnimationPlaySpeed = speed;
		}
	}

	protected void StartJump(float verticalSpeed, bool isNewJump = true)
	{
		// Only the Z parts are replaced: upward speed is set, and the jump gravity becomes the
		// vertical acceleration.
		base.BodyComponent.Displacement.Speed = base.BodyComponent.Displacement.Speed.WithZ(verticalSpeed);
		base.BodyComponent.Displacement.Acceleration = base.BodyComponent.Displacement.Acceleration.WithZ(JumpGravityAcceleration);
		// A continuing jump keeps the earlier starting height instead of resetting it to the
		// current Z.
		if (isNewJump)
		{
			_startingJumpHeight = base.Position.Z;
		}
		PlayVehicleAnimation(VehicleAnimationState.Jump);
	}

	public override int GetAttackBoxCount()
	{
		int count = base.GetAttackBoxCount();
		// Equipment boxes count only while the equipment animator is visible, so a hidden weapon
		// adds no hit area.
		if (_equipmentAnimator != null && _equipmentAnimator.Visible)
		{
			count += _equipmentAnimator.GetAttackBoxCount();
		}
		return count;
	}

	public override Rectangle GetAttackBox(int index, bool global = true)
	{
		// Indexes below the base count belong to the body. Higher indexes are rebased into the
		// equipment animator; for example, with 3 body boxes, index 4 becomes equipment box 1.
		if (index < base.GetAttackBoxCount())
		{
			return base.GetAttackBox(index, global);
		}
		if (_equipmentAnimator != null)
		{
			return _equipmentAnimator.GetAttackBox(index - base.GetAttackBoxCount(), global);
		}
		return Rectangle.Empty;
	}

	public override string GetAttackBoxName(int index)
	{
		if (index < base.GetAttackBoxCount())
		{
			return base.GetAttackBoxName(index);
		}
		if (_equipmentAnimator != null)
		{
			return _equipmentAnimator.GetAttackBoxName(index - base.GetAttackBoxCount());
		}
		return string.Empty;
	}

	public override int GetVulnerabilityBoxCount()
	{
		int count = base.GetVulnerabilityBoxCount();
		// Equipment vulnerability boxes also require IsEquipmentVulnerable, so visible equipment
		// can still be left unhittable.
		if (_equipmentAnimator != null && _equipmentAnimator.Visible && IsEquipmentVulnerable)
		{
			count += _equipmentAnimator.GetVulnerabilityBoxCount();
		}
		return count;
	}

	public override Rectangle GetVulnerabilityBox(int index, bool global = true)
	{
		if (index < base.GetVulnerabilityBoxCount())
		{
			return base.GetVulnerabilityBox(index, global);
		}
		if (_equipmentAnimator != null)
		{
			return _equipmentAnimator.GetVulnerabilityBox(index - base.GetVulnerabilityBoxCount(), global);
		}
		return Rectangle.Empty;
	}

	public override string GetVulnerabilityBoxName(int index)
	{
		if (index < base.GetVulnerabilityBoxCount())
		{
			return base.GetVulnerabilityBoxName(index);
		}
		if (_equipmentAnimator != null)
		{
			return _equipmentAnimator.GetVulnerabilityBoxName(index - base.GetVulnerabilityBoxCount());
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the attack-box reach of one animation, widened by the reach of its paired equipment
	/// animation when both exist. An unknown animation name yields Rectangle.Empty.
	/// </summary>
	public Rectangle GetAnimationAttackReach(AnimatedObject2d attackAnimator, string animName)
	{
		if (attackAnimator.TryGetAnimationByName(animName, out var animID))
		{
			Rectangle attackBoxReach = attackAnimator.GetAttackBoxReach(animID);
			StringPair stringPair = EquipmentAnimationPairs.Find((StringPair x) => x.StringA.Equals(animName, StringComparison.OrdinalIgnoreCase));
			if (stringPair != null && stringPair.IsValid)
			{
				string equipmentAnimName = stringPair.StringB;
				if (_equipmentAnimator != null && _equipmentAnimator.TryGetAnimationByName(equipmentAnimName, out var equipmentAnimID))
				{
					Rectangle equipmentReach = _equipmentAnimator.GetAttackBoxReach(equipmentAnimID);
					attackBoxReach = Rectangle.Union(attackBoxReach, equipmentReach);
				}
			}
			return attackBoxReach;
		}
		return Rectangle.Empty;
	}

	/// <summary>
	/// Combines the reach of the attack's start, loop and recovery animations into one rectangle.
	/// Phases with no animation name are skipped.
	/// </summary>
	public virtual Rectangle GetAttackReach(AttackStats attack)
	{
		Rectangle attackBox = Rectangle.Empty;
		if (attack != null)
		{
			AnimatedObject2d attackAnimator = GetAttackAnimator(attack);
			GetAttackAnimations(attack, out var attackAnim, out var attackAnimLoop, out var attackAnimRecovery);
			if (!string.IsNullOrEmpty(attackAnim))
			{
				attackBox = Rectangle.Union(attackBox, GetAnimationAttackReach(attackAnimator, attackAnim));
			}
			if (!string.IsNullOrEmpty(attackAnimLoop))
			{
				attackBox = Rectangle.Union(attackBox, GetAnimationAttackReach(attackAnimator, attackAnimLoop));
			}
			if (!string.IsNullOrEmpty(attackAnimRecovery))
			{
				attackBox = Rectangle.Union(attackBox, GetAnimationAttackReach(attackAnimator, attackAnimRecovery));
			}
		}
		return attackBox;
	}

	protected virtual AnimatedObject2d GetAttackAnimator(AttackStats attack)
	{
		return base.Animator;
	}

	protected virtual void PlayAttackAnimation(AttackStats attack, string animationName)
	{
		PlayAnimation(animationName, false);
	}

	protected bool SetupHomingTarget(AttackStats attack, HomingDataType dataType)
	{
		// Homing runs only on the authoritative instance and only for melee attacks whose radius
		// and length are both positive.
		if (base.HasAuthority && attack is MeleeAttackStats meleeAttackStats && meleeAttackStats != null && meleeAttackStats.HomingRadius > 0f && meleeAttackStats.HomingLength > 0f)
		{
			// The search box lies ahead of the character in its facing direction. For example,
			// facing right at X=100, Y=200 with length 80 and radius 30, it spans X 101 to 181 and
			// Y 170 to 230. Facing left, it starts at 100-80-1=19.
			Rectangle searchBox = new Rectangle((int)(base.HorizontalFlipped ? (base.Position.X - meleeAttackStats.HomingLength - 1f) : (base.Position.X + 1f)), (int)(base.Position.Y - meleeAttackStats.HomingRadius), (int)meleeAttackStats.HomingLength, (int)meleeAttackStats.HomingRadius * 2);
			float nearestDistanceSquared = float.MaxValue;
			global::Paris.Game.Actor.Character nearestTarget = null;
			List<global::Paris.Game.Actor.Character> candidates = new List<global::Paris.Game.Actor.Character>();
			// Players search enemies, and any other character searches the scene's players.
			if (this is Player)
			{
				foreach (Enemy item in base.Scene.GetGameObjectsOfType<Enemy>())
				{
					candidates.Add(item);
				}
			}
			else
			{
				foreach (CalteRia.GameObject.IPlayer value in base.Scene.Players.Values)
				{
					Player player = (Player)value;
					candidates.Add(player);
				}
			}
			foreach (global::Paris.Game.Actor.Character candidate in candidates)
			{
				if (!searchBox.Contains(candidate.Position2D))
				{
					continue;
				}
				float square = Vector3.DistanceSquared(base.Position, candidate.Position);
				// A candidate must be active, collidable, alive and no higher than this character,
				// and it must be nearer than the best so far. Distance is squared 3D distance,
				// which ranks the same as real distance.
				if (candidate.Active && candidate.BodyComponent.Enabled && !candidate.IsDead && candidate.Position.Z <= base.Position.Z && square < nearestDistanceSquared)
				{
					// The candidate must also lie within 45 degrees (PI/4) of the facing
					// direction, so targets near the edges of the box but off-axis are rejected.
					if (Math.Abs(ParisMath.AngleBetween(Vector2.UnitX * base.HorizontalValue, candidate.Position2D - base.Position2D)) < MathF.PI / 4f)
					{
						nearestDistanceSquared = square;
						nearestTarget = candidate;
					}
				}
			}
			if (nearestTarget != null)
			{
				float timeToTarget = 0f;
				if (!OnGround)
				{
					// In the air, the time is t = sqrt(2h/a) for the current jump height and
					// vertical acceleration. For example, h=50 and a=400 give 0.5.
					timeToTarget = (float)Math.Sqrt(2f * CurrentJumpHeight / base.BodyComponent.Displacement.Acceleration.Z);
				}
				else
				{
					AnimatedObject2d attackAnimator = GetAttackAnimator(meleeAttackStats);
					// On the ground, the time runs until the current attack animation reaches its
					// start-of-recovery message. If that time isn't positive, the whole animation
					// duration is used.
					timeToTarget = attackAnimator.GetTimeUntilMessage(attackAnimator.CurrentAnimationID, ANIMATION_MESSAGE_STARTOFRECOVERY);
					if (timeToTarget <= 0f)
					{
						timeToTarget = attackAnimator.CurrentAnimationDuration;
					}
				}
				if (timeToTarget > 0f)
				{
					// The Y speed closes the gap in depth over that time and adds half the
					// target's own Y speed to lead it. For example, a gap of 100 over 0.5 gives
					// 200, and a target moving at 40 adds 20, for 220.
					_homingSpeedY[(int)dataType] = (nearestTarget.Position.Y - base.Position.Y) / timeToTarget;
					_homingSpeedY[(int)dataType] += nearestTarget.BodyComponent.Displacement.Speed.Y * 0.5f;
					_homingTimer[(int)dataType] = timeToTarget;
					_homingTarget[(int)dataType] = nearestTarget;
					return true;
				}
			}
		}
		return false;
	}

	protected virtual void StartAttack(AttackStats attack, HomingDataType dataType = HomingDataType.Normal, bool checkHoming = true)
	{
		if (attack is MeleeAttackStats meleeAttackStats && !meleeAttackStats.KeepCurrentSpeedDuringAntic)
		{
			// Component-wise multiplication by UnitZ zeroes the X and Y caps and keeps Z. Ground
			// movement therefore stops during the antic, but a jump continues.
			base.BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
		}
		if (attack != null)
		{
			GetAttackAnimations(attack, out var attackAnim, out var attackAnimLoop, out var attackAnimRecovery);
			// The start animation is preferred. An attack with only a loop animation starts
			// straight in its loop.
			if (!string.IsNullOrEmpty(attackAnim))
			{
				PlayAttackAnimation(attack, attackAnim);
			}
			else if (!string.IsNullOrEmpty(attackAnimLoop))
			{
				PlayAttackAnimation(attack, attackAnimLoop);
			}
			// Only the instance with damage authority builds the damage info that the attack boxes
			// later read for depth and damage.
			if (base.HasDamageAuthority)
			{
				_currentAttackDamageInfo = attack.GenerateDamageInfo(this);
			}
		}
		if (base.HasAuthority)
		{
			if (checkHoming && SetupHomingTarget(attack, dataType))
			{
				// A found target both marks the slot's homing data for replication and applies the
				// Y speed right away.
				_replicateHomingData[(int)dataType] = true;
				ApplyHomingSpeedY(dataType);
			}
			_pushback.ResetMirroredPushback();
		}
		// Every start enters the antic state and turns armor on, whether or not an animation or
		// homing was set up.
		_currentAttackState = AttackStates.Antic;
		_isArmorActive = true;
	}

	protected virtual void StartBodyAttack(AttackStats attack)
	{
		_currentBodyAttack = attack;
		if (attack != null && base.HasDamageAuthority)
		{
			_currentBodyAttackDamageInfo = attack.GenerateDamageInfo(this);
			// Body-attack damage always carries the fixed ID int.MinValue, so its hits are keyed
			// apart from the IDs of other damage info.
			_currentBodyAttackDamageInfo.AttackID = int.MinValue;
		}
	}

	protected virtual void StopBodyAttack()
	{
		// Only the attack reference is cleared. The body damage info stays in place and keeps
		// serving Get3DAttackBoxDepth.
		_currentBodyAttack = null;
	}

	private void ApplyHomingSpeedY(HomingDataType dataType)
	{
		base.BodyComponent.Displacement.Speed = base.BodyComponent.Displacement.Speed.WithY(_homingSpeedY[(int)dataType]);
		// MaxSpeed.Y is set to the same value, so the speed cap doesn't clip the homing speed.
		base.BodyComponent.Displacement.MaxSpeed = base.BodyComponent.Displacement.MaxSpeed.WithY(_homingSpeedY[(int)dataType]);
	}

	public virtual void GetAttackAnimations(AttackStats attack, out string attackAnim, out string attackAnimLoop, out string attackAnimRecovery)
	{
		attackAnim = attack.Anim;
		attackAnimLoop = attack.AnimLoop;
		attackAnimRecovery = attack.AnimRecovery;
	}

	/// <summary>
	/// Returns true once the attack is over or there is no current attack. The usual flow is start
	/// animation, loop animation (via OnAttackAnticEnd), the loop timer running out, recovery
	/// animation (via OnAttackRecoveryStart), and then the end when recovery finishes.
	/// </summary>
	protected bool UpdateAttack(float deltaTime, HomingDataType dataType = HomingDataType.Normal)
	{
		MeleeAttackStats currentAttack = CurrentAttack;
		if (currentAttack == null)
		{
			return true;
		}
		AnimatedObject2d attackAnimator = GetAttackAnimator(CurrentAttack);
		GetAttackAnimations(currentAttack, out var attackAnim, out var attackAnimLoop, out var attackAnimRecovery);
		if (_homingTimer[(int)dataType].HasValue)
		{
			_homingTimer[(int)dataType] -= deltaTime;
			// When the homing time runs out, Y speed and its cap drop to zero and replication of
			// the slot stops, so the character no longer drifts toward the target.
			if (_homingTimer[(int)dataType] <= 0f)
			{
				base.BodyComponent.Displacement.Speed = base.BodyComponent.Displacement.Speed.WithY(0f);
				base.BodyComponent.Displacement.MaxSpeed = base.BodyComponent.Displacement.MaxSpeed.WithY(0f);
				_homingTimer[(int)dataType] = null;
				_replicateHomingData[(int)dataType] = false;
			}
		}
		if (attackAnimator.Finished)
		{
			if (string.Equals(attackAnimator.CurrentAnimationName, attackAnim, StringComparison.OrdinalIgnoreCase))
			{
				// With no loop animation, the attack ends as soon as its start animation finishes.
				if (!string.IsNullOrEmpty(attackAnimLoop))
				{
					// The state guard keeps OnAttackAnticEnd, and its pushback, from running again
					// when the loop is replayed.
					if (_currentAttackState != AttackStates.Delivery)
					{
						OnAttackAnticEnd();
					}
					PlayAttackAnimation(currentAttack, attackAnimLoop);
				}
				else
				{
					return true;
				}
			}
			else if (string.Equals(attackAnimator.CurrentAnimationName, attackAnimRecovery, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		// The loop counts down only while a loop timer is set and the character isn't frozen. With
		// no timer set, the loop keeps playing.
		if (string.Equals(attackAnimator.CurrentAnimationName, attackAnimLoop, StringComparison.OrdinalIgnoreCase) && _attackLoopTimer.HasValue && !IsFrozen)
		{
			_attackLoopTimer -= deltaTime;
			if (_attackLoopTimer <= 0f)
			{
				// If there is no recovery animation, the attack ends as soon as the loop timer
				// expires.
				if (!string.IsNullOrEmpty(attackAnimRecovery))
				{
					if (_currentAttackState != AttackStates.Recovery)
					{
						OnAttackRecoveryStart();
					}
					PlayAttackAnimation(currentAttack, attackAnimRecovery);
				}
				else
				{
					return true;
				}
			}
		}
		return false;
	}

	protected virtual void OnAttackAnticEnd()
	{
		_currentAttackState = AttackStates.Delivery;
		// The attack's displacement is applied as a forward pushback along the facing direction,
		// and only on the ground.
		if (IsOnGround && CurrentAttack != null && !CurrentAttack.Displacement.IsEmpty)
		{
			InitializePushback(CurrentAttack.Displacement, Vector3.UnitX * (float)base.HorizontalValue);
			ApplyPushback(null);
		}
	}

	protected virtual void OnAttackRecoveryStart()
	{
		_currentAttackState = AttackStates.Recovery;
	}

	protected virtual void StopAttack(bool isContinuingAttack = false)
	{
		// A continuing attack keeps CurrentAttack but still loses its damage info, timers and
		// homing.
		if (!isContinuingAttack)
		{
			CurrentAttack = null;
		}
		// The damage info is reset before it is dropped, so any state it holds doesn't carry over
		// to the next use.
		_currentAttackDamageInfo?.Reset();
		_currentAttackDamageInfo = null;
		_currentAttackState = AttackStates.None;
		_attackLoopTimer = null;
		// Clears homing slots 0 and 1, the slots that HomingDataType indexes.
		for (int i = 0; i < 2; i++)
		{
			_homingTimer[i] = null;
			_homingTarget[i] = null;
			_homingSpeedY[i] = 0f;
			_replicateHomingData[i] = false;
		}
		_isArmorActive = true;
	}

	protected override bool ShouldIgnoreAttack(DamageInfo dmg)
	{
		if (base.ShouldIgnoreAttack(dmg))
		{
			return true;
		}
		// Undeflected projectiles don't hit their own owner or anything on their ignore list. Once
		// deflected, they can.
		if (dmg.Owner is Projectile projectile && !projectile.WasDeflected && (projectile.Owner == this || (projectile.ObjectsToIgnore != null && Array.Exists(projectile.ObjectsToIgnore, (GameObject2d x) => x == this))))
		{
			return true;
		}
		// Special rule for multi-hit damage that is marked boss-only.
		if (dmg is DamageInfoEx damageInfoEx && (dmg.MultiHitCount > 0 || dmg.MultiHitInfinite) && damageInfoEx.MultiHitBossOnly)
		{
			if (this is Boss)
			{
				// On a boss, a finite multi-hit knockdown attack is stripped of its knockdown. It
				// is restored only when this attack ID's recorded hit is a MultiHitEvent with
				// quantity at most 1.
				if (!dmg.MultiHitInfinite && damageInfoEx.Attack.IsKnockdown)
				{
					damageInfoEx.IsKnockdown = false;
					if (_hitsProcessed.TryGetValue(dmg.AttackID, out var bossHitEvent) && bossHitEvent is MultiHitEvent { MultiHitQuantity: <= 1 })
					{
						damageInfoEx.IsKnockdown = true;
					}
				}
			}
			else if (_hitsProcessed.TryGetValue(dmg.AttackID, out var recordedHitEvent) && recordedHitEvent is MultiHitEvent)
			{
				// A non-boss ignores the attack once a multi-hit event for its ID has been
				// recorded.
				return true;
			}
		}
		return false;
	}

	public override bool ApplyAttackDirect(Vector3 origin, DamageInfo dmg, int vulnerabilityBoxIndex = -1)
	{
		if (ShouldIgnoreAttack(dmg))
		{
			return false;
		}
		// Direct hits on a shield box are simply rejected, with no blocking and no hit recorded.
		if (IsShieldBox(vulnerabilityBoxIndex))
		{
			return false;
		}
		DamageInfoEx damageInfoEx = dmg as DamageInfoEx;
		AttackResultEx attackResultEx = new AttackResultEx(this, damageInfoEx)
		{
			Normal = Vector3.UnitX * AttackResultEx.GetHitDirection(damageInfoEx?.Attack?.HitDirectionType ?? HitDirectionReaction.RelativeToPivot, damageInfoEx?.Owner, this, Math.Sign(base.Position.X - origin.X))
		};
		AddHitToProcessed(dmg);
		LastAttacker = dmg?.Owner;
		// Damage is truncated to int here, so 0.4 damage doesn't hurt unless the CustomHurt flag
		// is set. RegisterHit below tests the float value instead.
		bool dealsHurt = (int)damageInfoEx?.GetDamage(this) > 0 || (dmg.DamageProperties & DamageFlag.CustomHurt) != 0;
		// An invincible current attack makes the character immune to hurt.
		bool isVulnerable = CurrentAttack?.IsInvincible != true;
		if (dmg?.Owner is Projectile projectile && projectile.CurrentAttack != null)
		{
			// A projectile hurts its own owner only if its attack has CanHurtOwner.
			dealsHurt = dealsHurt && (projectile.CurrentAttack.CanHurtOwner || projectile.Owner != this);
		}
		if (dealsHurt && isVulnerable)
		{
			if (damageInfoEx != null && damageInfoEx.GetDamage(this) > 0f)
			{
				RegisterHit();
			}
			InternalHurt(damageInfoEx, attackResultEx);
			return true;
		}
		return false;
	}

	private bool WasHitInValidShieldBox(AnimatedGameObject animatedAttacker, int vulnerabilityBoxIndex)
	{
		string vulnerabilityBoxName = GetVulnerabilityBoxName(vulnerabilityBoxIndex);
		if (vulnerabilityBoxName == VULNERABILITY_BOX_NAME_SHIELD)
		{
			if (animatedAttacker is Projectile projectile)
			{
				float projectileSpeedX = projectile.BodyComponent.Displacement.Speed.X;
				if (projectileSpeedX != 0f)
				{
					// A moving projectile counts as blocked when it travels toward the shield. For
					// example, a leftward speed against a right-facing character blocks.
					return (projectileSpeedX < 0f) == IsFacingRight;
				}
			}
			if (animatedAttacker is global::Paris.Game.Actor.Character character && !character.IsOnGround)
			{
				float attackerSpeedX = character.BodyComponent.Displacement.Speed.X;
				if (attackerSpeedX != 0f)
				{
					return (attackerSpeedX < 0f) == IsFacingRight;
				}
			}
			// Otherwise the two must face each other. A hit with no animated attacker always
			// counts as a valid shield hit.
			return animatedAttacker == null || (IsFacing(animatedAttacker) && animatedAttacker.IsFacing(this));
		}
		if (vulnerabilityBoxName == VULNERABILITY_BOX_NAME_BODYSHIELD)
		{
			// A body shield blocks from any direction.
			return true;
		}
		return false;
	}

	public bool IsShieldBox(int vulnerabilityBoxIndex)
	{
		string vulnerabilityBoxName = GetVulnerabilityBoxName(vulnerabilityBoxIndex);
		if (vulnerabilityBoxName == VULNERABILITY_BOX_NAME_SHIELD || vulnerabilityBoxName == VULNERABILITY_BOX_NAME_BODYSHIELD)
		{
			return true;
		}
		return false;
	}

	public override void ProcessAttackBoxCollisionsDetected(GameObject2d victim, List<int> vulnerabilityBoxIndexes)
	{
		// For a networked throw by an opponent, an instance with reaction authority but no
		// authority discards all its hits. It does this by setting every index to -1, unless the
		// instigator is authoritative here.
		if (NetworkManagerBase.Singleton.IsConnected && IsThrownByOpponent && base.HasReactionAuthority && !base.HasAuthority && (SyncedReactionInstigator == null || !SyncedReactionInstigator.HasAuthority))
		{
			for (int i = 0; i < vulnerabilityBoxIndexes.Count; i++)
			{
				vulnerabilityBoxIndexes[i] = -1;
			}
		}
	}

	public override void ProcessVulnerabilityBoxCollisionsDetected(DamageInfo dmg, List<int> vulnerabilityBoxIndexes)
	{
		if (!(dmg is DamageInfoEx damageInfoEx))
		{
			return;
		}
		switch (ShieldSetup)
		{
		case ShieldSetupType.ShieldBlocker:
			// Unblockable damage leaves the indexes unchanged.
			if (!damageInfoEx.CanBeBlocked)
			{
				break;
			}
			int blockingShieldBoxIndex = -1;
			foreach (int vulnerabilityBoxIndex in vulnerabilityBoxIndexes)
			{
				if (WasHitInValidShieldBox(dmg.Owner as AnimatedGameObject, vulnerabilityBoxIndex))
				{
					blockingShieldBoxIndex = vulnerabilityBoxIndex;
					break;
				}
			}
			if (blockingShieldBoxIndex == -1)
			{
				break;
			}
			// Only the first valid shield box survives. For example, [2,5,7] with 5 as the shield
			// becomes [-1,5,-1], so the hit lands on the shield alone.
			for (int j = 0; j < vulnerabilityBoxIndexes.Count; j++)
			{
				if (vulnerabilityBoxIndexes[j] != blockingShieldBoxIndex)
				{
					vulnerabilityBoxIndexes[j] = -1;
				}
			}
			break;
		case ShieldSetupType.WeakSpots:
		{
			bool hitNonShieldBox = false;
			int shieldBoxIndex = -1;
			foreach (int hitBoxIndex in vulnerabilityBoxIndexes)
			{
				if (WasHitInValidShieldBox(dmg.Owner as AnimatedGameObject, hitBoxIndex))
				{
					shieldBoxIndex = hitBoxIndex;
				}
				else
				{
					hitNonShieldBox = true;
				}
			}
			// Weak spots win when a shield box and a non-shield box are both hit. For example,
			// [2,5] with 5 as the shield becomes [2,-1], and a shield-only hit is left as it is.
			// Only the last valid shield index found is removed.
			if (!hitNonShieldBox || shieldBoxIndex == -1)
			{
				break;
			}
			for (int i = 0; i < vulnerabilityBoxIndexes.Count; i++)
			{
				if (vulnerabilityBoxIndexes[i] == shieldBoxIndex)
				{
					vulnerabilityBoxIndexes[i] = -1;
				}
			}
			break;
		}
		}
	}

	public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
	{
		if (ShouldIgnoreAttack(dmg))
		{
			return AttackResult.Unaffected;
		}
		DamageInfoEx damageInfoEx = dmg as DamageInfoEx;
		Rectangle vulnerabilityBox = GetVulnerabilityBox(vulnerabilityBoxIndex);
		AttackResultEx attackResultEx = CreateDefaultAttackResult(attacker, attackBoxIndex, damageInfoEx, vulnerabilityBoxIndex);
		LastAttacker = attacker;
		// A valid shield hit blocks when the damage is blockable or the character can always
		// block. The hit is still recorded as processed.
		if (damageInfoEx.CanBeBlocked || CanAlwaysBlock)
		{
			if (WasHitInValidShieldBox(dmg.Owner as AnimatedGameObject, vulnerabilityBoxIndex))
			{
				AddHitToProcessed(dmg);
				BlockIncomingAttack(damageInfoEx, attackResultEx);
				return attackResultEx;
			}
		}
		if (IsShieldBox(vulnerabilityBoxIndex))
		{
			// An unblockable hit on a directional shield box has no effect at all. A body-shield
			// box blocks it anyway.
			if (!damageInfoEx.CanBeBlocked && GetVulnerabilityBoxName(vulnerabilityBoxIndex) == VULNERABILITY_BOX_NAME_SHIELD)
			{
				return AttackResult.Unaffected;
			}
			AddHitToProcessed(dmg);
			BlockIncomingAttack(damageInfoEx, attackResultEx);
			return attackResultEx;
		}
		AddHitToProcessed(dmg);
		// The NoImmediateDamage flag suppresses hurt unless CustomHurt is set.
		bool dealsHurt = ((int)damageInfoEx?.GetDamage(this) > 0 && (dmg.DamageProperties & DamageFlag.NoImmediateDamage) == 0) || (dmg.DamageProperties & DamageFlag.CustomHurt) != 0;
		bool isVulnerable = CurrentAttack?.IsInvincible != true;
		if (dealsHurt && isVulnerable)
		{
			if (damageInfoEx != null && damageInfoEx.GetDamage(this) > 0f)
			{
				RegisterHit();
			}
			InternalHurt(damageInfoEx, attackResultEx);
		}
		else if (damageInfoEx.DamageType == DamageType.Slip)
		{
			attackResultEx.Result = (int)AttackResultTypeEx.Slipped;
			InternalProcessAttackResult(attackResultEx, HP);
		}
		else if (damageInfoEx.DamageType == DamageType.PokeTrigger)
		{
			attackResultEx.Result = (int)AttackResultTypeEx.PokeTriggered;
			InternalProcessAttackResult(attackResultEx, HP);
		}
		return attackResultEx;
	}

	/// <summary>
	/// In 3D, the attacker's box is shifted by the depth difference. For example, self Y 120
	/// against attacker Y 100 moves it down by 20.
	/// </summary>
	public static Rectangle GetAdjustedIncomingAttackBox(bool is3D, float selfY, float attackerY, Rectangle attackBox)
	{
		if (is3D)
		{
			float depthOffset = selfY - attackerY;
			attackBox.Offset(0, (int)depthOffset);
		}
		return attackBox;
	}

	protected AttackResultEx CreateDefaultAttackResult(GameObject2d attacker, int attackBoxIndex, DamageInfoEx damageInfoEx, int vulnerabilityBoxIndex)
	{
		Rectangle incomingAttackBox = Rectangle.Empty;
		if (attacker != null)
		{
			// With no scene, the scene counts as 3D.
			incomingAttackBox = GetAdjustedIncomingAttackBox(base.Scene?.Is3D ?? true, base.Position.Y, attacker.Position.Y, attacker.GetAttackBox(attackBoxIndex));
		}
		Rectangle vulnerabilityBox = GetVulnerabilityBox(vulnerabilityBoxIndex);
		HitDirectionReaction adjustedHitDirectionReaction = GetAdjustedHitDirectionReaction(damageInfoEx);
		// Overlap is the intersection of the struck vulnerability box with the adjusted attack
		// box. The normal sign comes from the X difference, and is 0 without an attacker.
		return new AttackResultEx(this, damageInfoEx)
		{
			Overlap = Rectangle.Intersect(vulnerabilityBox, incomingAttackBox),
			Normal = Vector3.UnitX * AttackResultEx.GetHitDirection(adjustedHitDirectionReaction, damageInfoEx?.Owner, this, (attacker != null) ? Math.Sign(base.Position.X - attacker.Position.X) : 0)
		};
	}

	public static HitDirectionReaction GetAdjustedHitDirectionReaction(DamageInfoEx damageInfoEx)
	{
		// Falls back to RelativeToPivot when there is no damage info, no attack or no direction
		// type.
		return damageInfoEx?.Attack?.HitDirectionType ?? HitDirectionReaction.RelativeToPivot;
	}
}
