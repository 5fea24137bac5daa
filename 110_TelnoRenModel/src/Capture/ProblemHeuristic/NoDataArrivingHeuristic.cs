using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
///     Detects when device has not delivered any data within the expected time after buffering started.
///     Only monitors buffered model source data.
/// </summary>
public sealed class NoDataArrivingHeuristic : CaptureSourceProblemHeuristicBase, ICaptureModelProblemHeuristic,
    IDisposable
{
    /// <summary>
    ///     Grace period after buffering starts during which we don't check for data arrival.
    ///     This accounts for device startup time before it begins streaming.
    /// </summary>
    public static readonly TimeSpan TimeForDeviceToStartDeliveringData = 3.s();

    /// <summary>
    /// Null for sources without interval support; Update then does nothing.
    /// </summary>
    private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;

    /// <inheritdoc />
    public NoDataArrivingHeuristic(ICaptureModelSource captureModelSource)
        : base(captureModelSource)
    {
        _captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

        Description = "No data received";
        ShortDescription = "No data";
        Severity = SeverityEnum.Critical;
    }

    /// <inheritdoc />
    public override string HeuristicId => "no-data-arriving";

    /// <inheritdoc />
    public override string IconName => "DatabaseRemove";

    /// <inheritdoc />
    public override string TooltipText => "Device is not sending any data";

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Verify the device is powered on
        2. Check cable connections
        3. Restart the device and application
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

        // Only monitor buffered model source data.
        if (CaptureModelSource.BufferingStartTime is not { } bufferingStartTime)
        {
            IsProblemDetected = false;
            ResetHysteresis();
            return;
        }

        // We should have gotten the data that we want to buffer...
        var hasBuffering =
            triggerTime - bufferingStartTime > TimeForDeviceToStartDeliveringData &&
            _captureModelSourceInterval.AvailableDataInterval?.Equals(TimeInterval.Zero) == true;

        // Despite its name, hasBuffering is true when the expected data has not arrived.
        SetProblemDetected(hasBuffering, triggerTime);
    }
}
