/*
 * Keeps a reference to the IHardwareSettingsVM that is the control's data context. It binds in the
 * constructor if a context is already set, and it rebinds on every DataContextChanged. Bind and
 * Unbind ensure that at most one view model is held at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls.Menu
{
    public partial class HardwareSettingsView : IBindUserControl<IHardwareSettingsVM>
    {
        IHardwareSettingsVM _vm;

        public HardwareSettingsView()
        {
            InitializeComponent();

            DataContextChanged += HandleDataContextChanged;

            var vm = DataContext as IHardwareSettingsVM;
            if (vm != null)
                Bind(vm);
        }

        /// <summary>
        /// The old view model is unbound before the new one is bound, because Bind throws while a
        /// view model is still held.
        /// </summary>
        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVm = e.OldValue as IHardwareSettingsVM;
            if (oldVm != null)
                Unbind(oldVm);

            var newVm = e.NewValue as IHardwareSettingsVM;
            if (newVm != null)
                Bind(newVm);
        }


        public void Bind(IHardwareSettingsVM newValue)
        {
            if (_vm != null)
                throw new ArgumentException("_vm is not null");

            _vm = newValue;
        }

        public void Unbind(IHardwareSettingsVM oldValue)
        {
            var vm = oldValue as IHardwareSettingsVM;
            // Passing the held view model clears it; while one is held, any other argument, null
            // included, throws. When nothing is held, any argument passes.
            if (_vm != null && _vm != vm)
                throw new ArgumentException("vm argument is not same as already bound vm");

            _vm = null;
        }
    }
}
