/*
 * Turns a trigger delay in milliseconds into a non-negative TimeSpan, adding the device constant
 * from 3.s() for IF_LMNT_DEMOBALLS and from 0.s() for any other type.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Capture;

public static class ExtendCaptureBufferHelper
{
    public static TimeSpan CompensateForTriggerDelay(int delay, LaunchMonitorIdentifier launchMonitorIdentifier)
    {
        var triggerDelayTimelag = TimeSpan.FromMilliseconds(delay);
        // A null identifier makes Type null, which the discard arm also matches, so it takes
        // 0.s().
        var deviceConstTimelag = launchMonitorIdentifier?.Type switch
        {
            LaunchMonitorTypeEnum.IF_LMNT_DEMOBALLS => 3.s(),
            _ => 0.s()
        };
        // Math.Abs returns the magnitude of the summed seconds, so a negative total comes back as
        // positive.
        return TimeSpan.FromSeconds(Math.Abs(triggerDelayTimelag.TotalSeconds + deviceConstTimelag.TotalSeconds));
    }
}
