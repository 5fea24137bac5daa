/*
 * Wraps an activity service's enter and leave calls in an IDisposable, so a using block marks the
 * activity span; a null service gets a scope that does nothing.
 */
using System;
using MelraLin.Utils;

namespace MelraLin.Networking.Extensions
{
    public static class NetworkActivityServiceExtensions
    {
        public static IDisposable CreateScope(this INetworkActivityService networkActivityService)
        {
            if (networkActivityService == null)
            {
                return new DisposableAction(()=>
                {
                });
            }

            networkActivityService.EnterActivity();
            var disposable = new DisposableAction(networkActivityService.LeaveActivity);

            return disposable;
        }
    }
}
