/*
 * Debug panel contract for a buffered playback manager, with read-only counters and memory figures
 * next to writable settings. INotifyPropertyChanged lets bound views follow each refresh of the
 * stats. RefreshCommand and AutoRefresh govern when the stats are re-read. Whoever holds the view
 * model disposes it.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IBufferedPlaybackDebugVM : INotifyPropertyChanged, IDisposable
{
    // Manager-level stats
    int ActiveBufferCount { get; }
    long TotalHits { get; }
    long TotalMisses { get; }
    long TotalRequests { get; }
    double HitRatePercent { get; }
    long TotalFramesDecoded { get; }
    long TotalFramesEvicted { get; }
    long TotalSeeks { get; }
    double AverageDecodeTimeMs { get; }
    string PerVideoDetails { get; }
    
    // Global memory limit stats
    long GlobalMemoryUsedMB { get; }
    long GlobalMemoryLimitMB { get; }

    // Settings
    bool Enabled { get; set; }
    long MaxMemoryPerVideoMB { get; set; }
    /// <summary>
    /// SettingsGlobalMaxMemoryMB is the writable setting and is kept apart from the read-only
    /// GlobalMemoryLimitMB stat above.
    /// </summary>
    long SettingsGlobalMaxMemoryMB { get; set; }
    int LookaheadMs { get; set; }
    int LookbehindMs { get; set; }

    // Refresh control
    bool AutoRefresh { get; set; }
    ICommand RefreshCommand { get; }
    ICommand ResetCommand { get; }
}
