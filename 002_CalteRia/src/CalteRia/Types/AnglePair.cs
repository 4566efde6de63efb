/*
 * Holds an angle pair as two public float fields, Direction and Tilt, with value equality,
 * component-wise arithmetic operators and named presets in both radians and degrees. Each operator
 * changes its by-value struct parameter and returns that copy, so the caller's operands are never
 * changed. Nothing records which unit a value is in, and no member wraps or normalizes an angle.
 * The struct is marked Serializable and is bound to AnglePairConverter through
 * TypeConverterAttribute.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using CalteRia.System.TypeConverters;

namespace CalteRia.Types
{
    [Serializable]
    [TypeConverter( typeof( AnglePairConverter ) )]
    public struct AnglePair : IEquatable<AnglePair>
    {
        /// <summary>
        /// The presets treat 0 as facing right along X, π (180) as left, π/2 (90) as up along Y and
        /// 3π/2 (270) as down; a value such as 450 is kept as given.
        /// </summary>
        public float Direction;
        /// <summary>
        /// The presets use a positive quarter turn for tilting up along Z and a negative one for
        /// tilting down.
        /// </summary>
        public float Tilt;

        public AnglePair( float direction, float tilt )
        {
            this.Direction = direction;
            this.Tilt = tilt;
        }

        /// <summary>
        /// Each preset is a static readonly field behind a getter; since the struct is returned by
        /// value, callers get a copy and cannot alter the shared preset.
        /// </summary>
        private static readonly AnglePair _zero = new AnglePair( 0.0f, 0.0f );
        public static AnglePair Zero => _zero;
        
        private static readonly AnglePair _radianFaceLeftX = new AnglePair( 3.1415927f, 0.0f );
        public static AnglePair RadianFaceLeftX => _radianFaceLeftX;

        /// <summary>
        /// Facing right is the zero pair, so it equals Zero, as DegreeFaceRightX does too.
        /// </summary>
        private static readonly AnglePair _radianFaceRightX = new AnglePair( 0.0f, 0.0f );
        public static AnglePair RadianFaceRightX => _radianFaceRightX;

        private static readonly AnglePair _radianFaceUpY = new AnglePair( 1.5707964f, 0.0f );
        public static AnglePair RadianFaceUpY => _radianFaceUpY;

        private static readonly AnglePair _radianFaceDownY = new AnglePair( 4.712389f, 0.0f );
        public static AnglePair RadianFaceDownY => _radianFaceDownY;

        private static readonly AnglePair _radianTiltUpZ = new AnglePair( 0.0f, 1.5707964f );
        public static AnglePair RadianTiltUpZ => _radianTiltUpZ;

        private static readonly AnglePair _radianTiltDownZ = new AnglePair( 0.0f, -1.5707964f );
        public static AnglePair RadianTiltDownZ => _radianTiltDownZ;

        /// <summary>
        /// The degree presets mirror the radian ones; adding a radian pair to a degree pair
        /// compiles and gives a meaningless sum.
        /// </summary>
        private static readonly AnglePair _degreeFaceLeftX = new AnglePair( 180.0f, 0.0f );
        public static AnglePair DegreeFaceLeftX => _degreeFaceLeftX;

        private static readonly AnglePair _degreeFaceRightX = new AnglePair( 0.0f, 0.0f );
        public static AnglePair DegreeFaceRightX => _degreeFaceRightX;

        private static readonly AnglePair _degreeFaceUpY = new AnglePair( 90.0f, 0.0f );
        public static AnglePair DegreeFaceUpY => _degreeFaceUpY;

        private static readonly AnglePair _degreeFaceDownY = new AnglePair( 270f, 0.0f );
        public static AnglePair DegreeFaceDownY => _degreeFaceDownY;

        private static readonly AnglePair _degreeTiltUpZ = new AnglePair( 0.0f, 90.0f );
        public static AnglePair DegreeTiltUpZ => _degreeTiltUpZ;

        private static readonly AnglePair _degreeTiltDownZ = new AnglePair( 0.0f, -90f );
        public static AnglePair DegreeTiltDownZ => _degreeTiltDownZ;

        public override bool Equals( object obj )
        {
            return (obj is AnglePair) && Equals( (AnglePair)obj );
        }

        public bool Equals( AnglePair other )
        {
            // No tolerance is applied, and since NaN never compares equal with ==, a pair holding
            // NaN is not equal even to itself.
            return (this.Direction == other.Direction) && (this.Tilt == other.Tilt);
        }

        public override int GetHashCode()
        {
            // Adding the two hashes keeps equal pairs on equal hashes, but swapped pairs such as
            // (1, 2) and (2, 1) also share one.
            return this.Direction.GetHashCode() + this.Tilt.GetHashCode();
        }

        public override string ToString()
        {
            // The components use float.ToString() with the current culture, so 1.5 may appear as
            // 1,5 on some systems.
            return "{Direction:" + this.Direction.ToString() + " Tilt:" + this.Tilt.ToString() + "}";
        }

        /// <summary>
        /// The operators modify their by-value parameter and return it, leaving the caller's
        /// operands unchanged.
        /// </summary>
        public static AnglePair operator -( AnglePair value )
        {
            value.Direction = -value.Direction;
            value.Tilt = -value.Tilt;
            return value;
        }

        public static bool operator ==( AnglePair left, AnglePair right )
        {
            // This is the same exact test as Equals(AnglePair), and != is its negation.
            return (left.Direction == right.Direction) && (left.Tilt == right.Tilt);
        }

        public static bool operator !=( AnglePair value1, AnglePair value2 )
        {
            return !(value1 == value2);
        }

        public static AnglePair operator +( AnglePair left, AnglePair right )
        {
            left.Direction += right.Direction;
            left.Tilt += right.Tilt;
            return left;
        }

        public static AnglePair operator -( AnglePair left, AnglePair right )
        {
            left.Direction -= right.Direction;
            left.Tilt -= right.Tilt;
            return left;
        }

        /// <summary>
        /// This multiplies component by component and is not a rotation: (2, 3) * (4, 5) gives (8,
        /// 15).
        /// </summary>
        public static AnglePair operator *( AnglePair left, AnglePair right )
        {
            left.Direction *= right.Direction;
            left.Tilt *= right.Tilt;
            return left;
        }

        public static AnglePair operator *( AnglePair left, float right )
        {
            left.Direction *= right;
            left.Tilt *= right;
            return left;
        }

        public static AnglePair operator *( float left, AnglePair right )
        {
            right.Direction = left * right.Direction;
            right.Tilt = left * right.Tilt;
            return right;
        }

        /// <summary>
        /// This divides component by component under IEEE float rules and throws no exception: (1,
        /// 0) / (0, 0) gives (+∞, NaN).
        /// </summary>
        public static AnglePair operator /( AnglePair left, AnglePair right )
        {
            left.Direction /= right.Direction;
            left.Tilt /= right.Tilt;
            return left;
        }

        public static AnglePair operator /( AnglePair left, float right )
        {
            left.Direction /= right;
            left.Tilt /= right;
            return left;
        }

        /// <summary>
        /// This divides the scalar by each component: 1 / (2, 4) gives (0.5, 0.25).
        /// </summary>
        public static AnglePair operator /( float left, AnglePair right )
        {
            right.Direction = left / right.Direction;
            right.Tilt = left / right.Tilt;
            return right;
        }
    }
}
