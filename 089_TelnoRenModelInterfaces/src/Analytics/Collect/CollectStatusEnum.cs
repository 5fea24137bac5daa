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
}
