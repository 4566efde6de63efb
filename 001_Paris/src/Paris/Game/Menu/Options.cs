/*
 * Builds and runs the options screen. SetupOptions fills a shared SelectionMenuControl with option
 * rows. Each row starts at a position read from the audio manager, the localisation manager or the
 * static save settings, and gets a change handler. Each handler turns the row's option index back
 * into a setting, pushes it to the live subsystem, usually plays the select sound, and sets
 * HaveChanged. Init must run before SetupOptions, and SetupOptions before
 * RefreshVoiceOverLanguages, Show or UpdateUIValues, because each step uses what the earlier one
 * loaded or created. On/off rows use index 0 for on and 1 for off throughout.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Menu.Control;
using CalteRia.Scene;
using CalteRia.System.AssetPacks;
using CalteRia.System.Localisation;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paris.Game.Menu
{
  /// <summary>
  /// Holds no settings of its own: every row reads from and writes to singletons and
  /// SettingsSaveGame statics, so the same instance can rebuild the list for either menu scheme
  /// through SetupOptions.
  /// </summary>
  public class Options
  {
    /// <summary>
    /// Matches the option positions RefreshVoiceOverLanguages builds for the voice-over row:
    /// English at index 0 and the asset-pack language, when one exists, at index 1.
    /// </summary>
    public enum VoiceOverLanguageSetting
    {
      English,
      AssetPack
    }

    /// <summary>
    /// Same order as the three options added to the button display row, so a stored
    /// StaticButtonDisplayType of 1 means PlayStation.
    /// </summary>
    public enum ButtonDisplayTypes
    {
      Xbox,
      PlayStation,
      Switch,
    }

    /// <summary>
    /// MainMenu adds the music track, classic palette, customise-controls, reset and help rows;
    /// PauseMenu builds only the rows both schemes share.
    /// </summary>
    public enum MenuSchemes
    {
      MainMenu,
      PauseMenu
    }

    /// <summary>
    /// Kept by SetupOptions so RefreshVoiceOverLanguages can later insert or remove the voice-over
    /// language row in the same list.
    /// </summary>
    private SelectionMenuControl _selectionControl = null;

    private Game.Menu.Control.OptionSelectionItem _windowMode;
    private Game.Menu.Control.OptionSelectionItem _resolutionScale;
    private Game.Menu.Control.OptionSelectionItem _vsync;
    private Game.Menu.Control.OptionSelectionItem _displayFilter;
    private Game.Menu.Control.OptionSelectionItem _languageOpt;
    private Game.Menu.Control.OptionSelectionItem _musicTracks;

    private Game.Menu.Control.OptionSelectionItem _masterVolume;
    private Game.Menu.Control.OptionSelectionItem _musicVolume;
    private Game.Menu.Control.OptionSelectionItem _soundVolume;
    private Game.Menu.Control.OptionSelectionItem _voiceOverVolume;
    private Game.Menu.Control.OptionSelectionItem _voiceOverLanguage;
    private Game.Menu.Control.OptionSelectionItem _sprintOnAnalogFlick;
    private Game.Menu.Control.OptionSelectionItem _autoBackAttack;
    private Game.Menu.Control.OptionSelectionItem _vibration;
    private Game.Menu.Control.OptionSelectionItem _grabEscapeType;
    private Game.Menu.Control.OptionSelectionItem _shaking;
    private Game.Menu.Control.OptionSelectionItem _forcePalette;
    private Game.Menu.Control.OptionSelectionItem _buttonDisplayType;

    private TextSelectionItem _buttonConfig;
    private TextSelectionItem _resetToDefaults;
    private TextSelectionItem _technicalHelp;
    private TextSelectionItem _back;

    private Texture2D _arrowLeftTexture;
    private Texture2D _arrowRightTexture;

    private Texture2D _arrowLeftTextureTouch;
    private Texture2D _arrowRightTextureTouch;

    /// <summary>
    /// Set to true by every change handler, by WindowModeChangedExternally and by ResetToDefaults;
    /// nothing in this class sets it back to false, so clearing it is left to whoever reads it.
    /// </summary>
    public bool HaveChanged { get; set; }
    /// <summary>
    /// Captured from the renderer in Init and updated after each display mode change, so it holds
    /// the mode last applied through this menu.
    /// </summary>
    public WindowDisplayMode PreviousDisplayMode { get; set; }

    /// <summary>
    /// When set, VibrationChanged sends a test rumble to this controller; when null that rumble is
    /// skipped.
    /// </summary>
    public MenuController CurrentController { get; set; }

    /// <summary>
    /// Forwarded from the customise-controls and reset rows; the reset row does not call
    /// ResetToDefaults itself, so the owner of these callbacks decides whether to.
    /// </summary>
    public Action<SelectionItem> ButtonConfigSelected { get; set; }
    public Action<SelectionItem> ResetToDefaultsSelected { get; set; }
    public Action<SelectionItem> BackToMainSelected { get; set; }

    public void Init()
    {
      PreviousDisplayMode = Renderer.Singleton.DisplayMode;

      // Loaded once here and copied into every row by AddOptionsItem, so Init has to run before
      // SetupOptions or the rows receive null arrow textures.
      _arrowLeftTexture = GameContextManager.Singleton.LoadContent<Texture2D>(@"HUD\ArrowLeft");
      _arrowRightTexture = GameContextManager.Singleton.LoadContent<Texture2D>(@"HUD\ArrowRight");

      _arrowLeftTextureTouch = GameContextManager.Singleton.LoadContent<Texture2D>(@"HUD\Mobile\OptionLeftS");
      _arrowRightTextureTouch = GameContextManager.Singleton.LoadContent<Texture2D>(@"HUD\Mobile\OptionRightS");
    }

    public void Tick(float deltaTime)
    { }

    /// <summary>
    /// Creates a row with the shared menu fonts, colours, black outlines and both arrow texture
    /// pairs, appends it to the list and returns it cast back from what Add returns; rows appear on
    /// screen in the order this is called.
    /// </summary>
    private Control.OptionSelectionItem AddOptionsItem(SelectionMenuControl selectionControl, LocID locID)
    {
      var item = (Control.OptionSelectionItem)selectionControl.Add(new Control.OptionSelectionItem(
        locID,
        MainMenu.MENU_SELECTED_FONT,
        340,
        GameColors.TextSelected,
        GameColors.TextDeselected,
        GameColors.TextDisabled)
      {
        UnselectedFont = MainMenu.MENU_UNSELECTED_FONT,
        DisabledFont = MainMenu.MENU_DISABLED_FONT,
        ArrowLeftTexture = _arrowLeftTexture,
        ArrowRightTexture = _arrowRightTexture,
        ArrowLeftColor = GameColors.ArrowLeftColor,
        ArrowRightColor = GameColors.ArrowRightColor,
        OutlineSelectedColor = Color.Black,
        OutlineUnselectedColor = Color.Black,
        OutlineDisabledColor = Color.Black,
        ArrowLeftTextureTouch = _arrowLeftTextureTouch,
        ArrowRightTextureTouch = _arrowRightTextureTouch,
        ShowArrows = true
      });

      return item;
    }

    public void SetupOptions(MenuSchemes menuScheme, SelectionMenuControl selectionControl)
    {
      var renderer = Renderer.Singleton;

      _selectionControl = selectionControl;
      // Clearing first means each SetupOptions call rebuilds the list from scratch rather than
      // appending a second copy of every row.
      selectionControl.Clear();

      _languageOpt = AddOptionsItem(selectionControl, new LocID("mnuLanguage"));
      // One option per entry of LanguageList, so the option index equals the language index and
      // CurrentLanguage can be assigned to Value directly.
      foreach (var item in LocManager.Singleton.LanguageList)
      {
        _languageOpt.AddOption(item.LanguageName);
      }
      _languageOpt.Value = LocManager.Singleton.CurrentLanguage;
      _languageOpt.OptionChangedCallback = LanguageChanged;

      if (menuScheme == MenuSchemes.MainMenu)
      {
        _musicTracks = AddOptionsItem(selectionControl, new LocID("optnTrackSelection"));
        _musicTracks.AddOption(new LocID("optnTrackOriginal"));
        _musicTracks.AddOption(new LocID("optnTrackRemix"));
        _musicTracks.Value = SettingsSaveGame.StaticTrackSelection;
        _musicTracks.OptionChangedCallback = TrackSelectionChanged;
      }

      _masterVolume = AddOptionsItem(selectionControl, new LocID("optnMasterVolume"));
      _musicVolume = AddOptionsItem(selectionControl, new LocID("mnuMusicVolume"));
      _soundVolume = AddOptionsItem(selectionControl, new LocID("mnuSoundVolume"));
      _voiceOverVolume = AddOptionsItem(selectionControl, new LocID("mnuVoiceOverVolume"));
      // Twenty-one options, 0 to 100 in steps of 5; option index times 5 is the percentage shown.
      for (int i = 0; i <= 100; i += 5)
      {
        _masterVolume.AddOption(i.ToString());
        _musicVolume.AddOption(i.ToString());
        _soundVolume.AddOption(i.ToString());
        _voiceOverVolume.AddOption(i.ToString());
      }

      // Volume to index is ceil(volume * 100) / 5 with integer division. For 0.73: ceil(73) = 73,
      // 73 / 5 = 14, which shows 70. Rounding up first stops a 0.7 that multiplies to 69.99999
      // from truncating to 69 and landing on index 13 (65).
      _masterVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.MasterVolume * 100f) / 5;
      _musicVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.MusicVolume * 100f) / 5;
      _soundVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.SoundVolume * 100f) / 5;
      _voiceOverVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.VoiceOverVolume * 100f) / 5;

      _masterVolume.OptionChangedCallback = MasterVolumeChanged;
      _musicVolume.OptionChangedCallback = MusicVolumeChanged;
      _soundVolume.OptionChangedCallback = SoundVolumeChanged;
      _voiceOverVolume.OptionChangedCallback = VoiceVolumeChanged;

      _masterVolume.ValuesWrapAround = false;
      _musicVolume.ValuesWrapAround = false;
      _soundVolume.ValuesWrapAround = false;
      _voiceOverVolume.ValuesWrapAround = false;

      // Added like the other rows, then RefreshVoiceOverLanguages fills its options and removes it
      // again when the current language has no voice-over pack, except in editor mode, which
      // returns before that check. _voiceOverVolume must already be in the list because
      // re-insertion goes just after it.
      _voiceOverLanguage = AddOptionsItem(selectionControl, new LocID("mnuVoiceOverLanguage"));
      RefreshVoiceOverLanguages();
      _voiceOverLanguage.OptionChangedCallback = VoiceOverLanguageChanged;

      _masterVolume.CanAccept = false;
      _musicVolume.CanAccept = false;
      _soundVolume.CanAccept = false;
      _voiceOverVolume.CanAccept = false;

      _grabEscapeType = AddOptionsItem(selectionControl, new LocID("optnGrabEscapeType"));
      _grabEscapeType.AddOption(new LocID("optnMashButton"));
      _grabEscapeType.AddOption(new LocID("optnHoldButton"));
      // True selects index 0, the mash-button option; false selects hold-button.
      _grabEscapeType.Value = SettingsSaveGame.StaticGrabEscapeType ? 0 : 1;
      _grabEscapeType.OptionChangedCallback = GrabEscapeTypChanged;
      _grabEscapeType.CanAccept = false;

      _shaking = AddOptionsItem(selectionControl, new LocID("optnShakingEffects"));
      _shaking.AddOption(new LocID("mnuOn"));
      _shaking.AddOption(new LocID("mnuOff"));
      _shaking.Value = SettingsSaveGame.StaticShakingEnabled ? 0 : 1;
      _shaking.OptionChangedCallback = ShakingChanged;
      _shaking.CanAccept = false;

      if (menuScheme == MenuSchemes.MainMenu)
      {
        _forcePalette = AddOptionsItem(selectionControl, new LocID("optnForcePalette"));
        _forcePalette.AddOption(new LocID("mnuOn"));
        _forcePalette.AddOption(new LocID("mnuOff"));
        _forcePalette.Value = SettingsSaveGame.StaticForceClassicPalette ? 0 : 1;
        _forcePalette.OptionChangedCallback = ForceClassicPaletteChanged;
      }

      _sprintOnAnalogFlick = AddOptionsItem(selectionControl, new LocID("mnuSprintOnAnalogFlick"));
      _sprintOnAnalogFlick.AddOption(new LocID("mnuOn"));
      _sprintOnAnalogFlick.AddOption(new LocID("mnuOff"));
      _sprintOnAnalogFlick.Value = SettingsSaveGame.StaticSprintOnAnalogFlick ? 0 : 1;
      _sprintOnAnalogFlick.OptionChangedCallback = SprintOnAnalogFlickChanged;
      _sprintOnAnalogFlick.CanAccept = false;

      _autoBackAttack = AddOptionsItem(selectionControl, new LocID("mnuAutoBackAttack"));
      _autoBackAttack.AddOption(new LocID("mnuOn"));
      _autoBackAttack.AddOption(new LocID("mnuOff"));
      _autoBackAttack.Value = SettingsSaveGame.StaticAutoBackAttack ? 0 : 1;
      _autoBackAttack.OptionChangedCallback = AutoBackAttackChanged;
      _autoBackAttack.CanAccept = false;

      _displayFilter = AddOptionsItem(selectionControl, new LocID("optnDisplayFilter"));
      _displayFilter.AddOption(new LocID("mnuOff"));
      _displayFilter.AddOption(new LocID("optnDisplayFilterCRT"));
      _displayFilter.AddOption(new LocID("optnDisplayFilterCRTCurve"));
      _displayFilter.AddOption(new LocID("optnDisplayFilterVCR"));
      // The stored filter type is the option index: 0 off, 1 CRT, 2 curved CRT, 3 VCR, in the
      // order added above.
      _displayFilter.Value = SettingsSaveGame.StaticDisplayFilterType;
      _displayFilter.OptionChangedCallback = DisplayFilterChanged;

      _buttonDisplayType = AddOptionsItem(selectionControl, new LocID("mnuButtonDisplay"));
      // Literal names rather than localisation IDs, added in ButtonDisplayTypes order so index and
      // enum value agree.
      _buttonDisplayType.AddOption(@"Xbox");
      _buttonDisplayType.AddOption(@"PlayStation");
      _buttonDisplayType.AddOption(@"Switch");
      _buttonDisplayType.Value = SettingsSaveGame.StaticButtonDisplayType;
      _buttonDisplayType.OptionChangedCallback = ButtonDisplayChanged;

      if (menuScheme == MenuSchemes.MainMenu)
      {
        // Built with AddOptionsItem, so this row gets the arrow styling although no options are
        // added to it; selecting it only forwards to ButtonConfigSelected.
        _buttonConfig = AddOptionsItem(selectionControl, new LocID("mnuCustomizeControls"));
        _buttonConfig.SelectCallback = (item) =>
        {
          ButtonConfigSelected?.Invoke(item);
        };

        // Plain text row without option arrows; selecting it only forwards to
        // ResetToDefaultsSelected.
        _resetToDefaults = (TextSelectionItem)selectionControl.Add(new TextSelectionItem(
          new LocID("mnuResetToDefaults"),
          MainMenu.MENU_SELECTED_FONT,
          GameColors.TextSelected,
          GameColors.TextDeselected,
          GameColors.TextDisabled,
          false)
        {
          UnselectedFont = MainMenu.MENU_UNSELECTED_FONT,
          DisabledFont = MainMenu.MENU_DISABLED_FONT,
          OutlineSelectedColor = Color.Black,
          OutlineUnselectedColor = Color.Black,
          OutlineDisabledColor = Color.Black,
        });
        _resetToDefaults.SelectCallback = (item) =>
        {
          ResetToDefaultsSelected?.Invoke(item);
        };

        _technicalHelp = (TextSelectionItem)selectionControl.Add(new TextSelectionItem(
          new LocID("mnuHelpshift"),
          MainMenu.MENU_SELECTED_FONT,
          GameColors.TextSelected,
          GameColors.TextDeselected,
          GameColors.TextDisabled,
          false)
        {
          UnselectedFont = MainMenu.MENU_UNSELECTED_FONT,
          DisabledFont = MainMenu.MENU_DISABLED_FONT,
          OutlineSelectedColor = Color.Black,
          OutlineUnselectedColor = Color.Black,
          OutlineDisabledColor = Color.Black,
        });
        // Help is handled here directly instead of through an owner callback.
        _technicalHelp.SelectCallback = (item) =>
        {
          Paris.ShowHelpshiftFAQ(true);
        };
      }
    }

    /// <summary>
    /// Rebuilds the voice-over row for the current text language. Options are cleared and English
    /// added first, so index 0 is English on every call. In editor mode it returns there, leaving
    /// the row's Value and its place in the list untouched.
    /// </summary>
    public void RefreshVoiceOverLanguages()
    {
      var langName = LocManager.Singleton.VoiceOverLanguageName;
      _voiceOverLanguage.ClearOptions();
      _voiceOverLanguage.AddOption("English");

      if (GameContextManager.Singleton.EditorMode)
        return;

      bool foundPack = false;
      // A pack counts only if at least one of its items has an original path under Audio\SFX\VO\;
      // a pack with no such item leaves the row with English alone.
      AssetPack pack = AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageCodeName);
      if (pack != null)
      {
        foreach (var item in pack.Items)
        {
          if (item.OriginalPath.StartsWith(@"Audio\SFX\VO\"))
          {
            foundPack = true;
            break;
          }
        }
      }

      // Reset to English before the pack check, so an index from the previous option list does not
      // outlive ClearOptions.
      _voiceOverLanguage.Value = 0;
      if (foundPack)
      {
        LocManager.LanguageInfo li = pack.Language.GetInfo();
        _voiceOverLanguage.AddOption(li.LanguageName);

        // langName was read before ClearOptions; matching either the pack's primary or secondary
        // language ID selects the pack option. LanguageChanged stores pack.Language.ID just before
        // calling here, so after a language switch the pack voice is selected.
        if (langName == pack.Language.ID || langName == pack.Language2.ID)
        {
          _voiceOverLanguage.Value = 1;
        }
      }

      // The row is shown only when a voice pack exists: it is re-inserted right after the
      // voice-over volume row when missing, or removed when no pack was found.
      bool currentlyDisplayed = _selectionControl.Items.Contains(_voiceOverLanguage);
      if (foundPack && !currentlyDisplayed)
      {
        _selectionControl.Add(_voiceOverLanguage, _selectionControl.Items.IndexOf(_voiceOverVolume) + 1);
      }
      else if (!foundPack && currentlyDisplayed)
      {
        _selectionControl.Remove(_voiceOverLanguage);
      }
    }

    /// <summary>
    /// A touch controller hides the button display row; a null controller leaves it shown.
    /// RefreshPositioning runs after the Hidden change so the layout reflects it.
    /// </summary>
    public void Show(MenuController controller, SelectionMenuControl selectionControl)
    {
      // Only show the change button display control if we aren't using a controller that has a specific button layout
      _buttonDisplayType.Hidden = controller != null ? controller.GetControllerType() == ParisInputType.Touch : false;
      selectionControl.RefreshPositioning();
    }

    /// <summary>
    /// Syncs the window mode row and its paired scale row, held in _windowMode.Tag, after the mode
    /// changed outside this menu. Renderer scale is 1-based and the row index 0-based:
    /// WindowedGameScale 3 shows as index 2. Outside windowed mode the scale row is disabled and
    /// the resolution row shows the device resolution, such as 1920x1080, in place of its option
    /// text.
    /// </summary>
    public void WindowModeChangedExternally()
    {
      var renderer = Renderer.Singleton;

      _windowMode.Value = (int)renderer.DisplayMode;
      if (renderer.DisplayMode == WindowDisplayMode.Windowed)
      {
        ((Control.OptionSelectionItem)_windowMode.Tag).Value = ((int)Renderer.Singleton.WindowedGameScale - 1);
      }
      ((Control.OptionSelectionItem)_windowMode.Tag).Disabled = renderer.DisplayMode != WindowDisplayMode.Windowed;

      _resolutionScale.ValueOverride = renderer.DisplayMode == WindowDisplayMode.Windowed ? "" : string.Format("{0}x{1}", (int)renderer.DeviceResolution.X, (int)renderer.DeviceResolution.Y);
      PreviousDisplayMode = Renderer.Singleton.DisplayMode;

      HaveChanged = true;
    }

    public void VSyncChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;
      // Index 0 means on; the save then copies the renderer's property rather than the index.
      Renderer.Singleton.VSync = item.Value == 0;

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      SettingsSaveGame.StaticVSync = Renderer.Singleton.VSync;

      HaveChanged = true;
    }

    /// <summary>
    /// Order matters: while still windowed, the scale row's choice is stored in WindowedGameScale
    /// before the mode switches, so leaving windowed mode keeps that scale. item.Value is cast
    /// straight to WindowDisplayMode, so the row's options must follow the enum order. After the
    /// switch the scale row is reloaded from the renderer when windowed and disabled otherwise.
    /// </summary>
    public void WindowModeChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;
      var renderer = Renderer.Singleton;

      if (renderer.DisplayMode == WindowDisplayMode.Windowed)
      {
        renderer.WindowedGameScale = ((Control.OptionSelectionItem)item.Tag).Value + 1;
      }

      renderer.DisplayMode = (WindowDisplayMode)item.Value;

      if (renderer.DisplayMode == WindowDisplayMode.Windowed)
      {
        ((Control.OptionSelectionItem)item.Tag).Value = (int)renderer.WindowedGameScale - 1;
      }
      ((Control.OptionSelectionItem)item.Tag).Disabled = renderer.DisplayMode != WindowDisplayMode.Windowed;

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      _resolutionScale.ValueOverride = renderer.DisplayMode == WindowDisplayMode.Windowed ? "" : string.Format("{0}x{1}", (int)renderer.DeviceResolution.X, (int)renderer.DeviceResolution.Y);
      PreviousDisplayMode = Renderer.Singleton.DisplayMode;

      HaveChanged = true;
    }

    public void ResolutionScaleChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;
      var renderer = Renderer.Singleton;

      // Index 1 gives scale 2; with a 400x240 game resolution the back buffer becomes 800x480.
      renderer.WindowedGameScale = item.Value + 1;
      renderer.GameScale = renderer.WindowedGameScale;

      renderer.GraphicsMgr.PreferredBackBufferWidth = (int)(EngineSettings.Singleton.GameResolution.X * renderer.GameScale);
      renderer.GraphicsMgr.PreferredBackBufferHeight = (int)(EngineSettings.Singleton.GameResolution.Y * renderer.GameScale);
      // ApplyChanges resizes the back buffer before SetViewport, so the viewport is computed for
      // the new size.
      renderer.GraphicsMgr.ApplyChanges();
      renderer.SetViewport();

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void MasterVolumeChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      // Index to volume: 14 * 5 / 100 = 0.7. The float literals keep the division from truncating
      // to 0.
      AudioManager.Singleton.MasterVolume = item.Value * 5f / 100f;

      HaveChanged = true;
    }

    public void MusicVolumeChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      AudioManager.Singleton.MusicVolume = item.Value * 5f / 100f;

      HaveChanged = true;
    }

    public void SoundVolumeChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      AudioManager.Singleton.SoundVolume = item.Value * 5f / 100f;

      // Only the sound row plays the select sound, so it is heard at the new level; the master,
      // music and voice rows stay silent.
      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void VoiceVolumeChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      // item.Value * 5 is integer arithmetic, but dividing by 100f makes the result float, giving
      // the same 0.7 for index 14.
      AudioManager.Singleton.VoiceOverVolume = (item.Value * 5) / 100f;

      HaveChanged = true;
    }

    public void VibrationChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      // The flag is copied into all six AllowRumble slots before the test rumble, so the SetRumble
      // call below runs with the new permissions.
      SettingsSaveGame.StaticVibration = item.Value == 0;
      for (int i = 0; i < 6; i++)
      {
        InputManagerBase.Singleton.AllowRumble[i] = SettingsSaveGame.StaticVibration;
      }

      if (CurrentController != null)
      {
        InputManagerBase.Singleton.SetRumble(CurrentController.GetControllerType(), CurrentController.InputHandle, 0.8f, 0.8f, 0.2f);
      }

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void GrabEscapeTypChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      SettingsSaveGame.StaticGrabEscapeType = item.Value == 0;

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void ShakingChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      SettingsSaveGame.StaticShakingEnabled = item.Value == 0;
      // Applied to the running scene at once; with no active scene only the saved flag changes.
      if (Scene2d.Active != null)
      {
        Scene2d.Active.DisableCameraShake = !SettingsSaveGame.StaticShakingEnabled;
      }

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void ForceClassicPaletteChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      SettingsSaveGame.StaticForceClassicPalette = item.Value == 0;

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void SprintOnAnalogFlickChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      SettingsSaveGame.StaticSprintOnAnalogFlick = item.Value == 0;

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void AutoBackAttackChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      SettingsSaveGame.StaticAutoBackAttack = item.Value == 0;

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void LanguageChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      LocManager.Singleton.CurrentLanguage = item.Value;

      bool foundPack = false;
      AssetPack pack = AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageCodeName);
      if (pack != null)
      {
        foreach (var apItem in pack.Items)
        {
          if (apItem.OriginalPath.StartsWith(@"Audio\SFX\VO\"))
          {
            foundPack = true;
            break;
          }
        }
      }
      // Voice-over follows the new text language when that language has a pack with voice files,
      // and falls back to English otherwise; RefreshVoiceOverLanguages then selects index 1 or 0
      // to match.
      LocManager.Singleton.VoiceOverLanguageName = foundPack ? pack.Language.ID : "English";

      RefreshVoiceOverLanguages();

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void TrackSelectionChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      SettingsSaveGame.StaticTrackSelection = item.Value;
      // Restarts the menu music so the chosen original or remix track is heard at once; unlike
      // most handlers, no select sound plays.
      AudioManager.Singleton.PlayMusic("MISC_Menu_Loop", "MISC_Menu_Intro");

      HaveChanged = true;
    }

    public void VoiceOverLanguageChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      // Index 0 sets the name to null and index 1 stores the current text language's code name;
      // any other index leaves it unchanged. The switch reads the row field, not the passed item.
      switch (_voiceOverLanguage.Value)
      {
        case 0:
          LocManager.Singleton.VoiceOverLanguageName = null;
          break;
        case 1:
          LocManager.Singleton.VoiceOverLanguageName = LocManager.Singleton.LanguageCodeName;
          break;
      }

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void DisplayFilterChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      SettingsSaveGame.StaticDisplayFilterType = item.Value;
      GameContextManager.Singleton.ApplyDisplayFilter(SettingsSaveGame.StaticDisplayFilterType);

      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      HaveChanged = true;
    }

    public void ButtonDisplayChanged(SelectionItem selection)
    {
      var item = (Control.OptionSelectionItem)selection;

      // Written both to the save and to InputManagerBase.DisplayButtonsType; no select sound plays
      // here.
      SettingsSaveGame.StaticButtonDisplayType = item.Value;
      InputManagerBase.DisplayButtonsType = item.Value;

      HaveChanged = true;
    }

    /// <summary>
    /// Writes defaults into the subsystems and save statics first, then calls UpdateUIValues so the
    /// rows show them. Master volume 1 maps back to index 20, shown as 100.
    /// </summary>
    public void ResetToDefaults()
    {
      var renderer = Renderer.Singleton;

      AudioManager.Singleton.MasterVolume = 1f;
      AudioManager.Singleton.MusicVolume = EngineSettings.Singleton.DefaultMusicVolume;
      AudioManager.Singleton.SoundVolume = EngineSettings.Singleton.DefaultSoundVolume;
      AudioManager.Singleton.VoiceOverVolume = EngineSettings.Singleton.DefaultVoiceOverVolume;
      SettingsSaveGame.StaticVibration = false;
      SettingsSaveGame.StaticGrabEscapeType = true;
      SettingsSaveGame.StaticShakingEnabled = true;
      SettingsSaveGame.StaticForceClassicPalette = false;
      SettingsSaveGame.StaticSprintOnAnalogFlick = SettingsSaveGame.DefaultSprintOnAnalogFlick;
      SettingsSaveGame.StaticAutoBackAttack = SettingsSaveGame.DefaultAutoBackAttack;
      SettingsSaveGame.StaticDisplayFilterType = 0;
      SettingsSaveGame.StaticButtonDisplayType = 0;

      // Only the display filter needs an explicit apply call here; volumes are set on the audio
      // manager directly above.
      GameContextManager.Singleton.ApplyDisplayFilter(SettingsSaveGame.StaticDisplayFilterType);

      LocManager.Singleton.CurrentLanguage = LocManager.Singleton.DefaultLanguage;

      UpdateUIValues();

      HaveChanged = true;
    }

    /// <summary>
    /// Pushes current settings back into the rows using the same mappings as SetupOptions. It
    /// returns early when SetupOptions has not created the rows yet. _vibration is checked
    /// separately because it may be unset.
    /// </summary>
    public void UpdateUIValues()
    {
      if (_masterVolume == null)
        return;

      _masterVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.MasterVolume * 100f) / 5;
      _musicVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.MusicVolume * 100f) / 5;
      _soundVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.SoundVolume * 100f) / 5;
      _voiceOverVolume.Value = (int)Math.Ceiling(AudioManager.Singleton.VoiceOverVolume * 100f) / 5;
      if (_vibration != null)
      {
        _vibration.Value = SettingsSaveGame.StaticVibration ? 0 : 1;
      }
      _grabEscapeType.Value = SettingsSaveGame.StaticGrabEscapeType ? 0 : 1;
      _shaking.Value = SettingsSaveGame.StaticShakingEnabled ? 0 : 1;
      _forcePalette.Value = SettingsSaveGame.StaticForceClassicPalette ? 0 : 1;
      _languageOpt.Value = LocManager.Singleton.CurrentLanguage;
      _displayFilter.Value = SettingsSaveGame.StaticDisplayFilterType;
      _buttonDisplayType.Value = SettingsSaveGame.StaticButtonDisplayType;
      _autoBackAttack.Value = SettingsSaveGame.StaticAutoBackAttack ? 0 : 1;
      _sprintOnAnalogFlick.Value = SettingsSaveGame.StaticSprintOnAnalogFlick ? 0 : 1;
    }
  }
}
