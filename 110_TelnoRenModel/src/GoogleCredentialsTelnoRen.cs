/*
 * Supplies a Google OAuth client ID, client secret and API key as read-only strings that are fixed
 * in the constructor.
 */
using TelnoRen.Utilities.YouTube;

namespace TelnoRen.Model;

public sealed class GoogleCredentialsTelnoRen : IGoogleOAuthCredentialsApp
{
    public GoogleCredentialsTelnoRen()
    {
        ClientID = "<google-oauth-client-id>";
        ClientSecret = "<google-oauth-client-secret>";
        ApiKey = "<google-api-key>";
    }
    public string ClientSecret { get; }
    public string ClientID { get; }
    public string ApiKey { get; }
}
