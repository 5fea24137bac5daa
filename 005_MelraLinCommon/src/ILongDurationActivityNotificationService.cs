/*
 * Defines a service that is told when a long-running activity starts and ends, and an extension
 * that turns that enter/leave pair into an IDisposable scope for a using block.
 */
using JetBrains.Annotations;
using System;
using System.Reactive.Disposables;

namespace MelraLin.Common
{
    public interface ILongDurationActivityNotificationService
    {
        ILongDurationActivityCookie EnterLongDurationActivity();

        /// <summary>
        /// Takes the cookie that EnterLongDurationActivity returned.
        /// </summary>
        void LeaveLongDurationActivity(ILongDurationActivityCookie cookie);
    }

    public static class ILongDurationActivityNotificationServiceExtensions
    {
        public static IDisposable CreateScope([CanBeNull] this ILongDurationActivityNotificationService networkActivityService)
        {
            // A null service gives a no-op scope, so callers need no null check.
            if (networkActivityService == null)
                return Disposable.Empty;

            var cookie = networkActivityService.EnterLongDurationActivity();

            // Disposing the scope passes the captured cookie back to Leave.
            return Disposable.Create(() => networkActivityService.LeaveLongDurationActivity(cookie));
        }
    }
}
