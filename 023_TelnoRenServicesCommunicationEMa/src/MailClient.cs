/*
 * Sends application e-mail through System.Net.Mail as a static async API, using the stored
 * MailSettings. Each public sender builds a MailMessage and hands it to SendEmail. The lesson and
 * video senders first fill an embedded HTML template by string replacement. SendEmail checks the
 * settings, builds an SmtpClient through CreateClient and FormatCredentials, and awaits the send
 * via SendMailExAsync. It then disposes the message and its attachments. Any failure inside
 * SendEmail, cancellation included, leaves as a MailException whose Error comes from ParseError
 * matching text in the exception message.
 */
using TelnoRen.Common;
using TelnoRen.Installation.Info;
using TelnoRen.Model.ProgramSettings.Program;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelnoRen.Services.Logging;

namespace TelnoRen.Services.Communication.EMail
{
    public static class MailClient
    {
        /// <summary>
        /// Replacements run in the order shown, and text inserted by an earlier step is scanned by
        /// the later ones. For example, a body containing "{facility}" ends up showing the facility
        /// name. Values go into the HTML exactly as given.
        /// </summary>
        public static async Task SendLessonMail(MailSettings settings, string facility, string studentName, string toEmail,
            IEnumerable<string> carbonCopy, string subject, string body, IEnumerable<Attachment> attachments, CancellationToken ct)
        {
            // The template is read from this assembly's embedded resources on every call.
            string resource = MelraLin.Utils.EmbeddedResourceUtils.GetResourceFileString(Assembly.GetExecutingAssembly(), "LessonMailTemplate.html");
            string newBody = resource.Replace("{golfername}", studentName);
            newBody = newBody.Replace("{body}", body);
            newBody = newBody.Replace("{facility}", facility);
            newBody = newBody.Replace("{productname}", ProductInformation.ProductName);

            // This check comes after the template work, so a missing resource fails before the
            // settings are looked at. SendEmail repeats the same check for every sender.
            if (!settings.IsValid)
            {
                throw new MailException(MailError.MailSettingsIncomplete);
            }

            MailMessage mailMessage = new MailMessage(settings.Email, toEmail)
            {
                IsBodyHtml = true,
                Subject = subject,
                Body = newBody,
                BodyEncoding = Encoding.Default
            };

            // Null CC or attachment lists are skipped. Each CC string is parsed by
            // MailAddressCollection.Add, which throws FormatException on a malformed address. That
            // happens outside SendEmail's try, so it surfaces as FormatException rather than
            // MailException.
            if (carbonCopy != null)
            {
                foreach (string cc in carbonCopy)
                {
                    mailMessage.CC.Add(cc);
                }
            }

            // Added attachments become owned by the message. SendEmail disposes them after the
            // send whether it succeeded or not, so callers cannot reuse them afterwards.
            if (attachments != null)
            {
                foreach (Attachment attachment in attachments)
                {
                    mailMessage.Attachments.Add(attachment);
                }
            }

            await SendEmail(settings, mailMessage, ct);
        }

        /// <summary>
        /// Plain-text message with no template; the validity check is left to SendEmail.
        /// </summary>
        public static async Task SendTestMail(MailSettings settings, string toEmail, string subject, string body,
            CancellationToken cancellationToken)
        {
            MailMessage mailMessage = new MailMessage(settings.Email, toEmail, subject, body);
            await SendEmail(settings, mailMessage, cancellationToken);
        }

        /// <summary>
        /// link must be non-null and absolute, since AbsoluteUri is read from it. The subject is
        /// the product name followed by " Lesson", and there are no CCs or attachments.
        /// </summary>
        public static async Task SendYouTubeMail(MailSettings settings, string facility, string studentName,
            string description, string recipient, Uri link, CancellationToken cancellationToken)
        {
            string resource =
                MelraLin.Utils.EmbeddedResourceUtils.GetResourceFileString(Assembly.GetExecutingAssembly(),
                    "YouTubeMailTemplate.html");
            string newBody = resource.Replace("{golfername}", studentName);
            newBody = newBody.Replace("{description}", description);
            newBody = newBody.Replace("{facility}", facility);
            newBody = newBody.Replace("{youtubelink}", link.AbsoluteUri);
            newBody = newBody.Replace("{productname}", ProductInformation.ProductName);

            string toEmail = recipient;
            string fromEmail = settings.Email;
            string subject = $"{ProductInformation.ProductName} Lesson";
            MailMessage mailMessage = new MailMessage(fromEmail, toEmail, subject, newBody) { IsBodyHtml = true };

            await SendEmail(settings, mailMessage, cancellationToken);
        }

        /// <summary>
        /// Starts from port 587 with SSL on and keeps those values for the three named providers;
        /// only Manual takes host, port and SSL from the settings. Any exception here is rethrown
        /// as MailException(MailSettingsIncomplete), and SendEmail's catch then wraps it once more.
        /// That includes an unknown provider and a credential that cannot be formed.
        /// </summary>
        private static SmtpClient CreateClient(MailSettings settings)
        {
            try
            {
                SmtpClient smtpClient = new SmtpClient
                {
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Credentials = FormatCredentials(settings),
                    EnableSsl = true,
                    Port = 587
                };

                switch (settings.MailProvider)
                {
                    case MailProvider.Outlook:
                        smtpClient.Host = "smtp.live.com";
                        break;

                    case MailProvider.Gmail:
                        smtpClient.Host = "smtp.gmail.com";
                        break;

                    case MailProvider.Aol:
                        smtpClient.Host = "smtp.aol.com";
                        break;

                    case MailProvider.Manual:
                        smtpClient.Host = settings.SMTPAddress;
                        smtpClient.Port = settings.Port;
                        smtpClient.EnableSsl = settings.EnableSsl;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return smtpClient;
            }
            catch (Exception ex)
            {
                throw new MailException(MailError.MailSettingsIncomplete, ex);
            }
        }

        /// <summary>
        /// Credentials are chosen per provider: the full address for most, the part before "@" for
        /// Aol, and the separate Username for Manual.
        /// </summary>
        private static NetworkCredential FormatCredentials(MailSettings settings)
        {
            switch (settings.MailProvider)
            {
                case MailProvider.Outlook:
                    return new NetworkCredential(settings.Email, settings.GetDecryptedPassword());

                case MailProvider.Gmail:
                    return new NetworkCredential(settings.Email, settings.GetDecryptedPassword());

                case MailProvider.Aol:
                    return new NetworkCredential(settings.Email.Substring(0, settings.Email.IndexOf("@", StringComparison.Ordinal)), settings.GetDecryptedPassword());

                case MailProvider.Manual:
                    return new NetworkCredential(settings.Username, settings.GetDecryptedPassword());

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Checks run top to bottom and the first substring found wins, so a message holding both
        /// "5.5.1" and "5.5.2" is reported as AuthenticationFailed. Only error.Message is searched;
        /// inner exceptions are not examined.
        /// </summary>
        private static MailError ParseError(Exception error)
        {
            // Logs the whole exception through its string form, including the stack trace, not
            // just the message.
            Log.General.Debug("MailClient.ParseError(): Mail error: " + error);
            // https://smtp.live.com/default.aspx?ss=out&cc=us&id=sm&ix=i&msi=18.1.1/3.1.1/5.1.2/5.5.4
            if (error.Message.Contains("1.0.1") || error.Message.Contains("1.1.1") || error.Message.Contains("5.1.2") || error.Message.Contains("5.5.4"))
                return MailError.UnableToConnect;

            if (error.Message.Contains("4.4.2"))
                return MailError.ConnectionDroppedDuringTransmission;

            if (error.Message.Contains("4.4.7"))
                return MailError.MessageTimedOut;

            // https://smtp.live.com/default.aspx?ss=out&cc=us&id=sm&ix=i&msi=19.0.3/5.1.2/5.3.0/5.5.1/5.7.3
            if (error.Message.Contains("5.0.3") || error.Message.Contains("5.5.1")
                || error.Message.Contains("5.7.3") || error.Message.Contains("5.3.0"))
                return MailError.AuthenticationFailed;

            if (error.Message.Contains("5.1.2"))
                return MailError.DNSError;

            if (error.Message.Contains("5.5.2"))
                return MailError.AttachmentToBig;

            // These phrases are matched literally, so any other wording of the same failure falls
            // through to the later checks.
            if (error.Message.Contains("SMTP host was not found") || error.Message.Contains("Service not available, closing transmission channel"))
                return MailError.UnableToConnect;

            if (error.Message.Contains("Failure sending mail"))
                return MailError.IncorrectSettings;

            if (error.Message.Contains("An invalid character was found in the mail header"))
                return MailError.InvalidCharacterInHeader;
            
            return MailError.UnknownError;         
        }

        /// <summary>
        /// Takes ownership of mailMessage. The using blocks dispose it and the client, and the
        /// finally disposes each attachment even when the send throws or is cancelled. The outer
        /// catch wraps everything in a new MailException chosen by ParseError. That includes the
        /// MailException raised by CreateClient and the TaskCanceledException from a cancelled
        /// token.
        /// </summary>
        private static async Task SendEmail(MailSettings settings, MailMessage mailMessage, CancellationToken cancellationToken)
        {
            if (!settings.IsValid)
            {
                throw new MailException(MailError.MailSettingsIncomplete);
            }

            try
            { 
                // Taken before the client is built, so the logged duration also covers client
                // setup; it uses local clock time.
                DateTime start = DateTime.Now;
                using (SmtpClient client = CreateClient(settings))
                using (mailMessage)
                {
                    Logging.Log.General.Debug($"MailClient.SendMail(): Sending mail to: {mailMessage.To} from: {mailMessage.From}");
                    try
                    {
                        await client.SendMailExAsync(mailMessage, cancellationToken);
                        Logging.Log.General.Debug($"Mail successfully sent to {mailMessage.To} in {DateTime.Now.Subtract(start)}");
                    }
                    finally
                    {
                        foreach (Attachment attch in mailMessage.Attachments)
                        {
                            attch.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MailException(ParseError(ex), ex);
            }
        }
    }
}
