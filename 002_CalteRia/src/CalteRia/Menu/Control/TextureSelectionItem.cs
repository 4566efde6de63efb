/*
 * A menu entry drawn as an image, with separate textures for the selected, unselected and disabled
 * looks, each loaded once at construction through ContextManager. Render picks the texture for the
 * current state and draws it at pos plus Position2D, optionally centred. GetSelectionZone builds
 * the hit rectangle from the unselected texture's size. When a texture is missing, its state draws
 * nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using static CalteRia.Graphics.Renderer;
using CalteRia.System.Localisation;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class TextureSelectionItem : SelectionItem
    {
        private Texture2D _selectedTexture = null;
        private Texture2D _unselectedTexture = null;
        private Texture2D _disabledTexture = null;

        /// <summary>
        /// Each path comes from a LocID's GetString(). An empty LocID leaves that state's texture
        /// null, and that state then draws nothing.
        /// </summary>
        public TextureSelectionItem(LocID pathSelected,
            LocID pathUnselected,
            LocID pathDisabled)
        {
            _selectedTexture = !pathSelected.IsEmpty
                ? ContextManager.Singleton.LoadContent<Texture2D>(pathSelected.GetString())
                : null;
            _unselectedTexture = !pathUnselected.IsEmpty
                ? ContextManager.Singleton.LoadContent<Texture2D>(pathUnselected.GetString())
                : null;
            _disabledTexture = !pathDisabled.IsEmpty
                ? ContextManager.Singleton.LoadContent<Texture2D>(pathDisabled.GetString())
                : null;
        }

        /// <summary>
        /// Null or empty paths leave the texture null instead of calling LoadContent.
        /// </summary>
        public TextureSelectionItem(string pathSelected,
            string pathUnselected,
            string pathDisabled)
        {
            _selectedTexture = !string.IsNullOrEmpty(pathSelected)
                ? ContextManager.Singleton.LoadContent<Texture2D>(pathSelected)
                : null;
            _unselectedTexture = !string.IsNullOrEmpty(pathUnselected)
                ? ContextManager.Singleton.LoadContent<Texture2D>(pathUnselected)
                : null;
            _disabledTexture = !string.IsNullOrEmpty(pathDisabled)
                ? ContextManager.Singleton.LoadContent<Texture2D>(pathDisabled)
                : null;
        }

        public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
        {
            base.Render(pos, selected, centered, renderPriority);

            if (Hidden == false)
            {
                Vector2 p = pos + Position2D;

                Renderer r = Renderer.Singleton;

                //Draw things
                Texture2D displayTexture = null;

                // The disabled look takes priority, so a disabled item shows _disabledTexture even
                // while it is selected.
                if (AppearDisabled)
                    displayTexture = _disabledTexture;
                else
                    displayTexture = selected ? _selectedTexture : _unselectedTexture;

                if (displayTexture != null)
                {
                    Vector2 origin = Vector2.Zero;

                    // Centring always uses the selected texture's centre as the origin, whichever
                    // texture is drawn.
                    if (centered)
                    {
                        origin = new Vector2(_selectedTexture.Bounds.Center.X,
                           _selectedTexture.Bounds.Center.Y);
                    }

                    r.DrawTexture(displayTexture, Vector2.Zero, Vector2.Zero,
                    p, Vector2.Zero, 0f, origin, SpriteEffects.None,
                    Color.White, renderPriority);
                    
                }
            }
        }

        /// <summary>
        /// Returns Rectangle.Empty when there is no unselected texture. Otherwise it returns a
        /// rectangle the size of the unselected texture, moved by the same origin Render uses. For
        /// example, a 64x32 selected texture, when centred, shifts the zone by (32,16).
        /// </summary>
        public override Rectangle GetSelectionZone(Vector2 pos, bool centered)
        {
            Rectangle result = Rectangle.Empty;

            if (_unselectedTexture != null)
            {
                Vector2 origin = Vector2.Zero;

                if (centered)
                {
                    origin = new Vector2(_selectedTexture.Bounds.Center.X,
                       _selectedTexture.Bounds.Center.Y);
                }

                result = new Rectangle(
                (int)(pos.X + Position2D.X - origin.X),
                (int)(pos.Y + Position2D.Y - origin.Y),
                _unselectedTexture.Width, _unselectedTexture.Height);
            }

            return result;
        }
    }
}
