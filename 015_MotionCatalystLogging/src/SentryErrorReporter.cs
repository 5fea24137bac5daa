/*
 * Reports log messages and exceptions to Sentry, with per-exception and daily throttling delegated
 * to a SentryErrorReporterLimit. The public SendMessage first asks AllowSendEvent whether the
 * event may go out, then merges tags pulled from the exception's Data, picks one of three private
 * send paths, and bumps the daily counter. Each send path sets the hub scope's level, user and
 * tags through ConfigureTemporaryScope before capturing. The scope outlives a single event, so the
 * custom tag keys of the previous event are remembered in shared state and removed first.
 * Breadcrumbs go straight to the hub without throttling or locking.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.ErrorReporting;
using MelraLin.Utils.Extensions;
using Sentry;
using Sentry.Extensibility;
using Sentry.Protocol;
using TelnoRen.Licensing.Core;

namespace MotionCatalyst.Logging;

public sealed class SentryErrorReporter : IErrorReporting, IDisposable
{
    private readonly System.Threading.Lock _syncRoot = new();
    private readonly IHub _sentryHub;
    /// <summary>
    /// Keys of the custom tags set on the scope by the last send, so the next
    /// ConfigureTemporaryScope can unset them before applying its own.
    /// </summary>
    private List<string> _lastCustomTagKeys = [];
    /// <summary>
    /// Returned by SentrySdkHelper.Init and disposed in Dispose; the test constructor leaves it
    /// null.
    /// </summary>
    private readonly IDisposable _sdkScope;
    private bool _isDisposed;
    private readonly SentryErrorReporterLimit _reportingLimits;

    public SentryErrorReporter(SentryErrorReporterLimit errorReporterLimit, SentryEnvironmentEnum environment)
    {
        _reportingLimits = errorReporterLimit;
        _sdkScope = SentrySdkHelper.Init(environment);
        _sentryHub = HubAdapter.Instance;
    }

    /// <summary>
    /// Helper constructor for tests
    /// </summary>
    public SentryErrorReporter(IHub sentryHub, SentryErrorReporterLimit errorReporterLimit)
    {
        _sentryHub = sentryHub ?? throw new ArgumentNullException(nameof(sentryHub));
        _reportingLimits = errorReporterLimit;
    }

    public bool AllowSendEvent(Exception exception, string message, ref IEnumerable<KeyValuePair<string, string>> customTags)
    {
        lock (_syncRoot)
        {
            // The daily cap is checked before AddException, so once the cap is reached the
            // per-exception counters stop growing.
            if (_reportingLimits.IsDailyLimitReached()) return false;

            // With MAX_EVENTS_PER_EXCEPTION = 2, the first occurrence of an entry returns
            // NotThrottling, the second returns StartingToThrottle (sent, tagged), and the third
            // and later return Throttling (dropped).
            switch (_reportingLimits.AddException(exception, message))
            {
                case ThrottlingStateEnum.NotThrottling:
                    return true;
                case ThrottlingStateEnum.StartingToThrottle:
                    // customTags is passed by ref so the added "Throttling" tag reaches the
                    // caller's send, marking the last event sent for this entry.
                    customTags = Enumerable.Append(customTags, new KeyValuePair<string, string>("Throttling", "True"));
                    return true;
                case ThrottlingStateEnum.Throttling:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public void SendMessage(string message, Exception exception, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
    {
        // The lock is held across the throttling check, the send and the counter increment, so
        // they happen as one step for other callers of this instance.
        lock (_syncRoot)
        {
            if (!AllowSendEvent(exception, message, ref customTags)) return;

            // Materialized with ToList because GetExceptionTags is a lazy iterator and the scope
            // setup enumerates the tags again.
            customTags = customTags.Concat(GetExceptionTags(exception)).ToList();

            if (!message.IsNullOrEmpty() && exception != null) //Exception
            {
                SendEvent(message, exception, logLevel, customTags, license);
                // The daily counter grows only after an event is actually captured; if message and
                // exception are both empty, nothing is sent and the counter is unchanged, although
                // AddException has already counted the entry.
                _reportingLimits.IncrementExceptionLimit();
            }
            else if (exception != null) //Only Exceptions
            {
                SendException(exception, logLevel, customTags, license);
                _reportingLimits.IncrementExceptionLimit();
            }
            else if (!message.IsNullOrEmpty()) //Only Message
            {
                SendMessage(message, logLevel, customTags, license);
                _reportingLimits.IncrementExceptionLimit();
            }
        }
    }

    private void SendEvent(string message, Exception exception, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
    {
        lock (_syncRoot)
        {
            _sentryHub.ConfigureScope(scope => ConfigureTemporaryScope(scope, logLevel, customTags, license));

            var sentryEvent = new SentryEvent(exception) { Message = message };

            _sentryHub.CaptureEvent(sentryEvent);
        }
    }

    private void SendMessage(string message, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
    {
        lock (_syncRoot)
        {
            _sentryHub.ConfigureScope(scope => ConfigureTemporaryScope(scope, logLevel, customTags, license));

            // When a fingerprint is set, the message is sent as a full event so it can carry the
            // fingerprint. Otherwise a plain CaptureMessage is used. Both paths use Info level.
            var fingerprint = ErrorReportFingerprint.Current;
            if (fingerprint is null)
            {
                _sentryHub.CaptureMessage(message, SentryLevel.Info);
            }
            else
            {
                _sentryHub.CaptureEvent(new SentryEvent
                {
                    Message     = message,
                    Level       = SentryLevel.Info,
                    Fingerprint = (IReadOnlyList<string>)fingerprint,
                });
            }
        }
    }

    private void SendException(Exception exception, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
    {
        lock (_syncRoot)
        {
            _sentryHub.ConfigureScope(scope => ConfigureTemporaryScope(scope, logLevel, customTags, license));

            _sentryHub.CaptureException(exception);
        }
    }

    public void AddBreadcrumb(string message, Exception? exception, LogLevel logLevel)
    {
        // Fatal has no separate breadcrumb level here and maps to Error; any other value throws.
        var breadcrumbLevel = logLevel switch
                              {
                                  LogLevel.Debug   => BreadcrumbLevel.Debug,
                                  LogLevel.Info    => BreadcrumbLevel.Info,
                                  LogLevel.Warning => BreadcrumbLevel.Warning,
                                  LogLevel.Error   => BreadcrumbLevel.Error,
                                  LogLevel.Fatal   => BreadcrumbLevel.Error,
                                  _                => throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null)
                              };
        // The exception text and stack trace are folded into the message string, because the
        // breadcrumb carries only a message, category and level.
        var messageWithException = exception == null ? message : $"{message} - {exception.Message} - {exception.StackTrace}";

        _sentryHub.AddBreadcrumb(messageWithException, "log", level: breadcrumbLevel);
    }

    public const string ExceptionTagPrefix = "SentryTag.";

    /// <summary>
    /// Collects Data entries whose string key starts with ExceptionTagPrefix and whose value is a
    /// string, and strips the prefix: "SentryTag.Camera" = "X" yields ("Camera", "X"). It then
    /// recurses into inner exceptions, so tags from the whole exception tree are included.
    /// </summary>
    internal static IEnumerable<KeyValuePair<string, string>> GetExceptionTags(Exception exception)
    {
        if (exception is null) yield break;

        foreach (System.Collections.DictionaryEntry entry in exception.Data)
        {
            if (entry.Key is not string key) continue;
            if (!key.StartsWith(ExceptionTagPrefix, StringComparison.Ordinal)) continue;
            // A key that is exactly the prefix would give an empty tag name, so it is skipped.
            if (key.Length <= ExceptionTagPrefix.Length) continue;
            if (entry.Value is not string value) continue;
            yield return new KeyValuePair<string, string>(key.Substring(ExceptionTagPrefix.Length), value);
        }

        // For an AggregateException all InnerExceptions are walked rather than only
        // InnerException, which holds just the first of them.
        IEnumerable<Exception> inner = exception is AggregateException aggregate
                        ? aggregate.InnerExceptions
                        : exception.InnerException is null
                            ? Array.Empty<Exception>()
                            : [exception.InnerException];
        foreach (var child in inner)
        foreach (var pair in GetExceptionTags(child))
            yield return pair;
    }

    private void ConfigureTemporaryScope(Scope scope, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
    {
        var sentryLevel = logLevel switch
                          {
                              LogLevel.Debug   => SentryLevel.Debug,
                              LogLevel.Info    => SentryLevel.Info,
                              LogLevel.Warning => SentryLevel.Warning,
                              LogLevel.Error   => SentryLevel.Error,
                              LogLevel.Fatal   => SentryLevel.Fatal,
                              _                => throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null)
                          };

        var tags = new List<KeyValuePair<string, string>>();

        if (license != null)
        {
            tags.AddRange(GetLicenseInformation(license));
        }

        // The hub scope keeps tags between events, so the previous event's custom keys are removed
        // first; license tag keys are not tracked and are simply set again.
        foreach (var lastCustomTagKey in _lastCustomTagKeys)
        {
            scope.UnsetTag(lastCustomTagKey);
        }

        var customTagList = customTags.ToList();
        _lastCustomTagKeys = customTagList.Select(t => t.Key).ToList();
        tags.AddRange(customTagList);

        scope.Level = sentryLevel;
        // With a null license both fields are null, so the scope user carries no name or email.
        scope.User = new SentryUser { Username = license?.Owner, Email = license?.OwnerEmail };
        scope.SetTags(tags);
    }

    private static List<KeyValuePair<string, string>> GetLicenseInformation(MotionCatalystLicense license)
    {
        var licenseTags = new List<KeyValuePair<string, string>>
                          {
                              new("License.Branding", license.Branding.ToString()),
                              new("License.Type", license.Type.ToString())
                          };
        // Add-on values are formatted with the invariant culture so the tag text does not depend
        // on the machine's locale.
        licenseTags.Add(new KeyValuePair<string, string>("License.NumCameras", license.AddonFunctions.CameraSupport.ToString(CultureInfo.InvariantCulture)));
        licenseTags.Add(new KeyValuePair<string, string>("License.LaunchMonitor", license.AddonFunctions.LaunchMonitorSupport.ToString(CultureInfo.InvariantCulture)));
        licenseTags.Add(new KeyValuePair<string, string>("License.SensorPlate", license.AddonFunctions.MotionPlateSupport.ToString(CultureInfo.InvariantCulture)));

        if (license.Features != null)
        {
            // Feature tags get an "F." prefix, and the key is passed to Truncate with a length of
            // 32.
            var featureFlags = license.Features.Select(feature => new KeyValuePair<string, string>(("F." + feature.Name).Truncate(32, string.Empty), feature.Value));

            licenseTags.AddRange(featureFlags);
        }

        if (license.LicenseKey != null)
        {
            // Expiry dates are written in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) and are
            // added only when a license key exists.
            licenseTags.Add(new KeyValuePair<string, string>("License.LicenseExpires", license.LicenseExpires.ToString("s")));
            licenseTags.Add(new KeyValuePair<string, string>("License.UpdateExpires", license.UpdateExpires.ToString("s")));
        }

        return licenseTags;
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _sdkScope?.Dispose();
        }
        finally
        {
            // The flag is set in finally, so a failed scope disposal is not retried by a later
            // Dispose call.
            _isDisposed = true;
        }
    }
}
