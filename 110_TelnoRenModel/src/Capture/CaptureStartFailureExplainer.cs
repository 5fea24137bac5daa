/*
 * Builds localized title and body text for a failed capture start. Each text is a key plus an
 * English fallback passed to Loc.Service.GetString. Describe adds a camera-in-use sentence when
 * the exception chain contains a device-open failure.
 */
using MelraLin.Video.Core;
using System;
using System.Linq;
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.Model.Capture;

/// <summary>Converts a capture-START failure into player-facing text. Pure — no UI. The exception overload adds a
/// camera-in-use sentence when a device failed to open.</summary>
public static class CaptureStartFailureExplainer
{
    /// <summary>
    /// Each map pairs a localization key with the English text returned when no translation is
    /// found.
    /// </summary>
    internal static (string Key, string English) TitleMap => ("Capture.StartBufferingFailed.Title", "Error");
    internal static (string Key, string English) BodyMap => (
        "Capture.StartBufferingFailed.Generic",
        "One or more capture devices could not be started. Check that they are connected and powered on, then try again. See the application log for technical details.");
    internal static (string Key, string English) CameraInUseMap => (
        "Capture.StartBufferingFailed.CameraInUse",
        "Another program, such as IDS Cockpit, may be using the camera. Close it and try again.");

    /// <summary>
    /// Walks the InnerException chain and recurses into every inner exception of an
    /// AggregateException. It returns true as soon as any VideoException flagged
    /// IsDeviceOpenFailure is found. A null exception returns false.
    /// </summary>
    internal static bool IsDeviceOpenFailure(Exception? exception)
    {
        for (var current = exception; current is not null; current = current.InnerException)
        {
            if (current is VideoException { IsDeviceOpenFailure: true })
            {
                return true;
            }

            if (current is AggregateException aggregate
                && aggregate.InnerExceptions.Any(IsDeviceOpenFailure))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Describe does not use this message; it is only reached through DescribePressurePadNoReply.
    /// </summary>
    internal static (string Key, string English) PressurePadNoReplyBodyMap => (
        "Capture.StartBufferingFailed.PressurePadNoReply",
        "The pressure pad did not respond when the app connected to it. Unplug the USB cable and plug it in again, or switch the pad off and on, then try again.");

    public static string Title { get { var (k, e) = TitleMap; return Loc.Service.GetString(k, e); } }

    public static string Describe() => Describe(null);

    /// <summary>
    /// The camera sentence is appended to the generic body after a single space. The parameterless
    /// overload always returns just the generic body.
    /// </summary>
    public static string Describe(Exception? exception)
    {
        var (k, e) = BodyMap;
        var body = Loc.Service.GetString(k, e);

        if (!IsDeviceOpenFailure(exception))
        {
            return body;
        }

        var (ck, ce) = CameraInUseMap;
        return body + " " + Loc.Service.GetString(ck, ce);
    }

    public static string DescribePressurePadNoReply()
    {
        var (k, e) = PressurePadNoReplyBodyMap;
        return Loc.Service.GetString(k, e);
    }
}
