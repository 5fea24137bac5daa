/*
 * Sends requests to the identity server through an injected REST service. The one call here posts
 * a simple token request DTO to the external simple-token resource. It returns the raw API
 * response holding an IdServerToken without checking its status, which callers do through
 * VerifyResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using MelraLin.ObvaNex.Client.Api;


namespace MelraLin.ObvaNex.Client.IdServer
{
    public class IdServerApiClient : IIdServerApiClient
    {
        // ReSharper disable once MemberCanBePrivate.Global
        
        public IRestApiService RestApiService { get; private set; }

        public IdServerApiClient(IRestApiService restApiService)
        {
            RestApiService = restApiService;
        }

        public Task<ApiResponse<IdServerToken>> GetAccessTokenSimpleHttpWithExternalAsync(SimpleTokenRequestDto simpleTokenRequestDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The DTO goes as the request body, query parameters stay null, and the resource is a
            // relative path.
            return RestApiService.PostAsync<IdServerToken>(new RestRequest
            {
                ApiResource = ApiResources.SimpleHttpExternal,
                Content = simpleTokenRequestDto
            }, cancellationToken);
        }

        /// <summary>
        /// Relative paths of the server's token issue endpoints.
        /// </summary>
        private static class ApiResources
        {
            public const string AuthTokenExternal = "issue/oauth2/external";
            public const string SimpleHttpExternal = "issue/simple/external";
            public const string Auth2Token = "issue/oauth2/token";
        }

        /// <summary>
        /// Minimal request object filled by an object initializer; its internal setters stop code
        /// outside the assembly from changing it.
        /// </summary>
        private class RestRequest : IRestApiRequest
        {
            public string ApiResource { get; internal set; }
            public System.Collections.Generic.Dictionary<string, string> QueryParameters { get; internal set; }
            public object Content { get; internal set; }
        }
    }
}
