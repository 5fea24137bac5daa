/*
 * Presents a referenced bitmap as a one-plane native image by locking its bits through a buffer
 * wrapper and reporting that plane's stride and size. Disposal releases the lock and then the
 * bitmap reference.
 */
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace MelraLin.Video.FFmpeg.Extensions;

public sealed class NativeImageBitmap : NativeImageBase
{
    private readonly IRef<Bitmap> _bitmap;
    private readonly NativeBufferBitmap _nativeBufferBitmap;
    private bool _isDisposed;

    public NativeImageBitmap(IRef<Bitmap> bitmap, ImageLockMode imageLockMode = ImageLockMode.ReadWrite)
    {
        // A null reference is rejected before anything is locked.
        _bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));

        _nativeBufferBitmap = new NativeBufferBitmap(_bitmap.Value, imageLockMode);
        // Packed bitmap data has a single plane, so there is one buffer and one line size, the
        // stride of the locked rows.
        Buffers = new NativeBufferBase[] { _nativeBufferBitmap };
        LineSizes = new[] { _nativeBufferBitmap.BitmapData.BitmapData.Stride };
        Size = _nativeBufferBitmap.BitmapData.BitmapData.GetNativeImageSize();
    }

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // Unlocks the bits before the bitmap reference is released, since unlocking needs the
            // bitmap to still exist.
            _nativeBufferBitmap.Dispose();
            _bitmap.Dispose();
        }
        finally
        {
            // Marked disposed even if a release throws, so a later call does not retry either
            // step.
            _isDisposed = true;
        }
    }

    public override bool IsDisposed => _isDisposed;
}
