namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Optional interface exposed by IVideoDeviceStartScope implementations whose
/// capture clock is inherently shared with at least one other device
/// (multiple Axiom cameras under one master-slave clock, for example).
/// Devices that operate on a standalone independent clock simply do not
/// implement this interface, which the consumer layer reads as "no answer".
/// </summary>
public interface IClockSyncQualityProvider
{
    /// <summary>
    /// True if the device is currently hardware-clock-locked to within its
    /// rated accuracy window; false if lock was achieved but is no longer
    /// holding; null if the device reports no answer.
    /// </summary>
    bool? ClockSyncTargetAchieved { get; }

    /// <summary>
    /// Configured/rated worst-case clock-sync accuracy bound in milliseconds
    /// for this device class; null if the device reports no answer.
    /// Higher values mean looser synchronization. Distinct from the live
    /// residual jitter value reported by IPrecisionClock.SyncJitterMs.
    /// </summary>
    double? ClockSyncAccuracyBound { get; }

    /// <summary>
    /// Fires only on transitions, never on periodic poll.
    /// Emits null on transition TO null (device reports nothing anymore).
    /// </summary>
    IObservable<bool?> ClockSyncStatusChanged { get; }
}
