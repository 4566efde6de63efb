/*
 * Resets, spawns and updates a player actor each frame. Reset clears per-life state and ends with
 * SelectStartState, which picks the state machine's first state; SpawnIn loads the player info and
 * reuses that selection without reinitialising the machine. Tick runs in a fixed order: room exit
 * and camera-crush handling, animators and HUD flags, the camera collision bit, status effects and
 * mutation, then base.Tick, followed by perks, timers, the player ID input, score popups and
 * landing cleanup. PreTick and PostTick forward to an applied mutation. DoGroundImpact applies the
 * current attack to enemies around the player, and StartPerk and StopPerk pair each status effect
 * with its side state.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Paris.Combat;
using CalteRia;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Achievements;
using CalteRia.Audio;
using CalteRia.Scene;

using Paris.Game.Actor.Camera;
using Paris.Game.Controller;
using Paris.Game.Damage;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.Game.Combat;
using Paris.Game.System.Progression;
using Paris.Game.Data;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, ITrigger3DActivator, IHealthBlink
    {
        public override void Reset()
        {
            // The fields up to this point are cleared before base.Reset() runs, so base reset
            // logic already sees them cleared; everything below is reset after it.
            DEBUG_REMOVEME_sentFreeze = false;

            _pInfo = null;
            IsLeavingGame = false;
            // Puts the default health stat back; LoadPlayerInfo only builds a PlayerHealthStat
            // when the current stat is not already one, so this step makes a fresh one get built
            // on the next load.
            _damageTaker.HealthStat = _defaultHealthStat;
            _crushedTimer = 0.0f;
            _playerBotTarget = null;
            _playerBotAvoid = null;
            _currentRoomExit = null;
            _roomExitStartTimer = 0.0f;
            _isSuperJump = false;
            _isFullJump = false;
            _isDoubleJump = false;
            _hasDoneAerialRisingKick = false;
            

            base.Reset();

            _vfxLayerAnimatorPriorityOverride = -1.0f;
            _vfxLayerAnimator.Reset();
            _vfxLayerAnimator.Visible = false;

            _playerSpawnIDAnim.Reset();
            _playerSpawnIDShowTimer = 0.0f;

            _oneUpAnim.Reset();
            _oneUpTimer = 0.0f;

            _buttonMashAnim.Reset();
            _buttonMashAnim.Visible = false;

            _coopAttackReplySnd = -1;

            _reviveAnim.Reset();
            _reviveAnim.Visible = false;
            // The instigator button is shown again here even though the revive animation is
            // hidden; it is only touched when it exists.
            if (_reviveInstigatorButton != null)
                _reviveInstigatorButton.Visible = true;

            // MaxValue puts the first ShowPlayerID press far outside the double-tap window. Tick
            // only adds time while the value is below 10, so it stays at MaxValue until a press
            // sets it to 0.
            _lastShowPlayerIDTime = float.MaxValue;

            // All tutorial flags are cleared; LoadPlayerInfo reads HowToPlayActive when it sets
            // MinHP, so a tutorial setting from a previous life does not carry over.
            HowToPlayActive = false;
            HowToPlayAlwaysHit = false;
            HowToPlayAllowBackAttacks = false;
            HowToPlayDisallowGrabbingEnemies = false;
            HowToPlayInvincibility = false;
            HowToPlayHasBeenHurt = false;
            HowToPlayHurtReactionDelayTimer = 0.0f;
            HowToPlayHurtShouldPause = false;
            HowToPlayHurtDidPause = false;
            HowToPlayEscapeRollOnHit = false;
            HowToPlayWakeUpRollOnHit = false;
            HowToPlayQuickStandOnHit = false;
            HowToPlayRadicalMode = false;

            _isPlayerBotCheerUpReviveActionTriggered = false;

            // set default collision type
            if (BodyComponent != null)
            {
                // The mask starts without the CAMERA bit; Tick adds or removes that bit every
                // frame depending on the state.
                BodyComponent.CollisionType = CollisionFlag.PLAYER;
                BodyComponent.CollisionMask = CollisionFlag.PLAYFIELD;
                BodyComponent.CollideWithTiles = PlayfieldFlag.ALL;
            }

            // Queued actions and status effects are dropped, so perks such as Vampire or Rush do
            // not survive into the new life.
            ClearActionBackBuffers();
            ClearStatusEffects();

            _combatRing.Reset();

            _invulnerabilityTimer = 0.0f;
            _lastMovementFlip = HorizontalFlipped;

            _radicalModeTimer = 0.0f;
            _radicalModeWaitingToActivate = false;
            _radicalModeTrailActive = false;

            _survivalGameOverLightmoteFX = null;
            IsSurvivalGameOverActive = false;

            _currentSandwichAttackInfo = null;
            _otherPlayerSandwichAttackInfo = null;

            CutsceneCollisionsEnabled = true;

            _tubularSpinPlayerToThrow = null;
            _replicateTubularSpinPlayerToThrow = false;
            _tubularSpinThrownPartner = null;
            _replicateTubularSpinThrownPartner = false;
            CanDoTubularSpin = false;

            _specialGrabInstigator = null;
            _cheerUpTarget = null;
            _reviveTarget = null;
            _replicateCheerUpTarget = false;

            _smallBiteGrabTimer = 0.0f;
            _smallBiteGrabType = GrabType.None;

            _grabAbortTarget = null;
            _replicateGrabAbortTarget = false;
            _fallInHoleDamage = 0;

            // The climb-out point starts at the spawn position; Tick's crush handling invalidates
            // it when the player is still within 5 units of it.
            _climbOutPos = Position;
            ClimbOutRepositionDelay = 0.0f;

            // Runs before SelectStartState at the end of Reset, which branches on
            // _currentCutscene.
            DetectCutsceneLock();

            _finishCelebration = false;
            _shouldCelebrate = false;
            _shouldCelebrateWithVO = false;

            if (_whirlwindFX != null)
            {
                // The effect is deactivated before the reference is dropped, so it does not keep
                // running with nothing left to stop it.
                _whirlwindFX.Active = false;
                _whirlwindFX = null;
            }
            
            _hasUnlockedSpecialAttackAir = false;
            _hasUnlockedSpecialAttackDodge = false;
            _hasUnlockedRadicalMode = false;

            _knockdownEscapeRollWindowTimer = 0.0f;

            _specialSparkFX = null;

            _specialActivationFreezeFramePending = false;
            _specialActivationFreezeFrameActive = false;
            _specialActivationCanHoldFrame = false;
            _specialActivationFreezeFrameTimer = 0.0f;

            _superDiveKickImpactActive = false;
            _superDiveKickImpactTimer = 0.0f;
            _superDiveKickDunked = false;
            _superDiveKickSpeedlines = null;
            _superDiveKickImpact = null;
            _superDiveKickImpact2 = null;

            AddAsCameraTarget();

            _scorePopups.Clear();

            _showReviveInstigatorHUD = false;

            _reviveInstigatorTimer = 0.0f;
            // In editor mode the revive gauge and button are not touched at all.
            if (!ContextManager.Singleton.EditorMode)
            {
                _reviveInstigatorGauge.SetRatio(0.0f);

                _reviveInstigatorGauge.OverrideRenderPriority.ID = "HUDAction";
                _reviveInstigatorButton.OverrideRenderPriority.ID = "HUDAction";
            }

            _myReviveInstigator = null;
            _isMyReviveInstigatorAcknowledged = false;

            _showGrabReactionHUD = false;

            _showSpecialAttackReminderHUD = false;
            // The reminder waits the full initial delay from settings again before it can show.
            _specialAttackReminderDelayTimer = GameSettings.Singleton.SpecialAttackReminderInitialDelay;
            _specialAttackReminderShowTimer = 0.0f;

            // Tick turns boundary X collision off during a room exit; this restores it for the new
            // life.
            BodyComponent.CollideWithBoundaryX = true;

            // The palette is applied here only when GamePInfo is available; LoadPlayerInfo applies
            // it again from the info it loads.
            if (GamePInfo != null)
            {
                Animator.CurrentAnimationTextureID = (int)GamePInfo.SelectedPalette;
            }

            _postBossInvincibility = false;

            // Reset requests for the mutation system
            _mutation = null;
            // Pending mutation requests are dropped; SelectStartState below may load the saved
            // mutation again.
            _mutationNextAttack = null;
            _replicateMutationNextAttack = false;

            _mutationMorphFX = null;
            CounterThreatActive = false;
            CounterThreatTimer = 0.0f;
            MovementSpeedMultiplier = 1.0f;
            // Cleared here, then possibly set to true by SelectStartState when a saved mutation is
            // loaded.
            _mutationWasRecognizedState = false;
            // Passing true reinitialises the state machine before the start state is chosen.
            SelectStartState(true);

        }

        /// <summary>
        /// Chooses the first state in priority order: Idle in the editor, WaitForGameToLoad without
        /// player info, Cutscene when one is set, Fall when above the floor, otherwise Idle. The
        /// saved mutation is loaded before the player-info check, so it can be applied even when
        /// the player ends up waiting for the game to load.
        /// </summary>
        private void SelectStartState(bool setState)
        {
            // Only Reset passes true; SpawnIn passes false and keeps the machine's existing setup.
            if (setState)
                _fsm.Init();

            if (ContextManager.Singleton.EditorMode)
            {
                // The editor skips mutation loading and every gameplay check.
                _fsm.ChangeState((byte)PlayerStates.Idle);
                return;
            }

            // sanity check the mutation
            if (GamePInfo != null && GamePInfo.LoadedMutationIndex < PlayerMutationList.Singleton.Items.Count)
            {
                // Only an index below the list's count loads a mutation; the stored index picks a
                // PlayerMutationInfo that is turned into a mutation and activated.
                int index = GamePInfo.LoadedMutationIndex;

                PlayerMutationInfo info = PlayerMutationList.Singleton.Items[index];

                LoadMutation(PlayerMutation.Create(info));
                ActivateMutation(true, false);
                _mutationWasRecognizedState = true; // Force no quick morph at the start of the game
            }

            if (_pInfo == null)
            {
                _fsm.ChangeState((byte)PlayerStates.WaitForGameToLoad);
                return;
            }

            if (_currentCutscene != null)
            {
                _fsm.ChangeState((byte)PlayerStates.Cutscene);
                return;
            }

            // Z strictly above the floor height selects Fall, while equal height counts as
            // standing. For example, with a floor height of 0, Z 12 falls and Z 0 idles.
            HeightmapInfo playfieldHeightInfo = Scene2d.Active.Playfield.GetHeightAtPos(Position2D, true);
            if (Position.Z > playfieldHeightInfo.Height)
            {
                _fsm.ChangeState((byte)PlayerStates.Fall);
                return;
            }

            _fsm.ChangeState((byte)PlayerStates.Idle);
        }

        /// <summary>
        /// Loads the given player info when there is one, plays the respawn sound for a mid-game
        /// spawn and picks the start state. _spawnDroppingIn is true when the spawn is not at the
        /// start or the player is above the floor, unless forced. For example, a start spawn on the
        /// floor gives false, and a mid-level spawn gives true. While it is true the crush test
        /// skips its half-screen check, and Tick clears it once the player has landed and is
        /// visible.
        /// </summary>
        public void SpawnIn(PlayerInfo playerInfo, bool spawnAtStart, bool forced)
        {
            HeightmapInfo playfieldHeightInfo = Scene2d.Active.Playfield.GetHeightAtPos(Position2D, true);
            _spawnDroppingIn = (spawnAtStart == false ||
                Position.Z > playfieldHeightInfo.Height) && !forced;

            // The cast throws an InvalidCastException if the info is not a GamePlayerInfo.
            if (playerInfo != null)
                LoadPlayerInfo((GamePlayerInfo)playerInfo);

            // Respawn sound
            if (CharacterInfo != null)
            {
                // The sound is skipped for start spawns, for the tutorial controller and for
                // forced spawns.
                if (!spawnAtStart && !(Controller is HowToPlayPlayerController) && !forced)
                {
                    // NOTE: Do not use 'AudioID' ... it may get stomped by a private match state machine
                    AudioManager.Singleton.PlaySound(CharacterCommonInfo.SpawnSound, -1);
                }
            }

            SelectStartState(false);
        }

        public void CutscenePlayAnimation(string anim)
        {
            PlayAnimation(anim, false, 1.0f);
        }

        /// <summary>
        /// Only reports whether player info is already held; it loads nothing.
        /// </summary>
        private bool TryLoadPlayerInfo()
        {
            return _pInfo != null;
        }

        /// <summary>
        /// Stores the info, then sets which moves are unlocked. Air and dodge specials start
        /// unlocked and radical mode locked. Story mode locks both specials again and walks the
        /// power levels from 1 up to PowerLevel, unlocking each level's bonus and stopping at the
        /// first missing level. For example, with PowerLevel 3, a dodge bonus at level 2 and a
        /// radical bonus at level 3, dodge and radical end up unlocked and air does not. Survival
        /// mode and the custom setting unlock radical mode.
        /// </summary>
        private void LoadPlayerInfo(GamePlayerInfo pInfo)
        {
            _pInfo = pInfo;

			// The achievement is only unlocked for a local player whose character has the internal
			// name shown.
			if (_pInfo.IsLocalPlayer)
			{
				if ( CharacterInfo != null && CharacterInfo.InternalName == "Casey" )
				{
					AchievementManagerBase.Singleton.UnlockAchievement( (int)global::Paris.Game.Data.AchievementID.Serendipity, CurrentSave );
				}
			}

            // Applies the selected palette as the animator's texture ID.
            Animator.CurrentAnimationTextureID = (int)pInfo.SelectedPalette;

            _hasUnlockedSpecialAttackAir = true;
            _hasUnlockedSpecialAttackDodge = true;
            _hasUnlockedRadicalMode = false;
            if (GameInfo.Singleton.GameMode == GameMode.Story)
            {
                _hasUnlockedSpecialAttackAir = false;
                _hasUnlockedSpecialAttackDodge = false;
                for (int level = 1; level <= _pInfo.PowerLevel; ++level)
                {
                    var stats = PowerLevelList.Singleton.GetPowerLevel(level);
                    if (stats == null)
                        break;

                    switch (stats.BonusType)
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
                }
            }
            else if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                _hasUnlockedRadicalMode = true;
            }

            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.RadicalModeAndExtraNP))
            {
                _hasUnlockedRadicalMode = true;
            }

            // An existing PlayerHealthStat is kept; otherwise one is built from this player's
            // info.
            if (_damageTaker.HealthStat is PlayerHealthStat == false)
            {
                _damageTaker.HealthStat = new PlayerHealthStat(_pInfo);
            }

            // Set the Min HP
            if (HowToPlayActive == false && HasAuthority)
            {
                if (CheatManager.Singleton.IsActive((int)CheatType.OneHitKO))
                {
                    MinHP = 1;
                }
                else
                {
                    MinHP = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing when the scene has no current camera.
        /// </summary>
        private void AddAsCameraTarget()
        {
            GameCamera2d curCamera = Scene2d.Active.CurrentCamera;
            if (curCamera != null)
            {
                curCamera.AddTarget(this);
            }
        }

        /// <summary>
        /// Deactivates the player and, when its info is known, removes that info from the active
        /// scene's players.
        /// </summary>
        public override void LoseFocus()
        {
            base.LoseFocus();

            Active = false;

            if (PInfo != null)
                Scene2d.Active.RemovePlayer(PInfo);
        }

        /// <summary>
        /// Restarts the spawn ID timer, which Tick then adds to each frame while the player has
        /// control.
        /// </summary>
        public override void JustSpawned()
        {
            base.JustSpawned();
            _playerSpawnIDShowTimer = 0.0f;
        }

        /// <summary>
        /// The mutation's PreTick runs after the base one and only while a mutation is applied.
        /// </summary>
        public override void PreTick()
        {
            base.PreTick();
            if (IsMutationApplied)
            {
                _mutation.PreTick();
            }
        }

        /// <summary>
        /// When a mutation is applied it runs its own PostTick and the attack-interrupt check is
        /// skipped; otherwise that check runs.
        /// </summary>
        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);
            if (IsMutationApplied)
            {
                _mutation.PostTick(deltaTime);
            }
            else
            {
                CheckAttackInterrupted();
            }

        }

        /// <summary>
        /// If the machine is still in an attack state while the animator already plays the idle
        /// animation, the machine is moved to Idle so the state matches the animation shown.
        /// </summary>
        protected void CheckAttackInterrupted()
        {
            if (IsAttackState(_fsm.CurrentState)
                && Animator.CurrentAnimationName == GetIdleAnim())
            {
                _fsm.ChangeState((byte)PlayerStates.Idle);
            }
        }

        public override void Tick(float deltaTime)
        {
            // During a room exit the start timer counts down, and boundary X and wall collision
            // are switched off so the player can leave the screen; Reset turns boundary X back on.
            if (IsDoingRoomExit)
            {
                if (_roomExitStartTimer > 0.0f)
                {
                    _roomExitStartTimer -= deltaTime;
                }

                BodyComponent.CollideWithBoundaryX = false;
                BodyComponent.IgnoreWalls = true;
            }

            // Crushed by the camera!
            if (HasAuthority && !IsKO)
            {
                // Crushed means that on one axis both the camera and the playfield push by more
                // than 4 units in opposite directions, or that the camera pushes by more than half
                // the screen width while the player is not dropping in. For example, camera X +6
                // and playfield X -5 give (true == true), so the player is crushed; +6 and +5 give
                // (true == false), so the player is not.
                if ((Math.Abs(BodyComponent.CameraCollision.X) > 4.0f &&
                    Math.Abs(BodyComponent.PlayfieldCollision.X) > 4.0f &&
                    (BodyComponent.CameraCollision.X > 0.0f) == (BodyComponent.PlayfieldCollision.X < 0.0f)) ||
                    (Math.Abs(BodyComponent.CameraCollision.Y) > 4.0f &&
                    Math.Abs(BodyComponent.PlayfieldCollision.Y) > 4.0f &&
                    (BodyComponent.CameraCollision.Y > 0.0f) == (BodyComponent.PlayfieldCollision.Y < 0.0f)) ||
                    (!_spawnDroppingIn && (Math.Abs(BodyComponent.CameraCollision.X) > EngineSettings.Singleton.GameResolution.X * 0.5f)))
                {
                    // The timer only grows while the crush lasts on consecutive frames; any frame
                    // without it, or a KO or missing authority, sets it back to 0.
                    _crushedTimer += deltaTime;

                    // Delay before getting lifted in the air to deal with BoundaryFlag issues on resize
                    if (_crushedTimer > 1.0f)
                    {
                        // Temporarily invalidate the climb out position if same as current position
                        // This shouldn't happen and would result in bad level design
                        if ((Position2D - ClimbOutPosition.ToVector2()).Length() < 5.0f)
                        {
                            // The climb-out point is set to float.MinValue coordinates when it is
                            // within 5 units of the player, so the teleport does not drop the
                            // player back into the same spot.
                            _climbOutPos = new Vector3(float.MinValue, float.MinValue, 0.0f);
                        }

                        TeleportToClimbOutPosition(true, EngineSettings.Singleton.GameResolution.Y);
                        // Both collision vectors are zeroed so the crush test starts from nothing
                        // after the teleport, and the player enters Fall with the timer cleared.
                        BodyComponent.CameraCollision = Vector3.Zero;
                        BodyComponent.PlayfieldCollision = Vector3.Zero;
                        _fsm.ChangeState((byte)PlayerStates.Fall);
                        _crushedTimer = 0.0f;
                    }
                }
                else
                {
                    _crushedTimer = 0.0f;
                }
            }
            else
            {
                _crushedTimer = 0.0f;
            }

            // CHEAT: Allow falling into pits
            if (CheatManager.Singleton.IsActive((int)CheatType.NoPits))
            {
                // With the NoPits cheat, a player inside a pit outside Cutscene or FallInHole has
                // its Z moved into the playfield collision's Z and its position Z set to 0.
                if (IsInsidePit &&
                    !_fsm.IsInState((byte)PlayerStates.Cutscene) &&
                    !_fsm.IsInState((byte)PlayerStates.FallInHole))
                {
                    BodyComponent.PlayfieldCollision = BodyComponent.PlayfieldCollision.WithZ(Position.Z);
                    Position = Position.WithZ(0.0f);
                }
            }

            if (_vfxLayerAnimator.Visible)
                _vfxLayerAnimator.Tick(deltaTime);

            // Play the REPLY coop sound when ready so we don't play both sounds at the same time.
            if (_coopAttackReplySnd >= 0 && CharacterInfo != null && !AudioManager.Singleton.IsSoundPlaying(
                CharacterInfo.CoopAttackSound))
            {
                // A value of -1 means no reply sound is queued; the queued sound waits until
                // CoopAttackSound stops and is then played once.
                AudioManager.Singleton.PlaySound(_coopAttackReplySnd, -1);
                _coopAttackReplySnd = -1;
            }

            if (_oneUpTimer > 0.0f)
            {
                // The one-up animation only advances while its timer is positive.
                _oneUpAnim.Tick(deltaTime);
                _oneUpTimer -= deltaTime;
            }

            if (_buttonMashAnim.Visible)
                _buttonMashAnim.Tick(deltaTime);

            if (_reviveAnim.Visible)
                _reviveAnim.Tick(deltaTime);

            // && binds tighter than ||: the HUD shows when the player is in Idle or Walk and a
            // player to revive is found, or when it is in CheerUp with a revive target.
            _showReviveInstigatorHUD = (_fsm.IsInState((byte)PlayerStates.Idle) ||
                _fsm.IsInState((byte)PlayerStates.Walk)) && (FindPlayerToRevive() != null) ||
                (_fsm.IsInState((byte)PlayerStates.CheerUp) && _reviveTarget != null);

            if (HasAuthority)
            {
                // The special attack reminder only advances on the instance with authority.
                UpdateSpecialAttackReminder(deltaTime);
            }

            // A KO'd player is still carried by a moving floor (see SetReviveInstigator), so its
            // climb-out point keeps being updated while that passive speed moves it.
            if ((HasControl && !_fsm.IsInState((byte)PlayerStates.KnockdownFall)) ||
                (_fsm.IsInState((byte)PlayerStates.KO) && BodyComponent.PlayfieldPassiveSpeed != Vector3.Zero))
            {
                UpdateClimbOutPosition(deltaTime);
            }

            // If the camera is scrolling, then clear the player collision flag (the camera bounds'
            // collision; the playfield keeps holding the player up)
            BeatEmUpCamera camera = Scene2d.Active.CurrentCamera as BeatEmUpCamera;
            if (camera != null)
            {
                // The CAMERA bit is removed in the listed states, during a room exit, or in Fall
                // or Jump while both Z and vertical speed are negative; otherwise it is added back
                // every frame.
                if (_fsm.IsInState((byte)PlayerStates.HowToPlayHop) ||
                    _fsm.IsInState((byte)PlayerStates.Cutscene) ||
                    _fsm.IsInState((byte)PlayerStates.KnockdownFall) ||
                    ((_fsm.IsInState((byte)PlayerStates.Fall) || _fsm.IsInState((byte)PlayerStates.Jump)) &&
                    (Position.Z < 0.0f && BodyComponent.Displacement.Speed.Z < 0.0f)) ||
                    (IsDoingRoomExit))
                {
                    BodyComponent.CollisionMask &= (~CollisionFlag.CAMERA);
                }
                else
                {
                    BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                }
            }

            // Update
            UpdateActionBackBuffers(deltaTime);
            // Queued actions, status effects and the combat ring advance before the mutation and
            // before base.Tick.
            UpdateStatusEffects(deltaTime);

            _combatRing.Tick(deltaTime);

            // Did the whirlwind finish?
            if (_whirlwindFX != null &&
                ((AnimatedGameObject)_whirlwindFX).Animator.CurrentAnimationName == "WhirlwindDustEnd" &&
                ((AnimatedGameObject)_whirlwindFX).Animator.Finished)
            {
                _whirlwindFX.Active = false;
                _whirlwindFX = null;
            }

            if (IsMutationApplied)
            {

                float previousTimer = _mutation.SpecialRechargeTimer;
                _mutation.Tick(deltaTime);

                // NP gain FX fires on any frame where the recharge timer rises and ends at or
                // above MaxNP. For example, with MaxNP 100, going from 98 to 101 fires it, and
                // staying at 101 does not.
                if ((previousTimer < _mutation.SpecialRechargeTimer) && (_mutation.SpecialRechargeTimer >= MaxNP))
                {
                    StartNinjaPowerGainFX();
                }
            }

            _trail.ForceActive = _radicalModeTrailActive;

            // The animator's audio messages are muted while a mutation is applied.
            Animator.AudioMessageEnabled = IsMutationApplied == false;

            // base.Tick runs after the pre-updates above and before the perk and timer handling
            // below.
            base.Tick(deltaTime);

            // Perks and grab recovery are skipped while the player is dead or a cutscene is set.
            if (!IsDead && _currentCutscene == null)
            {
                // Apply perk updates
                if (HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower))
                {
                    CharacterInfo charInfo = CharacterInfo;
                    if (charInfo != null)
                    {
                        // ... start the effect if it has not been done yet
                        if (!TintedFlashEffect.Active || TintedFlashEffect.Animation == null || TintedFlashEffect.Animation != charInfo.InfiniteNinjaPowerFlash)
                        {
                            StartTintedFlashEffect(charInfo.InfiniteNinjaPowerFlash, TintedFlashFX.LoopType.Loop);
                        }

                        // ... update the trail hue that follows this rainbow vomit
                        if (TintedFlashEffect.Active && TintedFlashEffect.Animation == charInfo.InfiniteNinjaPowerFlash)
                        {
                            Color? flashColor;
                            TintedFlashMode mode;
                            TintedFlashEffect.GetCurrentShaderParameters(out flashColor, out mode);
                            // The trail hue follows the flash colour of the current frame and is
                            // cleared when the shader has none.
                            if (flashColor.HasValue)
                            {
                                _trail.HueOverride = ColorHelper.GetHue(flashColor.Value);
                            }
                            else
                            {
                                _trail.HueOverride = null;
                            }
                        }
                    }
                }
                if (HasStatusEffect(StatusEffectTypes.Whirlwind))
                {
                    CharacterInfo charInfo = CharacterInfo;
                    if (charInfo != null)
                    {
                        if (!TintedFlashEffect.Active || TintedFlashEffect.Animation == null || TintedFlashEffect.Animation != charInfo.WhirlwindFlash)
                        {
                            StartTintedFlashEffect(charInfo.WhirlwindFlash, TintedFlashFX.LoopType.Loop);
                        }
                    }
                }
                if (HasStatusEffect(StatusEffectTypes.Vampire))
                {
                    if (HasControl)
                    {
                        // The timer only drains while the player has control, and each expiry adds
                        // one full period, so the rate holds. For example, at 2 HP per second the
                        // period is 0.5 s, and 1 HP is lost each period but only while HP is above
                        // 1, so this perk never takes the last point.
                        _vampireHPLossTimer -= deltaTime;
                        if (_vampireHPLossTimer <= 0.0f)
                        {
                            _vampireHPLossTimer += (1.0f / GameSettings.Singleton.SurvivalVampireHPLossPerSec);
                            if (HP > 1)
                            {
                                HurtDirect(1);
                            }
                        }
                    }
                }

                if (_isInGrabRecovery)
                {
                    _grabRecoveryTimer -= deltaTime;
                    // Recovery ends once the timer goes below zero.
                    if (_grabRecoveryTimer < 0.0f)
                    {
                        StopGrabRecovery();
                    }
                }
            }

            if (_pInfo != null && ComboPointsExpirationTimer > 0.0f && _currentCutscene == null)
            {
                // Combo points expire only with player info loaded, a positive timer and no
                // cutscene, and in Survival only when the mode allows it. On expiry the points go
                // to 0 and the non-positive timer stops this branch.
                if ((GameInfo.Singleton.GameMode != GameMode.Survival) || (GameInfo.Singleton.SurvivalInfo.CanComboPointsExpire))
                {
                    ComboPointsExpirationTimer -= deltaTime;
                    if (ComboPointsExpirationTimer <= 0.0f)
                    {
                        ComboPoints = 0;
                    }
                }
            }

            // Radical mode handling
            if (_radicalModeTimer > 0.0f)
            {
                // When the timer reaches zero the trail and flash stop; while it runs, the flash
                // is started again whenever none is active. StopPerk sets the timer to 0.0001 so
                // that the next frame ends it here.
                _radicalModeTimer -= deltaTime;

                if (_radicalModeTimer <= 0.0f)
                {
                    _radicalModeTrailActive = false;
                    StopTintedFlashEffect();
                }
                else
                {
                    if (!TintedFlashEffect.Active)
                    {
                        StartTintedFlashEffect(_radicalModeTintedFlashAnimation, TintedFlashFX.LoopType.Loop);
                    }
                }
            }

            // Grab state handling for surprise attacks, etc
            if (_smallBiteGrabTimer > 0.0f)
            {
                _smallBiteGrabTimer -= deltaTime;
            }

            // Show player IDs
            if (_lastShowPlayerIDTime < 10.0f)
                _lastShowPlayerIDTime += deltaTime;

            if (HasControl)
            {
                _playerSpawnIDShowTimer += deltaTime;

                if (Controller != null &&
                    Controller.IsJustTriggered(Controller.ShowPlayerIDAction))
                {
                    // Check if Show Player ID is double tapped
                    // within the specified double tap time
                    if (_lastShowPlayerIDTime <= GameSettings.Singleton.ShowPlayerIdDoubleTapTimer)
                    {
                        // A second press within ShowPlayerIdDoubleTapTimer of the previous one
                        // broadcasts the message to every object; otherwise only this player gets
                        // it. For example, with a 0.3 s window, presses 0.2 s apart broadcast and
                        // presses 0.5 s apart do not.
                        SendMessageAll((int)global::Paris.GameMessageType.ShowPlayerID);
                    }
                    else
                    {
                        SendMessage(this, (int)global::Paris.GameMessageType.ShowPlayerID);
                    }

                    // Un-toggle to prevent clutter spam
                    _lastShowPlayerIDTime = 0.0f;
                }
            }

            // Score popups
            for (int i = _scorePopups.Count - 1; i >= 0; --i)
            {
                // The list is walked backwards so RemoveAt does not skip the next entry.
                // InfiniteNinjaPower popups are removed as soon as that effect ends, even before
                // their timer runs out.
                ScorePopup popup = _scorePopups[i];
                popup.Timer -= deltaTime;

                if ((popup.Type == ScorePopupType.InfiniteNinjaPower && !HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower))
                    || popup.Timer <= 0.0f)
                {
                    _scorePopups.RemoveAt(i);
                }
            }

            if(IsOnGround && !IsKO && !IsInStateKO)
            {
                // On the ground and not KO, a set cutscene forces the Cutscene state; otherwise a
                // pending celebration starts LevelCelebration. The jump flags are reset on every
                // grounded frame either way.
                if(_currentCutscene != null && !_fsm.IsInState((byte)PlayerStates.Cutscene))
                {
                    _fsm.ChangeState((byte)PlayerStates.Cutscene);
                }
                else if (_shouldCelebrate)
                {
                    _fsm.ChangeState((byte)PlayerStates.LevelCelebration);
                }
                _hasDoneAerialRisingKick = false;
                _isFullJump = false;
                _isDoubleJump = false; 
            }

            // Drop-in ends once the player is grounded, moved less than 16 units on Z in the
            // previous step and is visible on screen.
            if (IsOnGround && OnGround && Math.Abs(BodyComponent.PreviousDisplacement.Z) < 16f &&
                IsVisibleOnScreen && _spawnDroppingIn)
            {
                _spawnDroppingIn = false;
            }

            if (_ninjaPowerFlashFX != null && _ninjaPowerFlashFX.Active)
            {
                // The flash follows the player at a quarter of its visibility height, and the
                // reference is dropped once the effect is inactive.
                Vector3 pos = Position.WithZ(Position.Z + GetVisibilityZone().Height / 4);
                pos.Y += 0.01f; // "Be in front of"

                _ninjaPowerFlashFX.Position = pos;
            }
            else if (_ninjaPowerFlashFX != null)
            {
                _ninjaPowerFlashFX = null;
            }

            // Tick blink animation
            _healthBlink.Tick();

            // Tick invulnerability
            if (_invulnerabilityTimer > 0.0f)
            {
                _invulnerabilityTimer -= deltaTime;
                // Invulnerability is only lifted when this timer expires and the damage taker's
                // own internal timer is not holding it.
                if (_invulnerabilityTimer <= 0.0f && !_damageTaker.IsInvulnerableByInternalTimer)
                {
                    _damageTaker.IsInvulnerable = false;
                }
            }

            TickSuperDiveKickImpact(deltaTime);

            // Tick morphing timers
            if (_mutationPostMorphDelay > 0.0f)
            {
                _mutationPostMorphDelay -= deltaTime;
            }

            if (_mutationQuickMorphCooldown > 0.0f)
            {
                _mutationQuickMorphCooldown -= deltaTime;
            }

            // The quick-morph VFX plays on any frame where the recognized state differs from the
            // previous frame's while a mutation is applied; the value is stored afterwards for the
            // next comparison.
            if (IsMutationApplied && _mutationWasRecognizedState != IsMutationRecognizedState)
            {
                StartMutationQuickMorphVFX();
            }

            _mutationWasRecognizedState = IsMutationRecognizedState;
        }

        /// <summary>
        /// Hits each enemy that can be ground-hit and is not in _groundImpactVictims. The reach is
        /// tested in two phases: a circle of the larger reach axis, then an ellipse. Freezing is
        /// disabled while hits are applied and set to true again at the end rather than to its
        /// previous value.
        /// </summary>
        protected void DoGroundImpact(Vector2 reach, float freezeDuration)
        {
            _canCurrentlyBeFrozen = false;

            // For example, reach (40, 20) gives a radius of 40 and a squared radius of 1600.
            float groundImpactRadiusSquared = (float)Math.Pow(Math.Max(reach.X, reach.Y), 2.0);

            var enemies =  Scene.GetGameObjectsOfType<Game.Actor.Enemy>();
            foreach (Game.Actor.Enemy enemy in enemies)
            {
                if (enemy.CanBeGroundHitByDiveKick && !_groundImpactVictims.Contains(enemy))
                {
                    // Are they armored?
                    bool hasArmorVulnerabilityBox = true;
                    // hasArmorVulnerabilityBox becomes false as soon as any box exists, so it
                    // stays true only for an enemy with no vulnerability boxes, and that enemy is
                    // skipped. hasOnlyShieldVulnerabilityBoxes stays true when every box is a
                    // shield box.
                    bool hasOnlyShieldVulnerabilityBoxes = true;
                    for (int i = 0; i < enemy.GetVulnerabilityBoxCount(); ++i)
                    {
                        if (enemy.IsShieldBox(i) == false)
                        {
                            hasOnlyShieldVulnerabilityBoxes = false;
                        }
                        hasArmorVulnerabilityBox = false;
                    }

                    // Fully armored must stay for special animation
                    if (!hasArmorVulnerabilityBox)
                    {
                        if (hasOnlyShieldVulnerabilityBoxes)
                        {
                            // Enemies with only shield boxes are never damaged here; when they are
                            // in reach they only get BlockIncomingAttack with the attack's damage
                            // info.
                            float shieldDistSqr = Vector2.DistanceSquared(enemy.Position2D, Position2D);
                            // The height check only requires the enemy's Z to be below the
                            // player's Z plus the impact height setting.
                            if (shieldDistSqr < groundImpactRadiusSquared && enemy.Position.Z < Position.Z + GameSettings.Singleton.SuperDiveKickGroundImpactHeight &&
                                EllipseCollisionManager.Singleton.Collide(
                                    Position.X, Position.Y, reach.X, reach.Y,
                                    enemy.Position.X, enemy.Position.Y, 1.0))
                            {
                                DamageInfoEx damageInfo = CurrentAttack.GenerateDamageInfo(this);
                                if (IsInRadicalMode)
                                {
                                    // In radical mode the damage is multiplied by
                                    // RadicalModeDmgMultiplier before the hit is built.
                                    damageInfo.SetDamage(null, damageInfo.Damage * GameSettings.Singleton.RadicalModeDmgMultiplier);
                                }
                                AttackResultEx result = new AttackResultEx(enemy, damageInfo);
                                enemy.BlockIncomingAttack(damageInfo, result);
                            }
                        }
                        else
                        {
                            // Distance is the broadphase, given the circular reach
                            // It should the the first check even if quickly resolved as false
                            float distSqr = Vector2.DistanceSquared(enemy.Position2D, Position2D);
                            if(distSqr < groundImpactRadiusSquared && enemy.Position.Z < Position.Z + GameSettings.Singleton.SuperDiveKickGroundImpactHeight)
                            {
                                // Narrow-phase, simple ellipse collision is enough and very fast
                                // Assume hitboxes are ellipses of the same size
                                if (EllipseCollisionManager.Singleton.Collide(
                                    Position.X, Position.Y, reach.X, reach.Y,
                                    enemy.Position.X, enemy.Position.Y, 1.0))
                                {
                                    // Prepare the appropriate attack
                                    DamageInfoEx damageInfo = CurrentAttack.GenerateDamageInfo(this);
                                    if (IsInRadicalMode)
                                    {
                                        damageInfo.SetDamage(null, damageInfo.Damage * GameSettings.Singleton.RadicalModeDmgMultiplier);
                                    }
                                    // For a shield breaker, the two enemy types with an active
                                    // shield get OnAttackBlock first and the attack is then
                                    // applied to them as well.
                                    if (CurrentAttack.IsShieldBreaker)
                                    {
                                        if (enemy is Zorax && (enemy as Zorax).IsShieldActive)
                                        {
                                            AttackResultEx result = new AttackResultEx(enemy, damageInfo);
                                            enemy.OnAttackBlock(damageInfo, result);
                                        }
                                        else if (enemy is TriceratonEnforcer && (enemy as TriceratonEnforcer).IsShieldActive)
                                        {
                                            AttackResultEx result = new AttackResultEx(enemy, damageInfo);
                                            enemy.OnAttackBlock(damageInfo, result);
                                        }
                                    }

                                    // The enemy turns to face the player only when it is not
                                    // armored and is set to face its instigator on hit.
                                    if (!enemy.IsCurrentlyArmored)
                                    {
                                        if (enemy.FaceInstigatorOnHit)
                                        {
                                            enemy.Face(this);
                                        }
                                    }
                                    // The freeze duration passed in overrides the one from the
                                    // attack's damage info.
                                    damageInfo.FreezeDuration = freezeDuration;
                                    enemy.ApplyAttackDirect(Position, damageInfo);

                                    if (CurrentAttack.IsKnockdown)
                                    {
                                        // Ensure we set a valid value anyhow to avoid committing a NaN shot
                                        if (enemy.CanKnockdown)
                                        {
                                            // The direction runs from the player to the enemy on
                                            // the ground plane; NormalizedOrZero gives zero when
                                            // both stand at the same point.
                                            enemy.SetKnockdownDirection(
                                                ParisMath.NormalizedOrZero(ParisMath.ToVector2(enemy.Position - Position)));
                                        }
                                    }
                                }
                                // else do not hit
                            }
                            // else do not hit
                        }
                    }
                    // else no VulnerabilityBox = do not hit ALL THE WAY
                }
            }
            _canCurrentlyBeFrozen = true;
        }

        /// <summary>
        /// The multiplier is 1 plus ComboPoints times the Rush factor, capped at the Rush maximum.
        /// For example, 10 points with a factor of 0.02 and a maximum of 0.5 give 1.2. Without Rush
        /// it is 1.
        /// </summary>
        protected virtual void ComputeMovementSpeedMultiplier()
        {
            MovementSpeedMultiplier = 1.0f;

            if (HasStatusEffect(StatusEffectTypes.Rush))
            {
                MovementSpeedMultiplier += Math.Min(ComboPoints * GameSettings.Singleton.SurvivalRushComboPointsFactor, GameSettings.Singleton.SurvivalRushSpeedMultiplierMax);
            }
        }

        public void InstantRevive()
        {
            // The offset is mirrored by facing, so the FX sits on the same side of the player
            // whichever way it faces.
            Vector3 refrechFXPos = Position + ParisMath.InvertFacing(ReviveFXOffset, IsFacingRight);
            // 1up special FX
            GameObjectPoolManager.Singleton.SpawnObject(
                GameSettings.Singleton.ReviveFXPath,
                refrechFXPos,
                false, false, true);

            // RevivedHP is added to the current HP rather than replacing it, and the player then
            // goes straight to Idle.
            HP += GameSettings.Singleton.RevivedHP;
            _fsm.ChangeState( (byte)PlayerStates.Idle );
        }

        /// <summary>
        /// Adds the status effect first, then sets its side state. Vampire's timer starts at one
        /// full period, so the first HP loss comes 1 / SurvivalVampireHPLossPerSec seconds after
        /// the start. Rush recomputes the speed multiplier from the current combo points.
        /// </summary>
        public void StartPerk(StatusEffectTypes perk)
        {
            AddStatusEffect(perk);

            switch (perk)
            {
                case StatusEffectTypes.Vampire:
                    _vampireHPLossTimer = 1.0f / GameSettings.Singleton.SurvivalVampireHPLossPerSec;
                    break;

                case StatusEffectTypes.UltraRad:
                    // FX Effect        
                    AudioManager.Singleton.PlaySound(RADICAL_MODE_ACTIVATE_SND, -1);

                    OnRadicalModeStarted();
                    break;
                case StatusEffectTypes.Rush:
                    ComputeMovementSpeedMultiplier();
                    break;
            }
        }

        /// <summary>
        /// UltraRad sets the radical timer to a tiny positive value so Tick ends it next frame and
        /// stops the trail and flash. Rush puts the speed multiplier back to 1. The status effect
        /// is removed after the switch.
        /// </summary>
        public void StopPerk(StatusEffectTypes perk)
        {
            switch (perk)
            {
                case StatusEffectTypes.UltraRad:
                    _radicalModeTimer = 0.0001f;
                    break;

                case StatusEffectTypes.Rush:
                    MovementSpeedMultiplier = 1.0f;
                    break;
            }

            RemoveStatusEffect(perk);
        }
    }
}
