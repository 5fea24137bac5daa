/*
 * Holds the Cop drawing sizes as fractions of a control's height and turns them into sizes by
 * multiplying each by the actual height, so the circle, path and trail keep their proportions as
 * the control is resized.
 */
using System.Windows;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG.COGPathVisual
{
    public static class DrawingHelpers
    {
        public const double CopCircleDiameter = 0.04;
        public const double GraphCircleDiameter = 0.035;

        public const double CopPathThickness = 0.02;

        public const double CopCircleStrokeThickness = 0.008;
        public const double GraphCircleStrokeThickness = 0.008;

        /// <summary>
        /// Bounds for the Cop trail thickness; the maximum is twice the minimum.
        /// </summary>
        public const double MaxCopTrailThickness = 0.04;
        public const double MinCopTrailThickness = 0.02;

        /// <summary>
        /// Each output is its fraction times actualHeight; at a height of 500 the circle diameter
        /// is 20, the path thickness 10, the stroke 4, and the trail runs from 10 to 20.
        /// </summary>
        public static void GetCopSizes(double actualHeight, out double copCircleDiameter, out double minTrailThickness,
            out double maxTrailThickness, out double copPathThickness, out double copStrokeThickness)
        {
            copCircleDiameter = CopCircleDiameter*actualHeight;
            copPathThickness = CopPathThickness*actualHeight;
            copStrokeThickness = CopCircleStrokeThickness*actualHeight;
            maxTrailThickness = MaxCopTrailThickness*actualHeight;
            minTrailThickness = MinCopTrailThickness*actualHeight;
        }
    }
}
