/*
 * Builds two strongly typed sample metrics, an angular momentum value and a timing, and lists both
 * in the inherited KeyMetrics. Each is wrapped with the same object passed twice.
 */
using System;
using System.Collections.ObjectModel;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class DataBoxForwardAngularMomentumDesignVM : BaseDataBoxGraphDesignVM, IDataBoxForwardAngularMomentumVM
{
    public DataBoxForwardAngularMomentumDesignVM()
    {
        // The generic UnitValueDesignVM carries a typed AngularMomentumValue alongside the text
        // and the double.
        Max = new UnitValueDesignVM<AngularMomentumValue>("2", "kg-m²/s", new AngularMomentumValue(2), 2.0, "Max") ;
        // FromMilliseconds accepts negative input, which yields a negative TimeSpan.
        MaxTiming = new UnitValueDesignVM<TimeSpan>("-50", "ms", TimeSpan.FromMilliseconds(-50), -50.0, "Timing of Max");

        KeyMetrics = new ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(new ObservableCollection<UnitValuePercentageAbsoluteVM>
        {
            new UnitValuePercentageAbsoluteVM(Max, Max),
            new UnitValuePercentageAbsoluteVM(MaxTiming, MaxTiming),
        });
    }

    public IUnitValueVM<AngularMomentumValue> Max { get; }
    public IUnitValueVM<TimeSpan> MaxTiming { get; }
}
