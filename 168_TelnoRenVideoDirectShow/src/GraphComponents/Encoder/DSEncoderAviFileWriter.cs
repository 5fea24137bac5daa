using DirectShowLib;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.GraphComponents.Encoder
{
    /// <summary>
    /// Writes the (already encoded) video stream, and the audio stream when enabled, into an AVI
    /// file: an AVI multiplexer with a file writer, made by the capture graph builder for
    /// OutputFileName. Encoders that produce an AVI file derive from it and hand it their encoder
    /// filter as the video input.
    /// </summary>
    public class DSEncoderAviFileWriter : DSEncoder
    {
        private IBaseFilter _cAviMux;
        private IFileSinkFilter _cFileSink;

        public override void Render(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter, bool enableVideo, bool enableAudio, int videoPin = 0, int audioPin = 0)
        {
            int hr = captureGraphBuilder2.SetOutputFileName(MediaSubType.Avi, OutputFileName, out _cAviMux, out _cFileSink);
            DsError.ThrowExceptionForHR(hr);
            if (enableVideo && videoInputFilter != null)
            {
                hr = captureGraphBuilder2.RenderStream(null, DirectShowLib.MediaType.Video, videoInputFilter, null, _cAviMux);
                DsError.ThrowExceptionForHR(hr);
            }
            if (enableAudio && audioInputFilter != null)
            {
                hr = captureGraphBuilder2.RenderStream(null, DirectShowLib.MediaType.Audio, audioInputFilter, null, _cAviMux);
                DsError.ThrowExceptionForHR(hr);
            }
            base.Render(graphBuilder, captureGraphBuilder2, videoInputFilter, audioInputFilter, enableVideo, enableAudio, videoPin, audioPin);
        }

        public override void Derender(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter)
        {
            if (_cAviMux != null)
            {
                graphBuilder.RemoveFilter(_cAviMux);
            }
            var fileWriter = _cFileSink as IBaseFilter;
            if (fileWriter != null)
            {
                graphBuilder.RemoveFilter(fileWriter);
            }
            ComUtils.ReleaseComObject(ref _cAviMux);
            ComUtils.ReleaseComObject(ref _cFileSink);
            base.Derender(graphBuilder, captureGraphBuilder2, videoInputFilter, audioInputFilter);
        }

        public override void Destroy()
        {
            ComUtils.ReleaseComObject(ref _cAviMux);
            ComUtils.ReleaseComObject(ref _cFileSink);
            base.Destroy();
        }
    }
}
