using DirectShowLib;
using TelnoRen.Video.Interfaces;
using Win32 = TelnoRen.Utilities.Interop.Win32;

namespace TelnoRen.Video.DirectShow.GraphComponents.Encoder
{
    /// <summary>
    /// Base of the encoders a graph writes a file through: the file name, frame rate and the input
    /// and output rectangles the graph sets before Render, and the Create, Render, Derender, Destroy
    /// life cycle. Each encoder adds and connects its own filters; the base only tracks whether the
    /// encoder is rendered.
    /// </summary>
    public abstract class DSEncoder : IDSEncoder
    {
        public virtual string OutputFileName { get; set; }

        public virtual double FramesPerSecond { get; set; }

        public Win32.RECT InputRect { get; set; }

        public Win32.RECT OutputRect { get; set; }

        /// <summary>True between Render and Derender.</summary>
        protected bool Rendered { get; set; }

        /// <summary>Creates the encoder's filters (not yet in a graph).</summary>
        public virtual void Create()
        {
        }

        /// <summary>
        /// Adds the encoder's filters to the graph and connects the video (and audio) input to them;
        /// the base marks the encoder rendered.
        /// </summary>
        public virtual void Render(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter, bool enableVideo, bool enableAudio, int videoPin = 0, int audioPin = 0)
        {
            Rendered = true;
        }

        /// <summary>Takes the encoder's filters out of the graph; the base marks it not rendered.</summary>
        public virtual void Derender(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter)
        {
            Rendered = false;
        }

        /// <summary>Releases the encoder's filters.</summary>
        public virtual void Destroy()
        {
        }
    }
}
