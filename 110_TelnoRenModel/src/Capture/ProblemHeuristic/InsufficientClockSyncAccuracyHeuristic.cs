using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
///     Detects when clock synchronization failed to achieve the target accuracy.
///     Subscribes to the provider's <see cref="System.IObservable{T}" /> of clock sync status changes.
/// </summary>
public sealed class InsufficientClockSyncAccuracyHeuristic : CaptureSourceProblemHeuristicBase
{
    /// <summary>
    /// Nullable: with no provider the heuristic never subscribes and stays cleared.
    /// </summary>
    private readonly IClockSyncQualityProvider? _clockSyncProvider;
    private bool _isDisposed;

    /// <inheritdoc />
    public override string HeuristicId => "clock-sync-accuracy";

    /// <inheritdoc />
    public override string IconName => "ClockAlert";

    private readonly DisposableGroup _subscriptions = [];

    /// <inheritdoc />
    public InsufficientClockSyncAccuracyHeuristic(
        ICaptureModelSource captureModelSource,
        IClockSyncQualityProvider? clockSyncProvider)
        : base(captureModelSource)
    {
        _clockSyncProvider = clockSyncProvider;
        Severity = SeverityEnum.Warning;

        if (_clockSyncProvider != null)
        {
            _clockSyncProvider.ClockSyncStatusChanged
                .Subscribe(OnClockSyncStatusChanged)
                .AddTo(_subscriptions);

            // Initialize with current value
            UpdateFromCurrentStatus();
        }
    }

    /// <summary>
    ///     Called by the subscription whenever the provider reports a new clock sync status.
    /// </summary>
    private void OnClockSyncStatusChanged(bool? targetAchieved)
    {
        // The pushed value is ignored; state is re-read from the provider so the bound and flag
        // come from the same read.
        UpdateFromCurrentStatus();
    }

    private void UpdateFromCurrentStatus()
    {
        if (_clockSyncProvider == null)
        {
            ClearProblem();
            return;
        }

        var targetAchieved = _clockSyncProvider.ClockSyncTargetAchieved;
        var accuracyBound = _clockSyncProvider.ClockSyncAccuracyBound;

        // If no status reported yet, problem is not visible
        if (targetAchieved == null)
        {
            ClearProblem();
            return;
        }

        // If target was achieved, clear the problem
        if (targetAchieved.Value)
        {
            ClearProblem();
            return;
        }

        // Target not achieved - problem is visible
        IsProblemDetected = true;

        if (accuracyBound.HasValue)
        {
            // Convert seconds to milliseconds for display
            var accuracyMs = accuracyBound.Value * 1000.0;
            Description = $"Clock sync accuracy is ±{accuracyMs:F2}ms (target not achieved). Camera timestamps may be less accurate.";
        }
        else
        {
            Description = "Clock synchronization didn't achieve target accuracy. Camera timestamps may be less accurate.";
        }
    }

    private void ClearProblem()
    {
        IsProblemDetected = false;
        // Description is cleared so no stale accuracy figure remains after recovery.
        Description = null;
    }

    /// <inheritdoc />
    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // State is driven by the provider's observable subscription; trigger-driven updates are a no-op.
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Disposing subscriptions first stops callbacks from changing state while the base is
            // being disposed.
            _subscriptions.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
