/*
 * Keeps the Metric and Imperial radio buttons in step with the unit system of a GeneralSettingsVM
 * taken from DataContext. The buttons are set from the view model in the constructor and again
 * whenever DataContext changes. The Checked handlers that write back to the view model are
 * attached only on Loaded, so setting the buttons at construction does not push a value back.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Menu;

namespace TelnoRen.Present.GUI.UserControls.Menu
{
    public partial class GeneralSettingsControl : UserControl
    {
        private TelnoRenMainGui _gui;
        private GeneralSettingsVM _vm;

        public GeneralSettingsControl()
        {
            InitializeComponent();
            Loaded += GeneralSettingsControlLoaded;
            // When DataContext is not yet a GeneralSettingsVM, the buttons are left untouched and
            // the DataContextChanged handler sets them later.
            _vm = DataContext as GeneralSettingsVM;
            if (_vm != null)
            {
                // Any unit system other than Metric checks the Imperial button.
                if (_vm.UnitSystem == Model.Common.UnitSystem.Metric)
                {
                    MetricRadioButton.IsChecked = true;
                }
                else
                {
                    ImperialRadioButton.IsChecked = true;
                }
            }
            DataContextChanged += GeneralSettingsControl_DataContextChanged;
        }

        private void GeneralSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm = DataContext as GeneralSettingsVM;
            if (_vm != null)
            {
                if (_vm.UnitSystem == Model.Common.UnitSystem.Metric)
                {
                    MetricRadioButton.IsChecked = true;
                }
                else
                {
                    ImperialRadioButton.IsChecked = true;
                }
            }
        }

        private void GeneralSettingsControlLoaded(object sender, RoutedEventArgs e)
        {
            MetricRadioButton.Checked += UnitRadioButtonChecked;
            ImperialRadioButton.Checked += UnitRadioButtonChecked;
        }

        private void UnitRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Equals compares the sender with the two button instances; a Checked event from any
            // other sender changes nothing.
            if (sender.Equals(MetricRadioButton))
            {
                _vm.UnitSystem = Model.Common.UnitSystem.Metric;
            }
            else if (sender.Equals(ImperialRadioButton))
            {
                _vm.UnitSystem = Model.Common.UnitSystem.Imperial;
            }
        }
    }
}
