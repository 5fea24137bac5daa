/*
 * Builds a DirectShow recording branch that sends video through an MPEG-4 encoder filter, then a
 * muxer, then a file sink writing to OutputFileName. Create must run first to make the three COM
 * filters, Render then adds them to the caller's graph and connects them, and Destroy releases
 * them. The _rendered flag locks the output file name from a successful Render until Derender.
 */
namespace TelnoRen.Video.DirectShow.GraphComponents.Encoder
{
    using System;
    using System.Text;

    using DirectShowLib;

    using TelnoRen.Utilities;

    using static TelnoRen.Video.DirectShow.Definitions.Elecard.ElecardFilters;
    using TelnoRen.Video.DirectShow.Misc;
    using TelnoRen.Video.DirectShow.Utils;


    /// <summary>
    /// Elecard Encoder using MPEG-4, then muxed into MP4 file format
    /// </summary>
    public class DSEncoderElecard : DSEncoder
    {
        private IBaseFilter _cFileWriterFilter;
        private IBaseFilter _cEncoderFilter;
        private IBaseFilter _cMuxFilter;

        private string _outputFileName;
        private bool _rendered = false;

        public DSEncoderElecard()
        {
        }


        public override string OutputFileName
        {
            set
            {
                // Assigning the same name again is allowed while rendered; only a different value
                // throws.
                if ( _rendered && ( value != this._outputFileName ) )
                    throw new Exception( "Can not change OutputFileName when encoder has been rendered" );

                this._outputFileName = value;
            }
            get
            {
                return this._outputFileName;
            }
        }

        public override void Create( )
        {
            // The "as" cast yields null when the created object lacks IBaseFilter, which the null
            // checks turn into an exception.
            _cEncoderFilter = new ElecardMPEG4Filter() as IBaseFilter;
            if( _cEncoderFilter == null )
            {
                throw new Exception( "Failed to create ElecardMPEG4 Encoder filter" );
            }

            _cMuxFilter = new ElecardMP4Mux() as IBaseFilter;
            if ( _cMuxFilter == null )
            {
                throw new Exception( "Failed to create GDCLMp4Mux filter" );
            }

            _cFileWriterFilter = new ElecardSinkFilter() as IBaseFilter;
            if ( _cFileWriterFilter == null )
            {
                throw new Exception( "Failed to create File Writer filter" );
            }
        }



        public override void Render( IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2,
            IBaseFilter videoInputFilter, IBaseFilter audioInputFilter, bool enableVideo, bool enableAudio,
            int videoPin = 0, int audioPin = 0 )
        {
            base.Render( graphBuilder, captureGraphBuilder2, videoInputFilter, audioInputFilter, enableVideo, enableAudio,
                videoPin, audioPin );


            int hr = 0;

            // All three filters join the graph before any connection, so RenderStream below can
            // link pins between them.
            hr = DSUtilities.AddFilter( graphBuilder, this._cEncoderFilter );
            DsError.ThrowExceptionForHR( hr );


            hr = DSUtilities.AddFilter( graphBuilder, this._cMuxFilter );
            DsError.ThrowExceptionForHR( hr );


            hr = DSUtilities.AddFilter( graphBuilder, this._cFileWriterFilter );
            DsError.ThrowExceptionForHR( hr );

            // Set the file name.
            IFileSinkFilter fileWriter = this._cFileWriterFilter as IFileSinkFilter;
            // The sink's name is set before any pins connect, so OutputFileName must already hold
            // a value when Render is called.
            hr = fileWriter.SetFileName( OutputFileName, null );
            DsError.ThrowExceptionForHR( hr );

            if( enableVideo && videoInputFilter != null )
            {
                // The encoder is passed as the intermediate filter, so the video output goes into
                // the encoder and the encoder's output into the muxer.
                hr = captureGraphBuilder2.RenderStream( null, MediaType.Video, videoInputFilter, this._cEncoderFilter, _cMuxFilter );
                DsError.ThrowExceptionForHR( hr );

                // Connects the muxer to the file sink; when video is disabled or absent, the
                // filters stay in the graph unconnected.
                hr = captureGraphBuilder2.RenderStream( null, null, this._cMuxFilter, null, _cFileWriterFilter );
                DsError.ThrowExceptionForHR( hr );
            }

            
            // Set only after every call succeeds; if any step throws, the name stays changeable.
            _rendered = true;
        }


        public override void Derender( IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2,
            IBaseFilter videoInputFilter, IBaseFilter audioInputFilter )
        {
            // Only clears the lock; no filter is removed from the graph here.
            _rendered = false;
        }

        public override void Destroy( )
        {
            ComUtils.ReleaseComObject( ref this._cEncoderFilter );
            ComUtils.ReleaseComObject( ref this._cMuxFilter );
            ComUtils.ReleaseComObject( ref this._cFileWriterFilter );
        }

    }

}
