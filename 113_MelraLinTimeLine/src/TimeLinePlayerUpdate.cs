/*
 * Value snapshot of one player tick, holding the player state, the time line's own position, the
 * root's position and bounds, and the playback rate, handed to ITimeLineStateObserver.Process.
 * Equality and hashing cover all six values, so two updates match only when every member matches.
 */
namespace MelraLin.TimeLine
{
    using System;

    public struct TimeLinePlayerUpdate : IEquatable<TimeLinePlayerUpdate>
    {
        private readonly TimeLinePlayerState _state;

        private readonly TimeSpan _timeLineSelfPos;

        private readonly TimeSpan _timeLineRootPos;

        private readonly TimeSpan _timeLineRootStart;

        private readonly TimeSpan _timeLineRootEnd;

        /// <summary>
        /// Rate is the only writable member; TimeLineStateObserver multiplies NotifyBeforeTime by
        /// it, so a rate of 0.5 halves the notice span.
        /// </summary>
        public double Rate;

        public TimeLinePlayerState State { get { return this._state; } }

        public TimeSpan TimeLineSelfPos { get { return this._timeLineSelfPos; } }

        public TimeSpan TimeLineRootPos { get { return this._timeLineRootPos; } }

        public TimeSpan TimeLineRootStart { get { return this._timeLineRootStart; } }

        public TimeSpan TimeLineRootEnd { get { return this._timeLineRootEnd; } }

        public TimeLinePlayerUpdate(TimeLinePlayerState state, TimeSpan timeLineSelfPos, TimeSpan timeLineRootPos, TimeSpan timeLineRootStart, TimeSpan timeLineRootEnd, double rate)
        {
            this._state = state;
            this._timeLineSelfPos = timeLineSelfPos;
            this._timeLineRootPos = timeLineRootPos;
            this._timeLineRootStart = timeLineRootStart;
            this._timeLineRootEnd = timeLineRootEnd;
            Rate = rate;
        }

        /// <summary>
        /// Compares Rate with double.Equals, so two NaN rates count as equal, unlike the ==
        /// operator on doubles.
        /// </summary>
        public bool Equals(TimeLinePlayerUpdate other)
        {
            return this.Rate.Equals(other.Rate) && this.State == other.State && this.TimeLineSelfPos.Equals(other.TimeLineSelfPos) && this.TimeLineRootPos.Equals(other.TimeLineRootPos) && this.TimeLineRootStart.Equals(other.TimeLineRootStart) && this.TimeLineRootEnd.Equals(other.TimeLineRootEnd);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // The pattern match also rejects boxed values of other types, returning false rather
            // than throwing.
            return obj is TimeLinePlayerUpdate other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Folds each member into the hash by multiplying the running value by 397 and XORing
            // in the next; unchecked lets the multiplication wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = this.Rate.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)this.State;
                hashCode = (hashCode * 397) ^ this.TimeLineSelfPos.GetHashCode();
                hashCode = (hashCode * 397) ^ this.TimeLineRootPos.GetHashCode();
                hashCode = (hashCode * 397) ^ this.TimeLineRootStart.GetHashCode();
                hashCode = (hashCode * 397) ^ this.TimeLineRootEnd.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(TimeLinePlayerUpdate left, TimeLinePlayerUpdate right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TimeLinePlayerUpdate left, TimeLinePlayerUpdate right)
        {
            return !left.Equals(right);
        }
    }
}
