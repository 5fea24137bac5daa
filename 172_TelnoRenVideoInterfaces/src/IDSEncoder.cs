/*
 * Declares an encoder driven through DirectShowLib graph objects. It has Create, Render, Derender
 * and Destroy, declared in that order. Render wires the encoder into a graph from a video and an
 * audio input filter. The output file name, frame rate and input and output rectangles are plain
 * settable properties.
 */
using DirectShowLib;
using Win32 = TelnoRen.Utilities.Interop.Win32;

namespace TelnoRen.Video.Interfaces
{
    public interface IDSEncoder
    {
        void Create();

        /// <summary>
        /// The pin indexes are optional and default to 0 when the caller leaves them out. Each
        /// input filter comes with its own enable flag.
        /// </summary>
        void Render(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter, bool enableVideo, bool enableAudio, int videoPin = 0, int audioPin = 0);

        void Derender(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoVideoInputFilter, IBaseFilter audioInputFilter);

        void Destroy();

        string OutputFileName { get; set; }

        double FramesPerSecond { get; set; }

        Win32.RECT InputRect { get; set; }

        Win32.RECT OutputRect { get; set; }
    }
}
