/*
 * Implements ITimeProvider with a Stopwatch that starts at construction. Restart resets the
 * elapsed time to zero and keeps timing.
 */
using System.Diagnostics;

namespace MelraLin.Video.Filtering
{
	public sealed class StopwatchTimeProvider : ITimeProvider
	{
		private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

		public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;

		public void Restart()
		{
			_stopwatch.Restart();
		}
	}
}
