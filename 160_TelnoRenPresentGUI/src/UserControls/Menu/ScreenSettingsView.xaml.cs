/*
 * Code-behind for a settings panel that lets the user choose which of four displays shows the
 * student window. It binds to a view model taken from DataContext and follows DataContext changes,
 * and from that view model it sets which display button starts checked and which buttons are
 * visible. Button handlers are attached on Loaded. Checking one display button unchecks the others
 * and writes its zero-based index and an enabled flag back to the view model, while unchecking
 * disables the student screen. A StudentScreenEvent raised with true checks the button for the
 * view model's current monitor again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.Menu
{
    /// <summary>
    /// Interaction logic for ScreenSettingsView.xaml
    /// </summary>
    public partial class ScreenSettingsView : UserControl
    {
        /// <summary>
        /// The bound view model, or null. Bind requires it to be null and Unbind requires it to
        /// match the outgoing DataContext, so the two calls must alternate.
        /// </summary>
        private IScreenSettingsVM _vm;

        public ScreenSettingsView()
        {
            InitializeComponent();

            DataContextChanged += HandleDataContextChanged;
            // Binds whatever DataContext already holds at construction, because the change handler
            // only covers later changes.
            Bind(DataContext);

            // Until Loaded runs, the display buttons have no Checked or Unchecked handlers, so the
            // IsChecked changes that Refresh makes during construction do not write back to the
            // view model.
            Loaded += ScreenSettings_Loaded;
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbind runs first so that _vm is null again by the time Bind checks it.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object newValue)
        {
            if (_vm != null)
            {
                // Binding twice without an Unbind in between is rejected.
                throw new ArgumentException("_vm is not null");
            }

            // A DataContext that is not an IScreenSettingsVM leaves _vm null, and then no event is
            // attached and no refresh happens.
            _vm = newValue as IScreenSettingsVM;
            if (_vm != null)
            {
                _vm.StudentScreenEvent += VmStudentScreenEvent;
                // Refresh only ever sets buttons checked or visible and never clears them, so it
                // adds to whatever state the buttons already have.
                Refresh();
            }
        }

        private void Unbind(object oldValue)
        {
            var old = oldValue as IScreenSettingsVM;
            // The old value must be the view model that was bound. An old value that is not a view
            // model counts as null here, which matches when nothing was bound.
            if (_vm != old)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            if (old != null)
            {
                old.StudentScreenEvent -= VmStudentScreenEvent;
            }

            _vm = null;
        }

        private void ScreenSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // All four display buttons share one Checked and one Unchecked handler, and those
            // handlers tell the buttons apart by comparing the sender with each one.
            IdentifyDisplayButton.Click += IdentifyDisplayButton_Click;

            DisplayOneToggleButton.Checked += StudentWindowDisplayMonitor_Checked;
            DisplayTwoToggleButton.Checked += StudentWindowDisplayMonitor_Checked;
            DisplayThreeToggleButton.Checked += StudentWindowDisplayMonitor_Checked;
            DisplayFourToggleButton.Checked += StudentWindowDisplayMonitor_Checked;

            DisplayOneToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;
            DisplayTwoToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;
            DisplayThreeToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;
            DisplayFourToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;
        }

        private void VmStudentScreenEvent(bool value)
        {
            // Only a true value does anything; false leaves the buttons as they are. A monitor
            // index outside 0 to 3 checks nothing. Unlike Refresh, this also checks the button for
            // the primary monitor.
            if (value)
            {
                switch (_vm.StudentScreenMonitor)
                {
                    case 0:
                        DisplayOneToggleButton.IsChecked = true;
                        break;
                    case 1:
                        DisplayTwoToggleButton.IsChecked = true;
                        break;
                    case 2:
                        DisplayThreeToggleButton.IsChecked = true;
                        break;
                    case 3:
                        DisplayFourToggleButton.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// make any changes to the UI based on Model
        /// </summary>
        private void Refresh()
        {
            if (_vm != null)
            {
                // When the student monitor is the primary monitor, no button is touched. For
                // example, with PrimaryMonitor 0 and StudentScreenMonitor 0, button One keeps its
                // current state.
                if (_vm.StudentScreenMonitor != _vm.PrimaryMonitor)
                {
                    switch (_vm.StudentScreenMonitor)
                    {
                        case 0:
                            DisplayOneToggleButton.IsChecked = true;
                            break;
                        case 1:
                            DisplayTwoToggleButton.IsChecked = true;
                            break;
                        case 2:
                            DisplayThreeToggleButton.IsChecked = true;
                            break;
                        case 3:
                            DisplayFourToggleButton.IsChecked = true;
                            break;
                    }
                }

                // With one monitor or none, the display buttons keep their current visibility.
                if (_vm.Monitors > 1)
                {
                    EnableMonitorSelection();
                }
            }
        }

        /// <summary>
        /// disables the student window and unchecks its option when no display is selected
        /// </summary>
        private void StudentWindowDisplayMonitor_Unchecked(object sender, RoutedEventArgs e)
        {
            // Every uncheck disables the student screen, including the one raised when the Checked
            // handler clears the previously checked button. The Checked handler then sets it back
            // to enabled at its end.
            _vm.StudentScreenEnabled = false;
            // A null IsChecked counts as unchecked. Only when all four buttons are off is the
            // StudentScreenEnabled control cleared.
            if (!(DisplayOneToggleButton.IsChecked == true) && !(DisplayTwoToggleButton.IsChecked == true) && !(DisplayThreeToggleButton.IsChecked == true) && !(DisplayFourToggleButton.IsChecked == true))
            {
               StudentScreenEnabled.IsChecked = false;
            }
        }

        /// <summary>
        /// checks desired display for projection. student window is put active
        /// </summary>
        private void StudentWindowDisplayMonitor_Checked(object sender, RoutedEventArgs e)
        {
            // The sender is matched against each button, and checked buttons among the others are
            // cleared before the index is written. For example, checking Three while Two is on
            // clears Two, whose Unchecked handler sets StudentScreenEnabled false; then
            // StudentScreenMonitor becomes 2 and StudentScreenEnabled becomes true.
            if ((sender as ToggleButton).Equals(DisplayOneToggleButton))
            {
                if (DisplayTwoToggleButton.IsChecked == true)
                {
                    DisplayTwoToggleButton.IsChecked = false;
                }
                if (DisplayThreeToggleButton.IsChecked == true)
                {
                    DisplayThreeToggleButton.IsChecked = false;
                }
                else if (DisplayFourToggleButton.IsChecked == true)
                {
                    DisplayFourToggleButton.IsChecked = false;
                }
                _vm.StudentScreenMonitor = 0;
            }
            else if ((sender as ToggleButton).Equals(DisplayTwoToggleButton))
            {
                if (DisplayOneToggleButton.IsChecked == true)
                {
                    DisplayOneToggleButton.IsChecked = false;
                }
                else if (DisplayThreeToggleButton.IsChecked == true)
                {
                    DisplayThreeToggleButton.IsChecked = false;
                }
                else if (DisplayFourToggleButton.IsChecked == true)
                {
                    DisplayFourToggleButton.IsChecked = false;
                }
                _vm.StudentScreenMonitor = 1;
            }
            else if ((sender as ToggleButton).Equals(DisplayThreeToggleButton))
            {
                if (DisplayOneToggleButton.IsChecked == true)
                {
                    DisplayOneToggleButton.IsChecked = false;
                }
                else if (DisplayFourToggleButton.IsChecked == true)
                {
                    DisplayFourToggleButton.IsChecked = false;
                }
                else if (DisplayTwoToggleButton.IsChecked == true)
                {
                    DisplayTwoToggleButton.IsChecked = false;
                }
                _vm.StudentScreenMonitor = 2;
            }
            else if ((sender as ToggleButton).Equals(DisplayFourToggleButton))
            {
                if (DisplayOneToggleButton.IsChecked == true)
                {
                    DisplayOneToggleButton.IsChecked = false;
                }
                else if (DisplayTwoToggleButton.IsChecked == true)
                {
                    DisplayTwoToggleButton.IsChecked = false;
                }
                else if (DisplayThreeToggleButton.IsChecked == true)
                {
                    DisplayThreeToggleButton.IsChecked = false;
                }
                _vm.StudentScreenMonitor = 3;
            }
            // This runs last so that it overrides the false written by any Unchecked handler
            // raised above.
            _vm.StudentScreenEnabled = true;
                    
        }

        /// <summary>
        /// Enable Monitor selection based on how many monitors are recogonized by the apllication
        /// </summary>
        private void EnableMonitorSelection()
        {
            if (_vm != null)
            {
                // Shows the button for every monitor except the primary, which keeps its current
                // visibility. For example, Monitors 3 with PrimaryMonitor 1 makes buttons One and
                // Three visible, which are indices 0 and 2. A count above 4, or a primary index
                // outside the range for the count, shows nothing.
                switch (_vm.Monitors)
                {
                    case 2:
                        if (_vm.PrimaryMonitor == 0)
                        {
                            DisplayTwoToggleButton.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            DisplayOneToggleButton.Visibility = Visibility.Visible;
                        }
                        break;
                    case 3:
                        if (_vm.PrimaryMonitor == 0)
                        {
                            DisplayTwoToggleButton.Visibility = Visibility.Visible;
                            DisplayThreeToggleButton.Visibility = Visibility.Visible;
                        }
                        else if (_vm.PrimaryMonitor == 1)
                        {
                            DisplayThreeToggleButton.Visibility = Visibility.Visible;
                            DisplayOneToggleButton.Visibility = Visibility.Visible;
                        }
                        else if (_vm.PrimaryMonitor == 2)
                        {
                            DisplayOneToggleButton.Visibility = Visibility.Visible;
                            DisplayTwoToggleButton.Visibility = Visibility.Visible;
                        }
                        break;
                    case 4:
                        if (_vm.PrimaryMonitor == 0)
                        {
                            DisplayTwoToggleButton.Visibility = Visibility.Visible;
                            DisplayThreeToggleButton.Visibility = Visibility.Visible;
                            DisplayFourToggleButton.Visibility = Visibility.Visible;
                        }
                        else if (_vm.PrimaryMonitor == 1)
                        {
                            DisplayOneToggleButton.Visibility = Visibility.Visible;
                            DisplayThreeToggleButton.Visibility = Visibility.Visible;
                            DisplayFourToggleButton.Visibility = Visibility.Visible;
                        }
                        else if (_vm.PrimaryMonitor == 2)
                        {
                            DisplayOneToggleButton.Visibility = Visibility.Visible;
                            DisplayTwoToggleButton.Visibility = Visibility.Visible;
                            DisplayFourToggleButton.Visibility = Visibility.Visible;
                        }
                        else if (_vm.PrimaryMonitor == 3)
                        {
                            DisplayOneToggleButton.Visibility = Visibility.Visible;
                            DisplayTwoToggleButton.Visibility = Visibility.Visible;
                            DisplayThreeToggleButton.Visibility = Visibility.Visible;
                        }
                        break;
                }
            }
        }

        private void IdentifyDisplayButton_Click(object sender, RoutedEventArgs e)
        {
            _vm.IdentifyMonitors();
        }
    }
}
