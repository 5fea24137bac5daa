/*
 * Streams force-plate data from exactly two NI DAQmx devices, one reading vertical load cells and
 * one reading horizontal ones, and works out which physical device plays which role. Initialize
 * builds a sensor setup, either by auto-detecting and testing both device assignments or from
 * serial numbers in settings, then creates one continuous strain-gauge task per role. Start
 * launches both tasks and a 100 ms poll timer that reads every available sample, shifts timestamps
 * onto a high-precision clock, downsamples, and muxes channels into frames held in a ring queue.
 * Read waits on the shared lock for the timer's pulse and drains those frames. The expected call
 * order is construct, Initialize, Start, repeated Read, dispose the handle from Start, then
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Timers;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types.Extensions;
using NationalInstruments;
using NationalInstruments.DAQmx;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Sampling;
using TelnoRen.Utilities.Sampling.Muxing;
using TelnoRen.Utilities.Threads.Synchronizer;
using Device = NationalInstruments.DAQmx.Device;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;
using ForcePlateDataChannels = MelraLin.Collect.Core.ForcePlate.ForcePlateDataChannels;
using Task = NationalInstruments.DAQmx.Task;
using Timer = System.Timers.Timer;

namespace MelraLin.Collect.NI
{
	public class ForcePlateStreamerNI : IForcePlateStreamer
	{
		/// <summary>
		/// Used both as the muxer and ring queue capacity and as the per-channel DAQmx buffer; at
		/// 2000 Hz, 20000 samples is 10 s of data.
		/// </summary>
		private const int InternalBufferLength = 20000;
		private int _sampleRate;
		/// <summary>
		/// Hardware sampling rate of every task. The public SampleRate must stay below it, because
		/// samples are downsampled from this rate rather than upsampled.
		/// </summary>
		private const double InternalSampleRate = 2000;
		private const int PollFrequencyMillis = 100;
		/// <summary>
		/// Guards the muxer, the frame ring queue and the last-read frame. It also serves as the
		/// monitor that the poll timer pulses and that Read waits on.
		/// </summary>
		private readonly object _dataLock = new object();
		private readonly IPrecisionClockFactory _clockFactory;
		private readonly ThreadSafeRingQueue<FrameData<TimeSample<UnitsNet.Force>>> _frameBuffer;
		private readonly RingBufferedMultiChannelFrameMuxer<TimeSample<UnitsNet.Force>> _muxer;
		private readonly Synchronizer _synchronizer = new Synchronizer(nameof(ForcePlateStreamerNI));
		private IPrecisionClock _clock;
		private ForcePlateSetup _forcePlateSetup;
		private AnalogMultiChannelReader _horizontalReader;
		/// <summary>
		/// Serial numbers of the last assignment that worked. They are seeded from settings,
		/// replaced by Initialize, and used both to build Identifier and as the fallback
		/// configuration.
		/// </summary>
		private string _lastSuccessfulSetupHorizontalSerialNumber;
		private Task _horizontalTask;
		/// <summary>
		/// Latest frame handed out by Read; EnsureStrictlyIncreasingTimestampsAcrossReads drops any
		/// frame not newer than it.
		/// </summary>
		private FrameData<TimeSample<UnitsNet.Force>> _latestReadFrame;
		private readonly Timer _readSamplesTimer;
		private AnalogMultiChannelReader _verticalReader;
		private readonly NIDeviceSettings _niSettings;
		private readonly TimeSpan _delayToSubtract;
		private readonly Device _device1;
		private string _lastSuccessfulSetupVerticalSerialNumber;
		private Task _verticalTask;
		private readonly Device _device2;

		/// <summary>
		/// GetDevices keeps connected devices whose serial matches either argument, in the order
		/// DaqSystem lists them. _device1 is therefore not necessarily the device with
		/// serialNumber1, and passing the same serial twice matches only one device and throws
		/// below.
		/// </summary>
		public ForcePlateStreamerNI(string serialNumber1, string serialNumber2, ForcePlateAddress address, NIDeviceSettings niSettings, TimeSpan delayToSubtract, IPrecisionClockFactory clockFactory)
		{
			Address = address;
			if (serialNumber1 == null)
			{
				throw new ArgumentNullException(nameof(serialNumber1));
			}
			if (serialNumber2 == null)
			{
				throw new ArgumentNullException(nameof(serialNumber2));
			}
			_clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
			_niSettings = niSettings ?? throw new ArgumentNullException(nameof(niSettings));
			_delayToSubtract = delayToSubtract;
			// Goes through the validating setter, so a configured rate of 2000 Hz or more fails
			// construction with ArgumentException.
			SampleRate = _niSettings.SampleRate;

			var devices = GetDevices(new[] { serialNumber1, serialNumber2 });
			if (devices.Count < 2)
			{
				throw new InvalidOperationException("Not enough NI DAQ-mx devices found. Expected exactly two.").AddVar(() => devices.Count, null);
			}
			if (devices.Count > 2)
			{
				throw new InvalidOperationException("Too many NI DAQ-mx devices found. Expected exactly two.").AddVar(() => devices.Count, null);
			}
			_device1 = devices[0];
			_device2 = devices[1];

			_lastSuccessfulSetupVerticalSerialNumber = _niSettings.Setup.VerticalDevice.SerialNumber;
			_lastSuccessfulSetupHorizontalSerialNumber = _niSettings.Setup.HorizontalDevice.SerialNumber;

			// System.Timers.Timer raises Elapsed on pool threads; ReadSamplesTimerElapsed stops
			// and restarts it to keep ticks from overlapping.
			_readSamplesTimer = new Timer(PollFrequencyMillis);
			_readSamplesTimer.Elapsed += ReadSamplesTimerElapsed;
			DaqSystem.Local.DaqWarning += LocalDaqWarning;

			// Muxer channel set: every vertical index, then every horizontal index, plus index 0.
			var channels = ForcePlateDataChannels.V1Indices.VerticalChannelIndices
				.Concat(ForcePlateDataChannels.V1Indices.HorizontalChannelIndices)
				.Concat(new[] { 0 })
				.ToList();
			_muxer = new RingBufferedMultiChannelFrameMuxer<TimeSample<UnitsNet.Force>>(InternalBufferLength, channels);
			_frameBuffer = new ThreadSafeRingQueue<FrameData<TimeSample<UnitsNet.Force>>>(InternalBufferLength);
			State = ForcePlateDeviceState.Idle;
		}

		public event Action<NIDeviceError> Error;

		private ForcePlateDeviceState State { get; set; }

		public ForcePlateAddress Address { get; }

		public void Dispose()
		{
			// Performs the release on the synchronizer's thread, then disposes the synchronizer
			// itself, so the instance cannot be used afterwards.
			if (_synchronizer == null)
			{
				return; // Nothing is created - there is nothing to dispose!
			}
			_synchronizer.Invoke(new Action(() =>
			{
				try
				{
					Log.Collect.Debug("Disposing NIDevice.");
					// Measuring must be false first. Otherwise this throw is caught below, nothing
					// after it is released, and State becomes Error.
					if (Measuring) throw new InvalidOperationException("Stop measuring before trying to dispose!");
					_readSamplesTimer.Stop();
					_readSamplesTimer.Elapsed -= ReadSamplesTimerElapsed;
					_readSamplesTimer.Dispose();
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
				catch (Exception e)
				{
					Log.Collect.Error(e, "Error disposing NIDevice");
					State = ForcePlateDeviceState.Error;
				}
			}));
			_synchronizer.Dispose();
		}

		/// <summary>
		/// Throws on the first sensor whose channel name is not among the external analog-input
		/// physical channels. The device and channel lists are logged beforehand to make a mismatch
		/// easier to diagnose.
		/// </summary>
		private static void CheckConnectivityOfChannels(ForcePlateSetup setup)
		{
			var physicalChannels = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.AI, PhysicalChannelAccess.External);
			foreach (var deviceName in GetAvailableDeviceNames())
			{
				Log.Collect.Debug("Devices connected: [" + deviceName + "]");
			}
			foreach (var physicalChannel in physicalChannels)
			{
				Log.Collect.Debug("Channels found: [" + physicalChannel + "]");
			}
			foreach (var sensor in setup.Sensors)
			{
				if (physicalChannels.All(id => id != sensor.ChannelName))
				{
					throw new InvalidOperationException($"Physical channels don't map properly to force plate setup, could not find [{sensor.ChannelName}] in the connected channels. Make sure the channel name definitions in the NIDevice implementation is correct and that the hardware is plugged in and ready.");
				}
			}
		}

		/// <summary>
		/// Anchors the newest sample at systemTimeAfterRead and places each older sample back by
		/// its hardware offset. Example: newest stamp 10:00:00.100, sample stamp 10:00:00.095, read
		/// at 50 s on the clock and 2 ms delay gives 50 − 0.005 − 0.002 = 49.993 s.
		/// </summary>
		private static List<TimeSample<UnitsNet.Force>> ConvertNiSamplesToTimeSamplesInSystemTime(IEnumerable<AnalogWaveformSample<double>> samples, DateTime latestTimestamp, TimeSpan systemTimeAfterRead, TimeSpan constantDelayToSubtract)
		{
			var result = new List<TimeSample<UnitsNet.Force>>();
			foreach (var sample in samples)
			{
				var diff = latestTimestamp - sample.TimeStamp;
				var sampleTime = systemTimeAfterRead - diff - constantDelayToSubtract;
				var timeSample = new TimeSample<UnitsNet.Force>(sampleTime, UnitsNet.Force.FromKilogramsForce(sample.Value));
				result.Add(timeSample);
			}
			return result;
		}

		/// <summary>
		/// Returns the linear strain-to-kilogram scale for a known model. Unknown throws, and any
		/// other value gets a pass-through scale with slope 1 and intercept 0.
		/// </summary>
		private static Scale GetScaleFor(SensorSetup.SensorModels model)
		{
			switch (model)
			{
				case SensorSetup.SensorModels.SP4C3:
					var sc = new LinearScale(GetScaleNameFor(model), -194174.7573, 0) { PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Kilogram" };
					return sc;
				case SensorSetup.SensorModels.S9:
					var s9 = new LinearScale(GetScaleNameFor(model), -196078.431, 0.09804) { PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Kilogram" };
					return s9;
				case SensorSetup.SensorModels.S2:
					var s2 = new LinearScale(GetScaleNameFor(model), -51150.895, 0.063938) { PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Kilogram" };
					return s2;
				case SensorSetup.SensorModels.Unknown:
					throw new NotImplementedException();
				default:
					var f = new LinearScale("Default scale", 1, 0) { PreScaledUnits = ScalePreScaledUnits.Strain, ScaledUnits = "Default" };
					return f;
			}
		}

		/// <summary>
		/// Scale names are derived from the enum name, so SetupChannel can refer to a scale that
		/// UpdateCustomScale saved under the same name.
		/// </summary>
		private static string GetScaleNameFor(SensorSetup.SensorModels model)
		{
			return $"{Enum.GetName(typeof(SensorSetup.SensorModels), model)} kilograms";
		}

		private static void LocalDaqWarning(object sender, DaqWarningEventArgs e)
		{
			Log.Collect.Debug("NI Daq driver warning. " + e);
		}

		/// <summary>
		/// Creates a full-bridge strain channel whose virtual name is the physical name with "/"
		/// replaced by a space; GetForcePlateChannelIndexFrom reverses that to find the force-plate
		/// index.
		/// </summary>
		private static void SetupChannel(Task task, SensorSetup sensor, ForcePlateSetup setup)
		{
			if (task == null)
			{
				throw new InvalidOperationException("_SampleTask can't be null.");
			}

			var excitationSource = setup.UseExternalExcitation
				? AIExcitationSource.External
				: AIExcitationSource.Internal;

			var chan = task.AIChannels.CreateStrainGageChannel(sensor.ChannelName, sensor.ChannelName.Replace("/", " "),
				-0.001, 0.001, AIStrainGageConfiguration.FullBridgeI, excitationSource, setup.ExcitationVoltage, 2, 0, 350,
				0.3, 0, AIStrainUnits.Strain);
			chan.LowpassEnable = false;
			chan.StrainUnits = AIStrainUnits.FromCustomScale; // We use the scale to convert to real world units and we don't want any intermediate conversions.
			chan.ExcitationDCOrAC = AIExcitationDCOrAC.DC;
			chan.ExcitationVoltageOrCurrent = AIExcitationVoltageOrCurrent.Voltage;
			chan.UseExcitationForScaling = true; // Ensure we can scale the data read.

			// The named scale must already exist in DaqSystem, which ConfigureSensorSetup ensures
			// by saving every scale before any task is built.
			var scaleName = GetScaleNameFor(sensor.SensorModel);
			if (String.IsNullOrEmpty(scaleName)) throw new InvalidOperationException("Can't determine scaling for channel: " + sensor.ChannelName);
			chan.CustomScaleName = scaleName;
		}

		/// <summary>
		/// Deletes at most one saved scale with the same name and then saves a fresh one, so
		/// repeated initialization overwrites the scale instead of duplicating it.
		/// </summary>
		private static void UpdateCustomScale(SensorSetup.SensorModels model)
		{
			// Delete old:
			foreach (var s in DaqSystem.Local.Scales)
			{
				if (s == GetScaleNameFor(model))
				{
					DaqSystem.Local.DeleteScale(s);
					break;
				}
			}
			// Add new:
			DaqSystem.Local.SaveScale(GetScaleFor(model));
		}

		private static void UpdateCustomScalesInDAQSystem()
		{
			UpdateCustomScale(SensorSetup.SensorModels.SP4C3);
			UpdateCustomScale(SensorSetup.SensorModels.S9);
			UpdateCustomScale(SensorSetup.SensorModels.S2);
		}

		/// <summary>
		/// Clears the muxer and drains the frame queue under the data lock, so no partial frames
		/// from an earlier run are muxed into a new one.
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
		/// Example: virtual channel "Dev1 ai0" is looked up as "Dev1/ai0". The result is −1 when
		/// the setup lacks it, and a FormatException is thrown if the stored Channel text is not an
		/// integer.
		/// </summary>
		private int GetForcePlateChannelIndexFrom(string virtualChannelName)
		{
			virtualChannelName = virtualChannelName.Replace(" ", "/");
			if (!_forcePlateSetup.HasSetup(virtualChannelName))
			{
				return -1;
			}
			var channelIndexAsString = _forcePlateSetup.Get(virtualChannelName).Channel;
			return Convert.ToInt32(channelIndexAsString);
		}

		private AnalogWaveform<double>[] ReadFromDevice(AnalogMultiChannelReader reader)
		{
			try
			{
				// A count of −1 reads every sample currently available on each channel of the
				// continuous task, without waiting for a fixed number.
				return reader.ReadWaveform(-1);
			}
			catch (DaqException e)
			{
				// A read failure ends the run: State becomes Error, measuring stops if active, and
				// null makes ReadSamples return an empty map.
				State = ForcePlateDeviceState.Error;
				if (!Measuring) return null;
				Stop();
				Log.Collect.Debug(e, "Run out of buffer for the force plate (NI9237 device). Stopping all measurements");
				return null;
			}
		}

		private Dictionary<int, List<TimeSample<UnitsNet.Force>>> ReadSamples(AnalogMultiChannelReader taskReader)
		{
			var waveForms = ReadFromDevice(taskReader);
			// The clock is sampled right after the read, so it corresponds to the newest sample in
			// each waveform and anchors the time conversion.
			var systemTimeNow = _clock.GetTimeSpan();

			var result = new Dictionary<int, List<TimeSample<UnitsNet.Force>>>();
			// Returns force-plate channel index to time samples; channels not in the setup are
			// left out, and an empty waveform maps to an empty list.
			if (waveForms == null || waveForms.Length == 0)
			{
				return new Dictionary<int, List<TimeSample<UnitsNet.Force>>>();
			}
			foreach (var waveform in waveForms)
			{
				var forcePlateChannel = GetForcePlateChannelIndexFrom(waveform.ChannelName);
				if (forcePlateChannel != -1)
				{
					var samples = waveform.Samples;
					if (samples.Count == 0)
					{
						result[forcePlateChannel] = new List<TimeSample<UnitsNet.Force>>();
						continue;
					}
					var latestTimestamp = samples.Last().TimeStamp;
					var listOfSamples = ConvertNiSamplesToTimeSamplesInSystemTime(samples, latestTimestamp, systemTimeNow, _delayToSubtract);
					result[forcePlateChannel] = listOfSamples;
				}
			}
			return result;
		}

		/// <summary>
		/// Stops the timer on entry, so a slow read cannot overlap the next tick of this
		/// pooled-thread timer. The finally block restarts it while measuring, even after an error.
		/// </summary>
		private void ReadSamplesTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
		{
			try
			{
				_readSamplesTimer.Stop();
				if (!Measuring)
				{
					return;
				}

				// The clock is created lazily on the first tick of each run and disposed by Stop,
				// so every measurement gets a fresh time base.
				if (_clock == null)
				{
					_clock = _clockFactory.CreateClock(highPrecision: true);
				}

				var verticalResult = ReadSamples(_verticalReader);
				var horizontalResult = ReadSamples(_horizontalReader);

				// Merges both maps by channel index; if both devices report the same index,
				// DistinctBy keeps the vertical entry because it comes first.
				foreach (var kvp in Enumerable.DistinctBy(verticalResult.Concat(horizontalResult), x => x.Key).ToDictionary(x => x.Key, x => x.Value))
				{
					var channel = kvp.Key;
					var downsampledList = TimeSampleUtils.DownSampleBySkip(kvp.Value, SampleRate);
					_muxer.EnqueueChannelSamples(channel, downsampledList);
				}

				lock (_dataLock)
				{
					// Muxing, enqueuing and pulsing share one lock so Read never sees a
					// half-enqueued batch. Pulse runs even with zero frames, which Read then
					// reports as no data.
					var frames = _muxer.Mux(MissingFrameMuxStrategy.DuplicatePrevious);
					if (frames.Count > 0)
					{
						_frameBuffer.EnqueueRange(frames);
					}
					Monitor.Pulse(_dataLock);
				}
			}
			catch (Exception e)
			{
				State = ForcePlateDeviceState.Error;
				Log.Collect.Error(e, "Could not load force plate data to buffer.");
			}
			finally
			{
				if (Measuring)
				{
					_readSamplesTimer.Start();
				}
			}
		}

		/// <summary>
		/// Walks samples newest to oldest, stepping back by each gap from the previous sample, so
		/// the list is in descending time. Example: stamps 0, 0.5 and 1 ms at 1000 ms give 1000,
		/// 999.5, 999 ms. TestSetup only needs mean and spread, so order does not matter there.
		/// </summary>
		private static List<TimeSample<UnitsNet.Mass>> ToSampleList(AnalogWaveformSampleCollection<double> samples, TimeSpan systemTimeNow)
		{
			var result = new List<TimeSample<UnitsNet.Mass>>();
			if (samples.Count == 0)
			{
				return result;
			}
			var nextMajorTick = systemTimeNow;
			var last = samples.Last();
			for (var i = samples.Count - 1; i >= 0; i--)
			{
				var sample = samples[i];
				var diff = last.TimeStamp - sample.TimeStamp;
				var sampleTime = nextMajorTick - diff;
				var timeSample = new TimeSample<UnitsNet.Mass>(sampleTime, UnitsNet.Mass.FromKilograms(sample.Value));
				result.Add(timeSample);
				last = sample;
				nextMajorTick = sampleTime;
			}
			return result;
		}

		private int SampleRate
		{
			get => _sampleRate;
			set
			{
				// Example: 1000 is accepted and 2000 throws, because downsampling can only reduce
				// the 2000 Hz hardware rate.
				if (value >= InternalSampleRate)
				{
					throw new ArgumentException($"The internal sample rate of NIDevice is {InternalSampleRate} Hz and the SampleRate property can't be set as high as this for technical reasons. Please use a lower SampleRate or modify the internal code for handling this issue.");
				}
				_sampleRate = value;
			}
		}

		public bool Measuring { get; private set; }
		public bool Ready { get; private set; }

		public IDisposable Start()
		{
			// Re-enters through the synchronizer so that task control always runs on its thread.
			if (_synchronizer.InvokeRequired)
			{
				return (IDisposable)_synchronizer.Invoke(new Func<IDisposable>(Start));
			}
			if (Measuring)
			{
				throw new InvalidOperationException("Already streaming");
			}
			try
			{
				Clear();
				// Stopping before starting leaves both tasks in a known stopped state, even if an
				// earlier run failed mid-way.
				_horizontalTask.Stop();
				_verticalTask.Stop();
				_horizontalTask.Start();
				_verticalTask.Start();
				// Measuring is set before the timer starts because the timer handler returns
				// immediately and stops rescheduling while it is false.
				Measuring = true;
				_readSamplesTimer.Start();
				State = ForcePlateDeviceState.Measuring;
				// Disposing the returned handle is how callers stop measuring, since Stop itself
				// is private.
				return Disposable.Create(Stop);
			}
			catch (Exception e)
			{
				State = ForcePlateDeviceState.Error;
				Log.Collect.Error(e, "Error starting measurement");
				// Stop returns early when Measuring was never set, and the original exception is
				// rethrown to the caller.
				Stop();
				throw;
			}
		}

		private void Stop()
		{
			if (_synchronizer.InvokeRequired)
			{
				_synchronizer.Invoke(new Action(Stop));
			}
			try
			{
				if (!Measuring)
				{
					return;
				}
				// The timer is stopped first so no further tick reads from tasks that are being
				// stopped. Each task stop has its own try, so a failure on one still stops the
				// other.
				_readSamplesTimer.Stop();
				try
				{
					_verticalTask?.Stop();
				}
				catch (Exception e)
				{
					Log.Collect.Debug(e, "Could not stop task");
				}
				try
				{
					_horizontalTask?.Stop();
				}
				catch (Exception e)
				{
					Log.Collect.Debug(e, "Could not stop task");
				}
				_clock?.Dispose();
				_clock = null;
				Measuring = false;
				State = ForcePlateDeviceState.Idle;
			}
			catch (Exception e)
			{
				Log.Collect.Error(e, "Error stopping measurement");
				State = ForcePlateDeviceState.Error;
			}
		}

		public ForcePlateDataVersion DataVersion => ForcePlateDataVersion.V1;

		public Core.Calibration.ZeroLevelMethod ZeroLevelMethod => Core.Calibration.ZeroLevelMethod.Skip;

		/// <summary>
		/// Null until both role serial numbers are known. Otherwise returns "vertical,horizontal"
		/// serials joined with a comma, which keeps the identifier dependent on role order.
		/// </summary>
		public ForcePlateIdentifier Identifier
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_lastSuccessfulSetupVerticalSerialNumber) ||
				    string.IsNullOrEmpty(_lastSuccessfulSetupHorizontalSerialNumber))
				{
					return null;
				}
				return new ForcePlateIdentifier($"{_lastSuccessfulSetupVerticalSerialNumber},{_lastSuccessfulSetupHorizontalSerialNumber}", ForcePlateDeviceType.NI9237);
			}
		}

		public RawForceSampleList Read(TimeSpan timeout)
		{
			if (_synchronizer.InvokeRequired)
			{
				// ReSharper disable once PossibleNullReferenceException
				return (RawForceSampleList)_synchronizer.Invoke(new Func<TimeSpan, RawForceSampleList>(Read), timeout);
			}

			try
			{
				// Null means no frames arrived within the timeout, or the pulse came with an empty
				// batch.
				if (!DequeueFrameBuffer(timeout, out var frames))
				{
					return null; // signals return null value if sample list is empty
				}

				frames = EnsureStrictlyIncreasingTimestampsAcrossReads(frames);

				var idxToSampleLists = ToGenericFrames(frames).ToList();

				return new RawForceSampleList(DataVersion, Identifier, idxToSampleLists);
			}
			catch (Exception e)
			{
				State = ForcePlateDeviceState.Error;
				Log.Collect.Debug(e, "Error reading buffer from force plate device. Stopping measurement.");
				// Any failure while converting frames ends the measurement as well as returning
				// null.
				Stop();
				return null;
			}
		}

		private static IEnumerable<RawForceSample> ToGenericFrames(IList<FrameData<TimeSample<UnitsNet.Force>>> frames)
		{
			// Each frame becomes one raw sample: channel indices in the frame's key order, forces
			// as float kilograms-force, and the frame time.
			return frames.Select(frame => new RawForceSample(frame.Keys.ToArray(), frame.Values.Select(v => (float)v.Data.KilogramsForce).ToArray(), frame.Time));
		}

		/// <summary>
		/// Example: last read frame at 5.000 s, batch 4.990, 5.000, 5.010 keeps only 5.010.
		/// SkipWhile drops leading frames only, and the last frame is remembered only when
		/// something survives.
		/// </summary>
		private List<FrameData<TimeSample<UnitsNet.Force>>> EnsureStrictlyIncreasingTimestampsAcrossReads(IList<FrameData<TimeSample<UnitsNet.Force>>> frames)
		{
			// Due to rounding errors that eventually occur for high sample rates running over time,
			// Ensuring strictly increasing time stamps across reads, by removing previous frames already read.
			var result = _latestReadFrame != null
				? frames.SkipWhile(f => f.Time <= _latestReadFrame.Time).ToList()
				: frames.ToList();

			var latestFrame = result.LastOrDefault();

			if (latestFrame != null)
			{
				_latestReadFrame = latestFrame;
			}
			return result;
		}

		private bool DequeueFrameBuffer(TimeSpan timeout, out IList<FrameData<TimeSample<UnitsNet.Force>>> frames)
		{
			lock (_dataLock)
			{
				// Monitor.Wait returns true only if a pulse arrives during the wait. Frames
				// enqueued before it began stay queued until the next pulse drains them all
				// together.
				var elementsAvailable = Monitor.Wait(_dataLock, timeout);
				frames = elementsAvailable ? _frameBuffer.DequeueAll() : new List<FrameData<TimeSample<UnitsNet.Force>>>();
			}
			return frames.Count > 0;
		}

		private void SetSerialNumber(NiForcePlateDaq physicalDevice, string serialNumber)
		{
			if (physicalDevice == NiForcePlateDaq.Vertical)
			{
				_lastSuccessfulSetupVerticalSerialNumber = serialNumber;
			}

			if (physicalDevice == NiForcePlateDaq.Horizontal)
			{
				_lastSuccessfulSetupHorizontalSerialNumber = serialNumber;
			}
		}

		private string GetSerialNumber(NiForcePlateDaq physicalDevice)
		{
			if (physicalDevice == NiForcePlateDaq.Vertical)
			{
				return _lastSuccessfulSetupVerticalSerialNumber;
			}

			if (physicalDevice == NiForcePlateDaq.Horizontal)
			{
				return _lastSuccessfulSetupHorizontalSerialNumber;
			}

			// Only the two roles are supported; any other enum value throws.
			throw new NotSupportedException("Physical device: " + physicalDevice);
		}

		public void Initialize()
		{
			if (_synchronizer.InvokeRequired)
			{
				_synchronizer.Invoke(new Action(Initialize));
				return;
			}
			try
			{
				// Initialization steps: reset buffers, log devices, find a working setup, build
				// tasks, record serial numbers, and write them back to settings. Any exception
				// leaves Ready false and State Error.
				Log.Collect.Debug($"Using NI-DAQmx version {DaqSystem.Local.DriverMajorVersion}.{DaqSystem.Local.DriverMinorVersion}");

				ResetInternalMembers();
				LogConnectedNiDevices();

				if (!GetForcePlateSensorSetup(out _forcePlateSetup))
				{
					Ready = false;
					State = ForcePlateDeviceState.Error;
					Log.Collect.Warn("Could not identify force plate setup.");
					return;
				}

				SetupTasks(_forcePlateSetup);
				UpdateSerialNumbers(_forcePlateSetup);

				Ready = true;
				State = ForcePlateDeviceState.Idle;

				HandleOnInitializeOk();

			}
			catch (Exception e)
			{
				Ready = false;
				State = ForcePlateDeviceState.Error;
				Log.Collect.Warn(e, "Could not initialize NIDevice");
			}
		}

		private void HandleOnInitializeOk()
		{
			// Writes the serials that worked into the shared settings object, so a later
			// construction from those settings starts with this assignment.
			PhysicalDeviceSetup ni = _niSettings.Setup;
			ni.VerticalDevice.SerialNumber = GetSerialNumber(NiForcePlateDaq.Vertical);
			ni.HorizontalDevice.SerialNumber = GetSerialNumber(NiForcePlateDaq.Horizontal);
		}

		private void LogConnectedNiDevices()
		{
			try
			{
				foreach (var devName in GetAvailableDeviceNames())
				{
					using (var device = DaqSystem.Local.LoadDevice(devName))
					{
						Log.Collect.Info($"NI device connected. Name [{devName}], S/N [{device.SerialNumber}].");
					}
				}
			}
			catch (Exception e)
			{
				Log.Collect.Error(e, "Error logging device information.");
			}
		}

		private void ResetInternalMembers()
		{
			lock (_dataLock)
			{
				_latestReadFrame = null;
				// Draining under the lock keeps it from competing with a concurrent Mux and
				// enqueue on the timer thread.
				_frameBuffer.DequeueAll(); // Ensure all old frames are disposed of, while we have the lock (otherwise we could be disposing current frames!)
			}
		}

		private void UpdateSerialNumbers(ForcePlateSetup setup)
		{
			SetSerialNumber(NiForcePlateDaq.Vertical, setup.VerticalDevice.SerialNumber.ToString(CultureInfo.InvariantCulture));
			SetSerialNumber(NiForcePlateDaq.Horizontal, setup.HorizontalDevice.SerialNumber.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Tasks use fixed names, so saved tasks with the same names are removed first. If
		/// CreateTasks fails it returns nulls, the Stream access below throws, and Initialize marks
		/// the device not ready.
		/// </summary>
		private void SetupTasks(ForcePlateSetup setup)
		{
			RemoveOldTasks("MyVerticalTask", "MyHorizontalTask");
			CreateTasks(setup, "MyVerticalTask", "MyHorizontalTask", out _verticalTask, out _horizontalTask);
			_verticalReader = new AnalogMultiChannelReader(_verticalTask.Stream);
			_horizontalReader = new AnalogMultiChannelReader(_horizontalTask.Stream);
		}

		private static void CreateTasks(ForcePlateSetup setup, string verticalTaskName, string horizontalTaskName, out Task verticalTask, out Task horizontalTask)
		{
			try
			{
				verticalTask = new Task(verticalTaskName);
				horizontalTask = new Task(horizontalTaskName);
				SetupSensorChannels(verticalTask, horizontalTask, setup);
				// Both tasks run the same continuous 2000 Hz clock, with a 20000-sample buffer per
				// channel, that is 10 s of headroom between timer reads.
				verticalTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples, InternalBufferLength);
				horizontalTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples, InternalBufferLength);
				// Verify makes configuration errors surface here rather than at Start.
				verticalTask.Control(TaskAction.Verify);
				horizontalTask.Control(TaskAction.Verify);
			}
			catch (Exception e)
			{
				Log.Collect.Error(e, "Could not create tasks");
				verticalTask = null;
				horizontalTask = null;
			}
		}

		private static void SetupSensorChannels(Task verticalTask, Task horizontalTask, ForcePlateSetup setup)
		{
			foreach (var s in setup.Sensors)
			{
				// Each sensor goes to the task for its orientation. Unknown throws, and unlisted
				// values are logged and skipped.
				switch (s.Orientation)
				{
					case SensorSetup.SensorOrientation.Vertical:
						SetupChannel(verticalTask, s, setup);
						break;
					case SensorSetup.SensorOrientation.Horizontal:
						SetupChannel(horizontalTask, s, setup);
						break;
					case SensorSetup.SensorOrientation.Unknown:
						throw new NotImplementedException();
					default:
						Log.Collect.Debug("Sensor type is not implemented or not known. It will be skipped. (Sensor type: " + Enum.GetName(typeof(SensorSetup.SensorModels), s.SensorModel) + ")");
						break;
				}
			}
		}

		private void RemoveOldTasks(string verticalTask, string horizontalTask)
		{
			// Remove old tasks
			if (DaqSystem.Local.Tasks.Clone() is string[] tasks)
			{
				foreach (var task in tasks)
				{
					if (task == verticalTask || task == horizontalTask)
					{
						DaqSystem.Local.DeleteTask(task);
					}
				}
			}
			if (_verticalTask != null)
			{
				try
				{
					_verticalTask.Stop();
					_verticalTask.Dispose();
				}
				finally
				{
					// The horizontal task is cleaned up in the finally so a throwing vertical Stop
					// or Dispose still releases it; this path runs only when a vertical task
					// exists.
					if (_horizontalTask != null)
					{
						_horizontalTask.Stop();
						_horizontalTask.Dispose();
					}
				}
			}
		}

		private bool GetForcePlateSensorSetup(out ForcePlateSetup setup)
		{
			try
			{
				var connectedDevices = GetAvailableDeviceNames();
				// With no devices at all, neither detection nor configured serials can succeed, so
				// this returns early.
				if (connectedDevices.Length == 0)
				{
					Log.Collect.Warn("No National Instruments DAQ devices found.");
					setup = null;
					return false;
				}

				// When enabled, auto-detection is tried first, and the serial numbers from
				// settings are still used if it fails.
				if (_niSettings.AutoDetectDeviceSetup)
				{
					if (FigureOutNewHardwareSetup(out setup))
					{
						return true;
					}
				}
				return GetUserConfiguredSensorSetup(_lastSuccessfulSetupVerticalSerialNumber, _lastSuccessfulSetupHorizontalSerialNumber, out setup);
			}
			catch (Exception e)
			{
				Log.Collect.Error(e);
				setup = null;
				return false;
			}
		}

		private bool GetUserConfiguredSensorSetup(string verticalSerialNumber, string horizontalSerialNumber, out ForcePlateSetup setup)
		{
			try
			{
				setup = null;
				Log.Collect.Info("Using NI9237 configuration as specified in settings.");

				// Every failure path raises Error with a specific NIDeviceErrorType, so
				// subscribers can tell a missing serial, a missing device and a failed test apart.
				if (string.IsNullOrEmpty(_lastSuccessfulSetupVerticalSerialNumber) || string.IsNullOrEmpty(_lastSuccessfulSetupHorizontalSerialNumber))
				{
					Log.Collect.Warn("Serial numbers not configured in settings, can't use this configuration.");
					Error?.Invoke(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationDeviceSerials));
					return false;
				}

				var devices = new[] { _device1, _device2 };
				// Serial numbers are compared as their default string form, the same form
				// GetDevices used when choosing the two devices.
				var verticalDevice = devices.FirstOrDefault(d => d.SerialNumber.ToString() == verticalSerialNumber);
				var horizontalDevice = devices.FirstOrDefault(d => d.SerialNumber.ToString() == horizontalSerialNumber);
				if (verticalDevice == null || horizontalDevice == null)
				{
					Log.Collect.Warn("Could not find NI devices connected with serial numbers matching the configuration in settings.");
					Error?.Invoke(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationNoMatchingDevicesFound));
					return false;
				}

				setup = ConfigureSensorSetup(verticalDevice, horizontalDevice);

				// With verification off, the matched assignment is accepted without sampling the
				// test channel.
				if (!_niSettings.VerifySetup)
				{
					Log.Collect.Debug("Ignoring verification of setup by user settings.");
					return true;
				}

				var doesSetupPassTest = TestSetup(setup);
				if (doesSetupPassTest)
				{
					Log.Collect.Info("Successfully configured NI per serial numbers in settings.");
				}
				else
				{
					Log.Collect.Info("Failed to configure NI per serial numbers in settings.");
					Error?.Invoke(new NIDeviceError(NIDeviceErrorType.InvalidConfigurationDevicesDidNotPassTest));
				}

				return doesSetupPassTest;
			}
			catch (Exception e)
			{
				Log.Collect.Warn(e, "Error using NI configuration per settings");
				Error?.Invoke(new NIDeviceError(NIDeviceErrorType.UnknownConfigurationError));
				setup = null;
				return false;
			}
		}

		private ForcePlateSetup ConfigureSensorSetup(Device verticalDevice, Device horizontalDevice)
		{
			var result = new ForcePlateSetup(verticalDevice, horizontalDevice, _niSettings.UseExternalExcitation, _niSettings.ExcitationVoltage);
			// Scales are saved before any channel references them by name, and connectivity is
			// checked before a setup is returned.
			UpdateCustomScalesInDAQSystem();
			CheckConnectivityOfChannels(result);
			return result;
		}

		private bool FigureOutNewHardwareSetup(out ForcePlateSetup setup)
		{
			Log.Collect.Info("Trying to figure out which NI9237 device is the horizontal device and which is the vertical device.");

			var connectedDeviceNames = GetAvailableDeviceNames();
			var numDevices = connectedDeviceNames.Length;
			// Error is read once into a local so every raise in this method goes to the same
			// subscriber list.
			var onIdError = Error;
			if (numDevices != 2)
			{
				// Raised for any count other than two, including fewer than two.
				onIdError?.Invoke(new NIDeviceError(NIDeviceErrorType.TooManyDevicesConnected));
				Log.Collect.Warn($"Expected two connected National Instruments DAQ devices, but found [{numDevices}] devices.");
				setup = null;
				return false;
			}

			// The first guess is _device1 as vertical. If the test fails, Swap reverses the roles
			// on the same setup object and one retest decides.
			setup = ConfigureSensorSetup(_device1, _device2);
			var success = TestSetup(setup);
			if (!success)
			{
				Log.Collect.Info("First of two possible NI configurations failed, trying the second configuration.");
				setup.Swap();
				success = TestSetup(setup);
			}

			if (success)
			{
				Log.Collect.Info("Successfully identified force plate sensor setup.");
				return true;
			}
			Log.Collect.Warn("Could not get any of the two possible NI configurations to work.");
			onIdError?.Invoke(new NIDeviceError(NIDeviceErrorType.FailedToDetectConfiguration));
			setup = null;
			return false;
		}

		/// <summary>
		/// Samples the BackRightZ sensor, which the logs call the 4th channel, for 10 finite
		/// samples, that is 5 ms at 2000 Hz, and waits up to 2 s. The test task is always disposed
		/// in the finally.
		/// </summary>
		private bool TestSetup(ForcePlateSetup setup)
		{
			Task testTask = null;
			try
			{
				testTask = new Task("MyTestTask");
				var sensor = setup.BackRightZ;
				SetupChannel(testTask, sensor, setup);
				testTask.Timing.ConfigureSampleClock("", InternalSampleRate, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, NumTestSetupSamples);
				testTask.Control(TaskAction.Verify);
				testTask.Start();
				testTask.WaitUntilDone(2.s());
				if (!testTask.IsDone)
				{
					Log.Collect.Info("Timed out waiting for samples of 4th channel.");
					return false;
				}
				Log.Collect.Info("Successfully sampled the 4th channel. Testing its data for an unconnected sensor..");
				var reader = new AnalogSingleChannelReader(testTask.Stream);
				var waveForm = reader.ReadWaveform(NumTestSetupSamples);
				// TickCount only gives ToSampleList an anchor; the pass check uses mean and
				// spread, which do not depend on the timestamps.
				var sysTimeNow = TimeSpan.FromMilliseconds(Environment.TickCount);
				var list = ToSampleList(waveForm.Samples, sysTimeNow);

				if (list.Count == 0)
				{
					throw new InvalidOperationException("No test data available.");
				}

				var mean = GetMean(list);

				var minMaxDist = GetMinMaxDistance(list);

				// Passes when the mean lies strictly between −10 and 200 and the spread is below
				// 10. Example: mean 3.2 with spread 0.4 passes, and mean 250 fails.
				if (mean.KilogramsForce > -10 && mean.KilogramsForce < 200 && minMaxDist.KilogramsForce < 10)
				{
					return true;
				}
				Log.Collect.Info($"Current setup failed. Fourth channel had a mean value of {mean} over {list.Count} samples with limits at [{-10f}, {200f}] kg.");
				return false;
			}
			catch (Exception e)
			{
				Log.Collect.Error(e, "Error occured while trying to sample the 4th load cell slot");
				return false;
			}
			finally
			{
				testTask?.Dispose();
			}
		}

		/// <summary>
		/// Spread of the kilogram readings, max minus min, returned numerically as kilograms-force;
		/// it is clamped at zero and is zero for an empty or null list.
		/// </summary>
		private static UnitsNet.Force GetMinMaxDistance(List<TimeSample<UnitsNet.Mass>> data)
		{
			if (data == null || data.Count == 0)
			{
				return UnitsNet.Force.FromKilogramsForce(0);
			}

			var kgs = data.Select(d => d.Data.Kilograms).ToList();
			var min = kgs.Min();
			var max = kgs.Max();
			return UnitsNet.Force.FromKilogramsForce(Math.Max(0, max - min));
		}

		/// <summary>
		/// Arithmetic mean of the kilogram readings returned numerically as kilograms-force; an
		/// empty or null list gives zero instead of dividing by zero.
		/// </summary>
		private static UnitsNet.Force GetMean(List<TimeSample<UnitsNet.Mass>> data)
		{
			if (data == null || data.Count == 0)
			{
				return UnitsNet.Force.FromKilogramsForce(0);
			}

			var sum = data.Sum(sample => sample.Data.Kilograms);
			return UnitsNet.Force.FromKilogramsForce(sum / data.Count);
		}

		private static string[] GetAvailableDeviceNames()
		{
			return DaqSystem.Local.Devices;
		}

		/// <summary>
		/// Every device is loaded to read its serial. Non-matching devices are disposed at once,
		/// and matches are returned and owned by this instance until Dispose.
		/// </summary>
		private IList<Device> GetDevices(string[] serialNumbers)
		{
			if (_synchronizer.InvokeRequired)
			{
				// ReSharper disable once PossibleNullReferenceException
				return (IList<Device>)_synchronizer.Invoke(new Func<string[], IList<Device>>(GetDevices), new object[] { serialNumbers });
			}
			var result = new List<Device>();
			foreach (var devName in GetAvailableDeviceNames())
			{
				var device = DaqSystem.Local.LoadDevice(devName);
				if (serialNumbers.Contains(device.SerialNumber.ToString()))
				{
					result.Add(device);
				}
				else
				{
					device.Dispose();
				}
			}
			return result;
		}

		private const int NumTestSetupSamples = 10;
	}
}
