/*
 * Exception that carries a MailError category, either passed in or inferred from a wrapped
 * exception. ParseError logs the cause, then tries several checks in a fixed order. First comes an
 * existing MailException's own category, then TokenRefreshRequiredException. Next, SMTP status
 * codes and known message fragments are searched for in the exception's text. Last, the
 * inner-exception chain is walked for socket or HTTP connection errors; anything left is
 * UnknownError. Every constructor passes the category to AddData. The public static helpers walk
 * inner and aggregated exceptions, so callers can classify failures that arrive wrapped by tasks.
 */
using System.Net.Sockets;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;
using MotionCatalyst.Logging;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;

namespace TelnoRen.Model.Services.Email;

[PublicAPI]
public sealed class MailException : Exception
{
    public MailException(MailError error)
    {
        Error = error;
        this.AddData(Error);
    }

    public MailException(MailError error, Exception exception) : base(null, exception)
    {
        Error = error;
        this.AddData(Error);
    }

    /// <summary>
    /// A null message makes the base class supply its default text; the category comes from the
    /// wrapped exception.
    /// </summary>
    public MailException(Exception exception) : base(null, exception)
    {
        Error = ParseError(exception);
        this.AddData(Error);
    }

    public MailError Error { get; set; }

    /// <summary>
    /// The first matching rule wins. Text rules look only at the outer exception's Message, not its
    /// inner exceptions. For example, "5.7.3 Authentication unsuccessful" returns
    /// AuthenticationFailed.
    /// </summary>
    private static MailError ParseError(Exception error)
    {
        Log.General.Debug("Mail error: " + error);
        if (error is MailException mailException)
        {
            return mailException.Error;
        }

        if (error is TokenRefreshRequiredException)
        {
            return MailError.AuthenticationFailed;
        }

        // Codes are matched as plain substrings anywhere in the message text.
        if (error.Message.Contains("1.0.1") || error.Message.Contains("1.1.1") || error.Message.Contains("5.1.2") || error.Message.Contains("5.5.4"))
        {
            return MailError.UnableToConnect;
        }

        if (error.Message.Contains("4.4.2"))
        {
            return MailError.ConnectionDroppedDuringTransmission;
        }

        if (error.Message.Contains("4.4.7"))
        {
            return MailError.MessageTimedOut;
        }

        // The case-insensitive words "unauthorized", "authentication" and "token" count as
        // authentication failures wherever they appear in the message.
        if (error.Message.Contains("5.0.3") || error.Message.Contains("5.5.1") || error.Message.Contains("5.7.3") || error.Message.Contains("5.3.0") || error.Message.Contains("unauthorized", StringComparison.OrdinalIgnoreCase) || error.Message.Contains("authentication", StringComparison.OrdinalIgnoreCase) || error.Message.Contains("token", StringComparison.OrdinalIgnoreCase))
        {
            return MailError.AuthenticationFailed;
        }

        if (error.Message.Contains("5.1.2"))
        {
            return MailError.DnsError;
        }

        if (error.Message.Contains("5.5.2"))
        {
            return MailError.AttachmentToBig;
        }

        // These fragments match SmtpClient's English message wording.
        if (error.Message.Contains("SMTP host was not found") || error.Message.Contains("Service not available, closing transmission channel") || error.Message.Contains("Mailbox unavailable. The server response was: Requested mail action not taken: mailbox unavailable"))
        {
            return MailError.UnableToConnect;
        }

        if (error.Message.Contains("Failure sending mail"))
        {
            return MailError.IncorrectSettings;
        }

        if (error.Message.Contains("An invalid character was found in the mail header"))
        {
            return MailError.InvalidCharacterInHeader;
        }

        if (error.Message.Contains("The specified string is not in the form required for an e-mail address."))
        {
            return MailError.InvalidEmail;
        }

        if (error.Message.Contains("The mailbox is either inactive, soft-deleted, or is hosted on-premise."))
        {
            return MailError.MailboxInactive;
        }

        // Reached only when no text rule matched; this is the one check that looks at inner
        // exceptions.
        if (IsTransientNetworkFailure(error))
        {
            return MailError.ConnectionDroppedDuringTransmission;
        }

        return MailError.UnknownError;
    }

    /// <summary>
    /// Follows the InnerException chain and recurses into every child of each AggregateException.
    /// It returns true at the first SocketException or HttpRequestException with ConnectionError.
    /// For example, an AggregateException holding an IOException and a SocketException gives true.
    /// </summary>
    public static bool IsTransientNetworkFailure(Exception error)
    {
        for (Exception? current = error; current is not null; current = current.InnerException)
        {
            if (current is SocketException || (current is HttpRequestException httpRequestException && httpRequestException.HttpRequestError == HttpRequestError.ConnectionError))
            {
                return true;
            }

            if (current is AggregateException aggregateException)
            {
                foreach (Exception innerException in aggregateException.InnerExceptions)
                {
                    if (IsTransientNetworkFailure(innerException))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike the transient check, the first AggregateException ends the walk. It counts only if it
    /// has at least one child and every child requires sign-in. An empty aggregate gives false, and
    /// children of TokenRefreshRequiredException plus SocketException also give false.
    /// </summary>
    public static bool IsSignInRequired(Exception error)
    {
        for (Exception? current = error; current is not null; current = current.InnerException)
        {
            if (current is TokenRefreshRequiredException)
            {
                return true;
            }

            if (current is AggregateException aggregateException)
            {
                return aggregateException.InnerExceptions.Count > 0 && aggregateException.InnerExceptions.All(IsSignInRequired);
            }
        }

        return false;
    }
}
