/*
 * Tileset builds the runtime side of a serialized TilesetInfo: one TileAnimation per animation
 * description, and an array mapping tile IDs to the index of the animation covering each tile.
 * Reset and Tick forward to every animation. TilesetInfo describes the tile sheet and derives its
 * column and row counts from the image size and tile size.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Graphics.Playfield
{
    public class Tileset
    {
        /// <summary>
        /// Lookup value for tiles that no animation covers.
        /// </summary>
        public const int TILE_ANIMATION_ID_INVALID = int.MinValue;

        private int[] _animationsByTiles;

        /// <summary>
        /// Animations are created in the order of Info.TileAnimations, so the indexes stored in the
        /// lookup match positions in both lists.
        /// </summary>
        public Tileset(TilesetInfo info)
        {
            Info = info;
            TileAnimations = [];
            foreach (TileAnimationInfo tileAnimationInfo in info.TileAnimations)
            {
                TileAnimations.Add(new TileAnimation(tileAnimationInfo));
            }
            InitAnimationsByTilesLookup();
        }

        public TilesetInfo Info { get; }

        public List<TileAnimation> TileAnimations { get; }

        public int[] AnimationsByTiles {
            get {
                return _animationsByTiles;
            }
        }
            
        private void InitAnimationsByTilesLookup()
        {
            List<TileAnimationInfo> tileAnimationsInfo = Info.TileAnimations;
            if (tileAnimationsInfo.Count > 0)
            {
                int rows = Info.TileRows;
                int columns = Info.TileColumns;

                // For example, a 64x32 image with TileSize 8 gives 8 columns and 4 rows, so 32
                // entries.
                // Indexed by the 1-based tile ID (see TileLayer.GetTileAnimationID), so one extra slot.
                _animationsByTiles = new int[rows * columns + 1];
                // Every slot, including slot 0, starts as invalid before any animation is written.
                for(int tileIndex = 0; tileIndex < _animationsByTiles.Length; ++tileIndex)
                    _animationsByTiles[tileIndex] = TILE_ANIMATION_ID_INVALID;
                
                // Each animation marks a rectangle of Size tiles starting at its TileIndex, and
                // where animations overlap, the later one wins. With 8 columns, TileIndex 10 sits
                // at (2, 1), so a 2x1 animation marks slots 11 and 12.
                for(int animationIndex = 0; animationIndex < tileAnimationsInfo.Count; ++animationIndex)
                {
                    TileAnimationInfo tileAnimationInfo = tileAnimationsInfo[animationIndex];
                    Point tileOffset = Info.GetTileOffset(tileAnimationInfo.TileIndex);
                    for(int tileY = 0; tileY < tileAnimationInfo.Size.Y; ++tileY)
                    {
                        for(int tileX = 0; tileX < tileAnimationInfo.Size.X; ++tileX)
                        {
                            _animationsByTiles[(tileOffset.Y + tileY) * columns + (tileOffset.X + tileX) + 1] = animationIndex;
                        }
                    }
                }
            }
            else
            {
                // Without animations the lookup is an empty array, not null.
                _animationsByTiles = [];
            }
        }

        public void Reset()
        {
            foreach(TileAnimation tileAnimation in TileAnimations)
            {
                tileAnimation.Reset();
            }
        }

        public void Tick(float deltaTime)
        {
            foreach(TileAnimation tileAnimation in TileAnimations)
            {
                tileAnimation.Tick(deltaTime);
            }
        }

        
    }

    [ParisSerializable]
    public class TilesetInfo
    {
        public TilesetInfo() 
        {
            TileAnimations = [];
        }



        [TexturePath(@"2d\Level\Tileset")]
        [Description("Filename of tileset texture")]
        public string ImagePath { get; set; }
        [Description("Size in pixels of each tile within the tileset, used for both pixel width and height")]
        public int TileSize { get; set; } = 8;
        [Browsable(false)]
        public List<TileAnimationInfo> TileAnimations { get; set; }
        [Browsable(false)]
        public int[] Collisions { get; set; }

        [Browsable(false)]
        public int ImageWidth { get; set; }
        [Browsable(false)]
        public int ImageHeight { get; set; }
        [Browsable(false)]
        [XmlIgnore]
        public int TileColumns {
            get {
                // Integer division drops partial tiles: a 70-pixel-wide image with TileSize 8 has
                // 8 columns. A TileSize of zero or less gives 0 instead of dividing by it.
                return TileSize > 0 ? ImageWidth / TileSize : 0;
            }
        }
        [Browsable(false)]
        [XmlIgnore]
        public int TileRows
        {
            get
            {
                return TileSize > 0 ? ImageHeight / TileSize : 0;
            }
        }

        public Point GetTileOffset(int tileIndex)
        {
            // Converts a row-major index to (column, row); with no columns, every index maps to
            // row 0 at X = index.
            return TileColumns > 0 ? new Point(tileIndex % TileColumns, tileIndex / TileColumns) : new Point(tileIndex, 0);
        }
    }
}
