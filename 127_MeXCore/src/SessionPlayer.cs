/*
 * Plays back and records sequences of frames, driving a set of painters either from a stored
 * session or from a live device reader. Replay runs on a background thread that times each frame
 * against a virtual start time, skips frames when it falls behind, and can be paused, reversed,
 * re-timed or stopped from the caller's thread. Recording runs on a background thread that waits
 * for the device's new-frame signal, shows the newest frame and afterwards trims trailing empty
 * frames; an optional modal window lets the user cancel. The state field, the position and the two
 * wait handles are shared by the caller and the worker thread. Serialization keeps the position,
 * session, settings and device, and rebuilds the other state through init().
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Drawing;

namespace MeXCore {

    /// <summary>
    /// Class which play and record sessions
    /// </summary>
    [Serializable] 
    public class SessionPlayer : ISerializable
    {
        /// <summary>
        /// Position of current frame
        /// </summary>
        public int CurrentPosition
        {
            get
            {
                return CP;
            }
            set
            {
                // Out-of-range values, including -1 and any value on an empty or null-less empty
                // session, are ignored and leave the position unchanged.
                if (value >= 0 && value < Session.FramesCount)
                {
                    CP = value;

                    if (centersOfGravity != null)
                    {
                        // Keeps the shared centers-of-gravity tracker, which Painter2D instances
                        // also hold, on the same frame as the player.
                        centersOfGravity.CurrentPosition = value;
                    }
                }
            }
        }

        /// <summary>
        /// Is current position last in the session
        /// </summary>
        public bool IsLast
        {
            get
            {
                return CurrentPosition == Session.FramesCount - 1;
            }
        }

        /// <summary>
        /// Is current position first in the session
        /// </summary>
        public bool IsFirst
        {
            get
            {
                return CurrentPosition == 0;
            }
        }

        /// <summary>
        /// Current frame
        /// </summary>
        public Frame CurrentFrame
        {
            get
            {
                // A position of -1 is the "no frame yet" marker set by the recording constructor,
                // so no frame is fetched for it.
                if (CurrentPosition < 0)
                {
                    return null;
                }
                return Session.getFrame(CurrentPosition);
            }
        }

        /// <summary>
        /// Player settings
        /// </summary>
        public SessionPlayerSettings Settings
        {
            get
            {
                return PlayerSettings;
            }
        }

        /// <summary>
        /// Painters
        /// </summary>
        public List<Painter> Painters
        {
            get
            {
                return painters;
            }
        }

        /// <summary>
        /// Reader of frames 
        /// </summary>
        public DeviceReader Device
        {
            get
            {
                return deviceReader;
            }
            set
            {
                // The worker threads read deviceReader, so swapping it is only allowed while no
                // replay or recording is running.
                if (State == SessionPlayerStates.Idle)
                {
                    deviceReader = value;
                }
                else
                {
                    throw new MxIllegalPlayerStateException("Can't change device while state is " + State);
                }
            }
        }

        /// <summary>
        /// Session
        /// </summary>
        public SessionData Session
        {
            get
            {
                return session;
            }
            set
            {
                session = value;
                // An empty or null session leaves the current position untouched, since 0 would
                // not be a valid index.
                if (session != null && session.FramesCount > 0)
                {
                    CurrentPosition = 0;
                }
            }
        }

        /// <summary> 
        /// Мініціалізація стану
        /// </summary> 
        private void init()
        {
            painters = new List<Painter>();
            state = SessionPlayerStates.Idle;
            // Both events start signalled: replay is not paused, and no replay is in progress to
            // wait for.
            replayThreadPauseEvent = new ManualResetEvent(true);
            replayCompleteEvent = new ManualResetEvent(true);
            PlayerSettings = new SessionPlayerSettings();
        }

        /// <summary>
        /// Current state of the session player
        /// </summary>
        public SessionPlayerStates State
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// Construct session player for session
        /// </summary>
        public SessionPlayer(SessionData s)
            : base()
        {
            init();
            session = s;
            deviceReader = null;
            // Moves to frame 0 so CurrentFrame is usable at once; the session must not be null
            // here because first() reads its frame count.
            first();
        }

        /// <summary>
        /// Construct session player for recording frame from specified reader
        /// </summary>
        /// <param name="driver">reader of frames</param>
        public SessionPlayer(DeviceReader driver)
            : base()
        {
            init();
            deviceReader = driver;
            session = null;
            // -1 marks that there is no frame until recording has produced one.
            CP = -1;
        }

        protected SessionPlayer(SerializationInfo info, StreamingContext context)
            : base()
        {
            // init() recreates the non-serialized painters, events and state, and its default
            // settings are then replaced by the stored ones; the keys must match those written in
            // GetObjectData.
            init();
            CP = info.GetInt32("CurrentPosition");
            session = (SessionData)info.GetValue("Session", typeof(SessionData));
            PlayerSettings = (SessionPlayerSettings)info.GetValue("Settings", typeof(SessionPlayerSettings));
            deviceReader = (DeviceReader)info.GetValue("Device", typeof(DeviceReader));
        }

        /// <summary>
        /// Set current position to the first frame
        /// </summary>
        /// <returns>current frame</returns>
        public Frame first() 
        {
            CurrentPosition = (Session.FramesCount > 0) ? 0 : -1;
            return CurrentFrame;
        }

        /// <summary>
        /// Set current position to the last frame
        /// </summary>
        /// <returns>last frame</returns>
        public Frame last() 
        {
            CurrentPosition = Session.FramesCount - 1;
            return CurrentFrame;
        }

        /// <summary>
        /// Set current position to the next frame
        /// </summary>
        /// <returns>next frame or null if current frame is last</returns>
        public Frame next() 
        {
            // The pre-increment goes through the CurrentPosition setter, so the tracker follows
            // the move before the frame is fetched.
            return (CurrentPosition < Session.FramesCount - 1) 
                ? Session.getFrame(++CurrentPosition) : null;
        }

        /// <summary>
        /// Set current position to the previous frame
        /// </summary>
        /// <returns>previous frame or null if current frame is first</returns>
        public Frame previous() 
        {
            return (CurrentPosition > 0) 
                ? Session.getFrame(--CurrentPosition) : null;
        }

        /// <summary>
        /// Add painter
        /// </summary>
        /// <param name="p">painter</param>
        public void addPainter(Painter p) {
            // Duplicates are ignored so a painter is not initialised and drawn twice per frame.
            if (!painters.Contains(p)) {
                painters.Add(p);
            }
        }
            
        /// <summary>
        /// Replay session
        /// </summary>
        public void replay()
        {
            // Callers waiting on the replay notifier now block until the worker thread signals
            // completion.
            replayCompleteEvent.Reset();
            if (Session.FramesCount == 0) {
                return;
            }

            // From Idle a new thread starts at the first frame; from PausedReplay the existing
            // thread, blocked on the pause event, is released instead.
            if (State == SessionPlayerStates.Idle) 
            {
                workerThread = new Thread(new ThreadStart(replayInThread));
                workerThread.Priority = ThreadPriority.BelowNormal;
                workerThread.IsBackground = true;
                first();
                workerThread.Start();
            } else if (State == SessionPlayerStates.PausedReplay) {
                // Shifts the virtual start time so the time spent paused is not counted as
                // elapsed; otherwise the timer would believe it is far behind and skip frames to
                // catch up.
                calcPlayStartTime();
                replayThreadPauseEvent.Set();
            }
            state = SessionPlayerStates.Replay;
        }

        private void replayInThread() {
            // Each Painter2D gets its own tracker built from its preferences; the field keeps the
            // last one, which is the one the position setter updates.
            centersOfGravity = null;
            foreach (Painter p in painters) {
                p.init();
                if (p is Painter2D) {
                    DrawPreferences2D prefs = ((Painter2D)p).DrawPrefs;
                    centersOfGravity = new CentersOfGravity(Session, prefs.GravityHistoryLength, prefs.SplitByHeight, prefs.SplitByWidth);
                    ((Painter2D)p).centers = centersOfGravity;
                }
            }
                
            startPlayTime = DateTime.Now;
            try {
                do {
                    // Blocks here while paused; the manual-reset event stays open during normal
                    // replay so this costs nothing per frame.
                    replayThreadPauseEvent.WaitOne();
                    int msToSleep;
                    do { 
                        // Negative means replay is behind schedule; the inner loop drops frames
                        // until the current one is due or the edge is reached, so playback keeps
                        // real time on a slow painter.
                        msToSleep = getMsToSleep();
                        if (msToSleep < 0 && !IsOnReplayEdge()) {
                            nextForReplay();
                        }
                    }
                    while (msToSleep < 0 && !IsOnReplayEdge());
                    if (msToSleep > 0) {
                        Thread.Sleep(msToSleep);
                    }
                    drawCurrentFrame();
                }
                while (nextForReplay() != null);
            } catch (ThreadInterruptedException) {
            }
            // Reached both at normal end and after stopReplaying or Dispose interrupts a wait or
            // sleep.
            replayCompleteEvent.Set();
            state = SessionPlayerStates.Idle;
        }

        private bool IsOnReplayEdge() {
            // Replay is at its edge on the first frame when going backward or on the last frame
            // when going forward.
            return (IsFirst && !Settings.ReplayForward) || (IsLast && Settings.ReplayForward);
        }

        private Frame nextForReplay() {
            if (Settings.ReplayForward) {
                return next();
            } 
            return previous();
        }

        private int getMsToSleep() {
            TimeSpan passed = DateTime.Now - startPlayTime;
            if (Settings.ReplayForward) {
                DateTime startTime = Session.getTimestamp(0);
                if (Settings.UseFixedTime) {
                    // Fixed timing schedules frame n at n × ReplayDelay ms after start; with
                    // position 5, delay 100 and 320 ms passed it returns 500 − 320 = 180 ms to
                    // sleep.
                    return (CurrentPosition * Settings.ReplayDelay) 
                        - (passed.Minutes*60 + passed.Seconds)*1000 - passed.Milliseconds;
                } else {
                    // Recorded timing waits until the elapsed replay time equals the frame's
                    // offset from the session's first timestamp.
                    TimeSpan timeToWait = Session.getTimestamp(CurrentPosition) - startTime - (DateTime.Now - startPlayTime);
                    return (int)timeToWait.TotalMilliseconds;
                }
            } else {
                DateTime endTime = Session.getTimestamp(Session.FramesCount - 1);
                if (Settings.UseFixedTime) {
                    // Backward replay counts from the last frame, so in a 10-frame session
                    // position 7 is the 2nd step and is due at 2 × ReplayDelay.
                    return ((Session.FramesCount - CurrentPosition - 1) * Settings.ReplayDelay) 
                        - (passed.Minutes*60 + passed.Seconds)*1000 - passed.Milliseconds;
                } else {
                    // Backward recorded timing uses the distance from the last frame's timestamp
                    // to the current one.
                    TimeSpan timeToWait = endTime - Session.getTimestamp(CurrentPosition) - (DateTime.Now - startPlayTime);
                    return (int)timeToWait.TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Change replay delay time
        /// </summary>
        /// <param name="newDelay">new delay which is introduced between frames (milliseconds)</param>
        public void changeReplayDelay(int newDelay) {
            if (newDelay < 0) { 
                throw new ArgumentOutOfRangeException("Negative replay speed is not allowed");
            }
            Settings.ReplayDelay = newDelay;
            
            // Recomputing the start time keeps the current frame in place under the new delay
            // instead of jumping or stalling.
            calcPlayStartTime();
        }

        /// <summary>
        /// Revert direction of replay
        /// </summary>
        public void revertReplayDirection() { 
            Settings.ReplayForward = !Settings.ReplayForward;

            // The schedule is measured from the opposite end after a reversal, so the start time
            // must be rebuilt from the current position.
            calcPlayStartTime();
        }

        /// <summary>
        /// Sets startPlayTime so that "now" corresponds to the current frame under the active
        /// direction and timing mode; getMsToSleep then measures from it.
        /// </summary>
        private void calcPlayStartTime() {
            DateTime now = DateTime.Now;
            if (Settings.ReplayForward) {
                if (Settings.UseFixedTime) {
                    // A TimeSpan tick is 100 ns, so 10000 ticks are 1 ms; position 5 with delay
                    // 100 moves the start back 5,000,000 ticks, i.e. 500 ms.
                    startPlayTime = now.Subtract(new TimeSpan(CurrentPosition*Settings.ReplayDelay*10000));
                } else {
                    TimeSpan passed = Session.getTimestamp(CurrentPosition) - Session.getTimestamp(0);
                    startPlayTime = now.Subtract(passed);
                }
            } else {
                if (Settings.UseFixedTime) {
                    startPlayTime = now.Subtract(new TimeSpan((Session.FramesCount - CurrentPosition - 1)*Settings.ReplayDelay*10000));
                } else {
                    // Backward mode measures the offset from the last frame's timestamp down to
                    // the current one.
                    TimeSpan passed = Session.getTimestamp(Session.FramesCount - 1) - Session.getTimestamp(CurrentPosition);
                    startPlayTime = now.Subtract(passed);
                }
            }
        }

        /// <summary>
        /// Explicitly draw current frame
        /// </summary>
        public void drawCurrentFrame() {
            if (CurrentPosition >= 0) {
                // The filtered frame is a new copy, so painters never see the session's frame
                // altered.
                Frame frame = Settings.NoiseFilter ? filterNoise(CurrentFrame) : CurrentFrame;
                foreach (Painter p in painters) { 
                    if (p.IsActive) { 
                        // In dynamic sessions the pressure ratio is drawn only on the first frame;
                        // painters of dimension 2 or more are expected to carry DrawPreferences2D.
                        if (Session.Type == SessionType.Dynamic && p.Dimension >= 2) {
                            ((DrawPreferences2D)p.DrawPrefs).DrawPressureRatio = CurrentPosition == 0 ? true : false;
                        }
                        p.draw(frame);
                    }
                }
            }
        }

        private delegate void CloseRecordInfoFormFunction();
        
        
        private delegate void SetStatusTextFunction(string text);

        /// <summary>
        /// Builds the small modal window shown during recording; its Cancel button is the only way
        /// the user can close it.
        /// </summary>
        private Form createRecordInfoForm() { 
            Form f = new Form();
            f.Text = "Recording...";
            f.DialogResult = DialogResult.OK;
            f.MinimizeBox = false;
            f.MaximizeBox = false;
            f.ControlBox = false;
            f.Size = new Size(200, 100);
            Button cancelButton = new Button();
            cancelRecording = false;
            cancelButton.Text = "Cancel";
            cancelButton.Click += delegate(object o, EventArgs e) 
                { 
                    // Setting DialogResult on the modal form closes it; Session is cleared and the
                    // flag set so record() returns null and the closing handler lets the window
                    // go.
                    f.DialogResult = DialogResult.Cancel;
                    // Runs on the UI thread and joins the recording thread; the worker only posts
                    // to the form with BeginInvoke, which does not wait, so the join can finish.
                    stopRecording();
                    Session = null;
                    cancelRecording = true;
                };
            f.Controls.Add(cancelButton);
            cancelButton.Location = new Point(60, 20);
            f.FormClosing += delegate(object o, FormClosingEventArgs e)
                { 
                    // Blocks any close, such as Alt+F4, that neither comes from Cancel nor carries
                    // an OK result.
                    if (!cancelRecording && f.DialogResult != DialogResult.OK) { 
                        e.Cancel = true;
                    }
                };
            // Reading Handle creates the window handle now, so the worker thread can call
            // BeginInvoke on the form before ShowDialog has run.
            IntPtr h = f.Handle;
            return f;
        }

        private void closeRecordInfoForm() { 
            // Runs on the UI thread via BeginInvoke; an existing result is left in place, and
            // setting OK ends the modal dialog.
            if (recordInfoForm.DialogResult == DialogResult.None) {
                recordInfoForm.DialogResult = DialogResult.OK;
            }
        }

        private void setDeviceStatus(string status) {
            // A null status is shown as a single space.
            recordInfoForm.Text = (status != null) ? status : " ";
        }
            
        /// <summary>
        /// Start recording from device
        /// </summary>
        public SessionData record() { 
            centersOfGravity = null;
            if (deviceReader == null) {
                throw new Exception("Device is not defined!");
            }
            // The device creates the session it fills; the worker thread reads its newest frame
            // after each notification.
            session = deviceReader.createSession();
            workerThread = new Thread(new ThreadStart(recordInThread));
            workerThread.Priority = ThreadPriority.Normal;
            workerThread.IsBackground = true;
            if (CoreSettings.RecordingCancelWindow) { 
                recordInfoForm = createRecordInfoForm();
                closeRecordInfoFormFunction = new CloseRecordInfoFormFunction(closeRecordInfoForm);
                setStatusTextFunction = new SetStatusTextFunction(setDeviceStatus);
            }
            // The device is started before the worker thread, which then waits on the device's
            // new-frame event.
            deviceReader.recordSession();
            workerThread.Start();
            SessionData result = session; 
            if (CoreSettings.RecordingCancelWindow) {
                // Blocks until the worker closes the window with OK or the user cancels; any other
                // result discards the session for the caller.
                if (recordInfoForm.ShowDialog() != DialogResult.OK) { 
                    result = null;
                }
                recordInfoForm.Dispose();
            }
            // Without the cancel window this returns at once while recording continues in the
            // background until stopRecording is called.
            return result;
        }

        private void recordInThread() {
            AutoResetEvent newFrameEvent = deviceReader.getNewFrameNotifier();
            
            // The state is set on the worker thread, so stopRecording only takes effect once this
            // line has run.
            state = SessionPlayerStates.Record;
            foreach (Painter p in painters) {
                p.init();
            }
            try {
                while (state == SessionPlayerStates.Record) {
                    newFrameEvent.WaitOne();
                    // The device leaving its Record state ends recording without an interrupt.
                    if (deviceReader.State != ReaderState.Record) {
                        state = SessionPlayerStates.Idle;
                        break;
                    }
                    // Always jumps to the newest frame, so frames that arrive between
                    // notifications are skipped on screen but stay in the session.
                    last();
                    if (CurrentFrame == null) {
                        state = SessionPlayerStates.Idle;
                    } else {
                        if (CoreSettings.RecordingCancelWindow) {
                            recordInfoForm.BeginInvoke(setStatusTextFunction, deviceReader.Status);
                        }
                        drawCurrentFrame();
                    }
                }
            } catch (ThreadInterruptedException) {
            }
            // Reached on normal end and after stopRecording interrupts the wait, so the device is
            // stopped in both cases.
            deviceReader.stopRecording();
            if (Session.FramesCount != 0) { 
                last();
                // Trailing entries whose frame is null are deleted one by one until a real frame
                // or an empty session remains.
                while (Session.FramesCount > 0 && CurrentFrame == null) {
                    Session.deleteFrame(Session.FramesCount-1);
                    if (Session.FramesCount > 0) { 
                        last();
                    }
                }
            }
            if (Session.FramesCount == 0) { 
                // An empty recording leaves no session, so the caller gets null from getSession().
                Session = null;
            }

            if (CoreSettings.RecordingCancelWindow) {
                // Closing goes through the UI thread because the form belongs to it.
                recordInfoForm.BeginInvoke(closeRecordInfoFormFunction);
            }
        }

        /// <summary>
        /// Stop recording from device
        /// </summary>
        public void stopRecording() { 
            if (state == SessionPlayerStates.PausedRecording || state == SessionPlayerStates.Record)
            {
                workerThread.Interrupt();
                // Waits for the worker's cleanup, which stops the device and trims the session,
                // before returning.
                workerThread.Join();
                state = SessionPlayerStates.Idle;
            }
        }

        /// <summary>
        /// Pause replaying
        /// </summary>
        public void pauseReplaying() {
            if (State == SessionPlayerStates.Replay) { 
                replayThreadPauseEvent.Reset();
                state = SessionPlayerStates.PausedReplay;
            }
            
        }

        /// <summary>
        /// Stop replaying
        /// </summary>
        public void stopReplaying() { 
            if (State == SessionPlayerStates.Replay || State == SessionPlayerStates.PausedReplay) 
            { 
                // Releases the pause event so the worker is not left blocked on it after the
                // interrupt.
                if (State == SessionPlayerStates.PausedReplay) { 
                    replayThreadPauseEvent.Set();
                }
                workerThread.Interrupt();
                // Set here without waiting for the worker, which also sets Idle and the completion
                // event when it exits.
                state = SessionPlayerStates.Idle;
                first();
            }
        }
        /// <summary>
        /// Call when paintboxex are not neseccary any more. 
        /// </summary>
        public void Dispose()
        {
            // The thread is interrupted and joined before painters are disposed, so no frame is
            // drawn into a disposed painter.
            if (workerThread != null) { 
                workerThread.Interrupt();
                workerThread.Join();
            }
            foreach (Painter p in painters) {
                p.Dispose();
            }
            state = SessionPlayerStates.Idle;
        }

        /// <summary>
        /// Return notifier, signalling that frame replay is complete
        /// </summary>
        public ManualResetEvent getReplayNotifier() {
            // Signalled while no replay runs and reset from the start of replay() until the replay
            // thread ends.
            return replayCompleteEvent;
        }

        /// <summary>
        /// Get replayed or recorded session
        /// </summary>
        public SessionData getSession() { 
            return session;
        }

        /// <summary>
        /// get painter with focus
        /// </summary>
        public Painter getActivePainter() { 
            foreach (Painter p in painters) { 
                // Returns the first painter whose control or one of its children holds input
                // focus, or null if none does.
                if (p.getControl().ContainsFocus) { 
                    return p;
                }
            }
            return null;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys are read back by the protected serialization constructor; painters,
            // thread, form and events are rebuilt there rather than stored.
            info.AddValue("CurrentPosition", CP);
            info.AddValue("Device", Device, typeof(DeviceReader));
            info.AddValue("Settings", Settings, typeof(SessionPlayerSettings));
            info.AddValue("Session", Session, typeof(SessionData));
        }

        public int FrameWidth
        {
            get
            {
                // A connected device's configured frame size takes precedence over the session's
                // own dimensions.
                if (Device != null)
                {
                    return Device.Settings.FrameSize.Width;
                }
                else
                {
                    return session.getFramesWidth();
                }
            }
        }

        public int FrameHeight
        {
            get
            {
                if (Device != null)
                {
                    return Device.Settings.FrameSize.Height;
                }
                else
                {
                    return session.getFramesHeight();
                }
            }
        }

        /// <summary>
        /// Current frame index; -1 means no frame, and it is written only through checked paths
        /// except in the constructors.
        /// </summary>
        private int CP;
        /// <summary>
        /// Shared with Painter2D instances; null outside replay until replay or recording resets
        /// it.
        /// </summary>
        private CentersOfGravity centersOfGravity;
        private SessionPlayerSettings PlayerSettings;
        [NonSerialized]
        private List<Painter> painters; // painters
        DeviceReader deviceReader;
        SessionData session; // current session
        [NonSerialized]
        Thread workerThread; // thread for replaying or recording session
        [NonSerialized]
        Form recordInfoForm;
        [NonSerialized]
        ManualResetEvent replayThreadPauseEvent; // event allowing not to reset signal when pause replay
        [NonSerialized]
        ManualResetEvent replayCompleteEvent;
        [NonSerialized]
        SessionPlayerStates state;
        /// <summary>
        /// Virtual moment at which the first scheduled frame was due; moved by calcPlayStartTime
        /// when timing or direction changes.
        /// </summary>
        DateTime startPlayTime;
        /// <summary>
        /// True only after the user pressed Cancel; lets the closing handler allow the window to
        /// close.
        /// </summary>
        bool cancelRecording;
        CloseRecordInfoFormFunction closeRecordInfoFormFunction;
        SetStatusTextFunction setStatusTextFunction;

        /// <summary>
        /// Keeps only the areas around strong readings: cells at or above NoiseThreshold mark
        /// themselves and a square of radius NoiseNeighbour, clipped to the frame, and only marked
        /// cells get their original values copied.
        /// </summary>
        private Frame filterNoise(Frame frm) {
            Frame res = new Frame(frm.Height, frm.Width);
            for (int i = 0; i < frm.Height; i++) { 
                for (int j = 0; j < frm.Width; j++) { 
                    if (frm.getData(i, j) >= Settings.NoiseThreshold) { 
                        // 1 is used as a mask marker in the new frame; with threshold 10 and
                        // radius 1, a value 15 at (2,2) marks rows and columns 1 to 3.
                        res.setData(i, j, 1);
                        for (int ii = Math.Max(0, i-Settings.NoiseNeighbour); ii <= Math.Min(frm.Height-1, i+Settings.NoiseNeighbour); ii++) { 
                            for (int jj = Math.Max(0,j-Settings.NoiseNeighbour); jj <= Math.Min(frm.Width-1, j+Settings.NoiseNeighbour); jj++) { 
                                res.setData(ii, jj, 1);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < frm.Height; i++) { 
                for (int j = 0; j < frm.Width; j++) { 
                    // Cells never marked keep the new frame's own value, so isolated weak readings
                    // are dropped.
                    if (res.getData(i,j) == 1) { 
                        res.setData(i,j, frm.getData(i,j));
                    }
                }
            }
            return res;
        }

        public void suspendRedrawIdle() { 
            foreach (Painter p in painters) { 
                // Forwards to every painter, whether active or not.
                p.suspendRedrawIdle();
            }
        }

        public void resumeRedrawIdle() { 
            foreach (Painter p in painters) { 
                p.resumeRedrawIdle();
            }
        }
    }
}
