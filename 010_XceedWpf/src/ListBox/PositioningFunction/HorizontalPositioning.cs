/*
 * Lays list box containers out in a single horizontal row at Y = 0, using one X cursor that moves
 * right for forward placements and another that moves left for backward ones. PrepareLayoutPass
 * must run before each pass: it caches the partial scroll offset and the item and group container
 * sizes, and re-arms the one-time shift that starts both cursors left of StartOffsetIndex.
 * UpdateEffectiveViewportSizeInPixels sets the visible range from 0 to the viewport width, adds a
 * margin of 10% of the width on each side for the extended range, and restarts placement at 0.
 */
using System;
using System.Windows;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox.PositioningFunction
{
  internal class HorizontalPositioning : PositioningFunctionBase
  {
    /// <summary>
    /// Set by the first forward placement of a pass so the partial-offset shift happens only once;
    /// PrepareLayoutPass clears it.
    /// </summary>
    private bool m_firstContainerLayouted;
    private Size m_cachedItemContainerSize = new Size( 0, 0 );
    private Size m_cachedGroupContainerSize = new Size( 0, 0 );
    /// <summary>
    /// The fraction of the first container already scrolled past; it is only read by the first
    /// forward placement.
    /// </summary>
    private double m_cachedPartialOffset;

    internal HorizontalPositioning()
    { }

    internal override String DisplayName
    {
      get
      {
        return @"Horizontal Positioning function";
      }
    }

    internal override bool IsScrollOffsetDifferenceBetweenPositionsSupported
    {
      get
      {
        return true;
      }
    }

    internal override void PrepareLayoutPass( double partialOffset, Size itemContainerSize, Size groupContainerSize )
    {
      m_firstContainerLayouted = false;
      m_cachedPartialOffset = partialOffset;
      m_cachedItemContainerSize = itemContainerSize;
      m_cachedGroupContainerSize = groupContainerSize;
    }

    internal override void PlaceContainerForward(
      Size container,
      bool isGroupContainer,
      out Point containerPosition,
      out Double containerProportion,
      out Double containerProportionInViewport,
      out Int32 layoutProgressionPercentage,
      out Double rotateAngle )
    {
      double containerWidth = container.Width;

      // Example: partial offset 0.5 with an item 100 wide starts both cursors 50 left of
      // StartOffsetIndex, so the item is half out of view. For a group header the shift also
      // covers the cached item width: 0.5 * (40 + 100) = 70.
      if( !m_firstContainerLayouted )
      {
        double treatmentAreaProportion = 0;

        if( isGroupContainer )
          treatmentAreaProportion = m_cachedPartialOffset * ( containerWidth + m_cachedItemContainerSize.Width );
        else
          treatmentAreaProportion = m_cachedPartialOffset * container.Width;

        // Both cursors start at the same X, so backward placements end exactly where forward
        // placements begin.
        IndexPositionTopBottom = StartOffsetIndex - treatmentAreaProportion;
        IndexPositionBottomUp = StartOffsetIndex - treatmentAreaProportion;

        m_firstContainerLayouted = true;
      }

      rotateAngle = default( Double );
      layoutProgressionPercentage = 100;

      containerPosition = new Point();
      containerPosition.X = IndexPositionTopBottom;
      containerPosition.Y = 0;
      // The cursor advances only after its X is recorded, so the next container starts at this
      // one's right edge.
      IndexPositionTopBottom += container.Width;

      containerProportionInViewport = GetContainerProportionInEffectiveViewport( container, containerPosition );
      containerProportion = containerWidth;
    }

    internal override void PlaceContainerBackward(
      Size container,
      bool isGroupContainer,
      out Point containerPosition,
      out Double containerProportion,
      out Double containerProportionInViewport,
      out Int32 layoutProgressionPercentage,
      out Double rotateAngle )
    {
      double containerWidth = container.Width;
      // Backward placement moves the cursor first, so this container's right edge sits at the
      // previous cursor value.
      IndexPositionBottomUp -= container.Width;

      rotateAngle = default( Double );
      layoutProgressionPercentage = 100;

      containerPosition = new Point();
      containerPosition.X = IndexPositionBottomUp;
      containerPosition.Y = 0;

      containerProportionInViewport = GetContainerProportionInEffectiveViewport( container, containerPosition );
      containerProportion = containerWidth;
    }

    internal override Point GetBringIntoViewPositionForContainer( Size groupHeaderContainerSize, Size itemContainerSize, Size viewportSize, bool forwardScrolling )
    {
      double xPosition = 0;

      // Backward scrolling puts the target just right of the group header. Forward scrolling
      // aligns its right edge with the viewport's right edge: viewport 500 and item 100 give X =
      // 400.
      if( forwardScrolling == false )
        xPosition = groupHeaderContainerSize.Width;
      else
        xPosition = viewportSize.Width - itemContainerSize.Width;

      return new Point( xPosition, 0 );
    }

    internal override Double GetScrollOffsetDifferenceBetweenPositions( Point originalPosition, Point targetPosition, Size containerSize )
    {
      // The result is in container widths and is positive when the target lies to the left: X 300
      // to X 100 with width 100 gives 2.
      return ( originalPosition.X - targetPosition.X ) / containerSize.Width;
    }

    internal override Rect GetCorrectedViewportVisibilityRect( Size stickyHeaderSize, Rect viewportVisibilityRect )
    {
      // Moves the left edge past the sticky header and narrows the rectangle by the same width, so
      // content under the header does not count as visible.
      viewportVisibilityRect.X += stickyHeaderSize.Width;
      viewportVisibilityRect.Width -= stickyHeaderSize.Width;

      return viewportVisibilityRect;
    }

    internal override void UpdateEffectiveViewportSizeInPixels( Size newViewportSizeInPixels )
    {
      EffectiveViewportStart = 0;
      EffectiveViewportEnd = newViewportSizeInPixels.Width;

      const double resizingFactor = 0.2;
      // Reduces to width * 0.1 per side: a width of 500 gives a margin of 50 and an extended range
      // of -50 to 550.
      double extensionMargin = ( newViewportSizeInPixels.Width * ( 1 + resizingFactor ) - newViewportSizeInPixels.Width ) / 2;
      ExtendedViewportStart = EffectiveViewportStart - extensionMargin;
      ExtendedViewportEnd = EffectiveViewportEnd + extensionMargin;

      this.StartOffsetIndex = EffectiveViewportStart;

      ResetPositioningIndexes();
    }

    internal override void CorrectViewportSize( double itemsInViewport, ref Size viewport )
    {
      // Here the viewport width becomes a count of items rather than pixels; the height is kept.
      viewport.Width = itemsInViewport;
    }

    internal override Point PlaceStickyHeader( Point lastContainerOfTheGroupPosition, Size containerSize, out double angle )
    {
      Point position = new Point( 0, 0 );
      angle = 0;

      position.Y = lastContainerOfTheGroupPosition.Y;
      // Aligns the header's right edge with the right edge of the group's last container, capped
      // at 0. Last container at X 60, item 100, header 40 gives 120, capped to 0. Last container
      // at -80 gives -20, so the group's end pushes the header out.
      position.X = lastContainerOfTheGroupPosition.X + m_cachedItemContainerSize.Width - containerSize.Width;
      position.X = Math.Min( 0, position.X );
      return position;
    }

    internal override double GetGroupHeaderProportion()
    {
      // The header's share of one header-plus-item pair: 40 and 100 give about 0.29. Both widths
      // zero give NaN.
      return ( m_cachedGroupContainerSize.Width / ( m_cachedGroupContainerSize.Width + m_cachedItemContainerSize.Width ) );
    }

    internal override Size GetCorrectedContainerSize( Size containerSize, Size viewportSize )
    {
      // Only the height is limited, to the viewport height; the width passes through unchanged.
      return new Size( containerSize.Width, Math.Min( viewportSize.Height, containerSize.Height ) );
    }

    protected internal override Double GetContainerProportionInEffectiveViewport( Size containerSize, Point containerPosition )
    {
      double containerWidth = containerSize.Width;
      double containerStart = containerPosition.X;
      double containerEnd = containerPosition.X + containerWidth;

      // Returns the visible fraction of the width. With a viewport of 0 to 500, a container at -30
      // that is 100 wide gives 0.7, one at 450 gives 0.5, one fully inside gives 1, and one fully
      // outside gives 0.
      if( containerStart < this.EffectiveViewportStart )
      {
        if( containerEnd < this.EffectiveViewportStart )
          return ( 0 );

        return ( ( containerEnd - this.EffectiveViewportStart ) / containerWidth );
      }
      else if( containerEnd > this.EffectiveViewportEnd )
      {
        if( containerStart > this.EffectiveViewportEnd )
          return ( 0 );

        return ( ( this.EffectiveViewportEnd - containerStart ) / containerWidth );
      }

      return ( 1 );
    }
  }
}
