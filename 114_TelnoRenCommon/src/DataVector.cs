using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using TelnoRen.Services.Logging;

namespace TelnoRen.Common
{
    /// <summary>
    ///     The DataVector is a class that holds a collection of DataInfo elements, and inherits from Collection
    ///     implementing an equality comparer.
    /// <br />
    ///     It also implements elementwise operator overloads.
    /// <br />
    ///     It can be easily subclassed and overloaded to allow for additional properties specific to a given contract (ball
    ///     speed, hand speed, club loft graphs, etc).
    /// </summary>
    public class DataVector : Collection<DataInfo>, IDataVector
    {
        /// <summary>
        ///     An object used for locking in the implementation of this class and possible consumers.
        /// </summary>
        public object SyncRoot { get; } = new object();

        /// <summary>
        ///     Empty constructor for the DataVector class.
        /// </summary>
        public DataVector() : base(new List<DataInfo>())
        {
        }

        /// <summary>
        ///     Constructor for a new DataVector that allows for passing in an existing list of DataInfo items.
        /// <br />
        ///     A lot of the base Collection methods are marked as virtual, and this entire class can be overridden to accomplish
        ///     more functionality specific to a contract.
        /// </summary>
        /// <param name="myBase">A DataVector class contains Collection of DataInfo objects.</param>
        public DataVector(IEnumerable<DataInfo> myBase) : base(new ObservableCollection<DataInfo>(myBase))
        {
        }

        /// <summary>
        ///     Indexer implementation for the DataVector class, can access with myDataVector[1] or myDataVector[1] = ...
        /// </summary>
        /// <param name="index">Any valid index value that is integral and maps to a set value.</param>
        public virtual DataInfo this[int index]
        {
            // Out-of-range reads give DataInfo.NullInstance; see Get.
            get => Get(index);
            // Writing at index Count appends; see Set.
            set => Set(index, value);
        }

        /// <summary>
        ///     Exposes the internal list of elements that this class holds.
        /// </summary>
        public virtual IList<DataInfo> Elements => Items;

        /// <summary>
        ///     Returns the number of data info elements in this dataVector
        /// </summary>
        public virtual int Count => base.Count;

        /// <summary>
        ///     A readable property on this dataVector to access the first data info element.
        /// </summary>
        public virtual DataInfo FirstElement
        {
            get
            {
                lock (SyncRoot)
                {
                    // An empty vector gives DataInfo.NullInstance here, whereas LastElement throws
                    // on empty.
                    if (Count > 0)
                    {
                        return Items[0];
                    }

                    return DataInfo.NullInstance;
                }
            }
        }

        /// <summary>
        ///     A readable property on this dataVector to access the last data info element.
        /// </summary>
        public virtual DataInfo LastElement
        {
            get
            {
                lock (SyncRoot)
                {
                    if (Count == 0)
                    {
                        // The debug log records the condition before the exception propagates.
                        Log.General.Debug("Can't read LastElement when DataVector is empty!");
                        throw new Exception("Can't read LastElement when DataVector is empty!");
                    }

                    return Items[Count - 1];
                }
            }
        }

        /// <summary>
        ///     Takes the underlying items list and returns an IEnumerator
        /// </summary>
        /// <returns>IEnumerator of the internal DataInfo items</returns>
        public virtual IEnumerator<DataInfo> GetEnumerator()
        {
            // The enumerator runs over the live list and takes no lock. Adding or removing while a
            // foreach is in progress makes the next step throw InvalidOperationException.
            return Items.GetEnumerator();
        }

        /// <summary>
        ///     Adds a data info element or onto hte end of the set.
        /// </summary>
        /// <param name="element">A valid DataInfo element</param>
        public virtual void Add(DataInfo element)
        {
            lock (SyncRoot)
            {
                Items.Add(element);
            }
        }

        /// <summary>
        ///     This adds all the data info elements from otherVector to the end of the current DataVector.
        /// </summary>
        /// <param name="otherVector">Another IDataVector that has the full set of valid data info elements in it.</param>
        public virtual void AddRange(IDataVector otherVector)
        {
            if (otherVector == null) return;

            lock (SyncRoot)
            {
                foreach (var element in otherVector)
                {
                    // This writes to Items directly rather than through Add, so an override of Add
                    // does not run here. DataVectorCS overrides this overload to keep its sums in
                    // step.
                    Items.Add(element);
                }
            }
        }

        /// <summary>
        ///     Add a set of items from another data vector onto the end of this DataVector.
        ///     The startIndex to copygs inclusive.
        ///     The upper index copied is the end of the other vector.
        /// </summary>
        /// <param name="otherVector">The vector you are copying from</param>
        /// <param name="startIndex">The index to start copying from (inclusive).</param>
        public virtual void AddRange(IDataVector otherVector, int startIndex)
        {
            // This copies from startIndex through the last element. Example: startIndex 2 of a
            // 5-element vector copies indexes 2, 3 and 4. An empty source gives endIndex -1 and
            // fails the checks in the three-argument overload.
            AddRange(otherVector, startIndex, otherVector.Count - 1);
        }

        /// <summary>
        ///     Add a set of items from another data vector onto the end of this DataVector.
        ///     The start and end indexes are inclusive.
        /// </summary>
        /// <param name="otherVector">The vector you are copying from.</param>
        /// <param name="startIndex">The index to start copying from (inclusive)</param>
        /// <param name="endIndex">The index to stop copying (inclusive)</param>
        public virtual void AddRange(IDataVector otherVector, int startIndex, int endIndex)
        {
            if (otherVector == null) return;
            // Ordering is checked first, so an endIndex below startIndex reports that error even
            // when both are also out of bounds.
            if (endIndex < startIndex)
            {
                throw new Exception($"endIndex [{endIndex}] was less than startIndex [{startIndex}]!");
            }

            if (startIndex >= otherVector.Count || startIndex < 0)
            {
                throw new Exception($"startIndex [{startIndex}] was out of bounds.");
            }

            if (endIndex >= otherVector.Count || endIndex < 0)
            {
                throw new Exception($"endIndex [{endIndex}] was out of bounds.");
            }

            lock (SyncRoot)
            {
                for (var i = startIndex; i <= endIndex; i++)
                {
                    // This goes through the virtual Add, unlike the one-argument AddRange, so a
                    // subclass sees every element. Monitor locks are reentrant, so Add taking
                    // SyncRoot again inside this lock does not block.
                    Add(otherVector.Get(i));
                }
            }
        }

        /// <summary>
        ///     Removes a value from this collection at a given index
        /// </summary>
        /// <param name="index">The valid index to remove the value from.</param>
        public virtual void Remove(int index)
        {
            lock (SyncRoot)
            {
                // RemoveAt throws ArgumentOutOfRangeException for an index outside 0 to Count - 1,
                // unlike Get.
                Items.RemoveAt(index);
            }
        }

        /// <summary>
        ///     Removes a number of elements of this collection at a given index
        /// </summary>
        /// <param name="startIndex">The valid start index to remove the value from.</param>
        /// <param name="count">The number of elements to remove.</param>
        public virtual void RemoveRange(int startIndex, int count)
        {
            lock (SyncRoot)
            {
                // Removal always happens at startIndex, because each RemoveAt shifts the later
                // elements down one place. The loop stops once startIndex reaches the end, so an
                // oversized count is clamped. Example: with 6 elements, RemoveRange(4, 5) removes
                // 2. A count of zero or less removes nothing, and a negative startIndex makes
                // RemoveAt throw.
                for (var i = 0; i < count && startIndex < Items.Count; i++)
                {
                    Items.RemoveAt(startIndex);
                }
            }
        }

        /// <summary>
        ///     Removes a value from this vector during the provided interval, inclusive.
        /// </summary>
        /// <param name="interval">The interval in question.  Using MelraLin.Utils.Types that can be used for this.</param>
        public virtual void RemoveInterval(TimeInterval interval)
        {
            var len = Count;
            var removeThese = new List<int>();

            // Find the start and end indexes in the array that match our times.
            for (var i = 0; i < len; i++)
            {
                // Both interval ends are inclusive, and every element is tested, so the times need
                // not be sorted.
                if (this[i].Time >= interval.Start && this[i].Time <= interval.End)
                {
                    removeThese.Add(i);
                }
            }

            // Indexes were collected in ascending order. Removing from the highest down keeps the
            // lower ones pointing at the same elements. Example: matches at 1, 2 and 4 are removed
            // as 4, 2, 1; removing 1 first would shift the old 4 to 3.
            removeThese.Reverse();

            foreach (var index in removeThese)
            {
                // Remove is virtual, so on a DataVectorCS each removed element triggers its own
                // rebuild of the running sums.
                Remove(index);
            }
        }

        /// <summary>
        ///     Removes elements from this vector up to the provided time, inclusive.
        /// </summary>
        /// <param name="endTime">The time to stop removing elements.</param>
        public virtual void RemoveIntervalUpTo(TimeSpan endTime)
        {
            var len = Count;
            var removeThese = new List<int>();

            //Find the start and end indexes in the array that match our times.
            for (var i = 0; i < len; i++)
            {
                // The test is inclusive: an element whose time equals endTime is removed too.
                if (this[i].Time <= endTime)
                {
                    removeThese.Add(i);
                }
            }

            // This uses the same back-to-front removal as RemoveInterval, so the earlier indexes
            // stay valid.
            removeThese.Reverse();

            foreach (var index in removeThese)
            {
                Remove(index);
            }
        }

        /// <summary>
        ///     Inserts an element into this data vector at a given valid index.
        /// </summary>
        /// <param name="index">The vector index.</param>
        /// <param name="element">The element to insert.</param>
        public virtual void Insert(int index, DataInfo element)
        {
            lock (SyncRoot)
            {
                // Items.Insert accepts an index equal to Count, which appends, and throws for
                // anything beyond it.
                Items.Insert(index, element);
            }
        }

        /// <summary>
        ///     Returns a data info element at a given index.
        /// </summary>
        /// <param name="index">Some valid index in the set.</param>
        /// <returns>The data info returned, or DataInfo.NullInstance if the index is out of bounds.</returns>
        public virtual DataInfo Get(int index)
        {
            lock (SyncRoot)
            {
                // Out-of-range indexes, including negative ones, give DataInfo.NullInstance
                // instead of throwing. The indexer getter inherits this.
                if (index >= 0 && index < Count)
                {
                    return Items[index];
                }

                return DataInfo.NullInstance;
            }
        }

        /// <summary>
        ///     Returns the first element in this sequence that matches the given time.
        /// </summary>
        /// <param name="time">A time value to compare each DataInfo element to.</param>
        /// <returns>The first DataInfo object that matches or an ArgumentException.</returns>
        public DataInfo Get(TimeSpan time)
        {
            lock (SyncRoot)
            {
                foreach (var item in Items)
                {
                    // TimeSpan equality is exact to the tick, so a time that differs by one tick
                    // is not found. With duplicate times, the first in list order wins.
                    if (item.Time == time)
                    {
                        return item;
                    }
                }

                // Unlike the index lookup, a miss here throws rather than returning
                // DataInfo.NullInstance.
                throw new ArgumentException("Could not find element with that time value.");
            }
        }

        /// <summary>
        ///     Sets the value of an element at a given index to the data parameter.
        /// </summary>
        /// <param name="index">The index to set the value to.</param>
        /// <param name="data">The data to set the elements value to.</param>
        public virtual void Set(int index, DataInfo data)
        {
            lock (SyncRoot)
            {
                if (index >= 0)
                {
                    // An index equal to Count appends, so vector[Count] = x grows the vector by
                    // one. Anything beyond Count throws.
                    if (index == Count)
                    {
                        Items.Add(data);
                    }
                    else if (index < Count)
                    {
                        Items[index] = data;
                    }
                    else
                    {
                        throw new IndexOutOfRangeException(
                            $"Can't set a value for an index [{index}] that does not exist. Number of elements that exists: {Count}");
                    }
                }
                else
                {
                    throw new IndexOutOfRangeException(
                        "Invalid index. Must be positive and less than the number of elements.");
                }
            }
        }

        /// <summary>
        ///     Clears all items out of this collection.
        /// </summary>
        public virtual void Clear()
        {
            lock (SyncRoot)
            {
                Items.Clear();
            }
        }

        /// <summary>
        ///     Adds a term to every element in this vector, resulting in a new DataVector.<br />Example: (3.0, 2.0,
        ///     1.0).AddElementwiseBy(4.0) == (7.0, 6.0, 5.0)<br />This process also clones every element, so changing the values in the returned
        ///     DataVector will not impact this one.<br />This does not impact the underlying cumsum in the case of
        ///     DataVectorCS.<br />
        /// </summary>
        /// <param name="term">The value to add elementwise to.</param>
        /// <returns>A new DataVector that has all the same times, but added values to the underlying elements.</returns>
        public virtual IDataVector AddElementwiseBy(double term)
        {
            lock (SyncRoot)
            {
                DataVector newDataVector = new DataVector();
                // The result is always a plain DataVector, even when this is called on a subclass.
                // A non-numeric element throws and the partly built result is discarded. An empty
                // vector gives an empty result.
                for (var i = 0; i < Count; i++)
                {
                    // Value is changed on the clone, so this vector's element keeps its value, and
                    // the time is carried over unchanged.
                    var copy = Items[i].Clone();

                    if (copy.IsNumeric)
                    {
                        copy.Value += term;
                        newDataVector.Add(copy);
                    }
                    else
                    {
                        throw new Exception("Cannot add elementwise if not every element is a numeric.");
                    }
                }

                return newDataVector;
            }
        }

        /// <summary>
        ///     Divides every element in this vector by some divisor, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).DivideElementwiseBy(2.0) == (2.0, 1.0, .5)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Be careful of DividingByZero double.NaN exceptions will occur.
        /// </summary>
        /// <param name="divisor">The value by which to divide each element in this vector.</param>
        /// <returns>A new DataVector that has the same times but divided values out of this vector.</returns>
        public virtual IDataVector DivideElementwiseBy(double divisor)
        {
            lock (SyncRoot)
            {
                DataVector newDataVector = new DataVector();
                for (var i = 0; i < Count; i++)
                {
                    var copy = Items[i].Clone();

                    if (copy.IsNumeric)
                    {
                        // Double division never throws: 4.0 / 0.0 gives positive infinity and 0.0
                        // / 0.0 gives NaN, and these values land in the result.
                        copy.Value /= divisor;
                        newDataVector.Add(copy);
                    }
                    else
                    {
                        throw new Exception("Cannot add elementwise if not every element is a numeric.");
                    }
                }

                return newDataVector;
            }
        }

        /// <summary>
        ///     Multiplies every element in a DataVector by some factor, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).MultiplyElementwiseBy(2.0) == (8.0, 4.0, 2.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        /// </summary>
        /// <param name="factor">The value by which to multiply each element in this vector.</param>
        /// <returns>A new DataVector that has the same times but multiplied values out of this vector.</returns>
        public virtual IDataVector MultiplyElementwiseBy(double factor)
        {
            lock (SyncRoot)
            {
                DataVector newDataVector = new DataVector();
                for (var i = 0; i < Count; i++)
                {
                    var copy = Items[i].Clone();

                    if (copy.IsNumeric)
                    {
                        // Example: (4.0, 2.0, 1.0) times 2.0 gives (8.0, 4.0, 2.0), with each time
                        // kept from the source element.
                        copy.Value *= factor;
                        newDataVector.Add(copy);
                    }
                    else
                    {
                        throw new Exception("Cannot add elementwise if not every element is a numeric.");
                    }
                }

                return newDataVector;
            }
        }

        /// <summary>
        ///     Adds each element of this DataVector to another DataVector elementwise, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).AddElementwiseBy((1.0, 2.0, 3.0)) == (5.0, 4.0, 4.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Both lists must be the same size, or an exception will be thrown.
        /// </summary>
        /// <param name="other">Another, same size, DataVector to add to this vector on an element by element basis.</param>
        /// <returns>A new DataVector that has the same times but added values of this vector.</returns>
        public virtual IDataVector AddElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                // Lengths must match. Elements are then paired by position, not by time, and the
                // times of the result come from this vector.
                if (Count != other.Count)
                {
                    throw new Exception("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector newDataVector = new DataVector();
                for (var i = 0; i < Count; i++)
                {
                    var copy = Items[i].Clone();

                    if (copy.IsNumeric)
                    {
                        // Only this vector's element is checked with IsNumeric. The other vector
                        // is read with Get, which gives DataInfo.NullInstance for an out-of-range
                        // index.
                        copy.Value += other.Get(i).Value;
                        newDataVector.Add(copy);
                    }
                    else
                    {
                        throw new Exception("Cannot add elementwise if not every element is a numeric.");
                    }
                }

                return newDataVector;
            }
        }

        /// <summary>
        ///     Will subtract a double from each element in this DataVector, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).Add(2.0) == (2.0, 0.0, -1.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        /// </summary>
        /// <param name="term">The double value to subtract from each element of this vector.</param>
        /// <returns>A new DataVector that has the same times but subtracted values of this vector.</returns>
        public virtual IDataVector SubtractElementwiseBy(double term)
        {
            lock (SyncRoot)
            {
                // AddElementwiseBy is virtual, so on a subclass this goes to its override.
                // Example: (4, 2, 1) minus 2 gives (2, 0, -1).
                return AddElementwiseBy(-term);
            }
        }

        /// <summary>
        ///     Subtracts a DataVector from the current DataVector elementwise, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).Add((1.0, 2.0, 3.0)) == (3.0, 0.0, -2.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Both lists must be the same size, or an exception will be thrown.
        /// </summary>
        /// <param name="other">The DataVector that will be subtracted from this vector.</param>
        /// <returns>A new DataVector that has the same times but subtracted values of this vector.</returns>
        public virtual IDataVector SubtractElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                if (Count != other.Count)
                {
                    throw new Exception("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector newDataVector = new DataVector();
                for (var i = 0; i < Count; i++)
                {
                    var copy = Items[i].Clone();

                    if (copy.IsNumeric)
                    {
                        // Example: (4, 2, 1) minus (1, 2, 3) gives (3, 0, -2); the times come from
                        // this vector.
                        copy.Value -= other.Get(i).Value;
                        newDataVector.Add(copy);
                    }
                    else
                    {
                        throw new Exception("Cannot add elementwise if not every element is a numeric.");
                    }
                }

                return newDataVector;
            }
        }

        /// <summary>
        ///     Multiplies each element of this DataVector to another DataVector elementwise, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).MultiplyiElementwiseBy((1.0, 2.0, 3.0)) == (4.0, 4.0, 3.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Both lists must be the same size, or an exception will be thrown.
        /// </summary>
        /// <param name="other">The vector that will be multiplied by this vector elementwise.</param>
        /// <returns>A new DataVector that has the same times but multiplied values of this vector.</returns>
        public virtual IDataVector MultiplyElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                if (Count != other.Count)
                {
                    throw new Exception("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector newDataVector = new DataVector();
                for (var i = 0; i < Count; i++)
                {
                    var copy = Items[i].Clone();

                    if (copy.IsNumeric)
                    {
                        copy.Value *= other.Get(i).Value;
                        newDataVector.Add(copy);
                    }
                    else
                    {
                        throw new Exception("Cannot add elementwise if not every element is a numeric.");
                    }
                }

                return newDataVector;
            }
        }

        /// <summary>
        ///     Divides each element of this DataVector to another DataVector elementwise, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).Divideby((1.0, 2.0, 3.0)) == (4.0, 1.0, .333333)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Both lists must be the same size, or an exception will be thrown.
        ///     <br />Be careful of Division By Zero. double.NaN exceptions will occur.
        /// </summary>
        /// <param name="other">The vector that will be divided by this vector elementwise.</param>
        /// <returns>A new DataVector that has the same times but divided values of this vector.</returns>
        public virtual IDataVector DivideElementwiseBy(IDataVector other)
        {
            lock (SyncRoot)
            {
                if (Count != other.Count)
                {
                    throw new Exception("Cannot multiply vectors elementwise because they are of in-equal lengths.");
                }

                DataVector newDataVector = new DataVector();
                for (var i = 0; i < Count; i++)
                {
                    var copy = Items[i].Clone();

                    if (copy.IsNumeric)
                    {
                        // Zero divisors follow double rules: 1.0 / 0.0 is positive infinity and
                        // 0.0 / 0.0 is NaN. Example: (4, 2, 1) divided by (1, 2, 3) gives (4, 1,
                        // 0.333...).
                        copy.Value /= other.Get(i).Value;
                        newDataVector.Add(copy);
                    }
                    else
                    {
                        throw new Exception("Cannot add elementwise if not every element is a numeric.");
                    }
                }

                return newDataVector;
            }
        }

        /// <summary>
        ///     GetInterval returns a new DataVector that only has DataInfo elements in the range provided by the argument
        ///     interval.
        /// </summary>
        /// <param name="interval">The interval to copy their DataInfo elements from.</param>
        /// <returns>
        ///     A new DataVector with the elements in the range, empty if none were in the range.
        /// </returns>
        public virtual IDataVector GetInterval(TimeInterval interval)
        {
            lock (SyncRoot)
            {
                DataVector ret = new DataVector();

                foreach (var item in this)
                {
                    // The test is inclusive at both ends. Matching elements are added without
                    // Clone, unlike the arithmetic methods.
                    if (item.Time >= interval.Start && item.Time <= interval.End)
                    {
                        ret.Add(item);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        ///     GetInterval returns a new DataVector that only has DataInfo elements up to and including the range provided by the
        ///     argument interval.
        /// </summary>
        /// <param name="endTime">The timespan to stop copying elements from.</param>
        /// <returns>
        ///     A new DataVector with the elements in the range, empty if none were in the range.
        /// </returns>
        public virtual IDataVector GetIntervalUpTo(TimeSpan endTime)
        {
            lock (SyncRoot)
            {
                DataVector ret = new DataVector();

                foreach (var item in this)
                {
                    // An element whose time equals endTime is included.
                    if (item.Time <= endTime)
                    {
                        ret.Add(item);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        ///     Clones this DataVector by adding every element to a new DataVector.
        /// </summary>
        /// <returns>A new DataVector holding all the DataInfos of this one.</returns>
        public IDataVector Clone()
        {
            lock (SyncRoot)
            {
                DataVector clonedDataVector = new DataVector();
                // Elements are copied without Clone, and the result is a plain DataVector even
                // when this is a subclass.
                clonedDataVector.AddRange(this);
                return clonedDataVector;
            }
        }

        /// <summary>
        ///     Adds two DataVectors elementwise together.
        ///     <br />
        ///     <br />
        ///     Tip: Can add even if the right DataVector is of a proper subtype.
        /// </summary>
        /// <param name="A">Any valid DataVector List</param>
        /// <param name="B">Any valid DataVector List</param>
        /// <returns>
        ///     A new DataVector with elements added elementwise, otherwise if the DataVectors are not the same length it
        ///     throws an exception.
        /// </returns>
        public static DataVector operator +(IDataVector A, DataVector B)
        {
            // The as-cast yields null when A's method returns an IDataVector that is not a
            // DataVector; no exception is raised here.
            return A.AddElementwiseBy(B) as DataVector;
        }

        /// <summary>
        ///     Adds a double value elementwise to the DataVector, resulting in a new DataVector.
        /// </summary>
        /// <param name="vector">Any valid DataVector List</param>
        /// <param name="term">Any double value</param>
        /// <returns>A new DataVector that has all the same times, but added values to the underlying elements.</returns>
        public static DataVector operator +(DataVector vector, double term)
        {
            return vector.AddElementwiseBy(term) as DataVector;
        }

        /// <summary>
        ///     Adds a double value elementwise to the DataVector, resulting in a new DataVector.
        /// </summary>
        /// <param name="term">Any double value</param>
        /// <param name="vector">Any valid DataVector List</param>
        /// <returns>A new DataVector that has all the same times, but added values to the underlying elements.</returns>
        public static DataVector operator +(double term, DataVector vector)
        {
            return vector.AddElementwiseBy(term) as DataVector;
        }

        /// <summary>
        ///     Subtracts a DataVector from the current DataVector elementwise, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).Add((1.0, 2.0, 3.0)) == (3.0, 0.0, -2.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Both lists must be the same size, or an exception will be thrown.
        /// </summary>
        /// <param name="A">The DataVector that will be subtracted from this vector.</param>
        /// <param name="B">The DataVector that will be subtracted from this vector.</param>
        /// <returns>A new DataVector that has the same times but subtracted values of this vector.</returns>
        public static DataVector operator -(IDataVector A, DataVector B)
        {
            return A.SubtractElementwiseBy(B) as DataVector;
        }

        /// <summary>
        ///     Will subtract a double from each element in this DataVector, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).Add(2.0) == (2.0, 0.0, -1.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        /// </summary>
        /// <param name="vector">Any valid DataVector to subtract the term from.</param>
        /// <param name="term">The double value to subtract from each element of this vector.</param>
        /// <returns>A new DataVector that has the same times but subtracted values of this vector.</returns>
        public static DataVector operator -(DataVector vector, double term)
        {
            return vector.AddElementwiseBy(-term) as DataVector;
        }

        /// <summary>
        ///     Divides every element in this vector by some divisor, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).DivideElementwiseBy(2.0) == (2.0, 1.0, .5)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Be careful of DividingByZero double.NaN exceptions will occur.
        /// </summary>
        /// <param name="vector">Any valid DataVector to perform the division operation.</param>
        /// <param name="divisor">The value by which to divide each element in this vector.</param>
        /// <returns>A new DataVector that has the same times but divided values out of this vector.</returns>
        public static DataVector operator /(DataVector vector, double divisor)
        {
            return vector.DivideElementwiseBy(divisor) as DataVector;
        }

        /// <summary>
        ///     Divides each element of this DataVector to another DataVector elementwise, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).Divideby((1.0, 2.0, 3.0)) == (4.0, 1.0, .333333)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Both lists must be the same size, or an exception will be thrown.
        ///     <br />Be careful of Division By Zero. double.NaN exceptions will occur.
        /// </summary>
        /// <param name="vector">Any valid DataVector to perform the division operation.</param>
        /// <param name="other">Any valid DataVector to perform the division operation.</param>
        /// <returns>A new DataVector that has the same times but divided values of this vector.</returns>
        public static DataVector operator /(DataVector vector, DataVector other)
        {
            return vector.DivideElementwiseBy(other) as DataVector;
        }

        /// <summary>
        ///     Multiplies every element in a DataVector by some factor, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).MultiplyElementwiseBy(2.0) == (8.0, 4.0, 2.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        /// </summary>
        /// <param name="vector">Any valid DataVector to perform the multiplication operation.</param>
        /// <param name="factor">The value by which to multiply each element in this vector.</param>
        /// <returns>A new DataVector that has the same times but multiplied values out of this vector.</returns>
        public static DataVector operator *(DataVector vector, double factor)
        {
            return vector.MultiplyElementwiseBy(factor) as DataVector;
        }

        /// <summary>
        ///     Multiplies each element of this DataVector to another DataVector elementwise, resulting in a new DataVector.
        ///     <br />Example: (4.0, 2.0, 1.0).MultiplyiElementwiseBy((1.0, 2.0, 3.0)) == (4.0, 4.0, 3.0)
        ///     <br />This process also clones every element, so changing the values in the returned DataVector will not impact
        ///     this one.
        ///     <br />This does not impact the underlying cumsum in the case of DataVectorCS.
        ///     <br />Both lists must be the same size, or an exception will be thrown.
        /// </summary>
        /// <param name="A">Any valid DataVector to perform the multiplication operation.</param>
        /// <param name="B">Any valid DataVector to perform the multiplication operation.</param>
        /// <returns>A new DataVector that has the same times but multiplied values of this vector.</returns>
        public static IDataVector operator *(DataVector A, DataVector B)
        {
            // Unlike the other operators, this one returns IDataVector, so no cast is needed and
            // none can produce null.
            return A.MultiplyElementwiseBy(B);
        }

        /// <summary>
        ///     A simple overload that just redirects to the real check equality.
        /// </summary>
        /// <param name="other">A valid IDataVector</param>
        /// <returns>A call to DataVector.Equals()</returns>
        public bool Equals(IDataVector other)
        {
            // Overload resolution picks the two-argument Equals declared in this class, so the
            // comparison is element by element.
            return Equals(this, other);
        }

        /// <summary>
        ///     Returns the first element in this vector that has a time after or equal to the provided time.
        /// </summary>
        /// <param name="time">The time to compare to each time in the DataVector.</param>
        /// <returns>The first valid DataInfo element or a null object otherwise.</returns>
        public DataInfo GetFirstAfter(TimeSpan time)
        {
            lock (SyncRoot)
            {
                foreach (var item in Items)
                {
                    // This scans in list order and returns the first element at or after the time.
                    // That is the earliest such time only if the vector is sorted by time.
                    if (item.Time >= time)
                    {
                        return item;
                    }
                }

                return DataInfo.NullInstance;
            }
        }

        /// <summary>
        ///     Gets the index of the first item in the vector that has a time after or equal to the provided time.
        /// </summary>
        /// <param name="time">The time to check against each element's time.</param>
        /// <returns>The first valid index found, or -1 if no element has a time after the parameter.</returns>
        public int GetIndexOfFirstAfter(TimeSpan time)
        {
            lock (SyncRoot)
            {
                for (var i = 0; i < Items.Count; i++)
                {
                    // This uses the same test as GetFirstAfter. A result of -1 means no element
                    // has a time at or after the argument, which includes the empty case.
                    if (Items[i].Time >= time)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        ///     Returns a string representation of this DataVector
        /// </summary>
        /// <returns>A string representation of this data vector.</returns>
        public override string ToString()
        {
            // The output is "Count: n" followed by one "time - value" line per element. No lock is
            // taken while the elements are read.
            var ret = new StringBuilder("Count: " + Count + "\n");
            foreach (var data in this)
            {
                ret.AppendLine(data.Time + " - " + data.GetValueString());
            }

            return ret.ToString();
        }

        /// <summary>
        /// Used to check equality of two objects, comparing data vectors element by element.
        /// </summary>
        /// <param name="x">any object, but data vectors are compared by their elements</param>
        /// <param name="y">any object, but data vectors are compared by their elements</param>
        /// <returns>true if the two objects are equal, false otherwise</returns>
        public bool Equals(object x, object y)
        {
            //Refernece the same object in memory
            if (ReferenceEquals(x, y)) return true;

            //Check for null object references
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                // A null on only one side is unequal; two nulls were already caught as the same
                // reference.
                return false;
            }

            //cast both objects and get their counts and loop through comparing each item
            if (x is IDataVector dataVectorThis && y is IDataVector dataVectorOther)
            {
                // Counts are compared first, then elements pairwise in order, so equal contents in
                // a different order do not count as equal.
                if (dataVectorThis.Count != dataVectorOther.Count) return false;
                for (var i = 0; i < dataVectorThis.Count; i++)
                {
                    var itemA = dataVectorThis[i];
                    var itemB = dataVectorOther[i];
                    if (!itemA.Equals(itemB)) return false;
                }

                return true;
            }

            //Revert to system behavior if the object passed in isn't of type Data Vector
            return x.Equals(y);
        }

        public int GetHashCode(object x)
        {
            // x must be a DataVector: any other type makes the cast throw InvalidCastException,
            // and a null x throws NullReferenceException. The hash is built from the count and
            // the element hashes in order, unchecked, and wraps on overflow.
            var vector = (DataVector)x;
            return vector.Items.GetHashCodeAggregate(vector.Count);
        }
    }
}
