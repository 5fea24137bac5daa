using System;
using System.Threading.Tasks;
using System.Threading;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Dto;
using System.Runtime.CompilerServices;
using MelraLin.ObvaNex.Dto.Enums;


namespace MelraLin.ObvaNex.Client.Repository
{
    public partial class ObvaNexRepository : IObvaNexRepository
    {
        /// <summary>
        /// Sends the purchase and returns normally only when VerifyResponse finds a successful
        /// status; any other status surfaces as an ApiResponseException.
        /// </summary>
        public async Task PurchaseProductAsync(IAPPurchaseDto dto, ProductCategory category, CancellationToken cancellationToken)
        {
            // A client is requested from the factory on each call and used both for the request
            // and for VerifyResponse, whose RestApiService deserializes the error body.
            var scClient = await _clientFactory.CreateAsync();
            var response = await scClient.PurchaseProductAsync(dto, category, cancellationToken);
            scClient.VerifyResponse(response);
        }

        /// <summary>
        /// Follows the same create, call, verify sequence as the other methods here, so the DTO is
        /// returned only after VerifyResponse has passed.
        /// </summary>
        public async Task<GetRecordingShareRequestsResultDto> GetSinglePendingSharedRequestByIdForUser(int recipientId, int sharedRequestId, CancellationToken cancellationToken)
        {
            var scClient = await _clientFactory.CreateAsync();
            var response = await scClient.GetSingleSharedByIdForUser(recipientId, sharedRequestId, cancellationToken);
            var dto = scClient.VerifyResponse(response);
            return dto;
        }

        public async Task<SearchUsersResultDto> GetLatestShareRequestUsersBySender(int senderId, CancellationToken cancellationToken)
        {
            var scClient = await _clientFactory.CreateAsync();
            var response = await scClient.GetLatestShareRequestUsers(senderId, cancellationToken);
            var dto = scClient.VerifyResponse(response);
            return dto;
        }

        public async Task<SearchUsersResultDto> GetUsersForRecording(int onlineUserId, int recordingId, int limit, int offset, CancellationToken cancellationToken)
        {
            var scClient = await _clientFactory.CreateAsync();
            var response = await scClient.GetUsersForRecording(onlineUserId, recordingId, limit, offset, cancellationToken);
            var dto = scClient.VerifyResponse(response);
            return dto;
        }

        public async Task RegisterDeviceToken(int value, RegisterNotificationDeviceDto dto, CancellationToken cancellationToken)
        {
            var client = await _clientFactory.CreateAsync();
            await client.RegisterDeviceToken(value, dto, cancellationToken);
        }
    }

    public static class ObvaNexApiClientExtensions
    {
        /// <summary>
        /// Turns a non-successful ApiResponse into an ApiResponseException. CallerMemberName fills
        /// callingMethod with the caller's name, so a failure inside PurchaseProductAsync carries
        /// the message "PurchaseProductAsync Failed".
        /// </summary>
        public static void VerifyResponse(this IObvaNexApiClient client, ApiResponse response, [CallerMemberName] string callingMethod = null)
        {
            if (response.Status != ApiResponseStatus.Success)
            {
                var apiResponseformattedMessage = callingMethod + " Failed";
                var content = response.RequestInfo.ResponseContent;
                var apiResponseEx = new ApiResponseException(response, apiResponseformattedMessage);
                try
                {
                    // An empty or whitespace body is not parsed, and the exception is thrown with
                    // its ErrorDto left unset.
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        apiResponseEx.ErrorDto = client.RestApiService.DeserializeResponse<ErrorDto>(content);
                    }
                }
                catch (Exception)
                {
                    // If the error body can't be parsed, a fresh exception with Undefined
                    // replaces the server details. The parse exception itself is not kept.
                    throw new ApiResponseException(response, apiResponseformattedMessage) { ErrorDto = new ErrorDto(ApiErrorCode.Undefined, "Failed to deserialize error", null) };
                }
                // Thrown outside the try block so that this exception, carrying the server's
                // ErrorDto, is not caught by the catch and replaced by the Undefined fallback.
                throw apiResponseEx;
            }
        }

        /// <summary>
        /// Generic form of the check above, with the same error handling. On success it returns
        /// response.Data, which is how the repository methods obtain their DTOs.
        /// </summary>
        public static T VerifyResponse<T>(this IObvaNexApiClient client, ApiResponse<T> response, [CallerMemberName] string callingMethod = null)
        {
            if (response.Status != ApiResponseStatus.Success)
            {
                var apiResponseformattedMessage = callingMethod + " Failed";
                var content = response.RequestInfo.ResponseContent;
                var apiResponseEx = new ApiResponseException(response, apiResponseformattedMessage);
                try
                {
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        apiResponseEx.ErrorDto = client.RestApiService.DeserializeResponse<ErrorDto>(content);
                    }
                }
                catch(Exception)
                {
                    // A body that fails to parse yields an exception with ApiErrorCode.Undefined
                    // in place of the server's details.
                    throw new ApiResponseException(response, apiResponseformattedMessage) { ErrorDto = new ErrorDto(ApiErrorCode.Undefined, "Failed to deserialize error", null) };
                }
                throw apiResponseEx;
            }
            // Data is returned as it is, with no null check, once the status is Success.
            return response.Data;
        }
    }
}
