/*
 * Receives decoded frames from a DirectShow sample grabber and hands each buffer to a bitmap video
 * element. Create configures the grabber for the given pixel subtype and registers this object for
 * buffer callbacks. Add puts the grabber and a null renderer into the graph, and Connect wires the
 * upstream filter through the grabber into the null renderer. A GraphCreated event marks the frame
 * size as stale, so the next callback rereads it from the graph's source media type. A single lock
 * serializes the callbacks against Disconnect, Release and Remove.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using TelnoRen.Common;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.GUI;
using TelnoRen.Video.Interfaces;

using DirectShowLib;

namespace TelnoRen.Video.DirectShow.VideoRenderers
{
    public class VideoRendererCallback : VideoRendererBase, ISampleGrabberCB
    {
        private readonly IGraphVideo _dsGraph;
        private readonly Guid _videoFormat;

        /// <summary>
        /// Guards the size fields and the element's frame while grabber callbacks run on the
        /// streaming thread.
        /// </summary>
        private readonly object _lockObj = new object();

        private IBaseFilter _nullRenderer;
        private int _pixelheight;
        private int _pixelwidth;
        /// <summary>
        /// True when the frame size must be reread; set by GraphCreated and cleared once a size has
        /// been read.
        /// </summary>
        private bool _updateinfo;

        public VideoRendererCallback(ISynchronizeInvoke owner, IVideoElement element, IGraphVideo dsGraph, Guid videoFormat)
            : base(owner, element)
        {
            _dsGraph = dsGraph;
            _videoFormat = videoFormat;
            // Because of this subscription, every rebuild of the graph forces a size refresh on
            // the next frame.
            DsGraph.GraphCreated += (a, b) => { _updateinfo = true; };
        }

        public VideoElementBitmapBase VideoElement
        {
            get { return base.VideoElement as VideoElementBitmapBase; }
        }

        public IGraphVideo DsGraph
        {
            get { return _dsGraph; }
        }

        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr pBuffer, int bufferLen)
        {
            lock (_lockObj)
            {
                // If the source media type or its format block is not available yet, the flag
                // stays set and the check repeats on the next buffer. Until then, width and height
                // keep their previous values, which start at 0.
                if (_updateinfo && DsGraph.VideoSourceAMMediaType != null && DsGraph.VideoSourceAMMediaType.formatPtr != IntPtr.Zero)
                {
                    var vi = new VideoInfoHeader();
                    Marshal.PtrToStructure(DsGraph.VideoSourceAMMediaType.formatPtr, vi);
                    // Height comes from the bitmap header and may be negative for top-down images;
                    // its magnitude is used for the frame height below.
                    _pixelwidth = vi.BmiHeader.Width;
                    _pixelheight = vi.BmiHeader.Height;
                    vi = null;

                    // Update the properties, if the video element exists
                    _updateinfo = false;
                    if (VideoElement != null)
                    {
                        VideoElement.PixelHeight = _pixelheight;
                        VideoElement.PixelWidth = _pixelwidth;
                    }
                }

                if (VideoElement != null)
                {
                    // The frame refers to the grabber's buffer by pointer and length. The height's
                    // magnitude and the pixel format come from the subtype given at construction.
                    var framePtr = new VideoFramePtr
                                      {
                                          ImageBuffer = pBuffer,
                                          ImageBufferSize = (uint) bufferLen,
                                          Height = (uint) Math.Abs(_pixelheight),
                                          Width = (uint) _pixelwidth,
                                          PixelFormat = VideoPixelFormat.FromGuid(_videoFormat),
                                      };
                    VideoElement.UpdateFrame(framePtr);
                }
            }
            return 0;
        }

        /// <summary>
        /// Create registers with callback mode 1, which selects BufferCB, so this method runs only
        /// if the grabber is switched to mode 0; it reads the size from the sample's own media
        /// type.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double sampleTime, IMediaSample pSample)
        {
            lock (_lockObj)
            {
                if (_updateinfo)
                {
                    AMMediaType mt;
                    pSample.GetMediaType(out mt);
                    var vi = new VideoInfoHeader();
                    Marshal.PtrToStructure(mt.formatPtr, vi);
                    _pixelwidth = vi.BmiHeader.Width;
                    _pixelheight = vi.BmiHeader.Height;
                    DsUtils.FreeAMMediaType(mt);
                    vi = null;

                    // Update the properties, if the video element exists
                    _updateinfo = false;
                    if (VideoElement != null)
                    {
                        VideoElement.PixelHeight = _pixelheight;
                        VideoElement.PixelWidth = _pixelwidth;
                    }
                }
                return 0;
            }
        }

        private void dsGraph_GraphCreated(IGraph sender, EventArgs e)
        {
            _updateinfo = true;
        }

        public override void Create()
        {
            // Builds the filters only once; later calls keep the existing grabber.
            if (_videoFilter == null)
            {
                _videoFilter = new SampleGrabber() as IBaseFilter;
                var samplegrabber = _videoFilter as ISampleGrabber;
                if (samplegrabber != null)
                {
                    var mt = new AMMediaType();
                    mt.majorType = MediaType.Video;
                    // Only the major type, subtype and format type are set, so any frame size is
                    // accepted in the chosen pixel format.
                    mt.subType = _videoFormat;
                    mt.formatType = FormatType.VideoInfo;
                    int hr = samplegrabber.SetMediaType(mt);
                    DsError.ThrowExceptionForHR(hr);
                    DsUtils.FreeAMMediaType(mt);
                    mt = null;

                    // With one-shot off, the grabber keeps delivering every sample instead of
                    // stopping after the first.
                    hr = samplegrabber.SetOneShot(false);
                    DsError.ThrowExceptionForHR(hr);
                    // Mode 1 delivers each frame to BufferCB as a raw pointer and length.
                    hr = samplegrabber.SetCallback(this, 1);
                    DsError.ThrowExceptionForHR(hr);
                }
                // The null renderer terminates the grabber's output so frames flow without being
                // displayed.
                _nullRenderer = new NullRenderer() as IBaseFilter;
            }
        }

        public override void Add(IGraphBuilder graphBuilder)
        {
            if (!InGraph)
            {
                // The filter is named after this class's type, and the null renderer gets the same
                // name with " NULL" appended.
                int hr = graphBuilder.AddFilter(_videoFilter, GetType().ToString());
                DsError.ThrowExceptionForHR(hr);

                if (_nullRenderer != null)
                {
                    hr = graphBuilder.AddFilter(_nullRenderer, GetType() + " NULL");
                    DsError.ThrowExceptionForHR(hr);
                    InGraph = true;
                }
            }
        }

        public override void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter)
        {
            if (!Connected)
            {
                // RenderStream joins the given upstream filter to the grabber's input and inserts
                // converters when needed to reach the grabber's media type.
                int hr = captureGraphBuilder2.RenderStream(null, null, filter, null, _videoFilter);
                DsError.ThrowExceptionForHR(hr);

                if (_nullRenderer != null)
                {
                    // The grabber-to-renderer link is made directly, from the first output pin to
                    // the first input pin, and both pin references are released afterwards.
                    IPin renderPin = DsFindPin.ByDirection(_videoFilter, PinDirection.Output, 0);
                    IPin nullPin = DsFindPin.ByDirection(_nullRenderer, PinDirection.Input, 0);
                    renderPin.Connect(nullPin, null);
                    Marshal.ReleaseComObject(renderPin);
                    Marshal.ReleaseComObject(nullPin);
                }

                Connected = true;
            }
        }

        /// <summary>
        /// Clearing the frame under the lock stops the element from keeping the last buffer
        /// pointer; the base class then breaks the pin connections.
        /// </summary>
        public override void Disconnect()
        {
            lock (_lockObj)
            {
                VideoElement.UpdateFrame(null);
                base.Disconnect();
            }
        }

        public override void Release()
        {
            lock (_lockObj)
            {
                // The frame is cleared before the COM filters are released, so the element no
                // longer refers to a buffer of the grabber being released.
                VideoElement.UpdateFrame(null);
                ReleaseComObject(ref _nullRenderer);
                ReleaseComObject(ref _videoFilter);
            }
        }

        public override void Remove(IGraphBuilder graphBuilder)
        {
            lock (_lockObj)
            {
                // Holding the lock ensures no BufferCB is in progress while the filters leave the
                // graph.
                VideoElement.UpdateFrame(null);
                RemoveFilter(graphBuilder, ref _nullRenderer);
                RemoveFilter(graphBuilder, ref _videoFilter);
                InGraph = false;
            }
        }

        public override void Reset()
        {

        }

        public delegate void NewSampleDelegate(IntPtr pBuffer, int cSize);
    }
}
