/*
 * Exposes the ArUco-detection filter options of one video source as bindable properties and
 * persists each change. Every setter writes the new value into the shared
 * VideoDetectArucoFilterSettings object, asks the video source to rebuild its processing
 * transforms so the change reaches the video, and then saves the capture settings. Reset swaps in
 * a fresh settings object and refreshes the backing fields without going through the setters, so
 * the rebuild and the save run only once. Calibration state, error and coverage are read-only
 * values taken from observable helpers.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class CameraSettingsEntryDetectArucoVM : ReactiveObject, ICameraSettingsEntryDetectArucoVM, IDisposable
{
    private readonly DisposableGroup _cds;
    private readonly ObservableAsPropertyHelper<string> _currentCalibrationErrorProp;
    private readonly ObservableAsPropertyHelper<double> _currentCoverageProp;
    private readonly ObservableAsPropertyHelper<bool> _isCalibratingProp;
    private readonly VideoCaptureSettings _videoCaptureSettings;
    private readonly VideoSource _videoSource;
    /// <summary>
    /// These backing fields mirror the matching flags in _filterSettings.
    /// UpdateValuesFromVideoSource assigns them directly so that it skips the setters'
    /// rebuild-and-save side effects.
    /// </summary>
    private bool _drawCalibrationIds;
    private bool _drawCoverage;
    private bool _drawExtraInfo;
    private bool _drawMarkerIds;
    private bool _drawMarkers;
    private bool _enable;
    /// <summary>
    /// The setters write into this object. After a reset it is the same instance that is stored in
    /// the video source's SettingsCommon, so changes made here are what the processing pipeline
    /// sees.
    /// </summary>
    private VideoDetectArucoFilterSettings _filterSettings;
    private DelegateCommand? _resetToDefaultsCommand;

    /// <summary>
    /// The calibration values have no setters and change only when the source of their helper
    /// emits.
    /// </summary>
    public bool IsCalibrating => _isCalibratingProp.Value;

    public string CurrentCalibrationError => _currentCalibrationErrorProp.Value;

    public double CurrentCoverage => _currentCoverageProp.Value;

    public bool DrawCalibrationPoints
    {
        get => _drawCalibrationPoints;
        set
        {
            // Returning early on an unchanged value avoids a needless transform rebuild and
            // settings save. Every draw setter below follows this same pattern.
            if (_drawCalibrationPoints == value)
                return;

            this.RaiseAndSetIfChanged(ref _drawCalibrationPoints, value);
            // The settings object is updated before UpdateProcessingTransforms so the rebuilt
            // transforms read the new flag. Save runs last so the persisted state matches what is
            // shown.
            _filterSettings.DrawCalibrationPoints = value;

            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool DrawCalibrationIds
    {
        get => _drawCalibrationIds;
        set
        {
            if (_drawCalibrationIds == value)
                return;

            this.RaiseAndSetIfChanged(ref _drawCalibrationIds, value);
            _filterSettings.DrawCalibrationIds = value;

            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool DrawCoverage
    {
        get => _drawCoverage;
        set
        {
            if (_drawCoverage == value)
                return;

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
                return;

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
                return;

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
                return;

            this.RaiseAndSetIfChanged(ref _drawMarkers, value);
            _filterSettings.DrawMarkers = value;

            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    public bool Enable
    {
        get => _enable;
        set
        {
            if (_enable == value)
                return;

            this.RaiseAndSetIfChanged(ref _enable, value);
            _filterSettings.Enabled = value;

            _videoSource.UpdateProcessingTransforms();
            _videoCaptureSettings.Save();
        }
    }

    private bool _drawCalibrationPoints;

    /// <summary>
    /// The command is created on first access and reused afterwards.
    /// </summary>
    public ICommand ResetToDefaultsCommand =>
        _resetToDefaultsCommand ??= new DelegateCommand(ResetToDefaults);

    public ICommand StartCalibrationCommand { get; }
    public ICommand StopCalibrationCommand { get; }

    /// <summary>
    /// Disposes the shared disposable group first and then each helper, after which the calibration
    /// properties stop updating.
    /// </summary>
    public void Dispose()
    {
        _cds.Dispose();
        _currentCalibrationErrorProp?.Dispose();
        _currentCoverageProp?.Dispose();
        _isCalibratingProp?.Dispose();
    }

    private void ResetToDefaults()
    {
        // The chained assignment stores one new default instance both on the video source and in
        // _filterSettings. Later setter writes therefore go to the object the pipeline uses.
        _videoSource.SettingsCommon.DetectArucoFilterSettings = _filterSettings = new VideoDetectArucoFilterSettings();
        // Copies the defaults into the backing fields and notifies bindings before the single
        // rebuild and save that follow.
        UpdateValuesFromVideoSource();
        _videoSource.UpdateProcessingTransforms();

        _videoCaptureSettings.Save();
    }

    /// <summary>
    /// Reads every flag from _filterSettings rather than from the video source, so it must run
    /// after _filterSettings points at the current object. Writing the fields directly keeps this
    /// from triggering seven separate rebuilds and saves.
    /// </summary>
    private void UpdateValuesFromVideoSource()
    {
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
