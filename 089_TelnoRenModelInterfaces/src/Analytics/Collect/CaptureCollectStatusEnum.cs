/*
 * Names four outcome states of a capture collect, Completed being 0, each with a Description
 * attribute holding its display text.
 */
using MelraLin.Utils.Attributes;

namespace TelnoRen.Model.Interfaces.Analytics.Collect
{
    public enum CaptureCollectStatusEnum
    {
        [Description("Completed")]
        Completed,
        [Description("Timed Out")]
        TimedOut,
        [Description("Canceled")]
        Canceled,
        [Description("Failed")]
        Failed
    }
}
