using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// A range between two bounds, kept as given; LowerBound may be above UpperBound, which callers
    /// such as MathUtils.Lerp read as a reversed range.
    /// </summary>
    public readonly struct Interval<T> : IEquatable<Interval<T>> where T : IComparable<T> {
        public Interval(T lowerBound, T upperBound) {
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public T LowerBound { get; }

        public T UpperBound { get; }

        /// <summary>
        /// Both bounds count as inside; a reversed interval contains nothing.
        /// </summary>
        public bool Contains(T value) => value.CompareTo(LowerBound) >= 0 && value.CompareTo(UpperBound) <= 0;

        public bool Equals(Interval<T> other) =>
            System.Collections.Generic.EqualityComparer<T>.Default.Equals(LowerBound, other.LowerBound) &&
            System.Collections.Generic.EqualityComparer<T>.Default.Equals(UpperBound, other.UpperBound);

        public override bool Equals(object obj) => obj is Interval<T> other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(LowerBound, UpperBound);

        public override string ToString() => $"[{LowerBound}, {UpperBound}]";
    }
}
