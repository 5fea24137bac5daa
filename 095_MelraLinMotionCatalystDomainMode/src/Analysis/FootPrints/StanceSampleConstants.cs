using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

/// <summary>
/// Thresholds used when classifying stance samples.
/// </summary>
public static class StanceSampleConstants
{
  /// <summary>
  /// How close to zero the depth reading needs to be to be considered "in neutral"
  /// </summary>
  public static readonly Length NeutralDepthTolerance = Length.FromCentimeters(5);
}
