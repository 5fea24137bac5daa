/*
 * Minimal credentials contract: read-only user name and password strings.
 */
namespace MelraLin.ObvaNex.Client
{
    public interface IOnlineCredentialsProvider
    {
        string Password { get; }
        string UserName { get; }
    }
}
