/*
 * Stacks containers top to bottom along the Y axis, each taking exactly its own height.
 * UpdateEffectiveViewportSizeInPixels makes the viewport height the effective range and adds a
 * quarter of that height on each side as the extended range. PrepareLayoutPass caches the
 * fractional scroll offset and the container sizes. The first forward placement of a pass shifts
 * both cursors up by that fraction, so a partly scrolled first container is drawn partly above the
 * top. Later placements step the cursors by container height and report how much of each container
 * is visible.
 */
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.ListBox;

namespace Xceed.Wpf.ListBox.PositioningFunction
{
    internal class VerticalPositioning : PositioningFunctionBase
    {
        /// <summary>
        /// Reset by PrepareLayoutPass, so the partial-offset shift happens once per pass, at the
        /// first forward placement.
        /// </summary>
        private bool m_firstContainerLayouted = false;
        private double m_cachedPartialOffset = 0;
        private Size m_cachedGroupContainerSize = new Size( 0, 0 );
        private Size m_cachedItemContainerSize = new Size( 0, 0 );

        internal VerticalPositioning()
        {
        }

        internal override string DisplayName
        {
            get
            {
                return "Vertical Positioning function";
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
          out double containerProportion,
          out double containerProportionInViewport,
          out int layoutProgressionPercentage,
          out double rotateAngle )
        {
            // No padding is added in the vertical layout; the step is the bare height.
            double sizeWithPadding = container.Height;

            if( !m_firstContainerLayouted )
            {
                double partialOffsetPosition = 0;

                // A group container is shifted by the fraction of its own height plus one item
                // height. With offset 0.5, a 30 pixel header and 20 pixel items, both cursors
                // start at StartOffsetIndex - 25.
                if( isGroupContainer )
                {
                    partialOffsetPosition = m_cachedPartialOffset * ( container.Height + m_cachedItemContainerSize.Height );
                }
                else
                {
                    partialOffsetPosition = m_cachedPartialOffset * container.Height;
                }

                this.IndexPositionTopBottom = this.StartOffsetIndex - partialOffsetPosition;
                this.IndexPositionBottomUp = this.StartOffsetIndex - partialOffsetPosition;
                m_firstContainerLayouted = true;
            }

            // There is no path to progress along, so every container reports full progression and
            // no rotation.
            layoutProgressionPercentage = 100;
            rotateAngle = 0;

            containerPosition = new Point();
            containerPosition.X = 0;
            containerPosition.Y = this.IndexPositionTopBottom;
            // The position is taken before the cursor advances, so Y is the container's top edge.
            this.IndexPositionTopBottom += sizeWithPadding;

            containerProportionInViewport = this.GetContainerProportionInEffectiveViewport( container, containerPosition );
            containerProportion = sizeWithPadding;
        }

        internal override void PlaceContainerBackward(
          Size container,    
          bool isGroupContainer,     
          out Point containerPosition,
          out double containerProportion,
          out double containerProportionInViewport,
          out int layoutProgressionPercentage,
          out double rotateAngle )
        {
            double sizeWithPadding = container.Height;

            // Subtracting first makes Y the top of a container that ends where the previous
            // backward one began.
            this.IndexPositionBottomUp -= sizeWithPadding;

            layoutProgressionPercentage = 100;
            rotateAngle = 0;

            containerPosition = new Point();
            containerPosition.X = 0;
            containerPosition.Y = this.IndexPositionBottomUp;
            containerProportionInViewport = this.GetContainerProportionInEffectiveViewport( container, containerPosition );
            containerProportion = sizeWithPadding;
        }

        /// <summary>
        /// When scrolling back, the container goes just below the group header. When scrolling
        /// forward, its bottom is aligned with the viewport bottom: a 400 pixel viewport and a 20
        /// pixel item give Y = 380.
        /// </summary>
        internal override Point GetBringIntoViewPositionForContainer( Size groupHeaderContainerSize, Size itemContainerSize, Size viewportSize, bool forwardScrolling )
        {                   
            double yPosition = 0;

            if( ! forwardScrolling )
            {
                yPosition = groupHeaderContainerSize.Height;
            }
            else
            {
                yPosition = viewportSize.Height - itemContainerSize.Height;
            }

            return new Point( 0, yPosition );
        }

        internal override double GetScrollOffsetDifferenceBetweenPositions( Point originalPosition, Point targetPosition, Size containerSize )
        {              
            // The result is in container heights: moving from Y = 100 to Y = 40 with 20 pixel
            // containers gives 3.
            return (originalPosition.Y - targetPosition.Y) / containerSize.Height;
        }

        internal override Rect GetCorrectedViewportVisibilityRect( Size stickyHeaderSize, Rect viewportVisibilityRect ) 
        {
            // The sticky header covers the top of the viewport, so the visibility rect starts
            // below it and loses the header's height.
            viewportVisibilityRect.Y += stickyHeaderSize.Height;
            viewportVisibilityRect.Height -= stickyHeaderSize.Height;

            return viewportVisibilityRect;
        }

        internal override void UpdateEffectiveViewportSizeInPixels( Size newViewportSizeInPixels )
        {
            // Effective Viewport
            this.EffectiveViewportStart = 0;
            this.EffectiveViewportEnd = newViewportSizeInPixels.Height;

            // Extended Viewport
            double effectiveViewport = newViewportSizeInPixels.Height;
            // The extended range is 1.5 times the viewport, split evenly: a 400 pixel viewport
            // gives 100 extra pixels on each side, spanning -100 to 500.
            double extendedViewport = effectiveViewport * 1.5;
            double extraSpace = (extendedViewport - effectiveViewport) / 2;

            this.ExtendedViewportStart = this.EffectiveViewportStart - extraSpace;
            this.ExtendedViewportEnd = this.EffectiveViewportEnd + extraSpace;

            // Reset the layout offset index used to fill the effective viewport.
            this.StartOffsetIndex = this.EffectiveViewportStart;
            this.ResetPositioningIndexes();
        }

        internal override void CorrectViewportSize( double itemsInViewport, ref Size viewport )
        {
            // The viewport height is expressed as an item count rather than in pixels.
            viewport.Height = itemsInViewport;                   
        }

        internal override Point PlaceStickyHeader( Point lastContainerOfTheGroupPosition, Size containerSize, out double angle )
        {           
            Point position = new Point( 0, 0 );
            angle = 0;

            position.X = lastContainerOfTheGroupPosition.X;
            // Aligns the header's bottom with the bottom of the group's last item, then clamps at
            // 0 so the header never drops below the top. A last item at Y = -5 with a 20 pixel
            // item and a 30 pixel header gives -15; at Y = 50 it gives 0.
            position.Y = lastContainerOfTheGroupPosition.Y + m_cachedItemContainerSize.Height - containerSize.Height;
            position.Y = Math.Min( 0, position.Y );

            return position;
        }

        internal override double GetGroupHeaderProportion()
        {
            // Share of a header-plus-item step taken by the header: 30 and 20 pixels give 0.6.
            return m_cachedGroupContainerSize.Height / ( m_cachedGroupContainerSize.Height + m_cachedItemContainerSize.Height );
        }

        internal override Size GetCorrectedContainerSize( Size containerSize, Size viewportSize )
        {
            // Width is capped to the viewport so a container never extends past it horizontally;
            // height is kept.
            return new Size( Math.Min( viewportSize.Width, containerSize.Width ), containerSize.Height );
        }

        protected internal override double GetContainerProportionInEffectiveViewport( Size containerSize, Point containerPosition )
        {          
            double sizeWithPadding = containerSize.Height;                ;
            double containerStart = containerPosition.Y;
            double containerEnd = containerPosition.Y + sizeWithPadding;            

            // A 20 pixel container at Y = -5 is 15/20 = 0.75 visible. One fully above or fully
            // below the range gives 0, and one fully inside gives 1.
            if( containerStart < this.EffectiveViewportStart )
            {
                if( containerEnd < this.EffectiveViewportStart )
                {
                    return 0;
                }
                return (containerEnd - this.EffectiveViewportStart)/ sizeWithPadding;
            }
            else if( containerEnd > this.EffectiveViewportEnd )
            {
                if( containerStart > this.EffectiveViewportEnd )
                {
                    return 0;
                }
                return (this.EffectiveViewportEnd - containerStart) / sizeWithPadding;
            }

            return 1;
        }       
    }
}
