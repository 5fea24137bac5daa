/*
 * Contract for capturing the screen. The caller sets the output file, an integer frame rate, the
 * source window handle, pan-and-zoom, mouse pointer capture and an audio input Filter from
 * DirectX.Capture, then starts, pauses or stops the capture. Its started, paused and stopped
 * events pass an IGraph, even though this interface does not extend IGraph.
 */
using System;
using DirectX.Capture;

namespace TelnoRen.Video.Interfaces
{
    public interface IGraphScreenCapture
    {
        TimeSpan Duration { get; }
        string OutputFilename { get; set; }
        Int32 FramesPerSecond { get; set; }

        Boolean PanAndZoom { get; set; }

        IntPtr SourceWindowHandle { get; set; }

        Boolean CaptureMousePointer { get; set; }

        Filter AudioInput { get; set; }

        event Action<IGraph> GraphStarted;
        event Action<IGraph> GraphPaused;
        event Action<IGraph> GraphStopped;

        void StartCapture();
        void StopCapture();
        void PauseCapture();
    }
}
