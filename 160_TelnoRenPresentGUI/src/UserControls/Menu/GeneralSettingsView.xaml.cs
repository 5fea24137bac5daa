/*
 * Lets the user choose between metric and US units with two radio buttons that stay in sync with
 * an IGeneralSettingsVM taken from the DataContext. The constructor and DataContextChanged both
 * copy the view model's UnitSystem into the buttons. The Checked handlers are attached only on
 * Loaded and write the user's choice back. As a result, setting IsChecked in the constructor does
 * not write a value back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using TelnoRen.Common;
using TelnoRen.ViewModel.Interfaces;



namespace TelnoRen.Present.GUI.UserControls.Menu
{
    /// <summary>
    /// The view responsible for adjusting user level settings such as licensing
    /// data, sound control, units, and 3D video control.
    /// </summary>
    public partial class GeneralSettingsView
    {
        private IGeneralSettingsVM _vm;

        public GeneralSettingsView()
        {
            InitializeComponent();
            Loaded += GeneralSettingsControlLoaded;

            // setup section for view model
            _vm = this.DataContext as IGeneralSettingsVM;

            if (_vm != null)
            {
                // Any UnitSystem other than Metric selects the imperial button.
                if (_vm.UnitSystem == UnitSystem.Metric)
                    MetricRadioButton.IsChecked = true;
                else
                    ImperialRadioButton.IsChecked = true;
            }

            DataContextChanged +=GeneralSettingsControl_DataContextChanged;
        }

        private void VMGoToStateChanged(string obj)
        {
            // Marshals the state name to the UI thread before passing it to
            // VisualStateController.GoToState.
            Dispatcher.BeginInvoke(new Action(() =>
                                                  {
                                                      TelnoRen.Present.Common.Helpers.VisualStateController.GoToState(this, obj);
                                                  }));
        }

        private void GeneralSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // setup section for view model
            _vm = this.DataContext as IGeneralSettingsVM;

            if (_vm != null)
            {
                if (_vm.UnitSystem == UnitSystem.Metric)
                    MetricRadioButton.IsChecked = true;
                else
                    ImperialRadioButton.IsChecked = true;
            }
        }

        private void GeneralSettingsControlLoaded(object sender, RoutedEventArgs e)
        {
            // Each time Loaded fires, these handlers are added again.
            MetricRadioButton.Checked += UnitRadioButtonChecked;
            ImperialRadioButton.Checked += UnitRadioButtonChecked;
        }

        private void UnitRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // The imperial button maps to UnitSystem.US.
            if (sender.Equals(MetricRadioButton))
                _vm.UnitSystem = UnitSystem.Metric;
            else
                if (sender.Equals(ImperialRadioButton))
                    _vm.UnitSystem = UnitSystem.US;
        }
    }
}
