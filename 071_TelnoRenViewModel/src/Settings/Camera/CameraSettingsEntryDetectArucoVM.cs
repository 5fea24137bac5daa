/*
 * Binds the ArUco detection overlay toggles of one video source to its stored filter settings and
 * shows the camera calibration state. Each toggle setter does three things in order: it writes the
 * value to the shared settings object, asks the source to rebuild its processing transforms, and
 * saves the capture settings. Calibration progress, reprojection error and coverage come from the
 * calibration model as read-only properties updated on the main thread. Two commands start and
 * stop calibration. ResetToDefaults swaps in a fresh settings object and reloads every toggle from
 * it without going through the setters.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Filtering.DirectX;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MotionCatalyst.Settings.Video;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// Keeps the toggle values in its own fields, mirroring _filterSettings. The two are kept equal by
/// the setters and by UpdateValuesFromVideoSource.
/// </summary>
public sealed class CameraSettingsEntryDetectArucoVM
    : ReactiveObject
    , ICameraSettingsEntryDetectArucoVM
    , IDisposable
{
    private readonly DisposableGroup _cds = new();
    /// <summary>
    /// Holds the error formatted with up to three decimals, for example 0.41236 becomes "0.412" and
    /// 2.0 becomes "2". It stays empty while the model reports no value.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _currentCalibrationErrorProp;
    private readonly ObservableAsPropertyHelper<double> _currentCoverageProp;
    private readonly ObservableAsPropertyHelper<bool> _isCalibratingProp;
    private readonly VideoCaptureSettings _videoCaptureSettings;
    private readonly VideoSource _videoSource;
    private bool _drawCalibrationIds;
    private bool _drawCoverage;
    private bool _drawExtraInfo;
    private bool _drawMarkerIds;
    private bool _drawMarkers;
    private bool _enable;
    /// <summary>
    /// This is the same instance the source holds in SettingsCommon, so writes through it change
    /// the source's settings directly. Only ResetToDefaults replaces it.
    /// </summary>
    private VideoDetectArucoFilterSettings _filterSettings;
    private ICommand? _resetToDefaultsCommand;
    private bool _drawCalibrationPoints;

    /// <summary>
    /// The toggles edit the source's detection filter settings (a source without any gets
    /// defaults); the calibration state, error and coverage follow the camera calibration model on
    /// the UI thread.
    /// </summary>
    public CameraSettingsEntryDetectArucoVM(
        VideoSource videoSource,
        VideoCaptureSettings videoCaptureSettings,
        ICameraCalibrationModel cameraCalibrationModel)
    {
        _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
        _videoCaptureSettings = videoCaptureSettings ?? throw new ArgumentNullException(nameof(videoCaptureSettings));
        ArgumentNullException.ThrowIfNull(cameraCalibrationModel);

        // When the source has no settings yet, a default instance is stored on the source as well.
        // Later setter writes therefore land in the object that gets saved.
        _filterSettings = _videoSource.SettingsCommon.DetectArucoFilterSettings ??= new VideoDetectArucoFilterSettings();
        UpdateValuesFromVideoSource();

        // Reads false until the model first emits.
        _isCalibratingProp = cameraCalibrationModel.IsCalibrating
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.IsCalibrating);

        // No error is shown until a calibration run has produced one.
        _currentCalibrationErrorProp = cameraCalibrationModel.CurrentCalibrationReprojectionError
            .Select(error => error.HasValue ? error.Value.ToString("0.###") : string.Empty)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.CurrentCalibrationError, initialValue: string.Empty);

        // Reads 0 until the model first emits, and is passed through without formatting.
        _currentCoverageProp = cameraCalibrationModel.CurrentCoverage
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.CurrentCoverage);

        // Created without a can-execute condition, so both commands stay available whatever
        // IsCalibrating reports.
        StartCalibrationCommand = ReactiveCommand.Create(cameraCalibrationModel.StartCalibration);
        StopCalibrationCommand = ReactiveCommand.Create(cameraCalibrationModel.StopCalibration);
    }

    public bool IsCalibrating => _isCalibratingProp.Value;

    public string CurrentCalibrationError => _currentCalibrationErrorProp.Value;

    public double CurrentCoverage => _currentCoverageProp.Value;

    /// <summary>
    /// Every toggle below has the same equality guard. It keeps a repeated assignment from
    /// rebuilding transforms and saving again. RaiseAndSetIfChanged alone only skips the
    /// notification, not the lines after it.
    /// </summary>
    public bool DrawCalibrationPoints
    {
        get => _drawCalibrationPoints;
        set
        {
            if (_drawCalibrationPoints == value)
            {
                return;
            }

            this.RaiseAndSetIfChanged(ref _drawCalibrationPoints, value);
            // The value reaches the stored settings here. The source then rebuilds its transforms
            // from them, and only after that are the capture settings saved.
            _filterSettings.DrawCalibrationPoints = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    /// <summary>
    /// Maps to DrawCalibrationIds on the settings object, with the same guard, write, rebuild and
    /// save sequence.
    /// </summary>
    public bool DrawCalibrationIds
    {
        get => _drawCalibrationIds;
        set
        {
            if (_drawCalibrationIds == value)
            {
                return;
            }
            
            this.RaiseAndSetIfChanged(ref _drawCalibrationIds, value);

            _filterSettings.DrawCalibrationIds = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    /// <summary>
    /// Maps to DrawCoverage on the settings object. Each change costs one transform rebuild and one
    /// save.
    /// </summary>
    public bool DrawCoverage
    {
        get => _drawCoverage;
        set
        {
            if (_drawCoverage == value)
            {
                return;
            }
            
            this.RaiseAndSetIfChanged(ref _drawCoverage, value);
            
            _filterSettings.DrawCoverage = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool DrawExtraInfo
    {
        get => _drawExtraInfo;
        set
        {
            if (_drawExtraInfo == value)
            {
                return;
            }
            
            this.RaiseAndSetIfChanged(ref _drawExtraInfo, value);
            
            _filterSettings.DrawExtraInfo = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool DrawMarkerIds
    {
        get => _drawMarkerIds;
        set
        {
            if (_drawMarkerIds == value)
            {
                return;
            }
            
            this.RaiseAndSetIfChanged(ref _drawMarkerIds, value);
            
            _filterSettings.DrawMarkerIds = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool DrawMarkers
    {
        get => _drawMarkers;
        set
        {
            if (_drawMarkers == value)
            {
                return;
            }
            
            this.RaiseAndSetIfChanged(ref _drawMarkers, value);

            _filterSettings.DrawMarkers = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    /// <summary>
    /// Maps to Enabled on the settings object; it is the only toggle whose settings member has a
    /// different name.
    /// </summary>
    public bool Enable
    {
        get => _enable;
        set
        {
            if (_enable == value)
            {
                return;
            }
            
            this.RaiseAndSetIfChanged(ref _enable, value);
            
            _filterSettings.Enabled = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    /// <summary>
    /// Built on first access and cached in _resetToDefaultsCommand.
    /// </summary>
    public ICommand ResetToDefaultsCommand =>
        _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    /// <summary>
    /// Set once in the constructor and never replaced.
    /// </summary>
    public ICommand StartCalibrationCommand { get; }
    
    public ICommand StopCalibrationCommand { get; }

    public void Dispose()
    {
        // Disposing the three helpers ends their subscriptions to the calibration model, so no
        // further property updates arrive.
        _cds.Dispose();
        _currentCalibrationErrorProp?.Dispose();
        _currentCoverageProp?.Dispose();
        _isCalibratingProp?.Dispose();
    }

    private void ResetToDefaults()
    {
        // The new instance is assigned to both the source and _filterSettings before the reload.
        // The toggles then read defaults, and later setters write into the object the source now
        // holds.
        _videoSource.SettingsCommon.DetectArucoFilterSettings =
            _filterSettings = new VideoDetectArucoFilterSettings();
        // Refreshes the toggles without their setters. The single rebuild and save that follow
        // cover all seven values instead of one per property.
        UpdateValuesFromVideoSource();
        _videoSource.UpdateProcessingTransforms();
        _videoCaptureSettings.Save();
    }

    /// <summary>
    /// Assigns the backing fields directly and raises change notifications, so the setters'
    /// transform update and save are not triggered.
    /// </summary>
    private void UpdateValuesFromVideoSource()
    {
        // Each field is set before its notification, so a binding that reads the property in
        // response sees the new value.
        _enable = _filterSettings.Enabled;
        this.RaisePropertyChanged(nameof(Enable));

        _drawCalibrationIds = _filterSettings.DrawCalibrationIds;
        this.RaisePropertyChanged(nameof(DrawCalibrationIds));

        _drawCoverage = _filterSettings.DrawCoverage;
        this.RaisePropertyChanged(nameof(DrawCoverage));
        
        _drawMarkers = _filterSettings.DrawMarkers;
        this.RaisePropertyChanged(nameof(DrawMarkers));
        
        _drawExtraInfo = _filterSettings.DrawExtraInfo;
        this.RaisePropertyChanged(nameof(DrawExtraInfo));

        _drawMarkerIds = _filterSettings.DrawMarkerIds;
        this.RaisePropertyChanged(nameof(DrawMarkerIds));

        _drawCalibrationPoints = _filterSettings.DrawCalibrationPoints;
        this.RaisePropertyChanged(nameof(DrawCalibrationPoints));
    }
}
