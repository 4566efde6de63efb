/*
 * Builds a vertical credits roll from CreditsData.TEAM and scrolls it up the screen until its end
 * reaches a fixed stop point. Init creates one centered text control per category, name and legal
 * line, stacks them in the "CreditGroup" control with a moving Y cursor, and derives the scroll
 * and blimp speeds from the finished height. Reset puts the group just below the screen and starts
 * the music. Tick moves the blimp and the group, then holds the group at the stop point and, after
 * a short delay, switches once to a context picked from the game mode and save. Init must run
 * before Reset and Tick, which use the controls and speeds it sets.
 */
using CalteRia.Graphics;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Microsoft.Xna.Framework;
using Paris.Game.Data;
using static CalteRia.Graphics.Renderer;
using CalteRia;
using Engine = CalteRia;
using CalteRia.Context;
using CalteRia.Data;

namespace Paris.Game.Menu
{
    public class CreditsMenu : MenuBase
    {
        /// <summary>
        /// Scroll speed while accept is triggered or the touch fast-forward button is pressed; Tick
        /// multiplies it by deltaTime, so it is units per second.
        /// </summary>
        const float CREDITS_FAST_SPEED = 480;
        /// <summary>
        /// Seconds to wait after the roll stops before leaving; Reset reloads it so each run
        /// switches again.
        /// </summary>
        const float DELAY_CONTEXT_SWITCH = 2;

        GroupControl _creditGroup;
        /// <summary>
        /// Final Y of the layout cursor, the height of the whole roll; the stop offset and the
        /// normal speed are both derived from it.
        /// </summary>
        float _creditLength;

        /// <summary>
        /// Counts down only while the roll is held at its stop; the &gt; 0 check in Tick lets the
        /// switch fire just once.
        /// </summary>
        float _switchTimer;

        /// <summary>
        /// Replaced in Init by a speed computed from the roll height.
        /// </summary>
        float _creditsNormalSpeed = 20;

        /// <summary>
        /// At the stop, the group's Y is -(_creditLength - 147), so local Y _creditLength lands at
        /// screen Y 147.
        /// </summary>
        const float CREDIT_STOP_POS = 147;

        AnimatedObjectControl _blimp;

        float _blimpSpeed;

        TouchButtonControl _fastForwardButton;

        float _localTimer;

        public CreditsMenu() : base(MenuButtons.Accept, "Menu\\Project\\Credits")
        {
        }

        public override void Init()
        {
            base.Init();
            ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
            ButtonDisplay.Icons.Init();
            ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
            ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");

            ButtonDisplay.Font.ID = "NutshellNewsOutline";
            ButtonDisplay.TextOutlineColor = new Color(0, 80, 208, 255);
            ButtonDisplay.TextCase = TextCase.Uppercase;
            _creditGroup = (GroupControl)_menu.GetMenuObjectByName("CreditGroup");
            _blimp = (AnimatedObjectControl)_menu.GetMenuObjectByName("TurtleBlimp");
            _fastForwardButton = (TouchButtonControl)_menu.GetMenuObjectByName("FastForwardButton");
            // Every line is centered on this X, and the cursor's Y starts at 0 inside the group.
            Vector3 textPosition = new Vector3(EngineSettings.Singleton.GameResolution.X * 0.5f, 0, 0);

            for (int i = 0; i < CreditsData.TEAM.Length; i++)
            {
                CreditsData.CreditInfo info = CreditsData.TEAM[i];    
                if (info is CreditsData.CreditInfoLegal legal)
                {
                    // Takes back the 24-unit gap added after the previous entry, so legal text
                    // sits closer; each legal line then advances 12.
                    textPosition.Y -= 24;
                    // The local function captures textPosition, so its += 12 moves the shared
                    // cursor for the lines that follow.
                    void AddLegal(string txt)
                    {
                        MenuTextControl legalTextControl = new MenuTextControl();
                        legalTextControl.TextFont.ID = "AverageJoe";
                        legalTextControl.OutlineColor = Color.Black;
                        legalTextControl.TextColor = Color.White;
                        legalTextControl.OverrideString = txt;
                        legalTextControl.Position = textPosition;
                        legalTextControl.TextAlignement = Alignment.Centered;
                        legalTextControl.Init();
                        _creditGroup.AddChild(legalTextControl);
                        textPosition.Y += 12;
                    }
                    foreach (string msg in legal.Legal)
                    {
                        AddLegal(msg); 
                    }
                }
                else
                {
                    MenuTextControl categoryTextControl = new MenuTextControl();
                    categoryTextControl.OutlineColor = Color.Black;
                    categoryTextControl.TextAlignement = Alignment.Centered;
                    categoryTextControl.Position = textPosition;
                    // A section heading is drawn 64 below the cursor while the cursor advances 80,
                    // which leaves 16 units between the heading and the next line.
                    if (info.SectionStart)
                    {
                        categoryTextControl.Position += new Vector3(0, 64, 0);
                        categoryTextControl.TextColor = Color.White;
                        categoryTextControl.TextFont.ID = "HamatoYoshiOutline";
                        textPosition.Y += 80 + 0;
                    }
                    else
                    {
                        categoryTextControl.TextFont.ID = "BigAppleOutline";
                        categoryTextControl.TextColor = GameColors.Yellow;
                        categoryTextControl.Case = TextCase.Uppercase;
                        // The last entry is pushed 270 further down so it scrolls in alone.
                        // Position is set again because the earlier assignment copied the old
                        // cursor value.
                        if (i == (CreditsData.TEAM.Length - 1))
                        {
                            // Last object, need a lot of space before we add him
                            textPosition.Y += 270;
                            categoryTextControl.Position = textPosition;
                        }
                        else
                        {
                            // Tall category text advances by its measured height plus 2; anything
                            // up to 24 high advances a fixed 18. A measured height of 40 gives 42.
                            var strymSz = Renderer.Singleton.MeasureString(categoryTextControl.TextFont.GetFontIndex(), info.Category);

                            if (strymSz.Y > 24)
                            {
                                textPosition.Y += strymSz.Y + 2;
                            }
                            else
                            {
                                textPosition.Y += 18;
                            }
                        }
                    }
                    categoryTextControl.OverrideString = info.Category;
                    categoryTextControl.Init();
                    _creditGroup.AddChild(categoryTextControl);
                }
                // Checked for every entry kind, legal entries included; a null Names list adds no
                // lines.
                if (info.Names != null)
                {
                    void AddName(string txt)
                    {
                        MenuTextControl nameTextControl = new MenuTextControl();
                        nameTextControl.TextColor = Color.White;
                        nameTextControl.OutlineColor = Color.Black;
                        nameTextControl.TextAlignement = Alignment.Centered;
                        nameTextControl.TextFont.ID = "BigAppleOutline";
                        nameTextControl.Position = textPosition;
                        nameTextControl.OverrideString = txt;
                        nameTextControl.Init();
                        _creditGroup.AddChild(nameTextControl);
                        textPosition.Y += 18;
                    }

                    foreach (string name in info.Names)
                    {
                        AddName(name);
                    }
                }
                // A 24 gap follows every entry but the last, so _creditLength ends just after the
                // final lines.
                if (i < CreditsData.TEAM.Length -1)
                {
                    textPosition.Y += 24;
                }
            }

            _creditLength = textPosition.Y;

            float totalSeconds = 426;

            // Distance runs from the start Y (resolution height + 32) to the stop Y
            // -(_creditLength - 147), covered in 424 seconds. With a height of 3000 and a
            // resolution height of 360: (3000 - 147 + 360 + 32) / 424 ≈ 7.65 per second.
            _creditsNormalSpeed = (_creditLength - CREDIT_STOP_POS + EngineSettings.Singleton.GameResolution.Y + 32) / (totalSeconds - 2);

            float blimpSeconds = totalSeconds - 5;

            // The blimp crosses 520 units in 421 seconds, about 1.235 per second, so it arrives 5
            // seconds before the 426-second mark.
            _blimpSpeed = (float)520 / blimpSeconds;

        }

        public override void Uninit()
        {
            base.Uninit();
            // Stops the credits music that Reset starts.
            CalteRia.Audio.AudioManager.Singleton.StopMusic(0.2f);
        }

        public override void Reset()
        {
            base.Reset();
            // Starts the roll 32 units below the bottom edge, the same start point the speed
            // formula in Init assumes.
            _creditGroup.Position = new Vector3(0, EngineSettings.Singleton.GameResolution.Y + 32, 0);
            _switchTimer = DELAY_CONTEXT_SWITCH;
            CalteRia.Audio.AudioManager.Singleton.PlayMusic("Credits_Medley", false, false, 1);

        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            _localTimer += deltaTime;
            // The blimp moves every frame, even after the roll has stopped.
            _blimp.Position = this._blimp.Position.WithX(_blimp.Position.X + (deltaTime * _blimpSpeed));

            // Shown only when the current controller is a touch input.
            _fastForwardButton.Visible = Controller != null && Controller.GetControllerType() == global::Paris.System.Input.ParisInputType.Touch;

            // Holds the group at the stop Y, which also corrects any overshoot.
            if (_creditGroup.Position.Y <= -(_creditLength - CREDIT_STOP_POS))
            {
                _creditGroup.Position = _creditGroup.Position.WithY(-(_creditLength - CREDIT_STOP_POS));

                // Once the timer reaches zero it stays there, so this branch cannot run the
                // context switch a second time before Reset.
                if (_switchTimer > 0)
                {
                    _switchTimer -= deltaTime;
                    if (_switchTimer <= 0)
                    {
                        string nextContext = global::Paris.Game.Data.GameSettings.Singleton.GameContextMainMenu;

                        // Story mode defaults to the main menu, or to the unlock menu when new
                        // characters unlock. With five or more completed side missions, the ending
                        // cutscene plays first and hands off to that chosen context, so the return
                        // skips the direct switch.
                        if (GameInfo.Singleton.GameMode == GameMode.Story)
                        {
                            SaveGame save = CalteRia.System.PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
                            if (save != null)
                            {
                                if (global::Paris.Game.System.CharacterManager.Singleton.CheckNewUnlocks(save))
                                {
                                    nextContext = typeof(CharacterUnlockMenu).AssemblyQualifiedName;
                                }
                                if (save.CompletedSideMissions.Count >= 5)
                                {
                                    CalteRia.Cutscenes.CutsceneContext.NextContext = nextContext;
                                    CalteRia.Cutscenes.CutsceneContext.CutscenesToLoad = new string[] { "Cutscenes\\StatueEnding" };
                                    ContextManager.Singleton.SwitchToContext(typeof(Engine.Cutscenes.CutsceneContext).AssemblyQualifiedName, 1.0f, Color.Black, false, true);
                                    return;
                                }
                            }
                        }
                        else if (GameInfo.Singleton.IsCustomGameMode)
                        {
                            nextContext = global::Paris.Game.Data.GameSettings.Singleton.GameContextCustomGameResults;
                        }
                        else
                        {
                            nextContext = global::Paris.Game.Data.GameSettings.Singleton.GameContextArcadeLeaderboard;
                        }

                        ContextManager.Singleton.SwitchToContext(nextContext, 1.0f, Color.Black, false, true);


                    }
                }
            }
            else
            {
                Vector3 pos = _creditGroup.Position;

                float speed = _creditsNormalSpeed;

                if (Controller != null)
                {
                    // A triggered accept speeds up only its own frame, while the touch button
                    // speeds up every frame it is held.
                    if (Controller.IsTriggered(Controller.MenuAccept) || _fastForwardButton.IsBeingPressed)
                    {
                        speed = CREDITS_FAST_SPEED;
                    }
                }

                pos.Y -= speed * deltaTime;

                // Clamps to the stop Y so the next Tick takes the stopped branch instead of moving
                // past the end.
                if (pos.Y < -(_creditLength - CREDIT_STOP_POS))
                {
                    pos.Y = -(_creditLength - CREDIT_STOP_POS);
                }

                _creditGroup.Position = pos;
            }
        }
    }
}
