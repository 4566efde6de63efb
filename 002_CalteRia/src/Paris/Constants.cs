/*
 * Compile-time and static settings for the iOS build: player limits, screen and tile sizes,
 * platform identity and default pad type, read by the rest of the game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia;

namespace Paris
{
    public static class Constants
    {
        public const int MAX_LOCAL_PLAYERS = 6;
        public const bool ALLOW_LOCAL_GUESTS_ONLINE = true;
        public static readonly bool FULLSCREEN = true;
		/// <summary>
		/// Static but not readonly, so unlike its neighbours this base resolution of 480 by 270 can
		/// be reassigned at run time.
		/// </summary>
		public static Vector2 BASE_GAME_RESOLUTION = new Vector2(480, 270);
        public const int INVALID_BUTTON = -1;
        public const Platforms PLATFORM = Platforms.iOS;
        public static string PlatformName => Platforms.iOS.ToString();
        public const GamePadButtonType DEFAULT_PAD = GamePadButtonType.XBOXONE;
        public const int SOFT_SCALE = 4;
        /// <summary>
        /// Size of a playfield tile, the tile layers' and tilesets' default tile size.
        /// </summary>
        public const int TILE_WIDTH = 8;
        public const int TILE_HEIGHT = 8;
        public const float SAFE_FRAME = 0.1f;

        public static readonly bool ONECONTENTMANAGER = false;
    }
}
