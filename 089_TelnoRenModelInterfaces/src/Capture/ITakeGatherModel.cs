/*
 * Gathers data from a take's sources with progress streams; GatherAsync yields the serialize model
 * for the next step, and Cancel ends the gather.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Capture;

public interface ITakeGatherModel : IDisposable
{
    ITakeCaptureStateModel CaptureStateModel { get; }

    IReadOnlyList<ITakeCaptureSourceEntry> DataSources { get; }

    IObservable<double> GatherProgress { get; }

    IObservable<TimeSpan> GatherProgressDurationRemaining { get; }

    IObservable<double> SerializeProgress { get; }

    ITakeCapturePlayer ReplayPlayer { get; }

    ITakeSaveModel SaveModel { get; }

    void Cancel();

    Task<ITakeSerializeModel> GatherAsync();
}
