using System;

namespace TelnoRen.Video.Common
{
    /// <summary>
    /// One track of a VirtualTimeLine: its length, where it sits on the shared line (Offset) and
    /// its chosen sync point. StartFired and StopFired remember that the start or stop was
    /// signalled, so a timer tick inside the signal window does not signal it again; the Passed
    /// methods re-arm them once the moment lies behind. A disabled track is neither started nor
    /// stopped.
    /// </summary>
    public class VirtualTimeLineEntry
    {
        public VirtualTimeLineEntry(int id, TimeSpan duration, TimeSpan offset)
        {
            Id = id;
            Duration = duration;
            Offset = offset;
            Enabled = true;
        }

        public int Id { get; private set; }
        public TimeSpan Duration { get; set; }
        public TimeSpan Offset { get; set; }
        public TimeSpan SyncPosition { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// The shared position at the moment the track was disabled.
        /// </summary>
        public TimeSpan DisabledPosition { get; set; }

        public bool StartFired { get; private set; }
        public bool StopFired { get; private set; }

        public void FireStart(TimeSpan time, Action<int, TimeSpan> handler)
        {
            if (!Enabled) return;
            StartFired = true;
            StopFired = false;
            if (handler != null) handler(Id, time);
        }

        public void FireStop(TimeSpan time, Action<int, TimeSpan> handler)
        {
            if (!Enabled) return;
            StopFired = true;
            StartFired = false;
            if (handler != null) handler(Id, time);
        }

        /// <summary>
        /// A paused track is started again by the next start signal.
        /// </summary>
        public void FirePause(TimeSpan time, Action<int, TimeSpan> handler)
        {
            StartFired = false;
            if (handler != null) handler(Id, time);
        }

        public void PassedStartTime()
        {
            StartFired = false;
        }

        public void PassedStopTime()
        {
            StopFired = false;
        }
    }
}
