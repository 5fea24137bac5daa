/*
 * Connects the typed force graph entry to the shared graph data-box base; help, layout and key
 * metrics all come from the base.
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
/// ViewModel for the Y Force Graph.
/// </summary>
internal sealed class DataBoxForceYVM : BaseDataBoxGraphVM,
    IDataBoxForceYVM
{
    /// <summary>
    /// The entry reference is cast to the base graph-entry interface, and the other arguments are
    /// passed to the base in its own parameter order.
    /// </summary>
    public DataBoxForceYVM(Ref<IAnalysisEntryGraphForceY> analysisEntry, UnitValueVMFactory unitValueVMFactory,
        ISchedulers schedulers, IObservable<DataBoxLayout> layoutObs, ISettingsModel settingsModel)
        : base(schedulers, settingsModel, layoutObs, unitValueVMFactory, analysisEntry.Cast<IAnalysisEntryGraphBase>())
    {
    }
}
