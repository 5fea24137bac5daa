/*
 * Holds the progress flags of one capture: whether capture is running, whether the video, force
 * plate and launch monitor parts are done, whether it is finished, and a video progress value.
 * Every getter and setter takes the same lock object, and each event is raised while that lock is
 * still held, so listeners run inside it; because Monitor locks are re-entrant, a listener on the
 * raising thread can read the properties again without blocking. StateChanged fires only when a
 * flag actually flips, while VideoProgressChanged fires on every progress write. SilentReset
 * clears the flags without notifying anyone, and Reset clears them and then raises StateChanged
 * once.
 */
using System;
using TelnoRen.Common;
namespace TelnoRen.Model.State
{
    public class CaptureState
    {
        private readonly object _syncRoot = new object();

        private bool _isCapturing;
        private bool _videoDone;
        private bool _forcePlateDone;
        private bool _launchMonitorDone;
        private bool _isFinished;
        private double _videoProgress;

        public event Action StateChanged;
        public event Action<double> VideoProgressChanged;

        /// <summary>
        /// Callers that lock on this object can read several flags together without a setter on
        /// another thread changing one in between.
        /// </summary>
        public object SyncRoot { get { return _syncRoot; } }
        public double VideoProgress
        {
            get { lock (SyncRoot) return _videoProgress; }
            // No equality check here, so writing 0.5 twice raises VideoProgressChanged twice.
            set
            {
                lock (SyncRoot)
                {
                    _videoProgress = value;
                    if (VideoProgressChanged != null)
                        VideoProgressChanged(value);
                }
            }
        }

        public bool VideoDone
        {
            get
            {
                lock (SyncRoot) return _videoDone;
            }
            set
            {
                lock (SyncRoot)
                {
                    // Setting a flag to the value it already has raises nothing, so setting true
                    // twice gives one StateChanged.
                    if (value != _videoDone)
                    {
                        _videoDone = value;
                        if (StateChanged != null)
                            StateChanged();
                    }
                }
            }
        }

        public bool ForcePlateDone
        {
            get
            {
                lock (SyncRoot) return _forcePlateDone;
            }
            set
            {
                lock (SyncRoot)
                {
                    if (value != _forcePlateDone)
                    {
                        _forcePlateDone = value;
                        if (StateChanged != null)
                            StateChanged();
                    }
                }
            }
        }

        public bool LaunchMonitorDone
        {
            get
            {
                lock (SyncRoot) return _launchMonitorDone;
            }
            set
            {
                lock (SyncRoot)
                {
                    if (value != _launchMonitorDone)
                    {
                        _launchMonitorDone = value;
                        if (StateChanged != null)
                            StateChanged();
                    }
                }
            }
        }
        
        public bool IsCapturing
        {
            get
            {
                lock (SyncRoot)
                    return _isCapturing;
            }
            set
            {
                lock (SyncRoot)
                {
                    if (value != _isCapturing)
                    {
                        _isCapturing = value;
                        if (StateChanged != null)
                            StateChanged();
                    }
                }
            }
        }
        public bool IsFinished
        {
            get
            {
                lock (SyncRoot)
                    return _isFinished;
            }
            set
            {
                lock (SyncRoot)
                {
                    if (value != _isFinished)
                    {
                        _isFinished = value;
                        if (StateChanged != null)
                            StateChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Only the five flags are cleared; VideoProgress keeps its last value, and no event is
        /// raised, so listeners keep their old view until something else notifies them.
        /// </summary>
        public void SilentReset()
        {
            lock (SyncRoot)
            {
                _isCapturing = false;
                _forcePlateDone = false;
                _launchMonitorDone = false;
                _videoDone = false;
                _isFinished = false;
            }
        }

        /// <summary>
        /// Reset takes the lock and then calls SilentReset, which takes it again; re-entrancy
        /// allows this. StateChanged is raised once even if every flag was already false.
        /// </summary>
        public void Reset()
        {
            lock (SyncRoot)
            {
                SilentReset();
                if (StateChanged != null)
                    StateChanged();
            }
        }
    }
}
