/*
 * Offers one entry point for masking text; as written, MaskProfanityWordsInText returns its input
 * unchanged, null included, so callers get back exactly what they passed in.
 */
using CalteRia.Context;
using Paris.System.Input;
using CalteRia.Graphics;
using CalteRia.System.Input;
using Paris.System.Helper;
using Paris.System;
using CalteRia.System.Localisation;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CalteRia.System.Utilities;
using Microsoft.Xna.Framework;
using Paris.System.Utilities;

namespace CalteRia.System.Helper
{
    public static class ProfanityCheck
    {
        public static string MaskProfanityWordsInText(string text)
        {
            return text;
        }
    }
}
