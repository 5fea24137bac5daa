/*
 * Groups calibration state for one video source. It owns a CameraCalibrationModel built from the
 * source and capture settings, and passes the white balance settings straight through to the
 * source. It also exposes a fixed callback that reapplies transforms and then forwards gains to an
 * optional UI callback. Disposing disposes the calibration model once.
 */
using System;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Settings.Video;

namespace TelnoRen.Model.Calibration;

public sealed class VideoFilterProcessingStateModel : IVideoFilterProcessingStateModel, IDisposable
{
    private bool _isDisposed;

    /// <summary>
    /// Read at each invocation of OnRawWhiteBalanceGainsUpdated, so a callback set or cleared later
    /// takes effect on the next update. When it is null, only the transforms are refreshed.
    /// </summary>
    private System.Action<float, int, float, AdaptationSpeed>? _onRawWhiteBalanceGainsUpdatedUi;

    private readonly VideoSource _videoSource;

    public VideoFilterProcessingStateModel(
        VideoSource videoSource,
        VideoCaptureSettings videoCaptureSettings,
        CalibrationConfig calibrationConfig
    )
    {
        _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
        CalibrationConfig = calibrationConfig;
        CameraCalibrationModel = new CameraCalibrationModel(videoSource, videoCaptureSettings);
        OnRawWhiteBalanceGainsUpdated =
            (errorMagnitude, intervalMs, rateHz, speed) =>
            {
                // Ensure processed frames reflect the new white balance immediately.
                videoSource.UpdateProcessingTransforms();
                _onRawWhiteBalanceGainsUpdatedUi?.Invoke(errorMagnitude, intervalMs, rateHz, speed);
            };
    }

    public void SetRawWhiteBalanceGainsUpdatedUiCallback(System.Action<float, int, float, AdaptationSpeed>? callback)
    {
        _onRawWhiteBalanceGainsUpdatedUi = callback;
    }
    public ICameraCalibrationModel CameraCalibrationModel { get; }

    public CalibrationConfig CalibrationConfig { get; }
    /// <summary>
    /// Gets and sets the source's settings object directly, so changes made through it land on the
    /// video source.
    /// </summary>
    public VideoWhiteBalanceFilterSettings? RawWhiteBalanceSettings
    {
        get => _videoSource.SettingsCommon.WhiteBalanceFilterSettings;
        set => _videoSource.SettingsCommon.WhiteBalanceFilterSettings = value;
    }
    public System.Action<float, int, float, AdaptationSpeed>? OnRawWhiteBalanceGainsUpdated { get; }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            CameraCalibrationModel.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
