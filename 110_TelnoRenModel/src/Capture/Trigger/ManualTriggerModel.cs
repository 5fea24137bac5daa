/*
 * Raises the Trigger event on demand with a null time, so subscribers receive no sample timestamp.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using System;

namespace TelnoRen.Model.Capture.Trigger
{
    public class ManualTriggerModel : ITriggerSource
    {
        public event Action<TimeSpan?> Trigger;

        public void Execute()
        {
            Trigger?.Invoke(null);
        }
    }
}
