/*
 * Holds one integer value for each difficulty level and returns the value for a given Difficulty.
 */
using System;

namespace CalteRia.Game.Data
{
    [Serializable]
    public struct DifficultyInt
    {
        public int Easy;
        public int Normal;
        public int Hard;

        public DifficultyInt(int easy, int normal, int hard)
        {
            Easy = easy;
            Normal = normal;
            Hard = hard;
        }

        /// <summary>
        /// Any Difficulty other than Easy, Normal or Hard returns 0 rather than falling back to
        /// another level.
        /// </summary>
        public int Get(Difficulty difficulty)
        {
            switch (difficulty)
            {
                case Difficulty.Easy:
                    return Easy;
                case Difficulty.Normal:
                    return Normal;
                case Difficulty.Hard:
                    return Hard;
                default:
                    return 0; // Not implemented, no default
            }
        }
    }
}
