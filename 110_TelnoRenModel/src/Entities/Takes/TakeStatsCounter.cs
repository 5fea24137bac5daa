/*
 * Five take usage counters; Opened is zero and the default.
 */
namespace TelnoRen.Model.Entities.Takes
{
    public enum TakeStatsCounter
    {
        Opened,
        PlayedBack,
        Shared,
        Exported,
        Uploaded
    }
}
