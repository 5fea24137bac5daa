/*
 * Plays several DirectShow video files as one synchronized timeline: an outer queue-based control
 * owns a nested wrapper that keeps one DSGraphPlaybackFile per integer index, together with a
 * per-index delay and an optional attached video element. The clip whose duration plus delay is
 * greatest is the reference (sync clip), and the shared Position and Duration come from it.
 * SyncClips moves every clip to the reference position minus its own delay, clamped to its length.
 * Files created after Create share one SystemClock as graph clock, so Play can start them at a
 * common reference time. A background thread raises PlaybackUpdate with the position every 40 ms
 * while running, and status reports from the files flow back through HandlePlaybackUpdate into the
 * same event.
 */
using System;

using System.IO;


using System.Windows.Forms;

using System.Threading;


using System.Collections.Generic;
using TelnoRen.Utilities.Interop;
using DirectShowLib;

using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities.Threads.DelegateQueue;

using TelnoRen.Utilities.Time;
using TelnoRen.Utilities.Threads;
using TelnoRen.Video.DirectShow.GraphClasses;

namespace TelnoRen.Video.DirectShow
{
	/// <summary>
	/// Pass-through members forward straight to the nested wrapper, while wrapper creation and
	/// disposal are handed to the inherited queue's Invoke.
	/// </summary>
	public class DSGraphPlaybackControl : SuperDelegateQueue, IDisposable
	{
        #region EVENTS
        /// <summary>
        /// Raised by the wrapper, with the wrapper as source, for status changes, opened files and
        /// the timer thread's periodic positions, and by StepFrames here with this control as
        /// source; handlers can therefore run on the timer thread.
        /// </summary>
        public event PlaybackUpdateDelegate PlaybackUpdate;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// True only when the highest graph state across the files is Running; with no files open
        /// the state is Uninitialized, so this is false.
        /// </summary>
        public bool Running
        {
            get
            {
                return this.wrapper.Running;
            }
        }

        /// <summary>
        /// Gets the current position. Is a 10,000,000 divisor of seconds
        /// </summary>
        public Int64 CurrentPosition
        {
            get { return this.wrapper.Position; }
            // Setting goes straight to the wrapper's Position setter: the sync clip is moved, then
            // all clips are realigned by their delays.
            set { this.wrapper.Position = value; }
        }

        /// <summary>
        /// Length of the sync clip alone, without its delay; 0 when no file is open.
        /// </summary>
        public Int64 Duration
        {
            get { return this.wrapper.Duration; }
        }

        /// <summary>
        /// Lowest frame rate among open files, or Int32.MaxValue when none is open.
        /// </summary>
        public double FrameRate
        {
            get { return this.wrapper.FrameRate; }
        }

        /// <summary>
        /// Folded from each file's TimePerFrame with TimeUtils.Min starting at TimeSpan.MaxValue,
        /// which is what comes back when no file is open.
        /// </summary>
        public TimeSpan TimePerFrame
        {
            get { return this.wrapper.TimePerFrame; }
        }

        /// <summary>
        /// Sets the playback rate. Recommend using SetPlaybackRate so that it is thread safe.
        /// </summary>
        public double PlaybackRate
        {
            get { return this.wrapper.PlaybackRate; }
            set { this.wrapper.PlaybackRate = value; }
        }

        /// <summary>
        /// The wrapper pauses first and steps every file by the same count, then the new sync-clip
        /// position is reported so listeners see the stepped frame.
        /// </summary>
        public void StepFrames(int framesToStep)
        {
            this.wrapper.StepFrames(framesToStep);
            // update our hand set true pos
            if (this.PlaybackUpdate != null)
            {
                this.PlaybackUpdate(this, PlaybackUpdateType.Position, this.CurrentPosition);
            }
        }
        #endregion PROPERTIES

        #region GraphPlaybackControl : CTOR/DTOR
        /// <summary>
        /// Building the wrapper starts its timer thread in the paused state; the shared clock only
        /// exists once Create has run through Invoke, and files added before that get a null clock.
        /// </summary>
        public DSGraphPlaybackControl()
		{

            this.wrapper = new DSGraphPlaybackControlWrapper(this);

            this.Invoke(new Action(this.wrapper.Create), new object[0]);
        }

        /// <summary>
        /// Disposal is queued through Invoke so the wrapper and then the base queue are torn down
        /// in that order within one call.
        /// </summary>
        public void Dispose()
        {
            this.Invoke(new Action(Internal_Dispose), new object[0]);
        }

        /// <summary>
        /// The wrapper goes first: it stops and joins the timer thread and releases the files and
        /// clock before the base queue is disposed.
        /// </summary>
        private void Internal_Dispose()
        {
            this.wrapper.Dispose();

            base.Dispose();
        }

        #endregion

        #region Internal class
        /// <summary>
        /// Most members guard the three dictionaries by locking videoPlaybackList; the lock is
        /// re-entered freely on one thread, for example SyncClips reads Position, which reaches
        /// LongestClip under the same lock.
        /// </summary>
        public class DSGraphPlaybackControlWrapper : IGraphPlaybackControl, IVideoMediaType, IDisposable
        {
            #region PRIVATE (Member Variables)

            /// <summary>
            /// Milliseconds between position events while running, about 25 per second.
            /// </summary>
            private const int thread_updatetimer_interval = 40;
            private readonly DSGraphPlaybackControl owner;
            private readonly Thread thread_updatetimer;

            /// <summary>
            /// Written by the timer thread on each pass to record whether that pass took the paused
            /// branch.
            /// </summary>
            private volatile bool UpdateThreadPaused;

            /// <summary>
            /// Keyed by the caller's clip index; its lock object serializes most access to the
            /// wrapper's collections.
            /// </summary>
            private readonly Dictionary<int, DSGraphPlaybackFile> videoPlaybackList = new Dictionary<int, DSGraphPlaybackFile>();

            /// <summary>
            /// Windows remembered per index, so a file created later for that index gets its window
            /// attached; RemoveVideoWindow keeps the key with a null value.
            /// </summary>
            private readonly Dictionary<int, IVideoElement> elementList = new Dictionary<int, IVideoElement>();

            /// <summary>
            /// Per-index offset, in the same 100 ns units as positions, between the reference and
            /// the clip: a clip sits at Position minus its delay. Set to 0 when a file is created
            /// and changed only by SeekInFile; RemovePlayback leaves the entry.
            /// </summary>
            private readonly Dictionary<int, Int64> videoPlaybackDelayList = new Dictionary<int, Int64>();

            /// <summary>
            /// Files that reported Complete since the last full completion; cleared once every open
            /// file is in it.
            /// </summary>
            private List<DSGraphPlaybackFile> completedPlaybacks = new List<DSGraphPlaybackFile>();

            /// <summary>
            /// Handed as GraphClock to each file created after Create, so RunAt times mean the same
            /// instant in every graph.
            /// </summary>
            private IReferenceClock _clock;

            /// <summary>
            /// While true, SyncClip recomputes the longest clip on each read; StartSync clears it
            /// to pin the cached reference.
            /// </summary>
            private bool canUpdateSyncClip = true;
            /// <summary>
            /// Cached reference clip; set to null whenever a file is added or removed, so the next
            /// read of SyncClip recomputes it.
            /// </summary>
            private DSGraphPlaybackFile syncClip;
            /// <summary>
            /// Position captured by StartSync and StopSync.
            /// </summary>
            private Int64 syncClipSyncPoint;

            /// <summary>
            /// Subscribed to every file's PlaybackUpdate, and only Status updates are acted on:
            /// Complete rewinds the whole set once all open files have completed, Playing is
            /// forwarded, and Opened realigns positions and announces the file once every duration
            /// is known.
            /// </summary>
            private void HandlePlaybackUpdate(Object source, PlaybackUpdateType type, Object value)
            {
                if (type == PlaybackUpdateType.Status)
                {
                    PlaybackStatusType status = (PlaybackStatusType)value;
                    if (status == PlaybackStatusType.Complete)
                    {
                        if (source is DSGraphPlaybackFile)
                            this.completedPlaybacks.Add((DSGraphPlaybackFile)source);

                        // Example: with clips 1 and 2 open, clip 1 completing leaves completeAll
                        // false; when clip 2 completes both are listed, so the list is cleared and
                        // Position = 0 rewinds the sync clip and realigns the rest by their
                        // delays.
                        bool completeAll = true;
                        lock (this.videoPlaybackList)
                        {
                            foreach (KeyValuePair<int, DSGraphPlaybackFile> kvp in this.videoPlaybackList)
                            {
                                if (!this.completedPlaybacks.Contains(kvp.Value))
                                {
                                    completeAll = false;
                                    break;
                                }
                            }
                        }

                        if (completeAll)
                        {
                            this.completedPlaybacks.Clear();
                            Position = 0;
                        }
                    }
                    else if (status == PlaybackStatusType.Playing)
                    {
                        if (owner.PlaybackUpdate != null)
                        {
                            owner.PlaybackUpdate(this, type, value);
                        }
                    }
                    else if (status == PlaybackStatusType.Opened)
                    {

                        // A file still reporting a duration of 0 or less is not ready, so the
                        // event is withheld until a later Opened finds every duration positive.
                        bool durationReady = true;

                        lock (this.videoPlaybackList)
                        {

                            foreach (KeyValuePair<int, DSGraphPlaybackFile> playback in this.videoPlaybackList)
                            {
                                if (playback.Value.Duration <= 0)
                                    durationReady = false;
                            }
                        }

                        // Runs whether or not durations are ready; through the Position setter it
                        // rewinds the sync clip and realigns every clip.
                        Position = 0;

                        if (durationReady && owner.PlaybackUpdate != null)
                        {
                            // Listeners get the open status first, then DurationChanged so
                            // Duration can be re-read, then the current position.
                            owner.PlaybackUpdate(this, type, value);
                            owner.PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.DurationChanged);
                            owner.PlaybackUpdate(this, PlaybackUpdateType.Position, this.Position);
                        }
                    }
                }
              
            }

            /// <summary>
            /// The getter reports the greatest state by enum order across files, so one running
            /// file makes the whole control Running; with no files it stays Uninitialized. The
            /// setter assigns the same state to every open file.
            /// </summary>
            public GraphStateEnum ControlStatus
            {
                get
                {
                    GraphStateEnum control = GraphStateEnum.Uninitialized;

                    lock(this.videoPlaybackList)
                    {
                        foreach (DSGraphPlaybackFile f in this.videoPlaybackList.Values)
                        {
                            GraphStateEnum t = f.GraphState;
                            if (t > control)
                                control = t;
                        }
                    }
                    return control;
                }
                set
                {
                    lock (this.videoPlaybackList)
                    {
                        foreach (DSGraphPlaybackFile f in this.videoPlaybackList.Values)
                        {
                            f.GraphState = value;
                        }
                    }
                }
            }

            public bool Running
            {
                get { return ControlStatus == GraphStateEnum.Running; }
            }

            /// <summary>
            /// Set true to stop the timer thread raising position events; that thread re-reads it
            /// every 40 to 100 ms.
            /// </summary>
            public bool UpdateThreadPause { get; set; }
            /// <summary>
            /// Cleared only by Dispose, which ends the timer loop.
            /// </summary>
            private bool UpdateThreadRun { get; set; }

            /// <summary>
            /// Recomputes and caches the longest clip while canUpdateSyncClip is true; after
            /// StartSync it keeps returning the cached field, which is null if a file was added or
            /// removed since.
            /// </summary>
            public DSGraphPlaybackFile SyncClip
            {
                get
                {
                    if (this.canUpdateSyncClip)
                        syncClip = LongestClip;
                    return syncClip;
                }
            }

            /// <summary>
            /// Null when no file is open; on equal totals the first enumerated clip wins because
            /// the comparison is strict. Example: clip A of 10 s with delay 0 and clip B of 8 s
            /// with delay 3 s total 10 s and 11 s, so B is chosen.
            /// </summary>
            private DSGraphPlaybackFile LongestClip
            {
                get
                {
                    lock (this.videoPlaybackList)
                    {
                        Int64 maxDuration = Int64.MinValue;
                        DSGraphPlaybackFile retClip = null;

                        foreach (KeyValuePair<int, DSGraphPlaybackFile> playback in this.videoPlaybackList)
                        {
                            // Each clip's length is extended by its delay, so the reference is the
                            // clip that runs longest on the shared timeline, not the longest file.
                            // Every key in the playback list must also have an entry in the delay
                            // list, or this lookup throws.
                            if (playback.Value.Duration + this.videoPlaybackDelayList[playback.Key] > maxDuration)
                            {
                                maxDuration = playback.Value.Duration + this.videoPlaybackDelayList[playback.Key];
                                retClip = playback.Value;
                            }
                        }

                        return retClip;
                    }
                }
            }
            #endregion PRIVATE (Member Variables)

            #region IVIDEO Interface properities

            public TimeSpan TimePerFrame
            {
                get
                {
                    TimeSpan minTPF = TimeSpan.MaxValue;
                    lock (this.videoPlaybackList)
                    {
                        foreach (IGraphPlaybackFile f in this.videoPlaybackList.Values)
                        {
                            minTPF = TimeUtils.Min(minTPF, f.TimePerFrame);
                        }
                    }
                    return minTPF;
                }
            }
            #endregion

            #region IGraphPlaybackControl Interface

            /// <summary>
            /// The timer thread is stopped and joined first so it stops reading positions from
            /// files about to be torn down; Join waits at most one sleep of up to 100 ms plus any
            /// running handler. Files are then stopped, then disposed, and the shared clock is
            /// released last.
            /// </summary>
            public void Dispose()
            {
                UpdateThreadRun = false;
                thread_updatetimer.Join();

                lock (this.videoPlaybackList)
                {
                    foreach (IGraphPlaybackFile p in this.videoPlaybackList.Values)
                        p.Stop(false);
                }

                lock (this.videoPlaybackList)
                {
                    foreach (IDisposable p in this.videoPlaybackList.Values)
                        p.Dispose();
                }

                InteropUtils.ReleaseComObject(ref _clock);
            }

            /// <summary>
            /// Keys are copied under the lock and closed outside it because closing removes entries
            /// from the dictionary being read; the outer loop repeats until it is empty, and
            /// closing a key already removed does nothing.
            /// </summary>
            public void CloseAllVideoFiles()
            {
                Stop(false);
                List<int> keys = new List<int>();
                while (this.videoPlaybackList.Keys.Count > 0)
                {
                    lock (this.videoPlaybackList)
                    {
                        foreach (KeyValuePair<int, DSGraphPlaybackFile> kvp in this.videoPlaybackList)
                            keys.Add(kvp.Key);
                    }

                    foreach (int key in keys)
                        CloseVideoFile(key);

                }
            }

            [Synchronization(SynchronizationType.InQueue)]
            public void Play()
            {
                // Aligns every clip to the reference position before starting, so offsets set by
                // SeekInFile take effect.
                SyncClips();

                // Start lead in milliseconds; times 10,000 gives 100 ns clock units, so 150 ms
                // adds 1,500,000 to the clock's current time and every graph is told to run at
                // that same instant.
                int delay = 150;
                UpdateThreadPause = false;

                // Without a clock, because Create has not run, no graph is started, although the
                // timer thread has already been resumed.
                if (_clock != null)
                {
                    Int64 refTime;
                    _clock.GetTime(out refTime);
                    refTime += (delay * 10000);

                    lock (this.videoPlaybackList)
                    {
                        foreach (KeyValuePair<int, DSGraphPlaybackFile> playback in this.videoPlaybackList)
                        {
                            Int64 thisRefTime = refTime;
                            playback.Value.RunAt(thisRefTime);
                        }
                    }

                    this.ControlStatus = GraphStateEnum.Running;

                    if (owner.PlaybackUpdate != null)
                    {
                        owner.PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Playing);
                    }
                }
            }

            [Synchronization(SynchronizationType.InQueue)]
            public void Pause()
            {
                // Position events stop before the graphs are paused.
                UpdateThreadPause = true;

                lock (this.videoPlaybackList)
                {
                    foreach (DSGraphPlaybackFile playback in this.videoPlaybackList.Values)
                    {
                        playback.Pause(false);
                    }
                }
                this.ControlStatus = GraphStateEnum.Paused;

                if (owner.PlaybackUpdate != null)
                {
                    owner.PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Paused);
                }
            }

            /// <summary>
            /// Stops every file with pauseOnFirstFrame passed through, then realigns the clips by
            /// their delays before reporting Stopped.
            /// </summary>
            [Synchronization(SynchronizationType.InQueue)]
            public void Stop(bool pauseOnFirstFrame)
            {
                UpdateThreadPause = true;

                lock (this.videoPlaybackList)
                {
                    foreach (DSGraphPlaybackFile playback in this.videoPlaybackList.Values)
                    {
                        playback.Stop(pauseOnFirstFrame);
                    }
                }
                this.ControlStatus = GraphStateEnum.Stopped;

                SyncClips();

                if (owner.PlaybackUpdate != null)
                {
                    owner.PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.Stopped);
                }
            }

            /// <summary>
            /// Reuses the file at this index or creates one; if the file later reports Opened,
            /// HandlePlaybackUpdate rewinds and realigns everything.
            /// </summary>
            [Synchronization(SynchronizationType.InQueue)]
            public void SetVideoFile(int index, String filePath)
            {
                DSGraphPlaybackFile ntsc = GetAndCreatePlayback(index);

                ntsc.Open(filePath);

            }

            /// <summary>
            /// Changes one clip's offset against the reference. Example: sync clip at 50,000,000 (5
            /// s) and time 20,000,000 (2 s) store a delay of 30,000,000, so SyncClips keeps that
            /// clip 3 s behind. Returns without change when the index has no file or there is no
            /// sync clip. As duration plus delay picks the reference, a new delay can make another
            /// clip the sync clip unless StartSync pinned it.
            /// </summary>
            public void SeekInFile(int index, Int64 time)
            {
                DSGraphPlaybackFile sync = this.SyncClip;

                lock (this.videoPlaybackList)
                {
                    if (sync == null || !this.videoPlaybackList.ContainsKey(index))
                        return;

                    this.videoPlaybackDelayList[index] = sync.Position - time;

                    this.videoPlaybackList[index].Position = time;

                }

                SyncClips();

                // update our hand set true pos
                if (owner.PlaybackUpdate != null)
                {
                    // DurationChanged is sent because the new delay can change which clip is the
                    // reference and so the reported Duration.
                    owner.PlaybackUpdate(this, PlaybackUpdateType.Status, PlaybackStatusType.DurationChanged);
                    owner.PlaybackUpdate(this, PlaybackUpdateType.Position, this.Position);
                }
            }

            [Synchronization(SynchronizationType.InQueue)]
            public void CloseVideoFile(int index)
            {
                // Closes and disposes the file; its delay and stored window stay, so reopening the
                // index attaches the window again and resets the delay to 0.
                RemovePlayback(index);
            }

            [Synchronization(SynchronizationType.InQueue)]
            public void StepFrames(int framesToStep)
            {
                // Pausing first halts the position timer and leaves every graph paused, so each
                // steps the same count from a paused state.
                Pause();

                lock (this.videoPlaybackList)
                {
                    foreach (DSGraphPlaybackFile playback in this.videoPlaybackList.Values)
                    {
                        playback.StepFrames(framesToStep);
                    }
                }
            }

            [Synchronization(SynchronizationType.InQueue)]
            public Double FrameRate
            {
                get
                {
                    // Int32.MaxValue is what callers get with no file open.
                    double minFR = Int32.MaxValue;
                    lock (this.videoPlaybackList)
                    {
                        foreach (IGraphPlaybackFile playback in this.videoPlaybackList.Values)
                        {
                            minFR = Math.Min(minFR, playback.FrameRate);
                        }
                    }
                    return minFR;
                }
            }

            public double PlaybackRate
            {
                get
                {
                    DSGraphPlaybackFile sync = this.SyncClip;
                    // 1.0 with no open file, otherwise the sync clip's rate; the setter applies
                    // one rate to each file.
                    return sync != null ? sync.PlaybackRate : 1.0;
                }
                [Synchronization(SynchronizationType.InQueue)]
                set
                {
                    double playbackRate = value;

                    lock (this.videoPlaybackList)
                    {
                        foreach (DSGraphPlaybackFile playback in this.videoPlaybackList.Values)
                        {
                            playback.PlaybackRate = playbackRate;
                        }
                    }

                }
            }

            public Int64 Duration
            {
                get
                {
                    DSGraphPlaybackFile sync = this.SyncClip;
                    if (sync == null)
                        return 0;
                    return sync.Duration;
                }
            }

            public Int64 Position
            {
                get
                {
                    DSGraphPlaybackFile sync = this.SyncClip;
                    if (sync == null)
                        return 0;
                    Int64 retVal = sync.Position;
                    return retVal;
                }
                [Synchronization(SynchronizationType.InQueue)]
                set
                {
                    // Moves the sync clip, then SyncClips puts every other clip at this value
                    // minus its delay, clamped to its length; with no files nothing moves.
                    DSGraphPlaybackFile sync = this.SyncClip;
                    if(sync != null)
                        SyncClip.Position = value;
                    SyncClips();
                }
            }
            #endregion IGraphPlaybackControl Interface

            #region IVideoNavigator Interface


            [Synchronization(SynchronizationType.InQueue)]
            public double GetDurationForClip(int clip)
            {
                // Length of one clip without its delay; 0 when the index has no file.
                DSGraphPlaybackFile file = GetPlayback(clip);

                return file != null ? file.Duration : 0;
            }

            /// <summary>
            /// Unpins the reference so SyncClip recomputes the longest clip again.
            /// </summary>
            public void StopSync()
            {
                this.canUpdateSyncClip = true;
                this.syncClipSyncPoint = this.Position;
            }

            /// <summary>
            /// Pins the cached sync clip as it stands, since Position is read only after the flag
            /// is cleared; while pinned, SeekInFile can change delays without switching the
            /// reference.
            /// </summary>
            public void StartSync()
            {
                this.canUpdateSyncClip = false;
                this.syncClipSyncPoint = this.Position;
            }

            #endregion

            #region IVideoClipNavigator Interface

            /// <summary>
            /// Position of one clip in its own time, not shifted by its delay; 0 for an unknown
            /// index.
            /// </summary>
            public Int64 GetPositionForClip(int i)
            {

                lock (this.videoPlaybackList)
                {
                    if (this.videoPlaybackList.ContainsKey(i))
                    {
                        return this.videoPlaybackList[i].Position;
                    }
                }

                return 0;
            }

            /// <summary>
            /// Position events are paused while the window is attached and the earlier pause state
            /// is restored afterwards. The element is stored even without a file, so
            /// GetAndCreatePlayback attaches it when one is created for this index.
            /// </summary>
            public void SetVideoWindow(int i, IVideoElement element)
            {
                bool wasPaused = UpdateThreadPause;
                if(!wasPaused)
                    UpdateThreadPause = true;

                DSGraphPlaybackFile playback = GetPlayback(i);

                if (playback != null)
                {
                    playback.AddVideoWindow(element);
                }

                this.elementList[i] = element;

                if (!wasPaused)
                    UpdateThreadPause = false;
            }

            public void RemoveVideoWindow(int i, IVideoElement element)
            {
                bool wasPaused = UpdateThreadPause;
                if (!wasPaused)
                    UpdateThreadPause = true;

                DSGraphPlaybackFile playback = GetPlayback(i);

                if (playback != null)
                {
                    playback.RemoveVideoWindow(element);
                }

                // The key stays in elementList with a null value.
                this.elementList[i] = null;

                if (!wasPaused)
                    UpdateThreadPause = false;
            }

            public void ResetVideoWindows(int i)
            {
                bool wasPaused = UpdateThreadPause;
                if (!wasPaused)
                    UpdateThreadPause = true;

                DSGraphPlaybackFile playback = GetPlayback(i);

                if (playback != null)
                    playback.ResetVideoWindows();

                if (!wasPaused)
                    UpdateThreadPause = false;
            }
            #endregion

            #region CTOR
            /// <summary>
            /// The timer thread starts at once but paused, so no position events fire until Play
            /// clears the pause.
            /// </summary>
            public DSGraphPlaybackControlWrapper(DSGraphPlaybackControl owner)
            {
                UpdateThreadRun = true;
                UpdateThreadPause = true;
                this.owner = owner;
                thread_updatetimer = new Thread(new ParameterizedThreadStart(timerCallBack)) { Name = "Video Playback Update Timer" };
                thread_updatetimer.Start();
            }

            public void Create()
            {
                // A DirectShow system reference clock; the as cast leaves _clock null if the
                // object does not expose IReferenceClock, and Play then starts nothing.
                _clock = new SystemClock() as IReferenceClock;

            }
            #endregion CTOR

            #region thread callbacks for timer updates

            /// <summary>
            /// Loops until Dispose clears UpdateThreadRun: while paused it polls every 100 ms,
            /// otherwise it raises a Position event from this thread and waits 40 ms.
            /// UpdateThreadRun is checked again before raising, so a Dispose in between suppresses
            /// that event.
            /// </summary>
            private void timerCallBack(Object state)
            {
                while (UpdateThreadRun)
                {
                    if (UpdateThreadPause)
                    {
                        this.UpdateThreadPaused = true;
                        Thread.Sleep(100);
                    }
                    else
                    {
                        this.UpdateThreadPaused = false;
                        if (UpdateThreadRun && owner.PlaybackUpdate != null)
                        {
                            owner.PlaybackUpdate(this, PlaybackUpdateType.Position, this.Position);
                        }

                        Thread.Sleep(thread_updatetimer_interval);
                    }
                }
            }
            #endregion thread callbacks for timer updates

            #region METHODS

            /// <summary>
            /// Places each clip at the reference Position minus its delay, clamped into
            /// 0..Duration. Example: Position 50,000,000 with delay 30,000,000 gives 20,000,000;
            /// delay 70,000,000 gives -20,000,000, set to 0; a clip 10,000,000 long with delay 0 is
            /// held at 10,000,000.
            /// </summary>
            public void SyncClips()
            {

                lock (this.videoPlaybackList)
                {
                    foreach (KeyValuePair<int, DSGraphPlaybackFile> kvp in this.videoPlaybackList)
                    {
                        Int64 curPos;
                        Int64 trueCurPos;

                        // The reference clip is matched against the cached field and placed at
                        // Position itself; reading Position goes through SyncClip, which refreshes
                        // that field when recomputation is allowed.
                        if (ReferenceEquals(kvp.Value, this.syncClip))
                            curPos = Position;
                        else
                            curPos = Position - videoPlaybackDelayList[kvp.Key];
                        
                        trueCurPos = curPos <= kvp.Value.Duration ? curPos : kvp.Value.Duration;

                        kvp.Value.Position = trueCurPos < 0 ? 0 : trueCurPos;
                    }
                }

            }
           
            #endregion METHODS

            #region helper methods
            private DSGraphPlaybackFile GetPlayback(int i)
            {
                DSGraphPlaybackFile playback = null;

                lock (this.videoPlaybackList)
                {
                    if (!this.videoPlaybackList.ContainsKey(i))
                        return null;
                    playback = this.videoPlaybackList[i];
                }

                return playback;
            }

            /// <summary>
            /// Returns the existing file, or creates one and wires it in this order: shared clock,
            /// status handler, registration, cleared sync cache, stored window, zero delay.
            /// </summary>
            private DSGraphPlaybackFile GetAndCreatePlayback(int i)
            {
                lock (this.videoPlaybackList)
                {
                    if (!this.videoPlaybackList.ContainsKey(i))
                    {
                        DSGraphPlaybackFile playback = new DSGraphPlaybackFile(owner, owner);

                        playback.GraphClock = _clock;

                        playback.PlaybackUpdate += new PlaybackUpdateDelegate(HandlePlaybackUpdate);

                        this.videoPlaybackList.Add(i, playback);

                        // Forces SyncClip to recompute, as the new file may be the longest.
                        this.syncClip = null;

                        if (elementList.ContainsKey(i))
                        {
                            playback.AddVideoWindow(elementList[i]);
                        }
                        this.videoPlaybackDelayList[i] = 0;

                        return playback;
                    }
                }

                return this.videoPlaybackList[i];
            }

            /// <summary>
            /// Close, then Dispose, then removal; the sync cache is cleared so the reference is
            /// recomputed from the remaining files.
            /// </summary>
            private void RemovePlayback(int i)
            {
                lock (this.videoPlaybackList)
                {
                    if (this.videoPlaybackList.ContainsKey(i))
                    {
                        this.videoPlaybackList[i].Close();
                        this.videoPlaybackList[i].Dispose();

                        this.videoPlaybackList.Remove(i);

                        this.syncClip = null;
                    }
                }
            }
            #endregion

            #region IGraphPlaybackControl Interface

            /// <summary>
            /// Goes through the PlaybackRate setter, so each open file gets the same rate.
            /// </summary>
            public void SetPlaybackRate(double rate)
            {
                this.PlaybackRate = rate;
            }

            #endregion IGraphPlaybackControl Interface
        }
        #endregion Internal class

        #region WRAPPER
        /// <summary>
        /// Created in the constructor and used by both proxies and the pass-through members.
        /// </summary>
        private readonly DSGraphPlaybackControlWrapper wrapper;
        #endregion WRAPPER

        #region IGraphPlaybackControl Interface
        private IGraphPlaybackControl m_pxIGraphPlaybackControl = null;
        private IGraphVideoMultiWindow m_pxIGraphVideoMultiWindow = null;

        /// <summary>
        ///  Handles a proxy layer for the IGraphPlaybackControl interface on a thread-safe manner.
        /// </summary>
        public IGraphPlaybackControl GraphPlaybackControl
        {
            get
            {
                // Built on first read from ThreadSafeWrapper.Wrapper.Create with the wrapper and
                // this queue, then reused on later reads.
                if (this.m_pxIGraphPlaybackControl == null)
                {
                    this.m_pxIGraphPlaybackControl = ThreadSafeWrapper.Wrapper.Create(typeof(IGraphPlaybackControl), this.wrapper, this) as IGraphPlaybackControl;

                }

                return this.m_pxIGraphPlaybackControl;

            }
        }

        public IGraphVideoMultiWindow GraphVideoMultiWindow
        {
            get
            {
                // Same lazy pattern, requesting an IGraphVideoMultiWindow proxy over the same
                // wrapper.
                if(this.m_pxIGraphVideoMultiWindow == null)
                {
                    this.m_pxIGraphVideoMultiWindow = ThreadSafeWrapper.Wrapper.Create(typeof(IGraphVideoMultiWindow), this.wrapper, this) as IGraphVideoMultiWindow;
                }
                return this.m_pxIGraphVideoMultiWindow;
            }
        }

        /// <summary>
        /// Calls the wrapper directly rather than through the GraphPlaybackControl proxy.
        /// </summary>
        public void Pause()
        {
            this.wrapper.Pause();
        }
        #endregion IGraphPlaybackControl Interface
    }
}
