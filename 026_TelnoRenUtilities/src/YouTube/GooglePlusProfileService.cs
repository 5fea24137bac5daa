using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;

namespace TelnoRen.Utilities.YouTube;

/// <summary>
/// Reads the name, e-mail address and picture of the Google user whose tokens are held.
/// </summary>
public sealed class GooglePlusProfileService
{
	private const string UserInfoUrl = "https://www.googleapis.com/oauth2/v2/userinfo";

	// Fields
	private readonly string _applicationName;
	private readonly IGoogleOAuthCredentialsApp _credentialsApp;
	private readonly IGoogleOAuthCredentialsUser _credentialsUser;

	// Constructors

	public GooglePlusProfileService(IGoogleOAuthCredentialsApp credentialsApp, IGoogleOAuthCredentialsUser credentialsUser, string applicationName)
	{
		_credentialsApp = credentialsApp ?? throw new ArgumentNullException(nameof(credentialsApp));
		_credentialsUser = credentialsUser ?? throw new ArgumentNullException(nameof(credentialsUser));
		_applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));
	} // CTOR

	// Static properties

	public static IEnumerable<string> NeededScopes
	{
		get
		{
			yield return "https://www.googleapis.com/auth/userinfo.profile";
			yield return "https://www.googleapis.com/auth/userinfo.email";
		}
	} // NeededScopes

	// Instance methods

	/// <summary>
	/// Throws TokenResponseException when the tokens are refused and HttpRequestException when the
	/// profile cannot be read.
	/// </summary>
	public async Task<GoogleUserInfo> GetGoogleUserInfoAsync()
	{
		var flow = GoogleService.CreateAuthorizationCodeFlow(_credentialsApp, NeededScopes);
		// The refresh token lets the flow get a new access token when the stored one has expired.
		var credential = new UserCredential(flow, "me", new TokenResponse {
			AccessToken = _credentialsUser.AccessToken,
			RefreshToken = _credentialsUser.RefreshToken,
		});
		string accessToken = await credential.GetAccessTokenForRequestAsync(UserInfoUrl).ConfigureAwait(false);

		using var http = new HttpClient();
		http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
		http.DefaultRequestHeaders.UserAgent.ParseAdd(Uri.EscapeDataString(_applicationName));
		using HttpResponseMessage response = await http.GetAsync(UserInfoUrl).ConfigureAwait(false);
		response.EnsureSuccessStatusCode();

		using JsonDocument json = JsonDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
		JsonElement root = json.RootElement;
		string picture = GetString(root, "picture");
		return new GoogleUserInfo(GetString(root, "name"), GetString(root, "email"),
			Uri.TryCreate(picture, UriKind.Absolute, out Uri imageUri) ? imageUri : null);
	} // GetGoogleUserInfoAsync

	private static string GetString(JsonElement root, string name)
	{
		return root.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
	}

	/// <summary>
	/// ImageUri is null when the profile has no picture.
	/// </summary>
	public sealed class GoogleUserInfo
	{
		public GoogleUserInfo(string name, string email, Uri imageUri)
		{
			Name = name;
			Email = email;
			ImageUri = imageUri;
		}

		public string Name { get; }
		public string Email { get; }
		public Uri ImageUri { get; }
	} // class : GoogleUserInfo

} // class : GooglePlusProfileService
