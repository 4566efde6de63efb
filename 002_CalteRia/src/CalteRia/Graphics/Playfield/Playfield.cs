/*
 * Holds a level's ordered layer list, with a collision tile layer expected at index 0 and one
 * game-object layer, and passes each lifecycle step to the layers. InitLayers finds or appends the
 * game-object layer, Init then initialises layers and collects their shared tilesets, and Tick,
 * PostTick and Render run each frame. Render draws layers by priority and draws slices of game
 * objects between them. UpdateCollision can rebuild the collision layer from tile layers that
 * auto-generate collisions. For 3D playfields a heightmap is derived column by column from the
 * collision layer's wall and diagonal masks, and the height and flag queries map world pixels to
 * its cells.
 */
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.System.Utilities;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using static Microsoft.Xna.Framework.Graphics.SpriteBatch;
using System;
using CalteRia.Context;
using Paris;


namespace CalteRia.Graphics.Playfield
{
    // This allows us to use nested child classes with the XmlSerialized hierarchy, so we can use interfaces with Read/Write and type readers
    [XmlInclude(typeof(TileLayer))]
    [XmlInclude(typeof(Layer))]
    [XmlInclude(typeof(GameObjectLayer))]
    public class Playfield
    {
        /// <summary>
        /// Tileset path given to the collision layer; PlayfieldReadWriter keeps a loaded first tile
        /// layer only when its tileset is this path.
        /// </summary>
        public const string COLLISION_KIT = "Editor\\collisionkit";

        /// <summary>
        /// Ordered layers; CollisionLayer always reads index 0, and index order is the order of
        /// every per-layer pass.
        /// </summary>
        private List<Layer> _layerList = new List<Layer>();
        /// <summary>
        /// Distinct tilesets used by tile layers, rebuilt by PopulateTilesets so each is reset and
        /// animated once even when several layers share it.
        /// </summary>
        private List<Tileset> _tilesets = new List<Tileset>();
        /// <summary>
        /// Set by InitLayers and null until then, while Init, Render and RenderOverlay dereference
        /// it through GOLayer.
        /// </summary>
        private GameObjectLayer _gameObjectLayer = null;

        /// <summary>
        /// Rebuilt by GenerateHeightMap for 3D playfields with the collision layer's Height as rows
        /// and Width as columns; height and flag queries return defaults while it is null.
        /// </summary>
        public HeightmapInfo[][] Heightmap { set; get; } = null;


        /// <summary>
        /// Runtime-only objects excluded from XML; Init adds both to the game-object layer outside
        /// editor mode.
        /// </summary>
        [XmlIgnore]
        public ColorOverlayGameObject BackgroundColorOverlay { set; get; } = new ColorOverlayGameObject { Name = "OVERLAY_BackgroundColorOverlay", InstanceRenderPriority = new RenderPriorityID("BackgroundFlash") };

        [XmlIgnore]
        public ColorOverlayGameObject ForegroundColorOverlay { set; get; } = new ColorOverlayGameObject {Name = "OVERLAY_ForegroundColorOverlay", InstanceRenderPriority = new RenderPriorityID("AboveForegroundVFX")};

        public bool Is3D { get; set; } = false;

        public Playfield()
        {
        }

        /// <summary>
        /// A new playfield starts with only the collision layer at index 0; the parameterless
        /// constructor leaves the list empty for a reader to fill.
        /// </summary>
        public Playfield(bool isNew)
        {
            if (isNew)
            {
                InsertSpecialTileLayer(0, "Collision", COLLISION_KIT);
            }
        }

        public List<Layer> LayerList { get { return _layerList; } }

        [XmlIgnore]
        public TileLayer CollisionLayer { get { return (TileLayer)LayerList[0]; } }

        [XmlIgnore]
        public GameObjectLayer GOLayer { get { return _gameObjectLayer; } }

        public bool HasMiniMap { set; get; }

        [XmlIgnore]
        public bool FreezeTileAnimations { set; get; }

        [XmlIgnore]
        public bool HideOverlayLayer { set; get; } 

        public Layer GetLayer(int layerIndex)
        {
            if (layerIndex >= 0 && layerIndex < LayerList.Count)
            {
                return LayerList[layerIndex];
            }
            return null;
        }

        public TileLayer GetTileLayer(int layerIndex)
        {
            Layer layer = GetLayer(layerIndex);
            if (layer is TileLayer)
            {
                TileLayer tileLayer = (TileLayer)layer;

                return tileLayer;
            }

            return null;
        }

        /// <summary>
        /// Needs InitLayers to have run first, since outside editor mode GOLayer is dereferenced
        /// straight away.
        /// </summary>
        public virtual void Init()
        {
            if (!ContextManager.Singleton.EditorMode)
            {
                GOLayer.InsertGameObject(0, BackgroundColorOverlay, true);
                GOLayer.InsertGameObject(0, ForegroundColorOverlay, true);
            }

            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].Init();

                // The collision layer is initialised like any other but hidden from the normal
                // pass; Render draws it separately at the end.
                if (LayerList[i] is TileLayer)
                {
                    TileLayer tileLayer = (TileLayer)LayerList[i];
                    if (tileLayer != null && tileLayer == CollisionLayer)
                    {
                        tileLayer.Hidden = true;
                    }
                }
            }

            // Tilesets are gathered after every layer's Init so each tile layer's Tileset is read
            // afterwards; the zero-time tick updates them once before the first frame.
            PopulateTilesets();
            FreezeTileAnimations = false;
            UpdateTilesets(0.0f);

            // The heightmap is derived from the collision layer, so it is built last.
            if (Is3D) GenerateHeightMap();
        }

        public TileLayer InsertSpecialTileLayer(int index, string description, string tilesetPath)
        {
            TileLayer tileLayer = new TileLayer(true);
            tileLayer.TilesetFilename = tilesetPath;
            tileLayer.Description = description;
            LayerList.Insert(index, tileLayer);

            return tileLayer;
        }

        private void PopulateTilesets()
        {
            // Rebuilt from scratch, so tilesets no longer used by any tile layer drop out.
            _tilesets.Clear();

            for (int i = 0; i < LayerList.Count; ++i)
            {
                Layer l = LayerList[i];
                if (l is TileLayer)
                {
                    TileLayer tileLayer = (TileLayer)l;
                    Tileset tileset = tileLayer.Tileset;

                    if (tileset != null)
                    {
                        // Reference check keeps one entry per shared tileset, so Reset and Tick
                        // run once per tileset rather than once per layer.
                        if (!_tilesets.Contains(tileset))
                        {
                            tileset.Reset();
                            _tilesets.Add(tileset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every layer and keeps the last GameObjectLayer found. If there is none, a new one
        /// is appended at the end of the list, where the next write also saves it.
        /// </summary>
        public virtual void InitLayers()
        {
            for (int i = 0; i < LayerList.Count; i++)
            {
                if (LayerList[i] is GameObjectLayer)
                {
                    GameObjectLayer goLayer = (GameObjectLayer)LayerList[i];
                    _gameObjectLayer = goLayer;
                }
            }

            //Backwards compat: if no G.O. layer is set, make a new goLayer and put it at the end
            if (_gameObjectLayer == null)
            {
                _gameObjectLayer = new GameObjectLayer();
                _gameObjectLayer.Description = "Game Object Layer";

                LayerList.Add(_gameObjectLayer);
            }
        }

        public virtual void Load()
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].Load();
            }
        }

        /// <summary>
        /// Layers tick first, then tile animations advance unless FreezeTileAnimations is set.
        /// </summary>
        public virtual void Tick(float deltaTime)
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].Tick(deltaTime);
            }

            if(!FreezeTileAnimations)
            {
                UpdateTilesets(deltaTime);
            }

        }

        /// <summary>
        /// Only layers receive the freeze-frame tick; tilesets do not advance.
        /// </summary>
        public virtual void TickFreezeFrame(float deltaTime)
        {
            for(int i = 0; i < LayerList.Count; ++i)           
            {
                LayerList[i].TickFreezeFrame(deltaTime);
            }
        }

        public void UpdateTilesets(float deltaTime)
        {
            foreach (Tileset tileset in _tilesets)
            {
                tileset.Tick(deltaTime);
            }
        }

        public virtual void PostTick(float deltaTime)
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].PostTick(deltaTime);
            }
        }

        public virtual void Uninit()
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].Uninit();
            }
        }

        /// <summary>
        /// Clears the runtime flags and resets layers; tilesets are reset separately by
        /// ResetTilesets, which also rebuilds collision.
        /// </summary>
        public virtual void Reset()
        {
            FreezeTileAnimations = false;
            HideOverlayLayer = false;

            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].Reset();
            }
        }

        public void ResetTilesets()
        {
            foreach (Tileset tileset in _tilesets)
            {
                tileset.Reset();
            }
            UpdateCollision();
        }

        /// <summary>
        /// Gives the camera position as a fraction of how far it can scroll across the collision
        /// layer, for every layer's Render. Example: a 100×50 layer with TileScale 16 spans
        /// 1600×800; a 320×180 view at zoom 1 leaves 1280×620 of travel, so camera X 640 gives
        /// ratio X 0.5. An axis where the world is no larger than the view stays 0, avoiding
        /// division by zero or a negative span. No camera gives zero.
        /// </summary>
        public Vector2 GetMainLayerPosRatio(GameCamera2d camera)
        {
            if (camera != null)
            {
                Vector2 cameraPosition = camera.Position2D.Truncate();
                Vector2 cameraSizeZoom = camera.Size / camera.Zoom;
                Vector2 worldSize = (CollisionLayer.Size * CollisionLayer.TileScale) - cameraSizeZoom;
                Vector2 posRatio = Vector2.Zero;

                if (worldSize.X > 0.0f) posRatio.X = cameraPosition.X / worldSize.X;
                if (worldSize.Y > 0.0f) posRatio.Y = cameraPosition.Y / worldSize.Y;

                return posRatio;
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Draws layers from index 1 upward, skipping the collision and game-object layers, with
        /// game-object slices between them, then the remaining game objects, then the collision
        /// layer last at depth 0. Each layer's forced tint is applied around its own draw and the
        /// caller's tint is restored before the collision layer.
        /// </summary>
        public virtual void Render()
        {
            GameCamera2d camera = Scene2d.Active.CurrentCamera;
            Vector2 posRatio = GetMainLayerPosRatio(camera);
            GameObjectLayer goLayer = GOLayer;
            Renderer renderer = Renderer.Singleton;

            Color? originalTint = renderer.ForcedTint;

            // topPriority holds the lowest layer priority seen so far, starting at 1;
            // layerBeforeFirstGOLayer is where the previous game-object slice ended.
            float layerBeforeFirstGOLayer = 1.0f;
            float topPriority = 1.0f;
            float defaultDepth = 0.0f;

            for (int i = 1; i < LayerList.Count; ++i)
            {
                Layer layer = LayerList[i];

                if (!layer.ShouldRender() || layer == goLayer)
                    continue;

                renderer.ForcedTint = layer.ForcedTint;

                // Example: layers with priorities 0.8 then 0.5 give game-object slices 1.0–0.8 and
                // 0.8–0.5, each drawn just before the layer that closes it, and a final 0.5–0
                // slice after the loop. A layer with a higher priority than an earlier one keeps
                // the current topPriority, so it draws at the same depth and no slice is drawn for
                // it.
                if (topPriority > layer.GetLayerPriority())
                {
                    topPriority = layer.GetLayerPriority();
                }

                if (topPriority != layerBeforeFirstGOLayer)
                {
                    renderer.ForcedTint = goLayer.ForcedTint;
                    goLayer.Render(layerBeforeFirstGOLayer, topPriority, posRatio);
                    // Tint is cleared after the slice and the layer's own tint set again before it
                    // draws.
                    renderer.ForcedTint = null;
                }

                renderer.ForcedTint = layer.ForcedTint;
                layer.Render(topPriority, topPriority, posRatio);
                layerBeforeFirstGOLayer = topPriority;
            }

            renderer.ForcedTint = goLayer.ForcedTint;
            goLayer.Render(topPriority, 0.0f, posRatio);

            renderer.ForcedTint = originalTint;
            // Collision draws semi-transparent, alpha 192 of 255, under the caller's original
            // forced tint.
            CollisionLayer.ColorTint = Color.FromNonPremultiplied(255, 255, 255, 192);
            CollisionLayer.Render(defaultDepth, defaultDepth, posRatio);
        }

        public void RenderOverlay()
        {
            GameCamera2d camera = Scene2d.Active.CurrentCamera;
            Renderer renderer = Renderer.Singleton;

            // Translating by the negated, floored camera position puts the overlay in camera space
            // at whole-pixel offsets; Pop runs even when the overlay is hidden, so the push is
            // always balanced.
            Vector2 pushTranslateVector = -camera.Position2D.GetFloor();            
            renderer.Push(false, pushTranslateVector, camera.RenderViewport, 1.0f, true);

            if (!HideOverlayLayer)
            {
                GOLayer.RenderOverlay();
            }    

            renderer.Pop();
        }

        /// <summary>
        /// Unlike Render, the minimap, debug and editor passes go to every layer, including index 0
        /// and the game-object layer.
        /// </summary>
        public void RenderMinimap(Rectangle zone, float ratio)
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].RenderMinimap(zone, ratio);
            }
        }

        public void RenderDebug()
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].RenderDebug();
            }
        }

        public void RenderDebugMultiplayer()
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].RenderDebugMultiplayer();
            }
        }

        public void RenderEditor()
        {
            for (int i = 0; i < LayerList.Count; ++i)
            {
                LayerList[i].RenderEditor();
            }
        }

        /// <summary>
        /// Only the upper bound is asserted. Collision is rebuilt afterwards; when no remaining
        /// tile layer auto-generates collisions, the collision layer keeps its current tiles.
        /// </summary>
        public void DeleteLayer(int layerId)
        {
            Assert.Throw(layerId < LayerList.Count, "Trying to delete invalid layer");
            LayerList.RemoveAt(layerId);
            UpdateCollision();
        }

        /// <summary>
        /// True as soon as any tile layer, the collision layer included, has AutoGenerateCollisions
        /// set.
        /// </summary>
        public bool GetCollisionsAutogenerated()
        {
            TileLayer defaultCollisionLayer = CollisionLayer;
            foreach (Layer l in LayerList)
            {
                if (l is TileLayer)
                {
                    TileLayer tileLayer = (TileLayer)l;
                    if (tileLayer.AutoGenerateCollisions)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the collision layer from every auto-generating tile layer, then regenerates the
        /// heightmap whenever Is3D is set, even when collisions were not rebuilt.
        /// </summary>
        public void UpdateCollision()
        {
            if (GetCollisionsAutogenerated())
            {
                TileLayer defaultCollisionLayer = CollisionLayer;
                // Size is zeroed, then grown with Vector2.Max over each contributing layer, so the
                // collision layer ends as large as the largest of them on each axis; the copy
                // below indexes it with each such layer's coordinates.
                defaultCollisionLayer.Size = Vector2.Zero;

                foreach (Layer l in LayerList)
                {
                    if (l is TileLayer)
                    {
                        TileLayer tileLayer = (TileLayer)l;
                        // Layers not yet initialised are initialised before their size, tileset
                        // and tile map are read.
                        if (!tileLayer.IsInitalized)
                            tileLayer.Init();

                        // Just to be compatible with the parallax layer technics ( even if I want to remove this support from new games)
                        if (tileLayer.AutoGenerateCollisions && tileLayer.Tileset != null && tileLayer.Tileset.Info.Collisions != null)
                        {
                            defaultCollisionLayer.Size = Vector2.Max(defaultCollisionLayer.Size, tileLayer.Size);
                        }
                    }
                }

                Tile[][] collisionTileMap = defaultCollisionLayer.TileMap;

                //Clear the collision tile map
                for (int i = 0; i < defaultCollisionLayer.Height; ++i)
                {
                    for (int j = 0; j < defaultCollisionLayer.Width; ++j)
                        collisionTileMap[i][j].TileID = 0;
                }

                foreach (Layer l in LayerList)
                {
                    if (l is TileLayer)
                    {
                        TileLayer tileLayer = (TileLayer)l;

                        if (tileLayer.AutoGenerateCollisions && tileLayer.Tileset != null && tileLayer.Tileset.Info.Collisions != null)
                        {
                            TilesetInfo info = tileLayer.Tileset.Info;
                            Tile[][] layerTileMap = tileLayer.TileMap;
                            int layerWidth = tileLayer.Width;
                            int layerHeight = tileLayer.Height;

                            for (int i = 0; i < layerHeight; ++i)
                            {
                                for (int j = 0; j < layerWidth; ++j)
                                {
                                    // Tile IDs are 1-based with 0 meaning empty, so ID 5 reads
                                    // Collisions[4]; an empty tile gives index -1 and IDs past the
                                    // table give no collision.
                                    int tileIndex = layerTileMap[i][j].TileID - 1;
                                    int collision = 0;

                                    if (tileIndex >= 0 && tileIndex < info.Collisions.Length)
                                    {
                                        collision = info.Collisions[tileIndex];
                                    }

                                    // Only positive values are written, so a later layer
                                    // overwrites an earlier one only where it has collision, and
                                    // the source tile's Effect goes with it.
                                    if (collision > 0)
                                    {
                                        collisionTileMap[i][j].TileID = collision;
                                        collisionTileMap[i][j].Effect = layerTileMap[i][j].Effect;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (Is3D) GenerateHeightMap();
        }

        /// <summary>
        /// Scans column x from the bottom row up. i is the screen row being scanned and j the next
        /// heightmap row to fill; j moves only when a row is written, so a wall raises the height
        /// without using heightmap rows, and floor above a wall lands that many rows lower.
        /// Example, TileScale 16, Height 10: floor rows 9–7, wall rows 6–5, floor rows 4–0 fill
        /// heightmap rows 9–7 with 0 and rows 6–3 with 32; ScreenSpaceHeight is 0 for rows 9–7 and
        /// 32 for rows 6–1; the final loop gives rows 0–2 height 32.
        /// </summary>
        private void GenHeightMapColumn(int x)
        {
            TileLayer layer = CollisionLayer;

            short prevHeight = 0;
            int i = layer.Height - 1;
            int j = i;
            // A 32767 from FindHeight means a wall reached the top row, and it ends the scan; row
            // 0 is never passed to FindHeight.
            while (prevHeight != 32767 && i > 0)
            {
                FindHeight(layer, x, i, out short height, out int tileDepth, out PlayfieldFlag diagMask);

                if (height == 32767)
                {
                    prevHeight = height;
                }
                else
                {
                    prevHeight += height;
                }

                while (tileDepth > 0)
                {
                    // Every tile of a floor run (height 0) writes a heightmap row, but a diagonal
                    // run with non-zero height writes only its first row because diagMask is
                    // cleared after that write; wall rows write none.
                    if (height == 0 || diagMask != PlayfieldFlag.NONE)
                    {
                        Tile tile = layer.TileMap[j][x];
                        HeightmapInfo heightmapInfo = Heightmap[j][x];

                        // Pit tiles get Height -128 and keep the running height in
                        // PitDetectionHeight instead.
                        if (tile.Mask == PlayfieldFlag.PIT)
                        {
                            heightmapInfo.Height = -128;
                            heightmapInfo.PitDetectionHeight = prevHeight;
                            heightmapInfo.Flag = PlayfieldFlag.PIT;
                        }
                        else
                        {
                            heightmapInfo.Height = prevHeight;
                            heightmapInfo.Flag = diagMask | PlayfieldFlag.FLOOR;
                        }

                        j--;
                        diagMask = 0;
                    }

                    Heightmap[i][x].ScreenSpaceHeight = prevHeight;
                    i--;
                    tileDepth--;
                }
            }

            // Special case to deal with the bottom of the map
            // We try to clean up what's at the bottom of the map
            // because not doing so will cause a crash when they
            // fly off the bottom of the screen.
            for (i = 0; i <= j; i++)
            {
                // Rows 0 to j were never written by the scan; they take the last running height,
                // as floor or pit.
                Tile tile = layer.TileMap[i][x];
                HeightmapInfo heightmapInfo = Heightmap[i][x];

                if (tile.Mask == PlayfieldFlag.PIT)
                {
                    heightmapInfo.Height = -128;
                    heightmapInfo.PitDetectionHeight = prevHeight;
                    heightmapInfo.Flag = PlayfieldFlag.PIT;
                }
                else
                {
                    heightmapInfo.Height = prevHeight;
                    heightmapInfo.Flag = PlayfieldFlag.FLOOR;
                }
            }
        }

        // NOTE: Heightmap x,y = array y, x
        private void GenerateHeightMap()
        {
            // Allocates a fresh heightmap matching the collision layer, replacing any loaded one,
            // then fills it column by column; each column is computed independently.
            TileLayer layer = CollisionLayer;
            Heightmap = new HeightmapInfo[layer.Height][];

            for (int i = 0; i < layer.Height; ++i)
            {
                Heightmap[i] = new HeightmapInfo[layer.Width];
                for (int j = 0; j < Heightmap[i].Length; j++)
                    Heightmap[i][j] = new HeightmapInfo();
            }

            for (int i = 0; i < layer.Width; ++i)
            {
                GenHeightMapColumn(i);
            }
        }

        /// <summary>
        /// Scans up from row y through one run of similar tiles and returns its row count and
        /// height. A wall run adds TileScale per row; a diagonal run, matched on the flip-aware
        /// mask, gives TileScale × (rows − 1); a plain run gives 0 and stops at the first wall or
        /// diagonal tile by its unflipped Mask. Reaching row 0 with a positive height returns 32767
        /// instead. With y above 0, every branch counts at least one row.
        /// </summary>
        private void FindHeight(TileLayer layer, int x, int y, out short heightOffset, out int tileDepth, out PlayfieldFlag diagonalMask)
        {
            Tile tile = layer.TileMap[y][x];

            heightOffset = 0;
            tileDepth = 0;
            diagonalMask = PlayfieldFlag.NONE;

            if ((tile.Mask & PlayfieldFlag.WALL) != 0)
            {
                while (y > 0 && (tile.Mask & PlayfieldFlag.WALL) != 0)
                {
                    y--;
                    tileDepth++;
                    tile = layer.TileMap[y][x];
                    heightOffset += (short)layer.TileScale;
                }
            }
            else if ((tile.MaskWithFlip & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) != 0)
            {
                diagonalMask = tile.MaskWithFlip & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL);
                while (y > 0 && (tile.MaskWithFlip & diagonalMask) != 0)
                {
                    y--;
                    tileDepth++;
                    tile = layer.TileMap[y][x];
                }
                heightOffset = (short)(layer.TileScale * (tileDepth - 1));
            }
            else
            {
                while (y > 0 && (tile.Mask & (PlayfieldFlag.WALL | PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) == 0)
                {
                    y--;
                    tileDepth++;
                    tile = layer.TileMap[y][x];
                }
            }

            if (y <= 0 && heightOffset > 0)
                heightOffset = 32767;
        }

        public PlayfieldFlag GetPlayfieldFlagAtPos(Vector2 pos)
        {
            return GetPlayfieldFlagAtPos((int)pos.X, (int)pos.Y);
        }

        public PlayfieldFlag GetPlayfieldFlagAtPos(int pixelX, int pixelY)
        {
            // Non-3D playfields, or a missing heightmap, report plain floor everywhere.
            if (!Is3D || CollisionLayer == null || Heightmap == null)
                return PlayfieldFlag.FLOOR;

            TileLayer layer = CollisionLayer;
            // Unlike GetHeightAtPos, the row here is pixel Y divided by TileScale directly,
            // clamped into the heightmap.
            int tileY = ParisMath.Clamp(pixelY / layer.TileScale, 0, Heightmap.Length - 1);

            if (Heightmap.Length > 0)
            {
                int tileX = ParisMath.Clamp(pixelX / layer.TileScale, 0, Heightmap[tileY].Length - 1);

                if (Heightmap[tileY].Length > 0)
                {
                    HeightmapInfo info = Heightmap[tileY][tileX];
                    return info.Flag;
                }
            }

            return PlayfieldFlag.NONE;
        }

        /// <summary>
        /// Converts the position with ConvertPosToHeightMapTile; for a diagonal cell the point is
        /// tested against the cell's diagonal line and resolves to this cell or the one in the row
        /// below. The bottom row has no row below and always returns its own entry.
        /// </summary>
        public HeightmapInfo GetHeightAtPos(Vector2 pos, bool handlePits = true)
        {
            if (!Is3D || CollisionLayer == null || Heightmap == null)
                return HeightmapInfo.Empty;

            TileLayer layer = CollisionLayer;

            if (Heightmap.Length > 0)
            {
                Vector2 tilePos = ConvertPosToHeightMapTile(new Vector2(pos.X, pos.Y));
                int x = (int)tilePos.X;
                int y = (int)tilePos.Y;

                if (Heightmap[y].Length > 0)
                {
                    HeightmapInfo height = Heightmap[y][x];

                    if (y < Heightmap.Length - 1)
                    {
                        if ((height.Flag & PlayfieldFlag.DIAGONAL_TL_BR) != 0)
                        {
                            HeightmapInfo selfHeight = Heightmap[y + 1][x];
                            Vector2 startPoint = new Vector2(x * layer.TileScale, y * layer.TileScale);
                            Vector2 endPoint = startPoint.Offset(layer.TileScale, layer.TileScale);
                            Vector2 lineDir = endPoint - startPoint;

                            // Example, TileScale 16, cell (2,3): the line runs from (32,48) to
                            // (48,64); at pos (40,50) its X is 34, left of 40, so this cell's
                            // entry is returned.
                            float thisPointX = (pos.Y - startPoint.Y) / lineDir.Y * lineDir.X + startPoint.X;

                            if (thisPointX < pos.X)
                                return height;
                            else
                                return selfHeight;
                        }
                        else if ((height.Flag & PlayfieldFlag.DIAGONAL_TR_BL) != 0)
                        {
                            HeightmapInfo selfHeight = Heightmap[y + 1][x];
                            // Here the line rises from the cell's bottom-left corner to its
                            // top-right, and points left of it return this cell.
                            Vector2 startPoint = new Vector2(x * layer.TileScale, (y + 1) * layer.TileScale);
                            Vector2 endPoint = startPoint.Offset(layer.TileScale, -layer.TileScale);
                            Vector2 lineDir = endPoint - startPoint;

                            float thisPointX = (pos.Y - startPoint.Y) / lineDir.Y * lineDir.X + startPoint.X;

                            if (thisPointX > pos.X)
                                return height;
                            else
                                return selfHeight;
                        }
                    }

                    return height;
                }
            }

            return HeightmapInfo.Empty;
        }

        /// <summary>
        /// Indexes by direct division and bounds-checks against the collision layer, returning 0
        /// outside. The cast truncates toward zero, so a position less than one tile left of or
        /// above the origin still maps to column or row 0.
        /// </summary>
        public float GetScreenSpaceHeightAtPos(Vector2 pos)
        {
            if (Heightmap != null && Is3D)
            {
                TileLayer layer = CollisionLayer;
                int x = (int)(pos.X / layer.TileScale);
                int y = (int)(pos.Y / layer.TileScale);

                if (x >= 0 && y >= 0 && x < layer.Width && y < layer.Height)
                {
                    return Heightmap[y][x].ScreenSpaceHeight;
                }
            }

            return 0f;
        }

        /// <summary>
        /// Rows are counted up from the playfield's bottom edge, clamped to the heightmap, then
        /// turned back into a row index. Example, Height 10, TileScale 16 (160 px): pos.Y 150 gives
        /// 0.625, truncated to 0, so row 9; pos.Y 144 gives 1, so row 8; positions below the
        /// playfield clamp to row 9. Heightmap must be non-null.
        /// </summary>
        public Vector2 ConvertPosToHeightMapTile(Vector2 pos)
        {
            TileLayer layer = CollisionLayer;
            Vector2 tilePos = Vector2.Zero;

            int playfieldHeightPixels = layer.Height * layer.TileScale;

            tilePos.Y = layer.Height - 1 - (int)ParisMath.Clamp((playfieldHeightPixels - pos.Y) / layer.TileScale, 0f, (float)(Heightmap.Length - 1));
            tilePos.X = ParisMath.Clamp(((int)pos.X) / layer.TileScale, 0, Heightmap[(int)tilePos.Y].Length - 1);

            return tilePos;
        }

        public void LogDump()
        {
            // Both logging calls do nothing while no game-object layer has been set.
            GOLayer?.LogDump();
        }

        public void LogCrashInfo()
        {
            GOLayer?.LogCrashInfo();
        }
    }
}
