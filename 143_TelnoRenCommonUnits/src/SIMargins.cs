/*
 * Groups four distances, one per edge, for cropping a rectangle inward. The centimeter and
 * millimeter factories convert their values to meters and pass them to FromMeters, which builds
 * each SIDistance.
 */
namespace TelnoRen.Common.Units
{
    /// <summary>
    /// Four margins, one per edge of a rectangle, used to crop it inward (see SIRectangle.Crop).
    /// </summary>
    public struct SIMargins
    {
        public readonly SIDistance Left;
        public readonly SIDistance Top;
        public readonly SIDistance Right;
        public readonly SIDistance Bottom;

        public SIMargins(SIDistance margin)
        {
            // Chained assignment gives all four edges the same margin.
            Left = Top = Right = Bottom = margin;
        }

        /// <summary>
        /// Parameter order is left, top, right, bottom.
        /// </summary>
        public SIMargins(SIDistance left, SIDistance top, SIDistance right, SIDistance bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public static SIMargins FromMeters(double left, double top, double right, double bottom)
        {
            return new SIMargins(SIDistance.FromMeters(left), SIDistance.FromMeters(top),
                SIDistance.FromMeters(right), SIDistance.FromMeters(bottom));
        }

        public static SIMargins FromCentimeters(double left, double top, double right, double bottom)
        {
            // Each value is divided by 100, so 5 cm becomes 0.05 m.
            return FromMeters(left / 100D, top / 100D, right / 100D, bottom / 100D);
        }

        public static SIMargins FromMillimeters(double left, double top, double right, double bottom)
        {
            // Each value is divided by 1000, so 25 mm becomes 0.025 m.
            return FromMeters(left / 1000D, top / 1000D, right / 1000D, bottom / 1000D);
        }
    }
}
