using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

/// <summary>
/// Design sample with one key metric, max velocity 200 ms.
/// </summary>
public class DataBoxCOPVelocityDesignVM : BaseDataBoxGraphDesignVM, IDataBoxCOPVelocityVM
{
    public DataBoxCOPVelocityDesignVM()
    {
        MaxVelocityRelativeToImpact = new UnitValueDesignVM("200", "ms", 200, 200, "Max velocity", null, null, true);

        // The metric is wrapped as in the other data boxes, which pass the value twice.
        KeyMetrics = new ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM>(new ObservableCollection<UnitValuePercentageAbsoluteVM>
        {
            new UnitValuePercentageAbsoluteVM(MaxVelocityRelativeToImpact, MaxVelocityRelativeToImpact),
        });
    }
    public IUnitValueVM MaxVelocityRelativeToImpact { get; set; }
}
