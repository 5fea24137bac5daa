using System.Reactive.Disposables;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using static System.Reactive.Linq.Observable;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
///     Detects when the available data does not cover the capture window — meaning the device was not
///     delivering data throughout the capture window.
///     Only meaningful when buffering is enabled.
/// </summary>
public sealed class InsufficientDataHeuristic : CaptureSourceProblemHeuristicBase, ICaptureModelProblemHeuristic,
    IDisposable
{
    private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;
    private bool _isDisposed;

    private readonly DisposableGroup _cds = [];
    private TimeSpan _captureDuration = TimeSpan.Zero;

    /// <inheritdoc />
    public InsufficientDataHeuristic(
        ICaptureModelSource captureModelSource,
        ICurrentCaptureParametersModel currentCaptureParametersModel)
        : base(captureModelSource)
    {
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        _captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

        Description = "Insufficient data received";
        ShortDescription = "Data gap";
        Severity = SeverityEnum.Critical;

        currentCaptureParametersModel.CurrentCaptureParameters
            .Subscribe(parameters => _captureDuration = parameters.CaptureDuration)
            .AddTo(_cds);
    }

    /// <inheritdoc />
    public override string HeuristicId => "data-gap";

    /// <inheritdoc />
    public override string IconName => "ChartTimelineVariant";

    /// <inheritdoc />
    public override string TooltipText => "Captured data doesn't cover the full recording window";

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Ensure device was running before capture started
        2. Check for connection interruptions
        3. If using force plates, wait for device to fully initialize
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

        // Only applicable when buffering is enabled (BufferingStartTime is only set when it is).
        if (CaptureModelSource.BufferingStartTime is not { } bufferingStartTime)
        {
            IsProblemDetected = false;
            TechnicalDetails = string.Empty;
            ResetHysteresis();
            return;
        }

        // Time elapsed since buffering was enabled
        var wallClockElapsed = triggerTime - bufferingStartTime;

        var availableInterval = _captureModelSourceInterval.AvailableDataInterval;
        if (availableInterval == null)
        {
            // Returns without touching the detected state, so it stays as it was until an interval
            // exists.
            return;
        }

        // Gap between when we started buffering and the earliest data we actually have
        var dataGapAtStart = availableInterval.Value.Start - bufferingStartTime;

        // Wait until buffering has been active longer than the expected capture duration (plus the
        // data gap at the start, since data may not arrive instantly).
        var requestedSpanSatisfied = wallClockElapsed > _captureDuration + dataGapAtStart;

        // Also require buffering to have been active longer than the time a device needs to start
        // delivering data.
        var gracePeriodElapsed = wallClockElapsed > NoDataArrivingHeuristic.TimeForDeviceToStartDeliveringData;

        var notHasIntervalForCaptureDuration = !_captureModelSourceInterval.HasDataForInterval;
        // A zero-length interval is left to NoDataArrivingHeuristic, so the two heuristics do not
        // both fire for the same empty source.
        var haveDuration = availableInterval.Value.Duration > TimeSpan.Zero;

        var isInsufficientDataProblem = requestedSpanSatisfied &&
                                        gracePeriodElapsed &&
                                        notHasIntervalForCaptureDuration &&
                                        haveDuration;

        SetProblemDetected(isInsufficientDataProblem, triggerTime);

        if (IsProblemDetected)
        {
            TechnicalDetails = $"Available: {availableInterval.Value.Duration.TotalSeconds:F1}s, Required: {_captureDuration.TotalSeconds:F1}s";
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
