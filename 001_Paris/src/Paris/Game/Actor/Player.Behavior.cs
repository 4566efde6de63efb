/*
 * Handles one player's reactions to game events and decides which context attacks can start. It
 * covers scoring and celebration when a level ends, the choice of KO state on death, and when back
 * kicks, homerun hits, sandwich attacks, tubular spins, rising kicks, heavy swings, specials and
 * the radical-mode taunt may begin. Most attack checks read buffered input, the FSM's current
 * state and the current attack phase, then call TryStartAttack to pay any ninja-power or HP cost
 * before changing FSM state, so a refused payment leaves the state untouched. Status effects are
 * kept in one list of timed or unlimited entries; timers tick in UpdateStatusEffects, and every
 * removal goes through RemoveStatusEffect so effect-specific visuals can be stopped. Cheer-up
 * either replicates a network message or switches the FSM directly, depending on the network roles
 * involved.
 */
using Range = CalteRia.Types.Range;
using Helpshift;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Paris.Game.Data;
using Paris.Game.System;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer
    {
        #region Messaging Handling

        /// <summary>
        /// Story mode pays LevelCompleteScorePerLifeReward per remaining life unless the GodNoScore
        /// cheat is on (a reward of 1000 with 3 lives adds 3000). Arcade pays a flat reward chosen
        /// by difficulty, and Survival pays nothing. The award winner then gets a bonus, and the
        /// celebration flags are set for the end-of-level sequence.
        /// </summary>
        private void OnLevelCompleted(LevelCompletedExtraInfo levelCompletedExtraInfo)
        {
            switch (GameInfo.Singleton.GameMode)
            {
                case GameMode.Story:
                    {
                        if (!CheatManager.Singleton.IsActive((int)CheatType.GodNoScore))
                        {
                            IncrementScore(GameSettings.Singleton.LevelCompleteScorePerLifeReward * LifeCount, false);
                        }
                        break;
                    }
                case GameMode.Arcade:
                    {
                        IncrementScore(GameSettings.Singleton.ArcadeLevelCompleteScoreReward.Get(GameInfo.Singleton.DifficultySetting), false);
                        break;
                    }
                case GameMode.Survival:
                    {
                        break;
                    }
            }
            if (levelCompletedExtraInfo != null)
            {
                // The special bonus is paid only when the award type is not Count, the winner ID
                // is not 255, and the ID matches this player.
                if (levelCompletedExtraInfo.AwardType != AwardType.Count)
                {
                    if (levelCompletedExtraInfo.AwardWinnerPlayerID != 255)
                    {
                        if (PInfo.PlayerID == levelCompletedExtraInfo.AwardWinnerPlayerID)
                        {
                            IncrementScore(GameSettings.Singleton.SpecialRewardScoreBonus, false);
                        }
                    }
                }
            }
            // Every player celebrates; only the voice-over choice below depends on the award.
            _shouldCelebrate = true;
            // When a winner ID other than 255 is given, only that player celebrates with
            // voice-over and the method returns early. Otherwise the voice-over goes to the local
            // host player.
            if (levelCompletedExtraInfo != null)
            {
                if (levelCompletedExtraInfo.AwardWinnerPlayerID != 255 && PInfo != null)
                {
                    _shouldCelebrateWithVO = PInfo.PlayerID == levelCompletedExtraInfo.AwardWinnerPlayerID;
                    return;
                }
            }
            _shouldCelebrateWithVO = PlayerManager.Singleton.LocalHostPlayer == PInfo;
        }

        /// <summary>
        /// Returns true as soon as any other player is either alive or dead but mutated, and is not
        /// in a KO state. The NoRevive custom setting makes revival impossible, so the answer is
        /// false however many teammates there are. A player alone in the scene also gets false.
        /// </summary>
        private bool HasOtherPlayerToReviveMe(bool checkNPRequirement)
        {
            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.NoRevive))
            {
                return false;
            }
            foreach (IPlayer player in Scene.Players.Values)
            {
                Player p = player as Player;
                if (p != this)
                {
                    if (!p.IsDead || p.IsMutationApplied)
                    {
                        if (!p.IsInStateKO)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion /// Messaging Handling

        #region Behavior & AI

        /// <summary>
        /// Picks the death outcome. A mutated player only drops the mutation, and only the
        /// authority sends that notification. Otherwise the player enters the revivable KO state if
        /// a teammate can revive them, except in Survival kids mode, which uses KO_BNO just like
        /// having no teammate.
        /// </summary>
        public override void Kill()
        {
            // Guards against a second Kill arriving before the FSM has left the KO transition,
            // which would otherwise run base.Kill twice.
            if (IsInStateKO)
            {
                /// Already in KO state but the FSM did not change state yet
                return;
            }
            base.Kill();
            if (IsMutationApplied)
            {
                if (HasAuthority)
                {
                    NotifyDeactivateMutation(true);
                }
                return;
            }
            if (HasOtherPlayerToReviveMe(true))
            {
                if (GameInfo.Singleton.GameMode != GameMode.Survival || !GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    _fsm.ChangeState((byte)PlayerStates.KO);
                }
                else
                {
                    _fsm.ChangeState((byte)PlayerStates.KO_BNO);
                }
            }
            else
            {
                _fsm.ChangeState((byte)PlayerStates.KO_BNO);
            }
        }

        /// <summary>
        /// HandleMovement is told whether the player is currently idle; a true result means there
        /// was movement to apply. ChangeState is only called when the target state differs from the
        /// current one. Passing canGoIdle false keeps the current state when there is no movement.
        /// </summary>
        protected void SelectMovementState(bool canGoIdle = true)
        {
            if (HandleMovement(_fsm.CurrentState == (byte)PlayerStates.Idle))
            {
                if (_fsm.CurrentState != (byte)PlayerStates.Walk)
                {
                    _fsm.ChangeState((byte)PlayerStates.Walk);
                }
            }
            else if (canGoIdle && _fsm.CurrentState != (byte)PlayerStates.Idle)
            {
                _fsm.ChangeState((byte)PlayerStates.Idle);
            }
        }

        /// <summary>
        /// Returns true only when the auto back attack setting is on, the player is on the ground
        /// and not mutated, no targetable live enemy is in the front zone, and at least one is in
        /// the back zone.
        /// </summary>
        protected bool ShouldDoBackKickAttack()
        {
            if (!SettingsSaveGame.StaticAutoBackAttack || !OnGround || IsMutationApplied)
            {
                return false;
            }
            List<GameObject2d> enemies = Scene.GetGameObjectsOfType<Enemy>();
            // The front zone starts one unit ahead on the facing side. Facing right at X=100 with
            // a length of 50 it spans 101 to 151; flipped, it starts at 49 and spans 49 to 99. In
            // depth it starts at Y plus the configured Min and extends by Spread.
            Rectangle frontArea = new Rectangle((int)(HorizontalFlipped ? Position.X - GameSettings.Singleton.BackKickFrontDetectionLength - 1 : Position.X + 1),
                                                (int)(Position.Y + GameSettings.Singleton.BackKickFrontDetectionDepth.Min),
                                                (int)GameSettings.Singleton.BackKickFrontDetectionLength,
                                                (int)GameSettings.Singleton.BackKickFrontDetectionDepth.Spread);
            bool foundInFront = false;
            foreach (GameObject2d obj in enemies)
            {
                Enemy en = obj as Enemy;
                if (en.CanBeTargeted && !en.IsDead && frontArea.Contains(en.Position2D))
                {
                    foundInFront = true;
                    break;
                }
            }
            bool foundInBack = false;
            // An enemy in front cancels the back kick, so the back zone is scanned only when the
            // front zone is clear.
            if (!foundInFront)
            {
                // Mirror of the front zone on the side behind the player, using the back length
                // and depth settings.
                Rectangle backArea = new Rectangle((int)(HorizontalFlipped ? Position.X + 1 : Position.X - GameSettings.Singleton.BackKickBackDetectionLength - 1),
                                                   (int)(Position.Y + GameSettings.Singleton.BackKickBackDetectionDepth.Min),
                                                   (int)GameSettings.Singleton.BackKickBackDetectionLength,
                                                   (int)GameSettings.Singleton.BackKickBackDetectionDepth.Spread);
                foreach (GameObject2d obj in enemies)
                {
                    Enemy en = obj as Enemy;
                    if (en.CanBeTargeted && !en.IsDead && backArea.Contains(en.Position2D))
                    {
                        foundInBack = true;
                        break;
                    }
                }
            }
            return foundInBack;
        }

        /// <summary>
        /// Looks for a bouncing, knocked-down enemy last hit by another player that will be inside
        /// the homerun reach when the anticipation ends. The wait is the time until
        /// ANIMATION_MESSAGE_ENDOFANTIC in the homerun animation; a negative value makes the method
        /// return null. Each candidate's position is predicted after that wait, and the first enemy
        /// whose shifted vulnerability box overlaps the reach is returned.
        /// </summary>
        private Enemy FindHomerunAttackVictim()
        {
            float timeToAttackEnd = Animator.GetTimeUntilMessage(Animator.GetAnimationByName(_homerunAttack.Anim), Player.ANIMATION_MESSAGE_ENDOFANTIC);
            if (timeToAttackEnd < 0f)
            {
                return null;
            }
            Rectangle attackReach = ParisMath.OffsetExt(GetAttackReach(_homerunAttack), this);
            List<GameObject2d> enemies = Scene.GetGameObjectsOfType<Enemy>();
            foreach (GameObject2d obj in enemies)
            {
                Enemy en = obj as Enemy;
                // Only enemies that are active, knocked down and set to bounce are candidates.
                if (en.Active && en.IsInStateKnockdown && en.ShouldKnockdownBounce)
                {
                    if (en.LastAttacker != this && en.LastAttacker is Player)
                    {
                        // The Z acceleration is negated before integrating. For example, with
                        // speed (10,0,20), acceleration (0,0,-40) and a 0.5 s wait, the predicted
                        // offset is (5,0,10) + 0.5*(0,0,40)*0.25 = (5,0,15).
                        Vector3 acceleration = en.BodyComponent.Displacement.Acceleration * new Vector3(1f, 1f, -1f);
                        Vector3 futurePosition = en.Position + (en.BodyComponent.Displacement.Speed * timeToAttackEnd) + (0.5f * acceleration * timeToAttackEnd * timeToAttackEnd);
                        for (int v = 0; v < en.GetVulnerabilityBoxCount(); v++)
                        {
                            // Only the predicted displacement, converted to 2D, is applied to each
                            // vulnerability box, so the box keeps its shape relative to the enemy.
                            Rectangle vBox = ParisMath.OffsetExt(en.GetVulnerabilityBox(v), ParisMath.To2D(futurePosition - en.Position));
                            if (vBox.Intersects(attackReach))
                            {
                                return en;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public void RequestSuckedInSurvivalPortal(SurvivalPortal portal)
        {
            // Nothing is sent when the player cannot be sucked in or the portal is null. The
            // request travels as a message addressed to this player.
            if (CanBeSuckedInSurvivalPortal && portal != null)
            {
                // The target is the portal spawn point flattened to Z = 0, raised by
                // 16.
                SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.PlayerSuckedInSurvivalPortal, new PlayerSuckedInSurvivalPortalExtraInfo(portal, ParisMath.WithZ(portal.SpawnPosition, 0f) + (Vector3.UnitY * 16f)), true, true);
            }
        }

        /// <summary>
        /// During a sandwich attack, hits on anyone other than the chosen victim are cancelled.
        /// After base processing, every vulnerability box index in the caller's list is overwritten
        /// with -1 in place, so code reading the list after this call sees no valid box for that
        /// object.
        /// </summary>
        public override void ProcessAttackBoxCollisionsDetected(GameObject2d victim, List<int> vulnerabilityBoxIndexes)
        {
            base.ProcessAttackBoxCollisionsDetected(victim, vulnerabilityBoxIndexes);
            if (_currentSandwichAttackInfo != null)
            {
                if (_fsm.IsInState((byte)PlayerStates.SandwichAttack))
                {
                    if (_currentSandwichAttackInfo.Victim != victim)
                    {
                        for (int i = 0; i < vulnerabilityBoxIndexes.Count; i++)
                        {
                            vulnerabilityBoxIndexes[i] = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders victim candidates nearest first, by squared distance.
        /// </summary>
        private int CompareSandwichAttackVictimInfos(SandwichAttackVictimInfo a, SandwichAttackVictimInfo b)
        {
            return a.DistSqr.CompareTo(b.DistSqr);
        }

        /// <summary>
        /// Sandwich attacks are disabled while networked and while mutated. Each faced enemy that
        /// is grounded, visible, on the same Z and free of knockdown, KO, toss or other
        /// synchronized attacks gets two trigger zones: the configured zone at the enemy's
        /// position, and its mirror on the other side. The partner player must stand in the zone
        /// opposite this player's.
        /// </summary>
        private SandwichAttackVictimInfo FindSandwichAttackVictim()
        {
            if (NetworkManager.Singleton.IsConnected)
            {
                return null;
            }

            if (IsMutationApplied)
            {
                return null;
            }

            List<SandwichAttackVictimInfo> sandwichAttackVictimInfos = new List<SandwichAttackVictimInfo>();
            List<GameObject2d> enemies = Scene.GetGameObjectsOfType<Enemy>();
            foreach (GameObject2d obj in enemies)
            {
                Enemy en = obj as Enemy;
                if (IsFacing(en))
                {
                    if (en.Active && !en.IsDead && en.BodyComponent.Enabled && en.IsVisibleOnScreen && en.IsOnGround
                        && !en.IsInStateKnockdown && !en.IsInStateKO && !en.IsInStateTossed && !en.IsInSynchronizedAttackAsVictim
                        && en.Position.Z == Position.Z)
                    {
                        SandwichAttackVictimInfo info = new SandwichAttackVictimInfo
                        {
                            Victim = en,
                            ZoneLeft = ParisMath.OffsetExt(ParisMath.OffsetExt(GameSettings.Singleton.SandwichAttackTriggerZone, -(GameSettings.Singleton.SandwichAttackTriggerZone.Right + GameSettings.Singleton.SandwichAttackTriggerZone.X), 0),
                                                           en.Position),
                            ZoneRight = ParisMath.OffsetExt(GameSettings.Singleton.SandwichAttackTriggerZone, en.Position),
                            RequestTimer = 0f,
                            DistSqr = Vector2.DistanceSquared(Position2D, en.Position2D)
                        };
                        // OtherPlayerCheckLeft records that the partner must be in the left zone
                        // when this player is in the right one, and the reverse. An enemy with
                        // this player in neither zone is skipped.
                        if (info.ZoneRight.Contains(Position2D))
                        {
                            info.OtherPlayerCheckLeft = true;
                            sandwichAttackVictimInfos.Add(info);
                        }
                        else if (info.ZoneLeft.Contains(Position2D))
                        {
                            info.OtherPlayerCheckLeft = false;
                            sandwichAttackVictimInfos.Add(info);
                        }
                    }
                }
            }
            if (sandwichAttackVictimInfos.Count > 0)
            {
                // Sorting means the nearest candidate is paired first with each qualifying player.
                sandwichAttackVictimInfos.Sort(CompareSandwichAttackVictimInfos);
                // The outer loop runs over players and the inner loop over sorted victims. The
                // first match returns that victim's info with OtherPlayer filled in; with no
                // partner the result is null.
                foreach (IPlayer player in Scene.Players.Values)
                {
                    Player p = player as Player;
                    if (p != this)
                    {
                        // The partner must have authority, be alive, visible, grounded, faced by
                        // this player and on the same Z.
                        if (p.HasAuthority && !p.IsDead && p.IsVisibleOnScreen && p.IsOnGround && IsFacing(p) && p.Position.Z == Position.Z)
                        {
                            foreach (SandwichAttackVictimInfo info in sandwichAttackVictimInfos)
                            {
                                if (info.OtherPlayerCheckLeft && info.ZoneLeft.Contains(p.Position2D))
                                {
                                    info.OtherPlayer = p;
                                    return info;
                                }
                                else if (!info.OtherPlayerCheckLeft && info.ZoneRight.Contains(p.Position2D))
                                {
                                    info.OtherPlayer = p;
                                    return info;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds another player who is dive kicking, able to tubular spin, on screen, facing each
        /// other with this player, and within the configured depth band around this player's Y.
        /// Their X/Z motion is predicted over TubularSpinTriggerWindow, and a ray from the current
        /// to the predicted position is tested against the trigger zone. The first player whose ray
        /// hits is returned.
        /// </summary>
        private Player FindTubularSpinPlayerToThrow()
        {
            foreach (IPlayer player in Scene.Players.Values)
            {
                Player p = player as Player;
                if (p != this)
                {
                    if (p.IsInDiveKick && p.CanDoTubularSpin && p.IsVisibleOnScreen && IsFacing(p) && p.IsFacing(this))
                    {
                        /// Player in dive kick in front of us facing us and on screen
                        Range refDepth = GameSettings.Singleton.TubularSpinTriggerZoneDepth;
                        refDepth = refDepth.Offset(Position.Y);
                        if (refDepth.IsWithin(p.Position.Y))
                        {
                            /// Depth axis is close enough
                            Rectangle triggerZone = ParisMath.OffsetExt(ParisMath.Flip(GameSettings.Singleton.TubularSpinTriggerZone, IsFacingRight),
                                                                        new Vector2(Position.X, Position.Z));
                            Vector2 currentPosition = new Vector2(p.Position.X, p.Position.Z);
                            Vector2 currentSpeed = new Vector2(p.BodyComponent.Displacement.Speed.X, p.BodyComponent.Displacement.Speed.Z);
                            // The Z acceleration is negated, as in the homerun prediction.
                            Vector2 currentAcc = new Vector2(p.BodyComponent.Displacement.Acceleration.X, -p.BodyComponent.Displacement.Acceleration.Z);
                            // When X speed exactly equals MaxSpeed.X, X acceleration is dropped so
                            // the prediction does not grow speed past the cap.
                            if (p.BodyComponent.Displacement.Speed.X == p.BodyComponent.Displacement.MaxSpeed.X)
                            {
                                currentAcc = ParisMath.WithX(currentAcc, 0f);
                            }
                            // Constant-acceleration prediction: with speed (100,0), no
                            // acceleration and a 0.2 s window, the end point is 20 units further
                            // along X.
                            Vector2 futurePosition = currentPosition + (currentSpeed * GameSettings.Singleton.TubularSpinTriggerWindow) + (0.5f * currentAcc * (float)Math.Pow(GameSettings.Singleton.TubularSpinTriggerWindow, 2f));
                            RayCastInfo testRay = new RayCastInfo(currentPosition, futurePosition, PlayfieldFlag.NONE, CollisionFlag.NONE);
                            if (ParisMath.Raycast(triggerZone, testRay, out _))
                            {
                                return p;
                            }
                        }
                    }
                }
            }
            return null;
        }

        protected override void StartAttack(AttackStats attack, HomingDataType dataType = HomingDataType.Normal, bool checkHoming = true)
        {
            // The base call sets up _currentAttackDamageInfo, so the radical bonus must come after
            // it. The multiplier is applied once, only where this instance has damage authority;
            // with a multiplier of 1.5, a 10-damage attack becomes 15.
            base.StartAttack(attack, dataType, checkHoming);
            if (IsInRadicalMode && HasDamageAuthority && _currentAttackDamageInfo != null)
            {
                /// Bonus dmg when in radical mode
                _currentAttackDamageInfo.SetDamage(null, _currentAttackDamageInfo.Damage * GameSettings.Singleton.RadicalModeDmgMultiplier);
            }
        }

        protected override void StopAttack(bool isContinuingAttack = false)
        {
            base.StopAttack(isContinuingAttack);
        }

        /// <summary>
        /// True with stacked ninja power, during how-to-play, or with the infinite effect or cheat.
        /// With OldSchoolSuper it is also true whenever HP is strictly above the HP cost: with a
        /// cost of 20, HP 21 qualifies and HP 20 does not. TryStartAttack repeats this same test
        /// before paying.
        /// </summary>
        public bool CanUseNinjaPower()
        {
            bool result = NinjaPowerStackCount > 0 || HowToPlayActive || HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower) || CheatManager.Singleton.IsActive((int)CheatType.InfiniteNinjaPower);
            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper))
            {
                if (HP > GameSettings.Singleton.CustomGameOldSchoolSuperHPCost)
                {
                    result = true;
                }
            }
            return result;
        }

        protected bool TryStartAttack(PlayerAttackStats attack)
        {
            // Nothing starts without authority, with a null attack, or while the spawn drop-in is
            // running.
            if (!HasAuthority || attack == null || _spawnDroppingIn)
            {
                return false;
            }
            bool hasInfiniteNP = HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower) || CheatManager.Singleton.IsActive((int)CheatType.InfiniteNinjaPower);
            // The mutation special is paid for by a full recharge timer instead of ninja power. It
            // is allowed when the timer reaches MaxNP or power is infinite, and the timer then
            // resets to 0.
            if (IsMutationApplied && attack == _mutation.SpecialAttack)
            {
                if (_mutation.SpecialRechargeTimer >= GameSettings.Singleton.MaxNP || hasInfiniteNP)
                {
                    _mutation.SpecialRechargeTimer = 0f;
                    return true;
                }
                else
                {
                    MessageSystem.Singleton.SendMessage(null, (int)global::Paris.GameMessageType.NotEnoughNinjaPowerPoints, new NotEnoughNinjaPowerPointsExtraInfo(PInfo), false, false);
                    return false;
                }
            }
            else if (!attack.IsUsingNinjaPower)
            {
                return true;
            }
            bool canUseNinjaPower = NinjaPowerStackCount > 0 || HowToPlayActive || HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower) || CheatManager.Singleton.IsActive((int)CheatType.InfiniteNinjaPower);
            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper))
            {
                if (HP > GameSettings.Singleton.CustomGameOldSchoolSuperHPCost)
                {
                    canUseNinjaPower = true;
                }
            }
            if (canUseNinjaPower)
            {
                // Under OldSchoolSuper the cost is taken from HP and the stack count is left
                // untouched, even when stacks were the reason the check passed. In normal mode one
                // stack is consumed.
                if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper))
                {
                    if (!HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower))
                    {
                        // HP never drops below 1 here. HP 25 with cost 20 leaves 5, and HP 10 with
                        // cost 20 (allowed through stacks) leaves 1. The infinite ninja power
                        // effect skips the HP cost.
                        HP = Math.Max(HP - GameSettings.Singleton.CustomGameOldSchoolSuperHPCost, 1);
                    }
                }
                else
                {
                    NinjaPowerStackCount--;
                }
                return true;
            }
            else
            {
                if (CharacterCommonInfo != null)
                {
                    // The depleted sound is only started when it is not already playing, so
                    // repeated presses do not stack copies. The NotEnoughNinjaPowerPoints message
                    // is still sent each time.
                    if (!AudioManager.Singleton.IsSoundPlaying(CharacterCommonInfo.NinjaPowerDepletedSound))
                    {
                        AudioManager.Singleton.PlaySound(CharacterCommonInfo.NinjaPowerDepletedSound);
                    }
                }
                MessageSystem.Singleton.SendMessage(null, (int)global::Paris.GameMessageType.NotEnoughNinjaPowerPoints, new NotEnoughNinjaPowerPointsExtraInfo(PInfo), false, false);
                return false;
            }
        }

        /// <summary>
        /// A rising kick needs both the jump and the attack back buffers active at once, and never
        /// happens while mutated.
        /// </summary>
        private bool ShouldRiseKick()
        {
            if (IsMutationApplied)
            {
                return false;
            }
            return IsActionBackBufferActive(ActionBackBuffers.Jump, false) && IsActionBackBufferActive(ActionBackBuffers.Attack, false);
        }

        /// <summary>
        /// Heavy attack checking
        /// </summary>
        protected void SetupCheckHeavyAttack()
        {
            // Snapshots the stick direction and resets the release flag and the hold timer, so
            // CheckHeavyAttack measures from this point.
            _initialInputDir = GetDirection();
            _isWaitingToReleaseInputDir = false;
            _heavyAttackTriggerTimer = 0f;
        }

        /// <summary>
        /// Runs only with authority. When a stick release is awaited, it waits for a neutral stick
        /// or a change of dominant axis. It then tries a rising kick first; otherwise, unless
        /// onlyTestRiseKick is set, it times how long heavy input is held. It returns true when the
        /// FSM reports a change after these checks.
        /// </summary>
        public bool CheckHeavyAttack(float deltaTime, bool onlyTestRiseKick = false, bool inRecoveryOnly = false)
        {
            if (!HasAuthority)
            {
                return false;
            }
            if (_isWaitingToReleaseInputDir)
            {
                /// We need player to release the stick 
                Vector2 dir = GetDirection();
                // The release counts when the stick is neutral or the dominant axis has flipped.
                // Starting from (0,1), input (0.8,0.2) is horizontal-dominant and counts as a
                // release. Keyboard input jumps between axes without gradual values.
                if (dir == Vector2.Zero || (Math.Abs(_initialInputDir.Y) >= Math.Abs(_initialInputDir.X) && Math.Abs(dir.Y) < Math.Abs(dir.X))
                    || (Math.Abs(_initialInputDir.X) >= Math.Abs(_initialInputDir.Y) && Math.Abs(dir.X) < Math.Abs(dir.Y)))
                {
                    /// Player has released the stick (or just changed it a bit, or from Input type (Key so no gradual axis))
                    _isWaitingToReleaseInputDir = false;
                }
            }
            if (!_isWaitingToReleaseInputDir)
            {
                // With inRecoveryOnly set, only the recovery phase allows a new attack. Otherwise
                // no current attack, no damage info, or damage that has already hit also allow it.
                bool canHitInRecoveryOrNotAttacking = inRecoveryOnly ? _currentAttackState == AttackStates.Recovery : _currentAttackState == AttackStates.Recovery || _currentAttackState == AttackStates.None || _currentAttackDamageInfo == null || _currentAttackDamageInfo.HasHit;
                bool shouldRiseKick = ShouldRiseKick();
                // The rising kick is blocked while frozen, during a super jump, after an aerial
                // rising kick has been done, and when already in the RisingKick state.
                if (!IsFrozen && shouldRiseKick && canHitInRecoveryOrNotAttacking && !_isSuperJump && !_hasDoneAerialRisingKick && !_fsm.IsInState((byte)PlayerStates.RisingKick))
                {
                    /// First check for rising kick
                    Vector2 dir = GetDirection();
                    if (dir.LengthSquared() == 0f)
                    {
                        dir = IsFacingRight ? Vector2.UnitX : -Vector2.UnitX; /// default dir
                    }
                    if (TryStartAttack(_risingKickAttack))
                    {
                        // Facing only changes on a non-zero X, so purely vertical input keeps the
                        // current facing.
                        if (dir.X != 0f)
                        {
                            HorizontalFlipped = dir.X < 0f;
                        }
                        _fsm.ChangeState((byte)PlayerStates.RisingKick);
                    }
                }
                else if (!onlyTestRiseKick)
                {
                    /// Check for heavy attack
                    bool shouldHeavyAttack = ShouldHeavyAttack();
                    if (shouldHeavyAttack)
                    {
                        // The timer grows on every call while heavy input is held, even when
                        // frozen or airborne, so a long hold can trigger on the first grounded
                        // call. With a 0.25 s delay and 0.1 s steps, the third call (0.3 > 0.25)
                        // starts the swing.
                        _heavyAttackTriggerTimer += deltaTime;
                        if (!IsFrozen && OnGround && canHitInRecoveryOrNotAttacking)
                        {
                            Vector2 dir = GetDirection();
                            if (dir.LengthSquared() == 0f)
                            {
                                dir = IsFacingRight ? Vector2.UnitX : -Vector2.UnitX; /// default dir
                            }
                            if (_heavyAttackTriggerTimer > GameSettings.Singleton.HeavyAttackTiggerDelay)
                            {
                                /// Check for ground/air attack depending on actor state
                                if (TryStartAttack(HeavySwingAttack))
                                {
                                    if (dir.X != 0f)
                                    {
                                        HorizontalFlipped = dir.X < 0f;
                                    }
                                    _fsm.ChangeState((byte)PlayerStates.HeavySwingCharging);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Releasing heavy input restarts the hold timing from zero.
                        _heavyAttackTriggerTimer = 0f;
                    }
                }
                if (_fsm.HasChanged)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses attack box 0 to knock back projectiles aimed at players. A projectile is deflected
        /// when its direction is not close to this player's facing (dot below 0.6) and it overlaps
        /// the attack both in 2D and in depth. An effect is spawned at the overlap, then the
        /// projectile is deflected and a sound plays.
        /// </summary>
        protected void HandleDeflect()
        {
            Rectangle attackBox = GetAttackBox(0, true);
            if (!attackBox.IsEmpty)
            {
                /// Deflect projectiles
                List<GameObject2d> projs = Scene2d.Active.GetGameObjectsOfType<Projectile>();
                foreach (GameObject2d obj in projs)
                {
                    Projectile proj = obj as Projectile;
                    if (proj.CanBeDeflected && (proj.GetAttackBoxDefaultType() & CollisionFlag.PLAYER) != 0)
                    {
                        Rectangle projVBox = proj.GetVulnerabilityBox(0);
                        Vector3 speedNorm = proj.BodyComponent.Displacement.Speed;
                        // A projectile with zero speed normalizes to NaN components, so the dot
                        // test below is false and it is not deflected.
                        speedNorm.Normalize();
                        Vector3 myDir = Vector3.UnitX * (HorizontalFlipped ? -1 : 1);
                        float dot = Vector3.Dot(myDir, speedNorm);
                        // A projectile flying toward the player gives a dot near -1 and can be
                        // deflected; one flying the same way the player faces gives a dot near 1
                        // and is ignored.
                        if (dot < 0.6f && projVBox.Intersects(attackBox))
                        {
                            /// Can be deflected
                            Range otherDepth = CurrentAttack.Depth.Offset(Position.Y);
                            Range thisDepth = proj.Get3DVulnerabilityBoxDepth(0);
                            if (otherDepth.Intersects(thisDepth))
                            {
                                /// Good frame for deflect
                                Rectangle intAttackRect = Rectangle.Intersect(projVBox, attackBox);
                                // The effect goes at the left edge of the 2D overlap, at a random
                                // depth inside the shared depth band, and at the projectile's Z.
                                // Attack depth 10..30 and projectile depth 20..40 give a random
                                // value between 20 and 30.
                                Vector3 effectPos = new Vector3(intAttackRect.X, ParisMath.GetRandom(Math.Max(otherDepth.Min, thisDepth.Min), Math.Min(otherDepth.Max, thisDepth.Max)), proj.Position.Z);
                                GameObject2d effect = GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ProjectileDeflectVFXPath), effectPos, false);
                                proj.Deflect(this, true);
                                AudioManager.Singleton.PlaySound(DeflectSound.GetIndex());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires special input, no freeze and ground contact, plus the same attack-phase rule as
        /// the heavy attack. Mutated players fire the mutation special through StartMutationAttack;
        /// others enter the SpecialAttack state. Both go through TryStartAttack for payment first.
        /// </summary>
        protected bool CheckSpecialAttack(bool inRecoveryOnly = false)
        {
            if (ShouldSpecialAttack(true))
            {
                bool canHitInRecoveryOrNotAttacking = inRecoveryOnly ? _currentAttackState == AttackStates.Recovery : _currentAttackState == AttackStates.Recovery || _currentAttackState == AttackStates.None || _currentAttackDamageInfo == null || _currentAttackDamageInfo.HasHit;
                if (!IsFrozen && IsOnGround && canHitInRecoveryOrNotAttacking)
                {
                    if (IsMutationApplied)
                    {
                        if (TryStartAttack(_mutation.SpecialAttack))
                        {
                            _mutation.SpecialRechargeTimer = 0f;
                            StartMutationAttack(_mutation.SpecialAttack);
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        if (TryStartAttack(_specialAttack))
                        {
                            _fsm.ChangeState((byte)PlayerStates.SpecialAttack);
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Taunt input with radical mode available switches to the Taunt state under the same
        /// freeze, ground and attack-phase rules. No cost is paid here.
        /// </summary>
        protected bool CheckRadicalMode(bool inRecoveryOnly = false)
        {
            if (ShouldTaunt() && CanUseRadicalMode)
            {
                bool canHitInRecoveryOrNotAttacking = inRecoveryOnly ? _currentAttackState == AttackStates.Recovery : _currentAttackState == AttackStates.Recovery || _currentAttackState == AttackStates.None || _currentAttackDamageInfo == null || _currentAttackDamageInfo.HasHit;
                if (!IsFrozen && IsOnGround && canHitInRecoveryOrNotAttacking)
                {
                    _fsm.ChangeState((byte)PlayerStates.Taunt);
                    return true;
                }
            }
            return false;
        }
        #endregion /// Behavior & AI

        #region Status Effects

        /// <summary>
        /// Linear scan that returns the first effect of the type, or null. AddStatusEffect merges
        /// into an existing entry, so each type appears at most once through it.
        /// </summary>
        public StatusEffect FindStatusEffect(StatusEffectTypes effectType)
        {
            for (int i = 0; i < _currentStatusEffects.Count; i++)
            {
                StatusEffect effect = _currentStatusEffects[i];
                if (effect.Type == effectType)
                {
                    return effect;
                }
            }
            return null;
        }

        public bool HasStatusEffect(StatusEffectTypes effectType)
        {
            return FindStatusEffect(effectType) != null;
        }

        public void AddStatusEffect(StatusEffectTypes effectType, float? duration = null)
        {
            // Effects are refused when dead, and in KO once the FSM has finished changing. An
            // effect arriving during the transition into KO is still accepted.
            if ((IsInStateKO && !_fsm.IsChanging) || IsDead)
            {
                return;
            }
            if (effectType >= StatusEffectTypes.Count)
            {
                return;
            }
            // Merge rules for an existing effect: when both are timed the longer remaining time
            // wins, so 3 s left plus a new 5 s gives 5 s, while a new 2 s keeps 3 s. A timed
            // effect refreshed without a duration becomes unlimited, and an unlimited effect stays
            // unlimited.
            StatusEffect effect = FindStatusEffect(effectType);
            if (effect != null)
            {
                /// Update existing effect
                if (effect.TimeRemaining.HasValue && duration.HasValue)
                {
                    effect.TimeRemaining = Math.Max(effect.TimeRemaining.Value, duration.Value);
                }
                else if (effect.TimeRemaining.HasValue && !duration.HasValue)
                {
                    effect.TimeRemaining = null;
                }
                else if (!effect.TimeRemaining.HasValue && duration.HasValue)
                {
                    effect.TimeRemaining = null;
                }
            }
            else
            {
                /// Create new effect
                effect = new StatusEffect(effectType, duration);
                _currentStatusEffects.Add(effect);
            }
            // The infinite ninja power popup is spawned on every call, including refreshes of an
            // existing effect.
            switch (effectType)
            {
                case StatusEffectTypes.InfiniteNinjaPower:
                    {
                        SpawnScorePopup(ScorePopupType.InfiniteNinjaPower, INFINITE_NINJA_POPUP_LOC.GetString());
                        break;
                    }
            }
        }

        /// <summary>
        /// No-op when the effect is absent. The tinted flash is stopped only when the flash
        /// currently shown is this effect's own animation, so another effect's flash keeps running.
        /// Removing infinite ninja power also clears the trail hue override.
        /// </summary>
        public void RemoveStatusEffect(StatusEffectTypes effectType)
        {
            StatusEffect effect = FindStatusEffect(effectType);
            if (effect == null)
            {
                return;
            }
            switch (effectType)
            {
                case StatusEffectTypes.Whirlwind:
                    {
                        if (TintedFlashEffect.Active && TintedFlashEffect.Animation != null)
                        {
                            if (TintedFlashEffect.Animation == CharacterInfo?.WhirlwindFlash)
                            {
                                StopTintedFlashEffect();
                            }
                        }
                        break;
                    }
                case StatusEffectTypes.InfiniteNinjaPower:
                    {
                        if (TintedFlashEffect.Active && TintedFlashEffect.Animation != null)
                        {
                            if (TintedFlashEffect.Animation == CharacterInfo?.InfiniteNinjaPowerFlash)
                            {
                                StopTintedFlashEffect();
                                _trail.HueOverride = null;
                            }
                        }
                        break;
                    }
            }
            _currentStatusEffects.Remove(effect);
        }

        public void ClearStatusEffects()
        {
            // Iterates backward because RemoveStatusEffect takes each entry out of the list during
            // the loop.
            for (int i = _currentStatusEffects.Count - 1; i >= 0; i--)
            {
                StatusEffect effect = _currentStatusEffects[i];
                RemoveStatusEffect(effect.Type);
            }
        }

        private void UpdateStatusEffects(float deltaTime)
        {
            // Iterates backward because expired effects are removed during the loop. Unlimited
            // effects never expire. While Whirlwind is active only Whirlwind counts down and the
            // others pause. Nothing counts down in KO or during the WhirlwindAttack state.
            for (int i = _currentStatusEffects.Count - 1; i >= 0; i--)
            {
                StatusEffect effect = _currentStatusEffects[i];
                if (effect.TimeRemaining.HasValue)
                {
                    if ((!HasStatusEffect(StatusEffectTypes.Whirlwind) || effect.Type == StatusEffectTypes.Whirlwind) && !IsKO && !_fsm.IsInState((byte)PlayerStates.WhirlwindAttack))
                    {
                        effect.TimeRemaining -= deltaTime;
                    }
                    // The expiry check runs even while paused, so an effect already at or below
                    // zero is still removed.
                    if (effect.TimeRemaining <= 0f)
                    {
                        RemoveStatusEffect(effect.Type);
                    }
                }
            }
        }
        #endregion /// Status Effects

        #region Cheer Up

        /// <summary>
        /// Records the instigator and marks the target for replication. When connected, with the
        /// instigator's Role and this player's RemoteRole both Authority, a message is sent instead
        /// of changing state here. Otherwise the FSM enters CheerUp when HP is given, or
        /// CheeredUpNoEffect when the amount is zero or less.
        /// </summary>
        public void OnCheeredUp(Player instigator, int hpToGive)
        {
            _cheerUpTarget = instigator;
            _replicateCheerUpTarget = true;
            if (NetworkManager.Singleton.IsConnected && instigator.Role == NetworkRole.Authority && RemoteRole == NetworkRole.Authority)
            {
                /// Replicate ourselves a message to remotely process instigator revive
                SendMessage(this, (int)global::Paris.Game.GameNetworkMessageType.PlayerCheeredUp, new CheeredUpExtraInfo(_cheerUpTarget, hpToGive), true, true);
            }
            else
            {
                /// fsm might not be able to change state because it is in the middle of changing in the first place on 2 separate new AI updates. Set it to force now as a temporary exception
                _fsm.CanChangeBetweenTicks = true;
                _cheerUpHPTransfered = hpToGive;
                if (_cheerUpHPTransfered > 0)
                {
                    _fsm.ChangeState((byte)PlayerStates.CheerUp);
                }
                else
                {
                    _fsm.ChangeState((byte)PlayerStates.CheeredUpNoEffect);
                }
            }
        }

        public void SetReviveInstigator(Player player)
        {
            // A new instigator must be acknowledged again. Passive playfield speed applies only
            // when no instigator is set and the player can be revived, so passing null restores it
            // for a revivable player.
            _myReviveInstigator = player;
            _isMyReviveInstigatorAcknowledged = false;
            BodyComponent.IsAffectedByPlayfieldPassiveSpeed = player == null && CanBeRevived;
        }
        #endregion /// Cheer Up
    }
}
