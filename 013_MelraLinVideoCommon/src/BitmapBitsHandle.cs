/*
 * Exposes the pixels of a locked Bitmap region as a SafeBuffer: the constructor locks the bits,
 * uses Scan0 as the handle and the GetBufferSize result as the buffer length, and ReleaseHandle
 * unlocks the bitmap.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using MelraLin.Video.Common.Extensions;

namespace MelraLin.Video.Common;

public sealed class BitmapBitsHandle: SafeBuffer
{
    private Bitmap? _bmp;

    public BitmapBitsHandle(Bitmap bmp, Rectangle rectangle, ImageLockMode mode, PixelFormat pixelFormat) : base(true)
    {
        _bmp = bmp;
        BitmapData = bmp.LockBits(rectangle, mode, pixelFormat);
        SetHandle(BitmapData.Scan0);
        Size = BitmapData.GetBufferSize();
        // important to initialize before dispose possible
        Initialize((ulong)Size);
    }

    public BitmapData? BitmapData { get; private set; }
    public uint Size { get; private set; }

    protected override bool ReleaseHandle()
    {
        if (BitmapData != null)
        {
            _bmp!.UnlockBits(BitmapData);
        }

        // Clearing both fields drops the bitmap reference once it has been unlocked.
        BitmapData = null;
        _bmp = null;

        return true;
    }
}
