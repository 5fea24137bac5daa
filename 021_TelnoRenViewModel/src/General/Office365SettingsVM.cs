/*
 * Signs a user in to Office 365 through MSAL and keeps the result in the mail settings.
 * AuthenticateAsync and CheckAuthenticateAsync try a silent token for the first cached account.
 * Only AuthenticateAsync falls back to an interactive account-selection prompt. On success they
 * store the access token and username, save the settings and refresh the profile's name, email and
 * photo through Microsoft Graph. The MSAL token cache lives in the mail settings as
 * DPAPI-protected bytes, loaded and stored by the two cache callbacks. ClearAuthenticationAsync
 * wipes the token, cache, email and cached photo file.
 */
using MelraLin.WpfFramework.VM;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Services.Email.Providers;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.General
{
	public class Office365SettingsVM : OAuthAndProfileInfoLoginVM, Interfaces.IOffice365SettingsVM
	{
		private readonly IPublicClientApplication _clientApp;

		private readonly string _clientId = "YOUR_CLIENT_ID";
		private readonly MailSettings _mailSettings;
		private readonly string _microsoftProfileImage;
		private readonly string _instance = "https://login.microsoftonline.com/";
		private readonly string _tenant = "common";
		private readonly string[] _scopes = { "user.read", "mail.send", "mail.readwrite" };

		public Office365SettingsVM(MailSettings mailSettings, IApplicationPaths applicationPaths)
		{
			_mailSettings = mailSettings;
			_microsoftProfileImage = Path.Combine(applicationPaths.ImagesDir.FullName, "microsoftprofileimage.jpeg");

			PublicClientApplicationBuilder builder = PublicClientApplicationBuilder.Create(_clientId)
				.WithAuthority($"{_instance}{_tenant}", true)
				.WithDefaultRedirectUri();

			_clientApp = builder.Build();
			// The cache callbacks are registered before any token call, including the one that may
			// follow from the check at the end of the constructor, so every MSAL access goes
			// through the persisted cache.
			_clientApp.UserTokenCache.SetBeforeAccess(BeforeCacheAccessNotification);
			_clientApp.UserTokenCache.SetAfterAccess(AfterCacheAccessNotification);
			CheckIfUserCancelledCommand = new DelegateCommand(CheckIfUserCancelledThenClose);
			CancelCommand = new DelegateCommand(() => { UserCancelledDialog = true; });
			CheckAuthenticationCommand.Execute(null);
		}

		public bool UserCancelledDialog { get; private set; }
		public ICommand CheckIfUserCancelledCommand { get; }
		public ICommand CancelCommand { get; }

		protected override async Task<bool> AuthenticateAsync()
		{
			IAccount? firstAccount = null;
			AuthenticationResult tempResult;

			try //Attempt normal (silent) authentication
			{
				// Gets all cached accounts
				var accounts = await _clientApp.GetAccountsAsync();
				// With no stored cache the account stays null, and MSAL's silent call then raises
				// MsalUiRequiredException, which sends control to the interactive branch.
				firstAccount = _mailSettings.Office365TokenCache is not null && accounts is not null ? accounts.FirstOrDefault() : null;
				tempResult = await _clientApp.AcquireTokenSilent(_scopes, firstAccount).ExecuteAsync();
				_mailSettings.Office365AccessToken = tempResult.AccessToken;
				_mailSettings.Email = tempResult.Account.Username;
				// Because profile refresh runs inside this try, a Graph failure that is not
				// MsalUiRequiredException makes the method return false even though the token has
				// already been saved.
				_mailSettings.Save();

				await UpdateProfileInfoAsync();
			}
			catch (MsalUiRequiredException ex)
			{
				Log.VM.Warn($"Error Acquiring Office 365 Token Silently:\n\r{ex}");

				//The original MS documentation listed this as the way to handle authentication... but
				//any subsequent calls to this method would fail with MsalUiRequiredException
				//https://learn.microsoft.com/en-us/previous-versions/azure/active-directory/develop/scenario-desktop-acquire-token?tabs=dotnet#acquiring-a-token-using-username-and-password

				try //So wrapping this in a try/catch gets us a result we can work with
				{
					// An interactive failure, including the user closing the prompt, is logged and
					// turned into false instead of escaping to the caller.
					tempResult = await _clientApp.AcquireTokenInteractive(_scopes).WithAccount(firstAccount)
						.WithPrompt(Prompt.SelectAccount).ExecuteAsync();
					_mailSettings.Office365AccessToken = tempResult.AccessToken;
					_mailSettings.Email = tempResult.Account.Username;
					_mailSettings.Save();

					await UpdateProfileInfoAsync();
				}
				catch (Exception ex2)
				{
					Log.VM.Warn($"Error Acquiring Office 365 Token:\n\r{ex2}");
					return false;
				}
			}
			catch (Exception ex)
			{
				Log.VM.Warn($"Error Acquiring Office 365 Token Silently:\n\r{ex}");
				return false;
			}

			return true;
		}

		private async Task<bool> UpdateProfileInfoAsync()
		{
			var tokenProvider = new Office365TokenProvider(_mailSettings);
			// The token provider is built from the mail settings, so the Graph client
			// authenticates with the access token just stored there.
			GraphServiceClient graphServiceClient = new(new BaseBearerTokenAuthenticationProvider(tokenProvider));

			await UpdateInfoProfileAsync(graphServiceClient);
			// Runs after the info update, so an exception from that call skips the photo and
			// propagates to the caller.
			await UpdatePhotoProfileAsync(graphServiceClient);

			return true;
		}

		private async Task UpdateInfoProfileAsync(GraphServiceClient graphServiceClient)
		{
			var me = await graphServiceClient.Me.GetAsync().ConfigureAwait(false);
			// Name falls back to PreferredName and email to UserPrincipalName when the primary
			// Graph fields are null.
			PersonFullName = me.DisplayName ?? me.PreferredName;
			PersonEmail = me.Mail ?? me.UserPrincipalName;
		}

		private async Task UpdatePhotoProfileAsync(GraphServiceClient graphServiceClient)
		{
			try
			{
				var photo360 = await graphServiceClient.Me.Photos["360x360"].Content.GetAsync().ConfigureAwait(false);

				if (photo360 is null)
				{
					ProfileImageFilePath = string.Empty;
				}
				else
				{
					var profileImagePath = new FileInfo(_microsoftProfileImage);
					using (var fileStream = profileImagePath.Open(FileMode.OpenOrCreate))
					{
						await photo360.CopyToAsync(fileStream);
					}
					ProfileImageFilePath = profileImagePath.FullName;
				}
			}
			catch
			{
				// Any photo error, as with a null stream, leaves an empty path, so a missing photo
				// never fails sign-in.
				ProfileImageFilePath = string.Empty;
			}
		}

		protected override async Task<bool> CheckAuthenticateAsync()
		{
			try
			{
				var accounts = await _clientApp.GetAccountsAsync();

				// Same silent path as in AuthenticateAsync, but any failure returns false with no
				// prompt and no log.
				var firstAccount = _mailSettings.Office365TokenCache is not null && accounts is not null ? accounts.FirstOrDefault() : null;
				var result = await _clientApp.AcquireTokenSilent(_scopes, firstAccount).ExecuteAsync();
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
				_mailSettings.Office365AccessToken = string.Empty;
				_mailSettings.Office365TokenCache = null;
				_mailSettings.Email = string.Empty;
				if (File.Exists(_microsoftProfileImage))
				{
					File.Delete(_microsoftProfileImage);
				}
				// Errors are logged and swallowed, and the method always completes synchronously.
				_mailSettings.Save();
			}
			catch (Exception ex)
			{
				Log.VM.Error($"Error clearing Office 365 settings:\n\r{ex}");
			}

			return Task.CompletedTask;
		}

		private void CheckIfUserCancelledThenClose()
		{
			// Closing counts as a cancel whenever the user is not authenticated at that moment,
			// whatever the route to the close.
			UserCancelledDialog = !IsAuthenticated;
			RaiseCloseDialog();
		}

		private void BeforeCacheAccessNotification(TokenCacheNotificationArgs args)
		{
			if (_mailSettings.Office365TokenCache is null)
			{
				return;
			}

			// Decrypts with the current Windows user's DPAPI key, so the cache only loads for the
			// user who wrote it.
			var unprotectedData = ProtectedData.Unprotect(_mailSettings.Office365TokenCache, null,
				DataProtectionScope
					.CurrentUser);
			args.TokenCache.DeserializeMsalV3(unprotectedData);
			return;
		}

		private void AfterCacheAccessNotification(TokenCacheNotificationArgs args)
		{
			// Skipping unchanged reads avoids re-encrypting the cache on every token lookup.
			if (!args.HasStateChanged)
			{
				return;
			}

			// Save the updated cache
			var protectedData = ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null,
				DataProtectionScope
					.CurrentUser);
			// Only the in-memory settings are updated here; the bytes are persisted by later Save
			// calls, such as the one after each successful token acquisition.
			_mailSettings.Office365TokenCache = protectedData;
		}
	}
}
