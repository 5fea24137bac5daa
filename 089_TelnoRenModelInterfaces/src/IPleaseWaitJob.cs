/*
 * Declares a reactive, loggable, cancellable wait job with a name, description, progress and task
 * status. The generic form hides Task with a typed Task<TResult>.
 */
using ReactiveUI;
using Splat;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface IPleaseWaitJob : IReactiveObject, IEnableLogger, IDisposable
{
    bool CanCancel { get; }
    string Description { get; }
    string JobName { get; }
    Task Task { get; }
    bool IsIndeterminate { get; }
    PleaseWaitProgress Progress { get; }
    TaskStatus TaskStatus { get; }
    void Cancel();
}

public interface IPleaseWaitJob<TResult> : IPleaseWaitJob
{
    new Task<TResult> Task { get; }
}
