/*
 * Wraps an input action name. Assigning the name looks up the matching InputAction and its set
 * through the InputActionManager singleton. Value and trigger queries are then forwarded to that
 * action, and they return 0 or false while no action was found. It also adds per-controller key
 * repeat for a HeldInputAction: IsJustTriggered arms a timer with the initial delay, Tick counts
 * it down while the action stays triggered and clears it on release, and an expired timer makes
 * the next just-pressed query fire again and re-arm with the repeat delay. The manager must
 * already hold its sets when ID is assigned.
 */
using CalteRia.System;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Paris.System.Input
{
    public abstract class InputActionIDBase : CollectionID
    {
        private InputAction _action;

        [global::System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        private Dictionary<ParisInputType, float?> _repeatTimer = new Dictionary<ParisInputType, float?>();

        public InputActionIDBase()
        {
        }

        public InputActionIDBase(string id)
        {
            ID = id;
        }

        [global::System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        public bool IsValid => _action != null;

        [global::System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        public InputAction Action => _action;

        [global::System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        public InputActionSet Set { get; set; }

        public void Reset()
        {
            _repeatTimer.Clear();
        }

        public virtual void Tick(ParisInputType controllerType, ulong handle, float deltaTime)
        {
            // Network controllers never tick the action or the repeat timer.
            if (controllerType == ParisInputType.Network || Action == null) return;
            _action?.Tick(deltaTime);
            if (_repeatTimer.ContainsKey(controllerType) && _repeatTimer[controllerType] != null)
            {
                // Example: InitialDelay 0.4 and deltaTime 0.1 bring the timer to 0 after four
                // ticks while held; releasing earlier sets it to null, so no repeat fires.
                if (IsTriggered(controllerType)) _repeatTimer[controllerType] -= deltaTime;
                else _repeatTimer[controllerType] = null;
            }
        }

        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                base.ID = value;
                // The cast means this lookup expects the runtime type to be InputActionID. If no
                // loaded set has the name, both the action and Set end up null and IsValid is
                // false.
                _action = InputActionManager.Singleton.GetAction((InputActionID)this);
                Set = InputActionManager.Singleton.GetActionSet(_action);
            }
        }

        public virtual float GetValue(ParisInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (IsValid)
            {
                if (justPressed)
                {
                    // An expired timer counts as a repeat press. The delay is added back rather
                    // than replacing the value, so leftover negative time carries into the next
                    // interval, and the held value is returned instead of the just-pressed one.
                    if (_repeatTimer.ContainsKey(controllerType) && _repeatTimer[controllerType] != null && _repeatTimer[controllerType] <= 0)
                    {
                        _repeatTimer[controllerType] += ((HeldInputAction)_action).RepeatDelay;
                        return _action.GetValue(controllerType, false, smooth);
                    }
                    // Called for its side effect of arming or re-arming the repeat timer; either
                    // way the same just-pressed value is returned below.
                    if (IsJustTriggered(controllerType))
                    {
                        return _action.GetValue(controllerType, justPressed, smooth);
                    }
                }
                return _action.GetValue(controllerType, justPressed, smooth);
            }
            return 0f;
        }

        public virtual bool IsTriggered(ParisInputType controllerType)
        {
            if (IsValid) return _action.IsTriggered(controllerType);
            return false;
        }

        public virtual bool IsJustTriggered(ParisInputType controllerType)
        {
            if (IsValid)
            {
                if (_action.IsJustTriggered(controllerType))
                {
                    // A fresh press restarts the countdown at InitialDelay, replacing any earlier
                    // value.
                    if (_action is HeldInputAction) _repeatTimer[controllerType] = ((HeldInputAction)_action).InitialDelay;
                    return true;
                }
                if (_repeatTimer.ContainsKey(controllerType) && _repeatTimer[controllerType] != null && _repeatTimer[controllerType] <= 0)
                {
                    if (_action is HeldInputAction) _repeatTimer[controllerType] += ((HeldInputAction)_action).RepeatDelay;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the names of every action in this ID's set in set order, or an empty list when
        /// no set is known; InputActionIDProvider uses it as the choice list.
        /// </summary>
        public List<string> GetValues()
        {
            List<string> valueList = new List<string>();
            if (Set != null)
            {
                foreach (InputAction action in Set.Actions)
                {
                    valueList.Add(action.Name);
                }
            }
            return valueList;
        }
    }
}
