/*
 * Paints the static background of a time-series graph: shaded bands between bookmark times, an
 * ideal-range band, vertical bookmark lines with rotated labels, and a baseline at the y-axis
 * zero. OnRender checks the size and data, then RenderFrameCommon records everything into a
 * DrawingGroup in a fixed layering order, freezes it and draws it. Time maps to X across the
 * displayed interval's width, and values map to Y through GraphHelper.ValueToPixelsY, which keeps
 * a 10-pixel margin at top and bottom. Each dependency property is registered with AffectsRender,
 * so changing any of them re-runs OnRender.
 */
using TelnoRen.ViewModel.Interfaces;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WpfFramework.Helpers;

using TelnoRen.Model.Interfaces.Entities;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph
{
	/// <summary>
	/// Draws only background layers computed from GraphDataLeft and the current RenderSize; it
	/// keeps no state of its own between renders.
	/// </summary>
	public class GraphBackgroundVisualHost : FrameworkElement
	{
		[Category( "Appearance" )]
		public double PointTextFontSize
		{
			// The null check falls back to 0.0 if no value is stored; the registered default is
			// 12.0.
			get { return (double)( GetValue( PointTextFontSizeProperty ) ?? 0.0 ); }
			set { SetValue( PointTextFontSizeProperty, value ); }
		}

		[Category( "Appearance" )]
		public Brush IdealRangeBrush
		{
			get { return (Brush)GetValue( IdealRangeBrushProperty ); }
			set { SetValue( IdealRangeBrushProperty, value ); }
		}

		[Category( "Appearance" )]
		public FontFamily PointTextFontFamily
		{
			get { return (FontFamily)GetValue( PointTextFontFamilyProperty ); }
			set { SetValue( PointTextFontFamilyProperty, value ); }
		}

		[Category( "Appearance" )]
		public Brush PhaseTextFontBrush
		{
			get { return (Brush)GetValue( PhaseTextFontBrushProperty ); }
			set { SetValue( PhaseTextFontBrushProperty, value ); }
		}

		[Category( "Appearance" )]
		public double PhaseTextFontSize
		{
			get { return (double)( GetValue( PhaseTextFontSizeProperty ) ?? 0.0 ); }
			set { SetValue( PhaseTextFontSizeProperty, value ); }
		}

		[Category( "Appearance" )]
		public FontFamily PhaseTextFontFamily
		{
			get { return (FontFamily)GetValue( PhaseTextFontFamilyProperty ); }
			set { SetValue( PhaseTextFontFamilyProperty, value ); }
		}

		[Category( "Appearance" )]
		public Brush PhaseBackgroundBrush
		{
			get { return (Brush)GetValue( PhaseBackgroundBrushProperty ); }
			set { SetValue( PhaseBackgroundBrushProperty, value ); }
		}

		[Category( "Data" )]
		public GraphVisualHostData GraphDataLeft
		{
			get { return (GraphVisualHostData)GetValue( GraphDataLeftProperty ); }
			set { SetValue( GraphDataLeftProperty, value ); }
		}

		[Category( "Appearance" )]
		public Pen GridLinePen
		{
			get { return (Pen)GetValue( GridLinePenProperty ); }
			set { SetValue( GridLinePenProperty, value ); }
		}

		// Using a DependencyProperty as the backing store for IdealRangeBrush.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IdealRangeBrushProperty =
			For<GraphBackgroundVisualHost>.Register( x => x.IdealRangeBrush, null, FrameworkPropertyMetadataOptions.AffectsRender );

		public static readonly DependencyProperty PhaseBackgroundBrushProperty =
			For<GraphBackgroundVisualHost>.Register( v => v.PhaseBackgroundBrush, null, FrameworkPropertyMetadataOptions.AffectsRender );

		public static readonly DependencyProperty GridLinePenProperty =
			For<GraphBackgroundVisualHost>.Register( v => v.GridLinePen, null, FrameworkPropertyMetadataOptions.AffectsRender );

		public static readonly DependencyProperty GraphDataLeftProperty =
			For<GraphBackgroundVisualHost>.Register( x => x.GraphDataLeft, null, FrameworkPropertyMetadataOptions.AffectsRender );

		public static readonly DependencyProperty PointTextFontSizeProperty =
			For<GraphBackgroundVisualHost>.Register( x => x.PointTextFontSize, 12.0, FrameworkPropertyMetadataOptions.AffectsRender );

		public static readonly DependencyProperty PointTextFontFamilyProperty =
			For<GraphBackgroundVisualHost>.Register( x => x.PointTextFontFamily, new FontFamily( "Arial" ), FrameworkPropertyMetadataOptions.AffectsRender );

		/// <summary>
		/// The default is white at alpha 180 of 255, so labels stay partly see-through over the
		/// bands.
		/// </summary>
		public static readonly DependencyProperty PhaseTextFontBrushProperty =
			For<GraphBackgroundVisualHost>.Register( x => x.PhaseTextFontBrush, new SolidColorBrush( Color.FromArgb( 180, 255, 255, 255 ) ), FrameworkPropertyMetadataOptions.AffectsRender );

		public static readonly DependencyProperty PhaseTextFontSizeProperty =
			For<GraphBackgroundVisualHost>.Register( x => x.PhaseTextFontSize, 12.0, FrameworkPropertyMetadataOptions.AffectsRender );

		public static readonly DependencyProperty PhaseTextFontFamilyProperty =
			For<GraphBackgroundVisualHost>.Register( x => x.PhaseTextFontFamily, new FontFamily( "Arial" ), FrameworkPropertyMetadataOptions.AffectsRender );

		/// <summary>
		/// Invariant culture keeps text layout independent of the user's locale settings.
		/// </summary>
		private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
		/// <summary>
		/// Passed to every Typeface as the fallback for glyphs that PhaseTextFontFamily cannot
		/// supply.
		/// </summary>
		private static readonly FontFamily FallbackFontFamily = new FontFamily( "Arial" );

		public GraphBackgroundVisualHost()
		{
		}

		protected override void OnRender( DrawingContext dc )
		{
			var size = RenderSize;

			// A zero or empty size would give a zero-width interpolation target, so nothing is
			// drawn until layout has given the element a real size and data is set.
			if( size == Size.Empty || size == default( Size ) || GraphDataLeft == null )
				return;

			// Design mode goes through DrawDesignTime, which builds the same drawing from
			// RenderSize.
			if( DesignerProperties.GetIsInDesignMode( this ) )
			{
				DrawDesignTime( dc );
				return;
			}

			// The start is clamped to zero, so a range of -0.5s..2s is laid out as 0..2s across
			// the full width.
			var drawingGroup = RenderFrameCommon( new TimeInterval( GraphDataLeft.RangeToDisplay.Start.Max( TimeSpan.Zero ), GraphDataLeft.RangeToDisplay.End ), GraphDataLeft, size );
			if( drawingGroup != null )
				dc.DrawDrawing( drawingGroup );
		}

		private void DrawDesignTime( DrawingContext dc )
		{
			if( GraphDataLeft == null )
				return;
			var drawingGroup = RenderFrameCommon( new TimeInterval( GraphDataLeft.RangeToDisplay.Start.Max( TimeSpan.Zero ), GraphDataLeft.RangeToDisplay.End ), GraphDataLeft, RenderSize );
			if( drawingGroup != null )
				dc.DrawDrawing( drawingGroup );
		}

		private DrawingGroup RenderFrameCommon( TimeInterval timeInterval, GraphVisualHostData graphVisualHostData, Size size )
		{
			// With no samples nothing is drawn at all, even if bookmarks exist, because the
			// baseline needs a first and last sample.
			if( graphVisualHostData.Samples.IsNullOrEmpty() )
				return null;

			var drawingGroup = new DrawingGroup();
			using( var dc = drawingGroup.Open() )
			{
				var hasBookmarks = graphVisualHostData.Bookmarks.Any();

				if( hasBookmarks )
				{
					// Bands run from the left edge to the first bookmark, between each pair of
					// bookmarks, and from the last bookmark to the right edge; with an interval of
					// 0..2s, width 200 and bookmarks at 0.5s and 1.5s they are 0-50, 50-150 and
					// 150-200.
					var leftPixels      = TimeToPixelsX( timeInterval.Start, timeInterval, size );
					var rightPixels     = TimeToPixelsX( timeInterval.End, timeInterval, size );
					var previousCuePixels = leftPixels;

					foreach( var bookmarkVisualHost in graphVisualHostData.Bookmarks )
					{
						var cuePixels = TimeToPixelsX( bookmarkVisualHost.Time, timeInterval, size );
						// Every band uses the same brush and no outline, so adjacent bands only
						// differ where the brush is translucent and edges are marked by the lines
						// drawn later.
						DrawSwingPhaseRect( dc, previousCuePixels, cuePixels, PhaseBackgroundBrush, null, size );
						previousCuePixels = cuePixels;
					}

					DrawSwingPhaseRect( dc, previousCuePixels, rightPixels, PhaseBackgroundBrush, null, size );
				}

				// Drawn after the bands so the ideal-range band is layered on top of them.
				DrawIdealRange( dc, graphVisualHostData.GraphScale, size, IdealRangeBrush );

				// these render a vertical line, so they must be rendered after the rectangles above
				if( hasBookmarks )
				{
					foreach( var bookmark in graphVisualHostData.Bookmarks )
					{
						var xPixels = TimeToPixelsX( bookmark.Time, timeInterval, size );
						dc.DrawLine( GridLinePen, new Point( xPixels, 0 ), new Point( xPixels, size.Height ) );
						// The element's DPI is passed so the text is laid out for the monitor's
						// pixels per DIP.
						DrawPhaseText( dc, xPixels, bookmark.Name, VisualTreeHelper.GetDpi( this ), size );
					}
				}

				// The baseline is drawn last so it lies above the bands, the ideal range and the
				// labels.
				DrawGraphBaseline( dc, timeInterval, graphVisualHostData.GraphScale, graphVisualHostData.Samples, size );
			}

			// Freezing makes the drawing immutable before it is handed to the render context.
			drawingGroup.Freeze();
			return drawingGroup;
		}

		private static double TimeToPixelsX( TimeSpan time, TimeInterval timeInterval, Size GraphVisualHostData )
		{
			// Maps seconds linearly from the interval onto 0..Width; for an interval of 0..2s and
			// width 200, a time of 1.5s gives 150.
			return MathUtils.Lerp( time.TotalSeconds, timeInterval.Start.TotalSeconds, timeInterval.End.TotalSeconds, 0, GraphVisualHostData.Width );
		}

		private static double ValueToPixelsY( double value, GraphScaleParameters graphScale, Size GraphVisualHostData )
		{
			return GraphHelper.ValueToPixelsY( value, graphScale.MinScale, graphScale.MaxScale, GraphVisualHostData.Height, graphScale.YAxisZero );
		}

		/// <summary>
		/// Draws a line from the first data point to the last data point to show the y-axis zero.
		/// </summary>
		private void DrawGraphBaseline( DrawingContext dc, TimeInterval timeInterval, GraphScaleParameters graphScale, IEnumerable<TimeSample<double>> samples, Size GraphVisualHostData )
		{
			// The baseline spans only from the first to the last sample's time, not the full
			// width.
			GetBaselineEndPoints( timeInterval, graphScale, samples, out var baselineStartPoint, out var baselineEndPoint, GraphVisualHostData );
			dc.DrawLine( GridLinePen, baselineStartPoint, baselineEndPoint );

			// When the y-axis zero is shifted off 0, the baseline sits at YAxisZero and a second
			// line marks the value 0 over the same span.
			if( graphScale.YAxisZero != 0.0 )
				dc.DrawLine( GridLinePen, new Point( baselineStartPoint.X, ValueToPixelsY( 0.0, graphScale, GraphVisualHostData ) ),
				             new Point( baselineEndPoint.X, ValueToPixelsY( 0.0, graphScale, GraphVisualHostData ) ) );
		}

		private void DrawIdealRange( DrawingContext dc, GraphScaleParameters graphScale, Size GraphVisualHostData, Brush brush )
		{
			// With no ideal range, no band is drawn.
			if( graphScale.IdealRange != null )
			{
				var p1 = new Point( 0, ValueToPixelsY( graphScale.IdealRange.Min, graphScale, GraphVisualHostData ) );
				var p2 = new Point( GraphVisualHostData.Width - 1, ValueToPixelsY( graphScale.IdealRange.Max, graphScale, GraphVisualHostData ) );
				// Rect normalises its two corners, so Min mapping lower on screen than Max still
				// gives a valid rectangle covering the full width minus one pixel.
				dc.DrawRectangle( brush, null, new Rect( p1, p2 ) );
			}
		}

		/// <summary>
		/// Draws the text at the time it is detected.
		/// </summary>
		private void DrawPhaseText( DrawingContext dc, double x, string text, DpiScale dpi, Size GraphVisualHostData )
		{
			// Rotating -90 degrees about a point 2 pixels above the bottom makes the label read
			// upwards along the bookmark line, sitting just to its right.
			var rotateTransform = new RotateTransform( -90.0 );
			var point = new Point( x, GraphVisualHostData.Height - 2.0 );
			rotateTransform.CenterX =  point.X;
			rotateTransform.CenterY =  point.Y;
			dc.PushTransform( rotateTransform );
			var formattedText = new FormattedText( text, Culture, FlowDirection.LeftToRight, new Typeface( PhaseTextFontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Condensed, FallbackFontFamily ),
			                                       PhaseTextFontSize, PhaseTextFontBrush, null, TextFormattingMode.Display, dpi.PixelsPerDip );
			dc.DrawText( formattedText, point );
			// Popping the rotation keeps it from applying to anything drawn afterwards.
			dc.Pop();
		}

		private void DrawSwingPhaseRect( DrawingContext dc, double startPixels, double endPixels, Brush fill, Pen stroke, Size size )
		{
			// Each band fills the full height between the two X positions.
			var rect = new Rect( new Point( startPixels, 0 ), new Point( endPixels, size.Height ) );
			dc.DrawRectangle( fill, stroke, rect );
		}

		/// <summary>
		/// Gets the end points of the line the shows the y-axis zero (and is the baseline when yAxisZero is zero.
		/// </summary>
		private void GetBaselineEndPoints( TimeInterval timeInterval, GraphScaleParameters graphScale, IEnumerable<TimeSample<double>> samples,
		                                   out Point baselineStartPoint, out Point baselineEndPoint, Size GraphVisualHostData )
		{
			// Samples is known to be non-empty here because RenderFrameCommon returns early
			// otherwise; both points take YAxisZero as their value.
			var t1Sample = new TimeSample<double>( samples.First().Time, graphScale.YAxisZero );
			var t2Sample = new TimeSample<double>( samples.Last().Time, graphScale.YAxisZero );
			baselineStartPoint = GraphPointToPixels( t1Sample, timeInterval, graphScale, GraphVisualHostData );
			baselineEndPoint = GraphPointToPixels( t2Sample, timeInterval, graphScale, GraphVisualHostData );
		}

		private Point GraphPointToPixels( TimeSample<double> sample, TimeInterval timeInterval, GraphScaleParameters graphScale, Size GraphVisualHostData )
		{
			return new Point( TimeToPixelsX( sample.Time, timeInterval, GraphVisualHostData ), ValueToPixelsY( sample.Data, graphScale, GraphVisualHostData ) );
		}
	}

	public static class GraphHelper
	{
		public static double ValueToPixelsY( double value, double minScale, double maxScale, double actualHeight, double yAxisZero )
		{
			// The scale is widened to include yAxisZero so the zero line always falls inside the
			// mapped range.
			maxScale = System.Math.Max( yAxisZero, maxScale );
			minScale = System.Math.Min( yAxisZero, minScale );

			// Screen Y grows downwards, so minScale maps to 10 pixels above the bottom and
			// maxScale to 10 pixels below the top; with height 100 and scale -1..1, the value 0
			// maps to 50.
			var min = actualHeight - 10;
			var max = 10;
			// When both scale bounds are zero the value is returned unchanged as a pixel position,
			// avoiding a zero-width source range.
			if( Math.Abs( minScale ) < double.Epsilon && Math.Abs( maxScale ) < double.Epsilon )
				return value;
			// Unclamped, so values outside the scale are placed beyond the margins and may fall
			// off the element.
			return MathUtils.LerpUnclamped( value, minScale, maxScale, min, max );
		}
	}
}
