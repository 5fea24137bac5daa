/*
 * Credentials provider whose UserName and Password are fixed at construction and empty by default.
 */
namespace MelraLin.ObvaNex.Client.Api
{
    public class IdServerAnonymousLoginCredentialsProvider : IOnlineCredentialsProvider
    {
        /// <summary>
        /// Stores provider as Password and providerToken as UserName.
        /// </summary>
        public IdServerAnonymousLoginCredentialsProvider(string provider, string providerToken)
        {
            Password = provider;
            UserName = providerToken;
        }

        public IdServerAnonymousLoginCredentialsProvider()
        {
            Password = string.Empty;
            UserName = string.Empty;
        }

        public string Password { get; }
        public string UserName { get; }
    }
}
