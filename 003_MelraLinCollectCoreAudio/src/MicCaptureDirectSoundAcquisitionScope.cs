/*
 * Turns the ticks of a precision timer into reads of newly captured PCM samples from a looping
 * DirectSound capture ring buffer, and hands each batch with a timestamp to a callback. The
 * constructor starts the buffer and the timer, then subscribes to the ticks. On each tick, under a
 * lock shared with Dispose, the handler measures the bytes written since the last read position
 * and copies them into a pooled array. It then calls the callback outside the lock. The first tick
 * only records the read position. On a capture error, or when the buffer has stopped capturing, it
 * schedules StopItself, which disposes the scope and then notifies the owner.
 */
using System;
using System.Buffers;
using System.Reactive.Concurrency;
using System.Threading;
using System.Reactive.Linq;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using SharpDX;
using SharpDX.DirectSound;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.CoreAudio;

/// <summary>
/// Manages an active microphone capture using DirectSound.
/// </summary>
internal sealed class MicCaptureDirectSoundAcquisitionScope : IDisposable
{
    private readonly IAudioCaptureBuffer _audioBuffer;
    /// <summary>
    /// Ring size in bytes, used to compute wrapped distances and as the modulus for the read
    /// offset.
    /// </summary>
    private readonly int _audioBufferSize;
    private readonly IPrecisionTimerObs _audioTimer;
    /// <summary>
    /// Invoked only after a stop the scope triggered itself, not after an external Dispose.
    /// </summary>
    private readonly Action<MicCaptureDirectSoundAcquisitionScope>? _onStoppedItself;
    /// <summary>
    /// When null, StopItself is queued on the thread pool instead.
    /// </summary>
    private readonly IScheduler? _stopScheduler;
    private readonly AudioSamplesCallback _processSamplesCallback;
    private readonly SampleConfig _sampleConfig;

    private readonly IPrecisionClockFactory _clockFactory;
    private readonly IDisposable _tickSub;

    /// <summary>
    /// Guards the clock, the read position, the first-tick flag and buffer reads against a
    /// concurrent Dispose.
    /// </summary>
    private readonly System.Threading.Lock _syncLock = new();
    /// <summary>
    /// Created lazily on the first tick that gets past the disposed check, and disposed under the
    /// lock.
    /// </summary>
    private IPrecisionClock? _clock;
    /// <summary>
    /// Volatile so the tick thread can see the flag for its early exit without taking the lock.
    /// </summary>
    private volatile bool _isDisposed;
    private bool _isFirstTick = true;
    /// <summary>
    /// Byte offset in the ring where the next read starts, kept below _audioBufferSize by the
    /// modulo after each read.
    /// </summary>
    private int _lastReadPos;
    private TimeSpan _lastSampleTime;

    /// <summary>
    /// Initializes a new instance and starts audio capture.
    /// </summary>
    public MicCaptureDirectSoundAcquisitionScope(
        IPrecisionClockFactory clockFactory,
        IAudioCaptureBuffer audioBuffer,
        IPrecisionTimerObs audioTimer,
        int audioBufferSize,
        SampleConfig sampleConfig,
        AudioSamplesCallback processSamplesCallback,
        Action<MicCaptureDirectSoundAcquisitionScope>? onStoppedItself,
        IScheduler? stopScheduler = null)
    {
        _audioBuffer = audioBuffer ?? throw new ArgumentNullException(nameof(audioBuffer));
        _audioTimer = audioTimer ?? throw new ArgumentNullException(nameof(audioTimer));
        _audioBufferSize = audioBufferSize;
        _sampleConfig = sampleConfig;
        _onStoppedItself = onStoppedItself;
        _stopScheduler = stopScheduler;
        _processSamplesCallback = processSamplesCallback ?? throw new ArgumentNullException(nameof(processSamplesCallback));
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));

        // Start audio capture with looping enabled
        _audioBuffer.Start(looping: true);
        _audioTimer.Start();

        // Subscribing last means every field is assigned before the first handler call.
        _tickSub = _audioTimer.TickObs.Subscribe(_ => AudioTimerTickHandler());
    }

    /// <summary>
    /// Stops the capture and releases all resources.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        // Unsubscribe and stop timer first (outside lock to prevent deadlock)
        try
        {
            // A tick already past the double-check finishes its read before Dispose can take the
            // lock below.
            _tickSub.Dispose();
            _audioTimer.Stop();
        }
        catch (Exception ex)
        {
            Log.Collect.Warn(ex, "Error stopping audio timer during dispose");
        }

        // Now acquire lock and clean up audio resources
        lock (_syncLock)
        {
            try
            {
                if (_audioBuffer.Capturing)
                {
                    _audioBuffer.Stop();
                }
            }
            catch
            {
                // Ignore errors during stop
            }

            _clock?.Dispose();
            _clock = null;
        }
    }

    private void AudioTimerTickHandler()
    {
        if (_isDisposed)
        {
            return; // Don't log or do anything if we're disposing
        }

        // Declared outside the lock so the finally block can return the array and schedule the
        // stop.
        short[]? rentedBuffer = null;
        bool shouldStop = false;
        bool shouldProcessSamples = false;
        int? samplesCount = null;
        TimeSpan timestamp = default;

        try
        {
            lock (_syncLock)
            {
                if (_isDisposed)
                {
                    return; // Double-check inside lock
                }

                if (_clock == null)
                {
                    _clock = _clockFactory.CreateClock(true);
                }

                _lastSampleTime = _clock.GetTimeSpan();

                try
                {
                    // Check if audio buffer is still capturing
                    if (!_audioBuffer.Capturing)
                    {
                        Log.Collect.Warn("Audio buffer is no longer capturing, stopping audio processing");
                        shouldStop = true;
                        return;
                    }

                    var capturePosition = _audioBuffer.CurrentCapturePosition;
                    var readPosition = _audioBuffer.CurrentRealPosition;

                    // Example of a wrapped case: size 8000, read 7000, capture 1000 gives 8000 -
                    // 7000 + 1000 = 2000 bytes.
                    var margigBytes = capturePosition >= readPosition
                        ? capturePosition - readPosition
                        : _audioBufferSize - readPosition + capturePosition; // capture position has wrapped around
                        
                    // The result is in seconds: bytes divided by bytes per sample, then by sample
                    // rate, so 3200 bytes at 2 bytes per sample and 16000 Hz gives 0.1.
                    var marginMs = ((double)margigBytes / _sampleConfig.BytesPerSample / _sampleConfig.SampleRate);

                    // Timestamp is the current clock time minus the duration of the data between read and capture position
                    timestamp = _lastSampleTime - TimeSpan.FromSeconds(marginMs);

                    // Data already in the ring when the first tick runs is skipped, and no
                    // callback is made.
                    if (_isFirstTick)
                    {
                        _isFirstTick = false;
                        _lastReadPos = readPosition;
                        return;
                    }

                    int availableBytes;
                    // Equal positions give 0 bytes. Wrapped example: size 8000, last 7600, read
                    // 400 gives 400 + 400 = 800.
                    if (readPosition >= _lastReadPos)
                    {
                        availableBytes = readPosition - _lastReadPos;
                    }
                    else
                    {
                        // wrapped around
                        availableBytes = (_audioBufferSize - _lastReadPos) + readPosition;
                    }

                    // The positions are resynchronised and this tick produces no samples.
                    if (availableBytes < 0 || availableBytes > _audioBufferSize)
                    {
                        Log.Collect.Warn($"Invalid available bytes: {availableBytes}, resetting read position");
                        _lastReadPos = readPosition;
                        return;
                    }

                    // Integer division drops a trailing partial sample, and because the offset
                    // only advances by whole samples, those bytes are read on a later tick.
                    samplesCount = availableBytes / _sampleConfig.BytesPerSample;

                    if (samplesCount > 0)
                    {
                        // The rented array may be longer than requested, so only the first
                        // samplesCount elements are valid.
                        rentedBuffer = ArrayPool<short>.Shared.Rent(samplesCount.Value + 1);
                        _audioBuffer.Read(rentedBuffer, 0, samplesCount.Value, bufferOffset: _lastReadPos, flags: LockFlags.None);

                        int bytesRead = samplesCount.Value * _sampleConfig.BytesPerSample;
                        // Example: (7600 + 800) % 8000 = 400.
                        _lastReadPos = (_lastReadPos + bytesRead) % _audioBufferSize;

                        shouldProcessSamples = true;
                    }
                }
                catch (SharpDXException directSoundEx)
                {
                    // A device that has gone away is logged as a warning and any other DirectSound
                    // failure as an error; both stop the capture.
                    if (DirectSoundErrors.IsDeviceGone(directSoundEx.HResult))
                    {
                        Log.Collect.Warn(directSoundEx, $"DirectSound capture device went away (HRESULT: 0x{directSoundEx.HResult:X8}), stopping audio capture");
                    }
                    else
                    {
                        Log.Collect.Error(directSoundEx, $"DirectSound exception (HRESULT: 0x{directSoundEx.HResult:X8}) in audio processing");
                    }
                    shouldStop = true;
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, "Failed");
                    shouldStop = true;
                }
            }

            // Process samples outside of lock
            if (shouldProcessSamples && rentedBuffer != null)
            {
                // Running the callback outside the lock keeps slow processing from blocking
                // Dispose. The span is valid only during the call, because the array is returned
                // in the finally block.
                try
                {
                    var samples = new ReadOnlySpan<short>(rentedBuffer, 0, samplesCount!.Value);
                    _processSamplesCallback(samples, timestamp);
                }
                catch (Exception callbackEx)
                {
                    Log.Collect.Error(callbackEx, "Error in sample processing callback");
                }
            }
        }
        finally
        {
            if (rentedBuffer != null)
            {
                ArrayPool<short>.Shared.Return(rentedBuffer);
            }

            if (shouldStop)
            {
                if (_stopScheduler == null)
                {
                    // Stopping on another thread keeps Dispose from disposing the subscription and
                    // stopping the timer from inside the tick being delivered.
                    ThreadPool.QueueUserWorkItem(_ => StopItself());
                }
                else
                {
                    _stopScheduler.Schedule(StopItself);
                }
            }
        }
    }

    private void StopItself()
    {
        // Dispose runs first, so the owner is notified only once the scope is fully stopped.
        Dispose();
        _onStoppedItself?.Invoke(this);
    }
}
