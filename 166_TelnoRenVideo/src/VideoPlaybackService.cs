/*
 * Runs a playback engine for several video clips at once on its own CustomDispatcher. The outer
 * service builds an internal object through Invoke, forwards its transport and timing members to
 * it, and can hand out a Wrapper-made IGraphPlaybackSyncControl over it. The internal object keeps
 * one playback graph per clip index and drives them all from a shared VirtualTimeLine. That time
 * line's start, pause and stop events for each clip go to the matching graph, and
 * SyncClipPositions copies the time line's position into every enabled clip. Graph updates and
 * errors come back out through the owner's PlaybackUpdate and Error events, and a 40 ms recurring
 * timer reports the time while _updateThreadRun is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using TelnoRen.Utilities;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Graph.Playback;
using TelnoRen.Video.DirectShow.Graph.Thumbnail;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Video
{
    using TelnoRen.Services.Logging;
    using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
    using ThreadSafeWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper;

    /// <summary>
    /// 	Public API for playback engine. Supports playback of multiple clips in sync - but not in arbitrary relationships of start time.
    /// </summary>
    public class VideoPlaybackService : CustomDispatcher, IDisposable
    {
        /// <summary>
        /// Wrapper class which is needed to make CustomDispatcher compatible with ThreadSafeWrapper. 
        /// </summary>
        private class VideoPlaybackFileControl : VideoThreadWrapper<DSGraphPlaybackFile, IGraphPlaybackFile>
        {
            /// <summary>
            /// Passes the graph factory, the clip index used as the graph id, and the time line's
            /// shared clock straight to the base wrapper.
            /// </summary>
            public VideoPlaybackFileControl(Func<ISynchronizeInvoke, IWindowMessageHandler, int, IPrecisionClock, DSGraphPlaybackFile> createFunc, int id, IPrecisionClock clock)
                : base(createFunc, id, clock)
            { }
        }

        /// <summary>
        /// Created in Create and disposed in Destroy; the forwarding members below call it directly
        /// rather than through GraphPlaybackControl.
        /// </summary>
        private VideoPlaybackServiceInternal _videoPlaybackService;	//service object which does the heavylifting
        /// <summary>
        /// Lazily built proxy over _videoPlaybackService, cached after the first read of
        /// GraphPlaybackControl.
        /// </summary>
        private IGraphPlaybackSyncControl _videoPlaybackServiceWrapper;

        #region events
        /// <summary>
        /// Seeded with an empty delegate so it can be raised without a null check, unlike
        /// PlaybackUpdate, which every raiser first copies to a local and tests for null.
        /// </summary>
        public event Action<IVideoError> Error = delegate { };
        public event PlaybackUpdateDelegate PlaybackUpdate;
        #endregion
        #region events wrapper
        /// <summary>
        /// Reads the internal ControlStatus, which only the time line's Started, Paused and Stopped
        /// handlers change.
        /// </summary>
        public bool Running
        {
            get { return _videoPlaybackService.Running; }
        }
        #endregion

        #region wrapper
        public TimeSpan Position
        {
            get { return _videoPlaybackService.Position; }
            set { _videoPlaybackService.Position = value; }
        }

        public TimeSpan Duration
        {
            get { return _videoPlaybackService.Duration; }
        }

        public double FrameRate
        {
            get { return _videoPlaybackService.FrameRate; }
        }

        public TimeSpan TimePerFrame
        {
            get { return _videoPlaybackService.TimePerFrame; }
        }

        public double PlaybackRate
        {
            get { return _videoPlaybackService.PlaybackRate; }
            set { _videoPlaybackService.PlaybackRate = value; }
        }

        /// <summary>
        /// Negative counts step backwards; the internal method pauses first and then moves the
        /// shared position.
        /// </summary>
        public void StepFrames(int framesToStep)
        {
            _videoPlaybackService.StepFrames(framesToStep);
        }
        #endregion

        /// <summary>
        /// Create is run through the dispatcher's Invoke rather than called inline, so the internal
        /// service, its time line and its recurring timer are set up through this dispatcher before
        /// the constructor returns.
        /// </summary>
        public VideoPlaybackService() : base()
        {
            Invoke(new Action(Create));
        }

        /// <summary>
        /// Init must follow construction at once, because the internal object has no time line
        /// until Init runs.
        /// </summary>
        protected override void Create()
        {
            _videoPlaybackService = new VideoPlaybackServiceInternal(this);
            _videoPlaybackService.Init();
        }

        protected override void Destroy()
        {
            _videoPlaybackService.Dispose();
        }

        /// <summary>
        /// 	Handles exceptions which were thrown during asynchronous execution.
        /// </summary>
        /// <param name="e">Propagated exception</param>
        /// <returns>true, if exception was handled successfully</returns>
        protected override bool HandleException(Exception e)
        {
            // Returning true marks the exception as handled after it has been logged and raised to
            // Error subscribers as a VideoError.
            Log.Video.Error("VideoPlaybackService.HandleException:\n" + e);
            Error(new VideoError(e));
            return true;
        }

        public IGraphPlaybackSyncControl GraphPlaybackControl
        {
            get
            {
                // Built by Wrapper.Create over the internal object with this dispatcher, and
                // reused on every later read.
                return _videoPlaybackServiceWrapper ??
                       (_videoPlaybackServiceWrapper =
                        Wrapper.Create<IGraphPlaybackSyncControl>(_videoPlaybackService, this));
            }
        }

        /// <summary>
        /// Holds the clip graphs and the shared time line, and implements both the sync control and
        /// the multi-window interfaces. Each public transport method catches its own exceptions,
        /// logs them and raises them on the owner's Error event instead of throwing.
        /// </summary>
        public class VideoPlaybackServiceInternal : IGraphPlaybackSyncControl, IGraphVideoMultiWindow
        {
            /// <summary>
            /// Period in milliseconds of the recurring timer that drives TimerTick, which gives 25
            /// time reports per second.
            /// </summary>
            private const int ThreadUpdatetimerInterval = 40;

            /// Recursive timer tick cookie.
            private int _threadUpdateTimerCookie;
            /// <summary>
            /// Dispatcher that owns the recurring timer and whose PlaybackUpdate and Error events
            /// this object raises.
            /// </summary>
            private readonly VideoPlaybackService _owner;
            /// <summary>
            /// When true, a time line that stops on its own while running is rewound to zero and
            /// played again.
            /// </summary>
            private bool _autoRewind = true;
            /// <summary>
            /// Mirrors the rate last pushed to the time line and to every graph; new graphs are
            /// created with this value.
            /// </summary>
            private double _playbackRate;
            /// <summary>
            /// Read by TimerTick to decide whether to report the time. Play clears it, while Pause,
            /// Stop and Init set it. Marked volatile so each tick sees the latest write.
            /// </summary>
            private volatile bool _updateThreadRun;
            /// <summary>
            /// Set only at the end of a successful StartSync and cleared at the end of StopSync;
            /// SetClipSyncPosition does nothing unless it is set.
            /// </summary>
            private bool _syncing;
            /// <summary>
            /// Master clock and position for all clips, created in Init and disposed in Dispose.
            /// </summary>
            private VirtualTimeLine _virtualTimeLine;

            /// <summary>
            /// Video windows remembered per clip index, so a window set before its clip exists is
            /// attached when GetAndCreatePlayback creates the graph.
            /// </summary>
            private readonly Dictionary<int, IVideoEndpoint> _elementList = new Dictionary<int, IVideoEndpoint>();
            /// <summary>
            /// One graph per clip index, whose key is also the index used on the time line. This
            /// dictionary also serves as the lock object for the clip set.
            /// </summary>
            private readonly Dictionary<int, VideoPlaybackFileControl> _videoPlaybackList = new Dictionary<int, VideoPlaybackFileControl>();

            #region wrapper
            /// <summary>
            /// Written by the time line's Started, Paused and Stopped handlers;
            /// HandleVirtualTimeLineStopped reads the old value to decide on auto rewind.
            /// </summary>
            public GraphStateEnum ControlStatus { get; set; }

            public bool Running
            {
                get { return ControlStatus == GraphStateEnum.Running; }
            }
            #endregion

            #region ctor
            public VideoPlaybackServiceInternal(VideoPlaybackService owner)
            {
                _owner = owner;
            }

            #endregion

            #region transport
            /// <summary>
            /// 	Starts playback.
            /// </summary>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void Play()
            {
                // With no clips loaded, Play returns before touching the time line, so it has no
                // effect. Otherwise the time line's per-clip start events then run each graph
                // through HandleStartClipEvent.
                try
                {
                    if (_videoPlaybackList.Count == 0)
                        return;
                    // Timer time reports are switched off for as long as playback runs; Pause and
                    // Stop switch them back on.
                    _updateThreadRun = false;
                    _virtualTimeLine.Start();
                }
                catch (Exception ex)
                {
                    Log.Video.Error("VideoPlaybackService.Play failed: " + ex);
                    _owner.Error(new VideoError(ex));
                }
            }

            /// <summary>
            /// 	Pauses the current playback.
            /// </summary>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void Pause()
            {
                try
                {
                    if (_videoPlaybackList.Count == 0)
                        return;

                    // The time line's per-clip pause events pause each graph, and its Paused event
                    // then copies the pause time back into Position.
                    _virtualTimeLine.Pause();
                    _updateThreadRun = true;
                }
                catch (Exception ex)
                {
                    Log.Video.Error("VideoPlaybackService.Pause failed: " + ex);
                    _owner.Error(new VideoError(ex));
                }
            }

            /// <summary>
            /// 	Stops the playback.
            /// </summary>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void Stop(bool pauseOnFirstFrame)
            {
                try
                {
                    if (_videoPlaybackList.Count == 0)
                        return;

                    // Stops the time line with true, and the per-clip stop events then stop every
                    // graph.
                    _virtualTimeLine.Stop(true);

                    // Pausing and then seeking to zero leaves the clips parked on their first
                    // frame rather than stopped.
                    if (pauseOnFirstFrame)
                    {
                        Pause();
                        Position = TimeSpan.Zero;
                    }
                    _updateThreadRun = true;
                }
                catch (Exception ex)
                {
                    Log.Video.Error("VideoPlaybackService.Stop failed: " + ex);
                    _owner.Error(new VideoError(ex));
                }
            }

            /// <summary>
            /// 	 Sets the video source of the video clip.
            /// </summary>
            /// <param name = "videoSource">The video file.</param>
            /// <param name="index">clip index</param>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void SetVideoSource(int index, IVideoSource videoSource)
            {
                // Playback is stopped and parked on the first frame before the source changes. The
                // graph for the index is created on first use, and opening it later raises an
                // Opened update that sets the clip's duration on the time line.
                try
                {
                    Stop(true);

                    var p = GetAndCreatePlayback(index);
                    p.Wrapper.Open(videoSource); 
                }
                catch (Exception ex)
                {
                    Log.Video.Error("VideoPlaybackService.SetVideoSource failed: " + ex);
                    _owner.Error(new VideoError(ex));
                }
            }

            /// <summary>
            /// Returns null for an unknown index; unlike most readers here, it takes the clip-set
            /// lock.
            /// </summary>
            public IVideoSource GetVideoSource(int index)
            {
                lock (_videoPlaybackList)
                    if (_videoPlaybackList.ContainsKey(index))
                        return _videoPlaybackList[index].Wrapper.VideoSource;
                return null;
            }

            /// <summary>
            /// 	Closes the current video source.
            /// </summary>
            /// <param name="index">clip index</param>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void CloseVideoSource(int index)
            {
                // Order matters: stop everything, remove and dispose the clip, then pause the
                // remaining clips so the time line is in a known state before the new Duration and
                // Time are reported.
                try
                {
                    Stop(false);
                    RemovePlayback(index);
                    Pause();

                    var playBackUpdate = _owner.PlaybackUpdate;
                    if (playBackUpdate != null) {
                        playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                        playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                    }                    
                }
                catch (Exception ex)
                {
                    Log.Video.Error("VideoPlaybackService.CloseVideoSource failed: " + ex);
                    _owner.Error(new VideoError(ex));
                }
            }

            /// <summary>
            /// Steps the frames.
            /// </summary>
            /// <param name="framesToStep">The frames to step.</param>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void StepFrames(int framesToStep)
            {
                // Pauses before moving, so a step taken during playback leaves the clips paused on
                // the new frame.
                try
                {
                    Pause();
                    
                    // Step size comes from the shortest frame time among enabled clips; for
                    // example, with 40 ms frames (400000 ticks) a framesToStep of -2 moves the
                    // position back 80 ms.
                    Position += TimeSpan.FromTicks(framesToStep * TimePerFrame.Ticks);

                    var playBackUpdate = _owner.PlaybackUpdate;
                    if (playBackUpdate != null)
                        playBackUpdate(_owner, PlaybackUpdateType.FullStep, Position);
                }
                catch (Exception ex)
                {
                    Log.Video.Error("VideoPlaybackService.StepFrames failed: " + ex);
                    _owner.Error(new VideoError(ex));
                }
            }
            #endregion

            #region properites
            /// <summary>
            /// Shortest frame duration over the clips enabled on the time line, so stepping
            /// advances by the finest frame among them.
            /// </summary>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Readonly)]
            public TimeSpan TimePerFrame
            {
                get
                {
                    // This TimeSpan.MaxValue seed is what the fold returns when no clip is loaded
                    // or none is enabled.
                    TimeSpan minTimePerFrame = TimeSpan.MaxValue;
                    lock (_videoPlaybackList)
                        minTimePerFrame = _videoPlaybackList.Values.Where(p => _virtualTimeLine.GetTimeLineEnabled(p.Direct.ID)).Aggregate(minTimePerFrame,
                                                                                    (current, p) =>
                                                                                    current.Min(p.Wrapper.TimePerFrame));

                    return minTimePerFrame;
                }
            }

            /// <summary>
            /// Highest frame rate among the clips enabled on the time line.
            /// </summary>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Readonly)]
            public double FrameRate
            {
                get
                {
                    // The fold returns this int.MinValue seed unchanged when no clip is enabled.
                    double maxFrameRate = int.MinValue;
                    lock (_videoPlaybackList)
                        maxFrameRate = _videoPlaybackList.Values.Where(p => _virtualTimeLine.GetTimeLineEnabled(p.Direct.ID)).Aggregate(maxFrameRate,
                                                                                   (current, p) =>
                                                                                   Math.Max(current, p.Wrapper.FrameRate));
                    return maxFrameRate;
                }
            }

            public double PlaybackRate
            {
                get { return _playbackRate; }
                [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
                set
                {
                    try
                    {
                        // The new rate is stored, pushed to the time line and then to every
                        // existing graph, so clips added later pick it up from _playbackRate at
                        // creation.
                        _playbackRate = value;
                        _virtualTimeLine.PlaybackRate = _playbackRate;
                        foreach(var p in _videoPlaybackList.Values)
                        {
                            p.Wrapper.PlaybackRate = _playbackRate; 
                        }
                        
                        var playBackUpdate = _owner.PlaybackUpdate;
                        if (playBackUpdate != null)
                            playBackUpdate(_owner, PlaybackUpdateType.RateChange, _playbackRate);
                    }
                    catch (Exception ex)
                    {
                        Log.Video.Error("VideoPlaybackService.PlaybackRate_set failed: " + ex);
                        _owner.Error(new VideoError(ex));
                    }
                }
            }

            /// <summary>
            /// Comes from the time line, which combines each clip's duration, sync position and
            /// offset.
            /// </summary>
            public TimeSpan Duration { get { return _virtualTimeLine.Duration; } }

            public TimeSpan Position
            {
                get { return _virtualTimeLine.Position; }
                [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
                set
                {
                    try
                    {
                        // Moving the master position is not enough on its own: SyncClipPositions
                        // then seeks each enabled clip to its own mapped time before the Time
                        // update is raised with the position read back from the time line.
                        _virtualTimeLine.Position = value;

                        SyncClipPositions();

                        var playBackUpdate = _owner.PlaybackUpdate;
                        if (playBackUpdate != null)
                            playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                    }
                    catch (Exception ex)
                    {
                        Log.Video.Error("VideoPlaybackService.Position_set failed: " + ex);
                        _owner.Error(new VideoError(ex));
                    }
                }
            }

            /// <summary>
            /// Rounds value to the nearest multiple of resolution, with halves rounding up. With
            /// resolution 40: 130 gives 120 (remainder 10 is under 20), 150 gives 160, and 140
            /// gives 160. A resolution of 0 yields 0.
            /// </summary>
            private static long SnapToNearest(long value, long resolution)
            {
                if (resolution == 0) return 0;
                var mod = value % resolution;
                // For a negative value the C# remainder is negative and never reaches the half, so
                // -10 with resolution 40 gives 0.
                if (mod >= resolution / 2)
                    return value + (resolution - mod);
                else
                    return value - mod;
            }

            /// <summary>
            /// Current position snapped to the nearest multiple of TimePerFrame.
            /// </summary>
            public TimeSpan PositionSnapped
            {
                get
                {
                    var pos = Position;
                    return TimeSpan.FromTicks(SnapToNearest(pos.Ticks, TimePerFrame.Ticks));
                }
            }

            public IVirtualTimeLine VirtualTimeLine
            {
                get { return _virtualTimeLine; }
            }

            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Readonly)]
            public TimeSpan GetDurationForClip(int clip)
            {
                return _virtualTimeLine.GetDurationOfTimeLine(clip);
            }

            /// <summary>
            /// Unlike GetDurationForClip, this reads the clip graph directly instead of the time
            /// line, and falls back to 20.ms() for an unknown index.
            /// </summary>
            public TimeSpan GetFrameTimeForClip(int clip)
            {
                if (_videoPlaybackList.ContainsKey(clip))
                    return TimeSpan.FromTicks(_videoPlaybackList[clip].Wrapper.TimePerFrame.Ticks);
                return 20.ms();
            }

           
            #endregion

            #region data synchronization SyncClip - 
            /// <summary>
            /// Does nothing when there are no clips or a sync session is already open. It pauses
            /// first so that per-clip sync positions can be edited on a still image.
            /// </summary>
            public void StartSync()
            {
                if (_videoPlaybackList.Count == 0 || _syncing)
                    return;

                Pause();
                _virtualTimeLine.StartSync();
                SyncClipPositions();

                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                {
                    playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                    playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                }
                // The flag is set only after the time line has entered sync mode and the positions
                // and events are done.
                _syncing = true;
            }

            /// <summary>
            /// Mirror of StartSync that leaves sync mode, reseeks every enabled clip and reports
            /// the new duration and time.
            /// </summary>
            public void StopSync()
            {
                if (_videoPlaybackList.Count == 0 || !_syncing)
                    return;

                _virtualTimeLine.StopSync();
                SyncClipPositions();

                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                {
                    playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                    playBackUpdate(_owner, PlaybackUpdateType.Time, Position);                    
                }
                _syncing = false;
            }

            /// <summary>
            /// Ignored outside a sync session. The new sync point moves this clip's mapping on the
            /// time line, so all enabled clips are reseeked and both Time and Duration are
            /// reported.
            /// </summary>
            public void SetClipSyncPosition(int index, TimeSpan syncPosition)
            {
                if (_videoPlaybackList.Count == 0 || !_syncing)
                    return;
                
                _virtualTimeLine.SetSyncPositionForTimeLine(index, syncPosition);
                SyncClipPositions();
                
                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                {
                    playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                    playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                }
            }

            public TimeSpan GetClipSyncPosition(int index)
            {   
                return  _virtualTimeLine.GetSyncPositionForTimeLine(index);
            }

            /// <summary>
            /// Seeks one graph directly, bypassing the time line. The next SyncClipPositions call,
            /// from any seek, pause or stop, overwrites it with the mapped position.
            /// </summary>
            public void SetClipTempPosition(int index, TimeSpan position)
            {
                Pause();
                if (_videoPlaybackList.ContainsKey(index))
                    _videoPlaybackList[index].Wrapper.Position = position;
            }

            /// <summary>
            /// Steps a single graph by its own frame time without pausing or touching the time
            /// line; for example, 3 frames at 33 ms move that clip 99 ms.
            /// </summary>
            public void TempStepFramesClip(int i, int frames)
            {
                if (_videoPlaybackList.ContainsKey(i))
                    _videoPlaybackList[i].Wrapper.Position += TimeSpan.FromTicks(frames * _videoPlaybackList[i].Wrapper.TimePerFrame.Ticks);
            }

            /// <summary>
            /// Toggles by the time line's own Syncing state rather than the local _syncing flag.
            /// </summary>
            public void StartStopSync()
            {
                if (_virtualTimeLine.Syncing)
                    StopSync();
                else
                    StartSync();
            }

            /// <summary>
            /// Unlike the sync calls, this works even outside a sync session and reports only the
            /// new Duration.
            /// </summary>
            public void SetClipOffset(int index, TimeSpan offset)
            {
                _virtualTimeLine.SetOffsetForTimeLine(index, offset);
                SyncClipPositions();

                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                    playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
            }

            #endregion

            /// <summary>
            /// Returns null when no graph exists for the index, otherwise the graph's own rendering
            /// statistics.
            /// </summary>
            public VideoEndpointStatistics? GetClipRenderingStats(int i)
            {
                if (!_videoPlaybackList.ContainsKey(i))
                    return null;

                return _videoPlaybackList[i].Wrapper.GetRenderingStats();
            }

            #region data synchronization
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void SetVideoClipEnabled(int i, bool value)
            {
                // Clips are resynced and Duration and Time are reported before the enabled flag
                // changes, so these updates still reflect the previous set of enabled clips.
                SyncClipPositions();

                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                {
                    playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                    playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                }

                // do this at the end because store it will update the duration 
                _virtualTimeLine.SetTimeLineEnabled(i, value);
            }

            /// <summary>
            /// Read from the time line, which also filters TimePerFrame, FrameRate and
            /// SyncClipPositions.
            /// </summary>
            public bool GetVideoClipEnabled(int i)
            {
                return _virtualTimeLine.GetTimeLineEnabled(i);
            }


            /// <summary>
            /// Bulk form that applies all enabled flags first and then seeks to pos. Setting
            /// Position already syncs the clips and reports Time, and the block after it resyncs
            /// and reports again.
            /// </summary>
            public void SetVideoClipEnabled(Dictionary<int, bool> videoClipsEnabled, TimeSpan pos)
            {
                Contract.ForAll(videoClipsEnabled, i => i.Key >= 0);
                _virtualTimeLine.SetTimeLineEnabled(videoClipsEnabled);
                Position = pos;

                SyncClipPositions();
                
                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                {
                    playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                    playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                }
            }

            public void CloseAll()
            {
                // Closes over a snapshot of the keys, because CloseVideoSource removes entries
                // from the dictionary being iterated. RemovePlayback takes this same lock again on
                // the same thread, which Monitor allows.
                lock (_videoPlaybackList)
                    foreach (var p in _videoPlaybackList.ToList())
                        CloseVideoSource(p.Key);
            }

            #endregion

            /// <summary>
            /// Mapped time for one clip as the time line computes it, which may differ from the
            /// graph's actual position after a temporary seek.
            /// </summary>
            public TimeSpan GetClipPosition(int i)
            {
                return _virtualTimeLine.GetPositionForTimeLine(i);
            }

            /// <summary>
            /// Actual graph position, including any temporary seek; zero when the index has no
            /// graph.
            /// </summary>
            public TimeSpan GetClipTempPosition(int i)
            {
                if (!_videoPlaybackList.ContainsKey(i))
                    return TimeSpan.Zero;
                return _videoPlaybackList[i].Wrapper.Position;
            }

            #region optional settings
            public bool AutoRewind
            {
                get { return _autoRewind; }
                set { _autoRewind = value; }
            }

            public bool Syncing
            {
                get
                {
                    return _syncing;
                }
            }
            #endregion

            #region initialization and CustomDispatcher
            /// <summary>
            /// Must be called once before any other member, because it creates _virtualTimeLine,
            /// which nearly every other member reads.
            /// </summary>
            public void Init()
            {
                lock (this)
                {
                    // Time reports are enabled from the start, so the timer reports while nothing
                    // is playing.
                    _updateThreadRun = true;

                    // The cookie is cleared through RemoveRecurringTimer before a new timer is
                    // added, so calling Init again leaves a single timer registered under the
                    // cookie.
                    _owner.RemoveRecurringTimer(ref _threadUpdateTimerCookie);
                    _owner.AddRecurringTimer(ref _threadUpdateTimerCookie,
                        TimeSpan.FromMilliseconds(ThreadUpdatetimerInterval),
                        TimerTick);

                    // Per-clip events (TimeLineStart/Pause/Stop) drive the individual graphs,
                    // while the Started/Paused/Stopped events update ControlStatus and notify
                    // listeners.
                    _virtualTimeLine = new VirtualTimeLine();
                    _virtualTimeLine.TimeLineStart += HandleStartClipEvent;
                    _virtualTimeLine.TimeLinePause += HandlePauseClipEvent;
                    _virtualTimeLine.TimeLineStop += HandleStopClipEvent;

                    _virtualTimeLine.Stopped += HandleVirtualTimeLineStopped;
                    _virtualTimeLine.Paused += HandleVirtualTimeLinePaused;
                    _virtualTimeLine.Started += HandleVirtualTimeLineStarted;

                    // The local rate starts from the time line's default, so new graphs and the
                    // getter agree before any rate is set.
                    _playbackRate = _virtualTimeLine.PlaybackRate;
                }
            }

            /// <summary>
            /// 	Calls dispose on all subordinated playbacks.
            /// </summary>
            public void Dispose()
            {
                // The timer is stopped and the time line's state events are detached before the
                // time line is disposed, so no tick or state handler touches the disposed time
                // line.
                _updateThreadRun = false;

                _owner.RemoveRecurringTimer(ref _threadUpdateTimerCookie);

                _virtualTimeLine.Stopped -= HandleVirtualTimeLineStopped;
                _virtualTimeLine.Paused -= HandleVirtualTimeLinePaused;
                _virtualTimeLine.Started -= HandleVirtualTimeLineStarted;

                DisposeUtils.Dispose(ref _virtualTimeLine);

                lock (_videoPlaybackList)
                {
                    foreach (var p in _videoPlaybackList.Values)
                    {
                        // Each graph is stopped and unhooked from HandlePlaybackUpdate and
                        // HandleVideoError before disposal, so late callbacks from a closing graph
                        // do not reach this object.
                        p.Wrapper.Stop(false);
                        p.Wrapper.PlaybackUpdate -= HandlePlaybackUpdate;
                        p.Error -= HandleVideoError;
                        p.Dispose();
                    }
                    _videoPlaybackList.Clear();
                }
            }
            #endregion
            #region virtual time line handling
            /// <summary>
            /// Raised by the time line when playback actually starts, after Play.
            /// </summary>
            private void HandleVirtualTimeLineStarted()
            {
                ControlStatus = GraphStateEnum.Running;
                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                    playBackUpdate(_owner, PlaybackUpdateType.PlaybackState, PlaybackStatusType.Running);
            }

            /// <summary>
            /// Receives the time at which the time line paused. When clips exist, this time becomes
            /// the official Position, which also reseeks every clip; the explicit resync after it
            /// also runs when there are none.
            /// </summary>
            private void HandleVirtualTimeLinePaused(TimeSpan time)
            {
                ControlStatus = GraphStateEnum.Paused;
                if (_videoPlaybackList.Count > 0)
                    Position = time;

                SyncClipPositions();

                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                    playBackUpdate(_owner, PlaybackUpdateType.PlaybackState, PlaybackStatusType.Paused);
            }

            /// <summary>
            /// The state before this stop is captured first, because ControlStatus is overwritten
            /// before the auto-rewind decision.
            /// </summary>
            private void HandleVirtualTimeLineStopped(bool explicitStop)
            {
                var lastState = ControlStatus;
                ControlStatus = GraphStateEnum.Stopped;
                SyncClipPositions();

                var playBackUpdate = _owner.PlaybackUpdate;
                if (playBackUpdate != null)
                    playBackUpdate(_owner, PlaybackUpdateType.PlaybackState, PlaybackStatusType.Stopped);

                // Auto-rewind restarts only when the stop came from the time line itself,
                // AutoRewind is on, and playback was running; a stop while paused or an explicit
                // stop stays stopped.
                if (!explicitStop && AutoRewind && lastState == GraphStateEnum.Running)
                {
                    Position = TimeSpan.Zero;
                    Play();
                }
            }

            /// <summary>
            /// Handles updates raised by a clip graph. When called off the dispatcher thread it
            /// re-posts itself with BeginInvoke and returns, so the body always runs on the
            /// dispatcher thread.
            /// </summary>
            private void HandlePlaybackUpdate(object source, PlaybackUpdateType type, object value)
            {
                if (_owner.InvokeRequired)
                {
                    _owner.BeginInvoke(new PlaybackUpdateDelegate(HandlePlaybackUpdate), source, type, value);
                    return;
                }

                // The sender must be a DSGraphPlaybackFile; its ID identifies which clip index
                // raised the update.
                var file = (DSGraphPlaybackFile)source;

                // Only PlaybackState updates are handled; all other update types, and states other
                // than Running and Opened, are dropped here.
                switch (type)
                {
                    case PlaybackUpdateType.PlaybackState:
                        var s = (PlaybackStatusType)value;
                        var playBackUpdate = _owner.PlaybackUpdate;
                        switch (s)
                        {
                            case PlaybackStatusType.Running:
                                if (playBackUpdate != null)
                                    playBackUpdate(_owner, type, value);
                                break;
                            // A newly opened file now knows its real duration, so the time line
                            // entry for the clip with the matching graph ID gets it. The whole set
                            // then seeks to zero and listeners get Opened, the new Duration and
                            // Time.
                            case PlaybackStatusType.Opened:
                                lock (_videoPlaybackList)
                                    foreach (var p in _videoPlaybackList)
                                        if (p.Value.Direct.ID == file.ID)
                                            _virtualTimeLine.SetDurationOfTimeLine(p.Key, p.Value.Wrapper.Duration);
                                Position = TimeSpan.Zero;
                                if (playBackUpdate != null)
                                {
                                    playBackUpdate(_owner, type, value);
                                    playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                                    playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                                }
                                break;
                        }
                        break;
                }
            }
            #endregion

            #region clip management - start/stop/pause
            /// <summary>
            /// Runs the clip's graph at the given time-line time in ticks, so the graph starts in
            /// step with the shared clock. Events for indexes without a graph are ignored.
            /// </summary>
            private void HandleStartClipEvent(int i, TimeSpan time)
            {
                if (_videoPlaybackList.ContainsKey(i))
                    _videoPlaybackList[i].Wrapper.RunAt(time.Ticks);
            }

            /// <summary>
            /// Pauses the clip's graph when the time line pauses that clip.
            /// </summary>
            private void HandlePauseClipEvent(int i, TimeSpan time)
            {
                if (_videoPlaybackList.ContainsKey(i))
                    _videoPlaybackList[i].Wrapper.Pause(true);
            }

            /// <summary>
            /// Stops the clip's graph with false when the time line stops that clip.
            /// </summary>
            private void HandleStopClipEvent(int i, TimeSpan time)
            {
                if (_videoPlaybackList.ContainsKey(i))
                    _videoPlaybackList[i].Wrapper.Stop(false);
            }
            #endregion

            #region video window control 
            /// <summary>
            /// 	Sets the video window.
            /// </summary>
            /// <param name = "element">The new video control.</param>
            [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Normal)]
            public void SetVideoWindow(int i, IVideoEndpoint element)
            {
                // Attaches the window at once when the clip exists. It is always remembered in
                // _elementList, so a graph created later for this index gets it too.
                var p = GetPlayback(i);

                if (p != null)
                    p.Wrapper.AddVideoWindow(element, ImageProcessingTransforms.Default);

                _elementList[i] = element;
            }

            /// <summary>
            /// Detaches the window from an existing graph and clears the remembered entry to null
            /// rather than removing its key.
            /// </summary>
            public void RemoveVideoWindow(int i, IVideoEndpoint element)
            {
                var p = GetPlayback(i);

                if (p != null)
                    p.Wrapper.RemoveVideoWindow(element);

                _elementList[i] = null;
            }

            /// <summary>
            /// Resets the windows on the graph only; the remembered entry in _elementList stays as
            /// it is.
            /// </summary>
            public void ResetVideoWindows(int i)
            {
                var p = GetPlayback(i);

                if (p != null)
                    p.Wrapper.ResetAllVideoWindows();
            }
            #endregion

            #region thread-update helper
            /// <summary>
            /// 	Update thread timer tick handler. Sends a signal to the owner that it should update 
            /// the timing related GUI elements.
            /// </summary>
            private void TimerTick()
            {
                // Fires every 40 ms from the owner's recurring timer and raises a Time update only
                // while _updateThreadRun is set, which is after Pause, Stop or Init.
                if (_updateThreadRun)
                {
                    var playBackUpdate = _owner.PlaybackUpdate;
                    if (playBackUpdate != null)
                        playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                }
            }

            /// <summary>
            /// Seeks every enabled clip to the position the time line maps for it, applying that
            /// clip's sync position and offset. Disabled clips keep whatever position they had.
            /// </summary>
            private void SyncClipPositions()
            {
                lock (_videoPlaybackList)
                    foreach (var p in _videoPlaybackList)
                        if (_virtualTimeLine.GetTimeLineEnabled(p.Key))
                            p.Value.Wrapper.Position = _virtualTimeLine.GetPositionForTimeLine(p.Key);
            }

            #endregion
            /// <summary>
            /// Lookup without creation; returns null for an unknown index.
            /// </summary>
            private VideoPlaybackFileControl GetPlayback(int i)
            {
                lock (_videoPlaybackList)
                    return _videoPlaybackList.ContainsKey(i) ? _videoPlaybackList[i] : null;
            }

            /// <summary>
            /// Returns the existing graph for the index, or builds, registers and wires a new one
            /// while holding the clip-set lock, so two callers cannot both add the same index.
            /// </summary>
            private VideoPlaybackFileControl GetAndCreatePlayback(int i)
            {
                lock (_videoPlaybackList)
                    if (!_videoPlaybackList.ContainsKey(i))
                    {
                        // The new graph shares the time line's clock and starts at the current
                        // playback rate, set through the object initializer on its Wrapper.
                        var p = new VideoPlaybackFileControl((a, b, c, d) => new DSGraphPlaybackFile(a, b, c, d), i, _virtualTimeLine.Clock) { Wrapper = { PlaybackRate = _playbackRate } };
                        p.Wrapper.PlaybackUpdate += HandlePlaybackUpdate;
                        p.Error += HandleVideoError;

                        _videoPlaybackList.Add(i, p);
                        // The time line entry takes the duration the graph reports before any file
                        // is opened, with a zero sync position; the real duration arrives later
                        // with the Opened update.
                        _virtualTimeLine.AddTimeLine(new VirtualTimeLineEntry(i, p.Wrapper.Duration, TimeSpan.Zero));
                        // A window set before the clip existed is attached now.
                        if (_elementList.ContainsKey(i))
                            p.Wrapper.AddVideoWindow(_elementList[i], ImageProcessingTransforms.Default);
                        return p;
                   }
                    else
                        return _videoPlaybackList[i];
            }


            /// <summary>
            /// Forwards a clip graph's error to the owner's Error event without changing it.
            /// </summary>
            private void HandleVideoError(IVideoError obj)
            {
                _owner.Error(obj);
            }

            /// <summary>
            /// Stops playback, then removes the clip from both the dictionary and the time line;
            /// the time line removal runs even when no graph existed for the index.
            /// </summary>
            private void RemovePlayback(int i)
            {
                lock (_videoPlaybackList)
                {
                    Stop(false);
                    VideoPlaybackFileControl playback = null;

                    if (_videoPlaybackList.ContainsKey(i))
                    {
                        playback = _videoPlaybackList[i];
                        _videoPlaybackList.Remove(i);
                    }
                    _virtualTimeLine.RemoveTimeLine(i);

                    // The graph is disposed only after it has left the dictionary and the time
                    // line, so no later sync or time-line event reaches it.
                    DisposeUtils.Dispose(ref playback);

                    // Remaining clips are reseeked, because removing a time line entry can change
                    // the mapped positions and the total Duration that is then reported.
                    SyncClipPositions();

                    var playBackUpdate = _owner.PlaybackUpdate;
                    if (playBackUpdate != null)
                    {
                        playBackUpdate(_owner, PlaybackUpdateType.Duration, Duration);
                        playBackUpdate(_owner, PlaybackUpdateType.Time, Position);
                    }
                }
            }
        }
    }
}
