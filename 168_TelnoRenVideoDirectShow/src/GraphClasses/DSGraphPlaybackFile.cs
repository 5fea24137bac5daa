/*
 * Plays a video file through a DirectShow graph and reports what happens through the
 * PlaybackUpdate delegate. Graph creation makes the AVI splitter, the FFDShowDec decompressor and,
 * if asked for, the deinterlacer. Rendering loads the file into an async reader, chains source,
 * splitter, optional buffer, decompressor and optional deinterlacer, attaches the shared video
 * renderers, and reads the frame duration from the decompressor's connected media type. Open tears
 * down any previous graph, renders the new one and starts a thread that waits for a duration,
 * applies the stored playback rate and raises Opened on the owner's thread. Position, Duration and
 * PlaybackRate query the graph's IMediaSeeking in 100-nanosecond units.
 */
using System;
using TelnoRen.Video.Interfaces;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Threading;

namespace TelnoRen.Video.DirectShow.GraphClasses
{
    public class DSGraphPlaybackFile : DSGraph, IGraphPlaybackFile, IVideoMediaType
    {
        #region Fields
        /// <summary>
        /// Average frame duration in 100-nanosecond units, read from the decompressor's connected
        /// media type; zero until a graph has been rendered, and the basis of TimePerFrame,
        /// FrameRate and frame stepping.
        /// </summary>
        private long _averageTimePerFrame;
        /// <summary>
        /// Added to the graph and passed to RenderStream as the intermediate filter only when
        /// non-null; RenderStream treats a null intermediate as no intermediate.
        /// </summary>
        private IBaseFilter _cBufferFilter = null;
        private IBaseFilter _cDecompressorFilter = null;
        /// <summary>
        /// Created only when more than one video renderer is registered at graph creation, and
        /// released with the other filters on destruction.
        /// </summary>
        private IBaseFilter _cInfTeeFilter = null;
        private IBaseFilter _cVideoSourceFilter = null;
        private IBaseFilter _cDeinterlaceFilter = null;
        private IBaseFilter _aviSplitterFilter = null;
        /// <summary>
        /// Open raises Opened through the owner's Invoke, while Close, Play, Pause, Stop and the
        /// Complete event raise their notifications directly on whichever thread runs them.
        /// </summary>
        public PlaybackUpdateDelegate PlaybackUpdate;
        // Playback position 
        private long _lDuration = 0;
        // For seeking, setting start position and stop position 
        private IMediaSeeking _mediaSeeking = null;
        // Source Filename 
        private String _sourceFileName = null;
        // If we want to put the deinterlace filter in the chain
        private bool _useDeinterlacer = false;
        /// <summary>
        /// Last position set or read; the getter returns it unchanged when there is no graph
        /// builder, and sets it to -1 before querying so -1 comes back when the graph has no
        /// seeking interface.
        /// </summary>
        private long pos = 0;
        #endregion
        #region Constructor
        public DSGraphPlaybackFile(ISynchronizeInvoke comOwner, TelnoRen.Utilities.Threads.DelegateQueue.IWindowMessageHandler windowMessageHandler)
            : this(comOwner, windowMessageHandler, false)
        {

        }

        /// <summary>
        /// Requested rate, kept even when no graph exists so the thread started by Open can apply
        /// it once the file has a duration; 0.5 means half speed.
        /// </summary>
        private double _playbackRate = 0.5;
        /// <summary>
        /// Last rate the graph accepted or reported; the getter falls back to it when GetRate fails
        /// or there is no seeking interface.
        /// </summary>
        private double _currentPlaybackRate = 0.5;
        /// <summary>
        /// Cleared while SetPositions runs, so the Position setter ignores a value that arrives
        /// during a seek.
        /// </summary>
        private bool _seekdone = true;

        public DSGraphPlaybackFile(ISynchronizeInvoke comOwner, TelnoRen.Utilities.Threads.DelegateQueue.IWindowMessageHandler windowMessageHandler, bool useDeinterlacer)
            : base(comOwner, windowMessageHandler)
        {
            _useDeinterlacer = useDeinterlacer;
        }
        #endregion

        #region Base Class Overrides

        protected override bool customDispose()
        {
            bool bReturn = base.customDispose();
            return bReturn;
        }

        /// <summary>
        /// Connection media type of the decompressor's second connected pin; its format block is
        /// freed before a new one replaces it and again on derendering.
        /// </summary>
        public AMMediaType VideoSourceAMMediaType { get; set; }

        /// <summary>
        /// For rendering our graph
        /// </summary>
        protected override bool customGraphRendering()
        {
            // The three checks below return false for an empty name, a file that does not exist,
            // or a file under 102400 bytes (100 KB), before any filter is added.
            bool bReturn = base.customGraphRendering();

            int hr;
            IBaseFilter filterRenderer = null;
            // Check we are initialised 
            if (string.IsNullOrEmpty(this.FileName))
            {
                
                return false;
            }

            // Check the input file exists 
            if (!(File.Exists(FileName)))
            {
                
                return false;
            }

            FileInfo fi = new FileInfo(FileName);

            // Make sure at least 100KB is available         
            if (fi.Length < 102400)
            {
                
                return false;
            }
            // playing a file 
            if (FileName != null)
            {
                // The source filter is recreated on every rendering and released on derendering,
                // while the splitter and decompressor live until graph destruction.
                _cVideoSourceFilter = new AsyncReader() as IBaseFilter;
                IFileSourceFilter fileSource = (IFileSourceFilter)_cVideoSourceFilter;
                fileSource.Load(_sourceFileName, null);
                hr = _cGraphBuilder.AddFilter(_cVideoSourceFilter, "Async File Source");
                DsError.ThrowExceptionForHR(hr);
                filterRenderer = _cVideoSourceFilter;

                // The splitter is always added, but it is only connected when the file name
                // contains ".avi".
                hr = _cGraphBuilder.AddFilter(_aviSplitterFilter, "Avi Splitter");
                DsError.ThrowExceptionForHR(hr);

                // now add the buffer filters
                if (_cBufferFilter != null)
                {
                    hr = _cGraphBuilder.AddFilter(_cBufferFilter, "Buffer Filter");
                    DsError.ThrowExceptionForHR(hr);
                }
            }
            // now add the video decompressor
            if (_cDecompressorFilter != null)
            {
                hr = _cGraphBuilder.AddFilter(_cDecompressorFilter, "Video Decompressor");
                DsError.ThrowExceptionForHR(hr);
            }

            if (_cVideoSourceFilter != null)
            {
                // The match is case-sensitive and can hit anywhere in the path, so clip.AVI skips
                // the splitter and the reader is rendered straight toward the decompressor.
                if ((FileName.Contains(".avi")) && (filterRenderer != null))
                {
                    hr = _cCaptureGraphBuilder2.RenderStream(null, null, _cVideoSourceFilter, null, _aviSplitterFilter);
                    if (hr < 0)
                        Marshal.ThrowExceptionForHR(hr);
                    filterRenderer = _aviSplitterFilter;
                }
                if (filterRenderer != null)
                {
                    // Connects the current upstream filter (splitter or reader) to the
                    // decompressor, routed through the buffer filter when one exists.
                    hr = _cCaptureGraphBuilder2.RenderStream(null, null, filterRenderer, _cBufferFilter, _cDecompressorFilter);
                    if (hr < 0)
                        Marshal.ThrowExceptionForHR(hr);
                }
                // From here filterRenderer tracks the last filter in the chain, which the
                // deinterlacer and then the renderers attach to.
                filterRenderer = _cDecompressorFilter;
                if (_useDeinterlacer)
                {
                    if (_cDeinterlaceFilter != null)
                    {
                        hr = _cGraphBuilder.AddFilter(_cDeinterlaceFilter, "Video Deinterlacer");
                        DsError.ThrowExceptionForHR(hr);
                    }
                    hr = _cCaptureGraphBuilder2.RenderStream(null, null, filterRenderer, null, _cDeinterlaceFilter);
                    if (hr < 0)
                        Marshal.ThrowExceptionForHR(hr);
                    filterRenderer = _cDeinterlaceFilter;
                }
                
                // The renderer list is locked while its renderers are created and added to this
                // graph; derendering takes the same lock around Cleanup.
                lock(_videoRenderers.renderers)
                {
                    _videoRenderers.CreateAll();
                    _videoRenderers.AddAll(_cGraphBuilder);
                }

                // With no renderers the chain is left ending at the decompressor or deinterlacer.
                if (_videoRenderers.Count() > 0)
                {
                    _videoRenderers.ConnectAll(_cCaptureGraphBuilder2, filterRenderer);
                }
                // Index 1 selects the second connected pin; its negotiated format block is read as
                // a VideoInfoHeader to get AvgTimePerFrame.
                IPin pinVideoInfo = DsFindPin.ByConnectionStatus(_cDecompressorFilter, PinConnectedStatus.Connected, 1);
                if (pinVideoInfo != null)
                {
                    // Free media type before stashing
                    if (VideoSourceAMMediaType != null)
                        DsUtils.FreeAMMediaType(VideoSourceAMMediaType);
                    VideoSourceAMMediaType = new AMMediaType();
                    pinVideoInfo.ConnectionMediaType(VideoSourceAMMediaType);

                    VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
                    Marshal.PtrToStructure(VideoSourceAMMediaType.formatPtr, videoInfoHeader);

                    // Example: a 25 fps stream reports 400000, i.e. 40 ms per frame.
                    _averageTimePerFrame = videoInfoHeader.AvgTimePerFrame;
                }
            }
            else
            {
                // Without a source filter the rendering is reported as failed even if the base
                // rendering succeeded.
                bReturn = false;
            }

            return bReturn;
        }

        protected override bool customGraphDerendering()
        {
            bool bReturn = base.customGraphDerendering();

            lock(_videoRenderers.renderers)
            {
                _videoRenderers.Cleanup();
            }
            // Free media type before stashing
            if (VideoSourceAMMediaType != null)
                DsUtils.FreeAMMediaType(VideoSourceAMMediaType);
            
            // Only the source filter is released here; the splitter, decompressor, deinterlacer,
            // buffer and tee remain until customGraphDestruction.
            ReleaseComObject<IBaseFilter>(ref _cVideoSourceFilter);
            
            return bReturn;
        }

        /// <summary>
        /// For destroying our graph
        /// </summary>
        protected override bool customGraphDestruction()
        {
            bool bReturn = base.customGraphDestruction();
            ReleaseComObject<IBaseFilter>(ref _cBufferFilter);
            ReleaseComObject<IBaseFilter>(ref _cInfTeeFilter);
            ReleaseComObject<IBaseFilter>(ref _cDecompressorFilter);
            ReleaseComObject<IBaseFilter>(ref _cDeinterlaceFilter);
            ReleaseComObject<IBaseFilter>(ref _aviSplitterFilter);
            // Resetting the cached duration makes Duration query the next graph instead of
            // returning this file's length.
            _mediaSeeking = null;
            _lDuration = 0;

            return bReturn;
        }

        

        #endregion

        #region Overridden methods

        /// <summary>
        /// Handle graph events. Override of base class
        /// </summary>
        protected override void customHandleGraphEvent(EventCode ec)
        {
            // Only end-of-stream is forwarded to listeners; other graph events are ignored here.
            if (ec == EventCode.Complete)
            {
                if (PlaybackUpdate != null)
                {
                    PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Complete);
                }
            }
        }
        #endregion

        #region IGraphPlaybackFile Members

        public string FileName
        {
            get { return _sourceFileName; }
        }

        public long TimePerFrameInTicks
        {
            get
            {
                // Example: FrameRate 25 gives 0.04 s, times 10,000,000 ticks per second is 400000
                // ticks, matching _averageTimePerFrame up to floating-point rounding.
                double dFrameDurationInSecs = 1.0 / (double)FrameRate;
                return (long)(dFrameDurationInSecs * 10000000.0);
            }
        }

        public void Open(string file)
        {
            ParameterizedThreadStart entryStart = null;
            // The existence check runs before Close, so a missing file leaves the current graph
            // and file untouched.
            if (System.IO.File.Exists(file) == false)
            {
                throw new FileNotFoundException(file + " Not Found");
            }

            // Close stops playback, clears the file name, destroys the graph and raises Closed
            // before the new name is set and rendered.
            Close();

            _sourceFileName = file;

            if (renderGraph())
            {
                if (entryStart == null)
                {
                    // The thread polls every 50 ms until Duration turns positive or the object is
                    // disposed; only then is the stored rate applied and Opened raised, and Invoke
                    // blocks the thread until the owner has run the callback.
                    entryStart = new ParameterizedThreadStart((obj) =>
                    {
                        while (_disposed == false)
                        {
                            if ((_disposed == false)
                                && (Duration > 0))
                            {
                                PlaybackRate = _playbackRate;
                                
                                base._comOwner.Invoke(new Action(() =>
                                {
                                    if (PlaybackUpdate != null)
                                    {
                                        PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Opened);
                                    }
                                }), null);
                                break;
                            }
                            Thread.Sleep(50);
                        }
                    });
                }
                Thread entryThread = new Thread(entryStart);
                entryThread.Start();
            }

        }

        public void Close()
        {
            // Closed is raised whether or not a graph existed or the stop succeeded.
            StopClip(false);
            _sourceFileName = string.Empty;
            destroyGraph();

            if (PlaybackUpdate != null)
            {
                PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Closed);
            }
        }

        public void TogglePlayPause()
        {
            // A stopped graph stays stopped: only a running graph is paused and only a paused one
            // is played.
            if (_cMediaControl == null)
                return;

            if (Running)
            {
                Pause();
            }
            else
            {
                if (Paused)
                {
                    Play();
                }
            }
        }

        public void Play()
        {
            // Playing is announced only when Run reports success.
            if (Run())
            {
                if (PlaybackUpdate != null)
                {
                    PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Playing);
                }
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Stop(bool pauseOnFirstFrame)
        {
            // Position 0 and Stopped are reported even if the stop fails, and even when
            // pauseOnFirstFrame leaves the graph paused on the first frame.
            StopClip(pauseOnFirstFrame);
            if (PlaybackUpdate != null)
            {
                PlaybackUpdate(this, PlaybackUpdateType.Position, 0L);
                PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Stopped);
            }
        }

        

        public void StepFrames(int nFramesToStep)
        {
            // Negative counts step backwards; the Position setter drops a target outside
            // 0..Duration. Example: 3 frames at 400000 ticks each moves 1,200,000 ticks (0.12 s).
            Position += (long)nFramesToStep * (long)TimePerFrameInTicks;
        }

        public TimeSpan TimePerFrame
        {
            get
            {
                return TimeSpan.FromTicks(_averageTimePerFrame);
            }
        }

        /// <summary>
        /// FrameRate property
        /// </summary>
        public double FrameRate
        {
            get
            {
                TimeSpan timePerFrame = this.TimePerFrame;
                // dTicksPerFrame holds frames per millisecond: 40 ms per frame gives 0.025, times
                // 1000 is 25 frames per second.
                double dTicksPerFrame = 1.0 / timePerFrame.TotalMilliseconds;
                double dFramesPerSec = dTicksPerFrame * 1000.0;

                return dFramesPerSec;
            }
        }

        /// <summary>
        /// PlaybackRate
        /// </summary>
        public double PlaybackRate
        {
            get
            {
                int hr = 0;
                // The seeking interface is re-queried on every access, so the getter follows
                // whichever graph is current and falls back to the cached rate without one.
                _mediaSeeking = _cGraphBuilder as IMediaSeeking;
                if (this._mediaSeeking != null)
                {
                    double dRate = 0.0;
                    hr = _mediaSeeking.GetRate(out dRate);
                    if (hr >= 0)
                    {
                        _currentPlaybackRate = dRate;
                    }
                }

                return _currentPlaybackRate;
            }
            set
            {
                // The request is stored before anything else, even with no graph or a failed
                // SetRate, so Open's thread can apply it later; _currentPlaybackRate changes only
                // on success.
                _playbackRate = value;
                _mediaSeeking = _cGraphBuilder as IMediaSeeking;
                if (this._mediaSeeking != null)
                {
                   int hr = _mediaSeeking.SetRate(value);
                   if (hr >= 0)
                   {
                       _currentPlaybackRate = value;
                   }
                }
            }
        }

        /// <summary>
        /// Current position in clip.
        /// </summary>
        public long Position
        {
            get
            {
                if (_cGraphBuilder != null)
                {
                    pos = -1;
                    _mediaSeeking = _cGraphBuilder as IMediaSeeking;
                    if (_mediaSeeking != null)
                    {
                        _mediaSeeking.GetCurrentPosition(out pos);
                    }
                }
                return pos;
            }
            set
            {
                // Seeks are ignored without a graph, while another seek runs, or outside
                // 0..Duration; Duration is 0 before the graph reports one, so then only 0 is
                // accepted.
                if (_cGraphBuilder != null && _seekdone == true)
                {
                    if (value >= 0 && value <= Duration)
                    {
                        _seekdone = false;
                        pos = value;
                        _mediaSeeking = _cGraphBuilder as IMediaSeeking;
                        if (_mediaSeeking != null)
                        {
                            // SetPositions runs under comLock, and NoPositioning leaves the stop
                            // position unchanged.
                            lock (comLock)
                            {
                                _mediaSeeking.SetPositions(value, AMSeekingSeekingFlags.AbsolutePositioning, null, AMSeekingSeekingFlags.NoPositioning);
                            }
                        }
                        _seekdone = true;
                    }
                }
                
            }
        }

        /// <summary>
        /// Duration of file
        /// </summary>
        public long Duration
        {
            get
            {
                // A non-zero duration is cached until graph destruction; a zero result is
                // re-queried on every read, which is what Open's polling thread relies on.
                if (_lDuration == 0)
                {
                    if (_cGraphBuilder != null)
                    {
                        _mediaSeeking = _cGraphBuilder as IMediaSeeking;
                        if (_mediaSeeking != null)
                        {
                            _mediaSeeking.GetDuration(out _lDuration);
                            return _lDuration;
                        }
                    }
                    return 0;
                }
                else
                {
                    return _lDuration;
                }
            }
        }

        #endregion

        #region Helper Methods
        // Pause playback clip
        public void Pause(bool alert)
        {
            // Paused is raised only when the base pause succeeds and alert is true, so
            // Pause(false) pauses silently.
            if (base.Pause())
            {
                if ((alert) && (PlaybackUpdate != null))
                {
                    PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Paused);
                }
            }
        }

        // Stop playback clip (set position to start position)
        private void StopClip(bool pauseOnFirstFrame)
        {
            // Nothing happens unless the base stop succeeds; with pauseOnFirstFrame the graph is
            // rewound to 0 and paused, so the first frame is displayed instead of the last one.
            if (base.Stop())
            {
                //Set the current position to the start position (0)
                if (pauseOnFirstFrame)
                {
                    // Set the Media Seeking object           
                    _mediaSeeking = _cGraphBuilder as IMediaSeeking;
                    if (_mediaSeeking != null)
                    {
                        int hr = _mediaSeeking.SetPositions(new DsLong(0), AMSeekingSeekingFlags.AbsolutePositioning, null, AMSeekingSeekingFlags.NoPositioning);
                        // A failed seek throws here, before the pause, leaving the graph stopped.
                        DsError.ThrowExceptionForHR(hr);
                    }

                    base.Pause();
                }
            }
        }
        #endregion

        protected override bool customGraphCreation()
        {
            bool bReturn = base.customGraphCreation();
            //Get our IMediaSeeking object
            _mediaSeeking = _cGraphBuilder as IMediaSeeking;
            if (_videoRenderers.Count() > 1)
            {
                _cInfTeeFilter = new InfTee() as IBaseFilter;
            }

            _aviSplitterFilter = new AviSplitter() as IBaseFilter;

            try
            {
                // The decompressor is required: any failure to create it is rethrown as
                // MissingDShowFilterException, and the deinterlacer is required only when
                // requested at construction.
                _cDecompressorFilter = new FFDShowDec() as IBaseFilter;
            }
            catch
            {
                throw new MissingDShowFilterException("Failed to create FFDShowDec filter");
            }

            if (_useDeinterlacer)
            {
                try
                {
                    _cDeinterlaceFilter = new DShowDeinterlaceFilter() as IBaseFilter;
                }
                catch
                {
                    throw new MissingDShowFilterException("Failed to create DShowTransformFilter");
                }
            }
            return bReturn;
        }

    }
}
