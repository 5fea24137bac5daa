/*
 * Immutable holder of a user's access token with an optional expiry and scope; the constructor
 * stores its arguments as given, without null checks.
 */
using System;

namespace MelraLin.Networking.Facebook
{
    public class FacebookCredentialsUser : IFacebookOAuthCredentialsUser
    {
        public FacebookCredentialsUser(string accessToken, DateTime? expires = null, string scope = null)
        {
            AccessToken = accessToken;
            Expires = expires;
            Scope = scope;
        }

        public string AccessToken { get; }
        public DateTime? Expires { get; }
        public string Scope { get; }
    }
}
