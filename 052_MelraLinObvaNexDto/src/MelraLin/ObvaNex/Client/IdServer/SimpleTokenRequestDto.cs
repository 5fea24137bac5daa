/*
 * Holds the fields of a simple token request: a realm, a provider and that provider's token, plus
 * an optional token type.
 */
namespace MelraLin.ObvaNex.Client.IdServer
{
    public class SimpleTokenRequestDto
    {
        /// <summary>
        /// Stores each argument as given, with no null checks; omitting tokenType leaves TokenType
        /// null.
        /// </summary>
        public SimpleTokenRequestDto(string realm, string provider, string providerToken, string? tokenType = null)
        {
            Realm = realm;
            Provider = provider;
            ProviderToken = providerToken;
            TokenType = tokenType;
        }

        public string Provider { get; set; }

        public string ProviderToken { get; set; }

        public string Realm { get; set; }

        public string? TokenType { get; set; }
    }
}
