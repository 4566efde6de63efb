/*
 * Abstract player controller that adds gameplay direction input on top of the menu controller. For
 * keyboard input, a mouse-movement fallback is used when the direction action reports nothing.
 * WritePacket appends the current direction as two floats. The player index is taken from the
 * controller type, and a step counter tracks a twelve-press key or button sequence across calls to
 * DidTributeCode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Paris.System.Input;

namespace CalteRia.Controller
{
    public abstract class PlayerController : MainController
    {
        /// <summary>
        /// The two arrays are parallel sequences of 12 entries each, one for keyboard and one for
        /// gamepad; _tributeCodeStep indexes whichever one matches the input type.
        /// </summary>
        public static readonly Keys[] TRIBUTE_CODE_KEYS = { Keys.Left, Keys.Left, Keys.Left, Keys.Right, Keys.Right, Keys.Right, Keys.Up, Keys.Down, Keys.Up, Keys.Down, Keys.E, Keys.Space };
        public static readonly Buttons[] TRIBUTE_CODE_BUTTONS = { Buttons.DPadLeft, Buttons.DPadLeft, Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadRight, Buttons.DPadRight, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadUp, Buttons.DPadDown, Buttons.Y, Buttons.A };

        /// <summary>
        /// Compared against ControllerPressedKey's result to recognise the case where no button was
        /// pressed.
        /// </summary>
        private const Buttons NoButtonPressed = (Buttons)(-1);

        protected Vector2 _mouseAnalogPosition = Vector2.Zero;
        protected Vector2 _lastMouseAnalogPosition = Vector2.Zero;
        /// <summary>
        /// Holds the number of correct presses made so far, from 0 up to 11; reaching 12 ends the
        /// sequence and resets it.
        /// </summary>
        private int _tributeCodeStep = 0;

        public PlayerController() : base()
        {
        }

        public abstract Vector2 GetDirection(bool justPressed);

        public override Vector2 GetDirection(InputDirectionActionID inputId, bool justPressed, bool shouldGetMouseDelta = false)
        {
            Vector2 dir = base.GetDirection(inputId, justPressed, shouldGetMouseDelta);

            // The fallback applies only when the caller asks for it, the input is the keyboard,
            // and the direction action gave exactly zero.
            if (shouldGetMouseDelta && _inputType == ParisInputType.Keyboard && dir == Vector2.Zero)
                dir = InputManagerBase.Singleton.GetMouseDeltaPosition((int)_inputType);

            return dir;
        }

        public override void WritePacket(BinaryWriter packetWriter, bool shouldZeroOut)
        {
            base.WritePacket(packetWriter, shouldZeroOut);

            Vector2 dir = Vector2.Zero;

            // When zeroing out, (0, 0) is still written, so the packet always carries two floats
            // (8 bytes) after whatever the base writes.
            if (!shouldZeroOut)
                dir = GetDirection(false);

            packetWriter.Write(dir.X);
            packetWriter.Write(dir.Y);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            base.ReadPacket(packetReader);
        }

        public override bool Disconnected()
        {
            return InputManagerBase.Singleton.IsDisconnected(GetControllerType(), InputHandle);
        }

        public override PlayerIndex GetPlayerIndex()
        {
            // Same enum-offset arithmetic as GetControllerIndex; non-controller types fall back to
            // the base default, PlayerIndex.One.
            if (InputManagerBase.IsInputTypeController(_inputType))
                return (PlayerIndex)(_inputType - ParisInputType.Controller1);

            return base.GetPlayerIndex();
        }

        public override Vector2 GetMouseDelta()
        {
            return InputManagerBase.Singleton.GetMouseDeltaPosition((int)_inputType);
        }

        public void ResetTributeCode()
        {
            _tributeCodeStep = 0;
        }

        /// <summary>
        /// Each call inspects at most one new press. A correct press advances the step and a wrong
        /// press resets it; the method returns true only on the call that completes the last entry.
        /// </summary>
        public bool DidTributeCode()
        {
            bool hasPressed = false; // has the player pressed anything at all yet
            bool isCorrect = false; // the code is correct, or just started

            if (_inputType == ParisInputType.Keyboard)
            {
                Keys keyPressed = InputManagerBase.Singleton.KeyboardJustPressedKey(false);

                if (keyPressed != Keys.None)
                {
                    hasPressed = true;
                    Keys correctButton = TRIBUTE_CODE_KEYS[_tributeCodeStep];
                    isCorrect = keyPressed == correctButton;
                }
            }
            else if (_inputType <= ParisInputType.Controller6)
            {
                Buttons buttonPressed = InputManagerBase.Singleton.ControllerPressedKey((int)_inputType);

                if (buttonPressed != NoButtonPressed)
                {
                    hasPressed = true;
                    isCorrect = buttonPressed == TRIBUTE_CODE_BUTTONS[_tributeCodeStep];
                }
            }

            // When nothing is pressed the step is left unchanged, so pausing between presses does
            // not break the sequence.
            if (hasPressed)
            {
                // A wrong press resets to step 0 and does not count as the first press of a new
                // attempt: at step 2, pressing Right resets, and Left is needed again.
                if (!isCorrect)
                    ResetTributeCode();
                else
                {
                    _tributeCodeStep = _tributeCodeStep + 1;

                    // With 11 keys already correct, a Space press makes the step 12, which equals
                    // the length; the counter resets and the method reports success.
                    if (_tributeCodeStep == TRIBUTE_CODE_BUTTONS.Length)
                    {
                        ResetTributeCode();
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
