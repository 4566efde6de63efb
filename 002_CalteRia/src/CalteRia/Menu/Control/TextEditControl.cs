/*
 * Holds a short text that the player builds from directional presses or a keyboard, and draws it
 * with a cursor. _value is the text and CurrentSelection the character being edited. Left and
 * right move the selection, up and down rewrite the selected character through AllowedCharacters,
 * and TickFocus appends typed letters, digits and spaces. AddCharacter and RemoveCharacter apply
 * the length limit or the empty case and play the sounds. Render reads both fields each frame and
 * shows Watermark in place of an empty text.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Audio;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.System.Localisation;
using Paris;
using Paris.System.Input;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// A one-line text field that a pad can fill in, one character at a time: left and right move
    /// CurrentSelection over the characters (and onto the free slot after them), up and down
    /// cycle the character there through the allowed ones (letters, then digits and space when
    /// allowed). Typed keys add at the end and Back removes the last character; Cancel does too
    /// when AllowCancelToRemoveCharacter is set. It shows Watermark while empty, and a cursor
    /// under the selected character while focused.
    /// </summary>
    public class TextEditControl : MenuObject
    {
        /// <summary>
        /// Backing text. The Value setter truncates it to MaxCharacters, while the edit methods
        /// below write it directly and rely on AddCharacter's length check.
        /// </summary>
        private string _value = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Sound played when a character is added.")]
        public SoundID AddSound { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Sound played when a character is removed.")]
        public SoundID DeleteSound { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Sound played when the cursor moves.")]
        public SoundID MoveSound { get; set; } = new SoundID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Cancel removes the last character instead of leaving.")]
        public bool AllowCancelToRemoveCharacter { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Digits can be typed.")]
        public bool AllowNumbers { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Spaces can be typed.")]
        public bool AllowSpaces { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Letters are turned to upper case.")]
        public bool OnlyUppercase { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Cursor position after the end of the text.")]
        public Vector2 CursorOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Cursor size.")]
        public Vector2 CursorSize { get; set; } = new Vector2(1, 8);

        /// <summary>
        /// Zero or below means no limit: every check on it first tests MaxCharacters &gt; 0 or
        /// MaxCharacters &lt;= 0.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Most characters the text can hold.")]
        public int MaxCharacters { get; set; } = 16;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Fewest characters a complete text holds.")]
        public int MinCharacters { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Text color.")]
        public Color TextColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Draw text with this font.")]
        public FontID TextFont { get; set; } = new FontID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Text shown while the field is empty.")]
        public LocID Watermark { get; set; } = new LocID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Color of the text shown while the field is empty.")]
        public Color WatermarkColor { get; set; } = Color.Gray;

        /// <summary>
        /// Index of the character being edited; Value.Length is the free slot after the text.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public int CurrentSelection { get; set; }

        /// <summary>
        /// The text typed so far; never null, never longer than MaxCharacters.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string Value
        {
            get => _value;
            set
            {
                // Null becomes empty, and a text that is too long keeps its first MaxCharacters:
                // with 16, an 18-character string loses its last two. CurrentSelection is not
                // changed here; Render clamps it before use.
                string text = value ?? "";
                if (MaxCharacters > 0 && text.Length > MaxCharacters)
                    text = text.Substring(0, MaxCharacters);
                _value = text;
            }
        }

        public override void TickFocus(float deltaTime)
        {
            base.TickFocus(deltaTime);

            InputManagerBase input = InputManagerBase.Singleton;
            // Back takes the whole frame: it removes one character and returns, so no key typed in
            // the same frame is added.
            if (input.IsKeyJustPressed(Keys.Back))
            {
                RemoveCharacter();
                return;
            }

            bool shift = input.IsKeyPressed(Keys.LeftShift) || input.IsKeyPressed(Keys.RightShift);
            // Keys.A to Keys.Z are consecutive in the XNA Keys enum, so key - Keys.A is the
            // letter's offset: Keys.C gives 'a' + 2 = 'c'. Several letters pressed in one frame
            // are all added, in alphabetical order rather than press order.
            for (Keys key = Keys.A; key <= Keys.Z; key++)
            {
                if (input.IsKeyJustPressed(key))
                {
                    char c = (char)('a' + (key - Keys.A));
                    AddCharacter(OnlyUppercase || shift ? char.ToUpperInvariant(c) : c);
                }
            }
            if (AllowNumbers)
            {
                // Only the top-row keys D0 to D9 are read; numeric keypad keys add nothing.
                for (Keys key = Keys.D0; key <= Keys.D9; key++)
                {
                    if (input.IsKeyJustPressed(key))
                        AddCharacter((char)('0' + (key - Keys.D0)));
                }
            }
            if (AllowSpaces && input.IsKeyJustPressed(Keys.Space))
            {
                AddCharacter(' ');
            }
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            // The selection stops at the first character, and a move that cannot happen plays no
            // sound.
            if (CurrentSelection > 0)
            {
                CurrentSelection--;
                AudioManager.Singleton.PlaySound(MoveSound);
            }
        }

        public override void PressedRight()
        {
            base.PressedRight();
            // The selection can go one past the text, onto the free slot, while there is room.
            if (CurrentSelection < _value.Length && (MaxCharacters <= 0 || CurrentSelection < MaxCharacters - 1))
            {
                // With MaxCharacters 16 and "ABC", selection 2 moves to 3, the free slot, and
                // stops there. With 16 characters already, it stops at 15, the last character,
                // because the text is full.
                CurrentSelection++;
                AudioManager.Singleton.PlaySound(MoveSound);
            }
        }

        public override void PressedUp()
        {
            base.PressedUp();
            CycleSelectedCharacter(1);
        }

        public override void PressedDown()
        {
            base.PressedDown();
            CycleSelectedCharacter(-1);
        }

        /// <summary>
        /// The characters up and down cycle through, in order.
        /// </summary>
        private string AllowedCharacters()
        {
            // Upper case comes first, then lower case (unless OnlyUppercase), digits and space.
            // With every option on, the list holds 26 + 26 + 10 + 1 = 63 characters, and cycling
            // follows this order.
            string chars = OnlyUppercase ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ" : "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            if (AllowNumbers) chars += "0123456789";
            if (AllowSpaces) chars += " ";
            return chars;
        }

        /// <summary>
        /// Steps the selected character through the allowed ones; on the free slot this adds the
        /// first (or last) of them.
        /// </summary>
        private void CycleSelectedCharacter(int step)
        {
            // A negative selection, which PressedLeft never produces, is moved to the first
            // character.
            if (CurrentSelection < 0)
                CurrentSelection = 0;

            string chars = AllowedCharacters();
            if (CurrentSelection >= _value.Length)
            {
                // On the free slot, up appends the first allowed character and down the last. When
                // the selection equalled the old length, it now points at that new character, so
                // the next press cycles it.
                AddCharacter(step > 0 ? chars[0] : chars[chars.Length - 1]);
                return;
            }

            // A character not in the list, such as one set through Value, resets to the first one.
            // Otherwise the double modulo wraps both ways: with 63 characters, index 0 and step -1
            // give ((-1 % 63) + 63) % 63 = 62, the space, and index 62 with step 1 gives 0.
            int index = chars.IndexOf(_value[CurrentSelection]);
            index = index < 0 ? 0 : ((index + step) % chars.Length + chars.Length) % chars.Length;
            // Replaces only the selected character; the length stays the same, so no limit check
            // is needed.
            _value = _value.Substring(0, CurrentSelection) + chars[index] + _value.Substring(CurrentSelection + 1);
            AudioManager.Singleton.PlaySound(MoveSound);
        }

        public override void Cancel()
        {
            base.Cancel();
            // Runs after base.Cancel, and only when the option is set.
            if (AllowCancelToRemoveCharacter)
            {
                RemoveCharacter();
            }
        }

        private void AddCharacter(char c)
        {
            // A full text drops the character and plays no sound. Characters are always appended
            // at the end, whatever CurrentSelection is.
            if (MaxCharacters > 0 && _value.Length >= MaxCharacters)
                return;
            _value += c;
            AudioManager.Singleton.PlaySound(AddSound);
        }

        private void RemoveCharacter()
        {
            if (_value.Length == 0)
                return;
            // Removes from the end, not at the selection. A selection left past the new end is
            // pulled back to the free slot: "ABC" with selection 3 becomes "AB" with selection 2.
            _value = _value.Substring(0, _value.Length - 1);
            if (CurrentSelection > _value.Length)
                CurrentSelection = _value.Length;
            AudioManager.Singleton.PlaySound(DeleteSound);
        }

        public override void Render()
        {
            base.Render();

            Renderer renderer = Renderer.Singleton;
            int font = TextFont.GetFontIndex();
            if (_value.Length == 0)
            {
                // Nothing is drawn for an empty text when no Watermark is set.
                if (!Watermark.IsEmpty)
                    renderer.DrawTextAligned(font, Position2D, Watermark.GetString(), WatermarkColor, Color.Transparent, Renderer.Alignment.Left, 1f, GetRenderPriority());
            }
            else
            {
                renderer.DrawTextAligned(font, Position2D, _value, TextColor, Color.Transparent, Renderer.Alignment.Left, 1f, GetRenderPriority());
            }

            if (IsMenuFocus)
            {
                // Clamped so that a selection left out of range, for instance after the Value
                // setter shortened the text, still places the cursor within the text.
                int selection = ParisMath.Clamp(CurrentSelection, 0, _value.Length);
                // The cursor's x is the measured width of the characters before the selection.
                // Selection 2 on "ABC" measures "AB", which puts the cursor at the left edge of
                // 'C' before CursorOffset is added; selection 0 skips the measure.
                float textWidth = selection > 0 ? renderer.MeasureString(font, _value.Substring(0, selection)).X : 0f;
                Vector2 cursor = Position2D + new Vector2(textWidth, 0f) + CursorOffset;
                // The box is CursorSize wide and tall, drawn in TextColor, with its position and
                // size truncated to whole pixels.
                renderer.DrawBox(new Rectangle((int)cursor.X, (int)cursor.Y, (int)CursorSize.X, (int)CursorSize.Y), TextColor, GetRenderPriority());
            }
        }
    }
}
