/*
 * Application-level Google credentials: the OAuth client ID and secret, plus an API key.
 */
namespace TelnoRen.Utilities.YouTube
{
    public interface IGoogleOAuthCredentialsApp
    {
        string ClientSecret { get; }
        string ClientID { get; }
        string ApiKey { get; }
    }
}
