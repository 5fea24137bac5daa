using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TelnoRen.Present.MyControls.Drawing
{
    /// <summary>
    /// A straight line shape given by StartPoint and EndPoint, used for the two legs of an angle.
    /// </summary>
    internal class AngleLine : Shape
    {
        public AngleLine()
        {

        }

        /// <summary>
        /// StartPoint is shared with LineGeometry through AddOwner and defaults to (0,0).
        /// AffectsMeasure makes the shape measure again so the new geometry is picked up.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty =
            LineGeometry.StartPointProperty.AddOwner(typeof(AngleLine), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsMeasure));


        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public static readonly DependencyProperty EndPointProperty =
            LineGeometry.EndPointProperty.AddOwner(typeof(AngleLine), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsMeasure));


        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        /// <summary>
        /// One LineGeometry instance is updated and returned on every read, so callers always get
        /// the same object.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                _linegeo.StartPoint = StartPoint;
                _linegeo.EndPoint = EndPoint;
                return _linegeo;
            }
        }

        private LineGeometry _linegeo = new LineGeometry();

    }
}
