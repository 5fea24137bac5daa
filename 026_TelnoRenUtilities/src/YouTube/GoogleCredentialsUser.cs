using System;

namespace TelnoRen.Utilities.YouTube;

public sealed class GoogleCredentialsUser : IGoogleOAuthCredentialsUser
{
	// Constructors

	public GoogleCredentialsUser(string accessToken, string refreshToken, DateTime? expires = null, string scope = null)
	{
		AccessToken = accessToken;
		// The refresh token is required. The access token may be null, and the expiry and scope
		// are optional and are not checked here.
		RefreshToken = refreshToken ?? throw new ArgumentNullException(nameof(refreshToken));
		Expires = expires;
		Scope = scope;
	} // GoogleCredentialsUser(string accessToken, string refreshToken, DateTime? expires = null, string scope = null)

	// Properties

	public string AccessToken { get; }
	public string RefreshToken { get; }
	public DateTime? Expires { get; }
	public string Scope { get; }

} // class : GoogleCredentialsUser
