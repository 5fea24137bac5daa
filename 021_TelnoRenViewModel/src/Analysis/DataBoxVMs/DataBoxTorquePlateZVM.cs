/*
 * A data box view model for the torque plate Z graph that adds nothing of its own and passes every
 * dependency straight to BaseDataBoxGraphVM. It is exposed through IDataBoxTorquePlateZVM.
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

internal sealed class DataBoxTorquePlateZVM : BaseDataBoxGraphVM, IDataBoxTorquePlateZVM {
    /// <summary>
    /// Cast turns the Z-specific entry reference into the IAnalysisEntryGraphBase reference the
    /// base class needs. The other arguments are forwarded by name.
    /// </summary>
    public DataBoxTorquePlateZVM(Ref<IAnalysisEntryGraphTorquePlateZ> analysisEntry,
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
}
