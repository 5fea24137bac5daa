/*
 * Positioning function in which every layout operation throws NotSupportedException, so only its
 * display name can be read. The inherited PositioningFunctionBase members still run, but the
 * viewport bounds and position cursors they read are never set here, because
 * UpdateEffectiveViewportSizeInPixels and the placement methods throw before writing anything. It
 * keeps no state of its own.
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
    /// <summary>
    /// IsScrollOffsetDifferenceBetweenPositionsSupported is not overridden, so it reports false,
    /// which matches GetScrollOffsetDifferenceBetweenPositions below.
    /// </summary>
    internal class HorizontalWrapPositioning : PositioningFunctionBase
    {
        internal override string DisplayName
        {
            get
            {
                // Returns the same text as VerticalWrapPositioning.DisplayName, so the two
                // functions cannot be told apart by this property.
                return "Vertical Wrap Positioning function";
            }
        }

        /// <summary>
        /// Unlike the vertical and path functions, no partial offset or container sizes are cached
        /// here, so any layout pass started through this object fails at once.
        /// </summary>
        internal override void PrepareLayoutPass( double partialOffset, Size itemContainerSize, Size groupContainerSize )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }

        /// <summary>
        /// No placement is computed, so none of the out values is assigned before the exception
        /// leaves the method.
        /// </summary>
        internal override void PlaceContainerForward(
          Size container,
          bool isGroupContainer,      
          out Point containerPosition,
          out double containerProportion,
          out double containerProportionInViewport,
          out int layoutProgressionPercentage,
          out double rotateAngle )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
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
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }

        internal override Point GetBringIntoViewPositionForContainer( Size groupHeaderContainerSize, Size itemContainerSize, Size viewportSize, bool forwardScrolling )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }

        internal override double GetScrollOffsetDifferenceBetweenPositions( Point originalPosition, Point targetPosition, Size containerSize )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }

        internal override Rect GetCorrectedViewportVisibilityRect( Size stickyHeaderSize, Rect viewportVisibilityRect)
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }

        /// <summary>
        /// Because this throws, the effective and extended viewport bounds keep their default of
        /// zero. Base IsLayoutFilled and GetEffectiveSpaceAvailable then work from zeros.
        /// </summary>
        internal override void UpdateEffectiveViewportSizeInPixels( Size newViewportSizeInPixels )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );          
        }
      
        /// <summary>
        /// The ref viewport is left untouched, because the exception is raised before any change.
        /// </summary>
        internal override void CorrectViewportSize( double itemsInViewport, ref Size viewport )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }

        internal override Point PlaceStickyHeader( Point lastContainerOfTheGroupPosition, Size containerSize, out double angle )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }

        internal override double GetGroupHeaderProportion()
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );           
        }

        internal override Size GetCorrectedContainerSize( Size containerSize, Size viewportSize )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" ); 
        }

        /// <summary>
        /// No visible proportion is reported, so callers get the exception instead of a value
        /// between 0 and 1.
        /// </summary>
        protected internal override double GetContainerProportionInEffectiveViewport( Size containerSize, Point containerPosition )
        {
            throw new NotSupportedException( "This method shoudn't be call for the wrap positionning" );
        }      
    }
}
