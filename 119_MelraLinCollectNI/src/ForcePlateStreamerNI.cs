/*
 * Streams force-plate samples from two NI-DAQmx strain-gauge devices, one carrying the vertical
 * load cells and one the horizontal ones, as timestamped multi-channel frames. Initialize picks a
 * sensor layout, either auto-detected by test sampling or taken from configured serial numbers,
 * saves custom kilogram scales and builds one continuous task per device. Start runs both tasks
 * and a 100 ms poll timer. Each tick reads what both tasks have buffered, moves NI timestamps onto
 * the precision clock's time base, down-samples, muxes the channels into frames, queues them and
 * pulses _dataLock. Read waits for that pulse, drains the queue, drops frames no newer than the
 * last one returned and packs the rest as raw force samples.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using NationalInstruments;
using NationalInstruments.DAQmx;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Sampling;
using TelnoRen.Utilities.Sampling.Muxing;
using TelnoRen.Utilities.Threads.Synchronizer;
using UnitsNet;
using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;
using ForcePlate = MelraLin.Collect.Core.ForcePlate;
using Calibration = MelraLin.Collect.Core.Calibration;

namespace MelraLin.Collect.NI;

public sealed class ForcePlateStreamerNI : ForcePlate.IForcePlateStreamer, System.IDisposable
{
    #region fields and properties

    /// <summary>
    /// Sizes the DAQmx per-channel sample buffer, the muxer and the frame queue. At the 2000 Hz
    /// hardware rate, 20000 samples hold about 10 s of data per channel.
    /// </summary>
    private const int InternalBufferLength = 20000;

    /// <summary>
    /// Output rate handed to DownSampleBySkip; the SampleRate setter keeps it below
    /// InternalSampleRate.
    /// </summary>
    private int _sampleRate;
    /// <summary>
    /// Fixed hardware sample clock for every task, including the short test task in TestSetup.
    /// </summary>
    private const double InternalSampleRate = 2000d;
    /// <summary>
    /// Interval of the poll timer; each tick drains everything the tasks buffered since the
    /// previous tick.
    /// </summary>
    private const int PollFrequencyMillis = 100;

    private readonly IPrecisionClockFactory _clockFactory;
    private readonly ThreadSafeRingQueue<FrameData<TimeSample<Force>>> _frameBuffer;
    private readonly RingBufferedMultiChannelFrameMuxer<TimeSample<Force>> _muxer;
    /// <summary>
    /// Guards the frame queue and _latestReadFrame resets, and is the monitor that the timer pulses
    /// and Read waits on.
    /// </summary>
    private readonly object _dataLock = new();
    /// <summary>
    /// Public calls check InvokeRequired and re-invoke themselves through this, so setup, start,
    /// stop and read run on the synchronizer's thread.
    /// </summary>
    private readonly Synchronizer _synchronizer = new(nameof(ForcePlateStreamerNI));

    /// <summary>
    /// Created lazily on the first poll after Start and disposed by Stop, so each measurement gets
    /// a fresh clock from the factory.
    /// </summary>
    private IPrecisionClock? _clock;
    private ForcePlateSetup? _forcePlateSetup;
    private AnalogMultiChannelReader? _horizontalReader;
    /// <summary>
    /// Seeded from settings in the constructor and overwritten by UpdateSerialNumbers after a
    /// successful Initialize; together with the vertical serial it forms Identifier.
    /// </summary>
    private string? _lastSuccessfulSetupHorizontalSerialNumber;
    private Task? _horizontalTask;
    /// <summary>
    /// Last frame returned by Read; frames not later than its Time are dropped on the next Read.
    /// </summary>
    private FrameData<TimeSample<Force>>? _latestReadFrame;
    private readonly System.Timers.Timer _readSamplesTimer;
    private AnalogMultiChannelReader? _verticalReader;
    private readonly NIDeviceSettings _niSettings;
    /// <summary>
    /// Constant latency subtracted from every converted timestamp in
    /// ConvertNiSamplesToTimeSamplesInSystemTime.
    /// </summary>
    private readonly TimeSpan _delayToSubtract;
    /// <summary>
    /// The two devices whose serial numbers matched at construction, in the order DAQmx lists them;
    /// which one is vertical is settled later by the setup logic.
    /// </summary>
    private readonly Device _device1;
    private readonly Device _device2;
    private string? _lastSuccessfulSetupVerticalSerialNumber;
    private Task? _verticalTask;

    /// <summary>
    /// Moves between Calibrated, Measuring and Error; every failure path sets Error.
    /// </summary>
    private ForcePlate.ForcePlateDeviceState State { get; set; }

    public ForcePlate.ForcePlateAddress Address { get; }

    #endregion

    #region constructor and destructor

    public ForcePlateStreamerNI(string serialNumber1, string serialNumber2, ForcePlate.ForcePlateAddress address, NIDeviceSettings niSettings, TimeSpan delayToSubtract,
        IPrecisionClockFactory clockFactory)
    {
        Address = address;

        if (serialNumber1 == null) throw new System.ArgumentNullException(nameof(serialNumber1));
        if (serialNumber2 == null) throw new System.ArgumentNullException(nameof(serialNumber2));

        _clockFactory = clockFactory ?? throw new System.ArgumentNullException(nameof(clockFactory));
        _niSettings = niSettings ?? throw new System.ArgumentNullException(nameof(niSettings));
        _delayToSubtract = delayToSubtract;
        // Goes through the property setter, so a configured rate of 2000 Hz or more makes the
        // constructor throw.
        SampleRate = _niSettings.SampleRate;

        // Loads every connected NI device and keeps only those whose serial matches one of the two
        // given; exactly two must match or construction fails.
        var devices = GetDevices(new[] { serialNumber1, serialNumber2 });
        if (devices.Count < 2) throw new System.InvalidOperationException("Not enough NI DAQ-mx devices found. Expected exactly two.")
            .AddData(devices.Count, "devices.Count");
        if (devices.Count > 2) throw new System.InvalidOperationException("Too many NI DAQ-mx devices found. Expected exactly two.")
            .AddData(devices.Count, "devices.Count");

        _device1 = devices[0];
        _device2 = devices[1];

        // Configured serials feed GetUserConfiguredSensorSetup when auto-detection is off or
        // fails.
        _lastSuccessfulSetupVerticalSerialNumber = _niSettings.Setup.VerticalDevice.SerialNumber;
        _lastSuccessfulSetupHorizontalSerialNumber = _niSettings.Setup.HorizontalDevice.SerialNumber;

        // Stays stopped until Start; the callback runs on a thread-pool thread, not the
        // synchronizer.
        _readSamplesTimer = new System.Timers.Timer(System.Convert.ToDouble(PollFrequencyMillis));
        _readSamplesTimer.Elapsed += ReadSamplesTimerElapsed;

        DaqSystem.Local.DaqWarning += LocalDaqWarning;

        // Channel indices the muxer expects in each frame: the vertical indices, then the
        // horizontal ones, then one extra entry of 0.
        var physicalChannelIndices =
            (ForcePlateDataChannels.V1Indices.VerticalChannelIndices
                .Concat(ForcePlateDataChannels.V1Indices.HorizontalChannelIndices).Concat(new[] { 0 }))
            .ToList();
        _muxer = new RingBufferedMultiChannelFrameMuxer<TimeSample<Force>>(InternalBufferLength, physicalChannelIndices);
        _frameBuffer = new ThreadSafeRingQueue<FrameData<TimeSample<Force>>>(InternalBufferLength);

        // The object starts as Calibrated even though Ready is false until Initialize succeeds.
        State = ForcePlate.ForcePlateDeviceState.Calibrated;
    }

    #endregion

    #region events

    public event System.Action<NIDeviceError>? Error;

    #endregion

    #region helper functions

    /// <summary>
    /// Throws unless each sensor's channel name appears among the external analog-input physical
    /// channels DAQmx reports, so a wrong layout or unplugged device fails before tasks are built.
    /// </summary>
    private static void CheckConnectivityOfChannels(ForcePlateSetup setup)
    {
        // list devices
        var deviceChannels = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.AI,
            PhysicalChannelAccess.External); // same infos but expressed in physical devices
        var deviceNames = GetAvailableDeviceNames();
        foreach (var deviceName in deviceNames) Log.Collect.Debug($"Devices connected: [{deviceName}]");
        foreach (var deviceChannel in deviceChannels) Log.Collect.Debug($"Channels found: [{deviceChannel}]");


        foreach (var sensor in setup.Sensors)
        {
            var chName = sensor.ChannelName;
            // Exact string comparison; the channel name must match the DAQmx physical channel name
            // character for character.
            if (deviceChannels.All(id => id != chName))
            {
                // there is no channel matching the current channel ..
                throw new System.InvalidOperationException("Physical channels don't map properly to force plate setup, could not find [" + sensor.ChannelName +
                                                           "] in the connected channels. Make sure the channel name definitions in the NIDevice implementation is correct and that the hardware is plugged in and ready.");
            }
        }
    }

    /// <summary>
    /// Maps NI sample timestamps onto the precision clock's time base by keeping each sample's age
    /// relative to the newest sample in the read.
    /// </summary>
    private static List<TimeSample<Force>> ConvertNiSamplesToTimeSamplesInSystemTime(
        IEnumerable<AnalogWaveformSample<double>> samples,
        System.DateTime latestTimestamp,
        TimeSpan systemTimeAfterRead,
        TimeSpan constantDelayToSubtract)
    {
        var niShifted = new List<TimeSample<Force>>();
        foreach (var ni in samples)
        {
            // Example: newest NI stamp 10.000 s, this sample 9.950 s gives age 50 ms; with
            // systemTimeAfterRead 5.000 s and a 10 ms delay the sample lands at 4.940 s. The
            // newest sample lands at 4.990 s.
            var age = latestTimestamp - ni.TimeStamp;
            var timeStampInSystemTime = systemTimeAfterRead - age - constantDelayToSubtract;
            var sysSample = new TimeSample<Force>(timeStampInSystemTime, Force.FromKilogramsForce(ni.Value));
            niShifted.Add(sysSample);
        }

        return niShifted;
    }

    /// <summary>
    /// Builds the linear strain-to-kilogram scale for a sensor model; the scale's name comes from
    /// GetScaleNameFor so channels can refer to it by name.
    /// </summary>
    private static Scale GetScaleFor(SensorSetup.SensorModels model)
    {
        switch (model)
        {
            case SensorSetup.SensorModels.SP4C3:
                var ls = new LinearScale(GetScaleNameFor(model),
                    -194174.7573,
                    0d)
                {
                    PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Kilogram"
                };
                return ls;
            case SensorSetup.SensorModels.S9:
                var s9 = new LinearScale(GetScaleNameFor(model),
                    -196078.431,
                    0.09804)
                {
                    PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Kilogram"
                };
                return s9;
            case SensorSetup.SensorModels.S2:
                var s2 = new LinearScale(GetScaleNameFor(model), -51150.895,
                    0.063938)
                {
                    PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Kilogram"
                };
                return s2;
            // Unknown is rejected outright, while any other unlisted model gets an identity scale
            // with slope 1 and offset 0.
            case SensorSetup.SensorModels.Unknown:
                throw new System.NotImplementedException();
            default:
                var l = new LinearScale("Default scale", 1, 0) { PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Default" };
                return l;
        }
    }

    /// <summary>
    /// Example: S9 gives "S9 kilograms". UpdateCustomScale and SetupChannel both rely on this same
    /// name.
    /// </summary>
    private static string GetScaleNameFor(SensorSetup.SensorModels model)
    {
        return System.Enum.GetName(typeof(SensorSetup.SensorModels), model) + " kilograms";
    }

    private static void LocalDaqWarning(object? sender, DaqWarningEventArgs e)
    {
        Log.Collect.Debug("NI Daq driver warning. " + e);
    }

    /// <summary>
    /// Adds one full-bridge strain-gauge channel for the sensor to the task and switches its output
    /// to the model's custom scale, so reads return kilograms.
    /// </summary>
    private static void SetupChannel(Task task, SensorSetup sensor, ForcePlateSetup setup)
    {
        if (task == null) throw new System.InvalidOperationException("_SampleTask can't be null.");
        var excitationSource = setup.UseExternalExcitation ? AIExcitationSource.External : AIExcitationSource.Internal;

        // The virtual channel name is the physical name with "/" replaced by a space;
        // GetForcePlateChannelIndexFrom reverses this. The ±0.001 range is in strain, the units
        // used before the custom scale is applied.
        var ch = task.AIChannels.CreateStrainGageChannel(sensor.ChannelName, sensor.ChannelName.Replace("/", " "),
            -0.001d, 0.001d,
            AIStrainGageConfiguration.FullBridgeI,
            excitationSource,
            setup.ExcitationVoltage,
            2.000d, // gage factor
            0.000d, // initial bridge voltage
            350.000d, // nominal gage resistance
            0.3000000d, // poisson ratio
            0.000d, // lead wire resistance
            AIStrainUnits.Strain
        );

        // Setup for conversion - is this a good idea?
        ch.LowpassEnable = false;
        // From this point the channel reports values through CustomScaleName, so the named scale
        // must already exist in DAQmx, which ConfigureSensorSetup ensures before any task is
        // built.
        ch.StrainUnits = AIStrainUnits.FromCustomScale;
        ch.ExcitationDCOrAC = AIExcitationDCOrAC.DC;
        ch.ExcitationVoltageOrCurrent = AIExcitationVoltageOrCurrent.Voltage;
        ch.UseExcitationForScaling = true;

        var scaleName = GetScaleNameFor(sensor.SensorModel);

        if (string.IsNullOrEmpty(scaleName))
        {
            throw new System.InvalidOperationException("Can't determine scaling for channel: " + sensor.ChannelName);
        }

        // Refers to a scale saved by UpdateCustomScalesInDAQSystem under the same name.
        ch.CustomScaleName = scaleName;
    }

    /// <summary>
    /// Deletes any stored scale with this model's name before saving a freshly built one, so the
    /// saved scale always carries the current coefficients.
    /// </summary>
    private static void UpdateCustomScale(SensorSetup.SensorModels model)
    {
        foreach (var scale in DaqSystem.Local.Scales)
        {
            if (scale == GetScaleNameFor(model))
            {
                DaqSystem.Local.DeleteScale(scale);
                break;
            }
        }

        // Saved even when no previous scale existed; the loop only removes a name clash.
        DaqSystem.Local.SaveScale(GetScaleFor(model));
    }

    /// <summary>
    /// Only these three models get stored scales; a sensor of another model would name a scale that
    /// is never saved.
    /// </summary>
    private static void UpdateCustomScalesInDAQSystem()
    {
        UpdateCustomScale(SensorSetup.SensorModels.SP4C3);
        UpdateCustomScale(SensorSetup.SensorModels.S9);
        UpdateCustomScale(SensorSetup.SensorModels.S2);
    }

    /// <summary>
    /// Empties the muxer and the frame queue and forgets the last read frame, under the data lock
    /// so a concurrent poll cannot enqueue halfway through.
    /// </summary>
    private void Clear()
    {
        lock (_dataLock)
        {
            _muxer.Clear();
            ResetInternalMembers();
        }
    }

    /// <summary>
    /// Maps a waveform's virtual channel name back to the force plate channel index. Returns -1 for
    /// channels not in the current setup, and ReadSamples skips those.
    /// </summary>
    private int GetForcePlateChannelIndexFrom(string virtualChannelName)
    {
        // Example: virtual name "Dev1 ai0" becomes "Dev1/ai0", the physical name the setup was
        // built with.
        virtualChannelName = virtualChannelName.Replace(" ", "/");

        // Requires Initialize to have set _forcePlateSetup.
        if (!_forcePlateSetup!.HasSetup(virtualChannelName)) return -1;

        var ch = _forcePlateSetup.Get(virtualChannelName);
        var index = System.Convert.ToInt32(ch.Channel);
        return index;
    }

    /// <summary>
    /// Reads every sample the task has buffered; a DAQmx error marks the device as Error, stops any
    /// measurement and yields null.
    /// </summary>
    private AnalogWaveform<double>[]? ReadFromDevice(AnalogMultiChannelReader? reader)
    {
        try
        {
            // A count of -1 asks DAQmx for all samples currently available rather than a fixed
            // number.
            return reader!.ReadWaveform(-1);
        }
        catch (DaqException e)
        {
            State = ForcePlate.ForcePlateDeviceState.Error;

            // Stop also halts the poll timer, so a failing read does not keep being retried every
            // tick.
            if (Measuring)
            {
                Stop();
                Log.Collect.Debug(e,
                    "Run out of buffer for the force plate (NI9237 device). Stopping all measurements");
            }

            return null;
        }
    }

    /// <summary>
    /// Reads one task and returns, per force plate channel index, the samples converted to system
    /// time. On a failed or empty read it returns an empty dictionary.
    /// </summary>
    private Dictionary<int, List<TimeSample<Force>>> ReadSamples(AnalogMultiChannelReader? taskReader)
    {
        var waveforms = ReadFromDevice(taskReader);
        // Taken right after the read so the newest sample is pinned to the moment its data
        // arrived.
        var systemTimeNow = _clock!.GetTimeSpan();

        var result = new Dictionary<int, List<TimeSample<Force>>>();
        if (waveforms is null || waveforms.Length == 0) return new Dictionary<int, List<TimeSample<Force>>>();

        foreach (var waveform in waveforms)
        {
            // Waveforms for channels absent from the setup are ignored.
            var ch = GetForcePlateChannelIndexFrom(waveform.ChannelName);
            if (ch != -1)
            {
                var col = waveform.Samples;
                if (col.Count == 0)
                {
                    result[ch] = new List<TimeSample<Force>>();
                    continue;
                }

                // The newest sample is the reference point; every other sample keeps its distance
                // from it.
                var latestTimestamp = col.Last().TimeStamp;

                // RawForceSampleNI -> value and TimeStamp
                // Constant delay that should be removed based on measurements
                // NI Timestamp -> start+Age = T  (start is now, age is when the sample was taken. Age=now-timestamp)
                // T'=T-Delay 

                var conv = ConvertNiSamplesToTimeSamplesInSystemTime(col, latestTimestamp, systemTimeNow, _delayToSubtract);
                result[ch] = conv;
            }
        }

        return result;
    }

    /// <summary>
    /// One poll: reads both tasks, merges their channels, down-samples, muxes complete frames into
    /// the queue and wakes a waiting Read.
    /// </summary>
    private void ReadSamplesTimerElapsed(object? sender, ElapsedEventArgs? elapsedEventArgs)
    {
        try
        {
            // The timer is stopped while reading, so a slow read cannot start a second overlapping
            // poll; finally restarts it while measuring, even after an error, but not once Stop
            // has run.
            _readSamplesTimer.Stop();
            if (!Measuring) return;
            // Created here, not in Start, so clock time begins with the first poll of a
            // measurement.
            if (_clock is null) _clock = _clockFactory.CreateClock(true);

            var verticalSamples = ReadSamples(_verticalReader);
            var horizontalSamples = ReadSamples(_horizontalReader);

            // If both devices returned the same channel index, DistinctBy keeps the first, which
            // is the vertical one.
            var channels = verticalSamples.Concat(horizontalSamples)
                .DistinctBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);

            foreach (var ch in channels)
            {
                var chIndex = ch.Key;
                // Reduces the 2000 Hz hardware stream toward the configured SampleRate before
                // muxing.
                var downSampled = ch.Value.DownSampleBySkip(SampleRate);
                _muxer.EnqueueChannelSamples(chIndex, downSampled);
            }


            // Muxing and enqueueing happen under the same lock Read waits on, so a reader never
            // sees a partially filled batch.
            lock (_dataLock)
            {
                var mux = _muxer.Mux();
                if (mux.Count > 0) _frameBuffer.EnqueueRange(mux);
                // Pulses even when no frame was produced, so a waiting Read returns and finds an
                // empty queue.
                System.Threading.Monitor.Pulse(_dataLock);
            }
        }
        catch (System.Exception ex)
        {
            // Errors are logged and State set, but measuring continues; the finally block restarts
            // the timer.
            State = ForcePlate.ForcePlateDeviceState.Error;
            Log.Collect.Error(ex, "Could not load force plate data to buffer.");
        }
        finally
        {
            if (Measuring) _readSamplesTimer.Start();
        }
    }

    /// <summary>
    /// Rebuilds timestamps for test samples by stepping back from systemTimeNow by each gap between
    /// neighbouring NI timestamps; the result is newest first.
    /// </summary>
    private static List<TimeSample<Mass>> ToSampleList(AnalogWaveformSampleCollection<double> samples, TimeSpan systemTimeNow)
    {
        var result = new List<TimeSample<Mass>>();
        if (samples.Count == 0) return result;

        var systemTime = systemTimeNow;

        var previousNiSample = samples.Last();
        // Example: NI stamps 0, 0.5 and 1.0 ms with systemTimeNow T give T, T-0.5 ms and T-1.0 ms,
        // in that order.
        for (var i = samples.Count - 1; i >= 0; i--)
        {
            var niSample = samples[i];
            var relativeAgeDifference = previousNiSample.TimeStamp - niSample.TimeStamp;
            var ageOfSample = systemTime - relativeAgeDifference;
            var newItem = new TimeSample<Mass>(ageOfSample, Mass.FromKilograms(niSample.Value));
            result.Add(newItem);

            // Each step measures the gap to the previously visited, newer sample, so the gaps add
            // up along the list.
            previousNiSample = niSample;
            systemTime = ageOfSample;
        }

        return result;
    }

    #endregion

    #region public methods and properties

    /// <summary>
    /// Output rate after down-sampling; must stay strictly below the 2000 Hz hardware rate.
    /// </summary>
    private int SampleRate
    {
        get => _sampleRate;
        set
        {
            // Example: 1000 is accepted, while 2000 or 2400 throws ArgumentException.
            if (value >= InternalSampleRate)
                throw new System.ArgumentException(
                    $"The internal sample rate of NIDevice is {InternalSampleRate} Hz and the SampleRate property can't be set as high as this for technical reasons. Please use a lower SampleRate or modify the internal code for handling this issue.");
            _sampleRate = value;
        }
    }

    /// <summary>
    /// Set only by Start and Stop; the poll timer checks it to decide whether to keep running.
    /// </summary>
    public bool Measuring { get; private set; }

    /// <summary>
    /// True only after Initialize has found a setup and built the tasks.
    /// </summary>
    public bool Ready { get; private set; }

    /// <summary>
    /// Starts both tasks and the poll timer and returns a handle whose Dispose stops the
    /// measurement. Initialize must have run first, or the task calls throw and the error path
    /// stops and rethrows.
    /// </summary>
    public System.IDisposable? Start()
    {
        // Re-entered on the synchronizer thread and its result returned as is.
        if (_synchronizer.InvokeRequired) return _synchronizer.Invoke(Start) as System.IDisposable;
        if (Measuring) throw new System.InvalidOperationException("Already streaming");
        try
        {
            // Empties buffers and forgets the last read frame so frames from an earlier
            // measurement cannot leak into this one.
            Clear();

            // Stop & restart is done to make sure buffers are set to initial condition
            _horizontalTask!.Stop();
            _verticalTask!.Stop();

            _horizontalTask!.Start();
            _verticalTask!.Start();
            // Set before the timer starts because the first tick returns at once if Measuring is
            // false.
            Measuring = true;

            _readSamplesTimer.Start();
            State = ForcePlate.ForcePlateDeviceState.Measuring;
            // Stop is private, so outside callers end a measurement by disposing this handle.
            return System.Reactive.Disposables.Disposable.Create(Stop);
        }
        catch (System.Exception ex)
        {
            // Stop runs before the rethrow so tasks and timer left running by a partial start are
            // halted.
            State = ForcePlate.ForcePlateDeviceState.Error;
            Log.Collect.Error(ex, "Error starting measurement");
            Stop();
            throw;
        }
    }

    /// <summary>
    /// Halts the timer and both tasks and drops the clock; does nothing if no measurement is
    /// running.
    /// </summary>
    private void Stop()
    {
        if (_synchronizer.InvokeRequired) _synchronizer.Invoke((System.Action)Stop);
        try
        {
            if (!Measuring) return;

            _readSamplesTimer.Stop();

            // Each task is stopped in its own try so a failure on one still lets the other stop.
            try
            {
                _verticalTask?.Stop();
            }
            catch (System.Exception ex)
            {
                Log.Collect.Debug(ex, "Could not stop task");
            }

            try
            {
                _horizontalTask?.Stop();
            }
            catch (System.Exception ex)
            {
                Log.Collect.Debug(ex, "Could not stop task");
            }

            // A new clock is created on the first poll of the next measurement.
            _clock?.Dispose();
            _clock = null;

            Measuring = false;
            State = ForcePlate.ForcePlateDeviceState.Calibrated;
        }
        catch (System.Exception ex)
        {
            Log.Collect.Error(ex, "Error stopping measurement");
            State = ForcePlate.ForcePlateDeviceState.Error;
        }
    }

    /// <summary>
    /// Releases the timer, both devices, both tasks and the clock on the synchronizer thread, then
    /// the synchronizer itself.
    /// </summary>
    public void Dispose()
    {
        _synchronizer?.Invoke(() =>
        {
            try
            {
                Log.Collect.Debug("Disposing NIDevice.");
                // This throw lands in the catch below, so while measuring nothing is released and
                // State becomes Error.
                if (Measuring) throw new System.InvalidOperationException("Stop measuring before trying to dispose!");
                _readSamplesTimer.Stop();
                _readSamplesTimer.Elapsed -= ReadSamplesTimerElapsed;
                _readSamplesTimer.Dispose();

                // The devices were loaded by GetDevices in the constructor and are owned by this
                // object.
                _device1.Dispose();
                _device2.Dispose();

                _verticalTask?.Dispose();
                _horizontalTask?.Dispose();

                _clock?.Dispose();
                _clock = null;

                _verticalTask = null;
                _horizontalTask = null;
                _horizontalReader = null;
                _verticalReader = null;
            }
            catch (System.Exception ex)
            {
                Log.Collect.Error(ex, "Error disposing NIDevice");
                State = ForcePlate.ForcePlateDeviceState.Error;
            }
        });

        // Disposed last because the release work above runs through it.
        _synchronizer?.Dispose();
    }

    public ForcePlateDataVersion DataVersion => ForcePlateDataVersion.V1;

    public Calibration.ZeroLevelMethod ZeroLevelMethod => Calibration.ZeroLevelMethod.Container;

    /// <summary>
    /// Example: vertical serial 123 and horizontal serial 456 give the identifier "123,456". If
    /// either serial is missing the identifier is null.
    /// </summary>
    public ForcePlate.ForcePlateIdentifier? Identifier =>
        string.IsNullOrWhiteSpace(_lastSuccessfulSetupVerticalSerialNumber) || string.IsNullOrEmpty(_lastSuccessfulSetupHorizontalSerialNumber)
            ? null
            : new ForcePlate.ForcePlateIdentifier(_lastSuccessfulSetupVerticalSerialNumber + "," + _lastSuccessfulSetupHorizontalSerialNumber,
                ForcePlateDeviceType.NI_9237);

    /// <summary>
    /// Attempts to read any captured data within the given timeout.
    /// </summary>
    public ForcePlate.RawForceSampleList? Read(TimeSpan timeout)
    {
        if (_synchronizer.InvokeRequired)
            return _synchronizer.Invoke(Read, timeout) as ForcePlate.RawForceSampleList;

        try
        {
            IList<FrameData<TimeSample<Force>>> frames;

            // Returns null both on timeout and when the pulse came with an empty queue.
            if (!DequeueFrameBuffer(timeout, out frames)) return null;

            // Must run before conversion so each Read returns only frames later than any frame
            // already handed out.
            frames = EnsureStrictlyIncreasingTimestampsAcrossReads(frames);

            // Materialised so the frame sequence is built once, within this try block.
            var res = ToGenericFrames(frames).ToList();

            return new ForcePlate.RawForceSampleList(DataVersion, Identifier, res);
        }
        catch (System.Exception ex)
        {
            // Any failure while reading or converting ends the measurement.
            State = ForcePlate.ForcePlateDeviceState.Error;
            Log.Collect.Debug(ex, "Error reading buffer from force plate device. Stopping measurement.");
            Stop();
            return null;
        }
    }

    /// <summary>
    /// Each frame becomes one RawForceSample holding its channel keys, its values as float
    /// kilograms-force and its frame time.
    /// </summary>
    private static IEnumerable<RawForceSample> ToGenericFrames(IList<FrameData<TimeSample<Force>>> frames)
    {
        return frames.Select(frame => new RawForceSample(frame.Keys.ToArray(), frame.Values.Select(v => (float)v.Data.KilogramsForce).ToArray(), frame.Time));
    }

    private List<FrameData<TimeSample<Force>>> EnsureStrictlyIncreasingTimestampsAcrossReads(IList<FrameData<TimeSample<Force>>> frames)
    {
        // This function removes overlapping data captured in the most recent read.
        // Doing so will ensure we always have an increasing time!

        var newExtractTime = _latestReadFrame != null
            ? frames.SkipWhile(f => f.Time <= _latestReadFrame.Time).ToList()
            : frames.ToList();

        // SkipWhile drops only leading frames, so with the last returned time at 5.0 s, frames at
        // 4.9, 5.0, 5.1 and 5.2 s leave 5.1 and 5.2 s.
        var last = newExtractTime.LastOrDefault();

        // An empty batch keeps the previous reference frame.
        if (last != null) _latestReadFrame = last;

        return newExtractTime;
    }

    /// <summary>
    /// Blocks until the next poll pulses _dataLock or the timeout passes, then drains the whole
    /// queue.
    /// </summary>
    private bool DequeueFrameBuffer(TimeSpan timeout, out IList<FrameData<TimeSample<Force>>> frames)
    {
        lock (_dataLock)
        {
            // A pulse sent before this wait began is not seen, so a read normally waits for the
            // next poll, about 100 ms away.
            var hasData = System.Threading.Monitor.Wait(_dataLock, timeout);

            // Drained inside the lock so a poll cannot enqueue between the wake-up and the
            // dequeue.
            frames = hasData ? _frameBuffer.DequeueAll() : new List<FrameData<TimeSample<Force>>>();
        }


        // True only when at least one frame was taken.
        return frames.Count > 0;
    }

    private void SetSerialNumber(NiForcePlateDaq physicalDevice, string serialNumber)
    {
        if (physicalDevice == NiForcePlateDaq.Vertical) _lastSuccessfulSetupVerticalSerialNumber = serialNumber;
        if (physicalDevice == NiForcePlateDaq.Horizontal) _lastSuccessfulSetupHorizontalSerialNumber = serialNumber;
    }

    /// <summary>
    /// Throws for any value other than the two enum members.
    /// </summary>
    private string? GetSerialNumber(NiForcePlateDaq physicalDevice)
    {
        if (physicalDevice == NiForcePlateDaq.Vertical) return _lastSuccessfulSetupVerticalSerialNumber;
        if (physicalDevice == NiForcePlateDaq.Horizontal) return _lastSuccessfulSetupHorizontalSerialNumber;
        throw new System.NotSupportedException("Physical device: " + physicalDevice);
    }

    /// <summary>
    /// Chooses a sensor layout, rebuilds both tasks and records the serials that worked. Failures
    /// leave Ready false and State Error rather than throwing to the caller.
    /// </summary>
    public void Initialize()
    {
        if (_synchronizer.InvokeRequired)
        {
            _synchronizer.Invoke(Initialize);
            return;
        }

        try
        {
            Log.Collect.Debug($"Using NI-DAQmx version {DaqSystem.Local.DriverMajorVersion}.{DaqSystem.Local.DriverMinorVersion}");

            // Clears queued frames and the last-read marker from any earlier setup.
            ResetInternalMembers();

            LogConnectedNiDevices();

            // Tries auto-detection first when enabled, then falls back to the serial numbers from
            // settings.
            if (!GetForcePlateSensorSetup(out _forcePlateSetup))
            {
                Ready = false;
                State = ForcePlate.ForcePlateDeviceState.Error;
                Log.Collect.Warn("Could not identify force plate setup.");
                return;
            }

            // Replaces any previously created tasks with ones built for this setup.
            SetupTasks(_forcePlateSetup);
            UpdateSerialNumbers(_forcePlateSetup);

            Ready = true;
            State = ForcePlate.ForcePlateDeviceState.Calibrated;
            // Writes the serials that worked back into the shared settings object, so the
            // configured fallback uses them next time.
            HandleOnInitializeOk();
        }
        catch (System.Exception ex)
        {
            Ready = false;
            State = ForcePlate.ForcePlateDeviceState.Error;
            Log.Collect.Warn(ex, "Could not initialize NIDevice");
        }
    }

    /// <summary>
    /// Changes the settings instance passed to the constructor, not a copy.
    /// </summary>
    private void HandleOnInitializeOk()
    {
        PhysicalDeviceSetup setup = _niSettings.Setup;
        setup.VerticalDevice.SerialNumber = GetSerialNumber(NiForcePlateDaq.Vertical);
        setup.HorizontalDevice.SerialNumber = GetSerialNumber(NiForcePlateDaq.Horizontal);
    }

    /// <summary>
    /// Logging only; any failure is logged and swallowed so it cannot stop initialisation.
    /// </summary>
    private void LogConnectedNiDevices()
    {
        try
        {
            // Log all the connected NI devices to the log, with useful information.
            foreach (var deviceName in GetAvailableDeviceNames())
            {
                // Each device is loaded just for its serial number and disposed at the end of the
                // iteration.
                using var device = DaqSystem.Local.LoadDevice(deviceName);
                Log.Collect.Info(
                    $"NI device connected. Name [{deviceName}], S/N [{device.SerialNumber}].");
            }
        }
        catch (System.Exception e)
        {
            Log.Collect.Error(e,
                "Error logging device information.");
        }
    }

    /// <summary>
    /// Takes the data lock so a concurrent poll or Read sees either the old state or a fully reset
    /// one.
    /// </summary>
    private void ResetInternalMembers()
    {
        lock (_dataLock)
        {
            _latestReadFrame = null;
            // The dequeued frames are discarded.
            _frameBuffer.DequeueAll();
        }
    }

    /// <summary>
    /// Stores the serial numbers of the devices that ended up as vertical and horizontal, formatted
    /// with invariant culture.
    /// </summary>
    private void UpdateSerialNumbers(ForcePlateSetup setup)
    {
        SetSerialNumber(NiForcePlateDaq.Vertical, setup.VerticalDevice.SerialNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
        SetSerialNumber(NiForcePlateDaq.Horizontal, setup.HorizontalDevice.SerialNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Rebuilds the vertical and horizontal tasks for the setup and attaches a multi-channel reader
    /// to each task's stream.
    /// </summary>
    private void SetupTasks(ForcePlateSetup setup)
    {
        // These fixed names let RemoveOldTasks find and delete tasks of the same name stored in
        // DAQmx.
        var verticalTaskName = "MyVerticalTask";
        var horizontalTaskName = "MyHorizontalTask";

        // Must come before CreateTasks so the new tasks do not clash with same-named or
        // still-running ones.
        RemoveOldTasks(verticalTaskName, horizontalTaskName);

        // Make new task
        CreateTasks(setup, verticalTaskName, horizontalTaskName, out _verticalTask, out _horizontalTask);

        // Set/Update the channel configuration
        _verticalReader = new AnalogMultiChannelReader(_verticalTask?.Stream);
        // The readers read all channels of their task at once in ReadSamples.
        _horizontalReader = new AnalogMultiChannelReader(_horizontalTask?.Stream);
    }

    /// <summary>
    /// Builds and verifies both tasks; on any error both outputs are null and the error is only
    /// logged.
    /// </summary>
    private static void CreateTasks(ForcePlateSetup setup, string verticalTaskName, string horizontalTaskName, out Task? verticalTask, out Task? horizontalTask)
    {
        try
        {
            verticalTask = new Task(verticalTaskName);
            horizontalTask = new Task(horizontalTaskName);

            SetupSensorChannels(verticalTask, horizontalTask, setup);

            // Continuous acquisition at 2000 Hz with a 20000-sample per-channel buffer, about 10 s
            // of data per channel.
            verticalTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples,
                InternalBufferLength);
            horizontalTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples,
                InternalBufferLength);

            // Verify makes DAQmx check the channel and timing setup now rather than at Start.
            verticalTask.Control(TaskAction.Verify);
            horizontalTask.Control(TaskAction.Verify);
        }
        catch (System.Exception ex)
        {
            // Both tasks are discarded even if only the second one failed.
            Log.Collect.Error(ex, "Could not create tasks");
            verticalTask = null;
            horizontalTask = null;
        }
    }

    /// <summary>
    /// Places each sensor's channel in the task for its orientation; Unknown throws and any other
    /// orientation is logged and skipped.
    /// </summary>
    private static void SetupSensorChannels(Task verticalTask, Task horizontalTask, ForcePlateSetup setup)
    {
        foreach (var sensor in setup.Sensors)
        {
            switch (sensor.Orientation)
            {
                case SensorSetup.SensorOrientation.Vertical:
                    SetupChannel(verticalTask, sensor, setup);
                    break;
                case SensorSetup.SensorOrientation.Horizontal:
                    SetupChannel(horizontalTask, sensor, setup);
                    break;
                // An Unknown orientation aborts the whole setup.
                case SensorSetup.SensorOrientation.Unknown:
                    throw new System.NotImplementedException();
                default:
                    Log.Collect.Debug("Sensor type is not implemented or not known. It will be skipped. (Sensor type: " +
                                      System.Enum.GetName(typeof(SensorSetup.SensorModels), sensor.SensorModel) + ")");
                    break;
            }
        }
    }

    /// <summary>
    /// Deletes DAQmx-stored tasks with the given names, then stops and disposes the tasks this
    /// object created in an earlier Initialize.
    /// </summary>
    private void RemoveOldTasks(string verticalTask, string horizontalTask)
    {
        // Iterates over a copy of the task list because tasks are deleted inside the loop.
        if (DaqSystem.Local.Tasks.Clone() is string[] tasks)
        {
            foreach (var task in tasks)
                if (task == verticalTask || task == horizontalTask)
                    DaqSystem.Local.DeleteTask(task);
        }

        // The horizontal task is handled in the finally, so it is still stopped and disposed when
        // stopping the vertical one throws.
        if (_verticalTask != null)
            try
            {
                _verticalTask.Stop();
                _verticalTask.Dispose();
            }
            finally
            {
                if (_horizontalTask != null)
                {
                    _horizontalTask.Stop();
                    _horizontalTask.Dispose();
                }
            }
    }

    /// <summary>
    /// Returns false with a null setup when no NI device is connected or any step throws.
    /// </summary>
    private bool GetForcePlateSensorSetup(out ForcePlateSetup? setup)
    {
        try
        {
            if (GetAvailableDeviceNames().Length == 0)
            {
                Log.Collect.Warn("No National Instruments DAQ devices found.");
                setup = null;
                return false;
            }

            // When auto-detection is enabled but fails, the configured serial numbers are tried
            // next.
            if (_niSettings.AutoDetectDeviceSetup && FigureOutNewHardwareSetup(out setup)) return true;

            // Uses the serials from settings or from the last successful Initialize.
            return GetUserConfiguredSensorSetup(_lastSuccessfulSetupVerticalSerialNumber, _lastSuccessfulSetupHorizontalSerialNumber, out setup);
        }
        catch (System.Exception ex)
        {
            Log.Collect.Error(ex);
            setup = null;
            return false;
        }
    }

    /// <summary>
    /// Assigns vertical and horizontal roles from configured serial numbers, optionally confirms
    /// them with TestSetup, and raises Error with a specific type on each kind of failure.
    /// </summary>
    private bool GetUserConfiguredSensorSetup(string verticalSerialNumber, string horizontalSerialNumber, out ForcePlateSetup? setup)
    {
        try
        {
            setup = null;

            Log.Collect.Info("Using NI9237 configuration as specified in settings.");

            // Both serial numbers are required; an empty one means settings were never filled in.
            if (string.IsNullOrEmpty(_lastSuccessfulSetupVerticalSerialNumber) ||
                string.IsNullOrEmpty(_lastSuccessfulSetupHorizontalSerialNumber))
            {
                Log.Collect.Warn("Serial numbers not configured in settings, can't use this configuration.");

                Error?.Invoke(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationDeviceSerials));
                return false;
            }

            var devices = new[] { _device1, _device2 };
            // Compares each device's serial as a string against the configured value, so the
            // formats must match exactly.
            var dev1 = devices.FirstOrDefault(d => d.SerialNumber.ToString() == verticalSerialNumber);
            var dev2 = devices.FirstOrDefault(d => d.SerialNumber.ToString() == horizontalSerialNumber);
            if (dev1 == null || dev2 == null)
            {
                Log.Collect.Warn("Could not find NI devices connected with serial numbers matching the configuration in settings.");

                Error?.Invoke(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationNoMatchingDevicesFound));
                return false;
            }

            setup = ConfigureSensorSetup(dev1, dev2);
            // With verification disabled the setup is trusted as configured, without test
            // sampling.
            if (!_niSettings.VerifySetup)
            {
                Log.Collect.Debug("Ignoring verification of setup by user settings.");
                return true;
            }

            // A failed test still reports false, but setup stays assigned to the tested layout.
            var ok = TestSetup(setup);

            if (ok)
            {
                Log.Collect.Info("Successfully configured NI per serial numbers in settings.");
            }
            else
            {
                Log.Collect.Info("Failed to configure NI per serial numbers in settings.");
                Error?.Invoke(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationDevicesDidNotPassTest));
            }


            return ok;
        }
        catch (System.Exception ex)
        {
            Log.Collect.Warn(ex, "Error using NI configuration per settings");
            Error?.Invoke(new NIDeviceError(NIDeviceErrorType.UnknownConfigurationError));
            setup = null;
            return false;
        }
    }

    /// <summary>
    /// Builds a setup from the two devices in the given roles, saves the custom scales and checks
    /// that every sensor channel exists, throwing otherwise.
    /// </summary>
    private ForcePlateSetup ConfigureSensorSetup(Device verticalDevice, Device horizontalDevice)
    {
        var newConfiguration = new ForcePlateSetup(verticalDevice, horizontalDevice, _niSettings.UseExternalExcitation, _niSettings.ExcitationVoltage);

        // Scales are saved before any channel refers to them by name.
        UpdateCustomScalesInDAQSystem();
        CheckConnectivityOfChannels(newConfiguration);
        return newConfiguration;
    }

    /// <summary>
    /// Tries the two devices in their stored order, then swapped, and keeps the first layout whose
    /// test channel reads plausible values.
    /// </summary>
    private bool FigureOutNewHardwareSetup(out ForcePlateSetup? setup)
    {
        Log.Collect.Info("Trying to figure out which NI9237 device is the horizontal device and which is the vertical device.");
        var devicesFoundLength = GetAvailableDeviceNames().Length;
        // Detection works only with exactly two NI devices; any other count, including one, raises
        // TooManyDevicesConnected.
        if (devicesFoundLength != 2)
        {
            Error?.Invoke(new NIDeviceError(NIDeviceErrorType.TooManyDevicesConnected));
            
            Log.Collect.Warn($"Expected two connected National Instruments DAQ devices, but found [{devicesFoundLength}] devices.");
            setup = null;
            return false;
        }

        // First attempt: _device1 is treated as vertical and _device2 as horizontal.
        setup = ConfigureSensorSetup(_device1, _device2);
        var ok = TestSetup(setup);

        // Try swapping devices if failed, try again
        if (!ok)
        {
            // Swap exchanges the two device roles inside the setup; the swapped layout is then
            // tested the same way.
            Log.Collect.Info("First of two possible NI configurations failed, trying the second configuration.");
            // try swapping devices: different usb slots do not guarantee single vertical and single horizontal device
            setup.Swap();
            ok = TestSetup(setup);
        }

        if (ok)
        {
            Log.Collect.Info("Successfully identified force plate sensor setup.");
            return true;
        }

        Log.Collect.Warn("Could not get any of the two possible NI configurations to work.");
        // didn't work after both swap configurations - force plate setup could not be identified.
        Error?.Invoke(new NIDeviceError(NIDeviceErrorType.FailedToDetectConfiguration));

        setup = null;
        return false;
    }


    /// <summary>
    /// Checks a layout by taking 10 samples from its back-right vertical load cell and testing that
    /// they look like a connected, loaded sensor.
    /// </summary>
    private bool TestSetup(ForcePlateSetup setup)
    {
        // This is hacky - but don't really know any other way.
        // Test that what we got makes any sense. Read a few samples and make sure they are within a reasonable range.
        // In this case; a load cell should always read some mass of force and they will drift in value
        Task? lcTask = null;
        try
        {
            // A throwaway finite task, disposed in finally whatever the outcome.
            lcTask = new Task("MyTestTask");
            // Only this one sensor is sampled; it decides between the two possible device
            // assignments.
            var ls = setup.BackRightZ;
            SetupChannel(lcTask, ls, setup);
            // 10 samples at 2000 Hz take about 5 ms, well inside the 2 s wait below.
            lcTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, NumTestSetupSamples);
            lcTask.Control(TaskAction.Verify);

            lcTask.Start();
            // 2.s() is a two-second TimeSpan; if the task is not done by then the layout is
            // rejected.
            lcTask.WaitUntilDone(2.s());

            if (!lcTask.IsDone)
            {
                Log.Collect.Info("Timed out waiting for samples of 4th channel.");
                return false;
            }

            Log.Collect.Info("Successfully sampled the 4th channel. Testing its data for an unconnected sensor..");

            var lcReader = new AnalogSingleChannelReader(lcTask.Stream);

            var chData = lcReader.ReadWaveform(NumTestSetupSamples);

            // Only the sample values matter here; the time base just supplies the timestamps
            // ToSampleList needs.
            var systemTime = TimeSpan.FromMilliseconds(System.Environment.TickCount);
            // Values arrive in kilograms through the custom scale.
            var dataInKg = ToSampleList(chData.Samples, systemTime);

            if (dataInKg.Count == 0) throw new System.InvalidOperationException("No test data available.");

            var meanWeight = GetMean(dataInKg);
            var rangeWeight = GetMinMaxDistance(dataInKg);

            // Example: a mean of 3.2 kg with a spread of 0.4 kg passes; a mean of 250 kg or a
            // spread of 12 kg fails.
            const double minSampleVal = -10.0;
            const double maxSampleVal = 200.0;
            const double maxRangeVal = 10;
            // All three bounds are strict, so a mean of exactly -10 or 200 kg, or a range of
            // exactly 10, fails.
            if (meanWeight.KilogramsForce > minSampleVal && meanWeight.KilogramsForce < maxSampleVal && rangeWeight.KilogramsForce < maxRangeVal)
            {
                return true;
            }

            Log.Collect.Info(
                $"Current setup failed. Fourth channel had a mean value of {meanWeight} over {dataInKg.Count} samples with limits at [{minSampleVal}, {maxSampleVal}] kg.");

            return false;
        }
        catch (System.Exception ex)
        {
            // spurious, low-level errors may be thrown during sampling - caught here.
            Log.Collect.Error(ex, "Error occured while trying to sample the 4th load cell slot");
            return false;
        }
        finally
        {
            lcTask?.Dispose();
        }
    }

    /// <summary>
    /// Spread between the largest and smallest value, reported as kilograms-force with the kilogram
    /// values carried over unchanged; empty or null data gives 0.
    /// </summary>
    private static Force GetMinMaxDistance(List<TimeSample<Mass>> data)
    {
        if (data == null || data.Count == 0) return Force.FromKilogramsForce(0);

        var timeValue = data.Select(d => d.Data.Kilograms).ToList();
        var min = timeValue.Min();
        var max = timeValue.Max();

        // max is never below min for a non-empty list, so the Math.Max clamp only guards against a
        // negative result.
        return Force.FromKilogramsForce(System.Math.Max(0d, max - min));
    }

    /// <summary>
    /// Arithmetic mean in kilograms, returned as kilograms-force with the same number; empty or
    /// null data gives 0.
    /// </summary>
    private static Force GetMean(List<TimeSample<Mass>> data)
    {
        if (data == null || data.Count == 0) return Force.FromKilogramsForce(0);
        return Force.FromKilogramsForce(data.Sum(sample => sample.Data.Kilograms) / data.Count);
    }

    /// <summary>
    /// Names of every device DAQmx currently sees, whether or not it belongs to this force plate.
    /// </summary>
    private static string[] GetAvailableDeviceNames()
    {
        var deviceNames = DaqSystem.Local.Devices;
        return deviceNames;
    }

    /// <summary>
    /// Loads each connected device and keeps those whose serial is in the list; the rest are
    /// disposed at once. The kept devices are owned by the caller.
    /// </summary>
    private IList<Device> GetDevices(string[] serialNumbers)
    {
        if (_synchronizer.InvokeRequired) return _synchronizer.Invoke(GetDevices, new object[] { serialNumbers }) as IList<Device>;

        var matchingDevices = new List<Device>();

        foreach (var deviceName in GetAvailableDeviceNames())
        {
            var device = DaqSystem.Local.LoadDevice(deviceName);
            // Serial numbers are compared as strings, so the given values must match the device's
            // serial formatting.
            if (serialNumbers.Contains(device.SerialNumber.ToString()))
                matchingDevices.Add(device);
            else
                device.Dispose();
        }

        return matchingDevices;
    }

    #endregion

    #region data objects

    /// <summary>
    /// Selects which stored serial number SetSerialNumber and GetSerialNumber act on.
    /// </summary>
    private enum NiForcePlateDaq
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Samples read by TestSetup; also the length of the finite test acquisition.
    /// </summary>
    private const int NumTestSetupSamples = 10;

    #endregion
}
