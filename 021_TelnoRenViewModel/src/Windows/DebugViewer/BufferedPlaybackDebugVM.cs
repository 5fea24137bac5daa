/*
 * Debug panel model that shows video buffer statistics from the static BufferStatisticsRegistry
 * and edits the shared BufferedPlaybackSettings. The constructor starts a background loop that
 * ticks every 500 ms and, only while AutoRefresh is true, calls Refresh. Refresh copies the
 * registry's aggregate into a cache and raises change notifications for every statistic. The
 * Refresh and Reset commands do the same on demand. The settings properties write straight through
 * to the settings object, and Dispose cancels the loop.
 */
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Playback;
using MotionCatalyst.Settings.Video;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// ViewModel for the BufferedPlayback debug panel.
/// Auto-refreshes statistics from BufferStatisticsRegistry at ~500ms.
/// </summary>
public sealed class BufferedPlaybackDebugVM : ReactiveObject, Interfaces.DebugViewer.IBufferedPlaybackDebugVM, IDisposable
{
    #region Private Instance Variables

    /// <summary>
    /// Cancelled by Dispose to end the refresh loop; the loop then leaves through the caught
    /// OperationCanceledException thrown by Task.Delay.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private ICommand _refreshCommand;
    private ICommand _resetCommand;
    /// <summary>
    /// Starts false, so the loop idles and the statistics show the cached zeros until auto refresh
    /// is switched on or Refresh runs.
    /// </summary>
    private bool _autoRefresh;
    private readonly BufferedPlaybackSettings _settings;
    /// <summary>
    /// Last aggregate read from the registry; the nine statistic getters read this snapshot, so
    /// their values change only when Refresh runs.
    /// </summary>
    private AggregateBufferStatistics _cachedAggregate = new(0, 0, 0, 0, 0, 0, 0, 0, 0);

    #endregion

    #region Constructors

    public BufferedPlaybackDebugVM(BufferedPlaybackSettings settings)
    {
        _settings = settings;

        // Started without awaiting; the returned task keeps running until Dispose cancels the
        // token.
        RefreshLoopAsync(_cts.Token);
    }

    #endregion

    #region IBufferedPlaybackDebugVM Implementation

    public ICommand RefreshCommand => _refreshCommand ??= ReactiveCommand.Create(Refresh);
    public ICommand ResetCommand => _resetCommand ??= ReactiveCommand.Create(Reset);

    public bool AutoRefresh
    {
        get => _autoRefresh;
        set => this.RaiseAndSetIfChanged(ref _autoRefresh, value);
    }

    public int ActiveBufferCount => _cachedAggregate.ActiveBuffers;
    public long TotalHits => _cachedAggregate.TotalHits;
    public long TotalMisses => _cachedAggregate.TotalMisses;
    public long TotalRequests => _cachedAggregate.TotalRequests;
    public double HitRatePercent => _cachedAggregate.HitRatePercent;
    public long TotalFramesDecoded => _cachedAggregate.TotalFramesDecoded;
    public long TotalFramesEvicted => _cachedAggregate.TotalFramesEvicted;
    public long TotalSeeks => _cachedAggregate.TotalSeeks;
    public double AverageDecodeTimeMs => _cachedAggregate.AverageDecodeTimeMs;
    /// <summary>
    /// Unlike the aggregate getters, the memory figures read the registry live and truncate to
    /// whole megabytes, e.g. 3,145,727 bytes gives 2 MB.
    /// </summary>
    public long GlobalMemoryUsedMB => BufferStatisticsRegistry.TotalAllocatedBytes / (1024 * 1024);
    public long GlobalMemoryLimitMB => BufferStatisticsRegistry.GlobalMemoryLimitBytes / (1024 * 1024);

    public bool Enabled
    {
        get => _settings.Enabled;
        // Each settings setter writes into the object passed to the constructor and raises a
        // change even when the value is the same.
        set
        {
            _settings.Enabled = value;
            this.RaisePropertyChanged();
        }
    }

    public long MaxMemoryPerVideoMB
    {
        get => _settings.MaxMemoryPerVideoMB;
        set
        {
            _settings.MaxMemoryPerVideoMB = value;
            this.RaisePropertyChanged();
        }
    }

    public long SettingsGlobalMaxMemoryMB
    {
        get => _settings.GlobalMaxMemoryMB;
        set
        {
            _settings.GlobalMaxMemoryMB = value;
            // The registry limit is kept in bytes, so 512 MB becomes 536,870,912; the multiply is
            // done in long arithmetic.
            BufferStatisticsRegistry.SetGlobalMemoryLimit(value * 1024 * 1024);
            this.RaisePropertyChanged();
        }
    }

    public int LookaheadMs
    {
        get => _settings.LookaheadMs;
        set
        {
            _settings.LookaheadMs = value;
            this.RaisePropertyChanged();
        }
    }

    public int LookbehindMs
    {
        get => _settings.LookbehindMs;
        set
        {
            _settings.LookbehindMs = value;
            this.RaisePropertyChanged();
        }
    }

    public string PerVideoDetails
    {
        // Rebuilt from the registry on every read rather than from the cached aggregate; the view
        // only rereads it when Refresh raises its change.
        get
        {
            var entries = BufferStatisticsRegistry.GetAll();
            if (entries.Count == 0)
                return "No active video buffers";

            var sb = new System.Text.StringBuilder();
            foreach (var entry in entries)
            {
                var stats = entry.Statistics;
                // Memory for each entry is shown in whole megabytes, truncated.
                sb.AppendLine($"[{entry.Label}] ({entry.EstimatedMemoryBytes / (1024 * 1024)}MB)");
                sb.AppendLine($"  Hit Rate: {stats.HitRatePercent:F1}% ({stats.BufferHits}/{stats.TotalRequests})");
                sb.AppendLine($"  Decoded: {stats.FramesDecoded}, Evicted: {stats.FramesEvicted}");
                sb.AppendLine($"  Seeks: {stats.SeekCount}, Avg Decode: {stats.AverageDecodeTimeMs:F2}ms");
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    #endregion

    #region Private Methods

    private async Task RefreshLoopAsync(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Checked on each tick, so switching AutoRefresh takes effect within one delay
                // period without restarting the loop.
                if (AutoRefresh)
                {
                    Refresh();
                }

                await Task.Delay(500.ms(), ct);
            }
        }
        catch (OperationCanceledException)
        {
            // Normal shutdown
        }
    }

    private void Refresh()
    {
        // The snapshot is replaced first so that every notification below reads the same
        // aggregate.
        _cachedAggregate = BufferStatisticsRegistry.GetAggregate();

        this.RaisePropertyChanged(nameof(ActiveBufferCount));
        this.RaisePropertyChanged(nameof(TotalHits));
        this.RaisePropertyChanged(nameof(TotalMisses));
        this.RaisePropertyChanged(nameof(TotalRequests));
        this.RaisePropertyChanged(nameof(HitRatePercent));
        this.RaisePropertyChanged(nameof(TotalFramesDecoded));
        this.RaisePropertyChanged(nameof(TotalFramesEvicted));
        this.RaisePropertyChanged(nameof(TotalSeeks));
        this.RaisePropertyChanged(nameof(AverageDecodeTimeMs));
        this.RaisePropertyChanged(nameof(PerVideoDetails));
        this.RaisePropertyChanged(nameof(GlobalMemoryUsedMB));
        this.RaisePropertyChanged(nameof(GlobalMemoryLimitMB));
    }

    private void Reset()
    {
        // Clears the statistics of each registered buffer, then refreshes so the view shows the
        // zeroed counts at once.
        foreach (var entry in BufferStatisticsRegistry.GetAll())
        {
            entry.Statistics.Reset();
        }
        Refresh();
    }

    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
        // Cancelling wakes the pending delay, which ends the loop.
        _cts.Cancel();
        _cts.Dispose();
    }

    #endregion
}
