/*
 * A panel that stacks containers vertically or horizontally according to its Orientation
 * dependency property. The orientation chooses the positioning function and the axis whose offset,
 * viewport and extent drive scrolling, extent measurement, animations and mouse-wheel handling.
 * Offset setters clamp the requested value into the scrollable range. They move the enumerator
 * helper by the whole-unit change, then ask the layout manager to refresh the viewport content.
 * Arrange gives each child its cached size along the stacking axis and the full final size across
 * it, then clips the panel to its final size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.ListBox.PositioningFunction;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  public sealed class StackPanel : PanelBase
  {
    /// <summary>
    /// The property callback only fires on a change, so the default Vertical orientation needs its
    /// positioning function set here.
    /// </summary>
    public StackPanel()
    {
      this.PositioningFunction = new VerticalPositioning();
    }

    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register( nameof( Orientation ), typeof( Orientation ), typeof( StackPanel ), new PropertyMetadata( Orientation.Vertical, OnOrientationChanged ) );

    public Orientation Orientation
    {
      get
      {
        return ( Orientation )this.GetValue( OrientationProperty );
      }
      set
      {
        this.SetValue( OrientationProperty, value );
      }
    }

    private static void OnOrientationChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      var panel = sender as PanelBase;

      var orientation = ( Orientation )e.NewValue;
      if( orientation == Orientation.Vertical )
      {
        panel.PositioningFunction = new VerticalPositioning();
      }
      else if( orientation == Orientation.Horizontal )
      {
        panel.PositioningFunction = new HorizontalPositioning();
      }
    }

    internal override double ItemOffset
    {
      get
      {
        return ( this.Orientation == Orientation.Vertical ) ? this.VerticalOffset : this.HorizontalOffset;
      }
    }

    /// <summary>
    /// The viewport height or width along the stacking axis is reported as the item count.
    /// GetAverageContainerSize divides by this count.
    /// </summary>
    internal override double ItemsInViewport
    {
      get
      {
        return ( this.Orientation == Orientation.Vertical ) ? this.ViewportHeight : this.ViewportWidth;
      }
    }

    internal override void ForceItemOffset( double offset )
    {
      if( this.Orientation == Orientation.Vertical )
        this.ForceVerticalOffset( offset );
      else
        this.ForceHorizontalOffset( offset );
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      // While layout is inhibited, the skipped arrange is recorded in ArrangeOverrideInhibited and
      // children are left untouched.
      if( LayoutManager.IsLayoutInhibited )
      {
        this.ArrangeOverrideInhibited = true;
        return finalSize;
      }

      // This rect is not advanced inside the loops, so every child is arranged at its origin.
      var currentChildRect = new Rect();

      if( this.Orientation == Orientation.Vertical )
      {
        foreach( ListBoxContainer child in this.Children )
        {
          var size = child.Configuration.CachedSize; // use cachedsize here, specifiedsize gives incorrect results for percentages
          var childHeight = size.Height;

          child.Arrange( new Rect( new Point( currentChildRect.X, currentChildRect.Y ), new Size( finalSize.Width, childHeight ) ) );
        }
      }
      else
      {
        foreach( ListBoxContainer child in this.Children )
        {
          var childWidth = child.Configuration.CachedSize.Width;
          child.Arrange( new Rect( new Point( currentChildRect.X, currentChildRect.Y ), new Size( childWidth, finalSize.Height ) ) );
        }
      }

      // An existing RectangleGeometry clip is reused. The clip spans finalSize from the origin, so
      // content outside the panel bounds is not drawn.
      var rect = this.Clip as RectangleGeometry;
      if( rect == null )
        rect = new RectangleGeometry();

      rect.Rect = new Rect( currentChildRect.Location, finalSize );

      this.Clip = rect;

      return finalSize;
    }

    /// <summary>
    /// Only the stacking-axis dimension of the configuration's PrepareSize counts toward the
    /// extent.
    /// </summary>
    internal override double GetConfigurationDistanceUsedForExtent( ListBoxContainerConfigurationBase configuration )
    {
      if( this.Orientation == Orientation.Vertical )
      {
        return configuration.PrepareSize.Height;
      }

      return configuration.PrepareSize.Width;
    }

    internal override void OnScrollManagerActualScrollIndexChanged( object sender, EventArgs e )
    {
      if( this.Orientation == Orientation.Vertical )
      {
        // Update animation settings
        this.SetVerticalOffsetCore( this.ScrollManager.ActualScrollIndex );
        // The scroll manager receives the maximum scroll distance. For example, an extent of 100
        // and a viewport of 10 give 90.
        this.ScrollManager.UpdateAnimationSettings( this.ExtentHeight - this.ViewportHeight );
      }
      else
      {
        // Update animation settings
        this.SetHorizontalOffsetCore( this.ScrollManager.ActualScrollIndex );
        this.ScrollManager.UpdateAnimationSettings( this.ExtentWidth - this.ViewportWidth );
      }
    }

    internal override double GetAverageContainerSize()
    {
      if( this.Orientation == Orientation.Vertical )
      {
        // Pixels divided by item count: a 400 pixel viewport holding 10 items gives 40. With a
        // count of 0, the double division yields infinity or NaN rather than throwing.
        return this.ViewportSizeInPixels.Height / this.ItemsInViewport;
      }

      return this.ViewportSizeInPixels.Width / this.ItemsInViewport;
    }

    internal override ContainerLayoutMode GetPositioningContainerLayoutMode()
    {
      return ( this.Orientation == Orientation.Vertical ) ? ContainerLayoutMode.Vertical : ContainerLayoutMode.Horizontal;
    }

    internal override Orientation GetScrollingOrientation()
    {
      return this.Orientation;
    }

    internal override AddingItemTransitionAnimation CreateAddingItemTransitionAnimation()
    {
      var animation = base.CreateAddingItemTransitionAnimation();
      animation.Orientation = this.Orientation;
      return animation;
    }

    internal override RemovingItemTransitionAnimation CreateRemovingItemTransitionAnimation()
    {
      var animation = base.CreateRemovingItemTransitionAnimation();
      animation.Orientation = this.Orientation;
      return animation;
    }

    internal override TransitionAnimation CreateScrollingUpTransitionAnimation()
    {
      return new ScrollingUpTransitionAnimation( this.ParentListBox.AnimationSettings ) { Orientation = this.Orientation };
    }

    internal override TransitionAnimation CreateScrollingDownTransitionAnimation()
    {
      return new ScrollingDownTransitionAnimation( this.ParentListBox.AnimationSettings ) { Orientation = this.Orientation };
    }

    internal override void ProcessMouseWheel( MouseWheelEventArgs e )
    {
      if( this.Orientation == Orientation.Vertical )
      {
        // A negative delta scrolls down, or right when horizontal. A zero or positive delta
        // scrolls up, or left.
        if( e.Delta < 0 )
          this.MouseWheelDown();
        else
          this.MouseWheelUp();
      }
      else
      {
        if( e.Delta < 0 )
          this.MouseWheelRight();
        else
          this.MouseWheelLeft();
      }
    }

    internal override void SetHorizontalOffsetCore( double offset )
    {
      // Clamps into [0, extent minus viewport]. With extent 50 and viewport 10, an offset of 60
      // becomes 40 and -5 becomes 0. When the extent is smaller than the viewport, Max forces 0.
      offset = Math.Min( offset, this.ExtentWidth - this.ViewportWidth );
      offset = Math.Max( 0, offset );

      if( offset != this.HorizontalOffset )
      {
        //Enumarator Requests a new enumarator if the offset changes
        if( this.Orientation == Orientation.Horizontal )
        {
          // Both offsets are truncated before subtracting. Going from 3.7 to 5.2 moves the
          // enumerator by 2, while going from 3.2 to 3.8 moves it by 0. The move only happens when
          // this is the stacking axis.
          long newOffset = ( long )offset;
          long oldOffset = ( long )( this.HorizontalOffset );

          long deltaOffset = newOffset - oldOffset;
          if( deltaOffset != 0 ) this.EnumeratorHelper.Move( deltaOffset );
        }

        this.HorizontalOffset = offset;

        if( this.ForceInvalidateScrollInfo )
          this.InvalidateScrollInfo();

        // The horizontal path passes ActualWidth and ActualHeight, while the vertical path below
        // passes RenderSize.
        this.LayoutManager.UpdateViewportContent( new Size( this.ActualWidth, this.ActualHeight ) );
      }
    }

    internal override void SetVerticalOffsetCore( double offset )
    {
      // The vertical offset uses the same clamping and truncated enumerator move as the horizontal
      // one, applied to height.
      offset = Math.Min( offset, this.ExtentHeight - this.ViewportHeight );
      offset = Math.Max( 0, offset );

      if( offset != this.VerticalOffset )
      {
        //Enumarator Requests a new enumarator if the offset changes
        if( this.Orientation == Orientation.Vertical )
        {
          long newOffset = ( long )offset;
          long oldOffset = ( long )( this.VerticalOffset );

          long deltaOffset = newOffset - oldOffset;
          if( deltaOffset != 0 ) this.EnumeratorHelper.Move( deltaOffset );
        }

        this.VerticalOffset = offset;

        if( this.ForceInvalidateScrollInfo )
          this.InvalidateScrollInfo();

        this.LayoutManager.UpdateViewportContent( this.RenderSize );
      }
    }
  }
}
