/*
 * Adapts SmtpClient's event-based SendAsync into an awaitable Task that honours a
 * CancellationToken. SendMailExAsync runs the adapter on a thread-pool thread. The adapter passes
 * a fresh TaskCompletionSource as UserState and completes it from a one-shot SendCompleted
 * handler. A cancelled token is turned into a SendAsyncCancel call.
 */
using System;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Services.Communication.EMail
{
    public static class SendMailEx
    {
        public static Task SendMailExAsync(this SmtpClient @this, MailMessage message, CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => SendMailExImplAsync(@this, message, token));
        }

        private static async Task SendMailExImplAsync(SmtpClient client, MailMessage message, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            SendCompletedEventHandler handler = null;
            handler = async (s, e) =>
                          {
                              client.SendCompleted -= handler;
                              await Task.Yield();

                              // Checking the tcs identity rejects completions that belong to
                              // another send on the same client. Task.Yield means the result is
                              // set after the event call returns.
                              if (e.UserState != tcs)
                                  tcs.TrySetException(new InvalidOperationException("Unexpected UserState"));
                              else if (e.Cancelled)
                                  tcs.TrySetCanceled();
                              else if (e.Error != null)
                                  tcs.TrySetException(e.Error);
                              else
                                  tcs.TrySetResult(true);
                          };

            client.SendCompleted += handler;
            try
            {
                client.SendAsync(message, tcs);
                // Cancellation calls SendAsyncCancel; the handler then sees Cancelled, and
                // TrySetCanceled makes the await throw TaskCanceledException. The registration is
                // released once the task ends.
                using (token.Register(client.SendAsyncCancel))
                    await tcs.Task;
            }
            finally
            {
                // Removing the handler again here covers SendAsync throwing before any completion
                // fires; removing it twice is harmless.
                client.SendCompleted -= handler;
            }
        }
    }
}
