/*
 * Data carriers for the identity server token exchange: a request naming the realm, the external
 * provider and its token, and the token returned by the server.
 */
namespace MelraLin.ObvaNex.Client.IdServer
{
    public class IdServerToken
    {
        /// <summary>
        /// Token type and refresh token are optional and stay null when not given.
        /// </summary>
        public IdServerToken(string accessToken, double expiresIn, string tokenType = null, string refreshToken = null)
        {
            Access_Token = accessToken;
            Token_Type = tokenType;
            Expires_In = expiresIn;
            Refresh_Token = refreshToken;
        }

        /// <summary>
        /// The parameterless constructor lets serializers create the object and then fill its
        /// properties.
        /// </summary>
        public IdServerToken()
        {
        }

        public string Access_Token { get; set; }
        public string Token_Type { get; set; }
        /// <summary>
        /// Lifetime in seconds; IdServerTokenFactory fills it from GetExpirationInSeconds when
        /// reusing an existing token.
        /// </summary>
        public double Expires_In { get; set; }
        public string Refresh_Token { get; set; }
    }

    public class SimpleTokenRequestDto
    {
        public SimpleTokenRequestDto(string realm, string provider, string providerToken, string tokenType = null)
        {
            Realm = realm;
            Provider = provider;
            ProviderToken = providerToken;
            TokenType = tokenType;
        }
        public string Provider { get; set; }
        public string ProviderToken { get; set; }
        public string Realm { get; set; }
        public string TokenType { get; set; }
    }
}
