/*
 * A mutable value type for a span between two TimeSpan offsets that keeps start, end and duration
 * in step, with operations to clamp it to a boundary, shift it and test a time against it. Setting
 * Start or End recomputes Duration, while setting Duration moves End and keeps Start. It also
 * implements NHibernate's IUserType, storing an interval in one string column as "startMs,endMs";
 * these members act on their arguments, not on the instance they are called on.
 */
using System;
using System.Data;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace TelnoRen.Common
{
    public struct TimeInterval : IEquatable<TimeInterval>, IUserType
    {
        /// <summary>
        /// After the constructor and each setter, _duration equals _endTime minus _startTime;
        /// default(TimeInterval) is all zero and also satisfies this.
        /// </summary>
        private TimeSpan _startTime;
        private TimeSpan _endTime;
        private TimeSpan _duration;

        /// <summary>
        /// Start and end are not ordered here, so start 5 s and end 3 s give a duration of -2 s.
        /// </summary>
        public TimeInterval(TimeSpan startTime, TimeSpan endTime)
        {
            _startTime = startTime;
            _endTime = endTime;
            _duration = endTime - startTime;
        }

        public static TimeInterval FromStartDuration(TimeSpan startTime, TimeSpan duration)
        {
            return new TimeInterval(startTime, startTime+duration);
        }

        public TimeSpan Start
        {
            get
            {
                return _startTime;
            }

            // End stays fixed, so Duration changes: 2 s to 10 s with Start set to 4 s lasts 6 s.
            set
            {
                _startTime = value;
                _duration = _endTime - _startTime;
            }
        }

        public TimeSpan End
        {
            get
            {
                return _endTime;
            }

            set
            {
                _endTime = value;
                _duration = _endTime - _startTime;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }

            // Start stays fixed and End follows: start 2 s with Duration 3 s gives End 5 s.
            set
            {
                _duration = value;
                _endTime = _startTime + _duration;
            }
        }

        /// <summary>
        /// Pulls both ends inside the boundary; with boundary 0 to 10 s, an interval 12 s to 15 s
        /// becomes 10 s to 10 s, and -5 s to -2 s becomes 0 to 0.
        /// </summary>
        public void Clamp(TimeInterval boundary)
        {

            if (Start < boundary.Start)
                Start = boundary.Start;
            if (Start > boundary.End)
                Start = boundary.End;

            if (End > boundary.End)
                End = boundary.End;
            if (End < boundary.Start)
                End = boundary.Start;

            // An inverted interval collapses to zero length at its clamped Start.
            if (End < Start)
                End = Start;

            if (Start > End)
                Start = End;
        }

        /// <summary>
        /// Each setter recomputes the duration, so it is only right again after both steps: 2 s to
        /// 5 s slid by 1 s passes through 3 s to 5 s before ending at 3 s to 6 s.
        /// </summary>
        public void Slide(TimeSpan toSlide)
        {
            Start += toSlide;
            End += toSlide;
        }

        public override string ToString()
        {
            return string.Format("From ({0}) to ({1}) lasting {2}ms.",Start,End,Duration.TotalMilliseconds);
        }


        public static bool operator !=(TimeInterval timeInterval1, TimeInterval timeInterval2)
        {
            return !(timeInterval1.Equals(timeInterval2));
        }

        public static bool operator ==(TimeInterval timeInterval1, TimeInterval timeInterval2)
        {
            if (ReferenceEquals(timeInterval1, timeInterval2))
                return true;
            if (ReferenceEquals(timeInterval1, null) || ReferenceEquals(timeInterval2, null))
                return false;

            return timeInterval1.Equals(timeInterval2);
        }

        /// <summary>
        /// Each field comparison resolves to the two-argument Equals below, which ends in TimeSpan
        /// equality.
        /// </summary>
        public bool Equals(TimeInterval timeInterval)
        {
            if (ReferenceEquals(timeInterval, null))
                return false;
            if (!Equals(_startTime, timeInterval._startTime))
                return false;
            if (!Equals(_endTime, timeInterval._endTime))
                return false;
            if (!Equals(_duration, timeInterval._duration))
                return false;
            return true;
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is TimeInterval))
                return false;

            return Equals((TimeInterval)obj);
        }

        /// <summary>
        /// Uses the same three fields as Equals, so equal intervals give equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = _startTime.GetHashCode();
            hashCode = 29 * hashCode + _endTime.GetHashCode();
            hashCode = 29 * hashCode + _duration.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Inclusive at both ends; for 2 s to 5 s, Spans(5 s) is true.
        /// </summary>
        public bool Spans(TimeSpan time)
        {
            return time >= Start && time <= End;
        }

        /// <summary>
        /// True when the interval starts after the given time: for 2 s to 5 s, After(1 s) is true
        /// and Before(6 s) is true.
        /// </summary>
        public bool After(TimeSpan time)
        {
            return time < Start;
        }

        public bool Before(TimeSpan time)
        {
            return End < time;
        }

        #region NHibernate support

        public bool Equals(object x, object y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;
            return x.Equals(y);
        }

        public int GetHashCode(object x)
        {
            return x.GetHashCode();
        }

        /// <summary>
        /// Expects exactly one column holding "startMs,endMs"; "1500,4000" reads back as 1.5 s to 4
        /// s. A database null or a column count other than one gives null, and text that does not
        /// split into two parts gives a zero interval.
        /// </summary>
        public object NullSafeGet(System.Data.Common.DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner)
        {
            if (names.Length != 1)
                return null;

            var ordinal = rs.GetOrdinal(names[0]);

            if (rs.IsDBNull(ordinal))
                return null;

            var reader = rs.GetString(ordinal);

            var parts = reader.Split(",".ToCharArray());

            if (parts.Length == 2)
            {
                return new TimeInterval(TimeSpan.FromMilliseconds(long.Parse(parts[0])),
                                        TimeSpan.FromMilliseconds(long.Parse(parts[1])));
            }

            return default(TimeInterval);
        }

        /// <summary>
        /// Writes whole milliseconds with invariant formatting, so integer division drops
        /// sub-millisecond ticks; 1.5 s to 4 s is stored as "1500,4000".
        /// </summary>
        public void NullSafeSet(System.Data.Common.DbCommand cmd, object value, int index, NHibernate.Engine.ISessionImplementor session)
        {
            if (value == null)
            {
                ((IDataParameter)cmd.Parameters[index]).Value = DBNull.Value;
                return;
            }
            var pInt = (TimeInterval)value;
            ((IDataParameter)cmd.Parameters[index]).Value =
                (pInt._startTime.Ticks / TimeSpan.TicksPerMillisecond).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
                (pInt._endTime.Ticks / TimeSpan.TicksPerMillisecond).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a new interval from Start and End, so the copy's duration is recomputed rather
        /// than copied.
        /// </summary>
        public object DeepCopy(object value)
        {
            if (value == null)
                return null;

            var valOrg = (TimeInterval)value;
            return new TimeInterval(valOrg.Start, ((TimeInterval)value).End);
        }

        /// <summary>
        /// Each of these three returns a copy of the passed value and ignores target and owner; any
        /// value that is not a TimeInterval gives null.
        /// </summary>
        public object Replace(object original, object target, object owner)
        {
            return original is TimeInterval ? ((TimeInterval)original).DeepCopy(original) : null;
        }

        public object Assemble(object cached, object owner)
        {
            return cached is TimeInterval ? ((TimeInterval)cached).DeepCopy(cached) : null;
        }

        public object Disassemble(object value)
        {
            return value is TimeInterval ? ((TimeInterval)value).DeepCopy(value) : null;
        }

        /// <summary>
        /// A single string column, matching the one-name check in NullSafeGet.
        /// </summary>
        public SqlType[] SqlTypes
        {
            get
            {
                return new[] { new SqlType(DbType.String) };
            }
        }

        public Type ReturnedType
        {
            get
            {
                return typeof(TimeInterval);
            }
        }

        /// <summary>
        /// The setters let an instance change after loading, so it is reported as mutable.
        /// </summary>
        public bool IsMutable
        {
            get
            {
                return true;
            }
        }
        #endregion
    }

}
