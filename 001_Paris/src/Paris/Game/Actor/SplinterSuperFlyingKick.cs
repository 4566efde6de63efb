/*
 * A thrown kick projectile that flies until it is MaxDistance away horizontally from where it was
 * thrown, or until it hits a wall. Either event starts the "SpecialflyingkickTeleportOut"
 * animation, and once that finishes the authority moves to Dead and despawns half a second later.
 * While the state machine is Idle, a motion trail follows the animator. The trail is tinted
 * through a flash filter that Init creates, Reset attaches and Throw fills with the thrower's
 * trail colours. Freeze calls are passed straight to the owned Freezable, which is set up, reset
 * and ticked along with the projectile.
 */
using Syriren.Combat;
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Actor;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class SplinterSuperFlyingKick : Projectile, IFreezable
{
    protected const string CATEGORY_CLASS_SPLINTER = "Class - Splinter Super Flying Kick Projectile";

    protected Splinter _owner;

    public override bool HasDynamicBoxes => true;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Splinter Super Flying Kick Projectile")]
    [Description("")]
    public float MaxDistance { get; set; } = 200;

    protected MotionTrail _trailEffect;

    protected IndexedTintedFlashMotionTrailFilter _tintedFlashTrailFilter;

    protected Freezable _freezable = new Freezable();

    public bool IsFrozen => _freezable.IsFrozen;

    public bool StartFreeze(float duration, bool forced = false)
    {
        return _freezable.StartFreeze(duration, forced);
    }

    public void StopFreeze()
    {
        _freezable.StopFreeze();
    }

    public SplinterSuperFlyingKick()
        : base()
    {
        _trailEffect = new MotionTrail(3, 0.05f, 1);
        MinimumOffScreenTimeBeforeDestroying = 0.5f;
    }

    public override void Init()
    {
        base.Init();

        // This runs after base.Init, so the freezable receives whatever body component the base
        // initialisation left in place.
        _freezable.Setup(this, BodyComponent);

        // In editor mode the filter stays null, so Reset attaches a null filter and Render never
        // draws the trail there.
        if (!ContextManager.Singleton.EditorMode)
            _tintedFlashTrailFilter = new IndexedTintedFlashMotionTrailFilter(GameContextManager.Singleton.IndexedTintedFlashShader);
    }

    public override void Reset()
    {
        base.Reset();

        _freezable.Reset();

        // Each Reset binds the trail to this actor's animator again and hands it the filter built
        // in Init.
        _trailEffect.Target = Animator;
        _trailEffect.Reset();
        _trailEffect.Filter = _tintedFlashTrailFilter;
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        _freezable.Tick(deltaTime);

        // The trail keeps ticking in every state but follows the animator only while Idle, so it
        // stops tracking once the projectile is Dead.
        _trailEffect.Following = _fsm.IsInState((byte)ProjectileState.Idle);
        _trailEffect.Tick(deltaTime);
    }

    public override void Throw(GameObject2d owner, ProjectileAttackStats attack, Vector3 acceleration, Vector3 speed, Vector3 maxSpeed, GameObject2d[] objectsToIgnore = null)
    {
        base.Throw(owner, attack, acceleration, speed, maxSpeed, objectsToIgnore);

        // This is recorded after base.Throw, so StateIdle measures the travelled distance from the
        // position the throw left.
        InitialPosition = Position;

        if (owner is Player player)
        {
            var charInfo = player.CharacterInfo;
            if (charInfo != null)
            {
                // The list is cleared first so a reused projectile does not keep a previous
                // thrower's colours. The second entry is the same colour scaled by 0.6 on every
                // channel, alpha included: (255,200,100,255) becomes (153,120,60,153).
                _tintedFlashTrailFilter.FlashColors.Clear();
                _tintedFlashTrailFilter.FlashColors.Add(charInfo.SpecialTrailColor);
                _tintedFlashTrailFilter.FlashColors.Add(charInfo.SpecialTrailColor * 0.6f);

                // The projectile uses the thrower's current animation texture, so its sprite
                // matches that player.
                Animator.CurrentAnimationTextureID = player.Animator.CurrentAnimationTextureID;
            }
        }
    }

    public override void Render()
    {
        if (ShouldRenderAnimator && !ContextManager.Singleton.EditorMode)
            _trailEffect.Render(GetRenderPriority());

        base.Render();
    }

    protected override void OnHitWall(bool hasHitGround)
    {
        // StateIdle turns the end of this animation into the Dead state.
        PlayAnimation("SpecialflyingkickTeleportOut", false, 1);

        base.OnHitWall(hasHitGround);
    }

    public override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateIdle(stateStep, deltaTime);

        switch (stateStep)
        {
            case (FSM.StateStep.Tick):
                if (Animator.Finished)
                {
                    if (Animator.CurrentAnimationName == "SpecialflyingkickTeleportIn")
                    {
                        PlayAnimation("SpecialflyingkickLoop", false, 1);
                    }
                    else if (Animator.CurrentAnimationName == "SpecialflyingkickTeleportOut")
                    {
                        // Only the authority changes state; other peers just stop the animation
                        // and leave the state change to the authority.
                        if (HasAuthority)
                            _fsm.ChangeState((byte)ProjectileState.Dead);
                        else
                            StopAnimation();
                    }
                }
                else
                {
                    // For example, thrown at X=100 with the default MaxDistance of 200, the
                    // teleport-out starts once X reaches 300 or -100. The check on the next line
                    // keeps the animation from restarting on every later tick.
                    if (Math.Abs(Position.X - InitialPosition.X) >= MaxDistance)
                    {
                        if (Animator.CurrentAnimationName != "SpecialflyingkickTeleportOut")
                        {
                            PlayAnimation("SpecialflyingkickTeleportOut", false, 1);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// This step does not call the base state. On entry it stops the trail particles and sets a 0.5
    /// s timer, and when the timer runs out the authority despawns the projectile.
    /// </summary>
    public override void StateDead(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case (FSM.StateStep.Constructor):
                if (_trailParticleFX != null)
                    _trailParticleFX.StopEmitters();
                _deathTimer = 0.5f;
                break;
            case (FSM.StateStep.Tick):
                _deathTimer -= deltaTime;
                if (_deathTimer <= 0 && HasAuthority)
                {
                    Despawn();
                }
                break;
        }
    }
}
