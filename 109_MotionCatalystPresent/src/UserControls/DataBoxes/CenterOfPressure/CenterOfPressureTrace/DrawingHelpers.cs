/*
 * Size constants given as fractions of a height, with a method that scales the drawing sizes by a
 * height and caps each at a fixed maximum.
 */
namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

public static class DrawingHelpers
{
  public const double GraphCircleDiameter = 0.035; // 3.5%
  public const double GraphCircleStrokeThickness = 0.008; // 0.8%

  const double CopCircleDiameter = 0.04; // 4% of height
  const double CopCircleStrokeThickness = 0.008; // 0.8% of height
  const double CopPathThickness = 0.02; // 2% of height
  const double MaxCopTrailThickness = 0.04; // 4% of height
  const double MinCopTrailThickness = 0.02; // 2% of height

  public static void GetCopSizes(double actualHeight, out double copCircleDiameter, out double minTrailThickness, out double maxTrailThickness, out double copPathThickness, out double copStrokeThickness)
  {
    // Each size is its fraction times height, capped; e.g. height 100 gives min(4, 7.2) = 4, while
    // height 300 gives min(12, 7.2) = 7.2.
    copCircleDiameter = double.Min(CopCircleDiameter * actualHeight, 36.0 / 5.0);
    copPathThickness = double.Min(CopPathThickness * actualHeight, 18.0 / 5.0);
    copStrokeThickness = double.Min(CopCircleStrokeThickness * actualHeight, 36.0 / 25.0);
    maxTrailThickness = double.Min(MaxCopTrailThickness * actualHeight, 36.0 / 5.0);
    minTrailThickness = double.Min(MinCopTrailThickness * actualHeight, 18.0 / 5.0);
  }
}
