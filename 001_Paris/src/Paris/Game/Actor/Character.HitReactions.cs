using Syriren.Combat;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.System.Input;
using Paris.Game.System;
using Paris.Game.Damage;
using CalteRia.Game.Data;
using Paris.Game.Combat;
using Engine = CalteRia;
using CalteRia.Scene;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Generic class for all characters. Implements all logic related to attacking and taking hits, including knockdowns.
    /// </summary>
    public abstract partial class Character : Actor2d, IDamageTaker, IHealthStat, IFreezable, IPushback, IShakable, IAutoScrollObject, IGameObject
    {
        #region Combat methods

        #region Block incoming attack

        /// <summary>
        /// This method is called when the character is hit by an attack which is blocked.
        /// To block an attack, the character must be in a specific state, which may be unique to a character.
        /// The 'OnAttackBlock' method should be implemented to start blocking animations and states.
        /// </summary>
        /// <param name="damageInfo">The attack data</param>
        /// <param name="attackResult">The result of the attack</param>
        public void BlockIncomingAttack(DamageInfoEx damageInfo, AttackResultEx attackResult)
        {
            damageInfo.WasBlockedBy.Add(this);
            OnAttackBlock(damageInfo, attackResult);
            // Set after OnAttackBlock, so the blocked result wins over anything an override
            // writes.
            attackResult.Result = (int)AttackResultTypeEx.Blocked;

            _pendingHitReceivedResult = attackResult;

            // Send to nonauthority
            if (!HasAuthority && NetworkManagerBase.Singleton.IsConnected)
            {
                // A blocked hit reports 0 HP lost.
                SendMessage(this, (int)GameNetworkMessageType.CharacterAttacked, new AttackResultExtraInfo(attackResult, 0, IsDead, Position, HorizontalFlipped));
            }

            // Blocks are processed locally after the message is sent, and are not broadcast on
            // AttackResultOutcome.
            ProcessAttackResult(attackResult, AttackResultProcessType.Local);
        }

        #endregion

        #region Logic when hurt

        /// <summary>
        /// This method is called when this character was hit by an attack.
        /// The character state may change to adjust to the attack, unless the attack is absorbed by the character.
        /// </summary>
        /// <param name="dmg">The attack information</param>
        /// <param name="attackResult">The output attack result</param>
        private void InternalHurt(DamageInfoEx dmg, AttackResultEx attackResult)
        {
            // Captured before Hurt changes HP, so VictimHasJustDied and hpLost compare the pre-hit
            // and post-hit states.
            var wasAlive = !IsDead;
            var prevHP = CurrentHP;

            // HasArmorNoKO, CurrentAttack's AttackerEffectType.IsArmorNoKO (LIM hyper) and the
            // attack being lethal: cap the damage so HP can't reach 0, which leaves the character
            // alive. Actual hits mutate the damage value for downstream logic;
            // a dummy snapshot passes the capped value through the callback without permanent mutation.
            bool cannotKO = HasArmorNoKO || (CurrentAttack != null && CurrentAttack.AttackerEffect == AttackerEffectType.IsArmorNoKO);
            // Armor that forbids a KO caps a lethal hit at CurrentHP - 1. For example, 30 HP
            // against 45 damage applies 29 and leaves 1 HP. Damage exactly equal to CurrentHP is
            // capped too. At 1 HP the capped damage is 0.
            if (CanBeArmored && cannotKO)
            {
                var incomingDamage = dmg.GetDamage(this);
                if (CurrentHP <= incomingDamage)
                {
                    // SetDamage is applied to what Clone returns and reassigned to the local dmg,
                    // so Hurt and the reaction chain below see the capped value.
                    dmg = dmg.Clone();
                    dmg.SetDamage(this, CurrentHP - 1);
                }
            }

            // When Hurt returns false, attackResult is left untouched and nothing is processed or
            // sent.
            if (Hurt(dmg))
            {
                // Result is taken until we update the enemies
                // ##############
                // IF the character was not KO'ed by the hit but still armored (armor buff or just recovering from a hit), he won't react at all.
                if (!IsKO && IsCurrentlyArmored && dmg.DamageType != DamageType.Hole && dmg.DamageType != DamageType.Squished)
                {
                    attackResult.Result = (int)AttackResultTypeEx.Armored;
                }

                // ##############
                // Process specifc damage types that lead to specific character reaction
                else if (dmg.DamageType == DamageType.Dizzy)
                {
                    attackResult.Result = (int)AttackResultTypeEx.Dizzy;
                }
                else if (!IsKO && (dmg.DamageType == DamageType.Freeze || dmg.DamageType == DamageType.ParadoxCrystalFreeze) && CanGetFreezeDamage)
                {
                    attackResult.Result = dmg.DamageType == DamageType.ParadoxCrystalFreeze ? (int)AttackResultTypeEx.ParadoxCrystalFrozen : (int)AttackResultTypeEx.Frozen;
                }
                else if (dmg.DamageType == DamageType.Burn && CanGetBurnDamage)
                {
                    attackResult.Result = (int)AttackResultTypeEx.Burnt;
                }
                else if (dmg.DamageType == DamageType.Electric && CanGetElectricDamage)
                {
                    attackResult.Result = (int)AttackResultTypeEx.Electrocuted;
                }
                else if (!IsKO && dmg.DamageType == DamageType.Squished && IsOnGround && CanGetSquishedDamage)
                {
                    attackResult.Result = (int)AttackResultTypeEx.Squished;
                }
                else if (dmg.DamageType == DamageType.Hole)
                {
                    attackResult.Result = (int)AttackResultTypeEx.FallInHole;
                }
                else if (!(dmg.DamageType == DamageType.Normal || dmg.DamageType == DamageType.PokeDamage || dmg.DamageType == DamageType.Stomach || dmg.DamageType == DamageType.NoKO || dmg.DamageType == DamageType.NoKOGrabAntic))
                {
                    attackResult.Result = (int)AttackResultTypeEx.Knockdown;
                }
                // Yet another hit while still recovering from a knockdown hit will force another reaction punching through
                else if (IsInStateKnockdown && (JuggleHitLimit < 0 || _juggleHitCount < JuggleHitLimit))
                {
                    _juggleHitCount++;
                    attackResult.Result = (int)AttackResultTypeEx.Juggle;
                }
                // If attack is a normal hit on a character hit by another hit and it can't be grabbed.
                else if (IsKO && dmg.DamageType == DamageType.NoKOGrabAntic && !CanBeGrabbed)
                {
                    attackResult.Result = (int)AttackResultTypeEx.Knockdown;
                }
                else if (IsKO && !(dmg.DamageType == DamageType.NoKO || dmg.DamageType == DamageType.NoKOGrabAntic))
                {
                    attackResult.Result = (int)AttackResultTypeEx.Knockdown;
                }
                // Poking from an object always give the 'poke' reaction
                else if (dmg.DamageType == DamageType.PokeDamage)
                {
                    attackResult.Result = (int)AttackResultTypeEx.PokeHurt;
                }
                // If an attack cannot become KD, it can't ever KD
                // If attack is a no-knockdown / no-KO attack, with timer
                // If damage stacks reached the threshold or it's a KD attack
                else if (CanKnockdown && dmg.DamageType != DamageType.NoKO && dmg.DamageType != DamageType.NoKOGrabAntic && _knockdownPostRecoveryIgnoreTimer <= 0f && (dmg.IsKnockdown || (KnockdownThreshold >= 0 && _hitsTowardKnockdown >= KnockdownThreshold)))
                {
                    attackResult.Result = (int)AttackResultTypeEx.Knockdown;
                }
                // No other case -> just normal hit
                else
                {
                    // A character already in the KO state gets the light reaction instead of the
                    // normal one.
                    if (!IsInStateKO)
                    {
                        attackResult.Result = (int)CalteRia.Damage.AttackResultType.Hit;
                    }
                    else
                    {
                        attackResult.Result = (int)AttackResultTypeEx.PokeHurt;
                    }
                }

                // ##############

                attackResult.WasOnGround = IsOnGround;
                // Must be set before InternalProcessAttackResult, whose sound logic reads it to
                // play the death sound exactly once.
                attackResult.VictimHasJustDied = CanDie && IsDead && wasAlive;
                InternalProcessAttackResult(attackResult, prevHP);


            }
        }

        /// <summary>
        /// This method processes the new character's state received after the hit has been applied.
        /// It starts the new character state and also notifies remotes when playing online.
        /// </summary>
        /// <param name="attackResult">The result recieved after the attack has been applied.</param>
        /// <param name="prevHP">The HP of the character before the attack.</param>
        protected void InternalProcessAttackResult(AttackResultEx attackResult, int prevHP)
        {
            // Read later by StartNormalHit or StartKnockdownHit; it is not cleared here.
            _pendingHitReceivedResult = attackResult;

            // Measured after Hurt, for example 50 before and 38 after gives 12.
            int hpLost = prevHP - CurrentHP;

            // Process locally
            ProcessAttackResult(attackResult, AttackResultProcessType.Local);

            // Send to nonauthority
            if (!HasAuthority && NetworkManagerBase.Singleton.IsConnected)
            {
                // A normal hit on a victim still in the knockdown state is rewritten as a
                // knockdown. The rewrite stays on attackResult, so the SendMessageAll below also
                // carries it.
                if (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit && 
                    attackResult.Victim is Character && ((Character)attackResult.Victim).IsInStateKnockdown)
                {
                    attackResult.Result = (int)AttackResultTypeEx.Knockdown;
                }
                SendMessage(this, (int)GameNetworkMessageType.CharacterAttacked, new AttackResultExtraInfo(attackResult, hpLost, IsDead, Position, HorizontalFlipped));
            }

            // Notify remotes
            SendMessageAll((int)GameMessageType.CharacterAttacked, new AttackResultExtraInfo(attackResult, hpLost, IsDead, Position, HorizontalFlipped), false, false);
        }

        #endregion

        #region Attack Results processing

        /// <summary>
        /// Return the right sound ID for 'deathSound'. The standard death sound is returned.
        /// </summary>
        /// <returns>The proper death sound.</returns>
        protected virtual SoundID GetDeathSound()
        {
            return DeathSound;
        }

        /// <summary>
        /// Start a synchronized replication on the reaction instigator, in which case instead of ticking the character's own animation it'll follow the instigator.
        /// This call is needed if a synchronized hit reaction animation duration may differ from victim to instigator with a multiplayer game.
        /// </summary>
        protected void StartSyncedReactionInstigatorAnimSync()
        {
            _syncReactionInstigatorAnim = true;
        }

        /// <summary>
        /// Update the reaction instigator animation so that it matches the reaction in game.
        /// This function must be called in UpdateHitReaction so the character's animation will match the reactor's one.
        /// In the case the reaction instigator is ticked before the character, the animation is manually exceptionnally ticked to catch up.
        /// </summary>
        /// <param name="syncInstigator">The synchronized instigator that acts as master</param>
        /// <param name="deltaTime">The frame duration</param>
        protected void UpdateSyncedReactionInstigatorAnimSync(Character syncInstigator, float deltaTime)
        {
            // The flag is cleared after every call, so StartSyncedReactionInstigatorAnimSync must
            // be called again each frame to keep syncing. A null instigator just clears it.
            if (_syncReactionInstigatorAnim)
            {
                if (syncInstigator != null && !IsTickedBefore(syncInstigator))
                {
                    Animator.CurrentFrameID = syncInstigator.Animator.CurrentFrameID;
                    Animator.Delay = syncInstigator.Animator.Delay + deltaTime;
                    // Overlay and equipment animators copy the main one so all layers show the
                    // same frame.
                    if (_overlayAnimator != null)
                    {
                        _overlayAnimator.CurrentFrameID = Animator.CurrentFrameID;
                        _overlayAnimator.Delay = Animator.Delay;
                    }
                    if (_equipmentAnimator != null)
                    {
                        _equipmentAnimator.CurrentFrameID = Animator.CurrentFrameID;
                        _equipmentAnimator.Delay = Animator.Delay;
                    }
                }
                _syncReactionInstigatorAnim = false; // Done for the frame, don't sync until called again
            }
        }

        /// <summary>
        /// This method is called when the character receives an attack that is blocked. Starts blocking behaviour.
        /// In this case, the victim is supposed to be the character that is blocking.
        /// It'll play the block sound and pushback and knockback the character using regular logic.
        /// </summary>
        /// <param name="attackInfo">Attack data</param>
        /// <param name="attackResult">Attack outcome data</param>
        public virtual void OnAttackBlock(DamageInfoEx attackInfo, AttackResult attackResult)
        {
            StartBlockedHit(attackInfo, attackResult);

            // The block sound is played when being visible
            if (IsVisibleOnScreen)
            {
                AudioManager.Singleton.PlaySound(BlockSound, -1);
            }
        }

        /// <summary>
        /// The method is called when this character starts being pushed and knocked back by another attack, but the hit is blocked.
        /// </summary>
        /// <param name="attackInfo">Attack data</param>
        /// <param name="attackResult">Attack outcome data</param>
        public virtual void StartBlockedHit(DamageInfoEx attackInfo, AttackResult attackResult)
        {
            InitializePushback(attackResult);
            ApplyPushback(attackResult.Instigator);

            // Marked as started so a following UpdateNormalHit won't apply the pushback a second
            // time.
            _hasStartedHitReaction = true;
        }



        /// <summary>
        /// Process the attack result. Updates internal attack data according to the result.
        /// The result contains internal data produced in ApplyDamage.
        /// </summary>
        /// <param name="attackResult">Attack outcome data</param>
        /// <param name="processType">The way the process is performed wether locally, for DoT or Overkill</param>
        protected virtual void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            switch (attackResult.Result)
            {
                case (int)AttackResultTypeEx.Knockdown:
                    DamageInfoEx damInfo = (DamageInfoEx)attackResult.DamageInfo;
                    // Knockdown results require DamageInfo to be a DamageInfoEx; the explicit cast
                    // throws otherwise.
                    if (damInfo.IsKnockdownThrown && _thrownAttack != null)
                    {
                        IsThrownByOpponent = true;
                        // The attacker has to generate additional data to be able to keep track of this attack as the reaction damage (e.g stun total damage and freeze)
                        // attackResult.DamageInfo is supposedly the opponent's initial damage provided by the throw attack origin.
                        if (HasDamageAuthority)
                        {
                            // Only the side with damage authority builds the thrown attack's
                            // damage info.
                            _currentAttackDamageInfo = _thrownAttack.GenerateDamageInfo(this);
                        }
                    }
                    break;
            }

            PlayProcessedAttackSounds(attackResult, processType);
        }

        /// <summary>
        /// Play the sounds of the processed attack result.
        /// </summary>
        /// <param name="attackResult">The processed attack result.</param>
        /// <param name="processType">The process type wether it was local or remote/DoT.</param>
        protected void PlayProcessedAttackSounds(AttackResult attackResult, AttackResultProcessType processType)
        {
            // For non-HT character hit results, the attack result has ever been the death result because the character wasn't
            // dead before, now he is.
            bool hasJustDied = attackResult.VictimHasJustDied || (!CanDie && attackResult.DidDamage);

            // Hurt and knockdown sounds play while alive, or on the killing hit only.
            if (!IsDead || hasJustDied)
            {
                switch (attackResult.Result)
                {
                    case (int)CalteRia.Damage.AttackResultType.Hit:
                    case (int)AttackResultTypeEx.Juggle:
                    case (int)AttackResultTypeEx.Armored:
                        AudioManager.Singleton.PlaySound(HurtSound, -1);
                        break;

                    case (int)AttackResultTypeEx.Knockdown:
                        AudioManager.Singleton.PlaySound(KnockdownSound, -1);
                        break;
                }
            }

            // Handle death sound. 'IsDead' means the character was dead before this attack took place.
            // This is why we need to check if the character died a moment before so we check the attack outcome.
            // CannotDie is a special case for special HP characters, which never ever will fire a DeathSound.
            if (IsDead)
            {
                if (hasJustDied)
                {
                    AudioManager.Singleton.PlaySound(GetDeathSound(), -1);
                }
            }
            // When a KO'd character gets a knockdown result, both KnockdownSound and HurtSound
            // play.
            if (IsKO && !hasJustDied)
            {
                if (attackResult?.DamageInfo is DamageInfoEx damageInfo && damageInfo.DamageType != DamageType.NoKO)
                {
                    AudioManager.Singleton.PlaySound(HurtSound, -1);
                }
            }
        }
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            // If result was invincibility frame.
            if (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Unaffected)
            {
                return;
            }

            AttackResultEx resultEx = (AttackResultEx)attackResult;
            // Spawn hit effect
            resultEx.SpawnHitFX();

            // Resolve damage result
            if (attackResult != null && attackResult.Victim != null)
            {
                // Caution: A 'blocked' attack is considered as a damaging attack as it applied hit freeze and knockback
                if (attackResult.DidDamage || attackResult.Result == (int)AttackResultTypeEx.Blocked)
                {
                    // Blocked hits also mark the current attack as having hit.
                    if (_currentAttackDamageInfo != null)
                    {
                        _currentAttackDamageInfo.HasHit = true;
                    }

                    // Attacker effects
                    if (CurrentAttack != null)
                    {
                        if (CurrentAttack.DisplacementStopOnImpact)
                        {
                            // Both speed and max speed are zeroed, so the attacker can't
                            // accelerate forward again.
                            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(0f);
                            BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(0f);
                        }

                        // Only positive values replace the vertical speed.
                        if (CurrentAttack.AttackerVerticalImpulseOnHit > 0f)
                        {
                            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(CurrentAttack.AttackerVerticalImpulseOnHit);
                        }
                        
                        // A factor of 1 leaves speed unchanged. A factor of 0.5 halves the X and Y
                        // speed and max speed; Z is kept.
                        if (CurrentAttack.AttackerHorizontalSpeedFactorOnHit != 1f)
                        {
                            BodyComponent.Displacement.Speed = new Vector3(BodyComponent.Displacement.Speed.X * CurrentAttack.AttackerHorizontalSpeedFactorOnHit, BodyComponent.Displacement.Speed.Y * CurrentAttack.AttackerHorizontalSpeedFactorOnHit, BodyComponent.Displacement.Speed.Z);
                            BodyComponent.Displacement.MaxSpeed = new Vector3(BodyComponent.Displacement.MaxSpeed.X * CurrentAttack.AttackerHorizontalSpeedFactorOnHit, BodyComponent.Displacement.MaxSpeed.Y * CurrentAttack.AttackerHorizontalSpeedFactorOnHit, BodyComponent.Displacement.MaxSpeed.Z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear the count of hits received toward a knockdown.
        /// </summary>
        protected void ResetHitsReceived()
        {
            _hitsTowardKnockdown = 0;
        }

        /// <summary>
        /// Count one more hit received toward a knockdown.
        /// </summary>
        protected void RegisterHit()
        {
            _hitsTowardKnockdown++;
        }

        protected void ApplyHitFreeze(AttackResultEx attackResult)
        {
            // A null result, null DamageInfo or a duration of 0 or less compares false, so no
            // freeze starts on either side.
            if (attackResult?.DamageInfo?.FreezeDuration > 0.0f)
            {
                if (CanBeFrozen)
                {
                    bool hasStartedFreeze = StartFreeze(attackResult.DamageInfo.FreezeDuration);

                    // If I freeze the victim, victim should also freeze me
                    // Start reaction hit on instigators when own hit reaction starts
                    if (hasStartedFreeze && (SyncedReactionTarget != null))
                    {
                        SyncedReactionTarget.StartFreeze(attackResult.DamageInfo.FreezeDuration, true);
                    }
                }

                GameObject2d victim = attackResult?.Instigator;
                IFreezable freezable = victim as IFreezable;
                Character victimAsCharacter = victim as Character;

                if (freezable != null)
                {
                    if (victimAsCharacter == null || victimAsCharacter.CanBeFrozen)
                    {
                        bool hasStartedFreezeVictim = freezable.StartFreeze(attackResult.DamageInfo.FreezeDuration);
                        // Here victim holds the attack's instigator, so the attacker also freezes
                        // for the same duration. Non-Character freezables always freeze;
                        // Characters only when CanBeFrozen. This runs even when this character
                        // could not be frozen.
                        if (hasStartedFreezeVictim && victimAsCharacter != null && victimAsCharacter.IsInSynchronizedAttackAsVictim)
                        {
                            IFreezable syncedInstigator = victimAsCharacter.SyncedReactionInstigator as IFreezable;
                            if (syncedInstigator != null)
                            {
                                syncedInstigator.StartFreeze(attackResult.DamageInfo.FreezeDuration, true);
                            }
                        }
                    }
                }
            }
        }

        #region Normal hit

        /// <summary>
        /// Start the hit: a normal hit. Pushes back the victim and plays the hurt animation.
        /// </summary>
        /// <param name="isInstantaneous">TRUE if the hit must last for one frame only, it won't be replicated</param>
        protected void StartNormalHit(bool isInstantaneous = false)
        {
            var result = _pendingHitReceivedResult;
            // Instantaneous hits are kept apart from _currentHitReceivedResult and marked
            // IsInstantaneous.
            if (isInstantaneous)
            {
                _instantaneousHitReceivedResult = result;
                if (_instantaneousHitReceivedResult != null)
                {
                    _instantaneousHitReceivedResult.IsInstantaneous = true;
                }
                _replicateInstantaneousHitReceivedResult = CanReplicate;
            }
            else
            {
                _currentHitReceivedResult = result;
                _replicateCurrentHitReceivedResult = CanReplicate;
            }

            if (result != null)
            {
                ApplyHitFreeze(result);

                InitializePushback(result);

                // For example, HurtDuration 0.4 with HurtDurationFactor 1.5 gives 0.6.
                _hurtDuration = result.DamageInfo.HurtDuration * HurtDurationFactor;

                var damageInfoExNormal = result.DamageInfo as DamageInfoEx;
                if (damageInfoExNormal != null && damageInfoExNormal.Attack != null)
                {
                    Scene?.ApplyGeneralCameraShake(damageInfoExNormal.Attack.CameraShakeIntensity, damageInfoExNormal.Attack.CameraShakeDuration);
                }
            }

            // Reset so UpdateNormalHit applies the pushback on the first frame the hit freeze has
            // ended.
            _hasStartedHitReaction = false;

            // The saved state is taken only once across chained hits, so the value from before the
            // first hit is the one restored. Instantaneous hits neither save nor restore it.
            if (!isInstantaneous && _cameraCollisionsEnabledBeforeHit == null)
            {
                _cameraCollisionsEnabledBeforeHit = (BodyComponent.CollisionMask & CollisionFlag.CAMERA) != 0;
            }
        }

        /// <summary>
        /// Update the hit: a normal hit. Updates the victim position.
        /// </summary>
        /// <param name="deltaTime">Time since last frame (ms)</param>
        protected void UpdateNormalHit(float deltaTime)
        {
            // Apply pushback once
            if (!IsFrozen && !_hasStartedHitReaction)
            {
                if (!IsKO || ApplyPushbackOnKO)
                {
                    bool prevCanBePush = _pushback.CanBePushedBack;
                    // ApplyPushbackOnKO forces CanBePushedBack just for this call; the previous
                    // value is put back right after.
                    if (ApplyPushbackOnKO)
                    {
                        _pushback.CanBePushedBack = true;
                    }
                    ApplyPushback(_currentHitReceivedResult?.Instigator);
                    if (ApplyPushbackOnKO)
                    {
                        _pushback.CanBePushedBack = prevCanBePush;
                    }

                    if (!IsKO && ShakeOnHurt)
                    {
                        StartHitShake();
                    }
                }

                // Camera collision stays on for the reaction and is undone in StopNormalHit.
                if (IsVisibleOnScreen && CanCollideWithCamera)
                {
                    BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                }

                _hasStartedHitReaction = true;
            }
        }

        /// <summary>
        /// End the normal hit state.
        /// </summary>
        /// <param name="isInstantaneous">TRUE if the hit must last for one frame only.</param>
        protected void StopNormalHit(bool isInstantaneous = false)
        {
            // With no instantaneous result, the current result is cleared. An instantaneous result
            // that isn't replicated is dropped instead. One that is still replicating keeps both
            // results.
            if (_instantaneousHitReceivedResult == null)
            {
                _currentHitReceivedResult = null;
                _replicateCurrentHitReceivedResult = false;
            }
            else if (!_replicateInstantaneousHitReceivedResult)
            {
                _instantaneousHitReceivedResult = null;
            }

            // Only put back camera collisions if instantaneous
            if (!isInstantaneous)
            {
                // The camera bit is cleared first, then the state saved when the hit started is
                // restored. With nothing saved, it stays cleared.
                BodyComponent.CollisionMask = BodyComponent.CollisionMask & ~CollisionFlag.CAMERA;
                if (_cameraCollisionsEnabledBeforeHit != null)
                {
                    BodyComponent.CollisionMask |= (bool)_cameraCollisionsEnabledBeforeHit ? CollisionFlag.CAMERA : CollisionFlag.NONE;
                    _cameraCollisionsEnabledBeforeHit = null;
                }
            }
        }


        #endregion

        #region Knockdown hit

        /// <summary>
        /// Start the knockdown hit.
        /// </summary>
        protected virtual void StartKnockdownHit()
        {
            _currentHitReceivedResult = _pendingHitReceivedResult;
            _replicateCurrentHitReceivedResult = CanReplicate;

            // Apply hit freeze before setting the new state
            if (_currentHitReceivedResult != null)
            {
                // Hit freeze is applied and the knockdown hit count is reset before the new state
                // starts.
                ApplyHitFreeze(_currentHitReceivedResult);
                ResetHitsReceived();

                // Invulnerability lasts until StopKnockdownHit.
                if (KnockdownGrantInvulnerability)
                {
                    CanBeHurt = false;
                }

                var damageInfoExKD = _currentHitReceivedResult.DamageInfo as DamageInfoEx;

                // This won't be done for thrown/limp hit as we have to stay facing the other direction.
                if (damageInfoExKD == null || damageInfoExKD.FaceInstigatorOnHit)
                {
                    // The victim faces away from the instigator's facing rather than toward its
                    // position. This path requires Attack to be non-null.
                    if (damageInfoExKD != null && damageInfoExKD.Attack.HitDirectionType == HitDirectionReaction.RelativeToPivot && _currentHitReceivedResult.Instigator != null)
                    {
                        // Victim is flipped in direction opposite to the attack direction.
                        HorizontalFlipped = !_currentHitReceivedResult.Instigator.HorizontalFlipped;
                    }
                    else
                    {
                        Face(_currentHitReceivedResult.Instigator);
                    }
                }
                else if (_currentHitReceivedResult.Normal.X != 0f)
                {
                    HorizontalFlipped = _currentHitReceivedResult.Normal.X > 0f;
                }

                // A zero normal leaves no direction, so UpdateKnockdownHit launches opposite to
                // HorizontalValue.
                if (_currentHitReceivedResult.Normal != Vector3.Zero)
                {
                    SetKnockdownDirection(_currentHitReceivedResult.Normal.ToVector2());
                }

                if (damageInfoExKD != null && damageInfoExKD.Attack != null && damageInfoExKD.Attack.CameraShakeDuration > 0.0f)
                {
                    Scene?.ApplyGeneralCameraShake(damageInfoExKD.Attack.CameraShakeIntensity, damageInfoExKD.Attack.CameraShakeDuration);
                }

                if (damageInfoExKD != null && damageInfoExKD.KnockdownVerticalRepositionHeight > 0f)
                {
                    // The victim is raised on Z by the given height before the launch.
                    Position = Position.WithZ(Position.Z + damageInfoExKD.KnockdownVerticalRepositionHeight);
                }
            }

            _hasStartedHitReaction = false;
            // One ground bounce is allowed again per knockdown.
            _hasBounced = false;

            if (_cameraCollisionsEnabledBeforeHit == null)
            {
                _cameraCollisionsEnabledBeforeHit = (BodyComponent.CollisionMask & CollisionFlag.CAMERA) != 0;
            }
        }

        /// <summary>
        /// Override the knockdown impulses. Input null to revert default behaviour.
        /// </summary>
        /// <param name="horizontal"></param>
        /// <param name="vertical"></param>
        public void SetCustomKnockdownImpulses(Impulse horizontal, Impulse vertical)
        {
            _customKnockdownHorizontalImpulse = horizontal;
            _customKnockdownVerticalImpulse = vertical;
        }

        /// <summary>
        /// Update the knockdown hit
        /// </summary>
        /// <param name="deltaTime">Time since last frame (ms)</param>
        protected void UpdateKnockdownHit(float deltaTime)
        {
            // Apply pushback once
            if (!IsFrozen && !_hasStartedHitReaction && !_isKnockdownHitPaused)
            {
                if (_currentHitReceivedResult != null && _currentHitReceivedResult.DamageInfo != null && _currentHitReceivedResult.DamageInfo is DamageInfoEx)
                {
                    var damageInfoExUpdateKD = _currentHitReceivedResult.DamageInfo as DamageInfoEx;
                    // Custom impulses, when set, replace the attack's own; StopKnockdownHit clears
                    // them.
                    Impulse horz = _customKnockdownHorizontalImpulse ?? damageInfoExUpdateKD.KnockdownHorizontalImpulse;
                    Impulse vert = _customKnockdownVerticalImpulse ?? damageInfoExUpdateKD.KnockdownVerticalImpulse;

                    float scale = CurrentKnockdownImpulseScale;

                    if (!_knockdownHasDirection)
                    {
                        BodyComponent.Displacement.Speed = new Vector3(horz.Speed * -HorizontalValue, 0f, vert.Speed) * scale;
                    }
                    else
                    {
                        // For a direction of (0.6, 0.8) and speed 200, the launch is X 120 and Y
                        // 160, before scaling.
                        BodyComponent.Displacement.Speed = new Vector3(horz.Speed * _knockdownDirection.X, horz.Speed * _knockdownDirection.Y, vert.Speed) * scale;
                    }

                    float fixedMaxSpeedX = horz.Deceleration == 0f ? BodyComponent.Displacement.Speed.X : 0f;
                    float fixedMaxSpeedY = horz.Deceleration == 0f ? BodyComponent.Displacement.Speed.Y : 0f;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(fixedMaxSpeedX, fixedMaxSpeedY, GravityMaxSpeed);
                    
                    if (!_knockdownHasDirection)
                    {
                        BodyComponent.Displacement.Acceleration = new Vector3(horz.Deceleration, 0f, GravityAcceleration);
                    }
                    else
                    {
                        // Deceleration is split by the direction's absolute components. For
                        // example, 500 with (0.6, 0.8) gives 300 and 400.
                        BodyComponent.Displacement.Acceleration = new Vector3(horz.Deceleration * Math.Abs(_knockdownDirection.X), horz.Deceleration * Math.Abs(_knockdownDirection.Y), GravityAcceleration);
                    }

                    var instigatorCharacter = _currentHitReceivedResult.Instigator as Character;
                    _checkKnockdownPushbackMirror = instigatorCharacter?.CanPushbackBeMirrored ?? false;

                    // The pushback mirror check waits one frame; it only runs when the instigator
                    // allows mirroring.
                    _waitFrameForKnockdownPushbackMirror = true;
                }

                if (IsVisibleOnScreen && CanCollideWithCamera)
                {
                    BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                }

                _hasStartedHitReaction = true;
            }
        }

        /// <summary>
        /// Pause knockdown hit, doing a synchronization for clients about to receive the same hit.
        /// </summary>
        /// <param name="instigator">The instigator of the knockdown hit.</param>
        /// <param name="result">The hit result.</param>
        public void PauseKnockdownHit(GameObject2d instigator, AttackResultEx result)
        {
            // Both flags block UpdateKnockdownHit from applying the knockdown impulse.
            _hasStartedHitReaction = true;
            _isKnockdownHitPaused = true;

            // Synchronization is set for replicated objects (that might not receive
            // the exact same attack reaction as our Server deemed), these objects
            // effectively skipping the online logic for knockdown hit.
            if (NetworkManagerBase.Singleton.IsConnected && instigator != null && instigator.RemoteRole == NetworkRole.Authority && !IsInStateKnockdown)
            {
                _pendingHitReceivedResult = result;
                // StartKnockdownHit clears _hasStartedHitReaction, but _isKnockdownHitPaused stays
                // true, so UpdateKnockdownHit still applies no impulse until ResetKnockdownHit.
                StartKnockdownHit();
            }
        }

        /// <summary>
        /// Resets the knockdown hit to restart the reaction in the synchronized time.
        /// </summary>
        public void ResetKnockdownHit()
        {
            // Clearing both lets the next unfrozen UpdateKnockdownHit apply the impulse.
            _hasStartedHitReaction = false;
            _isKnockdownHitPaused = false;
        }

        /// <summary>
        /// Forced update on camera bounds
        /// </summary>
        /// <param name="deltaTime">Time since last frame (ms)</param>
        protected void PostUpdateKnockdownHit(float deltaTime)
        {
            // These checks only run once the impulse has been applied. Wall splat is checked after
            // the camera bounce and mirror.
            if (_hasStartedHitReaction)
            {
                BounceOffCameraBounds();
                CheckKnockdownPushbackMirror();
                CheckWallSplat();
            }
        }

        /// <summary>
        /// End the knockdown hit.
        /// </summary>
        protected void StopKnockdownHit()
        {
            if (KnockdownGrantInvulnerability)
            {
                CanBeHurt = true;
            }
            BodyComponent.CollisionMask = BodyComponent.CollisionMask & ~CollisionFlag.CAMERA;
            if (_cameraCollisionsEnabledBeforeHit != null)
            {
                BodyComponent.CollisionMask |= (bool)_cameraCollisionsEnabledBeforeHit ? CollisionFlag.CAMERA : CollisionFlag.NONE;
                _cameraCollisionsEnabledBeforeHit = null;
            }
            _juggleHitCount = 0;

            _knockdownHasDirection = false;
            _knockdownDirection = Vector2.Zero;
            // Starts the grace period that blocks threshold-based and IsKnockdown knockdowns right
            // after recovery.
            _knockdownPostRecoveryIgnoreTimer = KnockdownPostRecoveryIgnoreDuration;

            _currentHitReceivedResult = null;
            _replicateCurrentHitReceivedResult = false;

            // Thrown state and thrown damage info end with the knockdown.
            IsThrownByOpponent = false;
            _currentAttackDamageInfo = null;

            _customKnockdownVerticalImpulse = null;
            _customKnockdownHorizontalImpulse = null;

            _isKnockdownHitPaused = false;
        }

        /// <summary>
        /// Change current knockdown direction.
        /// </summary>
        /// <param name="dir">The new knockdown direction.</param>
        public void SetKnockdownDirection(Vector2 dir)
        {
            _knockdownDirection = dir;
            _knockdownHasDirection = true;
        }

        /// <summary>
        /// Returns if this character should still bounce when falling ground.
        /// </summary>
        public bool ShouldKnockdownBounce
        {
            get
            {
                // One bounce per knockdown; StartKnockdownHit and StartThrown re-arm it.
                return !_hasBounced;
            }
        }

        /// <summary>
        /// Start bouncing motion.
        /// </summary>
        protected void StartKnockdownBounce(bool useFactor = true)
        {
            // Clear vertical speed and reflect horizontal speed
            float knockdownGroundBounceFactor = 1.0f;
            Impulse hBounce = GroundHorizontalBounce;
            Impulse vBounce = GroundVerticalBounce;
            // With useFactor false, or without a DamageInfoEx, the default bounces and a factor of
            // 1 are used.
            if (useFactor && _currentHitReceivedResult != null)
            {
                DamageInfoEx dmg = _currentHitReceivedResult.DamageInfo as DamageInfoEx;
                if (dmg != null)
                {
                    knockdownGroundBounceFactor = dmg.KnockdownGroundBounceFactor;
                    if (!dmg.KnockdownGroundHorizontalBounceOverride.IsEmpty)
                    {
                        hBounce = dmg.KnockdownGroundHorizontalBounceOverride;
                    }
                    if (!dmg.KnockdownGroundVerticalBounceOverride.IsEmpty)
                    {
                        vBounce = dmg.KnockdownGroundVerticalBounceOverride;
                    }
                }
            }
            // X keeps its current sign, so a speed of 0 gives no horizontal bounce. Y is zeroed
            // and Z is replaced. For example, bounce speed 100, negative X, factor 0.5 and scale 1
            // give X -50.
            BodyComponent.Displacement.Speed = new Vector3(hBounce.Speed * Math.Sign(BodyComponent.Displacement.Speed.X) * knockdownGroundBounceFactor, 0f, vBounce.Speed * knockdownGroundBounceFactor) * CurrentKnockdownImpulseScale;
            // Horizontal max speed 0 lets the deceleration bring the bounce to a stop.
            BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
            BodyComponent.Displacement.Acceleration = new Vector3(hBounce.Deceleration, 0f, GravityAcceleration);
            _hasBounced = true;
            AudioManager.Singleton.PlaySound(BounceSound, -1);
        }



        /// <summary>
        /// Wall splat procedure.
        /// </summary>
        protected virtual void StartWallSplat()
        {
            BodyComponent.Displacement.ResetSpeed();
            // Invulnerable until EndWallSplat.
            CanBeHurt = false;
            _localTimer = GameSettings.Singleton.WallSplatDuration;
        }


        /// <summary>
        /// Returns TRUE if wall splat time elapsed.
        /// </summary>
        /// <param name="deltaTime">Delta time.</param>
        protected virtual bool UpdateWallSplat(float deltaTime)
        {
            // Returns true only on the frame the timer crosses zero. Once the timer is at or below
            // zero, it returns false.
            if (_localTimer > 0f)
            {
                _localTimer -= deltaTime;

                // End wall splat duration, start falling
                if (_localTimer <= 0f)
                {
                    // Speed was reset at the start, so the fall begins from rest under gravity.
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// End wall splat procedure
        /// </summary>
        protected virtual void EndWallSplat()
        {
            CanBeHurt = true;
        }

        /// <summary>
        /// Starts thrown.
        /// </summary>
        public virtual void StartThrown(Character instigator, Vector3 startPosition, float dir, Impulse horizontalImpulse, Impulse verticalImpulse, Vector2 impulseFactors, Impulse depthImpulse, DamageInfoEx throwDamage)
        {
            // This can be null ONLY on the instigator
            if (instigator != null)
            {
                Position = BodyComponent.FindPositionOutsideWalls3D(startPosition);
                // The authority copies the instigator's facing; others take it from the sign of
                // dir.
                HorizontalFlipped = HasAuthority ? instigator.HorizontalFlipped : (dir < 0f);

                SyncedReactionInstigator = instigator;
            }

            BodyComponent.Displacement.ResetSpeed();
            _hasBounced = false;
            IsThrownByOpponent = true;

            _thrownHorizontalImpulse = horizontalImpulse;
            _thrownVerticalImpulse = verticalImpulse;
            _thrownImpulseFactors = impulseFactors;
            _thrownDepthImpulse = depthImpulse;
            _reactionDamage = throwDamage;

            // The throw attack origin damage is replaced with a generated damage info from the thrown attack.
            if (HasDamageAuthority)
            {
                // With damage authority, _thrownAttack must be set.
                _currentAttackDamageInfo = _thrownAttack.GenerateDamageInfo(this);
            }

            if (_cameraCollisionsEnabledBeforeHit == null)
            {
                _cameraCollisionsEnabledBeforeHit = (BodyComponent.CollisionMask & CollisionFlag.CAMERA) != 0;
            }
            if (CanCollideWithCamera)
            {
                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
            }
        }

        /// <summary>
        /// Applies the foe's throw impulse to this character.
        /// </summary>
        protected void ApplyThrownImpulse()
        {
            // Facing is flipped first, so the -HorizontalValue below uses the new facing.
            HorizontalFlipped = !HorizontalFlipped;
            
            // Grabbed victims do not have impulse info available, e.g Throw (JLD hyper), since they were provided by the foe's throw attack, see StartThrown.
            if (_thrownHorizontalImpulse != null && _thrownVerticalImpulse != null && _thrownDepthImpulse != null)
            {
                // The depth impulse drives Y, and the launch speeds also become the X and Y max
                // speeds.
                BodyComponent.Displacement.Speed = new Vector3(_thrownHorizontalImpulse.Speed * -HorizontalValue * _thrownImpulseFactors.X, _thrownDepthImpulse.Speed, _thrownVerticalImpulse.Speed * _thrownImpulseFactors.Y);
                BodyComponent.Displacement.MaxSpeed = new Vector3(BodyComponent.Displacement.Speed.X, BodyComponent.Displacement.Speed.Y, GravityMaxSpeed);
                BodyComponent.Displacement.Acceleration = new Vector3(_thrownHorizontalImpulse.Deceleration, _thrownDepthImpulse.Deceleration, GravityAcceleration);
            }
        }

        protected void UpdateThrown(float deltaTime)
        {
            UpdateGrabReaction(deltaTime);
            BounceOffCameraBounds();
        }

        /// <summary>
        /// Returns if this character should still bounce when falling ground.
        /// </summary>
        protected bool ShouldThrownBounce
        {
            get
            {
                return !_hasBounced;
            }
        }


        #endregion
        #endregion
        #endregion
    }
}
