/*
 * Exposes a mapped Direct3D buffer as a single-plane NativeImage of tightly packed rows. The
 * constructor maps the buffer and checks that it holds width times element size times height
 * bytes. It then wraps the mapped pointer in a buffer view that keeps the mapping alive. Dispose
 * releases the view and then the mapping.
 */
using System;
using SharpDX.Direct3D11;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Ref;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace MelraLin.Video.Filtering;

public sealed class DxBufferNativeImage : NativeImage
{
    private bool _isDisposed;
    private readonly NativeBufferBufferMap _mappedBuffer;

    private readonly NativeBuffer _buffer;
    private readonly int _lineSize;

    public DxBufferNativeImage(ImageMediaType mediaType, DeviceContext deviceContext, Size imageSize, ImagePixelFormatEnum pixelFormat, Ref<Buffer> buffer)
    {
        MediaType = mediaType;
        // Rows carry no padding: a 1920-wide image of 4-byte elements gives a line size of 7680
        // bytes, and at height 1080 that is 8,294,400 bytes of data.
        _lineSize = imageSize.Width * pixelFormat.GetElementSize();
        var dataSize = (long)_lineSize * imageSize.Height;

        _mappedBuffer = new NativeBufferBufferMap(deviceContext, buffer);

        // The mapping is released before throwing, because a failed constructor leaves no object
        // whose Dispose could unmap it.
        if ((ulong)dataSize > _mappedBuffer.Size)
        {
            _mappedBuffer.Dispose();
            throw new ArgumentOutOfRangeException(nameof(buffer), $"Buffer holds {_mappedBuffer.Size} bytes, which is less than the {dataSize} bytes a {imageSize.Width} by {imageSize.Height} {pixelFormat} image needs");
        }

        _buffer = new NativeBufferHandleRef(_mappedBuffer.DangerousGetHandle(), (uint)dataSize, _mappedBuffer);
            
        Size = new NativeImageSize(imageSize, pixelFormat, 1);
    }

    public override NativeBuffer GetBuffer(int index)
    {
        // Only plane 0 exists, so any other index throws.
        ArgumentOutOfRangeException.ThrowIfNotEqual(index, 0, nameof(index));
        return _buffer;
    }

    public override int GetLineSize(int index)
    {
        ArgumentOutOfRangeException.ThrowIfNotEqual(index, 0, nameof(index));
        return _lineSize;
    }

    public override int Length => 1;

    public override void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _buffer.Dispose(); // This is really a no-op, but in case it ever isn't
            _mappedBuffer.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override NativeImageSize Size { get; }
    public override ImageMediaType MediaType { get; }
    public override bool IsDisposed => _isDisposed;
}
