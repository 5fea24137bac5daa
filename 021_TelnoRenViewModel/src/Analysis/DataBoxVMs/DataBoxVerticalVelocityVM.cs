/*
 * A data box view model for the vertical velocity graph that hands all its dependencies to
 * BaseDataBoxGraphVM. Its only difference from the plain graph boxes is that it reports help as
 * available.
 */
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using SciChart.Charting.Model.ChartSeries;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Analysis.UnitValues;
using TelnoRen.ViewModel.Interfaces;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxVerticalVelocityVM : BaseDataBoxGraphVM, IDataBoxVerticalVelocityVM {
    /// <summary>
    /// The velocity entry reference is cast to the base graph-entry type so the shared base class
    /// can drive it.
    /// </summary>
    public DataBoxVerticalVelocityVM(Ref<IAnalysisEntryGraphVerticalVelocity> analysisEntry,
        UnitValueVMFactory unitValueVMFactory,
        ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs,
        ISettingsModel settingsModel)
     : base(
         schedulers: schedulers,
         settingsModel: settingsModel,
         layoutObs: layoutObs,
         unitValueVMFactory: unitValueVMFactory,
         analysisEntry: analysisEntry.Cast<IAnalysisEntryGraphBase>()
     ) { }

    /// <summary>
    /// The override returns true where the base class's value applies otherwise, so this box is
    /// marked as having help.
    /// </summary>
    public override bool HasHelp => true;
}
