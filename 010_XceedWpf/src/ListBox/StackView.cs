/*
 * Lays items out in a single stack along the vertical or horizontal axis, given by Orientation.
 * Each orientation change swaps the positioning function and container layout mode together. The
 * IOrientedViewManager members send offsets, arranging, averages and mouse-wheel input to the
 * panel axis that matches the orientation. On the stacking axis, offsets are clamped and their
 * whole-number change moves the panel's item enumerator before the viewport content is updated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.ListBox.PositioningFunction;

namespace Xceed.Wpf.ListBox
{
  public sealed class StackView : View, IOrientedView, IOrientedViewManager
  {
    public static readonly DependencyProperty OrientationProperty =
      DependencyProperty.Register( "Orientation", typeof( Orientation ), typeof( StackView ),
      new PropertyMetadata( Orientation.Vertical, new PropertyChangedCallback( OnOrientationChanged ) ) );

    public Orientation Orientation
    {
      get
      {
        return ( Orientation )GetValue( OrientationProperty );
      }
      set
      {
        SetValue( OrientationProperty, value );
      }
    }

    private static void OnOrientationChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      StackView @this = sender as StackView;

      if( @this == null )
        return;

      @this.UpdatePositioningFunction();
    }

    /// <summary>
    /// The orientation callback does not run for the default Vertical value, so the matching
    /// function and layout mode are set here.
    /// </summary>
    public StackView()
    {
      this.PositioningFunction = new VerticalPositioning();
      this.PositioningContainerLayoutMode = ContainerLayoutMode.Vertical;
    }

    /// <summary>
    /// Sets the function and the layout mode as a pair, so the two always describe the same axis.
    /// </summary>
    private void UpdatePositioningFunction()
    {
      if( this.Orientation == Orientation.Vertical )
      {
        this.PositioningFunction = new VerticalPositioning();
        this.PositioningContainerLayoutMode = ContainerLayoutMode.Vertical;
      }
      else
      {
        this.PositioningFunction = new HorizontalPositioning();
        this.PositioningContainerLayoutMode = ContainerLayoutMode.Horizontal;
      }
    }

    private void SetHorizontalOffsetCore( PanelBase panel, double offset )
    {
      // Clamps to the range 0 to ExtentWidth minus ViewportWidth. Min comes before Max so that a
      // negative range gives 0. For example, with extent 100 and viewport 30, a request of 90
      // becomes 70. With extent 20 and viewport 30, the result is 0.
      offset = System.Math.Min( offset, panel.ExtentWidth - panel.ViewportWidth );
      offset = System.Math.Max( 0.0, offset );

      if( offset != panel.HorizontalOffset )
      {
        // Only on the stacking axis does the offset drive the item enumerator. The cast truncates
        // both values, so going from 2.2 to 3.7 moves the enumerator by 1. Going from 2.2 to 2.9
        // moves it by 0, but the offset is still stored.
        if( this.Orientation == Orientation.Horizontal )
        {
          long offsetDelta = ( long )offset - ( long )panel.HorizontalOffset;

          if( offsetDelta != 0L )
          {
            panel.EnumeratorHelper.Move( offsetDelta );
          }
        }

        panel.HorizontalOffset = offset;

        if( panel.ForceInvalidateScrollInfo )
        {
          panel.InvalidateScrollInfo();
        }

        panel.LayoutManager.UpdateViewportContent( new Size( panel.ActualWidth, panel.ActualHeight ) );
      }
    }

    /// <summary>
    /// Same as SetHorizontalOffsetCore, but on the vertical axis. The offset is clamped to the
    /// range 0 to ExtentHeight minus ViewportHeight, and the enumerator moves only when the
    /// orientation is Vertical.
    /// </summary>
    private void SetVerticalOffsetCore( PanelBase panel, double offset )
    {
      offset = System.Math.Min( offset, panel.ExtentHeight - panel.ViewportHeight );
      offset = System.Math.Max( 0.0, offset );

      if( offset != panel.VerticalOffset )
      {
        if( this.Orientation == Orientation.Vertical )
        {
          long offsetDelta = ( long )offset - ( long )panel.VerticalOffset;

          if( offsetDelta != 0L )
          {
            panel.EnumeratorHelper.Move( offsetDelta );
          }
        }

        panel.VerticalOffset = offset;

        if( panel.ForceInvalidateScrollInfo )
        {
          panel.InvalidateScrollInfo();
        }

        panel.LayoutManager.UpdateViewportContent( panel.RenderSize );
      }
    }

    internal override double GetConfigurationDistanceUsedForExtent( ListBoxContainerConfigurationBase configuration )
    {
      return ( this.Orientation == Orientation.Vertical )
        ? configuration.PrepareSize.Height : configuration.PrepareSize.Width;
    }

    Orientation IOrientedView.Orientation
    {
      get
      {
        return this.Orientation;
      }
    }

    Orientation IOrientedView.ScrollOrientation
    {
      get
      {
        return this.Orientation;
      }
    }

    /// <summary>
    /// Each container gets the full cross-axis size of finalSize, and its cached configuration size
    /// along the stacking axis.
    /// </summary>
    void IOrientedViewManager.ArrangeElement( PanelBase panel, Size finalSize )
    {
      Point location = new Point( 0, 0 );

      if( this.Orientation == Orientation.Vertical )
      {
        foreach( ListBoxContainer container in panel.Children )
        {
          double containerHeight = container.Configuration.CachedSize.Height;

          container.Arrange( new Rect( location, new Size( finalSize.Width, containerHeight ) ) );
        }
      }
      else
      {
        foreach( ListBoxContainer container in panel.Children )
        {
          double containerWidth = container.Configuration.CachedSize.Width;

          container.Arrange( new Rect( location, new Size( containerWidth, finalSize.Height ) ) );
        }
      }
    }

    /// <summary>
    /// Pixels per item along the stacking axis. For example, a 300-pixel viewport showing 10 items
    /// gives 30. With zero items, the double division gives infinity or NaN and does not throw.
    /// </summary>
    double IOrientedViewManager.GetAverageContainerSize( PanelBase panel )
    {
      return ( this.Orientation == Orientation.Vertical )
        ? panel.ViewportSizeInPixels.Height / panel.ItemsInViewport
        : panel.ViewportSizeInPixels.Width / panel.ItemsInViewport;
    }

    double IOrientedViewManager.ItemsOffset( PanelBase panel )
    {
      return ( this.Orientation == Orientation.Vertical )
        ? panel.VerticalOffset : panel.HorizontalOffset;
    }

    /// <summary>
    /// The viewport size on the stacking axis, which the average-size calculation above uses as an
    /// item count.
    /// </summary>
    double IOrientedViewManager.ItemsInViewport( PanelBase panel )
    {
      return ( this.Orientation == Orientation.Vertical )
        ? panel.ViewportHeight : panel.ViewportWidth;
    }

    /// <summary>
    /// Picks the clamping setter for the stacking axis. The explicit vertical and horizontal
    /// setters below skip this choice.
    /// </summary>
    void IOrientedViewManager.SetOffset( PanelBase panel, double offset )
    {
      if( this.Orientation == Orientation.Vertical )
      {
        this.SetVerticalOffsetCore( panel, offset );
      }
      else
      {
        this.SetHorizontalOffsetCore( panel, offset );
      }
    }

    void IOrientedViewManager.SetVerticalOffset( PanelBase panel, double offset )
    {
      this.SetVerticalOffsetCore( panel, offset );
    }

    void IOrientedViewManager.SetHorizontalOffset( PanelBase panel, double offset )
    {
      this.SetHorizontalOffsetCore( panel, offset );
    }

    void IOrientedViewManager.ForceItemOffset( PanelBase panel, double offset )
    {
      if( this.Orientation == Orientation.Vertical )
      {
        panel.ForceVerticalOffset( offset );
      }
      else
      {
        panel.ForceHorizontalOffset( offset );
      }
    }

    /// <summary>
    /// A negative delta scrolls down or right. Zero and positive deltas scroll up or left.
    /// </summary>
    void IOrientedViewManager.ProcessMouseWheel( PanelBase panel, MouseWheelEventArgs e )
    {
      if( this.Orientation == Orientation.Vertical )
      {
        if( e.Delta < 0 )
        {
          panel.MouseWheelDown();
        }
        else
        {
          panel.MouseWheelUp();
        }
      }
      else
      {
        if( e.Delta < 0 )
        {
          panel.MouseWheelRight();
        }
        else
        {
          panel.MouseWheelLeft();
        }
      }
    }
  }
}
