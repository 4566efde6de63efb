/*
 * Combines four action names, stored in a string array in the order up, down, left, right, into a
 * two-axis direction by querying the InputActionID built for each name. The array is what gets
 * serialized and saved; the IDs are derived from it by InitDirectionActions. That happens either
 * as soon as the array is assigned during deserialization in editor mode, or later through Init.
 * In editor mode the reverse also happens: assigning one of the direction properties writes its
 * name back into the array and raises PropertyChanged. Digital actions round each axis away from
 * zero to a whole number.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using System;
using System.ComponentModel;
using System.IO;

namespace Paris.System.Input
{
    [ParisSerializable]
    public class InputDirectionAction : BaseInputAction
    {
        /// <summary>
        /// Outside editor mode this stays null until deserialization or ReadSave supplies it.
        /// </summary>
        private string[] _directionActions;

        private InputActionSet _set;

        /// <summary>
        /// Each direction starts as an ID with no name, so queries work before InitDirectionActions
        /// runs.
        /// </summary>
        protected InputActionID _dirUp = new InputActionID();

        protected InputActionID _dirDown = new InputActionID();

        protected InputActionID _dirLeft = new InputActionID();

        protected InputActionID _dirRight = new InputActionID();

        public InputDirectionAction()
        {
            if (ContextManager.Singleton.EditorMode)
            {
                // Four empty names give the editor slots to write into before any direction is
                // chosen.
                _directionActions = new string[4] { "", "", "", "" };
            }
        }

        [Browsable(false)]
        public string[] Actions
        {
            get
            {
                return _directionActions;
            }
            set
            {
                _directionActions = value;
                // In editor mode, during deserialization, the IDs are built straight away;
                // otherwise this waits for Init.
                if (ContextManager.Singleton.EditorMode && InputActionManager.Singleton.Serializing)
                {
                    InitDirectionActions();
                }
            }
        }

        [global::System.Xml.Serialization.XmlIgnore]
        [Category("Direction")]
        [Description("")]
        public InputActionID Up
        {
            get
            {
                return _dirUp;
            }
            set
            {
                _dirUp = value;
                // The write-back is skipped while serializing, so IDs built from a freshly loaded
                // array do not rewrite it; outside editor mode the array is left alone. Down, Left
                // and Right follow the same rule for slots 1, 2 and 3.
                if (ContextManager.Singleton.EditorMode && !InputActionManager.Singleton.Serializing)
                {
                    Actions[0] = _dirUp.ID;
                    notifyPropertyChanged("Up");
                }
            }
        }

        [global::System.Xml.Serialization.XmlIgnore]
        [Category("Direction")]
        [Description("")]
        public InputActionID Down
        {
            get
            {
                return _dirDown;
            }
            set
            {
                _dirDown = value;
                if (ContextManager.Singleton.EditorMode && !InputActionManager.Singleton.Serializing)
                {
                    Actions[1] = _dirDown.ID;
                    notifyPropertyChanged("Down");
                }
            }
        }

        [global::System.Xml.Serialization.XmlIgnore]
        [Category("Direction")]
        [Description("")]
        public InputActionID Left
        {
            get
            {
                return _dirLeft;
            }
            set
            {
                _dirLeft = value;
                if (ContextManager.Singleton.EditorMode && !InputActionManager.Singleton.Serializing)
                {
                    Actions[2] = _dirLeft.ID;
                    notifyPropertyChanged("Left");
                }
            }
        }

        [global::System.Xml.Serialization.XmlIgnore]
        [Category("Direction")]
        [Description("")]
        public InputActionID Right
        {
            get
            {
                return _dirRight;
            }
            set
            {
                _dirRight = value;
                if (ContextManager.Singleton.EditorMode && !InputActionManager.Singleton.Serializing)
                {
                    Actions[3] = _dirRight.ID;
                    notifyPropertyChanged("Right");
                }
            }
        }

        [Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public override string Description
        {
            get
            {
                // Null or empty names show as NOT_SET, so a partly filled action still formats,
                // but the array itself has to exist.
                return string.Format("{0} ({1}) Up={2} Down={3} Left={4} Right={5}", string.IsNullOrEmpty(Name) ? "NO_NAME" : Name, ActionType, string.IsNullOrEmpty(Actions[0]) ? "NOT_SET" : Actions[0], string.IsNullOrEmpty(Actions[1]) ? "NOT_SET" : Actions[1], string.IsNullOrEmpty(Actions[2]) ? "NOT_SET" : Actions[2], string.IsNullOrEmpty(Actions[3]) ? "NOT_SET" : Actions[3]);
            }
        }

        [Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public InputActionSet Set
        {
            get
            {
                return _set;
            }
            set
            {
                _set = value;
                // Only the current four ID objects receive the set; IDs created later by
                // InitDirectionActions take their Set from the manager lookup instead.
                Up.Set = _set;
                Down.Set = _set;
                Left.Set = _set;
                Right.Set = _set;
            }
        }

        public virtual void Init()
        {
            InitDirectionActions();
        }

        public virtual void Tick(ParisInputType controllerType, ulong handle, float deltaTime)
        {
            // The null-conditional calls let a direction that was assigned null be skipped.
            Up?.Tick(controllerType, handle, deltaTime);
            Down?.Tick(controllerType, handle, deltaTime);
            Left?.Tick(controllerType, handle, deltaTime);
            Right?.Tick(controllerType, handle, deltaTime);
        }

        /// <summary>
        /// Needs a non-null array. A null slot keeps its existing ID. Each new ID resolves its
        /// action through the manager as it is created, so all sets must be loaded already, and a
        /// name that no set contains gives an ID whose queries return zero.
        /// </summary>
        private void InitDirectionActions()
        {
            if (_directionActions[0] != null) Up = new InputActionID(_directionActions[0]);
            if (_directionActions[1] != null) Down = new InputActionID(_directionActions[1]);
            if (_directionActions[2] != null) Left = new InputActionID(_directionActions[2]);
            if (_directionActions[3] != null) Right = new InputActionID(_directionActions[3]);
        }

        public Vector2 GetDirection(ParisInputType controllerType, bool justPressed, bool smooth = false)
        {
            // X is Right minus Left and Y is Up minus Down, so positive Y means up. Example: Right
            // 0.8 and Left 0 give X 0.8.
            Vector2 result = new Vector2(Right.GetValue(controllerType, justPressed, smooth) - Left.GetValue(controllerType, justPressed, smooth), Up.GetValue(controllerType, justPressed, smooth) - Down.GetValue(controllerType, justPressed, smooth));
            // Digital mode rounds each axis away from zero: 0.3 becomes 1, -0.3 becomes -1, and 0
            // stays 0.
            if (ActionType == ActionType.Digital) result = new Vector2((float)Math.Ceiling(Math.Abs(result.X)) * Math.Sign(result.X), (float)Math.Ceiling(Math.Abs(result.Y)) * Math.Sign(result.Y));
            return result;
        }

        public float GetDirection(ParisInputType controllerType, InputDirection dir, bool justPressed, bool smooth = false)
        {
            float result = 0f;
            // A direction not listed leaves the result at 0.
            switch (dir)
            {
                case InputDirection.Up:
                    result = Up.GetValue(controllerType, justPressed, smooth);
                    break;
                case InputDirection.Down:
                    result = Down.GetValue(controllerType, justPressed, smooth);
                    break;
                case InputDirection.Left:
                    result = Left.GetValue(controllerType, justPressed, smooth);
                    break;
                case InputDirection.Right:
                    result = Right.GetValue(controllerType, justPressed, smooth);
                    break;
            }
            if (ActionType == ActionType.Digital) result = (float)Math.Ceiling(Math.Abs(result)) * Math.Sign(result);
            return result;
        }

        public override void OnButtonTypeChanged()
        {
            // Each of the four IDs must have resolved an action here, since its Action is called
            // directly.
            Up.Action.OnButtonTypeChanged();
            Down.Action.OnButtonTypeChanged();
            Left.Action.OnButtonTypeChanged();
            Right.Action.OnButtonTypeChanged();
        }

        public override void WriteSave(BinaryWriter writer)
        {
            // Writes one string per slot in order; ReadSave reads back as many strings as its own
            // array holds, so the lengths must match on both sides.
            for (int i = 0; i < _directionActions.Length; i++) writer.Write(_directionActions[i]);
        }

        public override void ReadSave(BinaryReader reader, int version)
        {
            if (_directionActions == null) _directionActions = new string[4] { "", "", "", "" };
            // Only the names are restored here; the IDs keep their previous actions until
            // InitDirectionActions runs again, as Init does.
            for (int i = 0; i < _directionActions.Length; i++) _directionActions[i] = reader.ReadString();
        }
    }
}
