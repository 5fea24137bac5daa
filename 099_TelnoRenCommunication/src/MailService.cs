/*
 * Sends mail asynchronously through an SMTP host chosen from the settings' MailProvider and
 * reports each outcome through events. SendMail and SendTestMail each build a MailMessage and a
 * new SmtpClient on port 587 with SSL. They wrap both with a timestamp in a MessageInformation,
 * enqueue the client in Clients and start SendAsync with that MessageInformation as the user
 * state. The completion handlers cast the user state back, raise the matching completed, failed or
 * cancelled event and dequeue one client. Failures are mapped to a MailError by substring tests on
 * the exception text, and GetFormattedError turns that category into display text.
 */
using System;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings;
using Program = TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using System.IO;

namespace TelnoRen.Communication
{
    /// <summary>
    /// Immutable bundle passed as the SendAsync user state, so completion handlers and event
    /// subscribers can reach the message, its client and the time the send was prepared. A default
    /// instance has null Message and Client, which the catch blocks and Cancel check for.
    /// </summary>
    public struct MessageInformation
    {
        private readonly MailMessage _message;
        private readonly DateTime _time;
        private readonly SmtpClient _client;

        public MessageInformation(MailMessage message, DateTime time, SmtpClient client)
        {
            _client = client;
            _message = message;
            _time = time;
        }

        public SmtpClient Client
        {
            get { return _client; }
        }

        public MailMessage Message
        {
            get { return _message; }
        }

        public DateTime Time
        {
            get { return _time; }
        }
    }

    /// <summary>
    /// Categories produced by ParseError and rendered by GetFormattedError; UnknownError is the
    /// fallback when no pattern matches.
    /// </summary>
    public enum MailError
    {
        UnableToConnect,
        ConnectionDroppedDuringTransmission,
        AuthenticationFailed,
        DNSError,
        MessageTimedOut,
        AttachmentToBig,
        UnknownError
    }

    public class MailService
    {
        #region Events

        public event Action<MessageInformation> SendMailCompleted;
        public event Action<Exception, MessageInformation, MailError> MailFailed;
        public event Action<MessageInformation> MailCancelled;
        /// <summary>
        /// Raised only by SendMail, just before SendAsync starts; the test path has no matching
        /// event.
        /// </summary>
        public event Action<MessageInformation> SendingMail;
        /// <summary>
        /// Raised instead of sending when the settings are not valid, but only if a handler is
        /// attached.
        /// </summary>
        public event Action MailSettingsIncomplete;
        /// <summary>
        /// Test sends report through these two events instead of MailFailed and SendMailCompleted.
        /// </summary>
        public event Action<Exception, MessageInformation, MailError> TestMailFailed;
        public event Action<MessageInformation> SendTestMailCompleted;

        #endregion

        /// <summary>
        /// Holds only the most recently created client; each send overwrites it, so earlier clients
        /// stay reachable through Clients and their user state.
        /// </summary>
        private SmtpClient _client;
        /// <summary>
        /// Each send enqueues its client and each completion dequeues one. Dequeue removes the head
        /// whichever client finished, so the queue follows the number of pending sends rather than
        /// which send is which.
        /// </summary>
        private readonly Queue<SmtpClient> _clients = new Queue<SmtpClient>();

        public Queue<SmtpClient> Clients
        {
            get { return _clients; }
        }

        /// <summary>
        /// Same flow as SendMail without CC, attachments, the settings check or SendingMail, with
        /// completion routed to TestMailCompleted. Any exception while building or starting the
        /// send is caught: the client is disposed if info was already filled, and TestMailFailed
        /// receives the parsed category.
        /// </summary>
        public void SendTestMail(Program.MailSettings settings, string toEmail, string subject, string body)
        {
            // Left as the default so the catch block can tell whether a client exists: Client
            // stays null if the failure comes before the assignment below.
            var info = new MessageInformation();
            try
            {
                var message = new MailMessage(settings.Email, toEmail, subject, body);
                var credentials = new NetworkCredential(settings.Email, settings.GetDecryptedPassword());

                // Port 587 with SSL is used for every provider; only Host and, for Aol, the
                // credentials differ.
                _client = new SmtpClient
                    {
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        Port = 587,
                        EnableSsl = true,
                        Credentials = credentials
                    };
                info = new MessageInformation(message, DateTime.Now, _client);
            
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
                        // Aol logs in with the text before the first '@' of the address. An
                        // address without '@' makes IndexOf return -1 and Substring throw, which
                        // ends in the catch block.
                        _client.Credentials = new NetworkCredential(settings.Email.Substring(0,  settings.Email.IndexOf("@")), settings.GetDecryptedPassword());
                        break;
                    default:
                        // Any other provider value throws, and the catch reports it through
                        // TestMailFailed with the info that already holds the client.
                        throw new ArgumentOutOfRangeException();
                }

                message.Subject = subject;
                message.Body = body;
                Log.General.Debug("Sending test mail to: " + message.To);

                // Enqueued before the send starts so the completion handler's Dequeue finds an
                // entry.
                _clients.Enqueue(_client);

                // Each send creates a new client, so this handler runs for this one message only.
                _client.SendCompleted += TestMailCompleted;
                // info comes back as e.UserState in TestMailCompleted.
                _client.SendAsync(message, info);
            }
            catch (Exception ex)
            {
                if (info.Client != null)
                    info.Client.Dispose();

                if (TestMailFailed != null)
                    TestMailFailed(ex, info, ParseError(ex));
            }
        }

        /// <summary>
        /// Builds the message with CC recipients and one attachment per stream, then sends it as
        /// SendTestMail does. It reports through SendingMail, SendMailCompleted, MailFailed and
        /// MailCancelled. The streams belong to Attachment objects from here on, and DisposeMessage
        /// disposes them after a successful send.
        /// </summary>
        public void SendMail(Program.MailSettings settings, string toEmail, IEnumerable<string> carbonCopy, string subject, string body, List<FileStream> swingPath)
        {
            // When MailSettingsIncomplete has no subscriber, invalid settings do not stop the
            // method and it goes on to try the send.
            if (!settings.IsValid && MailSettingsIncomplete != null)
            {
                MailSettingsIncomplete();
                return;
            }

            var info = new MessageInformation();
            try
            {
                var message = new MailMessage(settings.Email, toEmail, subject, body);
                if (carbonCopy != null)
                {
                    foreach (var email in carbonCopy)
                    {
                        message.CC.Add(email);
                    }
                }
                // Attach swing to email
                if (swingPath != null && swingPath.Count > 0)
                {
                    foreach (var fileStream in swingPath)
                    {
                        // Every attachment gets the same name, built from today's short date plus
                        // .wmv, so several streams sent together share one file name.
                        message.Attachments.Add(new Attachment(fileStream, "TelnoRen Lesson " + DateTime.Now.ToShortDateString() + ".wmv"));
                    }
                }


                var credentials = new NetworkCredential(settings.Email, settings.GetDecryptedPassword());

                _client = new SmtpClient
                    {
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        Port = 587,
                        EnableSsl = true,
                        Credentials = credentials
                    };

                // Filled before the provider switch so that a throw there still lets the catch
                // dispose the client.
                info = new MessageInformation(message, DateTime.Now, _client);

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
                        // Same local-part login as in SendTestMail; an address without '@' throws
                        // here and reaches MailFailed.
                        _client.Credentials = new NetworkCredential(settings.Email.Substring(0, settings.Email.IndexOf("@")), settings.GetDecryptedPassword());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                message.Subject = subject;
                message.Body = body;
                
                Log.General.Debug("Sending mail to: " + message.To);
                _clients.Enqueue(_client);

                _client.SendCompleted += ClientSendCompleted;
                // Raised after the client is queued but before SendAsync, so subscribers get the
                // info before any completion can arrive.
                if (SendingMail != null)
                    SendingMail(info);
                _client.SendAsync(message, info);
            }
            catch (Exception ex)
            {
                if(info.Client != null)
                    info.Client.Dispose();

                if(MailFailed != null)
                    MailFailed(ex, info, ParseError(ex));
            }
        }

        public static bool ValidateEmailAddress(string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
                return false;

            var match = emailAddress;
            var regex = new Regex(@"\w+@[a-zA-Z_]+?\.[a-zA-Z]{2,3}");
            return regex.IsMatch(match);
        }

        /// <summary>
        /// Static, so any send can be cancelled from its MessageInformation. For SendMail sends,
        /// SendAsyncCancel leads to a completion with Cancelled set, which ClientSendCompleted
        /// turns into MailCancelled. A MessageInformation without a client is ignored, and a
        /// disposed client only logs an error.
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
            catch (ObjectDisposedException ex)
            {
                Log.General.Error("Cancellation of mail failed. Client was already disposed: " +ex);
            }
            catch (System.Exception ex)
            {
                Log.General.Error("Cancel email failed: " + ex);
            }
        }

        /// <summary>
        /// Disposes only the message and raises MailCancelled; the client and the Clients queue are
        /// left as they are.
        /// </summary>
        public void RemoveFromMailQueue(MessageInformation msg)
        {
            msg.Message.Dispose();

            if (MailCancelled != null)
                MailCancelled(msg);
        }

        /// <summary>
        /// Cancels and disposes each queued client. The first exception ends the loop, so later
        /// clients are left untouched, and the queue itself is not emptied.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var client in Clients)
                {
                    client.SendAsyncCancel();
                    client.Dispose();
                }
            }
            catch (ObjectDisposedException ex)
            {
                Log.General.Error("Cancellation of mail failed. Client was already disposed: " + ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Completion handler for SendMail. Cancellation raises MailCancelled, an error raises
        /// MailFailed with its category, and success raises SendMailCompleted and then disposes the
        /// client and attachments. Only the success branch disposes anything here.
        /// </summary>
        void ClientSendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var message = (MessageInformation)e.UserState;
            if (e.Cancelled)
            {
                if(MailCancelled != null)
                    MailCancelled(message);
                Log.General.Debug("Mail was cancelled");
            }
            else if (e.Error != null)
            {
                ParseError(e.Error);
                if (MailFailed != null)
                {
                    MailFailed(e.Error, message, ParseError(e.Error));
                }
                Log.General.Debug("Mail raised an exception: " + e.Error.Message);
            }
            else
            {
                if (SendMailCompleted != null)
                    SendMailCompleted(message);

                // Disposed after the subscribers run, so they can still use the client and
                // attachments; the log line below reads only To and Time.
                DisposeMessage(message);

                // Elapsed time counts from the Time captured when the MessageInformation was
                // built, not from when SendAsync started.
                Log.General.Debug($"Mail successfully sent to {message.Message.To} in {DateTime.Now.Subtract(message.Time)}");
            }

            // Removes the oldest queued client, whichever branch ran.
            _clients.Dequeue();
        }

        /// <summary>
        /// Completion handler for SendTestMail. It has no cancelled branch, so any completion
        /// without an error is treated as success.
        /// </summary>
        void TestMailCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var message = (MessageInformation)e.UserState;

            if (e.Error != null)
            {
                ParseError(e.Error);

                if (TestMailFailed != null)
                    TestMailFailed(e.Error, message, ParseError(e.Error));
    
                Log.General.Debug("Mail raised an exception: " + e.Error.Message);
            }
            else
            {
                if (SendTestMailCompleted != null)
                    SendTestMailCompleted(message);

                DisposeMessage(message);
                
                Log.General.Debug($"Mail successfully sent to {message.Message.To} in {DateTime.Now.Subtract(message.Time)}");
            }

            _clients.Dequeue();
        }

        /// <summary>
        /// Logs the message, then tests it for substrings in a fixed order and returns on the first
        /// hit. Earlier categories win when a message contains several codes. A message that
        /// matches nothing, including an empty one, gives UnknownError.
        /// </summary>
        private static MailError ParseError(Exception error)
        {
            Log.General.Debug("Mail error: " + error.Message);

            if (error.Message.Contains("1.0.1") || error.Message.Contains("1.1.1") || error.Message.Contains("5.1.2") || error.Message.Contains("5.5.4"))
                return MailError.UnableToConnect;
           
            if (error.Message.Contains("4.4.2"))
                return MailError.ConnectionDroppedDuringTransmission;

            if (error.Message.Contains("4.4.7"))
                return MailError.MessageTimedOut;

            if (error.Message.Contains("5.0.3") || error.Message.Contains("5.5.1") || error.Message.Contains("5.7.3") || error.Message.Contains("5.3.0"))
                return MailError.AuthenticationFailed;

            if (error.Message.Contains("5.1.2"))
                return MailError.DNSError;

            if (error.Message.Contains("5.5.2"))
                return MailError.AttachmentToBig;

            // Plain-text checks for failures whose message carries no status code.
            if (error.Message.Contains("SMTP host was not found") ||
                error.Message.Contains("Service not available, closing transmission channel"))
                return MailError.UnableToConnect;

            return MailError.UnknownError;
        }

        /// <summary>
        /// Each text begins with lowercase "could not be sent", so it reads as the end of a
        /// sentence. Every current MailError member has a case; any other value returns an empty
        /// string.
        /// </summary>
        public static string GetFormattedError(MailError error)
        {
            var returnValue = string.Empty;
            switch (error)
            {
                case MailError.AuthenticationFailed:
                    returnValue = "could not be sent because authentication failed. Please make sure you have entered the correct information in Settings->General.";
                    break;
                case MailError.AttachmentToBig:
                    returnValue = "could not be sent because the attachment was too big. In future to avoid this, record a shorter lessons.";
                    break;
                case MailError.UnknownError:
                    returnValue = "could not be sent because an unknown error occured. If the problem persists please contact support.";
                    break;
                case MailError.UnableToConnect:
                    returnValue = "could not be sent because the computer could not connect to the internet. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.ConnectionDroppedDuringTransmission:
                    returnValue = "could not be sent because the connection was lost during transmission. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.DNSError:
                    returnValue = "could not be sent because the host could not be found. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.MessageTimedOut:
                    returnValue = "could not be sent because the message timed out. Please check that you have a working internet connection and try again.";
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Disposes the client and each attachment. Disposing an Attachment closes its content
        /// stream, which here is a FileStream given to SendMail. The MailMessage itself is not
        /// disposed here.
        /// </summary>
        private static void DisposeMessage(MessageInformation msg)
        {
            if (msg.Client != null)
                msg.Client.Dispose();

            if (msg.Message != null)
            {
                foreach (var attachment in msg.Message.Attachments)
                {
                    attachment.Dispose();
                }
            }
        }
    }
}
