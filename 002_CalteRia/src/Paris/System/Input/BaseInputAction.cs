/*
 * Input actions tie a named action to lists of bindings and report, per controller type, whether
 * the action is held, was just pressed, or how strongly it is held. Bindings are resolved in this
 * order: the customizations for the button type that InputManagerBase.Singleton derives from the
 * controller type, then the alternate defaults, then the authored DefaultInputs. Any change to
 * customizations, and Reset, sets WasJustReset, which blanks all queries until the next Tick
 * clears it. Combo groups join several bindings so that a group only counts when all of its
 * members are pressed. WriteSave and ReadSave store the customizations by button-type name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace Paris.System.Input
{
    /// <summary>
    /// Base for editor-facing actions: it holds the name, the localisation ID derived from it and
    /// the digital/analog type, and raises PropertyChanged on each change. Subclasses supply the
    /// description and the save format.
    /// </summary>
    [CalteRia.ParisSerializable]
    public abstract class BaseInputAction
    {
        [Browsable(false)]
        [XmlIgnore]
        public abstract string Description { get; }

        private string _name;
        
        [Description("Unique name for this InputAction; must be unique throughout all Actions in all ActionSets.")]
        public string Name { 
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // The localisation ID is rebuilt from the name before listeners are notified. For
                // example, Name "Jump" gives the ID "inputJump".
                _nameLocID.ID = "input" + value;
                notifyPropertyChanged(nameof(Name));
            }
        }

        private CalteRia.System.Localisation.LocID _nameLocID = new CalteRia.System.Localisation.LocID();
        [Browsable(false)]
        [XmlIgnore]
        public CalteRia.System.Localisation.LocID NameLocID => _nameLocID;

        [Description("Is Analog (0.0 .. 1.0) or Digital (0 or 1)")]
        public ActionType ActionType { 
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                notifyPropertyChanged(nameof(ActionType));
            }
        }

        /// <summary>
        /// New actions are digital unless ActionType is set.
        /// </summary>
        private ActionType _type = ActionType.Digital;

        public abstract void OnButtonTypeChanged();
        public abstract void WriteSave(BinaryWriter writer);
        public abstract void ReadSave(BinaryReader reader, int version);

        public event global::System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected void notifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    [CalteRia.ParisSerializable]
    public class InputAction : BaseInputAction
    {
        /// <summary>
        /// There is one custom list per GamePadButtonType value. GetCustomInputs and ReadSave index
        /// this array by (int)type, so every button type used must cast to a value from 0 to 10.
        /// </summary>
        private const int ButtonTypeCount = 11;

        private List<InputData>[] _customInputs = new List<InputData>[ButtonTypeCount];
        /// <summary>
        /// When non-null, this list replaces DefaultInputs whenever the current button type has no
        /// customizations.
        /// </summary>
        private List<InputData>? _alternateDefaultInputs = null;

        [Browsable(false)]
        [XmlIgnore]
        public bool WasJustReset { get; private set; } = false;

        [Browsable(false)]
        [XmlIgnore]
        public InputAction? PrioritizedAction { get; set; } = null;

        // For Mobile UI Clicks only
        [Browsable(false)]
        [XmlIgnore]
        public bool MobileForceJustTriggered { get; set; } = false;

        /// <summary>
        /// Every custom slot gets an empty list here, so GetCustomInputs never hands back null. The
        /// collection-changed hook relays edits to DefaultInputs as a PropertyChanged.
        /// </summary>
        public InputAction()
        {
            for (int i = 0; i < ButtonTypeCount; i++)
                _customInputs[i] = new List<InputData>();
            DefaultInputs = new CalteRia.Types.JsonObservableCollection<InputData>();
            DefaultInputs.Collection.CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object? sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Uses "Inputs", the display name of EditorInputs, rather than a property name.
            notifyPropertyChanged("Inputs");
        }

        [Browsable(false)]
        [XmlIgnore]
        public override string Description
        {
            get
            {
                // The result comes from the local host's resolved inputs. For example, Name
                // "Jump", Digital, with inputs described "A" and "Space" gives "Jump (Digital) A
                // Space " (with a trailing space).
                string str = "";
                foreach (InputData inputData in GetInputs())
                    str += $"{ inputData.Description} ";
                return $"{(string.IsNullOrEmpty(Name) ? "NO_NAME" : Name)} ({ActionType}) {str}";
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public CalteRia.Types.JsonObservableCollection<InputData> DefaultInputs { get; set; }

        [XmlIgnore]
        [DisplayName("Inputs")]
        public global::System.Collections.ObjectModel.ObservableCollection<InputData> EditorInputs { get => DefaultInputs.Collection; }

        [Browsable(false)]
        public List<InputData> JsonInputs { get => DefaultInputs.List; }

        public virtual void Reset()
        {
            WasJustReset = true;
        }

        public List<InputData> GetInputs()
        {
            return GetInputs(GetDefaultController());
        }

        public List<InputData> GetInputs(CalteRia.Controller.BaseController? controller)
        {
            return GetInputs(controller == null ? ParisInputType.None : controller.GetControllerType());
        }

        /// <summary>
        /// Customizations win only if their list is non-empty, so clearing a button type falls back
        /// to the defaults. A custom list is returned as the live internal list, not a copy.
        /// </summary>
        public List<InputData> GetInputs(ParisInputType inputType)
        {
            GamePadButtonType type = InputManagerBase.Singleton.GetButtonType(inputType);
            List<InputData> result = GetCustomInputs(type);
            if (result.Count > 0)
                return result;

            if (_alternateDefaultInputs != null)
                return _alternateDefaultInputs;

            return DefaultInputs.List;
        }

        private List<InputData> GetCustomInputs(GamePadButtonType type)
        {
            return _customInputs[(int)type];
        }

        // Deletes all Customizations for the Current Controller's GamePadButtonType
        public void ClearCustomizations()
        {
            CalteRia.Controller.BaseController? controller = GetDefaultController();
            if(controller != null)
            {
                ParisInputType inputType = controller.GetControllerType();
                GamePadButtonType buttonType = InputManagerBase.Singleton.GetButtonType(inputType);
                ClearCustomizations(buttonType);
            }
        }

        public void ClearCustomizations(GamePadButtonType type)
        {
            List<InputData> list = GetCustomInputs(type);
            list.Clear();
            WasJustReset = true;
        }

        /// <summary>
        /// Appends without checking for duplicates, so adding the same binding twice stores it
        /// twice.
        /// </summary>
        public void AddCustomization(GamePadButtonType type, InputData input)
        {
            List<InputData> list = GetCustomInputs(type);
            list.Add(input);
            WasJustReset = true;
        }

        public void AddCustomization(GamePadButtonType type, IEnumerable<InputData> inputs)
        {
            foreach (InputData input in inputs)
            {
                AddCustomization(type, input);
            }
        }

        // Only Change the custom input of the Current Controller's GamePadButtonType
        public void ReplaceCustomization(InputData input)
        {
            CalteRia.Controller.BaseController? controller = GetDefaultController();
            if (controller != null)
            {
                ParisInputType inputType = controller.GetControllerType();
                GamePadButtonType buttonType = InputManagerBase.Singleton.GetButtonType(inputType);
                // Clearing before adding means the slot ends up holding exactly the given input.
                ClearCustomizations(buttonType);
                AddCustomization(buttonType, input);
            }
        }

        public void ReplaceCustomization(IEnumerable<InputData> inputs)
        {
            CalteRia.Controller.BaseController? controller = GetDefaultController();
            if (controller != null)
            {
                ParisInputType inputType = controller.GetControllerType();
                GamePadButtonType buttonType = InputManagerBase.Singleton.GetButtonType(inputType);
                ClearCustomizations(buttonType);
                AddCustomization(buttonType, inputs);
            }
        }

        /// <summary>
        /// Clears the one-frame flags. Queries made after a reset but before this call still see
        /// WasJustReset and return nothing.
        /// </summary>
        public virtual void Tick(float deltaTime)
        {
            if (WasJustReset)
            {
                WasJustReset = false;
            }

            if(MobileForceJustTriggered)
            {
                MobileForceJustTriggered = false;
            }
        }

        public override void OnButtonTypeChanged()
        {

        }

        /// <summary>
        /// Non-combo bindings make this return true as soon as one is pressed. A combo group's bit
        /// is set in both masks when the group is first seen, and is removed from
        /// completedComboGroups when any member is not pressed. Example: group 1 is LB and RB. With
        /// only LB held, RB clears the bit, so the result is false; with both held, the bit
        /// survives and the result is true. A non-None comboGroupIndex restricts the scan to that
        /// group's bindings.
        /// </summary>
        protected virtual bool IsTriggered(ParisInputType controllerType, InputData.ComboGroup comboGroupIndex)
        {
            // Network and Debug controllers never trigger an action here.
            if (WasJustReset || controllerType == ParisInputType.Network || controllerType == ParisInputType.Debug)
                return false;

            if (PrioritizedAction != null && PrioritizedAction.IsTriggered(controllerType, comboGroupIndex))
                return false;

            int comboGroups = 0;
            int completedComboGroups = 0;
            foreach (InputData input in GetInputs(controllerType))
            {
                if (comboGroupIndex != InputData.ComboGroup.None && input.ComboGroupIndex != comboGroupIndex)
                    continue;

                bool triggered = false;
                if (input.ComboGroupIndex != InputData.ComboGroup.None && (comboGroups & (1 << (int)input.ComboGroupIndex)) == 0)
                {
                    comboGroups |= 1 << (int)input.ComboGroupIndex;
                    completedComboGroups |= 1 << (int)input.ComboGroupIndex;
                }

                switch (input.Source)
                {
                    case InputSource.GamepadAxis:
                        // Gamepad sources are ignored for the keyboard controller, while keyboard
                        // and mouse sources count only for it and touch sources only for the touch
                        // type.
                        if (controllerType != ParisInputType.Keyboard)
                            triggered = InputManagerBase.Singleton.GetGamePadAxis(controllerType, (ParisButton)input.InputID, input.Deadzone) != 0;
                        break;

                    case InputSource.GamepadButton:
                        if (controllerType != ParisInputType.Keyboard)
                        {
                            // The button to test comes from GetPreswappedInputID for this
                            // controller type rather than from InputID directly.
                            ParisButton inputActual = (ParisButton)input.GetPreswappedInputID(controllerType);
                            triggered = InputManagerBase.Singleton.IsButtonPressed(controllerType, inputActual);
                        }
                        break;

                    case InputSource.Keyboard:
                        if(controllerType == ParisInputType.Keyboard)
                        {
                            Keys key = (Keys)input.InputID;
                            // A key counts only if no modifier other than itself is held. Space
                            // with Shift held is rejected, while LeftShift with Shift held passes
                            // as long as Ctrl and Alt are up.
                            bool controlPressed = InputManagerBase.Singleton.IsCtrlPressed() && key != Keys.LeftControl && key != Keys.RightControl;
                            bool altPressed = InputManagerBase.Singleton.IsAltPressed() && key != Keys.LeftAlt && key != Keys.RightAlt;
                            bool shiftPressed = InputManagerBase.Singleton.IsShiftPressed() && key != Keys.LeftShift && key != Keys.RightShift;
                            triggered = InputManagerBase.Singleton.IsKeyPressed(key) && !controlPressed && !altPressed && !shiftPressed;
                        }
                        break;

                    case InputSource.MouseButton:
                        if (controllerType == ParisInputType.Keyboard)
                        {
                            triggered = InputManagerBase.Singleton.IsMouseButtonClicked((ParisMouseButton)input.InputID);
                        }
                        break;

                    case InputSource.Touch:
                        if (controllerType == ParisInputType.Touch)
                        {
                            triggered = InputManagerBase.Singleton.IsPressedVirtualInput((ParisVirtualButton)input.InputID, input.VirtualRectangle);
                        }
                        break;
                }

                if (triggered)
                {
                    if (input.ComboGroupIndex == InputData.ComboGroup.None)
                    {
                        return true;
                    }
                }
                else
                {
                    if (input.ComboGroupIndex != InputData.ComboGroup.None)
                    {
                        completedComboGroups &= ~(1 << (int)input.ComboGroupIndex);
                    }
                }
            }
            // Any bit still set means that some group had every member pressed.
            if (completedComboGroups != 0)
            {
                return true;
            }

            return false;
        }

        public bool IsTriggered(ParisInputType controllerType)
        {
            return IsTriggered(controllerType, InputData.ComboGroup.None);
        }

        /// <summary>
        /// The mobile force flag for Touch is checked before WasJustReset and the priority test, so
        /// a forced UI click always reports true until Tick clears it.
        /// </summary>
        public virtual bool IsJustTriggered(ParisInputType controllerType)
        {
            if (MobileForceJustTriggered && controllerType == ParisInputType.Touch)
            {
                Console.WriteLine("Mobile force just triggered {0}, {1}", Name, controllerType.ToString());
                return true;
            }

            if (WasJustReset || controllerType == ParisInputType.Network || controllerType == ParisInputType.Debug)
                return false;

            if(PrioritizedAction != null && PrioritizedAction.IsJustTriggered(controllerType))
                return false;

            int justPressedComboGroups = 0;

            foreach (InputData input in GetInputs(controllerType))
            {
                bool justTriggered = false;
                switch (input.Source)
                {
                    case InputSource.GamepadAxis:
                        if (controllerType != ParisInputType.Keyboard)
                        {
                            // The extra true argument requests just-pressed axis movement, which
                            // mirrors IsButtonJustPressed for buttons.
                            justTriggered = InputManagerBase.Singleton.GetGamePadAxis(controllerType, (ParisButton)input.InputID, input.Deadzone, true) != 0;
                        }
                        break;

                    case InputSource.GamepadButton:
                        if (controllerType != ParisInputType.Keyboard)
                        {
                            ParisButton inputActual = (ParisButton)input.GetPreswappedInputID(controllerType);
                            justTriggered = InputManagerBase.Singleton.IsButtonJustPressed(controllerType, inputActual);
                        }
                        break;

                    case InputSource.Keyboard:
                        if (controllerType == ParisInputType.Keyboard)
                        {
                            Keys key = (Keys)input.InputID;
                            bool controlPressed = InputManagerBase.Singleton.IsCtrlPressed() && key != Keys.LeftControl && key != Keys.RightControl;
                            bool altPressed = InputManagerBase.Singleton.IsAltPressed() && key != Keys.LeftAlt && key != Keys.RightAlt;
                            bool shiftPressed = InputManagerBase.Singleton.IsShiftPressed() && key != Keys.LeftShift && key != Keys.RightShift;
                            justTriggered = InputManagerBase.Singleton.IsKeyJustPressed(key) && !controlPressed && !altPressed && !shiftPressed;
                        }
                        break;

                    case InputSource.MouseButton:
                        if (controllerType == ParisInputType.Keyboard)
                        {
                            justTriggered = InputManagerBase.Singleton.IsMouseButtonJustClicked((ParisMouseButton)input.InputID);
                        }
                        break;

                    case InputSource.Touch:
                        if (controllerType == ParisInputType.Touch)
                        {
                            justTriggered = InputManagerBase.Singleton.IsJustPressedVirtualInput((ParisVirtualButton)input.InputID, input.VirtualRectangle);
                        }
                        break;
                    default:
                        break;
                }

                if (justTriggered)
                {
                    if (input.ComboGroupIndex == InputData.ComboGroup.None)
                    {
                        return true;
                    }
                    else
                    {
                        // A just-pressed combo member only marks its group here; the group still
                        // has to be confirmed as fully held below.
                        justPressedComboGroups |= 1 << (int)input.ComboGroupIndex;
                    }
                }
            }

            // a just-pressed combo group only counts if the whole group is held
            if (justPressedComboGroups != 0)
            {
                // Example: LB has been held since earlier and RB is pressed this frame, both in
                // group 1. RB sets bit 1, IsTriggered(controllerType, ComboGroup1) sees both held,
                // and the action fires once.
                for (InputData.ComboGroup comboGroup = InputData.ComboGroup.ComboGroup1; comboGroup < InputData.ComboGroup.Count; comboGroup++)
                {
                    bool justTriggeredComboGroup = (justPressedComboGroups & (1 << (int)comboGroup)) != 0;
                    if(justTriggeredComboGroup && IsTriggered(controllerType, comboGroup))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums each binding's contribution and clamps the magnitude to 0..1. Axes add their
        /// absolute value. Button, key and mouse bindings each add 1 if the whole action is (just)
        /// triggered, not the single binding, and touch adds GetTouchAxis. Example: an axis at 0.4
        /// plus a triggered button gives 1.4, which is clamped to 1.
        /// </summary>
        public virtual float GetValue(ParisInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (WasJustReset || controllerType == ParisInputType.Network)
                return 0;

            float sum = 0;
            foreach (InputData input in GetInputs(controllerType))
            {
                switch (input.Source)
                {
                    case InputSource.GamepadAxis:
                        // An axis binding in a combo group contributes only while the action as a
                        // whole is (just) triggered.
                        if (input.ComboGroupIndex != 0)
                        {
                            bool isTriggered = (justPressed && IsJustTriggered(controllerType)) || (!justPressed && IsTriggered(controllerType));
                            if(!isTriggered)
                                break;
                        }
                        if (controllerType != ParisInputType.Keyboard)
                        {
                            sum += Math.Abs(InputManagerBase.Singleton.GetGamePadAxis(controllerType, (ParisButton)input.InputID, input.Deadzone, justPressed, true, smooth));
                        }
                        break;

                    case InputSource.GamepadButton:
                        if (controllerType != ParisInputType.Keyboard)
                        {
                            if (justPressed)
                                sum += IsJustTriggered(controllerType) ? 1 : 0;
                            else
                                sum += IsTriggered(controllerType) ? 1 : 0;
                        }
                        break;

                    case InputSource.Keyboard:
                    case InputSource.MouseButton:
                        if (controllerType == ParisInputType.Keyboard)
                        {
                            if (justPressed)
                                sum += IsJustTriggered(controllerType) ? 1 : 0;
                            else
                                sum += IsTriggered(controllerType) ? 1 : 0;
                        }
                        break;

                    case InputSource.Touch:
                        if(controllerType == ParisInputType.Touch)
                        {
                            sum += InputManagerBase.Singleton.GetTouchAxis((ParisVirtualButton)input.InputID, input.Deadzone, input.Position, justPressed, true, smooth);
                        }
                        break;
                }
            }

            // Taking the absolute value before clamping keeps a negative total from collapsing to
            // 0.
            return ParisMath.Clamp(Math.Abs(sum), 0, 1);
        }

        /// <summary>
        /// Lists the stick and trigger values that are analog; every other ParisButton counts as
        /// digital.
        /// </summary>
        public static bool IsAxis(ParisButton button)
        {
            switch (button)
            {
                case ParisButton.LeftStick:
                case ParisButton.RightStick:
                case ParisButton.LeftStickRight:
                case ParisButton.LeftStickUp:
                case ParisButton.RightStickRight:
                case ParisButton.RightStickUp:
                case ParisButton.LeftTrigger:
                case ParisButton.RightTrigger:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null when there is no local host, which the GetInputs overloads turn into
        /// ParisInputType.None.
        /// </summary>
        private static CalteRia.Controller.BaseController? GetDefaultController()
        {
            CalteRia.System.PlayerInfo info = CalteRia.System.PlayerManager.Singleton.GetLocalHost();
            if (info != null)
                return info.Controller;
            return null;
        }

        /// <summary>
        /// Format: the slot count, then for each slot the button type's name, its entry count and
        /// each InputData. Writing names lets ReadSave match slots by name instead of by position.
        /// </summary>
        public override void WriteSave(BinaryWriter writer)
        {
            writer.Write(_customInputs.Length);

            for (int i = 0; i < _customInputs.Length; i++)
            {
                GamePadButtonType type = (GamePadButtonType)i;
                writer.Write(type.ToString());

                writer.Write(_customInputs[i].Count);
                for (int j = 0; j < _customInputs[i].Count; j++)
                {
                    _customInputs[i][j].WriteSave(writer);
                }
            }
        }

        /// <summary>
        /// A slot whose name does not parse still has its InputData entries read, so the stream
        /// stays aligned, but they are discarded. Slots missing from the save keep their current
        /// customizations. The version is passed on to each InputData.
        /// </summary>
        public override void ReadSave(BinaryReader reader, int version)
        {
            int customInputArrayLength = reader.ReadInt32();
            for (int i = 0; i < customInputArrayLength; i++)
            {
                string typeStr = reader.ReadString();
                int listCount = reader.ReadInt32();

                bool paired = GamePadButtonType.TryParse(typeStr, out GamePadButtonType type);

                // Only a recognised slot is cleared, so the loop below just appends to it.
                if (paired)
                    _customInputs[(int)type].Clear();

                // was already cleared beforehand
                for (int j = 0; j < listCount; j++)
                {
                    InputData data = new InputData();
                    data.ReadSave(reader, version);
                    if (paired)
                        _customInputs[(int)type].Add(data);
                }
            }
        }

        // The deserializer calls the constructor, not the initializers.
        public void InitEditor()
        {
            DefaultInputs.SyncCollectionToList();
        }
    }

    /// <summary>
    /// Adds initial and repeat delay settings, each raising PropertyChanged when set, and shows
    /// them in its description.
    /// </summary>
    [CalteRia.ParisSerializable]
    public class HeldInputAction : InputAction
    {
        [Description("The initial delay before repetition occurs.")]
        public float InitialDelay { get => _initialDelay; set { _initialDelay = value; notifyPropertyChanged(nameof(InitialDelay)); } }
        private float _initialDelay = 0.25f;

        [Description("The repeat delay that heppens between repetitions.")]
        public float RepeatDelay { get => _repeatDelay; set { _repeatDelay = value; notifyPropertyChanged(nameof(RepeatDelay)); } }
        private float _repeatDelay = 0.08f;

        [Browsable(false)]
        [XmlIgnore]
        public override string Description
        {
            get
            {
                string str = "";
                // Lists the authored DefaultInputs, not the inputs resolved for a controller.
                foreach (InputData inputData in DefaultInputs)
                    str += $"{ inputData.Description} ";
                // With the default values this reads "Delay:0.25 - Repeat:0.08" (the decimal
                // separator follows the current culture).
                return $"{(string.IsNullOrEmpty(Name) ? "NO_NAME" : Name)} ({ActionType}, Delay:{InitialDelay.ToString("N2")} - Repeat:{RepeatDelay.ToString("N2")}) {str}";
            }
        }

        /// <summary>
        /// Returns exactly what the base check returns.
        /// </summary>
        public override bool IsJustTriggered(ParisInputType controllerType)
        {
            if (base.IsJustTriggered(controllerType))
            {
                return true;
            }

            return false;
        }

        public HeldInputAction()
        {

        }
    }
}
