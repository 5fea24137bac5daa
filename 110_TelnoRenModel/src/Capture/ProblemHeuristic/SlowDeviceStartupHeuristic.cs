/*
 * Flags a warning when a buffering session's first data arrives later than
 * NoDataArrivingHeuristic.TimeForDeviceToStartDeliveringData after buffering started. Update is
 * driven with a trigger time and keeps per-session state, which is reset whenever the source's
 * buffering start time changes or becomes null. Sources that do not implement
 * ICaptureModelSourceInterval, or that are disabled, leave the heuristic untouched.
 */
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
/// A heuristic that notices when a device takes too long to start sending data.
/// </summary>
public sealed class SlowDeviceStartupHeuristic : CaptureSourceProblemHeuristicBase, IDisposable
{
    /// <summary>
    /// Null when the source lacks interval support, and Update then returns at once.
    /// </summary>
    private readonly ICaptureModelSourceInterval? _captureModelSourceInterval;
    private bool _isDisposed;


    /// <summary>
    /// Once set, this stays fixed until the next session reset.
    /// </summary>
    private TimeSpan? _firstDataReceivedTime;
    /// <summary>
    /// The buffering start this state belongs to; a different value starts a new session.
    /// </summary>
    private TimeSpan? _sessionBufferingStartTime;
    // True once we've confirmed "no data" during this session. Only after this transition do we
    // trust a "now" capture as the first-data time. Reset on every new buffering session.
    private bool _sawNoDataThisSession;

    /// <summary>
    /// Holds the delay last shown in TechnicalDetails.
    /// </summary>
    private TimeSpan _startupDelay = TimeSpan.Zero;

    public SlowDeviceStartupHeuristic(
        ICaptureModelSource captureModelSource)
        : base(captureModelSource)
    {
        _captureModelSourceInterval = captureModelSource as ICaptureModelSourceInterval;

        Description = "Device startup delayed";
        ShortDescription = "Slow startup";

        Severity = SeverityEnum.Warning;
    }


    public override string HeuristicId => "slow-device-startup";
    public override string IconName => "TimerSandEmpty";
    public override string TooltipText => "Device took longer than expected to start sending data";
    public override string RepairGuidance =>
"""
1. Ensure device is powered on before starting capture
2. Wait a few seconds after device powers on before capturing
3. Check that device firmware is up to date
""";

    public override void Update(
        TimeInterval triggerTimeInterval,
        TimeSpan triggerTime)
    {
        if (_captureModelSourceInterval is null)
            return;

        if (! _captureModelSourceInterval.IsEnabled)
            return;

        var captureTimeBufferingStarted = CaptureModelSource.BufferingStartTime;

        // No buffering means no session, so all state and the problem are cleared.
        if (captureTimeBufferingStarted is null)
        {
            ResetSession(null);
            return;
        }

        if (captureTimeBufferingStarted != _sessionBufferingStartTime)
            ResetSession(captureTimeBufferingStarted);


        var dataReceivedTime = _captureModelSourceInterval.AvailableDataInterval;

        // Track the "no data seen" transition so a later "now" capture is only treated as a real
        // arrival if we observed the buffer start without data.
        if (dataReceivedTime is not {Duration.TotalSeconds: > 0})
        {
            // A missing or zero-length interval counts as no data and also clears any problem.
            _sawNoDataThisSession = true;

            IsProblemDetected = false;
            TechnicalDetails = string.Empty;
            return;
        }

        // Data seen on the very first tick is dated at the buffering start, giving zero delay.
        // Otherwise the arrival tick is used: buffering at 10s and first data at the 14s tick
        // gives a 4s delay.
        _firstDataReceivedTime ??= _sawNoDataThisSession
            ? triggerTime
            : captureTimeBufferingStarted.Value;

        var delay = _firstDataReceivedTime.Value - captureTimeBufferingStarted.Value;

        var isDelayed = delay > NoDataArrivingHeuristic.TimeForDeviceToStartDeliveringData;
        var isDataInIntervalPresent = _captureModelSourceInterval.HasDataForInterval;

        // Flagging needs both a delay over the threshold and data present for the interval.
        SetProblemDetected(isDelayed && isDataInIntervalPresent,
            triggerTime);

        if (IsProblemDetected)
        {
            _startupDelay = delay;

            TechnicalDetails = $"Startup delay: {_startupDelay.TotalSeconds:F1}s";
        }
        else
            TechnicalDetails = string.Empty;
    }

    /// <summary>
    /// Clears all per-session fields and the base hysteresis, so the next session starts from a
    /// blank slate.
    /// </summary>
    private void ResetSession(TimeSpan? bufferingStartTime)
    {
        IsProblemDetected = false;
        TechnicalDetails = string.Empty;
        _startupDelay = TimeSpan.Zero;
        _firstDataReceivedTime = null;
        _sessionBufferingStartTime = bufferingStartTime;
        _sawNoDataThisSession = false;

        ResetHysteresis();
    }

    public override void Dispose()
    {
        // Repeated Dispose calls are ignored.
        if (_isDisposed) return;

        try
        {
            base.Dispose();
        }
        finally
        {
            // Set in finally, so a throwing base.Dispose is not retried.
            _isDisposed = true;
        }
    }
}
