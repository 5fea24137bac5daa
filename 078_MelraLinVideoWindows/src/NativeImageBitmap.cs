/*
 * Presents a bitmap as a single-plane image backed by a NativeBufferBitmap. The constructor passes
 * the buffer a shared reference to the bitmap and reads the line size and image size from the
 * locked data. Dispose releases the buffer, which unlocks the bits, before disposing this image's
 * own bitmap reference.
 */
using System;
using System.Drawing.Imaging;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;

namespace MelraLin.Video.Windows;

public sealed class NativeImageBitmap : NativeImage
{
    private readonly Ref<System.Drawing.Bitmap> _bitmap;
    private readonly int _lineSize;
    private readonly NativeBufferBitmap _nativeBuffer;
    private bool _isDisposed;

    public NativeImageBitmap(
        Ref<System.Drawing.Bitmap> bitmap,
        ImageMediaType mediaType,
        ImageLockMode imageLockMode = ImageLockMode.ReadWrite)
    {
        MediaType = mediaType;
        _bitmap = bitmap;
        // The buffer disposes the reference it receives in ReleaseHandle, while this image
        // disposes _bitmap separately in Dispose.
        _nativeBuffer = new(_bitmap.Share(), imageLockMode);
        // Stride may exceed width times bytes per pixel: a 10-pixel 24bpp row needs 30 bytes but
        // has a 32-byte stride.
        _lineSize = _nativeBuffer.BitmapData.Stride;
        Size = _nativeBuffer.BitmapData.GetNativeImageSize();
    }

    public override ImageMediaType MediaType { get; }
    public override bool IsDisposed => _isDisposed;
    public override int Length => 1;
    public override NativeImageSize Size { get; }

    /// <summary>
    /// Dispose runs once: the buffer unlocks the bits, then the bitmap reference is dropped.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _nativeBuffer.Dispose();
            _bitmap.Dispose();
        }
        finally
        {
            // Set in finally so a throwing dispose is never retried on a later call.
            _isDisposed = true;
        }
    }

    public override NativeBuffer GetBuffer(int index)
    {
        // Indices 0 and 1 both pass and return the same buffer.
        if(index is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        return _nativeBuffer;
    }

    public override int GetLineSize(int index)
    {
        if (index is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        return _lineSize;
    }
}
