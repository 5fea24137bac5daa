using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Extension methods for VideoClip to determine and configure Color Correction Matrix (CCM) application.
/// </summary>
public static class VideoClipCcmExtensions
{
    /// <summary>
    /// Determines if CCM should be applied to this video clip during playback.
    /// </summary>
    /// <param name="videoClip">The video clip to check.</param>
    /// <param name="useRetroactiveCcmCorrection">Whether to apply CCM to clips where CcmAppliedDuringCapture is not set.</param>
    /// <returns>True if CCM should be applied, false otherwise.</returns>
    public static bool ShouldApplyCcm(this VideoClip videoClip, bool useRetroactiveCcmCorrection = true)
    {
        // If CcmAppliedDuringCapture is set, the CCM decision was made during capture, skip it
        if (videoClip.CcmAppliedDuringCapture.HasValue)
            return false;
        
        // If CcmAppliedDuringCapture is null (not set), apply CCM only if retroactive correction is enabled
        return useRetroactiveCcmCorrection;
    }

    /// <summary>
    /// Configures CCM automatic detection for a video clip by extracting the camera model from the video file path.
    /// </summary>
    /// <param name="videoClip">The video clip to configure CCM for.</param>
    /// <param name="settings">The CCM filter settings to configure.</param>
    /// <param name="useRetroactiveCcmCorrection">Whether to enable CCM for clips that don't have it set.</param>
    /// <returns>The detected sensor type, or Unknown if detection failed.</returns>
    public static CameraSensorDatabase.SensorType ConfigurePlaybackCcm(
        this VideoClip videoClip,
        VideoColorCorrectionMatrixFilterSettings settings,
        bool useRetroactiveCcmCorrection = true)
    {
        // Try to extract camera model from video file name
        var filePath = videoClip.VideoFilePath ?? videoClip.Name;
        // The path falls back to the clip name when VideoFilePath is null, so detection can still
        // succeed for clips that have no file path.
        var cameraModel = CameraSensorDatabase.ExtractCameraModelFromFilename(filePath);
        
        // When detection fails here or at the database lookup below, settings is returned
        // untouched, so the caller's Mode, SensorType and Enabled stay as they were.
        if (string.IsNullOrWhiteSpace(cameraModel))
        {
            // No camera model found in filename, cannot auto-configure
            return CameraSensorDatabase.SensorType.Unknown;
        }
        
        // Look up sensor type from camera model
        var sensorType = CameraSensorDatabase.GetSensorType(cameraModel);
        
        if (sensorType == CameraSensorDatabase.SensorType.Unknown)
        {
            // Camera model not found in database, cannot auto-configure
            return sensorType;
        }
        
        // Configure CCM settings for this clip
        settings.Mode = VideoColorCorrectionMatrixFilterSettings.CcmMode.Auto;
        settings.SensorType = sensorType;
        // Enabled is false when the capture already decided on CCM. For older clips it follows
        // useRetroactiveCcmCorrection.
        settings.Enabled = ShouldApplyCcm(videoClip, useRetroactiveCcmCorrection);
        
        // The detected sensor is returned even when Enabled was just set to false.
        return sensorType;
    }
}
