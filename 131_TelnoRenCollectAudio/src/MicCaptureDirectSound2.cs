/*
 * Captures 8-bit 8 kHz mono audio through DirectSound into a 16000-byte circular buffer, detects
 * when the level crosses a threshold and raises level, trigger and untrigger events with an
 * estimated time. Create builds the format, device and buffer and arms two notification events,
 * one at the end of each 8000-sample half; Destroy stops capture and releases them. Start and Stop
 * fire state machine triggers under a lock, and OnStart launches a worker task that waits on the
 * notifications, copies each completed half, appends it to output.raw and passes it to
 * ProcessSamples. IsTriggered turns each crossing into a single AudioTriggered and a single
 * AudioUnTriggered event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;
using SlimDX.DirectSound;
using SlimDX.Multimedia;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Audio;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Time;
using Stateless;

namespace TelnoRen.Collect.Audio
{
	public class MicCaptureDirectSound2 : IDisposable
	{
		#region Constants

		private const int BufferSampleCount = 16000;
		private const int BufferPortionLength = 8000;
		private const int SamplesPerSecond = 8000;
		private const int MaxSampleVolume = 255;
		private const int BufferPortionCount = 2;
		private const Int16 BitsPerSample = 8;

		/// <summary>
		/// 10000 ticks per millisecond times 1000, over 8000 samples, gives 1250 ticks, so each
		/// sample spans 125 microseconds.
		/// </summary>
		private static readonly long TicksPerSample = Convert.ToInt64(TimeSpan.TicksPerMillisecond*1000.0/SamplesPerSecond);
		private static readonly TimeSpan TimePerSample = TimeSpan.FromTicks(TicksPerSample);

		#endregion

		#region Fields

		private readonly AudioDevice _audioDevice;
		private CaptureBuffer _captureBuffer;
		private WaitHandle[] _waitHandles;
		private DirectSoundCapture _directSoundCapture;
		private DirectSound _ds;
		private List<NotificationPosition> _notifications;
		private bool _initialized;
		private enum State { Uninitialized, Stopped, Running }
		private enum Trigger { StartRequested, StopRequested }
		private StateMachine<State, Trigger> _sm;
		private Task _task;
		private bool _created;
		private bool _disposed;
		private WaveFormat _wf;

		#endregion

		#region Events

		public event Action<double> AudioValueChanged;

		public event Action<short[]> AudioDebugSamples;

		public event Action<double, TimeSpan> AudioTriggered;

		public event Action AudioUnTriggered;

		#endregion

		#region Properties

		public bool DeviceIsReady { get; private set; }
		public bool IsTriggered { get; private set; }
		public bool Running { get; private set; }
		public double AudioTriggerPercent { get; set; }

		int AudioTriggerLevel
		{
			get
			{
				// Scales the 0 to 1 percent to sample amplitude and truncates, e.g. 0.5 * 255 =
				// 127.5 becomes 127.
				int triggerLevel = (int)(AudioTriggerPercent*MaxSampleVolume);
				return triggerLevel;
			}
		}

		public AudioDevice AudioDevice
		{
			get { return _audioDevice; }
		}

		#endregion

		#region Methods

		void Create()
		{
			if (_disposed) throw new ObjectDisposedException("MicCaptureDirectSound: Can not create, already disposed");
			if (_created) return;

			// Set up capture format, 8bit 8 kHz mono
			_wf = new WaveFormat
			      {
				      FormatTag = WaveFormatTag.Pcm,
				      Channels = 1,
				      BitsPerSample = BitsPerSample,
				      SamplesPerSecond = SamplesPerSecond
			      };
			// With 1 channel at 8 bits this is 1 byte per sample, so sample counts and byte
			// offsets coincide and the buffer holds 16000 bytes, two seconds of audio.
			_wf.BlockAlignment = (Int16)(_wf.Channels*_wf.BitsPerSample/8);
			_wf.AverageBytesPerSecond = _wf.SamplesPerSecond*_wf.BlockAlignment*_wf.Channels;

			// Set up capture buffer
			var capd = new CaptureBufferDescription
			           {
				           Format = _wf,
				           BufferBytes = BufferSampleCount*_wf.BlockAlignment,
			           };

			// Create main DirectSound device
			_ds = new DirectSound();
			_ds.SetCooperativeLevel(Process.GetCurrentProcess().MainWindowHandle, CooperativeLevel.Normal);

			// find direct sound device from device information
			DeviceInformation di = _audioDevice.GetDirectSoundDeviceInformation();
			// Without a matching DirectSound device everything created so far is released, and
			// DeviceIsReady and _created stay false.
			if (di == null)
			{
				Destroy();
				return;
			}

			// Create direct sound capture 
			_directSoundCapture = new DirectSoundCapture(di.DriverGuid);
			_captureBuffer = new CaptureBuffer(_directSoundCapture, capd);

			// Initialize notification for capture buffer, fill in second half of buffer, rotate at end of buffer
			// notification happens twice per buffer
			_notifications = new List<NotificationPosition>();
			_waitHandles = new WaitHandle[BufferPortionCount];
			for (int x = 0; x < BufferPortionCount; x++)
			{
				// Offsets are 7999 and 15999, the last byte of each half, so handle 0 signals that
				// the first half is full and handle 1 the second.
				var notify = new NotificationPosition
				             {
					             Offset = (BufferPortionLength - 1) + (BufferPortionLength*x),
					             Event = new AutoResetEvent(false),
				             };
				_waitHandles[x] = notify.Event;
				_notifications.Add(notify);
			}
			_captureBuffer.SetNotificationPositions(_notifications.ToArray());

			DeviceIsReady = true;
			_created = true;
		}

		void Destroy()
		{
			Stop();
			_created = false;
			// Stop runs first so the worker is told to finish before the buffer it reads is
			// disposed.
			DisposeUtils.Dispose(ref _captureBuffer);
			DisposeUtils.Dispose(ref _directSoundCapture);
			DisposeUtils.Dispose(ref _ds);

			if (_notifications != null)
			{
				foreach (NotificationPosition notificationPosition in _notifications)
				{
					notificationPosition.Event.Close();
				}
			}
		}

		void OnStart()
		{
			try
			{
				// Looping capture makes the buffer wrap so the two halves refill in turn.
				_captureBuffer.Start(true);
				Running = true;
				_task = Task.Factory.StartNew(DoWorkAsync);
			}
			catch (Exception ex)
			{
				Log.Collect.Error("MicCaptureDirectSound2.OnStart(): " + ex);
			}
		}

		void OnStop()
		{
			try
			{
				_captureBuffer.Stop();
				// Clearing Running ends the worker loop at its next check, at the latest after one
				// 100 ms wait, well within the 1 s allowed.
				Running = false;
				bool taskTerminated = _task.Wait(1.s());
				if (!taskTerminated)
				{
					Log.Collect.Warn("MicCaptureDirectSound2.OnStop(): Timed out waiting for worker thread to exit.");
				}
			}
			catch (Exception ex)
			{
				Log.Collect.Error("MicCaptureDirectSound2.OnStop(): " + ex);
			}
		}

		readonly object _runningSync = new Object();

		public void Start()
		{
			lock (_runningSync)
			{
				_sm.Fire(Trigger.StartRequested);
			}
		}

		void DoWorkAsync()
		{
			var file = new FileInfo("output.raw");
			// FileMode.Create empties output.raw on each run, and every half read is appended to
			// it as raw bytes.
			using (var outStream = new BufferedStream(File.Open(file.FullName, FileMode.Create)))
			{
				const int bufSize = BufferSampleCount / BufferPortionCount;
				IPrecisionClock clock = new PrecisionClockSystemClock();
				var buffer = new byte[bufSize];
				TimeSpan startTime = clock.GetTimeSpan();
				while (Running)
				{
					// Collect the audio from the device, and figure out if loud enough to trigger as soon as we can
					int bufferOffset =
						WaitHandle.WaitAny(_waitHandles, 100.ms());
					// A timeout only lets the loop recheck Running.
					if (bufferOffset == WaitHandle.WaitTimeout) continue;

					// The signalled index picks the half just filled: 0 reads from byte 0, 1 reads
					// from byte 8000; writePosition is that half's last sample.
					int readPosition = bufferOffset*BufferPortionLength;
					int readOffset = readPosition*_wf.BlockAlignment;
					int writePosition = readPosition + BufferPortionLength - 1;

					_captureBuffer.Read(buffer, 0, (int) BufferPortionLength, readOffset);

					var sampleEndTime = clock.GetTimeSpan();
					int capPos = _captureBuffer.CurrentCapturePosition;
					int readPos = _captureBuffer.CurrentReadPosition;

					// Counts samples captured since the half's last one, wrapping at the buffer
					// end; e.g. writePosition 15999 with capPos 120 gives 16000 - 15999 + 120 =
					// 121 samples, 151250 ticks or about 15 ms, subtracted from now to date that
					// last sample.
					int runOnSampleProcessed = capPos >= writePosition
						? (capPos - writePosition)
						: BufferSampleCount - writePosition + capPos;
					var capandReadTimeDelta = TimeSpan.FromTicks(runOnSampleProcessed*TimePerSample.Ticks);
					var sampleProcessedTime = sampleEndTime - capandReadTimeDelta;

					outStream.Write(buffer, 0, buffer.Length);

					ProcessSamples(buffer, sampleProcessedTime);
				}
			}
		}

		void ProcessSamples(byte[] samples, TimeSpan samplesEndTime)
		{
			long loudestValue = 0;
			int triggeringSample = -1;
			for (int x = 0; x < samples.Length; x++)
			{
				// Samples are unsigned and centred on 127, so this gives an amplitude of 0 to 128.
				long value = Math.Abs(Convert.ToInt32(samples[x] - 127)); // Get the absolute value of the sample

				if (value > loudestValue) loudestValue = value;

				// Exceeding the level ends the scan, so loudestValue only covers samples up to the
				// triggering one.
				if (value > AudioTriggerLevel)
				{
					triggeringSample = x;
					// Break on first sample that triggers audio
					break;
				}
			}

			if (AudioValueChanged != null) AudioValueChanged(loudestValue/(double) MaxSampleVolume);

			// This test uses >= while the scan uses >, so a peak exactly equal to the level counts
			// here with triggeringSample still -1, giving an offset of the whole 8000-sample
			// portion.
			if (loudestValue >= AudioTriggerLevel)
			{
				// E.g. triggering at index 7000 of 8000 leaves 999 samples, 1248750 ticks or about
				// 125 ms before the half's end time.
				int triggeringSampleToEnd = samples.Length - 1 - triggeringSample;
				var triggeringSampleToEndTime = TimeSpan.FromTicks(triggeringSampleToEnd*TimePerSample.Ticks);
				var triggeringSampleTime = samplesEndTime - triggeringSampleToEndTime;
				Console.WriteLine("MicCaptureDirectSound2.ProcessSamples(): Triggered -" + triggeringSampleToEndTime.TotalMilliseconds + " ms ago.");
				// Only the first crossing raises AudioTriggered; later loud halves just log until
				// a quiet half clears the flag.
				if (!IsTriggered)
				{
					IsTriggered = true;
					if (AudioTriggered != null) AudioTriggered(loudestValue/(double) MaxSampleVolume, triggeringSampleTime);
				}
			}
			else
			{
				if (IsTriggered)
				{
					// The event is raised before IsTriggered is cleared, so handlers reading it
					// still see true.
					if (AudioUnTriggered != null) AudioUnTriggered();
					IsTriggered = false;
				}
			}
		}

		public void Stop()
		{
			lock (_runningSync)
			{
				_sm.Fire(Trigger.StopRequested);
			}
		}

		public void Dispose()
		{
			// Setting _disposed after Destroy makes any later Create throw instead of rebuilding
			// the device.
			Destroy();
			_disposed = true;
		}

		#endregion
	}
}
