/*
 * Menu object that draws one texture, either loaded from Path or a runtime OverrideTexture that
 * takes precedence until Reset clears it. Loading happens in the Path setter itself, except while
 * the context manager is serializing, so the texture is ready as soon as the path is assigned.
 * Either texture is drawn at its full size times Scale, flipped vertically on request and tinted
 * by Color.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Graphics;
using Paris.System.Utilities;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Menu.Control
{
    public class MenuTextureControl : MenuObject
    {
        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Texture file path")]
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;

                // The load is skipped while the context manager reports serializing, and an empty
                // path loads nothing.
                if (!string.IsNullOrEmpty(_path) && !ContextManager.Singleton.Serializing)
                {
                    _texture = ContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(_path);
                }
            }
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Color")]
        public Microsoft.Xna.Framework.Color Color { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Flip texture vertically")]
        public bool VerticalFlip { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Scale factor")]
        public float Scale { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Offset of drawing from position.")]
        public Microsoft.Xna.Framework.Vector2 Offset { get; set; }

        Texture2D _texture = null;
        string _path = "";

        public Texture2D OverrideTexture { get; set; }

        public MenuTextureControl()
        {
            Color = Microsoft.Xna.Framework.Color.White;
            VerticalFlip = false;
            Scale = 1.0f;
            Offset = Microsoft.Xna.Framework.Vector2.Zero;
        }

        public override Rectangle GetSelectionZone()
        {
            // Uses the loaded texture's unscaled size, with a 10 by 10 placeholder when nothing is
            // loaded. The rectangle's top-left corner is Position, and neither OverrideTexture nor
            // Scale is taken into account.
            return new Rectangle((int)Position.X, (int)Position.Y, _texture == null ? 10 : _texture.Width, _texture == null ? 10 : _texture.Height);
        }

        public override void Reset()
        {
            base.Reset();
            OverrideTexture = null;
        }

        public override void Render()
        {
            // OverrideTexture wins whenever it is set. The source rectangle covers the whole
            // texture and the destination size is scaled: a 64 by 32 texture at Scale 2 draws 128
            // by 64, and an Offset of (10, 0) is passed as (5, 0).
            if(OverrideTexture != null)
            {
                Vector2 size = new Vector2(OverrideTexture.Width, OverrideTexture.Height);
                Renderer.Singleton.DrawTexture(OverrideTexture, Vector2.Zero, size, Position2D, size * Scale, 0, Offset / Scale, VerticalFlip ? SpriteEffects.FlipVertically : SpriteEffects.None, Color, 1.0f);
            }
            else if (_texture != null)
            {
                Vector2 size = new Vector2(_texture.Width, _texture.Height);
                Renderer.Singleton.DrawTexture(_texture, Vector2.Zero, size, Position2D, size * Scale, 0, Offset / Scale, VerticalFlip ? SpriteEffects.FlipVertically : SpriteEffects.None, Color, 1.0f);
            }

            base.Render();
        }

        public override void RenderEditor()
        {
            // In the editor, a purple box over the selection zone marks a control with no loaded
            // texture so it can still be seen and picked.
            if(_texture == null)
            {
                Renderer.Singleton.DrawBox(GetSelectionZone(), Color.Purple, 0);
            }

            base.RenderEditor();
        }
    }
}
