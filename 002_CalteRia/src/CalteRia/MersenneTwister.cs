using System;

namespace CalteRia
{
    /// <summary>
    /// MT19937 pseudo-random generator. Unlike System.Random its sequence is fixed by the seed on
    /// every platform and runtime, so two peers seeded alike draw the same values in the same order.
    /// </summary>
    public class MersenneTwister : Random
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MATRIX_A = 0x9908b0dfU;
        private const uint UPPER_MASK = 0x80000000U;
        private const uint LOWER_MASK = 0x7fffffffU;

        private readonly uint[] _mt = new uint[N];
        private int _mti = N + 1;

        /// <summary>
        /// Seeded from the clock: the sequence differs from run to run.
        /// </summary>
        public MersenneTwister()
            : this(Environment.TickCount)
        {
        }

        public MersenneTwister(int seed)
        {
            Init((uint)seed);
        }

        private void Init(uint seed)
        {
            _mt[0] = seed;
            for (_mti = 1; _mti < N; _mti++)
            {
                _mt[_mti] = 1812433253U * (_mt[_mti - 1] ^ (_mt[_mti - 1] >> 30)) + (uint)_mti;
            }
        }

        /// <summary>
        /// Next 32 random bits.
        /// </summary>
        private uint NextUInt32()
        {
            uint y;
            if (_mti >= N)
            {
                int kk;
                for (kk = 0; kk < N - M; kk++)
                {
                    y = (_mt[kk] & UPPER_MASK) | (_mt[kk + 1] & LOWER_MASK);
                    _mt[kk] = _mt[kk + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
                }
                for (; kk < N - 1; kk++)
                {
                    y = (_mt[kk] & UPPER_MASK) | (_mt[kk + 1] & LOWER_MASK);
                    _mt[kk] = _mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
                }
                y = (_mt[N - 1] & UPPER_MASK) | (_mt[0] & LOWER_MASK);
                _mt[N - 1] = _mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
                _mti = 0;
            }

            y = _mt[_mti++];
            y ^= y >> 11;
            y ^= (y << 7) & 0x9d2c5680U;
            y ^= (y << 15) & 0xefc60000U;
            y ^= y >> 18;
            return y;
        }

        /// <summary>
        /// A value in [0, 1).
        /// </summary>
        protected override double Sample()
        {
            return NextUInt32() * (1.0 / 4294967296.0);
        }

        public override double NextDouble()
        {
            return Sample();
        }

        /// <summary>
        /// A value in [0, int.MaxValue).
        /// </summary>
        public override int Next()
        {
            int value;
            do
            {
                value = (int)(NextUInt32() >> 1);
            } while (value == int.MaxValue);
            return value;
        }

        public override int Next(int maxValue)
        {
            if (maxValue < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxValue));
            }
            return (int)(Sample() * maxValue);
        }

        /// <summary>
        /// A value in [minValue, maxValue); minValue when both are equal.
        /// </summary>
        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(minValue));
            }
            long range = (long)maxValue - minValue;
            return (int)((long)(Sample() * range) + minValue);
        }

        public override void NextBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)(NextUInt32() >> 24);
            }
        }
    }
}
