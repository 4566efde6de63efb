/*
 * Gives one player character a super flying kick that can lift a suitable grounded enemy in a
 * multi-hit climb and end with a finisher kick. The first qualifying hit reaches
 * OnSuperFlyingKickImpact either from OnAttackOutcome or, on a replica, from a network message.
 * That method stores the victim, pins it beside the player and sets both climbing. The state's
 * Tick then deals timed small hits until the climb height is reached and starts the finisher
 * animation. The finisher's KickImpact animation message deals the last hit and releases the
 * victim. Per-kick fields are reset in the Constructor step, and the Destructor step releases any
 * victim still held.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Paris.System.FSM;
using Paris.System.Input;
using Paris;
using Paris.Game.Combat;
using Paris.Game.Data;
using CalteRia.Graphics.Animations;
using static System.Runtime.CompilerServices.RuntimeHelpers;
using System.ComponentModel;
using Paris.System;
using Paris.System.Utilities;
using static Paris.Game.Actor.Enemy;
using System.Xml.Linq;
using static Paris.Game.Data.GameSettings;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Paris.Game.Actor;

public class Michelangelo : Player
{
    /// <summary>
    /// Holds the single enemy being carried and the time left before its next climbing hit.
    /// </summary>
    internal class SuperFlyingKickVictimInfo
    {
        public Enemy Victim;
        public float HitTimer;
    };

    /// <summary>
    /// Climb speeds are applied to Z as vertical speed and to X as horizontal speed multiplied by
    /// HorizontalValue. They take effect from the first impact until the finisher.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("")]
    public float SuperFlyingKickClimbVerticalSpeed { get; set; } = 50;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("")]
    public float SuperFlyingKickClimbHorizontalSpeed { get; set; } = 100;

    /// <summary>
    /// This is compared with Position.Z minus the Z recorded on entering the state. With the
    /// defaults, a climb at 50 units per second covers 40 units in about 0.8 s of movement, so with
    /// the 0.1 s delay roughly eight small hits land before the finisher.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("Maximum height to reach at which we do the finisher.")]
    public float SuperFlyingKickClimbHeight { get; set; } = 40;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("Time between hits while climbing.")]
    public float SuperFlyingKickHitDelay { get; set; } = 0.1f;

    /// <summary>
    /// X is multiplied by HorizontalValue to follow the facing, and Y is added to the Z coordinate
    /// of the enemy's position.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("Offset (XZ) from player's position, at which to place the enemy hit.")]
    public Vector2 SuperFlyingKickEnemyOffset { get; set; } = new Vector2(32, 32);

    /// <summary>
    /// The finisher freeze, shake and rumble are used by the KickImpact handler, while the
    /// small-hit shake values are used by each timed climbing hit in Tick.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("")]
    public float SuperFlyingKickFinisherFreezeDuration { get; set; } = 0.2f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("")]
    public Vector2 SuperFlyingKickFinisherShakeIntensity { get; set; } = new Vector2(4, 4);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("")]
    public float SuperFlyingKickFinisherShakeDuration { get; set; } = 0.4f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("")]
    public Vector2 SuperFlyingKickSmallHitShakeIntensity { get; set; } = new Vector2(2, 2);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MIKE)]
    [Description("")]
    public float SuperFlyingKickSmallHitShakeDuration { get; set; } = 0.2f;

    private const string CATEGORY_CLASS_MIKE = "Class - Michelangelo";
    /// <summary>
    /// This is set only between a qualifying impact and the finisher's KickImpact or the end of the
    /// state, and while it is set OnAttackOutcome takes no second impact.
    /// </summary>
    private SuperFlyingKickVictimInfo _superFlyingKickVictim;
    /// <summary>
    /// Once set, this stays true for the rest of the state. It changes how Tick ends the attack and
    /// whether the landing plays the roll VFX.
    /// </summary>
    private bool _superFlyingKickHasHit;
    private float _superFlyingKickStartingZ;
    /// <summary>
    /// This counts the impact, every small hit and the finisher. Hits past MaxHitsToGainNinjaPoints
    /// are still dealt but pass false to FakeHit.
    /// </summary>
    private int _superFlyingKickHitCount;

    public override void Init()
    {
        base.Init();
    }

    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();
        // Registers for the impact message so replicas can replay impacts detected on the
        // authoritative side.
        LinkMessage((int)GameNetworkMessageType.SuperFlyingKickHit);
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);
        // The message is handled only when RemoteRole is Authority, so the replica replays the
        // same impact with the same enemy and result, and a null enemy is ignored.
        if (messageType == (int)GameNetworkMessageType.SuperFlyingKickHit && RemoteRole == NetworkRole.Authority)
        {
            var sfkInfo = (SuperFlyingKickHitExtraInfo)param;
            var enemy = (Enemy)sfkInfo.GameObject;
            Assert.Throw(sfkInfo.Result is AttackResultEx, "bad AttackResult");
            if (enemy != null)
            {
                OnSuperFlyingKickImpact(enemy, sfkInfo.Result as AttackResultEx);
            }
        }
    }

    public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
    {
        base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

        if (attackResult != null && attackResult.Victim != null)
        {
            // Armored results count as well as damaging ones, but the enemy must not be currently
            // armored. It must also be able to be knocked down and grabbed, be on the ground, not
            // be KO'd, and no victim may already be held.
            if (attackResult.DidDamage || attackResult.Result == (int)AttackResultTypeEx.Armored)
            {
                var enemy = attackResult.Victim as Enemy;
                if (enemy != null && _fsm.IsInState((byte)PlayerStates.SuperFlyingKick) && _superFlyingKickVictim == null &&
                    enemy.CanKnockdown && enemy.CanBeGrabbed && enemy.IsOnGround && !enemy.IsInStateKO &&
                    !enemy.IsCurrentlyArmored)
                {
                    Assert.Throw(attackResult is AttackResultEx, "bad AttackResult");
                    OnSuperFlyingKickImpact(enemy, attackResult as AttackResultEx);
                }
            }
        }
    }

    private void OnSuperFlyingKickImpact(Enemy enemy, AttackResultEx attackResult)
    {
        _superFlyingKickVictim = new SuperFlyingKickVictimInfo()
        {
            Victim = enemy,
            HitTimer = SuperFlyingKickHitDelay
        };

        // The enemy's knockdown is paused and it cannot be hurt while carried. Both are restored
        // by the finisher or when the state is left.
        enemy.PauseKnockdownHit(this, attackResult);
        enemy.CanBeHurt = false;
        enemy.Position = Position + new Vector3(SuperFlyingKickEnemyOffset.X * HorizontalValue, 0.1f, SuperFlyingKickEnemyOffset.Y);

        // Setting MaxSpeed equal to Speed with zero acceleration keeps the climb at a constant
        // velocity, which with the defaults and a HorizontalValue of 1 is (100, 0, 50).
        BodyComponent.Displacement.Speed = new Vector3(SuperFlyingKickClimbHorizontalSpeed * HorizontalValue, 0, SuperFlyingKickClimbVerticalSpeed);
        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed;
        BodyComponent.Displacement.Acceleration = Vector3.Zero;

        // The enemy gets a quarter of the player's climb velocity, for example (25, 0, 12.5) with
        // the defaults, and is snapped back to the offset at every timed hit.
        enemy.BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed * 0.25f;
        enemy.BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed * 0.25f;
        enemy.BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration;

        _superFlyingKickHasHit = true;
        _superFlyingKickHitCount++;

        // Only a connected authority broadcasts, so a replica that processes the message does not
        // send it again.
        if (NetworkManagerBase.Singleton.IsConnected && (Role == NetworkRole.Authority))
        {
            SendMessage(this, (int)GameNetworkMessageType.SuperFlyingKickHit,
                new SuperFlyingKickHitExtraInfo(enemy, attackResult), true, true);
        }
    }

    public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
    {
        base.AnimationMessageReceived(animator, messageName);
        // A KickImpact animation event that arrives while a victim is held is taken as the
        // finisher's hit.
        if (messageName == "KickImpact")
        {
            if (_superFlyingKickVictim != null)
            {
                // The player stops for the finisher, and the victim is snapped back to the offset
                // before both freeze.
                BodyComponent.Displacement.ResetSpeed();
                var victim = _superFlyingKickVictim.Victim;
                victim.Position = Position + new Vector3(SuperFlyingKickEnemyOffset.X * HorizontalValue, 0, SuperFlyingKickEnemyOffset.Y);

                StartFreeze(SuperFlyingKickFinisherFreezeDuration);
                victim.StartFreeze(SuperFlyingKickFinisherFreezeDuration);

                _superFlyingKickHitCount++;
                // FakeHit receives true only while the combo count is within
                // MaxHitsToGainNinjaPoints.
                victim.FakeHit(this, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints);
                Scene.ApplyGeneralCameraShake(SuperFlyingKickFinisherShakeIntensity, SuperFlyingKickFinisherShakeDuration, RumbleLevel.Mid, ControllerType, ControllerHandle);

                // The hit FX is placed at a random point of the overlap between the attack and
                // vulnerability boxes. When they do not overlap, the empty box is moved to the
                // midpoint of the two X and Z positions.
                var intersectionBox = Rectangle.Intersect(GetAttackBox(0), victim.GetVulnerabilityBox());
                if (intersectionBox == Rectangle.Empty)
                {
                    intersectionBox.Location =
                        new Point((int)((victim.Position.X + Position.X) * 0.5f),
                            (int)((victim.Position.Z + Position.Z) * 0.5f));
                }
                else
                {
                    // Invert box: Y from bottom.
                    intersectionBox.Y = (int)victim.Position.Y - intersectionBox.Y - intersectionBox.Height;
                }

                var pos2d = ParisMath.GetRandom(intersectionBox);
                var pos = new Vector3(pos2d.X, victim.Position.Y + 0.1f, pos2d.Y - 0.1f);
                var fxHit = GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitHeavyVFXPath), pos,
                    false, false, true);

                // Releasing and clearing the victim here leaves the Destructor nothing to restore.
                victim.ResetKnockdownHit();
                victim.CanBeHurt = true;
                _superFlyingKickVictim = null;
            }
        }
    }

    protected override void StateSuperFlyingKick( FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                if (_fsm.PreviousState == (byte)PlayerStates.RoundOff)
                {
                    HorizontalFlipped = !HorizontalFlipped;
                }

                var wantedDirection = GetDirection();
                if (wantedDirection.X != 0)
                {
                    HorizontalFlipped = (wantedDirection.X) < 0;
                }

                SetupCheckHeavyAttack();
                CurrentPlayerAttack = _superFlyingKickAttack;
                BodyComponent.Displacement.ResetSpeed();
                _specialActivationCanHoldFrame = true;
                PlayAnimation("SpecialflyingkickStartup", false, 1.0f);
                StartSpecialActivation();

                // We check for radical mode, since in this case we don't want to update trail color and texture.
                if (!_radicalModeTrailActive)
                {
                    var cInfo = CharacterInfo;
                    if (cInfo != null)
                    {
                        _trail.Start(new[] { cInfo.SpecialTrailColor, cInfo.SpecialTrailColor * 0.6f }, true);
                    }
                }

                // Per-kick state is reset on every entry, and the starting Z becomes the baseline
                // for the climb height.
                _superFlyingKickVictim = null;
                _superFlyingKickHasHit = false;
                _superFlyingKickStartingZ = Position.Z;
                _superFlyingKickHitCount = 0;

                SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);
                break;
            case FSM.StateStep.Tick:
                {
                    TimeInAir += deltaTime;
                    StartSprintCheck();
                    var desiredMovementState = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, desiredMovementState);

                    var attackFinished = false;

                    var oldState = _currentAttackState;

                    if (_currentAttackState != AttackStates.None)
                    {
                        // After a hit, Recovery is reached only when the finisher animation ends,
                        // so the attack counts as finished at that point without calling
                        // UpdateAttack.
                        if (_currentAttackState == AttackStates.Recovery && _superFlyingKickHasHit)
                        {
                            attackFinished = true;
                        }
                        else
                        {
                            attackFinished = UpdateAttack(deltaTime);
                        }

                        // Force attack to finish even when hit during recovery phase because hitting an enemy does an actual blocking stun, but we want him not to
                        // remain stuck in SKick state, in that particular case we have to force end the attack.
                        if (attackFinished && _currentAttackState != AttackStates.Recovery && _superFlyingKickHasHit)
                        {
                            // Moving back to Delivery keeps the climb running until the finisher
                            // end sets Recovery.
                            _currentAttackState = AttackStates.Delivery;
                            attackFinished = false;
                        }
                        if (HasAuthority)
                        {
                            var hasHit = _currentAttackDamageInfo?.HasHit ?? false;
                            if (CheckHeavyAttack(deltaTime))
                            {
                                _forceHeavyAttackFullyCharged = hasHit;
                                return;
                            }

                            if (CheckSpecialAttack())
                            {
                                return;
                            }

                            var canAttack = CurrentPlayerAttack.IsCancelable;
                            // The IsOnGround requirement means a kick that is climbing with a
                            // victim cannot chain into a normal attack, though heavy and special
                            // attacks above can still take over.
                            var chainTransition = HasAuthority && hasHit && !IsFrozen && IsOnGround &&
                                                  (_currentAttackState == AttackStates.Delivery ||
                                                   _currentAttackState == AttackStates.Recovery) && ShouldAttack();

                            if (canAttack && chainTransition)
                            {
                                var dir = GetDirection();
                                bool moving = dir.X != 0;
                                if (TryStartAttack(moving ? _stationaryAttack : _movingAttack))
                                {
                                    CheckChangeDirection();
                                    _fsm.ChangeState((byte)(moving
                                        ? (byte)PlayerStates.StationaryAttack
                                        : (byte)PlayerStates.MovingAttack));
                                }

                                return;
                            }
                        }
                    }

                    if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickStartup")
                    {
                        // The dash starts here exactly as in the base kick, while a later impact
                        // replaces these speeds with the constant climb.
                        var forwardVector = StartAttackAndAimAtHomingTarget(HomingDataType.Super,
                            SuperFlyingKickImpulse.Speed, false);
                        BodyComponent.Displacement.Speed = forwardVector * SuperFlyingKickImpulse.Speed;
                        BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration =
                            Vector3.One * SuperFlyingKickImpulse.Deceleration;
                    }

                    // A timer that reaches zero triggers exactly one timed hit. The finisher
                    // branch does not rearm the timer, so no further timed hits follow it.
                    if (_superFlyingKickVictim != null && _superFlyingKickVictim.HitTimer > 0)
                    {
                        _superFlyingKickVictim.HitTimer -= deltaTime;
                        if (_superFlyingKickVictim.HitTimer <= 0)
                        {
                            var enemy = _superFlyingKickVictim.Victim;
                            enemy.Position = Position + new Vector3(SuperFlyingKickEnemyOffset.X * HorizontalValue, 0, SuperFlyingKickEnemyOffset.Y);

                            // For example, after starting at Z 0 with a height of 40, a timed hit
                            // at Z 40 or above plays the finisher instead of a small hit.
                            if (Position.Z - _superFlyingKickStartingZ >= SuperFlyingKickClimbHeight)
                            {
                                PlayAnimation("SpecialflyingkickFinisherkick", false, 1.0f);
                            }
                            else
                            {
                                var intersectionBox = Rectangle.Intersect(GetAttackBox(0), enemy.GetVulnerabilityBox());
                                if (intersectionBox == Rectangle.Empty)
                                {
                                    intersectionBox.Location =
                                        new Point((int)((enemy.Position.X + Position.X) * 0.5f),
                                            (int)((enemy.Position.Z + Position.Z) * 0.5f));
                                }
                                else
                                {
                                    // Invert box: Y from bottom.
                                    intersectionBox.Y = (int)enemy.Position.Y - intersectionBox.Y - intersectionBox.Height;
                                }

                                var pos2d = ParisMath.GetRandom(intersectionBox);
                                var pos = new Vector3(pos2d.X, enemy.Position.Y + 0.1f, pos2d.Y - 0.1f);
                                var fxHit = GameObjectPoolManager.Singleton.SpawnObject(
                                    GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton
                                        .ParticleHitLightVFXPath), pos,
                                    false, false, true);
                                Scene.ApplyGeneralCameraShake(SuperFlyingKickSmallHitShakeIntensity,
                                    SuperFlyingKickSmallHitShakeDuration, RumbleLevel.Mid, ControllerType,
                                    ControllerHandle);
                                // The timer is rearmed for the next small hit, and both characters
                                // freeze for the current attack's freeze duration.
                                _superFlyingKickVictim.HitTimer = SuperFlyingKickHitDelay;
                                StartFreeze(CurrentAttack.FreezeDuration);
                                enemy.StartFreeze(CurrentAttack.FreezeDuration);
                                _superFlyingKickHitCount++;
                                enemy.FakeHit(this, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints);
                            }
                        }
                    }

                    if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickFinisherkick")
                    {
                        PlayAnimation("SpecialflyingkickFall", false, 1.0f);
                        // Only the Z parts of MaxSpeed and Acceleration are switched back to
                        // gravity, and setting Recovery makes the next tick treat the attack as
                        // finished.
                        _currentAttackState = AttackStates.Recovery;
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithZ(GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
                    }

                    if (attackFinished)
                    {
                        // After a hit the landing waits for the ground, while a kick that never
                        // hit plays the landing and roll VFX as soon as the attack finishes.
                        if (IsOnGround || !_superFlyingKickHasHit)
                        {
                            // The name check keeps the landing animation and its dust from
                            // restarting on later ticks.
                            if (Animator.CurrentAnimationName != "SpecialflyingkickLanding")
                            {
                                PlayAnimation("SpecialflyingkickLanding", false, 1.0f);
                                _currentAttackState = AttackStates.Recovery;
                                var postFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(
                                    GameSettings.Singleton.EnvironmentalVFXPath,
                                    new Vector3(Position.X, Position.Y + 0.1f, Position.Z + 0.0f), false,
                                    false, true);
                                postFX.PlayAnimation("DustJumpLanding", false, 1f);
                                postFX.HorizontalFlipped = HorizontalFlipped;

                                if (!_superFlyingKickHasHit)
                                {
                                    PlayVFXAnimationFor("SpecialflyingkickRoll", false, 1.0f);
                                }
                            }
                        }
                    }

                    if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickLanding")
                    {
                        // The state is left only when the landing animation finishes, choosing
                        // sprint if the sprint check passes and a movement state otherwise.
                        if (!DoSprintCheck(desiredMovementState))
                        {
                            SelectMovementState( true );
                        }
                        else //Sprint state
                        {
                            _fsm.ChangeState((byte)PlayerStates.Sprint);
                        }
                    }

                    if (!_fsm.HasChanged)
                    {
                        // Loop sparks are emitted on every tick that did not change state,
                        // whatever the attack phase.
                        SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
                    }

                    break;
                }
            case FSM.StateStep.Destructor:
            {
                StopAttack(IsNextStateAnAttackState);
                _trail.Stop();
                SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
                    
                // A victim still held when the state is left, for example before the finisher's
                // KickImpact, gets its knockdown and hurtability restored here.
                Enemy enemy = _superFlyingKickVictim?.Victim;
                if (enemy != null)
                {
                    enemy.ResetKnockdownHit();
                    enemy.CanBeHurt = true;
                }

                _superFlyingKickVictim = null;
                break;
            }
        }
    }
}
