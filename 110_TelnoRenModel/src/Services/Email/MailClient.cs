/*
 * Builds HTML lesson and video-link messages from embedded templates, and sends them through an
 * email provider made by the factory. Placeholders such as {golfername}, {body} and {facility} are
 * filled by plain string replacement, one after another. Because of that, inserted text holding a
 * later placeholder token would be replaced too, and inserted values are not HTML-escaped. The
 * private SendEmailAsync creates a configured provider for each send and disposes it once the send
 * finishes. SendTestMailAsync instead uses a provider the caller supplies and wraps its
 * synchronous failures in MailException.
 */
using System.Net.Mail;
using System.Reflection;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Services.Email.Providers;

namespace TelnoRen.Model.Services.Email;

[UsedImplicitly]
public static class MailClient
{
    /// <summary>
    /// The method is not async, so template, address and attachment errors are thrown straight to
    /// the caller rather than through the returned task. MailAddressCollection.Add throws
    /// FormatException for an address it cannot parse.
    /// </summary>
    public static Task SendLessonMailAsync(IEmailProviderFactory                emailProviderFactory, string facility, string studentName, string toEmail, IEnumerable<string>? carbonCopy, string subject, string body, IEnumerable<Attachment>? attachments, CancellationToken ct)
    {
        var            htmlBody    = EmbeddedResourceUtils.GetResourceFileString(Assembly.GetExecutingAssembly(), "LessonMailTemplate.html")
                                                          .Replace("{golfername}", studentName)
                                                          .Replace("{body}", body)
                                                          .Replace("{facility}", facility)
                                                          .Replace("{productname}", ProductInformation.ProductName);

        MailMessage message = new()
                              {
                                  IsBodyHtml   = true,
                                  Subject      = subject,
                                  Body         = htmlBody,
                                  BodyEncoding = System.Text.Encoding.Default,
                              };
        message.To.Add(toEmail);
        if (carbonCopy is not null)
        {
            foreach (string cc in carbonCopy)
            {
                message.CC.Add(cc);
            }
        }

        if (attachments is not null)
        {
            // The caller's Attachment objects are added as they are and become part of this
            // message.
            foreach (Attachment attachment in attachments)
            {
                message.Attachments.Add(attachment);
            }
        }

        // The task is returned without awaiting, so send failures surface when the caller awaits
        // it.
        return SendEmailAsync(emailProviderFactory, message, ct);
    }

    /// <summary>
    /// Only exceptions thrown while building the message or starting the send are wrapped in
    /// MailException. A fault inside the returned task reaches the awaiting caller unwrapped.
    /// </summary>
    public static Task SendTestMailAsync(IEmailProvider emailProvider, string to, string subject, string body, CancellationToken cancellationToken = new CancellationToken())
    {
        try
        {
            // IsBodyHtml is left false, so the body is sent as plain text.
            MailMessage message = new MailMessage { Subject = subject, Body = body };
            message.To.Add(to);
            Task task = emailProvider.SendEmailAsync(message, cancellationToken);
            return task;
        }
        catch (Exception error)
        {
            throw new MailException(error);
        }
    }

    /// <summary>
    /// The subject is always the product name followed by " Lesson", and the link is inserted as
    /// its AbsoluteUri. No body encoding is set here, unlike the lesson mail.
    /// </summary>
    public static Task SendYouTubeMailAsync(IEmailProviderFactory emailProviderFactory, string facility, string studentName, string description, string recipient, Uri link, CancellationToken cancellationToken)
    {
        var htmlBody = EmbeddedResourceUtils.GetResourceFileString(Assembly.GetExecutingAssembly(), "YouTubeMailTemplate.html")
                                            .Replace("{golfername}", studentName)
                                            .Replace("{description}", description)
                                            .Replace("{facility}", facility)
                                            .Replace("{youtubelink}", link.AbsoluteUri)
                                            .Replace("{productname}", ProductInformation.ProductName);

        MailMessage message = new()
                              {
                                  Subject    = $"{ProductInformation.ProductName} Lesson",
                                  Body       = htmlBody,
                                  IsBodyHtml = true,
                              };

        message.To.Add(recipient);

        return SendEmailAsync(emailProviderFactory, message, cancellationToken);
    }

    /// <summary>
    /// The using declaration disposes the provider after the await completes, whether the send
    /// succeeds or throws.
    /// </summary>
    private static async Task SendEmailAsync(IEmailProviderFactory emailProviderFactory, MailMessage mailMessage, CancellationToken cancellationToken)
    {
        using var emailProvider = emailProviderFactory.CreateConfigured();
        await emailProvider.SendEmailAsync(mailMessage, cancellationToken);
    }
}
