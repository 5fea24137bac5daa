using MelraLin.Collect.Core.Video;
using MelraLin.Win32.Time;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Halcon;

internal sealed class GrabToSinkClockSync : IDisposable, IClockSyncQualityProvider
{
    private readonly PrecisionClockSynchronizer _clockSynchronizer;
    private readonly PrecisionDateTime _precisionDateTime;
    private readonly BehaviorSubject<bool?> _clockSyncStatusSubject;
    private bool _isDisposed;

    /// <summary>
    /// Current sync quality informations, null if not applicable
    /// </summary>
    public ClockSyncQualityReport? SyncQuality { get; }

    /// <summary>
    /// Whether the clock sync target was achieved, null if no sync quality is available
    /// </summary>
    public bool? ClockSyncTargetAchieved => SyncQuality?.TargetAchieved;

    /// <summary>
    /// Theoretical accuracy bound of the current clock sync, null if no sync quality is available
    /// </summary>
    public double? ClockSyncAccuracyBound => SyncQuality?.TheoreticalBound;

    public IObservable<bool?> ClockSyncStatusChanged => _clockSyncStatusSubject.AsObservable();

    /// <summary>
    /// Synchronizes the application clock with the wall clock that HALCON stamps its images with,
    /// once, adaptively; the quality of that synchronization is reported.
    /// </summary>
    public GrabToSinkClockSync(IPrecisionClock clock)
    {
        ArgumentNullException.ThrowIfNull(clock);
        _precisionDateTime = new PrecisionDateTime();
        // Clock A is the application clock, clock B the wall clock of the image times, so Diff
        // maps an image time onto the application clock.
        _clockSynchronizer = new PrecisionClockSynchronizer(clock.GetTimeSpan, () => TimeSpan.FromTicks(_precisionDateTime.Now.Ticks));
        SyncQuality = _clockSynchronizer.SynchronizeAdaptive();
        _clockSyncStatusSubject = new BehaviorSubject<bool?>(ClockSyncTargetAchieved);
    }

    /// <summary>
    /// Repeated calls do nothing; the flag is set even if one of the disposals throws.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _clockSyncStatusSubject.Dispose();
            _precisionDateTime.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }


    /// <summary>
    /// Maps Halcon image time onto the synchronized clock by adding the synchronizer's offset: 1000
    /// ticks plus a Diff of 250 ticks gives 1250.
    /// </summary>
    public TimeSpan? Sync(GrabScope.Image obj)
    {
        var t = obj.HalconImageTime;
        var d = _clockSynchronizer.Diff;
        return TimeSpan.FromTicks(t.Ticks + d.Ticks);
    }
}
