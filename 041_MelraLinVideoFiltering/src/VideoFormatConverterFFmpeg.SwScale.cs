using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;

namespace MelraLin.Video.Filtering;

public sealed unsafe partial class VideoFormatConverterFFmpeg
{
    /// <summary>
    /// Converts (and scales, if the sizes differ) the source image into the destination image's
    /// format and size with libswscale. The context is cached and rebuilt only when sizes or
    /// formats change; ScalingQuality is the swscale flag set (2 = bilinear). Flipped images are
    /// read and written bottom-up through negative strides; swapUv swaps the source chroma planes.
    /// The caller holds _lock.
    /// </summary>
    private void SwScaleConvert(NativeImage srcImage, NativeImage dstImage, bool swapUv)
    {
        var srcMediaType = srcImage.MediaType;
        var dstMediaType = dstImage.MediaType;

        _swScaleContext = global::FFmpeg.AutoGen.ffmpeg.sws_getCachedContext(_swScaleContext,
            srcMediaType.Size.Width, srcMediaType.Size.Height, srcMediaType.ImageFormat.PixelFormat.GetFFmpegFormat(),
            dstMediaType.Size.Width, dstMediaType.Size.Height, dstMediaType.ImageFormat.PixelFormat.GetFFmpegFormat(),
            ScalingQuality, null, null, null);
        if (_swScaleContext == null)
        {
            throw new FFmpegException("sws_getCachedContext failed");
        }

        Span<nint> srcData = stackalloc nint[8];
        Span<int> srcLineSize = stackalloc int[8];
        Span<nint> dstData = stackalloc nint[8];
        Span<int> dstLineSize = stackalloc int[8];
        AVFrameWrapper.FillDataAndLineSizes(srcImage, srcMediaType, ref srcData, ref srcLineSize, swapUv);
        AVFrameWrapper.FillDataAndLineSizes(dstImage, dstMediaType, ref dstData, ref dstLineSize);

        var srcSlice = new byte*[4];
        var srcStride = new int[4];
        var dst = new byte*[4];
        var dstStride = new int[4];
        for (var i = 0; i < 4; i++)
        {
            srcSlice[i] = (byte*)srcData[i];
            srcStride[i] = srcLineSize[i];
            dst[i] = (byte*)dstData[i];
            dstStride[i] = dstLineSize[i];
        }

        var ret = sws_scale(_swScaleContext, srcSlice, srcStride, 0, srcMediaType.Size.Height, dst, dstStride);
        FFMpegHelper.ThrowExceptionForErr(ret, nameof(sws_scale));
    }
}
