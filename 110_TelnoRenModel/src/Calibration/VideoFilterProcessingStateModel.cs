/*
 * Creates the calibration model for one video source and its capture settings and exposes it
 * beside the given calibration config; Dispose releases that model only once.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Filtering.CV;
using MelraLin.Video.Filtering.DirectX;

using MotionCatalyst.Settings.Video;

namespace TelnoRen.Model.Calibration;

/// <summary>
/// Implementation of <see cref="IVideoFilterProcessingStateModel"/>
/// </summary>
public sealed class VideoFilterProcessingStateModel : IVideoFilterProcessingStateModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoFilterProcessingStateModel"/> class.
    /// </summary>
    public VideoFilterProcessingStateModel(
        VideoSource videoSource,
        VideoCaptureSettings videoCaptureSettings,
        CalibrationConfig calibrationConfig)
    {
        CalibrationConfig = calibrationConfig;
        CameraCalibrationModel = new CameraCalibrationModel(videoSource, videoCaptureSettings);
    }

    /// <inheritdoc/>
    public ICameraCalibrationModel CameraCalibrationModel { get; }

    /// <inheritdoc/>
    public CalibrationConfig CalibrationConfig { get; }

    private bool _isDisposed;

    /// <inheritdoc/>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The flag is set in finally, so even if disposing the calibration model throws, later
        // calls return at once instead of disposing it again.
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
