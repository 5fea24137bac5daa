/*
 * Turns the stored mail settings into a ready email provider. CreateConfigured passes the
 * configured provider kind to Create, which checks the settings and then dispatches on the kind.
 * Office 365 sends through a Microsoft Graph client with bearer tokens, Gmail through Google
 * credentials, and the other kinds through an SmtpClient. A second Create overload builds an SMTP
 * provider from settings passed in by the caller.
 */
using MelraLin.MotionCatalyst.DomainModel;

using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using MotionCatalyst.Settings;

using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using TelnoRen.Utilities.YouTube;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Mail;

namespace TelnoRen.Model.Services.Email.Providers;

public class EmailProviderFactory : IEmailProviderFactory
{
    /// <summary>
    /// Read on every call rather than copied, so each provider is built from the values current at
    /// that moment.
    /// </summary>
    private readonly ISettingsModel _settingsModel;

    public EmailProviderFactory([NotNull] ISettingsModel settingsModel)
    {
        ArgumentNullException.ThrowIfNull(settingsModel);

        _settingsModel = settingsModel;
    }

    public IEmailProvider CreateConfigured()
    {
        return Create(_settingsModel.Mail.MailProvider);
    }

    public IEmailProvider Create(MailProvider mailProvider)
    {
        // Throws only when both checks fail. Invalid mail settings with a non-blank YouTube access
        // token still get through, and so does a blank token when the mail settings are valid.
        if (!_settingsModel.Mail.IsValid &&
            string.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
        {
            throw new MailException(MailError.MailSettingsIncomplete);
        }

        return mailProvider switch
        {
            MailProvider.Office365 => CreateOffice365Instance(),
            MailProvider.Gmail => CreateGmailInstance(),
            MailProvider.Outlook => CreateOutlookInstance(),
            MailProvider.AOL => CreateAolInstance(),
            MailProvider.Manual => CreateManualInstance(),
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Builds an SMTP provider from the given settings, and the guard checks the settings passed
    /// in.
    /// </summary>
    public IEmailProvider Create(Program.MailSettings mailSettings)
    {
        if (!mailSettings.IsValid &&
            string.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
        {
            throw new MailException(MailError.MailSettingsIncomplete);
        }

        // Host, port, SSL and credentials come from the given settings, but the token fallback in
        // the guard above reads the injected model.
        var smtpClient = new SmtpClient
        {
            DeliveryMethod = SmtpDeliveryMethod.Network,
            Credentials = new NetworkCredential(mailSettings.Username, mailSettings.GetDecryptedPassword()),
            Host = mailSettings.SMTPAddress,
            Port = mailSettings.Port,
            EnableSsl = mailSettings.EnableSsl
        };

        return new SmtpEmailProvider(smtpClient, mailSettings.Email);
    }

    private Office365EmailProvider CreateOffice365Instance()
    {
        var tokenService = new Office365TokenService(_settingsModel.Mail);
        // The same token service instance goes to both the token provider and the returned email
        // provider.
        var tokenProvider = new Office365TokenProvider(_settingsModel.Mail, tokenService);
        var authProvider = new BaseBearerTokenAuthenticationProvider(tokenProvider);
        // The Graph client asks the bearer provider, and through it the token provider, for a
        // token when it authenticates requests.
        var clientConfig = new GraphServiceClient(authProvider);

        return new Office365EmailProvider(clientConfig, _settingsModel.Mail.Email, tokenService);
    }

    private GmailEmailProvider CreateGmailInstance()
    {
        // Gmail takes its access token, refresh token and sender address from the General
        // settings, not from the Mail settings.
        return new GmailEmailProvider(new Utilities.YouTube.GmailService(new GoogleCredentialsTelnoRen(),
            new Utilities.YouTube.GoogleCredentialsUser(_settingsModel.General.YouTubeAccessToken,
                _settingsModel.General.YouTubeRefreshToken), ProductInformation.ProductName),
            _settingsModel.General.YouTubeEmail);
    }

    private SmtpEmailProvider CreateOutlookInstance()
    {
        var smtpClient = new SmtpClient
        {
            DeliveryMethod = SmtpDeliveryMethod.Network,
            Credentials = new NetworkCredential(_settingsModel.Mail.Email, _settingsModel.Mail.GetDecryptedPassword()),
            EnableSsl = true,
            Host = "smtp-mail.outlook.com",
            Port = 587
        };

        return new SmtpEmailProvider(smtpClient, _settingsModel.Mail.Email);
    }

    private SmtpEmailProvider CreateAolInstance()
    {
        var smtpClient = new SmtpClient
        {
            DeliveryMethod = SmtpDeliveryMethod.Network,
            Credentials = new NetworkCredential(_settingsModel.Mail.Email.Substring(0, _settingsModel.Mail.Email.IndexOf('@')),
                _settingsModel.Mail.GetDecryptedPassword()),
            EnableSsl = true,
            Host = "smtp.aol.com",
            Port = 25,
        };

        return new SmtpEmailProvider(smtpClient, _settingsModel.Mail.Email);
    }

    private SmtpEmailProvider CreateManualInstance()
    {
        var smtpClient = new SmtpClient
        {
            DeliveryMethod = SmtpDeliveryMethod.Network,
            Credentials = new NetworkCredential(_settingsModel.Mail.Username, _settingsModel.Mail.GetDecryptedPassword()),
            Host = _settingsModel.Mail.SMTPAddress,
            Port = _settingsModel.Mail.Port,
            EnableSsl = _settingsModel.Mail.EnableSsl
        };

        return new SmtpEmailProvider(smtpClient, _settingsModel.Mail.Email);
    }
}
