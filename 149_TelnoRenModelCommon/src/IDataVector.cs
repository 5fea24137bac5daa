namespace TelnoRen.Model.Common
{
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// Interface for handling vectors of packages sent to evaluators.
	/// </summary>
	public interface IDataVector : IEquatable<DataVector>, IEnumerable<DataInfo>
	{
		/// <summary>
		/// RingDataVector reads this index relative to its oldest element, not as a physical
		/// position.
		/// </summary>
		DataInfo this[int index] { get; set; }
		
		#region Properties
		/// <summary>
		/// Returns a list of elements in the order they were added, and not the Time-order.
		/// </summary>
		IList<DataInfo> Elements { get; }


		/// <summary>
		/// Will return the element with the earliest time/smallest index value.
		/// </summary>
		DataInfo FirstElement { get; }

		/// <summary>
		/// Will return the element with the latest time/largest index value.
		/// </summary>
		DataInfo LastElement { get; }

		/// <summary>
		/// Returns the number of elements.
		/// </summary>
		int Count { get; }
		#endregion
		
		#region Add and Remove
		/// <summary>
		/// Adds a new element to the vector.
		/// </summary>
		/// <param name="element">Element to add.</param>
		void Add(DataInfo element);
		
		/// <summary>
		/// Adds a new element at the end of this DataVector.
		/// </summary>
		/// <param name="otherVector">Vector to add items from.</param>
		void AddRange(IDataVector otherVector);
		
		/// <summary>
		/// RingDataVector throws NotSupportedException for both range overloads that take indexes;
		/// only plain AddRange appends at its end.
		/// </summary>
		void AddRange(IDataVector otherVector, int startIndex);
		
		void AddRange(IDataVector otherVector, int startIndex, int endIndex);
		
		/// <summary>
		/// DataVectorCS rebuilds both of its cumulative sum buffers after this call and after
		/// RemoveRange.
		/// </summary>
		void Remove(int index);
		
		/// <summary>
		/// RingDataVector throws NotSupportedException here; a ring only loses elements by being
		/// overwritten on Add.
		/// </summary>
		void RemoveRange(int startIndex, int count);

		void RemoveInterval(TimeInterval interval);
		
		void RemoveIntervalUpTo(TimeSpan endTime);
		
		/// <summary>
		/// RingDataVector does not accept positional inserts; elements only enter at the newest
		/// end.
		/// </summary>
		void Insert(int index, DataInfo element);
		#endregion

		#region Get & Set
		/// <summary>
		/// Gets an element by its index in the order added to the vector.
		/// </summary>
		/// <param name="index">Index of element order to retrieve.</param>
		/// <returns>Element in the order the elements was added to the vector.</returns>
		DataInfo Get(int index);
		

		/// <summary>
		/// Gets an element by its time in the vector. Will look for exact same time, not interval.
		/// </summary>
		/// <param name="time">Time to get element for.</param>
		/// <returns>Element for given time.</returns>
		DataInfo Get(TimeSpan time);
		
		/// <summary>
		/// Sets an element at given index.
		/// </summary>
		/// <param name="index">Index to overwrite.</param>
		/// <param name="data">Element to insert at given index.</param>
		void Set(int index, DataInfo data);
		#endregion
		
		#region Clear
		/// <summary>
		/// Clears all elements.
		/// </summary>
		void Clear();
		#endregion
		
		#region Additions and Multiplications
		/// <summary>
		/// Returns a vector where all the elements are added with a constant term.
		/// </summary>
		/// <param name="term">Term to add.</param>
		/// <returns>Vector with all elements added by the constant term.</returns>
		IDataVector AddElementwiseBy(double term);
		
		/// <summary>
		/// Returns a vector where all the elements are divided with a constant divisor.
		/// </summary>
		/// <param name="divisor">Divisor to use.</param>
		/// <returns>Vector with all elements divided by the constant term.</returns>
		IDataVector DivideElementwiseBy(double divisor);
		
		/// <summary>
		/// Returns a vector where all the elements are multiplied with a constant factor.
		/// </summary>
		/// <param name="factor">Factor to multiply with.</param>
		/// <returns>Vector with all elements multiplied by the constant factor.</returns>
		IDataVector MultiplyElementwiseBy(double factor);
		
		/// <summary>
		/// Returns a vector where each element is added with the element at the same index in <paramref name="other"/>.
		/// </summary>
		/// <param name="other">Vector (list) of values to add.</param>
		/// <returns>Vector with values added by their respective indexed elements in <paramref name="other"/>.</returns>
		IDataVector AddElementwiseBy(IDataVector other);
		
		/// <summary>
		/// Returns a vector where all the elements are subtracted by a constant term.
		/// </summary>
		/// <param name="term">Term to subtract.</param>
		/// <returns>Vector with all elements subtracted by the constant term.</returns>
		IDataVector SubtractElementwiseBy(double term);
		
		/// <summary>
		/// Returns a vector where each element is subtracted with the element at the same index in <paramref name="other"/>.
		/// </summary>
		/// <param name="other">Vector (list) of values to subtract.</param>
		/// <returns>Vector with values subtracted by their respective indexed elements in <paramref name="other"/>.</returns>
		IDataVector SubtractElementwiseBy(IDataVector other);
		
		IDataVector MultiplyElementwiseBy(IDataVector other);
		
		IDataVector DivideElementwiseBy(IDataVector other);
		
		/// <summary>
		/// Returns a vector with all element having times inside the given start and end time.
		/// </summary>
		/// <param name="interval">Interval for times to include elements for.</param>
		/// <returns>Vector with only elements for times in the given interval.</returns>
		IDataVector GetInterval(TimeInterval interval);
		
		/// <summary>
		/// Returns a vector with all element having times from the beginning of this vector up to <paramref name="endTime"/>.
		/// </summary>
		/// <param name="endTime">Latest time to include an element for.</param>
		/// <returns>Vector with only elements for times up to the given end time.</returns>
		IDataVector GetIntervalUpTo(TimeSpan endTime);
		#endregion
		
		#region Comparison
		/// <summary>
		/// Returns a boolean value of whether this object has the same contents as the given vector.
		/// </summary>
		/// <param name="other">Vector to compare contents to.</param>
		/// <returns>Contents are equal in this and the other vector.</returns>
		bool Equals(DataVector other);

		/// <summary>
		/// Returns a boolean value of whether the two vectors has the same contents.
		/// </summary>
		/// <param name="x">Vector to compare from.</param>
		/// <param name="y">Vector to compare to.</param>
		/// <returns>Contents are equal in the two vectors.</returns>
		bool Equals(object x, object y);
		
		/// <summary>
		/// Pairs with Equals(object, object): two vectors that compare equal there should give the
		/// same hash code here.
		/// </summary>
		int GetHashCode(object x);
		#endregion
		
		#region Searching
		/// <summary>
		/// Returns the first found data informations that holds a timestamp occurring after the given time.
		/// </summary>
		/// <param name="time">Time to find first element after.</param>
		/// <returns>First element after given time. Null as a fall back.</returns>
		DataInfo GetFirstAfter(TimeSpan time);

		/// <summary>
		/// Searches for first value in sequence after a timestamp of a milliseconds value.
		/// </summary>
		/// <param name="milliseconds">Timestamp in milliseconds.</param>
		/// <returns>Index in the sequence of elements of the first element after the timestamp.</returns>
		int GetIndexOfFirstAfter(TimeSpan milliseconds);
		#endregion

		string ToString();



	    /// <summary>
	    /// DataVectorCS and RingDataVector add their own state (sum buffers, ring indexes) on top
	    /// of DataVector, which a clone of them would also have to carry.
	    /// </summary>
	    IDataVector Clone();
	}
}
