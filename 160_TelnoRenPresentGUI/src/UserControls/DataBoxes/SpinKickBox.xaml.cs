/*
 * Draws the spin-kick data as a ring chart and a two-triangle gauge that follow the playback
 * position. On each position change, PlaybackPositionChanged clears the canvas and gauge through
 * Reset and then redraws both. DrawGraph keeps the first 5000 ms of the data, maps each sample's
 * time to an angle and its value to a radius, and fills the part up to the playhead in black and
 * the rest in dark gray. DrawFeetTorque reads the sample at the same playhead index and reshapes
 * the gauge triangles from its value.
 */
using System.Collections.Generic;
using System.Windows.Media;
using TelnoRen.Model.Common;
using TelnoRen.Model.StanceData;
using System.Windows;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    using System;

    /// <summary>
    /// Interaction logic for SpinKickBox.xaml
    /// </summary>
    public partial class SpinKickBox
    {
        #region Properties (2)

        /// <summary>
        /// Gauge width and signed height, set in DrawFeetTorque from the midline rectangle's width
        /// and the current sample.
        /// </summary>
        private double x;
        private double y;
        /// <summary>
        /// Sample value that maps to the full 40-unit gauge height.
        /// </summary>
        private const double maxSpinkick = 200;

        /// <summary>
        /// Hands the XAML grids to the base data box.
        /// </summary>
        public override System.Windows.Controls.Grid ContentPage {
            get { return ContentGrid; }
        }

        public override System.Windows.Controls.Grid InfoPage
        {
            get { return InfoGrid; }
        }

        #endregion Properties


        #region Constructors (2)

        public SpinKickBox() {
            InitializeComponent();
            DataBoxType = DataBoxType.Spinkick;
        }
        #endregion Constructors

        #region Methods (16)

        // Public Methods (6) 

        public override void Reset() {
            // DrawGraph only adds children, so the old paths must be cleared here or each redraw
            // would stack on the last.
            DrawingCanvas.Children.Clear();
            ClearSpinKickGauge();
            MidLineRectangle.Visibility = Visibility.Hidden;
        }

        private void DrawGraph(IDataVector spinKickData, TimeSpan currentPosition) {
            if (spinKickData == null || spinKickData.Count == 0) {
                return;
            }
            // Keeps only samples from 0 to 5000 ms, so the ring spans the first and last samples
            // of that window.
            spinKickData = StripRedundantData(spinKickData);

            // create the segments
            var endIndex = spinKickData.Count - 1;
            // Samples up to this index count as played; -1 (playhead after every sample) makes the
            // whole ring played.
            var currentIdx = spinKickData.GetIndexOfFirstAfter(currentPosition);
            if (currentIdx == -1) {
                currentIdx = endIndex;
            }
            System.Windows.Media.Brush stroke = new SolidColorBrush(Colors.Black);
            System.Windows.Media.Brush stroke2 = new SolidColorBrush(Colors.DarkGray);
            // Both paths share the sample at currentIdx, so the bands meet without a gap; the
            // black or dark gray brush goes into the fill parameter and dark gray is the outline
            // of both.
            var firstPath = CreateSpinKickPath(spinKickData, 0, currentIdx, stroke, Brushes.DarkGray);
            var secondPath = CreateSpinKickPath(spinKickData, currentIdx, spinKickData.Count - 1, stroke2, Brushes.DarkGray);

            DrawingCanvas.Children.Add(firstPath);
            DrawingCanvas.Children.Add(secondPath);
        }

        #region DrawGraph Helpers

        private System.Windows.Shapes.Path CreateSpinKickPath(IDataVector spinKickData, int startIndex, int endIndex, Brush fill, Brush stroke) {
            if (startIndex > endIndex) {
                throw new ArgumentException("startIndex can't be greater than endIndex.");
            }
            if (startIndex == endIndex) {
                // A single index encloses no area, so an empty Path is returned; the second path
                // becomes this when the playhead is past the last sample.
                return new System.Windows.Shapes.Path();
            }
            var center = new Point(DrawingCanvas.ActualWidth / 2 - 1, DrawingCanvas.ActualHeight / 2);
            // The sweep runs 330° clockwise on screen (y points down) from 105° to 435°, leaving a
            // 30° gap centred on the bottom.
            var startRadian = DegToRad(105.0);
            var endRadian = DegToRad(435.0);

            var firstInfo = spinKickData.FirstElement;
            var startTime = firstInfo.Time;
            // Angles are scaled against the whole vector's time span, not the segment's, so both
            // paths lie on one shared ring.
            var endTime = spinKickData.LastElement.Time;

            var list = new List<PathSegment>();

            for (var i = startIndex; i <= endIndex; i++) {
                var dataInfo = spinKickData[i];
                var childTime = dataInfo.Time;
                // Outer edge: value 100 gives radius 72; value 0 sits on the 55 baseline and
                // negative values dip inside it.
                double positiveRadius = dataInfo.Value * 0.17 + 55;

                // Example: first sample at 0 ms, last at 5000 ms, this one at 2500 ms gives
                // fraction 0.5 and angle 270°, the top of the ring.
                var fraction = GetFraction(startTime.TotalMilliseconds, endTime.TotalMilliseconds, childTime.TotalMilliseconds);
                var explicitFromTopRads = GetLinear(startRadian, endRadian, fraction);
                var point = new Point();
                point.X = positiveRadius * Math.Cos(explicitFromTopRads) + center.X;
                point.Y = positiveRadius * Math.Sin(explicitFromTopRads) + center.Y;
                list.Add(new LineSegment(point, true));
            }

            // Walks back along the 55 baseline so the outer and inner edges join into one closed
            // band.
            for (var i = endIndex; i >= startIndex; i--) {
                var dataInfo = spinKickData[i];
                var childTime = dataInfo.Time;
                const double negativeRadius = 55;

                var fraction = GetFraction(startTime.TotalMilliseconds, endTime.TotalMilliseconds, childTime.TotalMilliseconds);
                var explicitFromTopRads = GetLinear(startRadian, endRadian, fraction);
                var point = new Point();
                point.X = negativeRadius * Math.Cos(explicitFromTopRads) + center.X;
                point.Y = negativeRadius * Math.Sin(explicitFromTopRads) + center.Y;

                list.Add(new LineSegment(point, true));
            }

            // The first outer point becomes the figure's start rather than a line to itself;
            // isClosed true adds the closing edge from the last inner point.
            var startPoint = ((LineSegment)list[0]).Point;
            list.RemoveAt(0);
            var figure = new PathFigure(startPoint, list, true);
            var g = new PathGeometry(new List<PathFigure> { figure });
            var path = new System.Windows.Shapes.Path {Data = g, Stroke = stroke, Fill = fill};
            return path;

        }


        private IDataVector StripRedundantData(IDataVector data) {
            return data.GetInterval(new TimeInterval(SpinKickIntervalStart, SpinKickIntervalEnd));
        }

        private readonly TimeSpan SpinKickIntervalEnd = TimeSpan.FromMilliseconds(5000);
        private readonly TimeSpan SpinKickIntervalStart = TimeSpan.Zero;

        private static double GetLinear(double start, double end, double progress) {
            progress = Math.Max(0, Math.Min(1, progress));
            return (start + (progress * (end - start)));
        }
        private static double GetFraction(double start, double end, double current) {
            return (current - start) / (end - start);
        }
        private static double DegToRad(double degrees) {
            // For example, 105° gives about 1.833 rad.
            return degrees / 360 * 2 * Math.PI;
        }

        #endregion DrawGraph Helpers

        public override void PlaybackPositionChanged(TimeSpan playbackPosition) {
            Reset();
            // DrawGraph works on the trimmed interval, while DrawFeetTorque indexes the full
            // vector.
            DrawGraph(CurrentTakeAnalysis.DataView.SpinKick.SpinKick, playbackPosition);
            DrawFeetTorque(CurrentTakeAnalysis.DataView.SpinKick.SpinKick, playbackPosition);
        }

        public override void PreparePlayback() {
        }

        protected override bool IsDataOK() {
            // Requires an analysis, its data view, and force-plate data flagged as usable.
            return CurrentTakeAnalysis != null && CurrentTakeAnalysis.DataView != null && CurrentTakeAnalysis.DataView.IsForcePlateOK;
        }

        private void DrawFeetTorque(IDataVector kick, TimeSpan position) {
            var endIndex = kick.Count - 1;
            var currentIdx = kick.GetIndexOfFirstAfter(position);
            if (currentIdx == -1) {
                currentIdx = endIndex;
            }
            var dataInfo = kick.Elements[currentIdx];
            MidLineRectangle.Visibility = Visibility.Visible;
            x = MidLineRectangle.ActualWidth;
            // Example: value 100 gives y = 40 * 100 / 200 = 20; value -200 gives -40.
            y = 40 * (dataInfo.Value / maxSpinkick);

            // Dividing by maxSpinkick again makes this test |y| < 10, that is |value| < 50.
            if (Math.Abs(y) / maxSpinkick < .05) {
                ClearSpinKickGauge();
            }

            // A negative value keeps the left apex at (0, y) unmirrored and flips the right half
            // with ScaleTransform(1, -1); the y > 0 branch negates y and swaps which half is
            // flipped, so the halves always point opposite ways and swap with the sign.
            if (y < 0) {
                LeftPoint2.Point = new Point(0, 0);
                LeftPoint3.Point = new Point(x / 2, 0);
                LeftPoint4.Point = new Point(0, y);
                LeftSpinKick.RenderTransform = new ScaleTransform(1, 1);

                RightPoint1.Point = new Point(x / 2, 0);
                RightPoint2.Point = new Point(x, 0);
                RightPoint3.Point = new Point(x, y);
                RightPoint4.Point = new Point(x / 2, 0);
                RightSpinKick.RenderTransform = new ScaleTransform(1, -1);
            }
            if (y > 0) {

                LeftPoint2.Point = new Point(0, 0);
                LeftPoint3.Point = new Point(x / 2, 0);
                LeftPoint4.Point = new Point(0, -y);
                LeftSpinKick.RenderTransform = new ScaleTransform(1, -1);

                RightPoint1.Point = new Point(x / 2, 0);
                RightPoint2.Point = new Point(x, 0);
                RightPoint3.Point = new Point(x, -y);
                RightPoint4.Point = new Point(x / 2, 0);
                RightSpinKick.RenderTransform = new ScaleTransform(1, 1);
            }
        }

        private void ClearSpinKickGauge() {
            // Collapsing every point to the origin leaves both triangles with zero area.
            LeftPoint2.Point = new Point(0, 0);
            LeftPoint3.Point = new Point(0, 0);
            LeftPoint4.Point = new Point(0, 0);

            RightPoint1.Point = new Point(0, 0);
            RightPoint2.Point = new Point(0, 0);
            RightPoint3.Point = new Point(0, 0);
            RightPoint4.Point = new Point(0, 0);
        }

        public bool Init { get; set; }

        #endregion Methods

    }
}
