/*
 * Menu object that shows a Dialog text box, exposing its settings as editor properties that
 * forward to the wrapped Dialog. Setters that change layout or content, Reset, RegainFocus and
 * language changes all rerun ResetText. ResetText picks player one's controller when present,
 * records its input type, dual-stick mode and button type, and plays either OverrideString or the
 * localized Text. Tick reruns ResetText when the recorded input setup no longer matches, then
 * advances the dialog. Render copies the render priority into the dialog before drawing it.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.DialogSystem;
using CalteRia.Graphics;
using CalteRia.Audio;
using CalteRia.System;
using CalteRia.Graphics.Font;
using CalteRia.System.Localisation;
using Paris.System.Input;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.Controller;

namespace CalteRia.Menu.Control
{
    public class DialogControl : MenuObject
    {
        /// <summary>
        /// Owns all text layout and playback state; nearly every property here reads and writes it
        /// directly.
        /// </summary>
        Dialog _dialog = new Dialog();
        LocID _locID = new LocID();
        /// <summary>
        /// When non-empty, shown instead of the localized Text.
        /// </summary>
        string _overrideString = "";

        /// <summary>
        /// Snapshot of player one's input setup from the last ResetText that found a controller,
        /// compared in Tick. The initial values hold until such a controller is found.
        /// </summary>
        ParisInputType _playerInputType = ParisInputType.None;
        GamePadButtonType _playerButtonType = GamePadButtonType.XBOXONE;

        bool _playerDualStick = false;

        public DialogControl()
        {
            // Goes through the BoxSize setter, so construction already runs ResetText.
            BoxSize = new Vector2(208, 48);
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Size of the box to render dialog text.")]
        public Vector2 BoxSize
        {
            get { return _dialog.BoxSize; }
            // Setters that affect layout or content (box size, font, text, override string, text
            // and line offsets) replay the text afterwards. The others only forward the value.
            set { _dialog.BoxSize = value; ResetText(); }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Sound used when drawing a new character.")]
        public SoundID TextSound
        {
            get { return _dialog.TextSound; }
            set { _dialog.TextSound = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Is TextSound used?")]
        public bool TextSoundEnabled
        {
            get { return _dialog.TextSoundEnabled; }
            set { _dialog.TextSoundEnabled = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Color of text.")]
        public Color TextColor
        {
            get { return _dialog.TextColor; }
            set { _dialog.TextColor = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Color of text outline.")]
        public Color OutlineColor
        {
            get { return _dialog.OutlineColor; }
            set { _dialog.OutlineColor = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Draw text with this font.")]
        public FontID TextFont
        {
            get { return _dialog.TextFont; }
            set { _dialog.TextFont = value; ResetText(); }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Text to draw.")]
        public LocID Text
        {
            get { return _locID; }
            // Changing the text replays it, but a non-empty OverrideString still takes precedence.
            set { _locID = value; ResetText(); }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Text to draw.")]
        public string OverrideString
        {
            get { return _overrideString; }
            set { _overrideString = value; ResetText(); }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Speed to write letters.")]
        public float TextSpeed
        {
            get { return _dialog.TextSpeed; }
            set { _dialog.TextSpeed = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Text offset inside the box. Reduces the scale of the box.")]
        public Vector2 TextOffset
        {
            get { return _dialog.TextOffset; }
            set { _dialog.TextOffset = value; ResetText(); }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Offset applied for each line.")]
        public Vector2 LineOffset
        {
            get { return _dialog.LineOffset; }
            set { _dialog.LineOffset = value; ResetText(); }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Offset of text and arrow.")]
        public Vector2 Offset
        {
            get { return _dialog.Offset; }
            set { _dialog.Offset = value; }
        }

        [DisplayName("CenterTextHorizontal")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Sets the text alignement to centered horizontally.")]
        public bool CenterText
        {
            get { return _dialog.CenterTextHorizontal; }
            set { _dialog.CenterTextHorizontal = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Sets the text alignement to centered vertically.")]
        public bool CenterTextVertical
        {
            get { return _dialog.CenterTextVertical; }
            set { _dialog.CenterTextVertical = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("If the dialog will accept any input to Advance.")]
        public bool IsInteractive
        {
            get { return _dialog.IsInteractive; }
            set { _dialog.IsInteractive = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Offset of drop shadow. (0,0 to have none")]
        public Vector2 DropShadowOffset
        {
            get { return _dialog.DropShadowOffset; }
            set { _dialog.DropShadowOffset = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Offset of drop shadow. (0,0 to have none")]
        public Color DropShadowColor
        {
            get { return _dialog.DropShadowColor; }
            set { _dialog.DropShadowColor = value; }
        }

        [TexturePath]        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Box texture file path")]
        public string BoxTexturePath
        {
            get { return _dialog.BoxTexture; }
            set { _dialog.BoxTexture = value; }
        }

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Animation set for the more text arrow")]
        public String MoreArrowPath
        {
            get { return _dialog.MoreArrowPath; }
            set { _dialog.MoreArrowPath = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Offset of the more text arrow")]
        public Vector2 MoreArrowPos
        {
            get { return _dialog.MoreArrowPos; }
            set { _dialog.MoreArrowPos = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Affects rendering of text")]
        public TextCase Case
        {
            get { return _dialog.Case; }
            set { _dialog.Case = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Affects the pace at which the text advances on its own")]
        public float AutoAdvanceTimer
        {
            get { return _dialog.AutoAdvanceTimer; }
            set { _dialog.AutoAdvanceTimer = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Affects if Dialog loops when it ends")]
        public bool LoopOnLastLine
        {
            get { return _dialog.LoopOnLastLine; }
            set { _dialog.LoopOnLastLine = value; }
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Mirrors the X and Y of the new position into the dialog; Z is dropped.
                base.Position = value;
                _dialog.Position = new Vector2(Position.X, Position.Y);
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Enable auto-padded button lines?")]
        public bool AutoPadButtonLinesEnable
        {
            get => _dialog.AutoPadButtonLinesEnable;
            set => _dialog.AutoPadButtonLinesEnable = value;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Extra drawing offset to use when positioning auto-padded button lines")]
        public float AutoPadButtonLinesExtraOffsetY
        {
            get => _dialog.AutoPadButtonLinesExtraOffsetY;
            set => _dialog.AutoPadButtonLinesExtraOffsetY = value;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Extra size occupied for auto-padded button lines.")]
        public float AutoPadButtonLinesExtraSizeY
        {
            get => _dialog.AutoPadButtonLinesExtraSizeY;
            set => _dialog.AutoPadButtonLinesExtraSizeY = value;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Extra X offset for the first line X position.")]
        public float FirstLineOffsetX
        {
            get => _dialog.FirstLineOffsetX;
            set => _dialog.FirstLineOffsetX = value;
        }

        /// <summary>
        /// Exposes the wrapped Dialog, which CursorControl reads for IsPlaying and CursorPosition.
        /// </summary>
        public Dialog Dlg { get => _dialog; }

        public override void Init()
        {
            base.Init();

            _dialog.Init();
        }

        public override void Reset()
        {
            base.Reset();

            ResetText();
        }

        public override void RegainFocus()
        {
            // Replays the text when focus returns; the base method is not called.
            ResetText();
        }

        public override void OnLanguageChanged()
        {
            // Replaying calls Text's GetString again, so the string for the new language is shown.
            ResetText();
        }

        /// <summary>
        /// Rebuilds the dialog from the current text and controller. In editor mode it returns at
        /// once, leaving the dialog and the recorded input setup untouched.
        /// </summary>
        void ResetText()
        {
            if (ContextManager.Singleton.EditorMode)
                return;


            // Used when there are no players or player one has no controller; the snapshot fields
            // are then not updated.
            MenuController controller = MenuController.DefaultController;

            if (PlayerManager.Singleton.Players.Count > 0)
            {
                MainController playerOneController = PlayerManager.Singleton.Players[0].Controller;
                if (playerOneController != null)
                {
                    controller = playerOneController;
                    _playerInputType = controller.GetControllerType();
                    _playerDualStick = InputManagerBase.DualStickMode;
                    _playerButtonType = controller.GetButtonType();
                }
            }

            // Precedence: a non-empty OverrideString, then a non-empty Text; otherwise the dialog
            // is stopped.
            if (!string.IsNullOrEmpty(_overrideString))
            {
                _dialog.Play(_overrideString, controller);
                // Play is followed at once by GoToEndOfBlock, the same call Accept uses to skip
                // ahead while the dialog plays.
                _dialog.GoToEndOfBlock();
            }
            else if (!_locID.IsEmpty)
            {
                _dialog.Play(_locID.GetString(), controller);
                _dialog.GoToEndOfBlock();
            }
            else _dialog.Stop();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // A replay follows any change in player one's controller type or button type, or in
            // the global dual-stick mode. Nothing is compared when there are no players or player
            // one has no controller.
            if(PlayerManager.Singleton.Players.Count > 0)
            {
                MainController controller = PlayerManager.Singleton.Players[0].Controller;

                if (controller != null &&
                    (_playerInputType != controller.GetControllerType() ||
                    _playerDualStick != InputManagerBase.DualStickMode ||
                    _playerButtonType != controller.GetButtonType()))
                {
                    ResetText();
                }                
            }

            // Runs after any replay, so a freshly restarted dialog still gets this frame's time.
            _dialog.Tick(deltaTime);
        }

        public override void Render()
        {
            // Priority is taken from the menu object on every frame instead of being stored, so
            // the dialog draws at the object's current priority before base.Render.
            _dialog.RenderPriority = GetRenderPriority();
            _dialog.Render();

            base.Render();
        }

        public override void RenderEditor()
        {
            // Editor drawing receives the selection state; the base editor drawing runs
            // afterwards.
            _dialog.RenderEditor(Selected);
            base.RenderEditor();
        }

        public override void Accept()
        {
            base.Accept();

            // Skips to the end of the current block only while the dialog is playing; otherwise
            // only the base behavior runs.
            if (Dlg.IsPlaying)
                Dlg.GoToEndOfBlock();
        }

        public override Rectangle GetSelectionZone()
        {
            // The zone starts at the truncated position and spans BoxSize. Offset, TextOffset and
            // the arrow position are not included.
            return new Rectangle((int)Position.X, (int)Position.Y, (int)BoxSize.X, (int)BoxSize.Y);
        }
    }
}
