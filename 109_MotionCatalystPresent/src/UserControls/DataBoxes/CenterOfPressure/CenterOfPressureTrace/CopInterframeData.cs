/*
 * Record wrapping point paths; its equality compares the array by reference, not by contents.
 */
using System.Windows;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

public sealed record CopInterframeData(
  CopPointPath[] PointPaths
);
