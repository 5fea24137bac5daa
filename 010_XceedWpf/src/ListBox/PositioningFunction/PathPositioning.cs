/*
 * Lays containers out along a polyline, given as the points of a flattened path, and measures
 * positions as distances along it. A scale-and-translate matrix built from the path bounds, the
 * padding and the Stretch mode maps the points into the viewport. The matrix and the total path
 * length are rebuilt when the cached viewport size changes, through the PropertyChanged handler,
 * or on first use. The effective viewport is the first two thirds of the path length, and the
 * extended viewport adds one sixth before and one sixth after; distances are shifted by
 * ExtendedViewportStart to land on the path. Each placement turns a cursor distance into a point
 * and, with OrientOnPath, into an angle in degrees.
 */
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using Xceed.Wpf.ListBox;

namespace Xceed.Wpf.ListBox.PositioningFunction
{
    internal class PathPositioning : PositioningFunctionBase
    {
        /// <summary>
        /// Points are in path coordinates, and every use maps them through m_fittingMatrix first.
        /// Index 0 is read unconditionally, so the list must hold at least one point.
        /// </summary>
        private List<Point> m_pointsOnFlattenedPath = null;       
        /// <summary>
        /// Bounds of the untransformed points. GetFittingMatrix divides the padded viewport size by
        /// its width and height.
        /// </summary>
        private Rect m_pathBound = new Rect( new Point( 0, 0 ), Size.Empty );
        private Size m_viewportCachedSize = Size.Empty;
        private Size m_cachedItemContainerSize = new Size( 0, 0 );
      
        private Thickness m_padding;
        private double m_pathTotalLength = 0;
        /// <summary>
        /// Stays null until the cached viewport size is first set, which triggers
        /// UpdateComputedPath.
        /// </summary>
        private MatrixTransform m_fittingMatrix = null;

        /// <summary>
        /// Cleared by PrepareLayoutPass so that the start distance is computed once, at the first
        /// forward placement of each pass.
        /// </summary>
        private bool m_firstContainerLayouted = false;
        private double m_cachedPartialOffset = 0;

        internal PathPositioning( List<Point> pointsOnFlattenedPath, Rect pathBounds, Thickness padding, Stretch stretch, ContainerOrientation containerOrientation, double containerPadding, double startOffset )
        {
            this.Stretch = stretch;
            this.ContainerOrientation = containerOrientation;
            this.ContainerPadding = containerPadding;
            this.StartOffset = startOffset;
            // Subscribing to its own notifications ties the cached viewport size to path
            // recomputation; see OnPropertyChanged.
            this.PropertyChanged += OnPropertyChanged;
            m_padding = padding;
            m_pointsOnFlattenedPath = pointsOnFlattenedPath;
            m_pathBound = pathBounds;          
        }

        internal override string DisplayName
        {
            get
            {
                return "Path Positioning function";
            }
        }
      
        /// <summary>
        /// Changing the padding only raises a notification. The fitting matrix keeps the old
        /// padding until the viewport size next changes.
        /// </summary>
        internal Thickness Padding
        {
            get 
            {
                return m_padding;
            }
            set
            {
                if (m_padding != value)
                {
                    m_padding = value;
                    this.NotifyPropertyChanged( "Padding" );
                }
            }
        }

        internal double ContainerPadding
        {
            get;
            private set;
        }

        /// <summary>
        /// Read only when the matrix is rebuilt, so a new value takes effect at the next change of
        /// viewport size.
        /// </summary>
        internal Stretch Stretch
        {
            get;
            set;
        }

        internal ContainerOrientation ContainerOrientation
        {
            get;
            private set;
        }

        /// <summary>
        /// Fraction of the effective viewport length that is added to the start distance of each
        /// layout pass.
        /// </summary>
        public double StartOffset
        {
            get;
            private set;
        }
      
        /// <summary>
        /// The setter raises ViewportCachedSize only on a real change, and that notification
        /// rebuilds the matrix and the path length.
        /// </summary>
        private Size ViewportCahcedSize
        {
            get
            {
                return m_viewportCachedSize;         
            }
            set
            {
                if (m_viewportCachedSize != value)
                {
                    m_viewportCachedSize = value;
                    this.NotifyPropertyChanged( "ViewportCachedSize" );
                }
            }
        }

        internal override void PrepareLayoutPass( double partialOffset, Size itemContainerSize, Size groupContainerSize )
        {           
            m_firstContainerLayouted = false;
            m_cachedPartialOffset = partialOffset;
            m_cachedItemContainerSize = itemContainerSize;    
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
            containerProportionInViewport = 1;
            containerPosition = new Point();            
            rotateAngle = 0;
            // Along a path, each container advances the cursor by its width plus ContainerPadding.
            double sizeWithPadding = container.Width + this.ContainerPadding;
            
            if( !m_firstContainerLayouted )
            {
                double partialOffsetPosition = 0;
                // The scrolled fraction of the first container is subtracted from the start. For a
                // group container the step also covers one item and a second padding: offset 0.5,
                // header 40, item 60 and padding 10 give 0.5 * (50 + 60 + 10) = 60.
                if( !isGroupContainer )
                {
                    partialOffsetPosition = m_cachedPartialOffset * sizeWithPadding;
                }
                else
                {
                    partialOffsetPosition = m_cachedPartialOffset * ( sizeWithPadding + m_cachedItemContainerSize.Width + this.ContainerPadding );
                }

                // Example: StartOffset 0.25 with an effective range of 0 to 600 puts both cursors
                // at 150 plus StartOffsetIndex, minus the partial offset.
                double effectiveOffsetIndex = this.StartOffset * ( this.EffectiveViewportEnd - this.EffectiveViewportStart );
                this.IndexPositionTopBottom = effectiveOffsetIndex + this.StartOffsetIndex - partialOffsetPosition;
                this.IndexPositionBottomUp = effectiveOffsetIndex + this.StartOffsetIndex - partialOffsetPosition;
                m_firstContainerLayouted = true;
            }               
            
            // Update the layout position after the item is bringIntoView.
            // using the offset make sure that we correctly interpolate the container
            // in the extended viewport.          
            double translatedOffset = this.IndexPositionTopBottom - this.ExtendedViewportStart;      
            // Shifting by -ExtendedViewportStart turns a cursor of 0 into a distance of one sixth
            // of the path length. A distance past the path end yields InvalidPosition with angle
            // 0.
            GetPositionForDistance( translatedOffset, m_fittingMatrix, out containerPosition, out rotateAngle );        
            // Progress is the fraction of the path reached at the container start, truncated
            // toward zero: 450 on a 900 pixel path gives 50.
            layoutProgressionPercentage = (int)( ( translatedOffset / m_pathTotalLength ) * 100 );

            // The cursor, not the mapped point, is passed as X, because the proportion is measured
            // along the path.
            containerProportionInViewport = this.GetContainerProportionInEffectiveViewport( container, new Point( this.IndexPositionTopBottom, 0));

            containerProportion = sizeWithPadding;
            // The cursor moves only after placement, so the container starts at the old value.
            this.IndexPositionTopBottom += container.Width + this.ContainerPadding;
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
            containerProportionInViewport = 1;
            containerPosition = new Point();           
            rotateAngle = 0;

            // Backward placement steps first, so the container ends where the previous backward
            // one started.
            this.IndexPositionBottomUp -= container.Width + this.ContainerPadding;

            // Update the layout position after the item is bringIntoView. 
            // using the offset make sure that we correctly interpolate the container
            // in the extended viewport.  
            double translatedOffset =  this.IndexPositionBottomUp - this.ExtendedViewportStart;                       
            GetPositionForDistance( translatedOffset, m_fittingMatrix, out containerPosition, out rotateAngle );
            layoutProgressionPercentage = (int)( (translatedOffset / m_pathTotalLength) * 100 );
            containerProportionInViewport = this.GetContainerProportionInEffectiveViewport( container, new Point( this.IndexPositionBottomUp, 0) );
            containerProportion = container.Width + this.ContainerPadding;
        }

        internal override Point GetBringIntoViewPositionForContainer( Size groupHeaderContainerSize, Size itemContainerSize, Size viewportSize, bool forwardScrolling )
        {
            throw new NotSupportedException( "This method shoudn't be call for the path positionning" );            
        }

        internal override double GetScrollOffsetDifferenceBetweenPositions( Point originalPosition, Point targetPosition, Size containerSize )
        {
            throw new NotSupportedException( "This method shoudn't be call for the path positionning" );            
        }

        /// <summary>
        /// No sticky-header correction is made; the visibility rect comes back unchanged.
        /// </summary>
        internal override Rect GetCorrectedViewportVisibilityRect( Size stickyHeaderSize, Rect viewportVisibilityRect)
        {
            return viewportVisibilityRect;          
        }

        internal override void UpdateEffectiveViewportSizeInPixels( Size newViewportSizeInPixels )
        {
            this.ViewportCahcedSize = newViewportSizeInPixels;
            // Builds the matrix only if the size notification did not already do so, for example
            // when the new size equals the cached one but nothing has been built yet.
            if( m_fittingMatrix == null )
                this.UpdateComputedPath();

            // For a 900 pixel path: the effective range is 0 to 600 and the extended range is -150
            // to 750. After the shift, the extended range covers path distances 0 to 900.
            double effectiveViewport = m_pathTotalLength / 1.5;
            double extendedViewportTotalSize = ( m_pathTotalLength - effectiveViewport ) / 2;

            this.EffectiveViewportStart = 0;
            this.EffectiveViewportEnd = effectiveViewport;

            this.ExtendedViewportStart = this.EffectiveViewportStart - ( extendedViewportTotalSize );
            this.ExtendedViewportEnd = this.EffectiveViewportEnd + ( extendedViewportTotalSize );
            
            // Both cursors restart at the effective start whenever the viewport size is updated.
            this.StartOffsetIndex = this.EffectiveViewportStart;
            this.ResetPositioningIndexes();
        }

        internal override void CorrectViewportSize( double itemsInViewport, ref Size viewportSize )
        {
            // The ref viewport's height is set to 1, whatever the item count.
            viewportSize.Height = 1;
        }

        internal override Point PlaceStickyHeader( Point lastContainerOfTheGroupPosition, Size containerSize, out double angle )
        {
            Point positionOnPath;            
            // The sticky header sits at the effective viewport start, one sixth of the way along
            // the path, whatever the position of the group's last container.
            double translatedOffset = this.EffectiveViewportStart - this.ExtendedViewportStart;
            GetPositionForDistance( translatedOffset, m_fittingMatrix, out positionOnPath, out angle );

            return positionOnPath;
        }
       
        protected internal override double GetContainerProportionInEffectiveViewport( Size containerSize, Point containerPosition )
        {
            double sizeWithPadding = containerSize.Width + this.ContainerPadding;
            double containerStart = containerPosition.X;
            double containerEnd =  containerPosition.X + sizeWithPadding;

            // Same clipping as the vertical function, but on the along-path axis and including
            // padding: a container 50 wide with padding 10 that starts at -15 is 45/60 = 0.75
            // visible.
            if (containerStart < this.EffectiveViewportStart)
            {
                if (containerEnd < this.EffectiveViewportStart)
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

        internal override double GetGroupHeaderProportion()
        {
            throw new NotSupportedException( "This method shoudn't be call for the path positionning" );
        }

        internal override Size GetCorrectedContainerSize( Size containerSize, Size viewportSize )
        {
            // Returns an unchanged copy; along a path, a container is not capped to the viewport.
            return new Size( containerSize.Width, containerSize.Height );
        }

        private void OnPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Only the cached viewport size triggers a rebuild; other notifications, such as
            // Padding, are ignored here.
            if( e.PropertyName == "ViewportCachedSize" )
            {
                this.UpdateComputedPath();
            }
        }

        // Get full path total length
        // Flatten path is used, Bezier segments are approximated
        private double GetPathTotalLength( MatrixTransform fitToViewport )
        {
            // Sums the straight segment lengths between consecutive mapped points and skips
            // repeated points. With a single point the sum stays 0.
            Point firstPoint = fitToViewport.Transform( m_pointsOnFlattenedPath[ 0 ] );
			
		    int numberOfPoints = m_pointsOnFlattenedPath.Count;

            Point currentPoint = firstPoint;
			double distance = 0;

            if( numberOfPoints >= 2 )
            {
                for (int i = 1; i < numberOfPoints; i++)
				{
					Point nextPoint = fitToViewport.Transform( m_pointsOnFlattenedPath[ i ] );							
				
					if( nextPoint == currentPoint )
					{
						// Avoid one segment with zero length
						currentPoint = nextPoint;
					}
					else
					{                        
						// Example: a segment from (0,0) to (30,40) adds 50.
						distance += Math.Sqrt(Math.Pow(nextPoint.Y - currentPoint.Y, 2) + Math.Pow(nextPoint.X - currentPoint.X, 2));
						currentPoint = nextPoint;
					}
				}                
            }

            return distance;
        }

        private bool GetPositionForDistance( double targetDistanceFromPathBeginning, MatrixTransform fitToViewport, out Point position, out double angle )
        {           
            bool foundPosition = false;               
            double totalLengthAtPreviousPoints = 0;
            double currentSegmentLength = 0;
            double totalCurrentPathLength = 0;
            // Walks the same segments as GetPathTotalLength. It keeps the length before the
            // current segment so that the remaining distance can be placed inside that segment.
            Point firstPoint = fitToViewport.Transform( m_pointsOnFlattenedPath[0] );
            int numberOfPoints = m_pointsOnFlattenedPath.Count;
            Point currentPoint = firstPoint;
            position = InvalidPosition;
            angle = 0;

            // Fewer than two points give no segment, so the result is false, InvalidPosition and
            // angle 0.
            if( numberOfPoints < 2 )
                return foundPosition;

            for( int i = 1; i < numberOfPoints; i++ )
            {
                Point nextPoint = fitToViewport.Transform( m_pointsOnFlattenedPath[ i ] );

                if( nextPoint == currentPoint )
                {
                    // Avoid one segment with zero length
                    currentPoint = nextPoint;
                    continue;
                }

                currentSegmentLength = Math.Sqrt( Math.Pow(nextPoint.Y - currentPoint.Y, 2) + Math.Pow(nextPoint.X - currentPoint.X, 2));
                totalCurrentPathLength += currentSegmentLength;
                
                // The first segment whose running end reaches the target holds it. A negative
                // target matches the first segment and gives a negative ratio, which places the
                // point on that segment's line before its start.
                if( totalCurrentPathLength >= targetDistanceFromPathBeginning )
                {
                    // Compute position from path start if necessary
                    // Same as objectLengthFromPathStart - totalLengthAtPreviousPoints
                    double distanceFromSegementStart = targetDistanceFromPathBeginning - totalLengthAtPreviousPoints;

                    // Compute angle (for "rotates with path" option): 
                    double dx = nextPoint.X - currentPoint.X;
                    double dy = nextPoint.Y - currentPoint.Y;
             
                    // A dx of 0 gives an infinite tangent, and Atan of that is plus or minus 90
                    // degrees, so vertical segments still get a finite angle.
                    double tangent = dy / dx;
                    double radianAngle = Math.Atan( tangent );

                    // Use ratios and the fact that angle is the same between two defined points
                    // to find position when objects actual length is between this segment's geometric points.
                    double ratio = distanceFromSegementStart / currentSegmentLength;
                    double ratioTotalX = ratio * dx;
                    double ratioTotalY = ratio * dy;

                    position = new Point( currentPoint.X + ratioTotalX, currentPoint.Y + ratioTotalY );

                    if( this.ContainerOrientation == ContainerOrientation.OrientOnPath )
                    {
                        // Atan only covers -90 to 90 degrees, so a segment pointing left (dx < 0)
                        // adds 180. From (0,0) to (-10,10) the tangent is -1, giving -45 + 180 =
                        // 135 degrees. Segments pointing right use Atan directly.
                        if( dx >= 0 && dy >= 0 )
                        {
                            angle = 180 * Math.Atan( tangent ) / Math.PI;
                        }
                        else if( dx < 0 && dy >= 0 )
                        {
                             angle = 180 * ( Math.PI + Math.Atan( tangent ) ) / Math.PI;
                        }
                        else if( dx < 0 && dy < 0 )
                        {
                            angle = 180 * ( Math.PI + Math.Atan( tangent ) ) / Math.PI;
                        }
                        else if( dx >= 0 && dy < 0 )
                        {
                            angle = 180 * Math.Atan( tangent ) / Math.PI;
                        }                                          
                    }
                                        
                    foundPosition = true;
                    break;                        
                }

                // Only segments the target passes are added, so when a match is found this equals
                // totalCurrentPathLength minus the current segment.
                totalLengthAtPreviousPoints += currentSegmentLength;               
                currentPoint = nextPoint;
            }
            
            return foundPosition;
        }

        /// <summary>
        /// Builds a scale followed by a translation: x' = sx * x + ox and y' = sy * y + oy. Each
        /// offset moves the scaled bounds corner to the padding corner, plus a centring gap for
        /// Uniform.
        /// </summary>
        private MatrixTransform GetFittingMatrix( Size viewport, Stretch stretch )
        {
            double stretchXScale = 1.0;
            double stretchYScale = 1.0;
            double stretchXOffset = 0.0;
            double stretchYOffset = 0.0;

            double modelToRenderTransformOffsetX = m_padding.Left;
            double modelToRenderTransformOffsetY = m_padding.Top;

            if ( stretch != Stretch.None )
            {
                // Available size after padding, divided by path size: a 500 wide viewport with 50
                // padding on each side and a 200 wide path gives sx = 2.
                stretchXScale = ( viewport.Width - ( m_padding.Left + m_padding.Right ) ) / m_pathBound.Width;
                stretchYScale = ( viewport.Height - ( m_padding.Top + m_padding.Bottom ) ) / m_pathBound.Height;

                switch ( stretch )
                {
                    case Stretch.Fill:
                        modelToRenderTransformOffsetX = m_padding.Left - ( m_pathBound.X * stretchXScale );
                        modelToRenderTransformOffsetY = m_padding.Top - ( m_pathBound.Y * stretchYScale );
                        break;

                    case Stretch.Uniform:

                        // Uniform uses the smaller scale on both axes and centres the other axis.
                        // sx 2 and sy 3, on a 500 tall viewport with no padding and a 100 tall
                        // path, give sy 2 and a vertical gap of (500 - 200) / 2 = 150.
                        if ( stretchXScale < stretchYScale )
                        {
                            stretchYScale = stretchXScale;
                            stretchYOffset = ( viewport.Height - ( m_padding.Top + m_padding.Bottom ) - m_pathBound.Height * stretchYScale ) / 2;

                            modelToRenderTransformOffsetX = m_padding.Left - ( m_pathBound.X * stretchXScale );
                            modelToRenderTransformOffsetY = m_padding.Top + stretchYOffset - ( m_pathBound.Y * stretchYScale );
                        }
                        else
                        {
                            stretchXScale = stretchYScale;
                            stretchXOffset = ( viewport.Width - ( m_padding.Left + m_padding.Right ) - m_pathBound.Width * stretchXScale ) / 2;

                            modelToRenderTransformOffsetX = m_padding.Left + stretchXOffset - ( m_pathBound.X * stretchXScale );                          
                            modelToRenderTransformOffsetY = m_padding.Top - ( m_pathBound.Y * stretchYScale );
                        }
                        break;

                    case Stretch.UniformToFill:

                        // UniformToFill uses the larger scale on both axes, so one axis overflows
                        // the padded area; no centring offset is added.
                        if ( stretchXScale < stretchYScale )
                        {
                            // scale on the smaller dimension
                            stretchXScale = stretchYScale;

                            modelToRenderTransformOffsetX = m_padding.Left - ( m_pathBound.X * stretchXScale );                            
                            modelToRenderTransformOffsetY = m_padding.Top - ( m_pathBound.Y * stretchYScale );
                        }
                        else
                        {                                                        
                            stretchYScale = stretchXScale;
                            modelToRenderTransformOffsetX = m_padding.Left - ( m_pathBound.X * stretchXScale );                           
                            modelToRenderTransformOffsetY = m_padding.Top - ( m_pathBound.Y * stretchYScale );
                        }
                        break;
                }
            }
            else
            {              
               // With Stretch.None both scales stay 1, so the path keeps its size and only its
               // bounds corner moves to the padding corner.
               modelToRenderTransformOffsetX = m_padding.Left - ( m_pathBound.X * stretchXScale );               
               modelToRenderTransformOffsetY = m_padding.Top - ( m_pathBound.Y * stretchYScale );
            }

            Matrix matrix = new Matrix( stretchXScale, 0, 0, stretchYScale, modelToRenderTransformOffsetX, modelToRenderTransformOffsetY );

            return new MatrixTransform { Matrix = matrix };
        }
      
        private void UpdateComputedPath()
        {                  
            // The matrix is built first because the length is measured in viewport coordinates, so
            // the length changes whenever the fit does.
            m_fittingMatrix = this.GetFittingMatrix( m_viewportCachedSize, this.Stretch );                
            m_pathTotalLength = this.GetPathTotalLength( m_fittingMatrix );         
        }
    }
}
