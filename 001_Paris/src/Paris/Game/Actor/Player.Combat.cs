/*
 * Covers the player's combat side: jump impulses, attack and vulnerability boxes, damage
 * reactions, healing, grabs, throws and rendering of the separate VFX layer. When a mutation is
 * applied, most box, animation and projectile queries are handed to `_mutation` first and fall
 * back to the `Character` base otherwise. Incoming damage flows from `Hurt`, which filters out
 * every invincibility case before `base.Hurt`, to `ProcessAttackResult`, which turns the result
 * type into a player state-machine transition. `PlayAnimation` always pairs the body animation
 * with a matching "Fx" animation on `_vfxLayerAnimator`, and `Render` draws that layer after the
 * body and any mutation.
 */
using Range = CalteRia.Types.Range;
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Gameplay;
using CalteRia.Graphics.Animations;
using CalteRia.GameObject;
using static CalteRia.GameObject2d;
using CalteRia.Messaging;
using CalteRia.Physic;
using static CalteRia.Platforms;
using CalteRia.Scene;
using CalteRia.System.Achievements;
using CalteRia.System.Networking;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Controller;
using Paris.Game.Damage;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System.Network.Packets;
using Paris.Game.System.Network;
using Paris.Game.System;
using Paris.System.Input;
using Paris.System.Utilities;
using CalteRia.Save;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, IHealthBlink
    {
        #region Methods
        #region Movement & Gravity
        #region Movement & Gravity Common States
        /// <summary>
        /// Scales the vertical impulse by how far the double-tap timer got, e.g. Min 10, Spread 4,
        /// timer 0.1 of a 0.2 window gives 10 + 4 * 0.5 = 12; the timer is then cleared so a later
        /// jump does not reuse it.
        /// </summary>
        private void DoSuperJump()
        {
            float jumpImpulseToUse = GameSettings.Singleton.SuperJumpImpulseDoubleTap.Min + (GameSettings.Singleton.SuperJumpImpulseDoubleTap.Spread * _superJumpDoubleTapTimer / GameSettings.Singleton.SuperJumpDoubleTapTime);

            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(jumpImpulseToUse);

            _superJumpDoubleTapTimer = 0f;
            _isSuperJump = true;

            // Two pooled effects are spawned just below the player and flipped to match facing:
            // speedlines slightly higher than the jump burst.
            FX vspawn = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(this.Position.X, this.Position.Y - 0.2f, this.Position.Z), false, false, true);
            vspawn.PlayAnimation("SpeedlinesSuperJump", false);
            vspawn.HorizontalFlipped = this.HorizontalFlipped;

            FX fspawn = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperJumpFX, new Vector3(this.Position.X, this.Position.Y - 0.3f, this.Position.Z), false, false, true);
            fspawn.PlayAnimation(CharacterInfo.SuperJumpFXAnimation, false);
            fspawn.HorizontalFlipped = this.HorizontalFlipped;

            // The tinted flash is skipped while InfiniteNinjaPower is active, so that effect's own
            // flash is not replaced.
            if (!HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower))
                StartTintedFlashEffect(CharacterInfo.SuperJumpFlash);
        }

        /// <summary>
        /// Unlike the super jump, the double jump always uses the fixed `JumpImpulse`, with no
        /// timer scaling, and replays the "JumpUp" animation.
        /// </summary>
        private void DoDoubleJump()
        {
            PlayAnimation("JumpUp", false);

            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(GameSettings.Singleton.JumpImpulse);
            _isDoubleJump = true;

            FX fspawn = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperJumpFX, new Vector3(this.Position.X, this.Position.Y - 0.3f, this.Position.Z), false, false, true);
            fspawn.PlayAnimation(CharacterInfo.SuperJumpFXAnimation, false);
            fspawn.HorizontalFlipped = this.HorizontalFlipped;

            if (!HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower))
                StartTintedFlashEffect(CharacterInfo.SuperJumpFlash);
        }

        /// <summary>
        /// Does nothing unless the special attack has a positive move speed.
        /// </summary>
        protected void UpdateSpecialAttackMovement()
        {
            if (SpecialAttackMoveSpeed > 0.0f)
            {
                // By default the move is forward only: X max speed is the move speed times
                // `HorizontalValue` (facing sign), Y is zero.
                Vector2 standardMovementVector = Vector2.UnitX;

                // With OnlyOnInput set, the base vector is zero, so the player stays put unless a
                // direction is held below.
                if (SpecialAttackMoveSpeedOnlyOnInput)
                    standardMovementVector = Vector2.Zero;

                BodyComponent.Displacement.MaxSpeed = new Vector3(
                standardMovementVector * SpecialAttackMoveSpeed * HorizontalValue, GravityMaxSpeed
                );

                // Acceleration uses the special-attack value on both ground axes, while Z keeps
                // gravity.
                BodyComponent.Displacement.Acceleration = new Vector3(
                    SpecialAttackMoveAcceleration, SpecialAttackMoveAcceleration, GravityAcceleration
                    );

                Vector2 direction = GetDirection();

                // Held input replaces the facing-based max speed with the input direction scaled
                // by the move speed, e.g. speed 3 and direction (0, 1) give (0, 3) with gravity's
                // Z cap.
                if(direction.Length() > 0)
                {
                    Vector2 forceSpeed = SpecialAttackMoveSpeed * direction;
                    BodyComponent.Displacement.MaxSpeed = forceSpeed.ToVector3().WithZ(GravityMaxSpeed);
                }
            }
        }
        #endregion

        #region Attack & Hurt Properties
        /// <summary>
        /// When the mutation is active and in a state it recognizes, the mutation's boxes are used
        /// instead of the body animator's.
        /// </summary>
        public override int GetAttackBoxCount()
        {
            if (IsMutationApplied && IsMutationRecognizedState)
                return _mutation.GetAttackBoxCount();

            return base.GetAttackBoxCount();
        }

        public override Rectangle GetAttackBox(int index, bool global = true)
        {
            if (IsMutationApplied && IsMutationRecognizedState)
                return _mutation.GetAttackBox(index, global);

            Rectangle rect = base.GetAttackBox(index, global);

            // In the how-to-play always-hit mode, the box grows by 480 on each side, adding 960 to
            // width and height. Mutation boxes return before this and are never inflated.
            if (HowToPlayAlwaysHit)
            {
                rect.Inflate(480, 480);
            }

            return rect;
        }

        public override string GetAttackBoxName(int index)
        {
            if (IsMutationApplied && IsMutationRecognizedState)
                return _mutation.Animator.GetAttackBoxName(index);

            return base.GetAttackBoxName(index);
        }

        /// <summary>
        /// No mutation check here: depth always comes from the base, widened by 480 at each end in
        /// always-hit mode.
        /// </summary>
        public override Range Get3DAttackBoxDepth(int index)
        {
            Range range = base.Get3DAttackBoxDepth(index);

            if (HowToPlayAlwaysHit)
            {
                range.Min -= 480f;
                range.Max += 480f;
            }

            return range;
        }

        public override CollisionFlag GetAttackBoxDefaultType()
        {
            // While the player has been thrown by an opponent, its body hits players instead of
            // enemies; breakables are hit in both cases.
            if(IsThrownByOpponent)
                return CollisionFlag.BREAKABLE | CollisionFlag.PLAYER;

            return CollisionFlag.BREAKABLE | CollisionFlag.ENEMY;
        }

        public override int GetVulnerabilityBoxCount()
        {
            if (IsMutationApplied && IsMutationRecognizedState)
                return _mutation.GetVulnerabilityBoxCount();

            return base.GetVulnerabilityBoxCount();
        }

        public override Rectangle GetVulnerabilityBox(int index, bool global = true)
        {
            if (IsMutationApplied && IsMutationRecognizedState)
                return _mutation.GetVulnerabilityBox(index, global);

            return base.GetVulnerabilityBox(index, global);
        }

        public override CollisionFlag GetVulnerabilityBoxDefaultType()
        {
            return CollisionFlag.PLAYER;
        }
        #endregion

        #region Attacks
        protected override AnimatedObject2d GetAttackAnimator(AttackStats attack)
        {
            if (IsMutationApplied && IsMutationRecognizedState)
                return _mutation.Animator;

            return base.GetAttackAnimator(attack);
        }

        /// <summary>
        /// This uses `IsMutationAttackState` rather than `IsMutationRecognizedState`. In that state
        /// only the mutation animator's animation name is set, and the base attack animation is
        /// skipped.
        /// </summary>
        protected override void PlayAttackAnimation(AttackStats attack, string animationName)
        {
            if (IsMutationApplied && IsMutationAttackState)
            {
                _mutation.Animator.CurrentAnimationName = animationName;
                return;
            }

            base.PlayAttackAnimation(attack, animationName);
        }
        #endregion
        
        #region Animation & VFX
        /// <summary>
        /// Every body animation change also tries the matching VFX-layer animation with the same
        /// frame and speed options.
        /// </summary>
        public override void PlayAnimation(string animation, bool keepFrame = false, float speed = 1f)
        {
            base.PlayAnimation(animation, keepFrame, speed);
            PlayVFXAnimationFor(animation, keepFrame, speed);
        }

        /// <summary>
        /// Looks up the prefix plus "Fx", e.g. "JumpUp" becomes "JumpUpFx". If it is missing, the
        /// layer is hidden rather than left on an old effect.
        /// </summary>
        protected void PlayVFXAnimationFor(string animationPrefix, bool keepFrame = false, float speed = 1f)
        {
            int vfxAnimId = -1;

            if (_vfxLayerAnimator.TryGetAnimationByName(animationPrefix + "Fx", out vfxAnimId))
            {
                // Frame and delay are read before the animation ID changes, so a keepFrame call
                // can restore them afterwards.
                int frameId = _vfxLayerAnimator.CurrentFrameID;
                float delay = _vfxLayerAnimator.Delay;

                _vfxLayerAnimator.CurrentAnimationID = vfxAnimId;

                if (keepFrame)
                {
                    _vfxLayerAnimator.CurrentFrameID = frameId;
                    _vfxLayerAnimator.Delay = delay;
                }
                else
                {
                    // A fresh start replays from the beginning and copies the body animator's
                    // delay, keeping both layers in step.
                    _vfxLayerAnimator.Replay(false);
                    _vfxLayerAnimator.Delay = Animator.Delay;
                }

                _vfxLayerAnimator.PlaySpeed = speed;
                _vfxLayerAnimator.Visible = true;
            }
            else
            {
                _vfxLayerAnimator.Visible = false;
            }
        }
        #endregion

        #region Attack & Hurt Response
        /// <summary>
        /// Runs on the attacker's side after one of its attack boxes has resolved against a victim.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            DamageInfoEx dmgInfo = attackResult.DamageInfo as DamageInfoEx;

            // Compares the damage's attack ID with the "PlayerThrownOnOthers" attack, so this
            // applies only when a thrown player lands on another player.
            if(attackResult.Victim is Player && dmgInfo.GetAttackID() == ((PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerThrownOnOthers")).ID)
            {
                //Do a reverse throw.

                BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(-BodyComponent.Displacement.Speed.X);
                // Negating both speed and max speed on X sends the thrown player back the way it
                // came, as the comment above calls a reverse throw.
                BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(-BodyComponent.Displacement.MaxSpeed.X);
            }

            // A blocked hit in the air cancels horizontal motion so the attacker drops instead of
            // sliding through the blocker.
            if (attackResult.Result == (int)AttackResultTypeEx.Blocked && !IsOnGround)
            {
                BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(0);
                BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(0);
            }

            if (attackResult.DidDamage)
            {
                // Victims damaged during a super dive kick are gathered into
                // `_groundImpactVictims`.
                if (_fsm.IsInState((byte)PlayerStates.SuperDiveKick))
                    _groundImpactVictims.Add(attackResult.Victim);
            }

            // Once the current aerial attack has hit, vertical speed is zeroed, so the player
            // pauses rising or falling at the moment of contact.
            if (_currentAttackDamageInfo != null && _currentAttackDamageInfo.HasHit && IsInAerialAttack)
                BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(0);
        }

        /// <summary>
        /// Runs on the victim's side after the base class has applied the result. The processing
        /// type says whether it came from local play or the network.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            base.ProcessAttackResult(attackResult, processType);

            DamageInfoEx dmgInfo = attackResult.DamageInfo as DamageInfoEx;

            if (attackResult.DidDamage)
            {
                // Challenges listen for this (LevelUnharmed, HurtFrom) and read the result and the
                // HP lost from it.
                SendMessageAll((int)global::Paris.GameMessageType.PlayerHurt,
                    new AttackResultExtraInfo(attackResult, dmgInfo != null ? (int)dmgInfo.GetDamage(this) : 0, IsDead, Position, HorizontalFlipped));
            }

            // Maps each result type to a reaction state. Unaffected, PokeTriggered and Custom
            // deliberately cause no transition.
            switch (attackResult.Result)
            {
                case (int)CalteRia.Damage.AttackResultType.Hit:
                case (int)AttackResultTypeEx.PokeHurt:
                    {
                        // A grounded player, or one held in a grab, staggers in place; an airborne
                        // one falls as a knockdown.
                        if (OnGround || IsInStateGrabReaction)
                        {
                            _fsm.ChangeState((byte)PlayerStates.Hurt);
                        } 
                        else 
                        { 
                            _fsm.ChangeState((byte)PlayerStates.KnockdownFall); 
                        }
                    }
                    break;
                case (int)AttackResultTypeEx.Armored:
                    {
                        // Armor plays the start and stop of a normal hit in one go, plus a hurt
                        // flash, without changing state, so the current action continues.
                        StartNormalHit(true);
                        StartTintedFlashEffect(TintedFlashAnimation.HURT);
                        StopNormalHit(true);
                    }
                    break;
                case (int)AttackResultTypeEx.Blocked:
                    {
                        StartNormalHit(true);
                        StopNormalHit(true);
                    }
                    break;
                case (int)AttackResultTypeEx.Juggle:
                    {
                        _fsm.ChangeState((byte)PlayerStates.KnockdownFall);
                    }
                    break;
                case (int)AttackResultTypeEx.Knockdown:
                    {
                        _fsm.ChangeState((byte)PlayerStates.KnockdownFall);
                    }
                    break;
                case (int)AttackResultTypeEx.Dizzy:
                    {
                        // A mutated player is not made dizzy and just takes a normal hurt
                        // reaction.
                        if (IsMutationApplied)
                        {
                            _fsm.ChangeState((byte)PlayerStates.Hurt);
                        }
                        else
                        {
                            // The duration comes from the damage info when it exists, otherwise
                            // from the game's default dizzy duration.
                            _dizzyDuration = dmgInfo?.DizzyDuration ?? GameSettings.Singleton.DefaultDizzyDuration;

                            _fsm.ChangeState((byte)PlayerStates.Dizzy);
                        }
                    }
                    break;
                case (int)AttackResultTypeEx.Burnt:
                    {
                        _fsm.ChangeState((byte)PlayerStates.BurntReaction);
                    }
                    break;
                case (int)AttackResultTypeEx.Frozen:
                    {
                        // An already frozen player is not refrozen by a local hit, which would
                        // restart the freeze. Results arriving from the network are still applied,
                        // so remote state can resync.
                        if (_fsm.IsInState((byte)PlayerStates.FrozenReaction) && processType != AttackResultProcessType.NetworkActor && processType != AttackResultProcessType.NetworkMessage)
                            break;

                        StartFrozenReaction(attackResult.Instigator, dmgInfo.Attack, GameSettings.Singleton.FrozenDamageDelay, GameSettings.Singleton.FrozenDamageRepetitions, false);
                    }
                    break;
                case (int)AttackResultTypeEx.ParadoxCrystalFrozen:
                    {
                        if (_fsm.IsInState((byte)PlayerStates.FrozenReaction) && processType != AttackResultProcessType.NetworkActor && processType != AttackResultProcessType.NetworkMessage)
                            break;

                        // Same as Frozen, but the last argument marks the freeze as caused by a
                        // paradox crystal.
                        StartFrozenReaction(attackResult.Instigator, dmgInfo.Attack, GameSettings.Singleton.FrozenDamageDelay, GameSettings.Singleton.FrozenDamageRepetitions, true);
                    }
                    break;
                case (int)AttackResultTypeEx.Electrocuted:
                    {
                        _fsm.ChangeState((byte)PlayerStates.ElectrocutedReaction);
                    }
                    break;
                case (int)AttackResultTypeEx.Squished:
                    {
                        _fsm.ChangeState((byte)PlayerStates.Squished);
                    }
                    break;

                case (int)CalteRia.Damage.AttackResultType.Unaffected:
                case (int)AttackResultTypeEx.PokeTriggered:
                case (int)AttackResultTypeEx.Custom:
                    break;

                default:

                    // Unknown result types throw only when enemy-combat debugging is on; otherwise
                    // they are ignored.
                    if (GameInfo.DebugEnemyCombat)
                    {
                        Fail.Throw("Not implemented.");
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns whether damage was actually applied; every early false means the hit is ignored
        /// entirely.
        /// </summary>
        public override bool Hurt(DamageInfo damageInfo)
        {
            // When the "NeverDie" user default is set, no damage is ever taken.
            var muh = Foundation.NSUserDefaults.StandardUserDefaults;
            if (muh.BoolForKey("NeverDie"))
            {
                return false;
            }

            // Only the instance with authority over this player applies damage; other peers learn
            // the outcome through replication.
            if (!HasAuthority)
                return false;

            DamageInfoEx dmg = damageInfo as DamageInfoEx;

            // An active mutation gets the first say and can veto the hit by returning false from
            // `BeforeHurt`.
            if (dmg != null && IsMutationApplied)
            {
                if (!_mutation.BeforeHurt(dmg))
                    return false;
            }

            // Invincibility cheat, how-to-play invincibility, post-boss invincibility and any
            // stage scene switch all block damage.
            if ((CheatManager.Singleton.IsActive((int)Syriren.Cheats.Invincibility) || HowToPlayInvincibility || _postBossInvincibility) || (ContextManager.Singleton.CurrentContext is Stage && ((Stage)ContextManager.Singleton.CurrentContext).IsSwitchingScene))
                return false;

            //Whirlwinds also need to grant the player invincibility
            if (HasStatusEffect(StatusEffectTypes.Whirlwind) ||
                _fsm.IsInState((byte)PlayerStates.ReviveReaction) ||
                _fsm.IsInState((byte)PlayerStates.Revive) ||
                _fsm.IsInState((byte)PlayerStates.ReviveRecovery))
            {
                return false;
            }

            // The base class does the actual HP reduction; the follow-up below runs only when it
            // reports success.
            bool ret = base.Hurt(damageInfo);

            if (ret)
            {
                // break the combo
                ComboPoints = 0;
                // The cleared combo count is sent to other peers right away, so their HUDs drop
                // the combo too.
                NetworkManagerBase.Singleton.PacketMan.Write((byte)global::Paris.GamePacketType.UpdatePlayerInfo,
                    new PacketUpdatePlayerInfo.UpdatePlayerInfo(GamePInfo, PlayerInfoToUpdate.ComboPoints),
                    false);

                // Ninja power is lost on any hit except on Easy difficulty or when the custom
                // setting to keep it is on.
                if (GameInfo.Singleton.DifficultySetting != Difficulty.Easy)
                {
                    if (!CustomGameConfig.Singleton.IsActive(CustomGameSetting.KeepNinjaPowerWhenHit))
                    {
                        NP = 0;
                    }
                }

                HowToPlayHasBeenHurt = true;

                // Damage taken is added only when extended damage info is present.
                if (dmg != null)
                    TotalDamageTaken += (int)dmg.GetDamage(this);

                if (PInfo.Controller != null)
                {
                    PInfo.Controller.SetRumble(RumbleLevel.Big, 0.3f);
                }

                if (_fsm.IsInState((byte)PlayerStates.FrozenReaction))
                {
                    // Taking damage while frozen unlocks the matching achievement for the current
                    // save.
                    AchievementManager.Singleton.UnlockAchievement((int)AchievementID.WeHaveItFrozen, CurrentSave);
                }

                // A hit ends UltraRad; the stop goes through a network message so every peer
                // removes the effect.
                if (HasStatusEffect(StatusEffectTypes.UltraRad) && HasAuthority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.PlayerStopStatusEffect, new IntNetworkMessageExtraInfo((int)StatusEffectTypes.UltraRad), true, true);
                }
            }

            return ret;
        }

        /// <summary>
        /// The amount healed is capped at the missing HP. E.g. MaxHP 100, HP 70: a request of 50
        /// heals 30, and a request of 0 with maxHealIfNegativeRequested heals the full 30. Returns
        /// true only when some HP was added.
        /// </summary>
        public bool Heal(int amountRequested, bool maxHealIfNegativeRequested)
        {
            //this simplifies a lot of healing logic
            //go ahead and heal if requested
            //but otherwise, determine how much we can actually heal

            GamePlayerInfo pInfo = GamePInfo;

            int remainingHp = pInfo.MaxHP - pInfo.HP;
            int amountHealed = (maxHealIfNegativeRequested && amountRequested <= 0) ? remainingHp :
                Math.Min(remainingHp, amountRequested);

            pInfo.HP += amountHealed;
            return amountHealed > 0;

        }

        /// <summary>
        /// The plain override never uses the full-heal-on-negative behavior.
        /// </summary>
        public override bool Heal(int amount)
        {
            return Heal(amount, false);
        }

        public void SurvivalFullHeal()
        {
            // Only a player health stat supports the full heal that leaves the mutation alone; any
            // other stat type means nothing happens.
            PlayerHealthStat healthStat = _damageTaker.HealthStat as PlayerHealthStat;
            if (healthStat != null)
            {
                healthStat.FullHealNoMutation();
            }
        }
        #endregion

        #region Magic
        /// <summary>
        /// A mutation may supply its own spawn point; a null answer falls back to the base. The
        /// mutation is always asked with anchor 0, whatever anchor was requested.
        /// </summary>
        public override Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0)
        {
            if (IsMutationApplied)
            {
                var mutatedPos = _mutation.GetProjectileSpawnPosition(attack, 0);

                if (mutatedPos != null)
                    return mutatedPos.Value;
            }

            return base.GetProjectileSpawnPosition(attack, anchorIndex);
        }

        public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
        {
            if (IsMutationApplied)
            {
                var mutatedDir = _mutation.GetProjectileSpawnDirection(attack);

                if (mutatedDir != null)
                    return mutatedDir.Value;
            }

            return base.GetProjectileSpawnDirection(attack);
        }

        /// <summary>
        /// Returning null means the mutation handled the shot itself and no base projectile is
        /// created.
        /// </summary>
        protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
        {
            if (IsMutationApplied)
            {
                if (_mutation.ShootProjectileAttack(attack))
                    return null;
            }

            return base.ShootProjectileAttack(attack, animNumber);
        }
        #endregion

        #region Grabbing States
        /// <summary>
        /// Only acts while in the Grab state; in any other state the call is ignored, including
        /// `base.StopGrab`.
        /// </summary>
        public override void StopGrab(StopGrabReason reason)
        {

	        if (_fsm.IsInState((byte)PlayerStates.Grab))
	        {
                // Being interrupted by the victim, or losing a simultaneous-grab tie-break, goes
                // through the GrabAbort state. The target is kept in `_grabAbortTarget`, and
                // whether it can be replicated is stored alongside it.
                if (reason == StopGrabReason.VictimInterrupted ||
                        reason == StopGrabReason.SimultaneousGrabArbitration)
                {
                    if (_grabTarget != null)
                    {
                        _grabAbortTarget = _grabTarget;
                        _replicateGrabAbortTarget = CanReplicate;
                        _fsm.ChangeState((byte)PlayerStates.GrabAbort);
                    }
                }

                base.StopGrab(reason);
	        }
        }

        /// <summary>
        /// How-to-play invincibility ignores grabs completely, so no grab state, message or state
        /// change happens.
        /// </summary>
        public override void StartGrabReaction(Character attacker)
        {
            if (HowToPlayInvincibility)
            {
                return;
            }

            base.StartGrabReaction(attacker);

            // Everyone is notified before the state changes to GrabReaction.
            SendMessageAll((int)GameMessageType.PlayerGrabbed, null);

            _fsm.ChangeState((byte)PlayerStates.GrabReaction);
        }

        public override void StopGrabReaction(StopGrabReason reason)
        {
            if (_fsm.IsInState((byte)PlayerStates.GrabReaction))
            {
                base.StopGrabReaction(reason);

                // Only the peer with reaction authority chooses the next state. Returning to Idle
                // happens only when the attacker was interrupted or disappeared; other reasons
                // leave the state to other code.
                if (HasReactionAuthority)
                {
                    if (reason == StopGrabReason.AttackerInterrupted ||
                        reason == StopGrabReason.AttackerDisappeared)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                    }
                }
            }

            // Grab recovery starts on every call, even when the player was not in GrabReaction.
            StartGrabRecovery();
        }

        /// <summary>
        /// Sets the recovery timer to `GrabRecovery` and raises the flag; `StopGrabRecovery` clears
        /// both.
        /// </summary>
        public void StartGrabRecovery()
        {
            _grabRecoveryTimer = GrabRecovery;
            _isInGrabRecovery = true;
        }

        public void StopGrabRecovery()
        {
            _grabRecoveryTimer = 0f;
            _isInGrabRecovery = false;
        }
        #endregion

        /// <summary>
        /// Forward is the facing sign, flipped while turning around.
        /// </summary>
        private void DoBackflipOrRoundoff(Vector2 dir)
        {
            int forwardHorValue = IsTurningAround ? -HorizontalValue : HorizontalValue;

            // Input that is mostly horizontal and points forward gives a round-off; no input,
            // mostly vertical input or backward input gives a backflip. E.g. facing 1: (0.8, 0.3)
            // gives RoundOff, (0.2, 0.9) or (-1, 0) gives Backflip.
            if (dir.LengthSquared() > 0.0f && Math.Abs(dir.X) >= Math.Abs(dir.Y) && Math.Sign(dir.X) == forwardHorValue)
                _fsm.ChangeState((byte)PlayerStates.RoundOff);
            else
                _fsm.ChangeState((byte)PlayerStates.Backflip);
        }

        public void DetectCutsceneLock()
        {
            // Picks the first active cutscene controller that is playing and allowed to send a
            // cutscene lock; with none, `_currentCutscene` is cleared to null.
            foreach (GameObject2d o2d in Scene2d.Active.GetGameObjectsOfType<ICutsceneController>())
            {
                ICutsceneController css = (ICutsceneController)o2d;

                if (css.GameObject.Active && css.IsPlaying && css.CanSendCutsceneLock)
                {
                    _currentCutscene = css;
                    return;
                }
            }

            _currentCutscene = null;
        }

        /// <summary>
        /// The base sets up the throw physics first; this override only chooses the reaction state.
        /// </summary>
        public override void StartThrown(Character instigator, Vector3 startPosition, 
            float dir, Impulse horizontalImpulse, Impulse verticalImpulse, 
            Vector2 impulseFactors, Impulse depthImpulse, DamageInfoEx throwDamage)
        {
            base.StartThrown(instigator, startPosition, dir, horizontalImpulse, verticalImpulse, 
                impulseFactors, depthImpulse, throwDamage);

            SuperShredder shredder = instigator as SuperShredder;

            // A throw from a paradox SuperShredder freezes the player instead, with recurring
            // damage using the paradox repetition count. The freeze can be hurt from outside and
            // is cleared after one hit.
            if (shredder != null && shredder.IsParadox)
            {
                // Without authority, a paradox throw changes no state here.
                if (HasAuthority)
                {
                    _recurringDamageDelay = GameSettings.Singleton.FrozenDamageDelay;
                    _recurringDamageCount = GameSettings.Singleton.FrozenDamageParadoxShredderRepetitions;
                    _recurringDamageHitsBeforeCleared = 1;
                    _frozenCanBeHurtFromOutside = true;
                    _frozenParadoxCrystal = true;
                    _fsm.ChangeState((byte)PlayerStates.FrozenReaction);
                }
            }
            else
            {
                _fsm.ChangeState((byte)PlayerStates.Thrown);
            }
        }
        #endregion

        protected override void WallSplat()
        {
            Fail.Throw("Not implemented.");
        }

        /// <summary>
        /// Facing changes only when the input has a horizontal part; purely vertical input keeps
        /// the current facing.
        /// </summary>
        protected void CheckChangeDirection()
        {
            Vector2 direction = GetDirection();

            if (direction.Length() > 0 && direction.X != 0)
            {
                HorizontalFlipped = direction.X < 0;
            }
        }

        #region Rendering
        public override void Render()
        {
            // A display cheat value of 1 or more hides the player completely, body and shadow
            // included.
            if (CheatManager.Singleton.GetValue((int)CheatType.display) >= 1) // 1 = ON
                return;

            base.Render();

            // The survival game-over overlay is drawn at the player's own render priority.
            if (IsSurvivalGameOverActive)
            {
                RenderSurvivalGameOver(GetRenderPriority());
            }

            if (ShouldRenderMutation)
            {
                _mutation.Render();
            }

            // The VFX layer is skipped in editor mode and drawn only when the body animator or the
            // mutation is being rendered.
            if (!ContextManager.Singleton.EditorMode)
            {
                if (ShouldRenderAnimator || ShouldRenderMutation)
                {
                    // The layer copies facing, position with animation offset and texture ID from
                    // the body animator, so the effects line up with the current sprite.
                    _vfxLayerAnimator.HorizontalFlipped = HorizontalFlipped;
                    _vfxLayerAnimator.SetPosition(Position + AnimationOffset);
                    _vfxLayerAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;

                    // A non-negative override priority replaces the normal render priority for the
                    // layer.
                    float p2 = _vfxLayerAnimatorPriorityOverride >= 0f ? _vfxLayerAnimatorPriorityOverride : GetRenderPriority();

                    if (_vfxLayerAnimator.VisibleAndRendered && TintedFlashEffect != null && TintedFlashEffect.Active && TintedFlashEffect.Animation != null)
                    {
                        // While the infinite-ninja-power flash is active, the layer is drawn
                        // through the flash effect instead, and the method returns so it is not
                        // drawn a second time.
                        if (TintedFlashEffect.Animation == CharacterInfo?.InfiniteNinjaPowerFlash)
                        {
                            TintedFlashEffect.Render(_vfxLayerAnimator, p2);

                            return;
                        }
                    }

                    _vfxLayerAnimator.Render(p2);
                }
            }
        }

        /// <summary>
        /// Shadow visibility is passed on to the mutation only while the mutation is being
        /// rendered.
        /// </summary>
        public override void ToggleShadow(bool value)
        {
            base.ToggleShadow(value);

            if (ShouldRenderMutation)
            {
                _mutation.ToggleShadow(value);
            }
        }

        protected override void RenderShadowLayers(bool reticle)
        {
            if (CheatManager.Singleton.GetValue((int)CheatType.display) >= 1) // 1 = ON
                return;

            base.RenderShadowLayers(reticle);

            // The mutation's shadow is drawn on the normal pass only, not on the reticle pass.
            if (!reticle)
            {
                if (ShouldRenderMutation)
                {
                    _mutation.RenderShadow();
                }
            }
        }
        #endregion
        #endregion
    }
}
