using System;

namespace TelnoRen.Utilities.Threads.CustomDispatcher
{
    /// <summary>
    /// Recurring timers on a dispatcher thread. Adding fills the cookie that names the timer;
    /// removing stops it and clears the cookie, so removing twice does nothing.
    /// </summary>
    public interface ITimerService
    {
        void AddRecurringTimer(ref int cookie, TimeSpan period, Action callback);

        void RemoveRecurringTimer(ref int cookie);
    }
}
