/*
 * Drives a data box that shows rotational torque from the take's SpinKick data vector during
 * playback, as a rotating gauge plus a filled graph over a fixed time window. Reset clears the
 * peak values and the graph. PreparePlayback then computes the peaks, sets the window start
 * (_startTime) and span (_totalDuration), and lays out the phase bars. PlaybackPositionChanged
 * reads those fields on every position update: it rotates one of two fill rectangles, updates the
 * labels, and redraws the graph. The part already played is drawn gray, the rest dark gray, with a
 * dot at the current sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public partial class RotationalForce : BaseDataBox
    {
        /// <summary>
        /// Gauge rotation in degrees at full scale (_maxTorque); angles scale linearly, so 30 Nm
        /// gives 34/60*30 = 17 degrees.
        /// </summary>
        private const double MagicAngle = 34;
        /// <summary>
        /// Graphs whose peak absolute sample stays below this value are not drawn; CreatePath
        /// returns an empty Path instead.
        /// </summary>
        private const double MinimumValue = 10.0;
        /// <summary>
        /// Length of the gauge animation from the previous angle to the new one.
        /// </summary>
        private readonly TimeSpan _animationDuration = TimeSpan.FromMilliseconds(10);
        private readonly SITorque _maxTorque = SITorque.FromNewtonmeters(60);
        private readonly Brush _playedBrush = new SolidColorBrush(Colors.Gray);
        private readonly Brush _silhouetteBrush = new SolidColorBrush(Colors.DarkGray);
        private double _currentAngle;
        private readonly Ellipse _graphIndicator;
        private double _lastAngle;
        private double _peakAbsoluteValue;
        private double _peakForce;
        private TimeSpan _peakForceTiming;
        private double _forceFactor;
        /// <summary>
        /// One shared transform, animated and attached to whichever fill rectangle matches the
        /// torque sign; the other rectangle gets a fresh zero rotation.
        /// </summary>
        readonly RotateTransform _rotateTransform = new RotateTransform(0);
        private TimeSpan _startTime;
        /// <summary>
        /// Fixed right edge of the graph window; the left edge is the take-away phase start, set in
        /// PreparePlayback.
        /// </summary>
        private readonly TimeSpan _endTime = TimeSpan.FromMilliseconds(4000);
        private TimeSpan _totalDuration;

        //Main Constructor
        public RotationalForce()
        {
            InitializeComponent();
            DataBoxType = DataBoxType.RotationalForce;
            // Dot marking the current sample on the graph; top-left alignment lets a
            // TranslateTransform place it in PathGrid coordinates.
            var circle = new Ellipse
            {
                Width = 7,
                Height = 7,
                Fill = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
            _graphIndicator = circle;
        }

        public override Grid ContentPage {
            get { return ContentGrid; }
        }

        public override Grid InfoPage {
            get { return InfoGrid; }
        }

        /// <summary>
        /// Playback is only meaningful when an analysis with a data view exists and its force plate
        /// data is flagged OK.
        /// </summary>
        protected override bool IsDataOK()
        {
            return CurrentTakeAnalysis != null && CurrentTakeAnalysis.DataView != null &&
                   CurrentTakeAnalysis.DataView.IsForcePlateOK;
        }

        public override void PlaybackPositionChanged(TimeSpan timeMilliseconds)
        {
            // Only samples inside the graph window are used, so every index below refers to this
            // interval rather than to the full vector.
            IDataVector dataInterval = CurrentTakeAnalysis.DataView.SpinKick.SpinKick.GetInterval(new TimeInterval(_startTime, _endTime));

            if (dataInterval.Count == 0)
                return;

            int startIndex = dataInterval.GetIndexOfFirstAfter(_startTime);
            int endOfGraphIndex = dataInterval.Count - 1;
            int sampleAtTimeIndex = dataInterval.GetIndexOfFirstAfter(timeMilliseconds);

            // A playback time past the last sample maps to the final sample, so the gauge holds
            // the last value.
            if (sampleAtTimeIndex == -1)
                sampleAtTimeIndex = endOfGraphIndex;
            
            var timedValue = dataInterval[sampleAtTimeIndex];

            // Rejects samples whose unit cannot convert to newton-metres, rather than showing a
            // wrong number.
            if (!SIUnits.IsCompatible(timedValue.Unit, SITorque.Unit))
                throw new Exception("Expected Samples that were possible to convert to Newtonmeters (torque), but got " + timedValue.Unit);

            // The sample value is negated for the gauge. The graph plots the raw, un-negated
            // values.
            var currentTorque = SITorque.FromNewtonmeters(SIUnits.ToNewtonmeter(-timedValue.Value, timedValue.Unit));

            // The graph is rebuilt from scratch on every position change.
            PathGrid.Children.Clear();

            // Torque under 1% of 60 Nm (below 0.6 Nm) counts as zero: both rectangles are reset
            // and the label shows "00". _currentAngle keeps its previous value in this case, so
            // the next animation starts from the last non-zero angle.
            if (Math.Abs((currentTorque.Newtonmeters)/_maxTorque.Newtonmeters) < 0.01) {
                LeftFillRectangle.RenderTransform = new RotateTransform(0);
                RightFillRectangle.RenderTransform = new RotateTransform(0);
                CurrentForceLabel.Content = "00";
                CurrentForceUnitLabel.Content = "Nm";
            } else {

                // A positive (negated) torque rotates the right rectangle by a positive angle and
                // is labelled decelerating.
                if (currentTorque.Newtonmeters > 0) {
                    _currentAngle = MagicAngle/_maxTorque.Newtonmeters*Math.Abs(
                            currentTorque.Newtonmeters
                        );
                    ForceDescriptionLabel.Content = "Decelerating";
                    var animation = new DoubleAnimation {From = _lastAngle, To = _currentAngle, Duration = new Duration(_animationDuration)};
                    _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
                    RightFillRectangle.RenderTransform = _rotateTransform;
                    LeftFillRectangle.RenderTransform = new RotateTransform(0);
                    
                } else {
                    // A negative torque gives a negative angle, e.g. -30 Nm gives -17 degrees,
                    // applied to the left rectangle.
                    _currentAngle = MagicAngle/_maxTorque.Newtonmeters*currentTorque.Newtonmeters;
                    ForceDescriptionLabel.Content = "Accelerating";
                    var animation = new DoubleAnimation {From = _lastAngle, To = _currentAngle, Duration = new Duration(_animationDuration)};
                    _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
                    RightFillRectangle.RenderTransform = new RotateTransform(0);
                    LeftFillRectangle.RenderTransform = _rotateTransform;
                }

                // Shows the rounded magnitude with no decimals: -12.6 rounds to -13 and displays
                // as "13".
                CurrentForceLabel.Content = string.Format("{0:0}",
                                                          Math.Abs(Math.Round(currentTorque.Newtonmeters)));
            }

            // Stored so the next update animates from the angle shown now.
            _lastAngle = _currentAngle;

            //Add Baseline
            PathGrid.Children.Add(CreateBaseline());

            // Covers the not-yet-played part, from the current sample to the last sample in the
            // window.
            var dimmedThoughtPath = CreatePath(dataInterval, sampleAtTimeIndex, dataInterval.Elements.Count - 1, _silhouetteBrush, Brushes.White);
            PathGrid.Children.Add(dimmedThoughtPath);

            // At or before the window start nothing has been played, so only the baseline and the
            // dimmed path are shown.
            if (timeMilliseconds > _startTime) {
                var visiblePath = CreatePath(dataInterval, startIndex, sampleAtTimeIndex, _playedBrush, Brushes.White);
                PathGrid.Children.Add(visiblePath);

                var path = dimmedThoughtPath.Data;
                // Data is null when CreatePath returned an empty Path, for example when the peak
                // is under MinimumValue; then no dot is placed.
                if (path != null) {
                    var segmentCollection = ((PathGeometry)path).Figures[0].Segments;
                    // The dimmed path's first segment is the current sample's point. Subtracting
                    // half the dot size centres the dot on it.
                    var startPoint = ((LineSegment)segmentCollection[0]).Point;

                    _graphIndicator.RenderTransform = new TranslateTransform(startPoint.X - _graphIndicator.ActualWidth/2,
                                                                             startPoint.Y - _graphIndicator.ActualHeight/2);
                    PathGrid.Children.Add(_graphIndicator);
                    
                }
            }
        }

        public override void PreparePlayback()
        {
            DataVector torque = CurrentTakeAnalysis.DataView.SpinKick.SpinKick;


            // The handler redraws the baseline whenever PathGrid is resized.
            PathGrid.SizeChanged += PathGrid_SizeChanged;

            ChangeElementVisibility(Visibility.Visible);

            // The loop stops one element short of the end, so the last sample is never considered
            // for either peak. _peakAbsoluteValue is cleared by Reset, so it does not carry over
            // between takes.
            for (int i = 0; i < (torque.Elements.Count - 1); i++) {
                if (Math.Abs(torque.Elements[i].Value) > _peakAbsoluteValue)
                    _peakAbsoluteValue = Math.Abs(torque.Elements[i].Value);
                
                // Only positive values count toward _peakForce, while _peakAbsoluteValue tracks
                // either sign.
                if (torque.Elements[i].Value > _peakForce) {
                    var preImpactOffset = SettingsModel.Instance.Capture.TakeDurationBeforeImpact;
                    _peakForce = torque.Elements[i].Value;
                    // Timing is relative to impact. For example, a peak sampled at 3100 ms with
                    // 3000 ms of capture before impact shows as 100 ms.
                    _peakForceTiming = torque.Get(i).Time - preImpactOffset;                    
                }
            }

            MaxForceTimingLabel.DescriptionLabel.Content = "Timing";

            MaxForceTimingLabel.DataLabel.Content = _peakForceTiming.TotalMilliseconds + " ms";

            // Peak torque divided by the person's weight, rounded to two decimals; 45 Nm at 75
            // gives 0.6.
            _forceFactor = Math.Round(_peakForce/CurrentTakeAnalysis.PersonWeight, 2);
            ForceFactorInfoLabel.DescriptionLabel.Content = "Force Factor";
            ForceFactorInfoLabel.DataLabel.Content = _forceFactor;

            MaxForceLabel.DescriptionLabel.Content = "Max Force";
            MaxForceLabel.DataLabel.Content = string.Format("{0:0} Nm", _peakForce);

            if (CurrentTakeAnalysis != null) {
                var analysis = CurrentTakeAnalysis;

                _startTime = CurrentTakeAnalysis.TakeAwayPhase.Start;

                // _totalDuration is the graph span that CreatePath uses for x positions, so it
                // must be set before playback positions arrive.
                _totalDuration = _endTime - _startTime;
                double canvasWidth = GraphCanvas.ActualWidth;

                // Phase bars are laid out only when the window has positive length and the canvas
                // has been measured; otherwise their widths and margins are left as they were.
                if (_totalDuration > TimeSpan.Zero && canvasWidth != 0) {
                    var graphDuration = _endTime - _startTime;
                    var ss = analysis.TakeAwayPhase.Duration;
                    var downSwingDuration = analysis.DownSwingPhase.Duration;
                    var followThroughStartTime = analysis.FollowThroughPhase.Start;
                    // Follow-through is drawn from its start to the end of the graph window, not
                    // to the end of the phase.
                    var followThroughDuration = _endTime - followThroughStartTime;

                    //take away occurs from the beginning of the take until downswing
                    var takeAwayInterval = new TimeInterval(analysis.TakeAwayPhase.Start,
                                                            analysis.TakeAwayPhase.Start + ss);
                    var downSwingInterval = new TimeInterval(analysis.DownSwingPhase.Start,
                                                             analysis.DownSwingPhase.Start + downSwingDuration);
                    var followInterval = new TimeInterval(followThroughStartTime,
                                                          followThroughStartTime + followThroughDuration);
                    var graphInterval = new TimeInterval(_startTime, _endTime);

                    // Clamping to the graph window keeps bars from extending outside the canvas.
                    takeAwayInterval.Clamp(graphInterval);
                    downSwingInterval.Clamp(graphInterval);
                    followInterval.Clamp(graphInterval);

                    //We have to transform the time interval to reflect the graph position, not the actual time
                    takeAwayInterval.Slide(-_startTime);
                    downSwingInterval.Slide(-_startTime);
                    followInterval.Slide(-_startTime);

                    ss = takeAwayInterval.Duration;
                    downSwingDuration = downSwingInterval.Duration;
                    followThroughDuration = followInterval.Duration;

                    // Pixel widths are proportional to duration. With a 280 px canvas and a 2800
                    // ms window, the 300 ms downswing is 30 px wide and starts at 160 px.
                    TakeAwayRectangle.Width = canvasWidth*ss.TotalMilliseconds/_totalDuration.TotalMilliseconds;
                    DownSwingRectangle.Width = canvasWidth*downSwingDuration.TotalMilliseconds/_totalDuration.TotalMilliseconds;
                    FollowThruRectangle.Width = canvasWidth * followThroughDuration.TotalMilliseconds / graphDuration.TotalMilliseconds;

                    double takeAwayPosition = canvasWidth * takeAwayInterval.Start.TotalMilliseconds / graphDuration.TotalMilliseconds;
                    double downSwingPosition = canvasWidth * downSwingInterval.Start.TotalMilliseconds / graphDuration.TotalMilliseconds;
                    double followThroughPosition = canvasWidth * followInterval.Start.TotalMilliseconds / graphDuration.TotalMilliseconds;

                    // Each label shares its rectangle's left margin, so it sits above the start of
                    // its phase.
                    TakeAwayLabel.Margin = TakeAwayRectangle.Margin = new Thickness(takeAwayPosition, 0, 0, 0);
                    DownSwingLabel.Margin = DownSwingRectangle.Margin = new Thickness(downSwingPosition, 0, 0, 0);

                    FollowThruRectangle.Margin = FollowThroughLabel.Margin = new Thickness(followThroughPosition, 0, 0, 0);
                }
            } else {
                // Without an analysis, the window starts at 1200 ms and the phase bars and labels
                // are hidden.
                _startTime = TimeSpan.FromMilliseconds(1200);
                TakeAwayRectangle.Width = 0;
                DownSwingRectangle.Width = 0;
                FollowThroughLabel.Width = 0;
                TakeAwayLabel.Visibility = DownSwingLabel.Visibility = FollowThroughLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Adds a freshly built baseline sized to the new PathGrid width.
        /// </summary>
        private void PathGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (CreateBaseline() != null)
                PathGrid.Children.Add(CreateBaseline());
        }
        
        /// <summary>
        /// Clearing the peaks matters because PreparePlayback only raises them, never lowers them.
        /// </summary>
        public override void Reset()
        {
            _peakForceTiming = TimeSpan.Zero;
            _peakForce = 0;
            _peakAbsoluteValue = 0;
            _forceFactor = 0;

            ChangeElementVisibility(Visibility.Hidden);

            RightFillRectangle.RenderTransform = new RotateTransform(0);
            LeftFillRectangle.RenderTransform = new RotateTransform(0);
            PathGrid.Children.Clear();
        }

        private void ChangeElementVisibility(Visibility visibility)
        {
            AccelerateBorder.Visibility = visibility;
            TorqueIndicatorBorder.Visibility = visibility;
            ForceDescriptionLabel.Visibility = visibility;
            CurrentForceLabel.Visibility = visibility;

            ForceFactorInfoLabel.Visibility = visibility;
            MaxForceLabel.Visibility = visibility;
            MaxForceTimingLabel.Visibility = visibility;

            TakeAwayLabel.Visibility = visibility;
            DownSwingLabel.Visibility = visibility;
            FollowThroughLabel.Visibility = visibility;
            TakeAwayRectangle.Visibility = visibility;
            DownSwingRectangle.Visibility = visibility;
            FollowThruRectangle.Visibility = visibility;

            // The max-force marker stays hidden whatever visibility is requested.
            MaxForceMarker.Visibility = Visibility.Hidden;
        }

        private Path CreateBaseline()
        {
            var segments = new List<PathSegment>();
            // One point per horizontal pixel of PathGrid, all at half the canvas height, giving a
            // flat line across the graph.
            for (int x = 0; x < PathGrid.ActualWidth; x++)
                segments.Add(new LineSegment(new Point(x, GraphCanvas.ActualHeight / 2), true));

            var startPoint = new Point();

            // With one point or none, the figure starts at (0,0).
            if (segments.Count > 1)
                startPoint = ((LineSegment)segments[0]).Point;

            var pathFigure = new PathFigure(startPoint, segments, false);
            var fillGeometry = new PathGeometry(new List<PathFigure>() {pathFigure});

            var graphPath = new Path()
            {
                Data = fillGeometry,
                Stroke = _playedBrush,
                Fill = Brushes.DarkGray,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            return graphPath;
        }

        private Path CreatePath(IDataVector spinKickData, int startIndex, int endIndex, Brush fill, Brush stroke)
        {
            if (startIndex > endIndex)
                throw new ArgumentException("startIndex can't be greater than endIndex.");

            // An empty Path means nothing is drawn. This covers a missing or empty vector and a
            // zero-length range such as the last sample alone.
            if (spinKickData == null || spinKickData.Count == 0 || (startIndex == endIndex))
                return new Path();

            if (_peakAbsoluteValue < MinimumValue)
                return new Path();

            var data = spinKickData;
            var canvasCenter = GraphCanvas.ActualHeight / 2.0;

            var segments = new List<PathSegment>();

            double maxValue = 0;

            // The vertical scale uses the larger of the two peaks, so the tallest sample reaches
            // the canvas edge.
            if (_peakForce > _peakAbsoluteValue)
                maxValue = _peakForce;
            else
                maxValue = _peakAbsoluteValue;


            for (int i = startIndex; i <= endIndex; i++) {
                DataInfo sample = data.Elements[i];
                TimeSpan sampleTime =  sample.Time - _startTime;

                // x is the fraction of the window elapsed times the canvas width. With a 1200 ms
                // start, a 2800 ms span and a 280 px width, a sample at 2600 ms lands at 140 px.
                double x = sampleTime.TotalMilliseconds/_totalDuration.TotalMilliseconds*GraphCanvas.ActualWidth;

                // Positive values rise above the centre line. With a 100 px canvas (centre 50), a
                // scale of 40 and a value of 20, y = 50 - 1.25*20 = 25.
                double y = (canvasCenter) - (canvasCenter/maxValue)*sample.Value;
                var segment = new Point(x, y);

                segments.Add(new LineSegment(segment, true));
            }

            // Point is a struct, so changing Y alters only this copy: the figure starts on the
            // centre line below the first sample.
            var zeroPoint = ((LineSegment)segments[0]).Point;
            zeroPoint.Y = canvasCenter;

            Point finalObtainedPoint = ((LineSegment) segments[segments.Count - 1]).Point;

            // A final drop to the centre line means the fill closes against the baseline instead
            // of cutting diagonally back to the start.
            segments.Add(new LineSegment(new Point(finalObtainedPoint.X, canvasCenter), true));

            var pathFigure = new PathFigure(zeroPoint, segments, false);
            var fillGeometry = new PathGeometry(new List<PathFigure>() {pathFigure});

            var graphPath = new Path()
            {
                Data = fillGeometry,
                Stroke = stroke,
                Fill = fill,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            return graphPath;
        }
    }
}
