/*
 * Fetches downloadable content data from a fixed HTTP API: recording lists, execution provider
 * component lists and refreshed SAS URIs. Each request sends the current license key as a header.
 * Recording results are cached per license key in a static dictionary shared by all instances, and
 * failures are never cached. Responses are read case-insensitively, with enums as strings. A
 * non-success status is logged at debug level and turned into an empty result or null. The
 * component and refresh calls also catch exceptions, while GetRecordings lets them reach the
 * caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Content;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces.Content;

namespace TelnoRen.Model.Content;

public sealed class DownloadableContentService : IDownloadableContentService
{
    /// <summary>
    /// Static, so the cache outlives any one service instance and is keyed by the raw license key.
    /// Entries are never removed, so a key's recording list stays fixed for the life of the
    /// process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DownloadableRecordingResult> ContentResults = new();

    private ILicenseService _licenseService;
    private readonly HttpClient _httpClient;
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    private const string ApiBaseAddress = "https://api.downloads.example";

    /// <summary>
    /// Used for tracking Authorization/Acl from client to external server
    /// </summary>
    /// <param name="licenseService"></param>
    public DownloadableContentService(ILicenseService licenseService)
    {
        this._licenseService = licenseService;

        // Relative paths such as "dlc/recordings" resolve against this base address.
        _httpClient = new HttpClient(CreateContentApiHandler())
        {
            BaseAddress = new Uri(ApiBaseAddress)
        };
        _jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Redirects are not followed, so a 3xx response comes back as is. It is not a success status,
    /// so callers treat it as a failure.
    /// </summary>
    internal static HttpClientHandler CreateContentApiHandler()
    {
        return new HttpClientHandler
        {
            AllowAutoRedirect = false
        };
    }

    /// <summary>
    /// Returns the cached result on a hit. On a miss it sends a GET with license and version
    /// headers and caches a successfully deserialized result. A failed status gives an empty result
    /// that is not cached, so the next call tries again.
    /// </summary>
    public async Task<DownloadableRecordingResult> GetRecordings()
    {
        if (ContentResults.TryGetValue(_licenseService.LicenseInformation.LicenseKey, out var result))
        {
            return result;
        }

        var request = new HttpRequestMessage(HttpMethod.Get, "dlc/recordings");
        request.Headers.Add("license", _licenseService.LicenseInformation.LicenseKey);
        request.Headers.Add("version", ProductInformation.ShortVersion);
        // SendAsync is outside the try, so a network failure propagates before any response
        // exists; the finally only disposes a response that was received.
        var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

        try
        {
            if (!response.IsSuccessStatusCode)
            {
                // Identifies the license by its remote reference id when one is present, otherwise
                // by the first nine characters of the key.
                Log.Model.Debug($"Failed to get downloadable recordings for license reference id {_licenseService.RemoteCheckResponse?.License?.ReferenceId ?? _licenseService.LicenseInformation.LicenseKey.Substring(0, 9)} | status code {response.StatusCode}");
                return new DownloadableRecordingResult
                {
                    Records = 0,
                    Items = new List<DownloadableRecordingResult.RecordingItem>()
                };
            }

            result = JsonSerializer.Deserialize<DownloadableRecordingResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), _jsonSerializerOptions);
            // If a concurrent call already cached a result for this key, TryAdd keeps that earlier
            // value and this one is only returned.
            ContentResults.TryAdd(_licenseService.LicenseInformation.LicenseKey, result);

            return result;
        }
        finally
        {
            response?.Dispose();
        }
    }

    /// <summary>
    /// The provider's enum name, lower-cased, forms the path: a member named Abc requests
    /// dlc/execution-providers/abc. Results are not cached, so each call hits the server.
    /// </summary>
    public async Task<DownloadableComponentResult> GetExecutionProviderComponents(ExecutionProviderEnum provider, string requiredComponentVersion)
    {
        try
        {
            // Determine component name based on provider
            var componentName = provider.ToString().ToLowerInvariant();
            var endpoint = $"dlc/execution-providers/{componentName}";

            var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
            request.Headers.Add("license", _licenseService.LicenseInformation.LicenseKey);
            request.Headers.Add("version", ProductInformation.ShortVersion); // Application version
            request.Headers.Add("componentVersion", requiredComponentVersion); // Component version
            
            using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                Log.Model.Debug($"Failed to get downloadable execution providers for license reference id {_licenseService.RemoteCheckResponse?.License?.ReferenceId ?? _licenseService.LicenseInformation.LicenseKey.Substring(0, 9)} | status code {response.StatusCode}");
                return new DownloadableComponentResult
                {
                    Records = 0,
                    Items = new List<DownloadableComponentItem>()
                };
            }

            var jsonContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonSerializer.Deserialize<DownloadableComponentResult>(jsonContent, _jsonSerializerOptions);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Failed to get execution provider components for {provider}");
            return new DownloadableComponentResult
            {
                Records = 0,
                Items = new List<DownloadableComponentItem>()
            };
        }
    }

    /// <summary>
    /// Goes through GetRecordings, so it shares that cache; a null result counts as 0, and
    /// exceptions from GetRecordings propagate.
    /// </summary>
    public async Task<int> CountDownloadableRecordings()
    {
        var recordings = await GetRecordings().ConfigureAwait(false);
        return recordings?.Records ?? 0;
    }
    
    /// <summary>
    /// Posts the current SAS URI as a JSON object with a sasUri property. Unlike the other calls it
    /// sends no version header. Returns the new URI, or null on any failure.
    /// </summary>
    public async Task<string> RefreshSasUri(string sasUri)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "dlc/auth/refresh");
            request.Headers.Add("license", _licenseService.LicenseInformation.LicenseKey);
            request.Content = JsonContent.Create(new { sasUri });

            using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                Log.Model.Debug($"Failed to refresh SAS URI for license reference id {_licenseService.RemoteCheckResponse?.License?.ReferenceId ?? _licenseService.LicenseInformation.LicenseKey.Substring(0, 9)} | status code {response.StatusCode}");
                return null;
            }

            var result = JsonSerializer.Deserialize<SasUriRefreshResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), _jsonSerializerOptions);
            return result?.SasUri;
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to refresh SAS URI");
            return null;
        }
    }

    /// <summary>
    /// The case-insensitive serializer options let a "sasUri" field in the response fill SasUri.
    /// </summary>
    private sealed record SasUriRefreshResult
    {
        public string SasUri { get; init; }
    }
}
