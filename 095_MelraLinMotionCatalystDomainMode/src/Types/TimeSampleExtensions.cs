using MelraLin.MotionCatalyst.DomainModel.Utils;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

public static class TimeSampleExtensions
{
	/// <summary>
	/// Gets the sample at the specified time, or the closest sample within the specified time.
	/// </summary>
	/// <param name="samples">The samples.</param>
	/// <param name="t">The time.</param>
	/// <param name="limit">The limiting time in either direction.</param>
	/// <returns>The closest sample within the limiting time if available, otherwise, the default sample.</returns>
	public static TimeSample<T> GetNearestWithinOrNull<T>(
		this IReadOnlyList<TimeSample<T>> samples,
		TimeSpan t,
		TimeSpan limit)
	{
		// Null or empty input gives the default sample, which IsDefault reports.
		if (samples is null || !samples.Any())
			return default;

		// A binary search by ticks, which expects samples ordered by Time.
		var target = samples.BinarySearchNearestBy(c => c.Time.Ticks, t.Ticks);
		// Both bounds are inclusive: with t = 10 s and limit = 1 s, times from 9 s to 11 s are
		// kept.
		if (target.Time < t - limit || target.Time > t + limit)
			target = default;

		return target;
	}
}
