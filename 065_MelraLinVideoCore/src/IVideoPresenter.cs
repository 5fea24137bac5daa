using System;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core
{
    /// <summary>
    /// Common interface for video frame presenters
    /// </summary>
    public interface IVideoPresenter : IDisposable
    {
        /// <summary>
        /// Informs a presenter that a new video frame is ready.
        /// </summary>
        /// <param name="videoFrame">
        /// The new frame.
        /// Depending on backend, this may get used directly or may
        /// get imported to whatever backend we've built.
        /// </param>
        /// <param name="canDelayCopy">
        /// True if we can assume that all video backends are prepared to
        /// block execution for some time waiting on a parallel disk operation.
        /// </param>
        void NotifyNewFrame(Ref<IVideoFrame> videoFrame, bool canDelayCopy);

        /// <summary>
        /// Clears the presenters image
        /// </summary>
        void NotifyClear();

        /// <summary>
        /// Pushes a frame plus its neighboring frames. <paramref name="temporalPrev"/> and
        /// <paramref name="temporalNext"/> are <strong>owned</strong>
        /// <see cref="NativeImage"/> refs (nullable) that the callee disposes.
        /// </summary>
        void NotifyNewFrameWithTemporal(
            Ref<IVideoFrame> videoFrame,
            Ref<NativeImage>? temporalPrev,
            Ref<NativeImage>? temporalNext,
            int fieldParity,
            bool canDelayCopy)
        {
            // Default implementation falls back to the non-temporal path and disposes the
            // neighbor refs so presenters that don't support the temporal override don't leak.
            temporalPrev?.Dispose();
            // Both neighbour refs are owned by this call, so they are released before falling back
            // even when a presenter ignores them; skipping this would leak them.
            temporalNext?.Dispose();
            // The field parity is dropped here, so presenters without a temporal override show the
            // frame exactly as the plain path would.
            NotifyNewFrame(videoFrame, canDelayCopy);
        }
    }
}
