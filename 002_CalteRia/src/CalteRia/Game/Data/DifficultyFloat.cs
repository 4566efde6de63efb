/*
 * Holds one float value for each difficulty level and returns the value for a given Difficulty.
 */
using System;

namespace CalteRia.Game.Data
{
    [Serializable]
    public struct DifficultyFloat
    {
        public float Easy;
        public float Normal;
        public float Hard;

        public DifficultyFloat(float easy, float normal, float hard)
        {
            Easy = easy;
            Normal = normal;
            Hard = hard;
        }

        /// <summary>
        /// Any Difficulty other than Easy, Normal or Hard returns 0 rather than falling back to
        /// another level.
        /// </summary>
        public float Get(Difficulty difficulty)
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
                    return 0.0f; // Not implemented, no default
            }
        }
    }
}
