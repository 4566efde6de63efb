using Syriren.Combat;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.Input;
using Paris.System.Utilities;
using ParisMath = Paris.ParisMath;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Paris.Game.Actor
{
    ///
    /// Base of game playable characters and NPCs.
    ///
    public abstract partial class Character : Actor2d, IDamageTaker, IHealthStat, IFreezable, IPushback, IShakable, IAutoScrollObject
    {
        #region Debug

        public override void RenderEditor()
        {
            base.RenderEditor();

            // With no active scene the shadow keeps its last floor height.
            if (Scene2d.Active != null)
            {
                // Keep the shadow updated by placing right at the ground.
                _shadow.FloorHeight = Scene2d.Active.Playfield.GetHeightAtPos(Position.ToVector2(), true).Height;
            }

            // Show grab/catch zones in editor too
            if (this.Selected)
            {
                // In the editor the static CanBeGrabbed is shown. The debug view uses
                // CanCurrentlyBeGrabbed.
                if (this.CanGrab)
                {
                    Renderer.Singleton.DrawEllipse(this.Position2D, this.GrabReach, 2, Color.Red, 0);
                }
                if (this.CanBeGrabbed)
                {
                    Renderer.Singleton.DrawEllipse(this.Position2D, this.GrabZone, 2, Color.Blue, 0);
                }

                // Always show the linked objects if they are set - no reason to hide them in editor.
                if (this.PickupToDropHandle.Id != Guid.Empty && (GameObject2d)this.PickupToDropHandle != null)
                {
                    Renderer.Singleton.DrawLine(Position2D, ((GameObject2d)this.PickupToDropHandle).Position2D, Color.Purple);
                }

                if (this.DeathTriggerHandle.Id != Guid.Empty && this.DeathTriggerHandle.Object != null)
                {
                    Renderer.Singleton.DrawLine(Position2D, this.DeathTriggerHandle.Object.Position2D, Color.Purple);
                }
            }
        }

        public override void RenderDebug()
        {
            base.RenderDebug();

            // Grab ranges are drawn for active characters only. Red is reach, blue is zone.
            if (this.Active)
            {
                // Grab ranges
                if (this.CanGrab)
                {
                    Renderer.Singleton.DrawEllipse(this.Position2D, this.GrabReach, 2, Color.Red, 0);
                }
                if (this.CanCurrentlyBeGrabbed)
                {
                    Renderer.Singleton.DrawEllipse(this.Position2D, this.GrabZone, 2, Color.Blue, 0);
                }
            }
        }

        #endregion

        #region Messaging

        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            switch (messageName)
            {
                case ANIMATION_MESSAGE_ENDOFANTIC:
                    this.OnAttackAnticEnd();
                    break;

                case ANIMATION_MESSAGE_STARTOFRECOVERY:
                    this.OnAttackRecoveryStart();
                    break;

                // Only the authority shoots; other peers get the projectile through
                // ReplicateProjectileSpawned. With no current attack, or an attack without a
                // projectile, the cue does nothing.
                case Character.ANIMATION_MESSAGE_SHOOT:
                    if (this.HasAuthority)
                    {
                        // Do not shoot if we shouldn't.
                        MeleeAttackStats attack = this._currentAttack;
                        if (attack?.ProjectileAttack == null)
                        {
                            break;
                        }

                        this.ShootProjectileAttack(attack.ProjectileAttack);
                    }
                    break;


                // Only one side of a slam pair applies the shake and both freezes: whichever of
                // the two is ticked first. The partner's matching SLAMMED message then sees this
                // side ticked before it and returns early, so the effect is never applied twice.
                case ANIMATION_MESSAGE_SLAM:
                    // We need to check if the victim is in the tick before us => means that it has not been processed yet
                    if (this.IsTickedBefore(this.SyncedReactionTarget)) 
                    {
                        return;
                    }

                    // Shake camera for both
                    this.Scene.ApplyGeneralCameraShake(
                        GameSettings.Singleton.SlamShakeIntensity,
                        GameSettings.Singleton.SlamShakeDuration,
                        RumbleLevel.Big, ParisInputType.All, 0);

                    // Freeze for a bit
                    this.StartFreeze(GameSettings.Singleton.SlamFreezeDuration, true);
                    // The partner is frozen for one FrameStep less than this character. Both
                    // freeze lengths come from the same setting, so changing one changes the
                    // other.
                    this.SyncedReactionTarget.StartFreeze(GameSettings.Singleton.SlamFreezeDuration - Paris.FrameStep, true);
                    break;

                // This mirrors SLAM from the victim's side. A null instigator skips the whole
                // effect, since there is no one to freeze alongside.
                case ANIMATION_MESSAGE_SLAMMED:
                    // We need to check if the instigator is in the tick before us => means that it has not been processed yet
                    if (this.SyncedReactionInstigator == null || this.IsTickedBefore(this.SyncedReactionInstigator))
                    {
                        return;
                    }

                    // Shake camera for both
                    this.Scene.ApplyGeneralCameraShake(
                        GameSettings.Singleton.SlamShakeIntensity,
                        GameSettings.Singleton.SlamShakeDuration,
                        RumbleLevel.Big, ParisInputType.All, 0);

                    // Freeze for a bit
                    this.StartFreeze(GameSettings.Singleton.SlamFreezeDuration, true);
                    this.SyncedReactionInstigator.StartFreeze(GameSettings.Singleton.SlamFreezeDuration - Paris.FrameStep, true);
                    break;

                case Character.ANIMATION_MESSAGE_SUPLEX:
                    // We need to check if the victim is in the tick before us => means that it has not been processed yet
                    if (this.IsTickedBefore(this.SyncedReactionTarget))
                    {
                        return;
                    }

                    // Shake camera for both
                    this.Scene.ApplyGeneralCameraShake(
                        GameSettings.Singleton.SuplexShakeIntensity,
                        GameSettings.Singleton.SuplexShakeDuration,
                        RumbleLevel.Big, ParisInputType.All, 0);

                    // Freeze for a bit
                    this.StartFreeze(GameSettings.Singleton.SuplexFreezeDuration, true);
                    this.SyncedReactionTarget.StartFreeze(GameSettings.Singleton.SuplexFreezeDuration - Paris.FrameStep, true);
                    break;

                // Only the shake and freeze depend on tick order here. Damage and the KO burst
                // below run for every suplexed character, whichever side was ticked first.
                case Character.ANIMATION_MESSAGE_SUPLEXED:
                    if (this.SyncedReactionInstigator != null && !this.IsTickedBefore(this.SyncedReactionInstigator))
                    {
                        // Shake camera for both
                        this.Scene.ApplyGeneralCameraShake(
                            GameSettings.Singleton.SuplexShakeIntensity,
                            GameSettings.Singleton.SuplexShakeDuration,
                            RumbleLevel.Big, ParisInputType.All, 0);

                        // Freeze for a bit
                        this.StartFreeze(GameSettings.Singleton.SuplexFreezeDuration, true);
                        this.SyncedReactionInstigator.StartFreeze(GameSettings.Singleton.SuplexFreezeDuration - Paris.FrameStep, true);
                    }

                    if (this.HasAuthority)
                    {
                        this.Hurt(this._reactionDamage);
                    }

                    // Explosion if knocked-out
                    if (this.IsKO)
                    {
                        // The burst is placed at animation anchor 0, mirrored by facing, 0.1 lower
                        // in Y than the character. Its sprite is flipped to match this character.
                        Vector2 localGroundAnchor = this.Animator.GetAnchorPoint(0);
                        GameObject2d o = GameObjectPoolManager.Singleton.SpawnObject(
                            GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleGroundKOVFXPath),
                            (this.Position.WithY(this.Position.Y - 0.1f)) + (localGroundAnchor.To3D().InvertFacing(this.IsFacingRight)),
                            false,
                            false,
                            true);
                        o.HorizontalFlipped = this.HorizontalFlipped;
                    }
                    break;

                case Character.ANIMATION_MESSAGE_HURT:
                    // Only the authority applies damage. The bounce sound below plays on every
                    // peer.
                    if (this.HasAuthority)
                    {
                        this.Hurt(this._reactionDamage);
                    }

                    // Bounce sound
                    AudioManager.Singleton.PlaySound(this.BounceSound, -1);
                    break;

                // This is cleared on every peer, with no authority check.
                case Character.ANIMATION_MESSAGE_ARMOR_OFF:
                    this._isArmorActive = false;
                    break;
            }
        }

        ///
        /// Replicate a projectile being spawned on the host onto all other clients.
        ///
        public void ReplicateProjectileSpawned(Projectile projectile,
                                               ProjectileAttackStats attack,
                                               Vector3 pos,
                                               Vector3 dir)
        {
            // Only the host may call this. applyLocally means the host handles the same message it
            // sends out.
            Assert.Throw(NetworkManagerBase.Singleton.IsHost, "Non-hosted projectile being replicated.");

            this.SendMessage(this,
                             (int)GameNetworkMessageType.ProjectileSpawned,
                             new ProjectileSpawnedExtraInfo(
                                 projectile.Id,
                                 attack,
                                 pos,
                                 dir,
                                 projectile.ObjectsToIgnore,
                                 projectile.Userdata),
                             true,
                             true);
        }

        ///
        /// Replicate a projectile being spawned on the host onto all other clients, but with extended precision.
        /// This addresses projectiles with very low velocity.
        /// Sending only velocity will induce faulty replication due to precision loss, so we replicate with acceleration and max velocity for more precise results.
        ///
        public void ReplicateProjectileSpawnedEx(Projectile projectile,
                                                 ProjectileAttackStats attack,
                                                 Vector3 pos,
                                                 Vector3 accel,
                                                 Vector3 speed,
                                                 Vector3 maxSpeed,
                                                 GameObject2d[] objectsToIgnore)
        {
            // Only the host may call this. Acceleration, current speed and max speed are sent
            // instead of a single direction, so receivers rebuild slow motion from the same terms.
            Assert.Throw(NetworkManagerBase.Singleton.IsHost, "Non-hosted projectile being replicated.");

            this.SendMessage(this,
                             (int)GameNetworkMessageType.ProjectileSpawnedEx,
                             new ProjectileSpawnedExExtraInfo(
                                 projectile.Id,
                                 attack,
                                 pos,
                                 accel,
                                 speed,
                                 maxSpeed,
                                 objectsToIgnore,
                                 projectile.Userdata),
                             true,
                             true);
        }

        #endregion

        #region Game code

        public virtual void Kill()
        {
            // Only the authority sends the kill. On any other role this call does nothing, and the
            // kill arrives through the replicated message.
            if (this.Role == NetworkRole.Authority)
            {
                this.SendMessage(this,
                                 (int)GameNetworkMessageType.CharacterKill,
                                 new CharacterKillExtraInfo(this, this.CanBeExplodingEnemy),
                                 true,
                                 true);
            }
        }

        public void EnableFallOffBottomIfKO()
        {
            // A flying vehicle is pulled back on screen first, while bottom collision is still
            // enabled. A KO'd flyer whose vehicle still works keeps bottom collision, so it stays
            // on screen.
            if (this.HasFlyingVehicle)
            {
                this.SnapInsideCameraBounds();
            }

            // With no vehicle, or a destroyed one, a KO'd character loses the bottom camera wall
            // and can drop off screen.
            if (this.IsKO && (this.VehicleType == VehicleType.None || this.IsVehicleDestroyed))
            {
                this.BodyComponent.CollideWithCameraBoundaryBottom = false;
            }
        }

        protected void SnapInsideCameraBounds()
        {
            GameCamera2d camera = Scene2d.Active?.CurrentCamera;
            if (camera != null)
            {
                Rectangle boundsWithoutMargins = camera.GetCollisionBounds();

                Vector3 cameraShiftOffset = (this.CameraFollowPosition ?? this.Position) - this.Position;
                // Both margins are at least 1 on each side. Example: 320 wide bounds with a
                // horizontal offset of 0 shrink to 318, from 1 to 319.
                Rectangle cameraBounds = boundsWithoutMargins.InflateExt(-Math.Max(1, this.BodyComponent.CameraBoundsOffsetHorizontal),
                                                                         -Math.Max(1, this.BodyComponent.CameraBoundsOffsetVertical));
                // Screen Y is Y minus Z. Example: Z 10 with a follow position at Z 4 gives a shift
                // Z of -6, so screen Y is Y - 4: the follow height is used, not the body height.
                Rectangle characterBounds = new Rectangle((int)this.Position.X + this.BodyComponent.CollisionRect.X,
                                                          (int)(this.Position.Y - this.Position.Z - cameraShiftOffset.Z) + this.BodyComponent.CollisionRect.Y,
                                                          this.BodyComponent.CollisionRect.Width,
                                                          this.BodyComponent.CollisionRect.Height);
                // Only Y is corrected. The top edge wins when both edges are outside. Example: box
                // top 5, camera top 10, so Y moves by +5.
                if (characterBounds.Top < cameraBounds.Top && this.BodyComponent.CollideWithCameraBoundaryTop)
                {
                    float y = cameraBounds.Top - characterBounds.Top;
                    this.Position = this.Position.WithY(this.Position.Y + y);
                }
                else if (characterBounds.Bottom > cameraBounds.Bottom && this.BodyComponent.CollideWithCameraBoundaryBottom)
                {
                    float y = cameraBounds.Bottom - characterBounds.Bottom;
                    this.Position = this.Position.WithY(this.Position.Y + y);
                }
            }
        }

        public void PlayOverlayAnimation(string name, bool keepFrame = false, float speed = 1f)
        {
            if (this._overlayAnimator.TryGetAnimationByName(name, out int overlayAnimId))
            {
                // The frame and delay are read before the animation ID is switched, so keepFrame
                // can restore them afterwards.
                int currentFrame = this._overlayAnimator.CurrentFrameID;
                float currentDelay = this._overlayAnimator.Delay;
                this._overlayAnimator.CurrentAnimationID = overlayAnimId;
                if (keepFrame)
                {
                    // We want the animation to be playing, but keep the frame
                    this._overlayAnimator.CurrentFrameID = currentFrame;
                    this._overlayAnimator.Delay = currentDelay;
                }
                else
                {
                    this._overlayAnimator.Replay();
                    // On a fresh start the overlay takes the main animator's delay, so it steps in
                    // time with the body.
                    this._overlayAnimator.Delay = this.Animator.Delay;
                }
                this._overlayAnimator.PlaySpeed = speed;
            }
            else
            {
                // An unknown name stops the overlay rather than leaving the previous one running.
                this._overlayAnimator.Stop();
            }
        }

        public void StopOverlayAnimation()
        {
            this._overlayAnimator.Stop();
        }

        public void ResumeOverlayAnimation()
        {
            this._overlayAnimator.Resume();
        }

        ///
        /// Attempts to play an equipment animation by name.
        ///
        public virtual void PlayEquipmentAnimation(string name, bool keepFrame = false, float speed = 1)
        {
            if (this._equipmentAnimator == null)
            {
                return;
            }

            if (this._equipmentAnimator.TryGetAnimationByName(name, out int vehicleAnimId))
            {
                this._equipmentAnimator.CurrentAnimationID = vehicleAnimId;
                if (keepFrame)
                {
                    // Keep the current frame
                    this._equipmentAnimator.CurrentFrameID = this.Animator.CurrentFrameID;
                }
                else
                {
                    this._equipmentAnimator.Replay();
                }
                // The delay is always synced to the main animator, with or without keepFrame.
                this._equipmentAnimator.Delay = this.Animator.Delay;
                this._equipmentAnimator.PlaySpeed = speed;
            }
            else
            {
                this._equipmentAnimator.Stop();
            }
        }

        ///
        /// Stops the equipment animation
        ///
        public virtual void StopEquipmentAnimation()
        {
            this._equipmentAnimator?.Stop();
        }

        ///
        /// Resumes the equipment animation
        ///
        public virtual void ResumeEquipmentAnimation()
        {
            this._equipmentAnimator?.Resume();
        }

        ///
        /// Attempts to play a vehicle animation by name.
        /// This supports multiple animations to play for different animation states
        ///
        public virtual void PlayVehicleAnimation(VehicleAnimationState animationState, bool keepFrame = false, float speed = 1)
        {
            // The state is stored before the null check, so a character without a vehicle animator
            // still records the requested state.
            this._vehicleAnimationState = animationState;

            if (this._vehicleAnimator == null)
            {
                return;
            }

            VehicleAnimationInfo animInfo = null;
            // A vehicle type with no entry in the table stops the vehicle animator.
            if (!Character.VEHICILE_ANIM_INFOS.TryGetValue(this._vehicleType, out animInfo))
            {
                // None found, keep base animation
                this._vehicleAnimator.Stop();
                return;
            }

            string targetVehicleAnimName = string.Empty;
            switch (this._vehicleAnimationState)
            {
                case VehicleAnimationState.Idle:
                    {
                        targetVehicleAnimName = animInfo.IdleAnim;
                        break;
                    }
                case VehicleAnimationState.Brake:
                    {
                        targetVehicleAnimName = animInfo.BrakeAnim;
                        break;
                    }
                case VehicleAnimationState.Jump:
                    {
                        targetVehicleAnimName = animInfo.JumpAnim;
                        break;
                    }
            }

            // A state outside the three cases, or an animation name the animator lacks, changes
            // nothing, and the current vehicle animation keeps playing.
            if (!String.IsNullOrEmpty(targetVehicleAnimName)
                && this._vehicleAnimator.TryGetAnimationByName(targetVehicleAnimName, out int vehicleAnimId))
            {
                int currentFrame = this._vehicleAnimator.CurrentFrameID;
                float currentDelay = this._vehicleAnimator.Delay;
                this._vehicleAnimator.CurrentAnimationID = vehicleAnimId;
                if (keepFrame)
                {
                    // We want the animation to be playing, but keep the frame
                    this._vehicleAnimator.CurrentFrameID = currentFrame;
                    this._vehicleAnimator.Delay = currentDelay;
                }
                else
                {
                    this._vehicleAnimator.Replay();
                    this._vehicleAnimator.Delay = this._vehicleAnimator.Delay;
                }
                this._vehicleAnimator.PlaySpeed = speed;
            }
        }

        ///
        /// Updates the vehicle animation
        ///
        protected void UpdateVehicle(float deltaTime)
        {
            // A missing or hidden vehicle animator skips everything below, including the particle,
            // spark, death and brake timers.
            if (this._vehicleAnimator == null || !this._vehicleAnimator.Visible)
            {
                return;
            }

            // Update the vehicle animator
            this._vehicleAnimator.Tick(deltaTime);

            // Update idle particle FX
            bool spawnFX = this.IsOnGround && this.IsVisibleOnScreen;
            if (spawnFX)
            {
                // The flag makes emitters start once per ground/visible stretch, not every frame.
                if (!this._vehicleIdleParticleActive)
                {
                    // Need to spawn / update
                    if (this._vehicleIdleParticleFX == null || !this._vehicleIdleParticleFX.Active)
                    {
                        // Create new attachment
                        Vector3 pos = this.GetSpawnFXPosition(this._vehicleAnimator);
                        Vector3 linkOffset = Vector3.Zero;
                        // The anchor is looked up on the current frame first, then on frame 0 of
                        // animation 0. With neither, the FX sits at the spawn position plus 0.1 in
                        // Y.
                        if (this._vehicleAnimator.TryGetAnchorPointByName(Character.VEHICLE_IDLE_PARTICLE_ANCHOR, out Vector2 anchorPoint))
                        {
                            linkOffset = anchorPoint.To3D().InvertFacing(!this._vehicleAnimator.HorizontalFlipped);
                        }
                        else if (this._vehicleAnimator.AnimationData.Animations[0].Frames[0].AnchorPointsByName.TryGetValue(Character.VEHICLE_IDLE_PARTICLE_ANCHOR, out AnimatedObject2dData.AnchorPoint legacyAnchorPoint))
                        {
                            linkOffset = legacyAnchorPoint.Point.To3D().InvertFacing(!this._vehicleAnimator.HorizontalFlipped);
                        }
                        linkOffset.Y += 0.1f;
                        pos += linkOffset;
                        this._vehicleIdleParticleFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(Character.VEHICLE_IDLE_PARTICLE_PATH,
                                                                                                              pos,
                                                                                                              false,
                                                                                                              false,
                                                                                                              true);
                        this._vehicleIdleParticleFX.LinkType = this.GetSpawnFXLinkType(this._vehicleAnimator);
                        // The offset is kept on the FX so that, once linked, it keeps following
                        // this character.
                        this._vehicleIdleParticleFX.LinkAttachmentOffset = linkOffset;
                        this._vehicleIdleParticleFX.Link = this;
                        this._vehicleIdleParticleFX.Creator = this;
                        this._vehicleIdleParticleFX.HorizontalFlipped = false;
                    }
                    this._vehicleIdleParticleFX?.StartEmitters();
                    this._vehicleIdleParticleActive = true;
                }
            }
            else
            {
                if (this._vehicleIdleParticleActive)
                {
                    // Need to destroy / complete
                    this._vehicleIdleParticleFX?.StopEmitters();
                    this._vehicleIdleParticleActive = false;
                }
            }

            // Update spark particle FX
            if (this._vehicleSparkParticleActive)
            {
                this._vehicleSparkParticleTimer += deltaTime;

                // Stop after delay
                if (this._vehicleSparkParticleStopping && this._vehicleSparkParticleTimer >= 0.5f)
                {
                    this._vehicleSparkParticleFX?.StopEmitters();
                    this._vehicleSparkParticleActive = false;
                    this._vehicleSparkParticleStopping = false;
                }
            }

            // Check for KO
            if (this.IsKO)
            {
                this._vehicleDeathTimer += deltaTime;

                if (this._vehicleAnimationState != VehicleAnimationState.Idle)
                {
                    this.PlayVehicleAnimation(VehicleAnimationState.Idle);
                }
                return;
            }
            else
            {
                // Leaving KO resets the death timer to zero.
                this._vehicleDeathTimer = 0;

                // Jump finished
                if (this._vehicleAnimator.Finished
                    && this._vehicleAnimationState == VehicleAnimationState.Jump
                    && !this._isCustomVehicleAnimatorAnim)
                {
                    this.PlayVehicleAnimation(VehicleAnimationState.Idle);
                }

                // Check for turning section
                if (this.HorizontalFlipped != this._vehiclePreviousFacing
                    || (this.BodyComponent.Displacement.Speed.X != 0 && Math.Sign(this.BodyComponent.Displacement.Speed.X) != this.HorizontalValue))
                {
                    this._vehicleBrakeTime = 0.3f;
                }

                // Brake state when turning
                if (this._vehicleBrakeTime > 0)
                {
                    this._vehicleBrakeTime -= deltaTime;
                    // Brake only replaces Idle. A jump in progress and custom animator animations
                    // are left alone.
                    if (this._vehicleAnimationState == VehicleAnimationState.Idle && !this._isCustomVehicleAnimatorAnim)
                    {
                        PlayVehicleAnimation(VehicleAnimationState.Brake);
                    }
                }
                else if (this._vehicleAnimationState == VehicleAnimationState.Brake && !this._isCustomVehicleAnimatorAnim)
                {
                    PlayVehicleAnimation(VehicleAnimationState.Idle);
                }
            }

            // Refresh prior state
            this._vehiclePreviousSpeed = this.BodyComponent.Displacement.Speed;
            this._vehiclePreviousFacing = this.HorizontalFlipped;
        }

        ///
        /// Performs step detection at this character's curent feet position
        /// returns true if steps detected, and populates the stepHeight with closest edge height
        ///
        protected bool DetectStep(out float stepHeight)
        {
            // The result starts at the current Z and only grows, so it is never below the feet.
            stepHeight = this.Position.Z;
            // Sampling needs a body that is not rising (Speed.Z <= 0), a playfield collision type,
            // and a block on X or Y. Otherwise it returns false with the current Z.
            if (this.BodyComponent            != null
                && this.BodyComponent.Displacement.Speed.Z <= 0
                && this.BodyComponent.PlayfieldCollisionType != PlayfieldFlag.NONE)
            {
                if (this.BodyComponent.PlayfieldCollision.X != 0 || this.BodyComponent.PlayfieldCollision.Y != 0)
                {
                    Playfield playfield = Scene2d.Active.Playfield;
                    Rectangle collision = this.BodyComponent.GetCollisionAtWorldPos();

                    ///
                    /// Special-cased optimizations
                    /// If we only have collision only on one side of our box, we only have to sample the edge that is on that side.
                    ///
                    if (this.BodyComponent.PlayfieldCollision.Y != 0)
                    {
                        float stepSize = collision.Width;
                        // The sample spacing is the box width clamped to [1, TileScale]. Example:
                        // width 100 and TileScale 64 give samples at X, X+64, then Right, so three
                        // in all.
                        stepSize = stepSize.Clamp(1, playfield.CollisionLayer.TileScale);

                        // Two options at this point: our hitbox could've been stopped by the top or bottom. Check which option we have, and choose it.
                        float edgeY = this.BodyComponent.PlayfieldCollision.Y > 0 ? collision.Top - this.BodyComponent.PlayfieldCollision.Y : collision.Bottom - this.BodyComponent.PlayfieldCollision.Y;
                        Vector2 detectionPoint = new Vector2(collision.X, edgeY);

                        bool detectedFinalStep = false;
                        while (!detectedFinalStep)
                        {
                            ///
                            /// Final step check to avoid infinite loop
                            /// Needed since X can be +width, but our hitbox may not be a flat multiple of the tile/step size
                            /// For example: Width is 640, eg. 10 tiles (64 per TileScale) and that's = 10 steps of 64 (ie. 640). However, changing Width to 639 still needs those 10 steps.
                            /// Overshooting the X is also still equivalent, since GetHeightAtPos also indexes the tiles
                            ///
                            if (detectionPoint.X == collision.Right)
                            {
                                detectedFinalStep = true;
                            }

                            float newStep = playfield.GetHeightAtPos(detectionPoint, true).Height;
                            stepHeight = Math.Max(stepHeight, newStep);
                            detectionPoint.X += stepSize;
                            if (detectionPoint.X > collision.Right)
                            {
                                detectionPoint.X = collision.Right;
                            }
                        }
                        // This returns true whenever an edge was sampled, even if no sample beat
                        // the current Z.
                        return true;
                    }
                    // Only one option here: the left or right. Check which option we have, and choose it.
                    else if (this.BodyComponent.PlayfieldCollision.X != 0)
                    {
                        float stepSize = collision.Height;
                        stepSize = stepSize.Clamp(1, playfield.CollisionLayer.TileScale);

                        float edgeX = this.BodyComponent.PlayfieldCollision.X > 0 ? collision.Left - this.BodyComponent.PlayfieldCollision.X : collision.Right - this.BodyComponent.PlayfieldCollision.X;
                        Vector2 detectionPoint = new Vector2(edgeX, collision.Y);

                        bool detectedFinalStep = false;
                        while (!detectedFinalStep)
                        {
                            // Same as above
                            if (detectionPoint.Y == collision.Bottom)
                            {
                                detectedFinalStep = true;
                            }

                            float newStep = playfield.GetHeightAtPos(detectionPoint, true).Height;
                            stepHeight = Math.Max(stepHeight, newStep);
                            detectionPoint.Y += stepSize;
                            if (detectionPoint.Y > collision.Bottom)
                            { 
                                detectionPoint.Y = collision.Bottom;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        protected Character GetGrabVictim()
        {
            // This returns null unless grabbing is currently possible.
            if (this.CanCurrentlyGrab)
            {
                List<Character> possibleVictims = new List<Character>();

                // Look for any enemies, even barely in the screen
                if (this is Player)
                {
                    foreach (var obj in this.Scene.GetGameObjectsOfType<Enemy>())
                    {
                        Enemy en = (Enemy)obj;
                        if (en.Active && en.CanCurrentlyBeGrabbed && !en.IsDead && en.IsVisibleOnScreen && en.OnGround)
                        {
                            // Cannot grab opponents on the floor who are behind us unless they're close enough
                            if (this.IsFacing(en) || Math.Abs(this.Position.X - en.Position.X) < GameSettings.Singleton.GrabFacingDistanceThreshold)
                            {
                                possibleVictims.Add(en);
                            }
                        }
                    }
                }

                // Look for grabber, player, even barely in the screen, even within same team for now.
                else
                {
                    foreach (var player in this.Scene.Players.Values )
                    {
                        Player p = (Player)player;
                        if (p.CanCurrentlyBeGrabbed && !p.IsDead && p.IsVisibleOnScreen && p.OnGround)
                        {
                            // Cannot grab players on the floor who are behind us unless they're close enough
                            if (this.IsFacing(p) || Math.Abs(this.Position.X - p.Position.X) < GameSettings.Singleton.GrabFacingDistanceThreshold)
                            {
                                possibleVictims.Add(p);
                            }
                        }
                    }
                }

                // The first candidate in range wins, in scene enumeration order, not the nearest
                // one.
                foreach (var victim in possibleVictims)
                {
                    if (this.IsGrabVictimInRange(victim))
                    {
                        return victim;
                    }
                }
            }
            return null;
        }

        protected bool IsGrabVictimInRange(Character victim)
        {
            // Precise Z position check
            if (victim.Position.Z == this.Position.Z)
            {
                // First quick check to see if we're even close enough
                float distSq = Vector2.DistanceSquared(victim.Position2D, this.Position2D);
                // This is a cheap circle test before the ellipse test. Example: reach radius 30
                // and zone radius 20 need distSq below 2500.
                float maxReach = this.GrabReachRadius + victim.GrabZoneRadius;
                if (distSq < maxReach * maxReach)
                {
                    // Collide
                    if (EllipseCollisionManager.Singleton.Collide(this.Position.X, this.Position.Y, this.GrabReach.X, this.GrabReach.Y,
                                                                  victim.Position.X, victim.Position.Y, victim.GrabZone.X, victim.GrabZone.Y))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This always reports success, and does nothing when there is no target.
        /// </summary>
        protected virtual bool StartGrab()
        {
            this._grabTarget?.StartGrabReaction(this);
            return true;
        }

        public virtual void StopGrab(StopGrabReason reason)
        {
            // Called even if missed (with _grabTarget == null) because this may be reset due to a stagger..
            if (reason == StopGrabReason.AttackerInterrupted || reason == StopGrabReason.AuthoritativeReplication)
            {
                if (this._grabTarget != null && this._grabTarget.Active)
                {
                    this._grabTarget.StopGrabReaction(reason);
                }
            }
            this._grabTarget = null;
        }

        public virtual void StartGrabReaction(Character attacker)
        {
            if (attacker != null)
            {
                // In case of simultaneous grabs, rearbitrate who wins the latest grab instigator
                if (this._grabInstigator != attacker)
                {
                    this._grabInstigator?.StopGrab(StopGrabReason.SimultaneousGrabArbitration);
                    this._grabInstigator = attacker;
                }

                if (this.HasAuthority)
                {
                    this._grabReactionType = GrabType.Grab;
                    this._replicateGrabInstigator = true;
                }

                // Enforce position
                this.HorizontalFlipped = !attacker.HorizontalFlipped;
                this.Position = attacker.GetGrabVictimPosition();
            }
        }

        ///
        /// Repositions this character's position such that their playfield collision box is outside of a wall, if represented on the playfield layer.
        ///
        public void RepositionOutsideWalls(GameObject2d instigator = null)
        {
            Vector3 contactPosition = this.BodyComponent.FindPositionOutsideWalls3D(this.Position);
            this.Position = contactPosition;
        }

        protected void UpdateGrabReaction(float deltaTime, bool keepOwnPlayfieldPassiveSpeed = false)
        {
            // Update our artificial dynamic pushback, as it isn't driven by the usual update frequency that governs displacements (either Character.Update for us or Logic for the instigator)
            // Strictly speaking, there is no sense of 'instigator' here, we can either be the grab instigator or the reaction target, we don't know and don't care when running this utility function
            if (keepOwnPlayfieldPassiveSpeed)
            {
                if (this._grabInstigator != null && this._grabInstigator.BodyComponent.PlayfieldPassiveSpeed == Vector3.Zero)
                {
                    this._grabInstigator.Position += this.BodyComponent.PlayfieldPassiveSpeed * deltaTime;
                }
                else if (this.SyncedReactionInstigator != null && this.SyncedReactionInstigator.BodyComponent.PlayfieldPassiveSpeed == Vector3.Zero)
                {
                    this.SyncedReactionInstigator.Position += this.BodyComponent.PlayfieldPassiveSpeed * deltaTime;
                }
            }
            else if (this.BodyComponent.PlayfieldPassiveSpeed == Vector3.Zero)
            {
                if (this._grabInstigator != null)
                {
                    // Players use this particular instigator's position and not their own
                    if (this._grabInstigator is Player)
                    {
                        // Under a player we are re-snapped to the grab point each update, plus one
                        // step of the player's passive speed, so any drift is dropped.
                        this.Position = this._grabInstigator.GetGrabVictimPosition() + this._grabInstigator.BodyComponent.PlayfieldPassiveSpeed * deltaTime;
                    }
                    else
                    {
                        this.Position += this._grabInstigator.BodyComponent.PlayfieldPassiveSpeed * deltaTime;
                    }
                }
                else if (this.SyncedReactionInstigator != null)
                {
                    this.Position += this.SyncedReactionInstigator.BodyComponent.PlayfieldPassiveSpeed * deltaTime;
                }
            }
        }

        public virtual void StopGrabReaction(StopGrabReason reason)
        {
            // Passive interruption
            if (reason == StopGrabReason.VictimInterrupted && this._grabInstigator != null && this._grabInstigator.Active)
            {
                this._grabInstigator.StopGrab(reason);
            }

            // Reset position to a valid state
            this.RepositionOutsideWalls(this._grabInstigator);

            // Only the damage authority clears the instigator
            if (this.HasDamageAuthority)
            {
                this._grabInstigator = null;
                this._replicateGrabInstigator = false;
            }
        }

        protected Vector3 GetGrabVictimPosition()
        {
            // Add invert of offset to our own position
            return this.Position + this.GrabVictimOffset.InvertFacing(this.IsFacingRight).ToVector3();
        }

        ///
        /// We override this to support non-animation-based body and poke attack boxes
        ///
        public override DamageInfo GetAttackBoxDamageInfo(int index)
        {
            // Allow independent attack boxes for all characters, that look at this class' variables for damage info
            if (!CanDoDamage || !this.CanCurrentlyDoDamage)
            {
                return null;
            }

            string attackBoxName = this.GetAttackBoxName(index);
            if (attackBoxName == ATTACK_BOX_NAME_BODY)
            {
                return this._currentBodyAttackDamageInfo;
            }
            else if (attackBoxName == ATTACK_BOX_NAME_POKE_TRIGGER)
            {
                return this._currentPokeTriggerDamageInfo;
            }
            else if (attackBoxName == ATTACK_BOX_NAME_POKE)
            {
                return this._currentPokeAttackDamageInfo;
            }
            else
            {
                return this._currentAttackDamageInfo;
            }
        }

        #endregion
    }
}
