/*
 * Connects one typed graph entry to the shared graph data-box base and offers help; everything
 * else is inherited.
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
/// View model for an individual data box with X cop.
/// </summary>
internal sealed class DataBoxCOPXVM : BaseDataBoxGraphVM,
    IDataBoxCOPXVM
{
    /// <summary>
    /// The schedulers come before the value factory here, unlike the sibling graph boxes, so
    /// callers must match this order. The entry is cast to the base graph interface before being
    /// handed on.
    /// </summary>
    public DataBoxCOPXVM(Ref<IAnalysisEntryGraphCoPX> analysisEntry, ISchedulers schedulers,
        UnitValueVMFactory unitValueVMFactory, IObservable<DataBoxLayout> layoutObs,
        ISettingsModel settingsModel)
        : base(schedulers, settingsModel, layoutObs, unitValueVMFactory, analysisEntry.Cast<IAnalysisEntryGraphBase>())
    {
    }

    /// <summary>
    /// Overrides the base so this box offers help.
    /// </summary>
    public override bool HasHelp => true;
}
