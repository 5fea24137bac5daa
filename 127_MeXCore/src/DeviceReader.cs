using System;
using System.Threading;

namespace MeXCore
{
    /// <summary>
    /// Reads frames from a device on a background thread into the session made by createSession.
    /// Each frame read signals the new-frame notifier. When the device has no more frames
    /// (readFrameFromDevice returns null) or fails, a null frame is added, the reader goes back to
    /// Idle and the error is kept in RaisedException and DeviceState.
    /// </summary>
    [Serializable]
    public abstract class DeviceReader
    {
        protected DeviceSettings settings;
        private string name;
        private SessionData session;
        [NonSerialized]
        private Thread readThread;
        [NonSerialized]
        private AutoResetEvent newFrameEvent;
        [NonSerialized]
        private volatile ReaderState state;
        [NonSerialized]
        private DeviceState deviceState;
        [NonSerialized]
        private Exception raisedException;

        protected DeviceReader(string name, DeviceSettings settings)
        {
            this.name = name;
            this.settings = settings;
            state = ReaderState.Idle;
            deviceState = DeviceState.OK;
        }

        public string Name
        {
            get { return name; }
        }

        public DeviceSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public ReaderState State
        {
            get { return state; }
        }

        /// <summary>
        /// OK, or the phase in which the last recording failed.
        /// </summary>
        public DeviceState DeviceState
        {
            get { return deviceState; }
        }

        /// <summary>
        /// The error that ended the last recording, or null.
        /// </summary>
        public Exception RaisedException
        {
            get { return raisedException; }
        }

        /// <summary>
        /// One line for the user: reader name, state, frames recorded and the error, if any.
        /// </summary>
        public string Status
        {
            get
            {
                SessionData s = session;
                string text = name + ": " + state + ", " + (s != null ? s.FramesCount : 0) + " frames";
                if (raisedException != null)
                {
                    text += " (" + deviceState + ": " + raisedException.Message + ")";
                }
                return text;
            }
        }

        public AutoResetEvent getNewFrameNotifier()
        {
            lock (this)
            {
                if (newFrameEvent == null)
                {
                    newFrameEvent = new AutoResetEvent(false);
                }
                return newFrameEvent;
            }
        }

        /// <summary>
        /// New empty session of frames of FrameSize; the next recording fills it.
        /// </summary>
        public SessionData createSession()
        {
            session = new SessionData(name, SessionType.Dynamic, settings.FrameSize.Height, settings.FrameSize.Width);
            return session;
        }

        /// <summary>
        /// Starts recording into the current session (a new one if none was created). Does
        /// nothing while already recording.
        /// </summary>
        public void recordSession()
        {
            lock (this)
            {
                if (state == ReaderState.Record)
                {
                    return;
                }
                if (session == null)
                {
                    createSession();
                }
                getNewFrameNotifier();
                raisedException = null;
                deviceState = DeviceState.OK;
                state = ReaderState.Record;
                readThread = new Thread(new ThreadStart(readInThread));
                readThread.IsBackground = true;
                readThread.Name = name;
                readThread.Start();
            }
        }

        /// <summary>
        /// Stops recording and waits until the reading thread has shut the device down.
        /// </summary>
        public void stopRecording()
        {
            Thread t;
            lock (this)
            {
                state = ReaderState.Idle;
                t = readThread;
            }
            if (t != null && t != Thread.CurrentThread)
            {
                t.Join();
            }
        }

        private void readInThread()
        {
            SessionData s = session;
            try
            {
                init();
            }
            catch (Exception e)
            {
                fail(s, e, DeviceState.InitError);
                return;
            }

            try
            {
                while (state == ReaderState.Record)
                {
                    DateTime timestamp;
                    Frame frame = readFrameFromDevice(out timestamp);
                    s.addFrame(frame, timestamp);
                    if (frame == null)
                    {
                        state = ReaderState.Idle;
                    }
                    newFrameEvent.Set();
                }
            }
            catch (Exception e)
            {
                raisedException = e;
                deviceState = DeviceState.ReadError;
                s.addFrame(null, DateTime.Now);
            }

            try
            {
                shutdown();
            }
            catch (Exception e)
            {
                if (raisedException == null)
                {
                    raisedException = e;
                    deviceState = DeviceState.ShutdownError;
                }
            }
            state = ReaderState.Idle;
            newFrameEvent.Set();
        }

        private void fail(SessionData s, Exception e, DeviceState failedState)
        {
            raisedException = e;
            deviceState = failedState;
            s.addFrame(null, DateTime.Now);
            state = ReaderState.Idle;
            newFrameEvent.Set();
        }

        /// <summary>
        /// Prepares the device before the first read of a recording.
        /// </summary>
        protected virtual void init()
        {
        }

        /// <summary>
        /// Releases the device after the last read of a recording.
        /// </summary>
        protected virtual void shutdown()
        {
        }

        /// <summary>
        /// Reads one frame; null when the device has no more frames.
        /// </summary>
        protected abstract Frame readFrameFromDevice(out DateTime timestamp);
    }
}
