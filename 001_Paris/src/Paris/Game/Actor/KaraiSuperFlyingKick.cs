/*
 * Projectile for Karai's super flying kick. Its lifetime is bound to its animation rather than to
 * distance. Freezing is handed to a Freezable helper, in the same way as the special attack
 * projectile. Once the idle animation finishes, the authority moves the object to Dead, which
 * despawns it half a second later; replicas only stop the animation and wait for the authority.
 */
using Syriren.Combat;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Physic;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;

namespace Paris.Game.Actor;

#nullable enable

public class KaraiSuperFlyingKick : Projectile, IFreezable
{
    protected const string CATEGORY_CLASS_KARAI = "Class - Karai Super Flying Kick Projectile";

    #region Properties

    #endregion Properties

    protected Karai _owner;
    protected Freezable _freezable = new();

    #region IFreezable
    public bool IsFrozen => _freezable.IsFrozen;

    public bool StartFreeze(float duration, bool forced = false) => _freezable.StartFreeze(duration, forced);

    public void StopFreeze() => _freezable.StopFreeze();
    #endregion IFreezable

    public override bool HasDynamicBoxes => true;

    public override void Init()
    {
        base.Init();

        _freezable.Setup(this, BodyComponent);
    }

    public override void Reset()
    {
        base.Reset();

        _freezable.Reset();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        _freezable.Tick(deltaTime);
    }

    public override void Throw(GameObject2d owner, ProjectileAttackStats attack, Vector3 acceleration, Vector3 speed, Vector3 maxSpeed, GameObject2d[]? objectsToIgnore = null)
    {
        base.Throw(owner, attack, acceleration, speed, maxSpeed, objectsToIgnore);

        // Records the spawn point after base.Throw has placed the projectile.
        InitialPosition = Position;

        if (owner is Player)
        {
            var player = owner as Player;
            var characterInfo = player!.CharacterInfo;
            if (characterInfo != null)
            {
                Animator.CurrentAnimationTextureID = player.Animator.CurrentAnimationTextureID;
            }
        }
    }

    public override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateIdle(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Tick:
            {
                // Only the authority changes state. Replicas freeze on the last frame until the
                // despawn reaches them.
                if (Animator.Finished)
                {
                    if (HasAuthority)
                    {
                        _fsm.ChangeState((byte)ProjectileState.Dead);
                    }
                    else
                    {
                        StopAnimation();
                    }
                }
            }
            break;
        }
    }

    public override void StateDead(FSM.StateStep stateStep, float deltaTime)
    {
        // Replaces the base dead state completely, since base.StateDead is not called.
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Lingers 0.5 s before despawning; at a deltaTime of 1/60 that is about 30 ticks.
                _deathTimer = 0.5f;
                break;
            case FSM.StateStep.Tick:
                _deathTimer -= deltaTime;
                // Replicas count down too, but only the authority despawns.
                if (_deathTimer <= 0.0f && HasAuthority)
                {
                    Despawn();
                }
                break;
        }
    }
}
