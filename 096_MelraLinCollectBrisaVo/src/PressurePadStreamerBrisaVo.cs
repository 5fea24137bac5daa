using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using BrisaVo.Api;
using BrisaVo.SDK;
using BrisaVo.SDK.Exceptions;
using BrisaVo.SDK.Models;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using UnitsNet.Units;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using Math = System.Math;
using UnitsNet;

namespace MelraLin.Collect.BrisaVo;

public sealed class PressurePadStreamerBrisaVo : PressurePadStreamerBase
{
    public PressurePadStreamerBrisaVo(PressurePadIdentifier deviceId,
        PressurePadAddress deviceAddress,
        IPrecisionClockFactory clockFactory,
        FileInfo driverFile = null)
        : base(PressurePadDeviceType.BrisaVo)
    {
        _timeProvider = TimeProvider.System;
        this.Identifier = deviceId;
        this.Address = deviceAddress;

        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _logger = Log.Collect.CreatePrefixedLogger(Identifier.ToString());

        // Without an existing driver file, the embedded default driver is used.
        if (driverFile is not { Exists: true })
        {
            _logger.Debug("Using dummy (embedded) driver file");
            var stream = EmbeddedResourceUtils.GetResourceStream(typeof(PressurePadStreamerBrisaVo), "defaultdriver.default.mxd");
            _device = CreateDevice("default", stream, "default");
        }
        else
        {
            _device = CreateDevice(driverFile, "default");
        }

        WatchSdkReadThread();
    }

    /// <summary>
    /// Takes an already configured brisavo device instance.
    /// Needed for testing.
    /// </summary>
    /// <param name="timeProvider">Time source for the connect bookkeeping; a test can pass its own.</param>
    internal PressurePadStreamerBrisaVo(
        PressurePadIdentifier deviceId,
        PressurePadAddress deviceAddress,
        IPrecisionClockFactory clockFactory,
        IBrisaVoDevice device,
        TimeProvider timeProvider = null)
        : base(PressurePadDeviceType.BrisaVo)
    {
        _timeProvider = timeProvider ?? TimeProvider.System;
        this.Identifier = deviceId;
        this.Address = deviceAddress;

        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _logger = Log.Collect.CreatePrefixedLogger(Identifier.ToString());

        WatchSdkReadThread();
    }

    /// <summary>
    /// Listen to the SDK's read-thread-stopped event.
    /// The handler is removed again when this instance is disposed.
    /// </summary>
    private void WatchSdkReadThread()
    {
        ZalreTro.ReadThreadStopped += OnSdkReadThreadStopped;
        // The SDK event is static, so the handler must be removed on dispose.
        _subs.Add(Disposable.Create(() => ZalreTro.ReadThreadStopped -= OnSdkReadThreadStopped));
    }

    /// <summary>Marks the watch of the current measurement as stopped.</summary>
    private void OnSdkReadThreadStopped(Exception cause) => _sdkReadThreadWatch?.MarkStopped(cause);

    /// <summary>The watch of the current measurement, for a caller that checks without the device lock.</summary>
    internal BrisaVoReadThreadWatch CurrentSdkReadThreadWatch => _sdkReadThreadWatch;

    /// <summary>
    /// Scaling factor the base type applies to sample values.
    /// </summary>
    public override double MagicalDataValueFactor => 2;
    public override string DataUnit => PressureSampleUnit.ToString();
    public override PressurePadAddress Address { get; protected set; }
    public override PressurePadIdentifier Identifier { get; }
    public override bool IsDefinitionFileLoaded { get; protected set; }
    public override bool IsDefinitionFileSupported => true;
    public override bool IsInitialized => _device.State != AcquisitionDeviceState.NotInitialized;
    public override string Name => "BrisaVo";
    private readonly DisposableGroup _subs = new DisposableGroup(); // allow to dispose many at once
    private readonly ISCLogger _logger;
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly TimeProvider _timeProvider;
    private readonly object _syncState = new();
    private IPrecisionClock _clock;
    private IBrisaVoDevice _device;
    private IDataFrame _lastFrame;
    private TimeSpan? _lastSampleTime;

    /// <summary>Watch of the SDK read thread of the current measurement.</summary>
    private volatile BrisaVoReadThreadWatch _sdkReadThreadWatch;

    // A batch of more than one frame whose timestamps span no time carries no timing;
    // such a batch is dropped (OnUnusableBatchTiming).

    /// <summary>Logged on the shared collect logger for the first batch of a run of them.</summary>
    internal const string DroppedUntimedBatchLogMessage =
        "Dropped a pressure batch: the device gave its frames timestamps that carry no duration.";

    /// <summary>Start of the run of dropped batches we are in; null while every batch is used.</summary>
    private TimeSpan? _unusableBatchTimingRunStart;

    /// <summary>A run of dropped batches gets reported once.</summary>
    private bool _unusableBatchTimingReported;

    /// <summary>How long after a connect with no reply a denied port is still taken for the same failure.</summary>
    private static readonly TimeSpan NoReplyPortHoldWindow = TimeSpan.FromSeconds(120);

    /// <summary>How long a run of dropped batches is allowed to last before it is reported.</summary>
    private static readonly TimeSpan UnusableBatchTimingGracePeriod = TimeSpan.FromSeconds(2);

    /// <summary>Restarts without data after which the device is reported lost.</summary>
    internal const int MaxRestartsWithoutData = 3;

    /// <summary>Restarts in a row that brought no data; reset when data comes again.</summary>
    private int _restartsWithoutData;

    /// <summary>The lost device is reported once per start.</summary>
    private bool _stoppedAnsweringReported;

    /// <summary>Timestamp of the last connect that got no reply.</summary>
    private long? _noReplyConnectTimestamp;

    public PressureUnit? PressureSampleUnit
    {
        get
        {
            // Null until a frame has been read, and for every unit other than bar.
            if (_lastFrame == null) return null;
            switch (_lastFrame.Units)
            {
                case BrisaVoDataUnits.Bar:
                    return PressureUnit.Bar;
                case BrisaVoDataUnits.RawAdc:
                    return null;
                case BrisaVoDataUnits.Psi:
                    return null;
                case BrisaVoDataUnits.Raw:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public override void Dispose()
    {
        // Stop takes the same lock; C# locks are reentrant, so calling it here does not deadlock.
        lock (_syncState)
        {
            _clock?.Dispose();
            _clock = null;

            if (Measuring)
            {
                try
                {
                    _logger.Debug("Stopping on dispose.");
                    Stop();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to stop device. Ignoring.");
                }
            }

            if (_device.State != AcquisitionDeviceState.NotInitialized)
            {
                // The port is released only when the device was connected.
                ReleasePort(_device);
            }

            // Unsubscribes from the static SDK event, which would otherwise keep this instance
            // alive.
            _subs.Dispose();
        }
    }

    private bool ReleasePort(IBrisaVoDevice device)
    {
        try
        {
            device.Disconnect();
            _logger.Info("Disconnected from device.");
            return true;
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Failed to disconnect from device.");
            return false;
        }
    }

    public override void Initialize()
    {
        lock (_syncState)
        {
            if (IsInitialized)
            {
                _logger.Warn("Already initialized.");
                return;
            }

            _logger.Warn("Device is in uninitialized state. Trying to reconnect..");
            // A denied port is reported as an error and leaves the state unchanged.
            if (!ConnectOrThrow(_device, reportDeniedPort: true)) return;
            State = PPDeviceState.Idle;
        }
    }

    /// <summary>Connect and throw, if we can't. </summary>
    private bool ConnectOrThrow(IBrisaVoDevice device, bool reportDeniedPort)
    {
        if (device.Connect())
        {
            _noReplyConnectTimestamp = null;
            _logger.Info("Connected to device.");
            return true;
        }

        // A denied port after a retry is not reported as the friendly error but thrown.
        var retried = false;

        // If the driver aborted the port setup, try once more.
        if (IsAbortedPortSetup(device.LastError))
        {
            _logger.Info("The USB serial driver aborted the port setup. Trying to connect once more.");
            retried = true;

            if (device.Connect())
            {
                _noReplyConnectTimestamp = null;
                _logger.Info("Connected to device on the second try.");
                return true;
            }

            // A second aborted setup is thrown as its own exception type.
            if (IsAbortedPortSetup(device.LastError))
            {
                var exAborted = new PressurePadPortSetupAbortedException(Address.Address, device.LastError);
                _logger.Warn(exAborted, $"Failed to connect. {exAborted.Message}");
                throw exAborted;
            }
        }

        // A no-reply connect, or a denied port within 120 s of one, are both treated as the same
        // no-reply failure.
        if (IsNoReplyOnConnect(device.LastError) || IsPortStillHeldAfterNoReply(device.LastError))
        {
            // Only a real no-reply refreshes the stamp; a denied port in the window keeps the
            // original one.
            if (IsNoReplyOnConnect(device.LastError))
            {
                _noReplyConnectTimestamp = _timeProvider.GetTimestamp();
            }

            var exNoReply = new PressurePadConnectNoReplyException(Address.Address ?? throw new ArgumentNullException(nameof(Address)), device.LastError);
            _logger.Warn(exNoReply, $"Failed to connect. {exNoReply.Message}");
            throw exNoReply;
        }

        // A port held by another program is reported only when asked and not after a retry.
        if (reportDeniedPort && !retried && IsPortAccessDenied(device.LastError))
        {
            var portText = Address.Address ?? throw new ArgumentNullException(nameof(Address));
            FireError(
                PressurePadErrorType.CouldNotConnect,
                $"Could not open the port of the pressure pad ({portText.Replace("|", ", ")}). " +
                "Another program may be using it. Close that program and try again.",
                device.LastError);
            // Returning false leaves the state unchanged; the caller is told through the fired
            // error instead.
            return false;
        }

        _logger.Warn(device.LastError, $"Failed to connect. Last error: [{device.LastError.Message}]");
        throw device.LastError;
    }

    /// <summary>A connect the device gave up on with no frames in reply.</summary>
    private static bool IsNoReplyOnConnect(Exception lastError)
    {
        // The SDK's no-reply failure can come wrapped or bare, and may show as a null reference
        // inside it.
        return lastError?.InnerException is NullReferenceException ||
               lastError is UnexpectedDeviceResponseException ||
               lastError?.InnerException is UnexpectedDeviceResponseException;
    }

    /// <summary>A denied port shortly after a connect that got no reply.</summary>
    private bool IsPortStillHeldAfterNoReply(Exception lastError)
    {
        return _noReplyConnectTimestamp is { } noReplyTimestamp &&
               _timeProvider.GetElapsedTime(noReplyTimestamp) < NoReplyPortHoldWindow &&
               IsPortAccessDenied(lastError);
    }

    private static bool IsPortAccessDenied(Exception lastError)
    {
        return lastError?.InnerException is UnauthorizedAccessException;
    }

    private static bool IsAbortedPortSetup(Exception lastError)
    {
        return lastError?.InnerException is OperationCanceledException;
    }

    public override LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationFile)
    {
        if (calibrationFile == null || !File.Exists(calibrationFile.FullName))
        {
            return LoadDefinitionFileResult.FileNotFound;
        }

        _logger.Debug("Loading definition file.");

        var mismatch = FindDefinitionFileMismatch(calibrationFile);
        if (mismatch != null)
        {
            _logger.Warn(DescribeMismatch(calibrationFile.Name, mismatch));
            return LoadDefinitionFileResult.DefinitionFileForOtherDevice;
        }

        // The serial comparison needs no device, so it runs without _syncState.
        lock (_syncState)
        {
            return LoadDefinitionFileLocked(calibrationFile);
        }
    }

    public override DefinitionFileMismatch FindDefinitionFileMismatch(FileInfo calibrationFile)
    {
        if (calibrationFile == null || !File.Exists(calibrationFile.FullName))
        {
            return null;
        }

        var fileName = calibrationFile.Name;
        try
        {
            using (var archive = ZipFile.OpenRead(calibrationFile.FullName))
            {
                var mxdEntries = archive.Entries
                    .Where(e => e.Name.EndsWith(".mxd", StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // With zero or several .mxd entries there is no single name to check, so no
                // mismatch is reported.
                if (mxdEntries.Count != 1)
                {
                    return null;
                }

                // Inside a zip, the serials are taken from the entry's name, not the archive's.
                fileName = mxdEntries[0].Name;
            }
        }
        catch (InvalidDataException)
        {
            // Not a zip archive: the file's own name is checked.
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            // A file that cannot be read is not judged here; loading reports it.
            return null;
        }

        return FindMismatch(Identifier, fileName);
    }

    /// <summary>Load the definition file; caller holds _syncState.</summary>
    private LoadDefinitionFileResult LoadDefinitionFileLocked(FileInfo calibrationFile)
    {
        // Captured before stopping so the port is released only if the old device held one.
        var wasInitialized = _device.State != AcquisitionDeviceState.NotInitialized;
        try
        {
            StopBatchIfConnected(_device);
        }
        catch (Exception ex)
        {
            // If the batch cannot be stopped, the old device may still hold the port and no new
            // device is created.
            _logger.Warn(ex, "Failed to stop. We can't safely create a new device instance at this point, " +
                             "because the old device might hold a connection still.");
            return LoadDefinitionFileResult.DeviceNotReady;
        }

        // The port must be released before a new device instance takes it.
        if (wasInitialized && !ReleasePort(_device))
        {
            return LoadDefinitionFileResult.DeviceNotReady;
        }

        // The new device gets a fresh read thread; retire the watch of the old one.
        if (Measuring)
        {
            // Measuring stays set across a driver change, so the old watch is replaced instead of
            // cleared.
            _sdkReadThreadWatch = new BrisaVoReadThreadWatch();
        }
        ClearUnusableBatchTimingRun();

        try
        {
            if (!File.Exists(calibrationFile.FullName))
            {
                return LoadDefinitionFileResult.FileNotFound;
            }

            // Anything not ending in .zip is loaded as a plain driver file.
            if (!Path.GetExtension(calibrationFile.FullName).Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                var deviceName = Path.GetFileNameWithoutExtension(calibrationFile.Name);
                using (var fileStream = calibrationFile.OpenRead())
                {
                    // CreateDevice can throw DefinitionFileForOtherDeviceException when the name
                    // lists serials the device lacks.
                    _device = CreateDevice(calibrationFile.Name, fileStream, deviceName);
                }

                _logger.Info($"Loaded driver file from file: {calibrationFile.Name}");
                IsDefinitionFileLoaded = true;
                return LoadDefinitionFileResult.Success;
            }

            // Validate ZIP file magic bytes before attempting to open
            if (!IsZipFile(calibrationFile.FullName))
            {
                return LoadDefinitionFileResult.InvalidCalibrationFile;
            }

            try
            {
                using (var archive = ZipFile.OpenRead(calibrationFile.FullName))
                {
                    var mxdEntries = archive.Entries
                        .Where(e => e.Name.EndsWith(".mxd", StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    switch (mxdEntries.Count)
                    {
                        case 0:
                            {
                                return LoadDefinitionFileResult.FileNotFound;
                            }
                        case 1:
                            {
                                var entry = mxdEntries.First();
                                var entryName = Path.GetFileNameWithoutExtension(entry.Name);

                                // The entry is copied into memory so the loader gets a seekable
                                // stream that outlives the archive entry.
                                using (var ms = new MemoryStream())
                                {
                                    using (var stream = entry.Open())
                                    {
                                        stream.CopyTo(ms);
                                    }

                                    ms.Position = 0;
                                    _device = CreateDevice(entry.Name, ms, entryName);
                                }

                                _logger.Info("Loaded driver file inside .zip file: " + entry.Name);
                                IsDefinitionFileLoaded = true;
                                return LoadDefinitionFileResult.Success;
                            }
                        default:
                            {
                                _logger.Warn("More than 1 .mxd file found.");
                                foreach (var entry in mxdEntries)
                                {
                                    _logger.Debug(entry.Name);
                                }

                                return LoadDefinitionFileResult.InvalidCalibrationFile;
                            }
                    }
                }
            }
            catch (InvalidDataException)
            {
                // The file exists but is not a valid ZIP archive despite the .zip extension
                return LoadDefinitionFileResult.InvalidCalibrationFile;
            }
        }
        catch (DefinitionFileForOtherDeviceException ex)
        {
            // The file names serials this device does not have.
            _logger.Warn(DescribeMismatch(calibrationFile.Name, ex.Mismatch));
            return LoadDefinitionFileResult.DefinitionFileForOtherDevice;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed");
            return LoadDefinitionFileResult.UnknownError;
        }
    }

    /// <summary>Names the serials of the file and those of the device.</summary>
    private static string DescribeMismatch(string fileName, DefinitionFileMismatch mismatch)
    {
        return $"Definition file '{fileName}' is for serials " +
               $"[{string.Join(", ", mismatch.FileSerials)}], " +
               $"but this device has serials [{string.Join(", ", mismatch.DeviceSerials)}].";
    }

    public override IReadOnlyList<RawPressureSample> Read()
    {
        lock (_syncState)
        {
            if (!Measuring) return Array.Empty<RawPressureSample>();

            var watch = _sdkReadThreadWatch;
            // Once the SDK read thread has stopped, no more data can come; the error is fired once
            // per watch and every later read returns nothing.
            if (watch?.StopCause is { } stopCause)
            {
                if (watch.TryMarkReported())
                {
                    FireError(
                        PressurePadErrorType.LostConnectionDuringRead,
                        "The BrisaVo read thread stopped: the serial read was cancelled, as when the plate is unplugged.",
                        stopCause);
                }
                return Array.Empty<RawPressureSample>();
            }

            var device = _device;

            // Keep answering with nothing while the device is down; the measurement is still
            // running and the service stops it only once it has noticed the loss itself.
            if (device.State == AcquisitionDeviceState.Error && _restartsWithoutData >= MaxRestartsWithoutData)
            {
                ReportStoppedAnswering(device);
                return Array.Empty<RawPressureSample>();
            }

            // A device in its error state is restarted here, which can call Stop and Start on this
            // same lock.
            EnsureStartedState(device);

            // The recovery above may have given up.
            if (!Measuring || device.State == AcquisitionDeviceState.Error)
            {
                return Array.Empty<RawPressureSample>();
            }

            try
            {
                var read1 = _clock.GetTimeSpan();
                IDataFrame[] batchListCopy;
                try
                {
                    batchListCopy = device.GetAll();
                }
                catch (MexException ex) when (device.State == AcquisitionDeviceState.Error)
                {
                    // The device gave up mid-batch; the next read restarts the device or reports it lost.
                    _logger.Warn(ex, "The device went into its error state during the read. " +
                                     "The next read restarts it or reports it lost.");
                    return Array.Empty<RawPressureSample>();
                }
                var read2 = _clock.GetTimeSpan();

                // The batch is stamped at the midpoint of the two clock reads, e.g. reads at 100
                // ms and 104 ms give 102 ms.
                var batchAroundReadTimeStamp = TimeSpan.FromTicks((read1 + read2).Ticks / 2);
                if (batchListCopy == null || batchListCopy.Length == 0 || batchListCopy[0] == null)
                {
                    // An empty read still lets an ongoing run of dropped batches reach its grace
                    // period and be reported.
                    ReportUnusableBatchTimingIfRunExpired(batchAroundReadTimeStamp);
                    return Array.Empty<RawPressureSample>();
                }

                // It's a null-terminated list: a device that has stopped ends its batch with null,
                // which is no frame.
                var batchListCopyCount = batchListCopy[^1] == null ? batchListCopy.Length - 1 : batchListCopy.Length;
                // The device answers again.
                _restartsWithoutData = 0;
                var lastFrame = batchListCopy[batchListCopyCount - 1];

                _lastFrame = lastFrame;

                var firstFrame = batchListCopy[0];
                // Duration of the batch as the device stamped its frames.
                var batchDurationByFrameTimeStamps = lastFrame.TimeStamp - firstFrame.TimeStamp;

                // A duration of zero or less over several frames cannot be spread over sample
                // times; GetSampleTime would throw on it.
                if (batchListCopyCount > 1 && batchDurationByFrameTimeStamps <= TimeSpan.Zero)
                {
                    return OnUnusableBatchTiming(
                        batchListCopyCount,
                        firstFrame.TimeStamp,
                        lastFrame.TimeStamp,
                        batchAroundReadTimeStamp);
                }

                var samples = new RawPressureSample[batchListCopyCount];
                for (int i = 0; i < batchListCopyCount; i++)
                {
                    var frame = batchListCopy[i];

                    // it's a null-terminated list
                    if (frame == null)
                    {
                        _logger.Info("Device signalled it has stopped.");
                        // If we have partial data, return what we have instead of the whole batch being dropped
                        if (i > 0)
                        {
                            var partial = new RawPressureSample[i];
                            Array.Copy(samples, partial, i);
                            ClearUnusableBatchTimingRun();
                            return partial;
                        }

                        return Array.Empty<RawPressureSample>();
                    }

                    // Time of the sample is calculated 
                    var sampleTime = GetSampleTime(
                        i,
                        batchListCopyCount,
                        _lastSampleTime,
                        batchAroundReadTimeStamp,
                        batchDurationByFrameTimeStamps);

                    samples[i] = FrameToPressureSample(frame, sampleTime);
                }

                // Track last sample time for continuity across reads
                if (batchListCopyCount > 0)
                {
                    // The last time carries into the next read so sample times stay continuous
                    // across batches.
                    _lastSampleTime = samples[batchListCopyCount - 1].Time;
                }

                ClearUnusableBatchTimingRun();

                // The dual plate delivers its rows upside down relative to the other plates, so
                // each sample is flipped.
                if (BrisaVoIdentifierService.IsDualBp4951(Identifier))
                {
                    for (int i = 0; i < batchListCopyCount; i++)
                    {
                        samples[i].Data.VerticalFlip();
                    }
                }

                return samples;
            }
            catch (ImproperDeviceStateException ex)
            {
                var msg = "Read error due to device in wrong state: " + device.State;
                _logger.Error(ex, "Failed");
                FireError(PressurePadErrorType.ErrorReadingData, msg, ex);
                return Array.Empty<RawPressureSample>();
            }
            catch (Exception ex)
            {
                var msg = $"Read error due to unknown error\n {ex}";
                _logger.Error(ex, "Failed");
                FireError(PressurePadErrorType.ErrorReadingData, msg, ex);
                return Array.Empty<RawPressureSample>();
            }
        }
    }

    public override IDisposable Start()
    {
        lock (_syncState)
        {
            if (Measuring)
            {
                throw new InvalidOperationException();
            }

            var device = _device ?? throw new InvalidOperationException("No internal device. Call LoadCalibration() successfully before trying to start.");

            try
            {
                _clock = _clockFactory.CreateClock(true);
                // A fresh watch per start, so a stop of the previous read thread is not reported
                // for this run.
                _sdkReadThreadWatch = new BrisaVoReadThreadWatch();
                _stoppedAnsweringReported = false;
                _restartsWithoutData = 0;
                // Start may itself recover a device in its error state, which counts toward the
                // restart limit.
                EnsureStartedState(device);
                // Recovery from an error state is a fresh run, not a failure of one.
                _restartsWithoutData = 0;

                Measuring = true;
                State = PPDeviceState.Measuring;

                _logger.Info("Started.");

                return Disposable.Create(Stop);
            }
            catch (Exception ex)
            {
                // These two failures were already logged as warnings in ConnectOrThrow.
                if (ex is not PressurePadPortSetupAbortedException and not PressurePadConnectNoReplyException)
                {
                    _logger.Error(ex, "Error occurred.");
                }
                Measuring = false;
                State = PPDeviceState.Error;
                // Stop releases the batch and clock of the failed start; it catches its own
                // errors.
                Stop();
                throw;
            }
        }
    }

    private void Stop()
    {
        lock (_syncState)
        {
            var device = _device;

            try
            {
                _logger.Info("BrisaVo device stops measuring");

                StopBatchIfConnected(device);

                _clock?.Dispose();
                _clock = null;
            
                Measuring = false;

                // A read thread that stops from here on is not reported.
                _sdkReadThreadWatch = null;

                // Setting the state directly, because if the measurement of this single device fails, we just turn it off and turn it back on again.
                State = PPDeviceState.Idle;
                _lastSampleTime = null;
                ClearUnusableBatchTimingRun();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occurred.");
                State = PPDeviceState.Error;
            }
        }
    }

    /// <summary>Stop the device's batch, if it still has a connection.</summary>
    private static void StopBatchIfConnected(IBrisaVoDevice device)
    {
        // An unconnected device has no batch to stop.
        if (device.State == AcquisitionDeviceState.NotInitialized)
        {
            return;
        }

        device.StopBatch();
    }

    public override void UnloadDefinitionFile()
    {
        _logger.Info("Loading default settings.");
        // Switching back to defaults stops any measurement first.
        if (Measuring)
        {
            Stop();
        }
        IsDefinitionFileLoaded = false;
    }

	private IBrisaVoDevice CreateDevice(FileInfo calibrationFile, string deviceName)
	{
		var portName = Address.Address;
		// Several ports are joined with '|' for a plate made of several devices.
		if (portName.Contains('|'))
		{
			portName = ReorderComPortsAccordingToCalibrationFilename(Identifier, portName, calibrationFile.Name);
		}

		// Load through a stream that is closed again right after loading.
		using var fs = calibrationFile.OpenRead();
		var device = new BrisaVoDeviceFile().Load(fs, deviceName);
		device.Settings.Port = portName;
		return device;
	}

	private IBrisaVoDevice CreateDevice(string calibrationFileName, Stream driverFileStream, string deviceName)
	{
		var portName = Address.Address;
		if (portName.Contains('|'))
		{
			portName = ReorderComPortsAccordingToCalibrationFilename(Identifier, portName, calibrationFileName);
		}

		var device = new BrisaVoDeviceFile().Load(driverFileStream, deviceName);
		device.Settings.Port = portName;
		return device;
	}

    /// <summary>
    /// Orders the COM ports of a multi-device pad by the order of the serials in the calibration file name.
    /// Throws <see cref="DefinitionFileForOtherDeviceException"/> if the file names a serial the device does not have.
    /// </summary>
    public static string ReorderComPortsAccordingToCalibrationFilename(PressurePadIdentifier identifier, string comPort, string driverFileName)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        ArgumentNullException.ThrowIfNull(comPort);
        ArgumentNullException.ThrowIfNull(driverFileName);

        // Without '_' the file name carries no serials, so the port order is kept.
        if (!driverFileName.Contains('_')) return comPort;
        if (!BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(identifier, out var allSingle)) return comPort;

        var serials = allSingle.Select(v => BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(v).Serial);
        var numericComPortPath = comPort.Split('|');
        // Reordering only happens when the device has exactly one port per serial.
        if (serials.Count() == numericComPortPath.Length)
        {
            // Same comports, new order.
            var orderDict = serials.Zip(numericComPortPath,
                (serial, g) => new { serial, g })
                .ToDictionary(v => v.serial, v => v.g);
            var driverFileNameNumerics = ParseSerialsFromCalibrationFileName(driverFileName);
            // Lazy: the throw for an unknown serial happens during the Join below.
            var newOrder = driverFileNameNumerics.Select(v =>
            {
                if (!orderDict.TryGetValue(v, out var g))
                {
                    throw new DefinitionFileForOtherDeviceException(new DefinitionFileMismatch(
                        driverFileNameNumerics.ToList(), orderDict.Keys.ToList()));
                }
                return g;
            });

            // A file naming fewer serials than the device yields fewer ports than it has.
            return string.Join('|'.ToString(), newOrder);
        }
        return comPort;
    }

    /// <summary>
    /// Returns the mismatch between the serials in the file name and those of the device,
    /// or null if they match or cannot be compared.
    /// </summary>
    public static DefinitionFileMismatch FindMismatch(PressurePadIdentifier identifier, string calibrationFileName)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        ArgumentNullException.ThrowIfNull(calibrationFileName);

        if (!calibrationFileName.Contains('_')) return null;
        if (!BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(identifier, out var allSingle)) return null;

        var deviceSerials = allSingle
            .Select(v => BrisaVoFirmwareIdentifierParser.ParseSerialAndFirmwareFromId(v).Serial)
            .ToList();

        var fileSerials = ParseSerialsFromCalibrationFileName(calibrationFileName).ToList();
        // A file name with no serials, or whose serials are all on the device, counts as a match.
        if (fileSerials.Count == 0 || fileSerials.All(deviceSerials.Contains)) return null;

        return new DefinitionFileMismatch(fileSerials, deviceSerials);
    }

    /// <summary>
    /// Returns the serials given as "sn" followed by a number in the parts of the file name
    /// split at '_' and '.'.
    /// </summary>
    public static IEnumerable<int> ParseSerialsFromCalibrationFileName(string calibrationFileName)
    {
        ArgumentNullException.ThrowIfNull(calibrationFileName);

        return calibrationFileName.Split('_', '_', '.')
            .Select(v =>
            {
                // "SN" matches in any case; a part like "sn12" gives 12.
                if (v.StartsWith("SN", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (int.TryParse(v.Substring(2), out var serial)) return serial;
                }

                return -1;
            })
            .Where(v => v > 0);
    }

    /// <summary>Drops a frame batch the device gave no duration.</summary>
    private RawPressureSample[] OnUnusableBatchTiming(
        int frameCount,
        DateTime firstTimeStamp,
        DateTime lastTimeStamp,
        TimeSpan now)
    {
        // A gap opens in the sample times; the next sample then takes its time anew.
        _lastSampleTime = null;

        var isFirstBatchOfRun = _unusableBatchTimingRunStart == null;
        // The first dropped batch of a run sets the run start to its read time.
        var runStart = _unusableBatchTimingRunStart ?? (_unusableBatchTimingRunStart = now).Value;
        var runDuration = now - runStart;
        _logger.Debug(
            $"Dropped a batch of {frameCount} frames timestamped {firstTimeStamp:O} to {lastTimeStamp:O}, " +
            $"{runDuration.TotalMilliseconds:0} ms into the run.");
        if (isFirstBatchOfRun)
        {
            // Logged once per run on the shared collect logger.
            Log.Collect.Error(DroppedUntimedBatchLogMessage);
        }

        ReportUnusableBatchTimingIfRunExpired(now);

        return Array.Empty<RawPressureSample>();
    }

    /// <summary>Report a run of dropped batches once it has outlasted the grace period.</summary>
    private void ReportUnusableBatchTimingIfRunExpired(TimeSpan now)
    {
        // Nothing happens outside a run or after the run was already reported.
        if (_unusableBatchTimingRunStart is not { } runStart || _unusableBatchTimingReported)
        {
            return;
        }

        var runDuration = now - runStart;
        // With a 2 s grace period, a run starting at 10.0 s is reported by the first read after
        // 12.0 s.
        if (runDuration <= UnusableBatchTimingGracePeriod)
        {
            return;
        }

        _unusableBatchTimingReported = true;
        FireError(
            PressurePadErrorType.ErrorReadingData,
            $"The stance sensor reported frame timestamps we cannot use for {runDuration.TotalSeconds:0.#} seconds.");
    }

    private void ClearUnusableBatchTimingRun()
    {
        _unusableBatchTimingRunStart = null;
        _unusableBatchTimingReported = false;
    }

    /// <summary>
    /// GetAll does not give the time for the sample. That just is since now.
    /// For readings that return with more than 1 sample this will not result the correct time.
    /// So we use the last value and the time now and interpolate the time.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static TimeSpan GetSampleTime(
        int i,
        int batchFrameCount,
        TimeSpan? lastSampleTime,
        TimeSpan now,
        TimeSpan batchDuration)
    {
        if (batchFrameCount <= 0)
        {
            throw new ArgumentException("Must be > 0.", nameof(batchFrameCount));
        }
        // A single frame carries no duration, so it takes the read time itself.
        if (batchFrameCount == 1) return now;
        if (batchDuration <= TimeSpan.Zero)
        {
            throw new ArgumentException("Must be > 0.", nameof(batchDuration));
        }

        // Frame step from the device's own stamps: 4 frames over 30 ms give 30 / 3 = 10 ms between
        // frames.
        var frameDuration = TimeSpan.FromTicks(batchDuration.Ticks / (batchFrameCount - 1));
        // With no previous sample, the first frame lands at now minus the batch duration, so the
        // batch ends exactly at now; otherwise it follows the last sample by one frame step.
        var first = (lastSampleTime ?? (now - batchDuration - frameDuration)) + frameDuration;
        if (i == 0) return first;
        if (i == batchFrameCount - 1) return now;

        // Inner frames are spread evenly between the first time and now, so they may differ from
        // the frame step when the batch follows an earlier one.
        return TimeSpan.FromTicks(Convert.ToInt64(MathUtils.Lerp(
            i, 0, batchFrameCount - 1,
            first.Ticks, now.Ticks)));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private RawPressureSample FrameToPressureSample(IDataFrame f, TimeSpan time)
    {
        var height = f.Size.Height;
        var width = f.Size.Width;
        var sample = RawPressureSamplePool.Get(height, width, PressureSampleUnit, f.Scale, time);
        var data = sample.Data;

        var max = width - 1;
        for (int h = 0; h < height; h++)
        {
            var frameY = h;
            for (int w = 0; w < width; w++)
            {
                // Columns are read mirrored: sample column 0 takes the last frame column.
                var frameX = max - w;
                data[h, w] = Convert.ToInt32(f.Get(frameX, frameY));
            }
        }

        return sample;
    }

    /// <summary>
    /// Make sure the device is running.
    /// Callers hold _syncState, the same lock as Stop and the definition file change.
    /// </summary>
    internal void EnsureStartedState(IBrisaVoDevice device)
    {
        switch (device.State)
        {
            case AcquisitionDeviceState.NotInitialized:
                _logger.Warn("Device is in uninitialized state. Trying to reconnect..");
                // A failed start would otherwise retry with a stamp carried over from the last run.
                ClearUnusableBatchTimingRun();

                // A denied port is thrown here rather than reported, since a start must fail
                // visibly.
                ConnectOrThrow(device, reportDeniedPort: false);
                // Only start if not already running
                if (!device.State.IsAnyOf(AcquisitionDeviceState.Running))
                {
                    _logger.Debug("Starting device...");
                    if (!device.StartBatch())
                    {
                        FireError(PressurePadErrorType.ErrorReadingData, device.LastError.Message);
                        _logger.Warn(device.LastError, $"Failed to start device. Last error: [{device.LastError.Message}]");
                        throw device.LastError;
                    }
                    _logger.Info("Started device.");
                }
                // Connect and start can both succeed and still leave the device not running.
                if (device.State != AcquisitionDeviceState.Running) throw device.LastError;
                break;
            case AcquisitionDeviceState.Initialized:
                _logger.Debug("Device is initialized, starting device...");
                ClearUnusableBatchTimingRun();
                if (!device.StartBatch())
                {
                    FireError(PressurePadErrorType.ErrorReadingData, device.LastError.Message);
                    _logger.Warn(device.LastError, $"Failed to start device. Last error: [{device.LastError.Message}]");
                    throw device.LastError;
                }

                // The device may go into its error state right after the batch starts;
                // that is logged and left to the next read.
                try
                {
                    // One read right after starting shows whether the device falls into its error
                    // state at once.
                    device.GetAll();
                }
                catch (MexException ex) when (device.State == AcquisitionDeviceState.Error)
                {
                    _logger.Warn(ex, "The device went into its error state right after it started.");
                }

                _logger.Info("Started device.");
                break;
            case AcquisitionDeviceState.DisposingOrClosing:
                throw new InvalidOperationException();
            case AcquisitionDeviceState.Running:
                break;
            case AcquisitionDeviceState.Error:
                // Stop and start the device so the measurement can resume.
                if (_restartsWithoutData >= MaxRestartsWithoutData)
                {
                    ReportStoppedAnswering(device);
                    break;
                }
                _logger.Warn("Device is in error state, trying to recover by stopping and starting.");
                // The restart is counted before Stop and Start, since Start sets the count back to
                // zero.
                var restartsBefore = _restartsWithoutData + 1;
                try
                {
                    // Start throws if still measuring, so Stop must run first.
                    Stop();
                    Start();
                }
                finally
                {
                    // Start resets the count; the restart still counts as one without data.
                    _restartsWithoutData = restartsBefore;
                }
                var recoveredState = device.State;
                // Still in error after the restart: the next read tries again until the limit is
                // reached.
                if (recoveredState == AcquisitionDeviceState.Error)
                {
                    _logger.Warn(device.LastError, $"Device is in error state again after the restart. Last error: [{device.LastError?.Message}]");
                    break;
                }

                _logger.Debug("Recovered from error state, device is in state: " + recoveredState);
                // Any state other than running after recovery is a failure and is thrown as the
                // device's last error.
                if (recoveredState != AcquisitionDeviceState.Running) throw device.LastError;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>OnError for the first read that comes up empty after we give up.</summary>
    private void ReportStoppedAnswering(IBrisaVoDevice device)
    {
        if (_stoppedAnsweringReported)
        {
            return;
        }
        _stoppedAnsweringReported = true;

        var lastError = device.LastError;
        _logger.Warn(
            lastError,
            $"The device is still in its error state after {MaxRestartsWithoutData} restarts with no data. " +
            "Reporting a lost connection.");
        FireError(
            PressurePadErrorType.LostConnectionDuringRead,
            lastError?.Message ?? string.Empty,
            lastError);
    }

    /// <summary>Checks if a file is a valid ZIP archive by validating magic bytes.</summary>
    private static bool IsZipFile(string filePath)
    {
        try
        {
            using var fileStream = File.OpenRead(filePath);
            // Fewer than four bytes cannot hold the zip local header signature.
            if (fileStream.Length < 4) return false;

            // PK\x03\x04 = local file header
            var header = new byte[4];
            fileStream.Read(header, 0, 4);

            // The first four bytes must be the zip local file header signature.
            return header[0] == 0x50 && header[1] == 0x4B && header[2] == 0x03 && header[3] == 0x04;
        }
        catch
        {
            return false;
        }
    }
}
