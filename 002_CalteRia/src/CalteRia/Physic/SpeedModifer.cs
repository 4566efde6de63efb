/*
 * Describes how a tile changes movement speed in each direction, through an added amount and a
 * multiplier, plus a solid flag. The constructor defaults give no addition, a multiplier of 1 and
 * solid.
 */
namespace CalteRia.Physic
{
    public struct SpeedModifer
    {
        public bool Solid;
        public float AddUp, AddDown, AddLeft, AddRight;
        public float MultUp, MultDown, MultLeft, MultRight;

        public SpeedModifer(float au = 0, float ad = 0, float al = 0, float ar = 0,
            float mu = 1, float md = 1, float ml = 1, float mr = 1, bool solid = true)
        {
            AddUp = au;
            AddDown = ad;
            AddLeft = al;
            AddRight = ar;
            MultUp = mu;
            MultDown = md;
            MultLeft = ml;
            MultRight = mr;
            Solid = solid;

        }

        /// <summary>
        /// Stop passes only eight arguments, so Solid keeps its default of true while every add and
        /// multiplier is zero.
        /// </summary>
        public static SpeedModifer Stop = new SpeedModifer(0, 0, 0, 0, 0, 0, 0, 0);
        public static SpeedModifer Pass = new SpeedModifer(0, 0, 0, 0, 1, 1, 1, 1, true);
    }
}
