using Nito.Disposables;
using SharpDX;
using SharpDX.DirectSound;
using SharpDX.Multimedia;
using MelraLin.Collect.Core.Audio;
using MelraLin.Win32.Time;
using TelnoRen.Utilities.Time;
using System;

namespace MelraLin.Collect.CoreAudio;

/// <summary>
/// Represents an open microphone capture scope using DirectSound
/// </summary>
internal sealed class MicCaptureDirectSoundOpenScope : IDisposable
{
    private readonly CaptureBuffer _audioBuffer;
    private readonly PrecisionTimerMultimedia _audioTimer;

    private readonly DirectSoundCapture _directSoundCapture;

    public MicCaptureDirectSoundOpenScope(DeviceInformation deviceInformation, SampleConfig sampleConfig, TimeSpan audioReadBufferPeriod)
    {
        // Initialize the audio capture timer with period
        _audioTimer = new PrecisionTimerMultimedia()
        {
            Period = audioReadBufferPeriod
        };

        // Create DirectSound capture device
        _directSoundCapture = new DirectSoundCapture(deviceInformation.DriverGuid);

        // Set up the wave format for DirectSound
        int bytesPerBlock = (sampleConfig.Channels * sampleConfig.BitsPerSample) / 8;
        // For PCM this is bytes per frame times frames per second. Example: 2 channels × 16 bits /
        // 8 = 4 bytes per block, times 48000 = 192000 bytes per second.
        int avgBytesPerSec = bytesPerBlock * sampleConfig.SampleRate;

        // Create PCM WaveFormat
        WaveFormat waveFormat = WaveFormat.CreateCustomFormat(
            tag: WaveFormatEncoding.Pcm,
            sampleRate: sampleConfig.SampleRate,
            channels: sampleConfig.Channels,
            averageBytesPerSecond: avgBytesPerSec,
            blockAlign: bytesPerBlock,
            bitsPerSample: sampleConfig.BitsPerSample
        );

        // Create capture buffer description
        var captureBufferDescription = new CaptureBufferDescription
        {
            Format = waveFormat,
            BufferBytes = sampleConfig.BufferSampleCount * waveFormat.BlockAlign
        };

        // The buffer is BufferSampleCount blocks long; the acquisition scope wraps its read
        // positions at this byte size.
        AudioBufferSize = captureBufferDescription.BufferBytes;

        // Create the capture buffer
        _audioBuffer = new CaptureBuffer(_directSoundCapture, captureBufferDescription);
        // The wrapper lets the acquisition scope use the buffer through IAudioCaptureBuffer
        // without depending on the SharpDX type.
        AudioBuffer = new DirectSoundCaptureBuffer(_audioBuffer);
    }

    /// <summary>
    /// Gets the audio capture buffer
    /// </summary>
    public IAudioCaptureBuffer AudioBuffer { get; }

    /// <summary>
    /// Gets the audio buffer size in bytes
    /// </summary>
    public int AudioBufferSize { get; }

    /// <summary>
    /// Gets the audio timer
    /// </summary>
    public IPrecisionTimerObs AudioTimer => _audioTimer;

    /// <summary>
    /// Releases all resources used by this scope
    /// </summary>
    public void Dispose()
    {
        // The timer is disposed first so no tick touches the buffer while it is released; the
        // buffer goes before the device that created it.
        _audioTimer.Dispose();

        _audioBuffer.Dispose();
        _directSoundCapture.Dispose();
    }
}
