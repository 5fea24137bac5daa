/*
 * Immutable holder that pairs a data trigger listener with its device type and trigger time,
 * storing the three values exactly as given.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core;

public sealed class DataTriggerListenerInfo
{
    public readonly DeviceType DeviceType;
    public readonly IDataTriggerListener Listener;
    public readonly TimeSpan TriggerTime;

    public DataTriggerListenerInfo(
        IDataTriggerListener listener,
        DeviceType deviceType,
        TimeSpan triggerTime)
    {
        DeviceType = deviceType;
        Listener = listener;
        TriggerTime = triggerTime;
    }
}
