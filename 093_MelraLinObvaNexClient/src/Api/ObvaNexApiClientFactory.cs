/*
 * Hands out API clients, each wired to a new REST service built from the base URL, the network
 * activity service and a credentials provider. The current-user provider lives in a mutable field
 * that SetCurrentUserCredentialsProvider must fill before Create or CreateAsync, while
 * GetUnauthenticatedApiClient builds anonymous credentials on each call. A private helper fetches
 * an IdServer token into a bearer provider, overwriting its token and expiry.
 */
using MelraLin.FileSystem;
using MelraLin.Logging;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.IdServer;
using System;
using System.Threading.Tasks;

namespace MelraLin.ObvaNex.Client.Api
{
    public class ObvaNexApiClientFactory : IObvaNexApiClientFactory
    {
        private const string DefaultApiUrl = "https://online.example/api/v1/";

        public string ApiUrl { get; }

        private readonly IFileUploadJobFactory _fileUploadJobFactory;
        private readonly ILog _logger = LogManager.GetLogger<ObvaNexApiClientFactory>();
        private readonly IdServerTokenFactory _idServerTokenFactory;
        private readonly INetworkActivityService _networkActivityService;
        private readonly IRestApiServiceFactory _restApiServiceFactory;

        /// <summary>
        /// Clients already created keep the provider they were built with, so replacing this field
        /// affects only later Create calls.
        /// </summary>
        private IOnlineCredentialsProvider _onlineCredentialsProvider;

        public ObvaNexApiClientFactory(
            IFileUploadJobFactory fileUploadJobFactory,
            IRestApiServiceFactory restApiServiceFactory,
            INetworkActivityService networkActivityService,
            string apiUrl = DefaultApiUrl,
            IdServerTokenFactory idServerTokenFactory = null)
        {
            _fileUploadJobFactory = fileUploadJobFactory;
            _restApiServiceFactory = restApiServiceFactory;
            _networkActivityService = networkActivityService;

            _logger.Info("API Url: " + apiUrl);

            ApiUrl = apiUrl;

            // May be null; only GetIdServerAccessToken reads it.
            _idServerTokenFactory = idServerTokenFactory;
        }

        public IObvaNexApiClient Create()
        {
            if (_onlineCredentialsProvider == null)
            {
                throw new InvalidOperationException("Call SetCurrentUserCredentialsProvider() first.");
            }

            // Throws UriFormatException when ApiUrl is not absolute, so a bad URL surfaces here
            // rather than in the constructor.
            var apiUri = new Uri(ApiUrl, UriKind.Absolute);
            var restApiService = _restApiServiceFactory.Create(apiUri, _onlineCredentialsProvider, _networkActivityService);

            return new ObvaNexApiClient(restApiService, _onlineCredentialsProvider, _fileUploadJobFactory);
        }

        public IObvaNexApiClient GetUnauthenticatedApiClient()
        {
            var apiUri = new Uri(ApiUrl, UriKind.Absolute);
            // Needs no prior SetCurrentUserCredentialsProvider call.
            var anonCreds = new AnonymousLoginCredentialsProvider();
            var restApiService = _restApiServiceFactory.Create(apiUri, anonCreds, _networkActivityService);

            return new ObvaNexApiClient(restApiService, anonCreds, _fileUploadJobFactory);
        }


        public void SetCurrentUserCredentialsProvider(IOnlineCredentialsProvider provider)
        {
            _onlineCredentialsProvider = provider;
        }

        public IOnlineCredentialsProvider GetCurrentUserCredentialsProvider()
        {
            return _onlineCredentialsProvider;
        }

        public Task<IObvaNexApiClient> CreateAsync()
        {
            // The method is not async, so a missing provider throws from the call itself instead
            // of returning a faulted task.
            if (_onlineCredentialsProvider == null)
            {
                throw new InvalidOperationException("Call SetCurrentUserCredentialsProvider() first.");
            }

            var apiUri = new Uri(ApiUrl, UriKind.Absolute);
            var restApiService = _restApiServiceFactory.Create(apiUri, _onlineCredentialsProvider, _networkActivityService);
            return Task.FromResult((IObvaNexApiClient)new ObvaNexApiClient(restApiService, _onlineCredentialsProvider, _fileUploadJobFactory));
        }

        private async Task<BearerLoginCredentialsProvider> GetIdServerAccessToken(BearerLoginCredentialsProvider bearerLoginProvider)
        {
            try
            {
                var tokenInfo = await _idServerTokenFactory.GetToken(bearerLoginProvider);
                // A null result becomes an exception so the catch below logs it before rethrowing.
                if (tokenInfo == null)
                {
                    _logger.Debug("GetIdServerAccessToken(): TokenInfo was null");
                    throw new Exception("TokenInfo returned null");
                }

                bearerLoginProvider.Token = tokenInfo.Access_Token;
                // Expires_In counts seconds from now: 3600 puts expiry one hour ahead, and
                // IsTokenExpired turns true after 50 minutes because of its ten-minute margin.
                bearerLoginProvider.ExpirationDate = DateTime.UtcNow.AddSeconds(tokenInfo.Expires_In);

                // The instance passed in is modified and returned.
                return bearerLoginProvider;
            }
            catch (Exception e)
            {
                _logger.Error(e, "GetIdServerAccessToken()");
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
