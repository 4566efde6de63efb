/*
 * Holds one playable level. It owns the playfield, the flat list of game-object records, the
 * cameras, the HUD, the collision manager and the map from player infos to spawned player objects,
 * and it drives their Init, Reset, Tick and Render in a fixed order. A static list of open scenes
 * and a single active-scene reference let several scenes stay in memory while SwitchToScene and
 * ClearOpenScenes move focus between them. A base scene can be layered underneath: its objects are
 * copied in and flagged while LoadingBaseScenes is set, and FlattenBaseScenes merges duplicate IDs
 * before Init and before writing. Each Tick scales time, advances every subsystem, spawns players
 * and may Reset. Render draws each camera into its own targets and composites them with the main,
 * HUD and wipe shaders.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Physic;
using CalteRia.Graphics.Playfield;
using CalteRia.Scene.HUD;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.System.Networking;
using CalteRia.Graphics;
using CalteRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using CalteRia.Graphics.Shaders;
using CalteRia.Context;
using CalteRia.Audio;
using CalteRia.GameObject;
using Paris.System.Input;
using Paris.System.Helper;
using CalteRia;
using CalteRia.Save;
using CalteRia.Messaging;
using CalteRia.Types;
using Paris.System.Utilities;
using CalteRia.Damage;
using Paris;

namespace CalteRia.Scene
{
	/// <summary>
	/// Container class to hold playfields, objects in player, and interplay
	/// </summary>
	[XmlInclude(typeof(Vector3))]
	[XmlInclude(typeof(Rectangle))]
	[XmlInclude(typeof(List<Vector2>))]	
	[XmlInclude(typeof(List<Vector3>))]
	[XmlInclude(typeof(List<Rectangle>))]
	[XmlInclude(typeof(List<PropertyVector2>))]

	[ParisSerializable]
	public class Scene2d : Context.Context
	{
		public bool EditorLockBaseScene { get; set; } = true;

		public bool EditorRenderWithFakePerspective { get; set; } = true;

		/// <summary>
		/// Only scene 0 honours ForcedSpawnPos in GetSpawnPosition; excluded from XML and from the
		/// property grid.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public byte SceneID { get; set; } = 0;

		/// <summary>
		/// When false, CleanupRemovedPlayers does nothing, so player objects whose PlayerInfo has
		/// left PlayerManager stay in the scene.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public bool CanCleanupRemovedPlayers { get; set; } = true;

		/// <summary>
		/// Backing field for PlayfieldPath; an empty string makes LoadPlayfield build a fresh
		/// default playfield instead of loading content. SetPlayfieldPath writes it without
		/// reloading.
		/// </summary>
		private string _playfieldPath = "";
		/// <summary>
		/// Index of the camera being rendered or iterated; Render moves it through the camera list
		/// and leaves it at 0, so CurrentCamera outside rendering is the first camera.
		/// </summary>
		private int _currentCameraIndex = 0;
		/// <summary>
		/// Shared by all scenes and loaded by the first constructor call that finds it null.
		/// </summary>
		private static Texture2D _emptyPixelTexture = null;

		public static readonly Color SCENE2D_FLASH_OFF = new Color(0f, 0f, 0f, 0f);

		/// <summary>
		/// Offscreen targets shared by all scenes, MaxPlayers + 1 slots created at game resolution
		/// in Init; during Render the camera at index i draws its overlay and HUD into slot i.
		/// </summary>
		private static RenderTarget2D[] _hudViews = null;
		/// <summary>
		/// Same layout as _hudViews, but receives each camera's wipe-transition drawing, which
		/// Render composites only while AlphaMaskTexture is set.
		/// </summary>
		private static RenderTarget2D[] _wipeTransitionViews = null;

		// list of scenes that are in memory
		private static List<Scene2d> _openScenes = new List<Scene2d>();

		/// <summary>
		/// SerializingScope saved by BeginRead or BeginWrite and restored by the matching End call;
		/// only one level is kept, so Begin and End calls must pair without nesting.
		/// </summary>
		private GameObjectAttributes.PropertyScope _previousInstanceSetting;
		/// <summary>
		/// Name of the base scene LoadBaseScene is currently loading; saved and restored around
		/// each load so a nested base-scene load reports the innermost name.
		/// </summary>
		private static string _sceneBeingLoaded = "";

		public static string SceneBeingLoaded
		{
			get { return _sceneBeingLoaded; }
		}

		// set to true while base scenes are being loaded, so that added objects are marked as base scene objects
		public static bool LoadingBaseScenes
		{
			// Read by the constructor, which then skips registering the new scene as open or
			// active, by OnObjectAdded, which stamps IsBaseSceneObject, and by LoadPlayfield,
			// which skips loading.
			get; set;
		} = false;

		// the scene that is currently active -- only one scene can be active at a time
		private static volatile Scene2d _activeScene = null;

		/// <summary>
		/// The constructor, Init, Reset and SwitchToScene assign the active scene and
		/// ClearOpenScenes leaves it null. It is backed by a volatile field, so reads from other
		/// threads see the latest assignment.
		/// </summary>
		public static Scene2d Active
		{
			get
			{
				return _activeScene;
			}
		}

		/// <summary>
		/// Takes the same lock as the code that adds and removes open scenes.
		/// </summary>
		public static int OpenScenes
		{
			get { lock (_openScenes) { return _openScenes.Count; } }
		}

		/// <summary>
		/// Setting a different path reloads the playfield immediately; in editor mode an already
		/// initialized scene also initializes the new playfield. Assigning the current value does
		/// nothing.
		/// </summary>
		[PlayfieldPath]
		[DefaultValue("")]
		public string PlayfieldPath
		{
			get
			{ return _playfieldPath; }
			set
			{
				if (_playfieldPath != value)
				{
					_playfieldPath = value;
					LoadPlayfield();
					if (global::CalteRia.Context.ContextManager.Singleton.EditorMode && _initialized && Playfield != null)
						Playfield.Init();
				}
			}
		}
		/// <summary>
		/// Backing field for BaseScene; LoadBaseScene sets it to empty when no base scene is
		/// loaded.
		/// </summary>
		private string _baseSceneName = "";
		/// <summary>
		/// Assigning a new name removes objects copied from an earlier base scene and copies in the
		/// named scene's objects via LoadBaseScene.
		/// </summary>
		[ScenePath]
		public string BaseScene
		{
			get
			{ return _baseSceneName; }
			set
			{
				if (_baseSceneName != value)
				{
					_baseSceneName = value;
					LoadBaseScene();
				}
			}
		}

		[Browsable(false), XmlIgnore]
		public bool ShowAllEnvironments { get; set; } = false;

		/// <summary>
		/// Saved object groups; RepopulateGroupInfo derives UntaggedObjects and GroupsByTypes from
		/// them, and CleanupGroupMembers prunes member IDs that no longer match an object.
		/// </summary>
		public List<GameObjectGroup> Groups { get; set; } = new List<GameObjectGroup>();

		[Browsable(false), XmlIgnore]
		public global::CalteRia.GameObject.GameObjectRegistry Registry { get; private set; } = new global::CalteRia.GameObject.GameObjectRegistry();

		/// <summary>
		/// Objects whose Id no group lists among its members; rebuilt from scratch by
		/// RepopulateGroupInfo.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public HashSet<GameObjectData> UntaggedObjects { get; private set; } = new HashSet<GameObjectData>();

		[Browsable(false), XmlIgnore]
		public Func<GameObject2d, bool> EditorGroupTaggingPredicate { get; set; } = null;

		[Browsable(false), XmlIgnore]
		public bool EditorLockSelection { get; set; } = false;

		[Browsable(false), XmlIgnore]
		public GameObject2d EditorSelectionBeforeTagging { get; set; } = null;

		/// <summary>
		/// Compares against the static active reference, so it turns false as soon as another scene
		/// becomes active.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public bool IsActive => Active == this;

		public Vector2 Offset { get; set; }
		public Color BackgroundColor { get; set; }

		/// <summary>
		/// Set by the first Tick through TestEveryoneReady; after the constructor nothing here sets
		/// it back to false.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public bool Ready { get; private set; } = false;

		[Browsable(false), XmlIgnore]
		public override Color ClearColor
		{
			get { return Color.Black; }
		}

		/// <summary>
		/// When set, copied to the renderer's ForcedTint before each camera renders.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public Color? ForcedTint { get; set; } = null;

		/// <summary>
		/// Shared damage display; Reset, Tick and Render forward to it.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public DamageDisplay DmgDisplay => DamageDisplay.Singleton;

		/// <summary>
		/// Created in the constructor; Init, Reset, Tick and Uninit drive it in step with the
		/// scene.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public CollisionManager CollisionManager { get; private set; }

		private bool _spawnerEnabled = true;
		/// <summary>
		/// Reads true only when the stored flag is on, no object currently asks for spawns to be
		/// disabled and the re-enable delay has run out; the setter changes only the stored flag.
		/// </summary>
		public bool SpawnerEnabled
		{
			get { return _spawnerEnabled && _objectsDisablingSpawns.Count == 0 && _delayEnableSpawn <= 0; }
			set { _spawnerEnabled = value; }
		}
		[Browsable(false), XmlIgnore]
		public bool SpawnerEnabledOnStart { get; set; } = false;

		/// <summary>
		/// Objects that called RequestSpawnerDisabled; entries leave through
		/// StopRequestSpawnerDisabled, through CleanUpCutsceneLockRequests once inactive, or when
		/// ReadNetworkGameSync replaces the whole list.
		/// </summary>
		private List<GameObject2d> _objectsDisablingSpawns = new List<GameObject2d>();
		/// <summary>
		/// Seconds left before spawning re-enables after the last disabling request stops; counted
		/// down by CleanUpCutsceneLockRequests.
		/// </summary>
		private float _delayEnableSpawn = 0;

		/// <summary>
		/// Copied onto every camera by UpdateCameras.
		/// </summary>
		public GameCamera2d.CameraStyle CameraType { get; set; }

		/// <summary>
		/// Track name for PlayMusic, which does nothing while it is null or empty.
		/// </summary>
		public string Music { get; set; }
		public string MusicIntro { get; set; }

		/// <summary>
		/// Hides both the per-camera HUD pass and the scene HUD in Render; Reset sets it back to
		/// false.
		/// </summary>
		public bool HideHUD { get; set; }

		[Browsable(false), XmlIgnore]
		public GameObject2d PlayerSpawner { get; set; }

		/// <summary>
		/// Optional hook initialized, reset and uninitialized alongside the scene; FindOpenScene
		/// matches scenes by this reference.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public SceneUserdata Userdata { get; set; }

		/// <summary>
		/// Backing field for PauseDisabled; turning it on while paused also unpauses.
		/// </summary>
		private bool _pauseDisabled = false;

		[Browsable(false), XmlIgnore]
		public bool PauseDisabled
		{
			get { return _pauseDisabled; }
			set
			{
				_pauseDisabled = value;
				if (_pauseDisabled && Paused)
					Paused = false;
			}
		}

		[Browsable(false), XmlIgnore]
		public bool Paused
		{
			get
			{
				// A connected session with remote players reads as unpaused even if the HUD's own
				// flag is set, so Tick keeps simulating.
				if (NetworkManagerBase.Singleton.IsConnected && NetworkManagerBase.Singleton.HasRemotePlayers)
					return false;
				// Without a HUD there is nowhere to store pause state and the scene reads
				// unpaused.
				return this.HUD != null ? this.HUD.Paused : false;
			}
			set
			{
				// Pause requests are dropped while PauseDisabled; unpause requests still reach the
				// HUD when there is one.
				if (value && PauseDisabled) return;
				if (this.HUD != null)
				{
					this.HUD.Paused = value;
				}
			}
		}

		[Browsable(false), XmlIgnore]
		public bool ShouldUpdateGameTime
		{
			// Delegates to the HUD; Render uses the HUD's value to turn off button flashing while
			// game time should not advance.
			get { return this.HUD != null ? this.HUD.ShouldUpdateGameTime : false; }
		}

		/// <summary>
		/// Cleared by Reset; SpawnPlayers sets it after a pass run while initialized with the
		/// spawner enabled, and Tick passes its negation as atSpawnPoint, so only spawns before
		/// that pass use spawn points.
		/// </summary>
		private bool _attemptedToSpawnPlayersOnce = false;
		[Browsable(false), XmlIgnore]
		public Playfield Playfield { get; set; } = null;
		[Browsable(false), XmlIgnore]
		public global::CalteRia.Scene.HUD.GameHUD HUD { get; private set; } = null;

		/// <summary>
		/// Cleared at the start of every Tick; setting it during a frame makes that Tick call Reset
		/// at its end.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public bool ShouldReset { get; set; } = false;

		/// <summary>
		/// Static override for the spawn position, applied only when non-zero and only for scene 0.
		/// </summary>
		[Browsable(false), XmlIgnore]
		static public Vector3 ForcedSpawnPos { get; set; } = Vector3.Zero;
		/// <summary>
		/// The getter yields the HUD's full type name with an assembly suffix so the setter can
		/// resolve it again through Helpers.GetType. Setting tears down the current HUD even when
		/// the same type is assigned again; an empty string leaves the scene without a HUD.
		/// </summary>
		[TypeConverter(typeof(HUDTypeConverter))]
		public string HUDType
		{
			get
			{
				return this.HUD != null ? this.HUD.GetType().FullName + ", Paris" : "";
			}
			set
			{
				if (this.HUD != null)
				{
					this.HUD.Uninit();
					this.HUD = null;
				}
				if (value != "")
				{
					Type type = Helpers.GetType(value);
					// The HUD type needs a public parameterless constructor for Activator; outside
					// the editor it is initialized later by Init.
					this.HUD = (GameHUD)Activator.CreateInstance(type);
					// No initialization happens while the serializer is assigning properties.
					if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
						HUD.Init();
				}
			}
		}

		/// <summary>
		/// While true, GameObject2dList returns a filtered copy instead of the live list.
		/// </summary>
		private bool _saving = false;

		#region GameCameras

		[Browsable(false), XmlIgnore]
		public List<GameCamera2d> GameCameras { get; private set; } = new List<GameCamera2d>();

		/// <summary>
		/// Each PlayerInfo maps to at most one spawned player object, because SpawnPlayer refuses
		/// infos already present.
		/// </summary>
		private Dictionary<PlayerInfo, IPlayer> _players = new Dictionary<PlayerInfo, IPlayer>();

		[Browsable(false), XmlIgnore]
		public Dictionary<PlayerInfo, IPlayer> Players => _players;

		[Browsable(false), XmlIgnore]
		public int CurrentCameraIndex
		{
			get { return _currentCameraIndex; }
		}

		[Browsable(false), XmlIgnore]
		public GameCamera2d CurrentCamera
		{
			// Returns null instead of throwing when the index is out of range, for example when
			// there are no cameras.
			get { return _currentCameraIndex >= 0 && _currentCameraIndex < GameCameras.Count ? GameCameras[_currentCameraIndex] : null; }
		}

		#endregion

		#region GetGameObjectCache
		/// <summary>
		/// Result list for one queried type; Updated records that Objects was filled since the last
		/// ResetCache.
		/// </summary>
		class GameObjectCache
		{
			public void Reset()
			{
				Updated = false;
				Objects.Clear();
			}

			public bool Updated { get; set; } = false;
			public List<GameObject2d> Objects { get; private set; } = new List<GameObject2d>();
		}

		/// <summary>
		/// Guards _goList during add, insert, ID lookup and the loops that reattach objects to the
		/// scene; other readers iterate without it.
		/// </summary>
		private object _goListMutex = new object();

		private List<GameObjectData> _goList = new List<GameObjectData>();

		/// <summary>
		/// One cache per queried type; ResetCache empties the entries each Tick, and Uninit drops
		/// them entirely.
		/// </summary>
		private Dictionary<Type, GameObjectCache> _getGameObjectCache = new Dictionary<Type, GameObjectCache>();

		#endregion

		[Browsable(false)]
		public List<GameObjectData> GameObject2dList
		{
			get
			{
				// While saving, a base-scene object is left out of the copy if it has at most one
				// property in the current serializing scope; every other object is kept.
				if (_saving)
				{
					List<GameObjectData> kept = new List<GameObjectData>();
					foreach (GameObjectData obj in _goList)
					{
						List<PropertyData> properties = obj.GameObject.GetProperties(ParisObject.SerializingScope, true);
						if (!obj.GameObject.IsBaseSceneObject || properties.Count > 1)
							kept.Add(obj);
					}
					return kept;
				}
				else
					return _goList;
			}
			// Replaces the list reference outright, as when the serializer assigns a loaded list.
			set { _goList = value; }
		}

		/// <summary>
		/// Lists of Groups keyed by group type, rebuilt by RepopulateGroupInfo.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public Dictionary<GameObjectGroup.GroupType, List<GameObjectGroup>> GroupsByTypes
		{
			get;
		} = new Dictionary<GameObjectGroup.GroupType, List<GameObjectGroup>>();

		/// <summary>
		/// Multiplier on deltaTime applied in Tick; set to 1 by the constructor and Reset.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public float SpeedRatio { get; set; }
		/// <summary>
		/// While positive, Tick only runs TickFreezeFrame and returns early.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public float FreezeFrameDuration { get; set; }
		[Browsable(false), XmlIgnore]
		public bool Started { get; private set; } = false;
		/// <summary>
		/// When set, Render composites the per-camera wipe views; Reset clears it.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public Texture2D AlphaMaskTexture { get; set; }
		[Browsable(false), XmlIgnore]
		public Rectangle AlphaMaskSampleRegion { get; set; }
		[Browsable(false), XmlIgnore]
		public bool AlphaMaskInvert { get; set; }
		[Browsable(false), XmlIgnore]
		public Color BackgroundAmbientColor
		{
			get { return BackgroundColorOverlay.AmbientColor; }
			set { BackgroundColorOverlay.AmbientColor = value; }
		}
		[Browsable(false), XmlIgnore]
		public Color ForegroundAmbientColor
		{
			get { return ForegroundColorOverlay.AmbientColor; }
			set { ForegroundColorOverlay.AmbientColor = value; }
		}
		[Browsable(false), XmlIgnore]
		public ColorOverlayGameObject BackgroundColorOverlay
		{
			get { return Playfield.BackgroundColorOverlay; }
		}
		[Browsable(false), XmlIgnore]
		public ColorOverlayGameObject ForegroundColorOverlay
		{
			get { return Playfield.ForegroundColorOverlay; }
		}

		/// <summary>
		/// Copied to the playfield on every Tick.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public bool FreezeTileAnimations { get; set; }

		[Browsable(false), XmlIgnore]
		public bool FreezeTileSpeedModifiers { get; set; }

		/// <summary>
		/// Setting pushes the value to the cameras currently in the list and, when enabling, clears
		/// any shake already running; cameras added afterwards are not touched here.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public bool DisableCameraShake
		{
			get { return _disableCameraShake; }
			set
			{
				_disableCameraShake = value;
				foreach (GameCamera2d cam in GameCameras)
				{
					cam.DisableCameraShake = value;
				}
				if (value)
				{
					ClearGeneralCameraShake();
				}
			}
		}

		/// <summary>
		/// True during a freeze frame so looping sounds keep playing; Tick clears it on each
		/// unfrozen frame.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public override bool SustainCurrentLoopingSounds
		{
			get { return _sustainLoopedSounds; }
		}

		/// <summary>
		/// Outside the editor Reset falls back to the renderer's simple shader; Render uses it for
		/// the final composite and as the fallback for the HUD and wipe passes.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public IShader MainShader { get; set; } = null;

		[Browsable(false), XmlIgnore]
		public IShaderData MainShaderData { get; set; } = null;

		[Browsable(false), XmlIgnore]
		public IShader WipeShader { get; set; } = null;

		[Browsable(false), XmlIgnore]
		public IShaderData WipeShaderData { get; set; } = null;

		[Browsable(false), XmlIgnore]
		public IShader HUDShader { get; set; } = null;

		[Browsable(false), XmlIgnore]
		public IShaderData HUDShaderData { get; set; } = null;

		/// <summary>
		/// Without a playfield the getter reports the engine default and the setter does nothing.
		/// </summary>
		[XmlIgnore]
		public bool Is3D
		{
			get
			{
				if (this.Playfield != null)
					return Playfield.Is3D;
				return EngineSettings.Singleton.Default3DScenes;
			}
			set
			{
				if (this.Playfield != null) Playfield.Is3D = value;
			}
		}

		[Browsable(false), XmlIgnore]
		public Vector2 PlayfieldSize
		{
			get
			{
				TileLayer collisionLayer = Playfield?.CollisionLayer;
				return collisionLayer != null ? ParisMath.Size(collisionLayer.GetLayerRect()) : Vector2.Zero;
			}
		}

		[Browsable(false), XmlIgnore]
		public bool IsReadyForCutsceneLock
		{
			get
			{
				// first test if any players are at least ready for the starting cutscene, so that the game ends up locking if level start cutscene is 
				// disabled and the player hits start
				bool foundOne = false;
				foreach (PlayerInfo info in PlayerManager.Singleton.Players)
				{
					if (info.IsReadyForStartingCutscene)
						foundOne = true;
					IPlayer player = Scene2d.Active.GetPlayer(info);
					if (player != null && !player.IsReadyForCutsceneLock)
					{
						return false;
					}
				}
				if (!foundOne)
					return false;
				return true;
			}
		}
		public Scene2d() : base()
		{
			Offset = new Vector2(0, 0);
			BackgroundColor = new Color(6, 44, 58, 255);
			CameraType = GameCamera2d.CameraStyle.Horizontal;
			Started = false;
			this.HUD = null;
			// Creates the default HUD through the HUDType setter, which in the editor also
			// initializes it unless serializing.
			HUDType = EngineSettings.Singleton.DefaultHUD;
			Playfield = null;
			SpeedRatio = 1;

			CollisionManager = new CollisionManager();
			Ready = false;
			ForcedTint = null;

			lock (_openScenes)
			{
				// Base-scene loads and serializer-built scenes are not registered, so loading them
				// does not take over the active scene.
				if (!LoadingBaseScenes && !ContextManager.Singleton.Serializing)
				{
					_openScenes.Add(this);
					_activeScene = this;
				}
			}
			if (_emptyPixelTexture == null)
				_emptyPixelTexture = ContextManager.Singleton.LoadContent<Texture2D>("Global\\transparentpixel", true, false);
		}

		/// <summary>
		/// Runs the base disposal first, then Uninit at most once and only if Init had completed.
		/// </summary>
		protected override void Dispose(bool dispose)
		{
			base.Dispose(dispose);
			if (!_disposed)
			{
				_disposed = true;
				if (_initialized)
				{
					Uninit();
				}
			}
		}

		/// <summary>
		/// Order matters: the scene registers and becomes active, merges base-scene duplicates,
		/// allocates the shared render targets, then initializes collision, pooling, playfield and
		/// HUD and runs Reset. Outside the editor it finally removes objects whose difficulty or
		/// game-mode groups don't match the current game.
		/// </summary>
		public override void Init()
		{
			Started = false;
			// Remembers the designed spawner setting so each Reset can restore it.
			SpawnerEnabledOnStart = SpawnerEnabled;

			// add this scene to the list of open scenes.  We assume this list won't be very large.
			lock (_openScenes)
			{
				if (!_openScenes.Contains(this))
				{
					_openScenes.Add(this);
				}
			}
			_activeScene = this;

			FlattenBaseScenes(); // should occur after BaseScene is loaded; order is important

			// init the render views if necessary
			if (_hudViews == null)
			{
				// Allocated once and shared; the loop below only fills empty slots, so later
				// scenes reuse the same targets.
				_hudViews = new RenderTarget2D[EngineSettings.Singleton.MaxPlayers + 1];
				_wipeTransitionViews = new RenderTarget2D[EngineSettings.Singleton.MaxPlayers + 1];
			}
			for (int i = 0; i < _wipeTransitionViews.Length; i++)
			{
				if (_wipeTransitionViews[i] == null)
				{
					GraphicsDevice graphics = Renderer.Singleton.GraphicsDevice;
					_wipeTransitionViews[i] = new RenderTarget2D(graphics, (int)EngineSettings.Singleton.GameResolution.X,
						(int)EngineSettings.Singleton.GameResolution.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
				if (_hudViews[i] == null)
				{
					GraphicsDevice graphics = Renderer.Singleton.GraphicsDevice;
					_hudViews[i] = new RenderTarget2D(graphics, (int)EngineSettings.Singleton.GameResolution.X,
						(int)EngineSettings.Singleton.GameResolution.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				}
			}
			// A second Init throws, but only after the scene is registered, flattened and the
			// targets exist.
			if (_initialized)
			{
				throw new Exception("already initialized!!");
			}

			base.Init();
			CollisionManager.Init();
			GameObjectPoolManager.Singleton.Init();
			// A playfield already set through PlayfieldPath is kept; otherwise one is loaded now
			// from _playfieldPath.
			if (Playfield == null)
				LoadPlayfield();
			Registry.ClearAll();

			lock (_goListMutex)
			{
				// Stored objects are pointed at this scene before the playfield initializes.
				foreach (GameObjectData go2d in GameObject2dList)
				{
					if (go2d.GameObject != null)
						go2d.GameObject.Scene = this;
				}
			}

			Playfield.Init();

			// An empty scene opened in the editor gets one camera object built from the default
			// template.
			if (global::CalteRia.Context.ContextManager.Singleton.EditorMode && GameObject2dList.Count == 0)
			{
				// if we're in the editor and we have no objects, add a camera
				CreateObject("2d\\Actor2d\\" + EngineSettings.Singleton.DefaultCameraTemplate, Vector2.Zero);
			}
			if (this.HUD != null)
			{
				if (!this.HUD.Initialized)
				{
					// load skin, and such
					this.HUD.Init();
				}
			}
			MinimapOverride.Clear();
			// A device reset only flags the cameras for relayout, which Tick performs on the next
			// frame; Uninit removes this handler.
			Renderer.Singleton.GraphicsDevice.DeviceReset += GraphicsDeviceReset;
			// Reset runs before _initialized is set, so SpawnPlayer returns false inside it and
			// players first spawn on the next Tick, at spawn points.
			Reset();
			_initialized = true;
			// Lays out any cameras added during playfield or object init.
			UpdateCameras();
			if (Userdata != null)
			{
				Userdata.Init();
			}

			if (!global::CalteRia.Context.ContextManager.Singleton.EditorMode)
			{
				List<GameObjectData> toDelete = new List<GameObjectData>();

				// For difficulty groups, a matching group removes the object from toDelete and
				// stops the scan, while each non-matching group met before it adds the object. For
				// example, groups Easy then Hard with difficulty Hard: added at Easy, removed at
				// Hard, so the object stays.
				foreach (GameObjectData go2d in GameObject2dList)
				{
					IEnumerable<GameObjectGroup> groups = go2d.GameObject.GetDifficultyGroups();
					foreach (GameObjectGroup group in groups)
					{
						if (group.Type == GameObjectGroup.GroupType.Difficulty)
						{
							if (group.Difficulty == GameInfoBase.Singleton.DifficultySetting)
							{
								toDelete.Remove(go2d);
								break; // don't delete
							}
							else
							{
								toDelete.Add(go2d);
							}
						}
					}

					// For game-mode groups, the object is queued for deletion when a group's name
					// does not contain the current game mode name as a substring.
					IEnumerable<GameObjectGroup> modeGroups = go2d.GameObject.GetGameModeGroups();
					foreach (GameObjectGroup group in modeGroups)
					{
						if (group.Type == GameObjectGroup.GroupType.GameMode)
						{
							if (!group.Name.Contains(GameInfoBase.Singleton.GameModeName))
								toDelete.Add(go2d);
						}
					}
				}
				// Deletion waits until the scan ends so the list is not modified while it is being
				// enumerated.
				foreach (GameObjectData go2d in toDelete)
					RemoveGameObject(go2d.GameObject);
			}
		}

		/// <summary>
		/// Tears down roughly in reverse of Init: caches, music if this is the current context,
		/// userdata, HUD, playfield, pooling and collision, then removes the scene from the open
		/// list and clears objects and cameras. Playfield and HUD are nulled, so a later Init
		/// reloads the playfield but has no HUD until HUDType is set again.
		/// </summary>
		public override void Uninit()
		{
			base.Uninit();
			ResetCache();
			_getGameObjectCache.Clear();
			if (ContextManager.Singleton.CurrentContext == this)
				AudioManager.Singleton.StopMusic(0.2f);

			if (Userdata != null)
			{
				Userdata.Uninit();
				Userdata = null;
			}

			if (this.HUD != null)
			{
				this.HUD.Uninit();
				this.HUD = null;
			}
			if (Playfield != null)
			{
				Playfield.Uninit();
				Playfield = null;
			}

			GameObjectPoolManager.Singleton.Uninit();
			CollisionManager.Uninit();
			// remove it from the list of open scenes
			lock (_openScenes)
			{
				// Walks backwards so RemoveAt doesn't skip entries; null slots are purged as well.
				for (int i = _openScenes.Count - 1; i >= 0; i--)
				{
					Scene2d s = _openScenes[i];
					if (s == null || s == this)
					{
						_openScenes.RemoveAt(i);
					}
				}
			}
			GameObject2dList.Clear();
			GameCameras.Clear();
			Renderer.Singleton.GraphicsDevice.DeviceReset -= GraphicsDeviceReset;
			PlayerSpawner = null;
			ParticleSystem.ReleasePool();
			_initialized = false;
		}

		/// <summary>
		/// Restores per-run state and respawns; Tick also calls it at the end of a frame in which
		/// ShouldReset was set. The spawner returns to its Init snapshot, or is forced on when the
		/// level-start cutscene is disabled.
		/// </summary>
		public override void Reset()
		{
			Started = false;
			ResetCache();
			SpawnerEnabled = SpawnerEnabledOnStart;
			_objectsDisablingSpawns.Clear();
			if (GameInfoBase.Singleton.IsLevelStartCutsceneDisabled)
				SpawnerEnabled = true;
			base.Reset();

			_attemptedToSpawnPlayersOnce = false;
			_players.Clear();
			Paused = false;
			PauseDisabled = false;
			// Resetting a scene makes it the active scene.
			_activeScene = this;
			_sustainLoopedSounds = false;
			AlphaMaskTexture = null;
			AlphaMaskInvert = false;
			Registry.ClearAll();

			lock (_goListMutex)
			{
				foreach (GameObjectData go2d in GameObject2dList)
				{
					if (go2d.GameObject != null)
						go2d.GameObject.Scene = this;
				}
			}

			// Group lookups are rebuilt after the objects are reattached.
			RepopulateGroupInfo();

			if (this.HUD != null)
			{
				this.HUD.Reset();
			}

			HideHUD = false;

			AllowSpawningOverPits = false;
			// ShouldReset still holds the value from the triggering Tick here, so player infos
			// restart their game only on resets that Tick requested.
			if (ShouldReset)
			{
				foreach (PlayerInfo info in PlayerManager.Singleton.Players)
					info.StartGame(); // respawn player
			}
			if (Playfield != null)
			{
				Playfield.Reset();
			}

			DmgDisplay.Reset();
			CollisionManager.Reset();
			// Cameras snap with a zero time step before the layout pass.
			foreach (GameCamera2d cam in GameCameras)
			{
				cam.UpdatePosition(0);
			}
			UpdateCameras();
			Started = true;
			if (ContextManager.Singleton.CurrentContext == this)
				PlayMusic();
			SpeedRatio = 1;
			FreezeFrameDuration = 0;
			DisableCameraShake = false;
			FreezeTileAnimations = false;
			FreezeTileSpeedModifiers = false;
			// The editor leaves MainShader as it is; in game the simple shader is used when none
			// is set, and fresh shader data is created on each reset.
			if (!ContextManager.Singleton.EditorMode)
			{
				MainShader = MainShader ?? Renderer.Singleton.SimpleShader;
				MainShaderData = MainShader.CreateData();
			}
			// Requires a playfield, since these setters write to its overlays.
			BackgroundAmbientColor = Color.Transparent;
			ForegroundAmbientColor = Color.Transparent;
			AudioManager.Singleton.MusicDimVolume = 1.0f;

			if (Userdata != null)
			{
				Userdata.Reset();
			}

			GameInfoBase.Singleton.SceneReset();

			// Spawn attempt at spawn points; see Init for why it yields no player on the first
			// reset.
			SpawnPlayers(true, Vector3.Zero);
			if (this.HUD != null)
			{
				this.HUD.PostReset();
			}
		}

		[Browsable(false)]
		public event EventHandler<EventArgs> EditorGameObjectListResized;
		/// <summary>
		/// Raised only in editor mode; in game the call returns without invoking handlers.
		/// </summary>
		public void EditorNotifyGameObjectListResized()
		{
			if (!ContextManager.Singleton.EditorMode) return;
			EditorGameObjectListResized?.Invoke(this, new EventArgs());
		}

		// this is called by game objects so that when they disappear (delete or are pooled off),
		// the respawns are disabled to prevent infinite loops
		public void RequestSpawnerDisabled(GameObject2d obj)
		{
			// Duplicates are ignored, so a single StopRequestSpawnerDisabled call releases an
			// object.
			if (!_objectsDisablingSpawns.Contains(obj)) _objectsDisablingSpawns.Add(obj);
		}
		/// <summary>
		/// Called once per Tick with the scaled delta. Counts down the re-enable delay and drops
		/// requests from objects that have become inactive, walking backwards so RemoveAt doesn't
		/// skip entries.
		/// </summary>
		public void CleanUpCutsceneLockRequests(float deltaTime)
		{
			if (_delayEnableSpawn > 0) _delayEnableSpawn -= deltaTime;

			for (int i = _objectsDisablingSpawns.Count - 1; i >= 0; i--)
				if (!_objectsDisablingSpawns[i].Active)
					_objectsDisablingSpawns.RemoveAt(i);
		}
		public void StopRequestSpawnerDisabled(GameObject2d obj)
		{
			// Once the last request is released, spawning stays off for another 0.1 seconds; at a
			// delta of about 0.0167 that is roughly six ticks.
			_objectsDisablingSpawns.Remove(obj);
			if (_objectsDisablingSpawns.Count == 0)
				_delayEnableSpawn = 0.1f;
		}
		/// <summary>
		/// Skips when no music is set, and restarts the track already playing only when asked to.
		/// </summary>
		public void PlayMusic(bool restartIfAlreadyPlaying = false)
		{
			// attempt to play the music
			if (!String.IsNullOrEmpty(Music) &&
				(AudioManager.Singleton.CurrentMusicName != Music || restartIfAlreadyPlaying))
			{
				AudioManager.Singleton.PlayMusic(Music, MusicIntro, true);
			}
		}
		/// <summary>
		/// Renames the tileset file on each tile layer whose file equals find exactly; non-tile
		/// layers are skipped. Needs a playfield.
		/// </summary>
		public void ReplaceTileset(string find, string replace)
		{
			for (int i = 0; i < Playfield.LayerList.Count; i++)
			{
				global::CalteRia.Graphics.Playfield.TileLayer layer = Playfield.LayerList[i] as global::CalteRia.Graphics.Playfield.TileLayer;
				if (layer != null)
				{
					if (layer.TilesetFilename == find)
					{
						layer.TilesetFilename = replace;
					}
				}
			}
		}

		/// <summary>
		/// Tries, in order: the static forced position (scene 0 only); a player spawn point, which
		/// must lie inside the current camera's screen zone unless atSpawnPoint; the first spawned
		/// player's position; and finally a grid scan for a free cell. Needs a current camera.
		/// </summary>
		private Vector3 GetSpawnPosition(int index, bool atSpawnPoint)
		{
			if (ForcedSpawnPos != Vector3.Zero && SceneID == 0)
				return ForcedSpawnPos;
			// go through each spawn point they have and pick one that
			// exists on screen
			List<GameObject2d> spawnPoints = GetGameObjectsOfType<PlayerSpawnPoint>();
			Vector3 spawnPos = Vector3.Zero;

			Rectangle screenZone = CurrentCamera.GetScreenZone();
			bool pointFound = false;
			bool foundPointAssigned = false; // first spawn point that is assigned to this player
			foreach (GameObject2d obj in spawnPoints)
			{
				PlayerSpawnPoint point = (PlayerSpawnPoint)obj;
				// A point qualifies if it belongs to this player index or if it is the first point
				// examined. Later qualifying points overwrite spawnPos, so the last match wins:
				// with points for players 1 then 0 and a request for 0, both qualify and the
				// second's position is used if both are on screen.
				if (point.PlayerIndex == index || !foundPointAssigned)
				{
					foundPointAssigned = true;
					if (atSpawnPoint || screenZone.Contains(point.Position2D))
					{
						pointFound = true;
						spawnPos = point.Position;
					}
				}
			}
			if (!pointFound)
			{
				// attempt to find another player to spawn by
				bool playerFound = false;
				// Only the first entry of the player dictionary is used, and dictionary
				// enumeration order is not defined.
				foreach (IPlayer player in _players.Values)
				{
					if (!playerFound)
					{
						GameObject2d g = (GameObject2d)player;
						spawnPos = g.Position;
						playerFound = true;
					}
				}
				if (!playerFound)
				{
					// scan down the screen until we can find a spawnable place
					bool found = false;
					// The scan starts one screen height below the camera's top and steps up one
					// tile at a time; on passing y = 0 it moves one tile left and restarts from
					// the bottom.
					float tileSize = Playfield.CollisionLayer.TileScale;
					float boundaryPos = CurrentCamera.CenterPos.Y;
					Vector2 checkPos = CurrentCamera.CenterPos;
					checkPos.Y = CurrentCamera.Position.Y + screenZone.Height;
					if (Playfield != null)
					{
						// Keeps going until a cell has been found and the scan has reached the
						// camera's centre row; any later match overwrites spawnPos.
						while (!found || checkPos.Y > boundaryPos)
						{
							PlayfieldFlag flags = Playfield.GetPlayfieldFlagAtPos(checkPos);
							// The flag mask is widened when AllowSpawningOverPits is set.
							PlayfieldFlag blocking = (PlayfieldFlag)(AllowSpawningOverPits ? 0x300 : 0x100);
							if ((flags & blocking) != 0)
							{
								PlayfieldFlag upperFlags = Playfield.GetPlayfieldFlagAtPos(checkPos + new Vector2(0, 16));
								PlayfieldFlag lowerFlags = Playfield.GetPlayfieldFlagAtPos(checkPos - new Vector2(0, 16));
								// The cells 16 units above and below must also match the mask
								// before the height is read.
								if ((upperFlags & blocking) != 0 && (lowerFlags & blocking) != 0)
								{
									// Negative heights count as 0, and heights of short.MaxValue
									// or more are rejected; a match places the spawn at the cell
									// with Z equal to ground height plus one screen-zone height.
									int height = Math.Max((int)Playfield.GetHeightAtPos(checkPos, true).Height, 0);

									// we found an empty grid
									if (height < short.MaxValue)
									{
										found = true;
										spawnPos = checkPos.ToVector3() + new Vector3(0, 0, height + screenZone.Height);
									}
								}
							}
							checkPos.Y -= tileSize;
							if (checkPos.Y < 0)
							{
								// move to the left and try again
								checkPos.X -= tileSize;
								checkPos.Y = CurrentCamera.Position.Y + screenZone.Height;
							}
						}
					}
				}
			}

			// for a non-spawnpoint, ensure 3d positioning works
			if (!atSpawnPoint)
			{
				// Z is recomputed from the ground height at the chosen x and y plus the game
				// resolution height, replacing any Z chosen above; for example, ground 32 at a
				// 360-high resolution gives Z 392.
				spawnPos.Z = Math.Max((int)Playfield.GetHeightAtPos(spawnPos.ToVector2(), true).Height, 0);
				spawnPos.Z += EngineSettings.Singleton.GameResolution.Y;
			}
			return spawnPos;
		}

		/// <summary>
		/// Widens the flag mask the spawn scan accepts in GetSpawnPosition; Reset clears it.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public bool AllowSpawningOverPits { get; set; } = false;
		/// <summary>
		/// Returns false without spawning when the scene isn't initialized, when the spawner is off
		/// or a network player lacks game sync (both bypassed by forceSpawn), or when the info has
		/// no actor template, already has a player or can't spawn now. A non-zero atPos skips the
		/// spawn-point search.
		/// </summary>
		public bool SpawnPlayer(PlayerInfo playerInfo, bool atSpawnPoint, Vector3 atPos, bool forceSpawn = false)
		{
			if (!_initialized || playerInfo == null) return false;
			if (!SpawnerEnabled && !forceSpawn) return false;
			if (playerInfo.IsNetworkPlayer && !NetworkManagerBase.Singleton.ReceivedGameSync && !forceSpawn)
				return false;
			string template = playerInfo.GetActorTemplate();
			if (template.Length == 0) return false;
			if (_players.ContainsKey(playerInfo)) return false;
			if (!playerInfo.CanCurrentlySpawn) return false;
			Vector3 spawnPos = atPos != Vector3.Zero ? atPos : GetSpawnPosition(playerInfo.PlayerID, atSpawnPoint);

			// The pooled object must implement IPlayer or the cast throws; it is recorded before
			// SpawnIn runs.
			IPlayer player = (IPlayer)GameObjectPoolManager.Singleton.SpawnObject(template, spawnPos, false, false, true);
			_players.Add(playerInfo, player);

			player.SpawnIn(playerInfo, atSpawnPoint, forceSpawn);
			MessageSystem.Singleton.SendMessage(null, (int)MessageType.PlayerSpawned, new PlayerSpawnedExtraInfo(playerInfo));
			return true;
		}
		/// <summary>
		/// Tries every player info on each call; SpawnPlayer's guards make repeat calls do nothing
		/// for infos that already have a player.
		/// </summary>
		public void SpawnPlayers(bool atSpawnPoint, Vector3 atPos)
		{
			foreach (PlayerInfo info in PlayerManager.Singleton.Players)
			{
				SpawnPlayer(info, atSpawnPoint, atPos);
			}
			// don't spawn again until the next reset
			if (_initialized && SpawnerEnabled)
				_attemptedToSpawnPlayersOnce = true;
			// Runs after spawning, so departed players are removed on every SpawnPlayers call,
			// which Tick makes each frame.
			CleanupRemovedPlayers();
		}

		// deletes player GameObjects that no longer have a corresponding player info
		public void CleanupRemovedPlayers()
		{
			if (!CanCleanupRemovedPlayers) return;

			// Keys are collected first because RemovePlayer edits the dictionary being enumerated.
			List<PlayerInfo> toDelete = new List<PlayerInfo>();
			foreach (KeyValuePair<PlayerInfo, IPlayer> pair in _players)
			{
				if (!PlayerManager.Singleton.Players.Contains(pair.Key))
				{
					// this player object must be removed
					toDelete.Add(pair.Key);
				}
			}
			foreach (PlayerInfo deleteInfo in toDelete)
			{
				RemovePlayer(deleteInfo);
			}
		}

		/// <summary>
		/// Detaches the player from the current camera, deactivates it and notifies it before
		/// dropping the entry; returns false when the info had no player.
		/// </summary>
		public bool RemovePlayer(PlayerInfo info)
		{
			if (_players.ContainsKey(info))
			{
				GameObject2d player = (GameObject2d)_players[info];
				CurrentCamera?.RemoveTarget(player);
				player.Active = false;
				((IPlayer)player).Removed();
				_players.Remove(info);
				return true;
			}
			return _players.Remove(info);
		}

		public bool HasPlayer(PlayerInfo info) { return GetPlayer(info) != null; }
		/// <summary>
		/// A null info returns null instead of reaching the dictionary, which rejects null keys.
		/// </summary>
		public IPlayer GetPlayer(PlayerInfo info)
		{
			if (info == null) return null;
			IPlayer player = null;
			_players.TryGetValue(info, out player);
			return player;
		}

		/// <summary>
		/// An object counts as untagged when no group lists its Id among its members; entries with
		/// a null GameObject are skipped. Groups are then bucketed by type, keeping their list
		/// order.
		/// </summary>
		public void RepopulateGroupInfo()
		{
			UntaggedObjects.Clear();
			foreach (GameObjectData obj in GameObject2dList)
			{
				GameObject2d go = obj.GameObject;
				if (go == null) continue;
				bool isUntagged = true;
				foreach (GameObjectGroup grp in Groups)
				{
					if (grp.Members.ContainsKey(go.Id))
					{
						isUntagged = false;
						break;
					}
				}
				if (isUntagged) UntaggedObjects.Add(obj);
			}

			// setup the groups-by-types
			GroupsByTypes.Clear();
			for (int i = 0; i < Groups.Count; i++)
			{
				GameObjectGroup group = Groups[i];
				List<GameObjectGroup> groupsPerType = null;
				if (!GroupsByTypes.TryGetValue(group.Type, out groupsPerType))
				{
					groupsPerType = new List<GameObjectGroup>();
					GroupsByTypes.Add(group.Type, groupsPerType);
				}
				groupsPerType.Add(group);
			}
		}

		public bool ShouldProcessGameObject(GameObject2d go)
		{
			// all objects are processed
			return true;
		}

		public void InitGameObjects()
		{

		}

		/// <summary>
		/// The list add and the bookkeeping in OnObjectAdded happen under one lock.
		/// </summary>
		public void AddGameObject(GameObjectData newObj, bool validateNames = true)
		{
			lock (_goListMutex)
			{
				GameObject2dList.Add(newObj);
				OnObjectAdded(newObj, validateNames);
			}
		}

		public void InsertGameObject(int index, GameObjectData newObj, bool validateNames = true)
		{
			lock (_goListMutex)
			{
				GameObject2dList.Insert(index, newObj);
				OnObjectAdded(newObj, validateNames);
			}
		}

		/// <summary>
		/// Stamps the scene and whether the object came from a base-scene load. In the editor it
		/// also drops cached type queries, optionally replaces the name with one generated by the
		/// playfield's object layer, and raises the list-resized event; in game the type cache is
		/// left as is, so GetGameObjectsOfType may miss objects added later in the same frame.
		/// </summary>
		private void OnObjectAdded(GameObjectData newObj, bool validateNames = true)
		{
			newObj.GameObject.Scene = this;
			newObj.GameObject.IsBaseSceneObject = LoadingBaseScenes;
			if (ContextManager.Singleton.EditorMode)
			{
				ResetCache();
				if (validateNames)
				{
					newObj.GameObject.Name = Playfield.GOLayer.GenerateObjectName(newObj.GameObject);
				}
				EditorNotifyGameObjectListResized();
			}
		}

		/// <summary>
		/// Only sets a flag; Tick does the relayout.
		/// </summary>
		private void GraphicsDeviceReset(object sender, EventArgs e)
		{
			_adjustCameras = true;
		}

		/// <summary>
		/// Set by camera changes, device resets and SwitchToScene; Tick runs UpdateCameras once and
		/// clears it.
		/// </summary>
		private bool _adjustCameras = false;

		private bool _sustainLoopedSounds = false;
		private bool _disableCameraShake = false;

		/// <summary>
		/// A range of 0 or less shakes every camera; otherwise only cameras whose centre is closer
		/// than range. With range 200, a camera centred 150 away shakes and one 250 away does not.
		/// </summary>
		public void ApplyGeneralCameraShakeInRange(Vector2 pos, float range, Vector2 initialShake, float duration)
		{
			foreach (GameCamera2d cam in GameCameras)
			{
				Vector2 dist = cam.CenterPos - pos;
				if (range <= 0 || range > dist.Length())
				{
					cam.ApplyCameraShake(initialShake, duration);
				}
			}
		}

		/// <summary>
		/// Shakes every camera, and triggers controller rumble for the given input type and handle
		/// only when a rumble level other than None is given.
		/// </summary>
		public void ApplyGeneralCameraShake(Vector2 initialShake, float duration, RumbleLevel rumble = RumbleLevel.None, ParisInputType inputType = ParisInputType.Max, UInt64 handle = 0)
		{
			foreach (GameCamera2d cam in GameCameras)
			{
				cam.ApplyCameraShake(initialShake, duration);
			}
			if (rumble != RumbleLevel.None)
			{
				InputManagerBase.Singleton.SetRumble(inputType, handle, rumble, duration);
			}
		}

		public void ClearGeneralCameraShake()
		{
			foreach (GameCamera2d cam in GameCameras)
			{
				cam.ClearCameraShake();
			}
		}

		/// <summary>
		/// Loads base content, then the playfield, which must exist, then the HUD.
		/// </summary>
		public override void Load()
		{
			base.Load();

			Playfield.Load();

			if (this.HUD != null)
			{
				this.HUD.Load();
			}
		}

		// closes all open scenes
		public static void ClearOpenScenes()
		{
			// Each visited scene is made active while it uninitializes, so code reading Active
			// during teardown sees that scene; then the previously active scene is restored and
			// uninitialized too, and Active ends as null.
			Scene2d oldActiveScene = _activeScene; // preserve active scene
			lock (_openScenes)
			{
				for (int i = 0; i < _openScenes.Count; i++)
				{
					Scene2d scene = _openScenes[i];
					_activeScene = scene;
					if (scene != null)
					{
						scene.Uninit();
					}
				}
				_openScenes.Clear();
				_activeScene = oldActiveScene;
				if (_activeScene != null)
				{
					_activeScene.Uninit();
				}
				_activeScene = null;
			}
		}

		/// <summary>
		/// Linear search by userdata reference; returns null when nothing matches.
		/// </summary>
		public static Scene2d FindOpenScene(SceneUserdata userdata)
		{
			for (int i = 0; i < _openScenes.Count; i++)
			{
				Scene2d scene = _openScenes[i];
				if (scene != null && scene.Userdata == userdata)
				{
					return scene;
				}
			}
			return null;
		}

		/// <summary>
		/// A userdata with no open scene makes the switch return false.
		/// </summary>
		public static bool SwitchToScene(SceneUserdata userdata, bool handleFocusEvents = true)
		{
			return SwitchToScene(FindOpenScene(userdata), handleFocusEvents);
		}

		/// <summary>
		/// The old active scene loses focus even when scene is null, in which case false is
		/// returned and Active is unchanged. The new scene flags its cameras for relayout on its
		/// next Tick and rebuilds group lookups before RegainFocus.
		/// </summary>
		public static bool SwitchToScene(Scene2d scene, bool handleFocusEvents = true)
		{
			if (_activeScene != null && handleFocusEvents)
				_activeScene.LoseFocus();

			if (scene != null)
			{
				_activeScene = scene;
				scene._adjustCameras = true;
				scene.RepopulateGroupInfo();
				if (handleFocusEvents)
				{
					scene.RegainFocus();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets Ready on the first call and returns true on every call.
		/// </summary>
		private bool TestEveryoneReady()
		{
			if (Ready == true)
			{
				return true;
			}
			Ready = true;
			return Ready; // we're actually ready to go
		}


		/// <summary>
		/// Acts only when not already paused; a HUD that refuses menu pausing blocks it, otherwise
		/// the controller is recorded as the pause owner. PauseDisabled still applies through the
		/// Paused setter.
		/// </summary>
		public override void Pause(MenuController controller)
		{
			base.Pause(controller);
			if (!Paused)
			{
				if (this.HUD != null)
				{
					if (!this.HUD.CanMenuPause) return;
					this.HUD.PauseOwner = controller;
				}
				Paused = true;
			}
		}

		/// <summary>
		/// Empties each per-type list but keeps the cache entries.
		/// </summary>
		private void ResetCache()
		{
			foreach (GameObjectCache cache in _getGameObjectCache.Values)
				cache.Reset();
		}

        /// <summary>
        /// Static list shared by all scenes; Init clears it.
        /// </summary>
        public static List<MinimapOverride> MinimapOverride { get; private set; } = new List<MinimapOverride>();

		/// <summary>
		/// Per frame: clears the type cache and ShouldReset, works out the time scale, runs any
		/// freeze frame, then ticks the base context, playfield, collisions, HUD, cameras and
		/// damage display with the scaled delta. It relayouts flagged cameras, attempts spawns,
		/// prunes spawn-disable requests and finally resets if ShouldReset was set during the
		/// frame.
		/// </summary>
		public override void Tick(float deltaTime)
		{
			ResetCache();
			ShouldReset = false;
			float effectiveSpeedRatio = SpeedRatio;
			bool freezeDuringCheat = false;
			// Cheat multipliers stack on SpeedRatio: SpeedRatio 1 with Half gives 0.5, so a 0.016
			// s frame is simulated as 0.008 s; Stop makes the scaled delta 0.
			switch (CheatManager.Singleton.GetValue(Syriren.Cheats.GameSpeed))
			{
				case (int)Syriren.GameSpeedCheatValues.Double:
					effectiveSpeedRatio *= 2;
					break;
				case (int)Syriren.GameSpeedCheatValues.Half:
					effectiveSpeedRatio *= 0.5f;
					break;
				case (int)Syriren.GameSpeedCheatValues.Slow:
					effectiveSpeedRatio *= 0.2f;
					break;
				case (int)Syriren.GameSpeedCheatValues.SuperSlow:
					effectiveSpeedRatio *= 0.1f;
					break;
				case (int)Syriren.GameSpeedCheatValues.UltraSlow:
					effectiveSpeedRatio *= 0.05f;
					break;
				case (int)Syriren.GameSpeedCheatValues.Stop:
					effectiveSpeedRatio *= 0;
					freezeDuringCheat = true;
					break;
			}


			// Freeze frames consume unscaled time and end the Tick early, skipping spawns and the
			// reset check; while paused they are not counted down.
			if (!Paused && TickFreezeFrame(deltaTime))
				return;

			_sustainLoopedSounds = false;
			deltaTime *= effectiveSpeedRatio;
			base.Tick(deltaTime);
			// Ready is latched here on the first frame.
			bool everyoneReady = TestEveryoneReady();
			if (!Paused)
			{
				if (Playfield != null)
				{
					Playfield.Tick(deltaTime);
				}
				// Collisions run only for the active scene.
				if (everyoneReady && Active == this)
				{
					CollisionManager.Tick(deltaTime);
					CollisionManager.DoAttackBoxCollision(GameObject2dList);
				}
			}
			else
			{
				// update the HUD regardless, to allow pause screens and other such actions
				foreach (GameCamera2d cam in GameCameras)
				{
					if (cam.HUD != null)
					{
						cam.HUD.Tick(deltaTime);
					}
				}
			}
			if (this.HUD != null)
			{
				this.HUD.Tick(deltaTime);
			}

			// Copied every frame so the playfield follows the current flag.
			Playfield.FreezeTileAnimations = FreezeTileAnimations;

			if (everyoneReady && !Paused && Playfield != null)
			{
				Playfield.PostTick(deltaTime);
			}
			// With a zero scaled delta, as under the Stop cheat, cameras don't move; while paused
			// only cameras flagged ForceReset update.
			if (deltaTime > 0)
			{
				foreach (GameCamera2d cam in GameCameras)
				{
					if (!Paused || cam.ForceReset)
					{
						// update the camera position
						cam.UpdatePosition(deltaTime);
					}
				}
			}
			if (!Paused)
			{
				DmgDisplay.Tick(deltaTime);
			}

			if (_adjustCameras)
			{
				_adjustCameras = false;
				UpdateCameras();
			}
			// atSpawnPoint stays true until a spawn pass has run with the spawner enabled since
			// the last reset.
			SpawnPlayers(!_attemptedToSpawnPlayersOnce, Vector3.Zero);

			CleanUpCutsceneLockRequests(deltaTime);

			// A ShouldReset set by anything during this frame takes effect here, after all other
			// updates; sounds are stopped first.
			if (ShouldReset)
			{
				AudioManager.Singleton.StopAllSounds(false);
				Reset();
			}
		}

		/// <summary>
		/// Set only at the end of Init and cleared by Uninit; guards Init against double calls and
		/// keeps SpawnPlayer from running early.
		/// </summary>
		private bool _initialized = false;

		private bool _disposed = false;

		/// <summary>
		/// Returns true while a freeze frame runs: counts down the duration, keeps looped sounds
		/// sustained, runs the playfield's freeze-frame tick when unpaused and ticks a HUD that
		/// ignores freeze frames. FreezeFrameDuration 0.05 with 0.02 s frames freezes three frames
		/// (0.03, 0.01, -0.01).
		/// </summary>
		private bool TickFreezeFrame(float deltaTime)
		{
			if (FreezeFrameDuration <= 0)
				return false;
			FreezeFrameDuration -= deltaTime;
			_sustainLoopedSounds = true;
			if (!Paused)
				Playfield?.TickFreezeFrame(deltaTime);
			if (this.HUD != null && this.HUD.IgnoreFreezeFrame)
				this.HUD.Tick(deltaTime);
			return true;
		}

		/// <summary>
		/// Duplicates are ignored; either way the layout is redone on the next Tick.
		/// </summary>
		public void AddCamera(GameCamera2d camera)
		{
			if (!GameCameras.Contains(camera))
			{
				GameCameras.Add(camera);
			}
			_adjustCameras = true;
		}

		public void RemoveCamera(GameCamera2d camera)
		{
			GameCameras.Remove(camera);
			_adjustCameras = true;
		}

		/// <summary>
		/// Objects are visited from the end of the list backwards, all receiving RegainFocus before
		/// any gets PostRegainFocus; then the playfield runs a zero-time post tick, so a playfield
		/// is required.
		/// </summary>
		public override void RegainFocus()
		{
			base.RegainFocus();
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
			{
				GameObject2dList[i].GameObject.RegainFocus();
			}
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
			{
				GameObject2dList[i].GameObject.PostRegainFocus();
			}

			if (this.HUD != null)
			{
				this.HUD.RegainFocus();
			}
			Playfield.PostTick(0);
		}

		/// <summary>
		/// Mirrors RegainFocus, without the second pass and the playfield post tick.
		/// </summary>
		public override void LoseFocus()
		{
			base.LoseFocus();
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
			{
				GameObject2dList[i].GameObject.LoseFocus();
			}
			if (this.HUD != null)
			{
				this.HUD.LoseFocus();
			}
		}

		/// <summary>
		/// Changes the path without reloading, unlike the PlayfieldPath setter.
		/// </summary>
		public void SetPlayfieldPath(string newPath)
		{
			_playfieldPath = newPath;
		}

		/// <summary>
		/// Converts screen mouse coordinates to world ones by adding the current camera's position;
		/// with no cameras the screen position is returned unchanged.
		/// </summary>
		public Vector2 GetMousePosition()
		{
			Vector2 mousePos = InputManagerBase.Singleton.GetMousePosition();
			if (GameCameras.Count > 0)
			{
				mousePos += CurrentCamera.Position2D;
			}
			return mousePos;
		}

		/// <summary>
		/// Skipped while base scenes load, so scenes deserialized during a base-scene load get no
		/// playfield here. An empty path builds a default playfield, otherwise it is loaded as
		/// content. The old playfield's object layer replaces the first object layer of the new
		/// one, so placed objects survive a playfield change.
		/// </summary>
		private void LoadPlayfield()
		{
			if (!LoadingBaseScenes)
			{
				GameObjectLayer oldGOLayer = null;
				if (Playfield != null)
				{
					oldGOLayer = Playfield.GOLayer;
				}
				if (_playfieldPath == "")
				{
					Playfield = new Playfield(true);
					Playfield.Is3D = EngineSettings.Singleton.Default3DScenes;
					Playfield.InitLayers();
				}
				else
				{
					ContextManager context = ContextManager.Singleton;
					Playfield = context.LoadContent<Playfield>(_playfieldPath);
				}

				if (oldGOLayer != null)
				{
					for (int i = 0; i < Playfield.LayerList.Count && oldGOLayer != null; i++)
					{
						if (Playfield.LayerList[i] is GameObjectLayer)
						{
							Playfield.LayerList[i] = oldGOLayer;
							oldGOLayer = null;
						}
					}
				}
				if (Playfield != null)
				{
					// InitLayers runs again after the swap, including on a freshly built default
					// playfield that already ran it.
					Playfield.InitLayers();
				}
			}
		}

		/// <summary>
		/// Loads the named scene as content and copies its non-camera objects in while
		/// LoadingBaseScenes is set, so they are marked as base-scene objects; the previous flag
		/// value is restored afterwards.
		/// </summary>
		private void LoadBaseScene()
		{
			bool loadingBaseScenes = LoadingBaseScenes;
			LoadingBaseScenes = true;


			string fullScenePath = PathManager.AddContentManagerPath(_baseSceneName) + ".zjson";

			// check if the base scene references us; if so, don't load it again to prevent an infinite loop
			bool baseSceneIsNotOwner = true;
			Scene2d baseSceneRef = null;

			// if the base scene already exists, remove it
			for (int j = GameObject2dList.Count - 1; j >= 0; j--)
			{
				// Entries with a SceneOwner are removed before the new base scene's objects are
				// copied.
				if (GameObject2dList[j].SceneOwner != "")
				{
					RemoveGameObject(GameObject2dList[j].GameObject);
				}
			}
			if (_baseSceneName != "" && baseSceneIsNotOwner)
			{
				// copy objects from the base scene into us
				string prevScene = _sceneBeingLoaded;
				_sceneBeingLoaded = _baseSceneName;
				baseSceneRef = (Scene2d)ContextManager.Singleton.LoadContent<Scene2d>(_baseSceneName);
				for (int i = 0; i < baseSceneRef.GameObject2dList.Count; i++)
				{
					if (baseSceneRef.GameObject2dList[i].GameObject is GameCamera2d)
					{
						// don't allow base scene to add cameras -- it would move the viewpoint
					}
					else
					{
						// The same GameObjectData instances as the loaded base scene are added,
						// and names are kept because validateNames is false.
						AddGameObject(baseSceneRef.GameObject2dList[i], false);
						baseSceneRef.GameObject2dList[i].GameObject.InitDefaultPropertyValues(true);
					}
				}

				// time for reinit
				if (_initialized)
				{
					// If the scene is already running, copied objects that aren't initialized are
					// initialized and loaded right away.
					foreach (GameObjectData obj in GameObject2dList)
					{
						if (!obj.GameObject.Initialized)
						{
							obj.GameObject.Init();
							obj.GameObject.Load();
						}
					}
				}

				_sceneBeingLoaded = prevScene;
			}
			else
			{
				_baseSceneName = "";
			}
			LoadingBaseScenes = loadingBaseScenes;

			// Assigning PlayfieldPath goes through its setter, which reloads the playfield.
			if (baseSceneRef != null && PlayfieldPath == "")
			{
				// instead of the auto-created playfield, borrow the base scene's
				PlayfieldPath = baseSceneRef.PlayfieldPath;
			}
		}
		/// <summary>
		/// Returns the first group whose name matches exactly, or null.
		/// </summary>
		public GameObjectGroup GetGroupByName(string name)
		{
			foreach (GameObjectGroup group in Groups)
			{
				if (group.Name == name)
					return group;
			}
			return null;
		}
		/// <summary>
		/// Merges entries sharing an object Id. For each later entry i it takes the nearest earlier
		/// duplicate j; j is kept when it is a base-scene object, otherwise i is kept. The removed
		/// copy's instance-scope properties are applied to the kept one, which is initialized
		/// again. With [A base, B, A edited], i = 2 matches j = 0: A at 0 keeps the edited instance
		/// properties and index 2 is removed.
		/// </summary>
		public void FlattenBaseScenes()
		{
			// remove duplicates
			for (int i = GameObject2dList.Count - 1; i > 0; i--)
			{
				for (int j = i - 1; j >= 0; j--)
				{
					if (GameObject2dList[i].GameObject.Id == GameObject2dList[j].GameObject.Id)
					{
						int useThisIndex = i;
						int deleteThisIndex = j;
						if (GameObject2dList[j].GameObject.IsBaseSceneObject)
						{
							useThisIndex = j;
							deleteThisIndex = i;
						}
						List<PropertyData> instanceProperties = GameObject2dList[deleteThisIndex].GameObject.GetProperties(GameObjectAttributes.PropertyScope.Instance, true);
						GameObject2dList[useThisIndex].GameObject.InitProperties(instanceProperties);
						GameObject2dList[useThisIndex].GameObject.Init();
						GameObject2dList.RemoveAt(deleteThisIndex);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Linear search returning the first entry whose name matches exactly, or null.
		/// </summary>
		public GameObjectData GetGameObjectDataByName(string name)
		{
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObjectData go = GameObject2dList[i];
				if (go.GameObject.Name == name)
				{
					return go;
				}
			}
			return null;
		}

		public GameObject2d GetGameObject2dByName(string name)
		{
			GameObjectData go = GetGameObjectDataByName(name);
			if (go != null)
			{
				return go.GameObject;
			}
			return null;
		}
		/// <summary>
		/// Linear search under the list lock; returns null when no object has the Id.
		/// </summary>
		public GameObjectData GetGameObjectDataByID(Guid guid)
		{
			lock (_goListMutex)
			{
				foreach (GameObjectData go in GameObject2dList)
				{
					if (go.GameObject.Id == guid)
					{
						return go;
					}
				}
			}
			return null;
		}

        /// <summary>
        /// Returns obj itself when it is stored in this scene, otherwise null.
        /// </summary>
        public GameObject2d GetGameObject(GameObject2d obj)
        {
			foreach (GameObjectData go in GameObject2dList)
			{
				if (go.GameObject == obj)
				{
					return go.GameObject;
				}
			}
			return null;
		}

		/// <summary>
		/// Results are cached per type until the next ResetCache, which Tick runs every frame. The
		/// returned list is the cache itself, so callers must not modify it; it is refilled by the
		/// first query after a reset.
		/// </summary>
		public List<GameObject2d> GetGameObjectsOfType<T>() where T : class, IGameObject
		{
			Type type = typeof(T);
			if (!_getGameObjectCache.ContainsKey(type))
				_getGameObjectCache.Add(type, new GameObjectCache());
			GameObjectCache cache = _getGameObjectCache[type];
			if (!cache.Updated)
			{
				for (int i = 0; i < GameObject2dList.Count; i++)
				{
					GameObject2d go = GameObject2dList[i].GameObject;
					if (go is T)
					{
						cache.Objects.Add(go);
					}
				}
				cache.Updated = true;
			}
			return cache.Objects;
		}

        /// <summary>
        /// Checks the active scene's cameras, not necessarily this scene's, ignoring those flagged
        /// ForceReset; true when any screen zone intersects rect.
        /// </summary>
        public bool IsVisibleOnScreen(Rectangle rect)
        {
            for (int i = 0; i < Active.GameCameras.Count; i++)
            {
                GameCamera2d cam = Active.GameCameras[i];
                if (cam == null || cam.ForceReset)
                    continue;
                if (cam.GetScreenZone().Intersects(rect))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// In three phases: each active camera renders the playfield into its own target, then
        /// overlay, damage display and HUD into its _hudViews slot, then its wipe transition into
        /// its _wipeTransitionViews slot. The saved target, projection and viewport are then
        /// restored with the main shader and zoom, and camera targets, HUD views and, with an alpha
        /// mask, wipe views are composited. Last come the split-screen grid and the scene HUD.
        /// </summary>
        public override void Render()
		{
			Renderer renderer = Renderer.Singleton;

			// store these variables now, because we might change them in the loop
			RenderTarget2D originalRenderTarget = renderer.CurrentRenderTarget;
			Matrix originalProjection = renderer.CurrentProjection;
			Viewport originalViewport = renderer.CurrentViewport;

			renderer.ButtonRender.DisableButtonFlashRendering = false;

			Color origBackgroundColor = renderer.ClearColor;

			// render each camera
			_currentCameraIndex = 0;
			// Inactive or missing cameras are skipped but keep their index, so target slots stay
			// aligned with positions in GameCameras.
			while (_currentCameraIndex < GameCameras.Count)
			{
				if (CurrentCamera == null || !CurrentCamera.Active)
				{
					_currentCameraIndex++;
					continue;
				}
				renderer.ClearColor = BackgroundColor;
				renderer.ForcedTint = ForcedTint;
				// A lone camera passes MaxPlayers instead of its index to StartRender.
				CurrentCamera.StartRender(GameCameras.Count == 1 ? EngineSettings.Singleton.MaxPlayers : _currentCameraIndex);

				// Negated, floored camera position: a camera at (100.7, 40.2) renders with offset
				// (-100, -40).
				Vector2 offset = -ParisMath.GetFloor(CurrentCamera.Position2D);
				renderer.Push(true, offset, CurrentCamera.RenderViewport, 1, true, CurrentCamera.RenderTarget,
					CurrentCamera.RenderProjection, renderer.CurrentEffect);

				if (!ContextManager.Singleton.EditorMode)
				{
					// Camera shake is added to the offset only in game, not in the editor.
					renderer.Offset = Offset + CurrentCamera.ShakeOffset;
				}

				// disable button flashing if we shouldn't update game time, such as in a pause menu
				renderer.ButtonRender.DisableButtonFlashRendering = !(this.HUD != null && this.HUD.ShouldUpdateGameTime);
				Playfield.Render();
				renderer.Pop();

				// overdraw camera layers, such as the central background
				CurrentCamera.RenderHUDWrapped();



				// The HUD target is cleared to transparent so it can be layered over the game
				// image.
				renderer.ClearColor = Color.Transparent;
				renderer.Push(true, Vector2.Zero, CurrentCamera.RenderViewport, 1, false, _hudViews[_currentCameraIndex], CurrentCamera.RenderProjection, renderer.CurrentEffect);
				Playfield.RenderOverlay();
				renderer.ButtonRender.DisableButtonFlashRendering = false;

				// render the damage records in the center
				if (CurrentCamera.MustFrameActor != null)
				{
					DmgDisplay.Render(CurrentCamera.MustFrameActor.ObjectPlayerID);
				}


				// Suppressed by HideHUD, or when the HideUI cheat is at or above the value that
				// hides the HUD.
				if (!HideHUD && CheatManager.Singleton.GetValue(Syriren.Cheats.HideUI) < (int)Syriren.HideUICheatValues.HideCheatUIAndHUD)
				{
					renderer.Push(false, Vector2.Zero, CurrentCamera.RenderViewport, 1, false);
					CurrentCamera.RenderHUD();
					if (this.HUD != null && !ContextManager.Singleton.EditorMode)
					{
						this.HUD.RenderMainHUDForCamera();
					}

					renderer.Pop();
				}
				renderer.Pop();




				// render wipe transition
				renderer.Push(true, Vector2.Zero, CurrentCamera.RenderViewport, 1, false, _wipeTransitionViews[_currentCameraIndex], CurrentCamera.RenderProjection, renderer.CurrentEffect);
				CurrentCamera.RenderWipeTransition();
				renderer.Pop();

				_currentCameraIndex++;
			}
			_currentCameraIndex = 0;
			renderer.ClearColor = origBackgroundColor;


			bool pushedMainTarget = false;
			float oldZoom = 1;
			// The shader composite needs an active current camera, which is the first one here,
			// outside the editor; zoom becomes a scale of 1/Zoom, so Zoom 0.5 scales by 2, and a
			// non-positive zoom falls back to 1.
			if (!ContextManager.Singleton.EditorMode && CurrentCamera != null && CurrentCamera.Active)
			{
				MainShaderData.DiffuseColor = Color.White;
				// The loop's pushes and pops balance, so this pops the state that was on top when
				// Render started before pushing the output state.
				renderer.Pop();
				renderer.Push(true, Vector2.Zero, originalViewport, CurrentCamera.Zoom <= 0 ? 1 : 1.0f / CurrentCamera.Zoom, false, originalRenderTarget, originalProjection, MainShader, MainShaderData);
				oldZoom = CurrentCamera.Zoom;
				pushedMainTarget = true;
			}
			else
			{
				renderer.Pop();
				renderer.Push(true, Vector2.Zero);
			}

			renderer.Offset = Vector2.Zero;

			base.Render();
			RenderUnderGame();


			
			_currentCameraIndex = 0;
			for (; _currentCameraIndex < GameCameras.Count; _currentCameraIndex++)
			{
				if (CurrentCamera != null && CurrentCamera.Active)
				{
					// Each camera target is drawn at its render view's origin and size, converted
					// from screen pixels by dividing by GameScale.
					renderer.DrawTexture(CurrentCamera.RenderTarget, Vector2.Zero, Vector2.Zero,
						new Vector2(CurrentCamera.RenderView.X, CurrentCamera.RenderView.Y) / renderer.GameScale,
						new Vector2(CurrentCamera.RenderView.Width, CurrentCamera.RenderView.Height) / renderer.GameScale,
						Color.White, 0);
				}
			}
			if (pushedMainTarget)
			{
				IShader hudShader = HUDShader;
				IShaderData hudShaderData = HUDShaderData;
				// Without a HUD shader the main shader and its data are used.
				if (hudShader == null)
				{
					hudShader = MainShader;
					hudShaderData = MainShaderData;
				}
				hudShaderData.DiffuseColor = Color.White;
				renderer.Push(false, Vector2.Zero, originalViewport, oldZoom <= 0 ? 1 : 1.0f / oldZoom, false, hudShader, hudShaderData); // FINALRENDER
				_currentCameraIndex = 0;
				for (; _currentCameraIndex < GameCameras.Count; _currentCameraIndex++)
				{
					if (CurrentCamera != null && CurrentCamera.Active)
					{
						// The HUD size adds GameScale - 1 before dividing: a width of 640 at scale
						// 2 gives 320.5 instead of 320.
						renderer.DrawTexture(_hudViews[_currentCameraIndex], Vector2.Zero, Vector2.Zero,
							new Vector2(CurrentCamera.RenderView.X, CurrentCamera.RenderView.Y) / renderer.GameScale,
							new Vector2(CurrentCamera.RenderView.Width + renderer.GameScale - 1,
							CurrentCamera.RenderView.Height + renderer.GameScale - 1) / renderer.GameScale,
							Color.White, 0);
					}
				}
				renderer.Pop();
			}
			// Wipe views are composited only when an alpha mask texture is set, with WipeShader
			// or, lacking one, the main shader.
			if (pushedMainTarget && AlphaMaskTexture != null)
			{
				// FINALRENDER

				IShader wipeShader = WipeShader;
				IShaderData wipeShaderData = WipeShaderData;
				if (wipeShader == null)
				{
					wipeShader = MainShader;
					wipeShaderData = MainShaderData;
				}
				wipeShaderData.DiffuseColor = Color.White;
				renderer.Push(false, Vector2.Zero, originalViewport, oldZoom <= 0 ? 1 : 1.0f / oldZoom, false, wipeShader, wipeShaderData);
				_currentCameraIndex = 0;
				for (; _currentCameraIndex < GameCameras.Count; _currentCameraIndex++)
				{
					if (CurrentCamera != null && CurrentCamera.Active)
					{
						renderer.DrawTexture(_wipeTransitionViews[_currentCameraIndex], Vector2.Zero, Vector2.Zero,
							new Vector2(CurrentCamera.RenderView.X, CurrentCamera.RenderView.Y) / renderer.GameScale,
							new Vector2(CurrentCamera.RenderView.Width + renderer.GameScale - 1,
							CurrentCamera.RenderView.Height + renderer.GameScale - 1) / renderer.GameScale,
							Color.White, 0);
					}
				}
				renderer.Pop();
			}

			// Divider lines appear only with more than one camera.
			RenderCameraGrid();


			// render HUD
			_currentCameraIndex = 0;
			// The scene HUD renders once over all cameras, in game only, under the same hide rules
			// as the per-camera HUD pass.
			if (this.HUD != null && !ContextManager.Singleton.EditorMode && !HideHUD &&
				CheatManager.Singleton.GetValue(Syriren.Cheats.HideUI) < (int)Syriren.HideUICheatValues.HideCheatUIAndHUD)
			{
				this.HUD.Render();
			}
		}

		private void RenderUnderGame()
		{
			if (this.HUD != null)
			{
				this.HUD.RenderUnderGame();
			}
		}

		/// <summary>
		/// Writes in this order: a count of synced objects followed by the objects, the stored
		/// spawner flag, the disabling-request count and references, the HUD's state if any,
		/// GameInfoBase's state and the base context's. ReadNetworkGameSync must read the same
		/// order. Pool objects are written only while active.
		/// </summary>
		public override void WriteNetworkGameSync(global::System.IO.BinaryWriter packetWriter)
		{
			int kept = 0;
			// The count isn't known until the loop ends, so a zero placeholder is written and
			// patched afterwards: with 3 kept objects the four bytes at baseStream are overwritten
			// with 3 and the stream returns to its end.
			long baseStream = packetWriter.BaseStream.Position;
			packetWriter.Write(kept);
			foreach (GameObjectData obj in GameObject2dList)
			{
				if (obj.GameObject.ShouldGameSync && (!obj.GameObject.PoolObject || obj.GameObject.Active))
				{
					NetworkHelper.WriteGameObject(packetWriter, obj.GameObject, true);
					kept++;
				}
			}

			// write kept at beginning
			long saveStream = packetWriter.BaseStream.Position;
			packetWriter.BaseStream.Position = baseStream;
			packetWriter.Write(kept);
			packetWriter.BaseStream.Position = saveStream;

			// collect current disable spawn requests
			packetWriter.Write(_spawnerEnabled);

			packetWriter.Write(_objectsDisablingSpawns.Count);
			foreach (GameObject2d obj in _objectsDisablingSpawns)
				NetworkHelper.WriteGORef(packetWriter, obj);

			if (this.HUD != null)
				this.HUD.WriteNetworkGameSync(packetWriter);

			GameInfoBase.Singleton.WriteNetworkGameSync(packetWriter);

			base.WriteNetworkGameSync(packetWriter);
		}

		/// <summary>
		/// Sound is muted while objects are recreated and restored once every read succeeds;
		/// objects are read before the state that references them. A missing or failing HUD or
		/// GameInfoBase read asserts and returns false.
		/// </summary>
		public override bool ReadNetworkGameSync(global::System.IO.BinaryReader packetReader)
		{
			bool wasNoSound = AudioManager.NoSound;
			AudioManager.NoSound = true;
			int gos = packetReader.ReadInt32();
			for (int i = 0; i < gos; i++)
				NetworkHelper.ReadGameObject(packetReader, true);
			// Only the stored flag; the request list and the delay still gate SpawnerEnabled.
			_spawnerEnabled = packetReader.ReadBoolean();


			int disableRequests = packetReader.ReadInt32();
			// The request list is replaced; references that don't resolve are dropped, so the list
			// can end shorter than the count.
			_objectsDisablingSpawns.Clear();
			for (int i = 0; i < disableRequests; i++)
			{
				GameObject2d goRef = NetworkHelper.ReadGORef(packetReader, null);
				if (goRef != null)
					_objectsDisablingSpawns.Add(goRef);
			}

			Paris.System.Utilities.Assert.Throw(this.HUD != null, "No HUD to sync.");
			if (this.HUD == null || !this.HUD.ReadNetworkGameSync(packetReader))
			{
				Paris.System.Utilities.Fail.Throw("Bad HUD sync; aborting read.");
				return false;
			}
			if (!GameInfoBase.Singleton.ReadNetworkGameSync(packetReader))
			{
				Paris.System.Utilities.Fail.Throw("Bad GameInfoBase sync; aborting read.");
				return false;
			}
			// After all parts are read, every object gets DoneGameSync, walking from the end.
			for (int i = GameObject2dList.Count - 1; i >= 0; i--)
				GameObject2dList[i].GameObject.DoneGameSync();
			AudioManager.NoSound = wasNoSound;
			return base.ReadNetworkGameSync(packetReader);
		}

		public enum Scene2dMessages
		{
			HUD,
		}

		/// <summary>
		/// Starts a message with the Int32 id written first; the caller appends the payload and
		/// owns the writer and its memory stream.
		/// </summary>
		public global::System.IO.BinaryWriter CreateContextMessage(Scene2dMessages message)
		{
			global::System.IO.MemoryStream mSend = new global::System.IO.MemoryStream();
			global::System.IO.BinaryWriter bwSend = new global::System.IO.BinaryWriter(mSend);
			bwSend.Write((Int32)message);
			return bwSend;
		}

		public override void ContextFadeIn()
		{
			base.ContextFadeIn();
			if (this.HUD != null)
				this.HUD.ContextFadeIn();
		}
		/// <summary>
		/// The base context reads first, then an Int32 id; a HUD message is forwarded to the HUD,
		/// or rejected with false when there is none. Other ids are ignored and the base result
		/// returned.
		/// </summary>
		public override bool ReadContextMessage(global::System.IO.BinaryReader packetReader)
		{
			bool res = base.ReadContextMessage(packetReader);
			Scene2dMessages message = (Scene2dMessages)packetReader.ReadInt32();
			switch (message)
			{
				case Scene2dMessages.HUD:
					if (this.HUD != null)
						this.HUD.ReadContextMessage(packetReader);
					else
						return false;
					break;
				default:
					break;
			}
			return res;
		}

		public override void RenderOverDrapes()
		{
			base.RenderOverDrapes();
			if (this.HUD != null)
			{
				this.HUD.RenderOverDrapes();
			}
		}

		/// <summary>
		/// Draws the debug view chosen by value, one subsystem per Syriren.DebugInfoValues case;
		/// values matching no case draw nothing.
		/// </summary>
		public void RenderDebugInfo(int value)
		{
			if (value == (int)Syriren.DebugInfoValues.CollisionRigidBodies)
			{
				CollisionManager.RenderDebugRigidBodies();
			}
			else if (value == (int)Syriren.DebugInfoValues.CollisionHitBoxes)
			{
				CollisionManager.RenderDebugHitBoxes();
			}
			else if (value == (int)Syriren.DebugInfoValues.PlayfieldAndGameObjects)
			{
				if (Playfield != null)
				{
					Playfield.RenderDebug();
				}
			}
			else if (value == (int)Syriren.DebugInfoValues.Multiplayer)
			{
				if (Playfield != null)
				{
					Playfield.RenderDebugMultiplayer();
				}
			}
			else if (value == (int)Syriren.DebugInfoValues.Camera)
			{
				// debug camera
				for (int i = 0; i < GameCameras.Count; i++)
				{
					GameCameras[i].RenderDebug();
				}
			}
			else if (value == (int)Syriren.DebugInfoValues.ScreenVisibility)
			{
				foreach (GameObjectData dats in GameObject2dList)
				{
					GameObject2d obj = dats.GameObject;
					if (obj != null)
					{
						Renderer.Singleton.DrawRectangle(obj.GetVisibilityZone(), Color.Aqua, 0);
						Rectangle? auditable = obj.GetAudibilityZone();
						if (auditable != null)
							Renderer.Singleton.DrawRectangle(auditable.Value, Color.Pink, 0);
					}
				}
			}
			else if (value == (int)Syriren.DebugInfoValues.SaveGame)
			{
				// Only the first player's save is shown; a red note is drawn when there is no
				// player or save.
				bool found = false;
				if (PlayerManager.Singleton.Players.Count > 0)
				{
					PlayerSave save = PlayerManager.Singleton.Players[0].Save;
					if (save != null)
					{
						save.RenderDebug();
						found = true;
					}
				}
				if (!found)
					Renderer.Singleton.DrawText(0, new Vector2(16, 16), "No player or player save", Color.Red, Color.Black);
			}
		}

		/// <summary>
		/// Creation goes through the playfield's object layer and yields null when that layer is
		/// missing; a playfield is required.
		/// </summary>
		public GameObjectData CreateObject(string filename, Vector2 pos)
		{
			GameObjectLayer goLayer = Playfield.GOLayer;
			if (goLayer != null)
			{
				return goLayer.CreateObject(filename, pos);
			}
			return null;
		}

		/// <summary>
		/// Removal also goes through the object layer, which receives the uninit flag; in the
		/// editor the type cache is reset so later queries see the change.
		/// </summary>
		public void RemoveGameObject(GameObject2d gameObject, bool uninit = true)
		{
			GameObjectLayer goLayer = Playfield.GOLayer;
			if (goLayer != null)
			{
				goLayer.RemoveGameObject(gameObject, uninit);
			}
			if (ContextManager.Singleton.EditorMode)
			{
				ResetCache();
			}
		}

		/// <summary>
		/// Lays cameras out left to right, top to bottom. One camera gets the whole screen at zoom
		/// 1; with two or more each gets a half-width, half-height quarter and zoom 0.5, except in
		/// the editor where zoom is untouched. On a 1280x720 screen with three cameras: (0,0),
		/// (640,0), and the third starts at x 640 on the second row, so it sits at (640,360).
		/// </summary>
		public void UpdateCameras()
		{
			Vector2 currentPos = Vector2.Zero;
			float zoom = GameCameras.Count > 1 ? 0.5f : 1;

			Vector2 screenSize = Renderer.Singleton.ScreenSize;

			float screenWidth = screenSize.X;
			float screenHeight = screenSize.Y;
			if (GameCameras.Count > 1)
			{
				screenHeight /= 2;
				screenWidth /= 2;
			}
			for (int i = 0; i < GameCameras.Count; i++)
			{

				GameCameras[i].SetRenderView((int)currentPos.X, (int)currentPos.Y,
					(int)screenWidth, (int)screenHeight);

				if (!ContextManager.Singleton.EditorMode)
					GameCameras[i].Zoom = zoom;
				// Reassigns Position to itself, running the Position setter again after the view
				// and zoom change.
				GameCameras[i].Position = GameCameras[i].Position;
				currentPos.X += screenWidth;
				if (currentPos.X >= screenSize.X)
				{
					currentPos.X = 0;
					if (GameCameras.Count == 3 && i == 1)
						currentPos.X += screenWidth;
					currentPos.Y += screenHeight;
				}
				GameCameras[i].CameraType = CameraType;
			}
		}

		/// <summary>
		/// Draws a centred horizontal and vertical line in dark grey when there are several
		/// cameras, along the quarter boundaries.
		/// </summary>
		private void RenderCameraGrid()
		{
			if (GameCameras.Count > 1)
			{
				Renderer renderer = Renderer.Singleton;
				Vector2 screenSize = renderer.ScreenSize;
				Color gridColor = new Color(14, 14, 14);
				renderer.DrawLine(new Vector2(0, screenSize.Y / 2), new Vector2(screenSize.X, screenSize.Y / 2), gridColor);
				renderer.DrawLine(new Vector2(screenSize.X / 2, 0), new Vector2(screenSize.X / 2, screenSize.Y), gridColor);
			}
		}

		public void RenderMinimap(Rectangle zone, float ratio)
		{
			Playfield.RenderMinimap(zone, ratio);
		}

		/// <summary>
		/// Matches spawned players by their NetInfo unique ID; entries without NetInfo assert and
		/// are skipped. Null when none matches.
		/// </summary>
		public IPlayer GetPlayerByNetInfoUniqueID(int hash)
		{
			foreach (KeyValuePair<PlayerInfo, IPlayer> info in _players)
			{
				Assert.Throw(info.Key.NetInfo != null, "No NetInfo for player ID {0}", info.Key.PlayerID);
				if (info.Key.NetInfo == null)
					continue;
				if (info.Key.NetInfo.GetUniqueID() == hash)
					return info.Value;
			}
			return null;
		}

		/// <summary>
		/// Y as a fraction of the playfield height, clamped to 0..1: with height 1000, y 250 gives
		/// 0.25 and y 1500 gives 1.
		/// </summary>
		public float GetRenderPositionRatio3D(float y)
		{
			return ParisMath.Clamp(((float)y) / PlayfieldSize.Y, 0f, 1f);
		}

		public void LogDump()
		{
		}
		public void LogCrashInfo()
		{

		}

		/// <summary>
		/// Begin and End pairs switch SerializingScope to All for a read or write and then restore
		/// the prior scope; writing also flattens base-scene duplicates first.
		/// </summary>
		public void BeginRead(global::System.IO.BinaryReader reader)
		{
			_previousInstanceSetting = ParisObject.SerializingScope;
			ParisObject.SerializingScope = GameObjectAttributes.PropertyScope.All;
		}
		public void EndRead(global::System.IO.BinaryReader reader)
		{
			ParisObject.SerializingScope = _previousInstanceSetting;
		}
		public void BeginWrite(global::System.IO.BinaryWriter writer)
		{
			_previousInstanceSetting = ParisObject.SerializingScope;
			ParisObject.SerializingScope = GameObjectAttributes.PropertyScope.All;
			FlattenBaseScenes();
		}
		public void EndWrite(global::System.IO.BinaryWriter writer)
		{
			ParisObject.SerializingScope = _previousInstanceSetting;
		}

		/// <summary>
		/// Removes group member IDs that no longer belong to any object in the scene; Guid.Empty is
		/// not counted as a valid ID. Each group's stale IDs are gathered first and removed after
		/// the scan, since Members can't change while it is enumerated.
		/// </summary>
		public void CleanupGroupMembers()
		{
			HashSet<Guid> allIds = new HashSet<Guid>();

			// Stage 1: Gather all valid game object IDs from the scene
			foreach (GameObjectData gameObjectData in GameObject2dList)
			{
				if (gameObjectData != null && gameObjectData.GameObject != null && gameObjectData.GameObject.Id != Guid.Empty)
				{
					allIds.Add(gameObjectData.GameObject.Id);
				}
			}

			// Stage 2: Clean up group memberships
			// Temporary list to hold IDs that need to be removed
			List<Guid> idsToRemove = new List<Guid>();

			foreach (GameObjectGroup group in Groups)
			{
				idsToRemove.Clear();

				// Check each member of the group
				foreach (KeyValuePair<Guid, GameObjectGroup.GroupMembership> membershipPair in group.Members)
				{
					if (!allIds.Contains(membershipPair.Key))
					{
						idsToRemove.Add(membershipPair.Key);
					}
				}

				// Remove IDs that are no longer valid
				foreach (Guid id in idsToRemove)
				{
					group.Members.Remove(id);
				}
			}
		}
	}
}
