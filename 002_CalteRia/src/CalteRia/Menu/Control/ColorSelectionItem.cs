/*
 * Menu item that draws a square color swatch of a given size. A fully transparent color is shown
 * instead as a red outlined box crossed by a diagonal from top-left to bottom-right. A one-pixel
 * frame around the swatch, in the selected or unselected color, marks selection; a frame color
 * with zero alpha is not drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class ColorSelectionItem : SelectionItem
    {
        Rectangle _rect;
        Color _color = Color.White;
        Color _selectedColor = Color.Red;
        Color _unselectedColor = Color.Transparent;

        public ColorSelectionItem(int size, Color color, Color selectedColor, Color unselectedColor)
        {
            _color = color;
            _selectedColor = selectedColor;
            _unselectedColor = unselectedColor;
            _rect.Width = size;
            _rect.Height = size;
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);
            Vector2 vec = pos + Position2D;
            // The position is rebuilt on every render from pos plus Position2D, truncated to whole
            // pixels.
            _rect.X = (int)(vec.X);
            _rect.Y = (int)(vec.Y);
            Renderer r = Renderer.Singleton;
            if (_color.A > 0)
            {
                r.DrawBox(_rect, _color, renderPriority);
            }
            else
            {
                r.DrawRectangle(_rect, Color.Red, renderPriority);
                r.DrawBresenhamLine(new Vector2((float)_rect.X, (float)_rect.Y), new Vector2((float)_rect.Right, (float)_rect.Bottom), 1, Color.Red, renderPriority);
            }

            // The frame sits 2 pixels outside the swatch, shortened by one on the right and
            // bottom. A 10-pixel swatch at (50,50) gives a 13x13 rectangle at (48,48).
            Rectangle _mask = _rect;
            _mask.Inflate(2, 2);
            _mask.Width--;
            _mask.Height--;

            Color c = selected ? _selectedColor : _unselectedColor;

            if (c.A > 0)
            {
                r.DrawRectangle(_mask, c, renderPriority);
            }
        }
    }
}
