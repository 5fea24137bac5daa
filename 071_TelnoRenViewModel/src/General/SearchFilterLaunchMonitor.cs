/*
 * Keeps takes whose launch monitor value for the chosen type (carry distance, smash factor or spin
 * rate) lies inside a start-stop interval, with a small tolerance. Equality requires the same type
 * and both bounds within 0.001 of each other.
 */
using System;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Analysis.UnitValue;

namespace TelnoRen.ViewModel.General
{
    public sealed class SearchFilterLaunchMonitor : ISearchFilter
    {
        /// <summary>
        /// Absolute tolerance used only by Equals when it compares interval bounds.
        /// </summary>
        private const double Epsilon = 0.001;
        private readonly UnitValueVMFactory _unitValueVMFactory;
        public readonly double IntervalStart;
        public readonly double IntervalStop;
        public readonly LaunchMonitorFilterType Type;

        public SearchFilterLaunchMonitor(UnitValueVMFactory unitValueVMFactory, LaunchMonitorFilterType type,
            double intervalStart, double intervalStop)
        {
            _unitValueVMFactory = unitValueVMFactory;
            IntervalStart = intervalStart;
            IntervalStop = intervalStop;
            Type = type;
        }

        public bool Equals(ISearchFilter? other)
        {
            if (other is not SearchFilterLaunchMonitor o)
            {
                return false;
            }

            return Type == o.Type && Math.Abs(IntervalStart - o.IntervalStart) < Epsilon &&
                   Math.Abs(IntervalStop - o.IntervalStop) < Epsilon;
        }

        public bool FilterVM(IExplorerTakeVM vm)
        {
            switch (Type)
            {
                case LaunchMonitorFilterType.Distance:
                {
                    // for better UI and less code duplication - we compare with units
                    var carryUnitValue =
                        _unitValueVMFactory.Length.GetLaunchMonitorDistanceUnitValue(vm.ValuesForFiltering.Carry, title: "");
                    // Carry is converted through the unit factory and compared as ValueInUnit, so
                    // the interval bounds must be in that same unit.
                    return IsBetween(IntervalStart, IntervalStop,
                        carryUnitValue.ValueInUnit);
                }
                case LaunchMonitorFilterType.SmashFactor:
                {
                    var value = vm.ValuesForFiltering.SmashFactor;
                    // A take with no smash factor never matches.
                    return value != null && IsBetween(IntervalStart, IntervalStop, value.Value);
                }
                case LaunchMonitorFilterType.SpinRate:
                {
                    var spin = vm.ValuesForFiltering.SpinRate;
                    // Spin is compared in revolutions per minute; a take with no spin rate never
                    // matches.
                    return spin != null && IsBetween(IntervalStart, IntervalStop, spin.Value.RevolutionsPerMinute);
                }
            }

            // Reached only for a Type outside the three handled values.
            throw new ArgumentOutOfRangeException("launchMonitorFilterType");
        }

        /// <summary>
        /// A new GUID is appended on every read, so the id differs between filters and between
        /// reads of the same filter.
        /// </summary>
        public string FilterGroupId => "launch monitor parameter " + Guid.NewGuid().ToString();

        private static bool IsBetween(double start, double stop, double value)
        {
            // Widens both bounds by 1% of the value: with start 100, stop 150 and value 151,
            // epsilon is 1.51 and the upper bound becomes 151.51, so the value matches.
            var epsilon = value / 100D;
            return value >= start - epsilon && value <= stop + epsilon;
        }
    }
}
