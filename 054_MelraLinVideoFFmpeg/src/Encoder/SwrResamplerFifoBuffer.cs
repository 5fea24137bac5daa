/*
 * Links a SwrResampler to an AudioFifo sized to the encoder's frame size, so input frames of any
 * length are converted and then handed out in frames of the size the FIFO is set up for. Calling
 * Resample with a null frame sends nothing new and asks the FIFO to flush what it still holds.
 */
using System;
using MelraLin.Video.FFmpeg.Utils;

namespace MelraLin.Video.FFmpeg.Encoder;

internal sealed class SwrResamplerFifoBuffer : IDisposable
{
    private readonly AudioFifo _audioFifo;
    private readonly SwrResampler _resampler;

    private bool _isDisposed;

    public SwrResamplerFifoBuffer(MotionCatalyst.DomainModel.Video.AudioMediaType srcMediaType, MotionCatalyst.DomainModel.Video.AudioMediaType dstMediaType, int outputFrameSize)
    {
        ArgumentNullException.ThrowIfNull(srcMediaType);
        ArgumentNullException.ThrowIfNull(dstMediaType);

        // A frame size of zero or less is rejected before any native resources are created.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(outputFrameSize);

        _resampler = new SwrResampler(srcMediaType, dstMediaType);
        _audioFifo = new AudioFifo(dstMediaType, outputFrameSize);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The FIFO is disposed before the resampler; the finally block marks the object as
            // disposed even if either one throws.
            _audioFifo.Dispose();
            _resampler.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public unsafe void Resample(AVFrame* srcFrame, AVRational? srcTimeBase, AVRational dstTimeBase, Action<AVFrameWrapper> callback)
    {
        if (srcFrame is not null)
        {
            using AVFrameWrapper resampled = _resampler.Resample(srcFrame, srcTimeBase!.Value);
            _audioFifo.WriteToFifo(resampled);
        }

        bool flush = srcFrame is null;

        // Reads on every call, so frames that are already complete reach the callback at once;
        // flush is true only for a null frame.
        _audioFifo.ReadFromFifo(dstTimeBase, callback, flush);
    }
}
