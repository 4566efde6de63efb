using System;
using System.IO;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Colour helpers missing from XNA. Hues are in degrees (0 to 359), saturation and value in
    /// 0 to 255, like the channels. Colours are not premultiplied.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Same colour with alpha from 0 to 1 (clamped).
        /// </summary>
        public static Color WithAlpha(this Color color, float alpha)
        {
            return WithAlphaByte(color, (byte)Math.Round(Math.Clamp(alpha, 0f, 1f) * 255f));
        }

        public static Color WithAlphaByte(this Color color, int alpha)
        {
            return new Color((int)color.R, (int)color.G, (int)color.B, Math.Clamp(alpha, 0, 255));
        }

        /// <summary>
        /// Channel-wise sum of the RGB of both colours, clamped at 255. The alpha of color stays.
        /// </summary>
        public static Color AddRGB(this Color color, Color add)
        {
            return new Color(Math.Min(color.R + add.R, 255), Math.Min(color.G + add.G, 255), Math.Min(color.B + add.B, 255), (int)color.A);
        }

        /// <summary>
        /// Goes from a (amount 0) to b (amount 255) on all four channels.
        /// </summary>
        public static Color AlphaBlendMerge(Color a, Color b, int amount)
        {
            return new Color(Blend(a.R, b.R, amount), Blend(a.G, b.G, amount), Blend(a.B, b.B, amount), Blend(a.A, b.A, amount));
        }

        /// <summary>
        /// Goes from a (amount 0) to b (amount 255) on the RGB channels; the alpha of a stays.
        /// </summary>
        public static Color AlphaBlendPreserve(Color a, Color b, int amount)
        {
            return new Color(Blend(a.R, b.R, amount), Blend(a.G, b.G, amount), Blend(a.B, b.B, amount), (int)a.A);
        }

        private static int Blend(byte from, byte to, int amount)
        {
            amount = Math.Clamp(amount, 0, 255);
            return from + ((to - from) * amount) / 255;
        }

        /// <summary>
        /// Hue in degrees (wrapped into 0 to 359), saturation and value in 0 to 255.
        /// </summary>
        public static Color FromHSV(int hue, int saturation, int value, int alpha = 255)
        {
            hue = ((hue % 360) + 360) % 360;
            saturation = Math.Clamp(saturation, 0, 255);
            value = Math.Clamp(value, 0, 255);

            if (saturation == 0)
            {
                return new Color(value, value, value, alpha);
            }

            int region = hue / 60;
            // Position inside the 60-degree region, scaled to 0..255.
            int remainder = (hue - region * 60) * 255 / 60;

            int p = (value * (255 - saturation)) / 255;
            int q = (value * (255 - (saturation * remainder) / 255)) / 255;
            int t = (value * (255 - (saturation * (255 - remainder)) / 255)) / 255;

            switch (region)
            {
                case 0: return new Color(value, t, p, alpha);
                case 1: return new Color(q, value, p, alpha);
                case 2: return new Color(p, value, t, alpha);
                case 3: return new Color(p, q, value, alpha);
                case 4: return new Color(t, p, value, alpha);
                default: return new Color(value, p, q, alpha);
            }
        }

        public static void ToHSV(Color color, out int hue, out int saturation, out int value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));
            int delta = max - min;

            value = max;
            saturation = max == 0 ? 0 : delta * 255 / max;

            if (delta == 0)
            {
                hue = 0;
                return;
            }

            float h;
            if (max == color.R)
            {
                h = 60f * ((color.G - color.B) / (float)delta);
            }
            else if (max == color.G)
            {
                h = 60f * ((color.B - color.R) / (float)delta + 2f);
            }
            else
            {
                h = 60f * ((color.R - color.G) / (float)delta + 4f);
            }
            hue = (((int)Math.Round(h) % 360) + 360) % 360;
        }

        public static int GetHue(this Color color)
        {
            ToHSV(color, out int hue, out _, out _);
            return hue;
        }

        /// <summary>
        /// Same saturation, value and alpha with another hue.
        /// </summary>
        public static Color WithHue(this Color color, int hue)
        {
            ToHSV(color, out _, out int saturation, out int value);
            return FromHSV(hue, saturation, value, color.A);
        }

        /// <summary>
        /// "#AARRGGBB", the form the font's [color=...] tag reads.
        /// </summary>
        public static string ToHexColorString(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        public static Color ReadRGBA(BinaryReader reader)
        {
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();
            byte a = reader.ReadByte();
            return new Color(r, g, b, a);
        }

        public static void WriteRGBA(BinaryWriter writer, Color color)
        {
            writer.Write(color.R);
            writer.Write(color.G);
            writer.Write(color.B);
            writer.Write(color.A);
        }
    }
}
