using System.Threading;

namespace MelraLin.Utils
{
	/// <summary>
	/// Threadsafe counter that can be used to count references.
	/// Calls to increase or decrease the count are threadsafe.
	/// </summary>
	public class ThreadSafeCounter
	{
		/// <summary>
		/// Read and written only through Interlocked, so 64-bit updates stay atomic on 32-bit
		/// platforms too.
		/// </summary>
		long _counter;
		/// <summary>
		/// The current count.
		/// </summary>
		public long Counter => Interlocked.Read(ref _counter);

		public ThreadSafeCounter()
		{
		}

		/// <summary>
		/// Starts the count at the given value.
		/// </summary>
		public ThreadSafeCounter(long counter)
		{
			_counter = counter;
		}

		/// <summary>
		/// Increments the count by one.
		/// </summary>
		/// <returns>The result of the operation.</returns>
		public long Increase()
		{
			// Returns the new value, e.g. 0 becomes 1 and 1 is returned.
			return Interlocked.Increment(ref _counter);
		}
		/// <summary>
		/// Decrements the count by one.
		/// </summary>
		/// <returns>The result of the operation.</returns>
		public long Decrease()
		{
			return Interlocked.Decrement(ref _counter);
		}

		public override string ToString() => Counter.ToString();
	}

}
