/*
 * A disposable sink that takes each new IVideoFrame through NewFrame and can clear the frame it
 * currently holds.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoRendererFramePtr : IDisposable
    {
        void NewFrame(IVideoFrame obj);
        void ClearFrame();
    }
}
