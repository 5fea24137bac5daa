/*
 * Declares the client's operations against the online service: recordings, share requests, user
 * profiles, sign-in and sign-up, external provider links, store products, data files and device
 * registration. Most calls return a task of ApiResponse or ApiResponse<T>, while the two upload
 * methods return an IFileUploadJob directly and report through an optional IProgress. Every method
 * takes a CancellationToken; most default it, but several store and lookup calls require one.
 * RestApiService exposes the IRestApiService behind the client.
 */
using MelraLin.ObvaNex.Dto;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;
using MelraLin.Networking;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.ObvaNex.Client.Api.Recording;
using MelraLin.ObvaNex.Client.Api.User;

namespace MelraLin.ObvaNex.Client.Api
{
    public interface IObvaNexApiClient
    {
        IRestApiService RestApiService { get; }

        Task<ApiResponse<PostRecordingSuccessDto>> CreateRecordingInApiAsync(PostRecordingDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<PostUserProfileThumbnailDto>> CreateUploadUrlForUserProfileThumbnailAsync(int userId, IFile thumbnailFile,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<CreateUserSuccessDto>> CreateUserAsync(CreateUserDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<RecordingMediaDto>> GetRecordingMediaInfoAsync(int recordingOnlineId,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Pages with offset before limit, the reverse of GetRecordingsSharedWithUser and
        /// GetUsersForRecording, so positional arguments must follow each signature;
        /// includeUserRelations defaults to true and comes after the token, so passing it
        /// positionally also means passing a token.
        /// </summary>
        Task<ApiResponse<GetRecordingsResponseDto>> GetRecordingsForUserAsync(int onlineUserId, int offset, int limit,
            CancellationToken cancellationToken = default(CancellationToken),
            bool includeUserRelations = true);

        /// <summary>
        /// The token has no default here and must be supplied by every caller.
        /// </summary>
        Task<ApiResponse<GetRecordingsResponseDto>> GetFreeRecordings(CancellationToken cancellationToken);

        /// <summary>
        /// Pages with offset before limit, like GetRecordingsForUserAsync.
        /// </summary>
        Task<ApiResponse<GetRecordingShareRequestsResultDto>> GetPendingRecordingShareRequestsAsync(
            int recipientOnlineUserId,
            int offset,
            int limit,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<UserProfileDto>> GetUserProfileAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<PublishRecordingResponseDto>> PublishRecording(int recordingId, CancellationToken cancellationToken = default);

        Task<ApiResponse> UpdateUserProfileAsync(UserProfileDto userProfileDto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the job object synchronously instead of a task; progress may be left null when
        /// no updates are needed.
        /// </summary>
        IFileUploadJob UploadFileToApiUrl(Uri fileUploadUrl, IFile thumbnailFile,
            IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Same shape as UploadFileToApiUrl; the parameter named filePath is an IFile, not a path
        /// string.
        /// </summary>
        IFileUploadJob UploadFileToBlobService(Uri uploadUrl, IFile filePath,
            IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse> UpdateRecordingAsync(int recordingOnlineId, UpdateRecordingDto recording,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse> DeleteRecordingAsync(int recordingID, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// As with GetRecordingsForUserAsync, includeUserRelations defaults to true and sits after
        /// the token.
        /// </summary>
        Task<ApiResponse<RecordingDto>> GetRecordingFromIdAsync(int recordingId,
            CancellationToken cancellationToken = default(CancellationToken),
            bool includeUserRelations = true);

        /// <summary>
        /// Limit comes before offset and both have defaults, so SearchUsersAsync(query) is the same
        /// as passing limit 100 and offset 0.
        /// </summary>
        Task<ApiResponse<SearchUsersResultDto>> SearchUsersAsync(string query, int limit = 100, int offset = 0,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Takes a recording id and the read flag to set, whereas Accept and Decline below take a
        /// share request id.
        /// </summary>
        Task<ApiResponse> MarkRecordingShareRequestAsRead(int recordingId, bool isRead,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse> AcceptRecordingShareRequest(int requestId, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse> DeclineRecordingShareRequest(int requestId, CancellationToken cancellationToken = default(CancellationToken));


		Task<ApiResponse<UserProfileSummaryDto>> GetUserProfileSummaryFromIDAsync(int userProfileID, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<CreateRecordingShareRequestResultDto>> CreateRecordingShareRequestAsync(
             CreateRecordingShareRequestDto dto,
             CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Takes limit before offset, opposite to GetRecordingsForUserAsync.
        /// </summary>
        Task<ApiResponse<GetRecordingsResponseDto>> GetRecordingsSharedWithUser(int onlineUserId, int limit, int offset, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Unlike GetUserProfileSummaryFromIDAsync, the token here has no default.
        /// </summary>
        Task<ApiResponse<UserProfileDto>> GetUserProfileFromIDAsync(int userProfileID, CancellationToken cancellationToken);

        /// <summary>
        /// Sends an email to the user given in the dto, with a password reset link.
        /// </summary>
        Task<ApiResponse> SendResetPasswordEmail(ResetPasswordDto resetPasswordDto, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<SignUpResultDto>> SignUpNewUser(SignUpDto signUpDto, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<SignInResultDto>> SigninUser(SignInDto signInDto, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<SignInResultDto>> SigninExternalUser(ExternalSignInDto siginDto, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<SignUpResultDto>> SignUpExternalNewUser(SignUpExternalDto signUpExternalDto, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<UserProfileDto>> GetUserProfileWithExternalAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// The token parameter is spelled cancelationToken, which matters to callers using named
        /// arguments.
        /// </summary>
        Task<ApiResponse<UserProfileDto>> LinkAccountWithExternalProviderAsync(SignUpExternalDto dto,
            CancellationToken cancelationToken = default(CancellationToken));

        /// <summary>
        /// Same cancelationToken spelling as LinkAccountWithExternalProviderAsync.
        /// </summary>
        Task<ApiResponse> MakeRecordingPublicAsync(int recordingId,
            CancellationToken cancelationToken = default(CancellationToken));

        Task<ApiResponse<List<StoreProductDto>>> GetStoreProductsForCategory(ProductCategory category,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Store lookups by id and for purchases require an explicit token.
        /// </summary>
        Task<ApiResponse<StoreProductDto>> GetStoreTourSwingProductsById(int id, CancellationToken cancellationToken);
        Task<ApiResponse<List<StoreProductDto>>> GetPurchasedStoreTourSwingProducts(CancellationToken cancellationToken);

        /// <summary>
        /// Takes the purchase DTO together with its product category and returns an ApiResponse
        /// with no typed body.
        /// </summary>
        Task<ApiResponse> PurchaseProductAsync(IAPPurchaseDto dto, ProductCategory category, CancellationToken cancellationToken);

        /// <summary>
        /// The user id is a long here while every other user id in this interface is an int; the
        /// provider is named by a string id.
        /// </summary>
        Task<ApiResponse<ExternalProviderResponse>> UnlinkAccountFromExternalProvider(string providerId,
            long userId,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<List<ExternalProviderDto>>> GetAllExternalProvidersForUser(int userId,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the same result DTO as the paged share-request query, though it takes a single
        /// share id.
        /// </summary>
        Task<ApiResponse<GetRecordingShareRequestsResultDto>> GetSingleSharedByIdForUser(int onlineUserId, int shareId, CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<TourSwingsResponseDto>> GetStoreTourSwingProducts(CancellationToken cancellationToken);
        Task<ApiResponse<SearchUsersResultDto>> GetLatestShareRequestUsers(int onlineUserId,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Takes limit before offset, like GetRecordingsSharedWithUser.
        /// </summary>
        Task<ApiResponse<SearchUsersResultDto>> GetUsersForRecording(int onlineUserId, int recordingId, int limit, int offset,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<CreateDataFileResponseDto>> CreateDataFileAsync(PostCreateDataFileDto createDataFileDto,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<UpdateDataFileResponseDto>> UpdateDataFileAsync(PutUpdateDataFilesDto updateDataFileDto,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<ApiResponse<List<DataFilesDownloadInfoDto>>> GetDataFilesDownloadInfoForRecordingAsync(int id,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns a bare Task with no ApiResponse, so callers learn no status for the
        /// registration, only whether the task completes.
        /// </summary>
        Task RegisterDeviceToken(int onlineId, RegisterNotificationDeviceDto registerNotificationDeviceDto,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
