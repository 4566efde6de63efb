/*
 * Turns a turret into one that slides back and forth along a 45-degree diagonal between two Y
 * bounds. Reset derives the direction from the instance flags, and entering the idle state pushes
 * that direction into the body's speed and acceleration. PostTick reverses both when the turret
 * passes a bound. A zero Y spread leaves the direction at zero, so the turret stays still, and the
 * editor draws the diagonal path only when the spread is positive.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Physic;
using Paris.System.FSM;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class MovingTurret : Turret
    {
        protected const string CATEGORY_CLASS_MOVINGTURRET = "Class - MovingTurret";
        protected const string CATEGORY_INSTANCE_MOVINGTURRET = "Instance - MovingTurret";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - MovingTurret")]
        [Description("")]
        public float MovementSpeed { get; set; } = 100f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - MovingTurret")]
        [Description("")]
        public float MovementAcceleration { get; set; } = 0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - MovingTurret")]
        [Description("When placed in the editor, the default position Z.")]
        public float DefaultHeight { get; set; } = 32f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - MovingTurret")]
        [Description("Will the turret move diagonally left or right?")]
        public bool MovementLeft { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - MovingTurret")]
        [Description("From its initial position, will the turret move up or down?")]
        public bool MovementInitialUp { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance - MovingTurret")]
        [Description("Global limits to the position on the Y axis the turret can be. If zero, will not move.")]
        public CalteRia.Types.Range MovementBoundsY { get; set; } = CalteRia.Types.Range.Zero;

        /// <summary>
        /// When set, both components have magnitude sin(QuarterTau / 2), and X and Y are flipped
        /// together on each bounce so the turret stays on the same diagonal.
        /// </summary>
        protected Vector2 _movementDir = Vector2.Zero;

        public MovingTurret()
        {
        }

        public override void Reset()
        {
            if (MovementBoundsY.Spread > 0f)
            {
                // Starts at (-s, +s) with s = sin(QuarterTau / 2). MovementLeft mirrors X to (+s,
                // +s); MovementInitialUp then reverses the whole vector, so (+s, +s) becomes (-s,
                // -s), heading toward the Min bound. The direction is left unchanged when the
                // spread is zero.
                _movementDir = new Vector2(-(float)Math.Sin(ParisMath.QuarterTau / 2f), (float)Math.Sin(ParisMath.QuarterTau / 2f));

                if (MovementLeft)
                    _movementDir = _movementDir.WithX(-_movementDir.X);

                if (MovementInitialUp)
                    _movementDir = _movementDir.WithY(-_movementDir.Y).WithX(-_movementDir.X);
            }

            base.Reset();

            // Cleared after base.Reset so the base reset cannot restore them; the turret's body
            // takes no part in collisions.
            BodyComponent.CollisionMask = CollisionFlag.NONE;
            BodyComponent.CollisionType = CollisionFlag.NONE;
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            // No bouncing while knocked out or frozen.
            if (MovementBoundsY.Spread > 0f && !IsKO && !IsFrozen)
            {
                // Reverses only when the turret is past the bound it is heading toward. Example
                // with bounds 20..80: moving +Y at Y = 81 flips to -Y, and the next flip needs Y <
                // 20, so the turret does not oscillate at the edge.
                if (((_movementDir.Y > 0f && Position.Y > MovementBoundsY.Max) || (_movementDir.Y < 0f && Position.Y < MovementBoundsY.Min)))
                {
                    _movementDir = _movementDir.WithY(-_movementDir.Y).WithX(-_movementDir.X);

                    BodyComponent.Displacement.MaxSpeed = new Vector3(_movementDir * MovementSpeed, 0f);
                    BodyComponent.Displacement.Acceleration = new Vector3(_movementDir * MovementAcceleration, 0f);
                }
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                if (MovementBoundsY.Spread > 0f)
                {
                    if (MovementLeft)
                    {
                        // Draws the travel line with slope +1 through the current position,
                        // matching the (+s, +s) direction. Position (100, 50) with bounds 20..80
                        // gives a line from (70, 20) to (130, 80); the other branch mirrors it to
                        // run from (130, 20) to (70, 80).
                        Renderer.Singleton.DrawLine(new Vector2(Position.X - (Position.Y - MovementBoundsY.Min), MovementBoundsY.Min),
                            new Vector2(Position.X + (MovementBoundsY.Max - Position.Y), MovementBoundsY.Max), Color.Yellow);
                    }
                    else
                    {
                        Renderer.Singleton.DrawLine(new Vector2(Position.X + (Position.Y - MovementBoundsY.Min), MovementBoundsY.Min),
                            new Vector2(Position.X - (MovementBoundsY.Max - Position.Y), MovementBoundsY.Max), Color.Yellow);
                    }
                }
            }
        }

        public override void OnPlacedInEditor()
        {
            // Raises Z by DefaultHeight on placement, so a turret dropped at Z = 0 ends at Z = 32
            // with the default.
            this.Position = this.Position.WithZ(this.Position.Z + DefaultHeight);
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Applied each time Idle is entered; here the acceleration uses the
                        // absolute direction, while PostTick applies the signed direction after a
                        // bounce.
                        BodyComponent.Displacement.MaxSpeed = new Vector3(_movementDir * MovementSpeed, 0f);
                        BodyComponent.Displacement.Acceleration = new Vector3(ParisMath.Abs(_movementDir) * MovementAcceleration, 0f);
                    }
                    break;
            }
        }

        protected override void StatePreDeath(FSM.StateStep stateStep, float deltaTime)
        {
            base.StatePreDeath(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Stops movement when the death sequence begins.
                    BodyComponent.Displacement.ResetSpeed();
                    break;
                case FSM.StateStep.Tick:
                case FSM.StateStep.Destructor:
                case FSM.StateStep.PostTick:
                    break;
            }
        }
    }
}
