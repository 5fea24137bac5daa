/*
 * Holds default buffered-playback values for design views: buffering off, 200 MB per video, 500 MB
 * in total, and 750 ms on each side.
 */
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Design.Settings;

public sealed class BufferedPlaybackSettingsDesignVM : IBufferedPlaybackSettingsVM
{
    public bool Enabled { get; set; }
    public long MaxMemoryPerVideoMB { get; set; } = 200;
    public long GlobalMaxMemoryMB { get; set; } = 500;
    public int LookaheadMs { get; set; } = 750;
    public int LookbehindMs { get; set; } = 750;
}
