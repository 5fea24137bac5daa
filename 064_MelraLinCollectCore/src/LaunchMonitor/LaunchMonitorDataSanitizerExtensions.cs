namespace MelraLin.Collect.Core.LaunchMonitor;

/// <summary>
/// The extension form of <see cref="LaunchMonitorDataSanitizer"/>, as the device clients call it
/// (value.Sanitize()): MaxValue and NaN are "no measurement" and give null.
/// </summary>
public static class LaunchMonitorDataSanitizerExtensions
{
    public static double? Sanitize(this float val) => LaunchMonitorDataSanitizer.Sanitize(val);

    public static double? Sanitize(this double val) => LaunchMonitorDataSanitizer.Sanitize(val);
}
