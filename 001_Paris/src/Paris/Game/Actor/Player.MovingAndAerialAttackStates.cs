/*
 * Runs the player's attack states: the moving and aerial combo hits, back kick, homerun, sandwich,
 * tubular spin throw pair, special and shoulder bash. Each method is a state handler that the FSM
 * calls once per StateStep (Constructor, Tick, PostTick, Render, Destructor). Most of them choose
 * CurrentPlayerAttack in Constructor, run their own step logic, and then pass the same step to
 * BaseStateAttack. Some fields carry data across state changes: _wasStateInterrupted, _localTimer,
 * the sandwich info pair and the tubular spin partner fields. _wasStateInterrupted is set in
 * Constructor and cleared just before a planned ChangeState, so each Destructor can tell a planned
 * handoff from an interruption.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.System.FSM;
using System;
using System.Collections.Generic;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer
    {
        /// <summary>
        /// First hit of the moving combo, which can also lead into a sandwich attack. On each Tick
        /// it checks a pending sandwich request, and if the request is ready it moves to
        /// SandwichAttack.
        /// </summary>
        public void StateMovingAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _movingAttack;
                    // Clears any link left from the partner's side and assumes an interrupted exit
                    // until the sandwich handoff clears the flag.
                    _otherPlayerSandwichAttackInfo = null;
                    _wasStateInterrupted = true;
                    break;

                case FSM.StateStep.Tick:
                    if (_currentSandwichAttackInfo != null)
                    {
                        // RequestTimer grows by the frame time on every Tick while a request is
                        // held. Once CanStartAttack is true, the state hands over.
                        _currentSandwichAttackInfo.RequestTimer += deltaTime;

                        if (_currentSandwichAttackInfo.CanStartAttack)
                        {
                            // The flag is cleared first so that the Destructor below keeps
                            // _currentSandwichAttackInfo. StateSandwichAttack's Constructor reads
                            // it to place the player. The return skips BaseStateAttack for this
                            // tick.
                            _wasStateInterrupted = false;
                            _fsm.ChangeState((byte)PlayerStates.SandwichAttack);
                            return;
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // On every exit, tells the partner to drop its link to this player by passing
                    // null. The null-conditionals cover the cases of no request and no partner.
                    _currentSandwichAttackInfo?.OtherPlayer?.SetSandwichAttackInfo(this, null);

                    // The sandwich data is dropped only when the exit was not the planned move
                    // into SandwichAttack.
                    if (_wasStateInterrupted)
                    {
                        _currentSandwichAttackInfo = null;
                        _otherPlayerSandwichAttackInfo = null;
                    }
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }
        /// <summary>
        /// The second, third and fourth moving combo hits and the finisher call
        /// CheckChangeDirection before choosing their attack, which the first hit does not. Their
        /// other steps only fall through to BaseStateAttack.
        /// </summary>
        public void StateMovingAttack2(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CheckChangeDirection();
                    CurrentPlayerAttack = _movingAttack2;
                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Third moving combo hit. It is set up the same way as the second, with _movingAttack3.
        /// </summary>
        public void StateMovingAttack3(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CheckChangeDirection();
                    CurrentPlayerAttack = _movingAttack3;

                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }
        /// <summary>
        /// Fourth moving combo hit. It is set up the same way as the second, with _movingAttack4.
        /// </summary>
        public void StateMovingAttack4(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CheckChangeDirection();
                    CurrentPlayerAttack = _movingAttack4;

                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Last moving combo hit. It also plays the shared combo finisher sound on entry.
        /// </summary>
        public void StateMovingAttackFinisher(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CheckChangeDirection();
                    CurrentPlayerAttack = _movingAttackFinisher;

                    // The sound is played only when CharacterInfo is set, although the clip comes
                    // from CharacterCommonInfo.
                    if (CharacterInfo != null)
                    {
                        AudioManager.Singleton.PlaySound(CharacterCommonInfo.ComboFinisherSound);
                    }
                    break;

                case FSM.StateStep.Tick:
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// First aerial combo hit. Entering it marks the jump as a full jump, and each Tick adds
        /// the frame time to TimeInAir.
        /// </summary>
        public void StateAerialAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _aerialAttack;

                    _isFullJump = true;
                    break;

                case FSM.StateStep.Tick:
                    TimeInAir += deltaTime;

                    // On touching ground, DoSprintCheck receives whether the stick has any
                    // direction. Only if it returns false does the state switch to Land and return
                    // before BaseStateAttack runs.
                    if (OnGround)
                    {
                        bool joystickDirectionNotZero = GetDirection() != Vector2.Zero;
                        if (!DoSprintCheck(joystickDirectionNotZero))
                        {
                            _fsm.ChangeState((byte)PlayerStates.Land);
                            return;
                        }
                    }
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }
        /// <summary>
        /// Second aerial hit. It follows the same landing logic as the first, but calls
        /// CheckChangeDirection before choosing _aerialAttack2.
        /// </summary>
        public void StateAerialAttack2(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CheckChangeDirection();
                    CurrentPlayerAttack = _aerialAttack2;

                    _isFullJump = true;
                    break;

                case FSM.StateStep.Tick:
                    TimeInAir += deltaTime;

                    if (OnGround)
                    {
                        bool joystickDirectionNotZero = GetDirection() != Vector2.Zero;
                        if (!DoSprintCheck(joystickDirectionNotZero))
                        {
                            _fsm.ChangeState((byte)PlayerStates.Land);
                            return;
                        }
                    }
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }
        /// <summary>
        /// Third aerial hit, with the same setup and landing handling as the second.
        /// </summary>
        public void StateAerialAttack3(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CheckChangeDirection();
                    CurrentPlayerAttack = _aerialAttack3;

                    _isFullJump = true;
                    break;

                case FSM.StateStep.Tick:
                    TimeInAir += deltaTime;

                    if (OnGround)
                    {
                        bool joystickDirectionNotZero = GetDirection() != Vector2.Zero;
                        if (!DoSprintCheck(joystickDirectionNotZero))
                        {
                            _fsm.ChangeState((byte)PlayerStates.Land);
                            return;
                        }
                    }
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }
        /// <summary>
        /// Aerial finisher. It has the same landing handling as the other aerial hits and also
        /// plays the combo finisher sound when CharacterInfo is set.
        /// </summary>
        public void StateAerialAttackFinisher(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CheckChangeDirection();
                    CurrentPlayerAttack = _aerialAttackFinisher;

                    _isFullJump = true;

                    if (CharacterInfo != null)
                    {
                        AudioManager.Singleton.PlaySound(CharacterCommonInfo.ComboFinisherSound);
                    }

                    break;

                case FSM.StateStep.Tick:
                    TimeInAir += deltaTime;

                    if (OnGround)
                    {
                        bool joystickDirectionNotZero = GetDirection() != Vector2.Zero;
                        if (!DoSprintCheck(joystickDirectionNotZero))
                        {
                            _fsm.ChangeState((byte)PlayerStates.Land);
                            return;
                        }
                    }
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Back kick. It only chooses its attack, and does not call CheckChangeDirection, so the
        /// current facing is kept.
        /// </summary>
        public void StateBackKickAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _backKickAttack;
                    break;

                case FSM.StateStep.Tick:
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Team homerun attack. On entry it looks for a victim and, if that enemy was last hit by a
        /// Player, starts a coop attack with that player.
        /// </summary>
        public void StateHomerunAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _homerunAttack;

                    Enemy enemy = FindHomerunAttackVictim();
                    if (enemy != null && enemy.LastAttacker is Player player)
                    {
                        StartCoopAttack(player);
                    }

                    // The TeamAttacks stat grows by 1 on every entry, whether or not a coop
                    // partner was found.
                    StatsManagerBase.Singleton.IncrementStatForSave(CurrentSave, (int)GameStatsID.TeamAttacks, 1f);

                    if (CharacterInfo != null)
                    {
                        // The trail uses two colours: SpecialTrailColor, then the same colour
                        // scaled by 0.6. The Destructor stops the trail again.
                        _trail.Start(new Color[] { CharacterInfo.SpecialTrailColor, CharacterInfo.SpecialTrailColor * 0.6f });
                    }

                    break;

                case FSM.StateStep.Destructor:
                    _trail.Stop();
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Sandwich attack, entered from StateMovingAttack with both players on either side of a
        /// victim. During Antic, each player slides in X to a point mirrored about the victim, and
        /// then both players are launched when the main animation ends.
        /// </summary>
        public void StateSandwichAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _sandwichAttack;
                    // Clears any leftover loop timer from an earlier attack.
                    _attackLoopTimer = null;

                    StatsManagerBase.Singleton.IncrementStatForSave(CurrentSave, (int)GameStatsID.TeamAttacks, 1f);

                    if (_currentSandwichAttackInfo != null)
                    {
                        // Of the two partners, only the player whose partner has a lower PlayerID
                        // starts the coop attack. If the IDs are equal, neither of them starts it.
                        if (_currentSandwichAttackInfo.OtherPlayer != null && _currentSandwichAttackInfo.OtherPlayer.PInfo != null && PInfo != null && _currentSandwichAttackInfo.OtherPlayer.PInfo.PlayerID < PInfo.PlayerID)
                        {
                            StartCoopAttack(_currentSandwichAttackInfo.OtherPlayer);
                        }

                        // Worked example: player at X 10, victim at 14, partner at 20 gives −4 and
                        // 6. The average distance is 5, so the destination is 14 + 5·sign(−4) = 9.
                        // The partner computes 14 + 5 = 19, so both end up 5 from the victim on
                        // their own sides.
                        float xDistanceVictimPlayer1 = Position.X - _currentSandwichAttackInfo.Victim.Position.X;
                        float xDistanceVictimPlayer2 = _currentSandwichAttackInfo.OtherPlayer.Position.X - _currentSandwichAttackInfo.Victim.Position.X;

                        float xDistance = MathF.Abs(xDistanceVictimPlayer1) + MathF.Abs(xDistanceVictimPlayer2);
                        xDistance *= 0.5f;

                        _sandwichAttackInitialPosX = Position.X;
                        _sandwichAttackDestinationPosX = _currentSandwichAttackInfo.Victim.Position.X + xDistance * MathF.Sign(xDistanceVictimPlayer1);

                        // Restarts the slide clock that the Antic branch of Tick uses.
                        _localTimer = 0;
                    }

                    break;

                case FSM.StateStep.Tick:
                    // Landing while the loop animation plays ends the attack early by moving to
                    // Recovery and playing its animation.
                    if (IsOnGround && Animator.CurrentAnimationName == CurrentAttack.AnimLoop)
                    {
                        _currentAttackState = AttackStates.Recovery;
                        PlayAnimation(CurrentAttack.AnimRecovery);
                    }

                    // The slide lasts 0.11 s. Example: after 0.055 s the fraction is 0.5, so in
                    // the example above the player is at X 9.5. From 0.11 s on, the fraction
                    // clamps at 1 and the player holds the destination.
                    if (_currentAttackState == AttackStates.Antic)
                    {
                        _localTimer += deltaTime;

                        float value = _localTimer / 0.11f;
                        float x = ParisMath.Clamp(value, 0, 1);

                        Position = Position.WithX(MathHelper.Lerp(_sandwichAttackInitialPosX, _sandwichAttackDestinationPosX, x));
                    }
                    else if (_currentAttackState == AttackStates.Recovery)
                    {
                        // In Recovery, only the vertical max speed is kept (GravityMaxSpeed), and
                        // acceleration comes from walk and gravity values, so the player settles
                        // back under normal motion.
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(CurrentWalkAcceleration, GravityAcceleration);
                    }

                    // When the main animation finishes, the player is launched with the configured
                    // horizontal and vertical impulses, in the facing given by HorizontalValue. A
                    // dust effect is spawned just below the player only when not on a vehicle.
                    if (Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim)
                    {
                        BodyComponent.Displacement.Speed = new Vector3(GameSettings.Singleton.SandwichAttackHorizontalImpulse.Speed * HorizontalValue, 0, GameSettings.Singleton.SandwichAttackVerticalImpulse.Speed);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(GameSettings.Singleton.SandwichAttackHorizontalImpulse.Deceleration, 0, GameSettings.Singleton.SandwichAttackVerticalImpulse.Deceleration);

                        if (VehicleType == VehicleType.None)
                        {
                            FX dust = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true) as FX;
                            dust.PlayAnimation("Roundoffdust");
                            dust.HorizontalFlipped = HorizontalFlipped;
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;

                case FSM.StateStep.Destructor:
                    // Both sandwich links are always dropped on exit.
                    _currentSandwichAttackInfo = null;
                    _otherPlayerSandwichAttackInfo = null;
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);

            // This second pass runs after BaseStateAttack, so it acts on _currentAttackDamageInfo
            // as that call left it.
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Only with damage authority and a ready sandwich: the damage info is aimed at
                    // the victim with 0, and AlwaysHurt is added to its flags.
                    if (HasDamageAuthority && _currentSandwichAttackInfo != null && _currentSandwichAttackInfo.CanStartAttack && _currentAttackDamageInfo != null)
                    {
                        _currentAttackDamageInfo.SetDamage(_currentSandwichAttackInfo?.Victim, 0);
                        _currentAttackDamageInfo.DamageProperties |= DamageFlag.AlwaysHurt;
                    }
                    break;
            }
        }

        /// <summary>
        /// Thrower side of the tubular spin. It becomes unhurtable, tells the partner to be thrown,
        /// and waits up to 3 s for the startup animation. Unlike the other states, it never calls
        /// BaseStateAttack.
        /// </summary>
        public void StateTubularSpinThrower(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    StartCoopAttack(_tubularSpinPlayerToThrow);
                    PlayAnimation("TubularspinThrowReady");

                    CanBeHurt = false;

                    if (HasAuthority && _tubularSpinPlayerToThrow != null)
                    {
                        // The PlayerSetTubularSpinThrown message is sent only by the side with
                        // authority and only when a partner is set.
                        SendMessage(_tubularSpinPlayerToThrow, (int)GameNetworkMessageType.PlayerSetTubularSpinThrown, new GameObjectNetworkMessageExtraInfo(this));
                    }

                    // A 3 s limit ensures the state ends even if the animation never finishes.
                    _localTimer = 3f;
                    _wasStateInterrupted = true;
                    break;

                case FSM.StateStep.Tick:
                    _localTimer -= deltaTime;

                    bool isReadying = Animator.CurrentAnimationName == "TubularspinThrowStartup";
                    // Outside the startup animation, if both sides have authority and the partner
                    // can no longer do the spin, the partner is dropped. The check below then
                    // returns this player to Idle.
                    if (!isReadying && HasAuthority && _tubularSpinPlayerToThrow != null && _tubularSpinPlayerToThrow.HasAuthority && !_tubularSpinPlayerToThrow.CanDoTubularSpin)
                    {
                        _tubularSpinPlayerToThrow = null;
                    }

                    // Any of three conditions returns the player to Idle: no partner, the startup
                    // animation has finished, or time has run out. Clearing the flag first stops
                    // the Destructor from sending a cancel.
                    if (_tubularSpinPlayerToThrow == null || (Animator.Finished && isReadying) || _localTimer <= 0)
                    {
                        _wasStateInterrupted = false;
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        return;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // Hurtability is restored. PlayerCancelTubularSpinThrown is sent only when the
                    // state ended some other way, for example by an outside state change.
                    CanBeHurt = true;

                    if (_wasStateInterrupted && _tubularSpinPlayerToThrow != null)
                    {
                        SendMessage(_tubularSpinPlayerToThrow, (int)GameNetworkMessageType.PlayerCancelTubularSpinThrown, new GameObjectNetworkMessageExtraInfo(this));
                    }

                    _tubularSpinPlayerToThrow = null;
                    break;
            }
        }

        /// <summary>
        /// Thrown side of the tubular spin. The player starts the attack from the partner's
        /// position, sticks to the partner during Antic, then flies forward on Delivery and lands
        /// or bounces back. A 5 s limit applies.
        /// </summary>
        public void StateTubularSpinThrown(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    CanBeHurt = false;
                    CurrentPlayerAttack = _tubularSpin;

                    // The attack is started here directly, with HomingDataType.Normal and true.
                    StartAttack(CurrentAttack, HomingDataType.Normal, true);

                    if (_tubularSpinThrownPartner != null)
                    {
                        // The player is placed 0.1 above the partner in Y and copies the partner's
                        // facing.
                        Position = _tubularSpinThrownPartner.Position.WithY(_tubularSpinThrownPartner.Position.Y + 0.1f);
                        HorizontalFlipped = _tubularSpinThrownPartner.HorizontalFlipped;

                        // The TeamAttacks stat is counted only when the partner uses a different
                        // save.
                        if (_tubularSpinThrownPartner.CurrentSave != CurrentSave)
                        {
                            StatsManagerBase.Singleton.IncrementStatForSave(CurrentSave, (int)GameStatsID.TeamAttacks, 1f);
                        }
                    }

                    _attackLoopTimer = null;
                    _localTimer = 5f;
                    break;

                case FSM.StateStep.Tick:
                    _localTimer -= deltaTime;

                    // Only the side with authority ends the state, when the partner is gone or the
                    // 5 s have run out.
                    if (HasAuthority && (_tubularSpinThrownPartner == null || _localTimer <= 0))
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        return;
                    }
                    
                    // The attack state before UpdateAttack is recorded so that the step from Antic
                    // to Delivery on this tick can be detected below.
                    bool wasInAicPhase = _currentAttackState == AttackStates.Antic;
                    UpdateAttack(deltaTime);

                    if (Animator.CurrentAnimationName == CurrentAttack.Anim && _tubularSpinThrownPartner != null)
                    {
                        // While the main animation plays, the player tracks the partner: 0.1 below
                        // the partner's Y on frames 1 and 2, and 0.1 above on every other frame.
                        int currentFrameID = Animator.CurrentFrameID;
                        if (currentFrameID == 1 || currentFrameID == 2)
                        {
                            Position = _tubularSpinThrownPartner.Position.WithY(_tubularSpinThrownPartner.Position.Y - 0.1f);
                        }
                        else
                        {
                            Position = _tubularSpinThrownPartner.Position.WithY(_tubularSpinThrownPartner.Position.Y + 0.1f);
                        }
                    }

                    // On the tick Delivery starts, the attack's speed is applied in the facing
                    // direction. If deceleration is 0, MaxSpeed equals that speed, so it stays
                    // constant; otherwise MaxSpeed is zero. The player is also shifted forward by
                    // TubularSpinProjectileOffsetX.
                    if (wasInAicPhase && _currentAttackState == AttackStates.Delivery)
                    {
                        BodyComponent.Displacement.Speed = new Vector3(CurrentAttack.Displacement.Speed * HorizontalValue, 0, 0);
                        BodyComponent.Displacement.MaxSpeed = CurrentAttack.Displacement.Deceleration == 0 ? BodyComponent.Displacement.Speed : Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = new Vector3(CurrentAttack.Displacement.Deceleration, 0, 0);
                        Position = Position.WithX(Position.X + GameSettings.Singleton.TubularSpinProjectileOffsetX * HorizontalValue);

                        // After the shift, the player is pushed out of walls and tested against
                        // the camera bounds. If there was any camera collision, the corrected body
                        // position is copied back.
                        if (Scene2d.Active != null && Scene2d.Active.CurrentCamera != null)
                        {
                            RepositionOutsideWalls(this);
                            
                            BodyComponent.DoCameraCollision(Scene2d.Active.CurrentCamera.GetCollisionBounds());
                            if (BodyComponent.CameraCollision.Length() != 0)
                            {
                                Position = BodyComponent.Position;
                            }
                        }
                    }

                    // The spin ends in either of two ways. One is landing, during Delivery or
                    // during Antic with no partner. The other is a stop on the authority side,
                    // where speed and max speed are both zero during Delivery. Either way, motion
                    // is reset to gravity only, recovery starts and landing dust is spawned.
                    if ((IsOnGround && (_currentAttackState == AttackStates.Delivery || (_tubularSpinThrownPartner == null && _currentAttackState == AttackStates.Antic))) || (HasAuthority && BodyComponent.Displacement.Speed == Vector3.Zero && BodyComponent.Displacement.MaxSpeed == Vector3.Zero && _currentAttackState == AttackStates.Delivery))
                    {
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        OnAttackRecoveryStart();
                        PlayAnimation("FlyingguillotineRecovery");

                        FX dust = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true) as FX;
                        dust.PlayAnimation("DustJumpLanding");
                        dust.HorizontalFlipped = HorizontalFlipped;
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;

                case FSM.StateStep.Destructor:
                    // Hurtability is restored and the partner link is dropped on every exit.
                    CanBeHurt = true;
                    _tubularSpinThrownPartner = null;
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);

            // This runs after BaseStateAttack has moved the body. If the player is not frozen, is
            // still in the loop animation, and is blocked in X by the camera or playfield or did
            // not move at all, the player bounces back. The horizontal impulse is reversed with
            // −HorizontalValue, and MaxSpeed X follows the same zero-deceleration rule as
            // Delivery.
            if (stateStep == FSM.StateStep.PostTick)
            {
                if (!IsFrozen)
                {
                    if (BodyComponent.CameraCollision.X != 0 || BodyComponent.PlayfieldCollision.X != 0 || BodyComponent.Position == BodyComponent.PreviousPosition)
                    {
                        if (Animator.CurrentAnimationName == CurrentAttack.AnimLoop)
                        {
                            PlayAnimation("TubularspinThrownBouncebackloop");
                            BodyComponent.Displacement.Speed = new Vector3(GameSettings.Singleton.TubularSpinBounceHorizontalImpulse.Speed * -HorizontalValue, 0, GameSettings.Singleton.TubularSpinBounceVerticalImpulse.Speed);
                            BodyComponent.Displacement.MaxSpeed = new Vector3(GameSettings.Singleton.TubularSpinBounceHorizontalImpulse.Deceleration == 0 ? BodyComponent.Displacement.Speed.X : 0, 0, GravityMaxSpeed);
                            BodyComponent.Displacement.Acceleration = new Vector3(GameSettings.Singleton.TubularSpinBounceHorizontalImpulse.Deceleration, 0, GameSettings.Singleton.TubularSpinBounceVerticalImpulse.Deceleration);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Special attack. Each Tick, non-boss enemies inside VacuumRadius are pulled toward the
        /// player. Once UpdateAttack returns true, the attack is forced into Recovery.
        /// </summary>
        protected virtual void StateSpecialAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _specialAttack;

                    // The frame-hold flag is set before StartSpecialActivation is called.
                    _specialActivationCanHoldFrame = true;
                    StartSpecialActivation();
                    break;

                case FSM.StateStep.Tick:
                    UpdateSpecialAttackMovement();

                    // The vacuum runs only when both radius and force are positive.
                    if (CurrentPlayerAttack.VacuumRadius > 0 && CurrentPlayerAttack.VacuumForce > 0)
                    {
                        // Squared distances are compared so that no square root is needed.
                        // Example: radius 3 gives 9, so an enemy 2 away (4) is pulled and one
                        // exactly 3 away (9) is not, because the test is strict.
                        float distanceToVacuumSquared = CurrentPlayerAttack.VacuumRadius * CurrentPlayerAttack.VacuumRadius;
                        IReadOnlyList<GameObject2d> enemies = Scene.GetGameObjectsOfType<Enemy>();

                        foreach (GameObject2d genericEnemy in enemies)
                        {
                            Enemy enemy = (Enemy)genericEnemy;
                            if (enemy is Boss)
                            {
                                continue;
                            }

                            float squaredDistance = Vector3.DistanceSquared(Position, enemy.Position);
                            // Inactive enemies, enemies with a disabled body, dead enemies and
                            // enemies that cannot be vacuum targets are skipped, as well as any
                            // outside the radius.
                            if (!enemy.Active || !enemy.BodyComponent.Enabled || enemy.IsDead || !enemy.CanBeVacuumTarget || !(squaredDistance < distanceToVacuumSquared))
                            {
                                continue;
                            }

                            // The direction points from the enemy toward the player.
                            // NormalizedOrZero gives a zero pull when both stand on the same
                            // point.
                            Vector3 direction = ParisMath.NormalizedOrZero(Position - enemy.Position);
                            enemy.BodyComponent.PlayfieldPassiveSpeed = direction * CurrentPlayerAttack.VacuumForce;
                        }
                    }

                    if (UpdateAttack(deltaTime))
                    {
                        _currentAttackState = AttackStates.Recovery;
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;

                case FSM.StateStep.Destructor:
                    // The trail and the tinted flash are stopped on exit.
                    _trail.Stop();
                    StopTintedFlashEffect();
                    break;
            }
            BaseStateAttack(stateStep, deltaTime, false);
        }

        /// <summary>
        /// Shoulder bash. It shows spark effects through start, loop and end phases. The spark type
        /// is HardBrake when the player is flipped and Sprint otherwise. A one-time dust effect
        /// appears 0.07 s in.
        /// </summary>
        public virtual void StateShoulderBashAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _shoulderBashAttack;
                    _localTimer = 0.07f;
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);
                    break;

                case FSM.StateStep.Tick:
                    // The timer only counts down while positive, so the dust spawns once, on the
                    // tick it reaches zero, and only when not on a vehicle.
                    if (_localTimer > 0)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0 && VehicleType == VehicleType.None)
                        {
                            FX dust = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false, true) as FX;
                            dust.PlayAnimation("Slideattackdust");
                            dust.HorizontalFlipped = HorizontalFlipped;
                        }
                    }

                    // In Recovery, only gravity max speed is kept, and acceleration switches to
                    // walk and gravity values, as in the sandwich attack.
                    if (_currentAttackState == AttackStates.Recovery)
                    {
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(CurrentWalkAcceleration, GravityAcceleration);
                    }

                    // The loop spark is spawned only while _fsm.HasChanged is false.
                    if (!_fsm.HasChanged)
                    {
                        SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;

                case FSM.StateStep.Destructor:
                    // The end-phase spark is spawned on every exit, with the same flip-based type.
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
                    break;
            }
            BaseStateAttack(stateStep, deltaTime);
        }
    }
}
