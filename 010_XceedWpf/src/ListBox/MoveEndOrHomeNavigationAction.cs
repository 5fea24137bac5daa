/*
 * Computes the scroll index for Home or End. Backward navigation goes to 0, and forward navigation
 * goes to the last offset that still fills the viewport.
 */
using System.Windows.Controls;


namespace Xceed.Wpf.ListBox
{
  internal class MoveEndOrHomeNavigationAction : PanelNavigationActionBase
  {
    internal MoveEndOrHomeNavigationAction( PanelBase panel, NavigationInfo navigationInfo )
      : base( panel, navigationInfo )
    {
    }

    internal override double CalculateTargetScrollIndex()
    {
      if( !this.NavigationInfo.IsForwardScrolling )
      {
        return 0;
      }

      PanelBase panel = this.Panel;

      double inCameraViewportLength;
      double extentLength;
      if( panel.GetScrollingOrientation() == Orientation.Vertical )
      {
        inCameraViewportLength = panel.ViewportHeight;
        extentLength = panel.ExtentHeight;
      }
      else
      {
        inCameraViewportLength = panel.ViewportWidth;
        extentLength = panel.ExtentWidth;
      }

      // Extent minus viewport along the scrolling axis, floored at 0. For example, extent 500 and
      // viewport 120 give 380, and content shorter than the viewport gives 0.
      return System.Math.Max( 0, extentLength - inCameraViewportLength );
    }
  }
}
