/*
 * Streams person weight wrapped in Optional, so an absent weight can be emitted.
 */
using DynamicData.Kernel;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.PersonWeight;

public interface IPersonWeightAnalysis : IDisposable
{
    IObservable<Optional<Mass>> PersonWeight { get; }
}
