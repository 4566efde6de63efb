using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using CalteRia.Menu;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.System.AssetPacks;
using CalteRia.System.Networking;
using CalteRia.System.DLC;
using CalteRia.System.Localisation;

using Paris.System;
using Paris.System.Input;
using Paris.System.Helper;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using Microsoft.Xna.Framework.Input;

using System.Security.Cryptography;
using System.Reflection;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using System.IO;
using Paris;

namespace CalteRia.Context
{
    ///<summary>
    /// Manages all the game content of the session.
    /// The content is organized in contexts, which holds all the game objects to manage them
    /// It has all the methods to move and facilitate game flow through menus and scenes
    /// It also features a content manager to easily load any content used in the game
    /// It allows for faidng in and out from and into content with a fade layer
    ///</summary>
    public class ContextManager
    {
        public bool ShouldRenderLoading { get { return _shouldRenderLoading; } }

        public enum LoadingAnimType
        {
            Normal,
        }

        protected LoadingAnimType _loadingAnimType = LoadingAnimType.Normal;
        protected volatile bool _suspendGlobalLoading = false;

        private int _delayHideSplash = 10;

        ///<summary>Game that ContextManager is currently running in.
        /// LEAVE AS NULL IF RUNNING AS GAME SERVER.
        /// LEAVE AS NOT NULL IF RUNNING AS GAME CLIENT.</summary>
        private Microsoft.Xna.Framework.Game _game = null;

        ///<summary>Services that ContextManager is running in.
        /// USED FOR GAME SERVER.
        /// LEAVE AS NULL IF RUNNING AS GAME CLIENT.</summary>
        private IServiceProvider _services = null;

        ///<summary>Thread that ContextManager was created from.</summary>
        private Thread mainThread;

        ///<summary>Structure containing the 2 game contexts, as well as the content managers for each context.</summary>
        private class ContextInfo
        {
            public ParisContentManager Content = null;
            public Context Context = null;
            public string Path = "";
        }

        ///<summary>List of game contexts and content managers maintained by ContextManager.</summary>
        private List<ContextInfo> _contextInfo = new List<ContextInfo>();

        ///<summary>Indicates whether the game context should be cleared before switching to the next context
        /// or the game context should be added on top of each other.</summary>
        private bool _shouldAdd = false;

        ///<summary>Name of the next context to switch to.</summary>
        protected string _nextContext = "";
        protected string _delayedNextContext = "";

        ///<summary>Indicates whether ContextManager is working on switching to a different game context.</summary>
        private bool _requestFadeOut = false;

        ///<summary>MenuController instance that the player uses to mash through the splash screen and progress to the game context.</summary>
        private MenuController _loadingController = null;

        ///<summary>Indicates the phase that ContextManager is currently in.</summary>
        public enum LoadingState
        {
            ///<summary>Fading out of current game context.</summary>
            FadeOut,
            ///<summary>Fading in the splash screen (overlay).</summary>
            ShowBackground,
            ///<summary>Waiting for player to mash any button before progressing to the game context.</summary>
            WaitOnInput,
            ///<summary>Waiting for the game sync and the other players before fading in.</summary>
            DelayEnd,
            ///<summary>Fading into the game context.</summary>
            FadeIn,
            ///<summary>No game transition is currently happening.</summary>
            None
        }

        ///<summary>Indicates phase that ContextManager is currently in.</summary>
        protected LoadingState _loadingState = LoadingState.None;

        ///<summary>Localized string ID of a "Press any button" message displayed next to the cursor in the splash screen.</summary>
        private int _continueLocID = 0;

        ///<summary>Amount of time to hold onto this context transition for the purpose of tirggering the "LoadingText" non-static event.</summary>
        private float _fakeGameSyncDelay = 0f;

        ///<summary>Amount of time to remain on this context before lowering the delay to trigger other future context transition, because it isn't completed as a client</summary>
        private float _gameSyncTimeOut = 0f;

        ///<summary>Indicates if this context requests a gamesync as client</summary>
        private bool _requestedGameSync = false;

        ///<summary>Indicates if this context is waiting for a gamesync as client</summary>
        private bool _waitForGameSync = false;

        ///<summary>Indicates if the game is shutting down.</summary>
        private bool _exiting = false;

        ///<summary>Indicates if the context transition just finished.</summary>
        private bool _justDoneLoading = false;

        ///<summary>Thread used for the splash screen.</summary>
        private Thread _loadingThread = null;

        ///<summary>Thread used for the custom Preloading.</summary>
        private Thread _globalLoadingThread = null;

        ///<summary>Instance of animation to play while loading game context.</summary>
        protected AnimatedObject2d _loadingAnimation = new AnimatedObject2d();

        ///Non-Ui Element, don't query or alter
        protected bool _shouldRenderLoading = false;

        ///<summary>Instance of saving icon HUD.</summary>
        protected GameMenu _savingIconHUD = null;

        ///<summary>Instance of the popups displayed over the context.</summary>
        protected Popup _popup;

        ///<summary>Indicates if the assets should be loaded in the global content manager.</summary>
        private volatile bool _useGlobalContentManager;

        ///<summary>Viewport used to render the context.</summary>
        private static Viewport _contextRenderViewport;

        ///<summary>Projection used to render the context.</summary>
        private static Matrix _contextRenderProjection;

        ///<summary>Render target used by the post shader.</summary>
        private static RenderTarget2D _postRenderTarget = null;

        ///<summary>Render target used by the display shader.</summary>
        private static RenderTarget2D _displayRenderTarget = null;

        ///<summary>Amount of time remaining for saving icon HUD to still be on the screen.</summary>
        private float _saveIconDisplayTimer = 0f;

        private List<int> _tempButtonList = new List<int>();

        ///<summary>A log message to get displayed in the corner last a set time duration</summary>
        private class LogMessage
        {
            public string Id;
            public float Timer;
            public string Message;
        }

        ///<summary>Object for locking while accessing log messages</summary>
        private Object _messageLock = new Object();

        ///<summary>List of all the messages currently being displayed</summary>
        private List<LogMessage> _messages = new List<LogMessage>();

        ///<summary>The current postpro/fade FX.</summary>
        protected FadeFX _fadeFX = new ColorFadeFX();

        [Flags]
        public enum PreloadingState
        {
            Nothing         = 0,
            JsonFiles       = 1 << 0,
            Audio           = 1 << 1,
            PoolManager     = 1 << 2,
            GlobalAsset     = 1 << 3,
            Reflection      = 1 << 4,
            CustomPreloaders= 1 << 5,
            /// <summary>
            /// Finished is the union of every stage bit, so the state equals Finished only after
            /// each preload stage has set its own bit.
            /// </summary>
            Finished = JsonFiles | Audio | PoolManager | GlobalAsset | Reflection | CustomPreloaders
        }
        private volatile PreloadingState _preloadingState = PreloadingState.Nothing;
        private readonly object _preloadingStateLock = new object();

        private void AddPreloadingState(PreloadingState state)
        {
            lock (_preloadingStateLock)
            {
                _preloadingState |= state;
            }
        }

        /// <summary>
        /// State of the preloading assets
        /// </summary>
        public PreloadingState PreloadState { get { return _preloadingState; } }

        /// <summary>
        /// Should the display shader be rendered or not ?
        /// </summary>
        public bool DisplayShaderEnabled { get; set; } = true;
        protected float _displayShaderTimer = 0;

        /// <summary>
        /// Allows context manager to wait to hear back from server that states it has recieved client's ready state.
        /// Prevents contexts from transitioning unless we are sure that other players are ready to play.
        /// </summary>
        protected virtual bool DelayLoadingEnd
        {
            // Holds the load in DelayEnd until every player is ready and this client has finished
            // its game sync.
            get { return !NetworkManagerBase.Singleton.EveryoneReadyToPlay || _waitForGameSync; }
        }

        protected virtual bool DelayGameSync
        {
            get { return false; }
        }

        public IShader PostShader { get; set; }
        public IShaderData PostShaderData { get; set; }

        public IDisplayShader DisplayShader { get; set; }
        public IDisplayShaderData DisplayShaderData { get; set; }

        public bool CompletionHUDRendered = false;

        public int LoadingText { get; set; } = -1;

        /// <summary>
        /// Does the current context render itself ?
        /// </summary>
        public bool HasCustomRenderPass
        {
            get { return CurrentContext?.HasCustomRenderPass ?? false; }
        }

        /// <summary>
        /// Name of the next context to switch to.
        /// </summary>
        public string NextContext
        {
            get { return _nextContext; }
        }

        /// <summary>
        /// Is the active scene or its HUD paused ?
        /// </summary>
        public bool IsCurrentScenePaused
        {
            get { return Scene2d.Active != null && (Scene2d.Active.Paused || Scene2d.Active.HUD != null && Scene2d.Active.HUD.Paused); }
        }

        public LoadingAnimType LoadingType
        {
            get { return _loadingAnimType; }
            set { _loadingAnimType = value; }
        }


        ///Editor Stuff
        public enum EditorOptionType
        {
            None,
            ShowDificultyGroup
        }

        private List<Thread> mGlobalLoadingThreads = new List<Thread>();
        private Dictionary<string, ContextInfo> preloadedContext = new Dictionary<string, ContextInfo>();
        private string preloadContext = string.Empty;
        private bool preloadFadeWhenRequested = false;
        private volatile int preloadCustomCount = 0;
        private List<IPreloadable> preloadCustoms = new List<IPreloadable>();

        private static ContextManager _singleton = null;
        public ContextManager(Microsoft.Xna.Framework.Game game)
        {
            // The last ContextManager constructed becomes the singleton.
            _singleton = this;
            mainThread = Thread.CurrentThread;
            _game = game;
            _services = game.Services;
            UseGlobalContentManager = false;
            // Only the Game constructor records the main thread and creates the preload list. The
            // service-only constructor leaves both null, so IsInMainThread is always false there.
            PreloadedGlobalAssetsNames = new Dictionary<string, Type>();
        }

        public ContextManager(IServiceProvider services)
        {
            _singleton = this;
            _services = services;
        }

        /// <summary>
        /// Singleton to the context manager.
        /// </summary>
        public static ContextManager Singleton
        {
            get { return _singleton; }
        }

        /// <summary>
        /// Is this in editor mode ? 
        /// </summary>
        public bool EditorMode { get; set; } = false;
        public EditorOptionType EditorOption { get; set; } = EditorOptionType.None;

        /// <summary>
        /// Is a save system serializing ? 
        /// </summary>
        public bool Serializing { get; set; } = false;

        /// <summary>
        /// Loading Mode.
        /// </summary>
        public static bool ThreadedLoad { get; set; } = true;
        public static bool ThreadedSaveSystem { get; set; } = true;

        /// <summary>
        /// Starts preloading all global assets
        /// </summary>
        public void StartPreLoadingGlobalAssets()
        {
            // Runs once only: a second call, or any call in editor mode, returns at once.
            if (EditorMode || _preloadingState != PreloadingState.Nothing) return;

            var allFunctions = new Action[]
            {
                PreloadAudio,
                CacheJsonFiles,
                CacheReflectionInfo,
                PreloadPoolObjects,
                LoadGlobalContent
            };

            foreach (var loadingFunction in allFunctions)
            {
                var loadingThread = new Thread(new ThreadStart(loadingFunction));
                loadingThread.Priority = ThreadPriority.BelowNormal;
                loadingThread.IsBackground = true;

                //set this loading thread to display its function name for debug info
                loadingThread.Name = string.Format("Preload : {0}", loadingFunction.Method.Name);

                //save the loading thread to the global threads list
                mGlobalLoadingThreads.Add(loadingThread);
                loadingThread.Start();
            }

            bool noCustomPreload = false;
            // Custom preloaders are looked up in the assembly that called this method, not in the
            // engine assembly.
            var assembly = Assembly.GetCallingAssembly();

            var loadableTypes = Helpers.GetLoadableTypes(assembly);
            foreach (var type in loadableTypes)
            {
                if (typeof(IPreloadable).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
                {
                    // Set as soon as any IPreloadable type is found. If none is found, the
                    // CustomPreloaders bit is set below, because no thread would ever set it.
                    noCustomPreload = true;

                    // Each preloader type needs a public parameterless constructor.
                    var customInstance = (IPreloadable)Activator.CreateInstance(type);

                    var loadingThread = new Thread(new ParameterizedThreadStart(PreloadCustom));
                    loadingThread.Priority = ThreadPriority.BelowNormal;
                    loadingThread.IsBackground = true;

                    //set this loading thread to display its function name for debug info
                    loadingThread.Name = string.Format("Preload : {0}", type.Name);

                    //save the loading thread to the global threads list
                    mGlobalLoadingThreads.Add(loadingThread);

                    // The count goes up before its thread starts, so that thread's own decrement
                    // can never come first.
                    Interlocked.Increment(ref preloadCustomCount);
                    preloadCustoms.Add(customInstance);
                    loadingThread.Start(customInstance);
                }
            }
            if (!noCustomPreload)
            {
                AddPreloadingState(PreloadingState.CustomPreloaders);
            }
        }

        public float PreloadCustomProgress
        {
            get
            {
                float progress = 0f;
                // With no custom preloaders pending, progress reads as complete.
                if (preloadCustomCount == 0)
                {
                    return 1f;
                }
                else
                {
                    lock (preloadCustoms)
                    {
                        foreach (var customInstance in preloadCustoms)
                        {
                            // Gives the average of all preloaders. With two at 0.5 and 1.0 the result
                            // is 0.25 + 0.5 = 0.75.
                            progress += customInstance.Progress / preloadCustoms.Count;
                        }
                    }
                    return progress;
                }
            }
        }

        private void PreloadCustom(object preloadable)
        {
            ((IPreloadable)preloadable).Preload();

            int remaining = Interlocked.Decrement(ref preloadCustomCount);

            // The last preloader to finish empties the list and sets the CustomPreloaders bit.
            if (remaining == 0)
            {
                lock (preloadCustoms)
                {
                    preloadCustoms.Clear();
                }
                AddPreloadingState(PreloadingState.CustomPreloaders);
            }
        }

        private void PreloadAudio()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            AudioManager.Singleton.Init();
            AddPreloadingState(PreloadingState.Audio);

        }

        private void CacheJsonFiles()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            GlobalContentManager.CacheJsonFiles();
            AddPreloadingState(PreloadingState.JsonFiles);
        }

        private void PreloadPoolObjects()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            // Pool preloading needs the cached JSON files, so it polls every 10 ms until that
            // stage is done.
            while ((_preloadingState & PreloadingState.JsonFiles) == 0)
                Thread.Sleep(10);

            string lastLoaded = ""; 
            try
            {

                foreach (var text in GameObjectPoolManager.Preload())
                {
                    lastLoaded = text;
                    // Preload yields one item at a time. Between items the thread pauses while a
                    // context load has suspended global loading.
                    while (_suspendGlobalLoading)
                        Thread.Sleep(10);
                }
            }
            catch (Exception)
            {
                throw;
            }
            AddPreloadingState(PreloadingState.PoolManager);
        }

        public static Assembly[] GetAssemblyList()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public virtual Scene2d GetSceneByID(byte id)
        {
            return Scene2d.Active;
        }

        /// <summary>
        /// Cache reflection info
        /// </summary>
        private void CacheReflectionInfo()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            var assemblyList = GetAssemblyList();

            //cache reflective info for objs
            var gameObjTypes = assemblyList
                .Where(a => !a.IsDynamic)
                .SelectMany(a => Helpers.GetLoadableTypes(a))
                .Where(t => t.IsSubclassOf(typeof(GameObject2d)));

            foreach (var type in gameObjTypes)
            {
                // Polls every 50 ms between types while a context load has suspended global
                // loading.
                while (_suspendGlobalLoading)
                    Thread.Sleep(50);

                //cache info
                GameObject2d.InitReflectionCache(type);
            }

            AddPreloadingState(PreloadingState.Reflection);
        }

        /// <summary>
        /// Cache all the global content
        /// </summary>
        private void LoadGlobalContent()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            while ((_preloadingState & PreloadingState.JsonFiles) == 0)
                Thread.Sleep(10);

            var methodToGenericMethodDic = new Dictionary<Type, Func<string, bool, bool, object>>();

            // Runs only after the JSON cache is ready, and pauses between assets while global
            // loading is suspended.
            foreach (var kp in PreloadedGlobalAssetsNames)
            {
                while (_suspendGlobalLoading)
                    Thread.Sleep(50);
                try
                {
                    Func<string, bool, bool, object> method = null;
                    if (!methodToGenericMethodDic.TryGetValue(kp.Value, out method))
                    {
                        // Builds one closed LoadContent<T> delegate per asset type and caches it,
                        // so reflection is needed only once per type.
                        var genericMethod = this.GetType().GetMethod(nameof(LoadContent), new[] { typeof(string), typeof(bool), typeof(bool) });
                        //create the specialized version
                        genericMethod = genericMethod.MakeGenericMethod(kp.Value);

                        //create a delegate to make it run with reflection but faster...
                        var delegateMethod = Delegate.CreateDelegate(typeof(Func<string, bool, bool, object>), this, genericMethod);

                        method = (Func<string, bool, bool, object>)delegateMethod;
                        methodToGenericMethodDic[kp.Value] = method;
                    }

                    // Passing true loads the asset into the global content manager, so it outlives
                    // context switches.
                    var asset = method(kp.Key, true, false);
                }
                catch (Exception e)
                {
                    Exception tie = e;
                    while (tie != null)
                    {
                        if (tie.InnerException is global::System.Reflection.TargetInvocationException)
                            tie = tie.InnerException;
                        else
                            break;
                    }
                    throw;
                }
            }

            AddPreloadingState(PreloadingState.GlobalAsset);
            //all done clean
            _globalLoadingThread = null;
        }

        ///<summary>Loads a generial game asset that can be accessed from any context.</summary>
        ///<param name="i_sPath">File path of game asset to load, relative to the "Content" folder.</param>
        ///<param name="i_bGlobal">Indicates if the game asset should stay loaded permanently.
        ///If 'true', then the game asset will stay loaded in memory until the game ends.
        ///Otherwise, the game asset will unload when the game switches to a new context.</param>
        public T LoadContent<T>(string i_sPath, bool i_bGlobal, bool forceReload = false)
        {
            // Doubled backslashes are collapsed before normalising, so both path spellings map to
            // the same cache key.
            var contentName = PathManager.NormalizePath(i_sPath.Replace("\\\\", "\\"));
            // PreloadedGlobalAssetsNames stays null when the manager is built from a service
            // provider alone, so the null check keeps that mode on the per-context path.
            var preloaded = PreloadedGlobalAssetsNames != null && (PreloadedGlobalAssetsNames.ContainsKey(contentName) || GlobalContentManager.IsAssetLoaded(contentName));
            T content = default(T);

            var contentManager = ContentManager;
            // The global manager is used when asked for explicitly, when the asset is in the
            // preload list or already loaded globally, or when the call comes from the global
            // loading thread. Anything else goes to the current context's manager and is unloaded
            // with that context.
            if (i_bGlobal || preloaded || Thread.CurrentThread == _globalLoadingThread) contentManager = GlobalContentManager;
            // forceReload drops the cached copy so the following Load reads the asset again.
            if (forceReload) contentManager.ForceReload(contentName);
            
            content = contentManager.Load<T>(contentName);

            return content;
        }
        //wrapper overload to make sure we deal with generics correctly
        public T LoadContent<T>(string assetPath)
        {
            return LoadContent<T>(assetPath, UseGlobalContentManager, false);
        }

        ///<summary>Unloads a game asset from memory.</summary>
        ///<param name="assetPath">File path of the game asset to unload, relative to the "Content" folder.</param>
        public void UnloadContent(string assetPath)
        {
            var contentName = PathManager.NormalizePath(assetPath.Replace("\\\\", "\\"));
            var preloaded = PreloadedGlobalAssetsNames != null && (PreloadedGlobalAssetsNames.ContainsKey(contentName) || GlobalContentManager.IsAssetLoaded(contentName));
            // This uses the UseGlobalContentManager setting in place of a per-call flag, so the
            // unload goes to the same manager the single-argument LoadContent overload would have
            // used.
            if (UseGlobalContentManager || preloaded || Thread.CurrentThread == _globalLoadingThread)
            {
                GlobalContentManager.UnloadAsset(assetPath);
            }
            else
            {
                ContentManager.UnloadAsset(assetPath);
            }
        }

        ///<summary>Starts a new content manager for a new game context.
        /// Starting a new context unloads all items loaded with a previous context's content manager.</summary>
        private ParisContentManager StartNewContentManager()
        {
            // With ONECONTENTMANAGER every context shares the global manager, and
            // KillCurrentContext then never unloads it.
            if(Constants.ONECONTENTMANAGER)
            {
                return GlobalContentManager;
            }
            else
            {
                // Without a Game, as on a server, the manager is built from the services passed to
                // the constructor.
                if (_game != null) return new ParisContentManager(_game.Services, "Content");
                else return new ParisContentManager(_services, "Content");
            }
        }

        ///<summary>Initialize the all the components of ContextManager.</summary>
        public virtual void Init()
        {
            Vector2 gameRes = EngineSettings.Singleton.GameResolution;
            // Both targets match the game resolution. PreserveContents keeps what was drawn when
            // another target is bound and the target is then set again.
            _postRenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)gameRes.X, (int)gameRes.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            _displayRenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)gameRes.X, (int)gameRes.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
           
            _contextRenderViewport = new Viewport(0, 0, (int)gameRes.X, (int)gameRes.Y);
            // Maps game pixels with the origin at the top left and Y pointing down. With 320x180,
            // (0,0) is the top-left corner and (320,180) the bottom-right one.
            _contextRenderProjection = Matrix.CreateOrthographicOffCenter(0, gameRes.X, gameRes.Y, 0, 0, 1) * Matrix.CreateScale(1, 1, -1);

            // Starts in FadeOut, so the first fade to FadedOut loads the first context.
            _loadingState = LoadingState.FadeOut;

            _savingIconHUD = LoadContent<GameMenu>(@"Menu\Project\SavingHUD");


            _savingIconHUD.Init();
            _savingIconHUD.Reset();

            _loadingAnimation.SetPosition(gameRes / 2f);            
            _loadingAnimation.Visible = false;
            _shouldRenderLoading = false;
            _loadingAnimType = LoadingAnimType.Normal;

            _popup = new Popup();
            _popup.Init();
            _popup.Reset();
        }

        ///<summary>Uninitialize the all the components of ContextManager.</summary>
        public virtual void Uninit()
        {
            //make sure we stop our preloading thread here
            foreach (var thread in mGlobalLoadingThreads.Where(x => x.IsAlive))
            {
                thread.Abort();
            }
            mGlobalLoadingThreads.Clear();

            //complete loading and clean
            if (_loadingThread != null && _loadingThread.IsAlive) _loadingThread.Abort();

            //remove all context references
            KillCurrentContext(true);
        }

        ///<summary>Called when the ContextManager just finished fading into the game context.</summary>
        protected void DoneLoading(float deltaTime)
        {
            if (!EditorMode)
            {
                // Signals Tick to run the end-of-load checks on the next frame. Editor mode never
                // sets it.
                _justDoneLoading = true;
            }

            if ( !String.IsNullOrEmpty(_delayedNextContext))
            {
                // A switch requested during the load takes priority over the prompt and the fade
                // in.
                SwitchToContext(_delayedNextContext, 1, Color.Black);
                _delayedNextContext = "";
            }
            else if (_loadingController != null) //if we should wait for input display "Press any button"
            {
                _loadingState = LoadingState.WaitOnInput;
            }
            else if (!DelayLoadingEnd)
            {
                StartContextFadeIn();
                RequestFadeIn(0.3f);
                _loadingAnimation.Visible = false;
                _shouldRenderLoading = false;
            }
            else
            {
                // While held, the first sync poll runs now and Tick keeps polling from DelayEnd.
                HandleGameSync(deltaTime);
                _loadingState = LoadingState.DelayEnd;
            }

            MessageSystem.Singleton.SendMessage(null, (int)MessageType.ContextLoaded, null, false, false);
        }

        /// <summary>
        /// Called during ticking, if there's a cutscene doing a loading sequence, the game wont go to the next context until
        /// it is finished.
        /// </summary>
        /// <returns>True if cutscene is finished, false otherwise</returns>
        public virtual bool TickCutsceneFinished(float deltaTime)
        {
            // Loading can finish once the loading animation is hidden or has played through.
            return !_loadingAnimation.Visible || _loadingAnimation.Finished;
        }

        ///<summary>Tick ContextManager while game context is running.</summary>
        ///<param name="deltaTime">The amount of time that has passed since last frame.</param>
        public virtual void Tick(float deltaTime)
        {
            DebugLevelSelect.Singleton.Tick(deltaTime);
            DebugSaveGameEditor.Singleton.Tick(deltaTime);
            DebugMultiplayerMenu.Singleton.Tick(deltaTime);
            CheatManager.Singleton.Tick(deltaTime);

            _displayShaderTimer += deltaTime;

            // While the load is held in DelayEnd, DoneLoading is called again each frame so it can
            // keep polling the game sync. In any other phase the flag lasts for one frame only.
            if (_justDoneLoading)
            {
                if (_loadingState == LoadingState.DelayEnd)
                    DoneLoading(deltaTime);
                else _justDoneLoading = false;
                
            }
            else if (((!Loading) || (_loadingState == LoadingState.DelayEnd)) && !string.IsNullOrEmpty(_delayedNextContext))
            {
                // A context requested during the load starts once loading ends or the load is only
                // waiting for the network.
                SwitchToContext(_delayedNextContext, 1, Color.Black);
                _delayedNextContext = "";
            }
            else
            {
                lock (_messageLock)
                {
                    // Walks backwards so RemoveAt does not skip the entry that slides into the
                    // freed slot.
                    for (int i = _messages.Count - 1; i >= 0; i--)
                    {
                        _messages[i].Timer -= deltaTime;
                        if (_messages[i].Timer <= 0) _messages.RemoveAt(i);
                    }
                }

                _savingIconHUD.Tick(deltaTime);
                if (_saveIconDisplayTimer > 0) _saveIconDisplayTimer -= deltaTime;
                if(SaveSystemBase.Singleton.Saving)
                {
                    // Reset every frame while saving, so the icon stays up for 3 seconds after
                    // saving ends.
                    _saveIconDisplayTimer = 3;
                }


                if (_loadingAnimation.Visible)
                {
                    _loadingAnimation.Tick(deltaTime);
                }

                if (_loadingThread != null)
                {
                    if (_loadingThread.ThreadState == global::System.Threading.ThreadState.Stopped && TickCutsceneFinished(deltaTime))
                    {
                        _loadingThread = null;
                        // With switches still queued, DoneLoading is skipped so the next queued
                        // switch can start without a fade in in between.
                        if (_switchToContextQueue.Count == 0)
                        {
                            DoneLoading(0);
                            return;
                        }
                    }
                }

                if (!EditorMode && ThreadedLoad && (_loadingThread == null) && (_switchToContextQueue.Count > 0))
                {
                    var keyValPair = _switchToContextQueue.Dequeue();
                    SwitchToContext(keyValPair.Key, keyValPair.Value);
                }
                else
                {
                    //Fade
                    if (_fadeFX.FadeStateChanged)//Switched state
                    {
                        switch (Fadestate)
                        {
                            case FadeState.FadedOut:
                                if (!_requestFadeOut)
                                {
                                    switch (_loadingState)
                                    {
                                        case LoadingState.FadeOut: //attempt a switch to context

                                            // Reached only after a switch-driven fade out, never
                                            // after RequestFadeOut. The load can take several
                                            // frames.
                                            SwitchToContext(_nextContext, _shouldAdd);//may take a few frame to load
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                break;
                            case FadeState.FadedIn:
                                // Cleared so the fade in started from DoneLoading is not taken for
                                // a pending fade out.
                                _requestFadeOut = false;//avoid recursion when we should fade back out at done loading

                                switch (_loadingState)
                                {
                                    case LoadingState.FadeIn:
                                        _loadingAnimType = LoadingAnimType.Normal;
                                        _loadingState = LoadingState.None;//we are loaded in
                                        return;//since we changed context, stop here and wait for the next frame
                                    default:
                                        break;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    _fadeFX.Tick(deltaTime);


                    //render prompts
                    if (_popup.Visible)
                    {
                        _popup.Tick(deltaTime);
                    }

                    if (_popup.TickBaseContext)
                        //if current context process its tick
                        if (!CheatManager.Singleton.Visible && !DebugLevelSelect.Singleton.Visible && !DebugSaveGameEditor.Singleton.Visible && !DebugMultiplayerMenu.Singleton.PauseGame && !FreezeContext)
                            if (_contextInfo.Count > 0)
                                if (!Singleton.EditorMode && _loadingThread == null)
                                    if ((_loadingState != LoadingState.FadeOut) || _loadingState == LoadingState.None)
                                        if (!_shouldRenderLoading)
                                            if (_contextInfo[_contextInfo.Count - 1].Context != null)
                                            {
                                                // The top context ticks only when no popup blocks
                                                // it, no debug or cheat overlay is open, nothing is
                                                // frozen, no load is running or shown, and the phase
                                                // is not FadeOut.
                                                CurrentContext.Tick(deltaTime);
                                            }

                    if (_loadingState == LoadingState.WaitOnInput && _loadingController != null)
                    {
                        if (_loadingController.IsJustTriggered(_loadingController.MenuAccept))
                        {
                            // A one-second fade in starts once accept is pressed at the "Press any
                            // button" prompt.
                            StartContextFadeIn();
                            RequestFadeIn(1f);
                            _loadingAnimation.Visible = false;
                            _shouldRenderLoading = false;
                        }
                    }

                    DLCManager.Singleton.Tick(deltaTime);
                }
            }
        }

        ///<summary>Returns true if done with fake game sync delay AND (server sent GameSync OR you are the host)</summary>
        bool HandleGameSync(float deltaTime)
        {
            // Clients call this each frame in DelayEnd until it returns true. The host and offline
            // play skip the client branch and finish on the first call that gets past the fake
            // delay.
            if (!_waitForGameSync)
                return true;

            // Counts down by deltaTime and blocks the sync until it reaches zero, so the waiting
            // transition can be seen even with an instant sync.
            if (_fakeGameSyncDelay > 0)//introduce a delay to test the loading transition feature
            {
                _fakeGameSyncDelay -= deltaTime;
                return false;
            }

            if (DelayGameSync)
            {
                //do not proceed until direct prerequisites are done
                return false;
            }

            //we're a net game but not a host
            if (NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost)
            {
                // On the first call, or after the host changes, any stale import is discarded and
                // a new sync is requested. The timeout then restarts at 15e3, counted down by
                // deltaTime.
                if (!_requestedGameSync || NetworkManagerBase.Singleton.HostJustChanged)
                {
                    //consume any left over data from a prior sync request if any
                    PacketSyncGame.ConsumeSyncImport();

                    //set gamesync request to true
                    NetworkManagerBase.Singleton.ShouldRequestSyncGame = true;
                    _gameSyncTimeOut = 15e3F;
                    _requestedGameSync = true;
                    return false;
                }
                else
                {
                    _gameSyncTimeOut -= deltaTime;
                    //check if we have our sync import ready
                    if (!PacketSyncGame.SyncImportReady)
                    {
                        // After the timeout the client disconnects. This call still returns false,
                        // and later calls keep waiting until a sync import is ready.
                        if (_gameSyncTimeOut < 0)
                        {
                            NetworkManagerBase.Singleton.Disconnect(false);
                        }
                        return false;
                    }

                    //retrive the sync import, could be null if the gamesync is empty...
                    var syncBytes = PacketSyncGame.ConsumeSyncImport();
                    // An import for another channel, or a null one, is dropped without being read,
                    // yet the wait still ends below. Zero-length data counts as an already
                    // complete sync.
                    if (syncBytes != null && PacketSyncGame.SyncChannel == CurrentContext.NetworkChannel)
                    {
                        bool completed = true;
                        if (syncBytes.Length > 0)
                            completed = CurrentContext.ReadNetworkGameSync(new ParisBinaryReader(new MemoryStream(syncBytes)));

                        NetworkManagerBase.Singleton.ReceivedGameSync = true;
                    }
                }
            }

            //change the channel of this context to match what the host has told us
            NetworkManagerBase.Singleton.SetChannel(CurrentContext.NetworkChannel);

            //reset wait for game sync to false
            _waitForGameSync = false;

            //Notify Host that gamesync is complete
            PlayerManager.Singleton.ReadyUp();

            return true; //done waiting 
        }

        ///<summary>Render ContextManager and its content graphically.</summary>
        public virtual void Render()
        {
            Renderer renderer = Renderer.Singleton;
            //render gameplay
            bool activeThreadLoad = _loadingThread == null;


            // A context with its own render pass, and editor mode, draw straight to the current
            // target and skip both the post and display shaders.
            bool hasCustomRenderPass = EditorMode || HasCustomRenderPass;
            var pp = !hasCustomRenderPass ? PostShader : null;
            var displayShader = !hasCustomRenderPass ? DisplayShader : null;
            // The scene goes into the post target when a post shader is set. Otherwise it goes
            // straight into the display target, which is later copied or filtered onto the screen.
            if (!hasCustomRenderPass)
            {
                if (pp != null)
                {
                    renderer.Push(true, Vector2.Zero, _contextRenderViewport, 1, false, _postRenderTarget, _contextRenderProjection); 
                }
                else
                {
                    renderer.Push(true, Vector2.Zero, _contextRenderViewport, 1, false, _displayRenderTarget, _contextRenderProjection); 
                }
            }

            // The context is not drawn while a loading thread exists or while the screen is fully
            // faded out.
            if (activeThreadLoad && CurrentContext != null && Fadestate != FadeState.FadedOut)
            {
                CurrentContext.Render();
                // HidePlatformSplash is called once, after the context has rendered 10 frames.
                if(_delayHideSplash>0)
                {
                    _delayHideSplash--;
                    if (_delayHideSplash <= 0)
                        HidePlatformSplash();
                }
            }
            var scene = Scene2d.Active;
            if (scene != null && scene.CurrentCamera!=null)
                renderer.Offset = scene.CurrentCamera.ShakeOffset;
            renderer.Offset = Vector2.Zero;

            if (activeThreadLoad && CurrentContext != null && Fadestate != FadeState.FadedOut)
            {
                //render stuff over the faders            
                CurrentContext.RenderOverDrapes();
            }

            if (_loadingState == LoadingState.WaitOnInput)
            {
                //if we want a context to be skippable on the fly that should be implemented in RenderOverDrapes()
                string str = LocManager.Singleton.GetString(_continueLocID);
                var bsize = renderer.FontManager.MeasureString(Renderer.Singleton.DebugFontID, _loadingController, str);
                // Right-aligns the prompt 20 px from the right edge and 12 px above the bottom.
                // With a 320x180 resolution and a 100x16 text, pos is (200, 168).
                Vector2 pos = EngineSettings.Singleton.GameResolution - new Vector2(20, 12) - (bsize * Vector2.UnitX);
                renderer.DrawText(Renderer.Singleton.DebugFontID, pos, str, Color.White, Color.Black);

                //render button to contine for mouse and keyboard
                var controller = renderer.ButtonRender.CurrentController;
                BaseController.GetDefaultButtonsForAction(controller != null ? controller : MenuController.DefaultController
                    , controller != null ? controller.MenuAccept : MenuController.DefaultController.MenuAccept,
                    out var buttonType, _tempButtonList);
                Vector2 keySize = renderer.ButtonRender.MeasureButtonCombo(buttonType, _tempButtonList, 0);
                // The button sits left of the text with a 2 px gap and is centred on it
                // vertically. With a 12x12 button and the numbers above, pos becomes (186, 166).
                pos.X -= keySize.X + 2;
                pos.Y -= (int)(bsize.Y - keySize.Y) / 2;
                renderer.ButtonRender.RenderButtonCombo(buttonType, _tempButtonList, 0, pos, Renderer.Alignment.Left, Color.White, 0f, false);
            }

            // The post pass pops the scene target and redraws it through the post shader into the
            // display target, with the fade applied inside that pass.
            if(pp!=null)
            {
                renderer.Pop();
                _fadeFX.UpdateShaderData(PostShaderData);
                renderer.Push(true, Vector2.Zero, _contextRenderViewport, 1, false, _displayRenderTarget, _contextRenderProjection, pp, PostShaderData);
                Renderer.Singleton.DrawTexture(_postRenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White);
                _fadeFX.Render(Vector2.Zero, Renderer.Singleton.ScreenSize);
                renderer.Pop();
                // The forced zero intensity keeps the fade from acting on the shader data again
                // while the layers behind the fade and the UI are drawn. It is reset to null once
                // the UI is done.
                _fadeFX.ForceFadeIntensity = 0;//clear fade
                _fadeFX.UpdateShaderData(PostShaderData);
                renderer.Push(false, Vector2.Zero, _contextRenderViewport, 1, false, _displayRenderTarget, _contextRenderProjection, pp, PostShaderData);
                RenderBehindFade();
            }
            else
            {
                RenderBehindFade();
                _fadeFX.Render(Vector2.Zero, Renderer.Singleton.ScreenSize);
                // Touch controls get a second fade with their own blend state. This Pop closes
                // PushTouchControl; the scene target is popped further down.
                renderer.ForcedBlendState = renderer.TouchButtonFadeBlendState;
                renderer.PushTouchControl();
                _fadeFX.Render(Vector2.Zero, renderer.FixedSize);
                renderer.ForcedBlendState = null;
                renderer.Pop();
            }

            RenderUI();

            // Each branch pops exactly what it pushed, so the renderer stack is balanced before
            // the final copy.
            if (pp != null)
            {
                _fadeFX.ForceFadeIntensity = null;
                renderer.Pop();
            }
            else
            {
                if (!hasCustomRenderPass)
                {
                    renderer.Pop();
                }
            }

            // The display target goes onto the current target through the display shader when one
            // is set and enabled. Otherwise it is copied unchanged, and not at all for a custom
            // render pass.
            if(displayShader != null && DisplayShaderEnabled)
            {
                var pd = DisplayShaderData;
                var displayMode = Renderer.Singleton.GraphicsMgr.GraphicsDevice.Adapter.CurrentDisplayMode;
                pd.GameResolution = EngineSettings.Singleton.GameResolution;
                pd.DisplayResolution = new Vector2(displayMode.Width, displayMode.Height);
                pd.GameScale = Renderer.Singleton.GameScale;
                pd.Timer = _displayShaderTimer;
                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, renderer.CurrentRenderTarget, renderer.CurrentProjection, displayShader, pd);
                Renderer.Singleton.DrawTexture(_displayRenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White);
                renderer.Pop();
            }
            else if (!hasCustomRenderPass)
            {
                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, renderer.CurrentRenderTarget, renderer.CurrentProjection);
                Renderer.Singleton.DrawTexture(_displayRenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White);
                renderer.Pop();
            }

            //render debug menus
            if (!EditorMode)
            {
                DebugLevelSelect.Singleton.Render();
                DebugSaveGameEditor.Singleton.Render();
                DebugMultiplayerMenu.Singleton.Render();
                DLCManager.Singleton.Render();
            }
            CheatManager.Singleton.Render();

            //don't hurt ourselves too much while switching contexts :~|
            if (!activeThreadLoad)
                if (global::System.Environment.ProcessorCount == 1)
                    Thread.Sleep(5);
                else Thread.Yield();

            RenderMessages();
        }

        ///<summary>Render any log message that needs to be displayed on the screen right now.</summary>
        public void RenderMessages()
        {
        }

        /// <summary>
        /// Render content behind the fade effect
        /// </summary>
        protected virtual void RenderBehindFade()
        {
        }

        /// <summary>
        /// Render UI on top of context
        /// </summary>
        protected virtual void RenderUI()
        {
            //render common menus first
            if (_popup != null)
                _popup.Render();

            Renderer.Singleton.RenderCursor();

            if (_shouldRenderLoading)
            {
                RenderLoading();
            }            

            //render common game menus after

            //saving icon hud
            if (_saveIconDisplayTimer > 0)
            {
                _savingIconHUD.Render();
            }

            //if other remote players are present
            //ping is slow?
            //then show lag icon
            if (NetworkManagerBase.Singleton.IsConnected && NetworkManagerBase.Singleton.HasRemotePlayers)
            {
                // The lag readout appears only after more than 3 slow pings. The counter resets
                // whenever there are no remote players.
                if (PacketPing.SlowPingCount > 3)
                {
                    var r = Renderer.Singleton;
                    r.DrawTextAligned( r.DebugFontID, EngineSettings.Singleton.GameResolution - new Vector2(4, 4), $"[icon=Menu/Icons/Lag]{PacketPing.PingMS}ms", Color.Red, Color.Black, Renderer.Alignment.Right);
                }
            }
            else
                PacketPing.SlowPingCount = 0;
        }

        protected virtual void RenderLoading()
        {
            if (_loadingAnimType == LoadingAnimType.Normal)
            {
                if (_loadingAnimation.Visible)
                {
                    _loadingAnimation.SetPosition(EngineSettings.Singleton.GameResolution / 2f);
                    _loadingAnimation.Render();
                }
            }
        }

        /// <summary>
        /// Apply a display shader
        /// </summary>
        /// <param name="filterID"></param>
        public virtual void ApplyDisplayFilter(int filterID)
        {
            // The base version clears the display shader whatever filterID is passed.
            DisplayShader = null;
            DisplayShaderData = null;
        }

        /// <summary>
        /// Display a log message for a short time
        /// </summary>
        /// <param name="message"></param>
        public void DisplayMessage(string message)
        {
            // The default time without an id is 0.05 seconds.
            DisplayMessage(null, message, 0.05f);
        }

        /// <summary>
        /// Display a log message for a custom time
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="time">Time in seconds</param>
        public void DisplayMessage(string message, float time)
        {
            DisplayMessage(null, message, time);
        }

        /// <summary>
        /// Add a log message to be displayed for one frame
        /// </summary>
        /// <param name="id">Message ID - for overriding an existing message</param>
        /// <param name="message">Message Content</param>
        public void DisplayMessage(string id, string message)
        {
            // 1/60 s shows the message for a single frame at 60 frames per second.
            DisplayMessage(id, message, 1f / 60f);
        }

        /// <summary>
        /// Display a log message for a custom time
        /// </summary>
        /// <param name="id">Message ID - for overriding an existing message</param>
        /// <param name="message">Message</param>
        /// <param name="time">Time in seconds</param>
        public void DisplayMessage(string id, string message, float time)
        {
            lock(_messageLock)
            {
                // A non-empty id updates the existing message with that id and restarts its timer.
                // A null or empty id always adds a new message.
                var msgIndex = !string.IsNullOrEmpty(id) ? _messages.FindIndex(x => x.Id == id) : -1;

                if(msgIndex == -1)
                {
                    var msg = new LogMessage();
                    msg.Id = id;
                    msg.Message = message;
                    msg.Timer = time;
                    _messages.Add(msg);
                }
                else
                {
                    _messages[msgIndex].Message = message;
                    _messages[msgIndex].Timer = time;
                }
            }
        }

        public void WaitUntilPoolManagerIsInitialized(PreloadingState state)
        {
            // Blocks the caller until the preload stage reports one of the requested bits, or
            // everything is finished.
            if (EditorMode || _preloadingState == PreloadingState.Finished) return;

            bool oldState = _suspendGlobalLoading;
            // Global loading is resumed while waiting. The preload threads stall while it is
            // suspended, so waiting with the suspension still on, as during a context load, would
            // never end.
            _suspendGlobalLoading = false;
            while (_preloadingState != PreloadingState.Finished && (state & _preloadingState) == 0)
            {
                Thread.Sleep(10);
            }
            // The caller's suspension state is restored once the wait is over.
            _suspendGlobalLoading = oldState;
        }

        ///<summary>Function for the new context loading thread to load the next
        /// context pointed to by ContextManager.</summary>
        private void LoadContext()
        {
            LoadContext(false);
        }
        private void PreloadContext()
        {
            LoadContext(true);
        }
        protected virtual void LoadContext(bool preload = false)
        {
            try
            {
                // Files are written with the en-US culture, so read them back with the same culture
                var customCulture = new CultureInfo("en-US", true);
                global::System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;

                Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

                var nextContext = preload ? preloadContext : _nextContext;

                var gameSceneType = global::CalteRia.System.Helper.Helpers.GetType(nextContext);

                // The wait for the pool manager applies only when the name does not resolve to a
                // type, meaning the context has to be loaded as an asset. Context classes that
                // resolve by type start at once.
                while (!EditorMode && gameSceneType == null && (_preloadingState & PreloadingState.PoolManager) == 0)
                    Thread.Sleep(20);

                // Pauses the preload threads between items so this load has priority. The finally
                // block always clears the flag again, even after an abort.
                _suspendGlobalLoading = true;
                TimeProfiler.Singleton.Start();

                // A replacing switch destroys contexts first. It removes the whole stack when a
                // name is given, and only the top context for a pop, where the name is empty. An
                // additive switch keeps the current context and only takes its focus away.
                if (!preload && !_shouldAdd)
                {
                    KillCurrentContext(!String.IsNullOrEmpty(_nextContext));
                }
                else if(!preload)
                {
                    CurrentContext?.LoseFocus();
                }

                //reload orphanet assets if there is a need
                if (AssetPackManager.Singleton != null && AssetPackManager.Singleton.ShouldReload)
                    AssetPackManager.Singleton.CompleteReload();



                //Stop any received expected sync packets
                NetworkManagerBase.Singleton.ReceivedGameSync = false;
                if (!string.IsNullOrEmpty(nextContext))
                {
                    ContextInfo ctx = null;
                    if (!preloadedContext.ContainsKey(nextContext))
                    {
                        ctx = new ContextInfo();
                        _contextInfo.Add(ctx);
                        ctx.Content = StartNewContentManager();
                        ctx.Path = nextContext;

                        if (gameSceneType != null)
                        {
                            ctx.Context = (Context)Activator.CreateInstance(gameSceneType);
                        }
                        else
                        {
                            ctx.Context = LoadContent<Context>(nextContext, false);
                        }

                        ctx.Context.Init();
                        ctx.Context.Reset();

                        ctx.Context.Load();

                        if(preload)
                        {
                            // The new entry is pushed onto the stack only while it initialises and
                            // loads, so CurrentContext and ContentManager point at it during Init
                            // and Load. For a preload it is then taken off the stack again and
                            // parked until a later switch to the same name.
                            _contextInfo.RemoveAt(_contextInfo.Count - 1);
                            preloadedContext.Add(nextContext, ctx);
                        }
                    }
                    else
                    {
                        // A preloaded context is moved onto the stack and removed from the parked
                        // set, so it can be used once only. It gets PreloadedInit instead of Init,
                        // Reset and Load.
                        _contextInfo.Add(preloadedContext[nextContext]);
                        preloadedContext.Remove(nextContext);
                        CurrentContext.PreloadedInit();
                    }
                }
                else
                {
                    // An empty name means a pop. The top context has already been destroyed above,
                    // so CurrentContext is now the one below, and it regains focus.
                    CurrentContext.RegainFocus();
                }
                TimeProfiler.Singleton.Stop();
                GC.Collect();
                DisplayMessage("asset.load", "", 0f);

                _waitForGameSync = false;
                // Only clients wait for a game sync. The host and offline play mark themselves
                // ready below straight away.
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    _fakeGameSyncDelay = GameInfoBase.FakeSyncDelay;
                    _requestedGameSync = false;

                    //if we are clients, we want to tell the context to wait for the game sync packet
                    _waitForGameSync = !NetworkManagerBase.Singleton.IsHost;
                }

                if (!_waitForGameSync)
                {
                    NetworkManagerBase.Singleton.DelayContextValidation();
                    NetworkManagerBase.Singleton.SetChannel(CurrentContext.NetworkChannel);
                    //Notify Host that we're ready
                    PlayerManager.Singleton.ReadyUp();
                }

                if (preload)
                {
                    preloadContext = string.Empty;
                }
                else
                {
                    // Clearing the name is what makes ContextLoaded report true.
                    _nextContext = string.Empty;
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                _suspendGlobalLoading = false;
            }

        }

        ///<summary>Changes the displayed message for "Press any button".</summary>
        ///<param name="locID">String ID of the message to display.</param>
        public void SetLoadingConfirmLocID(int locID)
        {
            _continueLocID = locID;
        }

        ///<summary>Called by a running context to signal that the game will now shut down.</summary>
        ///<param name="fadeDuration>Amount of time to spend fading to shut the game down.</param>
        ///<param name="fadeColor">Color to use for shutting down the game.</param>
        public void Exit(float fadeDuration, Color fadeColor)
        {
            RequestFadeOut(fadeDuration, fadeColor);
            _exiting = true;
        }

        ///<summary>Called by a running context to request a fade out effect on screen (back to black)
        ///without changing the game context.</summary>
        ///<param name="fadeDuration>Amount of time to spend fading to shut the game down.</param>
        ///<param name="fadeColor">Color to use for shutting down the game.</param>
        public void RequestFadeOut(float fadeDuration, Color fadeColor, bool fadeOutMusic = true)
        {
            // Setting _requestFadeOut keeps Tick from treating this fade as a context switch.
            _fadeFX.StartFade(fadeDuration, fadeColor);

            if(fadeOutMusic)
                global::CalteRia.Audio.AudioManager.Singleton.StopMusic(fadeDuration);
            _requestFadeOut = true;
        }
        public void StartImmediatelyFadedOut(Color fadeColor)
        {
            // Any fade-in phase is ended first, then a zero-length fade goes black at once. The
            // fade-out flag stops that from loading a context.
            InterruptLoadingFadeIn();
            _fadeFX.StartFade(0f, fadeColor);
            _requestFadeOut = true;
        }

        ///<summary>Called by a running context to request a fade in effect on screen (from black)
        ///without changing the game context.</summary>
        ///<param name="fadeDuration>Amount of time to spend fading to from a black screen.</param>
        public void RequestFadeIn(float fadeDuration)
        {
            _fadeFX.StopFade(fadeDuration);
            _requestFadeOut = false;
        }

        public void InterruptLoadingFadeIn()
        {
            if(_loadingState == LoadingState.FadeIn)
            {
                _loadingAnimType = LoadingAnimType.Normal;
                _loadingState = LoadingState.None;//we are loaded in
            }
        }
        /// <summary>
        /// Pause the game
        /// </summary>
        public void Pause()
        {
            InputManagerBase.Singleton.GameActive = false;

            // The context is paused only offline or when there are no remote users, so an online
            // game keeps running. A video context is always paused.
            if(!NetworkManagerBase.Singleton.IsConnected || NetworkManagerBase.Singleton.GetRemoteUserCount() == 0)
            {
                var hostPlayer = PlayerManager.Singleton.LocalHostPlayer;
                if(hostPlayer != null)
                {
                    PauseCurrentContext(hostPlayer.Controller);
                }
            }

            if(CurrentContext != null && CurrentContext is VideoContext)
            {
                PauseCurrentContext(null);
            }
        }

        /// <summary>
        /// Resume the game from a pause
        /// </summary>
        public void Resume()
        {
            // RegainFocus runs only when the game was inactive. A video context gets it even if
            // the game was already active, and can get it twice.
            if(!InputManagerBase.Singleton.GameActive)
            {
                InputManagerBase.Singleton.GameActive = true;
                if(Singleton.CurrentContext != null)
                {
                    Singleton.CurrentContext.RegainFocus();
                }
            }

            if (CurrentContext != null && CurrentContext is VideoContext)
            {
                CurrentContext.RegainFocus();
            }
        }

        ///<summary>Returns to the game context below the current one.
        /// Since contexts can be nested on top of one another, this
        /// can be used to return to one of these lower contexts without
        /// using a new loading screen and a fade in/out.
        ///
        /// If the current context is the only one in ContextManager,
        /// then call RequestFadeIn() instead of using this method.</summary>
        public void PopContext()
        {
            // An empty name pops the top context without a fade, and the context below regains
            // focus.
            SwitchToContext("", false);
        }
        public void SwitchToContextImmediately(string newContext)
        {
            _nextContext = newContext;
            LoadContext();
            DoneLoading(0);
        }

        ///<summary>Clears the game context below the current one.
        /// Since contexts can be nested on top of one another, this
        /// can be used to return to one of these lower contexts without
        /// using a new loading screen and a fade in/out.
        ///
        /// If the current context is the only one in ContextManager,
        /// then call RequestFadeIn() instead of using this method.</summary>
        ///<param name="fadeDuration>Amount of time to spend fading in and out.</param>
        ///<param name="fadeColor">Color to use for fading in and out.</param>
        public void PopContext(float fadeDuration, Color fadeColor)
        {
            SwitchToContext("", fadeDuration, fadeColor, false, true);
        }

        /// <summary>
        /// Starts fading into a new context that isn't a splash screen
        /// </summary>
        private void StartContextFadeIn()
        {
            _loadingState = LoadingState.FadeIn;
            CurrentContext?.ContextFadeIn();
        }

        ///<summary>Processes a message sent by an object since the last tick.</summary>
        ///<param name="sender">Instance of the object that sent the message.</param>
        ///<param name="messageType">MessageType of the message sent.</param>
        ///<param name="param">Parameter class that may contain extra information for the caller (specific to MessageType)</param>
        public virtual void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            CurrentContext?.ProcessMessage(sender, messageType, param);
        }

        ///<summary>Destroys the current game context (if provided) and starts a new one...</summary>
        ///<param name="newContext">File path of game context to move to next.</param>
        ///<param name="i_bForce">Indicates if other operations should be continued or the previous context should be destroyed immediately/</param>
        private Queue<KeyValuePair<string, bool>> _switchToContextQueue = new Queue<KeyValuePair<string, bool>>();
        public virtual void SwitchToContext(string newContext, bool add = false)
        {
            // While a loading thread exists or earlier requests are waiting, requests are queued
            // in order and Tick replays them one at a time.
            if(!EditorMode && ThreadedLoad && ((_loadingThread !=null) || (_switchToContextQueue.Count > 0)))
            {
                _switchToContextQueue.Enqueue(new KeyValuePair<string,bool>(newContext,add));
            }
            else
            {
                _nextContext = newContext;
                _shouldAdd = add;
                if(_popup != null && _popup.Visible)
                {
                    _popup.ClearAllPopups();
                }

                // Reset player readystate
                PlayerManager.Singleton.ResetReady();

                // Without a queue the switch runs synchronously on the calling thread: the context
                // is loaded and DoneLoading runs before this returns.
                _shouldRenderLoading = true;
                LoadContext();
                DoneLoading(0);
            }
        }

        ///<summary>Destroys the current game context (if provided) and starts a new one...</summary>
        ///<param name="newContext">File path of game context to move to next.</param>
        ///<param name="fadeDuration">Amount of time to fade out of the current game context before starting the new game context.</param>
        ///<param name="fadeColor">Color to use for fading out of the current game context before starting the new game context.</param>
        ///<param name="i_bForce">Indicates if other operations should be continued or the previous context should be destroyed immediately/</param>
        public void SwitchToContext(string newContext, float fadeDuration, Color fadeColor, bool add = false, bool fadeOutMusic = true)
        {
            SwitchToContext(newContext, fadeDuration, fadeColor, add, false, null, fadeOutMusic);
        }

        ///<summary>Destroys the current game context (if provided) and starts a new one...</summary>
        ///<param name="newContext">File path of game context to move to next.</param>
        ///<param name="fadeDuration">Amount of time to fade out of the current game context before starting the new game context.</param>
        ///<param name="fadeColor">Color to use for fading out of the current game context before starting the new game context.</param>
        ///<param name="i_bForce">Indicates if other operations should be continued or the previous context should be destroyed immediately/</param>
        ///<param name="showBackground">Indicates if a splash screen should be displayed while starting the new game context.</param>
        ///<param name="loadingController">MenuController instance that the player uses to mash through the splash screen and progress to the game context.</param>
        public void SwitchToContext(string newContext, float fadeDuration, Color fadeColor, bool add, bool showBackground, BaseController loadingController, bool fadeOutMusic=true)
        {
            // While a load is in progress, a request for the same context (compared by simplified
            // name) is ignored. A different one is remembered and started once loading ends; only
            // the latest request is kept.
            if(Loading && !String.IsNullOrEmpty(_nextContext))
            {
                //dont restart the same context, delay a different one until the current loading is done
                string simplifiedOld = Helpers.SimplifyContextName(_nextContext);
                string simplifiedNew = Helpers.SimplifyContextName(newContext);
                if(simplifiedOld != simplifiedNew)
                    _delayedNextContext = newContext;
            }
            else
            {
                _fadeFX.StartFade(fadeDuration, fadeColor);
                if (fadeOutMusic)
                    AudioManager.Singleton.StopMusic(fadeDuration);
                // With this flag false, Tick treats reaching FadedOut as the signal to load
                // _nextContext. RequestFadeOut sets it true, so a plain fade out never triggers a
                // switch.
                _requestFadeOut = false;
                _shouldAdd = add;
                _nextContext = newContext;

                // Only a MenuController can make the load wait for input. Any other controller, or
                // null, lets the fade in start without the prompt.
                if(loadingController is MenuController)
                    _loadingController = loadingController as MenuController;
                else
                    _loadingController = null;
                // The actual load happens later, in Tick, once the fade reports FadedOut.
                _loadingState = LoadingState.FadeOut;
            }
        }

        public void Preload(string newContext, bool fadeWhenRequested)
        {
            preloadContext = newContext;
            preloadFadeWhenRequested = fadeWhenRequested;
            // Preloading runs synchronously on the caller's thread.
            PreloadContext();
        }

        ///<summary>Pause the currentcontext.</summary>
        public static void PauseCurrentContext(MenuController controller)
        {
            if(Singleton.CurrentContext != null)
            {
                Singleton.CurrentContext.Pause(controller);
            }
        }

        /// <summary>
        /// Destroy the current context.
        /// </summary>
        /// <param name="killAllActive">
        /// Should the manager kill all loaded context or just the current context
        /// </param>
        private void KillCurrentContext(bool killAllActive)
        {
            // Removes contexts from the top of the stack down. With killAllActive false there must
            // be at least one context, as the top entry is read without a check.
            int deleteCount = killAllActive ? _contextInfo.Count : 1;
            while (deleteCount > 0)
            {
                int index = _contextInfo.Count - 1;
                ContextInfo ctx = _contextInfo[index];
                if (ctx.Context != null)
                {
                    ctx.Context.Uninit();
                    ctx.Context.Dispose();
                    ctx.Context = null;
                }
                if (ctx.Content != null)
                {
                    // With a single shared content manager, the assets are kept because the global
                    // manager is shared.
                    if(!Constants.ONECONTENTMANAGER)
                    {
                        ctx.Content.Unload();
                        ctx.Content.Dispose();
                        ctx.Content = null;
                    }
                }

                _contextInfo.RemoveAt(index);

                deleteCount--;
            }
        }

        private void HidePlatformSplash()
        {

        }

        public bool IsInTutorial
            = false;

        public LoadingState State { get { return _loadingState; } }
        
        public ParisContentManager ContentManager
        {
            get
            {
                // Falls back to the global manager when the stack is empty.
                return CurrentContextInfo?.Content ?? GlobalContentManager;
            }
        }
        public bool Loading { get {
                // Loading stays true on the frame a load has just finished and while a loading
                // thread is alive. Otherwise it is true in every phase except None and DelayEnd,
                // which lets a delayed switch start while waiting on the network.
                bool state = true; if (!_justDoneLoading) if (_loadingThread == null || _loadingThread.IsAlive == false) state= _loadingState != LoadingState.None && _loadingState != LoadingState.DelayEnd;
                return state; } }

        ///<summary>Returns the current game context for ContextManager.</summary>
        ///<returns>Current Context instance.</returns>
        private ContextInfo CurrentContextInfo
        {
            get
            {
                if (_contextInfo.Count > 0) return _contextInfo[_contextInfo.Count - 1];
                else return null;
            }
        }
        public Context CurrentContext { get { return CurrentContextInfo?.Context; } }
        public int ContextCount { get { return _contextInfo.Count; } }
        
        ///<summary>Returns the current game context's asset path.</summary>
        ///<returns>Asset path of current game context.</returns>
        public string CurrentContextPath { get { return CurrentContextInfo?.Path ?? ""; } }

        /// Can be used to identify a context is the same...
        public string CurrentContextNameStripped { get {

                var result = global::CalteRia.System.Helper.Helpers.SimplifyContextName(CurrentContextPath);

                return result;
            } }

        /// <summary>
        /// Can be used while tickign context change states
        /// </summary>
        public bool ContextLoaded { get { return _nextContext == ""; } }

        public bool FreezeContext { get; set; } = false;
        
        ///<summary>Returns the popups displayed over the context.</summary>
        ///<returns>Popup instance.</returns>
        public Popup Popup
        {
            get { return _popup; }
        }

        public IServiceProvider Services
        {
            get { return _services; }
        }
        public ParisContentManager GlobalContentManager { get; set; } = null;

        public bool UseGlobalContentManager
        { get { return _useGlobalContentManager; }set { _useGlobalContentManager = value; } }

        ///<summary>Indicates if the game is shutting down.</summary>
        ///<return>True if game is shutting down.
        /// False otherwise.</return>
        public bool ShouldExit
        {
            // True only after Exit was called and its fade has fully finished.
            get { return _exiting && Fadestate == FadeState.FadedOut; }
        }

        ///<summary>Returns the current fade in/out state that ContextManager is on.</summary>
        ///<return>Current FadeState.</return>
        public FadeState Fadestate
        {
            get { return _fadeFX.Fadestate; }
        }

        ///<summary>Indicates if the game just finished fading into a new context.</summary>
        ///<return>True if the game is done switching contexts.
        /// False otherwise.</return>
        public bool Ready
        {
            get { return Fadestate == FadeState.FadedIn; }
        }

        /// <summary>
        /// This flag is a relatively easy way to knowif a frame actually rendered, or got skipped by SkipnextRender, which is something that 
        /// happens for some passes like minimap for example... ( otherwise there would be duplicate images! )
        /// </summary>
        public bool FrameChanged
        { get; set; } = false;



        ///<summary>Whether to Sustain looping sounds (so they're not shut off by SoundManager) (on screen transition))</summary>
        ///<return>True if we should sustain looping sounds
        /// False otherwise.</return>
        public bool SustainCurrentLoopingSounds
        {
            get
            {
                // Looping sounds are never kept during a load, and an exception from the context
                // counts as false.
                if (Loading)
                    return false;
                try
                {
                    return CurrentContext?.SustainCurrentLoopingSounds ?? false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Assets that are specified as globally loaded when we start the preloading thread (if a PreloadSequence exists)
        /// </summary>
        public Dictionary<string, Type> PreloadedGlobalAssetsNames { get; set; }

        /// <summary>
        /// Is this running in the same thread that ContextManager was created from?
        /// </summary>
        public bool IsInMainThread
        {
            get { return mainThread == Thread.CurrentThread; }
        }
    }
}
