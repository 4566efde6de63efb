/*
 * Renders a menu row for one input action: its label, then either a countdown number or the
 * action's current button combo at the mapping offset, joined by a dotted leader. Setting ActionID
 * resolves the action and rebuilds the label. Render depends on a current controller from the
 * button renderer; without one, only the base text is drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paris.Game.Menu.Control
{
    public class InputActionSelectionItem : TextSelectionItem
    {
        private float _dotOffsetX;
        private float _mappingOffsetX;
        /// <summary>
        /// While this is above zero, the countdown replaces the button combo; callers decrease it
        /// from outside.
        /// </summary>
        public float CountdownTimer { get; set; } = 0f;
        private InputActionID _actionID;
        private InputAction _action;
        /// <summary>
        /// Reused across frames; GetDefaultButtonsForAction fills it with the buttons to draw.
        /// </summary>
        private List<int> _buttonList = new List<int>();
        public InputActionID ActionID
        {
            get => _actionID;
            set
            {
                _actionID = value;
                _action = _actionID.Action;
                RefreshName();
            }
        }
        public InputAction Action => _action;

        public InputActionSelectionItem(InputActionID actionID, FontID fontID, float dotOffsetX, float mappingOffsetX)
            : base("", fontID, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false)
        {
            this.ActionID = actionID;
            this._dotOffsetX = dotOffsetX;
            this._mappingOffsetX = mappingOffsetX;
            Case = TextCase.Uppercase;
            UnselectedFont = MainMenu.MENU_UNSELECTED_FONT;
            DisabledFont = MainMenu.MENU_DISABLED_FONT;
            OutlineSelectedColor = Color.Black;
            OutlineUnselectedColor = Color.Black;
            OutlineDisabledColor = Color.Black;
        }
        /// <summary>
        /// Prefers the localised name and clears the raw text. Without a localisation ID it shows
        /// the action's plain name. With no action the label is empty.
        /// </summary>
        private void RefreshName()
        {
            if (_action != null)
            {
                if (!_action.NameLocID.IsEmpty)
                {
                    TextLocId = _action.NameLocID;
                    Text = null;
                }
                else
                {
                    TextLocId = new LocID();
                    Text = _action.Name;
                }
            }
            else
            {
                TextLocId = new LocID();
                Text = "";
            }
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);
            Color colorText = this.GetCurrentColor(selected);
            if (_action != null)
            {
                MenuController customController = Renderer.Singleton.ButtonRender.CurrentController;
                if (customController != null)
                {
                    int fontId = GetCurrentFont(selected).GetFontIndex();
                    Vector2 buttonsDim = Vector2.Zero;
                    if (CountdownTimer > 0f)
                    {
                        Vector2 countPos = pos + Position2D + (_mappingOffsetX - 1f) * Vector2.UnitX;
                        // Rounded up, so 0.2 seconds left still shows "1" rather than "0".
                        string text = ((int)Math.Ceiling(CountdownTimer)).ToString();
                        Vector2 countDim = Renderer.Singleton.MeasureString(fontId, text);
                        // The countdown reserves one pixel of width, so the dot loop below starts
                        // at dot 0.
                        buttonsDim = Vector2.UnitX;
                        Renderer.Singleton.DrawTextAligned(fontId, countPos, text, Color.White, Color.Black, Renderer.Alignment.Centered);
                    }
                    else
                    {
                        MenuController controller = customController ?? MenuController.DefaultController;
                        // The combo is drawn only when the call reports buttons, centred on the
                        // mapping offset and lowered by a quarter of its height.
                        if (BaseController.GetDefaultButtonsForAction(controller, _actionID, out GamePadButtonType joyType, _buttonList))
                        {
                            buttonsDim = Renderer.Singleton.ButtonRender.MeasureButtonCombo(joyType, _buttonList, fontId);
                            Renderer.Singleton.ButtonRender.RenderButtonCombo(joyType, _buttonList, fontId, pos + Position2D + new Vector2(_mappingOffsetX, buttonsDim.Y / 4), Renderer.Alignment.Centered, Color.White, 0f);
                        }
                    }
                    Vector2 nameDim = Renderer.Singleton.MeasureString(fontId, this.ToString());
                    float padding = 7f;
                    Vector2 nameMax = new Vector2(_dotOffsetX, -2f);
                    // Counts 7 px dots that fit between the label's end (+2 px) and the dot
                    // offset, rounding up, never below zero. Example: dot offset 200, text offset
                    // 0, label width 80 gives (200 - 82 + 6) / 7 = 17.
                    int maxDots = Math.Max((int)(nameMax.X - (TextOffset.X + nameDim.X + 2f) + padding - 1f) / (int)padding, 0);
                    // Dots are placed leftwards from the dot offset, so the first minDots are
                    // skipped to leave half the combo's width clear. Example: a 42 px combo skips
                    // 3.
                    int minDots = (int)(buttonsDim.X / 2f / padding);
                    for (int dotID = minDots; dotID < maxDots; dotID++)
                    {
                        Renderer.Singleton.DrawDot(pos + Position2D + (nameMax - padding * dotID * Vector2.UnitX), Color.Black);
                    }
                }

            }
        }
    }
}
