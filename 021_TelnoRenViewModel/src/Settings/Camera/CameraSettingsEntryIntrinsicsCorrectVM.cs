/*
 * Binds the lens-intrinsics correction settings of one video source to the UI and keeps the view
 * in step with the saved capture settings. The current settings object is pushed into a
 * BehaviorSubject, and the calibration properties switch to whichever object was pushed last. As a
 * result, replacing the settings on the video source and then reloading moves all bindings to the
 * new instance. Setters write through to the settings, rebuild the video transforms and save, and
 * a saved-settings subscription reloads the values afterwards. Reset clears the calibration while
 * keeping the enable state.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraSettingsEntryIntrinsicsCorrectVM : ReactiveObject, ICameraSettingsEntryIntrinsicsCorrectVM,
    IHandleValueChangedHandler<float, string>, IDisposable
{
    private readonly DisposableGroup _cds = new();
    private bool _enable;
    private DelegateCommand? _resetToDefaultsCommand;
    private bool _showGrid;
    private readonly VideoSource _videoSource;
    private readonly VideoCaptureSettings _videoCaptureSettings;
    private VideoLensIntrinsicsCorrectFilterSettings _settings;
    private readonly BehaviorSubject<VideoLensIntrinsicsCorrectFilterSettings> _settingsSubject;
    private readonly ObservableAsPropertyHelper<bool> _isCalibratingObs;
    private readonly ObservableAsPropertyHelper<bool> _hasCalibrationObs;
    private readonly ObservableAsPropertyHelper<DateTime?> _calibrationDateObs;
    private readonly ObservableAsPropertyHelper<string> _calibrationDateStringObs;

    public CameraSettingsEntryIntrinsicsCorrectVM(VideoSource videoSource, VideoCaptureSettings videoCaptureSettings,
        ICameraCalibrationModel cameraCalibrationModel)
    {
        _videoSource = videoSource;
        _videoCaptureSettings = videoCaptureSettings;
        _settings = videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings;
        // The subject is seeded with the initial settings so the Switch-based helpers below get a
        // value as soon as they subscribe.
        _settingsSubject = new BehaviorSubject<VideoLensIntrinsicsCorrectFilterSettings>(_settings);
        // These assignments go through the setters, which have no equality check, so construction
        // already rebuilds the transforms and saves twice. The saved-settings subscription is
        // added later, so it sees none of these saves.
        Enable = _settings.Enabled;
        ShowGrid = _settings.ShowGrid;

        _isCalibratingObs = cameraCalibrationModel.IsCalibrating.ToProperty(this, v => v.IsCalibrating);
        // Switch drops the subscription to the previous settings object whenever a new one is
        // pushed, so HasCalibration tracks the latest instance.
        _hasCalibrationObs = _settingsSubject.Select(s => s.WhenAnyValue(x => x.HasCalibration)).Switch()
            .ToProperty(this, x => x.HasCalibration);
        _calibrationDateObs = _settingsSubject.Select(s => s.WhenAnyValue(x => x.CalibrationDate)).Switch()
            .ToProperty(this, x => x.CalibrationDate);
        // The text is derived from CalibrationDate, so it follows the date without its own
        // subscription to the settings.
        _calibrationDateStringObs = this.WhenAnyValue(x => x.CalibrationDate)
            .Select(FormatCalibrationDate).ToProperty(this, x => x.CalibrationDateString);

        _cds.Add(videoCaptureSettings.GetSavedObservable().Subscribe(_ => UpdateValuesFromVideoSource()));

        UpdateValuesFromVideoSource();
    }

    /// <summary>
    /// Returns "-" when there is no date. Otherwise it converts to local time, where .NET treats an
    /// unspecified Kind as UTC, and formats with a zero-padded 24-hour clock, e.g. 09:05:03 rather
    /// than 9:05:03 AM.
    /// </summary>
    private string FormatCalibrationDate(DateTime? date)
    {
        if (!date.HasValue)
            return "-";
        var localDate = date.Value;
        localDate = localDate.ToLocalTime();
        return localDate.ToString("yyyy-MM-dd HH:mm:ss");
    }

    private void UpdateValuesFromVideoSource()
    {
        // Re-reads the settings from the video source because the instance there may have been
        // replaced, then pushes it so the switched helpers follow it.
        _settings = _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings;
        _settingsSubject.OnNext(_settings);

        // The backing fields are set directly because the setters would rebuild the transforms and
        // save again on every reload.
        _enable = _settings.Enabled;
        this.RaisePropertyChanged(nameof(Enable));

        _showGrid = _settings.ShowGrid;
        this.RaisePropertyChanged(nameof(ShowGrid));

        this.RaisePropertyChanged(nameof(_settings));

        // These notifications are raised explicitly so bindings re-read the helper-backed
        // calibration properties after a reload.
        this.RaisePropertyChanged(nameof(HasCalibration));
        this.RaisePropertyChanged(nameof(CalibrationDate));
        this.RaisePropertyChanged(nameof(CalibrationDateString));
    }

    public bool ShowGrid
    {
        get => _showGrid;
        set
        {
            // There is no equality guard here, so every assignment, even of the current value,
            // writes the settings, rebuilds the transforms and saves.
            this.RaiseAndSetIfChanged(ref _showGrid, value);
            _settings.ShowGrid = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool Enable
    {
        get => _enable;
        set
        {
            this.RaiseAndSetIfChanged(ref _enable, value);
            _settings.Enabled = value;
            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool IsCalibrating => _isCalibratingObs.Value;

    public bool HasCalibration => _hasCalibrationObs.Value;

    public DateTime? CalibrationDate => _calibrationDateObs.Value;

    public string CalibrationDateString => _calibrationDateStringObs.Value;

    public ICommand ResetToDefaultsCommand =>
        _resetToDefaultsCommand ??= new DelegateCommand(ResetToDefaults);

    /// <summary>
    /// Ignores the value, tag and updating flag and only rebuilds the transforms, so edits made
    /// directly on the settings object reach the video.
    /// </summary>
    public void ValueChanged(float value, string tag, bool updating)
    {
        _videoSource.UpdateProcessingTransforms();
    }

    private void ResetToDefaults()
    {
        // Keeps the current enable state; only the grid flag and the calibration data are reset.
        _settings.Enabled = Enable;
        _settings.ShowGrid = false;

        _settings.CalibrationDate = null;
        // Zero-filled arrays of 9 and 5 elements replace the calibration values, and the null date
        // set above formats as "-".
        _settings.CameraMatrix = new double[9];
        _settings.DistortionCoefficients = new double[5];

        _videoSource.UpdateProcessingTransforms();
        // _showGrid is set directly because the settings already hold false. The explicit
        // notifications then refresh the grid and calibration bindings.
        _showGrid = false;
        _videoCaptureSettings.Save();
        this.RaisePropertyChanged(nameof(ShowGrid));
        this.RaisePropertyChanged(nameof(HasCalibration));
        this.RaisePropertyChanged(nameof(CalibrationDate));
        this.RaisePropertyChanged(nameof(CalibrationDateString));
    }

    public void Dispose()
    {
        // The subscriptions and helpers are disposed before the subject they listen to.
        _cds?.Dispose();
        _isCalibratingObs.Dispose();
        _hasCalibrationObs.Dispose();
        _calibrationDateObs.Dispose();
        _calibrationDateStringObs.Dispose();
        _settingsSubject.Dispose();
    }
}
