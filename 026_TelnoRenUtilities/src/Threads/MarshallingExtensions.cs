/*
 * Runs a callback through a SynchronizationContext, or directly on the calling thread when the
 * context is null, so callers need no null check.
 */
using System.Threading;

namespace TelnoRen.Utilities.Threads
{
    public static class MarshallingExtensions
    {
        public static void TryPost(this SynchronizationContext? ctx,
            SendOrPostCallback d, object? state = null)
        {
            if (ctx is null)
                d(state);
            else
                ctx.Post(d, state);
        }

        /// <summary>
        /// With a null context the callback runs inline, so it has finished by the time this
        /// returns, as with Send.
        /// </summary>
        public static void TrySend(this SynchronizationContext? ctx,
            SendOrPostCallback d, object? state = null)
        {
            if (ctx is null)
                d(state);
            else
                ctx.Send(d, state);
        }
    }
}
