/*
 * Converts a video source into a VideoClip entity carrying its format, frame statistics and the
 * given file path. It also derives a thumbnail name from that path and maps phone timestamps onto
 * the desktop clock with a skew correction. Each helper depends only on its arguments.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class VideoClipExtensions
{
    public static VideoClip ToEntity(this IVideoSource source, string filePath)
    {
        // A null source still yields a clip with placeholder name and angle and the file source
        // type. Size and frame statistics are left unset, and the filePath argument is dropped.
        if (source == null)
            return new VideoClip() { Name = "Default Name", Angle = "Default Angle", SourceType = VideoSourceTypeEnum.file};
        return new VideoClip()
        {
            Name = source.Name,
            Angle = source.Angle,
            SourceType = source.Type,
            SizeWidth = source.Format.Size.Width,
            SizeHeight = source.Format.Size.Height,
            Duration = source.FrameStatistics.Duration,
            Resolution = source.FrameStatistics.Resolution,
            FrameRate = source.FrameStatistics.FrameRate,
            TotalFrames = source.FrameStatistics.TotalFrames,
            IsMotionCaptureEnabled = source.IsMotionCaptureEnabled,
            VideoFilePathAbsolute = filePath,
        };
        
    }
    
    public static string GetDefaultThumbnailFileName(this VideoClip videoClip, string extension = ".jpg")
    {
        
        // The extension is appended to the full video path, so clip.mp4 becomes clip.mp4.jpg; with
        // no path, the empty string is returned.
        if (!string.IsNullOrEmpty(videoClip.VideoFilePathAbsolute))
            return videoClip.VideoFilePathAbsolute + extension;
        return string.Empty;
    }

    /// <summary>
    /// Map a phone QPC timestamp to the desktop QPC domain:
    ///
    ///   corrected_phone_us = clockAnchorUs + ticksElapsedPhoneUs
    ///   drift_us_at_observation = ticksElapsedPhoneUs × skewPpm × 1e-6
    ///   result_qpc_us = corrected_phone_us - drift_us_at_observation
    /// </summary>
    public static long MapPhonePtsToDesktopQpc(long clockAnchorUs, long elapsedPhoneUs, double skewPpm)
    {
        // Example: anchor 1,000,000 us, elapsed 2,000,000 us and skew 50 ppm give a drift of 100
        // us and a result of 2,999,900 us. A negative skew adds time instead.
        var drift = elapsedPhoneUs * skewPpm * 1e-6;
        // Math.Round takes the drift to the nearest whole microsecond, with halves going to even,
        // before subtraction.
        return clockAnchorUs + elapsedPhoneUs - (long)Math.Round(drift);
    }
}
