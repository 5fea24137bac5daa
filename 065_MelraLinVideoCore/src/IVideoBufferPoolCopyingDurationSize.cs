using System;

namespace MelraLin.Video.Core;

/// <summary>
/// Pool sized by capture duration instead of frame count.
/// </summary>
public interface IVideoBufferPoolCopyingDurationSize : IVideoBufferPoolCopying
{
    /// <summary>
    /// Allows a "capture duration" feature.  We will attempt to resize internal buffers automatically based on the duration 
    /// being captured for performance/memory efficiency reasons.
    /// </summary>
    void Resize( TimeSpan maxDuration );
}
