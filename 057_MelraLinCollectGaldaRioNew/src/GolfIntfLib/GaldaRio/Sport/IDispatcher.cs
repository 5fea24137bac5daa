using System;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    /// <summary>
    /// Runs the handlers of the SDK events. The managers hand every event to it together with its
    /// arguments, so the host decides on which thread subscribers run.
    /// </summary>
    public interface IDispatcher
    {
        void Invoke(Delegate method, params object[] args);
    }
}
