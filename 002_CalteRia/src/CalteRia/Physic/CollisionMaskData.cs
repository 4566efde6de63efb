/*
 * Two parallel 32-entry lookup tables share one tile code as their index, grouped by the hex
 * ranges in their comments. One table gives the collision flags for a code and the other gives its
 * speed modifier, so a given index describes the same tile in both arrays. The two tables must
 * stay aligned entry for entry whenever a code is added or changed.
 */
namespace CalteRia.Physic
{
    public static class CollisionMaskData
    {
        /// <summary>
        /// Flags are combined with bitwise OR, so one code can carry several classes at once. For
        /// example, code 0x10 is a speed-modifying wall for both AI and player, and 0x18 adds
        /// HALF_TILE to the same AI, PLAYER and WALL classes.
        /// </summary>
        public static readonly PlayfieldFlag[] TILE_COLLISION_MASK = new PlayfieldFlag[]
        {
            // 0x00 - 0x0F
            PlayfieldFlag.PHYSICALS,
            PlayfieldFlag.PHYSICALS,
            PlayfieldFlag.AI,
            PlayfieldFlag.FLOOR,
            PlayfieldFlag.WALL,
            PlayfieldFlag.DIAGONAL_TL_BR,
            PlayfieldFlag.DIAGONAL_TR_BL,
            PlayfieldFlag.NONE,

            PlayfieldFlag.AI | PlayfieldFlag.PLAYER | PlayfieldFlag.FALLTHRU,
            PlayfieldFlag.QUICKSAND,
            PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
            PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
            PlayfieldFlag.PIT,
            PlayfieldFlag.DIAGONAL_TL_BR,
            PlayfieldFlag.DIAGONAL_TR_BL,
            PlayfieldFlag.NONE,

            // 0x10 - 0x1F
            PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.AI | PlayfieldFlag.PLAYER | PlayfieldFlag.WALL,
            PlayfieldFlag.NONE,
            PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
            PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
            PlayfieldFlag.NONE, 
            PlayfieldFlag.DIAGONAL_TL_BR, 
            PlayfieldFlag.DIAGONAL_TR_BL,
            PlayfieldFlag.NONE,

            PlayfieldFlag.AI | PlayfieldFlag.PLAYER | PlayfieldFlag.HALF_TILE | PlayfieldFlag.WALL,
            PlayfieldFlag.NONE,
            PlayfieldFlag.NONE,
            PlayfieldFlag.NONE,
            PlayfieldFlag.NONE,
            PlayfieldFlag.NONE,
            PlayfieldFlag.NONE,
            PlayfieldFlag.NONE,
        };

        /// <summary>
        /// Stop zeroes every add and multiplier. Code 0x0A keeps horizontal speed (multiplier 1),
        /// zeroes vertical speed and adds -60 to left and right, while 0x0B adds +60 instead. Code
        /// 0x0C keeps upward speed but negates downward speed. Codes 0x12 and 0x13 add 42.4 with
        /// opposite signs on the vertical and horizontal axes and leave the multipliers at 1.
        /// </summary>
        public static readonly SpeedModifer[] TILE_SPEED_MODIFIERS = new SpeedModifer[]
        {
            // 0x00 - 0x0F
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,

            SpeedModifer.Stop,
            SpeedModifer.Stop,
            new SpeedModifer(au: 0, ad: 0, al: -60, ar: -60, mu: 0, md:0, ml: 1, mr: 1, solid: true), //ramp up
            new SpeedModifer(au: 0, ad: 0, al: 60, ar: 60, mu: 0, md:0, ml: 1, mr: 1, solid: true), //ramp down
            new SpeedModifer(mu: 1, md: -1, solid: true),
            SpeedModifer.Stop, // diag
            SpeedModifer.Stop, // diag
            SpeedModifer.Stop,

            // 0x10 - 0x1F
            SpeedModifer.Stop, // wall

            SpeedModifer.Stop,
            new SpeedModifer(au:42.4f, ad: 42.4f, al:-42.4f, ar:-42.4f, solid:true),
            new SpeedModifer(au:-42.4f, ad: -42.4f, al:42.4f, ar:42.4f, solid:true),
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,

            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
            SpeedModifer.Stop,
        };
    }
}
