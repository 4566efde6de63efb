/*
 * Puts the player into reactions that other game objects start: reviving, radical mode, the enemy
 * grabs, freezing, the ninja power gain and the survival game-over "lightmote". It also reads the
 * player's replicated state from network packets. Each grab starter stores a pending hit result
 * and a recurring-damage delay and count, then switches the state machine. The grab reaction
 * states then use StartGrabReactionRecurringDamage, UpdateGrabReactionRecurringDamage and
 * EndGrabReactionRecurringDamage in that order to apply timed damage and handle escape mashing.
 * Timers, the grab instigator and the promotion of pending to current hit result only change on
 * the instance with authority; other instances get those values through ReadPacket.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.Menu;
using Paris.Game.System;
using Paris.Game.Triggers;
using Paris.System.Input;
using System;
using System.IO;

namespace Paris.Game.Actor;

public partial class Player :
    Character,
    IPlayer,
    IObjectWithBodyComponent,
    IGameObject,
    IAnimatedGameObject,
    ITrigger3DActivator,
    IHealthBlink
{
    /// <summary>
    /// True only while in the Revive state and the stored revive target is this exact Player
    /// reference; a revive in progress on any other player returns false.
    /// </summary>
    public bool IsReviving(Player player)
    {
        return _fsm.IsInState((byte)PlayerStates.Revive) && _reviveTarget == player;
    }

    /// <summary>
    /// Switches to ReviveRecovery whatever state the player is in; the caller is relied on to
    /// invoke it only after a revive.
    /// </summary>
    public void OnRevived()
    {
        _fsm.ChangeState((byte)PlayerStates.ReviveRecovery);
    }

    public void StartReviveFlashFX()
    {
        // Without CharacterInfo there is no flash definition, so nothing is played.
        if (CharacterInfo != null)
        {
            StartTintedFlashEffect(CharacterInfo.ReviveFlash, TintedFlashFX.LoopType.PlayOnce);
        }
    }


    public void OnRadicalModeStarted()
    {
        // The trail and the looping flash need CharacterInfo and are skipped without it, but the
        // timer and state change below still run, so radical mode starts either way.
        CharacterInfo characterInfo = CharacterInfo;
        if (characterInfo != null)
        {
            _radicalModeTrailActive = true;
            _trail.Start([
                characterInfo.RadicalModeTrailColor1,
                characterInfo.RadicalModeTrailColor2,
                characterInfo.RadicalModeTrailColor3
            ], false);
            // The flash animation is built once and cached in the field. Later starts reuse it, so
            // CharacterInfo flash values that change after the first start are not picked up.
            if (_radicalModeTintedFlashAnimation == null)
            {
                // Ten colours ramp up from the base colour to base × (1 + intensity) and back
                // down, with factors 1, 1+0.2i, 1+0.4i, 1+0.6i, 1+0.8i, 1+i, then down again to
                // 1+0.2i. The cycle duration is divided by ten to match the ten steps. Example:
                // intensity 0.5 gives multipliers 1, 1.1, 1.2, 1.3, 1.4, 1.5, 1.4, 1.3, 1.2, 1.1.
                _radicalModeTintedFlashAnimation = new TintedFlashAnimation(TintedFlashMode.Flash,
                    characterInfo.RadicalModeFlashCycleDuration / 10f, [
                        characterInfo.RadicalModeFlashBaseColor,
                        characterInfo.RadicalModeFlashBaseColor *
                        (1f + characterInfo.RadicalModeFlashIntensity * 0.2f),
                        characterInfo.RadicalModeFlashBaseColor *
                        (1f + characterInfo.RadicalModeFlashIntensity * 0.4f),
                        characterInfo.RadicalModeFlashBaseColor *
                        (1f + characterInfo.RadicalModeFlashIntensity * 0.6f),
                        characterInfo.RadicalModeFlashBaseColor * (1f + characterInfo.RadicalModeFlashIntensity * 0.8f),
                        characterInfo.RadicalModeFlashBaseColor * (1f + characterInfo.RadicalModeFlashIntensity),
                        characterInfo.RadicalModeFlashBaseColor * (1f + characterInfo.RadicalModeFlashIntensity * 0.8f),
                        characterInfo.RadicalModeFlashBaseColor * (1f + characterInfo.RadicalModeFlashIntensity * 0.6f),
                        characterInfo.RadicalModeFlashBaseColor * (1f + characterInfo.RadicalModeFlashIntensity * 0.4f),
                        characterInfo.RadicalModeFlashBaseColor *
                        (1f + characterInfo.RadicalModeFlashIntensity * 0.2f)
                    ]
                );
            }

            StartTintedFlashEffect(_radicalModeTintedFlashAnimation, TintedFlashFX.LoopType.Loop);
        }

        // Drops any buffered taunt input before the mode begins.
        ClearBackBuffer(ActionBackBuffers.Taunt);
        // The UltraRad status sets the timer to 9999 seconds, which leaves the mode running in
        // practice. Otherwise the game-wide radical mode length is used.
        _radicalModeTimer = HasStatusEffect(StatusEffectTypes.UltraRad)
            ? 9999f
            : GameSettings.Singleton.RadicalModeTime;
        // Leaves whatever state started radical mode, going to Idle on the ground or to Fall in
        // the air.
        if (IsOnGround)
        {
            _fsm.ChangeState((byte)PlayerStates.Idle);
        }
        else
        {
            _fsm.ChangeState((byte)PlayerStates.Fall);
        }
    }

    /// <summary>
    /// Same sequence as the other timed grab starters: broadcast PlayerGrabbed, build the damage
    /// info from the attacker now and keep it as pending, store the delay and count, then enter the
    /// reaction state. The state's entry code is expected to promote the pending result and derive
    /// the total duration from delay × count.
    /// </summary>
    public void StartLassoGrab(Enemy attacker, AttackStats attack, float delayBetweenApplyDamage,
        int damageApplicationCount)
    {
        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        _recurringDamageDelay = delayBetweenApplyDamage;
        _recurringDamageCount = damageApplicationCount;
        _fsm.ChangeState((byte)PlayerStates.LassoGrabReaction);
    }

    public void InterruptLassoGrab()
    {
        // Only acts if the player is still in the lasso reaction, so an interrupt arriving after
        // the reaction ended is ignored. The interrupted flag is reset before SelectMovementState
        // picks the next state.
        if (_fsm.IsInState((byte)PlayerStates.LassoGrabReaction))
        {
            _wasStateInterrupted = false;
            SelectMovementState();
        }
    }

    public void StartFrozenReaction(GameObject2d attacker, AttackStats attack, float delayBetweenApplyDamage,
        int damageApplicationCount, bool paradoxCrystalFreeze)
    {
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        // Clears only the CustomHurt bit by AND-ing with its complement; all other damage property
        // flags are kept.
        _pendingHitReceivedResult.DamageInfo.DamageProperties =
            _pendingHitReceivedResult.DamageInfo.DamageProperties & ~DamageFlag.CustomHurt;
        _recurringDamageDelay = delayBetweenApplyDamage;
        _recurringDamageCount = damageApplicationCount;
        // A paradox crystal freeze allows exactly one recurring hit:
        // UpdateGrabReactionRecurringDamage counts this value down and skips damage once it
        // reaches 0. The freeze itself still lasts for delay × count.
        if (paradoxCrystalFreeze)
        {
            int? hitsBeforeCleared;
            hitsBeforeCleared = 1;
            _recurringDamageHitsBeforeCleared = hitsBeforeCleared;
            _frozenCanBeHurtFromOutside = true;
            _frozenParadoxCrystal = true;
        }

        _fsm.ChangeState((byte)PlayerStates.FrozenReaction);
    }

    public void InterruptFrozenReaction()
    {
        // Ignored unless the player is still frozen.
        if (_fsm.IsInState((byte)PlayerStates.FrozenReaction))
        {
            _wasStateInterrupted = false;
            SelectMovementState();
        }
    }

    public void StartWhipGrab(Enemy attacker, AttackStats attack, float delayBetweenApplyDamage,
        int damageApplicationCount)
    {
        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        _recurringDamageDelay = delayBetweenApplyDamage;
        _recurringDamageCount = damageApplicationCount;
        _fsm.ChangeState((byte)PlayerStates.WhipGrabReaction);
    }

    public void InterruptWhipGrab()
    {
        if (_fsm.IsInState((byte)PlayerStates.WhipGrabReaction))
        {
            _wasStateInterrupted = false;
            SelectMovementState();
        }
    }

    public void StartSmallBiteGrab(Enemy attacker, AttackStats attack, float delayBetweenApplyDamage,
        int damageApplicationCount, bool isImmediateFromSpawn)
    {
        // Turns to face the attacker before the reaction state starts.
        Face(attacker);
        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        _recurringDamageDelay = delayBetweenApplyDamage;
        _recurringDamageCount = damageApplicationCount;
        // The immediate-from-spawn variant later stops StartGrabReactionRecurringDamage from
        // marking the grab instigator for replication.
        _smallBiteGrabType = isImmediateFromSpawn ? GrabType.SmallBiteImmediateFromSpawn : GrabType.SmallBite;
        _fsm.ChangeState((byte)PlayerStates.SmallBiteGrabReaction);
    }

    public void InterruptSmallBiteGrab()
    {
        // Unlike the other Interrupt methods, this one does not reset _wasStateInterrupted before
        // choosing a movement state.
        if (_fsm.IsInState((byte)PlayerStates.SmallBiteGrabReaction))
        {
            SelectMovementState();
        }
    }

    public void StartBigBiteGrab(Enemy attacker, AttackStats attack, float delayBetweenApplyDamage,
        int damageApplicationCount)
    {
        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        _recurringDamageDelay = delayBetweenApplyDamage;
        _recurringDamageCount = damageApplicationCount;
        // The bitten sound plays after the state change, and only when CharacterInfo is set.
        _fsm.ChangeState((byte)PlayerStates.BigBiteGrabReaction);
        if (CharacterInfo != null)
        {
            AudioManager.Singleton.PlaySound(CharacterInfo.BittenSound);
        }
    }

    public void InterruptBigBiteGrab()
    {
        // Big bite ends in Fall rather than a movement state, since the player may be off the
        // ground.
        if (_fsm.IsInState((byte)PlayerStates.BigBiteGrabReaction))
        {
            _fsm.ChangeState((byte)PlayerStates.Fall);
        }
    }

    public void StartPizzaMonsterBiteGrab(Enemy attacker, AttackStats attack, float delayBetweenApplyDamage,
        int damageApplicationCount)
    {
        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        _recurringDamageDelay = delayBetweenApplyDamage;
        _recurringDamageCount = damageApplicationCount;
        _fsm.ChangeState((byte)PlayerStates.PizzaMonsterBiteGrabReaction);
    }

    public void InterruptPizzaMonsterBiteGrab()
    {
        // Also ends in Fall when the reaction is still active.
        if (_fsm.IsInState((byte)PlayerStates.PizzaMonsterBiteGrabReaction))
        {
            _fsm.ChangeState((byte)PlayerStates.Fall);
        }
    }

    public void StartRatKingGrab(Enemy attacker, AttackStats attack, int swingCount)
    {
        // The swing count is stored on every instance. Only the authority sends it out so remote
        // copies swing the same number of times.
        _ratKingSwingCount = swingCount;
        if (HasAuthority)
        {
            SendMessage(this, (int)GameNetworkMessageType.PlayerReplicatedRatKingSwingCount,
                new IntNetworkMessageExtraInfo(_ratKingSwingCount));
        }

        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        // An infinite delay makes StartGrabReactionRecurringDamage set an infinite duration and a
        // timer that never reaches zero. No periodic damage is dealt and mashing is ignored. The
        // grab ends only through the Interrupt or PreEnd calls or when the instigator is lost.
        _recurringDamageDelay = float.PositiveInfinity;
        _recurringDamageCount = int.MaxValue;
        _fsm.ChangeState((byte)PlayerStates.RatKingGrabReaction);
        if (CharacterInfo != null)
        {
            AudioManager.Singleton.PlaySound(CharacterInfo.SwangAroundSound);
        }
    }

    public void InterruptRatKingGrab()
    {
        // Returns to Idle only if still held; otherwise nothing happens.
        if (_fsm.IsInState((byte)PlayerStates.RatKingGrabReaction))
        {
            _fsm.ChangeState((byte)PlayerStates.Idle);
        }
    }

    public void PreEndRatKingGrab()
    {
        // Clears the interrupted flag so that entering the end state is treated as a normal
        // finish.
        _wasStateInterrupted = false;
        _fsm.ChangeState((byte)PlayerStates.RatKingGrabReactionEnd);
    }

    /// <summary>
    /// Does not hurt immediately: the damage amount is resolved now against this player and kept
    /// for when the player lands. The result is written straight into the current slot, skipping
    /// the pending-to-current promotion.
    /// </summary>
    public void EndRatKingGrab(DamageInfoEx dmg)
    {
        _damageOnLand = true;
        _landDamage = dmg.GetDamage(this);
        _currentHitReceivedResult = new AttackResultEx(this, dmg);
    }

    public void StartSuperShredderGrab(Enemy attacker, AttackStats attack)
    {
        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        // Like the rat king grab, an infinite delay and maximum count mean no timed damage and no
        // mash escape.
        _recurringDamageDelay = float.PositiveInfinity;
        _recurringDamageCount = int.MaxValue;
        _fsm.ChangeState((byte)PlayerStates.SuperShredderGrabReaction);
        if (CharacterInfo != null)
        {
            AudioManager.Singleton.PlaySound(CharacterInfo.SwangAroundSound);
        }
    }

    public void InterruptSuperShredderGrab()
    {
        // Falls back to Idle only when the reaction is still active.
        if (_fsm.IsInState((byte)PlayerStates.SuperShredderGrabReaction))
        {
            _fsm.ChangeState((byte)PlayerStates.Idle);
        }
    }

    public void EndSuperShredderGrab(DamageInfoEx dmg)
    {
        // Stores the damage to apply on landing, resolved now against this player, in the same way
        // as EndRatKingGrab.
        _damageOnLand = true;
        _landDamage = dmg.GetDamage(this);
        _currentHitReceivedResult = new AttackResultEx(this, dmg);
    }

    public void StartMouserModel3Grab(Enemy attacker, AttackStats attack, int swingCount)
    {
        // Reuses the rat king swing count field and network message, so both grabs share
        // replication.
        _ratKingSwingCount = swingCount;
        if (HasAuthority)
        {
            SendMessage(this, (int)GameNetworkMessageType.PlayerReplicatedRatKingSwingCount,
                new IntNetworkMessageExtraInfo(_ratKingSwingCount));
        }

        SendMessageAll((int)GameMessageType.PlayerGrabbed, null);
        _pendingHitReceivedResult = new AttackResultEx(this, attack.GenerateDamageInfo(attacker));
        _recurringDamageDelay = float.PositiveInfinity;
        _recurringDamageCount = int.MaxValue;
        _fsm.ChangeState((byte)PlayerStates.MouserModel3GrabReaction);
        if (CharacterInfo != null)
        {
            AudioManager.Singleton.PlaySound(CharacterInfo.SwangAroundSound);
        }
    }

    public void StartMouserModel3Swing()
    {
        // Needs a known instigator and the matching state. It snaps the player to the instigator's
        // position, offset 0.1 along negative Y, before the swing wind-up animation.
        if (_grabInstigator != null && _fsm.IsInState((byte)PlayerStates.MouserModel3GrabReaction))
        {
            Position = _grabInstigator.Position - Vector3.UnitY * 0.1f;
            PlayAnimation("SwingingChargeGrabAntic");
        }
    }

    public void InterruptMouserModel3Grab()
    {
        // Ignored unless the player is still held.
        if (_fsm.IsInState((byte)PlayerStates.MouserModel3GrabReaction))
        {
            _fsm.ChangeState((byte)PlayerStates.Idle);
        }
    }

    public void PreEndMouserModel3Grab()
    {
        // Clears the interrupted flag before entering the end state, as in PreEndRatKingGrab.
        _wasStateInterrupted = false;
        _fsm.ChangeState((byte)PlayerStates.MouserModel3GrabReactionEnd);
    }

    public void EndMouserModel3Grab(DamageInfoEx dmg)
    {
        // Damage is resolved now and applied on landing.
        _damageOnLand = true;
        _landDamage = dmg.GetDamage(this);
        _currentHitReceivedResult = new AttackResultEx(this, dmg);
    }

    private void StartGrabReactionRecurringDamage(GrabType grabType, bool removeGravity = true)
    {
        // Only the authority promotes the pending hit result to current and marks it for
        // replication. Other instances get the current result from the network.
        if (HasAuthority)
        {
            _currentHitReceivedResult = _pendingHitReceivedResult;
            _replicateCurrentHitReceivedResult = true;
        }

        // By default all motion stops while held. Passing false keeps gravity on the Z axis so the
        // player can fall during the reaction.
        if (removeGravity)
        {
            BodyComponent.Displacement.ResetSpeed();
        }
        else
        {
            BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GravityAcceleration;
            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
        }

        if (HasAuthority)
        {
            _grabInstigator = _currentHitReceivedResult?.Instigator as Character;
            _grabReactionType = grabType;
            _replicateGrabInstigator = grabType != GrabType.SmallBiteImmediateFromSpawn;
            // Example: delay 0.5 s and count 4 give a 2 s reaction. An infinite delay gives an
            // infinite duration.
            _grabReactionDuration = float.IsInfinity(_recurringDamageDelay)
                ? float.PositiveInfinity
                : _recurringDamageDelay * _recurringDamageCount;
            // Caps how much mashing can shorten the reaction. Example: a 2 s duration with a
            // minimum length factor of 0.25 lets at most 1.5 s be removed, so at least 0.5 s
            // remains.
            _grabReactionDurationMaxTimeRemoved = _grabReactionDuration *
                                                  (1f - GameSettings.Singleton.GrabReactionMinimumLengthFactor);
            // The first hit lands one full delay after the grab starts, not immediately.
            _recurringDamageTimer = _recurringDamageDelay;
            _grabReactionDurationTimeRemoved = 0f;
            // A large start value keeps the mash-animation revert at the end of
            // UpdateGrabReactionRecurringDamage from firing until a press sets this timer to 0.5.
            _grabReactionAlternateAnimTimer = 9999f;
        }
    }

    public void SetGrabReactionPosition(Vector3 position)
    {
        // Ignored outside grab reaction states.
        if (IsInStateGrabReaction)
        {
            _localTimer = 5f;
            Position = ParisMath.WithY(position, position.Y + 0.001f);
        }
    }


    /// <summary>
    /// Returns KO when this tick's damage killed a player who was alive before it. Returns
    /// EndedByPlayer when the duration runs out, or, for non-frozen grabs, when the instigator is
    /// missing, KO or inactive. Returns None otherwise. Damage ticks run on every instance, but the
    /// duration and escape logic run only on the authority.
    /// </summary>
    private GrabReactionRecurringDamageResult UpdateGrabReactionRecurringDamage(float deltaTime, bool doDamage = true)
    {
        if (doDamage)
        {
            _recurringDamageTimer -= deltaTime;
            if (_recurringDamageTimer <= 0f)
            {
                // The delay is added rather than assigned so leftover time carries over. Example:
                // delay 0.5, timer 0.02, delta 0.05 gives −0.03, which becomes 0.47. At most one
                // hit is applied per call, even if delta exceeds the delay.
                _recurringDamageTimer += _recurringDamageDelay;
                bool wasAlive = !IsDead;
                DamageInfo damageInfo = _currentHitReceivedResult?.DamageInfo;
                // A null hit count means unlimited hits. A count of 0 skips the damage but still
                // keeps the tick timing.
                if (!_recurringDamageHitsBeforeCleared.HasValue || _recurringDamageHitsBeforeCleared.Value > 0)
                {
                    if (damageInfo != null)
                    {
                        // CanBeHurt is forced on only for this hit and then restored, so the
                        // grab's damage lands even if the reaction state made the player
                        // unhurtable.
                        bool previousCanBeHurt = CanBeHurt;
                        CanBeHurt = true;
                        Hurt(damageInfo);
                        CanBeHurt = previousCanBeHurt;
                        // The count drops only when a hit was actually applied. Example: a paradox
                        // crystal freeze goes from 1 to 0 after its first hit.
                        if (_recurringDamageHitsBeforeCleared.HasValue)
                        {
                            Player player = this;
                            int? hitsLeft = _recurringDamageHitsBeforeCleared;

                            player._recurringDamageHitsBeforeCleared =
                                hitsLeft.HasValue ? new int?(hitsLeft.GetValueOrDefault() - 1) : default;
                        }
                    }
                }

                // Checking wasAlive means KO is reported only on the tick that caused the death.
                if (IsDead && wasAlive)
                {
                    return GrabReactionRecurringDamageResult.KO;
                }
            }
        }

        if (HasAuthority)
        {
            _grabReactionDuration -= deltaTime;
            // Frozen reactions have no instigator to lose, so only their duration can end them.
            if (_grabReactionDuration <= 0f || (_grabReactionType != GrabType.Frozen && (_grabInstigator == null ||
                (_grabInstigator.IsKO || !_grabInstigator.Active))))
            {
                return GrabReactionRecurringDamageResult.EndedByPlayer;
            }

            // Infinite grabs ignore mashing. Each fresh press starts a 0.5 s alternate-animation
            // window and swaps to the matching mash animation. Animations already in a mash, or
            // the mothermauser start, are left alone, and any other animation gets a shake
            // instead.
            if (!float.IsInfinity(_grabReactionDuration) &&
                (IsJustTriggered(Controller.AttackAction) || IsJustTriggered(Controller.JumpAction) ||
                 IsJustTriggered(Controller.SpecialAttackAction) || IsJustTriggered(Controller.BackflipAction)))
            {
                _grabReactionAlternateAnimTimer = 0.5f;
                switch (Animator.CurrentAnimationName)
                {
                    case "GrabbedMauser":
                        // The mauser mash also changes the instigator's animation. This relies on
                        // _grabInstigator being set, which the check above guarantees for
                        // non-frozen grabs.
                        _grabInstigator.PlayAnimation("GrabMash");
                        PlayAnimation("GrabbedMauserMash");
                        break;
                    case "GrabbedMothermauserLoop":
                        PlayAnimation("GrabbedMothermauserMash");
                        break;
                    case "HeldLasso":
                        PlayAnimation("HeldLassoMash");
                        break;
                    case "HeldLassoMash":
                    case "GrabbedMauserMash":
                    case "GrabbedMothermauserStart":
                    case "GrabbedMothermauserMash":
                        break;
                    default:
                        StartShake(GameSettings.Singleton.GrabReactionShakeDuration,
                            GameSettings.Singleton.GrabReactionShakeFrequency,
                            GameSettings.Singleton.GrabReactionShakeAmplitude);
                        break;
                }

                // In this escape mode every press removes a fixed amount. The cap is checked
                // before adding, so the last press can exceed it. Example: cap 1.5, 1.4 already
                // removed, 0.3 per press gives 1.7.
                if (SettingsSaveGame.StaticGrabEscapeType &&
                    _grabReactionDurationTimeRemoved < _grabReactionDurationMaxTimeRemoved)
                {
                    _grabReactionDurationTimeRemoved +=
                        GameSettings.Singleton.GrabReactionLengthReductionPerInput;
                    _grabReactionDuration -= GameSettings.Singleton.GrabReactionLengthReductionPerInput;
                }
            }

            // In the other escape mode, holding a button removes time continuously, one delta per
            // frame, up to the cap. Touch controls accept a wider set of actions, including jump
            // attack and taunt.
            if (!SettingsSaveGame.StaticGrabEscapeType && !float.IsInfinity(_grabReactionDuration) &&
                _grabReactionAlternateAnimTimer < 9999f)
            {
                if ((Controller.GetControllerType() != ParisInputType.Touch &&
                     (IsTriggered(Controller.AttackAction) || IsTriggered(Controller.JumpAction) ||
                      IsTriggered(Controller.SpecialAttackAction) ||
                      IsTriggered(Controller.BackflipAction))) || (Controller.GetControllerType() ==
                                                                   ParisInputType.Touch &&
                                                                   (IsTriggered(Controller.JumpAttackAction) ||
                                                                    IsTriggered(Controller.JumpAction) ||
                                                                    IsTriggered(Controller.SpecialAttackAction) ||
                                                                    IsTriggered(Controller.BackflipAction) ||
                                                                    IsTriggered(Controller.AttackAction) ||
                                                                    IsTriggered(Controller.TauntAction))))
                {
                    // Adding delta here cancels the decrement below, so the mash animation stays
                    // on while a button is held.
                    _grabReactionAlternateAnimTimer += deltaTime;
                    if (_grabReactionDurationTimeRemoved < _grabReactionDurationMaxTimeRemoved)
                    {
                        _grabReactionDurationTimeRemoved += deltaTime;
                        _grabReactionDuration -= deltaTime;
                    }
                }
            }

            _grabReactionAlternateAnimTimer -= deltaTime;
            // When the window expires, mash animations return to their base loops; the mauser case
            // also restores the instigator's grab animation.
            if (_grabReactionAlternateAnimTimer <= 0f)
            {
                switch (base.Animator.CurrentAnimationName)
                {
                    case "GrabbedMauserMash":
                        _grabInstigator.PlayAnimation("Grab");
                        PlayAnimation("GrabbedMauser");
                        break;
                    case "GrabbedMothermauserMash":
                        PlayAnimation("GrabbedMothermauserLoop");
                        break;
                    case "HeldLassoMash":
                        PlayAnimation("HeldLasso");
                        break;
                }
            }
        }

        return GrabReactionRecurringDamageResult.None;
    }

    private void EndGrabReactionRecurringDamage()
    {
        // Only the damage authority clears the instigator. The hit result and remaining-hit count
        // are cleared on every instance so no leftover damage applies to a later grab.
        if (HasDamageAuthority)
        {
            _grabInstigator = null;
            _replicateGrabInstigator = false;
        }

        _currentHitReceivedResult = null;
        _replicateCurrentHitReceivedResult = false;
        _recurringDamageHitsBeforeCleared = null;
    }

    private void UpdateNinjaPowerStacks()
    {
        // Without player info there is no NP value to check.
        if (_pInfo == null)
        {
            return;
        }

        // At the maximum stack count NP is held at 0, so no further power builds up.
        if (NinjaPowerStackCount == MaxNPStacks)
        {
            _pInfo.NP = 0;
            return;
        }

        // At most one stack is gained per call, and overflow carries into NP unless the last stack
        // was just filled. Example: MaxNP 100, NP 230, one stack → two stacks and NP 130; the next
        // call gives three stacks and NP 0 if the maximum is three.
        if (_pInfo.NP >= MaxNP)
        {
            NinjaPowerStackCount++;
            if (NinjaPowerStackCount == MaxNPStacks)
            {
                _pInfo.NP = 0;
            }
            else
            {
                _pInfo.NP -= MaxNP;
            }

            StartNinjaPowerGainFX();
        }
    }

    private void StartNinjaPowerGainFX()
    {
        PInfo.Controller?.SetRumble(RumbleLevel.Light, 0.2f);
        // One sound per stack level; any count above 2 uses the third bar's sound.
        switch (NinjaPowerStackCount)
        {
            case 1:
                AudioManager.Singleton.PlaySound(NinjaPowerBar1FilledSound);
                break;
            case 2:
                AudioManager.Singleton.PlaySound(NinjaPowerBar2FilledSound);
                break;
            default:
                AudioManager.Singleton.PlaySound(NinjaPowerBar3FilledSound);
                break;
        }

        PInfo.Controller?.SetRumble(RumbleLevel.Light, 0.2f);
        AudioManager.Singleton.PlaySound(NinjaPowerBar1FilledSound);
        // The flash spawns a quarter of the visibility zone's height above the player's Z and is
        // nudged 0.01 along Y. It is linked to the player and flipped to match the player's
        // facing.
        Vector3 position = ParisMath.WithZ(Position, Position.Z + GetVisibilityZone().Height / 4);
        position.Y += 0.01f;
        _ninjaPowerFlashFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.NinjaPowerFlashFXPath,
            position);
        _ninjaPowerFlashFX.HorizontalFlipped = HorizontalFlipped;
        _ninjaPowerFlashFX.Link = this;
        // The per-character flash animation name and tint need CharacterInfo. Without it the
        // pooled FX plays whatever animation it spawned with.
        if (CharacterInfo != null)
        {
            _ninjaPowerFlashFX.PlayAnimation("Ninjapowerflash" + CharacterInfo.InternalName);
            StartTintedFlashEffect(CharacterInfo.NinjaPowerGainFlash, TintedFlashFX.LoopType.PlayOnce);
        }
    }

    /// <summary>
    /// The body animation is stopped and the overlay animator plays the lightmote in its place. The
    /// lightmote starts at the player's position with no speed. A 2 s failsafe bounds the later
    /// flight toward the portal.
    /// </summary>
    public void StartSurvivalGameOver()
    {
        _playerSpawnIDShowTimer = 4f;
        StopAnimation();
        PlayOverlayAnimation("LightmoteStart");
        BodyComponent.Displacement.ResetSpeed();
        _survivalGameOverLightmoteAnimatorPosition = Position;
        _survivalGameOverLightmoteSpeed = Vector3.Zero;
        IsSurvivalGameOverActive = true;
        AudioManager.Singleton.PlaySound(SURVIVAL_GAME_OVER_LIGHTMOTE_START_SND);
        _survivalGameOverLightmoteFailsafeTimer = 2f;
    }

    /// <summary>
    /// Returns false once the overlay is hidden or the flight has ended, and true while it
    /// continues; callers should keep calling it each frame until it returns false. The failsafe
    /// counts down before the visibility check, but it is only acted on during the loop phase.
    /// </summary>
    public bool UpdateSurvivalGameOver(float deltaTime, SurvivalPortal portal, Vector3 portalPos)
    {
        _survivalGameOverLightmoteFailsafeTimer -= deltaTime;
        if (!_overlayAnimator.Visible)
        {
            return false;
        }

        // Start phase: once the start animation finishes, the mote switches to its loop, launches
        // up Z at 55 units/s and spawns a trail particle effect at its position.
        if (_overlayAnimator.Finished && _overlayAnimator.CurrentAnimationName == "LightmoteStart")
        {
            PlayOverlayAnimation("LightmoteLoop");
            _survivalGameOverLightmoteSpeed = Vector3.UnitZ * 55f;
            _survivalGameOverLightmoteFX =
                (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(
                    "FX\\SurvivalGameOverPlayerLightmoteTrail", _survivalGameOverLightmoteAnimatorPosition);
        }
        else if (_overlayAnimator.CurrentAnimationName == "LightmoteLoop")
        {
            // Steering is half a unit vector toward the portal. The angle between it and the
            // current velocity is measured on their 2D projections before the velocity is updated.
            Vector3 steering = ParisMath.NormalizedOrZero(portalPos - _survivalGameOverLightmoteAnimatorPosition) * 0.5f;
            float headingAngle =
                ParisMath.AngleBetween(ParisMath.ToVector2(steering),
                    ParisMath.ToVector2(ParisMath.NormalizedOrZero(_survivalGameOverLightmoteSpeed)));
            // Adds 10 units/s of speed toward the portal on every call; the step is not scaled by
            // deltaTime.
            _survivalGameOverLightmoteSpeed += steering * 20f;
            // The flight ends when the portal lies more than 0.9π (162°) away from the direction
            // of travel, or when the failsafe expires. The portal flashes if one was given.
            if (global::System.Math.Abs(headingAngle) > (float)global::System.Math.PI * 0.9f ||
                _survivalGameOverLightmoteFailsafeTimer <= 0f)
            {
                portal?.Flash();
                StopSurvivalGameOver();
                return false;
            }
        }

        // Moves the overlay and trail together with the mote by speed × delta.
        _survivalGameOverLightmoteAnimatorPosition += _survivalGameOverLightmoteSpeed * deltaTime;
        _overlayAnimator.SetPosition(_survivalGameOverLightmoteAnimatorPosition);
        if (_survivalGameOverLightmoteFX != null)
        {
            _survivalGameOverLightmoteFX.Position = _survivalGameOverLightmoteAnimatorPosition;
        }

        return true;
    }

    public void RenderSurvivalGameOver(float priority)
    {
        if (_overlayAnimator.Visible)
        {
            // The overlay copies the main animator's texture ID and draws 1e-5 below the player's
            // render priority.
            _overlayAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
            _overlayAnimator.Render(GetRenderPriority() - 1E-05f);
        }
    }

    public void StopSurvivalGameOver()
    {
        // Puts the overlay back on the player and stops it, hides the shadow, stops the trail's
        // emitters and drops the trail reference.
        _overlayAnimator.SetPosition(Position);
        _overlayAnimator.Stop();
        ToggleShadow(false);
        _survivalGameOverLightmoteFX?.StopEmitters();
        _survivalGameOverLightmoteFX = null;
    }

    /// <summary>
    /// Fields must be read in exactly the order and encoding the writer used, or every later read
    /// is misaligned. Optional fields are each prefixed by a presence bool. When that bool is false
    /// the field keeps its previous value rather than being cleared.
    /// </summary>
    public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
    {
        NP = packetReader.ReadByte();
        NinjaPowerStackCount = packetReader.ReadByte();
        if (ReplicateController && !forGameSync)
        {
            Controller.ReadPacket(packetReader);
        }

        // GrabAbortTarget
        bool packetHasGrabAbortTarget = packetReader.ReadBoolean();
        if (packetHasGrabAbortTarget)
        {
            // This is a direct cast, unlike the `as` casts below, so an object that is not a
            // Character throws InvalidCastException instead of giving null.
            _grabAbortTarget = (Character)NetworkHelper.ReadGORef(packetReader);
        }

        // TubularSpinPlayerToThrow
        bool packetHasTubularSpinPlayerToThrow = packetReader.ReadBoolean();
        if (packetHasTubularSpinPlayerToThrow)
        {
            _tubularSpinPlayerToThrow = NetworkHelper.ReadGORef(packetReader) as Player;
        }

        // TubularSpinThrownPartner
        bool packetHasTubularSpinThrownPartner = packetReader.ReadBoolean();
        if (packetHasTubularSpinThrownPartner)
        {
            _tubularSpinThrownPartner = NetworkHelper.ReadGORef(packetReader) as Player;
        }

        // CheerUpTarget
        bool packetHasCheerUpTarget = packetReader.ReadBoolean();
        if (packetHasCheerUpTarget)
        {
            _cheerUpTarget = NetworkHelper.ReadGORef(packetReader) as Player;
        }

        // Grab Reaction
        bool packetHasGrabReactionData = packetReader.ReadBoolean();
        // The grab block restores the recurring-damage settings and hit count and clears the
        // instigator on this instance.
        if (packetHasGrabReactionData)
        {
            _recurringDamageDelay = packetReader.ReadSingle();
            _recurringDamageCount = packetReader.ReadInt32();
            bool hasHitsBeforeCleared = packetReader.ReadBoolean();
            if (hasHitsBeforeCleared)
            {
                _recurringDamageHitsBeforeCleared = packetReader.ReadInt32();
            }
            else
            {
                _recurringDamageHitsBeforeCleared = null;
            }

            _frozenCanBeHurtFromOutside = packetReader.ReadBoolean();
            _frozenParadoxCrystal = packetReader.ReadBoolean();
            _grabInstigator = null;
        }

        // Pending mutation attack
        bool packetHasPendingCharacterAttack = packetReader.ReadBoolean();
        if (packetHasPendingCharacterAttack)
        {
            // The attack ID is always consumed to keep the stream aligned. It starts an attack
            // only when a mutation is applied and the ID resolves to a PlayerAttackStats.
            int attackId = packetReader.ReadInt32();
            var attack = AttackList.Singleton.GetAttack(attackId) as PlayerAttackStats;
            if (IsMutationApplied && attack != null)
            {
                _mutation.StartAttack(attack);
            }
        }

        CounterThreatActive = packetReader.ReadBoolean();
        // The timer and hint are only sent while the counter threat is active; otherwise they keep
        // their old values.
        if (CounterThreatActive)
        {
            CounterThreatTimer = packetReader.ReadSingle();
            CounterThreatDamageHint = packetReader.ReadByte();
        }

        if (forGameSync)
        {
            // Full game sync also carries room exit progress. SetupRoomExitStep then rebuilds that
            // step from the restored values, and X boundary collision is turned off.
            _roomExitStartTimer = packetReader.ReadSingle();
            _currentRoomExit = NetworkHelper.ReadGORef(packetReader) as RoomExit;
            _roomExitStep = packetReader.ReadInt32();
            _roomExitTarget = NetworkHelper.ReadVector2(packetReader);
            _mutationWasRecognizedState = packetReader.ReadBoolean();
            SetupRoomExitStep();
            BodyComponent.CollideWithBoundaryX = false;
        }

        // The mutation packet is read only after the base read succeeds. A failed base read
        // returns false without reading it, and a failed mutation read returns false at once.
        bool baseReadSucceeded = base.ReadPacket(packetReader, forGameSync);
        if (baseReadSucceeded && !PlayerMutation.ReadMutationPacket(_mutation, packetReader, forGameSync))
        {
            return false;
        }

        // The intermediate position is set to the newly read position unless the mutation read
        // failed.
        BodyComponent.IntermediatePosition = Position;
        return baseReadSucceeded;
    }
}
