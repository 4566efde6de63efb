/*
 * Menu object that draws a filled box whose rectangle is Dimensions shifted by the object's
 * position. It reports the same rectangle as its selection zone. An optional override color
 * replaces Color while set and is cleared on Reset.
 */
using System.Xml.Schema;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class ColoredBoxControl : MenuObject
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Color of the box")]
        public Color Color { get; set; } = Color.White;
        Color? _overrideColor = null;    
       
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Category("Instance")]
        [global::System.ComponentModel.Description("Dimensions of the box")]
        public Rectangle Dimensions { get; set; } = new Rectangle(0, 0, 20, 10);

        public Color? OverrideColor { get => _overrideColor; set => _overrideColor = value; }

        public override void Reset()
        {
            base.Reset();

            OverrideColor = null;
        }

        public override Rectangle GetSelectionZone()
        {
            return GetBox();
        }

        Rectangle GetBox()
        {
            Rectangle box = Dimensions;
            // The position is truncated to whole pixels; the X and Y of Dimensions act as an
            // offset from it.
            box.X += (int)Position.X;
            box.Y += (int)Position.Y;

            return box;
        }

        public override void Render()
        {
            Color c = OverrideColor ?? Color;
            // Converts the chosen color from non-premultiplied to premultiplied alpha, so alpha
            // 128 roughly halves R, G and B before drawing. The box is drawn before base.Render
            // runs.
            Renderer.Singleton.DrawBox(GetBox(), Color.FromNonPremultiplied(c.R, c.G, c.B, c.A), GetRenderPriority());
            base.Render();
        }
    }
}
