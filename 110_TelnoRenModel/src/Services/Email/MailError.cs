namespace TelnoRen.Model.Services.Email;

public enum MailError
{
    UnableToConnect,
    ConnectionDroppedDuringTransmission,
    AuthenticationFailed,
    DnsError,
    MessageTimedOut,
    AttachmentToBig,
    UnknownError,
    MailSettingsIncomplete,
    IncorrectSettings,
    InvalidCharacterInHeader,
    InvalidEmail,
    MailboxInactive,
    BadLogin,
}
