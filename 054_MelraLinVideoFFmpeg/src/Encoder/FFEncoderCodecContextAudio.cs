using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe class FFEncoderCodecContextAudio : FFEncoderCodecContext
{
    private bool _disposed;
    private SwrResamplerFifoBuffer? _resamplerFifoBuffer;

    /// <summary>
    /// The resampler buffer is released only on explicit dispose. The base always frees the codec
    /// context, even if that release throws.
    /// </summary>
    protected override void Dispose(bool isDisposing)
    {
        try
        {
            if (!_disposed)
            {
                if (isDisposing)
                {
                    _resamplerFifoBuffer?.Dispose();
                    _resamplerFifoBuffer = null;
                }
            }
        }
        finally
        {
            base.Dispose(isDisposing);
            _disposed = true;
        }
    }

}
