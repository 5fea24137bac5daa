using System;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Changes a container's opacity by OpacityChange; the actual change is NaN when there is none.
  /// </summary>
  internal class OpacityAnimation : ChangeAnimation
  {
    internal OpacityAnimation()
    {
      this.OpacityChange = Double.NaN;
    }

    internal double OpacityChange { get; set; }

    internal double ActualOpacityChange
    {
      get { return this.GetActualChange( this.OpacityChange ); }
    }
  }
}
