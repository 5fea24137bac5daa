/*
 * Numeric helpers for absolute differences, greatest common divisors, linear mapping between
 * ranges, non-negative remainders, rounding to multiples, angle conversion and box overlap. The
 * range-mapping methods mirror the value to turn a reversed range into an ascending one and
 * recurse, then clamp or extrapolate depending on the variant.
 */
using System;

using MelraLin.Utils.Extensions;

namespace MelraLin.Utils.Math {
    public static class MathUtils {
        /// <summary>
        /// Subtracts in int before Math.Abs, which throws OverflowException if a - b is
        /// int.MinValue.
        /// </summary>
        public static int AbsDiff(int a, int b) {
            return (int) System.Math.Abs(a - b);
        }

        public static uint AbsDiff(uint a, uint b) {
            // Subtracts the smaller from the larger because unsigned a - b would wrap when a < b;
            // AbsDiff(3u, 5u) gives 2.
            if (a > b) {
                return a - b;
            }
            return b - a;
        }

        public static long AbsDiff(long a, long b) {
            return System.Math.Abs(a - b);
        }

        public static ulong AbsDiff(ulong a, ulong b) {
            if (a > b) {
                return a - b;
            }
            return b - a;
        }

        public static int GCD(int a, int b) {
            // Euclid's algorithm on absolute values: the larger is replaced by its remainder by
            // the smaller until one is 0, and the other is the result. GCD(12, -18): 18 % 12 = 6,
            // 12 % 6 = 0, giving 6; GCD(0, 0) gives 0.
            a = (int) System.Math.Abs(a);
            b = (int) System.Math.Abs(b);
            while (a != 0 && b != 0) {
                if (a > b) {
                    a %= b;
                }
                else {
                    b %= a;
                }
            }

            if (a == 0) {
                return b;
            }

            return a;
        }

        public static long GCD(long a, long b) {
            a = System.Math.Abs(a);
            b = System.Math.Abs(b);
            while (a != 0 && b != 0) {
                if (a > b) {
                    a %= b;
                }
                else {
                    b %= a;
                }
            }

            if (a == 0) {
                return b;
            }

            return a;
        }

        public static double InvLerp(double value, double start, double end) {
            // A reversed range is solved ascending and flipped: InvLerp(2, 10, 0) = 1 - InvLerp(2,
            // 0, 10) = 0.8.
            if (start > end) {
                return 1 - InvLerp(value, end, start);
            }
            // Out-of-range values clamp to 0 or 1 here, which also settles start == end without
            // dividing.
            if (value <= start) {
                return 0;
            }

            if (value >= end) {
                return 1;
            }

            return ((value - start) / (end - start)).Clamp<double>(0, 1);
        }


        public static double Lerp(double value, double sourceFrom, double sourceTo, double destFrom, double destTo) {
            // Equal source bounds leave nothing to divide by, so the destination start is
            // returned; equal destination bounds have only one possible result.
            if (System.Math.Abs(sourceFrom - sourceTo) < double.Epsilon) {
                return destFrom;
            }

            if (System.Math.Abs(destFrom - destTo) < double.Epsilon) {
                return destTo;
            }

            // valueOpp mirrors value within the source range (sourceTo + sourceFrom - value):
            // Lerp(2, 10, 0, 0, 100) recurses as Lerp(8, 0, 10, 0, 100) = 80.
            var valueOpp = (sourceTo - sourceFrom) - (value - sourceFrom) + sourceFrom;
            if (sourceFrom > sourceTo) {
                return Lerp(valueOpp, sourceTo, sourceFrom, destFrom, destTo);
            }

            if (destFrom > destTo) {
                return Lerp(valueOpp, sourceFrom, sourceTo, destTo, destFrom);
            }

            // Both ranges ascend here, and clamping the fraction to [0, 1] keeps the result inside
            // the destination range.
            return (System.Math.Max(0, System.Math.Min(1, (value - sourceFrom) / (sourceTo - sourceFrom))) * (destTo - destFrom)) + destFrom;
        }

        public static double Lerp(double value, Types.Interval<double> sourceRange, Types.Interval<double> destRange) {
            if (System.Math.Abs(sourceRange.LowerBound - sourceRange.UpperBound) < double.Epsilon) {
                return destRange.LowerBound;
            }

            if (System.Math.Abs(destRange.LowerBound - destRange.UpperBound) < double.Epsilon) {
                return destRange.UpperBound;
            }

            var valueOpp = (sourceRange.UpperBound - sourceRange.LowerBound) - (value - sourceRange.LowerBound) + sourceRange.LowerBound;
            if (sourceRange.LowerBound > sourceRange.UpperBound) {
                return Lerp(valueOpp, sourceRange.UpperBound, sourceRange.LowerBound, destRange.LowerBound, destRange.UpperBound);
            }

            if (destRange.LowerBound > destRange.UpperBound) {
                return Lerp(valueOpp, sourceRange.LowerBound, sourceRange.UpperBound, destRange.UpperBound, destRange.LowerBound);
            }

            return (System.Math.Max(0, System.Math.Min(1, (value - sourceRange.LowerBound) / (sourceRange.UpperBound - sourceRange.LowerBound))) * (destRange.UpperBound - destRange.LowerBound)) + destRange.LowerBound;
        }

        public static long Lerp(long value1, long value2, double amount) {
            // The cast truncates toward zero and amount is not clamped: Lerp(0L, 10L, 0.25) gives
            // 2.
            return value1 + (long) ((value2 - value1) * amount);
        }

        public static double Lerp(double value1, double value2, double amount) {
            return value1 + ((value2 - value1) * amount);
        }

        public static decimal Lerp(decimal value1, decimal value2, decimal amount) {
            return value1 + ((value2 - value1) * amount);
        }

        public static double LerpStandard(double value, double sourceFrom, double sourceTo) {
            return Lerp(value, sourceFrom, sourceTo, 0, 1);
        }


        /// <summary>
        /// Unlike Lerp, throws on an empty source range and extrapolates: 15 mapped from 0..10 onto
        /// 0..100 gives 150.
        /// </summary>
        public static double LerpUnclamped(double value, double sourceFrom, double sourceTo, double destFrom, double destTo) {
            if (System.Math.Abs(sourceFrom - sourceTo) < double.Epsilon) {
                throw new ArgumentException("sourceFrom and sourceTo must be different");
            }

            if (System.Math.Abs(destFrom - destTo) < double.Epsilon) {
                return destTo;
            }

            var valueOpp = (sourceTo - sourceFrom) - (value - sourceFrom) + sourceFrom;
            if (sourceFrom > sourceTo) {
                return LerpUnclamped(value: valueOpp, sourceFrom: sourceTo, sourceTo: sourceFrom, destFrom: destFrom, destTo: destTo);
            }

            if (destFrom > destTo) {
                return LerpUnclamped(value: valueOpp, sourceFrom: sourceFrom, sourceTo: sourceTo, destFrom: destTo, destTo: destFrom);
            }

            return (value - sourceFrom) / (sourceTo - sourceFrom) * (destTo - destFrom) + destFrom;
        }

        public static int Modulo(this int n, int modulo) {
            // Adding modulo lifts C#'s negative remainders into range: (-7).Modulo(3) is (-1 + 3)
            // % 3 = 2; a zero modulo throws DivideByZeroException.
            return ((n % modulo) + modulo) % modulo;
        }

        public static long Modulo(this long n, long modulo) {
            return ((n % modulo) + modulo) % modulo;
        }

        public static int ModuloPos(int a, int n) {
            return ((a % n) + n) % n;
        }

        public static long ModuloPos(long a, long n) {
            return ((a % n) + n) % n;
        }

        public static double ModuloPos(double a, double n) {
            return ((a % n) + n) % n;
        }

        public static decimal ModuloPos(decimal a, decimal n) {
            return ((a % n) + n) % n;
        }


        public static double RoundDownToNearest(double value, double roundToMultipleOf) {
            // A multiple within 1e-9 of zero would blow up the division, so value is returned
            // unrounded.
            if (System.Math.Abs(roundToMultipleOf) < 0.000000001) {
                return value;
            }

            // Floor rounds toward negative infinity: 7.3 to a multiple of 0.5 gives 7.0, and -7.3
            // gives -7.5.
            return System.Math.Floor(value / roundToMultipleOf) * roundToMultipleOf;
        }

        /// <summary>
        /// The largest multiple of divisor that is not above value; RoundDownToDivisibleBy(1003, 8)
        /// gives 1000.
        /// </summary>
        public static int RoundDownToDivisibleBy(int value, int divisor) {
            var remainder = value % divisor;
            // C# % keeps value's sign, so a negative remainder is shifted up to round down, not
            // toward zero: (-5, 4) gives remainder 3 and -8.
            if (remainder < 0) {
                remainder += System.Math.Abs(divisor);
            }

            return value - remainder;
        }

        public static double RoundUpToNearest(double value, double roundToMultipleOf) {
            if (System.Math.Abs(roundToMultipleOf) < 0.000000001) {
                return value;
            }

            return System.Math.Ceiling(value / roundToMultipleOf) * roundToMultipleOf;
        }


        public static double ToDegrees(this double radians) {
            return (radians / System.Math.PI) * 180;
        }

        public static double ToRadians(double degrees) {
            return (degrees / 180) * System.Math.PI;
        }

        /// <summary>
        /// Intersection over union of two boxes given as corners [x1, y1, x2, y2, ...] (values after the
        /// fourth are ignored); boxes that do not overlap, or have no area, give 0.
        /// </summary>
        public static float BoxIoU(float[] box1, float[] box2) {
            // Overlap extents are clamped to 0 so disjoint boxes give no intersection; fewer than
            // four elements throws IndexOutOfRangeException.
            float interWidth = System.Math.Max(0, System.Math.Min(box1[2], box2[2]) - System.Math.Max(box1[0], box2[0]));
            float interHeight = System.Math.Max(0, System.Math.Min(box1[3], box2[3]) - System.Math.Max(box1[1], box2[1]));
            float intersection = interWidth * interHeight;
            // Summing both areas counts the overlap twice, so it is subtracted once: [0,0,2,2] and
            // [1,1,3,3] give 1 / 7.
            float union = (box1[2] - box1[0]) * (box1[3] - box1[1]) + (box2[2] - box2[0]) * (box2[3] - box2[1]) - intersection;
            return union > 0 ? intersection / union : 0;
        }
    }
}
