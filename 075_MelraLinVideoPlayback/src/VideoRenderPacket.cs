using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;

namespace MelraLin.Video.Playback;

/// <summary>
/// Represents a decoded video frame ready for rendering.
/// Implements IDisposable to ensure native resources are released after FrameRendered event.
/// </summary>
public readonly struct VideoRenderPacket : IDisposable
{
    /// <summary>
    /// The decoded frame.
    /// IVideoFrame is natively disposable - caller must Dispose() when done.
    /// </summary>
    public required Ref<IVideoFrame> Frame { get; init; }
    
    /// <summary>
    /// Previous raw frame for temporal effects.
    /// May be null.
    /// </summary>
    public Ref<NativeImage>? TemporalPrev { get; init; }
    
    /// <summary>
    /// Next raw frame for temporal effects.
    /// May be null.
    /// </summary>
    public Ref<NativeImage>? TemporalNext { get; init; }
    
    /// <summary>
    /// Index of the frame in the source video.
    /// </summary>
    public int SourceFrameIndex { get; init; }
    
    /// <summary>
    /// Field parity metadata from deinterlace.
    /// </summary>
    public int FieldParity { get; init; }
    
    /// <summary>
    /// True if this frame marks a seek/discontinuity boundary.
    /// </summary>
    public bool IsDiscontinuity { get; init; }
    
    /// <summary>
    /// Epoch the packet was decoded under.
    /// Used for seek-safety validation.
    /// </summary>
    public long SeekEpoch { get; init; }
    
    /// <summary>
    /// True if temporal adjacent images are available for this frame.
    /// </summary>
    public bool HasTemporalContext => TemporalPrev.HasValue || TemporalNext.HasValue;
    
    /// <summary>
    /// Releases all native resources owned by this packet.
    /// Must be called after FrameRendered event completes.
    /// </summary>
    public void Dispose()
    {
        // Frame is required, and disposing it releases this packet's reference; the temporal
        // images are optional and each holds its own reference.
        Frame.Dispose();
        // Disposing a packet twice would release its references twice, so each copy of this struct
        // must be disposed only once.
        TemporalPrev?.Dispose();
        TemporalNext?.Dispose();
    }
}
