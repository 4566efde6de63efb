/*
 * Darks the given area with a box in the fade color whose alpha follows the inherited fade
 * intensity, after the base render; nothing is drawn while faded in or when the fade color is
 * fully transparent.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Shaders;
using CalteRia.Graphics;

namespace CalteRia.Graphics
{
    public class ColorFadeFX : FadeFX
    {
        public float Priority { get; set; }

        public ColorFadeFX() { }

        public override void Render(Vector2 start, Vector2 end)
        {
            base.Render(start, end);

            if (Fadestate != FadeState.FadedIn && _color.A != 0)
            {
                // Alpha is the intensity times the color's own alpha: alpha 200 at intensity 0.5
                // gives (int)(0.5 × 200/255 × 255) = 100.
                Color drawColor = Color.FromNonPremultiplied(_color.R, _color.G, _color.B, (int)(CurrentFadeIntensity * (_color.A / (float)255) * 255f));

                Renderer.Singleton.DrawBox(new Rectangle((int)start.X, (int)start.Y, (int)end.X, (int)end.Y), drawColor, Priority);
            }
        }
    }
}
