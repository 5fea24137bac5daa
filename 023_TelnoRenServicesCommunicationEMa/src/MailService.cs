/*
 * Older, event-driven mail sender built on SmtpClient.SendAsync rather than tasks. SendMail and
 * SendTestMail each build a message and a new SmtpClient, push the client onto Clients, subscribe
 * a completion handler and start the send. Results come back only through events: from
 * ClientSendCompleted or TestMailCompleted, or from the catch blocks when setup fails.
 * MessageInformation ties together the message, its client and the start time, and travels as the
 * send's UserState. That is how Cancel, RemoveFromMailQueue and the handlers find them. Dispose
 * cancels and disposes whatever clients are still queued.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;

namespace TelnoRen.Services.Communication.EMail
{
    public class MailService : IDisposable
    {
        #region Events

        public event Action<MessageInformation> SendMailCompleted;
        public event Action<Exception, MessageInformation, MailError> MailFailed;
        public event Action<MessageInformation> MailCancelled;
        public event Action<MessageInformation> SendingMail;
        public event Action MailSettingsIncomplete;

        public event Action<Exception, MessageInformation, MailError> TestMailFailed;
        public event Action<MessageInformation> SendTestMailCompleted;

        #endregion

        /// <summary>
        /// Grows by one per started send and shrinks by one in each completion handler. Dequeue
        /// removes the oldest entry, not the sender, so the two match only when sends finish in the
        /// order they started.
        /// </summary>
        public Queue<SmtpClient> Clients { get; } = new Queue<SmtpClient>();
        /// <summary>
        /// Holds only the most recently created client and is overwritten by each send. The client
        /// belonging to a given message is reached through MessageInformation.Client instead.
        /// </summary>
        private SmtpClient _client;

        /// <summary>
        /// Authenticates with the full address except for Aol, which uses the part before "@".
        /// There is no Manual case, so a Manual provider hits the default branch and throws. That
        /// failure is reported through TestMailFailed without sending. Completion of a started send
        /// arrives in TestMailCompleted.
        /// </summary>
        public void SendTestMail(MailSettings settings, string toEmail, string subject, string body)
        {
            MessageInformation msg = new MessageInformation();
            try
            {
                // Set message
                MailMessage message = new MailMessage(settings.Email, toEmail, subject, body);

                // Setup client
                NetworkCredential credentials = new NetworkCredential(settings.Email, settings.GetDecryptedPassword());

                _client = new SmtpClient
                {
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Port = 587,
                    EnableSsl = true,
                    Credentials = credentials
                };

                // msg is filled before the provider switch, so a throw in the switch still lets
                // the catch dispose this client, which was never queued.
                msg = new MessageInformation(message, DateTime.Now, _client);

                switch (settings.MailProvider)
                {
                    case MailProvider.Outlook:
                        _client.Host = "smtp.live.com";
                        break;

                    case MailProvider.Gmail:
                        _client.Host = "smtp.gmail.com";
                        break;

                    case MailProvider.Aol:
                        _client.Host = "smtp.aol.com";
                        _client.Credentials = new NetworkCredential(settings.Email.Substring(0, settings.Email.IndexOf("@", StringComparison.Ordinal)), settings.GetDecryptedPassword());
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                message.Subject = subject;
                message.Body = body;
                Log.General.Debug("Sending test mail to: " + message.To);
                Clients.Enqueue(_client);
                _client.SendCompleted += TestMailCompleted;
                // msg goes in as UserState and comes back as e.UserState in TestMailCompleted.
                _client.SendAsync(message, msg);
            }
            catch (Exception ex)
            {
                /* 
                 * Message:                 
                 *  The SMTP server requires a secure connection or the client was not authenticated. The server response was: Must issue a STARTTLS command first 
                 * StatusCode: 
                 *  MustIssueStartTlsFirst
                 */
                msg.Client?.Dispose();
                // If the failure came before msg was assigned, msg is the default struct with a
                // null Client and Message. Subscribers must allow for those nulls.
                TestMailFailed?.Invoke(ex, msg, ParseError(ex));
            }
        }

        /// <summary>
        /// Returns null only on the invalid-settings path. Otherwise it returns the
        /// MessageInformation, which after a setup failure is the default struct with null members;
        /// the failure itself is reported through MailFailed. Unlike CC, attachments cannot be
        /// null: a null list throws in the foreach and is reported through MailFailed.
        /// </summary>
        public MessageInformation? SendMail(MailSettings settings, string toEmail, IEnumerable<string> carbonCopy, string subject, string body, IEnumerable<Attachment> attachments)
        {
            // The early return needs a MailSettingsIncomplete subscriber. With none attached,
            // invalid settings fall through and the send is attempted anyway.
            if (!settings.IsValid && MailSettingsIncomplete != null)
            {
                MailSettingsIncomplete();
                return null;
            }

            MessageInformation msg = new MessageInformation();
            try
            {
                // Setup message
                MailMessage message = new MailMessage(settings.Email, toEmail, subject, body);

                // Add recipients                
                if (carbonCopy != null)
                    foreach (string cc in carbonCopy)
                    {
                        message.CC.Add(cc);
                    }

                // Add video
                foreach (Attachment attachment in attachments)
                {
                    message.Attachments.Add(attachment);
                }

                // Setup client
                NetworkCredential credentials = new NetworkCredential(settings.Email, settings.GetDecryptedPassword());

                _client = new SmtpClient
                {
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Port = 587,
                    EnableSsl = true,
                    Credentials = credentials
                };

                msg = new MessageInformation(message, DateTime.Now, _client);

                switch (settings.MailProvider)
                {
                    case MailProvider.Outlook:
                        _client.Host = "smtp.live.com";
                        break;

                    case MailProvider.Gmail:
                        _client.Host = "smtp.gmail.com";
                        break;

                    case MailProvider.Aol:
                        _client.Host = "smtp.aol.com";
                        _client.Credentials = new NetworkCredential(settings.Email.Substring(0, settings.Email.IndexOf("@", StringComparison.Ordinal)), settings.GetDecryptedPassword());
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                // Add subject and body
                message.Subject = subject;
                message.Body = body;
                Log.General.Debug("Sending mail to: " + message.To);
                // Queued before SendAsync, so Dispose can still reach and cancel this client while
                // the send runs.
                Clients.Enqueue(_client);
                _client.SendCompleted += ClientSendCompleted;                
                // Raised before the send starts, while it can still fail synchronously and go to
                // the catch instead.
                SendingMail?.Invoke(msg);
                _client.SendAsync(message, msg); 
                
            }
            catch (Exception ex)
            {
                /* 
                 * Message:                 
                 *  The SMTP server requires a secure connection or the client was not authenticated. The server response was: Must issue a STARTTLS command first 
                 * StatusCode: 
                 *  MustIssueStartTlsFirst
                 */
                msg.Client?.Dispose();
                MailFailed?.Invoke(ex, msg, ParseError(ex));                
            }

            return msg;
        }

        /// <summary>
        /// Static, so it acts on any MessageInformation no matter which service started the send.
        /// SendAsyncCancel makes the client complete with Cancelled set, and ClientSendCompleted
        /// turns that into MailCancelled; no event is raised here. A default MessageInformation
        /// returns at once.
        /// </summary>
        public static void Cancel(MessageInformation message)
        {
            if (message.Client == null)
                return;

            try
            {
                message.Client.SendAsyncCancel();                
                Log.General.Debug("Cancelling: " + message.Message.Subject);
            }
            catch (ObjectDisposedException oex)
            {
                /*
                 * System.ObjectDisposedException: 'Cannot access a disposed object.
                 * Object name: 'System.Net.Mail.SmtpClient'.'
                 */
                Log.General.Error(oex, $"Cancellation of mail failed. Client was already disposed");
                // Seen when the client was already disposed, for example by SafeDisposeMessage
                // after a successful send.
                return;
            }            
            catch (Exception e)
            {
                /*
                 * System.NotSupportedException: 'The InternalSendCancel operation is not supported on platforms that do not support 
                 * Thread.Abort(), such as .NET for the Windows Store.
                 * Parameter name: SendAsyncCancel'
                 */
                Log.General.Error(e, $"Cancel email failed");
            }
        }

        /// <summary>
        /// Disposes only the MailMessage and raises MailCancelled. It does not cancel the send,
        /// dispose the client, or remove anything from Clients.
        /// </summary>
        public void RemoveFromMailQueue(MessageInformation msg)
        {
            msg.Message.Dispose();
            MailCancelled?.Invoke(msg);
        }

        /// <summary>
        /// The catches sit outside the loop, so the first client that throws ends it and later
        /// clients are not reached. Clients itself is not emptied.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (SmtpClient client in Clients)
                {                    
                    client.SendAsyncCancel();
                    client.Dispose();
                }                
            }
            catch (ObjectDisposedException odex)
            {
                /*
                 * System.ObjectDisposedException: 'Cannot access a disposed object.
                 * Object name: 'System.Net.Mail.SmtpClient'.'
                 */                
                Log.General.Error(odex, $"MailService.Dispose(): Cancellation of mail failed. Client was already disposed");
            }
            catch (Exception exception)
            {
                Log.Model.Error(exception, "MailService.Dispose()");
            }
        }


        /// <summary>
        /// Only the success path disposes the message, attachments and client, through
        /// SafeDisposeMessage. On cancel or error they are left for the subscriber or for Dispose.
        /// Whatever the outcome, one entry leaves Clients.
        /// </summary>
        private void ClientSendCompleted(object sender, AsyncCompletedEventArgs e)
        {                       
            var msgInf = (MessageInformation)e.UserState;            
            if (e.Cancelled)
            {
                MailCancelled?.Invoke(msgInf);
                Log.General.Debug("Mail was cancelled");
            }                
            else if (e.Error != null)
            {
                ParseError(e.Error);
                MailFailed?.Invoke(e.Error, msgInf, ParseError(e.Error)); 
                Log.General.Debug("Mail raised an exception: " + e.Error.Message);
            }
            else
            {
                // Subscribers see the message before SafeDisposeMessage disposes it on the next
                // line, so they must not keep it for later.
                SendMailCompleted?.Invoke(msgInf);
                SafeDisposeMessage(msgInf);
                Log.General.Debug($"Mail successfully sent to {msgInf.Message.To} in {DateTime.Now.Subtract(msgInf.Time)}");
            }

            Clients.Dequeue();
        }

        /// <summary>
        /// Same flow as ClientSendCompleted, but it has no Cancelled branch and reports through the
        /// test-mail events.
        /// </summary>
        private void TestMailCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var msgInf = (MessageInformation)e.UserState;
            if (e.Error != null)
            {
                ParseError(e.Error);
                TestMailFailed?.Invoke(e.Error, msgInf, ParseError(e.Error));
                Log.General.Debug("Mail raised an exception: " + e.Error.Message);
            }
            else
            {
                SendTestMailCompleted?.Invoke(msgInf);
                SafeDisposeMessage(msgInf);
                Log.General.Debug($"Mail successfully sent to {msgInf.Message.To} in {DateTime.Now.Subtract(msgInf.Time)}");
            }

            Clients.Dequeue();
        }

        /// <summary>
        /// Same first-match order as MailClient.ParseError, but it logs only the message text and
        /// stops after the connection-text checks. So it never returns IncorrectSettings,
        /// InvalidCharacterInHeader or MailSettingsIncomplete. Example: a message containing
        /// "5.7.3" gives AuthenticationFailed.
        /// </summary>
        private static MailError ParseError(Exception error)
        {
            Log.General.Debug("Mail error: " + error.Message);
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

            if (error.Message.Contains("SMTP host was not found") || error.Message.Contains("Service not available, closing transmission channel"))
                return MailError.UnableToConnect;

            return MailError.UnknownError;
        }

        /// <summary>
        /// Returns sentence fragments that begin with "could not be sent", so the caller supplies
        /// the subject in front. Only seven values have text; MailSettingsIncomplete,
        /// IncorrectSettings and InvalidCharacterInHeader return the empty string.
        /// </summary>
        public static string GetFormattedError(MailError error)
        {
            string errorString = string.Empty;
            switch (error)
            {
                case MailError.AuthenticationFailed:
                    errorString = "could not be sent because authentication failed. Please make sure you have entered the correct information in Settings->General.";
                    break;
                case MailError.AttachmentToBig:
                    errorString = "could not be sent because the attachment was too big. In future to avoid this, record a shorter lessons.";
                    break;
                case MailError.UnknownError:
                    errorString = "could not be sent because an unknown error occurred. If the problem persists please contact support.";
                    break;
                case MailError.UnableToConnect:
                    errorString = "could not be sent because the computer could not connect to the internet. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.ConnectionDroppedDuringTransmission:
                    errorString = "could not be sent because the connection was lost during transmission. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.DNSError:
                    errorString = "could not be sent because the host could not be found. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.MessageTimedOut:
                    errorString = "could not be sent because the message timed out. Please check that you have a working internet connection and try again.";
                    break;
            }
            return errorString;
        }

        /// <summary>
        /// Each disposal has its own try, so one failure is logged and the rest still run. The
        /// order is attachments, then the message, then the client. The null check covers a default
        /// MessageInformation.
        /// </summary>
        private static void SafeDisposeMessage(MessageInformation msg)
        {
            if (msg.Message == null)
            {
                return;
            }

            foreach (Attachment attachment in msg.Message.Attachments)
            {
                try
                {
                    attachment.Dispose();
                    Log.General.Debug("MailService.SafeDisposeMessage(): Disposed attachment.");
                }
                catch (Exception e)
                {
                    Log.General.Error(e, "MailService.SafeDisposeMessage(): Failed to dispose attachment.");
                }
            }

            try
            {
                msg.Message.Dispose();
                Log.General.Debug("MailService.SafeDisposeMessage(): Disposed message.");
            }
            catch (Exception e)
            {
                Log.General.Error(e, "MailService.SafeDisposeMessage(): Failed to dispose message.");
            }

            try
            {
                if (msg.Client != null)
                {
                    msg.Client.Dispose();
                    Log.General.Debug("MailService.SafeDisposeMessage(): Disposed client.");
                }
            }
            catch (Exception e)
            {
                Log.General.Error(e, "MailService.SafeDisposeMessage(): Failed to dispose client.");
            }
        }
    }

    /// <summary>
    /// A value type: copies handed to events share the same message and client references, so
    /// disposing through one copy affects all of them. The default instance has null Client and
    /// Message and a Time of DateTime.MinValue.
    /// </summary>
    public struct MessageInformation
    {
        public MessageInformation(MailMessage message, DateTime time, SmtpClient client)
        {
            Client = client;
            Message = message;
            Time = time;
        }

        public SmtpClient Client { get; }

        public MailMessage Message { get; }

        public DateTime Time { get; }
    }

    /// <summary>
    /// Members take the implicit values 0 to 9 in declared order, so reordering them changes the
    /// number behind each name.
    /// </summary>
    public enum MailError
    {
        UnableToConnect,
        ConnectionDroppedDuringTransmission,
        AuthenticationFailed,
        DNSError,
        MessageTimedOut,
        AttachmentToBig,
        UnknownError,
        MailSettingsIncomplete,
        IncorrectSettings,
        InvalidCharacterInHeader
    }
}
