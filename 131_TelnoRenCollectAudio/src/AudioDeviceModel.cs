/*
 * Captures mono 16-bit audio at 11025 samples per second from a DirectSound capture device and
 * turns loud sounds into trigger events. SetDevice builds a two-second circular capture buffer.
 * Start begins looping capture and a 100 ms periodic timer, and each tick reads the bytes written
 * since _lastReadPos and passes them to ProcessSamples. ProcessSamples raises a Level event with
 * the batch peak. It raises a Trigger event, timestamped from the reference clock, on the first
 * batch that reaches AudioTriggerLevel, and a Reset event once a later batch stays below it.
 * _running gates the tick handler, and Start does nothing until SetDevice has succeeded.
 * Connectivity is taken from the IAudioDeviceModel assigned through AudioDevice.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.DirectX.DirectSound;
using DirectShowLib;
using Sanford.Multimedia.Timers;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Utilities.Threads.Synchronizer;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Collect.Audio
{
    public class AudioDeviceModel : DeviceModelBase, IAudioDeviceModel
    {
        #region Private Variables

        private readonly MicMonitorSettings _micMonitorSettings;
        private IAudioDeviceModel _device;
        private Synchronizer _synchronizer;
        private CaptureBuffer _audioBuffer;
        private int _audioTriggerLevel;
        private int _audioBufferSize;
        private const double SAMPLE_PERIOD_MILLISECONDS = 0.09070294784580499; //samples periodicity in milliseconds
        /// <summary>
        /// 1/11025 s is about 90.70 microseconds, which rounds to 907 ticks of 100 ns;
        /// ProcessSamples multiplies it by a sample count to step back from the clock reading.
        /// </summary>
        private const long SAMPLE_PERIOD_TICKS = 907; //samples periodicity in 100 ns ticks.
        private const int SAMPLE_RATE = 11025; //audio samples per second
        /// <summary>
        /// At 2 bytes per mono 16-bit sample this becomes a 44100-byte circular buffer in
        /// SetDevice.
        /// </summary>
        private const int BUFFER_SAMPLE_COUNT = 22050;  //number of samples for 2 second buffer read, calculate by multiplying seconds of audio by Sample rate
        private const int AUDIO_READ_BUFFER_PERIOD = 100;  //milliseconds between each buffer read
        private IReferenceClock _audioClock;
        private Timer _audioTimer;
        private bool _disposed = false;
        /// <summary>
        /// Byte offset in the capture buffer where the next read begins; set from the capture
        /// position in Start and after every read.
        /// </summary>
        private int _lastReadPos;
        /// <summary>
        /// Reference-clock reading in 100 ns units taken at the start of each tick and treated as
        /// the time of the newest sample read in that tick.
        /// </summary>
        private long _lastSampleTime;
        /// <summary>
        /// Gates the tick handler: true only between a successful Start and the next Stop.
        /// </summary>
        private bool _running;

        #endregion

        #region Constructors 

        public AudioDeviceModel(
            MicMonitorSettings micMonitorSettings,
            int audioTriggerLevel,
            int defaultTriggerValue
            )
        {
            _micMonitorSettings = micMonitorSettings;
            this._synchronizer = new Synchronizer();
            // Init runs through the same synchronizer that it then assigns as the timer's
            // SynchronizingObject.
            this._synchronizer.Invoke(new Action(this.Init), null);

            int value = audioTriggerLevel;
            // 32767 is the largest magnitude a signed 16-bit sample can reach, so levels outside
            // 0..32767 are replaced by the default, e.g. 40000 becomes defaultTriggerValue; the
            // default itself is not range-checked.
            if(value < 0 || value > 32767)
            {
                value = defaultTriggerValue;
            }
            this.AudioTriggerLevel = value;
        }
        #endregion

        #region IAudioDeviceModel Members

        /// <summary>
        /// Latched true on the first batch that reaches the level and cleared only when a later
        /// batch stays below it, so each loud sound yields one Trigger and one Reset.
        /// </summary>
        public bool IsTriggered { get; private set; }

        void IAudioDeviceModel.SetDevice(DeviceInformation audioDevice)
        {
            this.SetDevice(audioDevice);
        }
        public  DeviceInformation AudioDeviceInformation { get; set; }
          #endregion

        #region Private methods
        private void Init()
        {

            
            this._audioClock = new SystemClock() as IReferenceClock;

            // If the DirectShow SystemClock object does not expose IReferenceClock, the 'as' cast
            // yields null and Init throws.
            if (_audioClock == null)
            {
                throw new SystemException("SystemClock not available");
            }

            _audioTimer = new Timer();
            // Resolution 0 requests the finest timer resolution; the timer then fires every 100 ms
            // until stopped.
            this._audioTimer.Resolution = 0;
            this._audioTimer.Period = AUDIO_READ_BUFFER_PERIOD;
            this._audioTimer.Mode = TimerMode.Periodic;
            this._audioTimer.Tick += new EventHandler(AudioTimerTickHandler);
            // Tick is delivered through the synchronizer rather than raised directly on the
            // timer's callback thread.
            this._audioTimer.SynchronizingObject = this._synchronizer;
        }

        private void AudioTimerTickHandler(object sender, EventArgs e)
        {
            // Stop clears _running but does not stop the timer, so ticks arriving after Stop end
            // here.
            if (!_running)
            {
                return;
            }
            //get time
            this._audioClock.GetTime(out this._lastSampleTime);

            //mark sample time
            this._lastSampleTime = this._lastSampleTime;

            // The clock was read before the capture position, so the reading stands for the time
            // of the last sample in this batch.
            int playPos;
            int capPos;
            int numBytes;
            int numSamples;
            Array samples;
            //read Audio buffer from last read position to _audioBuffer current read position
            this._audioBuffer.GetCurrentPosition(out playPos, out capPos);

            //determine number of bytes written into audio buffer since last read
            if (capPos >= this._lastReadPos)
            {
                numBytes = capPos - _lastReadPos;
            }
            else
            {
                // The capture cursor has wrapped: e.g. with 44100 bytes, _lastReadPos 43000 and
                // capPos 1000, this gives 1100 + 1000 = 2100 bytes, or 1050 samples.
                numBytes = (this._audioBufferSize - this._lastReadPos) + capPos;
            }

            //determine number of samples read (bytes read / (bits per sample / bytes per sample))
            int bytesPerSample = this._audioBuffer.Format.BitsPerSample / 8;
            numSamples = numBytes / bytesPerSample;

            //read samples in audio buffer
            if (numSamples > 0)
            {
                // Reads numSamples shorts starting at the old position; moving _lastReadPos to
                // capPos makes the next tick continue exactly where this one ended.
                samples = this._audioBuffer.Read(this._lastReadPos, typeof(short), LockFlag.None, numSamples);

                //mark last read position
                this._lastReadPos = capPos;

                //process the raw samples 
                this.ProcessSamples(samples);
            }

        }

        //go through samples to find if the desired signal level (sound of club impact on ball) is there
        private void ProcessSamples(Array samples)
        {
            long maxDetected = 0;
            int triggerSampleIndex = -1;
            for (int i = 0; i < samples.GetLength(0); ++i)
            {
                // Converting to int before Math.Abs lets -32768 become 32768 instead of
                // overflowing a short.
                long absVal = Math.Abs(Convert.ToInt32(samples.GetValue(i)));

                if (absVal > maxDetected)
                {
                    maxDetected = absVal;
                }
                // The scan stops at the first sample strictly above the level, so maxDetected then
                // covers only the samples up to that index.
                if (absVal > this.AudioTriggerLevel)
                {
                    triggerSampleIndex = i;
                    break;
                }
            }

            // The delegate starts as an empty lambda and cannot be removed through the event, so
            // it can be invoked without a null check.
            this.AudioEventEvent(this, AudioEventType.Level, maxDetected);
            // The test is >= while the scan uses >; a peak exactly equal to the level enters here
            // with triggerSampleIndex still -1, which makes numberOfSamplesPast equal the full
            // sample count.
            if (maxDetected >= this.AudioTriggerLevel)
            {
                //not previously triggered
                int numberOfSamplesPast = (samples.GetLength(0) - 1) - triggerSampleIndex;
                // Example: 1050 samples with the trigger at index 49 gives 1000 samples past, so
                // 1000 * 907 = 907000 ticks, or 90.7 ms, before the clock reading.
                long triggerTicks = _lastSampleTime - numberOfSamplesPast * SAMPLE_PERIOD_TICKS;
                TimeSpan TriggerTimeSpan = TimeSpan.FromTicks(triggerTicks);


                if (!this.IsTriggered)
                {
                    this.IsTriggered = true;
                    this.AudioEventEvent(this, AudioEventType.Trigger, TriggerTimeSpan);
                }
            }
            else
            {
                //previously triggered, not triggered anymore
                if (this.IsTriggered && this.AudioEventEvent != null)
                {
                    // Reset is raised before IsTriggered is cleared, so handlers still see the
                    // triggered state.
                    this.AudioEventEvent(this, AudioEventType.Reset, null);
                    this.IsTriggered = false;
                }
            }

            return;
        }
        #endregion



        protected override bool RequiresConnectivityPolling
        {
            get { return true; }
        }

        public override DeviceType DeviceType
        {
            get { return DeviceType.Audio; }
        }

        #region IDisposable Members

        /// <summary>
        /// Stop runs first so _running is false before the buffer, timer and synchronizer are
        /// released; the clock is freed as a COM object.
        /// </summary>
        public override void Dispose()
        {
            this.Stop();

            if (this._audioBuffer != null)
            {
                this._audioBuffer.Dispose();
            }
            DisposeUtils.Dispose<Timer>(ref _audioTimer);
            DisposeUtils.Dispose<Synchronizer>(ref _synchronizer);
            Marshal.ReleaseComObject(this._audioClock);
            this._disposed = true;

        }

        #endregion

        #region DeviceModelBase overrides

        protected override bool TryEnable(bool doEnable)
        {
            // Reports success without touching capture; Start and Stop alone control it.
            return true;
        }

        protected override bool CheckConnectivity()
        {
            // Returns false while no AudioDevice has been assigned.
            return this.AudioDevice != null && this.AudioDevice.IsConnected;
        }

        #endregion

        public IAudioDeviceModel AudioDevice
        {
            get { return this._device; }
            // Acts only on a change; a non-null device updates connectivity, then rebuilds the
            // capture buffer from that device's AudioDeviceInformation. Setting null just clears
            // the reference.
            set
            {
                if (this._device != value)
                {
                    this._device = value;
                    if (this._device != null)
                    {
                        this.UpdateConnectivity();
                        SetDevice(this.AudioDevice.AudioDeviceInformation);
                    }
                }
            }
        }
        private AudioEventDelegate AudioEventEvent = (sender, type, values) => { };
        public event AudioEventDelegate AudioEvent
        {
            // The Synchronized attribute locks the instance while handlers are combined or
            // removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.AudioEventEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.AudioEventEvent -= value;
            }
        }

        public int AudioTriggerLevel
        {
            get { return _audioTriggerLevel; }
            set { _audioTriggerLevel = value; }
        }

        /// <summary>
        /// Stops any running capture, marks the device not ready, then builds a new format and
        /// buffer. Failures are logged and swallowed, leaving DeviceIsReady false so Start does
        /// nothing; the final log line runs in both cases.
        /// </summary>
        public void SetDevice(DeviceInformation audioDevice)
        {
            try
            {
                if (this._running)
                {
                    this.Stop();
                }

                this.DeviceIsReady = false;

                Capture device = new Capture(audioDevice.DriverGuid);

                WaveFormat wfmt = new WaveFormat();
                wfmt.BitsPerSample = 16;
                wfmt.SamplesPerSecond = SAMPLE_RATE;  //audio samples per second
                wfmt.Channels = 1;
                // Mono 16-bit: BlockAlign = 1 * 16 / 8 = 2 bytes, so AverageBytesPerSecond = 2 *
                // 11025 = 22050.
                wfmt.BlockAlign = Convert.ToInt16(wfmt.Channels * wfmt.BitsPerSample / 8);
                wfmt.AverageBytesPerSecond = wfmt.BlockAlign * wfmt.SamplesPerSecond;
                wfmt.FormatTag = WaveFormatTag.Pcm;
                CaptureBufferDescription wbdesc = new CaptureBufferDescription();
                wbdesc.Format = wfmt;
                // 22050 samples * 2 bytes = 44100 bytes, two seconds of audio; the size is kept
                // for the wrap arithmetic in the tick handler.
                wbdesc.BufferBytes = (BUFFER_SAMPLE_COUNT * wfmt.BlockAlign);  //number of samples for 2 second buffer read
                //calculate by multipling seconds of audio by Sample rate

                this._audioBufferSize = wbdesc.BufferBytes;

                this._audioBuffer = new CaptureBuffer(wbdesc, device);

                this.DeviceIsReady = true;
            }
            catch (Exception)
            {

                Log.Debug("Could not create buffer for audio input. Make sure the sound card is properly installed and has an audio input channel.\nAuto-trigger on impact won't work until this issue is fixed");
            }
            Log.Debug("Audio device set to: " + audioDevice.Description);

        }

        public bool DeviceIsReady { get; set; }

        public void Start()
        {
            // Start is a no-op until SetDevice succeeds, and again while already running.
            if (!this.DeviceIsReady)
            {
                return;
            }

            if(this._running)
            {
                return;
            }
            try
            {
                // Looping capture keeps the buffer circular. The capture position is read at once
                // so the first tick reads only audio captured after Start, and _running is set
                // last so a failure leaves ticks ignored.
                this._audioBuffer.Start(true);
                int startPlayPos;
                int startCapPos;
                this._audioBuffer.GetCurrentPosition(out startPlayPos, out startCapPos);
                this._lastReadPos = startCapPos;
                this._audioTimer.Start();
                this._running = true;
            }
            catch(Exception ex)
            {
                var msg = "Failed to start microphone: " + ex;
                Log.Debug(msg);
                // The failure is logged and then thrown again to the caller.
                throw ex;
            }
        }

        public void Stop()
        {
            if(!this._running)
            {
                return;
            }
            // Cleared first so any tick that fires while capture is stopping returns at once; the
            // buffer is stopped only if it is still capturing.
            this._running = false;
            if (this._audioBuffer != null && this._audioBuffer.Capturing)
            {
                this._audioBuffer.Stop();
            }
        }
    }
}
