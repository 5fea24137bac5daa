/*
 * Hands out the Office 365 access token kept in MailSettings, refreshing it first when it is
 * missing, not readable as a JWT, or within five minutes of expiry. The refresh goes through the
 * optional ITokenRefreshService, and after a successful refresh the token is read again from the
 * settings. If there is no service or the refresh fails, GetAuthorizationTokenAsync throws
 * TokenRefreshRequiredException, which signals that user interaction is required.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions.Authentication;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;

/// <summary>
/// Token provider for Office 365 API authentication.
/// This class is designed to be instantiated by a dependency injection container,
/// with all external dependencies provided through constructor parameters.
/// </summary>
public sealed class Office365TokenProvider : IAccessTokenProvider
{
    private readonly ITokenRefreshService? _tokenRefreshService;
    private readonly MailSettings _mailSettings;

    /// <summary>
    /// Creates a new Office 365 token provider
    /// </summary>
    /// <param name="mailSettings">Mail settings containing the token</param>
    /// <param name="tokenRefreshService">Optional service for refreshing expired tokens</param>
    public Office365TokenProvider(MailSettings mailSettings, ITokenRefreshService? tokenRefreshService = null)
    {
        _tokenRefreshService = tokenRefreshService;
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
        // Built without a host list; GetAuthorizationTokenAsync does not check its uri argument
        // against it.
        AllowedHostsValidator = new AllowedHostsValidator(null);
    }

    public AllowedHostsValidator AllowedHostsValidator { get; }

    public async Task<string> GetAuthorizationTokenAsync(
        Uri uri,
        Dictionary<string, object>? additionalAuthenticationContext = null,
        CancellationToken cancellationToken = default)
    {
        if (!IsTokenExpired())
            return _mailSettings.Office365AccessToken;

        Log.General.Debug("Office365 token is expired or empty, attempting token refresh");

        // On success the token is read back from the settings, so the caller gets whatever value
        // the refresh service left there.
        if (await AttemptTokenRefreshAsync(cancellationToken))
            return _mailSettings.Office365AccessToken;

        throw new TokenRefreshRequiredException("Token refresh failed, user interaction required");
    }

    /// <summary>
    /// Returns false both when no refresh service was supplied and when the service reports
    /// failure; exceptions from the service are not caught here.
    /// </summary>
    private async Task<bool> AttemptTokenRefreshAsync(CancellationToken cancellationToken)
    {
        if (_tokenRefreshService == null)
        {
            Log.General.Warn("No token refresh service available");
            return false;
        }

        if (await _tokenRefreshService.RefreshTokenAsync(cancellationToken))
        {
            Log.General.Debug("Office365 token refresh successful");
            return true;
        }

        Log.General.Warn("Office365 token refresh failed, user interaction required");
        return false;
    }

    /// <summary>
    /// Treats every doubtful case as expired: an empty token, text that is not a JWT, or a parse
    /// error. Otherwise a five-minute margin applies, so with ValidTo at 12:00 UTC the token counts
    /// as expired from just after 11:55.
    /// </summary>
    private bool IsTokenExpired()
    {
        if (string.IsNullOrEmpty(_mailSettings.Office365AccessToken))
            return true;

        var handler = new JwtSecurityTokenHandler();

        if (!handler.CanReadToken(_mailSettings.Office365AccessToken))
        {
            Log.General.Warn("Invalid Office365 token format");
            return true;
        }

        try
        {
            var jsonToken = handler.ReadJwtToken(_mailSettings.Office365AccessToken);
            var expirationTime = jsonToken.ValidTo;
            // ValidTo is in UTC, so it is compared with UtcNow rather than local time.
            return expirationTime.AddMinutes(-5) < DateTime.UtcNow;
        }
        catch (Exception ex)
        {
            Log.General.Error($"Error checking token expiration: {ex.Message}");
            return true;
        }
    }
}
