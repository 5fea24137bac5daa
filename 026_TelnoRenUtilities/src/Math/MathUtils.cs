using System;

namespace TelnoRen.Utilities.Math
{
    /// <summary>
    /// Some useful Math functions
    /// </summary>
    public static class MathUtils
	{
		/// <summary>
		/// Converts degrees to radians
		/// </summary>
		/// <param name="degrees"></param>
		/// <returns></returns>
		public static double ToRadians(double degrees)
		{
			// Example: 90 degrees gives 90 / 180 * PI = PI / 2.
			return (degrees / 180 * System.Math.PI);
		}

		/// <summary>
		/// Converts radians to degrees.
		/// </summary>
		/// <param name="radians"></param>
		/// <returns></returns>
		public static double ToDegrees(double radians)
		{
			return (radians / System.Math.PI * 180);
		}

		/// <summary>
		/// Returns a value clamped between the supplied mininium and maximum
		/// values.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="min"></param>
		/// <param name="value"></param>
		/// <param name="max"></param>
		/// <returns></returns>
		public static T Clamp<T>(T min, T value, T max) where T : IComparable<T>
		{
			// Both tests look at the original value and the min test runs last, so when min
			// exceeds max and both fire, min wins.
			T result = value;
			if (value.CompareTo(max) > 0)
				result = max;
			if (value.CompareTo(min) < 0)
				result = min;
			return result;
		}

		/// <summary>
		/// Convert a value on a sourceRange to a value on a destination range.
		/// The range defaults to 0..1.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="sourceFrom"></param>
		/// <param name="sourceTo"></param>
		/// <returns></returns>
		public static double LerpStandard(double value, double sourceFrom, double sourceTo)
		{
			// An empty source range maps every value to 0 instead of dividing by zero.
			if (sourceFrom == sourceTo)
				return 0;
			// Equals sourceFrom + sourceTo - value, the value mirrored about the range midpoint.
			// Example: on range 10..0, value 8 becomes 2, which gives 0.2 on the ascending range
			// 0..10.
			double reverseSource = sourceTo - sourceFrom - (value - sourceFrom) + sourceFrom;

			if (sourceFrom > sourceTo)
				return Lerp(reverseSource, sourceTo, sourceFrom, 0, 1);

			// Values outside the source range give exactly 0 or 1.
			var clamped = System.Math.Max(0, System.Math.Min(1, (value - sourceFrom) / (sourceTo - sourceFrom)));

			return clamped * (1 - 0) + 0;
		}

        /// <summary>
        /// Convert a value on a sourceRange to a value on a destination range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sourceFrom"></param>
        /// <param name="sourceTo"></param>
        /// <param name="destFrom"></param>
        /// <param name="destTo"></param>
        /// <returns></returns>
        public static double Lerp(double value, double sourceFrom, double sourceTo, double destFrom, double destTo)
        {
            // A zero-width source returns destFrom, and a zero-width destination returns its
            // single point, so the division below never sees zero.
            if (sourceFrom == sourceTo)
                return destFrom;
            if (destFrom == destTo)
                return destTo;
            // Mirrors value so that a descending range can be handled as ascending. Example: 2 on
            // 0..10 into 100..0 becomes 8 into 0..100, which gives 80, the same as 100 - 0.2 *
            // 100.
            double reverseSource = sourceTo - sourceFrom - (value - sourceFrom) + sourceFrom;

            // Each recursive call makes one range ascending, so at most two calls are needed.
            if (sourceFrom > sourceTo)
                return Lerp(reverseSource, sourceTo, sourceFrom, destFrom, destTo);
            if (destFrom > destTo)
                return Lerp(reverseSource, sourceFrom, sourceTo, destTo, destFrom);

            // Clamping keeps the result inside the destination range.
            var clamped = System.Math.Max(0, System.Math.Min(1, (value - sourceFrom) / (sourceTo - sourceFrom)));

            return clamped * (destTo - destFrom) + destFrom;
        }

        /// <summary>
        /// Linear interpolation method
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static double Lerp(double value1, double value2, double amount)
        {
            // amount is not clamped. Lerp(10, 20, 0.25) = 12.5, and amounts outside 0..1
            // extrapolate.
            return value1 + (value2 - value1) * amount;
        }

        /// <summary>
        /// Lerp using a custom function and allowing values to be less than 0 and more than 1
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sourceFrom"></param>
        /// <param name="sourceTo"></param>
        /// <param name="destFrom"></param>
        /// <param name="destTo"></param>
        /// <returns></returns>
        public static double LerpUnclamped(double value, double sourceFrom, double sourceTo, double destFrom, double destTo)
        {
            // Unlike the clamped Lerp, an empty source range throws here instead of returning a
            // constant.
            if (sourceFrom == sourceTo)
                throw new ArgumentException("sourceFrom and sourceTo must be different");
            if (destFrom == destTo)
                return destTo;
            double reverseSource = sourceTo - sourceFrom - (value - sourceFrom) + sourceFrom;

            if (sourceFrom > sourceTo)
                return LerpUnclamped(reverseSource, sourceTo, sourceFrom, destFrom, destTo);
            if (destFrom > destTo)
                return LerpUnclamped(reverseSource, sourceFrom, sourceTo, destTo, destFrom);

            // There is no clamping. Example: 15 on 0..10 into 0..100 gives 150.
            var lerp = (value - sourceFrom) / (sourceTo - sourceFrom);

            return lerp * (destTo - destFrom) + destFrom;
        }

		/// <summary>
		/// Returns the interpolated ratio that represents value on the line from start to end.
		/// 
		/// returns a 0..1 value by default (regardless of source range)
		/// </summary>
		/// <param name="value"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		public static double InvLerp(double value, double start, double end)
		{
			// if it's a descending range, do the same operation in reverse then invert the result
			if (start > end)
				return 1 - InvLerp(value, end, start);

			//  if value is beyond the ends of the range, clamp it to 0 or 1
			if (value <= start) return 0;
			// When start equals end, every value is caught by one of these two tests, so the
			// division below never sees a zero width.
			if (value >= end) return 1;

			// linearly interpolate value (which must be between the ends of the range)
			return MathUtils.Clamp(((value - start) / (end - start)), 0, 1);
		}

		/// <summary>
		/// Greatest common denominator
		/// 
		/// used converting common fractions, ie 800/600 to display ratio 4:3
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static int GCD(int a, int b)
		{
			// will force result to be positive, don't care if its 3:-1 or -3:-1
			a = System.Math.Abs(a);
			// Math.Abs throws OverflowException for int.MinValue.
			b = System.Math.Abs(b);

			// Euclid's method by remainders. Example: 800,600 gives 200,600, then 200,0, so the
			// GCD is 200 and the ratio is 4:3.
			while (a != 0 && b != 0)
			{
				if (a > b)
					a %= b;
				else
					b %= a;
			}

			// GCD(0, n) returns |n|, and GCD(0, 0) returns 0.
			if (a == 0)
				return b;
			else
				return a;
		}
	}
}
