/*
 * Abstract view model that draws force vector samples as three 3D arrows over a video viewport,
 * after the user calibrates the camera by clicking points on the video. Clicks are collected in
 * _points. When their count reaches the calibration model's required number,
 * ForceVectorCalibrationHelper computes a camera position, a pixels-per-meter scale and an
 * optional arrow start offset, and every change to the list is reported to the calibration model
 * as progress. The same list feeds the marker ellipses shown while calibrating and the completion
 * flag that InitializeVector combines with a derived class's sample streams. Model flags and
 * colors are mirrored into properties and arrow materials, and all subscriptions sit in one
 * CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Visuals;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using MelraLin.MotionCatalyst.DomainModel.ScDesktop;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.Utilities;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ellipse = System.Windows.Shapes.Ellipse;
using PointF = MelraLin.Utils.Types.PointF;

namespace TelnoRen.ViewModel.Analysis.ForceVectors
{
    public abstract class VideoForceVectorVM : ReactiveObject, IVideoForceVectorVM, IDisposable
    {
        private readonly IForceVectorCalibrationModel _calibrationModel;
        private readonly IForceVectorModel _forceVectorModel;
        private readonly ForceVectorIdentifier _identifier;
        /// <summary>
        /// Half the width and height of the element that was last clicked, or restored from a saved
        /// calibration. The default value (0,0) means no origin has been set, which blocks markers
        /// and calibration. It also scales marker size and arrow radius.
        /// </summary>
        private PointF _origin;
        /// <summary>
        /// Calibration clicks in element coordinates. Edits to this list drive calibration,
        /// progress reporting, markers and the completion flag.
        /// </summary>
        private readonly DynamicData.SourceList<PointF> _points = new DynamicData.SourceList<PointF>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly IObservableProperty<ISensorPlateVersionWithDeviceLayout> _sensorPlateVersionWithLayout;
        
        /// <summary>
        /// Offset of the front arrow's start, set only when a calibration result supplies one.
        /// Derived classes pass it to the scaling helpers.
        /// </summary>
        protected Vector3D StartPositionVector;

        private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;
        private readonly ObservableAsPropertyHelper<bool> _showForceVectorsProp;
        private readonly ObservableAsPropertyHelper<bool> _showCoordinateSystemProp;
        private readonly ObservableAsPropertyHelper<bool> _showForcesCombined;
        private readonly ObservableAsPropertyHelper<bool> _showForcesPerFoot;
        private readonly ObservableAsPropertyHelper<bool> _calibrationInProgress;
        private Point3D _cameraPosition;
        /// <summary>
        /// Stays 0 until a calibration succeeds and returns to 0 on reset, so the scaling helpers
        /// collapse every position onto the start vector until then.
        /// </summary>
        private double _pixelsPerMeter = 0f;
        private bool _isDisposed;
        private readonly ReadOnlyObservableCollection<Ellipse> _markers;
        private readonly IObservable<bool> _calibrationCompleteObs;
        private readonly ISchedulers _schedulers;

        public ArrowVisual3D VectorCombined { get; set; }
        public ArrowVisual3D VectorFront { get; set; }
        public ArrowVisual3D VectorBack { get; set; }

        public int CameraHeading { get; set; }
        public int CameraAttitude { get; set; }

        public Point3D CameraPosition
        {
            get => _cameraPosition;
            private set => this.RaiseAndSetIfChanged(ref _cameraPosition, value);
        }

        public bool IsEnabled => _isEnabledProp.Value;
        public bool ShowForceVectors => _showForceVectorsProp.Value;
        public bool ShowCoordinateSystem => _showCoordinateSystemProp.Value;
        public bool ShowForcesCombined => _showForcesCombined.Value;
        public bool ShowForcesPerFoot => _showForcesPerFoot.Value;
        public bool CalibrationInProgress => _calibrationInProgress.Value;
        public DelegateCommand<MouseEventArgs> CalibrationClickCommand => new DelegateCommand<MouseEventArgs>(HandleCalibrationClick);
        public ReadOnlyObservableCollection<Ellipse> Markers => _markers;

        protected VideoForceVectorVM(IForceVectorModel forceVectorModel, IForceVectorCalibrationModel calibrationModel,
            ISystemStateModel systemStateModel, ISchedulers schedulers, ForceVectorIdentifier identifier)
        {
            _calibrationModel = calibrationModel;
            _identifier = identifier;
            _forceVectorModel = forceVectorModel;
            _schedulers = schedulers;

            VectorCombined = CreateDefaultArrow(forceVectorModel.VectorCombinedColor.Value);
            VectorFront = CreateDefaultArrow(forceVectorModel.VectorFrontColor.Value);
            VectorBack = CreateDefaultArrow(forceVectorModel.VectorBackColor.Value);

            _sensorPlateVersionWithLayout = GetSensorPlateVersionWithLayout();
            (CameraHeading, CameraAttitude) = GetHeadingAndAttitude(identifier.CameraAngle);

            // Entering this view model's system state reloads any stored calibration, so the
            // arrows come back without new clicks.
            systemStateModel.SystemStateObservable
                .Where(currentState => currentState == identifier.State)
                .ObserveOn(schedulers.UiDispatcher)
                .Subscribe(_ =>
                {
                    SetCurrentCalibration();
                })
                .AddTo(_subscriptions);

            // If calibration is undone, clear all markers
            calibrationModel.LastCalibrationDeleted
                .Where(deleted => identifier == deleted)
                .Subscribe(_ =>
                {
                    // Clears points and scale but keeps _origin, so new clicks can still produce
                    // markers.
                    ResetCalibration();
                })
                .AddTo(_subscriptions);

            // If calibration changes in setup mode, clear all markers  (without resetting origin point)
            (_identifier.ViewPort == ViewPort.A? calibrationModel.CalibrationProgressViewPortA: calibrationModel.CalibrationProgressViewPortB)
                .Connect().Filter(calibration => calibration.Identifier == identifier && !calibration.CanDelete && calibration.Points.Count > 0)
                .FilterOnObservableCopy(_ =>
                {
                    // Items pass only while the status is not Calibrating. Saved progress with
                    // points therefore resets the view only outside an active calibration run.
                    return calibrationModel.CalibrationStatus
                                           .Select(status => status != CalibrationStatusEnum.Calibrating);
                })
                .ObserveOn(schedulers.UiDispatcher)
                .Subscribe(_ =>
                {
                    ResetCalibration();
                })
                .AddTo(_subscriptions);

            _points.Connect()
                   .ToCollection()
                   .ObserveOn(schedulers.UiDispatcher)
                   .Subscribe(points =>
                   {
                       // A full set of clicks triggers the calibration math. Progress is reported
                       // on every change, including the empty list after a reset, together with
                       // the current origin.
                       if (points.Count == calibrationModel.ClicksNeededForCalibration)
                           HandleCalibration(points.ToList());

                       calibrationModel.UpdateProgress(identifier, points, _origin);

                   })
                   .AddTo(_subscriptions);

            // The filter predicate is replaced each time the status changes, and it passes every
            // point only while the status is Calibrating, so markers show only during calibration.
            // 25 is the binding's reset threshold.
            _points.Connect()
                .Filter(
                    calibrationModel.CalibrationStatus
                        .ObserveOn(schedulers.Default)
                        .Select(status => new Func<bool>(() => status == CalibrationStatusEnum.Calibrating)).Select(v => new Func<PointF, bool>(_ => v()))
                    )
                .ObserveOn(schedulers.UiDispatcher)
                .Transform(TransformToMarker)
                .Bind(out _markers, 25)
                .SubCatchLog()
                .AddTo(_subscriptions);

            // Emits true when the click count equals the required count and false otherwise, but
            // only when that value changes. InitializeVector uses it as a gate that must emit
            // before any sample reaches the selector.
            _calibrationCompleteObs = _points.Connect()
                                             .ObserveOn(schedulers.UiDispatcher)
                                             .ToCollection()
                                             .Select(points => points.Count == _calibrationModel.ClicksNeededForCalibration)
                                             .DistinctUntilChanged();

            _isEnabledProp = forceVectorModel.IsEnabled.ToProperty(this, vm => vm.IsEnabled)
                                             .AddTo(_subscriptions);

            _showForceVectorsProp = forceVectorModel.ShowForceVectors.ToProperty(this, vm => vm.ShowForceVectors)
                                                    .AddTo(_subscriptions);

            // The result is the AND of the three flags: vectors shown, coordinate system shown,
            // and the calibration model set up.
            _showCoordinateSystemProp =
                forceVectorModel.ShowForceVectors.CombineLatest(forceVectorModel.ShowCoordinateSystem, calibrationModel.IsSetUp,
                                                 (showVectors, isSetup, showCoordinateSystem) => showVectors && showCoordinateSystem && isSetup)
                                .ToProperty(this, vm => vm.ShowCoordinateSystem)
                                .AddTo(_subscriptions);

            _showForcesCombined = forceVectorModel.ShowForcesCombined.ToProperty(this, vm => vm.ShowForcesCombined)
                                                  .AddTo(_subscriptions);

            _showForcesPerFoot = forceVectorModel.ShowForcesPerFoot.ToProperty(this, vm => vm.ShowForcesPerFoot)
                                                 .AddTo(_subscriptions);

            // Calibration UI is shown only while the model is calibrating and the camera angle
            // supports calibration.
            _calibrationInProgress =
                calibrationModel.CalibrationStatus
                                .Select(v => v == CalibrationStatusEnum.Calibrating &&
                                             ForceVectorCalibrationHelper.IsCalibrationSupported(identifier.CameraAngle))
                                .ToProperty(this, vm => vm.CalibrationInProgress)
                                .AddTo(_subscriptions);

            forceVectorModel.ArrowSize
                            .Subscribe(ChangeArrowsSize)
                            .AddTo(_subscriptions);

            forceVectorModel.VectorCombinedColor
                            .Subscribe(ChangeVectorCombinedColor)
                            .AddTo(_subscriptions);

            forceVectorModel.VectorBackColor
                            .Subscribe(ChangeVectorBackColor)
                            .AddTo(_subscriptions);

            forceVectorModel.VectorFrontColor
                            .Subscribe(ChangeVectorFrontColor)
                            .AddTo(_subscriptions);
        }

        /// <summary>
        /// Zeroes camera position, scale and arrow ends so the arrows collapse until the next
        /// calibration. _origin and the arrow start positions are not changed.
        /// </summary>
        private void ResetCalibration()
        {
            _points.Edit(points => points.Clear());
            CameraPosition = new Point3D();
            _pixelsPerMeter = 0f;

            VectorCombined.EndPosition = new Point3D();
            VectorBack.EndPosition = new Point3D();
            VectorFront.EndPosition = new Point3D();
        }

        /// <summary>
        /// Picks the sensor plate layout that matches this identifier: per viewport in
        /// ReviewImpact, a single live layout in Live. Any other state throws, which makes the
        /// constructor fail.
        /// </summary>
        private IObservableProperty<ISensorPlateVersionWithDeviceLayout> GetSensorPlateVersionWithLayout()
        {
            switch (_identifier.State)
            {
                case SystemStateEnum.ReviewImpact:
                    return _identifier.ViewPort == ViewPort.A
                        ? _forceVectorModel.SensorPlateVersionWithLayoutA
                        : _forceVectorModel.SensorPlateVersionWithLayoutB;

                case SystemStateEnum.Live:
                    return _forceVectorModel.SensorPlateVersionWithLayoutLive;

                default: throw new NotImplementedException();
            }
        }
        
        private void SetCurrentCalibration()
        {
            var calibration = _calibrationModel.GetCurrent(_identifier);
            // A missing or uncalibrated entry leaves the current clicks as they are.
            if (calibration == null || !calibration.IsCalibrated) return;

            // initialize clicks so calibration doesn't just blow away base calibration
            _origin = calibration.Origin;

            // Clear and AddRange run in one edit, so subscribers see a single change. If the
            // restored count equals the required count, the points subscription recalculates the
            // camera from the saved clicks.
            _points.Edit(points =>
            {
                points.Clear();
                points.AddRange(calibration.Points);
            });
        }

        private Ellipse TransformToMarker(PointF point)
        {
            // Without an origin, the marker size cannot be derived, so the item becomes null in
            // Markers.
            if (_origin == default)
            {
                Log.VM.Error("Cannot handle force vector calibration click when origin/resolution isn't set");
                return null;
            }

            var marker = new Ellipse
            {
                Stroke = Brushes.White,
                Fill = Brushes.LimeGreen
            };

            Canvas.SetLeft(marker, point.X);
            Canvas.SetTop(marker, point.Y);

            // The diameter scales with the element width. For example, a 1000-pixel-wide element
            // gives origin.X 500 and a diameter of 10.
            var radius = _origin.X / 50f;

            //we need the offset as opposed to the position for each marker to be unique so that the layer knows to update the visual tree
            marker.Height = radius;
            marker.Width = radius;
            // The negative left and top margins of half the diameter center the ellipse on the
            // clicked point, not on its corner.
            marker.Margin = new Thickness(-radius / 2, -radius / 2, radius / 2, radius / 2);

            return marker;
        }

        /// <summary>
        /// The radius is the enum's integer value times a factor that follows element width. With
        /// origin.X 720 the factor is 2, so a size whose value is 3 gives radius 6. Before an
        /// origin exists, the factor stays 1.
        /// </summary>
        private void ChangeArrowsSize(ForceVectorArrowSizeEnum size)
        {
            var factor = 1f;
            if (!_origin.IsEmpty)
                factor = _origin.X / 360f;

            VectorBack.Radius = factor * (int) size;
            VectorCombined.Radius = factor * (int) size;
            VectorFront.Radius = factor * (int) size;
        }

        private void ChangeVectorCombinedColor(Color color)
        {
            VectorCombined.Material = GetMaterial(color);
        }

        private void ChangeVectorBackColor(Color color)
        {
            VectorBack.Material = GetMaterial(color);
        }

        private void ChangeVectorFrontColor(Color color)
        {
            VectorFront.Material = GetMaterial(color);
        }

        private static ArrowVisual3D CreateDefaultArrow(Color color)
        {
            var arrow = new ArrowVisual3D();
            // BeginInit and EndInit group the property sets. Start and end are both zero, so the
            // arrow has no length until a sample arrives after calibration.
            arrow.BeginInit();
            arrow.StartPosition = new Point3D();
            arrow.Radius = 2;
            arrow.Material = GetMaterial(color);
            arrow.ArrowAngle = 60;
            arrow.Segments = 30;
            arrow.EndPosition = new Point3D();
            arrow.EndInit();
            return arrow;
        }

        private static DiffuseMaterial GetMaterial(Color color) => new DiffuseMaterial(new SolidColorBrush(color));

        private void HandleCalibrationClick(MouseEventArgs mouseEventArgs)
        {
            var inputElement = (FrameworkElement)mouseEventArgs.Source;
            // The origin is recomputed from the clicked element on every click, so a resized view
            // gets a matching center.
            _origin = new PointF((float)inputElement.ActualWidth / 2, (float)inputElement.ActualHeight / 2);

            _points.Edit(points =>
            {
                // A click after a full set starts a new round: the old points are dropped and this
                // click becomes the first.
                if (points.Count == _calibrationModel.ClicksNeededForCalibration)
                    points.Clear();

                // The position is taken relative to the same element whose size gave the origin.
                var position = mouseEventArgs.GetPosition(inputElement);
                points.Add(new PointF((float)position.X, (float)position.Y));
            });
        }

        private void HandleCalibration(ICollection<PointF> points)
        {
            if (_origin == default)
            {
                Log.VM.Error("Cannot handle force vector calibration when origin/resolution isn't set");
                return;
            }

            // Calibration also needs a plate layout. Without one, the clicks stay in place and the
            // camera is left unchanged.
            if (_sensorPlateVersionWithLayout.Value == null)
            {
                Log.VM.Error("Cannot handle force vector calibration when sensor plate version isn't set");
                return;
            }

            var calibrationResults = ForceVectorCalibrationHelper.CalibrateForceVectors(new CalibrationResultsParams(
                _identifier.CameraAngle,
                _origin,
                _sensorPlateVersionWithLayout.Value,
                points,
                _calibrationModel.ClicksNeededForCalibration));

            CameraPosition = calibrationResults.CameraPosition;
            _pixelsPerMeter = calibrationResults.PixelsPerMeter;
            //reset arrow lengths
            ChangeArrowsSize(_forceVectorModel.ArrowSize.Value);
            HandleStartPosVector(calibrationResults);
        }

        private void HandleStartPosVector(ICalibrationResults results)
        {
            // The front arrow starts at the returned offset and the back arrow at its mirror
            // through the origin. When no offset is returned, both keep their earlier starts and
            // StartPositionVector is left as it was.
            if (results.VectorStartPosition.HasValue)
            {
                VectorFront.StartPosition = (Point3D)results.VectorStartPosition.Value;
                VectorBack.StartPosition = new Point3D() - results.VectorStartPosition.Value;
                StartPositionVector = results.VectorStartPosition.Value;
            }

            VectorCombined.StartPosition = new Point3D();
        }

        /// <summary>
        /// Once the completion flag has emitted at least once, each change in behavior, end
        /// position or center-of-pressure sample calls the selector on the UI thread. The flag's
        /// own value is discarded, so the selector also runs after it turns false.
        /// </summary>
        protected void InitializeVector(IObservableProperty<Point3D> endPosObs, IObservableProperty<CopSample> copObs,
                                        Action<Point3D, CopSample, ForceVectorBehaviorEnum> selector)
        {
            _calibrationCompleteObs.CombineLatest(_forceVectorModel.Behavior, endPosObs, copObs, (_, behaviour, pos, cop) => (behaviour, pos, cop))
                                   .ObserveOn(_schedulers.UiDispatcher)
                                   .Subscribe(v => selector(v.pos, v.cop, v.behaviour))
                                   .AddTo(_subscriptions);
        }

        /// <summary>
        /// Scales the model end point and the center of pressure by _pixelsPerMeter, then adds the
        /// start vector. The center of pressure lies in the X–Z plane, with its Y mapped to Z. For
        /// example, at 500 pixels per meter, end (0, 0.2, 0) and center of pressure (0.1, -0.05)
        /// give (0, 100, 0) + (50, 0, -25) + start.
        /// </summary>
        protected Point3D ScaleAndGetEndPosition(Point3D newEndPos, Length2d cop, Vector3D startPositionVector)
        {
            var scaledEndPos = new Point3D(newEndPos.X * _pixelsPerMeter, newEndPos.Y * _pixelsPerMeter,
                                           newEndPos.Z * _pixelsPerMeter);

            //scale cop position and shift VectorEnd
            var scaledOffset = new Vector3D(cop.X.Value * _pixelsPerMeter, 0, cop.Y.Value * _pixelsPerMeter);

            return scaledEndPos + scaledOffset + startPositionVector;
        }

        /// <summary>
        /// Uses the same center-of-pressure mapping as ScaleAndGetEndPosition, so an arrow's start
        /// and end move together.
        /// </summary>
        protected Point3D ScaleAndGetStartPosition(Length2d cop, Vector3D startPositionVector) =>
            (Point3D)(new Vector3D(cop.X.Value * _pixelsPerMeter, 0, cop.Y.Value * _pixelsPerMeter) + startPositionVector);

        /// <summary>
        /// Maps each supported camera angle to the heading and attitude, in degrees, that the view
        /// uses. An unlisted angle throws during construction.
        /// </summary>
        private static (int Heading, int Attitude) GetHeadingAndAttitude(CameraAngleEnum cameraAngle)
        {
            switch (cameraAngle)
            {
                case CameraAngleEnum.A1:
                    return (0, 0);
                case CameraAngleEnum.A2:
                    return (0,0);
                case CameraAngleEnum.C1:
                    return (90,0);
                case CameraAngleEnum.C2:
                    return (-90,-90);
                case CameraAngleEnum.Sg2:
                    return (0, 0);
                case CameraAngleEnum.Sg2B:
                    return (180, 0);
                case CameraAngleEnum.Overlay:
                    return (0, 0);

                default: 
                    throw new ArgumentOutOfRangeException(nameof(cameraAngle), cameraAngle, "Unknown camera angle found: " + cameraAngle);
            }
        }

        public void Dispose()
        {
            // The flag is set in finally, so a second call returns at once even if disposing
            // threw.
            if (_isDisposed) return;

            try
            {
                _calibrationInProgress.Dispose();
                _showForceVectorsProp.Dispose();
                _showCoordinateSystemProp.Dispose();
                _showForcesPerFoot.Dispose();
                _showForcesCombined.Dispose();
                _isEnabledProp.Dispose();
                _points.Dispose();
                // Disposing the shared container ends every remaining subscription, including
                // those added by InitializeVector.
                _subscriptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
