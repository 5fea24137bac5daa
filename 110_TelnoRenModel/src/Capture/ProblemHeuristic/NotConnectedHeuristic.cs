using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
///     Detects when the device is not connected.
///     Fires whenever the capture model source is enabled but reports it is not connected.
/// </summary>
public sealed class NotConnectedHeuristic : CaptureSourceProblemHeuristicBase, ICaptureModelProblemHeuristic, IDisposable
{
    /// <summary>
    /// Null for sources that do not report connection state; Update then never changes the state.
    /// </summary>
    private readonly ICaptureModelSourceWithConnection? _captureModelSource;

    /// <inheritdoc />
    public NotConnectedHeuristic(ICaptureModelSource captureModelSource) : base(captureModelSource)
    {
        Description = "Device not connected";
        ShortDescription = "Disconnected";
        Severity = SeverityEnum.Warning;

        _captureModelSource = captureModelSource as ICaptureModelSourceWithConnection;
    }

    /// <inheritdoc />
    public override string HeuristicId => "not-connected";

    /// <inheritdoc />
    public override string IconName => "LinkOff";

    /// <inheritdoc />
    public override string TooltipText => "Device is not connected";

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Check physical connections
        2. Verify the device is powered on
        """;

    /// <inheritdoc />
    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        if (_captureModelSource is not null)
        {
            // Fire whenever enabled but not connected (the interval doesn't matter)
            var isProblem = _captureModelSource.IsEnabled && !_captureModelSource.IsConnected;
            SetProblemDetected(isProblem, triggerTime);
        }
    }
}
