/*
 * Runs the world-map screen as a state machine. PostReset rebuilds map state from the host's save
 * through Setup, queues any pending reveals in _statesStack, and enters Vehicle; Vehicle's Tick
 * starts those queued states one at a time before it lets the local host drive the vehicle between
 * waypoints. SetupWorldMap sets each waypoint's lock state with the recursive
 * GetUnlockedWaypointsFrom walk, and SetupReveals collects newly reachable waypoints and path
 * animations for RevealPaths, RevealWaypoint and VehicleAutoMovingToRevealedWaypoint to play. The
 * host sends vehicle moves, sector teleports, the exit to character select and a full game-sync
 * snapshot to guests, which apply them through ReadContextMessage and ReadNetworkGameSync. The
 * side-mission and Turtle Lair screens are entered and left through FadeToState, which reads
 * _nextState to choose the target state and the music to preload.
 */
using Paris.Game.Actor;
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.Game.Actor.Camera;
using CalteRia;
using Engine = CalteRia;
using CalteRia.Data;
using CalteRia.Context;
using CalteRia.Save;
using CalteRia.Controller;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Scene;
using CalteRia.Scene.HUD;
using CalteRia.Audio;
using CalteRia.Graphics.Font;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.System.Localisation;
using CalteRia.System.Helper;
using CalteRia.Gameplay;
using Paris.System.Utilities;
using CalteRia.System.Networking;
using CalteRia.Graphics;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.Game.Menu.Control;
using Paris.Game.Menu;
using static CalteRia.System.Popup;
using static Paris.Game.Actor.CameoPickup;

namespace Paris.Game.HUD
{
  /// <summary>
  /// A HUD instance.
  /// </summary>
  public class WorldMap : GameHUD
    {
        /// <summary>
        /// Adds to the base check. Input is off while the purchase menu shows, the multiplayer
        /// dashboard has focus, a popup is visible, or the FSM is fading or running the
        /// side-mission or Turtle Lair screens, whose own state handlers tick them. Tick,
        /// StateVehicle, StateRevealPaths' camera flow and the touch-button interactable flags all
        /// read this, so adding a state here also hides prompts and stops vehicle input in it.
        /// </summary>
        public override bool DisableInput
        {
            get
            {
                return base.DisableInput
                    || GameContextManager.Singleton.BuyIAPMenu.IsShowing 
                    || GameContextManager.Singleton.MultiDash.HasFocus 
                    || _fsm.IsInState((byte) States.FadeToState)
                    || _fsm.IsInState((byte) States.SideMission)
                    || _fsm.IsInState((byte) States.TurtleLair)
                    || ContextManager.Singleton.Popup.Visible;
            }
        }
        
        /// <summary>
        /// Reports that this HUD cannot be menu-paused. The only way off the map is the exit
        /// confirmation that Tick raises, either on Cancel or when no local player remains.
        /// </summary>
        public override bool CanMenuPause { get { return false; } }
        
        /// <summary>
        /// _turtleLair and _sideMissionMenu are created only outside editor mode, so they stay null
        /// in the editor. Init, PostReset and Uninit check for that before calling into them.
        /// </summary>
        private TurtleLair _turtleLair;
        private SideMissionMenu _sideMissionMenu;
        /// <summary>
        /// Menu layout loaded in the constructor. Init looks up every named control below from it,
        /// PostReset binds its controller, and Uninit releases it and sets it to null.
        /// </summary>
        private GameMenu _menu;
        private CharacterSelectionContainer _charContainer;
        private BasicAnimatedGameObject _worldMap;
        /// <summary>
        /// Camera that follows either the vehicle or the path object being revealed. The reveal
        /// states and the vehicle states swap its Targets list and FollowOffset, so each state sets
        /// them again on entry.
        /// </summary>
        private WorldMapCamera _camera;
        private GroupControl _storyLevelOverview;
        private MenuTextControl _storyLevelOverviewChallenges;
        private MenuTextControl _storyLevelOverviewChallengesValues;
        private MenuTextControl _storyLevelOverviewCollectiblesValues;
        private MenuTextControl _storyLevelOverviewBestTime;
        private MenuTextControl _storyLevelOverviewBestTimeValue;
        private GroupControl _buttonGroup;
        /// <summary>
        /// The waypoint the overview panels were last filled for. UpdateWaypointInfo refills the
        /// panel contents only when the vehicle's current waypoint differs from this one, and
        /// PostReset sets it to null to force a refill.
        /// </summary>
        private WorldMapWaypoint _lastUpdateWaypointInfo;
        private GroupControl _acceptButton;
        private AnimatedObjectControl _episodeHeader;
        private MenuTitleHeader _episodeNumber;
        private MenuTextControl _episodeName;
        private ButtonControl _findPlayersButton;
        private ButtonControl _panCameraButton;
        private ButtonControl _enterLairButton;
        private GroupControl _sideMissionOverview;
        private DialogControl _sideMissionOverviewDescription;
        /// <summary>
        /// The side-mission waypoint that sent GoToSideMissionMenu. StateSideMission refreshes its
        /// icon when the side-mission menu hides, then clears it in its destructor.
        /// </summary>
        private WorldMapSideMissionWaypoint _sideMissionMenuInstigator;
        private GroupControl _sideMissionReveal;
        private MenuTextControl _sideMissionRevealTitle;
        private DialogControl _sideMissionRevealDescription;
        private AnimatedObjectControl _sideMissionRevealImage;
        /// <summary>
        /// Seconds each side-mission reveal card stays up unless it is skipped with Accept.
        /// </summary>
        const float SIDE_MISSION_REVEAL_DURATION = 3f;
        /// <summary>
        /// Accept is ignored for this long after a card appears. Skipping opens once _timer falls
        /// to 3 - 0.3 = 2.7 seconds, so a press made just as a card appears does not dismiss it.
        /// </summary>
        const float SIDE_MISSION_REVEAL_SKIP_INPUT_COOLDOWN = 0.3f;
        private WorldMapVehicle _vehicle;
        /// <summary>
        /// Waypoints that SetupWorldMap treats as starting points: every completed one, plus the
        /// first stage's waypoint when it is not completed. The unlock walk starts from each of
        /// them.
        /// </summary>
        private List<WorldMapWaypoint> _waypointsCompleted = new List<WorldMapWaypoint>();
        /// <summary>
        /// The level waypoint cleared on the run that led back here. It is set only on a first
        /// clear (save CompletionCount of at most 1). GetNewlyUnlockedWaypointsFrom uses it to pick
        /// which paths to highlight, and RevealWaypoint's destructor clears it.
        /// </summary>
        private WorldMapWaypoint _waypointJustCompleted;
        /// <summary>
        /// The sector waypoint the vehicle is placed on once a city/Dimension X teleport has faded
        /// out. It is also written in game sync, so a guest that joins during a transition lands on
        /// the same waypoint.
        /// </summary>
        private WorldMapSectorTransitionWaypoint _destinationAfterTransition;
        /// <summary>
        /// Number of path objects queued at setup. Unlike _pathsToReveal it does not shrink while
        /// the reveal runs, so RevealWaypoint's destructor can still tell that RevealPaths moved
        /// the camera off the vehicle.
        /// </summary>
        private int _totalPathsToReveal;
        /// <summary>
        /// Waypoints that SetupReveals found newly reachable. Setup deactivates them, and
        /// RevealWaypoint starts their reveal and drives the vehicle toward one of them.
        /// </summary>
        private List<WorldMapWaypoint> _waypointsToReveal =  new List<WorldMapWaypoint>();
        /// <summary>
        /// Animated path objects that RevealPaths plays one after another. The head of the queue is
        /// the camera target while it plays.
        /// </summary>
        private Queue<BasicAnimatedGameObject> _pathsToReveal =  new Queue<BasicAnimatedGameObject>();
        /// <summary>
        /// Side missions whose needed cameo types all wait to be revealed in the save.
        /// StateRevealAvailableSideMission shows them front first, one card each.
        /// </summary>
        private List<WorldMapSideMissionWaypoint> _availableSideMissionsToReveal =  new List<WorldMapSideMissionWaypoint>();
        /// <summary>
        /// Side missions the save lists as redeemable but not yet shown, played by
        /// StateRevealRedeemableSideMission.
        /// </summary>
        private List<WorldMapSideMissionWaypoint> _redeemableSideMissionsToReveal =  new List<WorldMapSideMissionWaypoint>();
        /// <summary>
        /// The waypoint the vehicle drives itself to after a reveal. Each time the vehicle stops
        /// somewhere else, the next step is found again by a breadth-first search from where it
        /// stopped.
        /// </summary>
        private WorldMapWaypoint _vehicleAutoDrivingDestination;
        /// <summary>
        /// Countdown shared by the reveal states. Each state's constructor sets it before use, so
        /// only the active state relies on its value.
        /// </summary>
        private float _timer = 0f;
        /// <summary>
        /// Seconds since the current path animation started. Used to move the camera focus between
        /// the path's first two anchor points in step with the animation.
        /// </summary>
        private float _pathRevealLerpTimer = 0f;
        private Vector3 _pathRevealLerpInitialPos = Vector3.Zero;
        private Vector3 _pathRevealLerpDestinationPos = Vector3.Zero;
        /// <summary>
        /// Camera follow offset chosen by panning. It is reset to the settings default on Accept
        /// and in PostReset, and touch users keep it while the vehicle stands still.
        /// </summary>
        private Vector2 _panPosition = Vector2.Zero;
        private Rectangle _panLimits;
        /// <summary>
        /// World-space rectangles taken from the DimensionXMapZone and CityMapZone triggers, with X
        /// and Y clamped to at least 0. UpdateCameraLimits picks one depending on which sector the
        /// current waypoint is in.
        /// </summary>
        private Rectangle _dimensionXBounds;
        private Rectangle _cityBounds;
        private List<WorldMapWaypoint> _waypointsOnDimensionX = new List<WorldMapWaypoint>();
        private TouchButtonControl _acceptTouchButton;
        private TouchButtonControl _enterLairTouchButton;
        private TouchButtonControl _findPlayersTouchButton;
        private TouchButtonControl _cancelTouchButton;
        /// <summary>
        /// Lock marker drawn next to the vehicle over stages 3 and up while the unlock purchase is
        /// missing. Tick sets its visibility and Render places it.
        /// </summary>
        private TouchButtonControl _lock;
        private MenuObject _waitingForPlayers;
        /// <summary>
        /// Format string that takes the episode text as its only argument. UpdateLevelOverview uses
        /// it for the episode number title.
        /// </summary>
        private LocID _episodeNbLoc = new LocID("lvlEpisodeNumber");

        /// <summary>
        /// True in Vehicle, WaitForPopup and the two side-mission reveal states. Every other state
        /// blocks Cancel from opening the exit popup: teleports, path and waypoint reveals,
        /// auto-driving, the sub-screens, the wait for players and the fade between states.
        /// </summary>
        private bool CanLeave
        {
            get
            {
                return !_fsm.IsInState((byte) States.TransitionCityDimensionXTeleport)
                    && !_fsm.IsInState((byte) States.TransitionCityDimensionXFade)
                    && !_fsm.IsInState((byte) States.WaitingForPlayers)
                    && !_fsm.IsInState((byte) States.SideMission)
                    && !_fsm.IsInState((byte) States.RevealWaypoint)
                    && !_fsm.IsInState((byte) States.RevealPaths)
                    && !_fsm.IsInState((byte) States.VehicleAutoMovingToRevealedWaypoint)
                    && !_fsm.IsInState((byte) States.TurtleLair)
                    && !_fsm.IsInState((byte) States.FadeToState);
            }
        }

        /// <summary>
        /// Target state for FadeToState. Set before every change into FadeToState. It also decides
        /// which sub-screen draws during the fade and which music is preloaded, so it must be set
        /// before the change, not after.
        /// </summary>
        States _nextState = States.Vehicle;
    
        /// <summary>
        /// Loads the menu layout and builds the character panels in world-map mode. The
        /// side-mission and Turtle Lair screens are not built in editor mode, so any code path that
        /// can run in the editor must allow them to be null.
        /// </summary>
        public WorldMap()
        {
            _menu = (GameMenu) ContextManager.Singleton.LoadContent<GameMenu>("Menu\\Project\\WorldMap");

            _charContainer = new CharacterSelectionContainer(_menu, CharacterSelectMode.WorldMap);

            if (!ContextManager.Singleton.EditorMode)
            {
                _sideMissionMenu = new SideMissionMenu();
                _turtleLair = new TurtleLair();
            }
        }

   
    /// <summary>
    /// Looks up the scene objects and the named menu controls once and stores them in fields, then
    /// sets up the button prompts. Every name must match a control in the WorldMap menu layout. A
    /// failed lookup stores null, and the later per-frame code uses these fields directly.
    /// </summary>
    public override void Init()
    {
      base.Init();
      if (!ContextManager.Singleton.EditorMode)
      {
            // The multiplayer dashboard is shown only outside the editor. Uninit hides it again
            // under the same condition.
            GameContextManager.Singleton.MultiDash.Visible = true;
      }
      GameContextManager.Singleton.MultiDash.ShowDetailedStatusTextNextToTouchButton = false;
      // Advertises the world map as the online presence. StateWaitingForPlayers switches this to
      // the current stage while it waits and back to the world map when it ends.
      GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.WorldMap, 0, -1f);
      _menu.Init();

      if (_sideMissionMenu != null)
      {
          _sideMissionMenu.Init();
      }

      if (_turtleLair != null)
      {
          _turtleLair.Init();
      }
        // The map and camera are found by name and the vehicle by type. The vehicle may be missing
        // here, and when present it gets a reference back to this HUD.
        _worldMap = (BasicAnimatedGameObject)Scene2d.Active.GetGameObject2dByName("WorldMap");
        _camera = (WorldMapCamera)Scene2d.Active.GetGameObject2dByName("WorldMapCamera");
        _vehicle = (WorldMapVehicle)Scene2d.Active.GetGameObjectsOfType<WorldMapVehicle>().FirstOrDefault();

        if (_vehicle != null)
        {
            _vehicle.WorldMap = this;
        }

      // Controls of the level overview panel. UpdateLevelOverview fills them from the host's save.
      _storyLevelOverview = (GroupControl) _menu.GetMenuObjectByName("StoryLevelOverview");
      _storyLevelOverviewChallenges = (MenuTextControl) _menu.GetMenuObjectByName("StoryChallenges");
      _storyLevelOverviewChallengesValues = (MenuTextControl) _menu.GetMenuObjectByName("StoryChallengesValue");
      _storyLevelOverviewCollectiblesValues = (MenuTextControl) _menu.GetMenuObjectByName("StoryCollectiblesSecretsValue");
      _storyLevelOverviewBestTime = (MenuTextControl) _menu.GetMenuObjectByName("StoryBestTime");
      _storyLevelOverviewBestTimeValue = (MenuTextControl) _menu.GetMenuObjectByName("StoryBestTimeValue");

      _waitingForPlayers = _menu.GetMenuObjectByName("WaitingForPlayers");
      _acceptButton = (GroupControl)_menu.GetMenuObjectByName("AcceptGroup");
      _buttonGroup = (GroupControl) _menu.GetMenuObjectByName("ButtonsGroup");
      _episodeHeader = (AnimatedObjectControl) _menu.GetMenuObjectByName("Header");
      // The episode header starts hidden. UpdateWaypointInfo shows it once the vehicle rests on a
      // level or side-mission waypoint.
      _episodeHeader.Visible = false;
      _episodeNumber = (MenuTitleHeader)_menu.GetMenuObjectByName("EpisodeNumber");

      _episodeName = (MenuTextControl) _menu.GetMenuObjectByName("EpisodeTitle");

            // The controller-style buttons. Tick shows the pan and lair buttons only for non-touch
            // input and hides the find-players button on every frame.
            _findPlayersButton = (ButtonControl)_menu.GetMenuObjectByName("ButtonFindPlayers");
            _panCameraButton  = (ButtonControl)_menu.GetMenuObjectByName("ButtonPan");
            _enterLairButton = (ButtonControl)_menu.GetMenuObjectByName("ButtonEnterLair");

      _sideMissionOverview = (GroupControl) _menu.GetMenuObjectByName("SideMissionOverview");
      _sideMissionOverviewDescription = (DialogControl) _menu.GetMenuObjectByName("SideMissionDescription");

      _sideMissionReveal = (GroupControl) _menu.GetMenuObjectByName("SideMissionReveal");
      _sideMissionRevealTitle = (MenuTextControl) _menu.GetMenuObjectByName("SideMissionRevealTitle");
      _sideMissionRevealDescription = (DialogControl) _menu.GetMenuObjectByName("SideMissionRevealDescription");
      _sideMissionRevealImage = (AnimatedObjectControl) _menu.GetMenuObjectByName("SideMissionRevealImage");

      // Links path pieces and waypoints by their end positions before anything walks the map
      // graph. Setup, the searches and the vehicle all follow these links.
      UpdateLinksEditor();

      // Anchors the button prompts 9 pixels in from the corner at the game resolution's width and
      // height. The Normal case given here is replaced by Lowercase a few lines below.
      SetupButtonDisplay((EngineSettings.Singleton.GameResolution + new Vector2(-9, -9)), TextCase.Normal);
      
      ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
      ButtonDisplay.Icons.Init();

      // No prompts start active. The reveal states turn Accept on once their skip cooldown has
      // passed and turn it off again when they end.
      ButtonDisplay.ActiveButtons = MenuButtons.None;
      ButtonDisplay.TextCase = TextCase.Lowercase;
      ButtonDisplay.Font = new FontID("NutshellNewsOutline");
      ButtonDisplay.SetLocID(MenuButtons.MenuActionX, new LocID("mapTurtleLair"));
      ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
      ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");

      // Touch counterparts of the buttons above. Tick toggles their visibility and interactable
      // flags each frame from the input type and the current state.
      _acceptTouchButton = (TouchButtonControl) _menu.GetMenuObjectByName("ValidTouchButton");
      _enterLairTouchButton = (TouchButtonControl) _menu.GetMenuObjectByName("ButtonEnterLairTouch");
      _findPlayersTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("ButtonFindPlayersTouch");
      _cancelTouchButton = (TouchButtonControl) _menu.GetMenuObjectByName("ButtonLeaveMap");
      _lock = (TouchButtonControl) _menu.GetMenuObjectByName("Lock");
    }

        /// <summary>
        /// Picks the Dimension X track only when the vehicle stands on a waypoint flagged as being
        /// on Dimension X; a missing vehicle or waypoint falls back to the normal track.
        /// FadeToState preloads the same name it will later play, so both must come from this
        /// method.
        /// </summary>
        private string GetCurrentWorldMapMusic()
        {
            if (_vehicle == null || _vehicle.CurrentWaypoint == null || !_vehicle.CurrentWaypoint.IsOnDimensionX)
            {
                return "MISC_World_Map_Normal";
            }

            return "MISC_World_Map_Dimm_X";
        }

        private void PlayWorldMapMusic()
        {
            AudioManager.Singleton.PlayMusic(GetCurrentWorldMapMusic(), true, true);
        }

        /// <summary>
        /// Music starts when the context fades in rather than in Init, and never in editor mode.
        /// </summary>
        public override void ContextFadeIn()
        {
            base.ContextFadeIn();
            if (!ContextManager.Singleton.EditorMode)
            {
                PlayWorldMapMusic();
            }
        }

        /// <summary>
        /// Resets the just-completed flag that SetupWorldMap reads, so a later visit does not count
        /// a level as freshly beaten. It also restores the dashboard text setting that Init changed
        /// and releases the sub-screens and per-visit lists. Sub-screens and the menu are set to
        /// null, so Init must run again before this HUD is used.
        /// </summary>
        public override void Uninit()
    {
      GameInfo.Singleton.HasJustCompletedCurrentLevel = false;
      GameContextManager.Singleton.MultiDash.ShowDetailedStatusTextNextToTouchButton = true;
      base.Uninit();

      if (_charContainer != null)
      {
          _charContainer.Uninit();
          _charContainer = null;
      }

      if (_sideMissionMenu != null)
      {
          _sideMissionMenu.Uninit();
          _sideMissionMenu = null;
      }

      if (_turtleLair != null)
      {
          _turtleLair.Uninit();
          _turtleLair = null;
      }

      _vehicle = null;
      _vehicleAutoDrivingDestination = null;

      _camera = null;

      _waypointJustCompleted = null;
      _waypointsCompleted.Clear();
      _waypointsToReveal.Clear();
      _pathsToReveal.Clear();
      _availableSideMissionsToReveal.Clear();
      _redeemableSideMissionsToReveal.Clear();
      _waypointsOnDimensionX.Clear();

      if (!ContextManager.Singleton.EditorMode)
      {
            GameContextManager.Singleton.MultiDash.Visible = false;
      }

      if (_menu != null)
      {
        _menu.Uninit();
        _menu = null;
      }
    }

        /// <summary>
        /// Queue of states that Setup adds for the Vehicle state to run before normal driving. On a
        /// first setup the order is redeemable side-mission reveals, then available ones, then the
        /// path reveal; each is added at most once. StateVehicle takes entries from index 0, first
        /// in, first out.
        /// </summary>
        private List<States> _statesStack = new List<States>();

        /// <summary>
        /// Listed in the same order as the handlers that AddStates registers. The FSM is addressed
        /// with these values cast to byte, and ReadNetworkGameSync receives them as raw bytes.
        /// </summary>
        enum States
        {
            RevealPaths,
            RevealAvailableSideMission,
            RevealRedeemableSideMission,
            RevealWaypoint,
            Vehicle,
            VehicleAutoMovingToRevealedWaypoint,
            TransitionCityDimensionXTeleport,
            TransitionCityDimensionXFade,
            WaitForPopup,
            FadeToState,
            SideMission,
            TurtleLair,
            WaitingForPlayers
        }
    
    /// <summary>
    /// Registers one handler per States value, in enum order.
    /// </summary>
    protected override void AddStates()
    {
      base.AddStates();
      _fsm.AddState(new FSM.State(StateRevealPaths));
            _fsm.AddState(new FSM.State(StateRevealAvailableSideMission));
            _fsm.AddState(new FSM.State(StateRevealRedeemableSideMission));
            _fsm.AddState(new FSM.State(StateRevealWaypoint));
      _fsm.AddState(new FSM.State(StateVehicle));
      _fsm.AddState(new FSM.State(StateVehicleAutoMovingToRevealedWaypoint));
      _fsm.AddState(new FSM.State(StateTransitionCityDimensionXTeleport));
      _fsm.AddState(new FSM.State(StateTransitionCityDimensionXFade));
      _fsm.AddState(new FSM.State(StateWaitForPopup));
      _fsm.AddState(new FSM.State(StateFadeToState));
      _fsm.AddState(new FSM.State(StateSideMission));
      _fsm.AddState(new FSM.State(StateTurtleLair));
      _fsm.AddState(new FSM.State(StateWaitingForPlayers));
    }
    
    /// <summary>
    /// Runs on every reset outside the editor. It binds the menu to the local host's controller,
    /// reloads the pan offset and sector bounds, hides the overview panels, and on the host
    /// rebuilds map state through Setup before entering Vehicle. Guests skip Setup here and run it
    /// when the host's game sync arrives.
    /// </summary>
    public override void PostReset()
    {
            base.PostReset();

            if (ContextManager.Singleton.EditorMode)
            {
                return;
            }

            _menu.Reset();
      // With no local host the menu keeps no controller. IsAcceptJustTriggered and
      // IsCancelJustTriggered then respond only to the touch buttons and, for Cancel, the hardware
      // back button.
      _menu.Controller = null;
      PlayerInfo player_info = PlayerManager.Singleton.GetLocalHost();
      if (player_info != null)
      {
        _menu.Controller = (MenuController) player_info.Controller;
      }

      _waitingForPlayers.Visible = false;
      _panPosition = GameSettings.Singleton.WorldMapCameraOffset;
      _lastUpdateWaypointInfo = null;

      if (_sideMissionMenu != null)
      {
          _sideMissionMenu.Reset();
      }

      if (_turtleLair != null)
      {
          _turtleLair.Reset();
      }

      // The trigger's zone is moved by its position to get world space, then X and Y are clamped
      // to at least 0; width and height stay as they are. For example, a zone ending up at -50,20
      // becomes 0,20 with the same size.
      var dimX = (Trigger3D)Scene2d.Active.GetGameObject2dByName("DimensionXMapZone");
      if (dimX != null)
      {
          _dimensionXBounds = ParisMath.OffsetExt(dimX.Zone, dimX.Position2D);
          _dimensionXBounds.X = Math.Max(0, _dimensionXBounds.X);
          _dimensionXBounds.Y = Math.Max(0, _dimensionXBounds.Y);
      }

      var city = (Trigger3D)Scene2d.Active.GetGameObject2dByName("CityMapZone");
      if (city != null)
      {
          _cityBounds = ParisMath.OffsetExt(city.Zone, city.Position2D);
          _cityBounds.X = Math.Max(0, _cityBounds.X);
          _cityBounds.Y = Math.Max(0, _cityBounds.Y);
      }

      if (_storyLevelOverview != null)
      {
          _storyLevelOverview.Visible = false;
      }
      if (_sideMissionOverview != null)
      {
          _sideMissionOverview.Visible = false;
      }
      if (_sideMissionReveal != null)
      {
          _sideMissionReveal.Visible = false;
      }
      if (_episodeNumber != null)
      {
          _episodeNumber.Visible = false;
      }

      _vehicleAutoDrivingDestination = null;
      // The container takes the current player limit. Tick also uses it to stop new controllers
      // from joining beyond that limit.
      _charContainer.MaxPlayerAllowed = GameInfo.Singleton.CurrentMaxPlayerAllowed;
      _charContainer.Reset();

      // The camera's own automatic resets are turned off. This HUD sets ForceReset itself at the
      // end of PostReset, after a teleport fade and after a game sync.
      _camera.DisableAutoForceReset = true;

      if (NetworkManagerBase.Singleton.IsHost)
      {
        Setup();
      }

      // Entering Vehicle first lets its Tick start any reveal states that Setup queued, beginning
      // on the next frame.
      _fsm.SetState((byte) States.Vehicle);
      Scene2d.Active.CurrentCamera.ForceReset = true;
    }

    /// <summary>
    /// Builds the reveal queues from the host's save. The side-mission lists and _statesStack are
    /// not cleared here, only guarded by Contains checks, so a second call from game sync adds only
    /// what is new. The waypoint and path reveal lists are rebuilt from scratch. SetupWorldMap must
    /// run before SetupReveals and SetupVehicle, because both read the lock states it sets.
    /// </summary>
    public void Setup(bool forGameSync = false)
    {
      _waypointsToReveal.Clear();
      _pathsToReveal.Clear();
      _totalPathsToReveal = 0;

      var host_player = PlayerManager.Singleton.NetworkedHostPlayer;
      Assert.Throw(host_player != null, "No host player for World Map.");
      if (host_player != null)
      {
        var save = host_player.Save as SaveGame;
        Assert.Throw(save != null, "No save for host player at World Map.");
        if (save != null)
        {
                    List<GameObject2d> sideMissions = Scene2d.Active.GetGameObjectsOfType<WorldMapSideMissionWaypoint>();

                    foreach (GameObject2d gameObject2D in sideMissions)
                    {
                        WorldMapSideMissionWaypoint sideMission = (WorldMapSideMissionWaypoint)gameObject2D;

                        // A side mission is queued for the redeemable reveal when the save lists
                        // its Id among the redeemables still to reveal. Side missions already
                        // queued are skipped, so repeated calls add no duplicates.
                        if (!_redeemableSideMissionsToReveal.Contains(sideMission))
                        {
                            if (save.RedeemableSideMissionsToReveal.Contains(sideMission.Id))
                            {
                                _redeemableSideMissionsToReveal.Add(sideMission);

                                if (!_statesStack.Contains(States.RevealRedeemableSideMission))
                                {
                                    _statesStack.Add(States.RevealRedeemableSideMission);
                                }
                            }
                        }
                    }

                    foreach (GameObject2d gameObject2D in sideMissions)
                    {
                        WorldMapSideMissionWaypoint sideMission = (WorldMapSideMissionWaypoint)gameObject2D;
                        // A side mission becomes available only if it needs at least one cameo
                        // type and every needed type has a non-zero count waiting in the save.
                        // Example: needs two types with counts 1 and 0, not revealed; needs no
                        // types, never revealed here.
                        bool canReveal = sideMission.NPCTypeNeeded.Count > 0;

                        if (_availableSideMissionsToReveal.Contains(sideMission))
                        {
                            canReveal = false;
                        }
                        else
                        {
                            foreach (CameoPickup.CameoType cameoTypeNeeded in sideMission.NPCTypeNeeded)
                            {
                                if (save.GetNumberOfCameoTypeToReveal(cameoTypeNeeded) == 0)
                                {
                                    canReveal = false;
                                }
                            }
                        }

                        if (canReveal)
                        {
                            _availableSideMissionsToReveal.Add(sideMission);

                            if (!_statesStack.Contains(States.RevealAvailableSideMission))
                            {
                                _statesStack.Add(States.RevealAvailableSideMission);
                            }
                        }
                    }
                }

                SetupWorldMap(save);
                foreach (WorldMapSideMissionWaypoint sideMission in _availableSideMissionsToReveal)
                {
                    // SetupWorldMap begins by calling SetupLocked on every waypoint, so this state
                    // is set after it. SetupReveals then counts JustUnlocked waypoints as newly
                    // reachable, which puts these side missions into the waypoint reveal.
                    sideMission.State = WorldMapWaypoint.LockState.JustUnlocked;
                }

                SetupReveals();
                SetupVehicle(forGameSync);
            }

            // SetupWorldMap left every path object toward an unlocked waypoint on its last frame.
            // The ones still to be revealed are rewound to frame 0 and paused here. Each one's
            // camera focus starts at its first anchor point, or at its position when it has none.
            foreach (var path in _pathsToReveal)
            {
                if (path.Animator.CurrentAnimation.CycleOnLastFrame)
                {
                    path.Animator.CurrentFrameID = 0;
                    path.Animator.Paused = true;
                }

                path.CameraFollowPosition = path.Animator.GetAnchorPointCount() > 0 ? path.Animator.GetAnchorPoint(0).ToVector3() : path.Position;
            }

            // Newly unlocked waypoints are deactivated here. StateRevealWaypoint later calls
            // StartReveal on them.
            foreach (var wp in _waypointsToReveal)
            {
                wp.Active = false;
            }

            //Start by revealing paths.
            if ((_totalPathsToReveal > 0 || _waypointsToReveal.Count > 0) && !_statesStack.Contains(States.RevealPaths))
            {
                // RevealPaths is queued after any side-mission reveals. It is queued even when
                // there are waypoints but no paths, because RevealPaths then moves straight on to
                // RevealWaypoint.
                _statesStack.Add(States.RevealPaths);
            }
        }

    
    /// <summary>
    /// Subscribes to debug cheats and to the side-mission request sent by side-mission waypoints.
    /// </summary>
    protected override void AddMessageLinks()
    {
      base.AddMessageLinks();
      LinkMessage((int)MessageType.Cheat);
            LinkMessage((int)GameMessageType.GoToSideMissionMenu);
        }

        /// <summary>
        /// Handles debug cheats and the side-mission request. The sender of GoToSideMissionMenu is
        /// cast directly to WorldMapSideMissionWaypoint, so only that type may send it.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
      base.ProcessMessage(sender, messageType, param);
      switch (messageType)
      {
        case (int)MessageType.Cheat:
          CheatMessageExtraInfo cheatInfo = param as CheatMessageExtraInfo;
          if (cheatInfo != null)
          {
            int cheat_id = cheatInfo.ID;
            switch (cheat_id)
            {
                            case 43:
                                {
                                    // On a level waypoint, this cheat raises the stage's
                                    // completion count, sets a fixed best time and asks the host's
                                    // save to write. On a side-mission waypoint it marks that side
                                    // mission completed instead.
                                    var levelWaypoint = _vehicle.CurrentWaypoint as WorldMapLevelWaypoint;

                                    var stageName = levelWaypoint?.StageName;

                                    if (!string.IsNullOrEmpty(stageName))
                                    {
                                        var save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
                                        if (save != null)
                                        {
                                            SaveGameLevelInfo oldInfo = save.GetOrCreateLevelInfo(stageName);

                                            // Debug hack to max out the challenges
                                            oldInfo.CompletionCount++;
                                            oldInfo.BestTime = 666.0f;

                                            save.SaveDisabled = false;
                                            save.RequestSave = true;
                                        }
                                    }
                                    else
                                    {
                                        var sideMission = _vehicle.CurrentWaypoint as WorldMapSideMissionWaypoint;
                                        if (sideMission != null)
                                        {
                                            var save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
                                            if (save != null)
                                            {
                                                save.OnSideMissionCompleted(sideMission.Id, true);
                                            }
                                        }
                                    }
                                }
                                break;
              case 56:
                // Moves every character panel to its next palette, wrapping to 0 past the
                // animator's highest texture ID. Example: with a maximum of 3, palette 3 becomes
                // 4, which is above 3, so both the palette and the texture ID go back to 0.
                foreach (CharacterSelectionPanel panel in _charContainer.Panels)
                {
                  panel.CurrentPalette++;
                  if (panel.CurrentPalette > panel.CharacterPanelAnimator.AnimationTextureIDMax)
                  {
                    panel.CharacterPanelAnimator.CurrentAnimationTextureID = 0;
                    panel.CurrentPalette = 0;
                  }
                }
                break;
            }
          }
          break;
        case (int)GameMessageType.GoToSideMissionMenu:
          // Stores the waypoint, passes its info to the side-mission menu and starts the fade.
          // FadeToState enters SideMission because _nextState is set first.
          _sideMissionMenuInstigator = (WorldMapSideMissionWaypoint) sender;
          _nextState = States.SideMission;
          _sideMissionMenu.SetSideMissionInfo((WorldMapSideMissionWaypoint) sender);
          _fsm.ChangeState((byte) States.FadeToState);
          break;
      }
    }

        /// <summary>
        /// Per-frame work shared by all states. It lets new controllers join, follows a change of
        /// input device, sets prompt and touch-button visibility from the current state, and opens
        /// the exit popup. base.Tick is called last, after these flags are set.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            bool someoneOverWaypoint = false;
            _charContainer.Tick(deltaTime);

            _menu.Tick(deltaTime);
            // The button prompts hide while the dashboard has focus or the exit popup is waiting.
            _buttonGroup.Visible = (!GameContextManager.Singleton.MultiDash.HasFocus && !_fsm.IsInState((byte)States.WaitForPopup));

            if (!DisableInput)
            {
                ulong control_id;
                // A press of Start, or failing that A, from a controller not yet bound to a player
                // adds a player, up to the container's maximum. Example: with a maximum of 2 and 2
                // players already present, the press is ignored.
                ParisInputType p_type = InputManagerBase.Singleton.SomeonePressedStart(false, out control_id);
                if (p_type == ParisInputType.None)
                {
                    p_type = InputManagerBase.Singleton.SomeonePressedA(false, true, out control_id);
                }

                if (p_type != ParisInputType.None && !PlayerManager.Singleton.ControllerAlreadyUsed(p_type, control_id))
                {
                    if (PlayerManager.Singleton.GetPlayerCount() < _charContainer.MaxPlayerAllowed)
                    {
                        PlayerManager.Singleton.AddPlayer(p_type, control_id, false);
                    }
                }

                // When a press comes from a different kind of device than the one the prompts are
                // drawn for, player 0 and the menu controller are bound to it and the prompts are
                // laid out again. With no current controller the type is COUNT, so any press
                // counts as a change.
                ParisInputType inputType = InputManagerBase.Singleton.SomeonePressedSomething(true, true, out control_id);
                if (inputType != ParisInputType.None)
                {
                    GamePadButtonType currentButton = Renderer.Singleton.ButtonRender.CurrentController != null ? Renderer.Singleton.ButtonRender.CurrentController.GetButtonType() : GamePadButtonType.COUNT;
                    GamePadButtonType newButton = InputManagerBase.Singleton.GetButtonType(inputType);

                    if (currentButton != newButton)
                    {
                        if (PlayerManager.Singleton.Players.Count > 0 && PlayerManager.Singleton.Players[0] != null)
                        {
                            PlayerManager.Singleton.Players[0].Reassign(inputType, control_id);
                        }

                        if (_menu.Controller != null)
                        {
                            _menu.Controller.SetInputType(inputType, control_id);
                        }

                        Renderer.Singleton.ButtonRender.CurrentController = _menu.Controller;
                        _buttonDisplay.RefreshLayout();
                    }
                }

                // Without the unlock purchase, the lock marker shows on level waypoints whose
                // stage name is "Stage" followed by a number of 3 or more. Example: "Stage02"
                // gives 2, so it stays hidden; "Stage05" gives 5, so it shows. Other waypoint
                // types never show it.
                if (!BuyIAP.HasUnlockedIAP())
                {
                    var lockWP = _vehicle.CurrentWaypoint as WorldMapLevelWaypoint;

                    if (lockWP != null && lockWP.StageName.StartsWith("Stage"))
                    {
                        if (Int32.Parse(lockWP.StageName.Substring(5)) >= 3)
                        {
                            _lock.Visible = true;
                        }
                        else
                        {
                            _lock.Visible = false;
                        }
                    }
                    else
                    {
                        _lock.Visible = false;
                    }
                }
                else
                {
                    _lock.Visible = false;
                }

                _findPlayersButton.Visible = false;
                // someoneOverWaypoint decides whether Accept is offered. It is always set while
                // waiting for players. Otherwise it needs the host in Vehicle, a local host that
                // has picked a character and is not holding RB to pan, and an idle vehicle on a
                // waypoint that allows interaction.
                if (_fsm.IsInState((byte)States.WaitingForPlayers))
                {
                    someoneOverWaypoint = true;
                }
                else if (NetworkManagerBase.Singleton.IsHost && _fsm.IsInState((byte)States.Vehicle) && _vehicle != null)
                {
                    PlayerInfo local_host = PlayerManager.Singleton.GetLocalHost();
                    if (local_host != null && local_host is GamePlayerInfo && !_menu.Controller.IsTriggered(_menu.Controller.MenuActionRB))
                    {
                        GamePlayerInfo info = (GamePlayerInfo)local_host;
                        if (info.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER && !_vehicle.IsMoving && _vehicle.CurrentWaypoint != null && _vehicle.CurrentWaypoint.CanInteract)
                        {
                            someoneOverWaypoint = true;
                        }
                    }
                }
            }

            if (IsAcceptJustTriggered())
            {
                //Reset pan position to its default.
                _panPosition = GameSettings.Singleton.WorldMapCameraOffset;
            }

            // Touch-screen users get on-screen touch buttons; controller users get button prompts.
            bool isUsingMouse = _menu.Controller != null && _menu.Controller.GetControllerType() == ParisInputType.Touch;

            // Touch input counts as "mouse" here. Cancel stays visible but cannot be pressed while
            // input is disabled, and hides during fades, the sub-screens and the side-mission
            // reveals.
            _cancelTouchButton.Interactable = isUsingMouse && !DisableInput
                                              && _fsm.CurrentState != (byte)States.SideMission
                                              && _fsm.CurrentState != (byte)States.TurtleLair
                                              && _fsm.CurrentState != (byte)States.RevealAvailableSideMission
                                              && _fsm.CurrentState != (byte)States.RevealRedeemableSideMission;

            _cancelTouchButton.Visible = isUsingMouse 
                                              && _fsm.CurrentState != (byte)States.SideMission
                                              && _fsm.CurrentState != (byte)States.FadeToState
                                              && _fsm.CurrentState != (byte)States.TurtleLair
                                              && _fsm.CurrentState != (byte)States.RevealAvailableSideMission
                                              && _fsm.CurrentState != (byte)States.RevealRedeemableSideMission;

            // The lair touch button's parent group shows only for touch input, while the lair is
            // hidden and no fade or side mission is running.
            _enterLairTouchButton.Parent.Visible = isUsingMouse 
                                                    && _turtleLair.Hidden
                                                    && !_fsm.IsInState((byte)States.FadeToState)
                                                    && !_fsm.IsInState((byte)States.SideMission);

            // The touch find-players button shows only while not connected to a session.
            _findPlayersTouchButton.Parent.Visible = isUsingMouse && !NetworkManagerBase.Singleton.IsConnected;

            // The controller Accept prompt follows someoneOverWaypoint. The touch Accept button is
            // always visible for touch input but can only be pressed over a waypoint and outside
            // the sub-screens.
            _acceptButton.Visible = (!isUsingMouse && someoneOverWaypoint);

            _acceptTouchButton.Interactable = isUsingMouse && someoneOverWaypoint
                                                           && _fsm.CurrentState != (byte)States.SideMission
                                                           && _fsm.CurrentState != (byte)States.TurtleLair;

            _acceptTouchButton.Visible = isUsingMouse;
            _enterLairButton.Visible = !isUsingMouse;
            _panCameraButton.Visible = !isUsingMouse;

            // True when any player is local. When none is, the exit popup is raised below without
            // any Cancel press.
            bool playerInGame = false;
            foreach (PlayerInfo p in PlayerManager.Singleton.Players)
            {
                if (p.IsLocalPlayer)
                {
                    playerInGame = true;
                }
            }

            bool hitCancel = false;
            // Cancel is read only on frames where the FSM reports no state change, in states
            // CanLeave allows, and with no dashboard focus and no popup showing.
            if (!_fsm.HasChanged)
            {
                if (CanLeave)
                {
                    if (!GameContextManager.Singleton.MultiDash.HasFocus
                    && !ContextManager.Singleton.Popup.Visible
                    && IsCancelJustTriggered())
                    {
                        hitCancel = true;
                    }
                }
            }


            // Both triggers lead to the same confirmation popup. Moving to WaitForPopup stops it
            // from being raised again on each frame, and ConfirmedExitPopup decides what happens
            // next.
            if ((!playerInGame || hitCancel) && !_fsm.IsInState((byte)States.WaitForPopup))
            {
                ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
                ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Point(0, 2), new Point(0, -1));
                ContextManager.Singleton.Popup.Show(PopupPriority.Urgent, LocManager.Singleton.GetString("mnuConfirmExitWorldMap"), Engine.System.Popup.PopupType.OkBack, _menu.Controller, ConfirmedExitPopup);
                _fsm.ChangeState((byte)States.WaitForPopup);
            }

            base.Tick(deltaTime);
        }

    /// <summary>
    /// The Accept prompt and the lock marker follow the vehicle's screen position on every frame,
    /// the lock 10 pixels left and 20 up. The menu draws before the base HUD, and the character
    /// panels draw last, on top.
    /// </summary>
    public override void Render()
    {
      if (_acceptButton.Visible)
      {
        _acceptButton.Position2D = _vehicle.GetScreenPosition();
      }

      if (_lock.Visible)
      {
        _lock.Position2D = _vehicle.GetScreenPosition() + new Vector2(-10, -20);
      }

      _menu.Render();

      base.Render();
      _charContainer.Render();
    }

        /// <summary>
        /// The limits follow the sector of the waypoint the vehicle is on. With no current
        /// waypoint, the previous limits stay.
        /// </summary>
        private void UpdateCameraLimits()
        {
            if (_vehicle.CurrentWaypoint == null)
            {
                return;
            }

            _camera.Limits = _vehicle.CurrentWaypoint.IsOnDimensionX ? _dimensionXBounds : _cityBounds;
        }

        /// <summary>
        /// A leaves: the host sends every guest to character select, while a guest just
        /// disconnects. Standing on a level waypoint stores it as LastStagePlayed, which
        /// SetupVehicle uses to place the vehicle next time. Cancel returns to Vehicle.
        /// </summary>
        private void ConfirmedExitPopup(MenuButtons button)
    {
      if (button == MenuButtons.Accept)
        {
            if (_charContainer != null)
            {
                if (NetworkManagerBase.Singleton.IsHost)
                {
                    BinaryWriter writer = _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GoToCharacterSelect);
                    NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
                }
                else
                {
                    NetworkManagerBase.Singleton.Disconnect();
                }

                if (_vehicle.CurrentWaypoint is WorldMapLevelWaypoint)
                {
                    SaveGame save = null;
                    PlayerInfo hostPlayer = PlayerManager.Singleton.NetworkedHostPlayer;
                    if (hostPlayer != null)
                    {
                        save = hostPlayer.Save as SaveGame;
                    }

                    if (save != null)
                    {
                        save.LastStagePlayed = (_vehicle.CurrentWaypoint as WorldMapLevelWaypoint).StageName;
                        save.SaveDisabled = false;
                        save.RequestSave = true;
                    }
                }

                // Both the host and a guest that has disconnected switch context here. The host's
                // guests switch when GoToCharacterSelect reaches their ReadContextMessage.
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 1f, Color.Black);
            }
        }
    else if (button == MenuButtons.Cancel)
    {
      // WaitForPopup has no exit of its own. This callback ends it, either by switching context or
      // by returning to Vehicle.
      ButtonDisplay.ActiveButtons = MenuButtons.None;
      _fsm.ChangeState((byte) States.Vehicle);
    }
  }

        /// <summary>
        /// Starts the teleport animation locally and, on the host, sends the destination so guests
        /// run the same transition. A guest that receives it calls this same method, and the IsHost
        /// check stops it from sending the message again.
        /// </summary>
        public void GoToDimensionX(WorldMapSectorTransitionWaypoint destination)
        {
            _destinationAfterTransition = destination;
            _fsm.ChangeState((byte)States.TransitionCityDimensionXTeleport);
            if (NetworkManagerBase.Singleton.IsHost)
            {
                BinaryWriter writer = _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GoToDimensionX);
                NetworkHelper.WriteGORef(writer, destination);
                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
            }
        }

        /// <summary>
        /// Same flow as GoToDimensionX with the GoToCity message. Both lead into the same teleport
        /// state; only _destinationAfterTransition decides where the vehicle lands.
        /// </summary>
        public void GoToCity(WorldMapSectorTransitionWaypoint destination)
        {
            _destinationAfterTransition = destination;
            _fsm.ChangeState((byte)States.TransitionCityDimensionXTeleport);
            if (NetworkManagerBase.Singleton.IsHost)
            {
                BinaryWriter writer = _charContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GoToCity);
                NetworkHelper.WriteGORef(writer, destination);
                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
            }
        }

        /// <summary>
        /// Fills the matching panel for the current waypoint. The type checks are exact, so
        /// subclasses of the level or side-mission waypoint types get no panel here.
        /// </summary>
        private void UpdateWaypointOverview()
        {
            if (_vehicle.CurrentWaypoint != null)
            {
                if (_vehicle.CurrentWaypoint.GetType() == typeof(WorldMapLevelWaypoint))
                {
                    UpdateLevelOverview();
                    _storyLevelOverview.Visible = true;
                }
                else if (_vehicle.CurrentWaypoint.GetType() == typeof(WorldMapSideMissionWaypoint))
                {
                    UpdateSideMissionOverview();
                    _sideMissionOverview.Visible = true;
                }
            }
        }

    /// <summary>
    /// Fills the level panel from the host's save: the episode header from the stage name,
    /// challenges done at the current difficulty over the stage's total, cameos plus collectibles
    /// picked up over the stage's total, and the best time when one is recorded. The best-time rows
    /// and the episode number start hidden on each call.
    /// </summary>
    private void UpdateLevelOverview()
    {
            _storyLevelOverviewBestTime.Visible = false;
            _storyLevelOverviewBestTimeValue.Visible = false;
            _episodeNumber.Visible = false;

            SaveGame save = null;
            PlayerInfo hostPlayer = PlayerManager.Singleton.NetworkedHostPlayer;
            if (hostPlayer != null)
            {
                save = hostPlayer.Save as SaveGame;
            }

            if (save != null && _vehicle.CurrentWaypoint != null && _vehicle.CurrentWaypoint.GetType() == typeof(WorldMapLevelWaypoint))
            {
                WorldMapLevelWaypoint wp = (WorldMapLevelWaypoint)_vehicle.CurrentWaypoint;

                string stageName = (!string.IsNullOrEmpty(((WorldMapLevelWaypoint)_vehicle.CurrentWaypoint).StageName) ? ((WorldMapLevelWaypoint)_vehicle.CurrentWaypoint).StageName : "");
                // The episode is the text after "Stage". Example: "Stage07" gives "07", which
                // fills the number format and makes the name loc ID "lvlEpisodeName07". The parsed
                // integer only checks that the text is a number; text that does not parse leaves
                // the header hidden.
                string stagePrefix = "Stage";
                int prefixIndex = stageName.IndexOf(stagePrefix);
                _episodeHeader.Visible = false;

                if (prefixIndex >= 0)
                {
                    try
                    {
                        string episode = stageName.Substring(prefixIndex + stagePrefix.Length);
                        int episodeNb = Convert.ToInt32(episode);
                        _episodeNumber.Visible = true;
                        _episodeNumber.TitleOverride = string.Format(_episodeNbLoc.GetString(), episode);

                        _episodeName.Text.ID = string.Format("lvlEpisodeName{0}", episode);
                        _episodeHeader.Visible = true;
                    }
                    catch
                    {
                        //just don't set the header
                    }
                }

                // The level info is fetched or created, so the panel still shows totals for a
                // stage that was never played.
                SaveGameLevelInfo oldInfo = save.GetOrCreateLevelInfo(wp.StageName);
                if (oldInfo != null)
                {
                    var stageData = StageList.Singleton.GetStageDataByName(wp.StageName);

                    // Totals fall back to 0 when the stage is missing from the stage list, giving
                    // values like "0/0".
                    int challengesTotal = 0;
                    if (stageData != null)
                    {
                        challengesTotal = stageData.GetChallenges().Count;
                    }

                    _storyLevelOverviewChallengesValues.OverrideString = oldInfo.GetChallengeCompletionCountForDifficulty(GameInfo.Singleton.DifficultySetting).ToString() + "/" + challengesTotal.ToString();

                    int collectiblesTotal = 0;
                    if (stageData != null)
                    {
                        collectiblesTotal = stageData.CameoPickups.Count + stageData.SideMissionCollectibles.Count;
                    }

                    _storyLevelOverviewCollectiblesValues.OverrideString = (oldInfo.CameosPickedUp.Count + oldInfo.CollectiblesPickedUp.Count).ToString() + "/" + collectiblesTotal.ToString();

                    if (oldInfo.BestTime != SaveGame.INVALID_TIME)
                    {
                        _storyLevelOverviewBestTime.Visible = true;
                        _storyLevelOverviewBestTimeValue.Visible = true;
                        // Formats with the TimeSpan minutes component, m:ss.fff. Example: 83.25
                        // seconds shows as 1:23.250. Because only the minutes component is shown,
                        // 3700 seconds shows as 1:40.000.
                        _storyLevelOverviewBestTimeValue.OverrideString = string.Format("{0:m\\:ss\\.fff}", TimeSpan.FromSeconds((double)oldInfo.BestTime));
                    }
                }
            }
        }

        /// <summary>
        /// Editor helper that snaps a straight path piece's ends to the nearest link point. End A
        /// is snapped by moving the whole piece. End B is snapped by setting the free-form end
        /// point, or by changing Size along the piece's axis. Corner pieces and non-path objects
        /// are left alone.
        /// </summary>
        public static void EditorSnapToNearest(GameObject2d instigator)
        {
            if (instigator == null)
            {
                return;
            }

            WorldMapPathPiece pathInstigator = instigator as WorldMapPathPiece;

            if (pathInstigator == null || pathInstigator.IsCorner)
            {
                // We can only deal with rectilinear shapes for now.
                return;
            }
            
            List<WorldMapWaypoint> waypoints = new List<WorldMapWaypoint>();
            List<WorldMapPathPiece> pathPieces = new List<WorldMapPathPiece>();
            // Every waypoint and path piece in the scene has ResetEditor called on it while the
            // candidate lists are built.
            foreach (GameObject2d go in instigator.Scene.GetGameObjectsOfType<GameObject2d>())
            {
                if (go is WorldMapWaypoint)
                {
                    WorldMapWaypoint wp = go as WorldMapWaypoint;
                    wp.ResetEditor();
                    waypoints.Add(wp);
                }
                else if (go is WorldMapPathPiece)
                {
                    WorldMapPathPiece path = go as WorldMapPathPiece;
                    path.ResetEditor();
                    pathPieces.Add(path);
                }
            }

            Vector2 pathPosA = pathInstigator.GetLinkPosA();
            Vector2 pathPosB = pathInstigator.GetLinkPosB();

            // The candidates are both ends of every other path piece and every direction's link
            // point on every waypoint. Squared distance is enough to rank them. There is no
            // distance limit, so an end always snaps when any candidate exists.
            for (int i = 0; i < 2; ++i)
            {
                Vector2 testPos = (i == 0) ? pathPosA : pathPosB;
                Vector2? nearestPos = null;
                float smallest = float.MaxValue;

                foreach (WorldMapPathPiece path in pathPieces)
                {
                    if (path != instigator)
                    {
                        Vector2 pos = path.GetLinkPosA();
                        float currentDist = Vector2.DistanceSquared(testPos, pos);
                        if (currentDist < smallest)
                        {
                            smallest = currentDist;
                            nearestPos = pos;
                        }

                        pos = path.GetLinkPosB();
                        currentDist = Vector2.DistanceSquared(testPos, pos);
                        if (currentDist < smallest)
                        {
                            smallest = currentDist;
                            nearestPos = pos;
                        }
                    }
                }

                foreach (WorldMapWaypoint wp in waypoints)
                {
                    for (int j = 0; j < (int)WorldMapWaypoint.Direction.Count; ++j)
                    {
                        Vector2 pos = wp.GetLinkPos((WorldMapWaypoint.Direction)j);
                        float currentDist = Vector2.DistanceSquared(testPos, pos);
                        if (currentDist < smallest)
                        {
                            smallest = currentDist;
                            nearestPos = pos;
                        }
                    }
                }

                if (nearestPos.HasValue)
                {
                    if (i == 0)
                    {
                        pathInstigator.Position = nearestPos.Value.ToVector3();
                    }
                    else if (pathInstigator.Path == WorldMapPathPiece.PathType.FreeForm)
                    {
                        pathInstigator.FreeFormEndPosition = nearestPos.Value;
                    }
                    else
                    {
                        switch (pathInstigator.Path)
                        {
                            // Size changes only toward larger Y (or X): the gap from the start is
                            // truncated to an int. A target behind the start leaves Size
                            // unchanged. Example: start Y 100, target Y 164.7 gives Size 64.
                            case WorldMapPathPiece.PathType.StraigthUD:
                                if (nearestPos.Value.Y > pathInstigator.Position.Y)
                                {
                                    pathInstigator.Size = (int)(nearestPos.Value.Y - pathInstigator.Position.Y);
                                }
                                break;
                            case WorldMapPathPiece.PathType.StraigthLR:
                                if (nearestPos.Value.X > pathInstigator.Position.X)
                                {
                                    pathInstigator.Size = (int)(nearestPos.Value.X - pathInstigator.Position.X);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on every frame from the vehicle states. Panel visibility is recomputed on each
        /// call, but the panel contents refresh only when the current waypoint changes. While the
        /// vehicle moves, or has no waypoint, every panel hides.
        /// </summary>
        private void UpdateWaypointInfo()
        {            
            if (_vehicle.IsMoving || _vehicle.CurrentWaypoint == null)
            {
                _episodeHeader.Visible = false;
                _storyLevelOverview.Visible = false;
                _sideMissionOverview.Visible = false;
            }
            else
            {
                _storyLevelOverview.Visible = (_vehicle.CurrentWaypoint.GetType() == typeof(WorldMapLevelWaypoint));
                _sideMissionOverview.Visible = (_vehicle.CurrentWaypoint.GetType() == typeof(WorldMapSideMissionWaypoint));
                _episodeHeader.Visible = _sideMissionOverview.Visible || _storyLevelOverview.Visible;
            }

            if (_vehicle.CurrentWaypoint == _lastUpdateWaypointInfo)
            {
                return;
            }

            UpdateWaypointOverview();
            _lastUpdateWaypointInfo = _vehicle.CurrentWaypoint;
        }

        /// <summary>
        /// Reuses the episode header. The number line shows the localised side-mission label, the
        /// title line shows the waypoint's overview title, and the panel shows its description.
        /// Callers check the waypoint type first.
        /// </summary>
        private void UpdateSideMissionOverview()
        {
            WorldMapSideMissionWaypoint sideMission = _vehicle.CurrentWaypoint as WorldMapSideMissionWaypoint;
            _episodeHeader.Visible = true;
            _episodeNumber.Visible = true;
            _episodeNumber.TitleOverride = LocManager.Singleton.GetString("mnuSideMission");
            _episodeName.Text.ID = sideMission.OverviewTitle.ID;
            _sideMissionOverviewDescription.Text = sideMission.OverviewDescription;
        }

        /// <summary>
        /// Rebuilds links from end positions. For each path end not yet linked, it looks for
        /// another path end within epsilon that is also free, then for a free waypoint link point
        /// within epsilon, and records the link on both sides. Nothing runs while the context is
        /// serializing.
        /// </summary>
        public static void UpdateLinksEditor()
        {
            if (ContextManager.Singleton.Serializing)
            {
                return;
            }

            List<WorldMapWaypoint> waypoints = new List<WorldMapWaypoint>();
            List<WorldMapPathPiece> pathPieces = new List<WorldMapPathPiece>();

            foreach (GameObject2d go in Scene2d.Active.GetGameObjectsOfType<WorldMapWaypoint>())
            {
                waypoints.Add((WorldMapWaypoint)go);
            }

            foreach (GameObject2d go in Scene2d.Active.GetGameObjectsOfType<WorldMapPathPiece>())
            {
                pathPieces.Add((WorldMapPathPiece)go);
            }

            foreach (WorldMapWaypoint wp in waypoints)
            {
                wp.ResetEditor();
            }

            foreach (WorldMapPathPiece path in pathPieces)
            {
                path.ResetEditor();
            }

            for (int current = 0; current < pathPieces.Count; ++current)
            {
                WorldMapPathPiece path = pathPieces[current];

                if (!path.LinkA.IsValid)
                {
                    Vector2 posA = path.GetLinkPosA();

                    for (int other = 0; other < pathPieces.Count; ++other)
                    {
                        if (other == current)
                        {
                            continue;
                        }

                        WorldMapPathPiece otherPath = pathPieces[other];
                        // The link types are stored as mirrored pairs. AtoB on one side is BtoA on
                        // the other, while AtoA and BtoB are the same from both sides. A waypoint
                        // side records WPtoA or WPtoB to name which end of the path it meets.
                        if (ParisMath.WithinEpsilon(posA, otherPath.GetLinkPosA()) && !otherPath.LinkA.IsValid)
                        {
                            path.LinkA.Destination = otherPath;
                            path.LinkA.Link = WorldMapPathLink.LinkType.AtoA;
                            otherPath.LinkA.Destination = path;
                            otherPath.LinkA.Link = WorldMapPathLink.LinkType.AtoA;
                            break;
                        }

                        if (ParisMath.WithinEpsilon(posA, otherPath.GetLinkPosB()) && !otherPath.LinkB.IsValid)
                        {
                            path.LinkA.Destination = otherPath;
                            path.LinkA.Link = WorldMapPathLink.LinkType.AtoB;
                            otherPath.LinkB.Destination = path;
                            otherPath.LinkB.Link = WorldMapPathLink.LinkType.BtoA;
                            break;
                        }
                    }

                    foreach (WorldMapWaypoint wp in waypoints)
                    {
                        for (int dir = 0; dir < (int)WorldMapWaypoint.Direction.Count; ++dir)
                        {
                            if (ParisMath.WithinEpsilon(posA, wp.GetLinkPos((WorldMapWaypoint.Direction)dir)) && !wp.PathLink[dir].IsValid)
                            {
                                path.LinkA.Destination = wp;
                                path.LinkA.Link = WorldMapPathLink.LinkType.AtoWP;
                                wp.PathLink[dir].Destination = path;
                                wp.PathLink[dir].Link = WorldMapPathLink.LinkType.WPtoA;
                                break;
                            }
                        }
                    }
                }

                if (!path.LinkB.IsValid)
                {
                    Vector2 posB = path.GetLinkPosB();

                    for (int other = 0; other < pathPieces.Count; ++other)
                    {
                        if (other == current)
                        {
                            continue;
                        }

                        WorldMapPathPiece otherPath = pathPieces[other];
                        if (ParisMath.WithinEpsilon(posB, otherPath.GetLinkPosA()) && !otherPath.LinkA.IsValid)
                        {
                            path.LinkB.Destination = otherPath;
                            path.LinkB.Link = WorldMapPathLink.LinkType.BtoA;
                            otherPath.LinkA.Destination = path;
                            otherPath.LinkA.Link = WorldMapPathLink.LinkType.AtoB;
                            break;
                        }

                        if (ParisMath.WithinEpsilon(posB, otherPath.GetLinkPosB()) && !otherPath.LinkB.IsValid)
                        {
                            path.LinkB.Destination = otherPath;
                            path.LinkB.Link = WorldMapPathLink.LinkType.BtoB;
                            otherPath.LinkB.Destination = path;
                            otherPath.LinkB.Link = WorldMapPathLink.LinkType.BtoB;
                            break;
                        }
                    }

                    foreach (WorldMapWaypoint wp in waypoints)
                    {
                        for (int dir = 0; dir < (int)WorldMapWaypoint.Direction.Count; ++dir)
                        {
                            if (ParisMath.WithinEpsilon(posB, wp.GetLinkPos((WorldMapWaypoint.Direction)dir)) && !wp.PathLink[dir].IsValid)
                            {
                                path.LinkB.Destination = wp;
                                path.LinkB.Link = WorldMapPathLink.LinkType.BtoWP;
                                wp.PathLink[dir].Destination = path;
                                wp.PathLink[dir].Link = WorldMapPathLink.LinkType.WPtoB;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk from a waypoint through every direction it may unlock, collecting
        /// reachable waypoints and the path pieces leading to them. It also changes map state on
        /// the way: it unlocks the far link, completes vehicle transitions, and force-completes
        /// sector transitions with their paired waypoint. With unlockedExclusively, a waypoint is
        /// added only if this waypoint alone unlocks it or it can be crossed from this side.
        /// </summary>
        private void GetUnlockedWaypointsFrom(WorldMapWaypoint wp, ref List<WorldMapWaypoint> waypointsToUnlock, ref List<WorldMapPathPiece> pathsToWaypointsToUnlock, bool unlockedExclusively = false)
        {
            WorldMapWaypoint unlockedWP = null;
            WorldMapPathLink pathToUnlockedWP = null;
            List<WorldMapPathPiece> pathsToUnlockedWPDummy = new List<WorldMapPathPiece>();
            for (int dir = 0; dir < (int)WorldMapWaypoint.Direction.Count; ++dir)
            {
                pathsToUnlockedWPDummy.Clear();
                WorldMapWaypoint.Direction wpDir = (WorldMapWaypoint.Direction)dir;
                if (wp.GetLinkedWaypoint(wpDir, ref unlockedWP, ref pathToUnlockedWP, ref pathsToUnlockedWPDummy))
                {
                    if (wp.CanUnlock(wpDir, unlockedWP))
                    {
                        unlockedWP.UnlockLink(pathToUnlockedWP);

                        bool canCross = unlockedWP.CanCrossFrom(wpDir);
                        // The Contains check on waypointsToUnlock is what stops the recursion from
                        // going round a loop of links.
                        if (!waypointsToUnlock.Contains(unlockedWP)
                           && ((!unlockedExclusively || unlockedWP.IsExclusivelyUnlockedBy(wp)) || canCross))
                        {
                            waypointsToUnlock.Add(unlockedWP);
                            foreach (WorldMapPathPiece path in pathsToUnlockedWPDummy)
                            {
                                if (!pathsToWaypointsToUnlock.Contains(path))
                                {
                                    pathsToWaypointsToUnlock.Add(path);
                                }
                            }

                            // The walk stops at a completed level waypoint that cannot be crossed
                            // from this side. Every other waypoint, and any crossable one,
                            // continues the walk.
                            if (unlockedWP.State != WorldMapWaypoint.LockState.Completed
                                || canCross
                                || !(unlockedWP is WorldMapLevelWaypoint))
                            {
                                GetUnlockedWaypointsFrom(unlockedWP, ref waypointsToUnlock, ref pathsToWaypointsToUnlock, unlockedExclusively);
                            }

                            // Vehicle transition waypoints count as completed as soon as the walk
                            // reaches them.
                            if (unlockedWP is WorldMapVehicleTransitionWaypoint)
                            {
                                unlockedWP.SetupCompleted();
                                unlockedWP.ProcessCompleted();
                            }

                            WorldMapWaypoint.UnlockType type = wp.GetUnlockType(wpDir);
                            // A force unlock needs four things: the far waypoint is locked but can
                            // be unlocked, the link's rule is OnCompleteAndForceUnlock, and this
                            // waypoint is completed.
                            bool forceLevelWaypointUnlock = (unlockedWP.State == WorldMapWaypoint.LockState.Locked
                                                             && unlockedWP.CanBeUnlocked()
                                                             && type == WorldMapWaypoint.UnlockType.OnCompleteAndForceUnlock
                                                             && wp.State == WorldMapWaypoint.LockState.Completed);

                            // A sector transition that is force-unlocked is completed together
                            // with its paired waypoint in the other sector, and the walk continues
                            // from that pair if it has not been visited yet.
                            if (unlockedWP is WorldMapSectorTransitionWaypoint && forceLevelWaypointUnlock)
                            {
                                unlockedWP.SetupCompleted();
                                unlockedWP.ProcessCompleted();
                                WorldMapSectorTransitionWaypoint unlockedTransition = unlockedWP as WorldMapSectorTransitionWaypoint;
                                if (unlockedTransition.DestinationWaypoint != null)
                                {
                                    WorldMapSectorTransitionWaypoint destination = unlockedTransition.DestinationWaypoint.Object as WorldMapSectorTransitionWaypoint;
                                    Assert.Throw(destination != null, "Invalid DestinationWaypoint; it must be another WorldMapTransitionWaypoint.");
                                    if (destination != null)
                                    {
                                        // The pair must sit in different sectors: exactly one of
                                        // the two is on Dimension X.
                                        bool destinationValid = (unlockedTransition.IsOnDimensionX && !destination.IsOnDimensionX)
                                                                || (!unlockedTransition.IsOnDimensionX && destination.IsOnDimensionX);
                                        Assert.Throw(destinationValid, "There must be a waypoint in the city & another in the Dimension X.");
                                        if (destinationValid)
                                        {
                                            if (destination.State != WorldMapWaypoint.LockState.Completed)
                                            {
                                                destination.SetupCompleted();
                                                destination.ProcessCompleted();
                                            }

                                            if (!waypointsToUnlock.Contains(destination))
                                            {
                                                waypointsToUnlock.Add(destination);
                                                GetUnlockedWaypointsFrom(destination, ref waypointsToUnlock, ref pathsToWaypointsToUnlock, unlockedExclusively);
                                            }
                                        }
                                    }
                                }
                            }

                            // A waypoint that is not completed, and either cannot be unlocked
                            // itself or is a sector transition, also pulls in the waypoint beyond
                            // it when it passes through. The waypoint beyond is added but not
                            // walked from. The passthrough waypoint is then set to
                            // unlocked-but-hidden.
                            if (!forceLevelWaypointUnlock && unlockedWP.State != WorldMapWaypoint.LockState.Completed)
                            {
                                if (!unlockedWP.CanBeUnlocked() || unlockedWP is WorldMapSectorTransitionWaypoint)
                                {
                                    if (unlockedWP.OnEnterEvent == WorldMapWaypoint.EnterEventType.Passthrough
                                        || (unlockedWP.OnEnterEvent == WorldMapWaypoint.EnterEventType.PassthroughIfHidden
                                        && unlockedWP.State != WorldMapWaypoint.LockState.UnlockedButHidden))
                                    {
                                        // Passthrough waypoints also unlock the waypoint on their other side.
                                        WorldMapWaypoint sndUnlockedWP = null;
                                        WorldMapPathLink pathToSndUnlockedWP = null;
                                        // Finds which side the walk came in by, by matching the
                                        // link it arrived on.
                                        for (int secondDir = 0; secondDir < (int)WorldMapWaypoint.Direction.Count; ++secondDir)
                                        {
                                            if (pathToUnlockedWP == unlockedWP.PathLink[secondDir])
                                            {
                                                bool canExit = false;
                                                //Priority: go through the opposite dir, as it is likely the one we're expecting.
                                                WorldMapWaypoint.Direction oppositeDir = WorldMapWaypoint.GetOppositeDirection((WorldMapWaypoint.Direction)secondDir);
                                                if (unlockedWP.GetLinkedWaypoint(oppositeDir, ref sndUnlockedWP, ref pathToSndUnlockedWP))
                                                {
                                                    if (!waypointsToUnlock.Contains(sndUnlockedWP))
                                                    {
                                                        waypointsToUnlock.Add(sndUnlockedWP);
                                                    }

                                                    canExit = true;
                                                }

                                                //If we failed, check if there's another path to exit, but there should be only one.
                                                if (canExit)
                                                {
                                                    break;
                                                }

                                                // The fallback accepts any side except the entry and
                                                // its opposite, as long as it leads to a waypoint it
                                                // may unlock. Example: entering from one side with
                                                // no exit opposite, a single open perpendicular side
                                                // is used. Two such sides fail the assert.
                                                int numExit = 0;
                                                for (int exitDir = 0; exitDir < (int)WorldMapWaypoint.Direction.Count; ++exitDir)
                                                {
                                                    if (secondDir != exitDir && secondDir != (int)WorldMapWaypoint.GetOppositeDirection((WorldMapWaypoint.Direction)exitDir)
                                                        && unlockedWP.GetLinkedWaypoint((WorldMapWaypoint.Direction)exitDir, ref sndUnlockedWP, ref pathToSndUnlockedWP)
                                                        && unlockedWP.CanUnlock((WorldMapWaypoint.Direction)exitDir, sndUnlockedWP))
                                                    {
                                                        if (!waypointsToUnlock.Contains(sndUnlockedWP))
                                                        {
                                                            waypointsToUnlock.Add(sndUnlockedWP);
                                                        }

                                                        ++numExit;
                                                    }
                                                }

                                                Assert.Throw(numExit <= 1, "Waypoint \"{0}\" is {1} but has more than one passthrough destination available.", unlockedWP.Name, unlockedWP.OnEnterEvent);
                                                break;
                                            }
                                        }

                                        unlockedWP.SetupUnlockedButHidden();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if something newly reachable was found through wp. It passes through
        /// completed waypoints that can be crossed, through hidden ones and through vehicle
        /// transitions. It stops at JustUnlocked waypoints, and at sector transitions when wp is
        /// the level just completed, adding those. Both output lists are checked before each step,
        /// so listed waypoints are not walked again.
        /// </summary>
        private bool GetNewlyUnlockedWaypointsFrom(WorldMapWaypoint wp,  ref List<WorldMapWaypoint> waypointsNewlyUnlocked, ref List<WorldMapWaypoint> waypointsUsedToReachThem, ref List<WorldMapPathPiece> pathsToWaypointsNewlyUnlocked)
        {
            WorldMapWaypoint unlockedWP = null;
            WorldMapPathLink pathToUnlockedWP = null;
            List<WorldMapPathPiece> pathsToUnlockedWPDummy = new List<WorldMapPathPiece>();

            bool accessible = false;
            for (int dir = 0; dir < (int)WorldMapWaypoint.Direction.Count; ++dir)
            {
                unlockedWP = null;
                pathToUnlockedWP = null;
                pathsToUnlockedWPDummy.Clear();
                WorldMapWaypoint.Direction wpDir = (WorldMapWaypoint.Direction)dir;

                if (wp.GetLinkedWaypoint(wpDir, ref unlockedWP, ref pathToUnlockedWP, ref pathsToUnlockedWPDummy))
                {
                    if (wp.CanUnlock(wpDir, unlockedWP))
                    {
                        if (!waypointsNewlyUnlocked.Contains(unlockedWP) && !waypointsUsedToReachThem.Contains(unlockedWP))
                        {
                            bool unlockWPIsNewlyAccessible = false;
                            if (unlockedWP.State == WorldMapWaypoint.LockState.Completed)
                            {
                                //The WP on the other end of this link has been completed.
                                //Continue testing if the completed wp can open the way to more unlocked waypoints.
                                if (unlockedWP.CanCrossFrom(wpDir))
                                {
                                    unlockWPIsNewlyAccessible = GetNewlyUnlockedWaypointsFrom(unlockedWP, ref waypointsNewlyUnlocked, ref waypointsUsedToReachThem, ref pathsToWaypointsNewlyUnlocked);
                                }
                                //Only highlight the ones coming from the just completed wp.
                                if (_waypointJustCompleted == wp)
                                {
                                    foreach (WorldMapPathPiece path in pathsToUnlockedWPDummy)
                                    {
                                        if (!pathsToWaypointsNewlyUnlocked.Contains(path))
                                        {
                                            pathsToWaypointsNewlyUnlocked.Add(path);
                                        }
                                    }
                                }
                            }
                            else if (unlockedWP.State == WorldMapWaypoint.LockState.UnlockedButHidden || unlockedWP is WorldMapVehicleTransitionWaypoint)
                            {
                                unlockWPIsNewlyAccessible = GetNewlyUnlockedWaypointsFrom(unlockedWP, ref waypointsNewlyUnlocked, ref waypointsUsedToReachThem, ref pathsToWaypointsNewlyUnlocked);
                            }
                            else if (unlockedWP is WorldMapSectorTransitionWaypoint)
                            {
                                //Don't bother checking how the transition wp was unlocked if we didn't just complete a level.
                                if (_waypointJustCompleted == wp)
                                {
                                    unlockWPIsNewlyAccessible = true;
                                    waypointsNewlyUnlocked.Add(unlockedWP);
                                }
                            }
                            else  if(unlockedWP.State == WorldMapWaypoint.LockState.JustUnlocked)
                            {
                                unlockWPIsNewlyAccessible = true;
                                waypointsNewlyUnlocked.Add(unlockedWP);
                            }

                            // Each waypoint on a successful route is recorded, and the path pieces
                            // leading to it are added, so every link between the start and a new
                            // waypoint gets revealed.
                            if (unlockWPIsNewlyAccessible)
                            {
                                waypointsUsedToReachThem.Add(unlockedWP);
                                foreach (WorldMapPathPiece path in pathsToUnlockedWPDummy)
                                {
                                    if (!pathsToWaypointsNewlyUnlocked.Contains(path))
                                    {
                                        pathsToWaypointsNewlyUnlocked.Add(path);
                                    }
                                }

                                accessible = true;
                            }
                        }
                    }
                }
            }

            return accessible;
        }

        /// <summary>
        /// This writes a flag, the host's save when the flag is set, the pending sector
        /// destination, the current state byte, the character panels and then the base data.
        /// ReadNetworkGameSync reads these in that order.
        /// </summary>
        public override void WriteNetworkGameSync(BinaryWriter writer)
    {
      SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;

      bool canWrite = save != null && NetworkManagerBase.Singleton.IsHost;
      // Only the host writes a save. Other senders write false, so the reader moves straight on to
      // the destination reference.
      writer.Write(canWrite);
      if (canWrite)
      {
        save.WritePacket(writer, PlayerManager.Singleton.LocalHostPlayer);
      }
      // May be null when no sector transition is pending.
      NetworkHelper.WriteGORef(writer, _destinationAfterTransition);
      writer.Write(_fsm.CurrentState);
      _charContainer.WriteNetworkGameSync(writer);
      
      base.WriteNetworkGameSync(writer);
    }

    /// <summary>
    /// Reads fields in the same order WriteNetworkGameSync wrote them. A received save is applied
    /// to the host's player and the map is rebuilt with Setup(true), which leaves the vehicle where
    /// it is. The Turtle Lair, fade, waiting-for-players and popup states are not copied; the
    /// reader stays in its current state in those cases.
    /// </summary>
    public override bool ReadNetworkGameSync(BinaryReader reader)
    {
      bool res_save = reader.ReadBoolean();
      if (res_save)
      {
        PlayerManager.Singleton.NetworkedHostPlayer.Save.ReadPacket(reader);
        PlayerManager.Singleton.NetworkedHostPlayer.NetworkUpdated = true;
        Setup(true);
      }

      _destinationAfterTransition = (WorldMapSectorTransitionWaypoint)NetworkHelper.ReadGORef(reader);
      byte fsm_state = reader.ReadByte();
      if (fsm_state != (byte)States.TurtleLair &&
          fsm_state != (byte)States.FadeToState &&
          fsm_state != (byte)States.WaitingForPlayers &&
          fsm_state != (byte)States.WaitForPopup)
      {
        _fsm.SetState(fsm_state);
      }
      // The level panel, camera limits and camera position are refreshed to match the received
      // state.
      UpdateLevelOverview();
      UpdateCameraLimits();
      _charContainer.ReadNetworkGameSync(reader);
      Scene2d.Active.CurrentCamera.ForceReset = true;
      return base.ReadNetworkGameSync(reader);
    }

    /// <summary>
    /// Sets every waypoint's lock state from the save in passes. It locks everything, completes the
    /// completed waypoints (all of them under the UnlockWorldMap cheat) and unlocks the first
    /// stage, walks from each of these to unlock what they reach, and marks what the first clear of
    /// the just-played level freed as JustUnlocked. It then shows every path object toward an
    /// unlocked waypoint at its last frame. The completed and unlocked passes run again after that.
    /// </summary>
    private void SetupWorldMap(SaveGame save)
    {
      Debug.Assert(save != null, "No save for players, it is possible main menu cheat has failed.");

      List<WorldMapWaypoint> wps = new List<WorldMapWaypoint>();
      foreach (GameObject2d go in Scene2d.Active.GetGameObjectsOfType<WorldMapWaypoint>())
      {
        wps.Add((WorldMapWaypoint) go);
      }

      //First, lock everything.
      foreach (WorldMapWaypoint wp in wps)
      {
        wp.SetupLocked();
      }

      //Second, unlock what we completed.
      _waypointsCompleted.Clear();
      foreach (WorldMapWaypoint wp in wps)
      {
        
        //Unlock the one we've completed
        if (wp.WasCompleted() || CheatManager.Singleton.IsActive((int)CheatType.UnlockWorldMap))
        {
          wp.SetupCompleted();
          _waypointsCompleted.Add(wp);
        }
        else
        {
          //But unlock the first one.
          WorldMapLevelWaypoint levelWaypoint = wp as WorldMapLevelWaypoint;
          // The first stage's waypoint is unlocked and added to the starting points even when it
          // is not completed, so the walk also starts from it.
          if (levelWaypoint != null && levelWaypoint.StageName == GameSettings.Singleton.FirstStageName)
          {
            wp.SetupUnlocked();
            _waypointsCompleted.Add(wp);
          }
        }
      }

      foreach (WorldMapWaypoint wp in _waypointsCompleted)
      {
        wp.ProcessCompleted();
      }

      _waypointJustCompleted = null;

      //Second, find unlocked waypoints.
      List<WorldMapWaypoint> unlockedWaypoints = new List<WorldMapWaypoint>();

      //But unlock the first one.
      foreach (WorldMapWaypoint wp in wps)
      {
        WorldMapLevelWaypoint levelWaypoint = wp as WorldMapLevelWaypoint;
        // The uncompleted first stage is also listed as unlocked, so it goes through the unlocked
        // passes below.
        if (levelWaypoint != null && levelWaypoint.StageName == GameSettings.Singleton.FirstStageName && !_waypointsCompleted.Contains(wp))
        {
          unlockedWaypoints.Add(wp);
        }
      }

      List<WorldMapPathPiece> pathsToUnlockedWaypoints = new List<WorldMapPathPiece>();
      List <WorldMapWaypoint> specialJustUnlockedWaypoint = new List<WorldMapWaypoint>();

      foreach (WorldMapWaypoint completedwp in _waypointsCompleted)
      {
        var dummyUnlockedWaypoints = new List<WorldMapWaypoint>();
        var dummyPathsToUnlockedWaypoints = new List<WorldMapPathPiece>();

        // This walk runs with unlockedExclusively false, so it collects everything each starting
        // point can reach.
        GetUnlockedWaypointsFrom(completedwp, ref dummyUnlockedWaypoints, ref dummyPathsToUnlockedWaypoints, false);

        foreach (WorldMapWaypoint unlockedWP in dummyUnlockedWaypoints)
        {
          if (!unlockedWaypoints.Contains(unlockedWP) && !_waypointsCompleted.Contains(unlockedWP))
          {
            unlockedWaypoints.Add(unlockedWP);
          }
        }

        foreach (WorldMapPathPiece path in dummyPathsToUnlockedWaypoints)
        {
          if (!pathsToUnlockedWaypoints.Contains(path))
          {
            pathsToUnlockedWaypoints.Add(path);
          }
        }

        if (completedwp is WorldMapLevelWaypoint  
          && GameInfo.Singleton.HasJustCompletedCurrentLevel 
          && GameInfo.Singleton.CurrentStageData != null)
        {
          // The combination of:
          //   - HasJustCompletedCurrentLevel 
          //   - The stage data matching the waypoint
          //   - The save reporting the current stage has been completed (CompletionCount > 0)
          // ... allows us to work out which waypoint to poi to.
          WorldMapLevelWaypoint completedLevelwp = (WorldMapLevelWaypoint)completedwp;
          if (completedLevelwp.StageName == GameInfo.Singleton.CurrentStageData.Name)
          {
            var lvlInfo = save.GetLevelInfo(GameInfo.Singleton.CurrentStageData.Name);
            // Only a first clear, with a count of at most 1, sets _waypointJustCompleted. Later
            // clears of the same stage reveal nothing new.
            if (lvlInfo != null
              && lvlInfo.CompletionCount <= 1)
            {
              _waypointJustCompleted = completedLevelwp;

              var unlocked_waypoints = new List<WorldMapWaypoint>();

              var unlocked_paths = new List<WorldMapPathPiece>();

              // The second walk runs with unlockedExclusively true. Only waypoints this level
              // alone unlocks, or that can be crossed from it, are marked JustUnlocked below.
              GetUnlockedWaypointsFrom(completedLevelwp, ref unlocked_waypoints, ref unlocked_paths, true);

              foreach (var unlocked_wp in unlocked_waypoints)
              {
                specialJustUnlockedWaypoint.Add(unlocked_wp);
              }
            }
          }
        }

      }

      foreach (WorldMapWaypoint wp in unlockedWaypoints)
      {
        // Waypoints the walk set to unlocked-but-hidden keep that state. The special ones are set
        // to JustUnlocked after SetupUnlocked, so the later reveal search picks them up.
        if (wp.State != WorldMapWaypoint.LockState.UnlockedButHidden)
        {
          wp.SetupUnlocked();
        }

        if (specialJustUnlockedWaypoint.Contains(wp))
        {
          wp.State = WorldMapWaypoint.LockState.JustUnlocked;
        }

        wp.ProcessUnlocked();

        // Paths from a visible unlocked waypoint to any neighbour that is not locked and that it
        // may unlock are also shown.
        if (wp.State == WorldMapWaypoint.LockState.Unlocked || wp.State == WorldMapWaypoint.LockState.JustUnlocked)
        {
          for (int dir = 0; dir < (int)WorldMapWaypoint.Direction.Count; ++dir)
          {
            WorldMapWaypoint unlockedWP = null;
            WorldMapPathLink pathToUnlockedWP = null;
            List<WorldMapPathPiece> pathsToUnlockedWPDummy = new List<WorldMapPathPiece>();
            if (wp.GetLinkedWaypoint((WorldMapWaypoint.Direction)dir, ref unlockedWP, ref pathToUnlockedWP, ref pathsToUnlockedWPDummy))
            {
              if (unlockedWP.State != WorldMapWaypoint.LockState.Locked
                    && wp.CanUnlock((WorldMapWaypoint.Direction)dir, unlockedWP))
              {
                foreach (WorldMapPathPiece path in pathsToUnlockedWPDummy)
                {
                  if (!pathsToUnlockedWaypoints.Contains(path))
                  {
                    pathsToUnlockedWaypoints.Add(path);
                  }
                }
              }
            }
          }
        } 
      }

      foreach (WorldMapPathPiece path in pathsToUnlockedWaypoints)
      {
        if (!String.IsNullOrEmpty(path.PathRevealObject))
        {
          BasicAnimatedGameObject revealObject = (BasicAnimatedGameObject)Scene2d.Active.GetGameObject2dByName(path.PathRevealObject);
          Assert.Throw(revealObject != null, "Could not find matching BasicAnimatedGameObject for PathRevealObject '{0}'.", path.PathRevealObject);
          if (revealObject != null)
          {
            revealObject.Active = true;
            revealObject.Animator.Visible = true;

            // An animation that holds its last frame is parked on that frame and paused, so the
            // path appears already drawn. Setup later rewinds the ones that still have to be
            // revealed.
            if (revealObject.Animator.CurrentAnimation.CycleOnLastFrame)
            {
              revealObject.Animator.CurrentFrameID = revealObject.Animator.CurrentAnimationFrameCount - 1;
              revealObject.Animator.Paused = true;
            }
          }
        }
      }

      foreach (WorldMapWaypoint wp in _waypointsCompleted)
      {
        wp.ProcessCompleted();
      }

      foreach (WorldMapWaypoint wp in unlockedWaypoints)
      {
        if (wp.State != WorldMapWaypoint.LockState.UnlockedButHidden)
        {
          wp.SetupUnlocked();
        }

        if (specialJustUnlockedWaypoint.Contains(wp))
        {
          wp.State = WorldMapWaypoint.LockState.JustUnlocked;
        }

        wp.ProcessUnlocked();
      }
    }

        /// <summary>
        /// Runs a newly-unlocked search from every level waypoint, with fresh lists for each start.
        /// Path objects with a reveal object are queued only once each and counted in
        /// _totalPathsToReveal, which the RevealPaths constructor checks against the queue length.
        /// </summary>
        private void SetupReveals()
        {
            List<GameObject2d> initialWps = Scene2d.Active.GetGameObjectsOfType<WorldMapLevelWaypoint>();
            foreach(GameObject2d gameObject2D in initialWps)
            {
                WorldMapLevelWaypoint initialWP = (WorldMapLevelWaypoint)gameObject2D;
                var iWpDummy = new List<WorldMapWaypoint>();
                var pWpDummy = new List<WorldMapWaypoint>();
                var ppDummy = new List<WorldMapPathPiece>();
                GetNewlyUnlockedWaypointsFrom(initialWP, ref iWpDummy, ref pWpDummy, ref ppDummy);
                foreach (WorldMapWaypoint newlyUnlockedWP in iWpDummy)
                {
                    // A completed waypoint must never come back as newly unlocked.
                    Assert.Throw(!_waypointsCompleted.Contains(newlyUnlockedWP), "WP '{0}' is deemed unlocked but is in completed list.", newlyUnlockedWP.Name);
                    _waypointsToReveal.Add(newlyUnlockedWP);
                }

                foreach (WorldMapPathPiece path in ppDummy)
                {
                    if (!String.IsNullOrEmpty(path.PathRevealObject))
                    {
                        BasicAnimatedGameObject revealObject = (BasicAnimatedGameObject)Scene2d.Active.GetGameObject2dByName(path.PathRevealObject);
                        Assert.Throw(revealObject != null, "Could not find matching BasicAnimatedGameObject for PathRevealObject '{0}'.", path.PathRevealObject);
                        if (revealObject != null && !_pathsToReveal.Contains(revealObject))
                        {
                            _pathsToReveal.Enqueue(revealObject);
                            ++_totalPathsToReveal;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without game sync, the vehicle is first placed on the scene object named Level01. Then,
        /// if the save names a last stage played, it moves to the level waypoint chosen below. With
        /// game sync, the vehicle keeps its current waypoint.
        /// </summary>
        private void SetupVehicle(bool forGameSync = false)
        {
            List<GameObject2d> waypoints = Scene2d.Active.GetGameObjectsOfType<WorldMapWaypoint>();

            if (!forGameSync)
            {
                _vehicle.Setup((WorldMapWaypoint)Scene2d.Active.GetGameObject2dByName("Level01"));
            }

            SaveGame save = null;
            PlayerInfo hostPlayer = PlayerManager.Singleton.NetworkedHostPlayer;
            if (hostPlayer != null)
            {
                save = hostPlayer.Save as SaveGame;
            }

            // hasLastCompletedStageBeenFound stays true only when no unlocked level waypoint has
            // the last-played stage's name.
            bool hasLastCompletedStageBeenFound = true;

            if (save != null && save.LastStagePlayed != "" && !forGameSync)
            {
                string stageNameToDisplay = "";

                //Find the last completed stage & if it has unlocked levels.
                foreach (GameObject2d waypoint in waypoints)
                {
                    if (waypoint is WorldMapLevelWaypoint && !waypoint.Locked)
                    {
                        WorldMapLevelWaypoint levelWaypoint = (WorldMapLevelWaypoint)waypoint;

                        if (levelWaypoint.StageName == save.LastStagePlayed)
                        {
                            hasLastCompletedStageBeenFound = false;
                        }
                    }
                }

                //If the final completed stageWaypoint has no unlocked level from it, then try find another waypoint that hasn't been completed yet
                if (hasLastCompletedStageBeenFound)
                {
                    // Walks StageList in order while stages are completed, stopping early at the
                    // last-played stage. Example: stages A, B, C with A and B completed and C not,
                    // the result is B. If the first stage is not completed, the name stays empty.
                    int i = 0;

                    while ((stageNameToDisplay != save.LastStagePlayed) && (i < StageList.Singleton.Items.Count))
                    {
                        if (!save.IsLevelCompleted(StageList.Singleton.Items[i].Name))
                        {
                            break;
                        }

                        stageNameToDisplay = StageList.Singleton.Items[i].Name;

                        ++i;
                    }
                }
                else
                {
                    stageNameToDisplay = save.LastStagePlayed;
                }

                WorldMapWaypoint firstWp = null;
                WorldMapWaypoint targetWp = null;
                foreach (GameObject2d waypoint in waypoints)
                {
                    WorldMapWaypoint wp = (WorldMapWaypoint)waypoint;

                    if (wp is WorldMapLevelWaypoint)
                    {
                        if (!wp.Locked && ((WorldMapLevelWaypoint)wp).StageName == stageNameToDisplay)
                        {
                            targetWp = wp;
                        }
                        else if ((wp as WorldMapLevelWaypoint)?.StageName == GameSettings.Singleton.FirstStageName)
                        {
                            firstWp = wp;
                        }
                    }
                }

                // Count also comes back when either waypoint is missing or both are the same
                // waypoint, which likewise ends at the first stage.
                if (FindDirToReachWaypointRecursive(firstWp, targetWp, true) == WorldMapWaypoint.Direction.Count)
                {
                    // The vehicle couldn't reach targetWp is the player didn't 
                    // finish one of the preceding stage. Keep vehicle at the first Waypoint.
                    stageNameToDisplay = GameSettings.Singleton.FirstStageName;
                }

                foreach (GameObject2d waypoint in waypoints)
                {
                    WorldMapWaypoint wp = (WorldMapWaypoint)waypoint;
                    // Locked waypoints are never chosen. With no match, the vehicle stays on
                    // Level01 from above.
                    if ((wp is WorldMapLevelWaypoint) && stageNameToDisplay == ((WorldMapLevelWaypoint)wp).StageName && wp.State != WorldMapWaypoint.LockState.Locked)
                    {
                        _vehicle.Setup((WorldMapWaypoint)wp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// These share one number space with CharacterSelectionContextMessage. Messages are cast
        /// between the two types when written, and ReadContextMessage offers each one to the
        /// character container first.
        /// </summary>
        private enum ContextMessages
        {
          MoveVehicule = 9,
          GoToDimensionX,
          GoToCity,
          GoToCharacterSelect
        }
        public static bool DebugWorldMap = false;
        public static bool ShowEditorTextures = true;

        /// <summary>
        /// The character container gets the message first. Only messages it does not handle reach
        /// the switch. Always returns true.
        /// </summary>
        public override bool ReadContextMessage(BinaryReader reader)
        {
            base.ReadContextMessage(reader);

            ContextMessages msg = (ContextMessages) reader.ReadInt32();
            if (_charContainer.ReadContextMessage(reader, (CharacterSelectionContextMessage)msg))
            {
                return true;
            }

            switch (msg)
            {
                case ContextMessages.MoveVehicule:
                    //Guest needs a bit of catching up.
                    PlayerController localPlayer = _menu.Controller as PlayerController;

                    // If the previous move has not finished, it is completed at once by ticking
                    // the vehicle one second at a time until it stops, then the camera snaps. This
                    // puts the guest's vehicle on the same waypoint as the host before the new
                    // direction is applied.
                    if (_vehicle.IsMoving && localPlayer != null)
                    {
                        do
                        {
                            _vehicle.Tick(1f);
                        } while (_vehicle.IsMoving);

                        Scene2d.Active.CurrentCamera.ForceReset = true;
                    }
                    _vehicle.StartMove(NetworkHelper.ReadVector2(reader), true);
                    break;
                case ContextMessages.GoToDimensionX:
                    WorldMapSectorTransitionWaypoint wpDimX = (WorldMapSectorTransitionWaypoint)NetworkHelper.ReadGORef(reader);
                    GoToDimensionX(wpDimX);
                    break;
                case ContextMessages.GoToCity:
                    WorldMapSectorTransitionWaypoint wpCity = (WorldMapSectorTransitionWaypoint)NetworkHelper.ReadGORef(reader);
                    GoToCity(wpCity);
                    break;
                case ContextMessages.GoToCharacterSelect:
                    ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 1f, Color.Black);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Shows one card per side mission in _availableSideMissionsToReveal, front first. A card
        /// ends after SIDE_MISSION_REVEAL_DURATION, or on Accept after the cooldown. Then the host
        /// tells the save that each needed cameo type has been revealed, and the next card loads or
        /// the state returns to Vehicle. The destructor clears the list, so leaving early drops the
        /// cards not yet shown.
        /// </summary>
        public void StateRevealAvailableSideMission(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _sideMissionReveal.Visible = true;
                    WorldMapSideMissionWaypoint newSideMission = _availableSideMissionsToReveal.Count > 0 ? _availableSideMissionsToReveal.First() : null;
                    Assert.Throw(newSideMission != null, "No sideMission.");
                    if (newSideMission != null)
                    {
                        _sideMissionRevealTitle.Text = new LocID("mnuNPCSideMissionRevealTitle");
                        _sideMissionRevealDescription.Text = newSideMission.RevealDescription;
                        _sideMissionRevealImage.AnimationPath = newSideMission.RevealAnimationPath;
                        _sideMissionRevealImage.Animator.CurrentAnimationName = "Idle";
                        _sideMissionRevealImage.Animator.Replay(false);
                        _timer = SIDE_MISSION_REVEAL_DURATION;
                    }
                    else
                    {
                        _timer = 0f;
                    }
                    // Prompts stay off until the skip cooldown passes in Tick.
                    ButtonDisplay.ActiveButtons = MenuButtons.None;
                    break;
                case FSM.StateStep.Tick:
                    _timer -= deltaTime;
                    // Example: from a fresh 3 seconds, Accept is offered once 0.3 seconds have
                    // passed. When the constructor set the timer to 0, Accept is offered at once
                    // and the state ends on the first tick.
                    if (_timer <= SIDE_MISSION_REVEAL_DURATION - SIDE_MISSION_REVEAL_SKIP_INPUT_COOLDOWN)
                    {
                        ButtonDisplay.ActiveButtons = MenuButtons.Accept;
                        if (IsAcceptJustTriggered())
                        {
                            _timer = 0f;
                        }
                    }

                    if (_timer > 0f)
                    {
                        break;
                    }

                    if (NetworkManagerBase.Singleton.IsHost)
                    {
                        //Tell ppl that we know those sidemissions.
                        WorldMapSideMissionWaypoint sideMission = _availableSideMissionsToReveal.Count > 0 ? _availableSideMissionsToReveal.First() : null;
                        SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;

                        if (save != null && sideMission != null)
                        {
                            foreach (CameoPickup.CameoType cameoType in sideMission.NPCTypeNeeded)
                            {
                                save.OnCameoTypeRevealed(cameoType, true);
                            }
                        }
                    }

                    {
                        // Show the next revealed waypoint
                        if (_availableSideMissionsToReveal.Count > 0)
                        {
                            // Drops the card just shown. The title set in the constructor is kept
                            // for the following cards; only the description and image change.
                            _availableSideMissionsToReveal.PopFront();
                        }

                        WorldMapSideMissionWaypoint newWayPoint = _availableSideMissionsToReveal.Count > 0 
                                                                    ? _availableSideMissionsToReveal.First()
                                                                    : null;

                        if (_availableSideMissionsToReveal.Count > 0)
                        {
                            if (newWayPoint != null)
                            {
                                _sideMissionRevealDescription.Text = newWayPoint.RevealDescription;
                                _sideMissionRevealImage.AnimationPath = newWayPoint.RevealAnimationPath;
                                _sideMissionRevealImage.Animator.CurrentAnimationName = "Idle";
                                _sideMissionRevealImage.Animator.Replay(false);
                                _timer = SIDE_MISSION_REVEAL_DURATION;
                            }
                            else
                            {
                                _timer = 0f;
                            }

                            break;
                        }

                        _fsm.ChangeState((byte)States.Vehicle);
                        break;
                    }
                case FSM.StateStep.Destructor:
                    _availableSideMissionsToReveal.Clear();
                    _sideMissionReveal.Visible = false;
                    ButtonDisplay.ActiveButtons = MenuButtons.None;
                    break;
            }
        }

        /// <summary>
        /// Same card flow as the available reveal, but each card shows the side mission's own
        /// title. On the host, each shown mission's Id is removed from the save's redeemable list.
        /// The destructor then empties that save list and re-enables saving, so missions not yet
        /// shown are dropped when the state is left.
        /// </summary>
        public void StateRevealRedeemableSideMission(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _sideMissionReveal.Visible = true;
                    WorldMapSideMissionWaypoint newSideMission = _redeemableSideMissionsToReveal.Count > 0 ? _redeemableSideMissionsToReveal.First() : null;
                    Assert.Throw(newSideMission != null, "No sideMission.");
                    if (newSideMission != null)
                    {
                        _sideMissionRevealTitle.Text = newSideMission.Title;
                        _sideMissionRevealDescription.Text = newSideMission.RedeemableRevealDescription;
                        _sideMissionRevealImage.AnimationPath = newSideMission.RevealAnimationPath;
                        _sideMissionRevealImage.Animator.CurrentAnimationName = "Idle";
                        _sideMissionRevealImage.Animator.Replay(false);
                        _timer = SIDE_MISSION_REVEAL_DURATION;
                    }
                    else
                    {
                        _timer = 0f;
                    }
                    ButtonDisplay.ActiveButtons = MenuButtons.None;
                    break;
                case FSM.StateStep.Tick:
                    _timer -= deltaTime;
                    if (_timer <= SIDE_MISSION_REVEAL_DURATION - SIDE_MISSION_REVEAL_SKIP_INPUT_COOLDOWN)
                    {
                        ButtonDisplay.ActiveButtons = MenuButtons.Accept;
                        if (IsAcceptJustTriggered())
                        {
                            _timer = 0f;
                        }
                    }

                    if (_timer > 0f)
                    {
                        break;
                    }

                    if (NetworkManagerBase.Singleton.IsHost)
                    {
                        WorldMapSideMissionWaypoint sideMissions = _redeemableSideMissionsToReveal.Count > 0 ? _redeemableSideMissionsToReveal.First() : null;
                        SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;

                        if (save != null && sideMissions != null)
                        {
                            save.RedeemableSideMissionsToReveal.Remove(sideMissions.Id);
                            save.RequestSave = true;
                        }
                    }

                    {
                        // Show the next revealed waypoint
                        if (_redeemableSideMissionsToReveal.Count > 0)
                        {
                            _redeemableSideMissionsToReveal.PopFront();
                        }

                        WorldMapSideMissionWaypoint newWayPoint = _redeemableSideMissionsToReveal.Count > 0
                                                                    ? _redeemableSideMissionsToReveal.First()
                                                                    : null;

                        // With the list empty the state returns to Vehicle. Otherwise the next
                        // mission's title, description and image load and the timer restarts.
                        if (_redeemableSideMissionsToReveal.Count == 0)
                        {
                            _fsm.ChangeState((byte)States.Vehicle);
                        }
                        else if (newWayPoint != null)
                        {
                            _sideMissionRevealTitle.Text = newWayPoint.Title;
                            _sideMissionRevealDescription.Text = newWayPoint.RedeemableRevealDescription;
                            _sideMissionRevealImage.AnimationPath = newWayPoint.RevealAnimationPath;
                            _sideMissionRevealImage.Animator.CurrentAnimationName = "Idle";
                            _sideMissionRevealImage.Animator.Replay(false);
                            _timer = SIDE_MISSION_REVEAL_DURATION;
                        }
                        else
                        {
                            _timer = 0f;
                        }

                        break;
                    }

                case FSM.StateStep.Destructor:
                    if (NetworkManagerBase.Singleton.IsHost)
                    {
                        SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
                        if (save != null && save.RedeemableSideMissionsToReveal.Count > 0)
                        {
                            save.RedeemableSideMissionsToReveal.Clear();
                            save.SaveDisabled = false;
                            save.RequestSave = true;
                        }
                    }

                    _redeemableSideMissionsToReveal.Clear();
                    _sideMissionReveal.Visible = false;
                    ButtonDisplay.ActiveButtons = MenuButtons.None;
                    break;
            }
        }

        /// <summary>
        /// Plays the queued path objects one at a time with the camera on each. Nothing advances
        /// until the context has fully faded in. The first path waits 0.5 seconds and later ones
        /// wait 1 second. Then the animation is unpaused, and when it is over the path is dequeued
        /// and the next becomes the camera target. After the last one, RevealWaypoint runs.
        /// </summary>
        public void StateRevealPaths(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    Assert.Throw(_totalPathsToReveal == _pathsToReveal.Count, "total PathsToReveal does not match pathsToReveal count.");
                    if (_pathsToReveal.Count > 0)
                    {
                        // The vehicle stops being a camera target and the follow offset is zeroed,
                        // so the camera centres on each path. RevealWaypoint's destructor gives
                        // the camera back to the vehicle.
                        _camera.RemoveTarget(_vehicle);
                        _camera.FollowOffset = Vector2.Zero;
                        Assert.Throw(_camera.Targets.Count == 0, "Bad internal logic in WorldMap Reveal (C).");
                        BasicAnimatedGameObject path = _pathsToReveal.Peek();
                        _camera.AddTarget(path);
                        _camera.UpdatePosition();
                        // Paths with at least two anchor points start the camera focus at anchor 0
                        // and move it toward anchor 1 while they play.
                        _timer = 0.5f;

                        if (path.Animator.GetAnchorPointCount() > 1)
                        {
                            _pathRevealLerpTimer = 0f;
                            _pathRevealLerpInitialPos = path.Animator.GetAnchorPoint(0).ToVector3();
                            _pathRevealLerpDestinationPos = path.Animator.GetAnchorPoint(1).ToVector3();
                        }
                        break;
                    }
                    else
                    {
                        _totalPathsToReveal = 0;
                        break;
                    }
                case FSM.StateStep.Tick:
                    if (ContextManager.Singleton.Fadestate != FadeState.FadedIn)
                    {
                        break;
                    }
                    // When nothing was queued, the constructor zeroed the count, so the state
                    // moves straight on to RevealWaypoint.
                    if (_totalPathsToReveal == 0)
                    {
                        _fsm.ChangeState((byte)States.RevealWaypoint);
                        break;
                    }

                    {
                        if (_pathsToReveal.Count > 0)
                        {
                            _timer -= deltaTime;
                            if (_timer > 0f)
                            {
                                break;
                            }

                            BasicAnimatedGameObject path = _pathsToReveal.Peek();

                            path.Animator.Paused = false;

                            if (path.Animator.Visible)
                            {
                                // A path counts as still playing while its animation holds on the
                                // last frame and has not finished. Any other animation is treated
                                // as done as soon as its wait ends.
                                if (path.Animator.CurrentAnimation.CycleOnLastFrame && !path.Animator.Finished)
                                {
                                    
                                    if (path.Animator.GetAnchorPointCount() > 1)
                                    {
                                        _pathRevealLerpTimer += deltaTime;
                                        // Example: 0.6 seconds into a 1.2-second animation, the
                                        // focus is halfway between the two anchors. The factor is
                                        // clamped to 0..1, so the focus holds at anchor 1 once the
                                        // time passes the duration.
                                        path.CameraFollowPosition = Vector3.Lerp(_pathRevealLerpInitialPos, _pathRevealLerpDestinationPos, ((_pathRevealLerpTimer/path.Animator.CurrentAnimationDuration).Clamp(0, 1)));
                                    }
                                }
                                else
                                {
                                    _camera.RemoveTarget(path);
                                    _pathsToReveal.Dequeue();
                                    if (_pathsToReveal.Count > 0)
                                    {
                                        path = _pathsToReveal.Peek();
                                        Assert.Throw(_camera.Targets.Count == 0, "Bad internal logic in WorldMap Reveal (T1).");
                                        _camera.AddTarget(path);
                                        _timer = 1f;

                                        if (path.Animator.GetAnchorPointCount() > 1)
                                        {
                                            _pathRevealLerpTimer = 0f;
                                            _pathRevealLerpInitialPos = path.Animator.GetAnchorPoint(0).ToVector3();
                                            _pathRevealLerpDestinationPos = path.Animator.GetAnchorPoint(1).ToVector3();
                                        }
                                    }
                                    else
                                    {
                                        _fsm.ChangeState((byte)States.RevealWaypoint);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A path whose animator is not visible is activated and replayed
                                // from the start, and checked again on later frames.
                                path.Active = true;

                                if (path.Animator.CurrentAnimation.CycleOnLastFrame)
                                {
                                    path.Animator.Replay(false);
                                }
                            }
                        }
                    }

                    break;
                case FSM.StateStep.Destructor:
                        break;
            }
        }

        /// <summary>
        /// Calls StartReveal on every queued waypoint at once, then waits 1.5 seconds. It then
        /// sends the vehicle toward the first level waypoint among them, or failing that the first
        /// sector transition. With no such waypoint, or if the first move fails, it returns to
        /// Vehicle; otherwise VehicleAutoMovingToRevealedWaypoint takes over.
        /// </summary>
        public void StateRevealWaypoint(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    foreach (WorldMapWaypoint wp in _waypointsToReveal)
                    {
                        wp.StartReveal();
                    }
                    _timer = 1.5f; // Reveal time.
                    break;
                case FSM.StateStep.Tick:
                    _timer -= deltaTime;
                    if (_timer <= 0f)
                    {
                        WorldMapWaypoint newWpToReveal = null;
                        foreach (WorldMapWaypoint wp in _waypointsToReveal)
                        {
                            if (wp is WorldMapLevelWaypoint)
                            {
                                newWpToReveal = wp;
                                break;
                            }
                        }

                        if (newWpToReveal == null)
                        {
                            foreach (WorldMapWaypoint wp in _waypointsToReveal)
                            {
                                if (wp is WorldMapSectorTransitionWaypoint)
                                {
                                    newWpToReveal = wp;
                                    break;
                                }
                            }
                        }

                        if(newWpToReveal != null)
                        {
                            // Only the first step is taken here. The auto-moving state searches
                            // again each time the vehicle stops.
                            WorldMapWaypoint.Direction dirToMove = FindDirToReachWaypointRecursive(_vehicle.CurrentWaypoint, newWpToReveal);
                            var vecToMove = WorldMapWaypoint.GetDirectionVector(dirToMove);

                            if (_vehicle.StartMove(vecToMove))
                            {
                                UpdateWaypointInfo();
                                _vehicleAutoDrivingDestination = newWpToReveal;
                                _fsm.ChangeState((byte)States.VehicleAutoMovingToRevealedWaypoint);
                                break;
                            }
                        }

                        _fsm.ChangeState((byte)States.Vehicle);
                        break;
                    }

                    break;
                case FSM.StateStep.Destructor:
                    // The camera goes back to the vehicle only if paths were revealed, since only
                    // then did RevealPaths move it off the vehicle.
                    if (_totalPathsToReveal > 0)
                    {
                        _camera.Targets.Clear();
                        _camera.AddTarget(_vehicle);
                        _camera.FollowOffset = GameSettings.Singleton.WorldMapCameraOffset;
                    }

                    _waypointJustCompleted = null;

                    _waypointsToReveal.Clear();
                    // SetupWorldMap needs CurrentStageData to detect a just-completed level.
                    // Clearing it stops a later Setup from treating the same stage as just
                    // completed again.
                    GameInfo.Singleton.CurrentStageData = null; // So that it's pulled from the SaveGame
                    break;
            }
        }

        /// <summary>
        /// Search node: a waypoint plus the direction of the first step taken from the origin,
        /// which is what the search returns.
        /// </summary>
        internal struct SearchWaypoint
        {
            public WorldMapWaypoint WP;
            public WorldMapWaypoint.Direction OriginalDir;
        }

        /// <summary>
        /// Breadth-first search over waypoints that are not locked, through links that are not
        /// locked on the side being left. It returns the origin's direction for the first step of a
        /// route with the fewest hops, or Direction.Count when there is no route, either end is
        /// null, or origin equals destination. Example: two hops through one direction beats three
        /// through another; on equal hops, the lower direction index wins.
        /// </summary>
        private WorldMapWaypoint.Direction FindDirToReachWaypointRecursive(
            WorldMapWaypoint origin, 
            WorldMapWaypoint destination,
            bool useSectorTransitions = false)
        {
            WorldMapWaypoint.Direction result = WorldMapWaypoint.Direction.Count;
            if (destination == null || origin == null || destination == origin)
            {
                return result;
            }

            WorldMapWaypoint testWp = origin;
            List<WorldMapWaypoint> knownWp = new List<WorldMapWaypoint>() { testWp };
            Queue<SearchWaypoint> toTest = new Queue<SearchWaypoint>();
            WorldMapWaypoint linkedWp = null;
            WorldMapPathLink linkedWpPathLink = null;

            for (int i = 0; i < (int)WorldMapWaypoint.Direction.Count; ++i)
            {
                WorldMapWaypoint.Direction dir = (WorldMapWaypoint.Direction)i;
                if (testWp.GetLinkedWaypoint(dir, ref linkedWp, ref linkedWpPathLink)
                    && linkedWp.State != WorldMapWaypoint.LockState.Locked
                    && !testWp.IsLinkLocked[i])
                {
                    toTest.Enqueue(new SearchWaypoint { WP = linkedWp, OriginalDir = dir });
                    knownWp.Add(linkedWp);
                }
            }

            {
                // Every node carries its first-step direction unchanged, so the first time the
                // destination is dequeued gives the answer.
                while (toTest.Count > 0)
                {
                    SearchWaypoint test = toTest.Dequeue();
                    if (test.WP == destination)
                    {
                        return test.OriginalDir;
                    }

                    //Test linked wp.
                    for (int i = 0; i < (int)WorldMapWaypoint.Direction.Count; ++i)
                    {
                        WorldMapWaypoint.Direction dir = (WorldMapWaypoint.Direction)i;
                        if (test.WP.GetLinkedWaypoint(dir, ref linkedWp, ref linkedWpPathLink)
                         && linkedWp.State != WorldMapWaypoint.LockState.Locked
                         && !test.WP.IsLinkLocked[i]
                         && !knownWp.Contains(linkedWp))
                        {
                            toTest.Enqueue(new SearchWaypoint { WP = linkedWp, OriginalDir = test.OriginalDir });

                            knownWp.Add(linkedWp);
                        }
                    }
                    //Test triggers
                    if (useSectorTransitions && (test.WP is WorldMapSectorTransitionWaypoint))
                    {
                        WorldMapSectorTransitionWaypoint transition = test.WP as WorldMapSectorTransitionWaypoint;
                        if (transition.DestinationWaypoint.IsValid)
                        {
                            linkedWp = transition.DestinationWaypoint.Object as WorldMapWaypoint;
                            if(linkedWp != null
                                && !knownWp.Contains(linkedWp))
                            {
                                toTest.Enqueue(new SearchWaypoint { WP = linkedWp, OriginalDir = test.OriginalDir });

                                knownWp.Add(linkedWp);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Normal driving state. On each tick it first hands control to the next state queued in
        /// _statesStack, so the reveals run before any input. Then it handles the lair (X or
        /// touch), the LB find-players search, panning, and, on the host with a ready local player
        /// and an idle vehicle, moves from the stick or a tapped waypoint, plus Accept.
        /// </summary>
        public void StateVehicle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _camera.Targets.Clear();
                    _camera.AddTarget(_vehicle);
                    _camera.CustomDeadZone = Vector2.Zero;
                    UpdateCameraLimits();
                    UpdateWaypointInfo();
                    break;
                case FSM.StateStep.Tick:
                    // The removed entry is taken out after the change is requested. Each queued
                    // state ends by returning to Vehicle, which then starts the next entry.
                    if (_statesStack.Count > 0)
                    {
                        _fsm.ChangeState((byte)_statesStack[0]);
                        _statesStack.RemoveAt(0);
                        return;
                    }

                    if (!_camera.Targets.Contains(_vehicle))
                    {
                        _camera.AddTarget(_vehicle);
                    }

                    if (!DisableInput)
                    {
                        if (_menu.Controller.IsJustTriggered(_menu.Controller.MenuActionX) || _enterLairTouchButton.IsJustTriggered)
                        {
                            _nextState = States.TurtleLair;
                            // PreShow runs before the fade, because FadeToState draws the lair
                            // while fading in.
                            _turtleLair.PreShow();
                            _fsm.ChangeState((byte)States.FadeToState);
                            return;
                        }
                    }

                    UpdateCameraLimits();
                    
                    // LB will attempt to find players on the current level by calling
                    // the multi dash, starting a search. Note that LB means 
                    // "start a search AT the current level". A simple search on the dashboard will
                    // find players anyway.
                    if (_menu.Controller.IsJustTriggered(_menu.Controller.MenuActionLB) && _findPlayersButton.Visible 
                        || _findPlayersTouchButton.IsJustTriggered)
                    {
                        // On a level waypoint, the search is limited to sessions whose presence is
                        // Stage and whose stage index matches. On other waypoints no extra rules
                        // are passed.
                        List<NetworkFindRules> extraRules = null;
                        if (_vehicle.CurrentWaypoint is WorldMapLevelWaypoint)
                        {
                            var lvlWaypoint = (WorldMapLevelWaypoint)_vehicle.CurrentWaypoint;
                            extraRules = new List<NetworkFindRules>();
                            extraRules.Add(new NetworkFindRules("ONLINEGAMEPRESENCE", (int)OnlineGamePresence.Stage, NetworkFindComparion.Equal));
                            extraRules.Add(new NetworkFindRules("STAGEINDEX", lvlWaypoint.Stage.Index, NetworkFindComparion.Equal));
                        }

                        GameContextManager.Singleton.MultiDash.StartSearch(extraRules);
                    }

                    // Panning is RB held, or a finger drag while the vehicle is idle and input is
                    // on.
                    if (_menu.Controller.IsTriggered(_menu.Controller.MenuActionRB) || (_menu.Controller.GetControllerType() == ParisInputType.Touch && InputManagerBase.Singleton.IsDragging && !_vehicle.IsMoving && !DisableInput))
                    {
                        // Pressing RB starts the pan from the camera's current offset, so the view
                        // does not jump.
                        if (_menu.Controller.IsJustTriggered(_menu.Controller.MenuActionRB))
                        {
                            _panPosition = _camera.CurrentFollowOffset;
                        }

                        //Hide labels.
                        _storyLevelOverview.Visible = false;
                        _sideMissionOverview.Visible = false;
                        _episodeHeader.Visible = false;

                        PlayerController pc = _menu.Controller as PlayerController;
                        bool isUsingMouse = pc.GetControllerType() == ParisInputType.Touch;

                        // Stick panning is scaled by the pan speed and the frame time; touch
                        // panning uses the pan direction as it comes, with X negated. Y is negated
                        // in both cases. Example: stick (1, 0.5) at speed 400 over 0.016 seconds
                        // gives (6.4, 3.2), then (6.4, -3.2).
                        Vector2 dir = isUsingMouse ? InputManagerBase.Singleton.GetPanDirection()
                                : (pc.GetDirection(pc.MenuMove, false) * GameSettings.Singleton.WorldMapPanSpeed * deltaTime);

                        if (isUsingMouse)
                        {
                            dir.X = -dir.X;
                        }

                        dir.Y = -dir.Y;

                        _camera.FollowMaxSpeed = 9999f;
                        _panPosition += dir;

                        // The camera limits shrink by half a screen on each side, then are shifted
                        // by the vehicle position so they bound the offset instead of the camera
                        // centre. Example: limits 0..2000 on a 1280-wide screen give centres
                        // 640..1360; with the vehicle at X 1000, the offset X may range from -360
                        // to 360.
                        Vector2 halfScreen = Renderer.Singleton.ScreenSize / 2;
                        _panLimits = _camera.Limits.InflateExt(-halfScreen);
                        Vector3 vehiclePos = _vehicle.CameraFollowPosition ?? _vehicle.Position;
                        Rectangle vehiclePanLimits = _panLimits.OffsetExt(-vehiclePos);
                        // The limit's Y is then set to at most the default offset's Y, so the
                        // default offset stays reachable.
                        vehiclePanLimits.Y = (int)Math.Min(GameSettings.Singleton.WorldMapCameraOffset.Y, vehiclePanLimits.Y);
                        _panPosition = _panPosition.Clamp(vehiclePanLimits);

                        _camera.FollowOffset = _panPosition;
                    }
                    else
                    {
                        UpdateWaypointInfo();
                        _camera.FollowMaxSpeed = 800f;
                        // Touch users keep their panned view while the vehicle is idle; it snaps
                        // back to the default once the vehicle moves.
                        _camera.FollowOffset = (_menu.Controller.GetControllerType() == ParisInputType.Touch && !_vehicle.IsMoving) ? _panPosition : GameSettings.Singleton.WorldMapCameraOffset;
                        if (_menu.Controller.GetControllerType() == ParisInputType.Touch && _vehicle.IsMoving)
                        {
                            _panPosition = GameSettings.Singleton.WorldMapCameraOffset;
                        }

                        if (NetworkManagerBase.Singleton.IsHost && !GameContextManager.Singleton.MultiDash.HasFocus)
                        {
                            PlayerController pc = _menu.Controller as PlayerController;
                            PlayerInfo local_host = PlayerManager.Singleton.GetLocalHost();
                            // Only the host drives, and only once the local host's character panel
                            // is ready. Guests follow the messages the host sends.
                            if (pc != null && _charContainer.IsPlayerReady(local_host.PlayerID))
                            {
                                if(!_vehicle.IsMoving)
                                {
                                    Vector2 menuMove = pc.GetDirection(pc.MenuMove, false);

                                    if (pc.GetControllerType() == ParisInputType.Touch)
                                    {
                                        //Figure out which waypoint we're pointing at.

                                        List<GameObject2d> waypoints = Scene2d.Active.GetGameObjectsOfType<WorldMapWaypoint>();
                                        foreach (GameObject2d waypoint in waypoints)
                                        {
                                            WorldMapWaypoint wp = (WorldMapWaypoint)waypoint;
                                            // The first unlocked waypoint whose selection zone is
                                            // pressed becomes the target, and only one move is
                                            // tried per press. The direction is the unit vector
                                            // between the two waypoint centres, replaced by a
                                            // fixed axis for a few named waypoint pairs.
                                            if(!waypoint.Locked && InputManagerBase.Singleton.IsPressedPosition(waypoint.GetSelectionZone()))
                                            {

                                                WorldMapWaypoint currentWp = _vehicle.CurrentWaypoint;

                                                menuMove = (wp.GetCenterPos() - currentWp.GetCenterPos()).NormalizedOrZero();
                                                //invert Y because Vector2(0, -1) is always up Vector2(0, 1) always down.
                                                menuMove.Y *= -1f;
                                                //quick and dirty stuffs, easier than making another selection zone in for the "corner wps"

                                                if ((currentWp.Name.Contains("Level03") && wp.Name.Contains("Level04")) 
                                                    || (currentWp.Name.Contains("Level04") && wp.Name.Contains("Level03"))
                                                    || (currentWp.Name.Contains("Level07") && wp.Name.Contains("Level08"))
                                                    || (currentWp.Name.Contains("Level13") && wp.Name.Contains("Level14")))
                                                    menuMove = new Vector2(1, 0);

                                                else if ((currentWp.Name.Contains("Level08") && wp.Name.Contains("Level07"))
                                                    || (currentWp.Name.Contains("Level13") && wp.Name.Contains("Level14")))
                                                    menuMove = new Vector2(0, 1);

                                                else if ((currentWp.Name.Contains("Level08") && wp.Name.Contains("Level11"))
                                                    || (currentWp.Name.Contains("Level14") && wp.Name.Contains("Level13")))
                                                    menuMove = new Vector2(-1, 0);

                                                else if (currentWp.Name.Contains("Level11") && wp.Name.Contains("Level08"))
                                                    menuMove = new Vector2(0, -1);

                                                if (_vehicle.StartMove(menuMove))
                                                {
                                                    if (NetworkManagerBase.Singleton.IsHost)
                                                    {
                                                        // A successful move is sent to guests as a Custom
                                                        // character-selection message carrying the direction
                                                        // vector.
                                                        var writer = _charContainer.CreateContextMessage(CharacterSelectionContextMessage.Custom);
                                                        NetworkHelper.Write(writer, menuMove);
                                                        NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (_vehicle.StartMove(menuMove))
                                        {
                                            if (NetworkManagerBase.Singleton.IsHost)
                                            {
                                                var writer = _charContainer.CreateContextMessage(CharacterSelectionContextMessage.Custom);
                                                NetworkHelper.Write(writer, menuMove);
                                                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true);
                                            }

                                            // The break ends this tick after a stick move, so
                                            // Accept is not read on the same frame.
                                            UpdateWaypointInfo();
                                            break;
                                        }
                                    }
                                }

                                if((_menu.Controller == null))
                                {
                                    break;
                                }

                                // Accept on a level waypoint while connected and below the player
                                // limit waits for more players. Otherwise the vehicle handles
                                // Accept itself.
                                if(IsAcceptJustTriggered())
                                {
                                    if (_vehicle.CurrentWaypoint is WorldMapLevelWaypoint 
                                            && NetworkManagerBase.Singleton.IsConnected
                                            && PlayerManager.Singleton.GetPlayerCount() < GameInfo.Singleton.CurrentMaxPlayerAllowed)
                                    {
                                        _fsm.ChangeState((byte)States.WaitingForPlayers);
                                    }
                                    else if (_vehicle != null)
                                    {
                                        _vehicle.OnAccept();
                                    }                                    
                                }
                            }
                        }
                    }

                    
                    break;
                case FSM.StateStep.Destructor:
                    // The overview panels stay up when going to WaitingForPlayers, which shows
                    // them together with the waiting text.
                    if (_fsm.NextState != (byte)States.WaitingForPlayers)
                    {
                        _episodeHeader.Visible = false;
                        _storyLevelOverview.Visible = false;
                        _sideMissionOverview.Visible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Drives the vehicle toward _vehicleAutoDrivingDestination one link at a time. Whenever
        /// the vehicle stops short, the next direction is searched again from where it stopped.
        /// Arrival restarts the map music and returns to Vehicle. On entry, music starts only if
        /// nothing is playing.
        /// </summary>
        public void StateVehicleAutoMovingToRevealedWaypoint(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (!AudioManager.Singleton.IsMusicPlaying)
                    {
                        PlayWorldMapMusic();
                    }

                    _camera.Targets.Clear();
                    _camera.AddTarget(_vehicle);
                    _camera.CustomDeadZone = Vector2.Zero;
                    UpdateCameraLimits();
                    UpdateWaypointInfo();
                    break;
                case FSM.StateStep.Tick:
                    if (!_camera.Targets.Contains(_vehicle))
                    {
                        _camera.AddTarget(_vehicle);
                    }

                    UpdateCameraLimits();
                    UpdateWaypointInfo();
                    _camera.FollowMaxSpeed = 800f;
                    _camera.FollowOffset = GameSettings.Singleton.WorldMapCameraOffset;
                    if (!_vehicle.IsMoving)
                    {
                        //We're arrived - switch back to vehicle mode.
                        if (_vehicle.CurrentWaypoint == _vehicleAutoDrivingDestination)
                        {
                            PlayWorldMapMusic();
                            _fsm.ChangeState((byte)States.Vehicle);
                            break;
                        }

                        var dir = FindDirToReachWaypointRecursive(_vehicle.CurrentWaypoint, _vehicleAutoDrivingDestination);
                        var stick = WorldMapWaypoint.GetDirectionVector(dir);
                        if (_vehicle.StartMove(stick))
                        {
                            UpdateWaypointInfo();
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    if (_fsm.NextState != (byte)States.WaitingForPlayers)
                    {
                        _episodeHeader.Visible = false;
                        _storyLevelOverview.Visible = false;
                        _sideMissionOverview.Visible = false;
                    }

                    _vehicleAutoDrivingDestination = null;
                    break;
            }
        }

        /// <summary>
        /// Plays the vehicle's Teleport animation. When it finishes, the vehicle is hidden and the
        /// fade state takes over.
        /// </summary>
        public void StateTransitionCityDimensionXTeleport(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _vehicle.Animator.CurrentAnimationName = "Teleport";
                    break;
                case FSM.StateStep.Tick:
                    if (_vehicle.Animator.Finished)
                    {
                        _vehicle.Animator.Visible = false;
                        _fsm.ChangeState((byte)States.TransitionCityDimensionXFade);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        /// <summary>
        /// Once faded out, the vehicle is shown again on the destination, the limits are updated,
        /// the camera snaps and the fade-in starts. Once faded in, the transition is done. If that
        /// tick still finds the vehicle hidden, the faded-out step was not passed through, so the
        /// vehicle is placed then, without a fade.
        /// </summary>
        public void StateTransitionCityDimensionXFade(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ContextManager.Singleton.RequestFadeOut(0.5f, Color.Black);
                    break;
                case FSM.StateStep.Tick:

                    if (ContextManager.Singleton.Fadestate == FadeState.FadedOut)
                    {
                        _vehicle.Animator.Visible = true;
                        _vehicle.Setup(_destinationAfterTransition);
                        UpdateCameraLimits();
                        _camera.ForceReset = true;
                        ContextManager.Singleton.RequestFadeIn(0.5f);
                        break;
                    }

                    if (ContextManager.Singleton.Fadestate != FadeState.FadedIn)
                    {
                        break;
                    }

                    {
                        //Done.
                        if (!_vehicle.Animator.Visible)
                        {
                            _vehicle.Setup(_destinationAfterTransition);
                            UpdateCameraLimits();
                            Scene2d.Active.CurrentCamera.ForceReset = true;
                        }

                        PlayWorldMapMusic();

                        _fsm.ChangeState((byte)States.Vehicle);
                        break;
                    }
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        public void StateCameraPan(FSM.StateStep stateStep, float deltaTime) {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _camera.FollowOffset = _panPosition;
                    _camera.UpdatePosition(0f);
                    break;
                case FSM.StateStep.Destructor:
                    _camera.RestoreFollowSettings();
                    _camera.FollowOffset = GameSettings.Singleton.WorldMapCameraOffset;
                    _camera.UpdatePosition(0f);
                    break;
            }
        }

        /// <summary>
        /// Idle state while the exit popup is showing. Tick hides the button group in this state,
        /// and ConfirmedExitPopup is what leaves it.
        /// </summary>
        public void StateWaitForPopup(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;
                case FSM.StateStep.Tick: //Wait for pop
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }

        /// <summary>
        /// Fades out. On FadedOut it asks for the fade-in and preloads the target's music. When
        /// faded in, it enters _nextState. While fading in, the target sub-screen draws; while
        /// fading out, the sub-screen being left draws, so the sub-screen stays on screen while the
        /// fade covers it.
        /// </summary>
        public void StateFadeToState(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ContextManager.Singleton.RequestFadeOut(0.5f, Color.Black, true);
                    break;
                case FSM.StateStep.Tick:
                    switch (ContextManager.Singleton.Fadestate)
                    {
                        case FadeState.FadedOut:
                            ContextManager.Singleton.RequestFadeIn(0.5f);
                            if (_nextState == States.Vehicle)
                            {
                                AudioManager.Singleton.PreloadMusic(GetCurrentWorldMapMusic(), "");
                            }
                            else if (_nextState == States.SideMission)
                            {
                                AudioManager.Singleton.PreloadMusic("MISC_Side_Mission_Loop", "MISC_Side_Mission_Intro");
                            }
                            break;
                        case FadeState.FadedIn:
                            // The map music starts here only if nothing is playing. The
                            // side-mission state stops its music on leaving, so the map music
                            // comes back after it.
                            if (_nextState == States.Vehicle
                                && !AudioManager.Singleton.IsMusicPlaying)
                            {
                                PlayWorldMapMusic();
                            }
                            _fsm.ChangeState((byte)_nextState);
                            break;
                    }
                    break;
                case FSM.StateStep.Render:
                    if (ContextManager.Singleton.Fadestate == FadeState.FadedIn || ContextManager.Singleton.Fadestate == FadeState.FadingIn)
                    {
                        if (_nextState == States.SideMission)
                        {
                            _sideMissionMenu.Render();
                        }

                        if (_nextState == States.TurtleLair)
                        {
                            _turtleLair.Render();
                        }
                    }
                    else
                    {
                        if (_fsm.PreviousState == (byte)States.SideMission)
                        { 
                            _sideMissionMenu.Render();
                        }

                        if (_fsm.PreviousState == (byte)States.TurtleLair)
                        {
                            _turtleLair.Render();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The character panels ignore input while the side-mission menu runs. When the menu hides,
        /// the waypoint that opened it refreshes its icon and FadeToState returns to Vehicle. The
        /// music is stopped on leaving so FadeToState can start the map music once faded in.
        /// </summary>
        public void StateSideMission(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _charContainer.SetInputEnabled(false);
                    AudioManager.Singleton.PlayMusic("MISC_Side_Mission_Loop", "MISC_Side_Mission_Intro");
                    break;
                case FSM.StateStep.Tick:
                    _sideMissionMenu.Tick(deltaTime);
                    if (_sideMissionMenu.Hidden)
                    {
                        if (_sideMissionMenuInstigator != null)
                        {
                            _sideMissionMenuInstigator.RefreshIcon();
                        }

                        _nextState = States.Vehicle;
                        _fsm.ChangeState((byte)States.FadeToState);
                    }
                    break;
                case FSM.StateStep.Render:
                    _sideMissionMenu.Render();
                    break;
                case FSM.StateStep.Destructor:
                    _charContainer.SetInputEnabled(true);
                    _sideMissionMenuInstigator = null;
                    AudioManager.Singleton.StopMusic(0.2f);
                    break;
            }
        }

        /// <summary>
        /// The character panels ignore input while the lair runs. When the lair hides, FadeToState
        /// returns to Vehicle.
        /// </summary>
        public void StateTurtleLair(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _charContainer.SetInputEnabled(false);
                    _turtleLair.Show();
                    break;
                case FSM.StateStep.Tick:
                    _turtleLair.Tick(deltaTime);
                    if (_turtleLair.Hidden)
                    {

                        _nextState = States.Vehicle;
                        _fsm.ChangeState((byte)States.FadeToState);
                    }
                    break;
                case FSM.StateStep.Render:
                    _turtleLair.Render();
                    break;
                case FSM.StateStep.Destructor:
                    _charContainer.SetInputEnabled(true);
                    break;
            }
        }

        /// <summary>
        /// Advertises the current stage as the online presence while waiting. Accept goes to the
        /// vehicle as in Vehicle, and Cancel goes back. On the host, once the player count reaches
        /// the engine maximum and everyone is ready, the vehicle gets Accept automatically.
        /// </summary>
        public void StateWaitingForPlayers(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _waitingForPlayers.Visible = true;

                    WorldMapLevelWaypoint levelWaypointReview = _vehicle.CurrentWaypoint as WorldMapLevelWaypoint;
                    if (levelWaypointReview != null)
                    {
                        GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.Stage, levelWaypointReview.Stage.Index, 0f);
                    }
                    break;

                case FSM.StateStep.Tick:
                    if (IsAcceptJustTriggered())
                    {
                        _vehicle.OnAccept();
                    }
                    else if (IsCancelJustTriggered())
                    {
                        _fsm.ChangeState((byte)States.Vehicle);
                    }
                    else if (NetworkManagerBase.Singleton.IsHost && PlayerManager.Singleton.GetPlayerCount() == EngineSettings.Singleton.MaxPlayers)
                    {
                        if (GameInfo.Singleton.EveryoneReady())
                        {
                            _vehicle.OnAccept();
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    _waitingForPlayers.Visible = false;
                    GameInfo.Singleton.SetOnlinePresence(OnlineGamePresence.WorldMap, 0, -1.0f);
                    break;
            }
        }

        /// <summary>
        /// Accept from the menu controller or from the on-screen Accept button; either one may be
        /// missing.
        /// </summary>
        private bool IsAcceptJustTriggered()
        {
            return (_menu.Controller != null && _menu.Controller.IsJustTriggered(_menu.Controller.MenuAccept))
                || (_acceptTouchButton != null && _acceptTouchButton.IsJustTriggered);
        }

        /// <summary>
        /// Cancel from the menu controller, the on-screen cancel button, or the device's hardware
        /// back button.
        /// </summary>
        private bool IsCancelJustTriggered()
        {
            return  _menu.Controller != null && _menu.Controller.IsJustTriggered(_menu.Controller.MenuCancel)
                    || (_cancelTouchButton != null && _cancelTouchButton.IsJustTriggered)
                    || InputManagerBase.Singleton.JustPressedBackHardware;
        }
  }
}
