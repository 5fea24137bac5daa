/*
 * Cause recorded for a station switch, numbered 0 to 2 in declaration order.
 */
namespace TelnoRen.Model.Interfaces.Station;

public enum StationSwitchReason
{
    Manual,
    Handedness,
    ForceDetection,
}
