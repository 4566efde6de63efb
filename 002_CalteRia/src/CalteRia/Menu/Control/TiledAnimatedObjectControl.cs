/*
 * An animated object tiled into a grid of Repeat.X by Repeat.Y copies spaced by TileOffset, with
 * an optional continuous scroll. DoScroll accumulates ScrollSpeed into _scrollPos and wraps it
 * within one tile step. RenderOffset adds _scrollPos to the base offset, so the scroll shifts
 * every drawn tile. The selection zone is widened and heightened to cover the whole grid.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using System.ComponentModel;

namespace CalteRia.Menu.Control
{
    public class TiledAnimatedObjectControl
        : AnimatedObjectControl
    {
        private Vector2 _scrollPos = Vector2.Zero;

        /// <summary>
        /// Repeat times in X and Y
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Repeat times in X and Y")]
        public Vector2 Repeat { get; set; } = Vector2.One;

        /// <summary>
        /// Offset between each tile
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Offset between each tile")]
        public Vector2 TileOffset { get; set; } = Vector2.One;

        /// <summary>
        /// Scroll speed
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scroll speed")]
        public Vector2 ScrollSpeed { get; set; } = Vector2.Zero;

        /// <summary>
        /// Adds the current scroll offset on top of the base render offset; setting it writes
        /// straight to the base, so the scroll is not stored there.
        /// </summary>
        public override Vector2 RenderOffset
        {
            get
            {
                return base.RenderOffset + _scrollPos;
            }
            set => base.RenderOffset = value;
        }
        public override void Reset()
        {
            base.Reset();
        }

        public override Rectangle GetSelectionZone()
        {
            Rectangle result = base.GetSelectionZone();

            // Example: Repeat.X = 3, TileOffset.X = 64 and a base width of 64 give 2*64 + 64 =
            // 192.
            if(Repeat.X > 1)
            {
                result.Width = (int)((Repeat.X - 1) * TileOffset.X) + result.Width;
            }

            if (Repeat.Y > 1)
            {
                result.Height = (int)((Repeat.Y - 1) * TileOffset.Y) + result.Height;
            }


            return result;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            DoScroll(deltaTime);
        }

        /// <summary>
        /// Wrapping keeps the offset within roughly one tile step so it never grows without limit.
        /// Because the tiles repeat every TileOffset, the jump back is not visible.
        /// </summary>
        private void DoScroll(float deltaTime)
        {
            _scrollPos += ScrollSpeed * deltaTime;

            // Example: TileOffset.X = 64, ScrollSpeed.X = 30, deltaTime = 0.1 adds 3. From -1 that
            // gives 2, which is above 0, so it becomes -62.
            if (ScrollSpeed.X > 0)
            {
                if (_scrollPos.X > 0)
                    _scrollPos.X -= TileOffset.X;
            }
            else
            if (ScrollSpeed.X < 0)
            {
                if (_scrollPos.X < -TileOffset.X)
                    _scrollPos.X += TileOffset.X;
            }


            if (ScrollSpeed.Y > 0)
            {
                if (_scrollPos.Y > 0)
                    _scrollPos.Y -= TileOffset.Y;
            }
            else
            if (ScrollSpeed.Y < 0)
            {
                if (_scrollPos.Y < -TileOffset.Y)
                    _scrollPos.Y += TileOffset.Y;
            }
        }

        public override void Render()
        {
            // In editor mode the scroll advances by a fixed 1/60 second on each Render call.
            if (ContextManager.Singleton.EditorMode)
            {
                DoScroll(1f / 60f);
            }

            if (Visible)
            {
                for (int i = 0; i < Repeat.X; i++)
                {
                    for (int j = 0; j < Repeat.Y; j++)
                    {
                        // The (0,0) position is skipped in this loop, which only draws the copies
                        // offset from Position2D; base.Render is called afterwards.
                        if (i == 0 && j == 0)
                            continue;
                        RenderAnimatedObject(Position2D + new Vector2(i * TileOffset.X, j * TileOffset.Y));
                    }
                }
            }

            base.Render();
        }
    }
}
