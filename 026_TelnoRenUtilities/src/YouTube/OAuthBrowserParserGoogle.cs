using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;

namespace TelnoRen.Utilities.YouTube;

/// <summary>
/// Google sign-in in the user's browser: ShowOAuthWindow opens the consent page and waits for
/// Google to hand the authorization code back to a local redirect address. AuthCode stays null
/// when the user denies access.
/// </summary>
public sealed class OAuthBrowserParserGoogle
{
	// Fields
	private readonly IGoogleOAuthCredentialsApp _credentialsApp;
	private readonly IReadOnlyList<string> _scopes;
	private readonly Uri _authorizationServerUrl;

	// Constructors

	public OAuthBrowserParserGoogle(IGoogleOAuthCredentialsApp credentialsApp, IEnumerable<string> scopes, string authorizationServerUrl)
	{
		_credentialsApp = credentialsApp ?? throw new ArgumentNullException(nameof(credentialsApp));
		_scopes = scopes?.ToList() ?? throw new ArgumentNullException(nameof(scopes));
		_authorizationServerUrl = new Uri(authorizationServerUrl ?? throw new ArgumentNullException(nameof(authorizationServerUrl)), UriKind.Absolute);
	} // CTOR

	// Properties

	public string AuthCode { get; private set; }

	/// <summary>
	/// The redirect address the code was requested with; the token exchange needs the same one.
	/// </summary>
	public string Redirect { get; private set; }

	// Instance methods

	public async Task ShowOAuthWindow()
	{
		AuthCode = null;
		var receiver = new LocalServerCodeReceiver();
		Redirect = receiver.RedirectUri;

		// Offline access with the consent prompt, so Google also returns a refresh token.
		var request = new GoogleAuthorizationCodeRequestUrl(_authorizationServerUrl) {
			ClientId = _credentialsApp.ClientID,
			Scope = string.Join(" ", _scopes),
			RedirectUri = Redirect,
			AccessType = "offline",
			Prompt = "consent",
		};

		AuthorizationCodeResponseUrl response = await receiver.ReceiveCodeAsync(request, CancellationToken.None).ConfigureAwait(false);
		if (string.IsNullOrEmpty(response.Error))
		{
			AuthCode = response.Code;
		}
	} // ShowOAuthWindow

} // class : OAuthBrowserParserGoogle
