/*
 * A palette of XNA colors for players and menu text. Apart from the two arrays, each member builds
 * or returns a fixed color on every access. Menu selection colors come from a six-entry table that
 * the index wraps around.
 */
using Microsoft.Xna.Framework;

namespace Paris
{
    public static class GameColors
    {
        /// <summary>
        /// The field is readonly, but only the array reference is fixed, so callers can still
        /// replace its entries.
        /// </summary>
        public static readonly Color[] PlayerColors = new[] {Color.Blue, Color.Red, Color.Yellow, Color.Green, Color.Purple, Color.Pink};

        private static readonly Color[] MenuSelectionColors = new[] 
        { 
            new Color(255, 251, 63), // Yellow
            new Color(255, 251, 63), // Yellow
            new Color(255, 251, 63), // Yellow
            new Color(255, 251, 63), // Yellow
            new Color(255, 251, 63), // Yellow
            new Color(255, 251, 63)  // Yellow
        };

        /// <summary>
        /// Same value as Yellow and as every entry in MenuSelectionColors.
        /// </summary>
        public static Color TextSelected => new Color(255, 251, 63);

        public static Color TextDeselected => Color.White;

        /// <summary>
        /// Same value as Blue.
        /// </summary>
        public static Color TextDisabled => new Color(60, 188, 252);

        public static Color ArrowLeftColor => Color.White;

        public static Color ArrowRightColor => Color.White;

        public static Color GetMenuSelectionColor(int index)
        {
            // The index wraps by modulo, so index 7 gives entry 1; a negative index gives a
            // negative remainder and throws.
            return MenuSelectionColors[index % MenuSelectionColors.Length];
        }

        public static Color Yellow => new Color(255, 251, 63);

        public static Color Blue => new Color(60, 188, 252);

        public static Color ButtonDisplayOutlineColor => new Color(0, 80, 208);
    }
}
