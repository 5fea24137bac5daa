/*
 * Hands out ImageMediaType instances through one memoized factory per cache instance. Every public
 * overload reduces its arguments to an (ImageFormat, flipped, size, aspect ratio) tuple and calls
 * the same wrapped function. Overloads that take loose format fields build the ImageFormat with
 * explicit range and space. One overload can first shrink even dimensions to odd ones.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

public sealed class ImageMediaTypeCache
{
    private static readonly Func<(ImageFormat, bool, Size, Rational), ImageMediaType> CreateFunc =
        v => new ImageMediaType(v.Item1, v.Item3, v.Item2, v.Item4);

    private readonly Func<(ImageFormat, bool isFlpped, Size, Rational), ImageMediaType> _memoized = CreateFunc.ThreadsafeMemoize(); 
    
    public ImageMediaType CreateCached(ImageFormat imageFormat, Size size, bool isFlipped = false, Rational dar = default)
        => _memoized((imageFormat, isFlipped, size, dar));

    /// <summary>
    /// forceOddDimensions makes an even width or height one smaller, so both are odd; false keeps the size as given.
    /// </summary>
    public ImageMediaType CreateCached(ImageFormat imageFormat, Size size, bool forceOddDimensions, Rational pixelAspectRatio, bool isFlipped = false)
    {
        if (forceOddDimensions)
        {
            // For example, 1920x1080 becomes 1919x1079, while 1921x1080 becomes 1921x1079.
            size = new Size(size.Width % 2 == 0 ? size.Width - 1 : size.Width, size.Height % 2 == 0 ? size.Height - 1 : size.Height);
        }
        // With four arguments this binds to the four-parameter overload, because the
        // five-parameter one would need its optional isFlipped filled in.
        return CreateCached(imageFormat, size, isFlipped, pixelAspectRatio);
    }

    public ImageMediaType CreateCached(NativeImageSize nativeImageSize, 
        ColorRange colorRange, 
        ColorSpace colorSpace, 
        bool isFlipped = false, Rational pixelAspect = default)
    {
        // Building the format here and then calling the tuple overload gives the same key as a
        // direct call with an equal ImageFormat.
        var imageFormat = new ImageFormat(nativeImageSize.PixelFormat, colorRange, colorSpace);
        return CreateCached(imageFormat, nativeImageSize.Size, isFlipped, pixelAspect);
    }

    public ImageMediaType CreateCached(
        ImagePixelFormatEnum pixelFormat, 
        ColorRange colorRange, 
        ColorSpace colorSpace, 
        Size size,
        bool isFlipped = false, Rational pixelAspect = default)
    {
        var imageFormat = new ImageFormat(pixelFormat, colorRange, colorSpace);
        return CreateCached(imageFormat, size, isFlipped, pixelAspect);
    }
}
