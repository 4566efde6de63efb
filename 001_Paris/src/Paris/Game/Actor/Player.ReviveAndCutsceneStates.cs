/*
 * Holds the Player's state-machine handlers for cutscenes, falling into a pit, the two-sided
 * cheer-up exchange, the revive sequence, how-to-play scripted hops and pauses, the level-complete
 * celebration and the start of radical mode. Each handler is called with a Constructor, Tick or
 * Destructor step and switches on it. Most handlers share _localTimer as their countdown, so its
 * meaning depends on the current state. Paired states talk to each other through fields on the
 * other Player: the cheerer and the cheered link through _cheerUpTarget and Paused, and the
 * reviver and the revived link through _reviveTarget, SetReviveInstigator and network messages.
 * Several handlers then forward the same step to _mutation when a mutation is applied.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Helper;

namespace Paris.Game.Actor;

public partial class Player : Character, IPlayer, IObjectWithBodyComponent, IGameObject, IAnimatedGameObject, ITrigger3DActivator, IHealthBlink
{
    /// <summary>
    /// Holds the player in place during a cutscene and returns to Idle shortly after the cutscene
    /// reference is cleared, unless the player is KO.
    /// </summary>
    protected virtual void StateCutscene(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (!base.HasAuthority)
                    {
                        // Only replicas run the lock detection; the authority enters this state by
                        // its own logic.
                        DetectCutsceneLock();
                    }
                    _tintedFlashFX.Stop();
                    // Collisions follow CutsceneCollisionsEnabled. Both invalidations come after
                    // the Enabled change so that the collision manager rebuilds its data for this
                    // object and its body.
                    base.BodyComponent.Enabled = CutsceneCollisionsEnabled;
                    Scene2d.Active.CollisionManager.InvalidateGameObject((GameObject2d)this);
                    Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
                    CanBeHurt = false;
                    // Only gravity along Z is left. Speed starts at MaxSpeed, so a player in the
                    // air falls at full speed from the first tick.
                    base.BodyComponent.Displacement.Acceleration = GravityAcceleration * Vector3.UnitZ;
                    base.BodyComponent.Displacement.MaxSpeed = GravityMaxSpeed * Vector3.UnitZ;
                    base.BodyComponent.Displacement.Speed = base.BodyComponent.Displacement.MaxSpeed;
                    // This is a 0.1 second grace period. Idle is entered only after
                    // _currentCutscene has stayed null for that long.
                    _localTimer = 0.1f;
                    PlayAnimation(GetIdleAnim());
                    if (base.HasAuthority)
                    {
                        // Forces a network sync so that replicas see the cutscene entry at once.
                        base.ForceNetworkSync = true;
                    }
                    break;
                }
            case FSM.StateStep.Tick:
                // Picks up changes to CutsceneCollisionsEnabled made while the cutscene runs, and
                // applies the same rebuild as the constructor.
                if (base.BodyComponent.Enabled != CutsceneCollisionsEnabled)
                {
                    base.BodyComponent.Enabled = CutsceneCollisionsEnabled;
                    Scene2d.Active.CollisionManager.InvalidateGameObject((GameObject2d)this);
                    Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
                }
                // A KO takes priority over the cutscene and skips the grace countdown.
                if (IsKO)
                {
                    _fsm.ChangeState((byte)PlayerStates.KO);
                    break;
                }
                if (_currentCutscene == null)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0f)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                    }
                }
                else
                {
                    // While a cutscene is set, the grace timer keeps being refilled. For example,
                    // if the cutscene clears at t, Idle follows about 0.1 seconds later.
                    _localTimer = 0.1f;
                }
                break;
            case FSM.StateStep.Destructor:
                // Cleanup runs only when moving to a different state, so re-entering Cutscene
                // keeps the current cutscene and the collision settings.
                if (_fsm.NextState != _fsm.CurrentState)
                {
                    // Resets the flag as well as the body, so the next cutscene starts with
                    // collisions on unless it turns them off.
                    CutsceneCollisionsEnabled = true;
                    base.BodyComponent.Enabled = true;
                    Scene2d.Active.CollisionManager.InvalidateGameObject((GameObject2d)this);
                    Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
                    _currentCutscene = null;
                    CanBeHurt = true;
                }
                break;
        }
    }

    /// <summary>
    /// Plays the pit-drop sequence for FallInHoleDuration seconds, then applies any pending pit
    /// damage and either kills the player or puts them back at a climb-out point.
    /// </summary>
    private void StateFallInHole(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Broadcasts the fall to all listeners before the player is changed.
                SendMessageAll((int)GameMessageType.PlayerFellInPit, null);
                CanBeHurt = false;
                base.BodyComponent.Displacement.ResetSpeed();
                // Turns off the X boundary so that the drop animation is not pushed back by the
                // playfield edge. The destructor turns it back on.
                base.BodyComponent.CollideWithBoundaryX = false;
                _localTimer = GameSettings.Singleton.FallInHoleDuration;
                PlayAnimation("Dropinhole", false, 1f);
                AudioManager.Singleton.PlaySound(CharacterCommonInfo.FallInManholeSound, -1);
                if (_vehicleAnimator != null && this.VehicleType != VehicleType.None)
                {
                    _vehicleAnimator.Visible = false;
                }
                break;
            case FSM.StateStep.Tick:
                // Hides the vehicle again on each tick, in case something shows it during the
                // fall.
                if (_vehicleAnimator != null && this.VehicleType != VehicleType.None)
                {
                    _vehicleAnimator.Visible = false;
                }
                // After the one-shot drop animation ends, the sprite animation and the shadow are
                // removed, so the player appears gone until the timer runs out.
                if (base.Animator.Finished)
                {
                    StopAnimation();
                    ToggleShadow(false);
                }
                _localTimer -= deltaTime;
                if (!(_localTimer <= 0f))
                {
                    break;
                }
                // Pending damage is applied once and then zeroed. The destructor also zeroes it,
                // so damage never carries over to a later fall.
                if (_fallInHoleDamage > 0)
                {
                    HurtDirect(_fallInHoleDamage);
                    _fallInHoleDamage = 0;
                }
                // When the damage leaves the player KO, they are made invulnerable, moved out of
                // the pit and killed, without the camera clamp below.
                if (IsKO)
                {
                    _damageTaker.StartInvulnerability();
                    TeleportToClimbOutPosition(false, 0f);
                    Kill();
                    break;
                }
                TeleportToClimbOutPosition(false, 0f);
                // If the bottom of the collision rectangle lies below the camera's bottom edge,
                // Position.Y is set to that edge. For example, with camera Y 100 and height 270,
                // the edge is 370; Position.Y 365, rect Y -10 and height 20 give 375, so Y becomes
                // 370.
                if (((GameObject2d)this).Position.Y + base.BodyComponent.CollisionRect.Y + base.BodyComponent.CollisionRect.Height > ((GameObject2d)base.Scene.CurrentCamera).Position.Y + base.Scene.CurrentCamera.Size.Y)
                {
                    ((GameObject2d)this).Position = ParisMath.WithY(((GameObject2d)this).Position, ((GameObject2d)base.Scene.CurrentCamera).Position.Y + base.Scene.CurrentCamera.Size.Y);
                }
                // Wall pushing runs after the clamp, so walls have the last word on the final
                // position.
                RepositionOutsideWalls();
                // Resetting this timer to zero, together with the invulnerability below, marks the
                // respawn after the fall.
                _playerSpawnIDShowTimer = 0f;
                _damageTaker.StartInvulnerability();
                _fsm.ChangeState((byte)PlayerStates.Idle);
                break;
            case FSM.StateStep.Destructor:
                _fallInHoleDamage = 0;
                _playerSpawnIDShowTimer = 0f;
                CanBeHurt = true;
                // Resumes the animator in case the drop animation was stopped on a finished frame.
                base.Animator.Resume();
                ToggleShadow(true);
                base.BodyComponent.CollideWithBoundaryX = true;
                if (_vehicleAnimator != null && this.VehicleType != VehicleType.None)
                {
                    _vehicleAnimator.Visible = true;
                }
                break;
        }
    }

    /// <summary>
    /// Runs on the player giving the cheer-up: it moves next to _cheerUpTarget, waits for the
    /// receiver's effect, and leaves when the Cheerup animation finishes.
    /// </summary>
    private void StateCheerUp(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                base.BodyComponent.Displacement.ResetSpeed();
                // Marks the cheer-up target for replication to other peers.
                _replicateCheerUpTarget = true;
                Face((GameObject2d)_cheerUpTarget);
                PlayAnimation("Cheerup", false, 1f);
                if (base.HasAuthority && _cheerUpTarget != null)
                {
                    // The amount is the target's missing HP, capped at CheerUpHPTransfered. For
                    // example, MaxHP 100, HP 70 and a cap of 20 give 20. It is taken from this
                    // player only if their HP is strictly above it, so with HP 20 the amount
                    // becomes 0.
                    _cheerUpHPToGive = ParisMath.Clamp(_cheerUpTarget.MaxHP - _cheerUpTarget.HP, 0, GameSettings.Singleton.CheerUpHPTransfered);
                    if (_cheerUpHPToGive > 0 && HP > _cheerUpHPToGive)
                    {
                        HP -= _cheerUpHPToGive;
                    }
                    else
                    {
                        _cheerUpHPToGive = 0;
                    }
                    // The target is told the amount even when it is 0.
                    _cheerUpTarget?.OnCheeredUp(this, _cheerUpHPToGive);
                }
                // The same 0.18 second value sets both the ease length and the first countdown.
                _cheerUpEaseInDuration = 0.18f;
                _cheerUpInitialPosition = base.Position2D;
                _localTimer = _cheerUpEaseInDuration;
                _cheerUpFXHasPlayed = false;
                break;
            case FSM.StateStep.Tick:
                {
                    Face((GameObject2d)_cheerUpTarget);
                    // The pause phase starts once the ease is done. It ends when the 1 second wait
                    // expires, when the target disappears, or when the target's own _cheerUpTarget
                    // is cleared, which happens when its cheered-up state ends.
                    if (Paused && !base.Animator.Finished)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0f || _cheerUpTarget == null || _cheerUpTarget._cheerUpTarget == null)
                        {
                            Paused = false;
                            // When the pause ends, the held amount is added to this player's HP.
                            HP += _cheerUpHPToGive;
                        }
                    }
                    else if (!_cheerUpFXHasPlayed)
                    {
                        _localTimer -= deltaTime;
                        // Progress goes from 0 to 1 over the ease time. For example, 0.09 seconds
                        // into 0.18 seconds, the timer is 0.09 and progress is 0.5.
                        float easeProgress = 1f - _localTimer / _cheerUpEaseInDuration;
                        easeProgress = ParisMath.Clamp(easeProgress, 0f, 1f);
                        if (_cheerUpTarget != null)
                        {
                            // The end point is the target offset by CheerUpPositionOffsetX against
                            // HorizontalValue. With HorizontalValue 1, it lies that far toward
                            // negative X from the target.
                            Vector2 targetPosition = _cheerUpTarget.Position2D + Vector2.UnitX * CheerUpPositionOffsetX * (float)(-base.HorizontalValue);
                            ((GameObject2d)this).Position = new Vector3(Easing.EaseInOut(_cheerUpInitialPosition.X, targetPosition.X, easeProgress), Easing.EaseInOut(_cheerUpInitialPosition.Y, targetPosition.Y, easeProgress), ((GameObject2d)this).Position.Z);
                            RepositionOutsideWalls();
                        }
                        if (easeProgress >= 1f)
                        {
                            // The ease happens only once. After it, Paused is set and a 1 second
                            // wait begins, which the receiving player can end early by clearing
                            // Paused.
                            Paused = true;
                            _localTimer = 1f;
                            _cheerUpFXHasPlayed = true;
                        }
                    }
                    // The animation finishing ends the state in any phase and counts one cheer-up
                    // between the two players.
                    if (base.Animator.Finished)
                    {
                        GameInfo.Singleton.IncrementPlayerCheerUp(this, _cheerUpTarget);
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                _cheerUpTarget = null;
                break;
        }
    }

    /// <summary>
    /// Shared body of both receiving cheer-up states. It holds the player still under gravity,
    /// faces the cheerer, spawns the cheer-up effect once, and then releases the cheerer.
    /// </summary>
    private void BaseStateCheeredUp(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                base.BodyComponent.Displacement.Speed = Vector3.Zero;
                base.BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                base.BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                Face((GameObject2d)_cheerUpTarget);
                PlayAnimation("Cheerup", false, 1f);
                _localTimer = 0.18f;
                _cheerUpFXHasPlayed = false;
                break;
            case FSM.StateStep.Tick:
                _localTimer -= deltaTime;
                // The effect waits until at least 0.18 seconds have passed and the cheerer reports
                // IsReadyForCheerUp. The _cheerUpFXHasPlayed flag keeps it to a single spawn.
                if (!_cheerUpFXHasPlayed && _cheerUpTarget != null && _localTimer <= 0f && _cheerUpTarget.IsReadyForCheerUp)
                {
                    // The offset (28, 0, 77) is mirrored to the side the player is facing.
                    Vector3 fxPosition = ((GameObject2d)this).Position + ParisMath.InvertFacing(new Vector3(28f, 0f, 77f), this.IsFacingRight);
                    GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.CheerUpFXPath, fxPosition, false, false, true);
                    _cheerUpFXHasPlayed = true;
                    // Clearing the cheerer's Paused flag ends its wait phase in StateCheerUp.
                    _cheerUpTarget.Paused = false;
                }
                if (base.Animator.Finished)
                {
                    _fsm.ChangeState((byte)PlayerStates.Idle);
                }
                break;
            case FSM.StateStep.Destructor:
                _cheerUpTarget = null;
                break;
        }
    }

    /// <summary>
    /// Variant of the receiving state that also heals the receiver on the authority.
    /// </summary>
    private void StateCheeredUp(FSM.StateStep stateStep, float deltaTime)
    {
        // Saves the effect flag before the shared step runs, so the tick on which it changes from
        // false to true can be found.
        bool fxHadPlayed = _cheerUpFXHasPlayed;
        BaseStateCheeredUp(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                break;
            default:
                return;
        }
        // The heal happens once, on the authority, on the tick the effect spawns, and only if the
        // shared step did not change the state on that same tick.
        if (base.HasAuthority && !_fsm.HasChanged && !fxHadPlayed && _cheerUpFXHasPlayed)
        {
            HP += _cheerUpHPTransfered;
        }
    }

    private void StateCheeredUpNoEffect(FSM.StateStep stateStep, float deltaTime)
    {
        BaseStateCheeredUp(stateStep, deltaTime);
    }

    /// <summary>
    /// Runs on the reviver: it moves next to _reviveTarget, fills a hold gauge while the revive
    /// action is held, and either finishes the revive or cancels it.
    /// </summary>
    private void StateRevive(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                base.BodyComponent.Displacement.Speed = Vector3.Zero;
                base.BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                base.BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                // Playfield drift is turned off for the duration and turned back on in the
                // destructor.
                base.BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                Face((GameObject2d)_reviveTarget);
                PlayAnimation("ReviveStart");
                _isAcknowledgedReviveInstigator = false;
                if (base.HasAuthority)
                {
                    // The authority registers itself on the target as its reviver. The destructor
                    // removes it only if the registration was acknowledged.
                    _reviveTarget?.SetReviveInstigator(this);
                }
                // When networked, the authority also sends a revive request to the target.
                if (NetworkManagerBase.Singleton.IsConnected && Role == NetworkRole.Authority)
                {
                    SendMessage(_reviveTarget, (int)GameNetworkMessageType.PlayerReviveRequest);
                }
                // The reviver has 1 second to be acknowledged as instigator before the attempt is
                // dropped.
                _localTimer = 1f;
                _cheerUpEaseInDuration = 0.18f;
                _reviveEasingTimer = _cheerUpEaseInDuration;
                _cheerUpInitialPosition = base.Position2D;
                _reviveSuccess = false;
                break;
            case FSM.StateStep.Tick:
                {
                    // ReviveStart plays once and then hands over to the Revive animation.
                    if (base.Animator.Finished && base.Animator.CurrentAnimationName == "ReviveStart")
                    {
                        PlayAnimation("Revive");
                    }
                    // The move toward the target runs only on the authority and only until the
                    // easing timer runs out. It uses the same 0.18 second ease as the cheer-up.
                    if (_reviveTarget != null && base.HasAuthority && _reviveEasingTimer > 0f)
                    {
                        _reviveEasingTimer -= deltaTime;
                        Vector2 targetPosition = _reviveTarget.Position2D + Vector2.UnitX * RevivePositionOffsetX * (float)(-base.HorizontalValue);
                        float easeProgress = 1f - _reviveEasingTimer / _cheerUpEaseInDuration;
                        easeProgress = ParisMath.Clamp(easeProgress, 0f, 1f);
                        ((GameObject2d)this).Position = new Vector3(Easing.EaseInOut(_cheerUpInitialPosition.X, targetPosition.X, easeProgress), Easing.EaseInOut(_cheerUpInitialPosition.Y, targetPosition.Y, easeProgress), ((GameObject2d)this).Position.Z);
                        RepositionOutsideWalls();
                    }
                    // The hold timer is capped at ReviveInstigatorHoldDuration and is reset only
                    // by the destructor.
                    _reviveInstigatorTimer += deltaTime;
                    _reviveInstigatorTimer = ParisMath.Clamp(_reviveInstigatorTimer, 0f, GameSettings.Singleton.ReviveInstigatorHoldDuration);
                    float holdRatio = 1f;
                    // If the hold duration is zero or less, the ratio stays 1, so a held action
                    // succeeds on the first authority tick. For example, with a duration of 2
                    // seconds, 0.5 seconds of holding gives a ratio of 0.25.
                    if (GameSettings.Singleton.ReviveInstigatorHoldDuration > 0f)
                    {
                        holdRatio = Math.Min(_reviveInstigatorTimer / GameSettings.Singleton.ReviveInstigatorHoldDuration, 1f);
                    }
                    _reviveInstigatorGauge.SetRatio(holdRatio);
                    // Replicas only update the gauge; the outcome is decided by the authority.
                    if (!base.HasAuthority)
                    {
                        break;
                    }
                    _localTimer -= deltaTime;
                    // A bot can hold the action through its own flag instead of the controller.
                    bool isHolding = IsTriggered(Controller.CheerUpReviveAction) || _isPlayerBotCheerUpReviveActionTriggered;
                    // Letting go fails the revive. Not being acknowledged within the 1 second
                    // window also fails it. Returning here skips the mutation hook at the end for
                    // this tick.
                    if (!isHolding || (_localTimer <= 0f && !_isAcknowledgedReviveInstigator))
                    {
                        _reviveSuccess = false;
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        return;
                    }
                    else if (holdRatio >= 1f)
                    {
                        // A full gauge tells the target it was revived and records the revive,
                        // then moves this player to ReviveRecovery.
                        if (_reviveTarget != null)
                        {
                            SendMessage(_reviveTarget, (int)GameNetworkMessageType.PlayerRevived);
                            GameInfo.Singleton.PerformedPlayerRevive(this, _reviveTarget);
                        }
                        _fsm.ChangeState((byte)PlayerStates.ReviveRecovery);
                        _reviveSuccess = true;
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                {
                    // The cancel message is sent only by the authority, only after a failure, and
                    // only if the target still names this player as its reviver.
                    if (base.HasAuthority && !_reviveSuccess && _reviveTarget != null && _reviveTarget._myReviveInstigator == this)
                    {
                        SendMessage(_reviveTarget, (int)GameNetworkMessageType.PlayerReviveCancelled);
                    }
                    _reviveInstigatorTimer = 0f;
                    _reviveInstigatorGauge.SetRatio(0f);
                    if (_isAcknowledgedReviveInstigator)
                    {
                        _reviveTarget?.SetReviveInstigator(null);
                    }
                    base.BodyComponent.IsAffectedByPlayfieldPassiveSpeed = true;
                    break;
                }
        }
        // The mutation gets the same step after the base handling, except when the tick returned
        // early above.
        if (IsMutationApplied)
        {
            _mutation.OnStateRevive(stateStep, deltaTime);
        }
    }

    /// <summary>
    /// Plays ReviveEnd after a successful revive, then passes control to movement or sprint once
    /// the animation finishes.
    /// </summary>
    private void StateReviveRecovery(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                PlayAnimation("ReviveEnd", false, 1f);
                if (CharacterInfo != null)
                {
                    AudioManager.Singleton.PlaySound(CharacterCommonInfo.RevivingSound);
                }
                base.BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                break;
            case FSM.StateStep.Tick:
                {
                    bool hasDirection = GetDirection() != Vector2.Zero;
                    // Sprint input is tracked on each tick, even during the animation, so a sprint
                    // started early can take effect the moment the animation ends.
                    UpdateSprintCheck(deltaTime, hasDirection);
                    // When the animation finishes, a sprint started by DoSprintCheck wins;
                    // otherwise SelectMovementState picks the next state.
                    if (base.Animator.Finished && !DoSprintCheck(hasDirection))
                    {
                        SelectMovementState(true);
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                base.BodyComponent.IsAffectedByPlayfieldPassiveSpeed = true;
                break;
        }
        if (IsMutationApplied)
        {
            _mutation.OnStateReviveRecovery(stateStep, deltaTime);
        }
    }

    /// <summary>
    /// Runs on the player being revived: it shows the revive effect, waits ReviveAnimDelay,
    /// restores HP and stands the player up.
    /// </summary>
    private void StateReviveReaction(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // The player cannot be hurt from entry until the state ends.
                CanBeHurt = false;
                base.BodyComponent.Displacement.Speed = Vector3.Zero;
                base.BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                base.BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                base.BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                // ReviveFXOffset is mirrored to the facing side before the effect is spawned.
                GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.ReviveFXPath, ((GameObject2d)this).Position + ParisMath.InvertFacing(ReviveFXOffset, this.IsFacingRight), false, false, true);
                StartReviveFlashFX();
                _localTimer = ReviveAnimDelay;
                break;
            case FSM.StateStep.Tick:
                // The heal, the broadcast and the get-up animation run once, on the tick the delay
                // reaches zero.
                if (_localTimer > 0f)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0f)
                    {
                        HP += GameSettings.Singleton.RevivedHP;
                        SendMessageAll((int)GameMessageType.PlayerRevived, null);
                        Face((GameObject2d)_reviveTarget);
                        PlayAnimation("KnockdownGetup", false, 1f);
                    }
                }
                // Checking the animation name keeps the state from ending on whatever animation
                // was playing before KnockdownGetup started.
                if (base.Animator.Finished && base.Animator.CurrentAnimationName == "KnockdownGetup")
                {
                    _fsm.ChangeState((byte)PlayerStates.Idle);
                }
                break;
            case FSM.StateStep.Destructor:
                CanBeHurt = true;
                base.BodyComponent.IsAffectedByPlayfieldPassiveSpeed = true;
                StopTintedFlashEffect();
                break;
        }
    }

    /// <summary>
    /// Moves the player along _howToPlayHopTween with collisions off. A hop is used when the curve
    /// has a separate control point, and a walk otherwise.
    /// </summary>
    private void StateHowToPlayHop(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                base.BodyComponent.Enabled = false;
                Scene2d.Active.CollisionManager.InvalidateGameObject((GameObject2d)this);
                Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
                ((GameObject2d)this).Position = _howToPlayHopTween.CurveStart;
                // A control point different from the end marks an arc, which gets the jump
                // animation.
                if (_howToPlayHopTween.CurveEnd != _howToPlayHopTween.CurveControl)
                {
                    PlayAnimation("JumpUp");
                    break;
                }
                // On a straight path, Walk is played only if the planar distance is over 2 units;
                // shorter moves keep the current animation.
                if (Vector2.Distance(ParisMath.ToVector2(_howToPlayHopTween.CurveStart), ParisMath.ToVector2(_howToPlayHopTween.CurveEnd)) > 2f)
                {
                    PlayAnimation("Walk");
                }
                break;
            case FSM.StateStep.Tick:
                {
                    // Progress is read before and after the tween tick, so the crossing of 0.5 is
                    // found on exactly one tick.
                    float progress = _howToPlayHopTween.Progress;
                    _howToPlayHopTween.Tick(deltaTime);
                    ((GameObject2d)this).Position = _howToPlayHopTween.Position;
                    float currentProgress = _howToPlayHopTween.Progress;
                    // The jump switches to its falling half at the midpoint of the tween, and only
                    // if it is still in JumpUp.
                    if (progress < 0.5f && currentProgress >= 0.5f && base.Animator.CurrentAnimationName == "JumpUp")
                    {
                        PlayAnimation("JumpFall");
                    }
                    if (_howToPlayHopTween.Finished)
                    {
                        // Landing dust is spawned only for moves of at least 8 units, 0.1 below
                        // the player on Y and flipped the same way as the player.
                        if (Vector3.Distance(_howToPlayHopTween.CurveStart, _howToPlayHopTween.CurveEnd) >= 8f)
                        {
                            FX landingFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(((GameObject2d)this).Position.X, ((GameObject2d)this).Position.Y - 0.1f, ((GameObject2d)this).Position.Z), false, false, true);
                            ((AnimatedGameObject)landingFX).PlayAnimation("Dustjumplanding");
                            ((AnimatedGameObject)landingFX).Animator.Replay();
                            ((GameObject2d)landingFX).HorizontalFlipped = ((GameObject2d)this).HorizontalFlipped;
                        }
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                // Collisions come back only when _howToPlayHopRestoreCollisions is set, so chained
                // hops can leave them off.
                if (_howToPlayHopRestoreCollisions)
                {
                    base.BodyComponent.Enabled = true;
                    Scene2d.Active.CollisionManager.InvalidateGameObject((GameObject2d)this);
                    Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
                }
                break;
        }
    }

    /// <summary>
    /// Turns collisions off and plays the level-complete animation until a cheat-guarded cancel or,
    /// in Survival mode, FinishCelebration sends the player back to Idle.
    /// </summary>
    private void StateLevelCelebration(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    _shouldCelebrate = false;
                    // The victory voice plays only when requested and then clears its flag, so
                    // re-entering the state does not replay it.
                    if (_shouldCelebrateWithVO)
                    {
                        _shouldCelebrateWithVO = false;
                        if (CharacterInfo != null)
                        {
                            AudioManager.Singleton.PlaySound(CharacterCommonInfo.VictorySound);
                        }
                    }
                    base.BodyComponent.Enabled = false;
                    Scene2d.Active.CollisionManager.InvalidateGameObject((GameObject2d)this);
                    Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
                    // With a mutation applied, the player's own animation is not started; the
                    // mutation hook at the end receives the constructor step instead.
                    if (!IsMutationApplied)
                    {
                        if (base.Animator.HasAnimationByName("LevelCompleteStartup"))
                        {
                            PlayAnimation("LevelcompleteStartup");
                        }
                        else
                        {
                            PlayAnimation("LevelcompleteLoop");
                        }
                    }
                    FinishCelebration = false;
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    bool isMutationApplied = IsMutationApplied;
                    // Waits on whichever animator is in use: the mutation's when a mutation is
                    // applied, the player's otherwise.
                    if ((isMutationApplied && _mutation.Animator.Finished) || (!isMutationApplied && base.Animator.Finished))
                    {
                        if (base.Animator.CurrentAnimation.Name == "LevelcompleteStartup")
                        {
                            PlayAnimation("LevelcompleteLoop");
                        }
                        // Exiting through MenuCancel is possible only while the Unlock05 cheat is
                        // active, and only once the current animation has finished.
                        if (CheatManager.Singleton.IsActive((int)CheatType.Unlock05) && ((BaseController)Controller).IsJustTriggered(Controller.MenuCancel))
                        {
                            _fsm.ChangeState((byte)PlayerStates.Idle);
                            return;
                        }
                    }
                    // In Survival mode, FinishCelebration ends the celebration whatever the
                    // animation state.
                    if (GameInfo.Singleton.GameMode == GameMode.Survival && FinishCelebration)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                        return;
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                base.BodyComponent.Enabled = true;
                Scene2d.Active.CollisionManager.InvalidateGameObject((GameObject2d)this);
                Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
                break;
        }
        // The mutation receives each step after the base handling, except on ticks that returned
        // early.
        if (IsMutationApplied)
        {
            _mutation.OnStateCelebration(stateStep, deltaTime);
        }
    }

    /// <summary>
    /// Waits for any freeze frame to end, then hands the player to the HUD's radical mode, or to
    /// Idle if the HUD does not support it.
    /// </summary>
    private void StateRadicalModeStart(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // This flag makes the activation below happen only once, even though the state
                // keeps ticking afterwards.
                _radicalModeWaitingToActivate = true;
                break;
            case FSM.StateStep.Tick:
                {
                    if (!_radicalModeWaitingToActivate || !(Scene2d.Active.FreezeFrameDuration <= 0f))
                    {
                        break;
                    }
                    // Radical mode starts by clearing the power stack.
                    NinjaPowerStackCount = 0;
                    if (base.Scene?.HUD is IHUDWithRadicalModeHUD radicalModeHUDOwner)
                    {
                        // The player and the shadow are hidden while the HUD runs radical mode.
                        // The destructor shows them again.
                        Visible = false;
                        ToggleShadow(false);
                        AudioManager.Singleton.PlaySound(RADICAL_MODE_ACTIVATE_SND);
                        radicalModeHUDOwner.RadicalModeHUD.StartRadicalMode(this);
                        _radicalModeWaitingToActivate = false;
                    }
                    else
                    {
                        _fsm.ChangeState((byte)PlayerStates.Idle);
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                Visible = true;
                ToggleShadow(true);
                break;
        }
    }

    /// <summary>
    /// Holds the player during a how-to-play pause and moves to _howToPlayDramaticPauseNextState
    /// once the pause has happened and the freeze frame is over.
    /// </summary>
    private void StateHowToPlayDramaticPause(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Only on entry from KnockdownFall is the bounce forced, and only if it is not
                // already playing.
                if (_fsm.PreviousState == (byte)PlayerStates.KnockdownFall && base.Animator.CurrentAnimationName != "KnockdownBounce")
                {
                    PlayAnimation("KnockdownBounce", false, 1f);
                }
                // Asks for the hurt pause. The Tick step waits for HowToPlayHurtDidPause before
                // leaving.
                HowToPlayHurtShouldPause = true;
                break;
            case FSM.StateStep.Tick:
                _localTimer -= deltaTime;
                if (HowToPlayHurtDidPause && Scene2d.Active.FreezeFrameDuration <= 0f)
                {
                    _fsm.ChangeState(_howToPlayDramaticPauseNextState);
                }
                break;
            case FSM.StateStep.Destructor:
                // Resets the stored next state to byte.MaxValue when leaving.
                _howToPlayDramaticPauseNextState = byte.MaxValue;
                break;
        }
    }
}
