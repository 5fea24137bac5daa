/*
 * Draws faint horizontal grid lines across the element at a fixed force step, mirrored above and
 * below a zero line at mid-height. Update stores the scale and step and redraws once the element
 * is loaded, while the Loaded and SizeChanged handlers redraw so the lines track the current size.
 * Every redraw replaces the single DrawingVisual that holds all lines and that the two
 * visual-child overrides expose for rendering.
 */
using System.Windows;
using System.Windows.Media;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public class HorizontalGridVisualHost : FrameworkElement
    {
        private readonly VisualCollection _children;
        private readonly SolidColorBrush _gridLineBrush;

        private double _maxAbsForce;
        private double _maxForce;
        private double _minForce;

        private double _forceGridInterval;

        public HorizontalGridVisualHost()
        {
            _gridLineBrush = new SolidColorBrush(Color.FromArgb(25, 255, 255, 255));
            OptimizeBrushRendering(_gridLineBrush);

            _children = new VisualCollection(this);

            Loaded += (sender, e) => Repopulate();
            SizeChanged +=(sender, e) => Repopulate();
        }

        public void Update(double maxAbsForce, double maxForce, double minForce, double forceGridInterval)
        {
            // Rejected input is dropped silently, so the values from the last valid call stay in
            // effect.
            if (forceGridInterval <= 0 || maxForce < minForce)
                return;

            _maxAbsForce = maxAbsForce;
            _maxForce = maxForce;
            _minForce = minForce;
            _forceGridInterval = forceGridInterval;

            if(IsLoaded)
                Repopulate();
        }

        private void Repopulate()
        {
            // Skips drawing until layout gives a real size; the positive-step check also keeps the
            // loop below from never advancing.
            if (ActualWidth == 0 || ActualHeight == 0 || _forceGridInterval <= 0)
                return;

            _children.Clear();

            var gridLinePen = new Pen(_gridLineBrush, 1);

            var cv = new DrawingVisual();
            using (DrawingContext dc = cv.RenderOpen())
            {
                // Example: maxAbs 100 and step 25 give d = 0, 25, 50, 75, 100 and lines at each
                // ±d; d = 0 draws the centre line twice.
                for (double d = 0; d <= _maxAbsForce; d += _forceGridInterval)
                {
                    CreateHorizontalGridLine(dc, gridLinePen, d);
                    CreateHorizontalGridLine(dc, gridLinePen, -d);
                }
            }
            _children.Add(cv);
        }

        private static void OptimizeBrushRendering(Brush brush)
        {
            RenderOptions.SetCachingHint(brush, CachingHint.Cache);
            // A frozen brush cannot be modified, which lets WPF share it across redraws without
            // change tracking.
            brush.Freeze();
        }

        private void CreateHorizontalGridLine(DrawingContext dc, Pen pen, double force)
        {
            var yPixels = RotationalForceToPixelsY(force);
            var startPoint = new Point(0, yPixels);
            var endPoint = new Point(ActualWidth, yPixels);
            dc.DrawLine(pen, startPoint, endPoint);
        }

        private double RotationalForceToPixelsY(double rotForce)
        {
            // Guards the division below; with no range every line collapses onto the top edge.
            if (_maxAbsForce == 0)
                return 0;

            var halfHeight = ActualHeight / 2;
            // Example: height 200, maxAbs 100, force 50 gives 100 - 1 * 50 = 50; force -100 gives
            // 200, the bottom edge.
            return halfHeight - (halfHeight/_maxAbsForce)*rotForce;
        }

        /// <summary>
        /// These two overrides are how WPF finds the drawn visual to render it; without them the
        /// lines would not appear.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _children.Count)
                throw new System.ArgumentOutOfRangeException();

            return _children[index];
        }
    }
}
