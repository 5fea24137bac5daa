/*
 * Pairs a launch monitor filter type with a numeric interval given by a start and a stop value.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library.Filters
{
    public struct LaunchMonitorFilter
    {
        public LaunchMonitorFilterType FilterType;
        public double IntervalStart;
        public double IntervalStop;
    }
}
