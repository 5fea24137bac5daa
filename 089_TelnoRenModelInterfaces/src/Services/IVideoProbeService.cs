namespace TelnoRen.Model.Interfaces.Services;

/// <summary>
/// Service for analyzing video files to extract metadata and codec information.
/// </summary>
public interface IVideoProbeService
{
    /// <summary>
    /// Analyzes a video file and returns metadata including codec compatibility.
    /// </summary>
    /// <param name="videoFile">The video file to analyze.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Probe result with video metadata.</returns>
    Task<VideoProbeResult> ProbeAsync(FileInfo videoFile, CancellationToken ct = default);
}
