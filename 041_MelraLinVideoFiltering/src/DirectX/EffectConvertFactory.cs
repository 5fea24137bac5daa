/*
 * Registry of the built-in input converters used to pick one for a media type and to list every
 * format they accept. Create walks the registry and hands the device to the first converter whose
 * pixel formats match. CanConvert tests against the precomputed SupportedFormats list instead.
 */
using System.Diagnostics.Contracts;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.Convert.Input;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX;

public static class EffectConvertFactory
{
    /// <summary>
    /// Keyed by converter type; each value is that converter's static ConvertInfo.
    /// </summary>
    private static readonly Dictionary<Type, ConvertInfo> Converters = new()
    {
        {
            typeof(YuvToBgra), YuvToBgra.ConvertInfo
        },
        {
            typeof(BgrToBgra), BgrToBgra.ConvertInfo
        },
        {
            typeof(BgraToBgra), BgraToBgra.ConvertInfo
        },
        {
            typeof(GrayToBgra), GrayToBgra.ConvertInfo
        },
        {
            typeof(BayerToBgra), BayerToBgra.ConvertInfo
        }
    };

    /// <summary>
    /// Built once, when the class is initialized, from every converter's format combinations,
    /// passed through OnlyUnique.
    /// </summary>
    public static ImageFormat[] SupportedFormats { get; } =
        Converters.SelectMany(v => v.Value.CreateVideoFormats()).OnlyUnique().ToArray();

    public static IEffectInputAndConvert Create(Ref<Device> device, ImageMediaType mediaType, IShaderCompiler shaderCompiler)
    {
        // The caller's device reference is disposed on every exit, including the throw; the chosen
        // converter receives device.Share() rather than device itself.
        using (device)
        {
            foreach (var converter in Converters)
            {
                // Only the pixel format decides the match, so if two entries share a pixel format,
                // the one enumerated first wins.
                if (converter.Value.CanConvert(mediaType.ImageFormat))
                {
                    return converter.Value.CreateEffectConverter(device.Share(), mediaType, shaderCompiler);
                }
            }

            var imageFormat = mediaType.ImageFormat;
            // The media type and its image format are attached to the exception through AddData.
            throw new NotSupportedException("The given video format is not supported")
                .AddData(mediaType, nameof(mediaType))
                .AddData(imageFormat, nameof(imageFormat));
        }
    }

    [Pure]
    public static bool CanConvert(ImageFormat imageFormat)
    {
        // Unlike Create, this compares the full format, using the comparer
        // VideoFormatComparerFactory returns for the requested format.
        return SupportedFormats.Contains(imageFormat, VideoFormatComparer.VideoFormatComparerFactory.Invoke(imageFormat));
    }
}
