using System.Reactive.Linq;
using MelraLin.Collect.AxioForce.Wrappers;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Rx;
using Stateless;
using UnitsNet.NumberExtensions.NumberToFrequency;
using UnitsNet;
using MotionCatalyst.Logging;
using MelraLin.Utils.Types.Extensions;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;
using ForcePlateDataChannels = MelraLin.Collect.Core.ForcePlate.ForcePlateDataChannels;

namespace MelraLin.Collect.AxioForce;

/// <summary>
/// Streams force plate data from an AxioForce device via the native wrapper.
/// </summary>
public sealed partial class ForcePlateStreamerAxioForce : IForcePlateStreamer, IDisposable
{
    private static readonly IReadOnlyList<int> DesiredChannelIndices = ForcePlateDataChannels.V2Indices.AllChannels;
    private static readonly IReadOnlyList<int> DesiredChannelIndicesLookup = ForcePlateDataChannels.V2Indices.AllChannelsLookup;
    private static readonly Frequency SampleRate = 1000.Hertz();

    // Quick tare. Events arrive at roughly this rate; only used for the minimum sample count
    // of the load gate window.
    private const double EventRateHz = 464;

    // Settle gate: recent samples must be flat and unloaded before a tare;
    // huge spread or big peaks mean measurement/motion is in progress and must not be nulled.
    private static readonly TimeSpan QuickTareLoadGateWindow = TimeSpan.FromMilliseconds(300);
    private static readonly double MaxUnloadedPeakForceNewtons = Force.FromKilogramsForce(2.0).Newtons;
    private static readonly double MaxForceVariationNewtons = Force.FromKilogramsForce(0.5).Newtons;
    private const double MaxMomentVariationNewtonMeters = 5.0;

    // Confirmation that the tare actually completed: the SDK announces completion by
    // suppressing value events for a PSS-specific interval; the new zero starts right after
    // it. Longer gaps (whole-second corrections) are not accepted as completion evidence.
    private static readonly TimeSpan QuickTareCompletionTimeout = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan QuickTareResidualWindow = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan QuickTareSuppressionThreshold = TimeSpan.FromMilliseconds(50);
    private static readonly TimeSpan QuickTareMaxSuppressionGap = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan QuickTarePollInterval = TimeSpan.FromMilliseconds(25);
    private static readonly TimeSpan DataFlowStartTimeout = TimeSpan.FromSeconds(10);

    // Post-tare residual: over the window right after the suppression interval the channels
    // must be centered around zero (no load left after the tare).
    private static readonly double MaxResidualForceNewtons = Force.FromKilogramsForce(2.0).Newtons;
    private const double MaxResidualMomentNewtonMeters = 5.0;
    private const int MinPostSuppressionSamples = 10;

    private readonly AxioForceNativeWrapper _nativeWrapper;
    private readonly ISchedulers _schedulers;
    private readonly TimeProvider _timeProvider;
    private readonly string _deviceName;

    private readonly StateMachine<ForcePlateDeviceState, ForcePlateDeviceStateTrigger> _state;

    private IDisposable? _dataSubscription;
    private bool _deviceStarted;
    private bool _isDisposed;

    /// <summary>
    /// This is the batch interval for the Read buffer; it is unrelated to the tare timing
    /// constants.
    /// </summary>
    private readonly TimeSpan BufferingTime = 50.ms();
    private readonly System.Threading.Lock _syncRoot = new();
    private List<RawForceSample> _samples = new();

    public ForcePlateStreamerAxioForce(
        ForcePlateIdentifier identifier,
        ForcePlateAddress address,
        AxioForceNativeWrapper nativeWrapper,
        ISchedulers schedulers,
        TimeProvider? timeProvider = null)
    {
        Identifier = identifier;
        this.Address = address;
        this._nativeWrapper = nativeWrapper ?? throw new ArgumentNullException(nameof(nativeWrapper));
        this._schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        this._timeProvider = timeProvider ?? TimeProvider.System;

        var deviceName = ForcePlateIdentifierAxioForce.GetDeviceId(identifier);
        this._deviceName = (
            deviceName is null
                ? throw new ArgumentException("Invalid identifier - could not extract device Id.", nameof(identifier))
                : deviceName
        );

        this._state = new StateMachine<ForcePlateDeviceState, ForcePlateDeviceStateTrigger>(
            ForcePlateDeviceState.Uninitialized);
        SetupStateMachine(this._state);
    }

    public ForcePlateDataVersion DataVersion => ForcePlateDataVersion.V2;

    public ForcePlateIdentifier Identifier { get; }

    public ForcePlateAddress Address { get; }

    public bool Measuring => this._state.IsInState(ForcePlateDeviceState.Measuring);

    public bool Ready => this._state.State is ForcePlateDeviceState.Measuring or ForcePlateDeviceState.Idle &&
                         (this._state.State == ForcePlateDeviceState.Idle ||
                          this._nativeWrapper.IsDeviceReady(this._deviceName));

    public bool SupportsHardwareTare => true;

    public ZeroLevelMethod ZeroLevelMethod => ZeroLevelMethod.Normal;

    public void Dispose()
    {
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            // Only Measuring has an exit action that pauses the device. Stop fired from another
            // state would do nothing or be ignored.
            if (this._state.IsInState(ForcePlateDeviceState.Measuring) &&
                this._state.CanFire(ForcePlateDeviceStateTrigger.Stop))
            {
                this._state.Fire(ForcePlateDeviceStateTrigger.Stop);
            }

            this._dataSubscription?.Dispose();
        }
        finally
        {
            // The flag is set in finally, so a throwing stop still marks the object disposed and a
            // second Dispose returns at once.
            this._isDisposed = true;
        }
    }

    public void Initialize()
    {
        this._state.Fire(ForcePlateDeviceStateTrigger.Initialize);
    }

    public RawForceSampleList Read(TimeSpan timeout)
    {
        if (!this._state.IsInState(ForcePlateDeviceState.Measuring))
        {
            // When not started, an empty list is returned rather than throwing, so a polling
            // caller can keep reading across pause and error.
            return new RawForceSampleList(DataVersion, Identifier, Array.Empty<RawForceSample>());
        }

        try
        {
            using (this._syncRoot.EnterScope())
            {
                // The current list is handed to the caller and replaced by a fresh one under the
                // lock. Each sample is therefore returned exactly once, and the returned list is
                // never written again.
                var fromBeginning = this._samples;
                if (fromBeginning.Count == 0)
                {
                    return new RawForceSampleList(DataVersion, Identifier, Array.Empty<RawForceSample>());
                }

                this._samples = CreateNewSamplesList();
                return new RawForceSampleList(DataVersion, Identifier, fromBeginning);
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Error reading AxioForce samples.");
            return new RawForceSampleList(DataVersion, Identifier, Array.Empty<RawForceSample>());
        }
    }

    /// <summary>
    /// Resets the device tare level using the AxioForce tare API (async, does NOT pause/resume
    /// the data stream). The tare is verified the same way as <see cref="TryQuickTareAsync"/>:
    /// the SDK announces completion by suppressing value events for a PSS-specific interval; if
    /// that is not observed, the tare is treated as unconfirmed.
    /// </summary>
    public async Task<bool> PrepareForCalibrationAsync(CancellationToken ct = default)
    {
        Log.Collect.Info($"Preparing AxioForce device '{this._deviceName}' for calibration (async, output-suppression detection).");

        // The recorder subscribes to the raw stream independently of the Read buffer. Tare
        // inspection therefore does not consume samples meant for the recording pipeline.
        using var recorder = new TareStreamRecorder(this._nativeWrapper.DataStream, this._deviceName, this._timeProvider);

        // Wait for data flow to actually start on the (presumably already running) device.
        if (!await recorder.WaitForFirstSampleAsync(DataFlowStartTimeout, QuickTarePollInterval, ct)
                .ConfigureAwait(false))
        {
            Log.Collect.Warn($"No data received from '{this._deviceName}' within {DataFlowStartTimeout.TotalSeconds:0.#} s.");
            return false;
        }

        // The count is captured before RequestTare, so the gap scan covers every event from the
        // moment of the request.
        var tareScanStart = recorder.Count;
        if (!this._nativeWrapper.RequestTare(this._deviceName))
        {
            Log.Collect.Warn($"SDK tare request failed for device '{this._deviceName}'.");
            return false;
        }

        var confirmationIndex = await ConfirmTareAppliedAsync(recorder, tareScanStart, QuickTareCompletionTimeout, ct)
            .ConfigureAwait(false);
        if (confirmationIndex < 0)
        {
            Log.Collect.Warn($"SDK tare for '{this._deviceName}' — tare did not complete (no output-suppression interval observed) within {QuickTareCompletionTimeout.TotalSeconds:0.#} s.");
            return false;
        }

        Log.Collect.Info($"SDK tare completed for device '{this._deviceName}' (async, device stayed running).");
        return true;
    }

    public async Task<QuickTareResult> TryQuickTareAsync(
        QuickTareMode mode = QuickTareMode.Opportunistic,
        CancellationToken ct = default)
    {
        if (!this._state.IsInState(ForcePlateDeviceState.Measuring) ||
            !this._nativeWrapper.IsDeviceReady(this._deviceName))
        {
            Log.Collect.Debug($"Quick tare skipped for '{this._deviceName}' — device is not streaming.");
            return QuickTareResult.DeviceNotReady;
        }

        using var recorder = new TareStreamRecorder(this._nativeWrapper.DataStream, this._deviceName, this._timeProvider);

        // Settle gate: record the gate window and make sure the plate is unloaded and steady
        // before nulling; nulling over a non-constant load corrupts the measurement.
        await Task.Delay(QuickTareLoadGateWindow, this._timeProvider, ct).ConfigureAwait(false);
        var gateWindow = recorder.Snapshot();
        // The gate needs at least half the expected event count: 0.3 s × 464 Hz / 2 ≈ 70 samples.
        // Fewer means the stream is stalling, and the load check below would rest on too little
        // data.
        if (gateWindow.Length < QuickTareLoadGateWindow.TotalSeconds * EventRateHz / 2)
        {
            Log.Collect.Debug($"Quick tare skipped for '{this._deviceName}' — too few samples ({gateWindow.Length}) in gate window.");
            return QuickTareResult.DeviceNotReady;
        }

        var busyReason = DescribeLoadOrInstability(gateWindow, biasRecovery: mode == QuickTareMode.BiasRecovery);
        if (busyReason is not null)
        {
            Log.Collect.Debug($"Quick tare skipped for '{this._deviceName}' ({mode}) — {busyReason}");
            return QuickTareResult.StillLoaded;
        }

        // State is checked again after the gate delay, because the plate may have been stopped or
        // faulted during the 300 ms wait.
        if (!this._state.IsInState(ForcePlateDeviceState.Measuring) ||
            !this._nativeWrapper.IsDeviceReady(this._deviceName))
        {
            Log.Collect.Debug($"Quick tare skipped for '{this._deviceName}' — device left streaming during the load gate.");
            return QuickTareResult.DeviceNotReady;
        }

        // Mark where to start looking for the zero after the tare callback.
        var tareScanStart = recorder.Count;

        if (!this._nativeWrapper.RequestTare(this._deviceName))
        {
            Log.Collect.Warn($"Quick tare request rejected for device '{this._deviceName}'.");
            return QuickTareResult.RequestFailed;
        }

        // Verify the tare actually completed: the SDK emits a suppression gap (no value events
        // for > ~50 ms) right before the zero is applied. Whole-second corrections observed
        // after the callback are not accepted as completion evidence.
        var confirmationIndex = await ConfirmTareAppliedAsync(recorder, tareScanStart, QuickTareCompletionTimeout, ct)
            .ConfigureAwait(false);
        if (confirmationIndex < 0)
        {
            Log.Collect.Warn($"Quick tare for '{this._deviceName}' — tare did not complete (no output-suppression interval observed) within {QuickTareCompletionTimeout.TotalSeconds:0.#} s. The tare may still complete in the background.");
            return QuickTareResult.IssuedButVerificationUncertain;
        }

        // Analyze the window right after the suppression interval: it must show no residual
        // load. The sample right before the previous event gives the gap width.
        var postCallback = recorder.SnapshotFrom(confirmationIndex - 1);
        // postCallback starts one sample before the first zeroed event, so [1] − [0] is the
        // suppression gap itself. The confirmation index is at least 1, so index 0 exists.
        var gap = postCallback[1].Timestamp - postCallback[0].Timestamp;
        // Element 0 is the last pre-tare sample, so it is excluded from the count of
        // post-suppression samples.
        var postCallbackSamples = postCallback.Length - 1;
        if (postCallbackSamples < MinPostSuppressionSamples)
        {
            Log.Collect.Warn(
                $"Quick tare for '{this._deviceName}' — only {postCallbackSamples} samples after the suppression " +
                "interval, too few to trust the new zero.");
            return QuickTareResult.IssuedButVerificationUncertain;
        }

        var residualProblem = DescribeResidualLoad(postCallback);
        if (residualProblem is not null)
        {
            Log.Collect.Warn($"Quick tare for '{this._deviceName}' left a residual load — {residualProblem} — keeping existing zero level.");
            return QuickTareResult.ResidualLoad;
        }

        Log.Collect.Info($"Quick tare completed for '{this._deviceName}' ({mode}): SDK suppressed output for {gap.TotalMilliseconds:0} ms.");
        return QuickTareResult.Succeeded;
    }

    /// <summary>
    /// Waits for the SDK tare completion marker: a suppression gap between two data events
    /// recorded after the tare request. The PSS-specific completion marker is the suppression
    /// interval (> ~50 ms without value events) that appears right after the tare request. The
    /// new zero is active starting at the first event after that interval.
    /// Returns the index of the first post-suppression event, or -1 if the marker was not
    /// observed. Once found, waits until the residual window after that event is recorded.
    /// </summary>
    private async Task<int> ConfirmTareAppliedAsync(
        TareStreamRecorder recorder, int startScanIndex, TimeSpan timeout, CancellationToken ct)
    {
        var tareStart = this._timeProvider.GetTimestamp();
        // The scan compares each sample with the one before it, so it must start at 1 or later.
        // Gaps that ended before the tare request are never considered.
        var scanIndex = Math.Max(1, startScanIndex);
        var firstZeroedSampleIndex = -1;

        while (this._timeProvider.GetElapsedTime(tareStart) < timeout)
        {
            await Task.Delay(QuickTarePollInterval, this._timeProvider, ct).ConfigureAwait(false);

            var count = recorder.Count;
            while (scanIndex < count)
            {
                var gap = recorder.Get(scanIndex).Timestamp - recorder.Get(scanIndex - 1).Timestamp;
                // Only gaps in the range (50 ms, 500 ms] count as completion. Shorter gaps are
                // normal jitter, and longer gaps are whole-second corrections, not the tare
                // marker.
                if (gap > QuickTareSuppressionThreshold && gap <= QuickTareMaxSuppressionGap)
                {
                    firstZeroedSampleIndex = scanIndex;
                    break;
                }

                scanIndex++;
            }

            if (firstZeroedSampleIndex >= 0)
            {
                break;
            }
        }

        if (firstZeroedSampleIndex < 0)
        {
            return -1;
        }

        // Wait until the residual window after the first zeroed sample has been recorded.
        var deadline = timeout + QuickTareResidualWindow;
        while (this._timeProvider.GetElapsedTime(tareStart) < deadline)
        {
            var count = recorder.Count;
            // count is at least firstZeroedSampleIndex + 1 here, so count − 1 is a valid index.
            if (recorder.Get(count - 1).Timestamp -
                recorder.Get(firstZeroedSampleIndex).Timestamp >= QuickTareResidualWindow)
            {
                break;
            }

            await Task.Delay(QuickTarePollInterval, this._timeProvider, ct).ConfigureAwait(false);
        }

        return firstZeroedSampleIndex;
    }

    /// <summary>
    /// Reports why the window is not fit for quick tare (load on the plate or too much
    /// variation on a channel), or null if it is.
    /// </summary>
    internal static string? DescribeLoadOrInstability(
        (TimeSpan Timestamp, ForceValues Values)[] window, bool biasRecovery)
    {
        // A non-empty window is assumed; the caller only reaches this point after the
        // minimum-sample check.
        var first = window[0].Values;
        Span<float> minValues = [first.Fx, first.Fy, first.Fz, first.Mx, first.My, first.Mz];
        Span<float> maxValues = [first.Fx, first.Fy, first.Fz, first.Mx, first.My, first.Mz];
        for (var i = 1; i < window.Length; i++)
        {
            var values = window[i].Values;
            for (var ch = 0; ch < 6; ch++)
            {
                var value = values[ch];
                if (value < minValues[ch]) minValues[ch] = value;
                if (value > maxValues[ch]) maxValues[ch] = value;
            }
        }

        // Channel 2 is Fz. Upward and downward peaks are checked separately, so a negative offset
        // can be allowed during bias recovery.
        double upwardPeakForce = maxValues[2];
        double downwardPeakForce = minValues[2];

        if (upwardPeakForce > MaxUnloadedPeakForceNewtons)
        {
            return $"load detected (peak Fz {Force.FromNewtons(upwardPeakForce).KilogramsForce:0.0} kg).";
        }

        // In bias-recovery mode a large negative Fz offset is tolerated, because that offset is
        // what the tare is meant to remove. A positive peak still counts as load.
        if (!biasRecovery && -downwardPeakForce > MaxUnloadedPeakForceNewtons)
        {
            return $"load detected (peak Fz {Force.FromNewtons(downwardPeakForce).KilogramsForce:0.0} kg).";
        }

        for (var ch = 0; ch < 3; ch++)
        {
            // Variation is half the peak-to-peak range. For example, a range of 4 N on Fx gives ±2
            // N. This is checked against 0.5 kgf ≈ 4.9 N.
            if ((maxValues[ch] - minValues[ch]) / 2f > MaxForceVariationNewtons)
            {
                return $"force variation too high (±{(maxValues[ch] - minValues[ch]) / 2f:0.0} N on channel {ch}).";
            }
        }

        for (var ch = 3; ch < 6; ch++)
        {
            if ((maxValues[ch] - minValues[ch]) / 2f > MaxMomentVariationNewtonMeters)
            {
                return $"moment variation too high (±{(maxValues[ch] - minValues[ch]) / 2f:0.0} Nm on channel {ch}).";
            }
        }

        return null;
    }

    /// <summary>
    /// Reports a problem with the window right after the suppression interval. The new zero
    /// is active then, so the channels must be centered around zero: residual force below
    /// 2 kg per channel and residual moment below 5 Nm per channel.
    /// </summary>
    internal static string? DescribeResidualLoad((TimeSpan Timestamp, ForceValues Values)[] tail)
    {
        // Element 0 is the pre-suppression sample supplied for the gap width, so it is left out of
        // the mean.
        var count = tail.Length - 1;
        if (count <= 0)
        {
            return "no post-suppression samples.";
        }

        Span<double> sums = stackalloc double[6];
        for (var i = 1; i < tail.Length; i++)
        {
            var values = tail[i].Values;
            for (var ch = 0; ch < 6; ch++)
            {
                sums[ch] += values[ch];
            }
        }

        for (var ch = 0; ch < 3; ch++)
        {
            // The mean must lie within ±2 kgf ≈ 19.6 N. The mean is used rather than the peak, so
            // noise around a true zero passes.
            var residualForce = sums[ch] / count;
            if (Math.Abs(residualForce) > MaxResidualForceNewtons)
            {
                return $"residual force {Force.FromNewtons(residualForce).KilogramsForce:0.0} kg on channel {ch}.";
            }
        }

        for (var ch = 3; ch < 6; ch++)
        {
            var residual = sums[ch] / count;
            if (Math.Abs(residual) > MaxResidualMomentNewtonMeters)
            {
                return $"residual moment {residual:0.0} Nm on channel {ch}.";
            }
        }

        return null;
    }

    public IDisposable Start()
    {
        this._state.Fire(ForcePlateDeviceStateTrigger.Start);
        return System.Reactive.Disposables.Disposable.Create(this.Stop);
    }

    private void Stop()
    {
        this._state.Fire(ForcePlateDeviceStateTrigger.Stop);
    }

    private void DoInitialize()
    {
        this._state.Fire(ForcePlateDeviceStateTrigger.InitializeCompleted);
    }

    private static List<RawForceSample> CreateNewSamplesList() => new();

    private void DoStart()
    {
        try
        {
            using (this._syncRoot.EnterScope())
            {
                // A new list at start discards samples left over from before a pause.
                this._samples = CreateNewSamplesList();

                // The filter by device name is needed because the wrapper's stream carries events
                // for every device. Buffering in 50 ms batches keeps lock entries per event low.
                this._dataSubscription = this._nativeWrapper.DataStream
                    .ObserveOn(this._schedulers.Default)
                    .Where(evt => evt.DeviceName == this._deviceName)
                    .Buffer(this.BufferingTime)
                    .Subscribe(
                        this.ProcessDataBatch,
                        error => {
                            Log.Collect.Error(error, $"Data subscription error for AxioForce device '{this._deviceName}'");
                            // CanFire is checked because this callback can arrive after the state
                            // has left Measuring. Firing there would hit the unhandled-trigger path.
                            if (this._state.CanFire(ForcePlateDeviceStateTrigger.ErrorOccurred))
                            {
                                this._state.Fire(ForcePlateDeviceStateTrigger.ErrorOccurred);
                            }
                        },
                        () => {
                            Log.Collect.Trace($"Data subscription completed for device '{this._deviceName}'");
                        }
                    );
            }

            var success = false;
            // After a successful pause, the device is resumed rather than restarted. If resume
            // fails, the code falls back to a full start and resets the flag first, so a failed
            // start leaves it false.
            if (!this._deviceStarted)
            {
                success = this._nativeWrapper.StartDevice(this._deviceName);
                if (success)
                {
                    this._deviceStarted = true;
                }
            }
            else
            {
                success = this._nativeWrapper.ResumeDevice(this._deviceName);
                if (!success)
                {
                    this._deviceStarted = false;
                    success = this._nativeWrapper.StartDevice(this._deviceName);
                    if (success)
                    {
                        this._deviceStarted = true;
                    }
                }
            }

            if (!success)
            {
                Log.Collect.Error($"Failed to start AxioForce device: {this._deviceName}");
                this._state.Fire(ForcePlateDeviceStateTrigger.ErrorOccurred);
                return;
            }

            Log.Collect.Info($"AxioForce device started: '{this._deviceName}'");
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Error starting AxioForce device: {this._deviceName}");
            this._state.Fire(ForcePlateDeviceStateTrigger.ErrorOccurred);
        }
    }

    private void DoStop()
    {
        try
        {
            // A failed pause clears _deviceStarted, so the next start uses StartDevice instead of
            // ResumeDevice.
            var pausedSuccessfully = this._nativeWrapper.PauseDevice(this._deviceName);
            if (!pausedSuccessfully)
            {
                this._deviceStarted = false;
                Log.Collect.Warn($"Failed to pause AxioForce device '{this._deviceName}', fell back to full stop.");
            }

            this._dataSubscription?.Dispose();
            this._dataSubscription = null;

            Log.Collect.Debug($"Paused AxioForce device: {this._deviceName}");
        }
        catch (Exception ex)
        {
            this._deviceStarted = false;
            Log.Collect.Error(ex, $"Error pausing AxioForce device: {this._deviceName}");
            this._state.Fire(ForcePlateDeviceStateTrigger.ErrorOccurred);
        }
    }

    private void ProcessDataBatch(IList<DataEvent> events)
    {
        try
        {
            if (events.Count == 0)
            {
                return;
            }

            using (this._syncRoot.EnterScope())
            {
                foreach (var evt in events)
                {
                    this._samples.Add(new RawForceSample(
                        ForcePlateStreamerAxioForce.DesiredChannelIndices,
                        ForcePlateStreamerAxioForce.DesiredChannelIndicesLookup,
                        evt.Values.ToArray(),
                        evt.Timestamp));
                }
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"ProcessDataBatch error for AxioForce device '{this._deviceName}'");
            if (this._state.CanFire(ForcePlateDeviceStateTrigger.ErrorOccurred))
            {
                this._state.Fire(ForcePlateDeviceStateTrigger.ErrorOccurred);
            }
        }
    }

    /// <summary>
    /// Buffers every stream event for the current device so a tare can inspect the full
    /// burst (suppression, whole-second corrections, settling).
    /// </summary>
    private sealed class TareStreamRecorder : IDisposable
    {
        private readonly object _lock = new();
        private readonly List<(TimeSpan Timestamp, ForceValues Values)> _recorded = new(4096);
        private readonly IDisposable _subscription;
        private readonly TimeProvider _timeProvider;

        public TareStreamRecorder(IObservable<DataEvent> stream, string deviceName, TimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
            _subscription = stream
                .Where(evt => evt.DeviceName == deviceName)
                .Subscribe(evt =>
                {
                    lock (_lock)
                    {
                        _recorded.Add((evt.Timestamp, evt.Values));
                    }
                });
        }

        public int Count
        {
            get { lock (_lock) return _recorded.Count; }
        }

        public (TimeSpan Timestamp, ForceValues Values) Get(int index)
        {
            lock (_lock) return _recorded[index];
        }

        public (TimeSpan Timestamp, ForceValues Values)[] Snapshot()
        {
            lock (_lock) return _recorded.ToArray();
        }

        public (TimeSpan Timestamp, ForceValues Values)[] SnapshotFrom(int startIndex)
        {
            lock (_lock)
            {
                // startIndex must not exceed Count. Here it is always a confirmation index minus
                // 1, which is at least 0.
                var count = _recorded.Count - startIndex;
                var copy = new (TimeSpan, ForceValues)[count];
                _recorded.CopyTo(startIndex, copy, 0, count);
                return copy;
            }
        }

        public async Task<bool> WaitForFirstSampleAsync(TimeSpan timeout, TimeSpan pollInterval, CancellationToken ct)
        {
            var start = _timeProvider.GetTimestamp();
            while (Count == 0 && _timeProvider.GetElapsedTime(start) < timeout)
            {
                await Task.Delay(pollInterval, _timeProvider, ct).ConfigureAwait(false);
            }

            return Count > 0;
        }

        /// <summary>
        /// The recorder stops collecting on dispose; both callers scope it with using.
        /// </summary>
        public void Dispose() => _subscription.Dispose();
    }
}
