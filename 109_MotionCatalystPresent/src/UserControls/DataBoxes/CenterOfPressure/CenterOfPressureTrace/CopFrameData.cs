/*
 * Immutable record holding a path index, two sample indices and a time.
 */
namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

public sealed record CopFrameData(
  int CopPathIndex,
  int GlobalSampleIndex,
  int CurrentSampleIndex,
  TimeSpan Time
);
