/*
 * Builds Direct3D 11 upload and conversion effect objects for an input image media type, picking a
 * converter by pixel format. Bayer formats go through a table of demosaic algorithms, with a
 * fallback to MHC. Other formats are tried in a fixed order: YUV, gray, BGR24, then BGRA32. The
 * pair and triple builders chain an Upload to the first converter. For packed Bayer or mono input,
 * an unpack stage feeds a second converter built for the unpacked format. When a step fails,
 * objects already built are disposed before the exception is rethrown, and the device reference is
 * also disposed on some of those paths.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MotionCatalyst.Logging;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX;

public static class EffectFactory
{
    // Define supported Bayer algorithms mapping
    private static readonly Dictionary<DemosaicAlgorithmEnum, Func<Ref<Device>, ImageMediaType, IShaderCompiler, IConvert>> BayerAlgorithms = new()
    {
        { DemosaicAlgorithmEnum.VNG, (device, mediaType, compiler) => new ConvertBayerDemosaicVNG(device, mediaType, compiler) },
        { DemosaicAlgorithmEnum.AHD, (device, mediaType, compiler) => new ConvertBayerDemosaicAHD(device, mediaType, compiler) },
        { DemosaicAlgorithmEnum.MHC, (device, mediaType, compiler) => new ConvertBayerDemosaicMHC(device, mediaType, compiler) },
        { DemosaicAlgorithmEnum.RCD, (device, mediaType, compiler) => new ConvertBayerDemosaicRCD(device, mediaType, compiler) },
        { DemosaicAlgorithmEnum.RCDVNG, (device, mediaType, compiler) => new ConvertBayerDemosaicRCDVNG(device, mediaType, compiler) },
        { DemosaicAlgorithmEnum.DLMMSE, (device, mediaType, compiler) => new ConvertBayerDemosaicDlmmse(device, mediaType, compiler) },
        { DemosaicAlgorithmEnum.MG, (device, mediaType, compiler) => new ConvertBayerDemosaicMg(device, mediaType, compiler) },
        { DemosaicAlgorithmEnum.DDFAPD, (device, mediaType, compiler) => new ConvertBayerDemosaicDDFAPD(device, mediaType, compiler) },
    };

    // Bayer pixel formats
    private static readonly HashSet<ImagePixelFormatEnum> BayerFormats =
    [
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR8,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB8,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG8,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG8,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR16LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB16LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG16LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG16LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR16BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB16BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG16BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG16BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR10LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB10LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG10LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG10LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR12LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB12LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG12LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG12LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR14LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB14LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG14LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG14LE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR10BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB10BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG10BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG10BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_BGGR12BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_RGGB12BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GBRG12BE,
        ImagePixelFormatEnum.AV_PIX_FMT_BAYER_GRBG12BE,
    ];

    /// <summary>
    /// Get all supported input formats across all conversion types
    /// </summary>
    public static ImageFormat[] SupportedFormats { get; }

    /// <summary>
    /// Static field initializers run before this body, so BayerFormats is already filled when it is
    /// enumerated here. The result is computed once per process.
    /// </summary>
    static EffectFactory()
    {
        var formats = new List<ImageFormat>();
        formats.AddRange(ConvertYuv.ConvertInfo.CreateVideoFormats());
        formats.AddRange(ConvertGray.ConvertInfo.CreateVideoFormats());
        formats.AddRange(ConvertBgr24.ConvertInfo.CreateVideoFormats());
        formats.AddRange(ConvertBgra32.ConvertInfo.CreateVideoFormats());
        foreach (var pixelFormat in BayerFormats)
        {
            // Bayer entries are listed only with full range and sRGB, unlike the
            // converter-provided lists, which come from each ConvertInfo.
            formats.Add(new ImageFormat(pixelFormat, ColorRange.Full, ColorSpace.Srgb));
        }

        // Distinct uses ImageFormat's default equality, so a format reported by two sources is
        // kept once.
        SupportedFormats = formats.Distinct().ToArray();
    }

    /// <summary>
    /// Creates an upload/convert effect pair.
    /// Caller takes ownership of the pair and must dispose when done.
    /// </summary>
    public static (IUpload upload, IConvert convert) CreateUploadConvertPair(
        Ref<Device> device,
        ImageMediaType inputMediaType,
        IShaderCompiler shaderCompiler,
        DemosaicAlgorithmEnum bayerAlgorithm)
    {
        // A null compiler is rejected before anything is built, so the device reference is left
        // untouched on this path.
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        IConvert convert;
        try
        {
            // If converter creation throws, the device reference passed in is disposed here before
            // the exception is rethrown.
            convert = CreateConvertEffect(device, inputMediaType, shaderCompiler, bayerAlgorithm);
        }
        catch
        {
            device.Dispose();
            throw;
        }

        try
        {
            // The upload is built around the converter it feeds. If its construction throws, only
            // the converter is disposed, not the device reference.
            var upload = new Upload(device, convert, inputMediaType);
            return (upload, convert);
        }
        catch
        {
            convert.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Creates an upload/unpack/demosaic triple for packed Bayer formats.
    /// Caller takes ownership of all three and must dispose when done.
    /// </summary>
    public static (IUpload upload, IConvert unpack, IConvert demosaic) CreateUploadUnpackDemosaicTriple(
        Ref<Device> device,
        ImageMediaType inputMediaType,
        IShaderCompiler shaderCompiler,
        DemosaicAlgorithmEnum bayerAlgorithm)
    {
        // The null check and the format check both throw before any object exists, so nothing
        // needs disposing on these paths.
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        // Only formats accepted by IsBayerPackedFormat continue; anything else throws
        // ArgumentException naming the received format.
        if (!inputMediaType.ImageFormat.PixelFormat.IsBayerPackedFormat())
        {
            throw new ArgumentException($"CreateUploadUnpackDemosaicTriple only supports packed Bayer formats, got: {inputMediaType.ImageFormat.PixelFormat}", nameof(inputMediaType));
        }

        // Declared outside the try as nullable so the catch block can dispose whichever stages
        // were created before a failure.
        ConvertBayerUnpack? unpack = null;
        Upload? upload = null;

        try
        {
            unpack = new ConvertBayerUnpack(device, inputMediaType, shaderCompiler);
            upload = new Upload(device, unpack, inputMediaType);

            // The second stage is described by the format from GetUnpackedBayerFormat, with the
            // original range, color space and size, false for the third argument and a default
            // pixel aspect.
            var unpackedBayerMediaType = new ImageMediaType(
                new ImageFormat(
                    inputMediaType.ImageFormat.PixelFormat.GetUnpackedBayerFormat(),
                    inputMediaType.ImageFormat.ColorRange,
                    inputMediaType.ImageFormat.ColorSpace
                ),
                inputMediaType.Size,
                false,
                pixelAspect: default
            );

            // This may fall back to MHC inside CreateBayerDemosaicEffect. If it throws, no
            // demosaic object exists, so the catch only cleans up the upload and unpack stages.
            var demosaicConvert = CreateBayerDemosaicEffect(device, unpackedBayerMediaType, shaderCompiler, bayerAlgorithm);
            return (upload, unpack, demosaicConvert);
        }
        catch
        {
            // Disposal runs from upload to unpack, then the device reference. The null-conditional
            // calls cover a failure in either constructor.
            upload?.Dispose();
            unpack?.Dispose();
            device.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Creates an upload/unpack/convert triple for packed mono formats.
    /// Caller takes ownership of all three and must dispose when done.
    /// </summary>
    public static (IUpload upload, IConvert unpack, IConvert convert) CreateUploadUnpackConvertGrayTriple(
        Ref<Device> device,
        ImageMediaType inputMediaType,
        IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        // Mirrors the Bayer triple, but accepts only formats for which IsGrayPackedFormat is true.
        if (!inputMediaType.ImageFormat.PixelFormat.IsGrayPackedFormat())
        {
            throw new ArgumentException($"CreateUploadUnpackConvertGrayTriple only supports packed mono formats, got: {inputMediaType.ImageFormat.PixelFormat}", nameof(inputMediaType));
        }

        ConvertMonoUnpack? unpack = null;
        Upload? upload = null;

        try
        {
            unpack = new ConvertMonoUnpack(device, inputMediaType, shaderCompiler);
            upload = new Upload(device, unpack, inputMediaType);

            // Built like the Bayer case, with the format taken from GetUnpackedGrayFormat.
            var unpackedMonoMediaType = new ImageMediaType(
                new ImageFormat(
                    inputMediaType.ImageFormat.PixelFormat.GetUnpackedGrayFormat(),
                    inputMediaType.ImageFormat.ColorRange,
                    inputMediaType.ImageFormat.ColorSpace
                ),
                inputMediaType.Size,
                false,
                pixelAspect: default
            );

            // ConvertGray is constructed directly here rather than through
            // ConvertGray.ConvertInfo, so no CanConvert check is made on the unpacked format.
            var grayConvert = new ConvertGray(device, unpackedMonoMediaType, shaderCompiler);
            return (upload, unpack, grayConvert);
        }
        catch
        {
            upload?.Dispose();
            unpack?.Dispose();
            device.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Create the appropriate effect converter based on ImageMediaType
    /// </summary>
    /// <param name="device">DirectX device</param>
    /// <param name="inputMediaType">Input media type</param>
    /// <returns>Shader resource view effect that converts to RGBA output</returns>
    public static IConvert CreateConvertEffect(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler, DemosaicAlgorithmEnum bayerAlgorithm)
    {
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        var pixelFormat = inputMediaType.ImageFormat.PixelFormat;

        // Check for Bayer formats first - requires special demosaicing algorithms
        if (IsBayerFormat(pixelFormat))
        {
            // Bayer is tested first, so a Bayer format never reaches the YUV or gray checks. Among
            // the later branches, the first CanConvert that accepts the format decides the
            // converter.
            return CreateBayerDemosaicEffect(device, inputMediaType, shaderCompiler, bayerAlgorithm);
        }
        // Check for YUV formats (includes planar, semi-planar, and packed 422, and 8, 10, and 16bit)
        else if (ConvertYuv.ConvertInfo.CanConvert(inputMediaType.ImageFormat))
        {
            return ConvertYuv.ConvertInfo.CreateEffectConverter(device, inputMediaType, shaderCompiler);
        }
        // Check for Grayscale formats
        else if (ConvertGray.ConvertInfo.CanConvert(inputMediaType.ImageFormat))
        {
            return ConvertGray.ConvertInfo.CreateEffectConverter(device, inputMediaType, shaderCompiler);
        }
        // Check for BGR24 format
        else if (ConvertBgr24.ConvertInfo.CanConvert(inputMediaType.ImageFormat))
        {
            return ConvertBgr24.ConvertInfo.CreateEffectConverter(device, inputMediaType, shaderCompiler);
        }
        // Check for BGRA32 format
        else if (ConvertBgra32.ConvertInfo.CanConvert(inputMediaType.ImageFormat))
        {
            return ConvertBgra32.ConvertInfo.CreateEffectConverter(device, inputMediaType, shaderCompiler);
        }
        else
        {
            // A format accepted by none of the branches throws NotSupportedException rather than
            // returning null.
            throw new NotSupportedException($"Unsupported pixel format: {pixelFormat}");
        }
    }

    /// <summary>
    /// Create Bayer demosaic effect using the specified algorithm
    /// </summary>
    /// <param name="device">DirectX device</param>
    /// <param name="inputMediaType">Bayer format media type</param>
    /// <param name="bayerAlgorithm">Demosaicing algorithm to use</param>
    /// <returns>Bayer demosaic effect</returns>
    private static IConvert CreateBayerDemosaicEffect(Ref<Device> device, ImageMediaType inputMediaType, IShaderCompiler shaderCompiler, DemosaicAlgorithmEnum bayerAlgorithm)
    {
        if (BayerAlgorithms.TryGetValue(bayerAlgorithm, out var factory))
        {
            try
            {
                // The delegate runs with the caller's device and media type, and any construction
                // failure is handled by the catch below.
                return factory(device, inputMediaType, shaderCompiler);
            }
            catch (Exception ex)
            {
                // In case of errors, fall back to default MHC demosaicing
                if (bayerAlgorithm != DemosaicAlgorithmEnum.MHC)
                {
                    // When a non-MHC algorithm fails, the error is logged and MHC is tried once.
                    // An exception from the MHC attempt then propagates in place of the original
                    // one.
                    Log.Video.Error(ex, $"Failed to create {bayerAlgorithm} demosaic effect, falling back to MHC");
                    if (BayerAlgorithms.TryGetValue(DemosaicAlgorithmEnum.MHC, out var mhcfactory))
                    {
                        return mhcfactory(device, inputMediaType, shaderCompiler);
                    }
                }

                // A bare throw keeps the original stack. This line is reached when MHC itself was
                // requested and failed.
                throw;
            }
        }
        else
        {
            // Algorithm values without a table entry end here.
            throw new NotSupportedException($"Unsupported Bayer demosaicing algorithm: {bayerAlgorithm}");
        }
    }

    /// <summary>
    /// Check if pixel format is a Bayer pattern
    /// </summary>
    /// <param name="pixelFormat">Pixel format to check</param>
    /// <returns>True if Bayer pattern format</returns>
    private static bool IsBayerFormat(ImagePixelFormatEnum pixelFormat)
    {
        return BayerFormats.Contains(pixelFormat);
    }

    /// <summary>
    /// Check if an ImageFormat can be converted by any registered converter
    /// </summary>
    public static bool CanConvert(ImageFormat imageFormat)
    {
        // Only the pixel format is compared; range and color space are ignored. For example, a
        // Bayer RGGB8 format with limited range returns true, even though SupportedFormats lists
        // that pixel format only with full range and sRGB.
        return SupportedFormats.Any(supportedFormat => supportedFormat.PixelFormat == imageFormat.PixelFormat);
    }
}
