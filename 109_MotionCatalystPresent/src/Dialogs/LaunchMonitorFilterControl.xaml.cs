/*
 * User control that links a range slider to one filter view model and reports slider actions to
 * that view model's parent. It binds when the data context changes, unbinding the old view model
 * first, and Bind copies the full and selected ranges into the slider once. Finishing a drag asks
 * the parent to update the filter matching the view model's Type, and a double click asks it to
 * reset that filter to its default.
 */
using System;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MotionCatalyst.Present.Dialogs
{
    /// <summary>
    /// Interaction logic for LaunchMonitorFilterControl.xaml
    /// </summary>
    public sealed partial class LaunchMonitorFilterControl : IBindUserControl<IFilterBindingVM>
    {
        private IFilterBindingVM _vm;

        public LaunchMonitorFilterControl()
        {
            InitializeComponent();

            DataContextChanged += HandleDataContextChanged;

            // Handles a data context already present at this point, because the handler above only
            // sees changes made after it is attached.
            if (DataContext is IFilterBindingVM vm)
                Bind(vm);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // try unbinding
            IFilterBindingVM oldVM = e.OldValue as IFilterBindingVM;
            // Unbinding must come first, because Bind throws while another view model is still
            // held.
            if (oldVM is not null)
                Unbind(oldVM);

            // try binding
            IFilterBindingVM newVM = e.NewValue as IFilterBindingVM;
            if (newVM is not null)
                Bind(newVM);
        }

        public void Bind(IFilterBindingVM newValue)
        {
            // Only one view model may be bound at a time, so callers must call Unbind before
            // binding a new one.
            if (_vm is not null)
                throw new ArgumentException("_vm is not null");

            _vm = newValue;

            if (_vm is not null)
            {
                // The values are copied once; nothing here updates the slider if the view model's
                // ranges change later.
                RangeSlider.RangeStart = _vm.RangeStart;
                RangeSlider.RangeStop = _vm.RangeStop;
                RangeSlider.RangeStartSelected = _vm.RangeSelectedStart;
                RangeSlider.RangeStopSelected = _vm.RangeSelectedStop;
            }
        }

        public void Unbind(IFilterBindingVM oldValue)
        {
            IFilterBindingVM newValue = oldValue;
            // When nothing is bound, any argument is accepted; otherwise it must be the bound
            // instance.
            if (_vm is not null && _vm != newValue)
                throw new ArgumentException("vm argument is not same as already bound vm");

            _vm = null;
        }

        // ReSharper disable once InconsistentNaming
        private void RangeSliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_vm is null)
                return;

            // Types other than the three listed make no call.
            switch (_vm.Type)
            {
                case LaunchMonitorFilterType.Carry:
                    _vm.Parent.UpdateCarryFilter();
                    break;
                case LaunchMonitorFilterType.Smash:
                    _vm.Parent.UpdateSmashFactorFilter();
                    break;
                case LaunchMonitorFilterType.Spin:
                    _vm.Parent.UpdateSpinRateFilter();
                    break;
            }
        }

        private void RangeSliderPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_vm is null)
                return;

            switch (_vm.Type)
            {
                case LaunchMonitorFilterType.Carry:
                    _vm.Parent.ResetCarryToDefault();
                    break;
                case LaunchMonitorFilterType.Smash:
                    _vm.Parent.ResetSmashFactorToDefault();
                    break;
                case LaunchMonitorFilterType.Spin:
                    _vm.Parent.ResetSpinRateToDefault();
                    break;
            }
        }
    }
}
