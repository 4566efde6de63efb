/*
 * Draws a group with four solid border strips along the edges of a rectangle that starts at
 * Position and spans Size. Size defaults to the game resolution and the colour defaults to dark
 * grey. GetInnerArea returns the space left inside the strips for content. The children are drawn
 * by base.Render first, and then the strips are drawn at the group's render priority.
 */
using CalteRia.Data;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class BorderedGroupControl : GroupControl
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border fill color")]
        public Color BorderColor { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on left edge")]
        public int BorderLeft { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on right edge")]
        public int BorderRight { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on top edge")]
        public int BorderTop { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on bottom edge")]
        public int BorderBottom { get; set; }

        /// <summary>
        /// Outer size of the bordered box. It has no editor attributes, so it is set in code.
        /// </summary>
        public Vector2 Size { get; set; }

        public BorderedGroupControl()
        {
            BorderColor = new Color(40, 40, 40);
            Size = EngineSettings.Singleton.GameResolution;
        }

        public Rectangle GetInnerArea()
        {
            // Example: Position (10,20), Size 100x50, borders L4 R6 T2 B8 give (14,22,90,40). If
            // the borders exceed Size the width or height goes negative, with no clamp.
            return new Rectangle((int)Position.X + BorderLeft, (int)Position.Y + BorderTop, (int)Size.X - BorderRight - BorderLeft, (int)Size.Y - BorderBottom - BorderTop);
        }

        public override void Render()
        {
            base.Render();
            // All four strips share this layer depth.
            float layerdepth = GetRenderPriority();
            // The left and right strips span the full height and the top and bottom strips span
            // the full width, so each corner is covered twice.
            Renderer.Singleton.DrawBox(new Rectangle((int)Position.X, (int)Position.Y, BorderLeft, (int)Size.Y), BorderColor, layerdepth);
            Renderer.Singleton.DrawBox(new Rectangle((int)Position.X + (int)Size.X - BorderRight, (int)Position.Y, BorderRight, (int)Size.Y), BorderColor, layerdepth);
            Renderer.Singleton.DrawBox(new Rectangle((int)Position.X, (int)Position.Y, (int)Size.X, BorderTop), BorderColor, layerdepth);
            Renderer.Singleton.DrawBox(new Rectangle((int)Position.X, (int)Position.Y + (int)Size.Y - BorderBottom, (int)Size.X, BorderBottom), BorderColor, layerdepth);
        }
    }
}
