using FFmpeg.AutoGen.Bindings.DllImport;

using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.FFmpeg.Encoder;

/// <summary>
/// A sample FIFO in the media type's sample format and channel count. outputFrameSize must be
/// greater than zero.
/// </summary>
internal sealed unsafe class AudioFifo : IDisposable
{
    private AVAudioFifo* _audioFifo;
    private readonly AudioMediaType _mediaType;
    private readonly int _outputFrameSize;
    private bool _isDisposed;
    private long _pts;

    public AudioFifo(AudioMediaType mediaType, int outputFrameSize)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(outputFrameSize);

        _mediaType = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
        _outputFrameSize = outputFrameSize;

        // It starts with room for 1 sample, and av_audio_fifo_write grows the buffer as samples
        // are added.
        _audioFifo = ffmpeg.av_audio_fifo_alloc(mediaType.AudioFormat.GetFFmpegFormat(), mediaType.NumChannels, 1);
        if (_audioFifo == null)
        {
            throw new FFmpegAllocationException("Failed to allocate audio FIFO buffer");
        }
    }

    public void Dispose()
    {
        Dispose(isDisposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The native buffer is freed whether this is called from Dispose or the finalizer. _isDisposed
    /// makes any repeat call do nothing.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            if (_audioFifo != null)
            {
                ffmpeg.av_audio_fifo_free(_audioFifo);
                _audioFifo = null;
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }


    ~AudioFifo()
    {
        Dispose(isDisposing: false);
    }
}
