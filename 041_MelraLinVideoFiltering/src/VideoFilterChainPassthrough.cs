/*
 * Passes frames through unchanged: Push queues a share of each frame, TryReceive pops them in
 * arrival order, and Configure only records the input type as the output type.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public sealed class VideoFilterChainPassthrough : IVideoFilterChain
{
    bool _isDisposed;

    public ImageMediaType? OutputMediaType { get; private set; }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The finally marks the chain disposed even when a frame's Dispose throws, leaving the
        // remaining frames queued.
        try
        {
            while (_outFrames.Count > 0)
            {
                var videoFrame = _outFrames.RemoveFromFront();
                videoFrame.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }
    public void Push(Ref<IVideoFrame> inputFrame)
    {
        // The caller's ref is disposed on return, so the queue keeps its own share.
        using var _ = inputFrame;
        _outFrames.AddToBack(inputFrame.Share());
    }

    /// <summary>Non-blocking try-pop. Returns false immediately when no frame is currently available.</summary>
    public bool TryReceive([System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out Ref<IVideoFrame>? outFrameRef)
    {
        if (_outFrames.Count > 0)
        {
            var videoFrame = _outFrames.RemoveFromFront();
            outFrameRef = videoFrame;
            return true;
        }

        outFrameRef = default;
        return false;
    }

    public bool Configure(ImageMediaType inputMediaType, ImageProcessingTransforms inputTransforms, params ImageFormat[] outputFormats)
    {
        OutputMediaType = inputMediaType;
        return true;
    }

    private readonly Nito.Collections.Deque<Ref<IVideoFrame>> _outFrames = [];
    /// <summary>
    /// One tick is 1/10,000,000 s, the 100 ns unit TimeSpan uses.
    /// </summary>
    public Rational OutputTimeBase { get; private set; } = new Rational(1, 10_000_000);
}
