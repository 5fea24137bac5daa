/*
 * Abstracts UI-thread dispatching: an access check, synchronous Invoke with or without a result,
 * queued BeginInvoke, and an async way to obtain a TaskScheduler.
 */
using System;
using System.Threading.Tasks;

namespace TelnoRen.ViewModel.Interfaces.Platform;

public interface IDispatcherService
{
    bool CheckAccess();

    void Invoke(Action action);
    T Invoke<T>(Func<T> func);
    void BeginInvoke(Action action);

    Task<TaskScheduler> ToTaskSchedulerAsync();
}
