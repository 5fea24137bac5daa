/*
 * Sends mail through SmtpClient, creating a new client on each SendMail call, and reports how the
 * send went only through events. SendMail builds the MailMessage, picks the host from the provider
 * setting, queues the client in Clients and starts an asynchronous send. The user state of that
 * send is the MessageInformation returned to the caller. ClientSendCompleted turns the outcome
 * into SendMailCompleted, MailFailed or MailCancelled and removes one entry from the queue, while
 * ParseError maps exception text to a MailError. Cancel and RemoveFromMailQueue act on a
 * MessageInformation the caller kept, and Dispose cancels and releases the queued clients.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Services.Email;

public class MailService : IDisposable
{
    /// <summary>
    /// Client of the latest SendMail call; each call replaces it, and Dispose releases it apart
    /// from the queue.
    /// </summary>
    private SmtpClient _client;

    /// <summary>
    /// Clients that were given a send, in start order; ClientSendCompleted dequeues the oldest
    /// entry on each completion, and Dispose cancels whatever remains.
    /// </summary>
    public Queue<SmtpClient> Clients { get; } = new();

    public event Action<MessageInformation> SendMailCompleted;
    public event Action<Exception, MessageInformation, MailError> MailFailed;
    public event Action<MessageInformation> MailCancelled;
    public event Action<MessageInformation> SendingMail;
    public event Action MailSettingsIncomplete;
    public event Action<Exception, MessageInformation, MailError> TestMailFailed;
    public event Action<MessageInformation> SendTestMailCompleted;


    public MessageInformation? SendMail(MailSettings settings, string toEmail,
        IEnumerable<string> carbonCopy, string subject, string body,
        IEnumerable<Attachment> attachments)
    {
        // With invalid settings and a MailSettingsIncomplete handler attached, the handler runs
        // and the caller gets null instead of a MessageInformation.
        if (!settings.IsValid && MailSettingsIncomplete != null)
        {
            MailSettingsIncomplete();
            return null;
        }

        // Starts as the default value so the catch block and the return still have something to
        // use when construction fails before a client exists; its Client is then null.
        var info = new MessageInformation();
        try
        {
            var message = new MailMessage(settings.Email, toEmail, subject, body);

            if (carbonCopy != null)
                foreach (var c in carbonCopy)
                    message.CC.Add(c);

            if (attachments != null)
                foreach (var a in attachments)
                    message.Attachments.Add(a);

            // The sender address serves as the user name; the AOL case below replaces these
            // credentials.
            var credential = new NetworkCredential(settings.Email,
                settings.GetDecryptedPassword());

            _client = new SmtpClient
            {
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Port = 587,
                EnableSsl = true,
                Credentials = credential
            };

            // Built before the host is chosen, so a throw from the switch still leaves the client
            // in info for the catch block to dispose.
            info = new MessageInformation(message, DateTime.Now, _client);

            switch (settings.MailProvider)
            {
                case MailProvider.Hotmail:
                    _client.Host = "smtp.live.com";
                    break;
                case MailProvider.Gmail:
                    _client.Host = "smtp.gmail.com";
                    break;
                case MailProvider.Microsoft365:
                    _client.Host = "smtp.office365.com";
                    break;
                case MailProvider.AOL:
                    _client.Host = "smtp.aol.com";
                    // AOL logs in with only the part of the address before '@'; an address without
                    // '@' makes the slice throw, and the catch reports that through MailFailed.
                    _client.Credentials = new NetworkCredential(
                        settings.Email[..settings.Email.IndexOf('@')],
                        settings.GetDecryptedPassword());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            message.Subject = subject;
            message.Body = body;
            Log.General.Debug($"Sending mail to: {message.To}");

            Clients.Enqueue(_client);

            // Subscribed before SendAsync so the completion cannot be missed.
            _client.SendCompleted += ClientSendCompleted;

            SendingMail?.Invoke(info);
            // Returns at once; the MessageInformation passed as user state comes back in
            // ClientSendCompleted and ties the completion to this send.
            _client.SendAsync(message, info);
        }
        catch (Exception e)
        {
            // Client is null if the exception came before the client was created.
            info.Client?.Dispose();
            MailFailed?.Invoke(e, info, ParseError(e));
        }

        return info;
    }

    /// <summary>
    /// Needs only the client held in the MessageInformation; the outcome arrives later as a
    /// cancelled completion, which raises MailCancelled.
    /// </summary>
    public static void Cancel(MessageInformation message)
    {
        if (message.Client == null)
            return;

        try
        {
            message.Client.SendAsyncCancel();
            Log.General.Debug($"Cancelling: {message.Message.Subject}");
        }
        catch (ObjectDisposedException e)
        {
            Log.General.Error(e, "Cancellation of mail failed. Client was already disposed");
        }
        catch (Exception e)
        {
            Log.General.Error(e, "Cancel email failed");
        }
    }

    /// <summary>
    /// Disposes the message and raises MailCancelled directly, without touching the client or
    /// Clients.
    /// </summary>
    public void RemoveFromMailQueue(MessageInformation msg)
    {
        msg.Message.Dispose();
        MailCancelled?.Invoke(msg);
    }

    /// <summary>
    /// Each client is unsubscribed before it is cancelled, so the cancellations do not raise
    /// MailCancelled or dequeue while Clients is being enumerated.
    /// </summary>
    public void Dispose()
    {
        try
        {
            foreach (var c in Clients)
            {
                c.SendCompleted -= ClientSendCompleted;
                c.SendAsyncCancel();
                c.Dispose();
            }

            // Handled apart from the loop because _client can be a client that was already
            // dequeued after it completed.
            if (_client != null)
            {
                _client.SendCompleted -= ClientSendCompleted;
                _client.Dispose();
                _client = null;
            }
        }
        catch (ObjectDisposedException e)
        {
            Log.General.Error(e, "Cancellation of mail failed. Client was already disposed");
        }
        catch (Exception e)
        {
            Log.Model.Error(e);
        }
    }

    private void ClientSendCompleted(object sender, AsyncCompletedEventArgs e)
    {
        MessageInformation info;
        // Completions whose user state is not a MessageInformation are ignored entirely, the
        // dequeue below included.
        if (e.UserState is MessageInformation)
            info = (MessageInformation)e.UserState;
        else
            return;
        try
        {
            // Cancelled is checked before Error, so a cancelled send raises only MailCancelled.
            if (e.Cancelled)
            {
                MailCancelled?.Invoke(info);
                Log.General.Debug("Mail was cancelled");
            }
            else if (e.Error != null)
            {
                var error = ParseError(e.Error);
                MailFailed?.Invoke(e.Error, info, error);
                Log.General.Debug($"Mail raised an exception: {e.Error.Message}");
            }
            else
            {
                SendMailCompleted?.Invoke(info);
                // After a successful send the attachments, the message and the client are released
                // one by one.
                SafeDisposeMessage(info);
                Log.General.Debug($"Mail successfully sent to {info.Message.To} " +
                    $"in {DateTime.Now.Subtract(info.Time)}");
            }
        }
        catch (Exception exc)
        {
            Log.General.Error(exc, "Error in mail send completion handler");
        }

        // Removes the oldest queued client, which need not be the sender; the count check keeps an
        // empty queue from throwing.
        if (Clients.Count > 0)
            Clients.Dequeue();
    }

    /// <summary>
    /// Looks for fixed substrings in the exception message in the order written and returns the
    /// first match; a message matching none gives UnknownError.
    /// </summary>
    private static MailError ParseError(Exception error)
    {
        Log.General.Debug($"Mail error: {error.Message}");

        if (error.Message.Contains("1.0.1") || error.Message.Contains("1.1.1") ||
            error.Message.Contains("5.1.2") || error.Message.Contains("5.5.4"))
            return MailError.UnableToConnect;

        if (error.Message.Contains("4.4.2"))
            return MailError.ConnectionDroppedDuringTransmission;

        if (error.Message.Contains("4.4.7"))
            return MailError.MessageTimedOut;

        if (error.Message.Contains("5.0.3") || error.Message.Contains("5.5.1") ||
            error.Message.Contains("5.7.3") || error.Message.Contains("5.3.0"))
            return MailError.AuthenticationFailed;

        if (error.Message.Contains("5.1.2"))
            return MailError.DnsError;

        if (error.Message.Contains("5.5.2"))
            return MailError.AttachmentToBig;

        // Plain-text server messages without a status code are matched last.
        if (error.Message.Contains("SMTP host was not found") ||
            error.Message.Contains("Service not available, closing transmission channel"))
            return MailError.UnableToConnect;

        return MailError.UnknownError;
    }

    /// <summary>
    /// Each dispose sits in its own try so one failure does not stop the rest from being released;
    /// attachments go first, then the message, then the client.
    /// </summary>
    private static void SafeDisposeMessage(MessageInformation msg)
    {
        if (msg.Message == null)
            return;

        foreach (var a in msg.Message.Attachments)
        {
            try
            {
                a.Dispose();
                Log.General.Debug("Disposed attachment.");
            }
            catch (Exception e)
            {
                Log.General.Error(e, "Failed to dispose attachment.");
            }
        }

        try
        {
            msg.Message.Dispose();
            Log.General.Debug("Disposed message.");
        }
        catch (Exception e)
        {
            Log.General.Error(e, "Failed to dispose message.");
        }

        try
        {
            if (msg.Client != null)
            {
                msg.Client.Dispose();
                Log.General.Debug("Disposed client.");
            }
        }
        catch (Exception e)
        {
            Log.General.Error(e, "Failed to dispose client.");
        }
    }
}
