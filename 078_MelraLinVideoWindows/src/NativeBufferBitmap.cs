/*
 * Exposes a bitmap's locked pixel memory as a native buffer. The constructor locks the bits, uses
 * Scan0 as the handle and sizes the buffer from stride times height. ReleaseHandle unlocks those
 * same bits and disposes the bitmap reference the buffer was given.
 */
using System.Drawing;
using System.Drawing.Imaging;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Windows;

public sealed class NativeBufferBitmap : NativeBuffer
{
    private readonly Ref<Bitmap> _bmp;


    /// <summary>
    /// Locks the whole bitmap in its own pixel format.
    /// </summary>
    public NativeBufferBitmap(Ref<Bitmap> bitmap, ImageLockMode imageLockMode = ImageLockMode.ReadWrite)
        : this(bitmap, new Rectangle(0, 0, bitmap.Value.Size.Width, bitmap.Value.Size.Height), imageLockMode, bitmap.Value.PixelFormat)
    {
    }

    public NativeBufferBitmap(Ref<Bitmap> bmp, Rectangle rectangle, ImageLockMode mode, PixelFormat pixelFormat) : base(true)
    {
        _bmp = bmp;
        // Locking must come first because Scan0 and Stride exist only on the returned BitmapData.
        BitmapData = bmp.Value.LockBits(rectangle, mode, pixelFormat);
        SetHandle(BitmapData.Scan0);
        Size = (ulong)BitmapData.GetBufferSize();
    }

    public BitmapData BitmapData { get; private set; }

    protected override bool ReleaseHandle()
    {
        // Unlocks the bits locked in the constructor and drops this buffer's reference to the bitmap.
        _bmp.Value.UnlockBits(BitmapData);
        _bmp.Dispose();
        return true;
    }
}
