/*
 * Boots and runs the game on iOS. The constructor wires up settings, input, saves and the
 * renderer, and SetDefaultDelegates hooks Tick and Render as the per-frame callbacks. Tick runs
 * start-up in stages: InitPlatform first, then StartInit once, then FinishInit on each later tick
 * until preloading and fonts are done and the saves are queued for loading; only after that does
 * it run the fixed 1/60 s simulation loop. Render draws nothing until InitPlatform is done, shows
 * a loading screen while uninitialized, and otherwise renders the current context. Both paths draw
 * into the renderer's fixed target, and EndPlatform scales that target onto the screen with filler
 * bars and touch overlays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Foundation;
using Helpshift;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Menu;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Achievements;
using CalteRia.System.AssetPacks;
using CalteRia.System.Helper;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Combat;
using Paris.Game.Controller;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.System;
using Paris.System.Input;
using UIKit;

namespace Paris
{
  public class Paris : CalteRia.CalteRia
  {
    /// <summary>
    /// Global content manager, handed to the context manager in the constructor.
    /// </summary>
    private ParisContentManager _content;
    private GameContextManager _contextManager;
    private Renderer _renderer;
    private InputManager _inputManager;
    private InputActionManager _inputActionManager;
    private bool _disposed;
    /// <summary>
    /// Scaled time not yet used by fixed steps; Tick adds each clamped frame time and removes
    /// FrameStep per step, so any remainder carries into the next tick.
    /// </summary>
    private float _frameAccumulator;

    /// <summary>
    /// Together with _initializing, drives the start-up stages in Tick: neither set means StartInit
    /// is still to run, _initializing alone means FinishInit is polling, and _initialized means the
    /// normal loop runs.
    /// </summary>
    private bool _initialized = false;
    private bool _initializing = false;
    /// <summary>
    /// Set on the first FinishInit call in which LoadFonts succeeds, so saves are requested one
    /// poll after the fonts load rather than in the same call.
    /// </summary>
    private bool _fontLoaded = false;

    /// <summary>
    /// Fixed simulation step of 1/60 s, used for input, context and player updates.
    /// </summary>
    public static readonly float FrameStep = 0.016666668f;

    public Paris()
    {
      // Assigned first, so code that reads CalteRia.CalteRia.Instance during the rest of
      // construction already finds this game.
      CalteRia.CalteRia.Instance = this;
      Helpers.PROJECT_NAME = typeof(Paris).Assembly.GetName().Name;
      // Sets the current thread to en-US formatting, so number and date conversions on this thread
      // do not depend on the device locale.
      CultureInfo culture = new CultureInfo("en-US", true);
      Thread.CurrentThread.CurrentCulture = culture;
      this.Exiting += new EventHandler<EventArgs>(Paris_Exiting);
      
      _content = new ParisContentManager(this.Services, "Content");

      _contextManager = new GameContextManager(this);
      _contextManager.GlobalContentManager = _content;

      // Engine and game settings are loaded before anything below reads them: the cutscene default
      // context, the input action sets and the save slot count all come from them.
      EngineSettings.Singleton = GlobalSettings.CreateOrLoad<EngineSettings>(EngineSettings.FILENAME) as EngineSettings;
      GameSettings.Singleton = GlobalSettings.CreateOrLoad<GameSettings>(GameSettings.FILENAME) as GameSettings;


      CutsceneContext.DefaultContext = GameSettings.Singleton.GameContextMainMenu;
      EpicHelper.Init();

      // Input
      _inputManager = new InputManager();
      _inputActionManager = new InputActionManager();
      // Action sets are loaded before Init and Reset, so both act on the configured sets.
      _inputActionManager.Load(EngineSettings.Singleton.ActionSets);
      _inputActionManager.Init();
      _inputActionManager.Reset();
      _inputManager.Init();


      // The save system is initialized before InitSaves registers saves with it.
      SaveSystemBase.Singleton.Init("Northwind Studio", "TMNT");
      InitSaves();

      // A forced start display mode replaces the saved one before the renderer is created from it.
      if (SettingsSaveGame.ForceStartDisplayMode.HasValue)
      {
        SettingsSaveGame.StartDisplayMode = SettingsSaveGame.ForceStartDisplayMode.Value;
      }

      // A ForcedScale of 0 means no forced scale, so the saved renderer scale is used; any other
      // value overrides it.
      _renderer = Renderer.CreateSingleton(this, SettingsSaveGame.StartDisplayMode, Renderer.ForcedScale == 0f ? SettingsSaveGame.StartRendererScale : Renderer.ForcedScale);

      _renderer.VSync = SettingsSaveGame.StaticVSync;

      // The mouse is hidden and marked absent, and touch is marked available, so the renderer
      // treats touch as the pointer input.
      Renderer.Singleton.IsMouseVisible = false;
      Renderer.Singleton.HasNoMouse = true;

      Renderer.Singleton.HasTouch = true;

      // Player authentication is started only when the player is not already signed in.
      if (!iOSServices.IsSignedIn) iOSServices.AuthPlayer();


      // Gives the framework the game's own Type objects for player info, save game, local and
      // network controllers, damage info and attack result.
      PlayerManager.PlayerInfoType = typeof(GamePlayerInfo);
      PlayerManager.SaveGameType = typeof(SaveGame);
      PlayerManager.LocalControllerType = typeof(GamePlayerController);
      PlayerManager.NetworkControllerType = typeof(NetworkController);
    
      
      DamageInfo.DamageInfoType = typeof(DamageInfoEx);
      AttackResult.AttackResultClass = typeof(AttackResultEx);
    }

    /// <summary>
    /// Registers the saves. The user-generated content save and the settings save are flagged for
    /// loading at once. The user save is added only when more than one save slot is configured, and
    /// is flagged for loading later, in StartInit, after its achievements are set up.
    /// </summary>
    public override void InitSaves()
    {
      // UGC & co
      UGCSave ugcSave = SaveSystemBase.Singleton.AddSave(new UGCSave()) as UGCSave;
      ugcSave.RequestLoad = true;
      ugcSave.Used = true;

      if (EngineSettings.Singleton.SaveSlots > 1)
      {
        UserSave.Create<UserSave>();
        SaveBase saveActuSave = SaveSystemBase.Singleton.AddSave(UserSave.Singleton) as SaveBase;
        saveActuSave.Used = true;
      }

      // Settings
      SettingsSaveGame settingSave = SaveSystemBase.Singleton.AddSave(new SettingsSaveGame()) as SettingsSaveGame;
      settingSave.RequestLoad = true;
      settingSave.Used = true;
    }

    public static void InitHelpshift()
    {
      // Installs the support SDK with an empty configuration dictionary.
      NSDictionary installConfig = new NSDictionary();
      var api = new HelpshiftApi();
      api.InstallWithPlatformId("YOUR_HELPSHIFT_PLATFORM_ID", "support.helpshift.example", installConfig);
    }

    /// <summary>
    /// Opens the support FAQ screen over the key window's root view controller. It passes a config
    /// holding a custom issue field named guid, set to a single-line value with the install ID, and
    /// four tags: two fixed tags, then menu or ingame depending on isInMainMenu, then premium or
    /// demo depending on whether the in-app purchase is unlocked.
    /// </summary>
    public static void ShowHelpshiftFAQ(bool isInMainMenu)
    {
      var viewController = UIApplication.SharedApplication.KeyWindow.RootViewController;
      var api = new HelpshiftApi();

      var keys = new NSString[] {
        new NSString("type"),
        new NSString("value"),
      };

      var objects = new NSString[] {
        new NSString("singleline"),
        new NSString(iOSServices.GetInstallID())
      };
      // Inner dictionary: type is singleline and value is the install ID.
      var tempInternal = new NSDictionary<NSString, NSString>(keys, objects);

      // The keys array is reused for each dictionary level; each NSDictionary is built from the
      // array passed to it at that point.
      keys = new NSString[] {
        new NSString("guid")
      };

      NSObject[] objects2 = new NSObject[] {
        tempInternal
      };
      var customIssueFields = new NSDictionary<NSString, NSObject>(keys, objects2);

      //Specific info
      var tagsArray = new List<string>();
      tagsArray.Add("tmnt");
      tagsArray.Add("ios");
      tagsArray.Add(isInMainMenu ? "menu" : "ingame");
      tagsArray.Add(BuyIAP.HasUnlockedIAP() ? "premium" : "demo");

      var tags = NSArray.FromStrings(tagsArray);

      keys = new NSString[] {
        new NSString("customIssueFields"),
        new NSString("tags"),
      };

      objects2 = new NSObject[] {
        customIssueFields,
        tags
      };
      // Top-level config: customIssueFields holds the guid entry and tags holds the four-tag
      // array.
      var config = new NSDictionary<NSString, NSObject>(keys, objects2);

      api.ShowFAQsWithViewController(viewController, config);
    }


    /// <summary>
    /// The _disposed flag makes teardown run at most once, however many times Dispose is called.
    /// Each manager whose singleton may be absent is null-checked; the analytics singleton and
    /// EpicHelper are uninitialized without a check; Uninit runs last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        _disposed = true;

        if (AudioManager.Singleton != null)
          AudioManager.Singleton.Dispose();

        if (ContextManager.Singleton != null)
          ContextManager.Singleton.Uninit();

        if (NetworkManagerBase.Singleton != null)
          NetworkManagerBase.Singleton.Dispose();

        
        GameAnalytics.Singleton.Uninit();

      
        EpicHelper.Uninit();
        this.Uninit();
      }
    }

    /// <summary>
    /// On exit, achievements and saves are uninitialized before disposing through the base class,
    /// so they shut down before the rest of the teardown.
    /// </summary>
    private void Paris_Exiting(object sender, EventArgs e)
    {
        AchievementManagerBase.Singleton.Uninit();
        SaveSystemBase.Singleton.Uninit();
        base.Dispose();
    }

    /// <summary>
    /// Game stats are registered before the stats manager is initialized. Renderer setup follows,
    /// and then SetDefaultDelegates points the update and draw callbacks at Tick and Render.
    /// </summary>
    protected override void Initialize()
    {
      base.Initialize();

      StatsManagerBase.Singleton.AddStats(GameStats.GAMESTAT_INFO);

      StatsManagerBase.Singleton.Init();

      _renderer.Init();

      SetDefaultDelegates();
    }

    /// <summary>
    /// First stage of start-up, run once from Tick. The order matters: the context manager must be
    /// initialized before its purchase menu handlers are wired, localisation must be initialized
    /// before language packs are chosen, the preload asset list must be set before preloading
    /// starts, and the stage list must be loaded before a custom entry point looks up a stage.
    /// Preloading keeps running after this returns, and FinishInit waits for it to finish.
    /// </summary>
    private void StartInit()
    {
      Stopwatch _Watch = Stopwatch.StartNew();
      this._initializing = true;

      Thread t = new Thread(HandleOldSave);
      t.Start();

      iOSServices.Init(SaveGame.GetProgressLevel);
      _renderer.LoadAssets();

      _contextManager.Init();


      _contextManager.ApplyDisplayFilter(SettingsSaveGame.StaticDisplayFilterType);

      DLCData.Init();

      // Purchase completion and failure are routed to the purchase menu, which exists only once
      // _contextManager.Init has run.
      iOSServices.PurchaseManager.OnPurchaseComplete = _contextManager.BuyIAPMenu.OnPurchaseComplete;
      iOSServices.PurchaseManager.OnPurchaseFailed = _contextManager.BuyIAPMenu.OnPurchaseFailed;

      InitLeaderboards();

      //Analytics
      GameAnalytics.Singleton.Init();

      NetworkMessageSystem.Singleton.Init();
      GameInfo.Singleton.Init();

      _contextManager.PreloadedGlobalAssetsNames = ParisPreloadedGlobalAssets.Assets;

      LocManager.Singleton.Init(LocData.LANGUAGES, LocData.LANGUAGES_NAMES, LocData.LANGUAGES_LOCALES);
      
      AssetPackManager.Create();

      // When debug asset pack paths are set, those packs are loaded and each is enabled for
      // content, voice and sound.
      if (GameInfoBase.DebugAssetPackPaths.Count > 0)
      {
        AssetPackManager.Enabled = true;
        AssetPackManager.Singleton.LoadPacks(GameInfoBase.DebugAssetPackPaths, true);

        foreach (var assetPackPath in GameInfoBase.DebugAssetPackPaths)
        {
          AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPack(assetPackPath), AssetPackEnableFlags.Content | AssetPackEnableFlags.Voice | AssetPackEnableFlags.Sound);
        }
      }

      AssetPackManager.Enabled = true;

      if (AssetPackManager.Enabled)
      {
        // Packs are chosen by language: the pack for the text language gets content and sound, and
        // the pack for the voice-over language gets voice only, so these two languages may differ.
        AssetPackManager.Singleton.LoadPacksFromDefaultFolder();

        AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageCodeName), AssetPackEnableFlags.Content | AssetPackEnableFlags.Sound);
        AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.VoiceOverLanguageName), AssetPackEnableFlags.Voice);
      }

      DebugLevelSelect.Create<GameDebugLevelSelect>();

      DebugLevelSelect.Singleton.Init();

      DebugSaveGameEditor.Create<GameDebugSaveGameEditor>();
      DebugSaveGameEditor.Singleton.Init();

      DebugMultiplayerMenu.Create<DebugMultiplayerMenu>();
      DebugMultiplayerMenu.Singleton.Init();

      global::CalteRia.GameObject.AnimationMessageHandler.GameMessageHandler += GameAnimationMessageHandler.HandleMessage;

      CheatManager.Singleton.Init();

      PlayerMutationList.Load();

      ParisCheats.Init();

      DebugStats.Init();

      _renderer.SetCursorPath(EngineSettings.Singleton.GameCursor);
      _renderer.InitFonts(EngineSettings.Singleton.GameFontList);

      string gameContext = GameSettings.Singleton.GameContextEntryPoint;
      float transitionTime = 0;

      // Starts preloading global assets in the background; FinishInit polls PreloadState until it
      // reports Finished.
      _contextManager.StartPreLoadingGlobalAssets();

      StageList.Load();

      // The configured entry point may be replaced by a stage or video context; see
      // HandleCustomEntryPoint.
      gameContext = HandleCustomEntryPoint(gameContext);

      _contextManager.SwitchToContext(gameContext, transitionTime, Color.Black);
     
      // Achievements are validated and each is added to the manager before it is initialized.
      AchievementData.ValidateAchievements();
      
      foreach (var achievement in AchievementData.ACHIEVEMENTS)
      {
        AchievementManagerBase.Singleton.Add(achievement);
      }

      AchievementManagerBase.Singleton.Init();
	  
		// The user save, registered in InitSaves only for multi-slot setups, gets its achievements
		// before it is flagged for loading.
		if (EngineSettings.Singleton.SaveSlots > 1)
		{
		    UserSave.Singleton.InitAchievements();
		    UserSave.Singleton.RequestLoad = true;
		}

      // Game packet types and network channels are registered only when online multiplayer is
      // enabled.
      if(EngineSettings.Singleton.HasOnlineMultiplayer)
      {
        NetworkManagerBase.Singleton.PacketMan.AddGamePackets(GamePacketData.GAMEPACKETS);
        NetworkManagerBase.Singleton.NetworkChannels = GameSettings.Singleton.NetworkChannels;
      }

      InitInAppPurchases();

      InitPriorityList();

      AttackList.Load();


      PowerLevelList.Load();
      SurvivalDimensionList.Load();
      SurvivalWaveList.Load();
      SurvivalPowerLevelList.Load();
     
      CharacterManager.Singleton.Init();
      // The player saves were made before the characters were known: each gets its hero list.
      foreach (SaveGame save in SaveSystemBase.Singleton.GetSavesOfType<SaveGame>(false))
        save.ResetHeroProgression();

    }

    /// <summary>
    /// Polled every tick after StartInit. Nothing happens until preloading has finished. After
    /// that, a call returns early while LoadFonts fails. The first call in which it succeeds only
    /// sets _fontLoaded, and the next successful call queues the saves and ends start-up. For
    /// example, if preloading ends on tick 5 and fonts load on tick 6, _fontLoaded is set on tick 6
    /// and saves are requested on tick 7.
    /// </summary>
    private void FinishInit()
    {
      if (_contextManager.PreloadState == ContextManager.PreloadingState.Finished)
      {
        Stopwatch _Watch = Stopwatch.StartNew();

        if (!_renderer.LoadFonts())
        {
          return;
        }

        if (!this._fontLoaded)
        {
          this._fontLoaded = true;
          return;
        }

        // Load saves
        LoadAllSaves();

        this._initializing = false;
        this._initialized = true;
      }
    }

    /// <summary>
    /// Base teardown runs first, then game info, the network message system, the leaderboards and
    /// the platform hooks.
    /// </summary>
    protected override void Uninit()
    {
      base.Uninit();
      
      GameInfo.Singleton.Uninit();

      NetworkMessageSystem.Singleton.Uninit();

      
      UninitLeaderboards();

      UninitPlatform();
    }

    public void Resume()
    {
      _contextManager.Resume();
    }

    public void Pause()
    {
      _contextManager.Pause();
    }

    /// <summary>
    /// Turns prefixed entry points into context type names. For "Stage:Name", the named stage
    /// becomes the current stage and the Stage context type is returned. For "Video:clip", the
    /// video paths are set to Videos\clip, the next context is set to the configured entry point,
    /// and the video context type is returned. Any other string is returned unchanged.
    /// </summary>
    private string HandleCustomEntryPoint(string entryPoint)
    {
      if (entryPoint.StartsWith("Stage:"))
      {
        var stageName = entryPoint.Substring("Stage:".Length);

        GameInfo.Singleton.CurrentStageData = StageList.Singleton.GetStageDataByName(stageName);

        return typeof(global::Paris.Game.System.Stage).AssemblyQualifiedName;
      }
      else if (entryPoint.StartsWith("Video:"))
    {
        var videoPath = entryPoint.Substring("Video:".Length);

        VideoContext.VideoPathes = new string[] { string.Format("Videos\\{0}", videoPath) };
        VideoContext.NextContext = GameSettings.Singleton.GameContextEntryPoint;

        return typeof(VideoContext).AssemblyQualifiedName;
      }

      return entryPoint;
    }

    private void InitInAppPurchases()
    {
      // The as-cast requires the singleton to be an InAppPurchaseManager; otherwise it yields null
      // and the Init call throws.
      InAppPurchaseManager inAppPurchaseManager = InAppPurchaseManagerBase.Singleton as InAppPurchaseManager;
      inAppPurchaseManager.Init();
    }

    /// <summary>
    /// Only sets flags: each player save is marked for loading, with saving disabled. Nothing is
    /// read in this method.
    /// </summary>
    private void LoadAllSaves()
    {
      // Start loading save game
      foreach (SaveBase save in SaveSystemBase.Singleton.PlayerSaves)
      {
        save.SaveDisabled = true;
        save.RequestLoad = true;
      }

    }

    /// <summary>
    /// Tuesday to Thursday dates are moved three days ahead before asking the invariant calendar
    /// for the week, using first-four-day weeks that start on Monday. For example, a Wednesday is
    /// looked up as the following Saturday. A January date that comes out as week 52 is returned as
    /// week 1.
    /// </summary>
    public static int GetWeekOfYear(DateTime time)
    {
      DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);

      if (day >= DayOfWeek.Tuesday && day <= DayOfWeek.Thursday)
      {
        time = time.AddDays(3);
      }

      int weekOfYear = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

      if (time.Month == 1 && weekOfYear == 52)
      {
        return 1;
      }

      return weekOfYear;
    }

    public static int GetWeekOfMonth(DateTime time)
    {
      DateTime first = new DateTime(time.Year, time.Month, 1);
      // Week of month is the week-number difference plus one; for example, if the first of the
      // month falls in week 9 and the date in week 11, the result is 3.
      return GetWeekOfYear(time) - GetWeekOfYear(first) + 1;
    }

    private void HandleOldSave()
    {
    }


    /// <summary>
    /// Creates and initializes a leaderboard manager. UpdatePlatform and UninitLeaderboards then
    /// reach a leaderboard manager through LeaderboardManagerBase.Singleton.
    /// </summary>
    private void InitLeaderboards()
    {
      var leaderboardManager = new global::CalteRia.System.Leaderboards.LeaderboardManager();

      leaderboardManager.Init();

      bool isLeaderboardSupported = leaderboardManager.LeaderboardImplemented;
    }

    private void InitPriorityList()
    {
      return;
    }

    private void UninitLeaderboards()
    {
      if (global::CalteRia.System.Leaderboards.LeaderboardManagerBase.Singleton != null)
      {
        global::CalteRia.System.Leaderboards.LeaderboardManagerBase.Singleton.Uninit();
      }
    }

    /// <summary>
    /// Update callback. Until the first Render clears _firstFrame, each tick only runs
    /// InitPlatform. After that, ticks run the start-up stages until _initialized is set, and only
    /// then the normal loop.
    /// </summary>
    protected void Tick(float deltaTime)
    {
      if (_firstFrame)
      {
        InitPlatform();
        
        return;
      }

      if (!this._initialized)
      {
        if (!this._initializing)
        {
          StartInit();
        }
        else
        {
          this.FinishInit();
        }

        return;
      }
      
      // Limit the deltaTime to avoid jumps
      float frameTime = deltaTime;
      // Frame time is capped at 0.05 s, so a long stall adds at most about three fixed steps. The
      // save system, achievements and audio still receive the raw deltaTime, while the renderer,
      // network and game info receive the capped value.
      frameTime = Math.Min(frameTime, 0.05f);

      _frameAccumulator += frameTime;

      _renderer.Tick(frameTime);
      SaveSystemBase.Singleton.Tick(deltaTime);
      AchievementManagerBase.Singleton.Tick(deltaTime);

      // FrameChanged stays false on ticks that run no fixed step and becomes true once at least
      // one runs.
      _contextManager.FrameChanged = false;
      // Runs as many whole steps as the accumulator allows. For example, 0.04 s accumulated runs
      // two steps of about 0.0167 s and carries about 0.0067 s over.
      while (_frameAccumulator >= FrameStep)
      {
        _contextManager.FrameChanged = true;

        _inputManager.Tick(FrameStep);
        _inputActionManager.Tick(FrameStep);
        _contextManager.Tick(FrameStep);

        _frameAccumulator -= FrameStep;

        EpicHelper.Tick(FrameStep);

        UpdatePlatform(FrameStep);

        PlayerManager.Singleton.Tick(FrameStep);
      }

      InAppPurchaseManagerBase.Singleton.Tick();

      AudioManager.Singleton.Tick(deltaTime, this.IsActive);

      if (AudioManager.Singleton.MusicDebugTraceEnabled)
      {
        // While music debug tracing is on, pressing the Custom keyboard button clears the trace
        // log.
        if (InputManager.Singleton.IsButtonJustPressed(ParisInputType.Keyboard, ParisButton.Custom))
        {
          AudioManager.Singleton.MusicDebugTraceLogs.Clear();
        }
      }

      NetworkManagerBase.Singleton.Tick(frameTime);

      GameInfo.Singleton.Tick(frameTime);

      // Uninit runs once the context manager asks to exit.
      if (_contextManager.ShouldExit)
      {
        Uninit();
      }

      // The rectangle is the 20 by 20 pixel square at the top-right corner of the base game
      // resolution.
      InputManager.Singleton.IsReleasedPosition(new Rectangle((int)Constants.BASE_GAME_RESOLUTION.X - 20, 0, 20, 20));
    }

    /// <summary>
    /// Draw callback. Nothing is drawn until InitPlatform has created the loading assets. The first
    /// drawn frame also runs the renderer's late initialization and clears _firstFrame, which lets
    /// Tick move past InitPlatform. While start-up is still running, only the loading screen and
    /// context messages are drawn.
    /// </summary>
    protected void Render()
    {
      if (!_initPlatformDone)
      {
        return;
      }

      if (_firstFrame)
      {
        _renderer.LateInit();
      }

      if (!this._initialized)
      {
        BeginPlatform();
        RenderLoadingPlatform();
        _contextManager.RenderMessages();
        EndPlatform();

        _firstFrame = false;

        return;
      }


      BeginPlatform();
      _contextManager.Render();
      RenderPlatform();

      AchievementManagerBase.Singleton.Render();

      EndPlatform();
    }


    /// <summary>
    /// Each delegate is set to null before Tick or Render is added, so repeated calls leave exactly
    /// one handler per delegate.
    /// </summary>
    public override void SetDefaultDelegates()
    {
      _updating = null;
      _updating += Tick;

      _drawing = null;
      _drawing += Render;
    }

    /// <summary>
    /// Returns true only when a context manager exists and its current context is the main menu.
    /// </summary>
    private bool CheckIsInMainMenu() {
      if (ContextManager.Singleton != null)
      {
        Context currentContext = ContextManager.Singleton.CurrentContext;

        if (currentContext is MainMenu)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Filler bar animations drawn around the game image by EndPlatform; each AnimationID names one
    /// bar and uses _fillers as its source.
    /// </summary>
    private AnimatedObject2d _fillers;
    private AnimationID _fillersLeft;
    private AnimationID _fillersTop;
    private AnimationID _fillersRight;
    private AnimationID _fillersBottom;

    private Texture2D _loadingScreen;
    private AnimatedObject2d _loading;
    private Viewport _loadingScreenViewport;

    /// <summary>
    /// Cleared only by Render. While it is set, Tick keeps calling InitPlatform and ComputeProgress
    /// reports 0.
    /// </summary>
    private bool _firstFrame = true;

    #region Platform
    private bool _controllersInitialized = false;
    private bool _initPlatformDone = false;

    private Matrix _loadingScreenMatrix = Matrix.Identity;


    /// <summary>
    /// Sets up controllers, the filler bars and the loading screen assets. It also computes the
    /// loading viewport and projection from the renderer's fixed size. Setting _initPlatformDone at
    /// the end is what lets Render start drawing.
    /// </summary>
    private void InitPlatform() {
      InitControllers();

      _fillers = new AnimatedObject2d();
      _fillers.AnimationSetPath = @"2d\Animations\HUD\FillerBars\FillerBars";
      _fillers.Init();
      _fillersLeft = new AnimationID("BandeLeft");
      _fillersLeft.Source = _fillers;

      _fillersTop = new AnimationID("BandeTop");
      _fillersTop.Source = _fillers;

      _fillersRight = new AnimationID("BandeRight");
      _fillersRight.Source = _fillers;

      _fillersBottom = new AnimationID("BandeBottom");
      _fillersBottom.Source = _fillers;


      _loading = new AnimatedObject2d();
      _loading.AnimationSetPath = @"2d\Animations\Global\Loading\Loading";
      _loading.Init();
      // The loading animation's frame is later set directly from ComputeProgress in
      // RenderLoadingPlatform.
      _loading.CurrentAnimationName = "Loading";

      _loading.SetPosition(new Vector2(469f, 840f));

      _loadingScreen = ContextManager.Singleton.LoadContent<Texture2D>(@"Global\LoadingScreenBG");
      _loadingScreenViewport = new Viewport(0, 0, (int)_renderer.FixedSize.X, (int)_renderer.FixedSize.Y);
      _loadingScreenMatrix = _renderer.GetViewportProjection(_loadingScreenViewport);

      _initPlatformDone = true;
    }
    private void UninitPlatform()
    {

    }

    /// <summary>
    /// Called once per fixed step from Tick to advance the leaderboard manager.
    /// </summary>
    private void UpdatePlatform(float deltaTime) {
       global::CalteRia.System.Leaderboards.LeaderboardManagerBase.Singleton.Tick();
    }
    private void RenderPlatform() {

    }

    /// <summary>
    /// Adds the first plugged-in controller as a player, casting the returned non-negative value to
    /// an input type. A negative value means none was found, so the flag stays false and a later
    /// call can try again.
    /// </summary>
    private void InitControllers()
    {

      if(!_controllersInitialized)
      {
          ulong deviceID;
          int button = InputManager.Singleton.HasPluggedInController(out deviceID);

          if(button >= 0)
          {
            PlayerManager.Singleton.AddPlayer((ParisInputType)button, deviceID);
            _controllersInitialized = true;
          }
      }
    }


    // Rendering
    private void BeginPlatform() {
      // Both off-screen targets are cleared to transparent each frame. The fixed target is then
      // pushed, so everything drawn until EndPlatform lands in it.
      _renderer.ClearRenderTarget(_renderer.TouchButtonTarget, Color.Transparent);
      _renderer.ClearRenderTarget(_renderer.FixedTarget, Color.Transparent);

      _renderer.Push(true, Vector2.Zero, _renderer.FixedTarget, null);
    }

    /// <summary>
    /// Pops the fixed target and composes the frame on the full screen. The four filler bars are
    /// drawn first, scaled by render area width over fixed width (for example, an area 1920 wide
    /// over a fixed width of 960 gives 2). The fixed target is then stretched into the render area,
    /// with the touch button target drawn over it.
    /// </summary>
    private void EndPlatform() {
      _renderer.Pop();

      _fillers.Scale = _renderer.RenderArea.Width / _renderer.FixedSize.X;

      _renderer.Push(true, Vector2.Zero, _renderer.FullScreenViewport, 1f, false, null, _renderer.FullScreenProjection, null);
      _fillers.Render(_renderer.RenderArea.TopLeft(), 0f, _fillersLeft.GetAnimID());
      _fillers.Render(_renderer.RenderArea.TopLeft(), 0f, _fillersTop.GetAnimID());
      _fillers.Render(_renderer.RenderArea.BottomRight(), 0f, _fillersRight.GetAnimID());
      _fillers.Render(_renderer.RenderArea.BottomRight(), 0f, _fillersBottom.GetAnimID());
      _renderer.DrawTexture(_renderer.FixedTarget, Vector2.Zero, Vector2.Zero, _renderer.RenderArea.TopLeft(), _renderer.RenderArea.Size(), Color.White);

      _renderer.DrawTexture(_renderer.TouchButtonTarget, Vector2.Zero, Vector2.Zero, _renderer.RenderArea.TopLeft(), _renderer.RenderArea.Size(), Color.White);
      // Virtual buttons count as enabled when the cheat value is below Off.
      bool isTouchEnabled = CheatManager.Singleton.GetValue((int)CheatType.VirtualButtons) < (int)VirtualButtonsCheatValues.Off;

      VirtualButtonRenderer virtualButtonRender = GameContextManager.Singleton?.VirtualButtonRender;
      RenderTarget2D target = virtualButtonRender?.Target;
      // The virtual button target is drawn only when it exists, touch is enabled and it has a new
      // render. Clearing HasRender afterwards means a render is composited once, until the next
      // one is produced.
      if (target != null && isTouchEnabled && virtualButtonRender.HasRender)
      {
        _renderer.DrawTexture(target, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White);

        virtualButtonRender.HasRender = false;
      }

      _renderer.Pop();
    }

    /// <summary>
    /// Draws the background texture and the progress-framed loading animation into the fixed target
    /// through the loading viewport.
    /// </summary>
    private void RenderLoadingPlatform() {
      int progress = ComputeProgress();
      
      _loading.CurrentFrameID = progress;

      _renderer.Push(false, Vector2.Zero, _loadingScreenViewport, 1f, false, _renderer.FixedTarget, _loadingScreenMatrix, null);
      _renderer.DrawTexture(_loadingScreen, Vector2.Zero, Vector2.Zero, Vector2.Zero, _renderer.FixedSize, Color.White, 0f);

      _loading.Render();
     
      _renderer.Pop();
    }

    /// <summary>
    /// The four weights add up to 1.0, so progress runs from 10 at the start up to 100 when font,
    /// audio and preload progress all reach 1.
    /// </summary>
    public const float START_INIT_PROGRESS = 0.1f;
    public const float PRELOAD_CUSTOM_PROGRESS = 0.15f;
    public const float AUDIO_INIT_PROGRESS = 0.375f;
    public const float FONTS_INIT_PROGRESS = 0.375f;
    
    public int ComputeProgress()
    {
      if (_firstFrame)
      {
        return 0;
      }

      // For example, font progress 1, audio 0.5 and preload 0 give (0.1 + 0.375 + 0.1875) × 100 =
      // 66.25, truncated to 66.
      return (int)((START_INIT_PROGRESS + Renderer.Singleton.LoadingFontProgress * FONTS_INIT_PROGRESS + AudioManager.Singleton.InitializationProgress * AUDIO_INIT_PROGRESS + ContextManager.Singleton.PreloadCustomProgress * PRELOAD_CUSTOM_PROGRESS) * 100f);
    }
    #endregion
  }
}
