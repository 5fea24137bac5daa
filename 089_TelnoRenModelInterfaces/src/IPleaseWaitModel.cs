/*
 * Holds wait jobs in an observable list and wraps actions or tasks into jobs.
 */
using System;
using DynamicData;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface IPleaseWaitModel : IDisposable
{
    IObservableList<IPleaseWaitJob> Jobs { get; }
    void Add<TResult>(IPleaseWaitJob<TResult> job);
    IPleaseWaitJob Add(
        string jobName,
        string description,
        Action action,
        Progress<double> progress,
        CancellationTokenSource cts = null);

    /// <summary>
    /// Returns the job typed by TResult, so the caller can still reach the task's result.
    /// </summary>
    IPleaseWaitJob<TResult> Add<TResult>(
        string jobName,
        string description,
        Task<TResult> task,
        Progress<double> progress,
        CancellationTokenSource? cts = null);

    /// <summary>
    /// The untyped Task and Action overloads return the base job type instead.
    /// </summary>
    IPleaseWaitJob Add(
        string jobName,
        string description,
        Task task,
        Progress<double> progress,
        CancellationTokenSource? cts = null);

    void Remove(IPleaseWaitJob job);
}
