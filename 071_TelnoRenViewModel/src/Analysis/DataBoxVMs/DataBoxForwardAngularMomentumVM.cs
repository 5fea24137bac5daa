/*
 * A graph data box for an angular momentum entry that also exposes two headline values taken from
 * the base's key metrics collection. Max reads the Percentage of the item at index 1, and
 * MaxTiming reads the one at index 2. GetOrDefault is given a placeholder pair of empty values for
 * when no item is found. A handler on the collection raises change notification for both, so
 * bindings read them again.
 */
using System;
using System.Collections.Specialized;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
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
internal sealed class DataBoxForwardAngularMomentumVM : BaseDataBoxGraphVM,
    IDataBoxForwardAngularMomentumVM
{
    public DataBoxForwardAngularMomentumVM(
        Ref<IAnalysisEntryGraphAngMom> analysisEntry,
        UnitValueVMFactory unitValueVMFactory, ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs, ISettingsModel settingsModel)
        : base(schedulers, settingsModel, layoutObs, unitValueVMFactory, analysisEntry.Cast<IAnalysisEntryGraphBase>())
    {
        // Max and MaxTiming are read from the key metrics, so a new set of key metrics changes them.
        ((INotifyCollectionChanged)KeyMetrics).CollectionChanged += (_, _) =>
        {
            // Both are raised on any collection change, including a reset, because the getters
            // read the collection afresh each time and cache nothing.
            this.RaisePropertyChanged(nameof(Max));
            this.RaisePropertyChanged(nameof(MaxTiming));
        };
    }

    public override bool HasHelp => true;

    /// <summary>
    /// Indexes are zero-based, so this is the second key metric. The 'as' cast makes Max null,
    /// rather than throwing, when that item's Percentage holds another value type.
    /// </summary>
    public IUnitValueVM<TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum.AngularMomentumValue> Max =>
        KeyMetrics
            .GetOrDefault(1, new UnitValuePercentageAbsoluteVM(new UnitValueEmptyVM<TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum.AngularMomentumValue>(string.Empty), new UnitValueEmptyVM<TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum.AngularMomentumValue>(string.Empty)))
            .Percentage as IUnitValueVM<TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum.AngularMomentumValue>;
    /// <summary>
    /// Reads the third key metric. The placeholder is built from empty TimeSpan values, so the cast
    /// succeeds when the fallback is used.
    /// </summary>
    public IUnitValueVM<TimeSpan> MaxTiming =>
        KeyMetrics
            .GetOrDefault(2,
                new UnitValuePercentageAbsoluteVM(new UnitValueEmptyVM<TimeSpan>(string.Empty),
                    new UnitValueEmptyVM<TimeSpan>(string.Empty)))
            .Percentage as IUnitValueVM<TimeSpan>;
}
