/*
 * Graph data box view model for IAnalysisEntryGraphAngMom entries that also exposes two key metric
 * values. Construction forwards everything to BaseDataBoxGraphVM after retyping the entry with
 * Cast. Max and MaxTiming then read entries 1 and 2 of the inherited KeyMetrics collection on each
 * access, falling back to empty value view models.
 */
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.OptionsSubViews;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.OptionsSubViews.AbstractTypes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.Standard;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces.Analysis.Plates.MultiPlate;
using TelnoRen.ViewModel.Interfaces.Filter;
using TelnoRen.ViewModel.Interfaces.ReplayVideoControl.GraphPointers;
using TelnoRen.ViewModel.Interfaces.ReplayVideoControl.GraphPointers.Dynamic;
using System;
using static TelnoRen.Utilities.DisposableExtensions;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxForwardAngularMomentumVM : BaseDataBoxGraphVM, IDataBoxForwardAngularMomentumVM
{
    public DataBoxForwardAngularMomentumVM(
        Ref<IAnalysisEntryGraphAngMom> analysisEntry,
        UnitValueVMFactory unitValueVMFactory,
        MelraLin.Utils.Rx.ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs,
        MotionCatalyst.Settings.ISettingsModel settingsModel) :
        base(
            schedulers,
            settingsModel,
            layoutObs,
            unitValueVMFactory,
            analysisEntry.Cast<IAnalysisEntryGraphBase>())
    { }

    public override bool HasHelp => true;

    /// <summary>
    /// GetOrDefault returns the pair at key 1, or else a pair of empty view models. Its Percentage
    /// is cast with as, which gives null if the stored value is not an angular momentum view model.
    /// The fallback pair is allocated on every read.
    /// </summary>
    public IUnitValueVM<AngularMomentumValue> Max =>
        KeyMetrics.GetOrDefault(1, new(new UnitValueEmptyVM<AngularMomentumValue>(), new UnitValueEmptyVM<AngularMomentumValue>())).Percentage as IUnitValueVM<AngularMomentumValue>;

    /// <summary>
    /// Same lookup at key 2, typed as a TimeSpan value view model.
    /// </summary>
    public IUnitValueVM<TimeSpan> MaxTiming =>
        KeyMetrics.GetOrDefault(2, new(new UnitValueEmptyVM<TimeSpan>(), new UnitValueEmptyVM<TimeSpan>())).Percentage as IUnitValueVM<TimeSpan>;
}
