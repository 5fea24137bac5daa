/*
 * Reports log messages and exceptions to Sentry, with the SDK set up once in the constructor and
 * released by Dispose. SendMessage is the entry point: AllowSendEvent first applies a persisted
 * daily cap held by ReportingLimits and an in-memory cap per distinct exception, then one of three
 * private senders is chosen by which of message and exception are present. Each sender writes
 * level, user and tags into the shared SDK scope through SetLogLevelAndTags before capturing, so
 * the scope set just before a capture is what that event carries. AddBreadcrumb records context
 * without counting against either cap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using MelraLin.MotionCatalyst.DomainModel.ErrorReporting;
using MelraLin.Utils.Extensions;
using Sentry;
using Sentry.Protocol;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Core;

namespace TelnoRen.Services.Logging
{
    /// <summary>
    ///     Sentry for Error Reporting
    /// </summary>
    public class SentryErrorReporter : IErrorReporting, IDisposable
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Counts how many times each distinct exception and message combination has been let
        /// through, keyed by the ExceptionStruct built in AllowSendEvent.
        /// </summary>
        private readonly Dictionary<ExceptionStruct, int> _exceptionsDictionary = new Dictionary<ExceptionStruct, int>();

        private const int MAX_EVENTS_PER_DAY = 100;
        private const int MAX_EVENTS_PER_EXCEPTION = 5;

        /// <summary>
        /// Holds the day's sent-event count, read from and written to a settings file, so the daily
        /// cap carries over between runs.
        /// </summary>
        public readonly SentryErrorReporterLimit ReportingLimits = new SentryErrorReporterLimit();

        private readonly IDisposable _disposable;


        private bool _isDisposed;


        public SentryErrorReporter(bool isTest = false)
        {
            var environment = GetEnvironment(isTest);
            var o = new SentryOptions
            {
                Dsn = new Dsn("https://SENTRY_PUBLIC_KEY@sentry.io/SENTRY_PROJECT_ID"),
                Release = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                ServerName = Environment.MachineName,
                Environment = environment,
                MaxBreadcrumbs = MAX_EVENTS_PER_DAY,
                RequestBodyCompressionLevel = CompressionLevel.Fastest
            };
            // Drops the outer AggregateException when an event carries exactly two exceptions and
            // one of them is an AggregateException.
            o.AddEventProcessor(new NoAggregateExceptionSentryEventProcessor()); //keeps AggregatedExceptions out of Sentry
            
            _disposable = SentrySdk.Init(o);
        }

        public Dictionary<ExceptionStruct, int> ExceptionDictionary => _exceptionsDictionary;

        /// <summary>
        /// True once the stored count reaches 100, after which AllowSendEvent rejects every call
        /// until the count is reset.
        /// </summary>
        private bool ExceptionsLimitReached() => ReportingLimits.Limit >= MAX_EVENTS_PER_DAY;

        /// <summary>
        /// Worked example for one repeated exception: calls one to four return true with counts 1
        /// to 4; the fifth raises the count to 5, appends a Throttling=True tag through the ref
        /// parameter and returns true; the sixth and later return false.
        /// </summary>
        public bool AllowSendEvent(Exception exception, string message, ref IEnumerable<KeyValuePair<string, string>> customTags)
        {
            // Holding the lock across the cap check and the dictionary update keeps two concurrent
            // callers from both passing on the same count.
            lock (_syncRoot)
            {
                if (ExceptionsLimitReached())
                {
                    return false;
                }
               
                // The null-conditional accesses let a message-only call, with exception null,
                // still form a key, so repeated identical messages are capped the same way.
                var eStruct = new ExceptionStruct(exception?.ToString(), exception?.Message, exception?.StackTrace, message);
               
                if (!_exceptionsDictionary.ContainsKey(eStruct))
                {
                    _exceptionsDictionary.Add(eStruct, 1);
                    return true;
                }
                if (_exceptionsDictionary[eStruct] < MAX_EVENTS_PER_EXCEPTION)
                {
                    _exceptionsDictionary[eStruct]++;
                    if (_exceptionsDictionary[eStruct] >= MAX_EVENTS_PER_EXCEPTION)
                    {
                        // Marks the last permitted copy so it can be told apart in Sentry; the tag
                        // reaches the event only because customTags is passed by ref back into
                        // SendMessage.
                        customTags = customTags.Append(new KeyValuePair<string, string>("Throttling", "True"));
                    }
                    return true;
                }
                return false;
            }
        }

        public void SendMessage(string message, Exception exception, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
        {
            // The daily count is incremented only after a send below, so a rejected call adds
            // nothing toward the 100 limit.
            if (!AllowSendEvent(exception, message, ref customTags))
            {
                return;
            }
            // With both present, one event carries the exception with the message attached;
            // otherwise the exception or the message is sent alone. If both are empty, nothing is
            // sent and the daily count is unchanged.
            if (!message.IsNullOrEmpty() && exception != default(Exception))
            {
                SendEvent(message, exception, logLevel, customTags, license);
                ReportingLimits.IncrementExceptionLimit();
            }
            else if (exception != default(Exception))
            {
                SendException(exception, logLevel, customTags, license);
                ReportingLimits.IncrementExceptionLimit();
            }
            else if (!message.IsNullOrEmpty() )
            {
                SendMessage(message, logLevel, customTags, license);
                ReportingLimits.IncrementExceptionLimit();
            }
        }

        private void SendEvent(string message, Exception exception, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
        {
            SetLogLevelAndTags(logLevel, customTags, license); 

            // Building the event directly lets the message be set on the same event as the
            // exception.
            var e = new SentryEvent(exception)
            {
                Message = message
            };
            SentrySdk.CaptureEvent(e);
        }

        private void SendMessage(string message, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
        {
            SetLogLevelAndTags(logLevel, customTags, license);

            // Captured at Info level whatever logLevel is; the mapped level is still written to
            // the scope beforehand.
            SentrySdk.CaptureMessage(message, SentryLevel.Info);
        }

        private void SendException(Exception exception, LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
        {
            SetLogLevelAndTags(logLevel, customTags, license);

            SentrySdk.CaptureException(exception);
        }

        public void AddBreadcrumb(string message, Exception exception, LogLevel logLevel)
        {
            // Breadcrumb levels are shifted one step up from the log level, so Warn becomes Error
            // and Error becomes Critical; any other LogLevel value throws.
            var level = logLevel switch
            {
                LogLevel.Trace => BreadcrumbLevel.Debug,
                LogLevel.Debug => BreadcrumbLevel.Info,
                LogLevel.Info => BreadcrumbLevel.Warning,
                LogLevel.Warn => BreadcrumbLevel.Error,
                LogLevel.Error => BreadcrumbLevel.Critical,
                _ => throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null)
            };
            // With an exception, its message and stack trace are folded into the text as "message
            // - exception message - stack trace".
            var text = exception == default(Exception) ? message : $"{message} - {exception.Message} - {exception.StackTrace}";
            var category = "log";
            SentrySdk.AddBreadcrumb(text, category, null, null, level);
        }

        private void SetLogLevelAndTags(LogLevel logLevel, IEnumerable<KeyValuePair<string, string>> customTags, MotionCatalystLicense license)
        {
            // Same one-step-up mapping as for breadcrumbs, ending at Fatal for Error; any other
            // value throws before the scope is touched.
            SentryLevel level = logLevel switch
            {
                LogLevel.Trace => SentryLevel.Debug,
                LogLevel.Debug => SentryLevel.Info,
                LogLevel.Info => SentryLevel.Warning,
                LogLevel.Warn => SentryLevel.Error,
                LogLevel.Error => SentryLevel.Fatal,
                _ => throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null)
            };

            var tags = new List<KeyValuePair<string, string>>();
            tags.AddRange(GetLicenseInformation(license));
            // License tags are added first and the caller's custom tags after them.
            tags.AddRange(customTags);

            SentrySdk.ConfigureScope(scope =>
            {
                scope.Level = level; //sentry specific error level
                // license is dereferenced here and in GetLicenseInformation, so callers must pass
                // a non-null license.
                scope.User = new User
                {
                    Username = license.Owner
                };
                // The scope persists between captures, so a Throttling tag left by an earlier
                // throttled event is cleared first; it returns only when this call's customTags
                // carry it again.
                scope.UnsetTag("Throttling");
                scope.SetTags(tags);
            } );
        }

        private static IEnumerable<KeyValuePair<string, string>> GetLicenseInformation(MotionCatalystLicense license)
        {
            var licenseInformation = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("License.Branding", license.Branding.ToString()),
                    new KeyValuePair<string, string>("License.Type", license.Type.ToString())
                };

            licenseInformation.Add(new KeyValuePair<string, string>("License.NumCameras",
                license.AddonFunctions.CameraSupport.ToString(CultureInfo.InvariantCulture)));
            licenseInformation.Add(new KeyValuePair<string, string>("License.LaunchMonitor",
                license.AddonFunctions.LaunchMonitorSupport.ToString(CultureInfo.InvariantCulture)));
            licenseInformation.Add(new KeyValuePair<string, string>("License.SensorPlate",
                license.AddonFunctions.MotionPlateSupport.ToString(CultureInfo.InvariantCulture)));

            // Expiry tags are added only when a license key is present, written with the sortable
            // "s" pattern, yyyy-MM-ddTHH:mm:ss.
            if (license.LicenseKey != null)
            {
                licenseInformation.Add(new KeyValuePair<string, string>("License.LicenseExpires",
                    license.LicenseExpires.ToString("s")));
                licenseInformation.Add(new KeyValuePair<string, string>("License.UpdateExpires",
                    license.UpdateExpires.ToString("s")));
            }
            return licenseInformation;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _disposable?.Dispose();
            }
            finally
            {
                // Set in finally so that, even if the SDK's Dispose throws, a later Dispose call
                // returns at once.
                _isDisposed = true;
            }
        }

        private static string GetEnvironment(bool test)
        {
            string environment;
            var configuration = "Production";
            if (test)
            {
                // Test runs report as "NUnit - Production", keeping them apart from real
                // Production and Development events.
                environment = $"NUnit - {configuration}";
            }
            else
            {
                environment = ProductInformation.IsDevelopmentVersion ? "Development" : configuration;
            }

            return environment;
        }
    }
}
