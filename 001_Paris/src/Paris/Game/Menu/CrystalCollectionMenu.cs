/*
 * Builds a menu that lists each unlocked hero in the local host player's save. For the selected
 * hero it shows the name, an animated sprite, the survival power level with a progress gauge, a
 * row per power level marked locked or unlocked, and six crystal counters grouped in three pairs,
 * each pair tied to a palette. Init looks up the named layout controls once, wires the touch
 * buttons and clones one template row per power level. Reset rebuilds the hero items from the
 * save. Show moves the state machine to Visible, whose constructor fills and focuses the list and
 * whose tick follows selection changes and cycles the sprite's palette and idle pose.
 * UpdateWithSelection is the one path that copies the selected hero's data into every control, so
 * Init, then Reset, must run before Show.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace Paris.Game.Menu
{
    // ============================================================================
    // CrystalCollectionMenu
    // ============================================================================
    internal class CrystalCollectionMenu : MenuBase
    {
        // FSM -------------------------------------------------------------------
        protected enum States
        {
            /// <summary>
            /// Visible runs StateVisible and Hidden runs StateHidden; both handlers are registered
            /// in AddStates.
            /// </summary>
            Visible,
            Hidden,
            Count
        }

        // Constructor -----------------------------------------------------------
        public CrystalCollectionMenu() :
            base(MenuButtons.Back, "Menu\\Project\\CrystalCollection")
        {
        }

        // Initialization Methods ------------------------------------------------
        public override void Init()
        {
            // Runs before the lookups below, which all read from _menu.
            base.Init();

            // Set up the text/outline colors for ButtonDisplay because it manages text and not something like
            // AddLineMenu which manages that stuff on its own.
            ButtonDisplay.TextOutlineColor = new Color(0, 80, 208, 255);

            // Stuff we will need for input/rendering
            _characterSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("CharacterList");
            // Each lookup is cast directly, so a control of another type in the layout throws
            // InvalidCastException here, while a missing name passes through as null.
            _characterName = (MenuTextControl)_menu.GetMenuObjectByName("CharName");
            _characterSprite = (AnimatedObjectControl)_menu.GetMenuObjectByName("CharSprite");
            _characterLevel = (MenuTextControl)_menu.GetMenuObjectByName("CharLevelValue");
            _characterLevelIcon = (AnimatedObjectControl)_menu.GetMenuObjectByName("CharLevelIcon");
            _characterCrystals = (MenuTextControl)_menu.GetMenuObjectByName("CharCrystalCount");
            _characterCrystalsBar = (AnimatedGaugeBar)_menu.GetMenuObjectByName("CharLevelGauge");

            // Grab the controls we'll need to set up crystal collection info
            _crystalSetCrystals = new AnimatedObjectControl[3][];
            // Crystal k is stored at [k / 2][k % 2], matching HeroInfo.SurvivalCrystals[k] in
            // UpdateWithSelection; for example SetCrystal3 is [1][1] and shows
            // SurvivalCrystals[3].
            _crystalSetCrystals[0] = [(AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystal0"),
                                      (AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystal1")];
            _crystalSetCrystals[1] = [(AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystal2"),
                                      (AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystal3")];
            _crystalSetCrystals[2] = [(AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystal4"),
                                      (AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystal5")];
            // Palette text i and palette square i belong to crystal set i, the pair of crystals 2i
            // and 2i+1.
            _crystalSetPaletteTexts = [(MenuTextControl)_menu.GetMenuObjectByName("SetCrystalPalette0"),
                                       (MenuTextControl)_menu.GetMenuObjectByName("SetCrystalPalette1"),
                                       (MenuTextControl)_menu.GetMenuObjectByName("SetCrystalPalette2")];
            _crystalSetPaletteSquares = [(AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystalPalette0Square"),
                                         (AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystalPalette1Square"),
                                         (AnimatedObjectControl)_menu.GetMenuObjectByName("SetCrystalPalette2Square")];

            // Set up all the touch input callbacks
            _arrowDownTouch = (TouchButtonControl)_menu.GetMenuObjectByName("ArrowDownTouch");
            // The arrow only moves the selection while input is enabled, but UpdateWithSelection
            // runs either way and redraws the details of whatever item is currently selected.
            _arrowDownTouch.PressCallback += (TouchButtonControl control) =>
            {
                if (!DisableInput)
                {
                    _characterSelection.PressedDown();
                }
                UpdateWithSelection();
            };

            _arrowUpTouch = (TouchButtonControl)_menu.GetMenuObjectByName("ArrowUpTouch");
            _arrowUpTouch.PressCallback += (TouchButtonControl control) =>
            {
                if (!DisableInput)
                {
                    _characterSelection.PressedUp();
                }
                UpdateWithSelection();
            };

            _backButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("BackButtonTouch");
            // Touch back goes through Cancel, which stops the music and hides the menu before the
            // base cancel runs.
            _backButtonTouch.PressCallback += (TouchButtonControl control) =>
            {
                Cancel();
            };

            // Grab pieces for the power level group
            _powerLevelsGroup = (GroupControl)_menu.GetMenuObjectByName("PowerLevelsGroup");
            GroupControl powerLevelGroupSource = (GroupControl)_menu.GetMenuObjectByName("CharacterLevelGroup");
            // The template row must be a direct child of PowerLevelsGroup, because the loops below
            // and UpdateWithSelection read rows through both
            // powerLevelGroupSource.Parent.Children[i] and _powerLevelsGroup.Children[i] and
            // expect the same row.
            Assert.Throw(_powerLevelsGroup == powerLevelGroupSource.Parent, "Bad setup.");

            // We need to position a few elements based on which one is widest
            MenuTextControl powerLevelStatus = (MenuTextControl)powerLevelGroupSource.GetChildObject("CharacterLevelStatus");
            // Both status strings are measured in the status font so the column fits whichever
            // text is wider.
            float unlockedWidth = Renderer.Singleton.FontManager.MeasureString(powerLevelStatus.TextFont.GetFontIndex(), null, UNLOCKED_LOC.GetString()).X;
            float lockedWidth = Renderer.Singleton.FontManager.MeasureString(powerLevelStatus.TextFont.GetFontIndex(), null, LOCKED_LOC.GetString()).X;
            // Start of the column after the status text: status X plus the wider string plus 10
            // units of padding; with X 20, widths 40 and 46, this gives 76.
            float largestStatusWidth = powerLevelStatus.Position.X + Math.Max(unlockedWidth, lockedWidth) + 10f;
            AnimatedObjectControl powerLevelPalette = (AnimatedObjectControl)powerLevelGroupSource.GetChildObject("CharacterLevelPalette");
            // The swatch's start animation is played so the animator has a current frame whose
            // width can be measured.
            powerLevelPalette.PlayAnimation(powerLevelPalette.StartAnim.ID);
            int myPaletteWidth = powerLevelPalette.Animator.GetCurrentFrameRect().Width;

            float powerLevelPositionY = powerLevelGroupSource.Position.Y;
            // Starts at 1 because the template row is row 0; each clone sits 12 units below the
            // previous one, so four levels give rows at Y, Y+12, Y+24 and Y+36. Clones are
            // appended in level order, so the template must be the group's first child for
            // Children[i] to be level i.
            for (int i = 1; i < SurvivalPowerLevelList.Singleton.Items.Count; ++i)
            {
                GroupControl newGroup = (GroupControl)powerLevelGroupSource.Clone();
                newGroup.Reset();
                _powerLevelsGroup.AddChild(newGroup);
                powerLevelPositionY += 12f;
                newGroup.InitialPosition = newGroup.InitialPosition.WithY(powerLevelPositionY);
            }

            // Now set up the layout of the power level stats
            for (int i = 0; i < SurvivalPowerLevelList.Singleton.Items.Count; ++i)
            {
                SurvivalPowerLevelStats powerLevelStats = SurvivalPowerLevelList.Singleton.Items[i];

                GroupControl root = (GroupControl)powerLevelGroupSource.Parent.Children[i];
                MenuTextControl levelStatus = (MenuTextControl)root.GetChildObject("CharacterLevelStatus");
                // Every row starts as locked; UpdateWithSelection switches the text per hero.
                levelStatus.Text = LOCKED_LOC;

                AnimatedObjectControl palette = (AnimatedObjectControl)root.GetChildObject("CharacterLevelPalette");
                if (powerLevelStats.Type == SurvivalPowerLevelUnlockType.PaletteUnlock)
                {
                    Rectangle paletteRect = palette.Animator.GetCurrentFrameRect();
                    // Subtracting the frame's Left offset makes the swatch's drawn edge land
                    // exactly on the column start rather than the control's origin.
                    palette.InitialPosition = palette.InitialPosition.WithX(largestStatusWidth - paletteRect.Left);
                }
                else
                {
                    // Rows that do not unlock a palette have no swatch.
                    palette.Visible = false;
                }

                MenuTextControl levelDesc = (MenuTextControl)root.GetChildObject("CharacterLevelDesc");
                levelDesc.Text = powerLevelStats.Unlocks;
                if (powerLevelStats.Type == SurvivalPowerLevelUnlockType.PaletteUnlock)
                {
                    // Palette rows push the description past the swatch plus a 3-unit gap; with
                    // column 76 and an 8-wide swatch it starts at 87. Other rows start at the
                    // column itself.
                    levelDesc.InitialPosition = levelDesc.InitialPosition.WithX(largestStatusWidth + myPaletteWidth + 3f);
                }
                else
                {
                    levelDesc.InitialPosition = levelDesc.InitialPosition.WithX(largestStatusWidth);
                }
            }

            AnimatedObjectControl arrowDown = (AnimatedObjectControl)_menu.GetMenuObjectByName("ArrowDown");
            // The down arrow is shown only when the count of power-level rows exceeds the
            // selection control's MaxShownItems.
            arrowDown.Visible = _powerLevelsGroup.Children.Count > _characterSelection.MaxShownItems;

            ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
            ButtonDisplay.Icons.Init();
            ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");
            ButtonDisplay.TextCase = TextCase.Uppercase;
            ButtonDisplay.Font = new FontID("NutshellNewsOutline");

            // The menu starts hidden; nothing is listed or focused until Show is called.
            _fsm.SetState((byte)States.Hidden);
        }

        public override void Reset()
        {
            // Populate _allHeroSelectionItems with all unlocked crystal characters
            _allHeroSelectionItems.Clear();
            // The template list item is never shown itself; each clone made below is set visible.
            GroupControl listItemSource = (GroupControl)_menu.GetMenuObjectByName("CharacterListItemGroup");
            listItemSource.Visible = false;
            Assert.Throw(listItemSource != null, "No CharacterListItemGroup.");
            // Vertical offset of the template item from the selection control, passed to each
            // item; with the list at Y 40 and the template at Y 58 this is 18.
            int selectionHeight = (int)(listItemSource.Position.Y - _characterSelection.Position.Y);

            PlayerInfo localPlayer = PlayerManager.Singleton.LocalHostPlayer;
            Assert.Throw(localPlayer != null, "No local host player.");
            Assert.Throw(localPlayer?.Save != null, "No local host player save.");
            // Without a SaveGame no items are added, and the Visible state then shows an empty
            // list while UpdateWithSelection changes nothing.
            if (localPlayer?.Save is SaveGame saveGame)
            {
                // Set up player character info
                for (int i = 0; i < CharacterManager.Singleton.Characters.Count; ++i)
                {
                    // Character i is paired with save hero i. Characters beyond the save's hero
                    // count, and heroes whose state is Locked, get no list item.
                    HeroInfo heroInfo = (i < saveGame.Heroes.Count) ? saveGame.Heroes[i] : null;
                    if ((heroInfo != null) && (heroInfo.Lockstate != LockState.Locked))
                    {
                        CharacterInfo charInfo = CharacterManager.Singleton.Characters[i];
                        GroupControl e = (GroupControl)listItemSource.Clone();
                        Assert.Throw(e != null, "Bad listItemSource clone.");
                        e.Reset();
                        e.Visible = true;
                        CrystalCollectionCharacterSelectionItem characterSelectionItem = new(e, charInfo, heroInfo, selectionHeight);
                        _allHeroSelectionItems.Add(characterSelectionItem);
                    }
                }
            }

            // The base reset runs after the items are rebuilt, and the state is forced back to
            // Hidden afterwards.
            base.Reset();
            _fsm.SetState((byte)States.Hidden);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // The on-screen back button appears only for a touch controller, and its interactable
            // flag follows DisableInput every frame.
            _backButtonTouch.Visible = (Controller is BaseController controller) && (controller.GetControllerType() == ParisInputType.Touch);
            _backButtonTouch.Interactable = !DisableInput;
        }


        public override void Uninit()
        {
            base.Uninit();
        }

        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateVisible));
            _fsm.AddState(new FSM.State(StateHidden));
        }

        // Menu Methods ----------------------------------------------------------
        public bool Hidden => _fsm.IsInState((int)States.Hidden);
        /// <summary>
        /// Input is also blocked while the multi-dash has focus or a popup is visible; this gates
        /// the touch arrows and the back button.
        /// </summary>
        public override bool DisableInput => base.DisableInput || GameContextManager.Singleton.MultiDash.HasFocus || ContextManager.Singleton.Popup.Visible;

        public void Show()
        {
            // Restores the Back button cleared by the Hidden state's constructor and starts the
            // menu music before the Visible state builds the list.
            ActiveButtons = MenuButtons.Back;
            AudioManager.Singleton.PlayMusic("Survival_CrystalCollection", "Survival_CrystalCollection_Intro");
            _fsm.ChangeState((int)States.Visible);
        }

        public override bool Cancel()
        {
            // Stops the music started in Show, then returns to Hidden before handing off to the
            // base cancel.
            AudioManager.Singleton.StopMusic(0.2f);

            _fsm.ChangeState((int)States.Hidden);
            return base.Cancel();
        }

        /// <summary>
        /// Shared crystal display helper. With no crystals the animation is always paused and
        /// tinted grey. With crystals the tint is white and the pause follows pauseIfAcquired, so
        /// UpdateWithSelection's false lets owned crystals animate.
        /// </summary>
        internal static void SetupCrystal(AnimatedObjectControl control, byte crystals, bool pauseIfAcquired = true)
        {
            control.Animator.Replay(false);
            control.Animator.Paused = (crystals > 0) ? pauseIfAcquired : true;
            control.StartAnimColor = (crystals > 0) ? Color.White : CRYSTAL_UNSELECTED_COLOR;
            if (control.Children.Count > 0)
            {
                MenuTextControl textControl = control.Children[0] as MenuTextControl;
                if (textControl != null)
                {
                    if (crystals > 0)
                    {
                        // The count shown in the first child text is capped at 99, so 150 reads as
                        // 99.
                        textControl.OverrideString = Math.Min(crystals, (byte)99).ToString();
                    }
                    else
                    {
                        // A zero count shows a single space.
                        textControl.OverrideString = " ";
                    }
                }
            }
        }

        #region FSM methods

        public void StateHidden(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // No menu buttons are active while hidden; Show turns Back on again.
                    ActiveButtons = MenuButtons.None;
                    break;
                default:
                    break;
            }
        }

        protected virtual void StateVisible(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The list is rebuilt from the items made in Reset on every entry, calling
                    // Setup on each before it is added, then focused and reset to its first
                    // selection.
                    _characterSelection.Clear();
                    foreach (var kvp in _allHeroSelectionItems)
                    {
                        kvp.Setup();
                        _characterSelection.Add(kvp, -1);
                    }
                    _menu.Focus = _characterSelection;
                    _characterSelection.ResetSelection();
                    UpdateWithSelection();
                    break;
                case FSM.StateStep.Tick:
                    // Debug only: keys 1 to 6 map to crystal indices 0 to 5 through Keys.D1 + i.
                    // Holding Shift lowers the count and stops at 0; otherwise the count rises and
                    // stops at 99.
                    if (CheatManager.Singleton.IsCheatDebugEnabled())
                    {
                        // Debug: watch for keyboard input on '1' - '6', which increments/decrements those crystal levels.
                        for (int i = 0; i < 6; ++i)
                        {
                            if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.D1 + i))
                            {
                                // The index is captured before Show so the same hero is selected
                                // again after the view refreshes.
                                int mostRecentSelection = _characterSelection.Selection;
                                CrystalCollectionCharacterSelectionItem currentSelection = (CrystalCollectionCharacterSelectionItem)_characterSelection.SelectedItem;
                                if (currentSelection != null)
                                {
                                    SaveGame saveGame = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
                                    if (saveGame != null)
                                    {
                                        if (InputManagerBase.Singleton.IsShiftPressed())
                                        {
                                            currentSelection.HeroInfo.SurvivalCrystals[i] = (byte)Math.Max(currentSelection.HeroInfo.SurvivalCrystals[i] - 1, 0);
                                        }
                                        else
                                        {
                                            currentSelection.HeroInfo.SurvivalCrystals[i] = (byte)Math.Min(currentSelection.HeroInfo.SurvivalCrystals[i] + 1, 99);
                                        }
                                        Show();
                                        _characterSelection.Selection = mostRecentSelection;
                                        UpdateWithSelection();
                                        // Saving is re-enabled and requested so the edited count
                                        // is written to the save.
                                        saveGame.SaveDisabled = false;
                                        saveGame.RequestSave = true;
                                    }
                                }
                            }
                        }
                    }

                    // Handle whole character selection switching
                    if (_characterSelection.HasChanged)
                    {
                        // Refreshes all details when the player moves to another hero.
                        UpdateWithSelection();
                    }

                    // Cycle the palette square
                    _paletteCycleTimer -= deltaTime;
                    if (_paletteCycleTimer <= 0f)
                    {
                        _paletteCycleTimer = PALETTE_CYCLE_DURATION;
                        CrystalCollectionCharacterSelectionItem currentSelection = (CrystalCollectionCharacterSelectionItem)_characterSelection.SelectedItem;
                        if (currentSelection != null)
                        {
                            currentSelection.CharInfo.ApplyNextValidPalette(_characterSprite.Animator, currentSelection.HeroInfo);
                        }
                    }

                    // Cycle the pose animation
                    if (_characterSprite.Animator.CurrentAnimationID == 0)
                    {
                        _idleAnimTimer -= deltaTime;
                        if (_idleAnimTimer <= 0f)
                        {
                            _idleAnimTimer = IDLE_VARIANT_DELAY;
                            _characterSprite.PlayAnimation("Idlewait");
                        }
                    }
                    else if (_characterSprite.Animator.Finished)
                    {
                        _characterSprite.PlayAnimation("Idle");
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Drops focus so the hidden list no longer takes input.
                    _menu.Focus = null;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the selected hero's data into every detail control. With no selection nothing
        /// changes, including both timers.
        /// </summary>
        private void UpdateWithSelection()
        {
            CrystalCollectionCharacterSelectionItem currentSelection = (CrystalCollectionCharacterSelectionItem)_characterSelection.SelectedItem;
            if (currentSelection != null)
            {
                _characterName.Text = currentSelection.CharInfo.FullName;

                // The sprite path is the players folder plus the animation project name twice,
                // with forward slashes turned into backslashes; a project named Abc gives
                // 2d\Animations\Players\Abc\Abc.
                _characterSprite.AnimationPath = Path.Combine("2d\\Animations\\Players\\", currentSelection.CharInfo.AnimationProjectName, currentSelection.CharInfo.AnimationProjectName).Replace("/", "\\");
                _characterSprite.PlayAnimation("Idle");
                _characterSprite.Animator.CurrentAnimationTextureID = 1;

                SaveGame saveGame = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
                if (saveGame != null)
                {
                    int totalCrystals = currentSelection.HeroInfo.GetSurvivalCrystalTotal();
                    int currentLevel = currentSelection.HeroInfo.GetCurrentSurvivalPowerLevel();
                    _characterLevel.OverrideString = (currentLevel).ToString();
                    // When another level remains, shows progress as current/needed and fills the
                    // gauge to that ratio, so 3 of 5 reads 3/5 at 0.6. Otherwise the label shows
                    // the localized max text and the gauge is full.
                    if (SaveGame.GetSurvivalPowerLevelStrictRequirements(currentLevel, totalCrystals, out int toNextLevel, out int currentTotalProgressToNextLevel))
                    {
                        Assert.Throw(toNextLevel >= 0, "Bad level requirement");
                        _characterCrystals.OverrideString = $"{currentTotalProgressToNextLevel}/{toNextLevel}";
                        _characterCrystalsBar.SetRatio((float)currentTotalProgressToNextLevel / (float)toNextLevel);
                    }
                    else
                    {
                        // The override is cleared so the localized Text set next is shown instead
                        // of a count.
                        _characterCrystals.OverrideString = null;
                        _characterCrystals.Text = new LocID("mnuMaxShort");
                        _characterCrystalsBar.SetRatio(1f);
                    }
                    _characterLevelIcon.Animator.AnimColor = currentSelection.CharInfo.MenuColor;

                    // Update the power levels in the background
                    for (int i = 0; i < SurvivalPowerLevelList.Singleton.Items.Count; ++i)
                    {
                        SurvivalPowerLevelStats localLevel = SurvivalPowerLevelList.Singleton.Items[i];

                        // A level counts as unlocked purely from total crystals reaching its
                        // requirement. Row i is level i, as laid out in Init.
                        bool powerLevelUnlocked = totalCrystals >= localLevel.CrystalRequirement;
                        GroupControl root = (GroupControl)_powerLevelsGroup.Children[i];
                        MenuTextControl levelStatus = (MenuTextControl)root.GetChildObject("CharacterLevelStatus");
                        levelStatus.TextColor = powerLevelUnlocked ? Color.White : Color.Gray;
                        levelStatus.Text = powerLevelUnlocked ? UNLOCKED_LOC : LOCKED_LOC;

                        MenuTextControl levelDesc = (MenuTextControl)root.GetChildObject("CharacterLevelDesc");
                        levelDesc.TextColor = powerLevelUnlocked ? Color.White : Color.Gray;

                        AnimatedObjectControl palette = (AnimatedObjectControl)root.GetChildObject("CharacterLevelPalette");
                        if (localLevel.Type == SurvivalPowerLevelUnlockType.PaletteUnlock)
                        {
                            palette.AnimationPath = Path.Combine("2d\\Animations\\HUD\\PlayerHUD", currentSelection.CharInfo.InternalName, currentSelection.CharInfo.InternalName).Replace("/", "\\");
                            palette.Animator.AnimColor = powerLevelUnlocked ? Color.White : Color.Gray;
                            // Only palette unlocks with Amount 4 or 5 are handled, mapping to
                            // SurvivalPalette4 and SurvivalPalette5; any other amount reaches
                            // Fail.Throw.
                            switch (localLevel.Amount)
                            {
                                case 4:
                                    palette.Palette = currentSelection.CharInfo.SurvivalPalette4;
                                    break;
                                case 5:
                                    palette.Palette = currentSelection.CharInfo.SurvivalPalette5;
                                    break;
                                default:
                                    Fail.Throw("Unsupported");
                                    break;
                            }
                            palette.Visible = true;
                        }
                        else
                        {
                            palette.Visible = false;
                        }
                    }

                    // Update crystal palette stuff
                    SetupCrystal(_crystalSetCrystals[0][0], currentSelection.HeroInfo.SurvivalCrystals[0], false);
                    SetupCrystal(_crystalSetCrystals[0][1], currentSelection.HeroInfo.SurvivalCrystals[1], false);
                    SetupCrystal(_crystalSetCrystals[1][0], currentSelection.HeroInfo.SurvivalCrystals[2], false);
                    SetupCrystal(_crystalSetCrystals[1][1], currentSelection.HeroInfo.SurvivalCrystals[3], false);
                    SetupCrystal(_crystalSetCrystals[2][0], currentSelection.HeroInfo.SurvivalCrystals[4], false);
                    SetupCrystal(_crystalSetCrystals[2][1], currentSelection.HeroInfo.SurvivalCrystals[5], false);

                    bool crystalPaletteUnlocked = false;
                    // Set 0 unlocks only when crystals 0 and 1 are both above zero; counts 2 and 0
                    // leave it grey. Sets 1 and 2 follow with crystals 2 and 3, then 4 and 5.
                    crystalPaletteUnlocked = (currentSelection.HeroInfo.SurvivalCrystals[0] > 0) && (currentSelection.HeroInfo.SurvivalCrystals[1] > 0);
                    _crystalSetPaletteTexts[0].TextColor = crystalPaletteUnlocked ? Color.White : Color.Gray;
                    _crystalSetPaletteSquares[0].AnimationPath = Path.Combine("2d\\Animations\\HUD\\PlayerHUD", currentSelection.CharInfo.InternalName, currentSelection.CharInfo.InternalName).Replace("/", "\\");
                    // The locked swatch uses the same dim tint as an empty crystal, while the
                    // label uses plain grey.
                    _crystalSetPaletteSquares[0].Animator.AnimColor = crystalPaletteUnlocked ? Color.White : CRYSTAL_UNSELECTED_COLOR;
                    _crystalSetPaletteSquares[0].Palette = currentSelection.CharInfo.SurvivalPalette1;

                    crystalPaletteUnlocked = (currentSelection.HeroInfo.SurvivalCrystals[2] > 0) && (currentSelection.HeroInfo.SurvivalCrystals[3] > 0);
                    _crystalSetPaletteTexts[1].TextColor = crystalPaletteUnlocked ? Color.White : Color.Gray;
                    _crystalSetPaletteSquares[1].AnimationPath = Path.Combine("2d\\Animations\\HUD\\PlayerHUD", currentSelection.CharInfo.InternalName, currentSelection.CharInfo.InternalName).Replace("/", "\\");
                    _crystalSetPaletteSquares[1].Animator.AnimColor = crystalPaletteUnlocked ? Color.White : CRYSTAL_UNSELECTED_COLOR;
                    _crystalSetPaletteSquares[1].Palette = currentSelection.CharInfo.SurvivalPalette2;

                    crystalPaletteUnlocked = (currentSelection.HeroInfo.SurvivalCrystals[4] > 0) && (currentSelection.HeroInfo.SurvivalCrystals[5] > 0);
                    _crystalSetPaletteTexts[2].TextColor = crystalPaletteUnlocked ? Color.White : Color.Gray;
                    _crystalSetPaletteSquares[2].AnimationPath = Path.Combine("2d\\Animations\\HUD\\PlayerHUD", currentSelection.CharInfo.InternalName, currentSelection.CharInfo.InternalName).Replace("/", "\\");
                    _crystalSetPaletteSquares[2].Animator.AnimColor = crystalPaletteUnlocked ? Color.White : CRYSTAL_UNSELECTED_COLOR;
                    _crystalSetPaletteSquares[2].Palette = currentSelection.CharInfo.SurvivalPalette3;
                }

                // Both timers restart so a newly selected hero keeps its first palette and plain
                // idle pose for full periods.
                _paletteCycleTimer = PALETTE_CYCLE_DURATION;
                _idleAnimTimer = IDLE_VARIANT_DELAY;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Seconds between palette steps on the hero sprite.
        /// </summary>
        private const float PALETTE_CYCLE_DURATION = 1.5f;
        /// <summary>
        /// Seconds spent on the idle loop before the Idlewait variant plays.
        /// </summary>
        private const float IDLE_VARIANT_DELAY = 3f;
        /// <summary>
        /// Tint for empty crystals and locked palette swatches.
        /// </summary>
        private static Color CRYSTAL_UNSELECTED_COLOR = new(100, 100, 100);

        private readonly LocID UNLOCKED_LOC = new("mnuRewardUnlocked");
        private readonly LocID LOCKED_LOC = new("mnuRewardLocked");
        /// <summary>
        /// Built in Reset and re-added to the selection control on each entry to Visible.
        /// </summary>
        private List<CrystalCollectionCharacterSelectionItem> _allHeroSelectionItems = new();
        private SelectionMenuControl _characterSelection;
        private MenuTextControl _characterName;
        private AnimatedObjectControl _characterSprite;
        private MenuTextControl _characterLevel;
        private AnimatedObjectControl _characterLevelIcon;
        private MenuTextControl _characterCrystals;
        private AnimatedGaugeBar _characterCrystalsBar;
        private MenuTextControl[] _crystalSetPaletteTexts;
        private AnimatedObjectControl[] _crystalSetPaletteSquares;
        /// <summary>
        /// Three crystal sets of two controls each, indexed as described in Init.
        /// </summary>
        private AnimatedObjectControl[][] _crystalSetCrystals;
        private float _paletteCycleTimer = 0f;
        private float _idleAnimTimer = 0f;

        private GroupControl _powerLevelsGroup;
        private TouchButtonControl _arrowUpTouch;
        private TouchButtonControl _arrowDownTouch;
        private TouchButtonControl _backButtonTouch;

        #endregion
    }
}
