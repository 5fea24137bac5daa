/*
 * Flags a capture source as drifting when buffering has run for at least the capture duration, the
 * source has no data for its interval, and its available data ends more than 500 ms away from the
 * trigger time. The capture duration comes from a subscription to the capture parameters, which
 * _cds owns and Dispose releases. Update runs once per trigger and passes its verdict to
 * SetProblemDetected.
 */
using System.Reactive.Disposables;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using static System.Reactive.Linq.Observable;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

public sealed class DeviceIsDriftingHeuristic : CaptureSourceProblemHeuristicBase, ICaptureModelProblemHeuristic,
    IDisposable
{
    /// <summary>
    /// Null when the source does not implement ICaptureModelSourceInterval; Update then returns at
    /// once and never changes the problem state.
    /// </summary>
    private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;
    private bool _isDisposed;
    /// <summary>
    /// Stays zero until the first capture parameters arrive, so until then the elapsed-time check
    /// passes immediately.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;

    private readonly DisposableGroup _cds = [];

    /// <inheritdoc />
    public DeviceIsDriftingHeuristic(
        ICaptureModelSource captureModelSource,
        ICurrentCaptureParametersModel currentCaptureParametersModel)
        : base(captureModelSource)
    {
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        _captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

        Description = "Device is not synchronized (clock is drifting)";
        ShortDescription = "Clock drift";
        Severity = SeverityEnum.Critical;

        // Track capture duration
        currentCaptureParametersModel.CurrentCaptureParameters
            .Subscribe(parameters => _captureDuration = parameters.CaptureDuration)
            .AddTo(_cds);
    }

    /// <inheritdoc />
    public override string HeuristicId => "clock-drift";

    /// <inheritdoc />
    public override string IconName => "ClockAlert";

    /// <inheritdoc />
    public override string TooltipText => "Device timestamps don't match system time";

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Check device synchronization settings
        2. Restart the capture session
        3. Verify firmware is up to date
        """;

    /// <inheritdoc />
    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        if (_captureModelSourceInterval == null)
        {
            return;
        }

        if (!_captureModelSourceInterval.IsEnabled)
        {
            return;
        }

        // Only check when buffering is enabled
        if (CaptureModelSource.BufferingStartTime is not { } bufferingStartTime)
        {
            // When buffering is off, the flag is cleared directly and ResetHysteresis is called,
            // instead of going through SetProblemDetected.
            IsProblemDetected = false;
            ResetHysteresis();
            return;
        }

        // We need to wait until enough time has passed to know if buffering started...
        var timeSinceBufferingStarted = triggerTime - bufferingStartTime;
        // Example: buffering began at 100 s with a capture duration of 10 s; at trigger 105 s this
        // is false, and from 110 s on it is true.
        var isEnoughTimePassedToCheckForProblem = timeSinceBufferingStarted >= _captureDuration;

        // If buffering is enabled, check for issues...
        var hasIntervalForCaptureDuration = !_captureModelSourceInterval.HasDataForInterval;
        var availableInterval = _captureModelSourceInterval.AvailableDataInterval;
        if (availableInterval == null)
        {
            // With no available interval, the previous verdict stays as it was.
            return;
        }

        var haveDuration = availableInterval.Value.Duration > TimeSpan.Zero;
        // The difference is taken as an absolute value, so data ending ahead of or behind the
        // trigger time both count; trigger 200.0 s with data ending at 199.3 s gives 0.7 s, which
        // is over the limit.
        var inconsistencyBetween = (triggerTime - availableInterval.Value.End).Abs() > 500.ms();

        var isDeviceClockDrifting = isEnoughTimePassedToCheckForProblem &&
                                    hasIntervalForCaptureDuration &&
                                    haveDuration &&
                                    inconsistencyBetween;

        // All four conditions must hold; hasIntervalForCaptureDuration is true when
        // HasDataForInterval is false.
        SetProblemDetected(isDeviceClockDrifting, triggerTime);
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // _isDisposed is set in finally, so a second call returns early even if the first disposal
        // threw.
        try
        {
            base.Dispose();
            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
