/*
 * Drives a projectile that flies out, turns around once and comes back, then reports to a
 * FootBoomerang owner when it dies. Only the authority runs the turn and death checks in Tick.
 * Every turn goes through ChangeDirection, which flips the facing and the horizontal speed and
 * tells replicas through a BoomerangChangeDir message that ProcessMessage replays. Throw records
 * the launch point that both the range check and the return check measure against.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class Boomerang : Projectile
{
    /// <summary>
    /// Largest horizontal distance from InitialPosition before an outgoing boomerang turns,
    /// compared with the absolute difference in X.
    /// </summary>
    public float Range { get; set; }

    /// <summary>
    /// Set once the boomerang has turned, either by ChangeDirection or by a deflection; it blocks a
    /// second turn and switches Tick to the return check.
    /// </summary>
    protected bool _isComingBack;
    /// <summary>
    /// True only when the boomerang died on a camera or playfield edge while returning or
    /// deflected; StateDead hands it to the owner.
    /// </summary>
    private bool _wasDestroyed = false;

    protected FootBoomerang _owner;


    public override void Reset()
    {
        base.Reset();

        if (BodyComponent != null)
        {
            BodyComponent.CollisionMask |= CollisionFlag.PROJECTILE;
        }

        _wasDestroyed = false;
        _isComingBack = false;
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        if (HasAuthority)
        {
            // A horizontal edge contact kills a boomerang that is already returning or was
            // deflected, and turns back one that is still flying out.
            if (BodyComponent.CameraCollision.X != 0.0f || BodyComponent.PlayfieldCollision.X != 0.0f)
            {
                if (_isComingBack || WasDeflected)
                {
                    _wasDestroyed = true;
                    _fsm.ChangeState((byte)ProjectileState.Dead);
                }
                else
                {
                    ChangeDirection();
                }
            }
            else if (global::System.Math.Abs(InitialPosition.X - Position.X) > Range && !_isComingBack)
            {
                // With Range 200 and a rightward throw from X 100, the boomerang turns once X
                // passes 300.
                ChangeDirection();
            }
            else if (_isComingBack && Active && !WasDeflected)
            {
                // After the turn, flipped means moving left, so a boomerang thrown right from X
                // 100 dies at X <= 100. Deflected boomerangs skip this check and end only through
                // the edge check or OnHitTarget.
                if (HorizontalFlipped && Position.X <= InitialPosition.X || !HorizontalFlipped && Position.X >= InitialPosition.X)
                {
                    _fsm.ChangeState((byte)ProjectileState.Dead);
                }
            }
        }
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        // Replicas apply the turn that the authority broadcast; the guard in ChangeDirection
        // ignores a repeat.
        if (messageType == (int)GameNetworkMessageType.BoomerangChangeDir && RemoteRole == NetworkRole.Authority)
        {
            ChangeDirection();
        }
    }

    private void ChangeDirection()
    {
        if (!_isComingBack)
        {
            _isComingBack = true;
            HorizontalFlipped = !HorizontalFlipped;
            // Negating MaxSpeed.X as well keeps the speed clamp pointing the new way.
            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(-BodyComponent.Displacement.Speed.X);
            BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(-BodyComponent.Displacement.MaxSpeed.X);

            if (HasAuthority)
            {
                SendMessage(this, (int)GameNetworkMessageType.BoomerangChangeDir, null, true, true);
            }
        }
    }

    protected override void Deflect()
    {
        base.Deflect();

        // A deflected boomerang counts as returning, so it cannot turn again and skips the range
        // check.
        _isComingBack = WasDeflected;
    }

    public override void Throw(GameObject2d owner, ProjectileAttackStats attack, Vector3 acceleration, Vector3 speed, Vector3 maxSpeed, GameObject2d[] objectsToIgnore = null)
    {
        base.Throw(owner, attack, acceleration, speed, maxSpeed, objectsToIgnore);

        // Taken after base.Throw, so Range and the return check use the position that the base
        // call leaves.
        InitialPosition = Position;
    }

    protected override void OnHitWall(bool hasHitGround)
    {
        if (!Active || _fsm.IsInState((byte)ProjectileState.Dead))
        {
            return;
        }

        if (IsVisibleOnScreen)
        {
            AudioManager.Singleton.PlaySound(HitWallSound);
        }

        // A wall turns back an outgoing boomerang; a returning one is unaffected, because
        // ChangeDirection does nothing then.
        ChangeDirection();
    }

    protected override void OnHitTarget(AttackResult attackResult)
    {
        //if object was destroyed then no behaviour here
        if (!Active)
        {
            return;
        }

        if (IsVisibleOnScreen && !WasDeflected)
        {
            AudioManager.Singleton.PlaySound(HitTargetSound);
        }

        // A hit on Owner kills the boomerang even when DieOnHitTarget is false.
        if (DieOnHitTarget || attackResult.Victim == Owner)
        {
            _fsm.ChangeState((byte)ProjectileState.Dead);
        }

        SendMessage(Owner, (int)GameMessageType.ProjectileHit, new ProjectileHitMessageInfo(this, attackResult));
    }

    public override void StateDead(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateDead(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
            {
                // Runs once on entering Dead, telling a FootBoomerang owner whether the edge check
                // ended it.
                if (Owner is FootBoomerang footBoomerang)
                {
                    footBoomerang.OnBoomerangDone(_wasDestroyed);
                }
                break;
            }
        }
    }
}
