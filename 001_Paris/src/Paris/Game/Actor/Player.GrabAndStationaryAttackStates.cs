/*
 * Implements the player's grab states and its ground combo attack states as finite-state-machine
 * handlers, each switching on the step it is given (Constructor, Tick, PostTick, Destructor). When
 * the grab state has authority, it turns the input direction into a throw or suplex, a slam, a
 * toss, or an abort against a target that is too strong, sets up the victim's reaction and network
 * messages, and then moves to the matching follow-up state. The follow-up states set
 * CurrentPlayerAttack, play one animation and return to movement when it ends. BaseStateAttack is
 * the shared attack loop. Each stationary attack handler first sets CurrentPlayerAttack in its own
 * switch and then calls BaseStateAttack, so StartAttack runs on the attack that was just chosen.
 * State passes between handlers through shared fields: _grabTarget, _grabAbortTarget,
 * SyncedReactionTarget, CurrentPlayerAttack and _attackMovementState.
 */
using Microsoft.Xna.Framework;
using CalteRia.Game.Data;
using CalteRia.Physic;
using CalteRia.GameObject;
using System;
using CalteRia.Game;
using CalteRia;
using CalteRia.Messaging;
using CalteRia.System.Networking;
using Paris.System.FSM;
using Newtonsoft.Json;
using CalteRia.Gameplay;
using Paris.Game.HUD;
using Paris.Game.Damage;
using Paris.Game.Data;
using CalteRia.Damage;
using Paris.Game.System;
using CalteRia.Audio;
using Paris.Game.Combat;
using Helpshift;
using System.Security.Cryptography;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, IHealthBlink
    {
        /// <summary>
        /// Grab handler. The attack branches in Tick read _grabTarget without a null check, so they
        /// rely on it holding the grabbed character while this state is active. The Destructor
        /// picks how the grab ends from the state the machine is moving to.
        /// </summary>
        public void StateGrab(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // StartGrab runs before the speed reset, so the lines below override any
                        // speed it leaves behind.
                        StartGrab();

                        // Stop all movement
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        // The X and Y speed caps become zero, and only the Z cap keeps the gravity
                        // limit, so the player cannot drift sideways while holding the target.
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

                        PlayAnimation("Grab", false);
                    }
                    break;
                // In every attack outcome below, `break` leaves the whole switch, not just the if,
                // so the inactive-target check at the end of Tick is skipped on that frame.
                case FSM.StateStep.Tick:
                    {
                        // Only the instance with authority turns attack input into a grab move.
                        // The else branch runs whenever this test fails, and that includes
                        // instances without authority.
                        if (HasAuthority && ShouldAttack())
                        {
                            // Direction classification: a zero direction, or one whose X is
                            // nonzero and at least as large as Y, throws; e.g. (0.7, -0.7) throws.
                            // A direction where Y is larger, such as (0.2, -0.9), slams when Y < 0
                            // and tosses when Y > 0. Every direction falls into exactly one of
                            // these cases.
                            Vector2 direction = GetDirection();

                            // Simple attack (throw or suplex)
                            if (direction == Vector2.Zero || (direction.X != 0 && Math.Abs(direction.X) >= Math.Abs(direction.Y)))
                            {
                                // Test weak enough victim
                                if (!_grabTarget.IsWeakEnoughToBeGrabbed)
                                {
                                    // The target is stored for StateGrabAbort, which pushes it
                                    // away, and the CanReplicate value is recorded with it.
                                    // StateGrabAbort's Destructor clears both.
                                    _grabAbortTarget = _grabTarget;
                                    _replicateGrabAbortTarget = CanReplicate;
                                    _fsm.ChangeState((byte)PlayerStates.GrabAbort);
                                    break;
                                }


                                // Facing changes only when X is nonzero. The two moves map it in
                                // opposite ways: pushing right (X > 0) sets HorizontalFlipped for
                                // a suplex but clears it for a throw.
                                if (direction.X != 0)
                                {
                                    HorizontalFlipped = HasSuplex ? direction.X > 0 : direction.X < 0;
                                }

                                // Resync horizontal position
                                _grabTarget.Position = new Vector3(Position.X, Position.Y - 1, Position.Z);

                                // Generate damage info
                                var damageInfo = HasSuplex ? _suplexAttack.GenerateDamageInfo(this) : _shoulderThrowAttack.GenerateDamageInfo(this);
                                // The hit depth is taken from the victim's first vulnerability
                                // box, not from the attack data.
                                damageInfo.Depth = _grabTarget.Get3DVulnerabilityBoxDepth(0);

                                if (IsInRadicalMode)
                                {
                                    // Radical mode scales the generated damage; e.g. 10 damage
                                    // with a multiplier of 1.5 becomes 15. The slam branch applies
                                    // the same scaling.
                                    damageInfo.SetDamage(null, damageInfo.Damage * GameSettings.Singleton.RadicalModeDmgMultiplier);
                                }

                                float throwDirection = 0;

                                if (HasSuplex)
                                {
                                    // The suplex direction comes from facing alone: flipped gives
                                    // -1, otherwise 1. With the mapping above, pushing right gives
                                    // -1.
                                    throwDirection = HorizontalFlipped ? -1 : 1;

                                    // Start suplex
                                    _grabTarget.StartSuplexed(throwDirection, damageInfo);
                                }
                                else
                                {
                                    // The throw uses the raw input X when it is nonzero. That
                                    // value is not normalized, so an analog 0.6 is passed as 0.6.
                                    // With no X input it falls back to HorizontalValue.
                                    throwDirection = direction.X == 0 ? HorizontalValue : direction.X;

                                    // Throw
                                    _grabTarget.StartThrown(this, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), throwDirection, _shoulderThrowAttack.KnockdownHorizontalImpulse, _shoulderThrowAttack.KnockdownVerticalImpulse, ImpulseFactors, new Impulse(0f, 0f), damageInfo);
                                }

                                // Network messages go out only while connected. They carry the
                                // same direction and the same spawn point (0.1 below the player's
                                // Y) that the victim was started with.
                                if (NetworkManagerBase.Singleton.IsConnected)
                                {
                                    if (HasSuplex)
                                    {
                                        SendMessage(this, (int)GameNetworkMessageType.CharacterSuplexed, new CharacterThrownExtraInfo(_grabTarget, new Vector2(throwDirection, 0), new Vector3(Position.X, Position.Y - 0.1f, Position.Z), _suplexAttack), true);
                                    }
                                    else
                                    {
                                        SendMessage(this, (int)GameNetworkMessageType.CharacterThrown, new CharacterThrownExtraInfo(_grabTarget, new Vector2(throwDirection, 0), new Vector3(Position.X, Position.Y - 0.1f, Position.Z), _shoulderThrowAttack), true);
                                    }
                                }

                                // Send throw message
                                MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.CharacterThrown, new CharacterThrownExtraInfo(_grabTarget, new Vector2(throwDirection, 0), new Vector3(Position.X, Position.Y - 0.1f, Position.Z), _shoulderThrowAttack), false);

                                // Only the suplex records SyncedReactionTarget. The StateSuplex
                                // Destructor clears it again, and the plain throw never sets it.
                                if (HasSuplex)
                                {
                                    SyncedReactionTarget = _grabTarget;
                                    _fsm.ChangeState((byte)PlayerStates.Suplex);
                                }
                                else
                                {
                                    _fsm.ChangeState((byte)PlayerStates.Throw);
                                }
                                break;
                            }
                            else if (Math.Abs(direction.Y) > Math.Abs(direction.X))
                            {
                                // Up
                                if (direction.Y < 0)
                                {
                                    // Test weak enough victim
                                    if (!_grabTarget.IsWeakEnoughToBeGrabbed)
                                    {
                                        _grabAbortTarget = _grabTarget;
                                        _replicateGrabAbortTarget = CanReplicate;
                                        _fsm.ChangeState((byte)PlayerStates.GrabAbort);
                                        break;
                                    }

                                    // Start slammed
                                    var damageInfo = _flingSlamAttack.GenerateDamageInfo(this);
                                    damageInfo.Depth = _grabTarget.Get3DVulnerabilityBoxDepth(0);

                                    if (IsInRadicalMode)
                                    {
                                        damageInfo.SetDamage(null, damageInfo.Damage * GameSettings.Singleton.RadicalModeDmgMultiplier);
                                    }

                                    // HasCustomSlam chooses the victim's alternate slam reaction,
                                    // which receives IsCustomSlamThrowingEnemy.
                                    if (HasCustomSlam)
                                    {
                                        _grabTarget.StartCustomSlammed(damageInfo, IsCustomSlamThrowingEnemy);
                                    }
                                    else
                                    {
                                        _grabTarget.StartSlammed(damageInfo);
                                    }

                                    if (NetworkManagerBase.Singleton.IsConnected)
                                    {
                                        // The slam message carries only the target. Unlike the
                                        // throw message, it has no direction or position.
                                        SendMessage(this, (int)GameNetworkMessageType.CharacterSlammed, new GameObjectNetworkMessageExtraInfo(_grabTarget), true);
                                    }

                                    // The slam records SyncedReactionTarget, and the StateSlam
                                    // Destructor clears it.
                                    SyncedReactionTarget = _grabTarget;
                                    _fsm.ChangeState((byte)PlayerStates.Slam);
                                    break;
                                }
                                // Down
                                else if (direction.Y > 0)
                                {
                                    // Test weak enough victim
                                    if (!_grabTarget.IsWeakEnoughToBeGrabbed)
                                    {
                                        _grabAbortTarget = _grabTarget;
                                        _replicateGrabAbortTarget = CanReplicate;
                                        _fsm.ChangeState((byte)PlayerStates.GrabAbort);
                                        break;
                                    }

                                    // Start tossed
                                    _grabTarget.StartTossed();

                                    if (NetworkManagerBase.Singleton.IsConnected)
                                    {
                                        SendMessage(this, (int)GameNetworkMessageType.CharacterTossed, new GameObjectNetworkMessageExtraInfo(_grabTarget), true);
                                    }

                                    _fsm.ChangeState((byte)PlayerStates.Toss);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // This branch is reached without attack input, or on an instance
                            // without authority. A special attack has priority over a backflip.
                            // The `break` runs even if TryStartAttack fails, which skips the
                            // inactive-target check.
                            if (ShouldSpecialAttack())
                            {
                                // With a mutation applied, StartMutationAttack handles the state
                                // itself and this handler makes no ChangeState call. Without a
                                // mutation, the handler moves to SpecialAttack directly.
                                if (IsMutationApplied)
                                {
                                    if (TryStartAttack(_mutation.SpecialAttack))
                                    {
                                        StartMutationAttack(_mutation.SpecialAttack);
                                    }
                                }
                                else
                                {
                                    if (TryStartAttack(_specialAttack))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.SpecialAttack);
                                    }
                                }
                                break;
                            }
                            else if (ShouldBackflip())
                            {
                                // The backflip or roundoff takes the current input direction.
                                Vector2 direction = GetDirection();

                                DoBackflipOrRoundoff(direction);
                                break;
                            }
                        }

                        // This is reached only on frames that started no move. If the held target
                        // has become inactive, the grab is dropped back to Idle.
                        if (_grabTarget != null && !_grabTarget.Active)
                        {
                            _fsm.ChangeState((byte)PlayerStates.Idle);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        // Moving to any of the four follow-up states ends the grab as a normal
                        // victim reaction. Any other next state counts as the attacker being
                        // interrupted, and that includes GrabAbort, Idle, SpecialAttack and
                        // backflip states.
                        if (_fsm.NextState == (byte)PlayerStates.Throw || _fsm.NextState == (byte)PlayerStates.Slam || _fsm.NextState == (byte)PlayerStates.Toss || _fsm.NextState == (byte)PlayerStates.Suplex)
                        {
                            StopGrab(StopGrabReason.VictimNormalReaction);
                        }
                        else
                        {
                            StopGrab(StopGrabReason.AttackerInterrupted);
                        }

                        // Buffered inputs are cleared when leaving the grab, so input pressed
                        // during it does not carry into the next state.
                        ClearActionBackBuffers();
                    }
                    break;
            }
        }

        /// <summary>
        /// Recoil after trying to throw a target that is not weak enough. The player and the target
        /// are pushed apart, and a hit effect is spawned as if a hit had landed.
        /// </summary>
        public void StateGrabAbort(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                default:
                    {
                    }
                    break;
                case FSM.StateStep.Constructor:
                    {
                        PlayAnimation("HitstunDizzyEnd", false);

                        // The speed is reset before the pushback is set up, so the pushback starts
                        // from rest.
                        BodyComponent.Displacement.ResetSpeed();

                        // The player is pushed against its facing: with a HorizontalValue of 1,
                        // the impulse points along -X. The target is pushed along +HorizontalValue
                        // further down, so the two separate.
                        InitializePushback(GameSettings.Singleton.WeakGrabAbortPushbackImpulse, Vector3.UnitX * -HorizontalValue);
                        ApplyPushback(_grabAbortTarget);

                        // Generate fake hit detection
                        var frame = Animator.AnimationData.Animations[Animator.GetAnimationByName("Grab")].Frames[0];
                        Rectangle box = Animator.TransformBox(frame.VulnerabilityBoxes[0].Box);

                        // The overlap is a 1x1 rectangle at the box's vertical middle: on its left
                        // edge when flipped, on its right edge otherwise. For example, a box at
                        // X=100, Y=40, W=20, H=30 gives (120, 55) when not flipped and (100, 55)
                        // when flipped.
                        AttackResultEx attackResult = new AttackResultEx(_grabAbortTarget, null)
                        {
                            Victim = _grabAbortTarget,
                            Result = (int)CalteRia.Damage.AttackResultType.Hit,
                            Overlap = HorizontalFlipped ? new Rectangle(box.X, box.Y + box.Height / 2, 1, 1) : new Rectangle(box.X + box.Width, box.Y + box.Height / 2, 1, 1),
                            Normal = Vector3.UnitX * HorizontalValue
                        };

                        // Only the target's pushback is guarded against a null _grabAbortTarget.
                        // Its normal is +HorizontalValue, the opposite of the player's impulse.
                        if (_grabAbortTarget != null)
                        {
                            _grabAbortTarget.InitializePushback(GameSettings.Singleton.WeakGrabAbortPushbackImpulse, attackResult.Normal);
                            _grabAbortTarget.ApplyPushback(this);
                        }

                        // The hit effect uses the overlap and normal built above, and the block
                        // sound plays with it.
                        attackResult.SpawnHitFX();

                        AudioManager.Singleton.PlaySound(BlockSound, -1);

                        // The grab trigger timer restarts, and heavy-attack charging is set up so
                        // CheckHeavyAttack can run from Tick.
                        _grabTriggerTimer = 0;
                        SetupCheckHeavyAttack();
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // Every handler in this file repeats the same order: StartSprintCheck,
                        // then UpdateSprintCheck with this frame's movement, and later
                        // DoSprintCheck.
                        StartSprintCheck();
                        bool moving = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, moving);

                        // Update CheckHeavyAttack
                        if (Animator.Finished && !CheckHeavyAttack(deltaTime) && !DoSprintCheck(moving))
                        {
                            SelectMovementState();
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        // The abort target and its replication flag are set by StateGrab for one
                        // recoil only, so both are cleared on exit.
                        _grabAbortTarget = null;
                        _replicateGrabAbortTarget = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Follow-up to a plain throw from StateGrab. The victim's thrown reaction was already
        /// started there, so this handler only plays the attacker's side.
        /// </summary>
        public void StateThrow(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                default:
                    {
                    }
                    break;
                case FSM.StateStep.Constructor:
                    {
                        CurrentPlayerAttack = _shoulderThrowAttack;

                        // Do shoulder throw animation
                        PlayAnimation(_shoulderThrowAttack.Anim, false);

                        // EnemiesThrown counts entries into this state. A suplex does not add to
                        // it.
                        EnemiesThrown += 1;
                        AudioManager.Singleton.PlaySound(CharacterInfo.ShoulderThrowSound, -1);
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        StartSprintCheck();
                        bool moving = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, moving);

                        // Only the authority instance leaves the state. Others keep ticking here
                        // until a state change reaches them from elsewhere.
                        if (Animator.Finished && HasAuthority && !CheckHeavyAttack(deltaTime) && !DoSprintCheck(moving))
                        {
                            SelectMovementState();
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        // CurrentPlayerAttack is set only for the length of this state.
                        CurrentPlayerAttack = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Set once the finished slam has turned the player, so a state held past the animation's
        /// end turns only once.
        /// </summary>
        private bool _slamTurnedAround;

        /// <summary>
        /// Follow-up to the slam from StateGrab. It is virtual, so a subclass can replace the slam
        /// behaviour.
        /// </summary>
        public virtual void StateSlam(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                default:
                    {
                    }
                    break;
                case FSM.StateStep.Constructor:
                    {
                        CurrentPlayerAttack = _flingSlamAttack;
                        // The turn flag is reset on every entry, so each slam turns the player
                        // once.
                        _slamTurnedAround = false;

                        // Do fling & slam animation
                        PlayAnimation(_flingSlamAttack.Anim, false);

                        // The slam is announced on the local message system as the "FlingSlam"
                        // player action.
                        MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo("FlingSlam"), false);
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        StartSprintCheck();
                        bool moving = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, moving);

                        // Once the animation has finished, facing flips on the first such tick
                        // only, even if the state is held for several ticks. The flip also happens
                        // on instances without authority.
                        if (Animator.Finished)
                        {
                            // Rotate player in the opposite direction, once
                            if (!_slamTurnedAround)
                                HorizontalFlipped = !HorizontalFlipped;
                            _slamTurnedAround = true;

                            // Leaving the state is limited to authority, as in the throw handler.
                            if (HasAuthority && !CheckHeavyAttack(deltaTime) && !DoSprintCheck(moving))
                            {
                                SelectMovementState();
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        CurrentPlayerAttack = null;
                        // This clears the SyncedReactionTarget that StateGrab set for the slam.
                        SyncedReactionTarget = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Follow-up to the toss from StateGrab. It mirrors the slam handler but has no turn-around
        /// and no synced target.
        /// </summary>
        public void StateToss(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                default:
                    {
                    }
                    break;
                case FSM.StateStep.Constructor:
                    {
                        CurrentPlayerAttack = _flingTossAttack;

                        // Do fling & toss animation
                        PlayAnimation(_flingTossAttack.Anim, false);

                        // The toss is announced on the local message system as the "FlingToss"
                        // player action.
                        MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo("FlingToss"), false);
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        StartSprintCheck();
                        bool moving = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, moving);

                        if (Animator.Finished && HasAuthority && !CheckHeavyAttack(deltaTime) && !DoSprintCheck(moving))
                        {
                            SelectMovementState();
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        CurrentPlayerAttack = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Follow-up to the suplex from StateGrab. It reuses the shoulder-throw sound but does not
        /// add to EnemiesThrown.
        /// </summary>
        public void StateSuplex(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                default:
                    {
                    }
                    break;
                case FSM.StateStep.Constructor:
                    {
                        CurrentPlayerAttack = _suplexAttack;

                        // Do suplex animation
                        PlayAnimation(_suplexAttack.Anim, false);

                        AudioManager.Singleton.PlaySound(CharacterInfo.ShoulderThrowSound, -1);
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        StartSprintCheck();
                        bool moving = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, moving);

                        if (Animator.Finished && HasAuthority && !CheckHeavyAttack(deltaTime) && !DoSprintCheck(moving))
                        {
                            SelectMovementState();
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        CurrentPlayerAttack = null;
                        // This clears the SyncedReactionTarget that StateGrab set for the suplex.
                        SyncedReactionTarget = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared attack loop. Callers must set CurrentPlayerAttack in their own Constructor step
        /// before calling this, because StartAttack and the follow-up lookup read it. Tick handles
        /// heavy-attack charging, combo follow-ups, jump, taunt, special-attack and backflip
        /// cancels, movement tracking and the end of the attack. enableInterruptWithBackflip can
        /// turn off only the backflip cancel.
        /// </summary>
        public void BaseStateAttack(FSM.StateStep stateStep, float deltaTime, bool enableInterruptWithBackflip = true)
        {
            switch (stateStep)
            {
                default:
                    {
                    }
                    break;
                case FSM.StateStep.Constructor:
                    {
                        StartAttack(CurrentPlayerAttack, HomingDataType.Normal);
                        SetupCheckHeavyAttack();

                        // The attack starts as InitiallyMoving only when the sign of the input X
                        // equals HorizontalValue. For example, facing 1 with X = 0.5 gives
                        // InitiallyMoving, while X = 0 or -0.5 gives InitiallyNotMoving.
                        _attackMovementState = Math.Sign(GetDirection().X) == HorizontalValue ? AttackMovementType.InitiallyMoving : AttackMovementType.InitiallyNotMoving;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (HasAuthority)
                        {
                            HandleDeflect();

                            // On the ground, a charged heavy attack takes over. The flag records
                            // whether any finisher came just before, and `return` skips
                            // UpdateAttack for this tick.
                            if (!IsInAerialAttack && CheckHeavyAttack(deltaTime, false, _fsm.IsInState((byte)PlayerStates.SpecialAttack)))
                            {
                                _forceHeavyAttackFullyCharged = _fsm.PreviousState == (byte)PlayerStates.MovingAttackFinisher || _fsm.PreviousState == (byte)PlayerStates.StationaryAttackFinisher || _fsm.PreviousState == (byte)PlayerStates.AerialAttackFinisher;
                                return;
                            }

                            // In the air, heavy attack is checked only when not in a double jump,
                            // with the aerial flag set.
                            if (IsInAerialAttack && !_isDoubleJump && CheckHeavyAttack(deltaTime, true))
                            {
                                return;
                            }
                        }

                        // UpdateAttack runs on every instance, with or without authority. Its
                        // result decides the end-of-attack handling at the bottom.
                        bool canTerminate = UpdateAttack(deltaTime, HomingDataType.Normal);

                        // Without authority this stays false, so the final DoSprintCheck is always
                        // given false.
                        bool moving = false;

                        if (HasAuthority)
                        {

                            Vector2 direction = GetDirection();
                            int directionSign = Math.Sign(direction.X);

                            bool movingTowardsDirection = directionSign == HorizontalValue;

                            // The next combo attack follows the current attack's chain: the moving
                            // branch when input points the way the player faces, the stationary
                            // branch otherwise, including no input.
                            var nextAttack = movingTowardsDirection ? CurrentPlayerAttack.NextMovingAttack : CurrentPlayerAttack.NextStationaryAttack;

                            // Update backkick attack option
                            if (!SettingsSaveGame.StaticAutoBackAttack && CurrentPlayerAttack != _backKickAttack && directionSign != 0 && directionSign != HorizontalValue && OnGround && !IsMutationApplied)
                            {
                                nextAttack = _backKickAttack;
                            }

                            // The attack counts as over when all of these hold: the player is not
                            // frozen, the current damage info has hit or is null (null counts as
                            // hit through `?? true`), the player is not in SpecialAttack, and the
                            // phase is Delivery or Recovery.
                            bool isAttackOver = HasAuthority && !IsFrozen && (_currentAttackDamageInfo?.HasHit ?? true) && !_fsm.IsInState((byte)PlayerStates.SpecialAttack) && (_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery);

                            // First test recoveryleft
                            bool attackFollowupAvailable = isAttackOver && nextAttack != null;

                            // Update jump cancellation
                            if (IsFrozen && IsActionBackBufferActive(ActionBackBuffers.Jump) && CurrentPlayerAttack.IsJumpCancellable && !_isDoubleJump)
                            {
                                // While frozen with a buffered jump on a jump-cancellable attack,
                                // slot 2 of _actionBackBuffers is advanced by deltaTime.
                                _actionBackBuffers[2] += deltaTime;
                            }

                            // A jump cancel needs the attack to be over, the attack to allow jump
                            // cancelling, and no double jump.
                            if (isAttackOver && CurrentPlayerAttack.IsJumpCancellable && !_isDoubleJump && ShouldJump())
                            {
                                _fsm.ChangeState((byte)PlayerStates.Jump);
                                break;
                            }

                            bool shouldAttack = attackFollowupAvailable && ShouldAttack();

                            // Enable AttacksFollowupsOnNextFrame
                            if (!shouldAttack && canTerminate)
                            {
                                if (attackFollowupAvailable && ShouldAttack())
                                {
                                    shouldAttack = true;
                                }
                            }

                            if (shouldAttack)
                            {
                                // Override if back kick is desired during back attack
                                if (ShouldDoBackKickAttack())
                                {
                                    nextAttack = _backKickAttack;
                                }

                                // Do attack
                                if (TryStartAttack((PlayerAttackStats)nextAttack))
                                {
                                    if (IsMutationApplied)
                                    {
                                        StartMutationAttack((PlayerAttackStats)nextAttack);
                                    }
                                    else if (nextAttack.Name.EndsWith("StationaryAttack1"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.StationaryAttack);
                                    }
                                    else if (nextAttack.Name.EndsWith("StationaryAttack2"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.StationaryAttack2);
                                    }
                                    else if (nextAttack.Name.EndsWith("StationaryAttack3"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.StationaryAttack3);
                                    }
                                    else if (nextAttack.Name.EndsWith("StationaryAttack4"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.StationaryAttack4);
                                    }
                                    else if (nextAttack.Name.EndsWith("StationaryAttackFinisher"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.StationaryAttackFinisher);
                                    }
                                    else if (nextAttack.Name.EndsWith("MovingAttack1"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.MovingAttack);
                                    }
                                    else if (nextAttack.Name.EndsWith("MovingAttack2"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.MovingAttack2);
                                    }
                                    else if (nextAttack.Name.EndsWith("MovingAttack3"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.MovingAttack3);
                                    }
                                    else if (nextAttack.Name.EndsWith("MovingAttack4"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.MovingAttack4);
                                    }
                                    else if (nextAttack.Name.EndsWith("MovingAttackFinisher"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.MovingAttackFinisher);
                                    }
                                    else if (nextAttack.Name.EndsWith("AerialAttack1"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.AerialAttack);
                                    }
                                    else if (nextAttack.Name.EndsWith("AerialAttack2"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.AerialAttack2);
                                    }
                                    else if (nextAttack.Name.EndsWith("AerialAttack3"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.AerialAttack3);
                                    }
                                    else if (nextAttack.Name.EndsWith("AerialAttackFinisher"))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.AerialAttackFinisher);
                                    }
                                    else if (nextAttack.Name.EndsWith("PlayerBackKick"))
                                    {
                                        // Back attack
                                        _fsm.ChangeState((byte)PlayerStates.BackKickAttack);
                                    }
                                }
                                // This `break` runs whether or not the follow-up started, so
                                // movement tracking and end-of-attack handling are skipped for
                                // this tick.
                                break;
                            }

                            if (IsOnGround)
                            {
                                // Ground cancels are allowed only in the Delivery or Recovery
                                // phase of a non-aerial attack.
                                bool canCancelGroundAttack = !IsInAerialAttack && (_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery);

                                // Taunt cancellation
                                if (canCancelGroundAttack && isAttackOver && ShouldTaunt() && CanUseRadicalMode)
                                {
                                    _fsm.ChangeState((byte)PlayerStates.Taunt);
                                    break;
                                }

                                bool shouldSpecialAttack = isAttackOver && ShouldSpecialAttack();

                                // Special attack cancellation
                                if (canCancelGroundAttack && shouldSpecialAttack)
                                {
                                    // With a mutation, StartMutationAttack drives the state.
                                    // Otherwise the handler moves to SpecialAttack. The `break`
                                    // runs either way.
                                    if (IsMutationApplied)
                                    {
                                        if (TryStartAttack(_mutation.SpecialAttack))
                                        {
                                            StartMutationAttack(_mutation.SpecialAttack);
                                        }
                                    }
                                    else if (TryStartAttack(_specialAttack))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.SpecialAttack);
                                    }
                                    break;
                                }
                            }
                            else if (IsMutationApplied)
                            {
                                // In the air with a mutation, the special attack is tried without
                                // the attack-over or phase checks used elsewhere.
                                if (ShouldSpecialAttack())
                                {
                                    if (TryStartAttack(_mutation.SpecialAttack))
                                    {
                                        StartMutationAttack(_mutation.SpecialAttack);
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                bool canCancelAerialAttack = IsInAerialAttack && (_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery);
                                // In the air without a mutation, the special cancel becomes the
                                // super dive kick, which needs _hasUnlockedSpecialAttackAir as
                                // well as the attack being over.
                                bool shouldSpecialAttackAir = isAttackOver && _hasUnlockedSpecialAttackAir && ShouldSpecialAttack();

                                // Aerial special attack cancellation
                                if (canCancelAerialAttack && shouldSpecialAttackAir)
                                {
                                    if (TryStartAttack(_superDiveKickAttack))
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.SuperDiveKick);
                                    }
                                    break;
                                }
                            }

                            // Backflip cancellation
                            bool canBackflip = enableInterruptWithBackflip && HasAuthority && !IsFrozen && !IsInAerialAttack;

                            if (IsFrozen && IsActionBackBufferActive(ActionBackBuffers.Backflip))
                            {
                                // While frozen with a buffered backflip, slot 3 of
                                // _actionBackBuffers is advanced by deltaTime.
                                _actionBackBuffers[3] += deltaTime;
                            }

                            if (canBackflip && ShouldBackflip())
                            {
                                DoBackflipOrRoundoff(direction);
                                break;
                            }

                            // Update movement during attack
                            moving = direction != Vector2.Zero;

                            // Movement tracking transitions. Starting from InitiallyMoving:
                            // releasing gives FirstTimeNotMoving, which holds until input returns;
                            // pressing again gives FirstTimeMoving, then Moving on the next moving
                            // tick. Releasing from FirstTimeMoving or Moving gives NotMoving.
                            // InitiallyNotMoving stays as it is until input starts.
                            if (moving)
                            {
                                if (_attackMovementState == AttackMovementType.InitiallyNotMoving || _attackMovementState == AttackMovementType.FirstTimeNotMoving)
                                {
                                    _attackMovementState = AttackMovementType.FirstTimeMoving;
                                }
                                else if (_attackMovementState != AttackMovementType.InitiallyMoving)
                                {
                                    _attackMovementState = AttackMovementType.Moving;
                                }
                            }
                            else if (_attackMovementState == AttackMovementType.InitiallyMoving)
                            {
                                _attackMovementState = AttackMovementType.FirstTimeNotMoving;
                            }
                            else if (_attackMovementState != AttackMovementType.FirstTimeNotMoving && _attackMovementState != AttackMovementType.InitiallyNotMoving)
                            {
                                _attackMovementState = AttackMovementType.NotMoving;
                            }

                            StartSprintCheck();
                            // Every state except NotMoving counts as moving for the sprint update,
                            // including InitiallyNotMoving and FirstTimeNotMoving.
                            UpdateSprintCheck(deltaTime, _attackMovementState != AttackMovementType.NotMoving);

                            bool isInLateAttackPhase = _currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery;

                            // A sprint check is attempted only once the movement state has settled
                            // to Moving or NotMoving, and only after the attack is over in its
                            // late phase. Its result is ignored here.
                            if (_attackMovementState == AttackMovementType.Moving)
                            {
                                if (isInLateAttackPhase && isAttackOver)
                                {
                                    DoSprintCheck(true);
                                }
                            }
                            else if (_attackMovementState == AttackMovementType.NotMoving)
                            {
                                if (isInLateAttackPhase && isAttackOver)
                                {
                                    DoSprintCheck(false);
                                }
                            }
                        }

                        // Manage end of attack
                        if (canTerminate)
                        {
                            // Leave aeiral attack
                            if (!OnGround)
                            {
                                _fsm.ChangeState((byte)PlayerStates.Fall);
                            }
                            // Do normal attack end
                            else
                            {
                                bool lockMoveOnAttack = !DoSprintCheck(moving);

                                if (lockMoveOnAttack)
                                {
                                    SelectMovementState();
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.PostTick:
                    {
                        // Pit-falloff prevention runs after each tick of an attack, except during
                        // a dive kick.
                        if (!IsInDiveKick)
                        {
                            PreventPitFalloff();
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        // StopAttack is told whether the next state is another attack state.
                        StopAttack(IsNextStateAnAttackState);
                    }
                    break;
            }
        }

        /// <summary>
        /// First attack of the stationary combo. It adds a sandwich-attack hand-off and a short
        /// rising-kick window. Its own switch runs before BaseStateAttack, so the Constructor sets
        /// the attack first and the Destructor's cleanup runs before StopAttack.
        /// </summary>
        public void StateStationaryAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        CurrentPlayerAttack = _stationaryAttack;
                        // _wasStateInterrupted starts true and is cleared only when leaving for
                        // SandwichAttack. The 0.02 s timer opens the rising-kick window.
                        _otherPlayerSandwichAttackInfo = null;

                        _localTimer = 0.02f;
                        _wasStateInterrupted = true;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (_currentSandwichAttackInfo != null)
                        {
                            // The pending sandwich request ages by deltaTime. Once it can start,
                            // the handler moves to SandwichAttack, and `return` skips
                            // BaseStateAttack's Tick for this call.
                            _currentSandwichAttackInfo.RequestTimer += deltaTime;

                            if (_currentSandwichAttackInfo.CanStartAttack)
                            {
                                _wasStateInterrupted = false;
                                _fsm.ChangeState((byte)PlayerStates.SandwichAttack);
                                return;
                            }
                        }

                        _localTimer -= deltaTime;

                        // The timer is decremented before it is tested. At 60 fps (deltaTime about
                        // 0.0167) the first tick leaves about 0.0033, which is still open, and the
                        // second tick goes negative, so jump input is caught on the first tick
                        // only. No `return` follows, so BaseStateAttack's Tick still runs.
                        if (_localTimer > 0 && ShouldJump())
                        {
                            if (TryStartAttack(_risingKickAttack))
                            {
                                _fsm.ChangeState((byte)PlayerStates.RisingKick);
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        // The other player's sandwich info about this player is cleared on every
                        // exit, including the move to SandwichAttack.
                        if (_currentSandwichAttackInfo?.OtherPlayer != null)
                        {
                            _currentSandwichAttackInfo.OtherPlayer.SetSandwichAttackInfo(this, null);
                        }

                        // This player's own sandwich info survives only when leaving for
                        // SandwichAttack, which still needs it.
                        if (_wasStateInterrupted)
                        {
                            _currentSandwichAttackInfo = null;
                            _otherPlayerSandwichAttackInfo = null;
                        }
                    }
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        public void StateStationaryAttack2(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // From the second hit onward, each combo step first lets
                        // CheckChangeDirection adjust facing, which the first stationary attack
                        // does not do.
                        CheckChangeDirection();

                        CurrentPlayerAttack = _stationaryAttack2;
                    }
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        public void StateStationaryAttack3(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        CheckChangeDirection();

                        CurrentPlayerAttack = _stationaryAttack3;
                    }
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        public void StateStationaryAttack4(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        CheckChangeDirection();

                        CurrentPlayerAttack = _stationaryAttack4;
                    }
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        public void StateStationaryAttackFinisher(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        CheckChangeDirection();

                        CurrentPlayerAttack = _stationaryAttackFinisher;

                        // The combo finisher sound plays only when CharacterInfo is set, although
                        // the sound itself comes from CharacterCommonInfo.
                        if (CharacterInfo != null)
                        {
                            AudioManager.Singleton.PlaySound(CharacterCommonInfo.ComboFinisherSound, -1);
                        }
                    }
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }
    }
}
