/*
 * Maps a linear progress value, normally 0 to 1, onto eased curves and optionally onto a
 * start-to-end range. The three-argument EaseIn, EaseOut and EaseInOut pick a curve family from
 * EasingType through a switch and hand off to the nested Elastic, Back, Bounce, Sine and Power
 * classes. The range overloads scale that shaped value by (end - start) and add start. Ease blends
 * an in or out curve with the linear value by the size of an acceleration factor. No state is
 * kept, so calls may come in any order.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Paris.System.Helper
{
    public static class Easing
    {
        /// <summary>
        /// The sign of acceleration chooses the curve: positive eases in, negative eases out, zero
        /// keeps the step linear. The result is ParisMath.Lerp from linearStep to the eased value
        /// with weight Math.Abs(acceleration), so acceleration 0.5 with Quadratic at step 0.5
        /// passes 0.5, 0.25 and weight 0.5.
        /// </summary>
        public static float Ease(double linearStep, float acceleration, EasingType type)
        {
            float eased = acceleration > 0.0f ? EaseIn(linearStep, type) : acceleration < 0.0f ? EaseOut(linearStep, type) : (float)linearStep;
            return ParisMath.Lerp(linearStep, (double)eased, Math.Abs(acceleration));
        }

        /// <summary>
        /// Scales the shaped step into the range: start 10, end 20, step 0.5 with Quadratic gives
        /// 0.25, so 10 + 10 * 0.25 = 12.5. The curve value is a float, so precision is float even
        /// though the inputs are double.
        /// </summary>
        public static float EaseIn(double start, double end, double linearStep, EasingType type)
        {
            float easeIn = EaseIn(linearStep, type);
            double step = (end - start) * easeIn;
            var retVal = start + step;
            return (float)retVal;
        }

        public static float EaseOut(double start, double end, double linearStep, EasingType type)
        {
            float easeOut = EaseOut(linearStep, type);
            double step = (end - start) * easeOut;
            var retVal = start + step;
            return (float)retVal;
        }

        /// <summary>
        /// Same range mapping as EaseIn, but each half of the step may use a different curve type;
        /// both default to Quadratic.
        /// </summary>
        public static float EaseInOut(double start, double end, double linearStep, EasingType easeInType = EasingType.Quadratic, EasingType easeOutType = EasingType.Quadratic)
        {
            float easeInOut = EaseInOut(linearStep, easeInType, easeOutType);
            double step = (end - start) * easeInOut;
            var retVal = start + step;
            return (float)retVal;
        }

        /// <summary>
        /// Any value not listed falls through to the default label shared with Quadratic, so
        /// unknown types ease as a square. Step jumps from 0 to 1 at 0.5.
        /// </summary>
        public static float EaseIn(double linearStep, EasingType type)
        {
            switch (type)
            {
                case EasingType.Step: return linearStep < 0.5 ? 0 : 1;
                case EasingType.Linear: return (float)linearStep;
                case EasingType.Sine: return Sine.EaseIn(linearStep);
                case EasingType.Quadratic:
                default: return Power.EaseIn(linearStep, 2);
                case EasingType.Cubic: return Power.EaseIn(linearStep, 3);
                case EasingType.Quartic: return Power.EaseIn(linearStep, 4);
                case EasingType.Quintic: return Power.EaseIn(linearStep, 5);
                case EasingType.Elastic: return Elastic.EaseIn(linearStep);
                case EasingType.Bounce: return Bounce.EaseIn(linearStep);
                case EasingType.Back: return Back.EaseIn(linearStep);
            }
        }

        public static float EaseOut(double linearStep, EasingType type)
        {
            switch (type)
            {
                case EasingType.Step: return linearStep < 0.5 ? 0 : 1;
                case EasingType.Linear: return (float)linearStep;
                case EasingType.Sine: return Sine.EaseOut(linearStep);
                case EasingType.Quadratic:
                default: return Power.EaseOut(linearStep, 2);
                case EasingType.Cubic: return Power.EaseOut(linearStep, 3);
                case EasingType.Quartic: return Power.EaseOut(linearStep, 4);
                case EasingType.Quintic: return Power.EaseOut(linearStep, 5);
                case EasingType.Elastic: return Elastic.EaseOut(linearStep);
                case EasingType.Bounce: return Bounce.EaseOut(linearStep);
                case EasingType.Back: return Back.EaseOut(linearStep);
            }
        }

        /// <summary>
        /// Below 0.5 the in-out curve of easeInType is used, and from 0.5 on that of easeOutType,
        /// so the first half of one curve is joined to the second half of another. For Quadratic
        /// and Sine both halves give 0.5 at the join.
        /// </summary>
        public static float EaseInOut(double linearStep, EasingType easeInType, EasingType easeOutType)
        {
            return linearStep < 0.5 ? EaseInOut(linearStep, easeInType) : EaseInOut(linearStep, easeOutType);
        }

        public static float EaseInOut(double linearStep, EasingType type = EasingType.Quadratic)
        {
            switch (type)
            {
                case EasingType.Step: return linearStep < 0.5 ? 0 : 1;
                case EasingType.Linear: return (float)linearStep;
                case EasingType.Sine: return Sine.EaseInOut(linearStep);
                case EasingType.Quadratic:
                default: return Power.EaseInOut(linearStep, 2);
                case EasingType.Cubic: return Power.EaseInOut(linearStep, 3);
                case EasingType.Quartic: return Power.EaseInOut(linearStep, 4);
                case EasingType.Quintic: return Power.EaseInOut(linearStep, 5);
                case EasingType.Elastic: return Elastic.EaseInOut(linearStep);
                case EasingType.Bounce: return Bounce.EaseInOut(linearStep);
                case EasingType.Back: return Back.EaseInOut(linearStep);
            }
        }

        #region Easing

        /// <summary>
        /// EaseIn is sin(13π/2·p) damped by 2^(10(p-1)), so it wobbles around 0 with tiny amplitude
        /// early and reaches sin(6.5π) = 1 at p = 1. EaseOut is the mirrored shape: 0 at p = 0 and
        /// 1 at p = 1, because its sine term is -1 at the start and 0 at the end.
        /// </summary>
        public static class Elastic
        {
            public static float EaseIn(double p)
            {
                return (float)(Math.Sin(13 * Math.PI / 2 * p) * Math.Pow(2, 10 * (p - 1)));
            }

            public static float EaseOut(double p)
            {
                return (float)(Math.Sin(-13 * Math.PI / 2 * (p + 1)) * Math.Pow(2, -10 * p) + 1);
            }

            public static float EaseInOut(double p)
            {
                if (p < 0.5)
                {
                    // Each half squeezes the full curve into half the step and half the height;
                    // the second half adds 2 before halving so it ends at 1.
                    return (float)(0.5 * Math.Sin(13 * Math.PI / 2 * (2 * p)) * Math.Pow(2, 10 * ((2 * p) - 1)));
                }
                else
                {
                    return (float)(0.5 * (Math.Sin(-13 * Math.PI / 2 * ((2 * p - 1) + 1)) * Math.Pow(2, -10 * (2 * p - 1)) + 2));
                }
            }
        }

        /// <summary>
        /// p³ - p·sin(pπ) drops below 0 before rising: p = 0.5 gives 0.125 - 0.5 = -0.375. It is 0
        /// at p = 0 and 1 at p = 1. EaseOut applies the same formula to 1 - p and subtracts the
        /// result from 1, so it overshoots above 1 instead.
        /// </summary>
        public static class Back
        {
            public static float EaseIn(double p)
            {
                return (float)(p * p * p - p * Math.Sin(p * Math.PI));
            }

            public static float EaseOut(double p)
            {
                // f is held as a float, so the mirrored step loses double precision before it is
                // cubed.
                float f = (float)(1 - p);
                return (float)(1 - (f * f * f - f * Math.Sin(f * Math.PI)));
            }

            public static float EaseInOut(double p)
            {
                if (p < 0.5)
                {
                    float f = (float)(2 * p);
                    return (float)(0.5 * (f * f * f - f * Math.Sin(f * Math.PI)));
                }
                else
                {
                    float f = (float)(1 - (2 * p - 1));
                    return (float)(0.5 * (1 - (f * f * f - f * Math.Sin(f * Math.PI))) + 0.5);
                }
            }
        }

        /// <summary>
        /// EaseOut is four parabolas split at 4/11, 8/11 and 9/10. The first rises from 0 at p = 0
        /// to exactly 1 at p = 4/11, since 121·(16/121)/16 = 1. The later ones dip and return to 1,
        /// and the last gives 10.8 - 20.52 + 10.72 = 1 at p = 1. EaseIn is its mirror, 1 -
        /// EaseOut(1 - p).
        /// </summary>
        public static class Bounce
        {
            public static float EaseIn(double p)
            {
                return 1 - EaseOut(1 - p);
            }

            public static float EaseOut(double p)
            {
                if (p < 4 / 11.0f)
                {
                    return (float)(121 * p * p) / 16.0f;
                }
                else if (p < 8 / 11.0f)
                {
                    return (float)((363 / 40.0f) * p * p - (99 / 10.0f) * p + 17 / 5.0f);
                }
                else if (p < 9 / 10.0f)
                {
                    return (float)((4356 / 361.0f) * p * p - (35442 / 1805.0f) * p + 16061 / 1805.0f);
                }
                else
                {
                    return (float)((54 / 5.0f) * p * p - (513 / 25.0f) * p + 268 / 25.0f);
                }
            }

            public static float EaseInOut(double p)
            {
                if (p < 0.5)
                {
                    return 0.5f * EaseIn(p * 2);
                }
                else
                {
                    return 0.5f * EaseOut(p * 2 - 1) + 0.5f;
                }
            }
        }

        /// <summary>
        /// EaseIn equals 1 - cos(sπ/2), written as a shifted sine. EaseOut is sin(sπ/2), and
        /// EaseInOut is (1 - cos(sπ)) / 2. All three give 0 at s = 0 and 1 at s = 1.
        /// </summary>
        public static class Sine
        {
            public static float EaseIn(double s)
            {
                return (float)Math.Sin(s * MathHelper.PiOver2 - MathHelper.PiOver2) + 1;
            }

            public static float EaseOut(double s)
            {
                return (float)(Math.Sin(s * MathHelper.PiOver2));
            }

            public static float EaseInOut(double s)
            {
                return (float)(Math.Sin(s * MathHelper.Pi - MathHelper.PiOver2) + 1) / 2;
            }
        }

        public static class Power // Quadratic, Cubic, Quartic, Quintic
        {
            public static float EaseIn(double s, int power)
            {
                return (float)Math.Pow(s, power);
            }

            public static float EaseOut(double s, int power)
            {
                // The sign makes both parities equal 1 - (1 - s)^power: even powers compute -((s -
                // 1)^n - 1) and odd powers compute (s - 1)^n + 1. Power 2 at s = 0.5 gives -(0.25
                // - 1) = 0.75.
                int sign = power % 2 == 0 ? -1 : 1;
                return (float)(sign * (Math.Pow(s - 1, power) + sign));
            }

            public static float EaseInOut(double s, int power)
            {
                // Doubling s lets the first half use EaseIn over 0..1, scaled to half height. The
                // second half mirrors it with (s - 2)^power plus 2·sign, then halves. Power 2 at
                // 0.75: s = 1.5, and -0.5 · (0.25 - 2) = 0.875.
                s *= 2;
                if (s < 1) return EaseIn(s, power) / 2;
                int sign = power % 2 == 0 ? -1 : 1;
                return (float)(sign / 2.0 * (Math.Pow(s - 2, power) + sign * 2));
            }
        }

        #endregion
    }
}
