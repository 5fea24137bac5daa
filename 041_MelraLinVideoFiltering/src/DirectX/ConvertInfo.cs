/*
 * Describes one input converter: the pixel formats, color spaces and color ranges it accepts, plus
 * a delegate that builds the converter effect for a device, media type and shader compiler.
 * CanConvert matches on pixel format alone. CreateVideoFormats expands the three sets into every
 * combination. CreateEffectConverter forwards its arguments to the stored delegate.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX;

public struct ConvertInfo
{
    private readonly Func<Ref<Device>, ImageMediaType, IShaderCompiler, IEffectInputAndConvert>
        _createFunc;

    private HashSet<ImagePixelFormatEnum> _pixelFormats;
    private HashSet<ColorSpace> _colorSpaces;
    private HashSet<ColorRange> _colorRanges;

    public ConvertInfo(
        ImagePixelFormatEnum[] pixelFormats,
        ColorSpace[] colorSpaces,
        ColorRange[] colorRanges,
        Func<Ref<Device>, ImageMediaType, IShaderCompiler, IEffectInputAndConvert> createFunc)
    {
        ArgumentNullException.ThrowIfNull(pixelFormats);
        ArgumentNullException.ThrowIfNull(colorSpaces);
        ArgumentNullException.ThrowIfNull(colorRanges);
        ArgumentNullException.ThrowIfNull(createFunc);

        // Duplicates in the input arrays collapse here, so each value counts once in
        // CreateVideoFormats.
        _pixelFormats = new HashSet<ImagePixelFormatEnum>(pixelFormats);
        _colorSpaces = new HashSet<ColorSpace>(colorSpaces);
        _colorRanges = new HashSet<ColorRange>(colorRanges);
        _createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
    }

    /// <summary>
    /// Color space and color range of the argument are ignored, so any range or space passes if the
    /// pixel format is listed.
    /// </summary>
    public bool CanConvert(ImageFormat imageFormat)
    {
        return _pixelFormats.Contains(imageFormat.PixelFormat);
    }

    public IEnumerable<ImageFormat> CreateVideoFormats()
    {
        // A lambda inside a struct cannot capture this, so the sets are copied to locals for the
        // lambdas below.
        var colorRanges = _colorRanges;
        var colorSpaces = _colorSpaces;

        // Lazy cross product: 2 pixel formats, 2 ranges and 3 spaces yield 2 × 2 × 3 = 12 formats.
        return _pixelFormats.SelectMany(
            p => colorRanges, (p, r) => new { p, r }
        ).SelectMany(
            a => colorSpaces, (a, s) => new ImageFormat(a.p, a.r, s)
        );
    }

    public IEffectInputAndConvert CreateEffectConverter(Ref<Device> device,
        ImageMediaType mediaType,
        IShaderCompiler shaderCompiler)
    {
        // The result is returned unchecked.
        return _createFunc(device, mediaType, shaderCompiler);
    }
}
