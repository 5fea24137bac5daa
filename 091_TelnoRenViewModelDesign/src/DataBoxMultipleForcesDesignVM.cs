/*
 * Provides a force data box with three fixed key metrics: a right maximum of 45 %, a left maximum
 * of 25 % and a right-maximum timing of -50 ms. Each metric is stored in a get-only property and
 * then wrapped into KeyMetrics, so the properties and the collection refer to the same objects.
 */
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Design;
public class DataBoxMultipleForcesDesignVM : BaseDataBoxGraphDesignVM, IDataBoxForceXVM
{
    public DataBoxMultipleForcesDesignVM()
    {
        MaxAbsolute = new UnitValueDesignVM("45", "%", 45.00, 45.00, "Max Right");
        MaxPercentage = new UnitValueDesignVM("25", "%", 25.00, 25.00, "Max Left");
        // -0.05 and -50 describe one instant, in seconds and in milliseconds; the text shows the
        // millisecond form.
        MaxAbsoluteTiming = new UnitValueDesignVM("-50", "ms", -0.05, -50.00, "Max Right Timing");

        KeyMetrics = new ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(
            new ObservableCollection<UnitValuePercentageAbsoluteVM>()
            {
                new UnitValuePercentageAbsoluteVM(MaxAbsolute, MaxAbsolute),
                new UnitValuePercentageAbsoluteVM(MaxPercentage, MaxPercentage),
                new UnitValuePercentageAbsoluteVM(MaxAbsoluteTiming, MaxAbsoluteTiming)
            }
        );
    }

    public IUnitValueVM MaxAbsolute { get; }

    public IUnitValueVM MaxPercentage { get; }

    public IUnitValueVM MaxAbsoluteTiming { get; }
}
