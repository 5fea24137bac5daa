/*
 * Declares two sealed graph data box view models that add no behaviour of their own to
 * BaseDataBoxGraphVM. Each one accepts a Ref typed to its specific analysis entry interface, so
 * only that entry kind can be injected. It then casts the Ref to IAnalysisEntryGraphBase and
 * forwards it to the base constructor.
 */
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using System;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxTorquePersonZVM : BaseDataBoxGraphVM, IDataBoxTorquePersonZVM
{
    /// <summary>
    /// Parameters arrive in a different order from the base constructor's, so the base call
    /// reorders them: schedulers, settings, layout, factory, then the entry.
    /// </summary>
    public DataBoxTorquePersonZVM(
        Ref<IAnalysisEntryGraphTorquePersonZ> analysisEntry,
        UnitValueVMFactory unitValueVMFactory,
        ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs,
        ISettingsModel settingsModel) : base(schedulers, settingsModel, layoutObs, unitValueVMFactory,
        analysisEntry.Cast<IAnalysisEntryGraphBase>())
    {
    }
}

/// <summary>
/// Same shape as the person Z box, but typed to the plate X torque entry.
/// </summary>
internal sealed class DataBoxTorquePlateXVM : BaseDataBoxGraphVM, IDataBoxTorquePlateXVM
{
    public DataBoxTorquePlateXVM(
        Ref<IAnalysisEntryGraphTorquePlateX> analysisEntry,
        UnitValueVMFactory unitValueVMFactory,
        ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs,
        ISettingsModel settingsModel) : base(schedulers, settingsModel, layoutObs, unitValueVMFactory,
        analysisEntry.Cast<IAnalysisEntryGraphBase>())
    {
    }
}
