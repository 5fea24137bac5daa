/*
 * Sends requests by HTTP verb and returns ApiResponse results. Each verb has a generic overload,
 * whose T needs a parameterless constructor, and a non-generic overload returning a plain
 * ApiResponse. UrlEncode and DeserializeResponse are text helpers alongside the verbs.
 */
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.ObvaNex.Client.Api
{
    public interface IRestApiService
    {
        Task<ApiResponse<T>> DeleteAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken))
                where T : new();
        Task<ApiResponse> DeleteAsync(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken));
        Task<ApiResponse<T>> GetAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken))
                where T : new();
        Task<ApiResponse> GetAsync(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken));
        Task<ApiResponse<T>> PostAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken))
            where T : new();
        Task<ApiResponse> PostAsync(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken));
        Task<ApiResponse<T>> PutAsync<T>(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken))
            where T : new();
        Task<ApiResponse> PutAsync(IRestApiRequest request, CancellationToken cancellationToken = default(CancellationToken));
        string UrlEncode(string data);
        /// <summary>
        /// Turns raw response text into T; unlike the verb overloads, T carries no new() constraint
        /// here.
        /// </summary>
        T DeserializeResponse<T>(string responseContent);
    }
}
