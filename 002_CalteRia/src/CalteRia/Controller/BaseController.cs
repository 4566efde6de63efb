/*
 * Wraps one input device, identified by an input type and a handle, and answers action, direction
 * and rumble queries for it. Each query forwards to the input singleton or to the action ID,
 * passing the current controller type. Tick re-activates the named input set on every call. The
 * static helpers pick the default buttons to show for an action: they fetch the action's inputs,
 * take the first one whose source fits the controller type, and return either that input's ID or
 * the IDs of every input in its combo group.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Paris.System.Input;
using System.Collections.Generic;

namespace CalteRia.Controller
{
    public class BaseController
    {
        /// <summary>
        /// Stays Touch until SetInputType is called. Every query in the class reads it through
        /// GetControllerType, so subclasses that override that method bypass this field.
        /// </summary>
        protected ParisInputType _inputType = ParisInputType.Touch;

        /// <summary>
        /// Stays 0 until SetInputType is called. It is passed to the input singleton alongside the
        /// type to select the device for set activation and rumble.
        /// </summary>
        public ulong InputHandle { get; private set; } = 0;
        /// <summary>
        /// Holds the name of the input set that Tick activates. Changing it takes effect on the
        /// next Tick, not immediately.
        /// </summary>
        public string ActiveSet { get; set; } = "Menu";

        public virtual ParisInputType GetControllerType()
        {
            return _inputType;
        }
        public virtual GamePadButtonType GetButtonType()
        {
            return GamePadButtonType.XBOX;
        }
        /// <summary>
        /// Changes the device that all later queries and rumble calls address, because both values
        /// are read fresh on every call.
        /// </summary>
        public virtual void SetInputType(ParisInputType controllerType, ulong handle)
        {
            InputHandle = handle;
            _inputType = controllerType;
        }
        public virtual void Tick(float deltaTime)
        {
            // Runs on every tick rather than once, so the active set and device are re-applied
            // each frame.
            InputManagerBase.Singleton.ActivateSet(ActiveSet, GetControllerType(), InputHandle);
        }
        public virtual Vector2 GetDirection(InputDirectionActionID inputId, bool justPressed, bool shouldGetMouseDelta = false)
        {
            // An invalid ID yields Vector2.Zero without querying input. This path passes false as
            // the third argument, while GetSmoothDirection passes true and forces justPressed to
            // false.
            if (inputId.IsValid)
                return inputId.GetDirection(GetControllerType(), justPressed, false);
            else
                return Vector2.Zero;
        }

        public void SetRumble(RumbleLevel rumble, float duration)
        {
            InputManagerBase.Singleton.SetRumble(GetControllerType(), InputHandle, rumble, duration);
        }

        public void SetRumble(float motor, float duration)
        {
            // Uses the single motor value for both motor arguments.
            InputManagerBase.Singleton.SetRumble(GetControllerType(), InputHandle, motor, motor, duration);
        }

        public virtual Vector2 GetSmoothDirection(InputDirectionActionID inputId, bool rightStick)
        {
            if (inputId.IsValid)
                return inputId.GetDirection(GetControllerType(), false, true);
            else
                return Vector2.Zero;
        }

        public virtual bool PressedMouseAccept()
        {
            return false;
        }

        public virtual bool Disconnected()
        {
            return false;
        }
        /// <summary>
        /// Clears the outputs first, so a false result always leaves XBOXONE and an empty list.
        /// Controller types match gamepad axes or buttons, Keyboard matches keyboard or mouse
        /// buttons, and Touch matches touch. Any other type matches nothing and returns false.
        /// </summary>
        private static bool GetDefaultButtonsForInputs(ParisInputType controllerType, IEnumerable<InputData> inputs, out GamePadButtonType resultButtonType, List<int> resultButtons)
        {
            resultButtonType = GamePadButtonType.XBOXONE;
            resultButtons.Clear();

            InputData foundInput = null;

            foreach (InputData input in inputs)
            {
                bool foundCorrectInputSource = false;

                if (InputManagerBase.IsInputTypeController(controllerType))
                {
                    foundCorrectInputSource = input.Source == InputSource.GamepadAxis || input.Source == InputSource.GamepadButton;
                }
                else if (controllerType == ParisInputType.Keyboard)
                {
                    foundCorrectInputSource = input.Source == InputSource.Keyboard || input.Source == InputSource.MouseButton;
                }
                else if (controllerType == ParisInputType.Touch)
                {
                    foundCorrectInputSource = input.Source == InputSource.Touch;
                }
                
                if (foundCorrectInputSource)
                {
                    // The button type comes from the singleton only once a matching input is
                    // found. Otherwise it stays at the XBOXONE default.
                    resultButtonType = InputManagerBase.Singleton.GetButtonType(controllerType);
                    foundInput = input;
                    break;
                }
            }

            if (foundInput != null)
            {
                // An input with no combo group yields exactly one ID. Otherwise a second pass over
                // all inputs adds, in enumeration order, every input in the same group, including
                // the found one and inputs from other sources. For example, two inputs in one
                // group produce two IDs.
                if (foundInput.ComboGroupIndex == InputData.ComboGroup.None)
                {
                    if(controllerType == ParisInputType.Touch)
                    {
                        resultButtons.Add(foundInput.GetTouchButtonInputID());
                    }
                    else
                    {
                        resultButtons.Add(foundInput.GetPreswappedInputID(controllerType));
                    }
                }
                else
                {
                    foreach (InputData input in inputs)
                    {
                        if (input.ComboGroupIndex != foundInput.ComboGroupIndex)
                        {
                            continue;
                        }

                        if (controllerType == ParisInputType.Touch)
                        {
                            resultButtons.Add(input.GetTouchButtonInputID());
                        }
                        else
                        {
                            resultButtons.Add(input.GetPreswappedInputID(controllerType));
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false with a cleared list and XBOXONE when the controller or action is null, or
        /// when the action manager reports no inputs. The caller owns the list, which is
        /// overwritten.
        /// </summary>
        public static bool GetDefaultButtonsForAction(BaseController controller, InputActionID action, out GamePadButtonType resultButtonType, List<int> resultButtons)
        {
            resultButtonType = GamePadButtonType.XBOXONE;
            resultButtons.Clear();
            if (controller != null && action != null)
            {
                if (InputActionManager.Singleton.GetInputsForAction(controller, action, out var tempInputs))
                {
                    return GetDefaultButtonsForInputs(controller.GetControllerType(), tempInputs, out resultButtonType, resultButtons);
                }
            }
            return false;
        }

        public virtual void Reset()
        {
        }

        public virtual bool IsTriggered(InputActionID action)
        {
            return action.IsTriggered(GetControllerType());
        }

        public virtual bool IsJustTriggered(InputActionID action)
        {
            return action.IsJustTriggered(GetControllerType());
        }

        public float GetValue(InputActionID action, bool justPressed, bool smooth = false)
        {
            return action.GetValue(GetControllerType(), justPressed, smooth);
        }

        public virtual void LogDump() { }
    }
}
