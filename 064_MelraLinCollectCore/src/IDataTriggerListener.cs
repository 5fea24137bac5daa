/*
 * Notified with a time and device type when a sample time is reached.
 */
using System;

namespace MelraLin.Collect.Core
{
    public interface IDataTriggerListener
    {
        void OnSampleTimeReached(TimeSpan time, DeviceType deviceType);
    }
}
