using System;

namespace MelraLin.Utils.Utils
{
    /// <summary>
    /// Checks a sequence value by value for a monotonic order. The first value is always accepted;
    /// each later one is compared with the last accepted value, and only an accepted value becomes
    /// the new last one.
    /// </summary>
    public abstract class MonotonicChecker<T> where T : IComparable<T>
    {
        private bool _hasLast;
        private T _last;

        /// <summary>
        /// True when the order holds between the previous value and next, given the result of
        /// next.CompareTo(previous).
        /// </summary>
        protected abstract bool IsInOrder(int comparison);

        protected abstract string OrderDescription { get; }

        public bool HasLast => _hasLast;

        public T Last => _last;

        public bool CheckMonotonicNext(T next)
        {
            if (_hasLast && !IsInOrder(next.CompareTo(_last)))
            {
                return false;
            }

            _last = next;
            _hasLast = true;
            return true;
        }

        /// <summary>
        /// Throws an ArgumentException when next breaks the order.
        /// </summary>
        public void AssertMonotonicNext(T next)
        {
            var previous = _last;
            if (!CheckMonotonicNext(next))
            {
                throw new ArgumentException($"Value {next} after {previous} is not {OrderDescription}.", nameof(next));
            }
        }

        public void Reset()
        {
            _hasLast = false;
            _last = default;
        }
    }
}
