using Syriren.Combat;
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Paris.Game.Actor.Components;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    // Role of character : Any living being in the game : player, citizens, (bad guys :) )
    public abstract partial class Character : Actor2d, IDamageTaker, IHealthStat, IFreezable, IPushback, IShakable, IAutoScrollObject, IGameObject
    {

        #region Modification Functions

        /// <summary>
        /// The flash goes to the body, the equipment and every TintedOverlayComponent, so all
        /// layers flash together.
        /// </summary>
        public virtual void StartTintedFlashEffect(TintedFlashAnimation animation, TintedFlashFX.LoopType loopSetting = TintedFlashFX.LoopType.PlayOnce)
        {
            _tintedFlashFX.Start(animation, loopSetting);
            if (_equipmentTintedFlashFX != null)
                _equipmentTintedFlashFX.Start(animation, loopSetting);
            foreach (CharacterComponent comp in _components)
            {
                if (comp is TintedOverlayComponent tintedOverlayComp)
                {
                    tintedOverlayComp.StartTintedFlashEffect(animation, loopSetting);
                }
            }
        }

        public virtual void SetTintedFlashEffectInterruptible(bool interruptible)
        {
            _tintedFlashFX.Interruptible = interruptible;
            if (_equipmentTintedFlashFX != null)
                _equipmentTintedFlashFX.Interruptible = interruptible;
            foreach (CharacterComponent comp in _components)
            {
                if (comp is TintedOverlayComponent tintedOverlayComp)
                {
                    tintedOverlayComp.SetTintedFlashEffectInterruptible(interruptible);
                }
            }
        }

        /// <summary>
        /// Initiate a flash/tint effect
        /// </summary>
        public void StartTintedFlashEffect(TintedFlashAnimation animation, TintedFlashFX.LoopType loopSetting, bool interruptible)
        {
            StartTintedFlashEffect(animation, loopSetting);
            SetTintedFlashEffectInterruptible(interruptible);
        }

        /// <summary>
        /// Interruptible is set true before the start and false after it. The new effect therefore
        /// ends up non-interruptible, whatever state the previous one was in.
        /// </summary>
        public void ForceStartTintedFlashEffect(TintedFlashAnimation animation, TintedFlashFX.LoopType loopSetting = TintedFlashFX.LoopType.PlayOnce)
        {
            SetTintedFlashEffectInterruptible(true);
            StartTintedFlashEffect(animation, loopSetting, false);
        }

        /// <summary>
        /// Stop a flash/tint effect
        /// </summary>
        public virtual void StopTintedFlashEffect()
        {
            _tintedFlashFX.Stop();
            if (_equipmentTintedFlashFX != null)
                _equipmentTintedFlashFX.Stop();
            foreach (CharacterComponent comp in _components)
            {
                if (comp is TintedOverlayComponent tintedOverlayComp)
                {
                    tintedOverlayComp.StopTintedFlashEffect();
                }
            }
        }

        /// <summary>
        /// Possibility to cancel replicated attacks
        /// </summary>
        protected virtual bool AcceptReplicatedAttack(AttackResultEx attackResult, bool killingBlow)
        {
            // By default a replicated hit is only taken while the character can be hurt.
            return CanBeHurt;
        }

        protected virtual void OnPositionChangedExternally()
        {
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            switch (messageType)
            {
                default:
                    break;
                case (int)GameNetworkMessageType.CharacterAttacked:
                    // Only the host applies hits sent by clients. It then broadcasts the outcome
                    // with CharacterAttacked so every other client applies the same result.
                    if (!NetworkManagerBase.Singleton.IsHost)
                        break;
                    if (IsInStateKO)
                        return;
                    AttackResultExtraInfo attExtraInfoParam = (AttackResultExtraInfo)param;
                    AttackResultEx trueAttackResult = (AttackResultEx)attExtraInfoParam.Result;

                    // If the attack is being blocked (usually happens when it has been sent to the host before the other client had the chance to start their block)
                    if (trueAttackResult is { Result: (int)AttackResultTypeEx.Blocked })
                    {
                        OnAttackBlock((DamageInfoEx)trueAttackResult.DamageInfo, trueAttackResult);
                        trueAttackResult.SpawnHitFX();
                        break;
                    }

                    if (!AcceptReplicatedAttack(trueAttackResult, attExtraInfoParam.KillingBlow))
                        break;

                    // Only update our position and flip if the character is allowed to be moved by the other client's attacks (ex if we're controlling them as an ally.)
                    if (CanBeMovedByClientAttack)
                    {
                        // Snap to the position sent by the other client
                        if (Position != attExtraInfoParam.Position)
                        {
                            Position = BodyComponent.FindPositionOutsideWalls3D(attExtraInfoParam.Position);
                            OnPositionChangedExternally();
                        }
                        HorizontalFlipped = attExtraInfoParam.HorizontalFlipped;
                    }

                    // Setup the attack result to be replicated on all clients.  We need to do this so the health bars, knockdown actions and procedures and everything else 
                    // get updated properly.
                    _pendingHitReceivedResult = trueAttackResult;
                    _pendingHitReceivedResult?.SpawnHitFX();

                    // A non-killing hit is capped so it always leaves at least 1 HP, and a killing
                    // blow removes exactly what is left. For example, with CurrentHP 10, a sent
                    // HPLoss of 25 becomes 9 unless KillingBlow is set, in which case it becomes
                    // 10.
                    int hpLoss = attExtraInfoParam.KillingBlow ? CurrentHP : Math.Min(CurrentHP - 1, attExtraInfoParam.HPLoss);

                    // Override the actual damage with the damage amount sent over the network
                    HurtDirect(hpLoss);

                    // Process the attack result locally
                    ProcessAttackResult(_pendingHitReceivedResult, AttackResultProcessType.NetworkMessage);

                    // At this point this client has processed the result, so send it to everyone else
                    SendMessageAll((int)GameMessageType.CharacterAttacked, new AttackResultExtraInfo(_pendingHitReceivedResult, hpLoss, IsDead, Position, HorizontalFlipped), false, false);

                    // Make sure we remember who hurt us last.
                    LastAttacker = trueAttackResult.Instigator;
                    break;
                case (int)GameNetworkMessageType.ProjectileSpawned:
                    // Projectile replication runs only on clients; the host already spawned the
                    // original.
                    if (NetworkManagerBase.Singleton.IsHost)
                        break;
                    // Spawn a new projectile to replicate a projectile fired by the host
                    Projectile newProj = Projectile.SpawnFromNetwork(this, (ProjectileSpawnedExtraInfo)param);
                    OnProjectileSpawnedFromNetwork(newProj);
                    break;
                case (int)GameNetworkMessageType.ProjectileSpawnedEx:
                    if (NetworkManagerBase.Singleton.IsHost)
                        break;
                    // Spawn a new EX projectile to replicate a projectile fired by the host
                    Projectile newEXProj = Projectile.SpawnFromNetwork(this, (ProjectileSpawnedExExtraInfo)param);
                    OnProjectileSpawnedFromNetwork(newEXProj);
                    break;
                case (int)GameNetworkMessageType.CharacterKill:
                    if (param is CharacterKillExtraInfo killInfo)
                    {
                        // A kill request is applied only where this machine is the authority,
                        // which keeps it to a single Kill per character.
                        if (RemoteRole == NetworkRole.Authority)
                        {
                            CanBeExplodingEnemy = killInfo.CanBeExplodingEnemy;
                            Kill();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reset the object to it's initial state
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Call the same function on our components
            foreach (CharacterComponent comp in _components)
            {
                comp.Reset();
            }

            _trail?.Reset();

            // Components and the trail are reset even before initialization. The fields below are
            // only touched once the character is initialized.
            if (!Initialized)
                return;

            _overlayAnimator.Reset();
            _overlayAnimator.Stop();
            if (_equipmentAnimator != null)
            {
                _equipmentAnimator.Reset();
                _equipmentAnimator.Stop();
            }
            IsEquipmentVulnerable = true;
            this._canCurrentlyBeFrozen = true;
            _shadow.ShadowType = _classShadowType;
            _shadow.Reset();
            _shadow.Visible = HasShadow;
            if (_shadowEquipment != null)
            {
                _shadowEquipment.ShadowType = _classShadowType;
                _shadowEquipment.Reset();
                _shadowEquipment.Visible = _shadow.Visible;
            }
            VehicleType = _vehicleStartingType;
            this._canSpawnVehicleFX = true;
            _vehicleOffset = Vector2.Zero;
            _vehicleAnimationState = VehicleAnimationState.Idle;
            _vehicleBrakeTime = 0;
            _vehiclePreviousSpeed = Vector3.Zero;
            _vehiclePreviousFacing = HorizontalFlipped;
            _vehicleDeathTimer = 0;
            // Animation messages are muted while the idle vehicle animation is replayed, so
            // resetting does not fire animation events.
            if (_vehicleAnimator != null)
                _vehicleAnimator.EnableAnimationMessages = false;
            PlayVehicleAnimation(_vehicleAnimationState, false);
            if (_vehicleAnimator != null)
                _vehicleAnimator.EnableAnimationMessages = true;
            _vehicleIdleParticleActive = false;
            _vehicleIdleParticleFX = null;
            _vehicleSparkParticleActive = false;
            _vehicleSparkParticleStopping = false;
            _vehicleSparkParticleTimer = 0;
            _vehicleSparkParticleFX = null;
            _isCustomVehicleAnimatorAnim = false;
            _currentAttack = null;
            _currentAttackDamageInfo = null;
            _currentPokeTriggerDamageInfo = null;
            _currentPokeAttackDamageInfo = null;
            _currentBodyAttack = null;
            _currentBodyAttackDamageInfo = null;
            _damageTaker.Reset();
            _freezable.Reset();
            _pushback.Reset();
            _shakable.Reset();
            _currentAttackState = AttackStates.None;
            _pendingHitReceivedResult = null;
            _currentHitReceivedResult = null;
            _instantaneousHitReceivedResult = null;
            _customKnockdownHorizontalImpulse = null;
            _customKnockdownVerticalImpulse = null;
            _hasStartedHitReaction = false;
            _isKnockdownHitPaused = false;
            _replicateCurrentHitReceivedResult = false;
            _replicateInstantaneousHitReceivedResult = false;
            // Both homing slots are cleared; this count must match the two slots written and read
            // in the packets.
            for (int i = 0; i < 2; ++i)
                _replicateHomingData[i] = false;
            _replicateGrabTarget = false;
            _replicateGrabInstigator = false;
            _replicateHorizontalFlip = false;
            _replicateLastAttacker = false;
            ResetHitsReceived();
            CanDoDamage = true;
            HasArmor = false;
            _isArmorActive = true;
            IsTurningAround = false;
            LastAttacker = null;
            _knockdownPostRecoveryIgnoreTimer = 0;
            _juggleHitCount = 0;
            _grabInstigator = null;
            _grabTarget = null;
            SyncedReactionInstigator = null;
            SyncedReactionTarget = null;
            IsThrownByOpponent = false;
            CanFriendlyFire = false;
            _reactionDamage = null;
            CanBeMovedByClientAttack = true;
            _wasStateInterrupted = false;
            CanBeExplodingEnemy = true;
            if (BodyComponent != null)
            {
                BodyComponent.Displacement.Speed = Vector3.Zero;
                // Motion is reset to gravity only: no horizontal speed, and a cap on the Z axis
                // only.
                BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
            }
            // The flash effects are left untouched in editor mode.
            if (!ContextManager.Singleton.EditorMode)
            {
                _tintedFlashFX.Reset();
                _equipmentTintedFlashFX?.Reset();
            }
        }

        /// <summary>
        /// Same as Reset, but this function is called AFTER every other actor has been Reset
        /// </summary>
        public override void PostReset()
        {
            base.PostReset();
            // Components run PostReset after the actor's own PostReset.
            foreach (CharacterComponent comp in _components)
            {
                comp.PostReset();
            }
        }

        /// <summary>
        /// Called just before the tick
        /// </summary>
        public override void PreTick()
        {
            base.PreTick();
            foreach (CharacterComponent comp in _components)
            {
                comp.PreTick();
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        public override void Tick(float deltaTime)
        {
            // Messages queued during the previous frame are flushed first, before any state in
            // this tick changes.
            while (_delayedOutgoingMessages.Count > 0)
            {
                DelayedMessageInfo messageInfo = _delayedOutgoingMessages.Dequeue();
                SendMessage(messageInfo.Recipent, messageInfo.MessageType, messageInfo.ExtraInfo, true, true);
            }

            // This has to be captured before UpdateGroundDetection so the previous frame's ground
            // state stays available this tick.
            _previouslyOnGround = OnGround;

            // While frozen, the trail keeps its current state instead of advancing.
            if (!IsFrozen)
                _trail?.Tick(deltaTime);

            _overlayAnimator.Tick(deltaTime);
            _equipmentAnimator?.Tick(deltaTime);

            UpdateVehicle(deltaTime);

            _tintedFlashFX.Tick(deltaTime);
            _equipmentTintedFlashFX?.Tick(deltaTime);

            // The timer can end slightly below zero, by up to one deltaTime, and is treated as
            // expired once it is not positive.
            if (_knockdownPostRecoveryIgnoreTimer > 0)
                _knockdownPostRecoveryIgnoreTimer -= deltaTime;

            UpdateGroundDetection(deltaTime);

            // Call the same function on our components
            foreach (CharacterComponent comp in _components)
            {
                comp.Tick(deltaTime);
            }

            // Update the actor.
            base.Tick(deltaTime);

            // Update any of the other system on the character.
            _damageTaker.Tick(deltaTime);
            _freezable.Tick(deltaTime);
            _pushback.Tick(deltaTime);
            _shakable.Tick(deltaTime);
            _shadow.Tick(deltaTime);
            if (_shadowEquipment != null)
                _shadowEquipment.Tick(deltaTime);

            // Determine if we're in a state where we can do a turn around transition
            if (UpdateTurnAround())
            {
                PlayAnimation(GetIdleAnim());
            }
        }

        /// <summary>
        /// Update after everything was ticked
        /// </summary>
        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            // This runs after base.PostTick so the overlay and equipment pick up any flip change
            // made during this frame's update.
            _overlayAnimator.HorizontalFlipped = HorizontalFlipped;
            if (_equipmentAnimator != null)
                _equipmentAnimator.HorizontalFlipped = HorizontalFlipped;

            // A negative Z playfield collision while still moving downward clears vertical speed.
            // The flying vehicle clamp below sets the same -1 Z collision.
            if (BodyComponent is { PlayfieldCollision.Z: < 0, Displacement.Speed.Z: < 0 })
                BodyComponent.Displacement.Speed = ParisMath.WithZ(BodyComponent.Displacement.Speed, 0);

            // A step is climbed only if it is at most MaxHopStepSize above the current Z. For
            // example, with Z 0 and a max of 8, a step at 6 is taken and one at 10 is not.
            if (CanStepHop && DetectStep(out float newZ) &&
                Position.Z + GameSettings.Singleton.MaxHopStepSize >= newZ)
            {
                Position = ParisMath.WithZ(Position, newZ);
            }

            if (VehicleType != VehicleType.None && !IsVehicleDestroyed)
            {
                switch (VehicleType)
                {
                    case VehicleType.CheapskateFoot:
                    case VehicleType.CheapskatePlayer:
                        AudioManager.Singleton.PlaySound(CHEAPSKATE_ROLL_SND, -1);
                        break;
                    case VehicleType.HoverCheapskateFoot:
                    case VehicleType.HoverCheapskatePlayer:
                        AudioManager.Singleton.PlaySound(FLYING_CHEAPSKATE_ROLL_SND, -1);
                        break;
                }
            }

            // A flying vehicle that is not destroyed is never allowed below Z 0. The clamp also
            // zeroes vertical speed and marks ground contact.
            if (HasFlyingVehicle && !IsVehicleDestroyed && Position.Z < 0)
            {
                Position = ParisMath.WithZ(Position, 0);
                BodyComponent.Displacement.Speed = ParisMath.WithZ(BodyComponent.Displacement.Speed, 0);
                BodyComponent.PlayfieldCollision = ParisMath.WithZ(BodyComponent.PlayfieldCollision, -1);
                // Reset ground timer if we're on ground
                _timeOffGround = 0f;
            }

            // Components run their PostTick last, after vehicle sound, step hop and ground
            // clamping are done.
            foreach (CharacterComponent comp in _components)
            {
                comp.PostTick(deltaTime);
            }
        }

        /// <summary>
        /// Get the position of the spawn FX based on the FX's child animator.
        /// </summary>
        public override Vector3 GetSpawnFXPosition(AnimatedObject2d childAnimator)
        {
            // Vehicle FX use link type 1. GetSpawnFXLinkType and GetChildAttachmentPoint rely on
            // this same value to keep such FX attached to the vehicle position.
            if (childAnimator == _vehicleAnimator)
                return VehiclePosition + ParisMath.ToVector3(_vehicleOffset);
            else
                return base.GetSpawnFXPosition(childAnimator);
        }

        /// <summary>
        /// Get the link type of the spawn FX based on the FX's child animator.
        /// </summary>
        public override int GetSpawnFXLinkType(AnimatedObject2d childAnimator)
        {
            if (childAnimator == _vehicleAnimator)
                return LINK_TYPE_VEHICLE;
            else
                return base.GetSpawnFXLinkType(childAnimator);
        }

        protected override Vector3 GetChildAttachmentPoint(GameObject2d child)
        {
            if (child.Link == this && child.LinkType == LINK_TYPE_VEHICLE)
                return VehiclePosition;
            else
                return base.GetChildAttachmentPoint(child);
        }

        protected bool RefreshVehicleAnimationForRender()
        {
            // While the vehicle is destroyed it blinks until DeathBlinkVehicleDuration runs out.
            // It is shown in the first half of each 2×interval period. With an interval of 0.1, a
            // timer of 0.05 or 0.25 is shown and 0.15 is hidden. Past the duration it stays
            // hidden.
            bool show = IsVehicleVisibleAndRendered && (_vehicleAnimator?.Visible ?? false) &&
                        (!IsVehicleDestroyed ||
                            (_vehicleDeathTimer <= GameSettings.Singleton.DeathBlinkVehicleDuration &&
                             _vehicleDeathTimer % (GameSettings.Singleton.DeathBlinkVehicleInterval * 2) <
                             GameSettings.Singleton.DeathBlinkVehicleInterval));

            if (show)
            {
                if (!_isCustomVehicleAnimatorAnim)
                {
                    VehicleAnimationInfo info = null;
                    VEHICILE_ANIM_INFOS.TryGetValue(_vehicleType, out info);
                    // ?? binds tighter than ?:, so this reads (AllowFlip ?? true) ?
                    // HorizontalFlipped : false. A vehicle type missing from VEHICILE_ANIM_INFOS
                    // follows the character's flip, and one with AllowFlip false is never flipped.
                    _vehicleAnimator.HorizontalFlipped = info?.AllowFlip ?? true ? HorizontalFlipped : false;
                }

                // The vehicle is placed at the shadow's position plus its offset, which keeps it
                // on the ground under an airborne character.
                _vehicleAnimator.SetPosition(_shadow.ShadowPosition + _vehicleOffset);
            }

            return show;
        }

        protected virtual void RenderShadowLayers(bool reticle)
        {
            ShadowRenderer.ShadowTypes shadowType = ShadowRenderer.GetEffectiveShadowType(_shadow.ShadowType);
            // Each call draws only one kind of shadow. RenderShadow passes false for the normal
            // layer, and RenderFlat passes true for the reticle layer.
            if (reticle && shadowType != ShadowRenderer.ShadowTypes.Reticle || !reticle && shadowType == ShadowRenderer.ShadowTypes.Reticle)
                return;

            float priority = GetRenderFlatPriority();
            if (ShouldRenderPrimaryShadow)
            {
                _shadow.Render(priority);
                if (_shadowEquipment != null && _equipmentAnimator.Visible)
                {
                    // The equipment shadow is placed at the main shadow's floor height so both
                    // shadows sit on the same ground.
                    _shadowEquipment.FloorHeight = _shadow.FloorHeight;
                    _shadowEquipment.Render(priority);
                }
            }

            if (RefreshVehicleAnimationForRender())
            {
                // The shared shadow is borrowed to draw the vehicle's shadow. Its source must be
                // restored, or the next pass would shade the vehicle instead of the character.
                AnimatedObject2d bkSrc = _shadow.ShadowSource;
                _shadow.ShadowSource = _vehicleAnimator;
                _shadow.Render(priority);
                _shadow.ShadowSource = bkSrc;
            }
        }

        public virtual void ToggleShadow(bool value)
        {
            _shadow.Visible = value;
            if (_shadowEquipment != null)
                _shadowEquipment.Visible = value;
        }

        /// <summary>
        /// Draw the shadow of the object using the sprite renderer
        /// </summary>
        public override void RenderShadow()
        {
            if (IsVisibleOnScreen)
            {
                // First we render the main shadow layer (from the 'normal' shadow type), then we render the reticle layer (from the reticle shadow type).
                // This is done so that the shadows can be sorted separately between themselves and other Characters.  Otherwise, the renders will be
                // interleaved and reticles could be rendered underneath partially offscreen cheapskates.  It's important that any partially offscreen
                // Character have all of their shadows rendered on top of every other Character.
                if (ShouldRenderShadow)
                    RenderShadowLayers(false);
            }

            base.RenderShadow();
        }

        public override void RenderFlat()
        {
            if (IsVisibleOnScreen)
            {
                float priority = GetRenderFlatPriority();

                if (ShouldRenderShadow)
                    RenderShadowLayers(true);

                if (ShouldRenderVehicle)
                {
                    if (_vehicleSparkFXBack != null && _vehicleSparkFXBack.Active)
                    {
                        // Visible is raised only for this draw and dropped right after, so the
                        // back spark is drawn here, at flat priority, and is hidden otherwise.
                        _vehicleSparkFXBack.Visible = true;
                        _vehicleSparkFXBack.Animator.Render(priority);
                        _vehicleSparkFXBack.Visible = false;
                    }

                    if (RefreshVehicleAnimationForRender())
                    {

                        _vehicleAnimator.Render(priority);
                    }
                }
            }

            base.RenderFlat();
        }

        protected virtual void RenderCustomOverlay(float priority) { }

        /// <summary>
        /// Draw this object if visible
        /// </summary>
        public override void Render()
        {
            if (ShouldRenderAnimator && !ContextManager.Singleton.EditorMode)
                _trail?.Render(GetRenderPriority());

            float actorPriority = GetRenderPriority();
            if (!EquipmentRenderInFront && IsVisibleOnScreen && ShouldRenderAnimator && Animator.VisibleAndRendered)
            {
                // Render our equipment object first so that it shows up behind us
                RenderEquipment(actorPriority);
            }

            base.Render();

            if (IsVisibleOnScreen && ShouldRenderAnimator && Animator.VisibleAndRendered)
            {
                if (_tintedFlashFX.Active)
                    _tintedFlashFX.Render(Animator, actorPriority);

                RenderCustomOverlay(actorPriority);

                if (_overlayAnimator.Visible)
                {
                    // The overlay takes the body's current texture ID so it always matches the
                    // body's current frame.
                    _overlayAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
                    if (_tintedFlashFX.Active)
                        _tintedFlashFX.Render(_overlayAnimator, actorPriority - 0.00001f);
                    else
                        _overlayAnimator.Render(actorPriority - 0.00001f);
                }

                if (EquipmentRenderInFront)
                {
                    // Render our equipment object last so that it shows up in front of us
                    RenderEquipment(actorPriority);
                }

                foreach (CharacterComponent comp in _components)
                {
                    comp.Render();
                }
            }
        }

        private void RenderEquipment(float priority)
        {
            if (_equipmentAnimator?.Visible ?? false)
            {
                // Apply a flash/tint effect if it's active
                if (_equipmentTintedFlashFX?.Active ?? false)
                    _equipmentTintedFlashFX.Render(_equipmentAnimator, priority);
                else
                    _equipmentAnimator.Render(priority);
            }
        }

        protected override bool ShouldReplicateAnimator(bool forGameSync)
        {
            // Prevent the base ParisObject from replicating the animator itself.  This is handled and processed in the Character class because we can't allow
            // the same player to act when they're being replicated
            return false;
        }

        /// <summary>
        /// Fill the written data queue with specific attributes
        /// </summary>
        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // This flag is the first value in the packet, and ReadPacket reads it as
            // hasAuthorityData. Everything up to base.WritePacket is written only when it is true,
            // so the reader must skip exactly the same block.
            bool forAuthority = HasAuthority || forGameSync;

            packetWriter.Write(forAuthority);

            // If we're replicating from the authority that controls us
            if (forAuthority)
            {
                // Each optional block below is a bool followed by its data only when the bool is
                // true. ReadPacket consumes the same bools and fields in its own sequence, so
                // adding, removing or moving a field here requires the same change there.
                bool writeAttackResult = _currentHitReceivedResult != null && (forGameSync || _replicateCurrentHitReceivedResult);
                packetWriter.Write(writeAttackResult);
                if (writeAttackResult)
                {
                    // Make sure to not replicate this to clients every frame.  Just once is fine.
                    _currentHitReceivedResult.WritePacket(packetWriter);
                    _replicateCurrentHitReceivedResult = false;
                }

                // The instantaneous result goes out at most once. It is written, then nulled, so
                // it is never re-sent on a later packet or game sync.
                bool writeInstantaneousHitResult = _instantaneousHitReceivedResult != null && _replicateInstantaneousHitReceivedResult;
                packetWriter.Write(writeInstantaneousHitResult);
                if (writeInstantaneousHitResult)
                {
                    _instantaneousHitReceivedResult.WritePacket(packetWriter);
                    _replicateInstantaneousHitReceivedResult = false;
                    _instantaneousHitReceivedResult = null;
                }

                // There are two homing slots. The reader casts the loop index to HomingDataType,
                // so slot order has to match that enum.
                for (int i = 0; i < 2; i++)
                {
                    bool writeHomingData = _homingTimer[i] != null && (forGameSync || _replicateHomingData[i]);
                    packetWriter.Write(writeHomingData);
                    if (writeHomingData)
                    {
                        NetworkHelper.WriteGORef(packetWriter, _homingTarget[i]);
                        packetWriter.Write(_homingTimer[i] ?? 0.0f);
                        packetWriter.Write(_homingSpeedY[i]);
                        _replicateHomingData[i] = false;
                    }
                }

                bool writeGrabTarget = _grabTarget != null && (forGameSync || _replicateGrabTarget);
                packetWriter.Write(writeGrabTarget);
                if (writeGrabTarget)
                {
                    NetworkHelper.WriteGORef(packetWriter, _grabTarget);
                    _replicateGrabTarget = false;
                }

                bool writeGrabInstigator = _grabInstigator != null && (forGameSync || _replicateGrabInstigator);
                packetWriter.Write(writeGrabInstigator);
                if (writeGrabInstigator)
                {
                    NetworkHelper.WriteGORef(packetWriter, _grabInstigator);
                    // The reaction type travels as a single byte and is cast back to GrabType on
                    // read, so its values must fit in 0..255.
                    packetWriter.Write((byte) _grabReactionType); // we need the reaction type in case it's a Command Grab with its own diff reaction animation
                    if (!ShouldReplicateAnimator(forGameSync))
                        _replicateHorizontalFlip = true; // TWEAK: if the character will not replicate any animation, we need to replicate the flip in case it's done by the instigator
                    _replicateGrabInstigator = false;
                }

                bool writeLastAttacker = forGameSync || _replicateLastAttacker;
                packetWriter.Write(writeLastAttacker);
                if (writeLastAttacker)
                {
                    NetworkHelper.WriteGORef(packetWriter, LastAttacker);
                    _replicateLastAttacker = false;
                }

                // Flip and HP are sent on every authority packet, not just on change, so a
                // receiver always ends up with the authority's values.
                packetWriter.Write(HorizontalFlipped);
                _replicateHorizontalFlip = false;

                packetWriter.Write(HP);
            }

            // Write the /actual/ object packet for this actor
            base.WritePacket(packetWriter, forGameSync);

            // When replication is done and sent, the Character's cooldown can be made active.
            _freezable.OnReplicationDone();
        }

        /// <summary>
        /// Read a packet that was written with WritePacket above
        /// </summary>
        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            bool didHitThisFrame = false;
            bool hadGrabInstigator = false;

            bool hasAuthorityData = packetReader.ReadBoolean();
            if (hasAuthorityData)
            {
                bool readInstantaneousResult = packetReader.ReadBoolean();
                if (readInstantaneousResult)
                {
                    // Read the result out of the packet
                    AttackResultEx incomingInstAttackResult = new AttackResultEx(packetReader);
                    // A host accepts every incoming hit. A client rejects a hit whose instigator
                    // it has local authority over, and accepts one with a null instigator.
                    bool readAttackResult = NetworkManagerBase.Singleton.IsHost || incomingInstAttackResult.Instigator == null || !incomingInstAttackResult.Instigator.HasAuthority; // as a TWEAK, we don't accept hits from instigators with their own authority, like adds

                    // Store the pending result so that we can process its damage when it's time
                    if (readAttackResult)
                    {
                        _pendingHitReceivedResult = incomingInstAttackResult;

                        // Spawn the hit FX so it also shows up locally, unless this is a game sync.
                        if(!forGameSync)
                            _pendingHitReceivedResult.SpawnHitFX();

                        // Process the instantaneous hit directly instead of in the ProcessPackets step because it
                        // must be processed directly after the instantaneous position is set
                        ProcessAttackResult(_pendingHitReceivedResult, AttackResultProcessType.NetworkActor);
                        didHitThisFrame = true;
                    }
                }

                bool readAttack = packetReader.ReadBoolean();
                if (readAttack)
                {
                    // Read the result out of the packet
                    AttackResultEx incomingAttackResult = new AttackResultEx(packetReader);
                    bool readAttackResult = NetworkManagerBase.Singleton.IsHost || incomingAttackResult.Instigator == null || !incomingAttackResult.Instigator.HasAuthority;

                    // Store the pending result so that we can process its damage when it's time
                    if (readAttackResult)
                    {
                        _pendingHitReceivedResult = incomingAttackResult;

                        // Spawn the hit FX so it also shows up locally, unless this is a game sync.
                        if (!forGameSync)
                            _pendingHitReceivedResult.SpawnHitFX();

                        // Process the instantaneous hit directly instead of in the ProcessPackets step because it
                        // must be processed directly after the instantaneous position is set
                        ProcessAttackResult(_pendingHitReceivedResult, AttackResultProcessType.NetworkActor);
                        didHitThisFrame = true;
                    }
                }

                for (int i = 0; i < 2; i++)
                {
                    bool readHoming = packetReader.ReadBoolean();
                    if (readHoming)
                    {
                        // The reference must resolve to a Character (or null), otherwise the cast
                        // throws mid-read and leaves the rest of the packet unread.
                        _homingTarget[i] = (Character)NetworkHelper.ReadGORef(packetReader);
                        _homingTimer[i] = packetReader.ReadSingle();
                        _homingSpeedY[i] = packetReader.ReadSingle();
                        ApplyHomingSpeedY((HomingDataType)i);
                    }
                }

                bool readGrabTarget = packetReader.ReadBoolean();
                if (readGrabTarget)
                {
                    _grabTarget = (Character)NetworkHelper.ReadGORef(packetReader);
                }

                hadGrabInstigator = packetReader.ReadBoolean();
                if (hadGrabInstigator)
                {
                    var replicatedGrabInstigator = (Character)NetworkHelper.ReadGORef(packetReader);
                    var replicatedGrabType = (GrabType) packetReader.ReadByte();

                    // skip this part if the instigator is a player with authority over, because it was already taken care of by itself
                    if (replicatedGrabInstigator == null || !replicatedGrabInstigator.HasAuthority || replicatedGrabInstigator is not Player)
                    {
                        // If a different instigator replaces the current one, the old grab is
                        // stopped first so two instigators never hold this character at once.
                        if (replicatedGrabInstigator != _grabInstigator)
                            _grabInstigator?.StopGrab(StopGrabReason.VictimInterrupted);

                        _grabInstigator = replicatedGrabInstigator;
                        _grabReactionType = replicatedGrabType;

                        // if we rep a grab instigator of null, but no grab instigator is already present, that means the actual instigator sent us to StopGrab, and we need to clear the reaction type
                        if (_grabInstigator == null)
                            _grabReactionType = GrabType.None;
                    }
                }

                bool readLastAttacker = packetReader.ReadBoolean();
                if (readLastAttacker)
                {
                    LastAttacker = NetworkHelper.ReadGORef(packetReader);
                }

                HorizontalFlipped = packetReader.ReadBoolean();

                // HP is overwritten from the packet, and the difference is the damage the
                // authority applied. For example, 50 before and 38 after gives an hpLoss of 12. It
                // is reported only when a hit was processed in this same packet.
                int oldHP = HP;
                HP = packetReader.ReadInt32();
                if (didHitThisFrame)
                {
                    int hpLoss = oldHP - HP;
                    // Send a replication message to notify clients that the host processed their attack so that the attacker know what actions to take
                    SendMessageAll((int)GameMessageType.CharacterAttacked, new AttackResultExtraInfo(_pendingHitReceivedResult, hpLoss, IsDead, Position, HorizontalFlipped), false, false);
                }
            }

            // The base actor data follows the Character block in WritePacket, so it has to be read
            // only after every Character field has been consumed.
            bool readPacket = base.ReadPacket(packetReader, forGameSync);

            // If this character is being replicated and grabbed by opposing teams, authority-side, this is the point we send the StartGrab for the other team.
            // For own team we do this on ActorManager level
            if (RemoteRole == NetworkRole.Authority && this is Player)
            {
                if (hadGrabInstigator)
                {
                    if (_grabReactionType == GrabType.Grab)
                        _grabInstigator?.ReplicateStartGrab(this);
                    else if (_grabInstigator is ISpecialGrabInstigator specialGrabInstigator)
                        specialGrabInstigator.ReplicateStartSpecialGrab(_grabReactionType, this);
                }
            }

            return readPacket;
        }

        /// <summary>
        /// The instigator starts a grab.  Here, we're telling clients to do the same local grab.  This is because grabs are not replicated via animator; we handle it manually.
        /// </summary>
        protected virtual void ReplicateStartGrab(Character victim)
        {
            Fail.Throw("Not implemented.");
        }

        /// <summary>
        /// Try to turn the character around to face the specified target
        /// </summary>
        public virtual void TryTurnToFace(GameObject2d target)
        {
            TurnToFace(target);
        }

        /// <summary>
        /// Turn the character around to face the specified target
        /// </summary>
        public void TurnToFace(GameObject2d target)
        {
            if (target != null)
                TurnToFacePosition(target.Position);
        }

        /// <summary>
        /// Turn the character around to face the specified position
        /// </summary>
        protected void TurnToFacePosition(Vector3 pos)
        {
            // Don't do anything if we're already turning around.
            if (IsTurningAround)
                return;

            // With no turn animation the character flips instantly. With one, the flip is deferred
            // until that animation ends.
            if (TurnAnim.IsValid)
            {
                var shouldFlip = ParisMath.GetFlipToTarget(Position, pos);
                if (shouldFlip != HorizontalFlipped)
                {
                    // Play the turn around animation, disable gravity acceleration and zero velocity in place so the transition looks cleaner
                    IsTurningAround = true;
                    PlayAnimation(TurnAnim.ID);
                    // Speed is zeroed and only gravity is kept so the character does not slide
                    // during the turn.
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                }
            }
            else
            {
                // Fallback to direct flipping if the character has no turn around animation
                Face(pos);
            }
        }

        /// <summary>
        /// Called during Tick to handle turn around transitions.
        /// Returns true when the transition has been fully completed.
        /// </summary>
        protected bool UpdateTurnAround()
        {
            // Without a turn animation, no transition exists and this never reports completion.
            if (TurnAnim.IsEmpty)
                return false;

            // if something else interrupts this, we need to make sure to set IsTurningAround to false
            if (IsTurningAround && Animator.CurrentAnimationName != TurnAnim.ID)
            {
                IsTurningAround = false;
                return false;
            }

            // This can also return true for a finished turn animation with no pending flip. In
            // that case idle is replayed, but the character is not flipped again.
            if (Animator.Finished && Animator.CurrentAnimationName == TurnAnim.ID)
            {
                if (IsTurningAround)
                {
                    // Complete the turn around transition by flipping.
                    HorizontalFlipped = !HorizontalFlipped;
                    IsTurningAround = false;
                }
                return true;
            }

            return false;
        }

        public override Rectangle GetSelectionZone()
        {
            // While equipment is visible, the selection zone also covers its current frame.
            if (_equipmentAnimator != null && _equipmentAnimator.Visible)
            {
                return Rectangle.Union(base.GetSelectionZone(), _equipmentAnimator.GetCurrentFrameRect(true));
            }
            else
                return base.GetSelectionZone();
        }
        #endregion
    }
}
