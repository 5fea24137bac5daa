/*
 * Runs one force plate as a capture data source. A start waits for any calibration that is already
 * running and recalibrates if the plate is not calibrated. It then builds a ring buffer sized from
 * the capture duration plus a trigger-delay compensation, hands the device that buffer, and later
 * turns the filled buffer into one take capture source. Start, stop and dispose can race, so they
 * change their shared fields under `_syncRoot`, and each start attempt is tracked by the
 * `CancellationTokenSource` it captured. Stop and dispose swap that source out, and any attempt
 * whose source no longer matches returns quietly. Hardware work runs through `_hardware`, outside
 * the lock.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using MelraLin.Utils;
using TelnoRen.Utilities.Time;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;

namespace TelnoRen.Model.Capture;

public sealed class CaptureModelSourceForcePlate : CaptureModelSourceDataDeviceBase
{
    private readonly ICaptureSettings _captureSettings;
    private readonly ICurrentCaptureParametersModel _currentCaptureParameters;
    private readonly DeviceLayoutSettings _deviceLayoutSettings;
    private readonly ForcePlateDeviceWithInfo _deviceWithInfo;
    private readonly IFileStorageService _fileStorageService;
    private readonly ForcePlateDeviceSettings _forcePlateSettings;
    private readonly IForcePlateVersion _forcePlateVersion;
    private readonly HardwareDeviceCalibrationModel _hardwareDeviceCalibration;
    private readonly IPleaseWaitModel _pleaseWaitModel;
    private readonly ITakeDataFilesService _takeDataFiles;
    /// <summary>
    /// Updated by the capture-parameters subscription and read only when a start sizes its ring
    /// buffer.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;
    /// <summary>
    /// Holds the two constructor subscriptions, so `Dispose` ends both.
    /// </summary>
    private readonly DisposableGroup _cds = new();
    /// <summary>
    /// Latest value pushed by the calibration model; anything other than `Calibrated` makes a start
    /// recalibrate first.
    /// </summary>
    private HardwareDeviceCalibrationState _calibrationState;
    private bool _isDisposed;

    public CaptureModelSourceForcePlate(
        ForcePlateDeviceWithInfo deviceWithInfo,
        IForcePlateVersion forcePlateVersion,
        ICaptureSettings captureSettings,
        HardwareSettings hardwareSettings,
        ITakeDataFilesService takeDataFiles,
        IControlCaptureStateService controlCaptureStateService,
        IPleaseWaitModel pleaseWaitModel,
        DeviceLayoutSettings deviceLayoutSettings,
        IFileStorageService fileStorageService,
        ICurrentCaptureParametersModel currentCaptureParameters,
        IPrecisionClockFactory clockFactory,
        TimeProvider? timeProvider = null,
        SerialHardwareExecutor? hardware = null)
        : base($"{deviceWithInfo.Info.Identifier.Type} {deviceWithInfo.Info.Identifier.Identifier}",
               deviceWithInfo.Device, currentCaptureParameters, clockFactory)
    {
        _deviceWithInfo = deviceWithInfo;
        _forcePlateVersion = forcePlateVersion ?? throw new ArgumentNullException(nameof(forcePlateVersion));
        _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
        _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));

        // Per-plate settings, found by the device identifier and passed to every ring buffer this
        // source creates.
        _forcePlateSettings = hardwareSettings.GetForcePlateSettings(deviceWithInfo.Device.Identifier);
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));

        _currentCaptureParameters = currentCaptureParameters ?? throw new ArgumentNullException(nameof(currentCaptureParameters));

        Identifier = deviceWithInfo.Device.Identifier;

        _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
        _timeProvider = timeProvider;
        _hardware = hardware ?? SerialHardwareExecutor.Inline();

        // Owned by this source and disposed in `Dispose` after the subscriptions.
        _hardwareDeviceCalibration = new HardwareDeviceCalibrationModel(_deviceWithInfo.Device, controlCaptureStateService, pleaseWaitModel);

        // Subscribing here means the start path reads the latest duration and calibration state
        // without asking for them.
        _currentCaptureParameters.CurrentCaptureParameters.Subscribe(parameters => { _captureDuration = parameters.CaptureDuration; })
                                  .AddTo(_cds);

        _hardwareDeviceCalibration.CalibrationState.Subscribe(s => { _calibrationState = s; })
                                  .AddTo(_cds);
    }

    public event Action<TimeSpan?>? Trigger;
    /// <summary>
    /// Set only when a start wins the race, and cleared once a take capture source has taken it.
    /// </summary>
    public IForcePlateDataBuffer? Buffer { get; private set; }
    public ForcePlateDeviceWithInfo DeviceWithInfo => _deviceWithInfo;
    public ForcePlateIdentifier Identifier { get; }

    protected override IBufferingDataIntervalDevice DataIntervalDevice => Buffer!;

    /// <summary>
    /// As an iterator, nothing here runs until enumeration. It yields at most one source, and none
    /// when no start has installed a buffer.
    /// </summary>
    public override IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval, TimeSpan triggerTime)
    {
        lock (_syncRoot)
        {
            if (Buffer != null)
            {
                yield return new TakeCaptureSourceForcePlate(this,
                                                             _forcePlateVersion,
                                                             Buffer,
                                                             captureTimeInterval,
                                                             _captureSettings,
                                                             _takeDataFiles,
                                                             _deviceLayoutSettings,
                                                             _fileStorageService,
                                                             _currentCaptureParameters,
                                                             _deviceWithInfo.RouteLayoutPositionId,
                                                             _deviceWithInfo.RoutedByPlan);
            }

            // Cleared so one buffer is never handed to two takes; `_streamingBuffer` keeps the
            // reference, so `StopBufferingAsync(takeBuffer)` can still match it.
            Buffer = null;
        }
    }

    /// <summary>
    /// Repeated calls return at once because of `_isDisposed`.
    /// </summary>
    public override void Dispose()
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Cancelling first makes any start still in flight see a replaced `_stopStarting`
                // and back out.
                CancelStarting();
                // Not awaited, so a failure is logged with this message instead of being thrown; a
                // null scope just runs an empty action.
                StopHardwareAsync(_startScope, "Failed to stop " + Name + " when its capture source was disposed");
                _startScope = null;
                _streamingBuffer = null;
                _cds.Dispose();
                _hardwareDeviceCalibration.Dispose();
            }
            finally
            {
                // In `finally`, so the base is disposed and the flag is set even when a step above
                // throws.
                base.Dispose();
                _isDisposed = true;
            }
        }
    }

    public override DeviceType DeviceType => DeviceType.ForcePlate;

    public override async Task StartBufferingAsync(CancellationToken ct = default)
    {
        CancellationTokenSource? stopStarting;
        CancellationToken stopToken;
        lock (_syncRoot)
        {
            // A second call while a device scope is installed, or after dispose, does nothing.
            if (_isDisposed || _startScope != null)
            {
                return;
            }

            // Concurrent starts share one source, so a single stop cancels all of them together.
            stopStarting = _stopStarting ?? (_stopStarting = new CancellationTokenSource());
            stopToken = stopStarting.Token;
        }

        // linked source, so a Stop (which cancels _stopStarting) also
        // interrupts a wait on a running calibration.
        using var waitCts = CancellationTokenSource.CreateLinkedTokenSource(ct, stopToken);

        try
        {
            // Blocks while another calibration of the device is running. Through the linked token,
            // either the caller or a stop can end the wait.
            await RunningCalibrationWait
                  .UntilFinishedAsync(_deviceWithInfo.Device.CalibrationTaskFactory, Name, "force plate",
                                      _pleaseWaitModel, waitCts.Token, _timeProvider)
                  .ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (stopToken.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            Log.Collect.Info($"{Name} was stopped while it waited for a calibration, so it does not start.");
            return;
        }

        var recalibrate = false;
        lock (_syncRoot)
        {
            // Re-checked after the await, because a stop or dispose during the wait replaced or
            // cleared `_stopStarting`.
            if (_isDisposed || !ReferenceEquals(stopStarting, _stopStarting))
            {
                return;
            }

            // A concurrent start that shared the same source may already have installed its scope.
            if (_startScope != null)
            {
                return;
            }

            // The decision is taken under the lock, but the calibration itself runs below, outside
            // it.
            if (_calibrationState == HardwareDeviceCalibrationState.Calibrated)
            {
                Log.Collect.Info("Calibration OK, starting measurement.");
            }
            else
            {
                Log.Collect.Warn("Need to recalibrate before starting measurement.");
                recalibrate = true;
            }
        }

        if (recalibrate)
        {
            // The check runs on the hardware executor, so a stop queued before it still wins; a
            // null task means this attempt was overtaken.
            var calibrateTask = await _hardware.Run(() =>
            {
                if (!IsCurrentStart(stopStarting, ct))
                {
                    return null;
                }

                return _hardwareDeviceCalibration.CalibrateAsync(false, ct);
            }).ConfigureAwait(false);
            if (calibrateTask == null)
            {
                return;
            }
            var isCalibrated = await calibrateTask.ConfigureAwait(false);

            // A failure or a user cancel reports the plate's calibration results through its own
            // exception type.
            var failed = isCalibrated.Result switch
                         {
                             CalibrationEndedResult.CalibrationFailedDueToErrors => true,
                             CalibrationEndedResult.CalibrationCanceledByUser => true,
                             _ => false
                         };

            if (failed)
            {
                throw new CalibrationFailedOnPlateException(isCalibrated.Result,
                                                            isCalibrated.CalibrationResults);
            }

            // Any other result that still lacks `Success` cannot start a measurement either.
            if (!isCalibrated.Success)
            {
                throw new CalibrationCouldNotStartException(
                    "Can't start, calibration either failed or was canceled by user.");
            }
        }

        HardwareStart start;
        Task hardwareStart;
        IForcePlateDataBuffer newBuffer;
        lock (_syncRoot)
        {
            if (_isDisposed || !ReferenceEquals(stopStarting, _stopStarting))
            {
                return;
            }

            if (_startScope != null)
            {
                return;
            }

            // The buffer covers the capture plus the trigger-delay compensation. For example, a 2
            // s capture with a helper result of 500 ms gives a 2.5 s ring buffer.
            var compensatedDuration = _captureDuration + ExtendCaptureBufferHelper.CompensateForTriggerDelay(
                _hardwareSettings.LaunchMonitor.TriggerDelayMs,
                _hardwareSettings.LaunchMonitor.LaunchMonitor);

            // The buffer is created here but only installed once the device has been handed out.
            newBuffer = new ForcePlateDataRingBuffer(compensatedDuration, _forcePlateSettings, _forcePlateVersion);
        }

        (start, hardwareStart) = await _hardware.Run(() => StartHardware(stopStarting, newBuffer, ct)).ConfigureAwait(false);

        // `Started` falls through. `Busy` means the device is held by another user, and
        // `Overtaken` means a stop, dispose or other start won, so it returns without error.
        switch (start)
        {
            case HardwareStart.Busy:
                throw CaptureModelExceptionType.DeviceBusy(Name);

            case HardwareStart.Overtaken:
                return;
        }

        // Best-effort quick tare while the measurement runs. Fire and forget, a failed
        // attempt is only a missed opportunity, never a capture error.
        StartQuickTareInBackground();

        // The task returned by the base start, which completes when base buffering has started.
        await hardwareStart;
    }

    /// <summary>
    /// The returned handle comes straight from the device, and disposing it ends the suspension.
    /// </summary>
    public IDisposable SuspendRoutineTares() => _deviceWithInfo.Device.SuspendRoutineTares();

    /// <summary>
    /// Best-effort quick tare while a capture measures.
    /// Fire and forget: a failed attempt is only a missed opportunity.
    /// </summary>
    private void StartQuickTareInBackground() => _ = Task.Run(async () =>
    {
        // Runs on the thread pool, so exceptions are caught here; nothing observes the task.
        try
        {
            // A cancellation is ignored silently, and any other exception is only logged as a
            // warning.
            await _deviceWithInfo.Device.TryQuickTareAsync().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, $"Quick tare attempt failed for force plate {Identifier}.");
        }
    });

    /// <summary>
    /// Hands the device out and only installs the new state after that already happened, so disposing
    /// a capture that bailed out here can't null the state of the capture that actually won.
    /// </summary>
    private (HardwareStart, Task HardwareStart) StartHardware(CancellationTokenSource stopStarting, IForcePlateDataBuffer buffer, CancellationToken ct)
    {
        // Checked before touching the device, so an attempt that was overtaken never claims it.
        if (!IsCurrentStart(stopStarting, ct))
        {
            return (HardwareStart.Overtaken, Task.CompletedTask);
        }

        // A null scope means the device refused the hand-out, reported as `Busy`.
        var startScope = _deviceWithInfo.Device.TryStartForCapture(buffer);
        if (startScope == null)
        {
            return (HardwareStart.Busy, Task.CompletedTask);
        }

        // Checked again after the hand-out, because a stop or another start can land between the
        // first check and here.
        lock (_syncRoot)
        {
            if (!_isDisposed && ReferenceEquals(stopStarting, _stopStarting) && _startScope == null && !ct.IsCancellationRequested)
            {
                Buffer = buffer;
                _streamingBuffer = buffer;
                _startScope = startScope;

                // The base start is begun inside the lock but not awaited here; the caller awaits
                // the returned task.
                return (HardwareStart.Started, base.StartBufferingAsync(ct));
            }
        }

        // This attempt lost after claiming the device, so it releases its own scope and leaves the
        // winner's state untouched.
        startScope.Dispose();
        return (HardwareStart.Overtaken, Task.CompletedTask);
    }

    /// <summary>
    /// An attempt is current only while not disposed, still holding the live `_stopStarting`, with
    /// no scope installed and `ct` not cancelled.
    /// </summary>
    private bool IsCurrentStart(CancellationTokenSource stopStarting, CancellationToken ct)
    {
        lock (_syncRoot)
        {
            return !_isDisposed && ReferenceEquals(stopStarting, _stopStarting) && _startScope == null && !ct.IsCancellationRequested;
        }
    }


    /// <summary>
    /// Stops whatever is running, regardless of which take it belongs to.
    /// </summary>
    public override Task StopBufferingAsync()
    {
        lock (_syncRoot)
        {
            return StopBufferingLocked();
        }
    }

    /// <summary>
    /// Stops filling only the capture that owns <paramref name="takeBuffer"/>. Comparing the
    /// buffer under the same lock as the install keeps a capture's recording from being
    /// ended on behalf of an older buffer.
    /// </summary>
    internal Task StopBufferingAsync(IForcePlateDataBuffer takeBuffer)
    {
        ArgumentNullException.ThrowIfNull(takeBuffer, nameof(takeBuffer));

        lock (_syncRoot)
        {
            // A take whose buffer was replaced by a newer start gets a completed task, and the
            // newer recording keeps running.
            return !ReferenceEquals(_streamingBuffer, takeBuffer) ? Task.CompletedTask : StopBufferingLocked();
        }
    }

    /// <summary>The buffer-teardown body; the caller holds <c>_syncRoot</c>.</summary>
    private Task StopBufferingLocked()
    {
        // Cancels any start in flight first, so it cannot install state after this teardown.
        CancelStarting();

        // May be null when nothing started; `StopHardwareAsync` disposes with `?.`, so a null
        // scope is harmless.
        var startScope = _startScope!;
        _startScope = null;
        _streamingBuffer = null;

        // The state above is cleared synchronously; the hardware stop runs on the hardware
        // executor. Returns after both complete.
        var hardwareStop = base.StopBufferingAsync();
        var hardwareStartStop = StopHardwareAsync(startScope, null);

        // The returned task faults if either stop fails, because this path passes no failure
        // message to log.
        return Task.WhenAll(hardwareStop, hardwareStartStop);
    }

    /// <summary>
    /// Disposing the scope on the hardware executor orders it after any start work already queued
    /// there.
    /// </summary>
    private async Task StopHardwareAsync(IDisposable? startScope, string? failureMessage)
    {
        try
        {
            await _hardware.Run(() =>
            {
                startScope?.Dispose();
            }).ConfigureAwait(false);
        }
        catch (Exception e) when (failureMessage != null)
        {
            Log.Collect.Error(e, failureMessage);
        }
    }

    /// <summary>
    /// The caller holds `_syncRoot`; detaching first means the next start creates a fresh source.
    /// </summary>
    private void CancelStarting()
    {
        var stopStarting = _stopStarting;
        _stopStarting = null;

        if (stopStarting != null)
        {
            // Cancels without blocking and disposes the source once cancellation completes; starts
            // that still hold it compare by reference and never touch it again.
            _ = stopStarting.CancelAsync()
                            .ContinueWith((_, source) => ((CancellationTokenSource)source!).Dispose(),
                                          stopStarting,
                                          CancellationToken.None,
                                          TaskContinuationOptions.ExecuteSynchronously,
                                          TaskScheduler.Default);
        }
    }

    public override string ToString()
    {
        return $"{nameof(CaptureModelSourceForcePlate)}({Identifier})";
    }

    /// <summary>
    /// Its identity marks the current start generation; replacing or clearing it tells every older
    /// attempt to give up.
    /// </summary>
    private CancellationTokenSource? _stopStarting;
    /// <summary>
    /// The device hand-out of the winning start; non-null means buffering is running.
    /// </summary>
    private IDisposable? _startScope;
    /// <summary>
    /// The buffer currently being filled. Unlike `Buffer`, it survives the creation of the take
    /// capture source, until a stop.
    /// </summary>
    private IForcePlateDataBuffer? _streamingBuffer;
    private readonly HardwareSettings _hardwareSettings;
    private readonly TimeProvider? _timeProvider;
    private readonly SerialHardwareExecutor _hardware;

    /// <summary>
    /// Guards the start, stop and dispose state above; hardware calls are never made while holding
    /// it.
    /// </summary>
    private readonly object _syncRoot = new();

    /// <summary>How one start attempt ended.</summary>
    private enum HardwareStart
    {
        /// <summary>
        /// The device was claimed and this attempt's state was installed.
        /// </summary>
        Started,
        /// <summary>
        /// The device refused the hand-out, which surfaces as a device-busy exception.
        /// </summary>
        Busy,
        /// <summary>
        /// A stop, dispose, cancellation or other start made this attempt stale, and it ends
        /// without error.
        /// </summary>
        Overtaken
    }
}
