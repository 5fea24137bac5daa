/*
 * Creates IdServerApiClient instances bound to one base URL. Each client wraps a new REST service
 * built from that URL, a credentials provider and the shared network activity service.
 * Authenticated clients need SetCurrentUserCredentialsProvider to be called before Create.
 * Unauthenticated clients use a new anonymous login provider instead, so they never depend on the
 * stored provider.
 */
using System;
using MelraLin.Logging;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;


namespace MelraLin.ObvaNex.Client.IdServer
{
    public class IdServerApiClientFactory
    {
        private const string DefaultApiUrl = "https://id.example/";
        private readonly ILog _logger = LogManager.GetLogger<IdServerApiClientFactory>();
        
        private readonly IRestApiServiceFactory _restApiServiceFactory;
        private readonly INetworkActivityService _networkActivityService;
        /// <summary>
        /// Not readonly because SetCurrentUserCredentialsProvider replaces it; it is null until set
        /// or after being reset to null, and then Create throws.
        /// </summary>
        private IOnlineCredentialsProvider _onlineCredentialsProvider;

        public string ApiUrl { get; }

        public IdServerApiClientFactory(IRestApiServiceFactory restApiServiceFactory, INetworkActivityService networkActivityService, string apiUrl = DefaultApiUrl)
        {
            _restApiServiceFactory = restApiServiceFactory;
            _networkActivityService = networkActivityService;

            // The URL is logged as given, before any check; a relative or malformed value only
            // fails later, when a client is built.
            _logger.Info("API Url: " + apiUrl);
            ApiUrl = apiUrl;
        }

        public IdServerApiClient Create()
        {
            if(_onlineCredentialsProvider == null) { throw new InvalidOperationException("Call SetCurrentUserCredentialsProvider() first.");}
            return GetApiClient(_onlineCredentialsProvider);
        }

        public IdServerApiClient CreateUnauthenticatedApiClient()
        {
            var anonymousLoginCredentialsProvider = new IdServerAnonymousLoginCredentialsProvider();
            return GetApiClient(anonymousLoginCredentialsProvider);
        }

        public void SetCurrentUserCredentialsProvider(IOnlineCredentialsProvider provider)
        {
            _onlineCredentialsProvider = provider;
        }

        private IdServerApiClient GetApiClient(IOnlineCredentialsProvider credentialsProvider)
        {
            // UriKind.Absolute makes the Uri constructor throw UriFormatException for a relative
            // or malformed ApiUrl, so every Create call fails in that case.
            Uri baseUri = new Uri(ApiUrl, UriKind.Absolute);
            IRestApiService restApiService = _restApiServiceFactory.Create(baseUri, credentialsProvider, _networkActivityService);
            var client = new IdServerApiClient(restApiService);
            return client;
        }
    }
}
