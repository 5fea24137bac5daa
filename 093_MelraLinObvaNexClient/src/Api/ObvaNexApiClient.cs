namespace MelraLin.ObvaNex.Client.Api
{
    using FileSystem;
    using ObvaNex.Dto;
    using Networking;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using ObvaNex.Dto.Enums;

    /// <summary>
    /// ObvaNexApiClient client
    /// </summary>
    public class ObvaNexApiClient : IObvaNexApiClient
    {
        #region Constants

        private const string UsersResource = "Users";
        private const string UserProfilesSummariesResource = "UserProfileSummaries";
        private const string RecordingsResource = "Recordings";
        private const string RecordingMediaResource = "RecordingMedia";
        private const string RecordingShareRequestsResource = "RecordingShareRequests";
        private const string RecordingSharesResource = "RecordingShares";
        private const string InboxMessagesResource = "InboxMessages";
        private const string UserProfileThumbnailResource = "UserThumbnails";
        private const string SignUpResource = "SignUp";
        private const string SigninResource = "Signin";
        private const string SignUpExternalResource = "SignUpExternal";
        private const string ResetPasswordResource = "ResetPassword";
        private const string UserInfoResource = "UserInfo";
        private const string LinkAccountWithProvidersResource = "LinkUserWithExternalProviders";
        private const string FreeSwingsResource = "FreeSwings";
        private const string RecordingPublicResource = "MakeRecordingPublic";

        private const string StoreTourSwingCategory = "tourswings";
        private const string BoughtContentResource = "usercontent";
        private const string StoreResource = "Store";
        private const string ExternalProvidersResource = "ExternalProviders";
        private const string UnlinkExternalResource = "UnlinkFromExternalProvider";
        private const string GetAllExternalProvidersResource = "GetAllExternalProvidersForUser";
        private const string DataFilesApiResource = "DataFiles";

        private const string RegisterDeviceApiResource = "RegisterNotificationDevice";


        #endregion

        private readonly AzureFileUploadJobFactory _azureFileUploadJobFactory;
        private readonly IOnlineCredentialsProvider _credentialsProvider;

        private readonly IFileUploadJobFactory _fileUploadJobFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObvaNexApiClient"/> class.
        /// </summary>
        /// <param name="restApiService">The restApiService</param>
        /// <param name="credentialsProvider">The credentials provider</param>
        /// <param name="fileUploadJobFactory">File upload job factory</param>
        public ObvaNexApiClient(IRestApiService restApiService, IOnlineCredentialsProvider credentialsProvider, IFileUploadJobFactory fileUploadJobFactory)
        {
            this.RestApiService = restApiService;
            _credentialsProvider = credentialsProvider;
            this._fileUploadJobFactory = fileUploadJobFactory;
            // The Azure factory wraps the same upload job factory. Both upload paths therefore
            // share one underlying uploader, and only the way the request is prepared differs.
            this._azureFileUploadJobFactory = new AzureFileUploadJobFactory(fileUploadJobFactory);
        }

        /// <summary>
        /// Gets the restApiService
        /// </summary>
        public IRestApiService RestApiService { get; private set; }

        /// <summary>
        /// Request to create a recording
        /// </summary>
        /// <param name="dto">Create data transfer object.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The api response.</returns>
        public Task<ApiResponse<PostRecordingSuccessDto>> CreateRecordingInApiAsync(PostRecordingDto dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The request carries the DTO as its body, and the result carries the server's answer
            // for the new recording.
            return this.RestApiService.PostAsync<PostRecordingSuccessDto>(new RestRequest { ApiResource = RecordingsResource, Content = dto }, cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<PostUserProfileThumbnailDto>> CreateUploadUrlForUserProfileThumbnailAsync(int userId,  IFile thumbnailFile, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The request has no body and is addressed only by the user id. The response is
            // expected to describe where the thumbnail should then be uploaded.
            return this.RestApiService.PostAsync<PostUserProfileThumbnailDto>(
                new RestRequest { ApiResource = $"{UserProfileThumbnailResource}/{userId}" },
                cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<CreateUserSuccessDto>> CreateUserAsync(CreateUserDto dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Creates a user through the Users resource. This is separate from the SignUp resource
            // used by SignUpNewUser.
            return this.RestApiService.PostAsync<CreateUserSuccessDto>(new RestRequest { ApiResource = UsersResource, Content = dto }, cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<RecordingMediaDto>> GetRecordingMediaInfoAsync(int recordingOnlineId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The media info is addressed by the online recording id, not a local one.
            return this.RestApiService.GetAsync<RecordingMediaDto>(
                new RestRequest { ApiResource = $"{RecordingMediaResource}/{recordingOnlineId}" }, cancellationToken);
        }

        /// <summary>
        /// Request to get activities for the user
        /// </summary>
        /// <param name="onlineUserId">The user online id</param>
        /// <param name="offset">The offset of where to start the sync</param>
        /// <param name="limit">The length the sync will be requested for</param>
        /// <param name="cancellationToken">A cancellation token to cancel the request</param>
        /// <param name="includeUserRelations">Include the user roles in return response</param>
        /// <returns> A task result which contains the dtos loaded</returns>
        public Task<ApiResponse<GetRecordingsResponseDto>> GetRecordingsForUserAsync(int onlineUserId, int offset, int limit, CancellationToken cancellationToken = default(CancellationToken), bool includeUserRelations = true)
        {
            // The same Recordings resource serves several queries, and which one runs depends on
            // the query parameters. Here it is userId, offset, limit and includeUserRelations.
            return this.RestApiService.GetAsync<GetRecordingsResponseDto>(new RestRequest
                                                                              {
                                                                                  ApiResource = RecordingsResource,
                                                                                  QueryParameters =
                                                                                      new Dictionary<string, string>
                                                                                      {
                                                                                          {
                                                                                              "userId",
                                                                                              onlineUserId.ToString()
                                                                                          },
                                                                                          {
                                                                                              "offset",
                                                                                              offset.ToString()
                                                                                          },
                                                                                          {
                                                                                              "limit",
                                                                                              limit.ToString()
                                                                                          },
                                                                                          {
                                                                                              "includeUserRelations",
                                                                                              includeUserRelations.ToString()
                                                                                          }
                                                                                      }
                                                                              },
                                                                          cancellationToken);
        }

        /// <summary>
        /// Request to get free recordings
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to cancel the request</param>
        /// <returns> A task result which contains the dtos loaded</returns>
        public Task<ApiResponse<GetRecordingsResponseDto>> GetFreeRecordings(CancellationToken cancellationToken)
        {
            // Free swings sit under the Recordings resource as a fixed sub-path and take no user
            // or paging parameters.
            return this.RestApiService.GetAsync<GetRecordingsResponseDto>(new RestRequest
            {
                ApiResource = $"{RecordingsResource}/{FreeSwingsResource}"
            },
                                                                          cancellationToken);
        }

        /// <summary>
        /// Gets pending shared recordings from a online user
        /// </summary>
        /// <param name="recipientOnlineUserId">Recipient Online user's Id</param>
        /// <param name="offset">Offset to get from</param>
        /// <param name="limit">Maximum amount of shared requests to get</param>
        /// <param name="cancellationToken">A cancellation token to cancel the request</param>
        /// <returns> A task result which contains the dtos loaded</returns>
        public Task<ApiResponse<GetRecordingShareRequestsResultDto>> GetPendingRecordingShareRequestsAsync(
            int recipientOnlineUserId, int offset, int limit, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The status is fixed to "Pending", so only unanswered requests are returned. Paging
            // uses offset and limit; for example offset 20 and limit 10 asks for the third page of
            // ten.
            return this.RestApiService.GetAsync<GetRecordingShareRequestsResultDto>(
                new RestRequest
                    {
                        ApiResource = RecordingShareRequestsResource,
                        QueryParameters =
                            new Dictionary<string, string>
                                {
                                    {
                                        "recipientUserId",
                                        recipientOnlineUserId.ToString()
                                    },
                                    {
                                        "status",
                                        "Pending"
                                    },
                                    {
                                        "offset",
                                        offset.ToString()
                                    },
                                    {
                                        "limit",
                                        limit.ToString()
                                    }
                                }
                    },
                cancellationToken);
        }

        /// <summary>
        /// Gets the profile of the signed-in user
        /// </summary>
        /// <param name="cancellationToken">A cancellation token mechanism to support task cancellation</param>
        /// <returns>The user profile</returns>
        public Task<ApiResponse<UserProfileDto>> GetUserProfileAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The profile is looked up by the user name read from the credentials provider at call
            // time. If nobody is signed in, that value is whatever the provider returns, and it is
            // sent as is.
            return this.RestApiService.GetAsync<UserProfileDto>(
                new RestRequest
                    {
                        ApiResource = UsersResource,
                        QueryParameters =
                            new Dictionary<string, string>
                                {
                                    {
                                        "userName",
                                        this._credentialsProvider.UserName
                                    }
                                }
                    }, cancellationToken);
        }

        /// <summary>
        /// Attempts to publish a recording to online
        /// </summary>
        /// <param name="recordingId">The id of the recording we want to attempt to publish</param>
        /// <param name="cancellationToken">A cancellation token used to cancel a  task</param>
        /// <returns>A task that once complete will contain an response dto that contains an id that could be null if it wasnt uploaded properly</returns>
        public Task<ApiResponse<PublishRecordingResponseDto>> PublishRecording(int recordingId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Publishing is a PUT on the recording itself, with actionName=Publish in the query
            // string and no body.
            return
                this.RestApiService.PutAsync<PublishRecordingResponseDto>(
                    new RestRequest
                        {
                            ApiResource = $"{RecordingsResource}/{recordingId}",
                            QueryParameters =
                                new Dictionary<string, string> { { "actionName", "Publish" } }
                        },
                    cancellationToken);
        }

        /// <summary>
        /// Updates a user profile
        /// </summary>
        /// <param name="userProfileDto">The user profile</param>
        /// <param name="cancellationToken">A cancellation token mechanism to support task cancellation</param>
        /// <returns>A task that can be awaited on.</returns>
        public Task<ApiResponse> UpdateUserProfileAsync(UserProfileDto userProfileDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The target id is taken from the DTO's own UserId, so the DTO must carry the id of
            // the profile being changed.
            return this.RestApiService.PutAsync(
                new RestRequest { ApiResource = $"{UsersResource}/{userProfileDto.UserId}", Content = userProfileDto }, cancellationToken);
        }

        /// <summary>
        /// Uploads a local file to with the given file upload url for the specified user profile.
        /// </summary>
        /// <param name="fileUploadUrl">Target url.</param>
        /// <param name="thumbnailFile">Image file path.</param>
        /// <param name="progress">Progress object used to check progress on file transfers.</param>
        /// <returns>The task upload anc complete progress will passed to completed function</returns>
        public IFileUploadJob UploadFileToApiUrl(Uri fileUploadUrl, IFile thumbnailFile, IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The upload goes straight to the given URL and not through RestApiService, so Basic
            // credentials are built here from the current credentials provider on every call. They
            // reflect whoever is signed in at call time.
            var authentication = HttpAuthenticationUtilities.GetBase64BasicAuth(this._credentialsProvider);
            // The header value is "Basic " followed by the Base64 text. The space after the scheme
            // name is required by the HTTP Basic scheme.
            var headers = new Dictionary<string, string> { { "Authorization", "Basic " + authentication } };

            // The HTTP method is fixed to POST for uploads to API URLs. Blob uploads go through
            // the Azure factory instead.
            return this._fileUploadJobFactory.UploadFile(fileUploadUrl, thumbnailFile, headers, "POST", progress,cancellationToken);
        }

        public IFileUploadJob UploadFileToBlobService(Uri uploadUrl, IFile filePath,
            IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // No Authorization header is added here, unlike UploadFileToApiUrl. The upload relies
            // on whatever the Azure factory and the given URL provide.
            return
                this._azureFileUploadJobFactory.UploadFile(uploadUrl, filePath, progress,
                    cancellationToken);
        }

        /// <summary>
        /// Updates a Recording
        /// </summary>
        /// <param name="recordingOnlineId">The recordingOnlineId in the API</param>
        /// <param name="recording">The recording to patch with</param>
        /// <param name="cancellationToken">A cancellation token mechanism to support task cancellation</param>
        /// <returns>A task that can be awaited on.</returns>
        public Task<ApiResponse> UpdateRecordingAsync(int recordingOnlineId, UpdateRecordingDto recording, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Updates use a distinct UpdateRecording path segment, not the plain Recordings/{id}
            // path that DeleteRecordingAsync and GetRecordingFromIdAsync use.
            return this.RestApiService.PutAsync(
                new RestRequest { ApiResource = $"{RecordingsResource}/UpdateRecording/{recordingOnlineId}", Content = recording }, cancellationToken);
        }

        /// <summary>
        /// Deletes a recording from the API
        /// </summary>
        /// <param name="recordingID">The recording ID that was deleted</param>
        /// <param name="cancellationToken">A cancellation token used to cancel a task</param>
        /// <returns>A task that can be awaited on.</returns>
        public Task<ApiResponse> DeleteRecordingAsync(int recordingID, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Deletes by the online recording id, as a path segment under Recordings.
            return this.RestApiService.DeleteAsync(new RestRequest { ApiResource = $"{RecordingsResource}/{recordingID}" }, cancellationToken);
        }

        /// <summary>
        /// Gets a recording from the server online from it's Id
        /// </summary>
        /// <param name="recordingId">The Id of the recording we want to get</param>
        /// <param name="cancellationToken">A cancellation token used to cancel a  task</param>
        /// <param name="includeUserRelations">Should we include user relations?</param>
        /// <returns>A task that once complete will contain an response dto that contains an recording as the result or an exception</returns>
        public Task<ApiResponse<RecordingDto>> GetRecordingFromIdAsync(int recordingId, CancellationToken cancellationToken = default(CancellationToken), bool includeUserRelations = true)
        {
            // User relations are included by default, and the flag is sent as the "True" or
            // "False" text of bool.ToString().
            return
                this.RestApiService.GetAsync<RecordingDto>(
                    new RestRequest
                        {
                            ApiResource = $"{RecordingsResource}/{recordingId}",
                            QueryParameters =
                                new Dictionary<string, string>
                                    {
                                        {
                                           "includeUserRelations", includeUserRelations.ToString()
                                        }
                                    }
                        }, cancellationToken);
        }

        /// <summary>
        /// Searches for users depending on the passed in query/filter
        /// </summary>
        /// <param name="query">The string query to be used to search</param>
        /// <param name="limit">Limit to the return amount</param>
        /// <param name="offset">Offset to start</param>
        /// <param name="cancellationToken">A cancellation token used to cancel a task</param>
        /// <returns>A task that can be awaited on.</returns>
        public Task<ApiResponse<SearchUsersResultDto>> SearchUsersAsync(string query, int limit = 100, int offset = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Search shares the Users resource with the profile lookups and is told apart by the q
            // parameter. The defaults ask for the first 100 matches.
            return
                this.RestApiService.GetAsync<SearchUsersResultDto>(
                    new RestRequest
                        {
                            ApiResource = UsersResource,
                            QueryParameters =
                                new Dictionary<string, string>
                                    {
                                        {
                                           "q", query
                                        },
                                        {
                                            "limit", limit.ToString()
                                        },
                                        {
                                           "offset", offset.ToString()
                                        }
                                    }
                        },
                    cancellationToken);
        }

        /// <summary>
        /// Marks a RecordingShareRequest as read
        /// </summary>
        /// <param name="recordingId">The recording Id</param>
        /// <param name="isRead">True if the message was read.</param>
        /// <param name="cancellationToken">A cancellation token used to cancel a task</param>
        /// <returns>A task that can be awaited on.</returns>
        public Task<ApiResponse> MarkRecordingShareRequestAsRead(int recordingId, bool isRead, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Marking as read also posts to the share request resource by id, with markAsRead
            // instead of status. Keep the two parameters apart so one call does not also change
            // the other state.
            return
                this.RestApiService.PostAsync(
                    new RestRequest
                        {
                            ApiResource = $"{RecordingShareRequestsResource}/{recordingId}",
                            QueryParameters =
                                new Dictionary<string, string> { { "markAsRead", isRead.ToString() } }
                        },
                    cancellationToken);
        }

        /// <summary>
        /// Accept recording share request
        /// </summary>
        /// <param name="requestId">The Id for the request to accept</param>
        /// <param name="cancellationToken">A cancellation token used to abort a task</param>
        /// <returns>A task that can be awaited on.</returns>
        public Task<ApiResponse> AcceptRecordingShareRequest(int requestId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Accepting and declining post to the same resource. Only the status value differs,
            // and it is the enum name, here "Accepted".
            return
                this.RestApiService.PostAsync(
                    new RestRequest
                        {
                            ApiResource = $"{RecordingShareRequestsResource}/{requestId}",
                            QueryParameters =
                                new Dictionary<string, string>
                                    {
                                        {
                                            "status", RecordingShareRequestStatus.Accepted.ToString()
                                        }
                                    }
                        },
                    cancellationToken);
        }

        /// <summary>
        /// Declines recording share request
        /// </summary>
        /// <param name="requestId">The Id for the request to decline</param>
        /// <param name="cancellationToken">A cancellation token used to abort a task</param>
        /// <returns>A task that can be awaited on.</returns>
        public Task<ApiResponse> DeclineRecordingShareRequest(int requestId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The enum name "Declined" is sent as text, so renaming the enum member changes what the
            // service receives.
            return
                this.RestApiService.PostAsync(
                    new RestRequest
                        {
                            ApiResource = $"{RecordingShareRequestsResource}/{requestId}",
                            QueryParameters =
                                new Dictionary<string, string>
                                    {
                                        {
                                            "status", RecordingShareRequestStatus.Declined.ToString()
                                        }
                                    }
                        },
                    cancellationToken);
        }

        /// <summary>
        /// Gets the profile summary of a user
        /// </summary>
        /// <param name="userProfileID">The Id of the user we want to obtain</param>
        /// <param name="cancellationToken">A cancellation token mechanism to support task cancellation</param>
        /// <returns>The user profile</returns>
        public Task<ApiResponse<UserProfileSummaryDto>> GetUserProfileSummaryFromIDAsync(int userProfileID, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Profile summaries have their own resource, with the id as the last path segment.
            return this.RestApiService.GetAsync<UserProfileSummaryDto>(
                new RestRequest { ApiResource = $"{UserProfilesSummariesResource}/{userProfileID}" },
                cancellationToken);
        }

        /// <summary>
        /// Creates a new share request on the server API
        /// </summary>
        /// <param name="dto">To share recording</param>
        /// <param name="cancellationToken">A cancellation token used to abort a task</param>
        /// <returns>A task that when complete will hold the id of the new Share request, if its null then there was an error processing the request or connecting to the api</returns>
        public Task<ApiResponse<CreateRecordingShareRequestResultDto>> CreateRecordingShareRequestAsync(CreateRecordingShareRequestDto dto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Create and list requests for share requests share one resource. This POST carries
            // the DTO body and no query string.
            return
                this.RestApiService.PostAsync<CreateRecordingShareRequestResultDto>(
                    new RestRequest { ApiResource = RecordingShareRequestsResource, Content = dto }, cancellationToken);
        }

        /// <summary>
        /// Gets the shared recordings for the user
        /// </summary>
        /// <param name="onlineUserId">The user online id</param>
        /// <param name="limit">The limit of recordings to get</param>
        /// <param name="offset">The offset of where to start the sync</param>
        /// <param name="cancellationToken">A cancellation token to cancel the request</param>
        /// <returns>> A task result which contains the dtos loaded</returns>
        public Task<ApiResponse<GetRecordingsResponseDto>> GetRecordingsSharedWithUser(int onlineUserId, int limit, int offset, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The same Recordings resource as GetRecordingsForUserAsync, but
            // relationRoles=SharedTo selects recordings shared to the user. Note that limit comes
            // before offset in this method's parameter list.
            return this.RestApiService.GetAsync<GetRecordingsResponseDto>(new RestRequest
                                                                              {
                                                                                  ApiResource = RecordingsResource,
                                                                                  QueryParameters =
                                                                                      new Dictionary<string, string>
                                                                                      {
                                                                                          {
                                                                                              "userId",
                                                                                              onlineUserId.ToString()
                                                                                          },
                                                                                          {
                                                                                              "offset",
                                                                                              offset.ToString()
                                                                                          },
                                                                                          {
                                                                                              "limit",
                                                                                              limit.ToString()
                                                                                          },
                                                                                          {
                                                                                              "relationRoles",
                                                                                              "SharedTo"
                                                                                          }
                                                                                      }
                                                                              },
                                                                          cancellationToken);
        }

        /// <inheritdoc/>
        public Task<ApiResponse<UserProfileDto>> GetUserProfileFromIDAsync(int userProfileID, CancellationToken cancellationToken)
        {
            // The profile is looked up by numeric id through the query string, not as a path
            // segment as in GetUserProfileSummaryFromIDAsync.
            return this.RestApiService.GetAsync<UserProfileDto>(
                new RestRequest
                    {
                        ApiResource = UsersResource,
                        QueryParameters =
                            new Dictionary<string, string> { { "id", userProfileID.ToString() } }
                    }, cancellationToken);
        }

        public Task<ApiResponse> SendResetPasswordEmail(ResetPasswordDto resetPasswordDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Sends the reset request body to the ResetPassword resource. The result carries no
            // data beyond the response itself.
            return
                this.RestApiService.PostAsync(
                    new RestRequest { ApiResource = ResetPasswordResource, Content = resetPasswordDto },
                    cancellationToken);
        }

        public Task<ApiResponse<SignUpResultDto>> SignUpNewUser(SignUpDto signUpDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Sign-up posts to its own SignUp resource, which is separate from the Users resource.
            return this.RestApiService.PostAsync<SignUpResultDto>(
                new RestRequest { ApiResource = SignUpResource, Content = signUpDto }, cancellationToken);
        }

        public Task<ApiResponse<SignInResultDto>> SigninUser(SignInDto signInDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Password sign-in and external sign-in share the Signin resource and are told apart
            // by the "login" and "externallogin" sub-paths. Both return SignInResultDto.
            return
                this.RestApiService.PostAsync<SignInResultDto>(
                    new RestRequest { ApiResource = $"{SigninResource}/login", Content = signInDto },
                    cancellationToken);
        }

        public Task<ApiResponse<SignInResultDto>> SigninExternalUser(ExternalSignInDto siginDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.RestApiService.PostAsync<SignInResultDto>(
                new RestRequest { ApiResource = $"{SigninResource}/externallogin", Content = siginDto }, cancellationToken);
        }

        public Task<ApiResponse<SignUpResultDto>> SignUpExternalNewUser(SignUpExternalDto signUpExternalDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // External sign-up returns the same SignUpResultDto as password sign-up.
            return this.RestApiService.PostAsync<SignUpResultDto>(
                new RestRequest { ApiResource = SignUpExternalResource, Content = signUpExternalDto },
                cancellationToken);
        }

        public Task<ApiResponse<UserProfileDto>> GetUserProfileWithExternalAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // No user name is sent. The UserInfo resource is expected to identify the caller from
            // the request's credentials.
            return this.RestApiService.GetAsync<UserProfileDto>(
                new RestRequest { ApiResource = UserInfoResource }, cancellationToken);
        }

        public Task<ApiResponse<UserProfileDto>> LinkAccountWithExternalProviderAsync(SignUpExternalDto dto,  CancellationToken cancelationToken = default(CancellationToken))
        {
            // Linking reuses SignUpExternalDto as its body and returns the updated profile.
            return this.RestApiService.PostAsync<UserProfileDto>(
                new RestRequest { ApiResource = LinkAccountWithProvidersResource, Content = dto }, cancelationToken);
        }

        public Task<ApiResponse> MakeRecordingPublicAsync(int recordingId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The recording id goes in the query string, and the path holds the fixed
            // MakeRecordingPublic segment under Recordings.
            return this.RestApiService.PostAsync(new RestRequest
            {
                ApiResource = $"{RecordingsResource}/{RecordingPublicResource}",
                QueryParameters =
                    new Dictionary<string, string>
                    {
                        { "recordingId", recordingId.ToString() }
                    }
            }, cancellationToken);
        }

        public Task<ApiResponse<List<StoreProductDto>>> GetStoreProductsForCategory(
            ProductCategory category,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            string categoryEndpoint;
            switch (category)
            {
                case ProductCategory.TourSwing:
                    categoryEndpoint = StoreTourSwingCategory;
                    break;
                // Any other category value throws ArgumentOutOfRangeException before a request is
                // built, so an unmapped category never reaches the service.
                default:
                    throw new ArgumentOutOfRangeException(nameof(category));
            }

            // The category segment comes from the switch above, so for TourSwing the path is
            // "Store/tourswings".
            return RestApiService.GetAsync<List<StoreProductDto>>(new RestRequest
            {
                ApiResource = $"{StoreResource}/{categoryEndpoint}"
            }, cancellationToken);
        }

        public Task<ApiResponse<List<StoreProductDto>>> GetPurchasedStoreTourSwingProducts(CancellationToken cancellationToken)
        {
            // Purchased tour swings are read from the "usercontent" segment under the tourswings
            // store path.
            var result = RestApiService.GetAsync<List<StoreProductDto>>(new RestRequest
            {
                ApiResource = $"{StoreResource}/{StoreTourSwingCategory}/{BoughtContentResource}"
            }, cancellationToken);
            return result;
        }

        public Task<ApiResponse<TourSwingsResponseDto>> GetStoreTourSwingProducts(CancellationToken cancellationToken)
        {
            // includePurchases is always sent as "true", so the response is expected to include
            // the user's purchases along with the product list.
            var request = new RestRequest
            {
                ApiResource = $"{StoreResource}/{StoreTourSwingCategory}",
                QueryParameters = new Dictionary<string, string>
                {
                    {"includePurchases", "true"}
                }
            };
            return RestApiService.GetAsync<TourSwingsResponseDto>(request, cancellationToken);
        }

        public Task<ApiResponse<StoreProductDto>> GetStoreTourSwingProductsById(int id, CancellationToken cancellationToken)
        {
            // The trailing "simple" segment selects a single product by id under the tourswings
            // path.
            return RestApiService.GetAsync<StoreProductDto>(new RestRequest
            {
                ApiResource = $"{StoreResource}/{StoreTourSwingCategory}/{id}/simple"
            }, cancellationToken);
        }

        public Task<ApiResponse> PurchaseProductAsync(IAPPurchaseDto dto, ProductCategory category, CancellationToken cancellationToken)
        {
            // The path is written as a literal lowercase "store/" with a trailing slash, not built
            // from StoreResource. For TourSwing it becomes "store/tourswings/".
            return this.RestApiService.PostAsync(new RestRequest
            {
                ApiResource = $"store/{GetEndPointFromStoreCategory(category)}/",
                Content = dto
            }, cancellationToken);
        }

        /// <summary>
        /// Maps a store category to its path segment. It has the same mapping as the switch in
        /// GetStoreProductsForCategory, so a new category has to be added in both places or one of
        /// the two calls will throw.
        /// </summary>
        private string GetEndPointFromStoreCategory(ProductCategory category)
        {
            switch (category)
            {
                case ProductCategory.TourSwing:
                    return StoreTourSwingCategory;
                default:
                    // Throws rather than returning a default, so PurchaseProductAsync fails
                    // synchronously for an unmapped category instead of posting to a guessed
                    // endpoint.
                    throw new ArgumentOutOfRangeException(nameof(category));
            }
        }

        public Task<ApiResponse<ExternalProviderResponse>> UnlinkAccountFromExternalProvider(string provider, long userId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Unlinking is a POST that carries the provider name and user id only in the query
            // string. The user id is a long here, whereas other calls take an int.
            return this.RestApiService.PostAsync<ExternalProviderResponse>(new RestRequest
            {
                ApiResource = $"{ExternalProvidersResource}/{UnlinkExternalResource}",
                QueryParameters = new Dictionary<string, string>
                {
                    {"provider", provider },
                    {"userId", userId.ToString()}
                }
            }, cancellationToken);
        }

        public Task<ApiResponse<List<ExternalProviderDto>>> GetAllExternalProvidersForUser(int userId, CancellationToken cancellationToken = default (CancellationToken))
        {
            // The user id goes in the query string under the ExternalProviders resource.
            return this.RestApiService.GetAsync<List<ExternalProviderDto>>(new RestRequest
            {
                ApiResource = $"{ExternalProvidersResource}/{GetAllExternalProvidersResource}",
                QueryParameters = new Dictionary<string, string>
                {
                    {"userId", userId.ToString() }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Gets a single share by Id for the given user
        /// </summary>
        /// <param name="onlineUserId">The user Id</param>
        /// <param name="shareRequestId">The share request ID</param>
        /// <param name="cancellationToken">A cancellation token used to cancel a  task</param>
        /// <returns>A result containing the share request</returns>
        public Task<ApiResponse<GetRecordingShareRequestsResultDto>> GetSingleSharedByIdForUser(int onlineUserId, int shareRequestId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The same resource as the pending-request listing, but filtered by shareRequestId,
            // with no status filter and no paging, so it can match a request in any state.
            return this.RestApiService.GetAsync<GetRecordingShareRequestsResultDto>(new RestRequest
            {
                ApiResource = RecordingShareRequestsResource,
                QueryParameters = new Dictionary<string, string>
                {
                    {"recipientUserId", onlineUserId.ToString()},
                    {"shareRequestId", shareRequestId.ToString()}
                }
            }, cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<SearchUsersResultDto>> GetLatestShareRequestUsers(int onlineUserId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The recipient list is read from a fixed action path, with the user id as the last
            // segment.
            return RestApiService.GetAsync<SearchUsersResultDto>(
                new RestRequest
                {
                    ApiResource = $"{RecordingShareRequestsResource}/GetLatestShareRecipientsUsers/{onlineUserId}"
                },
                cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<SearchUsersResultDto>> GetUsersForRecording(int onlineUserId, int recordingId, int limit, int offset, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The user id is sent as senderId, so this lists recipients of the given recording
            // from that sender.
            return this.RestApiService.GetAsync<SearchUsersResultDto>(
                new RestRequest
                {
                    ApiResource = $"{RecordingShareRequestsResource}/GetUsersForRecording",
                    QueryParameters = new Dictionary<string, string>
                    {
                        {
                            "senderId", onlineUserId.ToString()
                        },
                        {
                            "recordingId", recordingId.ToString()
                        },
                        {
                            "limit", limit.ToString()
                        },
                        {
                            "offset", offset.ToString()
                        }
                    }
                },
                cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<CreateDataFileResponseDto>> CreateDataFileAsync(PostCreateDataFileDto createDataFileDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Data files are created with POST and updated with PUT on the same DataFiles
            // resource. The update DTO rather than the path identifies the files.
            return this.RestApiService.PostAsync<CreateDataFileResponseDto>(new RestRequest {ApiResource = DataFilesApiResource, Content = createDataFileDto}, cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<UpdateDataFileResponseDto>> UpdateDataFileAsync(PutUpdateDataFilesDto updateDataFileDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.RestApiService.PutAsync<UpdateDataFileResponseDto>(new RestRequest { ApiResource = DataFilesApiResource, Content = updateDataFileDto }, cancellationToken);
        }

        /// <inheritdoc />
        public Task<ApiResponse<List<DataFilesDownloadInfoDto>>> GetDataFilesDownloadInfoForRecordingAsync(int id, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The id is the recording's id, and the result is a list because one recording can
            // have several data files.
            return this.RestApiService.GetAsync<List<DataFilesDownloadInfoDto>>(
                new RestRequest { ApiResource = $"{DataFilesApiResource}/{id}" }, cancellationToken);
        }

        public Task RegisterDeviceToken(int onlineId, RegisterNotificationDeviceDto registerNotificationDeviceDto, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Registration is a PUT keyed by the online id in the path, and the device details go
            // in the body.
            return this.RestApiService.PutAsync(
                new RestRequest {ApiResource = $"{RegisterDeviceApiResource}/{onlineId}", Content = registerNotificationDeviceDto}, cancellationToken);
        }

        #region Nested type: RestRequest

        /// <summary>
        /// Defines a Rest request
        /// </summary>
        private class RestRequest : IRestApiRequest
        {
            #region Properties

            /// <summary>
            /// Gets or sets the name of the api resource
            /// </summary>
            public string ApiResource { get; internal set; }

            /// <summary>
            /// Gets or sets the query parameters
            /// </summary>
            public Dictionary<string, string> QueryParameters { get; internal set; }

            /// <summary>
            /// Gets or sets the content of the post
            /// </summary>
            public object Content { get; internal set; }

            #endregion
        }

        #endregion
    }
}
