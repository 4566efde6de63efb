/*
 * Fills a rectangular zone of the active scene's collision layer with a single tile type when the
 * object is reset outside editor mode. When the object is selected in the editor, it draws a
 * preview of that fill. Both paths store the zone relative to the object and shift it by the
 * object's position. They convert the zone's first and last pixel to tile coordinates through the
 * collision layer, then write or draw every tile between them.
 */
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Physic;
using CalteRia.Scene;
using Microsoft.Xna.Framework;
using System.ComponentModel;

namespace CalteRia.GameObject;

public class AddTileObject : GameObject2d
{
    /// <summary>
    /// Stored relative to the object's Position, so moving the object moves the filled area with
    /// it; an empty zone skips the editor outline and preview.
    /// </summary>
    private Rectangle zone = Rectangle.Empty;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Zone to fill with tiles")]
    public Rectangle Zone
    {
        get => zone;
        set => zone = value;
    }

    /// <summary>
    /// Only values above zero are used: both PlaceTiles and the editor preview skip their work
    /// otherwise.
    /// </summary>
    private TileIds tileID = TileIds.SolidBox;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Type of tile to fill in.")]
    public TileIds TileType
    {
        get => tileID;
        set => tileID = value;
    }
    public override void Reset()
    {
        base.Reset();
        // In editor mode the collision map is left as loaded; tiles are only written when the game
        // itself resets the object.
        if (!ContextManager.Singleton.EditorMode)
        {
            PlaceTiles();
        }
    }

    private void PlaceTiles()
    {
        // No collision layer means nothing is written.
        var tileLayer = Scene2d.Active.Playfield.CollisionLayer;
        if (tileLayer != null && TileType > 0)
        {
            // Rectangle is a struct, so offsetting this copy leaves the stored zone unchanged; a
            // zone (0,0,32,16) on an object at (100.7,50) becomes (100,50,32,16), because the cast
            // truncates.
            var zoneAbs = zone;
            zoneAbs.X += (int)Position.X;
            zoneAbs.Y += (int)Position.Y;
            var topLeft = tileLayer.ConvertCoordToTile(new Vector2(zoneAbs.Left, zoneAbs.Top), Vector2.Zero, false);
            // Right and Bottom are the first pixels outside the zone, so one is subtracted: with
            // the zone above, the last pixel converted is (131,65), not (132,66).
            var botRight = tileLayer.ConvertCoordToTile(new Vector2(zoneAbs.Right - 1, zoneAbs.Bottom - 1), Vector2.Zero, false);

            // Both bounds are inclusive, so the tile under the zone's last pixel column and row
            // is also written.
            for (int y = (int)topLeft.Y; y < botRight.Y + 1; y++)
            {
                for (int x = (int)topLeft.X; x < botRight.X + 1; x++)
                {
                    // TileMap is indexed row first, then column; an inactive object writes 0,
                    // clearing the zone instead of filling it.
                    tileLayer.TileMap[y][x].TileID = Active ? (int)TileType : 0;
                }
            }
        }
    }

    public override void RenderEditor()
    {
        base.RenderEditor();
        if (Selected && !zone.IsEmpty)
        {
            var renderer = Renderer.Singleton;
            var zoneAbs = zone;
            zoneAbs.X += (int)Position.X;
            zoneAbs.Y += (int)Position.Y;
            renderer.DrawRectangle(zoneAbs, Color.Purple, 0.0f, false);
            var tileLayer = Scene2d.Active.Playfield.CollisionLayer;
            if (tileLayer != null && TileType > 0)
            {

                var topLeft = tileLayer.ConvertCoordToTile(new Vector2(zoneAbs.Left, zoneAbs.Top), Vector2.Zero, false);
                var botRight = tileLayer.ConvertCoordToTile(new Vector2(zoneAbs.Right - 1, zoneAbs.Bottom - 1), Vector2.Zero, false);
                // Source rectangle of the chosen tile inside the tileset texture, reused for every
                // preview tile.
                var rect = tileLayer.GetTileRect((int)TileType);

                // The outer counter spans the column count and feeds the horizontal offset, the
                // inner one spans rows; screen positions are tile coordinates times TileScale.
                for (int y = 0; y < botRight.X - topLeft.X + 1; y++)
                {
                    for (int x = 0; x < botRight.Y - topLeft.Y + 1; x++)
                    {
                        renderer.DrawTexture(tileLayer.TilesetTexture, new Vector2(rect.X, rect.Y), new Vector2(rect.Width, rect.Height),
                            new Vector2((topLeft.X + y) * tileLayer.TileScale, (topLeft.Y + x) * tileLayer.TileScale), new Vector2(tileLayer.TileScale, tileLayer.TileScale), Color.White);
                    }
                }
            }

        }
    }

    public override string GetEditorTexture()
    {
        return "Editor\\Objects\\AddTileObject";
    }
}
