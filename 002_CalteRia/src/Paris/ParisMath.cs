using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalteRia;
using CalteRia.Physic;
using CalteRia.Types;
using Paris.System;
using Helper = Paris.System.Helper;
using Range = CalteRia.Types.Range;


namespace Paris
{
    /// <summary>
    /// A collection of useful math functions for commonly used operations,
    /// helper methods and extensions nonexistent in XNA.
    /// </summary>
    public static class ParisMath
    {
        /// <summary>
        /// An approximation of Tau, the TRUE circle constant (https://tauday.com)
        /// Try to avoid HalfTau like the plague, try as hard as possible to use Tau.
        /// It is also the polar coordinates as rads so there's that
        /// </summary>
        public const float Tau = MathF.Tau;
        public const float ThreeQuarterTau = Tau * 0.75f;
        public const float HalfTau = Tau * 0.5f;
        public const float QuarterTau = Tau * 0.25f;

        /// <summary>
        /// Polar coordinates straffing
        /// </summary>
        public const float EighthTau = Tau / 8;
        public const float SixteenthTau = Tau / 16; // snap 16-side wild punch
        public const float ThirtysecondthTau = Tau / 32; // snap 32-side wild punch


        /// <summary>
        /// Shared generator behind every overload that takes no MersenneTwister. Randomize swaps in
        /// a new instance, so a reference read from DefaultRandomizer earlier keeps drawing from
        /// the old one.
        /// </summary>
        private static MersenneTwister _random = new MersenneTwister();
        public static Random DefaultRandomizer { get => _random; }

        /// <summary>
        /// Using exclusively MersenneTwister,
        /// the randomization seed should be the same for everyone
        /// to ensure opponents faces off equal odds
        /// </summary>
        /// <param name="seed"></param>
        public static void Randomize(int seed)
        {
            // This restarts the whole sequence. Two sides that call Randomize with the same seed
            // draw the same values, as long as they make the same calls in the same order.
            _random = new MersenneTwister(seed);
        }
        /// <summary>
        /// This is different from the System.Math.Floor
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float GetDecimals(float value)
        {
            // The sign of the input is kept. 2.75 gives 0.75 and -2.75 gives -0.75, where value -
            // Floor(value) would give 0.25.
            return value - (float)Math.Truncate(value);
        }

        /// <summary>
        /// https://codereview.stackexchange.com/a/5564
        /// Using string.GetHashCode() is exhibiting differente behavior between 32 and 64bit OS...
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int GetDeterministicHashCode(this string val)
        {
            // 5381 is placed in both the high and low 16 bits as the start value of both lanes.
            // The result depends only on the characters, never on the runtime's string hashing.
            int hash1 = (5381 << 16) + 5381;
            int hash2 = hash1;

            int numericValue;
            // Characters are consumed in pairs: even indices feed hash1 and odd indices feed
            // hash2.
            for (int i = 0; i < val.Length; i += 2)
            {
                // (hash << 5) + hash is hash * 33, then XOR with the character code. Overflow is
                // expected here and wraps under the default unchecked arithmetic.
                hash1 = ((hash1 << 5) + hash1) ^ val[i];
                // On an odd-length string the last character has no partner, so hash2 is left as
                // it was.
                if (i == val.Length - 1)
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ val[i + 1];
            }

            // Mixes the two lanes. This multiply also overflows and wraps.
            numericValue = hash1 + (hash2 * 1566083941);
            // Zero is remapped to 1, so callers never receive 0. A string that mixes to 0
            // therefore shares its hash with one that mixes to 1. A null string throws at
            // val.Length.
            return (numericValue == 0) ? 1 : numericValue;
        }

        /// <summary>
        /// A useful function to convert a char hex representation to its byte value
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static byte HexToByte(char c)
        {
            // Uppercasing first lets 'a' to 'f' share the 'A' to 'F' branch.
            c = char.ToUpper(c);
            // Any char below 'A' takes the digit branch and everything else the letter branch,
            // with no range check. Input is expected to be 0-9 or A-F; 'G' yields 16 without an
            // error.
            return (byte)(c < 'A' ? c - '0' : c - 'A' + 10); // if 0-9 we're supposed to return 0-9 else A-F return 10-15
        }

        /// <summary>
        /// I don't know if MathHelper still brings the costs
        /// But here's our own version of it
        /// </summary>
        /// <param name="floatA"></param>
        /// <param name="floatB"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool WithinEpsilon(float floatA, float floatB, float epsilon = 0.0001f)
        {
            // Strict comparison: a difference of exactly epsilon counts as not equal.
            return Math.Abs(floatA - floatB) < epsilon;
        }

        /// <summary>
        /// I don't know if MathHelper still brings the costs
        /// But here's our own version of it
        /// </summary>
        /// <param name="vA"></param>
        /// <param name="vB"></param>
        /// <returns></returns>
        public static bool WithinEpsilon(Vector2 vA, Vector2 vB)
        {
            // The fixed 0.0001 tolerance applies to each component on its own, not to the distance
            // between the vectors.
            return WithinEpsilon(vA.X, vB.X, 0.0001f) && WithinEpsilon(vA.Y, vB.Y, 0.0001f);
        }
        /// <summary>
        /// I don't know if MathHelper still brings the costs
        /// But here's our own version of it
        /// </summary>
        /// <param name="vA"></param>
        /// <param name="vB"></param>
        /// <returns></returns>
        public static bool WithinEpsilon(Vector3 vA, Vector3 vB)
        {
            return WithinEpsilon(vA.X, vB.X, 0.0001f) && WithinEpsilon(vA.Y, vB.Y, 0.0001f) && WithinEpsilon(vA.Z, vB.Z, 0.0001f);
        }
        /// <summary>
        /// Calculate the position of a given point (position) on a given abscisse (ordering)
        /// from a given start point to an end point
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static float RatioOnPath(Vector2 start, Vector2 end, Vector2 position)
        {
            var d = position - start;
            var segment = Vector2.Normalize(end - start);
            var pathLength = (end - start).Length();
            // Normalize above was handed a zero vector in this case and produced NaN components.
            // Returning here keeps them out of the result.
            if (pathLength == 0) return 1;
            // dp is the signed length of the projection of position onto the path. Distance off
            // the line is ignored.
            var dp = Vector2.Dot(segment, d);
            // Points behind start give -1 rather than 0, so callers can tell "before the path"
            // apart from "at start".
            if (dp < 0) { return -1.0f; }
            // Points beyond end are capped at 1.
            if (dp > pathLength) { return 1.0f; }
            // Equals dp / pathLength because segment has unit length. For example, start (0,0),
            // end (10,0) and position (4,3) give 0.4.
            return (segment * dp).Length() / pathLength;
        }
        /// <summary>
        /// Calculate the position of a given point (position) on a given abscisse (ordering)
        /// from a given start point to an end point
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static float RatioOnPath(Vector3 start, Vector3 end, Vector3 position)
        {
            // Z is dropped; only X and Y take part.
            return RatioOnPath(start.ToVector2(), end.ToVector2(), position.ToVector2());
        }


        /// <summary>
        /// Very simple void method to help transform two coordinates into an ascending order
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public static void EnsureAscending(ref int start, ref int end)
        {
            if (start > end)
            {
                int t = start;
                start = end;
                end = t;
            }
        }
        /// <summary>
        /// Very simple void method to help transform two coordinates into an ascending order
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public static void EnsureAscending(ref float start, ref float end)
        {
            if (start > end)
            {
                float t = start;
                start = end;
                end = t;
            }
        }
        /// <summary>
        /// Very simple void method to help transform two coordinates into an ascending order
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public static void EnsureAscending(ref double start, ref double end)
        {
            if (start > end)
            {
                double t = start;
                start = end;
                end = t;
            }
        }
        /// <summary>
        /// Returns a random integer value between the range in parameters
        /// </summary>
        /// <param name="Start">Starting Value to generate within</param>
        /// <param name="End">Ending Value to generate within</param>
        /// <returns>Integer</returns>
        public static int GetRandom(int start, int end)
        {
            return GetRandom(_random, start, end);
        }
        /// <summary>
        /// Returns a random integer value between the range in parameters using a given MT random instance
        /// </summary>
        /// <param name="Start">Starting Value to generate within</param>
        /// <param name="End">Ending Value to generate within</param>
        /// <returns>Integer</returns>
        public static int GetRandom(MersenneTwister random, int start, int end)
        {
            // Swapped bounds are accepted. end + 1 makes the upper bound inclusive, so a range of
            // 1 to 6 can return 6.
            EnsureAscending(ref start, ref end);
            // Returns an Integer (Int32)
            return random.Next(start, end + 1);
        }
        /// <summary>
        /// Still uses the MersenneTwister random instance
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="exclude"></param>
        /// <returns></returns>
        public static int GetRandomExclude(int start, int end, int exclude)
        {
            return GetRandomExclude(_random, start, end, exclude);
        }
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="exclude"></param>
        /// <returns></returns>
        public static int GetRandomExclude(MersenneTwister random, int start, int end, int exclude)
        {
            EnsureAscending(ref start, ref end);
            if (exclude < start || exclude > end)
            {
                return random.Next(start, end + 1);
            }
            else if (exclude == start && exclude == end)
            {
                // The range holds only the excluded value, so there is nothing else to return and
                // exclude itself comes back.
                return exclude;
            }
            else
            {
                // Counts the values on each side of exclude that the draw may land on. Next's
                // upper bound is exclusive, so dicePool is in [0, left + right).
                int outPoolLeft = exclude - start;
                int outPoolRight = end - exclude;
                int dicePool = random.Next(0, outPoolLeft + outPoolRight);
                if (dicePool < outPoolLeft)
                {
                    // Left side: dicePool maps straight onto start, start + 1, and so on up to
                    // exclude - 1.
                    return start + dicePool;
                }
                else
                {
                    // Right side: adding one skips over exclude. With start 1, end 5 and exclude
                    // 3, dice 0 and 1 give 1 and 2, and dice 2 and 3 give 4 and 5.
                    return start + 1 + dicePool;
                }
            }
        }
        /// <summary>
        /// Returns a random float value between the range in parameters
        /// using the default MersenneTwister instance
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static float GetRandom(float start, float end)
        {
            return GetRandom(_random, start, end);
        }
        /// <summary>
        /// Returns a random float value between the range in parameters using a given MT random instance
        /// </summary>
        /// <param name="Start">Starting Value to generate within</param>
        /// <param name="End">Ending Value to generate within</param>
        /// <returns>Float</returns>
        public static float GetRandom(MersenneTwister random, float start, float end)
        {
            EnsureAscending(ref start, ref end);
            // NextDouble is in [0,1), so end itself is never returned. For example, 0.5 over [2,6]
            // gives 4.
            return (float)GetRandom(random) * (end - start) + start;
        }
        /// <summary>
        /// Returns a random double value betwen
        /// using the default MersenneTwister instance
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static double GetRandom(double start, double end)
        {
            EnsureAscending(ref start, ref end);
            return GetRandom() * (end - start) + start;
        }
        /// <summary>
        /// Returns a random Vector2 value between the range in parameters
        /// Using the default MersenneTwister instance
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static Vector2 GetRandom(Vector2 start, Vector2 end)
        {
            // X is drawn before Y. Keep this order, or seeded sequences change.
            float x = GetRandom(start.X, end.X);
            float y = GetRandom(start.Y, end.Y);
            return new Vector2(x, y);
        }

        public static Vector3 GetRandom(Vector3 start, Vector3 end)
        {
            // Draw order X, Y, Z is part of the seeded sequence.
            float x = GetRandom(start.X, end.X);
            float y = GetRandom(start.Y, end.Y);
            float z = GetRandom(start.Z, end.Z);
            return new Vector3(x, y, z);
        }

        public static AnglePair GetRandom(AnglePair start, AnglePair end)
        {
            // Direction is drawn before Tilt, for the same reason.
            float direction = GetRandom(start.Direction, end.Direction);
            float tilt = GetRandom(start.Tilt, end.Tilt);
            return new AnglePair(direction, tilt);
        }

        public static int GetRandomInt()
        {
            return _random.Next();
        }

        public static int GetRandomInt(MersenneTwister random)
        {
            return random.Next();
        }
        /// <summary>
        /// Returns a random double value between the range 0 to 1
        /// using the default MersenneTwister instance
        /// </summary>
        /// <returns></returns>
        public static double GetRandom()
        {
            double random = _random.NextDouble();
            return random;
        }
        /// <summary>
        /// Returns a random double value between the range 0 to 1 depending on the MT instance given
        /// </summary>
        /// <returns></returns>
        public static double GetRandom(MersenneTwister random)
        {
            double val = random.NextDouble();
            return val;
        }

        /// <summary>
        /// Return a random direction based on the spread
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="spread">Angle in randian</param>
        /// <returns></returns>
        public static Vector3 GetRandom(this Vector3 dir, float spread)
        {
            var randDir = dir;
            // Centres the draw on zero. rand is in [-0.5, 0.5), so the spread is split evenly on
            // both sides; a spread of QuarterTau tilts by up to EighthTau either way.
            float rand = (float)(GetRandom() - 0.5);
            // Rotation is about Z only, so X and Y turn while the normalised Z component is kept.
            var rotationMatrix = Matrix.CreateRotationZ(rand * spread);
            // Normalising before rotating makes the result unit length whatever the magnitude of
            // dir. A zero dir gives NaN components.
            randDir.Normalize();
            randDir = Vector3.Transform(randDir, rotationMatrix);
            return randDir;
        }

        /// <summary>
        /// Returns a random integer value between the range in parameters using the given Random object
        /// </summary>
        /// <param name="Start">Starting Value to generate within</param>
        /// <param name="End">Ending Value to generate within</param>
        /// <returns>Integer</returns>
        public static int GetRandom(this Random rand, int start, int end)
        {
            // Same inclusive upper bound as the MersenneTwister overloads, but for any Random.
            EnsureAscending(ref start, ref end);
            return rand.Next(start, end + 1);
        }

        /// <summary>
        /// Returns a random double value between the range 0 to 1
        /// using the given random object
        /// </summary>
        /// <returns></returns>
        public static double GetRandom(this Random rand)
        {
            double random = rand.NextDouble();
            return random;
        }

        /// <summary>
        /// Returns a random gloden ratio (https://fr.wikipedia.org/wiki/Nombre_d%27or) value between the following range:
        ///  a ∈ [0..1[
        /// </summary>
        /// <returns></returns>
        private static double[] _goldenRandomSequence = new double[100];

        /// <summary>
        /// Starting the index at the array length forces a fill on the first call.
        /// </summary>
        private static int _goldenRandomSequenceIndex = _goldenRandomSequence.Length;
        public static double GetNextGoldenRandom()
        {
            // Refills every 100 draws, seeding each block with one value from the shared
            // generator.
            if (_goldenRandomSequenceIndex >= _goldenRandomSequence.Length)
            {
                double last = GetRandom(); // seed
                for (int i = 0; i < _goldenRandomSequence.Length; i++)
                {
                    _goldenRandomSequence[i] = last;
                    // Adding 1.618... and then taking % 1 steps by 0.618..., which spreads
                    // consecutive values evenly over [0,1). For example, 0.5 is followed by 0.118
                    // and then 0.736.
                    last = (last + 1.61803398875) % 1; // modulo to ensure range 0..1
                }
                _goldenRandomSequenceIndex = 0;
            }
            return _goldenRandomSequence[_goldenRandomSequenceIndex++];
        }

        /// <summary>
        /// Returns a vector using the value as the abs values for X and Y
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector2 Abs(this Vector2 v)
        {
            return new Vector2(Math.Abs(v.X), Math.Abs(v.Y));
        }
        public static Vector2 Sign(this Vector2 v)
        {
            // Zero components stay 0. Math.Sign throws ArithmeticException on NaN.
            return new Vector2(Math.Sign(v.X), Math.Sign(v.Y));
        }
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool Intersects(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection)
        {
            // Assigned up front because an out parameter must be set on every return path. Callers
            // get Vector2.Zero whenever the result is false.
            intersection = Vector2.Zero;
            // translate to origin
            var aDir = a2 - a1;
            var bDir = b2 - b1;
            // 2D cross product of the two directions. Zero means parallel or collinear, and both
            // cases return false.
            var den = aDir.X * bDir.Y - aDir.Y * bDir.X;
            if (den == 0) return false; // lines are parallel
            var aOrigin = b1 - a1; // relative to our translation
            // Parameter along a: 0 at a1 and 1 at a2. Outside [0,1] the crossing lies off segment
            // a.
            var unknownA = (aOrigin.X * bDir.Y - aOrigin.Y * bDir.X) / den;
            if (unknownA < 0 || unknownA > 1) return false;
            // Same test along b. The bounds are inclusive, so touching an endpoint counts as a
            // hit.
            var unknownB = (aOrigin.X * aDir.Y - aOrigin.Y * aDir.X) / den;
            if (unknownB < 0 || unknownB > 1) return false;
            // For example, a from (0,0) to (2,2) and b from (0,2) to (2,0) give den -8, both
            // parameters 0.5, and an intersection of (1,1).
            intersection = a1 + unknownA * aDir;
            return true;
        }
        /// <summary>
        /// Returns a vector using the value as the abs values for X, Y and Z
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector3 Abs(this Vector3 v)
        {
            return new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        }
        public static Vector3 Sign(this Vector3 v)
        {
            return new Vector3(Math.Sign(v.X), Math.Sign(v.Y), Math.Sign(v.Z));
        }
        /// <summary>
        /// Returns the "sutble mix" evenly-spaced linear interpolation between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5" 
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static float Lerp(double from, double to, double step)
        {
            // Computed in double and cast once. step is not clamped, so values outside [0,1]
            // extrapolate: 10 to 20 at 1.5 gives 25.
            return (float)(((to - from) * step) + from);
        }
        /// <summary>
        /// Returns the "sutble mix" evenly-spaced linear interpolation between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5" 
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static Vector2 Lerp(this Vector2 from, Vector2 to, double step)
        {
            return new Vector2(Lerp(from.X, to.X, step), Lerp(from.Y, to.Y, step));
        }
        /// <summary>
        /// Returns the "sutble mix" evenly-spaced linear interpolation between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5" 
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static Vector3 Lerp(this Vector3 from, Vector3 to, double step)
        {
            return new Vector3(Lerp(from.X, to.X, step), Lerp(from.Y, to.Y, step), Lerp(from.Z, to.Z, step));
        }

        /// <summary>
        /// Returns the "sutble mix" evenly-spaced linear interpolation between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5" 
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static Color Lerp(this Color from, Color to, float step)
        {
            // Byte channels are lerped and then divided by 255, because the float Color
            // constructor takes 0 to 1. For example, R from 0 to 255 at 0.5 gives 127.5 / 255.
            return new Color(Lerp(from.R, to.R, step) / 255.0f, Lerp(from.G, to.G, step) / 255.0f, Lerp(from.B, to.B, step) / 255.0f, Lerp(from.A, to.A, step) / 255.0f);
        }

        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static Vector3 EaseTo(this Vector3 from, Vector3 to, double step)
        {
            // Quadratic is the default curve for every short EaseTo, EaseInTo and EaseOutTo
            // overload.
            return from.EaseTo(to, step, Helper.EasingType.Quadratic);
        }

        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public static Vector3 EaseTo(this Vector3 from, Vector3 to, double step, Helper.EasingType easing)
        {
            // Each axis is eased on its own, with the same curve for the in and out halves.
            Vector3 ret = Vector3.Zero;
            // EaseIn for smth slow going down
            // EaseOut for the other way around ehrm
            ret.X = (float)Helper.Easing.EaseInOut(from.X, to.X, step, easing, easing);
            ret.Y = (float)Helper.Easing.EaseInOut(from.Y, to.Y, step, easing, easing);
            ret.Z = (float)Helper.Easing.EaseInOut(from.Z, to.Z, step, easing, easing);
            return ret;
        }

        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static Vector2 EaseTo(this Vector2 from, Vector2 to, double step)
        {
            return from.EaseTo(to, step, Helper.EasingType.Quadratic);
        }
        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public static Vector2 EaseTo(this Vector2 from, Vector2 to, double step, Helper.EasingType easing)
        {
            Vector2 ret = Vector2.Zero;
            // EaseIn for smth slow going down
            // EaseOut for the other way around ehrm
            ret.X = (float)Helper.Easing.EaseInOut(from.X, to.X, step, easing, easing);
            ret.Y = (float)Helper.Easing.EaseInOut(from.Y, to.Y, step, easing, easing);
            return ret;
        }

        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static Vector3 EaseInTo(this Vector3 from, Vector3 to, double step)
        {
            return from.EaseInTo(to, step, Helper.EasingType.Quadratic);
        }

        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public static Vector3 EaseInTo(this Vector3 from, Vector3 to, double step, Helper.EasingType easing)
        {
            Vector3 ret = Vector3.Zero;
            // EaseIn for smth slow going down
            // EaseOut for the other way around ehrm
            ret.X = (float)Helper.Easing.EaseIn(from.X, to.X, step, easing);
            ret.Y = (float)Helper.Easing.EaseIn(from.Y, to.Y, step, easing);
            ret.Z = (float)Helper.Easing.EaseIn(from.Z, to.Z, step, easing);
            return ret;
        }

        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static Vector3 EaseOutTo(this Vector3 from, Vector3 to, double step)
        {
            return from.EaseOutTo(to, step, Helper.EasingType.Quadratic);
        }

        /// <summary>
        /// Returns the a nice transition using Easing to apply the "desired effect" between the two values given,
        /// && the ratio between them as "< 0.5" || "> 0.5"
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="step"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public static Vector3 EaseOutTo(this Vector3 from, Vector3 to, double step, Helper.EasingType easing)
        {
            Vector3 ret = Vector3.Zero;
            // EaseIn for smth slow going down
            // EaseOut for the other way around ehrm
            ret.X = (float)Helper.Easing.EaseOut(from.X, to.X, step, easing);
            ret.Y = (float)Helper.Easing.EaseOut(from.Y, to.Y, step, easing);
            ret.Z = (float)Helper.Easing.EaseOut(from.Z, to.Z, step, easing);
            return ret;
        }

        /// <summary>
        /// Returns a radian value from degree
        /// </summary>
        /// <param name="degree">The angle in degree</param>
        /// <returns>The angle in radian</returns>
        public static float DegreeToRadian(float degree)
        {
            // PI / 180 per degree: 180 gives PI and 90 gives about 1.5708.
            return (MathF.PI / 180) * degree;
        }

        public static AnglePair DegreeToRadian(AnglePair anglePair)
        {
            return new(DegreeToRadian(anglePair.Direction), DegreeToRadian(anglePair.Tilt));
        }

        /// <summary>
        /// Returns a degree value from radian
        /// </summary>
        /// <param name="radian">The radian angle</param>
        /// <returns>The angle in degrees</returns>
        public static float RadianToDegree(float radian)
        {
            return radian / (MathF.PI / 180);
        }

        /// <summary>
        /// The argument holds radians; both Direction and Tilt come back in degrees.
        /// </summary>
        public static AnglePair RadianToDegree(AnglePair anglesInDegrees)
        {
            return new(RadianToDegree(anglesInDegrees.Direction), RadianToDegree(anglesInDegrees.Tilt));
        }

        /// <summary>
        /// Snap am angle in radian so that the given radian value is toggling to the middle of 16th of tau (16 directions)
        /// </summary>
        /// <param name="radian">The angle in radian</param>
        /// <returns>The snapped angle in radian</returns>
        public static float SnapAngleToSixteenthTau(float radian)
        {
            // Unconvetional soution (Modulus 0,3926991)
            float modulo = radian % SixteenthTau;
            // Rounds to the nearest multiple of SixteenthTau (about 0.3927). Remainders under half
            // a step round down and the rest round up: 0.15 snaps to 0 and 0.3 snaps to 0.3927.
            if (modulo < ThirtysecondthTau) return radian - modulo;

            return radian + SixteenthTau - modulo;
        }

        /// <summary>
        /// Snap am angle in radian so that the given radian value is toggling to the middle of 8th of tau (8 directions)
        /// </summary>
        /// <param name="radian">The angle in radian</param>
        /// <returns>The snapped angle in radian</returns>
        public static float SnapAngleToEighthTau(float radian)
        {
            // Unconvetional soution (Modulus 0,78539816)
            float modulo = radian % EighthTau;
            if (modulo < SixteenthTau) return radian - modulo;

            return radian + EighthTau - modulo;
        }

        public static float SnapAngleToQuarterTau(float radian)
        {
            // Unconvetional soution (Modulus 1,5707964)
            float modulo = radian % QuarterTau;
            if (modulo < EighthTau) return radian - modulo;

            return radian + QuarterTau - modulo;
        }


        public static Vector2 Vector2FromAngle(float radian)
        {
            // Angle 0 points along +X and QuarterTau along +Y.
            Vector2 vec2 = new((float)Math.Cos(radian), (float)Math.Sin(radian));

            // Apparently cos/sin repartition is so non-perfect it yield results like 1.91069E-15
            if (Math.Abs(vec2.X) < 1e-7f) vec2.X = 0;
            if (Math.Abs(vec2.Y) < 1e-7f) vec2.Y = 0;

            return vec2;
        }
        
        public static Vector3 Vector3FromAngle(float radian)
        {
            var v2 = Vector2FromAngle(radian);
            return v2.ToVector3();
        }
        
        public static Vector3 Vector3FromAnglePair(AnglePair anglePair)
        {
            // Apparently cos/sin repartition is so non-perfect it yield results like 1.91069E-15
            var xy = Vector2FromAngle(anglePair.Direction);

            
            // Shifts tilt so that 0 is horizontal. Tilt 0 gives Z 0 with the full XY length,
            // +QuarterTau gives Z 1, and -QuarterTau gives Z -1. This matches the sign of
            // ElevationAngle.
            double tilt = anglePair.Tilt + (Math.PI / 2);
            if (Math.Abs(tilt) < 1e-7f) tilt = 0;

            // RotateZ
            var xyc = (float)Math.Sin(tilt);

            // RotateX
            var toRet = (float)-Math.Cos(tilt);

            // XY is scaled by sin and Z takes -cos, so the result has unit length up to rounding.
            return new(xy.X * xyc, xy.Y * xyc, toRet);
        }
        
        /// <summary>
        /// Takes two hit zones, and test them for encounter in space
        /// </summary>
        /// <param name="hitboxA">The first hitbox to test the collision</param>
        /// <param name="positionYA">The entity Y position</param>
        /// <param name="depthYA">The first hitbox depth range</param>
        /// <param name="hitboxB">The second hitbox to test the collision</param>
        /// <param name="positionYB">The triggerer entity Y position</param>
        /// <param name="depthYB">The second hitbox depth range</param>
        /// <returns>Wether or not the two hitboxes are intersecting</returns>
        public static bool IntersectHitboxes(Rectangle hitboxA, float positionYA, Range depthYA,
                                             Rectangle hitboxB, float positionYB, Range depthYB)
        {
            // Currently simplified X/Y = Horizontal / Depth
            //  Y
            //  |
            //──┫─── X
            //  |
            //  nonsense
            if (hitboxA.X < hitboxB.X + hitboxB.Width && hitboxB.X < hitboxA.X + hitboxA.Width)
            {
                // While Depth ain't result of a Rectangle's Y and Height it should be sort of interpreted as such
                float aDepth = positionYA - hitboxA.Y;
                // Depth is measured as positionY - hitbox.Y. For example, positionY 100 with
                // hitbox.Y 20 gives 80.
                float bDepth = positionYB - hitboxB.Y;

                // Each box covers (depth - Height, depth) on this axis; the depth-80 box above
                // with Height 10 spans (70, 80). All tests here and on X are strict, so boxes that
                // only touch along an edge do not collide.
                if ((aDepth > bDepth - hitboxB.Height) && (bDepth > aDepth - hitboxA.Height))
                {
                    // The Range test runs last, and only after both rectangle axes overlap.
                    if (depthYA.Intersects(depthYB))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Takes our two hit zones, and test them for encounter in 3D space
        /// </summary>
        /// <param name="aMin">Start of first 3D axes</param>
        /// <param name="aMax">End of the first 3D axes</param>
        /// <param name="bMin">Start if the second 3D axes</param>
        /// <param name="bMax">End of the second 3D axes</param>
        /// <returns></returns>
        public static bool IntersectBoxes(Vector3 aMin, Vector3 aMax,
                                          Vector3 bMin, Vector3 bMax)
        {
            // Inclusive on every axis, unlike IntersectHitboxes, so boxes sharing a face count as
            // intersecting.
            return (aMin.X <= bMax.X && aMax.X >= bMin.X && aMin.Y <= bMax.Y && aMax.Y >= bMin.Y && aMin.Z <= bMax.Z && aMax.Z >= bMin.Z);
        }

        /// <summary>
        /// Intersect a sphere volume with a 3d primitive whose axes are orthogonal
        /// </summary>
        /// <param name="sphereOrigin">The spherical origin position</param>
        /// <param name="sphereRadius">The sphere radius</param>
        /// <param name="hitboxOrigin">The Entity 2D origin</param>
        /// <param name="hitbox">The 2D hitbox</param>
        /// <param name="hitboxDepth">The depth YT range from the origin (For center it should be negative for other entity to work as expected)</param>
        /// <param name="nearestPoint">The resulting nearest point (Supposed to be used for <see cref="Vector3.Normalize(Vector3)"/></param>
        /// <returns></returns>
        public static bool IntersectSphereHitbox(Vector3 sphereOrigin, float sphereRadius, 
                                                 Vector3 hitboxOrigin, Rectangle hitbox, Range hitboxDepth, Vector3? nearestPoint = null)
        {
            // Pythagore formula a mano (since a,b are 0f w're left with Z)
            //https://stackoverflow.com/questions/4578967/cube-sphere-intersection-test
            // This is largely sumed in this article
            float x = Math.Max(hitboxOrigin.X + hitbox.Left, Math.Min(sphereOrigin.X, hitboxOrigin.X + hitbox.Right));
            // Depth comes from the Range, so hitbox.Y and Height play no part in the Y clamp.
            float y = Math.Max(hitboxOrigin.Y + hitboxDepth.Min, Math.Min(sphereOrigin.Y, hitboxOrigin.Y + hitboxDepth.Max));
            // Rectangle Y grows downward while Z grows upward, so Top and Bottom are negated.
            // -Bottom becomes the lower Z limit and -Top the upper one, matching To3D.
            float z = Math.Max(hitboxOrigin.Z + -hitbox.Bottom, Math.Min(sphereOrigin.Z, hitboxOrigin.Z + -hitbox.Top));

            // a, b are 0f so actually we could simplify as only z stands
            if (nearestPoint.HasValue) nearestPoint = new(x, y, z); // To be used for normal
            float d = ((x - sphereOrigin.X) * (x - sphereOrigin.X)) +
                      ((y - sphereOrigin.Y) * (y - sphereOrigin.Y)) +
                      ((z - sphereOrigin.Z) * (z - sphereOrigin.Z));

            // Squared distances are compared, so no square root is needed. The test is strict: a
            // sphere that only touches the box does not count, and a centre inside the box clamps
            // to itself and gives 0.
            return d < (sphereRadius * sphereRadius);
        }
        /// <summary>
        /// Returns a rotated Vector2 from the given Vector, by the given angle
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector2 GetRotated(this Vector2 vector, float angle)
        {
            Vector2 ret = Vector2.Zero;
            // Rotates by angle radians: (1,0) by QuarterTau gives about (0,1).
            ret.X = (float)(vector.X * Math.Cos(angle) - vector.Y * Math.Sin(angle));
            ret.Y = (float)(vector.X * Math.Sin(angle) + vector.Y * Math.Cos(angle));
            return ret;
        }
        /// <summary>
        /// Returns the radian angle between both the given and the origin of the vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static float Angle(this Vector2 vector)
        {
            float ret = (float)Math.Atan2(vector.Y, vector.X);
            if (MathF.Abs(ret - Tau) < float.Epsilon) ret = 0;
            // Atan2 returns (-PI, PI]. Adding Tau to negative results maps them into [0, Tau), so
            // (0,-1) gives ThreeQuarterTau. A zero vector gives 0.
            if (ret < 0) ret = Tau + ret;
            return ret;
        }

        /// <summary>
        /// Returns the radian angle between both the given and the origin of the vector
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static float Angle(this Vector3 vector)
        {
            // Z is ignored; only the XY heading is returned.
            return vector.ToVector2().Angle();
        }
        /// <summary>
        /// Get the angle betwen
        /// </summary>
        /// <param name="self"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static float AngleTo(this Vector2 self, Vector2 other)
        {
            // Direction from self towards other. AngleFrom points the other way, HalfTau apart.
            var pos = other - self; // inverted since viewport
            // Coincident points return 0.
            if (pos == Vector2.Zero) return 0.0f;
            return Angle(pos);
        }

        public static float AngleFrom(this Vector2 self, Vector2 other)
        {
            var pos = self - other; // inverted since viewport
            if (pos == Vector2.Zero) return 0.0f;
            return Angle(pos);
        }
        /// <summary>
        /// Returns the angle between two vectors in radian
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns>Returns the signed angle between in the range [-pi-pi]</returns>
        public static float AngleBetween(Vector2 a, Vector2 b)
        {
            if (a == Vector2.Zero || b == Vector2.Zero) return 0.0f;

            a.Normalize();
            b.Normalize();
            // Both angles are in [0, Tau), so the difference lies in (-Tau, Tau).
            var a0 = Angle(b) - Angle(a);
            // One wrap brings it into [-HalfTau, HalfTau]. For example, angles 0.1 and 6.2 give
            // 6.1, which wraps to about -0.183.
            if (a0 > HalfTau) a0 -= Tau;
            else if (a0 < -HalfTau) a0 += Tau;
            return a0;
        }
        /// <summary>
        /// Find elevation from a direction vector
        ///  Returns 0 if divided by 0
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static float ElevationAngle(this Vector3 v)
        {
            if (v == Vector3.Zero)
            {
                return 0;
            }
            
            
            // https://stackoverflow.com/questions/8619096/vector3-angle-between-a-vector-and-the-horizontal-plane#answer-16247708
            float t = Clamp(-v.Z / v.Length(), -1, 1);
            // Clamping t to [-1, 1] keeps rounding from pushing it outside the domain of Acos,
            // which would give NaN.
            float rad = (float)Math.Acos(t);
            // Acos gives 0 straight down along -Z and PI straight up. Subtracting QuarterTau maps
            // this to -QuarterTau down, 0 horizontal and QuarterTau up.
            float toRet = rad - QuarterTau;
            
            if (Math.Abs(toRet) < 1e-7f) toRet = 0;

            return toRet;
        }

        public static AnglePair GetAnglePair(this Vector3 value)
        {
            // A vector along Z alone has no XY heading and gets direction 0.
            float anglepair = value.Angle();
            float elevation = value.ElevationAngle();
            return new(anglepair, elevation);
        }

        public static float Dot(this Vector2 v1, Vector2 v2)
        {
            return Vector2.Dot(v1, v2);
        }
        /// <summary>
        /// Returns the Vector2 Normalized, or Zero (In faster more unsafe way)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector2 NormalizedOrZero(this Vector2 value)
        {
            // Zero is returned as is, instead of the NaN that Normalize would produce.
            return value != Vector2.Zero ? Vector2.Normalize(value) : value;
        }
        /// <summary>
        /// Returns the Vector3 Normalized, or Zero (In faster more unsafe way)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector3 NormalizedOrZero(this Vector3 value)
        {
            return value != Vector3.Zero ? Vector3.Normalize(value) : value;
        }
        /// <summary>
        /// Returns the Vector4 Normalized, or Zero (In faster more unsafe way)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector4 NormalizedOrZero(this Vector4 value)
        {
            return value != Vector4.Zero ? Vector4.Normalize(value) : value;
        }

        /// <summary>
        /// Clamp a value between min and max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int Clamp(this int value, int min, int max)
        {
            // Swapped bounds are reordered: Clamp(5, 10, 0) gives 5 and Clamp(-3, 10, 0) gives 0.
            if (max < min)
            {
                int t = max;
                max = min;
                min = t;
            }
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            return value;
        }
        /// <summary>
        /// Clamp a value between min and max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static float Clamp(this float value, float min, float max)
        {
            if (max < min)
            {
                float t = max;
                max = min;
                min = t;
            }
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            return value;
        }
        /// <summary>
        /// Clamp the given value between 0 and 1, as for a ratio
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float Clamp(this float value)
        {
            return Clamp(value, 0f, 1f);
        }
        /// <summary>
        /// Clamp the given value using the given range
        /// </summary>
        /// <param name="value"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static float Clamp(this float value, Range range)
        {
            // Range bounds are used as given; this overload does not reorder them.
            if (value < range.Min)
            {
                return range.Min;
            }
            else if (value > range.Max)
            {
                return range.Max;
            }
            return value;
        }
        /// <summary>
        /// Clamp a value between min and max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static double Clamp(this double value, double min, double max)
        {
            if (max < min)
            {
                double t = max;
                max = min;
                min = t;
            }
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            return value;
        }
        /// <summary>
        /// Clamps the Vector to the specified bounds
        /// </summary>
        /// <param name="value"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Vector2 Clamp(this Vector2 value, Rectangle rect)
        {
            // X may reach rect.Right and Y may reach rect.Bottom. Rectangle.Contains treats those
            // edges as outside.
            if (value.X < rect.Left)
            {
                value.X = rect.Left;
            }
            else if (value.X > rect.Right)
            {
                value.X = rect.Right;
            }
            if (value.Y < rect.Top)
            {
                value.Y = rect.Top;
            }
            else if (value.Y > rect.Bottom)
            {
                value.Y = rect.Bottom;
            }
            return value;
        }

        /// <summary>
        /// Clamps the Vector to the specified bounds
        /// </summary>
        /// <param name="value"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Vector3 Clamp(this Vector3 value, Rectangle rect)
        {
            // Funnily enough, clamping to a Rectangle is a very stupid concept
            // Input values needs to be as abs values (or it would always be 0,0)
            var res = ToVector2(value).Clamp(rect);
            // Z is reset to 0 by the round trip through Vector2.
            return res.ToVector3();
        }
        /// <summary>
        /// Clamps the Vector2 between the two bounds
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static Vector2 Clamp(this Vector2 value, Vector2 min, Vector2 max)
        {
            // Each component goes through the float Clamp, so swapped bounds are reordered per
            // axis.
            return new Vector2(value.X.Clamp(min.X, max.X), value.Y.Clamp(min.Y, max.Y));
        }
        /// <summary>
        /// Clamps the Vector2 between the two bounds
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static Vector3 Clamp(this Vector3 value, Vector3 min, Vector3 max)
        {
            return new Vector3(value.X.Clamp(min.X, max.X), value.Y.Clamp(min.Y, max.Y), value.Z.Clamp(min.Z, max.Z));
        }
        /// <summary>
        /// Clamp the Vector2 to the minimum absolute values, keeping the minimum strict direction factor intact
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        public static Vector2 ClampToAbsoluteMin(this Vector2 value, Vector2 min)
        {
            if (Math.Abs(value.X) < Math.Abs(min.X))
            {
                // A zero component takes the sign of min, so a stopped axis is pushed in min's
                // direction. For example, value (0.2, -0.1) with min (1, 1) gives (1, -1), and 0
                // with min -1 gives -1.
                value.X = Math.Abs(min.X) * Math.Sign(value.X != 0 ? value.X : min.X);
            }
            if (Math.Abs(value.Y) < Math.Abs(min.Y))
            {
                value.Y = Math.Abs(min.Y) * Math.Sign(value.Y != 0 ? value.Y : min.Y);
            }
            return value;
        }
        /// <summary>
        /// Clamp the Vector2 to the minimum absolute values, keeping the minimum strict direction factor intact
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        public static Vector3 ClampToAbsoluteMin(this Vector3 value, Vector3 min)
        {
            if (Math.Abs(value.X) < Math.Abs(min.X))
            {
                value.X = Math.Abs(min.X) * Math.Sign(value.X != 0 ? value.X : min.X);
            }
            if (Math.Abs(value.Y) < Math.Abs(min.Y))
            {
                value.Y = Math.Abs(min.Y) * Math.Sign(value.Y != 0 ? value.Y : min.Y);
            }
            if (Math.Abs(value.Z) < Math.Abs(min.Z))
            {
                value.Z = Math.Abs(min.Z) * Math.Sign(value.Z != 0 ? value.Z : min.Z);
            }
            return value;
        }
        /// <summary>
        /// Clamp the Vector2 to the maximum absolute values, keeping the minimum strict direction factor intact
        /// </summary>
        /// <param name="value"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static Vector2 ClampToAbsoluteMax(this Vector2 value, Vector2 max)
        {
            if (Math.Abs(value.X) > Math.Abs(max.X))
            {
                // Only the magnitude shrinks and the sign of value is kept: (-5, 2) with max (3,
                // 3) gives (-3, 2).
                value.X = Math.Abs(max.X) * Math.Sign(value.X != 0 ? value.X : max.X);
            }
            if (Math.Abs(value.Y) > Math.Abs(max.Y))
            {
                value.Y = Math.Abs(max.Y) * Math.Sign(value.Y != 0 ? value.Y : max.Y);
            }
            return value;
        }
        /// <summary>
        /// Clamp the Vector2 to the maximum absolute values, keeping the minimum strict direction factor intact
        /// </summary>
        /// <param name="value"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static Vector3 ClampToAbsoluteMax(this Vector3 value, Vector3 max)
        {
            if (Math.Abs(value.X) > Math.Abs(max.X))
            {
                value.X = Math.Abs(max.X) * Math.Sign(value.X != 0 ? value.X : max.X);
            }
            if (Math.Abs(value.Y) > Math.Abs(max.Y))
            {
                value.Y = Math.Abs(max.Y) * Math.Sign(value.Y != 0 ? value.Y : max.Y);
            }
            if (Math.Abs(value.Z) > Math.Abs(max.Z))
            {
                value.Z = Math.Abs(max.Z) * Math.Sign(value.Z != 0 ? value.Z : max.Z);
            }
            return value;
        }
        /// <summary>
        /// Clamp the Vector2 in absolute between the min and max values, keeping the minimum strict direction factor intact.
        /// This function is especially useful to ensure security over the minimum speed and maximum speed while
        /// preserving the directionnal aspect (+0 vs -0) so that the entities doesn't move intro the negative direction
        /// <see cref="ParisMath.ClampToAbsoluteMin"/>
        /// and <see cref="ParisMath.ClampToAbsoluteMax"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static Vector2 ClampToAbsolute(this Vector2 value, Vector2 min, Vector2 max)
        {
            // Min runs before max, so on an axis where |min| > |max| the max wins.
            return value.ClampToAbsoluteMin(min).ClampToAbsoluteMax(max);
        }
        /// <summary>
        /// Clamp the Vector2 in absolute between the min and max values, keeping the minimum strict direction factor intact.
        /// This function is especially useful to ensure security over the minimum speed and maximum speed while
        /// preserving the directionnal aspect (+0 vs -0) so that the entities doesn't move intro the negative direction
        /// <see cref="ParisMath.ClampToAbsoluteMin"/>
        /// and <see cref="ParisMath.ClampToAbsoluteMax"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static Vector3 ClampToAbsolute(this Vector3 value, Vector3 min, Vector3 max)
        {
            return value.ClampToAbsoluteMin(min).ClampToAbsoluteMax(max);
        }
        /// <summary>
        /// Returns a positive modulo of a give calculation.
        /// Because the % modulo in C# represents the remainder,
        /// the result therefore stay as a negative value if its values is negative.
        /// DO NOT USE THIS FUNCTION for anything else
        /// than non-clippin' in cyclical/radial/x-y values (our case)
        /// </summary>
        /// <param name="numerator"></param>
        /// <param name="denominator"></param>
        /// <returns></returns>
        public static int PositiveModulo(this int numerator, int denominator)
        {
            int rest = numerator % denominator;
            // -1 % 360 is -1 in C#; adding the denominator gives 359. A positive denominator is
            // expected, and 0 throws DivideByZeroException.
            return rest < 0 ? rest + denominator : rest;
        }
        /// <summary>
        /// Returns a positive modulo of a give calculation.
        /// Because the % modulo in C# represents the remainder,
        /// the result therefore stay as a negative value if its values is negative.
        /// DO NOT USE THIS FUNCTION for anything else
        /// than non-clippin' in cyclical/radial/x-y values (our case)
        /// </summary>
        /// <param name="numerator"></param>
        /// <param name="denominator"></param>
        /// <returns></returns>
        public static float PositiveModulo(this float numerator, float denominator)
        {
            // fist calc the numerator propoertion in the denominator space (Number of times it fits given the modulo)
            // per example WITHIN 360 degrees fit 2 times 180 degrees
            // now what we do is rounding this down to the BELOW the numerator divider
            // then we derivae our proportional scope of that number and deduce it from the numerator
            // so given 180 degrees
            // 180/180 => 1.0 so we know it was only fit once
            // floor(1.0) => 1 // round down below
            // we convert that back to deg now floor(1.0) * 180 = 180
            // now if we subtract this from the numerator, 180 deg and 180 deg match
            // we are left witn 0 as a modulo result.
            // Now a more complicated example of what modulo should output if 181 degrees were to cross
            // the barrier of 360 degrees, it then must proceed to FORCE the numerator as a moduo value in the
            // denominator space (360 deg) wrapping it on itself
            // thus given the same formula, if we were to put 180 => 359, because its +179 deg beyond the 360 deg limit
            // 359/360 => 0.997222222222 re-stated as the proportion of 360 the umber fits, obviously is not a factor of 360
            // floor(0.997222222222) => 0 // round down below
            // floor(0.997222222222) * 360 => 0 // convert to deg
            // 359 - 0 == 359 deg
            // and now our modulo is preserved
            return numerator - (float)Math.Floor(numerator / denominator) * denominator;
        }
        /// <summary>
        /// Returns a positive modulo of a give calculation.
        /// Because the % modulo in C# represents the remainder,
        /// the result therefore stay as a negative value if its values is negative.
        /// DO NOT USE THIS FUNCTION for anything else
        /// than non-clippin' in cyclical/radial/x-y values (our case)
        /// </summary>
        /// <param name="numerator"></param>
        /// <param name="denominator"></param>
        /// <returns></returns>
        public static double PositiveModulo(this double numerator, double denominator)
        {
            // The floor-based form: -30 with 360 gives 330. A zero denominator yields NaN instead
            // of throwing.
            return numerator - (Math.Floor(numerator / denominator) * denominator);
        }
        /// <summary>
        /// Snap equally-sized discreet area within percent area around the given value
        /// </summary>
        /// <param name="value">Ideal value</param>
        /// <param name="stepCount">Number of divisions</param>
        /// <returns>Snapped value</returns>
        public static float SnapToFraction(float value, int stepCount)
        {
            stepCount = Math.Max(stepCount, 1); // we need at least 1 division...
            // For example, 0.37 with 4 steps gives 1.48, which rounds to 1 for 0.25. 0.375 gives
            // 1.5, which rounds away from zero to 2 for 0.5.
            return MathF.Round(value * stepCount, MidpointRounding.AwayFromZero) / stepCount;
        }

        /// <summary>
        /// Snap equally-sized discreet area within percent area around the given value
        /// </summary>
        /// <param name="value">Ideal value</param>
        /// <param name="stepCount">Number of divisions</param>
        /// <returns>Snapped value</returns>
        public static double SnapToFraction(double value, int stepCount)
        {
            // stepCount is not raised to 1 here, so 0 divides 0 by 0 and yields NaN.
            return Math.Round(value * stepCount, MidpointRounding.AwayFromZero) / stepCount;
        }
        /// <summary>
        /// Returns a Point from a Vector
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Point ToPoint(this Vector3 vect)
        {
            // The int cast truncates toward zero: -0.5 becomes 0, so points just left of or above
            // the origin map onto it.
            return new Point((int)vect.X, (int)vect.Y);
        }

        /// <summary>
        /// Returns a Point from a Vector
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Point ToPoint(this Vector2 vect)
        {
            return new Point((int)vect.X, (int)vect.Y);
        }
        /// <summary>
        /// Returns a Vector from a Point
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static Vector2 ToVector2(this Point pts)
        {
            return new Vector2(pts.X, pts.Y);
        }
        /// <summary>
        /// Returns a 2D Vector from a 3D Vector
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector2 ToVector2(this Vector3 vect)
        {
            return new Vector2(vect.X, vect.Y);
        }
        /// <summary>
        /// Returns a 3D Vector from a 2D Vector
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 ToVector3(this Vector2 vect)
        {
            return new Vector3(vect.X, vect.Y, 0);
        }

        public static Vector2 To2D(this Vector3 vect)
        {
            // Height Z lifts the point up the screen by subtracting from Y: (10, 50, 5) draws at
            // (10, 45).
            return new Vector2(vect.X, vect.Y - vect.Z);
        }

        public static Vector3 To3D(this Vector2 vect)
        {
            // Screen Y becomes height with the sign flipped, and depth Y is set to 0.
            // To2D(To3D(v)) returns v, but the other order loses the split between Y and Z.
            return new Vector3(vect.X, 0, -vect.Y);
        }
        /// <summary>
        /// Returns the Flattened (X,Y) Vector value with a custom decimal precision !
        /// </summary>
        /// <param name="vect"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        public static string ToString(this Vector3 vect, int precision)
        {
            // https://stackoverflow.com/questions/24396625/float-to-string-with-n-decimals
            string formatPrecision = string.Concat("F", precision.ToString());
            // "F" plus precision gives that many decimals, so precision 2 prints 1.5 as 1.50.
            // Formatting uses the current culture, so the separator may be a comma.
            StringBuilder sb = new(32);
            sb.Append("{X:");
            sb.Append(vect.X.ToString(formatPrecision));
            sb.Append(" Y:");
            sb.Append(vect.Y.ToString(formatPrecision));
            sb.Append(" Z:");
            sb.Append(vect.Z.ToString(formatPrecision));
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Simply invert the X component of a vector
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector2 InvertX(this Vector2 vect)
        {
            vect.X = -vect.X;
            return vect;
        }
        /// <summary>
        /// Simply invert the X component of a vector
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 InvertX(this Vector3 vect)
        {
            vect.X = -vect.X;
            return vect;
        }
        public static Vector2 Offset(this Vector2 vect, Vector2 offset)
        {
            return new Vector2(vect.X + offset.X, vect.Y + offset.Y);
        }
        public static Vector2 Offset(this Vector2 vect, float X, float Y)
        {
            return new Vector2(vect.X + X, vect.Y + Y);
        }
        public static Vector2 InvertFacing(this Vector2 vect, bool isFacingRight)
        {
            // Facing left mirrors X around the owner's origin.
            return isFacingRight ? vect : vect.InvertX();
        }
        public static Vector3 InvertFacing(this Vector3 vect, bool isFacingRight)
        {
            return isFacingRight ? vect : vect.InvertX();
        }

        /// <summary>
        /// Determines whether an entity is facing its target (Or if they always have been)
        /// </summary>
        /// <param name="selfPosition"></param>
        /// <param name="selfHorizontalFlipped"></param>
        /// <param name="targetPosition"></param>
        /// <returns></returns>
        public static bool IsFacingTarget(Vector3 selfPosition, bool selfHorizontalFlipped, Vector3 targetPosition)
        {
            // Flipped means facing left, so a target with a smaller X is in front. Equal X counts
            // as being on the right.
            return selfHorizontalFlipped == (targetPosition.X < selfPosition.X);
        }
        /// <summary>
        /// Determines whether an entity should be flipped to face its target
        /// </summary>
        /// <param name="selfPosition"></param>
        /// <param name="targetPosition"></param>
        /// <returns></returns>
        public static bool GetFlipToTarget(this Vector2 selfPosition, Vector2 targetPosition)
        {
            // Equal X gives false, so no flip.
            return targetPosition.X < selfPosition.X;
        }
        /// <summary>
        /// Determines whether an entity should be flipped to face its target
        /// </summary>
        /// <param name="selfPosition"></param>
        /// <param name="targetPosition"></param>
        /// <returns></returns>
        public static bool GetFlipToTarget(this Vector3 selfPosition, Vector3 targetPosition)
        {
            return targetPosition.X < selfPosition.X;
        }
        /// <summary>
        /// Returns the Vector2 floored (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector2 GetFloor(this Vector2 vect)
        {
            return new Vector2((float)Math.Floor(vect.X), (float)Math.Floor(vect.Y));
        }
        /// <summary>
        /// Returns the Vector3 floored (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 GetFloor(this Vector3 vect)
        {
            return new Vector3((float)Math.Floor(vect.X), (float)Math.Floor(vect.Y), (float)Math.Floor(vect.Z));
        }
        /// <summary>
        /// Returns the Vector2 ceiled (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector2 GetCeiling(this Vector2 vect)
        {
            return new Vector2((float)Math.Ceiling(vect.X), (float)Math.Ceiling(vect.Y));
        }
        /// <summary>
        /// Returns the Vector3 ceiled (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 GetCeiling(this Vector3 vect)
        {
            return new Vector3((float)Math.Ceiling(vect.X), (float)Math.Ceiling(vect.Y), (float)Math.Ceiling(vect.Z));
        }

        /// <summary>
        /// Returns the Vector2 rounded (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector2 GetRound(this Vector2 vect)
        {
            // Math.Round rounds midpoints to even: 2.5 becomes 2 and 3.5 becomes 4.
            return new Vector2((float)Math.Round(vect.X), (float)Math.Round(vect.Y));
        }
        /// <summary>
        /// Returns the Vector3 rounded (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 GetRound(this Vector3 vect)
        {
            return new Vector3((float)Math.Round(vect.X), (float)Math.Round(vect.Y), (float)Math.Round(vect.Z));
        }

        /// <summary>
        /// Returns a trunc'd vector, essentially a Vector2 without its decimals (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector2 Truncate(this Vector2 vect)
        {
            return new Vector2((float)Math.Truncate(vect.X), (float)Math.Truncate(vect.Y));
        }
        /// <summary>
        /// Returns a trunc'd vector, essentially a Vector3 without its decimals (XYZ)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 Truncate(this Vector3 vect)
        {
            return new Vector3((float)Math.Truncate(vect.X), (float)Math.Truncate(vect.Y), (float)Math.Truncate(vect.Z));
        }
        /// <summary>
        /// Returns a random value within the given, using the default MT instance
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Vector2 GetRandom(this Rectangle range)
        {
            // Left, Right, Top and Bottom are ints, so the inclusive integer overload is used.
            // Results are whole numbers and may equal Right or Bottom. X is drawn before Y.
            return new() { X = GetRandom(range.Left, range.Right), Y = GetRandom(range.Top, range.Bottom) };
        }
        /// <summary>
        /// Returns a random value within the given
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Vector2 GetRandom(this Rectangle range, MersenneTwister random)
        {
            // Same as above, drawing from the given generator in X then Y order.
            return new() { X = GetRandom(random, range.Left, range.Right), Y = GetRandom(random, range.Top, range.Bottom) };
        }
        /// <summary>
        /// Returns a Vector3 from a Point with an empty Z
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static Vector3 ToVector3(this Point pts)
        {
            return new Vector3(pts.X, pts.Y, 0f);
        }

        /// <summary>
        /// Returns a Vector3 (Resulting values)
        /// </summary>
        /// <param name="vect"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static Vector3 Offset(this Vector3 vect, Vector3 offset)
        {
            return new Vector3(vect.X + offset.X, vect.Y + offset.Y, vect.Z + offset.Z);
        }
        /// <summary>
        /// Returns a Vector3 (Resulting values)
        /// </summary>
        /// <param name="vect"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static Vector3 Offset(this Vector3 vect, Vector2 offset)
        {
            return new Vector3(vect.X + offset.X, vect.Y + offset.Y, vect.Z + 0);
        }
        /// <summary>
        /// Returns a Vector3 (Resulting values)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 Offset(this Vector3 vect, float X, float Y)
        {
            return new Vector3(vect.X + X, vect.Y + Y, vect.Z + 0);
        }
        /// <summary>
        /// Returns a Vector3 (Resulting values)
        /// </summary>
        /// <param name="vect"></param>
        /// <returns></returns>
        public static Vector3 Offset(this Vector3 vect, float X, float Y, float Z)
        {
            return new Vector3(vect.X + X, vect.Y + Y, vect.Z + Z);
        }
        /// <summary>
        /// Return new Vector2 with only X replaced
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector2 WithX(this Vector2 v, float value)
        {
            return new Vector2(value, v.Y);
        }

        /// <summary>
        /// Return new Vector2 with only Y replaced
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector2 WithY(this Vector2 v, float value)
        {
            return new Vector2(v.X, value);
        }

        /// <summary>
        /// Return new Vector2 with only idx item replaced by index
        /// </summary>
        /// <param name="v"></param>
        /// <param name="idx"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector2 WithItem(this Vector2 v, int idx, float value)
        {
            // Unknown indices leave v unchanged here; GetItem returns 0 for them and SetItem does
            // nothing.
            switch (idx)
            {
                case 0:
                    return v.WithX(value);
                case 1:
                    return v.WithY(value);
                default:
                    return v;
            }
        }
        
        public static void SetItem(this ref Vector2 v, int index, float value)
        {
            switch (index)
            {
                case 0:
                    v.X = value;
                    break;
                case 1:
                    v.Y = value;
                    break;
            }
        }
        public static float GetItem(this Vector2 v, int index)
        {
            switch (index)
            {
                case 0:
                    return v.X;
                case 1:
                    return v.Y;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Return new Vector3 with replaced X value
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector3 WithX(this Vector3 v, float value)
        {
            return new Vector3(value, v.Y, v.Z);
        }

        /// <summary>
        /// Return new Vector3 with replaced Y value
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector3 WithY(this Vector3 v, float value)
        {
            return new Vector3(v.X, value, v.Z);
        }

        /// <summary>
        /// Return new Vector3 with replaced Z value
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector3 WithZ(this Vector3 v, float value)
        {
            return new Vector3(v.X, v.Y, value);
        }

        /// <summary>
        /// Return new Vector3 with only idx repalced by index
        /// </summary>
        /// <param name="v"></param>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector3 WithItem(this Vector3 v, int index, float value)
        {
            switch (index)
            {
                case 0:
                    return v.WithX(value);
                case 1:
                    return v.WithY(value);
                case 2:
                    return v.WithZ(value);
                default:
                    return v;
            }
        }
        /// <summary>
        /// Replace the given value of the given index
        /// </summary>
        /// <param name="v"></param>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public static void SetItem(this ref Vector3 v, int index, float value)
        {
            switch (index)
            {
                case 0:
                    v.X = value;
                    break;
                case 1:
                    v.Y = value;
                    break;
                case 2:
                    v.Z = value;
                    break;
            }
        }
        public static float GetItem(this Vector3 v, int index)
        {
            switch (index)
            {
                case 0:
                    return v.X;
                case 1:
                    return v.Y;
                case 2:
                    return v.Z;
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Return new Vector4 with only X repalced
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector4 WithX(this Vector4 v, float value)
        {
            return new Vector4(value, v.Y, v.Z, v.W);
        }

        /// <summary>
        /// Return new Vector4 with only Y repalced
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector4 WithY(this Vector4 v, float value)
        {
            return new Vector4(v.X, value, v.Z, v.W);
        }

        /// <summary>
        /// Return new Vector4 with replaced Z value
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector4 WithZ(this Vector4 v, float value)
        {
            return new(v.X, v.Y, value, v.W);
        }
        /// <summary>
        /// Return new Vector4 with replaced W value
        /// </summary>
        /// <param name="v"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector4 WithW(this Vector4 v, float value)
        {
            return new(v.X, v.Y, v.Z, value);
        }
        /// <summary>
        /// Fits a Vector2 into the current Rectangle
        /// </summary>
        /// <param name="viewportSize"></param>
        /// <param name="aspectRatio"></param>
        /// <returns></returns>
        public static Rectangle RectFrom(Vector2 viewportSize, float aspectRatio)
        {
            // Returns the full viewport when it already matches the ratio within integer
            // truncation, checked in either direction.
            if ((int)viewportSize.Y == (int)(viewportSize.X / aspectRatio) || (int)viewportSize.X == (int)(viewportSize.Y * aspectRatio))
            {
                return new Rectangle { X = 0, Y = 0, Width = (int)viewportSize.X, Height = (int)viewportSize.Y };
            }
            // Every field is set in both branches, which lets the struct be returned without new.
            Rectangle ret;
            // If scaled width is less than the current viewport size, scale is the height
            var scaleInHeight = viewportSize.Y * aspectRatio;
            // A 1000x500 viewport at ratio 1.5 gives scaleInHeight 750 < 1000, so the width is 750
            // with bars of 125 on each side.
            if (scaleInHeight < viewportSize.X)
            {
                // Set the new viewport. We know the height already, so we must calculate the width.
                // Y is set as 0 because we want to put the scaled content in the center.
                // In this case the width is smaller than the full width so we end up with black bars
                // on left and right. 
                ret.X = (int)((viewportSize.X - scaleInHeight) * 0.5f);
                ret.Y = 0;
                ret.Width = (int)scaleInHeight;
                ret.Height = (int)viewportSize.Y;
            }
            else
            {
                // A 1000x800 viewport at 1.5 lands here: the height is 666 and Y is 66.
                var scaleInWidth = viewportSize.X / aspectRatio;

                // Set the viewport. We know the width already, so we need to calculate height.
                // In this case X is set the be 0, because we have full width of the screen.
                // The full height is not needed and so we must place it in the center of the
                // window. This will end up with black bars on top and bottom. 
                ret.X = 0;
                ret.Y = (int)((viewportSize.Y - scaleInWidth) * 0.5f);
                ret.Width = (int)viewportSize.X;
                ret.Height = (int)scaleInWidth;
            }
            return ret;
        }
        /// <summary>
        /// Returns a Rectangle from a Vector
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Rectangle RectFrom(Vector2 pos, Vector2 size)
        {
            return new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
        }
        /// <summary>
        /// Return new Rectangle with the new X value
        /// </summary>
        /// <param name="r"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Rectangle WithX(this Rectangle r, int value)
        {
            return new Rectangle(value, r.Y, r.Width, r.Height);
        }
        /// <summary>
        /// Return new Rectangle with the new Y value
        /// </summary>
        /// <param name="r"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Rectangle WithY(this Rectangle r, int value)
        {
            return new Rectangle(r.X, value, r.Width, r.Height);
        }
        /// <summary>
        /// Return new Rectangle with the new Width value
        /// </summary>
        /// <param name="r"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Rectangle WithWidth(this Rectangle r, int value)
        {
            return new Rectangle(r.X, r.Y, value, r.Height);
        }
        /// <summary>
        /// Return new Rectangle with the new Height value
        /// </summary>
        /// <param name="r"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Rectangle WithHeight(this Rectangle r, int value)
        {
            return new Rectangle(r.X, r.Y, r.Width, value);
        }

        /// <summary>
        /// Return new Rectangle with position of pos and same size
        /// </summary>
        /// <param name="r"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static Rectangle WithPosition(this Rectangle r, Vector2 pos)
        {
            return new Rectangle((int)pos.X, (int)pos.Y, r.Width, r.Height);
        }

        /// <summary>
        /// Return new Rectangle with the same position and new size
        /// </summary>
        /// <param name="r"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Rectangle WithSize(this Rectangle r, Vector2 size)
        {
            return new Rectangle(r.X, r.Y, (int)size.X, (int)size.Y);
        }

        /// <summary>
        /// Flips the rectangle horizontally (Within a container)
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="isFacingRight"></param>
        /// <returns></returns>
        public static Rectangle Flip(this Rectangle rect, bool isFacingRight)
        {
            // Mirrors around the owner's x = 0: a box at X 10 with Width 20 (10 to 30) becomes X
            // -30 (-30 to -10).
            if (!isFacingRight) rect.X = -(rect.Width + rect.X);
            return rect;
        }

        /// <summary>
        /// Returns the rectangle upscales or downscaled.
        /// According to how big is the aspect ratio or how small it is.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static Rectangle Scale(this Rectangle rect, float scale)
        {
            // Each field is truncated on its own: X 3 with Width 3 at scale 0.5 gives X 1 and
            // Width 1.
            rect.X = (int)(rect.X * scale);
            rect.Y = (int)(rect.Y * scale);
            rect.Width = (int)(rect.Width * scale);
            rect.Height = (int)(rect.Height * scale);
            return rect;
        }

        /// <summary>
        /// Return a Rectangle with the new Width and Height in arguments
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Rectangle Resize(this Rectangle rect, Point size)
        {
            rect.Width = size.X;
            rect.Height = size.Y;
            return rect;
        }

        /// <summary>
        /// Determines whether a rectangle contains a given point (as Vector2)
        /// </summary>
        /// <param name="r"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool Contains(this Rectangle r, Vector2 pos)
        {
            // Truncation toward zero means a point at X -0.5 is tested as 0, so a rectangle
            // starting at 0 accepts it.
            return r.Contains(pos.ToPoint());
        }
        /// <summary>
        /// Determines whether a rectangle contains a given point (as Vector3)
        /// </summary>
        /// <param name="r"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool Contains(this Rectangle r, Vector3 pos)
        {
            return r.Contains(pos.ToPoint());
        }

        /// <summary>
        /// Determines whether or not a Rectangle intersects a circle-shape (as Vector2)
        /// </summary>
        /// <param name="r"></param>
        /// <param name="circlePosition"></param>
        /// <param name="circleRadius"></param>
        /// <returns></returns>
        public static bool IntersectsCircle(this Rectangle r, Vector2 circlePosition, float circleRadius)
        {
            var distance = Abs(circlePosition - r.Center.ToVector2());
            // Width / 2 is integer division, so width 5 gives 2.
            if (distance.X > r.Width / 2 + circleRadius) { return false; }
            if (distance.Y > r.Height / 2 + circleRadius) { return false; }

            // Once the centre is within the box's band on one axis, the checks above have already
            // bounded the other axis, so the shapes overlap.
            if (distance.X <= r.Width / 2) { return true; }
            if (distance.Y <= r.Height / 2) { return true; }

            // Otherwise the nearest point is a corner; its squared distance is compared, and
            // touching counts as a hit.
            var cornerDistance = (float)Math.Pow(distance.X - (r.Width / 2), 2) + (float)Math.Pow(distance.Y - r.Height / 2, 2);

            return cornerDistance <= (float)Math.Pow(circleRadius, 2);
        }
        /// <summary>
        /// Returns the location of the given rectangle
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector2 Origin2D(this Rectangle r)
        {
            return new Vector2(r.X, r.Y);
        }
        /// <summary>
        /// Returns the location of the given rectangle
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector3 Origin(this Rectangle r)
        {
            return new Vector3(r.X, r.Y, 0);
        }
        /// <summary>
        /// Returns the TopLeft point of a Rectangle
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector2 TopLeft(this Rectangle r)
        {
            return new Vector2(r.Left, r.Top);
        }
        /// <summary>
        /// Returns the TopRight point of a Rectangle
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector2 TopRight(this Rectangle r)
        {
            return new Vector2(r.Right, r.Top);
        }
        /// <summary>
        /// Returns the BottomLeft point of a Rectangle
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector2 BottomLeft(this Rectangle r)
        {
            return new Vector2(r.Left, r.Bottom);
        }
        /// <summary>
        /// Returns the BottomRight point of a Rectangle
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector2 BottomRight(this Rectangle r)
        {
            return new Vector2(r.Right, r.Bottom);
        }
        /// <summary>
        /// Returns the size of a Rectangle
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Vector2 Size(this Rectangle r)
        {
            return new Vector2(r.Width, r.Height);
        }
        /// <summary>
        /// Returns the snapped to grid position of a Vector3
        /// </summary>
        /// <param name="v"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static Vector3 SnapToGrid(this Vector3 v, int grid)
        {
            // Z is left as is. Rounding is to even, so on grid 10, 15 goes to 20 and 25 also goes
            // to 20.
            v.X = (int)Math.Round(v.X / grid) * grid;
            v.Y = (int)Math.Round(v.Y / grid) * grid;
            return v;
        }
        /// <summary>
        /// Returns the inflated Rectangle from the value given
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="horizontalValue"></param>
        /// <param name="verticalValue"></param>
        /// <returns></returns>
        public static Rectangle InflateExt(this Rectangle rect, int horizontalValue, int verticalValue)
        {
            // rect is a struct copy, so the result must be used. Inflate moves every edge outward,
            // so Width grows by twice horizontalValue; negative values shrink it.
            rect.Inflate(horizontalValue, verticalValue);
            return rect;
        }
        /// <summary>
        /// Returns the inflated Rectangle from the value given
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static Rectangle InflateExt(this Rectangle rect, Vector2 amount)
        {
            rect.Inflate((int)amount.X, (int)amount.Y);
            return rect;
        }
        /// <summary>
        /// Create a hitbox with the given offset
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="horizontalValue"></param>
        /// <param name="verticalValue"></param>
        /// <returns></returns>
        public static Rectangle OffsetExt(this Rectangle rect, int horizontalValue, int verticalValue)
        {
            rect.X += horizontalValue;
            rect.Y += verticalValue;
            return rect;
        }
        /// <summary>
        /// Create a hitbox with the given offset
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static Rectangle OffsetExt(this Rectangle rect, Vector3 pos)
        {
            // Z is ignored, and X and Y are truncated toward zero.
            rect.X += (int)pos.X;
            rect.Y += (int)pos.Y;

            return rect;
        }

        /// <summary>
        /// Create a hitbox with the given offset
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static Rectangle OffsetExt(this Rectangle rect, Vector2 pos)
        {
            rect.X += (int)pos.X;
            rect.Y += (int)pos.Y;
            return rect;
        }

        /// <summary>
        /// Create a hitbox with the offset if the actor is facing right
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="actor"></param>
        /// <returns></returns>
        public static Rectangle OffsetExt(this Rectangle rect, Actor2d actor)
        {
            if (!actor.IsFacingRight)
            {
                // Mirrors across the actor's origin before the offset, the same way Flip does.
                rect.X = -rect.Width - rect.X;
            }
            return rect.OffsetExt(actor.Position);
        }
        /// <summary>
        /// Returns a center rectangle adapted from the given pos
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static Rectangle CenterOn(this Rectangle rect, Vector3 pos)
        {
            // The int cast truncates, so odd sizes land half a pixel short: pos.X 10 with Width 5
            // gives X 7.
            rect.X = (int)(pos.X - rect.Width / 2f);
            rect.Y = (int)(pos.Y - rect.Height / 2f);
            return rect;
        }
        /// <summary>
        /// Returns a center rectangle adapted from the given pos
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static Rectangle CenterOn(this Rectangle rect, Vector2 pos)
        {
            rect.X = (int)(pos.X - rect.Width / 2f);
            rect.Y = (int)(pos.Y - rect.Height / 2f);
            return rect;
        }
        /// <summary>
        /// Returns a center rectangle adapted from the given pos
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static Rectangle CenterOn(this Rectangle rect, Point pos)
        {
            rect.X = (int)(pos.X - rect.Width / 2f);
            rect.Y = (int)(pos.Y - rect.Height / 2f);
            return rect;
        }
        /// <summary>
        /// Returns the area of the rectangle hitbox.
        /// The integer data type is used instead of floating point boundaries because of two reasons:
        /// - better performance
        /// - control display of pixel level collisions (https://gamedev.stackexchange.com/a/92929)
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static int Surface(this Rectangle rect)
        {
            return rect.Width * rect.Height;
        }
        /// <summary>
        /// Replace the rect width and height to encompass the given x and x, via Vector2
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static Rectangle Union(this Rectangle rect, float x, float y)
        {
            return rect.Union(new Vector2(x, y));
        }
        /// <summary>
        /// Replace the rect width and height to encompass the given point, via Vector3
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Rectangle Union(this Rectangle rect, Vector3 point)
        {
            return rect.Union(point.ToVector2());
        }
        /// <summary>
        /// Replace the rect width and height to encompass the given point
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Rectangle Union(this Rectangle rect, Vector2 point)
        {
            // The point is truncated first. For example, rect (0, 0, 10, 10) with point (15, -5)
            // gives Width 15, Y -5 and Height 15. A point exactly on Right or Bottom leaves the
            // rectangle unchanged.
            var v2 = point.ToPoint();
            if (v2.X > rect.Right)
            {
                rect.Width += v2.X - rect.Right;
            }
            if (v2.X < rect.Left)
            {
                rect.Width += rect.Left - v2.X;
                rect.X = v2.X;
            }
            if (v2.Y > rect.Bottom)
            {
                rect.Height += v2.Y - rect.Bottom;
            }
            if (v2.Y < rect.Top)
            {
                rect.Height += rect.Top - v2.Y;
                rect.Y = v2.Y;
            }
            return rect;
        }

        /// <summary>
        /// Returns a rotated rectangle of 90 degree
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Rectangle Rotate90D(this Rectangle rect)
        {
            // Swaps the axes, which mirrors the rectangle across the line y = x: (2, 5, 10, 4)
            // becomes (5, 2, 4, 10).
            Rectangle rotated = rect;
            rotated.X = rect.Y;
            rotated.Y = rect.X;

            rotated.Width = rect.Height;
            rotated.Height = rect.Width;

            return rotated;
        }
        /// <summary>
        /// Determines whether or not the left Vector2 is close enough to the right one
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool AlmostEquals(this Vector2 left, Vector2 right)
        {
            return Math.Abs(left.X - right.X) <= float.Epsilon &&
                   Math.Abs(left.Y - right.Y) <= float.Epsilon;
        }
        /// <summary>
        /// Determines whether or not the left Vector3 is close enough to the right one
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool AlmostEquals(this Vector3 left, Vector3 right)
        {
            return Math.Abs(left.X - right.X) <= float.Epsilon &&
                   Math.Abs(left.Y - right.Y) <= float.Epsilon &&
                   Math.Abs(left.Z - right.Z) <= float.Epsilon;
        }

        /// <summary>
        /// Represent intersetion between the 3 axis types (Horizontal, Top, Bottom), using a Vector2
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="rect"></param>
        /// <param name="scaleMatrix"></param>
        /// <param name="rotationMatrix"></param>
        /// <returns></returns>
        private static Rectangle PivotPoint(Vector2 vec, Rectangle rect, Matrix scaleMatrix, Matrix rotationMatrix)
        {
            // Scale is applied before rotation.
            vec = Vector2.Transform(vec, scaleMatrix);
            vec = Vector2.Transform(vec, rotationMatrix);

            // Corners are rounded to whole pixels before the box is grown.
            vec.X = (float)Math.Round(vec.X);
            vec.Y = (float)Math.Round(vec.Y);

            // Left and Top are handled first, so Right and Bottom are compared against the already
            // extended box.
            if (vec.X < rect.X)
            {
                rect.Width += (int)(rect.X - vec.X);
                rect.X = (int)vec.X;
            }
            if (vec.Y < rect.Y)
            {
                rect.Height += (int)(rect.Y - vec.Y);
                rect.Y = (int)vec.Y;
            }
            if (vec.X > rect.Right)
            {
                rect.Width += (int)(vec.X - rect.Right);
            }
            if (vec.Y > rect.Bottom)
            {
                rect.Height += (int)(vec.Y - rect.Bottom);
            }
            return rect;
        }

        /// <summary>
        /// alises for users
        /// </summary>
        /// <param name="point"></param>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <param name="rotation"></param>
        /// <param name="horizontalFlipped"></param>
        /// <param name="verticalFlipped"></param>
        /// <returns></returns>
        public static Vector2 TransformPoint(this Vector2 point, Vector2 position, float scale, float rotation, bool horizontalFlipped, bool verticalFlipped)
        {


            // A horizontal flip mirrors X and negates the rotation so that the turn is mirrored
            // too. A vertical flip only mirrors Y.
            if (horizontalFlipped)
            {
                rotation = -rotation;
                point.X = -point.X;
            }
            if (verticalFlipped)
            {
                point.Y = -point.Y;
            }
            Vector2 org = point;
            // Skips building matrices when there is no scale or rotation to apply.
            if (scale != 1 || rotation != 0)
            {
                Matrix scalingMatrix = Matrix.CreateScale(scale);
                Matrix rotationMatrix = Matrix.CreateRotationZ(rotation);

                // With MonoGame's row vectors, scalingMatrix * rotationMatrix applies scale first
                // and then rotation. Position is added last.
                org = Vector2.Transform(point, scalingMatrix * rotationMatrix);
            }
            return position + org;
        }

        /// <summary>
        /// className says it all
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="position"></param>
        /// <param name="scale"></param>
        /// <param name="rotation"></param>
        /// <param name="horizontalFlipped"></param>
        /// <param name="verticalFlipped"></param>
        /// <returns></returns>
        public static Rectangle TransformBox(this Rectangle rect, Vector2 position, float scale, float rotation, bool horizontalFlipped, bool verticalFlipped)
        {
            // Oh right... no collision zones on scale adjustment or 0 size of hitbox (Like KO effects)
            // This method execution isntead raised an "Index 0 was outside of range"
            // To fix it we simply exit the method if the case is as such
            if (rect.Width > 0)
            {


                // keep only absolute
                // Scaling according to rotation is as calculated as shit...
                if (scale != 1 || rotation != 0)
                {
                    Rectangle alloc = Rectangle.Empty;
                    Matrix scalingMatrix = Matrix.CreateScale(scale);
                    Matrix rotationMatrix = Matrix.CreateRotationZ(rotation);
                    Vector2 firstCorner = Vector2.Transform(Vector2.Transform(new Vector2(rect.Left, rect.Top), scalingMatrix), rotationMatrix);
                    alloc = new Rectangle((int)Math.Round(firstCorner.X), (int)Math.Round(firstCorner.Y), 0, 0);

                    // Each of the four corners is scaled, rotated and rounded, and alloc grows to
                    // cover it.
                    alloc = PivotPoint(new(rect.Left, rect.Top), alloc, scalingMatrix, rotationMatrix);
                    alloc = PivotPoint(new(rect.Right, rect.Top), alloc, scalingMatrix, rotationMatrix);
                    alloc = PivotPoint(new(rect.Left, rect.Bottom), alloc, scalingMatrix, rotationMatrix);
                    alloc = PivotPoint(new(rect.Right, rect.Bottom), alloc, scalingMatrix, rotationMatrix);


                    rect = alloc;
                }
                // Flips run after scale and rotation and mirror the box around the owner's origin.
                if (horizontalFlipped) // top right becomes top left alas reverse of the X using chirality
                {
                    rect.X = -rect.Width - rect.X;
                }
                if (verticalFlipped) // top left becomes bottom left alas reverse of the X using chirality
                {
                    rect.Y = -rect.Height - rect.Y;
                }

                // Translation comes last, truncated to whole pixels.
                rect.X += (int)position.X;
                rect.Y += (int)position.Y;
            }

            
            // A rect with Width 0 or less comes back unchanged and is not moved to position.
            return rect;
        }

        /// <summary>
        /// Determine a collision between a RayCast and a Rectangle
        /// </summary>
        /// <param name="ray">The ray cast information used to evaluate the intersection</param>
        /// <param name="rect">The Rectangle to test the intersection with the ray cast</param>
        /// <param name="intersection">The resulting vector intersection between the given ray cast and rectangle</param>
        /// <returns>`True` if the rectangle and the ray cast intersects, otherwise `false`.</returns>
        public static bool Raycast(this Rectangle rect, RayCastInfo ray, out Vector2 intersection)
        {
            intersection = Vector2.Zero;
            // top holds the larger Y and bottom the smaller one. The corner vectors below put
            // topLeft and topRight at the smaller Y.
            float top = Math.Max(rect.Bottom, rect.Top);
            float bottom = Math.Min(rect.Bottom, rect.Top);

            Vector2 topLeft = new(rect.Left, bottom);
            Vector2 topRight = new(rect.Right, bottom);

            Vector2 bottomLeft = new(rect.Left, top);
            Vector2 bottomRight = new(rect.Right, top);

            // Keeps the hit nearest to ray.Start across all enabled edges.
            bool hasIntersected = false;
            Vector2 currentIntersection = Vector2.Zero;

            // The start is contained by the body, and that is supported when automatically ignore rules are being used.
            if (ray.TestStartContainedByBody && rect.Contains(ray.Start))
            {
                // A start inside the box is a hit at distance 0, so no edge can replace it.
                hasIntersected = true;
                intersection = ray.Start;
            }
            // Horizontal Lower Limit (Bottom)
            if ((ray.TestMask & DirectionTests.Ceiling) != 0 &&
                Intersects(ray.Start, ray.End, bottomLeft, bottomRight, out currentIntersection))
            {
                // Ceiling tests the edge at the larger Y and Floor the one at the smaller Y. The
                // less-than is strict, so on a tie, such as a corner hit, the edge tested first
                // keeps the intersection.
                if (!hasIntersected ||
                    (currentIntersection - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    hasIntersected = true;
                    intersection = currentIntersection;
                }
            }

            // Horizontal Upper Limit (Top)
            if ((ray.TestMask & DirectionTests.Floor) != 0 &&
                Intersects(ray.Start, ray.End, topLeft, topRight, out currentIntersection))
            {
                if (!hasIntersected ||
                    (currentIntersection - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    hasIntersected = true;
                    intersection = currentIntersection;
                }
            }

            // Left Limit
            if ((ray.TestMask & DirectionTests.Left) != 0 &&
                Intersects(ray.Start, ray.End, topLeft, bottomLeft, out currentIntersection))
            {
                if (!hasIntersected ||
                    (currentIntersection - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    hasIntersected = true;
                    intersection = currentIntersection;
                }
            }

            // Right Limit
            if ((ray.TestMask & DirectionTests.Right) != 0 &&
                Intersects(ray.Start, ray.End, topRight, bottomRight, out currentIntersection))
            {
                if (!hasIntersected ||
                    (currentIntersection - ray.Start).LengthSquared() < (intersection - ray.Start).LengthSquared())
                {
                    hasIntersected = true;
                    intersection = currentIntersection;
                }
            }
            // When this is false, intersection is still Vector2.Zero.
            return hasIntersected;
        }
        /// <summary>
        /// Fast shortest absolute intersection depth out between two differently-sized points
        /// </summary>
        /// <param name="posA"></param>
        /// <param name="widthA"></param>
        /// <param name="posB"></param>
        /// <param name="widthB"></param>
        /// <returns>Returns the depth from two entities in intersection, or 0 if there's at least 1 or none</returns>
        /// <seealso cref="ParisMath.GetMinimumIntersectionDepth(float, float, float, float, out float)"/>
        public static float GetMinimumIntersectionDepth(float posA, float widthA, float posB, float widthB)
        {
            // Interpreted as an offset positive or negative
            float halfOffsetA = widthA / 2f;
            // Abs on the half widths below lets a negative width still count toward the overlap
            // distance.
            float halfOffsetB = widthB / 2f;
            // Center
            float entityA = posA + halfOffsetA;
            float entityB = posB + halfOffsetB;
            // distance > 0 means A's centre lies on the positive side of B's.
            float distance = entityA - entityB;
            float minimalDistance = Math.Abs(halfOffsetA) + Math.Abs(halfOffsetB);
            // out possible intersections
            if (Math.Abs(distance) >= minimalDistance) return 0; // too far / no overlap
            // Signed amount to move A out of B. For example, A at 0 and B at 6, both with width
            // 10, have centres 5 and 11, distance -6 and a sum of 10, giving -4. Identical centres
            // push negative by the full sum.
            return distance > 0 ? minimalDistance - distance : -minimalDistance - distance;
        }

        public static float GetMinimumIntersectionDepth(float posA, float widthA, float posB, float widthB, out float pos)
        {
            pos = 0f;
            // Interpreted as an offset positive or negative
            float halfOffsetA = widthA / 2f;
            float halfOffsetB = widthB / 2f;
            // Center
            float entityA = posA + halfOffsetA;
            float entityB = posB + halfOffsetB;
            float distance = entityA - entityB;
            float minimalDistance = Math.Abs(halfOffsetA) + Math.Abs(halfOffsetB);
            // out possible intersections
            if (Math.Abs(distance) >= minimalDistance) return 0; // too far / no overlap
            // pos is A's edge that faces B: its left edge when A is on the positive side, its
            // right edge otherwise.
            pos = distance > 0 ? posA : posA + widthA;
            return distance > 0 ? minimalDistance - distance : -minimalDistance - distance;
        }
        /// <summary>
        /// Select the positive or negative direction (Y)
        /// And also sets the width to 0 or the value for single-intersection out
        /// </summary>
        /// <param name="posA"></param>
        /// <param name="rectA"></param>
        /// <param name="posB"></param>
        /// <param name="rectB"></param>
        /// <param name="intersectPos"></param>
        /// <returns>Returns the depth from two entities in intersection, or 0 if there's at least 1 or none</returns>
        public static Vector2 GetMinimumIntersectionDepth(Vector2 posA, Rectangle rectA, Vector2 posB, Rectangle rectB, out Vector2 intersectPos)
        {
            float secureSuiteOut = 0f;
            float secureSuiteOut2 = 0f;
            // X is computed before Y, and both add the rectangle's own offset to its owner's
            // position.
            var depthx = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width, out secureSuiteOut);
            var depthy = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height, out secureSuiteOut2);
            intersectPos = new(secureSuiteOut, secureSuiteOut2);
            // Overlap on only one axis is not a collision, so both components are zeroed unless
            // both axes overlap.
            return depthx == 0 || depthy == 0 ? Vector2.Zero : new Vector2(depthx, depthy);
        }
        /// <summary>
        /// Fast shortest absolute (but always X/Y ordered) intersection depth out between two differently-sized points
        /// </summary>
        /// <param name="posA"></param>
        /// <param name="rectA"></param>
        /// <param name="posB"></param>
        /// <param name="rectB"></param>
        /// <returns>Returns the depth from two entities in intersection, or 0 if there's at least 1 or none</returns>
        /// <seealso cref="ParisMath.GetMinimumIntersectionDepth(Vector2, Rectangle, Vector2, Rectangle, out Vector2)"/>
        public static Vector2 GetMinimumIntersectionDepth(Vector2 posA, Rectangle rectA, Vector2 posB, Rectangle rectB)
        {
            var depthx = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width);
            var depthy = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height);

            return depthx == 0 || depthy == 0 ? Vector2.Zero : new Vector2(depthx, depthy);
        }
        /// <summary>
        /// <see cref="ParisMath.GetMinimumIntersectionDepth(Vector2, Rectangle, Vector2, Rectangle)"/>
        /// </summary>
        /// <param name="posA"></param>
        /// <param name="rectA"></param>
        /// <param name="posB"></param>
        /// <param name="rectB"></param>
        /// <returns></returns>
        /// <seealso cref="ParisMath.GetMinimumIntersectionDepth(Vector2, Rectangle, Vector2, Rectangle)"/>
        public static Vector2 GetMinimumIntersectionDepth(Vector3 posA, Rectangle rectA, Vector3 posB, Rectangle rectB)
        {
            // Z is ignored; only X and Y take part.
            var depthx = GetMinimumIntersectionDepth(posA.X + rectA.X, rectA.Width, posB.X + rectB.X, rectB.Width);
            var depthy = GetMinimumIntersectionDepth(posA.Y + rectA.Y, rectA.Height, posB.Y + rectB.Y, rectB.Height);
            return depthx == 0 || depthy == 0 ? Vector2.Zero : new Vector2(depthx, depthy);
        }

        private static int Partition<T>(this IList<T> list, int start, int end, Random rnd = null)
            where T : IComparable<T>
        {
            // Optional random pivot: the chosen element is swapped to end so that the scheme below
            // can use list[end].
            if (rnd != null)
                list.Swap(end, rnd.Next(start, end + 1));

            var pivot = list[end];
            int lastLow = start - 1;
            // Elements not greater than the pivot are gathered at the front, and lastLow marks the
            // last of them.
            for (int i = start; i < end; i++)
            {
                if (list[i].CompareTo(pivot) <= 0)
                    list.Swap(i, ++lastLow);
            }
            // The pivot lands right after them, at its final sorted position, which is returned.
            list.Swap(end, ++lastLow);
            return lastLow;
        }

        public static T NthOrderStatistic<T>(this IList<T> list, int n, Random rnd = null)
            where T : IComparable<T>
        {
            // Reorders the caller's list in place. n is a zero-based sorted index, and an empty
            // list throws on the list[end] read in Partition.
            return NthOrderStatistic<T>(list, n, 0, list.Count - 1, rnd);
        }

        private static T NthOrderStatistic<T>(this IList<T> list, int n, int start, int end, Random rnd)
            where T : IComparable<T>
        {
            // Only the span that holds n is kept on each pass. Without rnd the pivot is always the
            // last element of the current span.
            while (true)
            {
                var pivotIndex = list.Partition(start, end, rnd);
                if (pivotIndex == n)
                    return list[pivotIndex];

                if (n < pivotIndex)
                    end = pivotIndex - 1;
                else
                    start = pivotIndex + 1;
            }
        }

        /// <summary>
        /// Swaps two values of the given list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="i"></param>
        /// <param name="j"></param>
        public static void Swap<T>(this IList<T> list, int i, int j)
        {
            if (i == j)
                return;

            var temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }

        public static T Median<T>(this IList<T> list)
            where T : IComparable<T>
        {
            // (Count - 1) / 2 picks the lower of the two middle elements for an even count, with
            // no averaging: 4 items give index 1. The list is reordered.
            return list.NthOrderStatistic((list.Count - 1) / 2);
        }

        public static double Median<T>(this IEnumerable<T> sequence, Func<T, double> getValue)
        {
            // Values are copied into a new list first, so the source sequence is not reordered.
            var list = sequence.Select(getValue).ToList();
            var mid = (list.Count - 1) / 2;
            return list.NthOrderStatistic(mid);
        }
    }
}
