namespace TelnoRen.ViewModel.Interfaces.Settings;

/// <summary>
/// ViewModel interface for buffered playback settings.
/// </summary>
public interface IBufferedPlaybackSettingsVM
{
    /// <summary>
    /// Whether buffered playback is enabled.
    /// </summary>
    bool Enabled { get; set; }
    
    /// <summary>
    /// Maximum memory per video in MB.
    /// </summary>
    long MaxMemoryPerVideoMB { get; set; }
    
    /// <summary>
    /// Global maximum memory across all videos in MB.
    /// </summary>
    long GlobalMaxMemoryMB { get; set; }
    
    /// <summary>
    /// Milliseconds to look ahead for pre-decoding.
    /// </summary>
    int LookaheadMs { get; set; }
    
    /// <summary>
    /// Milliseconds to keep behind for backward scrubbing.
    /// </summary>
    int LookbehindMs { get; set; }
}
