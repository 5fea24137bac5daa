using System;
using System.Data;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace TelnoRen.Model.Common
{
    /// <summary>
    /// A data structure that represents an interval between two times. Also performs functions related to time spans.
    /// </summary>
    [Serializable]
    public struct TimeInterval : IEquatable<TimeInterval>, IUserType
    {
        #region Member Variables
        /// <summary>
        /// _duration is kept equal to _endTime - _startTime by the constructor and the setters; the
        /// default value has all three at zero.
        /// </summary>
        private TimeSpan _startTime;
        private TimeSpan _endTime;
        private TimeSpan _duration;
        #endregion Member Variables

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval"/> struct.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public TimeInterval(TimeSpan startTime, TimeSpan endTime)
        {
            _startTime = startTime;
            _endTime = endTime;
            // No ordering is enforced, so an end before the start gives a negative duration.
            _duration = (endTime - startTime);
        }

        /// <summary>
        /// Initializes a new instance of the TimeInterval struct from a start-time and duration.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="duration">The duration.</param>
        /// <returns>TimeInterval from start time with duration.</returns>
        public static TimeInterval FromStartDuration(TimeSpan startTime, TimeSpan duration)
        {
            return new TimeInterval(startTime, startTime + duration);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public TimeSpan Start
        {
            get { return _startTime; }
            set 
            {  
                _startTime = value;
                // Setting Start keeps End fixed: with 2 s to 5 s, setting Start to 3 s changes
                // Duration from 3 s to 2 s.
                _duration = (_endTime - _startTime);
            }
        }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public TimeSpan End
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                _duration = (_endTime - _startTime);
            }
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                // Setting Duration keeps Start fixed and moves End: with Start 2 s, Duration 4 s
                // gives End 6 s.
                _endTime = _startTime + _duration;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Clamps the TimeInterval within a set of bounds. After this operation,
        /// the boundary will contain this, and this will equal boundary.
        /// </summary>
        /// <param name="boundary">The boundary to clamp.</param>
        public void Clamp(TimeInterval boundary)
        {
            // Each assignment goes through the property setters, so the duration is recomputed
            // after every step. With a boundary of 10 s to 20 s: 12 s to 25 s becomes 12 s to 20
            // s, and 5 s to 8 s becomes 10 s to 10 s.
            if (Start < boundary.Start) {
                Start = boundary.Start;
            }

            if (Start > boundary.End) {
                Start = boundary.End;
            }

            if (End > boundary.End) {
                End = boundary.End;
            }

            if (End < boundary.Start) {
                End = boundary.Start;
            }

            // A reversed input is collapsed to zero length at Start.
            if (End < Start) {
                End = Start;
            }

            if (Start > End) {
                Start = End;
            }
        }

        /// <summary>
        /// Slides the timeinterval through time.
        /// </summary>
        /// <param name="toSlide">To slide.</param>
        public void Slide(TimeSpan toSlide)
        {
            // Duration changes after the first line and is restored by the second, so the net
            // duration is unchanged: 2 s to 5 s slid by 1 s gives 3 s to 6 s.
            Start += toSlide;
            End += toSlide;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="TimeInterval"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="TimeInterval"/>.
        /// </returns>
        public override string ToString()
        {
            return string.Format("From ({0}) to ({1}) lasting {2}ms.", Start, End, Duration.TotalMilliseconds);
        }
        #endregion Methods

        #region Operators
        /// <summary>
        /// Operators the not equal. Implemented for consistency with equal.
        /// </summary>
        /// <param name="timeInterval1">The value1.</param>
        /// <param name="timeInterval2">The value2.</param>
        /// <returns></returns>
        public static bool operator !=(TimeInterval timeInterval1, TimeInterval timeInterval2)
        {
            // Equality compares start, end and duration.
            return !timeInterval1.Equals(timeInterval2);
        }

        /// <summary>
        /// Operators the specified timer interval1.
        /// </summary>
        /// <param name="timeInterval1">The timer interval1.</param>
        /// <param name="timeInterval2">The timer interval2.</param>
        /// <returns></returns>
        public static bool operator ==(TimeInterval timeInterval1, TimeInterval timeInterval2)
        {
            // see if both references are the same
            if (ReferenceEquals(timeInterval1, timeInterval2)) {
                return true;
            }

            // see of either is null
            if (ReferenceEquals(timeInterval1, null) || ReferenceEquals(timeInterval2, null)) {
                return false;
            }

            // check if values are equal
            return timeInterval1.Equals(timeInterval2);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TimeInterval"/> is equal to this instance.
        /// </summary>
        /// <param name="timeInterval">The <see cref="TimeInterval"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="TimeInterval"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(TimeInterval timeInterval)
        {
            // The unqualified Equals(a, b) calls the IUserType Equals below, which compares the
            // boxed TimeSpans by value.
            return !ReferenceEquals(timeInterval, null) && 
                (Equals(_startTime,timeInterval._startTime) && 
                Equals(_endTime,timeInterval._endTime) && 
                Equals(_duration,timeInterval._duration));
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with this instance.</param>
        public override bool Equals(object obj)
        {
            return (obj is TimeInterval) && Equals((TimeInterval)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so equal intervals hash alike.
            int hash = _startTime.GetHashCode();
            hash = 29 * hash + _endTime.GetHashCode();
            hash = 29 * hash + _duration.GetHashCode();

            return hash;
        }
        #endregion

        #region TimeInterval Methods
        /// <summary>
        /// Determines whether this interval spans the specified time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>
        /// 	<c>true</c> if the specified time spans; otherwise, <c>false</c>.
        /// </returns>
        public bool Spans(TimeSpan time)
        {
            // Both ends are inclusive, while After and Before are strict: for 2 s to 5 s, Spans(5
            // s) is true and Before(5 s) is false.
            return time >= Start && time <= End;
        }

        /// <summary>
        /// Determines whether this interval is after specified time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>
        /// 	<c>true</c> if it is after the specified time; otherwise, <c>false</c>.
        /// </returns>
        public bool After(TimeSpan time)
        {
            return time < Start;
        }

        /// <summary>
        /// Determines whether this interval is before specified time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>
        /// 	<c>true</c> if it is before the specified time; otherwise, <c>false</c>.
        /// </returns>
        public bool Before(TimeSpan time)
        {
            return End < time;
        }
        #endregion TimeInterval Methods



        #region IUserType Members

        /// <summary>
        /// Hides object.Equals(object, object). NHibernate uses it to compare property values; the
        /// object == test is reference equality, so boxed intervals fall through to x.Equals(y).
        /// </summary>
        public new bool Equals(object x, object y)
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
        /// The column holds "startMs,endMs" as text: "1500,4000" reads back as 1.5 s to 4 s with a
        /// duration of 2.5 s. A DB null gives null, and any other number of parts gives a zero
        /// interval.
        /// </summary>
        public object NullSafeGet(System.Data.Common.DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner)
        {
            if (names.Length != 1)
                return null;

            int index = rs.GetOrdinal(names[0]);

            if (rs.IsDBNull(index))
                return null;

            object value = rs.GetString(index);
            string[] stringData = value.ToString().Split(',');

            // long.Parse throws on text with a fractional part.
            if (stringData.Length == 2)
                return new TimeInterval(TimeSpan.FromMilliseconds(long.Parse(stringData[0])),
                    TimeSpan.FromMilliseconds(long.Parse(stringData[1])));

            return new TimeInterval();
        }

        public void NullSafeSet(System.Data.Common.DbCommand cmd, object value, int index, NHibernate.Engine.ISessionImplementor session)
        {
            var parameter = (IDataParameter)cmd.Parameters[index];

            if (value == null) {
                parameter.Value = DBNull.Value;
                return;
            }

            TimeInterval interval = (TimeInterval)value;

            // The duration is not stored; it is recomputed on read. Each part is written as whole
            // invariant milliseconds, because NullSafeGet reads it back as a long.
            parameter.Value = (interval._startTime.Ticks / TimeSpan.TicksPerMillisecond).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
                              (interval._endTime.Ticks / TimeSpan.TicksPerMillisecond).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public object DeepCopy(object value)
        {
            if (value == null) return null;

            TimeInterval timeInterval = (TimeInterval)value;
            // Rebuilt from start and end, so the copy's duration is recomputed from them.
            return new TimeInterval(timeInterval.Start, ((TimeInterval)value).End);
        }

        public object Replace(object original, object target, object owner)
        {
            // Anything other than a TimeInterval, including null, yields null; the same holds for
            // Assemble and Disassemble.
            if (original is TimeInterval)
                return ((TimeInterval)original).DeepCopy(original);

            return null;
        }

        public object Assemble(object cached, object owner)
        {
            if (cached is TimeInterval)
                return ((TimeInterval)cached).DeepCopy(cached);

            return null;
        }

        public object Disassemble(object value)
        {
            if (value is TimeInterval)
                return ((TimeInterval)value).DeepCopy(value);

            return null;
        }

        public SqlType[] SqlTypes { get { return new SqlType[] { new SqlType(DbType.String) }; } }
        public Type ReturnedType { get { return typeof(TimeInterval); } }
        /// <summary>
        /// True because the setters, Clamp and Slide change the value in place, so NHibernate keeps
        /// snapshots through DeepCopy.
        /// </summary>
        public bool IsMutable { get { return true; } }

        #endregion
    }
}
