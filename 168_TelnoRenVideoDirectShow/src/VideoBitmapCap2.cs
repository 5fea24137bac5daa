/*
 * Grabs one RGB frame from a video file at a chosen fraction of its length. On the first capture,
 * Create builds a DirectShow graph that chains the source filter, an AVI splitter for .avi names,
 * a decoder, an RGB24 sample grabber and a null renderer. CaptureBitmap then seeks, runs the
 * graph, waits for it and copies the grabber's buffered frame into a Bitmap. The COM objects live
 * in fields shared between these calls until Dispose releases them. The ISampleGrabberCB methods
 * are stubs, because the frame is read by polling the grabber's buffer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelnoRen.Common;
using TelnoRen.Utilities.Interop;
using TelnoRen.Utilities.Windows;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow
{
    public class VideoBitmapCap2 : IDisposable, ISampleGrabberCB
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

        private IBaseFilter _aviSplitter;

        private IBaseFilter _sourceFilter;

        private IBaseFilter _decoderFilter;

        /// <summary>
        /// Set once Create has run, even if building failed, so Create is attempted at most once
        /// per instance.
        /// </summary>
        private bool _created;

        private IMediaFilter _mediaFilter;

        public VideoBitmapCap2(string filename)
        {
            // If the file does not exist, FileName stays null and CaptureBitmap returns null after
            // its one Create attempt.
            if ((File.Exists(filename)))
            {
                FileName = filename; 
            }
        }

        string FileName
        {
            get;
            set;
        }

        public void Dispose()
        {
            // _icgb2 is assigned in Create, so this does nothing for an instance that never built
            // a graph. The Running Object Table entry is disposed before the graph it refers to is
            // released.
            if (_icgb2 != null)
            {
                DisposeUtils.Dispose<DsROTEntry>(_rot);
                InteropUtils.ReleaseComObject<IFilterGraph2>(ref _filterGraph);
                InteropUtils.ReleaseComObject<ICaptureGraphBuilder2>(ref _icgb2);
                InteropUtils.ReleaseComObject(ref _mediaFilter);
                InteropUtils.ReleaseComObject<IBaseFilter>(ref _sampleGrabber);
                InteropUtils.ReleaseComObject<IBaseFilter>(ref _nullRenderer);
                InteropUtils.ReleaseComObject<IBaseFilter>(ref _aviSplitter);
                InteropUtils.ReleaseComObject<IBaseFilter>(ref _sourceFilter);
            }
        }

        void Create()
        {
            _filterGraph = new FilterGraph() as IFilterGraph2;
            _mediaFilter = _filterGraph as IMediaFilter;
            _icgb2 = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
            // Registers the graph in the Running Object Table so tools such as GraphEdit can
            // attach to it while it exists.
            _rot = new DsROTEntry(_filterGraph);

            try
            {
                // With no reference clock, the graph does not pace samples to real time and
                // delivers them as fast as the filters produce them.
                _mediaFilter.SetSyncSource(null); //timing issues

                int hr = _icgb2.SetFiltergraph(_filterGraph);
                DsError.ThrowExceptionForHR(hr);

                // The file path is used as both the source name and the filter name; a null
                // FileName makes this fail, and the catch below absorbs the failure.
                hr = _filterGraph.AddSourceFilter(FileName, FileName, out _sourceFilter);
                DsError.ThrowExceptionForHR(hr);
                // previousFilter tracks the tail of the chain; each stage below connects from it
                // and then becomes the new tail.
                IBaseFilter previousFilter = _sourceFilter;

                _aviSplitter = new AviSplitter() as IBaseFilter;

                // The splitter is used only when the lowercased path contains ".avi" anywhere, not
                // only as the extension.
                if (_aviSplitter != null && FileName.ToLower().Contains(".avi"))
                {
                    hr = _filterGraph.AddFilter(_aviSplitter, "Avi splitter");
                    DsError.ThrowExceptionForHR(hr);
                    hr = _icgb2.RenderStream(null, null, _sourceFilter, null, _aviSplitter);
                    DsError.ThrowExceptionForHR(hr);
                    previousFilter = _aviSplitter;
                }

                _decoderFilter = new FFDShowDec() as IBaseFilter;
                if (_decoderFilter != null)
                {
                    hr = _filterGraph.AddFilter(_decoderFilter, "FFDShow Decoder");
                    DsError.ThrowExceptionForHR(hr);
                    hr = _icgb2.RenderStream(null, null, previousFilter, null, _decoderFilter);
                    DsError.ThrowExceptionForHR(hr);
                    previousFilter = _decoderFilter;
                }

                _sampleGrabber = new SampleGrabber() as IBaseFilter;
                _sampleGrabConf = _sampleGrabber as ISampleGrabber;
                // The grabber accepts only uncompressed 24-bit RGB video, so the upstream
                // connection has to supply it; CaptureBitmap relies on this 3-bytes-per-pixel
                // layout.
                AMMediaType mt = new AMMediaType();
                mt.majorType = MediaType.Video;
                mt.subType = MediaSubType.RGB24;
                mt.formatType = FormatType.VideoInfo;
                hr = _sampleGrabConf.SetMediaType(mt);
                DsError.ThrowExceptionForHR(hr);
                DsUtils.FreeAMMediaType(mt);
                mt = null;
                // Buffering keeps the latest sample inside the grabber, and GetCurrentBuffer in
                // CaptureBitmap reads from that copy.
                hr = _sampleGrabConf.SetBufferSamples(true); //optional
                DsError.ThrowExceptionForHR(hr);
                if (_sampleGrabber != null)
                {
                    hr = _filterGraph.AddFilter(_sampleGrabber, "Sample Grabber");
                    DsError.ThrowExceptionForHR(hr);
                    hr = _icgb2.RenderStream(null, null, previousFilter, null, _sampleGrabber);
                    DsError.ThrowExceptionForHR(hr);
                    previousFilter = _sampleGrabber;
                }

                // The null renderer ends the chain so the grabber's output pin is connected and
                // samples flow without opening a window.
                _nullRenderer = new NullRenderer() as IBaseFilter;
                if (_nullRenderer != null)
                {
                    hr = _filterGraph.AddFilter(_nullRenderer, "Null Renderer");
                    DsError.ThrowExceptionForHR(hr);
                    hr = _icgb2.RenderStream(null, null, previousFilter, null, _nullRenderer);
                    DsError.ThrowExceptionForHR(hr);
                    previousFilter = _nullRenderer;
                }

                // Control, event and seek interfaces are all queried from the same graph object;
                // if an exception occurred earlier, they stay null.
                _mediaEvent = _filterGraph as IMediaEvent;
                _mediaCtrl = _filterGraph as IMediaControl;
                _mediaSeek = _filterGraph as IMediaSeeking;
            }
            catch
            {
                // A failure releases what was built and is not rethrown; _created is still set
                // below.
                Dispose();
            }

            _created = true;
        }

        public Bitmap CaptureBitmap(double percentPos)
        {
            // Builds the graph lazily on the first call; later calls reuse it.
            if (!_created)
            {
                Create();
            }
            if (FileName == null)
            {
                return null;
            }
            long position = 0;
            // A null seek interface means Create failed before the interfaces were queried.
            if (_mediaSeek == null)
            {
                string error =
                    "Could not seek to video position. Possible cause is that the system was not allowed to _buffer for 3 seconds before a capture was triggered.";
                Log.Debug(error);
                throw new Exception(error);
            }
            else
            {
                // Duration is in 100-nanosecond units. For example, 123,000,000 rounds to 12
                // seconds, percentPos 0.5 gives 6, and Current becomes 60,000,000. percentPos is a
                // fraction, so 1.0 means the end.
                _mediaSeek.GetDuration(out position); //gets lenght of file
                long seconds = (long) (Math.Round((double) position/10000000)); //10,000,000 units of 100 ns per second

                long posatsecond = (long) (seconds*percentPos);

                DsLong Current = new DsLong(posatsecond*1000*10000); //from seconds to 100 ns;
                // Start and stop are the same time, so playback runs only up to that point and
                // then completes.
                DsLong Stop = Current;

                if (FileName.ToLower().Contains(".mov") || FileName.ToLower().Contains(".mp4"))
                {
                    // For .mov and .mp4 names the start moves back by one second (10,000,000
                    // units) and is clamped at zero, so Stop is reached by playing forward. For
                    // example, 60,000,000 becomes 50,000,000.
                    Current = Current - 1000*10000;
                    if ((long) Current < 0)
                    {
                        Current = 0;
                    }
                    _mediaSeek.SetPositions(Current, AMSeekingSeekingFlags.AbsolutePositioning, Stop,
                                            AMSeekingSeekingFlags.AbsolutePositioning);
                    EventCode eventCode;
                    // The first wait gives the seek up to one second before Run; the second waits
                    // up to one second for playback to complete.
                    _mediaEvent.WaitForCompletion(1000, out eventCode);
                    _mediaCtrl.Run();
                    _mediaEvent.WaitForCompletion(1000, out eventCode);
                }
                else
                {
                    _mediaSeek.SetPositions(Current, AMSeekingSeekingFlags.AbsolutePositioning, Stop,
                                            AMSeekingSeekingFlags.AbsolutePositioning);
                    _mediaCtrl.Run();
                    EventCode eventCode;
                    // Other formats block the caller until the segment ends or the timeout passes.
                    _mediaEvent.WaitForCompletion(300*1000, out eventCode); //5 minutes
                }
            }


            VideoInfoHeader videoinfoheader = new VideoInfoHeader();
            AMMediaType ammt = new AMMediaType();
            // The connected media type gives the frame format actually negotiated on the grabber's
            // input, which is more complete than the partial type set in Create.
            _sampleGrabConf.GetConnectedMediaType(ammt);
            videoinfoheader = (VideoInfoHeader) Marshal.PtrToStructure(ammt.formatPtr, typeof (VideoInfoHeader));
            // Size comes from the source rectangle, which is assumed to start at 0,0, or from the
            // bitmap header when that rectangle is empty.
            int videowidth = videoinfoheader.SrcRect.right;
            int videoheight = videoinfoheader.SrcRect.bottom;
            // For example, an empty 0x0 source rectangle falls back to a header of 640 by -480,
            // which gives 640x480.
            if (videowidth <= 0 || videoheight <= 0)
            {
                videowidth = videoinfoheader.BmiHeader.Width;
                videoheight = Math.Abs(videoinfoheader.BmiHeader.Height);
            }
            DsUtils.FreeAMMediaType(ammt);

            Bitmap tempBmp = new Bitmap(videowidth, videoheight, PixelFormat.Format24bppRgb);


            // DWORD is the number of bytes per RGB24 pixel. For example, width 10 gives 30 % 4 = 2
            // and a padded width of 3*(10+2) = 36, so at height 8 the size passed on is 288 bytes.
            uint DWORD = 3;
            uint offset = (uint) (videowidth*DWORD)%4;
            uint PaddedWidth = (uint) DWORD*((uint) videowidth + offset);
            uint size = (uint) videoheight*PaddedWidth;


            // The grabber's bytes are copied straight into the locked bitmap memory at Scan0; the
            // bitmap is 24bpp to match the grabber's RGB24 format.
            BitmapData originalData = tempBmp.LockBits(new Rectangle(0, 0, videowidth, videoheight),
                                                       ImageLockMode.ReadWrite,
                                                       PixelFormat.Format24bppRgb);
            int bufsize = (int) size;
            int hr = _sampleGrabConf.GetCurrentBuffer(ref bufsize, originalData.Scan0);
            tempBmp.UnlockBits(originalData);
            // A failed (negative) HRESULT disposes the bitmap and returns null instead of
            // throwing.
            if (hr < 0)
            {
                tempBmp.Dispose();
                return null;
            }
            // Rotate180FlipX equals a vertical flip, which turns the DIB's bottom-up rows into an
            // upright image.
            tempBmp.RotateFlip(RotateFlipType.Rotate180FlipX);
            int thumnailwidth = videowidth/80;
            return tempBmp;
        }

        public bool ThumbnailCallback()
        {
            return true;
        }

        /// <summary>
        /// Returns the first installed GDI+ encoder whose MIME type matches exactly, or null when
        /// none does.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Get image codecs for all image formats
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            // Find the correct image codec
            for (int i = 0; i < codecs.Length; i++)
                if (codecs[i].MimeType == mimeType)
                    return codecs[i];
            return null;
        }

        void SaveJPGWithCompressionSetting(Image image, string szFileName, long lCompression)
        {
            EncoderParameters eps = new EncoderParameters(1);

            // lCompression is passed as the JPEG quality value, so a larger number gives higher
            // quality and a larger file.
            eps.Param[0] = new EncoderParameter(Encoder.Quality, lCompression);

            ImageCodecInfo ici = GetEncoderInfo("image/jpeg");

            image.Save(szFileName, ici, eps);
        }

        #region Interface Implementations

        /// <summary>
        /// Create never registers this object with SetCallback, so these stubs receive no samples
        /// from the graph it builds.
        /// </summary>
        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            return 0;
        }

        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            return 0;
        }

        #endregion
    }
}
