/*
 * Draws all 2D output through a single SpriteBatch. It owns the graphics device manager, sizes the
 * back buffer to the desktop display, and creates fixed 1920x1080 render targets for the scene and
 * for touch buttons. Begin builds a render matrix from position, scale and Angle, picks an effect
 * (the one passed, an IShader's, or a default) and opens the batch; End closes it. The Push
 * overloads snapshot the current state onto a stack, end any open batch, optionally switch render
 * target and begin again, and Pop ends that batch and restores the snapshot. The texture, shape
 * and text helpers write into whichever batch is open. They apply the shared Offset, ForcedTint
 * and ForcedTextColor settings. Outside editor mode Init must run before LoadAssets, and LateInit
 * installs the default viewport and projection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Paris.System;
using Paris.System.Input;
using CalteRia.Graphics.Animations;
using CalteRia.Controller;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics.Font;
using CalteRia.Graphics.Shaders;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Content;
using System.Linq;
using Paris;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Settings that draw calls read live on the instance: offset, forced tint and colour, current
    /// position, scale and projection. Every helper therefore draws with whatever the last Begin,
    /// Push or Pop left in place.
    /// </summary>
    public class Renderer
    {
        /// <summary>
        /// DrawTextAligned relies on this numeric order. It measures the text when alignment &gt;
        /// 0, which covers Right (1) and Centered (2), so Left must stay first.
        /// </summary>
        public enum Alignment
        {
            Left,
            Right,
            Centered
        }

        public enum VerticalAlignment
        {
            Top,
            Bottom,
            Middle
        }

        // Allow access to default viewport before initialization
        public static Viewport INVALID_VIEWPORT = new Viewport();

        /// <summary>
        /// Negates x and y. Begin multiplies it onto the projection when Flip is set and no render
        /// target is bound, which mirrors the image through the screen centre.
        /// </summary>
        private readonly Matrix MATRIX_SCALE_FLIPPED = Matrix.CreateScale(new Vector3(-1f, -1f, 1f));

        // 
        private static Renderer _instance = null;
        
        //
        private int _debugFont = 0;
        /// <summary>
        /// The one batch that every draw helper writes into. It is created in Init, and the helpers
        /// assume it exists and that a batch is open.
        /// </summary>
        protected SpriteBatch _spriteBatch = null;
        /// <summary>
        /// True between a Begin or BeginWrap and the matching End. Push uses it to decide whether
        /// to end the open batch and to record whether Pop should reopen one.
        /// </summary>
        private bool _calledBegin = false;
        private GraphicsDeviceManager _graphics = null;

        // Shaders
        private SimpleShader _simpleShader = null;
        private IndexedShader _indexedShader = null;
        private GradientFontShader _gradientFontShader = null;
        private InnerOutlineFontShader _innerOutlineFontShader = null;
        private InnerGlowFontShader _innerGlowFontShader = null;

        // Touch button rendering
        // Renders touch inputs to a backbuffer and applies effects (like blur)
        // to them to simulate translucency
        private ButtonRender _buttonRender = new ButtonRender();

        // Alpha
        // (Is this different than PresentationParameters.RenderTargetUsage
        // Yes, because there's no alpha channel there 
        // but there is an alpha channel for the alpha testing here )
        private AlphaTestEffect _alphaTestFX = null;

        //
        private Viewport _defaultViewport;
        /// <summary>
        /// Projection of the default viewport. SetViewport and LateInit rebuild it, and BeginWrap
        /// and PushDefault use it in place of CurrentProjection.
        /// </summary>
        private Matrix _defaultProjection = Matrix.Identity;
        /// <summary>
        /// Set for any non-windowed display mode. When it is false, DisplayMode restores
        /// WindowedGameScale before the back buffer is rebuilt and records it again afterwards.
        /// </summary>
        private bool _goingFullscreen = false;

        // Half pixel offsetting
        private Matrix _halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0f);

        // Font manager
        private FontManager _fontManager = new FontManager();
        private global::CalteRia.Data.RenderPriorityManager _priorityManager = new RenderPriorityManager();

        //
        private Microsoft.Xna.Framework.Game _game = null;

        // Mouse
        private bool _mouseVisible = false;
        private AnimatedObject2d _mouseCursor = null;

        /// <summary>
        /// Used as a stack: PushCurrentState appends a snapshot, and Pop reads and removes the last
        /// entry.
        /// </summary>
        private List<RenderState> _renderStateStack = new List<RenderState>();

        public bool IsMouseVisible
        {
            // Reads true whenever the stored flag, HasNoMouse or DisableMouseHiding is true.
            // HasNoMouse starts true, so setting false here shows no effect until HasNoMouse is
            // cleared. RenderCursor checks the stored field, not this property.
            get { return (_mouseVisible || HasNoMouse) || DisableMouseHiding; }
            set { _mouseVisible = value; }
        }

        public bool DisableMouseHiding { get; set; }

        /// <summary>
        /// Get the current viewport projection.
        /// </summary>
        public Matrix CurrentProjection { get; set; } = Matrix.Identity;

        /// <summary>
        /// Current scale
        /// </summary>
        public float CurrentScale { get; private set; } = 1f;

        //
        public bool DisplayVirtualButtonRender = true;

        /// <summary>
        /// Set the scale scale used. Perhaps should also update fonts
        /// </summary>
        public float BaseScale { get; set; } = 1f;

        /// <summary>
        /// Set the game scale used. Perhaps should also update fonts
        /// <para/>
        /// Ideally this gets you closer to a fixed framebuffer allowing shader changes to be constant
        /// </summary>
        public float GameScale { get; set; } = 1f;

        /// <summary>
        /// Ratio of the desktop display size to FixedSize, taking the smaller axis; SetBackBuffer
        /// writes it. Example: 2560x1440 gives 1.333, and 1280x1024 gives min(0.667, 0.948) =
        /// 0.667.
        /// </summary>
        public float DeviceScale { get; set; } = 1f;

        /// <summary>
        /// GameScale to use while windowed. DisplayMode copies it back into GameScale when leaving
        /// fullscreen.
        /// </summary>
        public float WindowedGameScale { get; set; } = 1f;

        /// <summary>
        /// The virtual resolution. It sizes FixedTarget, TouchButtonTarget and the default
        /// viewport, and DeviceScale is measured against it.
        /// </summary>
        public Vector2 FixedSize { get; } = new Vector2(1920f, 1080f);

        // Hack for "has no mouse" systems
        public bool HasNoMouse { get; set; } = true;

        /// <summary>
        /// Given when using SamplerState.PointWrap, see TiledIO.cs
        /// 
        /// That is to say: pre-mult, it can be changed to the sampler state of a given texture.
        /// </summary>
        public SamplerState ForcedSamplerState { get; set; } = null;

        /// <summary>
        /// When set, replaces AlphaBlend in both Begin and BeginWrap.
        /// </summary>
        public BlendState ForcedBlendState { get; set; } = null;

        /// <summary>
        /// Used for touch buttons to simulate alpha of invisible buttons
        /// </summary>
        public BlendState TouchButtonFadeBlendState { get; private set; } = null;

        public BlendState TouchButtonBlendState { get; private set; } = null;

        /// <summary>
        /// HOLDS RENDERED TOUCH BUTTONS WITH /3 FRAGMENT SHADER BLUR TO MIMIC ALPHA
        /// </summary>
        public RenderTarget2D TouchButtonTarget { get; private set; } = null;

        /// <summary>
        /// 1920x1080 target created by SetBackBuffer and replaced on every call to it. PushDefault
        /// renders into it through _defaultTarget.
        /// </summary>
        public RenderTarget2D FixedTarget { get; private set; } = null;

        private Viewport _fullScreenViewport = new Viewport();

        /// <summary>
        /// Orthographic projection for FullScreenViewport, rebuilt together with it in
        /// SetBackBuffer.
        /// </summary>
        public Matrix FullScreenProjection { get; private set; } = Matrix.Identity;

        private Rectangle _renderArea = new Rectangle();

        /// <summary>
        /// Viewport and projection that cover TouchButtonTarget; PushTouchControl passes both.
        /// </summary>
        private Viewport _touchButtonViewport = new Viewport();
        private Matrix _touchButtonMatrix = Matrix.Identity;
        /// <summary>
        /// Loaded by CreatePixelTexture. DrawLine and DrawBox draw nothing while the pixel texture
        /// is null.
        /// </summary>
        private Texture2D _pixel = null;
        private Texture2D _circle = null;

        /// <summary>
        /// Starts at DefaultScale, which is 4 unless ForcedScale overrides it.
        /// </summary>
        public Renderer(Microsoft.Xna.Framework.Game game, WindowDisplayMode startDisplayMode) : this(game, startDisplayMode, Renderer.DefaultScale)
        {

        }

        /// <summary>
        /// Creating the GraphicsDeviceManager here only configures it. GraphicsDevice stays
        /// unavailable until the game creates the device, so device work waits for Init. Exclusive
        /// fullscreen is the only start mode that sets IsFullScreen.
        /// </summary>
        public Renderer(Microsoft.Xna.Framework.Game game, WindowDisplayMode startDisplayMode, float startScale)
        {
            _game = game;

            _graphics = new GraphicsDeviceManager(game);
            // The handler forces PreserveContents on the presentation parameters each time device
            // settings are prepared.
            _graphics.PreparingDeviceSettings += GFXManPreparingDeviceSettings;

            _graphics.IsFullScreen = (startDisplayMode == WindowDisplayMode.ExclusiveFullscreen);

            _graphics.PreferMultiSampling = false;

            // Both scales start equal, so leaving fullscreen later restores the starting scale.
            WindowedGameScale = startScale;
            GameScale = startScale;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return _graphics.GraphicsDevice; }
        }

        /// <summary>
        /// The viewport built by SetViewport (FixedSize outside editor mode), not the device's live
        /// viewport.
        /// </summary>
        public Viewport DeviceViewport
        {
            get { return _defaultViewport; }
        }

        /// <summary>
        /// Index returned by AddGameFont in InitFonts; it is 0 until then.
        /// </summary>
        public int DebugFontID
        {
            get { return _debugFont; }
        }

        /// <summary>
        /// Edge pannning color, mouse over, so forth
        /// </summary>
        public Color? ForcedTint { get; set; } = null;

        /// <summary>
        /// CurrentPos, CurrentDepthEnabled, CurrentViewport, CurrentScale and CurrentEffect are
        /// written by Begin and survive End. This lets PushCurrentState snapshot them for Pop.
        /// </summary>
        public Vector2 CurrentPos { get; private set; }

        public bool CurrentDepthEnabled { get; private set; }

        public Viewport CurrentViewport { get; private set; }

        /// <summary>
        /// Changed only through SetRenderTarget. Null means the back buffer, and that case enables
        /// Flip and disables the aspect correction in GetRenderMatrix.
        /// </summary>
        public RenderTarget2D CurrentRenderTarget { get; private set; }

        public Effect CurrentEffect { get; private set; }

        /// <summary>
        /// Set by the IShader overload of Begin and cleared by End. Pop uses a non-null value to
        /// reapply the shader with its saved data.
        /// </summary>
        public IShader CurrentShader { get; private set; } = null;

        public IShaderData CurrentShaderData { get; private set; } = null;

        public IFontShader CurrentFontShader { get; set; } = null;

        public IFontShaderData CurrentFontShaderData { get; set; } = null;

        public RenderPriorityManager PriorityManager
        {
            get { return _priorityManager; }
        }

        public ButtonRender ButtonRender
        {
            get { return _buttonRender; }
        }

        public SimpleShader SimpleShader
        {
            get { return _simpleShader; }
        }

        public IndexedShader IndexedShader
        {
            get { return _indexedShader; }
        }

        public GradientFontShader GradientFontShader
        {
            get { return _gradientFontShader; }
        }

        public InnerOutlineFontShader InnerOutlineFontShader
        {
            get { return _innerOutlineFontShader; }
        }

        public InnerGlowFontShader InnerGlowFontShader
        {
            get { return _innerGlowFontShader; }
        }

        public FontManager FontManager
        {
            get { return _fontManager; }
        }

        private Color? _forcedTextColor = null;

        /// <summary>
        /// Written by DrawText and DrawTextAligned. When ForcedTextColor applies, it holds the
        /// forced colour.
        /// </summary>
        public Color LastDrawTextColor { get; set; }

        /// <summary>
        /// Added to destinations in DrawTexture, DrawLine and DrawBox (truncated to int in
        /// DrawBox), and so to every shape built on them. DrawText does not read it.
        /// </summary>
        public Vector2 Offset { get; set; } = Vector2.Zero;

        public static float DefaultScale
        {
            // Zero means not forced. Example: ForcedScale 2 gives 2, and ForcedScale 0 gives 4.
            get { return (ForcedScale == 0f) ? 4.0f : ForcedScale; }
        }

        // Used by PlayMobile to override default when loading assets
        static public float ForcedScale { get; set; } = 0f;

        /// <summary>
        /// Editor does not need these, but may not be overridden
        /// </summary>
        public float TotalScale
        {
            // Example: BaseScale 1, GameScale 4 and DeviceScale 1.333 give 5.333.
            get { return BaseScale * GameScale * DeviceScale; }
        }

        // Virtual cursor movement interface
        public Vector2 Position { get; set; } = Vector2.Zero;

        /// <summary>
        /// Degrees. CalculateRenderMatrix rotates the whole batch by it around the viewport centre.
        /// </summary>
        public float Angle { get; set; } = 0f;

        public bool HasTouch { get; set; } = false;

        /// <summary>
        /// Read by Begin to mirror the projection, and only when drawing to the back buffer.
        /// </summary>
        public bool Flip { get; set; } = false;

        /// <summary>
        /// Used by Begin when clear is requested. Push snapshots it and Pop restores it.
        /// </summary>
        public Color ClearColor { get; set; }

        /// <summary>
        /// Used in writing when rendering to targets
        /// </summary>
        public Color? ForcedTextColor
        {
            get { return _forcedTextColor; }
            set { _forcedTextColor = value; }
        }

        //
        public SpriteBatch SpriteBatch
        {
            get { return _spriteBatch; }
        }

        public GraphicsDeviceManager GraphicsMgr { get { return _graphics; } }

        public Vector2 ScreenSize
        {
            get
            {
                // The configured game resolution, not the back-buffer or window size.
                return global::CalteRia.Data.EngineSettings.Singleton.GameResolution;
            }
        }

        public bool VSync
        {
            get { return true; }
            set {}
        }

        public WindowDisplayMode DisplayMode
        {
            get
            {
                // Only IsFullScreen is consulted, so any mode other than exclusive fullscreen
                // reads back as Windowed.
                if (GraphicsMgr == null)
                    return WindowDisplayMode.Windowed;

                return (GraphicsMgr.IsFullScreen) ? WindowDisplayMode.ExclusiveFullscreen : WindowDisplayMode.Windowed;
            }
            set
            {
                // Nothing happens when the mode is unchanged or there is no device manager.
                if (GraphicsMgr != null && DisplayMode != value)
                {
                    // Any non-windowed value counts as fullscreen here, but only
                    // ExclusiveFullscreen sets IsFullScreen on the manager.
                    _goingFullscreen = (value != WindowDisplayMode.Windowed);

                    GraphicsMgr.IsFullScreen = (value == WindowDisplayMode.ExclusiveFullscreen);

                    // Returning to a window reuses the scale saved for windowed play before the
                    // back buffer and render targets are rebuilt.
                    if (!_goingFullscreen)
                    {
                        GameScale = WindowedGameScale;
                    }

                    SetBackBuffer();

                    if (!_goingFullscreen)
                        WindowedGameScale = GameScale;

                    // Rebuilds the default viewport and its projection after SetBackBuffer has
                    // changed the device.
                    SetViewport();
                }
            }
        }

        /// <summary>
        /// DO NOT MODIFY BITCHES
        /// </summary>
        public Vector2 DeviceResolution
        {
            // The preferred sizes, which SetBackBuffer sets to the desktop display size.
            get { return new Vector2(GraphicsMgr.PreferredBackBufferWidth, GraphicsMgr.PreferredBackBufferHeight); }
        }

        public Texture2D PixelTexture
        {
            get { return _pixel; }
        }

        public Texture2D CircleTexture
        {
            get { return _circle; }
        }

        /// <summary>
        /// Return the singleton Renderer
        /// </summary>
        public static Renderer Singleton
        {
            get { return _instance; }
        }

        /// <summary>
        /// Retrieve the loading progress of the missing font data.
        /// </summary>
        public float LoadingFontProgress
        {
            get { return _fontManager.LoadingProgress; }
        }

        /// <summary>
        /// Only the first call builds the instance; later calls return it and ignore their
        /// arguments. The public constructors do not set the singleton.
        /// </summary>
        public static Renderer CreateSingleton(Microsoft.Xna.Framework.Game game, WindowDisplayMode startDisplayMode, float startScale)
        {
            if (_instance == null)
            {
                _instance = new Renderer(game, startDisplayMode, startScale);
            }

            return _instance;
        }

        /// <summary>
        /// Get the render matrix for the given viewport.
        /// Note: The matrix is flipped.
        /// </summary>
        public Matrix GetViewportProjection(Viewport viewport)
        {
            Matrix proj;
            // Left 0, right width, bottom height and top 0 give pixel coordinates with y pointing
            // down: (0,0) maps to clip (-1,1) and (width,height) maps to (1,-1).
            proj = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            // With near 0 and far 1 the library puts -1 here; forcing 1 keeps the sign of z.
            proj.M33 = 1f;

            return proj;
        }

        /// <summary>
        /// Needs the graphics device, so it runs after the game has created it. Outside editor mode
        /// it creates the SimpleShader that LoadAssets later reloads, so Init must come before
        /// LoadAssets there.
        /// </summary>
        public virtual void Init()
        {
            CreatePixelTexture();

            // Keeps back-buffer contents when render targets are switched, matching
            // GFXManPreparingDeviceSettings.
            GraphicsDevice.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;

            // For screen textures (like the fog) 
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            // Attempt to use < full screen resolution
            _goingFullscreen = (DisplayMode != WindowDisplayMode.Windowed);

            // Runs with the fullscreen flag derived from the mode chosen at construction.
            SetBackBuffer();

            ContextManager.Singleton.UseGlobalContentManager = true;

            try
            {
            }
            catch (Exception)
            {
                if (ContextManager.Singleton.EditorMode == false)
                    throw;
            }

            ContextManager.Singleton.UseGlobalContentManager = false;

            // In editor mode no shader is created, and GetDefaultEffect falls back to the
            // alpha-test effect or to none.
            if (ContextManager.Singleton.EditorMode == false)
            {
                _simpleShader = new SimpleShader("Shaders\\SimpleShaderEffect");

                // The shader content loads through the global content manager. The flag is then
                // reset so later loads use the normal one.
                ContextManager.Singleton.UseGlobalContentManager = true;
                _simpleShader.Load();
                ContextManager.Singleton.UseGlobalContentManager = false;
            }
        }

        /// <summary>
        /// Last call
        /// </summary>
        public void LateInit()
        {
            // Rebuilds the back buffer and targets once more, then installs the FixedSize default
            // viewport and its projection.
            SetBackBuffer();                 
            SetViewport();

            // Support multiple sampler states
            GraphicsDevice.SamplerStates[1] = SamplerState.PointClamp;

            //
            _defaultProjection = GetViewportProjection(GraphicsDevice.Viewport);
            // SetViewport has just set the device viewport to the default one, so this is the same
            // projection; CurrentProjection starts from it.
            CurrentProjection = _defaultProjection;
        }

        /// <summary>
        /// Load all the Renderer assets.
        /// </summary>
        public void LoadAssets()
        {
            // Reloads the pixel and circle textures, as Init does.
            CreatePixelTexture();

            _buttonRender.Init();

            _priorityManager.Init();

            // The indexed and font shaders exist only outside editor mode; in the editor their
            // properties stay null.
            if (ContextManager.Singleton.EditorMode == false)
            {
                _indexedShader = new IndexedShader("Shaders\\IndexedEffect");

                _gradientFontShader = new GradientFontShader("Shaders\\GradientFontEffect");

                _innerOutlineFontShader = new InnerOutlineFontShader("Shaders\\InnerOutlineFontEffect");

                _innerGlowFontShader = new InnerGlowFontShader("Shaders\\InnerGlowFontEffect");

                //
                ContextManager.Singleton.UseGlobalContentManager = true;

                // _simpleShader is created in Init, so this reload needs Init to have run first.
                _simpleShader.Load();

                _indexedShader.Load();

                _gradientFontShader.Load();

                _innerOutlineFontShader.Load();

                _innerGlowFontShader.Load();

                ContextManager.Singleton.UseGlobalContentManager = false;
            }

            try
            {
                // Prepare the static alpha test effect
                _alphaTestFX = new AlphaTestEffect(GraphicsDevice);

                _alphaTestFX.VertexColorEnabled = true;
                _alphaTestFX.DiffuseColor = Color.White.ToVector3();

                // Greater-than with reference 0 keeps every pixel with any alpha and discards
                // fully transparent ones. Discarded pixels write neither colour nor depth.
                _alphaTestFX.AlphaFunction = CompareFunction.Greater;
                _alphaTestFX.ReferenceAlpha = 0;

                // 
                _alphaTestFX.World = Matrix.Identity;
                _alphaTestFX.View = Matrix.Identity;
                // Takes whatever _defaultProjection holds at this point. SetRenderTarget with a
                // projection replaces it later, and ApplyRenderMatrix changes only World.
                _alphaTestFX.Projection = _defaultProjection;
            }
            catch (Exception) { /* Can happen if GraphicsDevice is not available */ }
        }

        /// <summary>
        /// Load all fonts from the given filename.
        /// </summary>
        /// <param name="fontListPath">Filepath to bmFonts listing file.</param>
        public void InitFonts(string fontListPath)
        {
            // Registers the listed fonts, then adds the debug font and keeps its index for
            // DebugFontID.
            _fontManager.InitFonts(fontListPath);
            _debugFont = _fontManager.AddGameFont("Fonts\\DebugSettings");
        }

        /// <summary>
        /// Start the font manager loader.
        /// </summary>
        /// <returns>True if there are fonts to load. Otherwise false.</returns>
        public bool LoadFonts()
        {
            return _fontManager.LoadFonts();
        }

        /// <summary>
        /// Update the renderer.
        /// </summary>
        /// <param name="deltaTime"></param>
        public virtual void Tick(float deltaTime)
        {
            if (_game != null)
            {
                // The system cursor shows when no custom cursor is set and the mouse should be
                // visible, or whenever the game window is inactive.
                bool val = (_mouseCursor == null && IsMouseVisible) || !_game.IsActive;

                // Written only when the value changes.
                if (_game.IsMouseVisible != val)
                    _game.IsMouseVisible = val;

                if (_mouseCursor != null)
                    _mouseCursor.Tick(deltaTime);

                // Advances touch-button rendering with the same frame time.
                if (_buttonRender != null)
                    _buttonRender.Tick(deltaTime);
            }
        }

        /// <summary>
        /// Last call
        /// </summary>
        public virtual void Uninit()
        {
            // Bye
        }

        //
        // See: CalculateRenderMatrix
        //
        private Matrix CalculateRenderMatrix(Vector2 pos, float scaleX, float scaleY)
        {
            // Builds the batch transform. Scaling and rotation pivot on the viewport centre, and
            // the final position is snapped to whole units before scaling.
            Matrix renderMatrix = Matrix.Identity;
            float angleRadian = ParisMath.DegreeToRadian(Angle);

            Vector2 screenRr = ScreenSize;
            // Before the device has a sized viewport, the game resolution is used as the screen
            // size.
            if (GraphicsDevice.Viewport.Width > 0)
            {
                screenRr = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            }

            Vector2 halfscreenRr = screenRr / 2;

            // Example: viewport 1920x1080, Position zero, pos (10.7, 0), scale 2. Half is
            // (960,540), truncation gives (970,540), and times 2 gives (1940,1080). Vertex (0,0)
            // then maps to (-960,-540)*2 + (1940,1080) = (20,0), so the fraction .7 is dropped.
            pos = new Vector2((float)Math.Truncate(Position.X + pos.X + halfscreenRr.X) * scaleX,
                           (float)Math.Truncate(Position.Y + pos.Y + halfscreenRr.Y) * scaleY);

            Vector2 scale = new Vector2(scaleX, scaleY);

            // The matrices apply left to right: move the centre to the origin, scale, rotate by
            // Angle, then move to the snapped position.
            renderMatrix *= Matrix.CreateTranslation(-halfscreenRr.X, -halfscreenRr.Y, 0);
            renderMatrix *= Matrix.CreateScale(new Vector3(scale.X, scale.Y, 1));
            renderMatrix *= Matrix.CreateRotationZ(angleRadian);
            renderMatrix *= Matrix.CreateTranslation(pos.X, pos.Y, 0);

            return renderMatrix;
        }

        /// <summary>
        /// Get the current render matrix.
        /// </summary>
        public Matrix GetRenderMatrix()
        {
            return GetRenderMatrix(Vector2.Zero, GameScale);
        }

        /// <summary>
        /// Get the render matrix for the given position and scale.
        /// </summary>
        public Matrix GetRenderMatrix(Vector2 position, float scale)
        {
            float aspectRatio = 1f;

            // Aspect correction applies only in fullscreen, only while a render target is bound,
            // and only when scale is not 1.
            if (DisplayMode != WindowDisplayMode.Windowed && CurrentRenderTarget != null)
            {
                if (scale != 1f) // Do the hack only for supersampling
                {
                    float gameAspect = EngineSettings.Singleton.GameResolution.X / EngineSettings.Singleton.GameResolution.Y;
                    float screenAspect = GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height;

                    // Example: a 1920x1080 game (1.778) on a 1920x1200 viewport (1.6) gives 1.111.
                    // The Y scale becomes scale times 1.111 and X keeps the plain scale.
                    aspectRatio = gameAspect / screenAspect;
                }
            }

            return CalculateRenderMatrix(position, scale, scale * aspectRatio);
        }

        private Effect GetDefaultEffect(bool depthEnabled)
        {
            // In editor mode a depth-enabled batch uses the alpha-test effect and any other batch
            // uses no effect (SpriteBatch's own). Otherwise the simple shader's effect is always
            // used.
            if (ContextManager.Singleton.EditorMode)
            {
                return (depthEnabled ? _alphaTestFX : (Effect)null);
            }

            return _simpleShader.Effect;
        }

        private void ApplyRenderMatrix(Effect effect, Matrix renderMatrix, Matrix projectionMatrix)
        {
            if (effect != null)
            {
                // The alpha-test effect keeps its own View and Projection, so only World changes
                // here.
                if (effect == _alphaTestFX)
                {
                    _alphaTestFX.World = renderMatrix;
                }
                else
                {
                    try
                    {
                        // Custom effects take one combined matrix. With the library's row-vector
                        // order, renderMatrix applies before the projection.
                        Matrix worldViewProj = renderMatrix * projectionMatrix;

                        // Any exception from the parameter lookup or SetValue is caught and
                        // ignored, so the effect keeps its previous matrix.
                        effect.Parameters["WorldViewProj"].SetValue(worldViewProj);
                    }
                    catch (Exception) { /* Can happen if GraphicsDevice is not available */ }
                }
            }
        }

        /// <summary>
        /// Start rendering
        /// </summary>
        /// <param name="clear"></param>
        /// <param name="pos"></param>
        public void Begin(bool clear, Vector2 pos)
        {
            // INVALID_VIEWPORT has width 0, which the main Begin treats as "use the default
            // viewport".
            Begin(clear, pos, INVALID_VIEWPORT, GameScale, false);
        }

        /// <summary>
        /// Start rendering with an effect override.
        /// </summary>
        public void Begin(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled = false)
        {
            // A null effect makes the main Begin choose GetDefaultEffect.
            Begin(clear, pos, viewport, scale, depthEnabled, null);
        }

        /// <summary>
        /// Start rendering with an effect override.
        /// </summary>
        public void Begin(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, IShader shader, IShaderData shaderData)
        {
            if (shader != null)
            {
                // The shader data is applied before the batch opens and recorded so that Pop can
                // reapply the same data.
                shader.ApplyData(this, shaderData);

                CurrentShader = shader;
                CurrentShaderData = shaderData;
            }

            Begin(clear, pos, viewport, scale, depthEnabled, (shader != null) ? shader.Effect : null);
        }

        //
        /// <summary>
        /// Start rendering with an effect override.
        /// </summary>
        public void Begin(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, Effect effect)
        {
            // These values outlive End and are what PushCurrentState saves.
            CurrentDepthEnabled = depthEnabled;
            CurrentScale = scale;
            CurrentEffect = effect;

            if (clear)
            {
                GraphicsDevice.Clear(ClearColor);
            }

            // Width 0 means no viewport was given. The default viewport is used once SetViewport
            // has built a non-empty one; otherwise the device keeps its current viewport.
            if (viewport.Width == 0)
            {
                if (_defaultViewport.Width > 0)
                    GraphicsDevice.Viewport = _defaultViewport;
            }
            else
                GraphicsDevice.Viewport = viewport;

            // Read back from the device, so it reflects the viewport actually in use.
            CurrentViewport = GraphicsDevice.Viewport;
            CurrentPos = pos;

            Matrix renderMatrix = GetRenderMatrix(CurrentPos, scale);

            if (effect == null)
                effect = GetDefaultEffect(depthEnabled);

            // A local copy, so the flip below never changes CurrentProjection.
            Matrix projectionMatrix = CurrentProjection;

            // Needed for Windows/OpenGL
            if (Flip && CurrentRenderTarget == null)
                projectionMatrix *= MATRIX_SCALE_FLIPPED;

            // The effect receives renderMatrix times the projection, and the same renderMatrix
            // also goes to SpriteBatch as its transform.
            ApplyRenderMatrix(effect, renderMatrix, projectionMatrix);

            // Deferred sorting draws in call order at End. Defaults are alpha blending and
            // point-clamp sampling unless the forced states are set, and depth testing is on only
            // when depthEnabled.
            _spriteBatch.Begin(
                SpriteSortMode.Deferred,
                ForcedBlendState == null ? BlendState.AlphaBlend : ForcedBlendState,
                ForcedSamplerState == null ? SamplerState.PointClamp : ForcedSamplerState,
                (depthEnabled) ? DepthStencilState.Default : DepthStencilState.None,
                GraphicsDevice.RasterizerState,
                effect,
                renderMatrix);

            _calledBegin = true;
        }

        //
        // See: BeginWrap
        //
        private void BeginWrap(bool useCurrentPos = false)
        {
            // Point-wrap sampling for repeating textures, using the default projection. Unlike
            // Begin it updates none of the Current* values, so a Pop after PushWrap restores
            // exactly what PushWrap saved.
            Effect effect = GetDefaultEffect(false);

            Matrix renderMatrix;
            
            if (useCurrentPos)
            {
                // With useCurrentPos the batch sits at CurrentPos with scale 1; otherwise it sits
                // at the origin with GameScale.
                renderMatrix = GetRenderMatrix(CurrentPos, 1f);
            }
            else
            {
                renderMatrix = GetRenderMatrix();
            }

            ApplyRenderMatrix(effect, renderMatrix, _defaultProjection);

            _spriteBatch.Begin(
                SpriteSortMode.Deferred,
                ForcedBlendState == null ? BlendState.AlphaBlend : ForcedBlendState, 
                ForcedSamplerState == null ? SamplerState.PointWrap : ForcedSamplerState, 
                DepthStencilState.None,
                GraphicsDevice.RasterizerState,
                effect,
                renderMatrix);

            _calledBegin = true;
        }

        /// <summary>
        /// End rendering
        /// </summary>
        public void End()
        {
            // SpriteBatch throws when End is called without a matching Begin, so every End must
            // pair with a Begin.
            _spriteBatch.End();
            _calledBegin = false;

            // Shader and effect are cleared, but position, viewport, scale and target remain for
            // the next snapshot.
            CurrentShader = null;
            CurrentShaderData = null;
            CurrentEffect = null;

            // Restores sampler slot 1 to point clamp after every batch, as LateInit first set it.
            GraphicsDevice.SamplerStates[1] = SamplerState.PointClamp;
        }

        public void PushCurrentState(bool begin)
        {
            // Snapshot of everything Pop needs. The begin flag records whether a batch was open,
            // so Pop reopens one only in that case.
            _renderStateStack.Add(new RenderState
            {
                Begin = begin,
                Pos = CurrentPos,
                DepthEnabled = CurrentDepthEnabled,
                ClearColor = ClearColor,
                Viewport = CurrentViewport,
                Projection = CurrentProjection,
                Scale = CurrentScale,
                RenderTarget = CurrentRenderTarget,
                Effect = CurrentEffect,
                Shader = CurrentShader,
                ShaderData = CurrentShaderData
            });
        }

        //
        // See: Push
        //
        private void Push()
        {
            // SpriteBatch rejects a second Begin while one is open, so the open batch is ended
            // after its state has been saved.
            PushCurrentState(_calledBegin);
            
            if (_calledBegin)
            {
                End();
            }
        }

        /// <summary>
        /// A later Pop ends the wrap batch and returns to the saved state.
        /// </summary>
        public void PushWrap(bool useCurrentPos = false)
        {
            Push();

            BeginWrap(useCurrentPos);
        }

        /// <summary>
        /// Start a new rendering state based of the defaults
        /// </summary>
        public void PushDefault(bool clear, Vector2 pos)
        {
            Push();

            // Renders into FixedTarget with the default projection. Pop restores the previous
            // target and its projection.
            SetRenderTarget(_defaultTarget, _defaultProjection);

            // Scale 1 on the FixedSize default viewport.
            Begin(clear, pos, _defaultViewport, 1f);
        }

        /// <summary>
        /// Start a new rendering state.
        /// </summary>
        public void Push(bool clear, Vector2 pos)
        {
            Push();
            // Keeps the current render target and projection, and begins at the new position with
            // GameScale and the default viewport.
            Begin(clear, pos);
        }

        /// <summary>
        /// Start a new rendering state with different destination.
        /// </summary>
        public void Push(bool clear, Vector2 pos, RenderTarget2D target, Matrix? targetProjection)
        {
            Push();

            // A null projection leaves CurrentProjection as it is.
            SetRenderTarget(target, targetProjection);
            Begin(clear, pos);
        }

        /// <summary>
        /// Start a new rendering state with a viewport override.
        /// </summary>
        public void Push(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled = false)
        {
            Push();
            Begin(clear, pos, viewport, scale, depthEnabled);
        }

        /// <summary>
        /// Start a new rendering state with a viewport override.
        /// </summary>
        /// <summary>
        /// Start a new rendering state like the current one, drawn through a shader.
        /// </summary>
        public void Push(IShader shader, IShaderData shaderData)
        {
            // Same position, viewport, scale and depth setting as the current state, without
            // clearing, but drawn through the given shader.
            Push(false, CurrentPos, CurrentViewport, CurrentScale, CurrentDepthEnabled, shader, shaderData);
        }

        public void Push(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, IShader shader, IShaderData shaderData)
        {
            Push();
            Begin(clear, pos, viewport, scale, depthEnabled, shader, shaderData);
        }

        /// <summary>
        /// Start a new rendering state with a viewport override.
        /// </summary>
        public void Push(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, Effect effect)
        {
            Push();
            Begin(clear, pos, viewport, scale, depthEnabled, effect);
        }

        /// <summary>
        /// Start a new rendering state over a render target
        /// </summary>
        public void Push(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, RenderTarget2D target, Matrix? targetProjection, IShader shader = null, IShaderData shaderData = null)
        {
            Push();
            SetRenderTarget(target, targetProjection);

            Begin(clear, pos, viewport, scale, depthEnabled, shader, shaderData);
        }

        /// <summary>
        /// Start a new rendering state over a render target
        /// </summary>
        public void Push(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, RenderTarget2D target, Matrix? targetProjection, Effect effect)
        {
            Push();
            SetRenderTarget(target, targetProjection);
            
            Begin(clear, pos, viewport, scale, depthEnabled, effect);
        }

        /// <summary>
        /// Pop the rendering state to go back
        /// </summary>
        public void Pop()
        {
            // With an empty stack Pop does nothing, and does not even end the batch.
            if (_renderStateStack.Count > 0)
            {
                var oldState = _renderStateStack[_renderStateStack.Count - 1];
                _renderStateStack.RemoveAt(_renderStateStack.Count - 1);

                bool changedRenderTarget = (oldState.RenderTarget != CurrentRenderTarget);

                // Ends unconditionally, so every Pop must follow a Push variant that opened a
                // batch.
                End();

                // Restores the saved target and the projection saved with it, even when the target
                // did not change.
                SetRenderTarget(oldState.RenderTarget, oldState.Projection);

                ClearColor = oldState.ClearColor;
                
                // Reopened without clearing, so content drawn before the Push survives. A state
                // saved with no open batch stays closed.
                if (oldState.Begin)
                {
                    // The shader path runs ApplyData again with the saved data before reopening.
                    if (oldState.Shader != null)
                    {
                        // Shader with shader data
                        Begin(false, oldState.Pos, oldState.Viewport, oldState.Scale, oldState.DepthEnabled, oldState.Shader, oldState.ShaderData);
                    }
                    else
                    {
                        Begin(false, oldState.Pos, oldState.Viewport, oldState.Scale, oldState.DepthEnabled, oldState.Effect);
                    }
                }
            }
        }

        /// <summary>
        /// Set the current render target.
        /// Null for default render target
        /// </summary>
        public void SetRenderTarget(RenderTarget2D renderTarget, Matrix? projection = null)
        {
            try
            {
                // If the device call throws, CurrentRenderTarget and the projection keep their
                // previous values.
                GraphicsDevice.SetRenderTarget(renderTarget);
                CurrentRenderTarget = renderTarget;

                if (projection != null)
                {
                    var setProj = (Matrix)projection;

                    if (_alphaTestFX != null)
                    {
                        // Keeps the alpha-test effect's projection in step with the new target.
                        _alphaTestFX.Projection = setProj;
                    }

                    CurrentProjection = setProj;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set the mouse cursor to use.
        /// </summary>
        public void SetCursorPath(string filename)
        {
            // One cursor object is reused; later calls only change its animation path.
            if (_mouseCursor == null)
                _mouseCursor = new AnimatedObject2d();

            _mouseCursor.AnimationSetPath = filename;
        }

        /// <summary>
        /// Render the mouse cursor.
        /// </summary>
        public void RenderCursor()
        {
            // Draws only when a real mouse exists, menus allow the mouse, the stored visibility
            // flag is set and a cursor exists. The cursor goes into the open batch at the current
            // mouse position.
            if ((HasNoMouse == false) && EngineSettings.Singleton.MenuAllowMouse && (_mouseVisible) && (_mouseCursor != null))
            {
                _mouseCursor.SetPosition(InputManagerBase.Singleton.GetMousePosition());
                _mouseCursor.Render();
            }
        }

        /// <summary>
        /// Create the internal pixel texture.
        /// Texture is a single white pixel
        /// </summary>
        public void CreatePixelTexture()
        {
            // Both load through ContextManager; the circle texture is exposed as CircleTexture.
            _pixel  = ContextManager.Singleton.LoadContent<Texture2D>("Global\\pixel");
            _circle = ContextManager.Singleton.LoadContent<Texture2D>("Global\\Circle");
        }

        public void DrawTexture(Texture2D texture, Vector2 sourceTopLeftCorner, Vector2 sourceSize, Vector2 destTopLeftCorner, Vector2 destSize, Color color, float priority = 0f)
        {
            DrawTexture(texture, sourceTopLeftCorner, sourceSize, destTopLeftCorner, destSize, 0f, Vector2.Zero, SpriteEffects.None, color, priority);
        }
        
        public void DrawTexture(
            Texture2D texture,
            Vector2 sourceTopLeftCorner,
            Vector2 sourceSize,
            Vector2 destTopLeftCorner,
            Vector2 destSize,
            float rotation,
            Vector2 origin,
            SpriteEffects effects,
            Color color, float priority)
        {
            if (texture == null)
                return;

            // 
            Vector2 src = sourceTopLeftCorner;
            // A zero source size means the whole texture.
            if (sourceSize == Vector2.Zero)
            {
                sourceSize.X = texture.Width;
                sourceSize.Y = texture.Height;
            }

            // Offset shifts every destination, and a zero destination size means the texture's own
            // size.
            Vector2 dst = destTopLeftCorner + Offset;
            if (destSize == Vector2.Zero)
            {
                destSize.X = texture.Width;
                destSize.Y = texture.Height;
            }
            
            Color c = color;
            if (ForcedTint != null)
            {
                Color fT = (Color)ForcedTint;
                // ForcedTint replaces red, green and blue but keeps the caller's alpha.
                c = new Color(fT.R, fT.G, fT.B, c.A);
            }

            // Fully transparent draws are skipped. Otherwise the colour is multiplied by A/255,
            // which scales every channel, so white at A=128 gets red, green and blue of about 128.
            float alpha = (float)c.A / 255;

            if (alpha == 0)
                return;
            else if (alpha != 1d)
                c *= alpha;

            // The destination position is rounded to whole pixels, while source coordinates and
            // all sizes are truncated by the int casts.
            _spriteBatch.Draw(
                texture,
                new Rectangle((int)Math.Round(dst.X), (int)Math.Round(dst.Y), (int)destSize.X, (int)destSize.Y),
                new Rectangle((int)src.X, (int)src.Y, (int)sourceSize.X, (int)sourceSize.Y),
                c,
                rotation,
                origin,
                effects,
                priority);
        }

        /// <summary>
        /// Draw a texture
        /// </summary>
        public void DrawTexture(Texture2D texture, Rectangle sourceRect, Vector2 destTopLeftCorner, Vector2 origin, float rotation, float scale, SpriteEffects effects, Color color, float priority = 0f)
        {
            // Same null, tint and alpha handling as the rectangle overload, but it draws by
            // position and uniform scale, with no rounding.
            if (texture == null)
                return;

            Vector2 dst = destTopLeftCorner + Offset;
            
            Color c = color;
            if (ForcedTint != null)
            {
                Color fT = (Color)ForcedTint;
                c = new Color(fT.R, fT.G, fT.B, c.A);
            }

            float alpha = (float)c.A / 255;

            if (alpha == 0)
                return;
            else if (alpha != 1d)
                c *= alpha;

            _spriteBatch.Draw(
                texture,
                dst,
                sourceRect,
                c,
                rotation,
                origin,
                scale,
                effects,
                priority);
        }

        /// <summary>
        /// Tiles sourceRect across destRect, row by row, clipping the last tile of each row and the
        /// last row to the space left.
        /// </summary>
        public void DrawTextureWrapped(Texture2D texture, Rectangle sourceRect, Rectangle destRect, SpriteEffects effects, Color color, float priority)
        {
            if (texture == null)
                return;

            Vector2 destRemaining = ParisMath.Size(destRect);
            Vector2 sizePart;

            Vector2 drawDest = ParisMath.Origin2D(destRect);

            // Example: a 16x16 source into a 40x20 destination draws a first row of tiles 16, 16
            // and 8 wide, all 16 high, then a second row 4 high at y+16.
            while (destRemaining.Y > 0d)
            {
                while (destRemaining.X > 0f)
                {
                    sizePart = Vector2.Zero;
                    sizePart.X = Math.Min(sourceRect.Width, destRemaining.X);
                    sizePart.Y = Math.Min(sourceRect.Height, destRemaining.Y);

                    // Each tile starts at the source's top-left, so clipped edge tiles show the
                    // top-left part of the source.
                    DrawTexture(texture, ParisMath.Origin2D(sourceRect), sizePart, drawDest, sizePart, color, priority);
                    destRemaining.X -= sizePart.X;
                    drawDest.X += sizePart.X;
                }

                //
                // Row down
                //
                drawDest.X = destRect.X;
                // Rows advance by the full source height. The outer loop ends once the remaining
                // height is no longer positive.
                drawDest.Y += sourceRect.Height;

                destRemaining.X = destRect.Width;
                destRemaining.Y -= sourceRect.Height;
            }
        }

        public void DrawLine(Vector2 start, Vector2 end, Color color, float priority = 0)
        {
            DrawLine(start, end, 1, color, priority);
        }

        /// <summary>
        /// Draw a line between two points.
        /// </summary>
        public void DrawLine(Vector2 start, Vector2 end, int width, Color color, float priority = 0)
        {
            // Offset is added, then both ends are rounded to whole pixels before the length and
            // angle are taken.
            start += Offset;
            end += Offset;

            start.X = (float)global::System.Math.Round(start.X);
            start.Y = (float)global::System.Math.Round(start.Y);
            end.X = (float)global::System.Math.Round(end.X);
            end.Y = (float)global::System.Math.Round(end.Y);
            // Example: (0,0) to (3,4) gives length 5 and angle atan2(4,3), about 0.927 radians.
            int distance = (int)Vector2.Distance(start, end);
            float angle = (float)global::System.Math.Atan2((double)(end.Y - start.Y), (double)(end.X - start.X));

            if (_pixel != null)
            {
                // The pixel is stretched to length by width and rotated about its left edge.
                // Origin 0.5 is in source texels and centres the thickness on the start point.
                _spriteBatch.Draw(_pixel, new Rectangle((int)start.X, (int)start.Y, distance, width), null, color,
                                 angle, new Vector2(0, 0.5f), SpriteEffects.None, priority);
            }
        }

        public void DrawBresenhamLine(Vector2 start, Vector2 end, Color color, float priority = 0f)
        {
            DrawBresenhamLine(start, end, 1, color, priority);
        }

        /// <summary>
        /// Draw a line between two points using Bresenham's
        /// </summary>
        public void DrawBresenhamLine(Vector2 start, Vector2 end, int width, Color color, float priority = 0f)
        {
            //
            // Origin
            //
            int x1 = (int)(start.X + 0.5f);
            // Adding 0.5 and truncating rounds non-negative coordinates to the nearest pixel.
            int y1 = (int)(start.Y + 0.5f);

            //
            // Destination
            //
            int x2 = (int)(end.X + 0.5f);
            int y2 = (int)(end.Y + 0.5f);

            int dx = global::System.Math.Abs(x2 - x1);
            int dy = global::System.Math.Abs(y2 - y1);

            // Determine the direction of travel
            int dxSign = global::System.Math.Sign(x2 - x1);
            int dySign = global::System.Math.Sign(y2 - y1);

            int e1, e2;
            int incEast, incNorthEast;
            int incNorthEast2, incEast2;

            // Two octants (horiztonal | vertical)
            if (dx > dy)
            {
                // x-major case: e1 and its increments stay 0, so x steps on every pass while e2
                // decides when y steps.
                e1 = 0;
                incEast2 = 0;
                incEast = 0;

                e2 = (dy * 2) - dx;
                incNorthEast = dy * 2;

                incNorthEast2 = (dy - dx) * 2;
            }
            else
            {
                // y-major or exact diagonal case: e2 and its increments stay 0, so y steps on
                // every pass while e1 decides when x steps.
                e2 = 0;
                incNorthEast2 = 0;
                incNorthEast = 0;

                e1 = (dx * 2) - dy;
                incEast = dx * 2;

                incEast2 = (dx - dy) * 2;
            }


            // Calculate all points
            while ((incEast2 != 0 || x1 != x2) && (incNorthEast2 != 0 || y1 != y2))
            {
                // The zeroed increment of the minor axis keeps its loop clause true, so only the
                // stepping axis reaching its end stops the loop. Identical start and end points
                // draw nothing.
                if (e1 < 0)
                {
                    e1 += incEast;
                }
                else
                {
                    x1 += dxSign;
                    e1 += incEast2;
                }

                if (e2 < 0)
                {
                    e2 += incNorthEast;
                }
                else
                {
                    y1 += dySign;
                    e2 += incNorthEast2;
                }

                // The start pixel itself is not drawn. Example: (0,0) to (4,2) draws boxes at
                // (1,1), (2,1), (3,2) and (4,2). Each box is width pixels square, shifted by
                // width/2 in integers, so width 1 sits exactly on the point.
                DrawBox(new Rectangle(x1 - width / 2, y1 - width / 2, width, width), color, priority);
            }
        }

        /// <summary>
        /// Draw a rectangle.
        /// 
        /// Assume rect start left (-) 
        /// </summary>
        public void DrawBox(Rectangle box, Color color, float priority = 0)
        {
            if (_pixel != null)
            {
                // Offset is truncated to int before it is added.
                box.X += (int)Offset.X;
                box.Y += (int)Offset.Y;

                _spriteBatch.Draw(_pixel, box, null, color, 0, Vector2.Zero, SpriteEffects.None, priority);
            }
        }

        public void DrawDot(Vector2 pos, Color color, float priority = 0)
        {
            DrawDot(pos, 1, color, priority);
        }

        public void DrawDot(Vector2 pos, int thickness, Color color, float priority = 0)
        {
            // A square of side 2 times thickness around the truncated point. Thickness 1 at (5,5)
            // covers pixels (4,4) to (5,5).
            DrawBox(new Rectangle((int)pos.X - thickness, (int)pos.Y - thickness, thickness * 2, thickness * 2), color, priority);
        }

        /// <summary>
        /// Draw a triangle, assume it's convex
        /// </summary>
        public void DrawTriangle(Vector2 p1, Vector2 p2, Vector2 p3, Color color, float priority = 0f, bool bresenhamlines = false)
        {
            if (bresenhamlines)
            {
                DrawBresenhamLine(p1, p2, 1, color, priority);
                DrawBresenhamLine(p2, p3, 1, color, priority);
                DrawBresenhamLine(p3, p1, 1, color, priority);
            }
            else
            {
                DrawLine(p1, p2, color, priority);
                DrawLine(p2, p3, color, priority);
                DrawLine(p3, p1, color, priority);
            }
        }

        public void DrawTriangle(List<Vector2> points, Color color, float priority = 0f)
        {
            // Reads only the first three points; a list with fewer than three throws on indexing.
            DrawTriangle(points[0], points[1], points[2], color, priority);
        }

        /// <summary>
        /// Draw a rectangle.
        /// </summary>
        public void DrawRectangle(Rectangle box, Color color, float priority = 0f, bool bresenhamlines = false)
        {
            // IsEmpty is true only for the all-zero rectangle, so a zero-size box at any other
            // position still draws its edges.
            if (box.IsEmpty == true) return;

            if (bresenhamlines == true)
            {
                // Edges run clockwise from the top-left, with the right and bottom edges at
                // X+Width and Y+Height.
                DrawBresenhamLine(new Vector2(box.X, box.Y), new Vector2(box.X + box.Width, box.Y), 1, color, priority);
                DrawBresenhamLine(new Vector2(box.X + box.Width, box.Y), new Vector2(box.X + box.Width, box.Y + box.Height), 1, color, priority);
                DrawBresenhamLine(new Vector2(box.X + box.Width, box.Y + box.Height), new Vector2(box.X, box.Y + box.Height), 1, color, priority);
                DrawBresenhamLine(new Vector2(box.X, box.Y + box.Height), new Vector2(box.X, box.Y), 1, color, priority);
            }
            else
            {
                DrawLine(new Vector2(box.X, box.Y), new Vector2(box.X + box.Width, box.Y), color, priority);
                DrawLine(new Vector2(box.X + box.Width, box.Y), new Vector2(box.X + box.Width, box.Y + box.Height), color, priority);
                DrawLine(new Vector2(box.X + box.Width, box.Y + box.Height), new Vector2(box.X, box.Y + box.Height), color, priority);
                DrawLine(new Vector2(box.X, box.Y + box.Height), new Vector2(box.X, box.Y), color, priority);
            }
        }

        /// <summary>
        /// Draw a rectangle.
        /// </summary>
        public void DrawRectangle(Vector2 topLeft, Vector2 bottomRight, Color color, float priority = 0f)
        {
            // The corners are truncated to int before the width and height are taken.
            DrawRectangle(new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y)), color, 0f, false);
        }


        /// <summary>
        /// Draw text.
        /// </summary>
        public void DrawText(int fontIndex, Vector2 pos, string text, Color color, Color outline, float scale, float priority = 0f)
        {
            // Rounded to whole pixels; Offset is not applied to text.
            pos.X = (float)global::System.Math.Round(pos.X);
            pos.Y = (float)global::System.Math.Round(pos.Y);

            if (ForcedTextColor != null)
                color = (Color)ForcedTextColor;

            LastDrawTextColor = color;

            // The font manager receives the button renderer's current controller along with the
            // text.
            _fontManager.DrawText(pos, fontIndex, _buttonRender.CurrentController, text, color, outline, scale, priority);
        }

        //
        public void DrawText(int fontIndex, Vector2 pos, string text, Color color, Color outline)
        {
            DrawText(fontIndex, pos, text, color, outline, 1f, 0f);
        }

        public void DrawTextAligned(int fontIndex, Vector2 pos, string text, Color color, Color outline, Alignment alignment)
        {
            DrawTextAligned(fontIndex, pos, text, color, outline, alignment, 1f, 0f);
        }

        /// <summary>
        /// Breaks text into two lines near its middle. Example: "hello big world" (15 chars, half
        /// 7) collects "hello " and then "hello big ", trims that to "hello big", and returns
        /// "hello big\nworld".
        /// </summary>
        private string SplitText(string text)
        {
            string[] words = text.Split(' ');

            // A single word is cut at half its length: "abcdef" becomes "abc" and "def".
            if (words.Length == 1)
                words = new string[] { text.Substring(0, text.Length / 2), text.Substring(text.Length / 2) };

            int wordStrT = 0;
            int wordLength = text.Length / 2;
            string first = "";

            // Whole words are appended until the first line reaches half the text length, so the
            // break falls at the first word boundary at or after the midpoint.
            while (first.Length < wordLength)
            {
                first += words[wordStrT] + ' ';
                wordStrT++;
            }

            first = first.TrimEnd(' ');

            // If the first part took every word, the text comes back unchanged.
            if (first.Length == text.Length)
                return text;
            
            string second = string.Join(" ", words.Skip(wordStrT));
            List<string> splitsPlitsPLites = new List<string> { first, second };

            return string.Join('\n', splitsPlitsPLites);
        }

        public void DrawTextAligned(int fontIndex, Vector2 pos, string text, Color color, Color outline, Alignment alignment, float scale, float priority, bool keepInSafeFrame = false, float maxWidth = 0f)
        {
            LastDrawTextColor = color;

            Vector2 textSize = Vector2.Zero;
            // Measured only for Right, Centered or safe-frame clamping. Otherwise textSize stays
            // zero, and the maxWidth check below never splits.
            if (alignment > 0 || keepInSafeFrame)
            {
                textSize = MeasureString(fontIndex, text);
            }

            if (maxWidth > 0 && textSize.X > maxWidth)
            {
                // Text wider than maxWidth is split into two lines and measured again.
                text = SplitText(text);
                textSize = MeasureString(fontIndex, text);
            }

            if (alignment == Alignment.Centered)
            {
                // Centring subtracts half the width, rounded up, times scale: width 101 at scale 2
                // moves left by 102.
                pos.X -= ((float)global::System.Math.Ceiling(textSize.X * 0.5f)) * scale;
            }
            else if (alignment == Alignment.Right)
            {
                pos.X -= textSize.X * scale;
            }

            if (keepInSafeFrame)
            {
                Vector2 gameSize = EngineSettings.Singleton.GameResolution;
                // The safe border is 5% of the game resolution on each side, for example 96 of
                // 1920. The clamp compares against the unscaled textSize.
                Vector2 safeFrameBorder = (gameSize * 0.1f) * 0.5f;

                if (pos.X < safeFrameBorder.X)
                    pos.X = safeFrameBorder.X;
                else if (pos.X + textSize.X > gameSize.X - safeFrameBorder.X)
                    pos.X = gameSize.X - safeFrameBorder.X - textSize.X;
            }

            DrawText(fontIndex, pos, text, color, outline, scale, priority);
        }

        public void DrawTextDropShadow(int fontIndex, Vector2 pos, Vector2 dropShadowOffset, string text, Color color, Color outline, Color dropShadowColor)
        {
            if (dropShadowOffset != Vector2.Zero)
            {
                // ForcedTextColor is set to the shadow colour so that an existing forced colour
                // cannot tint the shadow. It is restored before the main text.
                Color? ntc = ForcedTextColor;

                ForcedTextColor = dropShadowColor;

                // The shadow is drawn first, with no outline, so the main text lands on top.
                DrawText(fontIndex, pos + dropShadowOffset, text, dropShadowColor, Color.Transparent, 1f, 0f);

                ForcedTextColor = ntc;
            }

            DrawText(fontIndex, pos, text, color, outline, 1f, 0f);
        }

        public void DrawTextAlignedDropShadow(int fontIndex, Vector2 pos, Vector2 dropShadowOffset, string text, Color color, Color outline, Color dropShadowColor, Alignment alignment, float scale = 1f, float renderPriority = 0f, bool keepInSafeFrame = false, float maxWidth = 0f)
        {
            if (dropShadowOffset != Vector2.Zero)
            {
                Color? ntc = ForcedTextColor;

                ForcedTextColor = dropShadowColor;
                
                // The shadow gets an outline in its own colour only when the main outline is
                // visible.
                Color shadowOutline = (outline.A > 0) ? dropShadowColor : Color.Transparent;

                DrawTextAligned(fontIndex, pos + dropShadowOffset, text, dropShadowColor, shadowOutline, alignment, scale, renderPriority, keepInSafeFrame, maxWidth);

                ForcedTextColor = ntc;
            }

            DrawTextAligned(fontIndex, pos, text, color, outline, alignment, scale, renderPriority, keepInSafeFrame, maxWidth);
        }

        //
        // Drawing functions
        // Not for performance/optimization purposes, see ButtonRender
        //

        /// <summary>
        /// Draw a circle
        /// </summary>
        public void DrawCircle(Vector2 pos, float radius, int degreeIncrement, Color color, float priority = 0f)
        {
            // The same radius is used for both axes.
            DrawEllipse(pos, radius * Vector2.One, degreeIncrement, color, priority);
        }

        /// <summary>
        /// Draw a circle
        /// </summary>
        public void DrawCircle(Vector2 pos, float radius, Color color, float priority = 0f)
        {
            DrawCircle(pos, radius, EngineSettings.Singleton.CircleDegreeIncrement, color, priority);
        }

        public void DrawFullCircle(Vector2 pos, float radius, Color color, float priority = 0f)
        {
            DrawFullEllipse(pos, radius * Vector2.One, color, priority);
        }

        /// <summary>
        /// Draw a circle
        /// </summary>
        public void DrawEllipse(Vector2 pos, Vector2 radius, int degreeIncrement, Color color, float priority = 0f)
        {
            // Walks from 0 to 360 degrees inclusive, joining each sample to the next. Example: a
            // step of 7 reaches 357, whose end of 364 is at or past 360, so that segment closes
            // back to the 0-degree point.
            for (int degrees = 0; degrees <= 360f; degrees += degreeIncrement)
            {
                float endDegrees = degrees + degreeIncrement;

                Vector2 orientationVector1 = new Vector2(radius.X * (float)Math.Cos(MathHelper.ToRadians(degrees)), radius.Y * (float)Math.Sin(MathHelper.ToRadians(degrees))) + pos;
                Vector2 orientationVector2;

                // Ends at or past 360 wrap to the 0-degree point, so the outline closes.
                if (endDegrees < 360)
                    orientationVector2 = new Vector2(radius.X * (float)Math.Cos(MathHelper.ToRadians(endDegrees)), radius.Y * (float)Math.Sin(MathHelper.ToRadians(endDegrees))) + pos;
                else
                    orientationVector2 = new Vector2(radius.X * (float)Math.Cos(MathHelper.ToRadians(0)), radius.Y * (float)Math.Sin(MathHelper.ToRadians(0))) + pos;

                DrawLine(orientationVector1, orientationVector2, color);
            }
        }

        /// <summary>
        /// Draw a circle
        /// </summary>
        public void DrawEllipse(Vector2 pos, Vector2 radius, Color color, float priority = 0f)
        {
            DrawEllipse(pos, radius, EngineSettings.Singleton.CircleDegreeIncrement, color, priority);
        }

        // See: https://stackoverflow.com/questions/13784625/monogame-drawing-an-unfilled-ellipse
        public void DrawFullEllipse(Vector2 pos, Vector2 radius, Color color, float priority = 0f)
        {
            // A non-positive radius draws nothing. The centre and radii are truncated to int.
            if (radius.X <= 0 || radius.Y <= 0)
                return;

            int ox = (int)pos.X;
            int oy = (int)pos.Y;
            int rx = (int)radius.X;
            int ry = (int)radius.Y;

            // Integer midpoint-ellipse rasterisation that fills the shape with one-pixel-high
            // spans mirrored above and below the centre.
            int TwoASquare = 2 * rx * rx;
            int TwoBSquare = 2 * ry * ry;

            int x, y, oldy;
            oldy = -1;

            int XChange, YChange, EllipseError, StoppingX, StoppingY;

            x = rx;
            y = 0;

            XChange = ry * ry * (1 - 2 * rx);
            YChange = rx * rx;
            EllipseError = 0;

            StoppingX = TwoBSquare * rx;
            StoppingY = 0;

            // First region: y grows by one per pass, and x shrinks when the error term turns
            // positive, until the two stopping values cross.
            while (StoppingY <= StoppingX)
            {
                if (oldy != y)
                {
                    // Each span starts at ox-x and is 2x pixels wide.
                    DrawBox(new Rectangle(ox - x, oy - y, x * 2, 1), color, priority);
                    if (y != 0)
                    {
                        // This is done because we add LINES. Not pixels, so we don't want to re-add lines we've already added
                        DrawBox(new Rectangle(ox - x, oy + y, x * 2, 1), color, priority);
                    }
                    oldy = y;
                }
                y++;
                StoppingY += TwoASquare;
                EllipseError += YChange;
                YChange += TwoASquare;
                if ((EllipseError * 2 + XChange) > 0)
                {
                    x--;
                    StoppingX -= TwoBSquare;
                    EllipseError += XChange;
                    XChange += TwoBSquare;
                }
            }

            // Second region starts at the top (x 0, y ry) and steps x, so several passes can share
            // a row. oldy, carried over from the first region, lets only the first pass on each
            // row draw.
            x = 0;
            y = ry;
            XChange = ry * ry;
            YChange = rx * rx * (1 - 2 * ry);
            EllipseError = 0;
            StoppingX = 0;
            StoppingY = TwoASquare * ry;
            while (StoppingX < StoppingY) // 2nd set of points, Y is the major axis
            {
                if (oldy != y)
                {
                    DrawBox(new Rectangle(ox - x, oy - y, x * 2, 1), color, priority);
                    if (y != 0)
                    {
                        // This is done because we add LINES. Not pixels, so we don't want to re-add lines we've already added
                        DrawBox(new Rectangle(ox - x, oy + y, x * 2, 1), color, priority);
                    }
                    oldy = y;
                }
                x++;
                EllipseError += XChange;
                XChange += TwoBSquare;
                StoppingX += TwoBSquare;
                if ((EllipseError * 2 + YChange) > 0)
                {
                    y--;
                    EllipseError += YChange;
                    YChange += TwoASquare;
                    StoppingY -= TwoASquare;
                }
            }
        }

        /// <summary>
        /// Draw an arc
        /// </summary>
        public void DrawArc(Vector2 pos, Vector2 radius, float startDeg, float endDeg, Color color, int degreeIncrement = 2, float priority = 0f)
        {
            DrawArc(pos, radius, startDeg, endDeg, 1, color, degreeIncrement, priority);
        }

        /// <summary>
        /// Draw an arc
        /// </summary>
        public void DrawArc(Vector2 pos, Vector2 radius, float startDeg, float endDeg, int drawWidth, Color color, int degreeIncrement = 2, float priority = 0f)
        {
            // The arc needs to start with the start value and increment up to the end value
            // Easiest way to start with the smaller value as a shifter
            if (startDeg > endDeg)
            {
                // The angles are swapped so the loop always climbs from the smaller one.
                var tempdeg = startDeg;
                startDeg = endDeg;
                endDeg = tempdeg;
            }

            var totalDegrees = endDeg - startDeg;

            Vector2? point1 = null;
            Vector2 point2 = Vector2.Zero;

            // add the start value which starts the arc at the desired position
            for (float i = startDeg; i <= startDeg + totalDegrees; i += degreeIncrement)
            {
                // Example: 0 to 90 at step 2 gives 46 samples and 45 segments. 0 to 5 at step 2
                // samples 0, 2 and 4, so that arc ends at 4 degrees.
                point2 = new Vector2(radius.X * (float)Math.Cos(MathHelper.ToRadians(i)), radius.Y * (float)Math.Sin(MathHelper.ToRadians(i))) + pos;

                // At the start of the loop, point 1 is unset, so don't draw a line.
                // On next loop, point 1 will be set, so then draw the line between point 1 and 2
                // Then set point 1 as point 2, so the line will be drawn between the new point 1 and the next new point 2
                if (point1.HasValue)
                    DrawLine(point1.Value, point2, drawWidth, color);

                // The next line will start at this point, so keep it as a var
                point1 = point2;
            }

            if (point1.HasValue)
                DrawLine(point1.Value, point2, drawWidth, color);
        }

        /// <summary>
        /// Shade the screen outside the area covered by the given zoom.
        /// </summary>
        public void DebugDrawScreenFocus(float zoom)
        {
            // Example: zoom 0.5 with a 1920x1080 game gives boxes (0,540,1920,540) and
            // (960,0,960,540). The top-left quarter stays unshaded.
            Vector2 gameResolution = EngineSettings.Singleton.GameResolution;

            Rectangle box = new Rectangle(0, (int)(gameResolution.Y * zoom), (int)ScreenSize.X, (int)(ScreenSize.Y - gameResolution.Y * zoom));
            Color shade = Color.Black;
            // Black at alpha 120 out of 255.
            shade.A = 120;

            DrawBox(box, shade, 0f);

            // Second box: it starts at the top to the right of the zoomed width, and is as tall as
            // the first box's top edge.
            box.Height = box.Y;
            box.X = (int)(gameResolution.X * zoom);
            box.Y = 0;
            box.Width = (int)(ScreenSize.X - gameResolution.X * zoom);

            DrawBox(box, shade, 0f);
        }

        public Vector2 MeasureString(int fontType, string text, int start, int end)
        {
            // Both overloads pass the current controller, as DrawText does, so measuring and
            // drawing receive the same controller.
            return _fontManager.MeasureString(fontType, (BaseController)_buttonRender.CurrentController, text, start, end);
        }

        public Vector2 MeasureString(int fontType, string text)
        {
            return _fontManager.MeasureString(fontType, (BaseController)_buttonRender.CurrentController, text);
        }

        /// <summary>
        /// Split the text into lines that fit in the given width.
        /// </summary>
        public void WrapString(int fontType, string text, int firstLineOffset, int lineWidth, List<string> result)
        {
            // Greedy word wrap that appends lines to result. lineStart is where the current line
            // begins and lastBreak is the last whitespace seen. lineOffset is width already taken,
            // and is firstLineOffset only on the first line.
            int lastBreak = 0;
            int lineStart = 0;
            int index = 0;
            int lineOffset = firstLineOffset;

            while (index < text.Length)
            {
                char character = text[index];
                int characterLength = 1;

                if (character == '|')
                    characterLength = GameFont.GetSpecialCodeLength(index, text);

                bool isBreak = (character == ' ' || character == '\t' || character == '\r' || character == '\n');

                if (isBreak)
                {
                    // Whitespace only records a possible break. Space, tab, CR and LF are treated
                    // alike, so a newline does not force a new line.
                    lastBreak = index;
                    index++;
                }
                else
                {
                    // When the text from lineStart grows past the available width and a break lies
                    // after lineStart, the line is cut at that break and the whitespace character
                    // is dropped. A word wider than the line with no earlier break on that line
                    // stays whole.
                    if (MeasureString(fontType, text, lineStart, index + 1).X > lineWidth - lineOffset && lastBreak - lineStart > 0)
                    {
                        result.Add(text.Substring(lineStart, lastBreak - lineStart));
                        lineStart = lastBreak + 1;
                        lineOffset = 0;
                    }

                    index += characterLength;
                }
            }

            // The remainder is always added, so empty text yields one empty line.
            result.Add(text.Substring(lineStart, text.Length - lineStart));
        }

        /// <summary>
        /// Managed and resized when the display is changed, for OS-level resolution settings
        /// </summary>
        public Viewport FullScreenViewport
        {
            get { return _fullScreenViewport; }
            private set { _fullScreenViewport = value; }
        }

        public Rectangle RenderArea
        {
            get { return _renderArea; }
            private set { _renderArea = value; }
        }

        private RenderTarget2D _defaultTarget
        {
            get
            {
                return FixedTarget;
            }
        }

        /// <summary>
        /// Get the current display size
        /// </summary>
        /// <returns></returns>
        private Vector2 GetDisplaySize()
        {
            // The adapter's current desktop mode, not the window size.
            return new Vector2(GraphicsMgr.GraphicsDevice.Adapter.CurrentDisplayMode.Width, GraphicsMgr.GraphicsDevice.Adapter.CurrentDisplayMode.Height);
        }

        //
        // Called on initialization and when the display changes
        //
        public void SetBackBuffer()
        {
            // Graphics manager may be disabled
            if (GraphicsMgr != null)
            {
                // The back buffer is sized to the whole desktop display, whatever the window size.
                Vector2 displaySize = GetDisplaySize();

                // calculate scale
                DeviceScale = Math.Min(displaySize.X / FixedSize.X, displaySize.Y / FixedSize.Y);

                GraphicsMgr.PreferredBackBufferWidth = (int)displaySize.X;
                GraphicsMgr.PreferredBackBufferHeight = (int)displaySize.Y;
                GraphicsMgr.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
                // Applies the new size and orientations to the device before any target is
                // created.
                GraphicsMgr.ApplyChanges();

                //
                // Touch button rendering
                //
                TouchButtonTarget = new RenderTarget2D(GraphicsDevice, (int)FixedSize.X, (int)FixedSize.Y, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
                // Touch buttons render at FixedSize into their own target, with a matching
                // viewport and projection. The target is cleared to transparent so only drawn
                // buttons show.
                _touchButtonViewport = new Viewport(0, 0, (int)FixedSize.X, (int)FixedSize.Y);
                _touchButtonMatrix = GetViewportProjection(_touchButtonViewport);
                ClearRenderTarget(TouchButtonTarget, Color.Transparent);


                // 
                // Virtual resolution render tree
                // 
                // Allows to render at fixed resolution regardless of window size below 
                //
                var renderTargetUsage = RenderTargetUsage.PreserveContents;

                // New targets are created on every call. PreserveContents keeps their pixels while
                // other targets are bound.
                FixedTarget = new RenderTarget2D(
                    GraphicsDevice,
                    (int)FixedSize.X,
                    (int)FixedSize.Y,
                    false,
                    SurfaceFormat.Color,
                    DepthFormat.None,
                    0,
                    renderTargetUsage);

                ClearRenderTarget(FixedTarget, Color.Transparent);

                // The full-screen viewport covers the display's title-safe area.
                Rectangle safeArea = GraphicsDevice.Adapter.CurrentDisplayMode.TitleSafeArea;

                // 
                FullScreenViewport = new Viewport(safeArea);

                FullScreenProjection = GetViewportProjection(FullScreenViewport);

                // ParisMath.RectFrom builds RenderArea from the full-screen size and the 16:9
                // aspect of FixedSize.
                RenderArea = ParisMath.RectFrom(new Vector2(FullScreenViewport.Width, FullScreenViewport.Height), FixedSize.X / FixedSize.Y);

                // BlurEffects

                TouchButtonFadeBlendState = new BlendState();
                // Source times one plus destination times (1 - source alpha) is
                // premultiplied-alpha blending. Writes are limited to red, green and blue, so the
                // target's alpha is left untouched.
                TouchButtonFadeBlendState.ColorBlendFunction = BlendFunction.Add;
                TouchButtonFadeBlendState.ColorDestinationBlend = Blend.InverseSourceAlpha;
                TouchButtonFadeBlendState.ColorSourceBlend = Blend.One;
                TouchButtonFadeBlendState.ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue;
            }

        }

        private void GFXManPreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Forces PreserveContents whenever device settings are prepared, as Init also
            // requests.
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }

        public Viewport CreateDefaultViewPort()
        {
            Viewport viewport = new Viewport();
            
            // In editor mode, or without a manager, this returns a Viewport with width 0. Begin
            // treats that as no default and keeps the device's viewport.
            if (ContextManager.Singleton.EditorMode == false)
            {
                if (GraphicsMgr != null)
                {
                    viewport = new Viewport(0, 0, (int)FixedSize.X, (int)FixedSize.Y);
                }
            }

            return viewport;
        }
        
        //
        // This renderer is fitted
        //
        public void SetViewport()
        {
            // Needs GraphicsDevice. It sets the default viewport, its projection and the current
            // projection together.
            _defaultViewport = CreateDefaultViewPort();
            _defaultProjection = GetViewportProjection(_defaultViewport);
            CurrentProjection = _defaultProjection;

            GraphicsDevice.Viewport = _defaultViewport;
        }
        
        public void PushTouchControl(Effect effect = null)
        {
            // The batch runs at scale 1 on the touch target, so the position is multiplied by
            // GameScale first: CurrentPos (10,5) with GameScale 4 becomes (40,20).
            Push(false, CurrentPos * GameScale, _touchButtonViewport, 1f, false, TouchButtonTarget, _touchButtonMatrix, effect);
        }

        //
        // Clear out a render target.
        //
        public void ClearRenderTarget(RenderTarget2D target, Color clearColor)
        {
            // The bindings are saved and restored around the clear, so the caller's target and
            // CurrentRenderTarget are unaffected.
            var lastTargets = GraphicsDevice.GetRenderTargets();

            GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(clearColor);

            GraphicsDevice.SetRenderTargets(lastTargets);
        }
    }
}
