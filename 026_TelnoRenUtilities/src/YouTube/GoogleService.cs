using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;

namespace TelnoRen.Utilities.YouTube;

/// <summary>
/// Google OAuth steps shared by the Google services: turns the authorization code of a sign-in into
/// the user's tokens.
/// </summary>
public static class GoogleService
{
	/// <summary>
	/// redirectUri must be the one the code was requested with. Throws TokenResponseException when
	/// Google refuses the code.
	/// </summary>
	public static async Task<IGoogleOAuthCredentialsUser> GetUserCredentialsFromAuthCodeAsync(IGoogleOAuthCredentialsApp credentialsApp,
		string authCode, string redirectUri, IEnumerable<string> scopes)
	{
		ArgumentNullException.ThrowIfNull(credentialsApp);
		ArgumentNullException.ThrowIfNull(authCode);

		var flow = CreateAuthorizationCodeFlow(credentialsApp, scopes);

		TokenResponse token = await flow.ExchangeCodeForTokenAsync("me", authCode, redirectUri, CancellationToken.None).ConfigureAwait(false);
		DateTime? expires = token.ExpiresInSeconds is long seconds ? token.IssuedUtc.AddSeconds(seconds) : null;
		return new GoogleCredentialsUser(token.AccessToken, token.RefreshToken, expires, token.Scope);
	} // GetUserCredentialsFromAuthCodeAsync

	/// <summary>
	/// The authorization code flow of the application's OAuth client for the given scopes.
	/// </summary>
	public static GoogleAuthorizationCodeFlow CreateAuthorizationCodeFlow(IGoogleOAuthCredentialsApp credentialsApp, IEnumerable<string> scopes)
	{
		return new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer {
			ClientSecrets = new ClientSecrets {
				ClientId = credentialsApp.ClientID,
				ClientSecret = credentialsApp.ClientSecret,
			},
			Scopes = scopes,
		});
	} // CreateAuthorizationCodeFlow

} // class : GoogleService
