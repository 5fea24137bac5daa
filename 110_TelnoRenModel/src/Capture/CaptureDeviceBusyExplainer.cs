namespace TelnoRen.Model.Capture;

// One place that owns the "this sensor is already busy" and "this sensor is
// still calibrating" wording shown when a capture cannot start.
public static class CaptureDeviceBusyExplainer
{
    /// <summary>
    /// The key is what translations are looked up by, so renaming it loses every existing
    /// translation even though the English default still shows.
    /// </summary>
    internal const string TitleKey = "Capture.DeviceBusy.Title";
    internal const string TitleEnglish = "Sensor already in use";

    internal const string ExplanationKey = "Capture.DeviceBusy.Explanation";
    /// <summary>
    /// Keep exactly one placeholder, {0}; Describe and English both pass a single device name into
    /// it.
    /// </summary>
    internal const string ExplanationEnglish =
        "The sensor {0} is already being used somewhere else in the app. Close the window or stop the step that is using it, then start the capture again.";

    /// <summary>
    /// Parsed once when the type initializes, so a malformed brace in the English text makes every
    /// member of this class throw, not just English.
    /// </summary>
    private static readonly System.Text.CompositeFormat ExplanationEnglishFormat =
        System.Text.CompositeFormat.Parse(ExplanationEnglish);

    /// <summary>
    /// A property rather than a cached field, so each read asks the localization service again.
    /// </summary>
    public static string Title =>
        TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString(TitleKey, TitleEnglish);

    // "The sensor <deviceName> is already being used somewhere else in the app..."
    public static string Describe(string deviceName) =>
        TelnoRen.Model.Interfaces.Platform.Loc.Service.GetFormattedStringOrDefault(
            ExplanationKey, ExplanationEnglish, deviceName);

    internal const string StillCalibratingTitleKey = "Capture.DeviceStillCalibrating.Title";
    internal const string StillCalibratingTitleEnglish = "Sensor still calibrating";

    internal const string StillCalibratingExplanationKey = "Capture.DeviceStillCalibrating.Explanation";
    /// <summary>
    /// Same single {0} rule as the busy explanation; its parsed form below fails type
    /// initialization too.
    /// </summary>
    internal const string StillCalibratingExplanationEnglish =
        "The sensor {0} is still calibrating. Make sure nothing is on it, wait until the calibration finishes, then start the capture again.";

    private static readonly System.Text.CompositeFormat StillCalibratingExplanationEnglishFormat =
        System.Text.CompositeFormat.Parse(StillCalibratingExplanationEnglish);

    public static string StillCalibratingTitle =>
        TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString(
            StillCalibratingTitleKey, StillCalibratingTitleEnglish);

    // Same sensor, different cause. Worded so the operator knows what to
    // actually do, not just that it failed.
    public static string DescribeStillCalibrating(string deviceName) =>
        TelnoRen.Model.Interfaces.Platform.Loc.Service.GetFormattedStringOrDefault(
            StillCalibratingExplanationKey, StillCalibratingExplanationEnglish, deviceName);

    // The English fallback text, formatted without a localization provider,
    // using the current culture.
    internal static string English(string deviceName) =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture,
            ExplanationEnglishFormat, deviceName);

    /// <summary>
    /// Must stay in step with DescribeStillCalibrating, since both start from the same English
    /// text.
    /// </summary>
    internal static string EnglishStillCalibrating(string deviceName) =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture,
            StillCalibratingExplanationEnglishFormat, deviceName);
}
