using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.Utilities.Ref;
using System;
using System.Reactive.Linq;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
namespace TelnoRen.Model.Gui;

public sealed class AllAnalysisEntriesForViewPort : IAllAnalysisEntriesForViewPort
{
    public AllAnalysisEntriesForViewPort(
        ViewPort viewport,
        ISystemStateModel systemStateModel,
        IObservableList<Ref<IAnalysisEntry>> analysisEntriesPlayback,
        IObservableList<Ref<IAnalysisEntry>> analysisEntriesCapture,
        ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(systemStateModel);

        // Both filtered streams synchronize on this one lock, so their change sets reach the union
        // one at a time.
        var lockObject = new object();

        // Replay entries pass only while the system state is Playback (a single take open for replay).
        // ClearAndReplace re-evaluates the whole list on each state change, so every entry appears
        // or disappears at once.
        var source1Items = analysisEntriesPlayback.Connect()
            .Filter(systemStateModel.SystemStateObservable.ObserveOn(schedulers.Default).Select(e =>
                new Func<bool>(() => e == SystemStateEnum.Playback))
                .Select(v => new Func<Ref<IAnalysisEntry>, bool>(_ => v())), ListFilterPolicy.ClearAndReplace)
            .Synchronize(lockObject);

        // Capture entries join only the Playback viewport, and only while the system is
        // Capture. Other viewports get a single empty change set, so the union below gets
        // nothing from capture.
        // ViewPort has no Playback member: A, the main view port, is the playback one.
        var capturePlaybackOrNothing = viewport == ViewPort.A
            ? analysisEntriesCapture.Connect().Filter(systemStateModel.SystemStateObservable
                .ObserveOn(schedulers.Default).Select(e => { return new Func<bool>(() => { return e == SystemStateEnum.Capture; }); })
                .Select(v => new Func<Ref<IAnalysisEntry>, bool>(_ => v())), ListFilterPolicy.ClearAndReplace).Synchronize(lockObject)
            : Observable.Return(DynamicData.ChangeSet<Ref<IAnalysisEntry>>.Empty);

        // The union of both sources. In any one state at most one source passes its filter.
        AllEntries = capturePlaybackOrNothing.Or(source1Items).AsObservableList();
    }
    
    public IObservableList<Ref<IAnalysisEntry>> AllEntries { get; }
}
