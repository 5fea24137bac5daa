/*
 * Draws several evenly spaced copies of a geometry as a WPF Shape. A change to Data or Tolerance
 * flattens the source into pathGeoSrc and then always continues into rebuilding pathGeoDst. A
 * change to Number, Gap or StrokeThickness rebuilds only pathGeoDst from the stored flattened
 * source. Each copy moves every point of every flattened figure sideways by a signed distance, and
 * interior corners are built from the two adjacent edges. DefiningGeometry hands the rebuilt
 * geometry to the Shape base.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;

namespace TelnoRen.Present.MyControls.Drawing
{
    public class ParallelPath : Shape
    {
        /// <summary>
        /// Supplies the new geometry objects and the flattening. Each old geometry is passed to its
        /// CacheAll before it is replaced.
        /// </summary>
        private readonly PathGeometryHelper pathHelper = new PathGeometryHelper();
        /// <summary>
        /// Scratch list that is refilled with each figure's points while the copies are generated.
        /// </summary>
        private readonly List<Point> points = new List<Point>();
        /// <summary>
        /// pathGeoSrc holds the flattened Data, and pathGeoDst holds the offset copies that are
        /// returned as the defining geometry.
        /// </summary>
        private PathGeometry pathGeoSrc;
        private PathGeometry pathGeoDst;

        /// <summary>
        /// Data and Tolerance feed the flattening step, while Number and Gap feed only the copy
        /// step.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            Path.DataProperty.AddOwner(typeof(ParallelPath),
            new FrameworkPropertyMetadata(null, SourcePropertyChanged));
        public static readonly DependencyProperty ToleranceProperty =
            DependencyProperty.Register("Tolerance", typeof(double), typeof(ParallelPath),
            new FrameworkPropertyMetadata(0.25, SourcePropertyChanged), ValidateTolerance);
        public static readonly DependencyProperty NumberProperty =
            DependencyProperty.Register("Number", typeof(int), typeof(ParallelPath),
            new FrameworkPropertyMetadata(2, DestinationPropertyChanged), ValidateNumber);
        public static readonly DependencyProperty GapProperty =
            DependencyProperty.Register("Gap", typeof(double), typeof(ParallelPath),
            new FrameworkPropertyMetadata(2.0, DestinationPropertyChanged), ValidateGap);

        private static void SourcePropertyChanged
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        { ((ParallelPath)obj).SourcePropertyChanged(); }

        private static void DestinationPropertyChanged
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        { ((ParallelPath)obj).DestinationPropertyChanged(); }

        /// <summary>
        /// Flattening must come before regeneration, because DestinationPropertyChanged reads
        /// pathGeoSrc.
        /// </summary>
        private void SourcePropertyChanged()
        {
            pathHelper.CacheAll(pathGeoSrc);
            pathGeoSrc = pathHelper.FlattenGeometry(Data, Tolerance);
            DestinationPropertyChanged();
        }

        private void DestinationPropertyChanged()
        {
            pathHelper.CacheAll(pathGeoDst);
            pathGeoDst = GenerateGeometry(pathGeoSrc);
            // Invalidating measure makes layout pick up the new geometry.
            InvalidateMeasure();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The spacing of the copies depends on StrokeThickness.
            if (e.Property == StrokeThicknessProperty)
                DestinationPropertyChanged();
        }

        /// <summary>
        /// Each validator rejects zero and negative values, so Number is at least 1 and Tolerance
        /// and Gap are strictly positive.
        /// </summary>
        private static bool ValidateTolerance(object value) { return ((double)value > 0); }
        private static bool ValidateNumber(object value) { return ((int)value > 0); }
        private static bool ValidateGap(object value) { return ((double)value > 0); }

        public Geometry Data
        {
            set { SetValue(DataProperty, value); }
            get { return (Geometry)GetValue(DataProperty); }
        }

        public double Tolerance
        {
            set { SetValue(ToleranceProperty, value); }
            get { return (double)GetValue(ToleranceProperty); }
        }

        public int Number
        {
            set { SetValue(NumberProperty, value); }
            get { return (int)GetValue(NumberProperty); }
        }

        public double Gap
        {
            set { SetValue(GapProperty, value); }
            get { return (double)GetValue(GapProperty); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                return pathGeoDst;
            }
        }

        private PathGeometry GenerateGeometry(PathGeometry pathSrc)
        {
            PathGeometry pathDst = pathHelper.GetPathGeometry();

            // With no flattened source, an empty geometry is returned.
            if (pathSrc == null)
                return pathDst;

            for (int i = 0; i < Number; i++)
            {
                // Copies are spaced Gap plus StrokeThickness apart and centred on the source. For
                // Number 3, Gap 2 and StrokeThickness 1, gapWidth is 6 and delta takes the values
                // -3, 0 and 3.
                double gapWidth = (Number - 1) * (Gap + StrokeThickness);
                double delta = i * (Gap + StrokeThickness) - gapWidth / 2;

                foreach (PathFigure pathFigSrc in pathSrc.Figures)
                {
                    // Each source figure becomes one figure with a single polyline segment and
                    // keeps its IsClosed value.
                    pathHelper.DumpFigureToList(points, pathFigSrc);
                    PathFigure pathFigDst = pathHelper.GetPathFigure();
                    PolyLineSegment plsegDst = pathHelper.GetPolyLineSegment();
                    pathFigDst.IsClosed = pathFigSrc.IsClosed;

                    for (int j = 0; j < points.Count; j++)
                    {
                        Point pt = GetParallelPoint(points, j, delta, pathFigSrc.IsClosed);

                        // The first offset point becomes the start point, and the rest go into the
                        // polyline.
                        if (j == 0)
                            pathFigDst.StartPoint = pt;
                        else
                            plsegDst.Points.Add(pt);
                    }
                    pathFigDst.Segments.Add(plsegDst);
                    pathDst.Figures.Add(pathFigDst);
                }
            }
            return pathDst;
        }

        /// <summary>
        /// Returns the point at index moved offset units along the left-hand normal (-y, x) of its
        /// neighbouring edges.
        /// </summary>
        private static Point GetParallelPoint(IList<Point> points, int index, double offset, bool isClosed)
        {
            Point ptPrev = new Point(), ptNext = new Point();

            // For an open figure's first or last point, the missing neighbour stays at (0,0); its
            // normal is computed but not used below.
            if (index != 0)
                ptPrev = points[index - 1];
            else if (isClosed)
                ptPrev = points[points.Count - 1];

            Point ptCurr = points[index];

            if (index < points.Count - 1)
                ptNext = points[index + 1];
            else if (isClosed)
                ptNext = points[0];

            Vector v;

            v = ptCurr - ptPrev;
            v.Normalize();
            Vector vPrevNormal = new Vector(-v.Y, v.X);

            v = ptNext - ptCurr;
            v.Normalize();
            Vector vNextNormal = new Vector(-v.Y, v.X);

            Point pt;

            // An open end has only one edge, so the point is shifted along that edge's normal
            // alone.
            if (index == 0 && !isClosed)
            {
                pt = ptCurr + offset * vNextNormal;
            }
            else if (index == points.Count - 1 && !isClosed)
            {
                pt = ptCurr + offset * vPrevNormal;
            }
            else
            {
                // In every other case, each adjacent edge is shifted along its own normal, and the
                // two shifted lines are combined with Line2D's * operator to give the corner
                // point.
                Line2D linePrev = new Line2D(ptCurr, ptPrev);
                Line2D lineNext = new Line2D(ptCurr, ptNext);

                Line2D lineOffsetPrev = linePrev + offset * vPrevNormal;
                Line2D lineOffsetNext = lineNext + offset * vNextNormal;

                pt = lineOffsetPrev * lineOffsetNext;
            }
            return pt;
        }
    }
}
