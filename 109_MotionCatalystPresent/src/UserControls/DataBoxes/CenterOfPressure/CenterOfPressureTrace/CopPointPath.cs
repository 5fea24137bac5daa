/*
 * Immutable path of timed pixel points with a global start index; the constructor also builds a
 * plain point array.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System.Windows;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.CenterOfPressureTrace;

public readonly record struct CopPointPath
{
  public CopPointPath(int globalStartIndex, TimeSample<Point>[] PixelPointsWithTime)
  {
    GlobalStartIndex = globalStartIndex;
    this.PixelPointsWithTime = PixelPointsWithTime;
    // Projects each sample's Data into a new array, so PixelPoints keeps PixelPointsWithTime's
    // order and count.
    PixelPoints = [.. PixelPointsWithTime.Select(v => v.Data)];
  }

  public int GlobalStartIndex { get; }
  public TimeSample<Point>[] PixelPointsWithTime { get; }
  public Point[] PixelPoints { get; }
}
