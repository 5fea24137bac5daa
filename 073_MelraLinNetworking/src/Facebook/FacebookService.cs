/*
 * Exchanges an OAuth authorization code for a user access token at the Graph API and turns the
 * JSON reply into FacebookCredentialsUser. Null app credentials, a null redirect path or null
 * scopes throw before any request is sent. A non-success HTTP status returns null, while network
 * failures and cancellation surface as exceptions from HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MelraLin.Networking.Facebook
{
    public static class FacebookService
    {
        public static async Task<IFacebookOAuthCredentialsUser> GetUserCredentialsFromAuthCode(IFacebookOAuthCredentialsApp credentialsApp, string authCode, string redirectPath, IEnumerable<string> scopes, CancellationToken cancellationToken = default(CancellationToken))
        {
            //https://developers.facebook.com/docs/instagram-basic-display-api/guides/getting-access-tokens-and-permissions

            if (credentialsApp == null)
            {
                throw new ArgumentNullException(nameof(credentialsApp));
            }

            if (redirectPath == null)
            {
                throw new ArgumentNullException(nameof(redirectPath));
            }

            if (scopes == null)
            {
                throw new ArgumentNullException(nameof(scopes));
            }

            // The auth code is exchanged for the user's access token at the Graph API token
            // endpoint.
            using (var client = new HttpClient()) {
                // Each value is escaped with EscapeDataString so that characters such as & or =
                // cannot split the query; authCode is not checked above, so a null code throws
                // ArgumentNullException here.
                var uri = "https://graph.facebook.com/oauth/access_token?client_id=" + Uri.EscapeDataString(credentialsApp.ClientID) +
                          "&redirect_uri=" + Uri.EscapeDataString(redirectPath) +
                          "&client_secret=" + Uri.EscapeDataString(credentialsApp.ClientSecret) +
                          "&code=" + Uri.EscapeDataString(authCode);


                // scopes are accepted but not placed in the request: they were asked for at the
                // login dialog.
                using (var response = await client.GetAsync(uri, cancellationToken))
                {
                    // On any other status the code leaves both using blocks and returns null, so
                    // callers see neither the status nor the body.
                    if (response.IsSuccessStatusCode)
                    {
                        var responsePayload = await response.Content.ReadAsStringAsync();
                        // Missing JSON fields keep their defaults; an absent expires_in leaves
                        // ExpiresIn at 0, and the expiry becomes the current time.
                        var parsed = JsonConvert.DeserializeObject<FacebookConfirmIdentityResponse>(responsePayload);

                        // The token expires ExpiresIn seconds from now: at 14:00 with 3600 seconds,
                        // at 15:00.
                        var expires = DateTime.Now.AddSeconds(parsed.ExpiresIn);

                        // The third constructor argument is Scope, so the token type is stored
                        // there; Expires is local time because it comes from DateTime.Now.
                        return new FacebookCredentialsUser(parsed.AccessToken, expires, parsed.TokenType);
                    }
                }
            }

            // Reached only when the token endpoint answers with a non-success status.
            return null;
        }
    }

    /// <summary>
    /// Maps the snake_case fields of the token reply to properties through JsonProperty names.
    /// </summary>
    public class FacebookConfirmIdentityResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
