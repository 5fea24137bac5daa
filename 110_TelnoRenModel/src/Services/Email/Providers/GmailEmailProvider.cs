/*
 * Sends a MailMessage through the injected GmailService after overwriting its sender with the
 * configured address, and logs how long the send took. Every exception, including one from an
 * invalid sender address, is rethrown wrapped in MailException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Utilities.YouTube;

namespace TelnoRen.Model.Services.Email.Providers;

public sealed class GmailEmailProvider : IEmailProvider
{
    private readonly GmailService _gmailService;
    private readonly string _emailFrom;

    /// <summary>
    /// emailFrom must be neither null nor empty, or ArgumentException is thrown; the service is
    /// stored as given.
    /// </summary>
    public GmailEmailProvider([NotNull] GmailService gmailService, string emailFrom)
    {
        ArgumentException.ThrowIfNullOrEmpty(emailFrom);

        _emailFrom = emailFrom;
        _gmailService = gmailService;
    }

    public async Task SendEmailAsync(MailMessage message, CancellationToken cancellationToken = default)
    {
        try
        {
            // Overwrites any sender already set on the message.
            message.From = new MailAddress(_emailFrom);

            var start = DateTime.Now;
            Log.General.Debug($"Sending mail to: {message.To} from: {message.From}");
            await _gmailService.SendEmail(message).ConfigureAwait(false);
            Log.General.Debug($"Mail successfully sent to {message.To} in {DateTime.Now.Subtract(start)}");
        }
        catch (Exception e)
        {
            throw new MailException(e);
        }
    }

    public void Dispose()
    {
        //NOP there is nothing to dispose
    }
}
