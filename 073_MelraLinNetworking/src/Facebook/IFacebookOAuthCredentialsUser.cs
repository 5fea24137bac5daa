/*
 * Read-only view of a user's access token, expiry and scope.
 */
using System;

namespace MelraLin.Networking.Facebook
{
    public interface IFacebookOAuthCredentialsUser
    {
        string AccessToken { get; }
        DateTime? Expires { get; }
        string Scope { get; }
    }
}
