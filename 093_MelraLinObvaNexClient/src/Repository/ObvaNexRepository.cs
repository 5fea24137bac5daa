/*
 * Wraps an API client factory to run sign-in, account-linking, share-request and store-product
 * calls. Each method asks the factory for a fresh client, makes one remote call and usually
 * unwraps the response with that client's VerifyResponse. Sign-in returns its response unchecked,
 * and external sign-up does not verify its call. The only shared state is the factory, which also
 * holds the current user's credentials provider. Link and unlink calls are followed by a
 * GetUserProfileAsync call whose result is discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.FileSystem;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Api.User;
using MelraLin.ObvaNex.Client.Api.Recording;
using System.Threading.Tasks;
using System.Threading;
using MelraLin.Logging;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Client.Repository
{
    public partial class ObvaNexRepository : IObvaNexRepository
    {
        /// <summary>
        /// Shared by every method; each call builds a new client from it rather than reusing one.
        /// </summary>
        private readonly IObvaNexApiClientFactory _clientFactory;

        readonly ILog _logger = LogManager.GetLogger<ObvaNexRepository>();

        public ObvaNexRepository(IObvaNexApiClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        /// <summary>
        /// Returns a new client per call, so callers can share no client state through this method.
        /// </summary>
        public IObvaNexApiClient CreateApiClient()
        {
            return _clientFactory.Create();
        }

        /// <summary>
        /// Offset and limit pass straight through, so the default asks for the first 100 pending
        /// requests.
        /// </summary>
        public async Task<GetRecordingShareRequestsResultDto> GetPendingShareRequestsAsync(int recordingID, int offset = 0, int limit = 100, CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = _clientFactory.Create();
            var response = await api.GetPendingRecordingShareRequestsAsync(recordingID, offset, limit, cancellationToken);

            // Yields the unwrapped result DTO instead of the raw response.
            return api.VerifyResponse(response);
        }

        /// <summary>
        /// Sets the credential provider for the native api client factory.
        /// </summary>
        /// <param name="tryLoginCredentials"></param>
        public void SetCurrentUserCredentialsProvider(IOnlineCredentialsProvider tryLoginCredentials)
        {
            // Stored on the factory, not on the repository, so this class keeps no credentials of
            // its own.
            _clientFactory.SetCurrentUserCredentialsProvider(tryLoginCredentials);
        }

        /// <summary>
        /// Returns thhe current user credential provider.
        /// </summary>
        public IOnlineCredentialsProvider GetCurrentUserCredentialsProvider()
        {
            return _clientFactory.GetCurrentUserCredentialsProvider();
        }

        public async Task<ApiResponse<SignInResultDto>> SigninUser(SignInDto signInDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var apiClient = _clientFactory.Create();

            // The response is returned without VerifyResponse, so the caller must check it for
            // success.
            var result = await apiClient.SigninUser(signInDto, default(CancellationToken));

            return result;
        }

        public async Task SignUpExternalNewUser(SignUpExternalDto signUpExternalDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var client = _clientFactory.Create();

            // No VerifyResponse step is applied here, and nothing is returned to the caller.
            await client.SignUpExternalNewUser(signUpExternalDto, cancellationToken);
        }

        /// <summary>
        /// Links an external provider to the current account
        /// </summary>
        public async Task<UserProfileDto> LinkAccountWithExternalProviderAsync(SignUpExternalDto dto,
                                                                               CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = CreateApiClient();

            // The profile returned is the one from the link call; the profile fetched
            // afterwards is not used for the return value.
            var profile = api.VerifyResponse(await api.LinkAccountWithExternalProviderAsync(dto, cancellationToken));

            // Its result is discarded, and any exception it throws propagates even though the link
            // call already succeeded.
            await GetUserProfileAsync(cancellationToken);

            return profile;
        }

        /// <summary>
        /// Removes an external account linked to the user account
        /// </summary>
        public async Task<ExternalProviderResponse> UnlinkAccountWithProviderAsync(string provider, long userId,
                                                                                   CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = CreateApiClient();
            // VerifyResponse runs before the profile call, so a failed unlink stops here without
            // fetching the profile.
            var response = api.VerifyResponse(await api.UnlinkAccountFromExternalProvider(provider, userId, cancellationToken));

            // Only NotAuthenticatedException is caught, so in that case the unlink result is still
            // returned. Any other failure of the profile call propagates.
            try
            {
                await GetUserProfileAsync(cancellationToken);
            }
            catch (NotAuthenticatedException)
            {
                _logger.Info("User not authenticated which is OK here");
            }

            return response;
        }

        public async Task<List<StoreProductDto>> GetStoreProductsForCategoryAsync(ProductCategory category, CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = _clientFactory.Create();

            // The category is passed through unchanged, and the verified list is returned.
            var response = await api.GetStoreProductsForCategory(category, cancellationToken);

            return api.VerifyResponse(response);
        }

        public async Task<List<StoreProductDto>> GetPurchasedStoreProductsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = _clientFactory.Create();

            // The verified list of purchased products is returned directly.
            return api.VerifyResponse(await api.GetPurchasedStoreTourSwingProducts(cancellationToken));
        }
    }
}
