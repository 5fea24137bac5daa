using System;
using MelraLin.Utils;

namespace MelraLin.ObvaNex.Client.Extensions
{
    /// <summary>
    /// Pairs entering and leaving a long-duration activity, so the leave call happens when the
    /// scope is disposed, even on an exception inside the using block.
    /// </summary>
    public static class ILongDurationActivityNotificationServiceExtensions
    {
        /// <summary>
        /// Returns an IDisposable that can be used in a 'using' statement to start a long duration activity and
        /// finish it when the using block ends.
        /// 
        /// Example: Use this inside a JobRunner extension method that accepts an activity service
        /// </summary>
        /// <param name="networkActivityService"></param>
        /// <returns></returns>
        public static IDisposable CreateScope(this ILongDurationActivityNotificationService networkActivityService)
        {
            // A null service still yields a disposable that does nothing, so callers can always
            // use the scope in a using statement.
            if (networkActivityService == null)
            {
                return new DisposableAction(() => { });
            }

            var activity = networkActivityService.EnterLongDurationActivity();

            return new DisposableAction(() => { networkActivityService.LeaveLongDurationActivity(activity); });
        }
    }
}
