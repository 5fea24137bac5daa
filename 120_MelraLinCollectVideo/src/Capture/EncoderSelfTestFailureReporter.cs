using System.Globalization;
using MelraLin.Utils.Types;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Core.GPU;
using Sentry;

namespace MelraLin.Collect.Video.Capture;

/// <summary>
/// Reports a failing recording-encoder self-test to the error reporting channel.
/// Only the first failure of the session is reported.
/// </summary>
public static class EncoderSelfTestFailureReporter
{
    /// <summary>
    /// The tag and data value used when an identity is not known.
    /// </summary>
    private const string UnknownValue = "unknown";

    private static int _reported;

    /// <summary>
    /// Reports a failed encoder self-test once; later calls are ignored.
    /// </summary>
    /// <param name="profileName">The name of the failing encoder profile.</param>
    /// <param name="codecName">The name of the codec of the failing encoder.</param>
    /// <param name="adapter">The identity of the selected recording render adapter.</param>
    /// <param name="frameSize">The size of the frames of the attempted sessions.</param>
    /// <param name="exception">The failure of the first failed encode of the self-test.</param>
    /// <returns>True when the failure was reported, false when an earlier failure already was reported.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the exception is null.</exception>
    public static bool ReportFirstFailure(string profileName, string? codecName, AdapterIdentity? adapter, Size frameSize, Exception exception)
    {
        if (exception is null)
            throw new ArgumentNullException(nameof(exception));
        // Exchange makes exactly one caller win across threads; the flag is never reset, so at
        // most one failure is reported per process.
        if (Interlocked.Exchange(ref _reported, 1) != 0)
            return false;

        // Only codec names containing "nvenc", in any case, are classified as hardware encoders.
        var hardware = codecName?.Contains("nvenc", StringComparison.OrdinalIgnoreCase) == true;
        var failureReason = EncoderFailureClassifier.Classify(exception, hardware);
        // The session kind of the failed self-test sessions.
        var sessionKind = EncoderSessionKindMarker.FindEncoderSessionKind(exception);
        SentrySdk.AddBreadcrumb(
            $"Encoder self-test failed for '{codecName}', this encoder is offered no further this session",
            "video.encoder",
            data: BuildData(profileName, codecName, adapter, frameSize, sessionKind),
            level: BreadcrumbLevel.Error);
        SentrySdk.CaptureException(exception, scope =>
        {
            scope.SetTag("video.encoder_self_test", "failed");
            scope.SetTag("video.encoder_profile", profileName ?? UnknownValue);
            scope.SetTag("video.encoder_codec", codecName ?? UnknownValue);
            scope.SetTag("video.encoder_self_test.frame_size", FormatSize(frameSize));
            scope.SetTag("video.encoder_failure_reason", EncoderFailureClassifier.ToTagValue(failureReason));
            scope.SetTag("video.encoder_session", sessionKind?.ToTagValue() ?? UnknownValue);
            if (adapter.HasValue)
            {
                // The LUID is written as 16 hex digits with leading zeros, for example
                // 0x00000000000A1B2C.
                scope.SetTag("video.recording_adapter.luid", $"0x{adapter.Value.Luid:X16}");
                scope.SetTag("video.recording_adapter.vendor", adapter.Value.Vendor.ToString());
                scope.SetTag("video.recording_adapter.description", adapter.Value.Description.Trim());
                scope.SetTag("video.recording_adapter.driver", DriverVersionOf(adapter.Value));
            }
            else
            {
                // Events without an adapter get "default" tags instead of missing ones, so they
                // can still be filtered.
                scope.SetTag("video.recording_adapter.luid", "default");
                scope.SetTag("video.recording_adapter.vendor", "default");
                scope.SetTag("video.recording_adapter.description", "default");
                scope.SetTag("video.recording_adapter.driver", "default");
            }
        });
        return true;
    }

    private static Dictionary<string, string> BuildData(string profileName, string? codecName, AdapterIdentity? adapter, Size frameSize, EncoderSessionKind? sessionKind)
    {
        var data = new Dictionary<string, string>
        {
            ["video.encoder_profile"] = profileName ?? UnknownValue,
            ["video.encoder_codec"] = codecName ?? UnknownValue,
            ["video.encoder_self_test.frame_size"] = FormatSize(frameSize),
            ["video.encoder_session"] = sessionKind?.ToTagValue() ?? UnknownValue,
        };
        // The breadcrumb carries no adapter data when the adapter is unknown; the event tags mark
        // that case as "default".
        if (adapter.HasValue)
        {
            data["video.recording_adapter.description"] = adapter.Value.Description.Trim();
            data["video.recording_adapter.driver"] = DriverVersionOf(adapter.Value);
        }
        return data;
    }

    /// <summary>
    /// Invariant digits give a stable tag value, for example 1920x1080.
    /// </summary>
    private static string FormatSize(Size size) => size.Width.ToString(CultureInfo.InvariantCulture) + "x" + size.Height.ToString(CultureInfo.InvariantCulture);

    private static string DriverVersionOf(AdapterIdentity adapter) => adapter.UserModeDriverVersion?.ToString() ?? UnknownValue;
}
