/*
 * Window with no logic beyond initializing its XAML and closing itself when CloseDialog handles a
 * routed event.
 */
using System.Windows;

namespace TelnoRen.Present.GUI.Wizards.Report
{
    public partial class ReportWizard : Window
    {
        public ReportWizard()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
