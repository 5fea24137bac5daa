/*
 * Produces an IdServerToken for a bearer login. A still-valid token from the credentials is
 * returned as is, while an expired one is replaced by exchanging the external provider token with
 * the identity server. The exchange goes through IdServerRepository, and its result is checked for
 * a null token or an empty access token. Any failure inside the exchange, including cancellation,
 * clears the repository's current credentials provider before the exception is rethrown.
 * Authenticated clients therefore can't be created until credentials are set again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Logging;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.Utils.Extensions;


namespace MelraLin.ObvaNex.Client.IdServer
{
    /// <summary>
    ///     Gets authorization tokens either from the given credentials or by requesting them from the IdServer
    /// </summary>
    public class IdServerTokenFactory
    {
        private readonly ILog _logger = LogManager.GetLogger<IdServerTokenFactory>();
        private readonly IdServerRepository _idServerRepository;

        public IdServerTokenFactory(IdServerRepository idServerRepository)
        {
            _idServerRepository = idServerRepository;
        }

        /// <summary>
        ///     This is the default realm
        /// </summary>
        private const string DefaultScope = "urn:ObvaNexWebApi";

        public async Task<IdServerToken> GetToken(BearerLoginCredentialsProvider loginCredentials)
        {
            if (loginCredentials == null)
            {
                throw new ArgumentNullException(nameof(loginCredentials));
            }

            // Expiry is decided by the credentials provider. No cancellation token is passed on
            // this path, so the exchange can't be cancelled from here.
            if (loginCredentials.IsTokenExpired)
            {
                return await GetIdServerAccessToken(loginCredentials.Provider, loginCredentials.ProviderToken);
            }

            // A token with 3600 seconds left, for example, yields an IdServerToken with Expires_In
            // 3600 and no token type or refresh token.
            return new IdServerToken(loginCredentials.Token, loginCredentials.GetExpirationInSeconds());
        }

        private async Task<IdServerToken> GetIdServerAccessToken(string provider,
            string providerToken, CancellationToken ct = default(CancellationToken))
        {
            // Blank or whitespace values throw before any request is sent, and they throw outside
            // the try, so the stored credentials are kept in that case.
            if (string.IsNullOrWhiteSpace(provider))
            {
                throw new ArgumentNullException(nameof(provider));
            }
            if (string.IsNullOrWhiteSpace(providerToken))
            {
                throw new ArgumentNullException(nameof(providerToken));
            }
            // The realm is always the default scope, so every token issued here targets the
            // ObvaNex web API.
            var simpleTokenRequestDto = new SimpleTokenRequestDto(DefaultScope, provider, providerToken);

            try
            {
                IdServerToken getAccessTokenHttpFromIdServerWithExternalAsync =
                    await
                        _idServerRepository.GetAccessTokenHttpFromIdServerWithExternalAsync(
                            simpleTokenRequestDto, ct);
                // A successful response can still carry null data, so that case is rejected here,
                // with the provider added to the exception through AddVar.
                if (getAccessTokenHttpFromIdServerWithExternalAsync == null)
                {
                    throw new Exception("GetAccessTokenHttpFromIdServerWithExternalAsync() returned null IdServerToken")
                        .AddVar(() => provider);
                }
                if (string.IsNullOrEmpty(getAccessTokenHttpFromIdServerWithExternalAsync.Access_Token))
                {
                    throw new Exception("GetAccessTokenHttpFromIdServerWithExternalAsync() returned IdServerToken with null Access_Token")
                        .AddVar(() => provider);
                }
                _logger.DebugFormat("Token returned from IdServer for provider: [{0}]", provider);
                return getAccessTokenHttpFromIdServerWithExternalAsync;
            }
            catch (OperationCanceledException)
            {
                _logger.Warn(string.Format("{0}(): Log in canceled", nameof(GetIdServerAccessToken)));
                _idServerRepository.SetCurrentUserCredentialsProvider(null);
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, string.Format("{0}(): ", nameof(GetIdServerAccessToken)));
                _idServerRepository.SetCurrentUserCredentialsProvider(null);
                throw;
            }
        }
    }
}
