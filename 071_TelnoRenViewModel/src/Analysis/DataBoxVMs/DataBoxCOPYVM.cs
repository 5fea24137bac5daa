/*
 * Connects one typed graph entry to the shared graph data-box base with no additions; HasHelp is
 * not overridden, so the base value applies.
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
/// View model for an individual data box with Y cop.
/// </summary>
internal sealed class DataBoxCOPYVM : BaseDataBoxGraphVM,
    IDataBoxCOPYVM
{
    /// <summary>
    /// The entry reference is cast to the base graph-entry interface, and the arguments are passed
    /// to the base in its own parameter order.
    /// </summary>
    public DataBoxCOPYVM(Ref<IAnalysisEntryGraphCoPY> analysisEntry,
        UnitValueVMFactory unitValueVMFactory, ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs, ISettingsModel settingsModel)
        : base(schedulers, settingsModel, layoutObs, unitValueVMFactory, analysisEntry.Cast<IAnalysisEntryGraphBase>())
    {
    }
}
