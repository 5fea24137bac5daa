/*
 * Maps doubles, and both ends of a range, linearly from one range onto another without clamping.
 */
namespace MelraLin.Utils.Extensions {
    public static class MinMaxExtensions {
        public static double Map(this double valueSrc, MinMaxValue<double> rangeSrc, MinMaxValue<double> rangeDst) {
            return Map(valueSrc, rangeSrc.Min, rangeSrc.Max, rangeDst.Min, rangeDst.Max);
        }

        public static double Map(this double valueSrc, double srcFrom, double srcTo, double dstFrom, double dstTo) {
            //Standard Lerp
            var t = (valueSrc - srcFrom) / (srcTo - srcFrom);
            // Map(5, 0, 10, 100, 200) gives t = 0.5 and 150; values outside the source
            // extrapolate, and equal srcFrom and srcTo divide by zero, giving NaN or infinity.
            return dstFrom + (t * (dstTo - dstFrom));
        }

        public static MinMaxValue<double> Map(this MinMaxValue<double> src, MinMaxValue<double> rangeSrc, MinMaxValue<double> rangeDst) {
            return new MinMaxValue<double>(src.Min.Map(rangeSrc, rangeDst), src.Max.Map(rangeSrc, rangeDst));
        }
    }
}
