/*
 * Plays back one video file through a DirectShow filter graph built on the DSGraph base class.
 * Open validates the source, closes any earlier graph and renders a new one. CustomGraphCreation
 * creates the source, splitter, decoder, deinterlacer and renderer objects, and
 * CustomGraphRendering, which needs those objects, loads the file and chains them from source to
 * renderer. After a successful render, a 50 ms recurring timer polls until a positive duration is
 * reported, then applies the stored rate, pauses, rewinds and raises Opened. Position, Duration
 * and PlaybackRate go through the graph's IMediaSeeking, and CustomGraphDestruction releases the
 * filters and resets the cached seeking state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DirectShowLib;
using TelnoRen.Services.Logging;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.GraphComponents;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;
using MediaType = DirectShowLib.MediaType;

namespace TelnoRen.Video.DirectShow.Graph.Playback
{
    public class DSGraphPlaybackFile : DSGraph, IGraphPlaybackFile
    {
        #region Member Variables

        protected IBaseFilter _cBufferFilter;
        protected IBaseFilter _cDecompressorFilter;
        protected IBaseFilter _cInfTeeFilter;
        /// <summary>
        /// Rate last read from, or accepted by, a seeking interface; the getter overwrites it on
        /// every read.
        /// </summary>
        protected double _currentPlaybackRate = 0.5;
        protected IBaseFilter _cVideoSourceFilter;
        /// <summary>
        /// Requested rate, reapplied by HandleFileOpened once a file is open; starting at 0.5 means
        /// a new file plays at half speed unless the rate is changed.
        /// </summary>
        protected double _playbackRate = 0.5;
        /// <summary>
        /// Cleared while the Position setter is seeking, so a second seek that arrives in that
        /// window is ignored instead of being issued.
        /// </summary>
        protected bool _seekdone = true;
        /// <summary>
        /// Cached duration in 100 ns units; 0 means not yet read, and CustomGraphDestruction resets
        /// it so the next file is queried again.
        /// </summary>
        protected long _lDuration;

        protected IMediaSeeking _mediaSeeking;

        protected IBaseFilter _mediaSplitter;
        protected FileInfo _sourceVideoFile;
        protected IAMExtendedSeeking _extendedMediaSeeking;
        protected bool _useExtendedSeeking;
        protected DSFilterVideoConverter _deinterlacer;
        /// <summary>
        /// Cookie for the recurring open-poll timer; it is removed before each add, and again on
        /// destruction, so at most one poll runs per graph.
        /// </summary>
        protected int _handleFileOpenedTimerCookie;
        /// <summary>
        /// Set in CustomGraphCreation for the containers handled by that splitter filter; it
        /// selects a direct pin-0 connection to the decoder and skips the deinterlace analysis
        /// during rendering.
        /// </summary>
        private bool _usingHaaliMediaSplitter;

        #endregion

        #region Events

        public MediaTypeDS SourceMediaType { get; set; }

        public event PlaybackUpdateDelegate PlaybackUpdate;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads quality figures from the first renderer's filter when it exposes IQualProp.
        /// Returns null when there is no renderer or the filter lacks that interface.
        /// </summary>
        public Nullable<VideoEndpointStatistics> GetRenderingStats()
        {
            lock (VideoRenderers)
            {
                var qp = VideoRenderers.Select(a => a.VideoFilter).FirstOrDefault() as IQualProp;
                if (qp != null)
                {
                    var stats = new VideoEndpointStatistics();
                    int avg;
                    qp.get_AvgFrameRate(out avg);
                    // IQualProp reports the average frame rate in hundredths of a frame per
                    // second, so 2997 becomes 29.97.
                    stats.AverageFrameRate = avg / 100.0;
                    qp.get_AvgSyncOffset(out stats.AverageSyncOffset);
                    qp.get_DevSyncOffset(out stats.StdDevSyncOffset);
                    int draw;
                    qp.get_FramesDrawn(out draw);
                    stats.FramesDrawn = (uint)draw;
                    int dropped;
                    qp.get_FramesDroppedInRenderer(out dropped);
                    stats.FramesDropped = (uint)dropped;
                    qp.get_Jitter(out stats.Jitter);

                    return stats;
                }
            }

            return null;
        }

        #endregion

        #region Overloads

        protected override void CustomHandleGraphEvent(EventCode ec, IntPtr param1, IntPtr param2)
        {
            base.CustomHandleGraphEvent(ec, param1, param2);
            // The Complete notification is forwarded only after the base class has handled the
            // event.
            if (ec == EventCode.Complete)
            {
                if (PlaybackUpdate != null)
                    PlaybackUpdate(
                        this,
                        PlaybackUpdateType.StatusChange,
                        PlaybackStatusType.Complete
                        );
            }
        }

        #endregion

        #region Implementation of IGraphPlaybackFile

        #region Create and Destroy - this is were we actually group together the videogram control pieces

        /// <summary>
        /// Validation happens before Close, so a non-file source or a missing file throws without
        /// tearing down the current graph; VideoSource is assigned before the existence check,
        /// though.
        /// </summary>
        public void Open(IVideoSource videoSource)
        {
            if (videoSource.Type != VideoSourceType.File) throw new ArgumentException("videosource is not a file");
            VideoSource = videoSource;

            var file = new FileInfo(videoSource.Identifier);

            if (!file.Exists)
                throw new FileNotFoundException(file + " Not Found");

            // Close sets _sourceVideoFile to null, so the new file must be stored after it and
            // before RenderGraph, which CustomGraphCreation requires.
            Close();
            _sourceVideoFile = file;

            RenderGraph();

            if (_graphRendered)
            {
                // Removing first keeps a second Open from leaving an earlier poll timer running
                // alongside the new one.
                TimerService.RemoveRecurringTimer(ref _handleFileOpenedTimerCookie);
                TimerService.AddRecurringTimer(ref _handleFileOpenedTimerCookie, 50.ms(), HandleFileOpened);
            }
        }

        /// <summary>
        /// Timer callback for the open poll. A positive Duration is taken as the sign that the
        /// graph can report seeking data, and only then is the file treated as opened.
        /// </summary>
        private void HandleFileOpened()
        {
            if (IsDisposed)
            {
                TimerService.RemoveRecurringTimer(ref _handleFileOpenedTimerCookie);
            }

            if (Duration > TimeSpan.Zero)
            {
                TimerService.RemoveRecurringTimer(ref _handleFileOpenedTimerCookie);

                // Reapplies the requested rate to the newly built graph, then pauses (raising
                // Paused) and seeks to zero before Opened is raised.
                PlaybackRate = _playbackRate;
                Pause(true);
                Position = TimeSpan.Zero;

                if (PlaybackUpdate != null)
                    PlaybackUpdate(this, PlaybackUpdateType.StatusChange, PlaybackStatusType.Opened);
            }
        }

        public IVideoSource VideoSource { get; set; }

        /// <summary>
        /// Stop raises FirstFrame and Stopped before the graph is destroyed, and Closed follows
        /// after that.
        /// </summary>
        public void Close()
        {
            Stop();
            _sourceVideoFile = null;
            DestroyGraph();

            if (PlaybackUpdate != null)
                PlaybackUpdate(
                    this,
                    PlaybackUpdateType.StatusChange,
                    PlaybackStatusType.Closed
                    );
        }

        #endregion

        #region State Transition Management

        /// <summary>
        /// Nothing happens when the graph is neither running nor paused, for example when it is
        /// stopped.
        /// </summary>
        public void TogglePlayPause()
        {
            if (CMediaControl == null)
                return;

            // If media is playing, then pause it
            if (Running)
                Pause();
            else if (Paused)
                Play();
        }

        public void Play()
        {
            if (Run() == true && PlaybackUpdate != null)
                PlaybackUpdate(this, PlaybackUpdateType.StatusChange, PlaybackStatusType.Playing);
        }

        /// <summary>
        /// alert = false pauses without raising the Paused notification. The notification still
        /// follows when the state poll times out, after the warning has been logged.
        /// </summary>
        public void Pause(bool alert = true)
        {
            if (base.Pause() == true)
            {
                // Wait upto 300ms for it to pause
                var state = FilterState.Running;
                int iRetryCnt = 0;
                // The post-increment test allows at most three GetState calls, for counts 0, 1 and
                // 2, each waiting up to 100 ms.
                while (state != FilterState.Paused && iRetryCnt++ < 3)
                    CMediaControl.GetState(100, out state);

                if (state != FilterState.Paused)
                    Log.Video.Warn("DSGraphPlaybackFile.Pause: failed to set pause state, now in " + state);

                if (alert && PlaybackUpdate != null)
                    PlaybackUpdate(this, PlaybackUpdateType.StatusChange, PlaybackStatusType.Paused);
            }
        }

        /// <summary>
        /// FirstFrame and Stopped are raised whether or not base.Stop succeeded. With
        /// pauseOnFirstFrame, the graph is rewound and paused through the base class, so no Paused
        /// notification is raised.
        /// </summary>
        public void Stop(bool pauseOnFirstFrame = false)
        {
            if (base.Stop() == true)
            {
                // Wait upto 300ms for it to stop
                var iRetryCnt = 0;
                var state = FilterState.Running;
                while (state != FilterState.Stopped && iRetryCnt++ < 3)
                    CMediaControl.GetState(100, out state);

                if (state != FilterState.Stopped)
                    Log.Video.Warn("DSGraphPlaybackFile.Stop: failed to set stop state, now in " + state);
            }

            if (pauseOnFirstFrame)
            {
                Position = TimeSpan.Zero;
                base.Pause();
            }

            if (PlaybackUpdate != null)
            {
                PlaybackUpdate(this, PlaybackUpdateType.FirstFrame, 0L);
                PlaybackUpdate(this, PlaybackUpdateType.StatusChange, PlaybackStatusType.Stopped);
            }
        }

        /// <summary>
        /// Moves by whole frames through the Position setter. At 333667 ticks per frame (about
        /// 29.97 fps), 3 frames adds 1001001 ticks, about 100.1 ms, and a negative count steps
        /// back. A target before zero or past Duration is ignored by the setter, and so is any step
        /// while TimePerFrame is zero.
        /// </summary>
        public void StepFrames(int nFramesToStep)
        {
            // nFramesToStep is promoted to long before the multiplication, so large steps do not
            // overflow int.
            Position += TimeSpan.FromTicks(nFramesToStep * TimePerFrame.Ticks);
        }

        #endregion

        #region Info

        /// <summary>
        /// Converts milliseconds per frame into frames per second: 40 ms gives 1/40 × 1000 = 25. A
        /// zero TimePerFrame makes the double division yield positive infinity rather than throw.
        /// </summary>
        public double FrameRate
        {
            get
            {
                TimeSpan timePerFrame = TimePerFrame;
                double timePerFrameMS = (double)(1 / timePerFrame.TotalMilliseconds);
                double framerate = (double)(timePerFrameMS * 1000);
                return framerate;
            }
        }

        public TimeSpan TimePerFrame
        {
            get
            {
                // AvgTimePerFrame is in 100 ns units, the same unit as TimeSpan ticks.
                // SourceMediaType is set from the renderer's input connection during rendering and
                // cleared on derendering.
                if (SourceMediaType != null && SourceMediaType.VideoInfoHeader != null)
                    return TimeSpan.FromTicks(SourceMediaType.VideoInfoHeader.AvgTimePerFrame);
                return TimeSpan.Zero;
            }
        }

        public double PlaybackRate
        {
            get
            {
                // Reads from whichever seeking interface is selected by _useExtendedSeeking,
                // falling back to 1.0 when that interface is absent.
                if (_useExtendedSeeking)
                {
                    var rate = 1.0;
                    if (_extendedMediaSeeking != null)
                        _extendedMediaSeeking.get_PlaybackSpeed(out rate);
                    _currentPlaybackRate = rate;

                    return _currentPlaybackRate;
                }
                var rc = 1.0;
                if (_mediaSeeking != null)
                    _mediaSeeking.GetRate(out rc);

                _currentPlaybackRate = rc;
                return _currentPlaybackRate;
            }

            set
            {
                // A zero rate is replaced by the minimum custom speed before it reaches either
                // interface.
                if (PrecisionTweaks.AreEqual(value, 0.0))
                    value = CustomPlaybackSpeeds.MinPlaybackSpeed;

                if (_useExtendedSeeking)
                {
                    if (_extendedMediaSeeking != null)
                    {
                        var hr = _extendedMediaSeeking.put_PlaybackSpeed(value);
                        if (hr == 0)
                        {
                            // The stored rates change only when put_PlaybackSpeed returns 0
                            // (S_OK); on failure the previous request is kept.
                            _playbackRate = _currentPlaybackRate = value;
                        }
                    }
                }
                else
                {
                    if (PrecisionTweaks.AreEqual(value, 0.0))
                        value = CustomPlaybackSpeeds.MinPlaybackSpeed;

                    // Stored before SetRate is attempted, so a rate set while no seeking interface
                    // exists is still reapplied by HandleFileOpened after the next open.
                    _playbackRate = value;
                    if (_mediaSeeking != null)
                    {
                        var hr = _mediaSeeking.SetRate(value);
                        if (hr == 0)
                        {
                            _playbackRate = _currentPlaybackRate = value;
                        }
                    }
                }
            }
        }

        public TimeSpan Position
        {
            get
            {
                // -1 is returned as one negative tick when there is no graph or no seeking
                // interface.
                long pos = -1;
                if (CGraphBuilder != null)
                {
                    lock (this)
                    {
                        if (_mediaSeeking != null)
                            _mediaSeeking.GetCurrentPosition(out pos);
                    }
                }
                return TimeSpan.FromTicks(pos);
            }
            set
            {
                // Out-of-range targets and overlapping seeks are dropped silently. Until Duration
                // is known it is zero, so only a target of zero passes this check.
                if (CGraphBuilder != null && _seekdone && value >= TimeSpan.Zero && value <= Duration)
                {
                    _seekdone = false;

                    lock (this)
                    {
                        if (_mediaSeeking != null)
                        {
                            // The stop position is left unchanged by NoPositioning; only the
                            // current position moves.
                            _mediaSeeking.SetPositions(
                                value.Ticks,
                                AMSeekingSeekingFlags.AbsolutePositioning,
                                0,
                                AMSeekingSeekingFlags.NoPositioning
                                );
                        }
                    }

                    _seekdone = true;
                }
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Zero doubles as the not-yet-read marker, so a graph that reports zero duration
                // is queried again on every read.
                if (_lDuration == 0 && CGraphBuilder != null && _mediaSeeking != null)
                    _mediaSeeking.GetDuration(out _lDuration);

                return TimeSpan.FromTicks(_lDuration);
            }
        }

        public int ID { get; private set; }

        #endregion

        #endregion

        /// <summary>
        /// The supplied clock is used only when it implements IDirectshowClock; a null clock also
        /// fails the type test and just logs a warning.
        /// </summary>
        public DSGraphPlaybackFile(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, int id, IPrecisionClock clock)
            : base(comOwner, windowMessageHandler)
        {
            ID = id;
            if (clock is IDirectshowClock)
                Clock = (IDirectshowClock)clock;
            else
                Log.Video.Warn("DSGraphPlaybackFile: provided clock is null or does not support IDirectshowClock, creating own clock instead");

            // Every successful render ends paused at position zero through HandleGraphRendered.
            GraphRendered += HandleGraphRendered;
        }

        private void HandleGraphRendered(IGraph obj)
        {
            // This Pause raises the Paused notification, since alert keeps its default value.
            Pause();
            Position = TimeSpan.Zero;
        }

        protected override void CustomDispose()
        {
            base.CustomDispose();
        }

        /// <summary>
        /// Requires _sourceVideoFile, which Open sets, and picks the source filter from the
        /// lower-cased file extension.
        /// </summary>
        protected override void CustomGraphCreation()
        {
            base.CustomGraphCreation();

            if (_sourceVideoFile == null)
                throw new ArgumentNullException("_sourceVideoFile");

            // An interface already held is kept; CustomGraphRendering refreshes it after the graph
            // is connected.
            _mediaSeeking = _mediaSeeking ?? (CGraphBuilder as IMediaSeeking);

            lock (VideoRenderers)
            {
                // An infinite tee is created only when more than one renderer is registered.
                if (VideoRenderers.Count > 1)
                    _cInfTeeFilter = (IBaseFilter)new InfTee();
            }

            _usingHaaliMediaSplitter = false;
            var extension = _sourceVideoFile.Extension.ToLower();
            // .asf/.wmv use a reader that demultiplexes on its own. .avi gets an async reader plus
            // an AVI splitter. The listed container types use the splitter filter that opens the
            // file itself. Any other extension gets an async reader with no splitter, leaving the
            // decoder connection to RenderStream.
            switch (extension)
            {
                case ".asf":
                case ".wmv":
                    _cVideoSourceFilter = (IBaseFilter)new WMAsfReader();
                    break;
                case ".avi":
                    _cVideoSourceFilter = (IBaseFilter)new AsyncReader();
                    _mediaSplitter = (IBaseFilter)new AviSplitter();
                    break;
                case ".mp4":
                case ".ogg":
                case ".mkv":
                case ".mov":
                case ".mpg":
                    _cVideoSourceFilter = InstalledFilters.CreateDirectshowFilter(ScDsFilters.HaaliMediaSplitter);
                    _usingHaaliMediaSplitter = true;
                    break;
                default:
                    _cVideoSourceFilter = (IBaseFilter)new AsyncReader();
                    break;
            }

            _cDecompressorFilter = InstalledFilters.CreateDirectshowFilter(ScDsFilters.FFDShowDecoder);

            _deinterlacer = new DSFilterVideoConverter { Deinterlace = true };
            _deinterlacer.Create();

            lock (VideoRenderers)
            {
                foreach (var renderer in VideoRenderers)
                    renderer.Create(CGraphBuilder);
            }
        }

        /// <summary>
        /// Chains the filters by tracking the current tail in pFilter: source, then optional
        /// splitter, then decoder, then optional deinterlacer, then renderer. Files smaller than
        /// 102400 bytes (100 KB) are rejected before anything is loaded.
        /// </summary>
        protected override void CustomGraphRendering()
        {
            base.CustomGraphRendering();

            int hr;
            IBaseFilter pFilter = null;
            if (!_sourceVideoFile.Exists)
                throw new Exception("DSGraphPlaybackFile.CustomGraphRendering: _sourceVideoFile does not exist");

            if (_sourceVideoFile.Length < 102400)
                throw new Exception("DSGraphPlaybackFile.CustomGraphRendering: _sourceVideoFile is smaller than 100kb");

            // The direct cast throws if the source filter lacks IFileSourceFilter, so the null
            // check covers only a null source filter.
            var pFileSourceFilter = (IFileSourceFilter)_cVideoSourceFilter;
            if (pFileSourceFilter != null)
            {
                hr = pFileSourceFilter.Load(_sourceVideoFile.FullName, null);
                DsError.ThrowExceptionForHR(hr);

                hr = CGraphBuilder.AddFilter(_cVideoSourceFilter, _sourceVideoFile.Name);
                DsError.ThrowExceptionForHR(hr);

                pFilter = _cVideoSourceFilter;
            }

            if (_mediaSplitter != null)
            {
                hr = DSUtilities.AddFilter(CGraphBuilder, _mediaSplitter);
                DsError.ThrowExceptionForHR(hr);

                // MediaType.Stream restricts the connection to the source's byte-stream output
                // feeding the splitter.
                hr = CCaptureGraphBuilder2.RenderStream(null, MediaType.Stream, pFilter, null, _mediaSplitter);
                DsError.ThrowExceptionForHR(hr);
                pFilter = _mediaSplitter;
            }

            if (_cDecompressorFilter != null)
            {
                hr = DSUtilities.AddFilter(CGraphBuilder, _cDecompressorFilter);
                DsError.ThrowExceptionForHR(hr);

                // With that splitter, output pin 0 is wired straight to decoder input pin 0;
                // otherwise RenderStream lets the graph builder choose pins and insert any
                // intermediate filters.
                if (_usingHaaliMediaSplitter)
                {
                    hr = DSUtilities.ConnectDirect(pFilter, _cDecompressorFilter, 0, 0, null);
                    DsError.ThrowExceptionForHR(hr);
                }
                else if (_mediaSplitter != null && pFilter == _mediaSplitter)
                {
                    hr = CCaptureGraphBuilder2.RenderStream(null, null, pFilter, null, _cDecompressorFilter);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    hr = CCaptureGraphBuilder2.RenderStream(null, null, pFilter, null, _cDecompressorFilter);
                    DsError.ThrowExceptionForHR(hr);
                }

                pFilter = _cDecompressorFilter;
            }
            // Deinterlace failures are logged rather than thrown. pFilter keeps the last tail that
            // connected, so the renderer still attaches without a deinterlacer.
            try
            {
                if (!_usingHaaliMediaSplitter)
                {
                    // Inspects the decoder's input type; DV (DVSD) input always gets the
                    // deinterlacer, switched to MaskOnlyFields when the decoder output carries
                    // interlace flags.
                    using (var mt = DSUtilities.GetConnectionMediaType(pFilter, PinDirection.Input, 0))
                    {
                        if (((Interfaces.MediaType)mt).PixelFormat == VideoPixelFormat.DVSD)
                        {
                            using (var connectedMt = DSUtilities.GetMediaTypeFromFilter(
                                pFilter, MediaType.Video, PinDirection.Output))
                            {
                                if (connectedMt.InterlaceFlags != null)
                                {
                                    _deinterlacer.InputInterlacedMode = VideoInterlacedMode.MaskOnlyFields;
                                }
                                pFilter = _deinterlacer.Render(CGraphBuilder, CCaptureGraphBuilder2, pFilter, 0, null);
                            }
                        }
                        else
                        {
                            var mediaTypesByMediaSubType = new Dictionary<int, MediaTypeDS>();
                            var streamCaps = new Dictionary<int, VideoStreamConfigCaps>();
                            DSUtilities.GetMediaTypesByDirection(PinDirection.Output, pFilter, mediaTypesByMediaSubType, streamCaps);
                            // Uses the first interlaced output type. Field1First selects
                            // MaskOnlyFields and any other flags select WeaveFields; with no
                            // interlaced type, no deinterlacer is inserted.
                            var mediaType = mediaTypesByMediaSubType.Select(b => b.Value).FirstOrDefault(a => a.IsInterlaced);
                            if (mediaType != null && mediaType.InterlaceFlags != null)
                            {
                                if ((mediaType.InterlaceFlags.Value & AMInterlace.Field1First) == AMInterlace.Field1First)
                                {
                                    _deinterlacer.InputInterlacedMode = VideoInterlacedMode.MaskOnlyFields;
                                }
                                else
                                {
                                    _deinterlacer.InputInterlacedMode = VideoInterlacedMode.WeaveFields;
                                }

                                pFilter = _deinterlacer.Render(CGraphBuilder, CCaptureGraphBuilder2, pFilter, 0, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Video.WarnFormat("DSGraphPlaybackFile.CustomGraphRendering: failed to analyze/add deinterlacer: {0}", ex);
            }

            lock (VideoRenderers)
            {
                // More than one renderer aborts rendering, even though creation prepares a tee for
                // that case.
                if (VideoRenderers.Count > 1)
                    throw new Exception("DSGraphPlaybackFile only supports at most one video renderer");
            }

            lock (VideoRenderers)
            {
                var currentVideoRenderer = VideoRenderers.FirstOrDefault();
                if (currentVideoRenderer != null)
                {
                    currentVideoRenderer.Add(CGraphBuilder);
                    currentVideoRenderer.Connect(CCaptureGraphBuilder2, pFilter, 0);
                    // The renderer's negotiated input type becomes SourceMediaType, which
                    // TimePerFrame, FrameRate and StepFrames depend on.
                    SourceMediaType = DSUtilities.GetConnectionMediaType(currentVideoRenderer.VideoFilter, PinDirection.Input, 0);
                }
            }

            // Re-read after connection so seeking reflects the fully built graph.
            _mediaSeeking = CGraphBuilder as IMediaSeeking;

            var caps = AMSeekingSeekingCapabilities.None;
            if (_mediaSeeking != null)
            {
                _mediaSeeking.CheckCapabilities(ref caps);
                var bCanSeek = (caps & AMSeekingSeekingCapabilities.CanSeekAbsolute) > 0;
            }
        }

        protected override void CustomGraphDerendering()
        {
            base.CustomGraphDerendering();

            if (_deinterlacer != null)
                _deinterlacer.Derender();

            // Clearing the type makes TimePerFrame return zero until the next render.
            SourceMediaType = null;
        }

        protected override void CustomGraphDestruction()
        {
            base.CustomGraphDestruction();

            // Stops the open poll so HandleFileOpened does not keep polling after the graph has
            // been destroyed.
            TimerService.RemoveRecurringTimer(ref _handleFileOpenedTimerCookie);

            if (_deinterlacer != null)
                _deinterlacer.Destroy();

            // Releases every filter field; together with resetting _lDuration below, this lets a
            // later Open rebuild from scratch.
            ComUtils.ReleaseComObject(ref _cBufferFilter);
            ComUtils.ReleaseComObject(ref _cInfTeeFilter);
            ComUtils.ReleaseComObject(ref _cDecompressorFilter);
            ComUtils.ReleaseComObject(ref _mediaSplitter);
            ComUtils.ReleaseComObject(ref _cVideoSourceFilter);

            lock (VideoRenderers)
            {
                foreach (var rendererDesc in VideoRenderers)
                    rendererDesc.Destroy();
            }

            _mediaSeeking = null;
            _extendedMediaSeeking = null;
            _lDuration = 0;
        }

    }
}
