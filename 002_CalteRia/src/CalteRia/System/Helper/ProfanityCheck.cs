using CalteRia.Context;
using Paris.System.Input;
using CalteRia.Entity;
using CalteRia.Graphics;
using CalteRia.System.Input;
using Paris.System.Helper;
using Paris.System;
using Paris.Physics;
using Paris.System.Graphics;
using CalteRia.Sound;
using Paris.System.Debug;
using CalteRia.MapLoader;
using Paris.System.Particles;
using CalteRia.System.Image;
using CalteRia.System.Localisation;
using Paris.System.Localisation;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CalteRia.Misc;
using CalteRia.System.Graphics;
using Paris.System.Particles.Dx;
using CalteRia.System.Utilities;
using Paris.Physics.Collision;
using Microsoft.Xna.Framework;
using Paris.System.Utilities;

namespace CalteRia.System.Helper
{
    public static class ProfanityCheck
    {
        /// <summary>
        /// Returns the input unchanged, so callers get unmasked text, and a null input gives null
        /// back.
        /// </summary>
        public static string MaskProfanityWordsInText(string text)
        {
            return text;
        }
    }
}
