/*
 * Connects one typed graph entry to the shared graph data-box base and turns on help; it adds no
 * state or behaviour of its own.
 */
using System;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.Analysis.Entries.Forces;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;
/// <summary>
///     View model for an individual data box with X cop velocity.
/// </summary>
internal sealed class DataBoxCOPVelocityVM : BaseDataBoxGraphVM,
    IDataBoxCOPVelocityVM
{
    /// <summary>
    /// The typed entry reference is cast to the base graph-entry interface so the base can drive
    /// it. The base takes the schedulers, settings, layout stream and factory in its own order,
    /// which differs from this constructor's order.
    /// </summary>
    public DataBoxCOPVelocityVM(Ref<IAnalysisEntryGraphCoPVelocityX> analysisEntry, UnitValueVMFactory unitValueVMFactory,
        ISchedulers schedulers, IObservable<DataBoxLayout> layoutObs, ISettingsModel settingsModel)
        : base(schedulers, settingsModel, layoutObs, unitValueVMFactory, analysisEntry.Cast<IAnalysisEntryGraphBase>())
    {
    }

    /// <summary>
    /// Overrides the base so this box offers help.
    /// </summary>
    public override bool HasHelp => true;
}
