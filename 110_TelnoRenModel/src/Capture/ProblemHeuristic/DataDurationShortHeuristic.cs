using System.Reactive.Disposables;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using static System.Reactive.Linq.Observable;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
///     Detects when captured data does not cover the expected capture duration.
///     Compares available data duration against required capture duration.
///     Only active when buffering is enabled.
///     Extends <see cref="CaptureSourceProblemHeuristicBase" /> which provides the common problem detection logic.
/// </summary>
public sealed class DataDurationShortHeuristic : CaptureSourceProblemHeuristicBase, ICaptureModelProblemHeuristic,
    IDisposable
{
    /// <summary>
    /// Once the data has been sufficient at least once, it may fall this far below the threshold
    /// before counting as short again, so a reading hovering at the edge does not flicker.
    /// </summary>
    private static readonly TimeSpan HysteresisMargin = TimeSpan.FromMilliseconds(500);

    /// <summary>
    ///     Tolerance subtracted from the capture duration when judging whether the available data is sufficient.
    /// </summary>
    private static readonly TimeSpan BufferTrimTolerance = TimeSpan.FromMilliseconds(150);

    /// <summary>
    /// Measured from the first Update that sees buffering active, not from BufferingStartTime, so a
    /// heuristic created mid-session still waits one second before judging.
    /// </summary>
    private static readonly TimeSpan StartupGracePeriod = TimeSpan.FromSeconds(1);

    /// <summary>
    ///     How long the "actual &lt; expected" condition must persist before the heuristic raises a visible problem.
    /// </summary>
    private static readonly TimeSpan TriggerDebounce = TimeSpan.FromMilliseconds(1500);

    private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;
    private TimeSpan _captureDuration = TimeSpan.Zero;
    private readonly DisposableGroup _cds = [];
    private bool _isDisposed;
    private bool _wasEverSufficient;

    /// <summary>
    ///     Trigger time at which buffering was first observed active. The startup grace period is measured
    ///     from this timestamp.
    /// </summary>
    private TimeSpan? _bufferingDetectedTime;

    /// <summary>
    ///     Trigger time at which the current "actual &lt; threshold" condition was first observed.
    ///     Cleared when the condition clears. Used for <see cref="TriggerDebounce" />.
    /// </summary>
    private TimeSpan? _problemConditionStartTime;

    /// <inheritdoc />
    public DataDurationShortHeuristic(
        ICaptureModelSource captureModelSource,
        ICurrentCaptureParametersModel currentCaptureParametersModel)
        : base(captureModelSource)
    {
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        _captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

        Description = "Recording duration too short";
        ShortDescription = "Duration short";
        Severity = SeverityEnum.Critical;

        currentCaptureParametersModel.CurrentCaptureParameters
            .Subscribe(parameters => _captureDuration = parameters.CaptureDuration)
            .AddTo(_cds);
    }

    /// <inheritdoc />
    public override string HeuristicId => "data-duration-short";

    /// <inheritdoc />
    public override string IconName => "TimerSand";

    /// <inheritdoc />
    public override string TooltipText => "Captured data is shorter than the required recording window";

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Ensure device was running before capture started
        2. Check for connection interruptions during capture
        3. Verify device is properly synchronized
        """;

    /// <inheritdoc />
    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // Sources without interval support cannot be judged; the last reported state is left
        // untouched.
        if (_captureModelSourceInterval == null)
        {
            return;
        }

        if (!_captureModelSourceInterval.IsEnabled)
        {
            return;
        }

        // Only check when buffering is enabled.
        if (CaptureModelSource.BufferingStartTime is not { } bufferingStartTime)
        {
            // Buffering is disabled — clear any previously detected problem
            IsProblemDetected = false;
            TechnicalDetails = string.Empty;
            // A new buffering session must earn the relaxed hysteresis threshold again, so the
            // sufficient flag and both timers start over.
            _wasEverSufficient = false;
            _bufferingDetectedTime = null;
            _problemConditionStartTime = null;
            ResetHysteresis();
            return;
        }

        // Anchor the grace period to the trigger time when buffering was first observed active.
        _bufferingDetectedTime ??= triggerTime;
        // Example: buffering seen at 10.0s, so every trigger before 11.0s reports no problem.
        if (triggerTime - _bufferingDetectedTime.Value < StartupGracePeriod)
        {
            IsProblemDetected = false;
            TechnicalDetails = string.Empty;
            return;
        }

        // No interval yet means nothing to measure; the debounce timer is kept, so a condition
        // already running resumes its count.
        var availableInterval = _captureModelSourceInterval.AvailableDataInterval;
        if (availableInterval == null)
        {
            IsProblemDetected = false;
            TechnicalDetails = string.Empty;
            return;
        }

        var availableDuration = availableInterval.Value.Duration;
        if (availableDuration <= TimeSpan.Zero)
        {
            IsProblemDetected = false;
            TechnicalDetails = string.Empty;
            return;
        }

        // Only evaluate once buffering has been active longer than the capture duration plus the offset
        // of the earliest available data, and longer than the time a device needs to start delivering data.
        var trimmedSpan = triggerTime - bufferingStartTime;
        // Data that starts late moves the evaluation point back. Example: buffering at 0s, first
        // data at 0.8s, 5s capture: evaluation begins only after 5.8s.
        var anchorOffset = availableInterval.Value.Start - bufferingStartTime;

        // Named isDataDurationShort, but it only says enough time has passed to judge; the
        // shortness test is isDataSufficient.
        var requestedSpanSatisfied = trimmedSpan > _captureDuration + anchorOffset;
        var gracePeriodElapsed = trimmedSpan > NoDataArrivingHeuristic.TimeForDeviceToStartDeliveringData;
        var isDataDurationShort = requestedSpanSatisfied && gracePeriodElapsed;

        // Treat the data as "sufficient" if it is within the trim tolerance of the capture duration.
        var sufficientThreshold = _captureDuration - BufferTrimTolerance;

        // Update completion tracking - once data is sufficient, that proves it works
        if (availableDuration >= sufficientThreshold)
        {
            // This flag is sticky until buffering stops, so the wider margin below keeps applying
            // for the rest of the session.
            _wasEverSufficient = true;
        }

        // Once the data has been sufficient, apply the hysteresis margin before treating it as short again.
        var isDataSufficient = _wasEverSufficient
            ? availableDuration >= sufficientThreshold - HysteresisMargin
            : availableDuration >= sufficientThreshold;

        if (isDataDurationShort && !isDataSufficient)
        {
            // The debounce starts on the first short reading. Example: short at 20.0s, the problem
            // becomes visible at 21.5s or later if still short.
            _problemConditionStartTime ??= triggerTime;
            var sustained = triggerTime - _problemConditionStartTime.Value >= TriggerDebounce;
            SetProblemDetected(sustained, triggerTime);
        }
        else
        {
            // One sufficient reading restarts the whole 1.5s debounce.
            _problemConditionStartTime = null;
            SetProblemDetected(false, triggerTime);
        }

        if (IsProblemDetected)
        {
            TechnicalDetails = $"Available: {availableDuration.TotalSeconds:F1}s, Required: {_captureDuration.TotalSeconds:F1}s";
        }
        else
        {
            TechnicalDetails = string.Empty;
        }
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
            base.Dispose();
            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
