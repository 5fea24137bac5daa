using System.ComponentModel;

namespace TelnoRen.Model.Interfaces.Analytics.Collect;

/// <summary>
/// Outcome of a collected operation; the Description text is the readable label.
/// </summary>
public enum CollectStatusEnum
{
    [Description("Completed")] Completed,
    [Description("Timed Out")] TimedOut,
    [Description("Canceled")] Canceled,
    [Description("Failed")] Failed,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Timeout = TimedOut,
    Cancelled = Canceled,
    // 110 Analytics/CollectAnalyticsFactory.
    [Description("Completed")] Success = Completed,
}
