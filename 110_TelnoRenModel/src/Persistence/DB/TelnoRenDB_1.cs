using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using MelraLin.Utils.Types;
using Microsoft.Data.Sqlite;
using MotionCatalyst.Logging;
using NHibernate;
using NHibernate.Driver;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB
{
    [Serializable]
    public struct DBTimeInterval : IEquatable<DBTimeInterval>, IUserType
    {
        public DBTimeInterval(TimeSpan startTime, TimeSpan endTime)
        {
            Start = startTime;
            End = endTime;
        }

        public TimeSpan Start { get; }
        public TimeSpan End { get; }

        #region Implement IUserType

        /// <summary>
        /// x == y compares references of boxed values, so two separate boxes of the same interval
        /// fall through to the value comparison below.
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
        /// Will be called by nHibernate when running a -almost- SELECT query. Here, rs.Column is provided in
        /// the 'names' array. The code here gets the String (Ticks seperated by ':') from the database and
        /// parses it back to a TimeSpan type.
        /// </summary>
        public object? NullSafeGet(IDataReader rs, string[] names, object owner)
        {
            // Only a single-column mapping is read; any other column count gives null without
            // touching the reader.
            if (names.Length != 1) return null;

            int index = rs.GetOrdinal(names[0]);

            if (rs.IsDBNull(index)) return null;

            // Stored text is "startTicks:endTicks", e.g. a 1 s to 3 s interval reads
            // "10000000:30000000"; a missing or extra ':' falls through to the default return
            // below.
            string[] parts = rs.GetString(index).Split(':');
            if (parts.Length == 2)
            {
                // Invariant culture keeps parsing independent of the machine locale, matching the
                // invariant format used when writing.
                bool parsable = long.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out long ticks1);
                parsable &= long.TryParse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out long ticks2);
                if (parsable)
                {
                    TimeSpan start = TimeSpan.FromTicks(ticks1);
                    TimeSpan end = TimeSpan.FromTicks(ticks2);
                    return new DBTimeInterval(start, end);
                }
                else
                    return null; // Assume that the file was corrupt, etc.
            }

            // A value without exactly two parts yields a zero-length interval at zero rather than
            // null, unlike an unparsable pair of numbers, which yields null.
            return default(DBTimeInterval); // Assume that the file was corrupt, etc.
        }

        /// <summary>
        /// Will be called by nHibernate when writing to the database. Here, the code takes the TimeSpan object
        /// and creates a String representation by converting Ticks to a String concatenated by ':'.
        /// </summary>
        public void NullSafeSet(IDbCommand cmd, object? value, int index)
        {
            IDataParameter parameter = (IDataParameter)((IList)cmd.Parameters)[index]!;
            if (parameter == null) return;

            if (value == null)
            {
                // A null interval is written as a database null, and NullSafeGet turns a
                // database null back into null.
                parameter.Value = DBNull.Value;
                return;
            }

            DBTimeInterval t = (DBTimeInterval)value;
            // The "0" format writes whole ticks with no group separators, so the text always
            // splits on ':' into two plain integers on reading.
            string interval = String.Format(CultureInfo.InvariantCulture, "{0:0}:{1:0}", t.Start.Ticks, t.End.Ticks);

            parameter.Value = interval;
        }

        /// <summary>
        /// A deep copy of the TimeInterval struct. Here we simply call the copy-constructor and return a
        /// new TimeInterval.
        /// </summary>
        public object DeepCopy(object? value)
        {
            if (value == null) return null!;

            return new DBTimeInterval(((DBTimeInterval)value).Start, ((DBTimeInterval)value).End);
        }

        /// <summary>
        /// A method that tells how to replace data. nHibernate calls this method when an entry has been
        /// loaded 'from' the DATABASE 'into' a REAL INSTANCE.
        /// </summary>
        public object? Replace(object original, object target, object owner)
        {
            // A value that is not a DBTimeInterval gives null rather than throwing.
            return (original as DBTimeInterval?)?.DeepCopy(original);
        }

        /// <summary>
        /// Will be implementing custom caching. Refer to http://www.hibernate.org/hib_docs/nhibernate/html/objectstate.html#objectstate-custom-persistent
        /// </summary>
        public object Assemble(object cached, object owner)
        {
            return (cached as DBTimeInterval?)?.DeepCopy(cached)!;
        }

        /// <summary>
        /// Custom caching. Refer to http://www.hibernate.org/hib_docs/nhibernate/html/objectstate.html#objectstate-custom-persistent
        /// </summary>
        public object Disassemble(object value)
        {
            return (value as DBTimeInterval?)?.DeepCopy(value)!;
        }

        /// <summary>
        /// Return our custom types. We have registered the type 'string' in the mapping file, so we will be returning
        /// this type. The advantage of returning custom types is that we can deal with the compilers type-checking.
        /// Here we say that we are going to need a single piece of string data.
        /// </summary>
        public SqlType[] SqlTypes => new SqlType[]
        { new(DbType.String)
        }; // Hibernate won't accept my TimeSpan object extended from SqlType

        /// <summary>
        /// The custom class which we are implementing. nHibernate will verify this and create new instances
        /// when performing queries.
        /// </summary>
        public Type ReturnedType => typeof(DBTimeInterval);

        /// <summary>
        /// Returns whether we are mutable or not. For some reason, this is needed by nHibernate.
        /// </summary>
        public bool IsMutable => true;

        #endregion
        public override string ToString()
        {
            // The "g" format prints the duration first, then the start and end, all
            // culture-independent.
            return String.Format(CultureInfo.InvariantCulture, "Interval of [{0:g}] from [{1:g}] to [{2:g}].", End - Start, Start, End);
        }
        public static implicit operator TimeInterval(DBTimeInterval i)
        {
            return new TimeInterval(i.Start, i.End);
        }

        public static implicit operator DBTimeInterval(TimeInterval i)
        {
            return new DBTimeInterval(i.Start, i.End);
        }

        #region IEquatable implementation

        public bool Equals(DBTimeInterval timeInterval)
        {
            return Start.Equals(timeInterval.Start)
                   && End.Equals(timeInterval.End);
        }


        public override bool Equals(object? obj)
        {
            // Any non-DBTimeInterval, including null, compares unequal; a boxed DBTimeInterval is
            // unboxed and compared field by field.
            if (!(obj is DBTimeInterval)) return false;

            DBTimeInterval timeInterval = (DBTimeInterval)obj;
            return Equals(timeInterval);
        }

        public override int GetHashCode()
        {
            int hashCode = Start.GetHashCode();
            // Multiplying by 29 makes swapped start and end produce different hashes, so (a, b)
            // and (b, a) rarely collide.
            hashCode = 29 * hashCode + End.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(DBTimeInterval timeInterval1, DBTimeInterval timeInterval2)
        {
            return timeInterval1.Equals(timeInterval2);
        }

        public static bool operator !=(DBTimeInterval timeInterval1, DBTimeInterval timeInterval2)
        {
            return !timeInterval1.Equals(timeInterval2);
        }
        #endregion
    }


    // Minimal query builder for HQL
    public sealed class HqlQueryBuilder<T>
    {
        private ISession _session;
        private readonly List<string> _whereClauses;
        private readonly Dictionary<string, object> _parameters;
        private readonly List<string> _orderByClauses;
        private int? _maxResults;

        public HqlQueryBuilder(ISession session)
        {
            _session = session;
            _whereClauses = new List<string>();
            _parameters = new Dictionary<string, object>();
            _orderByClauses = new List<string>();
        }

        public HqlQueryBuilder<T> Where(string clause, string? parameterName = null, object? value = null)
        {
            _whereClauses.Add(clause);
            // A parameter is recorded only when both name and value are given, so a clause that
            // names a parameter with a null value is left unbound. Adding the same parameter name
            // twice throws from the dictionary.
            if (parameterName != null && value != null)
            {
                _parameters.Add(parameterName, value);
            }
            return this;
        }

        public HqlQueryBuilder<T> OrderBy(string clause)
        {
            _orderByClauses.Add(clause); // e.g. "dateTime desc"
            return this;
        }

        public HqlQueryBuilder<T> Take(int maxResults)
        {
            _maxResults = maxResults;
            return this;
        }

        public List<T> List()
        {
            // The entity is aliased "e", so where and order clauses must refer to properties as
            // e.Property. Only the short type name is used.
            StringBuilder sb = new("FROM " + typeof(T).Name + " e");
            if (_whereClauses.Count > 0)
            {
                sb.Append(" WHERE ");
                // Every where clause is joined with AND; an OR has to be written inside a single
                // clause with its own parentheses.
                sb.Append(string.Join(" AND ", _whereClauses));
            }
            if (_orderByClauses.Count > 0)
            {
                sb.Append(" ORDER BY ");
                sb.Append(string.Join(", ", _orderByClauses));
            }

            IQuery query = _session.CreateQuery(sb.ToString());
            foreach (KeyValuePair<string, object> p in _parameters)
            {
                query.SetParameter(p.Key, p.Value);
            }
            if (_maxResults.HasValue)
            {
                query.SetMaxResults(_maxResults.Value);
            }
            // Enumerable streams the results, and ToList materialises them all before returning.
            return query.Enumerable<T>().ToList();
        }
    }

    /// <summary>
    /// Helper class to perform an integrity check on a SQLite database.
    /// </summary>
    public static class IntegrityCheckHelper
    {
        public static bool DoIntegrityCheck(string filepath, string debugTag)
        {
            using(NativeDB ndb = new(TelnoRenDB.GetDataSourceStr(filepath, false, false)))
            {
                return DoIntegrityCheck(ndb, debugTag);
            }
        }
        public static bool DoIntegrityCheck(NativeDB ndb, string debugTag)
        {
            bool ret = true;

            StringBuilder sb = new();
            DataTable? t = null;
            try
            {
                t = ndb.GetDataTable("PRAGMA integrity_check");
                // SQLite returns a single row reading "ok" for a sound file; otherwise every row
                // describes one problem, and all rows are gathered into the log text.
                if ((string)t.Rows[0]["integrity_check"]! != "ok")
                {
                    ret = false;

                    foreach (DataRow row in t.Rows)
                    {
                        foreach (var item in row.ItemArray)
                        {
                            sb.Append("\t" + item?.ToString());
                        }
                    }
                }
                return ret;
            }
            catch(Exception)
            {
                // Setting ret to false before rethrowing makes the finally block log the failure,
                // although the exception still propagates to the caller.
                ret = false;
                throw;
            }
            finally
            {
                // Logging sits in finally so it runs for both a failed check and a thrown
                // exception. After an exception the collected text may be empty.
                if(ret == false)
                    Log.Model.Error($"FAILED on {debugTag}!, {sb}");

                t?.Dispose();                
            }
        }
    }

    public sealed class MicrosoftSqliteDriver : ReflectionBasedDriver
    {
        public MicrosoftSqliteDriver() : base("Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite.SqliteConnection", "Microsoft.Data.Sqlite.SqliteCommand") { }

        public override string NamedPrefix
        {
            get { return "@"; }
        }

        /// <summary>
        /// SQLite connections here are treated as allowing only one open reader at a time, so
        /// NHibernate reads each result fully before starting another.
        /// </summary>
        public override bool SupportsMultipleOpenReaders
        {
            get { return false; }
        }

        public override bool SupportsMultipleQueries
        {
            get { return true; }
        }

        public override bool UseNamedPrefixInParameter
        {
            get { return true; }
        }

        public override bool UseNamedPrefixInSql
        {
            get { return true; }
        }

        public override IDbConnection CreateConnection()
        {
            // Custom functions are registered on every new connection, so SQL that calls them
            // works on any connection NHibernate opens. The cast assumes the base driver creates a
            // SqliteConnection.
            IDbConnection connection = base.CreateConnection();
            NativeSQL.SqliteCustomFunctions.RegisterCustomFunctions((SqliteConnection)connection);
            return connection;
        }
    }
}
