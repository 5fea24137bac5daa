using System.Collections.Concurrent;
using System.Threading.Channels;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Encoder;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MotionCatalyst.Logging;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using ffmpeg = FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;

namespace MelraLin.Video.Encoding;

public sealed class VideoFramesEncoder : IDisposable
{
    readonly FileInfo _dstFile;
    readonly VideoStreamSetup _videoStreamSetup;
    readonly AudioStreamSetup? _audioStreamSetup;
    readonly FFEncoderOptions _encoderOptions;
    readonly VideoFileContainerFormat _fileContainerFormat;

    readonly IVideoFilterChain _videoFilterChain;
    readonly Adapter? _adapter;
    bool _isDisposed;

    internal VideoFramesEncoder(
        FileInfo dstFile,
        VideoFileContainerFormat? fileContainerFormat,
        VideoStreamSetup videoStreamSetup,
        AudioStreamSetup? audioStreamSetup,
        FFEncoderOptions encoderOptions,
        IVideoFilterChain videoFilterChain,
        bool encodeWithAR = false,
        Adapter? adapter = null)
    {
        ArgumentNullException.ThrowIfNull(videoStreamSetup);
        ArgumentNullException.ThrowIfNull(encoderOptions);
        _dstFile = dstFile ?? throw new ArgumentNullException(nameof(dstFile));
        _videoStreamSetup = videoStreamSetup;
        _audioStreamSetup = audioStreamSetup;
        _encoderOptions = encoderOptions;
        _videoFilterChain = videoFilterChain;
        _adapter = adapter;
        _fileContainerFormat =
            fileContainerFormat ?? VideoFileContainerFormatHelper.GuessFileContainerFromExtension(dstFile.Extension) ?? default;

        // Color is ignored in this check. Any other mismatch between the filter output and the
        // encoder's accepted formats fails at construction.
        if (!_encoderOptions.AcceptedVideoFormats.Any(f =>
                VideoFormatComparer.IgnoreColorComparer.Equals(f, _videoFilterChain.OutputMediaType.ImageFormat)))
        {
            throw new ArgumentException("filter chain output OutputMediaType.VideoFormat is not accepted by encoder");
        }
    }

    /// <summary>
    /// D3D11 device the filter chain is going to use. Null for CPU-pipeline filter chains.
    /// </summary>
    public SharpDX.Direct3D11.Device? FilterChainInputDevice => (_videoFilterChain as VideoFilterChainGpu)?.InputDevice;

    /// <inheritdoc cref="IVideoFilterChain.AppliesColorCorrectionMatrix"/>
    public bool AppliesColorCorrectionMatrix => _videoFilterChain.AppliesColorCorrectionMatrix;

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _videoFilterChain.Dispose();
        }
        finally
        {
            // The flag is set even when the chain's Dispose throws, so a second call does not
            // dispose the chain again.
            _isDisposed = true;
        }
    }

    public IVideoEncoder StartEncoding(CancellationToken ct)
    {
        var encoder = new FFmpegEncoder(
            _videoFilterChain,
            _videoStreamSetup.MediaType,
            _videoStreamSetup.TimeBase.TimeBase,
            _audioStreamSetup?.MediaType,
            _audioStreamSetup?.TimeBase.TimeBase ?? default,
            _dstFile,
            _encoderOptions,
            _fileContainerFormat,
            ct,
            _adapter
        );
        return encoder;
    }
    
    
    public Task<int> EncodeFramesAsync(IEnumerable<Ref<IVideoFrame>> videoFrames, TimeSpan startTime,
        IProgress<int>? progress = null, CancellationToken ct = default)
    => EncodeFramesAsync(videoFrames, startTime, progress, passObserver: null, ct);

    /// <summary>
    /// Encodes <paramref name="videoFrames"/> using an <see cref="IEncodePassObserver"/>
    /// that fires as soon as the returned <see cref="Task"/> reaches the front of the
    /// shared encode-thread queue. The non-observer overload above is a thin wrapper
    /// that delegates here with a null observer.
    /// </summary>
    public async Task<int> EncodeFramesAsync(
        IEnumerable<Ref<IVideoFrame>> videoFrames,
        TimeSpan startTime,
        IProgress<int>? progress,
        IEncodePassObserver? passObserver,
        CancellationToken ct)
    {
        var taskFactory = TaskFactoryWithConcurrencyLimitCache
            .GetTaskFactory(_encoderOptions);

        // Submitted fires the instant the caller hands us the frame stream, before the
        // encode can start. The gap between Submitted and Started is the time this pass spent
        // waiting for an encoder thread.
        passObserver?.Submitted();

        var start = new QueuedStart();
        var encodeTask = taskFactory.StartNew(() =>
        {
            // TryRun and the abandon callback both compare-and-swap from Queued, so a pass either
            // runs or is abandoned, never both.
            if (!start.TryRun())
            {
                // The pass was abandoned while it was still queued, so it must not run.
                throw new OperationCanceledException(ct);
            }

            using var encode = RunningEncodes.Default.Begin(_encoderOptions.VideoAvCodecName, ct);
            if (passObserver != null)
            {
                passObserver.Started();
                // The throw comes after Started, so the observer sees the start even when the pass
                // was cancelled while it waited.
                ct.ThrowIfCancellationRequested();
            }
            var timeStampChecker = new MelraLin.Utils.Utils.MonotonicCheckerIncreasingStrictLong();
            using var encoder = StartEncoding(ct);

            int numInputFrames = 0;
            foreach (var videoFrame in videoFrames)
            {
                // Every frame is disposed, cancelled or not. Skipping instead of breaking drains
                // the rest of the stream, so those frames are disposed too.
                using var _ = videoFrame;
                if (ct.IsCancellationRequested)
                    continue;
                timeStampChecker.AssertMonotonicNext(videoFrame.Value.MediaTimeStart.Ticks);
                // Share passes the encoder its own reference, so it can keep the frame after this
                // loop disposes its copy.
                encoder.EncodeVideoFrame(videoFrame.Share(), -startTime, progress);
                numInputFrames++;
            }
            ct.ThrowIfCancellationRequested();
            // Cancellation is checked first, so a cancelled encode with no output throws
            // OperationCanceledException and not NoVideoFrameEncodedException.
            ThrowIfNoFrameWasEncoded(numInputFrames, encoder.NumEncodedVideoFrames, ct);
            return encoder.NumEncodedVideoFrames;
        }, ct);

        return await start.AwaitUnlessAbandonedAsync(encodeTask, ct);
    }

    public async Task<int> EncodeFramesAsync(Channel<Ref<IVideoFrame>> videoFrames, TimeSpan startTime,
        IProgress<int>? progress = null, CancellationToken ct = default)
    {
        var taskFactory = TaskFactoryWithConcurrencyLimitCache
            .GetTaskFactory(_encoderOptions);
        
        // The lambda reads the channel synchronously, so the whole encode keeps its encoder thread
        // and the concurrency limit covers every open encoder.
        return await taskFactory.StartNew(
            () =>
            {
                using var encode = RunningEncodes.Default.Begin(_encoderOptions.VideoAvCodecName, ct);
                var timeStampChecker = new MelraLin.Utils.Utils.MonotonicCheckerIncreasingStrictLong();
                using var encoder = StartEncoding(ct);

                int numInputFrames = 0;
                var reader = videoFrames.Reader;
                while (reader.WaitToReadAsync(ct).AsTask().GetAwaiter().GetResult())
                {
                    while (reader.TryRead(out var videoFrame))
                    {
                        using var _ = videoFrame;
                        timeStampChecker.AssertMonotonicNext(videoFrame.Value.MediaTimeStart.Ticks);
                        encoder.EncodeVideoFrame(videoFrame.Share(), -startTime, progress);
                        numInputFrames++;
                        // The frame that was just read is encoded before cancellation is checked.
                        ct.ThrowIfCancellationRequested();
                    }
                }

                ThrowIfNoFrameWasEncoded(numInputFrames, encoder.NumEncodedVideoFrames, ct);
                return encoder.NumEncodedVideoFrames;
            },
            ct);
    }

    /// <summary>
    /// Decides whether a queued pass of
    /// <see cref="EncodeFramesAsync(IEnumerable{Ref{IVideoFrame}}, TimeSpan, IProgress{int}?, IEncodePassObserver?, CancellationToken)"/>
    /// starts or is abandoned. <see cref="Interlocked"/> makes sure only one of the two happens.
    /// </summary>
    sealed class QueuedStart
    {
        const int Queued = 0, Running = 1, Abandoned = 2;
        int _state;

        public bool TryRun() => Interlocked.CompareExchange(ref _state, Running, Queued) == Queued;

        /// <summary>
        /// Returns the encode's own result, or throws <see cref="TaskCanceledException"/> once
        /// <paramref name="ct"/> is cancelled while the pass is still queued. At that point the
        /// pass is marked abandoned, and when it is eventually dequeued it throws before it
        /// raises <see cref="IEncodePassObserver.Started"/>.
        /// </summary>
        public async Task<int> AwaitUnlessAbandonedAsync(Task<int> encode, CancellationToken ct)
        {
            // A token that can never be cancelled has nothing to abandon, so the encode is simply
            // awaited.
            if (ct.CanBeCanceled)
            {
                // Continuations run asynchronously so the caller does not resume inside the
                // cancellation callback.
                var abandoned = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                var registration = ct.Register(() =>
                {
                    // Only a pass that has not started yet is abandoned.
                    if (Interlocked.CompareExchange(ref _state, Abandoned, Queued) == Queued)
                    {
                        abandoned.TrySetResult();
                    }
                });
                try
                {
                    if (await Task.WhenAny(encode, abandoned.Task) != encode)
                    {
                        throw new TaskCanceledException(
                            "The encode was cancelled while it waited for an encoder thread.", null, ct);
                    }
                }
                finally
                {
                    await registration.DisposeAsync();
                }
            }
            // When the encode won the race, or the pass had already started, its own result or
            // exception comes from here.
            return await encode;
        }
    }

    private void ThrowIfNoFrameWasEncoded(int numInputFrames, int numEncodedFrames, CancellationToken ct)
    {
        if (numInputFrames > 0 && numEncodedFrames == 0)
        {
            // Zero output after cancellation counts as cancelled, not as a filter failure.
            ct.ThrowIfCancellationRequested();
            var chainRejects = _videoFilterChain.DescribeDecoderRejects();
            if (chainRejects is not null)
            {
                // A leading space is added only when the chain has something to report, so the
                // message keeps one space between sentences.
                chainRejects = " " + chainRejects;
            }
            throw new NoVideoFrameEncodedException(
                $"None of the {numInputFrames} frames for {_dstFile.Name} came out of the filter chain, so the file has no video.{chainRejects}");
        }
    }
}
