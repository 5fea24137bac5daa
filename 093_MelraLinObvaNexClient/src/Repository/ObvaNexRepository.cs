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
    public class ObvaNexRepository : IObvaNexRepository
    {
        private readonly IObvaNexApiClientFactory _clientFactory;

        readonly ILog _logger = LogManager.GetLogger<ObvaNexRepository>();

        public ObvaNexRepository(IObvaNexApiClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task AcceptRecordingShareRequest(int recordingShareRequestID, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each call builds a new API client from the factory, so the client only reflects
            // credentials that were set on the factory before this point.
            await _clientFactory.Create().AcceptRecordingShareRequest(recordingShareRequestID, cancellationToken);
        }

        public IObvaNexApiClient CreateApiClient()
        {
            return _clientFactory.Create();
        }

        public async Task<PostRecordingSuccessDto> CreateRecordingInApiAsync(PostRecordingDto dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().CreateRecordingAsync(dto, cancellationToken);

            return response;
        }

        public async Task<CreateUserSuccessDto> CreateUserAsync(CreateUserDto user, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().CreateUserAsync(user, cancellationToken);

            return response;
        }

        public async Task DeclineShareRequest(int shareRequestID, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _clientFactory.Create().DeclineRecordingShareRequest(shareRequestID, cancellationToken);
        }

        public async Task DeleteRecordingAsync(int recordingID, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _clientFactory.Create().DeleteRecordingAsync(recordingID, cancellationToken);
        }

        public async Task<GetRecordingShareRequestsResultDto> GetPendingShareRequestsAsync(int recordingID, int offset = 0, int limit = 100, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().GetPendingRecordingShareRequestsAsync(recordingID, offset, limit, cancellationToken);

            return response;
        }

        public async Task<RecordingMediaDto> GetRecordingDownloadInfo(int recordingID, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().GetRecordingDownloadInfo(recordingID, cancellationToken);

            return response;
        }

        public async Task<RecordingDto> GetRecordingForUserAsync(int userProfileID, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Asks for offset 0 and limit 1, so at most the first recording the service returns
            // for the profile is used; which one comes first is decided by the API's ordering.
            var response = await _clientFactory.Create().GetRecordingsForUserAsync(userProfileID, 0, 1, cancellationToken);

            // A missing Status, or one whose IsOk is false or null, yields null rather than an
            // exception, so callers must treat null as "no recording or request not OK".
            if (response.Status != null && response.Status.IsOk == true)
            {
                // FirstOrDefault returns null when the Recordings list is empty, so an OK response
                // with no recordings also gives null.
                return response.Recordings.FirstOrDefault();
            }

            return null;
        }

        public async Task<RecordingDto> GetRecordingFromIdAsync(int recordingId, CancellationToken cancellationToken = default(CancellationToken), bool includeUserRelations = true)
        {

            var response = await _clientFactory.Create().GetRecordingFromIdAsync(recordingId, cancellationToken, includeUserRelations);

            return response.Recording;
        }

        /// <summary>
        /// Get a single recording information from api
        /// </summary>
        public async Task<RecordingDto> GetRecordingInformation(int recordingID, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().GetRecordingAsync(recordingID, cancellationToken);

            if (response.Status != null && response.Status.IsOk == true)
            {
                return response.Recording;
            }

            return null;
        }

        /// <summary>
        /// Get all recordings from api for a user
        /// </summary>
        public async Task<GetRecordingsResponseDto> GetRecordingsForUserAsync(int userProfileID, int offset = 0, int limit = 100, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().GetRecordingsForUserAsync(userProfileID, offset, limit, cancellationToken);

            return response;
        }

        public async Task<UserProfileDto> GetUserProfileAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().GetUserProfileAsync(cancellationToken);

            return response;
        }

        public async Task<UserProfileDto> GetUserProfileForIDAsync(int userProfileID, CancellationToken token = default(CancellationToken))
        {
            var response = await _clientFactory.Create().GetUserProfileForIDAsync(userProfileID, token);

            return response;
        }

        public async Task<UserProfileSummaryDto> GetUserProfileSummaryForIDAsync(int userProfileID, CancellationToken token = default(CancellationToken))
        {
            var response = await _clientFactory.Create().GetUserProfileSummaryForIDAsync(userProfileID, token);

            return response;
        }

        public async Task MarkSharedRecordingAsNotRead(int recordingID, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _clientFactory.Create().MarkSharedRecordingAsNotRead(recordingID, cancellationToken);
        }

        public async Task MarkSharedRecordingAsRead(int recordingID, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _clientFactory.Create().MarkSharedRecordingAsRead(recordingID, cancellationToken);
        }

        public async Task<PublishRecordingResponseDto> PublishRecording(int recordingId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await _clientFactory.Create().PublishRecording(recordingId, cancellationToken);

            return result;
        }

        public async Task ResetPassword(ResetPasswordDto resetPasswordDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _clientFactory.Create().ResetPassword(resetPasswordDto, cancellationToken);
        }

        public async Task<SearchUsersResultDto> SearchUsersAsync(string searchString, int limit, int offset, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await _clientFactory.Create().SearchUsersAsync(searchString, limit, offset, cancellationToken);

            return response;
        }

        /// <summary>
        /// Sets the credential provider for the native api client factory.
        /// </summary>
        /// <param name="tryLoginCredentials"></param>
        public void SetCurrentUserCredentialsProvider(IOnlineCredentialsProvider tryLoginCredentials)
        {
            // Credentials set here go to the factory and apply to every client created afterwards;
            // clients that already exist are not updated by this call.
            _clientFactory.SetCurrentUserCredentialsProvider(tryLoginCredentials);
        }

        /// <summary>
        /// Returns thhe current user credential provider.
        /// </summary>
        public IOnlineCredentialsProvider GetCurrentUserCredentialsProvider()
        {
            return _clientFactory.GetCurrentUserCredentialsProvider();
        }

        public async Task<CreateRecordingShareRequestResultDto> ShareRecording(CreateRecordingShareRequestDto dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await _clientFactory.Create().ShareRecording(dto, cancellationToken);

            return result;
        }

        public async Task<ApiResponse<SignInResultDto>> SigninUser(SignInDto signInDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var apiClient = _clientFactory.Create();

            // The caller's cancellationToken is not passed on here; this call is sent with an
            // empty token, so cancelling the caller's token does not stop the sign-in request.
            var result = await apiClient.LogInAsync(signInDto, default(CancellationToken));

            return result;
        }

        public async Task<ApiResponse<SignInResultDto>> SigninExternalUser(ExternalSignInDto siginDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var apiClient = _clientFactory.Create();

            // As with SigninUser, the external sign-in is sent with an empty token rather than the
            // caller's cancellationToken.
            var result = await apiClient.LoginExternalAsync(siginDto, default(CancellationToken));

            return result;
        }

        public async Task<ApiResponse<SignUpResultDto>> SignUpNewUser(SignUpDto signUpDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var apiClient = _clientFactory.Create();

            // Shares the API method name with CreateUserAsync above, but takes a SignUpDto and
            // returns the wrapped ApiResponse instead of a bare success DTO.
            var result = await apiClient.CreateUserAsync(signUpDto, cancellationToken);

            return result;
        }

        public async Task SignUpExternalNewUser(SignUpExternalDto signUpExternalDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var client = _clientFactory.Create();

            await client.RegisterExternalUserAsync(signUpExternalDto, cancellationToken);
        }

        public async Task UpdateRecordingAsync(int recordingOnlineId, UpdateRecordingDto dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            var client = _clientFactory.Create();

            await client.UpdateRecordingAsync(recordingOnlineId, dto, cancellationToken);
        }

        /// <summary>
        /// Updates a UserProfile in the ObvaNex api
        /// </summary>
        /// <param name="dto">user profile changes to send to api</param>
        /// <param name="localUserProfileThumbnailChanged">
        /// if the profile picture was changed or not, if it is changed at lease a thumpnail
        /// resolution will be send to the api and only in this case the progress will be returned (if assigned)
        /// </param>
        /// <param name="profilePictureFile">if the profile picture is changed the file is required here</param>
        /// <param name="progress">optional progress object</param>
        /// <param name="cancellationToken">optional CancellationToken object</param>
        public async Task<UpdateUserResult> UpdateUserProfileAsync(UserProfileDto dto, bool localUserProfileThumbnailChanged, IFile profilePictureFile, IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var client = _clientFactory.Create();

            // The profile fields are sent first and awaited; if this call throws, no image upload
            // is queued and no result is returned.
            await client.UpdateUserProfileAsync(dto, cancellationToken);

            IFileUploadJob job = null;

            // The upload happens only when the flag is true; profilePictureFile is then
            // dereferenced, so it must be non-null in that case and may be null otherwise.
            if (localUserProfileThumbnailChanged == true)
            {
                job = await UploadUserProfileImageAsync(dto, profilePictureFile, client, progress, cancellationToken);
            }

            // When no upload was queued, the result wraps a null job, so callers must check the
            // job before reading progress or completion from it.
            return new UpdateUserResult(job);
        }

        /// <summary>
        /// Queues the picture for upload and returns once it is enqueued, not once the upload has
        /// finished; the returned job is what tracks the actual transfer.
        /// </summary>
        private async Task<IFileUploadJob> UploadUserProfileImageAsync(UserProfileDto dto, IFile profilePictureFile,
                                                                       IObvaNexApiClient client, IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var filePath = profilePictureFile.Path;
            // Asks for the upload target covering the Thumb and SubProfile image types; the URL,
            // headers and verification data for the job all come from this one lookup.
            var fileInfo = await dto.GetProfileImageApiFileInfo(cancellationToken, ObvaNexApiImageFileType.Thumb, ObvaNexApiImageFileType.SubProfile);

            var url = fileInfo.UploadUrl;
            var headers = fileInfo.Headers;

            // Verification is tied to the server-side absolute path from fileInfo, while the bytes
            // are read from the local file path taken above.
            var verificationInfo = new FileVerificationInfo(fileInfo.AbsoluteFilePath, fileInfo.VerificationInfo);

            var job = FileUploadJob.Create(filePath, url, headers, verificationInfo);
            // Progress is attached before the job is enqueued so that no progress report is missed
            // once the queue starts the job; a null progress simply leaves the callback unset.
            job.ProgressCallback = progress;

            // The job goes onto the queue for the current user's jobs, taken from the factory's
            // queue manager rather than from the client passed in.
            await _clientFactory.GetQueueManager().CurrentUserJobsQueue.Enqueue(job);

            return job;
        }

        /// <summary>
        /// Returns the current user profile with the external providers data
        /// </summary>
        public async Task<UserProfileDto> GetUserProfileWithExternalAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The profile is loaded first because its UserId is needed to query the providers; a
            // null profile would fail on the next call that reads UserId.
            var profile = await GetUserProfileAsync(cancellationToken);

            var api = CreateApiClient();

            var external = await api.GetExternalProviders(profile.UserId, cancellationToken);

            // The provider list from the second call replaces whatever ExternalProviders the
            // profile response carried.
            profile.ExternalProviders = external;

            return profile;
        }

        /// <summary>
        /// Links an external provider to the current account
        /// </summary>
        public async Task<UserProfileDto> LinkAccountWithExternalProviderAsync(SignUpExternalDto dto,
                                                                               CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = CreateApiClient();

            // The profile returned is the one from AddExternalProvider; the profile fetched
            // afterwards is not used for the return value.
            var profile = await api.AddExternalProvider(dto, cancellationToken);

            // The profile is fetched again after linking, but its result is discarded, so any
            // effect is only a side effect of making the request.
            await GetUserProfileAsync(cancellationToken);

            return profile;
        }

        /// <summary>
        /// Removes an external account linked to the user account
        /// </summary>
        public async Task<ExternalProviderResponse> UnlinkAccountWithProviderAsync(string provider, long userId,
                                                                                   CancellationToken cancellationToken = default(CancellationToken))
        {
            // Removes the provider for the given userId, then re-reads the profile; the response
            // from the removal is returned whether or not that re-read works.
            var api = CreateApiClient();
            var response = await api.RemoveExternalProvider(provider, userId, cancellationToken);

            // After removing a provider the session may no longer be authenticated, so a
            // NotAuthenticatedException from the profile refresh is logged and ignored; any other
            // exception still propagates even though the removal has already happened.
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

        public async Task<GetRecordingsResponseDto> GetFreeRecordingsForUserAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var client = _clientFactory.Create();

            return await client.GetFreeRecordingsForUserAsync(cancellationToken);
        }

        public async Task MakeRecordingPublicAsync(int recordingId, CancellationToken cancelationToken = default(CancellationToken))
        {
            var api = _clientFactory.Create();

            await api.MakeRecordingPublicAsync(recordingId, cancelationToken);
        }

        public async Task<List<StoreProductDto>> GetStoreProductsForCategoryAsync(ProductCategory category, CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = _clientFactory.Create();

            var response = await api.GetProductsAsync(category, cancellationToken);

            return response;
        }

        public async Task<List<StoreProductDto>> GetPurchasedStoreProductsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var api = _clientFactory.Create();

            return await api.GetPurchasedProductsAsync(cancellationToken);
        }
    }
}
