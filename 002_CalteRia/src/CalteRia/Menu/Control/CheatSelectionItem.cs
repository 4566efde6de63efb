/*
 * Menu row for one cheat. It either cycles through a list of option strings or, with no options,
 * acts as a one-shot action. The selected index changes through left/right presses, the Value
 * setter, or a keyboard shortcut polled in Tick. Each of these changes ends in DoAction, which
 * broadcasts a Cheat message carrying the id and index and raises a flag that JustActivated reads
 * and clears. Render draws the name on the left and, for option rows, the current option
 * right-aligned near the screen edge, each with a one-pixel black shadow.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Messaging;
using Paris.System.Input;
using Paris;

namespace CalteRia.Menu.Control
{
    public class CheatSelectionItem : SelectionItem
    {
        /// <summary>
        /// Two-entry option list for toggles. Index 0 is "OFF" and index 1 is "ON", which matches
        /// Active treating any non-zero index as on.
        /// </summary>
        public static readonly string[] OFF_ON = new string[] { "OFF", "ON" };

        string   _internalName = "";
        string   _name = "";
        /// <summary>
        /// The constructor sets this to the plain name, and it is what Render draws; no shortcut
        /// keys are appended.
        /// </summary>
        string   _nameAndShortcut = "";
        /// <summary>
        /// Null makes the row an action item. Tick, PressedLeft/Right and Select then behave
        /// differently, and only the Value setter can change _val.
        /// </summary>
        string[] _options = null;
        /// <summary>
        /// Keys of the keyboard shortcut. Every key but the last must be held and the last must be
        /// just pressed; null disables the shortcut.
        /// </summary>
        Keys[]   _shortcut = null;
        /// <summary>
        /// Set by DoAction and cleared whenever JustActivated is read.
        /// </summary>
        bool     _justActivated = false;
        int      _val = 0;
        int      _id = 0;

        public CheatSelectionItem(int id, string internalName, string name, string[] options, Keys[] shortcut)
        {
            _id = id;
            _internalName = internalName;
            _name = name;
            _options = options;
            _shortcut = shortcut;

            _nameAndShortcut = name;
        }
        
        public int Id
        {
            get { return _id; }
        }

        public string InternalName
        {
            get { return _internalName; }
        }
        public string Name
        {
            get { return _name; }
        }

        public string[] Options
        {
            get { return _options; }
        }

        /// <summary>
        /// Read-and-clear: returns whether DoAction ran since the last read, so a second read with
        /// no action in between returns false.
        /// </summary>
        public bool JustActivated
        {
            get
            {
                bool b = _justActivated;
                _justActivated = false;
                return b;
            }
        }

        public int Value
        {
            get
            {
                return _val;
            }
            // Only an actual change sends the cheat message; assigning the current value does
            // nothing. The value is stored exactly as given.
            set
            {
                if (_val != value)
                {
                    _val = value;
                    DoAction();
                }
            }
        }

        public bool Active
        {
            // True only for rows with at least two options whose index is non-zero. Action items
            // and single-option rows are never active.
            get { return _options != null && _options.Length >= 2 ? _val != 0 : false; }
        }

        public string ActivationMessage
        {
            // Name plus the current option text, e.g. "<name> ON" for an OFF_ON row at index 1.
            // For action items it is the name followed by a space.
            get { return _name + " " + (_options != null ? _options[_val] : ""); }
        }

        string GetPrettyName(Keys key)
        {
            switch (key)
            {
                case Keys.LeftControl:
                case Keys.RightControl:
                    return "Ctrl";
                case Keys.LeftShift:
                case Keys.RightShift:
                    return "Shift";
                case Keys.LeftAlt:
                case Keys.RightAlt:
                    return "Alt";
                case Keys.D0:
                    return "0";
                case Keys.D1:
                    return "1";
                case Keys.D2:
                    return "2";
                case Keys.D3:
                    return "3";
                case Keys.D4:
                    return "4";
                case Keys.D5:
                    return "5";
                case Keys.D6:
                    return "6";
                case Keys.D7:
                    return "7";
                case Keys.D8:
                    return "8";
                case Keys.D9:
                    return "9";
            }

            return key.ToString();
        }

        public override void Tick(bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);

            // A matched shortcut advances option rows by one, wrapping past the last entry to 0,
            // and fires action items directly. Either way, DoAction sends the message.
            if (ShortcutPressed())
            {
                if (_options != null)
                {
                    _val++;
                    if (_val >= _options.Length)
                        _val = 0;
                }

                DoAction();
            }
        }

        /// <summary>
        /// Broadcasts a Cheat message with a null sender and a payload of this row's id and current
        /// index, then flags the activation for JustActivated.
        /// </summary>
        public void DoAction()
        {
            int val = _val;            
            MessageSystem.Singleton.SendMessage(null, (int)MessageType.Cheat, new CheatMessageExtraInfo(_id, val), false);

            _justActivated = true;
        }

        bool IsShiftKeyPressed()
        {
            return InputManagerBase.Singleton.IsKeyPressed(Keys.LeftShift, false) || InputManagerBase.Singleton.IsKeyPressed(Keys.RightShift, false);
        }

        bool IsControlKeyPressed()
        {
            return InputManagerBase.Singleton.IsKeyPressed(Keys.LeftControl, false) || InputManagerBase.Singleton.IsKeyPressed(Keys.RightControl, false);
        }

        bool IsAltKeyPressed()
        {
            return InputManagerBase.Singleton.IsKeyPressed(Keys.LeftAlt, false) || InputManagerBase.Singleton.IsKeyPressed(Keys.RightAlt, false);
        }
        
        /// <summary>
        /// Returns true when every shortcut key but the last is held and the last was pressed this
        /// frame. A null shortcut never matches; an empty array returns true because the loop body
        /// never runs.
        /// </summary>
        bool ShortcutPressed()
        {
            // Record which left-hand modifiers the shortcut has listed so far; these flags are
            // checked once the last key is reached.
            bool hasLShift = false;
            bool hasLControl = false;
            bool hasLAlt = false;

            if (_shortcut != null)
            {
                for (int i = 0; i < _shortcut.Length; ++i)
                {
                    // if last key and modifiers pressed while not in shortcut, don't trigger, so we can use modifier keys to combine the cheat with other ones
                    if (i == _shortcut.Length - 1)
                    {
                        // Both sides count as pressed here, so for {LeftControl, F1}, holding
                        // Shift as well blocks the match while holding Ctrl does not. A modifier
                        // only counts as part of the shortcut when it comes before the last key in
                        // the array.
                        if ((!hasLShift && IsShiftKeyPressed()) || (!hasLControl && IsControlKeyPressed()) || (!hasLAlt && IsAltKeyPressed()))
                        {
                            return false;
                        }
                    }

                    // Fails when a key is not down (held for earlier keys, just pressed for the
                    // last). The exception is a left modifier whose right-hand twin is held, so
                    // LeftShift, LeftControl and LeftAlt in a shortcut accept either side.
                    if (((i == _shortcut.Length - 1 && !InputManagerBase.Singleton.IsKeyJustPressed(_shortcut[i], false))
                        || (i < _shortcut.Length - 1 && !InputManagerBase.Singleton.IsKeyPressed(_shortcut[i], false)))
                        && (_shortcut[i] != Keys.LeftControl || !InputManagerBase.Singleton.IsKeyPressed(Keys.RightControl, false))
                        && (_shortcut[i] != Keys.LeftShift || !InputManagerBase.Singleton.IsKeyPressed(Keys.RightShift, false))
                        && (_shortcut[i] != Keys.LeftAlt || !InputManagerBase.Singleton.IsKeyPressed(Keys.RightAlt, false)))
                        return false;

                    hasLShift = hasLShift || _shortcut[i] == Keys.LeftShift;
                    hasLControl = hasLControl || _shortcut[i] == Keys.LeftControl;
                    hasLAlt = hasLAlt || _shortcut[i] == Keys.LeftAlt;

                }
                return true;
            }
            return false;
        }

        public override void PressedLeft()
        {
            base.PressedLeft();

            // Step back with wrap-around: with OFF_ON at index 0, the index goes to -1 and becomes
            // 1. Action items ignore left and right.
            if (_options != null)
            {
                --_val;
                if (_val < 0)
                    _val = _options.Length - 1;
                DoAction();
            }
        }

        public override void PressedRight()
        {
            base.PressedRight();

            if (_options != null)
            {
                // Step forward, wrapping past the last option back to index 0.
                ++_val;
                if (_val >= _options.Length)
                    _val = 0;
                DoAction();
            }
        }
        public override void Select()
        {
            base.Select();

            if (_options == null) // only call actions this way for action items without options
            {
                DoAction();
            }

        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);
            Renderer r = Renderer.Singleton;

            // Selected rows use a fixed highlight color and are drawn 4 pixels further left; other
            // rows use a fixed plain color.
            Color nameColor = selected ? Color.FromNonPremultiplied(216, 109, 125, 255) : Color.FromNonPremultiplied(206, 203, 191, 255);
            Vector2 position = selected ? pos - Vector2.UnitX * 4f : pos;
            // A black copy one pixel lower, drawn first under the colored name, serves as a drop
            // shadow.
            r.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D + position + Vector2.UnitY, _nameAndShortcut, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false);
            r.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D + position, _nameAndShortcut, nameColor, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false);

            if (_options != null)
            {
                // The option text keeps the name color at index 0 or when the row is selected. Any
                // non-zero index on an unselected row gets a third fixed color.
                Color valueColor = (_val == 0 | selected ? nameColor : Color.FromNonPremultiplied(240, 209, 136, 255));
                // Right-aligned at the game resolution width minus 36 from pos, without the
                // selection shift, so the value column does not move. A black copy one pixel lower
                // again serves as its shadow.
                r.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D  + pos + new Vector2(EngineSettings.Singleton.GameResolution.X - 36, 1), _options[_val], Color.Black, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority, false);
                r.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D  + pos + new Vector2(EngineSettings.Singleton.GameResolution.X - 36, 0), _options[_val], valueColor, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority, false);
            }
        }
    }
}
