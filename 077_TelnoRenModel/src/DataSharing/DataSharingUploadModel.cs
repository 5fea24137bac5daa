using Azure.Storage.Files.DataLake;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Model.DataSharing.Extensions;
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Interfaces.Persistence.Export.Migration;
using TelnoRen.Model.Persistence.Export;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.DataSharing;

/// <summary>
/// Uploads a take file to the Data Lake, using SAS credentials requested from the Data API for that
/// file.
/// </summary>
public class DataSharingUploadModel : IDataSharingUploadModel, IDisposable
{
    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly ILicenseService? _licenseService;
    private readonly IUniqueMachineIDService? _machineIdService;
    private readonly HttpClient _httpClient;
    private readonly ITakeMigrator _takeMigrator;

    // Base address of the Data API.
    private const string DataApiBaseAddress = "https://data-api.example";

    // The ADLS DataLakeServiceClient's transport and retry behavior. In production
    // this is null and the Azure defaults apply; tests supply a custom transport and,
    // optionally, a shorter delay between retries.
    private readonly Azure.Core.Pipeline.HttpPipelineTransport? _dataLakeTransport;
    private readonly TimeProvider _timeProvider;
    private readonly TimeSpan? _dataLakeRetryDelay;

    public DataSharingUploadModel(
        ITakeDataFilesService takeDataFilesService,
        ILicenseService licenseService,
        IUniqueMachineIDService machineIdService)
        : this(takeDataFilesService, CreateDataApiHandler(), licenseService, machineIdService)
    {
    }

    /// <summary>
    /// The HTTP handler used to talk to the Data API. Exposed so tests build the handler through
    /// the same code path as production.
    /// </summary>
    /// <remarks>
    /// Redirects are not followed.
    /// </remarks>
    internal static HttpClientHandler CreateDataApiHandler() => new()
    {
        AllowAutoRedirect = false
    };

    /// <summary>
    /// Test-only constructor, hence internal: callers supply a single raw message handler which is
    /// wrapped into one HttpClient, same as the production constructor.
    /// </summary>
    internal DataSharingUploadModel(
        ITakeDataFilesService takeDataFilesService,
        HttpMessageHandler httpMessageHandler,
        ILicenseService? licenseService = null,
        IUniqueMachineIDService? machineIdService = null)
        : this(takeDataFilesService, httpMessageHandler, null, licenseService, machineIdService, null)
    {
    }

    internal DataSharingUploadModel(
        ITakeDataFilesService takeDataFilesService,
        HttpMessageHandler httpMessageHandler,
        Azure.Core.Pipeline.HttpPipelineTransport? dataLakeTransport,
        ILicenseService? licenseService = null,
        IUniqueMachineIDService? machineIdService = null,
        TimeProvider? timeProvider = null,
        TimeSpan? dataLakeRetryDelay = null)
    {
        _dataLakeTransport = dataLakeTransport;
        _timeProvider = timeProvider ?? TimeProvider.System;
        _dataLakeRetryDelay = dataLakeRetryDelay;
        _takeDataFilesService = takeDataFilesService;
        _licenseService = licenseService;
        _machineIdService = machineIdService;
        // The HttpClient owns the handler and disposes it in Dispose.
        _httpClient = new HttpClient(httpMessageHandler)
        {
            BaseAddress = new Uri(DataApiBaseAddress)
        };
        // The migrator lets older take files be loaded before they are uploaded.
        _takeMigrator = TakeImporterFactory.CreateMigrator(takeDataFilesService);
    }

    public async Task UploadTakeAsync(FileInfo takeFile, CancellationToken cancellationToken = default)
    {
        // The take is loaded before any credentials are requested, so a file that cannot be read
        // never triggers a token request.
        var takeWithData = TakeImporter.LoadFromFile(takeFile, _takeMigrator, _takeDataFilesService, TakeExportMapper.ToEntity);
        var (dataLakeClient, fileSystemName) = await CreateDataLakeClientAsync(takeFile, cancellationToken)
            .ConfigureAwait(false);
        await dataLakeClient
            .GetFileSystemClient(fileSystemName)
            .UploadFileAsync(takeFile, takeWithData, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Requests a fresh SAS for this file. Every failure surfaces as a
    /// DataSharingUploadTokenException, except cancellation.
    /// </summary>
    private async Task<DataLakeUploadToken> GetDataLakeCredentials(FileInfo takeFile, CancellationToken cancellationToken)
    {
        // The relative path is resolved against DataApiBaseAddress.
        using var request = new HttpRequestMessage(HttpMethod.Post, "data/upload/token");
        // The request carries the take file name.
        request.Content = JsonContent.Create(new { file = takeFile.Name });

        // Connection failures and header values that are not valid are turned into a
        // DataSharingUploadTokenException, so callers see one typed failure.
        HttpResponseMessage sentResponse;
        try
        {
            AddCallerHeaders(request);
            sentResponse = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            throw new DataSharingUploadTokenException(
                $"Upload token request got no response (network error): {ex.Message}", null, null, ex);
        }
        catch (FormatException)
        {
            throw new DataSharingUploadTokenException(
                "Upload token request has a header value that is not valid", null, null);
        }

        // Disposes the response on every path after the send has succeeded.
        using var response = sentResponse;

        // The body is read before the status check, so an error response can carry its first 200
        // characters.
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new DataSharingUploadTokenException(
                $"Upload token request failed with {(int)response.StatusCode} {response.ReasonPhrase}",
                response.StatusCode, Truncate(body));
        }

        JsonElement result;
        try
        {
            result = JsonSerializer.Deserialize<JsonElement>(body);
        }
        catch (JsonException)
        {
            throw new DataSharingUploadTokenException(
                "Upload token response is not JSON", response.StatusCode);
        }

        var accountName = GetRequiredString(result, "account_name", response.StatusCode);
        return new DataLakeUploadToken(
            DfsUri: new Uri($"https://{accountName}.dfs.core.windows.net"),
            SasQueryParameters: GetRequiredString(result, "sas_uri", response.StatusCode),
            FileSystem: GetRequiredString(result, "file_system", response.StatusCode),
            IssuedAt: response.Headers.Date);
    }

    /// <summary>
    /// The license and machine-id headers are sent only when they have a non-blank value; the
    /// version header is always sent.
    /// </summary>
    private void AddCallerHeaders(HttpRequestMessage request)
    {
        var licenseKey = _licenseService?.LicenseInformation?.LicenseKey;
        if (!string.IsNullOrWhiteSpace(licenseKey))
        {
            request.Headers.Add("license", licenseKey);
        }
        var machineId = _machineIdService?.UniqueMachineIdentifier;
        if (!string.IsNullOrWhiteSpace(machineId))
        {
            request.Headers.Add("machine-id", machineId);
        }
        request.Headers.Add("version", ProductInformation.ShortVersion);
    }

    /// <summary>
    /// A value that is missing, not a string, or blank is rejected, and the exception names the
    /// property.
    /// </summary>
    private static string GetRequiredString(JsonElement result, string propertyName, HttpStatusCode statusCode)
    {
        if (result.ValueKind == JsonValueKind.Object
            && result.TryGetProperty(propertyName, out var value)
            && value.ValueKind == JsonValueKind.String)
        {
            var text = value.GetString();
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
        }
        throw new DataSharingUploadTokenException(
            $"Upload token response has no '{propertyName}'", statusCode);
    }

    /// <summary>
    /// Keeps the first 200 characters, so a 500-character body is cut to 200.
    /// </summary>
    private static string Truncate(string text) => text.Length <= 200 ? text : text[..200];

    /// <summary>
    /// Fetches the upload credential and builds a DataLakeServiceClient for it. The
    /// <see cref="UploadTokenRefreshPolicy"/> in the pipeline re-fetches the credential when needed.
    /// </summary>
    private async Task<(DataLakeServiceClient Client, string FileSystemName)> CreateDataLakeClientAsync(
        FileInfo takeFile, CancellationToken cancellationToken)
    {
        // No per-attempt NetworkTimeout: an ADLS upload can legitimately run for minutes.
        var dataLakeClientOptions = new Azure.Storage.Files.DataLake.DataLakeClientOptions()
        {
            Retry =
            {
                Mode = Azure.Core.RetryMode.Exponential,
                NetworkTimeout = System.Threading.Timeout.InfiniteTimeSpan,
                MaxRetries = 5
            }
        };
        // A null transport leaves the Azure default in place.
        if (_dataLakeTransport is not null)
        {
            dataLakeClientOptions.Transport = _dataLakeTransport;
        }
        if (_dataLakeRetryDelay is { } retryDelay)
        {
            dataLakeClientOptions.Retry.Delay = retryDelay;
        }

        // Request start, both monotonic and wall-clock.
        var requestedAt = _timeProvider.GetTimestamp();
        var requestedAtUtc = _timeProvider.GetUtcNow();
        var credentials = await GetDataLakeCredentials(takeFile, cancellationToken).ConfigureAwait(false);
        // The same credential instance is given to both the refresh policy and the client.
        var credential = new Azure.AzureSasCredential(credentials.SasQueryParameters);
        // PerCall, so the policy runs once per operation rather than on every retry attempt.
        dataLakeClientOptions.AddPolicy(
            new UploadTokenRefreshPolicy(
                credential,
                credentials,
                requestedAt,
                requestedAtUtc,
                ct => GetDataLakeCredentials(takeFile, ct),
                _timeProvider),
            Azure.Core.HttpPipelinePosition.PerCall);
        return (new Azure.Storage.Files.DataLake.DataLakeServiceClient(credentials.DfsUri, credential, dataLakeClientOptions), credentials.FileSystem);
    }

    /// <summary>
    /// Only the HttpClient, and with it the handler, is owned and disposed here.
    /// </summary>
    public void Dispose()
    {
        _httpClient?.Dispose();
    }
}

/// <summary>
/// Thrown when the Data API turns down an upload-token request, or gives an unusable answer.
/// </summary>
public sealed class DataSharingUploadTokenException : Exception
{
    public DataSharingUploadTokenException(
        string message,
        HttpStatusCode? statusCode,
        string? responseBody = null,
        Exception? innerException = null)
        : base(message, innerException)
    {
        // StatusCode is null when the Data API sent no response.
        StatusCode = statusCode;
        ResponseBody = responseBody;
    }

    /// <summary>The HTTP status returned by the Data API, or null when no response was received.</summary>
    public HttpStatusCode? StatusCode { get; }

    /// <summary>
    /// The truncated response body, or null.
    /// </summary>
    public string? ResponseBody { get; }
}
