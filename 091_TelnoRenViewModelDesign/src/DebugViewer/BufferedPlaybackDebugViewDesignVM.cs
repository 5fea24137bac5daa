/*
 * Fills the buffered playback debug view with constant statistics and editable setting defaults,
 * chosen so the figures agree with one another. The settings are plain auto-properties that only
 * store what is set.
 */
using System.Reactive.Subjects;
using System.Windows.Input;

using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed partial class BufferedPlaybackDebugViewDesignVM : ReactiveObject, IBufferedPlaybackDebugVM
{
    public BufferedPlaybackDebugViewDesignVM() { }
    public int ActiveBufferCount => 2;
    public long TotalHits => 1247;
    public long TotalMisses => 83;
    public long TotalRequests => 1330;
    /// <summary>
    /// 1247 hits out of 1330 requests (1247 hits plus 83 misses) gives 93.76, shown rounded as
    /// 93.8.
    /// </summary>
    public double HitRatePercent => 93.8;
    public long TotalFramesDecoded => 2480;
    public long TotalFramesEvicted => 1150;
    public long TotalSeeks => 12;
    public double AverageDecodeTimeMs => 3.45;
    /// <summary>
    /// The two entries add up to the totals: 1024 + 223 = 1247 hits, 1087 + 243 = 1330 requests,
    /// 2100 + 380 = 2480 decoded, and 45 + 38 = 83 MB used.
    /// </summary>
    public string PerVideoDetails => "[video1.avi] (45MB)\n  Hit Rate: 94.2% (1024/1087)\n  Decoded: 2100\n\n[video2.avi] (38MB)\n  Hit Rate: 91.8% (223/243)\n  Decoded: 380";
    public long GlobalMemoryUsedMB => 83;
    public long GlobalMemoryLimitMB => 500;
    public bool Enabled { get; set; } = true;
    public long MaxMemoryPerVideoMB { get; set; } = 200;
    public long SettingsGlobalMaxMemoryMB { get; set; } = 500;
    public int LookaheadMs { get; set; } = 750;
    public int LookbehindMs { get; set; } = 750;
    public bool AutoRefresh { get; set; } = true;

    public ICommand RefreshCommand => null!;

    public ICommand ResetCommand => null!;

    public void Dispose()
    {
    }
}
