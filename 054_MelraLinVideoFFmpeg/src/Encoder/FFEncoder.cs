/*
 * Writes a media file through FFmpeg. The constructor allocates the output format context, sets
 * its maximum interleave delta and wraps it in an output file, then logs the format description.
 * Streams are added with consecutive indices and kept in a list, and metadata goes onto the
 * container. StartEncoding writes the header once, marks every added stream started and returns a
 * disposable. Disposing that disposable finishes each stream and writes the trailer. Dispose runs
 * that finisher if it has not run yet, then releases the streams, the file and the context. Start,
 * finish and dispose share one lock.
 */
using System.Runtime.ExceptionServices;
using System.Threading;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe class FFEncoder : IDisposable
{
    public FFEncoder(FileInfo dstFilename, VideoFileContainerFormat? fileContainerFormat)
    {
        DstFilename = dstFilename ?? throw new ArgumentNullException(nameof(dstFilename));
        // When fileContainerFormat is null, the format context guesses the container from the file
        // extension. The context must exist before the output file, which is built on it.
        _formatContext = new FFEncoderAVFormatContext(dstFilename, fileContainerFormat)
        {
            MaxInterleaveDelta = 2.s()
        };

        _outputFileContext = new FFEncoderOutputFile(dstFilename, _formatContext);
        // The last argument 1 marks this as an output description. It runs before any stream is
        // added, so only the container is listed.
        ffmpeg.av_dump_format(_formatContext.Context, 0, dstFilename.FullName, 1);
    }

    ~FFEncoder()
    {
        Dispose(false);
    }

    private bool _disposed;
    /// <summary>
    /// Set when FinishEncoding throws. Dispose then ignores errors from closing the output file,
    /// because a failed finish leaves the file incomplete.
    /// </summary>
    private bool _finishFailed;
    /// <summary>
    /// Stays null until StartEncoding succeeds. A second StartEncoding is refused while it is set,
    /// and Dispose clears it.
    /// </summary>
    private IDisposable? _finishEncoding;

    public FileInfo DstFilename { get; }

    internal FFEncoderAVFormatContext FormatContext => _formatContext;
    internal FFEncoderOutputFile OutputFile => _outputFileContext;

    private readonly FFEncoderAVFormatContext _formatContext;
    private readonly FFEncoderOutputFile _outputFileContext;
    /// <summary>
    /// Post-incremented by each Add method, so the first stream gets index 0, the next 1, and so on
    /// in the order they are added.
    /// </summary>
    private int _streamCount = 0;
    private readonly List<FFEncoderOutputStream> _streams = [];
    /// <summary>
    /// Dispose holds this lock while it triggers FinishEncoding, which enters it again on the same
    /// thread. That works because System.Threading.Lock allows the same thread to re-enter it.
    /// </summary>
    private readonly Lock _syncRoot = new();

    public IFFStreamEncode AddAudioStream(AudioMediaType audioMediaType, AVRational requestedStreamTimeBase,FFEncoderOptions encoderOptions)
    {

        ArgumentNullException.ThrowIfNull(audioMediaType);
        ArgumentNullException.ThrowIfNull(encoderOptions);

        var stream = new FFEncoderOutputStreamAudio(
            _streamCount++, 
            _formatContext,
            audioMediaType,
            encoderOptions.AudioAvCodec,
            requestedStreamTimeBase,
            encoderOptions);

        _streams.Add(stream);

        return stream;
    }

    /// <summary>
    /// Sets a format-level metadata key-value pair on the output container.
    /// Must be called after constructing the FFEncoder and after adding streams,
    /// but before calling StartEncoding.
    /// </summary>
    /// <remarks>
    /// This writes to the container's metadata (ffmpeg's hierarchical metadata: format → program → stream).
    /// Format-level metadata applies to the entire file and is inherited by all streams.
    /// To read the metadata back, use the container's metadata property.
    /// </remarks>
    public void SetFormatMetadata(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(value);

        // av_dict_set may reallocate the dictionary, so its pointer is copied out, updated by
        // address and written back. The write-back comes before the error check, so the context
        // keeps whatever pointer FFmpeg left. With flags 0, an existing key is overwritten.
        AVDictionary* metadata = _formatContext.Context->metadata;
        var result = ffmpeg.av_dict_set(&metadata, key, value, 0);
        _formatContext.Context->metadata = metadata;

        if (result < 0)
        {
            throw new FFmpegException(result, $"Failed to set format metadata: {key}={value}");
        }
    }

    /// <summary>
    /// Sets multiple format-level metadata key-value pairs on the output container.
    /// </summary>
    public void SetFormatMetadata(IDictionary<string, string> metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        // Stops at the first failing pair, leaving the pairs set before it in place.
        foreach (var kvp in metadata)
        {
            SetFormatMetadata(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Deprecated alias for <see cref="SetFormatMetadata(string, string)"/>.
    /// Please use <see cref="SetFormatMetadata"/> instead.
    /// </summary>
    [Obsolete("Use SetFormatMetadata instead. This method writes to format-level metadata, not stream-level metadata.")]
    public void SetStreamMetadata(string key, string value) => SetFormatMetadata(key, value);

    /// <summary>
    /// Deprecated alias for <see cref="SetFormatMetadata(IDictionary{string, string})"/>.
    /// Please use <see cref="SetFormatMetadata"/> instead.
    /// </summary>
    [Obsolete("Use SetFormatMetadata instead. This method writes to format-level metadata, not stream-level metadata.")]
    public void SetStreamMetadata(IDictionary<string, string> metadata) => SetFormatMetadata(metadata);

    public IFFStreamRaw AddRawVideoStream(
        ImageMediaType imageMediaType,
        AVRational requestedStreamTimeBase)
    {
        ArgumentNullException.ThrowIfNull(imageMediaType);

        // A raw stream gets no codec and no encoder options (null).
        var stream = new FFEncoderOutputStreamVideo(
            _streamCount++, 
            _formatContext,
            imageMediaType,
            requestedStreamTimeBase, 
            null);
        _streams.Add(stream);

        return stream;
    }

    public IFFStreamEncode AddVideoStream(
        ImageMediaType imageMediaType,
        AVRational requestedStreamTimeBase,
        FFEncoderOptions encoderOptions)
    {
        ArgumentNullException.ThrowIfNull(imageMediaType);
        ArgumentNullException.ThrowIfNull(encoderOptions);

        var stream = new FFEncoderOutputStreamVideo(
            _streamCount++, 
            _formatContext,
            imageMediaType,
            encoderOptions.VideoAvCodec,
            requestedStreamTimeBase,
            encoderOptions);
        _streams.Add(stream);

        return stream;
    }

    public IFFStreamEncode AddVideoStream(
        ImageMediaType imageMediaType,
        AVRational requestedStreamTimeBase,
        FFEncoderOptions encoderOptions,
        AVBufferRef* hwframeCtxRef,
        AVBufferRef* hwDeviceCtxRef = null,
		IReadOnlyDictionary<string, string>? extraCodecParameters = null)
    {
        ArgumentNullException.ThrowIfNull(imageMediaType);
        ArgumentNullException.ThrowIfNull(encoderOptions);

        var stream = new FFEncoderOutputStreamVideo(
            _streamCount++, 
            _formatContext,
            imageMediaType,
            encoderOptions.VideoAvCodec,
            requestedStreamTimeBase,
            encoderOptions, 
            hwframeCtxRef,
            hwDeviceCtxRef,
            extraCodecParameters);

        _streams.Add(stream);

        return stream;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public IDisposable StartEncoding()
    {
        using var _ = _syncRoot.EnterScope();
        if (_finishEncoding != null)
        {
            throw new InvalidOperationException("Encoding already started");
        }

        AVDictionary* opt = null;
        // Streams added after this call are never marked started, so every stream must be added
        // first. Metadata is written as part of this header.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.avformat_write_header(_formatContext.Context, &opt));

        foreach (var stream in _streams)
        {
            // Reached only if the header was written without error.
            stream.MarkStarted();
        }


        // The Rx disposable runs FinishEncoding at most once, so disposing the returned object
        // again does nothing.
        _finishEncoding = System.Reactive.Disposables.Disposable.Create(this.FinishEncoding);
        return _finishEncoding;
    }

    private void Dispose(bool isDisposing)
    {
        using var _ = _syncRoot.EnterScope();
        if (_disposed)
        {
            return;
        }

        try
        {
            // The finalizer path (false) releases nothing here and only marks the encoder
            // disposed.
            if (isDisposing)
            {
                Exception? exceptionWhileDispose = null;

                try
                {
                    // An error from finishing is held back, so the streams, the file and the
                    // context are still released before it is rethrown.
                    _finishEncoding?.Dispose();
                }
                catch (Exception e)
                {
                    exceptionWhileDispose = e;
                }

                _finishEncoding = null;

                foreach (var stream in _streams)
                {
                    try
                    {
                        stream?.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Errors from disposing a stream are logged but not rethrown, so one bad
                        // stream cannot block the others.
                        Log.Video.Error(e, "Failed to dispose stream");
                    }
                }

                _streams.Clear();

                try
                {
                    _outputFileContext.Dispose();
                }
                catch (Exception) when (_finishFailed)
                {
                }
                finally
                {
                    // The format context is released even if closing the output file throws.
                    _formatContext.Dispose();
                }

                if (exceptionWhileDispose != null)
                {
                    // Rethrows the finishing error with its original stack trace.
                    ExceptionDispatchInfo.Throw(exceptionWhileDispose);
                }
            }
        }
        finally
        {
            // Set even when disposal throws, so any later Dispose returns at once.
            _disposed = true;
        }
    }

    private void FinishEncoding()
    {
        using var _ = _syncRoot.EnterScope();
        // During Dispose the flag is still false at this point, so the finisher Dispose triggers
        // is allowed to run.
        ObjectDisposedException.ThrowIf(_disposed, this);

        try
        {
            foreach (var stream in _streams)
            {
                // Each stream is finished before the trailer is written, so their remaining
                // packets reach the muxer first.
                stream.Finish();
            }

            _formatContext.WriteTrailer();
            return;
        }
        catch (Exception)
        {
            _finishFailed = true;
            throw;
        }
    }


}
