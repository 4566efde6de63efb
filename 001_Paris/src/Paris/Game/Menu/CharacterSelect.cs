/*
 * Runs the character select screen, from its intro animation through to launching a story stage,
 * the world map or a survival run, in single player or in a networked lobby. A finite state
 * machine drives the flow: Intro plays a timed title sequence, Select adds local players and
 * handles the max-player setting, and FadeToSection fades the screen before switching to a queued
 * next state such as the dimension skip menu. Per-player picking and readiness live in the
 * character selection container, which is ticked only while the new-hero popup is closed and is
 * always asked first about incoming context messages. The host makes the launch decisions and
 * sends each one as a context message, and clients replay the same transitions when they receive
 * it. Touch buttons are wired in Init and shown or enabled again each Tick according to controller
 * type and any open overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.DLC;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;

namespace Paris.Game.Menu;

public class CharacterSelect : MultiplayerMenuBase
{
    /// <summary>
    /// Message ids for this menu. They start at 9 and count up to 14, and are cast to
    /// CharacterSelectionContextMessage when written. On receipt the container is tried first, so
    /// an id the container claims is consumed there and never reaches this menu's switch.
    /// </summary>
    private enum ContextMessages
    {
        GoToWorldMap = 9,
        GoToLevel = 10,
        GoToSurvival,
        GoToDimensionSkip,
        MaxPlayersChanged,
        DimensionLevelChanged,
    }

    /// <summary>
    /// Owns per-player character and palette selection and readiness; it is released and set to
    /// null in Uninit.
    /// </summary>
    private CharacterSelectionContainer _charContainer;
    /// <summary>
    /// Internal names of heroes unlocked during this visit; cleared by Reset.
    /// </summary>
    private List<string> _unlockedHeroesThisRound = new List<string>();
    private GroupControl _introGroup;
    private AnimatedObjectControl _panelIntroAnim;
    private AnimatedObjectControl _charSelectBG;
    private MenuObject _newHeroPopup;
    private DialogControl _newHeroText;
    private AnimatedObjectControl _newHeroFace;
    private MenuTitleHeader _selectHero;

    private ButtonControl _maxPlayersButton;
    private TouchButtonControl _maxPlayersButtonTouch;

    private MenuObject _waitingForPlayers;
    /// <summary>
    /// Progress of the title intro; DisableInput stays true until this reaches Done.
    /// </summary>
    private IntroAnimStates _currentIntroState = IntroAnimStates.NotStarted;
    private int _selectHeroAnimStep;
    private float _localTimer;
    /// <summary>
    /// State to enter once FadeToSection has finished fading out and back in; Count means none has
    /// been queued yet.
    /// </summary>
    private States _nextState = States.Count;

    /// <summary>
    /// Numbered from 0 in the order AddStates registers the handlers, and cast to byte for the
    /// state machine.
    /// </summary>
    private enum States
    {
        Intro = 0,
        Select,
        WaitingForPlayers,
        FadeToSection,
        DimensionSkip,
        Count,
    }
    
    private DimensionSkipMenu _dimensionSkip;
    /// <summary>
    /// Set only at the faded-out point of FadeToSection, so the dimension skip menu starts drawing
    /// as the screen fades back in.
    /// </summary>
    private bool _dimensionSkipVisible;
  
    private TouchButtonControl _acceptButton;
    private TouchButtonControl _backButton;
    
    void AcceptButtonTouch(TouchButtonControl button)
    {
        Accept(true);
    }

    void BackButtonTouch(TouchButtonControl button)
    {
        // Re-enables both character arrows before going back.
        if (_changeCharacterArrowLeft != null)
        {
            _changeCharacterArrowLeft.Interactable = true;
        }
        if (_changeCharacterArrowRight != null)
        {
            _changeCharacterArrowRight.Interactable = true;
        }
        
        // An open multiplayer dashboard takes the back press by itself; nothing below runs then.
        if (GameContextManager.Singleton.MultiDash.HasFocus)
        {
            GameContextManager.Singleton.MultiDash.Cancel();
        }
        else
        {
            // In Select the touch cancel is forwarded to the container first.
            if (_fsm.IsInState((byte) States.Select))
            {
                _charContainer.SendCancelTouch();
            }

            // From WaitingForPlayers, back returns to Select. Otherwise the screen is left only
            // when the local host is not ready, after disconnecting.
            if (_fsm.IsInState((byte) States.WaitingForPlayers))
            {
                _fsm.ChangeState((byte) States.Select);
            }
            else if (!_charContainer.IsLocalHostReady())
            {
                // Disconnect comes before the context switch, so the main menu opens with no
                // session still open.
                NetworkManagerBase.Singleton.Disconnect(false);
                // We go to first page of main menu cause we got back out of character select
                GameInfo.Singleton.MainMenuSaveState = (byte)MainMenu.MainMenuStates.MainMenu;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1f, Color.Black, false, true);
            }
            
            base.Cancel();
        }
    }



    private TouchButtonControl _changeCharacterArrowLeft;
    private TouchButtonControl _changeCharacterArrowRight;
    private TouchButtonControl _paletteTouchUp;
    private TouchButtonControl _paletteTouchDown;
    
    private TouchButtonControl _showIAPButton;
    private GroupControl _showIAPGroup;

    /// <summary>
    /// True while any overlay has focus (dashboard, DLC, IAP purchase, popup), until the intro
    /// reaches Done, and during the fade and dimension skip states. Touch callbacks and the Select
    /// state check this before acting.
    /// </summary>
    public override bool DisableInput => base.DisableInput  || GameContextManager.Singleton.MultiDash.HasFocus || DLCManager.Singleton.HasFocus ||
                                          GameContextManager.Singleton.BuyIAPMenu.IsShowing || _currentIntroState != IntroAnimStates.Done ||
                                         ContextManager.Singleton.Popup.Visible || _fsm.IsInState((byte)States.FadeToSection) || _fsm.IsInState((byte)States.DimensionSkip);

    public CharacterSelect()
        : base(MenuButtons.None, "Menu\\Project\\CharacterSelect")
    {
        // The container is built on this menu's layout so it can find its own controls in it.
        _charContainer = new CharacterSelectionContainer(_menu, CharacterSelectMode.CharacterSelectMenu);
    }

    public override void Init()
    {
        base.Init();

        // Player IDs are reset before the container initialises so that it starts from a fresh
        // numbering.
        PlayerManager.Singleton.ResetPlayerIDs();
        _charContainer.Init();
        // The dashboard is hidden only for survival in kids mode.
        GameContextManager.Singleton.MultiDash.Visible = GameInfo.Singleton.GameMode != GameMode.Survival ||
                                                         !GameInfo.Singleton.SurvivalInfo.KidsMode;

        
        if (NetworkManagerBase.Singleton.IsHost)
        {
            // A host reopens its lobby when entering this screen, so players can join again.
            NetworkManagerBase.Singleton.ChangeLobbyLocked(false);
        }
        
        _introGroup = (GroupControl) _menu.GetMenuObjectByName("Intro");
        _panelIntroAnim = (AnimatedObjectControl) _menu.GetMenuObjectByName("PanelAnim");
        _selectHero = (MenuTitleHeader) _menu.GetMenuObjectByName("SelectHero");
        _charSelectBG = (AnimatedObjectControl) _menu.GetMenuObjectByName("CharacterSelectBackground");
        _maxPlayersButton = (ButtonControl) _menu.GetMenuObjectByName("ButtonMaxPlayers");
        _waitingForPlayers = _menu.GetMenuObjectByName("WaitingForPlayers");
        _newHeroPopup = _menu.GetMenuObjectByName("NewHeroPopup");
        _newHeroPopup.Visible = false;
        _newHeroText = (DialogControl) _menu.GetMenuObjectByName("NewHeroText");
        _newHeroFace = (AnimatedObjectControl) _menu.GetMenuObjectByName("NewHeroFace");

        _dimensionSkip = new DimensionSkipMenu(this);
        _dimensionSkip.Init();

        ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
        ButtonDisplay.Icons.Init();
        ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
        ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");
        ButtonDisplay.SetLocID(MenuButtons.MenuActionY, new LocID("mnuPairControllers"));

        // Update Audio
        AudioManager.Singleton.PlayMusic("MISC_Character_Select_Loop", "MISC_Character_Select_Intro");

        // Update online presence
        if (GameInfo.Singleton.GameMode == GameMode.Arcade)
        {
            GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.Arcade, 0, 0f);
        }
        else if (GameInfo.Singleton.GameMode == GameMode.Survival)
        {
            GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.Survival, 0, 0f);
        }
        else
        {
            // Character select reports -1 as the float argument, while the arcade and survival
            // presences use 0.
            GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.CharacterSelect, 0, -1f);
        }

        _changeCharacterArrowLeft = (TouchButtonControl) _menu.GetMenuObjectByName("ChangeCharacterArrowLeft");
        // The left arrow and the palette-up button both set PrevCharPalette, and the right arrow
        // and palette-down both set NextCharPalette. They only raise flags, which the container
        // reads on its own tick.
        _changeCharacterArrowLeft.PressCallback += control =>
        { 
            _charContainer.PrevCharPalette = true;
        }; 
        
        _changeCharacterArrowRight = (TouchButtonControl) _menu.GetMenuObjectByName("ChangeCharacterArrowRight");
        _changeCharacterArrowRight.PressCallback += control =>
        { 
            _charContainer.NextCharPalette = true;
        }; 
          
        _paletteTouchUp = (TouchButtonControl) _menu.GetMenuObjectByName("PaletteTouchUp");
        _paletteTouchUp.PressCallback += control =>  
        {
            _charContainer.PrevCharPalette = true;
        };
        
        _paletteTouchDown = (TouchButtonControl) _menu.GetMenuObjectByName("PaletteTouchDown");
        _paletteTouchDown.PressCallback += control =>  
        {
            _charContainer.NextCharPalette = true;
        };
        
        _showIAPGroup = (GroupControl)_menu.GetMenuObjectByName("ShowIAP");
        _showIAPButton = (TouchButtonControl)_menu.GetMenuObjectByName("ShowIAPButton");
        _showIAPButton.PressCallback += control =>
        {
            if (!DisableInput)
            {
                GameContextManager.Singleton.BuyIAPMenu.Show(false);
            }
        };

        _maxPlayersButtonTouch = (TouchButtonControl) _menu.GetMenuObjectByName("MaxPlayersTouch");
        _maxPlayersButtonTouch.PressCallback += control =>
        {
            ChangeMaxPlayersNumber();
        };
        // The touch max-players button starts hidden; Tick shows it for a touch host.
        _maxPlayersButtonTouch.Visible = false;
        
        _acceptButton = (TouchButtonControl) _menu.GetMenuObjectByName("AcceptButtonTouch");
        _acceptButton.PressCallback += control =>
        {
            Accept(true);
        };
        _backButton = (TouchButtonControl) _menu.GetMenuObjectByName("BackButtonTouch");
        _backButton.PressCallback += control =>
        {
            Cancel();
        };
        // Accept and back touch buttons stay hidden until UpdateIntro reaches Done; after that
        // Tick decides their visibility every frame.
        _acceptButton.Visible = false;
        _backButton.Visible = false;
        
        // Hides panels, ready marks and power levels 1 to 5 so nothing shows before the intro.
        // Lookups that return null are skipped.
        for (int i = 1; i < 6; i++)
        {
            GroupControl panelGroup = (GroupControl) _menu.GetMenuObjectByName("Panel" + i);
            AnimatedObjectControl player = (AnimatedObjectControl) _menu.GetMenuObjectByName("Ok" + i);
            AnimatedObjectControl powerlevel = (AnimatedObjectControl) _menu.GetMenuObjectByName("PowerLevel" + i);

            if (panelGroup != null)
            {
                panelGroup.Visible = false;
            }
            
            if (powerlevel != null)
            {
                powerlevel.Visible = false;
            }
            
            if (player != null)
            {
                player.Visible = false;
            }
        }
    }

    public override void Uninit()
    {
        // Base teardown runs first; the container is then released and nulled, so Reset and Tick
        // must not run after Uninit.
        base.Uninit();

        _dimensionSkip.Uninit();

        if (_charContainer != null)
        {
            _charContainer.Uninit();
            _charContainer = null;
        }

        GameContextManager.Singleton.MultiDash.Visible = false;
        
        // Stop playing music
        AudioManager.Singleton.StopMusic(0.2f);
    }

    public override void Reset()
    {
        base.Reset();

        // Puts the screen back to its pre-intro look: the header, panel animation and background
        // are hidden until the intro shows them again.
        _waitingForPlayers.Visible = false;

        _unlockedHeroesThisRound.Clear();
        _charContainer.Reset();
        ButtonDisplay.ActiveButtons = MenuButtons.None;
        ButtonDisplay.RefreshLayout();
        _panelIntroAnim.Visible = false;
        _selectHero.Visible = false;
        _charSelectBG.Visible = false;
        _dimensionSkipVisible = false;
        _dimensionSkip.Reset();
        // No stage is chosen yet; StartLevel sets one when a level is launched.
        GameInfo.Singleton.CurrentStageData = null;
        
        // Offline, the limit goes back to the engine maximum. Connected, the value held in
        // GameInfo (from the host or an earlier setting) is kept.
        if (!NetworkManagerBase.Singleton.IsConnected)
        {
            GameInfo.Singleton.CurrentMaxPlayerAllowed = EngineSettings.Singleton.MaxPlayers;
        }
        
        // Applies the limit to the container. On a host it also updates the lobby and broadcasts
        // it.
        SetMaxPlayerAllowed(GameInfo.Singleton.CurrentMaxPlayerAllowed);
        // Every Reset restarts the intro.
        _fsm.SetState((byte) States.Intro);
    }

    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(StateIntro);
        _fsm.AddState(StateSelect);
        _fsm.AddState(StateWaitingForPlayers);
        _fsm.AddState(StateFadeToSection);
        _fsm.AddState(StateDimensionSkip);
    }

    void SetCharacterUnlocked(CharacterInfo character)
    {
        // Records the unlock, then fills the popup with the localised message, the hero's portrait
        // and its selection sound.
        _unlockedHeroesThisRound.Add(character.InternalName);

        _newHeroPopup.Visible = true;
        // The localised template takes the hero's full name as its {0} argument.
        _newHeroText.Dlg.Play(string.Format(LocManager.Singleton.GetString("mnuNewHeroUnlocked"), character.FullName.GetString()), null);
        _newHeroText.Dlg.GoToEndOfBlock();
        
        // Builds the path folder/Name/Name under LevelComplete. Path.Combine inserts the
        // platform's separator, so forward slashes are turned into backslashes to match the other
        // asset paths in this file.
        _newHeroFace.AnimationPath = Path.Combine("2d\\Animations\\Menu\\LevelComplete", character.InternalName,
            character.InternalName).Replace("/", "\\");
        _newHeroFace.StartAnim.ID = character.InternalName + "portrait";

        // Plays the hero's own selection sound; -1 is passed the same way as for the intro voice
        // line.
        AudioManager.Singleton.PlaySound(character.SelectCharacterSound, -1);
    }

    /// <summary>
    /// One colour frame of the header's intro: fill text plus inner and outer outline.
    /// </summary>
    private struct SelectHeroColorStep
    {
        public Color TextColor { get; private set; }
        public Color InnerOutlineColor { get; private set; }
        public Color OuterOutlineColor { get; private set; }
        
        public SelectHeroColorStep(Color textColor, Color innerOutlineColor, Color outerOutlineColor)
        {
            TextColor = textColor;
            InnerOutlineColor = innerOutlineColor;
            OuterOutlineColor = outerOutlineColor;
        }
    }

    /// <summary>
    /// Shown one after another, each for INTRO_STEP_DURATION, while the intro is in its SelectHero
    /// step; with three entries that step lasts three frames of the animation.
    /// </summary>
    private static readonly SelectHeroColorStep[] SELECT_HERO_COLOR_STEPS =
    [
        new SelectHeroColorStep(Color.White, Color.White, Color.White),
        new SelectHeroColorStep(new Color(255, 253, 158, 255), new Color(130, 130, 130, 255), Color.White),
        new SelectHeroColorStep(new Color(255, 251, 64, 255), new Color(0, 0, 0, 255), Color.White),
    ];

    /// <summary>
    /// Advanced with ++ in UpdateIntro, so the order of these members is the order of the intro.
    /// </summary>
    private enum IntroAnimStates
    {
        NotStarted = 0,
        FlashWhite,
        SelectHero,
        FadeOutSelectHero,
        AnimatePanels,
        Done,
    }

    /// <summary>
    /// Length of one intro animation step, in the same units as deltaTime. The hold before the
    /// fade-out uses 1.5 in those units.
    /// </summary>
    const float INTRO_STEP_DURATION = 0.06f;
    public void UpdateIntro(float deltaTime)
    {
        // Each case counts _localTimer down and moves on when it goes below zero. Timing: the
        // flash lasts one step, three colour steps follow, then a 1.5 hold, four fade steps, and
        // one more step to hide the header. Panel animation follows until it reports Finished.
        switch (_currentIntroState)
        {
            // Runs once to enter FlashWhite; Render draws a full-screen white box while that state
            // lasts.
            case IntroAnimStates.NotStarted:
            {
                _currentIntroState++;
                _localTimer = INTRO_STEP_DURATION;
            }
                break;
            case IntroAnimStates.FlashWhite:
            {

                // Leaving the flash shows the header with colour step 0 and plays the narrator's
                // voice line.
                _localTimer -= deltaTime;
                // WOOOSH!
                if (_localTimer < 0)
                {
                    _currentIntroState++;
                    _selectHeroAnimStep = 0;
                    ApplySelectHeroColor();
                    _selectHero.Visible = true;
                    _localTimer = INTRO_STEP_DURATION;
                    AudioManager.Singleton.PlaySound(AudioManager.Singleton.GetSFXIDByName("VO\\Leo\\CharacterSelect"), -1);
                }
                
                break;
            }
                
            case IntroAnimStates.SelectHero:
            {
                _localTimer -= deltaTime;
                if (_localTimer < 0)
                {
                    // After the third colour (index 2), the index reaches
                    // SELECT_HERO_COLOR_STEPS.Length. The header then holds its last colour for
                    // 1.5 before the fade, with the step count reset to 0.
                    _selectHeroAnimStep++;
                    if (_selectHeroAnimStep >= SELECT_HERO_COLOR_STEPS.Length)
                    {
                        _currentIntroState++;
                        _selectHeroAnimStep = 0;
                        _localTimer = 1.5f;
                    }
                    else
                    {
                        ApplySelectHeroColor();
                        _localTimer = INTRO_STEP_DURATION;
                    }
                }
                
                break;
            }

            case IntroAnimStates.FadeOutSelectHero:
            {
                _localTimer -= deltaTime;
                if (_localTimer < 0)
                {
                    _selectHeroAnimStep++;
                    // Steps 1 to 4 lower the alpha to 0.6, 0.4, 0.2 and 0 through
                    // ApplyFadeOutHeroColor. Step 5 hides the header and restarts the panel
                    // animation from its first frame.
                    if (_selectHeroAnimStep >= 5)
                    {
                        _selectHero.Visible = false;
                        _panelIntroAnim.Visible = true;
                        _panelIntroAnim.Reset();
                        _currentIntroState++;
                        _selectHeroAnimStep = 0;
                    }
                    else
                    {
                        ApplyFadeOutHeroColor();
                    }
                    _localTimer = INTRO_STEP_DURATION;
                }

                break;
            }
        
            case IntroAnimStates.AnimatePanels:
            {
                // Waits on the panel animation alone; the intro ends when it finishes.
                if (_panelIntroAnim.Finished)
                {
                    _panelIntroAnim.Visible = false;
                    _currentIntroState++;
                    _charSelectBG.Visible = true;
                    // Only now are the accept and back prompts and touch buttons shown. StateIntro
                    // sees Done on this same tick and moves to Select.
                    ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Back;
                    
                    _acceptButton.Visible = true;
                    _backButton.Visible = true;
                }
                
                break;
            }
        }
    }

    private void ApplySelectHeroColor()
    {
        // Render target colour is reset to opaque white so that a faded header from an earlier run
        // starts fully visible.
        _selectHero.RenderTargetColor = Color.White;
        _selectHero.TextColor = SELECT_HERO_COLOR_STEPS[_selectHeroAnimStep].TextColor;
        _selectHero.TextColor2 = Color.White;
        _selectHero.InnerOutlineColor = SELECT_HERO_COLOR_STEPS[_selectHeroAnimStep].InnerOutlineColor;
        _selectHero.OuterOutlineColor = SELECT_HERO_COLOR_STEPS[_selectHeroAnimStep].OuterOutlineColor;
    }
        
    private void ApplyFadeOutHeroColor()
    {
        // alpha = 1 - (step + 1) / 5. For example, step 2 gives 1 - 3/5 = 0.4. Only the alpha of
        // the render target colour changes; the text colours stay as the last colour step set
        // them.
        var alpha = 1f - ((_selectHeroAnimStep + 1) / 5f);
        _selectHero.RenderTargetColor = _selectHero.RenderTargetColor.WithAlpha(alpha);
    }

    public override void Render()
    {
        base.Render();

        Renderer renderer = Renderer.Singleton;
        // Draws the flash over the whole game resolution after the base menu, so it covers the
        // screen.
        if (_currentIntroState == IntroAnimStates.FlashWhite)
        {
            // Resolution is truncated to int for the rectangle; draw depth 0.
            renderer.DrawBox(new Rectangle(0, 0, (int) EngineSettings.Singleton.GameResolution.X,
                (int) EngineSettings.Singleton.GameResolution.Y), Color.White, 0);
        }

        // Render debug info last so that it's always drawn over everything else
        if (CheatManager.Singleton.IsActive(Syriren.Cheats.ShowDebugInfo))
        {
            _charContainer.RenderDebug();
        }
    }

    public override void Tick(float deltaTime)
    {
        // Popup visibility is sampled before base.Tick. If the popup is closed during this frame,
        // the container still skips this tick, so that press is not also handled as a selection.
        var tmpIsNewHeroPopupVisible = _newHeroPopup.Visible;
        
        base.Tick(deltaTime);

        // The IAP shortcut appears only while IAP is still locked and after the panel animation
        // has finished.
        _showIAPGroup.Visible = !BuyIAP.HasUnlockedIAP() && _panelIntroAnim.Finished;

        if (!_newHeroPopup.Visible && !tmpIsNewHeroPopupVisible)
        {
            _charContainer.Tick(deltaTime);
        }

        // A host with input enabled and no popup makes sure one max-players control is showing
        // with current text. The touch button is used for touch input, the regular button for
        // other input.
        if (NetworkManagerBase.Singleton.IsHost && !DisableInput && !_newHeroPopup.Visible)
        {
            // Refreshes only when the regular button is hidden or has no text, and the touch one
            // is hidden, so the host's text is not rebuilt every frame.
            if ((!_maxPlayersButton.Visible || string.IsNullOrEmpty(_maxPlayersButton.OverrideString)) && !_maxPlayersButtonTouch.Visible)
            {
                _maxPlayersButton.OverrideString =
                    string.Format(LocManager.Singleton.GetString("mnuMaxPlayersAllowed"),
                        GameInfo.Singleton.CurrentMaxPlayerAllowed);
                
                if (Controller.GetControllerType() == ParisInputType.Touch)
                {
                    _maxPlayersButtonTouch.Visible = true;
                }
                else
                {
                    _maxPlayersButton.Visible = true;
                }
            }
        }
        else if (NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost)
        {
            // A client hides both controls and clears the text. It reapplies the current limit,
            // which clients receive from the host through MaxPlayersChanged and the game sync.
            if (_maxPlayersButton.Visible || _maxPlayersButtonTouch.Visible)
            {
                _maxPlayersButton.OverrideString = null;
                SetMaxPlayerAllowed(GameInfo.Singleton.CurrentMaxPlayerAllowed);
                _maxPlayersButtonTouch.Visible = false;
                _maxPlayersButton.Visible = false;
            }
        }

        // Offline, the controls are hidden and the limit goes back to the engine maximum. This
        // runs only on the frame the controls are first found visible.
        if (!NetworkManagerBase.Singleton.IsConnected)
        {
            if (_maxPlayersButton.Visible || _maxPlayersButtonTouch.Visible)
            {
                SetMaxPlayerAllowed(EngineSettings.Singleton.MaxPlayers);
                _maxPlayersButtonTouch.Visible = false;
                _maxPlayersButton.Visible = false;
            }
        }
        
        // Keeps exactly one of the two max-players controls visible, matching the current
        // controller type.
        if (Controller != null && (_maxPlayersButton.Visible || _maxPlayersButtonTouch.Visible))
        {
            _maxPlayersButtonTouch.Visible = Controller.GetControllerType() == ParisInputType.Touch;
            _maxPlayersButton.Visible = Controller.GetControllerType() != ParisInputType.Touch;
        }

        // Accept is disabled under an overlay. With the popup open, while offline or while the
        // local host is not ready, it stays enabled so it can dismiss the popup or ready up. A
        // ready host can press it only once GameInfo reports everyone ready; a ready client
        // cannot.
        if (GameContextManager.Singleton.MultiDash.HasFocus || GameContextManager.Singleton.BuyIAPMenu.IsShowing)
        {
            _acceptButton.Interactable = false;
        }
        else if (_newHeroPopup.Visible ||
                 !NetworkManagerBase.Singleton.IsConnected ||
                 !_charContainer.IsPlayerReady(PlayerManager.Singleton.LocalHostPlayer.PlayerID))
        {
            _acceptButton.Interactable = true;
        }
        else if (NetworkManagerBase.Singleton.IsHost)
        {
            _acceptButton.Interactable = GameInfo.Singleton.EveryoneReady();
        }
        else
        {
            _acceptButton.Interactable = false;
        }
        
        // Back stays pressable unless the dashboard or IAP menu is open.
        _backButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus && !GameContextManager.Singleton.BuyIAPMenu.IsShowing;

        // Controller may be null here. Touch buttons show only once the intro is done (as
        // UpdateIntro shows them), for touch input with no overlay open.
        var showButtons = _currentIntroState == IntroAnimStates.Done && Controller != null && Controller.GetControllerType() == ParisInputType.Touch && 
                          !GameContextManager.Singleton.MultiDash.HasFocus && !GameContextManager.Singleton.BuyIAPMenu.IsShowing;
        _acceptButton.Visible = showButtons;
        _backButton.Visible = showButtons;
    }

    public override bool Cancel()
    {
        // Touch cancels are always passed to the container before the state check.
        if (Controller != null && Controller.GetControllerType() == ParisInputType.Touch)
        {
            _charContainer.SendCancelTouch();
        }
        
        // Cancel has no effect on the menu state during FadeToSection and DimensionSkip; only
        // base.Cancel runs then.
        switch ((States) _fsm.CurrentState)
        {
            case States.WaitingForPlayers:
                _fsm.ChangeState((byte)States.Select);
                break;
            case States.Intro:
            case States.Select:
                {
                    // Backing out of the screen happens only when the local host is neither
                    // choosing a palette nor ready. Otherwise the press goes only to the container
                    // and the base menu.
                    if (!_charContainer.IsLocalHostSelectingPalette() && 
                        !_charContainer.IsLocalHostReady())
                    {
                        NetworkManagerBase.Singleton.Disconnect(false);
                        SetMaxPlayerAllowed(EngineSettings.Singleton.MaxPlayers);
                        // The main menu save state is set only once IAP is unlocked; otherwise it
                        // keeps whatever value it already had.
                        if (BuyIAP.HasUnlockedIAP())
                        {
                            GameInfo.Singleton.MainMenuSaveState = (byte)MainMenu.MainMenuStates.MainMenu;
                        }
                        ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1f, Color.Black, false, true);
                    }
                }
                break;
            case States.FadeToSection:
                // FALL THROUGH
            case States.DimensionSkip:
                break;
        }

        // The base cancel runs in every state, after this menu's own handling.
        return base.Cancel();
    }

    /// <summary>
    /// Stores max in GameInfo and the container. A connected host also resizes the lobby and
    /// broadcasts MaxPlayersChanged. Clients call this on receipt too, but they do not rebroadcast
    /// because they are not host.
    /// </summary>
    private void SetMaxPlayerAllowed(int max)
    {
        GameInfo.Singleton.CurrentMaxPlayerAllowed = max;
        if(NetworkManagerBase.Singleton.IsConnected && NetworkManagerBase.Singleton.IsHost)
        {
            // The lobby size is passed as uint; the broadcast below sends it as a single byte, so
            // values above 255 would not survive the message.
            NetworkManagerBase.Singleton.ChangeLobbyMaxPlayers((uint) max);
        }

        _charContainer.MaxPlayerAllowed = max;
        if (NetworkManagerBase.Singleton.IsHost)
        {
            // The message body is just the byte; ReadContextMessage reads it back with ReadByte.
            BinaryWriter writer = _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.MaxPlayersChanged);
            writer.Write((byte)max);
            NetworkManagerBase.Singleton.PacketMan.Write(
                (byte)PacketType.ContextMessage, writer, true);
        }
    }

    /// <summary>
    /// Handles a message received on the provided packet and sent by the other player.
    /// </summary>
    /// <param name="packetReader">The incoming message packet.</param>
    /// <returns>Whether the message was handled by this menu.</returns>
    public override bool ReadContextMessage(BinaryReader packetReader)
    {
        // The id is read as Int32 and given to the container first. Only ids it does not handle
        // reach the switch, and those arms read their own payload.
        ContextMessages messageType = (ContextMessages)packetReader.ReadInt32();
        if (_charContainer.ReadContextMessage(packetReader, (CharacterSelectionContextMessage)messageType))
        {
            return true;
        }

        // Every arm except MaxPlayersChanged breaks out of the switch and then also reaches
        // base.ReadContextMessage.
        switch (messageType)
        {
            // Received when launching SP. Just start the game.
            case ContextMessages.GoToWorldMap:
            {
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 1f, Color.Black, false, true);
                break;
            }
            
            // Received when host starts MP arcade game
            case ContextMessages.GoToLevel:
            {
                // Payload is the stage name written by LaunchGame; the client then follows the
                // same StartLevel path as the host.
                var levelname = packetReader.ReadString();
                StartLevel(levelname);
                break;
            }
            
            case ContextMessages.GoToSurvival:
            {
                // Payload order must match LaunchGame: the dimension name, then the intro flag.
                // The name makes the client start the host's dimension.
                string path = packetReader.ReadString();
                bool playIntro = packetReader.ReadBoolean();
                StartSurvival(playIntro, dimensionName: path);
                break;
            }

            // Received when max allowed player change in multiplayer
            case ContextMessages.MaxPlayersChanged:
            {
                // One byte, as SetMaxPlayerAllowed writes it. It is applied through
                // SetMaxPlayerAllowed so the container updates too.
                int max = packetReader.ReadByte();
                SetMaxPlayerAllowed(max);
                return true;
            }
            
            // Received when the host opens the dimension skip
            case ContextMessages.GoToDimensionSkip:
            {
                // Int32 payload, as written by Accept. The client opens the dimension skip menu
                // through the same fade as the host.
                int max = packetReader.ReadInt32();
                _dimensionSkip.Show(max);
                _nextState = States.DimensionSkip;
                _fsm.ChangeState((byte) States.FadeToSection);
                
                break;
            }
            
            // Received when the dimension skip level changes
            case ContextMessages.DimensionLevelChanged:
            {
                // In kids mode the byte becomes the dimension index to go to; otherwise it is
                // given to the skip menu as the replicated level. Either way the menu then
                // refreshes.
                var level = (int)packetReader.ReadByte();
                if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    GameInfo.Singleton.SurvivalInfo.GoToDimensionIndex = level;
                }
                else
                {
                    _dimensionSkip.SetReplicatedSkipToLevel(level);
                }
                _dimensionSkip.UpdateLevel();
                break;
            }
        }

        return base.ReadContextMessage(packetReader);
    }

    /// <summary>
    /// Writes the sync data to the packet for this menu object.
    /// </summary>
    /// <param name="packetWriter">The packet to write into.</param>
    public override void WriteNetworkGameSync(BinaryWriter packetWriter)
    {
        // Write order is the container's data, one byte with the max player count, then base.
        // ReadNetworkGameSync reads in the same order.
        _charContainer.WriteNetworkGameSync(packetWriter);

        packetWriter.Write((byte)GameInfo.Singleton.CurrentMaxPlayerAllowed);
        
        base.WriteNetworkGameSync(packetWriter);
    }

    /// <summary>
    /// Reads the sync data to the packet for this menu object.
    /// </summary>
    /// <param name="packetReader">The packet to write into.</param>
    public override bool ReadNetworkGameSync(BinaryReader packetReader)
    {
        // If the container's part fails, reading stops so the bytes after it are not misread as
        // the player limit.
        if (!_charContainer.ReadNetworkGameSync(packetReader))
        {
            Fail.Throw("Bad CharContainer sync; aborting read.");
            return false;
        }
        
        // Only GameInfo is updated here; the container and buttons take the new limit when
        // SetMaxPlayerAllowed runs, for example from Tick on a client.
        GameInfo.Singleton.CurrentMaxPlayerAllowed = packetReader.ReadByte();

        return base.ReadNetworkGameSync(packetReader);
    }

    /// <summary>
    /// Called when the accept button is pressed.
    /// </summary>
    /// <param name="mouseClick">true if the accept came from a touch or mouse click.</param>
    public override bool Accept(bool mouseClick)
    {
        // Accept does nothing under the dashboard or IAP menu.
        if (GameContextManager.Singleton.MultiDash.HasFocus || GameContextManager.Singleton.BuyIAPMenu.IsShowing)
        {
            return false;
        }
        
        // With the popup open, the first accept only closes it.
        if (_newHeroPopup.Visible)
        {
            _newHeroPopup.Visible = false;
            return true;
        }

        // Touch or mouse accepts go only to the container, which handles ready-up; they never
        // launch the game.
        if (mouseClick == true)
        {
            _charContainer.SendAcceptTouch();
            return false;
        }
        
        // Only the host can accept and start games, and only when everyone is ready/acceptable
        if (GameInfo.Singleton.EveryoneReady() && _charContainer.IsEveryoneReady() && NetworkManagerBase.Singleton.IsHost)
        {
            // From WaitingForPlayers a ready host launches straight away.
            if (_fsm.IsInState((byte)States.WaitingForPlayers))
            {
                LaunchGame();
                return true;
            }

            if (GameInfo.Singleton.GameMode == GameMode.Survival && !DisableInput)
            {
                if (GameInfo.Singleton.SurvivalInfo.KidsMode)
                {
                    // Kids mode always opens the dimension skip. Its limit is the number of
                    // dimensions with a DimensionNumber above 0, minus one, so with five numbered
                    // dimensions it is 4. Clients are sent 0.
                    _dimensionSkip.Show(
                        SurvivalDimensionList.Singleton.Items.FindAll(x => x.DimensionNumber > 0).Count - 1);
                    _nextState = States.DimensionSkip;
                    _fsm.ChangeState((byte) States.FadeToSection);

                    var writer1 =
                        _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GoToDimensionSkip);
                    // Sent as an Int32, which the receiver reads with ReadInt32.
                    writer1.Write(0);
                    NetworkManagerBase.Singleton.PacketMan.Write(
                        (byte)PacketType.ContextMessage, writer1, true);
                    return base.Accept(mouseClick);
                }

                if (!GameInfo.Singleton.SurvivalInfo.KeepSkipToLevelOnRestart)
                {
                    GameInfo.Singleton.SurvivalInfo.SkipToLevel = null;
                }

                // In other survival modes the dimension skip opens only if the selected hero's
                // crystal total reaches the dimension skip power level's requirement. Otherwise
                // the code falls through to LaunchGame below.
                GamePlayerInfo player = PlayerManager.Singleton.NetworkedHostPlayer as GamePlayerInfo;
                SaveGame save = PlayerManager.Singleton.NetworkedHostPlayer.Save as SaveGame;
                Assert.Throw(save != null, "No save");
                if (save != null)
                {
                    // The hero is indexed by the host player's selected character.
                    HeroInfo hero = save.Heroes[(int)player.SelectedCharacter];
                    Assert.Throw(hero != null, "No hero");
                    if (hero != null)
                    {
                        // For example, a total of 120 against a requirement of 100 unlocks the
                        // skip menu, while 90 launches the game directly.
                        int crystalTotal = hero.GetSurvivalCrystalTotal();

                        SurvivalPowerLevelStats unlockStats = SurvivalPowerLevelList.Singleton.Items.Find(x =>
                            x.Type == SurvivalPowerLevelUnlockType.DimensionSkip);
                        Assert.Throw(unlockStats != null, "No dimension skip power");
                        if (unlockStats != null)
                        {
                            var isUnlocked = crystalTotal >= unlockStats.CrystalRequirement;
                            if (isUnlocked)
                            {
                                // The local menu is given at least 1 even when no survival level
                                // has been reached; clients are sent the save's raw highest level.
                                _dimensionSkip.Show(Math.Max(1, save.HighestSurvivalLevel));
                                _nextState = States.DimensionSkip;
                                _fsm.ChangeState((byte) States.FadeToSection);
                                
                                var writer =
                                    _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GoToDimensionSkip);
                                writer.Write(save.HighestSurvivalLevel);
                                NetworkManagerBase.Singleton.PacketMan.Write(
                                    (byte)PacketType.ContextMessage, writer, true);
                                return base.Accept(mouseClick);
                            }
                        }
                    }
                }
            }

            LaunchGame();
            return base.Accept(mouseClick);
        }

        return false;
    }
    
    public void OnDimensionSkipLevelChanged(byte level)
    {
        // Sent by the host while the skip menu is open; clients apply it in the
        // DimensionLevelChanged arm of ReadContextMessage.
        var writer = _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.DimensionLevelChanged);
        writer.Write(level);
        NetworkManagerBase.Singleton.PacketMan.Write(
            (byte)PacketType.ContextMessage, writer, true);
    }

    #region LaunchGame
    void LaunchGame()
    {
        // A story save with any level info goes to the world map instead of the first stage. This
        // needs at least one player and a host save of type SaveGame.
        bool savecontainsprogress = false; 
        if(PlayerManager.Singleton.Players.Count > 0)
        {
            SaveGame save = PlayerManager.Singleton.NetworkedHostPlayer.Save as SaveGame;
            if(save != null)
            {
                savecontainsprogress = save.LevelsInfo.Count > 0;
            }
        }

        // Each branch switches context locally and then sends clients the matching message, so
        // they make the same transition.
        if (GameInfo.Singleton.GameMode == GameMode.Survival)
        {
            // The survival story intro is played only when GameInfo says it has not been seen yet.
            bool playIntro = !GameInfo.Singleton.HasSeenSurvivalIntro;
            StartSurvival(playIntro);

            // Sends the dimension name after StartSurvival, so it is the dimension that
            // StartSurvival left current.
            var writer5 = _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GoToSurvival);
            writer5.Write(GameInfo.Singleton.SurvivalInfo.CurrentDimension.Name);
            writer5.Write(playIntro);
            NetworkManagerBase.Singleton.PacketMan.Write(
                (byte)PacketType.ContextMessage, writer5, true);
        }
        // If we have loaded a save, make sure to go to the WorldMap.
        else if (savecontainsprogress && GameInfo.Singleton.GameMode == GameMode.Story)
        {
            // Clients are told with the container's Custom message type, which has no payload.
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 1f, Color.Black, false, true);
            
            var writer2 = _charContainer.CreateContextMessage(CharacterSelectionContextMessage.Custom);
            NetworkManagerBase.Singleton.PacketMan.Write(
                (byte)PacketType.ContextMessage, writer2, true);
        }
        else
        {
            // Everything else, including arcade and story without progress, starts the first
            // stage.
            string path = GameSettings.Singleton.FirstStageName;
            StartLevel(path);

            var writer = _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GoToLevel);
            writer.Write(path);
            NetworkManagerBase.Singleton.PacketMan.Write(
                (byte)PacketType.ContextMessage, writer, true);
        }
    }

    private void StartLevel(string path)
    {
        // Uses the local host's save. Only story mode records the stage as last played, but any
        // save is re-enabled and asked to save.
        var save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
        if (save != null)
        {
            // We can only properly save a singleplayer save.
            if (GameInfo.Singleton.GameMode == GameMode.Story)
            {
                save.LastStagePlayed = path;
            }
            save.SaveDisabled = false;
            save.RequestSave = true;
        }
        
        // The stage data comes from the stage list by name and becomes the current stage.
        StageData stageData = StageList.Singleton.GetStageDataByName(path);
        GameInfo.Singleton.CurrentStageData = stageData;

        // The story intro cutscene always plays first; the cutscene context then opens the stage
        // context.
        CutsceneContext.NextContext = typeof(Stage).AssemblyQualifiedName;

        CutsceneContext.CutscenesToLoad = new string[]
        {
            @"Cutscenes\StoryIntro"
        };
        ContextManager.Singleton.SwitchToContext(typeof(CutsceneContext).AssemblyQualifiedName, 1f, Color.Black, false, true);
    }

    private void StartSurvival(bool playIntro, string dimensionName = null)
    {
        // GameInfo's survival state is started before the dimension is overridden, so a client's
        // received dimension is the one that stays current.
        GameInfo.Singleton.StartSurvival();
        if (dimensionName != null)
        {
            GameInfo.Singleton.SurvivalInfo.CurrentDimension =
                SurvivalDimensionList.Singleton.GetDimensionByName(dimensionName);
        }

        // With the intro, the cutscene context runs first and then opens the survival context;
        // without it, survival opens straight away.
        if (playIntro)
        {
            CutsceneContext.NextContext = typeof(SurvivalContext).AssemblyQualifiedName;
            CutsceneContext.CutscenesToLoad = new[] { @"Cutscenes\SurvivalStoryIntro" };
            ContextManager.Singleton.SwitchToContext(typeof(CutsceneContext).AssemblyQualifiedName, 1f, Color.Black, false, true);
        }
        else
        {
            ContextManager.Singleton.SwitchToContext(typeof(SurvivalContext).AssemblyQualifiedName, 1f, Color.Black, false, true);
        }
    }

    #endregion

    #region States

    public void StateIntro(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Entering Intro restarts the animation from the start and resets the dimension
                // skip menu's controller.
                _currentIntroState = IntroAnimStates.NotStarted; 
                _dimensionSkip.ResetController();
                break;
            case FSM.StateStep.Tick:
                // Once UpdateIntro reaches Done the state moves to Select.
                UpdateIntro(deltaTime);
                if (_currentIntroState == IntroAnimStates.Done)
                {
                    _fsm.ChangeState((byte) States.Select);
                }
                
                break;
        }
    }
    
    public void StateSelect(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Any state entered after the intro marks it Done so that DisableInput does not
                // block input.
                _currentIntroState = IntroAnimStates.Done;
                break;
            case FSM.StateStep.Tick:
                
                if (!DisableInput)
                {
                    ulong ulControllerIndex = 0;
                    ParisInputType input;
                    
                    // Start is checked first, then A. A touch press ends this tick, so touch never
                    // adds a player and also skips the LB check below.
                    input = InputManagerBase.Singleton.SomeonePressedStart(false, out ulControllerIndex);
                    if (input == ParisInputType.None)
                    {
                        input = InputManagerBase.Singleton.SomeonePressedA(false, true, out ulControllerIndex);;
                    }

                    if (input == ParisInputType.Touch)
                    {
                        break;
                    }
                    else if (input != ParisInputType.None &&
                                                             !PlayerManager.Singleton.ControllerAlreadyUsed(input, ulControllerIndex) &&
                                                                     PlayerManager.Singleton.GetPlayerCount() < GameInfo.Singleton.CurrentMaxPlayerAllowed)
                    {
                        // A new player is added only for an unused controller and only while the
                        // player count is below the current limit.
                        PlayerManager.Singleton.AddPlayer(input, ulControllerIndex, false);
                    }

                    // LB steps the player limit through ChangeMaxPlayersNumber, just as the touch
                    // max-players button does.
                    if (_menu.Controller != null && _menu.Controller.IsJustTriggered(_menu.Controller.MenuActionLB))
                    {
                        ChangeMaxPlayersNumber();
                    }
                }
                break;
        }
    }

    private void ChangeMaxPlayersNumber()
    {
        if (_maxPlayersButton.Visible || _maxPlayersButtonTouch.Visible)
        {
            // Acts only while a max-players control is showing. It lowers the limit by the
            // configured decrement and wraps back to the engine maximum when the result drops
            // below 2 or below the players already joined.
            int newLimit = GameInfo.Singleton.CurrentMaxPlayerAllowed - GameSettings.Singleton.MaxCharacterAllowedDecrement;
            if (newLimit < 2)
            {
                newLimit = EngineSettings.Singleton.MaxPlayers;
            }
            
            // With a maximum of 4, a decrement of 1 and three players joined, a limit of 3 would
            // go to 2. That is under the player count, so the limit returns to 4.
            if (newLimit < PlayerManager.Singleton.GetPlayerCount())
            {
                // Could not decrement anymore => return back to maximum.
                newLimit = EngineSettings.Singleton.MaxPlayers;
            }

            // If wrapping leaves the limit unchanged, nothing is sent or redrawn.
            if (newLimit != GameInfo.Singleton.CurrentMaxPlayerAllowed)
            {
                SetMaxPlayerAllowed(newLimit);

                _maxPlayersButton.OverrideString = string.Format(LocManager.Singleton.GetString("mnuMaxPlayersAllowed"),
                    GameInfo.Singleton.CurrentMaxPlayerAllowed);
                // The touch button's textures are chosen by limit: PartyN, plus a p suffix for the
                // pressed image.
                _maxPlayersButtonTouch.BackgroundTexturePath = "HUD\\Mobile\\Party" + newLimit;
                _maxPlayersButtonTouch.BackgroundPressedTexturePath = "HUD\\Mobile\\Party" + newLimit + "p";
            }
        }
    }

    #endregion

    #region WaitingForPlayer
    void StartFindPlayers()
    {
        // Builds a single rule matching the online presence for story, arcade or survival; for any
        // other mode the list stays empty.
        List<NetworkFindRules> rules = new List<NetworkFindRules>();

        switch (GameInfo.Singleton.GameMode)
        {
            case GameMode.Arcade:
            {
                rules.Add(new NetworkFindRules("ONLINEGAMEPRESENCE", ((byte) OnlineGamePresence.Arcade),
                    NetworkFindComparion.Equal));
                break;
            }
            case GameMode.Story:
            {
                rules.Add(new NetworkFindRules("ONLINEGAMEPRESENCE",((byte) OnlineGamePresence.Stage),
                    NetworkFindComparion.Equal));
                break;
            }
            case GameMode.Survival:
            {
                rules.Add(new NetworkFindRules("ONLINEGAMEPRESENCE", ((byte) OnlineGamePresence.Survival),
                    NetworkFindComparion.Equal));
                break;
            }
        }

        // The search runs through the multiplayer dashboard with these rules.
        GameContextManager.Singleton.MultiDash.StartSearch(rules, null);
    }
    public void StateWaitingForPlayers(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _currentIntroState = IntroAnimStates.Done;

                _waitingForPlayers.Visible = true;
                break;
            case FSM.StateStep.Tick:
            
                // While waiting, the host launches only when the lobby holds the engine's maximum
                // player count and everyone is ready.
                if (NetworkManagerBase.Singleton.IsHost && 
                    PlayerManager.Singleton.GetPlayerCount() == EngineSettings.Singleton.MaxPlayers && 
                    GameInfo.Singleton.EveryoneReady())
                {
                    LaunchGame();
                }
                break;
            case FSM.StateStep.Destructor:

                // The waiting notice is shown only while in this state.
                _waitingForPlayers.Visible = false;

                break;
        }
    }
    #endregion

    #region Fade to section
    public void StateFadeToSection(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            // Container input is off for the whole fade, and the fade out runs for 0.5.
            case FSM.StateStep.Constructor:
                _charContainer.SetInputEnabled(false);
                ContextManager.Singleton.RequestFadeOut(0.5f, Color.Black);
                _localTimer = 0;
                break;
            case FSM.StateStep.Tick:
                // When the screen is faded out, the dimension skip menu is made visible if it is
                // the next state, and a 0.5 fade in starts. When fully faded in, the machine
                // enters _nextState.
                if (ContextManager.Singleton.Fadestate == FadeState.FadedOut)
                {
                    _dimensionSkipVisible = _nextState == States.DimensionSkip;
                    ContextManager.Singleton.RequestFadeIn(0.5f);
                }
                else if (ContextManager.Singleton.Fadestate == FadeState.FadedIn)
                {
                    _fsm.ChangeState((byte) _nextState);
                }
                break;
            case FSM.StateStep.Render:
                // Draws the skip menu during the fade in, so it appears as the black fades away.
                if (_dimensionSkipVisible)
                {
                    _dimensionSkip.Render();
                }

                break;
            case FSM.StateStep.Destructor:
                // Input is turned back on here; the next state, such as DimensionSkip, may turn it
                // off again in its own constructor.
                _charContainer.SetInputEnabled(true);
                break;
        }
    }
    #endregion
    
    #region Dimension Skip
    public void StateDimensionSkip(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _charContainer.SetInputEnabled(false);
                break;
            case FSM.StateStep.Tick:
                // The skip menu runs on its own tick. Once it reports Hidden, the game launches
                // through the same LaunchGame path as Accept.
                _dimensionSkip.Tick(deltaTime);

                if (_dimensionSkip.Hidden)
                {
                    LaunchGame();
                }
                break;
            case FSM.StateStep.Render:
                _dimensionSkip.Render();
                break;
            case FSM.StateStep.Destructor:
                _charContainer.SetInputEnabled(true);
                break;
        }
    }
    #endregion
}
