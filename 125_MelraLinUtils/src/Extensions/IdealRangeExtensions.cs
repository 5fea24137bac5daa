/*
 * Turns a centre and a spread into a double range from offset - range to offset + range, so
 * 5.PlusMinus(2) gives 3 to 7; the int and long overloads convert the centre to double first.
 */
namespace MelraLin.Utils.Extensions {
    public static class IdealRangeExtensions {
        public static MinMaxValue<double> PlusMinus(this double offset, double range) {
            return new MinMaxValue<double>(offset - range, offset + range);
        }

        public static MinMaxValue<double> PlusMinus(this int offset, double range) {
            return new MinMaxValue<double>(offset - range, offset + range);
        }

        public static MinMaxValue<double> PlusMinus(this long offset, double range) {
            return new MinMaxValue<double>(offset - range, offset + range);
        }
    }
}
