/*
 * Stores a start/end pair of TimeSpans and maps it to one database string column as
 * "startTicks:endTicks". NullSafeSet writes that text into a command parameter, and NullSafeGet
 * parses it back from a data reader. Both use the invariant culture, so the text round-trips on
 * any machine locale. The copy hooks return fresh copies, implicit conversions let it stand in for
 * TimeInterval, and equality and hashing compare Start and End by value.
 */
using System;
using System.Data;
using System.Globalization;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.Contexts.Persistence
{
	/// <summary>
	/// Database specific TimeInterval struct.
	/// </summary>
	[Serializable]
	public struct DBTimeInterval : IEquatable<DBTimeInterval>
	{
		public DBTimeInterval(TimeSpan startTime, TimeSpan endTime) : this()
		{
			Start = startTime;
			End = endTime;
		}

		public TimeSpan Start { get; }
		public TimeSpan End { get; }

		public bool Equals(object x, object y)
		{
			if (x == y)
				return true;
			if (x == null || y == null)
				return false;
			return x.Equals(y);
		}

		public int GetHashCode(object x)
		{
			return x.GetHashCode();
		}

		public object NullSafeGet(IDataReader rs, string[] names, object owner)
		{
			// Only a single-column mapping is read; any other column count yields null.
			if (names.Length != 1)
				return null;

			int index = rs.GetOrdinal(names[0]);
			if (rs.IsDBNull(index))
				return null;
			string str = rs.GetString(index);
			string[] strArray = str.Split(':');
			// Text like "10000000:20000000" becomes Start 1 s and End 2 s. Text without exactly
			// one colon yields a default zero-to-zero interval, while a non-numeric half yields
			// null.
			if (strArray.Length == 2)
			{
				// Note: Previous failed logic used a string Culture.Current based comparisons here. Allow for our fixed culture exception.
				bool result1 = long.TryParse(strArray[0], NumberStyles.Number, CultureInfo.InvariantCulture, out long ticks1);
				bool result2 = long.TryParse(strArray[1], NumberStyles.Number, CultureInfo.InvariantCulture, out long ticks2);
				if (result1 & result2)
				{
					TimeSpan start = TimeSpan.FromTicks(ticks1);
					TimeSpan end = TimeSpan.FromTicks(ticks2);
					return new DBTimeInterval(start, end);
				}
				return null;
			}
			return new DBTimeInterval();
		}

		public void NullSafeSet(IDbCommand cmd, object value, int index)
		{
			IDataParameter parameter = (IDataParameter)cmd.Parameters[index];
			if (parameter == null)
				return;

			// A null value is stored as database NULL, which NullSafeGet turns back into null.
			if (value == null)
			{
				parameter.Value = DBNull.Value;
			}
			else
			{
				DBTimeInterval vec = (DBTimeInterval)value;

				//Note: Previous failed logic used a string Language.CurrentCulture based comparisons here. Allow for our fixed culture exception.
				string timeIntervalTicks = string.Format(CultureInfo.InvariantCulture, "{0:0}:{1:0}", vec.Start.Ticks, vec.End.Ticks);
				parameter.Value = timeIntervalTicks;
			}
		}

		public object DeepCopy(object value)
		{
			if (value == null) return null;
			return new DBTimeInterval(((DBTimeInterval)value).Start, ((DBTimeInterval)value).End);
		}

		public object Replace(object original, object target, object owner)
		{
			// Input that is not a DBTimeInterval becomes null through the nullable cast, so this
			// returns null instead of throwing.
			var val = original as DBTimeInterval?;
			return val?.DeepCopy(original);
		}

		public object Assemble(object cached, object owner)
		{
			var val = cached as DBTimeInterval?;
			return val?.DeepCopy(cached);
		}

		public object Disassemble(object value)
		{
			var val = value as DBTimeInterval?;
			return val?.DeepCopy(value);
		}

		public Type ReturnedType => typeof(DBTimeInterval);

		public bool IsMutable => true;

		public override string ToString()
		{
			// The duration is End minus Start, so it prints negative when End precedes Start.
			return string.Format(CultureInfo.InvariantCulture, "Interval of [{0:g}] from [{1:g}] to [{2:g}].", End - Start, Start, End);
		}

		public static implicit operator TimeInterval(DBTimeInterval i)
		{
			return new TimeInterval(i.Start, i.End);
		}
		public static implicit operator DBTimeInterval(TimeInterval i)
		{
			return new DBTimeInterval(i.Start, i.End);
		}

		public bool Equals(DBTimeInterval timeInterval)
		{
			return this.Start == timeInterval.Start && this.End == timeInterval.End;
		}

		public override bool Equals(object obj)
		{
			if (obj is DBTimeInterval)
			{
				var timeInterval = (DBTimeInterval)obj;

				return Equals(timeInterval);
			}

			return false;
		}

		public override int GetHashCode()
		{
			int hash = this.Start.GetHashCode();
			// Multiplying by 29 before adding makes the hash depend on order, so swapping Start
			// and End usually changes it.
			hash = 29 * hash + this.End.GetHashCode();
			return hash;
		}

		public static bool operator ==(DBTimeInterval timeInterval1, DBTimeInterval timeInterval2)
		{
			return timeInterval1.Equals(timeInterval2);
		}

		public static bool operator !=(DBTimeInterval timeInterval1, DBTimeInterval timeInterval2)
		{
			return !timeInterval1.Equals(timeInterval2);
		}
	}
}
