/*
 * Stops a thread by waiting up to a timeout for it to end on its own, then aborting it and waiting
 * briefly again if it is still running.
 */
using System;
using System.Threading;

using TelnoRen.Services.Logging;

namespace TelnoRen.Common
{
    public static class ThreadHelper
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMilliseconds(500);

        public static bool TryWaitThenAbortThread(Thread thread)
        {
            return TryWaitThenAbortThread(thread, DefaultTimeout);
        }

        public static bool TryWaitThenAbortThread(Thread thread, TimeSpan timeout)
        {
            // A null or already finished thread counts as success.
            if (thread == null || !thread.IsAlive)
            {
                return true;
            }

            var success = thread.Join(timeout);
            if (!success)
            {
                if (thread.ThreadState == ThreadState.WaitSleepJoin)
                {
                    Log.General.Debug("Timed out waiting for a sleeping thread [" + thread.Name + "]. Aborting thread.");
                }
                else
                {
                    Log.General.Debug("Timed out waiting for thread to end gracefully [" + thread.Name + "]. Aborting thread.");
                }
                thread.Abort();
                // Gives the abort up to one second to take effect; this result is ignored.
                thread.Join(TimeSpan.FromSeconds(1));
            }

            // True only when the thread ended within the timeout; an aborted thread yields false.
            return success;
        }
    }
}
