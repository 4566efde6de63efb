/*
 * Wraps a direction action name and forwards ticks and direction queries to the
 * InputDirectionAction it names, returning zero when none was found. Only the string constructor
 * resolves the action, once, through the manager singleton. The sets must therefore be loaded
 * first, and a later change to ID is not looked up again. Network controllers are never ticked.
 */
using Microsoft.Xna.Framework;
using CalteRia.System;
using System;

namespace Paris.System.Input
{
    public abstract class InputDirectionActionIDBase : CollectionID
    {
        private InputDirectionAction _action;

        public InputDirectionActionIDBase()
        {

        }
        public InputDirectionActionIDBase(string id)
        {
            ID = id;
            _action = InputActionManager.Singleton.GetDirectionAction(id);
        }

        public bool IsValid => _action != null;

        public InputDirectionAction Action => _action;

        public virtual void Tick(ParisInputType controllerType, ulong handle, float deltaTime)
        {
            if (controllerType == ParisInputType.Network) return;
            Action?.Tick(controllerType, handle, deltaTime);
        }

        public virtual Vector2 GetDirection(ParisInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (IsValid) return _action.GetDirection(controllerType, justPressed, smooth);
            return Vector2.Zero;
        }

        public virtual float GetDirection(ParisInputType controllerType, InputDirection dir, bool justPressed, bool smooth = false)
        {
            if (IsValid) return _action.GetDirection(controllerType, dir, justPressed, smooth);
            return 0f;
        }
    }
}
