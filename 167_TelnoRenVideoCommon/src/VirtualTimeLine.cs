/*
 * Combines several keyed timeline entries, each with its own offset and duration, into one virtual
 * timeline whose Position is advanced by a precision clock. A periodic multimedia timer calls
 * TimerTick. While Playing, TimerTick first lets FireEvents raise per-entry start and stop events
 * a little ahead of time, then adds the clock time elapsed since the last advance, scaled by
 * PlaybackRate, to Position, and stops at Duration. Adding, removing, enabling or re-offsetting
 * entries ends in CalculateLength, which recomputes Duration and the shift that puts the earliest
 * enabled entry at zero. StartSync and StopSync bracket a mode in which per-entry sync points are
 * collected and then turned into offsets that line those points up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Interfaces;
using Timer = Sanford.Multimedia.Timers.Timer;

namespace TelnoRen.Video.Common
{
    public sealed class VirtualTimeLine : IVirtualTimeLine, IDisposable
    {
        public enum StateEnum
        {
            Stopped,
            Paused,
            Playing
        }

        private readonly PrecisionClockSystemClock _clock;
        private readonly Timer _timer;
        /// <summary>
        /// Written by Start, Pause and Stop and read on every timer tick; volatile makes each read
        /// see the most recent write from any thread.
        /// </summary>
        public volatile StateEnum State;
        private TimeSpan _duration;
        private bool _disposed;
        /// <summary>
        /// Set by the first Start after construction or after Stop, and cleared again by Stop.
        /// </summary>
        private TimeSpan _firstStartTime;
        private TimeSpan _lastPauseTime;
        /// <summary>
        /// Clock time at which Position was last advanced; the next tick adds the span since this
        /// value, so it has to move forward with every advance.
        /// </summary>
        private TimeSpan _lastPlayTickTime;
        private TimeSpan _lastStartTime;
        /// <summary>
        /// Scratch accumulators for CalculateLength, reset at the start of each run.
        /// </summary>
        private TimeSpan _maxTimeLineTime;
        private TimeSpan _minTimeLineTime;
        private TimeSpan _position;
        /// <summary>
        /// Smallest Offset among enabled entries, subtracted from every entry's Offset so that the
        /// earliest enabled entry begins at virtual time zero.
        /// </summary>
        private TimeSpan _shiftTimeLineTime;
        /// <summary>
        /// While true, GetPositionForTimeLine reports each entry's SyncPosition instead of a
        /// position derived from Position.
        /// </summary>
        private bool _syncing;

        #region Events

        public event Action<TimeSpan> PositionChanged;
        /// <summary>
        /// Tick, Stopped, Started and Paused begin with empty handlers so they can be raised
        /// without a null check.
        /// </summary>
        public event Action<TimeSpan> Tick = args => { };
        public event Action<TimeSpan> DurationChanged;

        public event Action<int, TimeSpan> TimeLineStart;
        public event Action<int, TimeSpan> TimeLineStop;
        public event Action<int, TimeSpan> TimeLinePause;

        public event Action<bool> Stopped = args => { };
        public event Action Started = () => { };
        public event Action<TimeSpan> Paused = args => { };

        #endregion

        #region Properties

        /// <summary>
        /// Lead window, scaled by PlaybackRate in FireEvents, within which an entry's start or stop
        /// is raised before Position reaches it.
        /// </summary>
        private readonly TimeSpan _timeEventBuffer = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Entries keyed by their Id; AddTimeLine replaces an entry that has the same Id.
        /// </summary>
        private readonly IDictionary<int, VirtualTimeLineEntry> _timeLines = new Dictionary<int, VirtualTimeLineEntry>();

        public IPrecisionClock Clock
        {
            get { return this._clock; }
        }

        /// <summary>
        /// Factor applied to elapsed clock time before it is added to Position: at 0.5, 10 ms of
        /// real time advances Position by 5 ms.
        /// </summary>
        private double _playbackRate = 0.5;
        public double PlaybackRate
        {
            get { return this._playbackRate; }
            set { this._playbackRate = value; }
        }

        public bool Syncing
        {
            get { return _syncing; }
        }

        public TimeSpan Duration
        {
            get { return this._duration; }
            private set
            {
                if (value == this._duration) return;
                // Negative spans are stored as zero before DurationChanged is raised.
                this._duration = value.Clamp(TimeSpan.Zero, TimeSpan.MaxValue);
                if (this.DurationChanged != null)
                    this.DurationChanged(this.Duration);
            }
        }

        public TimeSpan Position
        {
            get { return this._position; }
            set
            {
                if (value == this._position) return;
                // Kept within zero and Duration: with Duration 10 s, setting 12 s stores 10 s and
                // PositionChanged reports 10 s.
                this._position = value.Clamp(TimeSpan.Zero, this.Duration);
                if (this.PositionChanged != null)
                    this.PositionChanged(this.Position);
            }
        }

        #endregion

        #region Public Methods

        public VirtualTimeLine()
        {
            _clock = new PrecisionClockSystemClock();
            if (_clock == null)
                throw new SystemException("SystemClock not available");

            // Periodic 10 ms ticks at 1 ms resolution drive TimerTick; only Start starts the
            // timer, and Pause, Stop and Dispose stop it.
            _timer = new Timer
            {
                Period = 10,
                Mode = Sanford.Multimedia.Timers.TimerMode.Periodic,
                Resolution = 1
            };
            _timer.Tick += TimerTick;
        }

        public void AddTimeLine(VirtualTimeLineEntry virtualTimeLineEntry)
        {
            // Entries may only change while paused or stopped, because Start decides once per run
            // which entries get a start and which get a pause.
            if (State == StateEnum.Playing) throw new Exception("Can not add new timeline while running");

            if (this._timeLines.ContainsKey(virtualTimeLineEntry.Id))
                this._timeLines.Remove(virtualTimeLineEntry.Id);

            this._timeLines.Add(virtualTimeLineEntry.Id, virtualTimeLineEntry);

            // Any change to the set of entries clears every SyncPosition, so a later StartSync
            // seeds all of them again from Position.
            this.ResetSync();

            this.CalculateLength();
        }

        public void RemoveTimeLine(int timeLindeIndex)
        {
            if (State == StateEnum.Playing) throw new Exception("Can not remove timeline while running");
            this._timeLines.Remove(timeLindeIndex);

            this.ResetSync();

            this.CalculateLength();
        }

        void ResetSync()
        {
            foreach (var timeLine in this._timeLines)
            {
                timeLine.Value.SyncPosition = TimeSpan.Zero;
            }
        }

        public void Pause()
        {
            if (this._disposed) return;
            // A second Pause is ignored; pausing from Stopped still moves State to Paused.
            if (State == StateEnum.Paused) return;
            this._timer.Stop();

            // One clock reading is handed to every entry so their pause events carry the same
            // time.
            this._lastPauseTime = this.GetTimeSpanNowTime();
            foreach (var timeLine in this._timeLines)
            {
                timeLine.Value.FirePause(this._lastPauseTime, TimeLinePause);
            }

            State = StateEnum.Paused;
            this.Paused(this.Position);
        }

        private TimeSpan GetTimeSpanNowTime()
        {
            return _clock.GetTimeSpan();
        }

        public void SetDurationOfTimeLine(int timeLineIndex, TimeSpan duration)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine != null)
                timeLine.Duration = duration;

            this.CalculateLength();
        }
        
        public void SetTimeLineEnabled(int timeLineIndex, bool value)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine != null)
            {
                // Enabling goes through Pause and, if playback was running, Start again, so Start
                // re-evaluates which entries are inside their range and fires a start or pause for
                // each.
                if (value)
                {
                    timeLine.Enabled = value;
                    var currentState = this.State == StateEnum.Playing;
                    this.Pause();
                    if (currentState)
                    {
                        this.Start();
                    }
                }
                else
                {
                    // Disabling freezes the entry at the current Position, which the position
                    // getters report for it from then on, and pauses it.
                    var position = this.Position;
                    timeLine.DisabledPosition = position;
                    timeLine.FirePause(0.s(), this.TimeLinePause);
                    timeLine.Enabled = value;
                }
            }

            // Recomputed after the change because only enabled entries count toward Duration and
            // the shift.
            this.CalculateLength();
        }

        public void SetTimeLineEnabled(Dictionary<int, bool> timeLinesEnabled)
        {
            // Pauses once, applies every change, recomputes the length and restarts only if
            // playback was running, instead of pausing per entry; unknown keys are skipped.
            var currentState = this.State == StateEnum.Playing;
            this.Pause();
            foreach (var timeLineEnabled in timeLinesEnabled)
            {
                var timeLine = this.GetTimeLine(timeLineEnabled.Key);
                var position = this.Position;
                if (timeLine != null)
                {
                    if (timeLineEnabled.Value)
                    {
                        timeLine.Enabled = timeLineEnabled.Value;
                    }
                    else
                    {
                        
                        timeLine.DisabledPosition = position;
                        timeLine.FirePause(0.s(), this.TimeLinePause);
                        timeLine.Enabled = timeLineEnabled.Value;
                    }
                }
            }

            this.CalculateLength();

            if (currentState)
            {
                this.Start();
            }
        }

        public bool GetTimeLineEnabled(int timeLineIndex)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            return timeLine != null && timeLine.Enabled;
        }

        public void SetOffsetForTimeLine(int timeLineIndex, TimeSpan offset)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine != null)
                timeLine.Offset = offset;

            this.CalculateLength();
        }

        public void StartSync()
        {
            this.Pause();
            // Min throws InvalidOperationException when no entries are registered; Position is
            // limited to the shortest entry's Duration before it is used as a sync point.
            var minimumDuration = this._timeLines.Values.Min(a => a.Duration);
            if (this.Position > minimumDuration)
            {
                this.Position = minimumDuration;
            }
            foreach (var timeLine in this._timeLines)
            {
                // Only entries without a sync point get one, so points set through
                // SetSyncPositionForTimeLine are kept; a sync point of exactly zero counts as
                // unset.
                if (timeLine.Value.SyncPosition == TimeSpan.Zero)
                {
                    timeLine.Value.SyncPosition = this.Position;
                }
            }
            this._syncing = true;
        }

        public void SetSyncPositionForTimeLine(int timeLineIndex, TimeSpan offset)
        {
            // Pausing first keeps Position from moving while sync points are adjusted.
            this.Pause();
            if (this.GetTimeLine(timeLineIndex) != null)
                this.GetTimeLine(timeLineIndex).SyncPosition = offset;
        }

        public TimeSpan GetSyncPositionForTimeLine(int timeLineIndex)
        {
            if (this.GetTimeLine(timeLineIndex) != null)
                return this.GetTimeLine(timeLineIndex).SyncPosition;

            return TimeSpan.Zero;
        }

        VirtualTimeLineEntry GetTimeLine(int timeLineIndex)
        {
            VirtualTimeLineEntry entry;
            // Null for an unknown index; callers treat that as zero or skip the change.
            if (this._timeLines != null && this._timeLines.TryGetValue(timeLineIndex, out entry))
                return entry;

            return null;
        }

        public void StopSync()
        {
            if (this._disposed) return;
            this.Pause();

            // Example: entries A and B with sync points 4 s and 1 s give maxValue 4 s, so A gets
            // Offset 0 and B gets Offset 3 s; with both enabled the shift is 0, and at Position 4
            // s A sits at 4 s and B at 1 s, their sync points.
            var minValue = TimeSpan.MaxValue;
            var maxValue = TimeSpan.MinValue;
            foreach (var timeLine in this._timeLines)
            {
                minValue = minValue.Min(timeLine.Value.SyncPosition);
                maxValue = maxValue.Max(timeLine.Value.SyncPosition);
            }

            foreach (var timeLine in this._timeLines)
            {
                if (timeLine.Value.SyncPosition == maxValue)
                {
                    timeLine.Value.Offset = TimeSpan.Zero;
                }
                else
                {
                    timeLine.Value.Offset = maxValue - timeLine.Value.SyncPosition;
                }
            }

            this.Position = maxValue;
            this.CalculateLength();
            this._syncing = false;
        }

        public void Start()
        {
            if (this._disposed) return;
            if (State == StateEnum.Playing) return;
            if (Duration == TimeSpan.Zero) return;

            // Playback is scheduled 50 ms ahead of the clock: entries get this later time in their
            // start events, and TimerTick does not move Position until the clock reaches it.
            this._lastStartTime = GetTimeSpanNowTime();
            this._lastStartTime = this._lastStartTime + TimeSpan.FromMilliseconds(50);

            if (this._firstStartTime == TimeSpan.Zero)
            {
                this._firstStartTime = this._lastStartTime;
            }

            // Elapsed time is measured from the scheduled start, so the 50 ms lead is not added to
            // Position.
            this._lastPlayTickTime = this._lastStartTime;
            foreach (var timeLine in this._timeLines)
            {
                // Entries whose range contains Position start at once; the others are paused and
                // are later started by FireEvents when Position comes near their start.
                if (this.IsTimeLineNowPlayable(timeLine.Value))
                    timeLine.Value.FireStart(this._lastStartTime, TimeLineStart);
                else
                    timeLine.Value.FirePause(this._lastStartTime, this.TimeLinePause);
            }
            this._timer.Start();

            State = StateEnum.Playing;
            this.Started();
        }

        public void Stop(bool explicitStop = true)
        {
            if (this._disposed) return;
            if (State == StateEnum.Stopped) return;
            // One clock reading is shared by every entry's stop event.
            var now = this.GetTimeSpanNowTime();
            this._timer.Stop();
            // State is set before the stop events, so handlers see Stopped and a nested Stop call
            // returns early.
            State = StateEnum.Stopped;
            foreach (var timeLine in this._timeLines)
            {
                timeLine.Value.FireStop(now, this.TimeLineStop);
            }
            this.Stopped(explicitStop);

            // Clearing the start times and Position makes the next Start begin from zero.
            this._lastStartTime = TimeSpan.Zero;
            this._firstStartTime = TimeSpan.Zero;
            this._lastPauseTime = TimeSpan.Zero;
            this.Position = TimeSpan.Zero;
        }

        

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public TimeSpan GetDurationOfTimeLine(int timeLineIndex)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine != null)
            {
                return timeLine.Duration;
            }
            return TimeSpan.Zero;
        }

        public TimeSpan GetFullPositionForTimeLine(int id)
        {
            var timeLine = this.GetTimeLine(id);
            var startPosition = this.GetFullStartPositionForTimeLine(id);
            var timeLinePosition = timeLine.Enabled ? this.Position : timeLine.DisabledPosition;
            var stopPosition = this.GetFullStopPositionForTimeLine(id);
            // Example with start 3 s and stop 7 s: Position 2 s yields 3 s, Position 5 s yields 5
            // s for an enabled entry or its DisabledPosition otherwise, and Position 8 s yields 7
            // s.
            if (this.Position > startPosition)
            {
                if (this.Position >= stopPosition)
                {
                    return stopPosition;
                }
                return timeLinePosition;
            }
            return startPosition;
        }

        public TimeSpan GetFullStartPositionForTimeLine(int timeLineIndex)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine != null)
            {
                // Example: Offset 5 s with a shift of 2 s places the entry's start at 3 s on the
                // virtual timeline.
                return timeLine.Offset - this._shiftTimeLineTime;
            }
            return TimeSpan.Zero;
        }

        public TimeSpan GetFullStopPositionForTimeLine(int timeLineIndex)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine != null)
            {
                return this.GetFullStartPositionForTimeLine(timeLineIndex) + timeLine.Duration;
            }
            return TimeSpan.Zero;
        }

        public TimeSpan GetOffsetOfTimeLine(int timeLineIndex)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine != null)
            {
                return timeLine.Offset;
            }
            return TimeSpan.Zero;
        }

        public TimeSpan GetPositionForTimeLine(int timeLineIndex)
        {
            var timeLine = this.GetTimeLine(timeLineIndex);
            if (timeLine == null) return TimeSpan.Zero;

            // During a sync the entry's stored sync point is reported instead.
            if (Syncing)
            {
                return timeLine.SyncPosition;
            }
            var startPosition = this.GetFullStartPositionForTimeLine(timeLineIndex);
            var timeLinePosition = timeLine.Enabled ? this.Position : timeLine.DisabledPosition;
            // Entry-local position: with start 3 s, stop 7 s and Position 5 s the result is 2 s;
            // at Position 8 s it is held at 4 s, the entry's Duration, and before 3 s it is zero.
            if (this.Position >= startPosition)
            {
                var stopPosition = this.GetFullStopPositionForTimeLine(timeLineIndex);
                if (this.Position < stopPosition)
                {
                    return timeLinePosition - startPosition;
                }
                return stopPosition - startPosition;
            }
            if (this.Position < startPosition)
            {
                return TimeSpan.Zero;
            }
            return TimeSpan.Zero;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Releases the clock and timer only when called from Dispose; the flag turns repeated
        /// calls and later Start, Pause, Stop and StopSync calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this._disposed) return;

            if (disposing)
            {
                this._clock.Dispose();
                this._timer.Stop();
                this._timer.Dispose();
            }
            this._disposed = true;
        }

        private void CalculateLength()
        {
            // Example: enabled entries with Offset 2 s, Duration 10 s and Offset 5 s, Duration 4 s
            // give a latest end of 12 s and a smallest offset of 2 s, so the shift is 2 s and
            // Duration is 10 s.
            this._maxTimeLineTime = TimeSpan.MinValue;
            this._minTimeLineTime = TimeSpan.MaxValue;
            foreach (var timeLine in this._timeLines.Values.Where(a=>a.Enabled))
            {
                this._maxTimeLineTime = this._maxTimeLineTime.Max(timeLine.Duration + timeLine.Offset);
                this._minTimeLineTime = this._minTimeLineTime.Min(timeLine.Offset);
            }

            // Both sentinels untouched means no enabled entry, which leaves Duration and the shift
            // at zero.
            if (this._minTimeLineTime != TimeSpan.MaxValue &&
                this._maxTimeLineTime != TimeSpan.MinValue)
            {
                this._shiftTimeLineTime = this._minTimeLineTime;
                this.Duration = this._maxTimeLineTime - this._minTimeLineTime;
            }
            else
            {
                this._shiftTimeLineTime = TimeSpan.Zero;
                this.Duration = TimeSpan.Zero;
            }
            this.Position = this.Position;
        }

        private void FireEvents(TimeSpan now)
        {
            foreach (var timeLine in this._timeLines.Values)
            {
                // Zero-length entries never receive start or stop events from here.
                if (timeLine.Duration == TimeSpan.Zero) continue;
                var startTimeOfTimeLine = this.GetFullStartPositionForTimeLine(timeLine.Id);
                var stopTimeOfTimeLine = this.GetFullStopPositionForTimeLine(timeLine.Id);

                // Distance from Position to the entry's start, scaled by PlaybackRate; positive
                // while the start still lies ahead.
                var timeLineStart =
                    TimeSpan.FromTicks((long)((startTimeOfTimeLine.Ticks - Position.Ticks) * PlaybackRate));
                var timeLineEnd = TimeSpan.FromTicks((long)((stopTimeOfTimeLine.Ticks - Position.Ticks) * PlaybackRate));

                // At the default rate of 0.5 the 100 ms buffer becomes a 50 ms window.
                var timeLineStartBuffer =
                    TimeSpan.FromTicks((long)(this._timeEventBuffer.Ticks * PlaybackRate));
                var eventTime = now + timeLineStartBuffer;
                // Example at rate 0.5 with a start 50 ms ahead of Position: timeLineStart is 25
                // ms, inside the 50 ms window, so the start fires once, stamped with now plus 50
                // ms. Once the start lies more than the window behind, PassedStartTime is called
                // on an entry that had fired.
                if (timeLineStart + timeLineStartBuffer > TimeSpan.Zero &&
                    timeLineStart < timeLineStartBuffer &&
                    !timeLine.StartFired)
                {
                    timeLine.FireStart(eventTime, TimeLineStart);
                }
                else if (timeLineStart + timeLineStartBuffer < TimeSpan.Zero && timeLine.StartFired)
                {
                    timeLine.PassedStartTime();
                }
                
                // The stop uses the same window, but only from zero upward, so an end already
                // behind Position does not get a new stop.
                if (timeLineEnd >= TimeSpan.Zero &&
                    timeLineEnd < timeLineStartBuffer &&
                    !timeLine.StopFired)
                {
                    timeLine.FireStop(eventTime, TimeLineStop);
                }
                else if (timeLineEnd < TimeSpan.Zero && timeLine.StopFired)
                {
                    timeLine.PassedStopTime();
                }
            }
        }

        private bool IsTimeLineNowPlayable(VirtualTimeLineEntry virtualTimeLineEntry)
        {
            var startTimeOfTimeLine = this.GetFullStartPositionForTimeLine(virtualTimeLineEntry.Id);
            var stopTimeOfTimeLine = this.GetFullStopPositionForTimeLine(virtualTimeLineEntry.Id);

            // Half-open range: a Position equal to the stop time is not playable.
            if (Position >= startTimeOfTimeLine && Position < stopTimeOfTimeLine)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region EventHandlers

        private void TimerTick(object sender, EventArgs e)
        {
            var now = GetTimeSpanNowTime();
            if (State == StateEnum.Playing)
            {
                this.FireEvents(now);
                // Nothing advances before the scheduled start time, which holds back the first 50
                // ms after Start.
                if (now >= _lastStartTime)
                {
                    // Example: 10 ms since the last advance at rate 0.5 adds 5 ms.
                    var realtimeAddon = TimeSpan.FromTicks((long)((now.Ticks - _lastPlayTickTime.Ticks) * PlaybackRate));
                    // Reaching Duration ends playback as a non-explicit stop, which resets
                    // Position to zero rather than leaving it at the end; a sum of zero never
                    // counts as the end.
                    if (Position + realtimeAddon != TimeSpan.Zero && Position + realtimeAddon >= Duration)
                    {
                        Stop(explicitStop: false);
                        return;
                    }
                    Position += realtimeAddon;
                    Tick(Position);
                    // Moved only after an advance, so each tick adds exactly the time since the
                    // previous advance.
                    _lastPlayTickTime = now;
                }
            }
        }

        #endregion
    }
}
