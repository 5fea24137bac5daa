/*
 * Supplies fixed, read-only empty credentials for the online credentials interface, set once in
 * the constructor.
 */
namespace MelraLin.ObvaNex.Client.Api
{
    /// <summary>
    /// Anonymous Login Credentials Provider
    /// </summary>
    public class AnonymousLoginCredentialsProvider : IOnlineCredentialsProvider
    {
        public AnonymousLoginCredentialsProvider()
        {
            Password = "";
            UserName = "";
        }

        public string Password { get; }

        public string UserName { get; }
    }
}
