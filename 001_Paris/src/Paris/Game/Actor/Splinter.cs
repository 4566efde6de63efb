/*
 * Splinter's player class. Its main change is the super flying kick, which fires a timed series of
 * projectile clones and shares the freeze on a hit. StateSuperFlyingKick plays a startup animation
 * and then the kick animation. During delivery, SpawnSuperFlyingKickClone runs on the authority
 * every SuperFlyingKickCloneDelay seconds, and each clone is kept in a list by
 * ShootProjectileAttack. When a projectile reports a hit that did damage, ProcessMessage freezes
 * every tracked clone and Splinter together. While a mutation is applied, projectile firing and
 * aiming fall back to the base Player behavior.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using static CalteRia.GameObjectAttributes;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using BlendState = Microsoft.Xna.Framework.Graphics.BlendState;
using Vector4 = Microsoft.Xna.Framework.Vector4;

namespace Paris.Game.Actor;

#nullable enable

public class Splinter : Player
{
    protected const string CATEGORY_CLASS_SPLINTER = "Class - Splinter";

    #region Properties

    /// <summary>
    /// Pool key for the zip effect that each clone spawns; Init creates the pool outside editor
    /// mode.
    /// </summary>
    readonly string SplinterFXPath = @"FX\SplinterFX";

    [GameObjectAttributes(PropertyScope.Instance)]
    [DescriptionAttribute("")]
    [CategoryAttribute(CATEGORY_CLASS_SPLINTER)]
    public int SuperFlyingKickCloneCount { get; set; } = 3;

    [GameObjectAttributes(PropertyScope.Instance)]
    [DescriptionAttribute("")]
    [CategoryAttribute(CATEGORY_CLASS_SPLINTER)]
    public float SuperFlyingKickCloneDelay { get; set; } = 0.12f;


    #endregion Properties

    /// <summary>
    /// Super flying kick projectiles fired since the last Reset or Uninit; ProcessMessage freezes
    /// each of them on a damaging hit.
    /// </summary>
    private List<SplinterSuperFlyingKick> _superFlyingKickProjectiles = new List<SplinterSuperFlyingKick>();

    /// <summary>
    /// Clones fired in the current delivery; it is set to zero when delivery starts.
    /// </summary>
    private int _superFlyingKickCloneCurrentCount;

    public override void Init()
    {
        base.Init();

        if (!ContextManager.Singleton.EditorMode)
        {
            GameObjectPoolManager.Singleton.AddPool(SplinterFXPath, 3, true);
        }
    }

    public override void Uninit()
    {
        base.Uninit();

        _superFlyingKickProjectiles.Clear();
    }

    public override void Reset()
    {
        base.Reset();

        _superFlyingKickProjectiles.Clear();
    }

    protected override Projectile? ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
    {
        if (IsMutationApplied)
        {
            return base.ShootProjectileAttack(attack);
        }

        // Without a mutation, every projectile Splinter fires is expected to be a
        // SplinterSuperFlyingKick; the assert reports any other type. A null result is still
        // returned, but it is not tracked.
        var superFlyingKickProjectile = (SplinterSuperFlyingKick?) base.ShootProjectileAttack(attack);
        Assert.Throw(superFlyingKickProjectile != null, "Invalid Splinter projectile.");

        if (superFlyingKickProjectile != null)
        {
            _superFlyingKickProjectiles.Add(superFlyingKickProjectile);
        }

        return superFlyingKickProjectile;
    }

    public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
    {
        if (IsMutationApplied)
        {
            return base.GetProjectileSpawnDirection(attack);
        }
        else
        {
            // Without a mutation, shots go straight along X on Splinter's facing side, with no
            // vertical part.
            var spawnDirection = Vector3.UnitX.InvertFacing(IsFacingRight);
            return spawnDirection;
        }
    }

    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();

        // Lets ProcessMessage receive the ProjectileHit messages that projectiles send to their
        // owner.
        LinkMessage((int)GameMessageType.ProjectileHit);
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        if (messageType == (int)GameMessageType.ProjectileHit)
        {
            var hitParam = (ProjectileHitMessageInfo) param;
            if (hitParam == null)
            {
                return;
            }

            AttackResult attackResult = hitParam.Result;
            var projectile = hitParam.Projectile;

            // Only hits that did damage freeze; the duration comes from the reporting projectile's
            // own attack.
            if (attackResult != null && projectile != null && attackResult.DidDamage)
            {
                foreach (var trackedSuperFlyingKickProjectile in _superFlyingKickProjectiles)
                {
                    trackedSuperFlyingKickProjectile.StartFreeze(projectile.CurrentAttack.FreezeDuration);
                }
                // Splinter freezes for the same time as its clones, so the whole kick pauses
                // together.
                this.StartFreeze(projectile.CurrentAttack.FreezeDuration);
            }
        }
    }

    private void SpawnSuperFlyingKickClone()
    {
        // Clones are spawned only on the authority.
        if (!HasAuthority)
        {
            return;
        }

        if (CurrentAttack?.ProjectileAttack != null)
        {
            // Goes through the override, so the clone is added to the tracked list.
            ShootProjectileAttack(CurrentAttack.ProjectileAttack);
            // The effect sits 0.01 above Splinter in Y. Its Z is 16 shifted by a random multiple
            // of 4, so stacked effects vary in depth.
            var vfx = (FX?) GameObjectPoolManager.Singleton.SpawnObject(SplinterFXPath, (Position + 0.01f * Vector3.UnitY).WithZ(16 + ParisMath.GetRandom(-2, 2) * 4));
            vfx!.PlayAnimation("SpecialFlyingKickvfxZip", false);
            vfx.HorizontalFlipped = HorizontalFlipped;
            vfx.Animator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
        }
    }

    protected override void StateSuperFlyingKick(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Coming out of RoundOff flips the facing first; any horizontal input just below
                // then overrides it.
                if (_fsm.PreviousState == (byte) PlayerStates.RoundOff)
                {
                    //Flip mesh
                    HorizontalFlipped = !HorizontalFlipped;
                }

                {
                    Vector2 direction = GetDirection();
                    if (direction.X != 0.0f)
                    {
                        HorizontalFlipped = direction.X < 0.0f;
                    }
                }

                SetupCheckHeavyAttack();
                CurrentPlayerAttack = _superFlyingKickAttack;
                // Splinter starts the kick from rest.
                BodyComponent.Displacement.ResetSpeed();
                StartSpecialActivation();
                _specialActivationCanHoldFrame = true;
                PlayAnimation("SpecialFlyingKickStartup");
                _vfxLayerAnimator.CurrentAnimationName = "SpecialFlyingKickFxStartup";
                break;
            case FSM.StateStep.Tick:
                TimeInAir += deltaTime;
                StartSprintCheck();
                bool hasMovementInput = GetDirection() != Vector2.Zero;
                UpdateSprintCheck(deltaTime, hasMovementInput);
                bool hasFinishedAnim = false;
                if (_currentAttackState != AttackStates.None)
                {
                    UpdateAttack(deltaTime);

                    // The kick counts as finished only when the end animation, not the startup,
                    // completes.
                    hasFinishedAnim = Animator.Finished && Animator.CurrentAnimationName == "SpecialFlyingKickEnd";

                    if (HasAuthority)
                    {
                        var hasHit = _currentAttackDamageInfo?.HasHit ?? false;
                        // A heavy attack can cancel the kick; a kick that already hit makes that
                        // heavy attack fully charged.
                        if (CheckHeavyAttack(deltaTime, false, false))
                        {
                            _forceHeavyAttackFullyCharged = hasHit;
                            return;
                        }

                        if (CheckSpecialAttack(false))
                        {
                            return;
                        }

                        // A buffered normal attack is allowed only for a cancelable attack in
                        // Delivery or Recovery that has hit, while Splinter is not frozen, on the
                        // ground and asking to attack.
                        bool canPerformAttackCheck = CurrentPlayerAttack.IsCancelable;
                        bool hasHitAndCanPerformAttack = HasAuthority && hasHit && !IsFrozen && IsOnGround;
                        bool shouldDoExtendedAttackCheck = (_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery) && hasHitAndCanPerformAttack && ShouldAttack();
                        if (canPerformAttackCheck && shouldDoExtendedAttackCheck)
                        {
                            // Stationary and moving attack has buffering move transition enabled
                            Vector2 curDirection = GetDirection();
                            bool hasMovementDirection = curDirection.X != 0;
                            if (TryStartAttack(hasMovementDirection ? _movingAttack : _stationaryAttack))
                            {
                                CheckChangeDirection();
                                if (hasMovementDirection)
                                {
                                    _fsm.ChangeState((byte) PlayerStates.MovingAttack);
                                }
                                else
                                {
                                    _fsm.ChangeState((byte) PlayerStates.StationaryAttack);
                                }
                            }
                            // Returns even when TryStartAttack fails, so the rest of this tick is
                            // skipped.
                            return;
                        }
                    }
                }

                if (Animator.Finished)
                {
                    // The startup animation has ended: the real attack starts with super homing,
                    // and the end animation begins.
                    if (Animator.CurrentAnimationName == "SpecialFlyingKickStartup")
                    {
                        // Start Attack
                        StartAttack(CurrentAttack, HomingDataType.Super, false);
                        PlayAnimation("SpecialFlyingKickEnd");
                        _vfxLayerAnimator.CurrentAnimationName = "SpecialFlyingKickFxEnd";
                        // This 0.1 s freeze also holds back the Antic-to-Delivery switch below
                        // until it ends.
                        StartFreeze(0.1f);

                        //trail
                        if (!_radicalModeTrailActive)
                        {
                            var characterInfo = CharacterInfo;
                            if (characterInfo != null)
                            {
                                _trail.Start(new[]
                                {
                                    characterInfo.SpecialTrailColor,
                                    characterInfo.SpecialTrailColor * 0.6f
                                });
                            }
                        }
                    }
                    else if (Animator.CurrentAnimationName == "SpecialFlyingKickEnd")
                    {
                        // After the end animation, only gravity acts, on Z; horizontal
                        // acceleration and speed limit become zero.
                        BodyComponent.Displacement.Acceleration = new Vector3(0.0f, 0.0f, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);
                    }
                }

                if (Animator.CurrentAnimationName == "SpecialFlyingKickEnd")
                {
                    if (_currentAttackState == AttackStates.Antic && !IsFrozen)
                    {
                        _currentAttackState = AttackStates.Delivery;
                        _superFlyingKickCloneCurrentCount = 0;
                        // A zero timer makes the first clone spawn in this same tick through the
                        // block below.
                        _localTimer = 0.0f;
                    }
                }

                // With a count of 3 and a delay of 0.12, clones appear at about 0, 0.12 and 0.24 s
                // of unfrozen delivery time.
                if (_currentAttackState == AttackStates.Delivery && !IsFrozen && _superFlyingKickCloneCurrentCount < SuperFlyingKickCloneCount)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f)
                    {
                        SpawnSuperFlyingKickClone();
                        _localTimer = SuperFlyingKickCloneDelay;
                        ++_superFlyingKickCloneCurrentCount;
                    }
                }

                if (hasFinishedAnim)
                {
                    // A finished kick in the air stays in this state until Splinter lands.
                    if (IsOnGround)
                    {
                        if (DoSprintCheck(hasMovementInput))
                        {
                            _fsm.ChangeState((byte) PlayerStates.Sprint);
                        }
                        else
                        {
                            SelectMovementState(true);
                        }
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                // Passes whether the next state is an attack, so the attack can be handed on.
                StopAttack(IsNextStateAnAttackState);
                _vfxLayerAnimator.Stop();
                _trail.Stop();
                break;
        }
    }

    #region Networking

    #endregion Networking
}
