/*
 * Contract for a disposable filter view model with carry, spin rate and smash factor bindings, an
 * Active flag, and update and reset-to-default methods for each filter.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILaunchMonitorFilterVM : IDisposable
    {
        /// <summary>
        /// Each Update method has a matching Reset method, and both act on the filter binding of
        /// the same name.
        /// </summary>
        void UpdateCarryFilter();
        void UpdateSmashFactorFilter();
        void UpdateSpinRateFilter();
        void ResetCarryToDefault();
        void ResetSmashFactorToDefault();
        void ResetSpinRateToDefault();

        bool Active { get; set; }
        IFilterBindingVM Carry { get; }
        IFilterBindingVM SpinRate { get; }
        IFilterBindingVM SmashFactor { get; }
    }
}
