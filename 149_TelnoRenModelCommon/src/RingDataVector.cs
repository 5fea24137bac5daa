namespace TelnoRen.Model.Common
{
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// Provides a garbage-collection friendly ring buffer for data packages.
	/// </summary>
	public class RingDataVector : DataVector
	{
		#region Fields
		
		/// <summary>
		/// Fixed at construction; the ring never holds more than this many elements, and every
		/// physical slot index below is taken modulo it, so it must be positive.
		/// </summary>
		readonly int _capacity;
		/// <summary>
		/// Physical slot in base storage of the most recently added element.
		/// </summary>
		int _newestIndex;
		/// <summary>
		/// Physical slot of the oldest element. Relative index i maps to slot (_oldestIndex + i) %
		/// Capacity, e.g. capacity 4, oldest 2, i 3 gives slot 1.
		/// </summary>
		int _oldestIndex;
		
		#endregion
		
		#region Construction
		
		/// <summary>
		/// Initializes a new instance of <see cref="RingDataVector"/>.
		/// </summary>
		/// <param name="capacity">Specifies the maximum capacity the vector will hold.</param>
		public RingDataVector(int capacity)
		{
			this._capacity = capacity;
		}
		
		#endregion
		
		#region Properties

		/// <summary>
		/// Returns the capacity of the vector.
		/// </summary>
		public int Capacity
		{
			get { return _capacity; }
		}
		
		/// <summary>
		/// Returns the first element in the ring, i.e. the oldest DataInfo.
		/// </summary>
		public override DataInfo FirstElement
		{
			get
			{
				lock (SyncRoot)
				{
					// Maps the oldest element to its physical slot in base storage.
					return base.Elements[_oldestIndex % this.Capacity];
				}
			}
		}
		
		/// <summary>
		/// Returns the last element in the ring, i.e. the newest DataInfo.
		/// </summary>
		public override DataInfo LastElement
		{
			get 
			{
				lock (SyncRoot)
				{
					if (Count == 0)
					{
						throw new Exception("Can't read LastElement when RingDataVector is empty!");
					}

					// _newestIndex is the slot written by the last Add, which after wrapping can
					// be lower than _oldestIndex.
					return base.Elements[_newestIndex % this.Capacity];
				}
			}
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Adds a new package to the end of vector. The package *must* be timestamped later than the currently last element so that OrderedElements works as expected.
		/// </summary>
		/// <param name="element">Data package</param>
		public override void Add(DataInfo element)
		{
			// When full, the oldest slot is overwritten in place. The indexes are reassigned
			// explicitly afterwards, replacing the shifts RingRemove and RingInsert make. With
			// capacity 3 holding A,B,C, adding D puts it in slot 0, sets newest 0 and oldest 1, so
			// the read order becomes B,C,D.
			lock (SyncRoot)
			{
				// While not full, base.Add appends, so physical order equals temporal order and
				// _oldestIndex stays 0.
				if (this.Count + 1 <= this.Capacity)
				{
					base.Add(element);
					_newestIndex = this.Count - 1;
				}
				else
				{
					//this is the index which to overwrite
					int newIndex = _oldestIndex;

					//remove the oldest element
					RingRemove(newIndex);
					//insert the element at the old oldest index
					RingInsert(newIndex, element);

					//set the index of the latest added element
					_newestIndex = newIndex;

					//the next oldest index is the next one after this one.
					_oldestIndex = (newIndex + 1) % this.Capacity;
				}
			}
		}
		
		/// <summary>
		/// Adds all elements of another vector at the end of the ring, overwriting the oldest elements if the ring is full.
		/// </summary>
		/// <param name="otherVector">Vector to add items from.</param>
		public override void AddRange(IDataVector otherVector)
		{
			if (otherVector == null)
				return;
			
			// One lock around the loop keeps the whole range from interleaving with other adds.
			// Add takes the same lock again, which Monitor allows on the owning thread.
			lock (SyncRoot)
			{
				// Once more than Capacity elements have been added, only the last Capacity of them
				// remain.
				var otherRing = otherVector as RingDataVector;
				IEnumerable<DataInfo> source = otherRing != null ? otherRing.Elements : otherVector.Elements;
				foreach (DataInfo element in source)
					Add(element);
			}
		}
		
		/// <summary>
		/// Index 0 is the oldest element and Count - 1 the newest.
		/// </summary>
		public override DataInfo Get(int relativeIndex)
		{
			lock (SyncRoot)
			{
				if (relativeIndex >= Count)
					throw new ArgumentOutOfRangeException("relativeIndex");

				// With capacity 5, oldest 3 and relative index 4, this reads slot 2.
				return base.Get((_oldestIndex + relativeIndex) % this.Capacity);
			}
		}
		
		/// <summary>
		/// Returns a new DataVector with data packages taken inside the given intervals.
		/// </summary>
		/// <param name="interval">Interval to get packages in.</param>
		/// <returns>New vector with packages inside the given interval.</returns>
		public override IDataVector GetInterval(TimeInterval interval)
		{

			lock (SyncRoot)
			{
				// The result is an unbounded DataVector, not a ring.
				var vector = new DataVector();

				// Enumerates oldest to newest; both interval ends are inclusive.
				foreach (DataInfo element in this)
				{
					if (element.Time >= interval.Start && element.Time <= interval.End)
						vector.Add(element);
				}

				return vector;
			}
		}

		/// <summary>
		/// Returns a new DataVector with all the data packages.
		/// </summary>
		/// <returns>New data vector with all data packages in this ring.</returns>
		public DataVector GetVector()
		{
			lock (SyncRoot)
			{
				var vector = new DataVector();

				// Copies in temporal order, so the result starts with the oldest element.
				foreach (DataInfo element in this)
				{
					vector.Add(element);
				}

				return vector;
			}
		}

		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value added with the provided <paramref name="term"/>.
		/// </summary>
		/// <param name="term">Term to add to each element.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector AddElementwiseBy(double term)
		{
			lock (SyncRoot)
			{
				var r = new RingDataVector(this.Capacity);
				// The base works on the physical storage order, not the ring order.
				IDataVector added = base.AddElementwiseBy(term);
				r.AddRange(added);
				// Copying both indexes makes the new ring read its slots in the same relative
				// order as this one.
				r._oldestIndex = this._oldestIndex;
				r._newestIndex = this._newestIndex;

				return r;
			}
		}
		
		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value added with the provided values in the <paramref name="other"/> vector.
		/// </summary>
		/// <param name="other">Vector to get values from to add with.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector AddElementwiseBy(IDataVector other)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value subtracted with the provided <paramref name="term"/>.
		/// </summary>
		/// <param name="term">Term to subtract from each element.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector SubtractElementwiseBy(double term)
		{
			// Same construction as AddElementwiseBy(double): new ring, base result added, indexes
			// copied.
			var r = new RingDataVector(this.Capacity);
			IDataVector subtracted = base.SubtractElementwiseBy(term);
			r.AddRange(subtracted);
			r._oldestIndex = this._oldestIndex;
			r._newestIndex = this._newestIndex;

			return r;
		}

		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value subtracted with the provided values in the <paramref name="other"/> vector.
		/// </summary>
		/// <param name="other">Vector to get values from to subtract with.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector SubtractElementwiseBy(IDataVector other)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value multiplied with the provided <paramref name="factor"/>.
		/// </summary>
		/// <param name="factor">Factor to multiply each element with.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector MultiplyElementwiseBy(double factor)
		{
			var r = new RingDataVector(this.Capacity);
			IDataVector multiplied = base.MultiplyElementwiseBy(factor);
			r.AddRange(multiplied);
			r._oldestIndex = this._oldestIndex;
			r._newestIndex = this._newestIndex;

			return r;
		}

		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value multiplied with the provided values in the <paramref name="factor"/> vector.
		/// </summary>
		/// <param name="factor">Vector to get values from to multiply with.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector MultiplyElementwiseBy(IDataVector factor)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value divided with the provided <paramref name="divisor"/>.
		/// </summary>
		/// <param name="divisor">Term to use for dividing each element.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector DivideElementwiseBy(double divisor)
		{
			var r = new RingDataVector(this.Capacity);
			IDataVector divided = base.DivideElementwiseBy(divisor);
			r.AddRange(divided);
			r._oldestIndex = this._oldestIndex;
			r._newestIndex = this._newestIndex;

			return r;
		}
		
		/// <summary>
		/// Returns a new RingDataVector with each of the packages Elements.Value divided by the provided values in the <paramref name="other"/> vector.
		/// </summary>
		/// <param name="other">Vector with divisors for each element using its index.</param>
		/// <returns>A new RingDataVector.</returns>
		public RingDataVector DivideElementwiseBy(IDataVector other)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clears all elements in the ring.
		/// </summary>
		public override void Clear()
		{
			lock (SyncRoot)
			{
				base.Clear();
				// Resetting both indexes to 0 makes the next Add go through the append path again,
				// starting at slot 0.
				_oldestIndex = 0;
				_newestIndex = 0;
			}
		}
		
		public static RingDataVector ConvertFrom(DataVector original, int ringCapacity)
		{
			if (original == null)
				throw new ArgumentNullException();
			// Rejects a capacity below the original length, so AddRange never has to overwrite
			// anything while copying.
			if (ringCapacity < 0 || ringCapacity < original.Count)
				throw new ArgumentException("Ring capacity must be non-zero and no shorter than the original length in order to not lose data. Make the capacity larger or the original smaller.");
			
			RingDataVector v = new RingDataVector(ringCapacity);
			v.AddRange(original);
			
			return v;
		}
		
		#endregion
		
		#region IList implementation
		
		/// <summary>
		/// Returns a read-only elements list from within the temporal order of the elements.
		/// </summary>
		public new IList<DataInfo> Elements
		{
			get
			{
				lock (SyncRoot)
				{
					// A fresh list per call, in temporal order; later adds do not change the
					// returned snapshot.
					var elements = new List<DataInfo>();

					foreach (DataInfo info in this)
					{
						elements.Add(info);
					}

					return elements.AsReadOnly();
				}
			}
		}
		
		/// <summary>
		/// Not supproted as the ring buffer should only add new items at the end, no inserts allowed. Doing so would defy the role as a ring buffer. Use an ordinary <see cref="DataVector"/> if you want inserts.
		/// </summary>
		public override void AddRange(IDataVector otherVector, int startIndex)
		{
			throw new NotSupportedException("A ring vector should not insert elements. It defies its role. Only add elements to the end of the ring.");
		}
		
		/// <summary>
		/// Not supported as the ring buffer should only add new items at the end, no inserts allowed. Doing so would defy the role as a ring buffer. Use an ordinary <see cref="DataVector"/> if you want inserts.
		/// </summary>
		public override void AddRange(IDataVector otherVector, int startIndex, int endIndex)
		{
			throw new NotSupportedException("A ring vector should not insert elements. It defies its role. Only add elements to the end of the ring.");
		}
		
		/// <summary>
		/// Not supported as the ring buffer should only add new items at the end, no inserts allowed. Doing so would defy the role as a ring buffer. Use an ordinary <see cref="DataVector"/> if you want inserts.
		/// </summary>
		public override void Insert(int index, DataInfo element)
		{
            throw new NotImplementedException();
		}
		
		/// <summary>
		/// Used only by Add on the full path, right after RingRemove freed the same physical slot.
		/// The index must be below Capacity and not beyond Count.
		/// </summary>
		void RingInsert(int index, DataInfo element)
		{
			lock (SyncRoot)
			{
				if (index >= Capacity || index > Count)
					throw new ArgumentOutOfRangeException("index");

				// The index is already below Capacity, so the modulo leaves it unchanged.
				base.Insert(index % Capacity, element);
				_oldestIndex = (_oldestIndex + 1) % Capacity;
				_newestIndex = (_newestIndex + 1) % Capacity;
			}
		}
		
		/// <summary>
		/// Not supported; elements cannot be removed from the ring.
		/// </summary>
		/// <param name="index">Relative index to remove.</param>
		public override void Remove(int index)
		{
            throw new NotImplementedException();
		}
		
		/// <summary>
		/// Takes a physical slot, not an index relative to the oldest element.
		/// </summary>
		void RingRemove(int index)
		{
			lock (SyncRoot)
			{
				if (index >= this.Count)
					throw new ArgumentOutOfRangeException("index");
				
				base.Remove(index % Capacity);
				_newestIndex = (_newestIndex - 1) % Capacity;
			}
		}
		
		/// <summary>
		/// Not supported as a ring buffer should never remove elements.
		/// </summary>
		public override void RemoveRange(int startIndex, int count)
		{
			throw new NotSupportedException("A ring vector should not remove elements. It defies its role. Only add elements to the end of the ring.");
		}
		
		/// <summary>
		/// Mofifies an existing element in the ring.
		/// </summary>
		/// <param name="index">Relative index to update.</param>
		/// <param name="element">The new element to replace the existing.</param>
		public override void Set(int index, DataInfo element)
		{
			lock (SyncRoot)
			{
				if (index >= Count)
					throw new ArgumentOutOfRangeException("index");

				// Converts the relative index to its physical slot before writing.
				base.Set((_oldestIndex + index) % this.Capacity, element);
			}
		}
		
		/// <summary>
		/// Gets or sets a value in the ring by its relative index (based from the oldest to the newest element, 0 is the oldest one).
		/// </summary>
		public override DataInfo this[int index]
		{
			get 
			{ 
				// Get and Set check bounds again under the lock; this check runs without it.
				if (index >= this.Count)
					throw new ArgumentOutOfRangeException("index");
				
				return Get(index);
			}
			
			set 
			{ 
				if (index >= this.Count)
					throw new ArgumentOutOfRangeException("index");

				Set(index, value);
			}
		}
		#endregion
		
		#region IEnumerator implementation
		
		/// <summary>
		/// Gets an enumerator of the ring.
		/// </summary>
		/// <returns>Returns a temporally ordered enumerator of this ring, e.g. the oldest first and the newest last.</returns>
		public override IEnumerator<DataInfo> GetEnumerator()
		{
			// As an iterator, the lock is taken on the first MoveNext and held until the loop ends
			// or the enumerator is disposed. foreach disposes it.
			lock (SyncRoot)
			{
				// Count is read again on each pass, and Get takes the lock again on the same
				// thread.
				for (var i = 0; i < Count; i++)
				{
					yield return Get(i);
				}
			}
		}
		
		#endregion
	}
}
