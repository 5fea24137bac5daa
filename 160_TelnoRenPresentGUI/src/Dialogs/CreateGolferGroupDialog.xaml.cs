/*
 * Lets the user choose between creating a golfer or a group. Each choice opens the matching
 * dialog, owned by this dialog's host window, with its data from the shared view model locator.
 * The chooser closes itself once that dialog has finished and been disposed. Cancel only closes.
 */
namespace TelnoRen.Present.GUI.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using TelnoRen.Present.Common;
    using TelnoRen.ViewModel.Interfaces;

    /// <summary>
    /// Interaction logic for CreateGolferGroupDialog.xaml
    /// </summary>
    public partial class CreateGolferGroupDialog : DialogWindow, IDisposable
    {
        public CreateGolferGroupDialog()
        {
            this.InitializeComponent();
        }

        private void CreateNewGolfer(object sender, RoutedEventArgs e)
        {
            using (var dialog = new StudentDialog(true))
            {
                // The host window becomes the owner, so the student dialog stays above it.
                dialog.Owner = Window.GetWindow(this);
                dialog.DataContext = ViewModelLocator.ViewModel.Analysis.Dialogs.Student;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.ShowStudentDialog();
            }

            // This runs only after the using block has disposed the student dialog.
            this.Close();
        }

        private void CreateNewGroup(object sender, RoutedEventArgs e)
        {
            using (var dialog = new GroupDialog(true))
            {
                dialog.Owner = Window.GetWindow(this);
                dialog.DataContext = ViewModelLocator.ViewModel.Analysis.Dialogs.Group;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // WPF ShowDialog blocks until the group dialog closes, so the Close below runs
                // afterwards.
                dialog.ShowDialog();
            }

            this.Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        public void Dispose()
        {
            
        }
    }
}
