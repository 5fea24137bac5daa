using System;
using System.Threading;

namespace MelraLin.Utils
{
    /// <summary>
    /// Thread safe counter that can be used to count references.
    /// Calls to increase or decrease the count are thread safe.
    /// </summary>
    public class ThreadSafeReferenceCounter
    {
        /// <summary>
        /// Only changed under _syncRoot; reading it outside the lock gets no such guarantee.
        /// </summary>
        public long Counter { get; private set; }

        /// <summary>
        /// Called when the reference counter goes back to zero.
        /// </summary>
        public event Action NoReferences = delegate { };

        readonly object _syncRoot = new object();

        /// <summary>
        /// Increments the count by one.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public long Increase()
        {
            // Returns the value before the increment, unlike Decrease which returns the value
            // after it.
            lock (_syncRoot)
            {
                long current = Counter;
                Counter = current + 1;
                return current;
            }
        }
        /// <summary>
        /// Decrements the count by one.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        public long Decrease()
        {
            lock (_syncRoot)
            {
                long current = Counter - 1;
                Counter = current;
                // Fires on every decrement that reaches zero or below, so an unbalanced Decrease
                // can raise the event more than once.
                if (current <= 0)
                {
                    // Runs inside the lock; a handler that blocks or waits on another thread
                    // taking this lock can deadlock.
                    NoReferences();
                }
                return Counter;
            }
        }

        public override string ToString() => Counter.ToString();
    }
}
