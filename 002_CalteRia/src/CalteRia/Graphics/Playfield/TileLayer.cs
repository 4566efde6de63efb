/*
 * Keeps a two-dimensional grid of tiles, drawn from a tileset texture, and handles drawing,
 * parallax scrolling, editing, collision queries and binary saving for it. A tile ID of 0 means an
 * empty cell, and ID n picks the (n-1)-th TileSize square of the first tileset texture, counted
 * row by row. Tick adds to a scroll position, PostTick wraps it, and GetLayerOffset combines it
 * with the camera-driven parallax. Render uses that offset to pick the visible tile range for
 * RenderTiles, and the coordinate, selection and ray-cast helpers apply the same offset. Setting
 * TilesetFilename loads the texture and, in editor mode, caches its pixels and tileset info and
 * renumbers existing tile IDs when the texture width changes. The nested TileLayerReadWriter saves
 * and loads the layer in a versioned binary layout and picks the smallest integer width that fits
 * every tile ID.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Physic;
using CalteRia.Scene;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Paris;

namespace CalteRia.Graphics.Playfield
{
    /// <summary>
    /// A Layer whose content is a jagged tile grid. ContentType links it to the nested
    /// TileLayerReadWriter used for binary loading and saving.
    /// </summary>
    public class TileLayer : Layer
    {
        /// <summary>
        /// Chains to TileLayer(true), so the layer starts as a 1x1 map holding one empty tile.
        /// </summary>
        public TileLayer()
            : this(true)
        {
            ColorTint = Color.White;
        }

        #region Datas

        #region Not Serialized

        /// <summary>
        /// Name used to load TilesetInfo from "2d\\Level\\Tileset\\Info\\". In editor mode it is
        /// set to the tileset file name without its extension. Otherwise it comes from saved data
        /// through the read/writer.
        /// </summary>
        [Browsable(false)]
        public string TilesetInfoPath { get; private set; } = "";

        /// <summary>
        /// Pixel size of one square cell inside the tileset texture. It is kept apart from
        /// _tileScale, which is the size of a tile in layer world units.
        /// </summary>
        protected int _tileSize = 8;
        protected string _tilesetFilename = "";
        protected List<ReloadableTexture> _tilesetTextures = new List<ReloadableTexture>();
        protected int _tileScale = 8;
        /// <summary>
        /// Texture width, in pixels, that the stored tile IDs were numbered against. 0 means
        /// unknown. ReformatTileset compares it with a new width to renumber IDs.
        /// </summary>
        private int _tilesetWidth = 0;
        /// <summary>
        /// Indexed as [row][column], so Height is the outer length and Width is the length of row
        /// 0.
        /// </summary>
        private Tile[][] _tilemap = null;
        /// <summary>
        /// Set at the end of Init. The TileSize setter only renumbers tile IDs after this is true.
        /// </summary>
        private bool _initalized = false;

        /// <summary>
        /// Accumulated automatic scroll in world units, grown by Tick, wrapped by PostTick, cleared
        /// by Reset and added to the offset in GetLayerOffset.
        /// </summary>
        private Vector2 _superParallaxPosition = Vector2.Zero;

        /// <summary>
        /// Copy of every pixel of the first tileset texture. It is filled only in editor mode by
        /// the TilesetFilename setter, read by IsTileTransparent and released by Uninit.
        /// </summary>
        private Color[] _optimizedTilesetData = null;
        /// <summary>
        /// One entry per cell of the first tileset texture, rebuilt by UpdateOptimization.
        /// </summary>
        private List<int> _optimizedTileIndexes = new List<int>();

        #endregion

        /// <summary>
        /// Exposes the live list, not a copy, so it changes whenever UpdateOptimization runs.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public List<int> OptimizedTileIndexes => _optimizedTileIndexes;

        /// <summary>
        /// Scroll added each Tick as speed times deltaTime. A non-zero axis makes the layer wrap
        /// endlessly on that axis in Render, RenderTiles and GetLayerOffset.
        /// </summary>
        public Vector2 SuperParallaxSpeed { get; set; } = Vector2.Zero;

        /// <summary>
        /// Built from the TilesetInfo named by TilesetInfoPath. It supplies the per-tile animation
        /// table read by GetTileAnimationID and RenderTiles.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public Tileset Tileset { get; private set; } = null;

        [XmlIgnore, Browsable(false)]
        public bool IsInitalized => _initalized;

        /// <summary>
        /// Only affects editor mode: while false, Render draws the layer with a half-grey,
        /// half-alpha tint instead of ColorTint.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public bool FullOpacity { get; set; } = false;

        #endregion

        #region Serializable

        [TexturePath("2d\\Level\\Tileset")]
        [Category("Tile Options"), Description("Filename of tileset texture")]
        public string TilesetFilename
        {
            get { return _tilesetFilename; }
            // The stored name changes first. Loading happens only when
            // ParisContentManager.ShouldLoadFile accepts the name, a ContextManager exists and the
            // name is not empty.
            set
            {
                _tilesetFilename = value;
                if (ParisContentManager.ShouldLoadFile(value, ".zxnb", ".png", true))
                {
                    ContextManager contentManager = ContextManager.Singleton;
                    if (contentManager != null && value != "")
                    {
                        // The old width is taken before the texture is replaced, 0 when no texture
                        // was loaded, so a width change can be detected below.
                        int oldTextureWidth = _tilesetTextures.Count > 0 && _tilesetTextures[0] != null ? _tilesetTextures[0].Texture.Width : 0;
                        if (_tilesetTextures.Count > 0)
                        {
                            // Only slot 0 is replaced. Any further textures in the list, chosen
                            // per tile through Tile.TextureID in RenderTiles, are left as they
                            // are.
                            _tilesetTextures[0] = contentManager.LoadContent<ReloadableTexture>(_tilesetFilename);
                        }
                        else
                            _tilesetTextures.Add(contentManager.LoadContent<ReloadableTexture>(_tilesetFilename));
                        // Editor-only work: copies the pixels for transparency tests, forces
                        // TilesetInfoPath to follow the new file name and reloads the Tileset from
                        // it.
                        if (contentManager.EditorMode)
                        {
                            _optimizedTilesetData = new Color[_tilesetTextures[0].Texture.Width * _tilesetTextures[0].Texture.Height];
                            _tilesetTextures[0].Texture.GetData(_optimizedTilesetData);

                            UpdateTilesetInfoPath(true);
                            if (!string.IsNullOrEmpty(TilesetInfoPath))
                            {
                                TilesetInfo info = contentManager.LoadContent<TilesetInfo>("2d\\Level\\Tileset\\Info\\" + TilesetInfoPath);
                                Tileset = new Tileset(info);
                            }
                        }

                        // Runs after Tileset is reloaded because the hide decision for each cell
                        // reads animation IDs from it.
                        UpdateOptimization();

                        // Renumbers IDs only when a previous texture existed and its width
                        // changed. Example with TileSize 8, going from width 64 to width 128: 8
                        // cells per row become 16, and ID 10 (index 9, column 1, row 1) becomes 1
                        // + 16*1 + 1 = 18.
                        if (oldTextureWidth != 0)
                        {
                            if (_tilesetTextures[0].Texture.Width != oldTextureWidth)
                            {
                                // With no recorded layout width, the IDs are assumed to have been
                                // numbered against the texture that was just replaced.
                                if (_tilesetWidth == 0)
                                    _tilesetWidth = oldTextureWidth;
                                ReformatTileset(_tilesetTextures[0].Texture.Width);
                            }
                        }
                    }
                }
            }
        }

        [Category("Tile Options"), Description("Size of tiles in tile set")]
        public int TileSize
        {
            get { return _tileSize; }
            // Changing the cell size while initialized scales _tilesetWidth by new/old, so the old
            // cells-per-row count is kept for renumbering. Example with texture width 64 and
            // TileSize going from 8 to 16: _tilesetWidth becomes 128, the old layout has 128/16 =
            // 8 cells per row and the new one has 64/16 = 4, so ID 10 becomes 1 + 4*1 + 1 = 6.
            set
            {
                if (_tileSize != value)
                {
                    var oldTileSize = _tileSize;
                    _tileSize = value;
                    if (_tilesetTextures.Count > 0 && _initalized)
                    {
                        if (_tilesetWidth == 0)
                            _tilesetWidth = _tilesetTextures[0].Texture.Width;
                        _tilesetWidth = (int)(_tilesetWidth * ((float)_tileSize / (float)oldTileSize));
                        ReformatTileset(_tilesetTextures[0].Texture.Width);
                    }
                    UpdateOptimization();
                }
            }
        }
        /// <summary>
        /// World-unit size of each drawn tile. All layer geometry, hit tests and coordinate
        /// conversions multiply or divide by this value.
        /// </summary>
        [Category("Tile Options"), Description("Size of tiles when drawn on screen")]
        public int TileScale
        {
            get { return _tileScale; }
            set { _tileScale = value; }
        }

        /// <summary>
        /// Saved as a 16-bit value by the read/writer.
        /// </summary>
        [Browsable(false)]
        public int TilesetWidth
        {
            get { return _tilesetWidth; }
            set { _tilesetWidth = value; }
        }

        [Browsable(false)]
        public Tile[][] TileMap
        {
            get { return _tilemap; }
            set { _tilemap = value; }
        }

        [Browsable(false), XmlIgnore]
        public override Type ContentType
        {
            get
            {
                return typeof(TileLayerReadWriter);
            }
        }

        [Browsable(false), XmlIgnore]
        public Texture2D TilesetTexture => _tilesetTextures.Count > 0 ? _tilesetTextures[0].Texture : null;

        [Browsable(false), XmlIgnore]
        public List<ReloadableTexture> TilesetTextures => _tilesetTextures;

        [Browsable(false), XmlIgnore]
        public Color ColorTint { get; set; }

        [Browsable(false), XmlIgnore]
        public int Width
        {
            // Reads the length of row 0 only, so every row is expected to share that length. It
            // returns 0 for a map with no rows.
            get => _tilemap.Length != 0 ? _tilemap[0].Length : 0;
        }

        [Browsable(false), XmlIgnore]
        public int Height
        {
            get => _tilemap.Length;
        }

        [Category("Tile Options"), Description("Size of playfield in tiles"), XmlIgnore]
        public Vector2 Size
        {
            get { return new Vector2(Width, Height); }
            // Rebuilds the grid at the new size, truncating fractional values. Cells inside the
            // old bounds keep the same Tile objects, and new cells get empty tiles. Example: going
            // from 3x2 to 4x3 keeps 6 tiles and adds 6 empty ones.
            set
            {
                if (value.X != Width || value.Y != Height)
                {
                    var oldTileMap = TileMap;
                    _tilemap = new Tile[(int)value.Y][];
                    for (int i = 0; i < (int)value.Y; i++)
                    {
                        _tilemap[i] = new Tile[(int)value.X];
                        for (int j = 0; j < (int)value.X; j++)
                        {
                            _tilemap[i][j] = i < oldTileMap.Length && j < oldTileMap[i].Length ? oldTileMap[i][j] : new Tile(0);
                        }
                    }
                }
            }
        }

        [Category("Tile Layer"), Description("Whether or not to use this layer to auto-generate the collision layer."), BrowsableAttribute(true)]
        public bool AutoGenerateCollisions { get; set; }

        /// <summary>
        /// Named render priority, "Background" by default. GetLayerPriority converts it into the
        /// float used for ordering.
        /// </summary>
        [Category("Tile Layer"), Description("Rendering priority used to draw this layer.")]
        public RenderPriorityID Priority { get; set; } = new RenderPriorityID("Background");

        #endregion

        #region Methods

        /// <summary>
        /// With isNew false the map stays null until TileMap is assigned, and until then Width,
        /// Height and Size throw on access.
        /// </summary>
        public TileLayer(bool isNew)
        {
            if (isNew)
            {
                _tilemap = new Tile[1][];
                _tilemap[0] = new Tile[1];
                _tilemap[0][0] = new Tile(0);
            }
        }

        /// <summary>
        /// Copies only the grid dimensions, filling every cell with an empty tile, plus the tile
        /// sizes and tileset file. The tile contents of the original are not carried over.
        /// </summary>
        public TileLayer(TileLayer originalLayer)
        {
            _tilemap = new Tile[originalLayer.TileMap.Length][];
            for (int i = 0; i < originalLayer.TileMap.Length; i++)
            {
                _tilemap[i] = new Tile[originalLayer.TileMap[i].Length];
                for (int j = 0; j < originalLayer.TileMap[i].Length; j++)
                {
                    _tilemap[i][j] = new Tile(0);
                }
            }
            _tileSize = originalLayer.TileSize;
            _tileScale = originalLayer.TileScale;
            // Assigned through the property, after _tileSize, so the setter loads the texture and
            // builds the optimization list with the copied cell size.
            TilesetFilename = originalLayer.TilesetFilename;
        }

        public override void Init()
        {
            base.Init();

            ContextManager contextManager = ContextManager.Singleton;
            // Loads the texture here only if no earlier TilesetFilename assignment already put one
            // in the list.
            if (_tilesetTextures.Count == 0 && contextManager != null && !string.IsNullOrEmpty(_tilesetFilename))
            {
                _tilesetTextures.Add(contextManager.LoadContent<ReloadableTexture>(_tilesetFilename));
            }

            // Without the forced flag this only fills an empty TilesetInfoPath, and only in editor
            // mode. Outside the editor the path must come from saved data for the Tileset to load.
            UpdateTilesetInfoPath();
            if (!string.IsNullOrEmpty(TilesetInfoPath))
            {
                TilesetInfo info = contextManager.LoadContent<TilesetInfo>("2d\\Level\\Tileset\\Info\\" + TilesetInfoPath);
                Tileset = new Tileset(info);
            }

            _initalized = true;
        }

        public override void Reset()
        {
            base.Reset();
            _superParallaxPosition = Vector2.Zero;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Scroll grows without bound here. PostTick brings it back into the layer's world size
            // on each moving axis.
            _superParallaxPosition += SuperParallaxSpeed * deltaTime;
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            if (SuperParallaxSpeed.X != 0.0f)
            {
                // The C# float remainder keeps the sign of the left operand. Example: with a layer
                // 20 tiles wide and TileScale 8 (160 units), 170 becomes 10 and -170 becomes -10.
                _superParallaxPosition.X %= Width * TileScale;
            }
            if (SuperParallaxSpeed.Y != 0.0f)
            {
                _superParallaxPosition.Y %= Height * TileScale;
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            // Releases the editor pixel copy, which the TilesetFilename setter refills on its next
            // load.
            _optimizedTilesetData = null;
        }

        private void UpdateTilesetInfoPath(bool forced = false)
        {
            // Editor mode only. Unless forced, an existing path is kept. For example, a filename
            // ending in "grass.png" gives "grass".
            if (ContextManager.Singleton.EditorMode && (forced || TilesetInfoPath == ""))
            {
                string infoPath = Path.GetFileNameWithoutExtension(TilesetFilename);
                TilesetInfoPath = infoPath;
            }
        }

        /// <summary>
        /// Renumbers every non-empty tile from the _tilesetWidth layout to newTilesetWidth, keeping
        /// each cell's column and row in the tileset. ID 0 stays empty. When the texture is null,
        /// nothing happens and _tilesetWidth stays the same.
        /// </summary>
        private void ReformatTileset(int newTilesetWidth)
        {
            if (TilesetTexture != null)
            {
                // Cells per tileset row in the old and new layouts, using integer division by the
                // source cell size.
                int oldTilesetSize = _tilesetWidth / TileSize;
                int newTilesetSize = newTilesetWidth / TileSize;

                for (int j = 0; j < Height; j++)
                {
                    for (int i = 0; i < Width; i++)
                    {
                        // IDs are 1-based, so subtracting 1 gives the zero-based cell index, and
                        // -1 marks an empty tile that is skipped.
                        int id = TileMap[j][i].TileID - 1;
                        if (id >= 0)
                        {
                            int x = id % oldTilesetSize;
                            int y = id / oldTilesetSize;
                            TileMap[j][i].TileID = x + (newTilesetSize * y) + 1;
                        }
                    }
                }
                _tilesetWidth = newTilesetWidth;
            }
        }

        private void UpdateOptimization()
        {
            // Editor mode only. Outside the editor the list stays as it was.
            if (ContextManager.Singleton.EditorMode)
            {
                _optimizedTileIndexes.Clear();
                // Build optimization
                if (_tilesetTextures.Count > 0)
                {
                    // Counts whole cells only. Example: a 64x32 texture with TileSize 8 gives 8 *
                    // 4 = 32 entries, each holding its own index i or 0 when hidden.
                    int total = (_tilesetTextures[0].Texture.Width / TileSize) * (_tilesetTextures[0].Texture.Height / TileSize);
                    for (int i = 0; i < total; i++)
                    {
                        bool hide = false;
                        if (IsTileTransparent(i))
                        {
                            if (GetTileAnimationID(i) >= 0)
                                hide = true;
                        }
                        _optimizedTileIndexes.Add(hide ? 0 : i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns how far the layer is scrolled in world units. The scrollable range is the layer
        /// size minus the visible view size (camera size / zoom), floored at zero, and
        /// layerPosRatio picks a point in that range. Example: 100 tiles at scale 8 is 800, a 320
        /// view leaves 480, and ratio 0.5 gives 240. Super-parallax scroll is added on moving axes.
        /// With no camera the offset is zero.
        /// </summary>
        public Vector2 GetLayerOffset(Vector2 layerPosRatio)
        {
            Vector2 offset = Vector2.Zero;
            var camera = Scene2d.Active.CurrentCamera;
            if(camera != null)
            {
                Vector2 viewSize = camera.Size / camera.Zoom;

                Vector2 max = Vector2.Max(Size * TileScale - viewSize, Vector2.Zero);
                offset = layerPosRatio * max;
                if (SuperParallaxSpeed.X != 0.0f)
                {
                    offset.X += _superParallaxPosition.X;
                }
                if (SuperParallaxSpeed.Y != 0.0f)
                {
                    offset.Y += _superParallaxPosition.Y;
                }
            }
            return offset;
        }

        public override float GetLayerPriority()
        {
            return Priority.GetRenderPriority();
        }

        /// <summary>
        /// Draws only the tiles that cover the view. Example: a 320-wide view at TileScale 8 draws
        /// ceil(40) + 1 = 41 columns from startX, the extra one covering a partly visible tile.
        /// </summary>
        public override void Render(float startPriority, float endPriority, Vector2 layerPosRatio)
        {
            base.Render(startPriority, endPriority, layerPosRatio);

            if (Scene2d.Active == null)
                return;
            if (!ShouldRender())
                return;

            Vector2 renderSize = Renderer.Singleton.ScreenSize;
            // Falls back to the renderer's screen size when the scene has no game cameras.
            if (Scene2d.Active.GameCameras.Count > 0)
            {
                renderSize = Scene2d.Active.CurrentCamera.Size / Scene2d.Active.CurrentCamera.Zoom;
            }

            Vector2 cameraOffset = GetLayerOffset(layerPosRatio);
            Vector2 camPos = ParisMath.Truncate(Scene2d.Active.CurrentCamera.Position2D);

            // Math.Floor keeps negative offsets on the correct tile; a plain integer cast would
            // round toward zero instead.
            int startX = (int)Math.Floor(cameraOffset.X / TileScale);
            int startY = (int)Math.Floor(cameraOffset.Y / TileScale);
            // We clamp only if no super parallax
            if (SuperParallaxSpeed.X == 0.0f)
            {
                startX = (int)ParisMath.Clamp(startX, 0, Size.X);
            }
            if (SuperParallaxSpeed.Y == 0.0f)
            {
                startY = (int)ParisMath.Clamp(startY, 0, Size.Y);
            }
            // End columns can pass the map edge. RenderTiles either caps them at the map size or
            // wraps them when the axis scrolls.
            int endX = startX + (int)Math.Ceiling(renderSize.X / TileScale) + 1;
            int endY = startY + (int)Math.Ceiling(renderSize.Y / TileScale) + 1;
            // The draw origin is the truncated camera position minus the layer offset, so the
            // whole grid moves against the camera by the parallax amount.
            if (ContextManager.Singleton.EditorMode && !FullOpacity)
                RenderTiles(_tilemap, ParisMath.Truncate(camPos - cameraOffset), startX, startY, endX, endY, new Color(128, 128, 128, 128), 1, startPriority);
            else
                RenderTiles(_tilemap, ParisMath.Truncate(camPos - cameraOffset), startX, startY, endX, endY, ColorTint, 1, startPriority);
        }

        #region Tile Related Stuff

        /// <summary>
        /// Draws the whole map at pos with full scale, white tint and priority 0.
        /// </summary>
        public void RenderTiles(Tile[][] tiles, Vector2 pos)
        {
            RenderTiles(tiles, pos, 1.0f);
        }

        public void RenderTiles(Tile[][] tiles, Vector2 pos, float scale)
        {
            if (tiles != null)
            {
                // Reads tiles[0], so a non-null map needs at least one row here.
                RenderTiles(tiles, pos, 0, 0, tiles[0].Length, tiles.Length, Color.White, scale, 0);
            }
        }

        /// <summary>
        /// Draws the tile range [tileStartX, tileEndX) x [tileStartY, tileEndY) at destPos plus the
        /// start tile's offset. Empty IDs are skipped but still take up their slot. Nothing is
        /// drawn without a loaded texture or with an empty map.
        /// </summary>
        public void RenderTiles(Tile[][] tiles, Vector2 destPos, int tileStartX, int tileStartY, int tileEndX, int tileEndY, Color color, float scale, float priority)
        {
            if (_tilesetTextures.Count > 0 && tiles != null && tiles.Length > 0 && tiles[0].Length > 0)
            {
                // The draw origin is truncated to whole units, and each row restarts from
                // destPos.X.
                Vector2 drawPos = new Vector2((int)destPos.X, (int)destPos.Y);

                Renderer renderer = Renderer.Singleton;
                // basePos is computed from the start tile before any wrapping below. Screen
                // placement therefore follows the unwrapped scroll, and only the tile lookup
                // wraps.
                Vector2 basePos = new Vector2(tileStartX, tileStartY) * TileScale;
                Vector2 tileAdd = new Vector2(TileScale, TileScale) * scale;

                if (SuperParallaxSpeed.X != 0.0f) // We use the modulo because we wrap it around everytime we are out of range
                {
                    // The number of columns to draw is kept while the start moves into map range,
                    // and later lookups use i % row length so columns past the edge repeat from
                    // the left.
                    int nbTileDrawX = tileEndX - tileStartX;
                    tileStartX = ParisMath.PositiveModulo(tileStartX, tiles[0].Length);
                    tileEndX = tileStartX + nbTileDrawX;
                }
                else
                {
                    // Without wrapping, the end is capped at the row length. An end of 0 stays 0.
                    tileEndX = Math.Min(tileEndX, tileEndX != 0 ? tiles[0].Length : 0);
                }

                if (SuperParallaxSpeed.Y != 0.0f) // We use the modulo because we wrap it around everytime we are out of range
                {
                    int nbTileDrawY = tileEndY - tileStartY;
                    tileStartY = ParisMath.PositiveModulo(tileStartY, tiles.Length);
                    tileEndY = tileStartY + nbTileDrawY;
                }
                else
                {
                    tileEndY = Math.Min(tileEndY, tiles.Length);
                }

                for (int j = tileStartY; j < tileEndY; j++)
                {
                    var tilesRow = tiles[j % tiles.Length];
                    for (int i = tileStartX; i < tileEndX; i++)
                    {
                        Tile tile = tilesRow[i % tilesRow.Length];
                        int id = tile.TileID;
                        if (id != 0)
                        {
                            int animId = GetTileAnimationID(id);
                            if (Tileset != null && animId >= 0)
                            {
                                var animation = Tileset.TileAnimations[animId];
                                // Animation frames are read as blocks that sit next to each other
                                // in the tileset, the width of the animation. Example: Info.Size.X
                                // 2 at frame 3 adds 6 to the ID.
                                id += animation.CurrentFrame * animation.Info.Size.X;
                            }
                            Rectangle tileRect = GetTileRect(id);

                            // Tile.TextureID chooses which loaded texture the rectangle is cut
                            // from, while the rectangle itself comes from the first texture's
                            // layout.
                            renderer.DrawTexture(_tilesetTextures[tile.TextureID].Texture, tileRect, drawPos + basePos, Vector2.Zero, 0.0f, scale, tile.Effect, color, priority);
                        }
                        drawPos.X += tileAdd.X;
                    }

                    drawPos.X = destPos.X;
                    drawPos.Y += tileAdd.Y;
                }
            }
        }

        public override void RenderDebug()
        {
            base.RenderDebug();
        }

        /// <summary>
        /// True when every pixel of the tile's cell has zero alpha in the editor pixel copy.
        /// Animated tiles always count as not transparent. An empty rectangle (ID 0 or out of
        /// range) checks no pixels and returns true, and so does a missing texture.
        /// </summary>
        public bool IsTileTransparent(int tileID)
        {
            if (TilesetTexture != null)
            {
                if (GetTileAnimationID(tileID) >= 0)
                {
                    return false;
                }

                Texture2D tileset = TilesetTexture;
                int tileSize = TileSize;
                int arrayLength = tileSize * tileSize;
                Rectangle tileRect = GetTileRect(tileID);

                for (int i = 0; i < tileRect.Width; i++)
                {
                    for (int j = 0; j < tileRect.Height; j++)
                    {
                        // The flat index is row * texture width + column, the row-major order that
                        // Texture2D.GetData fills.
                        int idx = (tileRect.Y + j) * tileset.Width + (tileRect.X + i);
                        if (_optimizedTilesetData[idx].A > 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up tileID in Tileset.AnimationsByTiles. int.MinValue is returned when there is no
        /// Tileset or the ID is outside the table. Callers treat values of 0 or more as an
        /// animation index.
        /// </summary>
        public int GetTileAnimationID(int tileID)
        {
            if (Tileset != null)
            {
                var animByTiles = Tileset.AnimationsByTiles;
                return 0 <= tileID && tileID < animByTiles.Length ? animByTiles[tileID] : int.MinValue;
            }
            else
                return int.MinValue;
        }

        /// <summary>
        /// Source rectangles for every cell, built on first use outside editor mode. In editor mode
        /// GetTileRect computes the rectangle on each call and never fills this cache.
        /// </summary>
        Rectangle[] _tileRect = null;

        /// <summary>
        /// Maps a 1-based ID to its cell's source rectangle. Example: a 64-wide texture with
        /// TileSize 8 has 8 cells per row, so ID 11 gives index 10 at (16, 8, 8, 8). ID 0, a
        /// missing texture or an ID past the cached table gives Rectangle.Empty.
        /// </summary>
        public Rectangle GetTileRect(int tileID)
        {
            tileID--; // We get rid of the 0 empty rect

            if (tileID >= 0 && TilesetTexture != null)
            {
                if (_tileRect == null)
                {
                    if (ContextManager.Singleton.EditorMode)
                    {
                        int xMax = _tilesetTextures[0].Texture.Width / _tileSize;
                        return new Rectangle(tileID % xMax * _tileSize, tileID / xMax * _tileSize, _tileSize, _tileSize);
                    }

                    int xMax2 = _tilesetTextures[0].Texture.Width / _tileSize;
                    int yMax = _tilesetTextures[0].Texture.Height / _tileSize;
                    int length = xMax2 * yMax;
                    _tileRect = new Rectangle[length];
                    for (int i = 0; i < length; i++)
                    {
                        _tileRect[i] = new Rectangle(i % xMax2 * _tileSize, i / xMax2 * _tileSize, _tileSize, _tileSize);
                    }
                }
                return tileID < _tileRect.Length ? _tileRect[tileID] : Rectangle.Empty;
            }
            else
                return Rectangle.Empty;
        }

        /// <summary>
        /// Pastes a pattern with its top-left corner on the tile under screenPos, cloning each
        /// source tile. Empty source tiles leave the map as it is unless forceEmptyTiles is set.
        /// Columns and rows that would fall past the right or bottom edge are dropped.
        /// </summary>
        public void SetTiles(Vector2 screenPos, Tile[][] tiles, bool forceEmptyTiles, Vector2 screenPosRatio)
        {
            Vector2 tilePos = ConvertCoordToTile(screenPos, screenPosRatio, true);
            Vector2 virtualPos = tilePos;
            for (int j = 0; j < tiles.Length && virtualPos.Y < Height; j++)
            {
                for (int i = 0; i < tiles[j].Length && virtualPos.X < Width; i++)
                {
                    if (tiles[j][i].TileID != 0 || forceEmptyTiles)
                    {
                        _tilemap[(int)virtualPos.Y][(int)virtualPos.X] = (Tile)tiles[j][i].Clone();
                    }
                    virtualPos.X++;
                }
                virtualPos.X = tilePos.X;
                virtualPos.Y++;
            }
        }

        /// <summary>
        /// Works like the other overload and also returns copies of the overwritten cells (ID and
        /// Effect only) in the shape of the pattern. Cells dropped at the edges stay null in
        /// retTiles.
        /// </summary>
        public void SetTiles(Vector2 screenPos, Tile[][] tiles, bool forceEmptyTiles, Vector2 screenPosRatio, out Tile[][] retTiles)
        {
            retTiles = new Tile[tiles.Length][];
            Vector2 tilePos = ConvertCoordToTile(screenPos, screenPosRatio, true);
            Vector2 virtualPos = tilePos;
            for (int j = 0; j < tiles.Length && virtualPos.Y < Height; j++)
            {
                retTiles[j] = new Tile[tiles[j].Length];
                for (int i = 0; i < tiles[j].Length && virtualPos.X < Width; i++)
                {
                    retTiles[j][i] = new Tile(_tilemap[(int)virtualPos.Y][(int)virtualPos.X].TileID);
                    retTiles[j][i].Effect = _tilemap[(int)virtualPos.Y][(int)virtualPos.X].Effect;
                    if (tiles[j][i].TileID != 0 || forceEmptyTiles)
                    {
                        _tilemap[(int)virtualPos.Y][(int)virtualPos.X] = (Tile)tiles[j][i].Clone();
                    }
                    virtualPos.X++;
                }
                virtualPos.X = tilePos.X;
                virtualPos.Y++;
            }
        }

        public void SetTilesId(Rectangle rect, int tileid)
        {
            // directLink true returns the map's own Tile objects, so setting their IDs changes the
            // map directly. The rectangle uses parallax ratio zero and no camera shift. A null
            // result means it missed the layer or no texture is loaded.
            Tile[][] tiles = GetTiles(rect, true);
            if (tiles != null)
            {
                for (int y = 0; y < tiles.Length; y++)
                {
                    for (int x = 0; x < tiles[y].Length; x++)
                    {
                        tiles[y][x].TileID = tileid;
                    }
                }
            }
        }

        public Vector2 GetSelectionCorner(Rectangle selectionRect)
        {
            // Rounds down to a multiple of TileScale for positive values, so X 21 at scale 8 gives
            // 16. For negative values the C# remainder is negative, so X -5 gives 0.
            return new Vector2(selectionRect.X - (selectionRect.X % _tileScale), selectionRect.Y - (selectionRect.Y % _tileScale));
        }

        /// <summary>
        /// Gives the rectangle in tile units. Both corners pass through ConvertCoordToTile, which
        /// clamps to the last tile, so the size counts tiles from corner up to but not including
        /// the end tile.
        /// </summary>
        public Rectangle GetSelectionRect(Rectangle selectionRect, Vector2 screenPosRatio)
        {
            Vector2 corner = ConvertCoordToTile(new Vector2(selectionRect.X, selectionRect.Y), screenPosRatio, true);
            Vector2 end = ConvertCoordToTile(new Vector2(selectionRect.Right, selectionRect.Bottom), screenPosRatio, true);
            Vector2 size = end - corner;
            return new Rectangle((int)corner.X, (int)corner.Y, (int)size.X, (int)size.Y);
        }

        /// <summary>
        /// Tests whether any tile covering rect, in layer world units starting at 0, passes
        /// CollidableWithTile for the mask. The range runs from floor(start) to ceil(end), clamped
        /// to the map. Example at scale 8: X 10, width 12 checks columns 1 and 2. The result is
        /// false when rect misses the layer or no texture is loaded.
        /// </summary>
        public bool HasCollidableTileOfType(PlayfieldFlag mask, Rectangle rect)
        {
            Rectangle layerRect = new Rectangle();
            layerRect.Width = Width * _tileScale;
            layerRect.Height = Height * _tileScale;
            Vector2 startPos, endPos;
            if (layerRect.Intersects(rect))
            {
                startPos.X = (float)Math.Floor((float)rect.X / _tileScale);
                startPos.X = MathHelper.Clamp(startPos.X, 0, Width - 1);
                startPos.Y = (float)Math.Floor((float)rect.Y / _tileScale);
                startPos.Y = MathHelper.Clamp(startPos.Y, 0, Height - 1);

                endPos.X = (float)Math.Ceiling((float)(rect.X + rect.Width) / _tileScale);
                endPos.X = MathHelper.Clamp(endPos.X, 0, Width);
                endPos.Y = (float)Math.Ceiling((float)(rect.Y + rect.Height) / _tileScale);
                endPos.Y = MathHelper.Clamp(endPos.Y, 0, Height);

                if (_tilesetTextures.Count > 0)
                {
                    for (int j = 0; j < endPos.Y - startPos.Y; j++)
                    {
                        for (int i = 0; i < endPos.X - startPos.X; i++)
                        {
                            if (_tilemap[(int)startPos.Y + j][(int)startPos.X + i].CollidableWithTile(mask))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public Tile[][] GetTiles(Rectangle rect, bool directLink)
        {
            return GetTiles(rect, directLink, Vector2.Zero, false);
        }

        /// <summary>
        /// The selection is first shifted by the layer offset, minus the camera position when
        /// offsetByCamera is set, then cut to the tiles it covers in the same way as
        /// HasCollidableTileOfType.
        /// </summary>
        public Tile[][] GetTiles(Rectangle selectionRect, bool directLink, Vector2 screenPosRatio, bool offsetByCamera)
        {
            Rectangle layerRect = new Rectangle();
            layerRect.Width = Width * _tileScale;
            layerRect.Height = Height * _tileScale;

            Vector2 cameraOffset = Scene2d.Active.CurrentCamera != null & offsetByCamera ? Scene2d.Active.CurrentCamera.Position2D : Vector2.Zero;

            Vector2 layerOffset = GetLayerOffset(screenPosRatio) - cameraOffset;
            selectionRect.X += (int)layerOffset.X;
            selectionRect.Y += (int)layerOffset.Y;

            Vector2 startPos, endPos;
            if (layerRect.Intersects(selectionRect))
            {
                startPos.X = (float)Math.Floor((float)selectionRect.X / _tileScale);
                startPos.X = MathHelper.Clamp(startPos.X, 0, Width - 1);
                startPos.Y = (float)Math.Floor((float)selectionRect.Y / _tileScale);
                startPos.Y = MathHelper.Clamp(startPos.Y, 0, Height - 1);

                endPos.X = (float)Math.Ceiling((float)(selectionRect.X + selectionRect.Width) / _tileScale);
                endPos.X = MathHelper.Clamp(endPos.X, 0, Width);
                endPos.Y = (float)Math.Ceiling((float)(selectionRect.Y + selectionRect.Height) / _tileScale);
                endPos.Y = MathHelper.Clamp(endPos.Y, 0, Height);

                if (_tilesetTextures.Count > 0)
                {
                    var sW = (int)(endPos.X - startPos.X);
                    var sH = (int)(endPos.Y - startPos.Y);

                    Tile[][] tiles = new Tile[sH][];

                    for (int j = 0; j < endPos.Y - startPos.Y; j++)
                    {
                        tiles[j] = new Tile[sW];
                        for (int i = 0; i < endPos.X - startPos.X; i++)
                        {
                            // A direct link shares the map's Tile objects. Otherwise new tiles
                            // carry only the ID and Effect.
                            if (directLink)
                            {
                                tiles[j][i] = _tilemap[(int)startPos.Y + j][(int)startPos.X + i];
                            }
                            else
                            {
                                tiles[j][i] = new Tile(_tilemap[(int)startPos.Y + j][(int)startPos.X + i].TileID);
                                tiles[j][i].Effect = _tilemap[(int)startPos.Y + j][(int)startPos.X + i].Effect;
                            }
                        }
                    }
                    return tiles;
                }
            }
            return null;
        }

        /// <summary>
        /// Tests tiles from the ray's start tile outward in the ray's direction. The counts are
        /// ceil(|d| / TileScale) + 1 per axis, clamped to the map. Example at scale 8 with d (20,
        /// -5): 4 columns to the right and 2 rows upward. Returns whether any tile reported a hit.
        /// If none did, intersection stays at ray.End.
        /// </summary>
        public bool RayCast(RayCastInfo ray, out Vector2 intersection)
        {
            intersection = ray.End;
            bool intersected = false;

            var playfield = Scene2d.Active.Playfield;

            Vector2 dir = ray.End - ray.Start;
            Vector2 layerPosRatio = playfield.GetMainLayerPosRatio(Scene2d.Active.CurrentCamera);
            Vector2 tilePos = ConvertCoordToTile(ray.Start, layerPosRatio, true);

            Vector2 tileCount = dir / TileScale;
            tileCount.X = ParisMath.Clamp((float)Math.Ceiling(Math.Abs(tileCount.X)) + 1, 0, Width);
            tileCount.Y = ParisMath.Clamp((float)Math.Ceiling(Math.Abs(tileCount.Y)) + 1, 0, Height);

            // Math.Sign gives 0 for an axis the ray does not move along, so that axis stays on the
            // start tile.
            int xDir = Math.Sign(dir.X);
            int yDir = Math.Sign(dir.Y);

            // Starts at the full ray length, so any hit is closer on at least the axis where it
            // shortens the ray.
            Vector2 intersectDist = ray.Start - intersection;

            for (int ty = 0; ty < tileCount.Y; ty++)
            {
                int yPos = (int)tilePos.Y + (ty * yDir);
                for (int tx = 0; tx < tileCount.X; tx++)
                {
                    int xPos = (int)tilePos.X + (tx * xDir);
                    if (xPos >= 0 && xPos < Width && yPos >= 0 && yPos < Height)
                    {
                        var tile = TileMap[yPos][xPos];
                        Vector2 position = new Vector2(xPos * TileScale, yPos * TileScale);
                        Vector2 newRayEnd;
                        if (tile.TestCollision(ray, position, TileScale, out newRayEnd))
                        {
                            intersected = true;
                            // X and Y are kept separately, each taking the hit nearest the start
                            // on that axis, so the result can combine coordinates from two
                            // different tiles.
                            var newX = ray.Start.X - newRayEnd.X;
                            if (Math.Abs(newX) < Math.Abs(intersectDist.X))
                            {
                                intersection.X = newRayEnd.X;
                                intersectDist.X = newX;
                            }
                            var newY = ray.Start.Y - newRayEnd.Y;
                            if (Math.Abs(newY) < Math.Abs(intersectDist.Y))
                            {
                                intersection.Y = newRayEnd.Y;
                                intersectDist.Y = newY;
                            }
                        }
                    }
                }
            }
            return intersected;
        }

        private Tile GetTileAtCoordPos(Vector2 pos)
        {
            // Returns null off the grid. Fractional coordinates are compared as they are, then
            // truncated for indexing.
            return pos.Y < 0 || pos.Y >= TileMap.Length || pos.X < 0 || pos.X >= TileMap[(int)pos.Y].Length ? null : TileMap[(int)pos.Y][(int)pos.X];
        }

        /// <summary>
        /// Clears only the ID of the tile under screenPos, leaving its Effect. ConvertCoordToTile
        /// already clamps the high side to the last tile.
        /// </summary>
        public void RemoveTile(Vector2 screenPos)
        {
            Vector2 layerPosRatio = Scene2d.Active.Playfield.GetMainLayerPosRatio(Scene2d.Active.CurrentCamera);
            Vector2 tilePos = ConvertCoordToTile(screenPos, layerPosRatio, true);
            if (tilePos.X < Width && tilePos.Y < Height)
                _tilemap[(int)tilePos.Y][(int)tilePos.X].TileID = 0;
        }

        public bool IsPositionInsideLayer(Vector2 screenPos)
        {
            // Checks world units with the layer's origin at 0, before any camera or parallax
            // adjustment.
            return screenPos.X >= 0 && screenPos.Y >= 0 && screenPos.Y < Height * TileScale && screenPos.X < Width * TileScale;
        }

        public Rectangle GetLayerRect()
        {
            return new Rectangle(0, 0, Width * TileScale, Height * TileScale);
        }

        /// <summary>
        /// Clamps to valid indices. With an empty map the upper bound becomes -1.
        /// </summary>
        public Vector2 ClampTilePosition(Vector2 tilePosition)
        {
            Vector2 ret = tilePosition;
            ret.X = ParisMath.Clamp(ret.X, 0, Width - 1);
            ret.Y = ParisMath.Clamp(ret.Y, 0, Height - 1);
            return ret;
        }

        /// <summary>
        /// Get the tile at the screen position
        /// </summary>
        /// <param name="screenPos">Screen position to pick</param>
        /// <param name="isOffsetByCamera">true screenPos is real screen position, false screenPos already offset by the camera position</param>
        /// <returns></returns>
        public Tile GetTileAtPosition(Vector2 screenPos, bool isOffsetByCamera)
        {
            // The bounds test uses the raw screenPos, before the camera and parallax offset is
            // applied by the conversion below.
            if (!IsPositionInsideLayer(screenPos))
            {
                return null;
            }

            Vector2 layerPosRatio = Scene2d.Active.Playfield.GetMainLayerPosRatio(Scene2d.Active.CurrentCamera);
            Vector2 tilePos = ConvertCoordToTile(screenPos, layerPosRatio, isOffsetByCamera);
            if (tilePos.X >= 0 && tilePos.Y >= 0 && tilePos.Y < _tilemap.Length && tilePos.X < _tilemap[(int)tilePos.Y].Length)
                return _tilemap[(int)tilePos.Y][(int)tilePos.X];
            else
                return null;
        }

        /// <summary>
        /// Returns tile (x, y)'s world rectangle. A HALF_TILE tile keeps only its lower half, or
        /// its upper half when flipped vertically. Example at scale 8: tile (2, 3) is (16, 24, 8,
        /// 8), and a half tile is (16, 28, 8, 4).
        /// </summary>
        public Rectangle GetTileBounds(int x, int y)
        {
            Rectangle ret = new Rectangle(x * TileScale, y * TileScale, TileScale, TileScale);

            Tile tile = GetTileAtCoordPos(new Vector2(x, y));
            if (tile != null)
            {
                if ((tile.Mask & PlayfieldFlag.HALF_TILE) != 0)
                {
                    ret.Height /= 2;

                    if (((int)tile.Effect & (int)SpriteEffects.FlipVertically) == 0)
                    {
                        ret.Y += ret.Height;
                    }
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Convert a world position to a tile position
        /// </summary>
        /// <param name="screenPos">A world position</param>
        /// <param name="screenPosRatio">The parallax to use.</param>
        /// <param name="isOffsetByCamera">Should we remove the camera offset or not.</param>
        /// <returns></returns>
        public Vector2 ConvertCoordToTile(Vector2 screenPos, Vector2 screenPosRatio, bool isOffsetByCamera = false)
        {
            // Update layer camera offset
            Vector2 cameraOffset = GetLayerOffset(screenPosRatio);
            // The single & evaluates both sides, and the camera position is subtracted only when
            // the flag is set and a camera exists.
            if (Scene2d.Active.CurrentCamera != null & isOffsetByCamera) cameraOffset -= Scene2d.Active.CurrentCamera.Position2D;

            // Negative input is clamped to zero before the offset is added.
            if (screenPos.X < 0) screenPos.X = 0;
            if (screenPos.Y < 0) screenPos.Y = 0;

            // Offset the position by the camera and layer position
            Vector2 newPos = screenPos + cameraOffset;

            // Convert in tile coordinate
            Vector2 tilePos = default(Vector2);
            // Example: screenPos (100, 50) with offset (40, 0) at scale 8 gives tile (17, 6).
            tilePos.X = (float)Math.Floor((float)newPos.X / TileScale);
            tilePos.Y = (float)Math.Floor((float)newPos.Y / TileScale);

            // Only the high side is clamped, to the last column and row, and only when the map has
            // columns. A negative offset can still give a negative tile position.
            if (Width > 0)
            {
                if (tilePos.X >= Width) tilePos.X = Width - 1;
                if (tilePos.Y >= Height) tilePos.Y = Height - 1;
            }

            return tilePos;
        }

        /// <summary>
        /// Convert the tile position to a world position
        /// </summary>
        /// <param name="tilePos">A tile position</param>
        /// <param name="screenPosRatio">The parallax to use.</param>
        /// <param name="offsetByCamera">Should we remove the camera offset or not.</param>
        /// <returns></returns>
        public Vector2 ConvertTileToCoord(Vector2 tilePos, Vector2 screenPosRatio, bool offsetByCamera)
        {
            // Update layer camera offset
            Vector2 cameraOffset = GetLayerOffset(screenPosRatio);
            // Uses the same offset as ConvertCoordToTile, so the two conversions undo each other
            // apart from rounding to the tile centre.
            if (Scene2d.Active.CurrentCamera != null & offsetByCamera) cameraOffset -= Scene2d.Active.CurrentCamera.Position2D;

            if (tilePos.X < 0) tilePos.X = 0;
            if (tilePos.Y < 0) tilePos.Y = 0;

            int tileSize = TileScale;

            Vector2 screenPos = new Vector2();
            // Returns the tile's centre. The integer half size gives 3 * 8 + 4 = 28 for tile 3 at
            // scale 8.
            screenPos.X = tilePos.X * tileSize + tileSize / 2;
            screenPos.Y = tilePos.Y * tileSize + tileSize / 2;

            // Offset the position back by the camera and layer position
            return screenPos - cameraOffset;
        }

        /// <summary>
        /// Rounds X and Y to the nearest multiple of the collision layer's TileScale, with a
        /// remainder of exactly half rounding down. Fractions are kept. Example at scale 8: 12
        /// gives 8, 13 gives 16, and 13.5 gives 16.5. Z is unchanged.
        /// </summary>
        public static Vector3 SnapToTile(Vector3 pos)
        {
            var tileScale = Scene2d.Active.Playfield.CollisionLayer.TileScale;
            var tmp = ((int)pos.X) % tileScale;
            pos.X = (pos.X - (tmp <= tileScale / 2 ? tmp : tmp - tileScale));
            tmp = ((int)pos.Y) % tileScale;
            pos.Y = (pos.Y - (tmp <= tileScale / 2 ? tmp : tmp - tileScale));
            return pos;
        }

        public static Rectangle SnapRectToTile(Vector3 position, Rectangle rect)
        {
            return SnapRectToTile(position, rect, SnapMode.FullTile, SnapMode.FullTile);
        }

        /// <summary>
        /// Snaps the rectangle's world-space corner (position plus rect offset) to a grid on each
        /// axis, and rounds its width and height to the nearest step. The step is the collision
        /// TileScale for FullTile, half of it for HalfTile, and 1 for None, which leaves that axis
        /// unchanged. Example with HalfTile at scale 8 (step 4): width 10 becomes 8 and width 11
        /// becomes 12.
        /// </summary>
        public static Rectangle SnapRectToTile(Vector3 position, Rectangle rect, SnapMode horizontal, SnapMode vertical)
        {
            var tileScale = horizontal != SnapMode.None ? Scene2d.Active.Playfield.CollisionLayer.TileScale : 1;
            if (horizontal == SnapMode.HalfTile)
                tileScale /= 2;
            var tileScale2 = vertical != SnapMode.None ? Scene2d.Active.Playfield.CollisionLayer.TileScale : 1;
            if (vertical == SnapMode.HalfTile)
                tileScale2 /= 2;
            var tmp = ((int)position.X + rect.Left) % tileScale;
            rect.X = (rect.X - (tmp <= tileScale / 2 ? tmp : tmp - tileScale));
            tmp = ((int)position.Y + rect.Y) % tileScale2;
            rect.Y = (rect.Y - (tmp <= tileScale2 / 2 ? tmp : tmp - tileScale2));
            tmp = rect.Height % tileScale2;
            rect.Height = (rect.Height - (tmp <= tileScale2 / 2 ? tmp : -tmp + tileScale2));
            tmp = rect.Width % tileScale;
            rect.Width = (rect.Width - (tmp <= tileScale / 2 ? tmp : -tmp + tileScale));
            return rect;
        }
        #endregion

        /// <summary>
        /// Per-axis grid choice for SnapRectToTile.
        /// </summary>
        public enum SnapMode
        {
            None,
            HalfTile,
            FullTile
        };

        /// <summary>
        /// Saves and loads a TileLayer as binary data after the base layer fields. Read must
        /// consume fields in exactly the order Write produces them.
        /// </summary>
        public class TileLayerReadWriter : LayerReadWriter
        {
            public override string LinkedClass()
            {
                return typeof(TileLayer).FullName;
            }

            /// <summary>
            /// Always written by Write. Read accepts older files: version 1 adds
            /// AutoGenerateCollisions, 2 adds SuperParallaxSpeed and 3 adds the priority ID.
            /// </summary>
            private int CURRENT_VERSION = 3;

            /// <summary>
            /// Stored as one byte before the tile data. The declaration order matters because
            /// GetTileIDSize compares the values with &lt;.
            /// </summary>
            private enum IDType
            {
                IDByte,
                IDInt16,
                IDInt32
            }

            /// <summary>
            /// Finds the narrowest width that fits every ID: 255 or less fits a byte, up to 32767
            /// fits Int16, and anything larger needs Int32. Example: IDs {3, 300} give Int16. An
            /// Int32 result cannot be lowered by later tiles.
            /// </summary>
            private IDType GetTileIDSize(TileLayer layer)
            {
                IDType type = IDType.IDByte;
                for (int j = 0; j < layer.TileMap.Length; j++)
                {
                    for (int i = 0; i < layer.TileMap[j].Length; i++)
                    {
                        if (layer.TileMap[j][i].TileID > 32767)
                        {
                            type = IDType.IDInt32;
                        }
                        else if (layer.TileMap[j][i].TileID > 255)
                        {
                            if (type < IDType.IDInt16)
                            {
                                type = IDType.IDInt16;
                            }
                        }
                    }
                }
                return type;
            }

            public override void Read(BinaryReader reader, ref object obj)
            {
                if (obj == null)
                {
                    // A new layer starts with a 1x1 placeholder map, which is replaced once the
                    // real map is read below.
                    obj = new TileLayer();
                }

                base.Read(reader, ref obj);
                TileLayer tileLayer = (TileLayer)obj;

                int version = reader.ReadInt16();
                // TilesetWidth is read before TileSize, so the recorded layout width is in place
                // before the TileSize setter runs.
                tileLayer.TilesetWidth = reader.ReadInt16();
                tileLayer.TileSize = reader.ReadInt16();
                tileLayer.TileScale = reader.ReadInt16();
                // The nested class can use the private setter. A non-empty path read here is then
                // kept by the non-forced UpdateTilesetInfoPath in Init.
                tileLayer.TilesetInfoPath = reader.ReadString();
                // Assigning through the property triggers texture loading. Any renumbering this
                // causes acts on the map that is about to be replaced.
                tileLayer.TilesetFilename = reader.ReadString();

                if (version >= 1)
                {
                    tileLayer.AutoGenerateCollisions = reader.ReadBoolean();
                }
                if (version >= 2)
                {
                    tileLayer.SuperParallaxSpeed = NetworkHelper.ReadVector2(reader);
                }
                if (version >= 3)
                {
                    tileLayer.Priority.ID = reader.ReadString();
                }

                // Width comes before height, each as Int16, matching Write.
                int tileMapWidth = reader.ReadInt16();
                int tileMapHeight = reader.ReadInt16();
                IDType type = (IDType)reader.ReadByte();

                tileLayer.TileMap = new Tile[tileMapHeight][];

                for (int j = 0; j < tileMapHeight; j++)
                {
                    tileLayer.TileMap[j] = new Tile[tileMapWidth];
                    for (int i = 0; i < tileMapWidth; i++)
                    {
                        Tile tile = null;
                        switch (type)
                        {
                            case IDType.IDByte:
                                tile = new Tile(reader.ReadByte());
                                break;
                            case IDType.IDInt16:
                                tile = new Tile(reader.ReadInt16());
                                break;
                            case IDType.IDInt32:
                                tile = new Tile(reader.ReadInt32());
                                break;
                        }

                        // SpriteEffects
                        tile.Effect = (SpriteEffects)reader.ReadByte();

                        tileLayer.TileMap[j][i] = tile;
                    }
                }
            }

            public override void Write(BinaryWriter writer, object obj, bool writeType)
            {
                TileLayer tileLayer = (TileLayer)obj;
                base.Write(writer, tileLayer, writeType);

                // All optional fields are always written, so the output is always read back with
                // every version branch active.
                int version = CURRENT_VERSION;
                writer.Write((short)version);
                writer.Write((short)tileLayer.TilesetWidth);
                writer.Write((short)tileLayer.TileSize);
                writer.Write((short)tileLayer.TileScale);
                writer.Write(tileLayer.TilesetInfoPath);
                writer.Write(tileLayer.TilesetFilename);

                writer.Write(tileLayer.AutoGenerateCollisions);

                NetworkHelper.Write(writer, tileLayer.SuperParallaxSpeed);

                writer.Write(tileLayer.Priority.ID);

                // Width is taken from row 0, so every row is expected to share that length. Write
                // then loops over each row's own length.
                writer.Write((short)tileLayer.Width);
                writer.Write((short)tileLayer.Height);
                IDType type = GetTileIDSize(tileLayer);
                writer.Write((byte)type);
                for (int j = 0; j < tileLayer.TileMap.Length; j++)
                {
                    for (int i = 0; i < tileLayer.TileMap[j].Length; i++)
                    {
                        switch (type)
                        {
                            case IDType.IDByte:
                                writer.Write((byte)tileLayer.TileMap[j][i].TileID);
                                break;
                            case IDType.IDInt16:
                                writer.Write((short)tileLayer.TileMap[j][i].TileID);
                                break;
                            case IDType.IDInt32:
                                writer.Write((int)tileLayer.TileMap[j][i].TileID);
                                break;
                        }
                        // SpriteEffects
                        writer.Write((byte)tileLayer.TileMap[j][i].Effect);
                    }
                }
            }
        }
    }
}
