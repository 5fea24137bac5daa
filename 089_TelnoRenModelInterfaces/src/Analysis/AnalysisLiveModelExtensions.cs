using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace TelnoRen.Model.Interfaces.Analysis;

public static class AnalysisLiveModelExtensions
{
    /// <summary>
    /// Raw force telemetry from the attached force plate, emitted only while
    /// <see cref="IAnalysisLiveModel.IsRunning"/> is true.
    /// </summary>
    public static IObservable<IReadOnlyList<ForceSample>> LiveForceData(this IAnalysisLiveModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // Switch drops the previous inner stream whenever IsRunning emits. A false value, or a
        // null ForceDataObs read at that moment, maps to Never, so output goes silent without
        // completing.
        return model.IsRunning
                    .Select(isRunning => isRunning ? (model.ForceDataObs ?? Observable.Never<IReadOnlyList<ForceSample>>())
                                                : Observable.Never<IReadOnlyList<ForceSample>>())
                    .Switch();
    }

    /// <summary>
    /// Fires once when the analysis is running AND force data is flowing.
    /// Consumers that want "editor session is ready" semantics (e.g. enabling
    /// Az/origin edit after a capture completes) subscribe here and handle the
    /// first emit.
    /// </summary>
    public static IObservable<Unit> WhenForceDataAvailable(this IAnalysisLiveModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // ForceDataObs is only checked when IsRunning emits, so a stream attached later is missed
        // until the next IsRunning value. Take(1) completes the sequence after the first match.
        return model.IsRunning
                    .Where(isRunning => isRunning && model.ForceDataObs != null)
                    .Take(1)
                    .Select(_ => Unit.Default);
    }
}
