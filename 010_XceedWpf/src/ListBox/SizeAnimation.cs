using System;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Changes a container's size and maximum size; no change (NaN) changes nothing.
  /// </summary>
  internal class SizeAnimation : ChangeAnimation
  {
    internal SizeAnimation()
    {
      this.WidthChange = Double.NaN;
      this.HeightChange = Double.NaN;
      this.MaximumWidthChange = Double.NaN;
      this.MaximumHeightChange = Double.NaN;
    }

    internal double WidthChange { get; set; }
    internal double HeightChange { get; set; }
    internal double MaximumWidthChange { get; set; }
    internal double MaximumHeightChange { get; set; }

    internal double ActualWidthChange
    {
      get { return this.GetActualChangeOrZero( this.WidthChange ); }
    }

    internal double ActualHeightChange
    {
      get { return this.GetActualChangeOrZero( this.HeightChange ); }
    }

    internal double ActualMaximumWidthChange
    {
      get { return this.GetActualChangeOrZero( this.MaximumWidthChange ); }
    }

    internal double ActualMaximumHeightChange
    {
      get { return this.GetActualChangeOrZero( this.MaximumHeightChange ); }
    }
  }
}
