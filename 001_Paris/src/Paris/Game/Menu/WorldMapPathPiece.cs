/*
 * Represents one segment of a world-map path: a corner, a straight line or a free-form line. Its
 * two ends, A and B, are computed from Position, Size and Path. Each piece owns a WorldMapPathLink
 * for each end, with itself as origin. Changing Size or FreeFormEndPosition in editor mode, or
 * Position at any time, calls WorldMap.UpdateLinksEditor so the connections are recomputed.
 * GetLinkPosA, GetLinkPosB and GetCurvePos supply the geometry that the links and curve use.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.System.Attributes;
using Paris.Game.HUD;
using System;
using System.ComponentModel;

namespace Paris.Game.Menu
{
    [DirectInstance()]
    public class WorldMapPathPiece : GameObject2d
    {
        #region Types
        public enum PathType
        {
            None,
            CornerDL,
            CornerDR,
            CornerUL,
            CornerUR,
            StraigthUD,
            StraigthLR,
            FreeForm
        }
        #endregion

        public WorldMapPathLink LinkA { get; private set; }
        public WorldMapPathLink LinkB { get; private set; }

        /// <summary>
        /// Distance in world units from Position to the computed ends; the default is 8.
        /// </summary>
        private int _size                          = 8;

        private Vector2 _freeFormEndPosition       = Vector2.Zero;

        [GameObjectAttributes()]
        [Category("World Map")]
        [Description("")]
        public int Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;

                // Links are recomputed only in editor mode; at runtime, changing the size only
                // stores the value.
                if(ContextManager.Singleton.EditorMode == true)
                {
                    WorldMap.UpdateLinksEditor();
                }
            }
        }
        [GameObjectAttributes()]
        [Category("World Map")]
        [Description("")]
        public PathType Path { get; set; } = PathType.StraigthUD;
        [GameObjectAttributes()]
        [Category("World Map")]
        [Description("")]
        public string PathRevealObject { get; set; } = "";
        public bool IsCorner
        {
            get
            {
                return Path == PathType.CornerDL ||
                       Path == PathType.CornerDR ||
                       Path == PathType.CornerUL ||
                       Path == PathType.CornerUR;
            }
        }
        public bool IsStraight
        {
            get
            {
                return Path == PathType.StraigthLR ||
                       Path == PathType.StraigthUD;
            }
        }
        /// <summary>
        /// Unlike Size, the Position setter calls UpdateLinksEditor without checking editor mode.
        /// </summary>
        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                WorldMap.UpdateLinksEditor();
            }
        }

        /// <summary>
        /// Creates both end links with this piece as their origin, each starting with no
        /// destination and type None.
        /// </summary>
        public WorldMapPathPiece()
        {
            LinkA = new WorldMapPathLink(this);
            LinkB = new WorldMapPathLink(this);
        }
        public override void EditorSnapToNearest()
        {
            WorldMap.EditorSnapToNearest(this);
        }



        [GameObjectAttributes()]
        [Category("World Map")]
        [Description("")]
        public Vector2 FreeFormEndPosition
        {
            get
            {
                return _freeFormEndPosition;
            }
            set
            {
                _freeFormEndPosition = value;

                if(ContextManager.Singleton.EditorMode == true)
                {
                    WorldMap.UpdateLinksEditor();
                }
            }
        }
        [GameObjectAttributes()]
        [Category("World Map")]
        [Description("")]
        public bool UseBlimp { get; set; } = false;

        public void ResetEditor()
        {
            LinkA.ResetEditor();
            LinkB.ResetEditor();
        }

        /// <summary>
        /// Valid only for corner types; for anything else it throws. The point lies one Size
        /// diagonally from Position, so a CornerDL at (100,50) with Size 8 gives (92,58).
        /// </summary>
        public Vector2 GetCurvePos()
        {
            switch(Path)
            {
                case PathType.CornerDL:
                    return Position2D + new Vector2(-Size, Size);
                case PathType.CornerDR:
                    return Position2D + new Vector2(Size, Size);
                case PathType.CornerUL:
                    return Position2D + new Vector2(-Size, -Size);
                case PathType.CornerUR:
                    return Position2D + new Vector2(Size, -Size);

                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// For corners, end A is Size up or down along Y; for a CornerDL at (100,50) with Size 8, A
        /// is (100,58). Straight and free-form pieces start at Position itself, and None throws.
        /// </summary>
        public Vector2 GetLinkPosA()
        {
            switch(Path)
            {
                case PathType.CornerDL:
                case PathType.CornerDR:
                    return Position2D + Vector2.UnitY * (float)Size;
                case PathType.CornerUL:
                case PathType.CornerUR:
                    return Position2D - Vector2.UnitY * (float)Size;

                case PathType.StraigthUD:
                case PathType.FreeForm:
                    return this.Position2D;

                case PathType.StraigthLR:
                    return Position2D;

                default:
                    throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// For the corner at (100,50) with Size 8, end B is (92,50), and a StraigthLR piece gives
        /// (108,50). A StraigthUD piece runs Size along +Y, giving (100,58). For free-form pieces,
        /// FreeFormEndPosition is returned as it is, not offset by Position.
        /// </summary>
        public Vector2 GetLinkPosB()
        {
            switch(Path)
            {
                case PathType.CornerDL:
                case PathType.CornerUL:
                    return Position2D - Vector2.UnitX * (float)Size;
                case PathType.CornerDR:
                case PathType.CornerUR:
                case PathType.StraigthLR:
                    return Position2D + Vector2.UnitX * (float)Size;

                case PathType.StraigthUD:
                    return Position2D + Vector2.UnitY * (float)Size;

                case PathType.FreeForm:
                    return FreeFormEndPosition;

                default:
                    throw new InvalidOperationException();
            }
        }

        public override void Render()
        {
            base.Render();
        }
        /// <summary>
        /// An empty rectangle, which the base selection code receives for every path piece.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            return Rectangle.Empty;
        }

        /// <summary>
        /// Name is argument 4 but is printed first, followed by type, size and both links.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{4} Type={0} Size={1} LinkA=[{2}] LinkB=[{3}]",
                                 Path, Size, LinkA, LinkB, Name);
        }
    }
}
