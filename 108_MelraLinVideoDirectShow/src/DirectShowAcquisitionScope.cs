using DirectShowLib;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Video.DirectShow.VideoRenderers;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using DirectShowMediaTypeConnectionEum = MelraLin.MotionCatalyst.DomainModel.Video.DirectShowMediaTypeConnectionEum;
using DSMediaFilter = MelraLin.Video.DirectShow.Clock.IMediaFilter;
using IDirectshowClock = MelraLin.Video.DirectShow.Clock.IDirectshowClock;
using Lock = System.Threading.Lock;

namespace MelraLin.Video.DirectShow;

/// <summary>
/// One acquisition of an open DirectShow device. Starting builds a capture graph that runs the
/// device's capture pin through a sample grabber into a null renderer, runs it on the acquisition
/// clock and hands each sample to the buffer pool as a frame stamped on that clock. Disposing stops
/// and releases the graph; the source filter stays with the open scope for the next start.
/// </summary>
public sealed class DirectShowAcquisitionScope : ICameraAcquisitionScope, IDisposable, ISampleGrabberCB
{
    /// <summary>
    /// The grabber calls SampleCB (method 0), which gives the sample's stream times and flags.
    /// </summary>
    private const int SampleCallbackMethod = 0;

    private readonly DirectShowOpenScope _openScope;
    private readonly Ref<IVideoBufferPool> _videoBufferPoolRef;
    private readonly VideoStreamerBase _streamer;
    private readonly TaskFactory _graphTaskFactory;
    private readonly SampleGrabberFrameDelivery _frameDelivery;
    private readonly Lock _syncRoot = new();

    private IGraphBuilder _graph;
    private ICaptureGraphBuilder2 _captureGraphBuilder;
    private IBaseFilter _sampleGrabber;
    private IBaseFilter _nullRenderer;
    private MediaTypeDS _mediaType;
    private bool _sourceAdded;
    private int _stopRequested;
    private volatile bool _isDisposed;

    /// <summary>
    /// Takes over the pool reference (released on Dispose, also when building the graph fails).
    /// graphTaskFactory runs the graph calls that cannot be made from DirectShow's streaming
    /// thread.
    /// </summary>
    public DirectShowAcquisitionScope(
        DirectShowOpenScope openScope,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        IPrecisionClockFactory clockFactory,
        VideoStreamerBase streamer,
        TaskFactory graphTaskFactory)
    {
        _videoBufferPoolRef = videoBufferPoolRef;
        try
        {
            _openScope = openScope ?? throw new ArgumentNullException(nameof(openScope));
            ArgumentNullException.ThrowIfNull(clockFactory);
            _streamer = streamer ?? throw new ArgumentNullException(nameof(streamer));
            _graphTaskFactory = graphTaskFactory ?? throw new ArgumentNullException(nameof(graphTaskFactory));
            var sourceFilter = openScope.SourceFilter ?? throw new ObjectDisposedException(nameof(DirectShowOpenScope));
            var sourceName = openScope.VideoSource.Name;

            Clock = clockFactory.CreateClock(true);
            _frameDelivery = new SampleGrabberFrameDelivery(videoBufferPoolRef.Value, RequestStop);

            _graph = (IGraphBuilder)new FilterGraph();
            _captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            DsError.ThrowExceptionForHR(_captureGraphBuilder.SetFiltergraph(_graph));

            DsError.ThrowExceptionForHR(_graph.AddFilter(sourceFilter, sourceName));
            _sourceAdded = true;

            _sampleGrabber = (IBaseFilter)new SampleGrabber();
            var grabber = (ISampleGrabber)_sampleGrabber;
            // Any video format: MediaTypeDS turns down the connected one if the app cannot read it.
            DsError.ThrowExceptionForHR(grabber.SetMediaType(new AMMediaType { majorType = MediaType.Video }));
            DsError.ThrowExceptionForHR(grabber.SetBufferSamples(false));
            DsError.ThrowExceptionForHR(grabber.SetOneShot(false));
            DsError.ThrowExceptionForHR(_graph.AddFilter(_sampleGrabber, "SampleGrabber"));

            _nullRenderer = (IBaseFilter)new NullRenderer();
            DsError.ThrowExceptionForHR(_graph.AddFilter(_nullRenderer, "Null Renderer"));

            SampleGrabberConnection.ConnectWithRenderStream(
                new GraphConnector(this),
                // Any setting but Automatic uses the format stored for the source; Automatic leaves
                // the choice to the connection.
                openScope.VideoSource.SettingsDirectShow is { MediaTypeConnection: not DirectShowMediaTypeConnectionEum.Automatic },
                sourceName);

            _mediaType = SampleGrabberConnection.RequireConnectedMediaType(
                DSUtilities.GetConnectionMediaType(_sampleGrabber, PinDirection.Input, 0),
                sourceName);
            Log.Video.Info($"\"{sourceName}\": {_mediaType}");

            // Set before the first frame so the preview can set up for the format.
            _streamer.ActivePixelFormat = _mediaType.ImageFormat.PixelFormat;

            DsError.ThrowExceptionForHR(grabber.SetCallback(this, SampleCallbackMethod));

            Run();
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Failed");

            try
            {
                Dispose();
            }
            catch (Exception exception)
            {
                Log.Video.Error(exception, "Failed to Dispose after ctor exception");
            }

            throw;
        }
    }

    public IPrecisionClock Clock { get; }

    /// <summary>
    /// The format negotiated between the source and the sample grabber; null once disposed.
    /// </summary>
    public MediaTypeDS ConnectedMediaType => _mediaType;

    /// <summary>
    /// The graph's stream time 0 on the acquisition clock; each sample's stream times are added to
    /// it.
    /// </summary>
    public TimeSpan StartTime { get; private set; }

    /// <summary>
    /// Called from DirectShow's streaming thread for each sample; the sample is valid only during
    /// the call. It cannot throw back into DirectShow, so a failure drops the frame and is logged.
    /// </summary>
    public int SampleCB(double SampleTime, IMediaSample pSample)
    {
        try
        {
            if (_isDisposed)
                return 0;

            // The sample carries a media type only when the format changed since the last one.
            if (pSample.GetMediaType(out var changedMediaType) == 0 && changedMediaType != null)
            {
                try
                {
                    var previous = _mediaType;
                    _mediaType = new MediaTypeDS(changedMediaType);
                    previous?.Dispose();
                    _streamer.ActivePixelFormat = _mediaType.ImageFormat.PixelFormat;
                }
                finally
                {
                    DsUtils.FreeAMMediaType(changedMediaType);
                }
            }

            var mediaType = _mediaType;

            // A sample without stream times is stamped at the time the grabber gives it (seconds).
            if (pSample.GetTime(out var timeStart, out var timeEnd) < 0)
            {
                timeStart = TimeSpan.FromSeconds(SampleTime).Ticks;
                timeEnd = timeStart;
            }

            DsError.ThrowExceptionForHR(pSample.GetPointer(out var buffer));
            using var nativeBuffer = new NativeBufferDummy(buffer, (uint)pSample.GetActualDataLength());

            var videoFrame = new VideoFrameDS(
                Ref.Own(FFNativeImageHelper.FromBuffer(nativeBuffer, mediaType.ImageMediaType, mediaType.MustSwapUv, 1)),
                mediaType,
                StartTime + TimeSpan.FromTicks(timeStart),
                StartTime + TimeSpan.FromTicks(timeEnd),
                _openScope.VideoSource.ImageSettingsTransforms,
                default,
                pSample.IsSyncPoint() == 0,
                pSample.IsDiscontinuity() == 0,
                pSample.IsPreroll() == 0);

            // Ownership of the frame passes to the delivery; the pool copies it before returning.
            return _frameDelivery.Deliver(videoFrame.Own<IVideoFrame>());
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, $"Dropped a sample of \"{_openScope.VideoSource.Name}\"");
            return 0;
        }
        finally
        {
            ComUtils.ReleaseComObject(pSample);
        }
    }

    /// <summary>
    /// Not called: the grabber is set to call SampleCB.
    /// </summary>
    public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen) => 0;

    public void Dispose()
    {
        using var guard = _syncRoot.EnterScope();
        if (_isDisposed)
            return;

        // Set first so samples still arriving while the graph stops are dropped at once.
        _isDisposed = true;

        try
        {
            if (_graph is IMediaControl mediaControl)
            {
                var hr = mediaControl.Stop();
                if (hr < 0)
                    Log.Video.Warn($"Stopping the capture graph failed (HRESULT 0x{hr:X8})");
            }

            if (_sampleGrabber is ISampleGrabber grabber)
                grabber.SetCallback(null, SampleCallbackMethod);

            // The source filter belongs to the open scope and joins the next start's graph.
            if (_sourceAdded)
                _graph.RemoveFilter(_openScope.SourceFilter);
        }
        finally
        {
            ComUtils.ReleaseComObject(ref _nullRenderer);
            ComUtils.ReleaseComObject(ref _sampleGrabber);
            ComUtils.ReleaseComObject(ref _captureGraphBuilder);
            ComUtils.ReleaseComObject(ref _graph);

            _mediaType?.Dispose();
            _mediaType = null;

            try
            {
                Clock?.Dispose();
            }
            finally
            {
                _videoBufferPoolRef.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs the graph. When the acquisition clock is a DirectShow reference clock it becomes the
    /// graph's clock and the graph is run with stream time 0 at the clock's current time, so sample
    /// times convert exactly; otherwise the graph keeps its own clock and stream time 0 is taken as
    /// the clock's time when the graph is told to run.
    /// </summary>
    private void Run()
    {
        var mediaControl = (IMediaControl)_graph;
        if (Clock is IDirectshowClock directshowClock && _graph is DSMediaFilter mediaFilter)
        {
            DsError.ThrowExceptionForHR(mediaFilter.SetSyncSource(directshowClock.GetClock()));
            DsError.ThrowExceptionForHR(mediaControl.Pause());
            StartTime = Clock.GetTimeSpan();
            DsError.ThrowExceptionForHR(mediaFilter.Run(StartTime.Ticks));
        }
        else
        {
            StartTime = Clock.GetTimeSpan();
            DsError.ThrowExceptionForHR(mediaControl.Run());
        }
    }

    /// <summary>
    /// The pool is closed: the graph is stopped, once. This runs on the streaming thread, which
    /// IMediaControl.Stop waits for, so the stop is left to the graph's task factory.
    /// </summary>
    private void RequestStop()
    {
        if (Interlocked.Exchange(ref _stopRequested, 1) != 0)
            return;

        _graphTaskFactory.StartNew(() =>
        {
            using var guard = _syncRoot.EnterScope();
            if (_isDisposed || _graph is not IMediaControl mediaControl)
                return;

            var hr = mediaControl.Stop();
            if (hr < 0)
                Log.Video.Warn($"Stopping the capture graph of \"{_openScope.VideoSource.Name}\" failed (HRESULT 0x{hr:X8})");
        });
    }

    /// <summary>
    /// Binds SampleGrabberConnection to this graph: the capture pin of the source, through the
    /// sample grabber, into the null renderer.
    /// </summary>
    private sealed class GraphConnector(DirectShowAcquisitionScope owner) : ISampleGrabberGraphConnector
    {
        /// <summary>
        /// Sets the format stored for the source (CustomMediaTypeIndex, a capability index of the
        /// capture pin) on the capture pin, or the pin's default when none is stored or the device
        /// does not list it. False when the capture pin has no IAMStreamConfig.
        /// </summary>
        public bool TryResetFormatPreference()
        {
            var capturePin = DsFindPin.ByCategory(owner._openScope.SourceFilter, PinCategory.Capture, 0);
            if (capturePin is not IAMStreamConfig videoStreamConfig)
            {
                ComUtils.ReleaseComObject(ref capturePin);
                return false;
            }

            try
            {
                // The result is not checked: the format is a preference, and RenderStream still
                // negotiates one.
                var index = owner._openScope.VideoSource.SettingsDirectShow.CustomMediaTypeIndex;
                videoStreamConfig.SetFormat(owner._openScope.MediaTypes.TryGetValue(index, out var stored) ? stored.AMMediaType : null);
            }
            finally
            {
                ComUtils.ReleaseComObject(ref capturePin);
            }

            return true;
        }

        public int RenderStream() =>
            owner._captureGraphBuilder.RenderStream(
                PinCategory.Capture,
                DirectShowLib.MediaType.Video,
                owner._openScope.SourceFilter,
                owner._sampleGrabber,
                owner._nullRenderer);
    }
}
