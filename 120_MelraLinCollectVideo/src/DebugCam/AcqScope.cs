/*
 * Generates synthetic video frames on a timer and feeds them into a shared video buffer pool. The
 * constructor sizes the pool to the buffer duration and subscribes PushNewFrame to a precision
 * timer ticking at 1/desiredFps. Each tick reads the scope's clock, paints a pooled bitmap with a
 * solid colour whose hue cycles every 100 frames, and draws the timestamp and frame counter as
 * outlined text. It then wraps the bitmap as a VideoFrame and hands it to the pool. Dispose stops
 * the timer before releasing the text renderer, the bitmap pool and the pool reference, and the
 * HSL/RGB helpers supply the colours.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.Utilities;
using MelraLin.Video.Windows;
using Microsoft.Win32.SafeHandles;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using MotionCatalyst.Logging;
using Rational = MelraLin.Utils.Types.Rational;
using Size = MelraLin.Utils.Types.Size;
using Rectangle = System.Drawing.Rectangle;
using ImageFormat = MelraLin.Video.Core.ImageFormat;
using NativeImageSize = MelraLin.Video.Core.NativeImageSize;

namespace MelraLin.Collect.Video.DebugCam;

/// <inheritdoc />
public sealed class AcqScope : ICameraAcquisitionScope, IDisposable
{
    // The bitmaps are GDI 32bpp ARGB, whose bytes lie in memory as B, G, R, A: BGRA32 (the format GetImagingBitmapPixel maps to it).
    private const ImagePixelFormatEnum ImagePixelFormatEnum = MelraLin.Video.Core.ImagePixelFormatEnum.BGRA32;
    /// <summary>
    /// Native image allocator; in this class it is used only by CreateFromRawData.
    /// </summary>
    private readonly FFNativeImageAllocator _ffAllocator = new(null);
    /// <summary>
    /// Pool of reference-counted bitmaps keyed by (size, pixel format), so frames of one size reuse
    /// bitmaps; the factory maps the enum to a GDI pixel format.
    /// </summary>
    private readonly RefObjectPool<Bitmap, (Size size, ImagePixelFormatEnum format)> _bitmapPool = new(
        o => new Bitmap(
            o.size.Width,
            o.size.Height,
            o.format.GetImagingBitmapPixel()),
        null,
        false,
        null
    );

    /// <summary>
    /// A precision timer for generating frames
    /// </summary>
    private readonly IPrecisionTimerObs _frameGeneratorTimer;
        
    /// <summary>
    /// Source whose ImageSettingsTransforms are attached to every frame this scope builds.
    /// </summary>
    private readonly VideoSourceDebugCam _videoSource;


    /// <summary>
    /// This scope's reference on the buffer pool; it is released in Dispose.
    /// </summary>
    private readonly Ref<IVideoBufferPool> _videoBufferPool;
        
    /// <summary>
    /// Frame counter behind both the hue and the overlay text; PushNewFrame increments it once per
    /// generated frame.
    /// </summary>
    private int _imageCounter;

    /// <summary>
    ///     Creates a new acquisition scope
    /// </summary>
    public AcqScope(
        VideoSourceDebugCam videoSource,
        int desiredFps,
        Size imageSize,
        TimeSpan bufferDuration,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        Ref<IVideoBufferPool> videoBufferPool,
        bool startTimer = true
    )
    {
        // Only videoSource and clockFactory are checked here; the other arguments are used as
        // given.
        ArgumentNullException.ThrowIfNull(videoSource);
        ArgumentNullException.ThrowIfNull(clockFactory);

        _videoSource = videoSource;
        _imageSize = imageSize;
        _videoBufferPool = videoBufferPool;
        // Frame timestamps and overlay text both come from this clock.
        Clock = clockFactory.CreateClock(true);
            
        // At 30 fps this gives 1/30 s, about 33.3 ms; a desiredFps of 0 makes the quotient
        // infinite, and TimeSpan.FromSeconds throws OverflowException.
        var interval = TimeSpan.FromSeconds(1.0 / desiredFps);

        _frameGeneratorTimer = timerFactory.Create(interval);
        // The subscription is kept so Dispose can detach PushNewFrame from the timer.
        _timerSub = _frameGeneratorTimer.TickObs.Subscribe(PushNewFrame);
        _drawText = new DrawText(_imageSize);
        ((IVideoBufferPoolCopyingDurationSize)_videoBufferPool.Value).Resize(bufferDuration);
        _imageCounter = 0;
        // With startTimer false the timer stays stopped, and frames appear only when PushNewFrame
        // is called directly.
        if (startTimer)
        {
            _frameGeneratorTimer.Start();
        }
    }

    /// <inheritdoc />
    public IPrecisionClock Clock { get; }

    /// <summary>
    /// Stops the frame timer first, so no tick draws into what follows, then releases the text
    /// renderer, the pooled bitmaps (frames still buffered keep their own references) and this
    /// scope's reference on the buffer pool, which the streamer handed over at creation.
    /// </summary>
    public void Dispose()
    {
        // Later calls return at once, so each resource is released only once.
        if (_isDisposed)
        {
            return;
        }

        // The flag is set first, so ticks that check it afterwards return without drawing.
        _isDisposed = true;
        // Stopping, unsubscribing and then disposing the timer keeps new ticks from reaching
        // PushNewFrame while the drawing resources are released below.
        _frameGeneratorTimer.Stop();
        _timerSub.Dispose();
        _frameGeneratorTimer.Dispose();
        _drawText.Dispose();
        _bitmapPool.Dispose();
        _videoBufferPool.Dispose();
    }

    private bool _isDisposed;
    private readonly DrawText _drawText;
    private readonly Size _imageSize;

    private readonly IDisposable _timerSub;

    /// <summary>
    /// Borrows a pooled bitmap, fills it with the colour, draws the text, and wraps it with a
    /// cached media type into a frame that holds the bitmap reference.
    /// </summary>
    private VideoFrame Create(VideoSourceDebugCam videoSource, DrawText drawText, Size size, ImagePixelFormatEnum pixelFormat,
        Rational dar, ColorRGB color, TimeSpan time, string text)
    {
        var bitmap = _bitmapPool.GetObject((size, pixelFormat));

        // On any failure the bitmap reference is released and the exception is rethrown; on
        // success the reference passes into the returned frame.
        try
        {
            var rect = new Rectangle(0, 0, size.Width, size.Height);

            using var g = Graphics.FromImage(bitmap.Value);
            using var brush = new SolidBrush(color);
            g.FillRectangle(brush, rect);
                
            // The text is drawn after the fill so it lies on top of the background.
            drawText.DrawOutlinedText(g, text);

            var mediaType = ImageMediaType.Cache.CreateCached(
                new ImageFormat(pixelFormat),
                size,
                false,
                dar);

            // The same time is passed for both frame timestamps.
            return new VideoFrame(
                new NativeImageBitmap(bitmap, mediaType, ImageLockMode.ReadWrite).Own<NativeImage>(),
                time,
                time,
                videoSource.ImageSettingsTransforms);
        }
        catch (Exception)
        {
            bitmap.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Copies raw pixel bytes into a native image from the allocator: one block copy when the sizes
    /// match, otherwise a copy row by row.
    /// </summary>
    private unsafe VideoFrame CreateFromRawData(
        VideoSourceDebugCam videoSource,
        byte[] rawData,
        Size size,
        ImagePixelFormatEnum pixelFormat,
        TimeSpan time)
    {
        var mediaType = ImageMediaType.Cache.CreateCached(new ImageFormat(pixelFormat), size);
        var nativeSize = new NativeImageSize(size, pixelFormat);
        var nativeImage = this._ffAllocator.Alloc(mediaType, nativeSize);

        // Pinning the array keeps the garbage collector from moving it while the pointer copies
        // run.
        fixed (byte* src = rawData)
        {
            var destBuffer = nativeImage.GetBuffer(0);
            // Raw pointer to plane 0 of the native image.
            var dest = (byte*)((SafeHandle)destBuffer).DangerousGetHandle().ToPointer();
            var destSize = (int)destBuffer.Size;
            // When the sizes are equal, the rows are assumed to be packed the same way, so one
            // copy suffices.
            if (rawData.Length == destSize)
            {
                Buffer.MemoryCopy(src, dest, destSize, rawData.Length);
            }
            else
            {
                var destStride = nativeImage.GetLineSize(0);
                // The source stride comes from the array length; e.g. 1920×1080 BGRA in 8,294,400
                // bytes gives 7680.
                var srcStride = rawData.Length / size.Height;
                for (var i = 0; i < size.Height; i++)
                {
                    // Each row copies min(srcStride, destStride) bytes to its destination offset,
                    // so padded destination rows (say 7744 bytes) take 7680-byte source rows and
                    // shorter ones truncate.
                    Buffer.MemoryCopy(src + i * srcStride, dest + i * destStride, destStride, Math.Min(srcStride, destStride));
                }
            }
        }
        return new VideoFrame(
            nativeImage.Own(),
            time,
            time,
            videoSource.ImageSettingsTransforms);
    }

    /// <summary>
    /// Fired when the next frame must be generated (in a thread pool)
    /// </summary>
    public void PushNewFrame(Unit c)
    {
        // Ticks that arrive after Dispose are ignored.
        if (_isDisposed)
        {
            return;
        }

        var timeSpan = Clock.GetTimeSpan();

        // The hue is (counter/100) mod 1; for counter 250 it is 0.5, giving (64,191,191). The hue
        // argument is evaluated before the post-increment in the text, so both use the same count.
        var frame = Create(_videoSource,
            _drawText,
            _imageSize,
            ImagePixelFormatEnum,
            default,
            HSL2RGB(_imageCounter / 100.0 % 1, 0.5, 0.5),
            timeSpan,
            $"{timeSpan} {_imageCounter++}"
        ).Own<IVideoFrame>();

        try
        {
            // Exceptions caused by disposal during shutdown are swallowed, so the tick ends
            // quietly.
            _videoBufferPool.Value.FrameReceived(frame, true);
        }
        catch (ReferenceCounterDisposedException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (VideoBufferPoolClosedException)
        {
            // Once the pool reports it is closed, the timer is stopped so no further frames are
            // generated.
            _frameGeneratorTimer.Stop();
        }
    }

    /// <summary>
    /// 8-bit RGB triple; converting to Color yields alpha 255, and converting from Color drops the
    /// alpha.
    /// </summary>
    public record struct ColorRGB
    {
        public byte R;
        public byte G;
        public byte B;

        public ColorRGB(Color value)
        {
            R = value.R;
            G = value.G;
            B = value.B;
        }

        public static implicit operator Color(ColorRGB rgb)
        {
            return Color.FromArgb(rgb.R, rgb.G, rgb.B);
        }

        public static explicit operator ColorRGB(Color c)
        {
            return new ColorRGB(c);
        }
    }

    /// <summary>
    /// Converts HSL values in [0,1] to RGB. v is the largest channel and m the smallest; the hue
    /// picks one of six sextants, and fract ramps the middle channel between m and v.
    /// </summary>
    public static ColorRGB HSL2RGB(double h, double sl, double l)
    {
        double v;
        double r = l;
        double g = l;
        double b = l;
        // Example: l=0.5 and sl=0.5 give v=0.75; l=0 gives v=0, which leaves black.
        v = l <= 0.5 ? l * (1.0 + sl) : l + sl - l * sl;
        if (v > 0)
        {
            double m;
            double sv;
            int sextant;
            double fract;
            double vsf;
            double mid1, mid2;

            // m = 2l − v, e.g. 0.25 for the example above, so the channels span [0.25, 0.75]
            // around l.
            m = l + l - v;
            sv = (v - m) / v;
            h *= 6.0;
            // h=1.0 gives sextant 6, which matches no case, so the result stays grey at level l.
            sextant = (int)h;
            fract = h - sextant;
            vsf = v * sv * fract;
            mid1 = m + vsf;
            mid2 = v - vsf;

            switch (sextant)
            {
                case 0:
                    r = v;
                    g = mid1;
                    b = m;
                    break;
                case 1:
                    r = mid2;
                    g = v;
                    b = m;
                    break;
                case 2:
                    r = m;
                    g = v;
                    b = mid1;
                    break;
                case 3:
                    r = m;
                    g = mid2;
                    b = v;
                    break;
                case 4:
                    r = mid1;
                    g = m;
                    b = v;
                    break;
                case 5:
                    r = v;
                    g = m;
                    b = mid2;
                    break;
            }
        }

        ColorRGB rgb;
        // Convert.ToByte rounds to nearest (63.75 becomes 64) and throws OverflowException outside
        // 0–255, which out-of-range inputs can produce.
        rgb.R = Convert.ToByte(r * 255.0f);
        rgb.G = Convert.ToByte(g * 255.0f);
        rgb.B = Convert.ToByte(b * 255.0f);
        return rgb;
    }

    /// <summary>
    /// Inverse of HSL2RGB: black returns all zeros, and greys return s=0 and h=0.
    /// </summary>
    public static void RGB2HSL(ColorRGB rgb, out double h, out double s, out double l)
    {
        double r = rgb.R / 255.0;
        double g = rgb.G / 255.0;
        double b = rgb.B / 255.0;

        h = 0.0;
        s = 0.0;
        l = 0.0;

        double v;
        v = Math.Max(r, g);
        v = Math.Max(v, b);

        double m;
        m = Math.Min(r, g);
        m = Math.Min(m, b);

        l = (m + v) / 2.0;
        if (l <= 0.0)
        {
            return;
        }

        double vm;
        vm = v - m;
        s = vm;
        if (s > 0.0)
        {
            // The saturation denominator depends on which half of the lightness range l lies in,
            // mirroring the v formula in HSL2RGB.
            s = s / (l <= 0.5 ? v + m : 2.0 - v - m);
        }
        else
        {
            return;
        }

        double r2, g2, b2;
        r2 = (v - r) / vm;
        g2 = (v - g) / vm;
        b2 = (v - b) / vm;

        // The hue is placed in a sextant by which channel is the maximum and which is the minimum,
        // then offset by the scaled distances r2/g2/b2.
        if (r == v)
        {
            h = g == m ? 5.0 + b2 : 1.0 - g2;
        }
        else if (g == v)
        {
            h = b == m ? 1.0 + r2 : 3.0 - b2;
        }
        else
        {
            h = r == m ? 3.0 + g2 : 5.0 - r2;
        }

        // Dividing by 6 maps the sextant scale back to [0,1).
        h /= 6;
    }

    /// <summary>
    /// Holds GDI+ text objects built once for the image size and reused for every frame.
    /// </summary>
    private sealed class DrawText : IDisposable
    {
        private readonly StringFormat _sf;
        private readonly Pen _penOutline;
        private readonly LinearGradientBrush _brushPath;
        private readonly Rectangle _textRect;
        private bool _isDisposed;
        private readonly Font _font = new(FontFamily.GenericMonospace, 36, FontStyle.Regular, GraphicsUnit.Pixel);

        public DrawText(Size imageSize)
        {
            // The text is centred horizontally and anchored at the top of the layout rectangle.
            _sf = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Near
            };

            // 4-pixel black pen with rounded joins, used for the outline.
            _penOutline = new Pen(Color.Black, 4) { LineJoin = LineJoin.Round };
            var brushPathRect = new Rectangle(0, imageSize.Height / 2 - _font.Height, imageSize.Width,
                _font.Height);
            // Both gradient ends are white, so the brush fills as solid white; its rectangle spans
            // one font height just above the vertical middle.
            _brushPath = new LinearGradientBrush(brushPathRect, Color.White, Color.White, 90);
            // The layout rectangle covers the whole image.
            _textRect = new Rectangle(0, 0, imageSize.Width, imageSize.Height);
        }

        public void DrawOutlinedText(Graphics g, string text)
        {
            using (var path = new GraphicsPath())
            {
                path.AddString(
                    text,
                    _font.FontFamily,
                    (int)_font.Style,
                    _font.Size,
                    _textRect,
                    _sf);

                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // The outline is drawn before the fill, so the fill covers the inner half of the
                // 4-pixel stroke and leaves a 2-pixel black border.
                g.DrawPath(_penOutline, path);
                g.FillPath(_brushPath, path);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _font.Dispose();
                _sf.Dispose();
                _brushPath.Dispose();
                _penOutline.Dispose();
            }
            finally
            {
                // The flag is set even if a Dispose call throws, so a second call does not retry.
                _isDisposed = true;
            }
        }
    }
}
