/*
 * A hazard that stays in the Idle state until something calls Fall, which moves it straight to the
 * Dead state. CanFall is true only while Idle, so callers can check it before calling Fall. Reset
 * turns off the body's object and tile collisions, clears its speed and puts it back in Idle. Idle
 * behaviour is whatever the base hazard does.
 */
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Physic;
using Paris.Game.Data;

namespace Paris.Game.Actor
{
    public class Billboard : Hazard
    {        
        #region Consts
        protected const string CATEGORY_CLASS_BILLBOARD = DefaultCategories.CLASS + " - Billboard";
        protected const string CATEGORY_INSTANCE_BILLBOARD = DefaultCategories.INSTANCE + " - Billboard";

        #endregion

        #region Constructors
        public Billboard()
        {
        }
        #endregion
        
        #region Properties

        /// <summary>
        /// Fall leaves Idle for Dead, so this stays false from then until the next Reset.
        /// </summary>
        public bool CanFall
        {
            get => _fsm.IsInState((byte)HazardState.Idle);
        }

        #endregion
        
        #region Methods
        protected override void AddStates()
        {
            base.AddStates();
        }

        public override void Reset()
        {
            base.Reset();

            // The body neither collides with other objects nor with playfield tiles, and it starts
            // from rest.
            if (BodyComponent != null)
            {
                BodyComponent.CollisionMask = CollisionFlag.NONE;
                BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;
                BodyComponent.Displacement.ResetSpeed();
            }
            // Idle is set explicitly after base.Reset, so a reset billboard can always fall again.
            _fsm.ChangeState((byte)HazardState.Idle);
        }

        public void Fall()
        {
            // Fall does not check CanFall; calling it from any state still switches to Dead.
            _fsm.ChangeState((byte)HazardState.Dead);
        }

        protected override void StateIdle(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);
            switch (stateStep)
            {
                case global::Paris.System.FSM.FSM.StateStep.Constructor:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Tick:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.PostTick:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Render:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Destructor:
                    break;
            }
        }

        #endregion
    }
}
