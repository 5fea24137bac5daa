// Stand-in for MediaFoundation.NET (COM interop for Media Foundation): the Enhanced Video Renderer's interfaces
// the callers set it up through. There is no Media Foundation here, so no renderer implements them; a custom
// presenter of the program's own may.
using System;
using MediaFoundation.Transform;

namespace MediaFoundation.EVR
{
    /// <summary>The EVR's presenter; the callers only hand one to the renderer.</summary>
    public interface IMFVideoPresenter
    {
    }

    /// <summary>Sets the EVR's mixer and presenter (null keeps the default one); returns an HRESULT.</summary>
    public interface IMFVideoRenderer
    {
        int InitializeRenderer(IMFTransform pVideoMixer, IMFVideoPresenter pVideoPresenter);
    }

    /// <summary>The presenter's display settings; returns HRESULTs.</summary>
    public interface IMFVideoDisplayControl
    {
        /// <summary>Sets the window the presenter draws into (or takes its monitor from).</summary>
        int SetVideoWindow(IntPtr hwndVideo);
    }

    /// <summary>The EVR filter's input stream count; returns an HRESULT.</summary>
    public interface IEVRFilterConfig
    {
        int SetNumberOfStreams(int dwMaxStreams);

        int GetNumberOfStreams(out int pdwMaxStreams);
    }
}
