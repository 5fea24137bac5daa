/*
 * Abstract contract for placing list containers along a single layout axis, with shared scroll
 * state. A subclass sets the effective viewport, the range whose containers count as visible, and
 * a wider extended viewport in UpdateEffectiveViewportSizeInPixels. Each pass then calls
 * PrepareLayoutPass, followed by PlaceContainerForward and PlaceContainerBackward, which move two
 * cursors outward from a start based on StartOffsetIndex. IsLayoutFilled reports when a cursor has
 * passed an extended bound, and changes are announced through INotifyPropertyChanged.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.ListBox;

namespace Xceed.Wpf.ListBox.PositioningFunction
{
    internal abstract class PositioningFunctionBase : INotifyPropertyChanged
    {
        internal abstract string DisplayName
        {
            get;
        }

        /// <summary>
        /// False by default. VerticalPositioning overrides it to true and is the only subclass here
        /// whose GetScrollOffsetDifferenceBetweenPositions returns a value.
        /// </summary>
        internal virtual bool IsScrollOffsetDifferenceBetweenPositionsSupported
        {
            get
            {
                return false;
            }
        }

        protected internal double EffectiveViewportStart
        {
            get;
            set;
        }

        protected double EffectiveViewportEnd
        {
            get;
            set;
        }

        protected double ExtendedViewportStart
        {
            get;
            set;
        }

        protected double ExtendedViewportEnd
        {
            get;
            set;
        }

        /// <summary>
        /// Forward cursor: where the next container placed forward will start.
        /// PlaceContainerForward advances it by the container's extent.
        /// </summary>
        protected double IndexPositionTopBottom
        {
            get;
            set;
        }

        /// <summary>
        /// Backward cursor: subclasses subtract the container's extent before placing, so it holds
        /// the start of the last container placed backward.
        /// </summary>
        protected double IndexPositionBottomUp
        {
            get;
            set;
        }

        protected double StartOffsetIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Both cursors restart from the same origin, so forward and backward filling grow outward
        /// from StartOffsetIndex.
        /// </summary>
        protected internal void ResetPositioningIndexes()
        {
            this.IndexPositionBottomUp = this.StartOffsetIndex;
            this.IndexPositionTopBottom = this.StartOffsetIndex;
        }

        internal abstract void PrepareLayoutPass( double partialOffset, Size itemContainerSize, Size groupContainerSize );
       
        /// <summary>
        /// With the vertical function and a 400 pixel viewport the extended bounds are -100 and
        /// 500, so forward filling reports done once the cursor exceeds 500.
        /// </summary>
        internal bool IsLayoutFilled( bool forward )
        {
            if( forward )
            {
                return this.IndexPositionTopBottom > this.ExtendedViewportEnd;
            }
            else
            {
                return this.IndexPositionBottomUp < this.ExtendedViewportStart;
            }           
        }

        internal abstract void UpdateEffectiveViewportSizeInPixels( Size newViewportSizeInPixels );

        /// <summary>
        /// Distance from the forward cursor to the end of the effective viewport; it turns negative
        /// once containers run past that end.
        /// </summary>
        internal double GetEffectiveSpaceAvailable()
        {
            return this.EffectiveViewportEnd - this.IndexPositionTopBottom;
        }

        internal abstract void PlaceContainerForward(
          Size container,
          bool isGroupContainer,      
          out Point containerPosition,
          out double containerProportion,
          out double containerProportionInViewport,
          out int layoutProgressionPercentage,
          out double rotateAngle );

        internal abstract void PlaceContainerBackward(
          Size container,
          bool isGroupContainer,    
          out Point containerPosition,
          out double containerProportion,
          out double containerProportionInViewport,
          out int layoutProgressionPercentage,
          out double rotateAngle );

        internal abstract Point GetBringIntoViewPositionForContainer( Size groupHeaderContainerSize, Size itemContainerSize, Size viewportSize, bool forwardScrolling );                

        internal abstract double GetScrollOffsetDifferenceBetweenPositions( Point originalPosition, Point targetPosition, Size containerSize );

        internal abstract Rect GetCorrectedViewportVisibilityRect( Size groupHeaderSize, Rect viewportVisibilityRect );

        internal abstract void CorrectViewportSize( double itemsInViewport, ref Size viewport );

        internal abstract Point PlaceStickyHeader( Point lastContainerOfTheGroupPosition, Size containerSize, out double angle );

        internal abstract double GetGroupHeaderProportion();

        internal abstract Size GetCorrectedContainerSize( Size containerSize, Size viewportSize );

        protected internal abstract double GetContainerProportionInEffectiveViewport( Size containerSize, Point containerPosition );
           
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
      
        /// <summary>
        /// Notify the listeners that a specific property has changed.
        /// </summary>
        /// <param name="propertyName">The property that was changed.</param>
        internal virtual void NotifyPropertyChanged( string propertyName )
        {
            if( this.PropertyChanged != null )
            {
                this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        /// <summary>
        /// Sentinel position that PathPositioning returns when a distance cannot be found on the
        /// path.
        /// </summary>
        internal static Point InvalidPosition = new Point(-999, -999);
    }
}
