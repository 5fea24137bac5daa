/*
 * A disposable timer that can be started and stopped and publishes its ticks as an observable of
 * Unit.
 */
using System;
using System.Reactive;

namespace TelnoRen.Utilities.Time
{
    public interface IPrecisionTimerObs : IDisposable
    {
        IObservable<Unit> TickObs { get; }

        bool IsRunning { get; }

        void Stop();

        void Start();
    }
}
