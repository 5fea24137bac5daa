/*
 * Refreshes the stored Microsoft 365 access token without user interaction. It finds the cached
 * MSAL account whose username matches the configured email and silently acquires a token for the
 * default scopes. It then writes the new access token to the mail settings and saves them. It
 * returns false when no account matches or MSAL needs interaction; other exceptions propagate.
 */
using Microsoft.Identity.Client;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Services.Email;

namespace TelnoRen.Model.Services.Email.Providers.Microsoft365
{
    /// <summary>
    /// Implementation of Microsoft 365 token refresh service.
    /// </summary>
    public sealed class Office365TokenService : ITokenRefreshService
    {
        private readonly IMicrosoft365AuthenticationService _authService;
        private readonly MailSettings _mailSettings;

        public Office365TokenService(MailSettings mailSettings)
        {
            _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
            // This constructor builds its own authentication service on the same MailSettings, so
            // token cache updates from the service land in these settings.
            _authService = new Microsoft365AuthenticationService(mailSettings);
        }

        public Office365TokenService(IMicrosoft365AuthenticationService authService, MailSettings mailSettings)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
        }

        public async Task<bool> RefreshTokenAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // The account list comes from MSAL's token cache, which the authentication service
                // loads from the mail settings before access.
                var accounts = await _authService.GetClientApplication().GetAccountsAsync();
                // Uses ordinal, case-insensitive matching, so an Email whose casing differs from
                // the MSAL username still finds the account. A null Username would throw here.
                var account = accounts?.FirstOrDefault(a => a.Username.Equals(_mailSettings.Email, StringComparison.OrdinalIgnoreCase));

                if (account == null)
                {
                    Log.Model.Warn("No Microsoft 365 account found for token refresh");
                    return false;
                }

                // Uses the authentication service's default scopes. It throws
                // MsalUiRequiredException when the cached tokens cannot be renewed silently.
                var result = await _authService.AcquireTokenSilentAsync(account);

                // Update settings with new token
                _mailSettings.Office365AccessToken = result.AccessToken;
                // When both share one MailSettings, this save also persists the encrypted token
                // cache stored during the silent call.
                _mailSettings.Save();

                Log.VM.Debug($"Successfully refreshed Microsoft 365 token for {_mailSettings.Email}");
                return true;
            }
            catch (MsalUiRequiredException ex)
            {
                // This yields the same false result as a missing account, so callers cannot tell
                // the two cases apart from the return value.
                Log.VM.Warn(ex, "Microsoft 365 token refresh requires user interaction");
                return false;
            }
        }
    }
}
