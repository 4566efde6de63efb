/*
 * Handles the player's reactions to special grabs, freezing, burning, squishing and knockdown
 * falls, each written as a state callback that branches on the FSM step it is given. The
 * Constructor step sets up the animation, hit immunity, position and timers. Tick advances the
 * timers and animations and chooses the next state, and Destructor restores the flags the
 * Constructor changed. Most grab reactions share _grabInstigator, _specialGrabInstigator,
 * _wasStateInterrupted and _localTimer, and bracket their work between
 * StartGrabReactionRecurringDamage and EndGrabReactionRecurringDamage. Burnt and squished
 * reactions instead derive their length from the received hit's HurtDuration scaled by
 * HurtDurationFactor.
 */
using System.Runtime.CompilerServices;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Cutscenes;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.Gameplay;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.System;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, IObjectWithBodyComponent, IGameObject, IAnimatedGameObject, ITrigger3DActivator, IHealthBlink
    {
        /// <summary>
        /// The pizza monster grab lasts at most 5 seconds of _localTimer. On the authority side it
        /// deals periodic damage every _recurringDamageDelay seconds and can end early through KO
        /// or through the player escaping, which calls InterruptPizzaMonsterBiteGrab.
        /// </summary>
        public void StatePizzaMonsterBiteGrabReaction(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Opens the recurring-damage tracking that Tick polls through
                    // UpdateGrabReactionRecurringDamage; the Destructor closes it with
                    // EndGrabReactionRecurringDamage on every exit path.
                    StartGrabReactionRecurringDamage(Character.GrabType.PizzaMonster, true);
                    PlayAnimation("GrabbedPizzamonster");
                    // Outside hits are blocked for the whole grab; Tick opens CanBeHurt only for
                    // the instant of its own periodic Hurt call.
                    CanBeHurt = false;
                    // The cast yields null when the instigator doesn't implement
                    // ISpecialGrabInstigator, and the Destructor then skips the interrupt
                    // notification.
                    _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;

                    if (_grabInstigator != null)
                    {
                        // Taking the opposite of the instigator's flip makes the player face the
                        // one holding it.
                        HorizontalFlipped = !_grabInstigator.HorizontalFlipped;
                    }

                    // This method never clears the flag, so the Destructor sends the interrupt
                    // notification unless the flag is reset before the state ends.
                    _wasStateInterrupted = true;
                    // The prompt shows mashing or holding depending on the saved grab-escape
                    // setting; the Destructor hides it again.
                    _buttonMashAnim.Play(SettingsSaveGame.StaticGrabEscapeType ? "Buttonmash" : "Buttonhold");
                    // A hard cap on the grab: when it runs out, Tick returns to a movement state
                    // even if the player never escaped.
                    _localTimer = 5f;
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    // Grab updating runs on every instance, while damage and escape results are
                    // handled only where HasAuthority is true.
                    UpdateGrabReaction(deltaTime);
                    _localTimer -= deltaTime;

                    if (_localTimer <= 0f)
                    {
                        SelectMovementState();
                        break;
                    }
                    else if (HasAuthority)
                    {
                        // The periodic damage is counted down only on the authority side, so the
                        // Hurt call is made once rather than on every copy of the player.
                        _recurringDamageTimer -= deltaTime;

                        if (_recurringDamageTimer <= 0f)
                        {
                            // Adding the delay instead of resetting to it carries any overshoot
                            // forward: with a delay of 0.5 and a timer at -0.02, the next hit
                            // comes 0.48 seconds later, which keeps the average period at 0.5.
                            _recurringDamageTimer += _recurringDamageDelay;
                            
                            // CanBeHurt is opened just around Hurt so this damage lands while
                            // other hits stay blocked, and wasAlive is read first so only a death
                            // caused by this tick triggers KO.
                            CanBeHurt = true;
                            bool wasAlive = !IsDead;
                            // Reuses the damage info of the hit last received; the
                            // null-conditional passes null when there is no current hit result.
                            Hurt(_currentHitReceivedResult?.DamageInfo);
                            CanBeHurt = false;

                            if (IsDead && wasAlive)
                            {
                                _fsm.ChangeState((byte)PlayerStates.KO);
                                break;
                            }
                        }

                        // Only the KO and EndedByPlayer results change anything; any other result
                        // keeps the grab running.
                        switch (UpdateGrabReactionRecurringDamage(deltaTime))
                        {
                            case GrabReactionRecurringDamageResult.KO:
                                _fsm.ChangeState((byte)PlayerStates.KO);
                                break;

                            case GrabReactionRecurringDamageResult.EndedByPlayer:
                                InterruptPizzaMonsterBiteGrab();
                                break;
                        }
                    }

                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    // The prompt is hidden on every exit, including KO and the timeout.
                    _buttonMashAnim.Visible = false;
                    CanBeHurt = true;
                    
                    // Only the authority side, or a player leaving the game, reports the release
                    // to the instigator, so copies without authority never send it.
                    if (HasAuthority || IsLeavingGame)
                    {
                        if (_wasStateInterrupted)
                        {
                            // Checking Active keeps the callback off an instigator that has
                            // already been deactivated.
                            if (_specialGrabInstigator != null && _specialGrabInstigator.GameObject.Active)
                            {
                                _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
                            }
                        }

                    }

                    // These clean-up steps run regardless of authority, so every copy drops the
                    // cached reference and ends the recurring-damage tracking.
                    _specialGrabInstigator = null;
                    EndGrabReactionRecurringDamage();
                    break;
                }
            }
        }
        
        /// <summary>
        /// The rat king grab pins the player onto the instigator with body ticking disabled and
        /// plays an antic followed by a loop. It ends after _ratKingSwingCount seconds or when the
        /// player escapes, and no periodic damage is dealt in Tick.
        /// </summary>
        public void StateRatKingGrabReaction(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    StartGrabReactionRecurringDamage(Character.GrabType.RatKingSwingingCharge, true);
                    // Turning off tick-driven movement keeps the position set below from being
                    // moved by the body; the Destructor turns it back on.
                    BodyComponent.IsMovedByTick = false;

                    if (_grabInstigator != null)
                    {
                        Face(_grabInstigator);
                        PlayAnimation("SwingingChargeGrabAntic");

                        // Snaps the player onto the instigator, 0.001 higher on Y and with speed
                        // cleared; the super shredder grab uses the same offset with the opposite
                        // sign.
                        Position = _grabInstigator.Position.WithY(_grabInstigator.Position.Y + 1.0e-3f);
                        BodyComponent.Displacement.ResetSpeed();
                    }

                    CanBeHurt = false;
                    _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;
                    _wasStateInterrupted = true;
                    // The timer is reduced by deltaTime, so _ratKingSwingCount is treated as
                    // seconds here: a value of 3 ends the grab after 3 seconds.
                    _localTimer = _ratKingSwingCount;
                    
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    UpdateGrabReaction(deltaTime);
                    _localTimer -= deltaTime;

                    if (_localTimer <= 0f)
                    {
                        SelectMovementState();
                        break;
                    }

                    // Called with zero elapsed time, and only EndedByPlayer is acted on, so a KO
                    // result from the helper never leads to the KO state here.
                    if (UpdateGrabReactionRecurringDamage(0f) == GrabReactionRecurringDamageResult.EndedByPlayer)
                    {
                        SelectMovementState();
                        break;
                    }

                    // Moves from the antic to the grab animation once, when the antic finishes.
                    if (Animator.Finished &&
                        Animator.CurrentAnimationName == "SwingingChargeGrabAntic")
                    {
                        PlayAnimation("SwingingChargeGrab");
                    }
                    
                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    // Restores tick-driven movement before the notification and clean-up, which
                    // mirror the other grab reactions.
                    BodyComponent.IsMovedByTick = true;
                    CanBeHurt = true;

                    if (HasAuthority || IsLeavingGame)
                    {
                        if (_wasStateInterrupted)
                        {
                            if (_specialGrabInstigator != null &&
                                _specialGrabInstigator.GameObject.Active)
                            {
                                _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
                            }
                        }
                    }

                    _specialGrabInstigator = null;
                    EndGrabReactionRecurringDamage();
                    break;
                }
            }
        }

        /// <summary>
        /// Follows the rat king grab with an end animation while the player is immune to hits. The
        /// only exit is the 5-second timer, not the end of the animation.
        /// </summary>
        public void StateRatKingGrabReactionEnd(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    CanBeHurt = false;

                    PlayAnimation("SwingingChargeGrabEnd");
                    // Moves the player 0.1 toward negative Y once on entry; the Destructor does
                    // not move it back.
                    Position -= new Vector3(0f, 0.1f, 0f);
                    _localTimer = 5f;
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    _localTimer -= deltaTime;

                    if (_localTimer <= 0f)
                    {
                        SelectMovementState();
                        break;
                    }

                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;
                    break;
                }
            }
        }

        /// <summary>
        /// The super shredder face grab keeps the player glued to the instigator every tick, 0.001
        /// lower on Y. It ends through the 5-second timer or a player escape, and a ParadoxShredder
        /// instigator picks the crystal animation.
        /// </summary>
        public void StateSuperShredderGrabReaction(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    StartGrabReactionRecurringDamage(Character.GrabType.SuperShredderGrab, true);

                    if (_grabInstigator != null)
                    {
                        HorizontalFlipped = !_grabInstigator.HorizontalFlipped;

                        // The variant is chosen by the instigator's runtime type, not by any grab
                        // setting.
                        bool isParadoxShredderInvert = _grabInstigator is ParadoxShredder;
                        PlayAnimation(isParadoxShredderInvert ? "FacegrabbedCrystal" : "Facegrabbed");
                        
                        // Speed is cleared along with the snap so no leftover velocity carries the
                        // player away from the hold point.
                        Position = _grabInstigator.Position.WithY(_grabInstigator.Position.Y - 1.0e-3f);
                        BodyComponent.Displacement.ResetSpeed();
                    }
                    
                    CanBeHurt = false;
                    _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;
                    _wasStateInterrupted = true;
                    _localTimer = 5f;
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    UpdateGrabReaction(deltaTime);

                    if (_grabInstigator != null)
                    {
                        // Re-snapping every tick makes the player follow an instigator that moves
                        // during the grab.
                        Position = _grabInstigator.Position.WithY(_grabInstigator.Position.Y - 1.0e-3f);
                    }
                    
                    _localTimer -= deltaTime;

                    if (_localTimer <= 0f)
                    {
                        SelectMovementState();
                        break;
                    }

                    // As in the rat king grab, zero elapsed time is passed and only the player's
                    // escape ends the state early.
                    if (UpdateGrabReactionRecurringDamage(0f) == GrabReactionRecurringDamageResult.EndedByPlayer)
                    {
                        SelectMovementState();
                        break;
                    }

                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;

                    if (HasAuthority || IsLeavingGame)
                    {
                        if (_wasStateInterrupted)
                        {
                            if (_specialGrabInstigator != null &&
                                _specialGrabInstigator.GameObject.Active)
                            {
                                _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
                            }
                        }
                    }

                    _specialGrabInstigator = null;
                    
                    // When the FSM is heading into Thrown, the recurring-damage tracking is left
                    // running into that state; any other next state ends it here.
                    if (_fsm.NextState != (byte)PlayerStates.Thrown)
                    {
                        EndGrabReactionRecurringDamage();
                    }
                    
                    break;
                }
            }
        }
        
        // MouserModel3GrabReaction
        public void StateMouserModel3GrabReaction(FSM.StateStep stateStep, float deltaTime)
        {
            // The mouser grab places the player at the tip of the mouser's arm only when the
            // instigator is a MouserModel3. For example, a mouser at X 500 with
            // ArmsCurrentTileLength 100 and HorizontalValue 1 puts the player at X 664, 0.1 lower
            // on Y. Like the other grabs, it ends through the 5-second timer or a player escape.
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    StartGrabReactionRecurringDamage(Character.GrabType.MouserModel3SwingingCharge, true);

                    if (_grabInstigator != null && _grabInstigator is MouserModel3)
                    {
                        Face(_grabInstigator);
                        PlayAnimation("Grabbedm3");

                        MouserModel3 mouserRef = _grabInstigator as MouserModel3;
                        Position = mouserRef.Position + Vector3.UnitX * mouserRef.ArmsCurrentTileLength + new Vector3(64f * mouserRef.HorizontalValue, -0.1f, 0f);
                        // The mouser is told about the grab only here at entry; Tick only
                        // repositions.
                        mouserRef.OnGrabbedPlayer(this);
                        BodyComponent.Displacement.ResetSpeed();
                    }

                    // Starts syncing the player's animation to the instigator; Tick advances that
                    // sync only while the current animation is SwingingChargeGrabAntic.
                    StartSyncedReactionInstigatorAnimSync();

                    CanBeHurt = false;
                    _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;
                    _wasStateInterrupted = true;
                    _localTimer = 5f;
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    UpdateGrabReaction(deltaTime);

                    if (Animator.CurrentAnimationName == "SwingingChargeGrabAntic")
                    {
                        UpdateSyncedReactionInstigatorAnimSync(_grabInstigator, deltaTime);
                    }
                    
                    _localTimer -= deltaTime;

                    if (_localTimer <= 0f)
                    {
                        SelectMovementState();
                        break;
                    }

                    if (UpdateGrabReactionRecurringDamage(0f) == GrabReactionRecurringDamageResult.EndedByPlayer)
                    {
                        SelectMovementState();
                        break;
                    }

                    // While Grabbedm3 plays, the player is pinned using 61 instead of the 64 used
                    // at entry, so with HorizontalValue 1 it moves 3 units toward negative X after
                    // the first tick.
                    if (Animator.CurrentAnimationName == "Grabbedm3")
                    {
                        if (_grabInstigator != null && _grabInstigator is MouserModel3)
                        {
                            MouserModel3 mouserRef = _grabInstigator as MouserModel3;
                            Position = mouserRef.Position + Vector3.UnitX * mouserRef.ArmsCurrentTileLength + new Vector3(61f * mouserRef.HorizontalValue, -0.1f, 0f);
                        }
                    }
                    
                    
                    // The position is snapped onto the instigator at Y plus 0.001 when the antic
                    // finishes, the same placement the rat king grab uses.
                    if (Animator.Finished &&
                        Animator.CurrentAnimationName == "SwingingChargeGrabAntic")
                    {
                        PlayAnimation("SwingingChargeGrab");

                        Position = _grabInstigator.Position.WithY(_grabInstigator.Position.Y + 1.0e-3f);
                    }
                    
                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    // The Destructor matches the other grab reactions: the instigator is notified
                    // when it is still active and the state was interrupted, and then the tracking
                    // is closed.
                    CanBeHurt = true;

                    if (HasAuthority || IsLeavingGame)
                    {
                        if (_wasStateInterrupted)
                        {
                            if (_specialGrabInstigator != null &&
                                _specialGrabInstigator.GameObject.Active)
                            {
                                _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
                            }
                        }
                    }

                    _specialGrabInstigator = null;
                    EndGrabReactionRecurringDamage();
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors the rat king end state: the player is immune to hits, moved 0.1 toward negative
        /// Y once, and returns to movement only when the 5-second timer runs out.
        /// </summary>
        public void StateMouserModel3GrabReactionEnd(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    CanBeHurt = false;

                    PlayAnimation("SwingingChargeGrabEnd");
                    Position -= new Vector3(0f, 0.1f, 0f);
                    _localTimer = 5f;
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    _localTimer -= deltaTime;

                    if (_localTimer <= 0f)
                    {
                        SelectMovementState();
                        break;
                    }

                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;
                    break;
                }
            }
        }

        /// <summary>
        /// The frozen reaction locks the player in a start animation and then a loop until the
        /// authority side sees the player escape or a cutscene begin. The break-free path plays the
        /// end animation, spawns the shatter effect and then returns to movement when that
        /// animation finishes. A KO from the recurring damage spawns the effect and goes to the KO
        /// state.
        /// </summary>
        public void StateFrozenReaction(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Recurring damage is polled in Tick with deltaTime and true, unlike the
                    // zero-time polls in the grab states.
                    StartGrabReactionRecurringDamage(Character.GrabType.Frozen, true);

                    // An airborne player gets gravity on Z only, with X and Y acceleration and
                    // maximum speed set to zero, so it drops straight down while frozen.
                    if (!IsOnGround)
                    {
                        BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed     = new Vector3(0f, 0f, GravityMaxSpeed);
                    }

                    PlayAnimation(_frozenParadoxCrystal ? "HitstunFrozenCrystalStart" : "HitstunFrozenStart");
                    AudioManager.Singleton.PlaySound(StartFrozenReactionSound);
                    
                    _wasStateInterrupted = true;
                    _buttonMashAnim.Play(SettingsSaveGame.StaticGrabEscapeType ? "Buttonmash" : "Buttonhold");
                    
                    // _frozenCanBeHurtFromOutside has to be set before entering for the player to
                    // stay hittable; the Destructor clears it, so it applies to a single freeze.
                    if (!_frozenCanBeHurtFromOutside)
                        CanBeHurt = false;

                    // Cleared on entry so Tick runs the escape and damage checks until the player
                    // breaks free.
                    _frozenBrokeFree = false;

                    if (HasAuthority)
                    {
                        _replicateFrozen = true;
                    }
                    
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    // Animation flow goes from the start animation (crystal or normal) to its
                    // loop; the end animation finishing is the normal exit to movement.
                    if (Animator.Finished)
                    {
                        if (Animator.CurrentAnimationName ==
                            (_frozenParadoxCrystal ? "HitstunFrozenCrystalStart" : "HitstunFrozenStart"))
                        {
                            PlayAnimation(_frozenParadoxCrystal
                                ? "HitstunFrozenCrystalLoop"
                                : "HitstunFrozenLoop");
                        }
                        else if (Animator.CurrentAnimationName == "HitstunFrozenEnd")
                        {
                            SelectMovementState();
                            break;
                        }
                    }

                    // After breaking free, no further damage or escape checks run while the end
                    // animation plays.
                    if (HasAuthority && !_frozenBrokeFree)
                    {
                        GrabReactionRecurringDamageResult recurringDamageResult = UpdateGrabReactionRecurringDamage(deltaTime, true);

                        // An active cutscene forces the same break-free path as a player escape.
                        if (recurringDamageResult == GrabReactionRecurringDamageResult.EndedByPlayer || _currentCutscene != null)
                        {
                            PlayAnimation("HitstunFrozenEnd");

                            // The shatter effect is spawned 0.1 higher on Y than the player,
                            // flipped to match the player, and named after the crystal or normal
                            // variant; the other two spawn sites do the same.
                            FX fxAnim = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitstunFrozenVFXPath,                                    Position.WithY(Position.Y + 0.1f), false, false, true);
                            fxAnim.Animator.CurrentAnimationName = _frozenParadoxCrystal
                                ? "HitstunFrozenCrystalEndVfx"
                                : "HitstunFrozenEndVfx";
                            fxAnim.HorizontalFlipped             = HorizontalFlipped;

                            _buttonMashAnim.Visible = false;

                            // The player becomes hittable as soon as it breaks free, during the
                            // end animation.
                            CanBeHurt = true;
                            _frozenBrokeFree = true;
                        }
                        else if (recurringDamageResult == GrabReactionRecurringDamageResult.KO)
                        {
                            FX fxAnim = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitstunFrozenVFXPath, Position.WithY(Position.Y + 0.1f), false, false, true);
                            fxAnim.Animator.CurrentAnimationName = _frozenParadoxCrystal
                                ? "HitstunFrozenCrystalEndVfx"
                                : "HitstunFrozenEndVfx";
                            fxAnim.HorizontalFlipped = HorizontalFlipped;
                            // _frozenBrokeFree stays false on this path, so the Destructor's check
                            // still sees it as false.
                            _fsm.ChangeState((byte)PlayerStates.KO);
                        }
                    }

                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    // Covers exits where the player didn't break free, such as a KO or a state
                    // change forced from outside, so the shatter effect still appears.
                    if (!_frozenBrokeFree)
                    {
                        FX fxAnim = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitstunFrozenVFXPath, Position.WithY(Position.Y + 0.1f), false, false, true);
                        fxAnim.Animator.CurrentAnimationName = _frozenParadoxCrystal
                            ? "HitstunFrozenCrystalEndVfx"
                            : "HitstunFrozenEndVfx";
                        fxAnim.HorizontalFlipped = HorizontalFlipped;
                    }

                    _buttonMashAnim.Visible = false;
                    
                    EndGrabReactionRecurringDamage();
                    CanBeHurt = true;
                    // Both one-shot freeze options are reset so the next freeze starts from the
                    // defaults.
                    _frozenCanBeHurtFromOutside = false;
                    _frozenParadoxCrystal = false;
                    
                    break;
                }
            }
        }

        /// <summary>
        /// The burnt reaction is a knockdown-style hit with pushback and a flame effect drawn over
        /// the player. It lasts HurtDuration multiplied by HurtDurationFactor and exits through the
        /// end animation. The Destructor then grants a period of invulnerability lasting
        /// PlayerBurntInvulnerabilityDuration.
        /// </summary>
        public void StateBurntReaction(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    StartKnockdownHit();
                    InitializePushback((AttackResult)_currentHitReceivedResult);
                    // Drops any buffered backflip input so it doesn't fire once the reaction ends.
                    ClearBackBuffer(ActionBackBuffers.Backflip);
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed     = new Vector3(0f, 0f, GravityMaxSpeed);

                    PlayAnimation("HitstunBurntStart");

                    _vfxLayerAnimator.CurrentAnimationName = "HitstunBurntFlamefx";
                    _vfxLayerAnimator.Replay(false);
                    // The flame layer's priority sits 0.0001 above the player's own, so it draws
                    // over the sprite; the Destructor resets the override to -1.
                    _vfxLayerAnimatorPriorityOverride      = GetRenderPriority() + 0.0001f;
                    
                    // While IsFrozen is true the player is paused, and Tick also stops counting
                    // the hurt timer down.
                    if (IsFrozen)
                        Paused = true;
                    
                    AudioManager.Singleton.PlaySound(StartBurntReactionSound);

                    _hurtDuration = 0f;

                    // For example, a HurtDuration of 2 with a factor of 0.5 gives a 1-second
                    // reaction; with no hit result the duration stays 0.
                    if (_currentHitReceivedResult != null)
                        _hurtDuration = _currentHitReceivedResult.DamageInfo.HurtDuration * HurtDurationFactor;

                    _localTimer = _hurtDuration;
                    CanBeHurt = false;

                    break;
                }

                case FSM.StateStep.Tick:
                {
                    UpdateNormalHit(deltaTime);
                    UpdateHowToPlayHurtReactionDelay(deltaTime);

                    if (Animator.CurrentAnimationName == "HitstunBurntEnd")
                    {
                        if (ShouldEscapeRoll())
                        {
                            StartEscapeRoll();
                        }
                    }
                    
                    if (Animator.Finished)
                    {
                        // _hurtDuration is never counted down, so this branch applies only when
                        // the duration was 0 at entry: the end animation then follows the start
                        // animation directly, skipping the loop.
                        if (_hurtDuration <= 0f && Animator.CurrentAnimationName != "HitstunBurntEnd")
                        {
                            if (IsKO)
                            {
                                _fsm.ChangeState((byte)PlayerStates.KO);
                                break;
                            }
                            
                            PlayAnimation("HitstunBurntEnd");
                            CanBeHurt = true;
                        }
                        else if (Animator.CurrentAnimationName == "HitstunBurntStart")
                        {
                            PlayAnimation("HitstunBurntLoop");
                            // The flame layer becomes visible only once the loop starts, not
                            // during the start animation.
                            _vfxLayerAnimator.Visible = true;
                        }
                        else if (Animator.CurrentAnimationName == "HitstunBurntEnd")
                        {
                            SelectMovementState();
                            break;
                        }
                    }

                    // The normal exit: when the timer crosses zero, a KO player goes to the KO
                    // state, and otherwise the end animation starts once and the player becomes
                    // hittable.
                    if (!IsFrozen)
                    {
                        if (_localTimer > 0f)
                        {
                            _localTimer -= deltaTime;

                            if (_localTimer <= 0f)
                            {
                                if (IsKO)
                                {
                                    _fsm.ChangeState((byte)PlayerStates.KO);
                                    break;
                                }
                                
                                if (Animator.CurrentAnimationName != "HitstunBurntEnd")
                                {
                                    PlayAnimation("HitstunBurntEnd");
                                    CanBeHurt = true;
                                }
                            }
                        }
                    }

                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;

                    // The invulnerability is set on leaving, so it covers the time right after the
                    // burn ends.
                    _damageTaker.IsInvulnerable = true;
                    _invulnerabilityTimer       = GameSettings.Singleton.PlayerBurntInvulnerabilityDuration;
                    _vfxLayerAnimatorPriorityOverride = -1f;
                    
                    break;
                }
            }
        }

        /// <summary>
        /// The squished reaction flattens the player in place, with speed cleared, shadow hidden
        /// and Flat render orientation. It runs for the scaled HurtDuration, plays the getup
        /// animation and then returns to movement. The Destructor restores the shadow and Upright
        /// orientation.
        /// </summary>
        public void StateSquished(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    StartKnockdownHit();
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed     = new Vector3(0f, 0f, GravityMaxSpeed);
                    // Clearing speed together with applying gravity-only acceleration keeps the
                    // player from sliding during the squish.
                    BodyComponent.Displacement.Speed        = Vector3.Zero;

                    PlayAnimation("KnockdownSquishedStartup");

                    if (IsFrozen)
                        Paused = true;
                    
                    AudioManager.Singleton.PlaySound(StartSquishedSound);
                    // Hidden for the squish; both restore points call ToggleShadow(HasShadow),
                    // which returns to the character's usual setting rather than forcing the
                    // shadow on.
                    ToggleShadow(false);

                    _hurtDuration = 0f;

                    if (_currentHitReceivedResult != null)
                        _hurtDuration = _currentHitReceivedResult.DamageInfo.HurtDuration * HurtDurationFactor;

                    // The duration follows the same rule as the burnt reaction: HurtDuration times
                    // HurtDurationFactor, or 0 with no hit result.
                    _localTimer = _hurtDuration;

                    CanBeHurt = false;
                    
                    AnimatorOrientation = RenderOrientation3D.Flat;

                    break;
                }

                case FSM.StateStep.Tick:
                {
                    if (Animator.Finished)
                    {
                        // With a zero duration, the getup starts as soon as the startup animation
                        // finishes and the loop is skipped.
                        if (_hurtDuration <= 0f && Animator.CurrentAnimationName != "KnockdownGetup")
                        {
                            PlayAnimation("KnockdownGetup");
                        }
                        else if (Animator.CurrentAnimationName == "KnockdownSquishedStartup")
                        {
                            PlayAnimation("KnockdownSquishedLoop");
                        }
                        else if (Animator.CurrentAnimationName == "KnockdownGetup")
                        {
                            // Finishing the getup animation is the only exit from this state in
                            // Tick.
                            SelectMovementState();
                        }
                    }

                    if (!IsFrozen)
                    {
                        if (_localTimer > 0f)
                        {
                            _localTimer -= deltaTime;

                            if (_localTimer <= 0f)
                            {
                                // When the timer runs out, the getup starts whatever animation is
                                // playing, and the player becomes hittable.
                                PlayAnimation("KnockdownGetup");
                                CanBeHurt = true;
                                ToggleShadow(HasShadow);
                            }
                        }
                    }



                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;
                    ToggleShadow(HasShadow);
                    AnimatorOrientation = RenderOrientation3D.Upright;
                    break;
                }
            }
        }

        /// <summary>
        /// The knockdown fall covers the airborne part of a knockdown and the landing. While
        /// airborne it switches from the rising to the falling animation; on landing it spawns dust
        /// once, applies pending land damage, and then tries a quick stand, a bounce, a wake-up
        /// roll or, once settled, KO, KO_BNO or GetUp. The mutation hook at the end runs for every
        /// step.
        /// </summary>
        public void StateKnockdownFall(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    PlayAnimation("KnockdownUp");
                    StartKnockdownHit();
                    CanBeHurt = false;

                    // Causes exactly one tick, after the hit reaction has started, to be skipped
                    // before any ground or escape checks run.
                    _isWaitingForCollisionUpdate = true;

                    _isDoingQuickStand = false;

                    _hasSpawnedLandingDust = false;

                    // The escape-roll window starts at RollFromKnockdownDuration and is counted
                    // down each tick; rolls are allowed only while it is positive.
                    _knockdownEscapeRollWindowTimer = GameSettings.Singleton.RollFromKnockdownDuration;

                    EnableFallOffBottomIfKO();
                    if (CharacterCommonInfo != null)
                    {
                        AudioManager.Singleton.PlaySound(CharacterCommonInfo.KnockDown);
                    }
                    break;
                }

                case FSM.StateStep.Tick:
                {
                    UpdateKnockdownHit(deltaTime);
                    StartSprintCheck();
                    // Any non-zero directional input counts as a direction change for the sprint
                    // check, which runs even before the hit reaction has started.
                    bool changeDirections         = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, changeDirections);

                    // Until the knockdown hit reaction has started, only the hit and sprint
                    // updates above run.
                    if (!_hasStartedHitReaction)
                        break;

                    if (_isWaitingForCollisionUpdate)
                    {
                        _isWaitingForCollisionUpdate = false;
                        break;
                    }

                    UpdateHowToPlayHurtReactionDelay(deltaTime);

                    if (_knockdownEscapeRollWindowTimer > 0f)
                    {
                        if (ShouldEscapeRoll())
                        {
                            StartEscapeRoll();
                        }
                    }
                    // The window keeps counting down below zero; only its sign is checked.
                    _knockdownEscapeRollWindowTimer -= deltaTime;

                    if (IsOnGround)
                    {
                        if (!_hasSpawnedLandingDust)
                        {
                            // _hasSpawnedLandingDust limits the landing dust to one spawn per
                            // fall, placed 0.1 lower on Y than the player; bounces don't spawn it
                            // again.
                            FX dustFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath,  new Vector3(Position.X, Position.Y - 0.1f, Position.Z),
                                                                                    false, false,
                                                                                    true);
                            dustFX.PlayAnimation("Dustjumplanding");
                            dustFX.HorizontalFlipped = HorizontalFlipped;

                            _hasSpawnedLandingDust   = true;
                        }

                        // Land damage is applied once on the authority side and then cleared; the
                        // int cast truncates, so a _landDamage of 12.7 deals 12.
                        if (HasAuthority && _damageOnLand)
                        {
                            _damageTaker.HurtDirect((int)_landDamage);
                            _damageOnLand = false;
                            _landDamage   = 0f;
                        }

                        UpdateHowToPlayHurtReactionDelay(deltaTime);

                        // Order of priority on the ground: quick stand, then a bounce, then a
                        // wake-up roll, then settling into the next state.
                        if (ShouldQuickStand())
                        {
                            StartQuickStand();
                            break;
                        }
                        else if (ShouldKnockdownBounce && !_isDoingQuickStand && !IsMutationApplied)
                        {
                            // A bounce needs no quick stand in progress and no mutation applied; a
                            // KO player with nobody to revive it gets the KO bounce animation.
                            StartKnockdownBounce();
                            
                            if (IsKO && !HasOtherPlayerToReviveMe(true))
                            {
                                PlayAnimation("KnockdownKoBounce");
                            }
                            else
                            {
                                PlayAnimation("KnockdownBounce");
                            }
                        }
                        else
                        {
                            if (ShouldWakeUpRoll())
                            {
                                StartWakeUpRoll();
                                break;
                            }
                            
                            if (HasAuthority)
                            {
                                // With a mutation applied, the settle step doesn't wait for the
                                // animation to finish.
                                if (Animator.Finished || IsMutationApplied)
                                {
                                    if (IsKO)
                                    {
                                        if (IsMutationApplied)
                                        {
                                            // A KO while mutated ends the mutation instead of
                                            // entering a KO state.
                                            NotifyDeactivateMutation(true);
                                        }
                                        else if (HasOtherPlayerToReviveMe(true) &&
                                                 (GameInfo.Singleton.GameMode != GameMode.Survival || !GameInfo.Singleton.SurvivalInfo.KidsMode))
                                        {
                                            // The revivable KO state is used when another player
                                            // can revive, except in Survival kids mode, which
                                            // falls through to KO_BNO even with a reviver present.
                                            _fsm.ChangeState((byte)PlayerStates.KO);
                                        }
                                        else
                                        {
                                            _fsm.ChangeState((byte)PlayerStates.KO_BNO);
                                        }
                                    }
                                    else
                                    {
                                        _fsm.ChangeState((byte)PlayerStates.GetUp);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // In the air, once the Z speed is no longer positive, the rising animation
                        // switches to the falling one; the name check makes this happen once.
                        if (BodyComponent.Displacement.Speed.Z <= 0f)
                        {
                            if (Animator.CurrentAnimationName == "KnockdownUp")
                            {
                                PlayAnimation("KnockdownFall");
                            }
                        }
                    }

                    break;
                }

                case FSM.StateStep.PostTick:
                {
                    // The knockdown hit gets its post-tick update here, after the Tick logic
                    // above.
                    PostUpdateKnockdownHit(deltaTime);
                    break;
                }

                case FSM.StateStep.Destructor:
                {
                    // Leaving the fall stops the knockdown hit, resets the animation speed to 1
                    // and lets the player be hurt again.
                    StopKnockdownHit();
                    SetAnimationSpeed(1f);
                    CanBeHurt = true;
                    break;
                }
            }

            // Runs after every step, including Constructor, PostTick and Destructor, because each
            // case's break only leaves the switch.
            if (IsMutationApplied)
            {
                _mutation.OnStateKnockdownFall(stateStep, deltaTime);
            }
        }
    }
}
