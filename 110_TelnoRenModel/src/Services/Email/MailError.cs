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

    // Name 071 General/MailSettingsVM uses for a test mail that failed for an unexpected reason. ToString may print the alias.
    Unknown = UnknownError,
}
