/*
 * A projectile leaves the screen, picks a landing point, shows a target marker there, and then
 * drops back onto that point from above. On the authority, Tick records the height of the screen
 * edge when the missile first goes off screen. After TimeBeforeTargeting off screen, it chooses a
 * target. After a further TimeBeforeFalling, it flips its vertical speed and teleports above that
 * target. Dud missiles have no attack box; if they die without being killed, they leave a ground
 * dud at their position instead of dying normally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalteRia;
using CalteRia.Context;
using CalteRia.Effects;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.System;
using Paris.System.FSM;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor;

public class MetalheadMissile : Projectile
{
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("MetalheadMissile")]
    [Description("Time between being offscreen and showing the target")]
    public float TimeBeforeTargeting { get; set; } = 0.5f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("MetalheadMissile")]
    [Description("Time between showing the target and falling on the player")]
    public float TimeBeforeFalling { get; set; } = 1f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("MetalheadMissile")]
    [Description("")]
    public float KnockbackSpeed { get; set; } = 200f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("MetalheadMissile")]
    [Description("Is a dud?")]
    public bool IsDud { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("MetalheadMissile")]
    [Description("Dud to spawn on ground when landing")]
    [ActorPath(@"Enemy\Boss", typeof(MetalheadGroundDud))]
    public string GroundDudPath { get; set; } = @"Enemy\Boss\MetalheadGroundDud";

    private bool _hasTarget;
    private FX _targetFX;
    /// <summary>
    /// float.MaxValue marks the edge height as not yet recorded.
    /// </summary>
    private float _screenEdgeHeight = float.MaxValue;
    private Vector2 _targetPosition = Vector2.Zero;
    private bool _hasStartedFalling = false;
    private bool _isFalling;
    private bool _wasKilled;

    public MetalheadMissile()
    {
        Deflectable = false;
    }

    /// <summary>
    /// _hasStartedFalling is true only during the tick the fall begins, which forces a network
    /// update for the teleport.
    /// </summary>
    public override bool ShouldUpdateNetwork => base.ShouldUpdateNetwork || _hasStartedFalling;

    public override void Init()
    {
        base.Init();

        // Set to float.MaxValue so the minimum off-screen time before destruction is never reached
        // while the missile waits to fall.
        MinimumOffScreenTimeBeforeDestroying = float.MaxValue;
        if (!ContextManager.Singleton.EditorMode)
        {
            GameObjectPoolManager.Singleton.AddPool(GroundDudPath, 3, true);
        }
    }

    public override void Reset()
    {
        base.Reset();

        _hasTarget = false;
        _targetFX = null;
        _hasStartedFalling = false;
        _isFalling = false;
        _targetPosition = Vector2.Zero;
        _screenEdgeHeight = float.MaxValue;
        _wasKilled = false;
    }

    /// <summary>
    /// A dud returns no flags, so the target search in Tick adds no characters, and duds always use
    /// the random point around Owner.
    /// </summary>
    public override CollisionFlag GetAttackBoxDefaultType()
    {
        if (IsDud)
        {
            // No collision box
            return 0;
        }
        return base.GetAttackBoxDefaultType();
    }

    public override void Tick(float deltaTime)
    {
        // Reset this every frame
        _hasStartedFalling = false;

        // Cleared before base.Tick so it stays true for exactly one frame.
        base.Tick(deltaTime);

        if (HasAuthority)
        {
            if (!IsVisibleOnScreen && _screenEdgeHeight == float.MaxValue)
            {
                // Records the missile's height plus its frame height once, at the first tick it is
                // off screen; the fall starts from there.
                _screenEdgeHeight = Position.Z + Animator.GetCurrentFrameRect().Height;
            }

            if (_offscreenTimer > TimeBeforeTargeting && !_hasTarget)
            {
                _targetPosition = Vector2.Zero;
                Rectangle camRect = Scene2d.Active.CurrentCamera.GetScreenZone();
                // Shrinks the camera zone by 16 units on each side so a target point is never at
                // the very edge of the screen.
                camRect.Inflate(-16, -16);

                List<GameObject2d> potentialTargets = new List<GameObject2d>();
                CollisionFlag boxType = GetAttackBoxDefaultType();
                if ((boxType & CollisionFlag.ENEMY) != 0)
                    potentialTargets.AddRange(Scene.GetGameObjectsOfType<NonPlayerCharacter>());

                if ((boxType & CollisionFlag.PLAYER) != 0)
                    potentialTargets.AddRange(Scene.GetGameObjectsOfType<Player>());

                if (potentialTargets != null)
                {
                    // Keeps only active, on-screen targets that are not dead characters.
                    potentialTargets.RemoveAll(target =>
                        target == null || !target.Active || !target.IsVisibleOnScreen || ((target as Character)?.IsDead ?? false));
                    if (potentialTargets.Count > 0)
                    {
                        // Try to find a position we can target 30 times
                        int numberTries = 30;
                        // Up to 30 attempts; Vector2.Zero marks a rejected point, either because
                        // its inflated box hits walls or players, or because it lies outside the
                        // camera zone.
                        do
                        {
                            GameObject2d candidatePos =
                                potentialTargets[ParisMath.GetRandom(0, potentialTargets.Count - 1)];
                            // Jitters the chosen target by up to 16 units on each axis.
                            _targetPosition = candidatePos.Position2D + ParisMath.GetRandom(-Vector2.One, Vector2.One) * 16;
                            // Can't target things in walls (in a 16 x 16 area)
                            if (Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(CollisionBox.OffsetExt(_targetPosition).InflateExt(16, 16), PlayfieldFlag.WALL | PlayfieldFlag.PLAYER))
                                _targetPosition = Vector2.Zero;
                            // Can't target things offscreen
                            else if (!camRect.Contains(_targetPosition))
                                _targetPosition = Vector2.Zero;
                        }
                        while (--numberTries > 0 && _targetPosition == Vector2.Zero);
                    }
                }

                // No position found
                if (_targetPosition == Vector2.Zero && Owner != null)
                {
                    // Try to find a position we can target 30 times
                    int numberTries = 30;
                    do
                    {
                        // Fallback: a random point 72 to 128 units from Owner, at a random angle.
                        _targetPosition = Owner.Position2D + ParisMath.GetRandom(72, 128) * ParisMath.Vector2FromAngle(ParisMath.GetRandom(0, MathHelper.TwoPi));
                        // Can't target things in walls (in a 16 x 16 area)
                        if (Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(CollisionBox.OffsetExt(_targetPosition).InflateExt(16, 16), PlayfieldFlag.WALL | PlayfieldFlag.PLAYER))
                            _targetPosition = Vector2.Zero;
                        // Can't target things offscreen
                        else if (!camRect.Contains(_targetPosition))
                            _targetPosition = Vector2.Zero;
                    }
                    while (--numberTries > 0 && _targetPosition == Vector2.Zero);
                }

                if (_targetPosition == Vector2.Zero)
                {
                    // With no valid point from either search, the missile despawns, which also
                    // clears any marker.
                    Despawn();
                    return;
                }

                // The marker sits at the playfield height under the target point.
                _targetFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(Metalhead.MissileTargetFXPath, ParisMath.WithZ(_targetPosition.ToVector3(), Scene2d.Active.Playfield.GetHeightAtPos(_targetPosition).Height), true);

                _hasTarget = true;
                // Restarts the off-screen timer so TimeBeforeFalling counts from when the marker
                // appears.
                _offscreenTimer = 0f;
            }
            else if (_offscreenTimer > TimeBeforeFalling && _hasTarget && !_isFalling)
            {
                // Negating both Speed and MaxSpeed reverses the vertical travel, so the missile
                // falls onto the target from above the recorded screen edge.
                BodyComponent.Displacement.Speed = -BodyComponent.Displacement.Speed;
                BodyComponent.Displacement.MaxSpeed = -BodyComponent.Displacement.MaxSpeed;
                Position = new Vector3(_targetPosition, _screenEdgeHeight + Animator.GetCurrentFrameRect().Height);
                _hasStartedFalling = true;
                _isFalling = true;

                // Clears the recorded edge so the next off-screen moment records a fresh height.
                _screenEdgeHeight = float.MaxValue;
            }
        }
    }

    public override void Kill()
    {
        // Marks a dud destroyed by a kill, so StateDead does not also leave a ground dud.
        if (IsDud)
            _wasKilled = true;

        base.Kill();
    }

    public override void Despawn()
    {
        // Removes the target marker together with the missile.
        _targetFX?.Despawn();
        _targetFX = null;

        base.Despawn();
    }

    public override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateIdle(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                // Switches to the downward animation once the vertical speed is negative.
                if (Animator.CurrentAnimationName == ActiveAnimation.ID && BodyComponent.Displacement.Speed.Z < 0f)
                    this.PlayAnimation(ActiveVerticalDownAnimation.ID);

                // Once the dud's one-shot animation finishes, the dud switches to its idle loop.
                if (IsDud && Animator.Finished && Animator.CurrentAnimationName == "Missiledud")
                    this.PlayAnimation("Missiledudidle");
                break;
        }
    }

    public override void StateDead(FSM.StateStep stateStep, float deltaTime)
    {
        if (stateStep == FSM.StateStep.Constructor)
        {
            _targetFX?.Despawn();
            _targetFX = null;

            // A dud that was not killed spawns a ground dud on the authority and returns before
            // the base dead state; on other instances it also returns.
            if (IsDud && !_wasKilled)
            {
                // Spawn the ground dud
                if (HasAuthority)
                {
                    GameObjectPoolManager.Singleton.SpawnObject(GroundDudPath, Position, true);
                    Despawn();
                }
                return;
            }
        }

        base.StateDead(stateStep, deltaTime);
    }
}
