// Lifted unchanged from CaptureSources.cs, which is left out of the build (it also holds older copies of four interfaces of 064 src/Video).
using System;
using MelraLin.Utils.Utils;

namespace MelraLin.Video.Core;

public interface IVideoPresenterFramePush : IVideoPresenter, IDisposable
{
    /// <summary>
    /// canDelayCopy tells the presenter whether it may copy the frame later instead of during this
    /// call.
    /// </summary>
    void NotifyNewFrame (IRef<IVideoFrame> videoFrame,
        bool canDelayCopy);
}
