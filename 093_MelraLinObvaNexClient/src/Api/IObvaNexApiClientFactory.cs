/*
 * Creates API clients bound to a stored current-user credentials provider or to anonymous
 * credentials, and exposes the base API URL.
 */
using System.Threading.Tasks;

namespace MelraLin.ObvaNex.Client.Api
{
    public interface IObvaNexApiClientFactory
    {
        string ApiUrl { get; }
        IObvaNexApiClient Create();
        Task<IObvaNexApiClient> CreateAsync();
        IOnlineCredentialsProvider GetCurrentUserCredentialsProvider();
        IObvaNexApiClient GetUnauthenticatedApiClient();
        void SetCurrentUserCredentialsProvider(IOnlineCredentialsProvider provider);
    }

    /// <summary>
    /// Coarser outcome set than ApiResponseStatus; Unknown is the zero default.
    /// </summary>
    public enum ResultStatus
    {
        Unknown,
        Success,
        Conflicted,
        Error,
        NotConnected
    }
}
