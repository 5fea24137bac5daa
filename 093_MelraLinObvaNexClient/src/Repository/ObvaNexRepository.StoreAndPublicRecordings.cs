/*
 * Forwards account, recording and store requests to the remote API. Each method logs a trace line,
 * awaits a client from the shared factory, awaits a single client call with the caller's
 * cancellation token, and passes the raw response to that client's VerifyResponse along with an
 * operation label. Methods that return data return whatever VerifyResponse yields. Between calls,
 * only the injected logger and factory are shared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelraLin.Logging;
using MelraLin.ObvaNex.Dto;
using System.Threading;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Dto.Enums;

namespace MelraLin.ObvaNex.Client.Repository
{
    public partial class ObvaNexRepository : IObvaNexRepository {

        public async Task<ExternalProviderResponse> UnlinkAccountWithProvider(string provider, long userId, CancellationToken cancellationToken)
        {
            _logger.Trace("UnlinkAccountWithProvider()");

            // A client is requested from the factory on every call, and the API request is made
            // only after CreateAsync completes.
            var client = await _clientFactory.CreateAsync();
            var response =  await client.UnlinkAccountFromExternalProvider(provider, userId, cancellationToken);
            // VerifyResponse runs on the same client instance that sent the request, and the
            // string argument is the label reported for this operation.
            return client.VerifyResponse(response, "UnlinkAccountWithProviderAsync");


        }

        public async Task<GetRecordingsResponseDto> GetFreeRecordingsForUserAsync(CancellationToken cancellationToken)
        {
            _logger.TraceFormat("GetFreeRecordingsForUserAsync()");
            var client = await _clientFactory.CreateAsync();
            var response =  await client.GetFreeRecordings(cancellationToken);
            return client.VerifyResponse(response, "GetFreeRecordingsForUserAsync");
        }

        public async Task MakeRecordingPublicAsync(int recordingId, CancellationToken cancelationToken)
        {
            _logger.TraceFormat("MakeRecordingPublicAsync()");
            var client = await _clientFactory.CreateAsync();
            var response = await client.MakeRecordingPublicAsync(recordingId, cancelationToken);
            // The value VerifyResponse returns is discarded, so this task completes once
            // verification returns.
            client.VerifyResponse(response, "MakeRecordingPublicAsync");
        }

        public async Task<List<StoreProductDto>> GetStoreItemsAsync(ProductCategory category, CancellationToken cancellationToken)
        {
            _logger.TraceFormat("GetStoreItemsAsync()");
            var client = await _clientFactory.CreateAsync();
            var response = await client.GetStoreProductsForCategory(category, cancellationToken);
            // The category is forwarded unchanged, and this method does no filtering of its own.
            return client.VerifyResponse(response, "GetStoreProductsForCategoryAsync");
        }

        public async Task<List<StoreProductDto>> GetPurchasedStoreItemsAsync(CancellationToken cancellationToken)
        {
            _logger.TraceFormat("GetStoreItemsAsync()");
            var client = await _clientFactory.CreateAsync();
            // No category is passed here, unlike GetStoreItemsAsync, so the endpoint that client
            // call targets decides which purchased products come back.
            var response = await client.GetPurchasedStoreTourSwingProducts( cancellationToken);
            return client.VerifyResponse(response, "GetPurchasedStoreProductsAsync");
        }

        public async Task<TourSwingsResponseDto> GetTourSwingsLicensedForUserAsync(CancellationToken cancellationToken)
        {
            _logger.TraceFormat("GetStoreItemsAsync()");
            var client = await _clientFactory.CreateAsync();
            var response = await client.GetStoreTourSwingProducts(cancellationToken);
            return client.VerifyResponse(response, "GetStoreTourSwingsProductsAsync");
        }

        public async Task<StoreProductDto> GetTourSwingsLicensedForUserByIdAsync(int id, CancellationToken cancellationToken)
        {
            _logger.TraceFormat("GetStoreItemsAsync()");
            var client = await _clientFactory.CreateAsync();
            // The id is forwarded unchanged, and a single product DTO comes back through
            // VerifyResponse rather than a list.
            var response = await client.GetStoreTourSwingProductsById(id, cancellationToken);
            return client.VerifyResponse(response, "GetStoreTourSwingsProductsByIdAsync");
        }

        /// <summary>
        /// Records a consumable in-app purchase; the category picks the purchase endpoint.
        /// </summary>
        public async Task AddIComsumablePurchaseAsync(IAPPurchaseDto dto, ProductCategory category, CancellationToken cancellationToken)
        {

            _logger.TraceFormat("GetStoreItemsAsync()");
            var client = await _clientFactory.CreateAsync();
            var response = await client.PurchaseProductAsync(dto, category, cancellationToken);
            // The verified result is dropped here as well, so callers get a task with no value.
            client.VerifyResponse(response, "AddInAppPurchaseConsumableAsync");
        }
    }
}
