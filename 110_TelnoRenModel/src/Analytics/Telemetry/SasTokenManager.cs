/*
 * Gets and caches a SAS token and storage endpoint for telemetry upload from an analytics API,
 * authenticating with license key, machine id and product version headers. GetTokenAsync serves a
 * cached token until five minutes before it expires; otherwise it fetches under a one-at-a-time
 * semaphore. It rechecks the cache after the wait, so callers queued behind a fetch reuse its
 * result. Failed fetches record their time, and while no token is cached, calls within 30 seconds
 * return failure without a request. Invalidate clears both states.
 */
#nullable enable

using System.Net.Http;
using System.Text.Json;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;

namespace TelnoRen.Model.Analytics.Telemetry;

public sealed class SasTokenManager : ISasTokenManager
{
    private static readonly TimeSpan NegativeCacheDuration = TimeSpan.FromSeconds(30);
    /// <summary>
    /// The SC_ANALYTICS_API_URL environment variable, read once when the class initialises,
    /// overrides the built-in address.
    /// </summary>
    private static readonly string ApiBaseAddress = Environment.GetEnvironmentVariable("SC_ANALYTICS_API_URL")
                                                    ?? "https://api.telemetry.example";

    private readonly TelemetryHttpClient _telemetryHttpClient;
    private readonly ILicenseService _licenseService;
    private readonly IUniqueMachineIDService _machineIdService;
    /// <summary>
    /// Volatile, so the lock-free fast path sees a token written by another thread's fetch.
    /// </summary>
    private volatile CachedToken? _cached;
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly JsonSerializerOptions _jsonSerializerOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Stored as ticks in a long so it can be read and written with Interlocked; MinValue means no
    /// recent failure.
    /// </summary>
    private long _lastFailureUtcTicks = DateTime.MinValue.Ticks;

    public SasTokenManager(
        ILicenseService licenseService,
        IUniqueMachineIDService machineIdService,
        TelemetryHttpClient telemetryHttpClient)
    {
        _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        _machineIdService = machineIdService ?? throw new ArgumentNullException(nameof(machineIdService));
        _telemetryHttpClient = telemetryHttpClient ?? throw new ArgumentNullException(nameof(telemetryHttpClient));
    }

    public async Task<(string? SasToken, string? StorageAccountUrl, bool Success)> GetTokenAsync(
        CancellationToken cancellationToken = default)
    {
        var cached = _cached;
        // Example: a token expiring at 12:00 UTC is returned from cache until 11:55, after which a
        // refresh is attempted. The returned Success is the server's Enabled flag, not just
        // whether a token exists.
        if (cached is not null && DateTime.UtcNow < cached.ExpiresAt.AddMinutes(-5))
        {
            return (cached.SasToken, cached.Endpoint, cached.Enabled);
        }

        // Only applies when nothing is cached: after a failure at 10:00:00 with no token, calls
        // until 10:00:30 return failure at once. A stale cached token bypasses this wait, so each
        // call retries the fetch in turn.
        if (cached is null &&
            DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastFailureUtcTicks), DateTimeKind.Utc) <
            NegativeCacheDuration)
        {
            return (null, null, false);
        }

        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            cached = _cached;
            if (cached is not null && DateTime.UtcNow < cached.ExpiresAt.AddMinutes(-5))
            {
                return (cached.SasToken, cached.Endpoint, cached.Enabled);
            }

            if (cached is null &&
                DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastFailureUtcTicks), DateTimeKind.Utc) <
                NegativeCacheDuration)
            {
                return (null, null, false);
            }

            return await FetchTokenAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public void Invalidate()
    {
        _cached = null;
        // Resetting the failure time lets the next call fetch at once instead of waiting out the
        // 30 seconds.
        Interlocked.Exchange(ref _lastFailureUtcTicks, DateTime.MinValue.Ticks);
    }

    private async Task<(string? sasToken, string? endpoint, bool enabled)> FetchTokenAsync(
        CancellationToken cancellationToken)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, ApiBaseAddress + "/api/v1/analytics/token");
            request.Headers.Add("license", _licenseService.LicenseInformation.LicenseKey);
            request.Headers.Add("machine-id", _machineIdService.UniqueMachineIdentifier);
            request.Headers.Add("version", ProductInformation.ShortVersion);

            using var response = await _telemetryHttpClient.Client.SendAsync(request, cancellationToken)
                .ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                Log.Model.Debug("Failed to fetch analytics SAS token, status code {StatusCode}", (int)response.StatusCode);
                // On failure, any earlier cached token is left in place.
                Interlocked.Exchange(ref _lastFailureUtcTicks, DateTime.UtcNow.Ticks);
                return (null, null, false);
            }

            var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var tokenResponse = JsonSerializer.Deserialize<TokenResponse>(content, _jsonSerializerOptions);

            if (tokenResponse is null)
            {
                Log.Model.Debug("Analytics token response deserialized to null");
                Interlocked.Exchange(ref _lastFailureUtcTicks, DateTime.UtcNow.Ticks);
                return (null, null, false);
            }

            _cached = new CachedToken(
                tokenResponse.SasToken,
                tokenResponse.Endpoint,
                tokenResponse.ExpiresAt,
                tokenResponse.Enabled);

            return (_cached.SasToken, _cached.Endpoint, _cached.Enabled);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown rather than recorded as a failure, so it does not start the
            // 30-second wait.
            throw;
        }
        catch (Exception e)
        {
            Log.Model.Debug(e, "Failed to fetch analytics SAS token");
            Interlocked.Exchange(ref _lastFailureUtcTicks, DateTime.UtcNow.Ticks);
            return (null, null, false);
        }
    }

    private sealed record CachedToken(
        string? SasToken,
        string? Endpoint,
        DateTime ExpiresAt,
        bool Enabled);
}

public sealed class TelemetryHttpClient : IDisposable
{
    public HttpClient Client { get; }

    /// <summary>
    /// The default client uses a ten-second timeout and does not follow redirects automatically.
    /// </summary>
    public TelemetryHttpClient()
    {
        Client = new HttpClient(CreateHandler())
        {
            Timeout = TimeSpan.FromSeconds(10),
        };
    }

    internal static HttpClientHandler CreateHandler()
    {
        return new HttpClientHandler
        {
            AllowAutoRedirect = false,
        };
    }

    /// <summary>
    /// Wraps a supplied client as is; Dispose disposes that client too.
    /// </summary>
    public TelemetryHttpClient(HttpClient httpClient)
    {
        Client = httpClient;
    }

    public void Dispose()
    {
        Client.Dispose();
    }
}

/// <summary>
/// Shape of the token endpoint's JSON, matched case-insensitively by the manager's serializer
/// options.
/// </summary>
public sealed record TokenResponse
{
    public string? SasToken { get; init; }
    public string? Endpoint { get; init; }
    public DateTime ExpiresAt { get; init; }
    public bool Enabled { get; init; }
}
