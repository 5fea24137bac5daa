/*
 * Captures mono 16-bit audio at 11025 Hz from a DirectSound device and turns it into level and
 * trigger events. MicCaptureDirectSound owns two scopes. The open scope creates the capture buffer
 * and a multimedia timer once and keeps them. The acquisition scope starts both and, on each timer
 * tick, reads the bytes captured since the last tick and hands them to ProcessSamples.
 * ProcessSamples reports a peak level as a fraction of full scale. It raises a trigger edge whose
 * time is moved back to the first loud sample, and an un-trigger when a later batch stays quiet.
 * Stop ends acquisition only, so a later Start reuses the open scope; Dispose releases both
 * scopes.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32.Audio;
using MelraLin.Win32.Time;
using SharpDX.DirectSound;
using SharpDX.Multimedia;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.Synchronizer;
// ReSharper disable UnassignedGetOnlyAutoProperty
// ReSharper disable StringLiteralTypo
#pragma warning disable CS0067

namespace TelnoRen.Model.Audio;

public sealed class MicCaptureDirectSound : IDisposable
{
    /// <summary>
    /// Timer period between buffer reads. At 11025 Hz, 100 ms is about 1102 new samples per tick.
    /// </summary>
    private static readonly TimeSpan AudioReadBufferPeriod = 100.ms();
    private readonly IPrecisionClockFactory _clockFactory;

    /// <summary>
    /// 11025 Hz, one channel and 16 bits. Full scale is 32768, so a sample of short.MinValue maps
    /// to exactly 1.0.
    /// </summary>
    private readonly SampleConfig _config = new SampleConfig(
        11025,
        1,
        16,
        short.MaxValue + 1
    );

    private bool _disposed;
    private MicCaptureDirectSoundAcquisitionScope? _directSoundAcquisitionScope;
    private MicCaptureDirectSoundOpenScope? _openScope;
    private readonly Synchronizer _synchronizer = new("MicCaptureDirectSound");
    /// <summary>
    /// Serializes Start and Stop, so the acquisition scope is never replaced and disposed at the
    /// same time.
    /// </summary>
    private readonly object _syncRoot           = new();

    public MicCaptureDirectSound(AudioDevice audioDevice, IPrecisionClockFactory clockFactory)
    {
        AudioDevice   = audioDevice ?? throw new ArgumentNullException(nameof(audioDevice));
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
    }

    public AudioDevice AudioDevice { get; }

    public double AudioTriggerPercent { get; set; }
    public bool IsTriggered           { get; private set; }

    /// <summary>
    /// Converts the fraction to a raw sample threshold. For example, 0.25 × 32768 = 8192.
    /// </summary>
    private int AudioTriggerLevel => (int)(AudioTriggerPercent * _config.MaxSampleVolume);

    /// <summary>
    /// The flag is set first, so any later Open throws. The acquisition scope is disposed before
    /// the open scope because it uses the buffer and timer that the open scope owns.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _directSoundAcquisitionScope?.Dispose();
        _directSoundAcquisitionScope = null;
        _openScope?.Dispose();
        _openScope = null;
        _synchronizer.Dispose();
    }

    public event Action<IList<short>>? AudioDebugSamples;
    public event Action<double, TimeSpan>? AudioTriggered;
    public event Action AudioUnTriggered;

    public event Action<double>? AudioValueChanged;

    /// <summary>
    /// Open runs through the synchronizer and then any previous acquisition scope is replaced. Open
    /// logs creation failures without rethrowing, so after a failed Open _openScope stays null.
    /// Building the acquisition scope then throws, and that exception is logged and rethrown here.
    /// </summary>
    public void Start()
    {
        lock (_syncRoot)
        {
            _synchronizer.Invoke(new Action(Open), null);

            try
            {
                _directSoundAcquisitionScope?.Dispose();
                _directSoundAcquisitionScope =
                    new MicCaptureDirectSoundAcquisitionScope(
                        _clockFactory,
                        _openScope!.AudioBuffer,
                        _openScope.AudioTimer,
                        _openScope.AudioBufferSize,
                        _config,
                        ProcessSamples);
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Collect.Error(ex, "Failed to start microphone");
                throw;
            }
        }
    }

    /// <summary>
    /// Disposes only the acquisition scope. The open scope keeps the buffer and timer for the next
    /// Start.
    /// </summary>
    public void Stop()
    {
        lock (_syncRoot)
        {
            try
            {
                _directSoundAcquisitionScope?.Dispose();
                _directSoundAcquisitionScope = null;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Collect.Error(ex, "Failed to stop microphone");
                throw;
            }
        }
    }

    /// <summary>
    /// Throws if the object is disposed, and returns if the device is already open. Any failure
    /// while creating the open scope is logged and swallowed.
    /// </summary>
    private void Open()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(MicCaptureDirectSound), "Can not create, already disposed");
        }

        if (_openScope != null)
        {
            return;
        }

        try
        {
            _openScope = new MicCaptureDirectSoundOpenScope(AudioDevice, _config, AudioReadBufferPeriod);
        }
        catch (Exception ex)
        {
            var audioDeviceName = AudioDevice?.Name ?? "(null)";
            MotionCatalyst.Logging.Log.Collect.Error(ex, $"Failed for device '{audioDeviceName}'");
        }
    }

    /// <summary>
    /// Derived values for this configuration: BytesPerSample = 16 / 8 = 2 and BufferSampleCount =
    /// 11025 × 2 = 22050. SamplePeriodTicks = (1000 / 11025) × 10000 ≈ 907 ticks of 100 ns, about
    /// 90.7 µs per sample.
    /// </summary>
    public sealed record SampleConfig
    {
        public readonly int     SampleRate;
        public readonly int     Channels;
        public readonly int     BitsPerSample;
        public readonly int     MaxSampleVolume;
        public readonly int     BytesPerSample;
        public readonly int     BufferSampleCount;
        public readonly long    SamplePeriodTicks;
        
        public SampleConfig(int sampleRate, int channels, int bitsPerSample, int maxSampleVolume)
        {
            int bytesPerSample = bitsPerSample / 8;
            SampleRate        = sampleRate;
            Channels          = channels;
            BitsPerSample     = bitsPerSample;
            MaxSampleVolume   = maxSampleVolume;
            BytesPerSample    = bytesPerSample;
            BufferSampleCount = sampleRate * bytesPerSample;
            SamplePeriodTicks = (long)((1000.0 / sampleRate) * 10000.0);
        }
    }

    /// <summary>
    /// The scan stops at the first sample above the threshold. The reported peak is therefore the
    /// largest value up to that sample, not over the whole batch. For example, with 1103 samples
    /// and the first loud one at i = 100, rSamplePos = 1002, so the trigger time is about 1002 ×
    /// 907 ticks, roughly 90.9 ms, before lastSampleTime.
    /// </summary>
    private void ProcessSamples(IList<short> samples, TimeSpan lastSampleTime)
    {
        long   maxSampleValue = 0;
        var    indexZero      = -1;
        for (var i = 0; i < samples.Count; i++)
        {
            long absValue = Math.Abs(Convert.ToInt32(samples[i]));
            if (absValue > maxSampleValue)
            {
                maxSampleValue = absValue;
            }

            if (absValue > AudioTriggerLevel)
            {
                indexZero = i;
                break;
            }
        }

        AudioValueChanged?.Invoke((double)maxSampleValue / _config.MaxSampleVolume);

        if (maxSampleValue >= AudioTriggerLevel)
        {
            int    rSamplePos        = samples.Count - 1 - indexZero;
            var    audioTriggerTime  = lastSampleTime - TimeSpan.FromTicks(rSamplePos * _config.SamplePeriodTicks);

            // Edge-triggered: AudioTriggered fires only on the change from quiet to loud, and
            // AudioUnTriggered only on the change back.
            if (!IsTriggered)
            {
                IsTriggered = true;
                AudioTriggered?.Invoke((double)maxSampleValue / _config.MaxSampleVolume, audioTriggerTime);
            }
        }
        else if (IsTriggered)
        {
            AudioUnTriggered?.Invoke();
            IsTriggered = false;
        }

        AudioDebugSamples?.Invoke(samples);
    }
}

/// <summary>
/// Starts the looping capture buffer and the timer as soon as it is constructed. Each tick reads
/// the new samples and passes them to the callback, until Dispose.
/// </summary>
internal sealed class MicCaptureDirectSoundAcquisitionScope : IDisposable
{
    private readonly CaptureBuffer           _audioBuffer;
    private readonly int                     _audioBufferSize;
    private readonly IPrecisionTimerObs      _audioTimer;
    private readonly IPrecisionClockFactory  _clockFactory;
    private readonly IDisposable             _tickSub;
    private readonly Action<IList<short>, TimeSpan> _processSamplesCallback;
    private readonly MicCaptureDirectSound.SampleConfig    _sampleConfig;
    private          IPrecisionClock?        _clock;
    private          bool                    _isDisposed;
    private          int                     _lastReadPos;
    private          TimeSpan                _lastSampleTime;

    public MicCaptureDirectSoundAcquisitionScope(IPrecisionClockFactory clockFactory,
                                                 CaptureBuffer          audioBuffer,
                                                 IPrecisionTimerObs     audioTimer,
                                                 int                    audioBufferSize,
                                                 MicCaptureDirectSound.SampleConfig        sampleConfig,
                                                 Action<IList<short>, TimeSpan> processSamplesCallback)
    {
        _audioBuffer          = audioBuffer ?? throw new ArgumentNullException(nameof(audioBuffer));
        _audioTimer           = audioTimer  ?? throw new ArgumentNullException(nameof(audioTimer));
        _audioBufferSize      = audioBufferSize;
        _sampleConfig         = sampleConfig;
        _processSamplesCallback = processSamplesCallback ?? throw new ArgumentNullException(nameof(processSamplesCallback));
        _clockFactory         = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));

        // Starts the buffer with looping enabled, so DirectSound writes around the circular buffer
        // and the read position has to wrap.
        _audioBuffer.Start(true);
        _audioTimer.Start();
        _tickSub = _audioTimer.TickObs.Subscribe(_ =>
        {
            AudioTimerTickHandler();
        });
    }

    /// <summary>
    /// Unsubscribes before stopping the timer, so no tick handler runs during teardown. Errors from
    /// stopping the buffer are ignored, so the clock is still released.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _tickSub.Dispose();

            _audioTimer.Stop();

            try
            {
                if (_audioBuffer.Capturing)
                {
                    _audioBuffer.Stop();
                }
            }
            catch
            {
            }

            ((IDisposable?)_clock)?.Dispose();
            _clock = null;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void AudioTimerTickHandler()
    {
        // The clock is created on the first tick and reused after that.
        if (_clock == null)
        {
            _clock = _clockFactory.CreateClock(true);
        }

        // The timestamp is taken before the capture position is read, and it stands for the newest
        // sample in this batch.
        _lastSampleTime = _clock.GetTimeSpan();

        try
        {
            int currentPos = _audioBuffer.CurrentCapturePosition;

            int availableBufferSize;
            // Handles wrap-around. For example, with a 44100-byte buffer, _lastReadPos = 44000 and
            // currentPos = 200 give 44100 − 44000 + 200 = 300 bytes, which is 150 samples.
            if (currentPos >= _lastReadPos)
            {
                availableBufferSize = currentPos - _lastReadPos;
            }
            else
            {
                availableBufferSize = _audioBufferSize - _lastReadPos + currentPos;
            }

            int sampleCount = availableBufferSize / _sampleConfig.BytesPerSample;

            if (sampleCount > 0)
            {
                // The array has one more slot than was read. That last slot stays zero and is
                // included in samples.Count when the batch is processed.
                var samples = new short[sampleCount + 1];
                _audioBuffer.Read(samples, 0, sampleCount, _lastReadPos, LockFlags.None);
                _lastReadPos = currentPos;

                _processSamplesCallback(samples, _lastSampleTime);
            }
        }
        catch (Exception e)
        {
            MotionCatalyst.Logging.Log.Collect.Error(e, "Failed");
            Dispose();
        }
    }
}

/// <summary>
/// Creates the timer, resolves the DirectSound device, and builds the capture object and buffer.
/// These stay alive for repeated Start and Stop cycles.
/// </summary>
internal sealed class MicCaptureDirectSoundOpenScope : IDisposable
{
    private CaptureBuffer? _audioBuffer;
    private PrecisionTimerMultimedia? _audioTimer;
    private DirectSoundCapture? _directSoundCapture;

    public MicCaptureDirectSoundOpenScope(AudioDevice audioDevice, MicCaptureDirectSound.SampleConfig sampleConfig, TimeSpan audioReadBufferPeriod)
    {
        if (audioDevice is null)
        {
            throw new ArgumentNullException(nameof(audioDevice));
        }

        _audioTimer = new PrecisionTimerMultimedia
        {
            Period = audioReadBufferPeriod
        };

        DeviceInformation? directSoundDeviceInfo = audioDevice.GetDirectSoundDeviceInformation();

        // A device with no DirectSound information cannot be opened. The NotSupportedException
        // carries the device name.
        if (directSoundDeviceInfo == null)
        {
            string audioDeviceName = audioDevice.Name;
            throw new NotSupportedException("Failed to create microphone device directsound filter")
                .AddData(audioDeviceName, nameof(audioDeviceName));
        }

        _directSoundCapture = new DirectSoundCapture(directSoundDeviceInfo.DriverGuid);

        // blockAlign = 1 × 16 / 8 = 2 bytes, and average bytes per second = 2 × 11025 = 22050.
        int blockAlign = (sampleConfig.Channels * sampleConfig.BitsPerSample) / 8;
        int averagBytesPerSecond = blockAlign * sampleConfig.SampleRate;
        WaveFormat? waveFormat = WaveFormat.CreateCustomFormat(
            WaveFormatEncoding.Pcm,
            sampleConfig.SampleRate,
            sampleConfig.Channels,
            averagBytesPerSecond,
            blockAlign,
            sampleConfig.BitsPerSample);

        // BufferBytes = 22050 × 2 = 44100, which is two seconds of audio at 22050 bytes per
        // second.
        var audioBufferDescription = new CaptureBufferDescription
        {
            Format = waveFormat, BufferBytes = sampleConfig.BufferSampleCount * waveFormat.BlockAlign
        };

        AudioBufferSize = audioBufferDescription.BufferBytes;
        _audioBuffer = new CaptureBuffer(_directSoundCapture, audioBufferDescription);
    }

    public CaptureBuffer AudioBuffer => _audioBuffer!;
    public int AudioBufferSize { get; }

    public IPrecisionTimerObs AudioTimer => _audioTimer!;

    /// <summary>
    /// The buffer is disposed before the DirectSoundCapture object that created it.
    /// </summary>
    public void Dispose()
    {
        _audioTimer?.Dispose();
        _audioTimer = null;
        _audioBuffer?.Dispose();
        _audioBuffer = null;
        _directSoundCapture?.Dispose();
        _directSoundCapture = null;
    }
}
