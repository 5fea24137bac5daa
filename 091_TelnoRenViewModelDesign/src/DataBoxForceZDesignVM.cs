/*
 * Builds three sample weight metrics and lists them, in order, as the inherited KeyMetrics. Each
 * metric is wrapped with the same object passed twice.
 */
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class DataBoxForceZDesignVM : BaseDataBoxGraphDesignVM, IDataBoxForceZVM
{
    public DataBoxForceZDesignVM()
    {
        MaxWeightPercentage = new UnitValueDesignVM("45", "%", 45.0, 45.0, "Max Weight", null, null, true);
        MinWeightPercentage = new UnitValueDesignVM("25", "%", 25.0, 25.0, "Min Weight", null, null, true);
        // Unlike the two percentage entries above, the timing entry passes two different numbers,
        // -0.05 and -50.0.
        MaxWeightTiming = new UnitValueDesignVM("-50", "ms", -0.05, -50.0, "Max W. Timing", null, null, true);

        // The same instances are also exposed through the three properties below.
        KeyMetrics = new ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(new ObservableCollection<UnitValuePercentageAbsoluteVM>
        {
            new UnitValuePercentageAbsoluteVM(MaxWeightPercentage, MaxWeightPercentage),
            new UnitValuePercentageAbsoluteVM(MinWeightPercentage, MinWeightPercentage),
            new UnitValuePercentageAbsoluteVM(MaxWeightTiming, MaxWeightTiming),
        });
    }

    public IUnitValueVM MaxWeightPercentage { get; }
    public IUnitValueVM MinWeightPercentage { get; }
    public IUnitValueVM MaxWeightTiming { get; }
}
