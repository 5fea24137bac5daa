/*
 * Captures mono 16-bit PCM from a microphone through DirectSound and turns it into level and
 * trigger events. Start builds the capture objects on the synchronizer, then starts a looping
 * capture buffer and a 100 ms periodic multimedia timer. Each tick copies the bytes captured since
 * the previous tick out of the circular buffer and passes them to ProcessSamples. ProcessSamples
 * reports the peak level, raises AudioTriggered when the level first reaches the trigger level and
 * AudioUnTriggered when it falls back, with a start time estimated from the clock. Stop and any
 * read failure tear everything down through Destroy, so a later Start must recreate the device.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils;
using SharpDX.DirectSound;
using SharpDX.Multimedia;
using Sanford.Multimedia.Timers;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Audio;
using TelnoRen.Utilities.Threads.Synchronizer;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Collect.Audio
{
    /// <summary>
    /// DirectSound based microphone capture.
    /// </summary>
    public class MicCaptureDirectSound : IDataDevice, IDataAgnosticDevice
    {
        private const int SampleRate = 11025;
        private const int Channels = 1;
        private const int BitsPerSample = 16;
        private const int MaxSampleVolume = 32768;
        private const int BytesPerSample = 2;
        private const int BufferSampleCount = 22050; // 2 seconds
        /// <summary>
        /// 10,000,000 TimeSpan ticks per second divided by 11025 gives 907 ticks per sample
        /// (integer division), about 90.7 microseconds.
        /// </summary>
        private const long SamplePeriodTicks = (10000000L / SampleRate);
        private const int AudioReadBufferPeriod = 100; // ms

        private readonly AudioDevice _audioDevice;
        private readonly Synchronizer _synchronizer;

        private CaptureBuffer _audioBuffer;
        private int _audioBufferSize;
        private IPrecisionClock _audioClockSystemClock;
        private Timer _audioTimer;
        private bool _created;
        private DirectSoundCapture _directSoundCapture;
        private bool _disposed;
        private readonly object _syncRoot;
        /// <summary>
        /// Byte offset in the circular capture buffer where the next read begins; it is moved to
        /// the capture position after each read.
        /// </summary>
        private int _lastReadPos;
        /// <summary>
        /// Clock time in ticks, taken at the start of each timer tick and treated as the time of
        /// the newest sample in that block.
        /// </summary>
        private long _lastSampleTime;

        public MicCaptureDirectSound(AudioDevice audioDevice)
        {
            _audioDevice = audioDevice;
            _synchronizer = new Synchronizer(GetType().Name);
            _syncRoot = new object();
        }

        public bool IsTriggered { get; private set; }

        public double AudioTriggerPercent { get; set; }

        private int AudioTriggerLevel
        {
            // Scales the fraction to a 16-bit amplitude and truncates it, so 0.1 gives 3276.
            get { return (int)(AudioTriggerPercent * MaxSampleVolume); }
        }

        public bool Running { get; private set; }

        public AudioDevice AudioDevice
        {
            get { return _audioDevice; }
        }

        public void Dispose()
        {
            _disposed = true;
            Destroy();
            // The synchronizer is disposed through its own queue with BeginInvoke, after Destroy
            // has already released the capture objects.
            _synchronizer.BeginInvoke(new Action(_synchronizer.Dispose), null);
        }

        /// <summary>
        /// Handlers start as empty delegates, so raising these events needs no null check.
        /// </summary>
        public event Action<double> AudioValueChanged = delegate { };
        public event Action<IList<short>> AudioDebugSamples = delegate { };

        public event Action<double, TimeSpan> AudioTriggered = delegate { };
        public event Action AudioUnTriggered = delegate { };

        public bool IsDeviceConnected
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsDriverInstalled
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsLibraryInstalled
        {
            get { throw new NotSupportedException(); }
        }

        public void Initialize()
        {
            // This feature is not supported yet
            throw new NotSupportedException();
        }

        public void Start()
        {
            // Create runs through the synchronizer's Invoke and returns at once if already
            // created. Most failures are logged inside it and show only as _created staying false,
            // hence the check below.
            _synchronizer.Invoke(new Action(Create), null);

            if (!_created)
                throw new InvalidOperationException("MicCaptureDirectSound: microphone device could not be created");

            if (Running)
            {
                Log.Collect.Warn("MicCaptureDirectSound: tried to start when already running");
                return;
            }

            try
            {
                // Passing true makes the buffer loop, so capture positions wrap around at
                // _audioBufferSize.
                _audioBuffer.Start(true);
                _audioTimer.Start();
                Running = true;
            }
            catch (Exception ex)
            {
                Log.Collect.Error("MicCaptureDirectSound: Failed to start microphone: " + ex);
                throw;
            }
        }

        public void Stop()
        {
            if (!_created)
            {
                Log.Collect.Warn("MicCaptureDirectSound: tried to stop when not created");
                return;
            }
            if (!Running) return;

            try
            {
                _audioTimer.Stop();
                try
                {
                    // Errors while stopping the buffer are swallowed so teardown still runs.
                    if (_audioBuffer.Capturing) _audioBuffer.Stop();
                }
                catch { }
                Running = false;

                // Fully destroy to avoid residual DirectSound state
                Destroy();
            }
            catch (Exception ex)
            {
                Log.Collect.Error("MicCaptureDirectSound: Failed to stop microphone: " + ex);
                throw;
            }
        }

        private void Create()
        {
            // This throws before the try, so it is not logged and swallowed like the failures
            // below.
            if (_disposed) throw new ObjectDisposedException("MicCaptureDirectSound: Can not create, already disposed");
            if (_created) return;
            try
            {
                // Create precision clock
                _audioClockSystemClock = new PrecisionClockSystemClock();

                // Create 100ms multimedia timer
                _audioTimer = new Timer
                {
                    Resolution = 0,
                    Period = AudioReadBufferPeriod,
                    Mode = TimerMode.Periodic
                };
                _audioTimer.Tick += AudioTimerTickHandler;

                // Create direct sound capture
                var directSoundDeviceInformation = _audioDevice.GetDirectSoundDeviceInformation();
                // Without DirectSound info for the device, the timer and clock built so far are
                // released and _created stays false.
                if (directSoundDeviceInformation == null)
                {
                    Log.Collect.WarnFormat("Failed to create microphone device directsound filter({0})", _audioDevice.Name);
                    Destroy();
                    return;
                }

                _directSoundCapture = new DirectSoundCapture(directSoundDeviceInformation.DriverGuid);

                // Define wav format to be captured
                var waveFormat = WaveFormat.CreateCustomFormat(WaveFormatEncoding.Pcm, SampleRate, Channels, BufferSampleCount, BytesPerSample, BitsPerSample);

                // Create capture buffer description of the data format
                var captureBufferDescription = new CaptureBufferDescription { Format = waveFormat, BufferBytes = BufferSampleCount * waveFormat.BlockAlign };

                // 22050 samples times a block align of 2 gives 44100 bytes, two seconds at 11025
                // samples per second.
                _audioBufferSize = captureBufferDescription.BufferBytes;

                // Create capture buffer based on capture description
                _audioBuffer = new CaptureBuffer(_directSoundCapture, captureBufferDescription);

                _created = true;
            }
            catch (Exception ex)
            {
                // The cast to object makes this a plain reference null check, bypassing any ==
                // operator AudioDevice may define.
                var deviceName = (object)_audioDevice != null ? _audioDevice.Name : "(null)";
                Log.Collect.ErrorFormat("MicCaptureDirectSound.Create failed for device '{0}': {1}", deviceName, ex);
                Destroy();
            }
        }

        private void AudioTimerTickHandler(object sender, EventArgs eventArgs)
        {
            // Ticks that arrive after Stop or Destroy do nothing.
            if (!Running) return;
            if (!_created) return;

            lock (_syncRoot)
            {
                // The time is stamped before the read, so it stands for the newest captured
                // sample.
                _lastSampleTime = _audioClockSystemClock.GetTimeSpan().Ticks;
                try
                {
                    // Read captured samples
                    var currentCapturePosition = _audioBuffer.CurrentCapturePosition;
                    int bytesToRead;
                    // Handles wraparound. With 44100 bytes, last position 43000 and current
                    // position 1000, it reads 1100 + 1000 = 2100 bytes, or 1050 samples. A 100 ms
                    // tick normally yields about 2205 bytes.
                    if (currentCapturePosition >= _lastReadPos)
                        bytesToRead = (currentCapturePosition - _lastReadPos);
                    else
                        bytesToRead = (_audioBufferSize - _lastReadPos) + currentCapturePosition;

                    var numberOfSamples = bytesToRead/2;
                    if (numberOfSamples > 0)
                    {
                        // The array holds one more element than is read, so its last element stays
                        // zero and is also passed to ProcessSamples.
                        var samples = new short[numberOfSamples + 1];
                        _audioBuffer.Read(samples, 0, numberOfSamples, _lastReadPos, LockFlags.None);
                        // The next read resumes where capture stood when this tick sampled the
                        // position.
                        _lastReadPos = currentCapturePosition;

                        // Process samples
                        ProcessSamples(samples);
                    }
                }
                catch (Exception ex)
                {
                    Log.Collect.Error("MicCaptureDirectSound.AudioTimerTickHandler failed: " + ex);
                    // A read failure tears the device down. Running becomes false and later ticks
                    // return early until Start is called again.
                    Destroy();
                }
            }
        }

        private void Destroy()
        {
            Stop();
            // Stop returns early once Running is false, so the mutual calls between Stop and
            // Destroy end after one round.
            _created = false;

            lock (_syncRoot)
            {
                // Disposal happens under the lock, so a tick already reading finishes before the
                // buffer is disposed.
                DisposeUtils.Dispose(ref _audioTimer);
                DisposeUtils.Dispose(ref _audioBuffer);
                DisposeUtils.Dispose(ref _directSoundCapture);
                DisposeUtils.Dispose(ref _audioClockSystemClock);
            }
        }

        private void ProcessSamples(IList<short> samples)
        {
            // Determine peak and whether we found a trigger sample
            long peakVolume = 0;
            int triggerSample = -1;

            for (int i = 0; i < samples.Count; i++)
            {
                // Determine sample value
                var sampleValue = Math.Abs(Convert.ToInt32(samples[i]));
                if (sampleValue > peakVolume) peakVolume = sampleValue;

                // Test for trigger
                if (triggerSample < 0 && sampleValue > AudioTriggerLevel)
                {
                    // First trigger sample
                    triggerSample = i;
                    break; // slight optimization to not compute peak if not needed
                }
            }

            // Report new audio values
            AudioValueChanged(peakVolume/(double) MaxSampleVolume);

            // Don't bother analyzing if no audio detected
            if (peakVolume >= AudioTriggerLevel)
            {
                // Determine offset of first trigger from end
                var triggerOffset = Convert.ToInt32(samples.Count - 1 - triggerSample);

                // Determine trigger segment start time
                var startTime = (_lastSampleTime - (triggerOffset*SamplePeriodTicks));
                // Example: with 1051 samples and the first trigger at index 100, the offset is
                // 950, and 950 × 907 = 861,650 ticks, about 86 ms before _lastSampleTime.
                var startTimeSpan = TimeSpan.FromTicks(startTime);

                // AudioTriggered fires only on the transition. Later loud blocks raise nothing
                // while IsTriggered stays true.
                if (!IsTriggered)
                {
                    IsTriggered = true;

                    // Raise event
                    AudioTriggered(peakVolume/(double)MaxSampleVolume, startTimeSpan);
                }
            }
            else if (IsTriggered)
            {
                // This fires once, on the first block whose peak stays below the trigger level.
                AudioUnTriggered();
                IsTriggered = false;
            }

            // Raise event
            AudioDebugSamples(samples);
        }
    }
}
