/*
 * Keeps two radio buttons in step with the view model's unit system and plays the visual states
 * the view model asks for. Whenever a GeneralSettingsVM is the DataContext, at construction or
 * after DataContextChanged, the view subscribes to its GoToStateChanged event and checks the radio
 * button that matches UnitSystem. The Checked handlers are attached only in Loaded, so the
 * constructor's IsChecked assignments run before those handlers exist and do not write back. After
 * that, checking a button sets UnitSystem on the cached view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelnoRen.Present.Common.Helpers;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Menu;

namespace TelnoRen.Present.Views.Menu
{
    public partial class GeneralSettingsView : UserControl
    {
        /// <summary>
        /// Cached view model, reassigned on every DataContext change; null when the DataContext is
        /// not a GeneralSettingsVM.
        /// </summary>
        private GeneralSettingsVM _vm; 

        public GeneralSettingsView()
        {
            InitializeComponent();
            Loaded += GeneralSettingsControlLoaded;

            _vm = DataContext as GeneralSettingsVM;
            if (_vm != null)
            {
                _vm.GoToStateChanged += VMGoToStateChanged;
                // Any UnitSystem value other than Metric checks the Imperial button.
                if(_vm.UnitSystem == TelnoRen.Model.Common.UnitSystem.Metric)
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

        void VMGoToStateChanged(string obj)
        {
            // BeginInvoke queues the state change on this control's dispatcher, so the event may
            // come from any thread and the transition runs after this handler returns.
            this.Dispatcher.BeginInvoke(new Action(() => VisualStateController.GoToState(this, obj)));
        }

        void GeneralSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm = DataContext as GeneralSettingsVM;
            if (_vm != null)
            {
                _vm.GoToStateChanged += VMGoToStateChanged;
                if (_vm.UnitSystem == TelnoRen.Model.Common.UnitSystem.Metric)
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
            // The sender is matched by identity against the two buttons; any other sender leaves
            // UnitSystem unchanged.
            if (sender.Equals(MetricRadioButton))
            {
                _vm.UnitSystem = TelnoRen.Model.Common.UnitSystem.Metric;
            }
            else if (sender.Equals(ImperialRadioButton))
            {
                _vm.UnitSystem = TelnoRen.Model.Common.UnitSystem.Imperial;
            }
        }
    }
}
