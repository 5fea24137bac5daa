/*
 * Computes a target scroll index by stepping from a starting index, either by one item or, for
 * page scrolling, by the count of fully visible items captured at construction. The result is then
 * clamped to the scrollable range.
 */
using System;
using System.Windows.Controls;

namespace Xceed.Wpf.ListBox
{
  internal class ScrollToIndexNavigationAction : PanelNavigationActionBase
  {
    private readonly double m_initialTargetIndex;

    private readonly double m_fullyVisibleItemsInViewport;
    internal ScrollToIndexNavigationAction( double scrollManagerInitialTargetIndex, PanelBase panel, NavigationInfo navigationInfo )
      : base( panel, navigationInfo )
    {
      m_initialTargetIndex = scrollManagerInitialTargetIndex;

      PanelBase.PanelLayoutManager panelLayoutManager = this.Panel.LayoutManager;
      Xceed.Wpf.Data.DataPath currentFirstDataPath = panelLayoutManager.GetFirstFullyVisibleDataPath();
      Xceed.Wpf.Data.DataPath currentLastDataPath = panelLayoutManager.GetLastFullyVisibleDataPath();
      int currentFirstDataPathIndex = panelLayoutManager.ContainerDescriptions.IndexOf( currentFirstDataPath );
      int currentLastDataPathIndex = panelLayoutManager.ContainerDescriptions.IndexOf( currentLastDataPath );

      // Measured once at construction from the indexes of the first and last fully visible
      // containers, with a floor of 1. For example, visible indexes 4 through 10 give 6.
      m_fullyVisibleItemsInViewport = Math.Max( 1, currentLastDataPathIndex - currentFirstDataPathIndex );
    }

    internal override double CalculateTargetScrollIndex()
    {
      double targetScrollIndex = m_initialTargetIndex;
      double direction = ( this.NavigationInfo.IsForwardScrolling ) ? 1 : -1;

      if( this.NavigationInfo.IsPageScrolling )
      {
        targetScrollIndex += ( m_fullyVisibleItemsInViewport * direction );
      }
      else
      {
        targetScrollIndex += direction;
      }

      // Results at or below zero clamp to 0, and larger ones are capped at extent minus viewport.
      // For example, start 10 with a forward page of 6 gives 16, which extent 20 and viewport 8
      // cap to 12.
      if( targetScrollIndex <= 0 )
      {
        return Math.Max( 0, targetScrollIndex );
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

      return Math.Min( targetScrollIndex, Math.Max( 0, extentLength - inCameraViewportLength ) );
    }
  }
}
