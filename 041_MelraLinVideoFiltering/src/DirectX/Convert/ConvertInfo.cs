/*
 * Describes which image formats a converter stage accepts and holds a factory delegate that builds
 * the stage for a device and media type. CanConvert checks only the pixel format, while
 * CreateVideoFormats lists every combination of pixel format, range and color space. The factory
 * is called only through CreateEffectConverter.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using TelnoRen.Utilities.Ref;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Contains convert info struct.
/// </summary>
public struct ConvertInfo
{
    private readonly Func<Ref<Device>,ImageMediaType, IShaderCompiler, IConvert> _createFunc;
    /// <summary>
    /// These are sets, so duplicate entries in the constructor arrays collapse into one.
    /// </summary>
    private HashSet<ImagePixelFormatEnum> _pixelFormats;
    private HashSet<ColorSpace> _colorSpaces;
    private HashSet<ColorRange> _colorRanges;

    public ConvertInfo(
        ImagePixelFormatEnum[] pixelFormats,
        ColorSpace[] colorSpaces,
        ColorRange[] colorRanges,
        Func<Ref<Device>, ImageMediaType, IShaderCompiler, IConvert> createFunc)
    {
        ArgumentNullException.ThrowIfNull(pixelFormats);
        ArgumentNullException.ThrowIfNull(colorSpaces);
        ArgumentNullException.ThrowIfNull(colorRanges);
        ArgumentNullException.ThrowIfNull(createFunc);

        // Copying the arrays into new sets keeps later changes to the caller's arrays from
        // affecting this instance.
        _pixelFormats = [..pixelFormats];
        _colorSpaces = [..colorSpaces];
        _colorRanges = [..colorRanges];

        _createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
    }

    /// <summary>
    /// Lists the conversions as (source, target) pixel-format pairs: the targets are the formats
    /// accepted, in every colour space YuvColorMatrix has coefficients for and in both ranges.
    /// Stages described this way are built directly, never through the factory.
    /// </summary>
    public ConvertInfo(Pair<ImagePixelFormatEnum, ImagePixelFormatEnum>[] conversions)
        : this(
            conversions.Select(c => c.Second).ToArray(),
            YuvColorMatrix.SupportedColorSpaces,
            [ColorRange.Full, ColorRange.Limited],
            (_, _, _) => throw new NotSupportedException())
    {
    }

    /// <summary>
    /// Color space and range are ignored here. For example, ConvertGray's info accepts Gray8 at any
    /// range.
    /// </summary>
    public bool CanConvert(ImageFormat imageFormat)
    {
        return _pixelFormats.Contains(imageFormat.PixelFormat);
    }

    public IEnumerable<ImageFormat> CreateVideoFormats()
    {
        // Copied into locals because lambdas inside a struct cannot capture instance members
        // through this.
        var colorRanges = _colorRanges;
        var colorSpaces = _colorSpaces;
        // Lazily yields the product, ordered by pixel format, then range, then space. ConvertGray
        // gives 4 × 1 × 2 = 8 formats.
        return _pixelFormats
            .SelectMany(p => colorRanges, (p, r) => new { p, r })
            .SelectMany(a => colorSpaces, (a, s) => new ImageFormat( a.p, a.r, s ));
    }

    public IConvert CreateEffectConverter(Ref<Device> device, ImageMediaType mediaType, IShaderCompiler shaderCompiler)
    {
        // For an instance built from conversion pairs, this delegate throws NotSupportedException.
        return _createFunc(device, mediaType, shaderCompiler);
    }
}
