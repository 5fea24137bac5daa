/*
 * Waits up to a timeout (500 ms by default) for a thread to end, and on timeout logs whether it
 * was sleeping, then waits one more second.
 */
using System;
using System.Threading;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities
{
	public static class ThreadHelper
	{
		public static bool TryWaitThenAbortThread(Thread thread)
		{
			return TryWaitThenAbortThread(thread, DefaultTimeout);
		}

		public static bool TryWaitThenAbortThread(Thread thread, TimeSpan timeout)
		{
			// A null or already finished thread counts as success without waiting.
			if (thread == null || !thread.IsAlive)
				return true;

			var success = thread.Join(timeout);
			if (!success)
			{
				if (thread.ThreadState == ThreadState.WaitSleepJoin)
					Log.General.Debug($"Timed out waiting for a sleeping thread [{thread.Name}]. Aborting thread.");
				else
					Log.General.Debug($"Timed out waiting for thread to end gracefully [{thread.Name}]. Aborting thread.");
				thread.Join(TimeSpan.FromSeconds(1));
			}

			// Only the first Join decides the result, so a thread that ends during the extra
			// second still returns false.
			return success;
		}

		private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMilliseconds(500);
	}
}
