/*
 * Live stance details view model. It wires the live pressure-and-stance analysis entry into the
 * base class, feeding it the centre of pressure distribution stream and a current phase stance
 * stream. Both streams are taken from analysisEntry.Value once, during construction.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class StanceDetailsLiveVM : StanceDetailsBaseVM
{
    private bool _isDisposed;

    private readonly Ref<IAnalysisEntryPressureAndStanceLive> _analysisEntry;

    /// <summary>
    /// The phase stance stream emits only after the CoP view, the phase stance results and the
    /// display mode setting have each produced a value, and then again whenever any of them
    /// changes.
    /// </summary>
    public StanceDetailsLiveVM(
            Ref<IAnalysisEntryPressureAndStanceLive> analysisEntry,
        UnitValueVMFactory unitValueVMFactory,
        IObservable<Angle> viewRotation,
        GuiSettings guiSettings,
        ISchedulers schedulers
        )
        : base(
            unitValueVMFactory,
            GetCopDistributionObs(analysisEntry.Value),
            analysisEntry.Value.CoPView
                .CombineLatest(
                    analysisEntry.Value.CurrentPhaseStance,
                    guiSettings.GetReactiveProperty(v => v.PressureAndStanceStanceDetailsDisplayMode),
                    (copView, phaseStanceResults, stanceDetailsDisplayMode) =>
                        PhaseStanceVM.GetCurrentPhaseStanceLive(
                            copView,
                            stanceDetailsDisplayMode,
                            phaseStanceResults)),
            viewRotation,
            guiSettings,
            schedulers
            )
    {
        _analysisEntry = analysisEntry;
    }

    /// <summary>
    /// Emits the last distribution sample when a CoP view exists and a person is standing on top;
    /// otherwise it emits None, so the base gets no distribution while no one stands on top.
    /// </summary>
    private static IObservable<Optional<Model.Interfaces.CopDistributionSample>> GetCopDistributionObs(
        IAnalysisEntryPressureAndStanceBase analysis)
    {
        return analysis.CoPView
            .Select(copView => (copView.HasValue && copView.Value.IsPersonStandingOnTop 
                ? copView.Value.Distribution.Values.LastOrDefault() 
                : Optional<Model.Interfaces.CopDistributionSample>.None));
    }
}
