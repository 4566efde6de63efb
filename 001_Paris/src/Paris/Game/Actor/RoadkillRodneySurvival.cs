/*
 * Adds a rank-based grenade drop on top of the base Rodney behaviour. SetRank seeds
 * _grenadeDropTimer from the current rank's delay range. While roaming, the timer counts down;
 * once it expires with the actor ready and fully on screen, the FSM switches to the grenade-drop
 * state that AddStates registers. That state picks the rank's attack stats and hands off to
 * BaseStateAttack. Any projectile shot goes through the ShootProjectileAttack override, which fans
 * the rank's grenade count out in a ring.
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
    /// Roadkill Rodney Survival mode
    /// </summary>
    public class RoadkillRodneySurvival : RoadkillRodney
    {
        #region Constants
        // properties that are only used by this class and its derivatives will be in this category
        protected const string CATEGORY_CLASS_ROADKILLRODNEYSURVIVAL = "Class - Roadkill Rodney Survival";
        #endregion

        #region Serialized variables
        /// <summary>
        /// Range that the drop timer is drawn from at rank 2, both in SetRank and after each drop
        /// attempt; it is counted down in the same units as deltaTime.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Rank"), Description("")]
        public Range GrenadeDropDelayRank2 { get; set; } = new(5f, 8f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Rank"), Description("")]
        public Range GrenadeDropDelayRank3 { get; set; } = new(5f, 8f);

        /// <summary>
        /// Grenades fanned out per projectile shot at rank 2; the default 4 gives one every 90
        /// degrees.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Rank"), Description("")]
        public int GrenadeCountRank2 { get; set; } = 4;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Rank"), Description("")]
        public int GrenadeCountRank3 { get; set; } = 4;
        #endregion

        #region Protected Enums
        /// <summary>
        /// State IDs cast to byte for _fsm.ChangeState; GrenadeDrop is the one the roaming tick
        /// switches to.
        /// </summary>
        protected enum RoadkillRodneySurvivalState
        {
            GrenadeDrop = 48,
            Custom = 49,
        }
        #endregion

        #region Protected data
        protected EnemyAttackStats _grenadeDropAttackRank2;
        protected EnemyAttackStats _grenadeDropAttackRank3;
        /// <summary>
        /// Time left until the next drop attempt; at zero or below it keeps the roaming gate
        /// closed.
        /// </summary>
        protected float _grenadeDropTimer;

        /// <summary>
        /// Rank 1, or any rank above 3, yields 0 grenades and a default Range, so the fan loop
        /// spawns nothing.
        /// </summary>
        private int CurrentGrenadeCount => Rank == 2 ? GrenadeCountRank2 : (Rank == 3 ? GrenadeCountRank3 : 0);
        private Range CurrentGrenadeDropDelay => Rank == 2 ? GrenadeDropDelayRank2 : (Rank == 3 ? GrenadeDropDelayRank3 : default);
        #endregion

        #region Public properties        
        #endregion

        #region Protected properties        
        #endregion

        #region Public methods
        public RoadkillRodneySurvival()
        {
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
                // Loaded only in game mode; the as-cast leaves a field null if its entry is not
                // EnemyAttackStats.
                _grenadeDropAttackRank2 = AttackList.Singleton.GetAttack("RoadkillRodneySurvivalRank2GrenadeDrop") as EnemyAttackStats;
                _grenadeDropAttackRank3 = AttackList.Singleton.GetAttack("RoadkillRodneySurvivalRank3GrenadeDrop") as EnemyAttackStats;
            }
        }

        public override void Reset()
        {
            // ALWAYS call base 1st
            base.Reset();
        }

        public override void SetRank(int rank)
        {
            base.SetRank(rank);
            // Switches on Rank rather than the argument, so the value base.SetRank settled on
            // picks the delay; rank 2 with the default 5 to 8 range starts the timer somewhere
            // between 5 and 8.
            switch(Rank)
            {
                case 2:
                    _grenadeDropTimer = GrenadeDropDelayRank2.GetRandomFloat();
                    break;

                case 3:
                    _grenadeDropTimer = GrenadeDropDelayRank3.GetRandomFloat();
                    break;

                default:
                    // A zero timer fails the _grenadeDropTimer > 0 test in StateRoaming, so no
                    // grenades drop at other ranks.
                    _grenadeDropTimer = 0;
                    break;
            }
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
            // Spreads CurrentGrenadeCount projectiles evenly around a full turn, offset by a
            // quarter of pi; with 4, j = 0..3 gives 45, 135, 225 and 315 degrees, and with 0 the
            // body never runs.
            for (int i = CurrentGrenadeCount, j = 0; j < i; j++)
            {
                float dir = (MathHelper.TwoPi * j / i) + (MathHelper.PiOver4);
                Projectile.Spawn(this, attack, GetProjectileSpawnPosition(attack), new Vector3(ParisMath.Vector2FromAngle(dir), 1));
            }
            // Several projectiles are spawned and none is singled out as the result.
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
                    // Skipped when the base roaming step already changed state this tick, on
                    // copies without authority, at rank 1, and while the timer is not positive.
                    if (!_fsm.HasChanged && HasAuthority && Rank > 1 && _grenadeDropTimer > 0)
                    {
                        // Hold the last positive value until ready, so the gate above stays open.
                        if (_grenadeDropTimer > deltaTime || IsReadyToAttack)
                            _grenadeDropTimer -= deltaTime;
                        // Example at 60 fps: with the timer at 0.01, deltaTime 0.0167 and the
                        // actor not ready, the timer stays at 0.01; on the first ready tick it
                        // falls to about -0.007 and this branch runs.
                        if (_grenadeDropTimer <= 0 && IsReadyToAttack)
                        {
                            if (IsFullyOnScreen)
                            {
                                _fsm.ChangeState((byte)RoadkillRodneySurvivalState.GrenadeDrop);
                            }
                            // The timer is redrawn even when the actor is not fully on screen, so
                            // an off-screen expiry skips that drop rather than waiting for it.
                            _grenadeDropTimer = CurrentGrenadeDropDelay.GetRandomFloat();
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
                    // Any rank other than 2 gets the rank-3 stats; the roaming tick only enters
                    // this state at ranks 2 or 3.
                    CurrentEnemyAttack = (Rank == 2) ? _grenadeDropAttackRank2 : _grenadeDropAttackRank3;
                    if (IsFullyOnScreen)
                    {
                        // just in case of being pushed, ignore Below-Screen collisions
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // The CAMERA bit is cleared on exit only outside Survival mode; in Survival,
                    // once added here, it stays set.
                    if (GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        // restore Below-Screen collisions
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                    }
                    break;
            }

            // Runs for every step after the switch, so the shared attack logic follows this
            // state's own setup and teardown.
            BaseStateAttack(stateStep, deltaTime);
        }
        #endregion
    }
}
