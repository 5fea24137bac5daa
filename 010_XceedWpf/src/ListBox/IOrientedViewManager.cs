/*
 * Extends IOrientedView with operations that each take the PanelBase to act on: arranging
 * elements, average container size, items offset, items in viewport, setting offsets and handling
 * the mouse wheel.
 */
using System.Windows;
using System.Windows.Input;

namespace Xceed.Wpf.ListBox
{
  internal interface IOrientedViewManager : IOrientedView
  {
    void ArrangeElement( PanelBase panel, Size finalSize );
    double GetAverageContainerSize( PanelBase panel );
    double ItemsOffset( PanelBase panel );
    double ItemsInViewport( PanelBase panel );

    void SetOffset( PanelBase panel, double offset );
    void SetHorizontalOffset( PanelBase panel, double offset );
    void SetVerticalOffset( PanelBase panel, double offset );
    void ForceItemOffset( PanelBase panel, double offset );

    void ProcessMouseWheel( PanelBase panel, MouseWheelEventArgs e );
  }
}
