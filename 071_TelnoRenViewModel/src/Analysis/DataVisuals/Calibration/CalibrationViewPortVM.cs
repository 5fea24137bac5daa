/*
 * The view model turns mouse clicks on a viewport into calibration points, shows them as markers,
 * and produces a camera calibration once enough clicks exist. Each click goes to the calibration
 * model through UpdateProgress. The model's progress list for viewport A or B is filtered to this
 * identifier, combined with the calibration status, and handled on the UI dispatcher.
 * HandleProgress rebuilds the markers when the point count changes, and calls HandleCalibration
 * when the count equals ClicksNeededForCalibration; that call publishes the results and sets
 * CameraPosition. A dispose flag, checked in both handlers, makes notifications that arrive after
 * Dispose return early.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.DomainModel.Video;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using ICalibrationResults = TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration.ICalibrationResults;
using SystemStateEnum = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;

public sealed class CalibrationViewPortVM : ReactiveObject, ICalibrationViewPortVM
{
    /// <summary>
    /// Editable source of the markers; the constructor binds it into _markers on the UI dispatcher,
    /// so the view sees changes only through that read-only mirror.
    /// </summary>
    private readonly SourceList<CalibrationMarker> _cornerMarkers = new();
    private readonly ObservableAsPropertyHelper<bool> _calibrationInProgress;
    private readonly ReadOnlyObservableCollection<CalibrationMarker> _markers;
    /// <summary>
    /// Starts as null, and CalibrationCompleteObs reports completion only once a non-null result
    /// has been pushed.
    /// </summary>
    private readonly ObservableProperty<ICalibrationResults?> _calibrationResults = new(null);
    private readonly INonBlockingObservable<ISensorPlateVersionWithDeviceLayout?> _sensorPlateVersionWithLayout;
    private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
    private readonly ICalibrationModel _calibrationModel;
    private readonly DataVisualViewIdentifier _identifier;
    private readonly IPlaybackSensorPlateLayoutModel _playbackSensorPlateLayoutModel;
    private readonly DisposableGroup _subscriptions = new();
    private Vector3 _cameraPosition;
    /// <summary>
    /// 0 while the view model is live and 1 after Dispose. It is written with Interlocked.Exchange
    /// and read with Volatile.Read so that handlers running on other threads see the change.
    /// </summary>
    private int _disposeState = 0;

    public CalibrationViewPortVM(IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        ICalibrationModel calibrationModel,
        DataVisualViewIdentifier identifier, IPlaybackSensorPlateLayoutModel playbackSensorPlateLayoutModel,
        ISchedulers schedulers)
    {
        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ??
                                           throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
        _calibrationModel = calibrationModel ?? throw new ArgumentNullException($"{nameof(calibrationModel)}");
        _identifier = identifier ?? throw new ArgumentNullException($"{nameof(identifier)}");
        _playbackSensorPlateLayoutModel = playbackSensorPlateLayoutModel ??
                                          throw new ArgumentNullException($"{nameof(playbackSensorPlateLayoutModel)}");

        // Heading and attitude are fixed from the camera angle for the whole life of the view
        // model; an unknown angle throws ArgumentOutOfRangeException here.
        var (cameraHeading, cameraAttitude) = GetHeadingAndAttitude(identifier.CameraAngle);
        CameraHeading = cameraHeading;
        CameraAttitude = cameraAttitude;

        // This must run after _identifier is assigned, because the selection reads its State and
        // ViewPort; any state other than Playback or Capture throws NotSupportedException.
        _sensorPlateVersionWithLayout = GetSensorPlateVersionWithLayout();

        // i'm doing the following subscriptions manually because DynamicData does not retain the order of
        // points which is incredibly important for calculating the correct calibration. Issue can be reproduced
        // by moving the correct points around a lot and seeing if the calibration ends up finishing with all
        // correct points.

        ((identifier.ViewPort == ViewPort.A
                ? calibrationModel.CalibrationProgressViewPortA
                : calibrationModel.CalibrationProgressViewPortB)
            .Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Filter(calibration => calibration.Identifier == identifier)
            .ToCollection()
            .CombineLatest(calibrationModel.CalibrationStatus, (progress, status) => (progress, status)))
            .Subscribe(res => HandleProgress(res.progress, res.status))
            .AddTo(_subscriptions);

        _cornerMarkers.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _markers)
            .SubCatchLog()
            .AddTo(_subscriptions);

        // True only while the status is past NotStarted and the helper reports that this camera
        // angle supports calibration.
        _calibrationInProgress = calibrationModel.CalibrationStatus
            .Select(v => v != CalibrationStatusEnum.NotStarted && CalibrationHelper.IsCalibrationSupported(identifier.CameraAngle))
            .ToProperty(this, vm => vm.CalibrationInProgress)
            .AddTo(_subscriptions);
    }

    public int CameraHeading { get; }

    public int CameraAttitude { get; }

    public bool CalibrationInProgress => _calibrationInProgress.Value;

    public Vector3 CameraPosition
    {
        get => _cameraPosition;
        private set => this.RaiseAndSetIfChanged(ref _cameraPosition, value);
    }

    /// <summary>
    /// Each read of this property builds a new ReactiveCommand.
    /// </summary>
    public ICommand CalibrationClickCommand => ReactiveCommand.Create<MouseEventArgs>(HandleCalibrationClick);

    public ReadOnlyObservableCollection<CalibrationMarker> Markers => _markers;

    public IObservable<bool> CalibrationCompleteObs => _calibrationResults.Select(res => res != null);

    public IObservableProperty<ICalibrationResults?> CalibrationResults => _calibrationResults;

    private void HandleProgress(IReadOnlyCollection<ViewCalibrationProgress> progressList,
        CalibrationStatusEnum calibrationStatus)
    {
        if (Volatile.Read(ref _disposeState) == 1) return;

        // Only the first matching progress entry is used; an empty collection ends handling here.
        var progress = progressList.FirstOrDefault();

        if (progress == null) return;

        // Markers are rebuilt only on a count mismatch: for example, 3 points against 2 markers
        // replaces the whole list. Nothing is drawn while the status is still NotStarted.
        if (calibrationStatus != CalibrationStatusEnum.NotStarted && progress.Points.Count != _cornerMarkers.Count)
        {
            UpdateMarkers(progress);
        }

        // The check is for equality, so a point count above ClicksNeededForCalibration does not
        // start a calibration.
        if (progress.Points.Count == _calibrationModel.ClicksNeededForCalibration)
        {
            HandleCalibration(progress.Points.ToList(), progress.Origin);
        }
    }

    void UpdateMarkers(ViewCalibrationProgress progress)
    {
        List<CalibrationMarker> markers = progress.Points
            .Select(point => TransformToMarker(point, progress.Origin))
            .ToList();

        // Clearing and re-adding inside one Edit sends a single change set, which keeps the
        // markers in the same order as Points.
        _cornerMarkers.Edit(list =>
        {
            list.Clear();
            list.AddRange(markers);
        });
    }

    private INonBlockingObservable<ISensorPlateVersionWithDeviceLayout?> GetSensorPlateVersionWithLayout()
    {
        switch (_identifier.State)
        {
            case SystemStateEnum.Playback:
                if (_identifier.ViewPort == ViewPort.A)
                {
                    return _playbackSensorPlateLayoutModel.SensorPlateVersionWithLayoutA;
                }
                else
                {
                    return _playbackSensorPlateLayoutModel.SensorPlateVersionWithLayoutB;
                }

            case SystemStateEnum.Capture:
                return _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive;

            default:
                throw new NotSupportedException($"Unsupported system state: {_identifier.State}");
        }
    }

    private void HandleCalibration(ICollection<PointF> points, PointF origin)
    {
        if (Volatile.Read(ref _disposeState) == 1) return;

        // The origin is half the clicked element's size, so a zero origin means the element had no
        // measured size when the click was made.
        if (origin == new PointF())
        {
            Log.VM.Error("Cannot handle view port calibration when origin/resolution isn't set");
            return;
        }

        // Without a sensor plate layout there is nothing to calibrate against, so the points stay
        // pending until a later progress update.
        if (_sensorPlateVersionWithLayout.Latest() == null)
        {
            Log.VM.Warn("Cannot handle view port calibration when sensor plate version isn't set");
            return;
        }

        var results = CalibrationHelper.GetCameraCalibration(
            new CalibrationResultsParams(
            _identifier.CameraAngle,
            origin,
            _sensorPlateVersionWithLayout.Latest()!,
            points,
            _calibrationModel.ClicksNeededForCalibration,
            _identifier.VideoRotation)
        );

        // A null result means the helper produced no calibration; nothing is published and
        // CameraPosition keeps its old value.
        if (results == null)
        {
            return;
        }

        // Pushing into a disposed property throws ObjectDisposedException. The filter swallows it
        // only when the dispose flag is set, so the same exception on a live instance still
        // propagates.
        try
        {
            _calibrationResults.OnNext(results);
        }
        catch (ObjectDisposedException ex) when (Volatile.Read(ref _disposeState) == 1)
        {
            // During camera switching / stop reset, a late calibration observable may still fire
            // after this view port has been disposed. Dropping the result is safe because disposal
            // only happens at end of life or when the old VM is being replaced.
            Log.VM.Debug(ex, "Calibration results were dropped because the view port was disposed");
            return;
        }

        // CameraPosition changes only after the results were published without error.
        CameraPosition = results.CameraPosition;
    }

    private static (int heading, int attitude) GetHeadingAndAttitude(CameraAngleEnum cameraAngle)
    {
        switch (cameraAngle)
        {
            case CameraAngleEnum.FaceOn:
                return (0, 0);
            case CameraAngleEnum.FaceOnRight:
                return (0, 0);
            case CameraAngleEnum.FaceOnLeft:
                return (90, 0);
            case CameraAngleEnum.TopDown:
                // TopDown is the only angle here with a non-zero attitude.
                return (-90, -90);
            case CameraAngleEnum.Left3dRear:
                return (0, 0);
            case CameraAngleEnum.Right3dRear:
                return (180, 0);
            case CameraAngleEnum.Rear:
                return (0, 0);
            default:
                throw new ArgumentOutOfRangeException(nameof(cameraAngle), cameraAngle,
                    $@"Unknown camera angle found: {cameraAngle}");
        }
    }

    public void Dispose()
    {
        // The exchange makes a second Dispose call a no-op and marks the handlers to stop.
        if (Interlocked.Exchange(ref _disposeState, 1) == 1) return;

        // Subscriptions are disposed first, so no further progress can reach the result property
        // or the marker list after they are disposed.
        _subscriptions.Dispose();
        _calibrationResults.Dispose();
        _cornerMarkers.Dispose();
        _calibrationInProgress.Dispose();
    }

    private void HandleCalibrationClick(MouseEventArgs mouseEventArgs)
    {
        var source = (FrameworkElement)mouseEventArgs.Source;
        // The origin is the centre of the clicked element: an 800×600 element gives (400, 300).
        var origin = new PointF((float)source.ActualWidth / 2, (float)source.ActualHeight / 2);

        // The position is taken relative to the same element, so click points and origin share one
        // coordinate space.
        var position = mouseEventArgs.GetPosition(source);
        var clickPoint = new PointF((float)position.X, (float)position.Y);
        _calibrationModel.UpdateProgress(_identifier, clickPoint, origin);
    }

    private static CalibrationMarker TransformToMarker(PointF point, PointF origin)
    {
        // Marker size scales with the origin's X value. With an origin X of 400, the size is 8 and
        // halfSize is 4, so a click at (100, 50) gives a marker whose top-left is (96, 46),
        // centred on the click.
        double size = origin.X / 50f;
        var halfSize = size / 2;

        return new CalibrationMarker(point.X - halfSize, point.Y - halfSize, size);
    }
}
