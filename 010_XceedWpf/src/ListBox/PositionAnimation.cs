using System;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Moves a container by XChange and YChange; no change (NaN) moves nothing.
  /// </summary>
  internal class PositionAnimation : ChangeAnimation
  {
    internal PositionAnimation()
    {
      this.XChange = Double.NaN;
      this.YChange = Double.NaN;
    }

    internal double XChange { get; set; }
    internal double YChange { get; set; }

    internal double ActualXChange
    {
      get { return this.GetActualChangeOrZero( this.XChange ); }
    }

    internal double ActualYChange
    {
      get { return this.GetActualChangeOrZero( this.YChange ); }
    }
  }
}
