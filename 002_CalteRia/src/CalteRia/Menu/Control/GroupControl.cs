/*
 * Adds nothing to MenuObject except a green dot at its position, shown in the editor while it is
 * selected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics;
using System.Xml.Serialization;

namespace CalteRia.Menu.Control
{
    public class GroupControl : MenuObject
    {
        public override void RenderEditor()
        {
            base.RenderEditor();
            if (Selected)
                Renderer.Singleton.DrawDot(Position2D, Color.Green, 0f);
        }
    }
}
