using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Threading;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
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
}
