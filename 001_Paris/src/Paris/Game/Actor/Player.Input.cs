/*
 * Turns controller input into short-lived action buffers and a movement direction, runs the
 * special-attack freeze frame (screen dim, shake and spark effect), raises the power level as the
 * score grows, steers the scripted room-exit walk, and finds nearby teammates to cheer up or
 * revive. UpdateActionBackBuffers, called from TickFreezeFrame, loads a per-action timer when a
 * button is first pressed and counts it down while the scene is not frozen. The Should* queries
 * then read those timers through IsActionBackBufferActive, and most of them consume the press.
 * GetDirection feeds HandleMovement, and during a room exit it follows targets chosen by
 * SetupRoomExitStep. StartSpecialActivation and StopSpecialActivation bracket the freeze frame,
 * and TickFreezeFrame retries a deferred start once the scene's freeze has ended.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.HUD;
using Paris.Game.System;
using Paris.Game.System.Achievements;
using Paris.Game.System.Progression;
using Paris.Game.Triggers;

namespace Paris.Game.Actor
{
    /// <summary>
    /// This is a player character in the game.
    /// </summary>
    public partial class Player : Character, IPlayer, IHealthBlink
    {
        /// <summary>
        /// The flag is rebuilt on every call, so any failed condition hides the reminder for that
        /// frame. The cycle works like this: the delay timer counts down first, then the show timer
        /// runs up to SpecialAttackReminderDuration, wraps back to zero, and the delay is reloaded
        /// with SpecialAttackReminderRepeatDelay.
        /// </summary>
        private void UpdateSpecialAttackReminder(float deltaTime)
        {
            _showSpecialAttackReminderHUD = false;
            // Needs at least one ninja power stack and no knockout, button-mash, revive animation
            // or revive-instigator HUD. While any of these fails, both timers stop where they are
            // rather than resetting.
            if (NinjaPowerStackCount > 0 && !IsKO && !_buttonMashAnim.Visible && !_reviveAnim.Visible && !_showReviveInstigatorHUD)
            {
                _specialAttackReminderDelayTimer -= deltaTime;
                if (_specialAttackReminderDelayTimer <= 0.0f)
                {
                    _specialAttackReminderShowTimer += deltaTime;
                    // On the frame the show timer wraps, the blink logic below still runs, with
                    // the timer now at zero.
                    if (_specialAttackReminderShowTimer >= GameSettings.Singleton.SpecialAttackReminderDuration)
                    {
                        _specialAttackReminderShowTimer = 0.0f;
                        _specialAttackReminderDelayTimer = GameSettings.Singleton.SpecialAttackReminderRepeatDelay;
                    }

                    bool showHUD = false;
                    // The show window has three phases. It blinks in below BlinkInDuration, stays
                    // fully shown until BlinkOutDuration before the end, and then blinks out.
                    if (_specialAttackReminderShowTimer >= GameSettings.Singleton.SpecialAttackReminderBlinkInDuration)
                    {
                        if (_specialAttackReminderShowTimer < (GameSettings.Singleton.SpecialAttackReminderDuration - GameSettings.Singleton.SpecialAttackReminderBlinkOutDuration))
                        {
                            showHUD = true;
                        }
                        else if (GameSettings.Singleton.SpecialAttackReminderBlinkInterval > 0.0f)
                        {
                            // The blink-out phase is measured backwards from the end. For example,
                            // with Duration 3, Interval 0.1 and the timer at 2.75, the time left
                            // is 0.25, and 0.25 % 0.2 = 0.05 < 0.1, so the reminder is shown. At
                            // 2.65 the remainder is 0.15, so it is hidden.
                            float tSubFromEnd = (GameSettings.Singleton.SpecialAttackReminderDuration - _specialAttackReminderShowTimer);
                            float remainder = tSubFromEnd % (GameSettings.Singleton.SpecialAttackReminderBlinkInterval * 2.0f);
                            if (remainder < GameSettings.Singleton.SpecialAttackReminderBlinkInterval)
                            {
                                showHUD = true;
                            }
                        }
                    }
                    else if (GameSettings.Singleton.SpecialAttackReminderBlinkInterval > 0.0f)
                    {
                        // The blink-in phase alternates from the start. With Interval 0.1, a timer
                        // of 0.05 is shown and 0.15 is hidden. With an interval of zero or less,
                        // both blink phases stay hidden.
                        float remainder2 = _specialAttackReminderShowTimer % (GameSettings.Singleton.SpecialAttackReminderBlinkInterval * 2.0f);
                        if (remainder2 < GameSettings.Singleton.SpecialAttackReminderBlinkInterval)
                        {
                            showHUD = true;
                        }
                    }

                    if (showHUD)
                    {
                        // The reminder can only appear while the current context is a Stage whose
                        // data index is 1 or 2. It also needs the player to have control and be
                        // attackable, with no grab reaction and no mutation applied.
                        if (ContextManager.Singleton.CurrentContext is global::Paris.Game.System.Stage stage)
                        {
                            if (stage.Data.Index == 1 || stage.Data.Index == 2)
                            {
                                _showSpecialAttackReminderHUD = (HasControl && !IsInStateGrabReaction && CanBeAttacked && !IsMutationApplied);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The SpecialAttack player-action message is sent on every call, so a deferred start sends
        /// it again when TickFreezeFrame retries it.
        /// </summary>
        protected void StartSpecialActivation()
        {
            MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo("SpecialAttack"));

            // Only one freeze frame can run at a time. If the scene is already frozen, the start
            // is marked pending instead, and TickFreezeFrame calls this method again once the
            // freeze has ended.
            if (Scene2d.Active.FreezeFrameDuration <= 0.0f)
            {
                // The spark appears at the flash offset mirrored for the current facing, raised by
                // 0.01 on Y.
                _specialSparkFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SpecialSparkFX, Position + ParisMath.ToVector3(ParisMath.InvertFacing(SpecialFlashOffset, IsFacingRight)) + (0.01f * Vector3.UnitY));
                if (CharacterInfo != null)
                {
                    // The animation name is the prefix followed by the character's internal name.
                    // Without CharacterInfo, the spawned effect keeps whatever animation it
                    // already had.
                    _specialSparkFX.PlayAnimation("Specialspark" + CharacterInfo.InternalName);
                }
                _specialSparkFX.Link = this;
                _specialActivationFreezeFramePending = false;
                _specialActivationFreezeFrameActive = true;
                _specialActivationFreezeFrameTimer = 0.0f;
                // This scene-wide duration is what TickFreezeFrame watches. When it reaches zero
                // or below, StopSpecialActivation runs.
                Scene2d.Active.FreezeFrameDuration = GameSettings.Singleton.SpecialActivationFreezeFrameDuration;
            }
            else
            {
                _specialActivationFreezeFramePending = true;
            }
        }

        /// <summary>
        /// Undoes what TickFreezeFrame applies during the activation: the pause on the last frame,
        /// the dimmed background and the shake offset. The background is reset only when dimming is
        /// configured, which is the same condition under which TickFreezeFrame sets it.
        /// </summary>
        protected void StopSpecialActivation()
        {
            _specialActivationFreezeFrameActive = false;
            _specialActivationCanHoldFrame = false;
            Paused = false;
            if (GameSettings.Singleton.SpecialActivationScreenDimInOutDuration > 0.0f)
            {
                Scene2d.Active.BackgroundAmbientColor = Color.Transparent;
            }
            AnimationOffset = Vector3.Zero;
            _specialSparkFX = null;
        }

        public override void TickFreezeFrame(float deltaTime)
        {
            // Input keeps being buffered during a freeze, and UpdateActionBackBuffers does not
            // count buffers down while frozen. A press made during the freeze therefore stays live
            // until the freeze ends.
            base.TickFreezeFrame(deltaTime);

            UpdateActionBackBuffers(deltaTime);

            IHUDWithRadicalModeHUD? radicalModeHUDContainer = Scene?.HUD as IHUDWithRadicalModeHUD;
            // A radical-mode freeze frame belongs to this player only when the HUD offers a
            // radical-mode HUD whose instigator is this player.
            bool inRadicalModeFreezeFrame = radicalModeHUDContainer != null && radicalModeHUDContainer.RadicalModeHUD.Instigator == this;

            bool inSpecialFID = _specialActivationFreezeFrameActive || inRadicalModeFreezeFrame;

            if (inRadicalModeFreezeFrame)
            {
                // ensure taunt to radical mode animation is not triggered by last frame of the freeze frame
                ClearBackBuffer(ActionBackBuffers.Taunt);
            }

            // Only the player behind the special activation or the radical-mode freeze has its
            // animators, flash, equipment and shadows advanced here.
            if (inSpecialFID)
            {
                if (_vfxLayerAnimator.Visible)
                {
                    _vfxLayerAnimator.Tick(deltaTime);
                }
                _overlayAnimator.Tick(deltaTime);
                TintedFlashEffect.Tick(deltaTime);
                _equipmentAnimator?.Tick(deltaTime);
                Animator.Tick(deltaTime);
                _shadow.Tick(deltaTime);
                _shadowEquipment?.Tick(deltaTime);
            }

            if (_specialActivationFreezeFrameActive)
            {
                // Once the activation animation finishes, Paused holds its last frame until
                // StopSpecialActivation clears it.
                if (Animator.Finished && !Paused)
                {
                    Paused = true;
                }

                _specialActivationFreezeFrameTimer += deltaTime;

                float screenDimTime = GameSettings.Singleton.SpecialActivationScreenDimInOutDuration;
                if (screenDimTime > 0.0f)
                {
                    // The dim fades in during the first half of the freeze and fades out during
                    // the second half. For example, with a duration of 1.0 and a dim time of 0.2,
                    // the value t is 0.5 at 0.1s, 1 at 0.5s and 0.5 at 0.9s.
                    float t = _specialActivationFreezeFrameTimer < (GameSettings.Singleton.SpecialActivationFreezeFrameDuration / 2.0f) ?
                        ParisMath.Clamp(_specialActivationFreezeFrameTimer / screenDimTime, 0.0f, 1.0f) :
                        ParisMath.Clamp((GameSettings.Singleton.SpecialActivationFreezeFrameDuration - _specialActivationFreezeFrameTimer) / screenDimTime, 0.0f, 1.0f);

                    // The fade value is multiplied by the configured opacity, so full dim reaches
                    // SpecialActivationScreenDimOpacity rather than opaque black.
                    Scene2d.Active.BackgroundAmbientColor = ColorHelper.WithAlpha(Color.Black, t * GameSettings.Singleton.SpecialActivationScreenDimOpacity);
                }

                float shakeDelay = GameSettings.Singleton.SpecialActivationShakeDelay;
                float shakeDuration = GameSettings.Singleton.SpecialActivationShakeDuration;
                // The shake is a horizontal sine wave at SpecialActivationShakeSpeed cycles per
                // second. For example, with speed 10 and intensity 3, at 0.025s after the delay
                // the value is sin(π/2) = 1, giving an offset of 3. After the window ends, the
                // last offset stays until StopSpecialActivation zeroes it.
                if (_specialActivationFreezeFrameTimer >= shakeDelay && _specialActivationFreezeFrameTimer < (shakeDelay + shakeDuration))
                {
                    AnimationOffset = Vector3.UnitX * ((float)Math.Sin((_specialActivationFreezeFrameTimer - shakeDelay) * GameSettings.Singleton.SpecialActivationShakeSpeed * MathHelper.Pi * 2.0f) * GameSettings.Singleton.SpecialActivationShakeIntensity);
                }

                // The spark is advanced from here for as long as it stays active.
                if (_specialSparkFX != null && _specialSparkFX.Active)
                {
                    _specialSparkFX.Tick(deltaTime);
                }
            }

            if (inRadicalModeFreezeFrame)
            {
                radicalModeHUDContainer!.RadicalModeHUD.TickFromPlayerFreezeFrame(this, deltaTime);
            }

            // The order matters here. An active activation is stopped first, and a pending one is
            // then started, which sets up a new freeze frame.
            if (Scene2d.Active.FreezeFrameDuration <= 0.0f)
            {
                if (_specialActivationFreezeFrameActive)
                {
                    StopSpecialActivation();
                }

                if (_specialActivationFreezeFramePending)
                {
                    StartSpecialActivation();
                }
            }
        }

        /// <summary>
        /// Loops so that a large jump in score can grant several levels in one call. For example,
        /// at level 3 with a score of 5000, where level 4 costs 4000 and level 5 costs 6000, only
        /// level 4 is granted. The loop ends when the next level costs more than the score or the
        /// list returns none.
        /// </summary>
        private void UpdatePowerLevel()
        {
            int curPL = GamePInfo.PowerLevel;
            while (true)
            {
                int nextPL = curPL + 1;
                PowerLevelStats? nextPowerLevel = PowerLevelList.Singleton.GetPowerLevel(nextPL);
                if (nextPowerLevel == null || nextPowerLevel.ScoreCost > Score)
                {
                    break;
                }

                switch (nextPowerLevel.Type)
                {
                    case PowerLevelUnlockType.ExtraHP:
                        // Current HP rises along with max HP, so the unlock also heals by the same
                        // amount.
                        GamePInfo.MaxHP += nextPowerLevel.Amount;
                        GamePInfo.HP += nextPowerLevel.Amount;
                        break;

                    case PowerLevelUnlockType.ExtraNP:
                        // Past MaxNinjaPowerStacks the extra stack is dropped, but the level is
                        // still granted below.
                        if (MaxNPStacks < GameSettings.Singleton.MaxNinjaPowerStacks)
                        {
                            ++MaxNPStacks;
                        }
                        break;

                    case PowerLevelUnlockType.ExtraLife:
                        IncreaseLifeCount();
                        break;
                }

                // The level-up message is sent only for the local player. The bonus unlocks that
                // follow still apply to every player instance.
                if (PInfo.IsLocalPlayer)
                {
                    SendMessageAll((int)GameMessageType.PowerLevelUp, new PowerLevelUpMessageExtraInfo(nextPowerLevel.Type, nextPowerLevel.BonusType));
                }

                switch (nextPowerLevel.BonusType)
                {
                    case BonusPowerLevelUnlockType.SpecialAttackAir:
                        _hasUnlockedSpecialAttackAir = true;
                        break;
                    case BonusPowerLevelUnlockType.SpecialAttackDodge:
                        _hasUnlockedSpecialAttackDodge = true;
                        break;
                    case BonusPowerLevelUnlockType.RadicalMode:
                        _hasUnlockedRadicalMode = true;
                        break;
                }

                // The new level is stored only after its rewards are applied. The no-mutagen
                // achievement is then re-evaluated against the current save.
                GamePInfo.PowerLevel = nextPL;
                NoMutagenAchievementInfo.UpdateNoMutagenAchievement(CurrentSave!);
                ++curPL;
            }
        }

        /// <summary>
        /// Picks the next point to walk to during a room exit. Does nothing unless an exit is in
        /// progress.
        /// </summary>
        private void SetupRoomExitStep()
        {
            if (!IsDoingRoomExit)
            {
                return;
            }

            if (_currentRoomExit.RoomExitSteps.Count == 0)
            {
                // With no steps configured, the target is 100 units past the playfield's right
                // edge at the current Y.
                _roomExitTarget = base.Position2D.WithX(Scene2d.Active.PlayfieldSize.X + 100.0f);
                return;
            }

            // Scans forward from the current step and takes a random point inside each zone. The
            // first point to the right of the player becomes the target, or the last step's point
            // regardless of its position. Steps whose random point lies behind the player are
            // skipped.
            for (int i = _roomExitStep; i < _currentRoomExit.RoomExitSteps.Count; ++i)
            {
                Vector2 pos = ParisMath.GetRandom(_currentRoomExit.RoomExitSteps[i].Zone);
                if (i == _currentRoomExit.RoomExitSteps.Count - 1 || pos.X > Position.X)
                {
                    _roomExitStep = i;
                    _roomExitTarget = pos;
                    // With KeepPreviousY, only X changes, so the walk toward this step is purely
                    // horizontal.
                    if (_currentRoomExit.RoomExitSteps[i].KeepPreviousY)
                    {
                        _roomExitTarget = _roomExitTarget.WithY(Position.Y);
                    }
                    break;
                }
            }
        }

        public Vector2 GetDirection()
        {
            // During a room exit, the direction is scripted and controller input is ignored.
            if (IsDoingRoomExit)
            {
                if (_roomExitStartTimer > 0.0f)
                {
                    return Vector2.Zero;
                }

                // On the last step, the player stops once within 15 units of the target. On an
                // earlier step, reaching the target's X advances the step and picks a new target.
                bool isLastStep = _currentRoomExit.RoomExitSteps.Count == 0 || _roomExitStep == (_currentRoomExit.RoomExitSteps.Count - 1);
                if (isLastStep)
                {
                    if ((_roomExitTarget - Position2D).Length() < 15.0f)
                    {
                        return Vector2.Zero;
                    }
                }
                else
                {
                    if (Position.X >= _roomExitTarget.X && _roomExitStep < (_currentRoomExit.RoomExitSteps.Count - 1))
                    {
                        _roomExitStep++;
                        SetupRoomExitStep();
                    }
                }

                // The leftward part of the direction is removed, so a room exit never walks the
                // player backwards. It only moves right or vertically.
                Vector2 dir = _roomExitTarget - Position2D;
                dir = dir.NormalizedOrZero();
                if (dir.X < 0.0f)
                {
                    dir.X = 0.0f;
                }
                return dir;
            }

            // Normal control needs a controller and a scene, and the player must not be knocked
            // out or in a cutscene.
            if (Controller != null && Scene != null && !IsKO && _currentCutscene == null)
            {
                if (GamePInfo != null && GamePInfo.IsLocalPlayer)
                {
                    // When the local player's main HUD is paused, movement is held at zero.
                    if (Scene?.HUD is global::Paris.Game.HUD.MainHUD mainHUD && mainHUD.Paused)
                    {
                        return Vector2.Zero;
                    }
                }

                Vector2 direction = Controller.GetDirection(false);
                if (direction != Vector2.Zero)
                {
                    // The controller's Y is negated, and the vector is then normalized to length
                    // 1, so diagonal input is no faster than straight input.
                    direction.Y = -direction.Y;
                    direction.Normalize();
                    return direction;
                }
                else if (_playerBotDir != Vector2.Zero)
                {
                    // A bot direction is used only when there is no stick input and this instance
                    // has authority.
                    if (HasAuthority)
                    {
                        return _playerBotDir;
                    }
                }
            }

            return Vector2.Zero;
        }

        protected bool HandleMovement(bool isIdle = false)
        {
            // In the air, both axes use JumpMoveAcceleration. On the ground, the value depends on
            // whether the caller reports idle (deceleration) or moving (acceleration), and on
            // whether the player is sprinting.
            Vector2 acc = Vector2.One * GameSettings.Singleton.JumpMoveAcceleration;
            if (OnGround)
            {
                if (isIdle)
                {
                    acc = IsSprinting ? CurrentRunDeceleration : CurrentWalkDeceleration;
                }
                else
                {
                    acc = IsSprinting ? CurrentRunAcceleration : CurrentWalkAcceleration;
                }
            }
            // The existing Z acceleration is kept, so only the horizontal plane is changed here.
            BodyComponent.Displacement.Acceleration = new Vector3(acc, BodyComponent.Displacement.Acceleration.Z);

            Vector2 direction = GetDirection();
            if (direction != Vector2.Zero)
            {
                if (direction.X != 0.0f)
                {
                    bool facingLeft = direction.X < 0.0f;
                    _lastMovementFlip = facingLeft;
                    // Facing never changes during a dive kick.
                    if (!_fsm.IsInState((byte)PlayerStates.DiveKick))
                    {
                        // The vehicle can only be flipped for the start of the ride anim clips or while the vehicle is idle.
                        if (HorizontalFlipped != facingLeft && VehicleType != VehicleType.None &&
                            (Animator.CurrentAnimationName == GetIdleAnim() ||
                            Animator.CurrentAnimationName == VehicleRunStartAnim.ID ||
                            Animator.CurrentAnimationName == VehicleRunAnim.ID ||
                            Animator.CurrentAnimationName == VehicleRunToIdleAnim.ID))
                        {
                            // A vehicle turns through TurnToFacePosition, and only while one of
                            // the idle or ride clips plays. In any other case, including a vehicle
                            // outside those clips, facing flips at once unless a turn is already
                            // in progress.
                            TurnToFacePosition(Position + (Vector3.UnitX * direction.X));
                        }
                        else if (!IsTurningAround)
                        {
                            HorizontalFlipped = facingLeft;
                        }
                    }
                }

                // The speed cap follows the input direction. Its size scales with the direction's
                // length, which is 1 for controller input but can differ for bot or room-exit
                // directions.
                var maxSpeed = CurrentWalkSpeed * direction;
                BodyComponent.Displacement.MaxSpeed = ParisMath.ToVector3(maxSpeed).WithZ(GravityMaxSpeed);
                return true;
            }
            // With no input, the horizontal speed cap is zero, while the gravity cap on Z is kept.
            BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);
            return false;
        }

        protected bool ShouldMenuPause()
        {
            // Peeks at the menu-pause buffer without consuming it. ClearMenuPauseBackBuffer is the
            // way to consume it.
            return IsActionBackBufferActive(ActionBackBuffers.MenuPause, false);
        }

        public void ClearMenuPauseBackBuffer()
        {
            ClearBackBuffer(ActionBackBuffers.MenuPause);
        }

        public bool ShouldJump()
        {
            if (IsDoingRoomExit)
            {
                // During a room exit, jumping comes from the current step's action rather than
                // from input. The index check makes this false when no steps exist.
                return _roomExitStartTimer <= 0.0f && _roomExitStep < _currentRoomExit.RoomExitSteps.Count && _currentRoomExit.RoomExitSteps[_roomExitStep].Action == RoomExit.ExitAction.Jump;
            }
            else
            {
                if (!HasAuthority || IsKO)
                {
                    return false;
                }
                return IsActionBackBufferActive(ActionBackBuffers.Jump, false);
            }
        }

        public bool ShouldBackflip()
        {
            if (!HasAuthority || IsKO || IsDoingRoomExit || IsMutationApplied)
            {
                return false;
            }
            // Consumes the backflip press, so it triggers only one backflip.
            return IsActionBackBufferActive(ActionBackBuffers.Backflip, true);
        }

        public bool ShouldSlide()
        {
            if (!HasAuthority || IsKO || IsDoingRoomExit || IsMutationApplied)
            {
                return false;
            }
            // Reads the jump buffer without clearing it, so the same press can still be seen by
            // ShouldJump afterwards.
            return IsActionBackBufferActive(ActionBackBuffers.Jump, false);
        }

        public bool ShouldAttack()
        {
            if (!HasAuthority || IsKO || IsDoingRoomExit)
            {
                return false;
            }
            // Room exits block attacks, but the buffered press is kept for later.
            return IsActionBackBufferActive(ActionBackBuffers.Attack, true);
        }

        public bool ShouldSpecialAttack(bool clearBuffer = true)
        {
            if (!HasAuthority || IsKO || IsInRadicalMode)
            {
                return false;
            }
            // With clearBuffer false, callers can test for a press without consuming it. Radical
            // mode blocks this input entirely.
            return IsActionBackBufferActive(ActionBackBuffers.SpecialAttack, clearBuffer);
        }

        public bool ShouldHeavyAttack()
        {
            if (!HasAuthority || IsKO)
            {
                return false;
            }
            // Heavy attack depends on how long the attack button is held, not on the buffer. The
            // hold timer is reset on release and by ClearActionBackBuffers.
            return _attackButtonHeldTimer >= GameSettings.Singleton.HeavyAttackHoldButtonDuration;
        }

        public bool ShouldTaunt()
        {
            if (!HasAuthority || IsKO || IsMutationApplied)
            {
                return false;
            }
            // Uses the default clearBuffer, so this consumes the taunt press.
            return IsActionBackBufferActive(ActionBackBuffers.Taunt);
        }

        public bool ShouldCheerUp()
        {
            if (!HasAuthority || IsKO || IsMutationApplied)
            {
                return false;
            }

            // Cheer-up shares its button with revive and needs a fresh press or the bot flag. The
            // other player must be alive, ready, on screen, on the ground and at the same Z, and
            // the two must face each other.
            if (IsJustTriggered(Controller.CheerUpReviveAction) || _isPlayerBotCheerUpReviveActionTriggered)
            {
                foreach (IPlayer p2IPlayer in Scene.Players.Values)
                {
                    Player p2 = (Player)p2IPlayer;
                    if (p2 != this && !p2.IsDead && p2.IsReadyForCheeredUp && p2.IsVisibleOnScreen)
                    {
                        if (p2.OnGround && IsFacing(p2) && p2.IsFacing(this) && p2.Position.Z == this.Position.Z)
                        {
                            // A cheap circle check on the summed radii runs before the ellipse
                            // test. For example, radii of 20 and 20 give 40, squared 1600, so a
                            // distance of 30 (squared 900) goes on to the ellipse check.
                            float cheerDistR = this.CheerUpReachRadius + p2.CheerUpReachRadius;
                            float sqDist = Vector2.DistanceSquared(p2.Position2D, this.Position2D);
                            if (sqDist < cheerDistR * cheerDistR &&
                                EllipseCollisionManager.Singleton.Collide(this.Position.X, this.Position.Y, this.CheerUpReach.X, this.CheerUpReach.Y,
                                    p2.Position.X, p2.Position.Y, p2.CheerUpReach.X, p2.CheerUpReach.Y))
                            {
                                // The first matching player becomes the cheer-up target, and the
                                // scan stops there.
                                _cheerUpTarget = p2;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first other player who can be revived, is visible, is not already being
        /// revived by someone else, and is within reach. Unlike cheer-up, facing, ground and Z do
        /// not matter. Returns null without authority or when NoRevive is active.
        /// </summary>
        protected Player? FindPlayerToRevive()
        {
            if (!HasAuthority)
            {
                return null;
            }

            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.NoRevive))
            {
                return null;
            }

            foreach (IPlayer p2IPlayer in Scene.Players.Values)
            {
                Player p2 = (Player)p2IPlayer;
                if (p2 != this && p2.CanBeRevived && p2.IsVisibleOnScreen && p2._myReviveInstigator == null)
                {
                    float revDistR = this.ReviveReachRadius + p2.ReviveReachRadius;
                    float sqDist = Vector2.DistanceSquared(p2.Position2D, this.Position2D);
                    if (sqDist < revDistR * revDistR &&
                        EllipseCollisionManager.Singleton.Collide(this.Position.X, this.Position.Y, this.ReviveReach.X, this.ReviveReach.Y,
                            p2.Position.X, p2.Position.Y, p2.ReviveReach.X, p2.ReviveReach.Y))
                    {
                        return p2;
                    }
                }
            }

            return null;
        }

        protected bool ShouldRevive()
        {
            if (!HasAuthority)
            {
                return false;
            }

            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.NoRevive))
            {
                return false;
            }

            if (IsJustTriggered(Controller.CheerUpReviveAction) || _isPlayerBotCheerUpReviveActionTriggered)
            {
                // The same press serves both cheer-up and revive. The found target, or null, is
                // stored here even when nothing matches.
                _reviveTarget = FindPlayerToRevive();
                return _reviveTarget != null;
            }

            return false;
        }

        private void SetSandwichAttackInfo(Player sender, SandwichAttackVictimInfo? info)
        {
            if (info == null && _otherPlayerSandwichAttackInfo != null && _otherPlayerSandwichAttackInfo.OtherPlayer == sender)
            {
                // If both players have their buttons held, one player will end up setting another player's info to null,
                // but then set the correct non-null info afterward. To handle the nulls that occur _after_ a non-null value
                // is set, we only clear the info when the sender matches the buttonInfo.OtherPlayer value, so we don't 
                // accidentally clear a correctly-set value.
                _otherPlayerSandwichAttackInfo = null;
            }
            else
            {
                _otherPlayerSandwichAttackInfo = info;
            }
        }

        private void DoSandwichAttack()
        {
            // Only marks the attack as ready to start, and does nothing when no sandwich info is
            // set.
            if (_currentSandwichAttackInfo != null)
            {
                _currentSandwichAttackInfo.CanStartAttack = true;
            }
        }

        private void DoTubularSpinThrown(Player thrower)
        {
            // During a dive kick, the thrower is remembered together with whether replication was
            // possible at that moment, instead of responding right away.
            if (IsInDiveKick)
            {
                // postpone server-to-client message
                _replicateTubularSpinThrownPartner = CanReplicate;
                _tubularSpinThrownPartner = thrower;
            }
            else
            {
                if (HasAuthority)
                {
                    // Otherwise, an authoritative instance queues message type 103 back to the
                    // thrower. It is logged as a thrower cancel.
                    _delayedOutgoingMessages.Enqueue(new DelayedMessageInfo()
                    {
                        Recipent = thrower,
                        MessageType = 103,
                        ExtraInfo = new GameObjectNetworkMessageExtraInfo(this),
                        LogName = "PlayerCancelTubularSpinThrower"
                    });
                }
            }
        }

        private void CancelTubularSpinThrower(Player thrown)
        {
            // Drops the pending throw target, and returns to Idle only if the player is still in
            // the thrower state.
            _tubularSpinPlayerToThrow = null;
            if (_fsm.IsInState((byte)PlayerStates.TubularSpinThrower))
            {
                _fsm.ChangeState((byte)PlayerStates.Idle);
            }
        }

        /// <summary>
        /// Runs the same tests as ShouldCheerUp, but needs no button press and stores no target.
        /// </summary>
        public bool CanCheerUpNearbyPlayer()
        {
            if (!HasAuthority || IsKO)
            {
                return false;
            }

            foreach (IPlayer p2IPlayer in Scene.Players.Values)
            {
                Player p2 = (Player)p2IPlayer;
                if (p2 != this && !p2.IsDead && p2.IsReadyForCheeredUp && p2.IsVisibleOnScreen)
                {
                    if (p2.OnGround && IsFacing(p2) && p2.IsFacing(this) && p2.Position.Z == this.Position.Z)
                    {
                        // Ignore height (Z)
                        float cheerDistR = this.CheerUpReachRadius + p2.CheerUpReachRadius;
                        float sqDist = Vector2.DistanceSquared(p2.Position2D, this.Position2D);
                        if (sqDist < cheerDistR * cheerDistR &&
                            EllipseCollisionManager.Singleton.Collide(this.Position.X, this.Position.Y, this.CheerUpReach.X, this.CheerUpReach.Y,
                                p2.Position.X, p2.Position.Y, p2.CheerUpReach.X, p2.CheerUpReach.Y))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool CanReviveNearbyPlayer()
        {
            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.NoRevive))
            {
                return false;
            }

            // FindPlayerToRevive also returns null without authority, so this reports false in
            // that case too.
            return FindPlayerToRevive() != null;
        }

        private void DoTubularSpinThrower(Player thrown)
        {
            // When the player is the expected throw partner, a team attack is counted for the save
            // and the throw startup animation plays.
            if (_tubularSpinPlayerToThrow == thrown)
            {
                StatsManagerBase.Singleton.IncrementStatForSave(CurrentSave!, (int)global::Paris.Game.Data.GameStatsID.TeamAttacks, 1.0f);
                PlayAnimation("TubularspinThrowStartup");
            }
            else
            {
                if (HasAuthority && thrown != null)
                {
                    // Otherwise, an authoritative instance queues message type 102 to that player,
                    // logged as a thrown cancel. A null player is skipped.
                    _delayedOutgoingMessages.Enqueue(new DelayedMessageInfo()
                    {
                        Recipent = thrown,
                        MessageType = 102,
                        ExtraInfo = new GameObjectNetworkMessageExtraInfo(this),
                        LogName = "PlayerCancelTubularSpinThrown"
                    });
                }
            }
        }

        /// <summary>
        /// Clears the back buffer of all actions (eg. due to entering a cutscene).
        /// </summary>
        public void ClearActionBackBuffers()
        {
            for (int i = 0; i < _actionBackBuffers.Length; i++)
            {
                _actionBackBuffers[i] = 0.0f;
            }
            // Also reset the hold button timers.
            _attackButtonHeldTimer = 0.0f;
            _specialAttackButtonHeldTimer = 0.0f;
            // The force-release flags stop a held button from counting as a hold. The attack flag
            // lifts on release, while the special-attack flag lifts only on a new press.
            AttackButtonForceReleaseHold = true;
            SpecialAttackButtonForceReleaseHold = true;
        }

        /// <summary>
        /// Updates the back buffer for all actions, where a number greater than 0 represents the available time in which an
        /// action that was triggered since the last frame should be considered triggered this frame (i.e. to account for button
        /// presses made too close to when an animation finishes. e.g. hit + punch).
        /// </summary>
        private void UpdateActionBackBuffers(float deltaTime)
        {
            // Buffers are wiped every frame during a cutscene, so nothing pressed there carries
            // over afterwards.
            if (_currentCutscene != null)
            {
                // during cutscenes, player actions have no effect, so we clear all buffers
                Array.Clear(_actionBackBuffers);
                return;
            }

            // Buffers count down only outside a freeze frame and may go negative, since only
            // values above zero count. For example, a 0.15s window at 60 fps lasts about nine
            // frames.
            if (Scene2d.Active.FreezeFrameDuration <= 0.0f)
            {
                for (int i = 0; i < _actionBackBuffers.Length; i++)
                {
                    _actionBackBuffers[i] -= deltaTime;
                }
            }

            if (Controller != null)
            {
                // Handle SpecialAttack timers
                if (IsJustTriggered(Controller.SpecialAttackAction))
                {
                    // The hold timer starts on the press frame itself, so a held press accumulates
                    // from the very first frame.
                    _actionBackBuffers[(int)ActionBackBuffers.SpecialAttack] = GameSettings.Singleton.InputBackBufferDuration;
                    _specialAttackButtonHeldTimer += deltaTime;
                    SpecialAttackButtonForceReleaseHold = false;
                }
                else if (IsTriggered(Controller.SpecialAttackAction) && !SpecialAttackButtonForceReleaseHold)
                {
                    _specialAttackButtonHeldTimer += deltaTime;
                }
                else if (_specialAttackButtonHeldTimer > 0.0f)
                {
                    _specialAttackButtonHeldTimer = 0.0f;
                }

                // Handle Attack timers
                if (IsJustTriggered(Controller.AttackAction))
                {
                    _actionBackBuffers[(int)ActionBackBuffers.Attack] = GameSettings.Singleton.InputBackBufferDuration;
                    _attackButtonHeldTimer += deltaTime;
                    AttackButtonForceReleaseHold = false;
                }
                else if (IsTriggered(Controller.AttackAction) && !AttackButtonForceReleaseHold)
                {
                    _attackButtonHeldTimer += deltaTime;
                }
                else if (_attackButtonHeldTimer > 0.0f)
                {
                    _attackButtonHeldTimer = 0.0f;
                }

                // Releasing the attack button lifts a forced release, so the next press counts its
                // hold normally.
                if (!IsTriggered(Controller.AttackAction))
                {
                    AttackButtonForceReleaseHold = false;
                }

                if (IsJustTriggered(Controller.JumpAction))
                {
                    _actionBackBuffers[(int)ActionBackBuffers.Jump] = GameSettings.Singleton.InputBackBufferDuration;
                }

                if (IsJustTriggered(Controller.BackflipAction))
                {
                    _actionBackBuffers[(int)ActionBackBuffers.Backflip] = GameSettings.Singleton.InputBackBufferDuration;
                }

                if (IsJustTriggered(Controller.TauntAction))
                {
                    _actionBackBuffers[(int)ActionBackBuffers.Taunt] = GameSettings.Singleton.InputBackBufferDuration;
                }

                if (IsJustTriggered(Controller.MenuPause))
                {
                    // Menu pause uses its own, separately configured buffer window.
                    _actionBackBuffers[(int)ActionBackBuffers.MenuPause] = GameSettings.Singleton.InputMenuPauseBackBufferDuration;
                }

                // The combined jump attack action fills both the attack and jump buffers at once.
                if (IsJustTriggered(Controller.JumpAttackAction))
                {
                    _actionBackBuffers[(int)ActionBackBuffers.Attack] = GameSettings.Singleton.InputBackBufferDuration;
                    _actionBackBuffers[(int)ActionBackBuffers.Jump] = GameSettings.Singleton.InputBackBufferDuration;
                }
            }
        }

        protected bool IsActionBackBufferActive(ActionBackBuffers action, bool clearBuffer = true)
        {
            // A buffer is live only while above zero. Clearing it makes one press drive at most
            // one consuming check.
            if (_actionBackBuffers[(int)action] > 0.0f)
            {
                if (clearBuffer)
                {
                    _actionBackBuffers[(int)action] = 0.0f;
                }
                return true;
            }
            return false;
        }

        protected void ClearBackBuffer(ActionBackBuffers action)
        {
            _actionBackBuffers[(int)action] = 0.0f;
        }

        private void DoSomersaultAttack()
        {
            // Each somersault attack adds to the count and resets the loop-finished flag.
            StartAttack(CurrentPlayerAttack, Character.HomingDataType.Normal, true);

            ++_somersaultAttackCount;
            _somersaultLoopFinishedOnce = false;

            // change gravity
            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(Math.Max(BodyComponent.Displacement.Speed.Z, GameSettings.Singleton.SomersaultGravityMaxSpeed));
            BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithZ(GameSettings.Singleton.SomersaultGravityMaxSpeed);
            BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GameSettings.Singleton.SomersaultGravityAcceleration);
        }
    }
}
