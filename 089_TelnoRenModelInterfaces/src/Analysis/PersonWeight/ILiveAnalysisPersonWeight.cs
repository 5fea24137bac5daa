/*
 * A disposable source that streams the current person weight as UnitsNet Mass values.
 */
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.PersonWeight;

public interface ILiveAnalysisPersonWeight : IDisposable
{
    IObservable<Mass> CurrentPersonWeight { get; }
}
