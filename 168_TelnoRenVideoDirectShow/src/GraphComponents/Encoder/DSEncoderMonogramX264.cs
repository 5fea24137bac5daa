/*
 * Builds a DirectShow chain that compresses video with a Monogram x264 encoder, packs it with a
 * GDCL MP4 mux and writes it through a File Writer to OutputFileName. Create makes the three
 * filters. Render adds them to the graph, sets the target file and connects video input to
 * encoder, mux and writer. Derender only clears the rendered flag, and Destroy releases the
 * filters. Audio input goes only to the base Render.
 */
using System;
using DirectShowLib;
using TelnoRen.Utilities;
using TelnoRen.Video.DirectShow.Definitions.Misc;
using static TelnoRen.Video.DirectShow.Definitions.Monogram;
using TelnoRen.Video.DirectShow.Misc;

namespace TelnoRen.Video.DirectShow.GraphComponents.Encoder
{
    public class DSEncoderMonogramX264 : DSEncoder
    {
        #region Private Instance Variables

        private IBaseFilter _cFileWriterFilter;
        private IBaseFilter _cEncoderFilter;

        private IBaseFilter _cMuxFilter;

        private string _outputFileName;

        /// <summary>
        /// Set at the end of Render and cleared by Derender. While it is true, OutputFileName
        /// cannot be given a different value.
        /// </summary>
        private bool _rendered;

        #endregion

        public DSEncoderMonogramX264()
        {
        }


        #region Base Class Overrides

        public override string OutputFileName
        {
            get
            {
                return _outputFileName;
            }

            set
            {
                // Assigning the same name again while rendered is allowed, and only a different
                // value throws.
                if (_rendered)
                {
                    if (value != _outputFileName)
                    {
                        throw (new Exception("Can not change OutputFileName when encoder has been rendered"));
                    }
                }

                _outputFileName = value;
            }
        }

        public override void Create()
        {
            //
            // Create Monogram x264 encoder
            //
            _cEncoderFilter = (IBaseFilter)new MonogramX264();
            if (_cEncoderFilter == null)
            {
                throw (new Exception("Failed to create FFDShow Encoder filter"));
            }

            //
            // Create Mux
            //
            _cMuxFilter = (IBaseFilter)new GDCLMp4Mux();
            if (_cMuxFilter == null)
            {
                throw (new Exception("Failed to create GDCLMp4Mux filter"));
            }

            //
            // Create FileWriter
            //
            _cFileWriterFilter = (IBaseFilter)new FileWriter();
            if (_cFileWriterFilter == null)
            {
                throw (new Exception("Failed to create File Writer filter"));
            }
        }

        public override void Render(
            IGraphBuilder graphBuilder,
            ICaptureGraphBuilder2 captureGraphBuilder2,
            IBaseFilter videoInputFilter,
            IBaseFilter audioInputFilter,
            bool enableVideo,
            bool enableAudio,
            int videoPin = 0,
            int audioPin = 0)
        {
            base.Render(graphBuilder, captureGraphBuilder2, videoInputFilter, audioInputFilter, enableVideo, enableAudio, videoPin, audioPin);

            int hr = 0;

            // Each filter must be in the graph before RenderStream can connect it. Every failing
            // HRESULT becomes an exception, so a failure stops Render before _rendered is set.
            hr = DSUtilities.AddFilter(graphBuilder, _cEncoderFilter);
            DsError.ThrowExceptionForHR(hr);

            hr = DSUtilities.AddFilter(graphBuilder, _cMuxFilter);
            DsError.ThrowExceptionForHR(hr);

            hr = DSUtilities.AddFilter(graphBuilder, _cFileWriterFilter);
            DsError.ThrowExceptionForHR(hr);

            IFileSinkFilter fileSink = (IFileSinkFilter)_cFileWriterFilter;

            // OutputFileName is read here, so it must be set before Render. The null media type
            // argument leaves the file format unspecified.
            hr = fileSink.SetFileName(OutputFileName, null);
            DsError.ThrowExceptionForHR(hr);

            //
            // Note):
            // - we render the video.
            // - then we tell the mux to render into the FileWriter
            //

            if (enableVideo && videoInputFilter != null)
            {
                // Connects an unconnected video output pin of the input filter through the encoder
                // into the mux. The null category lets any pin of the video type be used.
                hr = captureGraphBuilder2.RenderStream(null, MediaType.Video, videoInputFilter, _cEncoderFilter, _cMuxFilter);
                DsError.ThrowExceptionForHR(hr);

                // A second pass links the mux output straight to the File Writer, with no type
                // filter and no intermediate filter.
                hr = captureGraphBuilder2.RenderStream(null, null, _cMuxFilter, null, _cFileWriterFilter);
                DsError.ThrowExceptionForHR(hr);
            }

            // Reached even when video is disabled or has no input filter, in which case nothing
            // was connected.
            _rendered = true;
        }

        public override void Derender(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter videoInputFilter, IBaseFilter audioInputFilter)
        {
            // Leaves the filters in the graph and still connected. Its only effect is unlocking
            // OutputFileName.
            _rendered = false;
        }

        public override void Destroy()
        {
            ComUtils.ReleaseComObject(ref _cEncoderFilter);
            ComUtils.ReleaseComObject(ref _cMuxFilter);
            ComUtils.ReleaseComObject(ref _cFileWriterFilter);
        }

        #endregion
    }
}
