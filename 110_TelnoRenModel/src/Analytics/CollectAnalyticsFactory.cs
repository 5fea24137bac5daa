/*
 * Builds one instance of each analytics collector at construction and hands out those same
 * instances. The login, feature-usage and capture collectors are wrapped so their events also go
 * to a separate telemetry service and a shared SessionTelemetryState. When the application-exiting
 * event fires, that state is read back to send a session-completed event alongside the
 * view-duration and session collects. InitAsync starts the telemetry service and gathers device
 * info, and Dispose releases the disposable collectors and detaches the exit handler. Telemetry
 * send failures are logged at debug level and never fail the calls they accompany.
 */
using Firebase.Analytics.Dotnet.Sdk;
using Humanizer;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Licensing;
using TelnoRen.Model.Analytics.Telemetry;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Capture;
using System.Collections.Concurrent;
using System.Diagnostics;
using TelnoRen.Model.Analytics.Collect;
using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.Model.Analytics;

public sealed class CollectAnalyticsFactory : ICollectAnalyticsFactory, IDisposable
{
    private const string LogIdentifier = "Analytics";

    private readonly IAnalysisCollectAnalytics _analysisCollectAnalytics;
    private readonly ICaptureCollectAnalytics _telemetryCaptureCollectAnalytics;
    private readonly ViewCollectAnalytics _viewCollectAnalytics;
    private readonly SessionCollectAnalytics _sessionCollectAnalytics;
    private readonly ProductCollectAnalytics _productCollectAnalytics;
    private readonly DeviceCollectAnalytics _deviceCollectAnalytics;
    private readonly IShareCollectAnalytics _shareCollectAnalytics;
    private readonly ILoginCollectAnalytics _loginCollectAnalytics;
    private readonly IFeatureUsageCollectAnalytics _featureUsageCollectAnalytics;
    private readonly DataSharingCollectAnalytics _dataSharingCollectAnalytics;
    private readonly IApplicationModel _applicationModel;
    private readonly IAnalyticsTelemetryService _analyticsTelemetryService;
    private readonly ISCLogger _logger;
    /// <summary>
    /// Set when the factory is built, and the session-completed duration is measured from here, so
    /// a factory created 330 seconds before exit reports DurationSeconds of 330.
    /// </summary>
    private readonly DateTime _sessionStartTime = DateTime.UtcNow;
    /// <summary>
    /// The feature-usage and capture wrappers write to this shared state, and
    /// SendSessionCompletedTelemetryAsync reads it at exit.
    /// </summary>
    private readonly SessionTelemetryState _sessionState = new();
    private bool _isDisposed;

    public CollectAnalyticsFactory(
        IFirebaseAnalytics firebaseAnalytics,
        ILicenseService licenseService,
        IApplicationModel applicationModel,
        SettingsModel settingsModel,
        UserInfoHelper userInfoHelper,
        IAnalyticsTelemetryService analyticsTelemetryService)
    {
        _logger = Log.Model.CreatePrefixedLogger(LogIdentifier);
        _analyticsTelemetryService = analyticsTelemetryService;
        _analysisCollectAnalytics = new AnalysisCollectAnalytics(firebaseAnalytics);
        var captureCollectAnalytics = new CaptureCollectAnalytics(firebaseAnalytics);
        _viewCollectAnalytics = new(firebaseAnalytics);
        _sessionCollectAnalytics = new(firebaseAnalytics);
        _productCollectAnalytics = new(firebaseAnalytics, licenseService, settingsModel.General, userInfoHelper);
        _deviceCollectAnalytics = new(firebaseAnalytics, settingsModel.General, userInfoHelper);
        _shareCollectAnalytics = new ShareCollectAnalytics(firebaseAnalytics);
        _dataSharingCollectAnalytics = new(firebaseAnalytics, settingsModel, userInfoHelper);
        // The login and feature-usage collectors are decorators: each forwards every call to a
        // plain collector built on the same Firebase client and also sends the event to the
        // telemetry service.
        _loginCollectAnalytics = new TelemetryLoginCollectAnalytics(new LoginCollectAnalytics(firebaseAnalytics), analyticsTelemetryService, _logger);
        _featureUsageCollectAnalytics = new TelemetryFeatureUsageCollectAnalytics(new FeatureUsageCollectAnalytics(firebaseAnalytics), analyticsTelemetryService, _sessionState, _logger);
        // The capture wrapper keeps the concrete CaptureCollectAnalytics rather than the interface
        // so it can dispose it.
        _telemetryCaptureCollectAnalytics = new TelemetryCaptureCollectAnalytics(captureCollectAnalytics, _sessionState);
        _applicationModel = applicationModel;
        // The handler is subscribed here and removed in Dispose; without that removal the
        // application model's event would keep a reference to this factory.
        _applicationModel.ApplicationExiting += OnClosingCollects;
    }

    /// <summary>
    /// Every CreateFor method returns the instance built in the constructor, so repeated calls
    /// share one collector and its state.
    /// </summary>
    public IAnalysisCollectAnalytics CreateForAnalysis() => _analysisCollectAnalytics;
    public ICaptureCollectAnalytics CreateForCapture() => _telemetryCaptureCollectAnalytics;
    public IViewCollectAnalytics CreateForView() => _viewCollectAnalytics;
    public ISessionCollectAnalytics CreateForSession() => _sessionCollectAnalytics;
    public IProductCollectAnalytics CreateForProduct() => _productCollectAnalytics;
    public IDeviceCollectAnalytics CreateForDevice() => _deviceCollectAnalytics;
    public IShareCollectAnalytics CreateForShare() => _shareCollectAnalytics;
    public ILoginCollectAnalytics CreateForLogin() => _loginCollectAnalytics;
    public IFeatureUsageCollectAnalytics CreateForFeatureUsage() => _featureUsageCollectAnalytics;

    public async Task InitAsync()
    {
        // Only the device collect is guarded: a failure there is logged as a warning, but an
        // exception from Start reaches the caller.
        _analyticsTelemetryService.Start();
        try
        {
            await _deviceCollectAnalytics.CollectInfoAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Skipping device info analytics collect");
        }
    }

    public void Dispose()
    {
        // A second call returns at once. Because the flag is set in finally, a dispose step that
        // throws still marks the factory as disposed, and the steps are not retried.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Dispose collectors first so they can check _isDisposed before the event handler unsubscribes
            (_telemetryCaptureCollectAnalytics as IDisposable)?.Dispose();
            _productCollectAnalytics?.Dispose();
            _dataSharingCollectAnalytics?.Dispose();
            // Unsubscribe last to prevent re-entrant calls during disposal
            _applicationModel.ApplicationExiting -= OnClosingCollects;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Blocks the exiting event until the view-duration collect, the session collect and the
    /// session-completed telemetry have all finished. Any exception from them is logged as an error
    /// instead of escaping into the code that raised the event.
    /// </summary>
    private void OnClosingCollects()
    {
        try
        {
            // ReSharper disable once InconsistentlySynchronizedField
            Task.WhenAll(
                _viewCollectAnalytics.CollectCurrentDurationAsync(),
                _sessionCollectAnalytics.CollectCurrentSessionAsync(),
                SendSessionCompletedTelemetryAsync()
            ).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private async Task SendSessionCompletedTelemetryAsync()
    {
        try
        {
            // The duration is UTC wall-clock time since construction. The snapshot is taken at
            // exit, so it includes every capture and feature recorded up to then.
            var durationSeconds = (DateTime.UtcNow - _sessionStartTime).TotalSeconds;
            var (captureCount, hardwareDevices, activityType, featuresUsed) = _sessionState.GetSnapshot();

            await _analyticsTelemetryService.SendSessionCompletedAsync(new SessionCompletedData
            {
                DurationSeconds = durationSeconds,
                CaptureCount = captureCount,
                HardwareDevices = hardwareDevices,
                ActivityType = activityType,
                FeaturesUsed = featuresUsed,
            });
        }
        catch (Exception ex)
        {
            // Only logged at debug level, so the other exit collects are unaffected by a telemetry
            // failure.
            _logger.Debug(ex, "Failed to send session_completed telemetry");
        }
    }

    /// <summary>
    /// Wraps <see cref="ILoginCollectAnalytics"/> to also send login telemetry.
    /// Telemetry is sent concurrently with Firebase for minimal latency.
    /// </summary>
    private sealed class TelemetryLoginCollectAnalytics : ILoginCollectAnalytics
    {
        private readonly ILoginCollectAnalytics _inner;
        private readonly IAnalyticsTelemetryService _telemetry;
        private readonly ISCLogger _logger;

        public TelemetryLoginCollectAnalytics(ILoginCollectAnalytics inner, IAnalyticsTelemetryService telemetry, ISCLogger logger)
        {
            _inner = inner;
            _telemetry = telemetry;
            _logger = logger;
        }

        public Task CollectMethodAsync(LoginCollectMethodEnum loginMethod)
        {
            // The plain collector's task is not guarded, so its exceptions surface through
            // WhenAll, while telemetry failures are swallowed by SafeSendAsync. Both sends run at
            // the same time, and the returned task completes when both have.
            var innerTask = _inner.CollectMethodAsync(loginMethod);
            var telemetryTask = SafeSendAsync(() => _telemetry.SendLoginAsync(new LoginData
            {
                Method = loginMethod.GetDescription(),
            }));
            return Task.WhenAll(innerTask, telemetryTask);
        }

        /// <summary>
        /// The delegate is invoked inside the try, so the log catches both an exception thrown
        /// synchronously by the send call and a faulted task.
        /// </summary>
        private async Task SafeSendAsync(Func<Task> send)
        {
            try
            {
                await send();
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Failed to send login telemetry");
            }
        }
    }

    /// <summary>
    /// Wraps <see cref="IFeatureUsageCollectAnalytics"/> to also send feature-usage telemetry.
    /// Telemetry is sent concurrently with Firebase for minimal latency.
    /// </summary>
    private sealed class TelemetryFeatureUsageCollectAnalytics : IFeatureUsageCollectAnalytics
    {
        private const int MaxSessionFeatures = 1000; // Cap to prevent unbounded memory growth in long sessions

        // Pre-computed humanized names cached by enum value (enums are small fixed sets)
        private static readonly ConcurrentDictionary<FeatureUsageCategoryEnum, string> CategoryNames = new();
        private static readonly ConcurrentDictionary<FeatureUsageEnum, string> FeatureNames = new();
        private static readonly ConcurrentDictionary<FeatureUsageActionEnum, string> ActionNames = new();

        private readonly IFeatureUsageCollectAnalytics _inner;
        private readonly IAnalyticsTelemetryService _telemetry;
        private readonly SessionTelemetryState _sessionState;
        private readonly ISCLogger _logger;

        public TelemetryFeatureUsageCollectAnalytics(
            IFeatureUsageCollectAnalytics inner,
            IAnalyticsTelemetryService telemetry,
            SessionTelemetryState sessionState,
            ISCLogger logger)
        {
            _inner = inner;
            _telemetry = telemetry;
            _sessionState = sessionState;
            _logger = logger;
        }

        public Task CollectFeatureUsageAsync(
            FeatureUsageCategoryEnum category,
            FeatureUsageEnum feature,
            FeatureUsageActionEnum action,
            params string[] labels)
        {
            // Each enum value is humanized and title-cased once per process and cached in static
            // dictionaries shared by all instances. Under contention GetOrAdd may run the factory
            // more than once, but it stores a single value.
            var categoryStr = CategoryNames.GetOrAdd(category, c => c.Humanize().Transform(To.TitleCase));
            var nameStr = FeatureNames.GetOrAdd(feature, f => f.Humanize().Transform(To.TitleCase));
            var actionStr = ActionNames.GetOrAdd(action, a => a.Humanize().Transform(To.TitleCase));

            // An entry is recorded only while the shared bag holds fewer than MaxSessionFeatures.
            // Later uses are still sent to Firebase and telemetry but are left out of the
            // session-completed list. Duplicates are kept, so a feature used twice is listed
            // twice.
            if (_sessionState.FeaturesUsed.Count < MaxSessionFeatures)
            {
                _sessionState.FeaturesUsed.Add(new FeatureUsedEntry
                {
                    Category = categoryStr,
                    Name = nameStr,
                    Action = actionStr,
                });
            }

            var innerTask = _inner.CollectFeatureUsageAsync(category, feature, action, labels);
            // Labels are sorted with the default string comparer and then joined, so labels b and
            // a are sent as "a, b". An empty params array sends null rather than an empty string.
            var telemetryTask = SafeSendAsync(() =>
                _telemetry.SendFeatureUsedAsync(new FeatureUsedData
                {
                    Category = categoryStr,
                    Name = nameStr,
                    Action = actionStr,
                    Labels = labels.Length > 0 ? string.Join(", ", labels.OrderBy(l => l)) : null,
                })
            );

            return Task.WhenAll(innerTask, telemetryTask);
        }

        private async Task SafeSendAsync(Func<Task> send)
        {
            try
            {
                await send();
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Failed to send feature_used telemetry");
            }
        }
    }

    /// <summary>
    /// Wraps <see cref="CaptureCollectAnalytics"/> to also track capture session info
    /// for the <c>session_completed</c> telemetry event sent at shutdown.
    /// </summary>
    private sealed class TelemetryCaptureCollectAnalytics : ICaptureCollectAnalytics, IDisposable
    {
        private readonly CaptureCollectAnalytics _inner;
        private readonly SessionTelemetryState _sessionState;

        public TelemetryCaptureCollectAnalytics(CaptureCollectAnalytics inner, SessionTelemetryState sessionState)
        {
            _inner = inner;
            _sessionState = sessionState;
        }

        public Task CollectAsync(
            IActiveCaptureModel activeCaptureModel,
            ActivityEnum activityValue,
            CollectStatusEnum status)
        {
            // Track device types and activity for session telemetry
            try
            {
                // Only successful collects for an activity found in ActivityDescription.Activities
                // update the session state. Other statuses and unknown activities are still
                // forwarded to the inner collector.
                if (status == CollectStatusEnum.Success &&
                    ActivityDescription.Activities.TryGetValue(activityValue, out var activityDescription))
                {
                    // Each enabled capture source becomes "DeviceType: Name". If the capture
                    // model, its sources or the items are null, the result is an empty array.
                    var deviceTypes = activeCaptureModel.CaptureModel?.CaptureSources?.Items
                        ?.Where(s => s.IsEnabled)
                        .Select(source => $"{source.DeviceType}: {source.Name}")
                        .ToArray() ?? [];

                    // Increments the capture count and replaces the device list and activity, so
                    // the session-completed event reports the devices and activity of the most
                    // recent successful capture.
                    _sessionState.RecordCapture(deviceTypes, activityDescription.Description);
                }
            }
            catch (Exception ex)
            {
                Log.Model.Debug(ex, "Failed to record capture telemetry");
            }

            // Runs outside the try, so the inner collect still happens when recording fails, and
            // the inner collector's own exceptions reach the caller.
            return _inner.CollectAsync(activeCaptureModel, activityValue, status);
        }

        /// <summary>
        /// The factory's Dispose relies on this to release the wrapped capture collector.
        /// </summary>
        public void Dispose() => _inner.Dispose();
    }
}

/// <summary>
/// Tracks the activity type and captured hardware devices for the current session.
/// Thread-safe for concurrent capture session updates.
/// </summary>
internal sealed class SessionTelemetryState
{
    /// <summary>
    /// Changed only through Interlocked.Increment and read with Volatile.Read, so concurrent
    /// RecordCapture calls do not lose counts.
    /// </summary>
    private int _captureCount;
    // Atomically swapped as a unit; reads are non-critical telemetry snapshots
    private volatile string[] _hardwareDevices = [];
    private volatile string? _activityType;
#pragma warning disable IDE0300
    /// <summary>
    /// Exposed so the feature-usage wrapper can add to it directly. The bag is unordered, so
    /// snapshot order need not match the order of use.
    /// </summary>
    public ConcurrentBag<FeatureUsedEntry> FeaturesUsed { get; } = new();
#pragma warning restore IDE0300

    public void RecordCapture(string[] devices, string? activityType)
    {
        Interlocked.Increment(ref _captureCount);
        // The array reference is replaced, never modified in place, so a reader sees either the
        // old list or the new list in full.
        _hardwareDevices = devices;
        _activityType = activityType;
    }

    /// <summary>
    /// Each field is read separately rather than under a lock. The feature bag is copied into a new
    /// array, so later additions do not change a snapshot already taken.
    /// </summary>
    public (int CaptureCount, string[] HardwareDevices, string? ActivityType, FeatureUsedEntry[] FeaturesUsed) GetSnapshot() =>
        (Volatile.Read(ref _captureCount), _hardwareDevices, _activityType, FeaturesUsed.ToArray());
}
