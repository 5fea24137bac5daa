/*
 * Maps each MailError value to a sentence for the user that starts with a caller-chosen prefix.
 * Unlisted values throw ArgumentOutOfRangeException.
 */
namespace TelnoRen.Model.Services.Email;

public static class MailErrorExtensions
{
    /// <summary>
    /// The prefix is joined directly to the text, so a custom prefix should end with a space like
    /// the default "Mail ". For example, the prefix "Lesson mail " with MessageTimedOut gives
    /// "Lesson mail could not be sent because the message timed out...". MailSettingsIncomplete
    /// reads as "&lt;prefix&gt;settings is incomplete...", so the prefix should be a noun phrase.
    /// </summary>
    public static string GetFormattedError(this MailError error, string prefix = "Mail ")
    {
        // The discard arm throws, so adding a MailError member without adding a case here makes
        // formatting throw for that member.
        return error switch
               {
                   MailError.AuthenticationFailed => prefix + "could not be sent because authentication failed. Please make sure you have entered the correct information in Settings->General.",

                   MailError.AttachmentToBig => prefix + "could not be sent because the attachment was too big. In future to avoid this, record a shorter lessons.",

                   MailError.UnknownError => prefix + " could not be sent because an unknown error occured.",

                   MailError.UnableToConnect => prefix + "could not be sent because the computer could not connect to the internet. Please check that you have a working internet connection and try again.",

                   MailError.ConnectionDroppedDuringTransmission => prefix + "could not be sent because the connection was lost during transmission. Please check that you have a working internet connection and try again.",

                   MailError.DnsError => prefix + "could not be sent because the host could not be found. Please check that you have a working internet connection and try again.",

                   MailError.MessageTimedOut => prefix + "could not be sent because the message timed out. Please check that you have a working internet connection and try again.",

                   MailError.IncorrectSettings => prefix + "could not be sent because unable to connect to the remote server. Make sure you have entered the correct information. Contact your mail provider if the problem persists.",

                   MailError.InvalidCharacterInHeader => prefix + "could not be sent because an invalid character was found in the mail header.",

                   MailError.MailSettingsIncomplete => prefix + "settings is incomplete. Make sure you have entered a valid username and password. Change the settings by pressing the e-mail settings button",

                   MailError.InvalidEmail => prefix + "could not be sent because receiver's email of is invalid. Please make sure you have entered the correct email of receiver.",

                   MailError.MailboxInactive => prefix + "could not be sent because the mailbox is either inactive, soft-deleted, or is hosted on-premise. Please check with your service provider that you have a mailbox.",

                   _ => throw new ArgumentOutOfRangeException(nameof(error), error, null),
               };
    }
}
