/*
 * Lets the user sign in to a Google account through an OAuth browser window, verifies the
 * resulting tokens with a YouTube test call, and keeps tokens, name, email and a downloaded
 * profile image in the general settings. The constructor merges the profile, YouTube and Gmail
 * scopes into one list, loads the saved profile fields and executes the inherited
 * authentication-check command. AuthenticateAsync runs the browser flow and exchanges the code for
 * user credentials. It then stores the tokens only if YouTube accepts them, and refreshes the
 * profile info separately. CheckAuthenticateAsync reuses the saved token pair, and
 * ClearAuthenticationAsync wipes it together with the profile data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Utilities.YouTube;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Installation.Info;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.General
{
    public sealed class GoogleSettingsVM : OAuthAndProfileInfoLoginVM, IGoogleSettingsVM
    {
        private readonly IApplicationPaths _applicationPaths;
        /// <summary>
        /// The same list goes to the consent window and to the code exchange, so both steps ask for
        /// the combined set from all three services.
        /// </summary>
        private readonly List<string> _neededOAuthScopes;
        private readonly GeneralSettings _settings;

        public GoogleSettingsVM(GeneralSettings settings, IApplicationPaths applicationPaths)
        {
            _settings = settings;
            _applicationPaths = applicationPaths;
            _neededOAuthScopes = new List<string>();
            _neededOAuthScopes.AddRange(GooglePlusProfileService.NeededScopes);
            _neededOAuthScopes.AddRange(YouTubeService.NeededScopes);
            _neededOAuthScopes.AddRange(GmailService.NeededScopes);
            PersonFullName = _settings.YouTubePersonName;
            PersonEmail = _settings.YouTubeEmail;
            ProfileImageFilePath = _settings.YouTubeProfileImagePath;

            // Closing through this command counts as a cancel whenever no sign-in has succeeded,
            // so closing before authenticating leaves UserCancelledDialog true.
            CheckIfUserCancelledCommand = ReactiveCommand.Create(CheckIfUserCancelledThenClose);
            CancelCommand = ReactiveCommand.Create(() => UserCancelledDialog = true);

            CheckAuthenticationCommand.Execute(null);
        }

        /// <summary>
        /// Set either by CancelCommand or by closing while IsAuthenticated is false.
        /// </summary>
        public bool UserCancelledDialog { get; private set; }

        public ICommand CheckIfUserCancelledCommand { get; }

        public ICommand CancelCommand { get; }

        protected override Task ClearAuthenticationAsync()
        {
            _settings.YouTubeAccessToken = string.Empty;
            _settings.YouTubeRefreshToken = string.Empty;
            _settings.YouTubeEmail = string.Empty;
            _settings.YouTubePersonName = string.Empty;

            // The image is deleted only when the path is set and the file exists. A failed delete
            // is logged and the remaining fields are still cleared.
            if (_settings.YouTubeProfileImagePath != null && File.Exists(_settings.YouTubeProfileImagePath))
            {
                try
                {
                    File.Delete(_settings.YouTubeProfileImagePath);
                }
                catch (Exception ex)
                {
                    Log.VM.Warn(ex, $"Unable to delete youtube profile image");
                }
            }
            _settings.UpdateAndSaveIfNeeded(v => v.YouTubeProfileImagePath, string.Empty);

            return Task.CompletedTask;
        }

        private void CheckIfUserCancelledThenClose()
        {
            UserCancelledDialog = !IsAuthenticated;
            RaiseCloseDialog();
        }

        protected override async Task<bool> AuthenticateAsync()
        {
            var credentialsApp = new GoogleCredentialsTelnoRen();

            var googleOAuthParser = new OAuthBrowserParserGoogle(credentialsApp, _neededOAuthScopes, "https://accounts.google.com/o/oauth2/auth");
            await googleOAuthParser.ShowOAuthWindow();
            // A null code means the browser window produced no authorization code, for example
            // when the user closes it. In that case nothing is exchanged or stored.
            if (googleOAuthParser.AuthCode == null) return false;

            var credentialsUser = await GoogleService.GetUserCredentialsFromAuthCodeAsync(credentialsApp, googleOAuthParser.AuthCode, googleOAuthParser.Redirect, _neededOAuthScopes);

            // The result depends only on the YouTube check. A failed profile fetch is logged
            // inside UpdateProfileInfoAsync and does not change the outcome.
            var youTubeOk = await UpdateYouTubeAccessAsync(credentialsApp, credentialsUser);
            await UpdateProfileInfoAsync(credentialsApp, credentialsUser);
            return youTubeOk;
        }

        private async Task<bool> UpdateYouTubeAccessAsync(GoogleCredentialsTelnoRen credentialsApp, IGoogleOAuthCredentialsUser credentialsUser)
        {
            var youTubeService = new YouTubeService(credentialsApp, credentialsUser, ProductInformation.ProductName);
            var isOk = await youTubeService.TestAuthenticationAsync();
            // Tokens are written only after the test call succeeds, so a rejected pair never
            // overwrites the stored one.
            if (isOk)
            {
                _settings.YouTubeAccessToken = credentialsUser.AccessToken;
                _settings.YouTubeRefreshToken = credentialsUser.RefreshToken;
                _settings.Save();
            }
            return isOk;
        }

        private async Task<bool> UpdateProfileInfoAsync(GoogleCredentialsTelnoRen credentialsApp, IGoogleOAuthCredentialsUser credentialsUser)
        {
            var googlePlusService = new GooglePlusProfileService(credentialsApp, credentialsUser, ProductInformation.ProductName);
            try
            {
                var profileInfo = await googlePlusService.GetGoogleUserInfoAsync();
                // Each chained assignment updates the bound property and the stored setting with
                // the same value.
                PersonFullName = _settings.YouTubePersonName = profileInfo.Name;
                PersonEmail = _settings.YouTubeEmail = profileInfo.Email;
                var profileImagePathFileInfo = await DownloadProfileImageAsync(profileInfo);
                // When no image was downloaded, the previously stored image path is kept.
                if(profileImagePathFileInfo != null)
                {
                    ProfileImageFilePath = _settings.YouTubeProfileImagePath = profileImagePathFileInfo.FullName;
                }
                _settings.Save();
                return true;
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex);
            }

            return false;
        }

        private async Task<FileInfo?> DownloadProfileImageAsync(GooglePlusProfileService.GoogleUserInfo profileInfo)
        {
            try
            {
                if (profileInfo.ImageUri != null)
                {
                    // The file name is fixed and FileMode.Create truncates it, so each download
                    // replaces the previous image.
                    var profileImagePath = new FileInfo(Path.Combine(_applicationPaths.ImagesDir.FullName, "youtubeprofileimage.jpeg"));
                    using (var fileStream = profileImagePath.Open(FileMode.Create))
                    {
                        using (var httpClient = new HttpClient())
                        {
                            var responseStream = await httpClient.GetStreamAsync(profileInfo.ImageUri);
                            await responseStream.CopyToAsync(fileStream);
                            return profileImagePath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex);
            }

            // Null is returned when the profile has no image URI or when opening, downloading or
            // copying throws.
            return null;
        }

        protected override async Task<bool> CheckAuthenticateAsync()
        {
            // If either token is blank, the result is "not authenticated" without any network
            // call.
            if (string.IsNullOrWhiteSpace(_settings.YouTubeAccessToken) || string.IsNullOrWhiteSpace(_settings.YouTubeRefreshToken))
            {
                return false;
            }
            var credentialsApp = new GoogleCredentialsTelnoRen();
            // Rebuilds the user credentials from the stored pair so that the same YouTube test
            // used after sign-in can validate them.
            var credentialsUser = new GoogleCredentialsUser(_settings.YouTubeAccessToken, _settings.YouTubeRefreshToken);
            var youTubeService = new YouTubeService(credentialsApp, credentialsUser, ProductInformation.ProductName);
            return await youTubeService.TestAuthenticationAsync();
        }
    }
}
