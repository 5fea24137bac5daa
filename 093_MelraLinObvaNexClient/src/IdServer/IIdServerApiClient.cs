/*
 * Requests an IdServer access token from a SimpleTokenRequestDto, with cancellation optional, and
 * returns it inside an ApiResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using MelraLin.ObvaNex.Client.Api;

namespace MelraLin.ObvaNex.Client.IdServer
{
    public interface IIdServerApiClient
    {
        Task<ApiResponse<IdServerToken>> GetAccessTokenSimpleHttpWithExternalAsync(SimpleTokenRequestDto simpleTokenRequestDto,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
