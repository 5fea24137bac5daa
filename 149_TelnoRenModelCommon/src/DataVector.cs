/*
 * Holds a time-stamped series of DataInfo samples in an observable collection that outside code
 * sees as read-only, while this class's own methods change it under one shared lock object. It
 * also carries the member set NHibernate uses for custom user types, so a whole vector can be
 * stored in one text column. Reads by index return DataInfo.NullInstance instead of failing, while
 * lookups by time scan the elements in list order. Arithmetic methods leave the vector as it is
 * and build a new DataVector from clones of its elements; the operators forward to them. On load,
 * the stored text is parsed line by line into a millisecond time, a tab, then a value and unit
 * separated by a space.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

using MelraLin.Utils.Extensions;

using NHibernate;
using NHibernate.UserTypes;

using TelnoRen.Common;
using TelnoRen.Common.Exceptions;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Common
{
    /// <summary>
    /// Members here write through the protected Items list, which is the wrapped
    /// ObservableCollection, so each Add, RemoveAt, Insert or Clear below raises CollectionChanged
    /// for observers of this read-only view.
    /// </summary>
    [Serializable]
    public class DataVector : ReadOnlyObservableCollection<DataInfo>, TelnoRen.Model.Common.IDataVector, IEquatable<DataVector>
    {
        /// <summary>
        /// Every locking member of this class locks this object. Monitor locks are re-entrant, so
        /// members that call other locking members on the same vector, such as AddRange calling Add
        /// or SubtractElementwiseBy calling AddElementwiseBy, do not deadlock. Outside code can
        /// lock SyncRoot to make several calls atomic.
        /// </summary>
        public object _syncRoot = new Object();

        /// <summary>
        /// Starts empty: an empty list wrapped in a fresh ObservableCollection.
        /// </summary>
        public DataVector() :
            base(
                new
                ObservableCollection<DataInfo>(
                    new
                    List<DataInfo>()))
        {
        }

        /// <summary>
        /// The ObservableCollection constructor copies the list's elements, so later changes to
        /// myBase do not reach this vector, although the DataInfo objects themselves are shared.
        /// </summary>
        public DataVector(List<DataInfo> myBase) :
            base(
                new
                ObservableCollection<DataInfo>(
                    myBase))
        {
        }

        #region IDataVector Members

        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        /// <summary>
        /// Reading goes through Get, so an out-of-range index yields DataInfo.NullInstance. Writing
        /// goes through Set, which appends when index equals Count.
        /// </summary>
        public virtual DataInfo this[int index]
        {
            get { return Get(index); }
            set { Set(index, value); }
        }

        /// <summary>
        /// Exposes the live inner collection, not a copy. Changes made through it still raise
        /// change events but do not take SyncRoot.
        /// </summary>
        public virtual IList<DataInfo> Elements
        {
            get { return Items; }
        }

        public virtual int Count
        {
            get { return Items.Count; }
            private set { throw new NotSupportedException("This property is only here to be overridden."); }
        }

        /// <summary>
        /// Returns DataInfo.NullInstance when the vector is empty, unlike LastElement, which
        /// throws.
        /// </summary>
        public virtual DataInfo FirstElement
        {
            get
            {
                lock (SyncRoot)
                {
                    if (Count > 0)
                    {
                        return Items[0];
                    }
                    else
                    {
                        return DataInfo.NullInstance;
                    }
                }
            }
        }

        /// <summary>
        /// On an empty vector this logs and throws a plain Exception, so callers must check Count
        /// first or catch it.
        /// </summary>
        public virtual DataInfo LastElement
        {
            get
            {
                lock (SyncRoot)
                {
                    if (Count == 0)
                    {
                        Log.Model.Debug("Can't read LastElement when DataVector is empty!");
                        throw new Exception("Can't read LastElement when DataVector is empty!");
                    }

                    else
                        return Items[Count - 1];
                }
            }
        }

        /// <summary>
        /// Enumerates the inner collection directly without the lock, so if another thread adds or
        /// removes an element during a foreach, the enumerator throws InvalidOperationException.
        /// </summary>
        public virtual IEnumerator<DataInfo> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public virtual void Add(DataInfo element)
        {
            lock (SyncRoot)
            {
                Items.Add(element);
            }
        }

        /// <summary>
        /// A null vector is ignored. The other vector's elements are appended as the same
        /// references, in its enumeration order, all under this vector's lock.
        /// </summary>
        public virtual void AddRange(IDataVector otherVector)
        {
            if (otherVector == null)
                return;
            lock (SyncRoot)
            {
                foreach (DataInfo info in otherVector)
                    Items.Add(info);
            }
        }

        /// <summary>
        /// Copies from startIndex through the last element of otherVector.
        /// </summary>
        public virtual void AddRange(IDataVector otherVector, int startIndex)
        {
            AddRange(otherVector, startIndex, otherVector.Count - 1);
        }

        /// <summary>
        /// Both indices are inclusive and must lie inside otherVector. With a five-element source,
        /// startIndex 1 and endIndex 3 appends elements 1, 2 and 3. All checks run before anything
        /// is added, so a bad range leaves this vector unchanged.
        /// </summary>
        public virtual void AddRange(IDataVector otherVector, int startIndex, int endIndex)
        {
            if (otherVector == null)
                return;
            if (endIndex < startIndex)
            {
                throw new
                    TelnoRenException("endIndex [" + endIndex + "]" +
                                           " was less than startIndex [" + startIndex + "]!");
            }
            if (startIndex >= otherVector.Count || startIndex < 0)
                throw new TelnoRenException("startIndex [" + startIndex + "] was out of bounds.");
            if (endIndex >= otherVector.Count || endIndex < 0)
                throw new TelnoRenException("endIndex [" + endIndex + "] was out of bounds.");

            lock (SyncRoot)
            {
                for (int i = startIndex; i <= endIndex; i++)
                {
                    Add(otherVector.Get(i));
                }
            }
        }

        /// <summary>
        /// Follows Collection.RemoveAt, which throws ArgumentOutOfRangeException for any index
        /// outside 0 to Count-1.
        /// </summary>
        public virtual void Remove(int index)
        {
            lock (SyncRoot)
            {
                Items.RemoveAt(index);
            }
        }

        /// <summary>
        /// Removing again and again at startIndex works because each removal shifts the later
        /// elements down one place. The loop also stops at the end of the list, so count may
        /// overshoot: with Count 5, RemoveRange(3, 10) removes two elements and raises no
        /// exception. A startIndex at or beyond Count removes nothing.
        /// </summary>
        public virtual void RemoveRange(int startIndex, int count)
        {
            lock (SyncRoot)
            {
                for (int i = 0; i < count && startIndex < Items.Count; i++)
                {
                    Items.RemoveAt(startIndex);
                }
            }
        }

        /// <summary>
        /// Removes every element whose Time lies within the interval, with both ends inclusive. A
        /// first pass collects the matching indices and a second pass removes them.
        /// </summary>
        public virtual void RemoveInterval(TimeInterval interval)
        {
            List<int> toRemove = new List<int>();
            for (int i = 0; i < Count; i++)
            {
                DataInfo info = this[i];
                if (info.Time >= interval.Start)
                {
                    if (this[i].Time <= interval.End)
                    {
                        toRemove.Add(i);
                    }
                }
            }

            //Necesarry to iterate backwards to not destroy indices.
            toRemove.Reverse();
            // For matches at indices 1 and 2, removing 1 first would shift the element at 2 down
            // to 1, and Remove(2) would then hit the wrong element; removing 2 and then 1 keeps
            // both positions valid.
            foreach (int i in toRemove)
            {
                Remove(i);
            }
        }

        /// <summary>
        /// Uses the same two-pass removal as RemoveInterval, for every element with Time at or
        /// before endTime, the boundary included.
        /// </summary>
        public virtual void RemoveIntervalUpTo(TimeSpan endTime)
        {
            List<int> toRemove = new List<int>();

            for (int i = 0; i < Count; i++)
            {
                if (this[i].Time <= endTime)
                {
                    toRemove.Add(i);
                }
            }

            //Iterate backwards to not destroy indices.
            toRemove.Reverse();
            foreach (int i in toRemove)
            {
                Remove(i);
            }
        }

        /// <summary>
        /// The index may equal Count, which appends; any index beyond that makes Collection.Insert
        /// throw.
        /// </summary>
        public virtual void Insert(int index, DataInfo element)
        {
            lock (SyncRoot)
            {
                Items.Insert(index, element);
            }
        }

        /// <summary>
        /// Never throws for a bad index: any index below zero, or at or past Count, returns
        /// DataInfo.NullInstance, which callers can compare against to detect a miss.
        /// </summary>
        public virtual DataInfo Get(int index)
        {
            lock (SyncRoot)
            {
                if (index >= 0 && index < Count)
                {
                    return Items[index];
                }
                else
                {
                    return DataInfo.NullInstance;
                }
            }
        }

        /// <summary>
        /// Needs an exact Time match and returns the first one in list order. When nothing matches
        /// it throws ArgumentException instead of returning NullInstance.
        /// </summary>
        public DataInfo Get(TimeSpan time)
        {
            lock (SyncRoot)
            {
                foreach (DataInfo info in Items)
                {
                    if (info.Time == time)
                        return info;
                }
                throw new ArgumentException("Could not find element with that time value.");
            }
        }

        /// <summary>
        /// Setting at index Count appends, so a vector can be filled in order through the indexer.
        /// With Count 3, Set(3, x) adds a fourth element, while Set(4, x) throws
        /// IndexOutOfRangeException, as does any negative index.
        /// </summary>
        public virtual void Set(int index, DataInfo data)
        {
            lock (SyncRoot)
            {
                if (index >= 0)
                {
                    if (index == Count)
                    {
                        Items.Add(data);
                    }

                    else if (index < Count)
                        Items[index] = data;
                    else
                        throw new
                            IndexOutOfRangeException
                            ("Can't set a value for an index [" + index +
                             "] that does not exist. Number of elements that exists: " + Count);
                }
                else
                    throw new IndexOutOfRangeException("Invalid index. Must be positive and less than the number of elements.");
            }
        }

        public virtual void Clear()
        {
            lock (SyncRoot)
            {
                Items.Clear();
            }
        }

        /// <summary>
        /// Builds a new vector of clones, each with term added to its Value, and leaves this vector
        /// unchanged. If any element is not numeric, the method throws partway through and the
        /// partly built result is dropped. An empty vector gives an empty result.
        /// </summary>
        public virtual IDataVector AddElementwiseBy(double term)
        {
            lock (SyncRoot)
            {
                DataVector returnVector = new DataVector();
                for (int i = 0; i < Count; i++)
                {
                    DataInfo cloneToModify = Items[i].Clone();
                    if (cloneToModify.IsNumeric)
                    {
                        cloneToModify.Value = cloneToModify.Value + term;
                        returnVector.Add(cloneToModify);
                    }
                    else
                    {
                        throw new TelnoRenException("Cannot add elementwise if not every element is a numeric.");
                    }
                }
                return returnVector;
            }
        }

        /// <summary>
        /// Follows the same clone-and-modify pattern as AddElementwiseBy(double). A divisor of zero
        /// follows double arithmetic and gives infinities or NaN rather than an exception.
        /// </summary>
        public virtual IDataVector DivideElementwiseBy(double divisor)
        {
            lock (SyncRoot)
            {
                DataVector returnVector = new DataVector();
                for (int i = 0; i < Count; i++)
                {
                    DataInfo cloneToModify = Items[i].Clone();
                    if (cloneToModify.IsNumeric)
                    {
                        cloneToModify.Value = cloneToModify.Value/divisor;
                        returnVector.Add(cloneToModify);
                    }
                    else
                    {
                        throw new TelnoRenException("Cannot add elementwise if not every element is a numeric.");
                    }
                }
                return returnVector;
            }
        }

        /// <summary>
        /// Follows the same clone-and-modify pattern, multiplying each numeric Value by factor. One
        /// non-numeric element aborts the whole call.
        /// </summary>
        public virtual IDataVector MultiplyElementwiseBy(double factor)
        {
            lock (SyncRoot)
            {
                DataVector returnVector = new DataVector();
                for (int i = 0; i < Count; i++)
                {
                    DataInfo cloneToModify = Items[i].Clone();
                    if (cloneToModify.IsNumeric)
                    {
                        cloneToModify.Value = cloneToModify.Value*factor;
                        returnVector.Add(cloneToModify);
                    }
                    else
                    {
                        throw new TelnoRenException("Cannot add elementwise if not every element is a numeric.");
                    }
                }
                return returnVector;
            }

        }

        /// <summary>
        /// Pairs elements by position, not by Time, after requiring equal lengths. Only this
        /// vector's elements are checked with IsNumeric; the other vector's Value is read as it is.
        /// Each result element is a clone from this side, so everything but Value follows this
        /// vector. Example: values 1 and 2 added to 10 and 20 give 11 and 22.
        /// </summary>
        public virtual IDataVector AddElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                if (Count != other.Count)
                {
                    throw new TelnoRenException("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector returnVector = new DataVector();
                for (int i = 0; i < Count; i++)
                {
                    DataInfo thisInfo = Items[i];
                    DataInfo cloneToModify = thisInfo.Clone();

                    if (cloneToModify.IsNumeric)
                    {
                        cloneToModify.Value = cloneToModify.Value + other.Get(i).Value;
                        returnVector.Add(cloneToModify);
                    }
                    else
                    {
                        throw new TelnoRenException("Cannot add elementwise if not every element is a numeric.");
                    }
                }
                return returnVector;
            }
        }

        /// <summary>
        /// Delegates to AddElementwiseBy with the negated term, which re-enters the same lock.
        /// </summary>
        public virtual IDataVector SubtractElementwiseBy(double term)
        {
            lock (SyncRoot)
            {
                return AddElementwiseBy(-term);
            }
        }

        /// <summary>
        /// Returns the positional difference, this minus other, under the same length and numeric
        /// rules as AddElementwiseBy(IDataVector).
        /// </summary>
        public virtual IDataVector SubtractElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                if (Count != other.Count)
                {
                    throw new TelnoRenException("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector returnVector = new DataVector();
                for (int i = 0; i < Count; i++)
                {
                    DataInfo thisInfo = Items[i];
                    DataInfo cloneToModify = thisInfo.Clone();

                    if (cloneToModify.IsNumeric)
                    {
                        cloneToModify.Value = cloneToModify.Value - other.Get(i).Value;
                        returnVector.Add(cloneToModify);
                    }
                    else
                    {
                        throw new TelnoRenException("Cannot add elementwise if not every element is a numeric.");
                    }
                }
                return returnVector;
            }
        }

        /// <summary>
        /// Returns the positional product, under the same length and numeric rules as the other
        /// vector overloads.
        /// </summary>
        public virtual IDataVector MultiplyElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                if (Count != other.Count)
                {
                    throw new TelnoRenException("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector returnVector = new DataVector();
                for (int i = 0; i < Count; i++)
                {
                    DataInfo thisInfo = Items[i];
                    DataInfo cloneToModify = thisInfo.Clone();

                    if (cloneToModify.IsNumeric)
                    {
                        cloneToModify.Value = cloneToModify.Value * other.Get(i).Value;
                        returnVector.Add(cloneToModify);
                    }
                    else
                    {
                        throw new TelnoRenException("Cannot add elementwise if not every element is a numeric.");
                    }
                }
                return returnVector;
            }

        }

        /// <summary>
        /// Returns the positional quotient, this divided by other. A zero in other gives infinity
        /// or NaN at that position, by double rules.
        /// </summary>
        public virtual IDataVector DivideElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                if (Count != other.Count)
                {
                    throw new TelnoRenException("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector returnVector = new DataVector();
                for (int i = 0; i < Count; i++)
                {
                    DataInfo thisInfo = Items[i];
                    DataInfo cloneToModify = thisInfo.Clone();

                    if (cloneToModify.IsNumeric)
                    {
                        cloneToModify.Value = cloneToModify.Value / other.Get(i).Value;
                        returnVector.Add(cloneToModify);
                    }
                    else
                    {
                        throw new TelnoRenException("Cannot add elementwise if not every element is a numeric.");
                    }
                }
                return returnVector;
            }
        }

        /// <summary>
        /// Both ends are inclusive. Unlike the arithmetic methods, the result holds the same
        /// DataInfo instances as this vector, so a change to one shows in the other.
        /// </summary>
        public virtual IDataVector GetInterval(TimeInterval interval)
        {
            lock (SyncRoot)
            {
                DataVector returnVector = new DataVector();
                foreach (DataInfo info in this)
                {
                    if (info.Time >= interval.Start && info.Time <= interval.End)
                    {
                        returnVector.Add(info);
                    }
                }
                return returnVector;
            }
        }

        /// <summary>
        /// Keeps every element with Time at or before endTime and shares the instances, like
        /// GetInterval.
        /// </summary>
        public virtual IDataVector GetIntervalUpTo(TimeSpan endTime)
        {
            lock (SyncRoot)
            {
                DataVector returnVector = new DataVector();
                foreach (DataInfo info in this)
                {
                    if (info.Time <= endTime)
                    {
                        returnVector.Add(info);
                    }
                }
                return returnVector;
            }
        }

        /// <summary>
        /// Produces a new vector object with the same elements in the same order. AddRange shares
        /// the DataInfo instances rather than cloning them.
        /// </summary>
        public IDataVector Clone()
        {
            lock (SyncRoot)
            {
                DataVector newVec = new DataVector();
                newVec.AddRange(this);
                return newVec;
            }
        }

        /// <summary>
        /// Each operator forwards to the matching instance method and casts with as. If the left
        /// operand's method returns some other IDataVector implementation, the result is null.
        /// </summary>
        public static DataVector operator +(IDataVector A, DataVector B)
        {
            return A.AddElementwiseBy(B) as DataVector;
        }

        public static DataVector operator +(DataVector vector, double term)
        {
            return vector.AddElementwiseBy(term) as DataVector;
        }

        public static DataVector operator +(double term, DataVector vector)
        {
            return vector.AddElementwiseBy(term) as DataVector;
        }

        public static DataVector operator -(IDataVector A, DataVector B)
        {
            return A.SubtractElementwiseBy(B) as DataVector;
        }

        /// <summary>
        /// Subtracting a scalar goes through AddElementwiseBy with -term, which gives the same
        /// result as SubtractElementwiseBy(term).
        /// </summary>
        public static DataVector operator -(DataVector vector, double term)
        {
            return vector.AddElementwiseBy(-term) as DataVector;
        }

        public static DataVector operator /(DataVector vector, double divisor)
        {
            return vector.DivideElementwiseBy(divisor) as DataVector;
        }

        public static DataVector operator /(DataVector vector, DataVector other)
        {
            return vector.DivideElementwiseBy(other) as DataVector;
        }

        public static DataVector operator *(DataVector vector, double factor)
        {
            return vector.MultiplyElementwiseBy(factor) as DataVector;
        }

        /// <summary>
        /// Unlike the other operators, this one returns the IDataVector without a cast.
        /// </summary>
        public static IDataVector operator *(DataVector A, DataVector B)
        {
            return A.MultiplyElementwiseBy(B);
        }

        /// <summary>
        /// Resolves to the two-argument Equals below, which compares element by element, not to
        /// reference equality.
        /// </summary>
        public bool Equals(DataVector other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Scans in list order and returns the first element at or after time. That is the earliest
        /// such element only when the elements are stored in ascending time. Returns NullInstance
        /// when no element qualifies.
        /// </summary>
        public DataInfo GetFirstAfter(TimeSpan time)
        {
            lock (SyncRoot)
            {
                foreach (DataInfo info in Items)
                {
                    if (info.Time >= time)
                        return info;
                }
                return DataInfo.NullInstance;
            }
        }

        /// <summary>
        /// Gets the index of first element that has a time greater than or equal to a given time.
        /// If no element exist, -1 is returned.
        /// </summary>
        /// <param name="time">The time to search for.</param>
        /// <returns>Index of first element that has time greater than or equal to given time. If no element exist, -1 is returned.</returns>
        public int GetIndexOfFirstAfter(TimeSpan time)
        {
            // With times 0, 10 and 20 ms, a query for 10 ms returns 1 and a query for 25 ms
            // returns -1.
            lock (SyncRoot)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    DataInfo info = Items[i];
                    if (info.Time >= time)
                        return i;
                }
                return -1;
            }
        }

        /// <summary>
        /// The first line is the count, followed by one line per element: time, a dash, then
        /// GetValueString().
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Count: " + Count + "\n");
            foreach (DataInfo info in this)
            {
                sb.AppendLine(info.Time + " - " + info.GetValueString());
            }
            return sb.ToString();
        }

        #endregion

        #region Custom NHibernate user-type

        /// <summary>
        /// The same reference, or two nulls, counts as equal; a single null does not. Two
        /// DataVectors are equal when they have the same Count and each pair at the same index
        /// satisfies DataInfo.Equals. Any other pair falls back to x.Equals(y). Example: vectors of
        /// 3 and 4 elements fail at the Count check without any element being compared.
        /// </summary>
        public new bool Equals(object x, object y)
        {
            if (x == y)
                return true;
            if (x == null || y == null)
                return false;
            if (x is DataVector && y is DataVector)
            {
                DataVector first = (DataVector) x;
                DataVector second = (DataVector) y;
                if (first.Count != second.Count)
                    return false;
                else
                    for (int i = 0; i < first.Count; i++)
                    {
                        DataInfo firstInfo = first[i];
                        DataInfo secondInfo = second[i];
                        if (!firstInfo.Equals(secondInfo))
                        {
                            return false;
                        }
                    }

                return true;
            }
            else
                return x.Equals(y);
        }

        /// <summary>
        /// Casts without checking, so a non-DataVector argument throws InvalidCastException and
        /// null throws NullReferenceException. The hash comes from the GetHashCodeAggregate
        /// extension over the inner items together with the count.
        /// </summary>
        public int GetHashCode(object x)
        {
            DataVector vector = (DataVector) x;
            return vector.Items.GetHashCodeAggregate(vector.Count);
        }

        /// <summary>
        /// Reads the column named by names[0], and a database null maps to a null vector. Otherwise
        /// the column must hold a string, which is parsed line by line. A parse failure anywhere
        /// also yields null, because ParseChannelData catches and logs it.
        /// </summary>
        public object NullSafeGet(IDataReader rs, string[] names, object owner)
        {
            if (rs.IsDBNull(rs.GetOrdinal(names[0])))
                return null;
            else
            {
                string value = (string)rs[names[0]];
                StringReader reader = new StringReader(value);
                DataVector vector = ParseChannelData(reader);
                return vector;
            }
        }

        /// <summary>
        /// Sets the parameter to DBNull first, so a null value and an empty vector are both stored
        /// as database null, and loading that back gives null rather than an empty vector. Each
        /// element becomes one line: total milliseconds, a tab, then the value string formatted
        /// with en-US culture. Example: an element at 1.5 seconds starts its line with 1500.
        /// </summary>
        public void NullSafeSet(IDbCommand cmd, object value, int index)
        {
            StringBuilder sb = new StringBuilder();
            ((IDataParameter) cmd.Parameters[index]).Value = DBNull.Value;
            if (value != null)
            {
                DataVector vector = (DataVector) value;
                if (vector.Count > 0)
                {
                    for (int i = 0; i < vector.Count; i++)
                    {
                        DataInfo info = vector.Get(i);
                        string stringValue = info.Time.TotalMilliseconds + "\t" + info.GetValueString(new CultureInfo("en-US"));
                        sb.AppendLine(stringValue);
                    }
                    ((IDataParameter) cmd.Parameters[index]).Value = sb.ToString();
                }
            }
        }

        /// <summary>
        /// NHibernate's copies, snapshots and cache forms all go through Clone here, so each is a
        /// new vector that shares the same DataInfo instances.
        /// </summary>
        public object DeepCopy(object value)
        {
            return ((DataVector)value).Clone();
        }


        /// <summary>
        /// Returns a copy of original and ignores target.
        /// </summary>
        public object Replace(object original, object target, object owner)
        {
            return DeepCopy(original);
        }

        public object Assemble(object cached, object owner)
        {
            return DeepCopy(cached);
        }

        public object Disassemble(object value)
        {
            return DeepCopy(value);
        }

        public Type ReturnedType
        {
            get { return typeof (DataVector); }
        }

        /// <summary>
        /// Returning true makes NHibernate snapshot the vector with DeepCopy and compare snapshots
        /// with Equals to detect changes.
        /// </summary>
        public bool IsMutable
        {
            get { return true; }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Expects text such as "3.5 unit": exactly two tokens, split on spaces with empty entries
        /// dropped. Repeated spaces are therefore fine, but a missing unit or an extra token
        /// throws. The second token goes to SIUnits.Parse.
        /// </summary>
        private static SIUnitTypes ParseUnit(string dataText)
        {
            string[] returnValues = dataText.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
            if (returnValues.Length != 2)
                throw new TelnoRenException("Could not find data value and data unit separated by whitespace: " +
                                                 dataText);
            string unitText = returnValues[1];
            return SIUnits.Parse(unitText);
        }

        /// <summary>
        /// Splits the same way as ParseUnit, then converts the first token with en-US rules, so the
        /// decimal separator must be a point. A token that is not a number is logged and becomes
        /// NaN, so the row is still loaded.
        /// </summary>
        private static double ParseValue(string dataText)
        {
            string[] returnValues = dataText.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
            if (returnValues.Length != 2)
                throw new TelnoRenException("Could not find data value and data unit separated by whitespace: " +
                                                 dataText);
            string valueText = returnValues[0];
            try {
                return Convert.ToDouble(valueText, new CultureInfo("en-US"));
            }
            catch (FormatException) {
                Log.Model.Debug("Could not parse value to double: " + dataText);
                return double.NaN;
            }
        }

        /// <summary>
        /// The text holds milliseconds and is parsed by Double.Parse with the current culture;
        /// "1500" gives 1.5 seconds. Any parse failure is logged and becomes TimeSpan.Zero, so a
        /// bad time does not stop the load.
        /// </summary>
        private static TimeSpan ParseTimeSpan(string timeText)
        {
            try {
                return TimeSpan.FromMilliseconds(Double.Parse(timeText));
            }
            catch (Exception) {
                Log.Model.Debug("Error parsing TimeSpan: " + timeText);
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Reads until the first empty line or the end of input, so anything after a blank line is
        /// ignored. Each line is split on tabs, with empty entries dropped, and turned into one
        /// DataInfo. Any exception, such as a line without exactly two fields or an unparsable
        /// unit, is logged, and the whole result becomes null rather than a partial vector.
        /// </summary>
        private static DataVector ParseChannelData(TextReader fileReader)
        {
            DataVector vector = new DataVector();
            string[] seperatorChars = new[] {"\t"};
            string line = fileReader.ReadLine();
            try {
                while (!String.IsNullOrEmpty(line)) {
                    string[] values = line.Split(seperatorChars, StringSplitOptions.RemoveEmptyEntries);
                    DataInfo data = ParseData(values);
                    vector.Add(data);
                    line = fileReader.ReadLine();
                }
            }
            catch (Exception ex) {
                Log.Model.Debug("Could not parse data!\n" + ex);
                return null;
            }
            return vector;
        }

        /// <summary>
        /// Field 0 is the time in milliseconds. Field 1 holds the value and unit together and is
        /// parsed twice, once for each part.
        /// </summary>
        private static DataInfo ParseData(string[] dataTexts)
        {
            if (dataTexts.Length != 2)
                throw new TelnoRenException("Error parsing take-DataFilePrefix. Invalid length of data parameters in line: " + dataTexts);
            TimeSpan time = ParseTimeSpan(dataTexts[0]);
            SIUnitTypes unitType = ParseUnit(dataTexts[1]);
            double value = ParseValue(dataTexts[1]);
            return new DataInfo(unitType, value, time);
        }

        #endregion
    }
}
