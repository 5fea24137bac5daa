/*
 * Manages a Google account login for YouTube, starting from the cached name, email and profile
 * image in the general settings. Authentication opens a browser OAuth window for the combined
 * scopes and exchanges the returned code for user credentials. It then tests YouTube access and
 * fetches profile details and the profile image, writing tokens and profile data to the settings
 * and saving them. A separate check rebuilds credentials from the saved tokens, and clearing wipes
 * them and deletes the stored image. The cancel flag and close command let the caller tell whether
 * the dialog ended without an authenticated account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.Installation.Info;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model;
using TelnoRen.Utilities;
using TelnoRen.Utilities.YouTube;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.General
{
    public sealed class GoogleSettingsVM : OAuthAndProfileInfoLoginVM, IGoogleSettingsVM
    {
        private readonly IApplicationPaths _applicationPaths;
        private readonly List<string> _neededOAuthScopes;
        private readonly GeneralSettings _settings;

        public GoogleSettingsVM(
            GeneralSettings settings,
            IApplicationPaths applicationPaths)
        {
            _settings = settings;
            _applicationPaths = applicationPaths;

            // Scopes from the profile, YouTube and mail services are merged so one consent screen
            // grants them all.
            _neededOAuthScopes = new List<string>();
            _neededOAuthScopes.AddRange(GooglePlusProfileService.NeededScopes);
            _neededOAuthScopes.AddRange(YouTubeService.NeededScopes);
            _neededOAuthScopes.AddRange(GmailService.NeededScopes);

            // Shows the last saved profile before any authentication finishes.
            PersonFullName = _settings.YouTubePersonName;
            PersonEmail = _settings.YouTubeEmail;
            ProfileImageFilePath = _settings.YouTubeProfileImagePath;

            CheckIfUserCancelledCommand = new DelegateCommand(CheckIfUserCancelledThenClose);
            // Only raises the flag; closing the dialog happens in CheckIfUserCancelledThenClose.
            CancelCommand = new DelegateCommand(() =>
            {
                UserCancelledDialog = true;
            });

            // Runs the inherited check command from the constructor, so the fields above must
            // already be set.
            CheckAuthenticationCommand.Execute(null);
        }

        public bool UserCancelledDialog { get; private set; }

        public ICommand CheckIfUserCancelledCommand { get; }

        public ICommand CancelCommand { get; }

        protected override Task ClearAuthenticationAsync()
        {
            _settings.YouTubeAccessToken = string.Empty;
            _settings.YouTubeRefreshToken = string.Empty;
            _settings.YouTubeEmail = string.Empty;
            _settings.YouTubePersonName = string.Empty;
            // A failed delete is only logged, and the stored path is cleared either way.
            if (_settings.YouTubeProfileImagePath != null && File.Exists(_settings.YouTubeProfileImagePath))
            {
                try
                {
                    File.Delete(_settings.YouTubeProfileImagePath);
                }
                catch (Exception ex)
                {
                    Log.VM.Warn(ex, "Unable to delete youtube profile image");
                }
            }
            // The other fields are cleared in memory above; this call clears the image path
            // through the settings' update-and-save helper.
            _settings.UpdateAndSaveIfNeeded(v => v.YouTubeProfileImagePath, string.Empty);

            return Task.CompletedTask;
        }

        private void CheckIfUserCancelledThenClose()
        {
            // Recomputed at close: closing while authenticated counts as not cancelled, even after
            // Cancel set the flag.
            UserCancelledDialog = !IsAuthenticated;
            RaiseCloseDialog();
        }

        protected override async Task<bool> AuthenticateAsync()
        {
            // 1) Authenticate and let user grant application needed scopes
            var credentialsApp = new GoogleCredentialsTelnoRen();
            var googleOAuthParser = new OAuthBrowserParserGoogle(credentialsApp, _neededOAuthScopes, "https://accounts.google.com/o/oauth2/auth");
            await googleOAuthParser.ShowOAuthWindow();
            // Without an authorization code nothing is exchanged or saved.
            if (googleOAuthParser.AuthCode == null) return false;

            // 2) Get user credentials by using the authcode
            IGoogleOAuthCredentialsUser credentialsUser = await GoogleService.GetUserCredentialsFromAuthCodeAsync(credentialsApp,  googleOAuthParser.AuthCode,
                                                                                                       googleOAuthParser.Redirect, _neededOAuthScopes);

            // 3) Test authentication by using user crdentials
            bool youTubeOk = await UpdateYouTubeAccessAsync(credentialsApp, credentialsUser);
            // The profile result is ignored; only the YouTube test decides the returned value, so
            // a profile failure still counts as a successful login.
            await UpdateProfileInfoAsync(credentialsApp, credentialsUser);

            return youTubeOk;
        }

        private async Task<bool> UpdateYouTubeAccessAsync(
            GoogleCredentialsTelnoRen credentialsApp,
            IGoogleOAuthCredentialsUser credentialsUser)
        {
            var youTubeService = new YouTubeService(
                credentialsApp,
                credentialsUser,
                ProductInformation.ProductName);

            // Test access to youtube with user credentials
            bool youTubeAccessOk = await youTubeService.TestAuthenticationAsync();
            // Tokens are persisted only after the test succeeds, so a failed test leaves the
            // previous tokens untouched.
            if (youTubeAccessOk)
            {
                _settings.YouTubeAccessToken = credentialsUser.AccessToken;
                _settings.YouTubeRefreshToken = credentialsUser.RefreshToken;
                _settings.Save();
            }
            return youTubeAccessOk;
        }

        private async Task<bool> UpdateProfileInfoAsync(
            GoogleCredentialsTelnoRen credentialsApp,
            IGoogleOAuthCredentialsUser credentialsUser)
        {
            GooglePlusProfileService googlePlusProfileService = new GooglePlusProfileService(
                    credentialsApp,
                    credentialsUser,
                    ProductInformation.ProductName);
            try
            {
                GooglePlusProfileService.GoogleUserInfo profileInfo = await googlePlusProfileService.GetGoogleUserInfoAsync();
                // Each value goes to both the bound property and the settings before one Save
                // call.
                PersonFullName = _settings.YouTubePersonName = profileInfo.Name;
                PersonEmail = _settings.YouTubeEmail = profileInfo.Email;

                FileInfo profileImagePath = await DownloadProfileImageAsync(profileInfo);
                // On a failed or skipped download the previous image path is kept.
                if (profileImagePath != null)
                {
                    ProfileImageFilePath = _settings.YouTubeProfileImagePath = profileImagePath.FullName;
                }

                _settings.Save();
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including one in the settings save, is logged and reported as false
                // rather than thrown.
                Log.VM.Error(e);
            }
            return false;
        }

        private async Task<FileInfo> DownloadProfileImageAsync(GooglePlusProfileService.GoogleUserInfo profileInfo)
        {
            try
            {
                // A null image URI returns null without touching the file.
                if (profileInfo.ImageUri != null)
                {
                    // Always writes the same file name, and FileMode.Create truncates an existing
                    // file, so each login replaces the previous image.
                    var profileImagePath = new FileInfo(Path.Combine(_applicationPaths.ImagesDir.FullName, @"youtubeprofileimage.jpeg"));
                    using (FileStream fileStream = profileImagePath.Open(FileMode.Create))
                    {
                        using (var httpClient = new HttpClient())
                        {
                            await (await httpClient.GetStreamAsync(profileInfo.ImageUri)).CopyToAsync(fileStream);
                            return profileImagePath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex);
            }
            return null;
        }

        protected override async Task<bool> CheckAuthenticateAsync()
        {
            // Both saved tokens are required; a missing one fails the check without any network
            // call.
            if (String.IsNullOrWhiteSpace(_settings.YouTubeAccessToken) || string.IsNullOrWhiteSpace(_settings.YouTubeRefreshToken)) return false;
            var automaticLoginCredentialsApp = new GoogleCredentialsTelnoRen();
            var automaticLoginCredentialsUser = new GoogleCredentialsUser(_settings.YouTubeAccessToken, _settings.YouTubeRefreshToken);
            var youTubeService = new YouTubeService(automaticLoginCredentialsApp, automaticLoginCredentialsUser, ProductInformation.ProductName);
            return await youTubeService.TestAuthenticationAsync();
        }
    }
}
