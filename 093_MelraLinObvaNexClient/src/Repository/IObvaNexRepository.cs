/*
 * Declares the contract a client uses to reach the ObvaNex service: recordings, share requests,
 * user profiles, sign-up and sign-in, linking to external providers, store products and device
 * registration. Nearly every member is asynchronous and ends with an optional cancellation token
 * that defaults to none, so a caller can omit it. The only synchronous members create an API
 * client and set or get the current user's credentials provider. Paged queries take an offset and
 * limit. Sign-in and sign-up results come wrapped in ApiResponse instead of as bare DTOs.
 */
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Api.User;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.ObvaNex.Client.Repository
{    
    public interface IObvaNexRepository
    {
        Task AcceptRecordingShareRequest(int recordingShareRequestID, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Returns the client synchronously, so callers get an IObvaNexApiClient without awaiting
        /// anything.
        /// </summary>
        IObvaNexApiClient CreateApiClient();
        Task<PostRecordingSuccessDto> CreateRecordingInApiAsync(PostRecordingDto dto, CancellationToken cancellationToken = default(CancellationToken));
        Task<CreateUserSuccessDto> CreateUserAsync(CreateUserDto user, CancellationToken cancellationToken = default(CancellationToken));
        Task DeclineShareRequest(int shareRequestID, CancellationToken cancellationToken = default(CancellationToken));
        Task DeleteRecordingAsync(int recordingID, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Offset and limit default to 0 and 100, so omitting them asks for the first page of up to
        /// 100 requests; the next page would be offset 100 with limit 100.
        /// </summary>
        Task<GetRecordingShareRequestsResultDto> GetPendingShareRequestsAsync(int recordingID, int offset = 0, int limit = 100, CancellationToken cancellationToken = default(CancellationToken));
        Task<RecordingMediaDto> GetRecordingDownloadInfo(int recordingID, CancellationToken cancellationToken = default(CancellationToken));
        Task<RecordingDto> GetRecordingForUserAsync(int userProfileID, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// includeUserRelations comes after the token and defaults to true, so a caller who wants
        /// false must either pass a token positionally or name the argument.
        /// </summary>
        Task<RecordingDto> GetRecordingFromIdAsync(int recordingId, CancellationToken cancellationToken = default(CancellationToken), bool includeUserRelations = true);
        Task<RecordingDto> GetRecordingInformation(int recordingID, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Paging works as in GetPendingShareRequestsAsync: offset 0 and limit 100 unless given.
        /// </summary>
        Task<GetRecordingsResponseDto> GetRecordingsForUserAsync(int userProfileID, int offset = 0, int limit = 100, CancellationToken cancellationToken = default(CancellationToken));
        Task<UserProfileDto> GetUserProfileAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The token parameter here is named token, not cancellationToken, which matters to callers
        /// that pass it by name.
        /// </summary>
        Task<UserProfileDto> GetUserProfileForIDAsync(int userProfileID, CancellationToken token = default(CancellationToken));
        Task<UserProfileSummaryDto> GetUserProfileSummaryForIDAsync(int userProfileID, CancellationToken token = default(CancellationToken));
        Task MarkSharedRecordingAsNotRead(int recordingID, CancellationToken cancellationToken = default(CancellationToken));
        Task MarkSharedRecordingAsRead(int recordingID, CancellationToken cancellationToken = default(CancellationToken));
        Task<PublishRecordingResponseDto> PublishRecording(int recordingId, CancellationToken cancellationToken = default(CancellationToken));
        Task ResetPassword(ResetPasswordDto resetPasswordDto, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Limit comes before offset and neither has a default, the reverse of the paged methods
        /// above, so positional calls must keep this order.
        /// </summary>
        Task<SearchUsersResultDto> SearchUsersAsync(string searchString, int limit, int offset, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Pairs with GetCurrentUserCredentialsProvider below as a setter and getter for the
        /// provider held for the current user.
        /// </summary>
        void SetCurrentUserCredentialsProvider(IOnlineCredentialsProvider tryLoginCredentials);
        IOnlineCredentialsProvider GetCurrentUserCredentialsProvider();
        Task<CreateRecordingShareRequestResultDto> ShareRecording(CreateRecordingShareRequestDto dto, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Wraps the result in ApiResponse, so callers unwrap it rather than receiving
        /// SignUpResultDto directly.
        /// </summary>
        Task<ApiResponse<SignUpResultDto>> SignUpNewUser(SignUpDto signUpDto, CancellationToken cancellationToken = default(CancellationToken));
        Task SignUpExternalNewUser(SignUpExternalDto signUpExternalDto, CancellationToken cancellationToken = default(CancellationToken));
        Task<ApiResponse<SignInResultDto>> SigninUser(SignInDto signInDto, CancellationToken cancellationToken = default(CancellationToken));
        Task UpdateRecordingAsync(int recordingOnlineId, UpdateRecordingDto dto, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Besides the profile DTO, it takes a flag saying whether the local thumbnail changed, the
        /// picture file and a progress sink that receives IDataSendProgress reports while data is
        /// sent.
        /// </summary>
        Task<UpdateUserResult> UpdateUserProfileAsync(UserProfileDto dto, bool localUserProfileThumbnailChanged, MelraLin.FileSystem.IFile profilePictureFile,
            IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default(CancellationToken));
        Task<UserProfileDto> GetUserProfileWithExternalAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<UserProfileDto> LinkAccountWithExternalProviderAsync(SignUpExternalDto dto, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The user id here is a long, while the other members take int ids.
        /// </summary>
        Task<ExternalProviderResponse> UnlinkAccountWithProviderAsync(string provider, long userId, CancellationToken cancellationToken = default(CancellationToken));
        Task<GetRecordingsResponseDto> GetFreeRecordingsForUserAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The token parameter is spelled cancelationToken, so callers passing it by name must use
        /// that spelling.
        /// </summary>
        Task MakeRecordingPublicAsync(int recordingId, CancellationToken cancelationToken = default(CancellationToken));
        Task<List<StoreProductDto>> GetStoreProductsForCategoryAsync(ProductCategory category, CancellationToken cancellationToken = default(CancellationToken));
        Task<List<StoreProductDto>> GetPurchasedStoreProductsAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<TourSwingsResponseDto> GetStoreTourSwingsProductsAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// new CancellationToken() is the same value as default(CancellationToken), so this token
        /// is also optional and defaults to none.
        /// </summary>
        Task PurchaseProductAsync(IAPPurchaseDto dto, ProductCategory category, CancellationToken cancellationToken = new CancellationToken());
        Task<GetRecordingShareRequestsResultDto> GetSinglePendingSharedRequestByIdForUser(int recipientId, int sharedRequestId, CancellationToken cancellationToken = default(CancellationToken));
        Task<SearchUsersResultDto> GetLatestShareRequestUsersBySender(int senderId, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// As in SearchUsersAsync, limit precedes offset and both are required.
        /// </summary>
        Task<SearchUsersResultDto> GetUsersForRecording(int onlineUserId, int recordingId, int limit, int offset, CancellationToken cancellationToken = default(CancellationToken));
        Task RegisterDeviceToken(int value, RegisterNotificationDeviceDto dto, CancellationToken cancellationToken = default(CancellationToken));
		Task<StoreProductDto> GetStoreTourSwingsProductsByIdAsync(int id, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Like SigninUser, returns the sign-in result inside ApiResponse.
        /// </summary>
        Task<ApiResponse<SignInResultDto>> SigninExternalUser(ExternalSignInDto siginDto, CancellationToken cancellationToken = default(CancellationToken));
    }
}
