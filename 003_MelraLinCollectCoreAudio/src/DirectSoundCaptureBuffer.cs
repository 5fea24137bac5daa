/*
 * Each member passes its arguments and results straight through to the wrapped buffer and adds no
 * checks, locking or state.
 */
using SharpDX.DirectSound;
using SharpDX.Mathematics.Interop;

namespace MelraLin.Collect.CoreAudio;

/// <summary>
/// DirectSound implementation of an audio capture buffer.
/// Adapts SharpDX.DirectSound.CaptureBuffer to <see cref="IAudioCaptureBuffer"/>.
/// </summary>
internal sealed class DirectSoundCaptureBuffer : IAudioCaptureBuffer
{
    private readonly CaptureBuffer _buffer;

    /// <summary>
    /// The wrapper never disposes the buffer, so ownership stays with whoever created it.
    /// </summary>
    public DirectSoundCaptureBuffer(CaptureBuffer buffer)
    {
        _buffer = buffer;
    }

    public bool Capturing => _buffer.Capturing;
    public int CurrentCapturePosition => _buffer.CurrentCapturePosition;
    public int CurrentRealPosition => _buffer.CurrentRealPosition;

    public void Start(bool looping) => _buffer.Start(looping);
    public void Stop() => _buffer.Stop();

    /// <summary>
    /// Exceptions from SharpDX are not caught here and reach the caller unchanged.
    /// </summary>
    public void Read(short[] data, int startIndex, int count, int bufferOffset, LockFlags flags) =>
        _buffer.Read(data, startIndex, count, bufferOffset, flags);
}
