/*
 * Builds two sample metrics and exposes them through the inherited KeyMetrics. Each is wrapped
 * with the same value object as both arguments.
 */
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class DataBoxForceYDesignVM: BaseDataBoxGraphDesignVM, IDataBoxForceYVM
{
    public DataBoxForceYDesignVM()
    {
        MaxToe = new UnitValueDesignVM("14", "%", 14.0, 14.0, "Max Toe", null, null,  true);
        MaxHeel = new UnitValueDesignVM("7", "%", 7.0, 7.0, "Max Heel", null, null,  true);

        // The same instances are also exposed through MaxToe and MaxHeel.
        KeyMetrics  = new ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(new ObservableCollection<UnitValuePercentageAbsoluteVM>
        {
            new UnitValuePercentageAbsoluteVM(MaxToe, MaxToe),
            new UnitValuePercentageAbsoluteVM(MaxHeel, MaxHeel),
        });
    }
    
    public IUnitValueVM MaxToe { get; }
    public IUnitValueVM MaxHeel { get; }
}
