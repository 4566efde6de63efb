/*
 * Draws button prompts for menus and the HUD: gamepad button icons, keyboard keys built from three
 * background pieces plus an icon or a text label, touch-screen buttons, and combos of several
 * buttons joined by a "+" separator. Init loads every texture named in the static path tables and
 * allocates per-player flash timers, so it must run before Tick, Render, MeasureButton or
 * LoadCustomButton. Each frame, Tick polls input for every player and restarts a short flash timer
 * for any button or key just pressed. Render then picks the flash texture while that timer is
 * positive. MeasureButton and MeasureButtonCombo report the same sizes that Render and
 * RenderButtonCombo lay out, so callers can align prompts with the text around them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics.Font;
using CalteRia.Scene;
using CalteRia.System;

using CalteRia.Controller;
using CalteRia.Menu;
using Paris.System.Input;
using Paris;



namespace CalteRia.Graphics
{
    /// <summary>
    /// Holds the loaded textures, the per-player flash timers and the render switches for one
    /// prompt renderer. The controller selection is the only state kept in a static field, so every
    /// instance shares it.
    /// </summary>
    public class ButtonRender
    {
        /// <summary>
        /// Wraps a texture loaded at run time for a button id at or above BUTTONS_COUNT. It stores
        /// a scale that shrinks the texture to no wider than the widest built-in button. Textures
        /// at or under the limit keep scale 1, so the scale only ever shrinks and never enlarges.
        /// </summary>
        private class CustomControllerButton
        {
            /// <summary>
            /// Assigned in the constructor. The constructor reads the texture's width, so the
            /// texture passed in must not be null.
            /// </summary>
            public Texture2D ButtonTexture { get; private set; } = null;
            public float Scale { get; private set; }

            public Vector2 Size { get; private set; }

            /// <summary>
            /// Example: a 64 by 40 texture with maxWidth 48 gets Scale 0.75 and Size 48 by 30
            /// before ParisMath.GetFloor is applied, while a 32 wide texture keeps Scale 1. When
            /// maxWidth is 0, as it is if Init has not run, Scale becomes 0 and Size is zero.
            /// </summary>
            public CustomControllerButton(Texture2D texture, int maxWidth)
            {
                ButtonTexture = texture;
                Scale = 1;

                if(ButtonTexture.Width > maxWidth)
                {
                    Scale = maxWidth / (float)ButtonTexture.Width;
                }

                // Size is what MeasureButton returns for this id and what Render passes as the
                // destination size. The texture is therefore drawn at this scaled size, not at its
                // own pixel size.
                Size = new Vector2(ButtonTexture.Width, ButtonTexture.Height) * Scale;
                Size = ParisMath.GetFloor(Size);
            }
        }

        /// <summary>
        /// Indexes KEYBOARD_BACKGROUND_TEXTURES and its flash list. A key cap is drawn as the left
        /// edge, then the middle stretched to the label width, then the right edge. Count equals
        /// the number of pieces.
        /// </summary>
        public enum KeyboardBackgroundPieces
        {
            LeftEdge,
            Middle,
            RightEdge,

            Count
        };

        /// <summary>
        /// Order matches KEYBOARD_ICON_TEXTURES, which the enum value indexes directly.
        /// GetKeyboardIcon returns Count for a key with no icon, and the key is then drawn with a
        /// text label instead.
        /// </summary>
        public enum KeyboardIcons
        {
            LeftArrow,
            RightArrow,
            UpArrow,
            DownArrow,
            Backspace,
            LeftShift,
            RightShift,
            Space,

            Count
        };

        /// <summary>
        /// Mouse prompt kinds. GetMouseAction returns Count when a button has no mouse equivalent.
        /// </summary>
        public enum MouseActions
        {
            Move,
            LeftClick,
            MiddleClick,
            RightClick,

            Count
        };

        /// <summary>
        /// Path table for gamepad prompt textures. Each row is a button, indexed by the integer
        /// value of the button id passed to Render and MeasureButton. Each row's nine columns are
        /// indexed by (int)GamePadButtonType, so one button can show a different picture for each
        /// controller layout. The 28 rows match BUTTONS_COUNT. An empty string leaves that slot
        /// unloaded and null, and a null slot measures as zero and draws nothing.
        /// </summary>
        public static readonly string[][] MENU_BUTTON_TEXTURES =
        {
            //Button A = Select / Accept
            new[] { "Global\\Controller\\Windows\\ButtonA", "Global\\Controller\\PS4\\ButtonA", "Global\\Controller\\PS4\\ButtonA", "Global\\Controller\\PS4\\ButtonA",
                "Global\\Controller\\XboxOne\\ButtonA", "Global\\Controller\\Switch\\ButtonB", "Global\\Controller\\Switch\\DirButtonsDown", "Global\\Controller\\Switch\\DirButtonsDown", "Global\\Controller\\Switch\\ButtonA"},
                //Button B = Back / Cancel
            new[] { "Global\\Controller\\Windows\\ButtonB", "Global\\Controller\\PS4\\ButtonB", "Global\\Controller\\PS4\\ButtonB", "Global\\Controller\\PS4\\ButtonB",
                "Global\\Controller\\XboxOne\\ButtonB", "Global\\Controller\\Switch\\ButtonA", "Global\\Controller\\Switch\\DirButtonsRight", "Global\\Controller\\Switch\\DirButtonsRight", "Global\\Controller\\Switch\\ButtonB"},
                //Button X
                        new[] { "Global\\Controller\\Windows\\ButtonX", "Global\\Controller\\PS4\\ButtonX", "Global\\Controller\\PS4\\ButtonX", "Global\\Controller\\PS4\\ButtonX",
                "Global\\Controller\\XboxOne\\ButtonX", "Global\\Controller\\Switch\\ButtonY", "Global\\Controller\\Switch\\DirButtonsLeft", "Global\\Controller\\Switch\\DirButtonsLeft", "Global\\Controller\\Switch\\ButtonX"},
                //Button Y
                        new[] { "Global\\Controller\\Windows\\ButtonY", "Global\\Controller\\PS4\\ButtonY", "Global\\Controller\\PS4\\ButtonY", "Global\\Controller\\PS4\\ButtonY",
                "Global\\Controller\\XboxOne\\ButtonY", "Global\\Controller\\Switch\\ButtonX", "Global\\Controller\\Switch\\DirButtonsUp", "Global\\Controller\\Switch\\DirButtonsUp", "Global\\Controller\\Switch\\ButtonY"},
                //Start
                        new[] { "Global\\Controller\\Windows\\ButtonStart", "Global\\Controller\\PS4\\ButtonStart", "Global\\Controller\\PS4\\ButtonStart", "Global\\Controller\\PS5\\ButtonStart",
                "Global\\Controller\\XboxOne\\ButtonStart", "Global\\Controller\\Switch\\ButtonStart", "Global\\Controller\\Switch\\ButtonBack", "Global\\Controller\\Switch\\ButtonStart", "Global\\Controller\\Switch\\ButtonPlus"},
                //Back
                        new[] { "Global\\Controller\\Windows\\ButtonBack", "Global\\Controller\\PS4\\ButtonBack", "Global\\Controller\\PS4\\ButtonShare", "Global\\Controller\\PS5\\ButtonShare",
                "Global\\Controller\\XboxOne\\ButtonBack", "Global\\Controller\\Switch\\ButtonBack", "", "", "Global\\Controller\\Switch\\ButtonMinus"},
                //LB - Left Shoulder
                        new[] { "Global\\Controller\\Windows\\ButtonLB", "Global\\Controller\\PS4\\ButtonLB", "Global\\Controller\\PS4\\ButtonLB", "Global\\Controller\\PS4\\ButtonLB",
                "Global\\Controller\\XboxOne\\ButtonLB", "Global\\Controller\\Switch\\ButtonLB", "Global\\Controller\\Switch\\ButtonSL", "Global\\Controller\\Switch\\ButtonSL", "Global\\Controller\\Switch\\ButtonLB"},
                //RB - Right Shoulder
                        new[] { "Global\\Controller\\Windows\\ButtonRB", "Global\\Controller\\PS4\\ButtonRB", "Global\\Controller\\PS4\\ButtonRB", "Global\\Controller\\PS4\\ButtonRB",
                "Global\\Controller\\XboxOne\\ButtonRB", "Global\\Controller\\Switch\\ButtonRB", "Global\\Controller\\Switch\\ButtonSR", "Global\\Controller\\Switch\\ButtonSR", "Global\\Controller\\Switch\\ButtonRB"},
                //LT - Left Trigger
                        new[] { "Global\\Controller\\Windows\\ButtonLT", "Global\\Controller\\PS4\\ButtonLT", "Global\\Controller\\PS4\\ButtonLT", "Global\\Controller\\PS4\\ButtonLT",
                "Global\\Controller\\XboxOne\\ButtonLT", "Global\\Controller\\Switch\\ButtonLT", "Global\\Controller\\Switch\\ButtonLT", "Global\\Controller\\Switch\\ButtonRB", "Global\\Controller\\Switch\\ButtonLT"},
                //RT - Right Trigger
                        new[] { "Global\\Controller\\Windows\\ButtonRT", "Global\\Controller\\PS4\\ButtonRT", "Global\\Controller\\PS4\\ButtonRT", "Global\\Controller\\PS4\\ButtonRT", 
                "Global\\Controller\\XboxOne\\ButtonRT", "Global\\Controller\\Switch\\ButtonRT", "Global\\Controller\\Switch\\ButtonLB", "Global\\Controller\\Switch\\ButtonRT", "Global\\Controller\\Switch\\ButtonRT"},
                //LS Clicked - Left Stick Pressed
                        new[] { "Global\\Controller\\Windows\\ButtonLSPressed", "Global\\Controller\\PS4\\ButtonL3", "Global\\Controller\\PS4\\ButtonL3", "Global\\Controller\\PS4\\ButtonL3",
                "Global\\Controller\\XboxOne\\ButtonLSPressed", "Global\\Controller\\Switch\\ButtonLSPressed", "Global\\Controller\\Switch\\ButtonLSPressed", "Global\\Controller\\Switch\\ButtonLSPressed", "Global\\Controller\\Switch\\ButtonLSPressed"},
                //RS Clicked - Right Stick Pressed
                        new[] { "Global\\Controller\\Windows\\ButtonRSPressed", "Global\\Controller\\PS4\\ButtonR3", "Global\\Controller\\PS4\\ButtonR3", "Global\\Controller\\PS4\\ButtonR3",
                "Global\\Controller\\XboxOne\\ButtonRSPressed", "Global\\Controller\\Switch\\ButtonRSPressed", "", "", "Global\\Controller\\Switch\\ButtonRSPressed"},
                //Empty
                        new[] { "", "", "", "", "", "", "", "", "" },
                //LS Up - Left Stick Up
                        new[] { "Global\\Controller\\Windows\\ButtonLSUp", "Global\\Controller\\PS4\\ButtonLSUp", "Global\\Controller\\PS4\\ButtonLSUp", "Global\\Controller\\PS4\\ButtonLSUp",
                "Global\\Controller\\XboxOne\\ButtonLSUp", "Global\\Controller\\Switch\\ButtonLSUp", "Global\\Controller\\Switch\\ButtonLSUp", "Global\\Controller\\Switch\\ButtonLSUp", "Global\\Controller\\Switch\\ButtonLSUp"},
                //LS Down - Left Stick Down
                        new[] { "Global\\Controller\\Windows\\ButtonLSDown", "Global\\Controller\\PS4\\ButtonLSDown", "Global\\Controller\\PS4\\ButtonLSDown", "Global\\Controller\\PS4\\ButtonLSDown",
                "Global\\Controller\\XboxOne\\ButtonLSDown", "Global\\Controller\\Switch\\ButtonLSDown", "Global\\Controller\\Switch\\ButtonLSDown", "Global\\Controller\\Switch\\ButtonLSDown", "Global\\Controller\\Switch\\ButtonLSDown"},
                //LS Left - Left Stick Lefty
                        new[] { "Global\\Controller\\Windows\\ButtonLSLeft", "Global\\Controller\\PS4\\ButtonLSLeft", "Global\\Controller\\PS4\\ButtonLSLeft", "Global\\Controller\\PS4\\ButtonLSLeft",
                "Global\\Controller\\XboxOne\\ButtonLSLeft", "Global\\Controller\\Switch\\ButtonLSLeft", "Global\\Controller\\Switch\\ButtonLSLeft", "Global\\Controller\\Switch\\ButtonLSLeft", "Global\\Controller\\Switch\\ButtonLSLeft"},
                //LS Right - Left Stick Righty
                        new[] { "Global\\Controller\\Windows\\ButtonLSRight", "Global\\Controller\\PS4\\ButtonLSRight", "Global\\Controller\\PS4\\ButtonLSRight", "Global\\Controller\\PS4\\ButtonLSRight", 
                "Global\\Controller\\XboxOne\\ButtonLSRight", "Global\\Controller\\Switch\\ButtonLSRight", "Global\\Controller\\Switch\\ButtonLSRight", "Global\\Controller\\Switch\\ButtonLSRight", "Global\\Controller\\Switch\\ButtonLSRight"},
                //RS Up - Right Stick Up
                        new[] { "Global\\Controller\\Windows\\ButtonRSUp", "Global\\Controller\\PS4\\ButtonRSUp", "Global\\Controller\\PS4\\ButtonRSUp", "Global\\Controller\\PS4\\ButtonRSUp",
                "Global\\Controller\\XboxOne\\ButtonRSUp", "Global\\Controller\\Switch\\ButtonRSUp", "", "", "Global\\Controller\\Switch\\ButtonRSUp"},
                //RS Down - Right Stick Down
                        new[] { "Global\\Controller\\Windows\\ButtonRSDown", "Global\\Controller\\PS4\\ButtonRSDown", "Global\\Controller\\PS4\\ButtonRSDown", "Global\\Controller\\PS4\\ButtonRSDown", 
                "Global\\Controller\\XboxOne\\ButtonRSDown", "Global\\Controller\\Switch\\ButtonRSDown", "", "", "Global\\Controller\\Switch\\ButtonRSDown"},
                //RS Left - Right Stick Left
                        new[] { "Global\\Controller\\Windows\\ButtonRSLeft", "Global\\Controller\\PS4\\ButtonRSLeft", "Global\\Controller\\PS4\\ButtonRSLeft", "Global\\Controller\\PS4\\ButtonRSLeft",
                "Global\\Controller\\XboxOne\\ButtonRSLeft", "Global\\Controller\\Switch\\ButtonRSLeft", "", "", "Global\\Controller\\Switch\\ButtonRSLeft"},
                //RS Right - Right Stick Right
                        new[] { "Global\\Controller\\Windows\\ButtonRSRight", "Global\\Controller\\PS4\\ButtonRSRight", "Global\\Controller\\PS4\\ButtonRSRight", "Global\\Controller\\PS4\\ButtonRSRight", 
                "Global\\Controller\\XboxOne\\ButtonRSRight", "Global\\Controller\\Switch\\ButtonRSRight", "", "", "Global\\Controller\\Switch\\ButtonRSRight"},
                //D-Pad Up
                        new[] { "Global\\Controller\\Windows\\DPadUp", "Global\\Controller\\PS4\\DPadUp", "Global\\Controller\\PS4\\DPadUp", "Global\\Controller\\PS4\\DPadUp", 
                "Global\\Controller\\XboxOne\\DPadUp", "Global\\Controller\\Switch\\DPadUp", "Global\\Controller\\Switch\\DPadUp", "Global\\Controller\\Switch\\DPadUp", "Global\\Controller\\Switch\\DPadUp"},
                //D-Pad Down
                        new[] { "Global\\Controller\\Windows\\DPadDown", "Global\\Controller\\PS4\\DPadDown", "Global\\Controller\\PS4\\DPadDown", "Global\\Controller\\PS4\\DPadDown", 
                "Global\\Controller\\XboxOne\\DPadDown", "Global\\Controller\\Switch\\DPadDown", "Global\\Controller\\Switch\\DPadDown", "Global\\Controller\\Switch\\DPadDown", "Global\\Controller\\Switch\\DPadDown"},
                //D-Pad Left
                        new[] { "Global\\Controller\\Windows\\DPadLeft", "Global\\Controller\\PS4\\DPadLeft", "Global\\Controller\\PS4\\DPadLeft", "Global\\Controller\\PS4\\DPadLeft", 
                "Global\\Controller\\XboxOne\\DPadLeft", "Global\\Controller\\Switch\\DPadLeft", "Global\\Controller\\Switch\\DPadLeft", "Global\\Controller\\Switch\\DPadLeft", "Global\\Controller\\Switch\\DPadLeft"},
                //D-Pad Right
                        new[] { "Global\\Controller\\Windows\\DPadRight", "Global\\Controller\\PS4\\DPadRight", "Global\\Controller\\PS4\\DPadRight", "Global\\Controller\\PS4\\DPadRight", 
                "Global\\Controller\\XboxOne\\DPadRight", "Global\\Controller\\Switch\\DPadRight", "Global\\Controller\\Switch\\DPadRight", "Global\\Controller\\Switch\\DPadRight", "Global\\Controller\\Switch\\DPadRight"},
                //No D-Pad
                        new[] { "Global\\Controller\\Windows\\DPadIdle", "Global\\Controller\\PS4\\DPadIdle", "Global\\Controller\\PS4\\DPadIdle", "Global\\Controller\\PS4\\DPadIdle", 
                "Global\\Controller\\XboxOne\\DPadIdle", "Global\\Controller\\Switch\\DPadIdle", "Global\\Controller\\Switch\\DPadIdle", "Global\\Controller\\Switch\\DPadIdle", "Global\\Controller\\Switch\\DPadIdle"},

                new[] { "Global\\Controller\\Windows\\ButtonLS", "Global\\Controller\\PS4\\ButtonLS", "Global\\Controller\\PS4\\ButtonLS", "Global\\Controller\\PS4\\ButtonLS",
                "Global\\Controller\\XboxOne\\ButtonLS", "Global\\Controller\\Switch\\ButtonLS", "Global\\Controller\\Switch\\ButtonLS", "Global\\Controller\\Switch\\ButtonLS", "Global\\Controller\\Switch\\ButtonLS"},

                new[] { "Global\\Controller\\Windows\\ButtonRS", "Global\\Controller\\PS4\\ButtonRS", "Global\\Controller\\PS4\\ButtonRS", "Global\\Controller\\PS4\\ButtonRS",
                "Global\\Controller\\XboxOne\\ButtonRS", "Global\\Controller\\Switch\\ButtonRS", "", "", "Global\\Controller\\Switch\\ButtonRS"},

        };

        /// <summary>
        /// Flash variants of MENU_BUTTON_TEXTURES, matching it row for row and column for column.
        /// Init reads both tables with the same i and j, so their rows and columns must stay in
        /// step. Render picks from this table while the button's flash timer is positive.
        /// </summary>
        public static readonly string[][] MENU_BUTTON_FLASH_TEXTURES =
        {
            //Button A = Select / Accept
            new[] { "Global\\Controller\\Windows\\ButtonA_Selected", "Global\\Controller\\PS4\\ButtonA_Selected", "Global\\Controller\\PS4\\ButtonA_Selected", "Global\\Controller\\PS4\\ButtonA_Selected",
                "Global\\Controller\\XboxOne\\ButtonA_Selected", "Global\\Controller\\Switch\\ButtonB_Selected", "Global\\Controller\\Switch\\DirButtonsDown_Selected", "Global\\Controller\\Switch\\DirButtonsDown_Selected", "Global\\Controller\\Switch\\ButtonA_Selected"}, 
            //Button B = Back / Cancel
            new[] { "Global\\Controller\\Windows\\ButtonB_Selected", "Global\\Controller\\PS4\\ButtonB_Selected", "Global\\Controller\\PS4\\ButtonB_Selected", "Global\\Controller\\PS4\\ButtonB_Selected",
                "Global\\Controller\\XboxOne\\ButtonB_Selected", "Global\\Controller\\Switch\\ButtonA_Selected", "Global\\Controller\\Switch\\DirButtonsRight_Selected", "Global\\Controller\\Switch\\DirButtonsRight_Selected", "Global\\Controller\\Switch\\ButtonB_Selected"}, 
            //Button X
            new[] { "Global\\Controller\\Windows\\ButtonX_Selected", "Global\\Controller\\PS4\\ButtonX_Selected", "Global\\Controller\\PS4\\ButtonX_Selected", "Global\\Controller\\PS4\\ButtonX_Selected",
                "Global\\Controller\\XboxOne\\ButtonX_Selected", "Global\\Controller\\Switch\\ButtonY_Selected", "Global\\Controller\\Switch\\DirButtonsLeft_Selected", "Global\\Controller\\Switch\\DirButtonsLeft_Selected", "Global\\Controller\\Switch\\ButtonX_Selected"}, 
            //Button Y
            new[] { "Global\\Controller\\Windows\\ButtonY_Selected", "Global\\Controller\\PS4\\ButtonY_Selected", "Global\\Controller\\PS4\\ButtonY_Selected", "Global\\Controller\\PS4\\ButtonY_Selected",
                "Global\\Controller\\XboxOne\\ButtonY_Selected", "Global\\Controller\\Switch\\ButtonX_Selected", "Global\\Controller\\Switch\\DirButtonsUp_Selected", "Global\\Controller\\Switch\\DirButtonsUp_Selected", "Global\\Controller\\Switch\\ButtonY_Selected"}, 
            //Start
            new[] { "Global\\Controller\\Windows\\ButtonStart_Selected", "Global\\Controller\\PS4\\ButtonStart_Selected", "Global\\Controller\\PS4\\ButtonStart_Selected", "Global\\Controller\\PS5\\ButtonStart_Selected",
                "Global\\Controller\\XboxOne\\ButtonStart_Selected", "Global\\Controller\\Switch\\ButtonStart_Selected", "Global\\Controller\\Switch\\ButtonBack_Selected", "Global\\Controller\\Switch\\ButtonStart_Selected", "Global\\Controller\\Switch\\ButtonPlus_Selected"}, 
            //Back
            new[] { "Global\\Controller\\Windows\\ButtonBack_Selected", "Global\\Controller\\PS4\\ButtonBack_Selected", "Global\\Controller\\PS4\\ButtonShare_Selected", "Global\\Controller\\PS5\\ButtonShare_Selected",
                "Global\\Controller\\XboxOne\\ButtonBack_Selected", "Global\\Controller\\Switch\\ButtonBack_Selected", "", "", "Global\\Controller\\Switch\\ButtonMinus_Selected"}, 
            //LB - Left Shoulder
            new[] { "Global\\Controller\\Windows\\ButtonLB_Selected", "Global\\Controller\\PS4\\ButtonLB_Selected", "Global\\Controller\\PS4\\ButtonLB_Selected", "Global\\Controller\\PS4\\ButtonLB_Selected",
                "Global\\Controller\\XboxOne\\ButtonLB_Selected", "Global\\Controller\\Switch\\ButtonLB_Selected", "Global\\Controller\\Switch\\ButtonSL_Selected", "Global\\Controller\\Switch\\ButtonSL_Selected", "Global\\Controller\\Switch\\ButtonLB_Selected"}, 
            //RB - Right Shoulder
            new[] { "Global\\Controller\\Windows\\ButtonRB_Selected", "Global\\Controller\\PS4\\ButtonRB_Selected", "Global\\Controller\\PS4\\ButtonRB_Selected", "Global\\Controller\\PS4\\ButtonRB_Selected",
                "Global\\Controller\\XboxOne\\ButtonRB_Selected", "Global\\Controller\\Switch\\ButtonRB_Selected", "Global\\Controller\\Switch\\ButtonSR_Selected", "Global\\Controller\\Switch\\ButtonSR_Selected", "Global\\Controller\\Switch\\ButtonRB_Selected"}, 
            //LT - Left Trigger
            new[] { "Global\\Controller\\Windows\\ButtonLT_Selected", "Global\\Controller\\PS4\\ButtonLT_Selected", "Global\\Controller\\PS4\\ButtonLT_Selected", "Global\\Controller\\PS4\\ButtonLT_Selected",
                "Global\\Controller\\XboxOne\\ButtonLT_Selected", "Global\\Controller\\Switch\\ButtonLT_Selected", "Global\\Controller\\Switch\\ButtonLT_Selected", "Global\\Controller\\Switch\\ButtonRB_Selected", "Global\\Controller\\Switch\\ButtonLT_Selected"}, 
            //RT - Right Trigger
            new[] { "Global\\Controller\\Windows\\ButtonRT_Selected", "Global\\Controller\\PS4\\ButtonRT_Selected", "Global\\Controller\\PS4\\ButtonRT_Selected", "Global\\Controller\\PS4\\ButtonRT_Selected",
                "Global\\Controller\\XboxOne\\ButtonRT_Selected", "Global\\Controller\\Switch\\ButtonRT_Selected", "Global\\Controller\\Switch\\ButtonLB_Selected", "Global\\Controller\\Switch\\ButtonRT_Selected", "Global\\Controller\\Switch\\ButtonRT_Selected"}, 
            //LS Clicked - Left Stick Pressed
            new[] { "Global\\Controller\\Windows\\ButtonLSPressed_Selected", "Global\\Controller\\PS4\\ButtonL3_Selected", "Global\\Controller\\PS4\\ButtonL3_Selected", "Global\\Controller\\PS4\\ButtonL3_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSPressed_Selected", "Global\\Controller\\Switch\\ButtonLSPressed_Selected", "Global\\Controller\\Switch\\ButtonLSPressed_Selected", "Global\\Controller\\Switch\\ButtonLSPressed_Selected", "Global\\Controller\\Switch\\ButtonLSPressed_Selected"}, 
            //RS Clicked - Right Stick Pressed
            new[] { "Global\\Controller\\Windows\\ButtonRSPressed_Selected", "Global\\Controller\\PS4\\ButtonR3_Selected", "Global\\Controller\\PS4\\ButtonR3_Selected", "Global\\Controller\\PS4\\ButtonR3_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSPressed_Selected", "Global\\Controller\\Switch\\ButtonRSPressed_Selected", "", "", "Global\\Controller\\Switch\\ButtonRSPressed_Selected"}, 
            //Empty
            new[] { "", "", "", "", "", "", "", "", "" }, 
            //LS Up - Left Stick Up
            new[] { "Global\\Controller\\Windows\\ButtonLSUp_Selected", "Global\\Controller\\PS4\\ButtonLSUp_Selected", "Global\\Controller\\PS4\\ButtonLSUp_Selected", "Global\\Controller\\PS4\\ButtonLSUp_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSUp_Selected", "Global\\Controller\\Switch\\ButtonLSUp_Selected", "Global\\Controller\\Switch\\ButtonLSUp_Selected", "Global\\Controller\\Switch\\ButtonLSUp_Selected", "Global\\Controller\\Switch\\ButtonLSUp_Selected"}, 
            //LS Down - Left Stick Down
            new[] { "Global\\Controller\\Windows\\ButtonLSDown_Selected", "Global\\Controller\\PS4\\ButtonLSDown_Selected", "Global\\Controller\\PS4\\ButtonLSDown_Selected", "Global\\Controller\\PS4\\ButtonLSDown_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSDown_Selected", "Global\\Controller\\Switch\\ButtonLSDown_Selected", "Global\\Controller\\Switch\\ButtonLSDown_Selected", "Global\\Controller\\Switch\\ButtonLSDown_Selected", "Global\\Controller\\Switch\\ButtonLSDown_Selected"}, 
            //LS Left - Left Stick Lefty
            new[] { "Global\\Controller\\Windows\\ButtonLSLeft_Selected", "Global\\Controller\\PS4\\ButtonLSLeft_Selected", "Global\\Controller\\PS4\\ButtonLSLeft_Selected", "Global\\Controller\\PS4\\ButtonLSLeft_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSLeft_Selected", "Global\\Controller\\Switch\\ButtonLSLeft_Selected", "Global\\Controller\\Switch\\ButtonLSLeft_Selected", "Global\\Controller\\Switch\\ButtonLSLeft_Selected", "Global\\Controller\\Switch\\ButtonLSLeft_Selected"}, 
            //LS Right - Left Stick Righty
            new[] { "Global\\Controller\\Windows\\ButtonLSRight_Selected", "Global\\Controller\\PS4\\ButtonLSRight_Selected", "Global\\Controller\\PS4\\ButtonLSRight_Selected", "Global\\Controller\\PS4\\ButtonLSRight_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSRight_Selected", "Global\\Controller\\Switch\\ButtonLSRight_Selected", "Global\\Controller\\Switch\\ButtonLSRight_Selected", "Global\\Controller\\Switch\\ButtonLSRight_Selected", "Global\\Controller\\Switch\\ButtonLSRight_Selected"}, 
            //RS Up - Right Stick Up
            new[] { "Global\\Controller\\Windows\\ButtonRSUp_Selected", "Global\\Controller\\PS4\\ButtonRSUp_Selected", "Global\\Controller\\PS4\\ButtonRSUp_Selected", "Global\\Controller\\PS4\\ButtonRSUp_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSUp_Selected", "Global\\Controller\\Switch\\ButtonRSUp_Selected", "", "", "Global\\Controller\\Switch\\ButtonRSUp_Selected"}, 
            //RS Down - Right Stick Down
            new[] { "Global\\Controller\\Windows\\ButtonRSDown_Selected", "Global\\Controller\\PS4\\ButtonRSDown_Selected", "Global\\Controller\\PS4\\ButtonRSDown_Selected", "Global\\Controller\\PS4\\ButtonRSDown_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSDown_Selected", "Global\\Controller\\Switch\\ButtonRSDown_Selected", "", "", "Global\\Controller\\Switch\\ButtonRSDown_Selected"}, 
            //RS Left - Right Stick Left
            new[] { "Global\\Controller\\Windows\\ButtonRSLeft_Selected", "Global\\Controller\\PS4\\ButtonRSLeft_Selected", "Global\\Controller\\PS4\\ButtonRSLeft_Selected", "Global\\Controller\\PS4\\ButtonRSLeft_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSLeft_Selected", "Global\\Controller\\Switch\\ButtonRSLeft_Selected", "", "", "Global\\Controller\\Switch\\ButtonRSLeft_Selected"}, 
            //RS Right - Right Stick Right
            new[] { "Global\\Controller\\Windows\\ButtonRSRight_Selected", "Global\\Controller\\PS4\\ButtonRSRight_Selected", "Global\\Controller\\PS4\\ButtonRSRight_Selected", "Global\\Controller\\PS4\\ButtonRSRight_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSRight_Selected", "Global\\Controller\\Switch\\ButtonRSRight_Selected", "", "", "Global\\Controller\\Switch\\ButtonRSRight_Selected"},
            //D-Pad Up
            new[] { "Global\\Controller\\Windows\\DPadUp_Selected", "Global\\Controller\\PS4\\DPadUp_Selected", "Global\\Controller\\PS4\\DPadUp_Selected", "Global\\Controller\\PS4\\DPadUp_Selected",
                "Global\\Controller\\XboxOne\\DPadUp_Selected", "Global\\Controller\\Switch\\DPadUp_Selected", "Global\\Controller\\Switch\\DPadUp_Selected", "Global\\Controller\\Switch\\DPadUp_Selected", "Global\\Controller\\Switch\\DPadUp_Selected"}, 
            //D-Pad Down
            new[] { "Global\\Controller\\Windows\\DPadDown_Selected", "Global\\Controller\\PS4\\DPadDown_Selected", "Global\\Controller\\PS4\\DPadDown_Selected", "Global\\Controller\\PS4\\DPadDown_Selected",
                "Global\\Controller\\XboxOne\\DPadDown_Selected", "Global\\Controller\\Switch\\DPadDown_Selected", "Global\\Controller\\Switch\\DPadDown_Selected", "Global\\Controller\\Switch\\DPadDown_Selected", "Global\\Controller\\Switch\\DPadDown_Selected"}, 
            //D-Pad Left
            new[] { "Global\\Controller\\Windows\\DPadLeft_Selected", "Global\\Controller\\PS4\\DPadLeft_Selected", "Global\\Controller\\PS4\\DPadLeft_Selected", "Global\\Controller\\PS4\\DPadLeft_Selected",
                "Global\\Controller\\XboxOne\\DPadLeft_Selected", "Global\\Controller\\Switch\\DPadLeft_Selected", "Global\\Controller\\Switch\\DPadLeft_Selected", "Global\\Controller\\Switch\\DPadLeft_Selected", "Global\\Controller\\Switch\\DPadLeft_Selected"}, 
            //D-Pad Right
            new[] { "Global\\Controller\\Windows\\DPadRight_Selected", "Global\\Controller\\PS4\\DPadRight_Selected", "Global\\Controller\\PS4\\DPadRight_Selected", "Global\\Controller\\PS4\\DPadRight_Selected",
                "Global\\Controller\\XboxOne\\DPadRight_Selected", "Global\\Controller\\Switch\\DPadRight_Selected", "Global\\Controller\\Switch\\DPadRight_Selected", "Global\\Controller\\Switch\\DPadRight_Selected", "Global\\Controller\\Switch\\DPadRight_Selected"},
            //No D-Pad
            new[] { "Global\\Controller\\Windows\\DPadIdle_Selected", "Global\\Controller\\PS4\\DPadIdle_Selected", "Global\\Controller\\PS4\\DPadIdle_Selected", "Global\\Controller\\PS4\\DPadIdle_Selected", 
                "Global\\Controller\\XboxOne\\DPadIdle_Selected", "Global\\Controller\\Switch\\DPadIdle_Selected", "Global\\Controller\\Switch\\DPadIdle_Selected", "Global\\Controller\\Switch\\DPadIdle_Selected", "Global\\Controller\\Switch\\DPadIdle_Selected"},

            new[] { "Global\\Controller\\Windows\\ButtonLS_Selected", "Global\\Controller\\PS4\\ButtonLS_Selected", "Global\\Controller\\PS4\\ButtonLS_Selected", "Global\\Controller\\PS4\\ButtonLS_Selected",
                "Global\\Controller\\XboxOne\\ButtonLS_Selected", "Global\\Controller\\Switch\\ButtonLS_Selected", "Global\\Controller\\Switch\\ButtonLS_Selected", "Global\\Controller\\Switch\\ButtonLS_Selected", "Global\\Controller\\Switch\\ButtonLS_Selected"},

            new[] { "Global\\Controller\\Windows\\ButtonRS_Selected", "Global\\Controller\\PS4\\ButtonRS_Selected", "Global\\Controller\\PS4\\ButtonRS_Selected", "Global\\Controller\\PS4\\ButtonRS_Selected",
                "Global\\Controller\\XboxOne\\ButtonRS_Selected", "Global\\Controller\\Switch\\ButtonRS_Selected", "", "", "Global\\Controller\\Switch\\ButtonRS_Selected"}
        };

        /// <summary>
        /// Icon paths in KeyboardIcons order. These icons replace the text label on the arrow keys,
        /// Backspace, both Shift keys and Space.
        /// </summary>
        public static readonly string[] KEYBOARD_ICON_TEXTURES =
        {
            "Global\\Controller\\Windows\\KeyLeftArrowIcon",
            "Global\\Controller\\Windows\\KeyRightArrowIcon",
            "Global\\Controller\\Windows\\KeyUpArrowIcon",
            "Global\\Controller\\Windows\\KeyDownArrowIcon",
            "Global\\Controller\\Windows\\KeyBackSpaceIcon",
            "Global\\Controller\\Windows\\KeyLeftShiftIcon",
            "Global\\Controller\\Windows\\KeyRightShiftIcon",
            "Global\\Controller\\Windows\\KeySpaceIcon"
        };

        /// <summary>
        /// The three key-cap pieces in KeyboardBackgroundPieces order. The flash list below must
        /// keep the same order, because the same enum indexes both lists.
        /// </summary>
        public static readonly string[] KEYBOARD_BACKGROUND_TEXTURES =
        {
            "Global\\Controller\\Windows\\KeyBackgroundLeftEdge",
            "Global\\Controller\\Windows\\KeyBackgroundMiddle",
            "Global\\Controller\\Windows\\KeyBackgroundRightEdge"
        };

        public static readonly string[] KEYBOARD_BACKGROUND_FLASH_TEXTURES =
        {
            "Global\\Controller\\Windows\\KeyBackgroundLeftEdgeFlash",
            "Global\\Controller\\Windows\\KeyBackgroundMiddleFlash",
            "Global\\Controller\\Windows\\KeyBackgroundRightEdgeFlash"
        };

        public static readonly string[] MOUSE_ACTION_TEXTURES =
        {
            "Global\\Controller\\Windows\\MouseMove",
            "Global\\Controller\\Windows\\MouseLeftClick",
            "Global\\Controller\\Windows\\MouseRightClick"
        };

        public static readonly string[] MOUSE_ACTION_FLASH_TEXTURES =
        {
            "Global\\Controller\\Windows\\MouseMoveFlash",
            "Global\\Controller\\Windows\\MouseLeftClickFlash",
            "Global\\Controller\\Windows\\MouseRightClickFlash"
        };

        /// <summary>
        /// The Enter key has a single whole texture instead of the three-piece cap with a label.
        /// MeasureButton and Render therefore handle it on its own path.
        /// </summary>
        public const string KEYBOARD_ENTER_KEY_TEXTURE = "Global\\Controller\\Windows\\KeyEnter";
        public const string KEYBOARD_ENTER_KEY_FLASH_TEXTURE = "Global\\Controller\\Windows\\KeyEnterFlash";

        /// <summary>
        /// Touch-screen button textures, indexed directly by the touch button number. Indices 0 to
        /// 6 are action buttons and 7 to 16 are d-pad pieces; that is the range Render and
        /// MeasureButton draw at half size from MOBILE_DPAD_START. Some d-pad paths repeat, so
        /// different indices can show the same picture.
        /// </summary>
        public static readonly string[] MOBILE_BUTTON_TEXTURES =
        {
            "HUD\\Mobile\\Action36\\JumpAttack",
            "HUD\\Mobile\\Action36\\Jump",
            "HUD\\Mobile\\Action36\\Attack",
            "HUD\\Mobile\\Action36\\Special",
            "HUD\\Mobile\\Action36\\Backflip",
            "HUD\\Mobile\\Action36\\Cheer",
            "HUD\\Mobile\\Action36\\Taunt",

            "HUD\\Mobile\\Dpad\\DP6",
            "HUD\\Mobile\\Dpad\\DP2",
            "HUD\\Mobile\\Dpad\\DP4",
            "HUD\\Mobile\\Dpad\\DP8",
            "HUD\\Mobile\\Dpad\\DP6",
            "HUD\\Mobile\\Dpad\\DP2",
            "HUD\\Mobile\\Dpad\\DP4",
            "HUD\\Mobile\\Dpad\\DP8",
            "HUD\\Mobile\\Dpad\\DP1",
            "HUD\\Mobile\\Dpad\\DP1"

        };

        /// <summary>
        /// Flash textures for the seven action buttons only. The d-pad indices have no entry in
        /// this list.
        /// </summary>
        public static readonly string[] MOBILE_FLASH_BUTTON_TEXTURES =
        {
            "HUD\\Mobile\\Action36\\JumpAttack",
            "HUD\\Mobile\\Action36\\Jump",
            "HUD\\Mobile\\Action36\\Attack",
            "HUD\\Mobile\\Action36\\Special",
            "HUD\\Mobile\\Action36\\Backflip",
            "HUD\\Mobile\\Action36\\Cheer",
            "HUD\\Mobile\\Action36\\Taunt"
        };

        /// <summary>
        /// Static, so CurrentController is shared by every ButtonRender instance. Init sets it to
        /// the default controller, but only in editor mode.
        /// </summary>
        private static MenuController _currentController = null;

        /// <summary>
        /// Loaded textures, with one row per button and one column per GamePadButtonType. Init
        /// creates the inner arrays, so indexing into them before Init throws.
        /// </summary>
        private Texture2D[][] _buttonTextures = new Texture2D[MENU_BUTTON_TEXTURES.Length][];
        private Texture2D[][] _buttonFlashTextures = new Texture2D[MENU_BUTTON_TEXTURES.Length][];

        private Texture2D[] _buttonTexturesMobile = new Texture2D[MOBILE_BUTTON_TEXTURES.Length];
        private Texture2D[] _buttonFlashTexturesMobile = new Texture2D[MOBILE_FLASH_BUTTON_TEXTURES.Length];

        private Texture2D[] _keyboardIconTextures = new Texture2D[KEYBOARD_ICON_TEXTURES.Length];
        private Texture2D[] _keyboardBackgroundTextures = new Texture2D[KEYBOARD_BACKGROUND_TEXTURES.Length];
        /// <summary>
        /// Sized from KEYBOARD_BACKGROUND_TEXTURES, so the flash list must have at least as many
        /// entries as the normal list.
        /// </summary>
        private Texture2D[] _keyboardBackgroundFlashTextures = new Texture2D[KEYBOARD_BACKGROUND_TEXTURES.Length];
        private Texture2D _keyboardEnterTexture = null;
        private Texture2D _keyboardEnterFlashTexture = null;

        private Texture2D[] _mouseActionTextures = new Texture2D[MOUSE_ACTION_TEXTURES.Length];
        private Texture2D[] _mouseActionFlashTextures = new Texture2D[MOUSE_ACTION_FLASH_TEXTURES.Length];

        /// <summary>
        /// Short labels drawn on key caps. Keys missing here fall back to the Keys enum name in
        /// GetKeyNiceName. Both the top-row digits and the numpad digits show a bare digit, so the
        /// two look identical on a cap.
        /// </summary>
        public static readonly Dictionary<Keys, string> KEY_NICE_NAMES = new Dictionary<Keys, string>()
        {
            {Keys.Escape, "Esc"},
            {Keys.LeftShift, "L. Shift"},
            {Keys.RightShift, "R. Shift"},
            {Keys.LeftAlt, "L. Alt"},
            {Keys.RightAlt, "R. Alt"},
            {Keys.LeftControl, "L. Ctrl"},
            {Keys.RightControl, "R. Ctrl"},
            {Keys.Insert, "Ins"},
            {Keys.Delete, "Del"},
            {Keys.PageUp, "Page Up"},
            {Keys.PageDown, "Page Down"},
            {Keys.OemComma, ","},
            {Keys.OemPeriod, "."},
            {Keys.OemQuestion, "?"},
            {Keys.OemSemicolon, ";"},
            {Keys.OemOpenBrackets, "["},
            {Keys.OemCloseBrackets, "]"},
            {Keys.OemQuotes, "'"},
            {Keys.OemPipe, "|"},
            {Keys.OemBackslash, "\\"},
            {Keys.OemMinus, "-"},
            {Keys.OemPlus, "+"},
            {Keys.OemTilde, "~"},
            {Keys.NumPad0, "0"},
            {Keys.NumPad1, "1"},
            {Keys.NumPad2, "2"},
            {Keys.NumPad3, "3"},
            {Keys.NumPad4, "4"},
            {Keys.NumPad5, "5"},
            {Keys.NumPad6, "6"},
            {Keys.NumPad7, "7"},
            {Keys.NumPad8, "8"},
            {Keys.NumPad9, "9"},
            {Keys.D0, "0"},
            {Keys.D1, "1"},
            {Keys.D2, "2"},
            {Keys.D3, "3"},
            {Keys.D4, "4"},
            {Keys.D5, "5"},
            {Keys.D6, "6"},
            {Keys.D7, "7"},
            {Keys.D8, "8"},
            {Keys.D9, "9"}
        };

        /// <summary>
        /// Pairs a key with other keys listed as its equivalents: each top-row digit with the
        /// matching numpad digit, Delete with Back, and LeftShift with RightShift. Entries run one
        /// way only, so Back, RightShift and the numpad digits have no entry of their own.
        /// </summary>
        public static readonly Dictionary<Keys, Keys[]> KEY_ALTERNATIVES = new Dictionary<Keys, Keys[]>()
        {
            {Keys.Delete, new Keys[] {Keys.Back} },
            {Keys.LeftShift, new Keys[] {Keys.RightShift} },
            {Keys.D0, new Keys[] {Keys.NumPad0} },
            {Keys.D1, new Keys[] {Keys.NumPad1} },
            {Keys.D2, new Keys[] {Keys.NumPad2} },
            {Keys.D3, new Keys[] {Keys.NumPad3} },
            {Keys.D4, new Keys[] {Keys.NumPad4} },
            {Keys.D5, new Keys[] {Keys.NumPad5} },
            {Keys.D6, new Keys[] {Keys.NumPad6} },
            {Keys.D7, new Keys[] {Keys.NumPad7} },
            {Keys.D8, new Keys[] {Keys.NumPad8} },
            {Keys.D9, new Keys[] {Keys.NumPad9} }
        };

        /// <summary>
        /// Seconds a prompt stays on its flash texture after a press. At 60 frames per second, Tick
        /// leaves the flash visible for four rendered frames; the countdown is traced at Tick.
        /// </summary>
        public const float BUTTON_FLASH_DURATION = 0.08f;
        private const string COMBO_SEPARATOR = "+";
        /// <summary>
        /// Size of the per-key timer table, which is indexed by a key's integer value. Any Keys
        /// value passed to FlashKey or to the keyboard branch of Render must be below 256.
        /// </summary>
        private const int KEYS_COUNT = 256;
        /// <summary>
        /// Number of built-in gamepad buttons, equal to the number of rows in MENU_BUTTON_TEXTURES.
        /// Ids at or above this value are looked up in _customButtons instead.
        /// </summary>
        private const int BUTTONS_COUNT = 28;
        /// <summary>
        /// First touch index drawn at half scale, which is where the d-pad part of
        /// MOBILE_BUTTON_TEXTURES begins.
        /// </summary>
        private const int MOBILE_DPAD_START = 7;

        /// <summary>
        /// Remaining flash seconds, indexed [button][player] and [key][player]. A value above zero
        /// means the flash texture is shown. Init builds the inner arrays, each sized MaxPlayers.
        /// </summary>
        private float[][] _buttonFlashTimers = new float[BUTTONS_COUNT][];
        private float[][] _keyFlashTimers = new float[KEYS_COUNT][];

        /// <summary>
        /// Width of the widest built-in menu button texture, found by Init. LoadCustomButton
        /// shrinks custom textures to this width, so a custom button loaded before Init gets a
        /// scale of zero.
        /// </summary>
        private int _widestButton = 0;

        /// <summary>
        /// Custom button textures by id, filled by LoadCustomButton. Only ids at or above
        /// BUTTONS_COUNT are ever stored, and each id at most once.
        /// </summary>
        private Dictionary<ParisButton, CustomControllerButton> _customButtons = new Dictionary<ParisButton, CustomControllerButton>();

        /// <summary>
        /// Scale applied to touch textures: 6.0 × 0.55 = 3.3 in the tutorial and 6.0 × 0.328 =
        /// 1.968 elsewhere. D-pad indices then halve it again, to 1.65 or 0.984. The value is
        /// recomputed on every read, so entering or leaving the tutorial changes touch sizes at
        /// once.
        /// </summary>
        private float mobileButtonScale
        {
            get
            {
                float result = 6.0f; // additional scale factor

                if (ContextManager.Singleton.IsInTutorial)
                    result *= 0.55f;
                else
                    result *= 0.328f;

                return result;
            }
        }

        /// <summary>
        /// Player whose flash timers Render reads. It indexes the timer arrays directly, so it must
        /// be below MaxPlayers.
        /// </summary>
        public int CurrentPlayerID { get; set; }

        /// <summary>
        /// COUNT means no override. Any other value replaces the buttonType passed to MeasureButton
        /// and Render, and through them the combo methods, but not the type passed to FlashButton.
        /// </summary>
        public GamePadButtonType ForcedButtonType { get; set; } = GamePadButtonType.COUNT;

        /// <summary>
        /// Loads every texture in the path tables through ContextManager.LoadContent and allocates
        /// the flash timers. It must run before any other member that draws, measures or ticks.
        /// </summary>
        public void Init()
        {
            ContextManager cxt = ContextManager.Singleton;

            // Only editor mode selects a controller here. Otherwise CurrentController keeps
            // whatever value was set earlier, which starts as null.
            if (cxt.EditorMode) _currentController = MenuController.DefaultController;

            // Inner arrays are sized from the row length of MENU_BUTTON_TEXTURES, and both tables
            // are read with the same j. The flash table therefore needs at least as many columns
            // in each row.
            for (int i = 0; i < MENU_BUTTON_TEXTURES.Length; i++)
            {
                _buttonTextures[i] = new Texture2D[MENU_BUTTON_TEXTURES[i].Length];
                _buttonFlashTextures[i] = new Texture2D[MENU_BUTTON_TEXTURES[i].Length];

                for (int j = 0; j < MENU_BUTTON_TEXTURES[i].Length; j++)
                {
                    // Empty path strings are skipped, which leaves the slot null. The width check
                    // on the next line therefore also has to guard against those nulls.
                    if (MENU_BUTTON_TEXTURES[i][j].Length > 0) _buttonTextures[i][j] = cxt.LoadContent<Texture2D>(MENU_BUTTON_TEXTURES[i][j], true, false);
                    // Only normal textures count toward _widestButton; flash textures are never
                    // measured.
                    if (_buttonTextures[i][j] != null) _widestButton = Math.Max(_buttonTextures[i][j].Width, _widestButton);

                    if (MENU_BUTTON_FLASH_TEXTURES[i][j].Length > 0) _buttonFlashTextures[i][j] = cxt.LoadContent<Texture2D>(MENU_BUTTON_FLASH_TEXTURES[i][j], true, false);
                }
            }
            // The keyboard, mouse and touch tables contain no empty paths, so they are loaded
            // without the length check used above.
            for (int i = 0; i < KEYBOARD_ICON_TEXTURES.Length; i++)
            {
                _keyboardIconTextures[i] = cxt.LoadContent<Texture2D>(KEYBOARD_ICON_TEXTURES[i], true, false);
            }
            for (int i = 0; i < KEYBOARD_BACKGROUND_TEXTURES.Length; i++)
            {
                _keyboardBackgroundTextures[i] = cxt.LoadContent<Texture2D>(KEYBOARD_BACKGROUND_TEXTURES[i], true, false);
                _keyboardBackgroundFlashTextures[i] = cxt.LoadContent<Texture2D>(KEYBOARD_BACKGROUND_FLASH_TEXTURES[i], true, false);
            }

            _keyboardEnterTexture = cxt.LoadContent<Texture2D>(KEYBOARD_ENTER_KEY_TEXTURE, true, false);
            _keyboardEnterFlashTexture = cxt.LoadContent<Texture2D>(KEYBOARD_ENTER_KEY_FLASH_TEXTURE, true, false);

            for (int i = 0; i < MOUSE_ACTION_TEXTURES.Length; i++)
            {
                _mouseActionTextures[i] = cxt.LoadContent<Texture2D>(MOUSE_ACTION_TEXTURES[i], true, false);
                _mouseActionFlashTextures[i] = cxt.LoadContent<Texture2D>(MOUSE_ACTION_FLASH_TEXTURES[i], true, false);
            }

            for (int i = 0; i < MOBILE_BUTTON_TEXTURES.Length; i++)
            {
                _buttonTexturesMobile[i] = cxt.LoadContent<Texture2D>(MOBILE_BUTTON_TEXTURES[i], true, false);
            }
            for (int i = 0; i < MOBILE_FLASH_BUTTON_TEXTURES.Length; i++)
            {
                _buttonFlashTexturesMobile[i] = cxt.LoadContent<Texture2D>(MOBILE_FLASH_BUTTON_TEXTURES[i], true, false);
            }

            // Timers start at zero, so nothing flashes until Tick sees a press or FlashButton is
            // called. MaxPlayers is read at this point to size each inner array.
            for (int i = 0; i < BUTTONS_COUNT; i++)
            {
                _buttonFlashTimers[i] = new float[EngineSettings.Singleton.MaxPlayers];
                for (int j = 0; j < EngineSettings.Singleton.MaxPlayers; j++)
                {
                    _buttonFlashTimers[i][j] = 0;
                }
            }
            for (int i = 0; i < KEYS_COUNT; i++)
            {
                _keyFlashTimers[i] = new float[EngineSettings.Singleton.MaxPlayers];
                for (int j = 0; j < EngineSettings.Singleton.MaxPlayers; j++)
                {
                    _keyFlashTimers[i][j] = 0;
                }
            }
        }

        /// <summary>
        /// Returns the size Render will occupy for one prompt, so layout code can reserve space for
        /// it. A button of -1 means no prompt and measures as zero. Keyboard and gamepad sizes are
        /// in texture pixels, while touch sizes are divided by GameScale into game units.
        /// </summary>
        public Vector2 MeasureButton(GamePadButtonType buttonType, int button)
        {
            if (button == -1) return Vector2.Zero;

            Renderer r = Renderer.Singleton;

            if (ForcedButtonType != GamePadButtonType.COUNT) buttonType = ForcedButtonType;

            if (buttonType == GamePadButtonType.KEYBOARD)
            {
                MouseActions mouseAction = MouseActions.Count;
                if (mouseAction != MouseActions.Count)
                {
                    return new Vector2(_mouseActionTextures[(int)mouseAction].Width, _mouseActionTextures[(int)mouseAction].Height);
                }
                else
                {
                    // For keyboard prompts, the button number is a Keys value cast to int.
                    Keys key = (Keys)button;

                    if (key == Keys.Enter)
                    {
                        // Enter uses its own texture's width but the middle cap piece's height, so
                        // it lines up vertically with other keys in a row.
                        return new Vector2(_keyboardEnterTexture.Width, _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.Middle].Height);
                    }
                    else
                    {
                        Keys keyCode = key;
                        int innerWidth = 0;

                        // A key with an icon takes the icon's width as its inner width. Every
                        // other key takes the width of its label measured in KeyboardKeyFont.
                        KeyboardIcons keyboardIcon = GetKeyboardIcon(key);

                        if (keyboardIcon == KeyboardIcons.Count)
                        {
                            innerWidth = (int)r.MeasureString(KeyboardKeyFont.GetFontIndex(), GetKeyNiceName(keyCode)).X;
                        }
                        else
                        {
                            innerWidth = _keyboardIconTextures[(int)keyboardIcon].Width;
                        }

                        // Integer division brings the width down to an even number, with a minimum
                        // of 8. A 13 pixel label gives 13 + 4 = 17, then 17 / 2 × 2 = 16. A 2
                        // pixel label gives max(6, 8) = 8. Render repeats this exact formula, so
                        // the two must change together.
                        innerWidth = Math.Max(innerWidth + 4, 8) / 2 * 2; //Small padding around keyboard key text, rounded up if odd value.

                        // Full cap width is the inner width plus both edge widths. A 16 pixel
                        // inner width with 3 pixel edges measures 22.
                        return new Vector2(innerWidth + _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width + _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.RightEdge].Width, _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.Middle].Height);
                    }
                }
            }
            else
            if (buttonType == GamePadButtonType.TOUCH)
            {
                // Touch size is the texture size times mobileButtonScale, halved from
                // MOBILE_DPAD_START, then divided by GameScale. A 100 pixel action texture outside
                // the tutorial gives 196.8, and with GameScale 2 that becomes 98.4. A missing
                // texture measures zero. The button must be a valid index into
                // MOBILE_BUTTON_TEXTURES.
                Vector2 buttonSize = Vector2.Zero;

                if (_buttonTexturesMobile[button] != null)
                {
                    buttonSize = new Vector2(_buttonTexturesMobile[button].Width, _buttonTexturesMobile[button].Height) * mobileButtonScale;
                    if (button >= MOBILE_DPAD_START)
                    {
                        buttonSize *= 0.5f;
                    }
                }

                buttonSize /= r.GameScale;

                return buttonSize;
            }
            else
            {
                // Ids past the built-in rows are custom buttons, and an id that LoadCustomButton
                // never loaded measures as zero.
                if (button >= BUTTONS_COUNT)
                {
                    if (_customButtons.ContainsKey((ParisButton)button))
                    {
                        CustomControllerButton controlButton = _customButtons[(ParisButton)button];
                        return controlButton.Size;
                    }
                    else return Vector2.Zero;
                }
                else if (_buttonTextures[button][(int)buttonType] != null) return new Vector2(_buttonTextures[button][(int)buttonType].Width, _buttonTextures[button][(int)buttonType].Height);
                else return Vector2.Zero;
            }
        }

        /// <summary>
        /// Loads a texture file from disk for a custom button id. Nothing happens if the id is
        /// inside the built-in range, is already loaded, the file is absent, or no Renderer exists
        /// yet. So the first successful load for an id is kept and later calls for it are ignored.
        /// </summary>
        public void LoadCustomButton(ParisButton buttonID, string filename)
        {
            if ((int)buttonID >= BUTTONS_COUNT && !_customButtons.ContainsKey(buttonID))
            {
                if(File.Exists(filename) && Renderer.Singleton != null)
                {
                    Stream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);

                    // The texture is created on the renderer's GraphicsDevice directly from the
                    // file stream, and the stream is closed once the texture is built.
                    Texture2D texture = Texture2D.FromStream(Renderer.Singleton.GraphicsDevice, stream);

                    stream.Close();

                    if (texture != null)
                    {
                        // _widestButton is passed as the width cap, so Init should already have
                        // run when this is called.
                        _customButtons.Add(buttonID, new CustomControllerButton(texture, _widestButton));
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the static field, so setting it through one instance changes it for
        /// every instance.
        /// </summary>
        public MenuController CurrentController { get { return _currentController; } set { _currentController = value; } }

        /// <summary>
        /// Reports a just-pressed gamepad button for one player's controller. Keyboard controllers
        /// return false here, since DetectKeyFlash handles their presses. An out-of-range player id
        /// or a player without a controller also returns false. An ArgumentOutOfRangeException
        /// raised during the lookup is written to the console and treated as no press.
        /// </summary>
        private bool DetectButtonFlash(int playerID, ParisButton button)
        {
            try
            {
                List<PlayerInfo> playerInfos = PlayerManager.Singleton.Players;
                InputManager input = InputManagerBase.Singleton;
                ParisInputType controllerType;

                if (playerID < 0 || playerID >= playerInfos.Count)
                {
                    return false;
                }

                MainController controller = playerInfos[playerID].Controller;

                if (controller == null) return false;

                controllerType = controller.GetControllerType();

                if (controllerType != ParisInputType.Keyboard)
                {
                    return InputManagerBase.Singleton.IsButtonJustPressed(controllerType, button);
                }

                return false;
            }
            catch (ArgumentOutOfRangeException e)
            {
                Console.WriteLine("Caught exception to prevent crash: {0}", e.ToString());

                return false;
            }
        }

        /// <summary>
        /// Counterpart of DetectButtonFlash for keyboard controllers. Only a player whose
        /// controller reports the Keyboard type can flash a key, and the answer comes from
        /// IsKeyJustPressed. Unlike the gamepad version, it has no exception handler.
        /// </summary>
        private bool DetectKeyFlash(int playerID, Keys key)
        {
            List<PlayerInfo> playerInfos = PlayerManager.Singleton.Players;
            InputManager input = InputManagerBase.Singleton;
            ParisInputType controllerType;

            if (playerID < 0 || playerID >= playerInfos.Count)
            {
                return false;
            }

            MainController controller = playerInfos[playerID].Controller;

            if (controller == null) return false;

            controllerType = controller.GetControllerType();

            if (controllerType == ParisInputType.Keyboard)
            {
                return InputManagerBase.Singleton.IsKeyJustPressed(key, true);
            }

            return false;
        }

        /// <summary>
        /// Writes the timer without any bounds check. playerID must be below MaxPlayers and the
        /// button below BUTTONS_COUNT, or the array access throws. The new duration replaces any
        /// time still left rather than adding to it.
        /// </summary>
        private void FlashButton(int playerID, ParisButton button, float duration = 0.08f)
        {
            _buttonFlashTimers[(int)button][playerID] = duration;
        }

        /// <summary>
        /// Same as the button version, but for keys: the key's integer value must be below
        /// KEYS_COUNT and playerID below MaxPlayers.
        /// </summary>
        private void FlashKey(int playerID, Keys key, float duration = 0.08f)
        {
            _keyFlashTimers[(int)key][playerID] = duration;
        }

        /// <summary>
        /// Public entry for flashing a prompt from game code. Keyboard prompts go to the key
        /// timers. Every other type, touch included, goes to the button timers, which is also where
        /// the touch branch of Render reads its flash state.
        /// </summary>
        public void FlashButton(int playerID, GamePadButtonType buttonType, int button, float duration = 0.08f)
        {
            if (buttonType == GamePadButtonType.KEYBOARD)
            {
                FlashKey(playerID, (Keys)button, duration);
            }
            else
            {
                FlashButton(playerID, (ParisButton)button, duration);
            }
        }

        /// <summary>
        /// Starts the same flash on each entry of the list. Each id is passed unchanged to
        /// FlashButton, so each must fall within the ranges that FlashButton requires.
        /// </summary>
        public void FlashButtonCombo(int playerID, GamePadButtonType buttonType, List<int> buttons, float duration = 0.08f)
        {
            foreach (int button in buttons)
            {
                FlashButton(playerID, buttonType, button, duration);
            }
        }

        /// <summary>
        /// Runs once per frame, before Render. For every player slot, it visits every built-in
        /// button and then every key value from 0 to 255. On a fresh press it restarts the flash
        /// timer, unless detection is disabled, and then counts any positive timer down. A press
        /// resets the timer to 0.08 and is reduced in the same call. At deltaTime 1/60 the timer
        /// reads 0.063, 0.047, 0.030, 0.013 and then -0.003, so the flash shows for four rendered
        /// frames.
        /// </summary>
        public void Tick(float deltaTime)
        {
            for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; i++)
            {
                // The loop steps through ParisButton values starting at A while their integer
                // value is below BUTTONS_COUNT, and uses that value as the timer row.
                for (ParisButton button = ParisButton.A; (int)button < BUTTONS_COUNT; button++)
                {
                    if (!DisableButtonFlashDetection && DetectButtonFlash(i, button))
                    {
                        FlashButton(i, button, BUTTON_FLASH_DURATION);
                    }

                    // Only positive timers are decremented, so an idle timer stays at its last
                    // value: zero, or slightly below zero after a flash ends. Render only tests
                    // for values above zero.
                    if (_buttonFlashTimers[(int)button][i] > 0)
                    {
                        _buttonFlashTimers[(int)button][i] -= deltaTime;
                    }
                }

                // Polls all 256 key values for every player, so each tick makes MaxPlayers × 256
                // calls to DetectKeyFlash.
                for (int j = 0; j < KEYS_COUNT; j++)
                {
                    if (!DisableButtonFlashDetection && DetectKeyFlash(i, (Keys)j))
                    {
                        FlashKey(i, (Keys)j, BUTTON_FLASH_DURATION);
                    }

                    if (_keyFlashTimers[j][i] > 0)
                    {
                        _keyFlashTimers[j][i] -= deltaTime;
                    }
                }
            }
        }

        /// <summary>
        /// DisableButtonFlashRendering hides flash textures but lets the timers keep running.
        /// ForceButtonFlashRendering shows the gamepad and touch flash state regardless of the
        /// timers, while the keyboard branch of Render checks only the disable switch.
        /// DisableButtonFlashDetection stops Tick from starting flashes on input, but FlashButton
        /// calls still work.
        /// </summary>
        public bool DisableButtonFlashRendering { get; set; }
        public bool ForceButtonFlashRendering { get; set; }
        public bool DisableButtonFlashDetection { get; set; }

        /// <summary>
        /// When set, Render shifts keyboard, touch and gamepad prompts by the amount
        /// CorrectionToStayInFrame returns, so they fit inside the game resolution.
        /// </summary>
        public bool KeepInView { get; set; } = false;

        /// <summary>
        /// Font used for key-cap labels. It is separate from the fontIndex passed to Render, which
        /// only sets the vertical placement against the surrounding text.
        /// </summary>
        public FontID KeyboardKeyFont { get; set; } = new FontID();

        /// <summary>
        /// Label for a key. Keys.None shows three question marks, keys in KEY_NICE_NAMES use their
        /// short name, and all other keys use the enum name; for example, Keys.A gives "A" and
        /// Keys.Tab gives "Tab".
        /// </summary>
        private string GetKeyNiceName(Keys key)
        {
            string niceName = "";

            if (key == Keys.None) niceName = "???";
            else if (!KEY_NICE_NAMES.TryGetValue(key, out niceName)) niceName = key.ToString();

            return niceName;
        }

        /// <summary>
        /// Only LeftStick maps to a mouse action; every other button returns Count.
        /// </summary>
        public MouseActions GetMouseAction(ParisButton button)
        {
            switch (button)
            {
                case ParisButton.LeftStick: return MouseActions.Move;
            }

            return MouseActions.Count;
        }

        /// <summary>
        /// Lists the keys that have a dedicated icon. Count means no icon, and MeasureButton and
        /// Render then size and draw the key from its text label.
        /// </summary>
        public KeyboardIcons GetKeyboardIcon(Keys key)
        {
            switch (key)
            {
                case Keys.Left: return KeyboardIcons.LeftArrow;
                case Keys.Right: return KeyboardIcons.RightArrow;
                case Keys.Up: return KeyboardIcons.UpArrow;
                case Keys.Down: return KeyboardIcons.DownArrow;
                case Keys.Back: return KeyboardIcons.Backspace;
                case Keys.LeftShift: return KeyboardIcons.LeftShift;
                case Keys.RightShift: return KeyboardIcons.RightShift;
                case Keys.Space: return KeyboardIcons.Space;
            }

            return KeyboardIcons.Count;
        }

        /// <summary>
        /// Returns the shift that moves a rectangle back inside the game resolution, multiplied by
        /// GameScale when gameScaled is set. Left and top overflow are checked first, so a
        /// rectangle larger than the screen is pinned to the left or top edge. Example: X 630 and
        /// width 20 on a 640 wide resolution gives a correction of -10, and X -5 gives +5.
        /// </summary>
        private Vector2 CorrectionToStayInFrame(Vector2 pos, Vector2 size, bool gameScaled = false)
        {
            Vector2 correction = Vector2.Zero;

            Vector2 gameRes = EngineSettings.Singleton.GameResolution;

            if (gameScaled)
            {
                gameRes *= Renderer.Singleton.GameScale;
            }

            if (pos.X < 0) correction.X = -pos.X;
            else if (pos.X + size.X > gameRes.X) correction.X = gameRes.X - (pos.X + size.X);

            if (pos.Y < 0) correction.Y = -pos.Y;
            else if (pos.Y + size.Y > gameRes.Y) correction.Y = gameRes.Y - (pos.Y + size.Y);

            return correction;
        }

        /// <summary>
        /// Draws one prompt at pos and returns its bounds, which are filled only in editor mode and
        /// are Rectangle.Empty otherwise. The button number is a Keys value for keyboard prompts, a
        /// touch index for touch, and a ParisButton id for gamepads; -1 draws nothing. Alignment is
        /// applied horizontally around pos. The vertical offset places the prompt against the
        /// baseline of the font given by fontIndex.
        /// </summary>
        public Rectangle Render(GamePadButtonType buttonType, int button, int fontIndex, Vector2 pos, Renderer.Alignment alignment,
                                Color color, float priority, bool forceTint = false)
        {
            if (button == -1) return Rectangle.Empty;

            if (ForcedButtonType != GamePadButtonType.COUNT) buttonType = ForcedButtonType;

            // With forceTint, the renderer's ForcedTint is replaced by color for the length of
            // this call. Every return path below must put prevF back, as both early returns and
            // the end of the method do.
            Color? prevF = null;

            if (forceTint)
            {
                prevF = Renderer.Singleton.ForcedTint;
                Renderer.Singleton.ForcedTint = color;
            }

            Rectangle clickBounds = Rectangle.Empty;
            Renderer r = Renderer.Singleton;

            // pos passes through ParisMath.GetFloor here, and each computed offset passes through
            // it again after alignment, before anything is drawn.
            pos = ParisMath.GetFloor(pos);

            IFontInfo fInfo = r.FontManager.GetFontInfo(fontIndex);

            if (buttonType == GamePadButtonType.KEYBOARD)
            {
                // Keyboard flash state comes from CurrentPlayerID's key timer, indexed by the
                // key's integer value. ForceButtonFlashRendering is not checked in this branch.
                bool flash = !DisableButtonFlashRendering && _keyFlashTimers[button][CurrentPlayerID] > 0.0f;

                MouseActions mouseAction = MouseActions.Count;
                if (mouseAction != MouseActions.Count)
                {
                    Texture2D[] textures = (flash ? _mouseActionFlashTextures : _mouseActionTextures);
                    Vector2 offset = new Vector2(0, fInfo.HeightFromBaseLine - fInfo.BaseLine - textures[(int)mouseAction].Height - 1);

                    if (alignment == Renderer.Alignment.Centered) offset.X -= textures[(int)mouseAction].Width / 2;
                    else if (alignment == Renderer.Alignment.Right) offset.X -= textures[(int)mouseAction].Width;

                    offset = ParisMath.GetFloor(offset);

                    r.DrawTexture(textures[(int)mouseAction], Vector2.Zero, Vector2.Zero, pos + offset, Vector2.Zero, 0.0f, Vector2.Zero, SpriteEffects.None, ColorHelper.WithAlphaByte(Color.White, color.A), priority);

                    if (ContextManager.Singleton.EditorMode) clickBounds = ParisMath.OffsetExt(textures[(int)mouseAction].Bounds, pos + offset);
                }
                else
                {
                    // Normal and flash caps share the same layout code; only the set of textures
                    // differs.
                    Texture2D[] bkgTextures = (flash ? _keyboardBackgroundFlashTextures : _keyboardBackgroundTextures);
                    int innerWidth = 0;
                    int middleHeight = bkgTextures[(int)KeyboardBackgroundPieces.Middle].Height;
                    FontID keyboardFont = KeyboardKeyFont;
                    IFontInfo keyboardFontInfo = keyboardFont.GetFontInfo();
                    Keys keyCode = (Keys)button;
                    // The vertical offset places the cap relative to the text font's baseline
                    // metrics: HeightFromBaseLine minus BaseLine minus the cap height, plus one.
                    // Enter is then moved up 5 more pixels, and other keys 1 more.
                    Vector2 offset = new Vector2(0, fInfo.HeightFromBaseLine - fInfo.BaseLine - bkgTextures[(int)KeyboardBackgroundPieces.Middle].Height + 1);

                    if (keyCode == Keys.Enter)
                    {
                        Texture2D texture = (flash ? _keyboardEnterFlashTexture : _keyboardEnterTexture);

                        if (alignment == Renderer.Alignment.Centered) offset.X -= texture.Width / 2;
                        else if (alignment == Renderer.Alignment.Right) offset.X -= texture.Width;

                        offset = ParisMath.GetFloor(offset);

                        // Applied after flooring, so the 5 pixel lift keeps the position on a
                        // whole pixel.
                        offset.Y -= 5f;

                        if (KeepInView)
                        {
                            // The in-view correction is computed from the Enter texture's own size
                            // at its final offset.
                            offset += CorrectionToStayInFrame(pos + offset, new Vector2(texture.Width, texture.Height));
                        }

                        r.DrawTexture(texture, Vector2.Zero, Vector2.Zero, pos + offset, Vector2.Zero, 0.0f, Vector2.Zero, SpriteEffects.None, ColorHelper.WithAlphaByte(Color.White, color.A), priority);

                        // In editor mode, the returned bounds are the Enter texture's bounds moved
                        // to the draw position.
                        if (ContextManager.Singleton.EditorMode) clickBounds = ParisMath.OffsetExt(texture.Bounds, pos + offset);
                    }
                    else
                    {
                        KeyboardIcons keyboardIcon = GetKeyboardIcon(keyCode);

                        if (keyboardIcon == KeyboardIcons.Count)
                        {
                            innerWidth = (int)r.MeasureString(KeyboardKeyFont.GetFontIndex(), GetKeyNiceName(keyCode)).X;
                        }
                        else
                        {
                            innerWidth = _keyboardIconTextures[(int)keyboardIcon].Width;
                        }

                        // Repeats the width rule from MeasureButton, so the drawn size matches the
                        // measured size; the worked example is at MeasureButton.
                        innerWidth = Math.Max(innerWidth + 4, 8) / 2 * 2; //Small padding around keyboard key text, rounded up if odd value.
                                                                          //Also making sure the finale string size is an even value to make positioning easier.

                        if (alignment == Renderer.Alignment.Centered) offset.X -= (innerWidth + bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width + bkgTextures[(int)KeyboardBackgroundPieces.RightEdge].Width) / 2;
                        else if (alignment == Renderer.Alignment.Right) offset.X -= innerWidth + bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width + bkgTextures[(int)KeyboardBackgroundPieces.RightEdge].Width;

                        // Centred alignment subtracts half the full cap width using integer
                        // division, so a 22 pixel cap starts 11 pixels left of pos.
                        offset = ParisMath.GetFloor(offset);

                        offset.Y -= 1f;

                        //Keep in screen
                        if (KeepInView)
                        {
                            // The in-view check uses the full cap width and the left edge piece's
                            // height.
                            offset += CorrectionToStayInFrame(pos + offset, new Vector2(innerWidth + bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width + bkgTextures[(int)KeyboardBackgroundPieces.RightEdge].Width, bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Height));
                        }

                        // Cap pieces are drawn left to right. The left edge is drawn at its own
                        // size. The middle is stretched to innerWidth by the middle height. The
                        // right edge starts at the left edge width plus innerWidth. Each piece
                        // takes only the alpha of color and keeps the texture's own colours.
                        r.DrawTexture(bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge], Vector2.Zero, Vector2.Zero, pos + offset, Vector2.Zero, 0.0f, Vector2.Zero, SpriteEffects.None,
                                      ColorHelper.WithAlphaByte(Color.White, color.A), priority);
                        r.DrawTexture(bkgTextures[(int)KeyboardBackgroundPieces.Middle], Vector2.Zero, new Vector2(innerWidth, middleHeight), pos + offset + bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width * Vector2.UnitX,
                                      new Vector2(innerWidth, middleHeight), 0.0f, Vector2.Zero, SpriteEffects.None,
                                      ColorHelper.WithAlphaByte(Color.White, color.A), priority);
                        r.DrawTexture(bkgTextures[(int)KeyboardBackgroundPieces.RightEdge], Vector2.Zero, Vector2.Zero, pos + offset + (bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width + innerWidth) * Vector2.UnitX, Vector2.Zero, 0.0f, Vector2.Zero, SpriteEffects.None,
                                      ColorHelper.WithAlphaByte(Color.White, color.A), priority);

                        if (ContextManager.Singleton.EditorMode)
                        {
                            clickBounds = ParisMath.OffsetExt(bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Bounds, pos + offset);
                            clickBounds = Rectangle.Union(clickBounds, ParisMath.OffsetExt(bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Bounds, pos + offset));
                            clickBounds = Rectangle.Union(clickBounds, ParisMath.OffsetExt(bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Bounds, pos + offset));
                        }

                        // The label and the icon sit 2 pixels below the cap's reference position.
                        Vector2 textOffset = new Vector2(0, 2);

                        // Labels are white while flashing and grey (178 on each channel)
                        // otherwise, keeping the alpha of color.
                        Color keyTextColor = flash ? new Color((byte)255, (byte)255, (byte)255, color.A) : new Color((byte)178, (byte)178, (byte)178, color.A);

                        // A forced tint would otherwise also apply to the label draw. It is
                        // cleared here and multiplied into the label colour instead, then restored
                        // after the label is drawn. Example: grey 178 under a tint with red 128
                        // gives 178 × 128 / 255 ≈ 89 for red.
                        Color? tint = r.ForcedTint;
                        if (tint != null)
                        {
                            Color forcedT = (Color)tint;
                            r.ForcedTint = null;
                            keyTextColor = new Color((int)((float)keyTextColor.R * (float)forcedT.R / 255f), (int)((float)keyTextColor.G * (float)forcedT.G / 255f), (int)((float)keyTextColor.B * (float)forcedT.B / 255f), (int)keyTextColor.A);
                        }

                        if (keyboardIcon != KeyboardIcons.Count)
                        {
                            Texture2D iconTexture = _keyboardIconTextures[(int)keyboardIcon];
                            // The icon is centred in the inner area: left edge width plus
                            // (innerWidth + 1) / 2, minus half the icon width. With a 4 pixel
                            // edge, an inner width of 16 and a 10 pixel icon, it starts 4 + 8 - 5
                            // = 7 pixels right of the cap's origin.
                            r.DrawTexture(iconTexture, Vector2.Zero, Vector2.Zero, pos + offset + (bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width + (innerWidth + 1) / 2 - iconTexture.Width / 2) * Vector2.UnitX + textOffset, Vector2.Zero, 0.0f, Vector2.Zero, SpriteEffects.None, keyTextColor, priority);
                        }
                        else
                        {
                            // The text is centred at half the inner width past the left edge and 8
                            // pixels down, drawn in KeyboardKeyFont rather than in fontIndex.
                            r.DrawTextAligned(KeyboardKeyFont.GetFontIndex(), pos + offset + new Vector2((innerWidth / 2 + bkgTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width), 8) + textOffset, GetKeyNiceName(keyCode), keyTextColor, Color.Transparent, Renderer.Alignment.Centered, 1.0f, priority);
                        }

                        // Restores the tint cleared above, after both possible label draws have
                        // run.
                        r.ForcedTint = tint;
                    }
                }
            }
            else if (buttonType == GamePadButtonType.TOUCH)
            {
                // While the current menu or the active scene's HUD has input disabled, touch
                // prompts are not drawn at all. The saved tint is restored before returning.
                if (((ContextManager.Singleton.CurrentContext is MenuBase) && (ContextManager.Singleton.CurrentContext as MenuBase).DisableInput)
                    || (Scene2d.Active != null && Scene2d.Active.HUD != null && Scene2d.Active.HUD.DisableInput))
                {
                    if (forceTint) Renderer.Singleton.ForcedTint = prevF;
                    return Rectangle.Empty;
                }

                // The touch draw is bracketed by PushTouchControl(null) and r.Pop(), and this
                // method keeps the two paired on the path that draws.
                r.PushTouchControl(null);

                Texture2D texture = null;

                int texWidth = 0;
                int texHeight = 0;

                int newWidth = 0;
                int newHeight = 0;

                bool flash = (_buttonFlashTimers[button] != null && _buttonFlashTimers[button][CurrentPlayerID] > 0.0f && !DisableButtonFlashRendering) || ForceButtonFlashRendering;

                texture = _buttonTexturesMobile[button];
                float buttonScale = mobileButtonScale;
                if (button >= MOBILE_DPAD_START) buttonScale *= 0.5f; //Scaling dpad buttons to half size

                // texWidth and texHeight are the scaled size in screen pixels. newWidth and
                // newHeight are the same size in game units, after dividing by GameScale.
                if (texture != null)
                {
                    texWidth = (int)((texture.Width) * buttonScale);
                    texHeight = (int)((texture.Height) * buttonScale);

                    newWidth = (int)(texWidth / r.GameScale);
                    newHeight = (int)(texHeight / r.GameScale);
                }

                // Layout is done in game units, as in the other branches, and then converted: pos
                // and offset are multiplied by GameScale and the texture is drawn at texWidth by
                // texHeight pixels. Example: a 100 pixel texture outside the tutorial gives
                // texWidth 196, and with GameScale 2, newWidth 98. Centred alignment then draws it
                // from (pos.X - 49) × 2.
                Vector2 offset = new Vector2(0, fInfo.HeightFromBaseLine - fInfo.BaseLine - newHeight - 1);

                if (alignment == Renderer.Alignment.Centered)
                {
                    offset.X -= newWidth / 2;
                }
                else if (alignment == Renderer.Alignment.Right)
                {
                    offset.X -= newWidth;
                }

                offset.Y += 4; // Touch controls should be ~4 pixels lower when rendering to match the visual presentation in Photoshop

                offset = ParisMath.GetFloor(offset);

                if (KeepInView)
                {
                    offset += CorrectionToStayInFrame(pos + offset, new Vector2(newWidth, newHeight));
                }

                Vector2 texPos = pos * r.GameScale;
                Vector2 offsetInPixels = offset * r.GameScale;

                if (texture != null)
                {
                    r.DrawTexture(texture, Vector2.Zero, Vector2.Zero, texPos + offsetInPixels, new Vector2(texWidth, texHeight), 0, Vector2.Zero, SpriteEffects.None,
                                  Color.White, priority);

                    if (ContextManager.Singleton.EditorMode)
                    {
                        clickBounds = ParisMath.OffsetExt(texture.Bounds, pos + offset);
                    }
                }

                r.Pop();
            }
            else
            {
                Texture2D texture = null;
                int texHeight = 0;
                int texWidth = 0;

                // Custom ids draw their loaded texture at its scaled Size. An id with no loaded
                // texture draws nothing and returns after restoring the tint.
                if (button >= BUTTONS_COUNT)
                {
                    if (_customButtons.ContainsKey((ParisButton)button))
                    {
                        CustomControllerButton customButton = _customButtons[(ParisButton)button];

                        texHeight = (int)customButton.Size.Y;
                        texWidth = (int)customButton.Size.X;
                        texture = customButton.ButtonTexture;
                    }
                    else
                    {
                        if (forceTint) Renderer.Singleton.ForcedTint = prevF;
                        return clickBounds;
                    }
                }
                else
                {
                    // Built-in buttons show the flash texture while this player's timer is
                    // positive and flash rendering is enabled, or whenever flash rendering is
                    // forced. The chosen slot can be null where its path is empty; only the offset
                    // is then computed and nothing is drawn.
                    texture = (_buttonFlashTimers[button][CurrentPlayerID] > 0.0f && !DisableButtonFlashRendering) || ForceButtonFlashRendering ? _buttonFlashTextures[button][(int)buttonType]
                                                                                                                                               : _buttonTextures[button][(int)buttonType];

                    if (texture != null)
                    {
                        texWidth = texture.Width;
                        texHeight = texture.Height;
                    }
                }

                // Uses the same baseline rule as the other branches: the prompt's bottom edge sits
                // one pixel above pos.Y plus HeightFromBaseLine minus BaseLine.
                Vector2 offset = new Vector2(0, fInfo.HeightFromBaseLine - fInfo.BaseLine - texHeight - 1);

                if (alignment == Renderer.Alignment.Centered) offset.X -= texWidth / 2;
                else if (alignment == Renderer.Alignment.Right) offset.X -= texWidth;

                offset = ParisMath.GetFloor(offset);

                if (texture != null)
                {
                    if (KeepInView)
                    {
                        offset += CorrectionToStayInFrame(pos + offset, new Vector2(texture.Width, texture.Height));
                    }

                    // The destination size texWidth by texHeight is the texture's own size for
                    // built-in buttons and the scaled Size for custom ones.
                    r.DrawTexture(texture, Vector2.Zero, Vector2.Zero, pos + offset, new Vector2(texWidth, texHeight), 0, Vector2.Zero, SpriteEffects.None,
                                  Color.White, priority);

                    if (ContextManager.Singleton.EditorMode) clickBounds = ParisMath.OffsetExt(texture.Bounds, pos + offset);
                }
            }

            if (forceTint)
            {
                Renderer.Singleton.ForcedTint = prevF;
            }

            return clickBounds;
        }

        /// <summary>
        /// Appends one x offset per button to resultButtonOffsets, measured from the combo's left
        /// edge to each button's anchor point for the given alignment; the list is not cleared
        /// first. Each button advances the running width by its own width plus the separator width.
        /// Example: widths 20 and 30, a 6 pixel separator and centred alignment give offsets 10 and
        /// 26 + 15 = 41.
        /// </summary>
        public void GetButtonComboOffsets(GamePadButtonType buttonType, List<int> buttons, int fontIndex, Renderer.Alignment alignment, List<int> resultButtonOffsets)
        {
            Renderer r = Renderer.Singleton;
            int cumulativeWidth = 0;

            // The separator is measured once, in fontIndex, and its width is added after each
            // button, matching the spacing RenderButtonCombo uses.
            Vector2 separatorSize = r.MeasureString(fontIndex, COMBO_SEPARATOR);

            foreach (int button in buttons)
            {
                Vector2 sizeButton = MeasureButton(buttonType, button);

                int xOffset = cumulativeWidth;

                switch (alignment)
                {
                    case Renderer.Alignment.Left:
                        break;
                    case Renderer.Alignment.Centered:
                        xOffset += (int)sizeButton.X / 2;
                        break;
                    case Renderer.Alignment.Right:
                        xOffset += (int)sizeButton.X;
                        break;
                }

                resultButtonOffsets.Add(xOffset);

                cumulativeWidth += (int)sizeButton.X + (int)separatorSize.X;
            }
        }

        /// <summary>
        /// The width is the sum of the button widths plus one separator between each pair. The
        /// height is the tallest button, or the separator text if that is taller and there are two
        /// or more buttons. Example: widths 20 and 30 with a 6 pixel separator give 56. An empty
        /// list measures zero. A -1 entry adds no width but still counts toward the separators.
        /// </summary>
        public Vector2 MeasureButtonCombo(GamePadButtonType buttonType, List<int> buttons, int fontIndex)
        {
            Renderer r = Renderer.Singleton;
            Vector2 buttonComboSize = Vector2.Zero;

            foreach (int button in buttons)
            {
                Vector2 sizeButton = MeasureButton(buttonType, button);

                buttonComboSize.X += sizeButton.X;
                buttonComboSize.Y = Math.Max(buttonComboSize.Y, sizeButton.Y);
            }

            if (buttons.Count > 1)
            {
                Vector2 separatorSize = r.MeasureString(fontIndex, COMBO_SEPARATOR);
                buttonComboSize.X += separatorSize.X * (buttons.Count - 1);
                buttonComboSize.Y = Math.Max(buttonComboSize.Y, separatorSize.Y);
            }

            return buttonComboSize;
        }

        /// <summary>
        /// Draws several prompts in a row joined by "+". It first shifts pos left by the whole or
        /// half of the measured combo width for right or centred alignment, then draws each button
        /// left-aligned. The returned rectangle is always the measured combo area at the shifted
        /// pos, unlike Render, which fills bounds only in editor mode. An empty list draws nothing.
        /// </summary>
        public Rectangle RenderButtonCombo(GamePadButtonType buttonType, List<int> buttons, int fontIndex, Vector2 pos, Renderer.Alignment alignment, Color color, float priority, bool forceTint = false)
        {
            Renderer r = Renderer.Singleton;

            if (buttons.Count == 0)
            {
                return Rectangle.Empty;
            }

            Vector2 buttonComboSize = MeasureButtonCombo(buttonType, buttons, fontIndex);

            switch (alignment)
            {
                case Renderer.Alignment.Left:
                    break;
                case Renderer.Alignment.Centered:
                    pos.X -= buttonComboSize.X / 2;
                    break;
                case Renderer.Alignment.Right:
                    pos.X -= buttonComboSize.X;
                    break;
            }

            Rectangle clickBounds = new Rectangle((int)pos.X, (int)pos.Y, (int)buttonComboSize.X, (int)buttonComboSize.Y);

            bool wasButtonDrawn = false;

            foreach (int button in buttons)
            {
                // pos is snapped at the start of every step, so each button and separator is drawn
                // from a floored position even after a centred shift by half the combo width.
                pos = ParisMath.GetFloor(pos);
                if (wasButtonDrawn)
                {
                    // The separator goes before every button except the first, raised by a quarter
                    // of the combo height, and pos then advances by its measured width. Button
                    // widths come from MeasureButton, so the running x stays in step with
                    // MeasureButtonCombo.
                    Vector2 separatorSize = r.MeasureString(fontIndex, COMBO_SEPARATOR);

                    r.DrawText(fontIndex, pos - buttonComboSize.Y / 4 * Vector2.UnitY, COMBO_SEPARATOR, color, Color.Transparent, 1f, priority);

                    pos.X += separatorSize.X;
                }

                // The bounds Render returns are not used; the combo rectangle built above is
                // returned instead.
                Render(buttonType, button, fontIndex, pos, Renderer.Alignment.Left, color, priority, forceTint);

                pos.X += MeasureButton(buttonType, button).X;

                wasButtonDrawn = true;
            }

            return clickBounds;
        }
    }
}
