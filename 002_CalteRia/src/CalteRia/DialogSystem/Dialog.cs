/*
 * Shows a text box that wraps text into lines, reveals it letter by letter, pages through it one
 * box of lines at a time and can end with a row of choices. Play resets the playback state and
 * calls ParseText, which measures text with the current font and fills the line list and the
 * per-line end colors. Tick, called every frame, reveals letters, then waits between boxes for
 * accept input, a timer or an auto-advance delay before calling Advance, which moves to the next
 * box or calls Stop. Render draws the visible lines, box texture, arrow and choices from the same
 * block, line and letter counters. The current line's index into the line list is always computed
 * as block times lines-per-box plus line.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.System.Localisation;
using Paris.System.Input;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace CalteRia.DialogSystem
{
    public class Dialog
    {
        /// <summary>
        /// Horizontal gap in pixels between two neighbouring choices when Play lays them out from
        /// right to left.
        /// </summary>
        private const float DIALOG_CHOICE_CHOICE_OFFSET = 14.0f;

        /// <summary>
        /// Default delay in seconds between revealed letters, copied into TextSpeed by the
        /// constructor.
        /// </summary>
        private const float DIALOG_TEXT_SPEED        = 0.015f;

        /// <summary>
        /// Default vertical line spacing. With it, a box whose text area is 48 pixels tall holds 48
        /// / 16 = 3 lines.
        /// </summary>
        private const float DIALOG_CHOICE_OFFSET = 16.0f;


        /// <summary>
        /// X is where the right edge of the last choice sits; every choice keeps this Y, and Offset
        /// is added when drawing.
        /// </summary>
        private static readonly Vector2 DIALOG_CHOICE_BASE_POS = new Vector2(286, 194);

        /// <summary>
        /// Subtracted from a choice's position, so the selection arrow sits 11 pixels to the left
        /// of the choice and 2 pixels lower.
        /// </summary>
        private static readonly Vector2 DIALOG_CHOICE_ARROW_OFFSET = new Vector2(11, -2);

        /// <summary>
        /// Played for each revealed letter, or on every tick while typing if Init found the sound
        /// to be looped.
        /// </summary>
        public SoundID TextSound { get; set; } = new SoundID();

        public FontID TextFont { get; set; } = new FontID();

        /// <summary>
        /// Passed as the outline color of the main text pass in DrawText. The drop-shadow pass
        /// always uses a transparent outline.
        /// </summary>
        public Color OutlineColor { get; set; } = Color.Transparent;

        /// <summary>
        /// When on, ParseText puts each action code on a line of its own, and Render pads such
        /// lines when text is centred horizontally.
        /// </summary>
        public bool AutoPadButtonLinesEnable { get; set; } = false;

        /// <summary>
        /// Added to the Y draw offset of a line in which FindActionCode, searching from index 0,
        /// finds a code. This applies only with auto-padding and horizontal centring on.
        /// </summary>
        public float AutoPadButtonLinesExtraOffsetY { get; set; } = 11.0f;

        /// <summary>
        /// Added to the measured height of such a line. If that height plus 2 reaches LineOffset.Y,
        /// the next line is placed by that height instead of by LineOffset.
        /// </summary>
        public float AutoPadButtonLinesExtraSizeY { get; set; } = 24.0f;

        /// <summary>
        /// Applied only to the first line of each box (i == 0 in Render), not to the first line of
        /// the whole dialog.
        /// </summary>
        public float FirstLineOffsetX { get; set; } = 0.0f;

        /// <summary>
        /// Called from Stop with the index of the selected choice.
        /// </summary>
        public delegate void DialogChoiceCallback(int choiceSelected);

        public Dialog()
        {
            // Cleared so that no letter sound is set until a caller assigns one.
            TextSound.Clear();

            TextSpeed = DIALOG_TEXT_SPEED;
            TextColor = Color.White;
            DropShadowColor = Color.Black;
            ClearOnDone = true;
            LineOffset = new Vector2(0, DIALOG_CHOICE_OFFSET);
            IsInteractive = true;
            Case = TextCase.Normal;
        }

        /// <summary>
        /// True from a Play call with non-empty text until Stop runs, or until the last line is
        /// reached with ClearOnDone off.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return !_done;
            }
        }

        public float TextSpeed { get; set; }

        public Vector2 Offset { get; set; }

        public Color TextColor { get; set; }

        /// <summary>
        /// Play resets this to false. While set, Render still shows the continue arrow when waiting
        /// on the last line.
        /// </summary>
        public bool WillHaveMoreToAdd { get; set; }

        public Color DropShadowColor { get; set; }

        /// <summary>
        /// A zero offset turns off the drop-shadow pass for both the lines and the choices.
        /// </summary>
        public Vector2 DropShadowOffset { get; set; }

        public bool CenterTextHorizontal { get; set; }

        public bool CenterTextVertical { get; set; }

        /// <summary>
        /// Clear text when done playing
        /// </summary>
        public bool ClearOnDone { get; set; }

        /// <summary>
        /// Seconds to wait on a finished box before advancing without input. At 0, Tick waits for
        /// accept input instead, and accept may also skip to the end of a box while it is still
        /// typing.
        /// </summary>
        public float AutoAdvanceTimer { get; set; }

        /// <summary>
        /// Makes Advance on the last line restart from the first box instead of calling Stop.
        /// </summary>
        public bool LoopOnLastLine { get; set; }

        public bool OnLastLineOfDialog
        {
            get
            {
                return (_currentBlock * _linesPerBox + _currentLine + 1) >= _dialog.Count;;
            }
        }

        private bool OnLastBlockLine
        {
            get
            {
                // Checks only the slot within the box. It can be true even when the dialog has
                // fewer lines than that slot.
                return ((_currentLine + 1) >= _linesPerBox);
            }
        }
        #region Text Properties #####################################################################
        private string _path = "";

        private Vector2 _position = Vector2.Zero;

        private Vector2 _size = Vector2.Zero;

        /// <summary>
        /// Texture loaded from BoxTexture. Render draws it at Position with the size of BoxSize.
        /// </summary>
        private Texture2D _boxText = null;
        //---------------------------------------------------------------------------------------------
        public Vector2 Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }
        //---------------------------------------------------------------------------------------------
        public Vector2 BoxSize
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                // Changing the size changes both the wrap width and the lines per box, so both are
                // recomputed right away.
                UpdateTextWidth();
            }
        }
        //---------------------------------------------------------------------------------------------
        public string BoxTexture
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                // A non-empty path loads the texture through ContextManager and resizes the box to
                // the texture. An empty path drops the texture but keeps the current BoxSize.
                if (_path != "")
                {
                    _boxText = ContextManager.Singleton.LoadContent<Texture2D>(_path);
                    BoxSize = new Vector2(_boxText.Width, _boxText.Height);
                }
                else
                    _boxText = null;
            }
        }

        public bool OnEndOfLine
        {
            get
            {
                // True once a whole box has been shown and playback is waiting to advance.
                return _waitForNext;
            }
        }
        #endregion ##################################################################################
        #region Text Layout Properties ##############################################################
        private Vector2 _textOffset = Vector2.Zero;

        /// <summary>
        /// Wrap width in pixels used by ParseText, equal to the box width minus the text offset on
        /// both sides.
        /// </summary>
        private float _textWidth = 0.0f;

        /// <summary>
        /// Calculated from the box's Height / LineOffsetY
        /// </summary>
        private int _linesPerBox = 0;

        /// <summary>
        /// Vertical offset between each line of text. Horizontal is not used.
        /// </summary>
        public Vector2 LineOffset { get; set; }
        //---------------------------------------------------------------------------------------------
        /// <summary>
        /// How much do we need to offset on all sides(i.e. text offset .x = 3, .y=3
        /// it will offset 3 pixels on the left/top and right/down of the box(sides))
        /// </summary>
        public Vector2 TextOffset
        {
            get
            {
                return _textOffset;
            }
            set
            {
                _textOffset = value;
                UpdateTextWidth();
            }
        }
        #endregion ##################################################################################
        #region Arrow Properties ####################################################################    
        /// <summary>
        /// One animation object serves two roles: SetArrowAnimation picks animation 0 for the
        /// continue arrow and 1 for the choice cursor.
        /// </summary>
        private AnimatedObject2d _moreArrowAnim = new AnimatedObject2d();

        /// <summary>
        /// Extra offset added to the continue arrow's position. In Render it is measured from the
        /// end of the last drawn line.
        /// </summary>
        private Vector2 _arrowPos = Vector2.Zero;
        //---------------------------------------------------------------------------------------------
        public string MoreArrowPath
        {
            get
            {
                return _moreArrowAnim.AnimationSetPath;
            }
            set
            {
                _moreArrowAnim.AnimationSetPath = value;
            }
        }
        //---------------------------------------------------------------------------------------------
        public Vector2 MoreArrowPos
        {
            get
            {
                return _arrowPos;
            }
            set
            {
                _arrowPos = value;
            }
        }
        #endregion ##################################################################################
        #region Playing Variables ####################################################################
        //---------------------------------------------------------------------------------------------
        private List<string> _dialog = new List<string>();
        
        /// <summary>
        /// For each line, the text color active at its end, or null. Render colors each line with
        /// the previous line's entry.
        /// </summary>
        private List<Color?> _endLineColor = new List<Color?>();
        
        /// <summary>
        /// Set by Play so that the first Tick afterwards does no work and only clears the flag.
        /// </summary>
        private bool _initialized = true;

        private bool _waitForNext = false;
        
        /// <summary>
        /// Interval per box in the timed Play overload, and 0 for input-driven playback. Tick uses
        /// a value above 0 to choose timer-driven advancing.
        /// </summary>
        private float _waitForNextDuration = 0.0f;

        private float _waitForNextTimer = 0.0f;
        
        private int _currentLine = 0;
        
        /// <summary>
        /// Index of the last revealed character on the current line. Render draws the substring up
        /// to and including it.
        /// </summary>
        private int _currentLetter = 0;

        private int _currentBlock = 0;

        /// <summary>
        /// Countdown to the next letter. Every letter step in Tick subtracts the full frame time
        /// from it.
        /// </summary>
        private float _delayLetter = 0.0f;

        private bool _done = true;

        /// <summary>
        /// Reloaded from AutoAdvanceTimer when a box finishes, then counted down while waiting.
        /// </summary>
        private float _autoAdvanceDelay = 0.0f;
        #endregion ##################################################################################
        #region Choice Variables ####################################################################
        /// <summary>
        /// Null means there are no choices to show. Play with choices assigns the caller's list
        /// directly.
        /// </summary>
        private List<string> _choiceList = null;
        /// <summary>
        /// Screen position of each choice, in the same order as the choice list, computed in Play.
        /// </summary>
        private List<Vector2> _choicePos = new List<Vector2>();

        private DialogChoiceCallback _callback = null;

        private int _selectedChoice = 0;

        private MenuController _controller = null;
        #endregion ##################################################################################

        public List<string> Lines
        {
            get
            {
                return _dialog;
            }
        }

        public int LineCount
        {
            get
            {
                return _dialog.Count;
            }
        }

        public int LinesPerBox
        {
            get
            {
                return _linesPerBox;
            }
        }

        /// <summary>
        /// Widest wrapped line in pixels, measured while ParseText builds the lines.
        /// </summary>
        private int _widestLine = 0;

        /// <summary>
        /// Read from the text sound's SFX in Init. It decides whether the sound plays per letter or
        /// is kept playing each tick.
        /// </summary>
        private bool _isTextSoundLoop = false;
        
        public int WidestLineSize
        {
            get
            {
                return _widestLine;
            }
        }

        /// <summary>
        /// End of the text drawn on the last line Render processed. Play resets it to zero.
        /// </summary>
        public Vector2 CursorPosition { get; private set; }

        public float RenderPriority { get; set; }

        public bool IsInteractive { get; set; }

        public TextCase Case { get; set; }

        public bool TextSoundEnabled { get; set; }

        /// <summary>
        /// Reads the SFX of TextSound, so TextSound must be set before Init for its loop mode to
        /// take effect.
        /// </summary>
        public void Init()
        {
            RenderPriority = 1.0f;

            _moreArrowAnim.AlignScreen = true;

            UpdateTextWidth();

            SFX sfx = AudioManager.Singleton.GetSFX(TextSound);

            if (sfx != null)
                _isTextSoundLoop = sfx.IsLooped;
        }

        /// <summary>
        /// Clears the callback before calling Stop, so Stop does not report a choice during
        /// teardown.
        /// </summary>
        public void Uninit()
        {
            _callback = null;
            ClearOnDone = true;
            Stop();
        }

        /// <summary>
        /// Recomputes the wrap width and lines per box from BoxSize, TextOffset and LineOffset.
        /// </summary>
        private void UpdateTextWidth()
        {
            // This allows us to wordwrap nicely

            // Make sure to remove the text offset first
            _textWidth = (BoxSize.X) - (TextOffset.X * 2);

            // Without a positive line spacing, the box is treated as holding a single line.
            _linesPerBox = 1;
            if(LineOffset.Y > 0.0f)
            {
                float height = (BoxSize.Y) - (TextOffset.Y * 2);
                // For example, a 200x60 box with TextOffset (4,6) and LineOffset.Y 16 gives a
                // width of 192, a height of 48 and 3 lines. The integer cast drops any partial
                // line.
                _linesPerBox = (int)(height / LineOffset.Y);
            }

            // If we are updating this on the fly, we need to make
            // sure we stay on the last line of the current block
            if(IsPlaying && _waitForNext)
                _currentLine = Math.Min(_linesPerBox, _dialog.Count - (_currentBlock * _linesPerBox)) - 1;
        }
        //---------------------------------------------------------------------------------------------
        public void Play(string text, float duration)
        {
            // Starts playback as if no controller were given, so the timer set below is the only
            // way this dialog advances.
            Play(text, null);

            // Calculate no. of letters we will be sending
            float waitTime = duration / ((float)_dialog.Count / (float)_linesPerBox);

            _waitForNextDuration = waitTime;
            _waitForNextTimer = waitTime;
        }

        public void Play(string text, MenuController controller = null)
        {
            // Turns off timed advancing. The timed overload sets it again after this call returns.
            _waitForNextDuration = 0;
            CursorPosition = Vector2.Zero;
            // Null or empty text leaves the dialog state unchanged, so a dialog that was not
            // playing does not start.
            if (!string.IsNullOrEmpty(text))
            {
                _done = false;
                _choiceList = null;
                _callback = null;
                _delayLetter = TextSpeed;
                _currentLetter = 0;
                _currentLine = 0;
                _currentBlock = 0;
                _controller = controller;
                // Makes the next Tick skip its work, so no letter is revealed on the same frame as
                // Play.
                _initialized = true;
                _waitForNext = false;
                WillHaveMoreToAdd = false;

                // Must run after the controller is stored, because ParseText passes it to the
                // button renderer before measuring.
                ParseText(text);
            }
        }
        //---------------------------------------------------------------------------------------------        
        public void Play(string text, MenuController controller, List<string> choiceList, DialogChoiceCallback callback)
        {
            // Assigns the choices after the inner Play call, because that call resets the choice
            // list and callback to null.
            Play(text, controller);
            _choiceList = choiceList;
            _callback = callback;
            _selectedChoice = 0;

            // Get only once for cache
            Renderer renderer = Renderer.Singleton;
            _choicePos.Clear();
            if (choiceList != null)
            {
                // Lays out the choices from the right edge to the left. For example, with widths
                // 30 then 40 and a base X of 286, the second choice starts at 246, and the first
                // starts at 246 - 14 - 30 = 202.
                Vector2 pos = DIALOG_CHOICE_BASE_POS;

                // Loop backwards
                for (int i = choiceList.Count - 1; i >= 0; i--)
                {
                    Vector2 size = renderer.MeasureString(TextFont.GetFontIndex(), choiceList[i]);

                    pos.X -= size.X;
                    _choicePos.Insert(0, pos);
                    pos.X -= DIALOG_CHOICE_CHOICE_OFFSET;
                }
            }
        }

        /// <summary>
        /// Splits the text into lines no wider than the wrap width. It breaks at spaces, at
        /// explicit newlines and around action codes, and records each line's widest width and end
        /// color.
        /// </summary>
        private void ParseText(string text)
        {
            Renderer renderer = Renderer.Singleton;

            // With no fonts loaded, the existing lines are left untouched.
            if (renderer.FontManager.FontCount == 0)
                return; // We're probably doing some kind of texture caching routine...

            // Set before any measuring, so button codes are measured for the current controller.
            renderer.ButtonRender.CurrentController = _controller;

            _dialog.Clear();
            _widestLine = 0;
            _endLineColor.Clear();

            StringBuilder buf = new StringBuilder();
            buf.Capacity = text.Length;

            // Case conversion is only allowed on text without special codes. Assert.Throw is given
            // the condition that no special code is present.
            switch (Case)
            {
                case TextCase.Lowercase:
                    Assert.Throw(!GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Lowercase not supported.");

                    text = text.ToLower();
                    break;
                case TextCase.Uppercase:
                    Assert.Throw(!GameFont.ContainsSpecialCodePath(text), "String with special code + TextCase.Uppercase not supported.");

                    text = text.ToUpper();
                    break;
            }

            // Index in the text of the last recorded break point. A wrap sends scanning back to
            // it, so the loop continues from the next character.
            int lastCharIndex = 0; // for word wrapping

            // Buffer length at the last space on the current line, which is where a wrap cuts the
            // buffer. 0 means no space has been recorded yet.
            int lastLineSpaceCharWidth = 0;

            // breakSoon forces a line break on the next pass. autoPad marks a break that follows
            // an auto-padded action code and must not trim the buffer.
            bool breakSoon = false;
            bool autoPad = false;

            // Once a Japanese character has been seen, a line may break at any character that
            // overflows the width, and space positions are no longer recorded.
            bool containsJapanese = false;
            // Set after forcing a break in front of an action code. The retry then appends the
            // code even if it still does not fit, so the loop does not break before it forever.
            bool push4Btn = false;

            int scrollTest = 0;
            for (; scrollTest < text.Length; scrollTest++)
            {
                char c = text[scrollTest];
                // Width of the buffer before the current character is added.
                int str = (int)renderer.MeasureString(TextFont.GetFontIndex(), buf.ToString()).X;
                if ((c == ' ' || (containsJapanese && str > _textWidth)) || breakSoon)
                {
                #region Word Length Check
                    if ((str > _textWidth) || breakSoon)
                    {
                        breakSoon = false;
                        if (autoPad)
                        {
                            autoPad = false;
                        } 
                        else
                        {
                            // Cuts the buffer back to the last space. For example, with "hello
                            // world again" and room for only "hello", reaching the space at index
                            // 11 removes the 6 characters of " world", adds "hello", and resumes
                            // at index 6.
                            if (lastLineSpaceCharWidth > 0)
                            {
                                buf.Remove(lastLineSpaceCharWidth, scrollTest - lastCharIndex);
                            }
                            else
                            {
                                // No space on this line: the last character is dropped, and the
                                // rewind to scrollTest - 2 makes the loop read it again as the
                                // start of the next line.
                                if (buf.Length > 0)
                                    buf.Remove(buf.Length - 1, 1);
                                lastCharIndex = scrollTest - 2;
                            }
                        }

                        {
                            string lineToAdd = buf.ToString();
                            _widestLine = Math.Max(_widestLine, (int)renderer.MeasureString(TextFont.GetFontIndex(), lineToAdd).X);
                            _dialog.Add(lineToAdd);
                        }

                        buf.Clear();

                        scrollTest = lastCharIndex;

                        lastLineSpaceCharWidth = 0;
                    }
                    else
                    {
                        // A space that still fits records a new break point.
                        lastCharIndex = scrollTest;
                        if(!containsJapanese)
                            lastLineSpaceCharWidth = buf.Length;
                        // Leading spaces are not added to an empty line.
                        if (buf.Length > 0)
                            buf.Append(' ');
                    }
                #endregion

                }
                // The logic for checking if this is an action word is the same as below.
                else if (c == '[') // Could be an action word
                {
                #region Control Sequence Check [
                    string colWord;
                    // Returns the length of an action code starting at this bracket, or a negative
                    // value if there is none.
                    int colLength = GameFont.FindActionCode(scrollTest, text, out colWord);

                    if (colLength >= 0) // Is Action Word
                    {
                        // The extra character keeps the opening bracket, so the whole code stays
                        // in the line for the font to draw.
                        string addWord = text.Substring(scrollTest, colLength + 1); // + for bracket
                        int addWordLength = (int)renderer.MeasureString(TextFont.GetFontIndex(), addWord).X;

                        // A break is needed if the code would overflow the line, or if
                        // auto-padding is on and the line already has content.
                        if (!push4Btn && ((str + addWordLength > _textWidth) || str > 0 && AutoPadButtonLinesEnable))
                        {
                            // We need a line break.
                            push4Btn = true;
                            breakSoon = true;
                            // Steps back so the loop reads the same bracket again. With breakSoon
                            // set, that pass takes the line-break branch first.
                            scrollTest--;
                        }
                        else
                        {
                            buf.Append(addWord);
                            scrollTest += colLength;
                            push4Btn = false;

                            // With auto-padding, the code ends its own line. The next character
                            // forces a break, the buffer is not trimmed, and scanning resumes just
                            // after the code.
                            if (AutoPadButtonLinesEnable)
                            {
                                breakSoon = true;
                                autoPad = true;
                                lastCharIndex = scrollTest;
                            }
                        }
                    }
                    else // Is not action sequence code, try color code.
                    {
                        Color defaultColor = Color.White;
                        colLength = GameFont.FindColorCode(scrollTest, text, defaultColor, out defaultColor);

                        // Ignore color
                        if (colLength >= 0)
                        {
                            // Append the code as it gets handled elsewhere.
                            string addWord = text.Substring(scrollTest, colLength + 1);
                            buf.Append(addWord);
                            scrollTest += colLength;
                        }
                        else
                        {
                            // Check for double brackets [[, which is
                            // our escape sequence.
                            if (scrollTest + 1 < text.Length && text[scrollTest + 1] == '[')
                            {
                                buf.Append('[');
                                scrollTest++;
                            }
                        }
                    }
                #endregion
                }
                else if (c == '\n')
                {
                #region New Line
                    string lineToAdd = buf.ToString();
                    _widestLine = Math.Max(_widestLine, (int)renderer.MeasureString(TextFont.GetFontIndex(), lineToAdd).X);
                    _dialog.Add(lineToAdd);
                    buf.Clear();
                    lastCharIndex = scrollTest;
                    // The buffer was just cleared, so this resets the recorded space position to
                    // 0.
                    lastLineSpaceCharWidth = buf.Length;
                #endregion
                }
                else
                {
                    // Ordinary characters are appended. The first Japanese one switches on
                    // breaking at any character.
                    if(!containsJapanese && LocManager.IsJapaneseCharacter(c))
                        containsJapanese = true;
                    buf.Append(c);
                }
            }

            // The final segment may be too wide, because only a space or a pending break triggers
            // the width check inside the loop.
            int testpls = (int)renderer.MeasureString(TextFont.GetFontIndex(), buf.ToString()).X;
            // What is left over in the string builder may still be too wide for one line
            if (testpls > _textWidth && lastLineSpaceCharWidth != 0)
            {
                // Makes a single split at the last recorded space. For example, "hello world" with
                // room for "hello" gives the line "hello", and removing 6 characters leaves
                // "world".
                _dialog.Add(buf.ToString().Substring(0, lastLineSpaceCharWidth));
                _widestLine = Math.Max(_widestLine, (int)renderer.MeasureString(TextFont.GetFontIndex(), _dialog[_dialog.Count - 1]).X);
                buf.Remove(0, lastLineSpaceCharWidth + 1);
            }

            // Append whatever's left over
            if (buf.Length > 0)
            {
                _dialog.Add(buf.ToString());
                _widestLine = Math.Max(_widestLine, (int)renderer.MeasureString(TextFont.GetFontIndex(), _dialog[_dialog.Count - 1]).X);
            }

            for (int i = 0; i < _dialog.Count; i++)
            {
                // A line with no color of its own at its end takes the previous line's color. The
                // first line stays null in that case.
                Color? lineEndColor = GameFont.EndLineColor(_dialog[i]);
                if(!lineEndColor.HasValue && i > 0)
                    lineEndColor = _endLineColor[_endLineColor.Count - 1];

                _endLineColor.Add(lineEndColor);
            }
        }

        /// <summary>
        /// Stop playing this dialog region
        /// </summary>
        public void Stop()
        {
            // With ClearOnDone off, the lines are kept, so Render can keep drawing them after
            // playback ends.
            if (ClearOnDone)
            {
                _dialog.Clear();
            }

            _done = true;

            // The callback runs on every Stop while it is set, and reports the current selection
            // even if the player never moved it.
            if (_callback != null)
                _callback(_selectedChoice);
        }
        //---------------------------------------------------------------------------------------------

        /// <summary>
        /// Update animations, choices, and text
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Tick(float deltaTime)
        {
            if (IsPlaying && !_initialized)
            {
                if (_waitForNext)
                {
                    // If we have a timer, run that first
                    if (_waitForNextDuration > 0.0f)
                    {
                        // Timed mode ignores input. The timer reloads each time it fires.
                        _waitForNextTimer -= deltaTime;
                        if (_waitForNextTimer <= 0.0f)
                        {
                            _waitForNextTimer = _waitForNextDuration;
                            Advance();
                        }
                    }
                    // Otherwise, Advance() when prompted
                    else
                    {
                        bool onLastLine = OnLastLineOfDialog;

                        // Without choices, or before the last line, only the continue arrow
                        // animates.
                        if (!onLastLine || _choiceList == null)
                        {
                            _moreArrowAnim.Tick(deltaTime);
                        }
                        else if (onLastLine && _choiceList != null)
                        {
                            // Right
                            if (_controller.IsJustTriggered(_controller.MenuRight))
                            {
                                // Selection wraps around. For example, with 3 choices, right on
                                // index 2 goes to 0 and left on index 0 goes to 2.
                                _selectedChoice++;
                                if (_selectedChoice >= _choiceList.Count)
                                {
                                    _selectedChoice = 0;
                                }
                            }
                            // Left
                            else if (_controller.IsJustTriggered(_controller.MenuLeft))
                            {
                                _selectedChoice--;
                                if (_selectedChoice < 0)
                                {
                                    _selectedChoice = _choiceList.Count - 1;
                                }
                            }
                            // It would be so much easier if I could just use TextAnimations as options.
                            else if(!Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
                            {
                                // Hovering selects a choice only when the mouse moved more than
                                // 0.5 this frame, so a still mouse does not override keyboard
                                // selection.
                                Vector2 mousePos = InputManagerBase.Singleton.GetMousePosition();
                                float mouseMove = 0;
                                if (_controller != null)
                                    mouseMove = InputManagerBase.Singleton.GetMouseDeltaPosition((int)_controller.GetControllerType()).Length();

                                if(mouseMove > 0.5f)
                                {
                                    for (int i = 0; i < _choiceList.Count; i++)
                                    {
                                        // This is not optimal
                                        Vector2 size = Renderer.Singleton.MeasureString(0, _choiceList[i]);

                                        // Hit box for a choice, built from its stored position and
                                        // measured size. Offset is not added here.
                                        var rect = new Rectangle((int)_choicePos[i].X, (int)_choicePos[i].Y, (int)size.X, (int)size.Y);

                                        if (rect.Contains((int)mousePos.X, (int)mousePos.Y))
                                        {
                                            _selectedChoice = i;
                                            break;
                                        }
                                    }
                                }
                            }
                            _moreArrowAnim.SetPosition(_choicePos[_selectedChoice] - DIALOG_CHOICE_ARROW_OFFSET + Offset);
                            _moreArrowAnim.Tick(deltaTime);
                        }

                        // At 0 the dialog waits for accept input. Otherwise the delay loaded when
                        // the box finished is counted down.
                        if (AutoAdvanceTimer == 0.0f)
                        {
                            if (IsInteractive && _controller != null &&
                                (_controller.IsJustTriggered(_controller.MenuAccept) || _controller.PressedMouseAccept()))
                            {
                                Advance();
                            }
                        }
                        else
                        {
                            _autoAdvanceDelay -= deltaTime;

                            if (_autoAdvanceDelay <= 0.0f)
                            {
                                Advance();
                            }
                        }
                    }
                }

                // An Advance above may have called Stop. In that case nothing more is revealed
                // this frame.
                if (!IsPlaying)
                    return;

                // Update line animations if we're not waiting
                if (!_waitForNext)
                {
                    int ticks = 1;
                    if (TextSpeed > 0)
                        ticks = Math.Max((int)(deltaTime / TextSpeed), 1);
                    while (ticks > 0)
                    {
                        if (_delayLetter > 0.0f)
                        {
                            _delayLetter -= deltaTime;
                        }

                        if (_delayLetter <= 0.0f)
                        {
                            // Reveals characters until the last index of the current line is
                            // reached.
                            if (_currentLetter < (_dialog[(_currentBlock * _linesPerBox) + _currentLine].Length - 1))
                            {
                                // If we haven't run out of letters, see if we should move on...
                                // We move on if we have nothing left to view in this SCOPE.
                                if (TextSoundEnabled && !_isTextSoundLoop)
                                    AudioManager.Singleton.PlaySound(TextSound, -1);

                                _currentLetter++;

                                // Check for code sequences(images, etc)
                                {
                                    // Break up all the commands onto the same letter if we are not
                                    // just starting
                                    string codeText;
                                    // Starting from index 0 on the first letter, any action code
                                    // at this position is skipped whole, so it appears at once.
                                    // The result is clamped to the line's last index.
                                    int codeLength = GameFont.FindActionCode(
                                        (_currentLetter == 1) ? 0 : _currentLetter,
                                        _dialog[(_currentBlock * _linesPerBox) + _currentLine], out codeText);

                                    if (codeLength >= 0)
                                        _currentLetter = Math.Min(_dialog[(_currentBlock * _linesPerBox) + _currentLine].Length - 1,
                                            _currentLetter + codeLength + 1);
                                }

                                // Check for color codes
                                {
                                    Color defaultColor = Color.White;
                                    // Color codes are skipped the same way, so their bracket text
                                    // is never revealed a character at a time.
                                    int codeLength = GameFont.FindColorCode(
                                        (_currentLetter == 1) ? 0 : _currentLetter,
                                        _dialog[(_currentBlock * _linesPerBox) + _currentLine], Color.White, out defaultColor);

                                    if (codeLength >= 0)
                                        _currentLetter = Math.Min(_dialog[(_currentBlock * _linesPerBox) + _currentLine].Length - 1,
                                            _currentLetter + codeLength + 1);
                                }
                            }
                            // Otherwise, we. need a new batch of text...
                            else
                            {
                                if (OnLastLineOfDialog || OnLastBlockLine) // Set up waiting...
                                {
                                    // With ClearOnDone off, the last line leaves the full text
                                    // visible and ends playback without waiting or calling Stop.
                                    if (OnLastLineOfDialog && !ClearOnDone)
                                    {   // This is the cut-out text, so we stay.
                                        _currentLetter = _dialog[(_currentBlock * _linesPerBox) + _currentLine].Length;
                                        _done = true;
                                    }
                                    else
                                    {
                                        // Show the arrow for more text
                                        SetArrowAnimation();

                                        // Starts the auto-advance countdown for this box.
                                        _autoAdvanceDelay = AutoAdvanceTimer;

                                        _waitForNext = true;
                                    }
                                }
                                else
                                {   // go to next line
                                    // Moves on to the next line in the same box and starts it from
                                    // its first character.
                                    _currentLine++;
                                    _currentLetter = 0;
                                }
                            }

                            // If we aren't done, add a short delay before the next letter.
                            if (!_done)
                            {   // Spaces already take the textSpeed as a delay.
                                // When the next character is a space, the delay is not reloaded,
                                // so that space is revealed on the next step without waiting.
                                if (_currentLetter < (_dialog[(_currentBlock * _linesPerBox) + _currentLine].Length) &&
                                    _dialog[(_currentBlock * _linesPerBox) + _currentLine][_currentLetter] != ' ')
                                    _delayLetter = TextSpeed;
                            }
                        }

                        // Accept while a box is still typing jumps to the end of the box. This
                        // happens only before its last slot and only when auto-advance is off.
                        if (IsInteractive && !OnLastBlockLine && _controller != null &&
                            (_controller.IsJustTriggered(_controller.MenuAccept) || _controller.PressedMouseAccept())
                            && AutoAdvanceTimer == 0.0f)
                        {
                            GoToEndOfBlock();
                        }

                        ticks--;
                    }
                }

                // A looped text sound is triggered on every tick while letters are being revealed.
                if (TextSoundEnabled && _isTextSoundLoop && !_waitForNext && _dialog.Count > 0)
                    AudioManager.Singleton.PlaySound(TextSound, -1);
            }

            _initialized = false;
        }

        public void GoToEndOfBlock()
        {
            // Clamps to the last line that exists in the current box, for boxes that are not full.
            _currentLine = Math.Min(_linesPerBox, _dialog.Count - (_currentBlock * _linesPerBox)) - 1;
            if (OnLastLineOfDialog && !ClearOnDone)
            {   // This is the cut-out text, so we stay.
                _currentLetter = _dialog[(_currentBlock * _linesPerBox) + _currentLine].Length;
                _done = true;
            }
            else
            {
                _waitForNext = true;
            }

            // Sets the arrow even in the cut-out case, where playback ends.
            SetArrowAnimation();
        }

        public void Advance()
        {
            // On the last line, the dialog either restarts from the first box or stops. Otherwise
            // it moves to the next box.
            if (OnLastLineOfDialog)
            {
                if (LoopOnLastLine)
                {
                    _currentBlock = 0;
                    _currentLine = 0;
                    // A TextSpeed of 0 or less shows the whole first line at once.
                    if (TextSpeed <= 0.0f)
                        _currentLetter = _dialog[(_currentBlock * _linesPerBox) + _currentLine].Length;
                    else
                        _currentLetter = 0;
                }
                else
                {
                    Stop();
                }
            }
            else
            {
                _currentBlock++;
                _currentLine = 0;

                if (TextSpeed <= 0.0f)
                    _currentLetter = _dialog[(_currentBlock * _linesPerBox) + _currentLine].Length;
                else
                    _currentLetter = 0;
            }
            _waitForNext = false;
        }

        private void SetArrowAnimation()
        {
            // Checks the absolute line index against the last line, so the choice cursor replaces
            // the continue arrow only at the end of a dialog with choices.
            if (((_currentBlock * _linesPerBox) + _currentLine) >= (_dialog.Count - 1) && _choiceList != null)
            {
                // Show special arrow
                _moreArrowAnim.CurrentAnimationID = 1;
                _moreArrowAnim.SetPosition(_choicePos[_selectedChoice] - DIALOG_CHOICE_ARROW_OFFSET + Offset);
            }
            else
            {
                // Show continue arrow
                _moreArrowAnim.CurrentAnimationID = 0;
                _moreArrowAnim.SetPosition(_arrowPos + Offset);
            }
        }
        //---------------------------------------------------------------------------------------------

        /// <summary>
        /// Render the box of the text, plus the letters
        /// </summary>
        public void Render()
        {
            // Skips drawing when stopped and either cleared or empty, unless the editor is
            // running.
            if (!IsPlaying && (ClearOnDone || _dialog.Count <= 0) && !ContextManager.Singleton.EditorMode)
                return;
            Renderer renderer = Renderer.Singleton;
            Vector2 letterPos = _position + Offset + _textOffset;
            float lastLinesWidth = 0.0f;
			
            if (_dialog.Count > 0)
            {
                if (CenterTextHorizontal)
                {
                    // Centring moves the pen to the middle of the text area. Each line is later
                    // shifted left by half its full width.
                    letterPos.X += (int)Math.Ceiling((_textWidth / 2.0f));
                }

                if (CenterTextVertical)
                {
                    // Centres the current box's lines in the box. For example, a 60-pixel-tall box
                    // with 2 lines at 16 spacing moves the text down by 30 - 16 = 14.
                    int linesInBlock = Math.Min(_linesPerBox, _dialog.Count - (_linesPerBox * _currentBlock));
                    // This is a clumsy way to do it, I admit.
                    letterPos.Y += (BoxSize.Y / 2.0f) - (LineOffset.Y * linesInBlock / 2.0f);
                }

                for (int i = 0; i < _linesPerBox; i++)
                {
                    // Lines after the one being typed are not drawn yet.
                    if (i > _currentLine)
                        break;

                    int curLine = (_linesPerBox * _currentBlock) + i;
                    Color lineColor = curLine == 0 ? TextColor //line 0 have no previous line to inherit last color from
                        : (_endLineColor[curLine - 1].HasValue) ? _endLineColor[curLine - 1].Value : TextColor;

                    string currentLine = "";
                    if (i == _currentLine && !_waitForNext)
                    {
                        // At letter 0, the current line draws nothing. Otherwise it shows the
                        // first _currentLetter + 1 characters.
                        if (_currentLetter > 0)
                            currentLine = _dialog[curLine].Substring(0, Math.Min(_currentLetter + 1, _dialog[curLine].Length));
                    }
                    else
                    {
                        if (curLine < _dialog.Count)
                            currentLine = _dialog[curLine];
                    }

                    // Measures the full line, so centring stays fixed while letters are typed in.
                    Vector2 lineSize = 
                        renderer.MeasureString(TextFont.GetFontIndex(), _dialog[curLine]);
                    
                    // Horizontal line center
                    Vector2 drawTextOffset = Vector2.Zero;
                    if (CenterTextHorizontal)
                    {
                        drawTextOffset.X -= (int)Math.Floor((lineSize.X / 2.0f));
                    }

                    Vector2 mul2dX = Vector2.Zero;

                    if (i == 0)
                        mul2dX += (Vector2.UnitX * FirstLineOffsetX);

                    // Pads a line containing an action code only when centring horizontally.
                    if (AutoPadButtonLinesEnable)
                    {
                        string buttonAction;
                        int codePathLength = GameFont.FindActionCode(0, _dialog[curLine], out buttonAction);

                        if (codePathLength >= 0 && CenterTextHorizontal)
                        {
                            mul2dX += (Vector2.UnitY * AutoPadButtonLinesExtraOffsetY);
                            lineSize += (Vector2.UnitY * AutoPadButtonLinesExtraSizeY);
                        }
                    }

                    DrawText(letterPos, drawTextOffset + mul2dX, currentLine, lineColor);

                    Vector2 currentLineSize = renderer.MeasureString(TextFont.GetFontIndex(), currentLine);
                    // Records where the drawn text ends. After the loop, this is the end of the
                    // last drawn line.
                    CursorPosition = letterPos + drawTextOffset +
                        new Vector2(currentLineSize.X, 0);

                    float lineOffsetX = lineSize.Y + 2;
                    // The name says X, but the value is the measured line height plus 2. It
                    // replaces the normal spacing only when auto-padding is on and it is at least
                    // LineOffset.Y.
                    if (AutoPadButtonLinesEnable && lineOffsetX >= LineOffset.Y)
                        letterPos += lineOffsetX * Vector2.UnitY;
                    else
                        letterPos += LineOffset;
                    lastLinesWidth = lineSize.X;
				}
            }

            if (_boxText != null)
            {
                renderer.DrawTexture(_boxText, Vector2.Zero, Vector2.Zero, _position, BoxSize, 0,
                   Vector2.Zero, SpriteEffects.None, Color.White, RenderPriority);
            }

            if (_waitForNext)
            {
                // Uses the same last-line test as SetArrowAnimation.
                bool onLastLine = ((_currentBlock * _linesPerBox) + _currentLine) >= (_dialog.Count - 1);

                if (onLastLine && _choiceList != null)
                {
                    if (_moreArrowAnim.AnimationSetPath != "")
                    {
                        // The arrow sits beside the selected choice.
                        _moreArrowAnim.SetPosition(_choicePos[_selectedChoice] - DIALOG_CHOICE_ARROW_OFFSET + Offset);
                        _moreArrowAnim.Render(RenderPriority);
                    }

                    // Draws each choice in TextColor, followed by its drop shadow.
                    for (int i = 0; i < _choiceList.Count; i++)
                    {
                        renderer.DrawText(TextFont.GetFontIndex(), _choicePos[i] + Offset, _choiceList[i], TextColor, Color.Transparent, 1.0f, RenderPriority);

                        if (DropShadowOffset != Vector2.Zero)
                            renderer.DrawText(TextFont.GetFontIndex(), _choicePos[i] + Offset +
                                DropShadowOffset, _choiceList[i], DropShadowColor, Color.Transparent, 1.0f, RenderPriority);
                    }
                }
                else if (!onLastLine || WillHaveMoreToAdd)
                {
                    if (_moreArrowAnim.AnimationSetPath != "")
                    {
                        // After the loop, letterPos is one line past the last drawn line.
                        // Subtracting LineOffset and adding that line's width places the arrow at
                        // the end of the last line.
                        _moreArrowAnim.SetPosition(letterPos - LineOffset + _arrowPos + lastLinesWidth * Vector2.UnitX + Offset);
                        _moreArrowAnim.Render(RenderPriority);
                    }
                }
            }
        }

        private void DrawText(Vector2 textPos, Vector2 drawTextOffset, string lineText, Color color)
        {
            Renderer renderer = Renderer.Singleton;
            // The shadow is drawn first and has no outline. The main text uses OutlineColor.
            if (DropShadowOffset != Vector2.Zero)
                renderer.DrawText(TextFont.GetFontIndex(), textPos + drawTextOffset +
                    DropShadowOffset, lineText, DropShadowColor, Color.Transparent, 1.0f, RenderPriority);

            renderer.DrawText(TextFont.GetFontIndex(), textPos + drawTextOffset, lineText, color, OutlineColor, 1.0f, RenderPriority);
        }
        // THIS IS FOR THE EDITOR ONLY
        public void RenderEditor(bool selected)
        {
            Renderer renderer = Renderer.Singleton;
            Vector2 letterPos = _position + TextOffset + Offset;
            if (CenterTextHorizontal)
            {
                letterPos.X += (int)Math.Ceiling((_textWidth / 2.0f));
            }

            if (CenterTextVertical)
            {
                // Centres vertically using the full line count of the box, not a current block.
                letterPos.Y += (BoxSize.Y / 2.0f) - (LineOffset.Y * _linesPerBox / 2.0f);
            }

            Vector2 lineSize = Vector2.Zero;
            float lastLinesWidth = 0.0f;
            for (int i = 0; i < _linesPerBox; i++)
            {
                Vector2 drawTextOffset = Vector2.Zero;
                string currentLine = "Dialog Line " + (i + 1);
                switch (Case)
                {
                    case TextCase.Lowercase:
                        Assert.Throw(!GameFont.ContainsSpecialCodePath(currentLine), "String with special code + TextCase.Lowercase not supported.");

                        currentLine = currentLine.ToLower();
                        break;
                    case TextCase.Uppercase:
                        Assert.Throw(!GameFont.ContainsSpecialCodePath(currentLine), "String with special code + TextCase.Uppercase not supported.");

                        currentLine = currentLine.ToUpper();
                        break;
                }

                lineSize = renderer.MeasureString(TextFont.GetFontIndex(), currentLine);

                if (_dialog.Count == 0)
                {
                    // This should only happen during editor mode.
                    if (CenterTextHorizontal)
                        drawTextOffset.X += -(int)Math.Ceiling((lineSize.X / 2.0f));

                    DrawText(letterPos, drawTextOffset, currentLine, TextColor);

                    letterPos += LineOffset;
                }
                lastLinesWidth = lineSize.X;
            }

            if (_moreArrowAnim.AnimationSetPath != "")
            {
                _moreArrowAnim.SetPosition(letterPos - LineOffset + _arrowPos + lastLinesWidth * Vector2.UnitX + Offset);
                _moreArrowAnim.Render(1.0f);
            }

            if (selected)
            {
                Rectangle textRect;
                textRect.X = (int)(this.Position.X + this.Offset.X + this.TextOffset.X);
                // The rectangle starts one measured line height above the text origin. Its height
                // is the text area height.
                textRect.Y = (int)(this.Position.Y + this.Offset.Y + this.TextOffset.Y - lineSize.Y);
                textRect.Width = (int)_textWidth;
                textRect.Height = (int)(BoxSize.Y - TextOffset.Y * 2);
                renderer.DrawRectangle(textRect, Color.Blue, 0.0f, false);
            }
        }
        
    }
}
