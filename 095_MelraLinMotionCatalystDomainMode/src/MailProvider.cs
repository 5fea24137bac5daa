namespace MelraLin.MotionCatalyst.DomainModel
{
    /// <summary>
    /// Mail provider a user can pick. Manual is not last, so ordinal order does not group the named
    /// providers.
    /// </summary>
    public enum MailProvider
    {
        Outlook,
        Gmail,
        Aol,
        Manual,
        Office365,
        /// <summary>
        /// The mail application set up on the computer; needs no account details.
        /// </summary>
        AppDefault,
        // The spelling the current e-mail code uses.
        AOL = Aol,
        // Names 110 Services/Email/MailService uses (smtp.live.com, smtp.office365.com).
        Hotmail = Outlook,
        Microsoft365 = Office365,
        // 071 Dialogs/LessonPreviewDialogVM: a user-configured (manual) SMTP account.
        Custom = Manual,
        // 071 General/MailSettingsVM: the providers signed in through OAuth (Gmail via GoogleSettings, Office365 via Microsoft365Settings).
        Google = Gmail,
        Microsoft = Office365
    }
}
