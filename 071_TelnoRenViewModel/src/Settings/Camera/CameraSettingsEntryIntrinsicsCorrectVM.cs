/*
 * Exposes the lens intrinsics correction filter of one video source: the Enable and ShowGrid
 * toggles, whether a calibration is present, and when it was made. Toggle setters write into the
 * source's current settings object, rebuild the source's processing transforms and save the
 * capture settings. Every saved notification re-reads the settings instance from the source and
 * pushes it into _settingsSubject. HasCalibration and CalibrationDate therefore observe whichever
 * instance the source holds at that moment. ResetToDefaults clears the calibration data in place
 * while keeping Enable.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraSettingsEntryIntrinsicsCorrectVM
    : ReactiveObject
    , ICameraSettingsEntryIntrinsicsCorrectVM
    , IHandleValueChangedHandler<float, string>
    , IDisposable
{
    private readonly DisposableGroup _cds = new();
    private readonly ObservableAsPropertyHelper<bool> _isCalibratingObs;
    private readonly VideoSource _videoSource;
    private readonly VideoCaptureSettings _videoCaptureSettings;
    private bool _enable;
    private ICommand? _resetToDefaultsCommand;
    private bool _showGrid;
    private VideoLensIntrinsicsCorrectFilterSettings _settings;
    /// <summary>
    /// Starts with the instance read at construction and receives the source's instance on every
    /// reload, even when it is the same object.
    /// </summary>
    private readonly BehaviorSubject<VideoLensIntrinsicsCorrectFilterSettings> _settingsSubject;
    private readonly ObservableAsPropertyHelper<bool> _hasCalibrationObs;
    private readonly ObservableAsPropertyHelper<DateTime?> _calibrationDateObs;
    private readonly ObservableAsPropertyHelper<string> _calibrationDateStringObs;

    public CameraSettingsEntryIntrinsicsCorrectVM(
        VideoSource videoSource,
        VideoCaptureSettings videoCaptureSettings,
        ICameraCalibrationModel cameraCalibrationModel)
    {
        _videoSource = videoSource;
        _videoCaptureSettings = videoCaptureSettings;

        _settings = videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings;
        _settingsSubject = new BehaviorSubject<VideoLensIntrinsicsCorrectFilterSettings>(_settings);
        // These go through the setters, which have no equality guard. Construction therefore
        // already rebuilds the transforms and saves once for each of the two properties.
        Enable = _settings.Enabled;
        ShowGrid = _settings.ShowGrid;

        // Reads false until the model first emits.
        _isCalibratingObs = cameraCalibrationModel.IsCalibrating
            .ToProperty(this, v => v.IsCalibrating);

        // Both follow whichever settings instance the source currently holds.
        _hasCalibrationObs = _settingsSubject
            .Select(s => s.WhenAnyValue(x => x.HasCalibration))
            .Switch()
            .ToProperty(this, x => x.HasCalibration);

        // Switch drops the subscription to the previous instance whenever a new one is pushed.
        // WhenAnyValue emits the current value at once, so both properties update as soon as a
        // reload happens.
        _calibrationDateObs = _settingsSubject
            .Select(s => s.WhenAnyValue(x => x.CalibrationDate))
            .Switch()
            .ToProperty(this, x => x.CalibrationDate);

        // Derived from this view model's own CalibrationDate, so it changes whenever that property
        // does.
        _calibrationDateStringObs = this
            .WhenAnyValue(x => x.CalibrationDate)
            .Select(FormatCalibrationDate)
            .ToProperty(this, x => x.CalibrationDateString);

        // Kept in _cds so Dispose ends it. Each saved notification reloads all values from the
        // source.
        _cds.Add(videoCaptureSettings.GetSavedObservable()
            .Subscribe(_ => UpdateValuesFromVideoSource()));

        // Pushes the current instance and raises notifications for every displayed property once
        // at startup.
        UpdateValuesFromVideoSource();
    }

    /// <summary>
    /// Converts to local time before formatting. A null date, as left by ResetToDefaults, shows as
    /// "-".
    /// </summary>
    private string FormatCalibrationDate(DateTime? date)
    {
        return date?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "-";
    }

    private void UpdateValuesFromVideoSource()
    {
        _settings = _videoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings;
        _settingsSubject.OnNext(_settings);
        _enable = _settings.Enabled;
        this.RaisePropertyChanged(nameof(Enable));
        _showGrid = _settings.ShowGrid;
        this.RaisePropertyChanged(nameof(ShowGrid));
        this.RaisePropertyChanged(nameof(_settings));
        this.RaisePropertyChanged(nameof(HasCalibration));
        this.RaisePropertyChanged(nameof(CalibrationDate));
        this.RaisePropertyChanged(nameof(CalibrationDateString));
    }

    /// <summary>
    /// Without an equality guard, every assignment, even of the current value, rebuilds transforms
    /// and saves.
    /// </summary>
    public bool ShowGrid
    {
        get => _showGrid;
        set
        {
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
        _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    /// <summary>
    /// Ignores all three arguments. Every call only rebuilds the source's transforms and does not
    /// save.
    /// </summary>
    public void ValueChanged(float value, string tag, bool updating)
    {
        _videoSource.UpdateProcessingTransforms();
    }

    private void ResetToDefaults()
    {
        // Reset keeps the current Enable state and mutates the existing instance in place, so the
        // observers fed by _settingsSubject keep watching it.
        _settings.Enabled = Enable;
        _settings.ShowGrid = false;
        _settings.CalibrationDate = null;
        // The camera matrix becomes nine zeros (3 by 3) and the distortion coefficients five
        // zeros.
        _settings.CameraMatrix = new double[3 * 3];
        _settings.DistortionCoefficients = new double[5];

        _videoSource.UpdateProcessingTransforms();
        // The backing field is set directly so the ShowGrid setter does not rebuild and save a
        // second time. Its notification is raised after Save.
        _showGrid = false;
        _videoCaptureSettings.Save();
        this.RaisePropertyChanged(nameof(ShowGrid));
        this.RaisePropertyChanged(nameof(HasCalibration));
        this.RaisePropertyChanged(nameof(CalibrationDate));
        this.RaisePropertyChanged(nameof(CalibrationDateString));
    }

    public void Dispose()
    {
        _cds?.Dispose();
        _isCalibratingObs.Dispose();
        _hasCalibrationObs.Dispose();
        _calibrationDateObs.Dispose();
        _calibrationDateStringObs.Dispose();
        // The subject is disposed after the helpers that were subscribed through it.
        _settingsSubject.Dispose();
    }
}
