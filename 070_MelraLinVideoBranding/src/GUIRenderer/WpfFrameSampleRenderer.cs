using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Threading;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Branding.GUIRenderer;

public sealed class WpfFrameSampleRenderer 
{
    private readonly FrameworkElement _element;
    private readonly ImageMediaType _mediaType;
    private readonly double _renderScale;
    private readonly Size _renderSize;
    private readonly FFNativeImageAllocator _nativeImageAllocator;

    public WpfFrameSampleRenderer(FrameworkElement element, Size renderSize, double renderScale, ImageMediaType mediaType)
    {
        _element = element;
        _renderSize = renderSize;
        _renderScale = renderScale;
        _mediaType = mediaType;
        _nativeImageAllocator = new FFNativeImageAllocator(null);
    }

    /// <summary>
    /// Renders the element as it is now (its animations at their current values) into a new frame of the
    /// media type, stamped with the position. Runs on the element's thread; the caller owns the frame.
    /// </summary>
    public Ref<IVideoFrame> Render(TimeSpan position)
    {
        using var bitmap = WpfElementTargetBitmapRenderer.RenderTargetBitmap(_element,
            new System.Windows.Size(_renderSize.Width, _renderSize.Height), _renderScale);
        var source = bitmap.RenderBitmap;

        var image = _nativeImageAllocator.Alloc(_mediaType, new NativeImageSize(_mediaType));
        try
        {
            // Pbgra32 and the BGRA media type have the same byte order; rows are copied at the image's
            // line size, and a render larger than the media type (render scale above 1) is cut to it.
            var buffer = image.GetBuffer(0);
            var rect = new Int32Rect(0, 0,
                Math.Min(source.PixelWidth, _mediaType.Size.Width),
                Math.Min(source.PixelHeight, _mediaType.Size.Height));
            source.CopyPixels(rect, buffer.DangerousGetHandle(), (int)buffer.Size, image.GetLineSize(0));

            return new VideoFrame(image.Own(), position, position).Own<IVideoFrame>();
        }
        catch
        {
            image.Dispose();
            throw;
        }
    }
}
