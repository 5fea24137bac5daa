using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using NationalInstruments;
using NationalInstruments.DAQmx;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads.Synchronizer;
using TelnoRen.Utilities.Time;
using Timer = System.Timers.Timer;

namespace TelnoRen.Collect.NI
{
    /// <summary>
    /// Construction only reads settings, builds the timers and subscribes to DAQmx warnings; no
    /// tasks are created until Initialize.
    /// </summary>
    public class NIDevice : IForcePlateDevice
    {
        /// <summary>
        /// Any failure here, including a null settings or a SampleRate of 2000 or more rejected by
        /// the SampleRate setter, is caught and leaves State at Error instead of throwing, so
        /// callers must check State after construction.
        /// </summary>
        public NIDevice(ForcePlateSettings settings)
        {
            try
            {
                if (settings == null)
                    throw new ArgumentNullException("settings");

                _settings = settings;

                _useExternalExcitation = settings.NI9237.UseExternalExcitation;
                _excitationVoltage = settings.NI9237.ExcitationVoltage;
                _autoDetectDeviceSetup = settings.NI9237.AutoDetectDeviceSetup;

                // Goes through the private setter, which throws for rates at or above
                // InternalSampleRate; that throw lands in the catch below.
                SampleRate = _settings.SampleRate;

                _verticalSerialNumber = _settings.NI9237.Setup.VerticalDevice.SerialNumber;
                _horizontalSerialNumber = _settings.NI9237.Setup.HorizontalDevice.SerialNumber;

                _syncDelay = settings.SyncDelay;

                // AutoReset stays at its default, so ReadSamplesTimerElapsed stops this timer on
                // entry and restarts it in its finally block to keep polls from overlapping.
                _readSamplesTimer = new Timer(PollFrequencyMillis);
                _readSamplesTimer.Elapsed += ReadSamplesTimerElapsed;

                // Measures the zero-set collection window; ZeroSetTimeoutElapsed stops it on its
                // first tick, so it fires once per ZeroSet call.
                _zeroSetTimeout = new Timer(ZeroSetSampleTimeMillis);
                _zeroSetTimeout.Elapsed += ZeroSetTimeoutElapsed;

                // Initialize, Start, Stop, Read, ZeroSet and Dispose route their work through this
                // object.
                _synchronizer = new Synchronizer(GetType().Name);

                // Subscribes to a process-wide DAQmx event; the handler is static and only logs.
                NationalInstruments.DAQmx.DaqSystem.Local.DaqWarning += LocalDaqWarning;

                State = ForcePlateDeviceState.Ready;
            }
            catch (Exception e)
            {
                Log.Collect.Debug("Could not create NIDevice. The force plate may not work properly. " + e);
                State = ForcePlateDeviceState.Error;
            }
        }

        private static void LocalDaqWarning(object sender, DaqWarningEventArgs e)
        {
            Log.Collect.Debug("NI Daq driver warning. " + e);
        }

        /// <summary>
        /// Raised with an NIDeviceErrorType when detection or the user-configured setup fails;
        /// handlers run synchronously on the thread doing Initialize.
        /// </summary>
        public event Action<NIDeviceError> Error;
        
        /// <summary>
        /// Per-channel hardware buffer length in samples for both continuous tasks: 20000 samples
        /// is ten seconds of backlog at InternalSampleRate.
        /// </summary>
        private const int InternalBufferLength = 20000;
        /// <summary>
        /// Hardware sample rate of both modules; SampleRate must stay below it, and
        /// ToNormalizedTime folds the surplus raw samples into SampleRate grid points.
        /// </summary>
        private const double InternalSampleRate = 2000;
        private readonly double _excitationVoltage;
        /// <summary>
        /// At InternalSampleRate each 100 ms poll picks up roughly 200 raw samples per channel.
        /// </summary>
        private const int PollFrequencyMillis = 100;
        /// <summary>
        /// The initializer is overwritten from settings whenever construction gets past the null
        /// check.
        /// </summary>
        private readonly bool _useExternalExcitation = true;
        /// <summary>
        /// Monitor object shared by the poll handler, Read, Clear, FlushBuffer and the zero-set
        /// code; the poll handler pulses it after appending samples and Read waits on it.
        /// </summary>
        private readonly object _dataLock = new object();
        private readonly ForcePlateSettings _settings;
        private readonly bool _autoDetectDeviceSetup;

        /// <summary>
        /// Capacity of each output ring buffer: SampleRate times NumTestSetupSamples, e.g. 100 Hz
        /// gives 1000 samples, ten seconds of grid samples between Read calls.
        /// </summary>
        public int BufferLength
        {
            get { return SampleRate * NumTestSetupSamples; }
        }
        /// <summary>
        /// Serves two roles: the finite sample count read by TestSetup and the seconds multiplier
        /// in BufferLength.
        /// </summary>
        const int NumTestSetupSamples = 10;

        ForcePlateDeviceState _state;
        /// <summary>
        /// Per-channel offsets that CompensateForZeroSet subtracts; a missing key means an offset
        /// of 0 kg.
        /// </summary>
        private Dictionary<int, SIMass> _channelToZeroSetValue;
        /// <summary>
        /// Resolved module assignment; GetForcePlateChannelIndexFrom maps DAQmx channel names back
        /// to force-plate channel indices through it.
        /// </summary>
        ForcePlateSetup _forcePlateSetup;
        /// <summary>
        /// Processed samples held until every required channel covers a shared span;
        /// ExtractReadyData appends to it and removes what it hands on.
        /// </summary>
        DataVector[] _temporaryBuffer;
        /// <summary>
        /// Filled with processed, not yet offset-reduced samples while _saveBufferForZeroSetting is
        /// true.
        /// </summary>
        DataVector[] _zeroSetBuffer;
        /// <summary>
        /// Per-channel zero-set values exposed through GetZeroSetData; every entry is 0 kg until a
        /// zero set succeeds.
        /// </summary>
        private SIMass[] _zeroSetData;
        Timer _readSamplesTimer;
        /// <summary>
        /// Output ring buffers that Read copies and flushes; Clear replaces them at each Start.
        /// </summary>
        RingDataVector[] _buffer;
        AnalogMultiChannelReader _horizontalReader;
        Task _horizontalTask;
        /// <summary>
        /// Start of measurement as a DateTime; ToDataVector subtracts it from each waveform
        /// timestamp to get elapsed time.
        /// </summary>
        DateTime _startMeasureDateTime;
        AnalogMultiChannelReader _verticalReader;
        Task _verticalTask;
        /// <summary>
        /// Added to every timestamp in ToSystemTime, moving samples from both modules by the same
        /// amount.
        /// </summary>
        private readonly TimeSpan _syncDelay;
        private Synchronizer _synchronizer;
        private int _sampleRate;
        /// <summary>
        /// While true, ExtractReadyData also copies each batch into _zeroSetBuffer; ZeroSet sets it
        /// and ZeroSetTimeoutElapsed clears it.
        /// </summary>
        private bool _saveBufferForZeroSetting;

        public ForcePlateDeviceState State
        {
            get { return _state; }
            // Assigning the current value returns early; no notification is raised either way.
            private set
            {
                if (_state == value)
                    return;

                _state = value;
            }
        }

        /// <summary>
        /// Resets the horizontal alignment and gives every channel an empty temporary buffer and a
        /// new ring buffer of BufferLength samples; Start calls it before the tasks run, and it
        /// holds the data lock while swapping the arrays.
        /// </summary>
        private void Clear()
        {

            lock (DataLock)
            {
                _horizontalDataIsSynchronized = false;
                _horizontalTimeOffset = TimeSpan.Zero;
                _firstVerticalTimeSpan = TimeSpan.Zero;
                _firstHorizontalTimeSpan = TimeSpan.Zero;
                _temporaryBuffer = new DataVector[ForcePlateHelper.NumChannels];
                _buffer = new RingDataVector[ForcePlateHelper.NumChannels];
                for (int i = 0; i < ForcePlateHelper.NumChannels; i++)
                {
                    _temporaryBuffer[i] = new DataVector();
                    _buffer[i] = new RingDataVector(BufferLength);
                }
            }
        }

        /// <summary>
        /// Poll handler: drains both tasks, aligns and windows the samples, applies zero-set
        /// offsets and appends to the ring buffers, then wakes a waiting Read. An exception turns
        /// State to Error, but polling resumes as long as Measuring is still true.
        /// </summary>
        private void ReadSamplesTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                // Stopping first keeps a slow poll from overlapping the next Elapsed event, since
                // the timer auto-resets.
                _readSamplesTimer.Stop();

                var data = CreateBuffer();
                LoadIntoBuffer(data, _verticalTask, _verticalReader);
                LoadIntoBuffer(data, _horizontalTask, _horizontalReader);
                // Both modules returned nothing this tick; returning still passes through finally,
                // so polling continues.
                if (BufferIsEmpty(data))
                    return;

                // Must run before ExtractReadyData, because ProcessData shifts horizontal channels
                // by the offset computed here from this same batch.
                SynchronizeChannels(data);

                var ready = ExtractReadyData(data);

                // Null means no shared span yet or unequal channel lengths; the samples stay in
                // _temporaryBuffer for the next tick.
                if (ready == null)
                    return;

                CompensateForZeroSet(ready);

                lock (DataLock)
                {
                    // Drops leading samples whose time equals the last one already in the ring
                    // buffer.
                    AppendBufferTo(_buffer, ready, removeDuplicates: true);
                    // Channel index 4 stands for all channels here; ExtractReadyData starts the
                    // next window one SampleClockPeriod after this time.
                    _latestAvailableTimeSpan = _buffer[4].LastElement.Time;
                    // Wakes one thread blocked in Read's Monitor.Wait.
                    Monitor.Pulse(DataLock); //notify: "Changed Data"
                }
            }
            catch (Exception ex)
            {
                State = ForcePlateDeviceState.Error;
                Log.Collect.Debug("Could not load force plate data to buffer, reason: " + ex.Message);
            }
            finally
            {
                // Stop clears Measuring, so a poll that finishes after Stop does not restart the
                // timer.
                if (Measuring)
                    _readSamplesTimer.Start();
            }
        }

        /// <summary>
        /// One empty vector per channel, reserved slots included, so LoadIntoBuffer can index by
        /// channel number.
        /// </summary>
        private static DataVector[] CreateBuffer()
        {
            var data = new DataVector[ForcePlateHelper.NumChannels];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = new DataVector();
            }
            return data;
        }

        /// <summary>
        /// Replaces each channel's vector with an offset-reduced copy only after a successful zero
        /// set; reserved channels arrive null and stay null through the null check in the
        /// per-channel overload.
        /// </summary>
        private void CompensateForZeroSet(IDataVector[] data)
        {
            if (IsZeroSet)
            {
                for (int i = 0; i < data.Length; i++)
                    data[i] = CompensateForZeroSet(i, data[i]);
            }
        }

        /// <summary>
        /// Runs ProcessData on a raw batch, queues the result and hands out only the span every
        /// required channel covers, starting one grid step after the last delivered sample. Returns
        /// null and keeps the queue when a channel is empty, the spans do not overlap or channel
        /// counts differ.
        /// </summary>
        private IDataVector[] ExtractReadyData(DataVector[] rawData)
        {
            var data = ProcessData(rawData);

            // Deduplication matters at batch joins: with a 10 ms grid, a batch ending at 104.5 ms
            // and the next one starting at 105 ms both round to 100 ms.
            AppendBufferTo(_temporaryBuffer, data, removeDuplicates: true);

            // The zero-set copy receives processed but not offset-reduced samples, so zero-set
            // averages come from raw kilogram values.
            if (_saveBufferForZeroSetting)
                AppendBufferTo(_zeroSetBuffer, data);

            if (!AllRequiredChannelsHasData(_temporaryBuffer))
                return null;

            //Time is exclusive, everything after this until the next element is to be included in the next fetch.
            var times = FindCommonTime(_temporaryBuffer); 

            if (times == null || times.Length != 2)
                return null;

            // Clamps the window start so samples already in _buffer are not sent again; e.g. with
            // a 10 ms grid and 500 ms last delivered, the earliest start is 510 ms.
            var earliestAcceptable = _latestAvailableTimeSpan + SampleClockPeriod;
            if (times[0] < earliestAcceptable)
                times[0] = earliestAcceptable;

            var timeInterval = new TimeInterval(times[0], times[1]);

            var ready = new IDataVector[_temporaryBuffer.Length];
            for (int i = 0; i < _temporaryBuffer.Length; i++)
            {
                if (ForcePlateHelper.IsReserved(i))
                    continue;
                if (_temporaryBuffer[i] == null)
                    return null;
                ready[i] = _temporaryBuffer[i].GetInterval(timeInterval);
            }

            // VerticalBack and HorizontalNegX stand for the two modules in this count comparison.
            var iVerticalBack = ready[(int) ForcePlateHelper.Channels.VerticalBack];
            var iHorizontalNeg = ready[(int) ForcePlateHelper.Channels.HorizontalNegX];
            // Only logged; RequiredChannelsAreValid below is what rejects the batch when lengths
            // differ.
            if (iVerticalBack.Count != iHorizontalNeg.Count)
            {
                Log.Collect.Debug("BUG! Buffer sample count differed in the two NI devices." +
                                  string.Format(
                                      "Vertical covers {0} to {1} over {4} samples \n" +
                                      "Horizontal covers {2} to {3} over {5} samples",
                                      iVerticalBack.FirstElement.Time,
                                      iVerticalBack.LastElement.Time,
                                      iHorizontalNeg.FirstElement.Time,
                                      iHorizontalNeg.LastElement.Time,
                                      iVerticalBack.Count,
                                      iHorizontalNeg.Count));
            }

            if (!RequiredChannelsAreValid(ready))
                return null;

            // Removal happens only after validation, so a rejected window is retried with more
            // data on the next poll.
            for (int i = 0; i < _temporaryBuffer.Length; i++)
            {
                if (ForcePlateHelper.IsReserved(i))
                    continue;
                _temporaryBuffer[i].RemoveIntervalUpTo(timeInterval.End);
            }
            return ready;
        }

        /// <summary>
        /// Computes, once per measurement, the offset that moves horizontal samples onto the
        /// vertical module's time, from the normalized time of the last sample in the first
        /// non-empty batch of each module. TimeSpan.Zero marks a time not yet captured, so the
        /// offset is fixed on the first poll where both have data; e.g. on a 10 ms grid, 120 ms
        /// vertical and 110 ms horizontal give +10 ms. Clear resets it at Start.
        /// </summary>
        private void SynchronizeChannels(DataVector[] rawData)
        {
            DataVector iVertical = rawData[(int)ForcePlateHelper.Channels.VerticalBack];
            DataVector iHorizontal = rawData[(int)ForcePlateHelper.Channels.HorizontalNegX];

            if (iVertical.Count == 0)
                Log.Collect.Debug("Vertical data empty.");
            else if (_firstVerticalTimeSpan == TimeSpan.Zero)
                _firstVerticalTimeSpan = ToNormalizedTime(iVertical.LastElement.Time, SampleClockPeriod);

            if (iHorizontal.Count == 0)
                Log.Collect.Debug("Horizontal data empty.");
            else if (_firstHorizontalTimeSpan == TimeSpan.Zero)
                _firstHorizontalTimeSpan = ToNormalizedTime(iHorizontal.LastElement.Time, SampleClockPeriod);

            if (!_horizontalDataIsSynchronized)
            {
                if (_firstVerticalTimeSpan == TimeSpan.Zero || _firstHorizontalTimeSpan == TimeSpan.Zero)
                    return;
                _horizontalTimeOffset = (_firstVerticalTimeSpan - _firstHorizontalTimeSpan);
                Log.Collect.Debug("Synchronizing horizontal/vertical data: " + _horizontalTimeOffset.TotalMilliseconds + "ms");
                _horizontalDataIsSynchronized = true;
            }
        }

        /// <summary>
        /// Appends the data in source to dest.
        /// </summary>
        /// <param name="dest">The destination buffer, must have the same dimension.</param>
        /// <param name="source">The source data...</param>
        /// <param name="removeDuplicates">True to remove duplicates in source that occur before the dest data.</param>
        /// <exception cref="ArgumentNullException">One of source or dest is null.</exception>
        /// <exception cref="SystemException">source and dest not with same number of elements (length).</exception>
        private static void AppendBufferTo(IDataVector[] dest, IDataVector[] source, bool removeDuplicates)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (dest == null)
                throw new ArgumentNullException("dest");
            if (source.Length != dest.Length)
                throw new Exception("Buffers must match in dimension size.");

            for (int i = 0; i < source.Length; i++)
            {
                // Null slots are filled even for reserved channels, so dest ends with a vector at
                // every index.
                if (dest[i] == null)
                    dest[i] = new DataVector();

                if (ForcePlateHelper.IsReserved(i))
                    continue;

                if (removeDuplicates)
                {
                    // Only leading samples exactly equal to dest's last time are dropped, earlier
                    // times pass through, and the removal edits source in place.
                    if (dest[i].Count > 0)
                    {
                        while (source[i].Count > 0 && source[i].FirstElement.Time == dest[i].LastElement.Time)
                        {
                            source[i].Remove(0);
                        }
                    }
                }

                if (source[i] != null)
                    dest[i].AddRange(source[i]);
            }
        }

        /// <summary>
        /// Converts each non-reserved channel to system time and snaps it to the SampleRate grid;
        /// reserved slots stay null. Because _horizontalTimeOffset is a difference of two
        /// grid-snapped times, the shifted horizontal samples stay on the grid, and while it is
        /// still zero they are not moved.
        /// </summary>
        private DataVector[] ProcessData(DataVector[] data)
        {
            var processed = new DataVector[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                if (ForcePlateHelper.IsReserved(i))
                    continue;
                DataVector systemTime = ToSystemTime(data[i], _startMeasureTime);
                DataVector normalized = ToNormalizedTime(systemTime);
                processed[i] = normalized;
            }

            // The offset was measured on HorizontalNegX and is applied to all three horizontal
            // channels.
            ShiftTimeSpans(processed[(int) ForcePlateHelper.Channels.HorizontalNegY], _horizontalTimeOffset);
            ShiftTimeSpans(processed[(int) ForcePlateHelper.Channels.HorizontalNegX], _horizontalTimeOffset);
            ShiftTimeSpans(processed[(int)ForcePlateHelper.Channels.HorizontalPosY], _horizontalTimeOffset);
            return processed;
        }

        /// <summary>
        /// Each element is replaced through Set with the same unit and value and only the time
        /// moved.
        /// </summary>
        private static void ShiftTimeSpans(DataVector vector, TimeSpan offset)
        {
            for (int i = 0; i < vector.Count; i++)
            {
                var newTimespan = vector[i].Time + offset;
                vector.Set(i, new DataInfo(vector[i].Unit, vector[i].Value, newTimespan));
            }
        }

        /// <summary>
        /// True when every channel is null or empty, e.g. both reads failed or returned no samples.
        /// </summary>
        private static bool BufferIsEmpty(IEnumerable<DataVector> buffer)
        {
            foreach (var dataVector in buffer)
            {
                if (dataVector != null && dataVector.Count > 0)
                    return false;
            }

            return true;
        }

        private static void AppendBufferTo(IDataVector[] dest, IDataVector[] source)
        {
            AppendBufferTo(dest, source, false);
        }

        /// <summary>
        /// Checks the seven named channels, four vertical and three horizontal; any one empty means
        /// no shared span can be formed yet.
        /// </summary>
        private static bool AllRequiredChannelsHasData(DataVector[] buffer)
        {
            return buffer[(int)ForcePlateHelper.Channels.VerticalBack].Count > 0
                   && buffer[(int)ForcePlateHelper.Channels.VerticalFrontX].Count > 0
                   && buffer[(int)ForcePlateHelper.Channels.VerticalFrontY].Count > 0
                   && buffer[(int)ForcePlateHelper.Channels.VerticalBackY].Count > 0

                   && buffer[(int)ForcePlateHelper.Channels.HorizontalNegX].Count > 0
                   && buffer[(int)ForcePlateHelper.Channels.HorizontalNegY].Count > 0
                   &&
                   buffer[(int)ForcePlateHelper.Channels.HorizontalPosY].Count > 0;
        }

        /// <summary>
        /// SetupChannel named each virtual channel after its physical channel with '/' replaced by
        /// ' ', so replacing back recovers the name the setup knows, e.g. 'X ai0' becomes 'X/ai0'.
        /// Returns -1 for channels not in the setup.
        /// </summary>
        private int GetForcePlateChannelIndexFrom(string virtualChannelName)
        {
            virtualChannelName = virtualChannelName.Replace(" ", "/");
            if (!_forcePlateSetup.HasSetup(virtualChannelName))
                return -1;
            // The setup's Channel value for that name becomes the index into the per-channel
            // arrays.
            return Convert.ToInt32(_forcePlateSetup.Get(virtualChannelName).Channel);
        }

        /// <summary>
        /// Appends every sample available on one task to the matching channel vectors of buffer.
        /// Throws unless the task has exactly one device, which the poll handler turns into Error
        /// state.
        /// </summary>
        private void LoadIntoBuffer(DataVector[] buffer, Task task, AnalogMultiChannelReader taskReader)
        {
            // Reads to end of stream on the device
            if (task == null || task.Devices == null || task.Devices.Length == 0)
                throw new Exception("No devices found for this task. Can't load data to buffer.");

            if (task.Devices.Length > 1)
                throw new Exception("It is unexpected to have more than one device on a task.");

            // A read failure returns null and this task contributes nothing this tick.
            var values = ReadFromDevice(taskReader);

            if (values == null || values.Length == 0)
                return;

            foreach (AnalogWaveform<double> value in values)
            {
                string channelName = value.ChannelName;
                int channel = GetForcePlateChannelIndexFrom(channelName);

                if (channel == -1)
                    continue;

                if (buffer[channel] == null)
                    buffer[channel] = new DataVector();

                AnalogWaveformSampleCollection<double> samples = value.Samples;
                if (samples.Count == 0)
                    continue;

                DataVector data = ToDataVector(samples);
                buffer[channel].AddRange(data);
            }
        }

        /// <summary>
        /// Subtracts the channel's zero-set value from each sample; non-kilogram input throws, so
        /// the conversion back to info.Unit is kilograms to kilograms. E.g. 12.4 kg with a 0.4 kg
        /// offset becomes 12.0 kg. Null input returns null, which is how reserved channels pass
        /// through.
        /// </summary>
        private DataVector CompensateForZeroSet(int channel, IEnumerable<DataInfo> source)
        {
            if (source == null)
                return null;

            var data = new DataVector();

            foreach (var info in source)
            {
                if (info.Unit != SIUnitTypes.Kilogram)
                    throw new Exception("Expected data from NIDevice to be kilograms, but was " +
                                        SIUnits.GetName(info.Unit));

                var inKg = SIMass.FromKilograms(info.Value) - GetZeroSetValue(channel);
                var inExpected = SIUnits.ToUnit(inKg.Kilograms, SIUnitTypes.Kilogram, info.Unit);
                data.Add(new DataInfo(info.Unit, inExpected, info.Time));
            }
            return data;
        }

        /// <summary>
        /// Moves times from elapsed-since-start to the shared system base: time = elapsed +
        /// systemTickCountBase + _syncDelay, e.g. 250 ms elapsed, a 10 s base and a 5 ms delay give
        /// 10.255 s.
        /// </summary>
        private DataVector ToSystemTime(IEnumerable<DataInfo> data, TimeSpan systemTickCountBase)
        {
            var processedData = new DataVector();
            foreach (var info in data)
            {
                var time = info.Time + systemTickCountBase + _syncDelay;
                processedData.Add(new DataInfo(info.Unit, info.Value, time));
            }
            return processedData;
        }

        /// <summary>
        /// Rounds a time to the nearest multiple of clockPeriod; Math.Round takes halves to even,
        /// so with a 10 ms period 23.4 ms gives 20 ms, 25 ms gives 20 ms and 35 ms gives 40 ms.
        /// </summary>
        private static TimeSpan ToNormalizedTime(TimeSpan originalTime, TimeSpan clockPeriod)
        {
            var ticks = (long)(Math.Round((double)originalTime.Ticks / clockPeriod.Ticks) * clockPeriod.Ticks);
            return TimeSpan.FromTicks(ticks);
        }

        /// <summary>
        /// Snaps an ordered series onto the SampleClockPeriod grid with one sample per grid point
        /// and no gaps. A sample on the same point as the previous output is averaged pairwise with
        /// it, and a sample that skips points first repeats the previous value at each missing
        /// point; e.g. with 10 ms, 1.0 at 0 ms, 3.0 at 4 ms and 5.0 at 23 ms give 2.0 at 0, 2.0 at
        /// 10 and 5.0 at 20.
        /// </summary>
        private DataVector ToNormalizedTime(IEnumerable<DataInfo> data)
        {
            var processedData = new DataVector();
            foreach (var info in data)
            {
                var time = ToNormalizedTime(info.Time, SampleClockPeriod);

                if (processedData.Count > 0 && time == processedData.LastElement.Time)
                {
                    //Merge old value and the new value if new value is on the same time
                    double valueInKg = (processedData.LastElement.Value + info.Value)/2;
                    processedData.Set(processedData.Count - 1, new DataInfo(info.Unit, valueInKg, time));
                    continue;
                }

                //If there's time in between samples, calculate up to the desired time. (Required in the likely case when things are normalized)
                if (processedData.Count > 0)
                {
                    TimeSpan nextSampleTime;
                    while (time > (nextSampleTime = processedData.LastElement.Time + SampleClockPeriod))
                    {
                        var last = processedData.LastElement;
                        var dataInfo = new DataInfo(last.Unit, processedData.LastElement.Value, nextSampleTime);
                        processedData.Add(dataInfo);
                    }
                }
                processedData.Add(new DataInfo(info.Unit, info.Value, time));
            }
            return processedData;
        }

        /// <summary>
        /// Times are waveform timestamps minus _startMeasureDateTime, so that field must be set
        /// before reading; the unit is set to kilograms, matching the custom scales SetupChannel
        /// attaches.
        /// </summary>
        private DataVector ToDataVector(AnalogWaveformSampleCollection<double> samples)
        {
            var data = new DataVector();
            foreach (AnalogWaveformSample<double> sample in samples)
            {
                data.Add(new DataInfo(SIUnitTypes.Kilogram, sample.Value, sample.TimeStamp - _startMeasureDateTime));
            }
            return data;
        }

        /// <summary>
        /// Reads all samples currently available, requested with a count of -1. A DaqException sets
        /// Error and, while measuring, also stops the measurement; either way null is returned.
        /// </summary>
        private AnalogWaveform<double>[] ReadFromDevice(AnalogMultiChannelReader reader)
        {
            try
            {
                return reader.ReadWaveform(-1);
            }
            catch (DaqException e)
            {
                State = ForcePlateDeviceState.Error;
                if (!Measuring)
                    return null;
                Stop();
                var message = "Run out of buffer for the force plate (NI9237 device). Stopping all measurements. " + e;
                Log.Collect.Debug(message);
                return null;
            }
        }

        public bool Measuring { get; private set; }

        /// <summary>
        /// Set by Initialize on success and cleared on failure.
        /// </summary>
        public bool Ready { get; private set; }

        public int NumPhysicalDevices
        {
            get { return 2; }
        }

        private object DataLock
        {
            get { return _dataLock; }
        }
        /// <summary>
        /// One grid step at SampleRate in whole milliseconds, rounded half to even: 100 Hz gives 10
        /// ms, 300 Hz gives 3.333 rounded to 3 ms and 400 Hz gives 2.5 rounded to 2 ms. A
        /// SampleRate of 0 makes the conversion throw.
        /// </summary>
        private TimeSpan SampleClockPeriod
        {
            get { return TimeSpan.FromMilliseconds(Convert.ToInt64(1000.0/SampleRate)); }
        }

        #region Device States

        /// <summary>
        /// True when DAQmx lists at least two devices; a query exception is logged and reported as
        /// not connected.
        /// </summary>
        public bool IsDeviceConnected
        {
            get
            {
                try
                {
                    return (DaqSystem.Local.Devices.Length >= 2);
                }
                catch (Exception e)
                {
                    Log.Collect.Warn("Error querying NI connectivity: " + e);
                    return false;
                }
            }
        }

        public bool IsDriverInstalled
        {
            // IsDriverInstalled when NI DAQmx driver/library installed.
            get { return IsLibraryInstalled; }
        }

        /// <summary>
        /// Touches the device list only to see whether DAQmx answers; any exception counts as not
        /// installed.
        /// </summary>
        public bool IsLibraryInstalled
        {
            get
            {
                try
                {
#pragma warning disable 168
                    string[] test = DaqSystem.Local.Devices;
#pragma warning restore 168
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion

        #region Setup & Enabling Methods

        /// <summary>
        /// Releases tasks, readers, buffers and timers on the synchronizer, then disposes the
        /// synchronizer; a second call returns at once because _synchronizer is null. If still
        /// measuring, the throw skips all releases, is logged and sets Error, and the synchronizer
        /// is disposed anyway.
        /// </summary>
        public void Dispose()
        {
            if (_synchronizer == null)
                return;

            _synchronizer.Invoke(() =>
            {
                try
                {
                    Log.Collect.Debug("Disposing NIDevice.");
                    if (Measuring)
                        throw new Exception("Stop measuring before trying to dispose!");

                    if (_verticalTask != null)
                        _verticalTask.Dispose();
                    if (_horizontalTask != null)
                        _horizontalTask.Dispose();

                    _verticalTask = null;
                    _horizontalTask = null;
                    _horizontalReader = null;
                    _verticalReader = null;
                    _zeroSetBuffer = null;
                    _zeroSetData = null;
                    _horizontalDataIsSynchronized = false;
                    _buffer = null;
                    _channelToZeroSetValue = null;
                    _saveBufferForZeroSetting = false;

                    _zeroSetTimeout.Stop();
                    _zeroSetTimeout.Dispose();
                    _zeroSetTimeout = null;

                    _readSamplesTimer.Stop();
                    _readSamplesTimer.Dispose();
                    _readSamplesTimer = null;

                }
                catch (Exception ex)
                {
                    Log.Collect.Error("Error disposing NIDevice.\n" + ex);
                    State = ForcePlateDeviceState.Error;
                }
            });

            _synchronizer.Dispose();
            _synchronizer = null;
        }

        /// <summary>
        /// Re-enters itself on the synchronizer when called from elsewhere. Clears zero-set state,
        /// resolves which module is vertical, builds both tasks and readers and copies the resolved
        /// serial numbers into this instance; any failure leaves Ready false and State Error
        /// instead of throwing.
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
                Log.Collect.Debug(string.Format("Using NI-DAQmx version {0}.{1}",
                                                DaqSystem.Local.DriverMajorVersion,
                                                DaqSystem.Local.DriverMinorVersion));
                ResetInternalMembers();

                // Fills _forcePlateSetup through the out parameter; false means no usable module
                // assignment was found.
                var result = GetForcePlateSensorSetup(out _forcePlateSetup);
                if (!result)
                    throw new Exception("Could not identify force plate setup.");

                SetupTasks(_forcePlateSetup);
                // GetSerialNumber then reports the modules actually in use, whichever way they
                // were found.
                UpdateSerialNumbers(_forcePlateSetup);

                Ready = true;
                State = ForcePlateDeviceState.Ready;
            }
            catch (Exception e)
            {
                Ready = false;
                State = ForcePlateDeviceState.Error;
                Log.Collect.Warn("Could not initialize NIDevice.\n" + e);
            }
        }

        /// <summary>
        /// Resets the last delivered time, which Clear leaves alone, and all zero-set state: empty
        /// collection buffers, every exposed value at 0 kg and no offset entries, so
        /// GetZeroSetValue returns 0 kg until a new zero set.
        /// </summary>
        private void ResetInternalMembers()
        {
            _latestAvailableTimeSpan = TimeSpan.Zero;
            _zeroSetBuffer = new DataVector[ForcePlateHelper.NumChannels];
            for (int i = 0; i < _zeroSetBuffer.Length; i++)
            {
                _zeroSetBuffer[i] = new DataVector();
            }

            _zeroSetData = new SIMass[ForcePlateHelper.NumChannels];
            for (int i = 0; i < _zeroSetData.Length; i++)
            {
                _zeroSetData[i] = SIMass.FromKilograms(0);
            }

            _channelToZeroSetValue = new Dictionary<int, SIMass>();
        }

        private void UpdateSerialNumbers(ForcePlateSetup setup)
        {
            SetSerialNumber(FPPhysicalDevice.Vertical, setup.VerticalDevice.SerialNumber.ToString());
            SetSerialNumber(FPPhysicalDevice.Horizontal, setup.HorizontalDevice.SerialNumber.ToString());
        }

        /// <summary>
        /// Deletes saved DAQmx tasks with the two fixed names and disposes current ones before
        /// building new tasks and readers. If CreateTasks fails it returns both tasks as null, the
        /// reader construction here throws and Initialize ends in Error.
        /// </summary>
        private void SetupTasks(ForcePlateSetup setup)
        {
            RemoveOldTasks("MyVerticalTask", "MyHorizontalTask");
            CreateTasks(setup, "MyVerticalTask", "MyHorizontalTask", out _verticalTask, out _horizontalTask);
            _verticalReader = new AnalogMultiChannelReader(_verticalTask.Stream);
            _horizontalReader = new AnalogMultiChannelReader(_horizontalTask.Stream);
        }

        /// <summary>
        /// Creates one task per module, adds each sensor's channel to the task of its orientation,
        /// configures both for continuous sampling at InternalSampleRate with InternalBufferLength
        /// samples and verifies them; any exception is logged and both tasks come back null.
        /// </summary>
        private static void CreateTasks(ForcePlateSetup setup, string verticalTaskName, string horizontalTaskName, out Task verticalTask,
                                        out Task horizontalTask)
        {
            try
            {
                verticalTask = new Task(verticalTaskName);
                horizontalTask = new Task(horizontalTaskName);

                SetupSensorChannels(verticalTask, horizontalTask, setup);
                verticalTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising,
                                                         SampleQuantityMode.ContinuousSamples, InternalBufferLength);
                horizontalTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising,
                                                           SampleQuantityMode.ContinuousSamples, InternalBufferLength);//if not same number as H as V then V can't use H's clock.

                // Verification runs now, so bad channel or timing settings fail inside Initialize
                // rather than at Start.
                verticalTask.Control(TaskAction.Verify);
                horizontalTask.Control(TaskAction.Verify);
            }
            catch (Exception e)
            {
                Log.Collect.Error("Could not create tasks: " + e);
                verticalTask = null;
                horizontalTask = null;
            }
        }

        /// <summary>
        /// Routes each sensor to the vertical or horizontal task by orientation; other orientations
        /// are logged and skipped, so their channels are never read.
        /// </summary>
        private static void SetupSensorChannels(Task verticalTask, Task horizontalTask, ForcePlateSetup setup)
        {
            foreach (SensorSetup sensor in setup.Sensors)
            {
                switch (sensor.Orientation)
                {
                    case SensorOrientation.Vertical:
                        SetupChannel(verticalTask, sensor, setup);
                        break;
                    case SensorOrientation.Horizontal:
                        SetupChannel(horizontalTask, sensor, setup);
                        break;
                    default:
                        Log.Collect.Debug("Sensor type is not implemented or not known. It will be skipped. (Sensor type: " +
                                          Enum.GetName(typeof (SensorModels), sensor.SensorModel) + ")");
                        break;
                }
            }
        }

        /// <summary>
        /// The task name list is cloned before iterating, so deletions inside the loop work against
        /// a separate copy.
        /// </summary>
        private void RemoveOldTasks(string verticalTask, string horizontalTask)
        {
            var tasks = DaqSystem.Local.Tasks.Clone() as string[];
            if (tasks != null)
            {
                foreach (string task in tasks)
                {
                    if (task == verticalTask || task == horizontalTask)
                        DaqSystem.Local.DeleteTask(task);
                }
            }

            if (_verticalTask != null)
            {
                _verticalTask.Stop();
                _verticalTask.Dispose();
            }

            if (_horizontalTask != null)
            {
                _horizontalTask.Stop();
                _horizontalTask.Dispose();
            }
        }

        /// <summary>
        /// Tries auto-detection first when enabled and falls back to the serial numbers in settings
        /// only if detection returns false. A detection that throws, such as a device count other
        /// than two, skips the fallback: the catch logs and returns false with a null setup.
        /// </summary>
        private bool GetForcePlateSensorSetup(out ForcePlateSetup setup)
        {
            try
            {   
                if (_autoDetectDeviceSetup)
                {
                    /*
                     * NI has changed the number they present for the modules when using multiple modules.
                     * It used to be 01 & 02, but then the 01-module was replaced and now the 01 number belong to the new 
                     * module. It's not unique.
                     * The device ID is different each time one starts a new NI session.
                     * NI has discouraged the use of serial numbers due to connection issues, but they're labeled.
                     */
                    var didConfigure =
                        FigureOutNewHardwareSetup(out setup);
                    if (didConfigure)
                        return true;
                
                    //Fall back, when autodetect isn't really the solution. (NI have changed device number on us. sigh).
                    //Only applies to multi-device setups.
                    
                }

                return GetUserConfiguredSensorSetup(out setup);
            }
            catch (Exception e)
            {
                Log.Collect.Error("Error configuring sensor setup.\n{0}", e);
                setup = null;
                return false;
            }
        }

        /// <summary>
        /// Builds the setup from the modules whose serial numbers match settings and accepts it
        /// only if TestSetup passes. Each failure path raises Error with its own NIDeviceErrorType
        /// and returns false; after a failed test, setup still holds the rejected setup.
        /// </summary>
        private bool GetUserConfiguredSensorSetup(out ForcePlateSetup setup)
        {
            // This approach is chosen for the safety property that it raises an error as soon as the configuration in the settings doesn't reflect with the physical reality.
            try
            {
                setup = null;

                Log.Collect.Info("NIDevice.GetUserConfiguredSensorSetup(): Using NI9237 configuration as specified in settings.");

                // Check if either setup serial number is missing.
                if (string.IsNullOrEmpty(_verticalSerialNumber) || string.Equals(_verticalSerialNumber, NoSerialNumber) || 
                    string.IsNullOrEmpty(_horizontalSerialNumber) || string.Equals(_horizontalSerialNumber, NoSerialNumber))
                {
                    Log.Collect.Warn("NIDevice.GetUserConfiguredSensorSetup(): Invalid serial numbers in settings, can't use this configuration.");

                    if (Error != null)
                        Error(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationDeviceSerials, null));

                    return false;
                }

                var verticalDevice = LoadPhysicalDevice(_verticalSerialNumber);
                var horizontalDevice = LoadPhysicalDevice(_horizontalSerialNumber);

                // Check if we found physical devices matching both serial numbers.
                if (verticalDevice == null || horizontalDevice == null)
                {
                    Log.Collect.Warn("Could not find NI devices connected with serial numbers matching the configuration in settings.");

                    if (Error != null)
                        Error(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationNoMatchingDevicesFound, null));

                    return false;
                }

                setup = ConfigureSensorSetup(verticalDevice, horizontalDevice);
                var foundSetup = TestSetup(setup);
                
                if (foundSetup)
                {
                    Log.Collect.Info("NIDevice.GetUserConfiguredSensorSetup(): Successfully configured NI per serial numbers in settings.");
                }
                else
                {
                    Log.Collect.Info("NIDevice.GetUserConfiguredSensorSetup(): Failed to configure NI per serial numbers in settings.");

                    if (Error != null)
                        Error(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationDevicesDidNotPassTest, null));
                }

                return foundSetup;
            }
            catch (Exception e)
            {
                Log.Collect.Warn("NIDevice.GetUserConfiguredSensorSetup(): Error using NI configuration per settings.\n" + e);

                if (Error != null)
                    Error(new NIDeviceError(NIDeviceErrorType.UnknownConfigurationError, null));
                
                setup = null;
                return false;
            }
        }

        /// <summary>
        /// The custom scales are saved before any channel uses them, and the connectivity check
        /// throws if any sensor's physical channel is absent.
        /// </summary>
        private ForcePlateSetup ConfigureSensorSetup(Device verticalDevice, Device horizontalDevice)
        {
            var setup = new ForcePlateSetup(verticalDevice, horizontalDevice, _useExternalExcitation, _excitationVoltage);
            UpdateCustomScalesInDAQSystem();
            CheckConnectivityOfChannels(setup);
            return setup;
        }

        /// <summary>
        /// Requires exactly two modules; any other count raises TooManyDevicesConnected and throws.
        /// It first treats device 0 as vertical and device 1 as horizontal, and if TestSetup fails
        /// it swaps the roles on the same setup and tests again.
        /// </summary>
        private bool FigureOutNewHardwareSetup(out ForcePlateSetup setup)
        {
            Log.Collect.Info("NIDevice.FigureOutNewHardwareSetup(): Trying to figure out which NI9237 device is the horizontal device and which is the vertical device.");

            if (DaqSystem.Local.Devices.Length != 2)
            {
                if (Error != null)
                        Error(new NIDeviceError(NIDeviceErrorType.TooManyDevicesConnected, null));
                
                throw new Exception("It was assumed that there were two connected National Instruments units, but actual count was " + DaqSystem.Local.Devices.Length);
            }

            // Devices are taken in DAQmx list order; which one is vertical is settled only by
            // TestSetup.
            setup = ConfigureSensorSetup(LoadPhysicalDeviceByIndex(0), LoadPhysicalDeviceByIndex(1));
            var result = TestSetup(setup);
            if (!result)
            {
                Log.Collect.Info("NIDevice.FigureOutNewHardwareSetup(): First of two possible NI configurations failed, trying the second configuration.");

                setup.Swap();
                result = TestSetup(setup);
            }

            if (result)
            {
                Log.Collect.Info("NIDevice.FigureOutNewHardwareSetup(): Successfully identified force plate sensor setup.");
                return true;
            }

            Log.Collect.Warn("NIDevice.FigureOutNewHardwareSetup(): Could not get any of the two possible NI configurations to work.");
            Log.Collect.WarnFormat("Force plate error", "Could not detect force plate configuration. Please check cables and try to re-enable the force plate.");

            if (Error != null)
                Error(new NIDeviceError(NIDeviceErrorType.FailedToDetectConfiguration, null));
            
            setup = null;
            return false;
        }

        /// <summary>
        /// Passes when the BackRightZ channel of the proposed setup reads as idle:
        /// NumTestSetupSamples finite samples at InternalSampleRate with a mean strictly between
        /// -10 and 200 kg and a min-to-max spread under 10 kg. E.g. a mean of 2.1 kg with 0.3 kg
        /// spread passes, while 12 kg spread fails. Timeouts and exceptions return false, and the
        /// test task is disposed in every case.
        /// </summary>
        private bool TestSetup(ForcePlateSetup setup)
        {
            Task task = null;
            try
            {
                // Sample a channel we know should be unconnected. If data is somewhat constant we conclude the setup was right
                task = new Task("MyTestTask");
                var sensor = setup.BackRightZ;
                SetupChannel(task, sensor, setup);
                task.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising,
                                                 SampleQuantityMode.FiniteSamples, NumTestSetupSamples);
                task.Control(TaskAction.Verify);
                // ToDataVector subtracts this from sample timestamps; Start overwrites it before
                // measuring.
                _startMeasureDateTime = DateTime.Now;
                task.Start();
                // Waits with 2.s() as the limit; IsDone below tells completion from timeout.
                task.WaitUntilDone(2.s());

                if (!task.IsDone)
                {
                    Log.Collect.Info("NIDevice.TestSetup(): Timed out waiting for samples of 4th channel.");
                    return false;   
                }

                Log.Collect.Info("NIDevice.TestSetup(): Successfully sampled the 4th channel. Testing its data for an unconnected sensor..");

                AnalogSingleChannelReader reader = new AnalogSingleChannelReader(task.Stream);
                var values = reader.ReadWaveform(NumTestSetupSamples);

                var data = ToDataVector(values.Samples);

                if (data == null || data.Count == 0)
                    throw new Exception("No test data available.");

                if (data.FirstElement.Unit != SIUnitTypes.Kilogram)
                    throw new Exception("Expected Kilogram unit type, but was " + data.FirstElement.Unit);

                var mean = GetMean(data);
                var minMaxDistance = GetMinMaxDistance(data);
                if (mean.Kilograms > -10 && mean.Kilograms < 200 && minMaxDistance.Kilograms < 10)
                    return true;

                Log.Collect.Info(
                    string.Format(
                        "Current setup failed. Fourth channel had a mean value of {0} over {1} samples with limits at [{2}, {3}] kg.",
                        mean,
                        data.Count,
                        -10,
                        200));
                return false;
            }
            catch (Exception e)
            {
                Log.Collect.Error("NIDevice.TestSetup(): Error occured while trying to sample the 4th load cell slot.\n{0}", e);
                return false;
            }
            finally
            {
                DisposeUtils.Dispose(ref task);
            }
        }

        /// <summary>
        /// Spread between the largest and smallest value, never negative; empty or null data gives
        /// 0 kg.
        /// </summary>
        private static SIMass GetMinMaxDistance(DataVector data)
        {
            if (data == null || data.Count == 0)
                return SIMass.FromKilograms(0);
            if (data.FirstElement.Unit != SIUnitTypes.Kilogram)
                throw new ArgumentException("Expected unit to be kilograms.", "data");

            var asDouble = data.Elements.Select(d => d.Value);
            var min = asDouble.Min();
            var max = asDouble.Max();
            return SIMass.FromKilograms(Math.Max(0, max - min));
        }

        /// <summary>
        /// Arithmetic mean in kilograms; empty or null data gives 0 kg and non-kilogram data
        /// throws.
        /// </summary>
        private static SIMass GetMean(IDataVector data)
        {
            if (data == null || data.Count == 0)
                return SIMass.FromKilograms(0);
            if (data.FirstElement.Unit != SIUnitTypes.Kilogram)
                throw new ArgumentException("Expected unit to be kilograms.", "data");

            double sum = data.Sum(sample => sample.Value);
            sum /= data.Count;
            return SIMass.FromKilograms(sum);
        }

        /// <summary>
        /// Returns null rather than throwing when index is past the device list.
        /// </summary>
        private static Device LoadPhysicalDeviceByIndex(int index)
        {
            if (index >= DaqSystem.Local.Devices.Length)
                return null;

            return DaqSystem.Local.LoadDevice(DaqSystem.Local.Devices[index]);
        }

        /// <summary>
        /// Loads each listed device in turn and compares its serial number as a string; null when
        /// none matches.
        /// </summary>
        private static Device LoadPhysicalDevice(string serialNumber)
        {
            // Find a physical device matching the serial number
            foreach (string deviceName in DaqSystem.Local.Devices)
            {
                var device = DaqSystem.Local.LoadDevice(deviceName);
                if (serialNumber == device.SerialNumber.ToString())
                    return device;
            }
           
            return null;
        }

        #endregion

        #region Configuration Methods

        public int SampleRate
        {
            get { return _sampleRate; }
            // Rejects rates at or above InternalSampleRate: 2000 throws, 1999 is accepted.
            private set
            {
                if (value >= InternalSampleRate)
                    throw new ArgumentException(string.Format("The internal sample rate of NIDevice is {0} Hz and the SampleRate property can't be set as high as this for technical reasons. Please use a lower SampleRate or modify the internal code for handling this issue.", InternalSampleRate));
                _sampleRate = value;
            }
        }

        #endregion

        #region Start Stop & Reset.

        /// <summary>
        /// Returns at once if already measuring. Clears buffers, takes the DateTime and system-time
        /// bases from one TimeNow reading so ToDataVector and ToSystemTime agree, restarts both
        /// tasks, sets Measuring before starting the poll timer and switches State to Measuring.
        /// </summary>
        public void Start()
        {
            if (_synchronizer.InvokeRequired)
            {
                _synchronizer.Invoke(Start);
            }

            try
            {
                if (Measuring)
                    return;

                Clear();

                TimeNow timeNow = TimeUtils.GetRefTimeAndSpanTimeNow();
                _startMeasureDateTime = timeNow.SystemDateTime;
                _startMeasureTime = timeNow.SystemTime;
                // Each task is stopped before it is started, so a task left running is restarted
                // from scratch.
                _horizontalTask.Stop();
                _verticalTask.Stop();
                _horizontalTask.Start();
                _verticalTask.Start();
                // Must be true before the timer starts, because the poll handler restarts the
                // timer only while Measuring.
                Measuring = true;
                _readSamplesTimer.Start();
                State = ForcePlateDeviceState.Measuring;
            }
            catch (Exception e)
            {
                State = ForcePlateDeviceState.Error;
                var message = "Error starting measurement on NIDevice.\n" + e;
                Log.Collect.Debug(message);
                // If the failure came before Measuring was set, Stop returns without doing
                // anything.
                Stop();
            }
        }

        /// <summary>
        /// Stops polling first, then each task in its own try so one failing task does not keep the
        /// other running, then clears Measuring and returns State to Ready. Does nothing when not
        /// measuring.
        /// </summary>
        public void Stop()
        {
            if (_synchronizer.InvokeRequired)
            {
                _synchronizer.Invoke(Stop);
            }

            try
            {
                if (!Measuring)
                    return;
                _readSamplesTimer.Stop();
                try
                {
                    if (_verticalTask != null)
                        _verticalTask.Stop();
                }
                catch (Exception ex)
                {
                    Log.Collect.Debug("Could not stop task. " + ex);
                }
                try
                {
                    if (_horizontalTask != null)
                        _horizontalTask.Stop();
                }
                catch (Exception ex)
                {
                    Log.Collect.Debug("Could not stop task. " + ex);
                }
                Measuring = false;
                State = ForcePlateDeviceState.Ready;
            }
            catch (Exception e)
            {
                Log.Collect.Error("Error stopping measurement in NIDevice.\n" + e);
                State = ForcePlateDeviceState.Error;
            }
        }

        /// <summary>
        /// Blocks until the poll handler pulses the data lock or timeout passes, then returns a
        /// clone of every ring buffer and empties them, so a sample is returned by at most one
        /// Read. Returns null on timeout, when measuring has stopped or State is Error, and stops
        /// the measurement if copying fails.
        /// </summary>
        public IDataVector[] Read(TimeSpan timeout)
        {
            if (_synchronizer.InvokeRequired)
                return (IDataVector[])_synchronizer.Invoke(new Func<TimeSpan, IDataVector[]>(Read), timeout);

            lock (DataLock)
            {
                try
                {
                    bool waitResult = false;
                    while (!waitResult)
                    {
                        // Returns null when the wait times out, when measuring stops or when the
                        // state turns to Error.
                        waitResult = Monitor.Wait(DataLock, timeout);
                        if (!Measuring || State == ForcePlateDeviceState.Error)
                            return null;
                        if (!waitResult)
                            return null;
                    }

                    var data = new IDataVector[ForcePlateHelper.NumChannels];
                    for (int i = 0; i < _buffer.Length; i++)
                        data[i] = _buffer[i].Clone();
                    // FlushBuffer takes DataLock again; Monitor locks are re-entrant, so this does
                    // not block.
                    FlushBuffer();
                    return data;
                }
                catch (Exception e)
                {
                    State = ForcePlateDeviceState.Error;
                    Log.Collect.Debug("Error reading buffer from force plate device. Stopping measurement.\n" + e);
                    Stop();
                    return null;
                }
            }
        }

        #endregion

        #region Set Serial Number

        /// <summary>
        /// Device values other than Vertical and Horizontal change nothing.
        /// </summary>
        public void SetSerialNumber(FPPhysicalDevice physicalDevice, string serialNumber)
        {
            if (physicalDevice == FPPhysicalDevice.Vertical)
                _verticalSerialNumber = serialNumber;
            if (physicalDevice == FPPhysicalDevice.Horizontal)
                _horizontalSerialNumber = serialNumber;
        }

        /// <summary>
        /// Any other device value gets NoSerialNumber.
        /// </summary>
        public string GetSerialNumber(FPPhysicalDevice physicalDevice)
        {
            if (physicalDevice == FPPhysicalDevice.Vertical)
                return _verticalSerialNumber;

            if (physicalDevice == FPPhysicalDevice.Horizontal)
                return _horizontalSerialNumber;

            return NoSerialNumber;
        }

        private string _verticalSerialNumber;
        private string _horizontalSerialNumber;
        private const string NoSerialNumber = "N/A";
        #endregion

        /// <summary>
        /// Returns the field itself: values a later ZeroSetChannels writes show through, while
        /// ResetInternalMembers and Dispose replace the array and leave callers with the old one.
        /// </summary>
        public SIMass[] GetZeroSetData()
        {
            return _zeroSetData;
        }

        /// <summary>
        /// Works only while measuring and returns before the outcome is known. It gives every
        /// channel an empty collection buffer and starts the 500 ms window; ExtractReadyData fills
        /// the buffer on each poll and ZeroSetTimeoutElapsed decides the result.
        /// </summary>
        public void ZeroSet()
        {
            _synchronizer.Invoke(() =>
            {
                try
                {
                    if (Measuring == false)
                    {
                        Log.Collect.Debug("Call StartMeasuring() before calling the ZeroSet() method.");
                        return;
                    }

                    // Cleared before collecting, so from here the poll handler delivers samples
                    // without the old offsets.
                    IsZeroSet = false;
                    lock (DataLock)
                    {
                        _zeroSetBuffer = new DataVector[ForcePlateHelper.NumChannels];
                        for (int i = 0; i < _zeroSetBuffer.Length; i++)
                            _zeroSetBuffer[i] = new DataVector();

                        _saveBufferForZeroSetting = true;
                        _zeroSetTimeout.Start();
                    }
                }
                catch (Exception e)
                {
                    State = ForcePlateDeviceState.Error;
                    Log.Collect.Error("Error zero setting NIDevice.\n" + e);
                    _zeroSetBuffer = new DataVector[ForcePlateHelper.NumChannels];
                    _saveBufferForZeroSetting = false;
                    _zeroSetTimeout.Stop();
                }
            });
        }

        public bool IsZeroSet { get; private set; }
        private Timer _zeroSetTimeout;
        /// <summary>
        /// System-time base taken at Start; ToSystemTime adds it to every elapsed time.
        /// </summary>
        TimeSpan _startMeasureTime;
        /// <summary>
        /// Length of the collection window; at SampleRate 100 it yields up to about 50 grid samples
        /// per channel, which must reach MinimumZeroSetSampleCount.
        /// </summary>
        private const int ZeroSetSampleTimeMillis = 500;

        /// <summary>
        /// Ends collection and applies three checks in order: every non-reserved channel has at
        /// least MinimumZeroSetSampleCount samples, the largest summed vertical load stays below
        /// MaximumZeroSetWeight, and no channel varies more than MaximumAcceptedZeroSetVariation.
        /// Only when all pass are the averages stored and IsZeroSet set; ZeroSetPerformed is raised
        /// after the lock whatever the outcome, so handlers must read IsZeroSet.
        /// </summary>
        private void ZeroSetTimeoutElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            lock (DataLock)
            {
                // Collection ends and the timer is stopped, so this handler runs once per ZeroSet.
                _saveBufferForZeroSetting = false;
                _zeroSetTimeout.Stop();

                if (!RequiredChannelsHaveEnoughData(_zeroSetBuffer))
                {
                    Log.Collect.Debug("Some channels were missing data. Can't zero set.");
                    IsZeroSet = false;
                }
                else
                {
                    var maxAllowedWeight = SIMass.FromKilograms(_settings.MaximumZeroSetWeight);
                    var measuredWeight = GetMaxMeasuredWeight(_zeroSetBuffer);
                    // The comparison is inclusive: a 20 kg limit with a 20 kg peak rejects the
                    // zero set.
                    if (measuredWeight >= maxAllowedWeight)
                    {
                        Log.Collect.Debug(string.Format("Maximum load when zero setting is {0}. Measured value was {1}", maxAllowedWeight, measuredWeight));
                        IsZeroSet = false;
                    }
                    else if (!VariationIsWithinLimits(_zeroSetBuffer))
                    {
                        //We don't zero set the variables if the variation is too high.
                    }
                    else
                    {
                        var average = GetAverageMeasure(_zeroSetBuffer);
                        // Indices 2 to 5 are summed for the log message only; the stored offsets
                        // come from ZeroSetChannels.
                        var total = average[4] + average[5] + average[2] + average[3];
                        Log.Collect.Debug("Zero set successfully calibrated at " + total);
                        ZeroSetChannels(_zeroSetBuffer);
                        foreach (int channel in Enum.GetValues(typeof(ForcePlateHelper.Channels)))
                            Log.Collect.Debug(string.Format("Zero set channel {0} at value: {1}", channel, GetZeroSetValue(channel)));
                        IsZeroSet = true;
                    }
                }
            }

            if (ZeroSetPerformed != null)
                ZeroSetPerformed();
        }

        /// <summary>
        /// Compares every channel in AllChannels with the same kilogram limit and stops at the
        /// first one above it; a variation equal to the limit passes.
        /// </summary>
        private bool VariationIsWithinLimits(DataVector[] buffer)
        {
            var variation = GetVariationInMeasures(buffer);
            foreach (ForcePlateHelper.Channels channel in ForcePlateHelper.AllChannels)
            {
                var max = SIMass.FromKilograms(_settings.MaximumAcceptedZeroSetVariation);
                var actual = variation[(int)channel];
                if (actual > max)
                {
                    Log.Collect.Debug(string.Format("Too much variation in channel {2} to allow zero set. Measured {0} and the limit is {1}.", actual, max, ForcePlateHelper.GetChannelName(channel)));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Per-channel mean of the collected samples through GetAverageValidWeight, bounded above
        /// by MaximumZeroSetWeight and effectively unbounded below. Throws if channel index 4 is
        /// empty; reserved, null or empty channels get 0 kg.
        /// </summary>
        private SIMass[] GetAverageMeasure(DataVector[] measuredBuffer)
        {
            if (measuredBuffer == null)
                throw new ArgumentNullException("measuredBuffer");
            if (measuredBuffer.Length == 0 || measuredBuffer[4].Count == 0)
                throw new ArgumentException("Empty channel.", "measuredBuffer");

            var result = new SIMass[measuredBuffer.Length];

            var maxValidForceKg = SIMass.FromKilograms(_settings.MaximumZeroSetWeight);
            var minValidForceKg = SIMass.FromKilograms(double.MinValue);
            for (int i = 0; i < measuredBuffer.Length; i++)
            {
                if (measuredBuffer[i] == null || measuredBuffer[i].Count == 0 || ForcePlateHelper.IsReserved(i))
                {
                    result[i] = SIMass.FromKilograms(0);
                    continue;
                }
                var average = GetAverageValidWeight(
                    measuredBuffer[i],
                    minValidForceKg,
                    maxValidForceKg);
                result[i] = average;
            }

            return result;
        }

        /// <summary>
        /// Counts only non-reserved channels; a null array or one of the wrong length fails at
        /// once.
        /// </summary>
        private bool RequiredChannelsHaveEnoughData(DataVector[] buffer)
        {
            if (buffer == null || buffer.Length != ForcePlateHelper.NumChannels)
                return false;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (ForcePlateHelper.IsReserved(i))
                    continue;

                var data = buffer[i];
                if (data.Count < _settings.MinimumZeroSetSampleCount)
                {
                    Log.Collect.Debug(string.Format("Could not zero set because channel {0} had too few samples ({1} samples).", ForcePlateHelper.GetChannelName(i), data.Count));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires VerticalBack to be non-empty and every non-reserved channel to match its count,
        /// e.g. 50, 50 and 49 fails, so the ring buffers stay index-aligned across channels.
        /// </summary>
        private static bool RequiredChannelsAreValid(IDataVector[] buffer)
        {
            if (buffer == null || buffer.Length < ForcePlateHelper.NumChannels)
                return false;
            var reference = buffer[(int)ForcePlateHelper.Channels.VerticalBack];
            if (reference == null || reference.Count == 0)
                return false;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (ForcePlateHelper.IsReserved(i))
                    continue;
                if (buffer[i].Count != reference.Count)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the four vertical channels sample position by sample position and returns the
        /// largest sum, e.g. sums of 3, 5 and 4 kg give 5 kg; the result is never below 0 kg.
        /// </summary>
        private static SIMass GetMaxMeasuredWeight(DataVector[] measuredBuffer)
        {
            var maxValue = SIMass.FromKilograms(0);
            var dim = measuredBuffer[(int)ForcePlateHelper.Channels.VerticalBack].Count;
            for (int i = 0; i < dim; i++)
            {
                double sumForHorizontalChannels = 0;
                sumForHorizontalChannels += measuredBuffer[(int)ForcePlateHelper.Channels.VerticalBack][i].ConvertTo(SIUnitTypes.Kilogram).Value;
                sumForHorizontalChannels += measuredBuffer[(int)ForcePlateHelper.Channels.VerticalFrontX][i].ConvertTo(SIUnitTypes.Kilogram).Value;
                sumForHorizontalChannels += measuredBuffer[(int)ForcePlateHelper.Channels.VerticalFrontY][i].ConvertTo(SIUnitTypes.Kilogram).Value;
                sumForHorizontalChannels += measuredBuffer[(int)ForcePlateHelper.Channels.VerticalBackY][i].ConvertTo(SIUnitTypes.Kilogram).Value;

                var total = SIMass.FromKilograms(sumForHorizontalChannels);
                if (total > maxValue)
                    maxValue = total;
            }
            return maxValue;
        }

        /// <summary>
        /// Stores each channel's average both in the lookup used for compensation and in the array
        /// GetZeroSetData exposes; horizontal channels averaging beyond ±1 kg are logged but still
        /// stored.
        /// </summary>
        private void ZeroSetChannels(DataVector[] zeroSetBuffer)
        {
            var average = GetAverageMeasure(zeroSetBuffer);
            for (int i = 0; i < average.Length; i++)
            {
                var value = average[i];
                _channelToZeroSetValue[i] = value;
                _zeroSetData[i] = value;

                if (ForcePlateHelper.IsHorizontal(i))
                {
                    if (value > SIMass.FromKilograms(1) || value < SIMass.FromKilograms(-1))
                    {
                        Log.Collect.Debug("Unusual zero set calibration for horizontal channel " + i + " at value " + value);
                    }
                }
            }
        }

        /// <summary>
        /// Max minus min per channel in kilograms; reserved, null or empty channels give 0. Throws
        /// if VerticalBack is empty or any sample is not in kilograms.
        /// </summary>
        private static SIMass[] GetVariationInMeasures(DataVector[] measuredBuffer)
        {
            if (measuredBuffer == null)
                throw new ArgumentNullException("measuredBuffer");

            if (measuredBuffer.Length == 0 || measuredBuffer[(int)ForcePlateHelper.Channels.VerticalBack].Count == 0)
                throw new ArgumentException("Empty channel.", "measuredBuffer");

            var result = new SIMass[measuredBuffer.Length];
            for (int i = 0; i < measuredBuffer.Length; i++)
            {
                if (ForcePlateHelper.IsReserved(i))
                {
                    result[i] = SIMass.FromKilograms(0);
                    continue;
                }
                if (measuredBuffer[i] == null || measuredBuffer[i].Count == 0)
                {
                    result[i] = SIMass.FromKilograms(0);
                    continue;
                }
                var maxValue = SIMass.FromKilograms(double.MinValue);
                var minValue = SIMass.FromKilograms(double.MaxValue);
                foreach (var info in measuredBuffer[i])
                {
                    if (info.Unit != SIUnitTypes.Kilogram)
                        throw new Exception("Expected data from NIDevice to be kilograms, but was " + SIUnits.GetName(info.Unit));
                    var inKg = SIMass.FromKilograms(info.Value);
                    if (inKg > maxValue)
                        maxValue = inKg;
                    if (inKg < minValue)
                        minValue = inKg;
                }
                result[i] = maxValue - minValue;
            }
            return result;
        }

        /// <summary>
        /// 0 kg when the channel has no stored offset, as after ResetInternalMembers.
        /// </summary>
        private SIMass GetZeroSetValue(int channel)
        {
            if (_channelToZeroSetValue.ContainsKey(channel))
                return _channelToZeroSetValue[channel];
            return SIMass.FromKilograms(0);
        }

        /// <summary>
        /// Throws on null arguments and on any non-kilogram sample. Values outside [minValid,
        /// maxValid] are left out of the sum; an empty vector gives 0 kg.
        /// </summary>
        private static SIMass GetAverageValidWeight(IDataVector vector, SIMass minValid, SIMass maxValid)
        {
            if (vector == null)
                throw new ArgumentNullException("vector");
            if (minValid == null)
                throw new ArgumentNullException("minValid");
            if (maxValid == null)
                throw new ArgumentNullException("maxValid");

            var result = SIMass.FromKilograms(0);

            if (vector.Count == 0)
                return result;

            foreach (DataInfo dataInfo in vector)
            {
                if (dataInfo.Unit != SIUnitTypes.Kilogram)
                {
                    throw new Exception("Expected data from NIDevice to be kilograms, but was " + SIUnits.GetName(dataInfo.Unit));
                }
                var value = SIMass.FromKilograms(dataInfo.Value);
                if (value < minValid || value > maxValid)
                    continue;
                result += value;
            }
            return result / vector.Count;
        }

        /// <summary>
        /// Finds the span every non-reserved channel covers: the latest first time and the earliest
        /// last time. E.g. channels spanning 100–200 ms and 120–190 ms give [120, 190]. Returns
        /// null if any channel is empty or one channel ends before another begins.
        /// </summary>
        private static TimeSpan[] FindCommonTime(DataVector[] buffer)
        {
            var beginning = TimeSpan.MinValue;
            var ending = TimeSpan.MaxValue;
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            for (int i = 0; i < buffer.Length; i++)
            {
                var channelData = buffer[i];
                if (ForcePlateHelper.IsReserved(i))
                    continue;

                if (channelData == null || channelData.Count == 0)
                    return null;
                if (channelData.FirstElement.Time > ending)
                    return null;
                if (channelData.LastElement.Time < beginning)
                    return null;
                if (channelData.LastElement.Time < ending)
                    ending = channelData.LastElement.Time;
                if (channelData.FirstElement.Time > beginning)
                    beginning = channelData.FirstElement.Time;
            }

            return new[] { beginning, ending };
        }

        /// <summary>
        /// Flushes the buffer.
        /// !Needs to be thread safe.!
        /// </summary>
        private void FlushBuffer()
        {
            lock (DataLock)
            {
                foreach (var buffer in _buffer)
                {
                    buffer.Clear();
                }
            }
        }

        /// <summary>
        /// Raised at the end of every zero-set window, successful or not, on the zero-set timer's
        /// thread.
        /// </summary>
        public event DeviceEventHandler ZeroSetPerformed;

        public void Reset()
        {
        }

        #region Synchronization.

        //offset is the change relative to vertical time.
        private TimeSpan _horizontalTimeOffset = TimeSpan.Zero;
        /// <summary>
        /// Set once SynchronizeChannels has computed _horizontalTimeOffset; Clear and Dispose reset
        /// it.
        /// </summary>
        private bool _horizontalDataIsSynchronized = false;
        /// <summary>
        /// Normalized time of the last sample of the first non-empty vertical batch; TimeSpan.Zero
        /// means not yet captured.
        /// </summary>
        private TimeSpan _firstVerticalTimeSpan;
        private TimeSpan _firstHorizontalTimeSpan;
        /// <summary>
        /// Time of the newest sample appended to _buffer; ExtractReadyData starts windows after it.
        /// ResetInternalMembers clears it, Clear does not.
        /// </summary>
        private TimeSpan _latestAvailableTimeSpan;
        #endregion

        #region Private bits & pieces.

        /// <summary>
        /// Lists external analog-input physical channels, logs devices and channels, and throws if
        /// any sensor's channel name is not among them, which makes ConfigureSensorSetup fail.
        /// </summary>
        private static void CheckConnectivityOfChannels(ForcePlateSetup setup)
        {
            var availableChannels = DaqSystem.Local.GetPhysicalChannels(NationalInstruments.DAQmx.PhysicalChannelTypes.AI,
                                                                        NationalInstruments.DAQmx.PhysicalChannelAccess.
                                                                            External);
            foreach (var device in DaqSystem.Local.Devices)
                Log.Collect.Debug("Devices connected: [" + device + "]");
            foreach (var avaiableChannel in availableChannels)
                Log.Collect.Debug("Channels found: [" + avaiableChannel + "]");
            foreach (SensorSetup sensor in setup.Sensors)
            {
                var channelName = sensor.ChannelName;
                if (!availableChannels.Any(id => id == channelName))
                {
                    throw new Exception("Physical channels don't map properly to force plate setup, could not find [" +
                                        sensor.ChannelName +
                                        "] in the connected channels. Make sure the channel name definitions in the NIDevice implementation is correct and that the hardware is plugged in and ready.");
                }
            }
        }

        /// <summary>
        /// Rewrites the saved scale for each of the three supported sensor models.
        /// </summary>
        private static void UpdateCustomScalesInDAQSystem()
        {
            UpdateCustomScale(SensorModels.SP4C3);
            UpdateCustomScale(SensorModels.S9);
            UpdateCustomScale(SensorModels.S2);
        }

        /// <summary>
        /// Deletes any saved scale with the model's name, then saves a new one, so the saved scale
        /// always matches GetScaleFor.
        /// </summary>
        private static void UpdateCustomScale(SensorModels model)
        {
            foreach (string name in DaqSystem.Local.Scales)
            {
                if (name == GetScaleNameFor(model))
                {
                    DaqSystem.Local.DeleteScale(name);
                    break;
                }
            }
            DaqSystem.Local.SaveScale(GetScaleFor(model));
        }

        /// <summary>
        /// Each supported model gets a linear strain-to-kilogram scale with its own slope and
        /// intercept; any other model gets a unit slope under a different name and units.
        /// </summary>
        private static Scale GetScaleFor(SensorModels model)
        {
            switch (model)
            {
                case SensorModels.SP4C3:
                    return new LinearScale(GetScaleNameFor(model), -194174.7573, 0)
                               {
                                   PreScaledUnits = ScalePreScaledUnits.Strain,
                                   ScaledUnits = "Kilogram",
                               };
                case SensorModels.S9:
                    return new LinearScale(GetScaleNameFor(model), -196078.431, 0.09804)
                               {
                                   PreScaledUnits = ScalePreScaledUnits.Strain,
                                   ScaledUnits = "Kilogram",
                               };

                case SensorModels.S2:
                    return new LinearScale(GetScaleNameFor(model), -51150.895, 0.063938)
                               {
                                   PreScaledUnits = ScalePreScaledUnits.Strain,
                                   ScaledUnits = "Kilogram",
                               };
                default:
                    //WARNING: CAUTION: The default value means no gain, i.e. raw data directly. This is likely to be wrong.
                    return new LinearScale("Default scale", 1, 0) {PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Default"};
            }
        }

        /// <summary>
        /// E.g. SensorModels.S9 gives 'S9 kilograms'; SetupChannel looks up the same name
        /// UpdateCustomScale saved.
        /// </summary>
        private static string GetScaleNameFor(SensorModels model)
        {
            return Enum.GetName(typeof (SensorModels), model) + " kilograms";
        }

        /// <summary>
        /// Adds a full-bridge strain-gauge channel for sensor to task, with raw limits of ±0.001
        /// strain, then switches its output to the model's custom kilogram scale. The virtual
        /// channel name is the physical name with '/' replaced by ' ', which
        /// GetForcePlateChannelIndexFrom undoes.
        /// </summary>
        private static void SetupChannel(Task task, SensorSetup sensor, ForcePlateSetup setup)
        {
            if (task == null)
                throw new Exception("_SampleTask can't be null.");

            // UseExternalExcitation in the setup picks the source; the setup voltage is passed
            // either way.
            AIExcitationSource excSource = setup.UseExternalExcitation
                                               ? AIExcitationSource.External
                                               : AIExcitationSource.Internal;
            AIChannel channel = task.AIChannels.CreateStrainGageChannel(sensor.ChannelName, //PhysicalChannel
                                                                        sensor.ChannelName.Replace("/", " "),
                                                                        MinimumSensorValue, MaximumSensorValue, //Signed +/- read values.
                                                                        AIStrainGageConfiguration.FullBridgeI,
                                                                        excSource,
                                                                        setup.ExcitationVoltage,
                                                                        RecordedStrainValue,
                                                                        InitialBridgeVoltage, CellResistance, PoissonRatio,
                                                                        ExcitationWireResistance, AIStrainUnits.Strain);

            //Uncertain about those. May interfere with our intent, but it is just a nob.
            channel.LowpassEnable = false;
            // From here the channel reports in the custom scale's units instead of raw strain.
            channel.StrainUnits = AIStrainUnits.FromCustomScale;

            //The data type that is used in the excitation values.
            channel.ExcitationDCOrAC = AIExcitationDCOrAC.DC;
            channel.ExcitationVoltageOrCurrent = AIExcitationVoltageOrCurrent.Voltage;
            channel.UseExcitationForScaling = true;

            //set channel scale
            string scaleName = GetScaleNameFor(sensor.SensorModel);
            if (string.IsNullOrEmpty(scaleName))
                throw new Exception("Can't determine scaling for channel: " + sensor.ChannelName);
            channel.CustomScaleName = scaleName;
        }

        /// <summary>
        /// Bridge constants passed positionally to CreateStrainGageChannel in SetupChannel; their
        /// order there must match the call's parameters.
        /// </summary>
        private const double CellResistance = 350;
        private const double ExcitationWireResistance = 0;
        private const double InitialBridgeVoltage = 0;
        private const double MaximumSensorValue = +0.001;
        private const double MinimumSensorValue = -0.001;
        private const double PoissonRatio = 0.3;
        private const double RecordedStrainValue = 2.0;

        #endregion
    }
}
