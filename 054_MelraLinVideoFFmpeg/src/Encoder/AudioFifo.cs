/*
 * Collects audio samples from frames of any length in an FFmpeg audio FIFO and hands them back as
 * frames of one fixed size. WriteToFifo appends samples. ReadFromFifo drains them in chunks of
 * outputFrameSize and stamps each chunk with a running sample count kept in _pts, so timestamps
 * carry on across calls. The FIFO pointer belongs to this object and is freed once, by Dispose or
 * by the finalizer.
 */
using FFmpeg.AutoGen.Bindings.DllImport;

using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.FFmpeg.Utils;

namespace MelraLin.Video.FFmpeg.Encoder;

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

        // The FIFO starts with room for a single sample and grows on each write. Its sample format
        // and NumChannels must match the frames written, and also the frames that ReadFromFifo
        // builds from ChannelLayout.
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

    private void Dispose(bool isDisposing)
    {
        try
        {
            // _isDisposed is set in finally, so a later Dispose or finalizer call returns here and
            // never frees the FIFO twice.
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

    /// <summary>
    /// Appends all samples of the frame; the FIFO grows as needed.
    /// </summary>
    public void WriteToFifo(AVFrameWrapper frame)
    {
        ArgumentNullException.ThrowIfNull(frame);
        var avFrame = frame.AVFrame;
        var written = ffmpeg.av_audio_fifo_write(_audioFifo, (void**)avFrame->extended_data, avFrame->nb_samples);
        FFMpegHelper.ThrowExceptionForErr(written, "av_audio_fifo_write");
        // A short write that returned no error code still means the FIFO could not grow to hold
        // every sample, so it is reported as an allocation failure.
        if (written < avFrame->nb_samples)
        {
            throw new FFmpegAllocationException("av_audio_fifo_write");
        }
    }

    /// <summary>
    /// Hands out frames of exactly the output frame size while the FIFO holds that many samples; with
    /// flush the remainder follows as a last, shorter frame. The frames are numbered by sample from 0
    /// (pts in 1/sample rate, moved to dstTimeBase) and disposed after the callback.
    /// </summary>
    public void ReadFromFifo(AVRational dstTimeBase, Action<AVFrameWrapper> callback, bool flush)
    {
        ArgumentNullException.ThrowIfNull(callback);
        while (true)
        {
            var count = Math.Min(ffmpeg.av_audio_fifo_size(_audioFifo), _outputFrameSize);
            // Example: with a frame size of 1024 and 2500 queued samples, two full frames go out
            // and 452 remain. Without flush the loop stops there. With flush a 452-sample frame
            // follows, and the next pass sees 0 and returns.
            if (count <= 0 || (count < _outputFrameSize && !flush))
            {
                return;
            }

            using var frame = new AVFrameWrapper();
            var avFrame = frame.AVFrame;
            avFrame->nb_samples = count;
            avFrame->format = (int)_mediaType.AudioFormat.GetFFmpegFormat();
            avFrame->sample_rate = _mediaType.SampleRate;
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_channel_layout_from_mask(&avFrame->ch_layout, (ulong)_mediaType.ChannelLayout), "av_channel_layout_from_mask");
            // Format, sample rate, sample count and layout are set first because
            // av_frame_get_buffer sizes the sample planes from them.
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_frame_get_buffer(avFrame, 0), "av_frame_get_buffer");

            var read = ffmpeg.av_audio_fifo_read(_audioFifo, (void**)avFrame->extended_data, count);
            FFMpegHelper.ThrowExceptionForErr(read, "av_audio_fifo_read");

            // Example: at 48000 Hz with a destination time base of 1/90000, the frame that starts
            // at sample 1024 gets pts 1920.
            avFrame->pts = ffmpeg.av_rescale_q(_pts, new AVRational { num = 1, den = _mediaType.SampleRate }, dstTimeBase);
            _pts += read;
            callback(frame);
        }
    }
}
