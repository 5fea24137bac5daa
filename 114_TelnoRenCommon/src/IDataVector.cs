/*
 * Contract for an enumerable, equatable sequence of time-stamped DataInfo values, offering access
 * by position or by time, add, remove and insert, time-interval extraction, and elementwise
 * arithmetic against a scalar or another vector, each returning an IDataVector.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils.Types;

namespace TelnoRen.Common
{
    public interface IDataVector : IEnumerable<DataInfo>, IEquatable<IDataVector>
    {
        #region Properties

        /// <summary>
        /// Overlaps with Get(int) and Set; the ring implementation routes the indexer through them.
        /// </summary>
        DataInfo this[int index] { get; set; }

        IList<DataInfo>  Elements { get; }

        DataInfo FirstElement { get; }

        DataInfo LastElement { get; }

        int Count { get; }

        #endregion

        #region Element add/remove mutators

        void Add(DataInfo element);
        /// <summary>
        /// Implementations may refuse positional additions: the ring implementation throws
        /// NotSupportedException for both indexed AddRange overloads and for Insert, accepting only
        /// appends.
        /// </summary>
        void AddRange(IDataVector otherVector);
        void AddRange(IDataVector otherVector, int startIndex);
        void AddRange(IDataVector otherVector, int startIndex, int endIndex);

        void Remove(int index);
        void RemoveRange(int startIndex, int count);
        void RemoveInterval(TimeInterval interval);
        void RemoveIntervalUpTo(TimeSpan endTime);

        void Insert(int index, DataInfo element);

        #endregion Element add/remove mutators

        #region Element accessors

        DataInfo Get(int index);
        DataInfo Get(TimeSpan time);
        void Set(int index, DataInfo data);

        #endregion Element accessors

        #region Vector accessors

        void Clear();

        #endregion

        #region Operator mathematical

        IDataVector AddElementwiseBy(double term);
        IDataVector DivideElementwiseBy(double divisor);
        IDataVector MultiplyElementwiseBy(double factor);

        IDataVector AddElementwiseBy(IDataVector other);
        IDataVector SubtractElementwiseBy(double term);
        IDataVector SubtractElementwiseBy(IDataVector other);
        IDataVector MultiplyElementwiseBy(IDataVector other);
        IDataVector DivideElementwiseBy(IDataVector other);

        #endregion Operator mathematical

        #region Time

        /// <summary>
        /// The ring implementation keeps elements whose Time lies between interval Start and End,
        /// both ends included.
        /// </summary>
        IDataVector GetInterval(TimeInterval interval);
        IDataVector GetIntervalUpTo(TimeSpan endTime);

        #endregion Time

        #region Methods and Extension methods

        bool Equals(IDataVector other);
        /// <summary>
        /// These two mirror the method shapes of IEqualityComparer, comparing two arbitrary objects
        /// and hashing one.
        /// </summary>
        bool Equals(object x, object y);
        int GetHashCode(object x);

        DataInfo GetFirstAfter(TimeSpan time);

        int GetIndexOfFirstAfter(TimeSpan milliseconds);

        string ToString();

        IDataVector Clone();

        #endregion
    }
}
