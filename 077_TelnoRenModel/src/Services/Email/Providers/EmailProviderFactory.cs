/*
 * Builds email senders from the application's stored mail and general settings, returning either a
 * Microsoft Graph client, a Gmail service or an SMTP client behind one provider interface.
 * CreateConfigured goes through the provider-enum overload, which picks a builder from the stored
 * mail settings. The MailSettings overload builds only the SMTP-backed kinds from the settings it
 * is given. Each call builds a new client, and the password is decrypted at that moment.
 */
namespace TelnoRen.Model.Services.Email.Providers;

using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Mail;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using TelnoRen.Utilities.YouTube;
using Domain = MelraLin.MotionCatalyst.DomainModel;

public class EmailProviderFactory : IEmailProviderFactory
{
    private readonly ISettingsModel _settingsModel;

    public EmailProviderFactory([NotNull] ISettingsModel settingsModel)
    {
        // A null settings model fails here at construction, not later on the first Create call.
        ArgumentNullException.ThrowIfNull(settingsModel);
        _settingsModel = settingsModel;
    }

    public IEmailProvider CreateConfigured()
    {
        // The outcome depends on the current settings, so calls before and after a settings change
        // can return different provider kinds.
        return Create(_settingsModel.Mail.MailProvider);
    }

    public IEmailProvider Create(MelraLin.MotionCatalyst.DomainModel.MailProvider mailProvider)
    {
        // Both conditions must hold to throw, so a non-blank YouTube access token lets invalid
        // mail settings pass this check.
        if (!_settingsModel.Mail.IsValid && string.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
        {
            throw new MailException(MailError.BadLogin);
        }

        // The branch is chosen from the stored mail settings, and an enum value with no arm throws
        // NotImplementedException.
        return _settingsModel.Mail.MailProvider switch
        {
            Domain.MailProvider.Office365 => CreateOffice365Instance(),
            Domain.MailProvider.Gmail => CreateGmailInstance(),
            Domain.MailProvider.Outlook => CreateOutlookInstance(_settingsModel.Mail),
            Domain.MailProvider.AOL => CreateAolInstance(_settingsModel.Mail),
            Domain.MailProvider.Manual => CreateManualInstance(_settingsModel.Mail),
            _ => throw new NotImplementedException()
        };
    }

    public IEmailProvider Create(MailSettings mailSettings)
    {
        ArgumentNullException.ThrowIfNull(mailSettings);
        // Unlike the other overload, no token can bypass this check, so invalid settings always
        // throw BadLogin.
        if (!mailSettings.IsValid)
        {
            throw new MailException(MailError.BadLogin);
        }

        // Office365 and Gmail authenticate through tokens, not SMTP credentials, so they reach the
        // default arm and throw NotSupportedException.
        return mailSettings.MailProvider switch
        {
            Domain.MailProvider.Outlook => CreateOutlookInstance(mailSettings),
            Domain.MailProvider.AOL => CreateAolInstance(mailSettings),
            Domain.MailProvider.Manual => CreateManualInstance(mailSettings),
            _ => throw new NotSupportedException($"{mailSettings.MailProvider} does not send through SMTP settings.")
        };
    }

    /// <summary>
    /// Initializes a configured instance of Office365 based on settings. 
    /// </summary>
    /// <returns>Office365 instance</returns>
    private Office365EmailProvider CreateOffice365Instance()
    {
        // One token service instance is passed both to the bearer token provider behind the Graph
        // client and to the email provider, so both use the same token state.
        var office365TokenService = new Office365TokenService(_settingsModel.Mail);
        var graphServiceClient = new GraphServiceClient(new BaseBearerTokenAuthenticationProvider(
            new Microsoft365.Office365TokenProvider(_settingsModel.Mail, office365TokenService)));

        return new Office365EmailProvider(
            graphServiceClient,
            _settingsModel.Mail.Email,
            office365TokenService);
    }

    /// <summary>
    /// Initializes a configured instance of Gmail based on settings. 
    /// </summary>
    /// <returns>Gmail instance</returns>
    private GmailEmailProvider CreateGmailInstance()
    {
        // Gmail sign-in reuses the YouTube access and refresh tokens from the general settings,
        // and the sender is the YouTube email, not the mail settings address.
        return new GmailEmailProvider(
            new GmailService(
                new GoogleCredentialsTelnoRen(),
                new GoogleCredentialsUser(_settingsModel.General.YouTubeAccessToken, _settingsModel.General.YouTubeRefreshToken),
                ProductInformation.ProductName),
            _settingsModel.General.YouTubeEmail);
    }

    /// <summary>
    /// Initializes a configured instance of Outlook based on settings. 
    /// </summary>
    /// <returns>SMTP instance</returns>
    private SmtpEmailProvider CreateOutlookInstance(MailSettings mailSettings)
    {
        // The full email address is the SMTP user name, sent over SSL to the fixed host and port.
        return new SmtpEmailProvider(
            new SmtpClient
            {
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Credentials = new NetworkCredential(mailSettings.Email, mailSettings.GetDecryptedPassword()),
                EnableSsl = true,
                Host = "smtp-mail.outlook.com",
                Port = 587
            },
            mailSettings.Email);
    }

    /// <summary>
    /// Initializes a configured instance of AOL based on settings. 
    /// </summary>
    /// <returns>SMTP instance</returns>
    private SmtpEmailProvider CreateAolInstance(MailSettings mailSettings)
    {
        return new SmtpEmailProvider(
            new SmtpClient
            {
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Credentials = new NetworkCredential(
                    mailSettings.Email[..mailSettings.Email.IndexOf('@')],
                    mailSettings.GetDecryptedPassword()),
                EnableSsl = true,
                Host = "smtp.aol.com",
                Port = 25
            }, mailSettings.Email);
    }

    /// <summary>
    /// Initializes a configured instance of an SMTP client based on settings. 
    /// </summary>
    /// <returns>SMTP instance</returns>
    private SmtpEmailProvider CreateManualInstance(MailSettings mailSettings)
    {
        // Host, port, SSL and user name all come from the settings, and the user name may differ
        // from the sender address.
        return new SmtpEmailProvider(
            new SmtpClient
            {
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Credentials = new NetworkCredential(mailSettings.Username, mailSettings.GetDecryptedPassword()),
                Host = mailSettings.SMTPAddress,
                Port = mailSettings.Port,
                EnableSsl = mailSettings.EnableSsl
            }, mailSettings.Email);
    }
}
