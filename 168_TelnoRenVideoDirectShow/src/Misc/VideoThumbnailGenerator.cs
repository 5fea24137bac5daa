/*
 * Grabs one frame from a video file as a Bitmap using a DirectShow graph: a source, an optional
 * splitter, an optional decoder, a sample grabber forced to RGB24 and a null renderer. The graph
 * is built lazily on the first CaptureBitmap call. That call seeks to a fraction of the duration,
 * runs the graph up to the stop position and copies the grabber's buffered sample into a bitmap.
 * The COM interfaces stay in fields so Dispose can release them. JPEG-saving helpers and empty
 * ISampleGrabberCB callbacks complete the class.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;

using DirectShowLib;
using DirectShowLib.Utils;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Security.Permissions;
using TelnoRen.Services.Logging;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Utilities;
using MelraLin.Utils;

namespace TelnoRen.Video.DirectShow.Misc
{
    /// <summary>
    /// Owns every graph object it creates; one instance serves repeated captures from the same file
    /// because the graph is built once and reused.
    /// </summary>
    public class VideoThumbnailGenerator : IDisposable, ISampleGrabberCB
    {

        private ICaptureGraphBuilder2 _icgb2;
        private IFilterGraph2 _filterGraph;
        private IMediaControl _mediaCtrl;
        private IMediaEvent _mediaEvent;
        private IBaseFilter _nullRenderer;
        private DsROTEntry _rot;

        private IBaseFilter _sampleGrabber;
        private IMediaSeeking _mediaSeek;
        private ISampleGrabber _sampleGrabConf;
        private IBaseFilter _mediaSplitter;
        private IBaseFilter _sourceFilter;
        private IBaseFilter _cDecompressorFilter;

        /// <summary>
        /// Set after the first Create call so later CaptureBitmap calls reuse the existing graph
        /// instead of building another.
        /// </summary>
        private bool _created;
        private IMediaFilter _mediaFilter;

        private DSGraphICManager _icManager;

        private readonly FileInfo _sourceVideoFile;

        /// <summary>
        /// Media type requested from the sample grabber; its unmanaged format block is released
        /// with DsUtils.FreeAMMediaType in Dispose.
        /// </summary>
        private AMMediaType _media;

        /// <summary>
        /// Rejects a null or nonexistent file up front, so the later Load call and the extension
        /// switch always have a real path.
        /// </summary>
        public VideoThumbnailGenerator( FileInfo file )
        {
            if ( file == null )
            {
                throw new ArgumentNullException( "file" );
            }
            else if ( ! file.Exists )
            {
                throw new ArgumentException( "file does not exist" );
            }
            _sourceVideoFile = file;
        }


        private string FileName
        {
            get { return _sourceVideoFile.FullName; }
        }

        /// <summary>
        /// Only the disposing path releases anything, so the finalizer's Dispose(false) call does
        /// no work; COM objects are released only if the graph builder was created.
        /// </summary>
        public void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( _media != null )
                {
                    DsUtils.FreeAMMediaType( _media );
                    _media = null;
                }

                if ( _icgb2 != null )
                {
                    DisposeUtils.Dispose( ref _rot );
                    DisposeUtils.Dispose( ref _icManager );

                    ComUtils.ReleaseComObject( ref _filterGraph );
                    ComUtils.ReleaseComObject( ref _icgb2 );
                    ComUtils.ReleaseComObject( ref _mediaFilter );

                    ComUtils.ReleaseComObject( ref _sampleGrabber );
                    ComUtils.ReleaseComObject( ref _nullRenderer );
                    ComUtils.ReleaseComObject( ref _mediaSplitter );
                    ComUtils.ReleaseComObject( ref _sourceFilter );
                }
            }
        }

        ~VideoThumbnailGenerator()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );
        }
         
        /// <summary>
        /// Builds the graph left to right, with lastFilter tracking the most recently connected
        /// filter so each new filter attaches downstream of it.
        /// </summary>
        private void Create()
        {
            _filterGraph = new FilterGraph() as IFilterGraph2;; 
            _mediaFilter = _filterGraph as IMediaFilter;
            _icgb2 = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
            _icManager = new DSGraphICManager( _filterGraph, false );
            // Registers the graph in the Running Object Table so external graph tools can inspect
            // it while it exists.
            _rot = new DsROTEntry( _filterGraph );

            try
            {
                // With no reference clock the graph runs as fast as the filters can process data
                // rather than in real time, which speeds up reaching the seek target.
                _mediaFilter.SetSyncSource( null );

                int hr = _icgb2.SetFiltergraph( _filterGraph );
                DsError.ThrowExceptionForHR( hr );

                IBaseFilter lastFilter = null;

                // The lower-cased extension picks the source filter; only .avi also gets a
                // separate splitter, and unknown extensions fall back to the async file reader.
                string extension = _sourceVideoFile.Extension.ToLower();
                switch ( extension )
                {
                    case ".asf":
                    case ".wmv":
                        _sourceFilter = new WMAsfReader() as IBaseFilter;
                        break;
                    case ".avi":
                        _sourceFilter = new AsyncReader() as IBaseFilter;
                        _mediaSplitter = new AviSplitter() as IBaseFilter;
                        break;
                    case ".mp4":
                    case ".ogg":
                    case ".mkv":
                    case ".mov":
                    case ".mpg":
                        _sourceFilter = InstalledFilters.CreateDirectshowFilter( ScDsFilters.HaaliMediaSplitter );
                        break;
                    default:
                        _sourceFilter = new AsyncReader() as IBaseFilter;
                        break;
                }

                // The decoder may come back null if it is not installed; each later step checks
                // for null before wiring it in.
                _cDecompressorFilter = InstalledFilters.CreateDirectshowFilter( ScDsFilters.FFDShowDecoder );

                var source = _sourceFilter;
                // The chosen source filter must accept a file path through IFileSourceFilter
                // before it is added to the graph under the file's short name.
                var fileSource = (IFileSourceFilter) _sourceFilter;
                if ( null != fileSource )
                {
                    fileSource.Load( _sourceVideoFile.FullName, null );
                    hr = _filterGraph.AddFilter( _sourceFilter, _sourceVideoFile.Name );
                    DsError.ThrowExceptionForHR( hr );

                    lastFilter = _sourceFilter;
                }

                if ( _mediaSplitter != null )
                {
                    hr = DSUtilities.AddFilter( _filterGraph, _mediaSplitter );
                    DsError.ThrowExceptionForHR( hr );

                    // Connects the reader's raw byte stream to the AVI splitter, which then
                    // exposes separate elementary streams.
                    hr = _icgb2.RenderStream( null, MediaType.Stream, lastFilter, null, _mediaSplitter );
                    DsError.ThrowExceptionForHR( hr );

                    lastFilter = _mediaSplitter;
                }

                if ( _cDecompressorFilter != null )
                {
                    hr = DSUtilities.AddFilter( _filterGraph, _cDecompressorFilter );
                    DsError.ThrowExceptionForHR( hr );

                    // Behind the AVI splitter only the video pin is routed to the decoder; in
                    // every other case any output type of lastFilter is accepted.
                    if ( _mediaSplitter != null && lastFilter == _mediaSplitter )
                    {
                        hr = _icgb2.RenderStream( null, MediaType.Video, lastFilter, null, _cDecompressorFilter );
                        DsError.ThrowExceptionForHR( hr );
                    }
                    else
                    {
                        hr = _icgb2.RenderStream( null, null, lastFilter, null, _cDecompressorFilter );
                        DsError.ThrowExceptionForHR( hr );
                    }

                    lastFilter = _cDecompressorFilter;
                }

                _sampleGrabber = new SampleGrabber() as IBaseFilter;
                _sampleGrabConf = _sampleGrabber as ISampleGrabber;
                // Only the major type, subtype and format type are set, so the grabber accepts any
                // frame size as long as the pixels arrive as 24-bit RGB.
                _media = new AMMediaType();
                _media.majorType = MediaType.Video;
                _media.subType = DirectShowLib.MediaSubType.RGB24;
                _media.formatType = FormatType.VideoInfo;

                hr = _sampleGrabConf.SetMediaType( _media );
                DsError.ThrowExceptionForHR( hr );

                // Keeps a copy of the latest sample so CaptureBitmap can fetch it with
                // GetCurrentBuffer instead of using a callback.
                hr = _sampleGrabConf.SetBufferSamples( true );
                DsError.ThrowExceptionForHR( hr );
                
                if ( _sampleGrabber != null )
                {
                    hr = DSUtilities.AddFilter( _filterGraph, _sampleGrabber );
                    DsError.ThrowExceptionForHR( hr );

                    // First lets the builder route from the source to the grabber through whatever
                    // filters it needs. Any nonzero result, including success codes other than
                    // S_OK, triggers a direct pin-0 to pin-0 connection from the decoder. If that
                    // also fails, a video-only render from the decoder is tried.
                    hr = _icgb2.RenderStream( null, null, source, null, _sampleGrabber );
                    if ( hr != 0 )
                        hr = DSUtilities.ConnectDirect( _cDecompressorFilter, _sampleGrabber, 0, 0, null );
                    if ( hr != 0 )
                        hr = _icgb2.RenderStream( MediaType.Video, null, _cDecompressorFilter, null, _sampleGrabber );
                    DsError.ThrowExceptionForHR( hr );

                    lastFilter = _sampleGrabber;
                }

                // Terminates the chain without displaying anything, so frames flow through the
                // grabber with no window.
                _nullRenderer = new NullRenderer() as IBaseFilter;
                if ( _nullRenderer != null )
                {
                    hr = DSUtilities.AddFilter( _filterGraph, _nullRenderer );
                    DsError.ThrowExceptionForHR( hr );

                    hr = _icgb2.RenderStream( null, null, lastFilter, null, _nullRenderer );
                    DsError.ThrowExceptionForHR( hr );

                    lastFilter = _nullRenderer;
                }

                // These interfaces are obtained by casting the same graph object; CaptureBitmap
                // relies on all three after Create.
                _mediaEvent = _filterGraph as IMediaEvent;
                _mediaCtrl = _filterGraph as IMediaControl;
                _mediaSeek = _filterGraph as IMediaSeeking;
            }
            catch
            {
                Dispose();
            }
            _created = true;

        }

        //http://stackoverflow.com/questions/741532/get-a-good-quality-video-frame
        public Bitmap CaptureBitmap( double percentPos )
        {
            // The first capture builds the graph; this is the only place Create is called.
            if ( ! _created )
            {
                Create();
            }

            if ( this.FileName == null )
            {
                return null;
            }


            long duration = 0;
            string mesg;

            // A null seeking interface means Create never reached its end, so no capture is
            // possible.
            if ( _mediaSeek == null )
            {
                mesg = "Could not seek to video position.";
                Log.Video.Debug( mesg );
                throw new Exception( mesg );
            }

            _mediaSeek.GetDuration( out duration );

            // Duration is in 100 ns units. For example, 1,234,567,890 units rounds to 123 s; with
            // percentPos 0.5 the seek is (long)61.5 = 61 s, so pos = 610,000,000.
            long totalSecs = (long) Math.Round( duration / 10000000.0 );
            long seek = (long) ( totalSecs * percentPos );

            DsLong pos = new DsLong( seek * 10000000 );

            DsLong pos2 = pos;
            // The check matches the whole path, not only the extension.
            if ( FileName.ToLower().Contains( ".mov" ) || FileName.ToLower().Contains( ".mp4" ) )
            {
                pos -= 10000000;
                if ( pos < 0 )
                    pos = 0;
                // For these containers playback starts one second before the target (610,000,000
                // becomes 600,000,000, clamped at zero) and stops at the target, giving the
                // decoder time to reach a full frame.
                _mediaSeek.SetPositions( pos, AMSeekingSeekingFlags.AbsolutePositioning, pos2, AMSeekingSeekingFlags.AbsolutePositioning );

                EventCode eventCode;

                // Waits at most one second before starting playback, then another second for the
                // run to reach the stop position.
                _mediaEvent.WaitForCompletion( 1000, out eventCode );

                _mediaCtrl.Run();

                _mediaEvent.WaitForCompletion( 1000, out eventCode );
            }
            else
            {
                _mediaSeek.SetPositions( pos, AMSeekingSeekingFlags.AbsolutePositioning, pos2, AMSeekingSeekingFlags.AbsolutePositioning );

                _mediaCtrl.Run();

                EventCode eventCode;
                // Start and stop are equal here, so the run ends almost at once; the 300,000 ms
                // wait (five minutes) only caps a graph that never signals completion.
                _mediaEvent.WaitForCompletion( 300000, out eventCode );
            }

            VideoInfoHeader videoInfoHeader = new VideoInfoHeader();

            AMMediaType media = new AMMediaType();
            // The connected type reflects the format negotiated at run time, including the real
            // frame size, unlike the partial type set in Create.
            _sampleGrabConf.GetConnectedMediaType( media );

            videoInfoHeader = (VideoInfoHeader) Marshal.PtrToStructure( media.formatPtr, typeof( VideoInfoHeader ) );

            // The source rectangle's right and bottom edges give the size when it starts at the
            // origin.
            int width = videoInfoHeader.SrcRect.right;
            int height = videoInfoHeader.SrcRect.bottom;

            // An empty source rectangle means the whole image, so take the size from the bitmap
            // header.
            if ( width <= 0 || height <= 0 )
            {
                width = videoInfoHeader.BmiHeader.Width;
                height = Math.Abs( videoInfoHeader.BmiHeader.Height );
            }

            if ( width <= 0 || height <= 0 )
            {
                throw new Exception( "Video file header had width of " + width + " and height of " + height );
            }

            Bitmap videoFrame = new Bitmap( width, height, PixelFormat.Format24bppRgb );

            uint pixelsUInt = 3;
            // For a 640-pixel row, 640 * 3 = 1920 and 1920 % 4 = 0, so each row is 1920 bytes;
            // with 480 rows the expected frame is 921,600 bytes.
            uint tempWidth = (uint) ( width * pixelsUInt ) % 4;
            uint widthFix = pixelsUInt * ( (uint) width + tempWidth );

            uint lFrameSize = (uint) ( height * widthFix );

            BitmapData videoFrameData = videoFrame.LockBits( new Rectangle( 0, 0, width, height ),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb );

            int tempFrameSize = (int) lFrameSize;
            //buffer to store the current sample into
            int hr = _sampleGrabConf.GetCurrentBuffer( ref tempFrameSize, videoFrameData.Scan0 );

            videoFrame.UnlockBits( videoFrameData );
            // No frame was copied, e.g. none had arrived yet, so there is no thumbnail to return.
            if ( hr < 0 )
            {
                videoFrame.Dispose();
                return null;
            }
            // RGB24 samples store rows bottom-up, and a 180-degree turn plus a horizontal flip is
            // a vertical flip that turns the image right side up.
            videoFrame.RotateFlip( RotateFlipType.Rotate180FlipX );

            return videoFrame;
        }

        //http://stackoverflow.com/questions/741532/get-a-good-quality-video-frame
        public bool ThumbnailCallback()
        {
            return true;
        }

        /* Get Codec parameters */
        private static ImageCodecInfo GetEncoderInfo( string mimeType )
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for ( j = 0; j < encoders.Length; ++j )
            {

                if ( encoders[j].MimeType == mimeType )
                {
                    return encoders[j];
                }

            }
            return null;

        }

        /* Save image with a specified compression setting */
        private void SaveJPGWithCompressionSetting( Image image, string szFileName, long lCompression )
        {
            EncoderParameters eps = new EncoderParameters( 1 );
            eps.Param[0] = new EncoderParameter( System.Drawing.Imaging.Encoder.Quality, lCompression );
            ImageCodecInfo ici = GetEncoderInfo( "image/jpeg" );
            image.Save( szFileName, ici, eps );
        }

        /// <summary>
        /// Frames are read by polling GetCurrentBuffer in CaptureBitmap, so both grabber callbacks
        /// do nothing and return 0 (S_OK).
        /// </summary>
        public int SampleCB( double SampleTime, IMediaSample pSample )
        {
            return 0;
        }

        public int BufferCB( double SampleTime, IntPtr pBuffer, int BufferLen )
        {
            return 0;
        }
    }
}
