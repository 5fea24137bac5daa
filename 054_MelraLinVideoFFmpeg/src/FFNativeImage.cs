/*
 * Wraps a set of per-plane native buffers and their row strides as a NativeImage, with size and
 * media type fixed at construction. Dispose releases each buffer that is a SafeHandle; later calls
 * return at once.
 */
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFmpeg;

public class FFNativeImage  : NativeImage
{
    private readonly NativeBuffer[] _buffers;
    private readonly int[] _lineSizes;
    private bool _isDisposed;

    /// <summary>
    /// Copies the span into an array because callers may pass stack memory, such as the allocator's
    /// local stride block, which is gone once they return.
    /// </summary>
    internal FFNativeImage( ImageMediaType mediaType, NativeBuffer[] buffers, Span<int> lineSizes, NativeImageSize size )
    {
        // Counts only non-null slots, while GetBuffer indexes the raw array, which may be longer,
        // as with the allocator's four fixed slots.
        Length = buffers.Count(v => v != null);
        _buffers = buffers;
        _lineSizes = lineSizes.ToArray();
        MediaType = mediaType;
        Size = size;
    }

    internal FFNativeImage( ImageMediaType mediaType, NativeBuffer[] buffers, int[] lineSizes, NativeImageSize size )
    {
        Length = buffers.Count(v => v != null);
        _buffers = buffers;
        _lineSizes = lineSizes;
        MediaType = mediaType;
        Size = size;
    }

    public override NativeImageSize Size { get; }

    public override ImageMediaType MediaType { get; }

    public override bool IsDisposed => _isDisposed;

    public override int Length { get; }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            foreach (var buffer in _buffers)
            {
                (buffer as SafeHandle)?.Dispose();
            }
        }
        finally
        {
            // Set in finally so the image counts as disposed even if one buffer's Dispose throws.
            _isDisposed = true;
        }
    }

    public override NativeBuffer GetBuffer( int index )
    {
        return _buffers[index];
    }

    public override int GetLineSize( int index ) => _lineSizes[index];
} // EOC
