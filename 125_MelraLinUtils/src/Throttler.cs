using System;

namespace MelraLin.Utils
{
	/// <summary>
	/// Can be used to throttle a high rate of events. For example, you can
	/// throttle the number of calls to a method per second.
	/// </summary>
	public sealed class Throttler
	{
		/// <summary>
		/// Neither field is synchronized, so one instance must not be used from several threads at
		/// once.
		/// </summary>
		readonly int? _maxOccurrences;
		readonly TimeSpan? _minTimeBetween;
		int _occurrenceCounter;
		/// <summary>
		/// MinValue makes the first call always pass the time check.
		/// </summary>
		DateTime _lastTime = DateTime.MinValue;

		/// <summary>
		/// Valid combinations of parameters:
		/// 
		/// 1) <paramref name="maxOccurrences"/> is null and <paramref name="minTimeBetween"/> is not null
		/// A specific occurrence is skipped if the time since the last occurrence is smaller than <paramref name="minTimeBetween"/>.
		/// For example, a call to a method is skipped if the last call was made 0.5 seconds earlier.
		/// 
		/// 2) <paramref name="maxOccurrences"/> is not null and <paramref name="minTimeBetween"/> is null
		/// A specific occurrence is skipped if the number of occurrences equals <paramref name="maxOccurrences"/>.
		/// For example, a call to a method is skipped if the method has already been called at least twice.
		/// 
		/// 3) both <paramref name="maxOccurrences"/> and <paramref name="minTimeBetween"/> are not null
		/// A specific occurrence is skipped if the time since the last occurrence is smaller than <paramref name="minTimeBetween"/>,
		/// OR if the number of occurrences equals <paramref name="maxOccurrences"/>.
		/// For example, a call to a method is skipped if the last call was made 0.5 seconds earlier OR the method has already been called at least twice.
		/// </summary>
		/// <param name="maxOccurrences"></param>
		/// <param name="minTimeBetween"></param>
		public Throttler(int? maxOccurrences, TimeSpan? minTimeBetween)
		{
			// With both null nothing would ever be skipped, so that combination is rejected.
			if (maxOccurrences == null && minTimeBetween == null)
			{
				throw new ArgumentException($"At least one parameter must be non-null.", nameof(minTimeBetween));
			}

			_maxOccurrences = maxOccurrences;
			_minTimeBetween = minTimeBetween;
		}

		public void Throttle(Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			// With a 0.5 s interval, a call 0.3 s after the last accepted one is skipped; skipped
			// calls do not reset the timer.
			var timeCondition = _minTimeBetween != null && DateTime.UtcNow - _lastTime < _minTimeBetween;
			// Counts only accepted calls; with a maximum of 2 the third and later calls are
			// skipped for the life of the instance.
			var occurrenceCondition = _maxOccurrences != null && _occurrenceCounter >= _maxOccurrences;
			if (timeCondition || occurrenceCondition)
			{
				return;
			}

			// State is updated before the action runs, so a throwing action still counts as an
			// occurrence.
			_lastTime = DateTime.UtcNow;
			_occurrenceCounter++;
			action();
		}
	}
}
