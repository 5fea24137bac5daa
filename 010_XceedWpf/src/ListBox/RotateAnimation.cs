using System;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Rotates a container by AngleChange degrees; the actual change is NaN when there is none.
  /// </summary>
  internal class RotateAnimation : ChangeAnimation
  {
    internal RotateAnimation()
    {
      this.AngleChange = Double.NaN;
    }

    internal double AngleChange { get; set; }

    internal double ActualAngleChange
    {
      get { return this.GetActualChange( this.AngleChange ); }
    }
  }
}
