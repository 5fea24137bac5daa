/*
 * One capture job bundles a take's gather, serialize and state models; Start runs it on the given
 * scheduler, WaitTask yields the take and chosen action, and StateChanged reports job state.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Job;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakeCaptureJob : IDisposable
{
    ITakeGatherModel TakeGatherModel { get; }

    ITakeSerializeModel TakeSerializeModel { get; }

    Take CapturedTake { get; }

    ITakeCaptureStateModel TakeCaptureStateModel { get; }

    Task<(Take resultTake, ActionToPerformWithTake actionTaken)> WaitTask { get; }

    CancellationTokenSource CancellationTokenSource { get; }

    IProgress<double> Progress { get; }

    event Action<JobState>? StateChanged;

    Task<(Take, ActionToPerformWithTake)> Start(TaskScheduler taskScheduler);
}
