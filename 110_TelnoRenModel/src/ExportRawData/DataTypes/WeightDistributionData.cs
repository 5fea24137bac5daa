/*
 * Holds one sample: a time offset with left, right, heel and toe values, each settable after
 * construction.
 */
using System;

namespace TelnoRen.Model.ExportRawData.DataTypes
{
  public class WeightDistributionData
  {
    public WeightDistributionData(TimeSpan time, double left, double right, double heel, double toe)
    {
      Time = time;
      Left = left;
      Right = right;
      Heel = heel;
      Toe = toe;
    }

    public TimeSpan Time { get; set; }
    public double Left { get; set; }
    public double Right { get; set; }
    public double Heel { get; set; }
    public double Toe { get; set; }
  }
}
