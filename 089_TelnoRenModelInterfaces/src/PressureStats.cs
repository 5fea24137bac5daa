/*
 * Mutable summary of a pressure distribution: the center of pressure, plus the sum, extremes,
 * mean, median and the 10th and 90th percentiles.
 */
using TelnoRen.Common.Units;

namespace TelnoRen.Model.Interfaces
{
    public class PressureStats
    {
        public SIDistance2D CenterOfPressure;
        public double Sum;
        public double Max;
        public double Min;
        public double Average;
        public double Median;
        public double Percentile90;
        public double Percentile10;

        /// <summary>
        /// Leaves every numeric field at zero and CenterOfPressure at the default value of its
        /// type.
        /// </summary>
        public PressureStats() { }

        /// <summary>
        /// Copies each argument into the field of the same name, with no check that the values are
        /// consistent, such as Min being no greater than Median and Median no greater than Max.
        /// </summary>
        public PressureStats(SIDistance2D centerOfPressure,
                             double sum,
                             double max,
                             double min,
                             double average,
                             double median,
                             double percentile90,
                             double percentile10)
        {
            CenterOfPressure = centerOfPressure;
            Sum = sum;
            Max = max;
            Min = min;
            Average = average;
            Median = median;
            Percentile90 = percentile90;
            Percentile10 = percentile10;
        }
    }
}
