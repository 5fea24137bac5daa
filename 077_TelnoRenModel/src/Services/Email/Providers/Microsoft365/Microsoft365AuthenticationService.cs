using System.Security.Cryptography;
using Microsoft.Identity.Client;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;

/// <summary>
/// Keeps MSAL's token cache in mail settings, encrypted with DPAPI for the current Windows user, so
/// the cache can only be read back under that same Windows user.
/// </summary>
public sealed class Microsoft365AuthenticationService : IMicrosoft365AuthenticationService
{
    private const string ClientId = "00000000-0000-0000-0000-000000000000";
    private const string Tenant = "common";
    private const string Instance = "https://login.microsoftonline.com/";

    private static readonly string[] DefaultScopes = new[] { "user.read", "mail.send", "mail.readwrite" };

    private readonly IPublicClientApplication _clientApp;
    private readonly MailSettings _mailSettings;
    /// <summary>
    /// Both delegates map bytes to bytes. Decryption failures are expected to surface as
    /// CryptographicException, since only that type is caught below.
    /// </summary>
    private readonly Func<byte[], byte[]> _unprotect;
    private readonly Func<byte[], byte[]> _protect;

    public Microsoft365AuthenticationService(MailSettings mailSettings)
        : this(mailSettings, UnprotectForCurrentUser, ProtectForCurrentUser)
    {
    }

    /// <summary>
    /// Tests inject the OS protection calls: <see cref="ProtectedData"/> is DPAPI on Windows and
    /// throws <see cref="PlatformNotSupportedException"/> on macOS, where every cache hand-off would throw.
    /// </summary>
    internal Microsoft365AuthenticationService(
        MailSettings mailSettings,
        Func<byte[], byte[]> unprotect,
        Func<byte[], byte[]> protect)
    {
        _unprotect = unprotect ?? throw new ArgumentNullException(nameof(unprotect));
        _protect = protect ?? throw new ArgumentNullException(nameof(protect));
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));

        _clientApp = PublicClientApplicationBuilder
            .Create(ClientId)
            .WithAuthority(Instance + Tenant)
            .WithDefaultRedirectUri()
            .Build();

        // Both hooks must be registered before any token call. Without them, MSAL keeps tokens
        // only in memory and every launch would need an interactive sign-in.
        _clientApp.UserTokenCache.SetBeforeAccess(BeforeCacheAccessNotification);
        _clientApp.UserTokenCache.SetAfterAccess(AfterCacheAccessNotification);
    }

    public IPublicClientApplication GetClientApplication()
    {
        return _clientApp;
    }

    public string[] GetDefaultScopes()
    {
        return DefaultScopes;
    }

    public async Task<AuthenticationResult> AcquireTokenSilentAsync(IAccount account)
    {
        // Throws MsalUiRequiredException when the cache cannot satisfy the request silently.
        // Callers are expected to fall back to the interactive flow.
        return await _clientApp.AcquireTokenSilent(DefaultScopes, account).ExecuteAsync();
    }

    public async Task<AuthenticationResult> AcquireTokenInteractiveAsync(
        IAccount? account = null)
    {
        var builder = _clientApp.AcquireTokenInteractive(DefaultScopes);

        if (account != null)
        {
            builder = builder.WithAccount(account);
        }

        // SelectAccount always shows the account picker, even when an account hint was passed.
        return await builder
            .WithPrompt(Prompt.SelectAccount)
            .ExecuteAsync();
    }

    private static byte[] UnprotectForCurrentUser(byte[] data)
    {
        // The null entropy must match the one used in ProtectForCurrentUser, or the data cannot be
        // decrypted.
        return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
    }

    private static byte[] ProtectForCurrentUser(byte[] data)
    {
        return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
    }

    private void BeforeCacheAccessNotification(TokenCacheNotificationArgs args)
    {
        var cache = _mailSettings.Office365TokenCache;
        // With no stored cache, MSAL is left with an empty cache and the user has to sign in.
        if (cache is null) return;

        byte[] decrypted;
        try
        {
            decrypted = _unprotect(cache);
        }
        catch (CryptographicException ex)
        {
            // The cache was encrypted against a different profile or machine, so it is unreadable
            // here for good and the user just has to sign in again. Failing to read must not block
            // sign-in, so clear the stale cache and let MSAL acquire fresh tokens.
            Log.Model.Warn(ex,
                $"The stored Microsoft 365 token cache could not be decrypted, for example after a " +
                $"Windows profile or machine change. Clearing it so the user must sign in again.");
            // Clears any tokens already held in memory, so nothing stale survives alongside the
            // unreadable blob.
            args.TokenCache.DeserializeMsalV3(null, shouldClearExistingCache: true);
            _mailSettings.Office365TokenCache = null;
            _mailSettings.Save();
            return;
        }

        // The stored bytes are MSAL v3 format; SerializeMsalV3 in the after-access hook must stay
        // paired with this.
        args.TokenCache.DeserializeMsalV3(decrypted);
    }

    private void AfterCacheAccessNotification(TokenCacheNotificationArgs args)
    {
        // Skips the encrypt-and-assign when MSAL only read the cache.
        if (!args.HasStateChanged)
            return;

        try
        {
            // Only updates the in-memory settings; this path does not call Save, so the cache
            // persists only when something saves the settings later.
            _mailSettings.Office365TokenCache = _protect(args.TokenCache.SerializeMsalV3());
        }
        catch (CryptographicException ex)
        {
            // Failing to store the cache must not fail the request that triggered it; the user just
            // signs in again next time.
            Log.Model.Warn(ex,
                $"The Microsoft 365 token cache could not be encrypted, so it was not stored. The " +
                $"user must sign in again next time.");
            // Drops the previous blob too, so the next load starts from an empty cache rather than
            // older tokens.
            _mailSettings.Office365TokenCache = null;
        }
    }
}
