#nullable enable

using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;

namespace TelnoRen.Model.Analytics.Telemetry;

/// <summary>
/// Every event is first put in the offline queue and then the queue is sent, oldest first, one
/// JSON blob per event, with the storage access token of ISasTokenManager. Nothing is sent before
/// Start. Without a token (offline, service unreachable) the events wait for the next send; when
/// the service answers that analytics are disabled the queued events are dropped; a rejected token
/// is invalidated and the events wait. After OnConsentRevoked nothing is queued or sent.
/// </summary>
public sealed class AnalyticsTelemetryService : IAnalyticsTelemetryService
{
    private readonly ISasTokenManager _sasTokenManager;
    private readonly TelemetryHttpClient _telemetryHttpClient;
    private readonly IOfflineEventQueueService _queue;
    private readonly ILicenseService _licenseService;
    private readonly IUniqueMachineIDService _machineIdService;
    private readonly SemaphoreSlim _sending = new(1, 1);
    private readonly CancellationTokenSource _disposeCts = new();
    private volatile bool _started;
    private volatile bool _consentRevoked;
    private bool _isDisposed;

    public AnalyticsTelemetryService(
        ISasTokenManager sasTokenManager,
        TelemetryHttpClient telemetryHttpClient,
        IOfflineEventQueueService queue,
        ILicenseService licenseService,
        IUniqueMachineIDService machineIdService)
    {
        _sasTokenManager = sasTokenManager ?? throw new ArgumentNullException(nameof(sasTokenManager));
        _telemetryHttpClient = telemetryHttpClient ?? throw new ArgumentNullException(nameof(telemetryHttpClient));
        _queue = queue ?? throw new ArgumentNullException(nameof(queue));
        _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        _machineIdService = machineIdService ?? throw new ArgumentNullException(nameof(machineIdService));
    }

    public void Start()
    {
        if (_consentRevoked || _isDisposed)
            return;

        _started = true;
        // Events queued by an earlier run go out now; the caller does not wait for them.
        _ = SendQueuedAsync();
    }

    public Task SendSessionCompletedAsync(SessionCompletedData data) => QueueAndSendAsync("session_completed", data);

    public Task SendFeatureUsedAsync(FeatureUsedData data) => QueueAndSendAsync("feature_used", data);

    public Task SendLoginAsync(LoginData data) => QueueAndSendAsync("login", data);

    public void OnConsentRevoked()
    {
        _consentRevoked = true;
        _queue.Clear();
        Log.Model.Info("Analytics consent revoked: the telemetry queue is cleared and nothing more is sent");
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;
        _disposeCts.Cancel();
        _queue.Flush();
        _disposeCts.Dispose();
    }

    private Task QueueAndSendAsync(string eventType, object data)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (_consentRevoked || _isDisposed)
            return Task.CompletedTask;

        var license = _licenseService.LicenseInformation;
        _queue.Enqueue(new AnalyticsEvent
        {
            EventType = eventType,
            LicenseKey = license?.LicenseKey ?? string.Empty,
            MachineId = _machineIdService.UniqueMachineIdentifier,
            Timestamp = DateTime.UtcNow,
            SoftwareVersion = ProductInformation.ShortVersion,
            ProductType = license?.Products.ToString() ?? string.Empty,
            IsTrial = license?.Type == MotionCatalystLicense.LicenseType.Trial,
            Data = data,
        });

        return _started ? SendQueuedAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// One send runs at a time; a call while one runs returns at once, as that send also takes the
    /// event just queued. Failures are logged, never thrown.
    /// </summary>
    private async Task SendQueuedAsync()
    {
        if (!await _sending.WaitAsync(0).ConfigureAwait(false))
            return;

        try
        {
            var cancellationToken = _disposeCts.Token;
            while (!_consentRevoked && _queue.TryPeek(out var next))
            {
                var (sasToken, storageUrl, success) = await _sasTokenManager.GetTokenAsync(cancellationToken).ConfigureAwait(false);
                if (!success || string.IsNullOrEmpty(sasToken) || string.IsNullOrEmpty(storageUrl))
                {
                    if (success)
                    {
                        // The service answered and has analytics switched off: nothing will be sent.
                        Log.Model.Debug("Analytics are disabled by the telemetry service; dropping the queued events");
                        _queue.Clear();
                    }
                    return;
                }

                var status = await UploadAsync(next, storageUrl, sasToken, cancellationToken).ConfigureAwait(false);
                if (status is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                {
                    _sasTokenManager.Invalidate();
                    return;
                }

                if (status is null || (int)status < 200 || (int)status > 299)
                    return;

                _queue.TryDequeue(out _);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            Log.Model.Debug(e, "Sending the analytics telemetry queue failed");
        }
        finally
        {
            _sending.Release();
        }
    }

    /// <returns>The status of the upload, or null when it did not reach the storage service.</returns>
    private async Task<HttpStatusCode?> UploadAsync(AnalyticsEvent analyticsEvent, string storageUrl, string sasToken, CancellationToken cancellationToken)
    {
        var blobName = $"{analyticsEvent.EventType}/{analyticsEvent.Timestamp:yyyy-MM-dd}/{Guid.NewGuid():N}.json";
        var url = $"{storageUrl.TrimEnd('/')}/{blobName}?{sasToken.TrimStart('?')}";
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Put, url)
            {
                Content = new StringContent(JsonSerializer.Serialize(analyticsEvent), Encoding.UTF8, "application/json"),
            };
            request.Headers.Add("x-ms-blob-type", "BlockBlob");
            using var response = await _telemetryHttpClient.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                Log.Model.Debug("Analytics event upload failed, status code {StatusCode}", (int)response.StatusCode);
            return response.StatusCode;
        }
        catch (HttpRequestException e)
        {
            Log.Model.Debug(e, "Analytics event upload failed");
            return null;
        }
    }
}
