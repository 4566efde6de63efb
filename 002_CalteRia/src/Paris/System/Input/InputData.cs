/*
 * Holds one binding between an input action and a physical input: a source kind plus one integer
 * InputID, with a per-source enum field (key, axis, button, mouse button, virtual button)
 * mirroring that ID for editing. The enum setters derive InputID when their source is active; in
 * editor mode the Source and InputID setters translate the other way, from ID back to enum, while
 * InputActionManager reports it is serializing. Static tables translate gamepad axes and buttons
 * to ParisButton codes and back. For touch bindings, Position and VirtualRectangle turn percentage
 * coordinates into screen pixels using the renderer, the window's safe-area insets and static
 * layout settings shared by every instance. The binary save keeps only the ID, the source and the
 * combo group.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Paris.System.Input
{
    /// <summary>
    /// Only _source and _inputID decide what input is read. The Key, Axis, Button, MouseButton and
    /// VirtualButton properties are XmlIgnore views that are re-derived from the ID when needed.
    /// </summary>
    [ParisSerializable]
    public class InputData
    {
        public enum GamepadAxis
        {
            LeftTrigger,
            RightTrigger,
            LeftStickUp,
            LeftStickDown,
            LeftStickLeft,
            LeftStickRight,
            RightStickUp,
            RightStickDown,
            RightStickLeft,
            RightStickRight,

            [Browsable(false)]
            Count   //count doubles as a NONE value!
        }

        public enum GamepadButton
        {
            A,
            B,
            X,
            Y,

            Start,
            Back,

            LeftShoulder,
            RightShoulder,
            LeftTrigger,
            RightTrigger,
            LeftStickClick,
            RightStickClick,

            [Browsable(false)] BigButton,

            DPadUp,
            DPadDown,
            DPadLeft,
            DPadRight,

            [Browsable(false)] Count    //count doubles as a NONE value!
        }

        /// <summary>
        /// None is -1, so ComboGroup1 is 0 and Count is 4. Count therefore equals the number of
        /// real groups and can size arrays indexed by group.
        /// </summary>
        public enum ComboGroup
        {
            None = -1,
            ComboGroup1,
            ComboGroup2,
            ComboGroup3,
            ComboGroup4,

            [Browsable(false)] Count
        }

        /// <summary>
        /// Linear lookup table used in both directions by the axis conversion methods below.
        /// LeftTrigger and RightTrigger map to the same ParisButton codes as the entries of the
        /// button table, so one ParisButton code can resolve to either an axis or a button.
        /// </summary>
        static readonly Tuple<GamepadAxis, ParisButton>[] GamepadAxisAndParisButton = new Tuple<GamepadAxis, ParisButton>[]
        {
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.LeftStickDown, ParisButton.LeftStickDown),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.LeftStickLeft, ParisButton.LeftStickLeft),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.LeftStickRight, ParisButton.LeftStickRight),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.LeftStickUp, ParisButton.LeftStickUp),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.LeftTrigger, ParisButton.LeftTrigger),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.RightStickDown, ParisButton.RightStickDown),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.RightStickLeft, ParisButton.RightStickLeft),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.RightStickRight, ParisButton.RightStickRight),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.RightStickUp, ParisButton.RightStickUp),
            new Tuple<GamepadAxis, ParisButton>(GamepadAxis.RightTrigger, ParisButton.RightTrigger),
        };

        /// <summary>
        /// Button counterpart of the axis table. It includes BigButton even though that value is
        /// hidden from the property grid, so that value still converts both ways.
        /// </summary>
        static readonly Tuple<GamepadButton, ParisButton>[] GamepadButtonsAndParisButton = new Tuple<GamepadButton, ParisButton>[]
        {
            new Tuple<GamepadButton, ParisButton>(GamepadButton.A, ParisButton.A),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.B, ParisButton.B),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.Back, ParisButton.Back),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.BigButton, ParisButton.BigButton),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.DPadDown, ParisButton.DPadDown),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.DPadLeft, ParisButton.DPadLeft),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.DPadRight, ParisButton.DPadRight),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.DPadUp, ParisButton.DPadUp),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.LeftShoulder, ParisButton.LeftShoulder),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.LeftTrigger, ParisButton.LeftTrigger),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.LeftStickClick, ParisButton.LeftStickClick),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.RightShoulder, ParisButton.RightShoulder),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.RightTrigger, ParisButton.RightTrigger),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.RightStickClick, ParisButton.RightStickClick),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.Start, ParisButton.Start),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.X, ParisButton.X),
            new Tuple<GamepadButton, ParisButton>(GamepadButton.Y, ParisButton.Y)
        };

        /// <summary>
        /// Bounds for the shared layout settings below: offsets of -150..150, scale steps of -3..3
        /// and spacing steps of -1..2. Nothing in this class clamps the static fields to them.
        /// </summary>
        public static readonly int AxisMinValue = -150, AxisMaxValue = 150, ScaleMinValue = -3, ScaleMaxValue = 3, SpacingMinValue = -1, SpacingMaxValue = 2;
        /// <summary>
        /// Each scale step adds or removes 12.5% of the base button size. Each spacing step moves a
        /// button by twice its distance in percent from the bottom-right corner.
        /// </summary>
        public static readonly float CustomScaleFactor = .125f, CustomSpacingFactor = 2f;
        /// <summary>
        /// Static, so every touch binding shares one pad offset and scale and one button offset,
        /// scale and spacing. Changing them moves all virtual inputs at once.
        /// </summary>
        public static int PadXAxis, PadYAxis, PadScale;
        public static int ButtonsXAxis, ButtonsYAxis, ButtonsScale, ButtonsSpacing;

        [Category("Input Specific to Source"), Description("If Source is Keyboard, this is the Key input.")]
        [XmlIgnore]
        public Keys Key
        {
            get { return _key; }
            set
            {
                // The ID is refreshed only when Keyboard is already the source. Outside editor
                // mode the Source setter never recomputes the ID, so setting Key before Source
                // leaves InputID unchanged.
                _key = value;
                if (Source == InputSource.Keyboard)
                    ApplyKeyboard();
            }
        }
        private Keys _key = Keys.None;

        [Category("Data"), Description("If Source is GamepadAxis, this is the value [0.0 .. 1.0] of the deadzone, below which the axis will report 0.")]
        public float Deadzone { get; set; } = 0.3f;

        [Category("Input Specific to Source"), Description("If Source is GamepadButton, this is the Button input.")]
        [XmlIgnore]
        public GamepadAxis Axis
        {
            get { return _axis; }
            set
            {
                // As with Key, InputID follows only when the source is GamepadAxis. The stored ID
                // is the ParisButton code from the axis table, not the GamepadAxis value itself.
                _axis = value;
                if (Source == InputSource.GamepadAxis)
                    _inputID = (int)GetParisButtonFromGamepadAxis(_axis);
            }
        }
        private GamepadAxis _axis = GamepadAxis.LeftStickUp;

        [Category("Input Specific to Source"), Description("If Source is GamepadButton, this is the Button input.")]
        [XmlIgnore]
        public GamepadButton Button
        {
            get { return _button; }
            set
            {
                // InputID receives the mapped ParisButton code. For example, GamepadButton.Start
                // stores (int)ParisButton.Start.
                _button = value;
                if (Source == InputSource.GamepadButton)
                    _inputID = (int)GetParisButtonFromGamepadButton(_button);
            }
        }
        private GamepadButton _button = GamepadButton.A;

        [Category("Input Specific to Source"), Description("If Source is MouseButton, this is the Mouse Button input.")]
        [XmlIgnore]
        public ParisMouseButton MouseButton
        {
            get { return _mouseButton; }
            set
            {
                _mouseButton = value;
                if (Source == InputSource.MouseButton)
                    ApplyMouseButton();
            }
        }
        private ParisMouseButton _mouseButton = ParisMouseButton.Left;

        [Category("Input Specific to Source"), Description("If Source is Touch, this is the Virtual Button input.")]
        [XmlIgnore]
        public ParisVirtualButton VirtualButton
        {
            get { return _virtualButton; }
            set
            {
                _virtualButton = value;
                if (Source == InputSource.Touch)
                    ApplyVirtualButton();
            }
        }
        private ParisVirtualButton _virtualButton = ParisVirtualButton.Attack;

        /// <summary>
        /// Pixel bounds of a touch control, centred on Position. Directional pad entries from
        /// DPadUp through Stick use the shared pad offset and scale. Every other virtual button
        /// uses the shared button offset and scale, plus a spacing shift.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public Rectangle VirtualRectangle
        {
            get
            {
                var inputId = (ParisVirtualButton)InputID;

                Vector2 drawOffset = Vector2.Zero;
                float sizeScale = 0f;

                if (ParisVirtualButton.DPadUp <= inputId && inputId <= ParisVirtualButton.Stick)
                {
                    drawOffset = new Vector2(PadXAxis, PadYAxis);
                    sizeScale = PadScale;
                }
                else
                {
                    // Distance, in percent, from the bottom-right corner. With PositionX 90,
                    // PositionY 80 and ButtonsSpacing 1, this gives (10, 20), and the spacing
                    // becomes -(10, 20) * 1 * 2 = (-20, -40) pixels, pulling that button further
                    // left and up than one nearer the corner.
                    var symmetricPosition = new Vector2(100f - PositionX, 100f - PositionY);
                    var spacing = -(symmetricPosition * ButtonsSpacing * CustomSpacingFactor);
                    drawOffset = new Vector2(ButtonsXAxis, ButtonsYAxis) + spacing;
                    sizeScale = ButtonsScale;
                }

                Vector2 realPosition = Position + drawOffset;

                // Size1080 is in 1080p units, so DeviceScale converts it to device pixels. With
                // Size1080 144, DeviceScale 1 and a scale step of 2: 144 + 144 * 0.125 * 2 = 180.
                // A step of -3 gives 144 - 54 = 90. The result is rounded up.
                float basicSize = Size1080 * Renderer.Singleton.DeviceScale;
                int realSize = (int)Math.Ceiling(basicSize + (basicSize * CustomScaleFactor * sizeScale));

                //offset to account for size
                realPosition -= realSize * .5f * Vector2.One;

                // Half the size was subtracted from both coordinates, so the square's centre sits
                // on the offset position.
                return new Rectangle((int)realPosition.X, (int)realPosition.Y, realSize, realSize);
            }
        }


        /// <summary>
        /// Converts PositionX and PositionY from percentages to screen pixels, rounded to whole
        /// values.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                var renderer = Renderer.Singleton;

                float remappedX = PositionX * 0.01f;
                float remappedY = PositionY * 0.01f;

                float newX, newY;
                // With this cheat active, both percentages span the renderer's render area, offset
                // by its origin.
                if (CheatManager.Singleton.IsActive(Syriren.Cheats.VirtualInside))
                {
                    newX = (int)Math.Round(remappedX * renderer.RenderArea.Width + renderer.RenderArea.X);
                    newY = (int)Math.Round(remappedY * renderer.RenderArea.Height + renderer.RenderArea.Y);
                }
                else
                {
                    // The horizontal percentage spans the full viewport width minus the key
                    // window's left and right safe-area insets. For example, a 2000-pixel viewport
                    // with 50-pixel insets on each side maps PositionX 50 to 50 + 0.5 * 1900 =
                    // 1000.
                    var safeArea = UIKit.UIApplication.SharedApplication.KeyWindow.SafeAreaInsets;

                    float xOffset = (float)safeArea.Left;
                    float xOffsetRight = (float)safeArea.Right;
                    float newWidth = renderer.FullScreenViewport.Width - xOffset - xOffsetRight;
                    newX = (int)Math.Round(xOffset + remappedX * newWidth);

                    // Vertically, controls stay in a band at the bottom of the viewport, whose
                    // height is the renderer's FixedSize.Y scaled to the device. With a viewport
                    // height of 1080, DeviceScale 1 and FixedSize.Y 300, the band starts at 780,
                    // and PositionY 50 lands at 780 + 0.5 * 300 = 930.
                    float yButtonOffset = renderer.DeviceScale * renderer.FixedSize.Y;
                    float availableMovingZone = renderer.FullScreenViewport.Height - yButtonOffset;

                    newY = (int)Math.Round(availableMovingZone + remappedY * yButtonOffset);
                }

                return new Vector2(newX, newY);
            }
        }

        [Category("Data"), Description("If this belongs to a combo group, then all buttons in the same group must be pressed together.")]
        public ComboGroup ComboGroupIndex { get; set; } = ComboGroup.None;

        [Category("Switch"), Description("On the Switch only: if TRUE, using the A button as input will actually require the B button to be pressed, and vice-versa. Will also affect button rendering.")]
        public bool SwapAandB { get; set; } = false;

        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadButton and this becomes the default button for this action in Left Horizontal Solo Grip (single joycon mode)")]
        public GamepadButton DefaultButtonLeftJoycon { get; set; } = GamepadButton.Count;

        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadButton and this becomes the default button for this action in Right Horizontal Solo Grip (single joycon mode)")]
        public GamepadButton DefaultButtonRightJoycon { get; set; } = GamepadButton.Count;

        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadAxis and this becomes the default button for this action in Left Horizontal Solo Grip (single joycon mode)")]
        public GamepadAxis DefaultAxisLeftJoycon { get; set; } = GamepadAxis.Count;

        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadAxis and this becomes the default button for this action in Right Horizontal Solo Grip (single joycon mode)")]
        public GamepadAxis DefaultAxisRightJoycon { get; set; } = GamepadAxis.Count;

        [Category("Mobile"), Description("On Mobile only: If Source is Touch, this is the position of the virtual input on the screen. (As a PERCENTAGE of the width of the screen)")]
        public float PositionX { get; set; } = 0f;

        [Category("Mobile"), Description("On Mobile only: If Source is Touch, this is the position of the virtual input on the screen. (As a PERCENTAGE of the height of the screen)")]
        public float PositionY { get; set; } = 0f;

        [Category("Mobile"), Description("On Mobile only: If Source is Touch, this is the scale of the virtual input on the screen (In 1920x1080 coordinates. For pixel-perfect precision, multiply the width of the button by 4.)")]
        public float Size1080 { get; set; } = 144f;

        [Category("Mobile"), Description("On Mobile only: If Source is Touch, this is the percent of the area before reaching the maximum.")]
        public float FullZone { get; set; } = 0.8f;

        /// <summary>
        /// -1 marks an ID that was never assigned. The Source setter checks for it before
        /// translating the ID back into an enum.
        /// </summary>
        int _inputID = -1;
        InputSource _source = InputSource.None;

        public InputData()
        {
        }

        [Browsable(false)]
        public int InputID
        {
            get { return _inputID; }
            set
            {
                // XML deserialization may set InputID and Source in either order. Both setters
                // therefore try the ID-to-enum translation, and it succeeds on whichever of the
                // two is assigned second.
                _inputID = value;
                //when in editor mode, sync our value to the Data that the editor can edit.
                //assuming we have a valid input set (which we do... InputSource None means no input).
                if (ContextManager.Singleton.EditorMode && InputActionManager.Singleton.Serializing)
                {
                    if (_source != InputSource.None)
                        ApplySourceAndInputIDToEditorValue();
                }
            }
        }

        [Category("Data"), Description("")]
        public InputSource Source
        {
            get { return _source; }
            set
            {
                // Assigning the current value does nothing, so no re-derivation happens.
                if (_source != value)
                {
                    _source = value;
                    // Outside editor mode only the source is stored, and InputID keeps whatever
                    // value it had.
                    if (ContextManager.Singleton.EditorMode)
                    {
                        // While serializing, the loaded ID is treated as authoritative and the
                        // enum fields are filled from it. Otherwise an editor change of source
                        // rebuilds the ID from that source's enum field, for example its current
                        // Key.
                        if (InputActionManager.Singleton.Serializing)
                        {
                            if (_inputID != -1)
                                ApplySourceAndInputIDToEditorValue();
                        }
                        else
                        {
                            // None and any other source fall through with the ID untouched.
                            switch (_source)
                            {
                                case InputSource.GamepadAxis:
                                    _inputID = (int)GetParisButtonFromGamepadAxis(_axis);
                                    break;
                                case InputSource.GamepadButton:
                                    _inputID = (int)GetParisButtonFromGamepadButton(_button);
                                    break;
                                case InputSource.Keyboard:
                                    ApplyKeyboard();
                                    break;
                                case InputSource.MouseButton:
                                    ApplyMouseButton();
                                    break;
                                case InputSource.Touch:
                                    ApplyVirtualButton();
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, "InputData (Keyboard)", or just "InputData" when there is no source.
        /// </summary>
        public override string ToString()
            => "InputData" + (Source == InputSource.None ? "" : $" ({Source})");

        [Browsable(false), XmlIgnore]
        public string Description
        {
            get
            {
                // Formatted as "Source:Name", for example "GamepadButton:A". A source of None
                // gives "None:?". The names come from the enum fields, which ReadSave does not
                // refresh.
                string description = $"{Source}:";
                switch (Source)
                {
                    case InputSource.GamepadAxis:
                        description += _axis.ToString();
                        break;
                    case InputSource.GamepadButton:
                        description += _button.ToString();
                        break;
                    case InputSource.Keyboard:
                        description += _key.ToString();
                        break;
                    case InputSource.MouseButton:
                        description += _mouseButton.ToString();
                        break;
                    case InputSource.Touch:
                        description += _virtualButton.ToString();
                        break;
                    default:
                        description += "?";
                        break;
                }
                return description;
            }
        }

        /// <summary>
        /// Returns InputID unchanged. The round trip through ParisVirtualButton does not alter the
        /// integer.
        /// </summary>
        public int GetTouchButtonInputID()
        {
            var inputId = (ParisVirtualButton)InputID;
            return (int)inputId;
        }

        /// <summary>
        /// Returns the ParisButton code to read for this controller type. When SwapAandB is set,
        /// InputManagerBase's accept/cancel swap for that controller type is applied to the code
        /// first.
        /// </summary>
        public int GetPreswappedInputID(ParisInputType controllerType)
        {
            ParisButton button = (ParisButton)InputID;
            if (SwapAandB)  //stickers are swapped in this case, so that needs to be handled too
            {
                button = InputManagerBase.Singleton.ApplySwapAcceptCancelSetting(controllerType, (ParisButton)InputID);
            }
            return (int)button;
        }

        ///we already set the correct inputID -- we now need to set the right enums
        void ApplySourceAndInputIDToEditorValue()
        {
            // Inverse of the Apply methods and enum setters. The two gamepad cases go through the
            // lookup tables, and an unknown code yields the Count value.
            switch (_source)
            {
                case InputSource.GamepadAxis:
                    _axis = GetGamepadAxisFromParisButton((ParisButton)_inputID);
                    break;
                case InputSource.GamepadButton:
                    _button = GetGamepadButtonFromParisButton((ParisButton)_inputID);
                    break;
                case InputSource.Keyboard:
                    _key = (Keys)_inputID;
                    break;
                case InputSource.MouseButton:
                    _mouseButton = (ParisMouseButton)_inputID;
                    break;
                case InputSource.Touch:
                    _virtualButton = (ParisVirtualButton)_inputID;
                    break;
            }
        }

        /// <summary>
        /// The axis table is checked first, so ParisButton.LeftTrigger and RightTrigger classify as
        /// GamepadAxis even though the button table also lists them. Codes in neither table give
        /// None.
        /// </summary>
        public static InputSource GetInputSourceFromParisButton(ParisButton button)
        {
            if (GetGamepadAxisFromParisButton(button) != GamepadAxis.Count) return InputSource.GamepadAxis;
            else if (GetGamepadButtonFromParisButton(button) != GamepadButton.Count) return InputSource.GamepadButton;
            else return InputSource.None;
        }

        /// <summary>
        /// Keyboard input types accept keyboard sources, and also mouse buttons when EngineSettings
        /// allows the mouse. Controller types accept both gamepad sources. Any other type, and the
        /// Touch source in all cases, returns false.
        /// </summary>
        public static bool IsInputSourceSupportedByInputType(InputSource inputSource, ParisInputType inputType)
        {
            if (inputType == ParisInputType.Keyboard)
                return inputSource == InputSource.Keyboard || (EngineSettings.Singleton.MenuAllowMouse && (inputSource == InputSource.MouseButton));

            if (InputManagerBase.IsInputTypeController(inputType))
                return inputSource == InputSource.GamepadAxis || inputSource == InputSource.GamepadButton;

            return false;
        }

        /// <summary>
        /// First matching entry wins. GamepadAxis.Count is returned when the code is not an axis.
        /// </summary>
        public static GamepadAxis GetGamepadAxisFromParisButton(ParisButton button)
        {
            foreach (var buttonOnCurrentController in GamepadAxisAndParisButton)
            {
                if (buttonOnCurrentController.Item2 == button)
                    return buttonOnCurrentController.Item1;
            }
            return GamepadAxis.Count;
        }

        /// <summary>
        /// ParisButton.Count is returned when the axis has no entry, which includes
        /// GamepadAxis.Count itself.
        /// </summary>
        public static ParisButton GetParisButtonFromGamepadAxis(GamepadAxis axis)
        {
            foreach (Tuple<GamepadAxis, ParisButton> buttonOnCurrentController in GamepadAxisAndParisButton)
            {
                if (buttonOnCurrentController.Item1 == axis)
                    return buttonOnCurrentController.Item2;
            }

            return ParisButton.Count;
        }

        /// <summary>
        /// For trigger codes this returns the GamepadButton trigger, even though
        /// GetInputSourceFromParisButton reports those codes as an axis.
        /// </summary>
        public static GamepadButton GetGamepadButtonFromParisButton(ParisButton button)
        {
            foreach (var buttonOnCurrentController in GamepadButtonsAndParisButton)
            {
                if (buttonOnCurrentController.Item2 == button)
                    return buttonOnCurrentController.Item1;
            }
            return GamepadButton.Count;
        }

        /// <summary>
        /// Unmapped values, including GamepadButton.Count, yield ParisButton.Count.
        /// </summary>
        public static ParisButton GetParisButtonFromGamepadButton(GamepadButton button)
        {
            foreach (Tuple<GamepadButton, ParisButton> buttonOnCurrentController in GamepadButtonsAndParisButton)
            {
                if (buttonOnCurrentController.Item1 == button)
                    return buttonOnCurrentController.Item2;
            }

            return ParisButton.Count;
        }

        /// <summary>
        /// For keyboard and mouse sources, the enum's own integer value is the InputID, with no
        /// table involved.
        /// </summary>
        void ApplyKeyboard()
        {
            _inputID = (int)_key;
        }

        void ApplyMouseButton()
        {
            _inputID = (int)_mouseButton;
        }
        
        void ApplyVirtualButton()
        {
            _inputID = (int)_virtualButton;
        }

        /// <summary>
        /// Loads through ContextManager on the first call and caches the result in the caller's
        /// field. An empty or null path returns null without touching that field.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Texture2D GetOrLoadTexture(string path, ref Microsoft.Xna.Framework.Graphics.Texture2D texture)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            else
            {
                if (texture == null)
                {
                    texture = ContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(path);
                }

                return texture;
            }
        }
        
        /// <summary>
        /// Two bindings match when they read the same input. ComboGroupIndex, Deadzone, the swap
        /// flag and touch layout do not take part.
        /// </summary>
        public bool Matches(InputData other)
        {
            return other != null && (Source == other.Source && InputID == other.InputID);
        }

        /// Write/Read save does not save the Axis/Button/Key/Mouse/Virtual part.
        /// Be sure to cache this data if you need it.
        /// This also does not include textures because they go in metadata.
        public void WriteSave(BinaryWriter writer)
        {
            // Three Int32 values in a fixed order. ReadSave must consume them in this same order.
            writer.Write(_inputID);
            writer.Write((int)_source);
            writer.Write((int)ComboGroupIndex);
        }

        public void ReadSave(BinaryReader reader, int version)
        {
            // The private fields are assigned directly, so no setter logic runs. InputID and
            // Source change, but the Key, Axis, Button and other enum fields keep their previous
            // values.
            _inputID = reader.ReadInt32();
            _source = (InputSource)reader.ReadInt32();
            ComboGroupIndex = (ComboGroup)reader.ReadInt32();
        }

        /// <summary>
        /// A shallow copy is complete here, because every instance field is a value type or enum.
        /// The static layout settings stay shared.
        /// </summary>
        public InputData Clone()
        {
            return (InputData)MemberwiseClone();
        }
    }
}
