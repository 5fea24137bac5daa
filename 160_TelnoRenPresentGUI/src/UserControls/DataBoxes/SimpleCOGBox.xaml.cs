/*
 * Draws a centre-of-gravity marker, its recent path, optional stance debug markers and a
 * pressure-sample visual on a canvas scaled to the force plate's dimensions. Positions in metres
 * become pixels by multiplying by canvas ActualWidth or ActualHeight over the plate's width or
 * length, with the plate origin at the canvas top-left. In live mode, LiveStanceUpdated stores the
 * stance and redraws it, and LiveForcePlateDataUpdated moves the marker to the newest COG sample.
 * In playback, Prepare resets first, then PreparePlayback loads the stance, path segments and
 * grid, and each PlaybackPositionChanged recolours the path and moves the marker. LoadCOGPathData
 * sets the shared time window (_startOfCogData to _endOfCogData), which later decides whether the
 * marker is white or grey.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for SimpleCOGBox.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public partial class SimpleCOGBox : BaseLiveDataBox
    {
        private const bool HideCOGPath = false;
        private readonly Ellipse _leftHeelCenter;
        private readonly Ellipse _leftToeCenter;
        private readonly Ellipse _rightHeelCenter;
        private readonly Ellipse _rightToeCenter;

        //_currentStance is the current stance the cog box is using to work out where to display the cog box
        private IStanceInfo _currentStance;
        /// <summary>
        /// End of the COG path window: impact plus one second, set by LoadCOGPathData; until then
        /// both window fields hold TimeSpan.Zero, so the marker counts as in view only at time
        /// zero.
        /// </summary>
        private TimeSpan _endOfCogData;

        /// <summary>
        /// Start of the COG path window: take-away minus half a second.
        /// </summary>
        private TimeSpan _startOfCogData;

        //used to determine if feet are colored
        private bool _feetFaded;
        /// <summary>
        /// Read once at construction, so later changes to the setting are not picked up. When true,
        /// the markers are added to the canvas, the grid is drawn, and pressure samples are drawn
        /// even with pressure mapping off.
        /// </summary>
        private readonly bool _showDebugInfo;
        /// <summary>
        /// Path segments whose time is at or before the playback position use this brush; later
        /// segments use the grey one below.
        /// </summary>
        private readonly Brush _cogPathBeforePointBrush = Brushes.White;
        private readonly Brush _cogPathAfterPointBrush = Brushes.Gray;
        /// <summary>
        /// Crosshair point and lines drawn at the midpoint between the two foot centres.
        /// </summary>
        private readonly Ellipse _stanceCenterPoint;
        private readonly Line _stanceCenterLineY;
        private readonly Line _stanceCenterLineX;
        private readonly Ellipse _leftFootCenter;
        private readonly Ellipse _rightFootCenter;
        private SIDistance2D _currentFpDimenstions;
        /// <summary>
        /// Each path segment paired with the time of its end sample. LoadCOGPathData fills this
        /// list, UpdateCOGPath recolours it and Reset removes it from the canvas.
        /// </summary>
        private readonly List<LineTime> _cogPathLines;
        /// <summary>
        /// Kept so SetGridLines can remove the previous grid from the canvas before drawing a new
        /// one.
        /// </summary>
        private readonly List<Line> _gridLines;
        public SimpleCOGBox()
        {
            InitializeComponent();
            DataBoxType = DataBoxType.COG;
            _showDebugInfo = SettingsModel.Instance.General.ShowDataBoxDebugInfo;
            _gridLines = new List<Line>();
            _cogPathLines = new List<LineTime>();
            // All markers are 4 by 4 pixel ellipses; positioning code subtracts half their actual
            // size so the centre sits on the target point.
            _leftFootCenter = new Ellipse
                                  {
                                      Width = 4,
                                      Height = 4,
                                      Fill = new SolidColorBrush(Colors.LightGray)
                                  };
            _rightFootCenter = new Ellipse
                                   {
                                       Width = 4,
                                       Height = 4,
                                       Fill = new SolidColorBrush(Colors.LightGray)
                                   };

            _leftHeelCenter = new Ellipse
                                 {
                                     Width = 4,
                                     Height = 4,
                                     Fill = new SolidColorBrush(Colors.Navy)
                                 };

            _leftToeCenter = new Ellipse
                                {
                                    Width = 4,
                                    Height = 4,
                                    Fill = new SolidColorBrush(Colors.Red)
                                };
            _rightHeelCenter = new Ellipse
                                  {
                                      Width = 4,
                                      Height = 4,
                                      Fill = new SolidColorBrush(Colors.Blue)

                                  };

            _rightToeCenter = new Ellipse
                                 {
                                     Width = 4,
                                     Height = 4,
                                     Fill = new SolidColorBrush(Colors.Orange)
                                 };

            _stanceCenterPoint = new Ellipse
                                     {
                                         Width = 4,
                                         Height = 4,
                                         Fill = new SolidColorBrush(Colors.HotPink)
                                     };
            _stanceCenterLineY = new Line
                                     {
                                         Stroke = new SolidColorBrush(Colors.HotPink),
                                         StrokeThickness = 1
                                     };
            _stanceCenterLineX = new Line
                                     {
                                         Stroke = new SolidColorBrush(Colors.HotPink),
                                         StrokeThickness = 1
                                     };

            // Markers are only placed in the visual tree when debug info is on. Otherwise the
            // visibility changes made elsewhere affect shapes that are never shown.
            if (_showDebugInfo)
            {
                DrawingCanvas.Children.Add(_leftFootCenter);
                DrawingCanvas.Children.Add(_rightFootCenter);
                DrawingCanvas.Children.Add(_leftHeelCenter);
                DrawingCanvas.Children.Add(_leftToeCenter);
                DrawingCanvas.Children.Add(_rightHeelCenter);
                DrawingCanvas.Children.Add(_rightToeCenter);
                DrawingCanvas.Children.Add(_stanceCenterPoint);
                DrawingCanvas.Children.Add(_stanceCenterLineX);
                DrawingCanvas.Children.Add(_stanceCenterLineY);
            }

            // Calls the checked handler directly, so each new box sets the shared
            // DisplayPressureMapping setting to true, whatever it held before.
            ShowPressureDataCheckboxChecked(null,null);
        }

        /// <summary>
        /// Maps amount in the range 0 to 1 onto a position in the palette and blends the two
        /// neighbouring colours. With 3 colours and amount 0.5, val is 1.0, floor and ceiling are
        /// both 1, and palette[1] is returned unblended. With amount 1.2, val is 2.4, floor 2 and
        /// ceiling 3 both clamp to 2, so out-of-range amounts give the last colour.
        /// </summary>
        private static Brush LerpColor(List<Color> palette, double amount)
        {
            double val = amount * (palette.Count - 1);

            int l = (int)Math.Floor(val);
            int u = (int)Math.Ceiling(val);

            l = MathUtils.Clamp(0, l, palette.Count - 1);
            u = MathUtils.Clamp(0, u, palette.Count - 1);

            if (l == u)
            {
                // Sample falls exactly on this color, no need to lerp.
                return new SolidColorBrush(palette[l]);
            }
            else
            {
                // Sample falls between 2 colors in the palette, lerp.
                double norm = MathUtils.InvLerp(val, l, u);

                Color c = palette[l];
                // Each channel, alpha included, is blended on its own; Convert.ToByte rounds the
                // double to the nearest whole byte value.
                c = Color.FromArgb(Convert.ToByte(MathUtils.Lerp(c.A, palette[u].A, norm)),
                                   Convert.ToByte(MathUtils.Lerp(palette[l].R, palette[u].R, norm)),
                                   Convert.ToByte(MathUtils.Lerp(palette[l].G, palette[u].G, norm)),
                                   Convert.ToByte(MathUtils.Lerp(palette[l].B, palette[u].B, norm)));

                return new SolidColorBrush(c);
            }
        }

        /// <summary>
        /// Gets the content page.
        /// </summary>
        public override Grid ContentPage
        {
            // The grid the base class exposes as this box's content.
            get { return ContentGrid; }
        }

        /// <summary>
        /// Reset runs first so the old path and markers are removed before the new mode draws
        /// anything. Playback then renders the current position at once instead of waiting for the
        /// next position change. Any exception, including the one for an unknown mode, is logged
        /// and not rethrown.
        /// </summary>
        private void Prepare()
        {
            try
            {
                Reset();
                switch (PresentationMode)
                {
                    case (DataBoxPresentationMode.Live):
                        PrepareLive();
                        break;
                    case (DataBoxPresentationMode.Playback):
                        PreparePlayback();
                        PlaybackPositionChanged(CurrentPlaybackPosition);
                        break;
                    default:
                        throw new NotImplementedException(PresentationMode.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Error("COGBox.Prepare(): " + ex);
            }
        }
        /// <summary>
        /// Turns pressure mapping on in the shared settings. In playback it redraws the current
        /// position so the pressure sample appears immediately; in live mode the next
        /// LivePressureDataUpdated draws it.
        /// </summary>
        private void ShowPressureDataCheckboxChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SettingsModel.Instance.General.DisplayPressureMapping = true;
                if (PresentationMode == DataBoxPresentationMode.Playback)
                {
                    PlaybackPositionChanged(CurrentPlaybackPosition);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error showing raw pressure data in COGBox: " + ex);
            }
        }

        /// <summary>
        /// Turns pressure mapping off and clears the visual first. In live mode
        /// LivePressureDataUpdated stops drawing when mapping is off, so the last sample would
        /// otherwise stay on screen unless debug info is on.
        /// </summary>
        private void ShowPressureDataCheckboxUnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SettingsModel.Instance.General.DisplayPressureMapping = false;
                PressureDataVisual.DrawSample(null);
                if (PresentationMode == DataBoxPresentationMode.Playback)
                {
                    PlaybackPositionChanged(CurrentPlaybackPosition);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error hiding raw pressure data in COGBox: " + ex);
            }
        }

        /// <summary>
        /// Returns the box to an empty state: the COG marker and debug markers are collapsed, path
        /// segments are removed, UpdateStance with null takes its no-stance branch, and the
        /// pressure visual is cleared. If reading the plate specs throws, none of this happens and
        /// the error is only logged.
        /// </summary>
        public override void Reset()
        {
            try
            {
                SIDistance2D fpDimensions = GetCurrentFPSpecs().Dimensions;

                COGPoint.Visibility = Visibility.Collapsed;

                _leftFootCenter.Visibility = Visibility.Collapsed;
                _leftToeCenter.Visibility = Visibility.Collapsed;
                _leftHeelCenter.Visibility = Visibility.Collapsed;

                _rightFootCenter.Visibility = Visibility.Collapsed;
                _rightToeCenter.Visibility = Visibility.Collapsed;
                _rightHeelCenter.Visibility = Visibility.Collapsed;

                _stanceCenterLineX.Visibility = Visibility.Collapsed;
                _stanceCenterLineY.Visibility = Visibility.Collapsed;
                _stanceCenterPoint.Visibility = Visibility.Collapsed;

                //Clear the COG Path
                foreach (LineTime line in _cogPathLines)
                {
                    // Shapes must come off the canvas before the list is cleared; otherwise they
                    // would remain drawn with nothing left to remove them later.
                    DrawingCanvas.Children.Remove(line.Shape);
                }
                _cogPathLines.Clear();

                //Feet etc
                UpdateStance(null, fpDimensions);
                PressureDataVisual.DrawSample(null);

                // Cleared last, so a following PlaybackPositionChanged or COG update works with no
                // stance until a new one is supplied.
                _currentStance = null;
            }
            catch (Exception ex)
            {
                Log.Error("COGBox.Reset(): " + ex);
            }
        }
        /// <summary>
        /// With a valid stance, debug markers are shown and positioned, and foot positions and
        /// colours are updated only while pressure mapping is off. With a null or invalid stance,
        /// heel, toe and crosshair markers are collapsed, while the two foot-centre markers keep
        /// their current visibility.
        /// </summary>
        private void UpdateStance(IStanceInfo stance, SIDistance2D fpDimensions)
        {
            //Update Stance Labels
            UpdateStanceLabels(stance);

            // True when the pressure-mapping setting is off, so foot drawing and the pressure map
            // are shown as alternatives.
            bool showRawPressureData = !SettingsModel.Instance.General.DisplayPressureMapping;
            if (stance != null && stance.IsValid)
            {
                //Stance is valid, show feet
                if (_feetFaded)
                {
                    if (showRawPressureData)
                    {
                        ShowFeet();
                    }
                }

                //Turn On Everything related to Debug
                if (_showDebugInfo)
                {
                    _leftFootCenter.Visibility = Visibility.Visible;

                    _leftHeelCenter.Visibility = Visibility.Visible;
                    _leftToeCenter.Visibility = Visibility.Visible;

                    _rightHeelCenter.Visibility = Visibility.Visible;
                    _rightToeCenter.Visibility = Visibility.Visible;
                    _rightFootCenter.Visibility = Visibility.Visible;

                    _stanceCenterLineX.Visibility = Visibility.Visible;
                    _stanceCenterLineY.Visibility = Visibility.Visible;
                    _stanceCenterPoint.Visibility = Visibility.Visible;
                }

                //Update Debug Indicators
                if (_showDebugInfo)
                {
                    // Positions depend on the canvas ActualWidth and ActualHeight; before layout
                    // these are zero and every marker lands at the top-left corner.
                    UpdateStanceCenterIndicators(stance, fpDimensions, DrawingCanvas);
                    UpdateHeelToeIndicators(stance, fpDimensions, DrawingCanvas);
                }

                if (showRawPressureData)
                {
                    //Update Feet 
                    UpdateFootPositions(stance, fpDimensions, DrawingCanvas);

                    //Update Feet Colors
                    UpdateFeetPressureDistributionColors(stance.LeftFoot.FootPressure, stance.RightFoot.FootPressure);
                }
            }
            else
            {
                if (!_feetFaded)
                {
                    HideFeet();
                }

                _leftHeelCenter.Visibility = Visibility.Collapsed;
                _leftToeCenter.Visibility = Visibility.Collapsed;

                _rightHeelCenter.Visibility = Visibility.Collapsed;
                _rightToeCenter.Visibility = Visibility.Collapsed;

                _stanceCenterLineX.Visibility = Visibility.Collapsed;
                _stanceCenterLineY.Visibility = Visibility.Collapsed;
                _stanceCenterPoint.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Midpoint is Left + (Right - Left) / 2; for foot centres at x 0.2 m and 0.6 m it is 0.4
        /// m. Z-index 1 draws the crosshair above default content but below the heel and toe
        /// markers at 5.
        /// </summary>
        private void UpdateStanceCenterIndicators(IStanceInfo stance, SIDistance2D fpDimensions, Canvas parent)
        {
            SIDistance2D fpPos = stance.LeftFoot.Center + (stance.RightFoot.Center - stance.LeftFoot.Center) / 2.0;
            Point p = PositionToPixels(fpPos, fpDimensions, parent);

            Panel.SetZIndex(_stanceCenterLineX, 1);
            Panel.SetZIndex(_stanceCenterLineY, 1);
            Panel.SetZIndex(_stanceCenterPoint, 1);

            Canvas.SetLeft(_stanceCenterPoint, p.X - _stanceCenterPoint.ActualWidth / 2.0);
            Canvas.SetTop(_stanceCenterPoint, p.Y - _stanceCenterPoint.ActualHeight / 2.0);
            //X Axis
            _stanceCenterLineY.X1 = _stanceCenterLineY.X2 = p.X;
            _stanceCenterLineY.Y1 = 0;
            _stanceCenterLineY.Y2 = parent.ActualHeight;
            //Y Axis
            _stanceCenterLineX.X1 = 0;
            _stanceCenterLineX.X2 = parent.ActualWidth;
            _stanceCenterLineX.Y1 = _stanceCenterLineX.Y2 = p.Y;
        }

        private void UpdateStanceLabels(IStanceInfo stance)
        {
        }
        private void ShowFeet()
        {
        }

        private void HideFeet()
        {
        }
        private void UpdateFootPositions(IStanceInfo stance, SIDistance2D fpDimensions, Canvas parent)
        {
        }
        private void UpdateFeetPressureDistributionColors(FootPressure leftFootPressure, FootPressure rightFootPressure)
        {
        }

        /// <summary>
        /// Places heel, toe and foot-centre markers for both feet. The early return means Data and
        /// Center are only read from a valid stance.
        /// </summary>
        private void UpdateHeelToeIndicators(IStanceInfo stance, SIDistance2D fpDimensions, Canvas parent)
        {
            if (stance == null ||
                !stance.IsValid)
            {
                return;
            }

            FootprintUnderlyingData leftToeHeelData = stance.LeftFoot.Data;
            FootprintUnderlyingData rightToeHeelData = stance.RightFoot.Data;

            SetCenteredCanvasPosition(_leftHeelCenter, leftToeHeelData.HeelCenter, fpDimensions, parent);
            SetCenteredCanvasPosition(_leftToeCenter, leftToeHeelData.ToeCenter, fpDimensions, parent);
            SetCenteredCanvasPosition(_leftFootCenter, stance.LeftFoot.Center, fpDimensions, parent);

            SetCenteredCanvasPosition(_rightHeelCenter, rightToeHeelData.HeelCenter, fpDimensions, parent);
            SetCenteredCanvasPosition(_rightToeCenter, rightToeHeelData.ToeCenter, fpDimensions, parent);
            SetCenteredCanvasPosition(_rightFootCenter, stance.RightFoot.Center, fpDimensions, parent);

            //Always draw them on top of other things
            Panel.SetZIndex(_leftHeelCenter, 5);
            Panel.SetZIndex(_leftToeCenter, 5);
            Panel.SetZIndex(_leftFootCenter, 5);

            Panel.SetZIndex(_rightToeCenter, 5);
            Panel.SetZIndex(_rightHeelCenter, 5);
            Panel.SetZIndex(_rightFootCenter, 5);
        }

        /// <summary>
        /// Centres the shape on the point by offsetting half its actual size. Before the shape has
        /// been laid out its ActualWidth and ActualHeight are zero, so its top-left corner sits on
        /// the point instead.
        /// </summary>
        private static void SetCenteredCanvasPosition(Shape shape, SIDistance2D centerPos, SIDistance2D fpDimensions, Canvas parent)
        {
            Point p = PositionToPixels(centerPos, fpDimensions, parent);

            Canvas.SetLeft(shape, p.X - shape.ActualWidth / 2.0);
            Canvas.SetTop(shape, p.Y - shape.ActualHeight / 2.0);
        }

        /// <summary>
        /// Scales X by canvas width over plate width and Y by canvas height over plate length, with
        /// no offset or flip. On a plate 0.8 m wide and a 400 px canvas, x = 0.2 m maps to 100 px.
        /// </summary>
        private static Point PositionToPixels(SIDistance2D fpPos, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            return new Point(WidthToPixels(fpPos.X, fpDimensions, parent), LengthToPixels(fpPos.Y, fpDimensions, parent));
        }

        /// <summary>
        /// Same scaling applied to a size rather than a position, returned as a Point.
        /// </summary>
        private static Point DimensionsToPixels(SIDistance2D dimensions, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            return new Point(WidthToPixels(dimensions.X, fpDimensions, parent), LengthToPixels(dimensions.Y, fpDimensions, parent));
        }

        private static double WidthToPixels(SIDistance width, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            return parent.ActualWidth * (width.Meters / fpDimensions.X.Meters);
        }

        private static double LengthToPixels(SIDistance length, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            return parent.ActualHeight * (length.Meters / fpDimensions.Y.Meters);
        }

        /// <summary>
        /// WPF's Rect(Point, Point) builds the rectangle spanning both corners, so the result is
        /// valid whichever corner has the smaller pixel value.
        /// </summary>
        private static Rect BoundsToPixelRect(SIRectangle rect, SIDistance2D fpDimensions, FrameworkElement parent)
        {
            Point topLeft = PositionToPixels(rect.TopLeft, fpDimensions, parent);
            Point bottomRight = PositionToPixels(rect.BottomRight, fpDimensions, parent);

            var res = new Rect(topLeft, bottomRight);
            return res;
        }

        /// <summary>
        /// Builds the playback COG path as line segments between consecutive samples inside the
        /// time window. X and Y are filtered separately and then paired by index, so the two
        /// vectors must hold samples at the same times for each segment to join a matching X and Y.
        /// </summary>
        private void LoadCOGPathData(SwingAnalysis analysis)
        {
            if (analysis != null &&
                analysis.DataView != null &&
                analysis.DataView.CentreOfGravity != null &&
                analysis.DataView.CentreOfGravity.Count > 0)
            {
                CentreOfGravityView cogData = analysis.DataView.CentreOfGravity;
                DataVector cogX = cogData.COGDistanceX;
                DataVector cogY = cogData.COGDistanceY;

                // For a take-away at 2.0 s and an impact at 3.2 s, the window runs from 1.5 s to
                // 4.2 s.
                _startOfCogData = analysis.KeyPoints.StartOfTakeAway - TimeSpan.FromSeconds(0.5);
                _endOfCogData = analysis.KeyPoints.Impact + TimeSpan.FromSeconds(1.0);

                var cgpX = new DataVector();
                var cgpY = new DataVector();

                // Both window ends are inclusive.
                foreach (DataInfo sample in cogX)
                {
                    if (sample.Time >= _startOfCogData &&
                        sample.Time <= _endOfCogData)
                    {
                        cgpX.Add(sample);
                    }
                }
                foreach (DataInfo sample in cogY)
                {
                    if (sample.Time >= _startOfCogData &&
                        sample.Time <= _endOfCogData)
                    {
                        cgpY.Add(sample);
                    }
                }

                ForcePlateVersion fpVersion = GetCurrentFPSpecs();

                // Starting at 1 pairs each sample with the previous one, so N samples give N - 1
                // segments; zero or one sample draws nothing.
                for (int i = 1; i < cgpX.Count; i++)
                {
                    DataInfo currentPointX = cgpX[i - 1];
                    DataInfo currentPointY = cgpY[i - 1];

                    DataInfo nextPointX = cgpX[i];
                    DataInfo nextPointY = cgpY[i];

                    SIDistance2D fpDimensions = fpVersion.Dimensions;
                    // Canvas size is read for each segment. If the canvas has not been laid out,
                    // the ratio is zero and every segment collapses onto the origin; unlike
                    // UpdateCOGPoint there is no zero check here.
                    var canvasDims = new Point(DrawingCanvas.ActualWidth, DrawingCanvas.ActualHeight);
                    var canvasPixelMetricRatio = new Point(canvasDims.X / fpDimensions.X.Meters,
                                                           canvasDims.Y / fpDimensions.Y.Meters);
                    // COG values are used as metres from the plate origin and scaled directly, the
                    // same mapping UpdateCOGPoint uses, so the marker travels along this path.
                    double currentCanvasPosX = currentPointX.Value * canvasPixelMetricRatio.X;
                    double currentCanvasPosY = currentPointY.Value * canvasPixelMetricRatio.Y;

                    double nextCanvasPosX = nextPointX.Value * canvasPixelMetricRatio.X;
                    double nextCanvasPosY = nextPointY.Value * canvasPixelMetricRatio.Y;

                    var cogLine = new Line
                        {

                            X1 = currentCanvasPosX,
                            Y1 = currentCanvasPosY,
                            X2 = nextCanvasPosX,
                            Y2 = nextCanvasPosY,
                            Opacity = 0.6,
                            Stroke = _cogPathAfterPointBrush,
                            StrokeThickness = 3
                        };
                    var sls = new LineTime
                                  {
                                      Shape = cogLine,
                                      Time = cgpX[i].Time
                                  };

                    _cogPathLines.Add(sls);
                    DrawingCanvas.Children.Add(cogLine);
                }
            }
        }

        /// <summary>
        /// Null samples are ignored; otherwise the sample is drawn only when pressure mapping or
        /// debug info is on.
        /// </summary>
        public override void LivePressureDataUpdated(IPressureSample data)
        {
            if (data == null)
            {
                return;
            }
            if (SettingsModel.Instance.General.DisplayPressureMapping || _showDebugInfo)
            {
                PressureDataVisual.DrawSample(data);
            }
        }
        /// <summary>
        /// The COG update uses _currentStance, which PreparePlayback sets from the pad, not a
        /// stance looked up for this time. The pressure sample drawn is the one nearest in time,
        /// whether valid or not. CurrentTakeAnalysis and its DataView are dereferenced without a
        /// null check.
        /// </summary>
        public override void PlaybackPositionChanged(TimeSpan time)
        {
            ForcePlateVersion fpVersion = GetCurrentFPSpecs();

            if (CurrentTakeAnalysis.DataView.CentreOfGravity != null)
            {
                CentreOfGravityView cog = CurrentTakeAnalysis.DataView.CentreOfGravity;
                UpdateCurrentCOGPosition(_currentStance, fpVersion, cog, time);
            }

            if (CurrentTakeAnalysis.DataView.PressurePad != null)
            {
                UpdateStance(_currentStance, fpVersion.Dimensions);
                if (SettingsModel.Instance.General.DisplayPressureMapping || _showDebugInfo)
                {
                    IStanceInfo stance = GetStance(CurrentTakeAnalysis.DataView.PressurePad, time, false);
                    if (stance != null)
                    {
                        PressureDataVisual.DrawSample(stance.RawData);
                    }
                }
            }
        }
        /// <summary>
        /// Data is usable when an analysis with a data view exists and either the force plate or
        /// the pressure pad data is OK.
        /// </summary>
        protected override bool IsDataOK()
        {
            return (CurrentTakeAnalysis != null) &&
                    (CurrentTakeAnalysis.DataView != null) &&
                    (CurrentTakeAnalysis.DataView.IsForcePlateOK ||
                     CurrentTakeAnalysis.DataView.IsPressurePadOK);
        }

        /// <summary>
        /// Updates the display for the current COG position. Depending on the system state, this could mean updating the current
        /// position, or the latest position.
        /// </summary>
        /// <param name="stance">The stance info.</param>
        /// <param name="fpVersion">The forceplate version.</param>
        /// <param name="cogData">The COG data array.</param>
        /// <param name="currentTimestamp">The current timestamp.</param>
        private void UpdateCurrentCOGPosition(IStanceInfo stance, ForcePlateVersion fpVersion, CentreOfGravityView cogData, TimeSpan currentTimestamp)
        {
            // Path recolouring comes before the marker move; both read the same timestamp.
            UpdateCOGPercentageViews(stance, currentTimestamp, cogData);
            UpdateCOGPath(currentTimestamp);
            UpdateCOGPoint(currentTimestamp, cogData, fpVersion);
        }

        /// <summary>
        /// Only acts while the system is in playback, so live updates leave segment colours alone.
        /// With segment times 1.0, 1.1 and 1.2 s and a timestamp of 1.1 s, the first two turn white
        /// and opaque and the third stays grey at 0.6 opacity.
        /// </summary>
        private void UpdateCOGPath(TimeSpan currentTimestamp)
        {
            if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Playback)
            {
                foreach (LineTime sls in _cogPathLines)
                {
                    if (sls.Time <= currentTimestamp)
                    {
                        sls.Shape.Opacity = 1.0;
                        sls.Shape.Stroke = _cogPathBeforePointBrush;
                    }
                    else
                    {
                        sls.Shape.Opacity = 0.6;
                        sls.Shape.Stroke = _cogPathAfterPointBrush;
                    }
                }
            }

        }

        private void UpdateCOGPoint(TimeSpan currentTimestamp, CentreOfGravityView cogData, ForcePlateVersion fpVersion)
        {
            // In live mode the marker is always white; in playback it is grey outside the window
            // set by LoadCOGPathData.
            bool cogInView = (currentTimestamp >= _startOfCogData && currentTimestamp <= _endOfCogData);
            bool isLive = StateModel.Instance.Workspace.SystemState == SystemStateEnum.Live;

            // The marker is made visible even when there is no X data, in which case it stays at
            // its previous translation.
            COGPoint.Visibility = Visibility.Visible;
            if (cogInView || isLive)
            {
                COGPoint.Fill = Brushes.White;
            }
            else
            {
                COGPoint.Fill = Brushes.Gray;
            }

            if (cogData.COGDistanceX != null &&
                cogData.COGDistanceX.Count > 0)
            {
                DataInfo first = cogData.COGDistanceX.FirstElement;
                // Only the first sample's unit is checked. A non-metre unit throws to the caller
                // instead of drawing at a wrong scale.
                if (first.Unit != SIUnitTypes.Meters)
                {
                    throw new Exception("Unit of type meter was assumed.");
                }

                TimeSpan sampleTimeStampBegin = cogData.COGDistanceX.FirstElement.Time;
                TimeSpan sampleTimeStampEnd = cogData.COGDistanceX.LastElement.Time;

                // Clamps the timestamp to the recorded span so the lookup stays within the data;
                // with samples from 0.0 to 5.0 s, a timestamp of 6.2 s becomes 5.0 s.
                if (currentTimestamp < sampleTimeStampBegin)
                {
                    currentTimestamp = sampleTimeStampBegin;
                }
                if (currentTimestamp > sampleTimeStampEnd)
                {
                    currentTimestamp = sampleTimeStampEnd;
                }

                DataInfo posX = cogData.COGDistanceX.GetFirstAfter(currentTimestamp);
                DataInfo posY = cogData.COGDistanceY.GetFirstAfter(currentTimestamp);

                SIDistance2D fpDimensions = fpVersion.Dimensions;
                var canvasDims = new Point(DrawingCanvas.ActualWidth, DrawingCanvas.ActualHeight);
                var canvasPixelMetricRatio = new Point(canvasDims.X / fpDimensions.X.Meters,
                                                       canvasDims.Y / fpDimensions.Y.Meters);

                // A zero ratio means the canvas has no size yet, so the move is skipped and the
                // previous translation is kept.
                if (canvasPixelMetricRatio.X != 0 &&
                    canvasPixelMetricRatio.Y != 0)
                {
                    // The translation is in pixels, relative to the position the marker has from
                    // its layout.
                    COGPoint.RenderTransform = new TranslateTransform(posX.Value * canvasPixelMetricRatio.X,
                                                                      posY.Value * canvasPixelMetricRatio.Y);
                }
            }
        }

        private void UpdateCOGPercentageViews(IStanceInfo stance, TimeSpan currentTimestamp, CentreOfGravityView cogData)
        {
        }
        /// <summary>
        /// Stores the stance so later COG updates and playback redraws use it, then redraws the
        /// feet and markers.
        /// </summary>
        public override void LiveStanceUpdated(IStanceInfo stance)
        {
            _currentStance = stance;

            ForcePlateVersion fpVersion = GetCurrentFPSpecs();

            UpdateStance(stance, fpVersion.Dimensions);
        }
        public override void LiveForcePlateDataUpdated()
        {

            // The shared live view is read under its SyncRoot, so any writer that takes the same
            // lock cannot change the vectors while they are checked and read.
            lock (AnalysisModel.Instance.LiveForcePlateDataView.SyncRoot)
            {
                // Made visible before the emptiness check, so the marker stays shown at its last
                // position even when this update is skipped.
                COGPoint.Visibility = Visibility.Visible;

                CentreOfGravityView cog = AnalysisModel.Instance.LiveForcePlateDataView.CentreOfGravity;

                //No COG Data, let's exit 
                if (cog == null ||
                    cog.Count == 0 ||

                    cog.COGPercentX.Count == 0 ||

                    cog.LeftFootPercent.Count == 0 ||
                    cog.RightFootPercent.Count == 0 ||

                    cog.ToePercent.Count == 0 ||
                    cog.HeelPercent.Count == 0 ||

                    cog.COGDistanceX.Count == 0||
                    cog.COGDistanceY.Count == 0 ||

                    cog.COGPercentX.Count == 0 ||
                    cog.COGPercentY.Count == 0)
                {
                    return;
                }

                // Live updates place the marker at the time of the newest X sample.
                UpdateCurrentCOGPosition(_currentStance,GetCurrentFPSpecs(),  cog, cog.COGDistanceX.LastElement.Time);
            }
        }

        /// <summary>
        /// Prepares the pressure visual and grid from the current motion-plate specs; the marker is
        /// white, matching the live colour used in UpdateCOGPoint.
        /// </summary>
        public override void PrepareLive()
        {
            MotionPlateVersion mpSpecs = GetCurrentMPSpecs();

            PressureDataVisual.PrepareLive(mpSpecs);
            SetGridLines(mpSpecs, DrawingCanvas);

            COGPoint.Fill = Brushes.White;
        }
        /// <summary>
        /// Stores the given specs through SetLiveMPSpecs before the parameterless overload reads
        /// specs back through GetCurrentMPSpecs.
        /// </summary>
        public void PrepareLive(MotionPlateVersion mp)
        {
            SetLiveMPSpecs(mp);
            PrepareLive();
        }
        /// <summary>
        /// Takes the motion-plate version from the recorded take and the stance from the pressure
        /// pad, then builds the path and grid. Feet are drawn here only while pressure mapping is
        /// off.
        /// </summary>
        public override void PreparePlayback()
        {
            MotionPlateVersion mp = MotionPlateSpecifications.GetFromVersionNumber(CurrentTakeAnalysis.DataView.MotionPlateVersion);

            PressurePadView pp = CurrentTakeAnalysis.DataView.PressurePad;
            PressureDataVisual.PreparePlayback(mp, pp);
            if (pp != null)
            {
                _currentStance = pp.Stance;
            }

            LoadCOGPathData(CurrentTakeAnalysis);
            SetGridLines(GetCurrentMPSpecs(), DrawingCanvas);
            if (SettingsModel.Instance.General.DisplayPressureMapping == false)
            {
                UpdateStance(_currentStance,GetCurrentFPSpecs().Dimensions);
            }
        }
        
        /// <summary>
        /// Draws a debug grid over the pressure pad's sensitive area, one line per cell spacing,
        /// with both bounds inclusive. Pad coordinates are scaled by the force plate's dimensions,
        /// so the grid is placed in plate space. With bounds of 0.1 to 0.5 m and 0.1 m spacing, x
        /// takes 0.1, 0.2, 0.3, 0.4 and 0.5 m.
        /// </summary>
        private void SetGridLines(MotionPlateVersion mpSpecs, Panel parent)
        {
            if (!_showDebugInfo)
            {
                return;
            }

            const double gridThickness = 0.2;
            var color = new SolidColorBrush(Colors.Black);

            PressurePadVersion saSpecs = mpSpecs.PressurePad;
            ForcePlateVersion ForcePlateSpecs = mpSpecs.ForcePlate;

            SIDistance2D spacing = saSpecs.CellSpacing;
            SIDistance xSpacing = spacing.X;
            SIDistance ySpacing = spacing.Y;

            SIDistance xMin = saSpecs.SensitiveBounds.Left;
            SIDistance xMax = saSpecs.SensitiveBounds.Right;

            // The bounds' Top is treated as the larger Y and Bottom as the smaller.
            SIDistance yMax = saSpecs.SensitiveBounds.Top;
            SIDistance yMin = saSpecs.SensitiveBounds.Bottom;

            // The previous grid is removed first, so repeated calls do not stack lines.
            foreach (Line line in _gridLines)
            {
                parent.Children.Remove(line);
            }
            _gridLines.Clear();

            for (SIDistance x = xMin; x <= xMax; x += xSpacing)
            {
                Point topPixels = PositionToPixels(new SIDistance2D(x, yMax), ForcePlateSpecs.Dimensions, parent);
                Point bottomPixels = PositionToPixels(new SIDistance2D(x, yMin), ForcePlateSpecs.Dimensions, parent);

                var line = new Line
                               {
                                   StrokeThickness = gridThickness,
                                   Stroke = color,
                                   X1 = topPixels.X,
                                   X2 = topPixels.X,
                                   Y1 = topPixels.Y,
                                   Y2 = bottomPixels.Y
                               };

                _gridLines.Add(line);
                parent.Children.Add(line);
            }

            for (SIDistance y = yMin; y <= yMax; y += ySpacing)
            {
                Point leftPixels = PositionToPixels(new SIDistance2D(xMin, y),ForcePlateSpecs.Dimensions, parent);
                Point rightPixels = PositionToPixels(new SIDistance2D(xMax, y),ForcePlateSpecs.Dimensions, parent);

                var line = new Line
                               {
                                   StrokeThickness = gridThickness,
                                   Stroke = color,
                                   X1 = leftPixels.X,
                                   X2 = rightPixels.X,
                                   Y1 = leftPixels.Y,
                                   Y2 = leftPixels.Y
                               };

                parent.Children.Add(line);
                _gridLines.Add(line);
            }
        }
        /// <summary>
        /// Linear scan for the stance whose raw-data timestamp is closest to the target, optionally
        /// only valid ones. Ties keep the earlier sample, and null comes back when there are no
        /// samples or none qualify. For samples at 1.00 and 1.02 s and a target of 1.015 s, the
        /// distances are 0.015 and 0.005, so the 1.02 s stance wins.
        /// </summary>
        private static IStanceInfo GetStance(PressurePadView ppData, TimeSpan targetTimeOfStanceSamples, bool onlyValidStances)
        {
            if (ppData == null ||
                ppData.Samples == null)
            {
                return null;
            }

            double closestDist = Double.MaxValue;
            IStanceInfo closestStanceInfo = null;
            foreach (IStanceInfo stance in ppData.Samples)
            {
                if (stance            != null &&
                    stance.RawData    != null)                {
                    if (!onlyValidStances || stance.IsValid)
                    {
                        double dist = Math.Abs((stance.RawData.TimeStamp - targetTimeOfStanceSamples).TotalSeconds);
                        if (dist < closestDist)
                        {
                            closestStanceInfo = stance;
                            closestDist = dist;
                        }
                    }
                }
            }

            return closestStanceInfo;
        }
    }
}
