using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Utils.Extensions {
	public static class EnumerableExtensions {
		public static IEnumerable<T> Concat<T>(this IEnumerable<T> seq, T item) {
			if(seq is null) {
				throw new ArgumentNullException(nameof(seq));
			}

			return seq.Concat(new[] { item });
		}

		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> seq) {
			return seq ?? new T[ 0 ];
		}

		/// <summary>
		/// Next(Count) throws when the list is empty, since its upper bound must be positive.
		/// </summary>
		public static TElement Random<TElement>(this List<TElement> sequence) {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			return sequence[ ThreadSafeRandom.Random.Next(sequence.Count) ];
		}

		/// <summary>Tests if a given value is contained in the sequence, using a default equality comparer.</summary>
		public static bool IsAnyOf<T>(this T value, params T[] sequence) {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			return sequence.Contains(value);
		}

		/// <summary>Tests if a given value is between the bounds of another two, inclusive.</summary>
		public static bool IsBetween<T>(this T value, T lower, T upper) where T : IComparable<T> {
			if(value is null) {
				throw new ArgumentNullException(nameof(value));
			}

			return value.CompareTo(lower) >= 0 && value.CompareTo(upper) <= 0;
		}

		/// <summary>Method returns distinct elements from a sequence by using the default equality comparer to compare values.</summary>
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) {
			if(source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			return Enumerable.DistinctBy(source, keySelector);
		}

		/// <summary>Concatenates the old sequence, but without the intersection of both sequences.</summary>
		public static IEnumerable<T> DisjointSet<T>(this IEnumerable<T> a, IEnumerable<T> b, IEqualityComparer<T> comp = null) {
			if(a == null) {
				throw new ArgumentNullException(nameof(a));
			}

			if(b == null) {
				throw new ArgumentNullException(nameof(b));
			}

			comp = comp ?? EqualityComparer<T>.Default;
			return a.Concat(b).Except(a.Intersect(b, comp), comp);
		}

		/// <summary>
		/// Goes through the items in the first sequence. If an item matches one found in the second sequence,
		/// then the first matching item from the second sequence will be yielded in its place.
		/// If a match is not found, then the item will be yielded as-is.
		///
		/// Equality between an item in sequence "a" and an item in sequence "b" is defined as
		/// <tt>comp.Equals(item_a, item_b)</tt>.
		/// </summary>
		public static IEnumerable<T> Replace<T>(this IEnumerable<T> a, IEnumerable<T> b, IEqualityComparer<T> comp = null) {
			if(a == null) {
				throw new ArgumentNullException(nameof(a));
			}

			if(b == null) {
				throw new ArgumentNullException(nameof(b));
			}

			comp = comp ?? EqualityComparer<T>.Default;
			foreach(T va in a) {
				// For each item in a, find a item in b that is equal to a.
				// Cache in the list, just in case we want to enumerate more than once.
				var bItems = b.Where(vb => comp.Equals(va, vb)).ToList();
				if(bItems.Any()) {
					// If there was a b item that was found to be equal, then yield b's item instead.
					yield return bItems.First();
				} else {
					// No b item was found. Yield a's item as is.
					yield return va;
				}
			}
		}

		/// <summary>Equivalent to (sequence == null || sequence.Any() == false)</summary>
		public static bool IsNullOrEmpty<TElement>(this IEnumerable<TElement> sequence) {
			return sequence == null || sequence.Any() == false;
		}

		/// <summary>Equivalent to (sequence.Any() == false)</summary>
		public static bool IsEmpty<TElement>(this IEnumerable<TElement> sequence) {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			return sequence.Any() == false;
		}

		/// <summary>Returns the index of the sequence that is matches the predicate, or -1 if not found.</summary>
		public static int FirstIndexBy<TElement>(this IEnumerable<TElement> sequence, Predicate<TElement> by) {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			if(by == null) {
				throw new ArgumentNullException(nameof(by));
			}

			int index = 0;
			foreach(var item in sequence) {
				if(item == null) {
					index++;
					continue;
				}

				if(by(item)) {
					return index;
				}

				index++;
			}
			return -1;
		}

		/// <summary>Returns the index of the sequence that is matches the predicate, or -1 if not found.</summary>
		public static int LastIndexBy<TElement>(this IEnumerable<TElement> sequence, Predicate<TElement> by) {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			if(by == null) {
				throw new ArgumentNullException(nameof(by));
			}

			// The index found in the reversed sequence is mapped back to a forward position. With
			// 5 elements, reversed index 1 becomes 5 - 1 - 1 = 3.
			int reversedIndex = sequence.Reverse().FirstIndexBy(by);
			return reversedIndex == -1 ? -1 : sequence.Count() - 1 - reversedIndex;
		}

		/// <summary>Takes up to the maximum of the last events.</summary>
		public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> items, int maxEvents) {
			if(items == null) {
				throw new ArgumentNullException(nameof(items));
			}

			return items.Reverse().Take(maxEvents).Reverse();
		}

		/// <summary>Returns the first instance of the index of smallest value from a given sequence.</summary>
		public static int MinIndexBy<TElement, TMappedValue>(this IEnumerable<TElement> sequence,
			Func<TElement, TMappedValue> by, int startIndex = 0)
			where TMappedValue : IComparable<TMappedValue> {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			if(by == null) {
				throw new ArgumentNullException(nameof(by));
			}
			int index = -1;
			var memoBestSeen = default(TMappedValue);
			int currentIndex = -1;
			foreach(var element in sequence) {
				currentIndex++;
				if(Equals(element, default(TElement))) {
					continue;
				}

				if(currentIndex < startIndex) {
					continue;
				}

				TMappedValue memoValue = by(element);
				// The index == -1 test makes the first qualifying element the starting best
				// whatever default(TMappedValue) compares as.
				if(memoValue.CompareTo(memoBestSeen) < 0 || index == -1) {
					index = currentIndex;
					memoBestSeen = memoValue;
				}
			}
			return index;
		}

		/// <summary>Returns the index of the largest value from a given sequence.</summary>
		public static int MaxIndexBy<TElement, TMappedValue>(this IEnumerable<TElement> sequence,
			Func<TElement, TMappedValue> by, int startIndex = 0)
			where TMappedValue : IComparable<TMappedValue> {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			if(by == null) {
				throw new ArgumentNullException(nameof(by));
			}
			int index = -1;
			var memoBestSeen = default(TMappedValue);
			int currentIndex = -1;
			foreach(var element in sequence) {
				currentIndex++;
				if(Equals(element, default(TElement))) {
					continue;
				}

				if(currentIndex < startIndex) {
					continue;
				}

				TMappedValue memoValue = by(element);
				if(memoValue.CompareTo(memoBestSeen) > 0 || index == -1) {
					index = currentIndex;
					memoBestSeen = memoValue;
				}
			}
			return index;
		}

		/// <summary>Returns the largest index from a given sequence using default comparer.</summary>
		public static int MaxIndex<T>(this IEnumerable<T> sequence) where T : IComparable<T> {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			int index = -1;
			var memoBestSeen = default(T);
			int currentIndex = 0;

			foreach(var element in sequence) {
				if(element.CompareTo(memoBestSeen) > 0 || index == -1) {
					index = currentIndex;
					memoBestSeen = element;
				}

				currentIndex++;
			}

			return index;
		}

		/// <summary>Returns the index of the smallest value from a given sequence using default comparer.</summary>
		public static int MinIndex<T>(this IEnumerable<T> sequence) where T : IComparable<T> {
			if(sequence == null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			int index = -1;
			var memoBestSeen = default(T);
			int currentIndex = 0;

			foreach(var element in sequence) {
				if(element.CompareTo(memoBestSeen) < 0 || index == -1) {
					index = currentIndex;
					memoBestSeen = element;
				}

				currentIndex++;
			}

			return index;
		}

		/// <summary>
		///     Returns a sequence of unique values from the original sequence. There are no guarantees that the order of
		///     the specific elements will be preserved as a representative under a tie.
		/// </summary>
		public static IEnumerable<T> OnlyUnique<T>(this IEnumerable<T> source) {
			if(source is null) {
				throw new ArgumentNullException(nameof(source));
			}

			var items = new HashSet<T>();
			var uniques = new HashSet<T>();

			foreach(T item in source) {
				// uniques records every value ever seen, while items keeps only those seen exactly
				// once so far.
				if(uniques.Add(item) == true) {
					// item is a new unique.

					items.Add(item);

					// Since this item is unique so far, make sure it is in the items hash set since
					// we have to remove all non-uniques from it later.
				} else {
					items.Remove(item);
				}
			}

			foreach(T item in items) {
				yield return item;
			}
		}

		/// <summary>
		/// Each neighbouring pair is yielded once: [a, b, c] gives (a, b), (b, c). Fewer than two
		/// items yield nothing.
		/// </summary>
		public static IEnumerable<KeyValuePair<T, T>> Pairwise<T>(this IEnumerable<T> source) {
			if(source is null) {
				throw new ArgumentNullException(nameof(source));
			}

			using(var enumerator = source.GetEnumerator()) {
				if(!enumerator.MoveNext()) {
					yield break;
				}

				T previous = enumerator.Current;
				while(enumerator.MoveNext()) {
					yield return new KeyValuePair<T, T>(previous, enumerator.Current);

					previous = enumerator.Current;
				}
			}
		}

		/// <summary>
		/// This runs lazily. action only runs for items that are actually enumerated, and it runs
		/// again on each new enumeration.
		/// </summary>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> collection, Action<T> action) {
			if(collection is null) {
				throw new ArgumentNullException(nameof(collection));
			}

			if(action is null) {
				throw new ArgumentNullException(nameof(action));
			}

			foreach(var item in collection) {
				action(item);

				yield return item;
			}
		}

		public static void ForEach(this System.Collections.IEnumerable collection, Action<object> action) {
			if(collection is null) {
				throw new ArgumentNullException(nameof(collection));
			}
			if(action is null) {
				throw new ArgumentNullException(nameof(action));
			}

			foreach(object item in collection) {
				action(item);
			}
		}

		/// <summary>Appends a single item to a collection.</summary>
		public static IEnumerable<T> Append<T>(this IEnumerable<T> collection, T item) {
			collection = collection ?? new T[ 0 ];
			if(item == null) {
				throw new ArgumentNullException(nameof(item));
			}

			foreach(var i in collection) {
				yield return i;
			}

			yield return item;
		}

		/// <summary>Prepends an item before another collection.</summary>
		public static IEnumerable<T> Prepend<T>(this IEnumerable<T> collection, T item) {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			if(item == null) {
				throw new ArgumentNullException(nameof(item));
			}

			yield return item;

			foreach(var i in collection) {
				yield return i;
			}
		}

		/// <summary>Cast an IEnumerable to an observable.</summary>
		public static System.Collections.ObjectModel.ObservableCollection<T> AsObservable<T>(
			this IEnumerable<T> collection) {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			return collection as System.Collections.ObjectModel.ObservableCollection<T> ??
			       new System.Collections.ObjectModel.ObservableCollection<T>(collection);
		}

		/// <summary>Returns an IEnumerable as a HashSet. This will create a new HashSet if the type is not already a HashSet.</summary>
		public static HashSet<T> AsHashSet<T>(this IEnumerable<T> collection) {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			return collection as HashSet<T> ?? new HashSet<T>(collection);
		}

		public static T ArgMax<T, TValue>(this IEnumerable<T> collection, Func<T, TValue> function)
			where TValue : IComparable<TValue> {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return ArgComp(collection, function, GreaterThan);
		}

		private static bool GreaterThan<T>(T first, T second) where T : IComparable<T> {
			if(first == null) {
				throw new ArgumentNullException(nameof(first));
			}

			return first.CompareTo(second) > 0;
		}

		public static T ArgMin<T, TValue>(this IEnumerable<T> collection, Func<T, TValue> function)
			where TValue : IComparable<TValue> {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return ArgComp(collection, function, LessThan);
		}

		public static TObject MaxBy<TObject, TMapBy>(this IEnumerable<TObject> collection,
			Func<TObject, TMapBy> function) where TMapBy : IComparable<TMapBy> {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return collection.ArgMax(function);
		}

		public static TObject MinBy<TObject, TMapBy>(this IEnumerable<TObject> collection,
			Func<TObject, TMapBy> function) where TMapBy : IComparable<TMapBy> {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return collection.ArgMin(function);
		}

		/// <summary>
		/// MinBy keeps the first element at the smallest distance, so the earliest of two equally
		/// near elements is returned. An empty input returns default(TElement).
		/// </summary>
		public static TElement GetNearestBy<TElement>(this IEnumerable<TElement> elements, uint targetValue,
			Func<TElement, uint> function) {
			if(elements == null) {
				throw new ArgumentNullException(nameof(elements));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return elements.MinBy(element => MelraLin.Utils.Math.MathUtils.AbsDiff(targetValue, function(element)));
		}

		public static TElement GetNearestBy<TElement>(this IEnumerable<TElement> elements, int targetValue,
			Func<TElement, int> function) {
			if(elements == null) {
				throw new ArgumentNullException(nameof(elements));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return elements.MinBy(element => MelraLin.Utils.Math.MathUtils.AbsDiff(targetValue, function(element)));
		}

		public static TElement GetNearestBy<TElement>(this IEnumerable<TElement> elements, long targetValue,
			Func<TElement, long> function) {
			if(elements == null) {
				throw new ArgumentNullException(nameof(elements));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return elements.MinBy(element => MelraLin.Utils.Math.MathUtils.AbsDiff(targetValue, function(element)));
		}

		public static TElement GetNearestBy<TElement>(this IEnumerable<TElement> elements, ulong targetValue,
			Func<TElement, ulong> function) {
			if(elements == null) {
				throw new ArgumentNullException(nameof(elements));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			return elements.MinBy(element => MelraLin.Utils.Math.MathUtils.AbsDiff(targetValue, function(element)));
		}

		private static bool LessThan<T>(T first, T second) where T : IComparable<T> {
			if(first == null) {
				throw new ArgumentNullException(nameof(first));
			}

			return first.CompareTo(second) < 0;
		}

		/// <summary>
		/// The first item is always taken as the starting best, and later items replace it only
		/// when accept is strictly true, so ties keep the earliest. An empty collection returns
		/// default(T).
		/// </summary>
		private static T ArgComp<T, TValue>(IEnumerable<T> collection, Func<T, TValue> function,
			Func<TValue, TValue, bool> accept) where TValue : IComparable<TValue> {
			if(collection == null) {
				throw new ArgumentNullException(nameof(collection));
			}

			if(function == null) {
				throw new ArgumentNullException(nameof(function));
			}

			if(accept == null) {
				throw new ArgumentNullException(nameof(accept));
			}

			bool seenFirst = false;
			var memoBestSeen = default(T);
			var memoValue = default(TValue);
			foreach(var item in collection) {
				var value = function(item);
				if(seenFirst == false || accept(value, memoValue)) {
					memoBestSeen = item;
					memoValue = value;
					seenFirst = true;
				}
			}

			return memoBestSeen;
		}

		/// <summary>Takes a range of items like LINQ's Take(), but specifies a starting index as well.</summary>
		public static IEnumerable<T> TakeRange<T>(this IEnumerable<T> sequence, int startIndex, int endIndex) {
			if(sequence is null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			return sequence.Where((e, i) => i >= startIndex && i <= endIndex);
		}

		/// <summary>Takes a range of items like LINQ's Take(), but specifies a starting index as well.</summary>
		/// <param name="condition">If the item does not match the condition, then it will not be in the result.</param>
		public static IEnumerable<T> TakeRange<T>(this IEnumerable<T> sequence, int startIndex, int endIndex,
			Func<T, int, bool> condition) {
			if(sequence is null) {
				throw new ArgumentNullException(nameof(sequence));
			}

			if(condition is null) {
				throw new ArgumentNullException(nameof(condition));
			}

			return sequence.Where((e, i) => i >= startIndex && i <= endIndex && condition(e, i));
		}

		/// <summary>Selects a random element from a list.</summary>
		public static T GetRandomElement<T>(this IEnumerable<T> list) {
			if(list is null) {
				throw new ArgumentNullException(nameof(list));
			}

			int count = list.Count();
			if(count == 0) {
				return default(T);
			}

			int index = ThreadSafeRandom.Random.Next(list.Count());

			// Only enumerate the enumerable twice if it are sufficiently small enough to be cache local.
			// Otherwise, the ElementAt will cause a double cache miss.
			const int cacheLocal = 100;
			// For 100 or fewer elements the enumerator is walked by hand. Larger counts use
			// ElementAt.
			if(count <= cacheLocal) {
				// Count is fairly cache-local.
				// Trade performance of counting for performance of single indexing into a very large hashtable where we don't
				// care about cache-locality on a per-element basis.
				using(var enumerator = list.GetEnumerator()) {
					// The loop moves index + 1 times and counting down to -1 stops on element
					// index. For index 2 it stops on the third element.
					while(index >= 0 && enumerator.MoveNext()) {
						index--;
					}

					return enumerator.Current;
				}
			}

			return list.ElementAt(index);
		}

		/// <summary>Returns a random index of an IEnumerable, or -1 if there are no elements.</summary>
		public static int GetRandomIndex<T>(this IEnumerable<T> list) {
			if(list is null) {
				throw new ArgumentNullException(nameof(list));
			}

			int count = list.Count();
			return count == 0 ? -1 : ThreadSafeRandom.Random.Next(0, count);
		}

		/// <summary>Tests if the two collections are identical. Order does not matter.</summary>
		public static bool IsEquivalentTo<T>(this IEnumerable<T> first, IEnumerable<T> second) {
			if(first == null != (second == null)) {
				return false;
			}

			if(!ReferenceEquals(first, second)) {
				if(first.Count() != second.Count()) {
					return false;
				}

				// Equal ref or both are empty.
				if(first.Count() != 0 && HaveMismatchedElement(first, second)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>Tests if two collections are non equal.</summary>
		private static bool HaveMismatchedElement<T>(IEnumerable<T> first, IEnumerable<T> second) {
			if(first is null) {
				throw new ArgumentNullException(nameof(first));
			}

			if(second is null) {
				throw new ArgumentNullException(nameof(second));
			}

			int firstNullCount;
			var firstElementCounts = GetElementCounts(first, out firstNullCount);

			int secondNullCount;
			var secondElementCounts = GetElementCounts(second, out secondNullCount);

			if(firstNullCount != secondNullCount) {
				return true;
			}

			// Looking up only the first sequence's keys is enough. The totals are equal, so a key
			// found only in the second would leave some first-key count short.
			foreach(var key in firstElementCounts) {
				firstNullCount = key.Value;
				// A missing key leaves the out value at 0, so it counts as a mismatch against a
				// positive count.
				secondElementCounts.TryGetValue(key.Key, out secondNullCount);
				if(firstNullCount != secondNullCount) {
					return true;
				}
			}

			return false;
		}

		/// <summary>Returns a sequence of elements, together with the number of times they appear in the collection.</summary>
		private static Dictionary<T, int> GetElementCounts<T>(IEnumerable<T> enumerable, out int nullCount) {
			if(enumerable is null) {
				throw new ArgumentNullException(nameof(enumerable));
			}

			var elementCounts = new Dictionary<T, int>();
			nullCount = 0;
			foreach(T element in enumerable) {
				if(element == null) {
					nullCount++;
				} else {
					int nNum;
					elementCounts.TryGetValue(element, out nNum);
					nNum++;
					elementCounts[element] = nNum;
				}
			}

			return elementCounts;
		}

		/// <summary>Uses the standard aggregate hashing algorithm as suggested by Josh Bloch.</summary>
		public static int GetHashCodeAggregate<T>(this IEnumerable<T> source) {
			if(source is null) {
				throw new ArgumentNullException(nameof(source));
			}

			return source.GetHashCodeAggregate(17);
		}

		/// <summary>Uses the standard aggregate hashing algorithm as suggested by Josh Bloch.</summary>
		public static int GetHashCodeAggregate<T>(this IEnumerable<T> source, int hash) {
			if(source is null) {
				throw new ArgumentNullException(nameof(source));
			}

			foreach(T item in source) {
				// The existing hash is multiplied before each item is added, which is why the
				// order of the items matters.
				hash = (hash * 31) + item.GetHashCode();
			}

			return hash;
		}

		/// <summary>
		/// start is included and end is excluded: Range(0, 6, 2) yields 0, 2, 4. start &gt;= end
		/// yields nothing.
		/// </summary>
		public static IEnumerable<int> Range(int start, int end, int inc = 1) {
			for(int i = start; i < end; i = i + inc) {
				yield return i;
			}
		}

		public static IEnumerable<long> Range(long start, long end, long inc = 1) {
			for(long i = start; i < end; i = i + inc) {
				yield return i;
			}
		}

		public static IEnumerable<double> Range(double start, double end, double inc = 1) {
			for(double i = start; i < end; i = i + inc) {
				yield return i;
			}
		}

		/// <summary>Tests if the given collection is increasing monotonically.</summary>
		public static bool IsIncreasingMonotonically(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerIncreasingInt();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Tests if the given collection is increasing monotonically.</summary>
		public static bool IsIncreasingMonotonically(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerIncreasingLong();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Tests if the given collection is increasing monotonically.</summary>
		public static bool IsIncreasingMonotonicallyStrict(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerIncreasingStrictInt();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Tests if the given collection is increasing monotonically.</summary>
		public static bool IsIncreasingMonotonicallyStrict(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerIncreasingStrictLong();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not increase monotonically.</summary>
		public static void AssertIncreasesMonotonically(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerIncreasingInt();
			foreach(int val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not increase monotonically.</summary>
		public static void AssertIncreasesMonotonically(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerIncreasingLong();
			foreach(long val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not increase monotonically.</summary>
		public static void AssertIncreasesMonotonicallyStrict(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerIncreasingStrictInt();
			foreach(int val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not increase monotonically.</summary>
		public static void AssertIncreasesMonotonicallyStrict(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerIncreasingStrictLong();
			foreach(long val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>Tests if the given collection is decreasing monotonically.</summary>
		public static bool IsDecreasingMonotonically(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerDecreasingInt();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Tests if the given collection is decreasing monotonically.</summary>
		public static bool IsDecreasingMonotonically(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerDecreasingLong();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Tests if the given collection is decreasing monotonically.</summary>
		public static bool IsDecreasingMonotonicallyStrict(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerDecreasingStrictInt();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Tests if the given collection is decreasing monotonically.</summary>
		public static bool IsDecreasingMonotonicallyStrict(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerDecreasingStrictLong();
			return values.Select(val => checker.CheckMonotonicNext(val)).All(ok => ok);
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not Decrease monotonically.</summary>
		public static void AssertDecreasesMonotonically(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerDecreasingInt();
			foreach(int val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not Decrease monotonically.</summary>
		public static void AssertDecreasesMonotonically(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerDecreasingLong();
			foreach(long val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not Decrease monotonically.</summary>
		public static void AssertDecreasesMonotonicallyStrict(this IEnumerable<int> values) {
			var checker = new Utils.MonotonicCheckerDecreasingStrictInt();
			foreach(int val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>Throws an ArgumentException if any part of the sequence does not Decrease monotonically.</summary>
		public static void AssertDecreasesMonotonicallyStrict(this IEnumerable<long> values) {
			var checker = new Utils.MonotonicCheckerDecreasingStrictLong();
			foreach(long val in values) {
				checker.AssertMonotonicNext(val);
			}
		}

		/// <summary>
		///     Converts an enumrable into a 2D array. This method assumes the enumerables in a row-first conventional
		///     2D representation (row-major order). <c>seq</c> must have an exact number of elements to fill the matrix and
		///     must not
		///     contain any more. <c>seq</c> must not have less.
		///     <para>Runs in O(N)</para>
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException" />
		public static T[,] To2dArray<T>(this IEnumerable<T> seq, int rows, int cols) {
			if(seq is null) {
				throw new ArgumentNullException(nameof(seq));
			}

			if(rows < 1) {
				throw new ArgumentOutOfRangeException(nameof(rows), "Must be >= 1.");
			}

			if(cols < 1) {
				throw new ArgumentOutOfRangeException(nameof(cols), "Must be >= 1.");
			}

			var matrix = new T[rows, cols];

			int i = 0;
			foreach(var item in seq) {
				int curRow = i / cols;
				int curCol = i % cols;

				matrix[ curRow, curCol ] = item;
				i++;
			}

			// Only a shortfall is checked here, because any excess has already thrown inside the
			// loop.
			if(i < rows * cols) {
				throw new ArgumentOutOfRangeException(nameof(seq),
						"There is not enough data to fill the 2D array. The number of items must be exactly rows * cols.") {
					Data = {
						["rows"] = rows,
						["cols"] = cols,
						["count"] = i
					}
				};
			}

			return matrix;
		}

		/// <summary>Equivalent to seq.FirstOrDefault(), but as an out parameter.</summary>
		public static bool FirstOrDefault<T>(this IEnumerable<T> source, Predicate<T> predicate, out T result) {
			foreach(T item in source) {
				if(predicate(item)) {
					result = item;
					return true;
				}
			}

			result = default(T);

			// "out T" is "iffy". This returns false...unless found.
			return false;
		}

		/// <summary>If all elements are the same and not equal to null, then this will return that value.</summary>
		public static T? AllEqual<T>(this IEnumerable<T?> sequence, T? other,
				System.Collections.IEqualityComparer comparer = null)
			where T : struct, IComparable {
			return sequence.Unanimous(other, comparer);
		}

		/// <summary>If all elements are the same, then this will return that value, otherwise this will return other.</summary>
		public static T? Unanimous<T>(this IEnumerable<T?> sequence, T? other,
				System.Collections.IEqualityComparer comparer = null)
			where T : struct, IComparable {
			object returnValue = null;
			foreach(var item in sequence) {
				if(returnValue == null) {
					returnValue = item;
				} else if(comparer != null) {
					if(comparer.Equals(returnValue, item) == false) {
						return other;
					}
				} else if(returnValue.Equals(item) == false) {
					return other;
				}
			}

			// returnValue holds a boxed T or null, so the cast back to T? cannot fail.
			var result = (T?)returnValue;
			if(result == null) {
				return other;
			}

			return result;
		}

		/// <summary>If all elements are the same and not equal to null, then this will return that value.</summary>
		public static T AllEqual<T>(this IEnumerable<T> sequence, T other, System.Collections.IEqualityComparer comparer = null)
			where T : class, IComparable {
			return sequence.Unanimous(other, comparer);
		}

		/// <summary>If all elements are the same, then this will return that value, otherwise this will return other.</summary>
		public static T Unanimous<T>(this IEnumerable<T> sequence, T other, System.Collections.IEqualityComparer comparer = null)
			where T : class, IComparable {
			object returnValue = null;
			foreach(T item in sequence) {
				if(returnValue == null) {
					returnValue = item;
				} else if(comparer != null) {
					if(comparer.Equals(returnValue, item) == false) {
						return other;
					}
				} else if(returnValue.Equals(item) == false) {
					return other;
				}
			}

			var result = (T)returnValue;
			if(result == null) {
				return other;
			}

			return result;
		}

		/// <summary>Cast an enumerable to a list. If it is already a list, then no copy will be made.</summary>
		public static IList<T> CastOrEnumToList<T>(this IEnumerable<T> seq) {
			if(seq == null) {
				throw new ArgumentNullException(nameof(seq));
			}

			return seq as IList<T> ?? seq.ToList();
		}

		/// <summary>Skip any item that equals the default item.</summary>
		public static IEnumerable<T> WhereNotDefault<T>(this IEnumerable<T> seq) {
			if(seq == null) {
				throw new ArgumentNullException(nameof(seq));
			}

			return seq.Where(v => !v.IsDefault());
		}

		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> seq) where T : class {
			return seq.WhereNotDefault();
		}
	}
}
