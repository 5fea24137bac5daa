/*
 * Keeps a range slider in step with the filter view model that is the control's data context, and
 * passes slider gestures to that view model's parent. Each data context change unbinds the old
 * view model, then binds the new one, copying its full and selected ranges into the slider at bind
 * time. Finishing a drag asks the parent to update the filter matching the view model's type. A
 * double-click asks it to reset that filter.
 */
namespace TelnoRen.Present.GUI.Dialogs {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using ViewModel.Interfaces;

    /// <summary>
    ///     Interaction logic for LaunchMonitorFilterControl.xaml
    /// </summary>
    public partial class LaunchMonitorFilterControl : UserControl {
        private IFilterBindingVM _vm;

        /// <summary>
        ///     Constructor
        /// </summary>
        public LaunchMonitorFilterControl() {
            InitializeComponent();
            DataContextChanged += HandleDataContextChanged;
            // Binds the context present at construction, since the handler only reacts to later
            // changes.
            Bind(DataContext);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Unbind must run first, because Bind throws while a view model is still held.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue) {
            if (_vm != null) {
                throw new ArgumentException("_vm is not null");
            }

            // A null or non-matching context leaves _vm null, so the slider is untouched and both
            // gesture handlers return early.
            _vm = newValue as IFilterBindingVM;

            if (_vm != null) {
                RangeSlider.RangeStart = _vm.RangeStart;
                RangeSlider.RangeStop = _vm.RangeStop;

                RangeSlider.RangeStartSelected = _vm.RangeSelectedStart;
                RangeSlider.RangeStopSelected = _vm.RangeSelectedStop;
            }
        }

        private void Unbind(object oldValue) {
            var vm = oldValue as IFilterBindingVM;

            // Throws if the outgoing context differs from the bound one. A non-matching context
            // compares as null, which equals an empty _vm.
            if (_vm != vm) {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            _vm = null;
        }

        private void RangeSliderDragCompleted(object sender, DragCompletedEventArgs e) {
            if (_vm == null) {
                return;
            }

            // Filter types other than these three are ignored.
            switch (_vm.Type) {
                case LaunchMonitorFilterType.Carry:
                    _vm.Parent.UpdateCarry();
                    break;

                case LaunchMonitorFilterType.SmashFactor:
                    _vm.Parent.UpdateSmashFactor();
                    break;

                case LaunchMonitorFilterType.SpinRate:
                    _vm.Parent.UpdateSpinRate();
                    break;
            }
        }

        private void RangeSliderPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (_vm == null) {
                return;
            }

            // Same dispatch as the drag handler, but it resets the filter to its default instead
            // of updating it.
            switch (_vm.Type) {
                case LaunchMonitorFilterType.Carry:
                    _vm.Parent.ResetCarryToDefault();
                    break;

                case LaunchMonitorFilterType.SmashFactor:
                    _vm.Parent.ResetSmashFactorToDefault();
                    break;

                case LaunchMonitorFilterType.SpinRate:
                    _vm.Parent.ResetSpinRateToDefault();
                    break;
            }
        }
    }
}
