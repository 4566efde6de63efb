/*
 * Part of the Player class that handles falling out of the level and where the player comes back,
 * reactions to being hit, network messages for projectiles, loading and switching mutations, and
 * the Idle and Walk state handlers. UpdateClimbOutPosition saves a safe ClimbOutPosition every so
 * often, and TeleportToClimbOutPosition reads it after OnMovedOutsideScene starts a fall into a
 * hole. LoadMutation must set _mutation before ActivateMutation does anything, and deactivation
 * ends by unloading it. The state handlers get Constructor, Tick and Destructor steps from _fsm,
 * and they pass every step on to the mutation while one is applied.
 */
using CalteRia.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CalteRia;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.System;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Microsoft.Xna.Framework;
using CalteRia.Cutscenes;
using Paris.Game.Combat;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.Actor.Camera;
using Paris.System.FSM;
using Paris.System.Utilities;
using Paris.Game.System;
using SystemDebug = System.Diagnostics.Debug;
using System.Linq;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, ITrigger3DActivator, IHealthBlink
    {
        /// <summary>
        /// Saves a new ClimbOutPosition at most once per 0.1 seconds of summed delta time. A spot
        /// counts only on a plain floor tile, or on a pit tile while riding a flying vehicle, and
        /// only when no Manhole is close. If a spot is rejected, the old ClimbOutPosition stays.
        /// </summary>
        protected void UpdateClimbOutPosition(float deltaTime)
        {
            ClimbOutRepositionDelay -= deltaTime;
            if (ClimbOutRepositionDelay <= 0.0f)
            {
                HeightmapInfo heightInfo = Scene.Playfield.GetHeightAtPos(Position2D);

                if (heightInfo != null)
                {
                    // Allow climb out position in pits if player is riding a flying vehicle
                    if (heightInfo.Flag == PlayfieldFlag.FLOOR || (HasFlyingVehicle && (heightInfo.Flag & PlayfieldFlag.PIT) != 0))
                    {
                        // Any close manhole blocks the spot, so the loop stops at the first match.
                        bool manholeBlocksPosition = false;

                        List<GameObject2d> manholes = Scene.GetGameObjectsOfType<Manhole>();
                        foreach (Manhole manhole in manholes)
                        {
                            if (manhole.IsPositionClose(Position2D))
                            {
                                manholeBlocksPosition = true;
                                break;
                            }
                        }

                        if (!manholeBlocksPosition)
                        {
                            // The Z is the heightmap height, cut to a whole number and kept at 0
                            // or above; for example, a height of -8.5 stores Z 0.
                            ClimbOutPosition = Position.WithZ(Math.Max((int)heightInfo.Height, 0));
                        }
                    }
                }

                // The delay resets whether or not a spot was accepted, so a failed lookup also
                // waits another 0.1 seconds.
                ClimbOutRepositionDelay = 0.1f;
            }
        }

        /// <summary>
        /// Only the instance with authority reacts to leaving the scene. Cutscenes, level
        /// celebrations and room exits are ignored, and only a Z of -128 or lower starts the
        /// fall-in-hole handling.
        /// </summary>
        public override void OnMovedOutsideScene()
        {
            if (!HasAuthority)
            {
                return;
            }

            if (_fsm.IsInState((byte)PlayerStates.Cutscene) || _fsm.IsInState((byte)PlayerStates.LevelCelebration) || IsDoingRoomExit)
            {
                return;
            }

            if (Position.Z <= -128f && !_fsm.IsInState((byte)PlayerStates.FallInHole))
            {
                // Fall damage is set only when the active scene has no AutoScrollController, the
                // player is not KO and GamePInfo.CanVote is false; otherwise _fallInHoleDamage
                // keeps whatever value it already had.
                if (!Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().Any() && !IsKO && !GamePInfo.CanVote)
                {
                    _fallInHoleDamage = GameSettings.Singleton.FallInHoleDamage;
                }
                if (_fsm.IsInState((byte)PlayerStates.FallInHole))
                {
                    TeleportToClimbOutPosition(true);
                    BodyComponent.Displacement.ResetSpeed();
                }
                else
                {
                    _fsm.ChangeState((byte)PlayerStates.FallInHole);
                }
            }
        }

        /// <summary>
        /// The timer moves forward only after the tutorial has marked a hit and one of the three
        /// hit-reaction flags is set. ShouldQuickStand and ShouldStartRollReaction compare it with
        /// 0.15 seconds.
        /// </summary>
        void UpdateHowToPlayHurtReactionDelay(float deltaTime)
        {
            if (HowToPlayHasBeenHurt)
            {
                if (HowToPlayEscapeRollOnHit || HowToPlayWakeUpRollOnHit || HowToPlayQuickStandOnHit)
                {
                    HowToPlayHurtReactionDelayTimer += deltaTime;
                }
            }
        }

        /// <summary>
        /// A quick stand starts from the jump input, or in the tutorial on its own once the timer
        /// reaches 0.15 seconds. It never starts while KO, while mutated, or during a quick stand
        /// already under way.
        /// </summary>
        bool ShouldQuickStand() { return !IsKO && !IsMutationApplied && !_isDoingQuickStand && (ShouldJump() || HowToPlayQuickStandOnHit && HowToPlayHurtReactionDelayTimer >= 0.15f); }
        /// <summary>
        /// Both roll reactions share this check: the backflip input, or the given tutorial flag
        /// once the 0.15 second delay has passed.
        /// </summary>
        bool ShouldStartRollReaction(bool howToPlayFlag) { return !IsKO && !IsMutationApplied && (ShouldBackflip() || howToPlayFlag && HowToPlayHurtReactionDelayTimer >= 0.15f); }
        bool ShouldEscapeRoll() { return ShouldStartRollReaction(HowToPlayEscapeRollOnHit); }
        bool ShouldWakeUpRoll() { return ShouldStartRollReaction(HowToPlayWakeUpRollOnHit); }

        /// <summary>
        /// Sends a QuickStand PlayerAction message and speeds up standing up. From "KnockdownDown"
        /// it starts "KnockdownGetup" with the speed multiplier; otherwise it only changes the
        /// speed of the animation already playing. In the tutorial the player becomes invincible
        /// and passes through HowToPlayDramaticPause, with GetUp stored as the state that comes
        /// next.
        /// </summary>
        void StartQuickStand()
        {
            if (HowToPlayQuickStandOnHit)
            {
                HowToPlayInvincibility = true;
            }
            MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo("QuickStand"));
            if (Animator.CurrentAnimationName == "KnockdownDown")
            {
                PlayAnimation("KnockdownGetup", false, GameSettings.Singleton.QuickStandAnimationSpeedMultiplier);
            }
            else
            {
                SetAnimationSpeed(GameSettings.Singleton.QuickStandAnimationSpeedMultiplier);
            }
            ClearActionBackBuffers();
            // This is set before the state change and blocks ShouldQuickStand from firing again.
            _isDoingQuickStand = true;
            if (HowToPlayQuickStandOnHit)
            {
                _howToPlayDramaticPauseNextState = (byte)PlayerStates.GetUp;
                _fsm.ChangeState((byte)PlayerStates.HowToPlayDramaticPause);
            }
            else
            {
                _fsm.ChangeState((byte)PlayerStates.GetUp);
            }
        }

        /// <summary>
        /// Follows the same pattern as StartQuickStand. rollType is used only as the action name in
        /// the PlayerAction message. Both versions end in the Roll state, either directly or
        /// through the dramatic pause.
        /// </summary>
        void StartRollReaction(bool howToPlayFlag, string rollType)
        {
            if (howToPlayFlag)
            {
                HowToPlayInvincibility = true;
            }
            MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo(rollType));
            if (howToPlayFlag)
            {
                _howToPlayDramaticPauseNextState = (byte)PlayerStates.Roll;
                _fsm.ChangeState((byte)PlayerStates.HowToPlayDramaticPause);
            }
            else
            {
                _fsm.ChangeState((byte)PlayerStates.Roll);
            }
        }

        void StartEscapeRoll() { StartRollReaction(HowToPlayEscapeRollOnHit, "EscapeRoll"); }
        void StartWakeUpRoll() { StartRollReaction(HowToPlayWakeUpRollOnHit, "WakeupRoll"); }

        /// <summary>
        /// Sends a PlayerAuthoritativeProjectileSpawned network message with the projectile's id,
        /// attack, start position, direction, ignore list and Userdata.
        /// </summary>
        public void ReplicatePlayerAuthoritativeProjectileSpawned(Projectile projectile, ProjectileAttackStats attack, Vector3 pos, Vector3 dir)
        {
            SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.PlayerAuthoritativeProjectileSpawned, new ProjectileSpawnedExtraInfo(projectile.Id, attack, pos, dir, projectile.ObjectsToIgnore, projectile.Userdata));
        }

        /// <summary>
        /// This version carries full motion data (acceleration, speed and max speed) and takes the
        /// ignore list as an argument instead of reading it from the projectile.
        /// </summary>
        public void ReplicatePlayerAuthoritativeProjectileSpawnedEx(Projectile projectile, ProjectileAttackStats attack, Vector3 pos, Vector3 accel, Vector3 speed, Vector3 maxSpeed, GameObject2d[] objectsToIgnore)
        {
            SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.PlayerAuthoritativeProjectileSpawnedEx, new ProjectileSpawnedExExtraInfo(projectile.Id, attack, pos, accel, speed, maxSpeed, objectsToIgnore, projectile.Userdata));
        }


        /// <summary>
        /// Moves the player to ClimbOutPosition, with Z optionally set to the floor height (kept at
        /// 0 or above), and adds additionalOffsetZ. It then checks whether the spot is on screen
        /// and, if not, tries other spots in order: another controlled player's on-screen
        /// ClimbOutPosition, then a search around a BeatEmUpCamera, then Fail.Throw.
        /// </summary>
        protected void TeleportToClimbOutPosition(bool forceGroundLevel, float additionalOffsetZ = 0.0f)
        {
            float finalZ = ClimbOutPosition.Z;

            if (forceGroundLevel)
            {
                finalZ = Math.Max(Scene2d.Active.Playfield.GetHeightAtPos(ClimbOutPosition.ToVector2()).Height, 0f);
            }

            Position = ClimbOutPosition.WithZ(finalZ + additionalOffsetZ);
            // _spawnDroppingIn is set before any other spot is chosen, so it stays set on every
            // path.
            _spawnDroppingIn = true;
            if (Scene != null)
            {
                // climb out position is not on screen
                if (!(ClimbOutPosition.X + BodyComponent.CollisionRect.X > Scene.CurrentCamera.Position.X &&
                    ClimbOutPosition.X + BodyComponent.CollisionRect.X + BodyComponent.CollisionRect.Width <
                        Scene.CurrentCamera.Position.X + Scene.CurrentCamera.Size.X))
                {
                    // set to another player position instead
                    foreach (PlayerInfo player in PlayerManager.Singleton.Players)
                    {
                        // The first other player who has control and whose own climb-out spot
                        // passes the same X test supplies the position, and the method returns
                        // there.
                        if (Scene2d.Active.GetPlayer(player) is Player p && p != this && p.HasControl &&
                            p.ClimbOutPosition.X + p.BodyComponent.CollisionRect.X > Scene.CurrentCamera.Position.X &&
                            p.ClimbOutPosition.X + p.BodyComponent.CollisionRect.X + p.BodyComponent.CollisionRect.Width <
                                Scene.CurrentCamera.Position.X + Scene.CurrentCamera.Size.X)
                        {
                            finalZ = p.ClimbOutPosition.Z;

                            if (forceGroundLevel)
                            {
                                finalZ = Math.Max(Scene2d.Active.Playfield.GetHeightAtPos(p.ClimbOutPosition.ToVector2()).Height, 0.0f);
                            }

                            Position = p.ClimbOutPosition.WithZ(finalZ + additionalOffsetZ);
                            return;
                        }
                    }
                    // Searches outward from the camera's CenterPos. It starts at half the
                    // collision box width and goes up to half the game's width in pixels, one tile
                    // step at a time, trying left then right. For example, with a 640-pixel width,
                    // tile scale 8 and box width 20, it tries distances 10, 18, 26 and so on while
                    // below 320.
                    if (Scene.CurrentCamera is BeatEmUpCamera beatEmUpCamera)
                    {
                        float maxDist = EngineSettings.Singleton.GameResolution.X / 2f;
                        int stepDist = Scene2d.Active.Playfield.CollisionLayer.TileScale;
                        float dist = CollisionBox.Width / 2;

                        while (dist < maxDist)
                        {
                            for (float sign = -1; sign <= 1; sign += 2)
                            {
                                float maxHeight;
                                Vector2 cameraPos = beatEmUpCamera.GetClosestPos(beatEmUpCamera.CenterPos + Vector2.UnitX * dist * sign, beatEmUpCamera.CameraProjectionMode, out maxHeight, Vector2.Zero);
                                // A maxHeight of float.MinValue means GetClosestPos found no
                                // usable camera position at this distance, so the vertical search
                                // is skipped.
                                if (maxHeight != float.MinValue)
                                {
                                    float maxDistY = EngineSettings.Singleton.GameResolution.Y / 4f;
                                    float distY = CollisionBox.Height / 2;

                                    // Vertical offsets run from half the box height up to a
                                    // quarter of the game's height in pixels, trying up then down.
                                    // The first floor tile found, or a pit tile where the scene
                                    // allows spawning over pits, with a height below
                                    // Int16.MaxValue wins.
                                    while (distY < maxDistY)
                                    {
                                        for (float signY = -1; signY <= 1; signY += 2)
                                        {
                                            Vector2 posPixel = cameraPos + Vector2.UnitY * signY * distY;
                                            HeightmapInfo heightInfo = RigidBody.FindFloorHeight3D(CollisionBox, posPixel);

                                            PlayfieldFlag types = Scene.AllowSpawningOverPits ? PlayfieldFlag.FLOOR | PlayfieldFlag.PIT : PlayfieldFlag.FLOOR;

                                            if ((heightInfo.Flag & types) != 0 && heightInfo.Height < Int16.MaxValue)
                                            {
                                                Position = new Vector3(posPixel, heightInfo.Height + additionalOffsetZ);
                                                return;
                                            }
                                        }
                                        distY += stepDist;
                                    }
                                }
                            }
                            dist += stepDist;
                        }
                    }
                    // Reached only when the spot was off screen and every other option found
                    // nothing.
                    Fail.Throw("ClimbOutPosition is not valid but could not position player at another player's ClimbOutPosition.");
                }
            }
        }

        /// <summary>
        /// Loading the same mutation again does nothing. A different one first uninitializes the
        /// current mutation through UnloadMutation, and passing null just unloads. The index of the
        /// mutation's Info in PlayerMutationList is stored as a byte, and Setup gets this player
        /// before Init runs.
        /// </summary>
        public void LoadMutation(PlayerMutation mutation)
        {
            if (_mutation == mutation)
            {
                return;
            }

            if (_mutation != null)
            {
                UnloadMutation();
            }

            _mutation = mutation;
            if (_mutation != null)
            {
                GamePInfo.LoadedMutationIndex = (byte)PlayerMutationList.Singleton.Items.IndexOf(_mutation.Info);
                _mutation.Setup(this);
                _mutation.Init();
            }
        }

        /// <summary>
        /// Safe to call when nothing is loaded. Uninit runs before LoadedMutationIndex is set back
        /// to 0xff, the value this code uses for "no loaded mutation".
        /// </summary>
        public void UnloadMutation()
        {
            if (_mutation != null)
            {
                _mutation.Uninit();
                GamePInfo.LoadedMutationIndex = 0xff;
                _mutation = null;
            }
        }

        /// <summary>
        /// Does nothing if no mutation is loaded. With animateMorph it only switches to the
        /// MutationMorph state; otherwise it finishes activation at once and goes to Idle.
        /// </summary>
        public void ActivateMutation(bool keepOldMutationHP = false, bool animateMorph = false)
        {
            if (_mutation == null)
            {
                return;
            }

            if (animateMorph)
            {
                _fsm.ChangeState((byte)PlayerStates.MutationMorph);
            }
            else
            {
                OnActivateMutationComplete(keepOldMutationHP);
                _fsm.ChangeState((byte)PlayerStates.Idle);
            }
        }

        /// <summary>
        /// hadNullMutation is read before ActiveMutationIndex is overwritten. Old HP is kept only
        /// when keepOldMutationHP is set and a mutation was already active; otherwise HP is
        /// refilled to the maximum. In Survival kids mode the maximum gets +2, so a MaxHP of 6
        /// becomes 8.
        /// </summary>
        protected virtual void OnActivateMutationComplete(bool keepOldMutationHP = false)
        {
            AddStatusEffect(StatusEffectTypes.Mutation);

            bool hadNullMutation = GamePInfo.ActiveMutationIndex == 0xff;

            GamePInfo.ActiveMutationIndex = (byte)PlayerMutationList.Singleton.Items.IndexOf(_mutation.Info);
            GamePInfo.MutationMaxHP = _mutation.Info.MaxHP;
            if (GameInfo.Singleton.GameMode == GameMode.Survival &&
                GameInfo.Singleton.SurvivalInfo.KidsMode)
            {
                GamePInfo.MutationMaxHP += 2;
            }
            if (!keepOldMutationHP || hadNullMutation)
            {
                GamePInfo.MutationHP = GamePInfo.MutationMaxHP;
            }
            // Only the local player writes the PlayerInfo packet, so the new indices and HP are
            // sent from this one place.
            if (GamePInfo.IsLocalPlayer)
            {
                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.PlayerInfo, GamePInfo, true);
            }

            if (_damageTaker.HealthStat is PlayerHealthStat donnieHealthStat)
            {
                donnieHealthStat.MutationActive = true;
            }

            // While this is above zero, StartMutationQuickMorphVFX returns early without spawning
            // its effect.
            _mutationQuickMorphCooldown = 0.1f;

            _mutation.Activate();
            if (HasAuthority)
            {
                _playerSpawnIDShowTimer = 0.0f;
            }
            SendMessageAll((int)GameMessageType.PlayerMutationStart, new PlayerLocalMutationMessageInfo(this, _mutation.Info));
        }

        /// <summary>
        /// Runs only with authority, and sends animateMorph as 1 or 0 in a
        /// PlayerMutationDeactivated message.
        /// </summary>
        private void NotifyDeactivateMutation(bool animateMorph = false)
        {
            Assert.Throw(HasAuthority, "Authority only");
            SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.PlayerMutationDeactivated, new IntNetworkMessageExtraInfo(animateMorph ? 1 : 0));
        }

        /// <summary>
        /// Spawns the morph FX from the object pool at the player's position shifted by -0.03 on Y,
        /// jumps it to its "End" animation, starts a one-time tinted flash, and restarts the 0.1
        /// second cooldown.
        /// </summary>
        void StartMutationQuickMorphVFX()
        {
            if (_mutationQuickMorphCooldown > 0.0f)
            {
                return;
            }
            FX tmnt = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.PlayerMutationMorphFXPath, Position - Vector3.UnitY * 0.03f, false, false);
            tmnt.Animator.CurrentAnimationName = "End";
            StartTintedFlashEffect(GameSettings.Singleton.PlayerMutationMorphStopAnimation, TintedFlashFX.LoopType.PlayOnce);
            _mutationQuickMorphCooldown = 0.1f;
        }

        /// <summary>
        /// Does nothing if no mutation is loaded. OnDeactivateMutationComplete already asks for
        /// Idle, so the MutationMorph change that follows is the last state request.
        /// </summary>
        private void DeactivateMutation(bool animateMorph)
        {
            if (_mutation == null)
            {
                return;
            }

            if (animateMorph)
            {
                StartMutationQuickMorphVFX();
            }

            OnDeactivateMutationComplete();
            _fsm.ChangeState((byte)PlayerStates.MutationMorph);
        }

        /// <summary>
        /// _mutation.Deactivate and the PlayerMutationEnd message both use _mutation, so they must
        /// run before UnloadMutation sets it to null.
        /// </summary>
        void OnDeactivateMutationComplete()
        {
            RemoveStatusEffect(StatusEffectTypes.Mutation);

            // ActiveMutationIndex goes back to 0xff here, which is the value
            // OnActivateMutationComplete treats as no active mutation.
            GamePInfo.ActiveMutationIndex = 0xff;
            if (GamePInfo.IsLocalPlayer)
            {
                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.PlayerInfo, GamePInfo, true);
            }

            if (_damageTaker.HealthStat is PlayerHealthStat donnieHealthStat)
            {
                donnieHealthStat.MutationActive = false;
            }

            _mutation.Deactivate();
            SendMessageAll((int)GameMessageType.PlayerMutationEnd, new PlayerLocalMutationMessageInfo(this, _mutation.Info));
            UnloadMutation();
            StartTintedFlashEffect(CharacterInfo.ReviveFlash, TintedFlashFX.LoopType.PlayOnce);
            _fsm.ChangeState((byte)PlayerStates.Idle);
        }

        /// <summary>
        /// Ignored unless a mutation is applied. The attack is stored for the MutationAttack state,
        /// and the flag that sends it to other players is set only on the instance with authority.
        /// </summary>
        public void StartMutationAttack(PlayerAttackStats attack)
        {
            if (!IsMutationApplied)
            {
                return;
            }

            _mutationNextAttack = attack;
            _replicateMutationNextAttack = HasAuthority;
            _fsm.ChangeState((byte)PlayerStates.MutationAttack);
        }

        public void StartMutationPose(string animationName)
        {
            if (!IsMutationApplied)
            {
                return;
            }
            // The pose name is stored on the mutation before the state change, so MutationPose can
            // read it.
            _mutation.PoseAnimation = animationName;
            _fsm.ChangeState((byte)PlayerStates.MutationPose);
        }

        /// <summary>
        /// Each part that may be missing is logged only if present.
        /// </summary>
        public override void LogDump()
        {
            base.LogDump();

            Controller?.LogDump();
            CurrentSave?.LogDump();
            GamePInfo?.LogDump();
            CombatRing?.LogDump();
            _mutation?.LogDump();
        }

        /// <summary>
        /// On entry from Sprint it uses sprint deceleration, plays "SprintStop" when not on a
        /// vehicle, and spawns sliding dust if the X speed is above 75% of run speed (with a run
        /// speed of 200, that means above 150). Otherwise it uses walk deceleration and stops at
        /// once if that deceleration is zero.
        /// </summary>
        public void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    StartHandleRunToIdle();
                    if (_fsm.PreviousState == (byte)PlayerStates.Sprint)
                    {
                        BodyComponent.Displacement.Acceleration = new Vector3(SprintDeceleration, SprintDeceleration, GravityAcceleration);

                        if (Math.Abs(BodyComponent.Displacement.Speed.X) > CurrentRunSpeed * 0.75f)
                        {
                            if (VehicleType == VehicleType.None)
                            {
                                FX dust = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false);
                                dust.PlayAnimation("DustSliding", false, 1.0f);
                                dust.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;
                            }
                        }
                        if (_vehicleType == VehicleType.None)
                        {
                            PlayAnimation("SprintStop", false, 1.0f);
                        }
                    }
                    else
                    {
                        if (CurrentWalkDeceleration == Vector2.Zero)
                        {
                            BodyComponent.Displacement.Speed = Vector3.Zero;
                        }
                        BodyComponent.Displacement.Acceleration = new Vector3(CurrentWalkDeceleration, GravityAcceleration);
                        if (_vehicleType == VehicleType.None && Animator.CurrentAnimationName != GetIdleAnim())
                        {
                            PlayAnimation(GetIdleAnim(), false, 1.0f);
                        }
                    }
                    // The planar max speed is set to zero, so only gravity can move the player
                    // while idle.
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);

                    // The idle-wait timer and count restart each time Idle is entered.
                    _idleWaitTimer = GameSettings.Singleton.IdleWaitInitialDelay.GetRandomFloat();
                    _idleWaitCount = 0;

                    break;
                case FSM.StateStep.Tick:
                    UpdateHandleRunToIdle();
                    if (_currentCutscene == null)
                    {
                        TotalTimeIdle += deltaTime;
                    }
                    // Idle-wait animations play only for the local player, outside the tutorial,
                    // and without a mutation.
                    if ((PInfo?.IsLocalPlayer ?? false) && !HowToPlayActive && !IsMutationApplied)
                    {
                        _idleWaitTimer -= deltaTime;
                        if (_idleWaitTimer <= 0.0f)
                        {
                            PlayAnimation("Idlewait", false);
                            _idleWaitCount++;
                            // Each idle-wait in a row pushes the next one further back: a new
                            // random delay plus count times the extra delay. For example, with a
                            // random value of 5 and an extra of 2, the third one waits 5 + 6 = 11
                            // seconds.
                            _idleWaitTimer = GameSettings.Singleton.IdleWaitDelay.GetRandomFloat() + _idleWaitCount * GameSettings.Singleton.IdleWaitConsecutiveDelayAdd;
                        }
                    }
                    // When one-time animations finish, the player goes back to the idle animation.
                    if (Animator.Finished)
                    {
                        if (Animator.CurrentAnimationName == "Idlewait" || Animator.CurrentAnimationName == "SprintStop")
                        {
                            PlayAnimation(GetIdleAnim(), false, 1.0f);
                        }
                    }
                    UpdateSprintCheck(deltaTime, false);
                    // A KO player is killed from Idle instead of reading input.
                    if (IsKO)
                    {
                        Kill();
                    }
                    else
                    {
                        CheckIdleInputs(deltaTime);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    EndHandleRunToIdle();
                    break;
            }

            // The mutation gets every step, including Constructor and Destructor, after the
            // player's own handling.
            if (IsMutationApplied)
            {
                _mutation.OnStateIdle(stateStep, deltaTime);
            }
        }

        public void StateWalk(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                // Only the gravity parts of acceleration and max speed are set here;
                // HandleMovement sets the planar values.
                case FSM.StateStep.Constructor:
                    StartWalking();
                    BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithZ(GravityMaxSpeed);
                    HandleMovement();
                    if (!IsTurningAround)
                    {
                        if (_vehicleType == VehicleType.None)
                        {
                            PlayAnimation("Walk", false, 1.0f);
                        }
                        else
                        {
                            PlayAnimation(GetIdleAnim(), false, 1.0f);
                        }
                    }
                    StartSprintCheck();
                    _grabTriggerTimer = 0.0f;
                    _grabTriggerPotentialTarget = null;
                    break;
                // The checks below run in priority order. The first one that matches changes state
                // and returns, so a lower check runs only when every earlier one fails.
                case FSM.StateStep.Tick:
                    UpdateWalking();
                    bool moving = HandleMovement();
                    UpdateSprintCheck(deltaTime, moving);
                    Vector2 dir = GetDirection();
                    if (_vehicleType == VehicleType.None && !IsTurningAround)
                    {
                        if (dir.Y < 0)
                        {
                            PlayAnimation("Walkup", true, 1.0f);
                        }
                        else
                        {
                            PlayAnimation("Walk", true, 1.0f);
                        }
                    }
                    if (IsKO)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Fall);
                        return;
                    }
                    if (HasStatusEffect(StatusEffectTypes.Whirlwind))
                    {
                        if (TryStartAttack(_whirlwindAttack))
                        {
                            _fsm.ChangeState((byte)PlayerStates.WhirlwindAttack);
                            return;
                        }
                    }
                    else if (ShouldBackflip())
                    {
                        DoBackflipOrRoundoff(dir);
                        return;
                    }
                    else if (ShouldJump())
                    {
                        _fsm.ChangeState((byte)PlayerStates.Jump);
                        return;
                    }
                    else if (ShouldTaunt())
                    {
                        if (CanUseRadicalMode)
                        {
                            _fsm.ChangeState((byte)PlayerStates.RadicalModeStart);
                            return;
                        }
                        else if (CanUseTaunt)
                        {
                            _fsm.ChangeState((byte)PlayerStates.Taunt);
                        }
                        return;
                    }
                    else if (!OnGround)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Fall);
                        return;
                    }
                    else if (ShouldAttack())
                    {
                        if (IsMutationApplied)
                        {
                            StartMutationAttack(_mutation.StandardMovingAttack != null ? _mutation.StandardMovingAttack : _mutation.StandardAttack);
                            return;
                        }
                        PlayerAttackStats attack = _movingAttack;
                        if (ShouldDoBackKickAttack())
                        {
                            attack = _backKickAttack;
                        }
                        if (TryStartAttack(attack))
                        {
                            if (attack == _movingAttack)
                            {
                                _currentSandwichAttackInfo = FindSandwichAttackVictim();
                                // A sandwich attack starts together when the other player has
                                // already registered the same victim and can start. Otherwise a
                                // homerun victim takes priority; if there is none, the victim info
                                // is passed to the other player and this player enters
                                // SandwichAttack anyway.
                                if (_currentSandwichAttackInfo != null &&
                                    _otherPlayerSandwichAttackInfo != null &&
                                    _otherPlayerSandwichAttackInfo.Victim == _currentSandwichAttackInfo.Victim &&
                                    _currentSandwichAttackInfo.OtherPlayer.CanOtherStartSandwichAttack)
                                {
                                    _currentSandwichAttackInfo.OtherPlayer.DoSandwichAttack();
                                    _fsm.ChangeState((byte)PlayerStates.SandwichAttack);
                                }
                                else
                                {
                                    Enemy homerunEnemy = FindHomerunAttackVictim();
                                    if (homerunEnemy != null)
                                    {
                                        _currentSandwichAttackInfo = null;
                                        _fsm.ChangeState((byte)PlayerStates.HomerunAttack);
                                        return;
                                    }
                                    _currentSandwichAttackInfo?.OtherPlayer?.SetSandwichAttackInfo(this, _currentSandwichAttackInfo);
                                    _fsm.ChangeState((byte)PlayerStates.SandwichAttack);
                                    return;
                                }
                            }
                            else
                            {
                                _fsm.ChangeState((byte)PlayerStates.BackKickAttack);
                                return;
                            }

                        }
                    }
                    else if (ShouldSpecialAttack(true))
                    {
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
                        return;
                    }
                    else if (ShouldRevive())
                    {
                        _fsm.ChangeState((byte)PlayerStates.Revive);
                        return;
                    }
                    else if (ShouldCheerUp())
                    {
                        _fsm.ChangeState((byte)PlayerStates.CheerUp);
                        return;
                    }
                    else if (DoSprintCheck(true))
                    {
                        return;
                    }
                    else if (!moving)
                    {
                        if (DoSprintCheck(false))
                        {
                            return;
                        }
                        else if (_sprintDigitalDoubleTapTimer <= 0.0f && (SettingsSaveGame.StaticSprintOnAnalogFlick || _sprintAnalogDoubleTapTimer <= 0.0f))
                        {
                            _fsm.ChangeState((byte)PlayerStates.Idle);
                            return;
                        }
                    }
                    else if (ShouldHeavyAttack())
                    {
                        // The heavy swing charges only while the direction is mostly sideways. A
                        // mostly up-or-down direction resets the timer, and the player turns to
                        // face dir.X before charging.
                        if (dir.LengthSquared() > 0)
                        {
                            if (Math.Abs(dir.X) >= Math.Abs(dir.Y))
                            {
                                _heavyAttackTriggerTimer += deltaTime;
                                if (_heavyAttackTriggerTimer > GameSettings.Singleton.HeavyAttackTiggerDelay && TryStartAttack(HeavySwingAttack))
                                {
                                    if (dir.X != 0.0f)
                                    {
                                        HorizontalFlipped = dir.X < 0.0f;
                                    }
                                    _fsm.ChangeState((byte)PlayerStates.HeavySwingCharging);
                                    return;
                                }
                            }
                            else
                            {
                                _heavyAttackTriggerTimer = 0.0f;
                            }
                        }
                    }
                    else if (HasAuthority && CheatManager.Singleton.GetValue((int)CheatType.GodMode) != 2)
                    {
                        Character grabVictim = GetGrabVictim();
                        if (grabVictim != _grabTriggerPotentialTarget)
                        {
                            _grabTriggerPotentialTarget = grabVictim;
                            _grabTriggerTimer = 0.0f;
                        }
                        if (grabVictim != null && !HowToPlayDisallowGrabbingEnemies)
                        {
                            // The grab timer builds up only while the angle between the direction
                            // to the victim and the max speed direction is under 45 degrees.
                            float angle = ParisMath.AngleBetween(grabVictim.Position2D - Position2D, BodyComponent.Displacement.MaxSpeed.ToVector2());
                            if (angle < MathHelper.PiOver4)
                            {
                                _grabTriggerTimer += deltaTime;
                                if (_grabTriggerTimer > GameSettings.Singleton.GrabTiggerDelay)
                                {
                                    _grabTarget = grabVictim;
                                    _replicateGrabTarget = true;
                                    _fsm.ChangeState((byte)PlayerStates.Grab);
                                    return;
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    EndWalking();
                    // A turn still in progress is finished at once, unless the next state is Idle,
                    // which takes over the turn.
                    if (IsTurningAround && _fsm.NextState != (byte)PlayerStates.Idle)
                    {
                        HorizontalFlipped = !HorizontalFlipped;
                        IsTurningAround = false;
                    }
                    break;
            }

            if (IsMutationApplied)
            {
                _mutation.OnStateWalk(stateStep, deltaTime);
            }
        }
    }
}
