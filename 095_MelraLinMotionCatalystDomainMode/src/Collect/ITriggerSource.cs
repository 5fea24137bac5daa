/*
 * Raises a Trigger event carrying a nullable time, which may be absent.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface ITriggerSource
    {
        public event Action<TimeSpan?> Trigger;
    }
}
