/*
 * Sets up a foot soldier that is thrown off a motorcycle. Setup chooses the knockdown-in-place
 * spawn strategy and sets the facing. It then launches the body sideways against that facing and
 * upward along Z, with gravity pulling it back down, and starts the ascending knockdown animation.
 * If the active scene holds an AutoScrollController, Die is called first. The spawning-state
 * override adds nothing to the base behaviour.
 */
using Paris.System.FSM;
using System.Linq;
using CalteRia;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Actor.Camera;
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using System.ComponentModel;
using Paris.Game.Data;
using CalteRia.Context;
using Paris.Game.System;
using CalteRia.System;
using CalteRia.Game.Data;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Foot Soldier thrown from a motorcycle
    /// </summary>
    public class FootMotorcycleRider : FootSoldier
    {
        #region Fields

        protected const string CATEGORY_CLASS_MOTORIDER = "Class - Motorcycle Rider";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_MOTORIDER)]
        [Description("")]
        public float RiderSpawnHorizontalSpeed { get; set; } = 150f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_MOTORIDER)]
        [Description("")]
        public float RiderSpawnVerticalSpeed { get; set; } = 150f;

        #endregion

        #region Methods

        public void Setup(bool horizontalFlipped)
        {
            Strategy = EnemySpawn.SpawnStrategy.KnockdownInPlace;

            // Any AutoScrollController in the active scene triggers Die, and the rest of Setup
            // still runs after it.
            if(Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().Count() > 0)
            {
                Die();
            }
            HorizontalFlipped = horizontalFlipped;
            // Turns on camera collision for the body while it flies, on top of whatever mask it
            // already has.
            this.BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
            // HorizontalValue acts as a ±1 facing sign, so the throw goes away from the facing
            // side. With the defaults and HorizontalValue = 1, speed is (-150, 0, 150).
            this.BodyComponent.Displacement.Speed = new Vector3(RiderSpawnHorizontalSpeed*-HorizontalValue, 0, RiderSpawnVerticalSpeed);
            // The X cap equals the launch X speed, so horizontal speed cannot grow past it, and Z
            // is capped at GravityMaxSpeed.
            this.BodyComponent.Displacement.MaxSpeed = new Vector3(this.BodyComponent.Displacement.Speed.X, 0, GravityMaxSpeed);
            this.BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);

            this.PlayAnimation(KnockdownAscendingAnim.ID);
        }

        /// <summary>
        /// Every case is empty, so spawning behaves exactly as in the base class.
        /// </summary>
        protected override void SpawnStateSpawning(FSM.StateStep stateStep, float deltaTime)
        {
            base.SpawnStateSpawning(stateStep, deltaTime);
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                case FSM.StateStep.Tick:
                    break;

                case FSM.StateStep.Destructor:
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;
            }

        }

        #endregion

    }
}
