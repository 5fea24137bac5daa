/*
 * A data box view model for the vertical force by pressure graph that forwards its dependencies to
 * BaseDataBoxGraphVM. Unlike its sibling boxes it is not sealed, so other classes may derive from
 * it.
 */
using MelraLin.Utils.Extensions.ReactiveUI;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using Prism.Commands;
using ReactiveUI;
using SciChart.Charting.Model.ChartSeries;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Analysis.UnitValues;
using TelnoRen.ViewModel.Interfaces;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal class DataBoxVerticalForceByPressureVM : BaseDataBoxGraphVM, IDataBoxVerticalForceByPressureVM {
    /// <summary>
    /// The pressure-based entry reference is cast to IAnalysisEntryGraphBase so the base class can
    /// treat it like any other graph entry. No extra state is set up here.
    /// </summary>
    public DataBoxVerticalForceByPressureVM(Ref<IAnalysisEntryGraphVerticalForceByPressure> analysisEntry,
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
