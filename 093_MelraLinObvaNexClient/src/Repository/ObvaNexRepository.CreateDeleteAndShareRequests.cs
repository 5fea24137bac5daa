/*
 * Wraps calls on a client from _clientFactory for store tour-swing products, recording creation,
 * deletion and media info, user creation, and accepting or declining recording share requests.
 * Each method awaits a client from the factory, awaits the matching client call with the caller's
 * cancellation token, then passes the raw response to that client's VerifyResponse together with a
 * caller label. Methods with a result return what VerifyResponse gives back, while the Task-only
 * ones discard it. Most methods first write a trace line through _logger; the two store-product
 * methods do not.
 */
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.ObvaNex.Client.Repository
{
    public partial class ObvaNexRepository : IObvaNexRepository
    {
        /// <summary>
        /// A client is requested from the factory on every call, so nothing is reused between calls
        /// except the shared _clientFactory and _logger fields.
        /// </summary>
        public async Task<TourSwingsResponseDto> GetStoreTourSwingsProductsAsync(CancellationToken cancellationToken = default)
        {
            var client = await _clientFactory.CreateAsync();
            var response = await client.GetStoreTourSwingProducts(cancellationToken);

            return client.VerifyResponse(response, nameof(GetStoreTourSwingsProductsAsync));
        }

        /// <summary>
        /// The id is forwarded unchanged, and the single product DTO produced by VerifyResponse is
        /// the result.
        /// </summary>
        public async Task<StoreProductDto> GetStoreTourSwingsProductsByIdAsync(int id, CancellationToken cancellationToken = default)
        {
            var client = await _clientFactory.CreateAsync();
            var response = await client.GetStoreTourSwingProductsById(id, cancellationToken);

            return client.VerifyResponse(response, nameof(GetStoreTourSwingsProductsByIdAsync));
        }

        public async Task AcceptRecordingShareRequest(int recordingShareRequestID, CancellationToken cancellationToken = default)
        {
            _logger.TraceFormat("AcceptRecordingShareRequest(): ShareRequestID {0}", recordingShareRequestID);

            var client = await _clientFactory.CreateAsync();
            var response = await client.AcceptRecordingShareRequest(recordingShareRequestID, cancellationToken);
            // The value from VerifyResponse is discarded, so callers see only that the task
            // completed or an exception raised by the factory, the client call or this check.
            client.VerifyResponse(response, nameof(AcceptRecordingShareRequest));
        }

        public async Task<PostRecordingSuccessDto> CreateRecordingInApiAsync(PostRecordingDto dto, CancellationToken cancellationToken = default)
        {
            // Only the method name is traced, not the contents of dto, which is forwarded as is.
            _logger.Trace("CreateRecordingInApiAsync()");

            var client = await _clientFactory.CreateAsync();
            var response = await client.CreateRecordingInApiAsync(dto, cancellationToken);

            return client.VerifyResponse(response, nameof(CreateRecordingInApiAsync));
        }

        public async Task<CreateUserSuccessDto> CreateUserAsync(CreateUserDto user, CancellationToken cancellationToken = default)
        {
            _logger.Trace("CreateUserAsync()");

            var client = await _clientFactory.CreateAsync();
            var response = await client.CreateUserAsync(user, cancellationToken);

            return client.VerifyResponse(response, nameof(CreateUserAsync));
        }

        public async Task DeclineShareRequest(int shareRequestID, CancellationToken cancellationToken = default)
        {
            _logger.TraceFormat("DeclineShareRequest(): ShareRequestID {0}", shareRequestID);

            var client = await _clientFactory.CreateAsync();
            var response = await client.DeclineRecordingShareRequest(shareRequestID, cancellationToken);
            // The label passed is this repository method's name, not the name of the client method
            // DeclineRecordingShareRequest.
            client.VerifyResponse(response, nameof(DeclineShareRequest));
        }

        public async Task DeleteRecordingAsync(int recordingID, CancellationToken cancellationToken = default)
        {
            _logger.TraceFormat("DeleteRecordingAsync(): RecordingID {0}", recordingID);

            var client = await _clientFactory.CreateAsync();
            var response = await client.DeleteRecordingAsync(recordingID, cancellationToken);
            client.VerifyResponse(response, nameof(DeleteRecordingAsync));
        }

        public async Task<GetRecordingShareRequestsResultDto> GetRecordingDownloadInfo(int recordingID, int offset, int limit, CancellationToken cancellationToken = default)
        {
            // Only recordingID is traced; offset and limit go to the client unchanged as paging
            // values.
            _logger.TraceFormat("GetRecordingDownloadInfo(): RecordingID {0}", recordingID);

            var client = await _clientFactory.CreateAsync();
            var response = await client.GetPendingRecordingShareRequestsAsync(recordingID, offset, limit, cancellationToken);

            // This label is a literal string rather than nameof, so renaming this method leaves it
            // unchanged.
            return client.VerifyResponse(response, "GetPendingShareRequestsAsync");
        }

        public async Task<RecordingMediaDto> GetShareDownloadRecordingDataAsync(int recordingID, CancellationToken cancellationToken = default)
        {
            // The value traced here is the recordingID argument, the same value sent to
            // GetRecordingMediaInfoAsync.
            _logger.TraceFormat("GetShareDownloadRecordingDataAsync(): recordingShareRequestId {0}", recordingID);

            var client = await _clientFactory.CreateAsync();
            var response = await client.GetRecordingMediaInfoAsync(recordingID, cancellationToken);

            // The result is the media DTO for recordingID, as returned by VerifyResponse.
            return client.VerifyResponse(response, nameof(GetShareDownloadRecordingDataAsync));
        }

    }
}
