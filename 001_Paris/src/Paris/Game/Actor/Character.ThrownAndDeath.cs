/*
 * Drives a character through grab reactions (slammed, custom slammed, tossed, suplexed) and the
 * bounce after being thrown, then through pre-death and death effects. It also places and aims
 * projectiles, turns the character to face targets, and bounces thrown bodies off camera bounds
 * and playfield walls. Explosion damage is spread over players and current enemies from here. Most
 * reactions follow a Start/Update/Stop pattern: Start hooks onto `_grabInstigator` and stores
 * `_reactionDamage` and `_currentAttackDamageInfo`, Update returns true when the reaction is done,
 * and Stop clears `IsThrownByOpponent` and `SyncedReactionInstigator`. The remaining methods pick
 * the visibility zone and the idle and run animations.
 */
using Syriren.Combat;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Gameplay;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.Helper;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paris.Game.Actor
{
    public abstract partial class Character : Actor2d, IDamageTaker, IHealthStat, IFreezable, IPushback, IShakable
    {
        /// <summary>
        /// Turns the current horizontal motion into a bounce. The X speed keeps only the sign of
        /// the current X speed, so an X speed of -250 gives `-ThrownBounceHorizontalBounce.Speed`,
        /// and an X speed of 0 gives no horizontal bounce. The whole impulse is scaled by
        /// `CurrentKnockdownImpulseScale`, and gravity then pulls Z back down.
        /// </summary>
        protected void StartThrownBounce()
        {
            BodyComponent.Displacement.Speed = new Vector3(ThrownBounceHorizontalBounce.Speed * Math.Sign(BodyComponent.Displacement.Speed.X), 0, ThrownBounceVerticalBounce.Speed) * CurrentKnockdownImpulseScale;

            // Max speed X is zero while acceleration X is the bounce deceleration, so the
            // horizontal bounce speed bleeds away as the character settles.
            BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

            BodyComponent.Displacement.Acceleration = new Vector3(ThrownBounceHorizontalBounce.Deceleration, 0, GravityAcceleration);

            Scene.ApplyGeneralCameraShake(GameSettings.Singleton.ThrownBounceShakeIntensity, GameSettings.Singleton.ThrownBounceShakeDuration, RumbleLevel.Big, ParisInputType.All, 0);

            // `IsKO` is checked after `Hurt`, so the bounce damage applied here can itself cause
            // the KO that spawns the ground spark.
            if (HasAuthority)
            {
                //Trigger hit-react
                Hurt(_reactionDamage);
            }

            //Spawn bounce-spark if damage killed character
            if (IsKO)
            {
                // The spark is offset by 0.1 on Y from the character, the same offset used for the
                // other sparks and grab snaps in this file.
                Vector3 bounceFXPos = new Vector3(Position.X, Position.Y - 0.1f, Position.Z);
                var particle = (GameObject2d)GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleGroundKOVFXPath), bounceFXPos, false, false, true);

                particle.HorizontalFlipped = HorizontalFlipped;
            }

            // Marks the bounce as done; `StartSuplexed` clears this flag and `UpdateSuplexed` sets
            // it again.
            _hasBounced = true;

            AudioManager.Singleton.PlaySound(BounceSound);
        }

        protected void StopThrown()
        {
            // The CAMERA flag is always cleared first. It is added back only when the saved value
            // is true: saved true restores it, saved false leaves it off, and null changes nothing
            // more. The saved value is then cleared so a later stop cannot restore it twice.
            BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
            if (_cameraCollisionsEnabledBeforeHit != null)
            {
                BodyComponent.CollisionMask |= _cameraCollisionsEnabledBeforeHit == true ? CollisionFlag.CAMERA : 0;
                _cameraCollisionsEnabledBeforeHit = null;
            }

            IsThrownByOpponent = false;
            SyncedReactionInstigator = null;
            _currentAttackDamageInfo = null;
        }

        /// <summary>
        /// Fails with false when no grab instigator is set. Otherwise it snaps to the instigator's
        /// position, copies its facing and zeroes the speed. Damage info for the slam attack is
        /// built only on the side with damage authority; `_reactionDamage` is the hit applied later
        /// by `UpdateSlammed`.
        /// </summary>
        public virtual bool StartSlammed(DamageInfoEx slamDamage)
        {
            //Hook on grabInstigator
            if (_grabInstigator == null)
                return false;

            Vector3 bounceFXPos = new Vector3(_grabInstigator.Position.X, _grabInstigator.Position.Y - 0.1f, _grabInstigator.Position.Z);
            Position = bounceFXPos;
            HorizontalFlipped = _grabInstigator.HorizontalFlipped;
            SyncedReactionInstigator = _grabInstigator;
            BodyComponent.Displacement.ResetSpeed();

            IsThrownByOpponent = true;

            _reactionDamage = slamDamage;

            if (HasDamageAuthority)
            {
                _currentAttackDamageInfo = _slammedAttack.GenerateDamageInfo(this);
            }

            return true;
        }

        /// <summary>
        /// Unlike `StartSlammed`, this neither moves the character, copies facing nor resets speed,
        /// and `IsThrownByOpponent` comes from the caller instead of always being true.
        /// </summary>
        public virtual bool StartCustomSlammed(DamageInfoEx slamDamage, bool isThrowingEnemy)
        {
            //Hook on grabInstigator
            if (_grabInstigator == null)
                return false;

            SyncedReactionInstigator = _grabInstigator;
            IsThrownByOpponent = isThrowingEnemy;

            _reactionDamage = slamDamage;

            if (HasDamageAuthority)
            {
                _currentAttackDamageInfo = _slammedAttack.GenerateDamageInfo(this);
            }

            return true;
        }

        /// <summary>
        /// Runs the grab reaction every frame. Once the animation finishes, the side with authority
        /// applies the stored slam damage, and the method returns true so the caller can end the
        /// reaction.
        /// </summary>
        protected bool UpdateSlammed(float deltaTime)
        {
            UpdateGrabReaction(deltaTime, false);

            if (Animator.Finished)
            {
                if (HasAuthority)
                {
                    //Trigger hit-react
                    Hurt(_reactionDamage);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the reaction state and then calls `RepositionOutsideWalls(null)` on the
        /// character's final position.
        /// </summary>
        public void StopSlammed()
        {
            IsThrownByOpponent = false;
            SyncedReactionInstigator = null;
            _currentAttackDamageInfo = null;

            RepositionOutsideWalls(null);
        }

        /// <summary>
        /// A forced instigator from replication overrides a differing local `_grabInstigator`. If
        /// the local instigator held authority, its grab is stopped first so that only one grab
        /// survives.
        /// </summary>
        public virtual bool StartTossed(Character forcedReplicatedInstigator = null)
        {
            if (forcedReplicatedInstigator != null && _grabInstigator != forcedReplicatedInstigator)
            {
                //Divergence can happen when both characters attempt to grab / throw each other simultaneously.
                if (_grabInstigator?.HasAuthority == true)
                {
                    //This should arbitrarily always have no authority (as the instigator always has it)
                    _grabInstigator.StopGrab(StopGrabReason.SimultaneousGrabArbitration);
                }

                _grabInstigator = forcedReplicatedInstigator;
            }

            //Hook on grabInstigator
            if (_grabInstigator == null)
                return false;

            Position = new Vector3(_grabInstigator.Position.X, _grabInstigator.Position.Y - 0.1f, _grabInstigator.Position.Z);
            // A tossed character faces away from its instigator, the opposite of the slam, which
            // copies the instigator's facing.
            HorizontalFlipped = !_grabInstigator.HorizontalFlipped;
            SyncedReactionInstigator = _grabInstigator;
            BodyComponent.Displacement.ResetSpeed();

            // Both toss counters start at zero; `UpdateTossed` treats a timer of exactly 0 as
            // "scaling phase not started".
            _tossScaleTimer = 0f;
            _tossScaleStepCount = 0f;

            return true;
        }

        /// <summary>
        /// Works in two phases. Until the animation reaches its last frame, the grab reaction
        /// updates normally. On that frame the step timer is armed and the grab update stops, and
        /// each time the timer expires the step count rises and the scale is eased. For example,
        /// with a step count of 4, steps 1 to 4 use t = 0.25, 0.5, 0.75 and 1.0, and step 5 exceeds
        /// the count, so the method returns true.
        /// </summary>
        protected bool UpdateTossed(float deltaTime)
        {
            if (Animator.CurrentFrameID == Animator.CurrentAnimationFrameCount - 1 && _tossScaleTimer == 0f)
                _tossScaleTimer = GameSettings.Singleton.TossScaleStepDuration;

            if (_tossScaleTimer <= 0)
            {
                UpdateGrabReaction(deltaTime, false);
            }
            else
            {
                _tossScaleTimer -= deltaTime;
                if (_tossScaleTimer <= 0)
                {
                    _tossScaleStepCount++;

                    if (_tossScaleStepCount <= GameSettings.Singleton.TossScaleStepCount)
                    {
                        // `_tossScaleStepCount` is a float, so this is a real division, not an
                        // integer one.
                        float t = _tossScaleStepCount / GameSettings.Singleton.TossScaleStepCount;

                        Scale = Easing.EaseIn(GameSettings.Singleton.TossScaleValues.Min, GameSettings.Singleton.TossScaleValues.Max, t, GameSettings.Singleton.TossScaleEasingType);

                        // The offset grows with `Scale - 1`, so a scale of 1 adds no offset and a
                        // scale of 1.5 shifts the sprite by half of `TossedScalePivotOffset`.
                        AnimationOffset = new Vector3(TossedScalePivotOffset.X, TossedScalePivotOffset.Y, 0f) * (Scale - 1f);

                        OverrideRenderPriority = GameSettings.Singleton.TossedOverridePriority;

                        _tossScaleTimer = GameSettings.Singleton.TossScaleStepDuration;
                    }
                }
            }

            if (_tossScaleStepCount > GameSettings.Singleton.TossScaleStepCount)
            {
                return true;

            }

            return false;
        }

        /// <summary>
        /// Undoes the toss visuals by restoring scale 1 and the default render priority. Unlike the
        /// other Stop methods, it leaves `_currentAttackDamageInfo` untouched.
        /// </summary>
        public void StopTossed()
        {
            Scale = 1f;
            IsThrownByOpponent = false;
            OverrideRenderPriority = new RenderPriorityID();
            SyncedReactionInstigator = null;
        }

        /// <summary>
        /// Facing comes from the sign of `dir`: positive flips horizontally, zero or negative does
        /// not. Unlike the other Start methods, this continues without an instigator, and
        /// `SyncedReactionInstigator` is then set to null. Both damage infos have
        /// `FaceInstigatorOnHit` turned off, so the hit does not re-turn the character.
        /// </summary>
        public virtual void StartSuplexed(float dir, DamageInfoEx suplexDamage)
        {
            //Hook on grabInstigator
            if (_grabInstigator != null)
            {
                Position = new Vector3(_grabInstigator.Position.X, _grabInstigator.Position.Y - 0.1f, _grabInstigator.Position.Z);
                HorizontalFlipped = dir > 0;
            }
            SyncedReactionInstigator = _grabInstigator;
            BodyComponent.Displacement.ResetSpeed();

            _hasBounced = false;
            IsThrownByOpponent = true;

            _reactionDamage = suplexDamage;
            _reactionDamage.FaceInstigatorOnHit = false;

            if (HasDamageAuthority)
            {
                _currentAttackDamageInfo = _suplexedAttack.GenerateDamageInfo(this);
                _currentAttackDamageInfo.FaceInstigatorOnHit = false;
            }
        }

        /// <summary>
        /// Only drives the grab reaction; no damage is applied here. When the animation ends, the
        /// bounce is marked as done.
        /// </summary>
        protected bool UpdateSuplexed(float deltaTime)
        {
            UpdateGrabReaction(deltaTime, false);

            if (Animator.Finished)
            {
                _hasBounced = true;
                return true;
            }

            return false;
        }

        public void StopSuplexed()
        {
            IsThrownByOpponent = false;
            SyncedReactionInstigator = null;
            _currentAttackDamageInfo = null;
        }

        /// <summary>
        /// Zeroes HP and blocks both taking and dealing damage; it does not start any death effect.
        /// </summary>
        protected void Die()
        {
            HP = 0;
            CanBeHurt = false;
            CanDoDamage = false;
        }

        /// <summary>
        /// Does nothing unless `CanRevive` is set. It resets the freezable and damage-taker state
        /// and re-enables dealing damage, but sets no HP here.
        /// </summary>
        protected void Revive()
        {
            if (CanRevive)
            {
                _freezable.Reset();
                _damageTaker.Reset();
                CanDoDamage = true;
            }
        }

        /// <summary>
        /// The pre-death timer runs only when a body exists and a pre-death FX path is set.
        /// Otherwise the timer is null, and `UpdatePreDeath` ends on its first call.
        /// </summary>
        protected void StartPreDeath()
        {
            if (BodyComponent != null && !string.IsNullOrEmpty(PreDeathFXPath))
            {
                var particle = (GameObject2d)GameObjectPoolManager.Singleton.SpawnObject(PreDeathFXPath, Position, false, false, true); ;

                if (particle != null && PreDeathFXInheritFlip)
                    particle.HorizontalFlipped = HorizontalFlipped;
                // The timer is set even if the pool returned no particle.
                _preDeathTimer = PreDeathDuration;
            }
            else
            {
                _preDeathTimer = null;
            }
        }

        /// <summary>
        /// Counts the timer down and reports when it reaches zero. For example, a duration of 0.5
        /// with steps of 0.2 gives 0.3, then 0.1, then -0.1, so it returns true on the third call.
        /// </summary>
        protected bool UpdatePreDeath(float deltaTime)
        {
            if (_preDeathTimer.HasValue)
            {
                _preDeathTimer -= deltaTime;

                return _preDeathTimer <= 0f;
            }

            return true;
        }

        protected void EndPreDeath()
        {
        }

        /// <summary>
        /// Returns the spawned death FX, flipped with the character if requested, or null when no
        /// path is set or the pool returned nothing.
        /// </summary>
        protected ParticleFX StartDeath()
        {
            ParticleFX deathFX = null;
            if (!string.IsNullOrEmpty(DeathFXPath))
            {
                deathFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(DeathFXPath, Position, false, false, true);
            }

            if (deathFX != null && DeathFXInheritFlip)
                deathFX.HorizontalFlipped = HorizontalFlipped;

            return deathFX;
        }

        protected void EndDeath()
        {
        }

        /// <summary>
        /// With anchor points, the anchor is taken in screen space and shifted down by
        /// `Position.Z`; otherwise the top of the current frame rectangle is used. Screen height
        /// above `Position.Y` is turned back into Z. For example, at Position (100, 50, 0) an
        /// anchor at (120, 20) gives (120, 50, 30).
        /// </summary>
        public virtual Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0)
        {
            AnimatedObject2d animator = GetAttackAnimator(attack);
            Vector2 pos = animator.GetAnchorPointCount() > 0 ? animator.GetAnchorPoint(anchorIndex, true) + new Vector2(0, Position.Z) : Position2D - (animator.GetCurrentFrameRect(true).Height * Vector2.UnitY);
            return new Vector3(pos.X, Position.Y, Position.Z - (pos.Y - Position.Y));
        }

        public virtual Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
        {
            // The base direction (1, 0, 1) points forward and upward, mirrored by the facing.
            return ParisMath.InvertFacing(new Vector3(1f, 0f, 1f), IsFacingRight);
        }

        protected virtual Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
        {
            return Projectile.Spawn(this, attack, GetProjectileSpawnPosition(attack), GetProjectileSpawnDirection(attack), DefaultProjectileObjectsToIgnore, animNumber);
        }

        protected virtual void OnProjectileSpawnedFromNetwork(Projectile projectile)
        {
        }

        public void Face(GameObject2d obj)
        {
            // A projectile is replaced by its owner, unless it was deflected, has no owner, or is
            // owned by a `Trigger3D`.
            if (obj is Projectile proj && proj.Owner != null && !proj.WasDeflected && proj.Owner is not Trigger3D)
                obj = proj.Owner;

            if (obj != null)
                HorizontalFlipped = ParisMath.GetFlipToTarget(Position, obj.Position);
        }

        public void Face(Vector2 pos)
        {
            HorizontalFlipped = ParisMath.GetFlipToTarget(Position2D, pos);
        }

        public void Face(Vector3 pos)
        {
            HorizontalFlipped = ParisMath.GetFlipToTarget(Position, pos);
        }

        /// <summary>
        /// Reflects velocity off the camera bounds only when the character moves into the side it
        /// collided with, meaning the max speed sign is opposite to the collision sign. X is
        /// checked first, so the Y branch runs only without an X hit. On X, the flip is scaled by
        /// the survival block's bounce factor, if one is active.
        /// </summary>
        private void BounceOffCameraBounds()
        {
            if (BodyComponent.CameraCollision.X != 0 && BodyComponent.Displacement.MaxSpeed.X != 0 && Math.Sign(BodyComponent.Displacement.MaxSpeed.X) == -Math.Sign(BodyComponent.CameraCollision.X))
            {
                float powerFactor = 1f;
                if (Scene2d.Active.CurrentCamera != null)
                {
                    if (Scene2d.Active.CurrentCamera is Camera.BeatEmUpCamera bCam)
                    {
                        if (bCam.CameraBlock is Triggers.SurvivalCameraBlockTrigger surv)
                            powerFactor = surv.CameraBounceFactor;
                    }
                }
                BodyComponent.Displacement.Speed = ParisMath.WithX(BodyComponent.Displacement.Speed, -BodyComponent.Displacement.Speed.X * powerFactor);
                BodyComponent.Displacement.MaxSpeed = ParisMath.WithX(BodyComponent.Displacement.MaxSpeed, -BodyComponent.Displacement.MaxSpeed.X * powerFactor);
                // A spark and sound are produced only when the reflected X speed exceeds 100
                // units; slower bounces stay silent.
                if (Math.Abs(BodyComponent.Displacement.Speed.X) > 100f)
                {
                    var camRect = Scene.CurrentCamera.GetCollisionBounds();
                    bool left = Position.X < Scene.CurrentCamera.CenterPos.X;
                    // The spark sits on the camera's left or right edge, depending on which half
                    // of the camera the character is in.
                    FX spark = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitVFXPath, new Vector3(camRect.X + (left ? 0 : camRect.Width), Position.Y - 0.1f, Position.Z + HitSparkWallOffsetZ));
                    spark.PlayAnimation("Hitsparkwall", false);
                    spark.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;
                    AudioManager.Singleton.PlaySound(BounceSound);
                }
            }
            else if (BodyComponent.CameraCollision.Y != 0 && BodyComponent.Displacement.MaxSpeed.Y != 0 && Math.Sign(BodyComponent.Displacement.MaxSpeed.Y) == -Math.Sign(BodyComponent.CameraCollision.Y))
            {
                // Y reflections use no power factor and produce no spark.
                BodyComponent.Displacement.Speed = ParisMath.WithY(BodyComponent.Displacement.Speed, -BodyComponent.Displacement.Speed.Y);
                BodyComponent.Displacement.MaxSpeed = ParisMath.WithY(BodyComponent.Displacement.MaxSpeed, -BodyComponent.Displacement.MaxSpeed.Y);
            }
        }

        /// <summary>
        /// Arming happens outside this method. After arming, the first call only clears the wait
        /// flag. The next call checks for a playfield wall hit and then always disarms, so the
        /// check runs once per hit.
        /// </summary>
        private void CheckKnockdownPushbackMirror()
        {
            if (!_checkKnockdownPushbackMirror)
                return;

            if (_waitFrameForKnockdownPushbackMirror)
            {
                //Only check 1 frame after Hit
                _waitFrameForKnockdownPushbackMirror = false;
                return;
            }

            if (BodyComponent.PlayfieldCollision.X != 0)
            {
                //Cornerpunch, some characters will both deliver the knockback and play the collision exchange, producing a very high impulse that's so high that it bounces between the camBounds
                if (_pendingHitReceivedResult.Instigator is Character chr && chr.IsOnGround && chr.CurrentAttack != null && !chr.CurrentAttack.PushbackImpulse.IsEmpty)
                {
                    // The pushback is pointed opposite to the instigator's facing and applied
                    // immediately on the instigator.
                    chr.InitializePushback(chr.CurrentAttack.PushbackImpulse, Vector3.UnitX * -chr.HorizontalValue);
                    chr.ApplyPushback(null);
                }
            }

            //Only check 1 frame after Hit
            _checkKnockdownPushbackMirror = false;
        }

        /// <summary>
        /// A wall splat needs a KO'd character that can splat, touches a playfield wall on X, and
        /// moves faster than 100 units horizontally.
        /// </summary>
        private void CheckWallSplat()
        {
            if (IsKO && CanWallSplat && BodyComponent.PlayfieldCollision.X != 0 && Math.Abs(BodyComponent.Displacement.Speed.X) > 100f)
            {
                Vector3 hitVFXPos = new Vector3(Position.X, Position.Y - 0.1f, Position.Z + HitSparkWallOffsetZ);
                FX spark = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitVFXPath, hitVFXPos);
                spark.PlayAnimation("Hitsparkwall", false);
                spark.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;
                AudioManager.Singleton.PlaySound(BounceSound);

                WallSplat();
            }
        }

        /// <summary>
        /// An arithmetic shift by 8 maps coordinates to 256-unit cells, rounding toward negative
        /// infinity. For example, X = 300 gives 1 and Y = -10 gives -1.
        /// </summary>
        private static Point ToQuadrant(Vector3 vect)
        {
            return new Point((int)vect.X >> 8, (int)vect.Y >> 8);
        }

        /// <summary>
        /// Skips inactive, bodiless-enabled, dead, excluded and non-authoritative targets. The
        /// quick reject compares the target's cell with the instigator's cell, not with the origin,
        /// and rejects anything more than one cell apart. Then the first vulnerability box that is
        /// not a shield and intersects the sphere takes the hit, so a target is hit at most once
        /// per call.
        /// </summary>
        private static bool DoExplodeOnCharacter(Character target, GameObject2d instigator, AttackStats attack, Vector3 origin, float radius, List<Character> exclusionList, DamageInfo dmgInfo = null)
        {
            if (target.Active && target.BodyComponent.Enabled && !target.IsDead && target.HasReactionAuthority)
            {
                if (exclusionList == null || !exclusionList.Contains(target))
                {
                    //Quick reject
                    var quad1 = ToQuadrant(target.Position);
                    var quad2 = ToQuadrant(instigator.Position);
                    var diff = quad1 - quad2;
                    if (Math.Abs(diff.X) > 1 || Math.Abs(diff.Y) > 1)
                        return false;

                    for (int j = 0, k = target.GetVulnerabilityBoxCount(); j < k; j++)
                    {
                        Rectangle targetHit = target.GetVulnerabilityBox(j);
                        CollisionFlag vulnlType = target.GetVulnerabilityBoxType(j);
                        string vunlName = target.GetVulnerabilityBoxName(j);

                        if (target.Active && vulnlType != CollisionFlag.NONE && !targetHit.IsEmpty &&
                            vunlName != VULNERABILITY_BOX_NAME_SHIELD && vunlName != VULNERABILITY_BOX_NAME_BODYSHIELD &&
                            ParisMath.IntersectSphereHitbox(origin, radius, target.Position, targetHit, target.VulnerabilityBoxDepth))
                        {
                            // Damage info is generated lazily into the local parameter, so when
                            // the caller passed none, each hit target gets its own generated info.
                            if (dmgInfo == null)
                                dmgInfo = attack.GenerateDamageInfo(instigator);
                            target.ApplyAttackDirect(origin, dmgInfo, j);

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null for a null instigator, otherwise the list of hit characters, which may be
        /// empty. Players come from the scene. Enemies come only from the current beat-em-up camera
        /// block's wave content, walked from last to first, so without such a block no enemy is
        /// hit.
        /// </summary>
        public static List<Character> ExplodeOnCharacters(GameObject2d instigator, AttackStats attack, Vector3 origin, float radius, AttackTargetType targetType, List<Character> exclusionList = null, DamageInfo dmgInfo = null)
        {
            if (instigator == null)
                return null;

            List<Character> characters = new List<Character>();
            if (targetType == AttackTargetType.PlayersAndEnemies || targetType == AttackTargetType.Players)
            {
                foreach (var player in instigator.Scene.Players.Values)
                {
                    Player p = (Player)player;
                    if (DoExplodeOnCharacter(p, instigator, attack, origin, radius, exclusionList, dmgInfo))
                    {
                        characters.Add(p);
                    }
                }
            }

            if (targetType == AttackTargetType.PlayersAndEnemies || targetType == AttackTargetType.Enemies)
            {
                if (instigator.Scene.CurrentCamera is Camera.BeatEmUpCamera cam && cam.CameraBlock != null)
                {
                    for (int i = cam.CameraBlock.WaveContent.Count - 1; i >= 0; i--)
                    {
                        var go = cam.CameraBlock.WaveContent[i];
                        if (go is Enemy enemy && DoExplodeOnCharacter(enemy, instigator, attack, origin, radius, exclusionList, dmgInfo))
                        {
                            characters.Add(enemy);
                        }
                    }
                }
            }

            return characters;
        }

        protected void DropPickup()
        {
            // Re-activates and resets the pickup. It moves only when snapping is enabled;
            // otherwise it keeps its own position.
            var p = PickupToDrop;
            if (p != null)
            {
                p.StartActive = true;
                p.Reset();

                if (SnapRewardToLocation)
                    p.Position = Position + SnapRewardOffset;
            }
        }

        /// <summary>
        /// Expands the base zone with the equipment and vehicle frames when they are visible, so
        /// sprites extending past the body still count as visible.
        /// </summary>
        public override Rectangle GetVisibilityZone()
        {
            Rectangle visZone = base.GetVisibilityZone();
            if (_equipmentAnimator != null && _equipmentAnimator.Visible)
                visZone = Rectangle.Union(visZone, _equipmentAnimator.GetCurrentFrameRect(true));
            if (_vehicleAnimator != null && _vehicleAnimator.Visible)
                visZone = Rectangle.Union(visZone, _vehicleAnimator.GetCurrentFrameRect(true));
            return visZone;
        }

        public virtual string GetIdleAnim()
        {
            return IdleAnim.ID;
        }

        /// <summary>
        /// Without a vehicle, the normal run animation is used. With a vehicle, the vehicle run
        /// animation is used if valid, and idle otherwise.
        /// </summary>
        protected virtual string GetRunAnim()
        {
            if (_vehicleType == VehicleType.None)
                return RunAnim.ID;

            if (VehicleRunAnim.IsValid)
                return VehicleRunAnim.ID;

            return IdleAnim.ID;
        }
    }
}
