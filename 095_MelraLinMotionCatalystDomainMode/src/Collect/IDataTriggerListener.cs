/*
 * One callback, OnSampleTimeReached, which receives a sample time as a TimeSpan.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface IDataTriggerListener
    {
        void OnSampleTimeReached(TimeSpan time);
    }
}
