using TelnoRen.Utilities.YouTube;

namespace TelnoRen.Model
{
	/// <summary>
	/// Holds the OAuth client and API key values used for YouTube access; every value is fixed in
	/// the constructor and read-only afterwards.
	/// </summary>
	public class GoogleCredentialsTelnoRenYoutube : IGoogleOAuthCredentialsApp
	{
		public GoogleCredentialsTelnoRenYoutube()
		{
			ClientID = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"; // Value provided by Google when creating Installed Application OAuth 2.0 Client ID credentials on https://console.developers.google.com/apis/credentials
            ApiKey = "YOUR_GOOGLE_API_KEY";
        }

		public string ClientSecret { get; }
		public string ClientID { get; }
		public string ApiKey { get; }
	}
}
