/*
 * Picks one IGpuCopyBack implementation for a GPU input and a list of acceptable output formats.
 * It tries the specialised builders in a fixed order and takes the first whose accepted formats
 * intersect the list. GpuCopyBackFFmpegConvert is used when none match and also when any
 * constructor throws. The caller's device reference is released on return, and each returned
 * object holds its own Share of it.
 */
using MelraLin.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Convert;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Filtering.DirectX.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public static class GpuCopyBackFactory
{
    public static IGpuCopyBack Create(
        Ref<DeviceWithPools> deviceWithPools,
        ImageMediaType inputMediaType,
        IEnumerable<ImageFormat> outputFormats,
        ImageProcessingTransforms inputTransforms,
        VideoFormatComparer videoFormatComparer,
        IShaderCompiler shaderCompiler
    )
    {
        if (deviceWithPools == default)
            throw new ArgumentNullException(nameof(deviceWithPools));

        ArgumentNullException.ThrowIfNull(inputMediaType);

        // The caller's reference is disposed when Create returns, on every path, which is why each
        // constructor below is given deviceWithPools.Share() rather than the reference itself.
        using var _ = deviceWithPools;

        // The formats are materialised once because the list is enumerated by up to seven filters
        // and again for the fallback.
        outputFormats = outputFormats.ToList();
        try
        {
            // Intersect keeps the caller's order, so preference follows the list: if the BGRA step
            // is reached with [BGRA32 full BT709, RGBA32 full BT709], BGRA32 is chosen.
            var textureVideoFormat = ChoosePixelFormat(
                GpuCopyBackTexture.FilterAcceptableFormats(outputFormats, videoFormatComparer));
            if (!textureVideoFormat.IsDefault)
            {
                return new GpuCopyBackTexture(deviceWithPools.Share(), inputMediaType, textureVideoFormat);
            }

            var gpuCopyBackYuvFormat = ChoosePixelFormat(
                GpuCopyBackYUV.FilterAcceptableFormats(outputFormats, videoFormatComparer));
            if (!gpuCopyBackYuvFormat.IsDefault)
            {
                return new GpuCopyBackYUV(deviceWithPools.Share(), inputMediaType, gpuCopyBackYuvFormat,
                    shaderCompiler);
            }

            var gpuCopyBackYanFormat = ChoosePixelFormat(
                GpuCopyBackGray.FilterAcceptableFormats(outputFormats, videoFormatComparer));
            if (!gpuCopyBackYanFormat.IsDefault)
            {
                return new GpuCopyBackGray(deviceWithPools.Share(), inputMediaType, gpuCopyBackYanFormat,
                    shaderCompiler);
            }

            var gpuCopyBackBGRFormat = ChoosePixelFormat(
                GpuCopyBackBGR.FilterAcceptableFormats(outputFormats, videoFormatComparer));
            if (!gpuCopyBackBGRFormat.IsDefault)
            {
                return new GpuCopyBackBGR(deviceWithPools.Share(), inputMediaType, gpuCopyBackBGRFormat, shaderCompiler);
            }

            var gpuCopyBackBGRAFormat = ChoosePixelFormat(
                GpuCopyBackBGRA.FilterAcceptableFormats(outputFormats, videoFormatComparer));
            if (!gpuCopyBackBGRAFormat.IsDefault)
            {
                return new GpuCopyBackBGRA(deviceWithPools.Share(), inputMediaType, gpuCopyBackBGRAFormat);
            }

            var gpuCopyBackTensorFormat = ChoosePixelFormat(
                GpuCopyBackTensorBatch.FilterAcceptableFormats(outputFormats, videoFormatComparer));
            if (!gpuCopyBackTensorFormat.IsDefault)
            {
                // A batch size of 1 matches the single-texture Copy, which wraps its input in a
                // one-element array.
                return new GpuCopyBackTensorBatch(deviceWithPools.Share(),
                    inputMediaType,
                    gpuCopyBackTensorFormat,
                    shaderCompiler,
                    inputTransforms.NormalizationFilter,
                    1);
            }

            // With no match, the first caller format is used; an empty list yields the default
            // ImageFormat.
            return new GpuCopyBackFFmpegConvert(deviceWithPools.Share(),
                inputMediaType,
                ChoosePixelFormat(outputFormats));
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to create copyback, falling back to GpuCopyBackFFmpegFilter");
            return new GpuCopyBackFFmpegConvert(deviceWithPools.Share(),
                inputMediaType,
                ChoosePixelFormat(outputFormats));
        }
    }

    private static ImageFormat ChoosePixelFormat(IEnumerable<ImageFormat> formats) =>
        formats.FirstOrDefault();
}
