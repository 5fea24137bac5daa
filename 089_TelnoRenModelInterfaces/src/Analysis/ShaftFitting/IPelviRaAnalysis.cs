/*
 * PelviRa shaft analysis that streams the shaft and suggested shaft as Optional values, plus a
 * busy flag. It also exposes an async GetAndSaveShaftFitting.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

namespace TelnoRen.Model.Interfaces.Analysis.ShaftFitting;

public interface IPelviRaAnalysis : IDisposable
{
    IObservable<Optional<PelviRaShaftDescription>> Shaft { get; }
    IObservable<Optional<PelviRaSuggestedShaft>> SuggestedShaft { get; }
    IObservable<bool> IsBusy { get; }

    Task GetAndSaveShaftFitting();
}
