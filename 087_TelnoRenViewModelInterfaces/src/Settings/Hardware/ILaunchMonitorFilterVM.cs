/*
 * Exposes carry, spin rate and smash factor filters as bindings, with one update method and one
 * reset method for each, a settable Active flag and disposal.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface ILaunchMonitorFilterVM : IDisposable
    {
        void UpdateCarryFilter();

        void UpdateSmashFactorFilter();

        void UpdateSpinRateFilter();

        void ResetCarryToDefault();

        void ResetSmashFactorToDefault();

        void ResetSpinRateToDefault();

        bool Active { get; set; }

        IFilterBindingVM Carry { get; }

        IFilterBindingVM SpinRate { get; }

        IFilterBindingVM SmashFactor { get ; }
    }
}
