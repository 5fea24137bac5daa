using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// VM for Color Correction Matrix settings entry in the Camera Settings hierarchy.
/// Provides UI bindings for CCM enable state, mode, and sensor type.
/// </summary>
public sealed class CameraSettingsEntryColorCorrectionMatrixVM : ReactiveObject, ICameraSettingsEntryColorCorrectionMatrixVM
{
    private readonly VideoSource _videoSource;
    private bool _enable;
    private bool _clampOutput;
    private VideoColorCorrectionMatrixFilterSettings.CcmMode _mode;
    private CameraSensorDatabase.SensorType _sensorType;
    private readonly VideoColorCorrectionMatrixFilterSettings _videoColorCorrectionMatrixFilterSettings;
    private ICommand? _resetToDefaultsCommand;

    /// <summary>
    /// Built once for all instances; lists every enum value, including Unknown.
    /// </summary>
    private static readonly IReadOnlyList<CameraSensorDatabase.SensorType> _availableSensorTypes =
        Enum.GetValues<CameraSensorDatabase.SensorType>().ToList();

    public CameraSettingsEntryColorCorrectionMatrixVM(VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(videoSource);

        _videoSource = videoSource;

        // Get the actual settings object from the VideoSource
        _videoColorCorrectionMatrixFilterSettings = videoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings;

        // Initialize backing fields from actual settings
        Enable = _videoColorCorrectionMatrixFilterSettings.Enabled;
        ClampOutput = _videoColorCorrectionMatrixFilterSettings.ClampOutput;
        Mode = _videoColorCorrectionMatrixFilterSettings.Mode;
        SensorType = _videoColorCorrectionMatrixFilterSettings.SensorType;
    }

    public IReadOnlyList<CameraSensorDatabase.SensorType> AvailableSensorTypes => _availableSensorTypes;

    /// <summary>
    /// Gets or sets whether the Color Correction Matrix is enabled.
    /// </summary>
    public bool Enable
    {
        get => _enable;
        set
        {
            // Unlike Mode and SensorType, this pushes and rebuilds the pipeline even when the
            // value is unchanged.
            this.RaiseAndSetIfChanged(ref _enable, value);
            // Update the underlying settings object
            _videoColorCorrectionMatrixFilterSettings.Enabled = value;
            // Update processing pipeline transforms
            _videoSource.UpdateProcessingTransforms();
        }
    }

    /// <summary>
    /// Gets or sets whether to clamp CCM output values.
    /// </summary>
    public bool ClampOutput
    {
        get => _clampOutput;
        set
        {
            this.RaiseAndSetIfChanged(ref _clampOutput, value);
            // Update the underlying settings object
            _videoColorCorrectionMatrixFilterSettings.ClampOutput = value;
            // Update processing pipeline transforms
            _videoSource.UpdateProcessingTransforms();
        }
    }

    /// <summary>
    /// Gets or sets the CCM mode (Auto or Custom).
    /// </summary>
    public VideoColorCorrectionMatrixFilterSettings.CcmMode Mode
    {
        get => _mode;
        set
        {
            // The previous value is kept so the pipeline is rebuilt only on a real change.
            var oldMode = _mode;
            this.RaiseAndSetIfChanged(ref _mode, value);

            // Only update setting if the value actually changed
            if (!Equals(oldMode, _mode))
            {
                _videoColorCorrectionMatrixFilterSettings.Mode = value;

                // Update processing pipeline transforms (switches between Auto and Custom CCM sources)
                _videoSource.UpdateProcessingTransforms();

                // Notify that IsAutoMode and IsCustomMode have changed
                this.RaisePropertyChanged(nameof(IsAutoMode));
                this.RaisePropertyChanged(nameof(IsCustomMode));
            }
        }
    }

    /// <summary>
    /// Gets or sets the sensor type used for auto-selecting the CCM matrix.
    /// Only relevant when Mode is Auto.
    /// </summary>
    public CameraSensorDatabase.SensorType SensorType
    {
        get => _sensorType;
        set
        {
            // Same change guard as Mode; an equal value leaves the pipeline untouched.
            var oldSensorType = _sensorType;
            this.RaiseAndSetIfChanged(ref _sensorType, value);

            // Only update setting if the value actually changed
            if (!Equals(oldSensorType, _sensorType))
            {
                _videoColorCorrectionMatrixFilterSettings.SensorType = value;
                // Update processing pipeline transforms for the new sensor type
                _videoSource.UpdateProcessingTransforms();
            }
        }
    }

    /// <summary>
    /// Gets or sets whether CCM mode is Auto.
    /// </summary>
    public bool IsAutoMode
    {
        get => Mode == VideoColorCorrectionMatrixFilterSettings.CcmMode.Auto;
        set
        {
            // Setting false does nothing; the mode changes only when the other option is set true,
            // as radio buttons do.
            if (value)
            {
                Mode = VideoColorCorrectionMatrixFilterSettings.CcmMode.Auto;
            }
        }
    }

    /// <summary>
    /// Gets or sets whether CCM mode is Custom.
    /// </summary>
    public bool IsCustomMode
    {
        get => Mode == VideoColorCorrectionMatrixFilterSettings.CcmMode.Custom;
        set
        {
            if (value)
            {
                Mode = VideoColorCorrectionMatrixFilterSettings.CcmMode.Custom;
            }
        }
    }

    /// <summary>
    /// Resets CCM settings to defaults based on the detected sensor type.
    /// Looks up the sensor type from the camera model name.
    /// </summary>
    public ICommand ResetToDefaultsCommand => _resetToDefaultsCommand ??= ReactiveCommand.Create(ResetToDefaults);

    private void ResetToDefaults()
    {
        var cameraModelName = _videoSource.Originalname;
        // Without a model name no sensor can be looked up, so settings are left as they are.
        if (string.IsNullOrEmpty(cameraModelName))
        {
            Log.VM.Warn("Cannot reset CCM to defaults: camera model name is not available");
            return;
        }

        // Lookup sensor type from the camera database
        var sensorType = CameraSensorDatabase.GetSensorType(cameraModelName);

        // An unknown sensor leaves all settings unchanged.
        if (sensorType != CameraSensorDatabase.SensorType.Unknown)
        {
            // Reset to Auto mode (recommended) with the detected sensor type
            Enable = true;
            Mode = VideoColorCorrectionMatrixFilterSettings.CcmMode.Auto;
            SensorType = sensorType;

            Log.VM.Info($"Reset CCM to defaults for {cameraModelName} (sensor: {sensorType})");
        }
        else
        {
            Log.VM.Warn($"Cannot reset CCM to defaults: no sensor type found for camera model '{cameraModelName}'");
        }
    }
}
