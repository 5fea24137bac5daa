/*
 * Extends the capture source base for sources backed by a data device. IsConnected and IsEnabled
 * mirror the device through ReactiveUI output properties. UpdateAvailableData asks the
 * subclass-supplied buffering device which time interval it holds and decides whether that covers
 * the trigger interval. StartBufferingAsync clears the last known interval before the base records
 * the buffering start. A profiling section, compiled in only when PROFILE_TIMESTAMPS is defined,
 * collects data and trigger intervals into CSV dumpers.
 */
using System.Diagnostics;
using System.Reactive.Linq;
using MotionCatalyst.Logging;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Capture;

public abstract class CaptureModelSourceDataDeviceBase : CaptureModelSourceBase, ICaptureModelSourceWithConnection
{
    bool _isDisposed;

    bool _hasDataForInterval;

    #region Profiling
    /// <summary>
    /// This is the symbol checked by the Conditional attributes below. Calls to the marked methods
    /// are left out of compilation unless the calling build defines it.
    /// </summary>
    const string PROFILE_TIMESTAMPS = nameof(PROFILE_TIMESTAMPS);

    TimestampDumper<TimeInterval> _availableDataIntervals;
    TimestampDumper<TimeInterval> _triggerTimeIntervals;
    #endregion

    readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
    readonly ObservableAsPropertyHelper<bool> _isEnabledProp;

    protected CaptureModelSourceDataDeviceBase(string name, IDataDeviceModel device, ICurrentCaptureParametersModel currentCaptureParametersModel, IPrecisionClockFactory clockFactory) : base(name, currentCaptureParametersModel, clockFactory)
    {
        // If the device's property stream faults, the error is logged and replaced by an empty
        // sequence. The property then keeps its last value (false if none arrived) instead of
        // rethrowing.
        _isConnectedProp = device.WhenAnyValue(v => v.IsConnected)
            .Catch<bool, Exception>(e =>
            {
                Log.Model.Error(e, "Error when determining whether a capture model source is connected or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, v => v.IsConnected);
        // IsEnabled gets the same handling. Through the override below, it also gates HasProblem
        // in the base class.
        _isEnabledProp = device.WhenAnyValue(v => v.IsEnabled)
            .Catch<bool, Exception>(e =>
            {
                Log.Model.Error(e, "Error when determining whether a capture model source is enabled or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, v => v.IsEnabled);
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // The helpers end their subscriptions to the device before the base disposes the
            // heuristics and the clock.
            _isConnectedProp.Dispose();
            _isEnabledProp.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public bool IsConnected => _isConnectedProp.Value;
    public override bool IsEnabled => _isEnabledProp.Value;

    public override Task StartBufferingAsync(CancellationToken ct = default)
    {
        // Cleared at start so an interval from an earlier buffering run is not reported before the
        // next UpdateAvailableData.
        AvailableDataInterval = null;
        return base.StartBufferingAsync(ct);
    }

    protected abstract IBufferingDataIntervalDevice DataIntervalDevice { get; }

    /// <summary>
    /// Starts as TimeInterval.Zero, unlike the null set at each buffering start.
    /// </summary>
    TimeInterval? _availableDataInterval = TimeInterval.Zero;

    public TimeInterval? AvailableDataInterval
    {
        get => _availableDataInterval;
        private set => this.RaiseAndSetIfChanged(ref _availableDataInterval, value);
    }

    public bool HasDataForInterval
    {
        get => _hasDataForInterval;
        private set => this.RaiseAndSetIfChanged(ref _hasDataForInterval, value);
    }

    public virtual void UpdateAvailableData(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // A null DataIntervalDevice makes this fall back to TimeInterval.Zero.
        var dataInterval = DataIntervalDevice?.GetAvailableDataInterval() ?? TimeInterval.Zero;
        AvailableDataInterval = dataInterval;
        // Data counts only when the device is also enabled and connected. A disconnected device
        // gives false however much data it has buffered.
        HasDataForInterval = IsEnabled && IsConnected && dataInterval.Spans(triggerTimeInterval);

        // Without the PROFILE_TIMESTAMPS symbol, this call is removed at compile time.
        RecordProfilingData(dataInterval, triggerTimeInterval);
    }

    #region Profiling
    [Conditional(PROFILE_TIMESTAMPS)]
    void InitializeTimestampProfiling()
    {
        // Each interval becomes one CSV row of start and end in milliseconds.
        static string FormatInterval(TimeInterval interval) => $"{interval.Start.TotalMilliseconds},{interval.End.TotalMilliseconds}";

        // Each dumper records at most 1000 intervals.
        _availableDataIntervals = new TimestampDumper<TimeInterval>(maxTimestampsToRecord: 1000, fileName: "dataIntervals.csv", formatter: FormatInterval);
        _triggerTimeIntervals = new TimestampDumper<TimeInterval>(maxTimestampsToRecord: 1000, fileName: "triggerIntervals.csv", formatter: FormatInterval);
    }

    [Conditional(PROFILE_TIMESTAMPS)]
    void RecordProfilingData(TimeInterval availableDataInterval, TimeInterval triggerTimeInterval)
    {
        _availableDataIntervals.Add(availableDataInterval);
        _triggerTimeIntervals.Add(triggerTimeInterval);
    }

    [Conditional(PROFILE_TIMESTAMPS)]
    void CheckAndDumpProfilingData()
    {
        // RecordProfilingData fills both dumpers together, so unequal counts throw.
        if (_availableDataIntervals.Count != _triggerTimeIntervals.Count)
            throw new InvalidOperationException();

        // Once 1000 entries are reached, both files are dumped and the current process is
        // terminated.
        if (_availableDataIntervals.Count == _availableDataIntervals.Capacity)
        {
            _availableDataIntervals.Dump();
            _triggerTimeIntervals.Dump();

            using var p = Process.GetCurrentProcess();
            p.Kill();
        }
    }
    #endregion
}
