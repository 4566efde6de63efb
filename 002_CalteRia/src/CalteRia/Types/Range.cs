using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.System.TypeConverters;
using Paris.System.Utilities;
using Paris;

namespace CalteRia.Types
{
    /// <summary>
    /// A type representing a range of floats
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(RangeConverter))]
    public struct Range : IEquatable<Range>
    {
        /// <summary>
        /// Zero is returned by value, so callers get a copy and this shared 0..0 value cannot be
        /// altered through it.
        /// </summary>
        private static readonly Range _zero = new(0, 0);

        /// <summary>
        /// Nothing keeps Min at or below Max; with Min above Max, Spread is negative.
        /// </summary>
        public float Min;
        public float Max;

        public static Range Zero => _zero;

        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public Range(Range other)
        {
            Min = other.Min;
            Max = other.Max;
        }

        /// <summary>
        /// XmlIgnore as we have Min / Max and therefore don't need to serialized
        /// this 
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public float Spread
        {
            get
            {
                return Max - Min;
            }
        }

        /// <summary>
        /// Converts Min and Max to ints and chooses a random integer inbetween them.
        /// </summary>
        public int GetRandomInt()
        {
            // The casts truncate toward zero, so 2.7 to 5.9 becomes 2 to 5 and -1.5 becomes -1.
            return ParisMath.GetRandom((int)Min, (int)Max);
        }

        /// <summary>
        /// Converts Min and Max to ints and chooses a random integer inbetween them.
        /// Uses the provided MersenneTwister
        /// </summary>
        public int GetRandomInt(MersenneTwister random)
        {
            return ParisMath.GetRandom(random, (int)Min, (int)Max);
        }

        /// <summary>
        /// Returns a random float between Min and Max.
        /// </summary>
        public float GetRandomFloat()
        {
            return ParisMath.GetRandom(Min, Max);
        }

        /// <summary>
        /// Returns a random float between Min and Max.
        /// </summary>
        public float GetRandomFloat(MersenneTwister random)
        {
            return ParisMath.GetRandom(random, Min, Max);
        }

        /// <summary>
        /// Returns true if this range overlaps with 'other'.
        /// </summary>
        public bool Intersects(Range other)
        {
            // Both comparisons are strict, so ranges that only touch, such as 0..1 and 1..2, do
            // not intersect, and a zero-width range never intersects itself.
            return other.Min < Max && Min < other.Max;
        }

        /// <summary>
        /// Returns true val is within this range.
        /// </summary>
        public bool IsWithin(float val)
        {
            // Unlike Intersects, both ends are inclusive here, so 1 is within 0..1.
            return val >= Min && val <= Max;
        }

        /// <summary>
        /// Offset the range by a specific number.
        /// </summary>
        public Range Offset(float offset)
        {
            // Both ends move by the same amount, so Spread is unchanged.
            return new Range(Min + offset, Max + offset);
        }

        /// <summary>
        /// Compares whether current instance is equal to specified <see cref="System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
		public override bool Equals(object obj)
        {
            return obj is Range && Equals((Range)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Range"/> is equal to this instance.
        /// </summary>
        public bool Equals(Range other)
        {
            // This is an exact float comparison; a NaN end makes a range unequal to every range,
            // including itself.
            return Min == other.Min &&
                   Max == other.Max;
        }

        /// <summary>
        /// Returns a <see cref="Range"/> with the specified min.
        /// </summary>
        public Range WithMin(float value)
        {
            // Range is a struct, so this edits a copy and leaves the current instance unchanged.
            Range range = this;
            range.Min = value;
            return range;
        }

        /// <summary>
        /// Returns a <see cref="Range"/> with the specified max.
        /// </summary>
        public Range WithMax(float value)
        {
            Range range = this;
            range.Max = value;
            return range;
        }

        /// <summary>
        /// Compares whether two <see cref="Range"/> instances are equal.
        /// </summary>
        public static bool operator ==(Range left, Range right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Compares whether two <see cref="Range"/> instances are not equal.
        /// </summary>
        public static bool operator !=(Range value1, Range value2)
        {
            return !(value1 == value2);
        }

        /// <summary>
        /// Gets the hash code of this <see cref="Range"/>.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is the sum of both parts, so 1..2 and 2..1 share a hash; Equals still tells
            // them apart.
            return Min.GetHashCode() + Max.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this <see cref="Range"/>.
        /// </summary>
		public override string ToString()
        {
            return Min.ToString() + " to " + Max.ToString();
        }
    }
}
