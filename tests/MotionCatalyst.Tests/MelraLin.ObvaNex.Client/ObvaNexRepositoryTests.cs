/*
 * Runs ObvaNexRepository against LoopbackHttpServer with the real API client factory, REST service
 * and HTTP upload jobs. Each test asserts on the requests the server recorded and on what the
 * repository returns or throws. Create points the factory at the server's base address plus
 * "api/v1/" and can install fixed user-name and password credentials. The tests cover credential
 * rules, basic and bearer authorization, query encoding, error bodies, status mapping, store
 * categories, profile-picture uploads and multi-file recording uploads, plus a few URI and
 * deserialization helpers. Handlers are lambdas that pick a reply by method or URL.
 */
using System.Text;
using MelraLin.Networking;
using MelraLin.Networking.Jobs;
using MelraLin.ObvaNex.Client;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Extensions;
using MelraLin.ObvaNex.Client.Jobs;
using MelraLin.ObvaNex.Client.NetFx;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MotionCatalyst.Tests.MelraLinNetworking;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinObvaNexClient
{
    /// <summary>
    /// The repository with the real client, REST service and upload jobs, pointed at a loopback
    /// server through the factory's API address.
    /// </summary>
    public class ObvaNexRepositoryTests
    {
        private sealed class UserPass : IOnlineCredentialsProvider
        {
            public string UserName => "anna";
            public string Password => "secret";
        }

        /// <summary>
        /// Encodes a JSON text as UTF-8 bytes for a handler to send as the response body.
        /// </summary>
        private static byte[] Json(string s) => Encoding.UTF8.GetBytes(s);

        private static (ObvaNexRepository repository, ObvaNexApiClientFactory factory) Create(LoopbackHttpServer server, bool signedIn = true)
        {
            var factory = new ObvaNexApiClientFactory(
                new FileUploadJobFactory(new FileUploadServiceHttpClientWin32()),
                new RestApiServiceFactoryWin32(),
                null,
                server.BaseUrl + "api/v1/");
            // With signedIn false, no credentials provider is installed, which the credential
            // tests depend on.
            if (signedIn) factory.SetCurrentUserCredentialsProvider(new UserPass());
            return (new ObvaNexRepository(factory), factory);
        }

        [Fact]
        public async Task Calls_need_credentials_first_but_the_anonymous_client_does_not()
        {
            using var server = new LoopbackHttpServer(_ => (200, "application/json", Json("{}")));
            var (repository, factory) = Create(server, signedIn: false);

            // Without credentials, both the profile call and CreateApiClient throw
            // InvalidOperationException before any request is sent.
            await Assert.ThrowsAsync<InvalidOperationException>(() => repository.GetUserProfileAsync(default));
            Assert.Throws<InvalidOperationException>(() => repository.CreateApiClient());

            // ResetPassword is expected to go through a client that needs no sign-in, so it is the
            // only request recorded.
            await repository.ResetPassword(new ResetPasswordDto(), default);

            var request = server.Requests.Single();
            Assert.Equal(("POST", "/api/v1/ResetPassword"), (request.Method, request.RawUrl));
            // The anonymous client still sends Basic authorization, built from ":" alone.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(":")), request.Headers["Authorization"]);
        }

        [Fact]
        public async Task A_typed_call_sends_basic_auth_and_query_and_returns_the_body()
        {
            using var server = new LoopbackHttpServer(_ => (200, "application/json", Json("{\"Id\":42,\"Title\":\"Drive\"}")));
            var (repository, _) = Create(server);

            var recording = await repository.GetRecordingFromIdAsync(42, default, false);

            Assert.Equal((42, "Drive"), (recording.Id, recording.Title));
            var request = server.Requests.Single();
            Assert.Equal("GET", request.Method);
            Assert.StartsWith("/api/v1/Recordings", request.RawUrl);
            // The flag travels as "False", the text bool.ToString gives.
            Assert.Contains("includeUserRelations=False", request.RawUrl);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("anna:secret")), request.Headers["Authorization"]);
        }

        [Fact]
        public async Task Query_values_are_url_encoded_with_limit_before_offset()
        {
            using var server = new LoopbackHttpServer(_ => (200, "application/json", Json("{}")));
            var (repository, _) = Create(server);

            await repository.SearchUsersAsync("a b&c", 10, 20, default);

            // "a b&c" is encoded with the space as '+' and '&' as "%26", and limit 10 comes before
            // offset 20.
            Assert.Equal("/api/v1/Users?q=a+b%26c&limit=10&offset=20", server.Requests.Single().RawUrl);
        }

        /// <summary>
        /// A JSON error body is read into ErrorCode and MoreInfo. An HTML body gives Undefined with
        /// a "Failed to deserialize error" note. An empty body gives Undefined with no MoreInfo.
        /// </summary>
        [Theory]
        [InlineData(404, "{\"ErrorCode\":404001,\"MoreInfo\":\"gone\"}", ApiErrorCode.NotFound_Recording, "gone")]
        [InlineData(500, "<html>oops</html>", ApiErrorCode.Undefined, "Failed to deserialize error")]
        [InlineData(409, "", ApiErrorCode.Undefined, null)]
        public async Task A_failed_call_throws_with_the_error_body_read_when_possible(int status, string body, ApiErrorCode code, string moreInfo)
        {
            using var server = new LoopbackHttpServer(_ => (status, "application/json", Json(body)));
            var (repository, _) = Create(server);

            var ex = await Assert.ThrowsAsync<ApiResponseException>(() => repository.DeleteRecordingAsync(7, default));

            Assert.Equal(code, ex.ErrorDto.ErrorCode);
            Assert.Equal(moreInfo, ex.ErrorDto.MoreInfo);
            Assert.Equal(status, ex.ApiResponse.HttpStatusCode);
            // The exception message names the repository method that failed.
            Assert.Contains("message: [DeleteRecordingAsync Failed]", ex.Message);
            Assert.Equal("DELETE", server.Requests.Single().Method);
        }

        [Fact]
        public async Task Failure_statuses_follow_the_http_code()
        {
            using var server = new LoopbackHttpServer(r => r.RawUrl.EndsWith("/1") ? (404, null, null) : (409, null, null));
            var (repository, _) = Create(server);
            var client = repository.CreateApiClient();

            // The client API returns the status in its response instead of throwing: 404 maps to
            // Error_NotFound and 409 to Conflict.
            Assert.Equal(ApiResponseStatus.Error_NotFound, (await client.DeleteRecordingAsync(1)).Status);
            Assert.Equal(ApiResponseStatus.Conflict, (await client.DeleteRecordingAsync(2)).Status);
        }

        [Fact]
        public async Task A_success_body_that_is_not_json_becomes_an_internal_error()
        {
            using var server = new LoopbackHttpServer(_ => (200, "text/html", Json("<html/>")));
            var (repository, _) = Create(server);

            // A 200 reply whose body is not JSON is expected to surface as an ApiResponseException
            // with status 500.
            var ex = await Assert.ThrowsAsync<ApiResponseException>(() => repository.GetRecordingFromIdAsync(1, default, true));

            Assert.Equal(500, ex.ApiResponse.HttpStatusCode);
        }

        [Theory]
        [InlineData(true, "Accepted")]
        [InlineData(false, "Declined")]
        public async Task Share_requests_are_answered_with_the_status_name(bool accept, string status)
        {
            using var server = new LoopbackHttpServer(_ => (200, null, null));
            var (repository, _) = Create(server);

            if (accept) await repository.AcceptRecordingShareRequest(5);
            else await repository.DeclineShareRequest(5);

            // The share request's id goes into the path, and the answer goes into the status query
            // as the name Accepted or Declined.
            Assert.Equal("/api/v1/RecordingShareRequests/5?status=" + status, server.Requests.Single().RawUrl);
        }

        [Fact]
        public async Task External_sign_in_switches_later_calls_to_the_bearer_token()
        {
            // The sign-in POST gets a token back, and every other call gets the profile body.
            using var server = new LoopbackHttpServer(r => r.Method == "POST"
                ? (200, "application/json", Json("{\"Token\":\"tok-1\"}"))
                : (200, "application/json", Json("{\"UserId\":3}")));
            var (repository, factory) = Create(server, signedIn: false);

            var response = await repository.SigninExternalUser(new ExternalSignInDto { LoginProvider = "Google" }, default);
            var profile = await repository.GetUserProfileAsync(default);

            Assert.Equal("tok-1", response.Data.Token);
            Assert.IsType<BearerLoginCredentialsProvider>(factory.GetCurrentUserCredentialsProvider());
            Assert.Equal(3, profile.UserId);
            // Requests[1] is the profile GET sent after sign-in, which now carries the bearer
            // token.
            Assert.Equal("Bearer tok-1", server.Requests[1].Headers["Authorization"]);
        }

        [Fact]
        public async Task Store_calls_accept_only_mapped_categories()
        {
            using var server = new LoopbackHttpServer(_ => (200, "application/json", Json("[]")));
            var (repository, _) = Create(server);

            Assert.Empty(await repository.GetStoreProductsForCategoryAsync(ProductCategory.TourSwing));
            await repository.PurchaseProductAsync(new IAPPurchaseDto(), ProductCategory.TourSwing, default);
            // The bundle category has no mapping, so the call throws before sending; only the two
            // earlier requests are recorded.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => repository.GetStoreProductsForCategoryAsync(ProductCategory.TourSwingBundle));

            // The listing and purchase paths differ in the case of "Store" and in the trailing
            // slash.
            Assert.Equal(new[] { "GET /api/v1/Store/tourswings", "POST /api/v1/store/tourswings/" },
                server.Requests.Select(r => r.Method + " " + r.RawUrl));
        }

        [Fact]
        public async Task Profile_update_with_a_new_picture_uploads_it_first_and_stores_the_bare_url()
        {
            string thumbUrl = null;
            using var server = new LoopbackHttpServer(r =>
                r.RawUrl.StartsWith("/api/v1/UserThumbnails/")
                    ? (200, "application/json", Json("{\"ThumbnailUrl\":\"" + thumbUrl + "\"}"))
                    : (201, null, null));
            // The URL can only be built once the server has its BaseUrl. The handler lambda
            // captures the variable, so it reads this later value.
            thumbUrl = server.BaseUrl + "blob/u9.png?sig=abc";
            var (repository, _) = Create(server);
            using var dir = new TempDir();
            // The four bytes are the first bytes of a PNG signature, so the upload body can be
            // compared byte for byte.
            var picture = new DiskFile(dir.File("me.png", new byte[] { 137, 80, 78, 71 }));

            var result = await repository.UpdateUserProfileAsync(new UserProfileDto { UserId = 9 }, true, picture, null, default);

            // The stored picture URL is the upload URL with its "?sig=abc" query removed.
            Assert.Equal(server.BaseUrl + "blob/u9.png", result.ProfilePictureUrl);
            // Expected order: reserve the thumbnail, PUT the file to the signed URL, then PUT the
            // profile.
            Assert.Equal(new[] { "POST /api/v1/UserThumbnails/9", "PUT /blob/u9.png?sig=abc", "PUT /api/v1/Users/9" },
                server.Requests.Select(r => r.Method + " " + r.RawUrl));
            var upload = server.Requests[1];
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, upload.Body);
            Assert.Equal("BlockBlob", upload.Headers["x-ms-blob-type"]);
            Assert.Contains("\"ProfilePictureUrl\":\"" + server.BaseUrl + "blob/u9.png\"", server.Requests[2].BodyText);
        }

        [Fact]
        public async Task Recording_upload_sends_each_of_two_same_named_data_files_to_its_own_entry()
        {
            string body = null;
            using var server = new LoopbackHttpServer(r =>
                r.RawUrl.StartsWith("/blob/") ? (201, null, null) : (200, "application/json", Json(body)));
            // The handler captures body, so assigning it here, once BaseUrl is known, still
            // affects the replies. Both data files share the name force.tsv but have their own
            // upload URLs.
            body = "{\"RecordingId\":5,\"VideoClipUploadInfos\":[],\"CreatedDataFiles\":["
                   + "{\"DataFileId\":1,\"OriginalFileName\":\"force.tsv\",\"UploadUrl\":\"" + server.BaseUrl + "blob/1\"},"
                   + "{\"DataFileId\":2,\"OriginalFileName\":\"force.tsv\",\"UploadUrl\":\"" + server.BaseUrl + "blob/2\"}]}";
            var (repository, _) = Create(server);
            using var dir = new TempDir();
            // File only joins the path here; CreateDirectory turns it into a folder so the two
            // files can share a name.
            Directory.CreateDirectory(dir.File("a"));
            Directory.CreateDirectory(dir.File("b"));
            var files = new List<(DataFileType, MelraLin.FileSystem.IFile)>
            {
                (DataFileType.ForcePlate, new DiskFile(dir.File("a/force.tsv", new byte[] { 1 }))),
                (DataFileType.ForcePlate, new DiskFile(dir.File("b/force.tsv", new byte[] { 2 }))),
            };
            var clips = new List<VideoClipDtoHelper> { new(null, 1, new VideoClipInfoDto()) };

            await new ObvaNexJobFactory(repository).CreateUploadPublishRecordingJob(
                new PostRecordingDto(), null, clips, new ListProgress<IDataSendProgress>(), files).Start();

            // Each blob URL must receive its own file's single byte, so files with the same name
            // are not mixed up.
            Assert.Equal(new byte[] { 1 }, server.Requests.Single(r => r.RawUrl == "/blob/1").Body);
            Assert.Equal(new byte[] { 2 }, server.Requests.Single(r => r.RawUrl == "/blob/2").Body);
        }

        [Theory]
        [InlineData("http://h/a/", "b", "?x=1", "http://h/a/b?x=1")]
        [InlineData("http://h/a", "/b/", "c", "http://h/a/b/c")]
        public void Append_joins_url_parts_with_one_slash_and_none_before_a_query(string root, string p1, string p2, string expected)
        {
            Assert.Equal(expected, new Uri(root).Append(p1, p2).ToString());
        }

        [Theory]
        [InlineData("http://h/video/recording.mp4?query=foo", ".mp4", "recording.mp4")]
        [InlineData("http://h/a/b.tar.gz", ".gz", "b.tar.gz")]
        [InlineData("http://h/a/", "", "")]
        public void Path_file_name_and_extension_come_from_the_last_segment(string url, string extension, string name)
        {
            Assert.Equal(extension, new Uri(url).GetPathFileExtension());
            Assert.Equal(name, new Uri(url).GetPathFileName());
        }

        [Fact]
        public void Empty_content_cannot_be_deserialized()
        {
            // Building the service sends nothing, so any address will do for a test that only
            // deserializes.
            var service = new RestApiServiceWin32(new Uri("http://127.0.0.1/"), new UserPass());

            // Text that is only whitespace counts as empty and is expected to throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => service.DeserializeResponse<ErrorDto>("  "));
            Assert.Equal(ApiErrorCode.NotFound_Recording, service.DeserializeResponse<ErrorDto>("{\"ErrorCode\":404001}").ErrorCode);
        }
    }
}
