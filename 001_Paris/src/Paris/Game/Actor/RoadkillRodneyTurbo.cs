/*
 * Gives the Turbo Rodney a timed grenade drop with a fixed grenade count. Reset draws the first
 * delay, and the roaming tick counts it down. When the delay has run out and the actor is ready
 * and fully on screen, the tick switches the FSM to the grenade-drop state registered in
 * AddStates. That state sets the attack stats loaded in Init and defers to BaseStateAttack. Any
 * projectile shot fans GrenadeCount projectiles out in a ring.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Types;
using Paris.System.FSM;
using Paris.Game.System;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Roadkill Rodney Turbo
    /// </summary>
    public class RoadkillRodneyTurbo : RoadkillRodney
    {
        #region Constants
        // properties that are only used by this class and its derivatives will be in this category
        protected const string CATEGORY_CLASS_ROADKILLRODNEYTURBO = "Class - Roadkill Rodney Turbo";
        #endregion

        #region Serialized variables
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Roadkill Rodney Turbo"), Description("")]
        public Range GrenadeDropDelay { get; set; } = new(5f, 8f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Roadkill Rodney Turbo"), Description("")]
        public int GrenadeCount { get; set; } = 4;
        #endregion

        #region Protected Enums
        protected enum RoadkillRodneyTurboState
        {
            GrenadeDrop = 48,
            Custom = 49,
        }
        #endregion

        #region Protected data
        protected EnemyAttackStats _grenadeDropAttack;
        protected float _grenadeDropTimer;
        #endregion

        #region Public properties        
        #endregion

        #region Protected properties        
        #endregion

        #region Public methods
        public RoadkillRodneyTurbo()
        {
            MaxHP = 10;
        }

        public override void Init()
        {
            base.Init();

            // Editor mode
            if (ContextManager.Singleton.EditorMode)
            {
            }
            // Game mode
            else
            {
                // Loaded only outside editor mode; the as-cast leaves the field null if the entry
                // is not EnemyAttackStats.
                _grenadeDropAttack = AttackList.Singleton.GetAttack("RoadkillRodneyTurboGrenadeDrop") as EnemyAttackStats;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
        }

        public override void Reset()
        {
            // ALWAYS call base 1st
            base.Reset();

            // Each reset draws a fresh delay, so with the default 5 to 8 range the first drop
            // comes no sooner than 5 after a reset.
            _grenadeDropTimer = GrenadeDropDelay.GetRandomFloat();
        }
        #endregion

        #region Protected methods
        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new(StateGrenadeDrop));
        }

        protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
        {
            // Fans GrenadeCount projectiles evenly around a full turn starting at pi/4; with 4 the
            // angles are 45, 135, 225 and 315 degrees, with 0 nothing spawns, and null is returned
            // either way.
            for (int i = 0; i < GrenadeCount; i++)
            {
                float dir = (MathHelper.TwoPi * i / GrenadeCount) + (MathHelper.PiOver4);
                Projectile.Spawn(this, attack, GetProjectileSpawnPosition(attack), new Vector3(ParisMath.Vector2FromAngle(dir), 1));
            }
            return null;
        }

        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            // ALWAYS call base 1st
            base.StateRoaming(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                case FSM.StateStep.Tick:
                    // Skipped when the base roaming step already changed state this tick, and on
                    // copies without authority.
                    if (!_fsm.HasChanged && HasAuthority)
                    {
                        // The timer keeps falling below zero while the actor is not ready, so the
                        // drop fires on the first tick the actor becomes ready.
                        _grenadeDropTimer -= deltaTime;
                        if (_grenadeDropTimer <= 0 && IsReadyToAttack)
                        {
                            if (IsFullyOnScreen)
                            {
                                _fsm.ChangeState((byte)RoadkillRodneyTurboState.GrenadeDrop);
                            }
                            // Redrawn even when the actor is not fully on screen, so an expiry off
                            // screen skips the drop and starts a new wait.
                            _grenadeDropTimer = GrenadeDropDelay.GetRandomFloat();
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }

        // IMPORTANT: put states below in alphabetic order
        protected void StateGrenadeDrop(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _grenadeDropAttack;
                    // The CAMERA bit is only added if the actor is fully on screen when the state
                    // starts; outside Survival it is removed again on exit.
                    if (IsFullyOnScreen)
                    {
                        // just in case of being pushed, ignore Below-Screen collisions
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    if (GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        // restore Below-Screen collisions
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                    }
                    break;
            }

            // Called for every step after this state's own handling, so the shared attack logic
            // runs after the setup above.
            BaseStateAttack(stateStep, deltaTime);
        }
        #endregion
    }
}
