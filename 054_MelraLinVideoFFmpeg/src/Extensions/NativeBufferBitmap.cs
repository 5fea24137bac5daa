/*
 * Wraps the locked pixel bits of a whole bitmap as a single native buffer, taking its size and
 * handle from the lock, and unlocks it on disposal.
 */
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Utility;
using System.Drawing;
using System.Drawing.Imaging;

namespace MelraLin.Video.FFmpeg.Extensions;

public sealed class NativeBufferBitmap : NativeBufferBase
{
    public BitmapBitsHandle BitmapData { get; }
    private bool _isDisposed;

    public NativeBufferBitmap(Bitmap bitmap, ImageLockMode imageLockMode = ImageLockMode.ReadWrite)
    {
        // Locks the full bitmap rectangle in the bitmap's own pixel format, so no conversion
        // happens during the lock.
        BitmapData = new BitmapBitsHandle(bitmap, new Rectangle(0, 0, bitmap.Size.Width, bitmap.Size.Height), imageLockMode, bitmap.PixelFormat);
        Size = (ulong)BitmapData.Size;
        Handle = BitmapData;
    }

    public override void Dispose()
    {
        // The lock is released first, and the base dispose runs in finally even if releasing the
        // lock throws. Setting the flag afterwards makes repeated calls return early.
        if (_isDisposed) return;
        try
        {
            BitmapData.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
