/*
 * Wraps an MSAL public client application for Microsoft 365 sign-in with a fixed scope list.
 * Tokens can be obtained silently for a known account or through an interactive account picker.
 * The MSAL token cache is kept in MailSettings: before each cache access the stored bytes are
 * decrypted with DPAPI for the current Windows user and loaded, and after a change the cache is
 * serialized, encrypted and written back.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MotionCatalyst.Settings.Program;
using Microsoft.Identity.Client;

namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;

public sealed class Microsoft365AuthenticationService : IMicrosoft365AuthenticationService
{
    private const string ClientId = "YOUR_AZURE_APP_CLIENT_ID";
    private const string Instance = "https://login.microsoftonline.com/";
    private const string Tenant = "common";
    /// <summary>
    /// Every silent and interactive request asks for exactly these scopes, so tokens cached under a
    /// different scope set may not be found silently.
    /// </summary>
    private static readonly string[] DefaultScopes = { "user.read", "mail.send", "mail.readwrite" };
    
    private readonly IPublicClientApplication _clientApp;
    private readonly MailSettings _mailSettings;
    
    public Microsoft365AuthenticationService(MailSettings mailSettings)
    {
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
        
        // The "common" tenant accepts both work or school and personal Microsoft accounts. The
        // second argument turns on authority validation.
        var builder = PublicClientApplicationBuilder.Create(ClientId)
           .WithAuthority(Instance + Tenant, true)
            .WithDefaultRedirectUri();
        
        _clientApp = builder.Build();
        
        // Set up token caching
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
        return await _clientApp.AcquireTokenSilent(DefaultScopes, account).ExecuteAsync();
    }
    
    public async Task<AuthenticationResult> AcquireTokenInteractiveAsync(IAccount account = null)
    {
        var builder = _clientApp.AcquireTokenInteractive(DefaultScopes);
        
        if (account != null)
        {
            builder = builder.WithAccount(account);
        }
        
        // Prompt.SelectAccount always shows the account picker, even when an account hint was
        // supplied above.
        return await builder.WithPrompt(Prompt.SelectAccount).ExecuteAsync();
    }
    
    private void BeforeCacheAccessNotification(TokenCacheNotificationArgs args)
    {
        if (_mailSettings.Office365TokenCache == null) return;
        
        // DataProtectionScope.CurrentUser means only the same Windows user can decrypt the cache;
        // for another user Unprotect throws and the cache cannot be loaded.
        var unprotectedData = ProtectedData.Unprotect(_mailSettings.Office365TokenCache, null, DataProtectionScope.CurrentUser);
        args.TokenCache.DeserializeMsalV3(unprotectedData);
    }
    
    private void AfterCacheAccessNotification(TokenCacheNotificationArgs args)
    {
        if (!args.HasStateChanged) return;
        
        var cacheData = args.TokenCache.SerializeMsalV3();
        // This updates only the in-memory MailSettings and does not call Save. The bytes reach
        // disk only when settings are saved elsewhere, such as after a refresh in
        // Office365TokenService.
        _mailSettings.Office365TokenCache = ProtectedData.Protect(cacheData, null, DataProtectionScope.CurrentUser);
    }
}
