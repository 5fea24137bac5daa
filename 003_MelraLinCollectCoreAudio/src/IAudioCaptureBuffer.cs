using SharpDX.DirectSound;

namespace MelraLin.Collect.CoreAudio;

/// <summary>
/// Abstraction for audio capture buffers.
/// </summary>
internal interface IAudioCaptureBuffer
{
    /// <summary>
    /// Gets whether the buffer is currently capturing
    /// </summary>
    bool Capturing { get; }

    /// <summary>
    /// Gets the current capture position in bytes
    /// </summary>
    int CurrentCapturePosition { get; }

    /// <summary>
    /// Gets the current real position in bytes
    /// </summary>
    int CurrentRealPosition { get; }

    /// <summary>
    /// Starts capturing audio
    /// </summary>
    /// <param name="looping">Whether to loop the capture</param>
    void Start(bool looping);

    /// <summary>
    /// Stops capturing audio
    /// </summary>
    void Stop();

    /// <summary>
    /// Reads audio data from the buffer
    /// </summary>
    /// <param name="data">Array to read into</param>
    /// <param name="startIndex">Start index in the array</param>
    /// <param name="count">Number of elements to read</param>
    /// <param name="bufferOffset">Offset in the buffer</param>
    /// <param name="flags">Lock flags</param>
    void Read(short[] data, int startIndex, int count, int bufferOffset, LockFlags flags);
}
