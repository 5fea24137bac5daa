using System;

namespace MelraLin.TimeLine
{
    /// <summary>
    /// A timer that raises Tick at its interval between Start and Stop; the time-line player
    /// advances its clock on each tick.
    /// </summary>
    public interface IPrecisionTimer : IDisposable
    {
        event Action Tick;

        void Start();

        void Stop();
    }
}
