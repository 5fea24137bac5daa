/*
 * Wraps a pressure pad as a capture data source. A start waits for any running calibration, then
 * sizes a ring buffer from the current capture duration plus a pre-trigger allowance. It then
 * claims the pad on the serial hardware executor and continues with base buffering. Each start
 * attempt is identified by a CancellationTokenSource held in _stopStarting, which stop and dispose
 * cancel and clear. Each stage of a start re-checks under _syncRoot that its source is still
 * current, so a stop that arrives mid-start wins. Hardware start and release share the same
 * executor, and the buffer is handed to a take once through CreateTakeCaptureSources.
 */
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using TelnoRen.Utilities.Time;
using MelraLin.Utils.Types;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;

namespace TelnoRen.Model.Capture;

public sealed class CaptureModelSourcePressurePad : CaptureModelSourceDataDeviceBase
{
    private readonly PressurePadDeviceWithInfo _device;
    private readonly PressurePadVersion _pressurePadVersion;
    private readonly ICaptureSettings _captureSettings;
    private readonly HardwareSettings _hardwareSettings;
    private readonly DebugSettings _debugSettings;
    private readonly ITakeDataFilesService _takeDataFiles;
    /// <summary>
    /// Set when the hardware starts and cleared once CreateTakeCaptureSources hands it to a take;
    /// it also serves as the base class's interval device and as Buffer.
    /// </summary>
    private PressureDataRingBuffer? _buffer;
    private bool _isDisposed;
    /// <summary>
    /// The hardware claim returned by TryStartForCapture; non-null means this model is started, and
    /// disposing it on the hardware executor releases the pad.
    /// </summary>
    private IDisposable? _startScope;
    /// <summary>
    /// Holds the same buffer as _buffer at start but is cleared only by stop or dispose, so
    /// StopBufferingAsync(takeBuffer) can tell whether a take's buffer is still the live one.
    /// </summary>
    private IPressureDataBuffer? _streamingBuffer;
    private readonly DeviceLayoutSettings _deviceLayoutSettings;
    private readonly IFileStorageService _fileStorageService;
    private readonly ICurrentCaptureParametersModel _currentCaptureParameters;
    /// <summary>
    /// Kept current by the constructor's subscription and read at the moment a start sizes its ring
    /// buffer.
    /// </summary>
    private TimeSpan _captureDuration = TimeSpan.Zero;
    private readonly IPleaseWaitModel? _pleaseWaitModel;
    private readonly TimeProvider? _timeProvider;
    /// <summary>
    /// Identifies the current start attempt; a start keeps its own copy and gives up at any stage
    /// where this field no longer matches it.
    /// </summary>
    private CancellationTokenSource? _stopStarting;
    private readonly SerialHardwareExecutor _hardware;
    private readonly object _syncRoot = new();
    /// <summary>
    /// Holds the capture-parameter subscription and is disposed in Dispose.
    /// </summary>
    private readonly DisposableGroup _cds = new([]);

    public CaptureModelSourcePressurePad(
        PressurePadDeviceWithInfo device,
        PressurePadVersion pressurePadVersion,
        ICaptureSettings captureSettings,
        HardwareSettings hardwareSettings,
        DebugSettings debugSettings,
        ITakeDataFilesService takeDataFiles,
        DeviceLayoutSettings deviceLayoutSettings,
        IFileStorageService fileStorageService,
        ICurrentCaptureParametersModel currentCaptureParameters,
        IPrecisionClockFactory clockFactory,
        IPleaseWaitModel? pleaseWaitModel = null,
        TimeProvider? timeProvider = null,
        SerialHardwareExecutor? hardware = null
    ) : base($"{device.Info.Identifier.Type} {device.Info.Identifier.Identifier}", device.Device, currentCaptureParameters, clockFactory)
    {
        _device = device;
        _pressurePadVersion = pressurePadVersion ?? throw new ArgumentNullException(nameof(pressurePadVersion));
        _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
        _currentCaptureParameters = currentCaptureParameters ?? throw new ArgumentException(nameof(currentCaptureParameters));

        _pleaseWaitModel = pleaseWaitModel;
        _timeProvider = timeProvider;
        _hardware = hardware ?? SerialHardwareExecutor.Inline();
        
        _currentCaptureParameters.CurrentCaptureParameters
            .Subscribe(parameters => _captureDuration = parameters.CaptureDuration)
            .AddTo(_cds);
    }
    
    public override async Task StartBufferingAsync(CancellationToken ct = default)
    {
        CancellationTokenSource stopStarting;
        CancellationToken stopToken;
        PressureDataRingBuffer buffer;
        lock (_syncRoot)
        {
            // Returns quietly when disposed or already started; ??= reuses a pending attempt's
            // source, so overlapping starts share one stop token.
            if (_isDisposed || _startScope != null) return;
            stopStarting = _stopStarting ??= new CancellationTokenSource();
            stopToken = stopStarting.Token;
        }

        // The linked token ends the calibration wait on either the caller's cancellation or a
        // stop.
        using (var waitCts = CancellationTokenSource.CreateLinkedTokenSource(ct, stopToken))
        {
            try
            {
                // A device that is not IHardwareDeviceCalibrate passes a null factory; a
                // cancellation caused by the caller's own token does not match the filter below
                // and propagates.
                await RunningCalibrationWait.UntilFinishedAsync(
                    (_device.Device as IHardwareDeviceCalibrate)?.CalibrationTaskFactory,
                    Name, "pressure pad", _pleaseWaitModel, waitCts.Token, _timeProvider);
            }
            catch (OperationCanceledException) when (stopToken.IsCancellationRequested && !ct.IsCancellationRequested)
            {
                // Stop was requested while this device was still waiting for its calibration,
                // so the device is simply not started.
                Log.Collect.Info(
                    $"{Name} was stopped while it waited for a calibration, so it does not start.");
                return;
            }
        }

        lock (_syncRoot)
        {
            // A stop during the wait has cleared or replaced _stopStarting, so the identity check
            // drops this stale attempt, and the next check drops it when a parallel start already
            // won.
            if (_isDisposed || stopStarting != _stopStarting) return;
            if (_startScope != null) return;

            // The ring buffer covers capture duration plus this allowance: with a 2 s capture and,
            // say, 0.5 s returned here, it holds 2.5 s.
            var preCaptureBufferDuration = ExtendCaptureBufferHelper.CompensateForTriggerDelay(
                _hardwareSettings.LaunchMonitor.TriggerDelayMs,
                _hardwareSettings.LaunchMonitor.LaunchMonitor);
            // The active layout's pad layout takes precedence, and the version's factory layout is
            // the fallback.
            var pressurePadLayout = _deviceLayoutSettings.GetActiveLayout().PressurePadLayout
                                ?? PressurePadLayoutFactory.Create(_pressurePadVersion);
            buffer = new PressureDataRingBuffer(pressurePadLayout, _captureDuration + preCaptureBufferDuration, _debugSettings.PressurePadMultiplierSettings);
        }

        // Runs outside the lock on the hardware executor; only Busy becomes an error, while
        // Overtaken ends quietly with a completed streaming task.
        var (started, streaming) = await _hardware
            .Run(() => StartHardware(stopStarting, buffer, ct))
            .ConfigureAwait(false);
        if (started == HardwareStart.Busy)
            throw CaptureModelExceptionType.DeviceBusy(Name);

        await streaming;
    }

    // Starts this pad's hardware, and only if nothing else arrived to claim it first.
    private (HardwareStart Started, Task Streaming) StartHardware(
        CancellationTokenSource stopStarting, PressureDataRingBuffer buffer, CancellationToken ct)
    {
        // Avoids claiming the pad for an attempt already stopped, disposed, cancelled or beaten by
        // another start.
        lock (_syncRoot)
            if (_isDisposed || stopStarting != _stopStarting || _startScope != null || ct.IsCancellationRequested)
                return (HardwareStart.Overtaken, Task.CompletedTask);

        // A null scope means the pad could not be claimed, which is reported as Busy.
        var hardwareScope = _device.Device.TryStartForCapture(buffer);
        if (hardwareScope is null)
            return (HardwareStart.Busy, Task.CompletedTask);

        lock (_syncRoot)
        {
            // Repeats the checks because a stop may have run while TryStartForCapture was working;
            // state is published and base buffering begins only if the attempt is still current.
            if (!_isDisposed && stopStarting == _stopStarting && _startScope == null && !ct.IsCancellationRequested)
            {
                _buffer = buffer;
                _streamingBuffer = buffer;
                _startScope = hardwareScope;
                return (HardwareStart.Started, base.StartBufferingAsync(ct));
            }
        }

        // A stop that arrived while the hardware was starting releases it again.
        hardwareScope.Dispose();
        return (HardwareStart.Overtaken, Task.CompletedTask);
    }

    /// <summary>
    /// Overtaken covers an attempt superseded by stop, dispose, cancellation or another start.
    /// </summary>
    private enum HardwareStart { Started, Busy, Overtaken }

    public override Task StopBufferingAsync()
    {
        lock (_syncRoot)
            return StopBufferingLocked();
    }

    // The take's own buffer closes only its own hardware.
    internal Task StopBufferingAsync(IPressureDataBuffer takeBuffer)
    {
        ArgumentNullException.ThrowIfNull(takeBuffer);
        // Reference comparison keeps a take holding an older buffer from stopping a newer
        // streaming session.
        lock (_syncRoot)
            return ReferenceEquals(_streamingBuffer, takeBuffer)
                ? StopBufferingLocked()
                : Task.CompletedTask;
    }

    private Task StopBufferingLocked()
    {
        // Cancelling first makes any in-flight start fail its next identity check.
        CancelStarting();

        // Fields are cleared under the lock, but the scope is released later on the hardware
        // executor; with no failure message, a release error surfaces through the returned task.
        var scope = _startScope;
        _startScope = null;
        _streamingBuffer = null;

        return Task.WhenAll(
            base.StopBufferingAsync(),
            StopHardwareAsync(scope, failureMessage: null));
    }

    // Only the declared failure is written to the log; anything else surfaces
    // to the caller.
    private async Task StopHardwareAsync(IDisposable? startScope, string? failureMessage)
    {
        try
        {
            // Start and stop share this one queue, so a scope disposed before
            // its start has finished waits there until the start has finished.
            await _hardware.Run(() => startScope?.Dispose()).ConfigureAwait(false);
        }
        catch (Exception ex) when (failureMessage is not null)
        {
            Log.Collect.Error(ex, failureMessage);
        }
    }

    private void CancelStarting()
    {
        // The field is cleared at once, and the source is disposed only after its asynchronous
        // cancel completes, via a continuation on the default scheduler.
        var stopStarting = _stopStarting;
        _stopStarting = null;
        stopStarting?.CancelAsync().ContinueWith(
            (_, source) => ((CancellationTokenSource)source!).Dispose(),
            stopStarting,
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }
    
    public PressurePadIdentifier Identifier => _device.Device.Identifier;

    protected override IBufferingDataIntervalDevice? DataIntervalDevice => _buffer;

    public IPressureDataBuffer? Buffer => _buffer;

    public PressurePadDeviceWithInfo DeviceWithInfo => _device;
    
    public override IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval, TimeSpan triggerTime)
    {
        lock (_syncRoot)
        {
            // This runs only when enumerated; the buffer goes to at most one take source and is
            // cleared either way, while _streamingBuffer still lets that take stop the hardware.
            if (_buffer is not null)
                yield return new TakeCaptureSourcePressurePad(this, _pressurePadVersion, _buffer, captureTimeInterval, _captureSettings, _hardwareSettings, _takeDataFiles, _deviceLayoutSettings, _fileStorageService, _currentCaptureParameters, _device.RouteLayoutPositionId, _device.RoutedByPlan);
            _buffer = null;
        }
    }

    public override void Dispose()
    {
        lock (_syncRoot)
        {
            if (_isDisposed) return;
            try
            {
                // The release is queued but not awaited; because a failure message is given, an
                // exception from disposing the scope is logged instead of thrown.
                CancelStarting();
                // The pad stops streaming before anything this model owns is released.
                StopHardwareAsync(_startScope, failureMessage: $"Failed to stop {Name} when its capture source was disposed");
                _startScope = null;
                _streamingBuffer = null;
                _cds.Dispose();
            } finally
            {
                // In finally so base disposal and the disposed flag happen even if stopping
                // throws, after which starts return at once.
                base.Dispose();
                _isDisposed = true;
            }
        }
    }

    public override DeviceType DeviceType => DeviceType.PressurePad;
    
    public override string ToString() => $"{nameof(CaptureModelSourcePressurePad)}({Identifier})";
}
