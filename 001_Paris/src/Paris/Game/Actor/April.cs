/*
 * Drives April's super flying kick, from launch through a grab-and-combo on a grounded enemy to
 * the finishing blow, and keeps that combo in step over the network. StateSuperFlyingKick plays
 * the startup animation, launches April toward a homing target and handles landing, cancels and
 * leaving the state. OnAttackOutcome spots a hit on a suitable enemy during that state and calls
 * OnSuperFlyingKickImpact, which records the victim, halts April on the victim and starts the
 * combo animation. The combo animation's "Impact", "DizzyImpact" and "BigImpact" messages then
 * apply hit effects, freezes and shared movement to both characters. The last two end the combo by
 * clearing the victim. The authority copy sends a SuperFlyingKickHit message so peers whose
 * RemoteRole is Authority replay the impact.
 */
using Microsoft.Xna.Framework;
using System.ComponentModel;
using CalteRia;
using CalteRia.Messaging;
using CalteRia.Game.Data;
using CalteRia.System.Networking;
using CalteRia.Damage;
using CalteRia.Effects;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.Damage;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.System;
using Paris.System.FSM;
using Paris.System.Input;
using CalteRia.Game;
using Paris.Game.System;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    /// <summary>
    /// A player character whose super flying kick can grab a grounded enemy into a multi-hit combo.
    /// The three fields below carry that combo's state between the attack callback, the animation
    /// messages and the FSM state steps.
    /// </summary>
    public class April : Player
    {
        /// <summary>
        /// Upward (Z) launch speed, applied when the startup animation finishes, together with the
        /// horizontal SuperFlyingKickImpulse speed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public float SuperFlyingKickStartupVerticalSpeed { get; set; } = 120f;

        /// <summary>
        /// Horizontal speed given to both April and the victim on each combo "Impact" message,
        /// signed by HorizontalValue so they drift the way April faces.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public float SuperFlyingKickComboMovementSpeed { get; set; } = 50f;

        /// <summary>
        /// On "DizzyImpact", Speed times HorizontalValue becomes the shared X speed and
        /// Deceleration the shared X acceleration for April and the victim.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public Impulse SuperFlyingKickDizzyImpactImpulse { get; set; } = new Impulse(200f, 1600f);

        /// <summary>
        /// Freeze time applied to April and the victim on the "BigImpact" and "DizzyImpact"
        /// finishers. The lighter "Impact" hits use the current attack's own freeze duration
        /// instead.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public float SuperFlyingKickFinisherFreezeDuration { get; set; } = 0.2f;

        /// <summary>
        /// Camera shake strength for the two finisher messages, paired with
        /// SuperFlyingKickFinisherShakeDuration and a mid rumble.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public Vector2 SuperFlyingKickFinisherShakeIntensity { get; set; } = new Vector2(4, 4);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public float SuperFlyingKickFinisherShakeDuration { get; set; } = 0.4f;

        /// <summary>
        /// Camera shake strength for each light "Impact" combo hit, paired with
        /// SuperFlyingKickSmallHitShakeDuration.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public Vector2 SuperFlyingKickSmallHitShakeIntensity { get; set; } = new Vector2(2, 2);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_APRIL)]
        [Description("")]
        public float SuperFlyingKickSmallHitShakeDuration { get; set; } = 0.2f;

        /// <summary>
        /// Category under which all the tunable properties above are grouped.
        /// </summary>
        private const string CATEGORY_CLASS_APRIL = "Class - April";

        /// <summary>
        /// Non-null from a qualifying impact until a "BigImpact" or "DizzyImpact" message, or until
        /// the state's destructor. While it is set, OnAttackOutcome will not grab a second enemy,
        /// and the "Impact" messages act on this victim.
        /// </summary>
        private SuperFlyingKickVictimInfo _superFlyingKickVictim;
        /// <summary>
        /// Set on impact and reset when the state is entered. Once true, the Tick step holds the
        /// attack out of early recovery and skips the landing-recovery branch.
        /// </summary>
        private bool _superFlyingKickHasHit;
        /// <summary>
        /// Reset to 0 on state entry. The impact adds 1, and each "Impact" or "DizzyImpact" adds 1
        /// more. FakeHurt and FakeDizzy get true for their last argument only while the count is at
        /// or below MaxHitsToGainNinjaPoints. For example, with a limit of 3, the impact makes 1,
        /// the next two hits make 2 and 3 (true), and a further hit makes 4 (false).
        /// </summary>
        private int _superFlyingKickHitCount;

        public override void Init()
        {
            base.Init();
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            // Registers for the network message, so ProcessMessage below receives impacts sent by
            // the authority copy.
            LinkMessage((int)GameNetworkMessageType.SuperFlyingKickHit);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            switch (messageType)
            {
                case (int)GameNetworkMessageType.SuperFlyingKickHit:
                    // A received hit is replayed only when the remote side holds authority. The
                    // sending side has already run OnSuperFlyingKickImpact itself.
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        SuperFlyingKickHitExtraInfo extraInfo = (SuperFlyingKickHitExtraInfo)param;
                        // A direct cast: it throws if the object is not an Enemy, while a null
                        // passes through and is skipped below.
                        Enemy victim = (Enemy)extraInfo.GameObject;

                        // OnSuperFlyingKickImpact takes an AttackResultEx, because it puts the
                        // result back into the message it may send.
                        Assert.Throw(extraInfo.Result is AttackResultEx, "bad AttackResult");

                        if (victim != null)
                        {
                            OnSuperFlyingKickImpact(victim, extraInfo.Result as AttackResultEx);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only results that did damage or caused a knockdown against an Enemy are handled. These
        /// either start the flying kick combo or force a knockdown on a knocked-out victim.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            if (attackResult != null && attackResult.Victim != null)
            {
                if (attackResult.DidDamage || attackResult.Result == (int)AttackResultTypeEx.Knockdown)
                {
                    Enemy victim = attackResult.Victim as Enemy;
                    if (victim != null)
                    {
                        // The grab happens only during the flying kick state, with no victim
                        // already held, on an enemy that can be knocked down and grabbed, stands
                        // on the ground, is not in the KO state and is not armored. The return
                        // skips the forced knockdown branch below.
                        if (_fsm.IsInState((byte)PlayerStates.SuperFlyingKick) && _superFlyingKickVictim == null
                            && victim.CanKnockdown && victim.CanBeGrabbed && victim.IsOnGround && !victim.IsInStateKO && !victim.IsCurrentlyArmored)
                        {
                            Assert.Throw(attackResult is AttackResultEx, "bad AttackResult");

                            OnSuperFlyingKickImpact(victim, attackResult as AttackResultEx);
                            return;
                        }

                        if (attackResult.Result != (int)CalteRia.Damage.AttackResultType.Unaffected && victim != null && victim.IsKO && !victim.IsInStateKnockdown && victim.CanKnockdown)
                        {
                            // force victim to be in knockdown state so that ground based attacks can hit victim
                            victim.ForceKnockdown();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the combo on a victim. It is reached locally from OnAttackOutcome and, on peers,
        /// from ProcessMessage. Order matters: the victim is recorded first, so the animation
        /// messages fired by the combo animation find it.
        /// </summary>
        private void OnSuperFlyingKickImpact(Enemy enemy, AttackResultEx attackResult)
        {
            // record our victim
            _superFlyingKickVictim = new SuperFlyingKickVictimInfo
            {
                Victim = enemy,
            };

            // temporarily change our damage type to light, so the enemy doesn't get "one-shot"ed, this can be very jarring for the player
            if (HasDamageAuthority && _currentAttackDamageInfo != null)
            {
                _currentAttackDamageInfo.DamageType = DamageType.Normal;
            }

            // our opponent shouldn't be able to be hurt
            enemy.CanBeHurt = false;

            // stop our body displacement
            BodyComponent.Displacement.Speed = Vector3.Zero;
            // Zeroing speed, max speed and acceleration holds April still at the grab point until
            // a combo message gives her new movement.
            BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
            BodyComponent.Displacement.Acceleration = Vector3.Zero;

            // set our position to the opponent
            // we purposefully offset 0.1 so if the enemy runs to their right side they appear to be behind us, otherwise they'll look
            // like they're in front of the player
            Position = new Vector3(Position.X, enemy.Position.Y + 0.1f, enemy.Position.Z);

            // play our combo finisher animation
            PlayAnimation("SpecialflyingkickCombo", false);

            // The flag and count feed the Tick step and the ninja-point limit. The count is 1
            // right after the first impact.
            _superFlyingKickHasHit = true;
            ++_superFlyingKickHitCount;

            // Sent only when connected and this object's Role is Authority. The receiving side
            // acts only when its RemoteRole is Authority.
            if (NetworkManagerBase.Singleton.IsConnected)
            {
                if (Role == NetworkRole.Authority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.SuperFlyingKickHit, new SuperFlyingKickHitExtraInfo(enemy, attackResult), true);
                }
            }
        }

        /// <summary>
        /// Spawns April's own dunk effect for the super dive kick, slightly offset on Y from her
        /// position and flipped to match her facing. The _superDiveKickDunked flag keeps it to one
        /// spawn until that flag is cleared again.
        /// </summary>
        protected override void HandleSuperDiveKickDunk()
        {
            if (!_superDiveKickDunked)
            {
                GameObject2d fx = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperDiveKickImpactAprilDunkFXPath,
                    new Vector3(Position.X, Position.Y - 0.15f, Position.Z), false, false, true);
                fx.HorizontalFlipped = HorizontalFlipped;

                _superDiveKickDunked = true;
            }
        }

        /// <summary>
        /// Handles the combo animation's messages. "BigImpact" and "DizzyImpact" are finishers that
        /// clear the victim, while "Impact" is a repeating light hit. Each acts only while a victim
        /// is recorded.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            if (_superFlyingKickVictim != null && messageName == "BigImpact")
            {
                // Stop moving ourselves
                BodyComponent.Displacement.ResetSpeed();

                Enemy victim = _superFlyingKickVictim.Victim;

                // freeze both characters during the knockback
                StartFreeze(SuperFlyingKickFinisherFreezeDuration, false);
                // A victim already in the KO state is neither frozen, knocked down nor made
                // hurtable here.
                if (!victim.IsInStateKO)
                {
                    victim.StartFreeze(SuperFlyingKickFinisherFreezeDuration, false);
                    // ready our victim for the upcoming knockdown, so that followup attacks will work
                    victim.ForceKnockdown();

                    // the victim should be able to be hurt by the following knockback attack
                    victim.CanBeHurt = true;
                }

                Scene.ApplyGeneralCameraShake(SuperFlyingKickFinisherShakeIntensity, SuperFlyingKickFinisherShakeDuration, RumbleLevel.Mid, ControllerType, ControllerHandle);

                // spawn the big impact fx
                Rectangle overlapBox = Rectangle.Intersect(GetAttackBox(0), victim.GetVulnerabilityBox());
                if (overlapBox == Rectangle.Empty)
                {
                    overlapBox.Location = new Point((int)((victim.Position.X + Position.X) * 0.5f), (int)((victim.Position.Z + Position.Z) * 0.5f));
                }
                else
                {
                    // Rebases the overlap's vertical coordinate against the victim's Y, e.g.
                    // victim Y 50, box Y 10 and height 20 give 50 - 10 - 20 = 20.
                    overlapBox.Y = (int)victim.Position.Y - overlapBox.Y - overlapBox.Height;
                }
                Vector2 fxOffset = ParisMath.GetRandom(overlapBox);
                // The random point's X stays X and its second coordinate becomes Z, lowered by
                // 0.1. Y sits 0.1 past the victim.
                var fxPos = new Vector3(fxOffset.X, victim.Position.Y + 0.1f, fxOffset.Y - 0.1f);
                GameObject2d fx = GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitHeavyVFXPath), fxPos,
                    false, false, true);

                // Clearing the victim ends the combo, so the destructor will no longer restore the
                // victim's knockdown or hurt state.
                _superFlyingKickVictim = null;
            }
            else if (_superFlyingKickVictim != null && messageName == "DizzyImpact")
            {
                // Stop moving ourselves
                BodyComponent.Displacement.ResetSpeed();

                // Same freeze, shake and effect as "BigImpact", except that the victim is not
                // checked for KO, knocked down or made hurtable. Instead both characters are
                // launched together.
                Enemy victim = _superFlyingKickVictim.Victim;
                // freeze both characters during the knockback
                StartFreeze(SuperFlyingKickFinisherFreezeDuration, false);
                victim.StartFreeze(SuperFlyingKickFinisherFreezeDuration, false);

                Scene.ApplyGeneralCameraShake(SuperFlyingKickFinisherShakeIntensity, SuperFlyingKickFinisherShakeDuration, RumbleLevel.Mid, ControllerType, ControllerHandle);

                // spawn the big impact fx
                Rectangle overlapBox = Rectangle.Intersect(GetAttackBox(0), victim.GetVulnerabilityBox());
                if (overlapBox == Rectangle.Empty)
                {
                    overlapBox.Location = new Point((int)((victim.Position.X + Position.X) * 0.5f), (int)((victim.Position.Z + Position.Z) * 0.5f));
                }
                else
                {
                    overlapBox.Y = (int)victim.Position.Y - overlapBox.Y - overlapBox.Height;
                }
                Vector2 fxOffset = ParisMath.GetRandom(overlapBox);
                var fxPos = new Vector3(fxOffset.X, victim.Position.Y + 0.1f, fxOffset.Y - 0.1f);
                GameObject2d fx = GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitHeavyVFXPath), fxPos,
                    false, false, true);

                // our speeds result in both characters playing one "hit recoil" animation, and sending each other flying
                BodyComponent.Displacement.Speed = new Vector3(SuperFlyingKickDizzyImpactImpulse.Speed * HorizontalValue, 0f, BodyComponent.Displacement.Speed.Z);
                BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                BodyComponent.Displacement.Acceleration = new Vector3(SuperFlyingKickDizzyImpactImpulse.Deceleration, 0f, GravityAcceleration);

                // apply the same movement params to the victim
                victim.BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed;
                victim.BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed;
                victim.BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration;

                _superFlyingKickHitCount++;
                // The victim fakes a dizzy state for 1.5 with April as the source. The last
                // argument follows the ninja-point hit limit.
                victim.FakeDizzy(this, 1.5f, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints);

                _superFlyingKickVictim = null;
            }
            else if (messageName == "Impact")
            {
                // Without a recorded victim, "Impact" does nothing here beyond what the base class
                // does.
                if (_superFlyingKickVictim != null)
                {
                    Enemy victim = _superFlyingKickVictim.Victim;
                    // calculate the fx position in a random spot on the collision boxes, with an added z offset
                    Rectangle overlapBox = Rectangle.Intersect(GetAttackBox(0), victim.GetVulnerabilityBox());
                    if (overlapBox == Rectangle.Empty)
                    {
                        overlapBox.Location = new Point((int)((victim.Position.X + Position.X) * 0.5f), (int)((victim.Position.Z + Position.Z) * 0.5f));
                    }
                    else
                    {
                        overlapBox.Y = (int)victim.Position.Y - overlapBox.Y - overlapBox.Height;
                    }
                    Vector2 fxOffset = ParisMath.GetRandom(overlapBox);
                    var fxPos = new Vector3(fxOffset.X, victim.Position.Y + 0.1f, fxOffset.Y - 0.1f);
                    // Light hit effect, unlike the heavy one the finishers use.
                    GameObject2d fx = GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitLightVFXPath), fxPos,
                        false, false, true);

                    // shake
                    Scene.ApplyGeneralCameraShake(SuperFlyingKickSmallHitShakeIntensity, SuperFlyingKickSmallHitShakeDuration, RumbleLevel.Mid, ControllerType, ControllerHandle);

                    // freeze time for both victim and the player
                    StartFreeze(CurrentAttack.FreezeDuration, false);
                    victim.StartFreeze(CurrentAttack.FreezeDuration, false);

                    // the character should be able to move forward
                    BodyComponent.Displacement.Speed = Vector3.UnitX * SuperFlyingKickComboMovementSpeed * HorizontalValue;
                    BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ(BodyComponent.Displacement.Speed, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GravityAcceleration;

                    // apply the same movement params to the victim
                    victim.BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed;
                    victim.BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed;
                    victim.BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration;

                    _superFlyingKickHitCount++;

                    // have the enemy spin off into the air, until they impact the ground again
                    victim.FakeHurt(this, 0.66f, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints);
                }
            }
        }

        /// <summary>
        /// FSM handler for the super flying kick. The constructor sets up facing, attack,
        /// animation, trail and per-kick state. Tick launches, lands, cancels or exits. The
        /// destructor stops the attack and effects and releases any held victim.
        /// </summary>
        protected override void StateSuperFlyingKick(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        {
                            // Faces along the horizontal input. With no horizontal input, coming
                            // out of RoundOff flips the current facing instead.
                            Vector2 direction = GetDirection();
                            if (direction.X != 0f)
                            {
                                HorizontalFlipped = direction.X < 0;
                            }
                            else if (_fsm.PreviousState == (byte)PlayerStates.RoundOff)
                            {
                                HorizontalFlipped = !HorizontalFlipped;
                            }
                        }

                        SetupCheckHeavyAttack();
                        CurrentPlayerAttack = _superFlyingKickAttack;

                        BodyComponent.Displacement.ResetSpeed();

                        // Set before StartSpecialActivation, which runs after the startup
                        // animation starts.
                        _specialActivationCanHoldFrame = true;

                        PlayAnimation("SpecialflyingkickStartup");

                        StartSpecialActivation();

                        // Starts a two-color trail, full and at 60 percent, unless the radical
                        // mode trail is already running or there is no character info.
                        if (!_radicalModeTrailActive)
                        {
                            CharacterInfo characterInfo = CharacterInfo;
                            if (characterInfo != null)
                            {
                                _trail.Start(new Color[]
                                {
                                    characterInfo.SpecialTrailColor,
                                    characterInfo.SpecialTrailColor * 0.6f
                                });
                            }
                        }

                        // Resets the per-kick combo state, so a new kick can grab a fresh victim
                        // and counts hits from zero.
                        _superFlyingKickVictim = null;
                        _superFlyingKickHasHit = false;
                        _superFlyingKickHitCount = 0;
                        _isWaitingForCollisionUpdate = false;

                        // Spawn vehicle spark fx
                        SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint,
                             Character.VehicleSparkPhase.Start);
                    }

                    break;
                case FSM.StateStep.Tick:
                    {
                        // The flag is set on the launch tick below and cleared at the start of the
                        // next one. The landing check therefore skips only the launch tick, while
                        // April is still on the ground.
                        if (_isWaitingForCollisionUpdate)
                        {
                            _isWaitingForCollisionUpdate = false;
                        }

                        StartSprintCheck();
                        bool hasDirection = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, hasDirection);

                        bool hasChangedState = false;

                        Character.AttackStates previousState = _currentAttackState;
                        if (_currentAttackState != Character.AttackStates.None)
                        {
                            // we need special logic here to detect when we have recovery, as we dive kick were in the middle of startup/delivery.
                            if (_currentAttackState == Character.AttackStates.Recovery && _superFlyingKickHasHit)
                            {
                                hasChangedState = true;
                            }
                            else
                            {
                                hasChangedState = UpdateAttack(deltaTime, Character.HomingDataType.Normal);
                            }

                            // if we've hit an enemy and start spinning off, make sure we go to recovery
                            if (hasChangedState && _currentAttackState != Character.AttackStates.Recovery && _superFlyingKickHasHit)
                            {
                                _currentAttackState = Character.AttackStates.Delivery;
                                hasChangedState = false;
                            }

                            // Only the authority copy checks for heavy, special or cancel
                            // follow-ups, and each of them ends this tick early.
                            if (HasAuthority)
                            {
                                bool hasHit = _currentAttackDamageInfo?.HasHit ?? false;
                                if (CheckHeavyAttack(deltaTime))
                                {
                                    // The heavy follow-up starts fully charged only if the kick
                                    // already hit.
                                    _forceHeavyAttackFullyCharged = hasHit;
                                    return;
                                }

                                if (CheckSpecialAttack())
                                {
                                    return;
                                }

                                // Check if we can go to the next attack but only if the player is still holding the button.
                                bool isAttackStateCancelable = CurrentPlayerAttack.IsCancelable;
                                // A cancel needs a hit, no freeze, April on the ground, the
                                // Delivery or Recovery state, a cancelable attack and an attack
                                // input.
                                bool isAbleToGroundAttack = HasAuthority && hasHit && !IsFrozen && IsOnGround;
                                bool isAbleToCancelAttack = (_currentAttackState == Character.AttackStates.Delivery || _currentAttackState == Character.AttackStates.Recovery)
                                                                     && isAbleToGroundAttack && ShouldAttack();
                                if (isAttackStateCancelable && isAbleToCancelAttack)
                                {
                                    // check incoming direction
                                    Vector2 incomingDirection = GetDirection();
                                    bool isIncomingDirectionStationary = incomingDirection.X == 0;
                                    // Zero horizontal input picks the stationary attack, and any
                                    // other input picks the moving attack.
                                    PlayerAttackStats nextAttack = isIncomingDirectionStationary ? _stationaryAttack : _movingAttack;

                                    // try causes a combo effect/attack input buffer
                                    if (TryStartAttack(nextAttack))
                                    {
                                        // enter into moving or stationary state
                                        CheckChangeDirection();
                                        _fsm.ChangeState((byte)(isIncomingDirectionStationary ? (byte)PlayerStates.StationaryAttack : (byte)PlayerStates.MovingAttack));
                                    }

                                    // Returns even when TryStartAttack fails, so the rest of this
                                    // tick is skipped.
                                    return;
                                }
                            }
                        }

                        // when we switch to recovery animation from startup animation, we need to apply movement
                        if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickStartup")
                        {
                            // Launch happens once the startup animation finishes. For example, a
                            // homing direction of (1, 0) gives speed (Impulse.Speed, 0, 120) with
                            // the default vertical speed. The impulse's deceleration acts on X and
                            // Y and gravity on Z.
                            Vector3 superFlyingKickDirection = StartAttackAndAimAtHomingTarget(Character.HomingDataType.Super, SuperFlyingKickImpulse.Speed);
                            BodyComponent.Displacement.Speed = new Vector3(superFlyingKickDirection.ToVector2() * SuperFlyingKickImpulse.Speed, SuperFlyingKickStartupVerticalSpeed);
                            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                            BodyComponent.Displacement.Acceleration = new Vector3(Vector2.One * SuperFlyingKickImpulse.Deceleration, GravityAcceleration);

                            _isWaitingForCollisionUpdate = true;
                        }

                        // Check to see if our attack has ended early but we've not hit the ground, if so loop into the recovery animation
                        if (hasChangedState && IsOnGround && !_isWaitingForCollisionUpdate && !_superFlyingKickHasHit && Animator.CurrentAnimationName != "SpecialflyingkickRecovery")
                        {
                            PlayAnimation("SpecialflyingkickRecovery");
                            _currentAttackState = Character.AttackStates.Recovery;

                            var fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z),
                                       false, false, true);
                            fx.PlayAnimation("DustJumpLanding");
                            fx.HorizontalFlipped = HorizontalFlipped;
                        }

                        // When either recovery or the combo animation finishes, the state is left
                        // for Sprint if the sprint check passes, or for the normal movement state
                        // otherwise.
                        if (Animator.Finished && (Animator.CurrentAnimationName == "SpecialflyingkickRecovery" || Animator.CurrentAnimationName == "SpecialflyingkickCombo"))
                        {
                            if (!DoSprintCheck(hasDirection))
                            {
                                SelectMovementState();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)PlayerStates.Sprint);
                            }
                        }

                        // Loop sparks only while this tick has not already changed state.
                        if (!_fsm.HasChanged)
                        {
                            // Update vehicle spark fx
                            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint,
                                Character.VehicleSparkPhase.Loop);
                        }
                    }

                    break;
                case FSM.StateStep.Destructor:
                    {
                        // Lets StopAttack know whether another attack state follows.
                        StopAttack(IsNextStateAnAttackState);

                        _trail.Stop();

                        // Stop vehicle spark fx
                        SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint,
                             Character.VehicleSparkPhase.End);

                        // A victim still held here means the combo ended before a finisher. It is
                        // made hurtable again and its knockdown hit is reset.
                        Enemy victim = _superFlyingKickVictim?.Victim;
                        if (victim != null)
                        {
                            victim.ResetKnockdownHit();
                            victim.CanBeHurt = true;
                        }
                        _superFlyingKickVictim = null;
                    }

                    break;
            }
        }

        /// <summary>
        /// Holder for the grabbed enemy, kept as a reference type so "no victim" is simply null.
        /// </summary>
        internal class SuperFlyingKickVictimInfo
        {
            public Enemy Victim;
        }
    } // class April
} // namespace Paris.Game.Actor
