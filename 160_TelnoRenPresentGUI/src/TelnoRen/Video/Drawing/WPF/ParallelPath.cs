/*
 * Draws several parallel copies of a geometry as one WPF shape. Data is flattened into polylines
 * with the Tolerance setting and cached as the source. That source is then offset into Number
 * copies, spaced Gap plus StrokeThickness apart and centred on the original line. Changing Data or
 * Tolerance re-flattens the source and rebuilds the copies. Changing Number, Gap or
 * StrokeThickness rebuilds only the copies from the cached source.
 */
using System.Windows;
using System.Windows.Media;
using TelnoRen.Present.GUI.Drawing;
using TelnoRen.Present.MyControls.Drawing;
using System.Windows.Shapes;
using System.Collections.Generic;

namespace TelnoRen.Video.Drawing.WPF
{
    public class ParallelPath : System.Windows.Shapes.Shape
    {
        /// <summary>
        /// Static callback for Data and Tolerance; it forwards to the instance method so the source
        /// is flattened again.
        /// </summary>
        private static void SourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ParallelPath)obj).SourcePropertyChanged();
        }

        /// <summary>
        /// Static callback for Number and Gap; only the copies need rebuilding, so the flattened
        /// source is kept.
        /// </summary>
        private static void DestinationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ParallelPath)obj).DestinationPropertyChanged();
        }

        /// <summary>
        /// Shared by all rebuilds; it supplies new geometry objects and receives the ones being
        /// replaced.
        /// </summary>
        private readonly PathGeometryHelper pathHelper = new PathGeometryHelper();
        /// <summary>
        /// Scratch list that is refilled for each figure in GenerateGeometry, so it holds only the
        /// points of the figure being processed.
        /// </summary>
        private readonly List<Point> points = new List<Point>();
        /// <summary>
        /// Flattened copy of Data; it stays null until Data has been set.
        /// </summary>
        private PathGeometry pathGeoSrc;
        /// <summary>
        /// The geometry actually rendered, returned by DefiningGeometry.
        /// </summary>
        private PathGeometry pathGeoDst;

        private void SourcePropertyChanged()
        {
            // The old source is handed to the helper before the field is overwritten.
            this.pathHelper.CacheAll(this.pathGeoSrc);
            this.pathGeoSrc = this.pathHelper.FlattenGeometry(this.Data, this.Tolerance);
            // The copies depend on the source, so they must be regenerated after every re-flatten.
            this.DestinationPropertyChanged();
        }

        private void DestinationPropertyChanged()
        {
            this.pathHelper.CacheAll(this.pathGeoDst);
            this.pathGeoDst = this.GenerateGeometry(this.pathGeoSrc);

            // Forces a new layout pass so the shape reads the new DefiningGeometry.
            this.InvalidateMeasure();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The spacing of the copies depends on StrokeThickness.
            if (e.Property == StrokeThicknessProperty)
                this.DestinationPropertyChanged();
        }

        /// <summary>
        /// Reuses Path's Data property with its own metadata: the default is null and any change
        /// triggers a re-flatten.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            Path.DataProperty.AddOwner(typeof(ParallelPath), new FrameworkPropertyMetadata(null, SourcePropertyChanged));

        /// <summary>
        /// Must be greater than 0; the dependency property system rejects other values. The default
        /// is 0.25.
        /// </summary>
        public static readonly DependencyProperty ToleranceProperty =
            DependencyProperty.Register(
                "Tolerance", typeof(double), typeof(ParallelPath),
                new FrameworkPropertyMetadata(0.25, SourcePropertyChanged), ValidateTolerance);

        public static readonly DependencyProperty NumberProperty =
            DependencyProperty.Register(
                "Number", typeof(int), typeof(ParallelPath),
                new FrameworkPropertyMetadata(2, DestinationPropertyChanged), ValidateNumber);

        public static readonly DependencyProperty GapProperty =
            DependencyProperty.Register(
                "Gap", typeof(double), typeof(ParallelPath),
                new FrameworkPropertyMetadata(2.0, DestinationPropertyChanged), ValidateGap);

        public Geometry Data
        {
            get { return (Geometry)this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }

        // Flatten tolerance
        public double Tolerance
        {
            get { return (double)this.GetValue(ToleranceProperty); }
            set { this.SetValue(ToleranceProperty, value); }
        }

        public int Number
        {
            get { return (int)this.GetValue(NumberProperty); }
            set { this.SetValue(NumberProperty, value); }
        }

        public double Gap
        {
            get { return (double)this.GetValue(GapProperty); }
            set { this.SetValue(GapProperty, value); }
        }
        protected override Geometry DefiningGeometry
        {
            get { return this.pathGeoDst; }
        }

        /// <summary>
        /// Builds one figure per source figure for each copy, each as a start point plus a single
        /// PolyLineSegment. Example: Number=3, Gap=2 and StrokeThickness=1 give jointLength=6, so
        /// the offsets are -3, 0 and 3. A null source gives an empty geometry.
        /// </summary>
        private PathGeometry GenerateGeometry(PathGeometry pathSrc)
        {
            PathGeometry pathDst = this.pathHelper.GetPathGeometry();

            if (pathSrc == null)
                return pathDst;

            for (int i = 0; i < this.Number; i++)
            {
                double jointLength = (this.Number - 1) * (this.Gap + this.StrokeThickness);
                double offset = i * (this.Gap + this.StrokeThickness) - jointLength / 2;

                foreach (PathFigure pfSrc in pathSrc.Figures)
                {
                    pathHelper.DumpFigureToList(this.points, pfSrc);

                    PathFigure pfDst = this.pathHelper.GetPathFigure();
                    PolyLineSegment plsDst = this.pathHelper.GetPolyLineSegment();

                    pfDst.IsClosed = pfSrc.IsClosed;

                    for (int j = 0; j < this.points.Count; j++)
                    {
                        Point pt = GetParallelPoint(this.points, j, offset, pfSrc.IsClosed);

                        // The first offset point starts the figure, and every later point is
                        // appended to the polyline.
                        if (j == 0)
                            pfDst.StartPoint = pt;
                        else
                            plsDst.Points.Add(pt);
                    }

                    pfDst.Segments.Add(plsDst);
                    pathDst.Figures.Add(pfDst);
                }
            }

            return pathDst;
        }

        /// <summary>
        /// Returns the point at index moved by offset perpendicular to the path, using the normal
        /// (-y, x) of each adjacent segment. For a closed figure the neighbours wrap around, so
        /// index 0 uses the last point as its previous point.
        /// </summary>
        private static Point GetParallelPoint(IList<Point> points, int index, double offset, bool isClosed)
        {
            Point ptPrev = new Point();
            Point ptNext = new Point();

            if (index != 0)
                ptPrev = points[index - 1];
            else if (isClosed)
                ptPrev = points[points.Count - 1];

            Point pt = points[index];

            if (index < points.Count - 1)
                ptNext = points[index + 1];
            else if (isClosed)
                ptNext = points[0];

            Vector vectPrev = pt - ptPrev;
            vectPrev.Normalize();
            Vector vectPrevNml = new Vector(-vectPrev.Y, vectPrev.X);

            Vector vectNext = ptNext - pt;
            vectNext.Normalize();
            Vector vectNextNml = new Vector(-vectNext.Y, vectNext.X);

            Point ptDst;

            // An open figure's end points have only one neighbouring segment, so they move along
            // that segment's normal alone.
            if (index == 0 && !isClosed)
            {
                ptDst = pt + offset * vectNextNml;
            }
            else if (index == points.Count - 1 && !isClosed)
            {
                ptDst = pt + offset * vectPrevNml;
            }
            else
            {
                // Interior points shift both adjacent segments by offset and combine them with
                // Line2D's * operator to get the corner of the copy.
                Line2D l2dPrev = new Line2D(pt, ptPrev);
                Line2D l2dNext = new Line2D(pt, ptNext);

                Line2D l2dPrevPara = l2dPrev + offset * vectPrevNml;
                Line2D l2dNextPara = l2dNext + offset * vectNextNml;

                ptDst = l2dPrevPara * l2dNextPara;
            }

            return ptDst;
        }

        /// <summary>
        /// Tolerance, Number and Gap are all required to be strictly positive.
        /// </summary>
        private static bool ValidateTolerance(object value)
        {
            return (double)value > 0;
        }

        private static bool ValidateNumber(object value)
        {
            return (int)value > 0;
        }

        private static bool ValidateGap(object value)
        {
            return (double)value > 0;
        }
    }
}
