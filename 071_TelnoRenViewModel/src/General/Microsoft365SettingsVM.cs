/*
 * Signs a user in to Microsoft 365 through the auth service, stores the access token and account
 * name in the mail settings, and fills the inherited profile fields from Microsoft Graph. The
 * constructor sets its dependencies and then runs the base class's check command, which tries a
 * silent sign-in with the account that matches the stored email. The authenticate command tries a
 * silent sign-in first and an interactive one after it. Both paths save the settings and then call
 * UpdateProfileInfoAsync, which reads the user's name, mail and photo, and writes the photo to a
 * fixed image file. Clearing wipes the token, cache, email and image file.
 */
using System.IO;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Settings.Program;
using System.Reactive;
using System.Windows.Input;
using ReactiveUI;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.General
{
    public class Microsoft365SettingsVM : OAuthAndProfileInfoLoginVM, IMicrosoft365SettingsVM
    {
        private readonly IMicrosoft365AuthenticationService _authService;
        private readonly MailSettings _mailSettings;
        /// <summary>
        /// Fixed path of the cached profile photo inside the images directory;
        /// UpdatePhotoProfileAsync writes it and ClearAuthenticationAsync deletes it.
        /// </summary>
        private readonly string _microsoftProfileImage;
        private readonly ITokenRefreshService _tokenRefreshService;

        public Microsoft365SettingsVM(IMicrosoft365AuthenticationService authService, MailSettings mailSettings,
            IApplicationPaths applicationPaths, ITokenRefreshService? tokenRefreshService)
        {
            // The fields are assigned before the silent check at the end of the constructor runs,
            // because CheckAuthenticateAsync reads _authService and _mailSettings; the constructor
            // does not wait for that check to finish.
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
            _microsoftProfileImage = Path.Combine(applicationPaths.ImagesDir.FullName, "microsoftprofileimage.jpeg");
            // When no refresh service is passed in, an Office365TokenService over the same auth
            // service and settings is used, so RefreshTokenAsync and the Graph token provider
            // always have one.
            _tokenRefreshService = tokenRefreshService ??
                                   new Office365TokenService(_authService, _mailSettings);
            CheckIfUserCancelledCommand = ReactiveCommand.Create(CheckIfUserCancelledThenClose);
            // Create<bool> wraps a lambda whose assignment evaluates to true, so the command marks
            // the dialog as cancelled and yields true.
            CancelCommand =
                ReactiveCommand.Create<bool>(() =>
                    UserCancelledDialog = true);
            // try to authenticate silently
            CheckAuthenticationCommand.Execute(null);

        }

        /// <summary>
        /// Set to true by CancelCommand, or by CheckIfUserCancelledThenClose when the dialog closes
        /// without a successful sign-in.
        /// </summary>
        public bool UserCancelledDialog { get; private set; }
        public ICommand CheckIfUserCancelledCommand { get; }

        public ICommand CancelCommand { get; }

        protected override async Task<bool> AuthenticateAsync()
        {
            IAccount? firstAccount = null;

            try
            {
                var app = _authService.GetClientApplication();
                IEnumerable<IAccount> accounts = await app.GetAccountsAsync();
                // A cached account is reused only when the settings hold a token cache; otherwise
                // the silent attempt gets a null account.
                firstAccount = _mailSettings.Office365TokenCache != null
                    ? accounts?.FirstOrDefault()
                    : null;
                var result = await _authService.AcquireTokenSilentAsync(firstAccount);
                _mailSettings.Office365AccessToken = result.AccessToken;
                _mailSettings.Email = result.Account.Username;
                _mailSettings.Save();
                await UpdateProfileInfoAsync();
            }
            catch (MsalUiRequiredException e)
            {
                // A UI-required failure falls through to an interactive sign-in with the same
                // account, which may be null; any failure there returns false.
                Log.VM.Warn($"Error Acquiring Microsoft 365 Token Silently:\n\r{e}");
                try
                {
                    var result = await _authService.AcquireTokenInteractiveAsync(firstAccount);
                    _mailSettings.Office365AccessToken = result.AccessToken;
                    _mailSettings.Email = result.Account.Username;
                    _mailSettings.Save();
                    await UpdateProfileInfoAsync();
                }
                catch (Exception exception)
                {
                    Log.VM.Warn($"Error Acquiring Microsoft 365 Token:\n\r{exception}");
                    return false;
                }
            }
            catch (Exception exception)
            {
                // Any other silent failure returns false without trying an interactive sign-in.
                Log.VM.Warn($"Error Acquiring Microsoft 365 Token Silently:\n\r{exception}");
                return false;
            }

            return true;
        }

        public Task<bool> RefreshTokenAsync(CancellationToken cancellationToken = default)
        {
            return _tokenRefreshService.RefreshTokenAsync(cancellationToken);
        }

        private async Task<bool> UpdateProfileInfoAsync()
        {
            // A new Graph client is built on each call; its bearer tokens come from the mail
            // settings through Office365TokenProvider, with the refresh service behind it.
            var tokenProvider = new Office365TokenProvider(_mailSettings, _tokenRefreshService);
            var authProvider = new BaseBearerTokenAuthenticationProvider(tokenProvider);
            var graphServiceClient = new GraphServiceClient(authProvider);
            // Both helpers catch their own errors, so this returns true once the client is built.
            await UpdateInfoProfileAsync(graphServiceClient);
            await UpdatePhotoProfileAsync(graphServiceClient);
            return true;
        }

        private async Task UpdateInfoProfileAsync(GraphServiceClient graphServiceClient)
        {
            try
            {
                var me = await graphServiceClient.Me.GetAsync().ConfigureAwait(false);
                // Falls back to the preferred name and to the user principal name when the display
                // name or mail is null; a null response throws, is logged, and leaves the old
                // values in place.
                PersonFullName = me.DisplayName ?? me.PreferredName;
                PersonEmail = me.Mail ?? me.UserPrincipalName;
            }
            catch (Exception e)
            {
                Log.VM.Warn(e, $"Error Updating Microsoft 365 user info");
            }
        }

        private async Task UpdatePhotoProfileAsync(GraphServiceClient graphServiceClient)
        {
            try
            {
                // Any failure in the request or in the file write clears the path instead of
                // propagating.
                var photoStream = await graphServiceClient.Me.Photos["360x360"]
                    .Content.GetAsync().ConfigureAwait(false);
                if (photoStream == null)
                {
                    ProfileImageFilePath = string.Empty;
                    return;
                }

                var profileImagePath = new FileInfo(_microsoftProfileImage);
                using (FileStream fileStream = profileImagePath.Open(FileMode.OpenOrCreate))
                {
                    await photoStream.CopyToAsync(fileStream);
                }

                // The path is set only after the file stream is disposed, so the property never
                // points at a half-written file.
                ProfileImageFilePath = profileImagePath.FullName;
            }
            catch
            {
                ProfileImageFilePath = string.Empty;
            }
        }

        protected override async Task<bool> CheckAuthenticateAsync()
        {
            var app = _authService.GetClientApplication();
            IAccount? cachedAccount = null;

            try
            {
                var accounts = await app.GetAccountsAsync();
                // Unlike AuthenticateAsync, this picks the cached account whose username equals
                // the stored email and never falls back to an interactive sign-in; any error
                // returns false without logging.
                cachedAccount = _mailSettings.Office365TokenCache != null
                    ? accounts?.FirstOrDefault(a => a.Username.Equals(_mailSettings.Email))
                    : null;

                var result = await _authService.AcquireTokenSilentAsync(cachedAccount);
                _mailSettings.Office365AccessToken = result.AccessToken;
                _mailSettings.Email = result.Account.Username;
                _mailSettings.Save();
                await UpdateProfileInfoAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override Task ClearAuthenticationAsync()
        {
            try
            {
                // Errors are logged and not rethrown, so the base command still sets
                // IsAuthenticated to false afterwards.
                _mailSettings.Office365AccessToken = string.Empty;
                _mailSettings.Office365TokenCache = null;
                _mailSettings.Email = string.Empty;
                if (File.Exists(_microsoftProfileImage))
                {
                    File.Delete(_microsoftProfileImage);
                }

                _mailSettings.Save();
            }
            catch (Exception e)
            {
                Log.VM.Error($"Error clearing Microsoft 365 settings:\n\r{e}");
            }
            return Task.CompletedTask;
        }

        private void CheckIfUserCancelledThenClose()
        {
            // Closing while not authenticated counts as a cancel; RaiseCloseDialog comes from
            // ViewModelDialogBase.
            UserCancelledDialog = !IsAuthenticated;
            RaiseCloseDialog();
        }
    }
}
