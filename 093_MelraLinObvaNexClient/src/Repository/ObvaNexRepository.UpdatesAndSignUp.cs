/*
 * Wraps remote calls for the user profile, recording updates, and sign-in or sign-up. Each public
 * method logs a trace line and gets an API client from the client factory. Profile and recording
 * calls use CreateAsync, while sign-in and sign-up calls use GetUnauthenticatedApiClient. Each
 * method sends one request and passes the response through VerifyResponse. A profile update can
 * first request an upload URL, rewrite the DTO's picture URL and run a blob upload before the
 * profile itself is sent. A successful external sign-in stores a bearer credentials provider in
 * the factory.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;
using MelraLin.Logging;
using MelraLin.Networking;
using MelraLin.Utils;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Api.User;

namespace MelraLin.ObvaNex.Client.Repository
{
    public partial class ObvaNexRepository : IObvaNexRepository
    {
        #region P: Methods


        #region P: User
        public async Task<UserProfileDto> GetUserProfileWithExternalAsync(
            CancellationToken cancellationToken = default(CancellationToken))
        {
            this._logger.Trace("GetUserProfileWithExternalAsync()");
            var client = await this._clientFactory.CreateAsync();
            var response = await client.GetUserProfileWithExternalAsync(cancellationToken);
            // The method returns whatever VerifyResponse yields for this response, typed as
            // UserProfileDto.
            var result = client.VerifyResponse(response);
            return result;
        }

        public async Task<UserProfileDto> LinkUserProfileWithExternalProviderAsync(SignUpExternalDto dto,
            CancellationToken cancellationToken)
        {
            this._logger.Trace("LinkUserProfileWithExternalProviderAsync()");
            var client = await this._clientFactory.CreateAsync();
            var response = await client.LinkAccountWithExternalProviderAsync(dto, cancellationToken);
            // Unlike the plain profile call, this passes the API call name to VerifyResponse along
            // with the response.
            var result = client.VerifyResponse(response, "LinkAccountWithExternalProviderAsync");
            return result;
        }


        public async Task<UpdateUserResult> UpdateUserProfileAsync(
            UserProfileDto dto,
            bool localUserProfileThumbnailChanged,
            IFile profilePictureFile,
            IProgress<IDataSendProgress> progress,
            CancellationToken cancellationToken)
        {
            this._logger.TraceFormat("UpdateUserProfileAsync(): UserProfileID {0}",
                dto.UserId);

            var client = await this._clientFactory.CreateAsync();

            // The image goes first because UploadUserProfileImageAsync writes
            // dto.ProfilePictureUrl, so the profile sent below carries the new URL. When the flag
            // is false, profilePictureFile and progress are not used here.
            if (localUserProfileThumbnailChanged)
            {
                var profileImageJob = await this.UploadUserProfileImageAsync(
                    dto,
                    client,
                    profilePictureFile,
                    cancellationToken,
                    progress);
                // The job's Start task is awaited before the profile request is made. If it
                // throws, the profile update is never sent.
                await profileImageJob.Start();
            }

            var response = await client.UpdateUserProfileAsync(dto, cancellationToken);
            client.VerifyResponse(response);

            // The returned URL is whatever dto holds: the caller's value, or the one set during
            // the upload.
            return new UpdateUserResult()
            {
                ProfilePictureUrl = dto.ProfilePictureUrl,
            };
        }

        private async Task<IFileUploadJob> UploadUserProfileImageAsync(
            UserProfileDto dto,
            IObvaNexApiClient client,
            IFile profilePictureFile,
            CancellationToken cancellationToken,
            IProgress<IDataSendProgress> progress)
        {
            this._logger.TraceFormat("UploadUserProfileImageAsync(): UserProfileID {0}",
                dto.UserId);

            var urlForThumbnail = await client.CreateUploadUrlForUserProfileThumbnailAsync(
                dto.UserId, profilePictureFile, cancellationToken);

            client.VerifyResponse(urlForThumbnail);

            var thumbnailUrl = new Uri(urlForThumbnail.Data.ThumbnailUrl).GetComponents(
                UriComponents.SchemeAndServer | UriComponents.Path, UriFormat.Unescaped);

            dto.ProfilePictureUrl = thumbnailUrl;

            // The full URL, query included, is kept for the upload itself, while the stored
            // profile URL has no query.
            var uploadUrl = new Uri(urlForThumbnail.Data.ThumbnailUrl);

            // This method does not call Start on the job; UpdateUserProfileAsync does that.
            var job = client.UploadFileToBlobService(uploadUrl, profilePictureFile, progress, cancellationToken);

            return job;
        }
        #endregion P: User

        #region P: Recording

        public async Task UpdateRecordingAsync(int recordingOnlineId, UpdateRecordingDto dto,
            CancellationToken cancellationToken)
        {
            this._logger.TraceFormat("UpdateRecordingAsync(): RecordingOnlineID {0}"
                , recordingOnlineId
            );
            var client = await this._clientFactory.CreateAsync();
            var response = await client.UpdateRecordingAsync(recordingOnlineId, dto, cancellationToken);
            // The response is only verified and nothing is returned to the caller.
            client.VerifyResponse(response);


        }
        #endregion P: Recording
        #endregion P: Methods
        #region P: Auth
        public async Task<ApiResponse<SignInResultDto>> SigninExternalUser(
            ExternalSignInDto siginDto,
            CancellationToken cancellationToken)
        {
            this._logger.Trace("SigninExternalUser()");
            // No user credentials are available before sign-in, so the unauthenticated client is
            // used.
            var client = this._clientFactory.GetUnauthenticatedApiClient();
            var response = await client.SigninExternalUser(siginDto, cancellationToken);
            var result = client.VerifyResponse(
                    response);

            // Credentials are replaced only on Success, using the token in response.Data. The raw
            // response is returned rather than the verified result, so the caller can read Status
            // itself.
            if (response.Status == ApiResponseStatus.Success)
            {
                var provider = new BearerLoginCredentialsProvider(response.Data.Token);
                this._clientFactory.SetCurrentUserCredentialsProvider(provider);
            }

            return response;
        }

        public async Task<ApiResponse<SignUpResultDto>> SignUpNewUser(SignUpDto signUpDto,
            CancellationToken cancellationToken)
        {
            this._logger.Trace("SignUpNewUser()");
            var client = this._clientFactory.GetUnauthenticatedApiClient();
            var response = await client.SignUpNewUser(signUpDto, cancellationToken);
            var result = client.VerifyResponse(
                response);
            // The raw ApiResponse is returned, and unlike SigninExternalUser, no credentials are
            // stored after signing up.
            return response;
        }

        public async Task SignUpNewUserExternal(
            SignUpExternalDto signUpExternalDto,
            CancellationToken cancellationToken)
        {
            this._logger.Trace("SignUpNewUserExternal()");
            IObvaNexApiClient client = this._clientFactory.GetUnauthenticatedApiClient();
            var response =
                await client.SignUpExternalNewUser(signUpExternalDto, cancellationToken);
            // The verified result is discarded, and the method completes without returning data.
            var result =
                client.VerifyResponse(response, "SignUpExternalNewUser");
        }

        #endregion P: Auth

      }
}
