/*
 * Gives the Kiota request pipeline a bearer token for Office 365 mail by returning the access
 * token held in the mail settings.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.Kiota.Abstractions.Authentication;
using MotionCatalyst.Settings.Program;

#nullable enable

namespace TelnoRen.Model.Services.Email.Providers
{
    public sealed class Office365TokenProvider : IAccessTokenProvider
    {
        private readonly MailSettings _mailSettings;

        public Office365TokenProvider(MailSettings mailSettings)
        {
            _mailSettings = mailSettings;

            AllowedHostsValidator = new AllowedHostsValidator(null);
        }

        public Task<string> GetAuthorizationTokenAsync(System.Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            // The token is read from the settings on every call rather than cached at
            // construction; the uri and context arguments are ignored, and no refresh happens
            // here.
            return Task.FromResult(_mailSettings.Office365AccessToken);
        }

        public AllowedHostsValidator AllowedHostsValidator { get; }
    }
}
