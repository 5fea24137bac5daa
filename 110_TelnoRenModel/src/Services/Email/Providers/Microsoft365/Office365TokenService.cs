/*
 * Refreshes the stored Microsoft 365 access token without user interaction. It finds the cached
 * MSAL account whose username matches the configured email, acquires a token silently, writes the
 * access token into MailSettings and saves it. Every failure path returns false, and callers must
 * treat false as "the user needs to sign in interactively or check the configuration".
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using Microsoft.Identity.Client;

namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;

public sealed class Office365TokenService : ITokenRefreshService
{
    private readonly IMicrosoft365AuthenticationService _authService;
    private readonly MailSettings _mailSettings;
    
    public Office365TokenService(MailSettings mailSettings)
    {
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
        // The auth service is given the same MailSettings instance, so token-cache updates it
        // writes are persisted by the Save call in RefreshTokenAsync.
        _authService = new Microsoft365AuthenticationService(mailSettings);
    }
    
    // Alternative constructor for dependency injection
    public Office365TokenService(IMicrosoft365AuthenticationService authService, MailSettings mailSettings)
    {
        _authService = authService ?? throw new ArgumentNullException(nameof(authService));
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
    }
    
    public async Task<bool> RefreshTokenAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Try to use cached token first
            var accounts = await _authService.GetClientApplication().GetAccountsAsync();
            // Username match ignores case, so a stored email that differs only in case still finds
            // the account.
            var account = accounts?.FirstOrDefault(a => a.Username.Equals(_mailSettings.Email, StringComparison.OrdinalIgnoreCase));
            
            if (account == null)
            {
                Log.Model.Warn("No Microsoft 365 account found for token refresh");
                return false;
            }
            
            // Saving here also persists the encrypted token cache that the auth service's
            // after-access callback just wrote into the same settings object.
            var result = await _authService.AcquireTokenSilentAsync(account);
            _mailSettings.Office365AccessToken = result.AccessToken;
            _mailSettings.Save();
            
            Log.VM.Debug($"Successfully refreshed Microsoft 365 token for {_mailSettings.Email}");
            return true;
        }
        catch (MsalUiRequiredException ex)
        {
            Log.VM.Warn($"Microsoft 365 token refresh requires user interaction: {ex.Message}");
            return false;
        }
        catch (Exception ex)
        {
            // Any other error, such as a network failure, is logged with its message only and
            // reported as false, like the case with no account.
            Log.VM.Error($"Error refreshing Microsoft 365 token: {ex.Message}");
            return false;
        }
    }
}
