/*
 * Supplies app credentials to the Facebook OAuth interfaces from values fixed in the constructor;
 * the getter-only properties cannot change afterwards.
 */
namespace MelraLin.Networking.Facebook
{
    public class FacebookCredentialsTelnoRen : IFacebookOAuthCredentialsApp
    {
        public FacebookCredentialsTelnoRen()
        {
            ClientID = "YOUR_FACEBOOK_APP_ID";
            ClientSecret = "YOUR_FACEBOOK_APP_SECRET";
            ApiKey = "";
        }

        public string ClientSecret { get; }
        public string ClientID { get; }
        public string ApiKey { get; }
    }
}
