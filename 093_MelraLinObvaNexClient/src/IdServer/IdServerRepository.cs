/*
 * Forwards credentials to the client factory and fetches an access token by exchanging an external
 * provider token. Each token request builds a fresh unauthenticated client, so the stored user
 * credentials play no part in it. A failed response is turned into an ApiResponseException through
 * VerifyResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Logging;
using MelraLin.ObvaNex.Client.Api;


namespace MelraLin.ObvaNex.Client.IdServer
{
    /// <summary>
    /// Interface for interacting with the MelraLin IdServer Rest Api
    /// </summary>
    public class IdServerRepository
    {
        private readonly IdServerApiClientFactory _clientFactory;
        private readonly ILog _logger = LogManager.GetLogger<IdServerRepository>();

        public IdServerRepository(IdServerApiClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        /// <summary>
        /// Passing null clears the stored provider, after which the factory's Create throws until a
        /// provider is set again.
        /// </summary>
        public void SetCurrentUserCredentialsProvider(IOnlineCredentialsProvider loginCredentials)
        {
            _clientFactory.SetCurrentUserCredentialsProvider(loginCredentials);
        }


        public async Task<IdServerToken> GetAccessTokenHttpFromIdServerWithExternalAsync(
            SimpleTokenRequestDto simpleTokenRequestDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            _logger.Trace("GetAccessTokenFromIdServerWithExternalAsync()");
            IdServerApiClient client = _clientFactory.CreateUnauthenticatedApiClient();
            ApiResponse<IdServerToken> response =
                await
                    client.GetAccessTokenSimpleHttpWithExternalAsync(simpleTokenRequestDto, cancellationToken);
            // On success this returns the response data, which may still be null;
            // IdServerTokenFactory rejects that case.
            return client.VerifyResponse(response);
        }
    }
}
