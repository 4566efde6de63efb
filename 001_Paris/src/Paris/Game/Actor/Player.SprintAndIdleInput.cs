/*
 * Serializes the player's replicated state for network packets and turns controller input into
 * player state changes. It also drives a few self-contained effects and transitions. Sprint
 * detection spans three calls. StartSprintCheck arms timers on a horizontal press,
 * UpdateSprintCheck counts them down and arms the second-tap check once input is released, and
 * TrySprint or DoSprintCheck decides whether the sprint fires. CheckIdleInputs is a priority chain
 * that picks the next state machine state from idle input. Several branches set one-shot replicate
 * flags that WritePacket sends and then clears. The super dive kick impact effects follow a start,
 * tick and stop cycle that shares the impact timer and FX references.
 */
using CalteRia.Messaging;
using CalteRia.Graphics;
using CalteRia.GameObject;
using Paris.Game.Data;
using Paris.Game.System;
using CalteRia.Data;
using CalteRia.Controller;
using Paris.Game.System.Network;
using Paris.Game.System.Network.Packets;
using CalteRia.Physic;
using CalteRia.Effects;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.System;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using Paris.Game.Triggers;
using CalteRia.Save;
using CalteRia.Audio;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, IHealthBlink
    {

        /// <summary>
        /// Fields are written in a fixed order, so any reader has to consume them in the same
        /// order. Each optional block is a bool followed by its payload only when the bool is true.
        /// One-shot flags are cleared once written, so each change goes out in exactly one packet.
        /// </summary>
        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // The casts narrow both values to a single byte each.
            packetWriter.Write((byte)NP);
            packetWriter.Write((byte)NinjaPowerStackCount);

            // Controller input is skipped for game sync packets. The second argument is true when
            // the player has no control or the HUD is paused. A null Scene or HUD compares unequal
            // to true, so it counts as not paused.
            if (ReplicateController && !forGameSync)
            {
                ((MainController)Controller).WritePacket(packetWriter, !HasControl || Scene?.HUD?.Paused == true);
            }

            // The written bool covers both conditions, so a target left set without the flag is
            // not sent again.
            if (_grabAbortTarget != null && _replicateGrabAbortTarget)
            {
                packetWriter.Write(true);
                NetworkHelper.WriteGORef(packetWriter, _grabAbortTarget);
                _replicateGrabAbortTarget = false;
            }
            else
            {
                packetWriter.Write(false);
            }

            // The same flag-then-reference pattern repeats for the tubular spin and cheer-up
            // targets below.
            packetWriter.Write(_replicateTubularSpinPlayerToThrow);
            if (_replicateTubularSpinPlayerToThrow)
            {
                NetworkHelper.WriteGORef(packetWriter, _tubularSpinPlayerToThrow);
                _replicateTubularSpinPlayerToThrow = false;
            }

            packetWriter.Write(_replicateTubularSpinThrownPartner);
            if (_replicateTubularSpinThrownPartner)
            {
                NetworkHelper.WriteGORef(packetWriter, _tubularSpinThrownPartner);
                _replicateTubularSpinThrownPartner = false;
            }

            packetWriter.Write(_replicateCheerUpTarget);
            if (_replicateCheerUpTarget)
            {
                NetworkHelper.WriteGORef(packetWriter, _cheerUpTarget);
                _replicateCheerUpTarget = false;
            }

            // The frozen block carries the recurring damage settings. The nullable hit count is
            // sent as a HasValue bool, followed by the value only when one exists.
            packetWriter.Write(_replicateFrozen);
            if (_replicateFrozen)
            {
                packetWriter.Write(_recurringDamageDelay);
                packetWriter.Write(_recurringDamageCount);
                packetWriter.Write(_recurringDamageHitsBeforeCleared.HasValue);
                if (_recurringDamageHitsBeforeCleared.HasValue)
                {
                    packetWriter.Write(_recurringDamageHitsBeforeCleared.Value);
                }
                packetWriter.Write(_frozenCanBeHurtFromOutside);
                packetWriter.Write(_frozenParadoxCrystal);

                _grabInstigator = null; // Reset replicated grabber as well
                _replicateFrozen = false; // Reset for next packet
            }

            packetWriter.Write(_replicateMutationNextAttack);
            if (_replicateMutationNextAttack)
            {
                // The attack is sent as a hash of its name rather than as a reference, and 0
                // stands for no attack.
                packetWriter.Write(_mutationNextAttack != null ? ParisMath.GetDeterministicHashCode(_mutationNextAttack.Name) : 0);
                _replicateMutationNextAttack = false;
            }

            packetWriter.Write(CounterThreatActive);
            if (CounterThreatActive)
            {
                packetWriter.Write(CounterThreatTimer);
                // Clamping before the byte cast keeps large hints from wrapping; for example, 300
                // is sent as 255 instead of 44.
                packetWriter.Write((byte)CounterThreatDamageHint.Clamp(0, 255));
            }

            // Fundamentals for gamesync
            if (forGameSync)
            {
                // Room exit progress is only included in full game sync packets.
                packetWriter.Write(_roomExitStartTimer);
                NetworkHelper.WriteGORef(packetWriter, _currentRoomExit);
                packetWriter.Write(_roomExitStep);
                NetworkHelper.Write(packetWriter, _roomExitTarget);
                packetWriter.Write(_mutationWasRecognizedState);
            }

            // Base character data follows the player fields, and the mutation comes last. This
            // order is part of the packet layout.
            base.WritePacket(packetWriter, forGameSync);

            // Write mutation
            PlayerMutation.WriteMutationPacket(_mutation, packetWriter, forGameSync);
        }

        protected override void ReplicateStartGrab(Character victim)
        {
            Fail.Throw("Not implemented.");
        }
        
        /// <summary>
        /// The rat is recorded as the grab instigator. Because of the 'as' cast, the special grab
        /// callback only runs when the rat implements ISpecialGrabInstigator; otherwise
        /// _specialGrabInstigator becomes null.
        /// </summary>
        public void ReplicateSmallBiteImmediateFromSpawn(Rat rat)
        {
            _grabInstigator = rat;
            _grabReactionType = GrabType.SmallBiteImmediateFromSpawn;

            _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;
            _specialGrabInstigator?.ReplicateStartSpecialGrab(_grabReactionType, this);
        }

        /// <summary>
        /// Clears every sprint timer, both second-tap flags and the stored direction, so no partial
        /// double tap carries over.
        /// </summary>
        private void ResetSprintCheck()
        {
            _sprintAnalogFlickTimer = 0.0f;

            _sprintAnalogDoubleTapTimer = 0.0f;
            _sprintAnalogCheckDoubleTap = false;

            _sprintDigitalDoubleTapTimer = 0.0f;
            _sprintDigitalCheckDoubleTap = false;

            _sprintDir = 0.0f;
        }

        /// <summary>
        /// Arms the sprint timers on a press that is mostly horizontal. Analog input arms either
        /// the flick timer or the analog double-tap timer, depending on the flick setting. Digital
        /// input is checked last, so when both qualify its direction wins; for example, analog
        /// (0.9, 0.2) sets _sprintDir to 1, then digital (-1, 0) changes it to -1.
        /// </summary>
        protected void StartSprintCheck()
        {
            Vector2 analog = Controller.GetDirection(Controller.MovementAnalog, false);
            if (SettingsSaveGame.StaticSprintOnAnalogFlick)
            {
                if (Math.Abs(analog.X) > Math.Abs(analog.Y))
                {
                    _sprintAnalogFlickTimer = GameSettings.Singleton.SprintAnalogFlickTime;
                    // Because |X| must exceed |Y| here, X is nonzero, so _sprintDir becomes
                    // exactly 1 or -1.
                    _sprintDir = Math.Sign(analog.X);
                }
            }
            else
            {
                if (Math.Abs(analog.X) > Math.Abs(analog.Y))
                {
                    _sprintAnalogDoubleTapTimer = GameSettings.Singleton.SprintAnalogDoubleTapTime;
                    _sprintDir = Math.Sign(analog.X);
                }
            }

            Vector2 digital = Controller.GetDirection(Controller.MovementDigital, false);
            if (Math.Abs(digital.X) > Math.Abs(digital.Y))
            {
                _sprintDigitalDoubleTapTimer = GameSettings.Singleton.SprintDigitalDoubleTapTime;
                _sprintDir = Math.Sign(digital.X);
            }
        }

        /// <summary>
        /// Counts the sprint timers down, and they may end below zero because only positive values
        /// count as live. A second-tap flag is dropped when its timer runs out. When called with
        /// checkInMovement false, any live double-tap timer arms its flag. That is the release
        /// between the two taps that TrySprint later looks for.
        /// </summary>
        protected void UpdateSprintCheck(float deltaTime, bool checkInMovement)
        {
            // The else-if keeps flick and analog double-tap timing from both ticking in the same
            // call while a flick timer is live.
            if (SettingsSaveGame.StaticSprintOnAnalogFlick && _sprintAnalogFlickTimer > 0.0f)
            {
                _sprintAnalogFlickTimer -= deltaTime;
            }
            else if (_sprintAnalogDoubleTapTimer > 0.0f)
            {
                _sprintAnalogDoubleTapTimer -= deltaTime;

                if (_sprintAnalogDoubleTapTimer <= 0.0f && _sprintAnalogCheckDoubleTap)
                {
                    _sprintAnalogCheckDoubleTap = false;
                }
            }

            if (_sprintDigitalDoubleTapTimer > 0.0f)
            {
                _sprintDigitalDoubleTapTimer -= deltaTime;

                if (_sprintDigitalDoubleTapTimer <= 0.0f && _sprintDigitalCheckDoubleTap)
                {
                    _sprintDigitalCheckDoubleTap = false;
                }
            }

            if (!checkInMovement)
            {
                if (_sprintDigitalDoubleTapTimer > 0.0f && !_sprintDigitalCheckDoubleTap)
                {
                    _sprintDigitalCheckDoubleTap = true;
                }

                // Analog double-tap is only armed when flick mode is off, matching the timer
                // StartSprintCheck chose.
                if (!SettingsSaveGame.StaticSprintOnAnalogFlick && _sprintAnalogDoubleTapTimer > 0.0f && !_sprintAnalogCheckDoubleTap)
                {
                    _sprintAnalogCheckDoubleTap = true;
                }
            }
        }

        /// <summary>
        /// Only the authoritative instance decides to sprint. A room exit can force a sprint.
        /// Otherwise a second tap or a flick must match the timers and direction stored by
        /// StartSprintCheck.
        /// </summary>
        protected bool TrySprint(bool checkInMovement)
        {
            if (!HasAuthority)
            {
                return false;
            }

            // During a room exit, a sprint to the right is forced when no steps remain or the
            // current step is Run. When the step is something else, this falls through to the
            // normal input checks below. Indexing assumes _roomExitStep is in range whenever steps
            // exist.
            if (IsDoingRoomExit)
            {
                // Can run if there are no further steps, or the next step is a run step
                if (_currentRoomExit.RoomExitSteps.Count == 0 || _currentRoomExit.RoomExitSteps[_roomExitStep].Action == RoomExit.ExitAction.Run)
                {
                    // Sprinting waits until the room exit start timer has run out.
                    if (_roomExitStartTimer > 0f)
                        return false;

                    HorizontalFlipped = false;
                    _sprintDir = 1f;

                    return true;
                }
            }

            if (checkInMovement)
            {
                Vector2 digital = Controller.GetDirection(Controller.MovementDigital, false);
                Vector2 analog = Controller.GetDirection(Controller.MovementAnalog, false);

                // A digital double tap counts only when the check is armed, the window is still
                // open, the second press points the same way as the first, and it is mostly
                // horizontal. For example, a first tap to the right sets _sprintDir to 1, so a
                // second press to the left gives -1 and does not sprint.
                if (_sprintDigitalCheckDoubleTap && _sprintDigitalDoubleTapTimer > 0.0f &&
                    Math.Sign(digital.X) == _sprintDir && Math.Abs(digital.X) > Math.Abs(digital.Y))
                {
                    return true;
                }

                if (_sprintAnalogCheckDoubleTap && _sprintAnalogDoubleTapTimer > 0.0f &&
                    Math.Sign(analog.X) == _sprintDir && Math.Abs(analog.X) > Math.Abs(analog.Y))
                {
                    return true;
                }
            }
            else
            {
                // In flick mode, sprinting needs only a live flick timer, whatever the stick
                // currently reads.
                if (SettingsSaveGame.StaticSprintOnAnalogFlick && _sprintAnalogFlickTimer > 0.0f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// TrySprint is evaluated first, so its room-exit facing and direction changes apply even
        /// when an aerial attack then blocks the Sprint state.
        /// </summary>
        public bool DoSprintCheck(bool checkInMovement)
        {
            if (TrySprint(checkInMovement) && !IsInAerialAttack)
            {
                _fsm.ChangeState((byte)PlayerStates.Sprint);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns saving off and unlocks the air special, dodge special and radical mode. The player
        /// then hops from x = -64 to the current position, with the curve's control point 600 lower
        /// in Z. Collisions are restored once the hop completes.
        /// </summary>
        public void EnterHowToPlay()
        {
            if (CurrentSave != null)
                CurrentSave.SaveDisabled = true;

            Vector3 howToPlayStart = new Vector3(-64, Position.Y, Position.Z);
            Vector3 howToPlayEnd = Position;
            Vector3 howToPlayControl = Position.WithZ(howToPlayEnd.Z - 600f);

            if (_reviveInstigatorButton != null)
            {
                _reviveInstigatorButton.Visible = false;
            }

            _hasUnlockedSpecialAttackAir = true;
            _hasUnlockedSpecialAttackDodge = true;
            _hasUnlockedRadicalMode = true;

            StartHowToPlayHop(howToPlayStart, howToPlayEnd, howToPlayControl, 1.0f, true);
        }
        
        public void ExitHowToPlay()
        {
            Vector3 howToPlayStart = Position;
            // The exit point is 64 units along the facing direction and 112 past the game
            // resolution's Y extent. Collisions are not restored.
            Vector3 howToPlayEnd = new Vector3(Position.X + (HorizontalValue * 64), EngineSettings.Singleton.GameResolution.Y + 112, Position.Z);
            Vector3 howToPlayControl = howToPlayEnd.WithZ(howToPlayEnd.Z - 600f);

            StartHowToPlayHop(howToPlayStart, howToPlayEnd, howToPlayControl, 1.0f, false);
        }

        public void ForceIdle()
        {
            _fsm.ChangeState((byte)PlayerStates.Idle);
        }

        /// <summary>
        /// Starts the curved hop tween and remembers whether to restore collisions. It then hides
        /// the revive button and enters the HowToPlayHop state.
        /// </summary>
        public void StartHowToPlayHop(Vector3 start, Vector3 end, Vector3 control, float duration, bool restoreCollisions)
        {
            _howToPlayHopTween.Start(start, end, control, duration);
            _howToPlayHopRestoreCollisions = restoreCollisions;

            // Revive button
            if (_reviveInstigatorButton != null)
            {
                _reviveInstigatorButton.Visible = false;
            }

            // Start bouncing
            _fsm.ChangeState((byte)PlayerStates.HowToPlayHop);
        }

        /// <summary>
        /// Each input is checked in priority order, and the first match decides the state, so
        /// whirlwind beats backflip, which beats jump, and so on. When a branch matches but does
        /// nothing, such as a whirlwind attack that fails to start or a taunt with neither radical
        /// mode nor taunt available, no movement state is chosen in this call.
        /// </summary>
        public void CheckIdleInputs(float deltaTime, bool canGoIdle = false)
        {
            if (HasStatusEffect(Player.StatusEffectTypes.Whirlwind))
            {
                if (TryStartAttack(_whirlwindAttack))
                {
                    _fsm.ChangeState((byte)PlayerStates.WhirlwindAttack);
                    return;
                }
            }
            else if (ShouldBackflip())
            {
                Vector2 stickDir = GetDirection();
                DoBackflipOrRoundoff(stickDir);
            }
            else if (ShouldJump())
            {
                _fsm.ChangeState((byte)PlayerStates.Jump);
            }
            else if (!IsFrozen && !OnGround)
            {
                _fsm.ChangeState((byte)PlayerStates.Fall);
            }
            else if (ShouldAttack())
            {
                // An applied mutation replaces normal attacks with its standard attack. Otherwise
                // the attack is the stationary one, or the back kick when that condition holds.
                if (IsMutationApplied)
                {
                    StartMutationAttack(_mutation.StandardAttack);
                }
                else
                {
                    var attack = _stationaryAttack;
                    if (ShouldDoBackKickAttack())
                    {
                        attack = _backKickAttack;
                    }

                    if (TryStartAttack(attack))
                    {
                        // Only the stationary attack can be upgraded, in this order: sandwich,
                        // tubular spin, homerun, then the plain stationary attack. The other
                        // attack, the back kick, enters the AerialAttack state.
                        if (attack == _stationaryAttack)
                        {
                            _currentSandwichAttackInfo = FindSandwichAttackVictim();
                            // A sandwich needs both players' info to name the same victim, and the
                            // other player must be able to start it.
                            if (_currentSandwichAttackInfo != null && _otherPlayerSandwichAttackInfo != null &&
                                _otherPlayerSandwichAttackInfo.Victim == _currentSandwichAttackInfo.Victim &&
                                _currentSandwichAttackInfo.OtherPlayer.CanOtherStartSandwichAttack)
                            {
                                #region It's time for sandwich attack
                                _currentSandwichAttackInfo.OtherPlayer.DoSandwichAttack();
                                _fsm.ChangeState((byte)PlayerStates.SandwichAttack);
                                #endregion
                            }
                            else
                            {
                                _tubularSpinPlayerToThrow = FindTubularSpinPlayerToThrow();
                                
                                if (_tubularSpinPlayerToThrow != null)
                                {
                                    #region It's time for tubular spin
                                    _currentSandwichAttackInfo = null;
                                    // The throw target is sent once through WritePacket, and only
                                    // when this instance can replicate.
                                    _replicateTubularSpinPlayerToThrow = CanReplicate;
                                    _fsm.ChangeState((byte)PlayerStates.TubularSpinThrower);
                                    #endregion
                                }
                                else
                                {
                                    Enemy homeRunAttackVictim = FindHomerunAttackVictim();

                                    if (homeRunAttackVictim != null)
                                    {
                                        #region It's time for homerun attack
                                        _currentSandwichAttackInfo = null;
                                        _fsm.ChangeState((byte)PlayerStates.HomerunAttack);
                                        #endregion
                                    }
                                    else
                                    {
                                        // With no combo found, any sandwich info is handed to the
                                        // other player before the plain stationary attack starts.
                                        _currentSandwichAttackInfo?.OtherPlayer?.SetSandwichAttackInfo(this, _currentSandwichAttackInfo);
                                        _fsm.ChangeState((byte)PlayerStates.StationaryAttack);
                                    }
                                }
                            }
                        }
                        else
                        {
                            _fsm.ChangeState((byte)PlayerStates.AerialAttack);
                        }
                    }
                }
            }
            else if (ShouldTaunt())
            {
                // Radical mode takes precedence over a plain taunt.
                if (CanUseRadicalMode)
                {
                    _fsm.ChangeState((byte)PlayerStates.RadicalModeStart);
                }
                else if (CanUseTaunt)
                {
                    _fsm.ChangeState((byte)PlayerStates.Taunt);
                }
            }
            else if (ShouldRevive())
            {
                _fsm.ChangeState((byte)PlayerStates.Revive);
            }
            else if (ShouldCheerUp())
            {
                _fsm.ChangeState((byte)PlayerStates.CheerUp);
            }
            else if (CheckHeavyAttack(deltaTime, false, false))
            {
                // NOP
            }
            else if (CheckSpecialAttack())
            {
                // NOP
            }
            else if (!IsMutationApplied && ShouldHeavyAttack())
            {
                Vector2 stickDir = GetDirection();
                // A rising kick needs a nonzero stick that points in negative Y and is at least as
                // vertical as horizontal. For example, (0.3, -0.8) qualifies but (0.8, -0.3) does
                // not. TryStartAttack comes last in the condition, so it is only attempted once
                // the direction matches.
                if (stickDir.LengthSquared() > 0.0f && Math.Abs(stickDir.Y) >= Math.Abs(stickDir.X) && stickDir.Y < 0.0f && TryStartAttack(_risingKickAttack))
                {
                    // Facing changes only when the stick has a horizontal part; a straight
                    // vertical input keeps the current facing.
                    if (stickDir.X != 0)
                    {
                        HorizontalFlipped = (stickDir.X < 0);
                    }

                    _fsm.ChangeState((byte)PlayerStates.RisingKick);
                }

                // When the rising kick did not start, this falls back to movement selection like
                // the final branch.
                if (!_fsm.HasChanged)
                {
                    SelectMovementState(canGoIdle);
                }
            }
            else
            {
                SelectMovementState(canGoIdle);
            }
        }

        public void IncreaseLifeCount()
        {
            LifeCount++;
            // Starts a 0.8 second timer for the one-up display.
            _oneUpTimer = 0.8f;
        }

        /// <summary>
        /// The authoritative instance adds the score directly. A host without authority forwards
        /// the increase as a message instead. Any other instance changes nothing locally but can
        /// still show the popup.
        /// </summary>
        public void IncrementScore(int value, bool spawnScorePopup = false)
        {
            if (HasAuthority)
            {
                Score += value;
            }
            else if (NetworkManagerBase.Singleton.IsHost)
            {
                SendMessage(this, (int)GameNetworkMessageType.IncrementScore, new ScoreIncreaseExtraInfo(value, spawnScorePopup), true);
            }

            if (spawnScorePopup)
            {
                SpawnScorePopup(ScorePopupType.Score, string.Format(SCORE_POPUP_FORMAT.GetString(), value));

                // Only the authoritative instance tells remote copies to show the popup, so remote
                // copies don't announce it again.
                if (HasAuthority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.RemotePopupIncrementScore, new CalteRia.Messaging.IntNetworkMessageExtraInfo(value), true);
                }
            }

            // The local player then pushes its updated score in a player info packet.
            if (PInfo != null && PInfo.IsLocalPlayer)
            {
                NetworkManagerBase.Singleton.PacketMan.Write((byte)global::Paris.GamePacketType.UpdatePlayerInfo, new PacketUpdatePlayerInfo.UpdatePlayerInfo(GamePInfo, PlayerInfoToUpdate.Score), false);
            }
        }

        /// <summary>
        /// Wraps the text to the popup width using the popup font, and queues it as a popup that
        /// lasts 0.8 seconds.
        /// </summary>
        private void SpawnScorePopup(ScorePopupType type, string text)
        {
            var lines = new List<string>();

            Renderer.Singleton.WrapString(SCORE_POPUP_FONT.GetFontIndex(), text, 0, SCORE_POPUP_WRAP_WIDTH, lines);

            _scorePopups.Add(new ScorePopup
            {
                Type = type,
                TextLines = lines,
                Timer = 0.8f,
            });
        }

        /// <summary>
        /// Plays this character's co-op attack sound and stores the partner's reply sound index for
        /// later. Nothing happens when this player has no CharacterInfo.
        /// </summary>
        private void StartCoopAttack(Player otherPlayer)
        {
            if (CharacterInfo != null)
            {
                AudioManager.Singleton.PlaySound(CharacterInfo.CoopAttackSound);

                if (otherPlayer != null && otherPlayer.CharacterInfo != null)
                {
                    _coopAttackReplySnd = otherPlayer.CharacterInfo.CoopAttackReplySound.GetIndex();
                }
            }
        }

        /// <summary>
        /// Returns the attack direction and sets the attack loop and homing timers. A homing target
        /// the player is not facing is dropped first. Without a target, the direction is straight
        /// along the facing and the loop time is HomingLength divided by speed; for example, 120 /
        /// 400 = 0.3 s. With a target, the direction aims at it in X and Y only.
        /// </summary>
        protected Vector3 StartAttackAndAimAtHomingTarget(HomingDataType type, float attackImpulseSpeed, bool setVariableAttackLoopTimer = false)
        {
            int id = (int)type;

            if (_homingTarget[id] != null && !IsFacing(_homingTarget[id]))
            {
                _homingTarget[id] = null;
            }

            StartAttack(CurrentAttack, type, _homingTarget[id] == null);
            Vector3 dir = Vector3.UnitX * HorizontalValue;
            
            if (_homingTarget[id] == null)
            {
                if (setVariableAttackLoopTimer)
                {
                    _attackLoopTimer = CurrentAttack.HomingLength / attackImpulseSpeed;
                }
            }
            else
            {
                Vector3 distVec = _homingTarget[id].Position - Position;
                // Z is zeroed so aiming and travel time ignore depth.
                distVec.Z = 0;

                Rectangle vulnBox = _homingTarget[id].GetVulnerabilityBox();
                // Get vulnerability box in difference to position (and include position).
                int extraDifference = HorizontalFlipped ?
                    vulnBox.X + vulnBox.Width - (int)(_homingTarget[id].Position.X) :
                    vulnBox.X - (int)(_homingTarget[id].Position.X);
                if (Math.Abs(extraDifference) < Math.Abs(distVec.X))
                {
                    distVec = distVec.WithX(distVec.X + extraDifference);
                }

                dir = distVec.NormalizedOrZero();

                if (setVariableAttackLoopTimer)
                {
                    // Travel time follows the real distance; for example, 200 units at 400 per
                    // second gives 0.5 s.
                    _attackLoopTimer = distVec.Length() / attackImpulseSpeed;
                }
            }

            if (!setVariableAttackLoopTimer)
            {
                _attackLoopTimer = CurrentAttack.HomingLength / attackImpulseSpeed;
            }

            // Every path above assigns _attackLoopTimer, so it has a value here, and the homing
            // timer mirrors it.
            _homingTimer[id] = _attackLoopTimer.Value;

            return dir;
        }

        private void PlayRandomHitstunAnim()
        {
            // Hurt durations under 0.4 pick among the light hitstun animations, and longer ones
            // pick among the heavy set.
            if (_hurtDuration < 0.4)
            {
                switch (ParisMath.GetRandom(1, 3))
                {
                    case 1:
                        {
                            PlayAnimation("Hitstun1");
                            break;
                        }
                    case 2:
                        {
                            PlayAnimation("Hitstun2");
                            break;
                        }
                    case 3:
                        {
                            PlayAnimation("HitstunStomachLight");
                            break;
                        }
                }
            }
            else
            {
                switch (ParisMath.GetRandom(1, 3))
                {
                    case 1:
                        {
                            PlayAnimation("Hitstun1Heavy");
                            break;
                        }
                    case 2:
                        {
                            PlayAnimation("Hitstun2Heavy");
                            break;
                        }
                    case 3:
                        {
                            PlayAnimation("HitstunStomach");
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Any earlier impact is stopped first, so its effects are despawned before new ones spawn.
        /// Three effects spawn at Y offsets of -0.1, -0.2 and -0.3. Only the speedlines and the
        /// first dive kick impact are kept for fading; the ground impact is left to play alone.
        /// </summary>
        private void StartSuperDiveKickImpact()
        {
            StopSuperDiveKickImpact();
            _superDiveKickImpactActive = true;

            var impact1 = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z));
            impact1.PlayAnimation("SpecialdivekickGroundimpact");
            impact1.HorizontalFlipped = HorizontalFlipped;

            _superDiveKickSpeedlines = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperDiveKickFX, new Vector3(Position.X, Position.Y - 0.2f, Position.Z));
            _superDiveKickSpeedlines.PlayAnimation("Speedlines");
            _superDiveKickSpeedlines.HorizontalFlipped = HorizontalFlipped;

            _superDiveKickImpact = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperDiveKickFX, new Vector3(Position.X, Position.Y - 0.3f, Position.Z));
            _superDiveKickImpact.PlayAnimation("Impact1");
            _superDiveKickImpact.HorizontalFlipped = HorizontalFlipped;

            _superDiveKickDunked = false;

            StartFreeze(GameSettings.Singleton.SuperDiveKickGroundImpactFreeze);
        }

        protected virtual void HandleSuperDiveKickDunk()
        {
        }

        /// <summary>
        /// Advances the shared timer and spawns the second impact once. Each tracked effect then
        /// fades in pixel-style steps. When none of them is active any more, the whole impact is
        /// stopped.
        /// </summary>
        private void TickSuperDiveKickImpact(float deltaTime)
        {
            if (_superDiveKickImpactActive)
            {
                bool done = true;

                float oldTimer = _superDiveKickImpactTimer;
                _superDiveKickImpactTimer += deltaTime;

                GameSettings.Singleton.SuperDiveKickImpact2SpawnDelay = 0.12f;

                // Comparing the old and new timer values spawns the second impact only on the tick
                // that crosses the delay.
                if (_superDiveKickImpactTimer >= GameSettings.Singleton.SuperDiveKickImpact2SpawnDelay &&
                    oldTimer < GameSettings.Singleton.SuperDiveKickImpact2SpawnDelay)
                {
                    _superDiveKickImpact2 = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperDiveKickFX, new Vector3(Position.X, Position.Y - .4f, Position.Z));
                    _superDiveKickImpact2.PlayAnimation("Impact2");
                    _superDiveKickImpact2.HorizontalFlipped = HorizontalFlipped;
                }

                if (_superDiveKickSpeedlines != null && _superDiveKickSpeedlines.Active)
                {
                    float fade_in_duration = GameSettings.Singleton.SuperDiveKickSpeedLineFadeInDuration;
                    float fade_out_start_delay = GameSettings.Singleton.SuperDiveKickSpeedLineFadeOutDelay;
                    float fade_out_duration = GameSettings.Singleton.SuperDiveKickSpeedLineFadeOutDuration;

                    // Speedlines fade in, hold, then fade out. With fade-in 0.1, delay 0.2 and
                    // fade-out 0.2, a timer of 0.4 gives 1 - (0.4 - 0.1 - 0.2) / 0.2 = 0.5. A zero
                    // duration gives full opacity.
                    float opacity = _superDiveKickImpactTimer < GameSettings.Singleton.SuperDiveKickSpeedLineFadeInDuration ?
                        (fade_in_duration > 0.0f ? (_superDiveKickImpactTimer / fade_in_duration).Clamp(0.0f, 1.0f) : 1.0f) :
                        (fade_out_duration > 0.0f ? 1.0f - ((_superDiveKickImpactTimer - fade_in_duration - fade_out_start_delay) / fade_out_duration).Clamp(0.0f, 1.0f) : 1.0f);

                    // Round opacity into discrete steps for pixel-art style fading.
                    opacity = (float)Math.Round(opacity * GameSettings.Singleton.SuperDiveKickSpeedLineFadeOpacityStepCount) / GameSettings.Singleton.SuperDiveKickSpeedLineFadeOpacityStepCount;

                    _superDiveKickSpeedlines.Animator.AnimColor = Color.White.WithAlpha(opacity);
                    done = false;
                }

                if (_superDiveKickImpact != null && _superDiveKickImpact.Active)
                {
                    float fade_out_duration = (GameSettings.Singleton.SuperDiveKickImpactFadeOutDuration);
                    // Unlike the speedlines, a zero fade-out duration makes the impact fully
                    // transparent.
                    float opacity = fade_out_duration > 0.0f ? 1.0f - ((_superDiveKickImpactTimer - GameSettings.Singleton.SuperDiveKickImpactFadeOutDelay) / fade_out_duration).Clamp(0.0f, 1.0f) : 0.0f;
                    
                    // Round opacity into discrete steps for pixel-art style fading.
                    opacity = (float)Math.Round(opacity * GameSettings.Singleton.SuperDiveKickSpeedLineFadeOpacityStepCount) / GameSettings.Singleton.SuperDiveKickSpeedLineFadeOpacityStepCount;

                    _superDiveKickImpact.Animator.AnimColor = Color.White.WithAlpha(opacity);
                    done = false;
                }

                if (_superDiveKickImpact2 != null && _superDiveKickImpact2.Active)
                {
                    float fade_out_duration = (GameSettings.Singleton.SuperDiveKickImpactFadeOutDuration);
                    // The second impact's fade is measured from its own spawn delay, so it fades
                    // as long after spawning as the first.
                    float opacity = fade_out_duration > 0.0f ? 1.0f - ((_superDiveKickImpactTimer - GameSettings.Singleton.SuperDiveKickImpact2SpawnDelay - GameSettings.Singleton.SuperDiveKickImpactFadeOutDelay) / fade_out_duration).Clamp(0.0f, 1.0f) : 0.0f;
                    
                    // Round opacity into discrete steps for pixel-art style fading.
                    opacity = (float)Math.Round(opacity * GameSettings.Singleton.SuperDiveKickSpeedLineFadeOpacityStepCount) / GameSettings.Singleton.SuperDiveKickSpeedLineFadeOpacityStepCount;

                    _superDiveKickImpact2.Animator.AnimColor = Color.White.WithAlpha(opacity);
                    done = false;
                }

                if (done)
                {
                    StopSuperDiveKickImpact();
                }
            }
        }

        /// <summary>
        /// Despawns each effect that is still active, drops all references and resets the timer, so
        /// a new impact starts from zero.
        /// </summary>
        private void StopSuperDiveKickImpact()
        {
            _superDiveKickImpactActive = false;
            _superDiveKickImpactTimer = 0.0f;

            if (_superDiveKickSpeedlines != null && _superDiveKickSpeedlines.Active)
            {
                _superDiveKickSpeedlines.Despawn();
            }

            if (_superDiveKickImpact != null && _superDiveKickImpact.Active)
            {
                _superDiveKickImpact.Despawn();
            }

            if (_superDiveKickImpact2 != null && _superDiveKickImpact2.Active)
            {
                _superDiveKickImpact2.Despawn();
            }

            _superDiveKickSpeedlines = null;
            _superDiveKickImpact = null;
            _superDiveKickImpact2 = null;
        }

        protected override void StartRunning()
        {
            base.StartRunning();

            // Run dust is only spawned on foot, after the base running logic.
            if (VehicleType != VehicleType.None)
                return;

            var runDust = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z));
            runDust.PlayAnimation("Sprintdustfx");
            runDust.HorizontalFlipped = HorizontalFlipped;
        }
    }
}
