using System.Collections.Generic;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Capture;



/// <summary>
/// Translates a <see cref="CaptureBlockReason"/> (and the reasons carried by a
/// <see cref="HardwareCheckException"/>) into the shared-truth message shown on every capture
/// surface. Centralising the mapping here keeps the wording consistent across the Capture Card,
/// the toolbar, the sensor-plate orientation rule, and the start path.
/// </summary>
public static class CaptureBlockReasonExplainer
{
    /// <summary>
    /// English twin of the loc-db "Capture.Blocked.Title" string. Shared Models does not carry
    /// POCO-registered strings the way Xaml.Common does, so the link to the database row is the
    /// matching literal here.
    /// </summary>
    internal const string TitleEnglish =
        "Can't start capture yet";

    /// <summary>Same contract as <see cref="TitleEnglish"/> for "Capture.Blocked.CheckFailed".</summary>
    internal const string CheckFailedEnglish =
        "We could not verify your sensor plate setup. Check that your plates are connected, then try again.";

    /// <summary>
    /// Headline shown alongside the per-reason descriptions, so every capture-blocked message reads
    /// "Can't start capture yet. ...".
    /// </summary>
    public static string Title =>
        TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString(
            "Capture.Blocked.Title",
            TitleEnglish);

    /// <summary>
    /// The message used when capture is blocked for a reason that could not be specifically
    /// enumerated: the check could not run at all, or no reasons were carried with the failure.
    /// </summary>
    public static string CheckFailed =>
        TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString(
            "Capture.Blocked.CheckFailed",
            CheckFailedEnglish);

    /// <summary>
    /// The English localization key together with its English literal.
    /// </summary>
    internal static (string Key, string English) Map(CaptureBlockReason reason) => reason switch
    {
        CaptureBlockReason.NoDevicesDetected => (
            "Capture.Blocked.NoDevicesDetected",
            "No sensor plates were detected. Make sure your plates are connected and powered on, then try again."),

        CaptureBlockReason.AllDevicesOffline => (
            "Capture.Blocked.AllDevicesOffline",
            "Your sensor plates are set up but currently offline. Check that they are connected and powered on, then try again."),

        CaptureBlockReason.UnresolvedPositionAssignment => (
            "Capture.Blocked.UnresolvedPositionAssignment",
            "Your plate positions have not been assigned yet. Open Settings, then Hardware, and set which plate is Front and which is Back before capturing."),

        CaptureBlockReason.VersionMismatch => (
            "Capture.Blocked.VersionMismatch",
            "The connected plate model does not match your saved configuration. Open Settings, then Hardware, and update your sensor plate settings before capturing."),

        CaptureBlockReason.PartialStepOnDetection => (
            "Capture.Blocked.PartialStepOnDetection",
            "Step-on detection is still in progress. Step on the remaining plates so each position can be confirmed, then try again."),

        CaptureBlockReason.PlateNotCalibrated => (
                    "Tooltip.Analysis.Capture.PlateNotCalibrated",
                    "Capture is off because a sensor plate is not calibrated. Calibrate it in Settings > Sensor Plates."),
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "No capture-blocked explanation defined for this reason."),
    };

    /// <summary>The localized operator-facing explanation for a single <paramref name="reason"/>.</summary>
    public static string Describe(CaptureBlockReason reason)
    {
        // Falls back to the English literal when the key has no localized entry; reasons without a
        // mapping throw ArgumentOutOfRangeException from Map.
        var (key, english) = Map(reason);
        return TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString(key, english);
    }

    /// <summary>
    /// Builds the operator message for a set of reasons, deduplicating repeats and joining the
    /// per-reason explanations with a blank line between paragraphs.
    /// </summary>
    public static string DescribeAll(IEnumerable<CaptureBlockReason> reasons)
    {
        // Distinct keeps first-seen order, so repeats collapse without reordering; an empty input
        // returns the generic message rather than an empty string.
        var messages = reasons.Distinct().Select(Describe).ToList();
        return messages.Count == 0
            ? TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString("Capture.Blocked.Generic", "Your sensor plate setup needs attention before you can capture. Open Settings, then Hardware, to review it.")
            : string.Join("\n\n", messages);
    }
}
