/*
 * Declares one launch monitor filter range. It has settable start and stop bounds, a selected
 * start and stop, a filter type, and a settable link back to its parent filter view model.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IFilterBindingVM
    {
        double RangeStart { get; set; }

        double RangeStop { get; set; }

        double RangeSelectedStart { get; set; }

        double RangeSelectedStop { get; set; }

        LaunchMonitorFilterType Type { get; set; }

        ILaunchMonitorFilterVM Parent { get; set; }
    }
}
