using System;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;

namespace MelraLin.Video.FFMS2;

/// <summary>
/// Maintains a sliding cache of decoded frames.
/// When temporal context is needed, each output frame also needs
/// the previous and next source frames. This class caches up to 3 frames
/// and reuses them when sequential frames are requested.
/// </summary>
public sealed class TemporalFrameCache : IDisposable
{
    private readonly Func<int, Ref<IVideoFrame>?> _decodeFrame;
    private readonly bool _needsTemporalContext;

    /// <summary>
    /// Null means nothing is cached; every reuse path below requires a value here and a non-null
    /// current frame.
    /// </summary>
    private int? _cachedSourceIndex;
    private Ref<IVideoFrame>? _cachedPrevFrame;
    private Ref<IVideoFrame>? _cachedCurFrame;
    private Ref<IVideoFrame>? _cachedNextFrame;

    public TemporalFrameCache(Func<int, Ref<IVideoFrame>?> decodeFrame, bool needsTemporalContext)
    {
        _decodeFrame = decodeFrame ?? throw new ArgumentNullException(nameof(decodeFrame));
        _needsTemporalContext = needsTemporalContext;
    }

    /// <summary>
    /// Gets the frame at the specified source index, along with temporal context (previous/next) if needed.
    /// </summary>
    public (Ref<IVideoFrame>? CurrentFrame, Ref<NativeImage>? PrevImage, Ref<NativeImage>? NextImage)
        GetFrame(int sourceFrameIndex)
    {
        // Check if we can reuse cached frames
        if (_cachedSourceIndex == sourceFrameIndex && _cachedCurFrame != null)
        {
            // Same frame requested again - return cached
            return (
                _cachedCurFrame.Value.Share(),
                _needsTemporalContext ? _cachedPrevFrame?.Value.ShareImage() : null,
                _needsTemporalContext ? _cachedNextFrame?.Value.ShareImage() : null
            );
        }

        // Check if we can slide the window forward (sequential access)
        if (_cachedSourceIndex != null && sourceFrameIndex == _cachedSourceIndex + 1 && _cachedCurFrame != null)
        {
            // Slide forward: prev <- cur, cur <- next, decode new next
            _cachedPrevFrame?.Dispose();
            // Ownership of the old current frame moves to prev, so it must not be disposed here.
            _cachedPrevFrame = _cachedCurFrame;
            
            if (_cachedNextFrame != null)
            {
                // Next is moved, not shared, so it is cleared to keep one owner per reference.
                _cachedCurFrame = _cachedNextFrame;
                _cachedNextFrame = null;
            }
            else
            {
                // Reached when next was never decoded, such as when temporal context is off.
                _cachedCurFrame = _decodeFrame(sourceFrameIndex);
            }

            // Decode new next frame
            _cachedNextFrame = _needsTemporalContext 
                ? _decodeFrame(sourceFrameIndex + 1) 
                : null;

            // Updated only after the window has shifted, so a throwing decode leaves the old index
            // with partly moved slots.
            _cachedSourceIndex = sourceFrameIndex;

            return (
                _cachedCurFrame?.Share(),
                _needsTemporalContext ? _cachedPrevFrame?.Value.ShareImage() : null,
                _needsTemporalContext ? _cachedNextFrame?.Value.ShareImage() : null
            );
        }

        // Sequential backward access (e.g., user scrubbing backward)
        if (_cachedSourceIndex != null && sourceFrameIndex == _cachedSourceIndex - 1 && _cachedCurFrame != null)
        {
            // Slide backward: next <- cur, cur <- prev, decode new prev
            _cachedNextFrame?.Dispose();
            // The old current frame becomes next; the previous next was disposed just above to
            // avoid a leak.
            _cachedNextFrame = _cachedCurFrame;
            
            if (_cachedPrevFrame != null)
            {
                _cachedCurFrame = _cachedPrevFrame;
                _cachedPrevFrame = null;
            }
            else
            {
                _cachedCurFrame = _decodeFrame(sourceFrameIndex);
            }

            // Decode new prev frame
            _cachedPrevFrame = _needsTemporalContext && sourceFrameIndex > 0
                ? _decodeFrame(sourceFrameIndex - 1)
                : null;

            _cachedSourceIndex = sourceFrameIndex;

            return (
                _cachedCurFrame?.Share(),
                _needsTemporalContext ? _cachedPrevFrame?.Value.ShareImage() : null,
                _needsTemporalContext ? _cachedNextFrame?.Value.ShareImage() : null
            );
        }

        // Cache miss - decode all needed frames fresh
        Reset();
        
        // Reset has already released all slots, so a null result leaves the cache empty except for
        // the index.
        _cachedCurFrame = _decodeFrame(sourceFrameIndex);
        _cachedSourceIndex = sourceFrameIndex;

        Ref<NativeImage>? prevImage = null;
        Ref<NativeImage>? nextImage = null;

        // Neighbours are skipped when the current frame failed to decode, so a miss costs at most
        // three decodes.
        if (_needsTemporalContext && _cachedCurFrame != null)
        {
            if (sourceFrameIndex > 0)
            {
                _cachedPrevFrame = _decodeFrame(sourceFrameIndex - 1);
            }
            // No upper bound check: past the last frame the decode delegate decides, and a null
            // result gives a null next image.
            _cachedNextFrame = _decodeFrame(sourceFrameIndex + 1);

            prevImage = _cachedPrevFrame?.Value.ShareImage();
            nextImage = _cachedNextFrame?.Value.ShareImage();
        }

        return (_cachedCurFrame?.Share(), prevImage, nextImage);
    }

    /// <summary>
    /// Clears all cached frames.
    /// </summary>
    public void Reset()
    {
        _cachedPrevFrame?.Dispose();
        _cachedCurFrame?.Dispose();
        _cachedNextFrame?.Dispose();
        _cachedPrevFrame = null;
        _cachedCurFrame = null;
        _cachedNextFrame = null;
        _cachedSourceIndex = null;
    }

    public void Dispose()
    {
        Reset();
    }
}
