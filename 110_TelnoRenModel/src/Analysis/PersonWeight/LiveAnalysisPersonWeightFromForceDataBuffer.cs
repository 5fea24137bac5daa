/*
 * Exposes the live weight on a force plate as a shared observable built from force-plate buffer
 * DataReceived events. The single-buffer constructor maps each batch through
 * PersonWeightHelper.GetPersonWeight. The multi-buffer constructor combines the buffers and sums
 * their weights in kilograms. Publish().RefCount() lets all subscribers share one event hookup,
 * which is attached for the first subscriber and removed when the last one unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToMass;

namespace TelnoRen.Model.Analysis.PersonWeight;

public sealed class LiveAnalysisPersonWeightFromForceDataBuffer : ILiveAnalysisPersonWeight, IDisposable
{
    private bool _isDisposed;

    public LiveAnalysisPersonWeightFromForceDataBuffer(IForcePlateDataBuffer forcePlateDataBuffer)
    {
        var singleObs = Observable.FromEvent<IReadOnlyList<ForceSample>>(f => forcePlateDataBuffer.DataReceived += f, f => forcePlateDataBuffer.DataReceived -= f).Select(PersonWeightHelper.GetPersonWeight);
        CurrentPersonWeight = singleObs.Publish().RefCount();
    }

    public LiveAnalysisPersonWeightFromForceDataBuffer(IReadOnlyCollection<IForcePlateDataBuffer> forcePlateDataBuffers)
    {
        var allObs = forcePlateDataBuffers.Select(v => Observable.FromEvent<IReadOnlyList<ForceSample>>(f => v.DataReceived += f, f => v.DataReceived -= f));
        // CombineLatest emits only after every buffer has raised at least one event. After that,
        // each new batch from any buffer is re-summed with the latest batches of the others, for
        // example 40 kg + 32.5 kg = 72.5 kg.
        var newObs = Observable.CombineLatest(allObs, l =>
                {
                    var totalPersonWeight = 0.0;
                    for (var i = 0; i < l.Count; i++)
                    {
                        totalPersonWeight += TelnoRen.Model.DataComputation.PersonWeightHelper.GetPersonWeight(l[i]).Kilograms;
                    }

                    return totalPersonWeight.Kilograms();
                }
            )
            ;
        CurrentPersonWeight = newObs.Publish().RefCount();
    }

    public IObservable<Mass> CurrentPersonWeight { get; }

    /// <summary>
    /// There are no owned resources here; event handlers are detached through RefCount when
    /// subscribers leave. Only the flag is set.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
