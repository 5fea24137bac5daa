/*
 * Uploads a video file to YouTube in two HTTP steps, using an access token obtained from stored
 * Google OAuth tokens. YouTubeService holds the app and user credentials and only builds jobs.
 * Each YouTubeVideoUploadJob gets an access token through the service's CreateCredential, opens a
 * resumable session with the video metadata, then streams the whole file in one PUT through
 * ProgressContent, which reports progress per chunk. Failures surface as
 * YouTubeVideoUploadException with an error type chosen from the stage and the HTTP status, while
 * cancellation passes through unchanged. TestAuthenticationAsync checks the same tokens without
 * uploading.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using MelraLin.Networking;

namespace TelnoRen.Utilities.YouTube;

// Kept in TelnoRen.Model (namespace of its siblings in 026): the upload reports IDataSendProgress
// of MelraLin.Networking, which 026 does not reference.

/// <summary>
/// Uploads videos to the YouTube channel of the user whose Google tokens are held, through the
/// YouTube Data API resumable upload.
/// </summary>
public sealed class YouTubeService
{
    /// <summary>
    /// The YouTube category id of "Sports".
    /// </summary>
    public const string VideoCategorySports = "17";

    public static readonly IReadOnlyList<string> TelnoRenGolfTags = ["golf", "golf lesson", "golf swing"];

    private readonly string _applicationName;
    private readonly IGoogleOAuthCredentialsApp _credentialsApp;
    private readonly IGoogleOAuthCredentialsUser _credentialsUser;

    public YouTubeService(IGoogleOAuthCredentialsApp credentialsApp, IGoogleOAuthCredentialsUser credentialsUser, string applicationName)
    {
        _credentialsApp = credentialsApp ?? throw new ArgumentNullException(nameof(credentialsApp));
        _credentialsUser = credentialsUser ?? throw new ArgumentNullException(nameof(credentialsUser));
        _applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));
    }

    public static IEnumerable<string> NeededScopes
    {
        // The single scope that both the authorization flow and the token check in
        // TestAuthenticationAsync rely on.
        get { yield return "https://www.googleapis.com/auth/youtube.upload"; }
    }

    /// <summary>
    /// Prepares the upload; nothing is sent before the returned job is started.
    /// </summary>
    public YouTubeVideoUploadJob UploadVideo(FileInfo file, string title, string description, YouTubeVideoPrivacy privacy,
        string categoryId, IEnumerable<string> tags, IProgress<IDataSendProgress> progress, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(file);
        // A null tag list becomes empty, and the tags are copied into an array, so the job keeps
        // the values as they were at this call.
        return new YouTubeVideoUploadJob(this, file, title, description, privacy, categoryId, tags?.ToArray() ?? [], progress, cancellationToken);
    }

    /// <summary>
    /// True when Google accepts the held tokens and they grant the upload scope; false when they are
    /// refused or Google cannot be reached.
    /// </summary>
    public async Task<bool> TestAuthenticationAsync()
    {
        try
        {
            // Getting the access token may first refresh it through Google; a refusal there
            // arrives as the TokenResponseException caught below.
            var accessToken = await CreateCredential().GetAccessTokenForRequestAsync().ConfigureAwait(false);
            using var http = new HttpClient();
            using var response = await http.GetAsync("https://oauth2.googleapis.com/tokeninfo?access_token=" + Uri.EscapeDataString(accessToken))
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            // The token info lists the granted scopes in one space-separated string, and every
            // needed scope must appear in it as a whole entry, so a token granted only other
            // scopes yields false. Exceptions other than the two caught below, such as malformed
            // JSON, reach the caller.
            return json.RootElement.TryGetProperty("scope", out var scope)
                   && scope.ValueKind == JsonValueKind.String
                   && NeededScopes.All(s => scope.GetString().Split(' ').Contains(s));
        }
        catch (TokenResponseException)
        {
            return false;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds a fresh flow and credential on each call from the stored access and refresh tokens.
    /// </summary>
    internal ICredential CreateCredential()
    {
        var flow = GoogleService.CreateAuthorizationCodeFlow(_credentialsApp, NeededScopes);
        // The refresh token lets the flow get a new access token when the stored one has expired.
        return new UserCredential(flow, "me", new TokenResponse
        {
            AccessToken = _credentialsUser.AccessToken,
            RefreshToken = _credentialsUser.RefreshToken,
        });
    }

    internal string ApplicationName => _applicationName;
}

/// <summary>
/// The outcome of a finished upload: the watch address of the video.
/// </summary>
public sealed class YouTubeVideoUploadResult(string videoId)
{
    /// <summary>
    /// The id is escaped before it is appended, so its characters cannot change the structure of
    /// the address.
    /// </summary>
    public Uri Uri { get; } = new("https://www.youtube.com/watch?v=" + Uri.EscapeDataString(videoId));
}

/// <summary>
/// One video upload. Start may be called once; the upload runs until it completes, fails or the
/// token given to UploadVideo is cancelled.
/// </summary>
public sealed class YouTubeVideoUploadJob
{
    private const string UploadUrl = "https://www.googleapis.com/upload/youtube/v3/videos?uploadType=resumable&part=snippet,status";
    /// <summary>
    /// 1 MiB (1,048,576 bytes): the read buffer size, and so the step between progress reports.
    /// </summary>
    private const int ChunkSize = 1024 * 1024;

    private readonly YouTubeService _service;
    private readonly FileInfo _file;
    private readonly string _title;
    private readonly string _description;
    private readonly YouTubeVideoPrivacy _privacy;
    private readonly string _categoryId;
    private readonly string[] _tags;
    private readonly IProgress<IDataSendProgress> _progress;
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// 0 until Start runs, then 1; Start reads and sets it atomically.
    /// </summary>
    private int _started;

    internal YouTubeVideoUploadJob(YouTubeService service, FileInfo file, string title, string description, YouTubeVideoPrivacy privacy,
        string categoryId, string[] tags, IProgress<IDataSendProgress> progress, CancellationToken cancellationToken)
    {
        _service = service;
        _file = file;
        _title = title;
        _description = description;
        _privacy = privacy;
        _categoryId = categoryId;
        _tags = tags;
        _progress = progress;
        _cancellationToken = cancellationToken;
    }

    public Task<YouTubeVideoUploadResult> Start()
    {
        // Interlocked.Exchange writes 1 and returns the old value in one step, so of two racing
        // calls only the first sees 0 and starts the upload; every later call throws
        // AlreadyUploading.
        if (Interlocked.Exchange(ref _started, 1) != 0)
        {
            throw new YouTubeVideoUploadException(YouTubeVideoUploadErrorType.AlreadyUploading, "The upload has already been started.");
        }

        return UploadAsync();
    }

    private async Task<YouTubeVideoUploadResult> UploadAsync()
    {
        var ct = _cancellationToken;
        string accessToken;
        try
        {
            // Cancellation is rethrown untouched before the other catches. A refused token becomes
            // InvalidCredentials, and an unreachable token service becomes CouldNotConnect.
            accessToken = await _service.CreateCredential().GetAccessTokenForRequestAsync(null, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (TokenResponseException e)
        {
            throw new YouTubeVideoUploadException(YouTubeVideoUploadErrorType.InvalidCredentials, "The Google tokens were refused.", e);
        }
        catch (HttpRequestException e)
        {
            throw new YouTubeVideoUploadException(YouTubeVideoUploadErrorType.CouldNotConnect, "Could not reach the Google token service.", e);
        }

        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        // The application name is escaped because a User-Agent product token cannot hold spaces; a
        // name such as "Golf App" is sent as "Golf%20App" instead of making ParseAdd throw.
        http.DefaultRequestHeaders.UserAgent.ParseAdd(Uri.EscapeDataString(_service.ApplicationName));

        long length = _file.Length;
        // The privacy value is sent as its enum member name in lower case, and a null title,
        // description or category is serialized as JSON null.
        var metadata = JsonSerializer.Serialize(new
        {
            snippet = new { title = _title, description = _description, tags = _tags, categoryId = _categoryId },
            status = new { privacyStatus = _privacy.ToString().ToLowerInvariant() },
        });

        try
        {
            // 1: open the resumable session; Google answers with the address to send the file to.
            using var init = new HttpRequestMessage(HttpMethod.Post, UploadUrl)
            {
                Content = new StringContent(metadata, Encoding.UTF8, "application/json"),
            };
            // Announces the full file size up front; InvariantCulture keeps the number as plain
            // digits whatever the current culture.
            init.Headers.Add("X-Upload-Content-Length", length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            init.Headers.Add("X-Upload-Content-Type", "video/*");
            using var initResponse = await http.SendAsync(init, ct).ConfigureAwait(false);
            await ThrowIfFailedAsync(initResponse).ConfigureAwait(false);
            var sessionUri = initResponse.Headers.Location
                             ?? throw new YouTubeVideoUploadException(YouTubeVideoUploadErrorType.Unknown, "YouTube did not return an upload address.");

            // 2: send the file; the answer holds the new video resource.
            await using var stream = _file.OpenRead();
            using var put = new HttpRequestMessage(HttpMethod.Put, sessionUri)
            {
                Content = new ProgressContent(stream, length, _progress),
            };
            // The session request announced a generic video type, and the uploaded bytes carry the
            // same one.
            put.Content.Headers.ContentType = new MediaTypeHeaderValue("video/*");
            using var putResponse = await http.SendAsync(put, ct).ConfigureAwait(false);
            await ThrowIfFailedAsync(putResponse).ConfigureAwait(false);

            // The body of the finished upload's response is the video resource; its id is all the
            // result keeps.
            using var json = JsonDocument.Parse(await putResponse.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            var id = json.RootElement.GetProperty("id").GetString();
            return new YouTubeVideoUploadResult(id);
        }
        catch (HttpRequestException e)
        {
            // Network failures of either request become CouldNotConnect. Cancellation is not an
            // HttpRequestException, so it reaches the caller unchanged.
            throw new YouTubeVideoUploadException(YouTubeVideoUploadErrorType.CouldNotConnect, "Could not connect to YouTube.", e);
        }
    }

    private static async Task ThrowIfFailedAsync(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // Only 401 and 403 get their own error types, and every other failure is Unknown. The
        // message carries the status and the body, e.g. "YouTube answered 404 Not Found: ...".
        var errorType = response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => YouTubeVideoUploadErrorType.InvalidCredentials,
            HttpStatusCode.Forbidden => YouTubeVideoUploadErrorType.NotAuthorizedOrYouTubeNotActivated,
            _ => YouTubeVideoUploadErrorType.Unknown,
        };
        throw new YouTubeVideoUploadException(errorType, $"YouTube answered {(int)response.StatusCode} {response.ReasonPhrase}: {body}");
    }

    /// <summary>
    /// Sends the file in chunks and reports the bytes sent after each chunk.
    /// </summary>
    private sealed class ProgressContent(Stream source, long length, IProgress<IDataSendProgress> progress) : HttpContent
    {
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[ChunkSize];
            long total = 0;
            int read;
            // ReadAsync may return fewer bytes than the buffer holds, so only the bytes read are
            // written and counted. With full reads, a 2.5 MiB file reports totals of 1,048,576,
            // 2,097,152 and 2,621,440.
            while ((read = await source.ReadAsync(buffer).ConfigureAwait(false)) > 0)
            {
                await stream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
                total += read;
                progress?.Report(new SendProgress(read, total, length));
            }
        }

        /// <summary>
        /// Returning the file length lets HttpClient send a Content-Length header instead of
        /// chunked transfer encoding.
        /// </summary>
        protected override bool TryComputeLength(out long contentLength)
        {
            contentLength = length;
            return true;
        }
    }

    /// <summary>
    /// BytesSent is the last chunk's size, TotalBytesSent is the running sum, and
    /// TotalBytesExpectedToSend is the file length taken before the upload began.
    /// </summary>
    private sealed record SendProgress(long BytesSent, long TotalBytesSent, long TotalBytesExpectedToSend) : IDataSendProgress;
}
