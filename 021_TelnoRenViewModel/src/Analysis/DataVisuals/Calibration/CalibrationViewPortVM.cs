/*
 * Turns clicks on one viewport's video image into a camera calibration. Each click goes to the
 * calibration model as a pixel position plus the image centre. The model's progress list for this
 * viewport is filtered to this view's identifier, combined with the overall calibration status,
 * and handled on the UI dispatcher. That progress redraws the green corner markers and, once
 * enough points exist, computes calibration results from the sensor plate layout. Results and the
 * derived camera position are published as observable state, while heading and attitude are fixed
 * at construction from the camera angle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.ForcePlates;
using System.Windows.Media.Media3D;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Analysis.DataVisuals.Calibration;
using MelraLin.Utils.Rx.Observables;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration
{
    public sealed class CalibrationViewPortVM : ReactiveObject, ICalibrationViewPortVM
    {
        private Point3D _cameraPosition;
        private bool _isDisposed;

        private readonly ReadOnlyObservableCollection<Ellipse> _markers;
        private readonly ObservableAsPropertyHelper<bool> _calibrationInProgress;
        /// <summary>
        /// Only UpdateMarkers writes to this list; its changes reach the read-only Markers
        /// collection through the binding set up in the constructor.
        /// </summary>
        private readonly SourceList<Ellipse> _cornerMarkers = new SourceList<Ellipse>();
        private readonly INonBlockingObservable<ISensorPlateVersionWithDeviceLayout> _sensorPlateVersionWithLayout;
        private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
        private readonly ICalibrationModel _calibrationModel;
        /// <summary>
        /// Starts as null, so CalibrationCompleteObs reports false until HandleCalibration
        /// publishes a non-null result.
        /// </summary>
        private readonly ObservableProperty<ICalibrationResults> _calibrationResults = new ObservableProperty<ICalibrationResults>(null);
        private readonly DataVisualViewIdentifier _identifier;
        private readonly DisposableGroup _subscriptions = new DisposableGroup();
        private readonly IPlaybackSensorPlateLayoutModel _playbackSensorPlateLayoutModel;

        public CalibrationViewPortVM(IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel, ICalibrationModel calibrationModel, DataVisualViewIdentifier identifier,
            IPlaybackSensorPlateLayoutModel playbackSensorPlateLayoutModel, ISchedulers schedulers)
        {
            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
            _calibrationModel = calibrationModel ?? throw new ArgumentNullException(nameof(calibrationModel));
            _identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            _playbackSensorPlateLayoutModel = playbackSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(playbackSensorPlateLayoutModel));

            // Computed once from the identifier, so these two properties never change for the
            // lifetime of this instance.
            var (camHeading, camAttitude) = GetHeadingAndAttitude(identifier.CameraAngle);

            CameraHeading = camHeading;
            CameraAttitude = camAttitude;

            // Must run after _identifier and both layout models are assigned, since it reads them.
            // The progress subscription that follows picks the A or B progress list, keeps entries
            // whose identifier equals this view's, and pairs each snapshot with the latest
            // calibration status. Nothing reaches HandleProgress until both sources have emitted.
            _sensorPlateVersionWithLayout = GetSensorPlateVersionWithLayout();

            (_identifier.ViewPort == ViewPortEnum.A ? _calibrationModel.CalibrationProgressViewPortA : _calibrationModel.CalibrationProgressViewPortB)
                .Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .Filter(calibration => calibration.Identifier == identifier)
                .ToCollection()
                .CombineLatest(calibrationModel.CalibrationStatus, (progress, status) => (progress, status))
                .Subscribe(res => HandleProgress(res.progress, res.status))
                .AddTo(_subscriptions);

            // Binding on the UI dispatcher keeps changes to the bound collection on the UI thread,
            // where the Ellipse elements are used.
            _cornerMarkers.Connect().ObserveOn(schedulers.UiDispatcher).Bind(out _markers).SubCatchLog().AddTo(_subscriptions);
            // True only while calibration is not Off and the camera angle is one CalibrationHelper
            // supports, so unsupported angles never show calibration as in progress.
            _calibrationInProgress = _calibrationModel.CalibrationStatus
                .Select(v => v != CalibrationStatusEnum.Off && CalibrationHelper.IsCalibrationSupported(identifier.CameraAngle))
                .ToProperty(this, vm => vm.CalibrationInProgress)
                .AddTo(_subscriptions);
        }

        /// <summary>
        /// Only the first matching entry is used, and an empty list does nothing. Markers are
        /// rebuilt only when the point count differs from the shown count and calibration is not
        /// Off, so turning calibration off leaves the last markers in place. Calibration runs on
        /// every emission whose count equals the required click count, including one caused only by
        /// a status change.
        /// </summary>
        private void HandleProgress(IReadOnlyCollection<ViewCalibrationProgress> progressList, CalibrationStatusEnum calibrationStatus)
        {
            var progress = progressList.FirstOrDefault();
            if (progress == null)
                return;

            if (calibrationStatus != CalibrationStatusEnum.Off && progress.Points.Count != _cornerMarkers.Count)
                UpdateMarkers(progress);

            if (progress.Points.Count == _calibrationModel.ClicksNeededForCalibration)
                HandleCalibration(progress.Points.ToList(), progress.Origin);
        }

        private void UpdateMarkers(ViewCalibrationProgress progress)
        {
            // Markers are built before the edit, so the clear and add happen in one batch and
            // produce a single change.
            var markers = progress.Points.Select(point => TransformToMarker(point, progress.Origin)).ToList();
            _cornerMarkers.Edit(list =>
            {
                list.Clear();
                list.AddRange(markers);
            });
        }

        /// <summary>
        /// Analysis views read the playback layout for their own viewport, and live views read the
        /// active live layout. Any other system state throws, which makes the constructor fail.
        /// </summary>
        private INonBlockingObservable<ISensorPlateVersionWithDeviceLayout> GetSensorPlateVersionWithLayout()
        {
            switch (_identifier.State)
            {
                case SystemStateEnum.ANALYSIS:
                    return _identifier.ViewPort == ViewPortEnum.A
                        ? _playbackSensorPlateLayoutModel.SensorPlateVersionWithLayoutA
                        : _playbackSensorPlateLayoutModel.SensorPlateVersionWithLayoutB;
                case SystemStateEnum.LIVENOSYNC:
                    return _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive;
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Points are in the clicked control's pixel space, and origin is that control's centre. A
        /// default origin means no valid control size was recorded, so the calibration is skipped.
        /// </summary>
        private void HandleCalibration(ICollection<PointF> points, PointF origin)
        {
            if (origin == default)
            {
                Log.VM.Error("Cannot handle view port calibration when origin/resolution isn't set");
                return;
            }

            if (_sensorPlateVersionWithLayout.Latest() == null)
            {
                Log.VM.Warn("Cannot handle view port calibration when sensor plate version isn't set");
                return;
            }

            var calibrationResults = CalibrationHelper.GetCameraCalibration(new CalibrationResultsParams(
                _identifier.CameraAngle, origin, _sensorPlateVersionWithLayout.Latest(), points, _calibrationModel.ClicksNeededForCalibration,
                _identifier.VideoRotation));

            // A null result leaves the previously published results and CameraPosition unchanged.
            if (calibrationResults == null)
                return;

            _calibrationResults.OnNext(calibrationResults);

            CameraPosition = calibrationResults.CameraPosition;
        }

        /// <summary>
        /// Several angles share (0, 0). Only 90L, drone and 180 supine rotate the view, and an
        /// unlisted angle throws.
        /// </summary>
        private static (int camHeading, int camAttitude) GetHeadingAndAttitude(CameraAngleEnum cameraAngle)
        {
            switch (cameraAngle)
            {
                case CameraAngleEnum.ANGLE_0:
                    return (0, 0);
                case CameraAngleEnum.ANGLE_90R:
                    return (0, 0);
                case CameraAngleEnum.ANGLE_90L:
                    return (90, 0);
                case CameraAngleEnum.ANGLE_DRONE:
                    return (-90, -90);
                case CameraAngleEnum.ANGLE_180_PRONE:
                    return (0, 0);
                case CameraAngleEnum.ANGLE_180_SUPINE:
                    return (180, 0);
                case CameraAngleEnum.ANGLE_ANTERIOR_90:
                    return (0, 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(cameraAngle), cameraAngle, "Unknown camera angle found: " + cameraAngle);
            }
        }

        public int CameraHeading { get; }
        public int CameraAttitude { get; }

        public bool CalibrationInProgress => _calibrationInProgress.Value;

        public Point3D CameraPosition
        {
            get { return _cameraPosition; }
            private set { this.RaiseAndSetIfChanged(ref _cameraPosition, value); }
        }

        /// <summary>
        /// Each read creates a new command instance wrapping HandleCalibrationClick.
        /// </summary>
        public DelegateCommand<MouseEventArgs> CalibrationClickCommand => new DelegateCommand<MouseEventArgs>(HandleCalibrationClick);

        public ReadOnlyObservableCollection<Ellipse> Markers => _markers;

        /// <summary>
        /// Each subscriber gets its own projection of the results property.
        /// </summary>
        public IObservable<bool> CalibrationCompleteObs => _calibrationResults.Select(res => res != null);

        public IObservableProperty<ICalibrationResults> CalibrationResults => _calibrationResults;

        /// <summary>
        /// The flag is set in finally, so even if one disposal throws, later calls return at once
        /// and do not repeat the partial teardown.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _calibrationResults.Dispose();
                _cornerMarkers.Dispose();
                _calibrationInProgress.Dispose();
                _subscriptions.Dispose();
            }
            finally { _isDisposed = true; }
        }

        /// <summary>
        /// Expects the event source to be a FrameworkElement. Origin is the centre of that element
        /// in its own coordinates, so a 640 by 480 image gives an origin of (320, 240) and a click
        /// position measured from its top-left corner.
        /// </summary>
        private void HandleCalibrationClick(MouseEventArgs mouseEventArgs)
        {
            var imageControl = (FrameworkElement)mouseEventArgs.Source;

            var origin = new PointF((float)imageControl.ActualWidth / 2, (float)imageControl.ActualHeight / 2);
            var clickedPoint = mouseEventArgs.GetPosition(imageControl);
            var pointClicked = new PointF((float)clickedPoint.X, (float)clickedPoint.Y);

            _calibrationModel.UpdateProgress(_identifier, pointClicked, origin);
        }

        /// <summary>
        /// Diameter scales with the image: an origin X of 320 gives 320 / 50 = 6.4 pixels. Canvas
        /// Left and Top place the ellipse's corner at the point, and the negative half-diameter
        /// left and top margins shift it so its centre sits on the clicked point.
        /// </summary>
        private static Ellipse TransformToMarker(PointF point, PointF origin)
        {
            var ellipse = new Ellipse();

            ellipse.Stroke = Brushes.White;
            ellipse.Fill = Brushes.LimeGreen;

            Canvas.SetLeft(ellipse, point.X);
            Canvas.SetTop(ellipse, point.Y);

            var diameter = origin.X / 50;
            ellipse.Height = diameter;
            ellipse.Width = diameter;
            ellipse.Margin = new System.Windows.Thickness(-diameter / 2d, -diameter / 2d, diameter / 2d, diameter / 2d);

            return ellipse;
        }
    }
}
