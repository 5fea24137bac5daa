/*
 * Converts native images between pixel layouts through a swscale context kept for reuse; one lock
 * covers conversion and disposal, so Dispose cannot free the context during a conversion.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;
using static FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;

namespace MelraLin.Video.Filtering;

public sealed unsafe partial class VideoFormatConverterFFmpeg : IDisposable
{
    private readonly object _lock = new();
    private bool _disposed;

    /// <summary>
    /// Released with sws_freeContext and reset to null by Dispose.
    /// </summary>
    private SwsContext* _swScaleContext = null;

    public VideoFormatConverterFFmpeg(int scalingQuality = 2)
    {
        ScalingQuality = scalingQuality;
    }

    public int ScalingQuality { get; }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_disposed)
                return;

            if (_swScaleContext != null)
            {
                sws_freeContext(_swScaleContext);
                _swScaleContext = null;
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Takes ownership of both refs and disposes them on return, even when the converter is already
    /// disposed; a default ref throws before that point, so neither ref is disposed then.
    /// </summary>
    public void Convert(Ref<NativeImage> srcImage, Ref<NativeImage> dstImage, bool swapUv = false)
    {

        if (srcImage == default)
            throw new ArgumentNullException(nameof(srcImage));
        if (dstImage == default)
            throw new ArgumentNullException(nameof(dstImage));
        using var srcImageRef = srcImage;
        using (dstImage) // Dispose the dstImage ref when Convert returns.
        {
            lock (_lock)
            {
                ObjectDisposedException.ThrowIf(_disposed, this);

                SwScaleConvert(srcImage.Value, dstImage.Value, swapUv);
            }
        }
    }
}
