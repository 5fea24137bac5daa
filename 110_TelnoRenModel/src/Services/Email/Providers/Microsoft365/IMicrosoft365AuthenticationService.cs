using Microsoft.Identity.Client;

namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;

/// <summary>
/// Service for handling Microsoft 365 authentication using MSAL.
/// </summary>
public interface IMicrosoft365AuthenticationService
{
    /// <summary>
    /// Gets the configured MSAL client application.
    /// </summary>
    /// <returns>The configured IPublicClientApplication instance.</returns>
    IPublicClientApplication GetClientApplication();

    /// <summary>
    /// Gets the default scopes required for Microsoft Graph Mail.Send API.
    /// </summary>
    /// <returns>Array of scope strings.</returns>
    string[] GetDefaultScopes();

    /// <summary>
    /// Attempts to acquire an access token silently using a cached account.
    /// </summary>
    /// <param name="account">The account to use for silent authentication.</param>
    /// <returns>The authentication result with access token.</returns>
    Task<AuthenticationResult> AcquireTokenSilentAsync(IAccount account);

    /// <summary>
    /// Acquires an access token interactively (opens browser for user authentication).
    /// </summary>
    /// <param name="account">Optional account hint for interactive authentication.</param>
    /// <returns>The authentication result with access token.</returns>
    Task<AuthenticationResult> AcquireTokenInteractiveAsync(IAccount? account = null);
}
