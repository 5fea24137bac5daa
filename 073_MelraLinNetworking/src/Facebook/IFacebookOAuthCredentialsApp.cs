/*
 * Read-only app identity; FacebookService reads ClientID and ClientSecret from it.
 */
namespace MelraLin.Networking.Facebook
{
    public interface IFacebookOAuthCredentialsApp
    {
        string ClientSecret { get; }
        string ClientID { get; }
        string ApiKey { get; }
    }
}
