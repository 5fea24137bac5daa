/*
 * Exposes a read-only user name and password pair for implementers to supply.
 */
namespace MelraLin.ObvaNex.Client
{
    public interface IOnlineCredentialsProvider
    {
        string Password { get; }
        string UserName { get; }
    }
}
