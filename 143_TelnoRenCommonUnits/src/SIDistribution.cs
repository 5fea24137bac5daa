using System;

namespace TelnoRen.Common.Units
{
    /// <summary>
    /// How a whole is shared between two sides (left/right, heel/toe), as two fractions. A
    /// distribution built from one fraction gives the rest to the second side: 0.3 gives 0.3 and
    /// 0.7.
    /// </summary>
    [Serializable]
    public struct SIDistribution
    {
        public readonly double First;
        public readonly double Second;

        private SIDistribution(double first, double second)
        {
            First = first;
            Second = second;
        }

        /// <summary>
        /// Half on each side.
        /// </summary>
        public static SIDistribution Even
        {
            get { return new SIDistribution(0.5, 0.5); }
        }

        public static SIDistribution FromFractions(double first, double second)
        {
            return new SIDistribution(first, second);
        }

        public static SIDistribution FromFirstFraction(double first)
        {
            return new SIDistribution(first, 1.0 - first);
        }

        /// <summary>
        /// The two shares in percent: 0.3/0.7 gives 30/70.
        /// </summary>
        public SIDistribution Percentages
        {
            get { return new SIDistribution(First * 100.0, Second * 100.0); }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}/{1:0.##}", First, Second);
        }
    }
}
