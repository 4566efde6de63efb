/*
 * Deactivates a configured set of other game objects when this breakable reaches a chosen phase of
 * its death, and draws editor links to those objects. The editor builds the Targets list through
 * EditProperty, which toggles each linked handle in or out. At runtime, the pre-death, death and
 * post-death state constructors each pass their own phase to ProcessDeactivation. Only the phase
 * equal to DeactivationEvent clears Active on the targets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.System;
using CalteRia.Graphics;
using CalteRia.Physic;
using CalteRia.Effects;
using CalteRia.Messaging;
using Paris.System.FSM;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class BreakableDeactivator : Breakable
    {
        /// <summary>
        /// Handles are stored rather than objects, so a target may resolve to null at runtime; both
        /// rendering and deactivation skip such entries.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Objects to deactivate on death")]
        public List<CalteRia.GameObject.GameObjectHandle> Targets { get; set; } = new List<CalteRia.GameObject.GameObjectHandle>();

        /// <summary>
        /// Chooses which of the three death phases triggers deactivation; defaults to pre-death.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Breakable")]
        [Description("")]
        public Breakable.BreakableDeathState DeactivationEvent { get; set; } = Breakable.BreakableDeathState.PreDeath;

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Draws one link: an outline around the target's selection zone, a line between the two
        /// positions, and a 4x4 marker centred on each selection zone (the -2 offset centres it, so
        /// a centre at 50 gives a box from 48 to 52).
        /// </summary>
        protected void RenderTarget(GameObject2d obj, Color color)
        {
            if (obj == null)
                return;

            Rectangle ourSelectionZone = GetSelectionZone();
            Rectangle targetSelectionZone = obj.GetSelectionZone();

            Renderer renderer = Renderer.Singleton;
            renderer.DrawRectangle(targetSelectionZone, color, 0);
            renderer.DrawLine(ParisMath.To2D(Position), ParisMath.To2D(obj.Position), color, 0);
            renderer.DrawBox(new Rectangle(ourSelectionZone.Center.X - 2, ourSelectionZone.Center.Y - 2, 4, 4), color);
            renderer.DrawBox(new Rectangle(targetSelectionZone.Center.X - 2, targetSelectionZone.Center.Y - 2, 4, 4), color);
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            // Links are drawn only while this object is selected.
            if (Selected)
            {
                for (int i = 0; i < Targets.Count; ++i)
                    RenderTarget(Targets[i].Object, Color.White);
            }
        }

        public override bool EditProperty(string propertyName, Vector2 mousePos, CalteRia.GameObject.GameObjectHandle linkedObject)
        {
            // Linking with no property name or with Target acts as a toggle: a handle already in
            // the list is removed, otherwise it is appended, so this path never puts the same
            // handle in twice. Returning true reports the edit as handled without passing it to
            // the base class.
            if (propertyName == "" || propertyName == "Target")
            {
                int index = Targets.IndexOf(linkedObject);
                if (index >= 0)
                    Targets.RemoveAt(index);
                else
                    Targets.Add(linkedObject);

                return true;
            }
            return base.EditProperty(propertyName, mousePos, linkedObject);
        }

        /// <summary>
        /// Called from each death state with that state's phase, and the comparison lets only one
        /// of the three calls act. Targets that no longer resolve to an object are skipped.
        /// </summary>
        private void ProcessDeactivation(BreakableDeathState deathState)
        {
            if (DeactivationEvent == deathState)
            {
                foreach (CalteRia.GameObject.GameObjectHandle target in Targets)
                {
                    if (target.Object != null)
                        target.Object.Active = false;
                }
            }
        }

        protected override void StatePreDeath(FSM.StateStep stateStep, float deltaTime)
        {
            base.StatePreDeath(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Runs on entry to the state, after the base class has handled its own entry.
                    ProcessDeactivation(BreakableDeathState.PreDeath);
                    break;
                case FSM.StateStep.Tick:
                case FSM.StateStep.Destructor:
                case FSM.StateStep.PostTick:
                    break;
            }
        }

        protected override void StateDeath(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateDeath(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ProcessDeactivation(BreakableDeathState.Death);
                    break;
                case FSM.StateStep.Tick:
                case FSM.StateStep.Destructor:
                case FSM.StateStep.PostTick:
                    break;
            }
        }

        protected override void StatePostDeath(FSM.StateStep stateStep, float deltaTime)
        {
            base.StatePostDeath(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ProcessDeactivation(BreakableDeathState.PostDeath);
                    break;
                case FSM.StateStep.Tick:
                case FSM.StateStep.Destructor:
                case FSM.StateStep.PostTick:
                    break;
            }
        }
    }
}
