using System;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Scales a container by ScaleChange; the actual change is NaN when there is none.
  /// </summary>
  internal class ScaleAnimation : ChangeAnimation
  {
    internal ScaleAnimation()
    {
      this.ScaleChange = Double.NaN;
    }

    internal double ScaleChange { get; set; }

    internal double ActualScaleChange
    {
      get { return this.GetActualChange( this.ScaleChange ); }
    }
  }
}
