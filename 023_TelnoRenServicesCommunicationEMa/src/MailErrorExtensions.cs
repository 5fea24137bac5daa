/*
 * Turns a MailError into a complete sentence to show the user, as an extension method on the enum.
 * Every value declared in MailError has a case here. Any other value, such as an integer cast to
 * the enum, returns the empty string set at the start. Unlike MailService.GetFormattedError, each
 * text begins with its own subject. This list also covers MailSettingsIncomplete,
 * IncorrectSettings and InvalidCharacterInHeader.
 */
namespace TelnoRen.Services.Communication.EMail
{
    public static class MailErrorExtensions
    {
        public static string GetFormattedError(this MailError error)
        {
            // Stays empty when no case below matches.
            string errorString = string.Empty;
            switch (error)
            {
                case MailError.AuthenticationFailed:
                    errorString = "Mail could not be sent because authentication failed. Please make sure you have entered the correct information in Settings->General.";
                    break;
                case MailError.AttachmentToBig:
                    errorString = "Mail could not be sent because the attachment was too big. In future to avoid this, record a shorter lessons.";
                    break;
                case MailError.UnknownError:
                    errorString = "Mail could not be sent because an unknown error occured. If the problem persists please contact support.";
                    break;
                case MailError.UnableToConnect:
                    errorString = "Mail could not be sent because the computer could not connect to the internet. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.ConnectionDroppedDuringTransmission:
                    errorString = "Mail could not be sent because the connection was lost during transmission. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.DNSError:
                    errorString = "Mail could not be sent because the host could not be found. Please check that you have a working internet connection and try again.";
                    break;
                case MailError.MessageTimedOut:
                    errorString = "Mail could not be sent because the message timed out. Please check that you have a working internet connection and try again.";
                    break;
                // IncorrectSettings is what MailClient.ParseError returns for a generic "Failure
                // sending mail" message, so the text points at connection settings.
                case MailError.IncorrectSettings:
                    errorString = "Unable to connect to the remote server. Make sure you have entered the correct information. Contact your mailprovider if the problem persists.";
                    break;
                case MailError.InvalidCharacterInHeader:
                    errorString = "An invalid character was found in the mail header.";
                    break;
                case MailError.MailSettingsIncomplete:
                    errorString = "Mail settings is incomplete. Make sure you have entered a valid username and password. Change the settings by pressing the e-mail settings button";
                    break;
            }
            return errorString;
        }
    }
}
