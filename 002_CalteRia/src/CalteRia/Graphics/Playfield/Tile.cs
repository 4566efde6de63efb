/*
 * Describes one placed playfield tile and its collision. The 1-based TileID selects a collision
 * mask and a speed modifier from the CollisionMaskData tables, and Effect can mirror the mask's
 * diagonal. GetTileIntersectionDepth finds the axis-aligned push-back for a moving body.
 * GetIntersectionDepth then corrects that push-back onto a diagonal edge, optionally taking its
 * diagonal from HeightmapInfo. TestCollision intersects a ray segment with the tile's four edges.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Physic;
using System.Xml.Serialization;
using Paris;

namespace CalteRia.Graphics.Playfield;

/// <summary>
/// Only TileID and Effect are serialized; TextureID, the masks and the modifier are ignored by
/// XmlSerializer.
/// </summary>
public class Tile
{
    public Tile()
    {

    }

    public Tile(int id)
    {
        TileID = id;
    }

    public int TileID { get; set; }

    public SpriteEffects Effect { get; set; }

    [XmlIgnore]
    public int TextureID { get; set; }

    /// <summary>
    /// TileID indexes the table from 1, so ID 1 reads element 0. ID 0, negatives and IDs past the
    /// table end give an empty mask.
    /// </summary>
    [XmlIgnore]
    public PlayfieldFlag Mask => TileID > 0 && TileID <= CollisionMaskData.TILE_COLLISION_MASK.Length
        ? CollisionMaskData.TILE_COLLISION_MASK[TileID - 1]
        : 0;

    [XmlIgnore]
    public PlayfieldFlag MaskWithFlip
    {
        get
        {
            PlayfieldFlag mask = Mask;
            // Mirroring swaps which diagonal the tile has. A flip on exactly one axis changes the
            // mask.
            if (((Effect & SpriteEffects.FlipHorizontally) != 0) != ((Effect & SpriteEffects.FlipVertically) != 0))
            {
                if (mask.HasFlag(PlayfieldFlag.DIAGONAL_TL_BR))
                {
                    mask &= ~PlayfieldFlag.DIAGONAL_TL_BR;
                    mask |= PlayfieldFlag.DIAGONAL_TR_BL;
                }
                else if (mask.HasFlag(PlayfieldFlag.DIAGONAL_TR_BL))
                {
                    mask &= ~PlayfieldFlag.DIAGONAL_TR_BL;
                    mask |= PlayfieldFlag.DIAGONAL_TL_BR;
                }
            }
            return mask;
        }
    }

    /// <summary>
    /// Uses the same 1-based lookup as Mask, but IDs outside the table fall back to
    /// SpeedModifer.Pass rather than zero.
    /// </summary>
    [XmlIgnore]
    public SpeedModifer Modifier => TileID > 0 && TileID <= CollisionMaskData.TILE_SPEED_MODIFIERS.Length
        ? CollisionMaskData.TILE_SPEED_MODIFIERS[TileID - 1]
        : SpeedModifer.Pass;

    /// <summary>
    /// Produces a shallow copy; every property here holds a value type, so the copy shares no state
    /// with the original. Callers must cast the returned object back to Tile.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }

    /// <summary>
    /// A tile with ID 0 never collides, whatever mask is passed. Otherwise the tile collides if its
    /// unflipped Mask shares at least one flag with the argument.
    /// </summary>
    public bool CollidableWithTile(PlayfieldFlag mask)
    {
        return TileID > 0 && (Mask & mask) != 0;
    }

    /// <summary>
    /// Only the body's leading edge in the direction of offset is compared with the tile's near
    /// edge. The returned depth is signed against the movement. For example, moving right with
    /// posA.X=10, rectA.X=2 and Width=16 gives newRight=28; against tileBound.Left=24 that yields
    /// depth X=-4 and intersectPos.X=28.
    /// </summary>
    public static Vector2 GetTileIntersectionDepth(
        Vector2 posA, Rectangle rectA, Rectangle tileBound, Vector2 offset, out Vector2 intersectPos
    )
    {
        intersectPos = Vector2.Zero;

        Vector2 intersectDepth = Vector2.Zero;

        if (offset.X != 0)
        {
            if (offset.X > 0)
            {
                float newRight = posA.X + rectA.X + rectA.Width;
                if (newRight > tileBound.Left)
                {
                    intersectDepth.X = tileBound.Left - newRight;
                    intersectPos.X = newRight;
                }
            }
            else // offset.X < 0
            {
                float newLeft = posA.X + rectA.X;
                if (newLeft < tileBound.Right)
                {
                    intersectDepth.X = tileBound.Right - newLeft;
                    intersectPos.X = newLeft;
                }
            }

            // After an X hit, the body's top or bottom edge is chosen for intersectPos.Y, picking
            // whichever lies deeper in the tile.
            if (intersectDepth.X != 0)
            {
                float newTop = posA.Y + rectA.Y;
                float newBottom = newTop + rectA.Height;

                float offsetATileTop = tileBound.Bottom - newTop;
                float offsetABottomTile = newBottom - tileBound.Top;

                if (offsetATileTop < offsetABottomTile)
                    intersectPos.Y = newTop;
                else
                    intersectPos.Y = newBottom;
            }
        }

        // When both offsets are non-zero, this Y pass overwrites intersectPos.X, so the Y result
        // wins for the contact point.
        if (offset.Y != 0)
        {
            if (offset.Y > 0)
            {
                float newBottom = posA.Y + rectA.Y + rectA.Height;
                if (newBottom > tileBound.Top)
                {
                    intersectDepth.Y = tileBound.Top - newBottom;
                    intersectPos.X = posA.X; // Reset X
                    intersectPos.Y = newBottom;
                }
            }
            else // offset.Y < 0
            {
                float newTop = posA.Y + rectA.Y;
                if (newTop < tileBound.Bottom)
                {
                    intersectDepth.Y = tileBound.Bottom - newTop;
                    intersectPos.X = posA.X; // Reset X
                    intersectPos.Y = newTop;
                }
            }

            // Mirrors the X case by choosing the body's left or right edge for intersectPos.X.
            if (intersectDepth.Y != 0)
            {
                float newLeft = posA.X + rectA.X;
                float newRight = newLeft + rectA.Width;

                float offsetATileLeft = tileBound.Right - newLeft;
                float offsetATileRight = newRight - tileBound.Left;

                if (offsetATileLeft < offsetATileRight)
                    intersectPos.X = newLeft;
                else
                    intersectPos.X = newRight;
            }
        }

        return intersectDepth;
    }

    public Vector2 GetIntersectionDepth(
        Vector2 bodyPosition, Rectangle bodyRect, Vector2 movementOffset, Rectangle tileBounds, HeightmapInfo info = null
    )
    {
        PlayfieldFlag tileMask = MaskWithFlip;
        Vector2 intersectPos = Vector2.Zero;
        Vector2 intersect = GetTileIntersectionDepth(bodyPosition, bodyRect, tileBounds, movementOffset, out intersectPos);
        // The heightmap's diagonal bits replace the tile's own diagonal bits, and the tile's other
        // flags are kept.
        if (info != null && movementOffset.X != 0) // info is only possible in the X axis
        {
            PlayfieldFlag mask = (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL);
            PlayfieldFlag infomask = (info.Flag & mask);
            PlayfieldFlag setdiff = (info.Flag & mask);
            tileMask = (PlayfieldFlag)((int)tileMask & ~(int)mask);
            tileMask |= setdiff & infomask;
        }

        // For a diagonal tile, the depth along the moving axis is recomputed so the body rests on
        // the slope instead of the tile's square edge. The other axis keeps its axis-aligned
        // depth. DIAGONAL_TL_BR is checked first, so it wins when both bits are present.
        if (intersect != Vector2.Zero)
        {
            if ((tileMask & PlayfieldFlag.DIAGONAL_TL_BR) != 0)
            {
                // The slope runs from the top-left corner to the bottom-right corner. With bounds
                // 0..16, an intersectPos of (10,4) and X movement, projposx is 4/16*16 = 4, so
                // intersect.X becomes 4-10 = -6.
                Vector2 p = new Vector2(tileBounds.Left, tileBounds.Top);
                Vector2 q = new Vector2(tileBounds.Right, tileBounds.Bottom);
                Vector2 line = q - p;
                if (movementOffset.X != 0)
                {
                    float projposx = ((intersectPos.Y - p.Y) / (line.Y)) * line.X + p.X;
                    intersect.X = projposx - intersectPos.X;
                }
                else
                {
                    float projposy = ((intersectPos.X - p.X) / (line.X)) * line.Y + p.Y;
                    intersect.Y = projposy - intersectPos.Y;
                }
                return intersect;
            }
            else if ((tileMask & PlayfieldFlag.DIAGONAL_TR_BL) != 0)
            {
                // The slope runs from the bottom-left corner to the top-right corner, using the
                // same projection as above with the line reversed in Y.
                Vector2 p = new Vector2(tileBounds.Left, tileBounds.Bottom);
                Vector2 q = new Vector2(tileBounds.Right, tileBounds.Top);
                Vector2 line = q - p;
                if (movementOffset.X != 0)
                {
                    float projposx = ((intersectPos.Y - p.Y) / (line.Y)) * line.X + p.X;
                    intersect.X = projposx - intersectPos.X;
                }
                else
                {
                    float projposy = ((intersectPos.X - p.X) / (line.X)) * line.Y + p.Y;
                    intersect.Y = projposy - intersectPos.Y;
                }
                return intersect;
            }
        }

        return intersect;
    }

    /// <summary>
    /// tileCorner is the tile's top-left corner, and Y grows downward. Edges are tried in a fixed
    /// order: floor (top edge), ceiling (bottom edge), then one wall. The first segment
    /// intersection found is returned.
    /// </summary>
    public bool TestCollision(
        RayCastInfo ray, Vector2 tileCorner, float tileSize, out Vector2 intersection
    )
    {
        intersection = Vector2.Zero;
        // A fall-through tile is skipped entirely when the ray asks to ignore fall-through tiles.
        bool isTileFallThru = CollidableWithTile(PlayfieldFlag.FALLTHRU);
        if (CollidableWithTile(ray.TileMask) &&
            !(ray.IgnoreFallThru && isTileFallThru))
        {
            Vector2 movementOffset = ray.End - ray.Start;

            if (movementOffset.Y > 0 && (ray.TestMask & DirectionTests.Floor) != 0)
            {
                if (ParisMath.Intersects(ray.Start, ray.End, tileCorner,
                    tileCorner + new Vector2(tileSize, 0), out Vector2 floorIntersection))
                {
                    intersection = floorIntersection;
                    return true;
                }
            }

            // FALLTHRU tiles only test against the floor.
            if (!isTileFallThru)
            {
                if (movementOffset.Y < 0 && (ray.TestMask & DirectionTests.Ceiling) != 0)
                {
                    if (ParisMath.Intersects(ray.Start, ray.End, tileCorner + new Vector2(0, tileSize),
                        tileCorner + new Vector2(tileSize, tileSize), out Vector2 ceilingIntersection))
                    {
                        intersection = ceilingIntersection;
                        return true;
                    }
                }

                // Moving right can only hit the tile's left edge, and moving left only its right
                // edge. At most one wall is therefore tested.
                if (movementOffset.X > 0 && (ray.TestMask & DirectionTests.Left) != 0)
                {
                    if (ParisMath.Intersects(ray.Start, ray.End, tileCorner + new Vector2(0, 0),
                        tileCorner + new Vector2(0, tileSize), out Vector2 wallIntersection))
                    {
                        intersection = wallIntersection;
                        return true;
                    }
                }
                else if (movementOffset.X < 0 && (ray.TestMask & DirectionTests.Right) != 0)
                {
                    if (ParisMath.Intersects(ray.Start, ray.End, tileCorner + new Vector2(tileSize, 0),
                        tileCorner + new Vector2(tileSize, tileSize), out Vector2 wallIntersection))
                    {
                        intersection = wallIntersection;
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
