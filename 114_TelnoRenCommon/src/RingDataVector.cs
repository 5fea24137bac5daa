using System;
using System.Collections.Generic;
using MelraLin.Utils.Types;

namespace TelnoRen.Common
{
    /// <summary>
    /// A collection which wrap around once its capacity has been reached.
    /// </summary>
    public class RingDataVector : DataVector
    {
        #region Constructors

        /// <summary>
        /// Capacity is fixed for the lifetime of the vector; a capacity of zero makes the modulo
        /// arithmetic throw DivideByZeroException on the first add.
        /// </summary>
        public RingDataVector(int capacity)
        {
            Capacity = capacity;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the maximum number of items that this vector can hold.
        /// </summary>
        /// <value>The capacity.</value>
        public int Capacity { get; }

        /// <summary>
        /// Gets the first element of the collection.
        /// </summary>
        /// <returns>The first element.</returns>
        public override DataInfo FirstElement
        {
            get
            {
                lock (SyncRoot)
                {
                    // _oldestIndex is the physical slot of the logical first element; before the
                    // ring wraps it is always zero.
                    return base.Elements[_oldestIndex % Capacity];
                }
            }
        }

        /// <summary>
        /// Gets the last element of the collection.
        /// </summary>
        /// <returns>The last element.</returns>
        public override DataInfo LastElement
        {
            get
            {
                lock (SyncRoot)
                {
                    // Unlike FirstElement, this property checks for an empty vector and throws.
                    return Count == 0 ? throw new Exception("Can't read LastElement when RingDataVector is empty!") : base.Elements[_newestIndex % Capacity];
                }
            }
        }

        private int _newestIndex;
        private int _oldestIndex;

        #region Generic API - Add, AddRange, Get, GetInterval

        /// <summary>
        /// Appends an element to this collection.
        /// </summary>
        /// <param name="element">The element to append.</param>
        public override void Add(DataInfo element)
        {
            lock (SyncRoot)
            {
                // Once full, the oldest slot is replaced in place, so Count stays at Capacity and
                // the logical start moves forward by one.
                if (Count + 1 > Capacity)
                {
                    var oldestIndex = _oldestIndex;
                    // Remove and then Insert at the same slot keeps the other slots at their
                    // positions, for example with capacity 3 and slots [a,b,c], adding d gives
                    // [d,b,c] with the oldest at slot 1.
                    RingRemove(oldestIndex);
                    RingInsert(oldestIndex, element);
                    // Set after RingRemove and RingInsert, because both of those also shift the
                    // indices.
                    _newestIndex = oldestIndex;
                    _oldestIndex = (oldestIndex + 1) % Capacity;
                }
                else
                {
                    base.Add(element);
                    // Before the ring wraps, the newest element is always the last physical slot.
                    _newestIndex = Count - 1;
                }
            }
        }

        /// <summary>
        /// Appends multiple elements to this collection.
        /// </summary>
        /// <param name="otherVector">The collection to append.</param>
        public override void AddRange(IDataVector otherVector)
        {
            if (otherVector == null)
            {
                return;
            }

            lock (SyncRoot)
            {
                // Every element goes through Add, so when the source is longer than Capacity only
                // the last Capacity elements are kept.
                var source = otherVector is RingDataVector otherRing ? otherRing.Elements : otherVector.Elements;
                foreach (var element in source)
                {
                    Add(element);
                }
            }
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="relativeIndex">The index of the element to retrieve relative to the beginning index.</param>
        /// <returns>An element.</returns>
        public override DataInfo Get(int relativeIndex)
        {
            lock (SyncRoot)
            {
                if (relativeIndex >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(relativeIndex));
                }

                // Maps a logical position to a physical slot, for example with capacity 3 and
                // oldest at slot 2, logical index 1 is slot 0.
                var index = (_oldestIndex + relativeIndex) % Capacity;
                return base.Get(index);
            }
        }

        /// <summary>
        /// Gets a range of elements from the collection within a specified interval.
        /// The interval start and end times need not exactly match a point in the collection.
        /// </summary>
        /// <param name="interval">The interval of time to retrieve elements from.</param>
        /// <returns>A DataVector containing the elements selected from the time interval.</returns>
        public override IDataVector GetInterval(TimeInterval interval)
        {
            lock (SyncRoot)
            {
                var result = new DataVector();
                // Enumerates in logical order, oldest to newest, so the result is ordered by when
                // elements were added, not by physical slot; both interval ends are inclusive.
                foreach (var element in this)
                {
                    if (element.Time >= interval.Start && element.Time <= interval.End)
                    {
                        result.Add(element);
                    }
                }
                return result;
            }
        }

        #endregion

        /// <summary>
        /// Gets all the elements from this collection regardless
        /// of time, and returns them in an underlying DataVector.
        /// This is equivalent to calling GetInterval with
        /// a TimeInterval.Instance.
        /// </summary>
        /// <returns>The vector.</returns>
        public DataVector GetVector()
        {
            lock (SyncRoot)
            {
                var result = new DataVector();
                foreach (var element in this)
                {
                    result.Add(element);
                }
                return result;
            }
        }

        #region Operator mathematical

        /// <summary>
        /// Creates a clone of this instance and then adds the scalar value to all vector components.
        /// The current instance is unchanged.
        /// </summary>
        /// <param name="term">The scalar value.</param>
        /// <returns>The resulting vector.</returns>
        public RingDataVector AddElementwiseBy(double term)
        {
            lock (SyncRoot)
            {
                var result = new RingDataVector(Capacity);
                // AddRange already sets both indices for the copied elements, which are added in
                // physical slot order; the two lines after it then overwrite them with this
                // vector's indices.
                result.AddRange(base.AddElementwiseBy(term));
                result._oldestIndex = _oldestIndex;
                result._newestIndex = _newestIndex;
                return result;
            }
        }

        /// <summary>
        /// Creates a clone of this instance and then subtracts the scalar value from all vector components.
        /// The current instance is unchanged.
        /// </summary>
        /// <param name="term">The scalar value.</param>
        /// <returns>The resulting vector.</returns>
        public RingDataVector SubtractElementwiseBy(double term)
        {
            // Unlike AddElementwiseBy, this method and the two after it do not take SyncRoot.
            var result = new RingDataVector(Capacity);
            result.AddRange(base.SubtractElementwiseBy(term));
            result._oldestIndex = _oldestIndex;
            result._newestIndex = _newestIndex;
            return result;
        }

        /// <summary>
        /// Creates a clone of this instance and then multiplies all vector components by the scalar value.
        /// The current instance is unchanged.
        /// </summary>
        /// <param name="factor">The scalar value.</param>
        /// <returns>The resulting vector.</returns>
        public RingDataVector MultiplyElementwiseBy(double factor)
        {
            var result = new RingDataVector(Capacity);
            result.AddRange(base.MultiplyElementwiseBy(factor));
            result._oldestIndex = _oldestIndex;
            result._newestIndex = _newestIndex;
            return result;
        }

        /// <summary>
        /// Creates a clone of this instance and then divides all vector components by the scalar value.
        /// The current instance is unchanged.
        /// </summary>
        /// <param name="divisor">The scalar value.</param>
        /// <returns>The resulting vector.</returns>
        public RingDataVector DivideElementwiseBy(double divisor)
        {
            var result = new RingDataVector(Capacity);
            result.AddRange(base.DivideElementwiseBy(divisor));
            result._oldestIndex = _oldestIndex;
            result._newestIndex = _newestIndex;
            return result;
        }

        #endregion Operator mathematical

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public override void Clear()
        {
            lock (SyncRoot)
            {
                base.Clear();
                // Both indices go back to zero, so the next adds fill slots from the start again.
                _oldestIndex = 0;
                _newestIndex = 0;
            }
        }

        #region Static instance creators

        public static RingDataVector ConvertFrom(DataVector original, int ringCapacity)
        {
            if (original == null)
            {
                throw new ArgumentNullException();
            }

            // A capacity at least as large as the original count means no element is overwritten
            // while copying.
            if (ringCapacity < 0 || ringCapacity < original.Count)
            {
                throw new ArgumentException("Ring capacity must be non-zero and no shorter than the original length in order to not lose data. Make the capacity larger or the original smaller.");
            }

            var interpretation = new RingDataVector(ringCapacity);
            interpretation.AddRange(original);
            return interpretation;
        }

        #endregion

        /// <summary>
        /// Gets the elements in this instance.
        /// </summary>
        /// <value>The elements.</value>
        /// <remarks>This method synchronizes a new collection with every call. When
        /// processing batches of values, consider getting the collection once and 
        /// store it in a local variable to reduce overhead.</remarks>
        public new IList<DataInfo> Elements
        {
            get
            {
                lock (SyncRoot)
                {
                    // Builds a new snapshot list in logical order, so later adds do not change a
                    // list that was already returned.
                    var list = new List<DataInfo>();
                    foreach (DataInfo element in this)
                    {
                        list.Add(element);
                    }
                    return list.AsReadOnly();
                }
            }
        }

        public override void AddRange(IDataVector otherVector, int startIndex)
        {
            throw new NotSupportedException("A ring vector should not insert elements. It defies its role. Only add elements to the end of the ring.");
        }

        public override void AddRange(IDataVector otherVector, int startIndex, int endIndex)
        {
            throw new NotSupportedException("A ring vector should not insert elements. It defies its role. Only add elements to the end of the ring.");
        }

        public override void Insert(int index, DataInfo element)
        {
            throw new NotSupportedException();
        }

        private void RingInsert(int index, DataInfo element)
        {
            lock (SyncRoot)
            {
                // Only a slot inside the capacity and at most one past the current count can be
                // written.
                if (index >= Capacity || index > Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                base.Insert(index % Capacity, element);
                // Moves the logical start on one slot, wrapping modulo Capacity.
                _oldestIndex = (_oldestIndex + 1) % Capacity;
                _newestIndex = (_newestIndex + 1) % Capacity;
            }
        }

        private void RingRemove(int index)
        {
            lock (SyncRoot)
            {
                if (index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                base.Remove(index % Capacity);
                // In C# the % operator keeps the sign of its left operand, so a newest index of 0
                // becomes -1 here.
                _newestIndex = (_newestIndex - 1) % Capacity;
            }
        }

        public override void RemoveRange(int startIndex, int count)
        {
            throw new NotSupportedException("A ring vector should not remove elements. It defies its role. Only add elements to the end of the ring.");
        }

        public override void Set(int index, DataInfo element)
        {
            lock (SyncRoot)
            {
                if (index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                // The index is logical, counted from the oldest element, and is mapped to a
                // physical slot.
                var i = (_oldestIndex + index) % Capacity;
                base.Set(i, element);
            }
        }

        public override DataInfo this[int index]
        {
            get
            {
                if (index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                return Get(index);
            }
            set
            {
                if (index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                Set(index, value);
            }
        }

        public override IEnumerator<DataInfo> GetEnumerator()
        {
            lock (SyncRoot)
            {
                // The lock is held across yield return, so it stays taken until the enumeration
                // finishes or the enumerator is disposed.
                for (int i = 0; i < Count; i++)
                {
                    yield return Get(i);
                }
            }
        }

        #endregion
    }
}
