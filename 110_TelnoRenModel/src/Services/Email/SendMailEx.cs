/*
 * Adds a cancellable, awaitable send to SmtpClient by bridging its SendAsync call and
 * SendCompleted event to a Task.
 */
using System;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.Services.Email;

public static class SendMailEx
{
    public static Task SendMailExAsync(this SmtpClient @this, MailMessage message, CancellationToken token = default)
    {
        // Runs on the thread pool; a token already cancelled before Task.Run starts cancels the
        // task without sending.
        return Task.Run(() => SendMailExImplAsync(@this, message, token), token);
    }

    private static async Task SendMailExImplAsync(SmtpClient client, MailMessage message, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();

        // The TaskCompletionSource doubles as the user state, so the handler can tell its own
        // completion from any other send on the same client.
        var tcs = new TaskCompletionSource<bool>();
        SendCompletedEventHandler? handler = null;
        handler = async (_, e) =>
        {
            client.SendCompleted -= handler;
            // Yields so the task is completed away from the client's completion callback rather
            // than inline in it.
            await Task.Yield();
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
            // Registered only after SendAsync has started and disposed when the method leaves, so
            // a cancel after completion no longer reaches the client.
            using var registration = token.Register(client.SendAsyncCancel);
            await tcs.Task;
        }
        finally
        {
            // Unsubscribes again in case SendAsync threw and the handler never ran.
            client.SendCompleted -= handler;
        }
    }
}
