/*
 * Source of a trigger event that passes a time span to its handlers.
 */
using System;

namespace MelraLin.Collect.Core
{
    public interface ITriggerSource
    {
        event Action<TimeSpan> Trigger;
    }
}
