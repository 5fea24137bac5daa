/*
 * Monitors a DirectSound microphone with the same scheme as AudioDeviceModel, but without the
 * device-model base or a wrapped device. SetDevice creates a two-second, 44100-byte capture buffer
 * for mono 16-bit audio at 11025 samples per second and sets DeviceIsReady. Start begins looping
 * capture and a 100 ms timer, and each tick reads the bytes added since _lastReadPos and hands
 * them to ProcessSamples. That method raises AudioValueChanged on every tick, AudioTriggered once
 * when the level is reached, and AudioUnTriggered when a later batch stays below it. Unlike
 * AudioDeviceModel, a failed SetDevice throws.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.DirectX.DirectSound;
using DirectShowLib;
using Sanford.Multimedia.Timers;
using MelraLin.Utils;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads.Synchronizer;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Collect.Audio
{
    public class MicMonitor
    {
        #region Private Variables

        private Synchronizer _synchronizer;
        private CaptureBuffer _audioBuffer;
        private int _audioBufferSize;
        private const double SAMPLE_PERIOD_MILLISECONDS = 0.09070294784580499; //samples periodicity in milliseconds
        /// <summary>
        /// 907 ticks of 100 ns is one sample period at 11025 Hz, rounded.
        /// </summary>
        private const long SAMPLE_PERIOD_TICKS = 907; //samples periodicity in 100 ns ticks.
        private const int SAMPLE_RATE = 11025; //audio samples per second
        private const int BUFFER_SAMPLE_COUNT = 22050;  //number of samples for 2 second buffer read, calculate by multiplying seconds of audio by Sample rate
        private const int AUDIO_READ_BUFFER_PERIOD = 100;  //milliseconds between each buffer read
        private IReferenceClock _audioClock;
        private Timer _audioTimer;
        private bool _disposed = false;
        /// <summary>
        /// Byte position where the next buffer read starts; it advances to the capture position
        /// after each read.
        /// </summary>
        private int _lastReadPos;
        private long _lastSampleTime;
        private bool _running;

        #endregion

        public MicMonitor(int audioTriggerLevel, int defaultTriggerValue)
        {
            _synchronizer = new Synchronizer();
            // Init creates the clock and timer through the synchronizer that later serves as the
            // timer's SynchronizingObject.
            _synchronizer.Invoke(new Action(this.Init), null);

            int value = audioTriggerLevel;
            // Trigger levels outside the 16-bit magnitude range 0..32767 fall back to
            // defaultTriggerValue.
            if(value < 0 || value > 32767)
            {
                value = defaultTriggerValue;
            }
            this.AudioTriggerLevel = value;
        }
        #region IAudioDeviceModel Members

        /// <summary>
        /// Set true only after SetDevice has built a capture buffer; Start checks it.
        /// </summary>
        public bool DeviceIsReady { get; private set; }

        /// <summary>
        /// The setter does no range check, unlike the constructor.
        /// </summary>
        public int AudioTriggerLevel { get; set; }

        public bool IsTriggered { get; private set; }

        /// <summary>
        /// Stop first clears _running so late ticks exit before the timer and buffer go away.
        /// </summary>
        public void Dispose()
        {
            this.Stop();

            if (_audioBuffer != null)
            {
                _audioBuffer.Dispose();
            }
            DisposeUtils.Dispose<Timer>(ref _audioTimer);
            DisposeUtils.Dispose<Synchronizer>(ref _synchronizer);
            Marshal.ReleaseComObject(_audioClock);
            _disposed = true;

        }
        /// <summary>
        /// Starts as an empty lambda, so raising the event needs no null check; the accessors lock
        /// the instance.
        /// </summary>
        private AudioEventDelegate AudioEventEvent = (sender, type, values) => { };
        public event AudioEventDelegate AudioEvent
        {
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

        /// <summary>
        /// Stops capture if it is running and clears DeviceIsReady before building a new buffer. On
        /// failure it logs and throws a new exception with the same text, without the original as
        /// inner exception; DeviceIsReady then stays false.
        /// </summary>
        public void SetDevice(DeviceInformation audioDevice)
        {
            try
            {
                if(_running)
                {
                    this.Stop();
                }
                this.DeviceIsReady = false;
                Capture audioDevice1 = new Capture(audioDevice.DriverGuid);
                WaveFormat audioFormat = new WaveFormat();
                audioFormat.BitsPerSample = 16;
                audioFormat.SamplesPerSecond = SAMPLE_RATE;
                audioFormat.Channels = 1;
                // One channel of 16 bits gives BlockAlign 2 and 22050 average bytes per second.
                audioFormat.BlockAlign = ((short) ((audioFormat.Channels * audioFormat.BitsPerSample) / 8));
                audioFormat.AverageBytesPerSecond = audioFormat.BlockAlign * audioFormat.SamplesPerSecond;
                audioFormat.FormatTag = WaveFormatTag.Pcm;
                CaptureBufferDescription audioBdesc = new CaptureBufferDescription();
                audioBdesc.Format = audioFormat;
                // 22050 samples * 2 bytes = 44100 bytes, kept in _audioBufferSize for wrap
                // handling.
                audioBdesc.BufferBytes = (BUFFER_SAMPLE_COUNT * audioFormat.BlockAlign);

                this._audioBufferSize = audioBdesc.BufferBytes;

                this._audioBuffer = new CaptureBuffer(audioBdesc, audioDevice1);

                this.DeviceIsReady = true;

            }
            catch (Exception)
            {
                Log.Collect.Debug("Could not create buffer for audio input. Make sure the sound card is properly installed and has an audio input channel.\nAuto-trigger on impact won't work until this issue is fixed");
                throw new Exception("Could not create buffer for audio input. Make sure the sound card is properly installed and has an audio input channel.\nAuto-trigger on impact won't work until this issue is fixed");
            }
        }

        public void Start()
        {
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
              
                // The start capture position is stored so the first tick skips anything captured
                // before Start; _running is set only after the timer has started.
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
                Log.Collect.Debug(msg);
                throw ex;
            }
        }

        public void Stop()
        {
            if(!this._running)
            {
                return;
            }
            // The timer keeps firing after Stop; the handler's _running check makes those ticks do
            // nothing.
            this._running = false;
            if (this._audioBuffer != null && this._audioBuffer.Capturing)
            {
                this._audioBuffer.Stop();
            }
        }
        #endregion

        #region Private methods
        private void Init()
        {
            
            this._audioClock = new SystemClock() as IReferenceClock;

            if (_audioClock == null)
            {
                throw new SystemException("SystemClock not available");
            }

            _audioTimer = new Timer();
            _audioTimer.Resolution = 0;
            // Periodic 100 ms ticks at the finest resolution drive every buffer read.
            _audioTimer.Period = AUDIO_READ_BUFFER_PERIOD;
            _audioTimer.Mode = TimerMode.Periodic;
            _audioTimer.Tick += new EventHandler(AudioTimerTickHandler);
            _audioTimer.SynchronizingObject = _synchronizer;
        }

        private void AudioTimerTickHandler(object sender, EventArgs e)
        {
            // Ticks outside Start..Stop return without touching the buffer.
            if (!this._running)
            {
                return;
            }
            //get time
            this._audioClock.GetTime(out this._lastSampleTime);

            //mark sample time
            this._lastSampleTime = this._lastSampleTime;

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
                numBytes = capPos - this._lastReadPos;
            }
            else
            {
                // Wrap case: with 44100 bytes, _lastReadPos 44000 and capPos 500, this gives 100 +
                // 500 = 600 bytes, or 300 samples.
                numBytes = (this._audioBufferSize - this._lastReadPos) + capPos;
            }

            //determine number of samples read (bytes read / (bits per sample / bytes per sample))
            int bytesPerSample = this._audioBuffer.Format.BitsPerSample / 8;
            numSamples = numBytes / bytesPerSample;

            //read samples in audio buffer
            if (numSamples > 0)
            {
                // Reads as shorts from the previous position, then moves _lastReadPos to capPos so
                // no bytes are read twice or skipped.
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
                // The value is widened to int before Abs, so -32768 maps to 32768.
                long absVal = Math.Abs(Convert.ToInt32(samples.GetValue(i)));
                
                if (absVal > maxDetected)
                {
                    maxDetected = absVal;
                }
                // Stops at the first sample strictly above the level, which also ends the peak
                // search there.
                if (absVal > this.AudioTriggerLevel)
                {
                    triggerSampleIndex = i;
                    break;
                }
            }
            this.AudioEventEvent(this, AudioEventType.AudioValueChanged, maxDetected);
            // A peak exactly equal to the level also takes this branch, with triggerSampleIndex
            // -1.
            if (maxDetected >= this.AudioTriggerLevel)
            {
                //not previously triggered
                int numberOfSamplesPast = (samples.GetLength(0) - 1) - triggerSampleIndex;
                // The samples after the trigger are counted back from the clock reading: e.g. 500
                // samples, trigger at index 99, gives 400 * 907 = 362800 ticks, or 36.28 ms,
                // earlier.
                long triggerTicks = _lastSampleTime - numberOfSamplesPast * SAMPLE_PERIOD_TICKS;
                TimeSpan TriggerTimeSpan = TimeSpan.FromTicks(triggerTicks);
                

                // AudioTriggered fires only on the rising edge; later loud batches keep
                // IsTriggered set without raising it again.
                if (!this.IsTriggered)
                {
                    this.IsTriggered = true;
                    this.AudioEventEvent(this, AudioEventType.AudioTriggered, TriggerTimeSpan);
                }
            }
            else
            {
                //previously triggered, not triggered anymore
                if (this.IsTriggered && this.AudioEventEvent != null)
                {
                    // Raised once when a batch falls below the level after a trigger, before the
                    // flag is cleared.
                    this.AudioEventEvent(this, AudioEventType.AudioUnTriggered, null);
                    this.IsTriggered = false;
                }
            }

            return;
        }
        #endregion
    
    }
}
