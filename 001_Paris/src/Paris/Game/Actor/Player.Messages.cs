/*
 * Reacts to messages sent to a player: engine and game messages through ProcessMessage, and named
 * markers fired by the player's animations through AnimationMessageReceived. Both overrides let
 * the base class handle the message first, then switch on the message type or marker name. Most
 * network cases first check Role, RemoteRole, HasAuthority or host status, so that only one side
 * of a networked session acts. They then cast the extra-info parameter to the concrete type that
 * message carries and start a state change through _fsm, an attack reaction, a revive step, a
 * score update or a physics change. Cheat messages act only when the player's scene is the active
 * scene, and several of them reach every enemy and turret in that scene.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.HUD;
using Paris.Game.Triggers;
using Paris.System.Input;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer
    {
        #region overrides
        /// <summary>
        /// Central handler for messages sent to this player. The base class runs before the
        /// player-specific cases below, so a change made there is already in place when these cases
        /// read HP, roles or state.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            // Runs Character's handling of the same message before the player-specific reaction.
            base.ProcessMessage(sender, messageType, param);

            // Each case reads param as the extra-info type for its message. Cases that use a
            // direct cast throw if a different type arrives; cases that use `as` get null instead.
            switch (messageType)
            {
                case (int)CalteRia.Messaging.MessageType.ContextLoaded:
                    {
                        // Only the instance with authority over this player checks for a cutscene
                        // lock once a context has loaded.
                        if (HasAuthority)
                        {
                            DetectCutsceneLock();
                        }

                        break;
                    }
                case (int)CalteRia.Messaging.MessageType.CutsceneStart:
                    {
                        // Resets the timer that shows the player spawn ID when a cutscene starts.
                        _playerSpawnIDShowTimer = 0.0f;
                        break;
                    }
                case (int)CalteRia.Messaging.MessageType.CutsceneStop:
                    {
                        // Forgets the current cutscene when it stops.
                        _currentCutscene = null;
                        break;
                    }
                case (int)CalteRia.Messaging.MessageType.Cheat:
                    {
                        // Uses return rather than break, so the whole method ends. A player whose
                        // scene is not the active one ignores every cheat.
                        if (Scene != Scene2d.Active)
                        {
                            return;
                        }

                        // Any other extra-info type gives null here, and the cheat is ignored.
                        CheatMessageExtraInfo extraInfo = param as CheatMessageExtraInfo;
                        if (extraInfo == null)
                        {
                            break;
                        }

                        switch (extraInfo.ID)
                        {
                            case (int)Syriren.Cheats.Invincibility:
                                {
                                    if (!HasAuthority)
                                    {
                                        break;
                                    }

                                    // Invincibility is expressed through MinHP: 1 while the cheat
                                    // is active and 0 once it is off. The cheat cases below treat
                                    // MinHP as a floor and kill only when it is 0.
                                    MinHP = CheatManager.Singleton.IsActive((int)Syriren.Cheats.Invincibility) ? 1 : 0;
                                    break;
                                }
                            case (int)CheatType.PLAYER_KO_by_me:
                                {
                                    if (!HasAuthority || IsDead)
                                    {
                                        break;
                                    }

                                    // HP is zeroed even when invincibility is active. In that case
                                    // Kill is skipped, and the player is left with 0 HP but not
                                    // killed.
                                    HP = 0;
                                    if (!CheatManager.Singleton.IsActive((int)Syriren.Cheats.Invincibility))
                                        Kill();
                                    break;
                                }
                            case (int)CheatType.TAKE_A_HIT:
                                {
                                    if (!HasAuthority || IsDead)
                                    {
                                        break;
                                    }
                                    
                                    // Deals a single point of damage to this player through
                                    // HurtDirect.
                                    HurtDirect(1);
                                    break;
                                }
                            case (int)CheatType.PLAYER_TAKE_ALL_DAMAGE:
                                {
                                    // Adds one condition to the case above: only the character
                                    // whose PInfo is the local host player reacts, so the cheat
                                    // hits just that player.
                                    if (!HasAuthority || IsDead || PlayerManager.Singleton.LocalHostPlayer != PInfo)
                                    {
                                        break;
                                    }
                                    
                                    HP = 0;
                                    if (!CheatManager.Singleton.IsActive((int)Syriren.Cheats.Invincibility))
                                        Kill();
                                    break;
                                }
                            case (int)CheatType.PLAYER_TAKE_A_HIT:
                                {
                                    if (!HasAuthority || IsDead || PlayerManager.Singleton.LocalHostPlayer != PInfo)
                                    {
                                        break;
                                    }
                                    
                                    HurtDirect(1);
                                    break;
                                }
                            // Two cheat IDs share one handler. It has no HasAuthority check, so
                            // any player instance that receives the cheat in the active scene
                            // applies it to every enemy and turret.
                            case (int)CheatType.KO_by_me:
                            case (int)CheatType.ALL_ENEMIES_KILL_AWARD_PTS:
                                {
                                    foreach (GameObject2d gameObject in Scene.GetGameObjectsOfType<Enemy>())
                                    {
                                        Enemy enemy = gameObject as Enemy;
                                        // Skips enemies that are inactive, marked as not
                                        // cheat-killable, already dead or already at 0 HP or
                                        // below.
                                        if (enemy == null || !enemy.Active || !enemy.CanBeCheatKilled || enemy.IsDead || enemy.HP <= 0)
                                        {
                                            continue;
                                        }

                                        // An enemy with MinHP 0 may die. Otherwise it is only
                                        // dropped to its floor; for example, MinHP 5 with HP 40
                                        // leaves HP at 5.
                                        if (enemy.MinHP == 0)
                                        {
                                            // While the MenuPause control is triggered, the enemy
                                            // is left at 1 HP instead of being killed.
                                            if (IsTriggered(Controller.MenuPause))
                                            {
                                                enemy.HP = 1;
                                            }
                                            else
                                            {
                                                enemy.Kill();
                                            }
                                        }
                                        else
                                        {
                                            enemy.HP = enemy.MinHP;
                                        }
                                    }

                                    // Turrets are not filtered by CanBeCheatKilled. They follow
                                    // the same floor rule as enemies.
                                    foreach (GameObject2d gameObject in Scene.GetGameObjectsOfType<Turret>())
                                    {
                                        Turret turret = gameObject as Turret;

                                        if (!turret.Active || turret.IsDead || turret.HP <= 0)
                                        {
                                            continue;
                                        }

                                        if (turret.MinHP == 0)
                                        {
                                            turret.Kill();
                                        }
                                        else
                                        {
                                            turret.HP = turret.MinHP;
                                        }
                                    }

                                    break;
                                }
                            case (int)CheatType.NEXT_ENEMY_KILL_AWARD_PTS:
                                {
                                    // Finds the single nearest live enemy or turret to this player
                                    // and kills it, or drops it to its MinHP floor.
                                    if (!HasAuthority)
                                    {
                                        break;
                                    }

                                    // Squared distances keep the same order as real distances
                                    // without a square root. MaxValue makes the first valid
                                    // candidate always win.
                                    float closestDisSq = float.MaxValue;
                                    ParisObject targetObject = null;

                                    foreach (GameObject2d gameObject in Scene.GetGameObjectsOfType<Enemy>())
                                    {
                                        Enemy enemy = gameObject as Enemy;
                                        if (enemy == null || !enemy.Active || !enemy.CanBeCheatKilled || enemy.IsDead || enemy.HP <= 0)
                                        {
                                            continue;
                                        }

                                        float disSq = Vector3.DistanceSquared(Position, enemy.Position);
                                        if (disSq < closestDisSq)
                                        {
                                            closestDisSq = disSq;
                                            targetObject = enemy;
                                        }
                                    }

                                    // Turrets are compared against the same running minimum as
                                    // enemies, so the result is the nearest of both kinds
                                    // together.
                                    foreach (GameObject2d gameObject in Scene.GetGameObjectsOfType<Turret>())
                                    {
                                        Turret turret = gameObject as Turret;
                                        if (turret == null || !turret.Active || turret.IsDead || turret.HP <= 0)
                                        {
                                            continue;
                                        }

                                        float disSq = Vector3.DistanceSquared(Position, turret.Position);
                                        if (disSq < closestDisSq)
                                        {
                                            closestDisSq = disSq;
                                            targetObject = turret;
                                        }
                                    }

                                    // Nothing happens when no valid enemy or turret exists.
                                    if (targetObject == null)
                                    {
                                        break;
                                    }

                                    // Both candidate kinds are handled through Character's MinHP,
                                    // Kill and HP.
                                    Character targetCharacter = targetObject as Character;
                                    if (targetCharacter.MinHP == 0)
                                    {
                                        targetCharacter.Kill();
                                    }
                                    else
                                    {
                                        targetCharacter.HP = targetCharacter.MinHP;
                                    }
                                    break;
                                }
                            case (int)CheatType.TAKE_3_HITS:
                                {
                                    // Takes HITS_AMOUNT HP from every live enemy and turret,
                                    // clamped so the result stays between MinHP + 1 and MaxHP.
                                    // With MinHP 0 and MaxHP 30: HP 15 becomes clamp(5, 1, 30) =
                                    // 5, and HP 8 becomes clamp(-2, 1, 30) = 1. The clamp never
                                    // lets HP fall to MinHP, so this cheat never kills.
                                    const int HITS_AMOUNT = 10;
                                    foreach (GameObject2d gameObject in Scene.GetGameObjectsOfType<Enemy>())
                                    {
                                        Enemy enemy = gameObject as Enemy;
                                        // Enemies already at or below their floor are skipped,
                                        // along with inactive, dead or non-cheat-killable ones.
                                        if (enemy == null || !enemy.Active || !enemy.CanBeCheatKilled || enemy.IsDead || enemy.HP <= enemy.MinHP)
                                        {
                                            continue;
                                        }

                                        enemy.HP = ParisMath.Clamp(enemy.HP - HITS_AMOUNT, enemy.MinHP + 1, enemy.MaxHP);
                                    }

                                    foreach (GameObject2d gameObject in Scene.GetGameObjectsOfType<Turret>())
                                    {
                                        Turret turret = gameObject as Turret;

                                        // Turrets use the same floor test but no CanBeCheatKilled
                                        // check.
                                        if (!turret.Active || turret.IsDead || turret.HP <= turret.MinHP)
                                        {
                                            continue;
                                        }

                                        turret.HP = ParisMath.Clamp(turret.HP - HITS_AMOUNT, turret.MinHP + 1, turret.MaxHP);
                                    }

                                    break;
                                }
                            case (int)CheatType.FINISH_LEVEL:
                                {
                                    // Broadcasts LevelCompleted with level-complete info built by
                                    // GameInfo, then shows the completion HUD on this machine.
                                    SendMessageAll((int)GameNetworkMessageType.LevelCompleted, GameInfo.Singleton.CreateLevelCompleteInfo(), true, true);

                                    // The active scene's HUD is used as a MainHUD.
                                    MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                                    mainHUD.ShowCompletionHUD();
                                    break;
                                }
                            case (int)CheatType.ADD_50_PTS:
                                {
                                    // Adds score with the second argument true; the IncrementScore
                                    // message case below passes ShowPopup in that position.
                                    IncrementScore(50, true);
                                    break;
                                }
                            case (int)CheatType.ADD_1K_PTS:
                                {
                                    // Same as the case above with 1000 points.
                                    IncrementScore(1000, true);
                                    break;
                                }
                            case (int)CheatType.CHANGE_PALETTES:
                                {
                                    // The animation texture ID advances only when the animation
                                    // data has a palette texture. The current ID is stored as the
                                    // selected palette either way.
                                    if (Animator.AnimationData.PaletteTexture != null)
                                    {
                                        Animator.CurrentAnimationTextureID++;
                                    }

                                    // The byte cast keeps only the low eight bits, so an ID of 256
                                    // is stored as 0.
                                    GamePInfo.SelectedPalette = (byte)Animator.CurrentAnimationTextureID;
                                    break;
                                }
                            case (int)CheatType.SWITCH_MUTATIONS:
                            {
                                // The cheat value stored under SELECTED_MUTATION is used as an
                                // index into the mutation list. The new mutation is loaded first
                                // and then activated.
                                PlayerMutationInfo newMutationInfo = PlayerMutationList.Singleton.Items[CheatManager.Singleton.GetValue((int)CheatType.SELECTED_MUTATION)];
                                LoadMutation(PlayerMutation.Create(newMutationInfo));
                                ActivateMutation(false, false);

                                break;
                            }
                        }
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerMutationDeactivated:
                    {
                        // A value of 1 selects the good cutscene blend-out when the mutation is
                        // deactivated.
                        IntNetworkMessageExtraInfo unlockInfo = param as IntNetworkMessageExtraInfo;
                        bool goodCutsceneBlendOut = unlockInfo.Value == 1;
                        DeactivateMutation(goodCutsceneBlendOut);
                        
                        // In Survival mode, the survival perks are applied to this player again
                        // after the mutation is removed.
                        if (GameInfo.Singleton.GameMode == GameMode.Survival)
                        {
                            GameInfo.Singleton.SurvivalInfo.ReapplyPerksTo(this);
                        }
                        
                        break;
                    }
                case (int)GameMessageType.CharacterAttacked:
                    {
                        AttackResultExtraInfo extraInfo = (AttackResultExtraInfo)param;
                        // Continues only for a killing blow that this player dealt to a Breakable,
                        // and only when CharacterInfo is available.
                        if (param == null || CharacterInfo == null || !extraInfo.KillingBlow || extraInfo.Result.Instigator != this || !(extraInfo.Result.Victim is Breakable))
                        {
                            break;
                        }

                        Breakable breakable = extraInfo.Result.Victim as Breakable;
                        // Plays the activate-trap sound only when the destroyed breakable shoots a
                        // projectile on death.
                        if (!breakable.ShootsProjectileOnDeath)
                        {
                            break;
                        }

                        AudioManager.Singleton.PlaySound(CharacterCommonInfo.ActivateTrap);
                        break;
                    }
                case (int)GameNetworkMessageType.CharacterThrown:
                    {
                        // Replays a throw only on instances whose RemoteRole is Authority.
                        if (RemoteRole != NetworkRole.Authority)
                        {
                            break;
                        }

                        CharacterThrownExtraInfo extraInfo = (CharacterThrownExtraInfo)param;
                        // Faces the player by the throw direction: a negative X flips it
                        // horizontally.
                        HorizontalFlipped = extraInfo.ThrowDir.X < 0f;

                        Character thrownCharacter = extraInfo.GameObject as Character;
                        if (thrownCharacter != null && extraInfo.Attack != null)
                        {
                            // Damage comes from the shoulder-throw attack against the thrown
                            // character. Its depth is that character's vulnerability box depth at
                            // index 0.
                            DamageInfoEx damageInfo = _shoulderThrowAttack.GenerateDamageInfo(thrownCharacter);
                            damageInfo.Depth = thrownCharacter.Get3DVulnerabilityBoxDepth(0);
                            thrownCharacter.StartThrown(this, extraInfo.ThrowStart, extraInfo.ThrowDir.X, extraInfo.Attack.KnockdownHorizontalImpulse, extraInfo.Attack.KnockdownVerticalImpulse, ImpulseFactors, new Impulse(0f, 0f), damageInfo);
                        }

                        // Enters the Throw state even when no character was thrown or no attack
                        // was supplied.
                        _fsm.ChangeState((byte)PlayerStates.Throw);
                        break;
                    }
                case (int)GameNetworkMessageType.CharacterSlammed:
                    {
                        // Like the throw case, a slam is replayed only when RemoteRole is
                        // Authority.
                        if (RemoteRole != NetworkRole.Authority)
                        {
                            break;
                        }

                        GameObjectNetworkMessageExtraInfo extraInfo = (GameObjectNetworkMessageExtraInfo)param;
                        Character slammedCharacter = extraInfo.GameObject as Character;
                        if (slammedCharacter == null)
                        {
                            break;
                        }

                        DamageInfoEx damageInfo = _flingSlamAttack.GenerateDamageInfo(slammedCharacter);
                        damageInfo.Depth = slammedCharacter.Get3DVulnerabilityBoxDepth(0);

                        bool slammed;
                        // A player with a custom slam uses StartCustomSlammed, passing whether the
                        // custom slam throws the enemy. Otherwise the standard StartSlammed runs.
                        if (HasCustomSlam)
                        {
                            slammed = slammedCharacter.StartCustomSlammed(damageInfo, IsCustomSlamThrowingEnemy);
                        }
                        else
                        {
                            slammed = slammedCharacter.StartSlammed(damageInfo);
                        }

                        // If the target refuses the slam, the grab target and state are left
                        // unchanged.
                        if (!slammed)
                        {
                            break;
                        }

                        // The slammed character becomes the grab target and the synced reaction
                        // target before the Slam state starts.
                        _grabTarget = slammedCharacter;
                        SyncedReactionTarget = _grabTarget;
                        _fsm.ChangeState((byte)PlayerStates.Slam);
                        break;
                    }
                case (int)GameNetworkMessageType.CharacterTossed:
                    {
                        if (RemoteRole != NetworkRole.Authority)
                        {
                            break;
                        }

                        GameObjectNetworkMessageExtraInfo extraInfo = (GameObjectNetworkMessageExtraInfo)param;
                        Character tossedCharacter = extraInfo.GameObject as Character;
                        // The toss reaction is started only on a Character. The Toss state is
                        // entered in any case.
                        if (tossedCharacter != null)
                        {
                            tossedCharacter.StartTossed(this);
                        }

                        _fsm.ChangeState((byte)PlayerStates.Toss);
                        break;
                    }
                case (int)GameNetworkMessageType.CharacterSuplexed:
                    {
                        if (RemoteRole != NetworkRole.Authority)
                        {
                            break;
                        }

                        CharacterThrownExtraInfo extraInfo = (CharacterThrownExtraInfo)param;
                        // The facing rule is the reverse of the throw case: a positive throw X
                        // flips the player.
                        HorizontalFlipped = extraInfo.ThrowDir.X > 0f;

                        Character suplexedCharacter = extraInfo.GameObject as Character;
                        if (suplexedCharacter != null)
                        {
                            // Damage comes from the suplex attack. Its depth uses the victim's
                            // vulnerability box at index 0, and the victim is started with the
                            // throw's X direction.
                            DamageInfoEx damageInfo = _suplexAttack.GenerateDamageInfo(suplexedCharacter);
                            damageInfo.Depth = suplexedCharacter.Get3DVulnerabilityBoxDepth(0);
                            suplexedCharacter.StartSuplexed(extraInfo.ThrowDir.X, damageInfo);
                        }

                        // The synced reaction target is taken from the existing _grabTarget, not
                        // from the suplexed character in the message.
                        SyncedReactionTarget = _grabTarget;
                        _fsm.ChangeState((byte)PlayerStates.Suplex);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerCheeredUp:
                    {
                        CheeredUpExtraInfo extraInfo = (CheeredUpExtraInfo)param;
                        Player cheeringPlayer = extraInfo.GameObject as Player;
                        // Accepted only when the cheering player's RemoteRole and this player's
                        // Role are both Authority, and this player is ready to be cheered up.
                        if (cheeringPlayer == null || cheeringPlayer.RemoteRole != NetworkRole.Authority || Role != NetworkRole.Authority || !IsReadyForCheeredUp)
                        {
                            break;
                        }

                        // Links the cheering player to this player as its cheer-up target before
                        // the HP in the message is given.
                        cheeringPlayer._cheerUpTarget = this;
                        OnCheeredUp(cheeringPlayer, extraInfo.HPToGive);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerRevived:
                    {
                        // A null param means an ordinary revive through OnRevived. Any param at
                        // all means an instant revive.
                        if (param == null)
                        {
                            OnRevived();
                        }
                        else
                        {
                            InstantRevive();
                        }

                        break;
                    }
                case (int)GameNetworkMessageType.PlayerSuperDiveKickImpact:
                    {
                        IntNetworkMessageExtraInfo extraInfo = (IntNetworkMessageExtraInfo)param;
                        if (extraInfo == null)
                        {
                            break;
                        }

                        // The impact always starts. The landing adjustments below run only when
                        // the message value is 1.
                        StartSuperDiveKickImpact();

                        if (extraInfo.Value != 1)
                        {
                            break;
                        }

                        // Skips the reset when a recovery animation is already playing, so it does
                        // not restart.
                        if (Animator.CurrentAnimationName != "SpecialdivekickRecovery" && Animator.CurrentAnimationName != "FlyingguillotineRecovery")
                        {
                            // Stops all motion and restores plain gravity on Z before the recovery
                            // animation plays.
                            BodyComponent.Displacement.Speed = Vector3.Zero;
                            BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);

                            // Prefers SpecialdivekickRecovery and falls back to
                            // FlyingguillotineRecovery when the animator lacks it.
                            if (Animator.HasAnimationByName("SpecialdivekickRecovery"))
                            {
                                PlayAnimation("SpecialdivekickRecovery");
                            }
                            else
                            {
                                PlayAnimation("FlyingguillotineRecovery");
                            }
                        }

                        // Shakes the camera with the ground-impact intensity and duration from
                        // settings, and rumbles this player's controller lightly.
                        Scene.ApplyGeneralCameraShake(GameSettings.Singleton.SuperDiveKickGroundImpactShakeIntensity, GameSettings.Singleton.SuperDiveKickGroundImpactShakeDuration, RumbleLevel.Light, ControllerType, ControllerHandle);
                        break;
                    }
                case (int)GameNetworkMessageType.LevelCompleted:
                    {
                        // In Survival mode, a player in the KO_BNO state is revived instantly
                        // before the level completion is processed.
                        if (GameInfo.Singleton.GameMode == GameMode.Survival && IsInStateKO_BNO)
                        {
                            InstantRevive();
                        }
                        
                        // param may be another type, in which case OnLevelCompleted receives null.
                        OnLevelCompleted(param as LevelCompletedExtraInfo);
                        break;
                    }
                case (int)CalteRia.Messaging.MessageType.Trigger:
                    {
                        CanActivateTrigger.ToString();
                        break;
                    }
                case (int)CalteRia.Messaging.MessageType.JoinGame:
                    {
                        IsLeavingGame = false;

                        break;
                    }
                case (int)CalteRia.Messaging.MessageType.LeaveGame:
                    {
                        JoinLeaveGameExtraInfo extraInfo = param as JoinLeaveGameExtraInfo;
                        // LeaveGame names one player; only the character whose PInfo matches
                        // reacts.
                        if (extraInfo.PlayerInfo != PInfo)
                        {
                            break;
                        }

                        // On the host, the player is marked as leaving and every listed grab kind
                        // is interrupted.
                        if (NetworkManagerBase.Singleton.IsHost)
                        {
                            IsLeavingGame = true;

                            InterruptLassoGrab();
                            InterruptBigBiteGrab();
                            InterruptPizzaMonsterBiteGrab();
                            InterruptSmallBiteGrab();
                            InterruptWhipGrab();
                            InterruptRatKingGrab();
                            InterruptMouserModel3Grab();
                            InterruptSuperShredderGrab();
                        }

                        // && binds tighter than ||. The test is: state already changed, or
                        // (authority and host), or no attack in progress. Only when all three fail
                        // is the player forced back to Idle.
                        if (_fsm.HasChanged || base.HasAuthority && NetworkManagerBase.Singleton.IsHost || _currentAttackState == AttackStates.None)
                        {
                            break;
                        }

                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerSetTubularSpinThrown:
                    {
                        // Starts this player as the thrown side of a tubular spin, with the player
                        // in the message as partner.
                        GameObjectNetworkMessageExtraInfo extraInfo = param as GameObjectNetworkMessageExtraInfo;
                        Player targetPlayer = extraInfo.GameObject as Player;
                        if (targetPlayer == null)
                        {
                            break;
                        }

                        DoTubularSpinThrown(targetPlayer);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerStartTubularSpin:
                    {
                        // Starts this player as the thrower side of a tubular spin with the given
                        // partner.
                        GameObjectNetworkMessageExtraInfo extraInfo = param as GameObjectNetworkMessageExtraInfo;
                        Player targetPlayer = extraInfo.GameObject as Player;
                        if (targetPlayer == null)
                        {
                            break;
                        }

                        DoTubularSpinThrower(targetPlayer);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerCancelTubularSpinThrown:
                    {
                        GameObjectNetworkMessageExtraInfo extraInfo = param as GameObjectNetworkMessageExtraInfo;
                        Player targetPlayer = extraInfo.GameObject as Player;
                        // Cancels only when the message names the current partner. Passing null to
                        // DoTubularSpinThrown then clears the thrown side.
                        if (targetPlayer == null || targetPlayer != _tubularSpinThrownPartner)
                        {
                            break;
                        }

                        DoTubularSpinThrown(null);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerCancelTubularSpinThrower:
                    {
                        GameObjectNetworkMessageExtraInfo extraInfo = param as GameObjectNetworkMessageExtraInfo;
                        // Unlike the cases above, this one tolerates a missing or wrong-typed
                        // param.
                        if (extraInfo == null)
                        {
                            break;
                        }

                        Player targetPlayer = extraInfo.GameObject as Player;
                        if (targetPlayer == null)
                        {
                            break;
                        }

                        CancelTubularSpinThrower(targetPlayer);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerReviveRequest:
                    {
                        // Accepted only by the authoritative instance while in KO, from a Player
                        // sender, and only when no instigator is set yet. The first requester wins
                        // until a cancel clears it.
                        if (Role != NetworkRole.Authority || !_fsm.IsInState((byte)PlayerStates.KO) || !(sender is Player) || _myReviveInstigator != null)
                        {
                            break;
                        }

                        SetReviveInstigator(sender as Player);

                        break;
                    }
                case (int)GameNetworkMessageType.PlayerReviveCancelled:
                    {
                        // Only the current instigator can cancel; cancels from other players are
                        // ignored.
                        if (sender != _myReviveInstigator)
                        {
                            break;
                        }
                        
                        _myReviveInstigator = null;

                        break;
                    }
                case (int)GameNetworkMessageType.PlayerReviveAcknowledge:
                    {
                        // Handled only while this player is in KO and the sender is a Player.
                        if (!_fsm.IsInState((byte)PlayerStates.KO) || !(sender is Player))
                        {
                            break;
                        }

                        // When the sender is this player's revive target, both sides record that
                        // the instigator was acknowledged.
                        if (_reviveTarget == sender)
                        {
                            _isAcknowledgedReviveInstigator = true;
                            _reviveTarget._isMyReviveInstigatorAcknowledged = true;
                        }

                        // The remaining steps run only on copies whose RemoteRole is Authority and
                        // that are not the local player.
                        if (RemoteRole != NetworkRole.Authority || PInfo.IsLocalPlayer)
                        {
                            break;
                        }

                        // Clears this player's revive target and records this player as the
                        // sender's revive instigator.
                        _reviveTarget = null;

                        Player sendingPlayer = sender as Player;
                        if (RemoteRole != NetworkRole.Authority)
                        {
                            break;
                        }

                        sendingPlayer._myReviveInstigator = this;

                        break;
                    }
                case (int)GameNetworkMessageType.PlayerReviveAnimPauseChange:
                    {
                        if (!_fsm.IsInState((byte)PlayerStates.KO))
                        {
                            break;
                        }

						IntNetworkMessageExtraInfo extraInfo = param as IntNetworkMessageExtraInfo;
                        // A value of 0 pauses the revive animation; any other value resumes it.
                        _reviveAnim.Paused = extraInfo.Value == 0;

                        break;
                    }
                case (int)GameNetworkMessageType.PlayerReviveAnimVisible:
                    {
                        if (!_fsm.IsInState((byte)PlayerStates.KO))
                        {
                            break;
                        }

						IntNetworkMessageExtraInfo extraInfo = param as IntNetworkMessageExtraInfo;
                        // A value of 0 shows the revive animation; any other value hides it.
                        _reviveAnim.Visible = extraInfo.Value == 0;

                        break;
                    }
                case (int)GameNetworkMessageType.PlayerAuthoritativeProjectileSpawned:
                    {
                        // The authoritative instance skips this. Other copies spawn the projectile
                        // from network data and then pass it to OnProjectileSpawnedFromNetwork.
                        if (HasAuthority)
                        {
                            break;
                        }

                        ProjectileSpawnedExtraInfo extraInfo = (ProjectileSpawnedExtraInfo)param;
                        Projectile newProjectile = Projectile.PlayerAuthoritativeSpawnFromNetwork(this, extraInfo);
                        OnProjectileSpawnedFromNetwork(newProjectile);
                        break;
                    }
                case (int)GameNetworkMessageType.PlayerAuthoritativeProjectileSpawnedEx:
                    {
                        // Same as the case above, using the extended projectile info.
                        if (HasAuthority)
                        {
                            break;
                        }
                        
                        ProjectileSpawnedExExtraInfo extraInfo = (ProjectileSpawnedExExtraInfo)param;
                        Projectile newProjectile = Projectile.PlayerAuthoritativeSpawnFromNetwork(this, extraInfo);
                        OnProjectileSpawnedFromNetwork(newProjectile);
                        break;
                    }

                case (int)GameNetworkMessageType.PlayerReplicatedRatKingSwingCount:
                {
                    // Copies whose RemoteRole is Authority take the replicated swing count and
                    // play the swing sound when CharacterInfo exists.
                    if (RemoteRole != NetworkRole.Authority)
                    {
                        break;
                    }

                    IntNetworkMessageExtraInfo extraInfo = param as IntNetworkMessageExtraInfo;
                    _ratKingSwingCount = extraInfo.Value;
                    
					if (CharacterInfo != null)
                    {
                        AudioManager.Singleton.PlaySound(CharacterInfo.SwangAroundSound);
                    }

                    break;
                }
                case (int)GameNetworkMessageType.IncreasePlayerCombo:
                {
                    // The host ignores this. Every other machine raises ComboPoints by one per
                    // message.
                    if (NetworkManagerBase.Singleton.IsHost)
                    {
                        break;
                    }

                    int comboPoints = ComboPoints;
                    ComboPoints = comboPoints + 1;

                    break;
                }
                case (int)GameNetworkMessageType.IncrementScore:
                {
                    // Only the authoritative instance adds the score, with the popup flag from the
                    // message.
                    if (Role != NetworkRole.Authority)
                    {
                        break;
                    }

                    ScoreIncreaseExtraInfo extraInfo = (ScoreIncreaseExtraInfo)param;
                    IncrementScore(extraInfo.Value, extraInfo.ShowPopup);

                    break;
                }
                case (int)GameNetworkMessageType.RemotePopupIncrementScore:
                {
                    // Remote-driven copies show only the popup, formatting the value with
                    // SCORE_POPUP_FORMAT; their score is not changed here.
                    if (RemoteRole != NetworkRole.Authority)
                    {
                        break;
                    }

                    IntNetworkMessageExtraInfo extraInfo = param as IntNetworkMessageExtraInfo;
                    SpawnScorePopup(ScorePopupType.Score, string.Format(SCORE_POPUP_FORMAT.GetString(), extraInfo.Value));
                    break;
                }
                case (int)GameNetworkMessageType.PlayerSomersaultAdditionalAttack:
                {
                    // Replays the extra somersault attack only on non-authoritative copies that
                    // are already in SomersaultAttack.
                    if (Role == NetworkRole.Authority || !_fsm.IsInState((byte)PlayerStates.SomersaultAttack))
                    {
                        break;
                    }

                    DoSomersaultAttack();

                    break;
                }
                case (int)GameNetworkMessageType.PlayerSuperJump:
                {
                    // Replays on non-authoritative copies in Fall. A double jump is used when
                    // allowed; otherwise a super jump.
                    if (Role == NetworkRole.Authority || !_fsm.IsInState((byte)PlayerStates.Fall))
                    {
                        break;
                    }

                    if (CanDoubleJump)
                    {
                        DoDoubleJump();
                    }
                    else
                    {
                        DoSuperJump();
                    }
                        
                    break;
                }
                case (int)GameNetworkMessageType.PlayerStartBoss:
                {
                    // The null-conditional operator gives null for a missing param or one of
                    // another type. Bosses in other scenes are ignored.
                    Boss boss = (param as GameObjectNetworkMessageExtraInfo)?.GameObject as Boss;
                    if (boss == null || boss.Scene != Scene)
                    {
                        break;
                    }
                        
                    // Post-boss invincibility is off while a boss fight runs in this scene.
                    _postBossInvincibility = false;
                    break;
                }
                case (int)GameNetworkMessageType.PlayerEndBoss:
                {
                    Boss boss = (param as GameObjectNetworkMessageExtraInfo)?.GameObject as Boss;
                    if (boss == null || boss.Scene != Scene)
                    {
                        break;
                    }
                        
                    // Post-boss invincibility turns on when the boss fight in this scene ends.
                    _postBossInvincibility = true;
                    break;
                }
                case (int)GameNetworkMessageType.PlayerStopStatusEffect:
                {
                    // The integer value is read as a StatusEffectTypes member and that effect is
                    // removed before any per-effect cleanup.
                    StatusEffectTypes effectType = (StatusEffectTypes)(param as IntNetworkMessageExtraInfo).Value;
                    
                    RemoveStatusEffect(effectType);
                    switch (effectType)
                    {
                        case StatusEffectTypes.UltraRad:
                        {
                            // Ending UltraRad sets the radical-mode timer to a tiny positive
                            // value, and in Survival mode removes UltraRad from this player's
                            // survival info.
                            _radicalModeTimer = 0.0001f;

                            if (GameInfo.Singleton.GameMode == GameMode.Survival)
                            {
                                GameInfo.Singleton.SurvivalInfo.RemoveUltraRadFrom(GamePInfo);
                            }

                            break;
                        }
                    }
                    
                    break;
                }
                case (int)GameNetworkMessageType.PlayerSuckedInSurvivalPortal:
                {
                    PlayerSuckedInSurvivalPortalExtraInfo extraInfo = (PlayerSuckedInSurvivalPortalExtraInfo)param;
                    // The destination and portal are stored before the state change, so both are
                    // set when the sucked-in state begins.
                    _portalSuckEnd = extraInfo.SuckDestination;
                    _portalSucker = extraInfo.GameObject as SurvivalPortal;
                    
                    _fsm.ChangeState((byte)PlayerStates.SuckedInSurvivalPortal);
                    
                    break;
                }
                case (int)GameNetworkMessageType.PlayerDiveKickBounce:
                {
                    // An applied mutation handles the bounce itself. Otherwise the plain JumpRoll
                    // animation plays.
                    if (IsMutationApplied)
                    {
                        _mutation.OnDiveBounce();
                        break;
                    }

                    PlayAnimation("JumpRoll");
                    break;
                }
                case (int)GameNetworkMessageType.RoomExit:
                {
                    // Only a RoomExit sender counts.
                    RoomExit roomExit = sender as RoomExit;
                    if (roomExit == null)
                    {
                        break;
                    }

                    RoomExitExtraInfo extraInfo = (RoomExitExtraInfo)param;
                    // The negated comparison also exits when the delay is 0, negative or NaN.
                    if (!(roomExit.RoomExitDelay > 0f))
                    {
                        break;
                    }

                    // The start delay defaults to 0.5. A per-player delay is clamped to 0..1 and
                    // mapped onto 0.5..0.7: 0.5 gives 0.6, and 2 clamps to 1 and gives 0.7.
                    float startTimer = 0.5f;
                    if (extraInfo.PlayerDelays != null)
                    {
                        // The modulo wraps the player ID into 0..MaxPlayers-1 before indexing the
                        // delay array.
                        float playerDelay = extraInfo.PlayerDelays[PInfo.PlayerID % EngineSettings.Singleton.MaxPlayers];
                        startTimer = ParisMath.Lerp(0.5f, 0.7f, ParisMath.Clamp(playerDelay, 0f, 1f));
                    }

                    _roomExitStartTimer = startTimer;
                    _currentRoomExit = roomExit;
                    _roomExitStep = 0;
                    // Begins the exit sequence at step 0. Boundary collision on X is then disabled
                    // so the body can move past the X boundary.
                    SetupRoomExitStep();
                    BodyComponent.CollideWithBoundaryX = false;
                    break;
                }
                case (int)GameNetworkMessageType.PlayerIsKOAtRest:
                {
                    // Marks the player as resting in KO.
                    IsKOAtRest = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Reacts to named markers fired by the player's animations, after the base class has
        /// handled them.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            switch (messageName)
            {
                case "Landed":
                {
                    // Landing effects apply only when the body is on the ground. The horizontal
                    // speed cap is zeroed first, and a state-specific deceleration is then set on
                    // X.
                    if (OnGround)
                    {
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(0f);

                        if (_fsm.CurrentState == (byte)PlayerStates.Backflip)
                        {
                            // Backflip landings use the backflip deceleration and spawn a dust
                            // effect only when no vehicle is in use.
                            BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithX(GameSettings.Singleton.BackflipDeceleration);
                            switch (VehicleType)
                            {
                                case VehicleType.None:
                                {
                                    // The dust comes from the object pool, 0.1 below the player on
                                    // Y, and is mirrored to match the player's facing.
                                    FX fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false);
                                    fx.PlayAnimation("Backfliplandingdust");
                                    fx.HorizontalFlipped = HorizontalFlipped;
                                    break;
                                }
                            }
                        }
                        else if (_fsm.CurrentState == (byte)PlayerStates.RoundOff)
                        {
                            // Round-off landings use their own deceleration and the jump-landing
                            // dust, again only without a vehicle.
                            BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithX(GameSettings.Singleton.RoundOffDeceleration);
                            switch (VehicleType)
                            {
                                case VehicleType.None:
                                {
                                    FX fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false);
                                    fx.PlayAnimation("Dustjumplanding");
                                    fx.HorizontalFlipped = HorizontalFlipped;
                                    break;
                                }
                            }
                        }
                        else if (_fsm.CurrentState == (byte)PlayerStates.Roll)
                        {
                            // Rolls and sliding kicks only set their deceleration and spawn no
                            // dust.
                            BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithX(GameSettings.Singleton.RollDeceleration);
                        }
                        else if (_fsm.CurrentState == (byte)PlayerStates.SlidingKick)
                        {
                            BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithX(GameSettings.Singleton.SlidingKickDeceleration);
                        }
                    }

                    break;
                }
                case "SpecialFlash":
                {
                    // While the radical-mode trail is active, the special flash is skipped so it
                    // does not replace that trail.
                    if (_radicalModeTrailActive)
                    {
                        break;
                    }

                    CharacterInfo info = CharacterInfo;
                    if (info == null)
                    {
                        break;
                    }

                    // Starts a two-colour trail: the character's special trail colour and the same
                    // colour scaled by 0.6.
                    _trail.Start(new Color[]
                                 {
                                     info.SpecialTrailColor,
                                     info.SpecialTrailColor * 0.6f
                                 }, true);
                    // Flashes the player in the special flash colour, using interval and
                    // visible-time settings from GameSettings.
                    TintedFlashEffect.Start(TintedFlashMode.Trail, info.SpecialFlashColor, default, GameSettings.Singleton.SpecialFlashInterval, GameSettings.Singleton.SpecialFlashIntervalTimeVisible);

                    if (!IsMutationApplied)
                    {
                        break;
                    }

                    // An applied mutation gets the same flash, so both bodies flash together.
                    _mutation.TintedFlashEffect.Start(TintedFlashMode.Trail, info.SpecialFlashColor, default, GameSettings.Singleton.SpecialFlashInterval, GameSettings.Singleton.SpecialFlashIntervalTimeVisible);
                    break;
                }
                case "SpecialHold":
                {
                    // Pauses the player on this frame only when the special activation is allowed
                    // to hold it.
                    if (!_specialActivationCanHoldFrame)
                    {
                        break;
                    }

                    Paused = true;
                    break;
                }
                case "Dunk":
                {
                    // Hands the dunk marker to the super dive kick handler.
                    HandleSuperDiveKickDunk();
                    break;
                }
            }
        }
        #endregion
    }
}
