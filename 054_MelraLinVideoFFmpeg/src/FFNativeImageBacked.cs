/*
 * An FFNativeImage that also holds a separate backing buffer. Dispose releases the backing buffer
 * first and then the base class's plane buffers, even if the first step throws.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFmpeg;

public sealed class FFNativeImageBacked : FFNativeImage 
{
    private readonly NativeBuffer _backingBuffer;
    /// <summary>
    /// Tracks disposal separately from the base class's flag.
    /// </summary>
    private bool _isDisposed;

    internal FFNativeImageBacked(
        ImageMediaType mediaType,
        NativeBuffer backingBuffer,
        NativeBuffer[] buffers,
        int[] lineSizes,
        NativeImageSize size
        )
        : base(mediaType, buffers, lineSizes, size)
    {
        _backingBuffer = backingBuffer;
    }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _backingBuffer.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
} // EOC
