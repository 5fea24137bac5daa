/*
 * Connects the screen-settings view model to the main GUI's full-screen mode and its
 * student-screen window, and lets the user pick which non-primary monitor shows that window
 * through four toggle buttons kept mutually exclusive. The constructor hooks the view-model
 * events, and Bind must run afterwards to supply the GUI, attach the toggle handlers, restore the
 * saved monitor choice and reveal one toggle per available monitor. Checking a toggle unchecks the
 * others, whose Unchecked handler unloads the window, and then the window is moved and loaded
 * again; unchecking all four turns the student-screen switch off.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.Menu {
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using ViewModel.Menu;

    /// <summary>
    /// Interaction logic for ScreenSettings.xaml
    /// </summary>
    public partial class ScreenSettings {
        #region Fields (2)

        /// <summary>
        /// Taken from whatever DataContext InitializeComponent leaves; when it is not a
        /// ScreenSettingsVM, no view-model events are hooked.
        /// </summary>
        private readonly ScreenSettingsVM _vm;
        /// <summary>
        /// Null until Bind runs; every handler below dereferences it, so Bind has to come before
        /// any view-model event, toggle change or identify click.
        /// </summary>
        private TelnoRenMainGui _gui;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenSettings"/> class.
        /// </summary>
        public ScreenSettings() {
            InitializeComponent();
            _vm = DataContext as ScreenSettingsVM;
            if (_vm != null) {
                _vm.FullScreenEvent += VmFullScreenEvent;
                _vm.StudentScreenEvent += VmStudentScreenEvent;
            }
            Loaded += ScreenSettings_Loaded;
        }

        #endregion Constructors

        #region Methods (5)

        // Private Methods (5) 

        private void ScreenSettings_Loaded(object sender, RoutedEventArgs e) {
            IdentifyDisplayButton.Click += IdentifyDisplayButton_Click;
        }

        void VmStudentScreenEvent(bool value) {
            if (value) {
                // The window is loaded before the saved monitor's toggle is checked; once Bind has
                // attached the handlers, that check runs StudentWindowDisplayMonitor_Checked,
                // which moves the window there and loads it again. Indexes outside 0 to 3 check
                // nothing.
                _gui.StudentScreenController.Load();
                switch (_vm.StudentScreenMonitor) {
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
            else {
                _gui.StudentScreenController.Unload();
            }
        }

        private void VmFullScreenEvent(bool value) {
            if (value) {
                // Full-screen switching is passed straight to the main GUI.
                _gui.EnableFullScreen();
            }
            else {
                _gui.DisableFullScreen();
            }
        }
        public void Bind(TelnoRenMainGui gui) {
            _gui = gui;

            // Handlers are attached before the saved monitor is highlighted below, so that
            // highlight also moves and loads the student screen.
            DisplayOneToggleButton.Checked += StudentWindowDisplayMonitor_Checked;
            DisplayTwoToggleButton.Checked += StudentWindowDisplayMonitor_Checked;
            DisplayThreeToggleButton.Checked += StudentWindowDisplayMonitor_Checked;
            DisplayFourToggleButton.Checked += StudentWindowDisplayMonitor_Checked;

            DisplayOneToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;
            DisplayTwoToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;
            DisplayThreeToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;
            DisplayFourToggleButton.Unchecked += StudentWindowDisplayMonitor_Unchecked;

            //highlight the selected monitor
            if (_vm.StudentScreenMonitor != gui.StudentScreenController.PrimaryMonitor) {
                // Runs only when the saved index differs from the primary monitor, whose toggle
                // EnableMonitorSelection never reveals. Example: saved 2 with primary 0 checks
                // DisplayThreeToggleButton.
                switch (_vm.StudentScreenMonitor) {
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
            

            //The user can select which monitor they want their 'Student Screen' to open on so long as
            //they have more than one monitor
            if (gui.StudentScreenController.Monitors > 1) {
                // With a single monitor no toggle is revealed and only the notice is shown.
                EnableMonitorSelection();
            }
            else {
                //If the user doesn't have more than 1 monitor we let them know that one is required and they shouldn't be able to select
                //any monitor configurations
                DisabledTextBlock.Visibility = Visibility.Visible;
            }

        }

        private void StudentWindowDisplayMonitor_Unchecked(object sender, RoutedEventArgs e) {
            // Every uncheck unloads the window, including the one raised when checking another
            // toggle clears this one; the Checked handler loads it again at its end.
            _gui.StudentScreenController.Unload();
            // IsChecked.Value assumes no toggle is in the null (indeterminate) state; only when
            // all four are off is the student-screen switch cleared.
            if (!DisplayOneToggleButton.IsChecked.Value) {
                if (!DisplayTwoToggleButton.IsChecked.Value) {
                    if (!DisplayThreeToggleButton.IsChecked.Value) {
                        if (!DisplayFourToggleButton.IsChecked.Value) {
                            StudentScreenEnabled.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void StudentWindowDisplayMonitor_Checked(object sender, RoutedEventArgs e) {
            // Example: Two was on and One is checked. Two is unchecked, its Unchecked handler
            // unloads the window, One is still checked so StudentScreenEnabled is untouched, then
            // MoveToMonitor(0) and the Load at the end bring the window back.
            if ((sender as ToggleButton).Equals(DisplayOneToggleButton)) {
                if (DisplayTwoToggleButton.IsChecked ?? false) {
                    DisplayTwoToggleButton.IsChecked = false;
                }

                // The else-if chains clear only the first checked toggle they find, which is
                // enough while at most one other toggle is on.
                if (DisplayThreeToggleButton.IsChecked ?? false) {
                    DisplayThreeToggleButton.IsChecked = false;
                }
                else if (DisplayFourToggleButton.IsChecked ?? false) {
                    DisplayFourToggleButton.IsChecked = false;
                }

                _gui.StudentScreenController.MoveToMonitor(0);
            }

            // A separate if rather than else-if after the DisplayOne test; the sender can equal
            // only one button, so just one branch runs.
            if ((sender as ToggleButton).Equals(DisplayTwoToggleButton)) {
                if (DisplayOneToggleButton.IsChecked ?? false) {
                    DisplayOneToggleButton.IsChecked = false;
                }
                else if (DisplayThreeToggleButton.IsChecked ?? false) {
                    DisplayThreeToggleButton.IsChecked = false;
                }
                else if (DisplayFourToggleButton.IsChecked ?? false) {
                    DisplayFourToggleButton.IsChecked = false;
                }
                _gui.StudentScreenController.MoveToMonitor(1);
            }
            else if ((sender as ToggleButton).Equals(DisplayThreeToggleButton)) {
                if (DisplayOneToggleButton.IsChecked ?? false) {
                    DisplayOneToggleButton.IsChecked = false;
                }
                else if (DisplayFourToggleButton.IsChecked ?? false) {
                    DisplayFourToggleButton.IsChecked = false;
                }
                else if (DisplayTwoToggleButton.IsChecked ?? false) {
                    DisplayTwoToggleButton.IsChecked = false;
                }
                _gui.StudentScreenController.MoveToMonitor(2);
            }
            else if ((sender as ToggleButton).Equals(DisplayFourToggleButton)) {
                if (DisplayOneToggleButton.IsChecked ?? false) {
                    DisplayOneToggleButton.IsChecked = false;
                }
                else if (DisplayTwoToggleButton.IsChecked ?? false) {
                    DisplayTwoToggleButton.IsChecked = false;
                }
                else if (DisplayThreeToggleButton.IsChecked ?? false) {
                    DisplayThreeToggleButton.IsChecked = false;
                }

                _gui.StudentScreenController.MoveToMonitor(3);
            }

            // Runs on every Checked raise, so the window reopens on the newly chosen monitor.
            _gui.StudentScreenController.Load();
        }

        private void EnableMonitorSelection() { //This method will enable the corresponding monitor selection boxes on the screen
            // Reveals one toggle per monitor except the primary, and only ever sets Visible, never
            // hides. Example: 3 monitors with primary 1 reveals One and Three. Counts other than 2
            // to 4 reveal nothing.
            switch (_gui.StudentScreenController.Monitors) {
                case 2:
                    if (_gui.StudentScreenController.PrimaryMonitor == 0) {
                        DisplayTwoToggleButton.Visibility = Visibility.Visible;
                    }
                    else {
                        DisplayOneToggleButton.Visibility = Visibility.Visible;
                    } 
                    break;
                case 3:
                    if (_gui.StudentScreenController.PrimaryMonitor == 0) {
                        DisplayTwoToggleButton.Visibility = Visibility.Visible;
                        DisplayThreeToggleButton.Visibility = Visibility.Visible;
                    }
                    else if (_gui.StudentScreenController.PrimaryMonitor  == 1) {
                        DisplayThreeToggleButton.Visibility = Visibility.Visible;
                        DisplayOneToggleButton.Visibility = Visibility.Visible; 
                    }
                    else if(_gui.StudentScreenController.PrimaryMonitor == 2) {
                        DisplayOneToggleButton.Visibility = Visibility.Visible;
                        DisplayTwoToggleButton.Visibility = Visibility.Visible;
                    }
                    break;
                case 4:
                    if (_gui.StudentScreenController.PrimaryMonitor == 0) {
                        DisplayTwoToggleButton.Visibility = Visibility.Visible;
                        DisplayThreeToggleButton.Visibility = Visibility.Visible;
                        DisplayFourToggleButton.Visibility = Visibility.Visible;
                    }
                    else if (_gui.StudentScreenController.PrimaryMonitor == 1) {
                        DisplayOneToggleButton.Visibility = Visibility.Visible;
                        DisplayThreeToggleButton.Visibility = Visibility.Visible;
                        DisplayFourToggleButton.Visibility = Visibility.Visible;
                    }
                    else if(_gui.StudentScreenController.PrimaryMonitor == 2) {
                        DisplayOneToggleButton.Visibility = Visibility.Visible;
                        DisplayTwoToggleButton.Visibility = Visibility.Visible;
                        DisplayFourToggleButton.Visibility = Visibility.Visible;
                    }
                    else if(_gui.StudentScreenController.PrimaryMonitor == 3) {
                        DisplayOneToggleButton.Visibility = Visibility.Visible;
                        DisplayTwoToggleButton.Visibility = Visibility.Visible;
                        DisplayThreeToggleButton.Visibility = Visibility.Visible;
                    }
                    break;
            }
        }

        private void IdentifyDisplayButton_Click(object sender, RoutedEventArgs e) { //This method calls the IdentifyMonitors method which shows the current displayed number.
            _gui.StudentScreenController.IdentifyMonitors();
        }

        #endregion Methods
    }
}
