/*
 * Holds one centre-of-pressure trigger outcome; the one-argument constructor defaults every other
 * member, then sets only Success.
 */
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture.Trigger;

public readonly record struct CopTriggerResult(CopDistributionSample LastFrame, bool Success, double StandardDeviation,
    bool DecreasingTrend, double Max, double Min)
{
    public CopTriggerResult(bool success) : this(default, false, 0, false, 0, 0)
    {
        Success = success;
    }
}
