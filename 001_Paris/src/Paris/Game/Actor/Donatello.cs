/*
 * Runs a player character's super flying kick that catches enemies. Qualifying hits during the
 * kick add the enemy to a victim list. Each victim is shaken, lifted above the player, has its
 * knockdown paused and is made unhurtable. Tick counts each victim down through a float period and
 * then a series of spaced fake hits, after which the victim is released and dropped from the list.
 * While any victim floats, the state handler keeps the player drifting in the loop animation
 * instead of recovering. The authoritative side broadcasts each impact as a network message so
 * remote copies replay it. Uninit and Reset release every listed victim.
 */
using Engine = CalteRia;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Effects;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.System.FSM;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    public class Donatello : Player
    {
        private const string CATEGORY_CLASS_DON = "Class - Donatello";

        /// <summary>
        /// Horizontal drift speed, multiplied by HorizontalValue, while caught enemies float.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_DON)]
        [Description("Don's speed while enemies float & shake.")]
        public float SuperFlyingKickFloatSpeed { get; set; } = 40.0f;

        /// <summary>
        /// Starting value of each victim's timer and the duration of its shake.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_DON)]
        [Description("Amount of time enemies hit float & shake before getting hits.")]
        public float SuperFlyingKickEnemyFloatTime { get; set; } = 0.8f;

        /// <summary>
        /// Timer value reloaded after each fake hit on a victim.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_DON)]
        [Description("Amount of time between hits applied to enemies.")]
        public float SuperFlyingKickEnemyHitDelay { get; set; } = 0.15f;

        /// <summary>
        /// Number of fake hits each victim receives before it is released.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_DON)]
        [Description("Amount of hits applied to the enemies")]
        public int SuperFlyingKickEnemyHitCount { get; set; } = 4;

        /// <summary>
        /// Minimum Z gap above the player for a caught enemy. Example: player Z 10 and enemy Z 20
        /// give a gap of 10, which is under 16, so the enemy is moved to Z 26.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_DON)]
        [Description("Enemies hit are reposition this amount higher.")]
        public float SuperFlyingKickEnemyVerticalOffset { get; set; } = 16.0f;

        /// <summary>
        /// Passed to StartShake together with the frequency below.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_DON)]
        [Description("")]
        public float SuperFlyingKickEnemyShakeAmplitude { get; set; } = 0.75f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_DON)]
        [Description("")]
        public float SuperFlyingKickEnemyShakeFrequency { get; set; } = 6.0f;

        /// <summary>
        /// Enemies currently held by the kick. An entry leaves when its hits run out, when its
        /// victim is null, or, with authority, when the victim is no longer in knockdown.
        /// </summary>
        private List<SuperFlyingKickVictimInfo> _superFlyingKickVictims = new List<SuperFlyingKickVictimInfo>();

        /// <summary>
        /// Dust countdown and number of puffs left after launch.
        /// </summary>
        private float _superFlyingKickDustFXTimer;
        private int _superFlyingKickDustFXRemaining;

        /// <summary>
        /// Set by any impact. While set, UpdateAttack is skipped during recovery and the
        /// end-of-travel check runs.
        /// </summary>
        private bool _superFlyingKickHasHit;
        /// <summary>
        /// Shared by impacts and fake hits and reset when the state starts. One victim with the
        /// default four fake hits adds five.
        /// </summary>
        private int _superFlyingKickHitCount;

        /// <summary>
        /// Virtual so a subclass can pool and spawn a different FX set; Init pools two objects from
        /// it.
        /// </summary>
        protected virtual string SuperFlyingKickFXPath 
        {
            get { return "FX\\DonatelloFX"; }
        }

        public override void Init()
        {
            base.Init();
            if (!ContextManager.Singleton.EditorMode)
            {
                GameObjectPoolManager.Singleton.AddPool(SuperFlyingKickFXPath, 2, true);
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            // Releases held victims so none stay unhurtable or paused in knockdown after this
            // player goes away.
            ResetSuperFlyingKickVictims();
        }

        public override void Reset()
        {
            base.Reset();
            ResetSuperFlyingKickVictims();
        }

        /// <summary>
        /// Restores knockdown and hurtability on every held victim, then empties the list.
        /// </summary>
        private void ResetSuperFlyingKickVictims()
        {
            foreach (var victim in _superFlyingKickVictims)
            {
                victim.Victim.ResetKnockdownHit();
                victim.Victim.CanBeHurt = true;
            }
            _superFlyingKickVictims.Clear();
        }

        public override void Tick(float deltaTime)
        {
            // Check if any victims are dead and remove them from the list.
            for (var i = 0; i < _superFlyingKickVictims.Count; i++)
            {
                if (_superFlyingKickVictims[i].Victim == null || (HasAuthority && _superFlyingKickVictims[i].Victim.IsInStateKnockdown == false))
                {
                    _superFlyingKickVictims.RemoveAt(i);
                    break;
                }
            }

            // Each timer serves two purposes. Its first expiry only ends floating and is not
            // reloaded, so the first fake hit lands on the next tick. With defaults, floating ends
            // after 0.8 s and then four hits land 0.15 s apart.
            for (var i = 0; i < _superFlyingKickVictims.Count; i++)
            {
                _superFlyingKickVictims[i].Timer -= deltaTime;
                if (_superFlyingKickVictims[i].Timer <= 0.0f)
                {
                    if (_superFlyingKickVictims[i].IsFloating)
                    {
                        _superFlyingKickVictims[i].IsFloating = false;
                    }
                    else
                    {
                        var enemy = _superFlyingKickVictims[i].Victim;
                        // The vulnerability box is moved relative to the enemy's Y, and a random
                        // point inside it gives the FX X and Z, so hit sparks scatter over the
                        // body.
                        var vulRect = enemy.GetVulnerabilityBox(0);
                        vulRect.Y = (int)enemy.Position.Y - vulRect.Y - vulRect.Height;
                        var randPos = ParisMath.GetRandom(vulRect);
                        var fxPosition = new Vector3(randPos.X, enemy.Position.Y + 0.1f, randPos.Y - 0.1f);
                        GameObject2d fx = GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitLightVFXPath), fxPosition);
                        _superFlyingKickHitCount++;

                        // The second argument stays true only while the running hit count is
                        // within the setting's maximum.
                        enemy.FakeHit(this, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints);
                        _superFlyingKickVictims[i].Timer = SuperFlyingKickEnemyHitDelay;
                        _superFlyingKickVictims[i].HitCount--;

                        // After its last hit the victim is restored and removed. The break means
                        // entries after it skip their countdown this tick.
                        if (_superFlyingKickVictims[i].HitCount <= 0)
                        {
                            enemy.ResetKnockdownHit();
                            enemy.CanBeHurt = true;
                            _superFlyingKickVictims.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            
            base.Tick(deltaTime);
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            // Subscribes to the impact message sent by the authoritative copy.
            LinkMessage((int)global::Paris.Game.GameNetworkMessageType.SuperFlyingKickHit);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            // Only copies whose remote role is Authority replay the impact, and a non-enemy
            // payload is ignored.
            if (messageType == (int)global::Paris.Game.GameNetworkMessageType.SuperFlyingKickHit && RemoteRole == NetworkRole.Authority)
            {
                SuperFlyingKickHitExtraInfo info = param as SuperFlyingKickHitExtraInfo;
                Enemy enemy = info.GameObject as Enemy;

                Assert.Throw(info.Result is AttackResultEx, "bad AttackResult");

                if (enemy != null)
                {
                    OnSuperFlyingKickImpact(enemy, info.Result as AttackResultEx);
                }
            }
        }

        public override void OnAttackOutcome(Engine.Damage.AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            // A hit qualifies only if it did damage or left the target Unaffected, came during the
            // super flying kick, and hit an enemy not already held. The enemy must also be
            // knockdownable, grabbable, grounded, not KO and not armored.
            if (attackResult != null && attackResult.Victim != null)
            {
                if (attackResult.DidDamage || attackResult.Result == (int)CalteRia.Damage.AttackResultType.Unaffected)
                {
                    if (attackResult.Victim is Enemy && _fsm.IsInState((byte)PlayerStates.SuperFlyingKick) && _superFlyingKickVictims.Find(x => x.Victim == (attackResult.Victim as Enemy)) == null)
                    {
                        var enemy = attackResult.Victim as Enemy;
                        if (enemy.CanKnockdown && enemy.CanBeGrabbed && enemy.IsOnGround && !enemy.IsInStateKO && !enemy.IsCurrentlyArmored)
                        {
                            Assert.Throw(attackResult is AttackResultEx, "bad AttackResult");
                            OnSuperFlyingKickImpact(enemy, attackResult as AttackResultEx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the victim with a full float timer and hit count, then freezes it in place for
        /// the float phase.
        /// </summary>
        private void OnSuperFlyingKickImpact(Enemy enemy, AttackResultEx attackResult)
        {
            _superFlyingKickVictims.Add(new SuperFlyingKickVictimInfo
            {
                Victim = enemy,
                Timer = SuperFlyingKickEnemyFloatTime,
                IsFloating = true,
                HitCount = SuperFlyingKickEnemyHitCount
            });

            enemy.StartShake(SuperFlyingKickEnemyFloatTime, SuperFlyingKickEnemyShakeFrequency, SuperFlyingKickEnemyShakeAmplitude);
            enemy.BodyComponent.Displacement.ResetSpeed();
            enemy.PauseKnockdownHit(this, attackResult);
            // Stays unhurtable until Tick or a reset releases the victim.
            enemy.CanBeHurt = false;

            if (enemy.Position.Z - Position.Z < SuperFlyingKickEnemyVerticalOffset)
            {
                enemy.Position = ParisMath.WithZ(enemy.Position, Position.Z + SuperFlyingKickEnemyVerticalOffset);
            }

            _superFlyingKickHasHit = true;
            _superFlyingKickHitCount++;

            // Handle Networking
            if (NetworkManagerBase.Singleton.IsConnected && Role == NetworkRole.Authority)
            {
                SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.SuperFlyingKickHit, new SuperFlyingKickHitExtraInfo(enemy, attackResult), true, true);
            }
        }

        /// <summary>
        /// Mirrors the shared super flying kick flow, with victim catching, timed zip, sonic boom
        /// and dust effects added.
        /// </summary>
        protected override void StateSuperFlyingKick(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Target correct way
                    if (_fsm.PreviousState == (byte)PlayerStates.RoundOff)
                    {
                        HorizontalFlipped = !HorizontalFlipped;
                    }

                    var direction = GetDirection();
                    if (direction.X != 0)
                    {
                        HorizontalFlipped = direction.X < 0;
                    }
                    
                    SetupCheckHeavyAttack();
                    CurrentPlayerAttack = _superFlyingKickAttack;
                    BodyComponent.Displacement.ResetSpeed();
                    _specialActivationCanHoldFrame = true;

                    PlayAnimation("SpecialflyingkickStartup");
                    StartSpecialActivation();

                    if (_radicalModeTrailActive == false)
                    {
                        var characterInfo = CharacterInfo;
                        if (characterInfo != null)
                        {
                            _trail.Start(new[] { characterInfo.SpecialTrailColor, characterInfo.SpecialTrailColor * 0.6f });
                        }
                    }
                    
                    // A zero local timer keeps the sonic boom inactive until launch arms it. The
                    // dust and hit state are cleared so that a previous kick does not carry over.
                    _localTimer = 0.0f;
                    _superFlyingKickDustFXTimer = 0.0f;
                    _superFlyingKickDustFXRemaining = 0;
                    _superFlyingKickHasHit = false;
                    _superFlyingKickHitCount = 0;
                    
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    TimeInAir += deltaTime;
                    
                    StartSprintCheck();
                    var isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    bool didAttack = false;
                    var lastAttackState = _currentAttackState;

                    // Handle attack
                    if (_currentAttackState != AttackStates.None)
                    {
                        // Once the kick has hit, the attack is not advanced during recovery.
                        // didAttack therefore stays false and the state cannot end while victims
                        // are held.
                        if (_currentAttackState != AttackStates.Recovery || !_superFlyingKickHasHit)
                        {
                            didAttack = UpdateAttack(deltaTime, HomingDataType.Normal);
                        }
                        
                        if (HasAuthority)
                        {
                            bool hadSuccessfulAttack = _currentAttackDamageInfo?.HasHit ?? false;
                            
                            if (CheckHeavyAttack(deltaTime))
                            {
                                _forceHeavyAttackFullyCharged = hadSuccessfulAttack;
                                return;
                            }
                            if (CheckSpecialAttack())
                            {
                                return;
                            }

                            // Check for next combo input
                            bool canBeCanceled = CurrentPlayerAttack.IsCancelable;
                            bool connectedHits = HasAuthority && hadSuccessfulAttack && !IsFrozen && IsOnGround;

                            if (((_currentAttackState == AttackStates.Delivery) || (_currentAttackState == AttackStates.Recovery)) &&
                                connectedHits && ShouldAttack() && canBeCanceled)
                            {
                                var dir = GetDirection();
                                bool isStationaryAnimation = dir.X != 0;
                                
                                if (TryStartAttack(isStationaryAnimation ? _stationaryAttack : _movingAttack))
                                {
                                    CheckChangeDirection();
                                    _fsm.ChangeState((byte)(isStationaryAnimation ? PlayerStates.StationaryAttack : PlayerStates.MovingAttack));
                                }
                                return;
                            }
                        }
                    }

                    // Handle special startup animation
                    if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickStartup")
                    {
                        var impulse = StartAttackAndAimAtHomingTarget(HomingDataType.Super, SuperFlyingKickImpulse.Speed, false);
                        BodyComponent.Displacement.Speed = impulse * SuperFlyingKickImpulse.Speed;
                        BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = Vector3.One * SuperFlyingKickImpulse.Deceleration;

                        FX fx = GameObjectPoolManager.Singleton.SpawnObject(SuperFlyingKickFXPath, Position + (0.01f * Vector3.UnitY)) as FX;
                        fx.PlayAnimation("SpecialflyingkickvfxZip");
                        fx.HorizontalFlipped = HorizontalFlipped;
                        fx.Animator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;

                        _localTimer = 0.07f;
                        _superFlyingKickDustFXTimer = 0;
                        _superFlyingKickDustFXRemaining = 5;
                    }

                    // Handle timed VFX and Dust
                    if (!IsFrozen)
                    {
                        // Example: 0.07 armed at launch, and with 0.016 s ticks the boom spawns on
                        // the fifth unfrozen tick.
                        if (_localTimer > 0.0f)
                        {
                            _localTimer -= deltaTime;
                            if (_localTimer <= 0.0f)
                            {
                                FX fx = GameObjectPoolManager.Singleton.SpawnObject(SuperFlyingKickFXPath, Position + (0.01f * Vector3.UnitY)) as FX;
                                fx.PlayAnimation("SpecialflyingkickvfxSonicboom");
                                fx.HorizontalFlipped = HorizontalFlipped;
                                fx.Animator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
                            }
                        }

                        // The dust timer starts at 0, so the first puff spawns on the next
                        // unfrozen tick. Adding 0.05 instead of assigning keeps the spacing steady
                        // across uneven frames, until all five are spent.
                        if (_superFlyingKickDustFXRemaining > 0)
                        {
                            _superFlyingKickDustFXTimer -= deltaTime;
                            if (_superFlyingKickDustFXTimer <= 0)
                            {
                                FX dustFx = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z)) as FX;
                                dustFx.PlayAnimation("Sprintdustfx");
                                dustFx.HorizontalFlipped = HorizontalFlipped;
                                _superFlyingKickDustFXTimer += 0.05f;
                                _superFlyingKickDustFXRemaining--;
                            }
                        }
                    }

                    // Hit Enemies - Early Travel End
                    bool doneTraveling = true;

                    if (_superFlyingKickHasHit)
                    {
                        for (int i = 0; i < _superFlyingKickVictims.Count; i++)
                        {
                            if (_superFlyingKickVictims[i].IsFloating)
                            {
                                doneTraveling = false;
                                break;
                            }
                        }

                        // When no victim still floats during the loop animation, the
                        // recovery-entry check below runs again with doneTraveling true and spawns
                        // landing dust. Clearing the flag lets UpdateAttack run on later ticks.
                        if (doneTraveling && Animator.CurrentAnimationName == CurrentAttack.AnimLoop)
                        {
                            lastAttackState = AttackStates.None;
                            _superFlyingKickHasHit = false;
                        }
                    }

                    // Local dust and physics for Attack Finished
                    if ((lastAttackState != AttackStates.Recovery) && (_currentAttackState == AttackStates.Recovery))
                    {
                        // While victims float, entering recovery is turned back into a slow drift
                        // at float speed in the facing direction. MaxSpeed equals Speed and Z
                        // acceleration is zero, so the player neither speeds up nor falls.
                        if (!doneTraveling)
                        {
                            BodyComponent.Displacement.Speed = Vector3.UnitX * SuperFlyingKickFloatSpeed * HorizontalValue;
                            BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed;
                            BodyComponent.Displacement.Acceleration = new Vector3(WalkAcceleration, WalkAcceleration, 0.0f);
                            PlayAnimation(CurrentAttack.AnimLoop);
                        }
                        else
                        {
                            FX dustFx = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z)) as FX;
                            dustFx.PlayAnimation("DustJumpLanding");
                            dustFx.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0.0f;
                        }
                    }

                    // Restore movement physics during recovery
                    if (Animator.CurrentAnimationName == CurrentAttack.AnimRecovery)
                    {
                        // Gravity and walking physics return only after every victim has finished
                        // floating.
                        if (doneTraveling)
                        {
                            BodyComponent.Displacement.Acceleration = new Vector3(WalkAcceleration, WalkAcceleration, GravityAcceleration);
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);
                        }
                    }

                    if (didAttack)
                    {
                        if (IsOnGround)
                        {
                            if (!DoSprintCheck(isMoving))
                            {
                                SelectMovementState();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)PlayerStates.Sprint);
                            }
                        }
                    }
                    else
                    {
                        if (!_fsm.HasChanged)
                        {
                            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
                        }
                    }
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Stops the attack, telling it whether the next state is an attack, then ends
                    // the sparks and trail. Held victims stay in the list, and Tick continues to
                    // process them.
                    StopAttack(IsNextStateAnAttackState);
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
                    _trail.Stop();
                    break;
                }
            }
        }

        /// <summary>
        /// Timer first counts the float period and then the delay between fake hits. HitCount holds
        /// the fake hits still to apply.
        /// </summary>
        internal class SuperFlyingKickVictimInfo
        {
            public Enemy Victim;
            public float Timer;
            public bool IsFloating;
            public int HitCount;
        }
    }
}
