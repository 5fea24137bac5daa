/*
 * Sends a MailMessage through an SmtpClient supplied from outside and owns that client, so Dispose
 * releases it, and only once. The sender is always overwritten with the configured address, and
 * every exception, cancellation included, is rethrown wrapped in MailException.
 */
#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Services.Email.Providers;

namespace TelnoRen.Model.Services.Email.Providers;

public sealed class SmtpEmailProvider : IEmailProvider
{
    private readonly SmtpClient? _smtpClient;
    private readonly string _emailFrom;
    private bool _disposed;
    /// <summary>
    /// Exposes the held client within the assembly; this provider still disposes it.
    /// </summary>
    internal SmtpClient? SmtpClient => _smtpClient;

    public SmtpEmailProvider(SmtpClient? smtpClient, string emailFrom)
    {
        ArgumentException.ThrowIfNullOrEmpty(emailFrom);

        _emailFrom = emailFrom;
        _smtpClient = smtpClient;
    }

    public async Task SendEmailAsync(MailMessage message, CancellationToken cancellationToken = default)
    {
        try
        {
            message.From = new MailAddress(_emailFrom);

            var start = DateTime.Now;
            Log.General.Debug($"Sending mail to: {message.To} from: {message.From}");
            // SendMailExAsync turns the event-based send into an awaitable one and passes the
            // token on, so cancelling the token calls SendAsyncCancel on the client.
            await _smtpClient.SendMailExAsync(message, cancellationToken).ConfigureAwait(false);
            Log.General.Debug($"Mail successfully sent to {message.To} in {DateTime.Now.Subtract(start)}");
        }
        catch (Exception e)
        {
            throw new MailException(e);
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        try
        {
            _smtpClient?.Dispose();
        }
        finally
        {
            // Set in finally so a Dispose that throws is not retried on a later call.
            _disposed = true;
        }
    }
}
