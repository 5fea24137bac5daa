/*
 * Builds three sample force metrics and lists them, in order, as the inherited KeyMetrics. Each
 * metric is wrapped in a UnitValuePercentageAbsoluteVM that receives the same value object for
 * both arguments.
 */
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class DataBoxForceXDesignVM : BaseDataBoxGraphDesignVM, IDataBoxForceXVM
{
    public DataBoxForceXDesignVM()
    {
        MaxAbsolute = new UnitValueDesignVM("45", "%", 45.0, 45.0, "Max Right", null, null, true);
        MaxPercentage = new UnitValueDesignVM("25", "%", 25.0, 25.0, "Max Left", null, null, true);
        // Unlike the two entries above, the two numeric arguments differ here: -0.05 and -50.0.
        MaxAbsoluteTiming = new UnitValueDesignVM("-50", "ms", -0.05, -50.0, "Max Right Timing", null, null, true);

        // The order of the entries sets the display order of KeyMetrics.
        KeyMetrics = new ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(new ObservableCollection<UnitValuePercentageAbsoluteVM>
        {
            new UnitValuePercentageAbsoluteVM(MaxAbsolute, MaxAbsolute),
            new UnitValuePercentageAbsoluteVM(MaxPercentage, MaxPercentage),
            new UnitValuePercentageAbsoluteVM(MaxAbsoluteTiming, MaxAbsoluteTiming),
        });
    }

    public IUnitValueVM MaxAbsolute { get; }
    public IUnitValueVM MaxPercentage { get; }
    public IUnitValueVM MaxAbsoluteTiming { get; }
}
