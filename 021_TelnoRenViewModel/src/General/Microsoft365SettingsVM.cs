/*
 * Signs a user in to Microsoft 365 through MSAL, stores the resulting access token and account
 * name in MailSettings, and then loads the user's display name, email and photo through Microsoft
 * Graph. The base class drives the flow. The constructor fires CheckAuthenticationCommand, which
 * runs a silent-only sign-in for the saved account. AuthenticateCommand runs AuthenticateAsync,
 * which tries silently first and falls back to an interactive prompt. Both paths save settings
 * before calling UpdateProfileInfoAsync. ClearAuthenticationAsync wipes the stored state and the
 * cached photo, and the two dialog commands record whether the dialog ended without a sign-in.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Networking.OAuth;
using MelraLin.WPF.VM;
using Microsoft.Graph;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General;

public class Microsoft365SettingsVM : OAuthAndProfileInfoLoginVM, IMicrosoft365SettingsVM
{
    private readonly IMicrosoft365AuthenticationService _authService;
    private readonly MailSettings _mailSettings;
    /// <summary>
    /// Fixed path of the downloaded photo in the application's images folder; each download
    /// overwrites it and clearing sign-in deletes it.
    /// </summary>
    private readonly string _microsoftProfileImage;
    private readonly ITokenRefreshService _tokenRefreshService;

    public Microsoft365SettingsVM(IMicrosoft365AuthenticationService authService, MailSettings mailSettings,
        IApplicationPaths applicationPaths, ITokenRefreshService? tokenRefreshService)
    {
        _authService = authService ?? throw new ArgumentNullException(nameof(authService));
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));

        _microsoftProfileImage = Path.Combine(applicationPaths.ImagesDir.FullName, "microsoftprofileimage.jpeg");

        // A null refresh service falls back to an Office365TokenService built over the same auth
        // service and settings, so RefreshTokenAsync always has a target.
        _tokenRefreshService = tokenRefreshService ?? new Office365TokenService(_authService, _mailSettings);

        CheckIfUserCancelledCommand = new DelegateCommand(CheckIfUserCancelledThenClose);
        CancelCommand = new DelegateCommand(SetUserCancelled);

        // Starts the silent sign-in check as soon as the view model exists; Execute returns void,
        // so the constructor does not wait for the check to finish.
        CheckAuthenticationCommand.Execute(null);
    }

    /// <summary>
    /// True when the dialog was closed while not authenticated, or after Cancel was pressed.
    /// </summary>
    public bool UserCancelledDialog { get; private set; }
    public ICommand CheckIfUserCancelledCommand { get; }
    public ICommand CancelCommand { get; }

    protected override async Task<bool> AuthenticateAsync()
    {
        IAccount? firstAccount = null;

        AuthenticationResult result = null;
        try
        {
            var accounts = await _authService.GetClientApplication().GetAccountsAsync();
            // An account hint is offered only when a token cache was saved, and then the first
            // cached account is taken regardless of the saved Email, unlike
            // CheckAuthenticateAsync.
            firstAccount = _mailSettings.Office365TokenCache is not null
                ? accounts?.FirstOrDefault()
                : null;

            result = await _authService.AcquireTokenSilentAsync(firstAccount);

            // Token and user name are saved before the profile update because the Graph token
            // provider below is handed _mailSettings.
            _mailSettings.Office365AccessToken = result.AccessToken;
            _mailSettings.Email = result.Account.Username;
            _mailSettings.Save();

            await UpdateProfileInfoAsync();
        }
        catch(MsalUiRequiredException ex)
        {
            // MSAL reported that user interaction is needed, so the sign-in is retried with a
            // prompt using the same account hint.
            Log.VM.Warn($"Error Acquiring Microsoft 365 Token Silently:\n\r{ex}");

            try
            {
                result = await _authService.AcquireTokenInteractiveAsync(firstAccount);

                _mailSettings.Office365AccessToken = result.AccessToken;
                _mailSettings.Email = result.Account.Username;
                _mailSettings.Save();

                await UpdateProfileInfoAsync();
            }
            catch(MsalException ex1)
            {
                // Only an MsalException from the interactive attempt is turned into false here.
                Log.VM.Warn($"Error Acquiring Microsoft 365 Token:\n\r{ex1}");
                return false;
            }
        }
        catch(Exception ex)
        {
            // Any other failure of the silent attempt ends the sign-in without trying
            // interactively.
            Log.VM.Warn($"Error Acquiring Microsoft 365 Token Silently:\n\r{ex}");
            return false;
        }

        return true;
    }

    public Task<bool> RefreshTokenAsync(CancellationToken cancellationToken = default) => _tokenRefreshService.RefreshTokenAsync(cancellationToken);

    private async Task<bool> UpdateProfileInfoAsync()
    {
        // Graph requests get their bearer token from Office365TokenProvider, which receives the
        // settings and the refresh service.
        var tokenProvider = new Office365TokenProvider(_mailSettings, _tokenRefreshService);

        var authProvider = new BaseBearerTokenAuthenticationProvider(tokenProvider);
        var graphServiceClient = new GraphServiceClient(authProvider);

        // Both helpers catch their own exceptions, so a failed profile or photo fetch does not
        // make sign-in report false.
        await UpdateInfoProfileAsync(graphServiceClient);
        await UpdatePhotoProfileAsync(graphServiceClient);

        return true;
    }

    private async Task UpdateInfoProfileAsync(GraphServiceClient graphServiceClient)
    {
        try
        {
            var user = await graphServiceClient.Me.GetAsync().ConfigureAwait(false);
            // Falls back to PreferredName and UserPrincipalName when DisplayName or Mail is null;
            // on error the previous values stay unchanged.
            PersonFullName = user.DisplayName ?? user.PreferredName;
            PersonEmail = user.Mail ?? user.UserPrincipalName;
        }
        catch(Exception e)
        {
            Log.VM.Warn(e, $"Error Updating Microsoft 365 user info");
        }
    }

    private async Task UpdatePhotoProfileAsync(GraphServiceClient graphServiceClient)
    {
        try
        {
            // Requests the 360x360 photo size; a null stream or any exception sets
            // ProfileImageFilePath to empty so no image path remains.
            var profilePicture = await graphServiceClient.Me.Photos["360x360"].Content.GetAsync().ConfigureAwait(false);

            if(profilePicture is null)
            {
                ProfileImageFilePath = string.Empty;
                return;
            }

            var profileImagePath = new FileInfo(_microsoftProfileImage);

            // FileMode.Create replaces any earlier photo at the same path.
            using (var fileStream = profileImagePath.Open(FileMode.Create))
            {
                await profilePicture.CopyToAsync(fileStream);
            }

            ProfileImageFilePath = profileImagePath.FullName;
        }
        catch
        {
            ProfileImageFilePath = string.Empty;
        }
    }

    protected override async Task<bool> CheckAuthenticateAsync()
    {
        // Unlike AuthenticateAsync, picks only the cached account whose user name equals the saved
        // Email.
        var accounts = await _authService.GetClientApplication().GetAccountsAsync();
        var firstAccount = _mailSettings.Office365TokenCache is not null
            ? accounts?.FirstOrDefault(a => a.Username.Equals(_mailSettings.Email))
            : null;

        try
        {
            // Silent only: any failure, including one that needs user interaction, just reports
            // not authenticated.
            var result = await _authService.AcquireTokenSilentAsync(firstAccount);

            _mailSettings.Office365AccessToken = result.AccessToken;
            _mailSettings.Email = result.Account.Username;
            _mailSettings.Save();

            await UpdateProfileInfoAsync();

            return true;
        }
        catch(Exception)
        {
            return false;
        }
    }

    protected override Task ClearAuthenticationAsync()
    {
        try
        {
            _mailSettings.Office365AccessToken = string.Empty;
            // With the cache cleared, the next sign-in offers no account hint.
            _mailSettings.Office365TokenCache = null;
            _mailSettings.Email = string.Empty;

            if(File.Exists(_microsoftProfileImage))
            {
                File.Delete(_microsoftProfileImage);
            }

            _mailSettings.Save();
        }
        catch(Exception ex)
        {
            // Errors are logged, not thrown; the base command still sets IsAuthenticated to false
            // afterwards.
            Log.VM.Error($"Error clearing Microsoft 365 settings:\n\r{ex}");
        }

        return Task.CompletedTask;
    }

    private void CheckIfUserCancelledThenClose()
    {
        // Closing while not authenticated counts as a cancel.
        UserCancelledDialog = !IsAuthenticated;
        RaiseCloseDialog();
    }

    private void SetUserCancelled()
    {
        // Only records the cancel; it does not close the dialog.
        UserCancelledDialog = true;
    }
}
